/*
 * Drives TelsalinBHService, the bank self-service interface, end to end. Each test sends an XML
 * request, parses the XML answer, and checks ResultCode, ErrorMsg or ResultData together with the
 * rows the call wrote. The constructor seeds reference data and patient 9, whose card is 00000009
 * and whose account holds BALANCE 60 and BALANCE_BACK 40. PendingCharges adds an unpaid 40 blood
 * test and InPatient adds a hospital stay, only for the tests that need them. ResultCode 0 means
 * done, 1 means refused, and 2 means a repeated deposit.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using HISWebService.BankHos;
using Xunit;

namespace HISWebService.Tests.BankHos
{
    public class TelsalinBHServiceTests : TestDatabase
    {
        /// <summary>
        /// Today's local date as yyyy-MM-dd. It stamps pending charges and builds same-day query
        /// ranges.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own service and runs
        /// the seeding below.
        /// </summary>
        private readonly TelsalinBHService service = new TelsalinBHService();

        public TelsalinBHServiceTests()
        {
            // Doctors get a register class through their post title: DOC1 (title 2) maps to class
            // 2 and DOC2 (title 3) to class 1. U1 is the operator that every Request names.
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME, POST_TITLE_ID) VALUES ('U1', '自助机', NULL), ('DOC1', '李医生', 2), ('DOC2', '王医生', 3)");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_REGISTER) VALUES ('U1', 'U1', 'D1', 'H1', 0), ('DOC1', 'DOC1', 'D2', 'H1', 1), ('DOC2', 'DOC2', 'D2', 'H1', 1)");
            // Only D2 and D4 have FLAG_REGISTER 1, which is what QueryClinicDept lists. D3 is the
            // executing department of the pending charge.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, DEPT_CLASS_ID, FLAG_REGISTER, HOSPITAL_ID) VALUES"
                + " ('D1', '01', '收费处', 3, 0, 'H1'), ('D2', '02', '内科', 1, 1, 'H1'), ('D3', '03', '检验科', 2, 0, 'H1'), ('D4', '04', '外科', 1, 1, 'H1')");
            Exec("INSERT INTO POST_TITLE (POST_TITLE_ID, POST_TITLE_NAME) VALUES (2, '主任医师'), (3, '住院医师')");
            // The answers carry PRICE_SECOND as the fee: 20 for class 2 and 5 for class 1.
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, ORDER_NO, CHARGE_ID) VALUES (1, '普通号', 8, 5, 1, 1), (2, '专家号', 25, 20, 2, 1)");
            Exec("INSERT INTO POST_TITLE_VS_REGISTER_CLASS (POST_TITLE_ID, REGISTER_CLASS_ID) VALUES (2, 2), (3, 1)");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女')");
            Exec("INSERT INTO NATION (NATION_ID, NATION_NAME) VALUES (1, '汉族'), (2, '壮族')");
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (1, '现金', 1), (3, '银行卡', 3)");
            // Card type 1 expects 8 characters, so a card number of another length finds no card
            // type.
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH) VALUES (1, '就诊卡', 8)");
            // Charge class 1 allows prepay and class 2 does not, which InPatient(2) uses to test
            // the refusal.
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME, FLAG_CAN_PREPAY) VALUES (1, '自费', 1), (2, '公费', 0)");
            Exec("INSERT INTO INVOICE_ITEM (INVOICE_ITEM_ID, INVOICE_NAME) VALUES ('01', '挂号费'), ('02', '化验费')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, SPEC, MEASURE_UNIT_NAME, INVOICE_ITEM_ID) VALUES (1, '挂号费', 5, '次', '次', '01'), (2, '血常规', 20, '项', '项', '02')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_ACCOUNT_ID, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, CHARGE_CLASS_ID, NATION_ID, CREATE_TIME)"
                + " VALUES (9, '00000009', 9, 9, '张三', 1, '1980-05-01 00:00:00', '440101198005011234', '13800000000', 1, 1, '2024-01-01 08:00:00')");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, HOSPITAL_ID, CARD_STATUS) VALUES (9, '00000009', 1, 9, 9, 'H1', 0)");
            // BALANCE_BACK 40 is what QueryPatientInfo reports as AccBalance. BALANCE 60 is left
            // untouched by a bank-card OpPay.
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE, BALANCE_BACK) VALUES (9, 9, 60, 40)");
        }

        private static string Request(string body)
        {
            // Every request names U1 as UserID, and U1 later shows up as the cashier.
            return "<Request><UserID>U1</UserID>" + body + "</Request>";
        }

        private static XElement Answer(string xml)
        {
            return XElement.Parse(xml);
        }

        private static string Code(XElement answer)
        {
            return (string)answer.Element("ResultCode");
        }

        private static object Scalar(string sql)
        {
            // Returns the first column of the first row, and throws when the query returns no
            // rows.
            return Rows(sql)[0][0];
        }

        /// <summary>
        /// 患者 9 的待收费：内科李医生开、检验科执行的血常规 2 项（处方 P1）
        /// </summary>
        private static void PendingCharges()
        {
            // Quantity 2 at price 20 gives AMOUNT and GET_AMOUNT 40, and charge 2 falls under
            // invoice item 02. The timestamp is today at 09:00, so same-day ranges include it.
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (PAT_ID, CARD_ID, DOC_SYS_ID, BILL_DEPT_ID, EXE_DEPT_ID, CHARGE_ID, CHARGE_CLASS_ID, QUANTITY, UNIT, SPEC, PRICE, AMOUNT, GET_AMOUNT, PRES_CODE, HOSPITAL_ID, CREATE_TIME)"
                + " VALUES (9, 9, 'DOC1', 'D2', 'D3', 2, 1, 2, '项', '项', 20, 40, 40, 'P1', 'H1', @p0)", Today + " 09:00:00");
        }

        private static void InPatient(int chargeClassId)
        {
            // NATION_ID 2 differs from the outpatient's 1, so ZYQueryPatientInfo shows it reads
            // the inpatient record.
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, NATION_ID) VALUES (5, 9, '张三', 1, '1980-05-01 00:00:00', '440101198005011234', '13800000000', 2)");
            // TOTAL_PREPAY 1000 and TOTAL_COSTS 300 give the 700 left that ZYQueryPatientInfo
            // reports. The 1000 is also the base that deposits add to.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, HOSPITAL_ID, PAT_CLINIC_ID, CHARGE_CLASS_ID, PAT_IN_STATUS, PAT_IN_TIME, TOTAL_PREPAY, TOTAL_COSTS)"
                + " VALUES (7, 'ZY000007', 5, 9, 'H1', 'D2', @p0, 1, '2024-03-01 10:00:00', 1000, 300)", chargeClassId);
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID, TOTAL_PREPAY) VALUES (7, 1000)");
        }

        private string Deposit(string flowNo, string amount)
        {
            // PayMode DB with a BankNo and FlowNo is a bank-card payment, and a repeat is
            // recognised by its flow number.
            return service.ZYAddDeposit(Request("<HosNo>ZY000007</HosNo><PayMode>DB</PayMode><Amt>" + amount + "</Amt><BankNo>6222000011112222</BankNo><FlowNo>" + flowNo + "</FlowNo>"));
        }

        [Fact]
        public void CreateCardAddPositCreatesThePatientWithCardAccountAddressAndNation()
        {
            // Sex 女 maps to 2 and the short nation name 壮 to NATION_ID 2. The new patient gets
            // charge class 1 and a zero balance.
            XElement answer = Answer(service.CreateCardAddPosit(Request("<CardNo>00000010</CardNo><PatientName>李四</PatientName><Sex>女</Sex><Birthday>1990-02-03</Birthday>"
                + "<IDCardNo>440101199002031111</IDCardNo><Address>广州市天河区</Address><Pwd>123456</Pwd><Nation>壮</Nation>")));

            Assert.Equal("0", Code(answer));
            // Joins card, address and account to show that all three were created for the new
            // patient.
            var pat = Rows("SELECT P.OUT_PAT_ID, P.PAT_NAME, P.SEX, P.NATION_ID, A.ADDRESS_NAME, C.OUT_CARD_NO, P.CHARGE_CLASS_ID, T.BALANCE"
                + " FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID JOIN PAT_ACCOUNT T ON T.PAT_ACCOUNT_ID = P.PAT_ACCOUNT_ID"
                + " WHERE P.PAT_NAME = '李四'")[0];
            Assert.Equal(pat[0].ToString(), (string)answer.Element("ResultData").Element("PatientID"));
            Assert.Equal(new object[] { "李四", 2L, 2L, "广州市天河区", "00000010", 1L, 0m }, pat.ItemArray.Skip(1));
            // Opening a card with no deposit writes no prepay record, and the logged request must
            // not contain the password.
            Assert.Empty(Rows("SELECT * FROM OUT_PREPAY_RECORD"));
            Assert.DoesNotContain("123456", (string)Scalar("SELECT IN_VALUE FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'CreateCardAddPosit'"));
        }

        [Fact]
        public void CreateCardAddPositRefusesACardInUseAndWritesNothing()
        {
            XElement answer = Answer(service.CreateCardAddPosit(Request("<CardNo>00000009</CardNo><PatientName>王五</PatientName><Sex>男</Sex><Birthday>1990-02-03</Birthday>"
                + "<IDCardNo></IDCardNo><Address>A</Address><Pwd></Pwd><Nation>汉</Nation>")));

            // 00000009 already belongs to patient 9, so the call fails and OUT_PAT still holds
            // only the seeded row.
            Assert.Equal("1", Code(answer));
            Assert.Equal("参数错误：就诊卡号已存在", (string)answer.Element("ErrorMsg"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_PAT"));
        }

        [Fact]
        public void QueryPatientIDFindsThePatientAndHisInpatientNumberByCard()
        {
            InPatient(1);

            XElement data = Answer(service.QueryPatientID(Request("<CardNo>00000009</CardNo>"))).Element("ResultData");

            // InPatient(1) makes patient 9 an inpatient, so HosNo comes back alongside PatientID.
            Assert.Equal("9", (string)data.Element("PatientID"));
            Assert.Equal("ZY000007", (string)data.Element("HosNo"));
            // 00000099 has the configured length but matches no card, while 123 has no card type
            // of length 3. The two cases give different messages.
            XElement wrong = Answer(service.QueryPatientID(Request("<CardNo>00000099</CardNo>")));
            Assert.Equal("1", Code(wrong));
            Assert.Equal("无该患者信息", (string)wrong.Element("ErrorMsg"));
            Assert.Equal("未配置相应卡长度的卡类型", (string)Answer(service.QueryPatientID(Request("<CardNo>123</CardNo>"))).Element("ErrorMsg"));
        }

        [Fact]
        public void QueryPatientInfoGivesThePatientCardAndRefundableBalance()
        {
            XElement answer = Answer(service.QueryPatientInfo("<Request><PatientID>9</PatientID></Request>"));

            Assert.Equal("0", Code(answer));
            XElement data = answer.Element("ResultData");
            // AccBalance is 40, the BALANCE_BACK, not BALANCE 60. Dates lose their time part and
            // the phone number comes back with a prefix; this request carries no UserID.
            Assert.Equal(new[] { "0", "0", "1980-05-01", "440101198005011234", "张三", "00000009", "40", "男", "0732-13800000000", "汉族", "2024-01-01" },
                new[] { "CardStatus", "AuthenticationStatus", "Birthday", "IDCardNo", "PatientName", "CardNO", "AccBalance", "Sex", "TEL", "Nation", "CreateDate" }
                    .Select(n => (string)data.Element(n)));
            Assert.Equal("无该患者信息", (string)Answer(service.QueryPatientInfo("<Request><PatientID>99</PatientID></Request>")).Element("ErrorMsg"));
        }

        [Fact]
        public void QueryClinicDeptListsTheRegisteringClinicsOfTheHospital()
        {
            // DeptCode carries DEPT_ID, not DEPT_CODE, which is why D2 and D4 appear instead of 02
            // and 04.
            var depts = Answer(service.QueryClinicDept(Request(""))).Descendants("RecordInfo").Select(r => (string)r.Element("DeptCode") + (string)r.Element("DeptName"));

            Assert.Equal(new[] { "D2内科", "D4外科" }, depts);
        }

        [Fact]
        public void QueryOutDepaListGivesTheDeptsDoctorsWithTheirRegisterClassAndFee()
        {
            var docs = Answer(service.QueryOutDepaList(Request("<DeptCode>D2</DeptCode>"))).Descendants("RecordInfo")
                .Select(r => string.Join("|", new[] { "DocId", "DoctorName", "RegisterClassId", "ReglevelName", "Reg_Fee" }.Select(n => (string)r.Element(n))));

            // Each doctor's class comes from the post title, and Reg_Fee is that class's
            // PRICE_SECOND. D4 has no doctors, so it answers ResultCode 1.
            Assert.Equal(new[] { "DOC1|李医生|2|专家号|20", "DOC2|王医生|1|普通号|5" }, docs);
            Assert.Equal("1", Code(Answer(service.QueryOutDepaList(Request("<DeptCode>D4</DeptCode>")))));
        }

        [Fact]
        public void QueryClinicTypeListsTheRegisterClassesWithTheirFee()
        {
            var classes = Answer(service.QueryClinicType(Request(""))).Descendants("RecordInfoRegClassId")
                .Select(r => (string)r.Element("RegisterClassId") + (string)r.Element("RegisterClassName") + (string)r.Element("PayAmt"));

            Assert.Equal(new[] { "1普通号5", "2专家号20" }, classes);
        }

        /// <summary>
        /// PayAmt 20 equals the class-2 fee. DB becomes PAY_TYPE_ID 3 on the invoice, and the bank
        /// settlement is written with SERVICE_CODE 5 and SETTLE_STATUS 2.
        /// </summary>
        [Fact]
        public void OpRegistRegistersPaidByBankCardWithInvoiceAndBankSettlement()
        {
            XElement answer = Answer(service.OpRegist(Request("<PatientID>9</PatientID><DepId>D2</DepId><RegisterClassId>2</RegisterClassId>"
                + "<PayMode>DB</PayMode><PayAmt>20</PayAmt><BankCardNo>6222000011112222</BankCardNo><FlowNo>R001</FlowNo>")));

            Assert.Equal("0", Code(answer));
            var register = Rows("SELECT REGISTER_ID, OUT_PAT_ID, OUT_CARD_ID, DEPT_ID, REGISTER_CLASS_ID, AMOUNT, INVOICE_ID, REGISTER_SOURCE, OPERATOR_ID FROM REGISTER")[0];
            Assert.Equal(register[0].ToString(), (string)answer.Element("ResultData").Element("ReceiptNo"));
            Assert.Equal("内科", (string)answer.Element("ResultData").Element("SeeAddress"));
            // Skip(1).Take(5) checks OUT_PAT_ID through AMOUNT. REGISTER_SOURCE and OPERATOR_ID
            // are read but not asserted.
            Assert.Equal(new object[] { 9L, 9L, "D2", 2L, 20m }, register.ItemArray.Skip(1).Take(5));
            // The invoice is found through the INVOICE_ID stored on the register row.
            var pay = Rows("SELECT M.GET_AMOUNT, Y.PAY_TYPE_ID, Y.AMOUNT FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_PAY Y ON Y.INVOICE_ID = M.INVOICE_ID WHERE M.INVOICE_ID = @p0", register[6])[0];
            Assert.Equal(new object[] { 20m, 3L, 20m }, pay.ItemArray);
            var settle = Rows("SELECT OUT_PAT_ID, BANK_NO, TRAN_AMOUNT, SERVICE_CODE, SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'R001'")[0];
            Assert.Equal(new object[] { 9L, "6222000011112222", 20m, "5", 2L }, settle.ItemArray);
        }

        [Fact]
        public void OpRegistRefusesAPaymentThatIsNotTheRegisterFee()
        {
            XElement answer = Answer(service.OpRegist(Request("<PatientID>9</PatientID><DepId>D2</DepId><RegisterClassId>2</RegisterClassId>"
                + "<PayMode>DB</PayMode><PayAmt>25</PayAmt><BankCardNo>6222000011112222</BankCardNo><FlowNo>R002</FlowNo>")));

            // A payment of 25 against the fee of 20 is refused before anything is written. Unlike
            // a wrong OpPay amount, it leaves no register, no invoice and not even a settlement
            // record.
            Assert.Equal("1", Code(answer));
            Assert.Equal("未能执行：支付金额25与挂号费20不符", (string)answer.Element("ErrorMsg"));
            Assert.Empty(Rows("SELECT * FROM REGISTER"));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_MAIN"));
            Assert.Empty(Rows("SELECT * FROM BANK_SETTLE_RECORD"));
        }

        [Fact]
        public void QueryRegisterRecordListsThePatientsRegistersOfThePeriod()
        {
            // PayMode 0 pays cash with no bank fields. The 2020 row added next lies outside
            // today's range, so only the new register is listed.
            service.OpRegist(Request("<PatientID>9</PatientID><DepId>D2</DepId><RegisterClassId>1</RegisterClassId><PayMode>0</PayMode><PayAmt>5</PayAmt>"));
            Exec("INSERT INTO REGISTER (OUT_PAT_ID, DEPT_ID, DOC_ID, REGISTER_CLASS_ID, REGISTER_TIME, AMOUNT) VALUES (9, 'D4', 'DOC2', 1, '2020-01-01 08:00:00', 5)");

            var records = Answer(service.QueryRegisterRecord("<Request><PatientID>9</PatientID><BeginDate>" + Today + "</BeginDate><EndDate>" + Today + " 23:59:59</EndDate></Request>"))
                .Descendants("RecordInfo").ToList();

            Assert.Equal(Scalar("SELECT REGISTER_ID FROM REGISTER WHERE DEPT_ID = 'D2'").ToString(), (string)Assert.Single(records).Element("ReceiptNo"));
            Assert.Equal(new[] { "内科", "5" }, new[] { "DeptName", "Cost" }.Select(n => (string)records[0].Element(n)));
            // A range with no registers answers ResultCode 1.
            Assert.Equal("1", Code(Answer(service.QueryRegisterRecord("<Request><PatientID>9</PatientID><BeginDate>2021-01-01</BeginDate><EndDate>2021-12-31</EndDate></Request>"))));
        }

        [Fact]
        public void QueryCostSummaryAndDetailGiveThePendingCharges()
        {
            PendingCharges();

            XElement summary = Assert.Single(Answer(service.QueryCostSummary(Request("<PatientID>9</PatientID>"))).Descendants("RecordInfo"));
            // There is one row per department, doctor and invoice item. The 40 is the pending
            // charge of 2 × 20 under invoice item 02.
            Assert.Equal(new[] { "内科", "李医生", "化验费", "40" }, new[] { "DeptName", "DoctorName", "OrderClass", "OrderFee" }.Select(n => (string)summary.Element(n)));
            XElement detail = Assert.Single(Answer(service.QueryCostDetail(Request("<PatientID>9</PatientID>"))).Descendants("RecordInfo"));
            Assert.Equal(new[] { "血常规", "项", "项", "2", "20", "40" }, new[] { "ItemName", "ItemSpecs", "ItemUnits", "ItemQty", "ItemPrice", "Cost" }.Select(n => (string)detail.Element(n)));

            Exec("DELETE FROM OUT_ORDER_CHARGE_TMP");
            // No pending rows and an unknown patient give different messages.
            Assert.Equal("未能执行：没有要计费的费用", (string)Answer(service.QueryCostSummary(Request("<PatientID>9</PatientID>"))).Element("ErrorMsg"));
            Assert.Equal("参数异常:患者信息错误！", (string)Answer(service.QueryCostDetail(Request("<PatientID>99</PatientID>"))).Element("ErrorMsg"));
        }

        private string Pay(string flowNo, string amount)
        {
            // Patient, bank card and PayMode are fixed, so tests vary only the flow number and the
            // amount.
            return service.OpPay(Request("<PatientID>9</PatientID><PayMode>DB</PayMode><Amt>" + amount + "</Amt><BankNo>6222000011112222</BankNo><FlowNo>" + flowNo + "</FlowNo>"));
        }

        [Fact]
        public void OpPayChargesThePendingFeesOnceToAnInvoicePaidByBankCard()
        {
            PendingCharges();

            XElement answer = Answer(Pay("F001", "40"));

            Assert.Equal("0", Code(answer));
            var invoice = Rows("SELECT INVOICE_ID, INVOICE_CODE, GET_AMOUNT, OUT_PAT_ID FROM OUT_CHARGE_MAIN")[0];
            // ReceiptNo lists invoice IDs, each followed by a comma. DrugWindows names the
            // executing department D3.
            Assert.Equal(invoice[0] + ",", (string)answer.Element("ResultData").Element("ReceiptNo"));
            Assert.Equal("请到已下科室：检验科、做检查或领取药品", (string)answer.Element("ResultData").Element("DrugWindows"));
            Assert.Equal(new object[] { 40m, 9L }, invoice.ItemArray.Skip(2));
            Assert.Equal(new object[] { 3L, 40m }, Rows("SELECT PAY_TYPE_ID, AMOUNT FROM OUT_CHARGE_PAY")[0].ItemArray);
            Assert.Equal(40m, Convert.ToDecimal(Scalar("SELECT SUM(GET_AMOUNT) FROM OUT_CHARGE_CURE")));
            // The pending row is marked IS_INVALID. BALANCE stays 60 because the bank card paid,
            // not the account.
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE IS_INVALID = 0"));
            Assert.Equal(60m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT"));
            var settle = Rows("SELECT BANK_NO, TRAN_AMOUNT, SERVICE_CODE, SETTLE_ID, SETTLE_STATUS, SETTLE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'F001'")[0];
            // The settlement links to the invoice: SETTLE_ID is its ID and SETTLE_CODE its code,
            // with SERVICE_CODE 2 and status 2.
            Assert.Equal(new object[] { "6222000011112222", 40m, "2", invoice[0].ToString(), 2L, invoice[1].ToString() }, settle.ItemArray);

            // Reusing flow number F001 is refused and creates no second invoice.
            answer = Answer(Pay("F001", "40"));
            Assert.Equal("该患者已存在对应的交易记录，请查对！", (string)answer.Element("ErrorMsg"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
            // Cash payments without a FlowNo are not caught as repeats. Each new pending charge
            // becomes another invoice, giving counts of 2 and then 3.
            foreach (int paid in new[] { 2, 3 })
            {
                PendingCharges();
                service.OpPay(Request("<PatientID>9</PatientID><PayMode>0</PayMode><Amt>40</Amt>"));
                Assert.Equal((long)paid, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
            }
        }

        [Fact]
        public void OpPayWithAWrongAmountChargesNothingAndMarksTheSettlementFailed()
        {
            PendingCharges();

            // Paying 30 against a 40 bill charges nothing and leaves the pending row valid. A
            // settlement is still written, with TRAN_AMOUNT 0 and SETTLE_STATUS 3.
            XElement answer = Answer(Pay("F002", "30"));

            Assert.Equal("1", Code(answer));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_MAIN"));
            Assert.Single(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE IS_INVALID = 0"));
            Assert.Equal(new object[] { 0m, 3L }, Rows("SELECT TRAN_AMOUNT, SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'F002'")[0].ItemArray);
            Exec("DELETE FROM OUT_ORDER_CHARGE_TMP");
            // With nothing pending, even a fresh flow number is refused.
            Assert.Equal("未能执行：没有要计费的费用", (string)Answer(Pay("F003", "40")).Element("ErrorMsg"));
        }

        [Fact]
        public void ZYAddDepositAddsThePrepayOnceAndRecordsTheBankSettlement()
        {
            InPatient(1);

            // Adding 500 to TOTAL_PREPAY 1000 gives CardYuE 1500. The prepay has PREPAY_TYPE 2,
            // stay 7, inpatient 5 and cashier U1.
            XElement answer = Answer(Deposit("Z001", "500"));

            Assert.Equal("0", Code(answer));
            var prepay = Rows("SELECT PREPAY_ID, PREPAY_CODE, AMOUNT, PREPAY_TYPE, PAT_IN_HOS_ID, IN_PAT_ID, CASHER_ID FROM PREPAY_RECORD")[0];
            Assert.Equal((string)prepay[1], (string)answer.Element("ResultData").Element("ReceiptNo"));
            Assert.Equal("1500", (string)answer.Element("ResultData").Element("CardYuE"));
            Assert.Equal(new object[] { 500m, 2L, 7L, 5L, "U1" }, prepay.ItemArray.Skip(2));
            Assert.Equal(new object[] { 3L, 500m, "6222000011112222", "Z001" }, Rows("SELECT PAY_TYPE_ID, AMOUNT, CARD_CODE, BUSINESS_NO FROM PREPAY_PAYMENT_RECORD")[0].ItemArray);
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL"));
            var settle = Rows("SELECT OUT_PAT_ID, TRAN_AMOUNT, SERVICE_CODE, SETTLE_ID, SETTLE_STATUS, SETTLE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'Z001'")[0];
            // The settlement's OUT_PAT_ID column holds 7, the stay ID, with SERVICE_CODE 3.
            // SETTLE_ID and SETTLE_CODE point at the prepay.
            Assert.Equal(new object[] { 7L, 500m, "3", prepay[0].ToString(), 2L, prepay[1] }, settle.ItemArray);

            answer = Answer(Deposit("Z001", "500"));
            // A repeated flow number answers ResultCode 2 with the first receipt number and writes
            // no second prepay.
            Assert.Equal("2", Code(answer));
            Assert.Equal((string)prepay[1], (string)answer.Element("ResultData").Element("ReceiptNo"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM PREPAY_RECORD"));
            // Cash deposits without a FlowNo each add 100: 1500 → 1600 → 1700.
            foreach (string total in new[] { "1600", "1700" })
            {
                answer = Answer(service.ZYAddDeposit(Request("<HosNo>ZY000007</HosNo><PayMode>0</PayMode><Amt>100</Amt>")));
                Assert.Equal(total, (string)answer.Element("ResultData").Element("CardYuE"));
            }
        }

        [Fact]
        public void ZYAddDepositRefusesAChargeClassWithoutPrepay()
        {
            InPatient(2);

            // Charge class 2 has FLAG_CAN_PREPAY 0, so neither a prepay nor a settlement record is
            // written.
            XElement answer = Answer(Deposit("Z002", "500"));

            Assert.Equal("1", Code(answer));
            Assert.Equal("参数异常:患者本次入院的费别，不可以交押金！", (string)answer.Element("ErrorMsg"));
            Assert.Empty(Rows("SELECT * FROM PREPAY_RECORD"));
            Assert.Empty(Rows("SELECT * FROM BANK_SETTLE_RECORD"));
        }

        [Fact]
        public void ZYQueryAddBalanceRecordListsThePrepaysWithTheirPayment()
        {
            InPatient(1);
            Deposit("Z003", "300");

            XElement record = Assert.Single(Answer(service.ZYQueryAddBalanceRecord(Request("<HosNo>ZY000007</HosNo>"))).Descendants("RecordInfo"));

            // PayMode is the PAY_TYPE name for type 3, and UserID is the cashier from the request.
            Assert.Equal(new[] { "银行卡", "6222000011112222", "300", (string)Scalar("SELECT PREPAY_CODE FROM PREPAY_RECORD"), "U1" },
                new[] { "PayMode", "BankNo", "Money", "ReceiptNo", "UserID" }.Select(n => (string)record.Element(n)));
            Exec("DELETE FROM PREPAY_RECORD");
            Assert.Equal("未能执行：该患者没有预交金记录", (string)Answer(service.ZYQueryAddBalanceRecord(Request("<HosNo>ZY000007</HosNo>"))).Element("ErrorMsg"));
        }

        [Fact]
        public void ZYQueryPatientInfoGivesTheInpatientAndHisPrepayLeft()
        {
            InPatient(1);

            XElement info = Answer(service.ZYQueryPatientInfo(Request("<HosNo>ZY000007</HosNo>"))).Element("ResultData").Element("PatInfo");

            // Status is PAT_IN_STATUS 1, and AccBalance 700 is TOTAL_PREPAY 1000 minus TOTAL_COSTS
            // 300. The phone number comes back without the prefix that QueryPatientInfo adds.
            Assert.Equal(new[] { "1", "1980-05-01", "440101198005011234", "张三", "ZY000007", "700", "男", "13800000000", "壮族" },
                new[] { "Status", "Birthday", "IDCardNo", "PatientName", "HosNo", "AccBalance", "Sex", "TEL", "Nation" }.Select(n => (string)info.Element(n)));
            Assert.Equal("未能执行：没有该住院号对应的患者信息", (string)Answer(service.ZYQueryPatientInfo(Request("<HosNo>ZY9</HosNo>"))).Element("ErrorMsg"));
        }

        [Fact]
        public void QueryFeeDetailRecordListsTheInvoiceItemsOfThePeriod()
        {
            PendingCharges();
            Pay("F004", "40");

            XElement answer = Answer(service.QueryFeeDetailRecord(Request("<PatientID>9</PatientID><BeginDate>" + Today + "</BeginDate><EndDate>" + Today + " 23:59:59</EndDate>")));

            XElement record = Assert.Single(answer.Descendants("RecordInfo"));
            // Here ReceiptNo is the invoice's INVOICE_CODE, whereas OpPay answers with invoice
            // IDs.
            Assert.Equal(new[] { Scalar("SELECT INVOICE_CODE FROM OUT_CHARGE_MAIN").ToString(), "血常规", "项", "2", "项", "40" },
                new[] { "ReceiptNo", "ItemName", "ItemSpecs", "ItemQty", "ItemUnit", "Cost" }.Select(n => (string)record.Element(n)));
            Assert.Equal("没有费用记录", (string)Answer(service.QueryFeeDetailRecord(Request("<PatientID>9</PatientID><BeginDate>2020-01-01</BeginDate><EndDate>2020-12-31</EndDate>"))).Element("ErrorMsg"));
        }

        [Fact]
        public void QueryFeeDetailRecordTakesAPlainEndDateAsTheWholeDay()
        {
            PendingCharges();
            Pay("F005", "40");

            // An EndDate without a time still covers the whole day, so today's invoice is found.
            XElement answer = Answer(service.QueryFeeDetailRecord(Request("<PatientID>9</PatientID><BeginDate>" + Today + "</BeginDate><EndDate>" + Today + "</EndDate>")));

            Assert.Equal("血常规", (string)Assert.Single(answer.Descendants("RecordInfo")).Element("ItemName"));
        }
    }
}
