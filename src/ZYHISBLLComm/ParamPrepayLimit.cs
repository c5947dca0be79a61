/*
 * Carries the ward, charge class and guarantor used when looking up a patient's minimum
 * prepayment.
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 取预交金下限的参数
    /// </summary>
    public class ParamPrepayLimit
    {
        public string WardId { get; set; }

        public int ChargeClassId { get; set; }

        /// <summary>
        /// 担保人，有担保时不设下限
        /// </summary>
        public string QuaranteeId { get; set; }
    }
}
