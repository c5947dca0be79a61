using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 科室业务
    /// </summary>
    public interface IDepartmentBL
    {
        Department GetDepartmentById(string deptId);
    }
}
