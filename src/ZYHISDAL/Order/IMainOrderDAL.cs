using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 门诊主医嘱与处方（表 MAIN_ORDERS、OUT_PRESCRIPTION_INFO、OUT_PRES_CODE）
    /// </summary>
    public interface IMainOrderDAL
    {
        /// <summary>
        /// 主医嘱，没有时为 null
        /// </summary>
        MainOrders SelectMainOrder(decimal mainOrderId);

        /// <summary>
        /// 指定ID的主医嘱；prescriptionStatus 小于 0 时不限签名状态
        /// </summary>
        IList<MainOrders> SelectMainOrders(string mainOrderIds, int prescriptionStatus);

        /// <summary>
        /// 患者某处方中某签名状态（-1 未签名）的主医嘱ID
        /// </summary>
        IList<decimal> SelectMainOrderIdListForPrescriptionStatus(decimal patId, string presCode, int prescriptionStatus);

        DataSet SelectMainOrdersDsByMainOrderid(decimal patId, string mainOrderIds);

        /// <summary>
        /// 按发票明细更新检验检查跟踪状态：1 成功，2 没有医嘱
        /// </summary>
        int UpdateOrderStatusExtendByInvoiceDetailId(string invoiceDetailIds, int trackType, string operatorId, string deptId);

        /// <summary>
        /// 患者当日某医嘱项目的条数
        /// </summary>
        int SelectTodayOrderCount(decimal patId, decimal orderId, DateTime today);

        int UpdateRequestForm(decimal mainOrderId, decimal requestFormId, int requestType);

        /// <summary>
        /// 处方中某类（0 检验 1 检查 2 其他 3 心电）尚无申请单的未签名主医嘱
        /// </summary>
        DataTable SelectMainOrdersNoRequestForm(decimal patId, string presCode, string mainOrderIds, int requestKind);

        bool UpdateDiagnoseNames(string mainOrderIds, string diagnoseNames);

        /// <summary>
        /// 签名处方中未签名的主医嘱，返回签名的主医嘱ID
        /// </summary>
        IList<decimal> SignPrescription(decimal patId, string presCode, string docId, DateTime signTime);

        bool UpdatePrescriptionDiagnosis(string quotedPresCodes, OutPrescriptionInfo info);

        /// <summary>
        /// 患者当前的处方号
        /// </summary>
        bool SavePatPresCode(decimal outPatId, string presCode, DateTime createTime);
    }
}
