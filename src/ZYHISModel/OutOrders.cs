/*
 * Holds one outpatient order detail line. It links the patient, card, registration, doctor visit
 * and main order. It also carries the priced item with its name, kind, status, price, quantity and
 * amount, dosing, skin-test and herbal usage details, and who billed, executed, signed and stopped
 * it, with when. MainOrderId has no initializer, so it reads 0 until set, and the -1 marker for a
 * directly entered fee must be assigned explicitly.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊医嘱明细（表 OUT_ORDERS）：按计价项目（药品为药品价格）一行，签名或计价时转入临时收费
    /// </summary>
    public class OutOrders
    {
        public decimal OutOrderId { get; set; }

        /// <summary>
        /// 患者某卡下明细的序号
        /// </summary>
        public decimal OutOrderNo { get; set; }

        /// <summary>
        /// 所属主医嘱，-1 为直接开的费用
        /// </summary>
        public decimal MainOrderId { get; set; }

        /// <summary>
        /// OrderMainId is a separate property from MainOrderId above. The two names differ only in
        /// word order, so check which one a query or mapping actually uses.
        /// </summary>
        public decimal OrderMainId { get; set; }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public decimal RegisterId { get; set; }

        public decimal DocRegisterId { get; set; }

        public string PresCode { get; set; }

        /// <summary>
        /// 计价项目ID（药品为药品价格ID）
        /// </summary>
        public decimal OrderId { get; set; }

        public string OrderName { get; set; }

        /// <summary>
        /// 1 药品 2 诊疗
        /// </summary>
        public int OrderProp { get; set; }

        public int OrderStatus { get; set; }

        public int OrderSource { get; set; }

        public int DaysCount { get; set; }

        /// <summary>
        /// Price, Quantity and Amount are independent fields; nothing here multiplies Price by
        /// Quantity to produce Amount.
        /// </summary>
        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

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

        /// <summary>
        /// SetCount is an int here but a decimal on OutChargeMed. Copying it there widens without
        /// loss, while copying a decimal back needs an explicit cast that drops any fraction.
        /// </summary>
        public int SetCount { get; set; }

        public string BillDeptId { get; set; }

        public string InputDeptId { get; set; }

        public string ExeDeptId { get; set; }

        public string ExeSysId { get; set; }

        /// <summary>
        /// ExeTime, SignTime and StopTime are non-nullable, so an order that has not been executed,
        /// signed or stopped reads DateTime.MinValue.
        /// </summary>
        public DateTime ExeTime { get; set; }

        public string DocSysId { get; set; }

        public string SignDeptId { get; set; }

        public string SignSysId { get; set; }

        public DateTime SignTime { get; set; }

        public DateTime StopTime { get; set; }

        public string StopDocId { get; set; }

        public string StopDeptId { get; set; }

        public string Memo { get; set; }

        public string HospitalId { get; set; }

        public DateTime CreateTime { get; set; }

        public bool IsInvalid { get; set; }

        public bool IsSeriousIllness { get; set; }

        public bool IsVerifyBack { get; set; }

        /// <summary>
        /// 计价时用 HIS 的价格（不写表）
        /// </summary>
        public bool IsUseHisPrice { get; set; }

        /// <summary>
        /// 外部系统的关联键
        /// </summary>
        public decimal Id1 { get; set; }

        public decimal Id2 { get; set; }

        public string Col1 { get; set; }

        public string Col2 { get; set; }
    }
}
