/*
 * Reads and writes a patient account's ledger. GetFundPropBlance loads the balance of each fund
 * property and filters it in memory. Both AddPatAccountRecordsByConsumption overloads negate their
 * amount before calling IPatAccountDAL.AddPatAccountAmount. As a result, a positive consumption
 * lowers the balance and a negative one returns money to the account. The overloads differ in
 * where the amount and account come from: one sums invoice details and builds the account from the
 * model's IDs, the other uses param.Amount and loads the account by patient.
 */
using System;
using System.Data;
using ZYHISDAL.Charge;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISBLLComm.CardPayment
{
    /// <summary>
    /// 患者账户收支记录（账本）
    /// </summary>
    public class PatAccountRecordsBL : AbstractBLL
    {
        public PatAccountRecordsBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public PatAccountRecordsBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 账户各资金属性的余额（FUND_PROP_ID、FLAG_BACK、BLANCE）；onlyBack 为 true 时只要可退的，containZero 为 true 时含余额为 0 的
        /// </summary>
        public DataSet GetFundPropBlance(decimal patAccountId, bool onlyBack, bool containZero)
        {
            // The DAL returns all fund properties, and filtering happens afterwards on the client.
            DataSet ds = GetDALInstance<IPatAccountRecordsDAL>().SelectFundPropBlance(patAccountId);
            DataView view = ds.Tables[0].DefaultView;
            // "1 = 1" lets the optional AND clause attach either way. For example, onlyBack true
            // with containZero false gives "FLAG_BACK = 1 AND BLANCE <> 0". Both false gives "1 =
            // 1 AND BLANCE <> 0". Both true gives just "FLAG_BACK = 1".
            view.RowFilter = (onlyBack ? "FLAG_BACK = 1" : "1 = 1") + (containZero ? "" : " AND BLANCE <> 0");
            // ToTable copies only the rows that pass the filter into a new table.
            DataTable table = view.ToTable();
            // The unfiltered table is removed so callers reading Tables[0] get the filtered copy.
            ds.Tables.Clear();
            ds.Tables.Add(table);
            return ds;
        }

        /// <summary>
        /// 按发票明细（逗号隔开）记一笔消费：账户（取自 model）余额减去这些明细金额之和（负明细为退回），记入账本
        /// </summary>
        public bool AddPatAccountRecordsByConsumption(PatAccountRecords model, string invoiceDetailIds)
        {
            // The charge DAL returns the total of the comma-separated invoice detail IDs.
            decimal amount = GetDALInstance<IChargeDAL>().SelectInvoiceDetailAmount(invoiceDetailIds);
            // Only the two IDs are filled in; the account is not loaded from the database.
            PatAccount account = new PatAccount { PatAccountId = model.PatAccountId, OutPatId = model.OutPatId };
            // The amount is negated and the type is fixed to 3 (consumption). For example, details
            // totalling 50 pass -50, and a total of -20 passes +20. The result is true only when
            // the DAL returns more than 0.
            return GetDALInstance<IPatAccountDAL>().AddPatAccountAmount(account, model.CardId, -amount, 3, model.InvoiceId, hisDataObj.UserSysId) > 0;
        }

        /// <summary>
        /// 记一笔消费：账户余额减去 param.Amount（为负时是退回账户），记入账本（收支类型 param.AmountType，票据 invoice，可为 null）；
        /// charges 为这次已汇总的费用变动（金额以 param.Amount 为准）。返回账本记录ID
        /// </summary>
        public decimal AddPatAccountRecordsByConsumption(ParamAddPatAccountRecords param, System.Collections.Generic.IList<ZYHISBLLComm.ChargeFee.ParamCharge> charges,
            OutChargeMain invoice)
        {
            // The account is looked up by patient, and a missing account throws before anything is
            // written.
            PatAccount account = GetDALInstance<IPatAccountDAL>().SelectPatAccountByOutPatId(param.PatId);
            if (account == null)
            {
                throw new Exception("患者没有账户！");
            }
            // A null invoice is recorded as invoice ID 0. The DAL's return value is passed back as
            // the ledger record ID.
            return GetDALInstance<IPatAccountDAL>().AddPatAccountAmount(account, param.CardId, -param.Amount, param.AmountType,
                invoice == null ? 0 : invoice.InvoiceId, hisDataObj.UserSysId);
        }
    }
}
