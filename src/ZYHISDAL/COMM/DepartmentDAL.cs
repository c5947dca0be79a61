/*
 * Reads departments (DEPARTMENT) and their pharmacy links for lookups and web services. Filters
 * are optional: empty text arguments drop their condition. The variable class-ID list is turned
 * into numbered @pN placeholders that follow the fixed ones. The two pharmacy lookups join the
 * matched IDs into a comma-separated string, which is empty when nothing matches.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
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
            // containInvalid is bound as @p1. When it equals 1, the FLAG_INVALID test is skipped
            // and invalid departments are returned too.
            return First<Department>(Query("SELECT * FROM DEPARTMENT WHERE DEPT_ID = @p0 AND (@p1 = 1 OR FLAG_INVALID = 0)", deptId, containInvalid));
        }

        public DataSet SelectDeptMainForWebService(string inputCode, string deptClassIds, string hospitalId)
        {
            // Null inputs become "" so the "@p0 = ''" and "@p1 = ''" tests can turn those filters
            // off. These two values fill @p0 and @p1.
            List<object> args = new List<object> { inputCode ?? "", hospitalId ?? "" };
            string sql = "SELECT * FROM DEPARTMENT WHERE (@p0 = '' OR INPUT_CODE LIKE @p0 || '%' OR DEPT_NAME LIKE '%' || @p0 || '%')"
                + " AND (@p1 = '' OR HOSPITAL_ID = @p1)";
            // Empty entries are dropped, so "1,,3" yields two class IDs and a null or empty list
            // yields none.
            string[] classIds = (deptClassIds ?? "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (classIds.Length > 0)
            {
                // Placeholders start at @p2 because @p0 and @p1 are already used. For example, "1,
                // 3" produces IN (@p2,@p3).
                sql += " AND DEPT_CLASS_ID IN (" + string.Join(",", classIds.Select((c, i) => "@p" + (i + 2))) + ")";
                // Values are trimmed here, so " 3" is bound as "3". They are added in the same
                // order as the placeholders were numbered.
                args.AddRange(classIds.Select(c => c.Trim()));
            }
            return Query(sql + " ORDER BY ORDER_NO, DEPT_ID", args.ToArray());
        }

        public DataSet SelectRegisterDepartmentByInputCode(string inputCode, string flagInvalid)
        {
            // Only departments with FLAG_REGISTER = 1 and the given invalid flag are returned. A
            // null INPUT_CODE counts as "", so an empty inputCode matches every department.
            // Columns are renamed to ID and a display caption.
            return Query("SELECT DEPT_ID AS ID, DEPT_NAME AS 科室 FROM DEPARTMENT WHERE FLAG_REGISTER = 1 AND FLAG_INVALID = @p1"
                + " AND ifnull(INPUT_CODE, '') LIKE @p0 || '%' ORDER BY ORDER_NO, DEPT_ID", inputCode ?? "", flagInvalid);
        }

        public OutDeptSpecial SelectOutDeptSpecial(string deptId)
        {
            // Takes the first mapped OUT_DEPT_SPECIAL row for the department.
            return First<OutDeptSpecial>(Query("SELECT * FROM OUT_DEPT_SPECIAL WHERE DEPT_ID = @p0", deptId));
        }

        public System.Data.DataSet SelectDepartmentByHospitalId(string hospitalId)
        {
            // Valid departments of the hospital, ordered by DEPT_CODE.
            return Query("SELECT * FROM DEPARTMENT WHERE HOSPITAL_ID = @p0 AND FLAG_INVALID = 0 ORDER BY DEPT_CODE", hospitalId);
        }
    

        public string SelectOutPharmacyIds(string deptId)
        {
            // Lists outpatient pharmacies (FLAG_OUT = 1) in the same hospital as deptId. Both
            // sides use IFNULL, so a department without a hospital matches pharmacies without one.
            // The IDs are joined with commas, giving "" when there are none.
            return string.Join(",", Query("SELECT P.DEPT_ID FROM PHARMACY_DEPTS P JOIN DEPARTMENT D ON D.DEPT_ID = P.DEPT_ID WHERE P.FLAG_OUT = 1"
                + " AND IFNULL(D.HOSPITAL_ID, '') = IFNULL((SELECT HOSPITAL_ID FROM DEPARTMENT WHERE DEPT_ID = @p0), '') ORDER BY P.DEPT_ID", deptId)
                .Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        public PharmacyDepts SelectPharmacyDept(string deptId)
        {
            // The LEFT JOIN still returns a department that has no PHARMACY_DEPTS row, with
            // FLAG_INFUSION set to 0.
            return First<PharmacyDepts>(Query("SELECT D.DEPT_ID, D.DEPT_NAME, IFNULL(P.FLAG_INFUSION, 0) AS FLAG_INFUSION FROM DEPARTMENT D"
                + " LEFT JOIN PHARMACY_DEPTS P ON P.DEPT_ID = D.DEPT_ID WHERE D.DEPT_ID = @p0", deptId));
        }

        public string SelectPharmacyByDeptId(string deptId, int pharmacyType)
        {
            // Pharmacy IDs of the given type linked to the department, in ID order, joined with
            // commas.
            return string.Join(",", Query("SELECT PHARMACY_ID FROM DEPT_VS_PHARMACY WHERE DEPT_ID = @p0 AND PHARMACY_TYPE = @p1 ORDER BY PHARMACY_ID",
                deptId, pharmacyType).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }

        public Department SelectDepartmentByCode(string deptCode)
        {
            // Only valid departments are matched by code.
            return First<Department>(Query("SELECT * FROM DEPARTMENT WHERE DEPT_CODE = @p0 AND FLAG_INVALID = 0", deptCode));
        }

        public DataSet SelectDeptByDeptIds(string deptIds)
        {
            // Uses the same comma-wrapping match as the charge child query. "2,10" matches
            // department "10" but not "1", and entries must have no spaces.
            return Query("SELECT * FROM DEPARTMENT WHERE instr(',' || @p0 || ',', ',' || DEPT_ID || ',') > 0 ORDER BY DEPT_ID", deptIds);
        }
    }
}
