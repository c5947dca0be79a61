/*
 * Handles inpatient refund records in IN_REFUND_RECORD: creating and reading them, moving their
 * status and dispense link, finding bills that can still be refunded, and deleting them. Statuses
 * are passed as plain numbers, and several queries look only at status 3 or 6.
 * SelectInBillRecordsCanRefund subtracts all refunded quantities from each bill, so every refund
 * record inserted here lowers what it offers.
 */
using System;
using System.Data;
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
            // The id that Insert returns is copied onto the record only when RefundId is not
            // already positive.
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
            // Parameters bind by position, so refundId is @p0 even though it appears last in the
            // SQL.
            return Execute("UPDATE IN_REFUND_RECORD SET REFUND_STATUS = @p1, AFFIRM_ID = @p2, AFFIRM_TIME = @p3 WHERE REFUND_ID = @p0",
                refundId, refundStatus, affirmId, affirmTime) > 0;
        }

        public DataSet SelectInRefundReqByInOrder(decimal patInHosId, string inOrderIds)
        {
            // The in-order filter comes from the DispenseDAL.InIds template, filled with 1 and
            // D.IN_ORDER_ID. inOrderIds is the second argument, @p1. Only records in status 6 are
            // returned.
            return Query("SELECT R.REFUND_ID, R.EXEC_DEPT_ID, D.IN_ORDER_ID FROM IN_REFUND_RECORD R JOIN DISPENSE_DETAIL D ON D.DISPENSE_DETAIL_ID = R.DISPENSE_DETAIL_ID"
                + " WHERE R.PAT_IN_HOS_ID = @p0 AND R.REFUND_STATUS = 6 AND " + string.Format(Order.DispenseDAL.InIds, 1, "D.IN_ORDER_ID") + " ORDER BY R.REFUND_ID",
                patInHosId, inOrderIds);
        }

        public int SelectBackChargeType(string deptId)
        {
            // A department with no row gives 0.
            return Convert.ToInt32(Scalar("SELECT IFNULL((SELECT BACK_CHARGE_TYPE FROM DEPARTMENT WHERE DEPT_ID = @p0), 0)", deptId));
        }

        public System.Data.DataSet SelectRefundRecordByInOrderId(decimal inOrderId)
        {
            // Returns the distinct bill ids that have refunds in status 3 or 6 for one in-order.
            return Query("SELECT DISTINCT R.IN_BILL_ID FROM IN_REFUND_RECORD R JOIN IN_BILL_RECORD B ON B.IN_BILL_ID = R.IN_BILL_ID"
                + " WHERE B.IN_ORDER_ID = @p0 AND R.REFUND_STATUS IN (3, 6) ORDER BY R.IN_BILL_ID", inOrderId);
        }

        public System.Data.DataSet SelectRefundRecordByInBillId(decimal inBillId)
        {
            return Query("SELECT REFUND_ID FROM IN_REFUND_RECORD WHERE IN_BILL_ID = @p0 AND REFUND_STATUS IN (3, 6) ORDER BY REFUND_ID", inBillId);
        }

        public bool UpdateInRefundRecordDispense(decimal refundId, decimal dispenseDetailId, bool isExecAffirm, string affirmId, DateTime affirmTime)
        {
            // When isExecAffirm is false, only DISPENSE_DETAIL_ID changes. affirmId and affirmTime
            // are still passed, but no placeholder uses them.
            return Execute("UPDATE IN_REFUND_RECORD SET DISPENSE_DETAIL_ID = @p1" + (isExecAffirm ? ", EXEC_AFFIRM_ID = @p2, EXEC_AFFIRM_TIME = @p3" : "")
                + " WHERE REFUND_ID = @p0", refundId, dispenseDetailId, affirmId, affirmTime) > 0;
        }

        public InRefundRecord SelectInRefundRecord(decimal refundId)
        {
            // Gives the same result as SelectInRefundRecordById.
            return SelectInRefundRecordById(refundId);
        }

        public DataSet SelectInBillRecordsCanRefund(bool byInPatId, decimal patId, bool isDrug, string deptId, string inputCode, bool withZeroPrice)
        {
            // MAX_COUNT is the bill quantity minus all quantity already refunded for it: 10 billed
            // and 4 refunded gives 6, and bills with nothing left drop out. byInPatId picks
            // IN_PAT_ID or PAT_IN_HOS_ID as the patient column. isDrug keeps ORDER_PROP 1 or
            // everything else, with a missing order counted as non-drug. deptId must be the order,
            // nurse or executing department. inputCode is a name prefix, and null matches every
            // name.
            return Query("SELECT * FROM (SELECT B.IN_BILL_ID, B.IN_ORDER_ID, B.CHARGE_PRICE_ID, B.CHARGE_PRICE_NAME, CAST(B.PRICE AS REAL) AS PRICE, B.QUANTITY,"
                + " IFNULL(P.INVOICE_ITEM_ID, '') AS INVOICE_ITEM_ID, B.EXEC_DEPT_ID, CAST(B.QUANTITY - (SELECT IFNULL(SUM(R.QUANTITY), 0) FROM IN_REFUND_RECORD R"
                + " WHERE R.IN_BILL_ID = B.IN_BILL_ID) AS REAL) AS MAX_COUNT FROM IN_BILL_RECORD B LEFT JOIN IN_ORDER O ON O.IN_ORDER_ID = B.IN_ORDER_ID"
                + " LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = B.CHARGE_PRICE_ID WHERE B." + (byInPatId ? "IN_PAT_ID" : "PAT_IN_HOS_ID") + " = @p0"
                + " AND B.QUANTITY > 0 AND IFNULL(B.REFUND_ID, 0) <= 0 AND " + (isDrug ? "O.ORDER_PROP = 1" : "IFNULL(O.ORDER_PROP, 2) <> 1")
                + " AND @p1 IN (O.ORDER_DEPT_ID, O.NURSE_DEPT_ID, B.EXEC_DEPT_ID) AND IFNULL(B.CHARGE_PRICE_NAME, '') LIKE @p2" + (withZeroPrice ? "" : " AND B.PRICE <> 0")
                + ") WHERE MAX_COUNT > 0 ORDER BY IN_BILL_ID", patId, deptId, (inputCode ?? "") + "%");
        }

        public int DeleteInRefundRecords(string refundIds, string statusList)
        {
            // Deletes only records whose id and status both appear in the given comma lists, and
            // returns the count Execute reports.
            return Execute("DELETE FROM IN_REFUND_RECORD WHERE REFUND_ID IN (" + IdList(refundIds) + ") AND REFUND_STATUS IN (" + IdList(statusList) + ")");
        }
    }
}
