/*
 * Manages staff users: lookup by job code, adding, updating and invalidating users, and an
 * outward-facing listing. It also resolves a comma-separated string of system-user IDs into system
 * user objects, using the system-user data access for that lookup.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 用户（职工）业务
    /// </summary>
    public class UserBL : AbstractBLL
    {
        public UserBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public UserBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按工号取用户；isInvalid 为 -1 时不论是否作废，没有时为 null
        /// </summary>
        public User GetUserFromUserCode(string userCode, int isInvalid)
        {
            // Passing -1 for isInvalid ignores the invalid flag.
            return GetDALInstance<IUserDAL>().SelectUserByUserCode(userCode, isInvalid);
        }

        /// <summary>
        /// 新增用户，返回新用户ID
        /// </summary>
        public string AddNewUserReturnUSER_ID(User user)
        {
            return GetDALInstance<IUserDAL>().InsertUser(user);
        }

        /// <summary>
        /// 修改用户资料
        /// </summary>
        public bool ModiUser(User user)
        {
            return GetDALInstance<IUserDAL>().UpdateUser(user);
        }

        /// <summary>
        /// 作废用户：写入资料并置作废标志
        /// </summary>
        public bool InvalidUser(User user)
        {
            // The caller's object is changed before the update. IsInvalid stays true on it even
            // when the update returns false. All other fields are written exactly as supplied.
            user.IsInvalid = true;
            return GetDALInstance<IUserDAL>().UpdateUser(user);
        }

        /// <summary>
        /// 有效用户对外展示的资料
        /// </summary>
        public DataSet GetUserInfoForThirdPartSystem()
        {
            return GetDALInstance<IUserDAL>().SelectUserInfoForThirdPartSystem();
        }

        /// <summary>
        /// 逗号隔开的用户系统ID对应的系统用户（不存在的略过）
        /// </summary>
        public List<SystemUser> GetSystemUserByUserSysIdsStr(string userSysIdsStr)
        {
            ISystemUserDAL dal = GetDALInstance<ISystemUserDAL>();
            List<SystemUser> list = new List<SystemUser>();
            // The parts are looked up in the given order, each trimmed of surrounding spaces. A
            // repeated ID adds the same user twice. A null string throws a NullReferenceException
            // at Split.
            foreach (string userSysId in userSysIdsStr.Split(','))
            {
                SystemUser user = dal.SelectSystemUserById(userSysId.Trim());
                // IDs with no matching user are skipped silently, so the result can be shorter
                // than the input.
                if (user != null)
                {
                    list.Add(user);
                }
            }
            return list;
        }
    }
}
