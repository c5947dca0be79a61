/*
 * Writes and reads bank interface logs and bank settlement records with hand-written SQLite
 * statements, stamping CREATE_TIME with the database's local time. It also lists outpatient
 * invoices for a time range.
 */
using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 接口调用日志（表 BANK_SERVICE_LOG）
    /// </summary>
    public class BankServiceLogDAL : AbstractDAL, IBankServiceLogDAL
    {
        public BankServiceLogDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertBankServiceLog(string inValue, string outValue, string userSysId, string methodName, string memo)
        {
            return Execute("INSERT INTO BANK_SERVICE_LOG (IN_VALUE, OUT_VALUE, USER_SYS_ID, METHOD_NAME, MEMO, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3, @p4, datetime('now','localtime'))",
                inValue, outValue, userSysId, methodName, memo) > 0;
        }

        public bool InsertBankSettleRecord(decimal outPatId, string bankNo, decimal tranAmount, string bankSettleNo, string tranDate, string autoTranNo, string remark, string serviceCode, string settleId, int settleStatus, string settleCode)
        {
            return Execute("INSERT INTO BANK_SETTLE_RECORD (OUT_PAT_ID, BANK_NO, TRAN_AMOUNT, BANK_SETTLE_NO, TRAN_DATE, AUTO_TRAN_NO, REMARK, SERVICE_CODE, SETTLE_ID, SETTLE_STATUS, SETTLE_CODE, CREATE_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, datetime('now','localtime'))",
                outPatId, bankNo, tranAmount, bankSettleNo, tranDate, autoTranNo, remark, serviceCode, settleId, settleStatus, settleCode) > 0;
        }

        public System.Data.DataSet SelectBanSettleRecord(decimal outPatId, string bankSettleNo)
        {
            // Rows must match both patient and bank settlement number, and come back in insertion
            // order by AUTO_ID. TRAN_AMOUNT is also returned under the alias BANK_TRAN_AMT.
            return Query("SELECT *, TRAN_AMOUNT AS BANK_TRAN_AMT FROM BANK_SETTLE_RECORD WHERE OUT_PAT_ID = @p0 AND BANK_SETTLE_NO = @p1 ORDER BY AUTO_ID", outPatId, bankSettleNo);
        }

        public bool UpdateBanSettleRecord(decimal outPatId, string bankNo, decimal tranAmount, string bankSettleNo, string settleId, int settleStatus, string settleCode)
        {
            // Placeholders are positional. @p0 (patient) and @p3 (settlement number) select the
            // row, and the rest overwrite bank number, amount and settlement fields. Returns false
            // when no row matches.
            return Execute("UPDATE BANK_SETTLE_RECORD SET BANK_NO = @p1, TRAN_AMOUNT = @p2, SETTLE_ID = @p4, SETTLE_STATUS = @p5, SETTLE_CODE = @p6"
                + " WHERE OUT_PAT_ID = @p0 AND BANK_SETTLE_NO = @p3", outPatId, bankNo, tranAmount, bankSettleNo, settleId, settleStatus, settleCode) > 0;
        }

        public System.Data.DataSet SelectInvoiceInfoByConditions(string beginTime, string endTime, string billType, string hospitalId)
        {
            // Times are parsed by SQLite datetime(), and BETWEEN includes both ends. A null or
            // empty bill type or hospital ID drops that filter, so billType "" returns every
            // invoice type.
            return Query("SELECT INVOICE_ID, INVOICE_CODE, INVOICE_TYPE, OUT_PAT_ID, AMOUNT, GET_AMOUNT, OPERATOR_ID, CREATE_TIME FROM OUT_CHARGE_MAIN"
                + " WHERE CREATE_TIME BETWEEN datetime(@p0) AND datetime(@p1) AND (ifnull(@p2, '') = '' OR INVOICE_TYPE = @p2) AND (ifnull(@p3, '') = '' OR HOSPITAL_ID = @p3)"
                + " ORDER BY INVOICE_ID", beginTime, endTime, billType, hospitalId);
        }
    }
}
