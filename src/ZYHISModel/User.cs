namespace ZYHISModel
{
    /// <summary>
    /// 用户（职工）：表 USERS
    /// </summary>
    public class User
    {
        public string UserId { get; set; }

        /// <summary>
        /// 用户代码（工号）
        /// </summary>
        public string UserCode { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// 登录密码（MD5）
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 拼音首字母码
        /// </summary>
        public string InputCode { get; set; }

        /// <summary>
        /// 全拼码
        /// </summary>
        public string FullCode { get; set; }

        public bool IsInvalid { get; set; }

        public string UserMemo { get; set; }

        /// <summary>
        /// 人员类别
        /// </summary>
        public int UserClassId { get; set; }

        /// <summary>
        /// 职称
        /// </summary>
        public int PostTitleId { get; set; }

        /// <summary>
        /// 门诊医师级别
        /// </summary>
        public int UserLevel { get; set; }

        public string UserIdcard { get; set; }

        /// <summary>
        /// 统计（列支）科室ID
        /// </summary>
        public string Accounts_Dept_Id { get; set; }

        /// <summary>
        /// 次要（挂号）科室ID
        /// </summary>
        public string Secondary_Dept_Id { get; set; }

        /// <summary>
        /// 黑色签名图
        /// </summary>
        public byte[] BlackPic { get; set; }

        /// <summary>
        /// 红色签名图
        /// </summary>
        public byte[] RedPic { get; set; }

        public string UserTelPhone { get; set; }

        /// <summary>
        /// 专长
        /// </summary>
        public string Speicalty { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public string Introduction { get; set; }

        /// <summary>
        /// 执业编码
        /// </summary>
        public string QualificationsCode { get; set; }

        /// <summary>
        /// 执业证书图
        /// </summary>
        public byte[] QualificationCertificate { get; set; }
    }
}
