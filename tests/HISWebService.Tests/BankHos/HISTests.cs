/*
 * Drives HIS.Call end to end against a seeded test database. Each test posts a Request XML whose
 * FunCode picks a business routine, then checks the answer's Header status and message, the Body
 * values, and the rows the routine wrote or left alone. The constructor seeds one patient (id 9,
 * card 0000000009, account balance 100), a cashier 1001 and a doctor 2001. AddCharges and
 * AddInPatient add pending charges or a hospital stay only for the tests that need them. Answers
 * go through Num so decimal formatting does not matter. Status 1 is success and 2 a refusal, while
 * a repeated bank serial number is answered with 0.
 */
using System.Linq;
using System.Xml.Linq;
using JALNOTOR;
using Xunit;

namespace HISWebService.Tests.BankHos
{
    /// <summary>
    /// HIS.Call 按 FunCode 转给 ExchangeParameter 的各业务
    /// </summary>
    public class HISTests : TestDatabase
    {
        private readonly HIS service = new HIS();

        /// <summary>
        /// Every test gets this fixed world. Operator 1001 works in D1 of hospital H1, and doctor
        /// 2001 works in clinic D2 with title 3. Pay types 2 and 3 are the ones the card-account
        /// and bank-card payments are expected to record. Register class 1 has a first price of 10
        /// and a second price of 8. Patient 9 owns card 9 and account 9, with balance and
        /// refundable balance both 100.
        /// </summary>
        public HISTests()
        {
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME, POST_TITLE_ID) VALUES ('1001', '收费员', NULL), ('2001', '李医生', 3)");
            Exec("INSERT INTO POST_TITLE (POST_TITLE_ID, POST_TITLE_NAME) VALUES (3, '主任医师')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_REGISTER) VALUES ('1001', '1001', 'D1', 'H1', 0), ('2001', '2001', 'D2', 'H1', 1)");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, DEPT_CLASS_ID, FLAG_REGISTER, HOSPITAL_ID) VALUES ('D1', '01', '收费处', 2, 0, 'H1'),"
                + " ('D2', '02', '内科', 1, 1, 'H1'), ('D3', '03', '检验科', 3, 0, 'H1'), ('D5', '05', '外院内科', 1, 1, 'H2')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女'), (9, '未知')");
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (1, '现金', 0), (2, '就诊卡', 1), (3, '银行卡', 3), (4, '自助现金', 2)");
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH) VALUES (1, '就诊卡', 10)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME) VALUES (1, '自费')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, SPEC, MEASURE_UNIT_NAME, EXE_DEPT_ID) VALUES"
                + " (2, 'XCG', '血常规', 20, '次', '次', 'D3'), (3, 'GHF', '挂号费', 10, '次', '次', 'D2')");
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, ORDER_NO, CHARGE_ID) VALUES (1, '普通号', 10, 8, 1, 3)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_ACCOUNT_ID, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, CHARGE_CLASS_ID, CREATE_TIME, FLAG_INVALID)"
                + " VALUES (9, '0000000009', 9, 9, '张三', 1, '1980-05-01 00:00:00', '440101198005011234', '13800000000', 1, '2024-01-01 08:00:00', 0)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, HOSPITAL_ID, CARD_STATUS, SIGN_BANK_CARD_CODE)"
                + " VALUES (9, '0000000009', 1, 9, 9, 'H1', 0, '6222000011112222')");
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE, BALANCE_BACK) VALUES (9, 9, 100, 100)");
            Exec("INSERT INTO PAT_ACCOUNT_RECORDS (PAT_ACCOUNT_ID, OUT_PAT_ID, CARD_ID, AMOUNT, AMOUNT_TYPE, BALANCE) VALUES (9, 9, 9, 100, 1, 100)");
        }

        /// <summary>
        /// Builds the request by plain string concatenation, so the card number and body must
        /// already be valid XML fragments. The header always names operator 1001 and patient 9;
        /// only FunCode, CardType and CardNo vary.
        /// </summary>
        private string Call(string funCode, string cardType, string cardNo, string body)
        {
            return service.Call("<Request><Header><FunCode>" + funCode + "</FunCode><CardType>" + cardType + "</CardType><CardNo>" + cardNo
                + "</CardNo><UserID>1001</UserID><PatientID>9</PatientID></Header><Body>" + body + "</Body></Request>");
        }

        /// <summary>
        /// Shortcut for the seeded patient's own card with card type 0, the hospital card type
        /// these routines accept.
        /// </summary>
        private string Call(string funCode, string body)
        {
            return Call(funCode, "0", "0000000009", body);
        }

        /// <summary>
        /// Returns the Header's Status and ResultMsg, in that order, so tests can compare both
        /// against a two-element array.
        /// </summary>
        private static string[] Status(string answer)
        {
            XElement header = XElement.Parse(answer).Element("Header");
            return new[] { (string)header.Element("Status"), (string)header.Element("ResultMsg") };
        }

        /// <summary>
        /// Reads the named children in order and normalises each through Num. A missing child comes
        /// back as null rather than throwing.
        /// </summary>
        private static string[] Values(XElement element, params string[] names)
        {
            return names.Select(n => Num((string)element.Element(n))).ToArray();
        }

        private static XElement Body(string answer)
        {
            return XElement.Parse(answer).Element("Body");
        }

        /// <summary>
        /// Takes the first cell of the first row. The query must return at least one row, or
        /// indexing throws.
        /// </summary>
        private static object Scalar(string sql)
        {
            return Rows(sql)[0][0];
        }

        /// <summary>
        /// 李医生（内科）开的两条待收费：应收 36 + 20
        /// </summary>
        private void AddCharges()
        {
            // Both rows share bill dept D2, exec dept D3, doctor 2001 and March 2 times. Together
            // they give the totals the tests expect: gross 40+20=60, discount 4+0=4, payable
            // 36+20=56.
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (PAT_ID, CARD_ID, CHARGE_ID, PRICE, QUANTITY, UNIT, SPEC, AMOUNT, PREFERENTIAL_AMOUNT, GET_AMOUNT, CHARGE_CLASS_ID,"
                + " BILL_DEPT_ID, EXE_DEPT_ID, DOC_SYS_ID, IS_INVALID, CREATE_TIME) VALUES"
                + " (9, 9, 2, 20, 2, '次', '次', 40, 4, 36, 1, 'D2', 'D3', '2001', 0, '2024-03-02 09:00:00'),"
                + " (9, 9, 2, 20, 1, '次', '次', 20, 0, 20, 1, 'D2', 'D3', '2001', 0, '2024-03-02 09:05:00')");
        }

        private void AddInPatient()
        {
            // The stay row carries prepay 1000, and stay 7 links back to outpatient 9, which lets
            // lookups by the seeded card find it.
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX, BIRTHDATE) VALUES (5, 9, '张三', 1, '1980-05-01 00:00:00')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, HOSPITAL_ID, PAT_CLINIC_ID, CHARGE_CLASS_ID, TOTAL_PREPAY, TOTAL_COSTS)"
                + " VALUES (7, 'ZY000007', 5, 9, 'H1', 'D2', 1, 1000, 300)");
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID, TOTAL_PREPAY) VALUES (7, 1000)");
        }

        [Fact]
        public void NetworkTestAnswersAndAnUnknownCodeAnswersNothing()
        {
            // An unknown FunCode yields an empty string, not an error answer, so Status cannot be
            // applied to it.
            Assert.Equal("1", Status(Call("1010", ""))[0]);
            Assert.Equal("", Call("9999", ""));
        }

        [Fact]
        public void GetOutPatInfoGivesThePatientAndItsRefundableBalance()
        {
            // Money is 100, matching the seeded account, where balance and refundable balance are
            // both 100. The sex comes out as the SEX table's name for code 1.
            XElement body = Body(Call("1011", ""));
            Assert.Equal(new[] { "0000000009", "9", "100", "张三", "男", "6222000011112222", "440101198005011234" },
                Values(body, "OutPatientNO", "OutPatientID", "Money", "Name", "Sex", "BankCardNO", "IDCardNo"));
            // An unknown card and a wrong card type are both refusals with status 2. The final
            // count shows that all three calls here, failures included, write a log row.
            Assert.Equal(new[] { "2", "无该患者信息" }, Status(Call("1011", "0", "0000000088", "")));
            Assert.Equal(new[] { "2", "参数错误：卡类型不正确,请使用:院内诊疗卡" }, Status(Call("1011", "1", "440101198005011234", "")));
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'GetOutPatInfo'"));
        }

        [Fact]
        public void GetPatInHosInfoGivesTheStayOfTheCardsPatient()
        {
            // Before AddInPatient the card's patient has no stay, so the lookup is refused.
            // Afterwards HspID is the stay id and DeptName is resolved from PAT_CLINIC_ID D2.
            Assert.Equal(new[] { "2", "未能根据卡号获取到相应住院患者的信息" }, Status(Call("1012", "")));
            AddInPatient();
            XElement body = Body(Call("1012", ""));
            Assert.Equal(new[] { "7", "ZY000007", "1000", "张三", "D2", "内科" }, Values(body, "HspID", "OutPatientNO", "Money", "Name", "DeptID", "DeptName"));
        }

        [Fact]
        public void CheckIdCardNoTellsWhetherTheIdCardHasACard()
        {
            // Card type 1 means the card number is an ID card number. The status is 1 when an
            // outpatient has it and 0 otherwise, and card type 0 is refused here.
            Assert.Equal("1", (string)Body(Call("1110", "1", "440101198005011234", "")).Element("IDCardStatus"));
            Assert.Equal("0", (string)Body(Call("1110", "1", "440101190001010000", "")).Element("IDCardStatus"));
            Assert.Equal(new[] { "2", "参数错误：卡类型不正确,请使用:身份证" }, Status(Call("1110", "0", "440101198005011234", "")));
        }

        [Fact]
        public void AddOutPatientCreatesThePatientWithCardAndAccountOnce()
        {
            string body = "<Name>李四</Name><Sex>1</Sex><Birthday>1990-02-03</Birthday><IDCardType>1</IDCardType><IDCardNo>440101199002031111</IDCardNo>"
                + "<Address>广州市天河区</Address><PassWord>123</PassWord><Money></Money>";

            // The new card number comes from the header's CardNo. The empty Money is expected to
            // open the account with balance 0.
            Assert.Equal("1", Status(Call("1111", "0", "0000000010", body))[0]);
            var pat = Rows("SELECT P.PAT_NAME, P.SEX, P.PAT_IDCARD, A.ADDRESS_NAME, P.INPUT_CODE, C.OUT_CARD_NO, T.BALANCE FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID"
                + " JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID JOIN PAT_ACCOUNT T ON T.OUT_PAT_ID = P.OUT_PAT_ID WHERE P.PAT_NAME = '李四'")[0];
            // The row pins the stored sex code (2 for the request's Sex 1), the address kept in
            // ADDRESS, the input code LS, the card number and the zero balance.
            Assert.Equal(new object[] { "李四", 2L, "440101199002031111", "广州市天河区", "LS", "0000000010", 0m }, pat.ItemArray);
            // A second call with the same card number is refused, and the count stays at the
            // seeded patient plus the one new patient.
            Assert.Equal(new[] { "2", "参数错误：就诊卡号已存在" }, Status(Call("1111", "0", "0000000010", body)));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OUT_PAT"));
        }

        [Fact]
        public void GetRegiseterDeptListsTheClinicsOfTheOperatorsHospital()
        {
            // Only D2 comes back. D1 and D3 are not flagged for registration, and D5 is flagged
            // but belongs to H2, while operator 1001 works in H1.
            XElement item = Assert.Single(Body(Call("1211", "")).Element("Items").Elements("Item"));
            Assert.Equal(new[] { "D2", "内科" }, Values(item, "DeptID", "DeptName"));
        }

        [Fact]
        public void GetRegDocListsTheDoctorsOnWatchNowWithTheRevisitFee()
        {
            // Both schedule rows are for today. The first spans the whole day; the second ends one
            // second after midnight, so outside that second only the first is on watch.
            // Assert.Single also proves the doctor is not listed twice.
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, HOSPITAL_ID, REGISTER_CLASS_ID, CYCLE_ID, WORK_DATE, WATCH_SCHEDULE_BEGIN_TIME, WATCH_SCHEDULE_END_TIME) VALUES"
                + " ('2001', 'D2', 'H1', 1, 1, date('now','localtime'), '00:00', '23:59:59'), ('2001', 'D2', 'H1', 1, 2, date('now','localtime'), '00:00', '00:00:01')");
            XElement item = Assert.Single(Body(Call("1212", "<DeptID>D2</DeptID>")).Element("Items").Elements("Item"));
            // RegFee 8 is the class's PRICE_SECOND, not the PRICE_FIRST of 10.
            Assert.Equal(new[] { "2001", "李医生", "主任医师", "1", "普通号", "8" }, Values(item, "DoctID", "DoctName", "RankName", "TypeID", "TypeName", "RegFee"));
        }

        private string Register(string payMode, string regFee)
        {
            // PayMode chooses the payment source, and RegID R1 is expected to reappear as the bank
            // settlement's SETTLE_ID. The BankTran block is sent every time, even for card-account
            // payment.
            return Call("1215", "<HospID>H1</HospID><RegID>R1</RegID><DeptID>D2</DeptID><DoctID>2001</DoctID><TypeID>1</TypeID><PayMode>" + payMode + "</PayMode>"
                + "<RegFee>" + regFee + "</RegFee><BankTran><BankCardNo>6222000033334444</BankCardNo><BankTranSerNo>B9</BankTranSerNo><BankTranDate>2024-03-02</BankTranDate>"
                + "<BankTranTime>10:00:00</BankTranTime><POSID>P1</POSID></BankTran>");
        }

        [Fact]
        public void ExecRegisterRegistersAndPaysTheFeeFromTheCardAccount()
        {
            // PayMode 0 pays from the patient's card account. The invoice records pay type 2, and
            // both balance columns drop 100 to 92. No bank settlement row is written.
            string answer = Register("0", "8");
            Assert.Equal("1", Status(answer)[0]);
            Assert.Equal(new[] { "普通号", "内科", "李医生", "主任医师", "8", "8" }, Values(Body(answer), "TypeName", "DeptName", "DoctName", "RankName", "RegFee", "PersonalPay"));
            var register = Rows("SELECT R.OUT_PAT_ID, R.DOC_ID, R.AMOUNT, M.GET_AMOUNT, P.PAY_TYPE_ID, P.AMOUNT FROM REGISTER R JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = R.INVOICE_ID"
                + " JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID")[0];
            Assert.Equal(new object[] { 9L, "2001", 8m, 8m, 2L, 8m }, register.ItemArray);
            Assert.Equal(new object[] { 92m, 92m }, Rows("SELECT BALANCE, BALANCE_BACK FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9")[0].ItemArray);
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM BANK_SETTLE_RECORD"));
        }

        [Fact]
        public void ExecRegisterByBankCardRecordsTheBankSettlementAndLeavesTheAccount()
        {
            // PayMode 1 records pay type 3 and leaves the account at 100. The settlement row
            // carries the bank card, the amount, serial B9, POS id P1, service code 5, settle id
            // R1 and status 2.
            Assert.Equal("1", Status(Register("1", "8"))[0]);
            Assert.Equal(3L, Scalar("SELECT P.PAY_TYPE_ID FROM REGISTER R JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = R.INVOICE_ID"));
            Assert.Equal(100m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            var settle = Rows("SELECT BANK_NO, TRAN_AMOUNT, BANK_SETTLE_NO, AUTO_TRAN_NO, SERVICE_CODE, SETTLE_ID, SETTLE_STATUS FROM BANK_SETTLE_RECORD")[0];
            Assert.Equal(new object[] { "6222000033334444", 8m, "B9", "P1", "5", "R1", 2L }, settle.ItemArray);
        }

        [Fact]
        public void ExecRegisterRefusesAFeeOtherThanTheClassFeeOrMoreThanTheBalance()
        {
            // RegFee must equal the class fee of 8, and the account must cover it. After both
            // refusals no register or invoice exists and the balance stays at 5.
            Assert.Equal(new[] { "2", "支付金额10与挂号费8不符" }, Status(Register("0", "10")));
            Exec("UPDATE PAT_ACCOUNT SET BALANCE = 5, BALANCE_BACK = 5");
            Assert.Equal(new[] { "2", "账户余额不足" }, Status(Register("0", "8")));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM REGISTER"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
            Assert.Equal(5m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void GetClinicRecordSumsThePendingChargesPerDoctor()
        {
            // With no pending charges the call is refused. After AddCharges the two rows group
            // into one item whose RegID joins bill dept and doctor, D2_2001, with totals 60, 4 and
            // 56.
            Assert.Equal(new[] { "2", "无就诊记录" }, Status(Call("1610", "<StartDate>2024-03-01</StartDate><EndDate>2024-03-31</EndDate>")));
            AddCharges();
            XElement item = Assert.Single(Body(Call("1610", "<StartDate>2024-03-01</StartDate><EndDate>2024-03-31</EndDate>")).Element("Items").Elements("Item"));
            Assert.Equal(new[] { "D2_2001", "内科", "李医生", "60", "4", "56" }, Values(item, "RegID", "DeptName", "DoctName", "TotalFee", "FavoriFee", "PersonalFee"));
        }

        [Fact]
        public void GetOutOrderChargeTempListsTheDoctorsPendingItems()
        {
            AddCharges();
            // This extra pending row belongs to doctor 2999. It must not appear under D2_2001, so
            // the recipe keeps two details and a total of 60.
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (PAT_ID, CHARGE_ID, AMOUNT, GET_AMOUNT, DOC_SYS_ID, IS_INVALID) VALUES (9, 2, 20, 20, '2999', 0)");
            XElement recipes = Body(Call("1612", "<RegID>D2_2001</RegID>")).Element("Items").Element("RecipeList");
            Assert.Equal("60", Num((string)recipes.Element("RecipeInfo").Element("TotalFee")));
            var details = recipes.Element("RecipeDetailList").Elements("RecipeDetail").ToList();
            Assert.Equal(2, details.Count);
            // The first detail is the quantity 2 row: price 20 times 2 gives Fee 40, and Remark
            // carries the exec dept name.
            Assert.Equal(new[] { "XCG", "2", "血常规", "20", "2", "检验科", "40" }, Values(details[0], "ProNo", "ProID", "ProName", "Price", "Quantity", "Remark", "Fee"));
        }

        private string DoCash(string serialNo, string money)
        {
            // Only PayMode, the prepaid amount and the bank serial number are sent; the charges
            // themselves are the patient's pending rows.
            return Call("1615", "<PayMode>0</PayMode><PreChargeMoney>" + money + "</PreChargeMoney><BankTran><BankTranSerNo>" + serialNo + "</BankTranSerNo></BankTran>");
        }

        [Fact]
        public void DoCashPaysThePendingChargesFromTheCardAccountOnce()
        {
            // Paying exactly 56 turns both pending rows into one invoice, paid with pay type 2
            // from the account, so the balance falls 100 to 44 and the pending table is emptied.
            AddCharges();
            string answer = DoCash("T1", "56");
            Assert.Equal("1", Status(answer)[0]);
            XElement recipe = Body(answer).Element("Items").Element("RecipeList");
            Assert.Equal(new[] { "56", "4" }, Values(recipe.Element("Recipe"), "PersonalFee", "FavoriFee"));
            Assert.Equal(2, recipe.Element("RecipeDetailList").Elements("RecipeDetail").Count());

            var invoice = Rows("SELECT M.INVOICE_ID, M.GET_AMOUNT, P.PAY_TYPE_ID, P.AMOUNT, (SELECT TOTAL(GET_AMOUNT) FROM OUT_CHARGE_CURE D WHERE D.INVOICE_ID = M.INVOICE_ID)"
                + " FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID")[0];
            // The detail sum comes back as 56.0, a double, because SQLite's TOTAL returns a real.
            Assert.Equal(new object[] { 56m, 2L, 56m, 56.0 }, invoice.ItemArray.Skip(1).ToArray());
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP"));
            Assert.Equal(44m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            var settle = Rows("SELECT TRAN_AMOUNT, SERVICE_CODE, SETTLE_ID, SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'T1'")[0];
            // Settlement for the cash path uses service code 2, the invoice id as SETTLE_ID, and
            // status 2.
            Assert.Equal(new object[] { 56m, "2", invoice[0].ToString(), 2L }, settle.ItemArray);

            // Reusing serial T1 is answered with status 0 and creates no second invoice.
            Assert.Equal(new[] { "0", "该患者已存在对应的交易记录，请查对！" }, Status(DoCash("T1", "56")));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
        }

        [Fact]
        public void DoCashChargesNothingWhenThePaymentDiffersFromTheCharges()
        {
            AddCharges();
            // Paying 50 against 56 is refused. The settlement row is still written, with status 3,
            // while the invoice, the pending rows and the balance stay as they were.
            Assert.Equal("2", Status(DoCash("T2", "50"))[0]);
            Assert.Equal(3L, Scalar("SELECT SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'T2'"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP"));
            Assert.Equal(100m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void ExecCardRechargeAddsToTheAccountOncePerSerialNumber()
        {
            // Each call resends serial S1, which lets the second call exercise the duplicate
            // check.
            string Recharge() => Call("1710", "<RechargeType>1</RechargeType><BankCardNo>6222000033334444</BankCardNo><BankTranAmt>50</BankTranAmt>"
                + "<BankTranSerNo>S1</BankTranSerNo><BankTranDate>2024-03-02</BankTranDate><BankTranTime>10:00:00</BankTranTime>");

            Assert.Equal("1", Status(Recharge())[0]);
            // Recharge type 1 adds 50 to both balance columns, 100 to 150.
            Assert.Equal(new object[] { 150m, 150m }, Rows("SELECT BALANCE, BALANCE_BACK FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9")[0].ItemArray);
            var prepay = Rows("SELECT R.OUT_PREPAY_ID, R.PREPAY_CODE, R.AMOUNT, P.PAY_TYPE_ID, P.CARD_CODE, P.BUSINESS_NO FROM OUT_PREPAY_RECORD R"
                + " JOIN OUT_PREPAY_PAYMENT_RECORD P ON P.OUT_PREPAY_ID = R.OUT_PREPAY_ID")[0];
            Assert.Equal(new object[] { 50m, 3L, "6222000033334444", "S1" }, prepay.ItemArray.Skip(2).ToArray());
            var settle = Rows("SELECT BANK_NO, TRAN_AMOUNT, SETTLE_ID, SETTLE_STATUS, SETTLE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'S1'")[0];
            // The settlement links back to the prepay record: SETTLE_ID is its id as text and
            // SETTLE_CODE its PREPAY_CODE.
            Assert.Equal(new object[] { "6222000033334444", 50m, prepay[0].ToString(), 2L, prepay[1] }, settle.ItemArray);

            // The repeated serial is answered with status 0 and adds nothing, so the balance stays
            // 150.
            Assert.Equal(new[] { "0", "该流水号已存在交易记录，请查对！" }, Status(Recharge()));
            Assert.Equal(150m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void GetPatInBillRecordsListsTheBillsOfTheStayInThePeriod()
        {
            // Without a stay the call fails with a data error. Once one exists, a period with no
            // bills gets a different message.
            Assert.Equal(new[] { "2", "获取数据异常" }, Status(Call("2210", "<StartDate>2024-03-01</StartDate><EndDate>2024-03-31</EndDate>")));
            AddInPatient();
            Exec("INSERT INTO IN_BILL_RECORD (PAT_IN_HOS_ID, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, PRICE, QUANTITY, AMOUNT, PREFER_AMOUNT, EXEC_DEPT_ID, CREATE_TIME) VALUES"
                + " (7, 2, '血常规', 20, 2, 40, 4, 'D3', '2024-03-02 09:00:00'), (7, 2, '血常规', 20, 1, 20, 0, 'D3', '2024-04-01 09:00:00')");

            XElement body = Body(Call("2210", "<StartDate>2024-03-01</StartDate><EndDate>2024-03-31</EndDate>"));
            // Only the March bill is in range, so TotalFee is its 40 minus 4, which is 36; the
            // April bill is left out.
            Assert.Equal(new[] { "7", "张三", "自费", "内科", "36" }, Values(body, "PatientID", "PatName", "ChargeType", "DepName", "TotalFee"));
            XElement item = Assert.Single(body.Element("Items").Elements("Item"));
            Assert.Equal(new[] { "2024-03-02", "血常规", "2", "36", "检验科" }, Values(item, "Date", "ItemName", "Number", "ItemFee", "PerformDept"));
            Assert.Equal(new[] { "2", "无住院数据" }, Status(Call("2210", "<StartDate>2024-05-01</StartDate><EndDate>2024-05-31</EndDate>")));
        }

        /// <summary>
        /// 数值按最简形式比较（1500.00 → 1500），其他原样
        /// </summary>
        private static string Num(string value)
        {
            // Returns number.ToString("G29") when the text parses as a decimal, which drops
            // trailing zeros, for example 1500.00 to 1500. Text with a minus sign, such as dates,
            // and text starting with 0, such as card number 0000000009, is returned unchanged so
            // the leading zeros survive. Null fails the parse and comes back as null.
            decimal number;
            return decimal.TryParse(value, out number) && !value.Contains("-") && !value.StartsWith("0") ? number.ToString("G29") : value;
        }
    }
}
