/*
 * Department lookups for the business layer, each handed to the department DAL that the base class
 * resolves. Two methods read the same outpatient-special record: GetOutDeptSpecial may return
 * null, while GetOutDeptSpecialInfo puts an empty record for the department in its place. Results
 * come back as the DAL gives them, as models, DataSets or comma-joined ID strings.
 */
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 科室业务
    /// </summary>
    public class DepartmentBL : AbstractBLL, IDepartmentBL
    {
        public DepartmentBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// Hands an existing ITransfer to the base. FaceDiagnose builds its helper business objects
        /// the same way, so they share one transfer.
        /// </summary>
        public DepartmentBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按科室ID取科室（含已作废的），没有时为 null
        /// </summary>
        public Department GetDepartmentById(string deptId)
        {
            return GetDALInstance<IDepartmentDAL>().SelectDepartmentById(deptId, true);
        }

        /// <summary>
        /// Both the input code and the string flagInvalid are passed to the DAL unchanged.
        /// </summary>
        public System.Data.DataSet GetRegisterDepartmentByInputCode(string inputCode, string flagInvalid)
        {
            return GetDALInstance<IDepartmentDAL>().SelectRegisterDepartmentByInputCode(inputCode, flagInvalid);
        }

        /// <summary>
        /// 科室的门诊特性（诊断类型等），没有时为 null
        /// </summary>
        public OutDeptSpecial GetOutDeptSpecial(string deptId)
        {
            return GetDALInstance<IDepartmentDAL>().SelectOutDeptSpecial(deptId);
        }

        /// <summary>
        /// 科室的门诊特性（性别、年龄限制），没有设置时为不限
        /// </summary>
        public OutDeptSpecial GetOutDeptSpecialInfo(string deptId)
        {
            // The ?? fallback means this method never returns null. A missing record becomes a new
            // OutDeptSpecial that carries only DeptId, and its other fields keep their defaults,
            // which here means no restriction.
            return GetDALInstance<IDepartmentDAL>().SelectOutDeptSpecial(deptId) ?? new OutDeptSpecial { DeptId = deptId };
        }

        /// <summary>
        /// 科室（ID 逗号分隔）
        /// </summary>
        public System.Data.DataSet SelectDeptByDeptIds(string deptIds)
        {
            return GetDALInstance<IDepartmentDAL>().SelectDeptByDeptIds(deptIds);
        }

        /// <summary>
        /// 院区的有效科室
        /// </summary>
        public System.Data.DataSet GetDeptMain(string hospitalId)
        {
            return GetDALInstance<IDepartmentDAL>().SelectDepartmentByHospitalId(hospitalId);
        }
    

        /// <summary>
        /// 与科室同院区的门诊药房（逗号相隔）
        /// </summary>
        public string GetOutDeptPharmacyDepts(string deptId)
        {
            return GetDALInstance<IDepartmentDAL>().SelectOutPharmacyIds(deptId);
        }

        /// <summary>
        /// 药房科室（是否静配中心），科室不存在时为 null
        /// </summary>
        public PharmacyDepts GetPharmacyDeptModel(string deptId)
        {
            return GetDALInstance<IDepartmentDAL>().SelectPharmacyDept(deptId);
        }
    }
}
