/*
 * A plain record with no logic. Choosing between HosIdVsAliWechat and the two merchant fields
 * happens outside this class, and HISDataObj carries properties with the same three names.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 院区：表 HOSPITALS
    /// </summary>
    public class Hospitals
    {
        public string HospitalId { get; set; }

        public string HospitalCode { get; set; }

        public string HospitalName { get; set; }

        /// <summary>
        /// 院区在网医平台的编码
        /// </summary>
        public string HospitalCodeWangyi { get; set; }

        /// <summary>
        /// 院区在移动支付平台（支付宝、微信）的商户号；门诊、住院另有商户号时（不为空或 -1）用各自的
        /// </summary>
        public string HosIdVsAliWechat { get; set; }

        public string MZMobilePaymentMerchants { get; set; }

        public string ZYMobilePaymentMerchants { get; set; }
    }
}
