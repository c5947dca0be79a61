using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    /// <summary>
    /// This holds a result: a text success flag, a message, and a list that is null until set.
    /// </summary>
    public class OutPatPreRegisterInfo
    {
        /// <summary>
        /// 返回成功或失败
        /// </summary>
        public string IsSuccess { get; set; }

        /// <summary>
        /// 返回成功或失败原因
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 预约信息
        /// </summary>
        public List<PreRegisterInfo> PreRegisterInfo { get; set; }
    }
    /// <summary>
    /// RegisterTime holds the visit date as text, per its comment; no type enforces a format.
    /// </summary>
    public class PreRegisterInfo
    {
        /// <summary>
        /// 身份证号
        /// </summary>
        public string PatIdCard { get; set; }

        /// <summary>
        /// 医生ID
        /// </summary>
        public string DocId { get; set; }

        /// <summary>
        /// 医生姓名
        /// </summary>
        public string DocName { get; set; }

        /// <summary>
        /// 科室ID
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 时间点ID
        /// </summary>
        public string TimeDianId { get; set; }

        /// <summary>
        /// 就诊日期
        /// </summary>
        public string RegisterTime { get; set; }
    }
}
