using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;
using ZYHISModel.Order;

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

        /// <summary>
        /// 患者某处方（可为逗号分隔的几张）中有效的主医嘱ID
        /// </summary>
        IList<decimal> SelectMainOrderIdListByPresCode(decimal patId, string presCode);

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

        /// <summary>
        /// 患者某卡下主医嘱的最大序号，没有时为 0
        /// </summary>
        decimal SelectMaxMainOrderNo(decimal patId, decimal cardId);

        bool InsertMainOrder(MainOrders mainOrders);

        bool InsertMainOrdersVsTooth(MainOrdersVsTooth tooth);

        /// <summary>
        /// 牙位图（DENTAL_POSITION），没有时为 ""
        /// </summary>
        string SelectDentalPositionImg(string toothId);

        bool InsertOutPrescriptionInfo(OutPrescriptionInfo info);

        /// <summary>
        /// 改处方状态，没有这张处方时为 false
        /// </summary>
        bool UpdatePrescriptionStatus(string presCode, int prescriptionStatus);

        bool InvalidPrescription(string presCode);

        /// <summary>
        /// 作废主医嘱并记停止人
        /// </summary>
        bool InvalidMainOrders(string mainOrderIds, string stopDocId, string stopDeptId, DateTime stopTime);

        /// <summary>
        /// 删去主医嘱及其牙位
        /// </summary>
        bool DeleteMainOrders(string mainOrderIds);

        /// <summary>
        /// 患者的门诊医生站处方医嘱：presCodes 为逗号隔开的处方号
        /// </summary>
        IList<MainOrders> SelectMZYSZCFOrderByPresCode(string presCodes, decimal patId);

        /// <summary>
        /// 主医嘱（ID 逗号分隔）中有效且处方未签名（PRESCRIPTION_STATUS -1）的条数
        /// </summary>
        int SelectUnsignedCount(string mainOrderIds);

        /// <summary>
        /// 写入门诊医嘱执行记录（表 ORDER_EXEC_RECORD）
        /// </summary>
        bool InsertOrderExecRecord(OrderExecRecord record);

        /// <summary>
        /// 主医嘱（ID 逗号分隔）中的药品连同处方的诊断：处方号、金额、收费类型、毒性标志、诊断类型与诊断；ID 串不对时为 null
        /// </summary>
        List<OrderDrugInfo> SelectDrugInfoByOrder(string mainOrderIds);

        /// <summary>
        /// 患者的有效处方，新开的在前
        /// </summary>
        List<OutPrescriptionInfo> SelectOutPrescriptionInfoByPatId(decimal patId);

        /// <summary>
        /// 患者各处方的主医嘱：MAIN_ORDER_ID、PRES_CODE、ORDER_STATUS、AMOUNT、MEMO
        /// </summary>
        DataSet SelectOrderInfoByOutPatId(decimal patId);
    

        /// <summary>
        /// 患者一张处方的有效主医嘱连同处方信息（代办人、体重、中药剂数与煎法、外敷方式）与牙位，列名为复制处方所用
        /// </summary>
        DataSet SelectMainOrdersForCopy(decimal patId, string presCode);

        /// <summary>
        /// 处方中不在医保网内（药品非联网项目）的药品：ORDER_NAME
        /// </summary>
        DataSet SelectOutNetworkDrugs(string presCode);
    }
}
