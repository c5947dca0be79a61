using System.ServiceModel;
using System.ServiceModel.Web;

namespace HISWebService.Drug
{
    /// <summary>
    /// Each operation takes a single strXML string, and ward or bill ids travel inside it. All
    /// operations are request-reply, so the caller waits for the returned string even for
    /// completion calls such as FinishSendDrug.
    /// </summary>
    [ServiceContract]
    public interface IWardChestHisWeb
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 完成送药
        /// </summary>
        /// <param name="strXML">传入参数</param>
        /// <returns></returns>
        [OperationContract]
        string FinishSendDrug(string strXML);

        /// <summary>
        /// 完成退药
        /// </summary>
        /// <param name="strXML">传入参数</param>
        /// <returns></returns>
        [OperationContract]
        string FinishReturnDrug(string strXML);

        /// <summary>
        /// 申请加药
        /// </summary>
        /// <param name="strXML">传入参数</param>
        /// <returns></returns>
        [OperationContract]
        string WardChestApplyAddDrug(string strXML);

        /// <summary>
        /// 完成加药
        /// </summary>
        /// <param name="strXML">传入参数</param>
        /// <returns></returns>
        [OperationContract]
        string FinishWardChestAddDrug(string strXML);

        /// <summary>
        /// 根据病区查询药柜药品存量
        /// </summary>
        /// <param name="strXML">传入参数 病区Id</param>
        /// <returns></returns>
        [OperationContract]
        string QueryWardDrugInventory(string strXML);
        /// <summary>
        /// 根据单号是否有出库关系删除对应药剂科备药单
        /// </summary>
        /// <param name="strXML">传入参数 出库单Id</param>
        /// <returns></returns>
        [OperationContract]
        string StorageToPharmacyBillDelete(string strXML);
    }
}
