/*
 * Adds order-to-charge links to ORDER_VS_CHARGE through the dictionary orders DAL, on the
 * constructor's transfer.
 */
using System.Collections.Generic;
using ZYHISBLLComm;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLAdmin.COMMNEW.ChargePrice
{
    /// <summary>
    /// 医嘱计价关系（表 ORDER_VS_CHARGE）
    /// </summary>
    public class OrderVsChargeBL : AbstractBLL
    {
        public OrderVsChargeBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public void AddOrderVsCharges(List<OrderVsCharge> items)
        {
            IDictOrdersDAL dal = GetDALInstance<IDictOrdersDAL>();
            // Items are inserted in list order. An empty list writes nothing, and no insert result
            // reaches the caller.
            foreach (OrderVsCharge item in items)
            {
                dal.InsertOrderVsCharge(item);
            }
        }
    }
}
