/*
 * WCF service contract: DoWork, plus BankHosCommService, which returns a string and fills an out
 * string.
 */
using System.ServiceModel;

namespace HISWebService.BankHos
{
    [ServiceContract]
    public interface IBHService
    {
        [OperationContract]
        void DoWork();

        [OperationContract]
        string BankHosCommService(string BusiCode, string InValue, out string ReturnStr);
    }
}
