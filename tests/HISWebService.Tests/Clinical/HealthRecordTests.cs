/*
 * Exercises service operation "2001", which registers a patient, from request to stored rows. Each
 * test calls Create, which swaps the Content section of the config file, posts one fixed patient
 * XML and parses the reply's output element. The constructor seeds the system user that the
 * Content section names. The tests then check a full registration, refusal of a card already in
 * use, automatic numbering of an empty card, returning an existing patient by ID card, and refusal
 * when the user is missing or unknown.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.HealthRecord.HealthRecord;

namespace HISWebService.Tests.Clinical
{
    public class HealthRecordTests : TestDatabase
    {
        public HealthRecordTests()
        {
            // Registration succeeds only when the configured HealthRecordUserSysId matches this
            // row; the last test shows that an unknown id is refused.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('QJK', 'QJK', 'D1', 'H1')");
        }

        /// <summary>
        /// 临时换 Config/ConfigContent.xml 的 Content 节调用建档
        /// </summary>
        private static XElement Create(string content, string cardNo, string idCardNo = "440101199005060012", string isCreateCard = "0")
        {
            // The config path is resolved under the test binary's base directory, so the file
            // written here is the one the service sees during the call.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigContent.xml");
            // Holds the earlier contents, or null if the file did not exist, so that finally can
            // either restore it or delete it and the next test starts from the prior state.
            string saved = File.Exists(path) ? File.ReadAllText(path) : null;
            // The whole file is replaced, so only the Content given by the caller is in effect for
            // this call.
            File.WriteAllText(path, "<Config><Content>" + content + "</Content></Config>");
            try
            {
                string data = new XElement("data", new XElement("CardNo", cardNo), new XElement("CardType", "1"), new XElement("PatName", "李小明"),
                    new XElement("Sex", "男"), new XElement("BirthDate", "1990-05-06"), new XElement("IdCardNo", idCardNo), new XElement("Address", "广州市天河路1号"),
                    new XElement("PostCode", "510000"), new XElement("Company", "广州机床厂"), new XElement("Telphone", "13800000000"),
                    new XElement("ChargeClassId", "2"), new XElement("IsCreateCard", isCreateCard)).ToString();
                string answer = new Service().HealthRecordCommService("2001", data);
                // Parsing starts at the first "<output>", so anything that comes before that
                // element in the reply is skipped; a reply without it makes Substring throw.
                return XElement.Parse(answer.Substring(answer.IndexOf("<output>")));
            }
            finally
            {
                // Runs even when the call or the parse throws, so a failing test cannot leave its
                // Content behind.
                if (saved == null)
                {
                    File.Delete(path);
                }
                else
                {
                    File.WriteAllText(path, saved);
                }
            }
        }

        /// <summary>
        /// This is the smallest Content that works: only the user id, which the last test shows is
        /// required.
        /// </summary>
        private const string User = "<HealthRecordUserSysId>QJK</HealthRecordUserSysId>";

        [Fact]
        public void HealthRecordCommServiceCreatesThePatientWithCardAndAccount()
        {
            XElement answer = Create(User, "Q001");

            // A ReturnValue of "1" marks success; the refusal test expects "101".
            Assert.Equal("1", (string)answer.Element("ReturnValue"));
            string patId = (string)answer.Element("PatId");
            var pat = Rows("SELECT * FROM OUT_PAT WHERE OUT_PAT_ID = @p0", patId)[0];
            Assert.Equal("李小明", pat["PAT_NAME"]);
            // The request's sex text is stored as the integer 1.
            Assert.Equal(1L, pat["SEX"]);
            // Address and company are stored in their own tables and linked from the patient row
            // by id.
            Assert.Equal("广州市天河路1号", Rows("SELECT ADDRESS_NAME FROM ADDRESS WHERE ADDRESS_ID = @p0", pat["ADDRESS_ID"])[0][0]);
            Assert.Equal("广州机床厂", Rows("SELECT COMPANY_NAME FROM COMPANY WHERE COMPANY_ID = @p0", pat["COMPANY_ID"])[0][0]);
            var card = Rows("SELECT * FROM OUT_CARDS WHERE OUT_PAT_ID = @p0", patId)[0];
            Assert.Equal("Q001", card["OUT_CARD_NO"]);
            Assert.True((bool)card["FLAG_MASTER_CARD"]);
            // The account row must match both the patient and the account id saved on the patient.
            Assert.Equal(1, Rows("SELECT * FROM PAT_ACCOUNT WHERE OUT_PAT_ID = @p0 AND PAT_ACCOUNT_ID = @p1", patId, pat["PAT_ACCOUNT_ID"]).Count);
        }

        [Fact]
        public void HealthRecordCommServiceRefusesACardInUseAndNumbersAnEmptyCard()
        {
            Create(User, "Q001");

            XElement again = Create(User, "Q001");
            // Reusing card Q001 returns 101 with a message, and no second patient row is written.
            Assert.Equal("101", (string)again.Element("ReturnValue"));
            Assert.Equal("该卡已经创建患者信息", (string)again.Element("ErrMsg"));
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT").Count);

            //群健康卡号前加 L，医院卡用院内卡号
            Assert.Equal("L0000000001", (string)Create(User, "").Element("OutPatCode"));
            Assert.Equal("0000000002", (string)Create(User, "", isCreateCard: "1").Element("OutPatCode"));
        }

        [Fact]
        public void HealthRecordCommServiceReturnsTheNewestCardOfTheIdCardWhenSoConfigured()
        {
            // The flag is appended to the user id so that both settings are in effect.
            string config = User + "<IsReturnCardInfoByPatIdCard>1</IsReturnCardInfoByPatIdCard>";
            string patId = (string)Create(config, "Q001").Element("PatId");
            // Adds a second card for the same patient with a much later CREATE_TIME, which makes
            // it the newest card.
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, CREATE_TIME) VALUES (90, 'Q002', 1, @p0, '2099-01-01 00:00:00')", patId);

            // A new card number with the same default ID card gives back the existing PatId and
            // the newest card, Q002, rather than Q003, and adds no patient row.
            XElement answer = Create(config, "Q003");

            Assert.Equal("1", (string)answer.Element("ReturnValue"));
            Assert.Equal(patId, (string)answer.Element("PatId"));
            Assert.Equal("Q002", (string)answer.Element("OutPatCode"));
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT").Count);
        }

        [Fact]
        public void HealthRecordCommServiceNeedsAConfiguredExistingUser()
        {
            // Empty Content fails at the missing user id; StartsWith allows the message to go on
            // with more text.
            Assert.StartsWith("未配置医生Id", (string)Create("", "Q001").Element("ErrMsg"));
            Assert.StartsWith("没有此医生", (string)Create("<HealthRecordUserSysId>NOBODY</HealthRecordUserSysId>", "Q001").Element("ErrMsg"));
            // Neither refusal writes a patient.
            Assert.Equal(0, Rows("SELECT * FROM OUT_PAT").Count);
        }
    }
}
