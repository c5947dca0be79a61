namespace HISWebService.NewARSWebService
{
    /// <summary>
    /// OutPatCard may be omitted, per its comment; PatIdCard carries no such note.
    /// </summary>
    public class GetOutPatPreRequest
    {
        /// <summary>
        /// 门诊卡号 非必填
        /// </summary>
        public string OutPatCard { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string PatIdCard { get; set; }
    }
}
