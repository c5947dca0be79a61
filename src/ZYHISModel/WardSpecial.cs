namespace ZYHISModel
{
    /// <summary>
    /// 病区收治限制（表 WARD_SPECIAL）
    /// </summary>
    public class WardSpecial
    {
        public string WardId { get; set; }

        /// <summary>
        /// 只收此性别，-1 不限
        /// </summary>
        public int SexLimit { get; set; }

        /// <summary>
        /// 收治的最大年龄（岁）
        /// </summary>
        public int AgeLimit { get; set; }

        /// <summary>
        /// 核酸检测要求（含 "2"：出院或结束陪护前 24 小时内须有检测；含 "5"：且须为阴性），空为不要求
        /// </summary>
        public string OpenNucleicAcidDetection { get; set; }

        /// <summary>
        /// 须下出院医嘱才能出院
        /// </summary>
        public bool FlagMustInputOutOrder { get; set; }

        /// <summary>
        /// 有婴儿时母亲和婴儿须都下出院医嘱
        /// </summary>
        public bool FlagBabyMustInputOutOrder { get; set; }
    }
}
