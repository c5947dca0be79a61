using System;
namespace ZYHISModel.ReimInterface
{
    /// <summary>
    /// 门诊医保（联网）结算主表（表 OUT_NETWORK_SETTLE_MAIN）
    /// </summary>
    public class OutNetworkSettleMain
    {
        public decimal OutNetworkSettleMainId { get; set; }

        /// <summary>
        /// 结算ID（与发票对应）
        /// </summary>
        public decimal OutNetworkSettleId { get; set; }

        public int NetworkingPatClassId { get; set; }

        public string NetworkPatName { get; set; }

        public decimal OutPatId { get; set; }

        /// <summary>
        /// 人员类别：0 自费
        /// </summary>
        public string NetworkPatType { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 结算类型（BankPos 银联 POS）
        /// </summary>
        public string SettleType { get; set; }

        /// <summary>
        /// 结算单号
        /// </summary>
        public string SettleNo { get; set; }

        public bool IsInvalid { get; set; }

        public bool IsSettle { get; set; }

        public bool IsCash { get; set; }

        /// <summary>
        /// 先结后退
        /// </summary>
        public bool IsNeedRefund { get; set; }

        /// <summary>
        /// 已作退费
        /// </summary>
        public bool IsRefundDo { get; set; }

        public decimal Amount { get; set; }

        public decimal GetAmount { get; set; }

        /// <summary>
        /// 医保结算总金额
        /// </summary>
        public decimal MedAmountTotal { get; set; }

        /// <summary>
        /// 统筹金额
        /// </summary>
        public decimal MedAmountTc { get; set; }

        /// <summary>
        /// 账户支付金额
        /// </summary>
        public decimal MedAmountZhzf { get; set; }

        /// <summary>
        /// 公务员补助金额
        /// </summary>
        public decimal MedAmountGwy { get; set; }

        /// <summary>
        /// 大病补助金额
        /// </summary>
        public decimal MedAmountDb { get; set; }

        /// <summary>
        /// 补助金额
        /// </summary>
        public decimal MedAmountBz { get; set; }

        /// <summary>
        /// 减免金额
        /// </summary>
        public decimal MedAmountJm { get; set; }

        /// <summary>
        /// 结算返回的流水信息（逗号分隔）
        /// </summary>
        public string SettleBackNo { get; set; }

        public DateTime NetworkSettleTime { get; set; }

        public DateTime NetworkRefundTime { get; set; }

        public decimal InvoiceId { get; set; }

        public string OperatorId { get; set; }

        public decimal RelationId { get; set; }

        /// <summary>
        /// POS 支付金额
        /// </summary>
        public decimal AmountPos { get; set; }
    }
}
