/*
 * Represents one chargeable price item: codes, name, type, measure unit, unit price, executing
 * department and spec. String ids link it to the invoice, accounting, medical-record, bill and
 * finance classification items. A set of bool flags and a hospital, sex limit, order and validity
 * times complete it. The five matching name properties do not come from this table's columns, and
 * MedicareItemId links a medical-insurance item.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 计价项目（表 CHARGE_PRICE）
    /// </summary>
    public class ChargePrice
    {
        public decimal ChargeId { get; set; }

        public string ChargeCode { get; set; }

        public string ChargeName { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public string OtherCode { get; set; }

        public int ChargeType { get; set; }

        public int MeasureUnitId { get; set; }

        public string MeasureUnitName { get; set; }

        /// <summary>
        /// These ids match the *ItemId keys of ChargeInvoice, ChargeAccounts, ChargeMedRec,
        /// ChargeBill and ChargeFlnance.
        /// </summary>
        public string InvoiceItemId { get; set; }

        public string AccountItemId { get; set; }

        public string MedRecItemId { get; set; }

        public string BillItemId { get; set; }

        public string FinanceItemId { get; set; }

        public decimal Price { get; set; }

        public string Memo { get; set; }

        public string ExeDeptId { get; set; }

        public string Spec { get; set; }

        /// <summary>
        /// FlagDrug together with DrugId ties the price item to a drug dictionary entry.
        /// </summary>
        public bool FlagDrug { get; set; }

        public decimal DrugId { get; set; }

        public bool IsClinic { get; set; }

        public bool IsLab { get; set; }

        public bool IsModify { get; set; }

        public bool IsNurse { get; set; }

        public bool IsOut { get; set; }

        public bool IsSub { get; set; }

        public bool IsSuper { get; set; }

        public bool IsSurgery { get; set; }

        public bool IsDecimal { get; set; }

        public bool IsInvalid { get; set; }

        public string HospitalId { get; set; }

        public int SpecialType { get; set; }

        public decimal SuperiorId { get; set; }

        public int LimitSexId { get; set; }

        public int OrderNo { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// StartTime and StopTime are non-nullable, so unset values read as DateTime.MinValue.
        /// </summary>
        public DateTime StartTime { get; set; }

        public DateTime StopTime { get; set; }

        /// <summary>
        /// 发票、核算、病案、收入、财务项目的名称（不存于 CHARGE_PRICE）
        /// </summary>
        public string InvoiceItemName { get; set; }

        public string AccountItemName { get; set; }

        public string MedRecItemName { get; set; }

        public string BillItemName { get; set; }

        public string FinanceItemName { get; set; }

        /// <summary>
        /// 医保项目
        /// </summary>
        public string MedicareItemId { get; set; }
    }
}
