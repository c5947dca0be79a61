/*
 * Describes one bill (income) item that a charge price item refers to through BillItemId, carrying
 * codes, invalid flag, order and type.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 计价的收入项目（表 BILL_ITEM）
    /// </summary>
    public class ChargeBill
    {
        public string BillItemId { get; set; }

        public string BillName { get; set; }

        public string BillItemCode { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public bool IsInvalid { get; set; }

        public int OrderNo { get; set; }

        public int ItemType { get; set; }
    }
}
