using System;

namespace ZYHISModel
{
    /// <summary>
    /// 床位使用记录（表 BED_USE_RECORD）
    /// </summary>
    public class BedUseRecord
    {
        public decimal BedId { get; set; }

        /// <summary>
        /// 原床位，没有为 -1
        /// </summary>
        public decimal BedIdSource { get; set; }

        /// <summary>
        /// 入院ID
        /// </summary>
        public decimal BedPatInId { get; set; }

        /// <summary>
        /// 病区
        /// </summary>
        public string DeptId { get; set; }

        public int EventTypeId { get; set; }

        /// <summary>
        /// 1 安床 2 婴儿安床；换床时为换床类型
        /// </summary>
        public int OperateTypeId { get; set; }

        public string OperatorId { get; set; }

        public string Memo { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
