using System;

namespace ZYHISModel
{
    /// <summary>
    /// 入库单（表 IN_STORAGE_MAIN）：1 外购入库 10 外来药（退库为负数量）
    /// </summary>
    public class InStorageMain
    {
        public decimal InStorageId { get; set; }

        public int InStorageClassId { get; set; }

        public string DeptId { get; set; }

        public int FirmId { get; set; }

        public string BuyerId { get; set; }

        public decimal Due { get; set; }

        public string Memo { get; set; }

        public string OperatorId { get; set; }

        public DateTime CreateTime { get; set; }

        public bool IsTally { get; set; }

        public string TallyOperatorId { get; set; }

        public DateTime TallyTime { get; set; }

        public int AuditStatus { get; set; }

        public string AuditorId { get; set; }

        public DateTime AuditTime { get; set; }

        public string HospitalId { get; set; }
    }
}
