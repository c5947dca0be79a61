using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class OutChargeMedDAL : AbstractDAL, IOutChargeMedDAL
    {
        public OutChargeMedDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<OutChargeMed> SelectOutChargeMedsByInvoiceId(decimal invoiceId)
        {
            return ToList<OutChargeMed>(Query("SELECT * FROM OUT_CHARGE_MED WHERE INVOICE_ID = @p0 ORDER BY INVOICE_DETAIL_ID", invoiceId));
        }

        public bool InsertNewOutChargeMed(OutChargeMed model)
        {
            return Insert("OUT_CHARGE_MED", model) > 0;
        }
    }
}
