using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 挂号类别（表 REGISTER_CLASS）
    /// </summary>
    public interface IRegisterClassDAL
    {
        /// <summary>
        /// 作废标志为 flagInvalid（"0" 有效）的挂号类别，按序号排
        /// </summary>
        DataSet SelectRegisterClass(string flagInvalid);

        /// <summary>
        /// 有效挂号类别及其挂号费：REGISTER_CLASS_ID、REGISTER_CLASS_NAME、amount（初诊挂号费）
        /// </summary>
        DataSet SelectRegisterClassAmount();

        /// <summary>
        /// 挂号类别的挂号费：收费项目ID → 初诊（isFirst）或复诊挂号费；没有设收费项目时为空
        /// </summary>
        System.Collections.Generic.IDictionary<decimal, decimal> SelectRCChargeByRCID(int registerClassId, bool isFirst);

        /// <summary>
        /// 挂号类别免费：初诊、复诊价均为 0
        /// </summary>
        bool RegisterClassIsFree(int registerClassId);

        /// <summary>
        /// 挂号类别收费后写挂号记录（FLAG_ADD_REGISTER）
        /// </summary>
        bool SelectIsAddRegister(int registerClassId);
    }
}
