/*
 * Reads and adds revenue items in table BILL_ITEM. The table and its name column BILL_NAME are
 * passed to the shared charge item DAL on the constructor's transfer.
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
    /// 计价的收入项目（表 BILL_ITEM）
    /// </summary>
    public class ChargeBillBL : AbstractBLL
    {
        public ChargeBillBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 名称为 quotedNames（各带单引号）之一的收入项目
        /// </summary>
        public List<ChargeBill> GetChargeBillByNames(IEnumerable<string> quotedNames)
        {
            // Trim removes all outer single quotes before the lookup, e.g. "'Bed'" becomes Bed.
            // Quotes inside a name stay, and the result is copied into a new list.
            return GetDALInstance<IChargeItemsDAL>().SelectChargeItemsByNames<ChargeBill>("BILL_ITEM", "BILL_NAME", quotedNames.Select(n => n.Trim('\'')).ToList()).ToList();
        }

        public bool InsertChargeBill(ChargeBill item)
        {
            return GetDALInstance<IChargeItemsDAL>().InsertChargeItem("BILL_ITEM", item);
        }
    }
}
