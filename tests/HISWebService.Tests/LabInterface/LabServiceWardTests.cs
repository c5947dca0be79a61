/*
 * Exercises LABService's ward-nurse and interface entry points against the shared test database.
 * Each test seeds rows with Exec, calls one service method, parses its XML or JSON answer, and
 * reads the tables back with Rows and Scalar to check what was written. The constructor runs for
 * every test and seeds inpatient admission 50 on bed 12 of ward WD1, its outpatient record 5,
 * staff accounts 3001 and 3003, and the departments the services look up. MobileDoctorServer is
 * started once per process through a static flag. Several tests read the messages it received for
 * patInHosId 50 to confirm that a push went out.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using HISWebService.LabInterface;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HISWebService.Tests.LabInterface
{
    /// <summary>
    /// LABService 的护士站与接口业务：抄转与退回医生医嘱、取消退费申请、执行记录、用法频次与选项目、退费重计费、病区费用、核酸检测，
    /// 以及 LABService 自己做的（接口日志、未接业务的空应答）
    /// </summary>
    public class LabServiceWardTests : TestDatabase
    {
        /// <summary>
        /// Static because xUnit builds a new class instance for every test. An instance field would
        /// be false each time, and the constructor would try to start the server again.
        /// </summary>
        private static bool stubStarted;

        public LabServiceWardTests()
        {
            if (!stubStarted)
            {
                Stubs.MobileDoctor.MobileDoctorServer.Start();
                stubStarted = true;
            }
            // Account 3001 sits in ward department W1 and is passed as the operating nurse
            // throughout. Account 3003 sits in D1 and is the ordering doctor whose name and
            // department the answers are expected to show.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('3001', '3001', 'W1', 'H1'), ('3003', '3003', 'D1', 'H1')");
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('3003', '张医生'), ('3001', '李护士')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, HOSPITAL_ID) VALUES ('W1', '内科病区', 'H1'), ('D1', '内科', 'H1'), ('LAB', '检验科', 'H1'), ('PH', '门诊药房', 'H1')");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX) VALUES (8, 5, '王芳', 2)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, CHARGE_CLASS_ID) VALUES (5, 'C005', '王芳', 1)");
            // Admission 50 uses BED_ID 3, which the BED row below maps to bed number 12; the
            // answers report that number, not the id. TOTAL_COSTS starts at 20 so the refund test
            // can check that re-billing leaves it unchanged.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, HOSPITAL_ID, PAT_WARD_ID, BED_ID, CHARGE_CLASS_ID, PAT_IN_STATUS,"
                + " TOTAL_PREPAY, TOTAL_COSTS, PAT_AGE, PAT_IN_TIME) VALUES (50, 'Z50', 8, 'H1', 'WD1', 3, 1, 1, 1000, 20, '30岁', '2026-01-02 08:00:00')");
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO) VALUES (3, 'WD1', '12')");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME) VALUES (1, '自费')");
        }

        /// <summary>
        /// Parses a service answer and returns its root element. Parsing fails on an answer that
        /// has no root element, which is why the last test compares such answers as raw strings
        /// instead.
        /// </summary>
        private static XElement Root(string answer)
        {
            return XDocument.Parse(answer).Root;
        }

        /// <summary>
        /// Takes row 0, column 0 of the query result, so it assumes the query returns at least one
        /// row.
        /// </summary>
        private static object Scalar(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        /// <summary>
        /// 一条医生医嘱（检验 300，诊疗、临时）
        /// </summary>
        private static void DocOrder(int docOrderId, int mainId, int orderStatus, int copied = 0, int orderSpecial = 3001)
        {
            // Every order gets the same fixed values: admission 50, order id 300, class 4, price
            // 20, ordering doctor 3003 in D1 and execution in LAB. Only the row id, ORDER_MAIN_ID,
            // ORDER_STATUS, FLAG_COPY_SIGN and ORDER_SPECIAL vary. Arguments bind by position as
            // @p0 to @p4, so orderSpecial is @p4 even though it appears earlier in the VALUES list
            // than @p2 and @p3.
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, ORDER_MAIN_ID, ORDER_NO, ORDER_ID, ORDER_CLASS_ID, ORDER_CLASS_NAME,"
                + " ORDER_SPECIAL, ORDER_TYPE, ORDER_PROP, ORDER_SOURCE, ORDER_NAME, ORDER_TEXT, ORDER_SHOW, PRICE, DRUG_SPEC_ID, DRUG_CHARGE_TYPE, QUANTITY, DOSAGE,"
                + " DURATION_INTERVAL_TIMESPAN_ID, ORDER_DEPT_ID, ORDER_DOC_ID, ORDER_STATUS, RELATION_ORDER_MAIN_ID, SPECIAL_STATUS, SPECIAL_TYPE, SPEED, EXE_DEPT_ID,"
                + " SELF_BURDEN_RATIO, PAIRS, USAGE_ID, FREQUENCY_ID, SKIN_TEST, SKIN_TEST_TYPE_ID, FLAG_COPY_SIGN, INSERT_TIME) VALUES (@p0, 50, 8, 'H1', @p1, 1, 300,"
                + " 4, '检验', @p4, 2, 2, 2, '血常规', '', '血常规', 20, -1, -1, 1, -1, -1, 'D1', '3003', @p2, -1, 0, 0, 0, 'LAB', 100, 0, -1, -1, -1, -1, @p3,"
                + " datetime('now','localtime'))", docOrderId, mainId, orderStatus, copied, orderSpecial);
        }

        [Fact]
        public void NurseCopiesTheNewDoctorOrdersAndTheRequestedStops()
        {
            // Order 600 is new, with status 1, not yet copied, and ORDER_SPECIAL 10001. Order 601
            // is already copied (FLAG_COPY_SIGN 1) and is then given a stop request, with
            // nurse-side order 701 linked to it.
            DocOrder(600, 60, 1, 0, 10001);
            DocOrder(601, 61, 1, 1);
            Exec("UPDATE DOC_ORDER SET STOP_TYPE = 1, STOP_DOC_ID = '3003', STOP_TIME = '2026-01-05 10:00:00' WHERE DOC_ORDER_ID = 601");
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, DOC_ORDER_ID, ORDER_STATUS) VALUES (701, 50, 601, 3)");
            // A pending class-1 message for ward WD1 keyed '50_18'. After the copy, its status is
            // expected to move from '1' to '2'.
            Exec("INSERT INTO MESSAGE_RECORD (MESSAGE_CLASS_ID, DEPT_ID, MESSAGE_CONTENT_ID_VARCHAR, MESSAGE_STATUS) VALUES (1, 'WD1', '50_18', '1')");
            XElement patient = Root(new LABService().GetInPatForCopyDocOrder("WD1", "3001")).Element("InPatList").Element("InPatInfo");
            Assert.Equal("50", (string)patient.Element("patInHosId"));
            Assert.Equal("12", (string)patient.Element("patBedNo"));
            // Only 600 may be offered, because 601 is already copied. Assert.Single fails if a
            // copied order leaks into the list.
            XElement list = Root(new LABService().NurseCopyDocOrderService("50", "WD1", "", "3001")).Element("InOrderList");
            Assert.Equal("600", (string)Assert.Single(list.Elements("InOrderInfo")).Element("docOrderId"));
            // Rebuilds the offered rows as <root><data>...</data></root>, renaming each
            // InOrderInfo to data and keeping its child elements. This is the shape
            // DoCopyDocOrderService takes as its last argument.
            string inValue = "<root>" + string.Concat(list.Elements("InOrderInfo").Select(e => new XElement("data", e.Elements()).ToString())) + "</root>";

            // Among the arguments are 601, the order whose stop is confirmed, and 60, the main id
            // of the order being copied. The remaining arguments are zeros or empty, and result
            // '1' is the success answer.
            Assert.Equal("1", (string)Root(new LABService().DoCopyDocOrderService("0", "0", "0", "0", "601", "50", "60", "", "0", "", "WD1", "3001", inValue))
                .Element("result"));
            // The copy creates an IN_ORDER row for doctor order 600, signed by nurse 3001, and
            // links it back to 600 through IN_ORDER_EXTEND.
            var order = Rows("SELECT * FROM IN_ORDER WHERE DOC_ORDER_ID = 600")[0];
            Assert.Equal("血常规", order["ORDER_NAME"]);
            Assert.Equal("3001", order["SIGN_NURSE_ID"]);
            Assert.Equal(600L, Scalar("SELECT DOC_ORDER_ID FROM IN_ORDER_EXTEND WHERE IN_ORDER_ID = @p0", order["IN_ORDER_ID"]));
            // Each doctor order gets its own flag: FLAG_COPY_SIGN on 600 for the copy and
            // FLAG_COPY_STOP on 601 for the confirmed stop. The linked IN_ORDER 701 records 3001
            // as the stopping nurse.
            Assert.Equal(true, Scalar("SELECT FLAG_COPY_SIGN FROM DOC_ORDER WHERE DOC_ORDER_ID = 600"));
            Assert.Equal("3001", Scalar("SELECT STOP_NURSE_ID FROM IN_ORDER WHERE IN_ORDER_ID = 701"));
            Assert.Equal(true, Scalar("SELECT FLAG_COPY_STOP FROM DOC_ORDER WHERE DOC_ORDER_ID = 601"));
            Assert.Equal("2", Scalar("SELECT MESSAGE_STATUS FROM MESSAGE_RECORD"));
            // The push for admission 50 must contain the quoted code 160006.
            Assert.Contains("\"160006\"", Stubs.MobileDoctor.MobileDoctorServer.Messages("{\"patInHosId\":\"50\"}"));

            // Nothing is pending after the copy, so each of the three entry points now answers
            // with its own ErrMsg. The last call also shows that an empty <root /> is refused.
            Assert.Equal("没有待超转医嘱的患者", (string)Root(new LABService().GetInPatForCopyDocOrder("WD1", "3001")).Element("ErrMsg"));
            Assert.Equal("获取医生未超转医嘱失败！", (string)Root(new LABService().NurseCopyDocOrderService("50", "WD1", "", "3001")).Element("ErrMsg"));
            Assert.Equal("没有要添加的医嘱", (string)Root(new LABService().DoCopyDocOrderService("0", "0", "0", "0", "", "50", "", "", "0", "", "WD1", "3001", "<root />"))
                .Element("ErrMsg"));
        }

        [Fact]
        public void BackDocOrderService_SendsTheOrdersBackToTheDoctor()
        {
            // Mains 61 and 62 start in statuses 1 and 18, and both are sent back in one call with
            // the reason text.
            DocOrder(610, 61, 1);
            DocOrder(611, 62, 18);
            // Two class-1 ward messages for admission 50, keyed '50_18' and '50'. The back call is
            // expected to remove both.
            Exec("INSERT INTO MESSAGE_RECORD (MESSAGE_CLASS_ID, DEPT_ID, MESSAGE_CONTENT_ID_VARCHAR, MESSAGE_STATUS) VALUES (1, 'WD1', '50_18', '1'), (1, 'WD1', '50', '1')");
            Assert.Equal("1", (string)Root(new LABService().BackDocOrderService("61,62", "剂量不对", "3001")).Element("result"));
            // Both orders end with ORDER_STATUS 9 and the reason in MEMO2, but BACK_STATUS
            // differs. It is 1 for the order that was in status 1 and 2 for the one that was in
            // status 18.
            var orders = Rows("SELECT ORDER_STATUS, BACK_STATUS, MEMO2 FROM DOC_ORDER ORDER BY DOC_ORDER_ID");
            Assert.Equal("9:1:剂量不对,9:2:剂量不对", string.Join(",", orders.Cast<System.Data.DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2])));
            // One class-3 message goes to the ordering doctor's account 3003, with the bed number
            // and patient name in its text.
            var message = Rows("SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = 3")[0];
            Assert.Equal("3003", message["USER_SYS_ID"]);
            Assert.Equal("[12]床病人[王芳]有医嘱被打回!", message["MESSAGE_CONTENT"]);
            Assert.Empty(Rows("SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = 1"));
            // Polls up to 50 times at 100 ms intervals, about 5 seconds in all, until a message
            // mentioning BackDocOrder appears. If none arrives, the loop simply ends and the next
            // assertion fails.
            for (int i = 0; i < 50 && !Stubs.MobileDoctor.MobileDoctorServer.Messages("{\"patInHosId\":\"50\"}").Contains("BackDocOrder"); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("\"orderMainId\":\"62\"", Stubs.MobileDoctor.MobileDoctorServer.Messages("{\"patInHosId\":\"50\"}"));
            // Main 61 is now in status 9, so sending it back again is refused. Main 69 has no
            // orders, and an empty list is refused with its own message.
            Assert.Equal("医嘱已抄转或不存在，不能退回！", (string)Root(new LABService().BackDocOrderService("61", "", "3001")).Element("ErrMsg"));
            Assert.Equal("获取医生医嘱信息失败！", (string)Root(new LABService().BackDocOrderService("69", "", "3001")).Element("ErrMsg"));
            Assert.Equal("医嘱参数不能为空！", (string)Root(new LABService().BackDocOrderService("", "", "3001")).Element("ErrMsg"));
        }

        [Fact]
        public void BackDocOrderService_AddsNoRejectMessageWhileTheDoctorHasOneOnThePatient()
        {
            DocOrder(610, 61, 1);
            // A class-3 message for doctor 3003 on admission 50 already exists, keyed '3003_50_1'.
            Exec("INSERT INTO MESSAGE_RECORD (MESSAGE_CLASS_ID, DEPT_ID, USER_SYS_ID, MESSAGE_CONTENT_ID_VARCHAR, MESSAGE_STATUS) VALUES (3, 'D1', '3003', '3003_50_1', '1')");
            Assert.Equal("1", (string)Root(new LABService().BackDocOrderService("61", "", "3001")).Element("result"));
            // After the back call, that message is still the only class-3 row and keeps its key,
            // so no second reject message is added.
            Assert.Equal("3003_50_1", Scalar("SELECT MESSAGE_CONTENT_ID_VARCHAR FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = 3"));
            Assert.Single(Rows("SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_CLASS_ID = 3"));
        }

        [Fact]
        public void CancelBackCost_DropsTheRequestsNotYetRefunded()
        {
            // Requests are in statuses 3, 7 and 6. After cancelling all three, only 81 remains, so
            // the requests in statuses 3 and 6 are removed and the one in status 7 is kept.
            Exec("INSERT INTO IN_REFUND_RECORD (REFUND_ID, PAT_IN_HOS_ID, REFUND_STATUS) VALUES (80, 50, 3), (81, 50, 7), (82, 50, 6)");
            Assert.Equal("1", (string)Root(new LABService().CancelBackCost("80,81,82", "3001")).Element("result"));
            Assert.Equal(81L, Scalar("SELECT REFUND_ID FROM IN_REFUND_RECORD"));
            // Cancelling only the kept request answers result '0'.
            Assert.Equal("0", (string)Root(new LABService().CancelBackCost("81", "3001")).Element("result"));
            Assert.Equal("退费申请id参数不能为空！", (string)Root(new LABService().CancelBackCost("", "3001")).Element("ErrMsg"));
        }

        [Fact]
        public void LABOrderExecRecord_RecordsTheExecutionOfAnOutpatientLabOrder()
        {
            // The execution arrives as one <data> element. MainOrderId 90 becomes MAIN_ORDER_ID,
            // the operator 3001 becomes EXEC_NURSE_ID, and with FlagFinish 1 the ExecTime becomes
            // FINISH_TIME.
            XElement output = Root(new LABService().LABOrderExecRecord("1", "3001",
                "<data><OutPatId>5</OutPatId><MainOrderId>90</MainOrderId><OrderMainId>91</OrderMainId><ExecDeptId>LAB</ExecDeptId>"
                + "<ExecRecordStatusName>穿刺</ExecRecordStatusName><FlagFinish>1</FlagFinish><ExeTimes>2</ExeTimes><ExecTime>2026-01-05 10:00:00</ExecTime></data>"));
            // ReturnValue echoes OrderMainId 91.
            Assert.Equal("91", (string)output.Element("ReturnValue"));
            var record = Rows("SELECT * FROM ORDER_EXEC_RECORD")[0];
            Assert.Equal(90L, record["MAIN_ORDER_ID"]);
            // The stored status name is not the ExecRecordStatusName that was sent, so the service
            // sets this column itself.
            Assert.Equal("正在输液", record["EXEC_RECORD_STATUS_NAME"]);
            Assert.Equal("3001", record["EXEC_NURSE_ID"]);
            Assert.Equal("2026-01-05 10:00:00", record["FINISH_TIME"]);
            // The call is logged under the method name LABOutOrders, not under LABOrderExecRecord.
            Assert.Equal("LABOutOrders", Scalar("SELECT METHOD_NAME FROM HIS_INTERFACE_CALL_LOG"));
            // A missing ExeTimes and a missing MainOrderId each produce their own message.
            Assert.Equal("请填写正常次数！", (string)Root(new LABService().LABOrderExecRecord("1", "3001", "<data><MainOrderId>90</MainOrderId></data>")).Element("ErrMsg"));
            Assert.Equal("请选择对应主医嘱！", (string)Root(new LABService().LABOrderExecRecord("1", "3001", "<data><ExeTimes>1</ExeTimes></data>")).Element("ErrMsg"));
        }

        [Fact]
        public void LABQueryUsagesAndFrequencies_ListTheDictionaries()
        {
            // Usage 2 has FLAG_SPEED_MEMO_MZ 1, and the answer is expected to carry it as the
            // string 'True'.
            Exec("INSERT INTO USAGES (USAGE_ID, USAGE_NAME, FLAG_SPEED_MEMO_MZ) VALUES (1, '口服', 0), (2, '静滴', 1)");
            Exec("INSERT INTO FREQUENCIES (FREQUENCY_ID, FREQUENCY_NAME, EXEC_DAYS, COUNT_EVERYTIME) VALUES (2, 'bid', 1, 2)");
            XElement[] usages = Root(new LABService().LABQueryUsages("3001")).Element("ReturnValue").Elements("Data").ToArray();
            Assert.Equal(new[] { "口服", "静滴" }, usages.Select(u => (string)u.Element("UsageName")));
            Assert.Equal("True", (string)usages[1].Element("FlagSpeedMemoMz"));
            XElement frequency = Root(new LABService().LABQueryFrequencies("3001")).Element("ReturnValue").Element("Data");
            Assert.Equal("bid", (string)frequency.Element("FrequencyName"));
            Assert.Equal("2", (string)frequency.Element("CountEveryTime"));
            // An empty user id answers FlagSuc '0'.
            Assert.Equal("0", (string)Root(new LABService().LABQueryUsages("")).Element("FlagSuc"));
        }

        [Fact]
        public void LABQueryOutOrders_ListsThePharmacysDrugsOrTheDeptsPrescribedItems()
        {
            // Department D1, the department of user 3003, is served by pharmacy PH, which stocks
            // drug 400.
            Exec("INSERT INTO DEPT_VS_PHARMACY (DEPT_ID, PHARMACY_ID, PHARMACY_TYPE) VALUES ('D1', 'PH', 2)");
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME, INPUT_CODE, RETAIL_PRICE, MEASURE_UNIT_NAME) VALUES (400, '阿莫西林', 'AMXL', 13, 'g')");
            Exec("INSERT INTO DRUG_STOCK (DEPT_ID, DRUG_ID, STOCK_VIRTUAL) VALUES ('PH', 400, 10)");
            // Both items match input code A, but only 201 appears on a prescription written in
            // department D1.
            Exec("INSERT INTO DICT_ORDERS (ORDER_ID, ORDERS_NAME, INPUT_CODE, PRICE) VALUES (200, '阿胶', 'AJ', 20), (201, '艾灸', 'AJJ', 30)");
            Exec("INSERT INTO OUT_PRESCRIPTION_INFO (PRES_CODE, HOSPITAL_ID, DEPT_ID) VALUES ('P1', 'H1', 'D1')");
            Exec("INSERT INTO MAIN_ORDERS (MAIN_ORDER_ID, PRES_CODE, ORDER_ID) VALUES (90, 'P1', 201)");
            // BusiCode 1 searches drugs. The single row reports drug 400, pharmacy PH as ExeDeptId
            // and the drug's MEASURE_UNIT_NAME as DoseUnitName.
            XElement drug = Root(new LABService().LABQueryOutOrders("<data><UserSysId>3003</UserSysId><OutPatId>5</OutPatId><BusiCode>1</BusiCode><InputCode>A</InputCode></data>"))
                .Element("ReturnValue").Element("Data");
            Assert.Equal("400", (string)drug.Element("DrugId"));
            Assert.Equal("PH", (string)drug.Element("ExeDeptId"));
            Assert.Equal("g", (string)drug.Element("DoseUnitName"));
            // BusiCode 2 searches order items and returns only 201, so item 200 is left out even
            // though its input code matches.
            XElement[] items = Root(new LABService().LABQueryOutOrders("<data><UserSysId>3003</UserSysId><OutPatId>5</OutPatId><BusiCode>2</BusiCode><InputCode>A</InputCode></data>"))
                .Element("ReturnValue").Elements("Data").ToArray();
            Assert.Equal("201", (string)Assert.Single(items).Element("Id"));
            // BusiCode 3, a non-numeric OutPatId and a missing UserSysId each fail with their own
            // message prefix.
            Assert.StartsWith("BusiCode错误", (string)Root(new LABService().LABQueryOutOrders("<data><UserSysId>3003</UserSysId><OutPatId>5</OutPatId><BusiCode>3</BusiCode></data>"))
                .Element("ErrMsg"));
            Assert.StartsWith("OutPatId格式错误", (string)Root(new LABService().LABQueryOutOrders("<data><UserSysId>3003</UserSysId><OutPatId>x</OutPatId></data>")).Element("ErrMsg"));
            Assert.StartsWith("UserSysId不能为空", (string)Root(new LABService().LABQueryOutOrders("<data />")).Element("ErrMsg"));
        }

        [Fact]
        public void LABInRefundAndInCharge_ConfirmedRefundBillsTheChargeOrdersAgain()
        {
            // Nurse order 701, in status 7, was billed once as bill 901 for 20 on admission 50.
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, ORDER_PROP, CHARGE_PRICE, ORDER_NAME, PRICE, GET_QUANTITY, ORDER_STATUS,"
                + " NURSE_DEPT_ID, ORDER_DOC_ID) VALUES (701, 50, 8, 'H1', 2, 300, '血常规', 20, 1, 7, 'W1', '3003')");
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, PAT_IN_HOS_ID, IN_PAT_ID, IN_ORDER_ID, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, QUANTITY, PRICE, AMOUNT, EXEC_DEPT_ID)"
                + " VALUES (901, 50, 8, 701, 300, '血常规', 1, 20, 20, 'LAB')");
            // RefundStatus 7 with IsReturnDetail 1. The answer must succeed, and ErrMsg is shown
            // if it does not.
            XElement output = Root(new LABService().LABInRefundAndInCharge("1", 50, "701", "3001", "<data><RefundStatus>7</RefundStatus><IsReturnDetail>1</IsReturnDetail></data>"));
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            // Worked trace: one refund record is stored with status 7. A -20 bill reverses bill
            // 901 and a new +20 bill charges the order again, giving amounts 20, -20, 20.
            // TOTAL_COSTS ends at the seeded 20 because the -20 and +20 cancel.
            Assert.Equal(7L, Scalar("SELECT REFUND_STATUS FROM IN_REFUND_RECORD"));
            Assert.Equal("20,-20,20", string.Join(",", Rows("SELECT AMOUNT FROM IN_BILL_RECORD ORDER BY IN_BILL_ID").Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0]))));
            Assert.Equal(20m, Convert.ToDecimal(Scalar("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL")));
            Assert.NotNull(output.Element("Details").Element("Detail"));
            Assert.Equal("LABInRefundAndInCharge", Scalar("SELECT METHOD_NAME FROM HIS_INTERFACE_CALL_LOG"));
            // Once the admission is flagged for middle settlement, a new refund request is
            // refused.
            Exec("UPDATE PAT_IN_HOSPITAL SET FLAG_CAN_MIDDLE_SETTLE = 1");
            Assert.Equal("该患者已申请中间结算,暂不允许申请退费！", (string)Root(new LABService().LABInRefundAndInCharge("1", 50, "701", "3001", "<data><RefundStatus>6</RefundStatus></data>"))
                .Element("ErrMsg"));
        }

        [Fact]
        public void GetPatChargeCost_ListsTheWardsChargesByExecution()
        {
            // Order 701 (20 × 1, status 7) has a bill with FLAG_EXEC 1. Order 702 (8 × 2, status
            // 3) has no bill.
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, ORDER_PROP, ORDER_NAME, PRICE, GET_QUANTITY, GET_UNIT, ORDER_STATUS, EXE_DEPT_ID, ORDER_DOC_ID, ORDER_DEPT_ID,"
                + " BABY_ID) VALUES (701, 50, 2, '血常规', 20, 1, '次', 7, 'LAB', '3003', 'D1', -1), (702, 50, 2, '血糖', 8, 2, '次', 3, 'LAB', '3003', 'D1', -1)");
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, IN_ORDER_ID, QUANTITY, FLAG_EXEC) VALUES (901, 701, 1, 1)");
            string allDepts = "<data><IsGetAllDeptCharge>1</IsGetAllDeptCharge></data>";
            // Without IsGetAllDeptCharge, the ward query finds nothing. With it, and with the
            // fifth argument set to 1, only the executed order 701 comes back.
            Assert.Equal("未查询到患者费用信息！", (string)JObject.Parse(new LABService().GetPatChargeCost("3001", "WD1", "", 0, 1, "", "", ""))["ErrMsg"]);
            JArray done = (JArray)JObject.Parse(new LABService().GetPatChargeCost("3001", "WD1", "", 0, 1, "", "", allDepts))["PatChargeCostList"];
            JObject cost = (JObject)Assert.Single(done);
            Assert.Equal("血常规", (string)cost["chargeName"]);
            Assert.Equal("12", (string)cost["bedNo"]);
            // The sex is reported as text rather than as the stored code 2. The doctor and
            // department names are resolved from USERS and DEPARTMENT.
            Assert.Equal("女", (string)cost["patSex"]);
            Assert.Equal("张医生", (string)cost["orderDocName"]);
            Assert.Equal("检验科", (string)cost["exeDeptName"]);
            // Querying by admission 50 instead of by ward, with the fifth argument set to 0,
            // returns the unexecuted order 702. Its amount is 8 × 2 = 16, formatted as 16.00.
            JArray pending = (JArray)JObject.Parse(new LABService().GetPatChargeCost("3001", "", "50", 0, 0, "", "", allDepts))["PatChargeCostList"];
            Assert.Equal("16.00", (string)Assert.Single(pending)["amount"]);
            Assert.Equal("WardId参数和PatInHosIds参数不能都为空！", (string)JObject.Parse(new LABService().GetPatChargeCost("3001", "", "", 0, 1, "", "", ""))["ErrMsg"]);
        }

        [Fact]
        public void SaveNucleicAcidDetection_KeepsOneResultPerBarcodeForPatientAndCaregivers()
        {
            // Admission 50 has caregiver 30, whose own outpatient id is 6.
            Exec("INSERT INTO CAREGIVERS_INFO (CAREGIVERS_ID, PAT_IN_HOS_ID, CAREGIVERS_OUT_PAT_ID) VALUES (30, 50, 6)");
            // Outpatient-side input with mzOrZy 1, outPatId 6 and barcode B1. {0} is filled with
            // the result code.
            string outPatient = "<root><data><mzOrZy>1</mzOrZy><outPatId>6</outPatId><resultTime>2026-01-05 10:00:00</resultTime><barCode>B1</barCode>"
                + "<detectionResult>{0}</detectionResult></data></root>";
            // Two saves with the same barcode B1 leave one NUCLEIC_ACID_DETECTION row for
            // outpatient 6. Because 6 is caregiver 30 of admission 50, one
            // NUCLEIC_ACID_DETECTION_ZY row is kept for that caregiver, holding the later code 5
            // as DETECTION_STATUS.
            Assert.Equal("1", (string)Root(new LABService().SaveNucleicAcidDetection("3001", string.Format(outPatient, 1))).Element("FlagSuc"));
            Assert.Equal("1", (string)Root(new LABService().SaveNucleicAcidDetection("3001", string.Format(outPatient, 5))).Element("FlagSuc"));
            Assert.Equal("阴性", Assert.Single(Rows("SELECT DETECTION_RESULT FROM NUCLEIC_ACID_DETECTION WHERE OUT_PAT_ID = 6").Cast<System.Data.DataRow>())[0]);
            var caregiver = Assert.Single(Rows("SELECT * FROM NUCLEIC_ACID_DETECTION_ZY").Cast<System.Data.DataRow>());
            Assert.Equal(30L, caregiver["CAREGIVERS_ID"]);
            Assert.Equal(5L, caregiver["DETECTION_STATUS"]);
            // mzOrZy 2 with an empty caregiver id records the result for the patient. The
            // inpatient row gets CAREGIVERS_ID -1, and the outpatient row is written under the
            // patient's OUT_PAT_ID 5.
            Assert.Equal("1", (string)Root(new LABService().SaveNucleicAcidDetection("3001", "<root><data><mzOrZy>2</mzOrZy><caregivesId></caregivesId><patInHosId>50</patInHosId>"
                + "<resultTime>2026-01-05 11:00:00</resultTime><barCode>B2</barCode><detectionResult>6</detectionResult></data></root>")).Element("FlagSuc"));
            Assert.Equal("阳性", Scalar("SELECT DETECTION_RESULT FROM NUCLEIC_ACID_DETECTION_ZY WHERE CAREGIVERS_ID = -1"));
            Assert.Equal("阳性", Scalar("SELECT DETECTION_RESULT FROM NUCLEIC_ACID_DETECTION WHERE OUT_PAT_ID = 5"));
            // Operator 7777 has no account, so the save is refused.
            Assert.Equal("获取工作人员系统账号信息模型失败！", (string)Root(new LABService().SaveNucleicAcidDetection("7777", string.Format(outPatient, 1))).Element("ErrMsg"));
        }

        [Fact]
        public void LABServiceOwnWork_LogsTheCallsAndAnswersUnhandledBusinessEmpty()
        {
            // These calls answer with only the XML declaration and no root element, so the answers
            // are compared as strings instead of being passed to Root.
            string header = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>";
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, DEPT_ID) VALUES (40, 5, 'D1')");
            // The department D1 is found through register 40 and logged in BANK_SERVICE_LOG. The
            // arguments are rebuilt as a <data> element in HIS_INTERFACE_CALL_LOG, and the empty
            // last argument does not appear there.
            Assert.Equal(header, new LABService().LABOutOrdersForCybenix("9", "5", "7", "40", "3003", "1", ""));
            Assert.Contains("\"DeptId\":\"D1\"", (string)Scalar("SELECT OUT_VALUE FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'LABOutOrders'"));
            Assert.Equal("<data><OutPatId>5</OutPatId><CardId>7</CardId><RegisterId>40</RegisterId><OrderDocId>3003</OrderDocId><OrderStatus>1</OrderStatus></data>",
                Scalar("SELECT IN_VALUE FROM HIS_INTERFACE_CALL_LOG WHERE METHOD_NAME = 'LABOutOrders'"));
            // A non-numeric outpatient id throws FormatException out of the method instead of
            // producing an error answer.
            Assert.Throws<FormatException>(() => new LABService().LABOutOrdersForCybenix("1", "x", "7", "40", "3003", "1", ""));
            Assert.Equal(header, new LABService().LABOutRefund("1", "77", "<data><Memo>退</Memo></data>"));
            Assert.Equal("<data><Memo>退</Memo></data>", Scalar("SELECT IN_VALUE FROM HIS_INTERFACE_CALL_LOG WHERE METHOD_NAME = 'LABOutRefund'"));
            Assert.Equal(header, new LABService().LABRemoveOrders("1", "701", ""));
            Assert.Equal(header, new LABService().LABRemoveRefundRecord("1", "80", ""));
            // LABInCharge writes two WEBSERVICE_LOG rows, with event types 1 and 2, both carrying
            // the BusinessCode B7 read from its <data> argument.
            Assert.Equal(header, new LABService().LABInCharge("9", 50, "701", "3001", "<data><BusinessCode>B7</BusinessCode></data>"));
            Assert.Equal("1:B7,2:B7", string.Join(",", Rows("SELECT EVENT_TYPE, BUSINESS_CODE FROM WEBSERVICE_LOG ORDER BY AUTO_ID").Cast<System.Data.DataRow>()
                .Select(r => r[0] + ":" + r[1])));
            // The seven calls in this test leave exactly three HIS_INTERFACE_CALL_LOG rows, so not
            // every call adds one.
            Assert.Equal(3, Rows("SELECT * FROM HIS_INTERFACE_CALL_LOG").Count);
        }
    }
}
