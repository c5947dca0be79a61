namespace ZYHISBLLComm
{
    /// <summary>
    /// 查询药品批次的条件
    /// </summary>
    public class ParamQueryBath
    {
        /// <summary>
        /// A decimal ID, like the other decimal IDs in the charge code; the lower-camel name is
        /// kept as is.
        /// </summary>
        public decimal drugSpecId { get; set; }

        /// <summary>
        /// 药房
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 是否含数量为 0 的批次
        /// </summary>
        public bool IsBathZero { get; set; }
    }
}
