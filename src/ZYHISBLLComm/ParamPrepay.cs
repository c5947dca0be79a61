/*
 * Carries one inpatient prepayment record together with its payment-method rows.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院预交金参数
    /// </summary>
    public class ParamPrepay
    {
        public ParamPrepay()
        {
            // The list is created here, so callers can add payment rows at once unless they
            // replace it through the setter.
            PrepayPaymentRecordList = new List<PrepayPaymentRecord>();
        }

        public PrepayRecord PrepayRecordModel { get; set; }

        /// <summary>
        /// 押金的支付方式
        /// </summary>
        public List<PrepayPaymentRecord> PrepayPaymentRecordList { get; set; }
    }
}
