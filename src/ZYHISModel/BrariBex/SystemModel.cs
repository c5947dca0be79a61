namespace ZYHISModel.BrariBex
{
    /// <summary>
    /// 子系统（门诊医生站、住院护士站 …）：表 SYSTEMS
    /// </summary>
    public class SystemModel
    {
        public decimal SysId { get; set; }

        public string SysName { get; set; }

        /// <summary>
        /// 子系统站点地址
        /// </summary>
        public string SysUrl { get; set; }
    }
}
