/*
 * Exercises each entry point of DormevoBHService by sending it XML request strings and checking
 * both the XML answer and the rows the call leaves in the database. The constructor seeds one
 * outpatient (id 9, card 0000000009, account balance 50) plus users, departments, pay types and
 * charge classes. Tests add inpatient stays, invoices or price lists through the static helpers
 * before calling the service. The request builders fill in fixed values, so expected numbers in
 * the assertions trace back to those seeds. Exec and Rows come from the TestDatabase base class,
 * and queries bind extra arguments as @p0, @p1 and so on.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using HISWebService.BankHos;
using Xunit;

namespace HISWebService.Tests.BankHos
{
    public class DormevoBHServiceTests : TestDatabase
    {
        /// <summary>
        /// One service instance per test-class instance. xUnit builds a new instance for every
        /// test, so the constructor's seed inserts run before each test.
        /// </summary>
        private readonly DormevoBHService service = new DormevoBHService();

        public DormevoBHServiceTests()
        {
            // U1 is both the self-service terminal sent in ZDBH00 and the operator that later
            // tests expect on created rows. DOC1 is the doctor used by the stay, the schedule and
            // registration.
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME, POST_TITLE_ID) VALUES ('U1', '自助机', 1), ('DOC1', '李医生', 2)");
            // U1 belongs to hospital H1. Department lookups that start from U1, such as
            // GetRegiseterDept, are therefore limited to H1 departments.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_REGISTER) VALUES ('U1', 'U1', 'D1', 'H1', 0), ('DOC1', 'DOC1', 'D2', 'H1', 1)");
            Exec("INSERT INTO POST_TITLE (POST_TITLE_ID, POST_TITLE_NAME) VALUES (2, '主任医师')");
            // Only D2 is a clinic (class 1) in H1 with FLAG_REGISTER 1. D1 is class 2, D3 has the
            // flag off and D4 is in H2, so each is excluded for a different reason in the
            // register-department test.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, DEPT_CLASS_ID, FLAG_REGISTER, HOSPITAL_ID) VALUES ('D1', '收费处', 2, 0, 'H1'), ('D2', '内科', 1, 1, 'H1'),"
                + " ('D3', '外科', 1, 0, 'H1'), ('D4', '儿科', 1, 1, 'H2')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女')");
            // Pay types 1, 2, 3 and 6 are the ids the recharge, reissue and registration tests
            // later expect on payment rows. Which one a call picks depends on the request's
            // RechargeType, PayMode or PayTypeId.
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (1, '现金', 1), (2, '自助现金', 2), (3, '银行卡', 3), (6, '自助机现金', 1)");
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH) VALUES (1, '就诊卡', 10)");
            // FLAG_CAN_PREPAY decides whether a stay may take a deposit. InPatient(1) makes a stay
            // that accepts one and InPatient(2) a stay that ZYAddDeposit refuses.
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME, FLAG_CAN_PREPAY) VALUES (1, '自费', 1), (2, '公费', 0)");
            // PRICE_FIRST is 20 and PRICE_SECOND is 15. The registration tests expect a fee of 15,
            // so a request paying 20 is refused as a mismatch.
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, ORDER_NO) VALUES (3, '专家号', 20, 15, 1)");
            // Patient 9 is the fixture most tests work on. OUT_CARD_ID 9 and PAT_ACCOUNT_ID 9 tie
            // it to the card and account rows inserted next.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_ACCOUNT_ID, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, CHARGE_CLASS_ID,"
                + " CREATE_TIME, CREATE_OPERATOR_ID) VALUES (9, '0000000009', 9, 9, '张梅', 2, '1980-05-01 00:00:00', '440101198005011234', '13800000000', 1, '2024-01-01 08:00:00', 'U1')");
            // CARD_STATUS 0 is the state the id-card check reports as 1. Tests set it to 2 to get
            // the other reported state, and reissue or card change moves the old card to 2.
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, HOSPITAL_ID, CARD_STATUS) VALUES (9, '0000000009', 1, 9, 9, 'H1', 0)");
            // BALANCE and BALANCE_BACK are both 50. Balance arithmetic in later tests starts here,
            // e.g. 50 + 30 = 80 after a recharge or 50 − 5 = 45 after a reissue fee.
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE, BALANCE_BACK) VALUES (9, 9, 50, 50)");
        }

        /// <summary>
        /// Wraps a body in &lt;request&gt; with ZDBH00 set to U1. The service logs calls and books
        /// operator columns under that id, as the log and CREATE_OPERATOR_ID assertions show.
        /// </summary>
        private static string Req(string body)
        {
            return "<request><ZDBH00>U1</ZDBH00>" + body + "</request>";
        }

        private static XElement Answer(string xml)
        {
            return XElement.Parse(xml);
        }

        /// <summary>
        /// Reads only a top-level Status element. In these answers "1" means success, "2" a refusal
        /// with ERRMSG, and "0" a repeated bank serial that is answered but not booked again.
        /// </summary>
        private static string Status(string xml)
        {
            return (string)Answer(xml).Element("Status");
        }

        /// <summary>
        /// First() throws InvalidOperationException when no element of that name exists. A missing
        /// ERRMSG or result field therefore fails the test outright rather than comparing against
        /// null.
        /// </summary>
        private static string Value(string xml, string name)
        {
            return (string)Answer(xml).Descendants(name).First();
        }

        /// <summary>
        /// Returns the first column of the first row. Integer columns come back as long and money
        /// columns as decimal, which is why assertions compare against 2L or 50m.
        /// </summary>
        private static object Scalar(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        private static void InPatient(int chargeClassId)
        {
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX, BIRTHDATE) VALUES (5, 9, '张梅', 2, '1980-05-01 00:00:00')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, HOSPITAL_ID, PAT_CLINIC_ID, PAT_IN_CHARGE_DOC_ID, CHARGE_CLASS_ID,"
                + " TOTAL_PREPAY, TOTAL_COSTS) VALUES (7, 'ZY000007', 5, 9, 'H1', 'D2', 'DOC1', @p0, 1000, 300)", chargeClassId);
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID, TOTAL_PREPAY) VALUES (7, 1000)");
        }

        /// <summary>
        /// CTYPE0 2 is the card-number form that the outpatient methods accept. CZJE00 100 is the
        /// opening deposit, so the new patient's balance is expected to be 100.
        /// </summary>
        private static string NewPatient(string cardNo, string idCard)
        {
            return Req("<CTYPE0>2</CTYPE0><CARDNO>" + cardNo + "</CARDNO><XMING0>李四</XMING0><XBIE00>2</XBIE00><BRNL00>34</BRNL00><LXDH00>13900000000</LXDH00>"
                + "<CSRQ00>1990-02-03</CSRQ00><SFZHAO>" + idCard + "</SFZHAO><Address>广州市天河区</Address><CZJE00>100</CZJE00>");
        }

        /// <summary>
        /// PayTypeId is added only when given, so tests can check both the default pay type for a
        /// RechargeType and an explicitly requested one. YHLSH0 is the bank serial used to detect a
        /// repeated recharge.
        /// </summary>
        private static string Recharge(string rechargeType, string money, string serialNo, string payTypeId)
        {
            return Req("<CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO><RechargeType>" + rechargeType + "</RechargeType><YHKH00>6222000011112222</YHKH00>"
                + "<CZJE00>" + money + "</CZJE00><YHLSH0>" + serialNo + "</YHLSH0><POSID>P01</POSID>" + (payTypeId == null ? "" : "<PayTypeId>" + payTypeId + "</PayTypeId>"));
        }

        private static string Deposit(string money, string serialNo)
        {
            // JYLSH0 is the bank serial for deposits. Sending the same serial twice is expected to
            // book only once.
            return Req("<HosNo>ZY000007</HosNo><RechargeType>1</RechargeType><CZJE00>" + money + "</CZJE00><YHKH00>6222000011112222</YHKH00><JYLSH0>" + serialNo + "</JYLSH0>");
        }

        /// <summary>
        /// Sends no ZDBH00. The Operator element is left out when operatorId is null, which lets
        /// tests cover both the omitted operator and an unknown one.
        /// </summary>
        private static string Reissue(string newCardNo, string outCardId, string selCash, string balancePay, string operatorId)
        {
            return "<request><REPLACEMENTPATCARDNO>" + newCardNo + "</REPLACEMENTPATCARDNO><CTYPE0>1</CTYPE0><OUTCARDID>" + outCardId + "</OUTCARDID>"
                + "<CHANGECARDFROMWHERE>0</CHANGECARDFROMWHERE><PATINHOSID></PATINHOSID><SELCASH>" + selCash + "</SELCASH><REASON>2</REASON>"
                + "<BLANCEPAY>" + balancePay + "</BLANCEPAY>" + (operatorId == null ? "" : "<Operator>" + operatorId + "</Operator>") + "</request>";
        }

        /// <summary>
        /// Uses a &lt;Request&gt; root with UserID instead of ZDBH00. PayMode and RegFee are the
        /// only varying parts. The BankTran block supplies the card number, serial T01 and POS P01
        /// that the bank-settlement row is checked against.
        /// </summary>
        private static string Register(string payMode, string fee)
        {
            return "<Request><CardType>0</CardType><UserID>U1</UserID><CardNo>0000000009</CardNo><PatientID>9</PatientID><DeptID>D2</DeptID><DoctID>DOC1</DoctID>"
                + "<TypeID>3</TypeID><PayMode>" + payMode + "</PayMode><RegFee>" + fee + "</RegFee><HospID>H1</HospID><RegID>R1</RegID>"
                + "<BankTran><BankCardNo>6222000011112222</BankCardNo><BankTranSerNo>T01</BankTranSerNo><POSID>P01</POSID></BankTran></Request>";
        }

        [Fact]
        public void GetOutPatInfoAnswersThePatientOfTheCardWithTheRefundableBalance()
        {
            // CTYPE0 2 with the fixture card number should find patient 9.
            string answer = service.GetOutPatInfo(Req("<CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO>"));

            Assert.Equal("1", Status(answer));
            XElement result = Answer(answer).Descendants("result").Single();
            // BIRTHDATE is reported as a date only (1980-05-01 without time). FZXBH0 and FZXMC0
            // are the charge class id and name (1, 自费), and YJJYE0 50 matches the seeded account.
            Assert.Equal(new[] { "9", "张梅", "50", "2", "1980-05-01", "1", "自费", "13800000000" },
                new[] { "PATID0", "XMING0", "YJJYE0", "XBIE00", "CSRQ00", "FZXBH0", "FZXMC0", "LXDH00" }.Select(n => (string)result.Element(n)));
            // Each call is logged in BANK_SERVICE_LOG under the terminal id from ZDBH00 together
            // with the method name.
            Assert.Equal("GetOutPatInfo", Scalar("SELECT METHOD_NAME FROM BANK_SERVICE_LOG WHERE USER_SYS_ID = 'U1'"));

            // Only CTYPE0 2 is accepted here. Type 1 is refused with the wrong-card-type message
            // before any lookup.
            Assert.Contains("卡类型不正确", service.GetOutPatInfo(Req("<CTYPE0>1</CTYPE0><CARDNO>0000000009</CARDNO>")));
            answer = service.GetOutPatInfo(Req("<CTYPE0>2</CTYPE0><CARDNO>0000000099</CARDNO>"));
            // An unknown card number gives status 2 with the no-patient message in ERRMSG rather
            // than an empty result.
            Assert.Equal(new[] { "2", "无该患者信息" }, new[] { Status(answer), Value(answer, "ERRMSG") });
        }

        [Fact]
        public void GetPatInHosInfoFindsTheStayByCardOrByInpatientNumber()
        {
            // Before InPatient runs, patient 9 has a card but no stay, so the card lookup fails
            // with a message rather than a status-only answer.
            Assert.Equal("未能根据卡号获取到相应住院患者的信息", Value(service.GetPatInHosInfo(Req("<CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO>")), "ERRMSG"));
            InPatient(1);

            // The same stay must be found by card number (CTYPE0 2) and by inpatient number
            // (CTYPE0 4).
            foreach (string request in new[] { "<CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO>", "<CTYPE0>4</CTYPE0><CARDNO>ZY000007</CARDNO>" })
            {
                XElement result = Answer(service.GetPatInHosInfo(Req(request))).Descendants("result").Single();
                // YJJYE0 is 700, derived as TOTAL_PREPAY 1000 minus TOTAL_COSTS 300, while YJJZE0
                // and ZYZFY0 report 1000 and 300 as stored. DQKSMC is the name of the stay's
                // clinic D2.
                Assert.Equal(new[] { "9", "ZY000007", "张梅", "700", "2", "内科", "300", "1000" },
                    new[] { "PATID0", "ZYH000", "XMING0", "YJJYE0", "XBIE00", "DQKSMC", "ZYZFY0", "YJJZE0" }.Select(n => (string)result.Element(n)));
            }
            // CTYPE0 1 is refused even with a valid inpatient number.
            Assert.Contains("卡类型不正确", service.GetPatInHosInfo(Req("<CTYPE0>1</CTYPE0><CARDNO>ZY000007</CARDNO>")));
        }

        [Fact]
        public void CheckIdCardNoTellsWhetherTheIdCardHasANormalOrALostCard()
        {
            // Returns IDCARDSTATUS and OUTPATCODE. An id card with no patient gives "0" with an
            // empty code, a normal card "1", and a card with CARD_STATUS 2 gives "2" with the code
            // still filled.
            Func<string, string[]> check = idCard =>
            {
                string answer = service.CheckIdCardNo(Req("<CTYPE0>1</CTYPE0><CARDNO>" + idCard + "</CARDNO>"));
                return new[] { Value(answer, "IDCARDSTATUS"), Value(answer, "OUTPATCODE") };
            };

            Assert.Equal(new[] { "1", "0000000009" }, check("440101198005011234"));
            Assert.Equal(new[] { "0", "" }, check("440101199901010000"));
            Exec("UPDATE OUT_CARDS SET CARD_STATUS = 2");
            Assert.Equal(new[] { "2", "0000000009" }, check("440101198005011234"));
            // This method takes only CTYPE0 1 (id card). A card-number request is refused with a
            // message asking for the id card.
            Assert.Contains("请使用:身份证", service.CheckIdCardNo(Req("<CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO>")));
        }

        [Fact]
        public void AddOutPatientCreatesPatientCardAndAccountAndDepositsTheMoney()
        {
            // Card 0000000010 and this id card are both unused in the seed, so the create path
            // runs fully.
            string answer = service.AddOutPatient(NewPatient("0000000010", "440101199002031111"));

            Assert.Equal("1", Status(answer));
            DataRow pat = Rows("SELECT P.OUT_PAT_ID, P.PAT_NAME, P.SEX, P.AGE, P.PAT_IDCARD, A.ADDRESS_NAME, C.OUT_CARD_NO, P.CHARGE_CLASS_ID, P.CREATE_OPERATOR_ID"
                + " FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID WHERE P.PAT_NAME = '李四'")[0];
            // Skip(2) drops OUT_PAT_ID and PAT_NAME. AGE is stored as the string "34" taken from
            // BRNL00. CHARGE_CLASS_ID is 1 although the request names none, and CREATE_OPERATOR_ID
            // comes from ZDBH00. The ADDRESS join shows the address text is stored in a separate
            // row.
            Assert.Equal(new object[] { 2L, "34", "440101199002031111", "广州市天河区", "0000000010", 1L, "U1" }, pat.ItemArray.Skip(2));
            Assert.Equal(100m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE OUT_PAT_ID = @p0", pat[0]));
            DataRow prepay = Rows("SELECT R.PREPAY_CODE, R.AMOUNT, R.PREPAY_PROP, Y.PAY_TYPE_ID, R.CREATE_TIME FROM OUT_PREPAY_RECORD R"
                + " JOIN OUT_PREPAY_PAYMENT_RECORD Y ON Y.OUT_PREPAY_ID = R.OUT_PREPAY_ID WHERE R.PAT_ID = @p0", pat[0])[0];
            // The opening deposit is one prepay of 100 with PREPAY_PROP 1, paid with pay type 2.
            Assert.Equal(new object[] { 100m, 1L, 2L }, new[] { prepay[1], prepay[2], prepay[3] });
            // PJH000 is the prepay code and CGJYSJ the prepay's CREATE_TIME formatted as
            // yyyy-MM-dd HH:mm:ss.
            Assert.Equal(new[] { "100", prepay[0].ToString(), ((DateTime)prepay[4]).ToString("yyyy-MM-dd HH:mm:ss") },
                new[] { Value(answer, "YJJYE0"), Value(answer, "PJH000"), Value(answer, "CGJYSJ") });
            // Switching CTYPE0 to 1 is refused even though the card and id card are both new.
            Assert.Contains("卡类型不正确", service.AddOutPatient(NewPatient("0000000011", "440101199002032222").Replace("<CTYPE0>2", "<CTYPE0>1")));
        }

        [Fact]
        public void AddOutPatientRefusesAUsedCardOrIdCardWhereNotCheckIdCardTakesTheIdCard()
        {
            // Reusing the fixture card number is refused. Reusing the fixture patient's id card is
            // refused by AddOutPatient but accepted by AddOutPatientNotCheckIdCard below.
            Assert.Contains("就诊卡号已存在", service.AddOutPatient(NewPatient("0000000009", "440101199002031111")));
            Assert.Contains("该身份证号已存在就诊卡信息", service.AddOutPatient(NewPatient("0000000010", "440101198005011234")));
            Assert.Contains("就诊卡号已存在", service.AddOutPatientNotCheckIdCard(NewPatient("0000000009", "440101199002031111")));
            // None of the three refused calls created a patient, so only the seeded one remains.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_PAT"));

            string answer = service.AddOutPatientNotCheckIdCard(NewPatient("0000000010", "440101198005011234"));

            Assert.Equal("1", Status(answer));
            // A second patient is created with the same id card as patient 9, on its own card with
            // its own balance of 100.
            Assert.Equal(new object[] { "李四", 100m }, Rows("SELECT P.PAT_NAME, A.BALANCE FROM OUT_CARDS C JOIN OUT_PAT P ON P.OUT_PAT_ID = C.OUT_PAT_ID"
                + " JOIN PAT_ACCOUNT A ON A.OUT_PAT_ID = P.OUT_PAT_ID WHERE C.OUT_CARD_NO = '0000000010'")[0].ItemArray);
            Assert.Equal("100", Value(answer, "YJJYE0"));
        }

        [Fact]
        public void ReissuePatCardMovesThePatientToTheNewCardAndPaysTheFeeFromTheBalance()
        {
            // Reissue onto card 0000000012 for old card 9. SELCASH 1 and BLANCEPAY 5 make the fee
            // 5 come out of the balance, and no Operator is sent.
            string answer = service.ReissuePatCard(Reissue("0000000012", "9", "1", "5", null));

            Assert.Equal("1", Status(answer));
            DataRow card = Rows("SELECT OUT_CARD_ID, OUT_PAT_ID, PAT_ACCOUNT_ID, CREATE_OPERATOR_ID FROM OUT_CARDS WHERE OUT_CARD_NO = '0000000012'")[0];
            // The new card keeps patient 9 and account 9. Its creator is U1 even though this
            // request carries neither ZDBH00 nor Operator.
            Assert.Equal(new object[] { 9L, 9L, "U1" }, card.ItemArray.Skip(1));
            Assert.Equal(card[0].ToString(), Value(answer, "newCardId"));
            // The old card is set to status 2, and OUT_PAT.OUT_CARD_ID now points at the new card,
            // so later lookups by patient resolve to it.
            Assert.Equal(2L, Scalar("SELECT CARD_STATUS FROM OUT_CARDS WHERE OUT_CARD_ID = 9"));
            Assert.Equal(card[0], Scalar("SELECT OUT_CARD_ID FROM OUT_PAT WHERE OUT_PAT_ID = 9"));
            DataRow invoice = Rows("SELECT M.INVOICE_ID, M.AMOUNT, Y.PAY_TYPE_ID, Y.AMOUNT FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_PAY Y ON Y.INVOICE_ID = M.INVOICE_ID")[0];
            // The fee is booked as an invoice of 5 paid with pay type 2. The balance drops 50 − 5
            // = 45, and invoiceIdList carries the new invoice id.
            Assert.Equal(new object[] { 5m, 2L, 5m }, invoice.ItemArray.Skip(1));
            Assert.Equal(invoice[0].ToString(), Value(answer, "invoiceIdList"));
            Assert.Equal(45m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void AfterACardChangeTheStayAndTheIdCardCheckGoWithTheNewCard()
        {
            InPatient(1);
            // BLANCEPAY 0 reissues without touching the balance. The stay and id-card lookups
            // below must then follow the new card.
            Assert.Equal("1", Status(service.ReissuePatCard(Reissue("0000000012", "9", "0", "0", null))));

            foreach (string request in new[] { "<CTYPE0>2</CTYPE0><CARDNO>0000000012</CARDNO>", "<CTYPE0>4</CTYPE0><CARDNO>ZY000007</CARDNO>" })
            {
                // The card lookup with the new number and the inpatient-number lookup both reach
                // stay ZY000007 after the change.
                Assert.Equal("ZY000007", Value(service.GetPatInHosInfo(Req(request)), "ZYH000"));
            }
            // The id-card check now reports the new card number as OUTPATCODE, so it must pick the
            // active card rather than the one set to status 2.
            Assert.Equal("0000000012", Value(service.CheckIdCardNo(Req("<CTYPE0>1</CTYPE0><CARDNO>440101198005011234</CARDNO>")), "OUTPATCODE"));
        }

        [Fact]
        public void ReissuePatCardRefusesAnUnknownCardOrOperatorAndWritesNothingWhenTheBalanceIsShort()
        {
            // OUTCARDID 99 matches no card and is refused.
            Assert.Contains("患者信息不存在", service.ReissuePatCard(Reissue("0000000012", "99", "1", "5", null)));
            // An Operator not found in the user tables is refused. When it is omitted altogether,
            // the earlier test shows the call proceeds.
            Assert.Contains("入参Operator不正确", service.ReissuePatCard(Reissue("0000000012", "9", "1", "5", "NOBODY")));

            // BLANCEPAY 80 exceeds the balance of 50.
            string answer = service.ReissuePatCard(Reissue("0000000012", "9", "1", "80", "U1"));

            Assert.Equal("2", Status(answer));
            Assert.Contains("账户余额不足", answer);
            // The shortfall leaves everything as seeded: one card still at status 0, no invoice
            // and balance 50. The new card is not inserted and the old card is not retired.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_CARDS"));
            Assert.Equal(0L, Scalar("SELECT CARD_STATUS FROM OUT_CARDS"));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_MAIN"));
            Assert.Equal(50m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT"));
        }

        [Fact]
        public void ChangeOutCardNoGivesANewCardOfTheSameTypeWithoutAFeeWhenNoBalanceIsUsed()
        {
            // The request sends BlancePay 5 with SelCash 3. This method answers with result and
            // msg elements rather than Status and ERRMSG.
            Func<string, string, string> change = (cardNo, cardType) => service.ChangeOutCardNo("<request><NewOutCardNo>" + cardNo + "</NewOutCardNo><NewCardType>" + cardType
                + "</NewCardType><OldOutCardId>9</OldOutCardId><SelCash>3</SelCash><BlancePay>5</BlancePay><Reason>1</Reason><PaymentMethod>1</PaymentMethod><Operator>U1</Operator></request>");

            // NewCardType 2 differs from the old card's type 1 and is refused with result "0".
            XElement refused = Answer(change("0000000013", "2"));
            Assert.Equal("0", (string)refused.Element("result"));
            Assert.Contains("新卡卡类型必须与老卡卡类型一致", (string)refused.Element("msg"));

            XElement answer = Answer(change("0000000013", "1"));

            Assert.Equal(new[] { "1", "换卡成功" }, new[] { (string)answer.Element("result"), (string)answer.Element("msg") });
            // The new card is active (status 0) under patient 9 and its id is returned as
            // newCardId, while the old card goes to status 2.
            Assert.Equal(Scalar("SELECT OUT_CARD_ID FROM OUT_CARDS WHERE OUT_CARD_NO = '0000000013' AND OUT_PAT_ID = 9 AND CARD_STATUS = 0").ToString(), (string)answer.Element("newCardId"));
            Assert.Equal(2L, Scalar("SELECT CARD_STATUS FROM OUT_CARDS WHERE OUT_CARD_ID = 9"));
            // Despite BlancePay 5, this request books no invoice and leaves the balance at 50.
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_MAIN"));
            Assert.Equal(50m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT"));
            Assert.Equal("ChangeOutCardNo", Scalar("SELECT METHOD_NAME FROM BANK_SERVICE_LOG"));
        }

        [Fact]
        public void ExecCardRechargeAddsTheMoneyToTheAccountAndSettlesTheBankSerialOnce()
        {
            // RechargeType 1 with no PayTypeId and bank serial B001.
            string answer = service.ExecCardRecharge(Recharge("1", "30", "B001", null));

            Assert.Equal("1", Status(answer));
            // 50 + 30 = 80 in the account.
            Assert.Equal(80m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            DataRow prepay = Rows("SELECT R.OUT_PREPAY_ID, R.PREPAY_CODE, R.AMOUNT, R.PREPAY_TYPE, Y.PAY_TYPE_ID, Y.CARD_CODE FROM OUT_PREPAY_RECORD R"
                + " JOIN OUT_PREPAY_PAYMENT_RECORD Y ON Y.OUT_PREPAY_ID = R.OUT_PREPAY_ID WHERE R.PAT_ID = 9 AND Y.BUSINESS_NO = 'B001'")[0];
            // The recharge is a prepay of 30 with PREPAY_TYPE 1, paid with pay type 3 and the bank
            // card number from YHKH00.
            Assert.Equal(new object[] { 30m, 1L, 3L, "6222000011112222" }, prepay.ItemArray.Skip(2));
            Assert.Equal(new[] { "80", prepay[1].ToString() }, new[] { Value(answer, "YJJYE0"), Value(answer, "PJH000") });
            DataRow settle = Rows("SELECT TRAN_AMOUNT, SETTLE_ID, SETTLE_STATUS, SETTLE_CODE, SERVICE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'B001'")[0];
            // The bank-settlement row links the serial to the prepay. SETTLE_ID is the prepay id
            // as text and SETTLE_CODE the prepay code, with status 2 and service code "1".
            Assert.Equal(new object[] { 30m, prepay[0].ToString(), 2L, prepay[1], "1" }, settle.ItemArray);

            // Same serial B001 again.
            answer = service.ExecCardRecharge(Recharge("1", "30", "B001", null));

            // The repeat answers status "0" with the first prepay code, while the balance stays 80
            // and only one prepay row exists, so a bank retry is not credited twice.
            Assert.Equal(new[] { "0", prepay[1].ToString() }, new[] { Status(answer), Value(answer, "PJH000") });
            Assert.Equal(80m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_PREPAY_RECORD"));
        }

        [Fact]
        public void ExecCardRechargeTakesTheGivenPayTypeOfTheRechargeWayAndRefusesAWayWithoutPayType()
        {
            // RechargeType 1 with PayTypeId 6 books pay type 6.
            Assert.Equal("1", Status(service.ExecCardRecharge(Recharge("1", "20", "B002", "6"))));
            // RechargeType 0 with PayTypeId 3 is booked as pay type 2, not the requested 3.
            Assert.Equal("1", Status(service.ExecCardRecharge(Recharge("0", "10", "B003", "3"))));
            // Rows are ordered by BUSINESS_NO, so B002 comes before B003, giving 6 then 2.
            Assert.Equal(new object[] { 6L, 2L }, Rows("SELECT PAY_TYPE_ID FROM OUT_PREPAY_PAYMENT_RECORD ORDER BY BUSINESS_NO").Cast<DataRow>().Select(r => r[0]));

            // RechargeType 5 with no PayTypeId has no pay type to book.
            string answer = service.ExecCardRecharge(Recharge("5", "10", "B004", null));

            Assert.Equal(new[] { "2", "没有此支付方式" }, new[] { Status(answer), Value(answer, "ERRMSG") });
            // Only the two accepted recharges count: 50 + 20 + 10 = 80, and the refused one adds
            // nothing.
            Assert.Equal(80m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            Assert.Contains("卡类型不正确", service.ExecCardRecharge(Recharge("1", "20", "B005", null).Replace("<CTYPE0>2", "<CTYPE0>1")));
        }

        [Fact]
        public void ZYAddDepositPaysTheDepositOfTheStayAndSettlesTheBankSerialOnce()
        {
            InPatient(1);

            // A deposit of 500 on a stay whose charge class allows prepayment.
            string answer = service.ZYAddDeposit(Deposit("500", "Z001"));

            Assert.Equal("1", Status(answer));
            DataRow prepay = Rows("SELECT R.PREPAY_ID, R.PREPAY_CODE, R.AMOUNT, R.PREPAY_TYPE, R.IN_PAT_ID, R.CASHER_ID, Y.PAY_TYPE_ID, Y.CARD_CODE FROM PREPAY_RECORD R"
                + " JOIN PREPAY_PAYMENT_RECORD Y ON Y.PREPAY_ID = R.PREPAY_ID WHERE R.PAT_IN_HOS_ID = 7 AND Y.BUSINESS_NO = 'Z001'")[0];
            // The deposit is a prepay of 500 with PREPAY_TYPE 2, linked to inpatient 5, cashier U1
            // and pay type 3 with the bank card number.
            Assert.Equal(new object[] { 500m, 2L, 5L, "U1", 3L, "6222000011112222" }, prepay.ItemArray.Skip(2));
            // The stay's TOTAL_PREPAY rises from 1000 to 1500, and YJJYE0 reports that total.
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 7"));
            Assert.Equal(new[] { "1500", prepay[1].ToString() }, new[] { Value(answer, "YJJYE0"), Value(answer, "PJH000") });
            DataRow settle = Rows("SELECT OUT_PAT_ID, TRAN_AMOUNT, SETTLE_ID, SETTLE_STATUS, SERVICE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'Z001'")[0];
            // The settlement row's OUT_PAT_ID holds 7, the stay id, with service code "3".
            // SETTLE_ID is the prepay id as text.
            Assert.Equal(new object[] { 7L, 500m, prepay[0].ToString(), 2L, "3" }, settle.ItemArray);

            // Repeating serial Z001 answers "0" and TOTAL_PREPAY stays 1500.
            Assert.Equal("0", Status(service.ZYAddDeposit(Deposit("500", "Z001"))));
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 7"));
        }

        [Fact]
        public void ZYAddDepositRefusesAStayWhoseChargeClassTakesNoDeposit()
        {
            // Charge class 2 has FLAG_CAN_PREPAY 0.
            InPatient(2);

            string answer = service.ZYAddDeposit(Deposit("500", "Z001"));

            // The refusal writes no prepay or bank-settlement row and leaves TOTAL_PREPAY at 1000.
            Assert.Equal("2", Status(answer));
            Assert.Contains("不可以交押金", answer);
            Assert.Empty(Rows("SELECT * FROM PREPAY_RECORD"));
            Assert.Empty(Rows("SELECT * FROM BANK_SETTLE_RECORD"));
            Assert.Equal(1000m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL"));
        }

        [Fact]
        public void QueryOutPatFeeRecordListsTheInvoicesOfTheCardInTheDays()
        {
            // Invoice 21 falls inside June and invoice 22 in July, so only 21 should be listed.
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, OUT_PAT_ID, INVOICE_CODE, AMOUNT, MED_INSURANCE_AMOUNT, GET_AMOUNT, CREATE_TIME) VALUES"
                + " (21, 9, 'F21', 30, 10, 20, '2024-06-10 10:00:00'), (22, 9, 'F22', 8, 0, 8, '2024-07-02 10:00:00')");
            string request = "<CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO><PATID0></PATID0><KSRQI0>2024-06-01</KSRQI0><JZRQI0>2024-06-30</JZRQI0>";

            string answer = service.QueryOutPatFeeRecord(Req(request));

            XElement result = Answer(answer).Descendants("result").Single();
            // ZHZFE0, GRZFE0 and BCFYZE map to MED_INSURANCE_AMOUNT 10, GET_AMOUNT 20 and AMOUNT
            // 30. JSSFRQ is the invoice date as yyyyMMdd.
            Assert.Equal(new[] { "F21", "21", "0000000009", "张梅", "10", "20", "30", "20240610" },
                new[] { "SFLSH0", "DJLSH0", "CARDNO", "XMING0", "ZHZFE0", "GRZFE0", "BCFYZE", "JSSFRQ" }.Select(n => (string)result.Element(n)));
            // Ending the range on 2024-06-05 leaves out the 06-10 invoice, which gives the
            // no-records message.
            Assert.Equal("没有费用记录", Value(service.QueryOutPatFeeRecord(Req(request.Replace("2024-06-30", "2024-06-05"))), "ERRMSG"));
            Assert.Equal("无该患者信息", Value(service.QueryOutPatFeeRecord(Req(request.Replace("0000000009", "0000000099"))), "ERRMSG"));
        }

        [Fact]
        public void QueryOutPatFeeDetailRecordListsTheItemsOfTheInvoice()
        {
            // XCG costs 20 and ZL 5. Their codes, names and units are joined into the detail rows.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, MEASURE_UNIT_NAME, PRICE) VALUES (1, 'XCG', '血常规', '次', 20), (2, 'ZL', '诊疗费', '次', 5)");
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, OUT_PAT_ID, INVOICE_CODE, AMOUNT, GET_AMOUNT, CREATE_TIME) VALUES (21, 9, 'F21', 45, 45, '2024-06-10 10:00:00')");
            // GRZFBL is taken from SELF_BURDEN_RATIO: 20 for the first item and 100 for the
            // second.
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, OUT_PAT_ID, CHARGE_ID, PRICE, QUANTITY, AMOUNT, GET_AMOUNT, SELF_BURDEN_RATIO) VALUES"
                + " (1, 21, 9, 1, 20, 2, 40, 40, 20), (2, 21, 9, 2, 5, 1, 5, 5, 100)");

            string answer = service.QueryOutPatFeeDetailRecord(Req("<SFLSH0>F21</SFLSH0><DJLSH0>21</DJLSH0>"));

            // Each result row carries the invoice code and id with one item's code, name, unit,
            // price, quantity, amount and ratio, in OUT_CHARGE_CURE order.
            Assert.Equal(new[] { "F21|21|XCG|血常规|次|20|2|40|20", "F21|21|ZL|诊疗费|次|5|1|5|100" }, Answer(answer).Descendants("result").Select(r => string.Join("|",
                new[] { "SFLSH0", "DJLSH0", "XMBH00", "XMMC00", "XMDW00", "XMDJ00", "XMSL00", "XMJE00", "GRZFBL" }.Select(n => (string)r.Element(n)))));
            Assert.Equal("没有费用记录", Value(service.QueryOutPatFeeDetailRecord(Req("<SFLSH0>F22</SFLSH0><DJLSH0>22</DJLSH0>")), "ERRMSG"));
            // An empty DJLSH0 gives status 2.
            Assert.Equal("2", Status(service.QueryOutPatFeeDetailRecord(Req("<SFLSH0>F21</SFLSH0><DJLSH0></DJLSH0>"))));
        }

        [Fact]
        public void GetPatInBillRecordsListsTheSettlementsOfTheStayInTheDays()
        {
            InPatient(1);
            // Settlement 31 is in June and 32 in July, and both belong to stay 7.
            Exec("INSERT INTO IN_SETTLE_MAIN (INVOICE_ID, INVOICE_CODE, PAT_IN_HOS_ID, AMOUNT, OPERATOR_ID, CREATE_TIME) VALUES"
                + " (31, 'Z31', 7, 300, 'U1', '2024-06-10 09:00:00'), (32, 'Z32', 7, 80, 'U1', '2024-07-10 09:00:00')");
            string request = "<CTYPE0>4</CTYPE0><CARDNO>ZY000007</CARDNO><KSRQI0>2024-06-01</KSRQI0><JZRQI0>2024-06-30</JZRQI0>";

            XElement result = Answer(service.GetPatInBillRecords(Req(request))).Descendants("result").Single();

            // KSYSMC is the stay's doctor DOC1 and CZYMC0 is the settlement operator U1's user
            // name. JSRQ00 is formatted yyyy-MM-dd, unlike the yyyyMMdd of the outpatient fee
            // list.
            Assert.Equal(new[] { "0000000009", "Z31", "ZY000007", "张梅", "2", "1", "自费", "内科", "李医生", "300", "自助机", "2024-06-10" },
                new[] { "CARDNO", "SFLSH0", "ZYH000", "XMING0", "XBIE00", "FZXBH0", "FZXMC0", "ZYKSMC", "KSYSMC", "BCFYZE", "CZYMC0", "JSRQ00" }.Select(n => (string)result.Element(n)));
            Assert.Equal("无住院数据", Value(service.GetPatInBillRecords(Req(request.Replace("2024-06-30", "2024-06-05"))), "ERRMSG"));
            // An unknown inpatient number gives status 2.
            Assert.Equal("2", Status(service.GetPatInBillRecords(Req(request.Replace("ZY000007", "ZY000099")))));
        }

        [Fact]
        public void GetPatInBillRecordsDetailListsTheChargedItemsOfTheStayWithTheirItemClasses()
        {
            InPatient(1);
            Exec("INSERT INTO INVOICE_ITEM (INVOICE_ITEM_ID, INVOICE_ITEM_CODE, INVOICE_NAME) VALUES ('I1', 'JYF', '检验费')");
            Exec("INSERT INTO FINANCE_ITEM (FINANCE_ITEM_ID, FINANCE_ITEM_CODE, FINANCE_NAME) VALUES ('F1', 'YL', '医疗收入')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, SPEC, MEASURE_UNIT_NAME, PRICE, INVOICE_ITEM_ID, FINANCE_ITEM_ID) VALUES"
                + " (1, 'XCG', '血常规', '全血', '次', 20, 'I1', 'F1')");
            // The June bill has quantity 2, amount 40 and PREFER_AMOUNT 4. The July bill falls
            // outside the range.
            Exec("INSERT INTO IN_BILL_RECORD (PAT_IN_HOS_ID, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, PRICE, QUANTITY, AMOUNT, PREFER_AMOUNT, CREATE_TIME) VALUES"
                + " (7, 1, '血常规', 20, 2, 40, 4, '2024-06-10 09:00:00'), (7, 1, '血常规', 20, 1, 20, 0, '2024-07-10 09:00:00')");
            string request = "<CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO><KSRQI0>2024-06-01</KSRQI0><JZRQI0>2024-06-30</JZRQI0>";

            XElement result = Answer(service.GetPatInBillRecordsDetail(Req(request))).Descendants("result").Single();

            // XMJE00 is 36, which is AMOUNT 40 minus PREFER_AMOUNT 4. FPXMBH/FPXMMC and
            // CWXMBH/CWXMMC come from the price's invoice item and finance item.
            Assert.Equal(new[] { "张梅", "ZY000007", "2024-06-10", "XCG", "血常规", "全血", "次", "20", "2", "36", "JYF", "检验费", "YL", "医疗收入" },
                new[] { "XMING0", "ZYH000", "SFRQ00", "XMBH00", "XMMC00", "XMGG00", "XMDW00", "XMDJ00", "XMSL00", "XMJE00", "FPXMBH", "FPXMMC", "CWXMBH", "CWXMMC" }
                .Select(n => (string)result.Element(n)));
            Assert.Equal("无住院数据", Value(service.GetPatInBillRecordsDetail(Req(request.Replace("2024-06-30", "2024-06-05"))), "ERRMSG"));
        }

        /// <summary>
        /// Two charge items share invoice item I1, and one drug has a spec, a producer and drug
        /// class 1. NCG has an empty SPEC, so the lists below show an empty field for it.
        /// </summary>
        private static void PriceLists()
        {
            Exec("INSERT INTO INVOICE_ITEM (INVOICE_ITEM_ID, INVOICE_NAME) VALUES ('I1', '检验费')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, INPUT_CODE, SPEC, MEASURE_UNIT_NAME, PRICE, INVOICE_ITEM_ID) VALUES"
                + " (1, 'XCG', '血常规', 'XCG', '全血', '次', 20.5, 'I1'), (2, 'NCG', '尿常规', 'NCG', '', '次', 10, 'I1')");
            Exec("INSERT INTO PRODUC_AREA (PRODUC_AREA_ID, PRODUC_AREA_NAME) VALUES (1, '华北制药')");
            Exec("INSERT INTO DRUG_CLASS (DRUG_CLASS_ID, DRUG_CLASS_NAME) VALUES (1, '抗生素')");
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME, INPUT_CODE, DRUG_CLASS_ID) VALUES (1, '阿莫西林胶囊', 'AMXL', 1)");
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC, PRODUC_AREA_ID, MEASURE_UNIT_NAME, RETAIL_PRICE) VALUES (1, 1, '0.25g*24粒', 1, '盒', 12.5)");
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, CHARGE_NAME, PRICE) VALUES (1, 1, '阿莫西林胶囊', 12.5)");
        }

        /// <summary>
        /// Joins fields with "|" and rows with ";". A missing element casts to null, which
        /// string.Join writes as an empty field.
        /// </summary>
        private static string Items(string answer, params string[] names)
        {
            return string.Join(";", Answer(answer).Descendants("result").Select(r => string.Join("|", names.Select(n => (string)r.Element(n)))));
        }

        [Fact]
        public void GetChargeAndDrugsInfoFindsChargeItemsOrDrugsByInputCode()
        {
            PriceLists();
            // XMLXBH selects the catalogue: 1 for charge items and 0 for drugs, and anything else
            // is refused. QSYM00 and MYJLS0 stay fixed at page 1 and 10 rows.
            Func<string, string, string> query = (code, type) => service.GetChargeAndDrugsInfo("<request><YPYJSZM>" + code + "</YPYJSZM><XMLXBH>" + type + "</XMLXBH><QSYM00>1</QSYM00><MYJLS0>10</MYJLS0></request>");

            // A charge item has no producer or package, so those two fields are empty. Only XCG
            // starts with "XC", so ZJLS00 reports a total of 1.
            Assert.Equal("血常规|全血|20.5||", Items(query("XC", "1"), "XMMC00", "XMGG00", "XMDJ00", "ProduceName", "Package"));
            Assert.Equal("1", Value(query("XC", "1"), "ZJLS00"));
            // For a drug, ProduceName is the producer's name and Package the spec's measure unit.
            Assert.Equal("阿莫西林胶囊|0.25g*24粒|12.5|华北制药|盒", Items(query("AM", "0"), "XMMC00", "XMGG00", "XMDJ00", "ProduceName", "Package"));
            // "XC" matches no drug input code, which gives the drug-specific error.
            Assert.Equal("未能正确获取药品信息!", Value(query("XC", "0"), "ERRMSG"));
            Assert.Equal("项目类型不正确!", Value(query("XC", "2"), "ERRMSG"));
        }

        [Fact]
        public void GetChargeAndDrugsInfoDGNamesTheInvoiceItemOrTheDrugClass()
        {
            PriceLists();
            Func<string, string, string> query = (code, type) => service.GetChargeAndDrugsInfoDG("<request><YPYJSZM>" + code + "</YPYJSZM><XMLXBH>" + type + "</XMLXBH><QSYM00>1</QSYM00><MYJLS0>10</MYJLS0></request>");

            // An empty input code lists both charge items. XMLB00 is the invoice item name, and
            // NCG's empty spec leaves XMGG00 blank.
            Assert.Equal("血常规|次|20.5|全血|检验费;尿常规|次|10||检验费", Items(query("", "1"), "XMMC00", "XMDW00", "XMDJ00", "XMGG00", "XMLB00"));
            // For drugs XMGG00 is the spec and producer joined with two spaces, and XMLB00 is the
            // drug class name.
            Assert.Equal("阿莫西林胶囊|盒|12.5|0.25g*24粒  华北制药|抗生素", Items(query("AM", "0"), "XMMC00", "XMDW00", "XMDJ00", "XMGG00", "XMLB00"));
            Assert.Equal("未能正确获取医疗信息!", Value(query("ZZZ", "1"), "ERRMSG"));
        }

        [Fact]
        public void QueryPatPrepayRecordListsTheOutpatientOrTheInpatientDepositsOfTheCard()
        {
            InPatient(1);
            // Prepay 41 falls on 06-10, inside the range, and 42 on 07-10, outside it.
            Exec("INSERT INTO OUT_PREPAY_RECORD (OUT_PREPAY_ID, PAT_ID, AMOUNT, PREPAY_TYPE, CREATE_TIME) VALUES (41, 9, 50, 1, '2024-06-10 08:30:00'), (42, 9, 20, 1, '2024-07-10 08:30:00')");
            Exec("INSERT INTO OUT_PREPAY_PAYMENT_RECORD (OUT_PREPAY_ID, PAY_TYPE_ID, AMOUNT) VALUES (41, 3, 50), (42, 1, 20)");
            // The inpatient deposit at 2024-06-30 18:00 must be listed for a range ending
            // 2024-06-30, so the end date includes that whole day.
            Exec("INSERT INTO PREPAY_RECORD (PREPAY_ID, PAT_IN_HOS_ID, AMOUNT, PREPAY_TYPE, CREATE_TIME) VALUES (51, 7, 1000, 2, '2024-06-30 18:00:00')");
            Exec("INSERT INTO PREPAY_PAYMENT_RECORD (PREPAY_ID, PAY_TYPE_ID, AMOUNT) VALUES (51, 1, 1000)");
            // ZHLX00 selects the account: 1 for outpatient prepays and 2 for inpatient deposits. 3
            // is refused.
            Func<string, string> query = type => service.QueryPatPrepayRecord("<request><CTYPE0>2</CTYPE0><CARDNO>0000000009</CARDNO><PATID0></PATID0>"
                + "<KSRQI0>2024-06-01</KSRQI0><JZRQI0>2024-06-30</JZRQI0><ZHLX00>" + type + "</ZHLX00></request>");
            string[] names = { "CZLX00", "SZLX00", "JYJE00", "JYRQ00", "JYSJ00" };

            // CZLX00 is the pay type name (pay type 3 here). JYRQ00 and JYSJ00 split the creation
            // time into yyyyMMdd and HH:mm:ss.
            Assert.Equal("银行卡|充值|50|20240610|08:30:00", Items(query("1"), names));
            Assert.Equal("现金|充值|1000|20240630|18:00:00", Items(query("2"), names));
            Assert.Equal("账户类型不正确!", Value(query("3"), "ERRMSG"));
            Exec("DELETE FROM PREPAY_RECORD");
            // With no inpatient deposit left, the inpatient query gives its own no-records
            // message.
            Assert.Equal("没有住院预交金记录", Value(query("2"), "ERRMSG"));
        }

        [Fact]
        public void GetRegiseterDeptListsTheRegisteringClinicsOfTheUsersHospital()
        {
            // Only D2 is listed, for the reasons given at the department seed.
            Assert.Equal("D2|内科", Items(service.GetRegiseterDept("<Request><UserID>U1</UserID></Request>"), "DeptCode", "DeptName"));
            Exec("UPDATE DEPARTMENT SET FLAG_REGISTER = 0");
            // With no registering department left, the answer is status 2.
            Assert.Equal("2", Status(service.GetRegiseterDept("<Request><UserID>U1</UserID></Request>")));
        }

        [Fact]
        public void GetRegDocListsTheDoctorsOnWatchNowWithTheirRegisterFee()
        {
            // Schedule cycle 1 for today with no begin or end time uses SQLite's
            // date('now','localtime') to match the current day.
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, HOSPITAL_ID, REGISTER_CLASS_ID, CYCLE_ID, WORK_DATE) VALUES ('DOC1', 'D2', 'H1', 3, 1, date('now','localtime'))");
            // Cycle 2 today runs 00:00–00:00 and must not appear, so only one doctor row is
            // expected below.
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, HOSPITAL_ID, REGISTER_CLASS_ID, CYCLE_ID, WORK_DATE, WATCH_SCHEDULE_BEGIN_TIME, WATCH_SCHEDULE_END_TIME)"
                + " VALUES ('DOC1', 'D2', 'H1', 3, 2, date('now','localtime'), '00:00', '00:00')");

            string answer = service.GetRegDoc("<Request><UserID>U1</UserID><DeptId>D2</DeptId></Request>");

            // RegFee is 15, the class's PRICE_SECOND, not PRICE_FIRST 20. RankID and RankName come
            // from DOC1's post title.
            Assert.Equal("DOC1|李医生|2|主任医师|3|专家号|15", Items(answer, "DoctID", "DoctName", "RankID", "RankName", "TypeID", "TypeName", "RegFee"));
            // D3 has no schedule, so the answer is status 2.
            Assert.Equal("2", Status(service.GetRegDoc("<Request><UserID>U1</UserID><DeptId>D3</DeptId></Request>")));
        }

        [Fact]
        public void ExecRegisterRegistersThePatientWithAPaidFeeInvoice()
        {
            // PayMode 0 with the correct fee of 15.
            string answer = service.ExecRegister(Register("0", "15"));

            Assert.Equal("1", Status(answer));
            Assert.Equal("H1|专家号|内科|李医生|主任医师|R1|15|15", Items(answer, "HospID", "TypeName", "DeptName", "DoctName", "RankName", "RegID", "RegFee", "PersonalPay"));
            DataRow register = Rows("SELECT OUT_PAT_ID, OUT_CARD_ID, DEPT_ID, DOC_ID, REGISTER_CLASS_ID, AMOUNT, REGISTER_SOURCE, INVOICE_ID FROM REGISTER")[0];
            // The registration row records patient and card 9, the department, doctor and class
            // from the request, amount 15 and REGISTER_SOURCE 1. Its INVOICE_ID links to the fee
            // invoice checked next.
            Assert.Equal(new object[] { 9L, 9L, "D2", "DOC1", 3L, 15m, 1L }, register.ItemArray.Take(7));
            // PayMode 0 pays the invoice with pay type 1.
            Assert.Equal(new object[] { 15m, 1L, 15m }, Rows("SELECT M.GET_AMOUNT, Y.PAY_TYPE_ID, Y.AMOUNT FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_PAY Y ON Y.INVOICE_ID = M.INVOICE_ID"
                + " WHERE M.INVOICE_ID = @p0", register[7])[0].ItemArray);
            // PayMode 0 writes no bank settlement even though the request carries a BankTran
            // block.
            Assert.Empty(Rows("SELECT * FROM BANK_SETTLE_RECORD"));
        }

        [Fact]
        public void ExecRegisterByBankCardRecordsTheBankSettlementAndRefusesAWrongFee()
        {
            // PayMode 1 paying 20 against a fee of 15.
            string answer = service.ExecRegister(Register("1", "20"));

            // The mismatch message quotes both amounts, and no registration or invoice is written.
            Assert.Equal(new[] { "2", "支付金额20与挂号费15不符" }, new[] { Status(answer), Value(answer, "ERRMSG") });
            Assert.Empty(Rows("SELECT * FROM REGISTER"));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_MAIN"));

            Assert.Equal("1", Status(service.ExecRegister(Register("1", "15"))));
            // PayMode 1 pays with pay type 3.
            Assert.Equal(3L, Scalar("SELECT Y.PAY_TYPE_ID FROM OUT_CHARGE_PAY Y"));
            DataRow settle = Rows("SELECT OUT_PAT_ID, BANK_NO, TRAN_AMOUNT, BANK_SETTLE_NO, AUTO_TRAN_NO, SERVICE_CODE, SETTLE_STATUS FROM BANK_SETTLE_RECORD")[0];
            // BankTran fills the settlement: card number, serial T01 as BANK_SETTLE_NO and POS P01
            // as AUTO_TRAN_NO, with service code "5" and status 2.
            Assert.Equal(new object[] { 9L, "6222000011112222", 15m, "T01", "P01", "5", 2L }, settle.ItemArray);
            // CardType 1 is refused. Only 0 is accepted by this method.
            Assert.Contains("卡类型不正确", service.ExecRegister(Register("1", "15").Replace("<CardType>0", "<CardType>1")));
        }

        [Fact]
        public void ExecCardRechargeOfAnotherWayBooksTheAmountWithTheGivenPayType()
        {
            // RechargeType 3 with PayTypeId 3 uses serial B006.
            Assert.Equal("1", Status(service.ExecCardRecharge(Recharge("3", "40", "B006", "3"))));

            // 50 + 40 = 90. The prepay and its payment both carry 40, booked with pay type 3.
            Assert.Equal(90m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            Assert.Equal(new object[] { 40m, 3L, 40m }, Rows("SELECT R.AMOUNT, Y.PAY_TYPE_ID, Y.AMOUNT FROM OUT_PREPAY_RECORD R"
                + " JOIN OUT_PREPAY_PAYMENT_RECORD Y ON Y.OUT_PREPAY_ID = R.OUT_PREPAY_ID WHERE Y.BUSINESS_NO = 'B006'")[0].ItemArray);
        }
    }
}
