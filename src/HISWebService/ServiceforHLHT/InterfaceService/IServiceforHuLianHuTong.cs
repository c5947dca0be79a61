/*
 * WCF contract with DoWork and one operation that takes an action string and a message string.
 */
using System.ServiceModel;

namespace HISWebService.ServiceforHLHT
{
    [ServiceContract]
    public interface IServiceforHuLianHuTong
    {
        [OperationContract]
        void DoWork();
        [OperationContract]
        string HIPMessageServer(string action,  string message);
    }
}
