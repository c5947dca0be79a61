/*
 * Declares a WCF service contract with two operations: a parameterless DoWork, and Call, which
 * maps one string to another.
 */
using System.Web;
using ZYUtilTools;
using System.Web.UI;
using ZYHISBLLComm;
using ZYHISModel;
using System.Security.Cryptography;
using System.ServiceModel;


namespace JALNOTOR
{
    [ServiceContract]
    public interface IHIS
    {
        [OperationContract]
        void DoWork();
        [OperationContract]
        string Call(string LdInPramaXmlStr);
    }
}
