using System;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    public class BackChargeDAL : AbstractDAL, IBackChargeDAL
    {
        public BackChargeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertInRefundRecord(InRefundRecord record)
        {
            decimal id = Insert("IN_REFUND_RECORD", record);
            if (record.RefundId <= 0)
            {
                record.RefundId = id;
            }
            return id > 0;
        }

        public InRefundRecord SelectInRefundRecordById(decimal refundId)
        {
            return First<InRefundRecord>(Query("SELECT * FROM IN_REFUND_RECORD WHERE REFUND_ID = @p0", refundId));
        }

        public bool UpdateInRefundRecordStatus(decimal refundId, int refundStatus, string affirmId, DateTime affirmTime)
        {
            return Execute("UPDATE IN_REFUND_RECORD SET REFUND_STATUS = @p1, AFFIRM_ID = @p2, AFFIRM_TIME = @p3 WHERE REFUND_ID = @p0",
                refundId, refundStatus, affirmId, affirmTime) > 0;
        }
    }
}
