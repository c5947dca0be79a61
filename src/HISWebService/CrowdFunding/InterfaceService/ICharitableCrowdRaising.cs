/*
 * WCF service contract exposing a no-argument test operation and one operation that takes a JSON
 * string and returns a string.
 */
using System.ServiceModel;

namespace HISWebService.CrowdFunding
{
    [ServiceContract]
    public interface ICharitableCrowdRaising
    {
        /// <summary>
        /// 作一个简单的web的service测试
        /// </summary>
        [OperationContract]
        void DoWork();

        [OperationContract]
        string GGCharitableCrowdRaising(string json);
    }
}
