using System.ServiceModel;
using System.ServiceModel.Web;
using ZYHISBLLComm;
using ZYHISBLL;
using System.ServiceModel.Activation;
using System.Web;

namespace HISWebService.BankHos
{
    /// <summary>
    /// WCF contract: only members marked [OperationContract] are exposed. Every operation except
    /// DoWork takes one XML string and returns a string, so the request and reply structure lives
    /// inside that text and not in the WSDL. Operation and parameter names become message element
    /// names. Renaming xml or InpramXml changes what existing callers must send.
    /// </summary>
    [ServiceContract]
    public interface IDallerioBHService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 门诊建档（核实门诊患者是否为初诊）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string AddOutPatient(string xml);

        /// <summary>
        /// 卡充值接口
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string ExecCardRecharge(string xml);

        /// <summary>
        /// 根据患者身份证核实身份信息（因某些原因需要核实添加门诊患者信息而使用此接口 如无特殊需求则无需使用该接口）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string CheckIdCardNo(string xml);

        ///<summary>
        /// 通过入院号获取患者基本信息
        ///</summary>
        ///<param name="inValue"></param>
        ///<returns>
        ///更多查询请通过提供接口查询
        /// </returns>
        [OperationContract]
        string GetOutPatInfo(string xml);

        /// <summary>
        /// 查询费用记录
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryFeeDetailRecord(string InpramXml);

        /// <summary>
        /// 通过身份证查住院 信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPatInHosInfo(string xml);

        /// <summary>
        /// 住院充值接口
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        [OperationContract]
        string ZYAddDeposit(string InpramXml);

        /// <summary>
        /// 获取住院患者账单记录
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPatInBillRecords(string xml);
    }
}
