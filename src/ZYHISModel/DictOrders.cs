/*
 * A flat, settable record for one order-dictionary row, with no constructor or behaviour. Integer
 * codes and booleans start at 0 and false, and the two DateTime fields start at DateTime.MinValue,
 * so a fresh instance has no flag raised and no time set.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 医嘱字典（表 DICT_ORDERS）
    /// </summary>
    public class DictOrders
    {
        public decimal OrderId { get; set; }

        public string OrderCode { get; set; }

        public string OrdersName { get; set; }

        public int OrderType { get; set; }

        public int OrderClass { get; set; }

        public decimal ScientOrderId { get; set; }

        public string InputCode { get; set; }

        public string OtherCode { get; set; }

        public string FullCode { get; set; }

        /// <summary>
        /// Held as decimal, so price arithmetic avoids binary floating-point rounding.
        /// </summary>
        public decimal Price { get; set; }

        public string Spec { get; set; }

        public string ExeDeptId { get; set; }

        public int OrderUnitId { get; set; }

        public string OrderUnitName { get; set; }

        public string BarcodeEx { get; set; }

        public string Memo { get; set; }

        public string HospitalId { get; set; }

        public int EditType { get; set; }

        public int LimitSexId { get; set; }

        public bool IsAlias { get; set; }

        public bool IsInvalid { get; set; }

        public bool IsOut { get; set; }

        public bool IsClinic { get; set; }

        public bool IsContinue { get; set; }

        public bool IsSt { get; set; }

        public bool IsModify { get; set; }

        public bool IsLab { get; set; }

        public bool IsHasItems { get; set; }

        public bool IsDecimal { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue rather than null; code that looks
        /// for a missing time must compare against that value.
        /// </summary>
        public DateTime CreateTime { get; set; }

        public DateTime EditTime { get; set; }
    }
}
