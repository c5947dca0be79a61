using ZYHISBLLComm;
using ZYHISDAL.COMM;
using ZYHISModel;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 药库门面
    /// </summary>
    public class FaceStorage : AbstractBLL
    {
        public FaceStorage(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 出库科室的类型：DEPT_CLASS_ID 5 药库、4 药房，其余（或无此科室）为 Other
        /// </summary>
        public DepartmentType QueryOutStorageDept(string deptId)
        {
            Department dept = GetDALInstance<IDepartmentDAL>().SelectDepartmentById(deptId, false);
            if (dept != null && (dept.DeptClassId == (int)DepartmentType.Storage || dept.DeptClassId == (int)DepartmentType.Pharmacy))
            {
                return (DepartmentType)dept.DeptClassId;
            }
            return DepartmentType.Other;
        }
    }
}
