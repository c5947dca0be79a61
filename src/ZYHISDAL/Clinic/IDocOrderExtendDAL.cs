/*
 * Declares inserting an order extension row and linking a request form to every order in one
 * group.
 */
using ZYHISModel.Clinic;

namespace ZYHISDAL.Clinic
{
    /// <summary>
    /// 医生医嘱扩展（表 DOC_ORDER_EXTEND）
    /// </summary>
    public interface IDocOrderExtendDAL
    {
        bool InsertDocOrderExtend(DocOrderExtendEntity docOrderExtend);

        /// <summary>
        /// 给一组医嘱补上申请单，返回更新的条数
        /// </summary>
        int UpdateRequestForm(decimal orderMainId, decimal requestFormId, int requestType);
    }
}
