using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院扩展信息（表 PAT_IN_HOS_EXTENDED）
    /// </summary>
    public class PatInHosExtended
    {
        public decimal PatInHosId { get; set; }

        public bool FlageShelve { get; set; }

        public int InsuranceType { get; set; }

        public string InsuranceNo { get; set; }

        /// <summary>
        /// 转科状态：0 未转科
        /// </summary>
        public int PatAdtStatus { get; set; }

        /// <summary>
        /// 结算锁定状态：0 未锁定
        /// </summary>
        public int PatSettleStatus { get; set; }

        /// <summary>
        /// 结算次数
        /// </summary>
        public int PatSettleTimes { get; set; }

        public decimal PatLeaveDiagnoseId { get; set; }

        public string PatLeaveStatus { get; set; }

        public int PatLeaveStatusId { get; set; }

        public DateTime PatLeaveOrderLeaveTime { get; set; }

        public DateTime PatLeaveSettleTime { get; set; }

        /// <summary>
        /// 入科时间
        /// </summary>
        public DateTime PatInDeptTime { get; set; }

        public DateTime LastSettleTime { get; set; }

        /// <summary>
        /// 预交金合计
        /// </summary>
        public decimal TotalPrepay { get; set; }

        public decimal TotalPreferAmount { get; set; }

        /// <summary>
        /// 合同单位患者（存于 FLAG_CONTRACT）
        /// </summary>
        public bool IsContract { get; set; }

        /// <summary>
        /// 入院科室
        /// </summary>
        public string PatInClinicId { get; set; }

        /// <summary>
        /// 预交金下限
        /// </summary>
        public decimal PrepayLimit { get; set; }

        /// <summary>
        /// 预交金余额
        /// </summary>
        public decimal PrepayLeft { get; set; }

        /// <summary>
        /// 病情：1 一般 2 病危 3 病重
        /// </summary>
        public int PatCondition { get; set; }

        /// <summary>
        /// 护理级别
        /// </summary>
        public int NursingClass { get; set; }

        /// <summary>
        /// 费用合计
        /// </summary>
        public decimal TotalCosts { get; set; }

        /// <summary>
        /// 入院病区
        /// </summary>
        public string PatInWardId { get; set; }

        public decimal InPatId { get; set; }

        /// <summary>
        /// 首次预约出院的出院时间
        /// </summary>
        public DateTime FirstPatLeaveOrderLeaveTime { get; set; }

        /// <summary>
        /// 首次出院结算时间
        /// </summary>
        public DateTime FirstPatLeaveSettleTime { get; set; }
    }
}
