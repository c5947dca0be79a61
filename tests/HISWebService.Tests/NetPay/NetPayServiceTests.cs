/*
 * Exercises the mobile payment service end to end against a local stub payment platform and the
 * test database. Each test seeds one cashier, hospital H1 tied to a merchant id of its own, WeChat
 * and Alipay pay types and two pending charges for patient 9. Code makes payment codes and, when
 * given a balance, registers that balance as a wallet on the stub, which then decides whether a
 * payment goes through. PayCash, Pay, Query and Refund wrap the service's XML and JSON entry
 * points, so each test calls the service and then checks both its answer and the rows it wrote.
 * The stub must be running before any of these calls.
 */
using System;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Service = HISWebService.NetPay.NetPayService;

namespace HISWebService.Tests.NetPay
{
    /// <summary>
    /// 收款员 1（院区 H1，本用例自己的商户号）；微信、支付宝支付方式 6、7；患者 9 待收血常规 20 与 CT 100（优惠 10）
    /// </summary>
    public class NetPayServiceTests : TestDatabase
    {
        /// <summary>
        /// Static, so the stub server is started only once per test process, even though xUnit
        /// builds a new class instance for every test.
        /// </summary>
        private static bool platformStarted;
        /// <summary>
        /// Static counter added to every generated code, so codes made within the same second still
        /// differ.
        /// </summary>
        private static int codes;
        /// <summary>
        /// A new merchant id per instance keeps each test's trades apart on the stub, which all
        /// tests of the run share.
        /// </summary>
        private readonly string merchant = "M" + Guid.NewGuid().ToString("N");

        public NetPayServiceTests()
        {
            if (!platformStarted)
            {
                Stubs.NetPay.NetPayServer.Start();
                platformStarted = true;
            }
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('1', 'U1', 'D1', 'H1')");
            Exec("INSERT INTO HOSPITALS (HOSPITAL_ID, HOSPITAL_NAME, HOS_ID_VS_ALI_WECHAT) VALUES ('H1', '总院', @p0)", merchant);
            // Pay types 6 and 7 are the ones the tests expect for codes starting with 13 and 28.
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (6, '微信', 11), (7, '支付宝', 10)");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, CHARGE_TYPE) VALUES (1, '血常规', 20, 201), (2, 'CT', 100, 201)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, CHARGE_CLASS_ID, PAT_ACCOUNT_ID) VALUES (9, 'C009', '张三', 1, 9)");
            // Row 1 is due 20 and row 2 is due 100 less a discount of 10, so paying both takes 20
            // + 90 = 110, the amount the payment tests expect.
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (AUTO_ID, PAT_ID, CARD_ID, CHARGE_ID, CHARGE_TYPE, CHARGE_CLASS_ID, QUANTITY, PRICE, AMOUNT, PREFERENTIAL_AMOUNT,"
                + " GET_AMOUNT, EXE_DEPT_ID, HOSPITAL_ID) VALUES (1, 9, 90, 1, 201, 1, 1, 20, 20, 0, 20, 'D1', 'H1'), (2, 9, 90, 2, 201, 1, 1, 100, 100, 10, 90, 'D1', 'H1')");
        }

        /// <summary>
        /// 新的付款码（微信 13 开头，支付宝 28 开头），balance 不为空时在平台上设下其余额
        /// </summary>
        private static string Code(string prefix, decimal? balance)
        {
            // A two-digit prefix, ten timestamp digits and six counter digits give an 18-digit
            // code.
            string code = prefix + DateTime.Now.ToString("MMddHHmmss") + (++codes).ToString("000000");
            // With a null balance the stub gets no wallet for the code; tests use such codes where
            // the call must be refused before any payment.
            if (balance != null)
            {
                Stubs.NetPay.NetPayServer.Handle("Wallet", new JObject { ["authCode"] = code, ["balance"] = balance }.ToString());
            }
            return code;
        }

