using ZYHISModel;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 住院费用（IN_BILL_RECORD）与患者费用合计（PAT_IN_HOSPITAL.TOTAL_COSTS）
    /// </summary>
    public interface IChargeDAL
    {
        /// <summary>
        /// 写费用记录，返回 IN_BILL_ID
        /// </summary>
        decimal InsertInBillRecord(InBillRecord record);

        /// <summary>
        /// 没有时为 null
        /// </summary>
        InBillRecord SelectInBillRecordByInBillID(decimal inBillId);

        /// <summary>
        /// 患者预交金余额（预交金合计减费用合计），患者不在院时为 null
        /// </summary>
        decimal? SelectPrepayLeft(decimal patInHosId);

        /// <summary>
        /// 患者费用合计加上 amount
        /// </summary>
        bool UpdatePatInHosCosts(decimal patInHosId, decimal amount);
    }
}
