using System.ServiceModel;
using ZYHISBLL;
using ZYHISBLLComm;
using Newtonsoft.Json;
using ZYHISModel;

namespace HISWebService.Drug
{
    /// <summary>
    /// Wire element names come from the declared parameter names strSendParamXml and strParamXml,
    /// so callers must use these exact names.
    /// </summary>
    [ServiceContract]
    public interface ISendDrugForOutPat
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 门诊发药方法
        /// </summary>
        /// <param name="strParamXML">传入参数</param>
        /// <returns></returns>
        [OperationContract]
        string ExeSendDrugForOutPat(string strSendParamXml);

        /// <summary>
        /// 获取打印处方
        /// </summary>
        /// <param name="strParamXML"></param>
        /// <returns></returns>
        [OperationContract]
        string GetInvoiceForPrintPrescription(string strParamXml);
    }
}
