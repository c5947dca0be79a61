/*
 * Exercises the NorleRio service's bed calls against the test database. ExecAddBedInfos creates or
 * re-enables a bed for an operator account and links it to an outside bed id. ExecSetBed moves an
 * admitted patient into a bed. Each test seeds rows with Exec, sends an XML request built by
 * string concatenation through AddBed or SetBed, and parses the XML reply. It then reads the
 * tables back with Rows to check what the service wrote, and that a refused request writes
 * nothing.
 */
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.NorleRioService.NorleRioService;

namespace HISWebService.Tests.Clinical
{
    public class NorleRioServiceTests : TestDatabase
    {
        public NorleRioServiceTests()
        {
            // Operator U1 belongs to department D1 and hospital H1. The add-bed tests expect these
            // values on the BED row's HOSPITAL_ID and the log's OPERATOR_DEPT_ID, and expect any
            // other UserSysId to be refused.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'D1', 'H1')");
        }

        /// <summary>
        /// The request always uses bed class 2 and ward W1. bedNum is the local bed number and
        /// yyBedId is the outside id stored in HIS_BED_VS_YY_BED. Values are concatenated
        /// unescaped, so they must not contain XML markup.
        /// </summary>
        private static XElement AddBed(string bedNum, string yyBedId, string userSysId = "U1")
        {
            return XElement.Parse(new Service().ExecAddBedInfos("<root><BedNum>" + bedNum + "</BedNum><BedId>" + yyBedId + "</BedId><BedClassId>2</BedClassId>"
                + "<WardId>W1</WardId><UserSysId>" + userSysId + "</UserSysId></root>"));
        }

        private static XElement SetBed(int bedId, string wardId)
        {
            // Asks to place outpatient 5 in the given bed and ward as user U1; Admitted seeds that
            // patient in ward W1 only.
            return XElement.Parse(new Service().ExecSetBed("<root><BedId>" + bedId + "</BedId><WardId>" + wardId + "</WardId><OutPatId>5</OutPatId><UserSysId>U1</UserSysId></root>"));
        }

        [Fact]
        public void ExecAddBedInfosCreatesTheBedAndMapsItToTheElderCareBed()
        {
            XElement answer = AddBed("12", "YY-12");

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            string bedId = (string)answer.Element("HISBedId");
            var bed = Rows("SELECT * FROM BED WHERE BED_ID = @p0", bedId)[0];
            Assert.Equal("W1", bed["WARD_ID"]);
            Assert.Equal("H1", bed["HOSPITAL_ID"]);
            // The bed number string "12" is expected back as the numeric BED_ORDER_NO 12.
            Assert.Equal(12L, bed["BED_ORDER_NO"]);
            Assert.Equal(0L, bed["BED_STATUS"]);
            Assert.Equal(bedId, Rows("SELECT BED_ID FROM HIS_BED_VS_YY_BED WHERE YY_BED_ID = 'YY-12'")[0][0].ToString());
            Assert.Equal(1, Rows("SELECT * FROM BED_SPECIAL WHERE BED_ID = @p0", bedId).Count);
            var log = Rows("SELECT * FROM BED_MAINTENANCE_LOG WHERE BED_ID = @p0", bedId)[0];
            Assert.Equal(1L, log["OPERATE_TYPE_ID"]);
            Assert.Equal("D1", log["OPERATOR_DEPT_ID"]);
        }

        [Fact]
        public void ExecAddBedInfosRefusesADuplicateNumberAndReenablesAnInvalidatedBed()
        {
            string bedId = (string)AddBed("12", "YY-12").Element("HISBedId");

            XElement duplicate = AddBed("12", "YY-99");
            Assert.Equal("0", (string)duplicate.Element("IsSuccess"));
            Assert.Equal("床位号重复！", (string)duplicate.Element("ErrMsg"));
            Assert.Equal(0, Rows("SELECT * FROM HIS_BED_VS_YY_BED WHERE YY_BED_ID = 'YY-99'").Count);

            // While the bed is valid, a second add with number 12 is refused as a duplicate. Once
            // the bed is flagged invalid, the same add must reuse the old BED_ID and clear the
            // flag instead of inserting a second bed.
            Exec("UPDATE BED SET FLAG_INVALID = 1 WHERE BED_ID = @p0", bedId);
            XElement again = AddBed("12", "YY-12");
            Assert.Equal(bedId, (string)again.Element("HISBedId"));
            Assert.Equal(1, Rows("SELECT * FROM BED").Count);
            Assert.False((bool)Rows("SELECT FLAG_INVALID FROM BED")[0][0]);
        }

        [Fact]
        public void ExecAddBedInfosRefusesAnUnknownOperator()
        {
            XElement answer = AddBed("12", "YY-12", "NOBODY");

            Assert.Equal("UserSysId输入不正确", (string)answer.Element("ErrMsg"));
            Assert.Equal(0, Rows("SELECT * FROM BED").Count);
        }

        private static void Admitted()
        {
            // Admission 30 for outpatient 5 in ward W1 starts with BED_ID -1, and the refusal test
            // checks that it stays -1.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, OUT_PAT_ID, PAT_WARD_ID, BED_ID, PAT_IN_STATUS) VALUES (30, 5, 'W1', -1, 1)");
            // Bed 3 has BED_STATUS 0 and bed 4 has 1; the tests expect bed 3 to be accepted and
            // bed 4 to be refused as not empty.
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO, BED_STATUS) VALUES (3, 'W1', '3', 0), (4, 'W1', '4', 1)");
        }

        [Fact]
        public void ExecSetBedPutsThePatientInTheEmptyBed()
        {
            Admitted();

            XElement answer = SetBed(3, "W1");

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            var pat = Rows("SELECT BED_ID, PAT_IN_BED_STATUS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 30")[0];
            Assert.Equal(3L, pat["BED_ID"]);
            Assert.Equal(1L, pat["PAT_IN_BED_STATUS"]);
            var bed = Rows("SELECT BED_STATUS, BED_PAT_IN_ID FROM BED WHERE BED_ID = 3")[0];
            Assert.Equal(1L, bed["BED_STATUS"]);
            Assert.Equal(30L, bed["BED_PAT_IN_ID"]);
            var use = Rows("SELECT * FROM BED_USE_RECORD")[0];
            Assert.Equal(3L, use["BED_ID"]);
            Assert.Equal(30L, use["BED_PAT_IN_ID"]);
            Assert.Equal("医养入院", use["MEMO"]);
        }

        [Fact]
        public void ExecSetBedRefusesAnOccupiedBedOrAnotherWard()
        {
            Admitted();

            Assert.Equal("目标床位不是空床！", (string)SetBed(4, "W1").Element("ErrMsg"));
            // Ward W2 is refused because admission 30 is in W1, so the requested ward must match
            // the patient's PAT_WARD_ID.
            Assert.Equal("未找到入院登记信息或不是该病区的患者！", (string)SetBed(3, "W2").Element("ErrMsg"));
            // Neither refusal may move the patient or write a bed use record.
            Assert.Equal(-1L, Rows("SELECT BED_ID FROM PAT_IN_HOSPITAL")[0][0]);
            Assert.Equal(0, Rows("SELECT * FROM BED_USE_RECORD").Count);
        }
    }
}
