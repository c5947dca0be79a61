/*
 * Stores outpatient dispensing data in SQLite: pending requests per invoice and pharmacy, and
 * dispense headers with their detail lines. Requests are built from an invoice's charge lines,
 * filtered by optional conditions, and removed whole or reduced by a quantity. Dispense headers
 * get their ID from last_insert_rowid() and are flagged once printed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class PharmacyOutReqDAL : AbstractDAL, IPharmacyOutReqDAL
    {
        public PharmacyOutReqDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<PharmacyOutReq> SelectPharmacyOutReq(string pharmacyId, string outPatId, string invoiceId, string prescriptionType)
        {
            // Null and empty optional filters both become '', and each "@pN = ''" test then drops
            // that condition. For example, pharmacy P1 with a null patient, an empty invoice and
            // type W keeps only P1 rows of type W. Results are ordered by invoice, then REQ_ID.
            return ToList<PharmacyOutReq>(Query("SELECT * FROM PHARMACY_OUT_REQ WHERE PHARMACY_ID = @p0 AND (@p1 = '' OR OUT_PAT_ID = @p1)"
                + " AND (@p2 = '' OR INVOICE_ID = @p2) AND (@p3 = '' OR PRESCRIPTION_TYPE = @p3) ORDER BY INVOICE_ID, REQ_ID",
                pharmacyId, outPatId ?? "", invoiceId ?? "", prescriptionType ?? ""));
        }

        public bool DeletePharmacyOutReq(decimal reqId)
        {
            return Execute("DELETE FROM PHARMACY_OUT_REQ WHERE REQ_ID = @p0", reqId) > 0;
        }

        public decimal InsertOutPharmacy(PharmacyOutReq req, string senderId, int workStationId, DateTime sendTime, string hospitalId)
        {
            Execute("INSERT INTO OUT_PHARMACY (INVOICE_ID, OUT_PAT_ID, PHARMACY_ID, PRESCRIPTION_TYPE, SENDER_ID, WORK_STATION_ID, SEND_TIME, HOSPITAL_ID)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                req.InvoiceId, req.OutPatId, req.PharmacyId, req.PrescriptionType, senderId, workStationId, sendTime, hospitalId);
            // SQLite's last_insert_rowid() reports the most recent insert on the connection, so it
            // must follow the INSERT with no other insert in between.
            return Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
        }

        public bool InsertOutPharmacyDetail(decimal outPharmacyId, decimal drugChargeId, decimal stockId, decimal quantity, decimal price)
        {
            return Execute("INSERT INTO OUT_PHARMACY_DETAIL (OUT_PHARMACY_ID, DRUG_CHARGE_ID, STOCK_ID, QUANTITY, PRICE) VALUES (@p0, @p1, @p2, @p3, @p4)",
                outPharmacyId, drugChargeId, stockId, quantity, price) > 0;
        }

        public DataSet SelectOutPharmacyByInvoice(string invoiceIds)
        {
            // The condition text comes from DispenseDAL.InIds formatted with parameter index 0 and
            // column INVOICE_ID. The comma-separated invoiceIds string is bound as @p0.
            return Query("SELECT INVOICE_ID, PRESCRIPTION_TYPE FROM OUT_PHARMACY WHERE " + string.Format(DispenseDAL.InIds, 0, "INVOICE_ID"), invoiceIds);
        }

        public DataSet SelectUnprintedOutPharmacy(string pharmacyId, int workStationId)
        {
            return Query("SELECT * FROM OUT_PHARMACY WHERE PHARMACY_ID = @p0 AND WORK_STATION_ID = @p1 AND IS_PRINT = 0 ORDER BY OUT_PHARMACY_ID",
                pharmacyId, workStationId);
        }

        public bool UpdateOutPharmacyPrinted(decimal outPharmacyId)
        {
            return Execute("UPDATE OUT_PHARMACY SET IS_PRINT = 1 WHERE OUT_PHARMACY_ID = @p0", outPharmacyId) > 0;
        }

        public IList<PharmacyOutReq> SelectPharmacyOutReqByInvoiceId(decimal invoiceId, string pharmacyId, string prescriptionType)
        {
            // Passes an empty patient filter, and turns the invoice ID into text to fit the string
            // parameter of SelectPharmacyOutReq.
            return SelectPharmacyOutReq(pharmacyId, "", invoiceId.ToString("G0"), prescriptionType);
        }

        public int InsertPharmacyOutReqForInvoice(decimal invoiceId, DateTime reqTime)
        {
            // Copies the invoice's charge lines with CHARGE_TYPE under 100 and a positive
            // quantity, taking EXE_DEPT_ID as the pharmacy and CHARGE_ID as the drug charge. The
            // NOT EXISTS checks make a repeat call insert nothing: three such lines give 3 rows
            // the first time, then 0.
            return Execute("INSERT INTO PHARMACY_OUT_REQ (INVOICE_ID, OUT_PAT_ID, PHARMACY_ID, DRUG_CHARGE_ID, QUANTITY, REQ_TIME)"
                + " SELECT INVOICE_ID, OUT_PAT_ID, EXE_DEPT_ID, CHARGE_ID, QUANTITY, @p1 FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0 AND CHARGE_TYPE < 100 AND QUANTITY > 0"
                + " AND NOT EXISTS (SELECT 1 FROM PHARMACY_OUT_REQ WHERE INVOICE_ID = @p0) AND NOT EXISTS (SELECT 1 FROM OUT_PHARMACY WHERE INVOICE_ID = @p0)"
                + " ORDER BY INVOICE_DETAIL_ID", invoiceId, reqTime);
        }

        public IList<string> SelectPharmacyIdsByInvoice(decimal invoiceId)
        {
            // A null PHARMACY_ID comes back as an empty string, since DBNull.ToString() gives "".
            return Query("SELECT DISTINCT PHARMACY_ID FROM PHARMACY_OUT_REQ WHERE INVOICE_ID = @p0 ORDER BY PHARMACY_ID", invoiceId).Tables[0].Rows
                .Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }

        public bool ReducePharmacyOutReq(decimal invoiceId, decimal drugChargeId, decimal quantity)
        {
            // The QUANTITY >= @p2 guard stops the quantity from going below zero. With 5 pending,
            // reducing by 3 leaves 2, while reducing by 6 changes nothing and returns false. Every
            // matching row with enough quantity is reduced.
            if (Execute("UPDATE PHARMACY_OUT_REQ SET QUANTITY = QUANTITY - @p2 WHERE INVOICE_ID = @p0 AND DRUG_CHARGE_ID = @p1 AND QUANTITY >= @p2",
                invoiceId, drugChargeId, quantity) == 0)
            {
                return false;
            }
            // Rows brought to 0 (for example, 5 pending reduced by 5) are deleted so they no
            // longer count as pending.
            Execute("DELETE FROM PHARMACY_OUT_REQ WHERE INVOICE_ID = @p0 AND DRUG_CHARGE_ID = @p1 AND QUANTITY <= 0", invoiceId, drugChargeId);
            return true;
        }
    }
}
