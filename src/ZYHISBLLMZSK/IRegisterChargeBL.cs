namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 挂号费
    /// </summary>
    public interface IRegisterChargeBL
    {
        /// <summary>
        /// 挂号类别的挂号费（初诊、复诊价），"1|金额"；挂号类别无效时 "0|原因"
        /// </summary>
        string GetRegisterChargeBaseAfterPreferential(ParamGetRegisterCharge paramGetRegisterCharge);
    }
}
