/*
 * Tests ZbBHService by sending its methods requests in a data, dataset, row XML layout from caller
 * U1, then checking both the answer's elements and the rows left in the database. The constructor
 * seeds outpatient 9 with one card and an empty account, doctor 1001 in department D2, and the
 * price items. Helpers add schedule S1 with numbers P1 to P3, pending charges, or inpatient stay 7
 * as a test needs them. Payment, deposit, recharge and registration tests repeat a reference
 * number or send a wrong amount to show that the second attempt writes no second invoice and
 * changes no balance.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using HISWebService.BankHos;
using Xunit;

namespace HISWebService.Tests.BankHos
{
    public class ZbBHServiceTests : TestDatabase
    {
        /// <summary>
        /// Tomorrow's date, used as the schedule and registration day so that the numbers lie after
        /// today.
        /// </summary>
        private static readonly string Day = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
        /// <summary>
        /// Because xUnit creates a new test-class instance for each test, every test gets a fresh
        /// service.
        /// </summary>
        private readonly ZbBHService service = new ZbBHService();

        /// <summary>
        /// Seeding for every test. U1 is the caller named in each request row, and with
        /// FLAG_REGISTER 0 it is not a registering doctor. Doctor 1001 holds title 2, which
        /// POST_TITLE_VS_REGISTER_CLASS ties to register class 3 with fees of 20 and 15. D2 and D4
        /// are the class-1 registering departments, and D3 executes the XCG item. Integer columns
        /// read back as long, which is why the asserts use values such as 3L.
        /// </summary>
        public ZbBHServiceTests()
        {
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME, POST_TITLE_ID) VALUES ('U1', '收费员', 1), ('1001', '李医生', 2)");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_REGISTER) VALUES ('U1', 'U1', 'D1', 'H1', 0), ('1001', '1001', 'D2', 'H1', 1)");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, DEPT_CLASS_ID, FLAG_REGISTER, HOSPITAL_ID) VALUES"
                + " ('D1', '01', '收费处', 3, 0, 'H1'), ('D2', '02', '内科', 1, 1, 'H1'), ('D3', '03', '检验科', 4, 0, 'H1'), ('D4', '04', '外科', 1, 1, 'H1')");
            Exec("INSERT INTO POST_TITLE VALUES (2, '主任医师')");
            Exec("INSERT INTO POST_TITLE_VS_REGISTER_CLASS VALUES (2, 3)");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女')");
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (1, '现金', 1), (2, '自助现金', 2), (3, '银行卡', 3)");
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH) VALUES (1, '就诊卡', 10)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME, FLAG_CAN_PREPAY) VALUES (1, '自费', 1), (10001, '自费', 1)");
            Exec("INSERT INTO INVOICE_ITEM (INVOICE_ITEM_ID, INVOICE_NAME) VALUES ('11', '化验费')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, SPEC, MEASURE_UNIT_NAME, CHARGE_TYPE, EXE_DEPT_ID, INVOICE_ITEM_ID) VALUES"
                + " (2, 'XCG', '血常规', 20, '次', '次', 201, 'D3', '11'), (3, 'GHF', '挂号费', 15, '次', '次', 201, 'D2', '')");
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, ORDER_NO, CHARGE_ID) VALUES (3, '专家号', 20, 15, 1, 3)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_ACCOUNT_ID, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, CHARGE_CLASS_ID, CREATE_TIME, FLAG_INVALID)"
                + " VALUES (9, '0000000009', 9, 9, '张三', 1, '1980-05-01 00:00:00', '440101198005011234', '13800000000', 1, '2024-01-01 08:00:00', 0)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, HOSPITAL_ID, CARD_STATUS) VALUES (9, '0000000009', 1, 9, 9, 'H1', 0)");
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE, BALANCE_BACK) VALUES (9, 9, 0, 0)");
        }

        /// <summary>
        /// Every request names U1 as caller, and the service logs calls under that id, as the first
        /// test counts.
        /// </summary>
        private static string Row(string body)
        {
            return "<data><dataset><row><UserSysId>U1</UserSysId>" + body + "</row></dataset></data>";
        }

        /// <summary>
        /// 应答中每个 name 元素的值
        /// </summary>
        private static string[] Values(string answer, string name)
        {
            return XElement.Parse(answer).Descendants(name).Select(e => e.Value).ToArray();
        }

        /// <summary>
        /// Returns only the first match. First throws when the answer lacks the element, so a
        /// missing element fails the test without an assert message.
        /// </summary>
        private static string Value(string answer, string name)
        {
            return Values(answer, name).First();
        }

        /// <summary>
        /// Reads the first column of the first row, for COUNT checks and other single values.
        /// </summary>
        private static object Scalar(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        /// <summary>
        /// Turns a DataRow into its object array so that Assert.Equal can compare a whole row, or a
        /// Skip or Take slice of it, at once.
        /// </summary>
        private static object[] Row(System.Data.DataRow row)
        {
            return row.ItemArray;
        }

        /// <summary>
        /// 医生 1001 在 Day 的排班 S1（08:00–12:00）及三个号 P1–P3
        /// </summary>
        private static void Schedule()
        {
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, HOSPITAL_ID, REGISTER_CLASS_ID, REGISTRATION_LIMITS, CYCLE_ID, WORK_DATE, WATCH_SCHEDULE_UNIQUE_ID,"
                + " WATCH_SCHEDULE_BEGIN_TIME, WATCH_SCHEDULE_END_TIME) VALUES ('1001', 'D2', 'H1', 3, 3, 1, @p0, 'S1', '08:00', '12:00')", Day + " 00:00:00");
            // The pool rows hang on schedule S1. P2's values supply the 08:30 time point and the
            // number 2 that later asserts expect.
            Exec("INSERT INTO REGISTER_RESOURCE_POOL VALUES ('P1', 'S1', '08:00', 40, 2, 1), ('P2', 'S1', '08:30', 40, 2, 2), ('P3', 'S1', '09:00', 40, 2, 3)");
        }

        /// <summary>
        /// Adds one pending XCG line for patient 9 at price 20, with quantity amount/20, so the
        /// amount stays as passed. For example, 40 gives quantity 2 and 40.004 gives 2.0002.
        /// </summary>
        private static void ChargeTmp(decimal amount)
        {
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (PAT_ID, CARD_ID, CHARGE_CLASS_ID, CHARGE_ID, CHARGE_TYPE, QUANTITY, UNIT, SPEC, PRICE, AMOUNT, PREFERENTIAL_AMOUNT, GET_AMOUNT,"
                + " BILL_DEPT_ID, EXE_DEPT_ID, DOC_SYS_ID, IS_VERIFY, IS_INVALID, CREATE_TIME) VALUES (9, 9, 1, 2, 201, @p1, '次', '次', 20, @p0, 0, @p0, 'D2', 'D3', '1001', 1, 0, '2024-01-01 10:00:00')",
                amount, amount / 20);
        }

        /// <summary>
        /// Makes outpatient 9 into in-patient 5 with stay 7 in D2, prepaid 1000 with costs of 300.
        /// The prepay is stored in both the stay and its extended row.
        /// </summary>
        private static void InPatient()
        {
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD) VALUES (5, 9, '张三', 1, '1980-05-01 00:00:00', '440101198005011234')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, HOSPITAL_ID, PAT_CLINIC_ID, CHARGE_CLASS_ID, TOTAL_PREPAY, TOTAL_COSTS,"
                + " PAT_IN_STATUS, PAT_STATUS, PAT_IN_TIME) VALUES (7, 'ZY000007', 5, 9, 'H1', 'D2', 1, 1000, 300, 1, 2001, '2024-03-01 09:00:00')");
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID, TOTAL_PREPAY) VALUES (7, 1000)");
        }

        /// <summary>
        /// Registers patient 9 with doctor 1001, class 3, number P2 and bank card 6222 on Day, and
        /// only the fee and trace number vary. The method name chooses the service call, and any
        /// other name falls through to PayUnpayPaperNum.
        /// </summary>
        private string Register(string method, string fee, string traceNum)
        {
            string body = "<PatientID>9</PatientID><SectionCode>D2</SectionCode><DrCode>1001</DrCode><RegSpecies>3</RegSpecies><AdDate>" + Day + "</AdDate><PaperNumId>P2</PaperNumId>"
                + "<tranType>2</tranType><RegFee>" + fee + "</RegFee><BankNo>6222</BankNo><traceNum>" + traceNum + "</traceNum><tranDateTime>2024-01-01 10:10:10</tranDateTime><termId>POS1</termId>";
            switch (method)
            {
                case "OpRegist":
                    return service.OpRegist(Row(body));
                case "ConfirmRegAdDate":
                    return service.ConfirmRegAdDate(Row(body));
                default:
                    return service.PayUnpayPaperNum(Row(body));
            }
        }

        /// <summary>
        /// Holds a number on doctor 1001's Day for a patient, without payment.
        /// </summary>
        private string Take(string patientId, string paperNumId)
        {
            return service.TakeAdDatePaperNum(Row("<PatientID>" + patientId + "</PatientID><DrCode>1001</DrCode><AdDate>" + Day + "</AdDate><PaperNumId>" + paperNumId + "</PaperNumId>"));
        }

        /// <summary>
        /// Pays patient 9's pending charges by bank card. refNum is the key the service checks for
        /// repeats.
        /// </summary>
        private string PayBill(string amount, string refNum)
        {
            return service.ConfirmPayBillByBankCard(Row("<PatientID>9</PatientID><PayMode>2</PayMode><tranCardNum>6222</tranCardNum><amount>" + amount + "</amount><refNum>" + refNum + "</refNum>"
                + "<termId>POS1</termId><tranDateTime>20240101101010</tranDateTime><tranValidDate>2912</tranValidDate><merchantNum>M1</merchantNum>"));
        }

        /// <summary>
        /// Recharges the account behind patient 9's card. refNum again guards against repeats.
        /// </summary>
        private string Recharge(string money, string refNum)
        {
            return service.PayForCardAccount(Row("<CardNo>0000000009</CardNo><PatientID>9</PatientID><CZType>2</CZType><Money>" + money + "</Money><BankNo>6222</BankNo>"
                + "<refNum>" + refNum + "</refNum><tranDateTime>20240101101010</tranDateTime><tranValidDate>2912</tranValidDate><merchantNum>M1</merchantNum><termId>POS1</termId>"));
        }

        /// <summary>
        /// Deposits 500 to stay 7. PatientID here is the stay id, not the outpatient id 9.
        /// </summary>
        private string Deposit(string refNum)
        {
            return service.PayPerMoney(Row("<PatientID>7</PatientID><amount>500</amount><tranCardNum>6222</tranCardNum><refNum>" + refNum + "</refNum><patientName>张三</patientName>"
                + "<tranDateTime>20240101101010</tranDateTime><tranValidDate>2912</tranValidDate><merchantNum>M1</merchantNum><termId>POS1</termId>"));
        }

        private static string Period(string start, string end)
        {
            return "<StartDate>" + start + "</StartDate><EndDate>" + end + "</EndDate>";
        }

        [Fact]
        public void QueryPatientInfoFindsThePatientByCardOrIdCardAndLogsTheCall()
        {
            // Card type 2 looks up by card number and type 5 by ID card, and both must find
            // patient 9. With the unknown card below, that makes three calls, and the log must
            // hold three rows for U1, so failed lookups are logged too.
            foreach (string query in new[] { "<CardType>2</CardType><CardCode>0000000009</CardCode>", "<CardType>5</CardType><CardCode>440101198005011234</CardCode>" })
            {
                string answer = service.QueryPatientInfo(Row(query));
                Assert.Equal(new[] { "9", "张三", "男", "1980-05-01" }, new[] { "PatientID", "Name", "Gender", "DOB" }.Select(n => Value(answer, n)));
            }
            Assert.Equal("无该患者信息", Value(service.QueryPatientInfo(Row("<CardType>2</CardType><CardCode>0000000099</CardCode>")), "errorMsg"));
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'QueryPatientInfo' AND USER_SYS_ID = 'U1'"));
        }

        [Fact]
        public void QueryClinicDeptListsTheOutpatientRegistrationDepartments()
        {
            // Only D2 and D4 are registering clinic departments, so D1 and D3 are left out.
            string answer = service.QueryClinicDept(Row(""));
            Assert.Equal(new[] { "D2", "D4" }, Values(answer, "SectionCode"));
            Assert.Equal(new[] { "内科", "外科" }, Values(answer, "SectionName"));
        }

        [Fact]
        public void QuerySectionRegProDocNameGivesEachDoctorsClassAndReturnVisitFee()
        {
            // RegFee 15 is class 3's PRICE_SECOND, not its PRICE_FIRST of 20. D4 registers but has
            // no doctor, so it answers with the empty-department message.
            string answer = service.QuerySectionRegProDocName(Row("<SectionCode>D2</SectionCode>"));
            Assert.Equal(new[] { "3", "1001", "李医生", "15" }, new[] { "RegSpecies", "DrCode", "DrName", "RegFee" }.Select(n => Value(answer, n)));
            Assert.Equal("此科室医生为空", Value(service.QuerySectionRegProDocName(Row("<SectionCode>D4</SectionCode>")), "errorMsg"));
        }

        [Fact]
        public void OpRegistRegistersTheDoctorChargingTheFeeToTheBankCard()
        {
            // The fee of 15 matches, so a REGISTER row, an invoice paid by pay type 3 (the bank
            // card) and a bank settlement with status 2 are written. RegPaperNum 1 is the first
            // number, and RegOrderNum is the REGISTER_ID.
            string answer = Register("OpRegist", "15", "T1");

            Assert.Equal("", Value(answer, "errorMsg"));
            var register = Rows("SELECT REGISTER_ID, REGISTER_CODE, DEPT_ID, DOC_ID, AMOUNT, INVOICE_ID FROM REGISTER")[0];
            Assert.Equal(new[] { "1", register[0].ToString() }, new[] { Value(answer, "RegPaperNum"), Value(answer, "RegOrderNum") });
            Assert.Equal(new object[] { "D2", "1001", 15m }, new[] { register[2], register[3], register[4] });
            Assert.Equal(new object[] { 15m, 3L, 15m }, Row(Rows("SELECT M.GET_AMOUNT, P.PAY_TYPE_ID, P.AMOUNT FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID"
                + " WHERE M.INVOICE_ID = @p0", register[5])[0]));
            Assert.Equal(new object[] { "6222", 15m, "5", 2L }, Row(Rows("SELECT BANK_NO, TRAN_AMOUNT, SERVICE_CODE, SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'T1'")[0]));

            // A fee of 20 against 15 is refused before anything is written. REGISTER and
            // OUT_CHARGE_MAIN keep one row each, and trace T2 leaves no settlement.
            Assert.Equal("支付金额20与挂号费15不符", Value(Register("OpRegist", "20", "T2"), "errorMsg"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM REGISTER"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'T2'"));
        }

        [Fact]
        public void QueryPatientIsFristRegAndFristCreateCardFindTheArchivedPatientByIdCard()
        {
            // Both lookups go by ID card. An unknown card answers with an empty PatientID rather
            // than an error.
            Assert.Equal("9", Value(service.QueryPatientIsFristReg(Row("<IDCode>440101198005011234</IDCode>")), "PatientID"));
            Assert.Equal("", Value(service.QueryPatientIsFristCreateCard(Row("<IDCode>440101199901010000</IDCode>")), "PatientID"));
        }

        [Fact]
        public void CreateCardAddPositFilesThePatientWithCardAccountAddressNationAndIdCardRegion()
        {
            // Nation 回 must resolve to NATION_ID 2 by name, and the province, city and town ids
            // are expected to follow from the ID card's leading digits.
            Exec("INSERT INTO NATION (NATION_ID, NATION_NAME) VALUES (1, '汉族'), (2, '回族')");
            string body = "<PatientName>李四</PatientName><PatientGender>2</PatientGender><DOB>1990-01-02</DOB><IDCode>440103199001021111</IDCode>"
                + "<PhoneNum>13900000000</PhoneNum><Address>广州市越秀区</Address><Nation>回</Nation>";

            // A new patient gets charge class 10001, an address row, the requested card and
            // exactly one account.
            string answer = service.CreateCardAddPosit(Row("<PatientCard>0000000010</PatientCard>" + body));

            var pat = Rows("SELECT P.OUT_PAT_ID, P.PAT_NAME, P.SEX, P.CHARGE_CLASS_ID, P.NATION_ID, A.ADDRESS_NAME, P.PROVINCE_ID, P.CITY_ID, P.TOWN_ID, P.TELPHONE, C.OUT_CARD_NO"
                + " FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID WHERE P.PAT_IDCARD = '440103199001021111'")[0];
            Assert.Equal(pat[0].ToString(), Value(answer, "PatientID"));
            Assert.Equal(new object[] { "李四", 2L, 10001L, 2L, "广州市越秀区", "440000000", "440101000", "440103000", "13900000000", "0000000010" }, Row(pat).Skip(1));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM PAT_ACCOUNT WHERE OUT_PAT_ID = @p0", pat[0]));

            // A create with patient 9's existing card number is refused, leaving OUT_PAT with two
            // rows: patient 9 and the new one.
            Assert.Equal("参数错误：就诊卡号已存在", Value(service.CreateCardBaseOnPatientInfo(Row("<PatientCard>0000000009</PatientCard>" + body)), "errorMsg"));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OUT_PAT"));
        }

        [Fact]
        public void QueryIsSignedByBankCardNoChecksTheCardThePatientAndTheSignedBankCard()
        {
            string Query(string card, string name) => service.QueryIsSignedByBankCardNo(Row("<BankCard>6222</BankCard><PatientId>9</PatientId><PatientCard>" + card + "</PatientCard>"
                + "<OutPatName>" + name + "</OutPatName><IdCardNo>440101198005011234</IdCardNo>"));
            // Every card is signed to bank card 6222, so only the patient data decides the
            // outcomes below.
            Exec("UPDATE OUT_CARDS SET SIGN_BANK_CARD_CODE = '6222'");

            // A matching card and patient give isContract 1. A wrong name gives 0 with a mismatch
            // message, and an unknown card gives a card-not-found message.
            Assert.Equal("1", Value(Query("0000000009", "张三"), "isContract"));
            string answer = Query("0000000009", "李四");
            Assert.Equal(new[] { "0", "患者信息不符或不存在！" }, new[] { Value(answer, "isContract"), Value(answer, "errorMsg") });
            Assert.Equal("该卡号不存在！", Value(Query("0000000088", "张三"), "errorMsg"));
        }

        [Fact]
        public void BankCardNoPatientRegSignsTheBankCardToTheCardOnceOrFilesANewPatient()
        {
            string Sign(string card, string name, string idCard) => service.BankCardNoPatientReg(Row("<BankCard>6222</BankCard><PatientCard>" + card + "</PatientCard><OutPatName>" + name + "</OutPatName>"
                + "<IdCardNo>" + idCard + "</IdCardNo><DOB>1990-01-02</DOB><Gender>2</Gender><ChargeClassId>1</ChargeClassId>"));

            // The first call signs card 9. Repeating it is refused as already signed, and a wrong
            // name fails the patient check.
            Assert.Equal("1", Value(Sign("0000000009", "张三", "440101198005011234"), "isSuccess"));
            Assert.Equal("6222", Scalar("SELECT SIGN_BANK_CARD_CODE FROM OUT_CARDS WHERE OUT_CARD_ID = 9"));
            Assert.Equal("该患者已经进行签约！", Value(Sign("0000000009", "张三", "440101198005011234"), "errorMsg"));
            Assert.Equal("患者信息不符或不存在！", Value(Sign("0000000009", "王五", "440101198005011234"), "errorMsg"));

            // An empty PatientCard files a new patient, issues a card whose number comes back in
            // PatientCard, and signs 6222 to that card.
            string answer = Sign("", "王五", "440101199001023333");
            Assert.Equal("1", Value(answer, "isSuccess"));
            var pat = Rows("SELECT P.PAT_NAME, P.SEX, C.OUT_CARD_NO, C.SIGN_BANK_CARD_CODE, A.OUT_PAT_ID FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID"
                + " JOIN PAT_ACCOUNT A ON A.PAT_ACCOUNT_ID = P.PAT_ACCOUNT_ID WHERE P.PAT_IDCARD = '440101199001023333'")[0];
            Assert.Equal(new object[] { "王五", 2L, Value(answer, "PatientCard"), "6222" }, Row(pat).Take(4));
        }

        [Fact]
        public void QueryUnpayCostByPatientIdListsTheUnpaidItemsWithTheRoundedTotal()
        {
            // The two lines total 60.004, which must come back as 60.00.
            ChargeTmp(40.004m);
            ChargeTmp(20);

            string answer = service.QueryUnpayCostByPatientId(Row("<PatientID>9</PatientID>"));
            Assert.Equal(new[] { "XCG", "XCG" }, Values(answer, "ProNo"));
            Assert.Equal(new[] { "血常规", "20", "检验科", "201" }, new[] { "ProName", "Price", "Remark", "ProType" }.Select(n => Value(answer, n)));
            Assert.Equal("60.00", Value(answer, "TotalAmount"));
            // An empty PatientID falls back to CardNo and gives the same total.
            Assert.Equal("60.00", Value(service.QueryUnpayCostByPatientId(Row("<PatientID></PatientID><CardNo>0000000009</CardNo>")), "TotalAmount"));
            Exec("DELETE FROM OUT_ORDER_CHARGE_TMP");
            Assert.Equal("无需要收费项目", Value(service.QueryUnpayCostByPatientId(Row("<PatientID>9</PatientID>")), "errorMsg"));
        }

        [Fact]
        public void QueryCostDetailListsEachUnpaidItemWithItsCost()
        {
            // 40 at price 20 is quantity 2, so ItemQty is 2 and Cost is 40.
            ChargeTmp(40);

            string answer = service.QueryCostDetail(Row("<PatientID>9</PatientID>"));
            Assert.Equal(new[] { "2024-01-01 10:00:00", "血常规", "次", "2", "20", "40", "40" },
                new[] { "OrderDate", "ItemName", "ItemUnits", "ItemQty", "ItemPrice", "Cost", "TotalAmount" }.Select(n => Value(answer, n)));
            Exec("DELETE FROM OUT_ORDER_CHARGE_TMP");
            Assert.Equal("无需要收费项目", Value(service.QueryCostDetail(Row("<PatientID>9</PatientID>")), "errorMsg"));
            // No pending items gives one message, and the unknown patient 99 gives another.
            Assert.Equal("患者信息错误！", Value(service.QueryCostDetail(Row("<PatientID>99</PatientID>")), "errorMsg"));
        }

        [Fact]
        public void ConfirmPayBillByBankCardChargesTheItemsToThePosCardOncePerReference()
        {
            ChargeTmp(40);

            // Pays 40 under reference R1. The invoice is paid by pay type 3, the pending line is
            // removed, and the settlement and network-settlement rows point back to the invoice.
            string answer = PayBill("40", "R1");

            var invoice = Rows("SELECT M.INVOICE_ID, M.INVOICE_CODE, M.GET_AMOUNT, P.PAY_TYPE_ID, P.AMOUNT FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID")[0];
            Assert.Equal(new[] { invoice[1].ToString(), "检验科", "化验费", "40" }, new[] { "RcptNo", "ExecDept", "InvoiceItem", "SumFee" }.Select(n => Value(answer, n)));
            Assert.Equal(new object[] { 40m, 3L, 40m }, Row(invoice).Skip(2));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP"));
            Assert.Equal(new object[] { "6222", 40m, 2L, invoice[0].ToString(), invoice[1] },
                Row(Rows("SELECT BANK_NO, TRAN_AMOUNT, SETTLE_STATUS, SETTLE_ID, SETTLE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'R1'")[0]));
            Assert.Equal(new object[] { "BankPos", 40m, 40m }, Row(Rows("SELECT SETTLE_TYPE, AMOUNT, AMOUNT_POS FROM OUT_NETWORK_SETTLE_MAIN WHERE SETTLE_NO = 'R1'")[0]));

            // Two more payments under R1 return the first receipt number with a repeat message,
            // and no second invoice appears.
            Assert.Equal(new[] { invoice[1].ToString(), "该流水号已存在交易记录，请查对！" }, new[] { Value(PayBill("40", "R1"), "RcptNo"), Value(PayBill("40", "R1"), "errorMsg") });
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
        }

        [Fact]
        public void ConfirmPayBillByBankCardMarksTheSettlementFailedWhenTheAmountIsWrong()
        {
            ChargeTmp(40);

            // Paying 30 against a pending 40 fails. The settlement is still recorded but with
            // status 3, no invoice is written, and the pending line stays.
            Assert.Equal("收费失败", Value(PayBill("30", "R2"), "errorMsg"));
            Assert.Equal(3L, Scalar("SELECT SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'R2'"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP"));
        }

        [Fact]
        public void QueryPatientBillByTimerIntervalMzListsTheInvoicesOfThePeriodWithTheirItems()
        {
            // Invoices F1 and F2 fall a month apart, each with one XCG line. The first period
            // covers only F1, and the last period covers neither.
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, INVOICE_CODE, OUT_PAT_ID, GET_AMOUNT, CREATE_TIME) VALUES (1, 'F1', 9, 40, '2024-03-05 10:00:00'), (2, 'F2', 9, 20, '2024-04-05 10:00:00')");
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_ID, OUT_PAT_ID, CHARGE_ID, PRICE, QUANTITY, GET_AMOUNT, EXE_DEPT_ID) VALUES (1, 9, 2, 20, 2, 40, 'D3'), (2, 9, 2, 20, 1, 20, 'D3')");
            string Query(string start, string end) => service.QueryPatientBillByTimerInterval_MZ(Row("<PatientID>9</PatientID>" + Period(start, end)));

            string answer = Query("2024-03-01", "2024-03-31");
            Assert.Equal(new[] { "F1", "40", "2024-03-05 10:00:00" }, new[] { "invoiceNo", "tranAmount", "tranDTTime" }.Select(n => Value(answer, n)));
            Assert.Equal(new[] { "血常规", "2", "40", "检验科" }, new[] { "itemName", "number", "itemFee", "exeDept" }.Select(n => Value(answer, n)));
            Assert.Equal("无费用记录信息", Value(Query("2024-05-01", "2024-05-31"), "errMsg"));
        }

        [Fact]
        public void QueryPatientBillByTimerIntervalZyListsTheStaysBillsOfThePeriod()
        {
            InPatient();
            // Two bills a month apart: 40 less a 4 discount inside the period and 20 after it, so
            // TotalFee and the single ItemFee are both 36. A period that starts and ends on the
            // same day finds nothing.
            Exec("INSERT INTO IN_BILL_RECORD (PAT_IN_HOS_ID, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, PRICE, QUANTITY, AMOUNT, PREFER_AMOUNT, EXEC_DEPT_ID, CREATE_TIME) VALUES"
                + " (7, 2, '血常规', 20, 2, 40, 4, 'D3', '2024-03-02 09:00:00'), (7, 2, '血常规', 20, 1, 20, 0, 'D3', '2024-04-02 09:00:00')");
            string Query(string end) => service.QueryPatientBillByTimerInterval_ZY(Row("<PatientID>7</PatientID>" + Period("2024-03-01", end)));

            string answer = Query("2024-03-31");
            Assert.Equal(new[] { "7", "张三", "内科", "36" }, new[] { "PatientID", "PatName", "DepName", "TotalFee" }.Select(n => Value(answer, n)));
            Assert.Equal(new[] { "36" }, Values(answer, "ItemFee"));
            Assert.Equal("无费用记录信息", Value(Query("2024-03-01"), "ErrorMsg"));
        }

        [Fact]
        public void QueryAllDeptAdDateListsTheClinicDepartmentsScheduledThatDay()
        {
            Schedule();
            // D4 is scheduled on another day, and D3 is scheduled on Day but is not a registering
            // clinic department, so only D2 is listed for Day.
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, HOSPITAL_ID, REGISTER_CLASS_ID, WORK_DATE) VALUES ('1001', 'D4', 'H1', 3, '2030-01-01 00:00:00'), ('1001', 'D3', 'H1', 3, @p0)",
                Day + " 00:00:00");

            string answer = service.QueryAllDeptAdDate(Row("<AdDate>" + Day + "</AdDate>"));
            Assert.Equal(new[] { "D2" }, Values(answer, "SectionCode"));
            Assert.Equal("当日无排班科室", Value(service.QueryAllDeptAdDate(Row("<AdDate>2031-01-01</AdDate>")), "errorMsg"));
        }

        [Fact]
        public void QuerySectionRegProDocNameAdDateGivesTheDaysSchedulesWithFeeAndFreeNumbers()
        {
            Schedule();
            // P1 is marked 30, so two of the three numbers are left.
            Exec("UPDATE REGISTER_RESOURCE_POOL SET POOL_STATUS = 30 WHERE REGISTER_RESOURCE_POOL_ID = 'P1'");

            string answer = service.QuerySectionRegProDocNameAdDate(Row("<SectionCode>D2</SectionCode><AdDate>" + Day + "</AdDate>"));
            Assert.Equal(new[] { "3", "1001", "李医生", "1", "08:00", "12:00", "15", "2" },
                new[] { "RegSpecies", "DrCode", "DrName", "TimeInterval", "StartTime", "EndTime", "RegFee", "LeftNum" }.Select(n => Value(answer, n)));
            Assert.Equal("此科室当日无医生排班", Value(service.QuerySectionRegProDocNameAdDate(Row("<SectionCode>D4</SectionCode><AdDate>" + Day + "</AdDate>")), "errorMsg"));
        }

        [Fact]
        public void ConfirmRegAdDateRegistersOnTheDoctorsFirstFreeNumberUntilNoneIsLeft()
        {
            Schedule();
            // P1 is marked 30, so the first free number is P2: number 2 at 08:30. REGISTER_TIME
            // falls on Day at 08:30, P2 is then marked 30, and the settlement remark carries the
            // method name.
            Exec("UPDATE REGISTER_RESOURCE_POOL SET POOL_STATUS = 30 WHERE REGISTER_RESOURCE_POOL_ID = 'P1'");

            string answer = Register("ConfirmRegAdDate", "15", "T1");

            Assert.Equal(new[] { "2", "08:30", "" }, new[] { "RegPaperNum", "TimePoint", "errorMsg" }.Select(n => Value(answer, n)));
            var register = Rows("SELECT REGISTER_ID, TIME_PONIT, REGISTER_CODE, REGISTER_TIME, AMOUNT, INVOICE_ID FROM REGISTER")[0];
            Assert.Equal(register[0].ToString(), Value(answer, "RegOrderNum"));
            Assert.Equal(new object[] { "P2", "2", DateTime.Parse(Day + " 08:30:00"), 15m }, Row(register).Skip(1).Take(4));
            Assert.Equal(15m, Scalar("SELECT AMOUNT FROM OUT_CHARGE_PAY WHERE INVOICE_ID = @p0 AND PAY_TYPE_ID = 3", register[5]));
            Assert.Equal(30L, Scalar("SELECT POOL_STATUS FROM REGISTER_RESOURCE_POOL WHERE REGISTER_RESOURCE_POOL_ID = 'P2'"));
            Assert.Equal(new object[] { 15m, "ConfirmRegAdDate", 2L }, Row(Rows("SELECT TRAN_AMOUNT, REMARK, SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'T1'")[0]));

            // With every number marked 30, the second registration is refused and REGISTER keeps
            // its one row.
            Exec("UPDATE REGISTER_RESOURCE_POOL SET POOL_STATUS = 30");
            Assert.Equal("参数异常：该医生当日已无可挂的号", Value(Register("ConfirmRegAdDate", "15", "T2"), "errorMsg"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM REGISTER"));
        }

        [Fact]
        public void GetAdDatePaperNumListTellsFreeTakenAndRegisteredNumbers()
        {
            // Patient 9 takes P2, then ConfirmRegAdDate registers on the first free number, P1. So
            // P1 reads 2 (registered), P2 reads 1 (taken) and P3 reads 0 (free), and only P3 has
            // no name.
            Schedule();
            Take("9", "P2");
            Register("ConfirmRegAdDate", "15", "T1");

            string answer = service.GetAdDatePaperNumList(Row("<DrCode>1001</DrCode><AdDate>" + Day + "</AdDate>"));
            Assert.Equal(new[] { "P1", "P2", "P3" }, Values(answer, "PaperNumId"));
            Assert.Equal(new[] { "2", "1", "0" }, Values(answer, "PaperStatus"));
            Assert.Equal(new[] { "张三", "张三", "" }, Values(answer, "Name"));
            Assert.Equal("该医生当日无号源", Value(service.GetAdDatePaperNumList(Row("<DrCode>1001</DrCode><AdDate>2031-01-01</AdDate>")), "errorMsg"));
        }

        [Fact]
        public void TakeAdDatePaperNumHoldsAFreeNumberOfTheDoctorsDayForThePatient()
        {
            Schedule();

            // Taking P2 writes an appointment with status 0 that carries the patient's ID card,
            // the doctor, the department and the 08:30 start, and marks P2 with 30.
            string answer = Take("9", "P2");

            Assert.Equal(new[] { "P2", "2", "08:30", "" }, new[] { "PaperNumId", "PaperNum", "TimePoint", "errorMsg" }.Select(n => Value(answer, n)));
            Assert.Equal(new object[] { "440101198005011234", "1001", "D2", "08:30", 9L, 0L },
                Row(Rows("SELECT ID_CARD_NO, DOC_ID, DEPT_ID, START_TIME, OUT_PAT_ID, APPOINTMENT_STATUS FROM APPOINTMENT_REGISTER WHERE TIME_DIAN_ID = 'P2'")[0]));
            Assert.Equal(30L, Scalar("SELECT POOL_STATUS FROM REGISTER_RESOURCE_POOL WHERE REGISTER_RESOURCE_POOL_ID = 'P2'"));

            // A taken number, a number outside the doctor's day and an unknown patient are each
            // refused, and no second appointment is written.
            Assert.Equal("参数异常：该号已被领取", Value(Take("9", "P2"), "errorMsg"));
            Assert.Equal("参数异常：该号不是此医生当日的号", Value(Take("9", "P9"), "errorMsg"));
            Assert.Equal("参数异常：无该患者信息", Value(Take("99", "P3"), "errorMsg"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM APPOINTMENT_REGISTER"));
        }

        [Fact]
        public void PayUnpayPaperNumRegistersTheTakenNumberOnceAndOnlyForItsPatientAndFee()
        {
            Schedule();
            Take("9", "P2");

            // A wrong fee is refused and leaves the appointment at status 0.
            Assert.Equal("支付金额20与挂号费15不符", Value(Register("PayUnpayPaperNum", "20", "T1"), "errorMsg"));
            Assert.Equal(0L, Scalar("SELECT APPOINTMENT_STATUS FROM APPOINTMENT_REGISTER"));
            // The right fee registers P2 as an appointment, with FLAG_APPOINTMENT 1, and moves the
            // appointment to status 1.
            string answer = Register("PayUnpayPaperNum", "15", "T2");

            Assert.Equal(new[] { "2", "08:30", "" }, new[] { "RegPaperNum", "TimePoint", "errorMsg" }.Select(n => Value(answer, n)));
            Assert.Equal(new object[] { "P2", "1", 15m }, Row(Rows("SELECT TIME_PONIT, FLAG_APPOINTMENT, AMOUNT FROM REGISTER")[0]));
            Assert.Equal(1L, Scalar("SELECT APPOINTMENT_STATUS FROM APPOINTMENT_REGISTER"));
            Assert.Equal(15m, Scalar("SELECT TRAN_AMOUNT FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'T2' AND SETTLE_STATUS = 2"));

            // Paying again is refused. After the appointment is moved to patient 10 and REGISTER
            // is cleared, patient 9 is still refused, so payment needs the patient who holds the
            // number. One invoice remains in the end.
            Assert.Equal("参数异常：该患者没有领取此号或此号已缴费", Value(Register("PayUnpayPaperNum", "15", "T3"), "errorMsg"));
            Exec("UPDATE APPOINTMENT_REGISTER SET OUT_PAT_ID = 10");
            Exec("DELETE FROM REGISTER");
            Assert.Equal("参数异常：该患者没有领取此号或此号已缴费", Value(Register("PayUnpayPaperNum", "15", "T4"), "errorMsg"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
        }

        [Fact]
        public void QueryPatientInHosInfoByInHosNoGivesTheStayByNumberOrCard()
        {
            InPatient();
            string Query(string card, string no) => service.QueryPatientInHosInfoByInHosNo(Row("<CardCode>" + card + "</CardCode><InHospitalNo>" + no + "</InHospitalNo>"));

            // Looks up by stay number. HosBalance 700 equals the 1000 prepaid less the 300 in
            // costs.
            string answer = Query("", "ZY000007");
            Assert.Equal(new[] { "7", "ZY000007", "张三", "男", "1", "内科", "700", "440101198005011234" },
                new[] { "patientID", "InHospitalNo", "patientName", "patientGender", "HosStatus", "HosSectionName", "HosBalance", "IDCardNo" }.Select(n => Value(answer, n)));
            // The card number alone also finds stay 7. Both fields empty are refused, and an
            // unknown stay number finds no stay.
            Assert.Equal("7", Value(Query("0000000009", ""), "patientID"));
            Assert.Equal("入参不合法，住院号与卡号不能同时为空！", Value(Query("", ""), "errorMsg"));
            Assert.Equal("该患者无住院信息", Value(Query("", "ZY000099"), "errorMsg"));
        }

        [Fact]
        public void PayPerMoneyAddsTheBankDepositOnceToTheStay()
        {
            InPatient();

            // Depositing 500 returns isSuccess 2 and the prepay code as receipt. It raises
            // TOTAL_PREPAY from 1000 to 1500 and records bank and network settlements keyed by Z1.
            string answer = Deposit("Z1");

            var prepay = Rows("SELECT R.PREPAY_ID, R.PREPAY_CODE, R.AMOUNT, P.PAY_TYPE_ID, P.CARD_CODE FROM PREPAY_RECORD R JOIN PREPAY_PAYMENT_RECORD P ON P.PREPAY_ID = R.PREPAY_ID"
                + " WHERE R.PAT_IN_HOS_ID = 7 AND P.BUSINESS_NO = 'Z1'")[0];
            Assert.Equal(new[] { "2", prepay[1].ToString() }, new[] { Value(answer, "isSuccess"), Value(answer, "RcptNo") });
            Assert.Equal(new object[] { 500m, 3L, "6222" }, Row(prepay).Skip(2));
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 7"));
            Assert.Equal(new object[] { 500m, 2L, prepay[0].ToString(), prepay[1] },
                Row(Rows("SELECT TRAN_AMOUNT, SETTLE_STATUS, SETTLE_ID, SETTLE_CODE FROM BANK_SETTLE_RECORD WHERE OUT_PAT_ID = 7 AND BANK_SETTLE_NO = 'Z1'")[0]));
            Assert.Equal(500m, Scalar("SELECT AMOUNT_POS FROM IN_NETWORK_SETTLE_MAIN WHERE PAT_IN_HOS_ID = 7 AND SETTLE_NO = 'Z1'"));

            // Repeating Z1 returns the same receipt with a repeat message and leaves the total at
            // 1500.
            answer = Deposit("Z1");
            Assert.Equal(new[] { "2", prepay[1].ToString(), "该流水号已存在交易记录，请查对！" }, new[] { "isSuccess", "RcptNo", "errorMsg" }.Select(n => Value(answer, n)));
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 7"));
        }

        [Fact]
        public void QueryPatientInfoByCardNoGivesThePatientAndTheAccountBalance()
        {
            // Recharges 100 first, so Account shows a non-zero balance.
            Recharge("100", "C1");

            string answer = service.QueryPatientInfoByCardNo(Row("<CardNo>0000000009</CardNo>"));
            Assert.Equal(new[] { "9", "张三", "男", "440101198005011234", "100" }, new[] { "PatientID", "Name", "Gender", "IDCode", "Account" }.Select(n => Value(answer, n)));
            Assert.Equal("无该患者信息", Value(service.QueryPatientInfoByCardNo(Row("<CardNo>0000000099</CardNo>")), "errorMsg"));
        }

        [Fact]
        public void PayForCardAccountRechargesTheAccountOncePerReference()
        {
            // A recharge of 100 moves the balance from 0 to 100. It also writes a prepay record
            // paid by pay type 3 and a status 2 settlement linked to that record.
            string answer = Recharge("100", "C1");

            Assert.Equal(new[] { "true", "100" }, new[] { Value(answer, "isSuccess"), Value(answer, "KFAmount") });
            Assert.Equal(100m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            var prepay = Rows("SELECT R.OUT_PREPAY_ID, R.PREPAY_CODE, R.AMOUNT, P.PAY_TYPE_ID FROM OUT_PREPAY_RECORD R JOIN OUT_PREPAY_PAYMENT_RECORD P ON P.OUT_PREPAY_ID = R.OUT_PREPAY_ID")[0];
            Assert.Equal(new object[] { 100m, 3L }, Row(prepay).Skip(2));
            Assert.Equal(new object[] { 100m, 2L, prepay[0].ToString(), prepay[1] },
                Row(Rows("SELECT TRAN_AMOUNT, SETTLE_STATUS, SETTLE_ID, SETTLE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'C1'")[0]));

            // Repeating C1 answers false and still echoes 100, and the balance stays at 100.
            answer = Recharge("100", "C1");
            Assert.Equal(new[] { "false", "100" }, new[] { Value(answer, "isSuccess"), Value(answer, "KFAmount") });
            Assert.Equal(100m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void RechargeCancellationTakesTheRechargeBackWhileTheBalanceCoversIt()
        {
            Recharge("100", "C1");
            // The recharge's id is read back because the service assigns it.
            decimal prepayId = Convert.ToDecimal(Scalar("SELECT OUT_PREPAY_ID FROM OUT_PREPAY_RECORD"));

            // Cancelling adds a -100 record of type 4 that points back at the original recharge,
            // and empties the balance.
            Assert.Contains("<ResultMsg>作废成功</ResultMsg>", service.RechargeCancellation(prepayId, 9, "U1"));
            Assert.Equal(0m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            Assert.Equal(new object[] { -100m, 4L, (long)prepayId }, Row(Rows("SELECT AMOUNT, PREPAY_TYPE, PREPAY_ID_BACK FROM OUT_PREPAY_RECORD WHERE OUT_PREPAY_ID > @p0", prepayId)[0]));

            // A second cancel fails on the now-zero balance, and a wrong patient fails on the id.
            // Only the two records remain.
            Assert.Contains("账号余额不足，不支持作废", service.RechargeCancellation(prepayId, 9, "U1"));
            Assert.Contains("患者编号：8错误", service.RechargeCancellation(prepayId, 8, "U1"));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM OUT_PREPAY_RECORD"));
        }

        [Fact]
        public void ReturnBankCardTradeInfoByDateListsTheBankCardRefundsOfThePeriod()
        {
            Recharge("100", "C1");
            Recharge("30", "C2");
            // Recharges 100 and 30, then cancels the 30, so exactly one refund, C2 for 30, falls
            // inside the period.
            service.RechargeCancellation(Convert.ToDecimal(Scalar("SELECT OUT_PREPAY_ID FROM OUT_PREPAY_RECORD WHERE AMOUNT = 30")), 9, "U1");
            string Query(string start) => service.ReturnBankCardTradeInfoByDate(Row("<CardNo>0000000009</CardNo>" + Period(start, DateTime.Now.ToString("yyyy-MM-dd"))));

            string answer = Query("2024-01-01");
            Assert.Equal(new[] { "6222", "C2", "30", "30" }, new[] { "BankNo", "refNum", "amount", "TotalAmount" }.Select(n => Value(answer, n)));
            Assert.Single(Values(answer, "PrepayId"));
            // A period that starts tomorrow holds no refund.
            Assert.Equal("无银行卡退款记录", Value(Query(DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")), "errorMsg"));
        }

        [Fact]
        public void QueryChargeInfoByXXXNoListsTheStaysBankDepositsOfThePeriod()
        {
            InPatient();
            Deposit("Z1");
            // A cash deposit (pay type 1) on the same stay must not appear among the bank
            // deposits, so only Z1 is listed.
            Exec("INSERT INTO PREPAY_RECORD (PREPAY_ID, PAT_IN_HOS_ID, IN_PAT_ID, PREPAY_CODE, PREPAY_TYPE, AMOUNT, CREATE_TIME) VALUES (90, 7, 5, 'X90', 2, 200, datetime('now','localtime'))");
            Exec("INSERT INTO PREPAY_PAYMENT_RECORD (PREPAY_ID, PAY_TYPE_ID, AMOUNT, CARD_CODE, BUSINESS_NO) VALUES (90, 1, 200, '', '')");
            string Query(string no) => service.QueryChargeInfoByXXXNo(Row("<InHospitalNo>" + no + "</InHospitalNo>" + Period("2024-01-01", DateTime.Now.ToString("yyyy-MM-dd"))));

            string answer = Query("ZY000007");
            Assert.Equal(new[] { "6222", "Z1", "500", "500" }, new[] { "BankNo", "refNum", "amount", "TotalAmount" }.Select(n => Value(answer, n)));
            Assert.Single(Values(answer, "RcptNo"));
            // An unknown stay number and an empty stay number each get their own message.
            Assert.Equal("无银行收费记录", Value(Query("ZY000099"), "errorMsg"));
            Assert.Equal("参数错误：住院号不能为空！", Value(Query(""), "errorMsg"));
        }

        [Fact]
        public void QueryUnpayCostByPatientIdRoundsAFractionAboveThreeQuartersUpToTheWholeUnitWithRoundType5()
        {
            // RoundType is a shared configuration value, so the current value is saved and written
            // back in finally to keep other tests on their setting.
            string saved = ZYHISBLLComm.ConfigMZSK.GetConfigValueForValue("RoundType", "RoundType");
            ZYHISBLLComm.ConfigFile.WriteSection("ConfigMZSK", "RoundType", new System.Collections.Generic.Dictionary<string, string> { ["RoundType"] = "5" });
            try
            {
                // Under RoundType 5, 40.8 must total 41.
                ChargeTmp(40.8m);
                Assert.Equal("41", Value(service.QueryUnpayCostByPatientId(Row("<PatientID>9</PatientID>")), "TotalAmount"));
            }
            finally
            {
                ZYHISBLLComm.ConfigFile.WriteSection("ConfigMZSK", "RoundType", new System.Collections.Generic.Dictionary<string, string> { ["RoundType"] = saved });
            }
        }
    }
}
