using System;
using System.Data;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊退费申请（OUT_REFUND_REQ）
    /// </summary>
    public interface IOutRefundReqDAL
    {
        /// <summary>
        /// 发票明细在申请中的退费数量合计
        /// </summary>
        decimal SelectReqQuantityByInvoiceDetailId(decimal invoiceDetailId);

        /// <summary>
        /// 写入一条申请中的退费申请，返回申请ID
        /// </summary>
        decimal InsertOutRefundReq(decimal invoiceDetailId, decimal outPatId, decimal cardId, decimal refundQuantity, string operatorId, string deptId, string hospitalId);

        /// <summary>
        /// 取消患者某发票明细申请中的退费申请，返回取消的条数
        /// </summary>
        int CancelOutRefundReqByInvoiceDetailId(decimal invoiceDetailId, decimal outPatId, string operatorId);

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）申请中的退费申请（deptId 不为空时只要该科室申请的）：REQ_ID、INVOICE_DETAIL_ID、REFUND_QUANTITY
        /// </summary>
        DataSet SelectReqByInvoiceDetailIds(decimal outPatId, string invoiceDetailIds, string deptId);

        /// <summary>
        /// 患者某卡申请中的退费申请及其项目：REQ_ID（AUTO_ID 同）、INVOICE_DETAIL_ID、REFUND_QUANTITY、DEPT_ID、INVOICE_ID、CHARGE_ID、CHARGE_NAME、CHARGE_TYPE、CHARGE_TIME
        /// </summary>
        DataSet SelectReqItems(decimal outPatId, decimal cardId);

        /// <summary>
        /// 患者的退费申请（ID 逗号分隔）中申请中的，项目同上
        /// </summary>
        DataSet SelectReqItemsByIds(decimal outPatId, string reqIds);

        /// <summary>
        /// 退费申请已退费（REQ_STATUS 2），记退费人与时间
        /// </summary>
        int UpdateReqRefunded(string reqIds, string operatorId, DateTime refundTime);

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）中没有申请中退费申请的（onlyCardPaid 时只看所在发票有卡支付的）
        /// </summary>
        System.Collections.Generic.IList<decimal> SelectDetailIdsWithoutReq(decimal outPatId, string invoiceDetailIds, bool onlyCardPaid);

        /// <summary>
        /// 退费重开后，原发票明细上申请中的退费申请移到新发票（newInvoiceId）中由它重开的明细上；返回移动的条数
        /// </summary>
        int MoveReqToInvoice(decimal newInvoiceId);
    }
}
