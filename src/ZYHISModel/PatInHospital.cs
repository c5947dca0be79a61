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
    }
}
