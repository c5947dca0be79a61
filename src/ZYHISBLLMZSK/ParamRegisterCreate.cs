/*
 * Plain data holder for creating a registration. Besides the patient and registration data, it
 * carries the invoice as XML text and has no logic.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 挂号参数：患者、挂号信息、支付列表、工作站
    /// </summary>
    public class ParamRegisterCreate
    {
        public OutPAT OutPatInfo { get; set; }

        public RegisterInfo RegisterInfo { get; set; }

        public List<OutPayment> PayList { get; set; }

        public WorkStation WorkStationInfo { get; set; }

        /// <summary>
        /// 挂号发票的 XML
        /// </summary>
        public string InvoiceXMLStr { get; set; }
    }
}
