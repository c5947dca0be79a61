using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 科室（DEPARTMENT）
    /// </summary>
    public class DepartmentDAL : AbstractDAL, IDepartmentDAL
    {
        public DepartmentDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public Department SelectDepartmentById(string deptId, bool containInvalid)
        {
            return First<Department>(Query("SELECT * FROM DEPARTMENT WHERE DEPT_ID = @p0 AND (@p1 = 1 OR FLAG_INVALID = 0)", deptId, containInvalid));
        }
    }
}
