using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票明细（OUT_CHARGE_CURE）
    /// </summary>
    public class OutChargeCureDAL : AbstractDAL, IOutChargeCureDAL
    {
        public OutChargeCureDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertOutChargeCure(OutChargeCure outChargeCure)
        {
            return Insert("OUT_CHARGE_CURE", outChargeCure);
        }

        public bool UpdateFlagExecByInvoiceDetailIds(string invoiceDetailIds, bool flagExec)
        {
            return Execute("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = @p1 WHERE instr(',' || @p0 || ',', ',' || INVOICE_DETAIL_ID || ',') > 0",
                invoiceDetailIds, flagExec) > 0;
        }

        public System.Collections.Generic.IList<OutChargeCure> SelectOutChargeCuresByInvoiceId(decimal invoiceId)
        {
            return ToList<OutChargeCure>(Query("SELECT * FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0 ORDER BY INVOICE_DETAIL_ID", invoiceId));
        }

        public bool UpdateFlagExecByInvoiceId(decimal invoiceId)
        {
            return Execute("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = 1 WHERE INVOICE_ID = @p0 AND ID1 = 11", invoiceId) > 0;
        }
    }
}
