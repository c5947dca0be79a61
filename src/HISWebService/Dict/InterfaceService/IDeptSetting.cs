using System.ServiceModel;
using System.ServiceModel.Web;
using ZYHISBLL;

namespace HISWebService.Dict
{
    /// <summary>
    /// GetDept takes one inValue string, and its contents are not described by the contract.
    /// </summary>
    [ServiceContract]
    public interface IDeptSetting
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 查询科室信息
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string GetDept(string inValue);
    }
}
