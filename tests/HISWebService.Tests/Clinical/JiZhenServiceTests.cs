/*
 * Drives ExecInPatsSaveJz, which admits an outpatient to the ward of a chosen department. The
 * constructor seeds user U1 in hospital H1, two sexes, departments K1 and K2 with only K1 owning
 * ward W1, and outpatient 5. Save builds the request from user, outpatient and department ids,
 * with defaults that succeed. Ok asserts IsSuccess "1" and returns PatInHosCode. The tests cover a
 * first admission and every row it writes, readmission under the old code, refusals in order, and
 * a pre-save SQL check injected through ConfigIn.xml.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.JiZhenService.JiZhenService;

namespace HISWebService.Tests.Clinical
{
    public class JiZhenServiceTests : TestDatabase
    {
        public JiZhenServiceTests()
        {
            // Hospital H1 here is what the admission row carries as HOSPITAL_ID.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'E1', 'H1')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女')");
            // K2 has no ward, which is why admitting to it is refused.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('K1', '内科'), ('K2', '外科')");
            Exec("INSERT INTO WARD (WARD_ID, WARD_NAME, UNIT_DEPT_ID) VALUES ('W1', '内科一病区', 'K1')");
            // The patient's contact becomes LINKMAN on a first admission, and the female sex is
            // used by the ward limits.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, CHARGE_CLASS_ID, PAT_CONTACTS, PAT_CONTACTS_TEL_PHONE)"
                + " VALUES (5, 'C005', '王芳', 2, '1985-01-02 00:00:00', '440101198501020021', 1, '李明', '139')");
        }

        private static XElement Save(string deptId = "K1", string outPatId = "5", string userSysId = "U1")
        {
            return XElement.Parse(new Service().ExecInPatsSaveJz("<root><UserSysId>" + userSysId + "</UserSysId><OutPatId>" + outPatId + "</OutPatId><DeptId>"
                + deptId + "</DeptId></root>"));
        }

        private static string Ok(XElement answer)
        {
            // The service's Message is passed as the assertion text, so a failed admission shows
            // its reason.
            Assert.True((string)answer.Element("IsSuccess") == "1", (string)answer.Element("Message"));
            return (string)answer.Element("PatInHosCode");
        }

        [Fact]
        public void ExecInPatsSaveJzAdmitsTheOutPatientToTheDeptsWard()
        {
            // There are two limits, a blank ward with 100 and W1 with 500; the expected 500 shows
            // that the ward's own row wins over the blank one.
            Exec("INSERT INTO PREPAY_LIMIT (WARD_ID, CHARGE_CLASS_ID, PREPAY_LIMIT) VALUES ('', -1, 100), ('W1', -1, 500)");
            // This result is expected to be copied into NUCLEIC_ACID_DETECTION_ZY under the new
            // admission.
            Exec("INSERT INTO NUCLEIC_ACID_DETECTION (OUT_PAT_ID, BAR_CODE, DETECTION_RESULT, DETECTION_STATUS, RESULT_TIME) VALUES (5, 'N01', '阴性', 1, '2030-01-01 08:00:00')");

            string code = Ok(Save());

            // With no earlier stay, the first admission code is "00000001".
            Assert.Equal("00000001", code);
            var inPat = Rows("SELECT * FROM IN_PATS WHERE OUT_PAT_ID = 5")[0];
            Assert.Equal("王芳", inPat["IN_PAT_NAME"]);
            Assert.Equal(1L, inPat["TREAT_TIMES"]);
            Assert.Equal(1L, inPat["IN_HOS_STATUS"]);
            var patIn = Rows("SELECT * FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_CODE = @p0", code)[0];
            Assert.Equal(inPat["IN_PAT_ID"], patIn["IN_PAT_ID"]);
            Assert.Equal(5L, patIn["OUT_PAT_ID"]);
            Assert.Equal("W1", patIn["PAT_WARD_ID"]);
            Assert.Equal("K1", patIn["PAT_CLINIC_ID"]);
            Assert.Equal(1L, patIn["PAT_IN_STATUS"]);
            Assert.Equal(1001L, patIn["PAT_STATUS"]);
            Assert.Equal(-1L, patIn["BED_ID"]);
            Assert.Equal("H1", patIn["HOSPITAL_ID"]);
            Assert.Equal("李明", patIn["LINKMAN"]);
            // Only the suffix is checked, since the age number depends on the day the test runs.
            Assert.EndsWith("岁", (string)patIn["PAT_AGE"]);
            var extended = Rows("SELECT * FROM PAT_IN_HOS_EXTENDED WHERE PAT_IN_HOS_ID = @p0", patIn["PAT_IN_HOS_ID"])[0];
            Assert.Equal(500m, Convert.ToDecimal(extended["PREPAY_LIMIT"]));
            Assert.Equal(2L, extended["NURSING_CLASS"]);
            Assert.Equal("K1", extended["PAT_IN_CLINIC_ID"]);
            var message = Rows("SELECT * FROM MESSAGE_RECORD")[0];
            Assert.Equal("W1", message["DEPT_ID"]);
            // The notice goes to ward W1 and is built from the department name, the patient name
            // and the SEX table's name.
            Assert.Equal("有《内科》新入院患者：王芳,性别：女", message["MESSAGE_CONTENT"]);
            Assert.Equal("阴性", Rows("SELECT DETECTION_RESULT FROM NUCLEIC_ACID_DETECTION_ZY WHERE PAT_IN_HOS_ID = @p0", patIn["PAT_IN_HOS_ID"])[0][0]);
        }

        [Fact]
        public void ExecInPatsSaveJzReadmitsADischargedPatientUnderTheSameCode()
        {
            // Stay 30 has PAT_IN_STATUS 2 and a discharge row, and readmitting it reuses code
            // Z0030.
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX, BIRTHDATE, TREAT_TIMES) VALUES (8, 5, '王芳', 2, '1985-01-02 00:00:00', 1)");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, PAT_IN_TIME, PAT_IN_STATUS, PAT_AGAIN_IN_TIMES)"
                + " VALUES (30, 'Z0030', 8, 5, '2024-03-01 08:00:00', 2, 1)");
            Exec("INSERT INTO PAT_OUT_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, PAT_IN_TIME, LINKMAN) VALUES (30, 'Z0030', 8, '2024-03-01 08:00:00', '张三')");

            Assert.Equal("Z0030", Ok(Save()));

            // The new admission is picked out by excluding the old id 30.
            var patIn = Rows("SELECT * FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID <> 30")[0];
            Assert.Equal("Z0030", patIn["PAT_IN_HOS_CODE"]);
            Assert.Equal(8L, patIn["IN_PAT_ID"]);
            // PAT_AGAIN_IN_TIMES goes from 1 to 2, and LINKMAN is taken from the discharge row,
            // not from the outpatient's contact.
            Assert.Equal(2L, patIn["PAT_AGAIN_IN_TIMES"]);
            Assert.Equal("张三", patIn["LINKMAN"]);
            Assert.Equal(2L, Rows("SELECT TREAT_TIMES FROM IN_PATS WHERE IN_PAT_ID = 8")[0][0]);
            // The existing IN_PATS row is reused, with TREAT_TIMES 1 raised to 2, and no new row
            // is added.
            Assert.Equal(1, Rows("SELECT * FROM IN_PATS").Count);

            //已在院的不能再入院
            Assert.Equal("该患者已经在院，不能重复办理入院！", (string)Save().Element("Message"));
            // The refused attempt adds nothing: only the old stay and the new one remain.
            Assert.Equal(2, Rows("SELECT * FROM PAT_IN_HOSPITAL").Count);
        }

        [Fact]
        public void ExecInPatsSaveJzRefusesWhatItCannotAdmit()
        {
            // The checks run in turn: an unknown user, an unknown outpatient 6, then K2, which has
            // no ward.
            Assert.Equal("未获取到操作人员信息", (string)Save(userSysId: "NOBODY").Element("Message"));
            Assert.Equal("未获取到患者信息", (string)Save(outPatId: "6").Element("Message"));
            Assert.Equal("未获取到入院科室信息", (string)Save("K2").Element("Message"));
            // SEX_LIMIT 1 refuses this female patient.
            Exec("INSERT INTO WARD_SPECIAL (WARD_ID, SEX_LIMIT, AGE_LIMIT) VALUES ('W1', 1, 200)");
            Assert.Equal("该患者不可以到该病区进行入院治疗！", (string)Save().Element("Message"));
            // With SEX_LIMIT -1 the sex check passes, and AGE_LIMIT 14 then refuses an adult.
            Exec("UPDATE WARD_SPECIAL SET SEX_LIMIT = -1, AGE_LIMIT = 14");
            Assert.StartsWith("大于14岁患者", (string)Save().Element("Message"));
            // None of the refusals wrote an admission or an IN_PATS row.
            Assert.Equal(0, Rows("SELECT * FROM PAT_IN_HOSPITAL").Count);
            Assert.Equal(0, Rows("SELECT * FROM IN_PATS").Count);
        }

        [Fact]
        public void ExecInPatsSaveJzRunsTheHospitalsCheckBeforeSaving()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigIn.xml");
            // ReadAllText requires the file to exist; the saved text is put back in finally.
            string saved = File.ReadAllText(path);
            // Injects a BeforeZYSavePatInHos query that returns a message or 'ok'. &lt; keeps the
            // XML valid, and the test relies on @p1 carrying the outpatient id.
            File.WriteAllText(path, saved.Replace("</Config>", "<InStoredExec><BeforeZYSavePatInHos>SELECT CASE WHEN EXISTS (SELECT 1 FROM PAT_ACCOUNT"
                + " WHERE OUT_PAT_ID = @p1 AND BALANCE &lt; 0) THEN '门诊欠费，请先缴清' ELSE 'ok' END</BeforeZYSavePatInHos></InStoredExec></Config>"));
            try
            {
                Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE) VALUES (5, 5, -20)");
                // Any result other than 'ok' comes back as the Message, and nothing is saved.
                Assert.Equal("门诊欠费，请先缴清", (string)Save().Element("Message"));
                Assert.Equal(0, Rows("SELECT * FROM PAT_IN_HOSPITAL").Count);

                Exec("UPDATE PAT_ACCOUNT SET BALANCE = 0");
                // A balance of 0 is not below 0, so the check returns 'ok' and the admission goes
                // through.
                Ok(Save());
            }
            finally
            {
                File.WriteAllText(path, saved);
            }
        }
    }
}
