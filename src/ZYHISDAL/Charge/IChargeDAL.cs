using System.Collections.Generic;
using System.Data;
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
    

        DataSet SelectInBillRecordByOrderIds(IList<decimal> patInHosIds, IList<decimal> inOrderIds);

        /// <summary>
        /// 按费用记录重算患者的费用合计
        /// </summary>
        bool UpdatePatInHosCostsByBills(decimal patInHosId);

        /// <summary>
        /// 患者未作废、尚未记账的正式医嘱金额合计
        /// </summary>
        decimal SelectUnbilledOrderTotal(decimal patInHosId);

        /// <summary>
        /// 指定正式医嘱的金额合计
        /// </summary>
        decimal SelectInOrderTotal(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 指定主医嘱中医生医嘱的金额合计
        /// </summary>
        decimal SelectDocOrderTotal(decimal patInHosId, string orderMainIds);
    }
}
