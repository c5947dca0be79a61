using System.ServiceModel;

namespace HISWebService.Drug
{
    /// <summary>
    /// Only ExecInSendDrug carries business data. DoWork is not one-way, so it still returns an
    /// empty reply.
    /// </summary>
    [ServiceContract]
    public interface IInSendDrug
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 发药
        /// </summary>
        /// <param name="xml">退药Xml</param>
        /// <returns></returns>
        [OperationContract]
        string ExecInSendDrug(string xml);

    }
}