        /// <summary>
        /// autoIds is a comma-separated list of OUT_ORDER_CHARGE_TMP AUTO_ID values, and userSysId
        /// defaults to cashier 1.
        /// </summary>
        private static XElement PayCash(string autoIds, string authCode, string userSysId = "1")
        {
            return XElement.Parse(new Service().MobilePayCash("<root><outPatId>9</outPatId><chargeTempAutoIds>" + autoIds + "</chargeTempAutoIds><authCode>" + authCode
                + "</authCode><userSysId>" + userSysId + "</userSysId></root>"));
        }

        /// <summary>
        /// Sends PayTypeCode 2 for patient 9 under this instance's merchant; whether it succeeds
        /// depends on the balance set for the code.
        /// </summary>
        private JObject Pay(string authCode, decimal fee)
        {
            return JObject.Parse(new Service().MobilePay(new JObject
            {
                ["PayTypeCode"] = 2, ["AuthCode"] = authCode, ["OperatorId"] = 1, ["Body"] = "门诊缴费", ["TotalFee"] = fee, ["HosIdVsAliWechat"] = merchant, ["OutPatId"] = "9"
            }.ToString()));
        }

        private JObject Query(string tradeNo)
        {
            return JObject.Parse(new Service().MobilePaymentQuery(new JObject { ["TradeNoHIS"] = tradeNo, ["HosIdVsAliWechat"] = merchant }.ToString()));
        }

        private JObject Refund(string tradeNo, decimal fee)
        {
            return JObject.Parse(new Service().MobileRefund(new JObject
            {
                ["TradeNoHIS"] = tradeNo, ["RefundFee"] = fee, ["OperatorId"] = 1, ["HosIdVsAliWechat"] = merchant
            }.ToString()));
        }

