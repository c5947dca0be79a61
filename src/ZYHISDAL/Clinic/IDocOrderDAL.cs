using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Clinic
{
    /// <summary>
    /// 医生医嘱（表 DOC_ORDER）
    /// </summary>
    public interface IDocOrderDAL
    {
        /// <summary>
        /// 患者本次住院医嘱的最大排序号，没有医嘱时为 0
        /// </summary>
        int SelectMaxOrderNo(decimal patInHosId, decimal inPatId);

        /// <summary>
        /// 医嘱字典项：EXE_DEPT_ID、ORDER_CLASS_ID、ORDER_CLASS_NAME、ORDERS_NAME、ORDER_TYPE、PRICE、FLAG_ST
        /// </summary>
        IDictionary<string, string> SelectOrderDict(decimal orderId);

        bool InsertDocOrder(DocOrder docOrder);

        DocOrder SelectDocOrderById(decimal docOrderId);

        /// <summary>
        /// 指定主医嘱中某一医嘱性质（1 药品 2 非药品）的医嘱
        /// </summary>
        DataSet SelectDocOrderByOrderProp(string orderMainIds, decimal patInHosId, decimal orderProp);

        /// <summary>
        /// 患者某类型（1 长期 2 临时）的暂存未签名医嘱
        /// </summary>
        DataTable SelectUnsignedDocOrders(decimal patInHosId, int orderType);

        /// <summary>
        /// 签名暂存医嘱（状态 9 → 1），返回签名的条数；orderType 小于 0 时按主医嘱ID
        /// </summary>
        int SignDocOrders(string orderMainIds, int orderType, decimal patInHosId, string docId, string deptId);

        /// <summary>
        /// 删除医嘱；isInvalid 为 true 时只置为作废
        /// </summary>
        int DeleteDocOrders(string orderMainIds, decimal patInHosId, bool isInvalid);

        /// <summary>
        /// 申请停止医嘱（STOP_TYPE 1）；cancel 为 true 时取消停止申请
        /// </summary>
        int StopDocOrders(string orderMainIds, decimal patInHosId, DateTime stopTime, string docId, string deptId, bool cancel);

        /// <summary>
        /// 一组医嘱连同其字典、药品、用法、频次、皮试、扩展信息（复制、粘贴用）
        /// </summary>
        DataTable SelectSingleOrder(string orderMainId, decimal patInHosId);

        /// <summary>
        /// 患者（婴儿）当日某医嘱项目的条数
        /// </summary>
        int SelectTodayOrderCount(decimal patInHosId, decimal orderId, decimal babyId, DateTime today);

        /// <summary>
        /// 有效的特殊医嘱（ORDER_SPECIAL 在串中）数；babyId 为 null 不限，不大于 0 只数母亲本人的，否则只数该婴儿的
        /// </summary>
        int SelectSpecialOrderCount(decimal patInHosId, string orderSpecials, decimal? babyId);

        /// <summary>
        /// 删去医嘱（DOC_ORDER_ID 逗号分隔）及其扩展信息，返回删去的条数
        /// </summary>
        int DeleteDocOrdersByIds(string docOrderIds);
    }
}
