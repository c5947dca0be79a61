using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 住院退药记录（IN_REFUND_RECORD）
    /// </summary>
    public interface IBackChargeDAL
    {
        /// <summary>
        /// 写退药记录；RefundId 不大于 0 时由库生成并写回 record
        /// </summary>
        bool InsertInRefundRecord(InRefundRecord record);

        /// <summary>
        /// 没有时为 null
        /// </summary>
        InRefundRecord SelectInRefundRecordById(decimal refundId);

        /// <summary>
        /// 改退药状态，记药师确认人与时间
        /// </summary>
        bool UpdateInRefundRecordStatus(decimal refundId, int refundStatus, string affirmId, DateTime affirmTime);

        /// <summary>
        /// 患者指定医嘱（inOrderIds 逗号相隔）已申请未退的退药记录：REFUND_ID、EXEC_DEPT_ID、IN_ORDER_ID（按发药明细）
        /// </summary>
        DataSet SelectInRefundReqByInOrder(decimal patInHosId, string inOrderIds);
    }
}
