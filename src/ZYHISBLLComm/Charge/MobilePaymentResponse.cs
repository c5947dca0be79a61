using System;

namespace ZYHISBLLComm.Charge
{
    /// <summary>
    /// 移动支付收款、查询的结果
    /// </summary>
    public class MobilePaymentResponse
    {
        /// <summary>
        /// 1 已支付 0 未支付或失败 999 出错
        /// </summary>
        public int Status { get; set; }

        public string Msg { get; set; }

        /// <summary>
        /// 院内交易号
        /// </summary>
        public string TradeNoHIS { get; set; }

        /// <summary>
        /// 平台的交易状态（SUCCESS、REFUND、NOTPAY、REVOKED）
        /// </summary>
        public string TradeState { get; set; }

        /// <summary>
        /// 平台流水号
        /// </summary>
        public string TransactionId { get; set; }

        public string OpenID { get; set; }

        public DateTime TradeTime { get; set; }
    }
}
