/*
 * Holds the header of a stock-out document, which its lines reference by OutStorageMainId. It
 * records the source and target departments, type codes, status, and the creator and tally stamps.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 出库单（表 OUT_STORAGE_MAIN）
    /// </summary>
    public class OutStorageMain
    {
        public decimal OutStorageMainId { get; set; }

        public string DeptOut { get; set; }

        public string DeptIn { get; set; }

        public int OutClassId { get; set; }

        public int BillClassId { get; set; }

        public string Mark { get; set; }

        public bool IsRefund { get; set; }

        public int Status { get; set; }

        public string OperatorId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// TallyTime is non-nullable, so a header that was never tallied reads DateTime.MinValue
        /// unless it is set.
        /// </summary>
        public string TallyOperatorId { get; set; }

        public DateTime TallyTime { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 出库单号
        /// </summary>
        public string OutStorageCode { get; set; }
    }
}
