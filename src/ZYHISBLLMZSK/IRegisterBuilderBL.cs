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
    }
}
