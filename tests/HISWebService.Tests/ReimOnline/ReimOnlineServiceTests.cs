/*
 * Runs the online outpatient payment flow against a seeded database. Tmp inserts temporary
 * charges, which are grouped and turned into trades with pending invoices by CreateTradeOrder.
 * Paid marks a trade paid as the payment platform would, and the trade is then settled or
 * cancelled. Tests check the XML answers and the rows in TRADE_ORDER, OUT_CHARGE_MAIN,
 * OUT_CHARGE_CURE, OUT_CHARGE_PAY and the temporary charge table. SetConfig edits ConfigMZSK.xml
 * on disk to switch behaviours, and Dispose writes back the text read when the instance was built,
 * so each test's edits are undone.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.ReimOnline.ReimOnlineService;

namespace HISWebService.Tests.ReimOnline
{
    /// <summary>
    /// 收款员 1（科室 D1）；医生 DOC1（内科 D1）、DOC2（外科 D2）；门诊药房 P01 有阿莫西林（药品价格 1）10 盒；患者 9
    /// </summary>
    public class ReimOnlineServiceTests : TestDatabase, IDisposable
    {
        /// <summary>
        /// The service reads its switches from this file in the test output folder, so a SetConfig
        /// change affects the next service call.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigMZSK.xml");
        /// <summary>
        /// Static, so that the stub servers are started at most once across all instances of this
        /// test class.
        /// </summary>
        private static bool stubsStarted;
        /// <summary>
        /// Read per instance before the test body runs, and written back in Dispose, which xUnit
        /// calls after each test.
        /// </summary>
        private readonly string savedConfig = File.ReadAllText(ConfigPath);

        public ReimOnlineServiceTests()
        {
            // Seeds cashier '1' (user U1, dept D1), doctor DOC1 in D1 and doctor DOC2 in D2. The
            // USERS and DEPARTMENT names are what GetGroupChargeTmp reports for each group.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('1', 'U1', 'D1', 'H1'), ('DOC1', 'DOC1', 'D1', 'H1'), ('DOC2', 'DOC2', 'D2', 'H1')");
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('U1', '收款员'), ('DOC1', '王医生'), ('DOC2', '李医生')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, HOSPITAL_ID) VALUES ('D1', '内科', 'H1'), ('D2', '外科', 'H1'), ('P01', '门诊药房', 'H1')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, CHARGE_TYPE) VALUES (1, '血常规', 20, 201), (2, 'CT', 100, 201)");
            // Drug price 1 is 12.5 per box for spec 100. Pharmacy P01 holds 10 boxes of spec 100
            // in stock row 11, which the drug-sending test expects to drop to 8.
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, CHARGE_NAME, PACKAGE_UNIT_ID, PACKAGE_UNIT_NAME, PRICE) VALUES (1, 100, '阿莫西林胶囊', 1, '盒', 12.5)");
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (ID, DEPT_ID, HOSPITAL_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, BATCH_NO, QUANTITY) VALUES (11, 'P01', 'H1', 100, 1, 'B1', 10)");
            // Pay type 2 uses usage 2, pay type 5 usage 20 and pay type 6 usage 11; Paid is called
            // with these pairs.
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (2, '临时收款', 2), (5, '医保统筹', 20), (6, '微信', 11)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME) VALUES (9, 'C009', '张三'), (8, 'C008', '李四')");
        }

        public void Dispose()
        {
            File.WriteAllText(ConfigPath, savedConfig);
        }

        private static void SetConfig(string section, string key, string value)
        {
            // Adds the section when it is absent, sets or replaces the key's element, then saves,
            // so the next service call sees the value.
            XDocument doc = XDocument.Load(ConfigPath);
            XElement node = doc.Root.Element(section);
            if (node == null)
            {
                node = new XElement(section);
                doc.Root.Add(node);
            }
            node.SetElementValue(key, value);
            doc.Save(ConfigPath);
        }

        /// <summary>
        /// 患者的一条临时收费：计价类型 100 以内为药品（计价ID 为药品价格ID）
        /// </summary>
        private static void Tmp(int autoId, string doc, int chargeId, int chargeType, decimal quantity, decimal price, decimal preferential = 0,
            int invoiceId = -1, string exeDept = "D1", int patId = 9, int id1 = 0, string col1 = null)
        {
            // Parameter indices follow the argument list, not the column order: @p0 is autoId, @p1
            // doc, @p2 chargeId and so on to @p11 col1. BILL_DEPT_ID is the doctor's USERS_SYS
            // dept. AMOUNT is quantity × price and GET_AMOUNT subtracts the preferential amount,
            // so 1 × 100 with 10 off gives 100 and 90. invoiceId groups charges into trades and
            // defaults to -1.
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (AUTO_ID, PAT_ID, CARD_ID, DOC_SYS_ID, BILL_DEPT_ID, EXE_DEPT_ID, CHARGE_ID, CHARGE_TYPE, CHARGE_CLASS_ID, QUANTITY,"
                + " PRICE, AMOUNT, PREFERENTIAL_AMOUNT, GET_AMOUNT, DOSE_UNIT, INVOICE_ID, ID1, COL1, HOSPITAL_ID) VALUES (@p0, @p9, 90, @p1,"
                + " (SELECT DEPT_ID FROM USERS_SYS WHERE USER_SYS_ID = @p1), @p8, @p2, @p3, 1, @p4, @p5, @p4 * @p5, @p6, @p4 * @p5 - @p6, '次', @p7, @p10, @p11, 'H1')",
                autoId, doc, chargeId, chargeType, quantity, price, preferential, invoiceId, exeDept, patId, id1, col1);
        }

        private static XElement Root(string xml)
        {
            return XElement.Parse(xml);
        }

        private static string[] Create(string autoIds)
        {
            // Fails the test unless IsSuc is 1, then returns the comma-separated TradeIds, one per
            // group.
            XElement answer = Root(new Service().CreateTradeOrder(autoIds));
            Assert.Equal("1", (string)answer.Element("IsSuc"));
            return ((string)answer.Element("TradeIds")).Split(',');
        }

        /// <summary>
        /// 平台在订单上记下的一笔支付，订单置为已支付
        /// </summary>
        private static void Paid(string tradeId, int payTypeId, int sysUsageId, decimal amount, string businessNo = "")
        {
            Exec("INSERT INTO TRADE_PAY_RECORD (TRADE_ID, PAY_TYPE_ID, SYS_USAGE_ID, AMOUNT, BUSINESS_NO) VALUES (@p0, @p1, @p2, @p3, @p4)",
                tradeId, payTypeId, sysUsageId, amount, businessNo);
            // TradeSettleForExecDepts refuses a trade still at status 1, and CancelTradeOrder
            // leaves a trade at status 3 uncancelled.
            Exec("UPDATE TRADE_ORDER SET TRADE_STATUS = 3 WHERE TRADE_ID = @p0", tradeId);
        }

        private static object One(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        [Fact]
        public void CreateTradeOrderOpensAPendingInvoiceAndAnUnpaidTradeForEachInvoiceGroup()
        {
            // Charges 1 and 2 share invoice group 1 and charge 3 is in group 2, so two trades are
            // expected.
            Tmp(1, "DOC1", 1, 201, 1, 20, invoiceId: 1);
            Tmp(2, "DOC1", 2, 201, 1, 100, 10, invoiceId: 1);
            Tmp(3, "DOC2", 1, 201, 1, 20, invoiceId: 2);

            string[] trades = Create("1,2,3");

            Assert.Equal(2, trades.Length);
            var order = Rows("SELECT * FROM TRADE_ORDER WHERE TRADE_ID = @p0", trades[0])[0];
            // For the first trade, AMOUNT is 20 + 100 − 10 = 110 with PREFERENTIAL_AMOUNT 10. It
            // starts at TRADE_STATUS 1, belongs to patient 9, is operated by cashier '1' and
            // carries a 20-character TRADE_CODE.
            Assert.Equal(110m, Convert.ToDecimal(order["AMOUNT"]));
            Assert.Equal(10m, Convert.ToDecimal(order["PREFERENTIAL_AMOUNT"]));
            Assert.Equal(1L, order["TRADE_STATUS"]);
            Assert.Equal(9L, order["OUT_PAT_ID"]);
            Assert.Equal("1", order["OPERATOR_ID"]);
            Assert.True((bool)order["IS_NET"]);
            Assert.Equal(20, order["TRADE_CODE"].ToString().Length);
            // Each group gets an invoice at status 2 holding its net due, 110 and 20.
            Assert.Equal(new[] { "2|110", "2|20" }, Rows("SELECT INVOICE_STATUS || '|' || GET_AMOUNT FROM OUT_CHARGE_MAIN ORDER BY INVOICE_ID").Cast<System.Data.DataRow>()
                .Select(r => r[0].ToString()).ToArray());
            // The first trade gets one OUT_CHARGE_CURE row per charge. All three temporary charges
            // are marked invalid and linked to a trade, and the call is logged.
            Assert.Equal(2L, One("SELECT COUNT(*) FROM OUT_CHARGE_CURE WHERE TRADE_ID = @p0", trades[0]));
            Assert.Equal(3L, One("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP WHERE IS_INVALID = 1 AND TRADE_ID > 0"));
            Assert.Equal("CreateTradeOrder", One("SELECT METHOD_NAME FROM BANK_SERVICE_LOG"));
        }

        [Fact]
        public void CreateTradeOrderRefusesChargesNoLongerDueAndAnUnknownCashier()
        {
            Tmp(1, "DOC1", 1, 201, 1, 20);
            Create("1");

            // Charge 1 is already invalid after the first trade, so a second attempt names it as
            // deleted. The unknown id 77 finds no charges.
            XElement again = Root(new Service().CreateTradeOrder("1"));
            Assert.Equal("0", (string)again.Element("IsSuc"));
            Assert.Equal("收费项目1被删除，请重新获取收费项目！", (string)again.Element("ErrMsg"));
            Assert.Equal("没有获取到临时计价信息！", (string)Root(new Service().CreateTradeOrder("77")).Element("ErrMsg"));

            Tmp(2, "DOC1", 1, 201, 1, 20);
            // When the configured cashier matches no USERS_SYS row, the call is refused and the
            // single earlier trade is all that exists.
            SetConfig("ReimOnlineConfig", "CasherUserSysId", "NOBODY");
            Assert.Equal("ReimOnlineConfig->CasherUserSysId配置不正确", (string)Root(new Service().CreateTradeOrder("2")).Element("ErrMsg"));
            Assert.Equal(1L, One("SELECT COUNT(*) FROM TRADE_ORDER"));
        }

        [Fact]
        public void GetGroupChargeTmpSplitsTheChargesByDoctorWhenConfigured()
        {
            // Separate=1 makes the grouping split by doctor.
            SetConfig("MZDivInvCashSep", "Separate", "1");
            Tmp(1, "DOC1", 1, 201, 1, 20);
            Tmp(2, "DOC2", 1, 201, 1, 20, exeDept: "D2");
            // Charge type 1 is below 100, so charge id 1 refers to drug price 1 (12.5 per box),
            // executed by pharmacy P01: 2 × 12.5 = 25.
            Tmp(3, "DOC1", 1, 1, 2, 12.5m, exeDept: "P01");

            XElement answer = Root(new Service().GetGroupChargeTmp(9));

            Assert.Equal("1", (string)answer.Element("IsSuc"));
            XElement[] groups = answer.Elements("Group").ToArray();
            // DOC1's group totals 20 + 25 = 45 and DOC2's totals 20, listed in that order with the
            // doctor and billing dept names.
            Assert.Equal(new[] { "王医生|内科|45", "李医生|外科|20" }, groups.Select(g => (string)g.Element("DocName") + "|" + (string)g.Element("BillDeptName")
                + "|" + (string)g.Element("CashAmount")).ToArray());
            Assert.Equal(new[] { "1", "3" }, groups[0].Elements("ChargeTmp").Select(c => (string)c.Element("AutoId")).ToArray());
            XElement drug = groups[0].Elements("ChargeTmp").Last();
            // G29 drops trailing zeros, so a stored quantity such as 2.000 compares as 2.
            Assert.Equal("阿莫西林胶囊|门诊药房|2", (string)drug.Element("ChargeName") + "|" + (string)drug.Element("ExeDeptName") + "|" + decimal.Parse((string)drug.Element("Quantity")).ToString("G29"));
            // No invoiceId was given, yet after the split, creating from all three charges is
            // expected to yield one trade per group.
            Assert.Equal(2, Create("1,2,3").Length);
        }

        [Fact]
        public void GetGroupChargeTmpKeepsOneGroupUnlessSplitAndAnswersWhenNothingIsDue()
        {
            Tmp(1, "DOC1", 1, 201, 1, 20);
            Tmp(2, "DOC2", 2, 201, 1, 100);

            XElement answer = Root(new Service().GetGroupChargeTmp(9));

            Assert.Single(answer.Elements("Group"));
            // Without the split both doctors share one group of 20 + 100 = 120, and INVOICE_ID
            // stays -1 on both charges. Patient 8 has no charges and is refused.
            Assert.Equal("120", (string)answer.Element("Group").Element("CashAmount"));
            Assert.Equal(new long[] { -1, -1 }, Rows("SELECT INVOICE_ID FROM OUT_ORDER_CHARGE_TMP").Cast<System.Data.DataRow>().Select(r => (long)r[0]).ToArray());
            XElement none = Root(new Service().GetGroupChargeTmp(8));
            Assert.Equal("0", (string)none.Element("IsSuc"));
            Assert.Equal("没有获取到临时计价信息！", (string)none.Element("ErrMsg"));
        }

        [Fact]
        public void GetTradeOrderListsTheKnownTrades()
        {
            Tmp(1, "DOC1", 2, 201, 1, 100, 10);
            string trade = Create("1")[0];

            // The unknown 999 is skipped rather than failing the call.
            string answer = new Service().GetTradeOrder(trade + ",999");

            Assert.Contains("<TradeId>" + trade + "</TradeId>", answer);
            // The raw-text checks also fix the element order; Amount is 100 − 10 = 90.
            Assert.Contains("<TradeStatus>1</TradeStatus><OutPatId>9</OutPatId><ChargeClassId>1</ChargeClassId>", answer);
            Assert.Contains("<OperatorId>1</OperatorId><OperatorDeptId>D1</OperatorDeptId><Amount>90</Amount><PreferentialAmount>10</PreferentialAmount>", answer);
            Assert.DoesNotContain("<TradeId>999</TradeId>", answer);
            // The single Trade element also carries its id in a TradeId attribute.
            Assert.Equal(trade, (string)Assert.Single(Root(answer).Element("TradeList").Elements("Trade")).Attribute("TradeId"));
        }

        [Fact]
        public void CancelTradeOrderCancelsTheUnpaidTradesAndRestoresTheirCharges()
        {
            Tmp(1, "DOC1", 1, 201, 1, 20, invoiceId: 1);
            Tmp(2, "DOC2", 2, 201, 1, 100, invoiceId: 2);
            string[] trades = Create("1,2");
            // The second trade is paid before cancelling, so only the first is cancelled and named
            // in CancelTradeId.
            Paid(trades[1], 6, 11, 100);

            XElement answer = Root(new Service().CancelTradeOrder(string.Join(",", trades)));

            Assert.Equal("1", (string)answer.Element("IsSuc"));
            Assert.Equal(trades[0], (string)answer.Element("CancelTradeId"));
            // The cancelled trade gets status 2 and the paid one keeps 3. The cancelled trade's
            // invoice turns 3 while the other stays at 2.
            Assert.Equal(new[] { "2", "3" }, Rows("SELECT TRADE_STATUS FROM TRADE_ORDER ORDER BY TRADE_ID").Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray());
            Assert.Equal(new[] { "3", "2" }, Rows("SELECT INVOICE_STATUS FROM OUT_CHARGE_MAIN ORDER BY INVOICE_ID").Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToArray());
            // The cancelled trade's charge becomes valid again and unlinked (TRADE_ID -1), while
            // the paid trade's charge stays invalid. A second cancel finds nothing to cancel.
            Assert.Equal("0|-1", One("SELECT IS_INVALID || '|' || TRADE_ID FROM OUT_ORDER_CHARGE_TMP WHERE AUTO_ID = 1"));
            Assert.True((bool)One("SELECT IS_INVALID FROM OUT_ORDER_CHARGE_TMP WHERE AUTO_ID = 2"));
            Assert.Equal("没有可取消的订单", (string)Root(new Service().CancelTradeOrder(trades[0])).Element("ErrMsg"));
        }

        [Fact]
        public void TradeSettleSpreadsThePlatformsPaymentsOverTheInvoicesOfItsTrades()
        {
            Tmp(1, "DOC1", 2, 201, 1, 100, invoiceId: 1);
            // Invoice group 1 owes 100 + 20 − 10 = 110, covered by 60 insurance (business no.
            // YB001) plus 50 WeChat. Group 2 owes 20, paid by WeChat.
            Tmp(2, "DOC1", 1, 201, 1, 20, 10, invoiceId: 1);
            Tmp(3, "DOC2", 1, 201, 1, 20, invoiceId: 2);
            string[] trades = Create("1,2,3");
            Paid(trades[0], 5, 20, 60, "YB001");
            Paid(trades[0], 6, 11, 50);
            Paid(trades[1], 6, 11, 20);

            XElement answer = Root(new Service().TradeSettle(string.Join(",", trades)));

            Assert.Equal("1", (string)answer.Element("IsSuc"));
            string[] invoices = ((string)answer.Element("InvoiceIds")).Split(',');
            Assert.Equal(2, invoices.Length);
            // Each invoice receives its own trade's payments in PAY_ID order.
            Assert.Equal(new[] { "5|60", "6|50" }, Pays(invoices[0]));
            Assert.Equal(new[] { "6|20" }, Pays(invoices[1]));
            // Both invoices end at status 0 with network bill no. YB001. Both trades move to
            // status 4 with settle type 3 and exec-dept flag 0, and every temporary charge is
            // removed.
            Assert.Equal(new[] { "0|YB001", "0|YB001" }, Rows("SELECT INVOICE_STATUS || '|' || NETWORK_BILL_NO FROM OUT_CHARGE_MAIN ORDER BY INVOICE_ID").Cast<System.Data.DataRow>()
                .Select(r => r[0].ToString()).ToArray());
            Assert.Equal(2L, One("SELECT COUNT(*) FROM TRADE_ORDER WHERE TRADE_STATUS = 4 AND TRADE_SETTLE_TYPE = 3 AND IS_EXEC_DEPE_SETTLE = 0"));
            Assert.Equal(0L, One("SELECT COUNT(*) FROM OUT_ORDER_CHARGE_TMP"));
        }

        private static string[] Pays(string invoiceId)
        {
            return Rows("SELECT PAY_TYPE_ID || '|' || AMOUNT FROM OUT_CHARGE_PAY WHERE INVOICE_ID = @p0 ORDER BY PAY_ID", invoiceId).Cast<System.Data.DataRow>()
                .Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void TradeSettleRefusesATradeWhosePaymentsFallShortOrThatIsUnknown()
        {
            Tmp(1, "DOC1", 2, 201, 1, 100);
            string trade = Create("1")[0];
            // A payment of 99.8 against 100 due is already refused. The invoice stays pending at 2
            // and no OUT_CHARGE_PAY row is written.
            Paid(trade, 6, 11, 99.8m);

            XElement answer = Root(new Service().TradeSettle(trade));

            Assert.Equal("0", (string)answer.Element("IsSuc"));
            Assert.Equal("订单" + trade + "的支付金额与应收金额相差过大", (string)answer.Element("ErrMsg"));
            Assert.Equal("2", One("SELECT INVOICE_STATUS FROM OUT_CHARGE_MAIN").ToString());
            Assert.Equal(0L, One("SELECT COUNT(*) FROM OUT_CHARGE_PAY"));
            Assert.Equal("没有获取到订单信息", (string)Root(new Service().TradeSettle("999")).Element("ErrMsg"));
        }

        [Fact]
        public void TradeSettleReportsToThePhysicalExamAndSmartPharmacySystemsWhenConfigured()
        {
            // The flag keeps either stub from being started a second time by this class.
            if (!stubsStarted)
            {
                Stubs.SmartPharmacy.SmartPharmacyServer.Start();
                try
                {
                    Stubs.Physical.PhysicalServer.Start();
                }
                catch (System.Net.HttpListenerException)
                {
                    //别的用例已启动体检系统的替代程序
                }
                stubsStarted = true;
            }
            // Turns on the physical-exam cash option and the invoice-printing integration with its
            // logging.
            SetConfig("CashItemSel", "PhyscialCash", "1");
            SetConfig("SelriNexPrintInvoiceConfig", "IsOpen", "1");
            SetConfig("SelriNexPrintInvoiceConfig", "IsOpenLog", "1");
            // Patient 8's charge sets ID1 to 11 and COL1 to PC101, where the other tests leave 0
            // and null.
            Tmp(1, "DOC1", 1, 201, 1, 20, patId: 8, id1: 11, col1: "PC101");
            string trade = Create("1")[0];
            Paid(trade, 6, 11, 20);

            XElement answer = Root(new Service().TradeSettle(trade));

            string invoice = (string)answer.Element("InvoiceIds");
            Assert.Equal("1", (string)answer.Element("IsSuc"));
            // Settlement is expected to mark the cure row executed and log no physical-exam error.
            // It should write one success log entry whose text ends with the invoice id.
            Assert.True((bool)One("SELECT FLAG_EXEC FROM OUT_CHARGE_CURE"));
            Assert.Equal(0L, One("SELECT COUNT(*) FROM ERROR_LOG WHERE ERROR_MESSAGE LIKE '%体检%' OR METHOD_NAME = '10001'"));
            Assert.Equal("状态：成功  入参：" + invoice, One("SELECT ERROR_MESSAGE FROM ERROR_LOG WHERE ERROR_MESSAGE LIKE '状态%'"));
        }

        [Fact]
        public void TradeSettleForExecDeptsSettlesAPaidTradeExecutesItsChargesAndSendsItsDrugs()
        {
            Tmp(1, "DOC1", 1, 201, 1, 20);
            // A 20 charge plus 2 boxes of the drug at 12.5 make 45, paid in one WeChat payment
            // with business no. WX01.
            Tmp(2, "DOC1", 1, 1, 2, 12.5m, exeDept: "P01");
            string trade = Create("1,2")[0];
            Paid(trade, 6, 11, 45, "WX01");

            // Both flag arguments are "1" here; the cancel tests pass "0" and need only the
            // settlement.
            XElement answer = Root(new Service().TradeSettleForExecDepts(trade, "1", "1"));

            Assert.Equal("1", (string)answer.Element("IsSuc"));
            Assert.Equal("1", (string)answer.Element("IsSucSendDrug"));
            string invoice = (string)answer.Element("InvoiceIds");
            Assert.Equal(new[] { "6|45" }, Pays(invoice));
            // Both cure rows are executed and the trade is at status 4 with exec-dept flag 1. The
            // P01 dispensing row points at the new invoice, stock row 11 falls from 10 to 8, and
            // no out-request is left.
            Assert.Equal(2L, One("SELECT COUNT(*) FROM OUT_CHARGE_CURE WHERE FLAG_EXEC = 1"));
            Assert.Equal("4|1", One("SELECT TRADE_STATUS || '|' || IS_EXEC_DEPE_SETTLE FROM TRADE_ORDER"));
            Assert.Equal(invoice, One("SELECT INVOICE_ID FROM OUT_PHARMACY WHERE PHARMACY_ID = 'P01'").ToString());
            Assert.Equal(8m, Convert.ToDecimal(One("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = 11")));
            Assert.Equal(0L, One("SELECT COUNT(*) FROM PHARMACY_OUT_REQ"));
        }

        [Fact]
        public void TradeSettleForExecDeptsRefusesAnUnpaidOrUnknownTrade()
        {
            Tmp(1, "DOC1", 1, 201, 1, 20);
            string trade = Create("1")[0];

            // Without Paid the trade is still at status 1, so it is refused and left unchanged.
            // The unknown 999 is reported separately.
            XElement answer = Root(new Service().TradeSettleForExecDepts(trade, "0", "0"));

            Assert.Equal("0", (string)answer.Element("IsSuc"));
            Assert.Equal("订单状态异常，无法结算", (string)answer.Element("ErrMsg"));
            Assert.Equal("没有获取到订单信息", (string)Root(new Service().TradeSettleForExecDepts("999", "0", "0")).Element("ErrMsg"));
            Assert.Equal("1", One("SELECT TRADE_STATUS FROM TRADE_ORDER").ToString());
        }

        [Fact]
        public void CancelTradeOrderForExecDeptsCancelsAnUnsettledTradeOnlyOnce()
        {
            Tmp(1, "DOC1", 1, 201, 1, 20, invoiceId: 1);
            Tmp(2, "DOC2", 1, 201, 1, 20, invoiceId: 2);
            string[] trades = Create("1,2");
            // Both trades are paid, but only the second is settled.
            Paid(trades[0], 6, 11, 20);
            Paid(trades[1], 6, 11, 20);
            new Service().TradeSettleForExecDepts(trades[1], "0", "0");

            // Unlike CancelTradeOrder, this call accepts a paid but unsettled trade and makes its
            // charge valid again.
            XElement answer = Root(new Service().CancelTradeOrderForExecDepts(trades[0]));

            Assert.Equal("1", (string)answer.Element("IsSuc"));
            Assert.Equal(trades[0], (string)answer.Element("CancelTradeId"));
            Assert.False((bool)One("SELECT IS_INVALID FROM OUT_ORDER_CHARGE_TMP WHERE AUTO_ID = 1"));
            // A repeat cancel reports the trade as already cancelled, and the settled trade is
            // refused with its id in the message.
            Assert.Equal("订单已取消", (string)Root(new Service().CancelTradeOrderForExecDepts(trades[0])).Element("ErrMsg"));
            Assert.Equal("取消订单失败：订单" + trades[1] + "已结算，不能取消", (string)Root(new Service().CancelTradeOrderForExecDepts(trades[1])).Element("ErrMsg"));
        }

        [Fact]
        public void CancelTradeOrderForExecDeptsAnswersFailureWhenTheTradeIsSettled()
        {
            Tmp(1, "DOC1", 1, 201, 1, 20, invoiceId: 1);
            string trade = Create("1")[0];
            Paid(trade, 6, 11, 20);
            new Service().TradeSettleForExecDepts(trade, "0", "0");

            // A settled trade makes the call fail with IsSuc 0.
            XElement answer = Root(new Service().CancelTradeOrderForExecDepts(trade));

            Assert.Equal("0", (string)answer.Element("IsSuc"));
            Assert.Equal("取消订单失败：订单" + trade + "已结算，不能取消", (string)answer.Element("ErrMsg"));
        }
    }
}
