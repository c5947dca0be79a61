/*
 * Holds one outpatient record as plain auto-properties with no logic of its own, and extends
 * AbstractPAT. Identifier fields are mostly decimal and code fields are strings. Several fields
 * come in pairs, an id beside a display name, such as ProfessionId and ProfessionName. The nested
 * enums give named int codes that the int properties ManageType and CreateType can be compared
 * with after a cast.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊患者（表 OUT_PAT）
    /// </summary>
    public class OutPAT : AbstractPAT
    {
        /// <summary>
        /// 患者管理类型
        /// </summary>
        public enum PATIENT_MANAGETYPE
        {
            /// <summary>
            /// The values are explicit, so reordering the members does not change the codes; a
            /// ManageType left at its default of 0 matches neither member.
            /// </summary>
            收费 = 1,
            急诊 = 2
        }

        /// <summary>
        /// 建档方式
        /// </summary>
        public enum CREATE_TYPE
        {
            /// <summary>
            /// Only the value 3 is named, so a CreateType of 0 or any other number has no enum
            /// member.
            /// </summary>
            华还白联线上挂号 = 3
        }

        /// <summary>
        /// A decimal id that is never set holds 0 on a newly built object.
        /// </summary>
        public decimal OutPatId { get; set; }

        /// <summary>
        /// 门诊号（建档时取卡号）
        /// </summary>
        public string OutPatCode { get; set; }

        public decimal OutCardId { get; set; }

        public decimal PatAccountId { get; set; }

        public string PatName { get; set; }

        /// <summary>
        /// 拼音首字母
        /// </summary>
        public string InputCode { get; set; }

        /// <summary>
        /// 全拼
        /// </summary>
        public string FullCode { get; set; }

        public int TreatTimes { get; set; }

        public string CertName { get; set; }

        public string CertNo { get; set; }

        public string Marry { get; set; }

        public int Sex { get; set; }

        /// <summary>
        /// Birthdate is a non-nullable DateTime, so an unset value reads DateTime.MinValue rather
        /// than null; check for it before working out an age from it.
        /// </summary>
        public DateTime Birthdate { get; set; }

        public string PatIdcard { get; set; }

        public decimal AddressId { get; set; }

        public string Postcode { get; set; }

        public decimal CompanyId { get; set; }

        public string Telphone { get; set; }

        public int ProfessionId { get; set; }

        public string CountryId { get; set; }

        public string ProvinceId { get; set; }

        public string CityId { get; set; }

        public string TownId { get; set; }

        public decimal NativePlaceId { get; set; }

        public int NationId { get; set; }

        public DateTime CreateTime { get; set; }

        public string CreateOperatorId { get; set; }

        public string CreateDeptId { get; set; }

        /// <summary>
        /// CreateType and ManageType are plain ints, so compare them with a cast such as
        /// (int)CREATE_TYPE or (int)PATIENT_MANAGETYPE; nothing here rejects numbers outside the
        /// enums.
        /// </summary>
        public int CreateType { get; set; }

        public int ManageType { get; set; }

        public int PatTypeId { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string PatContacts { get; set; }

        /// <summary>
        /// 就诊类别
        /// </summary>
        public string MEDICAL_TYPE_ID { get; set; }

        /// <summary>
        /// 性别名称（查询时带出）
        /// </summary>
        public string SexName { get; set; }

        /// <summary>
        /// 自助终端（百灵）患者
        /// </summary>
        public bool IsCybeNix { get; set; }

        /// <summary>
        /// 建档所用卡的卡类型（写入 OUT_CARDS）
        /// </summary>
        public int CardType { get; set; }

        /// <summary>
        /// 费别名称
        /// </summary>
        public string ChargeClassName { get; set; }

        public string HomeTel { get; set; }

        /// <summary>
        /// IsInvalid reads false until it is set.
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// 病历号（充值时为预交金单号）
        /// </summary>
        public string MedNo { get; set; }

        /// <summary>
        /// 联网病人类别
        /// </summary>
        public int NetWorkingPatClassId { get; set; }

        /// <summary>
        /// ProfessionName through NationName carry display text beside the matching id fields, and
        /// nothing in this class keeps a name in step with its id, so changing an id leaves the old
        /// name in place.
        /// </summary>
        public string ProfessionName { get; set; }

        public string AddressName { get; set; }

        public string CompanyName { get; set; }

        public string CountryName { get; set; }

        public string ProvinceName { get; set; }

        public string CityName { get; set; }

        public string TownName { get; set; }

        public string NativePlaceName { get; set; }

        public string NationName { get; set; }

        /// <summary>
        /// 年龄（建档时所填）
        /// </summary>
        public string Age { get; set; }
    }
}
