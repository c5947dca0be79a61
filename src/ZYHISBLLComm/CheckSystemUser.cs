/*
 * Builds a check string that pairs a database timestamp with an MD5 of the user ID and that
 * timestamp.
 */
using System;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 系统用户登录校验串：外部站点以 userSysId 带入时附带的时间戳校验
    /// </summary>
    public static class CheckSystemUser
    {
        /// <summary>
        /// 生成校验串：数据库时间（yyyyMMddHHmmss）加上用户系统ID与该时间的 MD5
        /// </summary>
        public static string CreateTss(string userSysId)
        {
            // Uses database time rather than local time, so every station stamps against the same
            // clock.
            string time = DataBaseInfo.GetDataBaseNow().ToString("yyyyMMddHHmmss");
            // The first 14 characters are the time, and the hash follows directly after.
            return time + StringHelper.GetMD5String(userSysId + time);
        }
    }
}
