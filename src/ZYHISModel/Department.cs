namespace ZYHISModel
{
    /// <summary>
    /// 科室：表 DEPARTMENT
    /// </summary>
    public class Department
    {
        public string DeptId { get; set; }

        public string DeptCode { get; set; }

        public string DeptName { get; set; }

        /// <summary>
        /// 科室类别（5 药库 …）
        /// </summary>
        public int DeptClassId { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 科室位置
        /// </summary>
        public string DeptAddress { get; set; }
    }
}
