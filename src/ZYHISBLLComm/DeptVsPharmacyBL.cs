/*
 * A thin wrapper. The department DAL returns a comma-joined pharmacy list for a department or ward
 * and a pharmacy type, and the list is handed back unchanged.
 */
using ZYHISDAL.COMM;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 科室、病区对应的药房
    /// </summary>
    public class DeptVsPharmacyBL : AbstractBLL
    {
        public DeptVsPharmacyBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 科室或病区对应的某类（1 住院 2 门诊）药房（逗号相隔），没有时为 ""
        /// </summary>
        public string GetPharmacyByDeptIdOrWardId(string deptId, int pharmacyType)
        {
            return GetDALInstance<IDepartmentDAL>().SelectPharmacyByDeptId(deptId, pharmacyType);
        }
    }
}
