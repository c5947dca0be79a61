using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊发票明细（OUT_CHARGE_CURE）
    /// </summary>
    public interface IOutChargeCureDAL
    {
        /// <summary>
        /// 写入发票明细，返回明细ID
        /// </summary>
        decimal InsertOutChargeCure(OutChargeCure outChargeCure);

        /// <summary>
        /// 改发票明细（ID 逗号分隔）的执行状态；有改到的行为 true
        /// </summary>
        bool UpdateFlagExecByInvoiceDetailIds(string invoiceDetailIds, bool flagExec);

        /// <summary>
        /// 发票的明细
        /// </summary>
        System.Collections.Generic.IList<OutChargeCure> SelectOutChargeCuresByInvoiceId(decimal invoiceId);

        /// <summary>
        /// 发票中的体检明细（ID1=11）置为已执行；有改到的行为 true
        /// </summary>
        bool UpdateFlagExecByInvoiceId(decimal invoiceId);
    }
}
