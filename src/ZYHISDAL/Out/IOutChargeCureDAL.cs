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

        /// <summary>
        /// 发票明细，没有时为 null
        /// </summary>
        OutChargeCure SelectOutChargeCureById(decimal invoiceDetailId);

        /// <summary>
        /// 发票明细及其发票：INVOICE_DETAIL_ID、INVOICE_ID、INVOICE_CODE（发票已不在或未打印票号时为 ""）
        /// </summary>
        System.Data.DataSet SelectInvoiceViewMain(decimal invoiceDetailId);

        /// <summary>
        /// 发票的全部明细（诊疗与药品）：INVOICE_DETAIL_ID
        /// </summary>
        System.Data.DataSet SelectInvoiceDetailIds(decimal invoiceId);

        /// <summary>
        /// 删去诊疗明细（ID 逗号分隔），其金额从所在发票及其账户支付中减去；有删去的行为 true
        /// </summary>
        bool DeleteOutChargeCures(string invoiceDetailIds);

        /// <summary>
        /// 诊疗与药品明细（ID 逗号分隔）置为已执行；有改到的行为 true
        /// </summary>
        bool UpdateFlagExecForOutChargeExe(string invoiceDetailIds);

        /// <summary>
        /// 原发票明细（ID 逗号分隔）退费实际退回的金额：冲销负明细与重开明细的实收之和取负
        /// </summary>
        decimal SelectRefundedAmount(string oldInvoiceDetailIds);

        /// <summary>
        /// 写入由原明细（退费冲销、重开）而来的发票明细，返回明细ID
        /// </summary>
        decimal InsertOutChargeCure(OutChargeCure outChargeCure, decimal oldInvoiceDetailId);

        /// <summary>
        /// 改发票明细（ID 逗号分隔）的执行标志；exeDeptId 不为 null 时只改该执行科室的，executorId 不为 null 时记执行人与时间。有改到的为 true
        /// </summary>
        bool UpdateFlagExec(string invoiceDetailIds, bool flagExec, string exeDeptId, string executorId, System.DateTime execTime);

        /// <summary>
        /// 发票明细的计价项目为检验项目（FLAG_LAB）时写入检验收费明细（LAB_OUT_CHARGE_CURE），写入时为 true
        /// </summary>
        bool InsertLabOutChargeCure(decimal invoiceDetailId);

        /// <summary>
        /// 诊疗明细（ID 逗号分隔）的可退费标志置为 status；有改到的为 true
        /// </summary>
        bool UpdateFlagCanRefund(string invoiceDetailIds, int status);
    }
}
