/*
 * Holds one doctor's visit under an outpatient registration: the patient, registration, doctor,
 * department, hospital and charge class, plus the visit type, record and status flags and the
 * times. It stores data only and checks nothing. RegisterId has no initializer, so a new instance
 * holds 0 rather than the -1 no-registration marker until a caller assigns it.
 */
using System;

namespace ZYHISModel.OUT
{
    /// <summary>
    /// 医生接诊记录（表 DOC_REGISTER）：一次挂号下一位医生的看诊
    /// </summary>
    public class DocRegister
    {
        public decimal DocRegisterId { get; set; }

        public decimal OutPatId { get; set; }

        /// <summary>
        /// 挂号ID，-1 为无挂号
        /// </summary>
        public decimal RegisterId { get; set; }

        public int RegisterClassId { get; set; }

        public DateTime RegisterTime { get; set; }

        public string DocId { get; set; }

        public string DeptId { get; set; }

        public string HospitalId { get; set; }

        public int ChargeClassId { get; set; }

        /// <summary>
        /// 1 疾病诊断 2 健康体检 3 病史 4 中医四诊
        /// </summary>
        public int DocRegType { get; set; }

        public int OutEmrClassId { get; set; }

        public int IsWritedEmr { get; set; }

        public string FlagObservation { get; set; }

        public int DocRegisterStatus { get; set; }

        public bool IsInvalid { get; set; }

        /// <summary>
        /// CreateTime is non-nullable, so it reads DateTime.MinValue until it is set.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 门诊处理（0 未处理）
        /// </summary>
        public int OutDealId { get; set; }
    }
}
