/*
 * Carries the patient, registration and workstation that RegisterChargeBL reads when pricing a
 * registration.
 */
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 取挂号费的参数
    /// </summary>
    public class ParamGetRegisterCharge
    {
        public OutPAT OutPatInfo { get; set; }

        public RegisterInfo RegisterInfo { get; set; }

        public WorkStation WorkStationInfo { get; set; }
    }
}
