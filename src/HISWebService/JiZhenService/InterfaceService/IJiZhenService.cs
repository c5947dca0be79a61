using System.ServiceModel;

namespace HISWebService.JiZhenService
{
    /// <summary>
    /// ExecInPatsSaveJz takes xmlStr, and that exact element name is what callers send.
    /// </summary>
    [ServiceContract]
    public interface IJiZhenService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 急诊保存
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <returns></returns>
        [OperationContract]
        string ExecInPatsSaveJz(string xmlStr);
    }
}
