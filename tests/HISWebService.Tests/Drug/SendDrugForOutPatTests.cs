/*
 * Runs outpatient drug dispensing against the database seeded by DrugDatabase, then checks the XML
 * answers and the tables that dispensing changes. OutReq adds pending rows to PHARMACY_OUT_REQ.
 * Send wraps a patient id and an invoice id in the request XML and parses the reply. Dispensed
 * requests leave PHARMACY_OUT_REQ, stock moves as read through Quantity, and the print query then
 * hands the sent invoices to workstation 2 a single time.
 */
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.Drug.SendDrugForOutPat;

namespace HISWebService.Tests.Drug
{
    public class SendDrugForOutPatTests : DrugDatabase
    {
        /// <summary>
        /// Adds one pending request for pharmacy P01. drugPriceId fills DRUG_CHARGE_ID, and type is
        /// the prescription type that the answer echoes back in invoice order.
        /// </summary>
        private static void OutReq(int reqId, int invoiceId, int outPatId, int drugPriceId, decimal quantity, string type)
        {
            Exec("INSERT INTO PHARMACY_OUT_REQ (REQ_ID, INVOICE_ID, OUT_PAT_ID, PHARMACY_ID, DRUG_CHARGE_ID, QUANTITY, PRESCRIPTION_TYPE) VALUES (@p0, @p1, @p2, 'P01', @p3, @p4, @p5)",
                reqId, invoiceId, outPatId, drugPriceId, quantity, type);
        }

        /// <summary>
        /// The ids are concatenated into the XML without escaping, so they must be plain digits or
        /// empty. WorkStationId is always 2, and the print test depends on that.
        /// </summary>
        private static XElement Send(string outPatId, string invoiceId)
        {
            return XElement.Parse(new Service().ExeSendDrugForOutPat("<root><UserSysId>U1</UserSysId><OutPatId>" + outPatId + "</OutPatId><InvoiceId>" + invoiceId
                + "</InvoiceId><WorkStationId>2</WorkStationId></root>"));
        }

        [Fact]
        public void ExeSendDrugForOutPatSendsEveryInvoiceOfThePatient()
        {
            OutReq(1, 300, 5, 1, 2, "普通");
            OutReq(2, 301, 5, 1, 2, "急诊");
            OutReq(3, 302, 6, 1, 1, "普通");

            // With patient 5 and an empty invoice id, every invoice of patient 5 is sent (300 and
            // 301). Invoice 302 of patient 6 stays, which is why REQ_ID 3 is the only row left.
            XElement answer = Send("5", "");

            Assert.Equal("True", (string)answer.Element("IsSucce"));
            Assert.Equal("300,301", (string)answer.Element("InvoiceIds"));
            Assert.Equal("普通,急诊", (string)answer.Element("PrescriptionType"));
            // One out-pharmacy id is returned for each sent invoice, joined by commas.
            Assert.Equal(2, ((string)answer.Element("OutPharmacyIds")).Split(',').Length);
            Assert.Equal(0m, Quantity(11));
            Assert.Equal(9m, Quantity(12));
            Assert.Equal(3, Rows("SELECT * FROM OUT_PHARMACY_DETAIL").Count);
            Assert.Equal("3", Rows("SELECT REQ_ID FROM PHARMACY_OUT_REQ")[0][0].ToString());
        }

        [Fact]
        public void ExeSendDrugForOutPatKeepsAnInvoiceWithADrugShortOfStock()
        {
            OutReq(1, 303, 5, 1, 1, "普通");
            OutReq(2, 303, 5, 2, 1, "普通");

            // Both requests belong to invoice 303. Because drug 2 is short, the whole invoice is
            // kept: both rows remain and the stock read by Quantity(11) does not change.
            XElement answer = Send("0", "303");

            Assert.Equal("False", (string)answer.Element("IsSucce"));
            Assert.Equal("单据 303 的 布洛芬片 库存不足", (string)answer.Element("MessageRes"));
            Assert.Equal(2, Rows("SELECT * FROM PHARMACY_OUT_REQ").Count);
            Assert.Equal(3m, Quantity(11));
            // Invoice 304 has no pending request, so the reply reports that there is nothing to
            // dispense.
            Assert.Equal("没有待发药的处方！", (string)Send("0", "304").Element("MessageRes"));
        }

        [Fact]
        public void ExeSendDrugForOutPatWithoutPatientOrInvoiceSendsAllOfThePharmacy()
        {
            OutReq(1, 300, 5, 1, 2, "普通");
            OutReq(2, 302, 6, 1, 1, "儿科");

            // An empty patient id together with invoice "0" applies no filter, so every request of
            // the pharmacy is sent and the table ends up empty.
            XElement answer = Send("", "0");

            Assert.Equal("300,302", (string)answer.Element("InvoiceIds"));
            Assert.Equal(0, Rows("SELECT * FROM PHARMACY_OUT_REQ").Count);
        }

        [Fact]
        public void GetInvoiceForPrintPrescriptionGivesTheWorkStationsUnprintedInvoicesOnce()
        {
            OutReq(1, 300, 5, 1, 2, "普通");
            OutReq(2, 301, 5, 1, 2, "急诊");
            // Sending makes invoices 300 and 301 available for printing at workstation 2.
            Send("5", "");
            const string param = "<root><UserSysId>U1</UserSysId><WorkStationId>2</WorkStationId></root>";

            XElement answer = XElement.Parse(new Service().GetInvoiceForPrintPrescription(param));

            Assert.Equal("300,301", (string)answer.Element("InvoiceIds"));
            Assert.Equal("普通,急诊", (string)answer.Element("PrescriptionType"));
            // A second call returns nothing, so each invoice is handed out once.
            Assert.Equal("", (string)XElement.Parse(new Service().GetInvoiceForPrintPrescription(param)).Element("InvoiceIds"));
            // Workstation 3 sent nothing, so it gets no invoices.
            Assert.Equal("", (string)XElement.Parse(new Service().GetInvoiceForPrintPrescription(param.Replace(">2<", ">3<"))).Element("InvoiceIds"));
        }
    }
}
