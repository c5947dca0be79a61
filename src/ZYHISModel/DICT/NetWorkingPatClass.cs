namespace ZYHISModel.DICT
{
    /// <summary>
    /// 联网病人类别
    /// </summary>
    public class NetWorkingPatClass
    {
        /// <summary>
        /// 门诊联网报销
        /// </summary>
        public bool IsOut { get; set; }

        /// <summary>
        /// 联网结算方式，小于 0 不按项目自负比例
        /// </summary>
        public int NetworkingCashType { get; set; }
    }
}
