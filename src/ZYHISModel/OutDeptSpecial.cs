namespace ZYHISModel
{
    /// <summary>
    /// 门诊科室特性（表 OUT_DEPT_SPECIAL）
    /// </summary>
    public class OutDeptSpecial
    {
        public string DeptId { get; set; }

        /// <summary>
        /// 门诊病历诊断类型：1 西医诊断 2 中医诊断，0 按全局配置
        /// </summary>
        public int DiagnoseType { get; set; }
    }
}
