using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊卡（表 OUT_CARDS）
    /// </summary>
    public class OutCards
    {
        public decimal OutCardId { get; set; }

        public string OutCardNo { get; set; }

        /// <summary>
        /// 卡类型：1 就诊卡 3 白联卡（卡号加密）…
        /// </summary>
        public int CardType { get; set; }

        public decimal OutPatId { get; set; }

        public decimal PatAccountId { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 卡状态：0 正常
        /// </summary>
        public int CardStatus { get; set; }

        public string CreateOperatorId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 主卡（存于 FLAG_MASTER_CARD）
        /// </summary>
        public bool IsMasterCard { get; set; }

        /// <summary>
        /// 绑定的银行卡号
        /// </summary>
        public string SignBankCardCode { get; set; }
    }
}
