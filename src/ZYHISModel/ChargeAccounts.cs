/*
 * Describes one accounting item that a charge price item refers to through AccountItemId, carrying
 * codes, invalid flag, order and type.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 计价的核算项目（表 ACCOUNT_ITEM）
    /// </summary>
    public class ChargeAccounts
    {
        public string AccountItemId { get; set; }

        public string AccountName { get; set; }

        public string AccountItemCode { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public bool IsInvalid { get; set; }

        public int OrderNo { get; set; }

        public int ItemType { get; set; }
    }
}
