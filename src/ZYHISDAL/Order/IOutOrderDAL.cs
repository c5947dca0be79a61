using System;
using System.Collections.Generic;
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
    }
}
