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

        /// <summary>
        /// 限挂的性别，-1 不限
        /// </summary>
        public int SexLimit { get; set; } = -1;

        /// <summary>
        /// 年龄上限（岁），1000 不限
        /// </summary>
        public int AgeLimit { get; set; } = 1000;

        /// <summary>
        /// 年龄下限（岁）
        /// </summary>
        public int AgeLimitDown { get; set; }
    }
}
