/*
 * A flat, settable record for one physician order row, with no constructor or logic. Ids are
 * decimal or string, codes are int and flags are bool, and each starts at zero, null, false or
 * DateTime.MinValue, so every needed field must be filled before the instance means anything.
 * InOrder repeats many of these property names, including DocOrderId, but a few names that appear
 * in both types have different types. Copying between the two therefore needs care, field by
 * field.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 医生医嘱（住院医生站开立的医嘱，表 DOC_ORDER；布尔属性 IsXxx 存于 FLAG_XXX 列）
    /// </summary>
    public class DocOrder
    {
        public decimal DocOrderId { get; set; }

        public string HospitalId { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        public decimal OrderMainId { get; set; }

        public int OrderNo { get; set; }

        public decimal OrderId { get; set; }

        public decimal DrugId { get; set; }

        public int OrderClassId { get; set; }

        public string OrderClassName { get; set; }

        public int OrderSpecial { get; set; }

        public int OrderType { get; set; }

        /// <summary>
        /// Decimal here but int in InOrder.OrderProp, so copying from this field into InOrder needs
        /// an explicit cast. Comparing it with InOrder.OrderPropType.Charge (2) needs a cast as
        /// well.
        /// </summary>
        public decimal OrderProp { get; set; }

        public int OrderSource { get; set; }

        public string OrderName { get; set; }

        public string OrderText { get; set; }

        public string OrderShow { get; set; }

        public decimal Price { get; set; }

        public decimal DrugSpecId { get; set; }

        public string Spec { get; set; }

        public int DrugChargeType { get; set; }

        /// <summary>
        /// Decimal, so fractional quantities can be held; nothing here ties this field to Dosage or
        /// Price.
        /// </summary>
        public decimal Quantity { get; set; }

        public decimal Dosage { get; set; }

        public string DosageUnit { get; set; }

        public int UsageId { get; set; }

        public int FrequencyId { get; set; }

        /// <summary>
        /// Each time here has a separate ...Sys companion of the same type, and both start at
        /// DateTime.MinValue; nothing in this class keeps a pair in step.
        /// </summary>
        public DateTime InsertTime { get; set; }

        public DateTime InsertTimeSys { get; set; }

        public int DurationIntervalTimespanId { get; set; }

        public string OrderDeptId { get; set; }

        public string OrderDocId { get; set; }

        public string SignDeptId1 { get; set; }

        public string SignDocId1 { get; set; }

        public string SignDeptId2 { get; set; }

        public string SignDocId2 { get; set; }

        public int OrderStatus { get; set; }

        public string StopDeptId { get; set; }

        public string StopDocId { get; set; }

        public DateTime StopTime { get; set; }

        public DateTime StopTimeSys { get; set; }

        public decimal StopOrderRelationId { get; set; }

        public int StopType { get; set; }

        public decimal BabyId { get; set; }

        public bool IsPrint { get; set; }

        public int SpecialStatus { get; set; }

        public int SpecialType { get; set; }

        public string Memo { get; set; }

        public string Memo2 { get; set; }

        public decimal Speed { get; set; }

        public string SpeedText { get; set; }

        public decimal RelationOrderMainId { get; set; }

        /// <summary>
        /// Set independently of CopySignTime; nothing here stops the flag being true while the time
        /// is still DateTime.MinValue, or the other way round.
        /// </summary>
        public bool IsCopySign { get; set; }

        public bool IsCopyStop { get; set; }

        public bool IsTakemed { get; set; }

        public bool IsContinued { get; set; }

        public bool IsNoncom { get; set; }

        public bool IsAdd { get; set; }

        public bool IsStatus1 { get; set; }

        public bool IsStatus2 { get; set; }

        public bool IsStatus3 { get; set; }

        public bool IsStatus4 { get; set; }

        public bool IsStatus5 { get; set; }

        public bool IsInvalid { get; set; }

        public int Pairs { get; set; }

        public string ExeDeptId { get; set; }

        public int BackStatus { get; set; }

        public string NurseSignId { get; set; }

        public string NurseStopId { get; set; }

        /// <summary>
        /// A string, unlike the int status fields beside it, so it must be compared as text.
        /// </summary>
        public string StStatus { get; set; }

        public int SortNo { get; set; }

        public int RedLineId { get; set; }

        public int LineType { get; set; }

        /// <summary>
        /// Stays DateTime.MinValue until set, because the type is non-nullable.
        /// </summary>
        public DateTime CopySignTime { get; set; }

        public DateTime CopyStopTime { get; set; }

        public int PackageUnitId { get; set; }

        public string PackageUnitName { get; set; }

        /// <summary>
        /// Decimal, while Link2 is int, so a value cannot move between the two without a cast.
        /// </summary>
        public decimal Link1 { get; set; }

        public int Link2 { get; set; }

        public string OrderBillSignId { get; set; }

        public DateTime OrderBillSignTime { get; set; }

        public int UsagesForHerbalId { get; set; }

        public int ChargeClassId { get; set; }

        public decimal SelfBurdenRatio { get; set; }

        public int SkinTest { get; set; }

        public int SkinTestTypeId { get; set; }

        public int FirstExeTime { get; set; }
    }
}
