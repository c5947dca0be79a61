using System.ServiceModel;

namespace HISWebService.BigDataService
{
    /// <summary>
    /// ModifyOrderLimitInvalid takes autoIds as one string, so several ids travel in a single text
    /// value. The other operations take inValue.
    /// </summary>
    [ServiceContract]
    public interface IBigDataService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 新增医嘱开单限制词典(大数据接口 金保停药接口部分)
        /// </summary>
        [OperationContract]
        string AddOrderLimitDict(string inValue);
        
        /// <summary>
        /// 查询门医嘱开单限制词典
        /// </summary>
        [OperationContract]
        string GetOrderLimit(string inValue);

        /// <summary>
        /// 失效医嘱开单限制词典
        /// </summary>
        [OperationContract]
        string ModifyOrderLimitInvalid(string autoIds);
    }
}
