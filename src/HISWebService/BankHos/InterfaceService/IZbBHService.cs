using System.ServiceModel;

namespace HISWebService.BankHos
{
    /// <summary>
    /// Parameter names differ in spelling between operations: InpramXml, InparmXml and InParmXml.
    /// XML element names are case sensitive and come from these declared names, so each operation
    /// expects exactly its own spelling. Making them uniform would change the messages every
    /// existing caller sends. Operation names such as QueryPatientIsFristReg are also part of the
    /// SOAP action and must stay as they are. RechargeCancellation is the only operation with typed
    /// parameters. Its two decimal values are deserialized before the method runs, so a non-numeric
    /// value produces a fault instead of reaching service code. All other operations take one
    /// string and leave validation to the implementation.
    /// </summary>
    [ServiceContract]
    public interface IZbBHService
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 查询门诊患者
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryPatientInfo(string InpramXml);

        /// <summary>
        /// 获取门诊挂号科室信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryClinicDept(string InparmXml);

        /// <summary>
        /// 按科室id查询该科室下挂号号种的挂号医师排班信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QuerySectionRegProDocName(string InparmXml);

        /// <summary>
        /// 门诊预约挂号,非预约挂号(同上接口)
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string OpRegist(string InparmXml);

        /// <summary>
        /// 查询门诊患者是不是首次挂号
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        ///         
        [OperationContract]
        string QueryPatientIsFristReg(string InparmXml);

        ///<summary>
        /// 一卡通建卡充值
        ///</summary>
        [OperationContract]
        string CreateCardAddPosit(string InpramXml);

        /// <summary>
        /// 判断患者是否首次建卡(核实患者是否存在以前经过患管统建卡)
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryPatientIsFristCreateCard(string InparmXml);

        /// <summary>
        /// 根据患者基本信息直接初次建档卡(适用首次进行过患者统一建卡)
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string CreateCardBaseOnPatientInfo(string InparmXml);

        /// <summary>
        /// 根据银行卡接挂号(含判断银行卡号是否已经建档,没有建档的话,该银行卡是否和门诊患者用是否可以进行自动匹配,是否需要进行选择确认)
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryIsSignedByBankCardNo(string InparmXml);

        /// <summary>
        /// 使用银行卡没有建档用户进行建档挂号
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string BankCardNoPatientReg(string InParmXml);

        /// <summary>
        /// 门诊患者查询费用(支持指定住院号查询门诊患者当前费用信息)
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryUnpayCostByPatientId(string InParmXml);

        /// <summary>
        /// 查询费用详情
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryCostDetail(string InParmXml);

        /// <summary>
        /// 确认支付处方(支持纯收银(储值卡方式支付))(患者银行卡预结算纯收银接口(缩短患者就诊时间))
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string ConfirmPayBillByBankCard(string InParmXml);

        /// <summary>
        /// 新版根据时间段内门诊挂号明细查询(支持快照支付的情况) 返回所有挂号记录(无论是否支付)
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryPatientBillByTimerInterval_MZ(string InParmXml);

        /// <summary>
        /// 根据时间段查询住院患者账单
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryPatientBillByTimerInterval_ZY(string InparmXml);

        /// <summary>
        /// 获取住院充值接口提供的患者信息
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryAllDeptAdDate(string InparmXml);

        /// <summary>
        /// 查询挂号科室排班详细
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QuerySectionRegProDocNameAdDate(string InparmXml);

        /// <summary>
        /// 查询挂号科室排班详细(患者确认挂号)
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string ConfirmRegAdDate(string InparmXml);

        /// <summary>
        /// 获取当前医生当前日期可领取及领取记录信息
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetAdDatePaperNumList(string InparmXml);

        /// <summary>
        /// 领取号
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string TakeAdDatePaperNum(string InparmXml);

        /// <summary>
        /// 缴费已领取号
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string PayUnpayPaperNum(string InparmXml);

        /// <summary>
        /// 查询住院患者默认账户信息(住院号)
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryPatientInHosInfoByInHosNo(string InparmXml);

        /// <summary>
        /// 根据住院号接收电子账单信息
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string PayPerMoney(string InparmXml);

        /// <summary>
        /// 根据时间获取银行卡退款记录
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string ReturnBankCardTradeInfoByDate(string InparmXml);

        /// <summary>
        /// 根据住院号获取银行收费记录信息
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryChargeInfoByXXXNo(string InparmXml);

        /// <summary>
        /// 根据入院卡号,查询绑定身份证的患者住院信息.
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryPatientInfoByCardNo(string InparmXml);

        /// <summary>
        /// 门诊缴费
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string PayForCardAccount(string InparmXml);

        /// <summary>
        /// 门诊、住院非补写退款接口
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        [OperationContract]
        string RechargeCancellation(decimal outPrepayId, decimal patId, string operatorId);

    }
}
