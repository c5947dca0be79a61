using System;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    public class ChargeDAL : AbstractDAL, IChargeDAL
    {
        public ChargeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertInBillRecord(InBillRecord record)
        {
            return Insert("IN_BILL_RECORD", record);
        }

        public InBillRecord SelectInBillRecordByInBillID(decimal inBillId)
        {
            return First<InBillRecord>(Query("SELECT * FROM IN_BILL_RECORD WHERE IN_BILL_ID = @p0", inBillId));
        }

        public decimal? SelectPrepayLeft(decimal patInHosId)
        {
            object left = Scalar("SELECT IFNULL(TOTAL_PREPAY, 0) - IFNULL(TOTAL_COSTS, 0) FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = @p0", patInHosId);
            return left == null ? (decimal?)null : Convert.ToDecimal(left);
        }

        public bool UpdatePatInHosCosts(decimal patInHosId, decimal amount)
        {
            return Execute("UPDATE PAT_IN_HOSPITAL SET TOTAL_COSTS = IFNULL(TOTAL_COSTS, 0) + @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, amount) > 0;
        }
    }
}
