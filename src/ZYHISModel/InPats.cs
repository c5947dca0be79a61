/*
 * Carries one inpatient's identity, demographics, contact, address, employer and parent details as
 * plain settable properties with no behaviour of its own, so callers fill and read it directly.
 * Birthplace and employer location are held as separate country, province, city and town code
 * strings, while current and household addresses are decimal IDs rather than text. Value-type
 * properties such as Sex, Birthdate and the parent ages read as 0 or DateTime.MinValue when not
 * set, so a reader cannot tell an unset value from a real zero.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院患者基本信息（表 IN_PATS）
    /// </summary>
    public class InPats
    {
        public decimal InPatId { get; set; }

        public string InPatName { get; set; }

        /// <summary>
        /// Sex is an integer code and SexName is separate text, and nothing in this class keeps the
        /// two in step.
        /// </summary>
        public int Sex { get; set; }

        public DateTime Birthdate { get; set; }

        /// <summary>
        /// Age is free text held beside Birthdate and is not computed from it here.
        /// </summary>
        public string Age { get; set; }

        /// <summary>
        /// PatIdcard sits beside CertId and CertNo, and the class neither links nor checks them
        /// against each other.
        /// </summary>
        public string PatIdcard { get; set; }

        /// <summary>
        /// 证件类型
        /// </summary>
        public int CertId { get; set; }

        public string CountryId { get; set; }

        public string ProvinceId { get; set; }

        public string CityId { get; set; }

        public string TownId { get; set; }

        /// <summary>
        /// 籍贯
        /// </summary>
        public decimal NativePlaceId { get; set; }

        public string NativeTownId { get; set; }

        public int NationId { get; set; }

        public int ProfessionId { get; set; }

        public string Marriage { get; set; }

        /// <summary>
        /// 现住址
        /// </summary>
        public decimal AddressId { get; set; }

        public string Telphone { get; set; }

        public string Postcode { get; set; }

        /// <summary>
        /// 户籍地址
        /// </summary>
        public decimal ResidenceAddressId { get; set; }

        public decimal CompanyId { get; set; }

        public string CompanyProvinceId { get; set; }

        public string CompanyCityId { get; set; }

        public string CompanyTownId { get; set; }

        public string CompanyPhone { get; set; }
    

        /// <summary>
        /// 费别
        /// </summary>
        public int ChargeClassId { get; set; }

        public decimal OutPatId { get; set; }

        public string SexName { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        /// <summary>
        /// 作废（存于 FLAG_INVALID）
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// 1 在院
        /// </summary>
        public int InHosStatus { get; set; }

        /// <summary>
        /// 病人来源
        /// </summary>
        public string PatientSourceClass { get; set; }

        public string CompanyAddress { get; set; }

        public string HomeTel { get; set; }

        /// <summary>
        /// 证件号
        /// </summary>
        public string CertNo { get; set; }

        /// <summary>
        /// 第二职业
        /// </summary>
        public int SecProfessionId { get; set; }

        public string DadName { get; set; }

        /// <summary>
        /// DadAge and MomAge are ints, so a missing parent age reads as 0.
        /// </summary>
        public int DadAge { get; set; }

        public string DadIdc { get; set; }

        public string DadTelPhone { get; set; }

        public string MomName { get; set; }

        public int MomAge { get; set; }

        public string MomIdc { get; set; }

        public string MomTelPhone { get; set; }

        /// <summary>
        /// 治疗（住院）次数
        /// </summary>
        public int TreatTimes { get; set; }
    }
}
