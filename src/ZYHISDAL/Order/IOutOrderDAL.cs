using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 门诊医嘱明细（表 OUT_ORDERS）
    /// </summary>
    public interface IOutOrderDAL
    {
        /// <summary>
        /// 患者某卡下明细的最大序号，没有时为 0
        /// </summary>
        decimal SelectMaxOutOrderNo(decimal patId, decimal cardId);

        bool InsertOutOrders(OutOrders outOrders);

        /// <summary>
        /// 主医嘱（ID 逗号分隔）的有效明细
        /// </summary>
        IList<OutOrders> SelectOutOrdersByMainOrderIds(string mainOrderIds);

        /// <summary>
        /// 主医嘱的明细中已开发票（OUT_CHARGE_CURE）的条数
        /// </summary>
        int SelectChargedCount(string mainOrderIds);

        bool InvalidOutOrders(string mainOrderIds);

        bool DeleteOutOrders(string mainOrderIds);

        /// <summary>
        /// 发票诊疗明细（ID 逗号分隔）对应的门诊医嘱明细改状态，撤去执行人与执行时间
        /// </summary>
        bool UpdateOrderStatusByInvoiceDetailIds(string invoiceDetailIds, int orderStatus);

        /// <summary>
        /// 发票明细（ID 逗号分隔，诊疗与药品）对应的门诊医嘱明细记执行人与执行时间
        /// </summary>
        bool UpdateOrderExeByInvoiceDetailIds(string invoiceDetailIds, string exeSysId, DateTime exeTime);

        /// <summary>
        /// 门诊医嘱明细，没有时为 null
        /// </summary>
        OutOrders SelectOutOrderById(decimal outOrderId);

        /// <summary>
        /// 患者某卡下主医嘱（ID 逗号分隔）中有未收临时收费的有效明细（OUT_ORDER_ID、ORDER_NAME …）
        /// </summary>
        DataSet SelectUnchargedOutOrders(decimal patId, decimal cardId, string mainOrderIds);

        /// <summary>
        /// 患者主医嘱（ID 逗号分隔）的明细在正常发票中的明细（cardId 为 null 时不限卡）：INVOICE_DETAIL_ID、FLAG_EXEC、OUT_ORDER_ID、ORDER_NAME
        /// </summary>
        DataSet SelectChargedDetails(decimal patId, decimal? cardId, string mainOrderIds);

        /// <summary>
        /// 主医嘱（ID 逗号分隔）的明细中已签名（状态不小于 1）或已作废的条数
        /// </summary>
        int SelectSignedCount(string mainOrderIds);

        /// <summary>
        /// 明细状态不超过 maxStatus 时改为 newStatus，isInvalid 为 true 时同时作废；没有改到时为 false
        /// </summary>
        bool UpdateOutOrderStatus(decimal outOrderId, int maxStatus, int newStatus, bool isInvalid);

        /// <summary>
        /// 同上（不作废），并记执行人（操作员）与执行时间
        /// </summary>
        bool UpdateOutOrderForExecDeptId(decimal outOrderId, DateTime exeTime, int maxStatus, int newStatus);

        /// <summary>
        /// 患者的有效明细中列 column（OUT_ORDERS 的列名）等于 value 的
        /// </summary>
        IList<OutOrders> SelectOutOrdersByCol(decimal patId, string column, string value);

        /// <summary>
        /// 门诊医嘱明细由状态 oldStatus 改为 newStatus 并记执行时间；不在 oldStatus 时为 false
        /// </summary>
        bool UpdateOutOrderForExec(decimal outOrderId, DateTime exeTime, int oldStatus, int newStatus);
    

        /// <summary>
        /// 同 SelectOutOrderById
        /// </summary>
        OutOrders SelectOutOrders(decimal outOrderId);

        /// <summary>
        /// 删去门诊医嘱明细转入的临时收费（ORDER_ID 为 OUT_ORDER_ID）
        /// </summary>
        bool DeleteTempChargeByOrderId(decimal outOrderId);

        /// <summary>
        /// 门诊医嘱明细改为某状态
        /// </summary>
        bool UpdateOutOrderStatus(decimal outOrderId, int orderStatus);
    }
}
