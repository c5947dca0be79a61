/*
 * Writes and queries outpatient invoices (OUT_CHARGE_MAIN), their payment rows (OUT_CHARGE_PAY)
 * and, through joins, their details in OUT_CHARGE_CURE. Inserting an invoice fills a missing code
 * from a serial before the row is written, and pay rows are added separately per invoice. Deleting
 * an invoice removes its pay rows before the invoice itself. Many queries take IDs as
 * comma-separated text matched whole by a wrapped-comma instr test. Several queries share the
 * DetailSql column list, and two run a pair of SELECTs in one call to return invoice headers and
 * detail rows together.
 */
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票（OUT_CHARGE_MAIN）及其支付（OUT_CHARGE_PAY）
    /// </summary>
    public class OutChargeMainDAL : AbstractDAL, IOutChargeMainDAL
    {
        public OutChargeMainDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertOutChargeMain(OutChargeMain outChargeMain)
        {
            if (string.IsNullOrEmpty(outChargeMain.InvoiceCode))
            {
                // Changes the caller's model: a null or empty code becomes the next INVOICE_CODE
                // serial padded to ten digits. For example, 123 gives 0000000123, and a value
                // longer than ten digits keeps all its digits.
                outChargeMain.InvoiceCode = new CreateSerial(transfer).GetNewSerial("INVOICE_CODE").ToString("0000000000");
            }
            return Insert("OUT_CHARGE_MAIN", outChargeMain);
        }

        public bool InsertOutChargePay(decimal invoiceId, int payTypeId, decimal amount, int payTypePal = -1)
        {
            // payTypePal defaults to -1, the same value SelectOutChargePays substitutes for a NULL
            // PAY_TYPE_PAL.
            return Execute("INSERT INTO OUT_CHARGE_PAY (INVOICE_ID, PAY_TYPE_ID, AMOUNT, PAY_TYPE_PAL) VALUES (@p0, @p1, @p2, @p3)", invoiceId, payTypeId, amount, payTypePal) > 0;
        }

        public DataSet SelectInvoiceDeaInfoByIdList(string invoiceDetailIds)
        {
            return Query("SELECT INVOICE_DETAIL_ID, INVOICE_ID, ORDER_ID, CHARGE_ID FROM OUT_CHARGE_CURE"
                + " WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0 ORDER BY INVOICE_DETAIL_ID", invoiceDetailIds);
        }

        public DataSet GetInvoiceInfo(decimal outPatId, decimal id1, string col1, string hospitalId)
        {
            // Returns only positive-quantity details on INVOICE_STATUS 0 invoices in the given
            // hospital.
            return Query("SELECT D.OUT_PAT_ID, D.COL1, D.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE D.OUT_PAT_ID = @p0 AND D.ID1 = @p1 AND D.COL1 = @p2 AND M.HOSPITAL_ID = @p3 AND M.INVOICE_STATUS = 0 AND D.QUANTITY > 0"
                + " ORDER BY D.INVOICE_DETAIL_ID", outPatId, id1, col1, hospitalId);
        }

        public DataSet SelectNewInvoiceDetailInfoByInvoiceId(string invoiceIds)
        {
            // IS_REFUND_INVOICE is 1 when the invoice status is 1. NEW_INVOICE_DETAIL_ID is a
            // positive detail whose OLD_INVOICE_DETAIL_ID points back here, or 0 when there is
            // none; if several point back, the scalar subquery takes the first row SQLite yields.
            return Query("SELECT D.INVOICE_DETAIL_ID, CASE WHEN M.INVOICE_STATUS = 1 THEN 1 ELSE 0 END AS IS_REFUND_INVOICE,"
                + " IFNULL((SELECT N.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE N WHERE N.OLD_INVOICE_DETAIL_ID = D.INVOICE_DETAIL_ID AND N.QUANTITY > 0), 0) AS NEW_INVOICE_DETAIL_ID"
                + " FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 AND D.QUANTITY > 0 ORDER BY D.INVOICE_DETAIL_ID", invoiceIds);
        }

        public DataSet SelectNewInvoiceDetailInfoByInvoiceIdMerge(string invoiceIds, string mergedInvoiceIds)
        {
            // Here the replacement detail is found through INVOICE_ID_LOG instead of
            // OLD_INVOICE_DETAIL_ID. It counts only when its invoice is in mergedInvoiceIds.
            return Query("SELECT D.INVOICE_DETAIL_ID, CASE WHEN M.INVOICE_STATUS = 1 THEN 1 ELSE 0 END AS IS_REFUND_INVOICE,"
                + " IFNULL((SELECT N.INVOICE_DETAIL_ID FROM INVOICE_ID_LOG L JOIN OUT_CHARGE_CURE N ON N.INVOICE_DETAIL_ID = L.INVOICE_DETAIL_ID_NEW"
                + " WHERE L.INVOICE_DETAIL_ID = D.INVOICE_DETAIL_ID AND N.QUANTITY > 0 AND instr(',' || @p1 || ',', ',' || N.INVOICE_ID || ',') > 0), 0) AS NEW_INVOICE_DETAIL_ID"
                + " FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 AND D.QUANTITY > 0 ORDER BY D.INVOICE_DETAIL_ID", invoiceIds, mergedInvoiceIds);
        }

        public DataSet SelectRefundInvoiceDetailInfoByInvoiceId(string invoiceIds)
        {
            // The self-join returns negative-quantity details whose OLD_INVOICE_DETAIL_ID points
            // to a detail on one of the listed invoices.
            return Query("SELECT R.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE R JOIN OUT_CHARGE_CURE D ON D.INVOICE_DETAIL_ID = R.OLD_INVOICE_DETAIL_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 AND R.QUANTITY < 0 ORDER BY R.INVOICE_DETAIL_ID", invoiceIds);
        }

        public DataSet SelectOutChargeInvoiceDetailsRegister(System.Collections.Generic.IList<decimal> invoiceIds, string payInOutType, string balanceType)
        {
            // Each boolean comparison yields 0 or 1. So payInOutType '1' keeps positive quantities
            // and any other value keeps zero or negative ones; balanceType '0' keeps status-0
            // invoices and any other value keeps the rest. For example, ('1','0') gives the
            // positive details of status-0 invoices. invoiceIds is joined with bare commas to suit
            // the instr test.
            return Query("SELECT D.INVOICE_DETAIL_ID, D.QUANTITY FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 AND (D.QUANTITY > 0) = (@p1 = '1') AND (M.INVOICE_STATUS = 0) = (@p2 = '0')"
                + " ORDER BY D.INVOICE_DETAIL_ID", string.Join(",", invoiceIds), payInOutType, balanceType);
        }

        public OutChargeMain SelectChargeMainById(decimal invoiceId)
        {
            return First<OutChargeMain>(Query("SELECT * FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = @p0", invoiceId));
        }

        /// <summary>
        /// 发票明细的列（D 明细、M 发票、P 收费项目）
        /// </summary>
        private const string DetailSql = "SELECT M.INVOICE_ID, M.INVOICE_CODE, M.INVOICE_TYPE, M.CREATE_TIME, M.OUT_PAT_ID, D.INVOICE_DETAIL_ID, D.CHARGE_ID, P.CHARGE_CODE,"
            + " P.CHARGE_NAME, P.SPEC, P.MEASURE_UNIT_NAME AS UNIT, D.PRICE, D.QUANTITY, D.AMOUNT, D.PREFERENTIAL_AMOUNT, D.GET_AMOUNT, D.DOC_SYS_ID, D.BILL_DEPT_ID, D.EXE_DEPT_ID,"
            + " D.SELF_BURDEN_RATIO, X.DEPT_NAME FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = D.CHARGE_ID"
            + " LEFT JOIN DEPARTMENT X ON X.DEPT_ID = D.EXE_DEPT_ID";

        public DataSet SelectClinicRecord(decimal outPatId, string beginDate, string endDate)
        {
            // Callers append WHERE and ORDER BY clauses to DetailSql, whose LEFT JOINs keep
            // details with no matching charge or department (their names come back null). The day
            // range is inclusive at both ends because both sides pass through date().
            return Query(DetailSql + " WHERE M.OUT_PAT_ID = @p0 AND M.INVOICE_STATUS = 0 AND date(M.CREATE_TIME) BETWEEN date(@p1) AND date(@p2)"
                + " ORDER BY M.INVOICE_ID, D.INVOICE_DETAIL_ID", outPatId, beginDate, endDate);
        }

        public DataSet SelectInvoiceALLMessage(string invoiceId)
        {
            // Runs two statements in one call. The first gives the invoice with its network
            // settlement fields, which are null when no OUT_NETWORK_VS_INVOICE link exists. The
            // second totals the details by executing department and invoice item.
            return Query("SELECT M.*, S.OUT_NETWORK_SETTLE_MAIN_ID, S.NETWORKING_PAT_CLASS_ID, S.NETWORK_PAT_NAME FROM OUT_CHARGE_MAIN M"
                + " LEFT JOIN OUT_NETWORK_VS_INVOICE V ON V.INVOICE_ID = M.INVOICE_ID LEFT JOIN OUT_NETWORK_SETTLE_MAIN S ON S.OUT_NETWORK_SETTLE_ID = V.OUT_NETWORK_SETTLE_ID"
                + " WHERE M.INVOICE_ID = @p0;"
                + " SELECT M.INVOICE_ID, M.INVOICE_CODE, D.EXE_DEPT_ID, X.DEPT_NAME AS EXE_DEPT_NAME, P.INVOICE_ITEM_ID, I.INVOICE_NAME, SUM(D.AMOUNT) AS AMOUNT,"
                + " SUM(D.PREFERENTIAL_AMOUNT) AS PREFERENTIAL_AMOUNT, SUM(D.GET_AMOUNT) AS GET_AMOUNT FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = D.CHARGE_ID LEFT JOIN INVOICE_ITEM I ON I.INVOICE_ITEM_ID = P.INVOICE_ITEM_ID LEFT JOIN DEPARTMENT X ON X.DEPT_ID = D.EXE_DEPT_ID"
                + " WHERE D.INVOICE_ID = @p0 GROUP BY M.INVOICE_ID, M.INVOICE_CODE, D.EXE_DEPT_ID, X.DEPT_NAME, P.INVOICE_ITEM_ID, I.INVOICE_NAME ORDER BY D.EXE_DEPT_ID, P.INVOICE_ITEM_ID", invoiceId);
        }

        public DataSet SelectInvoiceDetailInfoByConditions(decimal outPatId, System.DateTime beginTime, System.DateTime endTime)
        {
            // Unlike SelectClinicRecord, this includes invoices of every status.
            return Query(DetailSql + " WHERE M.OUT_PAT_ID = @p0 AND date(M.CREATE_TIME) BETWEEN date(@p1) AND date(@p2) ORDER BY M.INVOICE_ID, D.INVOICE_DETAIL_ID",
                outPatId, beginTime, endTime);
        }

        public DataSet SelectInvoiceInfo(string invoiceIds)
        {
            // PAY_AMOUNT is the sum of the invoice's pay rows and is NULL when it has none. The
            // second statement lists the details of the same invoices.
            return Query("SELECT M.*, (SELECT SUM(Y.AMOUNT) FROM OUT_CHARGE_PAY Y WHERE Y.INVOICE_ID = M.INVOICE_ID) AS PAY_AMOUNT FROM OUT_CHARGE_MAIN M"
                + " WHERE instr(',' || @p0 || ',', ',' || M.INVOICE_ID || ',') > 0 ORDER BY M.INVOICE_ID;"
                + " SELECT D.INVOICE_ID, D.INVOICE_DETAIL_ID, D.CHARGE_ID, P.CHARGE_CODE, P.CHARGE_NAME, P.SPEC, P.MEASURE_UNIT_NAME AS UNIT, D.PRICE, D.QUANTITY, D.AMOUNT,"
                + " D.GET_AMOUNT, E.DEPT_NAME FROM OUT_CHARGE_CURE D LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = D.CHARGE_ID LEFT JOIN DEPARTMENT E ON E.DEPT_ID = D.EXE_DEPT_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 ORDER BY D.INVOICE_ID, D.INVOICE_DETAIL_ID", invoiceIds);
        }

        public DataSet SelectInvoiceDetailByDate(decimal outPatId, string beginDate, string endDate)
        {
            // Includes all invoice statuses; the department table is joined twice, once for the
            // executing and once for the billing department name.
            return Query("SELECT P.CHARGE_CODE, P.CHARGE_NAME, P.MEASURE_UNIT_NAME AS UNIT, D.QUANTITY, D.GET_AMOUNT, E.DEPT_NAME AS EXE_DEPT_NAME, B.DEPT_NAME AS BILL_DEPT_NAME"
                + " FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = D.CHARGE_ID"
                + " LEFT JOIN DEPARTMENT E ON E.DEPT_ID = D.EXE_DEPT_ID LEFT JOIN DEPARTMENT B ON B.DEPT_ID = D.BILL_DEPT_ID"
                + " WHERE M.OUT_PAT_ID = @p0 AND date(M.CREATE_TIME) BETWEEN date(@p1) AND date(@p2) ORDER BY M.INVOICE_ID, D.INVOICE_DETAIL_ID", outPatId, beginDate, endDate);
        }

        public DataSet SelectInvoiceMainByConditions(decimal outPatId, string invoiceCode, string outPatCode, string operatorId, System.DateTime beginTime, System.DateTime endTime, string hospitalId)
        {
            // Each filter is optional: an outPatId of 0 or less, or a null or empty string, drops
            // that condition. outPatCode is matched as a card number in OUT_CARDS. The time range
            // uses CREATE_TIME, falls back to CHARGE_TIME when it is NULL, and is inclusive at
            // both ends.
            return Query("SELECT M.*, P.PAT_NAME, P.OUT_PAT_CODE FROM OUT_CHARGE_MAIN M LEFT JOIN OUT_PAT P ON P.OUT_PAT_ID = M.OUT_PAT_ID"
                + " WHERE (@p0 <= 0 OR M.OUT_PAT_ID = @p0) AND (ifnull(@p1, '') = '' OR M.INVOICE_CODE = @p1)"
                + " AND (ifnull(@p2, '') = '' OR M.OUT_PAT_ID IN (SELECT OUT_PAT_ID FROM OUT_CARDS WHERE OUT_CARD_NO = @p2))"
                + " AND (ifnull(@p3, '') = '' OR M.OPERATOR_ID = @p3) AND ifnull(M.CREATE_TIME, M.CHARGE_TIME) BETWEEN @p4 AND @p5"
                + " AND (ifnull(@p6, '') = '' OR M.HOSPITAL_ID = @p6) ORDER BY M.INVOICE_ID", outPatId, invoiceCode, outPatCode, operatorId, beginTime, endTime, hospitalId);
        }

        public DataSet SelectInvoiceDetails(decimal invoiceId)
        {
            return Query(DetailSql + " WHERE D.INVOICE_ID = @p0 ORDER BY D.INVOICE_DETAIL_ID", invoiceId);
        }

        public bool DeleteOutChargeMain(decimal invoiceId)
        {
            // Pay rows are removed first so none is left pointing at a deleted invoice.
            Execute("DELETE FROM OUT_CHARGE_PAY WHERE INVOICE_ID = @p0", invoiceId);
            // The >= 0 test makes the result true whenever the delete runs, even if no invoice
            // matched.
            return Execute("DELETE FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = @p0", invoiceId) >= 0;
        }

        public System.Collections.Generic.IList<OutPayment> SelectOutChargePays(decimal invoiceId)
        {
            System.Collections.Generic.List<OutPayment> pays = new System.Collections.Generic.List<OutPayment>();
            // IFNULL turns a NULL PAY_TYPE_PAL into -1, so the conversion below never sees DBNull
            // in that column.
            foreach (DataRow row in Query("SELECT PAY_TYPE_ID, AMOUNT, IFNULL(PAY_TYPE_PAL, -1) AS PAY_TYPE_PAL FROM OUT_CHARGE_PAY WHERE INVOICE_ID = @p0 ORDER BY PAY_ID", invoiceId).Tables[0].Rows)
            {
                pays.Add(new OutPayment { PayType = System.Convert.ToInt32(row["PAY_TYPE_ID"]), InAmount = System.Convert.ToDecimal(row["AMOUNT"]), PayTypePal = System.Convert.ToInt32(row["PAY_TYPE_PAL"]) });
            }
            return pays;
        }

        public bool UpdateInvoiceStatus(decimal invoiceId, int invoiceStatus)
        {
            return Execute("UPDATE OUT_CHARGE_MAIN SET INVOICE_STATUS = @p1 WHERE INVOICE_ID = @p0", invoiceId, invoiceStatus) > 0;
        }

        public DataSet SelectInvoiceDeaInfoByInvoiceId(string invoiceIds)
        {
            // The list is matched against each invoice's RELATION_ID, not its INVOICE_ID. Only
            // invoices with INVOICE_TYPE below 40000 and details with positive quantity count.
            return Query("SELECT D.INVOICE_DETAIL_ID, D.INVOICE_ID, D.ORDER_ID, D.CHARGE_ID FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || M.RELATION_ID || ',') > 0 AND M.INVOICE_TYPE < 40000 AND D.QUANTITY > 0 ORDER BY D.INVOICE_DETAIL_ID", invoiceIds);
        }

        public bool UpdateInvoiceInvalid(decimal invoiceId, string operatorId, System.DateTime invalidTime)
        {
            // The FLAG_INVALID guard leaves an already voided invoice unchanged and returns false.
            return Execute("UPDATE OUT_CHARGE_MAIN SET FLAG_INVALID = 1, INVALID_OPERATOR_ID = @p1, INVALID_TIME = @p2 WHERE INVOICE_ID = @p0 AND FLAG_INVALID = 0",
                invoiceId, operatorId, invalidTime) > 0;
        }

        public DataSet SelectInvoiceItemSums(decimal outPatId, string invoiceCode, bool isByTime, System.DateTime beginTime, System.DateTime endTime,
            string hospitalId, int isCardPayType)
        {
            // The inner query groups status-0 details per invoice and invoice item. CARD_PAY_TYPE
            // is 1 when the invoice has a PAY_TYPE_ID 2 pay row, else 0. An empty code or
            // hospital, or an isCardPayType of -1, disables that filter. For the patient, only -1
            // means any patient, not 0 as in SelectInvoiceMainByConditions. isByTime switches the
            // CHARGE_TIME range on or off, and CHARGE_TIME is also returned as CREATE_TIME.
            return Query("SELECT * FROM (SELECT M.OUT_PAT_ID, M.INVOICE_ID, M.INVOICE_CODE, M.AMOUNT, M.GET_AMOUNT, M.MED_INSURANCE_AMOUNT, M.PREFERENTIAL_AMOUNT,"
                + " M.CHARGE_TIME AS CREATE_TIME, EXISTS (SELECT 1 FROM OUT_CHARGE_PAY Y WHERE Y.INVOICE_ID = M.INVOICE_ID AND Y.PAY_TYPE_ID = 2) AS CARD_PAY_TYPE,"
                + " M.CHARGE_CLASS_ID, P.INVOICE_ITEM_ID, I.INVOICE_NAME, SUM(D.AMOUNT) AS SUM_AMOUNT, SUM(D.GET_AMOUNT) AS SUM_GET_AMOUNT,"
                + " SUM(D.MED_INSURANCE_AMOUNT) AS SUM_MED_INSURANCE_AMOUNT, SUM(D.PREFERENTIAL_AMOUNT) AS SUM_PREFERENTIAL_AMOUNT"
                + " FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_CURE D ON D.INVOICE_ID = M.INVOICE_ID LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = D.CHARGE_ID"
                + " LEFT JOIN INVOICE_ITEM I ON I.INVOICE_ITEM_ID = P.INVOICE_ITEM_ID"
                + " WHERE M.INVOICE_STATUS = 0 AND (@p0 = -1 OR M.OUT_PAT_ID = @p0) AND (IFNULL(@p1, '') = '' OR M.INVOICE_CODE = @p1)"
                + " AND (@p2 = 0 OR M.CHARGE_TIME BETWEEN @p3 AND @p4) AND (IFNULL(@p5, '') = '' OR M.HOSPITAL_ID = @p5)"
                + " GROUP BY M.INVOICE_ID, P.INVOICE_ITEM_ID) WHERE @p6 = -1 OR CARD_PAY_TYPE = @p6 ORDER BY INVOICE_ID, INVOICE_ITEM_ID",
                outPatId, invoiceCode, isByTime, beginTime, endTime, hospitalId, isCardPayType);
        }

        public DataSet SelectValidDetailsByOrderIds(decimal outPatId, string orderIds)
        {
            // Returns the patient's positive-quantity details on status-0 invoices whose ORDER_ID
            // is in the list.
            return Query("SELECT D.ORDER_ID, D.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE D.OUT_PAT_ID = @p0 AND M.INVOICE_STATUS = 0 AND D.QUANTITY > 0 AND instr(',' || @p1 || ',', ',' || D.ORDER_ID || ',') > 0"
                + " ORDER BY D.INVOICE_DETAIL_ID", outPatId, orderIds);
        }

        public DataSet SelectPatInvoiceDetails(decimal outPatId, string invoiceDetailIds)
        {
            // Uses the same filters as above but is keyed by detail ID, and adds the invoice type
            // and execution flag.
            return Query("SELECT D.INVOICE_DETAIL_ID, M.INVOICE_TYPE, D.FLAG_EXEC FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE D.OUT_PAT_ID = @p0 AND M.INVOICE_STATUS = 0 AND D.QUANTITY > 0 AND instr(',' || @p1 || ',', ',' || D.INVOICE_DETAIL_ID || ',') > 0"
                + " ORDER BY D.INVOICE_DETAIL_ID", outPatId, invoiceDetailIds);
        }
    }
}
