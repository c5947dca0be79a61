/*
 * Holds one planned-discharge row: the stay, patient, bed and ward it concerns, when it was
 * created, used and stopped, who made it, and flags for cancellation and settled bed fees.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 预约出院记录（表 PRE_LEAVE_RECORD）
    /// </summary>
    public class PreLeaveRecord
    {
        public decimal PreLeaveId { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 出院时间
        /// </summary>
        public DateTime UseTime { get; set; }

        public DateTime StopTime { get; set; }

        public string OperatorId { get; set; }

        /// <summary>
        /// 已撤销（存于 FLAG_INVALID）
        /// </summary>
        public bool IsInvalid { get; set; }

        public string HospitalId { get; set; }

        public decimal BedId { get; set; }

        public int PreLeaveType { get; set; }

        public string PatClinicId { get; set; }

        public string WardId { get; set; }

        /// <summary>
        /// The status is kept both as a number and, in PatLeaveStatus, as text, and nothing here
        /// keeps the two in step.
        /// </summary>
        public int PatLeaveStatusId { get; set; }

        public string PatLeaveStatus { get; set; }

        /// <summary>
        /// 已结算床位费（存于 BED_SETTLE）
        /// </summary>
        public bool bedSettle { get; set; }
    }
}
