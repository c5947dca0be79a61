/*
 * Exercises the charge web service against seeded database rows and the XML config files on disk.
 * Each test builds a request string, calls one service method, and checks both the XML answer and
 * the rows left behind. The constructor seeds a user, a department, three priced items, a patient
 * and an account holding 100, then turns card payment on. Dispose restores the config files
 * snapshotted when the instance was built. Many tests chain calls: they first save or pay
 * temporary charges through AddOutChargeTemp, then refund, delete or query them.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZYHISModel;
using Service = HISWebService.Charge.Charge;

namespace HISWebService.Tests.Charge
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor's seeding and config write,
    /// and Dispose's restore, wrap each test separately.
    /// </summary>
    public class ChargeTests : TestDatabase, IDisposable
    {
        /// <summary>
        /// Config files the tests may rewrite. Each name maps to Config/&lt;name&gt;.xml under the
        /// application base directory through Path.
        /// </summary>
        private static readonly string[] configs = { "ConfigMZSK", "ConfigContent" };
        /// <summary>
        /// Static, so it outlives the per-test instances. The push stub server is started at most
        /// once per process, however many times the reminder test runs.
        /// </summary>
        private static bool pushStarted;
        /// <summary>
        /// Field initializers run before the constructor body, so this snapshot is taken before the
        /// constructor's SetConfig call changes ConfigContent. Null marks a file that did not
        /// exist, and Dispose deletes such a file rather than leaving a test-made one behind.
        /// </summary>
        private readonly string[] saved = configs.Select(c => File.Exists(Path(c)) ? File.ReadAllText(Path(c)) : null).ToArray();

        /// <summary>
        /// Prices are 20, 30 and 15 for charge IDs 1, 2 and 3, all executed by D1 in hospital H1.
        /// The request helpers below rely on these, on patient 9 and on account 9.
        /// </summary>
        public ChargeTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'D1', 'H1')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, DEPT_ADDRESS) VALUES ('D1', '体检中心', '二楼')");
            Exec("INSERT INTO INVOICE_ITEM (INVOICE_ITEM_ID, INVOICE_NAME) VALUES (4, '检查费')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, INPUT_CODE, PRICE, INVOICE_ITEM_ID, CHARGE_TYPE, EXE_DEPT_ID, HOSPITAL_ID)"
                + " VALUES (1, 'TJ01', '血常规', 'XCG', 20, 4, 201, 'D1', 'H1'), (2, 'TJ02', '肝功能', 'GGN', 30, 4, 201, 'D1', 'H1'), (3, 'TJ03', '心电图', 'XDT', 15, 4, 201, 'D1', 'H1')");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME) VALUES (1, '自费')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, PAT_ACCOUNT_ID) VALUES (9, 'C009', '张三', 9)");
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE) VALUES (9, 9, 100)");
            // Every test starts with card payment enabled. Tests that need it off switch it
            // explicitly.
            SetConfig("ConfigContent", "Content", "HISCardPayment", "1");
        }

        /// <summary>
        /// Puts each config file back to its pre-test content, or removes it if it did not exist
        /// before the test.
        /// </summary>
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
        /// This method is itself named Path, so the library call below must be written as
        /// System.IO.Path.Combine to reach the framework type.
        /// </summary>
        private static string Path(string config)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", config + ".xml");
        }

        /// <summary>
        /// 改写 Config/&lt;config&gt;.xml 的一个键，用例结束时还原
        /// </summary>
        private static void SetConfig(string config, string section, string key, string value)
        {
            // A missing file is started fresh with a bare Config root, so a test can set a key
            // even when no config exists yet.
            XDocument doc = File.Exists(Path(config)) ? XDocument.Load(Path(config)) : new XDocument(new XElement("Config"));
            // A newly created section has no parent. The check below uses that to decide whether
            // the section still has to be attached to the root.
            XElement node = doc.Root.Element(section) ?? new XElement(section);
            if (node.Parent == null)
            {
                doc.Root.Add(node);
            }
            // SetElementValue replaces the key's value if the element exists and adds it
            // otherwise, so repeated calls for the same key keep a single element.
            node.SetElementValue(key, value);
            doc.Save(Path(config));
        }

        /// <summary>
        /// 体检计费入参：每项 (计价ID, 数量, 单价, 组合项目)
        /// </summary>
        private static string TempXml(string startPay, params object[] charges)
        {
            XElement list = new XElement("charges");
            // Charges come in groups of four, and the i + 3 bound drops any trailing incomplete
            // group. For example, TempXml("0", 1, 2, 20, "101", 2, 1, 30, "102") yields two charge
            // elements: charge 1 twice at 20 in combination 101, and charge 2 once at 30 in
            // combination 102.
            for (int i = 0; i + 3 < charges.Length; i += 4)
            {
                // preferAmount 0 with isUseHisPrefer 1 lets the service apply its own preferential
                // rules. Tests that pass the caller's discount overwrite both values on the parsed
                // XML afterwards.
                list.Add(new XElement("charge", new XElement("chargeId", charges[i]), new XElement("docSysId", "U1"), new XElement("billDeptId", "D1"),
                    new XElement("exeDeptId", "D1"), new XElement("Quantity", charges[i + 1]), new XElement("preferAmount", "0"), new XElement("isUseHisPrefer", "1"),
                    new XElement("payPrice", charges[i + 2]), new XElement("chargeType", "201"), new XElement("col1", charges[i + 3])));
            }
            // patTypeId 2 matches the PAT_TYPE_ID of the preferential rules the tests insert. As
            // the tests use it, startPay "1" also pays from the card, while "0" only saves the
            // temporary charges.
            return new XElement("root", new XElement("outPatId", "9"), new XElement("id1", "11"), new XElement("chargeClassId", "1"), new XElement("patTypeId", "2"),
                new XElement("hosCode", "H1"), new XElement("operatorId", "U1"), new XElement("operatorDeptId", "D1"), new XElement("startPay", startPay), list).ToString();
        }

        private static XElement Answer(string xml)
        {
            // XElement.Parse throws on malformed XML, so every answer read through here is also
            // checked for well-formedness.
            return XElement.Parse(xml);
        }

        /// <summary>
        /// Account 9 starts at 100. Payment tests compare against this to show whether money left
        /// the account.
        /// </summary>
        private static decimal Balance()
        {
            return Convert.ToDecimal(Rows("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 9")[0][0]);
        }

        /// <summary>
        /// 收费后的发票明细ID（按计价ID）
        /// </summary>
        private static long DetailOf(int chargeId)
        {
            // Reads the first matching row only, so it is meant for a price with a single detail.
            // PaidThenPartlyRefunded calls it before it inserts further rows for the same charge
            // IDs.
            return (long)Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE CHARGE_ID = @p0", chargeId)[0][0];
        }

        [Fact]
        public void GetChargePriceByContentFindsValidPricesWithTheirNamesAndChildren()
        {
            // The inactive price shares input code XCG with price 1. The isAll flag must therefore
            // decide whether it appears in the results.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, INPUT_CODE, PRICE, HOSPITAL_ID, FLAG_INVALID) VALUES (5, '血常规（停用）', 'XCG', 18, 'H1', 1)");
            Exec("INSERT INTO CHARGE_PRICE_CHILD (CHARGE_PRICE_ID, CHILD_PRICE_ID, CHILD_AMOUNT) VALUES (1, 3, 2)");

            // The lowercase input code still finds the uppercase XCG entry. With isAll 0, only the
            // valid price is expected.
            XElement answer = Answer(new Service().GetChargePriceByContent("<root><inputCode>xcg</inputCode><hospitalId>H1</hospitalId><isAll>0</isAll></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            XElement price = Assert.Single(answer.Element("ChargePrice").Elements("ChargePriceInfo"));
            Assert.Equal("血常规", (string)price.Element("ChargeName"));
            Assert.Equal("检查费", (string)price.Element("InvoiceItemName"));
            Assert.Equal("体检中心", (string)price.Element("ExeDeptName"));
            // The child row added above makes item 3 (ECG) a component of price 1, with amount 2.
            // The answer resolves the child's name from CHARGE_PRICE.
            XElement child = price.Element("ChargePriceChildInfo");
            Assert.Equal("3", (string)child.Element("ChildPriceId"));
            Assert.Equal("心电图", (string)child.Element("ChildChargeName"));
            Assert.Equal("2", (string)child.Element("ChildAmount"));

            // With isAll 1, the inactive price 5 is listed too, giving two entries.
            Assert.Equal(2, Answer(new Service().GetChargePriceByContent("<root><inputCode>XCG</inputCode><hospitalId>H1</hospitalId><isAll>1</isAll></root>"))
                .Element("ChargePrice").Elements("ChargePriceInfo").Count());
            // No price belongs to hospital H2, so the answer carries an error message instead of a
            // list.
            Assert.Equal("无计价数据", (string)Answer(new Service().GetChargePriceByContent("<root><inputCode>XCG</inputCode><hospitalId>H2</hospitalId></root>")).Element("ErrMsg"));
        }

        [Fact]
        public void GetChargePriceByContentAnswersWellFormedForNamesWithAnAmpersand()
        {
            // An ampersand and angle brackets in stored names would break an answer assembled
            // without escaping. Answer would then fail to parse before any assertion runs.
            Exec("UPDATE CHARGE_PRICE SET CHARGE_NAME = '血常规&CRP' WHERE CHARGE_ID = 1");
            Exec("UPDATE DEPARTMENT SET DEPT_NAME = '体检<一>' WHERE DEPT_ID = 'D1'");

            XElement price = Answer(new Service().GetChargePriceByContent("<root><inputCode>XCG</inputCode><hospitalId>H1</hospitalId><isAll>0</isAll></root>"))
                .Element("ChargePrice").Element("ChargePriceInfo");

            Assert.Equal("血常规&CRP", (string)price.Element("ChargeName"));
            Assert.Equal("体检<一>", (string)price.Element("ExeDeptName"));
        }

        [Fact]
        public void AddOutChargeTempWithoutPayingSavesTheChargesWithThePatientTypesPreference()
        {
            // The first rule (CHARGE_ID -1) gives 10 percent for patient type 2 on any charge. The
            // second gives 50 percent on charge 2 alone.
            Exec("INSERT INTO PREFERENTIAL_RULE (PREFER_TYPE, PAT_TYPE_ID, CHARGE_ID, PREFER_RATIO) VALUES (1, 2, -1, 10), (1, 2, 2, 50)");

            XElement answer = Answer(new Service().AddOutChargeTemp(TempXml("0", 1, 2, 20, "101", 2, 1, 30, "102")));

            Assert.Equal("1", (string)answer.Element("saveChargeTmpStatus"));
            var rows = Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP ORDER BY AUTO_ID");
            Assert.Equal(2, rows.Count);
            // Charge 1: 2 × 20 = 40, minus 10 percent (4), leaves 36. Charge 2 gets the specific
            // 50 percent rule instead of the general 10, so 30 becomes 15 rather than 27.
            Assert.Equal(40m, Convert.ToDecimal(rows[0]["AMOUNT"]));
            Assert.Equal(4m, Convert.ToDecimal(rows[0]["PREFERENTIAL_AMOUNT"]));
            Assert.Equal(36m, Convert.ToDecimal(rows[0]["GET_AMOUNT"]));
            Assert.Equal(15m, Convert.ToDecimal(rows[1]["GET_AMOUNT"]));
            Assert.Equal(11L, rows[1]["ID1"]);
            Assert.Equal("102", rows[1]["COL1"]);
            // Each saved temporary charge gets its own order ID.
            Assert.NotEqual(rows[0]["ORDER_ID"], rows[1]["ORDER_ID"]);
            // With startPay 0 nothing is paid, so no invoice header exists.
            Assert.Equal(0, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);
        }

        [Fact]
        public void AddOutChargeTempKeepsTheCallersPriceWhenHisPreferenceIsOff()
        {
            Exec("INSERT INTO PREFERENTIAL_RULE (PREFER_TYPE, PAT_TYPE_ID, CHARGE_ID, PREFER_RATIO) VALUES (1, 2, -1, 10)");
            // The caller sends 16 against a stored price of 20 and states its own discount of 4
            // with HIS preference off. The general 10 percent rule must then be ignored.
            XElement xml = XElement.Parse(TempXml("0", 1, 1, 16, "101"));
            xml.Element("charges").Element("charge").SetElementValue("preferAmount", "4");
            xml.Element("charges").Element("charge").SetElementValue("isUseHisPrefer", "0");

            Assert.Equal("1", (string)Answer(new Service().AddOutChargeTemp(xml.ToString())).Element("saveChargeTmpStatus"));

            var row = Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP")[0];
            // The amount still comes from the stored price, 20. The caller's 4 is taken as the
            // discount, leaving 16.
            Assert.Equal(20m, Convert.ToDecimal(row["AMOUNT"]));
            Assert.Equal(4m, Convert.ToDecimal(row["PREFERENTIAL_AMOUNT"]));
            Assert.Equal(16m, Convert.ToDecimal(row["GET_AMOUNT"]));
        }

        [Fact]
        public void AddOutChargeTempCountsTheCallersPreferenceOncePerUnit()
        {
            // Quantity 2 with a caller discount of 4 tests whether that discount counts per unit
            // or per line.
            XElement xml = XElement.Parse(TempXml("0", 1, 2, 16, "101"));
            xml.Element("charges").Element("charge").SetElementValue("preferAmount", "4");
            xml.Element("charges").Element("charge").SetElementValue("isUseHisPrefer", "0");

            Assert.Equal("1", (string)Answer(new Service().AddOutChargeTemp(xml.ToString())).Element("saveChargeTmpStatus"));

            var row = Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP")[0];
            Assert.Equal(20m, Convert.ToDecimal(row["PRICE"]));
            Assert.Equal(40m, Convert.ToDecimal(row["AMOUNT"]));
            // Price 20 × 2 = 40, and the discount of 4 per unit × 2 = 8, so 40 − 8 leaves 32.
            Assert.Equal(8m, Convert.ToDecimal(row["PREFERENTIAL_AMOUNT"]));
            Assert.Equal(32m, Convert.ToDecimal(row["GET_AMOUNT"]));
        }

        [Fact]
        public void AddOutChargeTempPaysFromTheCardAndTheInvoiceBalanceAndRecordsAddUp()
        {
            // Three lines: 2 × 20 + 1 × 30 + 1 × 15 = 85, all paid from the card account holding
            // 100.
            XElement answer = Answer(new Service().AddOutChargeTemp(TempXml("1", 1, 2, 20, "101", 2, 1, 30, "102", 3, 1, 15, "101")));

            Assert.Equal("1", (string)answer.Element("resultStatus"));
            var main = Rows("SELECT * FROM OUT_CHARGE_MAIN")[0];
            Assert.Equal(85m, Convert.ToDecimal(main["GET_AMOUNT"]));
            Assert.Equal("U1", main["OPERATOR_ID"]);
            // The details under the new invoice must add up to the header's 85.
            Assert.Equal(85m, Convert.ToDecimal(Rows("SELECT SUM(GET_AMOUNT) FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0", main["INVOICE_ID"])[0][0]));
            // After payment, every detail is marked executed and the temporary rows are gone.
            Assert.Equal(3, Rows("SELECT * FROM OUT_CHARGE_CURE WHERE FLAG_EXEC = 1").Count);
            Assert.Equal(0, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            var pay = Rows("SELECT * FROM OUT_CHARGE_PAY")[0];
            Assert.Equal(2L, pay["PAY_TYPE_ID"]);
            Assert.Equal(85m, Convert.ToDecimal(pay["AMOUNT"]));
            // 100 − 85 = 15. The account record logs −85 with the resulting balance and points at
            // the same invoice.
            Assert.Equal(15m, Balance());
            var record = Rows("SELECT * FROM PAT_ACCOUNT_RECORDS")[0];
            Assert.Equal(-85m, Convert.ToDecimal(record["AMOUNT"]));
            Assert.Equal(15m, Convert.ToDecimal(record["BALANCE"]));
            Assert.Equal(main["INVOICE_ID"], record["INVOICE_ID"]);
            // The answer groups paid detail IDs by combination. Charges 1 and 3 both used 101, so
            // their details are joined with a comma, while 102 holds charge 2 alone.
            var combs = answer.Element("combs").Elements("comb").ToDictionary(c => (string)c.Element("personCombId"), c => (string)c.Element("payPrimary"));
            Assert.Equal(DetailOf(1) + "," + DetailOf(3), combs["101"]);
            Assert.Equal(DetailOf(2).ToString(), combs["102"]);
        }

        [Fact]
        public void AddOutChargeTempKeepsTheChargesUnpaidWhenTheBalanceIsShort()
        {
            // 3 × 20 + 2 × 30 = 120 exceeds the balance of 100.
            XElement answer = Answer(new Service().AddOutChargeTemp(TempXml("1", 1, 3, 20, "101", 2, 2, 30, "101")));

            Assert.Equal("2", (string)answer.Element("resultStatus"));
            Assert.Equal("支付时错误：余额不足!", (string)answer.Element("errorInfo"));
            // A failed payment still keeps both temporary charges saved, writes no invoice and
            // leaves the balance at 100.
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            Assert.Equal(0, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);
            Assert.Equal(100m, Balance());
        }

        [Fact]
        public void AddOutChargeTempWithAnUnknownPriceSavesNothing()
        {
            // Charge 77 has no price row. The whole request must fail, including the valid charge
            // 1 before it.
            XElement answer = Answer(new Service().AddOutChargeTemp(TempXml("1", 1, 1, 20, "101", 77, 1, 30, "101")));
            ZYUtilTools.Transfer.RollbackAbandoned(); //宿主在每次调用结束时回滚丢下的事务

            Assert.Equal("0", (string)answer.Element("resultStatus"));
            Assert.Equal("未获取到对应计价项目，传入数据不正确", (string)answer.Element("errorInfo"));
            // Neither charge was kept as a temporary row, and nothing was paid.
            Assert.Equal(0, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            Assert.Equal(100m, Balance());
        }

        [Fact]
        public void AddOutChargeTempRemindsAPlatformPatientOfTheUnpaidCharges()
        {
            // The stub push server is started once per process, guarded by the static flag.
            if (!pushStarted)
            {
                Stubs.CybeNix.CybeNixServer.Start();
                pushStarted = true;
            }
            // Reminders go out only with IsSendChargeInfo on and the patient flagged as a platform
            // patient.
            SetConfig("ConfigMZSK", "CybeNixChargeInfo", "IsSendChargeInfo", "1");
            Exec("UPDATE OUT_PAT SET IS_CYBE_NIX = 1 WHERE OUT_PAT_ID = 9");

            Assert.Equal("1", (string)Answer(new Service().AddOutChargeTemp(TempXml("0", 1, 1, 20, "101", 2, 1, 30, "101"))).Element("saveChargeTmpStatus"));

            // The stub returns messages recorded for the given patient filter as JSON. The last
            // entry is the one produced by this call.
            var sent = Newtonsoft.Json.Linq.JObject.Parse(Stubs.CybeNix.CybeNixServer.Messages("{\"outPatId\":\"9\"}"))["data"].Last;
            Assert.Equal("39", (string)sent["type"]);
            // The reminder lists the unpaid item names in request order. The id block carries the
            // patient code and the department's address.
            Assert.Equal("您有待缴费项目:血常规,肝功能", (string)sent["data"]["content"]);
            Assert.Equal("C009", (string)sent["id"]["outpatcode"]);
            Assert.Equal("二楼", (string)sent["id"]["departmentlocation"]);
        }

        [Fact]
        public void AchieveCardPayFunctionRefusesWhatTheCardMayNotPay()
        {
            // The temporary charge saved next gets AUTO_ID 1, which the hand-built list points at.
            Service service = new Service();
            new Service().AddOutChargeTemp(TempXml("0", 1, 1, 20, "101"));
            var tmps = new[] { new OutOrderChargeTmp { AutoId = 1, PatId = 9 } };

            // Charge class 5 is not seeded, so the first call fails on the unknown class.
            Assert.Equal("支付时错误：无此费别！", service.AchieveCardPayFunction(9, 20, tmps, 5));
            // Class 6 links to networking patient class 3, flagged IS_OUT 1. With NetPatCardPay
            // off, such a patient must pay at the cashier.
            Exec("INSERT INTO NETWORKING_PAT_CLASS (NETWORKING_PAT_CLASS_ID, IS_OUT) VALUES (3, 1)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, NETWORKING_PAT_CLASS_ID) VALUES (6, 3)");
            SetConfig("ConfigContent", "Content", "NetPatCardPay", "0");
            Assert.Equal("支付时错误：此患者为联网报销病人，请到收款处进行收费！", service.AchieveCardPayFunction(9, 20, tmps, 6));
            // Turning HISCardPayment off refuses a card payment even for a valid class. It is then
            // switched back on so the empty-list case can be checked.
            SetConfig("ConfigContent", "Content", "HISCardPayment", "0");
            Assert.Equal("支付时错误：未开启卡支付功能！", service.AchieveCardPayFunction(9, 20, tmps, 1));
            SetConfig("ConfigContent", "Content", "HISCardPayment", "1");
            Assert.Equal("支付时错误：计费费用明细为空!", service.AchieveCardPayFunction(9, 20, new OutOrderChargeTmp[0], 1));

            // None of the refused calls changed the stored temporary charge or the balance.
            Assert.Equal(1, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            Assert.Equal(100m, Balance());
        }

        [Fact]
        public void AchieveCardPayFunctionChargesTheStoredTemporaryChargesOnly()
        {
            new Service().AddOutChargeTemp(TempXml("0", 1, 1, 20, "101"));
            // The caller claims an amount of 1 for a temporary charge stored at 20.
            var claimed = new OutOrderChargeTmp { AutoId = 1, PatId = 9, GetAmount = 1 };

            // A successful call answers with a string starting with an underscore. The balance
            // falls by the stored 20, not the claimed 1.
            Assert.StartsWith("_", new Service().AchieveCardPayFunction(9, 1, new[] { claimed }, 1));
            Assert.Equal(80m, Balance());
            // The same temporary charge cannot be paid twice. The second attempt changes neither
            // the balance nor the invoice count.
            Assert.Equal("支付时错误：临时收费1不存在或已收费", new Service().AchieveCardPayFunction(9, 1, new[] { claimed }, 1));
            Assert.Equal(80m, Balance());
            Assert.Equal(1, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);
        }

        [Fact]
        public void DeleteOutChargeTempVoidsThePatientsChargesOfTheType()
        {
            new Service().AddOutChargeTemp(TempXml("0", 1, 1, 20, "101", 2, 1, 30, "101"));
            // Moving the second charge to ID1 3 takes it out of the type that the delete request
            // names (id1 11).
            Exec("UPDATE OUT_ORDER_CHARGE_TMP SET ID1 = 3 WHERE AUTO_ID = 2");
            string xml = "<root><outPatId>9</outPatId><hosCode>H1</hosCode><id1>11</id1></root>";

            // Only AUTO_ID 1 shared ID1 11, so it alone is voided. A repeat call finds nothing
            // left and answers 0.
            Assert.Equal("1", (string)Answer(new Service().DeleteOutChargeTemp(xml)).Element("resultStatus"));
            Assert.Equal(2L, Rows("SELECT AUTO_ID FROM OUT_ORDER_CHARGE_TMP")[0][0]);
            Assert.Equal("0", (string)Answer(new Service().DeleteOutChargeTemp(xml)).Element("resultStatus"));
        }

        [Fact]
        public void DeleteOutChargeTempByAutoIdVoidsTheNamedCharges()
        {
            new Service().AddOutChargeTemp(TempXml("0", 1, 1, 20, "101", 2, 1, 30, "101", 3, 1, 15, "101"));

            // autoId takes a comma-separated list, so 1 and 3 are voided and 2 remains.
            Assert.Equal("1", (string)Answer(new Service().DeleteOutChargeTemp_ByAutoId("<root><outPatId>9</outPatId><hosCode>H1</hosCode><autoId>1,3</autoId></root>")).Element("resultStatus"));
            Assert.Equal(2L, Rows("SELECT AUTO_ID FROM OUT_ORDER_CHARGE_TMP")[0][0]);
            // Patient 8 does not own charge 2, so nothing is voided.
            Assert.Equal("0", (string)Answer(new Service().DeleteOutChargeTemp_ByAutoId("<root><outPatId>8</outPatId><hosCode>H1</hosCode><autoId>2</autoId></root>")).Element("resultStatus"));
        }

        /// <summary>
        /// 付清三项（1、2 组合 101，3 组合 102），再假定已退了第 2 项：原发票退掉，余额发票重开 1、3，另有 2 的负明细
        /// </summary>
        private static long[] PaidThenPartlyRefunded()
        {
            // The invoice is paid in full by card: charges 1 and 2 at 20 and 30 under 101, charge
            // 3 at 15 under 102.
            new Service().AddOutChargeTemp(TempXml("1", 1, 1, 20, "101", 2, 1, 30, "101", 3, 1, 15, "102"));
            long[] old = { DetailOf(1), DetailOf(2), DetailOf(3) };
            Exec("UPDATE OUT_CHARGE_MAIN SET INVOICE_STATUS = 1");
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, OUT_PAT_ID) VALUES (50, 9), (51, 9)");
            // Parameters are used out of order. Detail 501 reissues old[2] (charge 3), while 510
            // is the negative detail for old[1] (charge 2).
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, OLD_INVOICE_DETAIL_ID, CHARGE_ID, QUANTITY) VALUES"
                + " (500, 50, @p0, 1, 1), (501, 50, @p2, 3, 1), (510, 51, @p1, 2, -1)", old[0], old[1], old[2]);
            return old;
        }

        [Fact]
        public void GetNewInvoiceStatusMapsRefundedDetailsToTheReissuedAndRefundDetails()
        {
            long[] old = PaidThenPartlyRefunded();

            // Passing one detail ID is enough. The answer covers every detail of that original
            // invoice.
            XElement answer = Answer(new Service().GetNewInvoiceStatus("<root><invoiceDetailIdList>" + old[0] + "</invoiceDetailIdList></root>"));

            Assert.Equal("0", (string)answer.Element("resultStatus"));
            // Each pair is old_new, ending with a bar. Charge 2 was refunded rather than reissued,
            // so it maps to 0.
            Assert.Equal(old[0] + "_500|" + old[1] + "_0|" + old[2] + "_501|", (string)answer.Element("oldInvoiceDetailIdVsNewInvoiceDetailId"));
            Assert.Equal("510_0|", (string)answer.Element("refundInvoiceDetailId"));
        }

        [Fact]
        public void GetNewInvoiceStatusFollowsTheConsolidationLogWhenInvoicesAreConsolidated()
        {
            long[] old = PaidThenPartlyRefunded();
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, OUT_PAT_ID) VALUES (60, 9)");
            // Invoice 60 holds 600 (charge 1, with no prior detail) and 610, which refunds 600.
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, OLD_INVOICE_DETAIL_ID, CHARGE_ID, QUANTITY) VALUES (600, 60, -1, 1, 1), (610, 60, 600, 1, -1)");
            Exec("INSERT INTO INVOICE_ID_LOG (INVOICE_DETAIL_ID, INVOICE_DETAIL_ID_NEW) VALUES (@p0, 600)", old[0]);
            // With consolidation on, the lookup follows INVOICE_ID_LOG: old[0] reaches 600. The
            // reissue link 501 for old[2] is no longer reported, and 610 becomes the refund
            // detail.
            SetConfig("ConfigMZSK", "CardPayInvoiceDiv", "IsConsolidatedInvoice", "1");

            XElement answer = Answer(new Service().GetNewInvoiceStatus("<root><invoiceDetailIdList>" + old[0] + "</invoiceDetailIdList></root>"));

            Assert.Equal(old[0] + "_600|" + old[1] + "_0|" + old[2] + "_0|", (string)answer.Element("oldInvoiceDetailIdVsNewInvoiceDetailId"));
            Assert.Equal("610_0|", (string)answer.Element("refundInvoiceDetailId"));
        }

        [Fact]
        public void GetNewInvoiceStatusAnswersAnErrorForUnknownOrMissingDetails()
        {
            // Three failures: an ID matching no detail, an empty list, and a request missing the
            // list element.
            Assert.Equal("未获取到相关发票信息", (string)Answer(new Service().GetNewInvoiceStatus("<root><invoiceDetailIdList>404</invoiceDetailIdList></root>")).Element("errorInfo"));
            Assert.Equal("所检测的费用明细id为空！", (string)Answer(new Service().GetNewInvoiceStatus("<root><invoiceDetailIdList></invoiceDetailIdList></root>")).Element("errorInfo"));
            Assert.Equal("输入参数有误！", (string)Answer(new Service().GetNewInvoiceStatus("<root/>")).Element("errorInfo"));
        }

        private static string RefundXml(string details)
        {
            // details is a comma-separated list of detailId_quantity pairs.
            return "<root><outPatId>9</outPatId><InvoiceDetailLArry>" + details + "</InvoiceDetailLArry><operatorDeptId>D1</operatorDeptId><operatorId>U1</operatorId></root>";
        }

        [Fact]
        public void RefundRequestForChargeRecordsTheRequestsWithinThePaidQuantity()
        {
            // Charge 1 is paid three times under 101, and charge 2 once under 102.
            new Service().AddOutChargeTemp(TempXml("1", 1, 3, 20, "101", 2, 1, 30, "102"));
            long blood = DetailOf(1), liver = DetailOf(2);

            XElement answer = Answer(new Service().RefundRequestForCharge(RefundXml(blood + "_2," + liver + "_1")));

            // For this method, resultStatus 0 means success. The answer lists the combinations
            // touched, in request order.
            Assert.Equal("0", (string)answer.Element("resultStatus"));
            Assert.Equal(new[] { "101", "102" }, answer.Element("combs").Elements("comb").Select(c => (string)c.Element("personCombId")).ToArray());
            var req = Rows("SELECT * FROM OUT_REFUND_REQ WHERE INVOICE_DETAIL_ID = @p0", blood)[0];
            Assert.Equal(2m, Convert.ToDecimal(req["REFUND_QUANTITY"]));
            Assert.Equal(1L, req["REQ_STATUS"]);
            Assert.Equal("U1", req["OPERATOR_ID"]);

            // Two of the three units are already requested, so another 2 exceeds the remaining 1.
            // The whole call is refused, and only the first call's two rows exist.
            answer = Answer(new Service().RefundRequestForCharge(RefundXml(blood + "_2")));
            Assert.Equal("1", (string)answer.Element("resultStatus"));
            Assert.Equal("费用明细" + blood + "申请退费数量超出可退数量", (string)answer.Element("errorInfo"));
            Assert.Equal(2, Rows("SELECT * FROM OUT_REFUND_REQ").Count);
        }

        [Fact]
        public void RefundRequestForChargeRefusesOtherPatientsAndRefundedInvoices()
        {
            new Service().AddOutChargeTemp(TempXml("1", 1, 1, 20, "101"));
            long blood = DetailOf(1);

            // The replace changes only the patient element, since the detail list text never
            // equals 9.
            Assert.Equal("费用明细" + blood + "不是该患者的费用",
                (string)Answer(new Service().RefundRequestForCharge(RefundXml(blood + "_1").Replace(">9<", ">8<"))).Element("errorInfo"));
            // Once the invoice is marked refunded, its details can no longer be requested.
            Exec("UPDATE OUT_CHARGE_MAIN SET INVOICE_STATUS = 1");
            Assert.Equal("费用明细" + blood + "所在发票已退费", (string)Answer(new Service().RefundRequestForCharge(RefundXml(blood + "_1"))).Element("errorInfo"));
            Assert.Equal("所申请的费用明细id为空！", (string)Answer(new Service().RefundRequestForCharge(RefundXml(""))).Element("errorInfo"));
            Assert.Equal(0, Rows("SELECT * FROM OUT_REFUND_REQ").Count);
        }

        [Fact]
        public void RefundRequestForChargeTakesTheWholeQuantityOfAHealthExamItemWhenSuperItemsAreOn()
        {
            new Service().AddOutChargeTemp(TempXml("1", 1, 3, 20, "101"));
            // With IsTjSuperTmp on, a request for 1 unit of a health-exam item is widened to the
            // whole paid quantity of 3.
            SetConfig("ConfigMZSK", "CashItemSel", "IsTjSuperTmp", "1");

            Assert.Equal("0", (string)Answer(new Service().RefundRequestForCharge(RefundXml(DetailOf(1) + "_1"))).Element("resultStatus"));
            Assert.Equal(3m, Convert.ToDecimal(Rows("SELECT REFUND_QUANTITY FROM OUT_REFUND_REQ")[0][0]));
        }

        [Fact]
        public void CancelRefundRequestCancelsThePatientsPendingRequests()
        {
            new Service().AddOutChargeTemp(TempXml("1", 1, 3, 20, "101"));
            long blood = DetailOf(1);
            new Service().RefundRequestForCharge(RefundXml(blood + "_2"));

            XElement answer = Answer(new Service().CancelRefundRequest(RefundXml(blood + "_2")));

            Assert.Equal("1", (string)answer.Element("resultStatus"));
            var req = Rows("SELECT * FROM OUT_REFUND_REQ")[0];
            // A cancelled request keeps its row with status 0 and the cancelling operator.
            Assert.Equal(0L, req["REQ_STATUS"]);
            Assert.Equal("U1", req["CANCEL_OPERATOR_ID"]);
            // Cancelled requests no longer count against the paid quantity, so all 3 units can now
            // be requested.
            Assert.Equal("0", (string)Answer(new Service().RefundRequestForCharge(RefundXml(blood + "_3"))).Element("resultStatus"));
        }

        [Fact]
        public void AbnormalChangeListsTheValidDetailsOfTheCombination()
        {
            new Service().AddOutChargeTemp(TempXml("1", 1, 1, 20, "101", 2, 1, 30, "102", 3, 1, 15, "101"));

            // An empty id1 with COL1 101 selects the patient's valid details in that combination:
            // charges 1 and 3, in that order.
            XElement answer = Answer(new Service().AbnormalChange("<root><outPatId>9</outPatId><id1></id1><COL1>101</COL1><hosCode>H1</hosCode></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            Assert.Equal(new[] { DetailOf(1).ToString(), DetailOf(3).ToString() },
                answer.Element("Items").Elements("item").Select(i => (string)i.Element("INVOICE_DETAIL_ID")).ToArray());
            // After the invoice is marked refunded, its details no longer qualify, and the answer
            // reports no invoice.
            Exec("UPDATE OUT_CHARGE_MAIN SET INVOICE_STATUS = 1");
            Assert.Equal("无发票信息", (string)Answer(new Service().AbnormalChange("<root><outPatId>9</outPatId><id1>11</id1><COL1>101</COL1><hosCode>H1</hosCode></root>")).Element("ErrMsg"));
        }
    }
}
