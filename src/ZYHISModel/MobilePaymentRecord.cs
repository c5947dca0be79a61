using System;

namespace ZYHISModel
{
    /// <summary>
    /// 移动支付交易记录（表 MOBILE_PAYMENT_RECORD）
    /// </summary>
    public class MobilePaymentRecord
    {
        public decimal MobPaymentId { get; set; }

        public decimal PatId { get; set; }

        /// <summary>
        /// 1 门诊
        /// </summary>
        public int PatType { get; set; }

        /// <summary>
        /// 支付方式（1 支付宝 2 微信 99 第三方）
        /// </summary>
        public int PayType { get; set; }

        /// <summary>
        /// 1 收款 2 退款
        /// </summary>
        public int TradeType { get; set; }

        /// <summary>
        /// 用途：2 就诊卡充值
        /// </summary>
        public int UsePayment { get; set; }

        /// <summary>
        /// 交易状态：4 交易中 1 成功 5 已付款、HIS 未结算（异常） 6 已撤销 7 失败
        /// </summary>
        public int TradeStatus { get; set; }

        public decimal TradeAmount { get; set; }

        /// <summary>
        /// 院内交易号
        /// </summary>
        public string TradeNoHis { get; set; }

        public string AuthCode { get; set; }

        public string HospitalId { get; set; }

        public string OperatorId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime TradeTime { get; set; }

        /// <summary>
        /// 平台流水号（退款为平台退款号）
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// 付款人在平台的标识
        /// </summary>
        public string OpenId { get; set; }

        /// <summary>
        /// 退款所退的交易（院内交易号）
        /// </summary>
        public string RelationTradeNoHis { get; set; }
    }
}
