namespace ZYHISModel.Bed
{
    /// <summary>
    /// 床位（表 BED；IsAddbed、IsInvalid 存于 FLAG_ADDBED、FLAG_INVALID，OrderNo 存于 BED_ORDER_NO）
    /// </summary>
    public class Bed
    {
        public decimal BedId { get; set; }

        public string WardId { get; set; }

        public string BedNo { get; set; }

        /// <summary>
        /// 显示床号
        /// </summary>
        public string BedShowNo { get; set; }

        public string HospitalId { get; set; }

        public string RoomNo { get; set; }

        /// <summary>
        /// 床位级别
        /// </summary>
        public int BedClassId { get; set; }

        public int BedClassType { get; set; }

        public int BedType { get; set; }

        /// <summary>
        /// 0 空床 1 已占用
        /// </summary>
        public int BedStatus { get; set; }

        /// <summary>
        /// 占用床位的入院ID，空床为 -1
        /// </summary>
        public decimal BedPatInId { get; set; }

        /// <summary>
        /// 床位性别限制，-1 不限
        /// </summary>
        public int BedSexType { get; set; }

        public decimal Price { get; set; }

        public decimal ChargePriceId { get; set; }

        public int OrderNo { get; set; }

        /// <summary>
        /// 加床
        /// </summary>
        public bool IsAddbed { get; set; }

        public bool IsInvalid { get; set; }

        /// <summary>
        /// 床位指派的住院医师
        /// </summary>
        public string InHosDocId { get; set; }
    }
}
