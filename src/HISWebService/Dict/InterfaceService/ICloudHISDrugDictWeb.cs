using System.ServiceModel;
using ZYHISBLL;
using ZYHISBLLComm;
using ZYHISDAL;

namespace HISWebService.Dict
{
    /// <summary>
    /// All four operations take strXML as plain text. The WSDL describes only a string, so the
    /// query structure must be agreed outside the contract.
    /// </summary>
    [ServiceContract]
    public interface ICloudHISDrugDictWeb
    {
        /// <summary>
        /// 作一个简单的web的service测试
        /// </summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 查询药品词典信息
        /// </summary>
        /// <param name="strXML">接口参数</param>
        /// <returns>药品词典信息</returns>
        [OperationContract]
        string QueryDrugDictInfo(string strXML);

        /// <summary>
        /// 查询药品规格词典信息
        /// </summary>
        /// <param name="strXML">接口参数</param>
        /// <returns>药品规格词典信息</returns>
        [OperationContract]
        string QueryDrugSpecInfo(string strXML);

        /// <summary>
        /// 操作药品目录表
        /// </summary>
        [OperationContract]
        string GetDrugTableInfo(string strXML);

        /// <summary>
        /// 操作药品规格目录表
        /// </summary>
        [OperationContract]
        string GetDrugSpecTableInfo(string strXML);
    }
}
