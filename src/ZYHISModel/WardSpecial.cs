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
    }
}
