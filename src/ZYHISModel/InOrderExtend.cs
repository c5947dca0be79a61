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
    }
}
