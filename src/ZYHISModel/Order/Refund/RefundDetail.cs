/*
 * Holds one item of an outpatient drug refund request: the request, invoice and invoice line it
 * comes from, the priced drug, the quantity to return, the department and the original charge
 * time.
 */
using System;

namespace ZYHISModel.Order.Refund
{
    /// <summary>
    /// 门诊退药明细：退费申请的发票明细、药品与数量
    /// </summary>
    public class RefundDetail
    {
        public decimal ReqId { get; set; }

        public decimal InvoiceId { get; set; }

        public decimal InvoiceDetailId { get; set; }

        /// <summary>
        /// 药品价格ID（计价项目）
        /// </summary>
        public decimal ChargeId { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// 退费（申请）科室
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 交费时间
        /// </summary>
        public DateTime ChargeTime { get; set; }
    }
}
