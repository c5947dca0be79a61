/*
 * Stores and queries inpatient prepayments. Each prepayment is a PREPAY_RECORD header with
 * PREPAY_PAYMENT_RECORD lines, and the stay keeps running TOTAL_PREPAY sums. InsertPrepayRecord
 * returns the value that InsertPrepayPaymentRecord takes as prepayId. UpdatePrepayIdBack records a
 * second prepay id on a header, and the lookups search by stay, by patient code or card number,
 * and by business number.
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    public class PrepayDAL : AbstractDAL, IPrepayDAL
    {
        public PrepayDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertPrepayRecord(PrepayRecord model)
        {
            return Insert("PREPAY_RECORD", model);
        }

        public bool InsertPrepayPaymentRecord(decimal prepayId, PrepayPaymentRecord model)
        {
            // PREPAY_ID and its value are passed to Insert apart from the model, which ties the
            // payment line to its header.
            return Insert("PREPAY_PAYMENT_RECORD", model, "PREPAY_ID", prepayId) > 0;
        }

        public PrepayRecord SelectPrepayRecord(decimal prepayId)
        {
            return First<PrepayRecord>(Query("SELECT * FROM PREPAY_RECORD WHERE PREPAY_ID = @p0", prepayId));
        }

        public DataSet SelectPrepayPaymentRecord(decimal prepayId)
        {
            // Returns payment lines in AUTO_ID order with their pay type name. The LEFT JOIN keeps
            // lines whose type is missing from PAY_TYPE, and those lines have a null name.
            return Query("SELECT Y.*, T.PAY_TYPE_NAME FROM PREPAY_PAYMENT_RECORD Y LEFT JOIN PAY_TYPE T ON T.PAY_TYPE_ID = Y.PAY_TYPE_ID WHERE Y.PREPAY_ID = @p0 ORDER BY Y.AUTO_ID", prepayId);
        }

        public DataSet SelectPrepayRecordByPatInHosId(decimal patInHosId)
        {
            return Query("SELECT * FROM PREPAY_RECORD WHERE PAT_IN_HOS_ID = @p0 ORDER BY PREPAY_ID", patInHosId);
        }

        public bool UpdatePrepayIdBack(decimal prepayId, decimal newPrepayId)
        {
            // Sets PREPAY_ID_BACK only while it is still -1. The first call therefore succeeds,
            // and a later call on the same record returns false.
            return Execute("UPDATE PREPAY_RECORD SET PREPAY_ID_BACK = @p1 WHERE PREPAY_ID = @p0 AND PREPAY_ID_BACK = -1", prepayId, newPrepayId) > 0;
        }

        public bool AddTotalPrepay(decimal patInHosId, decimal amount)
        {
            // Adds amount to both TOTAL_PREPAY columns, treating NULL as 0; a negative amount
            // lowers them. The return value reflects only the PAT_IN_HOSPITAL update.
            Execute("UPDATE PAT_IN_HOS_EXTENDED SET TOTAL_PREPAY = ifnull(TOTAL_PREPAY, 0) + @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, amount);
            return Execute("UPDATE PAT_IN_HOSPITAL SET TOTAL_PREPAY = ifnull(TOTAL_PREPAY, 0) + @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, amount) > 0;
        }

        public DataSet SelectInPrepayRecord(string code, DateTime beginTime, DateTime endTime)
        {
            // code matches either the stay's PAT_IN_HOS_CODE or an OUT_CARD_NO of the stay's
            // outpatient. Each payment line gives one row, so a header with two lines appears
            // twice. BETWEEN includes both end times.
            return Query("SELECT R.*, Y.PAY_TYPE_ID, T.PAY_TYPE_NAME, Y.AMOUNT AS PAY_AMOUNT, Y.CARD_CODE, Y.BUSINESS_NO FROM PREPAY_RECORD R"
                + " JOIN PAT_IN_HOSPITAL P ON P.PAT_IN_HOS_ID = R.PAT_IN_HOS_ID JOIN PREPAY_PAYMENT_RECORD Y ON Y.PREPAY_ID = R.PREPAY_ID"
                + " LEFT JOIN PAY_TYPE T ON T.PAY_TYPE_ID = Y.PAY_TYPE_ID WHERE (P.PAT_IN_HOS_CODE = @p0 OR P.OUT_PAT_ID IN (SELECT OUT_PAT_ID FROM OUT_CARDS WHERE OUT_CARD_NO = @p0))"
                + " AND R.CREATE_TIME BETWEEN @p1 AND @p2 ORDER BY R.PREPAY_ID", code, beginTime, endTime);
        }

        public bool IsExistPrepayRecord(decimal patInHosId, string businessNo)
        {
            // Returns true when any payment line of this stay carries businessNo.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PREPAY_RECORD R JOIN PREPAY_PAYMENT_RECORD Y ON Y.PREPAY_ID = R.PREPAY_ID"
                + " WHERE R.PAT_IN_HOS_ID = @p0 AND Y.BUSINESS_NO = @p1", patInHosId, businessNo)) > 0;
        }

        public DataSet QueryPrepayRecord(string businessNo)
        {
            // Searches all stays and adds the stay's current TOTAL_PREPAY, which is null when the
            // PAT_IN_HOSPITAL row is missing.
            return Query("SELECT R.*, Y.PAY_TYPE_ID, Y.CARD_CODE, Y.BUSINESS_NO, H.TOTAL_PREPAY FROM PREPAY_RECORD R JOIN PREPAY_PAYMENT_RECORD Y ON Y.PREPAY_ID = R.PREPAY_ID"
                + " LEFT JOIN PAT_IN_HOSPITAL H ON H.PAT_IN_HOS_ID = R.PAT_IN_HOS_ID WHERE Y.BUSINESS_NO = @p0 ORDER BY R.PREPAY_ID", businessNo);
        }
    }
}
