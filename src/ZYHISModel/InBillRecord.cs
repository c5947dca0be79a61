/*
 * A settable billing row with no methods. Amount, PreferAmount and the nullable GetAmount are
 * stored side by side, with no computation linking them. InBillRecordExtendModel is created with
 * each instance, so it is non-null until it is replaced, and its FlagExec starts at 1.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院费用记录（表 IN_BILL_RECORD）
    /// </summary>
    public class InBillRecord
    {
        public decimal InBillId { get; set; }

        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        public decimal InOrderId { get; set; }

        public decimal ChargePriceId { get; set; }

        public decimal Quantity { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Stored rather than computed; nothing here keeps Amount equal to Quantity times Price.
        /// </summary>
        public decimal Amount { get; set; }

        public string ExecDeptId { get; set; }

        public string ExecNurseId { get; set; }

        public decimal RefundId { get; set; }

        public DateTime CreateTime { get; set; }

        public string HospitalId { get; set; }
    

        /// <summary>
        /// 计价项目名称
        /// </summary>
        public string ChargePriceName { get; set; }

        /// <summary>
        /// 实收金额，空时为金额减优惠
        /// </summary>
        public decimal? GetAmount { get; set; }

        /// <summary>
        /// With Amount 100, PreferAmount 15 and GetAmount left null, the rule on GetAmount gives
        /// 85; this class does not do that subtraction itself.
        /// </summary>
        public decimal PreferAmount { get; set; }

        public decimal InBillMainId { get; set; }

        public int InBillType { get; set; }

        public bool IsFix { get; set; }

        public decimal OrderMainId { get; set; }

        public int GroupType { get; set; }

        public decimal BillGroupId { get; set; }

        public decimal BabyId { get; set; }

        public string InvoiceItemId { get; set; }

        public string MedicareItemId { get; set; }

        public string AccountItemId { get; set; }

        public string MedRecItemId { get; set; }

        public string BillItemId { get; set; }

        public string FinanceItemId { get; set; }

        public int ChargeUnit { get; set; }

        public string UnitName { get; set; }

        public string Spec { get; set; }

        public string PatInDept { get; set; }

        public string PatWardId { get; set; }

        public string OrderDeptId { get; set; }

        public string BillDeptId { get; set; }

        public string DeptAccountSec { get; set; }

        public string NursingDeptSec { get; set; }

        public string OrderDocId { get; set; }

        public string BillNurseId { get; set; }

        public string ExecDocId { get; set; }

        public DateTime TallyTime { get; set; }

        /// <summary>
        /// Declared decimal, unlike TallyTime and CreateTime, so it cannot hold a DateTime value.
        /// </summary>
        public decimal SettleTime { get; set; }

        /// <summary>
        /// Decimal, the same type as DispenseDetail.DispenseDetailId, and DispenseDetail in turn
        /// carries an InBillId; nothing here checks that the two refer to each other.
        /// </summary>
        public decimal DispenseDetailId { get; set; }

        /// <summary>
        /// 费用来源：7 不经医嘱的收费
        /// </summary>
        public int BillSource { get; set; }

        public string DocId1 { get; set; }

        public string DocId2 { get; set; }

        public string DocId3 { get; set; }

        public string DocId4 { get; set; }

        public bool IsSub { get; set; }

        public bool IsSuper { get; set; }

        public decimal ParentChargeId { get; set; }

        public decimal SelfBurdenRatio { get; set; }

        /// <summary>
        /// 扩展信息（执行标志存于 IN_BILL_RECORD.FLAG_EXEC）
        /// </summary>
        public InBillRecordExtend InBillRecordExtendModel { get; set; } = new InBillRecordExtend();
    }
}
