/*
 * Doctor-order operations for inpatients. They add doctor orders, and relink a formal order to a
 * new doctor order when a saved draft is submitted. They read orders by ID, by group or by order
 * property, list unsigned drafts, and record the nurse's check on copied orders. Each method makes
 * a single DAL call and adds at most the session's user and time.
 */
using System.Data;
using ZYHISDAL.Clinic;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;
using System.Collections.Generic;
using System.Linq;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医生医嘱业务
    /// </summary>
    public class DocOrderBLL : AbstractBLL
    {
        public DocOrderBLL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public DocOrderBLL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public bool Add(DocOrder docOrder)
        {
            return GetDALInstance<IDocOrderDAL>().InsertDocOrder(docOrder);
        }

        /// <summary>
        /// 暂存转审核时正式医嘱对应到新的医生医嘱
        /// </summary>
        public bool UpdateInOrder(decimal inOrderId, DocOrder docOrder)
        {
            // Only the DocOrderId and OrderMainId of docOrder are used, so both must already be
            // set before this call.
            return GetDALInstance<IInOrderDAL>().UpdateInOrderDocOrder(inOrderId, docOrder.DocOrderId, docOrder.OrderMainId);
        }

        /// <summary>
        /// 医生医嘱，没有时为 null
        /// </summary>
        public DocOrder GetDocOrderByDocOrderId(decimal docOrderId)
        {
            return GetDALInstance<IDocOrderDAL>().SelectDocOrderById(docOrderId);
        }

        /// <summary>
        /// 指定主医嘱中某一医嘱性质的医嘱
        /// </summary>
        public DataSet GetDocOrderByOrderProp(string orderMainIds, decimal patInHosId, decimal orderProp)
        {
            return GetDALInstance<IDocOrderDAL>().SelectDocOrderByOrderProp(orderMainIds, patInHosId, orderProp);
        }

        /// <summary>
        /// 患者某类型的全部暂存未签名医嘱（ORDER_MAIN_ID）
        /// </summary>
        public DataTable CheckOrderFREGetAll(decimal patInHosId, int orderType)
        {
            return GetDALInstance<IDocOrderDAL>().SelectUnsignedDocOrders(patInHosId, orderType);
        }
    

        /// <summary>
        /// 各组（组号逗号分隔）的医生医嘱；orderStatus 小于 0 时不限状态
        /// </summary>
        public List<DocOrder> GetOrderForTempalteParam(string orderMainIds, int orderStatus)
        {
            // orderMainIds is one comma-separated string that the DAL receives unchanged.
            return GetDALInstance<IDocOrderDAL>().SelectDocOrdersByOrderMainIds(orderMainIds, orderStatus).ToList();
        }

        /// <summary>
        /// 复制医嘱后护士执行核对：一组医嘱记上核对人与时间（signType 1 已执行复制、2 未执行复制，核对相同）；有改到的为 true
        /// </summary>
        public bool SignCheckDocOrderInfo(string orderMainId, int signType)
        {
            // The checker and the check time come from hisDataObj, so this needs a session. The
            // method returns true when at least one row was changed.
            return GetDALInstance<IDocOrderDAL>().UpdateDocOrderExeCheck(orderMainId, hisDataObj.UserSysId, hisDataObj.DateTimeNow) > 0;
        }
    }
}
