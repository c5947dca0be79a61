using System.Data;
using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 用户（职工，USERS）
    /// </summary>
    public interface IUserDAL
    {
        /// <summary>
        /// 按工号取用户；isInvalid 为 -1 时不论是否作废，没有时为 null
        /// </summary>
        User SelectUserByUserCode(string userCode, int isInvalid);

        /// <summary>
        /// 写入用户，返回用户ID（未给时取序列 USER_ID）
        /// </summary>
        string InsertUser(User user);

        /// <summary>
        /// 按用户ID改写用户
        /// </summary>
        bool UpdateUser(User user);

        bool UpdatePassWord(string userId, string password);

        /// <summary>
        /// 院区（按名称）内有效的系统用户，供门诊医生站
        /// </summary>
        DataSet SelectUserInfoForMzysz(string hosName);

        /// <summary>
        /// 有效系统用户的完整信息；条件为空时不作条件，deptClassIds 为逗号隔开的列表
        /// </summary>
        DataSet SelectAllUserInfoWebService(string inputCode, string deptClassIds, string hospitalId, string userSysId, string deptId);

        /// <summary>
        /// 有效用户对外展示的资料（职称、级别、照片、简介、专长、列支与挂号科室）
        /// </summary>
        DataSet SelectUserInfoForThirdPartSystem();

        /// <summary>
        /// 系统用户所属的用户；isInvalid 为 -1 时不论是否作废，没有时为 null
        /// </summary>
        User SelectUserByUserSysId(string userSysId, int isInvalid);

        /// <summary>
        /// 药库（DEPT_CLASS_ID 5）的有效系统用户：USER_SYS_ID、DEPT_ID、HOSPITAL_ID
        /// </summary>
        DataSet SelectStoreUserSysInfo();
    }
}
