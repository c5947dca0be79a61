/*
 * Holds the hospital, pharmacy, operator and refund ids that a refund-by-application call acts on.
 */
using System.Collections.Generic;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 按退药申请退药的参数
    /// </summary>
    public class ParamRefundDrugIn
    {
        public string HospitalId { get; set; }

        public string PharmacyId { get; set; }

        public string OperatorId { get; set; }

        /// <summary>
        /// 退药申请（IN_REFUND_RECORD.REFUND_ID）
        /// </summary>
        public IList<decimal> RefundIdList { get; set; }
    }
}
