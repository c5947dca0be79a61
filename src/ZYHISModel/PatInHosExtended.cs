namespace ZYHISModel
{
    /// <summary>
    /// 住院扩展信息（表 PAT_IN_HOS_EXTENDED）
    /// </summary>
    public class PatInHosExtended
    {
        public decimal PatInHosId { get; set; }

        public bool FlageShelve { get; set; }

        /// <summary>
        /// 病情：2 病危 3 病重
        /// </summary>
        public int PatCondition { get; set; }

        /// <summary>
        /// 护理等级
        /// </summary>
        public int NursingClass { get; set; }
    }
}
