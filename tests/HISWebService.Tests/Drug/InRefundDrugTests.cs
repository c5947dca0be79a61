/*
 * Tests inpatient drug returns in two modes. ExecInRefundDrugByRefundReq confirms stored refund
 * requests listed by id, and ExecInRefundDrugByPatInHosId records and refunds the records supplied
 * in its XML in one call. The fixture seeds an earlier dispense of 5 amoxicillin boxes from batch
 * 11 to patient 30, billed at 62.5. Assertions follow the drug back into the batch, the negative
 * refund dispense, the negative bill and the patient's total costs. They also show that one bad
 * request rejects the whole list and that a request cannot be returned twice.
 */
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.Drug.InRefundDrug;

namespace HISWebService.Tests.Drug
{
    public class InRefundDrugTests : DrugDatabase
    {
        /// <summary>
        /// 已发给患者 30 的阿莫西林：发药明细 70 从批 11 发 5 盒，费用 90
        /// </summary>
        public InRefundDrugTests()
        {
            // Detail 70 links the dispense to bill 90 and batch 11. Batch 11 still holds its
            // seeded 3, so a return of 2 shows up as 5.
            Exec("INSERT INTO DISPENSE_DETAIL (DISPENSE_DETAIL_ID, DISPENSE_ID, PAT_IN_HOS_ID, IN_PAT_ID, IN_ORDER_ID, DRUG_CHARGE_ID, STOCK_ID, QUANTITY, PRICE, IN_BILL_ID)"
                + " VALUES (70, 60, 30, 8, 501, 1, 11, 5, 12.5, 90)");
            // The bill amount is 5 × 12.5 = 62.5, and the patient's TOTAL_COSTS is set to the same
            // figure so refunds can be traced as reductions from it.
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, PAT_IN_HOS_ID, IN_ORDER_ID, CHARGE_PRICE_ID, QUANTITY, PRICE, AMOUNT) VALUES (90, 30, 501, 1, 5, 12.5, 62.5)");
            Exec("UPDATE PAT_IN_HOSPITAL SET TOTAL_COSTS = 62.5 WHERE PAT_IN_HOS_ID = 30");
        }

        private static void Apply(int refundId, decimal quantity, string pharmacyId = "P01")
        {
            // Every request points at detail 70 and bill 90 and starts in REFUND_STATUS 6; a
            // confirmed request is later found in status 7. The pharmacy parameter lets a test
            // file a request for another pharmacy.
            Exec("INSERT INTO IN_REFUND_RECORD (REFUND_ID, PAT_IN_HOS_ID, IN_PAT_ID, QUANTITY, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, PRICE, IN_BILL_ID, DISPENSE_DETAIL_ID,"
                + " REFUND_STATUS, EXEC_DEPT_ID) VALUES (@p0, 30, 8, @p1, 1, '阿莫西林胶囊', 12.5, 90, 70, 6, @p2)", refundId, quantity, pharmacyId);
        }

        private static XElement ByReq(string refundIds)
        {
            // Refund ids are sent comma-separated, acting as user U1 for pharmacy P01.
            return XElement.Parse(new Service().ExecInRefundDrugByRefundReq(
                "<root><UserSysId>U1</UserSysId><PharmacyId>P01</PharmacyId><RefundIds>" + refundIds + "</RefundIds></root>"));
        }

        private static XElement ByPat(int patInHosId, decimal quantity)
        {
            // Only the top-level patInHosId varies; the record itself always names patient 30 and
            // detail 70, so passing 31 exercises the patient mismatch check.
            return XElement.Parse(new Service().ExecInRefundDrugByPatInHosId("<root><patInHosId>" + patInHosId + "</patInHosId><UserSysId>U1</UserSysId>"
                + "<RefundRecords><RefundRecord><inPatId>8</inPatId><patInHosId>30</patInHosId><wardId>W01</wardId><quantity>" + quantity + "</quantity>"
                + "<chargePirceId>1</chargePirceId><price>12.5</price><chargeUnitId>1</chargeUnitId><inBillId>90</inBillId><dispenseDetailId>70</dispenseDetailId>"
                + "<chargePriceName>阿莫西林胶囊</chargePriceName><chargeUnitName>盒</chargeUnitName><spec>0.25g*24</spec></RefundRecord></RefundRecords></root>"));
        }

