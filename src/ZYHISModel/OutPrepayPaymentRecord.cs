using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊预交金的一种支付方式（表 OUT_PREPAY_PAYMENT_RECORD）
    /// </summary>
    public class OutPrepayPaymentRecord
    {
        public decimal OutPrepayId { get; set; }

        public int PayTypeId { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardCode { get; set; }

        /// <summary>
        /// 支付业务流水号
        /// </summary>
        public string BusinessNo { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 资金性质（FUND_PROP），1 预交金
        /// </summary>
        public int FundProp { get; set; }
    }
}
