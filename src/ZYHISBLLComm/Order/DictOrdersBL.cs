/*
 * Maintains the order dictionary and its mapping to each campus. It checks whether an order code
 * is already taken, finds the highest numeric code, and looks up how center orders and center
 * charge items map to local ones. It also inserts dictionary orders, mappings and new charge
 * prices one row at a time. Lookups join the decimal IDs into a comma list before calling the DAL.
 * Inserts take their timestamps from the session clock when a HISDataObj is present, and from the
 * database clock otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISDAL.Charge;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.MCU;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医嘱字典业务
    /// </summary>
    public class DictOrdersBL : AbstractBLL
    {
        public DictOrdersBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public DictOrdersBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 医嘱编码是否已被使用
        /// </summary>
        public bool CheckOrderCode(string orderCode)
        {
            // A count above zero counts as used, including a count that comes from duplicate rows.
            return GetDALInstance<IDictOrdersDAL>().SelectOrderCodeCount(orderCode) > 0;
        }

        /// <summary>
        /// 最大的数字医嘱编码，没有时为 -1
        /// </summary>
        public decimal GetMaxOrderCode()
        {
            return GetDALInstance<IDictOrdersDAL>().SelectMaxOrderCode();
        }

        /// <summary>
        /// 中心医嘱在各院区对照的本地医嘱
        /// </summary>
        public List<OrderVsMcuOrders> getOrderVsMcuOrders(IEnumerable<decimal> centerOrderIds)
        {
            // An empty ID sequence becomes an empty string, which is passed to the DAL as it is.
            return GetDALInstance<IDictOrdersDAL>().SelectOrderVsMcuOrders(string.Join(",", centerOrderIds.Select(i => i.ToString("G0")))).ToList();
        }

        /// <summary>
        /// 中心计价项目在各院区对照的本地计价项目
        /// </summary>
        public List<ChargeVsMcuCharges> getChargeVsMcuCharges(IEnumerable<decimal> centerChargeIds)
        {
            return GetDALInstance<IDictOrdersDAL>().SelectChargeVsMcuCharges(string.Join(",", centerChargeIds.Select(i => i.ToString("G0")))).ToList();
        }

        /// <summary>
        /// Inserts one row per order and filters no duplicates; CheckOrderCode is the separate
        /// check for a code that is already taken.
        /// </summary>
        public void InsertDictOrders(List<DictOrders> orders)
        {
            IDictOrdersDAL dal = GetDALInstance<IDictOrdersDAL>();
            foreach (DictOrders order in orders)
            {
                // EditTime copies CreateTime, so both timestamps match on a new row.
                order.CreateTime = hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow;
                order.EditTime = order.CreateTime;
                dal.InsertDictOrders(order);
            }
        }

        public void InsertOrderVsMcuOrders(List<OrderVsMcuOrders> items)
        {
            IDictOrdersDAL dal = GetDALInstance<IDictOrdersDAL>();
            foreach (OrderVsMcuOrders item in items)
            {
                dal.InsertOrderVsMcuOrders(item);
            }
        }

        /// <summary>
        /// 新增计价项目（带排序号）并同步计价项目选择表
        /// </summary>
        public void AddChargePrices(List<ChargePrice> chargePrices)
        {
            IChargeManagementDAL dal = GetDALInstance<IChargeManagementDAL>();
            foreach (ChargePrice chargePrice in chargePrices)
            {
                // OrderNo is read again from the DAL before each insert, so later items in the
                // list see the rows inserted earlier in this loop.
                chargePrice.OrderNo = dal.SelectMaxOrderNo();
                chargePrice.CreateTime = hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow;
                dal.InsertNewChargePrice(chargePrice);
            }
        }

        public void InsertChargeVsMcuCharges(List<ChargeVsMcuCharges> items)
        {
            IDictOrdersDAL dal = GetDALInstance<IDictOrdersDAL>();
            foreach (ChargeVsMcuCharges item in items)
            {
                dal.InsertChargeVsMcuCharges(item);
            }
        }
    }
}
