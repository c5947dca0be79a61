namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊退费申请单：即退费申请（OUT_REFUND_REQ），由 OutRefundReqDAL 实现
    /// </summary>
    public interface IRefundRequestOrderDAL : IOutRefundReqDAL
    {
    }
}
