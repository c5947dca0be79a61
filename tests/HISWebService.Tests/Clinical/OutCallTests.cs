/*
 * Tests the OutCall service's outpatient calling queue: queueing a register for a doctor, voiding
 * a queue entry, calling a queued patient into a room, and checking whether a fee line belongs to
 * a VIP register class. The constructor seeds a valid and a voided doctor account, a normal and a
 * VIP register class, three registers and two fee lines. Queue sends the XML request. The tests
 * read the reply's FlagSuc, ReturnValue, ReturnValue2 and ErrMsg elements along with the
 * OUT_CALL_QUEUE rows.
 */
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.OutCall.OutCall;

namespace HISWebService.Tests.Clinical
{
    public class OutCallTests : TestDatabase
    {
        public OutCallTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('DOC1', 'DOC1', 'K1', 'H1', 0), ('OLD', 'OLD', 'K1', 'H1', 1)");
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, FLAG_VIP) VALUES (1, '普通', 0), (2, 'VIP', 1)");
            // Registers 11 and 12 are valid and point to invoices 101 and 102. Register 13 is
            // voided with invoice -1, and queueing it is expected to fail.
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, DEPT_ID, REGISTER_CLASS_ID, INVOICE_ID, FLAG_INVALID) VALUES (11, 5, 'K1', 1, 101, 0),"
                + " (12, 6, 'K1', 2, 102, 0), (13, 7, 'K1', 1, -1, 1)");
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, OUT_PAT_ID) VALUES (1001, 101, 5), (1002, 102, 6)");
        }

        private static XElement Queue(string registerId, string docId = "DOC1")
        {
            // Room 3 is fixed here; the queue row keeps it until OutCallPlay changes ROOM_ID.
            return XElement.Parse(new Service().PatCutInQueueForMz("<data><OutDocId>" + docId + "</OutDocId><RegisterId>" + registerId + "</RegisterId><RoomId>3</RoomId></data>"));
        }

        [Fact]
        public void PatCutInQueueForMzNumbersTheDoctorsQueueOncePerRegister()
        {
            XElement first = Queue("11");
            XElement second = Queue("12");

            Assert.Equal("1", (string)first.Element("FlagSuc"));
            // ReturnValue2 is the place in the doctor's queue: the first register gets 1 and the
            // second gets 2. Queueing register 11 again returns the same QUEUE_ID and adds no row.
            Assert.Equal("1", (string)first.Element("ReturnValue2"));
            Assert.Equal("2", (string)second.Element("ReturnValue2"));
            var row = Rows("SELECT * FROM OUT_CALL_QUEUE WHERE QUEUE_ID = @p0", (string)second.Element("ReturnValue"))[0];
            Assert.Equal(6L, row["OUT_PAT_ID"]);
            Assert.Equal("DOC1", row["DOC_ID"]);
            Assert.Equal("K1", row["DEPT_ID"]);
            Assert.Equal("3", row["ROOM_ID"]);
            Assert.Equal((string)first.Element("ReturnValue"), (string)Queue("11").Element("ReturnValue"));
            Assert.Equal(2, Rows("SELECT * FROM OUT_CALL_QUEUE").Count);
        }

        [Fact]
        public void PatCutInQueueForMzNeedsAValidDoctorAndRegister()
        {
            Assert.Equal("获取工作人员系统账号信息模型失败！", (string)Queue("11", "NOBODY").Element("ErrMsg"));
            Assert.Equal("工作人员系统账号信息已经作废！", (string)Queue("11", "OLD").Element("ErrMsg"));
            XElement invalid = Queue("13");
            Assert.Equal("0", (string)invalid.Element("FlagSuc"));
            Assert.Equal("患者排队失败!", (string)invalid.Element("ErrMsg"));
            Assert.Equal("挂号记录不存在或已作废", (string)invalid.Element("ReturnValue2"));
            Assert.Equal(0, Rows("SELECT * FROM OUT_CALL_QUEUE").Count);
        }

        [Fact]
        public void ModifyMzQueueForInvalidTakesThePatientOutOfTheQueue()
        {
            string queueId = (string)Queue("11").Element("ReturnValue");

            Assert.Equal("1", (string)XElement.Parse(new Service().ModifyMzQueueForInvalid("<data><ID>" + queueId + "</ID></data>")).Element("FlagSuc"));
            // Voiding sets FLAG_INVALID, and voiding the same entry again is expected to fail.
            Assert.True((bool)Rows("SELECT FLAG_INVALID FROM OUT_CALL_QUEUE")[0][0]);
            Assert.Equal("门诊队列作废失败!", (string)XElement.Parse(new Service().ModifyMzQueueForInvalid("<data><ID>" + queueId + "</ID></data>")).Element("ErrMsg"));
        }

        [Fact]
        public void OutCallPlayCallsTheQueuedPatientIntoTheRoom()
        {
            Queue("11");

            // Only register 11 is queued, so this call succeeds, while the later call naming
            // outpatient 6 and register 12 fails.
            XElement answer = XElement.Parse(new Service().OutCallPlay("5", "5", "11", "DOC1", ""));

            Assert.Equal("1", (string)answer.Element("FlagSuc"));
            var row = Rows("SELECT * FROM OUT_CALL_QUEUE")[0];
            Assert.Equal(1L, row["QUEUE_STATUS"]);
            Assert.Equal("5", row["ROOM_ID"]);
            Assert.Equal("DOC1", row["CALL_DOC_ID"]);
            // A successful call sets QUEUE_STATUS and CALL_TIMES to 1 and records the calling
            // doctor and room 5.
            Assert.Equal(1L, row["CALL_TIMES"]);
            Assert.Equal("叫号失败!", (string)XElement.Parse(new Service().OutCallPlay("5", "6", "12", "DOC1", "")).Element("ErrMsg"));
        }

        [Fact]
        public void CheckOutPatIsVipLooksAtTheRegisterClassOfTheFeesInvoice()
        {
            Assert.Equal("1", (string)XElement.Parse(new Service().CheckOutPatIsVip("", "6", "1002", "")).Element("ReturnValue"));
            Assert.Equal("0", (string)XElement.Parse(new Service().CheckOutPatIsVip("", "5", "1001", "")).Element("ReturnValue"));
            Assert.Equal("0", (string)XElement.Parse(new Service().CheckOutPatIsVip("", "5", "1002", "")).Element("ReturnValue"));
            Assert.Equal("0", (string)XElement.Parse(new Service().CheckOutPatIsVip("", "5", "x", "")).Element("FlagSuc"));
        }
    }
}
