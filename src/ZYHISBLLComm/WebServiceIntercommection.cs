using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 互联互通：与医院信息集成平台的 Web 服务通讯（ConfigPip HuLianHuTongServersConfig/HIPMessageServerUrl）
    /// </summary>
    public class WebServiceIntercommection
    {
        /// <summary>
        /// 把一条 HL7 消息交给平台的 HIPMessageServer(action, message)，返回平台的应答消息
        /// </summary>
        public string ExecHIPMessageServer(string action, string message)
        {
            string url = ConfigPip.GetConfigValueForValue("HuLianHuTongServersConfig", "HIPMessageServerUrl");
            return new WebServiceAgent(url).Invoke("HIPMessageServer", new object[] { action, message }).ToString();
        }
    }
}