        /// <summary>
        /// Returns the first column of the first row; it throws if the query returns no rows.
        /// </summary>
        private static object One(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        [Fact]
        public void MobilePayCashTakesThePaymentCodeAndOpensTheInvoice()
        {
            // A wallet of 200 covers the 110 due, so the payment and the invoice go through.
            XElement answer = PayCash("1,2", Code("13", 200));

            Assert.Equal("10001", (string)answer.Element("flagSuc"));
            string invoice = (string)answer.Element("invoiceIds");
            Assert.Equal("110", One("SELECT GET_AMOUNT FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = @p0", invoice).ToString());
            Assert.Equal("6|110", One("SELECT PAY_TYPE_ID || '|' || AMOUNT FROM OUT_CHARGE_PAY WHERE INVOICE_ID = @p0", invoice));
            // Paying consumes both pending charge rows.
            Assert.Equal(0L, One("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP"));
            var record = Rows("SELECT * FROM MOBILE_PAYMENT_RECORD")[0];
            Assert.Equal("1|2|110|9", record["TRADE_STATUS"] + "|" + record["PAY_TYPE"] + "|" + record["TRADE_AMOUNT"] + "|" + record["PAT_ID"]);
            Assert.NotEqual("", record["TRANSACTION_ID"].ToString());
            Assert.Equal(invoice, One("SELECT INVOICE_ID FROM NET_PAYMENT_VS_INVOICE WHERE MOB_PAYMENT_ID = @p0", record["MOB_PAYMENT_ID"]).ToString());
            // The stub, queried under the main merchant, reports the trade as settled.
            Assert.Equal("SUCCESS", (string)Query(record["TRADE_NO_HIS"].ToString())["TradeState"]);
        }

        [Fact]
        public void MobilePayCashPaysThroughTheOutpatientMerchantWhenTheHospitalHasOne()
        {
            string outpatientMerchant = merchant + "MZ";
            // Once the hospital has an outpatient merchant, the trade is expected there: the main
            // merchant reports NOTPAY for it while the outpatient merchant reports SUCCESS.
            Exec("UPDATE HOSPITALS SET MZ_MOBILE_PAYMENT_MERCHANTS = @p0", outpatientMerchant);

            // Prefix 28 with a balance of exactly 110 pays in full, and the payment is booked
            // under pay type 7.
            Assert.Equal("10001", (string)PayCash("1,2", Code("28", 110)).Element("flagSuc"));

            string tradeNo = One("SELECT TRADE_NO_HIS FROM MOBILE_PAYMENT_RECORD").ToString();
            Assert.Equal("NOTPAY", (string)Query(tradeNo)["TradeState"]);
            Assert.Equal("SUCCESS", (string)JObject.Parse(new Service().MobilePaymentQuery(new JObject { ["TradeNoHIS"] = tradeNo, ["HosIdVsAliWechat"] = outpatientMerchant }
                .ToString()))["TradeState"]);
            Assert.Equal("7|110", One("SELECT PAY_TYPE_ID || '|' || AMOUNT FROM OUT_CHARGE_PAY"));
        }

        [Fact]
        public void MobilePayCashLeavesTheChargesDueWhenTheCodeDoesNotPay()
        {
            // A balance of 100 is 10 short of 110, so the stub refuses; no invoice is opened, both
            // charges stay due and the record is left with status 4.
            XElement answer = PayCash("1,2", Code("13", 100));

            Assert.Equal("10004", (string)answer.Element("flagSuc"));
            Assert.Equal("未支付：付款码无效或余额不足", (string)answer.Element("errMsg"));
            Assert.Equal(0L, One("SELECT COUNT(*) FROM OUT_CHARGE_MAIN"));
            Assert.Equal(2L, One("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP"));
            Assert.Equal("4", One("SELECT TRADE_STATUS FROM MOBILE_PAYMENT_RECORD").ToString());
        }

        [Fact]
        public void MobilePayCashAnswersItsCheckedErrorsBeforeAnyPayment()
        {
            Assert.StartsWith("解析入参失败", (string)XElement.Parse(new Service().MobilePayCash("<root>")).Element("errMsg"));
            // userSysId 9 matches no USERS_SYS row.
            Assert.Equal("解析入参失败,失败原因:获取系统账户失败，userSysId有误", (string)PayCash("1,2", Code("13", null), "9").Element("errMsg"));
            // AUTO_ID 77 matches no pending charge.
            Assert.Equal("解析入参失败,失败原因:不存在要收费的项目", (string)PayCash("77", Code("13", null)).Element("errMsg"));
            // Asking to pay only item 1 while item 2 is also pending is refused with flag 10002.
            XElement changed = PayCash("1", Code("13", null));
            Assert.Equal("10002", (string)changed.Element("flagSuc"));
            Assert.Equal("收费前进行检测不可以进行收费，原因病人费用发生改变，请重新读取数据！", (string)changed.Element("errMsg"));
            // A code starting with 99 matches neither pay type.
            Assert.Equal("付款码错误", (string)PayCash("1,2", Code("99", null)).Element("errMsg"));
            // None of these refused calls leaves a payment record.
            Assert.Equal(0L, One("SELECT COUNT(*) FROM MOBILE_PAYMENT_RECORD"));
        }

        [Fact]
        public void MobilePayRecordsWhatThePlatformAnswers()
        {
            // A wallet of 50 covers 30, while a wallet of 10 does not; the test expects status 1
            // for the first record and 7 for the second.
            JObject paid = Pay(Code("13", 50), 30);
            JObject unpaid = Pay(Code("13", 10), 30);

            Assert.Equal(1, (int)paid["Status"]);
            Assert.Equal(0, (int)unpaid["Status"]);
            Assert.Equal("1|30|" + paid["TransactionId"], One("SELECT TRADE_STATUS || '|' || TRADE_AMOUNT || '|' || TRANSACTION_ID FROM MOBILE_PAYMENT_RECORD WHERE TRADE_NO_HIS = @p0",
                (string)paid["TradeNoHIS"]));
            Assert.Equal("7", One("SELECT TRADE_STATUS FROM MOBILE_PAYMENT_RECORD WHERE TRADE_NO_HIS = @p0", (string)unpaid["TradeNoHIS"]).ToString());
            // Both attempts are logged, the failed one included.
            Assert.Equal(2L, One("SELECT COUNT(*) FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'MobilePayService'"));
            // An empty code is refused with status 999.
            JObject noCode = Pay("", 30);
            Assert.Equal(999, (int)noCode["Status"]);
            Assert.Equal("付款码为空或金额不大于 0", (string)noCode["Msg"]);
        }

        [Fact]
        public void MobileRefundGivesBackNoMoreThanWasPaid()
        {
            string tradeNo = (string)Pay(Code("13", 50), 30)["TradeNoHIS"];

            // Refunding 10 of the 30 paid leaves 20 refundable.
            JObject refund = Refund(tradeNo, 10);

            Assert.Equal(1, (int)refund["Status"]);
            Assert.Equal("2|1|10|" + tradeNo, One("SELECT TRADE_TYPE || '|' || TRADE_STATUS || '|' || TRADE_AMOUNT || '|' || RELATION_TRADE_NO_HIS FROM MOBILE_PAYMENT_RECORD"
                + " WHERE TRADE_NO_HIS = @p0", (string)refund["RefundNo"]));
            Assert.Contains("\"refundState\":\"SUCCESS\"", One("SELECT OUT_VALUE FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'MobileRefund'").ToString());
            // 25 exceeds the 20 still refundable, so the call is refused and the message shows
            // 20.00.
            JObject tooMuch = Refund(tradeNo, 25);
            Assert.Equal(999, (int)tooMuch["Status"]);
            Assert.Equal("退款金额须大于 0 且不超过可退的 20.00", (string)tooMuch["Msg"]);
            Assert.Equal("交易X不存在或未付款", (string)Refund("X", 1)["Msg"]);
        }

        [Fact]
        public void MobilePaymentQueryAnswersThePlatformsStateOfTheTrade()
        {
            string tradeNo = (string)Pay(Code("13", 50), 30)["TradeNoHIS"];

            JObject found = Query(tradeNo);

            Assert.Equal(1, (int)found["Status"]);
            Assert.Equal("SUCCESS", (string)found["TradeState"]);
            // Even a partial refund of 5 turns the platform's state of the trade into REFUND.
            Refund(tradeNo, 5);
            Assert.Equal("REFUND", (string)Query(tradeNo)["TradeState"]);
            JObject unknown = Query("NOSUCHTRADE");
            Assert.Equal(0, (int)unknown["Status"]);
            Assert.Equal("交易不存在", (string)unknown["Msg"]);
        }

        [Fact]
        public void QueryMobileRefundAnswersTheRefundThePlatformHolds()
        {
            string tradeNo = (string)Pay(Code("13", 50), 30)["TradeNoHIS"];
            // A fractional amount is used so that the decimal makes the full round trip.
            string refundNo = (string)Refund(tradeNo, 12.5m)["RefundNo"];

            JObject found = JObject.Parse(new Service().QueryMobileRefund(new JObject { ["RefundNo"] = refundNo, ["HosIdVsAliWechat"] = merchant }.ToString()));

            Assert.Equal(1, (int)found["Status"]);
            Assert.Equal(12.5m, (decimal)found["RefundFee"]);
            Assert.Equal(0, (int)JObject.Parse(new Service().QueryMobileRefund(new JObject { ["RefundNo"] = "NONE", ["HosIdVsAliWechat"] = merchant }.ToString()))["Status"]);
        }

        [Fact]
        public void CancelMobilePaymentRevokesThePaidTrade()
        {
            string tradeNo = (string)Pay(Code("13", 50), 30)["TradeNoHIS"];

            string answer = new Service().CancelMobilePayment(new JObject { ["TradeNoHIS"] = tradeNo, ["HosIdVsAliWechat"] = merchant }.ToString());

            Assert.Equal("True", answer);
            Assert.Equal("6", One("SELECT TRADE_STATUS FROM MOBILE_PAYMENT_RECORD").ToString());
            Assert.Equal("REVOKED", (string)Query(tradeNo)["TradeState"]);
            // A revoked trade can no longer be refunded.
            Assert.Equal(999, (int)Refund(tradeNo, 1)["Status"]);
            // Without HosIdVsAliWechat the cancel answers False.
            Assert.Equal("False", new Service().CancelMobilePayment(new JObject { ["TradeNoHIS"] = tradeNo }.ToString()));
        }
    }
}
