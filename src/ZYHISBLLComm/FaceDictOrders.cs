/*
 * Order-dictionary operations over the order and doctor-order DALs. They fetch an order item,
 * insert an order item and its charge link, and count today's orders for an inpatient.
 */
using ZYHISDAL.Clinic;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 医嘱字典公共业务
    /// </summary>
    public class FaceDictOrders : AbstractBLL
    {
        public FaceDictOrders(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceDictOrders(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 医嘱字典项
        /// </summary>
        public DictOrders GetDictOrders(decimal orderId)
        {
            // A missing item throws with its ID in the message, so callers always get a non-null
            // result.
            DictOrders dictOrders = GetDALInstance<IDictOrdersDAL>().SelectDictOrders(orderId);
            if (dictOrders == null)
            {
                throw new System.Exception("医嘱项目" + orderId + "不存在！");
            }
            return dictOrders;
        }

        /// <summary>
        /// 新增计价项目对应的医嘱字典
        /// </summary>
        public bool AddDictOrderNew_Charge_Price(DictOrders dictOrders)
        {
            // Returns the DAL's bool unchanged, and the order item is not looked up first.
            return GetDALInstance<IDictOrdersDAL>().InsertDictOrders(dictOrders);
        }

        /// <summary>
        /// 新增医嘱计价关系
        /// </summary>
        public bool AddOrderVsCharge_Charge_Price(OrderVsCharge orderVsCharge)
        {
            return GetDALInstance<IDictOrdersDAL>().InsertOrderVsCharge(orderVsCharge);
        }

        /// <summary>
        /// 住院患者（婴儿）当日开过此医嘱的条数
        /// </summary>
        public int CheckIsHaveOrderToday(decimal patInHosId, decimal orderId, decimal babyId)
        {
            // "Today" is judged by the database time from DataBaseInfo rather than
            // hisDataObj.DateTimeNow, so the count follows the database clock.
            return GetDALInstance<IDocOrderDAL>().SelectTodayOrderCount(patInHosId, orderId, babyId, DataBaseInfo.GetDataBaseNow());
        }
    }
}
