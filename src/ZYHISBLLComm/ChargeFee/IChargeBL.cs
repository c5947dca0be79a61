using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISBLLComm.ChargeFee
{
    /// <summary>
    /// 门诊收费
    /// </summary>
    public interface IChargeBL
    {
        /// <summary>
        /// 逗号隔开的 AUTO_ID 对应的有效临时收费
        /// </summary>
        IList<OutOrderChargeTmp> GetOutOrderChargeTmpListByAutoIdList(string autoIds);

        /// <summary>
        /// 患者开票日期在 beginDate 至 endDate 的发票明细（含退费的负数明细）
        /// </summary>
        DataSet QueryInvoiceDeatilByDateAndoutPatId(string beginDate, string endDate, decimal outPatId);

        /// <summary>
        /// 撤销划价：诊疗明细（ID 逗号分隔）置为未执行；有改到的行为 true
        /// </summary>
        bool ModifyInvoiceDetailChargeFlagExec(string invoiceDetailIds);

        /// <summary>
        /// 诊疗明细对应的门诊医嘱明细改状态（撤去执行）
        /// </summary>
        bool ModifyMzOrdersStatusBilling(string invoiceDetailIds, int orderStatus);

        /// <summary>
        /// 撤销的诊疗明细转回临时收费（划价单）
        /// </summary>
        bool SaveOutOrderChargeTmp(OutChargeCure outChargeCure);

        /// <summary>
        /// 发票的全部明细：INVOICE_DETAIL_ID
        /// </summary>
        DataSet SelectInvoiceMain(string invoiceId);

        /// <summary>
        /// 删去发票及其支付
        /// </summary>
        bool DeleteInvoiceMainById(decimal invoiceId);

        /// <summary>
        /// 删去诊疗明细（ID 逗号分隔），金额从发票中减去
        /// </summary>
        bool DeleteInvoiceDetailsCharge(string invoiceDetailIds);

        /// <summary>
        /// 执行：明细（ID 逗号分隔，诊疗与药品）置为已执行
        /// </summary>
        bool ModifyInvoiceDetailChargeForOutChargeExe(string invoiceDetailIds, string execTime);

        /// <summary>
        /// 执行：明细对应的门诊医嘱明细记执行人与执行时间（execTime 为空时取当前时间）
        /// </summary>
        bool ModifyMzOrdersForOutChargeExe(string invoiceDetailIds, string execTime);

        /// <summary>
        /// 住院费用记录，没有时为 null
        /// </summary>
        InBillRecord GetInBillRecordByInBillID(decimal inBillId);

        /// <summary>
        /// 退费申请（ID 逗号分隔）改为 refundStatus；为 7（确认退费）时写入冲销费用 inBillRecords（数量、金额为负）并计入患者费用
        /// </summary>
        bool ExecTrueBackCharge(IList<InBillRecord> inBillRecords, string refundIds, int refundStatus);

        /// <summary>
        /// 本科室发出的药品退费：药退回原批库存，写冲销费用，退费申请改为已退
        /// </summary>
        bool ExecTrueBackChargeForDrug(string refundIds);

        /// <summary>
        /// 改发票明细（ID 逗号分隔）的执行标志；isCheckExeDept 时只改本科室（执行科室）的，isRecordExecutor 时记执行人（操作员）与时间。
        /// 有改到的为 true
        /// </summary>
        bool ModifyInvoiceChargeDetailFlagExec(string invoiceDetailIds, bool flagExec, bool isCheckExeDept, bool isRecordExecutor);

        /// <summary>
        /// 诊疗明细（ID 逗号分隔）是否可退费（报告状态）置为 status；有改到的为 true
        /// </summary>
        bool UpdateOutChargeFlagCanRefund(string invoiceDetailIds, int status);
    }
}
