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

        /// <summary>
        /// 患者（入院ID逗号分隔）已签名（状态 1）、未作废、护士尚未抄转的医生医嘱
        /// </summary>
        DataSet SelectNotCopyDocOrder(string patInHosIds);

        /// <summary>
        /// 病区中有未抄转医嘱的在院患者：PAT_IN_HOS_ID、PAT_IN_HOS_CODE、BED_NO、IN_PAT_NAME、SEX_NAME、PAT_AGE、MAIN_DIAG_NAME、PAT_IN_TIME
        /// </summary>
        DataSet SelectInPatForCopyDocOrder(string wardId);

        /// <summary>
        /// 要抄转的医生医嘱（组号逗号分隔，另加衍生于 relationOrderMainIds 中各组的医嘱），列名为抄转所用
        /// </summary>
        DataTable SelectDocOrderForCopy(string orderMainIds, string relationOrderMainIds);

        /// <summary>
        /// 医生医嘱记为护士已抄转（抄转人、时间）
        /// </summary>
        bool UpdateDocOrderCopySign(decimal docOrderId, string nurseId, DateTime copyTime);

        /// <summary>
        /// 医生已申请停止（STOP_TYPE 1）而护士未抄停的医嘱（ID 逗号分隔）记为已抄停，其正式医嘱记上停止医生、时间与停止护士；返回抄停的条数
        /// </summary>
        int UpdateDocOrderCopyStop(string docOrderIds, string nurseId, string nurseDeptId, DateTime copyTime);

        /// <summary>
        /// 把未抄转、状态在 statusList 中的医嘱（组号逗号分隔）退回医生：状态改为 9（暂存），记退回方式与原因；返回退回的条数
        /// </summary>
        int UpdateDocOrderBack(string orderMainIds, string statusList, int backStatus, string memo);

        /// <summary>
        /// 患者某状态的医生医嘱（作废标志 flagInvalid；orderType 1 长期 2 临时，其他为不限）
        /// </summary>
        DataSet SelectDocOrderByStatus(int orderStatus, decimal patInHosId, string flagInvalid, int orderType);

        /// <summary>
        /// 医嘱单确认：患者一组医嘱记上确认人与时间，返回改到的条数
        /// </summary>
        int UpdateOrderBillSign(decimal patInHosId, string orderMainId, string signId, DateTime signTime);

        /// <summary>
        /// 各组（组号逗号分隔）的医生医嘱；orderStatus 小于 0 时不限状态
        /// </summary>
        IList<DocOrder> SelectDocOrdersByOrderMainIds(string orderMainIds, int orderStatus);

        /// <summary>
        /// 护士执行核对：一组医嘱的扩展记上核对人与时间，返回改到的条数
        /// </summary>
        int UpdateDocOrderExeCheck(string orderMainId, string operatorId, DateTime checkTime);
    }
}
