namespace ZYHISModel
{
    /// <summary>
    /// 正式医嘱扩展（表 IN_ORDER_EXTEND）
    /// </summary>
    public class InOrderExtend
    {
        public decimal InOrderId { get; set; }

        public int NetworkingUploadType { get; set; }

        public string DeptInCharge { get; set; }

        public string DocInCharge { get; set; }

        public decimal CaregiversId { get; set; }

        public int InBillRecordFlagExe { get; set; }
    

        /// <summary>
        /// 医生医嘱ID
        /// </summary>
        public decimal DocOrderId { get; set; }

        /// <summary>
        /// 联网项目（FLAG_NETWORKING_ITEM）
        /// </summary>
        public bool IsNetworkingItem { get; set; }

        /// <summary>
        /// 特殊备药是否变更数量：0 不变更 1 已变更
        /// </summary>
        public int FlagChangeQuantity { get; set; }
    }
}
