/*
 * Tests the PatMTCApi page by posting JSON over HTTP to a host started by the Pages fixture, with
 * the operation chosen by the type query parameter. The fixture opens the listener once for the
 * class and closes it after the class's tests. Each test seeds users, sex codes and patients,
 * posts with Post, and checks the JSON reply's isSuccess, errMsg and ids against the rows written.
 * The calls covered are patient lookup by card or ID card, patient and card creation, and an
 * admission application sent as URL-encoded JSON.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZYHISBLLComm;

namespace HISWebService.Tests.CybeNixService
{
    /// <summary>
    /// PatMTCApi 页面：经宿主程序的页面地址（ASP.NET 运行时）按 ?type= 请求
    /// </summary>
    public class PatMTCApiTests : TestDatabase, IClassFixture<PatMTCApiTests.Pages>
    {
        /// <summary>
        /// 本类的测试期间宿主程序在 8823 端口应答页面；站点为仓库根目录（web.config 在此，程序在其 bin 中）
        /// </summary>
        public class Pages : IDisposable
        {
            /// <summary>
            /// The site root is three directories above the test binaries' base directory;
            /// Program.OpenPages serves it on port 8823, which Post's URL must match.
            /// </summary>
            private readonly HttpListener listener = Program.OpenPages("8823", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..")));

            public void Dispose()
            {
                listener.Close();
            }
        }

        public PatMTCApiTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'D1', 'H1')");
            // Sex ids 1, 2 and 9 are seeded; the create test sends sex "1" and expects SEX 2 in
            // OUT_PAT.
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女'), (9, '未知性别')");
        }

        private static JObject Post(string type, string body)
        {
            // UTF-8 is set on the client and in the Content-Type header so the Chinese text in
            // bodies and replies survives the round trip.
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers.Add("Content-Type", "application/json; charset=utf-8");
            // UploadString posts the body and the whole reply is parsed as one JSON object; an
            // error HTTP status makes WebClient throw a WebException instead.
            return JObject.Parse(client.UploadString("http://127.0.0.1:8823/PatMTCApi.aspx?type=" + type, body));
        }

        private static void Patient(int id, string cardNo, int cardType, string idCard)
        {
            // The patient id also serves as the account id and the card id, and one card is
            // written with the given number and type.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_ACCOUNT_ID, PAT_NAME, PAT_IDCARD) VALUES (@p0, @p1, @p0, '王芳', @p2)", id, cardNo, idCard);
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID) VALUES (@p0, @p1, @p2, @p0, @p0)", id, cardNo, cardType);
        }

        private static string Query(string cardNo, string cardType, string idCardNo)
        {
            // The anonymous type's property names become the JSON keys cardNo, cardType and
            // idCardNo.
            return JsonConvert.SerializeObject(new { cardNo, cardType, idCardNo });
        }

        /// <summary>
        /// 建档入参；outPatId 为 -1 时建新患者
        /// </summary>
        private static string Create(string cardNo, string cardType, string outPatId = "-1", string userSysId = "U1")
        {
            // The demographic fields are fixed; only the card, type, outPatId and user vary
            // between tests.
            return JsonConvert.SerializeObject(new
            {
                userSysId, outPatId, cardNo, cardType, town = "", patName = "李小明", sex = "1", birthDate = "1990-05-06", address = "济宁市红星路1号",
                city = "", idCardNo = "370800199005060012", company = "", telphone = "13800000000", postCode = "272000", chargeClassId = "2",
                patContacts = "李大明", nationId = "1", nativePlace = "", province = "", country = "中国"
            });
        }

        [Fact]
        public void QueryPatInfoPrefersTheIdCardAndDecryptsMobileCards()
        {
            // Patient 5 has card C005 of type 1 and ID card 110. Patient 6 has type 3 card
            // 0000000006 and ID card 220.
            Patient(5, "C005", 1, "110");
            Patient(6, "0000000006", 3, "220");

            Assert.Equal("5", (string)Post("queryPatInfo", Query("C005", "1", ""))["outPatId"]);
            //卡与身份证不是同一人时以身份证为准
            Assert.Equal("6", (string)Post("queryPatInfo", Query("C005", "1", "220"))["outPatId"]);
            // A type 3 card number is sent encrypted with CardNoEncryptForMobile and must be
            // decrypted back to the stored number to find patient 6.
            Assert.Equal("6", (string)Post("queryPatInfo", Query(new CardNoEncryptForMobile().Encrypt("0000000006"), "3", ""))["outPatId"]);
            // An unknown card is not an error: the reply succeeds with outPatId -1.
            JObject none = Post("queryPatInfo", Query("C999", "1", ""));
            Assert.Equal("1", (string)none["isSuccess"]);
            Assert.Equal("-1", (string)none["outPatId"]);
        }

        [Fact]
        public void QueryPatInfoRefusesNoCardNorIdCardAndABadMobileCard()
        {
            JObject empty = Post("queryPatInfo", Query("", "1", ""));
            // "12X" fails the encryption check applied to type 3 cards.
            JObject bad = Post("queryPatInfo", Query("12X", "3", ""));

            Assert.Equal("0", (string)empty["isSuccess"]);
            Assert.Contains("卡号与身份证号不能同时为空", (string)empty["errMsg"]);
            Assert.Contains("不符合加密规则", (string)bad["errMsg"]);
        }

        [Fact]
        public void CreatOutPatInfoWritesThePatientHisCardAndAccount()
        {
            // Seeding country 156 under the name the request sends lets the service store
            // COUNTRY_ID 156.
            Exec("INSERT INTO COUNTRY (COUNTRY_ID, COUNTRY_NAME) VALUES ('156', '中国')");

            JObject answer = Post("CreatOutPatInfo", Create("A100", "1"));

            // The reply's errMsg is shown as the failure text if creation does not succeed.
            Assert.True((string)answer["isSuccess"] == "1", (string)answer["errMsg"]);
            Assert.Equal("A100", (string)answer["outCardNo"]);
            var pat = Rows("SELECT P.*, A.ADDRESS_NAME FROM OUT_PAT P JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID WHERE OUT_PAT_ID = @p0", (string)answer["outPatId"])[0];
            Assert.Equal("李小明", pat["PAT_NAME"]);
            Assert.Equal("LXM", pat["INPUT_CODE"]);
            Assert.Equal(2L, pat["SEX"]);
            Assert.Equal("156", pat["COUNTRY_ID"]);
            Assert.Equal(3L, pat["CREATE_TYPE"]);
            // CREATE_DEPT_ID comes from user U1's department D1.
            Assert.Equal("D1", pat["CREATE_DEPT_ID"]);
            Assert.Equal("济宁市红星路1号", pat["ADDRESS_NAME"]);
            var card = Rows("SELECT * FROM OUT_CARDS WHERE OUT_CARD_ID = @p0", (string)answer["outCardId"])[0];
            Assert.Equal("A100", card["OUT_CARD_NO"]);
            Assert.Equal("H1", card["HOSPITAL_ID"]);
            // Card and patient share one PAT_ACCOUNT_ID, and exactly one PAT_ACCOUNT row exists
            // for it.
            Assert.Equal(pat["PAT_ACCOUNT_ID"], card["PAT_ACCOUNT_ID"]);
            Assert.Equal(1, Rows("SELECT * FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = @p0", pat["PAT_ACCOUNT_ID"]).Count);
        }

        [Fact]
        public void CreatOutPatInfoGivesAMobileCardNumberAndAddsCardsToKnownPatients()
        {
            // An empty type 3 card number makes the service issue one. The reply returns it
            // encrypted, and decrypting it must give the stored OUT_CARD_NO.
            JObject answer = Post("CreatOutPatInfo", Create("", "3"));

            string id = (string)answer["outPatId"];
            string cardNo = (string)Rows("SELECT OUT_CARD_NO FROM OUT_CARDS WHERE OUT_PAT_ID = @p0", id)[0][0];
            Assert.Equal(cardNo, new CardNoEncryptForMobile().Decrypt((string)answer["outCardNo"]));

            // Passing an existing outPatId adds card B200 to that patient instead of creating
            // another OUT_PAT row.
            Assert.Equal(id, (string)Post("CreatOutPatInfo", Create("B200", "1", id))["outPatId"]);
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT").Count);
            Assert.Equal(2, Rows("SELECT * FROM OUT_CARDS WHERE OUT_PAT_ID = @p0", id).Count);
        }

        [Fact]
        public void CreatOutPatInfoRefusesAUsedCardOrAnUnknownUserAndWritesNothing()
        {
            Patient(5, "A100", 1, "");

            JObject used = Post("CreatOutPatInfo", Create("A100", "1"));
            JObject user = Post("CreatOutPatInfo", Create("A101", "1", "-1", "U9"));

            Assert.Equal("0", (string)used["isSuccess"]);
            Assert.Contains("该卡已经创建患者信息", (string)used["errMsg"]);
            Assert.Contains("UserSysId输入不正确", (string)user["errMsg"]);
            // Neither refusal writes a patient or an address; only the seeded patient remains.
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT").Count);
            Assert.Equal(0, Rows("SELECT * FROM ADDRESS").Count);
        }

        [Fact]
        public void ApplyInHosWritesTheApplicationFromTheUrlEncodedBody()
        {
            // The JSON is URL-encoded before posting, so the page must decode it. memo holds a
            // space and a plus sign to check that decoding keeps both.
            Func<string, string> apply = prepay => HttpUtility.UrlEncode(JsonConvert.SerializeObject(new
            {
                outPatId = "5", patientName = "王芳", sex = "女", age = "39", ageUnit = "岁", mz_DEPT_ID = "K1", ic_CARD_NO = "370800198501020028",
                out_PHONE_NO = "139", address = "济宁", othersContacts = "李四", diagnoSis_Id = "12", condition = "一般", zy_Dept_Id = "K2",
                prepay_Amount = prepay, apply_Doc_Id = "U1", profession = "工人", station = "", cashType = "自费", memo = "急 诊+"
            }));

            JObject answer = Post("ApplyInHos", apply("500"));

            Assert.Equal("1", (string)answer["isSuccess"]);
            var row = Rows("SELECT * FROM APPLICATION_ADMISSION_CARD WHERE ADMISSION_CARD_ID = @p0", (string)answer["admissionCardId"])[0];
            Assert.Equal(500m, row["PREPAY_AMOUNT"]);
            Assert.Equal("K2", row["ZY_DEPT_ID"]);
            Assert.Equal("急 诊+", row["MEMO"]);
            Assert.Equal(2L, row["ADMISSION_FROM"]);
            Assert.Equal("济宁", Rows("SELECT ADDRESS_NAME FROM ADDRESS WHERE ADDRESS_ID = @p0", row["ADDRESS_ID"])[0][0]);
            // A non-numeric prepay amount is refused and adds no second application.
            JObject bad = Post("ApplyInHos", apply("五百"));
            Assert.Equal("0", (string)bad["isSuccess"]);
            Assert.Contains("参数错误", (string)bad["errMsg"]);
            Assert.Equal(1, Rows("SELECT * FROM APPLICATION_ADMISSION_CARD").Count);
        }
    }
}
