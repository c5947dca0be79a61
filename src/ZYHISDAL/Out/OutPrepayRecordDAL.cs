/*
 * Records outpatient prepayments: the OUT_PREPAY_RECORD header and its payment lines in
 * OUT_PREPAY_PAYMENT_RECORD. RecordSql is shared by the card-and-time query and the
 * business-number query, which add their own WHERE clauses. IsExistPrepayRecord checks whether a
 * payment with a given business number is already on file for the patient.
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class OutPrepayRecordDAL : AbstractDAL, IOutPrepayRecordDAL
    {
        /// <summary>
        /// Produces one row per payment line, so a prepayment paid in two ways appears twice. The
        /// header columns repeat, and the account balance comes from the patient's PAT_ACCOUNT.
        /// </summary>
        private const string RecordSql = "SELECT R.*, Y.PAY_TYPE_ID, T.PAY_TYPE_NAME, Y.AMOUNT AS PAY_AMOUNT, Y.CARD_CODE, Y.BUSINESS_NO, A.BALANCE FROM OUT_PREPAY_RECORD R"
            + " JOIN OUT_PREPAY_PAYMENT_RECORD Y ON Y.OUT_PREPAY_ID = R.OUT_PREPAY_ID LEFT JOIN PAY_TYPE T ON T.PAY_TYPE_ID = Y.PAY_TYPE_ID"
            + " LEFT JOIN PAT_ACCOUNT A ON A.OUT_PAT_ID = R.PAT_ID";

        public OutPrepayRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertOutPrepayRecord(OutPrepayRecord model)
        {
            return Insert("OUT_PREPAY_RECORD", model);
        }

        public bool InsertOutPrepayPaymentRecord(OutPrepayPaymentRecord model)
        {
            return Insert("OUT_PREPAY_PAYMENT_RECORD", model) > 0;
        }

        public OutPrepayRecord SelectOutPrepayRecord(decimal outPrepayId)
        {
            return First<OutPrepayRecord>(Query("SELECT * FROM OUT_PREPAY_RECORD WHERE OUT_PREPAY_ID = @p0", outPrepayId));
        }

        public DataSet SelectOutPrepayPaymentRecord(decimal outPrepayId)
        {
            return Query("SELECT * FROM OUT_PREPAY_PAYMENT_RECORD WHERE OUT_PREPAY_ID = @p0 ORDER BY AUTO_ID", outPrepayId);
        }

        public DataSet SelectOutPrepayRecord(string outPatCode, DateTime beginTime, DateTime endTime)
        {
            // The card number leads to the patient through OUT_CARDS. BETWEEN includes both
            // beginTime and endTime.
            return Query(RecordSql + " WHERE R.PAT_ID IN (SELECT OUT_PAT_ID FROM OUT_CARDS WHERE OUT_CARD_NO = @p0)"
                + " AND R.CREATE_TIME BETWEEN @p1 AND @p2 ORDER BY R.OUT_PREPAY_ID", outPatCode, beginTime, endTime);
        }

        public bool IsExistPrepayRecord(decimal patId, string businessNo)
        {
            // Counts payment lines that carry the business number for this patient, so any match
            // at all returns true.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM OUT_PREPAY_RECORD R JOIN OUT_PREPAY_PAYMENT_RECORD Y ON Y.OUT_PREPAY_ID = R.OUT_PREPAY_ID"
                + " WHERE R.PAT_ID = @p0 AND Y.BUSINESS_NO = @p1", patId, businessNo)) > 0;
        }

        public DataSet QueryPrepayRecord(string businessNo)
        {
            return Query(RecordSql + " WHERE Y.BUSINESS_NO = @p0 ORDER BY R.OUT_PREPAY_ID", businessNo);
        }
    }
}
