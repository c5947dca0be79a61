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
            return Insert("OUT_CHARGE_MAIN", outChargeMain);
        }

        public bool InsertOutChargePay(decimal invoiceId, int payTypeId, decimal amount)
        {
            return Execute("INSERT INTO OUT_CHARGE_PAY (INVOICE_ID, PAY_TYPE_ID, AMOUNT) VALUES (@p0, @p1, @p2)", invoiceId, payTypeId, amount) > 0;
        }

        public DataSet SelectInvoiceDeaInfoByIdList(string invoiceDetailIds)
        {
            return Query("SELECT INVOICE_DETAIL_ID, INVOICE_ID FROM OUT_CHARGE_CURE"
                + " WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0 ORDER BY INVOICE_DETAIL_ID", invoiceDetailIds);
        }

        public DataSet GetInvoiceInfo(decimal outPatId, decimal id1, string col1, string hospitalId)
        {
            return Query("SELECT D.OUT_PAT_ID, D.COL1, D.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE D.OUT_PAT_ID = @p0 AND D.ID1 = @p1 AND D.COL1 = @p2 AND M.HOSPITAL_ID = @p3 AND M.INVOICE_STATUS = 0 AND D.QUANTITY > 0"
                + " ORDER BY D.INVOICE_DETAIL_ID", outPatId, id1, col1, hospitalId);
        }

        public DataSet SelectNewInvoiceDetailInfoByInvoiceId(string invoiceIds)
        {
            return Query("SELECT D.INVOICE_DETAIL_ID, CASE WHEN M.INVOICE_STATUS = 1 THEN 1 ELSE 0 END AS IS_REFUND_INVOICE,"
                + " IFNULL((SELECT N.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE N WHERE N.OLD_INVOICE_DETAIL_ID = D.INVOICE_DETAIL_ID AND N.QUANTITY > 0), 0) AS NEW_INVOICE_DETAIL_ID"
                + " FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 AND D.QUANTITY > 0 ORDER BY D.INVOICE_DETAIL_ID", invoiceIds);
        }

        public DataSet SelectNewInvoiceDetailInfoByInvoiceIdMerge(string invoiceIds, string mergedInvoiceIds)
        {
            return Query("SELECT D.INVOICE_DETAIL_ID, CASE WHEN M.INVOICE_STATUS = 1 THEN 1 ELSE 0 END AS IS_REFUND_INVOICE,"
                + " IFNULL((SELECT N.INVOICE_DETAIL_ID FROM INVOICE_ID_LOG L JOIN OUT_CHARGE_CURE N ON N.INVOICE_DETAIL_ID = L.INVOICE_DETAIL_ID_NEW"
                + " WHERE L.INVOICE_DETAIL_ID = D.INVOICE_DETAIL_ID AND N.QUANTITY > 0 AND instr(',' || @p1 || ',', ',' || N.INVOICE_ID || ',') > 0), 0) AS NEW_INVOICE_DETAIL_ID"
                + " FROM OUT_CHARGE_CURE D JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = D.INVOICE_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 AND D.QUANTITY > 0 ORDER BY D.INVOICE_DETAIL_ID", invoiceIds, mergedInvoiceIds);
        }

        public DataSet SelectRefundInvoiceDetailInfoByInvoiceId(string invoiceIds)
        {
            return Query("SELECT R.INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE R JOIN OUT_CHARGE_CURE D ON D.INVOICE_DETAIL_ID = R.OLD_INVOICE_DETAIL_ID"
                + " WHERE instr(',' || @p0 || ',', ',' || D.INVOICE_ID || ',') > 0 AND R.QUANTITY < 0 ORDER BY R.INVOICE_DETAIL_ID", invoiceIds);
        }
    }
}
