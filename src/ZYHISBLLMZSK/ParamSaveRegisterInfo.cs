/*
 * Input for AddNewRegister. RegisterInfo is filled in place with hospital and time defaults when
 * they are missing.
 */
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 保存挂号的参数
    /// </summary>
    public class ParamSaveRegisterInfo
    {
        public RegisterInfo RegisterInfo { get; set; }

        /// <summary>
        /// 挂号类型（调用方均不给）
        /// </summary>
        public object RType { get; set; }

        public WorkStation WorkStationInfo { get; set; }
    }
}
