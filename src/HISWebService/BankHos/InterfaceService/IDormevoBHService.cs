using System.ServiceModel;

namespace HISWebService.BankHos
{
    /// <summary>
    /// The default SOAP action is built from the contract namespace, the interface name and the
    /// operation name. Operations that share names with other bank contracts, such as GetOutPatInfo
    /// or CheckIdCardNo, therefore get distinct actions. The #region blocks have no effect on the
    /// contract. AddOutPatient and AddOutPatientNotCheckIdCard are reached through separate
    /// actions, each with its own xml element. Renaming, removing or changing the type of any
    /// operation breaks clients bound to it. Adding a new operation leaves existing clients
    /// working.
    /// </summary>
    [ServiceContract]
    public interface IDormevoBHService
    {
        #region 门诊

        /// <summary>
        /// 获取门诊患者基本信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetOutPatInfo(string xml);

        /// <summary>
        /// 根据住院号获取患者信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPatInHosInfo(string xml);

        /// <summary>
        /// 根据身份证信息初步核实是否门诊初诊
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string CheckIdCardNo(string xml);

        /// <summary>
        /// 门诊建档（初诊建档 根据身份证核实门诊患者情况）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddOutPatient(string xml);

        /// <summary>
        /// 初诊建档（不核实身份证 直接添加门诊患者）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string AddOutPatientNotCheckIdCard(string xml);

        /// <summary>
        /// 门诊补写卡
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string ReissuePatCard(string xml);

        /// <summary>
        /// 门诊卡换卡
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string ChangeOutCardNo(string xml);

        /// <summary>
        /// 门诊卡账户充值
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string ExecCardRecharge(string xml);

        /// <summary>
        /// 住院充值接口
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string ZYAddDeposit(string xml);

        /// <summary>
        /// 根据时间获取门诊费用记录（取药、就诊）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryOutPatFeeRecord(string xml);

        /// <summary>
        /// 门诊账单记录明细（按就诊记录获取费用清单明细）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryOutPatFeeDetailRecord(string xml);

        /// <summary>
        /// 根据时间获取住院患者账单记录（包含已结算和未结算）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPatInBillRecords(string xml);

        /// <summary>
        /// 根据住院号获取住院患者明细账单记录
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPatInBillRecordsDetail(string xml);

        /// <summary>
        /// 根据门诊卡ID 获取医嘱收费项目信息和药品信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetChargeAndDrugsInfo(string xml);

        #endregion

        #region 挂号

        ///<summary>
        ///获取挂号科室信息
        ///</summary>
        ///<param name="xml"></param>
        ///<returns></returns>
        ///
        [OperationContract]
        string GetRegiseterDept(string xml);

        /// <summary>
        /// 获取挂号信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetRegDoc(string xml);

        /// <summary>
        /// 执行挂号
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string ExecRegister(string xml);

        #endregion

        #region 工行独供

        /// <summary>
        /// 根据门诊卡ID 获取医嘱收费项目信息和药品信息(工行独供专用)
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string GetChargeAndDrugsInfoDG(string xml);

        /// <summary>
        /// 获取门诊卡账户预交金记录
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryPatPrepayRecord(string xml);

        #endregion
    }
}
