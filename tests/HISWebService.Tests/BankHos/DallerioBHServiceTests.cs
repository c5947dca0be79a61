/*
 * Tests the service's methods. Each takes a Request XML, usually with a Header of card type, card
 * number and user plus a Body, and answers XML whose Header has Status and ResultMsg. The
 * constructor seeds users, departments, pay types, two charge classes that differ in
 * FLAG_CAN_PREPAY, two charge items, and patient 9 with a card and an empty account. Recharge and
 * AddInPatient set up the outpatient balance and inpatient stay 7 that later tests build on, and
 * Num makes numeric fields comparable as text. Success is Status 1 for card creation and recharge
 * but 0 for the fee query and the deposit, so each test asserts its own codes.
 */
using System.Linq;
using System.Xml.Linq;
using HISWebService.BankHos;
using Xunit;

namespace HISWebService.Tests.BankHos
{
    public class DallerioBHServiceTests : TestDatabase
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so the constructor's inserts and a
        /// fresh service run once per test.
        /// </summary>
        private readonly DallerioBHService service = new DallerioBHService();

        public DallerioBHServiceTests()
        {
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('U1', '收费员'), ('DOC1', '李医生')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'D1', 'H1'), ('DOC1', 'DOC1', 'D2', 'H1')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('D1', '收费处'), ('D2', '内科'), ('D3', '检验科')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女'), (9, '未知')");
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (1, '现金', 1), (2, '自助现金', 2), (3, '银行卡', 3)");
            // Card type 1 has CARD_LENGTH 10, and every card number the tests send has ten digits.
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH) VALUES (1, '就诊卡', 10)");
            // Class 1 allows prepayment and class 2 does not; AddInPatient picks one to steer
            // ZYAddDeposit.
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME, FLAG_CAN_PREPAY) VALUES (1, '自费', 1), (2, '公费', 0)");
            // Charge 1, costing 5, is the auto-selected creation charge; charge 2 is executed by
            // D3.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, SPEC, MEASURE_UNIT_NAME, CHARGE_TYPE, EXE_DEPT_ID) VALUES"
                + " (1, '诊疗卡费', 5, '张', '张', 201, 'D1'), (2, '血常规', 20, '次', '次', 201, 'D3')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_ACCOUNT_ID, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, CHARGE_CLASS_ID, CREATE_TIME, FLAG_INVALID)"
                + " VALUES (9, '0000000009', 9, 9, '张三', 1, '1980-05-01 00:00:00', '440101198005011234', '13800000000', 1, '2024-01-01 08:00:00', 0)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, HOSPITAL_ID, CARD_STATUS) VALUES (9, '0000000009', 1, 9, 9, 'H1', 0)");
            // Both balances start at 0, so the recharges below give exact totals.
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE, BALANCE_BACK) VALUES (9, 9, 0, 0)");
        }

        private static string Request(string cardType, string cardNo, string body)
        {
            // Every request comes from user U1. The tests send card type 0 with a card or stay
            // number and type 1 with an ID card number.
            return "<Request><Header><CardType>" + cardType + "</CardType><CardNo>" + cardNo + "</CardNo><UserID>U1</UserID></Header><Body>" + body + "</Body></Request>";
        }

        private static XElement Header(string answer)
        {
            return XElement.Parse(answer).Element("Header");
        }

        private static object Scalar(string sql)
        {
            return Rows(sql)[0][0];
        }

        private string Recharge(string serialNo, string money)
        {
            // Always recharges card 0000000009 with RechargeType 0. serialNo is the bank
            // transaction number that the service checks for repeats.
            return service.ExecCardRecharge(Request("0", "0000000009", "<RechargeType>0</RechargeType><Money>" + money + "</Money><BankTranSerNo>" + serialNo + "</BankTranSerNo>"));
        }

        private void AddInPatient(int chargeClassId)
        {
            // Stay 7 of patient 9 is in clinic department D2 with 1000 prepaid and 300 spent, so
            // 700 is left.
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX, BIRTHDATE) VALUES (5, 9, '张三', 1, '1980-05-01 00:00:00')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, HOSPITAL_ID, PAT_CLINIC_ID, CHARGE_CLASS_ID, TOTAL_PREPAY, TOTAL_COSTS)"
                + " VALUES (7, 'ZY000007', 5, 9, 'H1', 'D2', @p0, 1000, 300)", chargeClassId);
            // The extended row keeps its own TOTAL_PREPAY, which the deposit test expects to rise
            // together with the main one.
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID, TOTAL_PREPAY) VALUES (7, 1000)");
        }

        [Fact]
        public void AddOutPatientCreatesPatientCardAndAccountDepositsTheMoneyAndLeavesTheAutoCardFeeToPay()
        {
            // There are two creation charges but only charge 1 is auto-selected; the single
            // pending fee row below shows the other is skipped.
            Exec("INSERT INTO OUT_CREATE_CARD_CHARGE (CHARGE_ID, QUANTITY, AUTO_SELECTED) VALUES (1, 1, 1), (2, 1, 0)");
            string body = "<Name>李四</Name><Sex>1</Sex><Birthday>1990-02-03</Birthday><IDCardType>1</IDCardType><IDCardNo>440101199002031111</IDCardNo>"
                + "<Address>广州市天河区</Address><PatContacts>李父</PatContacts><PhoneNO>13900000000</PhoneNO>"
                + "<RechargeType>1</RechargeType><BankCardNo>6222000011112222</BankCardNo><Money>100</Money><BusiNo>B001</BusiNo>";

            // Card type 0 with a new ten-digit number succeeds with Status 1.
            Assert.Equal("1", (string)Header(service.AddOutPatient(Request("0", "0000000010", body))).Element("Status"));

            var pat = Rows("SELECT P.OUT_PAT_ID, P.PAT_NAME, P.SEX, P.PAT_IDCARD, A.ADDRESS_NAME, C.OUT_CARD_NO, P.INPUT_CODE, P.CREATE_OPERATOR_ID"
                + " FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID JOIN ADDRESS A ON A.ADDRESS_ID = P.ADDRESS_ID WHERE P.PAT_NAME = '李四'")[0];
            // Index 0 is the generated patient id. Request Sex 1 is stored as SEX_ID 2, the
            // address goes through ADDRESS, and the creator is U1.
            Assert.Equal(new object[] { "李四", 2L, "440101199002031111", "广州市天河区", "0000000010", "LS", "U1" }, new[] { pat[1], pat[2], pat[3], pat[4], pat[5], pat[6], pat[7] });
            var account = Rows("SELECT BALANCE, BALANCE_BACK FROM PAT_ACCOUNT WHERE OUT_PAT_ID = @p0", pat[0])[0];
            // The 100 deposited goes to both balances.
            Assert.Equal(new object[] { 100m, 100m }, new[] { account[0], account[1] });
            var prepay = Rows("SELECT R.AMOUNT, P.PAY_TYPE_ID, P.CARD_CODE, P.BUSINESS_NO FROM OUT_PREPAY_RECORD R JOIN OUT_PREPAY_PAYMENT_RECORD P ON P.OUT_PREPAY_ID = R.OUT_PREPAY_ID"
                + " WHERE R.PAT_ID = @p0", pat[0])[0];
            // RechargeType 1 records pay type 3 together with the bank card number and BusiNo.
            Assert.Equal(new object[] { 100m, 3L, "6222000011112222", "B001" }, new[] { prepay[0], prepay[1], prepay[2], prepay[3] });
            var fee = Assert.Single(Rows("SELECT CHARGE_ID, GET_AMOUNT FROM OUT_ORDER_CHARGE_TMP WHERE PAT_ID = @p0", pat[0]).Cast<System.Data.DataRow>());
            // The auto card fee is left unpaid in OUT_ORDER_CHARGE_TMP as charge 1 at 5.
            Assert.Equal(new object[] { 1L, 5m }, new[] { fee[0], fee[1] });
            var settle = Rows("SELECT TRAN_AMOUNT, SERVICE_CODE, SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'B001'")[0];
            // The settlement keyed by BusiNo holds the amount, service code 4 and status 2.
            Assert.Equal(new object[] { 100m, "4", 2L }, new[] { settle[0], settle[1], settle[2] });
            Assert.Equal("AddOutPatient", Scalar("SELECT METHOD_NAME FROM BANK_SERVICE_LOG"));
        }

        [Fact]
        public void AddOutPatientRefusesAnExistingCardOrAnotherCardTypeAndWritesNothing()
        {
            string body = "<Name>王五</Name><Sex>0</Sex><Birthday>1990-02-03</Birthday><IDCardType>1</IDCardType><IDCardNo>1</IDCardNo><Address>A</Address>"
                + "<PatContacts></PatContacts><PhoneNO></PhoneNO><RechargeType>0</RechargeType><Money>0</Money>";

            // Card 0000000009 already exists, so the answer is Status 2 with a parameter error.
            XElement header = Header(service.AddOutPatient(Request("0", "0000000009", body)));
            Assert.Equal("2", (string)header.Element("Status"));
            Assert.Equal("参数错误：就诊卡号已存在", (string)header.Element("ResultMsg"));
            // Card type 1 is refused for creation.
            Assert.Equal("参数错误：卡类型不正确,请使用:院内诊疗卡", (string)Header(service.AddOutPatient(Request("1", "0000000011", body))).Element("ResultMsg"));
            // Only the seeded patient remains, and both refusals are logged.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM OUT_PAT"));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM BANK_SERVICE_LOG"));
        }

        [Fact]
        public void ExecCardRechargeAddsToTheAccountOnceAndRecordsTheBankSettlement()
        {
            // The first recharge is 30. HisTranSerNo is the prepay code, read while only one
            // prepay row exists.
            XElement header = Header(Recharge("S001", "30"));
            Assert.Equal("1", (string)header.Element("Status"));
            string code = (string)Scalar("SELECT PREPAY_CODE FROM OUT_PREPAY_RECORD");
            Assert.Equal(code, (string)header.Element("HisTranSerNo"));
            Assert.Equal("1", (string)Header(Recharge("S002", "20")).Element("Status"));

            var account = Rows("SELECT BALANCE, BALANCE_BACK FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9")[0];
            // 30 + 20 gives 50 in both balances.
            Assert.Equal(new object[] { 50m, 50m }, new[] { account[0], account[1] });
            var records = Rows("SELECT AMOUNT, AMOUNT_TYPE, BALANCE FROM PAT_ACCOUNT_RECORDS ORDER BY RECORD_ID");
            // Each account record stores the amount, type 1 and the running balance: 30, then 50.
            Assert.Equal(new object[] { 30m, 1L, 30m, 20m, 1L, 50m }, new[] { records[0][0], records[0][1], records[0][2], records[1][0], records[1][1], records[1][2] });
            var settle = Rows("SELECT TRAN_AMOUNT, SETTLE_STATUS, SETTLE_CODE, SERVICE_CODE FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'S001'")[0];
            // The settlement for S001 has status 2, the prepay code as SETTLE_CODE and service
            // code 1.
            Assert.Equal(new object[] { 30m, 2L, code, "1" }, new[] { settle[0], settle[1], settle[2], settle[3] });

            // Reusing S001 is refused with Status 0, and the balance stays 50.
            header = Header(Recharge("S001", "30"));
            Assert.Equal("0", (string)header.Element("Status"));
            Assert.Equal("该流水号已存在交易记录，请查对！", (string)header.Element("ResultMsg"));
            Assert.Equal(50m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void ExecCardRechargeMarksTheSettlementFailedForAZeroOrNegativeAmountAndAnswersErrorsForUnknownCards()
        {
            // Zero and negative amounts answer Status 2 but still write a settlement, marked
            // status 3, and no prepay record.
            Assert.Equal("2", (string)Header(Recharge("S003", "0")).Element("Status"));
            Assert.Equal("2", (string)Header(Recharge("S005", "-20")).Element("Status"));
            Assert.Equal(3L, Scalar("SELECT SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'S003'"));
            Assert.Equal(3L, Scalar("SELECT SETTLE_STATUS FROM BANK_SETTLE_RECORD WHERE BANK_SETTLE_NO = 'S005'"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_PREPAY_RECORD"));

            // An unknown card answers Status 2 and leaves account 9 untouched.
            string answer = service.ExecCardRecharge(Request("0", "0000000099", "<RechargeType>0</RechargeType><Money>10</Money><BankTranSerNo>S004</BankTranSerNo>"));
            Assert.Equal("2", (string)Header(answer).Element("Status"));
            Assert.Equal(0m, Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
        }

        [Fact]
        public void CheckIdCardNoTellsWhetherTheIdCardHasANormalOrAChangedCard()
        {
            // With card type 1, a known ID card with a usable card gives status 1 with the patient
            // id and code.
            XElement body = XElement.Parse(service.CheckIdCardNo(Request("1", "440101198005011234", ""))).Element("Body");
            Assert.Equal(new[] { "1", "9", "0000000009" }, new[] { (string)body.Element("IDCardStatus"), (string)body.Element("OutPatId"), (string)body.Element("OutPatCode") });
            // An unknown ID card gives status 0.
            Assert.Equal("0", (string)XElement.Parse(service.CheckIdCardNo(Request("1", "440101190001010000", ""))).Element("Body").Element("IDCardStatus"));

            // Card status 2 turns the answer to 2, and card type 0 is refused as a parameter
            // error.
            Exec("UPDATE OUT_CARDS SET CARD_STATUS = 2");
            Assert.Equal("2", (string)XElement.Parse(service.CheckIdCardNo(Request("1", "440101198005011234", ""))).Element("Body").Element("IDCardStatus"));
            Assert.Equal("参数错误：卡类型不正确,请使用:身份证", (string)Header(service.CheckIdCardNo(Request("0", "440101198005011234", ""))).Element("ResultMsg"));
        }

        [Fact]
        public void GetOutPatInfoGivesThePatientBalancesAndTheValidUnpaidCharges()
        {
            // The account holds 80 from the recharge. The three charges are a verified 20, an
            // unverified 15 and an invalid 99.
            Recharge("S001", "80");
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (PAT_ID, CHARGE_ID, GET_AMOUNT, BILL_DEPT_ID, DOC_SYS_ID, IS_VERIFY, IS_INVALID) VALUES"
                + " (9, 2, 20, 'D2', 'DOC1', 1, 0), (9, 2, 15, 'D2', 'DOC1', 0, 0), (9, 2, 99, 'D2', 'DOC1', 0, 1)");

            // The same answer is expected whether the patient is looked up by card (type 0) or by
            // ID card (type 1).
            foreach (string answer in new[] { service.GetOutPatInfo(Request("0", "0000000009", "")), service.GetOutPatInfo(Request("1", "440101198005011234", "")) })
            {
                XElement body = XElement.Parse(answer).Element("Body");
                // Unpaid is 20 + 15 = 35: the invalid 99 is left out but the verify flag excludes
                // nothing. Money and Balance are both 80.
                Assert.Equal(new[] { "0000000009", "9", "张三", "男", "80", "80", "35", "35" },
                    new[] { "OutPatientNO", "PatientID", "Name", "Sex", "Money", "Balance", "UnPayAmount", "UndergraduateAmount" }.Select(n => (string)body.Element(n)));
                // Note names the billing department, the doctor found through USERS_SYS and USERS,
                // and the total.
                Assert.Contains("科室:内科  医生：李医生  费用：35", (string)body.Element("Note"));
            }
            // An unknown card gives Status 2.
            XElement header = Header(service.GetOutPatInfo(Request("0", "0000000088", "")));
            Assert.Equal(new[] { "2", "无该患者信息" }, new[] { (string)header.Element("Status"), (string)header.Element("ResultMsg") });
        }

        [Fact]
        public void QueryFeeDetailRecordListsTheChargedItemsOfThePeriod()
        {
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, OUT_PAT_ID, GET_AMOUNT, CREATE_TIME) VALUES (1, 9, 40, '2024-03-05 10:00:00'), (2, 9, 20, '2024-04-05 10:00:00')");
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_ID, OUT_PAT_ID, CHARGE_ID, QUANTITY, GET_AMOUNT) VALUES (1, 9, 2, 2, 40), (2, 9, 2, 1, 20)");
            // This request has no Body: PatientID and the dates sit directly under Request.
            string Query(string begin, string end) => service.QueryFeeDetailRecord("<Request><Header><UserID>U1</UserID></Header><PatientID>9</PatientID>"
                + "<BeginDate>" + begin + "</BeginDate><EndDate>" + end + "</EndDate></Request>");

            // The invoice at 10:00 on 5 March counts when the end date is 2024-03-05, so the end
            // day is included.
            XElement answer = XElement.Parse(Query("2024-03-01", "2024-03-05"));
            Assert.Equal("0", (string)answer.Element("Header").Element("Status"));
            XElement item = Assert.Single(answer.Element("ResultData").Element("RecordList").Elements("RecordInfo"));
            // ItemSpecs and ItemUnit are both 次, as are charge 2's SPEC and MEASURE_UNIT_NAME;
            // quantity 2 and cost 40 come from the charge line.
            Assert.Equal(new[] { "血常规", "次", "2", "次", "40" }, new[] { "ItemName", "ItemSpecs", "ItemQty", "ItemUnit", "Cost" }.Select(n => Num((string)item.Element(n))));
            // A May range finds nothing.
            Assert.Equal("没有费用记录", (string)Header(Query("2024-05-01", "2024-05-31")).Element("ResultMsg"));
        }

        [Fact]
        public void GetPatInHosInfoGivesTheStayAndItsPrepayBalance()
        {
            AddInPatient(1);
            XElement body = XElement.Parse(service.GetPatInHosInfo(Request("0", "ZY000007", ""))).Element("Body");
            // PrepayLeft 700 = TotalPrepay 1000 - TotalCost 300, and DeptName is clinic department
            // D2.
            Assert.Equal(new[] { "7", "ZY000007", "9", "张三", "内科", "1000", "300", "700" },
                new[] { "HspID", "OutPatientNO", "PatientID", "Name", "DeptName", "TotalPrepay", "TotalCost", "PrepayLeft" }.Select(n => Num((string)body.Element(n))));
            // An unknown stay number gives Status 2.
            Assert.Equal("2", (string)Header(service.GetPatInHosInfo(Request("0", "ZY000099", ""))).Element("Status"));
        }

        [Fact]
        public void ZYAddDepositAddsTheDepositOnceToBothPrepayTotals()
        {
            AddInPatient(1);
            // Deposits 500 with PayMode 0 under the given bank flow number.
            string Deposit(string flowNo) => service.ZYAddDeposit("<Request><UserID>U1</UserID><HosNo>ZY000007</HosNo><PayMode>0</PayMode><Amt>500</Amt><FlowNo>" + flowNo + "</FlowNo></Request>");

            XElement answer = XElement.Parse(Deposit("F001"));
            Assert.Equal("0", (string)answer.Element("Header").Element("Status"));
            var prepay = Rows("SELECT R.PREPAY_CODE, R.AMOUNT, R.PREPAY_TYPE, R.CASHER_ID, P.PAY_TYPE_ID FROM PREPAY_RECORD R JOIN PREPAY_PAYMENT_RECORD P ON P.PREPAY_ID = R.PREPAY_ID"
                + " WHERE R.PAT_IN_HOS_ID = 7 AND P.BUSINESS_NO = 'F001'")[0];
            // The prepay has type 2 and cashier U1, and PayMode 0 is stored as pay type 2.
            Assert.Equal(new object[] { 500m, 2L, "U1", 2L }, new[] { prepay[1], prepay[2], prepay[3], prepay[4] });
            // ReceiptNo is the prepay code.
            Assert.Equal((string)prepay[0], (string)answer.Element("ResultData").Element("ReceiptNo"));
            // CardYuE 1500 = 1000 prepaid + 500, and both prepay totals reach 1500.
            Assert.Equal("1500", Num((string)answer.Element("ResultData").Element("CardYuE")));
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 7"));
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOS_EXTENDED WHERE PAT_IN_HOS_ID = 7"));
            // The settlement row keeps stay id 7 in OUT_PAT_ID, the receipt as SETTLE_CODE and
            // service code 3.
            var settle = Rows("SELECT TRAN_AMOUNT, SETTLE_STATUS, SETTLE_CODE, SERVICE_CODE FROM BANK_SETTLE_RECORD WHERE OUT_PAT_ID = 7 AND BANK_SETTLE_NO = 'F001'")[0];
            Assert.Equal(new object[] { 500m, 2L, prepay[0], "3" }, new[] { settle[0], settle[1], settle[2], settle[3] });

            // A repeated F001 is refused but still answers the first receipt, and the total stays
            // 1500.
            answer = XElement.Parse(Deposit("F001"));
            Assert.Equal("该流水号已存在交易记录，请查对！", (string)answer.Element("Header").Element("ResultMsg"));
            Assert.Equal((string)prepay[0], (string)answer.Element("ResultData").Element("ReceiptNo"));
            Assert.Equal(1500m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 7"));
        }

        [Fact]
        public void ZYAddDepositRefusesAChargeClassWithoutDepositsAndAnUnknownStay()
        {
            // Charge class 2 cannot prepay, so the deposit is refused.
            AddInPatient(2);
            string answer = service.ZYAddDeposit("<Request><UserID>U1</UserID><HosNo>ZY000007</HosNo><PayMode>0</PayMode><Amt>500</Amt><FlowNo>F002</FlowNo></Request>");
            Assert.Equal("参数异常:患者本次入院的费别，不可以交押金！", (string)Header(answer).Element("ResultMsg"));
            // An unknown stay answers Status 1.
            answer = service.ZYAddDeposit("<Request><UserID>U1</UserID><HosNo>ZY000099</HosNo><PayMode>0</PayMode><Amt>500</Amt><FlowNo>F003</FlowNo></Request>");
            Assert.Equal("1", (string)Header(answer).Element("Status"));
            // Neither call writes a prepay or changes the 1000.
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM PREPAY_RECORD"));
            Assert.Equal(1000m, Scalar("SELECT TOTAL_PREPAY FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 7"));
        }

        [Fact]
        public void GetPatInBillRecordsListsTheBillsOfThePeriodWithTheirTotal()
        {
            AddInPatient(1);
            // The bills are 40 on 2 March with 4 off, 20 on 3 March and 20 on 1 April.
            Exec("INSERT INTO IN_BILL_RECORD (PAT_IN_HOS_ID, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, PRICE, QUANTITY, AMOUNT, PREFER_AMOUNT, EXEC_DEPT_ID, CREATE_TIME) VALUES"
                + " (7, 2, '血常规', 20, 2, 40, 4, 'D3', '2024-03-02 09:00:00'), (7, 2, '血常规', 20, 1, 20, 0, 'D3', '2024-03-03 09:00:00'),"
                + " (7, 2, '血常规', 20, 1, 20, 0, 'D3', '2024-04-01 09:00:00')");
            string Bills(string end) => service.GetPatInBillRecords(Request("0", "ZY000007", "<StartDate>2024-03-01</StartDate><EndDate>" + end + "</EndDate>"));

            // For March, TotalFee is (40 - 4) + 20 = 56, and the April bill is left out.
            XElement body = XElement.Parse(Bills("2024-03-31")).Element("Body");
            Assert.Equal(new[] { "7", "张三", "自费", "内科", "56" }, new[] { "PatientID", "PatName", "ChargeType", "DepName", "TotalFee" }.Select(n => Num((string)body.Element(n))));
            var items = body.Element("Items").Elements("Item").ToList();
            Assert.Equal(2, items.Count);
            // The first item is 2 March with fee 36, the amount less the prefer amount; the unit
            // and department match charge 2 and D3.
            Assert.Equal(new[] { "2024-03-02", "血常规", "次", "36", "检验科" }, new[] { "Date", "ItemName", "Units", "ItemFee", "PerformDept" }.Select(n => Num((string)items[0].Element(n))));
            // An end date of 1 February, before the start date, finds no data.
            Assert.Equal("无住院数据", (string)Header(Bills("2024-02-01")).Element("ResultMsg"));
        }

        /// <summary>
        /// 数值按最简形式比较（1500.00 → 1500），其他原样
        /// </summary>
        private static string Num(string value)
        {
            decimal number;
            // A value with a minus sign, such as a date or a negative amount, stays as text, and
            // so does text that does not parse, like ZY000007.
            return decimal.TryParse(value, out number) && !value.Contains("-") ? number.ToString("G29") : value;
        }
    }
}
