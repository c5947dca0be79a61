namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 门诊发药的参数
    /// </summary>
    public class ParamSendDrugOut
    {
        public string PharmacyId { get; set; }

        /// <summary>
        /// 发药人
        /// </summary>
        public string SenderId { get; set; }

        /// <summary>
        /// 核对人
        /// </summary>
        public string RegulatorId { get; set; }

        public decimal OutPatId { get; set; }

        /// <summary>
        /// 0 按患者 1 按单据（发票）
        /// </summary>
        public int QueryType { get; set; }

        public decimal InvoiceId { get; set; }

        /// <summary>
        /// 按患者申请单（QueryType 2）发药时所发的临时收费 AUTO_ID
        /// </summary>
        public System.Collections.Generic.IList<decimal> AutoId { get; set; }
    }
}
