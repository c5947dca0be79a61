using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 系统用户（USERS_SYS）
    /// </summary>
    public interface ISystemUserDAL
    {
        /// <summary>
        /// 按用户系统ID取系统用户（含姓名、工号、职称），没有时为 null
        /// </summary>
        SystemUser SelectSystemUserById(string userSysId);

        /// <summary>
        /// 用户有效的系统用户
        /// </summary>
        IList<SystemUser> SelectSystemUserByUserId(string userId);

        /// <summary>
        /// 用户的全部系统用户行（USERS_SYS 的列）
        /// </summary>
        DataSet SelectSystemUserDsByUserId(string userId);

        /// <summary>
        /// 系统用户的完整信息（用户、人员类别、角色、科室）
        /// </summary>
        DataSet SelectUserInfoByUserSysId(string userSysId);

        /// <summary>
        /// 按拼音码等条件查系统用户；列表条件为逗号隔开，deptId、deptCode 为带单引号的列表；flagInvalid、flagSysInvalid 为 -1 时不作条件
        /// </summary>
        DataSet SelectUserInfoByInputCode(string inputCode, string topNum, string deptClassIds, string userClassId, string hospitalId,
            string roleIds, string flagInvalid, string flagSysInvalid, string deptId, string deptCode);

        /// <summary>
        /// 按给出的用户ID、工号、用户系统ID（空的不作条件）查用户的ID与密码
        /// </summary>
        DataSet SelectUserIdByUsercode(string usertype, string userid, string usercode, string usersysid);

        /// <summary>
        /// 把逗号隔开的系统用户置为作废或有效
        /// </summary>
        bool UpdateUserSys(string userSysIds, bool isInvalid);

        /// <summary>
        /// 把表中各行插入名为 tableName（可带库名、架构名前缀）的表
        /// </summary>
        bool BatchInsert(DataTable table, string tableName);

        /// <summary>
        /// 科室在院区可挂号的有效医生：USER_SYS_ID、UESR_NAME、POST_TITLE_ID、POST_TITLE_NAME、级别（USER_LEVEL_ID、USER_LEVEL 为级别名），职称对应的挂号类别 REGISTER_CLASS_ID、REGISTER_CLASS_NAME
        /// </summary>
        DataSet SelectRegisterDoctorByDept(string deptId, string hospitalId);
    }
}
