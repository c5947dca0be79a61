/*
 * Holds one outpatient main order as a doctor writes it: patient, card and registration links, the
 * ordered item and its kind, dosage, usage and frequency, quantities and prices, billing and
 * executing departments, sign, stop and invalid markers, and herbal and tooth details. It has no
 * behaviour; callers fill it and expand it into per-item detail rows. The ZYHISModel.Order import
 * supplies the MainOrdersVsTooth type used for the tooth selection. Non-nullable DateTime and
 * numeric properties read as DateTime.MinValue or 0 when a step such as signing or stopping has
 * not been recorded, unless the caller sets them.
 */
using System;
using ZYHISModel.Order;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊主医嘱（表 MAIN_ORDERS）：医生开立的一条医嘱，按计价项目展开为门诊医嘱明细（OUT_ORDERS）
    /// </summary>
    public class MainOrders
    {
        /// <summary>
        /// MainOrderId identifies this row, unlike OrderMainId, which orders of one group share,
        /// and MainOrderNo, which counts within a card; keep the three apart when joining.
        /// </summary>
        public decimal MainOrderId { get; set; }

        /// <summary>
        /// 患者某卡下主医嘱的序号
        /// </summary>
        public decimal MainOrderNo { get; set; }

        /// <summary>
        /// 医嘱组号（同组医嘱相同）
        /// </summary>
        public decimal OrderMainId { get; set; }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public decimal RegisterId { get; set; }

        public decimal DocRegisterId { get; set; }

        public string DocSysId { get; set; }

        public string PresCode { get; set; }

        /// <summary>
        /// 医嘱项目ID（诊疗为 DICT_ORDERS，药品为药品价格ID）
        /// </summary>
        public decimal OrderId { get; set; }

        /// <summary>
        /// OrderName is stored text and is not looked up from OrderId here.
        /// </summary>
        public string OrderName { get; set; }

        /// <summary>
        /// 1 药品 2 诊疗
        /// </summary>
        public int OrderProp { get; set; }

        /// <summary>
        /// 医嘱状态：0 开立，其他为调用方给的状态
        /// </summary>
        public int OrderStatus { get; set; }

        public int OrderSource { get; set; }

        public int DaysCount { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// Amount is held as its own value and is not computed from Price and Quantity in this
        /// class, so keep all three consistent when editing any of them.
        /// </summary>
        public decimal Amount { get; set; }

        public string Unit { get; set; }

        public string Spec { get; set; }

        public int ChargeType { get; set; }

        public int ChargeClassId { get; set; }

        public decimal SelfBurdenRatio { get; set; }

        public int SkinTest { get; set; }

        public int SkinTestTypeId { get; set; }

        public decimal Speed { get; set; }

        public string SpeedText { get; set; }

        public decimal Dose { get; set; }

        public string DoseUnit { get; set; }

        public int UsageId { get; set; }

        public int FrequencyId { get; set; }

        public int UsagesForHerbalId { get; set; }

        public int RecipeId { get; set; }

        public decimal DrugProduceId { get; set; }

        public int DrugSelectType { get; set; }

        public int SetCount { get; set; }

        public string BillDeptId { get; set; }

        public string ExeDeptId { get; set; }

        public string ExeSysId { get; set; }

        public DateTime ExeTime { get; set; }

        public string HospitalId { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// CreateTime is separate from CreateSysTime, which holds the time the caller recorded, and
        /// the two may differ.
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 调用方记录的开立时间
        /// </summary>
        public DateTime CreateSysTime { get; set; }

        public string SignDeptId { get; set; }

        public string SignSysId { get; set; }

        public DateTime SignTime { get; set; }

        public DateTime StopTime { get; set; }

        public string StopDocId { get; set; }

        public string StopDeptId { get; set; }

        /// <summary>
        /// IsInvalid is a flag held apart from OrderStatus, so a row may carry any status and still
        /// be marked invalid.
        /// </summary>
        public bool IsInvalid { get; set; }

        public bool IsEmergency { get; set; }

        public bool IsSeriousIllness { get; set; }

        public bool IsRescueOrder { get; set; }

        /// <summary>
        /// 检查部位
        /// </summary>
        public string BodypartName { get; set; }

        public string OrderShow { get; set; }

        /// <summary>
        /// 检验检查申请单
        /// </summary>
        public decimal RequestFormId { get; set; }

        /// <summary>
        /// RequestType is an int code stored beside RequestFormId, and no enum is applied to it
        /// here.
        /// </summary>
        public int RequestType { get; set; }

        /// <summary>
        /// 外部系统医嘱的检查类型、检查ID
        /// </summary>
        public int Id1 { get; set; }

        public string Col1 { get; set; }

        /// <summary>
        /// 所选牙位（ToothId 为空时没有）
        /// </summary>
        public MainOrdersVsTooth MainOrdersVsToothList { get; set; }
    

        /// <summary>
        /// SpeedMax sits apart from Speed and SpeedText, and nothing here checks that Speed stays
        /// within it.
        /// </summary>
        public decimal SpeedMax { get; set; }

        /// <summary>
        /// 药品批次（-1 不指定）
        /// </summary>
        public decimal BatchId { get; set; }

        /// <summary>
        /// 医保（联网）范围标志
        /// </summary>
        public int NetworkRangeSign { get; set; }

        /// <summary>
        /// 所用模板ID
        /// </summary>
        public decimal TemplateId { get; set; }

        /// <summary>
        /// 开立的模块（4 门诊医生站复制）
        /// </summary>
        public string ModuleId { get; set; }

        /// <summary>
        /// 当日用药次数
        /// </summary>
        public decimal SameDayMedicationNum { get; set; }

        /// <summary>
        /// 自费（FLAG_ZI_FEI）
        /// </summary>
        public bool IsZiFei { get; set; }

        /// <summary>
        /// 药品平台ID
        /// </summary>
        public string YPID { get; set; }

        /// <summary>
        /// 外购（FLAG_OUT）
        /// </summary>
        public bool IsOut { get; set; }

        /// <summary>
        /// 中药脚注用法
        /// </summary>
        public string HerbalMemoUsageId { get; set; }

        /// <summary>
        /// 中药加水量
        /// </summary>
        public decimal DecoctWithWater { get; set; }

        /// <summary>
        /// 中药每日剂数
        /// </summary>
        public int SetCountPerDay { get; set; }

        /// <summary>
        /// 用法名称（查询时带出）
        /// </summary>
        public string UsageName { get; set; }

        /// <summary>
        /// 频次名称（查询时带出）
        /// </summary>
        public string FrequencyName { get; set; }
    }
}
