/*
 * Collects the outcome of outpatient dispensing: a success flag, a reason, and the invoice and
 * dispense-bill ids.
 */
using System.Collections.Generic;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 门诊发药的结果
    /// </summary>
    public class ParamSendDrugOutResult
    {
        /// <summary>
        /// The lists and message start non-null, so callers can add to them or read them straight
        /// away.
        /// </summary>
        public ParamSendDrugOutResult()
        {
            InvoiceIds = new List<decimal>();
            OutPharmacyIds = new List<decimal>();
            MessageRes = "";
        }

        /// <summary>
        /// 是否发出了药
        /// </summary>
        public bool IsSucce { get; set; }

        /// <summary>
        /// 未发出的原因
        /// </summary>
        public string MessageRes { get; set; }

        /// <summary>
        /// 已发药的发票
        /// </summary>
        public IList<decimal> InvoiceIds { get; set; }

        /// <summary>
        /// 生成的发药单
        /// </summary>
        public IList<decimal> OutPharmacyIds { get; set; }

        public string GetInvoiceIds()
        {
            // Ids are joined with commas, for example 12 and 15 give "12,15"; an empty list gives
            // an empty string.
            return string.Join(",", InvoiceIds);
        }

        public string GetOutPharmacyIds()
        {
            return string.Join(",", OutPharmacyIds);
        }
    }
}
