using ZYHISModel;
using ZYHISModel.Event;

namespace ZYHISBLLComm.Wards
{
    /// <summary>
    /// 安床参数
    /// </summary>
    public class ParamPatChangeBed
    {
        /// <summary>
        /// 床位使用记录：目标床位、原床位、入院ID、病区、操作类型
        /// </summary>
        public BedUseRecord bedUseRecordModel { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        /// <summary>
        /// 安床后的床位状态（1 占用）
        /// </summary>
        public int bedStatus { get; set; }

        /// <summary>
        /// 1 安床 2 婴儿安床
        /// </summary>
        public string OperType { get; set; }

        /// <summary>
        /// 入院记录（在院科室、主治医生随安床更新）
        /// </summary>
        public PatInHospital PatInHospitalModel { get; set; }

        public PatClinican PatClinicanModel { get; set; }

        /// <summary>
        /// 安床时记下的临床信息日志，为 null 时不记
        /// </summary>
        public PatClinicInfoLog PatClinicInfoLogModel { get; set; }
    }
}
