/*
 * Drives LabBll's inpatient doctor-order paths against the shared test database. These cover
 * writing lab, charge and drug orders singly or in groups, executing and billing them, and
 * signing, deleting, stopping, copying and pasting orders. Helpers build the data XML each call
 * takes: Data makes one data element from name/value pairs, and Root wraps several for group
 * calls. DocOrder seeds staged orders for the maintenance tests. ByHost goes through LABService
 * and then rolls back any abandoned transaction, as the hosting service does. Tests then read the
 * tables back to check orders, bills, tracks, messages and diagnoses.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using HISWebService.LabInterface;
using Xunit;

namespace HISWebService.Tests.LabInterface
{
    /// <summary>
    /// LAB 接口住院医嘱：LABService 的 LABInOrders（业务 1–8）、签名、删除、停止、取消停止、复制、粘贴所调的 LabBll 方法
    /// </summary>
    public class LabInOrdersTests : TestDatabase
    {
        /// <summary>
        /// Fixture shared by every test. Stay 50 has a prepay of 1000 and stay 51 has 0, so any
        /// charge on 51 is short. The doctor 1001 is in D1, the nurse 1002 is in N1, and 1009 is
        /// invalid.
        /// </summary>
        public LabInOrdersTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('1001', '1001', 'D1', 'H1'), ('1002', '1002', 'N1', 'H1')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('1009', '1009', 'D1', 'H1', 1)");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME) VALUES (8, '王芳'), (9, '李强')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, PAT_WARD_ID, BED_ID, CHARGE_CLASS_ID, PAT_IN_STATUS, TOTAL_PREPAY)"
                + " VALUES (50, 8, 'H1', 'W1', 3, 1, 1, 1000), (51, 9, 'H1', 'W1', 4, 1, 1, 0)");
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO) VALUES (3, 'W1', '12'), (4, 'W1', '13')");
            Exec("INSERT INTO ORDER_CLASS (ORDER_CLASS_ID, ORDER_CLASS_NAME) VALUES (4, '检验')");
            // Lab item 200 is priced 20 and runs in LAB. Orders written from it take that price
            // and department.
            Exec("INSERT INTO DICT_ORDERS (ORDER_ID, ORDERS_NAME, ORDER_TYPE, ORDER_CLASS, PRICE, EXE_DEPT_ID, FLAG_LAB) VALUES (200, '血常规', 3001, 4, 20, 'LAB', 1)");
            // Charge item 300 costs 5, so billed amounts in the charge tests are quantity × 5.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, CHARGE_TYPE, MEASURE_UNIT_NAME) VALUES (300, 'C300', '静脉采血', 5, 3001, '次')");
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_CODE, DRUG_NAME, CHARGE_TYPE) VALUES (400, 'Y400', '阿莫西林', 1)");
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC) VALUES (420, 400, '0.25g*24')");
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, PRICE) VALUES (410, 420, 12.5)");
            // Frequency 2 runs twice a day. Its DAY_TIMES of 2 becomes the PLAN_TIMES of a
            // pre-execution row.
            Exec("INSERT INTO FREQUENCIES (FREQUENCY_ID, FREQUENCY_NAME, DAY_TIMES) VALUES (2, 'bid', 2)");
        }

        /// <summary>
        /// Parses a reply without asserting its flag.
        /// </summary>
        private static XElement Out(string answer)
        {
            return XElement.Parse(answer);
        }

        /// <summary>
        /// Asserts FlagSuc is "1" and passes ErrMsg as the assertion message, so a failure shows
        /// the server's error.
        /// </summary>
        private static XElement Ok(string answer)
        {
            XElement output = XElement.Parse(answer);
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            return output;
        }

        /// <summary>
        /// Asserts FlagSuc is "0" and returns ErrMsg for comparison.
        /// </summary>
        private static string Fail(string answer)
        {
            XElement output = XElement.Parse(answer);
            Assert.Equal("0", (string)output.Element("FlagSuc"));
            return (string)output.Element("ErrMsg");
        }

        /// <summary>
        /// Arguments alternate name, value, name, value. The i + 1 &lt; Length check drops a
        /// trailing name that has no value.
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
        /// Concatenates data elements under one root for the group and batch calls.
        /// </summary>
        private static string Root(params string[] datas)
        {
            return "<root>" + string.Concat(datas) + "</root>";
        }

        /// <summary>
        /// ExeDeptId is empty, so the executing department comes from the dictionary item (LAB).
        /// BabyId -1 marks an order for the patient rather than a baby.
        /// </summary>
        private static string LabItem()
        {
            return Data("OrderId", 200, "Quantity", 1, "Memo", "空腹", "ExeDeptId", "", "BabyId", -1);
        }

        /// <summary>
        /// A charge-style drug item. Charge 410 at 12.5 × 2 bills 25. ExeUserSysId 1002 is the user
        /// doing the charging.
        /// </summary>
        private static string Drug()
        {
            return Data("ChargeId", 410, "Quantity", 2, "Price", 12.5, "ExeUserSysId", "1002", "DrugChargeType", 1, "Dosage", 0.5, "DosageUnit", "g",
                "DrugSpecId", 420, "Spec", "0.25g*24", "FrequencyId", 2, "UsageId", 1, "ExeDeptId", "PH");
        }

        /// <summary>
        /// A doctor-order-style drug item. OrderId is the drug price id 410, which leads through
        /// spec 420 to drug 400.
        /// </summary>
        private static string DrugOrder()
        {
            return Data("OrderNo", 1, "OrderId", 410, "OrderType", 1, "OrderSource", 110, "OrderName", "阿莫西林胶囊", "Price", 12.5, "DrugSpecId", 420,
                "Spec", "0.25g*24", "DrugChargeType", 1, "Quantity", 2, "Dosage", 0.5, "DosageUnit", "g", "ExeDeptId", "PH");
        }

        /// <summary>
        /// 暂存（9）的一条医生医嘱
        /// </summary>
        private static void DocOrder(int docOrderId, int mainId, int orderType = 2, decimal price = 20, int patInHosId = 50)
        {
            // The arguments bind by position, so @p3 is patInHosId and @p4 is price even though
            // they appear out of order in VALUES. ORDER_STATUS 9 and SORT_NO 1 are fixed.
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, IN_PAT_ID, ORDER_MAIN_ID, ORDER_NO, ORDER_ID, ORDER_CLASS_ID, ORDER_SPECIAL, ORDER_TYPE,"
                + " ORDER_PROP, ORDER_NAME, ORDER_SHOW, PRICE, QUANTITY, DOSAGE, USAGE_ID, FREQUENCY_ID, ORDER_DOC_ID, ORDER_STATUS, SORT_NO, BABY_ID,"
                + " DRUG_CHARGE_TYPE, DRUG_SPEC_ID, EXE_DEPT_ID, SPEED, SPEED_TEXT, SELF_BURDEN_RATIO, ST_STATUS, DURATION_INTERVAL_TIMESPAN_ID, PAIRS,"
                + " PACKAGE_UNIT_ID, USAGES_FOR_HERBAL_ID, INSERT_TIME)"
                + " VALUES (@p0, @p3, 8, @p1, 1, 200, 4, 3001, @p2, 2, '血常规', '血常规', @p4, 1, -1, -1, 2, '1001', 9, 1, -1, -1, -1, 'LAB', -1, '', 100, '0',"
                + " -1, -1, -1, -1, datetime('now','localtime'))", docOrderId, mainId, orderType, patInHosId, price);
        }

        /// <summary>
        /// Writes a signed lab order at the dictionary price and department, with an extend row and
        /// a new-order message to ward W1.
        /// </summary>
        [Fact]
        public void LabInDocOrders_WritesSignedOrderExtendAndNurseMessage()
        {
            // The fourth argument is the order status, and the returned value is the new
            // DOC_ORDER_ID.
            XElement output = Ok(new LabBll().LabInDocOrders(50, "1001", "D1", 1, LabItem()));
            decimal docOrderId = (decimal)output.Element("ReturnValue");
            var order = Rows("SELECT * FROM DOC_ORDER WHERE DOC_ORDER_ID = @p0", docOrderId)[0];
            Assert.Equal("血常规", order["ORDER_NAME"]);
            Assert.Equal(20m, Convert.ToDecimal(order["PRICE"]));
            Assert.Equal("LAB", order["EXE_DEPT_ID"]);
            Assert.Equal("1001", order["SIGN_DOC_ID1"]);
            Assert.Equal(1L, Convert.ToInt64(order["SORT_NO"]));
            Assert.Equal((string)output.Element("OrderMainIdStr"), order["ORDER_MAIN_ID"].ToString());
            Assert.Equal(1, Rows("SELECT * FROM DOC_ORDER_EXTEND WHERE DOC_ORDER_ID = @p0", docOrderId).Count);
            // The message names bed 12 (through BED) and the patient, and is addressed to the
            // stay's ward W1.
            Assert.Equal("[12]床病人[王芳]有新的医嘱!", Rows("SELECT MESSAGE_CONTENT FROM MESSAGE_RECORD WHERE DEPT_ID = 'W1'")[0][0]);
            //未读的新医嘱提示（按 入院ID_18 查找）已有时不再写
            Ok(new LabBll().LabInDocOrders(50, "1001", "D1", 1, LabItem()));
            // After the second call there is still only one message, keyed as stayId_18, here
            // 50_18.
            Assert.Equal("50_18", Assert.Single(Rows("SELECT MESSAGE_CONTENT_ID_VARCHAR FROM MESSAGE_RECORD WHERE DEPT_ID = 'W1'").Cast<System.Data.DataRow>())[0]);
        }

        /// <summary>
        /// DiagnosisInfoStr holds comma-separated id_name pairs. The first id becomes the main
        /// diagnosis and the second the first other diagnosis, with a type 2 log written.
        /// </summary>
        [Fact]
        public void LabInDocOrders_DiagnosisInfoChangesMainAndOtherDiagnoses()
        {
            string xml = Data("OrderId", 200, "Quantity", 1, "Memo", "", "ExeDeptId", "", "BabyId", -1, "DiagnosisInfoStr", "5_肺炎,6_咳嗽");
            // Status 9 writes no ward message, which the empty MESSAGE_RECORD below confirms.
            Ok(new LabBll().LabInDocOrders(50, "1001", "D1", 9, xml));
            Assert.Equal(5L, Convert.ToInt64(Rows("SELECT PAT_MAIN_DIAGNOSE_ID FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 50")[0][0]));
            Assert.Equal("6", Rows("SELECT PAT_IN_OTHER_DIAGNOSE_ID_FIRST FROM PAT_CLINICAN WHERE PAT_IN_HOS_ID = 50")[0][0]);
            Assert.Equal(1, Rows("SELECT * FROM PAT_IN_HOSPITAL_LOG WHERE PAT_IN_HOS_ID = 50 AND LOG_TYPE = 2").Count);
            Assert.Empty(Rows("SELECT * FROM MESSAGE_RECORD"));
        }

        /// <summary>
        /// Unknown user, invalid user and unknown stay are each refused with their own message
        /// before any order is written.
        /// </summary>
        [Fact]
        public void LabInDocOrders_RefusesUnknownOrInvalidStaffAndUnknownPatient()
        {
            Assert.Equal("获取工作人员系统账号信息模型失败！", Fail(new LabBll().LabInDocOrders(50, "7777", "D1", 1, LabItem())));
            Assert.Equal("工作人员系统账号信息已经作废！", Fail(new LabBll().LabInDocOrders(50, "1009", "D1", 1, LabItem())));
            Assert.Equal("获取病人信息失败！", Fail(new LabBll().LabInDocOrders(99, "1001", "D1", 1, LabItem())));
            Assert.Empty(Rows("SELECT * FROM DOC_ORDER"));
        }

        /// <summary>
        /// Status 7 executes and bills at once. Price 0 falls back to the charge item's price of 5,
        /// so 2 × 5 = 10 is billed and added to costs.
        /// </summary>
        [Fact]
        public void LabInOrderForCharge_ExecutesAndBillsTheOrderAndAddsTheDoctorOrder()
        {
            // FlagAddDocOrder 1 also writes a doctor order, with ORDER_SOURCE 21, linked through
            // DOC_ORDER_ID.
            string xml = Data("ChargeId", 300, "Quantity", 2, "Price", 0, "ExeUserSysId", "1002", "FrequencyId", 2, "FlagAddDocOrder", 1);
            XElement output = Ok(new LabBll().LabInOrderForCharge(50, "1001", "D1", 7, xml));
            decimal inOrderId = (decimal)output.Element("ReturnValue");
            var order = Rows("SELECT * FROM IN_ORDER WHERE IN_ORDER_ID = @p0", inOrderId)[0];
            Assert.Equal(7L, Convert.ToInt64(order["ORDER_STATUS"]));
            // The executing department is taken from the charging user 1002's department N1, not
            // from the doctor's D1.
            Assert.Equal("N1", order["EXE_DEPT_ID"]);
            var bill = Rows("SELECT * FROM IN_BILL_RECORD WHERE IN_ORDER_ID = @p0", inOrderId)[0];
            Assert.Equal(10m, Convert.ToDecimal(bill["AMOUNT"]));
            Assert.Equal("静脉采血", bill["CHARGE_PRICE_NAME"]);
            Assert.Equal(10m, Convert.ToDecimal(Rows("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 50")[0][0]));
            Assert.Equal(111L, Convert.ToInt64(Rows("SELECT TRACK_TYPE FROM ORDER_TRACK WHERE ORDER_ID = @p0", inOrderId)[0][0]));
            // PLAN_TIMES 2 comes from frequency 2's DAY_TIMES.
            Assert.Equal(2L, Convert.ToInt64(Rows("SELECT PLAN_TIMES FROM ORDER_PRE_EXEC WHERE IN_ORDER_ID = @p0", inOrderId)[0][0]));
            var doc = Rows("SELECT * FROM DOC_ORDER WHERE ORDER_SOURCE = 21")[0];
            Assert.Equal(doc["DOC_ORDER_ID"].ToString(), order["DOC_ORDER_ID"].ToString());
        }

        /// <summary>
        /// A prepay shortfall on stay 51 (10 charged against 0 prepaid) fails and leaves no order
        /// or bill behind.
        /// </summary>
        [Fact]
        public void LabInOrderForCharge_PrepayShortRollsEverythingBack()
        {
            string xml = Data("ChargeId", 300, "Quantity", 2, "Price", 0, "ExeUserSysId", "1002");
            Assert.Equal("患者 [13]床 李强 费用不足，不能执行项目！", Fail(new LabBll().LabInOrderForCharge(51, "1001", "D1", 7, xml)));
            Assert.Empty(Rows("SELECT * FROM IN_ORDER"));
            Assert.Empty(Rows("SELECT * FROM IN_BILL_RECORD"));
            // An empty ExeUserSysId is refused with its own message.
            string noCharger = Data("ChargeId", 300, "Quantity", 2, "Price", 0, "ExeUserSysId", "");
            Assert.Equal("计费人员不能为空或者NULL！", Fail(new LabBll().LabInOrderForCharge(50, "1001", "D1", 7, noCharger)));
        }

        /// <summary>
        /// Status 4 records the order at the given price of 6 without billing it.
        /// </summary>
        [Fact]
        public void LabInOrderForCharge_NotExecutedOnlyRecordsTheOrder()
        {
            string xml = Data("ChargeId", 300, "Quantity", 3, "Price", 6, "ExeUserSysId", "1002");
            decimal inOrderId = (decimal)Ok(new LabBll().LabInOrderForCharge(51, "1001", "D1", 4, xml)).Element("ReturnValue");
            Assert.Equal(6m, Convert.ToDecimal(Rows("SELECT PRICE FROM IN_ORDER WHERE IN_ORDER_ID = @p0", inOrderId)[0][0]));
            Assert.Empty(Rows("SELECT * FROM IN_BILL_RECORD"));
        }

        /// <summary>
        /// Writes a drug doctor order. DRUG_ID is resolved from price 410 through spec 420,
        /// ORDER_PROP is 1, and the name is taken from OrderName.
        /// </summary>
        [Fact]
        public void DrugInDocOrder_WritesTheDrugOrder()
        {
            XElement output = Ok(new LabBll().DrugInDocOrder(50, "1001", "D1", 1, DrugOrder()));
            var order = Rows("SELECT * FROM DOC_ORDER")[0];
            // ReturnValue is a brace list of the new ORDER_MAIN_ID and DOC_ORDER_ID.
            Assert.Equal("[{OrderMainId:" + order["ORDER_MAIN_ID"] + ",DocOrderId:" + order["DOC_ORDER_ID"] + "}]", (string)output.Element("ReturnValue"));
            Assert.Equal(400L, Convert.ToInt64(order["DRUG_ID"]));
            Assert.Equal(1L, Convert.ToInt64(order["ORDER_PROP"]));
            Assert.Equal("阿莫西林胶囊", order["ORDER_NAME"]);
            // Swapping OrderId for 999, which has no DRUG_PRICE row, fails on the price lookup.
            Assert.Equal("获取药品价格信息失败！", Fail(new LabBll().DrugInDocOrder(50, "1001", "D1", 1, DrugOrder().Replace("<OrderId>410", "<OrderId>999"))));
        }

        /// <summary>
        /// FlagContinued 1 is stored as a true FLAG_CONTINUED.
        /// </summary>
        [Fact]
        public void DrugInDocOrder_TakesTheContinuedFlagAsOne()
        {
            Ok(new LabBll().DrugInDocOrder(50, "1001", "D1", 1, DrugOrder().Replace("</data>", "<FlagContinued>1</FlagContinued></data>")));
            Assert.True(Convert.ToBoolean(Rows("SELECT FLAG_CONTINUED FROM DOC_ORDER")[0][0]));
        }

        /// <summary>
        /// Two lab items in one root become two groups, each with its own ORDER_MAIN_ID, with sort
        /// numbers 1 and 2. Both kinds of id come back comma-joined.
        /// </summary>
        [Fact]
        public void LabInDocOrdersForGroup_WritesEachItemAsItsOwnGroup()
        {
            XElement output = Ok(new LabBll().LabInDocOrdersForGroup(50, "1001", "D1", 9, Root(LabItem(), LabItem())));
            var orders = Rows("SELECT DOC_ORDER_ID, ORDER_MAIN_ID, SORT_NO FROM DOC_ORDER ORDER BY DOC_ORDER_ID");
            Assert.Equal(2, orders.Count);
            Assert.Equal(orders[0][0] + "," + orders[1][0], (string)output.Element("ReturnValue"));
            Assert.Equal(orders[0][1] + "," + orders[1][1], (string)output.Element("OrderMainIdStr"));
            Assert.Equal(2L, Convert.ToInt64(orders[1][2]));
        }

        /// <summary>
        /// Two drug items in one root share one ORDER_MAIN_ID, which is returned, and each gets its
        /// own extend row.
        /// </summary>
        [Fact]
        public void DrugInDocOrderForGroup_WritesTheDrugsInOneGroup()
        {
            XElement output = Ok(new LabBll().DrugInDocOrderForGroup(50, "1001", "D1", 9, Root(DrugOrder(), DrugOrder())));
            var orders = Rows("SELECT DISTINCT ORDER_MAIN_ID FROM DOC_ORDER");
            Assert.Single(orders);
            Assert.Equal(orders[0][0].ToString(), (string)output.Element("ReturnValue"));
            Assert.Equal(2, Rows("SELECT * FROM DOC_ORDER_EXTEND").Count);
        }

        /// <summary>
        /// 如宿主：经 LABService.LABInOrders，调用结束时回滚丢下的事务
        /// </summary>
        private static string ByHost(string busiCode, params string[] datas)
        {
            // This goes through LABService with the busiCode, stay 50, doctor 1001 and status 7.
            string answer = new LABService().LABInOrders(busiCode, 50, "1001", "D1", 7, Root(datas));
            // This rolls back the transaction left open by a failed call, so that a partly written
            // batch does not remain in the database for the assertions.
            ZYUtilTools.Transfer.RollbackAbandoned();
            return answer;
        }

        /// <summary>
        /// Busi code 6 executes and bills a drug at 12.5 × 2 = 25, at status 7, and echoes the new
        /// in-order id in chargeIdVsOrderIdList.
        /// </summary>
        [Fact]
        public void LabInOrderForDrug_InHospitalPatientGetsTheDrugExecutedAndBilled()
        {
            XElement output = Ok(ByHost("6", Drug()));
            decimal inOrderId = (decimal)output.Element("ReturnValue");
            Assert.Equal(inOrderId.ToString(), (string)output.Element("chargeIdVsOrderIdList").Element("chargeIdVsOrderId").Element("inOrderId"));
            var order = Rows("SELECT * FROM IN_ORDER WHERE IN_ORDER_ID = @p0", inOrderId)[0];
            Assert.Equal("阿莫西林", order["ORDER_NAME"]);
            Assert.Equal(7L, Convert.ToInt64(order["ORDER_STATUS"]));
            Assert.Equal(25m, Convert.ToDecimal(Rows("SELECT AMOUNT FROM IN_BILL_RECORD WHERE IN_ORDER_ID = @p0", inOrderId)[0][0]));
            Assert.Equal(25m, Convert.ToDecimal(Rows("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 50")[0][0]));
            // The second item's charger 1009 is invalid. The whole call fails, and only the first
            // test's order remains, so the first item of this batch was not kept.
            Assert.Equal("计费人员系统账号信息已经作废！", Fail(ByHost("6", Drug(), Drug().Replace(">1002<", ">1009<"))));
            Assert.Single(Rows("SELECT * FROM IN_ORDER"));
        }

        /// <summary>
        /// Each item is billed and tracked (type 111). An item's HVBarCode is echoed only on its
        /// own pair. 1 × 5 + 4 × 5 = 25 is billed.
        /// </summary>
        [Fact]
        public void LabInOrdersForCharge_WritesEveryItemAndEchoesTheBarCodes()
        {
            string item = Data("ChargeId", 300, "Quantity", 1, "Price", 0, "ExeUserSysId", "1002", "HVBarCode", "HV01");
            XElement output = Ok(new LabBll().LabInOrdersForCharge(50, "1001", "D1", 7, Root(item, Data("ChargeId", 300, "Quantity", 4, "Price", 0, "ExeUserSysId", "1002"))));
            var pairs = output.Element("ReturnValue").Element("chargeIdVsOrderIdList").Elements("chargeIdVsOrderId").ToList();
            Assert.Equal(2, pairs.Count);
            Assert.Equal("HV01", (string)pairs[0].Element("HVBarCode"));
            Assert.Null(pairs[1].Element("HVBarCode"));
            Assert.Equal(25m, Convert.ToDecimal(Rows("SELECT SUM(AMOUNT) FROM IN_BILL_RECORD WHERE PAT_IN_HOS_ID = 50")[0][0]));
            Assert.Equal(2, Rows("SELECT * FROM ORDER_TRACK WHERE TRACK_TYPE = 111").Count);
        }

        /// <summary>
        /// Busi code 8 also returns each pair's charge id and the id of the bill written for that
        /// in-order.
        /// </summary>
        [Fact]
        public void LabInOrderForDrug_Old_ReturnsTheBillOfEachOrder()
        {
            // Only the first pair is read, since one drug item was sent.
            XElement output = Ok(ByHost("8", Drug()));
            XElement pair = output.Element("chargeIdVsOrderIdList").Element("chargeIdVsOrderId");
            Assert.Equal("410", (string)pair.Element("chargeId"));
            Assert.Equal(Rows("SELECT IN_BILL_ID FROM IN_BILL_RECORD WHERE IN_ORDER_ID = @p0", (string)pair.Element("inOrderId"))[0][0].ToString(), (string)pair.Element("inBillId"));
            // As with code 6, an invalid charger in the second item fails the call and keeps no
            // order from it.
            Assert.Equal("计费人员系统账号信息已经作废！", Fail(ByHost("8", Drug(), Drug().Replace(">1002<", ">1009<"))));
            Assert.Single(Rows("SELECT * FROM IN_ORDER"));
        }

        /// <summary>
        /// Signing main order 911 sets only doc order 901 to status 1, with signer 1001. It writes
        /// one message keyed by the stay id 50.
        /// </summary>
        [Fact]
        public void LABInOrdersSign_SignsTheOrdersAndTellsTheWard()
        {
            DocOrder(901, 911);
            DocOrder(902, 912);
            Ok(new LabBll().LABInOrdersSign("911", "1001", 50, ""));
            // Ordered by id, 901 is signed (1) and 902 stays staged (9).
            Assert.Equal("1,9", string.Join(",", Rows("SELECT ORDER_STATUS FROM DOC_ORDER ORDER BY DOC_ORDER_ID").Cast<System.Data.DataRow>().Select(r => r[0])));
            Assert.Equal("1001", Rows("SELECT SIGN_DOC_ID1 FROM DOC_ORDER WHERE DOC_ORDER_ID = 901")[0][0]);
            Assert.Single(Rows("SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_CONTENT_ID_VARCHAR = '50'"));
            // An empty main-id string has nothing to sign.
            Assert.Equal("没有要签名的医嘱信息！", Fail(new LabBll().LABInOrdersSign("", "1001", 50, "")));
        }

        /// <summary>
        /// With IsCheckEnoughtCharge 1, the 20 order on stay 51 (prepay 0) is refused, and the
        /// order stays at status 9.
        /// </summary>
        [Fact]
        public void LABInOrdersSign_ChecksThePrepayWhenAsked()
        {
            DocOrder(901, 911, 2, 20, 51);
            Assert.Contains("不足", Fail(new LabBll().LABInOrdersSign("911", "1001", 51, "<root><IsCheckEnoughtCharge>1</IsCheckEnoughtCharge></root>")));
            Assert.Equal(9L, Convert.ToInt64(Rows("SELECT ORDER_STATUS FROM DOC_ORDER")[0][0]));
        }

        /// <summary>
        /// Signs every staged order of the given type (2), leaving type 1 unsigned.
        /// </summary>
        [Fact]
        public void LABInOrdersSignAll_SignsOneOrderType()
        {
            DocOrder(901, 911, 1);
            DocOrder(902, 912, 2);
            Ok(new LabBll().LABInOrdersSignAll(2, "1001", 50, ""));
            Assert.Equal(1L, Convert.ToInt64(Rows("SELECT ORDER_STATUS FROM DOC_ORDER WHERE DOC_ORDER_ID = 902")[0][0]));
            Assert.Equal(9L, Convert.ToInt64(Rows("SELECT ORDER_STATUS FROM DOC_ORDER WHERE DOC_ORDER_ID = 901")[0][0]));
            // Type 5 is refused as a wrong order type.
            Assert.Equal("医嘱类型错误，全部签名失败！", Fail(new LabBll().LABInOrdersSignAll(5, "1001", 50, "")));
            // After the first call no type 2 order is left staged, so signing all again fails.
            Assert.Equal("医嘱全部签名失败！", Fail(new LabBll().LABInOrdersSignAll(2, "1001", 50, "")));
        }

        /// <summary>
        /// The order gets a track of type 0 and an extend row of request type 8. The diagnosis
        /// string 7_... sets main diagnosis 7.
        /// </summary>
        [Fact]
        public void LabInDocOrdersMcu_WritesOrdersTrackAndDiagnosis()
        {
            XElement output = Ok(new LabBll().LabInDocOrdersMcu(50, "1001", "D1", "7_高血压", 1, Root(LabItem())));
            decimal docOrderId = (decimal)output.Element("ReturnValue");
            Assert.Equal(0L, Convert.ToInt64(Rows("SELECT TRACK_TYPE FROM ORDER_TRACK WHERE ORDER_ID = @p0", docOrderId)[0][0]));
            Assert.Equal(8L, Convert.ToInt64(Rows("SELECT REQUEST_TYPE FROM DOC_ORDER_EXTEND WHERE DOC_ORDER_ID = @p0", docOrderId)[0][0]));
            Assert.Equal(7L, Convert.ToInt64(Rows("SELECT PAT_MAIN_DIAGNOSE_ID FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 50")[0][0]));
        }

        /// <summary>
        /// Flag "1" marks the order invalid and keeps the row, while "0" deletes it. Deleting 912
        /// again finds no row and fails.
        /// </summary>
        [Fact]
        public void LABInOrdersDel_InvalidatesOrDeletes()
        {
            DocOrder(901, 911);
            DocOrder(902, 912);
            Ok(new LabBll().LABInOrdersDel("911", 50, "1", "1001", ""));
            Ok(new LabBll().LABInOrdersDel("912", 50, "0", "1001", ""));
            Assert.True(Convert.ToBoolean(Rows("SELECT FLAG_INVALID FROM DOC_ORDER WHERE DOC_ORDER_ID = 901")[0][0]));
            Assert.Empty(Rows("SELECT * FROM DOC_ORDER WHERE DOC_ORDER_ID = 902"));
            Assert.Equal("删除医嘱失败！", Fail(new LabBll().LABInOrdersDel("912", 50, "0", "1001", "")));
            Assert.Equal("没有要删除的医嘱信息！", Fail(new LabBll().LABInOrdersDel("", 50, "0", "1001", "")));
        }

        /// <summary>
        /// Stopping records STOP_TYPE 1, the given StopDateTime and the stopping doctor. Cancelling
        /// resets STOP_TYPE to 0.
        /// </summary>
        [Fact]
        public void LABInOrdersStopAndCancelStop()
        {
            DocOrder(901, 911);
            Ok(new LabBll().LABInOrdersStop("911", 50, "1001", "<data><StopDateTime>2026-01-02 08:00:00</StopDateTime></data>"));
            var order = Rows("SELECT * FROM DOC_ORDER")[0];
            Assert.Equal(1L, Convert.ToInt64(order["STOP_TYPE"]));
            Assert.Equal(new DateTime(2026, 1, 2, 8, 0, 0), Convert.ToDateTime(order["STOP_TIME"]));
            Assert.Equal("1001", order["STOP_DOC_ID"]);
            Ok(new LabBll().LABInOrdersCancelStop("911", 50, "1001", ""));
            Assert.Equal(0L, Convert.ToInt64(Rows("SELECT STOP_TYPE FROM DOC_ORDER")[0][0]));
            // A second cancel fails once the order is no longer stopped. Stopping unknown main
            // order 99 fails as well.
            Assert.Equal("取消停止医嘱失败！", Fail(new LabBll().LABInOrdersCancelStop("911", 50, "1001", "")));
            Assert.Equal("停止医嘱失败！", Fail(new LabBll().LABInOrdersStop("99", 50, "1001", "")));
        }

        /// <summary>
        /// Copy lists the group with the dictionary's current price of 20 rather than the stored
        /// 15, along with the frequency name.
        /// </summary>
        [Fact]
        public void LABInOrdersCopy_ListsTheGroupAtTheCurrentPrice()
        {
            DocOrder(901, 911, 2, 15);
            string value = (string)Ok(new LabBll().LABInOrdersCopy("911", 50, "1001", "")).Element("ReturnValue");
            Assert.Contains("OrderName:'血常规'", value);
            Assert.Contains("Price:'20'", value);
            Assert.Contains("FrequencyName:'bid'", value);
            // Main order 912 has no rows, so nothing is copied.
            Assert.Equal("未获取到医嘱信息，复制失败！", Fail(new LabBll().LABInOrdersCopy("912", 50, "1001", "")));
        }

        /// <summary>
        /// The list must stay valid JSON. A single quote in the name comes back as ’, so
        /// JArray.Parse succeeds.
        /// </summary>
        [Fact]
        public void LABInOrdersCopy_ListIsReadableWithAQuoteInTheNameAndNoFirstExecutionTime()
        {
            DocOrder(901, 911);
            // In SQL, '' inside the literal stores one single quote.
            Exec("UPDATE DOC_ORDER SET ORDER_NAME = '5''-核苷酸酶'");
            string value = (string)Ok(new LabBll().LABInOrdersCopy("911", 50, "1001", "")).Element("ReturnValue");
            Assert.Equal("5’-核苷酸酶", (string)Newtonsoft.Json.Linq.JArray.Parse(value)[0]["OrderName"]);
        }

        /// <summary>
        /// Of the two rows in group 911, 901 is invalid, so the paste takes SPEED 40 from the valid
        /// row 902.
        /// </summary>
        [Fact]
        public void LABInOrdersPaste_TakesTheSpeedOfTheValidRow()
        {
            Exec("INSERT INTO SPEED_UNIT (SPEED_UNIT_NAME, PARAM_VALUE) VALUES ('滴/分', 1)");
            DocOrder(901, 911);
            DocOrder(902, 911);
            Exec("UPDATE DOC_ORDER SET FLAG_INVALID = 1 WHERE DOC_ORDER_ID = 901");
            Exec("UPDATE DOC_ORDER SET SPEED = 40, SPEED_TEXT = '40滴/分' WHERE DOC_ORDER_ID = 902");
            Ok(new LabBll().LABInOrdersPaste("911", "1001", 50, 51, "0", "<data><OldBabyId>-1</OldBabyId><NewBabyId>-1</NewBabyId></data>"));
            Assert.Equal(40m, Convert.ToDecimal(Rows("SELECT SPEED FROM DOC_ORDER WHERE PAT_IN_HOS_ID = 51")[0][0]));
        }

        /// <summary>
        /// Pasting 911 from stay 50 to 51 writes a new group with ORDER_SOURCE 12 and status 0.
        /// IN_PAT_ID becomes 51's patient 9, and ORDER_MAIN_ID is a new one rather than 911.
        /// </summary>
        [Fact]
        public void LABInOrdersPaste_CopiesToAnotherPatientAsANewGroup()
        {
            DocOrder(901, 911);
            Ok(new LabBll().LABInOrdersPaste("911", "1001", 50, 51, "0", "<data><OldBabyId>-1</OldBabyId><NewBabyId>-1</NewBabyId></data>"));
            var order = Rows("SELECT * FROM DOC_ORDER WHERE PAT_IN_HOS_ID = 51")[0];
            Assert.Equal(12L, Convert.ToInt64(order["ORDER_SOURCE"]));
            Assert.Equal(0L, Convert.ToInt64(order["ORDER_STATUS"]));
            Assert.Equal(9L, Convert.ToInt64(order["IN_PAT_ID"]));
            Assert.NotEqual(911L, Convert.ToInt64(order["ORDER_MAIN_ID"]));
            // Main order 912 does not exist, so there is nothing to paste.
            Assert.Equal("没有符合条件的复制医嘱！", Fail(new LabBll().LABInOrdersPaste("912", "1001", 50, 51, "0", "<data><OldBabyId>-1</OldBabyId><NewBabyId>-1</NewBabyId></data>")));
        }
    }
}
