/*
 * Holds one centrally pushed pricing item together with the flattened details of its invoice,
 * accounting, medical-record, income and finance items, each group spread over eight prefixed
 * properties, plus the invoice item's print settings. ToChargePrice builds the local ChargePrice
 * from it. The invalid and print flags are strings rather than booleans, while the order numbers
 * and types are ints, so callers compare text such as "1" for the marked case.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 医疗社区平台推送的中心计价项目及其发票、核算、病案、收入、财务项目
    /// </summary>
    public class ChargePriceMcu
    {
        public decimal ChargeId { get; set; }

        public string ChargeCode { get; set; }

        public string ChargeName { get; set; }

        public string InputCode { get; set; }

        public string FullCode { get; set; }

        public int ChargeType { get; set; }

        /// <summary>
        /// MeasureUnitId and MeasureUnitName travel together and are copied as pushed.
        /// </summary>
        public int MeasureUnitId { get; set; }

        public string MeasureUnitName { get; set; }

        /// <summary>
        /// Price is copied straight into ChargePrice.Price with no rounding or unit change.
        /// </summary>
        public decimal Price { get; set; }

        public string Spec { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// 发票项目：ID、名称、编码、输入码、全码、作废（"1"）、序号、类别
        /// </summary>
        public string InvoiceItemId { get; set; }

        public string InvoiceItemName { get; set; }

        public string InvoiceItemCode { get; set; }

        public string InvoiceItemInputCode { get; set; }

        public string InvoiceItemFullCode { get; set; }

        public string InvoiceItemIsInvalid { get; set; }

        public int InvoiceItemOrderNo { get; set; }

        public int InvoiceItemType { get; set; }

        /// <summary>
        /// 核算项目：ID、名称、编码、输入码、全码、作废（"1"）、序号、类别
        /// </summary>
        public string AccountItemId { get; set; }

        public string AccountItemName { get; set; }

        public string AccountItemCode { get; set; }

        public string AccountItemInputCode { get; set; }

        public string AccountItemFullCode { get; set; }

        public string AccountItemIsInvalid { get; set; }

        public int AccountItemOrderNo { get; set; }

        public int AccountItemType { get; set; }

        /// <summary>
        /// 病案项目：ID、名称、编码、输入码、全码、作废（"1"）、序号、类别
        /// </summary>
        public string MedRecItemId { get; set; }

        public string MedRecItemName { get; set; }

        public string MedRecItemCode { get; set; }

        public string MedRecItemInputCode { get; set; }

        public string MedRecItemFullCode { get; set; }

        public string MedRecItemIsInvalid { get; set; }

        public int MedRecItemOrderNo { get; set; }

        public int MedRecItemType { get; set; }

        /// <summary>
        /// 收入项目：ID、名称、编码、输入码、全码、作废（"1"）、序号、类别
        /// </summary>
        public string BillItemId { get; set; }

        public string BillItemName { get; set; }

        public string BillItemCode { get; set; }

        public string BillItemInputCode { get; set; }

        public string BillItemFullCode { get; set; }

        public string BillItemIsInvalid { get; set; }

        public int BillItemOrderNo { get; set; }

        public int BillItemType { get; set; }

        /// <summary>
        /// 财务项目：ID、名称、编码、输入码、全码、作废（"1"）、序号、类别
        /// </summary>
        public string FinanceItemId { get; set; }

        public string FinanceItemName { get; set; }

        public string FinanceItemCode { get; set; }

        public string FinanceItemInputCode { get; set; }

        public string FinanceItemFullCode { get; set; }

        public string FinanceItemIsInvalid { get; set; }

        public int FinanceItemOrderNo { get; set; }

        public int FinanceItemType { get; set; }

        /// <summary>
        /// 发票项目的门诊、住院打印类别，门诊分类类别，分类组号，是否打印（"1"）
        /// </summary>
        public string InvoiceItemOutPrintType { get; set; }

        public string InvoiceItemInPrintType { get; set; }

        public string InvoiceItemOutDivisionType { get; set; }

        public string InvoiceItemDivisionGroupNo { get; set; }

        /// <summary>
        /// InvoiceItemIsPrintItem is a string like the IsInvalid properties, and no conversion to
        /// bool happens in this class.
        /// </summary>
        public string InvoiceItemIsPrintItem { get; set; }

        /// <summary>
        /// 转为本地计价项目（ID、计量单位、各类项目仍为中心的）
        /// </summary>
        public ChargePrice ToChargePrice()
        {
            // Copies the item's own fields and only the ID and name of each of the five item
            // groups; the codes, input codes, full codes, invalid flags, order numbers, types and
            // all invoice print settings are not carried into ChargePrice, so anything needing
            // them must read this object before conversion. SuperiorId and LimitSexId are fixed at
            // -1 on every call. Example: a pushed item with InvoiceItemId "A" and InvoiceItemCode
            // "B" yields a ChargePrice whose InvoiceItemId is "A", with "B" dropped.
            return new ChargePrice
            {
                ChargeId = ChargeId, ChargeCode = ChargeCode, ChargeName = ChargeName, InputCode = InputCode, FullCode = FullCode, ChargeType = ChargeType,
                MeasureUnitId = MeasureUnitId, MeasureUnitName = MeasureUnitName, Price = Price, Spec = Spec, Memo = Memo, SuperiorId = -1, LimitSexId = -1,
                InvoiceItemId = InvoiceItemId, InvoiceItemName = InvoiceItemName, AccountItemId = AccountItemId, AccountItemName = AccountItemName,
                MedRecItemId = MedRecItemId, MedRecItemName = MedRecItemName, BillItemId = BillItemId, BillItemName = BillItemName,
                FinanceItemId = FinanceItemId, FinanceItemName = FinanceItemName
            };
        }
    }
}
