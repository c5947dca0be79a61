/*
 * Writes price-item group rows (CHARGE_PRICE_CHILD) through IChargePriceDAL, one insert per group.
 */
using System.Collections.Generic;
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Charge
{
    /// <summary>
    /// 计价项目组（表 CHARGE_PRICE_CHILD）
    /// </summary>
    public class ChargeGroupBL : AbstractBLL
    {
        public ChargeGroupBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// Inserts in list order with one shared DAL instance. An empty list writes nothing, and an
        /// exception stops the loop at that group.
        /// </summary>
        public void InsertChargeGroups(List<ChargeGroup> groups)
        {
            IChargePriceDAL dal = GetDALInstance<IChargePriceDAL>();
            foreach (ChargeGroup group in groups)
            {
                dal.InsertChargePriceChild(group);
            }
        }
    }
}
