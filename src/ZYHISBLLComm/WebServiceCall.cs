/*
 * Posts a discharged patient's stay id and the user id as one request to the medical record
 * generation URL read from configuration, and returns the reply text unchanged.
 */
using HttpJsonTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 调用外部接口
    /// </summary>
    public class WebServiceCall
    {
        /// <summary>
        /// 请电子病历为出院患者生成局部病历（ConfigHsz HszInterfaceConfig/ZYPFGenerationUrl），返回其应答
        /// </summary>
        public string CallZYPFGeneration(decimal patInHosId, string userSysId)
        {
            return new HttpWebRequestHelper(ConfigHsz.GetConfigValueForValue("HszInterfaceConfig", "ZYPFGenerationUrl"))
                .Send(new { patInHosId, userSysId });
        }
    }
}
