namespace ZYHISModel
{
    /// <summary>
    /// 住院费用的扩展信息
    /// </summary>
    public class InBillRecordExtend
    {
        public decimal InOrderId { get; set; }

        public bool IsNetworkingItem { get; set; }

        public int NetworkingUploadType { get; set; }

        /// <summary>
        /// 执行标志：1 已执行记账 0 待执行
        /// </summary>
        public int FlagExec { get; set; } = 1;
    }
}
