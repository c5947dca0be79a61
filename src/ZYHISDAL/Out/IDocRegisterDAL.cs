using System.Data;
using ZYHISModel.OUT;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 医生接诊记录（表 DOC_REGISTER）
    /// </summary>
    public interface IDocRegisterDAL
    {
        /// <summary>
        /// 医生在一次挂号下的有效接诊记录：DOC_REGISTER_ID
        /// </summary>
        DataSet SelectDocRegisterId(string docId, decimal registerId);

        /// <summary>
        /// 患者一次挂号下某医生的有效接诊记录，没有时为 null
        /// </summary>
        DocRegister SelectDocRegister(decimal outPatId, decimal registerId, string docId);

        /// <summary>
        /// 写入接诊记录，返回其 DOC_REGISTER_ID
        /// </summary>
        decimal InsertDocRegister(DocRegister docRegister);
    }
}
