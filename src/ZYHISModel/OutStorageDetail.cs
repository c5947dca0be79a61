/*
 * Holds one line of a stock-out document: the header it belongs to through OutStorageMainId, the
 * stock row, the drug spec and a quantity.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 出库单明细（表 OUT_STORAGE_DETAIL）
    /// </summary>
    public class OutStorageDetail
    {
        public decimal DetailId { get; set; }

        public decimal OutStorageMainId { get; set; }

        public decimal StockId { get; set; }

        public decimal DrugSpecId { get; set; }

        public decimal Quantity { get; set; }

        public string DetailMemo { get; set; }
    }
}
