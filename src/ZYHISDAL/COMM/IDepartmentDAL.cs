using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 科室（DEPARTMENT）
    /// </summary>
    public interface IDepartmentDAL
    {
        /// <summary>
        /// 按科室ID取科室；containInvalid 为 false 时只取有效科室，没有时为 null
        /// </summary>
        Department SelectDepartmentById(string deptId, bool containInvalid);
    }
}
