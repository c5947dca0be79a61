/*
 * Integration tests for the patient-setting web service, each run against database tables that the
 * test seeds through Exec and reads back through Rows. Every service method takes an XML string
 * and returns an XML string, which Call parses and Ok checks, so each test goes request, service,
 * XML answer, then table asserts. PatXml, Patient, InPatient and ApplicationXml build the shared
 * requests and fixtures. A test's expected ids, codes and balances come straight from those
 * fixtures, so changing a helper's values means updating the asserts that depend on them.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZYHISBLLComm;
using Service = HISWebService.PatSetting.PatSetting;

namespace HISWebService.Tests.PatSetting
{
    public class PatSettingTests : TestDatabase
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these rows are inserted before every test.
        /// User U1 supplies the department D1 and hospital H1 that later asserts expect, and the
        /// SEX rows give the names that GetOutPatInfo returns, for example SEX 2 in Patient
        /// becoming SexName "女".
        /// </summary>
        public PatSettingTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'D1', 'H1')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女'), (9, '未知性别')");
        }

        /// <summary>
        /// Only parses the service's answer. A malformed answer, such as an unescaped ampersand,
        /// makes XElement.Parse throw, which is what the ampersand test depends on.
        /// </summary>
        private static XElement Call(string xml)
        {
            return XElement.Parse(xml);
        }

        /// <summary>
        /// Fails with the service's ErrMsg as the assertion message when IsSuccess is not "1". It
        /// returns OutPatId, which is null when the answer has no such element.
        /// </summary>
        private static string Ok(XElement answer)
        {
            Assert.True((string)answer.Element("IsSuccess") == "1", (string)answer.Element("ErrMsg"));
            return (string)answer.Element("OutPatId");
        }

        /// <summary>
        /// 建档入参；extra 为另加或改写的节点
        /// </summary>
        private static string PatXml(string cardNo, string cardType = "1", string outPatId = "-1", params object[] extra)
        {
            XElement root = new XElement("root", new XElement("UserSysId", "U1"), new XElement("CardNo", cardNo), new XElement("CardType", cardType),
                new XElement("OutPatId", outPatId), new XElement("PatName", "李小明"), new XElement("Sex", "1"), new XElement("BirthDate", "1990-05-06"),
                new XElement("IdCardNo", "440101199005060012"), new XElement("Address", "广州市天河路1号"), new XElement("PostCode", "510000"),
                new XElement("Company", "广州机床厂"), new XElement("Telphone", "13800000000"), new XElement("ChargeClassId", "2"),
                new XElement("Country", "中国"), new XElement("Province", ""), new XElement("City", ""), new XElement("Town", ""),
                new XElement("NativePlace", "广东"), new XElement("NationId", "1"), new XElement("CreateType", "5"), new XElement("PatContacts", "李大明"),
                new XElement("MainOutPatId", "7"), new XElement("IsCreateSpecialCard", ""));
            // Reads extra as name and value pairs, and a trailing unpaired item is ignored. For
            // example, extra {"UserSysId", "U9"} runs once with i = 0 and replaces U1 with U9,
            // then stops because 2 + 1 < 2 is false. A null value makes SetElementValue remove the
            // element altogether.
            for (int i = 0; i + 1 < extra.Length; i += 2)
            {
                root.SetElementValue((string)extra[i], extra[i + 1]);
            }
            return root.ToString();
        }

        /// <summary>
        /// One id is used as the account, patient and card key, so PAT_ACCOUNT_ID, OUT_PAT_ID and
        /// OUT_CARD_ID are all equal, and the card number is also stored as OUT_PAT_CODE. The
        /// balance of 50 and virtual balance of 20 are what GetOutPatInfo's asserts expect, and
        /// manageType 2 marks the patient the emergency edit accepts.
        /// </summary>
        private static void Patient(int id, string cardNo, int cardType = 1, string idCard = "", int manageType = 1, string name = "王芳")
        {
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE, VIRTUAL_BALANCE) VALUES (@p0, @p0, 50, 20)", id);
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_ACCOUNT_ID, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, MANAGE_TYPE, CHARGE_CLASS_ID)"
                + " VALUES (@p0, @p1, @p0, @p2, 2, '1985-01-02 00:00:00', @p3, '139', @p4, 1)", id, cardNo, name, idCard, manageType);
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, HOSPITAL_ID) VALUES (@p0, @p1, @p2, @p0, @p0, 'H1')", id, cardNo, cardType);
        }

        /// <summary>
        /// Builds one admitted patient: outpatient 5 with card C005, in-patient 8, ward W1,
        /// department K1, bed 3 and admission 30 with code Z0030. The admission has status 1,
        /// prepay 1000 and costs 350. The matching PAT_OUT_HOSPITAL row lets
        /// MedicalRecordOutPatInfo's discharged path find the same admission.
        /// </summary>
        private static void InPatient()
        {
            Patient(5, "C005");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX, BIRTHDATE, AGE) VALUES (8, 5, '王芳', 2, '1985-01-02 00:00:00', '39岁')");
            Exec("INSERT INTO WARD (WARD_ID, WARD_NAME) VALUES ('W1', '一病区')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME) VALUES ('K1', '0301', '内科')");
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO) VALUES (3, 'W1', '12床')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, HOSPITAL_ID, PAT_IN_TIME, PAT_WARD_ID, PAT_CLINIC_ID, BED_ID,"
                + " TOTAL_PREPAY, TOTAL_COSTS, PAT_IN_STATUS) VALUES (30, 'Z0030', 8, 5, 'H1', '2024-03-01 08:00:00', 'W1', 'K1', 3, 1000, 350, 1)");
            Exec("INSERT INTO PAT_OUT_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, PAT_IN_TIME) VALUES (30, 'Z0030', 8, '2024-03-01 08:00:00')");
        }

        [Fact]
        public void GetOutPatIdTakesTheCardBeforeTheIdCard()
        {
            Patient(5, "C005", idCard: "110");
            Patient(6, "C006", idCard: "220");

            // A card number with a card type finds patient 5 even though the ID card element is
            // empty.
            Assert.Equal("5", Ok(Call(new Service().GetOutPatId("<root><CardNo>C005</CardNo><CardType>1</CardType><IDCardNo></IDCardNo></root>"))));
            // With CardType empty, the lookup falls back to the ID card number 220 and finds
            // patient 6.
            Assert.Equal("6", Ok(Call(new Service().GetOutPatId("<root><CardNo>C006</CardNo><CardType></CardType><IDCardNo>220</IDCardNo></root>"))));
            //卡与身份证不是同一人时以卡为准
            Assert.Equal("5", Ok(Call(new Service().GetOutPatId("<root><CardNo>C005</CardNo><CardType>1</CardType><IDCardNo>220</IDCardNo></root>"))));
            // An unknown card is not an error: Ok still requires IsSuccess "1", and the id
            // returned is "-1".
            Assert.Equal("-1", Ok(Call(new Service().GetOutPatId("<root><CardNo>C999</CardNo><CardType>1</CardType><IDCardNo></IDCardNo></root>"))));
            // Card number and type both empty still resolves through the ID card alone.
            Assert.Equal("6", Ok(Call(new Service().GetOutPatId("<root><CardNo></CardNo><CardType></CardType><IDCardNo>220</IDCardNo></root>"))));
        }

        [Fact]
        public void GetOutPatIdDecryptsMobileCardsAndRejectsWrongInput()
        {
            Patient(5, "8800123", cardType: 3);
            // Card type 3 numbers travel encrypted, so the stored plain number 8800123 is matched
            // only when the request carries its encrypted form.
            string encrypted = new CardNoEncryptForMobile().Encrypt("8800123");

            Assert.NotEqual("8800123", encrypted);
            Assert.Equal("5", Ok(Call(new Service().GetOutPatId("<root><CardNo>" + encrypted + "</CardNo><CardType>3</CardType><IDCardNo></IDCardNo></root>"))));
            // Sending a plain number as type 3 fails, and ErrMsg names the encryption rule.
            XElement wrong = Call(new Service().GetOutPatId("<root><CardNo>8800124</CardNo><CardType>3</CardType><IDCardNo></IDCardNo></root>"));
            Assert.Equal("0", (string)wrong.Element("IsSuccess"));
            Assert.Contains("加密规则", (string)wrong.Element("ErrMsg"));
            // An empty card number together with an empty ID card number is rejected with a
            // message saying they cannot both be empty.
            XElement empty = Call(new Service().GetOutPatId("<root><CardNo></CardNo><CardType>1</CardType><IDCardNo></IDCardNo></root>"));
            Assert.Contains("不能同时为空", (string)empty.Element("ErrMsg"));
        }

        [Fact]
        public void CreatOutPatInfoWritesThePatientHisCardAndAccount()
        {
            // The COUNTRY row lets the Country name in PatXml resolve to COUNTRY_ID "156". The
            // POOR_PEOPLE_INFO row, keyed by PatXml's IdCardNo, is what makes PAT_TYPE_ID come out
            // as 4.
            Exec("INSERT INTO COUNTRY (COUNTRY_ID, COUNTRY_NAME) VALUES ('156', '中国')");
            Exec("INSERT INTO POOR_PEOPLE_INFO (PAT_IDCARD, DEFAULT_PAT_TYPE) VALUES ('440101199005060012', 4)");

            XElement answer = Call(new Service().CreatOutPatInfo(PatXml("A100")));

            string id = Ok(answer);
            Assert.Equal("A100", (string)answer.Element("OutCardNo"));
            var pat = Rows("SELECT P.*, A.ADDRESS_NAME, C.COMPANY_NAME, N.NATIVE_PLACE_NAME FROM OUT_PAT P JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID"
                + " JOIN COMPANY C ON C.COMPANY_ID = P.COMPANY_ID JOIN NATIVE_PLACE N ON N.NATIVE_PLACE_ID = P.NATIVE_PLACE_ID WHERE OUT_PAT_ID = " + id)[0];
            // INPUT_CODE and FULL_CODE are expected to be derived from PatName, as initials and as
            // the full spelling.
            Assert.Equal("LXM", pat["INPUT_CODE"]);
            Assert.Equal("LIXIAOMING", pat["FULL_CODE"]);
            Assert.Equal(2L, pat["SEX"]);
            Assert.Equal("156", pat["COUNTRY_ID"]);
            // PatXml sends an empty Province, and that is expected to be stored as "-1".
            Assert.Equal("-1", pat["PROVINCE_ID"]);
            Assert.Equal(4L, pat["PAT_TYPE_ID"]);
            Assert.Equal(5L, pat["CREATE_TYPE"]);
            // CREATE_DEPT_ID comes from the DEPT_ID of user U1, seeded in the constructor.
            Assert.Equal("D1", pat["CREATE_DEPT_ID"]);
            // Address, company and native place are stored as ids into their own tables, so the
            // joins above read the names back.
            Assert.Equal("广州市天河路1号", pat["ADDRESS_NAME"]);
            Assert.Equal("广州机床厂", pat["COMPANY_NAME"]);
            Assert.Equal("广东", pat["NATIVE_PLACE_NAME"]);
            var card = Rows("SELECT * FROM OUT_CARDS WHERE OUT_PAT_ID = " + id)[0];
            Assert.Equal("A100", card["OUT_CARD_NO"]);
            Assert.Equal("H1", card["HOSPITAL_ID"]);
            // The card and the patient must share one new account, and that account row must point
            // back to the patient.
            Assert.Equal(pat["PAT_ACCOUNT_ID"], card["PAT_ACCOUNT_ID"]);
            Assert.Equal(1, Rows("SELECT * FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = @p0 AND OUT_PAT_ID = @p1", card["PAT_ACCOUNT_ID"], pat["OUT_PAT_ID"]).Count);
        }

        [Fact]
        public void CreatOutPatInfoGivesAMobileCardNumberAndAddsCardsToKnownPatients()
        {
            // An empty card number with card type 3 makes the service generate the number itself.
            XElement answer = Call(new Service().CreatOutPatInfo(PatXml("", "3")));

            string id = Ok(answer);
            string cardNo = (string)Rows("SELECT OUT_CARD_NO FROM OUT_CARDS WHERE OUT_PAT_ID = " + id)[0][0];
            // The answer's OutCardNo is the encrypted form, so decrypting it must give the plain
            // number stored in OUT_CARDS.
            Assert.Equal(cardNo, new CardNoEncryptForMobile().Decrypt((string)answer.Element("OutCardNo")));

            // Passing an existing OutPatId with a new card adds card B200 to that patient instead
            // of creating a second OUT_PAT row. The two row counts below confirm this.
            Assert.Equal(id, Ok(Call(new Service().CreatOutPatInfo(PatXml("B200", "1", id)))));
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT").Count);
            Assert.Equal(2, Rows("SELECT * FROM OUT_CARDS WHERE OUT_PAT_ID = " + id).Count);
        }

        [Fact]
        public void CreatOutPatInfoRefusesAUsedCardOrAnUnknownUserAndWritesNothing()
        {
            // Card A100 is already used by patient 5, so creating it again must be refused.
            Patient(5, "A100");

            XElement used = Call(new Service().CreatOutPatInfo(PatXml("A100")));
            // User U9 has no USERS_SYS row.
            XElement user = Call(new Service().CreatOutPatInfo(PatXml("A101", "1", "-1", "UserSysId", "U9")));

            Assert.Equal("0", (string)used.Element("IsSuccess"));
            Assert.Contains("该卡已经创建患者信息", (string)used.Element("ErrMsg"));
            Assert.Contains("UserSysId输入不正确", (string)user.Element("ErrMsg"));
            // Only the seeded patient and card remain, and the empty ADDRESS table shows neither
            // refused call wrote its address.
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT").Count);
            Assert.Equal(1, Rows("SELECT * FROM OUT_CARDS").Count);
            Assert.Equal(0, Rows("SELECT * FROM ADDRESS").Count);
        }

        [Fact]
        public void CreatOutPatInfoForFYRecordsTheSpouse()
        {
            // MainOutPatId 7 from PatXml becomes the main side of the relation, and the new
            // patient becomes the auxiliary side.
            string id = Ok(Call(new Service().CreatOutPatInfoForFY(PatXml("F1"))));

            var relation = Rows("SELECT * FROM OUT_PAT_RELATION")[0];
            Assert.Equal(7L, relation["MAIN_OUT_PAT_ID"]);
            Assert.Equal(id, relation["AUXILIARY_INFO_ID"]);
            Assert.Equal(1L, relation["RELATION_TYPE"]);
            // CREATE_TYPE is expected to be 3 here even though PatXml sends CreateType 5.
            Assert.Equal(3L, Rows("SELECT CREATE_TYPE FROM OUT_PAT")[0][0]);
        }

        [Fact]
        public void CreatOutPatInfoWithIdentityWritesEachIdentity()
        {
            // The identities are a bracketed list with unquoted keys, and each entry is expected
            // to become one OUT_PATS_IDENTITY row.
            string identities = "[{identityId=2,identityName=\"军人\",identityNo=\"J01\"},{identityId=3,identityName=\"低保\",identityNo=\"D02\"}]";

            string id = Ok(Call(new Service().CreatOutPatInfoWithIdentity(PatXml("I1"), identities)));

            // Ordering by IDENTITY_ID makes rows[0] the identityId 2 entry and rows[1] the
            // identityId 3 entry. The join shows both rows carry the OUT_CARD_ID of card I1.
            var rows = Rows("SELECT I.*, C.OUT_CARD_NO FROM OUT_PATS_IDENTITY I JOIN OUT_CARDS C ON C.OUT_CARD_ID = I.OUT_CARD_ID ORDER BY IDENTITY_ID");
            Assert.Equal(2, rows.Count);
            Assert.Equal("军人", rows[0]["IDENTITY_NAME"]);
            Assert.Equal("D02", rows[1]["IDENTITY_NO"]);
            Assert.Equal("I1", rows[1]["OUT_CARD_NO"]);
            Assert.Equal(long.Parse(id), rows[0]["OUT_PAT_ID"]);
        }

        [Fact]
        public void CreatOutPatInfoWithIdentityNeedsNoSpecialCardFlagAndNumbersASpecialCard()
        {
            // The null value removes IsCreateSpecialCard from the request entirely, and creation
            // must still succeed with card I2.
            string id = Ok(Call(new Service().CreatOutPatInfoWithIdentity(PatXml("I2", "1", "-1", "IsCreateSpecialCard", null), "")));

            Assert.Equal(long.Parse(id), Rows("SELECT OUT_PAT_ID FROM OUT_CARDS WHERE OUT_CARD_NO = 'I2'")[0][0]);
            // An empty card number with IsCreateSpecialCard "1" and a different ID card number
            // must produce a card whose number is not empty.
            string special = Ok(Call(new Service().CreatOutPatInfoWithIdentity(PatXml("", "1", "-1", "IsCreateSpecialCard", "1", "IdCardNo", "440101199005060029"), "")));
            Assert.NotEqual("", Rows("SELECT OUT_CARD_NO FROM OUT_CARDS WHERE OUT_PAT_ID = @p0", long.Parse(special))[0][0]);
        }

        [Fact]
        public void ModiOutPatInfoChangesOnlyInternalOrMobileCardPatients()
        {
            // Patient 5's card is accepted for editing, while patient 6 with card C006 is refused.
            Patient(5, "L0000000001");
            Patient(6, "C006");
            // Blank elements in this request, such as Telphone, are expected to leave the stored
            // values alone. The TELPHONE assert below checks that "139" is kept.
            string xml = "<root><UserSysId>U1</UserSysId><OutPatId>{0}</OutPatId><CardType>1</CardType><PatName>王小芳</PatName><IdCardNo></IdCardNo>"
                + "<Sex>0</Sex><Telphone></Telphone><BirthDate></BirthDate><Address>深圳</Address></root>";

            Assert.Equal("1", (string)Call(new Service().ModiOutPatInfo(string.Format(xml, 5))).Element("IsSuccess"));
            XElement refused = Call(new Service().ModiOutPatInfo(string.Format(xml, 6)));

            var pat = Rows("SELECT P.*, A.ADDRESS_NAME FROM OUT_PAT P JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID WHERE OUT_PAT_ID = 5")[0];
            Assert.Equal("王小芳", pat["PAT_NAME"]);
            // Changing PatName also recomputes INPUT_CODE.
            Assert.Equal("WXF", pat["INPUT_CODE"]);
            Assert.Equal(1L, pat["SEX"]);
            Assert.Equal("139", pat["TELPHONE"]);
            Assert.Equal("深圳", pat["ADDRESS_NAME"]);
            Assert.Contains("无权限", (string)refused.Element("ErrMsg"));
            // The refused edit must leave patient 6's name unchanged.
            Assert.Equal("王芳", Rows("SELECT PAT_NAME FROM OUT_PAT WHERE OUT_PAT_ID = 6")[0][0]);
        }

        [Fact]
        public void GetOutPatInfoListsThePatientWithAccountAndDiagnose()
        {
            Patient(5, "C005");
            // DOC_REGISTER_ID 40 matches the DocRegisterId in the request, and that match is how
            // the diagnose name reaches the answer.
            Exec("INSERT INTO OUT_PAT_DIAGNOSE (REGISTER_ID, DOC_REGISTER_ID, OUT_PAT_ID, DIAGNOSE_ID_WEST_MED, DIAGNOSE_NAME_WEST_MED) VALUES (30, 40, 5, 1006, '上呼吸道感染')");

            XElement answer = Call(new Service().GetOutPatInfo("<root><outPatCode>C005</outPatCode><outPatName></outPatName><chargeClassId>0</chargeClassId>"
                + "<personCard></personCard><tel></tel><hospitalId>H1</hospitalId><cardType>1</cardType><DocRegisterId>40</DocRegisterId></root>"));

            // The patient sits two levels deep, under OutPat and then OutPatInfo.
            XElement pat = answer.Element("OutPat").Element("OutPatInfo");
            Assert.Equal("5", (string)pat.Element("OutPatId"));
            Assert.Equal("王芳", (string)pat.Element("OutPatName"));
            Assert.Equal("女", (string)pat.Element("SexName"));
            Assert.Equal("1985-01-02 00:00:00", (string)pat.Element("Birthdate"));
            // Balance and VirtualBalance are the 50 and 20 written by Patient.
            Assert.Equal(50m, (decimal)pat.Element("Balance"));
            Assert.Equal(20m, (decimal)pat.Element("VirtualBalance"));
            Assert.Equal("上呼吸道感染", (string)pat.Element("DiagnoseNameWestMed"));
            // An unknown card gives the "无患者信息" ErrMsg instead of an empty list.
            Assert.Equal("无患者信息", (string)Call(new Service().GetOutPatInfo("<root><outPatCode>C404</outPatCode><outPatName></outPatName><chargeClassId>0</chargeClassId>"
                + "<personCard></personCard><tel></tel><hospitalId></hospitalId><cardType>1</cardType></root>")).Element("ErrMsg"));
        }

        [Fact]
        public void GetOutPatInfoWithoutCardRegistersThePatientOnce()
        {
            // No card N77 of type 1001 exists, and the request carries name, ID card, phone, sex
            // and birth date so the service can register the patient.
            string xml = "<root><outPatCode>N77</outPatCode><outPatName>赵一</outPatName><chargeClassId>0</chargeClassId><personCard>330</personCard>"
                + "<tel>137</tel><hospitalId>H1</hospitalId><cardType>1001</cardType><SexId>1</SexId><Address></Address><BirthDate>2001-02-03</BirthDate></root>";

            XElement first = Call(new Service().GetOutPatInfo(xml));
            // The second identical call must find the patient created by the first call instead of
            // adding another.
            XElement again = Call(new Service().GetOutPatInfo(xml));

            Assert.Equal("赵一", (string)first.Element("OutPat").Element("OutPatInfo").Element("OutPatName"));
            Assert.Equal((string)first.Element("OutPat").Element("OutPatInfo").Element("OutPatId"), (string)again.Element("OutPat").Element("OutPatInfo").Element("OutPatId"));
            // Exactly one patient row and one card row exist after both calls, and INPUT_CODE is
            // again derived from the name.
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT WHERE PAT_IDCARD = '330' AND INPUT_CODE = 'ZY'").Count);
            Assert.Equal(1, Rows("SELECT * FROM OUT_CARDS WHERE OUT_CARD_NO = 'N77' AND CARD_TYPE = 1001").Count);
        }

        [Fact]
        public void GetInPatInfoFindsTheInPatientByHisCodeOrOutPatientCard()
        {
            InPatient();

            // Lookup by admission code and hospital.
            XElement byCode = Call(new Service().GetInPatInfo("<root><PatInHosCode>Z0030</PatInHosCode><OutPatCode></OutPatCode><CardType></CardType><HospitalId>H1</HospitalId></root>"));
            // Lookup through the outpatient card C005 and card type, with no admission code.
            XElement byCard = Call(new Service().GetInPatInfo("<root><PatInHosCode></PatInHosCode><OutPatCode>C005</OutPatCode><CardType>1</CardType><HospitalId></HospitalId></root>"));
            XElement none = Call(new Service().GetInPatInfo("<root><PatInHosCode>Z9</PatInHosCode><OutPatCode></OutPatCode><CardType></CardType><HospitalId></HospitalId></root>"));

            XElement pat = byCode.Element("InPat");
            Assert.Equal("王芳", (string)pat.Element("InPatName"));
            Assert.Equal("12床", (string)pat.Element("BedNo"));
            Assert.Equal("一病区", (string)pat.Element("WardName"));
            // PrepayLeft is expected to be TOTAL_PREPAY minus TOTAL_COSTS from InPatient: 1000 −
            // 350 = 650.
            Assert.Equal(650m, (decimal)pat.Element("PrepayLeft"));
            Assert.Equal("Z0030", (string)byCard.Element("InPat").Element("PatInHosCode"));
            // An unknown admission code gives IsSuccess "0".
            Assert.Equal("0", (string)none.Element("IsSuccess"));
        }

        [Fact]
        public void GetInPatInfoQueryAnswersByAdmissionIdOrByCodes()
        {
            InPatient();

            // Mode "1" queries by PatInHosId, and mode "2" takes a comma-separated list of
            // admission codes.
            XElement byId = Call(new Service().GetInPatInfoQuery("1", "<data><PatInHosId>30</PatInHosId><PatInStatus>1</PatInStatus></data>"));
            XElement byCodes = Call(new Service().GetInPatInfoQuery("2", "<data><PatInHosCode>Z0030,Z0031</PatInHosCode><PatInStatus>1</PatInStatus></data>"));
            // Without PatInStatus, admission 30 (status 1) does not match, and the query fails.
            XElement otherStatus = Call(new Service().GetInPatInfoQuery("1", "<data><PatInHosId>30</PatInHosId></data>"));

            Assert.Equal("1", (string)byId.Element("FlagSuc"));
            Assert.Equal("内科", (string)byId.Element("ReturnValue").Element("PatInfo").Element("DeptName"));
            // Z0031 does not exist, so only one PatInfo comes back. In mode 2 its elements carry
            // column-style names such as PAT_IN_HOS_CODE, not DeptName-style names.
            Assert.Equal("Z0030", (string)Assert.Single(byCodes.Element("ReturnValue").Elements("PatInfo")).Element("PAT_IN_HOS_CODE"));
            Assert.Equal("0", (string)otherStatus.Element("FlagSuc"));
            Assert.Equal("获取病人信息失败!", (string)otherStatus.Element("ErrMsg"));
        }

        [Fact]
        public void GetInPatInfoQueryAnswersWellFormedForANameWithAnAmpersand()
        {
            InPatient();
            // An ampersand in the name must be escaped in the answer; otherwise Call would throw
            // while parsing.
            Exec("UPDATE IN_PATS SET IN_PAT_NAME = '王&芳'");

            XElement byId = Call(new Service().GetInPatInfoQuery("1", "<data><PatInHosId>30</PatInHosId><PatInStatus>1</PatInStatus></data>"));
            XElement byCodes = Call(new Service().GetInPatInfoQuery("2", "<data><PatInHosCode>Z0030</PatInHosCode><PatInStatus>1</PatInStatus></data>"));

            Assert.Equal("王&芳", (string)byId.Element("ReturnValue").Element("PatInfo").Element("InPatName"));
            Assert.Equal("王&芳", (string)byCodes.Element("ReturnValue").Element("PatInfo").Element("IN_PAT_NAME"));
        }

        /// <summary>
        /// prepay is inserted as raw text, so a non-numeric value such as "五百" can be sent to
        /// exercise the service's parameter check.
        /// </summary>
        private static string ApplicationXml(string prepay)
        {
            return "<root><OutPatId>5</OutPatId><PatientName>王芳</PatientName><Sex>女</Sex><AGE>39</AGE><MZ_DEPT_ID>K1</MZ_DEPT_ID><IC_CARD_NO>440101198501020028</IC_CARD_NO>"
                + "<OUT_PHONE_NO>139</OUT_PHONE_NO><Address>广州</Address><OthersContacts>李四</OthersContacts><DiagnoSis_Id>12</DiagnoSis_Id><DiagnoSis_Name>肺炎</DiagnoSis_Name>"
                + "<Condition>一般</Condition><Zy_Dept_Id>K2</Zy_Dept_Id><Prepay_Amount>" + prepay + "</Prepay_Amount><Apply_Doc_Id>U1</Apply_Doc_Id><AgeUnit>岁</AgeUnit>"
                + "<Profession>工人</Profession><Station></Station><CashType>自费</CashType><Memo></Memo></root>";
        }

        [Fact]
        public void ApplicationhospitalizedAddWritesTheApplication()
        {
            // The answer's AdmissionCardId is the key of the row that the next asserts read.
            XElement answer = Call(new Service().ApplicationhospitalizedAdd(ApplicationXml("500")));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            var row = Rows("SELECT * FROM APPLICATION_ADMISSION_CARD WHERE ADMISSION_CARD_ID = " + (string)answer.Element("AdmissionCardId"))[0];
            Assert.Equal("肺炎", row["DIAGNOSIS_NAME"]);
            Assert.Equal(500m, row["PREPAY_AMOUNT"]);
            Assert.Equal(new System.DateTime(1985, 1, 2), row["BRITHDAY"]);
            Assert.Equal(2L, row["ADMISSION_FROM"]);
            // The Address text is stored in ADDRESS, and the application keeps only its id.
            Assert.Equal("广州", Rows("SELECT ADDRESS_NAME FROM ADDRESS WHERE ADDRESS_ID = @p0", row["ADDRESS_ID"])[0][0]);
            // A non-numeric Prepay_Amount is rejected with "参数错误", and the count below shows no
            // second application row was written.
            XElement bad = Call(new Service().ApplicationhospitalizedAdd(ApplicationXml("五百")));
            Assert.Contains("参数错误", (string)bad.Element("ErrMsg"));
            Assert.Equal(1, Rows("SELECT * FROM APPLICATION_ADMISSION_CARD").Count);
        }

        [Fact]
        public void EmergencyOutPatInfoChangesOnlyEmergencyPatients()
        {
            // Only patient 5 has MANAGE_TYPE 2, and only that patient may be edited by
            // EmergencyOutPatInfo.
            Patient(5, "C005", manageType: 2);
            Patient(6, "C006");
            string xml = "<root><UserSysId>U1</UserSysId><OutPatId>{0}</OutPatId><CardType>1</CardType><PatName></PatName><IdCardNo>123</IdCardNo><Sex></Sex>"
                + "<Telphone></Telphone><BirthDate></BirthDate><Address></Address><PatContacts>母亲</PatContacts><ChargeClassId>3</ChargeClassId><NationId></NationId></root>";

            Assert.Equal("1", (string)Call(new Service().EmergencyOutPatInfo(string.Format(xml, 5))).Element("IsSuccess"));
            XElement refused = Call(new Service().EmergencyOutPatInfo(string.Format(xml, 6)));

            var pat = Rows("SELECT * FROM OUT_PAT WHERE OUT_PAT_ID = 5")[0];
            // The non-empty IdCardNo, ChargeClassId and PatContacts are written to patient 5.
            Assert.Equal("123", pat["PAT_IDCARD"]);
            Assert.Equal(3L, pat["CHARGE_CLASS_ID"]);
            Assert.Equal("母亲", pat["PAT_CONTACTS"]);
            Assert.Contains("无权限", (string)refused.Element("ErrMsg"));
            // Patient 6 keeps CHARGE_CLASS_ID 1 from Patient after its edit is refused.
            Assert.Equal(1L, Rows("SELECT CHARGE_CLASS_ID FROM OUT_PAT WHERE OUT_PAT_ID = 6")[0][0]);
        }

        [Fact]
        public void QueryCompanyMatchesInputCodeOrName()
        {
            Exec("INSERT INTO COMPANY (COMPANY_ID, COMPANY_NAME, INPUT_CODE) VALUES (1, '广州机床厂', 'GZJCC'), (2, '佛山陶瓷厂', 'FSTCC')");

            // "JC" appears only inside GZJCC, so exactly one company is expected.
            XElement answer = Call(new Service().QueryCompany("<root><InputCode>JC</InputCode></root>"));
            // No input code contains "XYZ", so ErrMsg is "未查询到数据".
            XElement none = Call(new Service().QueryCompany("<root><InputCode>XYZ</InputCode></root>"));

            Assert.Equal("广州机床厂", (string)Assert.Single(answer.Elements("CompanyList")).Element("CompanyName"));
            Assert.Equal("未查询到数据", (string)none.Element("ErrMsg"));
        }

        [Fact]
        public void MedicalRecordOutPatInfoUpdatesTheInPatientAndHisAdmission()
        {
            InPatient();
            // The NATION row lets NationName resolve to NATION_ID 1.
            Exec("INSERT INTO NATION (NATION_ID, NATION_NAME) VALUES (1, '汉族')");
            string xml = "<root><UserSysId>U1</UserSysId><InPatId>8</InPatId><OutPatId>5</OutPatId><InHosCode>Z0030</InHosCode><InHosId>30</InHosId>"
                + "<isInHospital>{0}</isInHospital><PatIdcard>440101198601020028</PatIdcard><NationName>汉族</NationName><PatContacts>王父</PatContacts></root>";

            // isInHospital "1" directs the contact change to the PAT_IN_HOSPITAL row of admission
            // 30.
            XElement answer = Call(new Service().MedicalRecordOutPatInfo(string.Format(xml, "1")));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            var inPat = Rows("SELECT * FROM IN_PATS")[0];
            // BIRTHDATE, SEX and PAT_AGE are expected to change even though the request sends only
            // PatIdcard for them.
            Assert.Equal(new System.DateTime(1986, 1, 2), inPat["BIRTHDATE"]);
            Assert.Equal(1L, inPat["NATION_ID"]);
            Assert.Equal(2L, inPat["SEX"]);
            var admission = Rows("SELECT * FROM PAT_IN_HOSPITAL")[0];
            Assert.Equal("38岁", admission["PAT_AGE"]);
            Assert.Equal("王父", admission["LINKMAN"]);
            // Each call is recorded in BANK_SERVICE_LOG under the method name.
            Assert.Equal("MedicalRecordOutPatInfo", Rows("SELECT METHOD_NAME FROM BANK_SERVICE_LOG")[0][0]);

            // isInHospital "2" directs the same change to the PAT_OUT_HOSPITAL row instead.
            Assert.Equal("1", (string)Call(new Service().MedicalRecordOutPatInfo(string.Format(xml, "2"))).Element("IsSuccess"));
            Assert.Equal("王父", Rows("SELECT LINKMAN FROM PAT_OUT_HOSPITAL")[0][0]);
        }

        [Fact]
        public void MedicalRecordOutPatInfoOfAnInPatientNeedsNoDischargeId()
        {
            InPatient();

            // With isInHospital "1", an empty InHosId is allowed because InHosCode still
            // identifies the admission.
            XElement answer = Call(new Service().MedicalRecordOutPatInfo("<root><UserSysId>U1</UserSysId><InPatId>8</InPatId><OutPatId>5</OutPatId><InHosCode>Z0030</InHosCode>"
                + "<InHosId></InHosId><isInHospital>1</isInHospital><PatContacts>王父</PatContacts></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            Assert.Equal("王父", Rows("SELECT LINKMAN FROM PAT_IN_HOSPITAL")[0][0]);
        }

        [Fact]
        public void MedicalRecordOutPatInfoWithNothingToChangeFailsAndLogsTheError()
        {
            InPatient();

            // Only identifying elements are sent, so there is nothing to change.
            XElement answer = Call(new Service().MedicalRecordOutPatInfo("<root><UserSysId>U1</UserSysId><InPatId>8</InPatId><OutPatId>5</OutPatId>"
                + "<InHosCode>Z0030</InHosCode><InHosId>30</InHosId><isInHospital>1</isInHospital></root>"));

            Assert.Equal("须至少修改一项患者信息", (string)answer.Element("ErrMsg"));
            // The failure is written to ERROR_LOG under the method name, and its message also
            // appears in the BANK_SERVICE_LOG output.
            Assert.Equal("MedicalRecordOutPatInfo", Rows("SELECT CLASS_NAME FROM ERROR_LOG")[0][0]);
            Assert.Contains("须至少修改一项", (string)Rows("SELECT OUT_VALUE FROM BANK_SERVICE_LOG")[0][0]);
        }

        [Fact]
        public void ModifyInPatDaySurgerySetsTheFlagOfEveryListedAdmission()
        {
            // Only admissions 30 and 31 have extended rows, so 99 has nothing to update.
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID) VALUES (30), (31)");

            XElement answer = Call(new Service().ModifyInPatDaySurgery("30,31", 1));
            // This call fails because 99 is unknown.
            XElement unknown = Call(new Service().ModifyInPatDaySurgery("30,99", 0));
            XElement empty = Call(new Service().ModifyInPatDaySurgery("", 1));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            Assert.Equal("更新失败！", (string)unknown.Element("ErrMsg"));
            Assert.Equal("患者id不能为空！", (string)empty.Element("ErrMsg"));
            // Both flags are still 1 after the failing call, which shows that admission 30 was not
            // reset to 0 when 99 was unknown.
            Assert.Equal(2, Rows("SELECT * FROM PAT_IN_HOS_EXTENDED WHERE FLAG_DAY_SURGERY = 1").Count);
        }

        [Fact]
        public void UpdatePatInfoMedicaltypeidChangesTheTypeAndLogsIt()
        {
            Patient(5, "C005");
            Exec("INSERT INTO MEDICAL_TYPE (MEDICAL_TYPE_ID, MEDICAL_TYPE_NAME) VALUES ('11', '普通门诊'), ('14', '门诊慢特病')");

            // The first call changes the type to "14". The second call sends the same type again,
            // the third sends a type that MEDICAL_TYPE does not list, and the fourth comes from
            // unknown user U9.
            XElement answer = Call(new Service().UpdatePatInfoMedicaltypeid(5, "14", "U1"));
            XElement same = Call(new Service().UpdatePatInfoMedicaltypeid(5, "14", "U1"));
            XElement unknown = Call(new Service().UpdatePatInfoMedicaltypeid(5, "99", "U1"));
            XElement user = Call(new Service().UpdatePatInfoMedicaltypeid(5, "11", "U9"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            Assert.Equal("14", Rows("SELECT MEDICAL_TYPE_ID FROM OUT_PAT")[0][0]);
            // The change log uses CHANGE_TYPE 2 and stores the patient's new data as XML in
            // PAT_INFO.
            var log = Rows("SELECT * FROM OUT_PAT_CHANGE_LOG")[0];
            Assert.Equal(2L, log["CHANGE_TYPE"]);
            Assert.Contains("<MEDICAL_TYPE_ID>14</MEDICAL_TYPE_ID>", (string)log["PAT_INFO"]);
            Assert.Contains("无需再次修改", (string)same.Element("ErrMsg"));
            Assert.Equal("没有此就诊类别", (string)unknown.Element("ErrMsg"));
            Assert.Contains("UserSysId输入不正确", (string)user.Element("ErrMsg"));
            // Four SELF_SERVICE_LOG rows show that all four calls were logged, whether they
            // succeeded or failed.
            Assert.Equal(4, Rows("SELECT * FROM SELF_SERVICE_LOG WHERE METHOD_NAME = 'UpdatePatInfoMedicaltypeid'").Count);
        }
    }
}
