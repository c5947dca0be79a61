/*
 * Tests inpatient dispensing through ExecInSendDrug. Send builds the XML request with fixed user
 * U1, regulator U2, ward W01 and dispense class 101. Requests are seeded with Req, and the
 * assertions cover how one request is split across P01's two batches and billed to the patient.
 * They also cover leaving other pharmacies' requests pending, naming drugs short of stock,
 * skipping patients whose deposit is short in multi-patient mode, and the case with nothing to
 * send.
 */
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.Drug.InSendDrug;

namespace HISWebService.Tests.Drug
{
    public class InSendDrugTests : DrugDatabase
    {
        /// <summary>
        /// 发药入参；isSingle 为 "true" 时按患者 patInHosId 发（reqIds 不空时只发这些请求），"false" 时按 inPatIds 多病人发
        /// </summary>
        private static XElement Send(string isSingle, int patInHosId = 30, string reqIds = "", string inPatIds = "")
        {
            // IsDetail becomes true only when specific request ids are passed. Empty start and end
            // times and empty nurse and clinic departments leave those elements blank.
            string xml = new XElement("root", new XElement("PatInHosId", patInHosId), new XElement("UserSysId", "U1"), new XElement("InPatIds", inPatIds),
                new XElement("OrderClass", "0"), new XElement("StartTime", ""), new XElement("EndTime", ""), new XElement("RgulatorId", "U2"),
                new XElement("DispenseClassId", "101"), new XElement("NurseDeptId", ""), new XElement("WardId", "W01"), new XElement("ClinicDeptId", ""),
                new XElement("IsDetail", reqIds != "" ? "true" : "false"), new XElement("FlagSingleCard", "0"), new XElement("IsSingle", isSingle),
                new XElement("ReqIds", reqIds), new XElement("ReqMainId", "")).ToString();
            return XElement.Parse(new Service().ExecInSendDrug(xml));
        }

        [Fact]
        public void ExecInSendDrugSendsThePatientsRequestsOfThisPharmacyFromTheOldestBatchAndBillsThem()
        {
            Req(1, 30, 501, 1, 5);
            // Request 2 is for pharmacy P02, while U1 works in P01.
            Req(2, 30, 502, 1, 1, "P02");

            XElement answer = Send("true");

            Assert.Equal("True", (string)answer.Element("IsSucce"));
            string dispenseId = (string)answer.Element("DispenseId");
            Assert.Equal("U2", Rows("SELECT REGULATOR_ID FROM DISPENSE_MAIN WHERE DISPENSE_ID = @p0", dispenseId)[0][0]);
            // The 5 boxes empty batch 11 (3) first and take the remaining 2 from batch 12 (10 to
            // 8), so order 501 gets two detail rows.
            Assert.Equal(0m, Quantity(11));
            Assert.Equal(8m, Quantity(12));
            Assert.Equal(2, Rows("SELECT * FROM DISPENSE_DETAIL WHERE DISPENSE_ID = @p0 AND IN_ORDER_ID = 501", dispenseId).Count);
            // The bill is 5 × 12.5 = 62.5, and the patient's total costs rise from 0 to the same
            // amount.
            Assert.Equal(62.5m, Scalar("SELECT AMOUNT FROM IN_BILL_RECORD WHERE PAT_IN_HOS_ID = 30 AND IN_ORDER_ID = 501"));
            Assert.Equal(62.5m, Scalar("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 30"));
            //别的药房的请求不发
            Assert.Equal("2", Rows("SELECT REQ_ID FROM DISPENSE_REQ")[0][0].ToString());
        }

        [Fact]
        public void ExecInSendDrugNamesTheDrugsShortOfStockAndKeepsTheirRequests()
        {
            // Ibuprofen has no stock at all, and 14 amoxicillin boxes exceed the 13 held across
            // both batches.
            Req(1, 30, 501, 2, 1);
            Req(2, 30, 502, 1, 14);

            XElement answer = Send("true", reqIds: "1,2");

            Assert.Equal("False", (string)answer.Element("IsSucce"));
            // Both short drugs are named in one message in request order. Their requests are kept
            // with the failure reason, and the stock stays at 13.
            Assert.Equal("布洛芬片,阿莫西林胶囊 库存不足！", (string)answer.Element("MessageRes"));
            Assert.Equal(2, Rows("SELECT * FROM DISPENSE_REQ WHERE FAIL_REASON = '库存不足'").Count);
            Assert.Equal(13m, Quantity(11) + Quantity(12));
        }

        [Fact]
        public void ExecInSendDrugForManyPatientsSkipsThoseWhoseDepositIsShort()
        {
            // Patient 31's single box costs 12.5, more than the 10 prepaid; patient 30's 2 boxes
            // are covered.
            Req(1, 30, 501, 1, 2);
            Req(2, 31, 601, 1, 1);

            // The multi-patient call still succeeds: patient 30's 2 boxes bring stock from 13 to
            // 11, and request 2 is only marked as deposit short.
            Assert.Equal("True", (string)Send("false", inPatIds: "30,31").Element("IsSucce"));
            Assert.Equal("押金不足", Rows("SELECT FAIL_REASON FROM DISPENSE_REQ WHERE REQ_ID = 2")[0][0]);
            Assert.Equal(11m, Quantity(11) + Quantity(12));

            // When the only patient listed is short of deposit, nothing is sent and the whole call
            // fails.
            XElement alone = Send("false", inPatIds: "31");
            Assert.Equal("False", (string)alone.Element("IsSucce"));
            Assert.Equal("该患者押金不足，未能发出任何药品材料！", (string)alone.Element("MessageRes"));
        }

        [Fact]
        public void ExecInSendDrugWithoutPendingRequestsAnswersItsError()
        {
            // No requests are seeded, so the call fails with the nothing-pending message.
            XElement answer = Send("true");

            Assert.Equal("False", (string)answer.Element("IsSucce"));
            Assert.Equal("没有待发药的请求！", (string)answer.Element("MessageRes"));
        }
    }
}
