using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院患者入院记录（表 PAT_IN_HOSPITAL；出院病案表 PAT_OUT_HOSPITAL 同此结构）
    /// </summary>
    public class PatInHospital
    {
        public decimal PatInHosId { get; set; }

        /// <summary>
        /// 住院号
        /// </summary>
        public string PatInHosCode { get; set; }

        public DateTime PatInTime { get; set; }

        /// <summary>
        /// 入院时年龄，如 "35岁"
        /// </summary>
        public string PatAge { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string Linkman { get; set; }

        /// <summary>
        /// 联系人与患者关系
        /// </summary>
        public string RelationshipName { get; set; }

        public string LinkmanAddress { get; set; }

        public string LinkmanPhone { get; set; }

        public string ContactProvinceId { get; set; }

        public string ContactCityId { get; set; }

        public string ContactTownId { get; set; }

        /// <summary>
        /// 住院患者ID
        /// </summary>
        public decimal InPatId { get; set; }

        /// <summary>
        /// 院区
        /// </summary>
        public string HospitalId { get; set; }

        /// <summary>
        /// 病案号
        /// </summary>
        public string ClinicalRecordCode { get; set; }

        /// <summary>
        /// 门诊号
        /// </summary>
        public string OutCode { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 床位，没有为 -1
        /// </summary>
        public decimal BedId { get; set; }

        /// <summary>
        /// 介绍人
        /// </summary>
        public string IntroducerId { get; set; }

        public string IntroducerSysId { get; set; }

        public string IntroducerPhone { get; set; }

        /// <summary>
        /// 担保人
        /// </summary>
        public string QuaranteeId { get; set; }

        public string QuaranteeName { get; set; }

        public string QuaranteeGetInfo { get; set; }

        public string QuaranteeRelationship { get; set; }

        /// <summary>
        /// 在院状态：1 在院
        /// </summary>
        public int PatInStatus { get; set; }

        /// <summary>
        /// 住院状态：1 住院中
        /// </summary>
        public int PatInHosStatus { get; set; }

        /// <summary>
        /// 在床状态：0 未上床 1 已上床
        /// </summary>
        public int PatInBedStatus { get; set; }

        /// <summary>
        /// 病人状态：1001 入院登记，2001–2999 预约出院
        /// </summary>
        public int PatStatus { get; set; }

        /// <summary>
        /// 已申请中间结算
        /// </summary>
        public bool FlagCanMiddleSettle { get; set; }

        /// <summary>
        /// 病人来源
        /// </summary>
        public string PatientSourceClass { get; set; }

        /// <summary>
        /// 门诊诊断
        /// </summary>
        public decimal PatOutDiagnoseId { get; set; }

        public string PatOutDiagnoseName { get; set; }

        /// <summary>
        /// 主诊断
        /// </summary>
        public decimal PatMainDiagnoseId { get; set; }

        /// <summary>
        /// 主治医生
        /// </summary>
        public string PatInChargeDocId { get; set; }

        public string AidDocId { get; set; }

        /// <summary>
        /// 病区
        /// </summary>
        public string PatWardId { get; set; }

        /// <summary>
        /// 入院科室
        /// </summary>
        public string PatClinicId { get; set; }

        /// <summary>
        /// 新生儿的母亲入院ID，不是新生儿为 0
        /// </summary>
        public decimal PatMotherId { get; set; }

        /// <summary>
        /// 登记人
        /// </summary>
        public string OperatorId { get; set; }

        public string OperatorDeptId { get; set; }

        /// <summary>
        /// 门诊医生
        /// </summary>
        public string OutDocId { get; set; }

        public string OutOperatorId { get; set; }

        public string OutOperatorDeptId { get; set; }

        /// <summary>
        /// 登记的系统时间
        /// </summary>
        public DateTime PatInTimeSys { get; set; }

        /// <summary>
        /// 胎次
        /// </summary>
        public int BirthTimes { get; set; }

        public string PatInDemo1 { get; set; }

        public string PatInDemo2 { get; set; }

        public string PatInDemo3 { get; set; }

        /// <summary>
        /// 费别
        /// </summary>
        public int ChargeClassId { get; set; }

        /// <summary>
        /// 第几次住院
        /// </summary>
        public int PatAgainInTimes { get; set; }

        /// <summary>
        /// 单病种，没有为 -1
        /// </summary>
        public decimal SingleDiseaseDictId { get; set; }

        public int PatTypeId { get; set; }

        /// <summary>
        /// 医保类别，没有为 -1
        /// </summary>
        public int InsuranceCategory { get; set; }

        /// <summary>
        /// 本次入院的费别可交押金
        /// </summary>
        public bool FlagCanPrepay { get; set; }
    }
}
