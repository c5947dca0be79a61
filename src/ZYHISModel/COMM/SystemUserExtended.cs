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
    }
}
