using System.Collections.Generic;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 计价的发票、核算、病案、收入、财务项目（表 INVOICE_ITEM、ACCOUNT_ITEM、MED_REC_ITEM、BILL_ITEM、FINANCE_ITEM）
    /// </summary>
    public interface IChargeItemsDAL
    {
        /// <summary>
        /// 表 table 中名称列 nameColumn 为 names 之一的项目
        /// </summary>
        IList<T> SelectChargeItemsByNames<T>(string table, string nameColumn, IList<string> names) where T : new();

        bool InsertChargeItem(string table, object item);
    }
}
