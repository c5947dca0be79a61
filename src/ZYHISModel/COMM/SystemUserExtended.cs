namespace ZYHISModel.COMM
{
    /// <summary>
    /// 系统用户扩展信息
    /// </summary>
    public class SystemUserExtended
    {
        /// <summary>
        /// 医嘱提取方式
        /// </summary>
        public string OrderRetrievalMethod { get; set; }

        /// <summary>
        /// 默认门诊药房（逗号相隔）
        /// </summary>
        public string DefaultPharmacyId { get; set; }
    }
}
