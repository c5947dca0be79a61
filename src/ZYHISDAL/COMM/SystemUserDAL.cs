/*
 * Queries and updates system users (USERS_SYS) together with the person row in USERS, the role,
 * the department and the user class. Two shared SELECT texts feed most reads. UserInfoSql returns
 * raw columns for DataSet callers and is also used by UserDAL. SystemUserSql renames columns to
 * SystemUser's property names for typed results. Parameters bind in order as @p0, @p1 …, and comma
 * lists of ids are matched by wrapping both sides in commas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 系统用户（USERS_SYS），姓名等取自用户（USERS）
    /// </summary>
    public class SystemUserDAL : AbstractDAL, ISystemUserDAL
    {
        /// <summary>
        /// 系统用户的完整信息：同名列加表前缀（USERS_SYS_FLAG_INVALID、DEPT_START_TIME …）
        /// </summary>
        internal const string UserInfoSql = "SELECT S.USER_SYS_ID, S.USER_ID, S.DEPT_ID, S.FLAG_INVALID AS USERS_SYS_FLAG_INVALID,"
            + " S.FLAG_PRESCRIBE, S.FLAG_WEST_PRESCRIBE, S.FLAG_CY_PRESCRIBE, S.FLAG_TRAD_PRESCRIBE, S.FLAG_ANESTHESIA, S.FLAG_BLOOD,"
            + " S.FLAG_EXPENSIVE_MED, S.FLAG_POISON_MED, S.FLAG_OPERATION, S.START_TIME AS USERS_SYS_START_TIME,"
            + " S.STOP_TIME AS USERS_SYS_STOP_TIME, S.ROLE_ID, S.FLAG_REGISTER AS USERS_SYS_FLAG_REGISTER, S.HOSPITAL_ID,"
            + " S.ANTIBIOTICS_GRADE, S.FLAG_PSYCHOTROPIC1, S.FLAG_PSYCHOTROPIC2, S.SELECT_DRUG_TYPE, S.OPER_GRADE, S.EMR_GRADE, S.FLAG_GREEN,"
            + " U.USER_CODE, U.UESR_NAME, U.INPUT_CODE, U.FULL_CODE, U.FLAG_INVALID AS USERS_FLAG_INVALID, U.USER_CLASS_ID,"
            + " U.POST_TITLE_ID, U.USER_MEMO, U.USER_LEVEL, U.ACCOUNTS_DEPT_ID, U.MZYSZ_PRES_CONFIG, U.IS_REGULAR, U.BLACK_PIC,"
            + " C.USER_CLASS_NAME, C.FLAG_INVALID AS USER_CLASSES_FLAG_INVALID, R.ROLE_NAME, R.ROLE_TYPE, R.ROLE_GROUP_ID,"
            + " D.DEPT_CODE, D.DEPT_NAME, D.DEPT_ALIAS, D.PARENT_DEPT_ID, D.ACCOUNT_DEPT_ID, D.FLAG_INVALID AS DEPT_FLAG_INVALID,"
            + " D.START_TIME AS DEPT_START_TIME, D.STOP_TIME AS DEPT_STOP_TIME, D.DEPT_CLASS_ID, D.FLAG_REGISTER AS DEPT_FLAG_REGISTER"
            + " FROM USERS_SYS S JOIN USERS U ON U.USER_ID = S.USER_ID LEFT JOIN USER_CLASSES C ON C.USER_CLASS_ID = U.USER_CLASS_ID"
            + " LEFT JOIN ROLE R ON R.ROLE_ID = S.ROLE_ID LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID";

        /// <summary>
        /// The aliases (IS_INVALID, USER_NAME, TELPHONE …) match SystemUser's property names. The
        /// LEFT JOIN to USERS keeps a system user that has no USERS row, unlike the inner join in
        /// UserInfoSql. A null SELECT_DRUG_TYPE becomes ''.
        /// </summary>
        private const string SystemUserSql = "SELECT S.USER_SYS_ID, S.USER_ID, S.DEPT_ID, S.HOSPITAL_ID, S.ROLE_ID, S.FLAG_INVALID AS IS_INVALID,"
            + " S.FLAG_PRESCRIBE AS IS_PRESCRIBE, S.FLAG_WEST_PRESCRIBE AS IS_WEST_PRESCRIBE, S.FLAG_CY_PRESCRIBE AS IS_CY_PRESCRIBE,"
            + " S.FLAG_TRAD_PRESCRIBE AS IS_TRAD_PRESCRIBE, S.FLAG_MED_SPECIAL AS IS_MED_SPECIAL, S.ANTICANCER_LEVEL AS ANTI_CANCER_LEVEL, IFNULL(S.SELECT_DRUG_TYPE, '') AS SELECT_DRUG_TYPE,"
            + " U.USER_CODE, U.UESR_NAME AS USER_NAME, U.USER_TEL_PHONE AS TELPHONE, U.POST_TITLE_ID, R.ROLE_NAME, D.DEPT_NAME FROM USERS_SYS S LEFT JOIN USERS U ON U.USER_ID = S.USER_ID"
            + " LEFT JOIN ROLE R ON R.ROLE_ID = S.ROLE_ID LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID";

        public SystemUserDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public SystemUser SelectSystemUserById(string userSysId)
        {
            // Returns the first mapped row for the id, whether it is valid or invalid.
            return First<SystemUser>(Query(SystemUserSql + " WHERE S.USER_SYS_ID = @p0", userSysId));
        }

        public IList<SystemUser> SelectSystemUserByUserId(string userId)
        {
            // Returns only the person's valid (FLAG_INVALID = 0) system users, in USER_SYS_ID
            // order.
            return ToList<SystemUser>(Query(SystemUserSql + " WHERE S.USER_ID = @p0 AND S.FLAG_INVALID = 0 ORDER BY S.USER_SYS_ID", userId));
        }

        public DataSet SelectSystemUserDsByUserId(string userId)
        {
            // Returns the raw USERS_SYS columns, invalid rows included.
            return Query("SELECT * FROM USERS_SYS WHERE USER_ID = @p0", userId);
        }

        public DataSet SelectUserInfoByUserSysId(string userSysId)
        {
            return Query(UserInfoSql + " WHERE S.USER_SYS_ID = @p0", userSysId);
        }

        public DataSet SelectUserInfoByInputCode(string inputCode, string topNum, string deptClassIds, string userClassId, string hospitalId,
            string roleIds, string flagInvalid, string flagSysInvalid, string deptId, string deptCode)
        {
            // inputCode matches the start of the input code or user code, or any part of the name;
            // '' skips it. Comma lists are wrapped in commas, so deptClassIds "3,5" becomes
            // ",3,5," and matches class 5 but not 35. The deptId and deptCode lists need
            // single-quoted entries such as "'12','15'", because the pattern puts quotes around
            // S.DEPT_ID and D.DEPT_CODE. A flag of '-1' skips its filter.
            string sql = UserInfoSql
                + " WHERE (@p0 = '' OR U.INPUT_CODE LIKE @p0 || '%' OR U.USER_CODE LIKE @p0 || '%' OR U.UESR_NAME LIKE '%' || @p0 || '%')"
                + " AND (@p1 = '' OR ',' || @p1 || ',' LIKE '%,' || D.DEPT_CLASS_ID || ',%')"
                + " AND (@p2 = '' OR U.USER_CLASS_ID = @p2) AND (@p3 = '' OR S.HOSPITAL_ID = @p3)"
                + " AND (@p4 = '' OR ',' || @p4 || ',' LIKE '%,' || S.ROLE_ID || ',%')"
                + " AND (@p5 = '-1' OR U.FLAG_INVALID = @p5) AND (@p6 = '-1' OR S.FLAG_INVALID = @p6)"
                + " AND (@p7 = '' OR ',' || @p7 || ',' LIKE '%,''' || S.DEPT_ID || ''',%')"
                + " AND (@p8 = '' OR ',' || @p8 || ',' LIKE '%,''' || D.DEPT_CODE || ''',%')"
                + " ORDER BY U.INPUT_CODE, S.USER_SYS_ID LIMIT @p9";
            // deptId and deptCode have their spaces removed, so they must not be null. topNum
            // becomes the LIMIT: "20" returns at most 20 rows, and a non-numeric value makes
            // Convert.ToInt32 throw.
            return Query(sql, inputCode, deptClassIds, userClassId, hospitalId, roleIds, flagInvalid, flagSysInvalid,
                deptId.Replace(" ", ""), deptCode.Replace(" ", ""), Convert.ToInt32(topNum));
        }

        public DataSet SelectUserIdByUsercode(string usertype, string userid, string usercode, string usersysid)
        {
            // The first condition returns no rows when userid, usercode and usersysid are all ''.
            // Each non-empty one narrows the match. DISTINCT folds the repeated rows the USERS_SYS
            // join gives for a person with several system users.
            string sql = "SELECT DISTINCT U.USER_ID, U.USER_CODE, U.PASSWORD FROM USERS U LEFT JOIN USERS_SYS S ON S.USER_ID = U.USER_ID"
                + " WHERE (@p0 <> '' OR @p1 <> '' OR @p2 <> '') AND (@p0 = '' OR U.USER_ID = @p0)"
                + " AND (@p1 = '' OR U.USER_CODE = @p1) AND (@p2 = '' OR S.USER_SYS_ID = @p2)";
            return Query(sql, userid, usercode, usersysid);
        }

        public bool UpdateUserSys(string userSysIds, bool isInvalid)
        {
            // userSysIds is a comma list such as "7, 9". Spaces are stripped before matching, and
            // every listed id gets the same flag. Returns true when any row changed.
            return Execute("UPDATE USERS_SYS SET FLAG_INVALID = @p0 WHERE ',' || @p1 || ',' LIKE '%,' || USER_SYS_ID || ',%'",
                isInvalid, userSysIds.Replace(" ", "")) > 0;
        }

        public bool BatchInsert(DataTable table, string tableName)
        {
            // Only the part after the last dot is used, so "dbo.USERS_SYS" gives USERS_SYS.
            string name = tableName.Split('.').Last();
            List<string> columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            // Columns keep the DataTable's order and map to @p0 … @pN-1, so each row's ItemArray
            // lines up by position.
            string sql = "INSERT INTO " + name + " (" + string.Join(",", columns) + ") VALUES ("
                + string.Join(",", columns.Select((c, i) => "@p" + i)) + ")";
            int count = 0;
            foreach (DataRow row in table.Rows)
            {
                count += Execute(sql, row.ItemArray);
            }
            // Returns true when the summed counts equal the row count. An empty table gives 0 ==
            // 0, so the result is true.
            return count == table.Rows.Count;
        }

        public DataSet SelectRegisterDoctorByDept(string deptId, string hospitalId)
        {
            // Returns only valid system users flagged for registration in the given department and
            // hospital. The LEFT JOIN to POST_TITLE_VS_REGISTER_CLASS gives one row per register
            // class mapped to the user's post title. A user whose post title has no mapping gets
            // one row with a null class.
            return Query("SELECT S.USER_SYS_ID, U.USER_CODE, U.UESR_NAME, U.POST_TITLE_ID, T.POST_TITLE_NAME, S.DEPT_ID, U.USER_LEVEL AS USER_LEVEL_ID, L.LEVEL_NAME AS USER_LEVEL,"
                + " V.REGISTER_CLASS_ID, C.REGISTER_CLASS_NAME FROM USERS_SYS S JOIN USERS U ON U.USER_ID = S.USER_ID LEFT JOIN USER_LEVEL_DICT L ON L.USER_LEVEL = U.USER_LEVEL"
                + " LEFT JOIN POST_TITLE T ON T.POST_TITLE_ID = U.POST_TITLE_ID LEFT JOIN POST_TITLE_VS_REGISTER_CLASS V ON V.POST_TITLE_ID = U.POST_TITLE_ID"
                + " LEFT JOIN REGISTER_CLASS C ON C.REGISTER_CLASS_ID = V.REGISTER_CLASS_ID WHERE S.DEPT_ID = @p0 AND S.HOSPITAL_ID = @p1 AND S.FLAG_REGISTER = 1 AND S.FLAG_INVALID = 0"
                + " ORDER BY S.USER_SYS_ID", deptId, hospitalId);
        }
    }
}
