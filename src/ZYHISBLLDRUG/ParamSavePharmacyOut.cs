/*
 * Holds one invoice's outpatient dispense bill from CreateOutPharmacyBill through ProcessInvoice
 * to SaveOutPharmacyBill, which fills OutPharmacyId.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 一张发票的门诊发药单：待发请求、发药参数、处方是否已打印，保存后带发药单ID
    /// </summary>
    public class ParamSavePharmacyOut
    {
        public IList<PharmacyOutReq> ReqList { get; set; }

        public ParamSendDrugOut SendParam { get; set; }

        public bool IsPrint { get; set; }

        public decimal OutPharmacyId { get; set; }
    }
}
