namespace HISWebService.NewARSWebService
{
    /// <summary>
    /// Same three string members as NewARSCommResponse, but a separate type with no conversion
    /// between them.
    /// </summary>
    public class SaveRegisterResourcePoolResponse
    {
        /// <summary>
        /// //是否操作成功
        /// </summary>
        public string IsSuccess { get; set; }

        /// <summary>
        /// //错误提示
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// //排班唯一码
        /// </summary>
        public string SchedulingCode { get; set; }
    }
}