        [Fact]
        public void ExecInRefundDrugByRefundReqPutsTheDrugBackAndRefundsTheCharge()
        {
            Apply(40, 2);

            XElement answer = ByReq("40");

            Assert.Equal("True", (string)answer.Element("IsSucce"));
            string dispenseId = (string)answer.Element("MessageRes");
            // Batch 11 goes from 3 to 5 because the 2 returned boxes go back to the batch they
            // came from.
            Assert.Equal(5m, Quantity(11));
            Assert.Equal(2m, Scalar("SELECT REFUND_QUANTITY FROM DISPENSE_DETAIL WHERE DISPENSE_DETAIL_ID = 70"));
            // MessageRes carries the id of a new DISPENSE_MAIN flagged IS_REFUND, whose detail
            // holds the returned quantity as −2.
            Assert.Equal(-2m, Scalar("SELECT QUANTITY FROM DISPENSE_DETAIL D JOIN DISPENSE_MAIN M ON M.DISPENSE_ID = D.DISPENSE_ID WHERE M.IS_REFUND = 1 AND M.DISPENSE_ID = @p0", dispenseId));
            // The refund bill is −2 × 12.5 = −25, and the patient's costs fall from 62.5 to 37.5.
            Assert.Equal(-25m, Scalar("SELECT AMOUNT FROM IN_BILL_RECORD WHERE REFUND_ID = 40"));
            Assert.Equal(37.5m, Scalar("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 30"));
            Assert.Equal("U1", Rows("SELECT AFFIRM_ID FROM IN_REFUND_RECORD WHERE REFUND_ID = 40 AND REFUND_STATUS = 7")[0][0]);
        }

        [Fact]
        public void ExecInRefundDrugByRefundReqRefusesWholeWhenAnyRequestIsWrong()
        {
            Apply(40, 2);
            Apply(41, 4);
            Apply(42, 1, "P02");

            // Five boxes were dispensed. Request 40 takes 2, which leaves 3 returnable within the
            // same call, so request 41's 4 is refused with that figure.
            Assert.Equal("阿莫西林胶囊 退药数量 4 不对，可退 3！", (string)ByReq("40,41").Element("MessageRes"));
            Assert.Equal("退药申请 42 不是本药房的！", (string)ByReq("42").Element("MessageRes"));
            Assert.Equal("退药申请 43 不存在！", (string)ByReq("43").Element("MessageRes"));
            // None of the three refused calls changed anything: batch 11 still holds 3 and no
            // refund bills exist.
            Assert.Equal(3m, Quantity(11));
            Assert.Equal(0, Rows("SELECT * FROM IN_BILL_RECORD WHERE REFUND_ID > 0").Count);

            // Request 40 on its own succeeds, and a second confirmation of it is refused as
            // already returned.
            Assert.Equal("True", (string)ByReq("40").Element("IsSucce"));
            XElement again = ByReq("40");
            Assert.Equal("False", (string)again.Element("IsSucce"));
            Assert.Equal("退药申请 40 已退药！", (string)again.Element("MessageRes"));
        }

        [Fact]
        public void ExecInRefundDrugByPatInHosIdRecordsAndRefundsAtOnce()
        {
            // All 5 boxes come back in one call: batch 11 goes from 3 to 8 and costs from 62.5 to
            // 0, and a status 7 refund record with a fixed reason is written for P01.
            XElement answer = ByPat(30, 5);

            Assert.Equal("True", (string)answer.Element("IsSucce"));
            Assert.NotEqual("", (string)answer.Element("DispenseId"));
            Assert.Equal(8m, Quantity(11));
            Assert.Equal("通过接口直接退药!", Rows("SELECT REFUND_REASON FROM IN_REFUND_RECORD WHERE REFUND_STATUS = 7 AND EXEC_DEPT_ID = 'P01'")[0][0]);
            Assert.Equal(0m, Scalar("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 30"));

            // The record names patient 30 while the call is for 31, so it is rejected with the
            // mismatch message.
            XElement wrong = ByPat(31, 1);
            Assert.Equal("False", (string)wrong.Element("IsSucce"));
            Assert.Equal("退药记录不是住院流水号 31 的患者的！", (string)wrong.Element("MessageRes"));
        }
    }
}
