/*
 * Reads and adds accounting items in table ACCOUNT_ITEM. The table name and its name column
 * ACCOUNT_NAME are handed to the shared charge item DAL, which runs on the transfer passed to the
 * constructor.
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
    /// 计价的核算项目（表 ACCOUNT_ITEM）
    /// </summary>
    public class ChargeAccountsBL : AbstractBLL
    {
        public ChargeAccountsBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 名称为 quotedNames（各带单引号）之一的核算项目
        /// </summary>
        public List<ChargeAccounts> GetChargeAccountsByNames(IEnumerable<string> quotedNames)
        {
            // Names arrive wrapped in single quotes. Trim strips every leading and trailing quote,
            // so "'Lab'" and "''Lab''" both become Lab, while a quote inside a name is kept.
            return GetDALInstance<IChargeItemsDAL>().SelectChargeItemsByNames<ChargeAccounts>("ACCOUNT_ITEM", "ACCOUNT_NAME", quotedNames.Select(n => n.Trim('\'')).ToList()).ToList();
        }

        public bool InsertChargeAccounts(ChargeAccounts item)
        {
            return GetDALInstance<IChargeItemsDAL>().InsertChargeItem("ACCOUNT_ITEM", item);
        }
    }
}
