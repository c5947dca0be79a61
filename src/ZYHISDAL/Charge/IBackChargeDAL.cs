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
    }
}
