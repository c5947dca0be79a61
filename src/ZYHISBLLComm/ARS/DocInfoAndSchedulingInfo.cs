/*
 * One element of DocInfoAndSchedulingInfos.infoList, filled from the platform's JSON reply.
 */
namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约平台上的医生（HIS 系统用户ID与科室ID）
    /// </summary>
    public class DocInfoAndSchedulingInfo
    {
        public string userSysId { get; set; }

        public string deptId { get; set; }
    }
}
