using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 门诊处方信息（表 OUT_PRESCRIPTION_INFO）
    /// </summary>
    public interface IOutPrescriptionInfoDAL
    {
        /// <summary>
        /// 按处方号取处方信息，没有时为 null
        /// </summary>
        OutPrescriptionInfo SelectOutPrescriptionInfo(string presCode);
    

        /// <summary>
        /// 门诊医嘱明细（OUT_ORDER_ID 逗号分隔）所在处方的状态改为 status；有改到的为 true
        /// </summary>
        bool UpdateOutPrescriptionInfoStatusByOrderId(string outOrderIds, int status);
    

        /// <summary>
        /// 药品的剂量单位：DOSE_UNIT_NAME
        /// </summary>
        System.Data.DataSet SelDoseUnitNameByDrugId(decimal drugId);

        /// <summary>
        /// 处方（带单引号的处方号列表）的有效主医嘱：PRES_CODE、PAT_ID、ORDER_STATUS
        /// </summary>
        System.Data.DataSet SelectMainOrderInfoByPresCode(string quotedPresCodes);

        /// <summary>
        /// 处方的膏方外敷项：OINTMENT_SIDE_ID、OINTMENT_SIDE_MEMO、ORDER_DICT_ID、PRICE
        /// </summary>
        System.Data.DataSet SelectOutPrescriptionOintmentSide(string presCode);

        /// <summary>
        /// 写入处方的一条膏方外敷项
        /// </summary>
        bool InsertOutPrescriptionOintmentSide(string presCode, OutPrescriptionOintmentSide side);

        /// <summary>
        /// 院区中某科室开过处方的项目（去重）：ORDER_ID
        /// </summary>
        System.Data.DataSet SelectVsOrderIdByDeptId(string hospitalId, string deptId);
    }
}
