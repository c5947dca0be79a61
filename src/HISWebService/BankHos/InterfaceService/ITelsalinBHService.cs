using System.ServiceModel;

namespace HISWebService.BankHos
{
    /// <summary>
    /// All business operations take a single parameter named InpramXml and return a string. The
    /// declared name, not any wording in the doc tags, becomes the XML element callers must send.
    /// DoWork is request-reply, not one-way, so the caller still waits for an empty reply and
    /// receives faults. Adding operations keeps existing clients working. Removing or renaming one,
    /// or changing its parameter name or type, breaks clients bound to it.
    /// </summary>
    [ServiceContract]
    public interface ITelsalinBHService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 建卡，充值，并获取相关信息
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string CreateCardAddPosit(string InpramXml);

        /// <summary>
        /// 获取患者ID
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryPatientID(string InpramXml);

        /// <summary>
        /// 查询费用记录
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryFeeDetailRecord(string InpramXml);

        /// <summary>
        /// 查询患者信息
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryPatientInfo(string InpramXml);

        /// <summary>
        /// 查询挂号记录
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryRegisterRecord(string InpramXml);

        /// <summary>
        /// 获取挂号科室信息
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryClinicDept(string InpramXml);

        /// <summary>
        /// 获取出诊科室，医生列表
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryOutDepaList(string InpramXml);

        /// <summary>
        /// 获取就诊类型
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryClinicType(string InpramXml);

        /// <summary>
        /// 门诊挂号（非预约）
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string OpRegist(string InpramXml);

        /// <summary>
        /// 查询门诊费用合计信息
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryCostSummary(string InpramXml);

        /// <summary>
        /// 查询门诊费用详细信息
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string QueryCostDetail(string InpramXml);

        /// <summary>
        /// 门诊缴费。在门诊业务回退后调用此接口
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string OpPay(string InpramXml);

        /// <summary>
        /// 住院充值接口（住院充值）
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>成功或出现错误相关信息</returns>
        [OperationContract]
        string ZYAddDeposit(string InpramXml);

        /// <summary>
        /// 查询住院预交金缴费记录/(新增住院预交记录查询)
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string ZYQueryAddBalanceRecord(string InpramXml);

        /// <summary>
        /// 查询住院患者明细账
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string ZYQueryPatientInfo(string InpramXml);
    }
}
