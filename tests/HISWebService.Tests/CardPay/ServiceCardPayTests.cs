/*
 * Tests the card payment service against a seeded database. The constructor creates patient 9 on
 * card 90 with account 9, whose balance of 100 is backed by one 100 top-up record. It also seeds
 * two departments, three priced items, charge classes, fund properties and pay types, and turns
 * card payment on. Orders and Tmp seed orders and temporary charges, Paid pays them by auto id,
 * and Detail finds the resulting invoice details. Every service call goes through Call. Tests
 * check the answer, the balance and, where money moves, AssertBooksAddUp. Both config files are
 * captured when the test starts and restored in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZYUtilTools;
using Service = HISWebService.CardPay.ServiceCardPay;

namespace HISWebService.Tests.CardPay
{
    public class ServiceCardPayTests : TestDatabase, IDisposable
    {
        /// <summary>
        /// saved uses the same indexes as this array, and Dispose relies on that order.
        /// </summary>
        private static readonly string[] configs = { "ConfigMZSK", "ConfigContent" };
        /// <summary>
        /// Static so the stub payment server is started only once per run, even though xUnit
        /// creates a new instance for each test.
        /// </summary>
        private static bool platformStarted;
        /// <summary>
        /// Taken before the constructor body edits ConfigContent; null marks a file that Dispose
        /// must delete.
        /// </summary>
        private readonly string[] saved = configs.Select(c => File.Exists(Path(c)) ? File.ReadAllText(Path(c)) : null).ToArray();

        /// <summary>
        /// 患者 9（卡 90，账户 9，余额 100 = 一笔 100 的充值）；计价项目 1 血常规（检验，20 元，D2 执行）、2 CT（100 元，D2）、3 注射费（5 元，D1）
        /// </summary>
        public ServiceCardPayTests()
        {
            // U1 is the only operator; tests that pass U9 expect operator errors.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'D1', 'H1')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('D1', '门诊'), ('D2', '医技')");
            Exec("INSERT INTO INVOICE_ITEM (INVOICE_ITEM_ID, INVOICE_NAME) VALUES ('4', '检查费'), ('5', '治疗费')");
            // Item 1 is a 20 lab test run by D2, item 2 is a 100 CT run by D2, and item 3 is a 5
            // injection run by D1. Items 1 and 2 fall under invoice item 4 and item 3 under
            // invoice item 5, which the invoice query test sums.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, INVOICE_ITEM_ID, CHARGE_TYPE, EXE_DEPT_ID, FLAG_LAB) VALUES"
                + " (1, '血常规', 20, '4', 201, 'D2', 1), (2, 'CT', 100, '4', 301, 'D2', 0), (3, '注射费', 5, '5', 201, 'D1', 0)");
            // Class 1 has no networking class. Class 2 links to networking class 1, which is
            // marked IS_OUT; moving the patient to class 2 gives the networked-patient refusal.
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME, NETWORKING_PAT_CLASS_ID) VALUES (1, '自费', -1), (2, '医保', 1)");
            Exec("INSERT INTO NETWORKING_PAT_CLASS (NETWORKING_PAT_CLASS_ID, IS_OUT) VALUES (1, 1)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, OUT_CARD_ID, PAT_ACCOUNT_ID, CHARGE_CLASS_ID) VALUES (9, 'C009', '张三', 90, 9, 1)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, OUT_PAT_ID, PAT_ACCOUNT_ID) VALUES (90, 'C009', 9, 9)");
            // The balance of 100 equals the single record of 100, so the books add up before any
            // test runs.
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE) VALUES (9, 9, 100)");
            Exec("INSERT INTO PAT_ACCOUNT_RECORDS (PAT_ACCOUNT_ID, OUT_PAT_ID, AMOUNT, AMOUNT_TYPE, BALANCE, AMOUNT_PROP) VALUES (9, 9, 100, 1, 100, 1)");
            // Fund property 2 is for external use; the third-party recharge tests top up under it.
            Exec("INSERT INTO FUND_PROP (FUND_PROP_ID, FUND_PROP_NAME, FLAG_BACK, FLAG_EXTERNAL_USE) VALUES (1, '预交金', 1, 0), (2, '移动支付', 1, 1)");
            // AssertBooksAddUp treats pay type 2 as card payment; type 10 is used by the cash and
            // third-party tests.
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (1, '现金', 1), (2, '卡支付', 9), (10, '支付宝', 10)");
            // Card payment is on by default; the credit tests turn it off because the two cannot
            // be on together.
            SetConfig("ConfigContent", "Content", "HISCardPayment", "1");
        }

        public void Dispose()
        {
            for (int i = 0; i < configs.Length; i++)
            {
                if (saved[i] == null)
                {
                    File.Delete(Path(configs[i]));
                }
                else
                {
                    File.WriteAllText(Path(configs[i]), saved[i]);
                }
            }
        }

        /// <summary>
        /// This method hides System.IO.Path, so the class has to be named in full here.
        /// </summary>
        private static string Path(string config)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", config + ".xml");
        }

        /// <summary>
        /// Same upsert as in the card-reading tests, but for a chosen file, and saved at once.
        /// </summary>
        private static void SetConfig(string config, string section, string key, string value)
        {
            XDocument doc = File.Exists(Path(config)) ? XDocument.Load(Path(config)) : new XDocument(new XElement("Config"));
            XElement node = doc.Root.Element(section) ?? new XElement(section);
            if (node.Parent == null)
            {
                doc.Root.Add(node);
            }
            node.SetElementValue(key, value);
            doc.Save(Path(config));
        }

        /// <summary>
        /// 如宿主：新的服务对象调用一次，结束时回滚丢下的事务
        /// </summary>
        private static string Call(Func<Service, string> operation)
        {
            // The answer is taken before the rollback. A fresh service each time keeps state from
            // carrying between calls.
            string answer = operation(new Service());
            Transfer.RollbackAbandoned();
            return answer;
        }

        private static XElement Xml(string answer)
        {
            return XElement.Parse(answer);
        }

        /// <summary>
        /// 收费、充值应答（&lt;string xmlns=…&gt;&lt;Output&gt;）中某项的值
        /// </summary>
        private static string Output(string answer, string name)
        {
            // Matching on local name skips the namespace of the string wrapper. First throws if
            // the item is missing, which fails the test.
            return XElement.Parse(answer).Descendants().First(e => e.Name.LocalName == name).Value;
        }

        private static decimal Value(string sql, params object[] args)
        {
            object value = Rows(sql, args)[0][0];
            // SUM over no rows gives DBNull, read as 0, so empty tables compare as 0.
            return value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        private static decimal Balance()
        {
            return Value("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9");
        }

        /// <summary>
        /// 患者 9 的一条临时收费，医嘱明细为 orderId（没有时添上）
        /// </summary>
        private static void Tmp(int autoId, int orderId, int chargeId, decimal quantity, string exeDept)
        {
            // Amount is price times quantity, for example item 3 × 2 = 10. AMOUNT and GET_AMOUNT
            // get the same value.
            decimal price = Value("SELECT PRICE FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", chargeId);
            // OR IGNORE lets a charge reuse an order row that Orders already inserted with the
            // same id.
            Exec("INSERT OR IGNORE INTO OUT_ORDERS (OUT_ORDER_ID, PAT_ID, CARD_ID, ORDER_STATUS) VALUES (@p0, 9, 90, 1)", orderId);
            // CHARGE_TYPE is always 201 and the class is 1 here, whatever item is charged.
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (AUTO_ID, PAT_ID, CARD_ID, ORDER_ID, CHARGE_ID, CHARGE_TYPE, CHARGE_CLASS_ID, QUANTITY, PRICE, AMOUNT, GET_AMOUNT,"
                + " BILL_DEPT_ID, EXE_DEPT_ID, HOSPITAL_ID) VALUES (@p0, 9, 90, @p1, @p2, 201, 1, @p3, @p4, @p5, @p5, 'D1', @p6, 'H1')",
                autoId, orderId, chargeId, quantity, price, price * quantity, exeDept);
        }

        /// <summary>
        /// 患者 9 的门诊主医嘱及其明细（各带一条临时收费，AutoId 同明细ID）
        /// </summary>
        private static void Orders(int mainOrderId, int prescriptionStatus, params int[] outOrderIdAndChargeIds)
        {
            Exec("INSERT INTO MAIN_ORDERS (MAIN_ORDER_ID, PAT_ID, CARD_ID, ORDER_NAME, PRESCRIPTION_STATUS) VALUES (@p0, 9, 90, '检查', @p1)", mainOrderId, prescriptionStatus);
            // Reads (outOrderId, chargeId) pairs; a trailing unpaired value is skipped by the i +
            // 1 bound.
            for (int i = 0; i + 1 < outOrderIdAndChargeIds.Length; i += 2)
            {
                // Each order copies the item's id, name and department. Its status is 1 only under
                // a signed main order (status 1), otherwise 0.
                Exec("INSERT INTO OUT_ORDERS (OUT_ORDER_ID, MAIN_ORDER_ID, PAT_ID, CARD_ID, ORDER_ID, ORDER_NAME, ORDER_STATUS, EXE_DEPT_ID)"
                    + " SELECT @p0, @p1, 9, 90, CHARGE_ID, CHARGE_NAME, @p3, EXE_DEPT_ID FROM CHARGE_PRICE WHERE CHARGE_ID = @p2",
                    outOrderIdAndChargeIds[i], mainOrderId, outOrderIdAndChargeIds[i + 1], prescriptionStatus == 1 ? 1 : 0);
                // Only signed main orders get a temporary charge. It is always run by D2, so item
                // 3 (an injection, normally D1) is paid with D2 items when the tests use it.
                if (prescriptionStatus == 1)
                {
                    Tmp(outOrderIdAndChargeIds[i], outOrderIdAndChargeIds[i], outOrderIdAndChargeIds[i + 1], 1, "D2");
                }
            }
        }

        /// <summary>
        /// 卡支付收费（临时收费 AutoId 逗号分隔），返回开出的发票ID
        /// </summary>
        private static long Paid(string autoIds)
        {
            Assert.Equal("SUC", Call(s => s.PayForOutCharge(autoIds, "U1")));
            // Takes the largest invoice id as the one this payment just created.
            return (long)Rows("SELECT MAX(INVOICE_ID) FROM OUT_CHARGE_MAIN")[0][0];
        }

        private static long Detail(long invoiceId, int chargeId)
        {
            // Takes the first detail row for that item on the invoice.
            return (long)Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0 AND CHARGE_ID = @p1", invoiceId, chargeId)[0][0];
        }

        /// <summary>
        /// 账户余额 = 收支记录之和；每张发票金额 = 明细之和，实收 + 医保 = 支付之和；卡支付之和 = 消费记账之和
        /// </summary>
        private static void AssertBooksAddUp()
        {
            // Payments and refunds must move the balance only through records, so the balance
            // equals the record sum.
            Assert.Equal(Value("SELECT SUM(AMOUNT) FROM PAT_ACCOUNT_RECORDS WHERE PAT_ACCOUNT_ID = 9"), Balance());
            foreach (System.Data.DataRow main in Rows("SELECT * FROM OUT_CHARGE_MAIN"))
            {
                Assert.Equal(Convert.ToDecimal(main["AMOUNT"]), Value("SELECT SUM(AMOUNT) FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0", main["INVOICE_ID"]));
                Assert.Equal(Convert.ToDecimal(main["GET_AMOUNT"]) + Convert.ToDecimal(main["MED_INSURANCE_AMOUNT"]),
                    Value("SELECT SUM(AMOUNT) FROM OUT_CHARGE_PAY WHERE INVOICE_ID = @p0", main["INVOICE_ID"]));
            }
            // Card payments are positive pay rows and consumption records are negative, hence the
            // minus. A payment of 20 gives a pay row of 20 and a record of -20.
            Assert.Equal(Value("SELECT SUM(AMOUNT) FROM OUT_CHARGE_PAY WHERE PAY_TYPE_ID = 2"), -Value("SELECT SUM(AMOUNT) FROM PAT_ACCOUNT_RECORDS WHERE AMOUNT_TYPE = 3"));
        }

        [Fact]
        public void TestMethodAnswersWhatItIsGiven()
        {
            Assert.Equal("ping", Call(s => s.TestMethod("ping")));
        }

        [Fact]
        public void PayForOutChargeByExeDeptPaysTheExecutingDepartmentsChargesFromTheCard()
        {
            // Order 11 is a CT for 100 run by D2; charge 12 is 2 injections (10) run by D1.
            Orders(1, 1, 11, 2);
            Tmp(12, 12, 3, 2, "D1");

            Assert.Equal("SUC", Call(s => s.PayForOutChargeByExeDept("9", "D2", "U1")));

            // Only D2's CT is paid, so 100 - 100 = 0. Charge 12 stays pending and order 11 moves
            // to status 5.
            Assert.Equal(0m, Balance());
            Assert.Equal(12L, Rows("SELECT AUTO_ID FROM OUT_ORDER_CHARGE_TMP")[0][0]);
            Assert.Equal(5L, Rows("SELECT ORDER_STATUS FROM OUT_ORDERS WHERE OUT_ORDER_ID = 11")[0][0]);
            Assert.Equal("H1", Rows("SELECT HOSPITAL_ID FROM OUT_CHARGE_MAIN")[0][0]);
            AssertBooksAddUp();
        }

        [Fact]
        public void CardPaymentIsRefusedWhenOffForNetworkedPatientsAndWhenTheBalanceIsShort()
        {
            // CT 100 plus lab test 20 is 120, more than the balance of 100.
            Orders(1, 1, 11, 2, 12, 1);

            Assert.Equal("账户余额不足", Call(s => s.PayForOutChargeByOrderId("9", "11,12", "D2", "U1")));
            Exec("UPDATE OUT_PAT SET CHARGE_CLASS_ID = 2 WHERE OUT_PAT_ID = 9");
            // After the patient is moved to the networked class, the call answers the
            // networked-patient refusal. After card payment is switched off, it answers that card
            // payment is off.
            Assert.Equal("此患者为联网报销病人，请到收款处进行收费！", Call(s => s.PayForOutChargeByExeDept("9", "D2", "U1")));
            SetConfig("ConfigContent", "Content", "HISCardPayment", "0");
            Assert.Equal("未开启卡支付功能！", Call(s => s.PayForOutChargeByOrderId("9", "11", "D2", "U1")));

            // All three refusals leave the balance, both pending charges and the invoices
            // untouched.
            Assert.Equal(100m, Balance());
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            Assert.Equal(0, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);
        }

        [Fact]
        public void PayForOutChargeByOrderIdAddsTheCardPaymentSurchargeOnce()
        {
            Orders(1, 1, 11, 1);
            // Type 2 adds one injection (5) to a card payment, so 20 + 5 = 25 and the balance is
            // 75.
            Exec("INSERT INTO ADDITIONAL_CHARGE (ADDITIONAL_TYPE, CHARGE_ID, QUANTITY) VALUES (2, 3, 1)");

            Assert.Equal("SUC", Call(s => s.PayForOutChargeByOrderId("9", "11", "D2", "U1")));

            Assert.Equal(75m, Balance());
            Assert.Equal(new[] { 1L, 3L }, Rows("SELECT CHARGE_ID FROM OUT_CHARGE_CURE ORDER BY CHARGE_ID").Cast<System.Data.DataRow>().Select(r => (long)r[0]));
            // The surcharge detail belongs to no order, and its ORDER_ID is expected to be
            // negative.
            Assert.True((long)Rows("SELECT ORDER_ID FROM OUT_CHARGE_CURE WHERE CHARGE_ID = 3")[0][0] < 0);
            Assert.Equal(0, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            // The surcharge is not added again when nothing is left to pay.
            Assert.Equal("没有要收费的项目", Call(s => s.PayForOutChargeByOrderId("9", "11", "D2", "U1")));
            AssertBooksAddUp();
        }

        [Fact]
        public void PayForOutChargeByOrderIdXmlListsTheOrdersAndInvoiceDetailsItPaid()
        {
            // Two lab tests at 20 each take 40, leaving 60.
            Orders(1, 1, 11, 1, 12, 1);

            XElement result = Xml(Call(s => s.PayForOutChargeByOrderIdXml("9", "11,12", "D2", "U1"))).Element("result");

            Assert.Equal("1", (string)result.Element("states"));
            Assert.Equal("11,12", (string)result.Element("outOrderIdList"));
            // invoiceDeaIdList follows order id order, so it matches the details sorted by
            // ORDER_ID.
            Assert.Equal(string.Join(",", Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE ORDER BY ORDER_ID").Cast<System.Data.DataRow>().Select(r => r[0])),
                (string)result.Element("invoiceDeaIdList"));
            Assert.Equal(60m, Balance());
            // Operator U9 is not in USERS_SYS.
            Assert.Equal("操作员编号错误", (string)Xml(Call(s => s.PayForOutChargeByOrderIdXml("9", "11", "D2", "U9"))).Element("result").Element("RetMessage"));
        }

        [Fact]
        public void CreditPaymentLetsTheAccountGoBelowZeroUpToTheSignedCreditLine()
        {
            // Credit payment needs card payment off and PatSignConfig on; the signed credit line
            // is 50.
            SetConfig("ConfigContent", "Content", "HISCardPayment", "0");
            SetConfig("ConfigMZSK", "PatSignConfig", "IsOpen", "1");
            Exec("INSERT INTO OUT_PATS_SIGN_INFO (OUT_PAT_ID, CREDIT_LINE_REAL) VALUES (9, 50)");
            Orders(1, 1, 11, 2, 12, 2, 13, 1);

            // The payable balance is 100 plus the credit line of 50.
            Assert.Equal("150", Call(s => s.GetPatBalance("9")));
            // Orders 11 and 12 cost 100 + 100 = 200, over 150, so they are refused. Orders 11 and
            // 13 cost 100 + 20 = 120 and are paid.
            Assert.Equal("0", (string)Xml(Call(s => s.PayForOutChargeByOrderIdXml("9", "11,12", "D2", "U1"))).Element("result").Element("states"));
            Assert.Equal("1", (string)Xml(Call(s => s.PayForOutChargeByOrderIdXml("9", "11,13", "D2", "U1"))).Element("result").Element("states"));

            // 100 - 120 leaves the account at -20, within the credit line.
            Assert.Equal(-20m, Balance());
            XElement sign = Xml(Call(s => s.GetPatsSignInfo("9")));
            Assert.Equal("1", (string)sign.Element("suc"));
            Assert.Equal("50", (string)sign.Element("CreditLineReal"));
            AssertBooksAddUp();
        }

        [Fact]
        public void GetPatsSignInfoNeedsCreditPaymentOnAlone()
        {
            // The first call is made with credit off. Then credit is on together with card
            // payment. Then credit is on alone with no signing row for patient 9. Patient -1 is
            // rejected as a bad parameter.
            Assert.Equal("未开启信用支付功能！", (string)Xml(Call(s => s.GetPatsSignInfo("9"))).Element("errMsg"));
            SetConfig("ConfigMZSK", "PatSignConfig", "IsOpen", "1");
            Assert.Equal("卡支付和信用支付不可同时开启，请联系管理员更改！", (string)Xml(Call(s => s.GetPatsSignInfo("9"))).Element("errMsg"));
            SetConfig("ConfigContent", "Content", "HISCardPayment", "0");
            Assert.Equal("没有查询到签约信息", (string)Xml(Call(s => s.GetPatsSignInfo("9"))).Element("errMsg"));
            Assert.Equal("参数不正确", (string)Xml(Call(s => s.GetPatsSignInfo("-1"))).Element("errMsg"));
        }

        [Fact]
        public void PayForOutChargeByMainOrderIdStrPaysAndPrintsTheBarcodesOnce()
        {
            // Both charges are run by D2, so paying main order 1 from D2 takes 25 and leaves 75.
            Orders(1, 1, 11, 1, 12, 3);

            Assert.Equal("SUC", Call(s => s.PayForOutChargeByMainOrderIdStr("9", "1", "D2", "U1")));

            // Paying through this method also marks both details as run by U1.
            Assert.Equal(2, Rows("SELECT * FROM OUT_CHARGE_CURE WHERE FLAG_EXEC = 1 AND EXEC_OPERATOR_ID = 'U1'").Count);
            Assert.Equal(75m, Balance());
            // A second call reports the barcodes as already printed and adds no invoice.
            Assert.Equal("血常规,注射费 条码已打印！", Call(s => s.PayForOutChargeByMainOrderIdStr("9", "1", "D2", "U1")));
            Assert.Equal(1, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);
        }

        [Fact]
        public void GetCardInfoByFullNoFindsTheBoundCardOrDecryptsTheNumber()
        {
            // The first two answers are fixed results of turning the number into a card number.
            // With BankCardPayment on, the swiped string is expected to find card 90 through its
            // SIGN_BANK_CARD_CODE and answer its number, C009.
            Assert.Equal("12345", Call(s => s.GetCardInfoByFullNo("854925")));
            Assert.Equal("", Call(s => s.GetCardInfoByFullNo("854920")));
            SetConfig("ConfigContent", "Content", "BankCardPayment", "1");
            Exec("UPDATE OUT_CARDS SET SIGN_BANK_CARD_CODE = '6222020200112233445' WHERE OUT_CARD_ID = 90");
            Assert.Equal("C009", Call(s => s.GetCardInfoByFullNo("6222020200112233445=4912")));
        }

        [Fact]
        public void PayForOutChargeMarksTheOrdersAndHandsTheLabItemsToTheLabSystem()
        {
            Orders(1, 1, 11, 1, 12, 3);

            // Pays temporary charges 11 and 12 by auto id: 25 in total, which leaves 75.
            Assert.Equal("SUC", Call(s => s.PayForOutCharge("11,12", "U1")));

            Assert.Equal(75m, Balance());
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDERS WHERE ORDER_STATUS = 5").Count);
            // Only item 1 (FLAG_LAB 1) is copied to the lab charge table.
            Assert.Equal(1L, Rows("SELECT CHARGE_ID FROM LAB_OUT_CHARGE_CURE")[0][0]);
            // Auto id 99 does not exist, and the answer is empty.
            Assert.Equal("", Call(s => s.PayForOutCharge("99", "U1")));
            AssertBooksAddUp();
        }

        [Fact]
        public void GetPatBalanceCanPayLeavesOutTheUnpaidCharges()
        {
            Orders(1, 1, 11, 1);

            // An id with a hospital after a comma is accepted. The payable amount leaves out the
            // unpaid 20, so 100 - 20 = 80. Unknown patient 8 gives the failure text.
            Assert.Equal("100", Call(s => s.GetPatBalance("9,H1")));
            Assert.Equal("80", Call(s => s.GetPatBalanceCanPay("9")));
            Assert.Equal("获取失败", Call(s => s.GetPatBalance("8")));
            Assert.Equal("获取失败", Call(s => s.GetPatBalanceCanPay("8")));
        }

        [Fact]
        public void CheckInPatPrepayLeftAmountAllowsTheWardsArrearsLimit()
        {
            // The deposit left is 500 - 400 = 100, so 100 passes and 150 is refused. A ward limit
            // of 100 for W1 and class 1 then lets 150 pass, since 150 ≤ 100 + 100. Patient 6 does
            // not exist.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_WARD_ID, CHARGE_CLASS_ID, TOTAL_PREPAY, TOTAL_COSTS) VALUES (5, 'W1', 1, 500, 400)");

            Assert.Equal("SUC", Call(s => s.CheckInPatPrepayLeftAmount(5, 100, "D1")));
            Assert.Equal("押金余额不足以支付本次费用！", Call(s => s.CheckInPatPrepayLeftAmount(5, 150, "D1")));
            Exec("INSERT INTO PREPAY_LIMIT (WARD_ID, CHARGE_CLASS_ID, PREPAY_LIMIT) VALUES ('W1', 1, 100)");
            Assert.Equal("SUC", Call(s => s.CheckInPatPrepayLeftAmount(5, 150, "D1")));
            Assert.Equal("获取病人信息失败！", Call(s => s.CheckInPatPrepayLeftAmount(6, 1, "D1")));
        }

        [Fact]
        public void CheckInPatPrepayLeftWeighsTheGivenOrders()
        {
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_WARD_ID, CHARGE_CLASS_ID, TOTAL_PREPAY, TOTAL_COSTS) VALUES (5, 'W1', 1, 500, 400)");
            // Order 1 costs 30 × 2 = 60 and order 2 costs 50.
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, PRICE, GET_QUANTITY, ORDER_STATUS) VALUES (1, 5, 30, 2, 1), (2, 5, 50, 1, 1)");

            Assert.Equal("SUC", Call(s => s.CheckInPatPrepayLeft(5, "1", "D1")));
            // 60 fits in the 100 left, but 60 + 50 = 110 does not; an empty list is an error.
            Assert.Equal("押金余额不足以支付本次费用！", Call(s => s.CheckInPatPrepayLeft(5, "1,2", "D1")));
            Assert.Equal("获取医嘱失败！", Call(s => s.CheckInPatPrepayLeft(5, "", "D1")));
        }

        [Fact]
        public void MedicalTechnologyRefundRequestFilesTheRequestsTheDetailListShows()
        {
            Orders(1, 1, 11, 1, 12, 3);
            long invoice = Paid("11,12");
            long blood = Detail(invoice, 1);

            // The list answers states "0" before any request is filed. A patient id of "x" makes
            // the request fail with "-1".
            Assert.Equal("0", (string)Xml(Call(s => s.MedicalTechnologyDetailList("9", "90", "D2", "U1"))).Element("result").Element("states"));
            Assert.Equal("1", (string)Xml(Call(s => s.MedicalTechnologyRefundRequest("9", "90", blood + "_1", "D2", "U1"))).Element("states"));
            Assert.Equal("-1", (string)Xml(Call(s => s.MedicalTechnologyRefundRequest("x", "90", blood + "_1", "D2", "U1"))).Element("states"));

            XElement list = Xml(Call(s => s.MedicalTechnologyDetailList("9", "90", "D2", "U1")));
            // After the request, the list shows the lab test detail with the requested count of 1.
            Assert.Equal(blood.ToString(), (string)list.Element("chargedetail").Element("chargedetailid"));
            Assert.Equal("1", (string)list.Element("chargedetail").Element("chargedetailcount"));
            Assert.Equal("D2", Rows("SELECT DEPT_ID FROM OUT_REFUND_REQ WHERE REQ_STATUS = 1")[0][0]);
        }

        [Fact]
        public void BackProcessForMZRefundsTheRequestedDetailsToTheCard()
        {
            Orders(1, 1, 11, 1);
            // Two injections (10) plus the lab test (20) are paid, which leaves 70.
            Tmp(13, 13, 3, 2, "D1");
            long invoice = Paid("11,13");
            long needle = Detail(invoice, 3);
            Call(s => s.MedicalTechnologyRefundRequest("9", "90", needle + "_1", "D2", "U1"));

            Assert.Equal("SUC", Call(s => s.BackProcessForMZ("9", needle.ToString(), "D2", "U1")));

            // Refunding one injection returns 5, so the balance is 75. The original invoice goes
            // to status 1 and the request to status 2.
            Assert.Equal(75m, Balance());
            Assert.Equal(1L, Rows("SELECT INVOICE_STATUS FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = @p0", invoice)[0][0]);
            Assert.Equal(2L, Rows("SELECT REQ_STATUS FROM OUT_REFUND_REQ")[0][0]);
            var reissued = Rows("SELECT * FROM OUT_CHARGE_MAIN WHERE RELATION_ID = @p0 AND INVOICE_TYPE = 1", invoice)[0];
            // The reissued invoice (type 1) keeps 20 + 5 = 25 with one injection left, and the
            // reversing invoice is type 40001.
            Assert.Equal(25m, Convert.ToDecimal(reissued["GET_AMOUNT"]));
            Assert.Equal(1m, Value("SELECT SUM(QUANTITY) FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0 AND CHARGE_ID = 3", reissued["INVOICE_ID"]));
            Assert.Equal(40001L, Rows("SELECT INVOICE_TYPE FROM OUT_CHARGE_MAIN WHERE RELATION_ID = @p0 AND GET_AMOUNT < 0", invoice)[0][0]);
            AssertBooksAddUp();
        }

        [Fact]
        public void BackProcessForMZWantsARequestForEachCardPaidDetail()
        {
            Orders(1, 1, 11, 1);
            long detail = Detail(Paid("11"), 1);

            // Without IsRequestForCharge, an unrequested card detail is refused. With it on, the
            // error names the detail id. An empty patient id is refused. Nothing is refunded, so
            // the balance stays 100 - 20 = 80.
            Assert.Equal("存在卡支付没有申请退费的项目 !", Call(s => s.BackProcessForMZ("9", detail.ToString(), "D2", "U1")));
            SetConfig("ConfigMZSK", "RefundConfig", "IsRequestForCharge", "1");
            Assert.Equal("存在未申请的退费医嘱：" + detail, Call(s => s.BackProcessForMZ("9", detail.ToString(), "D2", "U1")));
            Assert.Equal("获取病人信息失败！", Call(s => s.BackProcessForMZ("", detail.ToString(), "D2", "U1")));
            Assert.Equal(80m, Balance());
            Assert.Equal(1, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);
        }

        [Fact]
        public void BackProcessForPacsFilesARequestForThePaidOrder()
        {
            Orders(1, 1, 11, 2);
            long detail = Detail(Paid("11"), 2);

            // Order 11 is paid and gets a request; order 12 does not exist, so it has nothing to
            // refund.
            Assert.Equal("SUC", Call(s => s.BackProcessForPacs("9", "11_1", "D2", "U1")));
            Assert.Equal("医嘱12没有可退的费用", Call(s => s.BackProcessForPacs("9", "12_1", "D2", "U1")));

            var req = Rows("SELECT * FROM OUT_REFUND_REQ")[0];
            Assert.Equal(detail, req["INVOICE_DETAIL_ID"]);
            Assert.Equal(1L, req["REQ_STATUS"]);
            Assert.Equal(1, Rows("SELECT * FROM OUT_REFUND_REQ").Count);
        }

        [Fact]
        public void BackProcessChargeForMZRequestsAndRefundsPartOfADetailAndTellsThePlatform()
        {
            if (!platformStarted)
            {
                // The stub answers the cash refund URL set below. platformStarted keeps it from
                // being started a second time.
                Stubs.CybeNixPay.CybeNixPayServer.Start();
                platformStarted = true;
            }
            SetConfig("ConfigMZSK", "RefundConfig", "IsRequestForCharge", "1");
            // Refunds skip collection confirmation, with U1 recorded as the cashier.
            SetConfig("ConfigMZSK", "CybeNixPaymentPlatformSetting", "CybeNixRefundNotNeedToCollectionConfirm", "1");
            SetConfig("ConfigMZSK", "CybeNixPaymentPlatformSetting", "CybeNixRefundNotNeedToCollectionConfirmCasherId", "U1");
            SetConfig("ConfigMZSK", "CybeNixPaymentPlatformSetting", "CybeNixCashRefundUrl", "http://127.0.0.1:8813/CybeNixPay/CashRefund");
            // Four injections are paid: 100 - 20 = 80.
            Tmp(13, 13, 3, 4, "D1");
            long invoice = Paid("13");
            long needle = Detail(invoice, 3);

            XElement result = Xml(Call(s => s.BackProcessChargeForMZ("9", needle + "_1", "D1", "U1"))).Element("result");

            // The request is filed and settled in the same call (status 2). One unit (5) comes
            // back, giving 85, and the reissued detail keeps 3 units.
            Assert.Equal("1", (string)result.Element("states"));
            // describe carries the platform status text the stub returns before any payment is
            // recorded.
            Assert.Equal("未支付", (string)result.Element("describe"));
            Assert.Equal(85m, Balance());
            Assert.Equal(2L, Rows("SELECT REQ_STATUS FROM OUT_REFUND_REQ")[0][0]);
            Assert.Equal(3m, Value("SELECT QUANTITY FROM OUT_CHARGE_CURE WHERE OLD_INVOICE_DETAIL_ID = @p0 AND QUANTITY > 0", needle));
            AssertBooksAddUp();

            // After the stub records a payment of 20 for patient 9, refunding one unit of the
            // reissued detail answers the success text and adds 5, giving 90.
            Stubs.CybeNixPay.CybeNixPayServer.Pay("{\"outPatId\":\"9\",\"amount\":20}");
            long reissued = (long)Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE OLD_INVOICE_DETAIL_ID = @p0 AND QUANTITY > 0", needle)[0][0];
            Assert.Equal("退费成功", (string)Xml(Call(s => s.BackProcessChargeForMZ("9", reissued + "_1", "D1", "U1"))).Element("result").Element("describe"));
            Assert.Equal(90m, Balance());
        }

        [Fact]
        public void BackProcessChargeForMZWithoutRequestsOnlyMarksTheDetailsToRefund()
        {
            Orders(1, 1, 11, 1, 12, 3);
            long invoice = Paid("11,12");
            // The lab test detail is marked as run before the refund call.
            Exec("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = 1 WHERE CHARGE_ID = 1");

            // Detail _1 asks to cancel and _0 to keep. Without requests, only the FLAG_EXEC marks
            // change: the lab test is cleared and the injection stays set. No money moves, so the
            // balance stays 75 and no requests are filed.
            XElement result = Xml(Call(s => s.BackProcessChargeForMZ("9", Detail(invoice, 1) + "_1," + Detail(invoice, 3) + "_0", "D2", "U1"))).Element("result");

            Assert.Equal("1", (string)result.Element("states"));
            Assert.False((bool)Rows("SELECT FLAG_EXEC FROM OUT_CHARGE_CURE WHERE CHARGE_ID = 1")[0][0]);
            Assert.True((bool)Rows("SELECT FLAG_EXEC FROM OUT_CHARGE_CURE WHERE CHARGE_ID = 3")[0][0]);
            // The lab test is already cleared, so nothing is left to cancel. An empty list is
            // rejected.
            Assert.Equal("已没有需要取消的费用!", (string)Xml(Call(s => s.BackProcessChargeForMZ("9", Detail(invoice, 1) + "_1", "D2", "U1"))).Element("result").Element("describe"));
            Assert.Equal("退费的费用为空", (string)Xml(Call(s => s.BackProcessChargeForMZ("9", "", "D2", "U1"))).Element("result").Element("describe"));
            Assert.Equal(0, Rows("SELECT * FROM OUT_REFUND_REQ").Count);
            Assert.Equal(75m, Balance());
        }

        [Fact]
        public void GetRequestForChargeListToPacsListsRequestsWhenTheyAreRequired()
        {
            Orders(1, 1, 11, 2);
            long detail = Detail(Paid("11"), 2);
            Call(s => s.BackProcessForPacs("9", "11_1", "D2", "U1"));

            // With IsRequestForCharge off, the list only reports "0"; once it is on, the filed CT
            // request is listed. Patient 8 is unknown.
            Assert.Equal("0", (string)Xml(Call(s => s.GetRequestForChargeListToPacs("9", "D2", "U1"))).Element("result").Element("isrequestforcharge"));
            SetConfig("ConfigMZSK", "RefundConfig", "IsRequestForCharge", "1");
            XElement list = Xml(Call(s => s.GetRequestForChargeListToPacs("9", "D2", "U1")));
            Assert.Equal(detail.ToString(), (string)list.Element("chargedetaillist").Element("chargedetail").Element("chargedetailid"));
            Assert.Equal("不存在此患者", (string)Xml(Call(s => s.GetRequestForChargeListToPacs("8", "D2", "U1"))).Element("result").Element("describe"));
        }

        [Fact]
        public void RemoveDocOrderByOrderIdsDeletesOnlyUntranscribedOrders()
        {
            // Order 3 is already transcribed (FLAG_COPY_SIGN 1), and only order 1 has an extension
            // row.
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, ORDER_MAIN_ID, FLAG_COPY_SIGN) VALUES (1, 5, 1, 0), (2, 5, 1, 0), (3, 5, 2, 1)");
            Exec("INSERT INTO DOC_ORDER_EXTEND (DOC_ORDER_ID) VALUES (1)");

            // The whole call fails when any order is transcribed. Deleting 1 and 2 also removes
            // order 1's extension row.
            Assert.Equal("只允许对【未抄转】的医嘱执行删除操作！", Call(s => s.RemoveDocOrderByOrderIds("2,3")));
            Assert.Equal("SUC", Call(s => s.RemoveDocOrderByOrderIds("1,2")));

            Assert.Equal(3L, Rows("SELECT DOC_ORDER_ID FROM DOC_ORDER")[0][0]);
            Assert.Equal(0, Rows("SELECT * FROM DOC_ORDER_EXTEND").Count);
        }

        [Fact]
        public void RemoveOutOrderByOrderIdsDeletesOnlyUnsignedOrders()
        {
            // Main order 1 is unsigned (status -1, so it has no temporary charge); main order 2 is
            // signed.
            Orders(1, -1, 11, 1);
            Orders(2, 1, 21, 2);

            // Any signed order in the list fails the whole call. Deleting 1 also removes its order
            // 11, leaving 2 and 21.
            Assert.Equal("只允许对【未签名】的医嘱执行删除操作！", Call(s => s.RemoveOutOrderByOrderIds("1,2")));
            Assert.Equal("SUC", Call(s => s.RemoveOutOrderByOrderIds("1")));

            Assert.Equal(2L, Rows("SELECT MAIN_ORDER_ID FROM MAIN_ORDERS")[0][0]);
            Assert.Equal(21L, Rows("SELECT OUT_ORDER_ID FROM OUT_ORDERS")[0][0]);
        }

        [Fact]
        public void RemoveOutOrderChargeTmpDeletesTheChargesOfTheMatchingOrders()
        {
            Orders(1, 1, 11, 1, 12, 2);

            // The condition names one order column. Removing order 11's charge leaves 12, and
            // main_order_id=1 then removes the rest. "x" is rejected, and the orders themselves
            // stay.
            Assert.Equal("SUC", Call(s => s.RemoveOutOrderChargeTmp(9, "out_order_id=11")));
            Assert.Equal(12L, Rows("SELECT AUTO_ID FROM OUT_ORDER_CHARGE_TMP")[0][0]);
            Assert.Equal("SUC", Call(s => s.RemoveOutOrderChargeTmp(9, "main_order_id=1")));
            Assert.Equal(0, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            Assert.Equal("条件不正确：x", Call(s => s.RemoveOutOrderChargeTmp(9, "x")));
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDERS").Count);
        }

        [Fact]
        public void PayForOutChargeByCashRecordsThePaymentMethod()
        {
            Orders(1, 1, 11, 1, 12, 3);

            // Pay type 10 with sub-type 3. The 25 is not taken from the card, so the balance stays
            // 100.
            string answer = Call(s => s.PayForOutChargeByCash("9", "11,12", "10", "3", "D1", "U1"));

            Assert.Equal("1", Output(answer, "FlagSuc"));
            // InvoiceCode is expected to list the new detail ids in ascending order.
            Assert.Equal(string.Join(",", Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE ORDER BY INVOICE_DETAIL_ID").Cast<System.Data.DataRow>().Select(r => r[0])),
                Output(answer, "InvoiceCode"));
            var pay = Rows("SELECT * FROM OUT_CHARGE_PAY")[0];
            Assert.Equal(10L, pay["PAY_TYPE_ID"]);
            Assert.Equal(3L, pay["PAY_TYPE_PAL"]);
            Assert.Equal(25m, Convert.ToDecimal(pay["AMOUNT"]));
            Assert.Equal(100m, Balance());
            // Order 11 has already been paid, so nothing is left to charge.
            Assert.Equal("不存在要收费的项目", Call(s => s.PayForOutChargeByCash("9", "11", "10", "3", "D1", "U1")));
            AssertBooksAddUp();
        }

        [Fact]
        public void OnLineCardRechargeTopsUpTheCardAndCollectsTheDepartmentsOwnCharges()
        {
            // ReChargeAfterCash is on. Order 13 carries two D1 injections (10); order 11's CT is
            // run by D2.
            SetConfig("ConfigMZSK", "CardPayConfig", "ReChargeAfterCash", "1");
            Exec("INSERT INTO OUT_ORDERS (OUT_ORDER_ID, PAT_ID, ORDER_STATUS) VALUES (13, 9, 1)");
            Tmp(13, 13, 3, 2, "D1");
            Orders(1, 1, 11, 2);

            string answer = Call(s => s.OnLineCardRecharge("9", "1", "50", "U1", "D1"));

            Assert.Equal("1", Output(answer, "FlagSuc"));
            var prepay = Rows("SELECT * FROM OUT_PREPAY_RECORD")[0];
            // The prepay code is the InvoiceCode that the answer returns; the money is paid by pay
            // type 1.
            Assert.Equal(Output(answer, "InvoiceCode"), prepay["PREPAY_CODE"]);
            Assert.Equal(50m, Convert.ToDecimal(prepay["AMOUNT"]));
            Assert.Equal(1L, Rows("SELECT PAY_TYPE_ID FROM OUT_PREPAY_PAYMENT_RECORD")[0][0]);
            // 100 + 50 - 10 = 140: the D1 charges are collected and D2's CT stays pending as auto
            // id 11.
            Assert.Equal(140m, Balance());
            Assert.Equal(5L, Rows("SELECT ORDER_STATUS FROM OUT_ORDERS WHERE OUT_ORDER_ID = 13")[0][0]);
            Assert.Equal(11L, Rows("SELECT AUTO_ID FROM OUT_ORDER_CHARGE_TMP")[0][0]);
            // An empty department is a bad parameter, and patient 8 is unknown.
            Assert.Equal("参数不正确", Output(Call(s => s.OnLineCardRecharge("9", "1", "50", "U1", "")), "ErrMsg"));
            Assert.Equal("不存在此患者", Output(Call(s => s.OnLineCardRecharge("8", "1", "50", "U1", "D1")), "ErrMsg"));
            AssertBooksAddUp();
        }

        [Fact]
        public void VirtualRechargeTopsUpTheCardAsAnEmergencyRecharge()
        {
            // 30 is added to both the balance (130) and VIRTUAL_BALANCE, recorded as prepay type
            // 5; a negative amount is rejected.
            Assert.Equal("1", Output(Call(s => s.VirtualRecharge("9", "1", "30", "U1", "D1")), "FlagSuc"));
            Assert.Equal(130m, Balance());
            Assert.Equal(30m, Value("SELECT VIRTUAL_BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9"));
            Assert.Equal(5L, Rows("SELECT PREPAY_TYPE FROM OUT_PREPAY_RECORD")[0][0]);
            Assert.Equal("充值金额须大于 0", Output(Call(s => s.VirtualRecharge("9", "1", "-30", "U1", "D1")), "ErrMsg"));
            AssertBooksAddUp();
        }

        [Fact]
        public void CheckInvoiceDeaIdEffectiveFollowsRefundsToTheLatestDetail()
        {
            SetConfig("ConfigMZSK", "RefundConfig", "IsRequestForCharge", "1");
            // Four injections (20) plus the lab test (20) are paid: 100 - 40 = 60.
            Tmp(13, 13, 3, 4, "D1");
            Tmp(14, 14, 1, 1, "D2");
            long invoice = Paid("13,14");
            long needle = Detail(invoice, 3);
            // Each refund takes one injection (5) and reissues the rest, so needle leads to second
            // and then to third, and the balance is 60 + 5 + 5 = 70.
            Call(s => s.BackProcessChargeForMZ("9", needle + "_1", "D1", "U1"));
            long second = (long)Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE OLD_INVOICE_DETAIL_ID = @p0 AND QUANTITY > 0", needle)[0][0];
            Call(s => s.BackProcessChargeForMZ("9", second + "_1", "D1", "U1"));
            long third = (long)Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE OLD_INVOICE_DETAIL_ID = @p0 AND QUANTITY > 0", second)[0][0];

            XElement dea = Xml(Call(s => s.CheckInvoiceDeaIdEffective(needle + "," + Detail(invoice, 1))));

            Assert.Equal("1", (string)dea.Element("states"));
            // Each asked id maps to its latest detail: needle maps to third, and the lab test
            // detail is also in the result, making 2 pairs.
            var pairs = dea.Element("InvoiceDeaList").Elements("InvoiceDea").ToDictionary(d => (string)d.Element("OldInvoiceDeaId"), d => (string)d.Element("newInvoiceDea"));
            Assert.Equal(third.ToString(), pairs[needle.ToString()]);
            Assert.Equal(2, pairs.Count);
            Assert.Equal(70m, Balance());
            AssertBooksAddUp();
        }

        [Fact]
        public void QueryInvoiceInfoSumsEachInvoiceByInvoiceItem()
        {
            Orders(1, 1, 11, 1, 12, 3);
            long invoice = Paid("11,12");
            // {0} is IsCardPayType; InvoiceCode and HospitalId are left empty.
            string query = "<root><OutPatId>9</OutPatId><InvoiceCode></InvoiceCode><IsOpenSelDate>0</IsOpenSelDate><HospitalId></HospitalId><IsCardPayType>{0}</IsCardPayType></root>";

            XElement answer = Xml(Call(s => s.QueryInvoiceInfo(string.Format(query, 1))));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            XElement main = answer.Element("Invoices");
            Assert.Equal(invoice.ToString(), (string)main.Element("InvoiceId"));
            Assert.Equal("1", (string)main.Element("CardPayType"));
            var items = main.Element("InvoiceDetails").Elements("InvoiceDetail").ToDictionary(d => (string)d.Element("InvoiceItemName"), d => (string)d.Element("ItemAmount"));
            // The lab test (invoice item 4) sums to 20 and the injection (item 5) to 5.
            Assert.Equal("20", items["检查费"]);
            Assert.Equal("5", items["治疗费"]);
            // Asking for non-card invoices finds none, since the only invoice was paid by card. An
            // empty root is a bad parameter, and patient -1 with no invoice code is rejected.
            Assert.Equal("无发票信息记录", (string)Xml(Call(s => s.QueryInvoiceInfo(string.Format(query, 0)))).Element("ErrMsg"));
            Assert.Equal("输入参数不正确", (string)Xml(Call(s => s.QueryInvoiceInfo("<root/>"))).Element("ErrMsg"));
            Assert.Equal("患者ID、发票号不能同时为默认值", (string)Xml(Call(s => s.QueryInvoiceInfo(string.Format(query, 1).Replace(">9<", ">-1<")))).Element("ErrMsg"));
        }

        [Fact]
        public void CardPayInvoiceMedCashReissuesTheInvoiceWithTheInsuranceShareBackOnTheCard()
        {
            Orders(1, 1, 11, 2);
            // The CT for 100 is paid, which leaves 0.
            long invoice = Paid("11");
            string request = "<root><UserSysId>U1</UserSysId><ExeDeptId>D1</ExeDeptId><InvoiceId>{0}</InvoiceId><netBillNo>YB01</netBillNo>"
                + "<OutPaymentList><UsageType>20</UsageType><PayType>20</PayType><Amount>60</Amount></OutPaymentList></root>";

            XElement answer = Xml(Call(s => s.CardPayInvoiceMedCash(string.Format(request, invoice))));

            // IsSuccess "0" is the expected answer for this success.
            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            var reissued = Rows("SELECT * FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = @p0", (string)answer.Element("PrintInvoiceId"))[0];
            // The insurance share of 60 is booked on the reissued invoice, leaving 40 paid by
            // card, and the 60 goes back to the card.
            Assert.Equal(60m, Convert.ToDecimal(reissued["MED_INSURANCE_AMOUNT"]));
            Assert.Equal(40m, Convert.ToDecimal(reissued["GET_AMOUNT"]));
            Assert.Equal("YB01", reissued["NETWORK_BILL_NO"]);
            Assert.Equal(60m, Balance());
            // Sending the same invoice again is refused with an error that starts with its id.
            Assert.StartsWith("发票" + invoice, (string)Xml(Call(s => s.CardPayInvoiceMedCash(string.Format(request, invoice)))).Element("ErrMsg"));
            Assert.Equal("输入参数不正确", (string)Xml(Call(s => s.CardPayInvoiceMedCash("<root/>"))).Element("ErrMsg"));
            AssertBooksAddUp();
        }

        [Fact]
        public void GetInvoiceDetailsByOrderIdsMapsEachOrderToItsDetail()
        {
            Orders(1, 1, 11, 1);
            long detail = Detail(Paid("11"), 1);

            var rows = Xml(Call(s => s.GetInvoiceDetailsByOrderIds("<root><outPatId>9</outPatId><outOrderIds>11,12</outOrderIds></root>"))).Element("rows").Elements("row")
                .ToDictionary(r => (string)r.Element("orderId"), r => (string)r.Element("invoiceDetailId"));

            Assert.Equal(detail.ToString(), rows["11"]);
            // Order 12 has no paid detail and maps to -1. An empty id list is rejected.
            Assert.Equal("-1", rows["12"]);
            Assert.StartsWith("输入参数不正确", (string)Xml(Call(s => s.GetInvoiceDetailsByOrderIds("<root><outPatId>9</outPatId><outOrderIds></outOrderIds></root>"))).Element("errMsg"));
        }

        [Fact]
        public void RevockNetworkSettleRestoresTheOriginalInvoiceUnderFreshIds()
        {
            //库中已有其他操作写入的发票与明细（库自动编号）
            Exec("INSERT INTO PAT_ACCOUNT_RECORDS (RECORD_ID, PAT_ACCOUNT_ID, OUT_PAT_ID, CARD_ID, AMOUNT, AMOUNT_TYPE) VALUES (50, 9, 9, 90, 0, 3)");
            // Invoice ids are assigned by the database, so these become invoices 1 and 2. Invoice
            // 2 links to invoice 1 and has 20 from insurance.
            Exec("INSERT INTO OUT_CHARGE_MAIN (OUT_PAT_ID, CARD_ID, AMOUNT, GET_AMOUNT, MED_INSURANCE_AMOUNT, INVOICE_TYPE, RELATION_ID, INVOICE_CODE)"
                + " VALUES (9, 90, 30, 30, 0, 1, -1, 'A1'), (9, 90, 30, 10, 20, 1, 1, 'A2')");
            Exec("INSERT INTO OUT_CHARGE_MED (INVOICE_ID, OUT_PAT_ID, CHARGE_ID, QUANTITY, AMOUNT, GET_AMOUNT, ACCOUNT_RECORDS_ID)"
                + " VALUES (1, 9, 1, 1, 20, 20, 50), (2, 9, 1, 1, 20, 20, 50)");
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_ID, OUT_PAT_ID, CHARGE_ID, QUANTITY, AMOUNT, GET_AMOUNT, ACCOUNT_RECORDS_ID)"
                + " VALUES (1, 9, 3, 2, 10, 10, 50), (2, 9, 3, 2, 10, 10, 50)");

            XElement header = Xml(Call(s => s.RevockNetworkSettle("<Request><InvoiceId>2</InvoiceId><OperatorId>U1</OperatorId></Request>"))).Element("Header");

            Assert.Equal("1", (string)header.Element("Status"));
            // Revoking invoice 2 writes a -30 reversal (type 40001) and a fresh type-1 invoice
            // whose id comes back in ResultMsg.
            Assert.Equal(-30m, Value("SELECT AMOUNT FROM OUT_CHARGE_MAIN WHERE RELATION_ID = 2 AND INVOICE_TYPE = 40001"));
            Assert.Equal(Value("SELECT INVOICE_ID FROM OUT_CHARGE_MAIN WHERE RELATION_ID = 2 AND INVOICE_TYPE = 1").ToString(), (string)header.Element("ResultMsg"));
            // The reversal and the fresh invoice each get one drug and one treatment row: 4 rows
            // above id 2.
            Assert.Equal(4, Rows("SELECT INVOICE_ID FROM OUT_CHARGE_MED WHERE INVOICE_ID > 2 UNION ALL SELECT INVOICE_ID FROM OUT_CHARGE_CURE WHERE INVOICE_ID > 2").Count);
            // Invoice 999 does not exist, and Status is 2.
            Assert.Equal("2", (string)Xml(Call(s => s.RevockNetworkSettle("<Request><InvoiceId>999</InvoiceId><OperatorId>U1</OperatorId></Request>"))).Element("Header").Element("Status"));
        }

        [Fact]
        public void CancellationInvoiceVoidsTheNumberButNotTheCharge()
        {
            Orders(1, 1, 11, 1);
            long invoice = Paid("11");

            XElement header = Xml(Call(s => s.CancellationInvoice(invoice.ToString(), "U1"))).Element("Header");

            Assert.Equal("1", (string)header.Element("Status"));
            var main = Rows("SELECT * FROM OUT_CHARGE_MAIN")[0];
            // Voiding only flags the invoice: the balance stays 100 - 20 = 80.
            Assert.True((bool)main["FLAG_INVALID"]);
            Assert.Equal("U1", main["INVALID_OPERATOR_ID"]);
            Assert.Equal(0L, main["INVOICE_STATUS"]);
            Assert.Equal(80m, Balance());
            Exec("UPDATE OUT_CHARGE_MAIN SET INVOICE_TYPE = 40001");
            // A reversing invoice (type 40001) cannot be voided.
            Assert.Contains("不可作废", (string)Xml(Call(s => s.CancellationInvoice(invoice.ToString(), "U1"))).Element("Header").Element("ResultMsg"));
        }

        [Fact]
        public void ThirdPartyExecCardRechargeTopsUpOncePerTrade()
        {
            string request = "<root><outPatId>9</outPatId><userSysId>{0}</userSysId><hospitalId>H1</hospitalId><payType>10</payType>"
                + "<payAmount>30</payAmount><tradeNo>T001</tradeNo><prepayPropId>2</prepayPropId></root>";

            XElement answer = Xml(Call(s => s.ThirdPartyExecCardRecharge(string.Format(request, "U1"))));

            Assert.Equal("10001", (string)answer.Element("flagSuc"));
            // 30 is credited under fund property 2, flagSuc is 10001, and the trade is stored with
            // status 1.
            Assert.Equal(130m, Balance());
            var trade = Rows("SELECT * FROM MOBILE_PAYMENT_RECORD")[0];
            Assert.Equal(1L, trade["TRADE_STATUS"]);
            Assert.Equal((string)answer.Element("MobPaymentId"), trade["MOB_PAYMENT_ID"].ToString());
            Assert.Equal((string)answer.Element("OutPrepayId"), Rows("SELECT INVOICE_ID FROM NET_PAYMENT_VS_INVOICE WHERE INVOICE_TYPE = 2")[0][0].ToString());
            Assert.Equal(2L, Rows("SELECT AMOUNT_PROP FROM PAT_ACCOUNT_RECORDS WHERE AMOUNT = 30")[0][0]);
            // A repeat of trade T001 gives 10003 with no second credit. U9 or missing fields give
            // 10002. The balance stays 130.
            Assert.Equal("10003", (string)Xml(Call(s => s.ThirdPartyExecCardRecharge(string.Format(request, "U1")))).Element("flagSuc"));
            Assert.Equal("10002", (string)Xml(Call(s => s.ThirdPartyExecCardRecharge(string.Format(request, "U9")))).Element("flagSuc"));
            Assert.Equal("10002", (string)Xml(Call(s => s.ThirdPartyExecCardRecharge("<root/>"))).Element("flagSuc"));
            Assert.Equal(130m, Balance());
            AssertBooksAddUp();
        }

        [Fact]
        public void GetThirdPartyCardRechargeBalanceGivesTheRefundableExternalFunds()
        {
            Call(s => s.ThirdPartyExecCardRecharge("<root><outPatId>9</outPatId><userSysId>U1</userSysId><hospitalId>H1</hospitalId><payType>10</payType>"
                + "<payAmount>30</payAmount><tradeNo>T001</tradeNo><prepayPropId>2</prepayPropId></root>"));
            Orders(1, 1, 11, 2, 12, 1);
            // The CT is paid from 130, leaving 30; the lab test (20) stays unpaid.
            Paid("11");

            JObject external = JObject.Parse(Call(s => s.GetThirdPartyCardRechargeBalance("<root><OutPatId>9</OutPatId><UserSysId>U1</UserSysId></root>")));
            JObject deposit = JObject.Parse(Call(s => s.GetThirdPartyCardRechargeBalance("<root><OutPatId>9</OutPatId><UserSysId>U1</UserSysId><prepayPropId>1</prepayPropId></root>")));

            Assert.Equal("9", (string)external["PatAccountId"]);
            JToken fund = Assert.Single(external["CardBalance"]);
            Assert.Equal("2", (string)fund["FundPropId"]);
            // Only fund property 2 (external use) is listed, at 30; asking for property 1 gives an
            // empty list.
            Assert.Equal(30m, (decimal)fund["FundPropBalance"]);
            Assert.Empty(deposit["CardBalance"]);
            SetConfig("ConfigMZSK", "CardPayConfig", "BackConfig", "1");
            // With BackConfig on, the answer is 10, which equals the 30 less the unpaid 20.
            Assert.Equal(10m, (decimal)JObject.Parse(Call(s => s.GetThirdPartyCardRechargeBalance("<root><OutPatId>9</OutPatId><UserSysId>U1</UserSysId></root>")))["CardBalance"][0]["FundPropBalance"]);
            // U9 is not a system user.
            Assert.Equal("获取系统账户失败，userSysId有误", (string)JObject.Parse(Call(s => s.GetThirdPartyCardRechargeBalance("<root><OutPatId>9</OutPatId><UserSysId>U9</UserSysId></root>")))["ErrMsg"]);
        }
    }
}
