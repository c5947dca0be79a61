namespace ZYHISModel
{
    /// <summary>
    /// 系统用户：用户在某院区某科室的一个角色账号（USERS_SYS），姓名等取自用户（USERS）
    /// </summary>
    public class SystemUser
    {
        /// <summary>
        /// 用户系统ID
        /// </summary>
        public string UserSysId { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 用户代码（工号）
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string Telphone { get; set; }

        public string DeptId { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 角色ID
        /// </summary>
        public int RoleId { get; set; }

        /// <summary>
        /// 职称ID
        /// </summary>
        public int PostTitleId { get; set; }

        /// <summary>
        /// 是否作废
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// 处方权（列 FLAG_PRESCRIBE）
        /// </summary>
        public bool IsPrescribe { get; set; }

        /// <summary>
        /// 医保特病处方权（列 FLAG_MED_SPECIAL）
        /// </summary>
        public bool IsMedSpecial { get; set; }

        /// <summary>
        /// 西药处方权（列 FLAG_WEST_PRESCRIBE）
        /// </summary>
        public bool IsWestPrescribe { get; set; }

        /// <summary>
        /// 中草药处方权（列 FLAG_CY_PRESCRIBE）
        /// </summary>
        public bool IsCyPrescribe { get; set; }

        /// <summary>
        /// 中成药处方权（列 FLAG_TRAD_PRESCRIBE）
        /// </summary>
        public bool IsTradPrescribe { get; set; }

        /// <summary>
        /// 抗肿瘤药物使用级别（列 ANTICANCER_LEVEL）
        /// </summary>
        public int AntiCancerLevel { get; set; }

        /// <summary>
        /// 开药的库存方式（如 "1-按产地"，取 - 前的编号）
        /// </summary>
        public string SelectDrugType { get; set; }

        /// <summary>
        /// 角色名称
        /// </summary>
        public string roleName { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        public string deptName { get; set; }

        /// <summary>
        /// 系统用户所属的用户（职工）：用户ID、工号、姓名、职称
        /// </summary>
        public static explicit operator User(SystemUser systemUser)
        {
            return systemUser == null ? null : new User
            {
                UserId = systemUser.UserId,
                UserCode = systemUser.UserCode,
                UserName = systemUser.UserName,
                PostTitleId = systemUser.PostTitleId
            };
        }
    }
}
