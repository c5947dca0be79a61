/*
 * A settable header record with no logic; its flags start false, its times start at
 * DateTime.MinValue and its ids start at null or zero.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 发药（退药）单（表 DISPENSE_MAIN）
    /// </summary>
    public class DispenseMain
    {
        public decimal DispenseId { get; set; }

        public string PharmacyId { get; set; }

        public string OperatorId { get; set; }

        public string RegulatorId { get; set; }

        /// <summary>
        /// Defaults to false, so a new instance counts as a dispensing note unless the caller sets
        /// this flag.
        /// </summary>
        public bool IsRefund { get; set; }

        public DateTime CreateTime { get; set; }

        public string HospitalId { get; set; }

        public int DispenseStatus { get; set; }

        public decimal DispenseClassId { get; set; }

        public bool IsTaken { get; set; }

        public bool IsWard { get; set; }

        public string NurseDeptId { get; set; }

        public string WardId { get; set; }

        /// <summary>
        /// 0 长期 1 临时
        /// </summary>
        public int OrderType { get; set; }

        /// <summary>
        /// 发药单号（记患者姓名）
        /// </summary>
        public string DispenseCode { get; set; }
    }
}
