/*
 * Reads and writes USERS person rows and serves several user listings built on USERS_SYS. UserSql
 * adds aliases so typed User results pick up the renamed columns. Inserts and updates pass the
 * same four column/value pairs in the other direction. SelectAllUserInfoWebService reuses
 * SystemUserDAL.UserInfoSql, so a change to that text affects both classes.
 */
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 用户（职工，USERS）：模型的 UserName、IsInvalid、Speicalty、Introduction 存于 UESR_NAME、FLAG_INVALID、USER_SPECIALTY、USER_INTRODUCTION
    /// </summary>
    public class UserDAL : AbstractDAL, IUserDAL
    {
        /// <summary>
        /// SELECT * still returns the raw columns; the aliases add copies of them under the model's
        /// names.
        /// </summary>
        private const string UserSql = "SELECT *, UESR_NAME AS USER_NAME, FLAG_INVALID AS IS_INVALID, USER_SPECIALTY AS SPEICALTY,"
            + " USER_INTRODUCTION AS INTRODUCTION FROM USERS";

        public UserDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public User SelectUserByUserCode(string userCode, int isInvalid)
        {
            // An isInvalid of -1 accepts both valid and invalid users; 0 or 1 must match
            // FLAG_INVALID.
            return First<User>(Query(UserSql + " WHERE USER_CODE = @p0 AND (@p1 = -1 OR FLAG_INVALID = @p1)", userCode, isInvalid));
        }

        public string InsertUser(User user)
        {
            if (string.IsNullOrEmpty(user.UserId))
            {
                // A new USER_ID serial is drawn only when the model has no id. It is written onto
                // the model, so the inserted id and the returned id are the same.
                user.UserId = new CreateSerial(transfer).GetNewSerial("USER_ID").ToString();
            }
            Insert("USERS", user, "UESR_NAME", user.UserName, "FLAG_INVALID", user.IsInvalid,
                "USER_SPECIALTY", user.Speicalty, "USER_INTRODUCTION", user.Introduction);
            // The id is returned whatever Insert reports.
            return user.UserId;
        }

        public bool UpdateUser(User user)
        {
            // USER_ID picks the row to update, and the pairs after it write the model's renamed
            // fields.
            return Update("USERS", user, "USER_ID", "UESR_NAME", user.UserName, "FLAG_INVALID", user.IsInvalid,
                "USER_SPECIALTY", user.Speicalty, "USER_INTRODUCTION", user.Introduction);
        }

        public bool UpdatePassWord(string userId, string password)
        {
            // Returns true when a row with that USER_ID was updated.
            return Execute("UPDATE USERS SET PASSWORD = @p0 WHERE USER_ID = @p1", password, userId) > 0;
        }

        public DataSet SelectUserInfoForMzysz(string hosName)
        {
            // Matches the hospital by name, not by id. Returns only users that are valid in both
            // USERS_SYS and USERS.
            return Query("SELECT S.USER_SYS_ID, U.USER_CODE, U.UESR_NAME, U.INPUT_CODE, S.DEPT_ID, D.DEPT_NAME, T.POST_TITLE_NAME"
                + " FROM USERS_SYS S JOIN USERS U ON U.USER_ID = S.USER_ID JOIN HOSPITALS H ON H.HOSPITAL_ID = S.HOSPITAL_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID LEFT JOIN POST_TITLE T ON T.POST_TITLE_ID = U.POST_TITLE_ID"
                + " WHERE H.HOSPITAL_NAME = @p0 AND S.FLAG_INVALID = 0 AND U.FLAG_INVALID = 0 ORDER BY S.USER_SYS_ID", hosName);
        }

        public DataSet SelectAllUserInfoWebService(string inputCode, string deptClassIds, string hospitalId, string userSysId, string deptId)
        {
            // Always limited to valid rows, and an empty parameter skips its filter. deptClassIds
            // is a comma list, matched by wrapping it in commas after its spaces are removed.
            string sql = SystemUserDAL.UserInfoSql + " WHERE S.FLAG_INVALID = 0 AND U.FLAG_INVALID = 0"
                + " AND (@p0 = '' OR U.INPUT_CODE LIKE @p0 || '%' OR U.USER_CODE LIKE @p0 || '%' OR U.UESR_NAME LIKE '%' || @p0 || '%')"
                + " AND (@p1 = '' OR ',' || @p1 || ',' LIKE '%,' || D.DEPT_CLASS_ID || ',%')"
                + " AND (@p2 = '' OR S.HOSPITAL_ID = @p2) AND (@p3 = '' OR S.USER_SYS_ID = @p3) AND (@p4 = '' OR S.DEPT_ID = @p4)"
                + " ORDER BY S.USER_SYS_ID";
            return Query(sql, inputCode, deptClassIds.Replace(" ", ""), hospitalId, userSysId, deptId);
        }

        public DataSet SelectStoreUserSysInfo()
        {
            // Returns valid system users whose department has DEPT_CLASS_ID 5.
            return Query("SELECT S.USER_SYS_ID, S.DEPT_ID, S.HOSPITAL_ID FROM USERS_SYS S JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID"
                + " WHERE D.DEPT_CLASS_ID = 5 AND S.FLAG_INVALID = 0 ORDER BY S.USER_SYS_ID");
        }

        public DataSet SelectUserInfoForThirdPartSystem()
        {
            // DEPARTMENT is joined twice: as A for the accounting department and as B for the
            // secondary one.
            return Query("SELECT U.USER_CODE, U.UESR_NAME, T.POST_TITLE_NAME, L.LEVEL_NAME, U.USER_IMAGE1, U.USER_INTRODUCTION,"
                + " U.USER_SPECIALTY, U.ACCOUNTS_DEPT_ID, A.DEPT_NAME AS ACCOUNTS_DEPT_NAME, U.SECONDARY_DEPT_ID,"
                + " B.DEPT_NAME AS SECONDARY_DEPT_NAME FROM USERS U LEFT JOIN POST_TITLE T ON T.POST_TITLE_ID = U.POST_TITLE_ID"
                + " LEFT JOIN USER_LEVEL_DICT L ON L.USER_LEVEL = U.USER_LEVEL LEFT JOIN DEPARTMENT A ON A.DEPT_ID = U.ACCOUNTS_DEPT_ID"
                + " LEFT JOIN DEPARTMENT B ON B.DEPT_ID = U.SECONDARY_DEPT_ID WHERE U.FLAG_INVALID = 0 ORDER BY U.USER_CODE");
        }

        public User SelectUserByUserSysId(string userSysId, int isInvalid)
        {
            // The subquery turns the system user id into its USER_ID. If there is no USERS_SYS row
            // it yields null and nothing matches. An isInvalid of -1 skips the flag filter.
            return First<User>(Query(UserSql + " WHERE USER_ID = (SELECT USER_ID FROM USERS_SYS WHERE USER_SYS_ID = @p0) AND (@p1 = -1 OR FLAG_INVALID = @p1)",
                userSysId, isInvalid));
        }
    }
}
