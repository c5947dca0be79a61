/*
 * Reads and writes account records, reports balances per fund property, and reassigns a record's
 * property, which refreshes the account's BALANCE_BACK.
 */
using System.Data;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    public class PatAccountRecordsDAL : AbstractDAL, IPatAccountRecordsDAL
    {
        public PatAccountRecordsDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public PatAccountRecords SelectPatAccountRecordsById(decimal recordId)
        {
            return First<PatAccountRecords>(Query("SELECT * FROM PAT_ACCOUNT_RECORDS WHERE RECORD_ID = @p0", recordId));
        }

        public decimal InsertPatAccountRecords(PatAccountRecords model)
        {
            return Insert("PAT_ACCOUNT_RECORDS", model);
        }

        public DataSet SelectFundPropBlance(decimal patAccountId)
        {
            // The inner join drops records without a registered fund property, which BALANCE_BACK
            // counts as refundable; properties summing to zero are left out.
            return Query("SELECT F.FUND_PROP_ID, F.FUND_PROP_NAME, F.FLAG_BACK, SUM(R.AMOUNT) AS BLANCE FROM PAT_ACCOUNT_RECORDS R"
                + " JOIN FUND_PROP F ON F.FUND_PROP_ID = R.AMOUNT_PROP WHERE R.PAT_ACCOUNT_ID = @p0"
                + " GROUP BY F.FUND_PROP_ID, F.FUND_PROP_NAME, F.FLAG_BACK HAVING SUM(R.AMOUNT) <> 0 ORDER BY F.FUND_PROP_ID", patAccountId);
        }

        public bool UpdateAmountProp(decimal recordId, int amountProp)
        {
            // Both @p0 in the shared SQL are swapped for a subquery that finds the record's
            // account; for an unknown record nothing changes and false is returned.
            bool updated = Execute("UPDATE PAT_ACCOUNT_RECORDS SET AMOUNT_PROP = @p1 WHERE RECORD_ID = @p0", recordId, amountProp) > 0;
            //资金属性决定可退余额
            Execute(PatAccountDAL.UpdateBalanceBackSql.Replace("@p0", "(SELECT PAT_ACCOUNT_ID FROM PAT_ACCOUNT_RECORDS WHERE RECORD_ID = @p0)"), recordId);
            return updated;
        }
    }
}
