namespace ZYHISModel
{
    /// <summary>
    /// 门诊医嘱明细状态（OUT_ORDERS.ORDER_STATUS）
    /// </summary>
    public enum OUT_ORDER_STATUS
    {
        /// <summary>
        /// 已签名（待缴费）
        /// </summary>
        ORDER_SIGNED = 1,

        /// <summary>
        /// 已撤销
        /// </summary>
        ORDER_CANCELED = 3
    }
}
