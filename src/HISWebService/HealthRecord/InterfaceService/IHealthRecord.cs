using System.ServiceModel;

namespace HISWebService.HealthRecord
{
    /// <summary>
    /// Both BusiCode and InValue are plain strings, so the contract checks neither value.
    /// </summary>
    [ServiceContract]
    public interface IHealthRecord
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 医疗记录公共接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string HealthRecordCommService(string BusiCode, string InValue);
    }
}
