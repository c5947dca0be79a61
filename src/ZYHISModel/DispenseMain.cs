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

        public bool IsRefund { get; set; }

        public DateTime CreateTime { get; set; }

        public string HospitalId { get; set; }
    }
}
