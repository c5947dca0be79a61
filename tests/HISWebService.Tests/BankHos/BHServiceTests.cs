/*
 * Tests BHService.BankHosCommService. Each test sends a business code and a data fragment against
 * a seeded database, then checks the XML answer and the rows the service wrote. The constructor
 * seeds patient 9, who has card 9 and account 9, plus three departments and three register
 * classes, one of each switched off so the listing and refusal tests have something to leave out.
 * Call is the single way in, and it also checks that the returned string equals the out parameter.
 * Sign binds bank card 6222 straight in SQL, so tests that need a signed card do not depend on
 * code 201.
 */
using System.Linq;
using System.Xml.Linq;
using HISWebService.BankHos;
using Xunit;

namespace HISWebService.Tests.BankHos
{
    /// <summary>
    /// BHService.BankHosCommService 的各业务码（银行卡签约、挂号、消费查询）
    /// </summary>
    public class BHServiceTests : TestDatabase
    {
        public BHServiceTests()
        {
            // D3 has FLAG_REGISTER 0, so code 302 lists only D2 and D4, in ORDER_NO order.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, INPUT_CODE, FLAG_REGISTER, ORDER_NO, HOSPITAL_ID) VALUES"
                + " ('D2', '02', '内科', 'NK', 1, 1, 'H1'), ('D3', '03', '检验科', 'JYK', 0, 2, 'H1'), ('D4', '04', '外科', 'WK', 1, 3, 'H1')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女')");
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (2, '就诊卡', 1), (3, '银行卡', 3)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME) VALUES (1, '医保'), (2, '自费')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, MEASURE_UNIT_NAME) VALUES (2, 'XCG', '血常规', 20, '次'), (3, 'GHF', '挂号费', 10, '次')");
            // Class 1 charges 10 on a first visit and 8 afterwards, which the register test
            // traces. Class 3 has FLAG_INVALID 1, so 303 leaves it out and 301 refuses it.
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, ORDER_NO, CHARGE_ID, FLAG_INVALID) VALUES"
                + " (1, '普通号', 10, 8, 1, 3, 0), (2, '专家号', 30, 25, 2, 3, 0), (3, '停用号', 5, 5, 3, 3, 1)");
            // Patient 9 points at card 9 and account 9 with charge class 2, and every signed-card
            // lookup lands on this row.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_ACCOUNT_ID, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, CHARGE_CLASS_ID, FLAG_INVALID)"
                + " VALUES (9, '0000000009', 9, 9, '张三', 1, '1980-05-01 00:00:00', '440101198005011234', '13800000000', 2, 0)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, HOSPITAL_ID, CARD_STATUS) VALUES (9, '0000000009', 1, 9, 9, 'H1', 0)");
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID) VALUES (9, 9)");
        }

        /// <summary>
        /// Wraps data in a data element and asserts that the return value and the out string match
        /// before parsing, so every test checks both outputs.
        /// </summary>
        private static XElement Call(string busiCode, string data)
        {
            string returnStr;
            string answer = new BHService().BankHosCommService(busiCode, "<data>" + data + "</data>", out returnStr);
            Assert.Equal(answer, returnStr);
            return XElement.Parse(answer);
        }

        /// <summary>
        /// A missing element gives null, not an empty string, so an expected "" fails when the
        /// service omits the element.
        /// </summary>
        private static string[] Values(XElement element, params string[] names)
        {
            return names.Select(n => (string)element.Element(n)).ToArray();
        }

        /// <summary>
        /// Reads the first column of the first row; the asserts expect counts as long and money as
        /// decimal, hence 3L and 0m.
        /// </summary>
        private static object Scalar(string sql)
        {
            return Rows(sql)[0][0];
        }

        private static void Sign()
        {
            // Binds the bank card directly, bypassing code 201.
            Exec("UPDATE OUT_CARDS SET SIGN_BANK_CARD_CODE = '6222' WHERE OUT_CARD_ID = 9");
        }

        private static XElement Register(string deptId, string regTypeId)
        {
            // Always sends bank card 6222, TranID T1 and RegAmount 10. The second call in the
            // register test still charges 8, so the fee follows the register class, not RegAmount.
            return Call("301", "<BankCardNo>6222</BankCardNo><TranID>T1</TranID><DeptId>" + deptId + "</DeptId><RegTypeId>" + regTypeId + "</RegTypeId><RegAmount>10</RegAmount>");
        }

        [Fact]
        public void SelectPatInfoFindsThePatientByHisCardOrSignedBankCard()
        {
            Sign();
            string[] names = { "ReturnValue", "BankCardNo", "HisCardNo", "PatName", "Sex", "BirthDay", "TelNo" };
            string[] expected = { "1", "6222", "0000000009", "张三", "男", "1980-05-01", "13800000000" };
            // Looking up by his card with an empty bank card and by the signed bank card must give
            // the same fields. The birthday comes back as a date only and the sex as its SEX_NAME.
            Assert.Equal(expected, Values(Call("101", "<BankCardNo></BankCardNo><HisCardNo>0000000009</HisCardNo>"), names));
            Assert.Equal(expected, Values(Call("101", "<BankCardNo>6222</BankCardNo><HisCardNo></HisCardNo>"), names));

            // An unknown bank card gives ReturnValue 0 and an ErrMsg that starts with the message
            // followed by the card number.
            XElement answer = Call("101", "<BankCardNo>6999</BankCardNo><HisCardNo></HisCardNo>");
            Assert.Equal("0", (string)answer.Element("ReturnValue"));
            Assert.StartsWith("未能读取患者信息！6999", (string)answer.Element("ErrMsg"));
            // Three calls leave three rows in each log, and the service log rows all carry the
            // fixed user id asserted here.
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM ERROR_LOG WHERE METHOD_NAME = 'AddErro'"));
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'SelectPatInfo' AND USER_SYS_ID = '100000006'"));
        }

        private static XElement SignContract(string hisCardNo, string patName)
        {
            return Call("201", "<BankCardNo>6222</BankCardNo><HisCardNo>" + hisCardNo + "</HisCardNo><PatName>" + patName + "</PatName><IdCardNo>440101198005011234</IdCardNo>");
        }

        [Fact]
        public void SignContractBindsTheBankCardToTheMatchingPatientsCardOnce()
        {
            // A matching name and card sign the card and return patient id 9 with an empty ErrMsg;
            // a second attempt is refused.
            Assert.Equal(new[] { "1", "", "9" }, Values(SignContract("0000000009", "张三"), "ReturnValue", "ErrMsg", "PatId"));
            Assert.Equal("6222", Scalar("SELECT SIGN_BANK_CARD_CODE FROM OUT_CARDS WHERE OUT_CARD_ID = 9"));
            Assert.Equal("该患者已经进行签约！", (string)SignContract("0000000009", "张三").Element("ErrMsg"));
            // The first log row read must name SignContract.
            Assert.Equal("SignContract", Scalar("SELECT METHOD_NAME FROM BANK_SERVICE_LOG"));
        }

        [Fact]
        public void SignContractRefusesAnotherNameAnUnknownCardAndACardOutOfUse()
        {
            // A different name, a card number not in OUT_CARDS and a card with status 2 each get
            // their own message.
            Assert.Equal(new[] { "0", "患者信息不符或不存在！" }, Values(SignContract("0000000009", "李四"), "ReturnValue", "ErrMsg"));
            Assert.Equal("该卡号不存在！", (string)SignContract("0000000099", "张三").Element("ErrMsg"));
            Exec("UPDATE OUT_CARDS SET CARD_STATUS = 2");
            Assert.Equal("该就诊卡当前不可用", (string)SignContract("0000000009", "张三").Element("ErrMsg"));
            // None of the refusals may leave a signed card behind.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_CARDS WHERE SIGN_BANK_CARD_CODE IS NOT NULL"));
        }

        [Fact]
        public void SignContractWithoutHisCardCreatesASelfPayingPatientWithACardOnTheBankCard()
        {
            // With HisCardNo empty, the service creates a new patient on the bank card, taking the
            // birthday and sex from the request.
            XElement answer = Call("201", "<BankCardNo>6333</BankCardNo><HisCardNo></HisCardNo><PatName>李四</PatName><IdCardNo>440101199002031111</IdCardNo>"
                + "<Birthday>1990-02-03</Birthday><Sex>女</Sex>");
            Assert.Equal("1", (string)answer.Element("ReturnValue"));
            var pat = Rows("SELECT P.OUT_PAT_ID, P.PAT_NAME, P.SEX, P.PAT_IDCARD, P.CHARGE_CLASS_ID, C.OUT_CARD_NO, C.CARD_STATUS, A.BALANCE FROM OUT_PAT P"
                + " JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID JOIN PAT_ACCOUNT A ON A.PAT_ACCOUNT_ID = C.PAT_ACCOUNT_ID WHERE C.SIGN_BANK_CARD_CODE = '6333'")[0];
            // OUT_PAT_ID is generated, so it is skipped. The rest shows 女 stored as SEX_ID 2,
            // self-pay class 2, card number 0000000001, card status 0 and a zero balance.
            Assert.Equal(new object[] { "李四", 2L, "440101199002031111", 2L, "0000000001", 0L, 0m }, pat.ItemArray.Skip(1).ToArray());
            // PatId in the answer is the generated OUT_PAT_ID.
            Assert.Equal(pat[0].ToString(), (string)answer.Element("PatId"));
        }

        [Fact]
        public void CancelContractUnbindsTheSignedBankCard()
        {
            // Cancelling before any sign is refused.
            Assert.Equal("该患者并未签约！", (string)Call("202", "<BankCardNo></BankCardNo><HisCardNo>0000000009</HisCardNo>").Element("ErrMsg"));
            Sign();
            Assert.Equal("1", (string)Call("202", "<BankCardNo>6222</BankCardNo><HisCardNo></HisCardNo>").Element("ReturnValue"));
            // Cancelling stores an empty string, not NULL, in SIGN_BANK_CARD_CODE.
            Assert.Equal("", Scalar("SELECT SIGN_BANK_CARD_CODE FROM OUT_CARDS WHERE OUT_CARD_ID = 9"));
            // After the cancel the bank card matches no card, so a second cancel fails with the
            // not-found message rather than the not-signed one.
            Assert.Equal("该患者就诊卡信息在系统中不存在！", (string)Call("202", "<BankCardNo>6222</BankCardNo><HisCardNo></HisCardNo>").Element("ErrMsg"));
        }

        [Fact]
        public void SelectContractTellsWhetherTheBankCardIsSigned()
        {
            // Unsigned gives IsSign 0 and an empty BankCardNo; after Sign it gives IsSign 1 and
            // echoes the bank card.
            Assert.Equal(new[] { "1", "0", "", "0000000009", "张三" }, Values(Call("203", "<BankCardNo></BankCardNo><HisCardNo>0000000009</HisCardNo>"),
                "ReturnValue", "IsSign", "BankCardNo", "HisCardNo", "PatName"));
            Sign();
            Assert.Equal(new[] { "1", "1", "6222", "0000000009" }, Values(Call("203", "<BankCardNo>6222</BankCardNo><HisCardNo></HisCardNo>"),
                "ReturnValue", "IsSign", "BankCardNo", "HisCardNo"));
        }

        [Fact]
        public void RegisterChargesTheFirstVisitFeeToTheBankCardThenTheRevisitFee()
        {
            Sign();
            XElement answer = Register("D2", "1");
            Assert.Equal(new[] { "1", "", "6222", "0000000009", "张三" }, Values(answer, "ReturnValue", "ErrMsg", "BankCardNo", "HisCardNo", "PatName"));
            Assert.Equal("1", (string)Register("D2", "1").Element("ReturnValue"));

            // Each register joins to one invoice with one payment and one charge line, so the rows
            // come back one per register in REGISTER_ID order.
            var registers = Rows("SELECT R.OUT_PAT_ID, R.OUT_CARD_ID, R.DEPT_ID, R.REGISTER_CLASS_ID, R.OPERATOR_ID, R.OPERATOR_DEPT_ID, R.HOSPITAL_ID, R.AMOUNT,"
                + " M.GET_AMOUNT, P.PAY_TYPE_ID, P.AMOUNT, D.CHARGE_ID FROM REGISTER R JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = R.INVOICE_ID"
                + " JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID JOIN OUT_CHARGE_CURE D ON D.INVOICE_ID = M.INVOICE_ID ORDER BY R.REGISTER_ID");
            // On the first visit the amount, invoice total and payment are all PRICE_FIRST 10,
            // paid with PAY_TYPE 3 and charged as the class's CHARGE_ID 3. The operator,
            // department and hospital columns get the fixed values asserted.
            Assert.Equal(new object[] { 9L, 9L, "D2", 1L, "100000006", "96", "H1", 10m, 10m, 3L, 10m, 3L }, registers[0].ItemArray);
            // Skip(7).Take(4) picks R.AMOUNT, M.GET_AMOUNT, P.PAY_TYPE_ID and P.AMOUNT; the second
            // register costs PRICE_SECOND 8.
            Assert.Equal(new object[] { 8m, 8m, 3L, 8m }, registers[1].ItemArray.Skip(7).Take(4).ToArray());
            // The bank card pays, so the account balance stays 0.
            Assert.Equal(0m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void RegisterRefusesAnUnsignedBankCardAndAnInvalidRegisterClass()
        {
            // Without Sign the card counts as unusable or unsigned.
            Assert.Equal(new[] { "0", "该就诊卡当前不可用或未签约！" }, Values(Register("D2", "1"), "ReturnValue", "ErrMsg"));
            Sign();
            // Invalid class 3 fails at invoice creation, and the counts below show it leaves
            // neither a register row nor an invoice row.
            Assert.Equal(new[] { "0", "创建发票信息错误！" }, Values(Register("D2", "3"), "ReturnValue", "ErrMsg"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM REGISTER"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
        }

        [Fact]
        public void SelectRegeisterDeptListsTheRegisteringDepartments()
        {
            XElement answer = Call("302", "");
            Assert.Equal("2", (string)answer.Element("Count"));
            Assert.Equal(new[] { "D2:内科", "D4:外科" }, answer.Elements("Row").Select(r => (string)r.Element("DeptId") + ":" + (string)r.Element("DeptName")));
        }

        [Fact]
        public void SelectRegisterClassListsTheValidClassesWithTheirFee()
        {
            XElement answer = Call("303", "");
            // G29 drops trailing zeros, so a value like 10.00 compares as 10. RegAmount is
            // PRICE_FIRST, and class 3 is left out.
            Assert.Equal(new[] { "1:普通号:10", "2:专家号:30" }, answer.Elements("Row")
                .Select(r => (string)r.Element("RegTypeId") + ":" + (string)r.Element("RegTypeName") + ":" + decimal.Parse((string)r.Element("RegAmount")).ToString("G29")));
        }

        [Fact]
        public void SelectEffectiveRegisterListsTodaysValidRegisters()
        {
            Sign();
            Assert.Equal("该患者没有有效的挂号信息！", (string)Call("304", "<BankCardNo>6222</BankCardNo>").Element("ErrMsg"));
            // The three registers are a valid one from today, an invalid one from today and an old
            // valid one. Only the first qualifies, since SQLite's datetime('now','localtime')
            // dates it today.
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, DEPT_ID, REGISTER_CLASS_ID, REGISTER_TIME, AMOUNT, FLAG_INVALID) VALUES"
                + " (1, 9, 'D2', 1, datetime('now','localtime'), 10, 0), (2, 9, 'D4', 2, datetime('now','localtime'), 30, 1), (3, 9, 'D4', 2, '2020-01-01 08:00:00', 30, 0)");
            XElement row = Assert.Single(Call("304", "<BankCardNo>6222</BankCardNo>").Elements("Row"));
            Assert.Equal(new[] { "1", "普通号", "D2", "内科" }, Values(row, "RegTypeId", "RegTypeName", "DeptId", "DeptName"));
            Assert.Equal("该就诊卡当前不可用或未签约！", (string)Call("304", "<BankCardNo>6999</BankCardNo>").Element("ErrMsg"));
        }

        [Fact]
        public void SelectDetialExpendListsTheChargedItemsOfThePeriod()
        {
            Sign();
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, OUT_PAT_ID, GET_AMOUNT, CREATE_TIME) VALUES (1, 9, 40, '2024-03-05 10:00:00'), (2, 9, 20, '2024-04-05 10:00:00')");
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_ID, OUT_PAT_ID, CHARGE_ID, QUANTITY, GET_AMOUNT, EXE_DEPT_ID, BILL_DEPT_ID) VALUES (1, 9, 2, 2, 40, 'D3', 'D2'), (2, 9, 2, 1, 20, 'D3', 'D2')");
            // The begin date is fixed at 2024-03-01 and only the end date varies.
            string Query(string end) => "<BankCardNo>6222</BankCardNo><BeginTime>2024-03-01</BeginTime><EndTime>" + end + "</EndTime>";

            // Up to 31 March only invoice 1 (5 March) falls in range, giving one row: quantity 2,
            // sum 40, with departments D3 and D2 given by name.
            XElement row = Assert.Single(Call("401", Query("2024-03-31")).Elements("Row"));
            Assert.Equal(new[] { "XCG", "血常规", "次", "2", "40", "检验科", "内科" }, Values(row, "Itemcode", "Itemname", "unit", "amount", "sum", "ExecDept", "DeptName")
                .Select(v => decimal.TryParse(v, out decimal d) ? d.ToString("G29") : v));
            // Ending on 2 March excludes the 5 March invoice, so there are no charges.
            Assert.Equal("该患者没有费用信息！", (string)Call("401", Query("2024-03-02")).Element("ErrMsg"));
            Assert.Equal("该就诊卡当前不可用或未签约！", (string)Call("401", Query("2024-03-31").Replace("6222", "6999")).Element("ErrMsg"));
        }

        [Fact]
        public void SelectPatInfoAnswersWellFormedXmlForAnUnknownCardInARequestWithAnXmlDeclaration()
        {
            string returnStr;
            // The request carries its own XML declaration and bypasses Call, so no data wrapper is
            // added.
            string answer = new BHService().BankHosCommService("101", "<?xml version=\"1.0\" encoding=\"utf-8\"?><data><BankCardNo>6999</BankCardNo><HisCardNo></HisCardNo></data>", out returnStr);

            XElement output = XElement.Parse(answer);
            Assert.Equal("0", (string)output.Element("ReturnValue"));
            // ErrMsg holds the card number followed by the raw request, declaration included, and
            // the answer must still parse as XML.
            Assert.StartsWith("未能读取患者信息！6999,<?xml", (string)output.Element("ErrMsg"));
        }
    }
}
