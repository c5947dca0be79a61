using System;

namespace ZYHISModel
{
    /// <summary>
    /// 挂号记录（表 REGISTER）
    /// </summary>
    public class RegisterInfo
    {
        public decimal RegisterId { get; set; }

        public decimal OutPatId { get; set; }

        /// <summary>
        /// 挂号所用的卡
        /// </summary>
        public decimal OutCardId { get; set; }

        public string HospitalId { get; set; }

        public string DeptId { get; set; }

        public string DocId { get; set; }

        public int RegisterClassId { get; set; }

        /// <summary>
        /// 挂号类型
        /// </summary>
        public int RegisterTypeId { get; set; }

        /// <summary>
        /// 挂号状态：0 正常
        /// </summary>
        public int RegisterStatus { get; set; }

        /// <summary>
        /// 挂号来源
        /// </summary>
        public int RegisterSource { get; set; }

        /// <summary>
        /// 就诊时间
        /// </summary>
        public DateTime RegisterTime { get; set; }

        public DateTime CreateTime { get; set; }

        public string OperatorId { get; set; }

        public string OperatorDeptId { get; set; }

        /// <summary>
        /// 初诊
        /// </summary>
        public bool IsFirst { get; set; }

        /// <summary>
        /// 病历本费用项（-1 不收）
        /// </summary>
        public decimal EmrCharge { get; set; }

        public string OutEmrCode { get; set; }

        public int OutEmrClassId { get; set; }

        /// <summary>
        /// 班次
        /// </summary>
        public decimal CycleId { get; set; }

        /// <summary>
        /// 挂号序号：号源的排队序号，无号源时为医生当日第几个号
        /// </summary>
        public string RegisterCode { get; set; }

        /// <summary>
        /// 号源池ID（时间点）
        /// </summary>
        public string TimePonit { get; set; }

        /// <summary>
        /// 预约系统的排班唯一ID
        /// </summary>
        public string WatchScheduleUniqueId { get; set; }

        /// <summary>
        /// 预约挂号：1 是
        /// </summary>
        public string FlagAppointment { get; set; }

        /// <summary>
        /// 挂号费
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 挂号费发票，-1 未收费
        /// </summary>
        public decimal InvoiceId { get; set; }
    

        public bool IsInvalid { get; set; }

        /// <summary>
        /// 记账时间
        /// </summary>
        public DateTime TallyTime { get; set; }

        /// <summary>
        /// 是否已收费
        /// </summary>
        public bool IsCharge { get; set; }

        /// <summary>
        /// 是否已清费（FLAG_CLEAR_CHARGE）
        /// </summary>
        public bool IsClearCharge { get; set; }

        /// <summary>
        /// 是否已结算（FLAG_EXEC_SETTLE）
        /// </summary>
        public bool IsExecSettle { get; set; }

        /// <summary>
        /// 医保结算单号
        /// </summary>
        public string NetWorkBillNo { get; set; }

        /// <summary>
        /// 作废原因
        /// </summary>
        public string InvalidCause { get; set; }
    }
}
