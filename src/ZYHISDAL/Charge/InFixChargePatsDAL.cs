/*
 * Bills a patient's due fixed daily charges in one pass. The same DueSql filter is summed, copied
 * into IN_BILL_RECORD, then cleared by stamping LAST_CHARGE_DATE, and the sum is added to
 * TOTAL_COSTS.
 */
using System;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    public class InFixChargePatsDAL : AbstractDAL, IInFixChargePatsDAL
    {
        /// <summary>
        /// 当天未记费的有效固定费用
        /// </summary>
        private const string DueSql = " FROM IN_FIX_CHARGE_PATS F JOIN CHARGE_PRICE C ON C.CHARGE_ID = F.CHARGE_PRICE_ID"
            + " WHERE F.PAT_IN_HOS_ID = @p0 AND F.FLAG_INVALID = 0 AND (F.LAST_CHARGE_DATE IS NULL OR date(F.LAST_CHARGE_DATE) < date(@p1))";

        public InFixChargePatsDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal ChargePatFixCharge(decimal patInHosId, DateTime chargeTime)
        {
            decimal amount = Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(C.PRICE * F.QUANTITY), 0)" + DueSql, patInHosId, chargeTime));
            // Stamping must come after the sum and this insert, because DueSql excludes rows
            // already dated on the charge day; IN_ORDER_ID -1 marks bills not tied to an order.
            Execute("INSERT INTO IN_BILL_RECORD (PAT_IN_HOS_ID, IN_ORDER_ID, CHARGE_PRICE_ID, PRICE, QUANTITY, AMOUNT, CREATE_TIME)"
                + " SELECT F.PAT_IN_HOS_ID, -1, F.CHARGE_PRICE_ID, C.PRICE, F.QUANTITY, C.PRICE * F.QUANTITY, @p1" + DueSql, patInHosId, chargeTime);
            // The CHARGE_PRICE check mirrors the join in DueSql, so only rows that were billed get
            // stamped.
            Execute("UPDATE IN_FIX_CHARGE_PATS SET LAST_CHARGE_DATE = @p1 WHERE PAT_IN_HOS_ID = @p0 AND FLAG_INVALID = 0"
                + " AND CHARGE_PRICE_ID IN (SELECT CHARGE_ID FROM CHARGE_PRICE)"
                + " AND (LAST_CHARGE_DATE IS NULL OR date(LAST_CHARGE_DATE) < date(@p1))", patInHosId, chargeTime);
            Execute("UPDATE PAT_IN_HOSPITAL SET TOTAL_COSTS = IFNULL(TOTAL_COSTS, 0) + @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, amount);
            // A second call on the same day finds nothing due and returns 0; with price 12.5 and
            // quantity 2, a first call adds 25.
            return amount;
        }
    }
}
