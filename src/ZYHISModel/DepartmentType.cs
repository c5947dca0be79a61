namespace ZYHISModel
{
    /// <summary>
    /// 药品出入库科室类型（按 DEPARTMENT.DEPT_CLASS_ID：5 药库，4 药房）
    /// </summary>
    public enum DepartmentType
    {
        /// <summary>
        /// 既非药库也非药房
        /// </summary>
        Other = 0,

        /// <summary>
        /// 药房
        /// </summary>
        Pharmacy = 4,

        /// <summary>
        /// 药库
        /// </summary>
        Storage = 5,

        /// <summary>
        /// 药库（同 Storage）
        /// </summary>
        Drugstore = Storage
    }
}
