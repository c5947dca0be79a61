namespace ZYHISModel.Order
{
    /// <summary>
    /// 医嘱相关的常量
    /// </summary>
    public static class Order
    {
        /// <summary>
        /// 医嘱执行失败类型（ORDER_EXE_FAIL_TRACK.FAIL_TYPE）
        /// </summary>
        public static class OrderExeStatusEnum
        {
            /// <summary>
            /// 执行失败（费用不足）
            /// </summary>
            public const int ExecuteFail = 1;
        }
    }
}
