/*
 * Passes outpatient order-detail queries, a signed check and a delete keyed by comma-separated
 * main order ids through to IOutOrderDAL. CheckOutOrderStausBeforeDelByIds is the gate to call
 * before RemoveOutOrdersById.
 */
using System.Data;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊医嘱明细（OUT_ORDERS）公共业务
    /// </summary>
    public class FaceOutOrder : AbstractBLL
    {
        public FaceOutOrder(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceOutOrder(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 患者某卡下主医嘱（ID 逗号分隔）中待收费（有未收临时收费）的明细
        /// </summary>
        public DataSet GetOutOrdersDsByMainOrderIdStr(decimal patId, decimal cardId, string mainOrderIds)
        {
            return GetDALInstance<IOutOrderDAL>().SelectUnchargedOutOrders(patId, cardId, mainOrderIds);
        }

        /// <summary>
        /// 患者某卡下主医嘱的明细已开在正常发票中的明细：INVOICE_DETAIL_ID、FLAG_EXEC（已执行，即条码已打印）、ORDER_NAME
        /// </summary>
        public DataSet CheckOutChargeStatus(decimal patId, decimal cardId, string mainOrderIds)
        {
            return GetDALInstance<IOutOrderDAL>().SelectChargedDetails(patId, cardId, mainOrderIds);
        }

        /// <summary>
        /// 删除前检查：主医嘱（ID 逗号分隔）的明细都未签名且有效
        /// </summary>
        public bool CheckOutOrderStausBeforeDelByIds(string mainOrderIds)
        {
            // Deletion is allowed only when the signed-detail count is exactly zero.
            return GetDALInstance<IOutOrderDAL>().SelectSignedCount(mainOrderIds) == 0;
        }

        /// <summary>
        /// 删去主医嘱（ID 逗号分隔）的明细；没有可删的为 false
        /// </summary>
        public bool RemoveOutOrdersById(string mainOrderIds)
        {
            return GetDALInstance<IOutOrderDAL>().DeleteOutOrders(mainOrderIds);
        }
    }
}
