/*
 * Holds one order row as settable properties plus two objects made for each instance. The
 * constructor creates InOrderExtendModel, and BillChildChargeIdList starts as an empty list, so
 * both can be used at once without a null check. Most other fields start at zero, null, false or
 * DateTime.MinValue. The nested OrderPropType enum names the value 2 as Charge, for comparison
 * with the int OrderProp after a cast. IsChangeItem is a string rather than a bool, despite its
 * name.
 */
using System;
using System.Collections.Generic;

namespace ZYHISModel
{
    /// <summary>
    /// 正式医嘱（护士转抄、计费执行的住院医嘱，表 IN_ORDER；扩展信息在 InOrderExtendModel）
    /// </summary>
    public class InOrder
    {
        public InOrder()
        {
            // Runs before any property is set, so a new instance never starts with a null
            // extension object.
            InOrderExtendModel = new InOrderExtend();
        }

        public decimal InOrderId { get; set; }

        public decimal PatInHosId { get; set; }

        public string HospitalId { get; set; }

        public decimal InPatId { get; set; }

        public decimal OrderMainId { get; set; }

        public bool IsDerive { get; set; }

        public string OrderCode { get; set; }

        public decimal DocOrderId { get; set; }

        public int OrderNo { get; set; }

        public decimal ChargePrice { get; set; }

        public decimal DrugProduceId { get; set; }

        public string Spec { get; set; }

        public int OrderClass { get; set; }

        public string OrderClassName { get; set; }

        public int OrderSpecial { get; set; }

        public int OrderType { get; set; }

        /// <summary>
        /// An int, so compare it with (int)OrderPropType.Charge. DocOrder.OrderProp is decimal, so
        /// copying it in here needs an explicit cast.
        /// </summary>
        public int OrderProp { get; set; }

        public int OrderSource { get; set; }

        public string OrderName { get; set; }

        public string OrderText { get; set; }

        public decimal Price { get; set; }

        public decimal Dosage { get; set; }

        public string DosageUnit { get; set; }

        public int UsageId { get; set; }

        public int FrequencyId { get; set; }

        public decimal GetQuantity { get; set; }

        public string GetUnit { get; set; }

        public DateTime InsertTime { get; set; }

        public DateTime InsertTimeSys { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public decimal Duration { get; set; }

        public int DurationIntervalTimespanId { get; set; }

        public string OrderDeptId { get; set; }

        public string OrderDocId { get; set; }

        public int OrderStatus { get; set; }

        public string StopDeptId { get; set; }

        public string StopDocId { get; set; }

        public DateTime StopTime { get; set; }

        public DateTime StopTimeSys { get; set; }

        public DateTime NurseStopTime { get; set; }

        public DateTime NurseStopTimeSys { get; set; }

        public int BillingType { get; set; }

        public string NurseDeptId { get; set; }

        public string NurseId { get; set; }

        public string StopNurseDeptId { get; set; }

        public string StopNurseId { get; set; }

        public decimal BabyId { get; set; }

        /// <summary>
        /// Like LastBillTime, NextExecTime and the other DateTime fields, this stays
        /// DateTime.MinValue on a new instance because the constructor does not set it.
        /// </summary>
        public DateTime LastExecTime { get; set; }

        public DateTime LastBillTime { get; set; }

        public string WardId { get; set; }

        public string SignNurseId { get; set; }

        public string ExecNurseId { get; set; }

        public int SpecialStatus { get; set; }

        public string Memo { get; set; }

        public decimal Speed { get; set; }

        public string SpeedText { get; set; }

        public decimal RelationOrderMainId { get; set; }

        public int ExecTimes { get; set; }

        public int DispenseStatus { get; set; }

        public int SpecialType { get; set; }

        public bool IsTakemed { get; set; }

        public bool IsContinued { get; set; }

        public bool IsNoncom { get; set; }

        public bool IsStatus1 { get; set; }

        public bool IsStatus2 { get; set; }

        public bool IsStatus3 { get; set; }

        public bool IsStatus4 { get; set; }

        public bool IsStatus5 { get; set; }

        public int Pairs { get; set; }

        public string ExeDeptId { get; set; }

        /// <summary>
        /// Declared int, while DispenseMain.DispenseId is decimal, so assigning that id here needs
        /// an explicit cast; the cast throws OverflowException for values outside the int range.
        /// </summary>
        public int DispenseId { get; set; }

        public int DrugSelectType { get; set; }

        public int DispenseTimes { get; set; }

        public int UsagesForHerbalId { get; set; }

        public int SkinTest { get; set; }

        public int SkinTestTypeId { get; set; }

        public bool IsSub { get; set; }

        public bool IsSuper { get; set; }

        public decimal ParentChargeId { get; set; }

        public decimal SelfBurdenRatio { get; set; }

        public int ChargeClassId { get; set; }

        public decimal SurgeryInformId { get; set; }

        public string ExeDocId { get; set; }

        /// <summary>
        /// The public setter allows the object to be replaced or set to null, which would undo the
        /// constructor's non-null start for later readers.
        /// </summary>
        public InOrderExtend InOrderExtendModel { get; set; }

        /// <summary>
        /// 计费时本医嘱计入的组合收费子项目（医技执行检查重复子项用）
        /// </summary>
        public IList<decimal> BillChildChargeIdList { get; set; } = new List<decimal>();

        /// <summary>
        /// "1" 子项目已全部由别的医嘱计过
        /// </summary>
        public string IsChangeItem { get; set; }
    

        /// <summary>
        /// 衍生类型
        /// </summary>
        public int DeriveType { get; set; }

        public DateTime NextExecTime { get; set; }

        /// <summary>
        /// Held apart from Speed; nothing here keeps Speed at or below this value.
        /// </summary>
        public decimal SpeedMax { get; set; }

        /// <summary>
        /// 主医嘱性质
        /// </summary>
        public int MainOrderProp { get; set; }

        /// <summary>
        /// 医嘱的单据类型（药品为 -1）
        /// </summary>
        public int OrderOrderType { get; set; }

        /// <summary>
        /// 复制时的领量（不存）
        /// </summary>
        public decimal GetCopyQuantity { get; set; }

        /// <summary>
        /// 医嘱性质（ORDER_PROP）
        /// </summary>
        public enum OrderPropType
        {
            /// <summary>
            /// 计价（非药品）医嘱
            /// </summary>
            Charge = 2
        }
    }
}
