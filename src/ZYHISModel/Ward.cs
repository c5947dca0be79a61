namespace ZYHISModel
{
    /// <summary>
    /// 病区：表 WARD
    /// </summary>
    public class Ward
    {
        public string WardId { get; set; }

        public string WardName { get; set; }

        /// <summary>
        /// 病区所属科室ID
        /// </summary>
        public string UnitDeptId { get; set; }
    }
}
