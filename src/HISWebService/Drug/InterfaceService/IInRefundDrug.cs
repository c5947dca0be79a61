using System.ServiceModel;

namespace HISWebService.Drug
{
    /// <summary>
    /// Both operations take xml. Refund by request and refund by patient stay are separate
    /// operations, each reached by its own SOAP action.
    /// </summary>
    [ServiceContract]
    public interface IInRefundDrug
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 根据RefundId执行 退药Xml
        /// </summary>
        /// <param name="xml">退药Xml</param>
        /// <returns></returns>
        [OperationContract]
        string ExecInRefundDrugByRefundReq(string xml);

        /// <summary>
        /// 根据PatInHosId执行 退药Xml
        /// </summary>
        /// <param name="PatInHosId">患者ID</param>
        /// <returns></returns>
        [OperationContract]
        string ExecInRefundDrugByPatInHosId(string xml);
    }
}
