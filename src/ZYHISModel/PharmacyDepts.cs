namespace ZYHISModel
{
    /// <summary>
    /// 药房科室（科室连同表 PHARMACY_DEPTS 的药房属性）
    /// </summary>
    public class PharmacyDepts
    {
        public string DeptId { get; set; }

        public string DeptName { get; set; }

        /// <summary>
        /// 静配（输液）中心
        /// </summary>
        public bool IsInfusion { get; set; }
    }
}
