namespace ZYHISModel.DICT
{
    /// <summary>
    /// 手术级别（表 SURGERY_CLASS）
    /// </summary>
    public class SurgeryClass
    {
        public int SurgeryClassId { get; set; }

        public string SurgeryClassName { get; set; }

        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal PushMoney { get; set; }
    }
}
