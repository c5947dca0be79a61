/*
 * Exercises the surgery web service against a seeded database. Each test builds request XML, calls
 * a new service object, parses the XML answer and then checks the rows the service wrote. The
 * constructor seeds stay 30 of patient 8 under doctor DOC1, plus surgery class 2. CreateSurgery
 * turns that stay into an inform, and the status tests reuse its id. Refusals are checked through
 * the ErrMsg text and by confirming that no request row was written.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.OAS.OASService;

namespace HISWebService.Tests.OAS
{
    public class OASServiceTests : TestDatabase
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these rows are seeded before every test.
        /// The stay links patient 8 (sex 2) to ward W1 and in-charge doctor DOC1, and the create
        /// test expects these to be carried onto the request and the inform.
        /// </summary>
        public OASServiceTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('DOC1', 'DOC1', 'K1', 'H1')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (2, '女')");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME, SEX) VALUES (8, '王芳', 2)");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, PAT_AGE, PAT_WARD_ID, PAT_CLINIC_ID, PAT_IN_CHARGE_DOC_ID)"
                + " VALUES (30, 8, 'H1', '39岁', 'W1', 'K1', 'DOC1')");
            Exec("INSERT INTO SURGERY_CLASS (SURGERY_CLASS_ID, SURGERY_CLASS_NAME, PUSH_MONEY) VALUES (2, '二级', 150)");
        }

        private static XElement Answer(string xml)
        {
            return XElement.Parse(xml);
        }

        /// <summary>
        /// Builds a complete create request for the given stay. The nineteen listed fields go in as
        /// empty elements, TotalAmount among them, which the create test expects to be stored as 0.
        /// SurgeryClassId 2 matches the seeded class whose PUSH_MONEY is 150.
        /// </summary>
        private static string SurgeryXml(string patInHosId)
        {
            XElement root = new XElement("root", new XElement("PatInHosId", patInHosId), new XElement("SurgeryId", "77"), new XElement("SurgeryDeptId", "SS1"),
                new XElement("SurgeryTime", "2026-03-05 09:30:00"), new XElement("SurgeryDocId", "DOC2"), new XElement("Memo", "择期"));
            foreach (string empty in new[] { "SurgeryAideDoc1", "SurgeryAideDoc2", "SurgeryAideDoc3", "SurgeryAideDoc4", "DiagBeforOption", "DiagAfterOption", "SurgeryBed",
                "CircuitNurseId", "ScrubNurseId", "InstrumentNurseId", "AnesthetistDocId", "CutType", "AnesthetistAideId", "ScrubNurseId2", "CircuitNurseId2",
                "CircuitNurseId3", "TotalAmount", "AnesthesiaUnexpectedEventsId", "AnesthosiaUnexpectedEventsContent" })
            {
                root.Add(new XElement(empty, ""));
            }
            root.Add(new XElement("AnesthesiaTypeId", "3"), new XElement("SurgeryRoom", "3号间"), new XElement("SurgeryType", "1"), new XElement("SurgeryClassId", "2"),
                new XElement("MzOrZy", "0"), new XElement("Infect", "1"), new XElement("Separate", "0"), new XElement("AnesthosiaScaleAsaId", "2"),
                new XElement("OptionName", "阑尾切除术"));
            return root.ToString();
        }

        /// <summary>
        /// Creates an inform for seeded stay 30 and fails the test with the service's ErrMsg unless
        /// IsSuccess is 1. It returns the new SurgeryInformId for the status tests.
        /// </summary>
        private static string CreateSurgery()
        {
            XElement answer = Answer(new Service().CreateSurgeryInform(SurgeryXml("30")));
            Assert.True((string)answer.Element("IsSuccess") == "1", (string)answer.Element("ErrMsg"));
            return (string)answer.Element("SurgeryInformId");
        }

        [Fact]
        public void CreateSurgeryInformWritesTheRequestAndTheInformFromThePatientsStay()
        {
            string informId = CreateSurgery();

            var inform = Rows("SELECT * FROM IN_SURGERY_INFORM WHERE SURGERY_INFORM_ID = @p0", informId)[0];
            var req = Rows("SELECT * FROM IN_SURGERY_REQ WHERE SURGERY_REQ_ID = @p0", inform["SURGERY_REQ_ID"])[0];
            // The request starts at status 1 with source 6. Its doctor is the stay's in-charge
            // doctor DOC1, not the SurgeryDocId DOC2 from the XML, and ward W1 also comes from the
            // stay.
            Assert.Equal(1L, req["REQ_STATUS"]);
            Assert.Equal(6L, req["REQ_SOURCE"]);
            Assert.Equal("DOC1", req["DOC_ID"]);
            Assert.Equal("W1", req["PAT_WARD_ID"]);
            // The SurgeryTime text "2026-03-05 09:30:00" must come back as exactly this DateTime.
            Assert.Equal(new DateTime(2026, 3, 5, 9, 30, 0), req["SUR_TIME"]);
            // PUSH_MONEY 150 is looked up from surgery class 2. The sex name 女 comes from SEX
            // through the patient's SEX 2, and the age 39岁 from the stay. Infect "1" is stored as
            // true and the empty TotalAmount as 0.
            Assert.Equal(150m, Convert.ToDecimal(inform["PUSH_MONEY"]));
            Assert.Equal("女", inform["SEX_NAME"]);
            Assert.Equal("39岁", inform["AGE"]);
            Assert.Equal(true, inform["IS_INFECT"]);
            Assert.Equal(0m, Convert.ToDecimal(inform["TOTAL_AMOUNT"]));
            Assert.Equal("阑尾切除术", inform["PRE_OPTION_NAME"]);
        }

        [Fact]
        public void CreateSurgeryInformRefusesWithoutAPatientDoctorOrSurgeryClassAndWritesNothing()
        {
            // Stay 31 does not exist, so the patient lookup fails first.
            Assert.Equal("没有获取到对应的患者信息", (string)Answer(new Service().CreateSurgeryInform(SurgeryXml("31"))).Element("ErrMsg"));
            // Pointing the in-charge doctor at an id with no USERS_SYS row gives the
            // missing-doctor message, even though the column is filled.
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_IN_CHARGE_DOC_ID = 'NOBODY'");
            Assert.Equal("患者未设置主治医生", (string)Answer(new Service().CreateSurgeryInform(SurgeryXml("30"))).Element("ErrMsg"));
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_IN_CHARGE_DOC_ID = 'DOC1'");
            // With the doctor restored, deleting every surgery class leaves class 2 unresolvable.
            // The answer then carries IsSuccess 0 and SurgeryInformId -1.
            Exec("DELETE FROM SURGERY_CLASS");
            XElement answer = Answer(new Service().CreateSurgeryInform(SurgeryXml("30")));

            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            Assert.Equal("-1", (string)answer.Element("SurgeryInformId"));
            // None of the three refusals may leave a request row behind.
            Assert.Equal(0, Rows("SELECT * FROM IN_SURGERY_REQ").Count);
        }

        [Fact]
        public void ChangeSurgeryStatusSetsTheRequestsStatus()
        {
            string informId = CreateSurgery();

            // Status 4 is accepted and written to REQ_STATUS. Status 2 is rejected and the unknown
            // inform 999 is reported, and neither rejected call changes the stored 4.
            Assert.Equal("1", (string)Answer(new Service().ChangeSurgeryStatus(informId, "4")).Element("IsSuccess"));
            Assert.Equal(4L, Rows("SELECT REQ_STATUS FROM IN_SURGERY_REQ")[0][0]);
            Assert.Equal("入参Status不正确", (string)Answer(new Service().ChangeSurgeryStatus(informId, "2")).Element("ErrMsg"));
            Assert.Equal("没有查询到手术信息，请确定入参SurgeryInformId是否正确", (string)Answer(new Service().ChangeSurgeryStatus("999", "3")).Element("ErrMsg"));
            Assert.Equal(4L, Rows("SELECT REQ_STATUS FROM IN_SURGERY_REQ")[0][0]);
        }

        [Fact]
        public void ChangeSurgeryStatusWithOperatorRecordsWhoConfirmedAndWhen()
        {
            string informId = CreateSurgery();

            // The request's Status 1 is expected to become REQ_STATUS 3, with ChangeDocId and
            // ChangeTime stored as the end doctor and end time. The same request with Status 3 is
            // rejected.
            XElement answer = Answer(new Service().ChangeSurgeryStatusWithOperator("<root><Status>1</Status><SurgeryInformId>" + informId
                + "</SurgeryInformId><ChangeDocId>DOC9</ChangeDocId><ChangeTime>2026-03-05 12:00:00</ChangeTime></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            var req = Rows("SELECT * FROM IN_SURGERY_REQ")[0];
            Assert.Equal(3L, req["REQ_STATUS"]);
            Assert.Equal("DOC9", req["SUR_END_DOC"]);
            Assert.Equal(new DateTime(2026, 3, 5, 12, 0, 0), req["SUR_END_TIME"]);
            Assert.Equal("入参Status不正确", (string)Answer(new Service().ChangeSurgeryStatusWithOperator("<root><Status>3</Status><SurgeryInformId>" + informId
                + "</SurgeryInformId><ChangeDocId>DOC9</ChangeDocId><ChangeTime>2026-03-05 12:00:00</ChangeTime></root>")).Element("ErrMsg"));
        }

        [Fact]
        public void GetInBillRecordsByInOrderIdAnswersWellFormedForANameWithAnAmpersand()
        {
            // The charge name holds an ampersand. XElement.Parse of the answer succeeds only if
            // the service escapes it, and the parsed value must read back unchanged.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE) VALUES (1, '清创&缝合', 80)");
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, PAT_IN_HOS_ID, IN_ORDER_ID, CHARGE_PRICE_ID, PRICE, QUANTITY, AMOUNT, GET_AMOUNT) VALUES (1, 30, 41, 1, 80, 1, 80, 80)");

            XElement answer = Answer(new Service().GetInBillRecordsByInOrderId("41"));

            Assert.Equal("清创&缝合", (string)answer.Element("InBillRecors").Element("InBillRecord").Element("ChargePriceName"));
        }

        [Fact]
        public void GetInBillRecordsByInOrderIdListsTheOrdersRecordsAndTheirTotal()
        {
            // Orders 41 and 42 are requested and order 43 is not. Record 1 leaves PREFER_AMOUNT
            // and GET_AMOUNT unset.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE) VALUES (1, '手术费', 800), (2, '麻醉费', 300)");
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, PAT_IN_HOS_ID, IN_ORDER_ID, CHARGE_PRICE_ID, PRICE, QUANTITY, AMOUNT) VALUES (1, 30, 41, 1, 800, 1, 800)");
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, PAT_IN_HOS_ID, IN_ORDER_ID, CHARGE_PRICE_ID, PRICE, QUANTITY, AMOUNT, PREFER_AMOUNT, GET_AMOUNT)"
                + " VALUES (2, 30, 42, 2, 300, 1, 300, 49.5, 250.5), (3, 30, 43, 2, 300, 1, 300, 0, 300)");

            // The trailing comma in "41,42," must be tolerated and yield only the two orders'
            // records, with order 42's 麻醉费 last.
            XElement answer = Answer(new Service().GetInBillRecordsByInOrderId("41,42,"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            Assert.Equal(2, answer.Element("InBillRecors").Elements("InBillRecord").Count());
            Assert.Equal("麻醉费", (string)answer.Element("InBillRecors").Elements("InBillRecord").Last().Element("ChargePriceName"));
            // The expected 1050.5 is 800 + 300 − 49.5, which also equals 800 + 250.5; order 43's
            // 300 is left out. An empty id list is refused with 入参错误.
            Assert.Equal("1050.5", (string)answer.Element("Amount"));
            Assert.Equal("入参错误", (string)Answer(new Service().GetInBillRecordsByInOrderId("")).Element("ErrMsg"));
        }
    }
}
