/*
 * One item of a fee change, passed as a list alongside account ledger calls.
 */
namespace ZYHISBLLComm.ChargeFee
{
    /// <summary>
    /// 费用变动（撤销、冲销）的一项：收费项目、性质（1 药品 2 诊疗）、单价、数量（冲销为负）、实收金额、原发票明细
    /// </summary>
    public class ParamCharge
    {
        public decimal ChargeId { get; set; }

        public int ChargeProp { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        public decimal GetAmount { get; set; }

        public decimal OldInvoiceDetailId { get; set; }
    }
}
