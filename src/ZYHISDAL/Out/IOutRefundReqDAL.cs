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
    }
}
