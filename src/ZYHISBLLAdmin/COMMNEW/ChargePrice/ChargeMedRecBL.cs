/*
 * Reads and adds medical record items in table MED_REC_ITEM. The table and its name column
 * MED_REC_NAME go to the shared charge item DAL on the constructor's transfer.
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
    /// 计价的病案项目（表 MED_REC_ITEM）
    /// </summary>
    public class ChargeMedRecBL : AbstractBLL
    {
        public ChargeMedRecBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 名称为 quotedNames（各带单引号）之一的病案项目
        /// </summary>
        public List<ChargeMedRec> GetChargeMedRecByNames(IEnumerable<string> quotedNames)
        {
            // Trim strips all leading and trailing single quotes from each name, e.g. "'Copy'"
            // becomes Copy, and inner quotes remain.
            return GetDALInstance<IChargeItemsDAL>().SelectChargeItemsByNames<ChargeMedRec>("MED_REC_ITEM", "MED_REC_NAME", quotedNames.Select(n => n.Trim('\'')).ToList()).ToList();
        }

        public bool InsertChargeMedRec(ChargeMedRec item)
        {
            return GetDALInstance<IChargeItemsDAL>().InsertChargeItem("MED_REC_ITEM", item);
        }
    }
}
