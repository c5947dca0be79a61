using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院费用记录（表 IN_BILL_RECORD）
    /// </summary>
    public class InBillRecord
    {
        public decimal InBillId { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        public decimal InOrderId { get; set; }

        public decimal ChargePriceId { get; set; }

        public decimal Quantity { get; set; }

        public decimal Price { get; set; }

        public decimal Amount { get; set; }

        public string ExecDeptId { get; set; }

        public string ExecNurseId { get; set; }

        public decimal RefundId { get; set; }

        public DateTime CreateTime { get; set; }

        public string HospitalId { get; set; }
    

        /// <summary>
        /// 计价项目名称
        /// </summary>
        public string ChargePriceName { get; set; }
    }
}
