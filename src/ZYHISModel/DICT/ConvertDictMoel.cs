namespace ZYHISModel.DICT
{
    /// <summary>
    /// 本地字典项对照到的国家标准值（没有对照时各项为空串）
    /// </summary>
    public class ConvertDictMoel
    {
        public ConvertDictMoel()
        {
            ConId = string.Empty;
            ConName = string.Empty;
            ConCode = string.Empty;
            ConCodeId = string.Empty;
            Param1 = string.Empty;
            Param2 = string.Empty;
        }

        /// <summary>
        /// 标准值编码
        /// </summary>
        public string ConId { get; set; }

        /// <summary>
        /// 标准值名称
        /// </summary>
        public string ConName { get; set; }

        /// <summary>
        /// 标准代码表名称
        /// </summary>
        public string ConCode { get; set; }

        /// <summary>
        /// 标准代码表编码系统（OID）
        /// </summary>
        public string ConCodeId { get; set; }

        /// <summary>
        /// 参数一
        /// </summary>
        public string Param1 { get; set; }

        /// <summary>
        /// 参数二
        /// </summary>
        public string Param2 { get; set; }
    }
}
