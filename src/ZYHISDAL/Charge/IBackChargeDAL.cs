using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 住院退药记录（IN_REFUND_RECORD）
    /// </summary>
    public interface IBackChargeDAL
    {
        /// <summary>
        /// 写退药记录；RefundId 不大于 0 时由库生成并写回 record
        /// </summary>
        bool InsertInRefundRecord(InRefundRecord record);

        /// <summary>
        /// 没有时为 null
        /// </summary>
        InRefundRecord SelectInRefundRecordById(decimal refundId);

        /// <summary>
        /// 改退药状态，记药师确认人与时间
        /// </summary>
        bool UpdateInRefundRecordStatus(decimal refundId, int refundStatus, string affirmId, DateTime affirmTime);

        /// <summary>
        /// 患者指定医嘱（inOrderIds 逗号相隔）已申请未退的退药记录：REFUND_ID、EXEC_DEPT_ID、IN_ORDER_ID（按发药明细）
        /// </summary>
        DataSet SelectInRefundReqByInOrder(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 科室的退费方式（DEPARTMENT.BACK_CHARGE_TYPE，没有设为 0）
        /// </summary>
        int SelectBackChargeType(string deptId);

        /// <summary>
        /// 医嘱待确认（状态 3、6）退费申请所退的费用：IN_BILL_ID（不重复）
        /// </summary>
        System.Data.DataSet SelectRefundRecordByInOrderId(decimal inOrderId);

        /// <summary>
        /// 费用的待确认（状态 3、6）退费申请：REFUND_ID
        /// </summary>
        System.Data.DataSet SelectRefundRecordByInBillId(decimal inBillId);

        /// <summary>
        /// 退费申请记上所退发药明细，isExecAffirm 时同时记执行科室确认人与时间
        /// </summary>
        bool UpdateInRefundRecordDispense(decimal refundId, decimal dispenseDetailId, bool isExecAffirm, string affirmId, DateTime affirmTime);

        /// <summary>
        /// 同 SelectInRefundRecordById
        /// </summary>
        InRefundRecord SelectInRefundRecord(decimal refundId);

        /// <summary>
        /// 患者（byInPatId 时按 IN_PAT_ID，否则按 PAT_IN_HOS_ID）可退的费用：原费用数量减去已有退费记录的数量为 MAX_COUNT，只列大于 0 的。
        /// isDrug 时为药品医嘱的费用，否则为非药品医嘱及无医嘱的费用；deptId 为医嘱的开单科室、护理科室或费用的执行科室；
        /// inputCode 为名称前缀（空为不限）；单价为 0 的只在 withZeroPrice 时列出。
        /// 列：IN_BILL_ID、IN_ORDER_ID、CHARGE_PRICE_ID、CHARGE_PRICE_NAME、PRICE、QUANTITY、INVOICE_ITEM_ID、EXEC_DEPT_ID、MAX_COUNT
        /// </summary>
        DataSet SelectInBillRecordsCanRefund(bool byInPatId, decimal patId, bool isDrug, string deptId, string inputCode, bool withZeroPrice);

        /// <summary>
        /// 删去状态在 statusList（逗号相隔）中的退费申请（ID 逗号分隔），返回删去的条数
        /// </summary>
        int DeleteInRefundRecords(string refundIds, string statusList);
    }
}
