namespace ZYHISModel.Event
{
    /// <summary>
    /// 接口调用日志（表 WEBSERVICE_LOG）
    /// </summary>
    public class WebserviceLog
    {
        /// <summary>
        /// 业务代码
        /// </summary>
        public string BusinessCode { get; set; }

        /// <summary>
        /// 1 入参 2 返回值
        /// </summary>
        public int EventType { get; set; }

        /// <summary>
        /// 入参或返回值
        /// </summary>
        public string InterfaceParam { get; set; }

        public string Memo { get; set; }
    }
}
