/*
 * Reads and adds finance items in table FINANCE_ITEM. The table and its name column FINANCE_NAME
 * are passed to the shared charge item DAL, which runs on the constructor's transfer.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Charge;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLAdmin.COMMNEW.ChargePrice
{
    /// <summary>
    /// 计价的财务项目（表 FINANCE_ITEM）
    /// </summary>
    public class ChargeFlnanceBL : AbstractBLL
    {
        public ChargeFlnanceBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 名称为 quotedNames（各带单引号）之一的财务项目
        /// </summary>
        public List<ChargeFlnance> GetChargeFlnanceByNames(IEnumerable<string> quotedNames)
        {
            // Callers quote each name. Trim drops every leading and trailing quote, so "'Drug'"
            // becomes Drug, while a quote in the middle survives.
            return GetDALInstance<IChargeItemsDAL>().SelectChargeItemsByNames<ChargeFlnance>("FINANCE_ITEM", "FINANCE_NAME", quotedNames.Select(n => n.Trim('\'')).ToList()).ToList();
        }

        public bool InsertChargeFlnance(ChargeFlnance item)
        {
            return GetDALInstance<IChargeItemsDAL>().InsertChargeItem("FINANCE_ITEM", item);
        }
    }
}
