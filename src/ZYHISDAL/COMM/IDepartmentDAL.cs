using System.Data;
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

        /// <summary>
        /// 对外接口的科室查询：inputCode 为输入码开头或名称包含，deptClassIds 为逗号分隔的科室类别，hospitalId 为院区；为空时不限
        /// </summary>
        DataSet SelectDeptMainForWebService(string inputCode, string deptClassIds, string hospitalId);

        /// <summary>
        /// 科室的门诊特性，没有时为 null
        /// </summary>
        OutDeptSpecial SelectOutDeptSpecial(string deptId);

        /// <summary>
        /// 院区的有效科室
        /// </summary>
        System.Data.DataSet SelectDepartmentByHospitalId(string hospitalId);

        /// <summary>
        /// 挂号科室：ID、科室；inputCode 为输入码开头（空串为全部）
        /// </summary>
        DataSet SelectRegisterDepartmentByInputCode(string inputCode, string flagInvalid);

        /// <summary>
        /// 与科室同院区的门诊药房（逗号相隔）
        /// </summary>
        string SelectOutPharmacyIds(string deptId);

        /// <summary>
        /// 药房科室连同药房属性，科室不存在时为 null
        /// </summary>
        PharmacyDepts SelectPharmacyDept(string deptId);

        /// <summary>
        /// 科室或病区对应的某类（1 住院 2 门诊）药房（逗号相隔）
        /// </summary>
        string SelectPharmacyByDeptId(string deptId, int pharmacyType);

        /// <summary>
        /// 按科室编码取有效科室，没有时为 null
        /// </summary>
        Department SelectDepartmentByCode(string deptCode);

        /// <summary>
        /// 科室（ID 逗号分隔）
        /// </summary>
        DataSet SelectDeptByDeptIds(string deptIds);
    }
}
