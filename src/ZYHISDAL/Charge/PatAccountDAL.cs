/*
 * Keeps patient account balances. Each amount change updates BALANCE, logs a record that copies
 * the new balance, then recomputes BALANCE_BACK with SQL that PatAccountRecordsDAL also uses.
 */
using System;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 患者账户（表 PAT_ACCOUNT）及其收支记录（PAT_ACCOUNT_RECORDS，BALANCE 为记账后的余额）
    /// </summary>
    public class PatAccountDAL : AbstractDAL, IPatAccountDAL
    {
        public PatAccountDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertPatAccount(decimal outPatId)
        {
            return Insert("PAT_ACCOUNT", new object(), "OUT_PAT_ID", outPatId);
        }

        public decimal SelectVirtualBalance(decimal outPatId)
        {
            // Sums VIRTUAL_BALANCE over every account of the patient; a patient with no accounts
            // gives 0.
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(VIRTUAL_BALANCE), 0) FROM PAT_ACCOUNT WHERE OUT_PAT_ID = @p0", outPatId));
        }

        public PatAccount SelectPatAccountByOutPatId(decimal outPatId)
        {
            // When the patient has several accounts, the one with the lowest PAT_ACCOUNT_ID is
            // returned.
            return First<PatAccount>(Query("SELECT * FROM PAT_ACCOUNT WHERE OUT_PAT_ID = @p0 ORDER BY PAT_ACCOUNT_ID", outPatId));
        }

        public decimal AddPatAccountAmount(PatAccount patAccount, decimal cardId, decimal amount, int amountType, decimal invoiceId, string operatorId)
        {
            // The balance is updated first so that the record below copies the post-change
            // balance; 100 + (-30.456) rounds to 69.54, while AMOUNT keeps -30.456.
            Execute("UPDATE PAT_ACCOUNT SET BALANCE = ROUND(BALANCE + @p1, 2) WHERE PAT_ACCOUNT_ID = @p0", patAccount.PatAccountId, amount);
            Execute("INSERT INTO PAT_ACCOUNT_RECORDS (PAT_ACCOUNT_ID, OUT_PAT_ID, CARD_ID, AMOUNT, AMOUNT_TYPE, BALANCE, INVOICE_ID, OPERATOR_ID, CREATE_TIME)"
                + " SELECT PAT_ACCOUNT_ID, OUT_PAT_ID, @p1, @p2, @p3, BALANCE, @p4, @p5, datetime('now','localtime') FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = @p0",
                patAccount.PatAccountId, cardId, amount, amountType, invoiceId, operatorId);
            // The new record's id is read before the BALANCE_BACK update, which does not change
            // last_insert_rowid.
            decimal recordId = Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
            // The new record has no AMOUNT_PROP, so the LEFT JOIN counts it as refundable. A
            // balance of 80 with a refundable sum of 120 gives 80, and a negative sum gives 0.
            Execute(UpdateBalanceBackSql, patAccount.PatAccountId);
            return recordId;
        }

        /// <summary>
        /// 账户 @p0 的可退余额：可退资金属性（FUND_PROP.FLAG_BACK，未登记的属性按可退）的收支合计，不超过余额、不小于 0
        /// </summary>
        public const string UpdateBalanceBackSql = "UPDATE PAT_ACCOUNT SET BALANCE_BACK = MAX(0, MIN(BALANCE, (SELECT IFNULL(SUM(R.AMOUNT), 0)"
            + " FROM PAT_ACCOUNT_RECORDS R LEFT JOIN FUND_PROP F ON F.FUND_PROP_ID = R.AMOUNT_PROP WHERE R.PAT_ACCOUNT_ID = @p0 AND IFNULL(F.FLAG_BACK, 1) = 1)))"
            + " WHERE PAT_ACCOUNT_ID = @p0";
        public PatAccount SelectPatAccountById(decimal patAccountId)
        {
            return First<PatAccount>(Query("SELECT * FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = @p0", patAccountId));
        }

        public bool AddVirtualBalance(decimal outPatId, decimal amount)
        {
            // Changes every account of the patient and treats a null virtual balance as 0; returns
            // true when any row changed.
            return Execute("UPDATE PAT_ACCOUNT SET VIRTUAL_BALANCE = ROUND(IFNULL(VIRTUAL_BALANCE, 0) + @p1, 2) WHERE OUT_PAT_ID = @p0", outPatId, amount) > 0;
        }
    }
}
