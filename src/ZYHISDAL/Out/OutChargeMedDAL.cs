/*
 * Reads and writes medicine charge lines of outpatient invoices in OUT_CHARGE_MED, looked up by
 * invoice or by invoice detail. It also writes order-track rows for a charged detail, taking the
 * time, operator and department from HisDataObj.
 */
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
            // Lines come back in INVOICE_DETAIL_ID order, so the list follows the order the
            // details were numbered on the invoice.
            return ToList<OutChargeMed>(Query("SELECT * FROM OUT_CHARGE_MED WHERE INVOICE_ID = @p0 ORDER BY INVOICE_DETAIL_ID", invoiceId));
        }

        public bool InsertNewOutChargeMed(OutChargeMed model)
        {
            return Insert("OUT_CHARGE_MED", model) > 0;
        }

        public OutChargeMed SelectOutChargeMedById(decimal invoiceDetailId)
        {
            return First<OutChargeMed>(Query("SELECT * FROM OUT_CHARGE_MED WHERE INVOICE_DETAIL_ID = @p0", invoiceDetailId));
        }

        public bool InsertOrderTrack(bool isMed, decimal invoiceDetailId)
        {
            // isMed picks the detail table, OUT_CHARGE_MED or OUT_CHARGE_CURE. The SELECT copies
            // that detail's order id and main order id into an ORDER_TRACK row with track type 111
            // and an empty memo. A detail whose ORDER_ID matches no OUT_ORDERS row inserts
            // nothing, so the method returns false.
            return Execute("INSERT INTO ORDER_TRACK (ORDER_ID, ORDER_MAIN_ID, TRACK_TYPE, TRACK_TIME, OPERATOR_ID, DEPT_ID, TRACK_MEMO)"
                + " SELECT O.OUT_ORDER_ID, O.MAIN_ORDER_ID, 111, @p1, @p2, @p3, '' FROM " + (isMed ? "OUT_CHARGE_MED" : "OUT_CHARGE_CURE")
                + " D JOIN OUT_ORDERS O ON O.OUT_ORDER_ID = D.ORDER_ID WHERE D.INVOICE_DETAIL_ID = @p0",
                invoiceDetailId, HisDataObj.DateTimeNow, HisDataObj.UserSysId, HisDataObj.DeptId) > 0;
        }
    }
}
