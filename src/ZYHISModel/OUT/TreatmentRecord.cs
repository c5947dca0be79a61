using System;

namespace ZYHISModel.OUT
{
    /// <summary>
    /// 远程会诊/转诊接诊记录（表 TREATMENT_RECORD）
    /// </summary>
    public class TreatmentRecord
    {
        public decimal TreatmentRecordId { get; set; }

        /// <summary>
        /// 申请方的门诊患者ID
        /// </summary>
        public string OutPatCode { get; set; }

        public string PatName { get; set; }

        public string UnionId { get; set; }

        /// <summary>
        /// 会诊申请ID
        /// </summary>
        public decimal MtcApplyId { get; set; }

        public DateTime ApplyTime { get; set; }

        /// <summary>
        /// 申请医院
        /// </summary>
        public string HospitalId { get; set; }

        public string HospitalName { get; set; }

        /// <summary>
        /// 申请医生
        /// </summary>
        public string ApplyUserSysId { get; set; }

        public string ApplyUserName { get; set; }

        /// <summary>
        /// 申请类型
        /// </summary>
        public int ReqType { get; set; }
    }
}
