namespace ZYHISBLLComm
{
    /// <summary>
    /// 读 Config/ConfigMZSK.xml
    /// </summary>
    public static class ConfigMZSK
    {
        public static string GetConfigValueForValue(string section, string key)
        {
            return ConfigFile.Read("ConfigMZSK", section, key);
        }

        /// <summary>
        /// 退费设置（节 RefundConfig）的键
        /// </summary>
        public enum RefundConfigParam
        {
            /// <summary>
            /// 退费前须先申请
            /// </summary>
            IsRequestForCharge,

            /// <summary>
            /// 退费后执行项目须药房退药、探针申请
            /// </summary>
            IsRequestForMed
        }

        /// <summary>
        /// 信用支付签约设置（节 PatSignConfig）的键
        /// </summary>
        public enum PatSignConfig
        {
            /// <summary>
            /// 开启信用支付
            /// </summary>
            IsOpen
        }

        /// <summary>
        /// 百灵支付平台设置（节 CybeNixPaymentPlatformSetting）的键
        /// </summary>
        public enum CybeNixPaymentPlatformSetting
        {
            /// <summary>
            /// 退费无需收款处确认，直接调平台的现金退费
            /// </summary>
            CybeNixRefundNotNeedToCollectionConfirm,

            /// <summary>
            /// 直接退费时的收款员
            /// </summary>
            CybeNixRefundNotNeedToCollectionConfirmCasherId
        }
    }
}
