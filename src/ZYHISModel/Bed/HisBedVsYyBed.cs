using System;

namespace ZYHISModel.Bed
{
    /// <summary>
    /// HIS 床位与医养床位对应（表 HIS_BED_VS_YY_BED）
    /// </summary>
    public class HisBedVsYyBed
    {
        public decimal BedId { get; set; }

        /// <summary>
        /// 医养床位ID
        /// </summary>
        public string YyBedId { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
