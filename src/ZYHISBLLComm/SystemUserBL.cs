/*
 * Reads system user accounts, login lookups and registrable doctors, and updates passwords. It can
 * be built with or without a transfer object. Most methods pass their arguments unchanged to the
 * system-user data access. Password changes go through the user data access instead.
 */
using System.Data;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 系统用户（用户在院区科室的角色账号）业务
    /// </summary>
    public class SystemUserBL : AbstractBLL, ISystemUserBL
    {
        public SystemUserBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public SystemUserBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按用户系统ID取系统用户（含姓名、工号、职称），没有时为 null
        /// </summary>
        public SystemUser GetSystemUserById(string userSysId)
        {
            // This is the single lookup behind both ID-based getters.
            return GetDALInstance<ISystemUserDAL>().SelectSystemUserById(userSysId);
        }

        /// <summary>
        /// 同 GetSystemUserById（系统用户连同科室、角色名）
        /// </summary>
        public SystemUser GetSystemUserByIdWithFullInfo(string userSysId)
        {
            // It delegates directly, so it returns the same object GetSystemUserById would.
            return GetSystemUserById(userSysId);
        }

        /// <summary>
        /// 用户的全部系统用户行
        /// </summary>
        public DataSet GetSystemUserDsByUserId(string userId)
        {
            return GetDALInstance<ISystemUserDAL>().SelectSystemUserDsByUserId(userId);
        }

        /// <summary>
        /// 按用户ID、工号、用户系统ID（空的不作条件）查用户的ID与密码
        /// </summary>
        public DataSet GetUserIdByUsercode(string usertype, string userid, string usercode, string usersysid)
        {
            // usertype is passed through as a further condition alongside the three optional
            // identifiers.
            return GetDALInstance<ISystemUserDAL>().SelectUserIdByUsercode(usertype, userid, usercode, usersysid);
        }

        /// <summary>
        /// 改用户的登录密码（已加密）
        /// </summary>
        public bool UpdatePassWord(string userId, string password)
        {
            // The password text is stored as given; this method applies no transformation.
            return GetDALInstance<IUserDAL>().UpdatePassWord(userId, password);
        }

        /// <summary>
        /// 科室在院区可挂号的有效医生（含级别 USER_LEVEL_ID、USER_LEVEL 与职称）
        /// </summary>
        public DataSet GetDocByCondition(string hospitalId, string deptId)
        {
            // The data layer takes the department first and the hospital second, the reverse of
            // this method's parameter order.
            return GetDALInstance<ISystemUserDAL>().SelectRegisterDoctorByDept(deptId, hospitalId);
        }
    }
}
