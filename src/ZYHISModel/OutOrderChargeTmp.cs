/*
 * Holds one pending outpatient fee line from the time it is ordered until it is charged. It keeps
 * the patient, card, registration and order links, the priced item with quantity and unit price,
 * and the amount with its preferential, insurance and receivable parts. It also has dosing
 * details, charge class and self-pay ratio, and the invoice and trade links. A new instance can
 * recompute preferential amounts and has no invoice or trade assigned.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊临时收费（表 OUT_ORDER_CHARGE_TMP）：开出、未收费的费用明细，收费后转为发票明细
    /// </summary>
    public class OutOrderChargeTmp
    {
        /// <summary>
        /// Property initializers run before this body, which leaves InvoiceId and TradeId at -1.
        /// The body then turns IsCanReGetPrefer on, because a bool would otherwise start as false.
        /// </summary>
        public OutOrderChargeTmp()
        {
            IsCanReGetPrefer = true;
        }

        public decimal AutoId { get; set; }

        /// <summary>
        /// 门诊患者ID
        /// </summary>
        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        /// <summary>
        /// RegisterId, like the other ids without an initializer, reads 0 when unset, unlike
        /// InvoiceId and TradeId, which start at -1.
        /// </summary>
        public decimal RegisterId { get; set; }

        public decimal OrderMainId { get; set; }

        /// <summary>
        /// 是否已执行
        /// </summary>
        public bool IsExec { get; set; }

        public decimal OrderId { get; set; }

        public decimal OrderNo { get; set; }

        public string DocSysId { get; set; }

        public string BillDeptId { get; set; }

        public string ExeDeptId { get; set; }

        public decimal Quantity { get; set; }

        /// <summary>
        /// Unit is the charged unit for Quantity; it is a different field from DoseUnit, which goes
        /// with Dose.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 单价（优惠前）
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 计价项目ID
        /// </summary>
        public decimal ChargeId { get; set; }

        /// <summary>
        /// 金额（优惠前）
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 总优惠金额
        /// </summary>
        public decimal PreferentialAmount { get; set; }

        /// <summary>
        /// The three preferential parts are stored next to PreferentialAmount with no link in this
        /// class. GetAmount is never computed here either: for Amount 100 and PreferentialAmount
        /// 20, the stated rule gives 80, which the code that fills the object must set itself.
        /// </summary>
        public decimal PreferAmount1 { get; set; }

        public decimal PreferAmount2 { get; set; }

        public decimal PreferAmount3 { get; set; }

        /// <summary>
        /// 是否可按 HIS 优惠规则重算优惠（默认可以）
        /// </summary>
        public bool IsCanReGetPrefer { get; set; }

        /// <summary>
        /// 医保金额
        /// </summary>
        public decimal MedInsuranceAmount { get; set; }

        /// <summary>
        /// 应收金额 = 金额 - 优惠
        /// </summary>
        public decimal GetAmount { get; set; }

        public string Spec { get; set; }

        public decimal Dose { get; set; }

        public string DoseUnit { get; set; }

        public int UsageId { get; set; }

        public int FrequencyId { get; set; }

        /// <summary>
        /// 计价类型：100 以内为药品
        /// </summary>
        public int ChargeType { get; set; }

        public bool IsInvalid { get; set; }

        /// <summary>
        /// 收款前分票（按医生）的票号，未分为 -1
        /// </summary>
        public decimal InvoiceId { get; set; } = -1;

        /// <summary>
        /// 已开成的订单，没有为 -1
        /// </summary>
        public decimal TradeId { get; set; } = -1;

        /// <summary>
        /// Non-nullable, so it reads DateTime.MinValue until it is set.
        /// </summary>
        public DateTime CreateTime { get; set; }

        public string HospitalId { get; set; }

        public bool IsGroup { get; set; }

        public decimal GroupAmount { get; set; }

        /// <summary>
        /// 是否扣库存
        /// </summary>
        public bool IsStore { get; set; }

        public bool IsDoc { get; set; }

        public string OperatorId { get; set; }

        /// <summary>
        /// 体检：组合项目编码
        /// </summary>
        public string Col1 { get; set; }

        public string Col2 { get; set; }

        /// <summary>
        /// 收费类型（11 体检）
        /// </summary>
        public decimal Id1 { get; set; }

        /// <summary>
        /// 是否挂号带出项目
        /// </summary>
        public decimal Id2 { get; set; }

        public string PresCode { get; set; }

        /// <summary>
        /// 计费费别
        /// </summary>
        public int ChargeClassId { get; set; }

        public string HisUseId { get; set; }

        /// <summary>
        /// 自付比例（100 全自付）
        /// </summary>
        public decimal SelfBurdenRatio { get; set; }

        public bool IsSuper { get; set; }

        public decimal ParentChargePriceId { get; set; }

        public bool IsRegisterCharge { get; set; }

        /// <summary>
        /// 病人费别
        /// </summary>
        public int PatTypeId { get; set; }

        public bool IsVerify { get; set; }

        /// <summary>
        /// 医嘱来源，-1 非医嘱（如挂号费）
        /// </summary>
        public int OrderSource { get; set; }
    }
}
