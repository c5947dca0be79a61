namespace ZYHISModel
{
    /// <summary>
    /// 住院扩展信息（表 PAT_IN_HOS_EXTENDED）
    /// </summary>
    public class PatInHosExtended
    {
        public decimal PatInHosId { get; set; }

        public bool FlageShelve { get; set; }
    }
}
