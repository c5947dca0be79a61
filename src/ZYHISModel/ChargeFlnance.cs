/*
 * Describes one finance item that a charge price item refers to through FinanceItemId, carrying
 * codes, invalid flag, order and type.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 计价的财务项目（表 FINANCE_ITEM）
    /// </summary>
    public class ChargeFlnance
    {
        public string FinanceItemId { get; set; }

        public string FinanceName { get; set; }

        public string FinanceItemCode { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public bool IsInvalid { get; set; }

        public int OrderNo { get; set; }

        public int ItemType { get; set; }
    }
}
