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
    }
}
