/*
 * Exposes two service operations; each call creates a fresh PelsaDexBLL and returns its string
 * reply unchanged.
 */
namespace HISWebService.WebServiceForPelsaDex
{
    /// <summary>
    /// 医保接口服务（契约 IWebServiceForPelsaDex）：各操作交给 PelsaDexBLL
    /// </summary>
    public class WebServiceForPelsaDex : IWebServiceForPelsaDex
    {
        /// <summary>
        /// BusiCode and InValue are passed through as given.
        /// </summary>
        public string DoReferralForMz(string BusiCode, string InValue)
        {
            return new PelsaDexBLL().ReferralToTriage(BusiCode, InValue);
        }

        public string MakeOrderForPelsaDex(string inValue)
        {
            return new PelsaDexBLL().MakeOrderForPelsaDex(inValue);
        }
    }
}
