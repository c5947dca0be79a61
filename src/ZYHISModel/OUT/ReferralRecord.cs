/*
 * Records one outpatient referral. It links the original registration and doctor visit to the new
 * registration in the receiving department, and stores who referred the patient, from which
 * department, why and when. The class only holds values, so the code that fills it must keep the
 * old and new registration ids consistent.
 */
using System;

namespace ZYHISModel.OUT
{
    /// <summary>
    /// 门诊转科（转诊）记录（表 REFERRAL_RECORD）
    /// </summary>
    public class ReferralRecord
    {
        public decimal OutPatId { get; set; }

        /// <summary>
        /// 原挂号ID
        /// </summary>
        public decimal RegisterId { get; set; }

        /// <summary>
        /// 原医生就诊记录ID
        /// </summary>
        public decimal DocRegisterId { get; set; }

        /// <summary>
        /// 转入后新的挂号ID
        /// </summary>
        public decimal NewRegisterId { get; set; }

        /// <summary>
        /// 转入科室
        /// </summary>
        public string DeptId { get; set; }

        public string DocSysId { get; set; }

        public string TriageDeptId { get; set; }

        public string ReferralReason { get; set; }

        public DateTime CreateTime { get; set; }

        public string OperatorId { get; set; }

        public string OperatorDeptId { get; set; }
    }
}
