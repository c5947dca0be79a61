namespace ZYHISModel
{
    /// <summary>
    /// 系统用户
    /// </summary>
    public class SystemUser
    {
        public string UserSysId { get; set; }

        public string DeptId { get; set; }

        public string HospitalId { get; set; }
    }
}
