namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 挂号
    /// </summary>
    public interface IRegisterBuilderBL
    {
        /// <summary>
        /// 挂号前检查患者能否挂该医生的号：可挂返回 "true"，否则 "false" 并由 message 给出原因
        /// </summary>
        string RegistrationJurisdictionSP(decimal outPatId, string docId, int registerClassId, string deptId, string userSysId, ref string message);

        /// <summary>
        /// 挂号：收挂号费（开发票）、占用号源、写入挂号并提交。成功返回 "发票ID（无费用为“不含费用”）|挂号ID|患者ID|卡ID|挂号费"，失败返回 "程序错误|原因"
        /// </summary>
        string CreateRegister(ParamRegisterCreate paramRegisterCreate, string invoiceCode, string netWorkBillNo, string memo, bool isPrintInvoice, bool isReprint, bool isOffline);

        /// <summary>
        /// 退号：挂号作废、号源放回、挂号费发票红冲（余下的重开），在参数的事务上提交
        /// </summary>
        ZYHISModel.ResultOutRefund InvalidRegister(ParamInvalidRegister paramInvalidRegister);
    }
}
