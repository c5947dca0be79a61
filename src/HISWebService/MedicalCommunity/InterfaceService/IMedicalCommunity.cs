/*
 * WCF contract with a parameterless DoWork and one string-in, string-out operation, McuInterface.
 */
using System.ServiceModel;

namespace HISWebService.MedicalCommunity
{
    [ServiceContract]
    public interface IMedicalCommunity
    {
        [OperationContract]
        void DoWork();
        [OperationContract]
        string McuInterface(string InValue);
    }
}
