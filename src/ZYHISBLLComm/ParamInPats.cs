using ZYHISModel;
using ZYHISModel.Event;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院患者的参数（入院登记、修改）
    /// </summary>
    public class ParamInPats
    {
        public InPats InPatsModel { get; set; }

        /// <summary>
        /// 入院记录
        /// </summary>
        public PatInHospital PatInHospitalModel { get; set; }

        /// <summary>
        /// 入院扩展信息
        /// </summary>
        public PatInHosExtended PatInHosExtendedModel { get; set; }

        /// <summary>
        /// 入院时的床位使用记录，不上床为 null
        /// </summary>
        public BedUseRecord bedUseRecordModel { get; set; }
    }
}
