/*
 * Describes one stock-out line: drug spec, quantity, the out department's stock row, and a memo.
 */
namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 出库单明细的参数
    /// </summary>
    public class ParamStockRemvoalDetail
    {
        public string DetailMemo { get; set; }

        public decimal DrugSpecId { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// 出库科室的库存（PHARMACY_DRUG_STOCK.ID）
        /// </summary>
        public decimal StockId { get; set; }
    }
}
