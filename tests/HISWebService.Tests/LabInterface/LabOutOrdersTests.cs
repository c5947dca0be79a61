/*
 * Tests drive the outpatient order, diagnosis, sign, cancel, delete and status methods of LabBll
 * against a seeded test database, then read the written tables back with Rows and Scalar. Every
 * LabBll call returns an XML answer. Ok asserts that FlagSuc is "1" and hands back the element for
 * reading ReturnValue, while Fail asserts "0" and returns ErrMsg for comparison. Request XML is
 * built with Data, Root, LabItem and DrugItem, and bad inputs are usually made by string Replace
 * on those results. SetConfig rewrites config XML files on disk and records their first content so
 * Dispose can put them back after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using HISWebService.LabInterface;
using Xunit;

namespace HISWebService.Tests.LabInterface
{
    /// <summary>
    /// LAB 接口门诊医嘱：LABService 的 LABOutOrders（业务 1–7）、诊断保存、签名、取消、删除、回更处方状态所调的 LabBll 方法
    /// </summary>
    public class LabOutOrdersTests : TestDatabase, IDisposable
    {
        /// <summary>
        /// Maps each config file path to its text before the first SetConfig call on it in this
        /// test, or null when the file did not exist yet; Dispose relies on this to restore or
        /// delete the file.
        /// </summary>
        private readonly Dictionary<string, string> savedConfigs = new Dictionary<string, string>();

        public LabOutOrdersTests()
        {
            // Staff 2001 works in dept D1 and 2002 in D2, so orders by 2002 count as another
            // department's in the delete test.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('2001', '2001', 'D1', 'H1'), ('2002', '2002', 'D2', 'H1')");
            // FLAG_INVALID 1 makes 2009 the account every method refuses with the voided-account
            // message.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('2009', '2009', 'D1', 'H1', 1)");
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('2001', '张医生')");
            // Patient 5 with PAT_TYPE_ID 3 matches the preferential rule added in the charge test;
            // register 40 on card 7 is the visit all calls use.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, CHARGE_CLASS_ID, PAT_TYPE_ID) VALUES (5, 'C005', '王芳', 1, 3)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME) VALUES (1, '自费')");
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, OUT_CARD_ID, REGISTER_CLASS_ID) VALUES (40, 5, 7, 1)");
            // Order 201 gets no ORDER_VS_CHARGE rows below, which makes it the unpriced order the
            // refusal test uses.
            Exec("INSERT INTO DICT_ORDERS (ORDER_ID, ORDERS_NAME, ORDER_TYPE, PRICE) VALUES (200, '血常规', 3001, 20), (201, '胸片', 3002, 80)");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, CHARGE_TYPE, MEASURE_UNIT_NAME, EXE_DEPT_ID)"
                + " VALUES (300, 'C300', '静脉采血', 5, 3001, '次', 'LAB'), (301, 'C301', '真空采血管', 1, 3001, '支', 'LAB')");
            // Order 200 expands into charge 300 once at 5 and charge 301 twice at 1, so one lab
            // order costs 5*1 + 1*2 = 7.
            Exec("INSERT INTO ORDER_VS_CHARGE (ORDER_ID, CHARGE_ID, QUANTITY) VALUES (200, 300, 1), (200, 301, 2)");
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_CODE, DRUG_NAME, CHARGE_TYPE, MEASURE_UNIT_NAME, DOSE_PER_UNIT) VALUES (400, 'Y400', '阿莫西林', 11, 'g', 0.25)");
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC, MEASURE_UNIT_NAME, AMOUNT_PER_PACKAGE, RETAIL_PRICE) VALUES (420, 400, '0.25g*24', '盒', 24, 13)");
            // The drug is sold at 12.5 per box here, while DRUG_SPEC carries 13; the herb test
            // shows which path reads which price.
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, SPEC, PACKAGE_UNIT_NAME, PRICE) VALUES (410, 420, '0.25g*24', '盒', 12.5)");
            // Virtual stock of 10 in pharmacy PH is held back by signed drug orders: two units per
            // DrugItem, so one line leaves 8 and two lines leave 6.
            Exec("INSERT INTO DRUG_STOCK (DEPT_ID, DRUG_ID, STOCK_VIRTUAL) VALUES ('PH', 400, 10)");
            Exec("INSERT INTO DIAGNOSIS (DIAGNOSIS_ID, DIAGNOSIS_NAME) VALUES (5, '肺炎'), (6, '咳嗽')");
        }

        /// <summary>
        /// Restores every config file SetConfig touched in this test: a null record means the file
        /// was absent and is deleted, otherwise the first-seen text is written back.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<string, string> saved in savedConfigs)
            {
                if (saved.Value == null)
                {
                    File.Delete(saved.Key);
                }
                else
                {
                    File.WriteAllText(saved.Key, saved.Value);
                }
            }
        }

        /// <summary>
        /// 改写 Config/&lt;config&gt;.xml 的一个键，用例结束时还原
        /// </summary>
        private void SetConfig(string config, string section, string key, string value)
        {
            // Config files sit under Config next to the test binaries, named after the config
            // argument.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", config + ".xml");
            if (!savedConfigs.ContainsKey(path))
            {
                // Only the first call per path records the original, so a second SetConfig on the
                // same file in one test does not replace the saved text with already-edited
                // content.
                savedConfigs[path] = File.Exists(path) ? File.ReadAllText(path) : null;
            }
            // A missing file starts from an empty Config root; a missing section is added, and
            // SetElementValue then creates or overwrites the key element inside it.
            XDocument doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("Config"));
            if (doc.Root.Element(section) == null)
            {
                doc.Root.Add(new XElement(section));
            }
            doc.Root.Element(section).SetElementValue(key, value);
            doc.Save(path);
        }

        /// <summary>
        /// 医生控制挂号费、可取消或更改挂号类别费用；挂号类别 1 普通（初诊 10 复诊 6）、2 专家（初诊 30 复诊 20）
        /// </summary>
        private void RegisterFees()
        {
            SetConfig("ConfigContent", "Content", "OutDocControlRegisterCharge", "1");
            SetConfig("ConfigMZYSZ", "Register", "IsCanCancelOrUpdateRegisterClassCharge", "1");
            // Class 1 bills charge 500 and class 2 bills charge 501; the fee tests expect 10 for
            // class 1 on a first visit and 20 for class 2 when FlagFirst is 0.
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, CHARGE_ID) VALUES (1, '普通', 10, 6, 500), (2, '专家', 30, 20, 501)");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, CHARGE_TYPE, MEASURE_UNIT_NAME) VALUES (500, '普通挂号费', 10, 101, '次'), (501, '专家挂号费', 30, 101, '次')");
        }

        /// <summary>
        /// Always saves as doctor 2001 for patient 5 with doctor-register 60 and diagnosis 5 in
        /// slot 1; `more` is spliced inside root so callers add the register class and charge
        /// flags.
        /// </summary>
        private static string SaveDiagnose(decimal registerId, string more)
        {
            return new LabBll().OutSaveDiagnose("2001", 5, registerId, 60, "<root><DiagId1>5</DiagId1><DiagName1>肺炎</DiagName1>" + more + "</root>");
        }

        /// <summary>
        /// The ErrMsg text becomes the assertion message, so a failed call shows the service's own
        /// error.
        /// </summary>
        private static XElement Ok(string answer)
        {
            XElement output = XElement.Parse(answer);
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            return output;
        }

        private static string Fail(string answer)
        {
            XElement output = XElement.Parse(answer);
            Assert.Equal("0", (string)output.Element("FlagSuc"));
            return (string)output.Element("ErrMsg");
        }

        /// <summary>
        /// Takes alternating element names and values; the loop stops while i + 1 &lt; Length, so a
        /// trailing unpaired item is dropped. Data("ChargeId", 300, "Quantity", 4) gives
        /// &lt;data&gt;&lt;ChargeId&gt;300&lt;/ChargeId&gt;&lt;Quantity&gt;4&lt;/Quantity&gt;&lt;/data&gt;.
        /// </summary>
        private static string Data(params object[] nodes)
        {
            XElement data = new XElement("data");
            for (int i = 0; i + 1 < nodes.Length; i += 2)
            {
                data.Add(new XElement((string)nodes[i], nodes[i + 1]));
            }
            return data.ToString();
        }

        /// <summary>
        /// Wraps several data elements in one root for the batch methods that take a list of items.
        /// </summary>
        private static string Root(params string[] datas)
        {
            return "<root>" + string.Concat(datas) + "</root>";
        }

        private static string LabItem(params object[] more)
        {
            // One unit of order 200 with an empty ExeDeptId; the tests expect the order to end up
            // with LAB, the execute dept of its charges.
            return Data(new object[] { "OrderId", 200, "Quantity", 1, "ExeDeptId", "" }.Concat(more).ToArray());
        }

        private static string DrugItem(params object[] more)
        {
            // One line of drug price 410 from spec 420 in pharmacy PH, quantity 2; at 12.5 per box
            // that is an amount of 25.
            return Data(new object[] { "ChargePriceId", 410, "DrugProduceId", 420, "Dose", 0.5, "Quantity", 2, "ExeDeptId", "PH", "DrugSelectType", 1 }
                .Concat(more).ToArray());
        }

        private static object Scalar(string sql, params object[] args)
        {
            // Reads the first column of the first row, so the query must return at least one row.
            return Rows(sql, args)[0][0];
        }

        /// <summary>
        /// 业务 1 开一条检验医嘱，返回主医嘱ID
        /// </summary>
        private static decimal Order(int orderStatus, string docId = "2001")
        {
            // Uses patient 5, card 7 and register 40; status 1 signs the order and writes its
            // charges, while status 0 leaves PRESCRIPTION_STATUS at -1 with no charge rows.
            return (decimal)Ok(new LabBll().LabOutOrderForOrderDict(5, 7, 40, docId, orderStatus, LabItem())).Element("ReturnValue");
        }

        private static string PresCodeOf(decimal mainOrderId)
        {
            // Later calls such as sign and prescription cancel take the prescription code rather
            // than the main order id.
            return (string)Scalar("SELECT PRES_CODE FROM MAIN_ORDERS WHERE MAIN_ORDER_ID = @p0", mainOrderId);
        }

        [Fact]
        public void LabOutOrderForOrderDict_WritesTheSignedPrescriptionAndItsCharges()
        {
            // DiagnosisInfoStr lists "id_name" pairs separated by commas; the first becomes the
            // western diagnosis and the rest go into OTHER_DIAGNOSE_NAMES.
            XElement output = Ok(new LabBll().LabOutOrderForOrderDict(5, 7, 40, "2001", 1, LabItem("DiagnosisInfoStr", "5_肺炎,6_咳嗽", "Memo", "空腹")));
            decimal mainOrderId = (decimal)output.Element("ReturnValue");
            var main = Rows("SELECT * FROM MAIN_ORDERS WHERE MAIN_ORDER_ID = @p0", mainOrderId)[0];
            Assert.Equal("血常规", main["ORDER_NAME"]);
            Assert.Equal("LAB", main["EXE_DEPT_ID"]);
            Assert.Equal("空腹", main["MEMO"]);
            Assert.Equal(1L, main["PRESCRIPTION_STATUS"]);
            var pres = Rows("SELECT * FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", main["PRES_CODE"])[0];
            Assert.Equal("肺炎", pres["DIAGNOSE_NAME_WEST_MED"]);
            Assert.Equal("咳嗽", pres["OTHER_DIAGNOSE_NAMES"]);
            Assert.Equal("医疗医嘱", pres["PRESCRIPTION_TYPE"]);
            var items = Rows("SELECT ORDER_ID, QUANTITY, AMOUNT FROM OUT_ORDERS WHERE MAIN_ORDER_ID = @p0 ORDER BY ORDER_ID", mainOrderId);
            // Each row renders as ORDER_ID:QUANTITY:AMOUNT, one OUT_ORDERS row per charge of order
            // 200; the amounts 5 + 2 give the charge total of 7 checked next.
            Assert.Equal("300:1:5,301:2:2", string.Join(",", items.Cast<System.Data.DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2])));
            Assert.Equal(7m, Convert.ToDecimal(Scalar("SELECT SUM(GET_AMOUNT) FROM OUT_ORDER_CHARGE_TMP WHERE PRES_CODE = @p0", main["PRES_CODE"])));
            Assert.Equal(1L, Scalar("SELECT REGISTER_STATUS FROM REGISTER WHERE REGISTER_ID = 40"));
        }
        [Fact]
        public void LabOutOrderForOrderDict_RefusesBadStaffPatientOrUnpricedOrder()
        {
            // Each refusal must leave no rows behind, which the two Empty checks at the end assert
            // across all four calls.
            Assert.Equal("获取工作人员系统账号信息模型失败！", Fail(new LabBll().LabOutOrderForOrderDict(5, 7, 40, "7777", 0, LabItem())));
            Assert.Equal("工作人员系统账号信息已经作废！", Fail(new LabBll().LabOutOrderForOrderDict(5, 7, 40, "2009", 0, LabItem())));
            Assert.Equal("获取病人信息失败！", Fail(new LabBll().LabOutOrderForOrderDict(99, 7, 40, "2001", 0, LabItem())));
            // Only the OrderId value is exactly ">200<", so the Replace turns this into order 201
            // without touching the other fields.
            Assert.Equal("计价费用未对应！", Fail(new LabBll().LabOutOrderForOrderDict(5, 7, 40, "2001", 0, LabItem().Replace(">200<", ">201<"))));
            Assert.Empty(Rows("SELECT * FROM MAIN_ORDERS"));
            Assert.Empty(Rows("SELECT * FROM OUT_PRESCRIPTION_INFO"));
        }

        [Fact]
        public void LabOutOrderForOrderDict_TakesTheDoctorsDiagnosisInTheDeptsOrder()
        {
            // No diagnosis is sent in the item, so the prescription's diagnosis must come from
            // this saved row for register 40 and doctor 2001, who is in dept D1.
            Exec("INSERT INTO OUT_PAT_DIAGNOSE (REGISTER_ID, OUT_PAT_ID, DOC_ID, DIAGNOSE_ID1, DIAGNOSE_NAME1, DIAGNOSE_ID_WEST_MED, DIAGNOSE_NAME_WEST_MED)"
                + " VALUES (40, 5, '2001', 6, '咳嗽', 5, '肺炎')");
            Exec("INSERT INTO OUT_DEPT_SPECIAL (DEPT_ID, DIAGNOSE_TYPE) VALUES ('D1', 2)");
            // Status 0 leaves the order unsigned, which the last two assertions check.
            string presCode = PresCodeOf(Order(0));
            var pres = Rows("SELECT * FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode)[0];
            Assert.Equal("肺炎", pres["DIAGNOSE_NAME_WEST_MED"]);
            Assert.Equal("咳嗽", pres["OTHER_DIAGNOSE_NAMES"]);
            Assert.Equal(-1L, Scalar("SELECT PRESCRIPTION_STATUS FROM MAIN_ORDERS"));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
        }

        [Fact]
        public void LabOutOrderForChargeDict_ChargesTheItemAtTheHisPriceLessThePreference()
        {
            // A 10 ratio on charge 300 for patient type 3 gives 10 percent off.
            Exec("INSERT INTO PREFERENTIAL_RULE (PREFER_TYPE, PAT_TYPE_ID, CHARGE_ID, PREFER_RATIO) VALUES (1, 3, 300, 10)");
            // Price 0 makes the service use the charge's own price 5: 4 * 5 = 20, the preference
            // takes 2, and 18 is collected. COL1 carries Col1 through unchanged.
            string xml = Data("ChargeId", 300, "Quantity", 4, "Price", 0, "ExeDeptId", "", "ID1", 11, "Col1", "T01");
            decimal outOrderId = (decimal)Ok(new LabBll().LabOutOrderForChargeDict(5, 7, 40, "2001", 1, xml)).Element("ReturnValue");
            var order = Rows("SELECT * FROM OUT_ORDERS WHERE OUT_ORDER_ID = @p0", outOrderId)[0];
            Assert.Equal("静脉采血", order["ORDER_NAME"]);
            Assert.Equal("LAB", order["EXE_DEPT_ID"]);
            // Orders made straight from a charge item have no main order, which shows as
            // MAIN_ORDER_ID -1.
            Assert.Equal(-1L, order["MAIN_ORDER_ID"]);
            var tmp = Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE ORDER_ID = @p0", outOrderId)[0];
            Assert.Equal(20m, Convert.ToDecimal(tmp["AMOUNT"]));
            Assert.Equal(2m, Convert.ToDecimal(tmp["PREFERENTIAL_AMOUNT"]));
            Assert.Equal(18m, Convert.ToDecimal(tmp["GET_AMOUNT"]));
            Assert.Equal("T01", tmp["COL1"]);
        }

        [Fact]
        public void LabOutOrderForChargeDict_KeepsTheGivenPriceAndPreferenceAndOnlyRecordsADraft()
        {
            // With IsUseHisPerfer 0 the given price 8 and PreferAmount 3 are kept: 2 * 8 = 16,
            // less 3 gives 13.
            string given = Data("ChargeId", 300, "Quantity", 2, "Price", 8, "ExeDeptId", "D1", "IsUseHisPerfer", 0, "PreferAmount", 3);
            decimal outOrderId = (decimal)Ok(new LabBll().LabOutOrderForChargeDict(5, 7, 40, "2001", 1, given)).Element("ReturnValue");
            Assert.Equal(13m, Convert.ToDecimal(Scalar("SELECT GET_AMOUNT FROM OUT_ORDER_CHARGE_TMP WHERE ORDER_ID = @p0", outOrderId)));
            // The same item with status 0 adds a second OUT_ORDERS row but no second charge row.
            Ok(new LabBll().LabOutOrderForChargeDict(5, 7, 40, "2001", 0, given));
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDERS").Count);
            Assert.Single(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
        }

        [Fact]
        public void LabOutOrderForDrug_ChargesTheDrugAndHoldsTheStock()
        {
            // Status 1 signs the drug order, which both bills it and takes stock: 2 boxes at 12.5
            // give 25, and the stock drops from 10 to 8.
            decimal outOrderId = (decimal)Ok(new LabBll().LabOutOrderForDrug(5, 7, 40, "2001", 1, DrugItem())).Element("ReturnValue");
            var order = Rows("SELECT * FROM OUT_ORDERS WHERE OUT_ORDER_ID = @p0", outOrderId)[0];
            Assert.Equal("阿莫西林", order["ORDER_NAME"]);
            Assert.Equal(12.5m, Convert.ToDecimal(order["PRICE"]));
            Assert.Equal("盒", order["UNIT"]);
            Assert.Equal(25m, Convert.ToDecimal(Scalar("SELECT AMOUNT FROM OUT_ORDER_CHARGE_TMP WHERE ORDER_ID = @p0", outOrderId)));
            Assert.Equal(8m, Convert.ToDecimal(Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK")));
        }

        [Fact]
        public void LabOutOrderForDrug_RefusesShortStockOrAPharmacyWithoutTheDrug()
        {
            // Quantity 11 exceeds the 10 in stock; this message names the drug by code, while the
            // drug-order path names it by drug name.
            Assert.Equal("药品[Y400]库存不足，请更换药品后再进行操作！", Fail(new LabBll().LabOutOrderForDrug(5, 7, 40, "2001", 1, DrugItem().Replace("<Quantity>2", "<Quantity>11"))));
            // Pharmacy PX has no stock row for the drug, and the empty dept on the next call is
            // checked separately; none of the three writes orders or moves the stock.
            Assert.Equal("获取药品到产地信息失败！", Fail(new LabBll().LabOutOrderForDrug(5, 7, 40, "2001", 1, DrugItem().Replace(">PH<", ">PX<"))));
            Assert.Equal("药房执行科室不能为空或者NULL！", Fail(new LabBll().LabOutOrderForDrug(5, 7, 40, "2001", 1, DrugItem().Replace(">PH<", "><"))));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDERS"));
            Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK")));
        }

        [Fact]
        public void LabOutOrderForDrug_HerbsAreCountedFromTheDosesBySpecOrBatch()
        {
            // Charge type 85 switches the drug to the herb path, which reads PHARMACY_DRUG_STOCK
            // for spec 420.
            Exec("UPDATE DRUG SET CHARGE_TYPE = 85");
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (DEPT_ID, DRUG_STOCK_ID_SPEC, QUANTITY) VALUES ('PH', 420, 5)");
            // DrugSelectType 2 selects by spec and 3 by batch; Dose 3 with SetCount 7 is the
            // per-set amount the quantity is counted from.
            string herb = DrugItem("SetCount", 7).Replace("<DrugSelectType>1", "<DrugSelectType>2").Replace("<Dose>0.5", "<Dose>3");
            decimal bySpec = (decimal)Ok(new LabBll().LabOutOrderForDrug(5, 7, 40, "2001", 0, herb)).Element("ReturnValue");
            decimal byBatch = (decimal)Ok(new LabBll().LabOutOrderForDrug(5, 7, 40, "2001", 0, herb.Replace("<DrugSelectType>2", "<DrugSelectType>3"))).Element("ReturnValue");
            // By spec, dose 3 over 7 sets is expected to give a quantity of 4.
            Assert.Equal(4m, Convert.ToDecimal(Scalar("SELECT QUANTITY FROM OUT_ORDERS WHERE OUT_ORDER_ID = @p0", bySpec)));
            // By batch, the price is 13, the DRUG_SPEC retail price, not the 12.5 from DRUG_PRICE.
            Assert.Equal(13m, Convert.ToDecimal(Scalar("SELECT PRICE FROM OUT_ORDERS WHERE OUT_ORDER_ID = @p0", byBatch)));
        }

        [Fact]
        public void LabOutOrderForDrugOrder_SavesTheGroupedWestPrescriptionWithANewDoctorVisit()
        {
            // Both lines share GroupNo 1 and the diagnosis fields sit only on the first line, yet
            // both orders carry its diagnosis name.
            string drugs = Root(DrugItem("FrequencyId", 2, "UsageId", 1, "GroupNo", 1, "DiagnoseType", "1", "DiagId1", 5, "DiagName1", "肺炎"),
                DrugItem("FrequencyId", 2, "UsageId", 1, "GroupNo", 1));
            string presCode = (string)Ok(new LabBll().LabOutOrderForDrugOrder(5, 7, 40, "2001", 1, drugs)).Element("ReturnValue");
            var orders = Rows("SELECT * FROM MAIN_ORDERS WHERE PRES_CODE = @p0", presCode);
            Assert.Equal(2, orders.Count);
            // Lines of one group get the same ORDER_MAIN_ID.
            Assert.Equal(orders[0]["ORDER_MAIN_ID"], orders[1]["ORDER_MAIN_ID"]);
            Assert.Equal(1L, orders[0]["ORDER_PROP"]);
            Assert.Equal(1L, orders[0]["PRESCRIPTION_STATUS"]);
            // The call opens a doctor visit for register 40 and doctor 2001 and stamps its id on
            // the orders.
            Assert.Equal(Scalar("SELECT DOC_REGISTER_ID FROM DOC_REGISTER WHERE REGISTER_ID = 40 AND DOC_ID = '2001'"), orders[0]["DOC_REGISTER_ID"]);
            Assert.Equal("西药处方", Scalar("SELECT PRESCRIPTION_TYPE FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode));
            Assert.Equal("肺炎", orders[0]["DIAGNOSE_NAMES"]);
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE PRES_CODE = @p0", presCode).Count);
            // Two signed lines of 2 boxes each take the stock from 10 to 6.
            Assert.Equal(6m, Convert.ToDecimal(Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK")));
        }

        [Fact]
        public void LabOutOrderForDrugOrder_NumbersEachOrderOfTheCall()
        {
            string drugs = Root(DrugItem("FrequencyId", 2, "UsageId", 1, "GroupNo", 1), DrugItem("FrequencyId", 2, "UsageId", 1, "GroupNo", 1));
            string presCode = (string)Ok(new LabBll().LabOutOrderForDrugOrder(5, 7, 40, "2001", 1, drugs)).Element("ReturnValue");
            // MAIN_ORDER_NO counts 1, 2 in insertion order within the call.
            Assert.Equal("1,2", string.Join(",", Rows("SELECT MAIN_ORDER_NO FROM MAIN_ORDERS WHERE PRES_CODE = @p0 ORDER BY MAIN_ORDER_ID", presCode)
                .Cast<System.Data.DataRow>().Select(r => r[0])));
        }

        [Fact]
        public void LabOutOrderForDrugOrder_ShortStockLeavesThePrescriptionUnsignedAndRecipeNeedsAnAgent()
        {
            Exec("INSERT INTO RECIPE (RECIPE_ID, RECIPE_NAME, IS_MUST_INPUT_AGENT) VALUES (3, '麻醉处方', 1)");
            // ErrMsg is read without checking FlagSuc, because this call reports the stock error
            // yet still leaves the main order behind.
            string error = XElement.Parse(new LabBll().LabOutOrderForDrugOrder(5, 7, 40, "2001", 1, Root(DrugItem("FrequencyId", 2, "UsageId", 1, "GroupNo", 1)
                .Replace("<Quantity>2", "<Quantity>20")))).Element("ErrMsg").Value;
            Assert.Equal("药品[阿莫西林]库存不足，请更换药品后再进行操作！", error);
            // The order stays unsigned at -1 and no charge is written when the quantity of 20
            // exceeds the stock of 10.
            Assert.Equal(-1L, Scalar("SELECT PRESCRIPTION_STATUS FROM MAIN_ORDERS"));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
            // Recipe 3 is flagged IS_MUST_INPUT_AGENT, so an item naming it without agent details
            // is refused.
            Assert.Equal("麻醉处方必须录入代办人姓名与身份证号！", Fail(new LabBll().LabOutOrderForDrugOrder(5, 7, 40, "2001", 0,
                Root(DrugItem("FrequencyId", 2, "UsageId", 1, "GroupNo", 1, "RecipeId", 3)))));
        }

        [Fact]
        public void LabOutOrderForOrderDictGroup_SavesTheItemsAsOneUnsignedGroup()
        {
            // Status 0 saves both items under one prescription code without signing, so no charge
            // rows appear.
            XElement output = Ok(new LabBll().LabOutOrderForOrderDictGroup(5, 7, 40, "2001", 0, Root(LabItem("DiagnosisInfoStr", "5_肺炎"), LabItem())));
            string presCode = (string)output.Element("ReturnValue");
            var orders = Rows("SELECT MAIN_ORDER_ID, ORDER_MAIN_ID, PRESCRIPTION_STATUS FROM MAIN_ORDERS WHERE PRES_CODE = @p0 ORDER BY MAIN_ORDER_ID", presCode);
            // MainOrderIdStr lists the new main order ids comma-joined in ascending id order.
            Assert.Equal(orders[0][0] + "," + orders[1][0], (string)output.Element("MainOrderIdStr"));
            Assert.Equal(orders[0][1], orders[1][1]);
            // Two items of order 200, each expanding into two charges, give four OUT_ORDERS rows.
            Assert.Equal(4, Rows("SELECT * FROM OUT_ORDERS WHERE PRES_CODE = @p0", presCode).Count);
            Assert.Equal("肺炎", Scalar("SELECT DIAGNOSE_NAME_WEST_MED FROM OUT_PRESCRIPTION_INFO"));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
        }

        [Fact]
        public void LabOutOrderForOrderDictNew_WritesTheSignedOrderWithItsDiagnoses()
        {
            // An empty DiagName1 is filled from DIAGNOSIS id 5, while DiagId2 0 keeps 发热 as free
            // text among the other names.
            string xml = LabItem("DiagId1", 5, "DiagName1", "", "DiagId2", 0, "DiagName2", "发热", "IsEmergency", 1, "BodypartName", "左臂");
            decimal mainOrderId = (decimal)Ok(new LabBll().LabOutOrderForOrderDictNew(5, 7, 40, "2001", 1, xml)).Element("ReturnValue");
            var main = Rows("SELECT * FROM MAIN_ORDERS WHERE MAIN_ORDER_ID = @p0", mainOrderId)[0];
            Assert.True(Convert.ToBoolean(main["FLAG_EMERGENCY"]));
            Assert.Equal("左臂", main["BODYPART_NAME"]);
            Assert.Equal(1L, main["PRESCRIPTION_STATUS"]);
            var pres = Rows("SELECT * FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", main["PRES_CODE"])[0];
            Assert.Equal("肺炎", pres["DIAGNOSE_NAME_WEST_MED"]);
            Assert.Equal("发热", pres["OTHER_DIAGNOSE_NAMES"]);
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP").Count);
            // A DiagIdN with no DiagNameN element at all is refused, unlike an empty name.
            Assert.Equal("DiagName3参数不允许为空！", Fail(new LabBll().LabOutOrderForOrderDictNew(5, 7, 40, "2001", 1, LabItem("DiagId3", 5))));
        }

        [Fact]
        public void LabOutOrderForOrderDictGroupNew_RecordsTheTeethAndReturnsTheOrders()
        {
            // The tooth image is copied from DENTAL_POSITION onto the order's tooth row.
            Exec("INSERT INTO DENTAL_POSITION (TOOTH_ID, TOOTH_IMG) VALUES ('11', 'img11')");
            XElement output = Ok(new LabBll().LabOutOrderForOrderDictGroupNew(5, 7, 40, "2001", 1, Root(LabItem("ToothId", "11", "DiagId1", 5, "DiagName1", "肺炎"))));
            string presCode = (string)output.Element("ReturnValue");
            decimal mainOrderId = Convert.ToDecimal(Scalar("SELECT MAIN_ORDER_ID FROM MAIN_ORDERS WHERE PRES_CODE = @p0", presCode));
            Assert.Equal(mainOrderId.ToString(), (string)output.Element("MainOrderIdStr"));
            Assert.Equal("img11", Scalar("SELECT TOOTH_IMG FROM MAIN_ORDERS_VS_TOOTH WHERE MAIN_ORDER_ID = @p0", mainOrderId));
            Assert.Equal(1L, Scalar("SELECT PRESCRIPTION_STATUS FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode));
            // The group variant refuses a missing DiagName1 element in the same way.
            Assert.Equal("DiagName1参数不允许为空！", Fail(new LabBll().LabOutOrderForOrderDictGroupNew(5, 7, 40, "2001", 1, Root(LabItem("DiagId1", 5)))));
        }

        [Fact]
        public void OutSaveDiagnose_WritesThenChangesTheDoctorsDiagnosis()
        {
            // Symptoms arrive as "id_name" pairs and are stored as their ids joined by commas;
            // FlagFirst 0 marks the register as a return visit.
            string xml = "<root><RegisterClassId>2</RegisterClassId><DiagId1>5</DiagId1><DiagName1></DiagName1><DiagId2>6</DiagId2><DiagName2>咳嗽</DiagName2>"
                + "<Temprature>38.5</Temprature><FlagFirst>0</FlagFirst><Symptoms>1_发热,2_乏力</Symptoms></root>";
            Ok(new LabBll().OutSaveDiagnose("2001", 5, 40, 60, xml));
            var diag = Rows("SELECT * FROM OUT_PAT_DIAGNOSE")[0];
            Assert.Equal("肺炎", diag["DIAGNOSE_NAME1"]);
            Assert.Equal("咳嗽", diag["DIAGNOSE_NAME2"]);
            Assert.Equal("38.5", diag["TEMPERATURE"]);
            Assert.Equal("张医生", diag["DOC_NAME"]);
            Assert.Equal(60L, diag["DOC_REGISTER_ID"]);
            Assert.Equal("1,2", diag["SYMPTOMS"]);
            Assert.False(Convert.ToBoolean(Scalar("SELECT FLAG_FIRST FROM REGISTER WHERE REGISTER_ID = 40")));
            // A second save updates the same diagnosis row: slot 1 changes, and slot 2 keeps 咳嗽
            // because it is not sent.
            Ok(new LabBll().OutSaveDiagnose("2001", 5, 40, 60, "<root><RegisterClassId>2</RegisterClassId><DiagId1>6</DiagId1><DiagName1>咳嗽</DiagName1></root>"));
            diag = Rows("SELECT * FROM OUT_PAT_DIAGNOSE")[0];
            Assert.Equal("咳嗽", diag["DIAGNOSE_NAME1"]);
            Assert.Equal("咳嗽", diag["DIAGNOSE_NAME2"]);
            Assert.Equal(1, Rows("SELECT * FROM OUT_PAT_DIAGNOSE").Count);
            Assert.Equal("挂号类别不允许为空！", Fail(new LabBll().OutSaveDiagnose("2001", 5, 40, 60, "<root><DiagId1>5</DiagId1></root>")));
            Assert.Equal("DiagName3参数不允许为空！", Fail(new LabBll().OutSaveDiagnose("2001", 5, 40, 60, "<root><RegisterClassId>2</RegisterClassId><DiagId3>5</DiagId3></root>")));
        }

        [Fact]
        public void OutSaveDiagnose_TakesTheRegisterFeeOnceThenRechargesItForANewClassOrCancelsIt()
        {
            RegisterFees();
            // Saving twice with isTakeCharge must still leave a single register fee row.
            Ok(SaveDiagnose(40, "<RegisterClassId>1</RegisterClassId><isTakeCharge>1</isTakeCharge>"));
            Ok(SaveDiagnose(40, "<RegisterClassId>1</RegisterClassId><isTakeCharge>1</isTakeCharge>"));
            var fee = Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP");
            Assert.Equal(1, fee.Count);
            Assert.Equal(new object[] { 500L, 10m, 10m, true, 40L, -1L, "2001" },
                new[] { fee[0]["CHARGE_ID"], fee[0]["PRICE"], fee[0]["GET_AMOUNT"], fee[0]["IS_REGISTER_CHARGE"], fee[0]["REGISTER_ID"], fee[0]["ORDER_SOURCE"], fee[0]["DOC_SYS_ID"] });
            Assert.Equal(new object[] { true, 10m }, Rows("SELECT FLAG_CHARGE, AMOUNT FROM REGISTER WHERE REGISTER_ID = 40")[0].ItemArray);
            // Changing to class 2 as a return visit reprices the existing fee to charge 501 at 20,
            // even without isTakeCharge.
            Ok(SaveDiagnose(40, "<RegisterClassId>2</RegisterClassId><FlagFirst>0</FlagFirst>"));
            Assert.Equal(new object[] { 501L, 20m }, Rows("SELECT CHARGE_ID, PRICE FROM OUT_ORDER_CHARGE_TMP")[0].ItemArray);
            Assert.Equal(new object[] { 2L, true, 20m }, Rows("SELECT REGISTER_CLASS_ID, FLAG_CHARGE, AMOUNT FROM REGISTER WHERE REGISTER_ID = 40")[0].ItemArray);
            // IsCancelCharge removes the unpaid fee and resets the register's charge flag and
            // amount to 0.
            Ok(SaveDiagnose(40, "<RegisterClassId>2</RegisterClassId><isTakeCharge>1</isTakeCharge><IsCancelCharge>1</IsCancelCharge>"));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
            Assert.Equal(new object[] { false, 0m }, Rows("SELECT FLAG_CHARGE, AMOUNT FROM REGISTER WHERE REGISTER_ID = 40")[0].ItemArray);
        }

        [Fact]
        public void OutSaveDiagnose_KeepsAPaidRegisterFeeAndNeedsTheRegisterAndTheSettings()
        {
            RegisterFees();
            Exec("UPDATE REGISTER SET FLAG_CHARGE = 1, AMOUNT = 10 WHERE REGISTER_ID = 40");
            // A paid register fee cannot be cancelled, and the failed call leaves no diagnosis
            // row.
            Assert.Equal("挂号费已缴，不能取消！", Fail(SaveDiagnose(40, "<RegisterClassId>1</RegisterClassId><IsCancelCharge>1</IsCancelCharge>")));
            Assert.Empty(Rows("SELECT * FROM OUT_PAT_DIAGNOSE"));
            Assert.Equal("挂号记录[41]不存在！", Fail(SaveDiagnose(41, "<RegisterClassId>1</RegisterClassId><isTakeCharge>1</isTakeCharge>")));
            // With both settings off, the charge flags below are ignored: no fee row appears and
            // the register keeps class 1 and amount 10, although class 2 was sent.
            SetConfig("ConfigContent", "Content", "OutDocControlRegisterCharge", "0");
            SetConfig("ConfigMZYSZ", "Register", "IsCanCancelOrUpdateRegisterClassCharge", "0");
            Exec("UPDATE REGISTER SET FLAG_CHARGE = 0 WHERE REGISTER_ID = 40");
            Ok(SaveDiagnose(40, "<RegisterClassId>2</RegisterClassId><isTakeCharge>1</isTakeCharge><IsCancelCharge>1</IsCancelCharge>"));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
            Assert.Equal(new object[] { 1L, false, 10m }, Rows("SELECT REGISTER_CLASS_ID, FLAG_CHARGE, AMOUNT FROM REGISTER WHERE REGISTER_ID = 40")[0].ItemArray);
        }

        [Fact]
        public void LABOutOrdersSign_SignsThePrescriptionOnce()
        {
            string presCode = PresCodeOf(Order(0));
            // Signing by 2002 moves the order to status 1, records the signing doctor and writes
            // the two charge rows.
            Ok(new LabBll().LABOutOrdersSign("2002", 5, presCode, "2", "<data><RegisterId>40</RegisterId></data>"));
            Assert.Equal(1L, Scalar("SELECT PRESCRIPTION_STATUS FROM MAIN_ORDERS"));
            Assert.Equal("2002", Scalar("SELECT SIGN_DOC_ID FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode));
            Assert.Equal(2, Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE PRES_CODE = @p0", presCode).Count);
            // Once signed there is nothing left to sign, so a repeat call fails with the
            // prescription code in the message.
            Assert.Equal("处方[" + presCode + "]没有要签名的医嘱！", Fail(new LabBll().LABOutOrdersSign("2002", 5, presCode, "2", "")));
            Assert.Equal("工作人员系统账号信息已经作废！", Fail(new LabBll().LABOutOrdersSign("2009", 5, presCode, "2", "")));
        }

        [Fact]
        public void LABOutOrdersCancel_InvalidatesUnchargedOrdersAndGivesTheStockBack()
        {
            // A signed lab order and a signed drug order are cancelled together by a comma-joined
            // list of main order ids.
            decimal lab = Order(1);
            string presCode = (string)Ok(new LabBll().LabOutOrderForDrugOrder(5, 7, 40, "2001", 1, Root(DrugItem("FrequencyId", 2, "UsageId", 1, "GroupNo", 1))))
                .Element("ReturnValue");
            decimal drug = Convert.ToDecimal(Scalar("SELECT MAIN_ORDER_ID FROM MAIN_ORDERS WHERE PRES_CODE = @p0", presCode));
            Ok(new LabBll().LABOutOrdersCancel("2001", 5, lab + "," + drug, ""));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM MAIN_ORDERS WHERE FLAG_INVALID = 1 AND STOP_DOC_ID = '2001'"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM OUT_ORDERS WHERE FLAG_INVALID = 0"));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
            // Cancelling the drug order returns its two boxes, bringing the stock back to 10.
            Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT STOCK_VIRTUAL FROM DRUG_STOCK")));
            // An already cancelled order cannot be cancelled again, and an empty id list is
            // refused on its own.
            Assert.Equal("医嘱取消失败！", Fail(new LabBll().LABOutOrdersCancel("2001", 5, lab.ToString(), "")));
            Assert.Equal("没有要取消的医嘱信息！", Fail(new LabBll().LABOutOrdersCancel("2001", 5, "", "")));
        }

        [Fact]
        public void LABOutOrdersCancel_KeepsChargedOrdersAndCancelsWholePrescriptions()
        {
            decimal charged = Order(1);
            // An OUT_CHARGE_CURE row for the order's items marks them as paid, so the cancel below
            // fails and the order stays valid.
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_ID, ORDER_ID) SELECT 1, OUT_ORDER_ID FROM OUT_ORDERS WHERE MAIN_ORDER_ID = @p0", charged);
            Assert.Equal("医嘱取消失败！", Fail(new LabBll().LABOutOrdersCancel("2001", 5, charged.ToString(), "")));
            Assert.False(Convert.ToBoolean(Scalar("SELECT FLAG_INVALID FROM MAIN_ORDERS")));
            string presCode = PresCodeOf(Order(0));
            // Prescription cancel invalidates the prescription record and all of its main orders;
            // a second cancel finds nothing to cancel.
            Ok(new LabBll().LABOutPrescriptionCancel("2001", 5, presCode, ""));
            Assert.True(Convert.ToBoolean(Scalar("SELECT FLAG_INVALID FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode)));
            Assert.True(Convert.ToBoolean(Scalar("SELECT FLAG_INVALID FROM MAIN_ORDERS WHERE PRES_CODE = @p0", presCode)));
            Assert.Equal("处方取消失败！处方[" + presCode + "]没有可取消的医嘱", Fail(new LabBll().LABOutPrescriptionCancel("2001", 5, presCode, "")));
        }

        [Fact]
        public void LABOutOrdersDel_DeletesOwnDeptOrdersOfTheCard()
        {
            decimal own = Order(1);
            decimal other = Order(0, "2002");
            // A list mixing the own order with another dept's order is refused as a whole; the own
            // order still exists for the later successful delete.
            Assert.Equal("不能删除其他科室医嘱！", Fail(new LabBll().LABOutOrdersDel("2001", 5, 7, own + "," + other)));
            // Card 8 does not match the card the orders were made on, so the delete fails.
            Assert.Equal("医嘱删除失败！", Fail(new LabBll().LABOutOrdersDel("2001", 5, 8, own.ToString())));
            Ok(new LabBll().LABOutOrdersDel("2001", 5, 7, own.ToString()));
            Assert.Empty(Rows("SELECT * FROM MAIN_ORDERS WHERE MAIN_ORDER_ID = @p0", own));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDERS WHERE MAIN_ORDER_ID = @p0", own));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
            // Only the other dept's order remains after the own one is deleted with its items and
            // charges.
            Assert.Single(Rows("SELECT * FROM MAIN_ORDERS"));
            Assert.Equal("没有要删除的医嘱信息！", Fail(new LabBll().LABOutOrdersDel("2001", 5, 7, "")));
        }

        [Fact]
        public void LABUpdateOutPresInfoStatus_SetsTheStatusOfAnExistingPrescription()
        {
            string presCode = PresCodeOf(Order(0));
            // The status is written onto the prescription record itself; an unknown code or an
            // empty code fails with its own message.
            Ok(new LabBll().LABUpdateOutPresInfoStatus(presCode, 3));
            Assert.Equal(3L, Scalar("SELECT PRESCRIPTION_STATUS FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode));
            Assert.Equal("处方状态回更失败！处方[P9]不存在", Fail(new LabBll().LABUpdateOutPresInfoStatus("P9", 3)));
            Assert.Equal("没有要回更的处方信息！", Fail(new LabBll().LABUpdateOutPresInfoStatus("", 3)));
        }
    }
}
