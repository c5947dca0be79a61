/*
 * Tests the outpatient side of LABService against a seeded database. The seed holds operator 2001
 * and voided operator 2009 in department D1, outpatient 5 with card K007 and charge class 1,
 * register 40 made now, and order 200 priced 20 that maps to charge item 300. Most tests call one
 * service method, read its XML or JSON answer, then check the rows it wrote through Rows and
 * Scalar. Prescriptions are made through LabPrescription via LabBll, so tests that copy, cancel or
 * list orders start from real rows. Several tests change a status column between calls to reach
 * each branch.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using HISWebService.LabInterface;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HISWebService.Tests.LabInterface
{
    /// <summary>
    /// LABService 的门诊业务：医生挂号、费别、报告状态、挂号有效性、诊间预约挂号、处方的复制、查询与取消、药品明细、撤销计费、急诊挂号与绿色通道
    /// </summary>
    public class LabServiceOutTests : TestDatabase
    {
        /// <summary>
        /// Keys are fixed, so tests add their own rows around these. Register 40 uses the current
        /// local time because a register two days old is refused by
        /// CheckRegisterStatusByRegisterId.
        /// </summary>
        public LabServiceOutTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('2001', '2001', 'D1', 'H1')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('2009', '2009', 'D1', 'H1', 1)");
            // Patient 5 links to card 7 and charge class 1; AddDocRegister copies that class into
            // the visit.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, CHARGE_CLASS_ID, PAT_TYPE_ID, OUT_CARD_ID) VALUES (5, 'C005', '王芳', 1, 3, 7)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_PAT_ID, OUT_CARD_NO, CARD_TYPE) VALUES (7, 5, 'K007', 1)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME) VALUES (1, '自费')");
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, OUT_CARD_ID, REGISTER_CLASS_ID, DOC_ID, DEPT_ID, REGISTER_TIME) VALUES (40, 5, 7, 1, '2001', 'D1', datetime('now','localtime'))");
            // Order 200 of type 3001 at price 20 maps through ORDER_VS_CHARGE to charge 300 with
            // quantity 1, so one unit gives an amount of 20.
            Exec("INSERT INTO DICT_ORDERS (ORDER_ID, ORDERS_NAME, ORDER_TYPE, PRICE) VALUES (200, '血常规', 3001, 20)");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, CHARGE_TYPE, MEASURE_UNIT_NAME, EXE_DEPT_ID) VALUES (300, 'C300', '血常规', 20, 3001, '次', 'LAB')");
            Exec("INSERT INTO ORDER_VS_CHARGE (ORDER_ID, CHARGE_ID, QUANTITY) VALUES (200, 300, 1)");
        }

        /// <summary>
        /// Parses an XML answer and returns its root element, where the methods put their flag,
        /// message and value elements.
        /// </summary>
        private static XElement Root(string answer)
        {
            return XDocument.Parse(answer).Root;
        }

        /// <summary>
        /// Returns the first column of the first row; throws if the query returns no rows.
        /// </summary>
        private static object Scalar(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        /// <summary>
        /// 开一张检验处方（orderStatus 1 已签名），返回主医嘱ID
        /// </summary>
        private static decimal LabPrescription(int orderStatus)
        {
            // Passes the seeded ids 5, 7, 40 and 2001 with one unit of order 200 and an empty
            // execution department. FlagSuc must be 1, with ErrMsg shown on failure, and
            // ReturnValue is the new main order id.
            XElement output = XElement.Parse(new LabBll().LabOutOrderForOrderDict(5, 7, 40, "2001", orderStatus, "<data><OrderId>200</OrderId><Quantity>1</Quantity><ExeDeptId></ExeDeptId></data>"));
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            return (decimal)output.Element("ReturnValue");
        }

        /// <summary>
        /// Cancel and copy methods take the prescription code, not the main order id, so tests
        /// convert through MAIN_ORDERS.
        /// </summary>
        private static string PresCodeOf(decimal mainOrderId)
        {
            return (string)Scalar("SELECT PRES_CODE FROM MAIN_ORDERS WHERE MAIN_ORDER_ID = @p0", mainOrderId);
        }

        /// <summary>
        /// The visit row takes register 40, charge class 1 of patient 5, and department D1 rather
        /// than the D9 argument; its id is echoed in result/DocRegisterId. An unknown register and
        /// an empty one are answered in ErrMsg, while the voided operator makes the method throw.
        /// </summary>
        [Fact]
        public void AddDocRegister_WritesTheDoctorsVisitForTheRegister()
        {
            XElement output = Root(new LABService().AddDocRegister("1", "5", "2001", "D9", "40"));
            Assert.Equal("1", (string)output.Element("FlagSuc"));
            var visit = Rows("SELECT * FROM DOC_REGISTER")[0];
            Assert.Equal(visit["DOC_REGISTER_ID"].ToString(), (string)output.Element("ReturnValue").Element("result").Element("DocRegisterId"));
            Assert.Equal(40L, visit["REGISTER_ID"]);
            Assert.Equal("D1", visit["DEPT_ID"]);
            Assert.Equal(1L, visit["CHARGE_CLASS_ID"]);
            Assert.Equal("未获取到对应的挂号信息！", (string)Root(new LABService().AddDocRegister("1", "5", "2001", "D1", "41")).Element("ErrMsg"));
            Assert.Equal("参数错误！", (string)Root(new LABService().AddDocRegister("1", "5", "2001", "D1", "")).Element("ErrMsg"));
            Assert.Equal("工作人员系统账号信息已经作废！", Assert.Throws<Exception>(() => new LABService().AddDocRegister("1", "5", "2009", "D1", "40")).Message);
        }

        /// <summary>
        /// Class 2, which has a LEVEL, is listed, while class 3, with FLAG_MZYSZ 0, is left out;
        /// the list comes in the order 1, 2.
        /// </summary>
        [Fact]
        public void GetChargeClassInfo_ListsTheClassesTheOutpatientDoctorMayChoose()
        {
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME, LEVEL) VALUES (2, '医保', 1)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME, FLAG_MZYSZ) VALUES (3, '离休', 0)");
            XElement root = Root(new LABService().GetChargeClassInfo("5"));
            Assert.Equal(new[] { "1:自费", "2:医保" }, root.Elements("chargeClass").Select(e => (string)e.Element("chargeClassId") + ":" + (string)e.Element("chargeClassName")));
        }

        /// <summary>
        /// The third argument 0 is written to FLAG_CAN_REFUND of detail 77, and ReturnValue is 1.
        /// An unknown detail gives 0, and an empty id throws.
        /// </summary>
        [Fact]
        public void LABUpdateReportStatus_MarksWhetherTheInvoiceDetailMayBeRefunded()
        {
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, OUT_PAT_ID) VALUES (77, 1, 5)");
            XElement output = Root(new LABService().LABUpdateReportStatus("1", "77", 0));
            Assert.Equal("1", (string)output.Element("ReturnValue"));
            Assert.Equal(0L, Scalar("SELECT FLAG_CAN_REFUND FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID = 77"));
            Assert.Equal("0", (string)Root(new LABService().LABUpdateReportStatus("1", "78", 0)).Element("ReturnValue"));
            Assert.Equal("发票明细编号不能为空！", Assert.Throws<Exception>(() => new LABService().LABUpdateReportStatus("1", "", 0)).Message);
        }

        /// <summary>
        /// Register 40 is accepted while it is fresh and refused once moved two days back; an
        /// unknown register gets a different message.
        /// </summary>
        [Fact]
        public void CheckRegisterStatusByRegisterId_ARegisterIsValidForADay()
        {
            Assert.Equal("1", (string)Root(new LABService().CheckRegisterStatusByRegisterId(40, 5, "K007", 1)).Element("IsSuccess"));
            Exec("UPDATE REGISTER SET REGISTER_TIME = datetime('now','localtime','-2 days') WHERE REGISTER_ID = 40");
            Assert.Equal("此挂号记录已不可使用", (string)Root(new LABService().CheckRegisterStatusByRegisterId(40, 5, "K007", 1)).Element("ErrorMsg"));
            Assert.Equal("未找到挂号信息", (string)Root(new LABService().CheckRegisterStatusByRegisterId(41, 5, "K007", 1)).Element("ErrorMsg"));
        }

        /// <summary>
        /// A card number that patient 5 does not hold gives IsSuccess 0, even for a valid register.
        /// </summary>
        [Fact]
        public void CheckRegisterStatusByRegisterId_AnUnknownCardIsAnswered()
        {
            Assert.Equal("0", (string)Root(new LABService().CheckRegisterStatusByRegisterId(40, 5, "K999", 1)).Element("IsSuccess"));
        }

        /// <summary>
        /// A successful booking writes a REGISTER row with source 2 and FLAG_EXEC_SETTLE set, a
        /// DOC_REGISTER row for doctor 2001 pointing at it, and a BANK_SERVICE_LOG row. Replacing
        /// &gt;5&lt; changes only the patient id to 99, which answers registerId -1. Replacing 2001
        /// changes only the doctor, which answers flagSuc 0.
        /// </summary>
        [Fact]
        public void AppointmentClinicAddRegisters_WritesTheRegisterAndTheDoctorsVisit()
        {
            string inValue = "<root><docId>2001</docId><registerClassId>2</registerClassId><outpatId>5</outpatId><regTime>2026-01-05 09:30:00</regTime></root>";
            XElement root = Root(new LABService().AppointmentClinicAddRegisters(inValue));
            Assert.Equal("1", (string)root.Element("flagSuc"));
            var register = Rows("SELECT * FROM REGISTER WHERE REGISTER_ID <> 40")[0];
            Assert.Equal(register["REGISTER_ID"].ToString(), (string)root.Element("registerId"));
            Assert.Equal(2L, register["REGISTER_SOURCE"]);
            Assert.Equal(true, register["FLAG_EXEC_SETTLE"]);
            Assert.Equal(register["REGISTER_ID"], Scalar("SELECT REGISTER_ID FROM DOC_REGISTER WHERE DOC_ID = '2001'"));
            Assert.Equal("AppointmentClinicAddRegisters", Scalar("SELECT METHOD_NAME FROM BANK_SERVICE_LOG"));
            Assert.Equal("-1", (string)Root(new LABService().AppointmentClinicAddRegisters(inValue.Replace(">5<", ">99<"))).Element("registerId"));
            Assert.Equal("0", (string)Root(new LABService().AppointmentClinicAddRegisters(inValue.Replace("2001", "7777"))).Element("flagSuc"));
        }

        /// <summary>
        /// Two codes joined by a comma are cancelled together, and both prescriptions are marked
        /// invalid. With ORDER_STATUS 9 the answer says the code is already cancelled. With 3 it
        /// says the code can no longer be cancelled, naming that code even when another code
        /// follows it.
        /// </summary>
        [Fact]
        public void CancelOutHospitalPresInfo_CancelsOnlyUnchargedPrescriptions()
        {
            string presCode = PresCodeOf(LabPrescription(1)), second = PresCodeOf(LabPrescription(1));
            Assert.Equal("1", (string)Root(new LABService().CancelOutHospitalPresInfo("<root><ExtendedPrescriptionCode>" + presCode + "," + second + "</ExtendedPrescriptionCode></root>", "2001"))
                .Element("IsSuccess"));
            Assert.True(Convert.ToBoolean(Scalar("SELECT FLAG_INVALID FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode)));
            Assert.True(Convert.ToBoolean(Scalar("SELECT FLAG_INVALID FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", second)));
            string charged = PresCodeOf(LabPrescription(1));
            Exec("UPDATE MAIN_ORDERS SET ORDER_STATUS = 9 WHERE PRES_CODE = @p0", charged);
            Assert.Equal("处方号：" + charged + "已取消，请检查", (string)Root(new LABService().CancelOutHospitalPresInfo("<root><ExtendedPrescriptionCode>" + charged
                + "</ExtendedPrescriptionCode></root>", "2001")).Element("ErrMsg"));
            Exec("UPDATE MAIN_ORDERS SET ORDER_STATUS = 3 WHERE PRES_CODE = @p0", charged);
            Assert.Equal("处方号：" + charged + "已不可取消", (string)Root(new LABService().CancelOutHospitalPresInfo("<root><ExtendedPrescriptionCode>" + charged
                + ",X</ExtendedPrescriptionCode></root>", "2001")).Element("ErrMsg"));
        }

        /// <summary>
        /// The order's usage name comes from USAGES through USAGE_ID 1; with PresStatus 7 the
        /// answer has no Pres element.
        /// </summary>
        [Fact]
        public void GetTheLastPresOutOrderInfoByPat_GivesTheLatestDaysPrescriptionsOrders()
        {
            decimal mainOrderId = LabPrescription(1);
            Exec("INSERT INTO USAGES (USAGE_ID, USAGE_NAME) VALUES (1, '口服')");
            Exec("UPDATE MAIN_ORDERS SET USAGE_ID = 1 WHERE MAIN_ORDER_ID = @p0", mainOrderId);
            XElement root = Root(new LABService().GetTheLastPresOutOrderInfoByPat("<root><OutPatId>5</OutPatId><PresStatus></PresStatus></root>"));
            Assert.Equal("1", (string)root.Element("FlagSuc"));
            XElement order = root.Element("Pres").Element("Order");
            Assert.Equal("血常规", (string)order.Element("MainOrderName"));
            Assert.Equal("口服", (string)order.Element("UsageName"));
            Assert.Empty(Root(new LABService().GetTheLastPresOutOrderInfoByPat("<root><OutPatId>5</OutPatId><PresStatus>7</PresStatus></root>")).Elements("Pres"));
        }

        /// <summary>
        /// The copy is a new MAIN_ORDERS row with the same name, the given doc register 60, and a
        /// new prescription code whose OUT_PRESCRIPTION_INFO type is 医疗医嘱. An id with no orders and
        /// an empty id get different messages.
        /// </summary>
        [Fact]
        public void LABOutOrdersCopy_CopiesTheOrdersIntoANewPrescription()
        {
            decimal mainOrderId = LabPrescription(1);
            Exec("INSERT INTO DOC_REGISTER (DOC_REGISTER_ID, OUT_PAT_ID, REGISTER_ID, DOC_ID) VALUES (60, 5, 40, '2001')");
            Assert.Equal("1", (string)Root(new LABService().LABOutOrdersCopy(mainOrderId.ToString(), "5", "7", "40", "60", "2001")).Element("FlagSuc"));
            var copy = Rows("SELECT * FROM MAIN_ORDERS WHERE MAIN_ORDER_ID <> @p0", mainOrderId)[0];
            Assert.Equal("血常规", copy["ORDER_NAME"]);
            Assert.Equal(60L, copy["DOC_REGISTER_ID"]);
            Assert.NotEqual(PresCodeOf(mainOrderId), copy["PRES_CODE"]);
            Assert.Equal("医疗医嘱", Scalar("SELECT PRESCRIPTION_TYPE FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", copy["PRES_CODE"]));
            Assert.Equal("没有要复制的医嘱！", (string)Root(new LABService().LABOutOrdersCopy("99", "5", "7", "40", "60", "2001")).Element("ErrMsg"));
            Assert.Equal("未传入的医嘱", (string)Root(new LABService().LABOutOrdersCopy("", "5", "7", "40", "60", "2001")).Element("ErrMsg"));
        }

        /// <summary>
        /// ReturnValue is the prescription code of the only other MAIN_ORDERS row, which is the
        /// copy.
        /// </summary>
        [Fact]
        public void LABOutOrdersCopy_AnswersTheNewPrescriptionCode()
        {
            decimal mainOrderId = LabPrescription(1);
            Exec("INSERT INTO DOC_REGISTER (DOC_REGISTER_ID, OUT_PAT_ID, REGISTER_ID, DOC_ID) VALUES (60, 5, 40, '2001')");
            string presCode = (string)Root(new LABService().LABOutOrdersCopy(mainOrderId.ToString(), "5", "7", "40", "60", "2001")).Element("ReturnValue");
            Assert.Equal(Scalar("SELECT PRES_CODE FROM MAIN_ORDERS WHERE MAIN_ORDER_ID <> @p0", mainOrderId), presCode);
        }

        /// <summary>
        /// The copy takes the dictionary price at copy time (25, not the 20 the prescription was
        /// made with) and ORDER_PROP 2. Once order 200 is voided, the copy is refused with a
        /// message ending in its name. The last call, with doc register 61, is answered with
        /// FlagSuc 0.
        /// </summary>
        [Fact]
        public void LABOutOrdersCopyNew_CopiesACarePrescriptionAtTheDictionaryPrice()
        {
            string presCode = PresCodeOf(LabPrescription(1));
            Exec("UPDATE DICT_ORDERS SET PRICE = 25 WHERE ORDER_ID = 200");
            Exec("INSERT INTO OUT_PAT_DIAGNOSE (REGISTER_ID, DOC_REGISTER_ID, OUT_PAT_ID, DIAGNOSE_ID1, DIAGNOSE_NAME1) VALUES (40, 60, 5, 5, '肺炎')");
            XElement output = Root(new LABService().LABOutOrdersCopyNew(presCode, "5", "医疗医嘱", "2001", "40", "60", "7"));
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            string newCode = (string)output.Element("ReturnValue");
            var copy = Rows("SELECT * FROM MAIN_ORDERS WHERE PRES_CODE = @p0", newCode)[0];
            Assert.Equal(25m, Convert.ToDecimal(copy["PRICE"]));
            Assert.Equal(2L, copy["ORDER_PROP"]);
            Exec("UPDATE DICT_ORDERS SET FLAG_INVALID = 1 WHERE ORDER_ID = 200");
            Assert.EndsWith("【血常规】已作废，不能复制！", (string)Root(new LABService().LABOutOrdersCopyNew(presCode, "5", "医疗医嘱", "2001", "40", "60", "7")).Element("ErrMsg"));
            Assert.Equal("0", (string)Root(new LABService().LABOutOrdersCopyNew(presCode, "5", "医疗医嘱", "2001", "40", "61", "7")).Element("FlagSuc"));
        }

        [Fact]
        public void LABOutOrdersCopyNew_CopiesAWestPrescriptionAtTheNewFirmPrice()
        {
            // Drug 400 has spec 420 with two price rows, 410 at 12.5 and 411 at 14, and 10 units
            // in stock at PH.
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME, MEASURE_UNIT_NAME) VALUES (400, '阿莫西林', 'g')");
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC) VALUES (420, 400, '0.25g*24')");
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, PRICE) VALUES (410, 420, 12.5), (411, 420, 14)");
            Exec("INSERT INTO DRUG_STOCK (DEPT_ID, DRUG_ID, STOCK_VIRTUAL) VALUES ('PH', 400, 10)");
            Exec("INSERT INTO SPEED_UNIT (SPEED_UNIT_NAME, PARAM_VALUE) VALUES ('滴/分', 1)");
            Exec("INSERT INTO OUT_PRESCRIPTION_INFO (PRES_CODE, PAT_ID, PRESCRIPTION_TYPE, AGENT_NAME) VALUES ('P1', 5, '西药处方', '')");
            // Source order 90 points at price row 410 and carries a speed of 40 to 60 and three
            // days.
            Exec("INSERT INTO MAIN_ORDERS (MAIN_ORDER_ID, PAT_ID, PRES_CODE, ORDER_ID, ORDER_NAME, ORDER_MAIN_ID, ORDER_PROP, ORDER_SOURCE, DAYS_COUNT, PRICE, QUANTITY,"
                + " UNIT, SPEC, CHARGE_TYPE, CHARGE_CLASS_ID, SELF_BURDEN_RATIO, SKIN_TEST, SKIN_TEST_TYPE_ID, SPEED, SPEED_TEXT, SPEED_MAX, DOSE, DOSE_UNIT, USAGE_ID,"
                + " FREQUENCY_ID, RECIPE_ID, DRUG_PRODUCE_ID, DRUG_SELECT_TYPE, EXE_DEPT_ID) VALUES (90, 5, 'P1', 410, '阿莫西林', 1, 1, 2, 3, 12.5, 2, '盒',"
                + " '0.25g*24', 11, 1, 100, -1, -1, 40, '40-60 滴/分', 60, 0.5, 'g', 1, 2, -1, 420, 1, 'PH')");
            Exec("INSERT INTO OUT_PAT_DIAGNOSE (REGISTER_ID, DOC_REGISTER_ID, OUT_PAT_ID, DIAGNOSE_ID1, DIAGNOSE_NAME1) VALUES (40, 60, 5, 5, '肺炎')");
            // The copy is priced 14 from row 411, not 12.5. It keeps speed, maximum speed and
            // days, takes doc register 60, and its prescription keeps the 西药处方 type.
            XElement output = Root(new LABService().LABOutOrdersCopyNew("P1", "5", "西药处方", "2001", "40", "60", "7"));
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            var copy = Rows("SELECT * FROM MAIN_ORDERS WHERE PRES_CODE = @p0", (string)output.Element("ReturnValue"))[0];
            Assert.Equal(14m, Convert.ToDecimal(copy["PRICE"]));
            Assert.Equal(40m, Convert.ToDecimal(copy["SPEED"]));
            Assert.Equal(60m, Convert.ToDecimal(copy["SPEED_MAX"]));
            Assert.Equal(3L, copy["DAYS_COUNT"]);
            Assert.Equal(60L, copy["DOC_REGISTER_ID"]);
            Assert.Equal("西药处方", Scalar("SELECT PRESCRIPTION_TYPE FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", copy["PRES_CODE"]));
        }

        /// <summary>
        /// The order set to status 1 comes back first with OrderStatus 0 and Amount 20, one unit of
        /// order 200. The order with status 5 is flagged SendDrugFlag 1, and a patient with no
        /// orders gives an empty root.
        /// </summary>
        [Fact]
        public void GetOrderInfoByOutPatId_TellsWhatIsStillToPay()
        {
            decimal unpaid = LabPrescription(1);
            decimal sent = LabPrescription(1);
            Exec("UPDATE MAIN_ORDERS SET ORDER_STATUS = 1 WHERE MAIN_ORDER_ID = @p0", unpaid);
            Exec("UPDATE MAIN_ORDERS SET ORDER_STATUS = 5 WHERE MAIN_ORDER_ID = @p0", sent);
            XElement[] orders = Root(new LABService().GetOrderInfoByOutPatId("5")).Elements("Order").ToArray();
            Assert.Equal(unpaid.ToString(), (string)orders[0].Element("MainOrderId"));
            Assert.Equal("0", (string)orders[0].Element("OrderStatus"));
            Assert.Equal(20m, (decimal)orders[0].Element("Amount"));
            Assert.Equal("1", (string)orders[1].Element("SendDrugFlag"));
            Assert.Empty(Root(new LABService().GetOrderInfoByOutPatId("6")).Elements());
        }

        [Fact]
        public void QueryDrugInfoByOrder_GivesTheDrugsWithTheirPrescriptionTotal()
        {
            // Drug 400 is flagged FLAG_POISON. Order 91 points at spec 421, which has no DRUG_SPEC
            // row, and has CHARGE_TYPE 61 instead of 11.
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME, FLAG_POISON) VALUES (400, '吗啡', 1)");
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID) VALUES (420, 400)");
            Exec("INSERT INTO OUT_PRESCRIPTION_INFO (PRES_CODE, PAT_ID, DIAGNOSE_NAME_WEST_MED, DIAGNOSE_NAME_CHIN_MED) VALUES ('P1', 5, '肺炎', '咳嗽病')");
            Exec("INSERT INTO MAIN_ORDERS (MAIN_ORDER_ID, PAT_ID, PRES_CODE, ORDER_NAME, ORDER_PROP, DRUG_PRODUCE_ID, AMOUNT, CHARGE_TYPE) VALUES"
                + " (90, 5, 'P1', '吗啡', 1, 420, 6, 11), (91, 5, 'P1', '阿莫西林', 1, 421, 4, 61)");
            // MedType comes back as 3 then 2 for the two orders, MedTotalPrice is the prescription
            // total 6 + 4 = 10, and Diagnosis carries the Chinese-medicine diagnosis 咳嗽病. A
            // missing mainOrderIdStr gives code 20001, and a non-numeric one gives 30001.
            JObject result = JObject.Parse(new LABService().QueryDrugInfoByOrder("{\"mainOrderIdStr\":\"90,91\"}"));
            Assert.Equal("0", (string)result["code"]);
            JArray drugs = (JArray)result["data"];
            Assert.Equal(new[] { "3", "2" }, drugs.Select(d => (string)d["MedType"]));
            Assert.Equal(10m, (decimal)drugs[1]["MedTotalPrice"]);
            Assert.Equal("咳嗽病", (string)drugs[0]["Diagnosis"]);
            Assert.Equal("20001", (string)JObject.Parse(new LABService().QueryDrugInfoByOrder("{}"))["code"]);
            Assert.Equal("30001", (string)JObject.Parse(new LABService().QueryDrugInfoByOrder("{\"mainOrderIdStr\":\"x\"}"))["code"]);
        }

        /// <summary>
        /// A signed order with a temporary charge row is taken back: the answer is code 0, the
        /// charge row is deleted, and ORDER_STATUS becomes 3. Repeating the call gives 20003, an
        /// unknown order gives 10002, a missing userSysId gives 20001, and each call is written to
        /// HIS_INTERFACE_CALL_LOG.
        /// </summary>
        [Fact]
        public void CancelOutOrderCost_TakesBackTheSignedOrdersPendingCharge()
        {
            string presCode = PresCodeOf(LabPrescription(1));
            decimal outOrderId = Convert.ToDecimal(Scalar("SELECT OUT_ORDER_ID FROM OUT_ORDERS WHERE PRES_CODE = @p0", presCode));
            Exec("INSERT INTO OUT_ORDER_CHARGE_TMP (PAT_ID, ORDER_ID, CHARGE_ID, AMOUNT) VALUES (5, @p0, 300, 20)", outOrderId);
            Exec("UPDATE OUT_ORDERS SET ORDER_STATUS = 1 WHERE OUT_ORDER_ID = @p0", outOrderId);
            string json = "{\"outOrderId\":\"" + outOrderId + "\",\"userSysId\":\"2001\"}";
            Assert.Equal("0", (string)JObject.Parse(new LABService().CancelOutOrderCost(json))["code"]);
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE ORDER_ID = @p0", outOrderId));
            Assert.Equal(3L, Scalar("SELECT ORDER_STATUS FROM OUT_ORDERS WHERE OUT_ORDER_ID = @p0", outOrderId));
            Assert.Equal("20003", (string)JObject.Parse(new LABService().CancelOutOrderCost(json))["code"]);
            Assert.Equal("10002", (string)JObject.Parse(new LABService().CancelOutOrderCost("{\"outOrderId\":\"999\",\"userSysId\":\"2001\"}"))["code"]);
            Assert.Equal("20001", (string)JObject.Parse(new LABService().CancelOutOrderCost("{\"outOrderId\":\"999\"}"))["code"]);
            Assert.Equal("CancelOutOrderCost", Scalar("SELECT METHOD_NAME FROM HIS_INTERFACE_CALL_LOG ORDER BY AUTO_ID DESC LIMIT 1"));
        }

        /// <summary>
        /// Action 1 writes the green-channel row with the operator's department and FLAGSETTLE 2
        /// when none is given, and action 2 changes CENTRAL_STATUS and FLAGSETTLE. Action 2 fails
        /// for patient 6, who has no row, and the voided operator is refused in ErrMsg rather than
        /// by an exception.
        /// </summary>
        [Fact]
        public void EmergencyCentral_WritesThenChangesThePatientsGreenChannel()
        {
            Assert.Equal("1", (string)Root(new LABService().EmergencyCentral("1", "2001", "5",
                "<data><RegisterId>40</RegisterId><Greenchannelstatus>1</Greenchannelstatus><Centralstatus>1</Centralstatus></data>")).Element("FlagSuc"));
            var row = Rows("SELECT * FROM GREEN_CHANNEL_CENTER WHERE OUTPATID = 5")[0];
            Assert.Equal("1", row["CENTRAL_STATUS"]);
            Assert.Equal(2L, row["FLAGSETTLE"]);
            Assert.Equal("D1", row["OPERATOR_DEPT_ID"]);
            Assert.Equal("1", (string)Root(new LABService().EmergencyCentral("2", "2001", "5", "<data><Centralstatus>0</Centralstatus><Flagsettle>1</Flagsettle></data>"))
                .Element("FlagSuc"));
            row = Rows("SELECT * FROM GREEN_CHANNEL_CENTER WHERE OUTPATID = 5")[0];
            Assert.Equal("0", row["CENTRAL_STATUS"]);
            Assert.Equal(1L, row["FLAGSETTLE"]);
            Assert.Equal("修改急诊绿色通道患者表失败！", (string)Root(new LABService().EmergencyCentral("2", "2001", "6", "<data />")).Element("ErrMsg"));
            Assert.Equal("工作人员系统账号信息已经作废！", (string)Root(new LABService().EmergencyCentral("1", "2009", "5", "<data />")).Element("ErrMsg"));
        }

        /// <summary>
        /// Register class 3 costs 12 on a first visit and 8 otherwise, charged through item 300.
        /// Without charging, the register takes the operator's department D1 for the empty
        /// department argument, and no temporary charge is written.
        /// </summary>
        [Fact]
        public void AddRegistrEmergency_RegistersWithoutOrWithTheRegisterCharge()
        {
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, CHARGE_ID) VALUES (3, '急诊', 12, 8, 300)");
            XElement output = Root(new LABService().AddRegistrEmergency("1", "5", "2001", "", "<data><RegisterClassId>3</RegisterClassId><DocId>2001</DocId><IsCharge>0</IsCharge></data>"));
            Assert.Equal("1", (string)output.Element("FlagSuc"));
            decimal registerId = (decimal)output.Element("ReturnValue").Element("result").Element("RegisterId");
            var register = Rows("SELECT * FROM REGISTER WHERE REGISTER_ID = @p0", registerId)[0];
            Assert.Equal("D1", register["DEPT_ID"]);
            Assert.Equal(1L, register["REGISTER_SOURCE"]);
            Assert.Equal(true, register["FLAG_CHARGE"]);
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
            //卡支付（HISCardPayment）：没有账户时挂号费留在临时收费，说明在 ErrMsg
            output = Root(new LABService().AddRegistrEmergency("1", "5", "2001", "D2", "<data><RegisterClassId>3</RegisterClassId><IsCharge>1</IsCharge><IsFirst>0</IsFirst></data>"));
            Assert.Equal("患者没有账户", (string)output.Element("ErrMsg"));
            // The register is made even without an account. The second-visit price of 8 stays in
            // OUT_ORDER_CHARGE_TMP as a register charge with ORDER_SOURCE -1.
            registerId = (decimal)output.Element("ReturnValue").Element("result").Element("RegisterId");
            var charge = Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE REGISTER_ID = @p0", registerId)[0];
            Assert.Equal(8m, Convert.ToDecimal(charge["PRICE"]));
            Assert.Equal(true, charge["IS_REGISTER_CHARGE"]);
            Assert.Equal(-1L, charge["ORDER_SOURCE"]);
            // With a balance of 100, the first-visit price of 12 is paid: an OUT_CHARGE_CURE
            // detail of 12, a balance of 100 - 12 = 88, no temporary charge, and InvoiceDetailId
            // listing the detail id followed by a comma.
            Exec("INSERT INTO PAT_ACCOUNT (OUT_PAT_ID, BALANCE) VALUES (5, 100)");
            output = Root(new LABService().AddRegistrEmergency("1", "5", "2001", "D2", "<data><RegisterClassId>3</RegisterClassId><IsCharge>1</IsCharge><IsFirst>1</IsFirst></data>"));
            registerId = (decimal)output.Element("ReturnValue").Element("result").Element("RegisterId");
            var detail = Rows("SELECT * FROM OUT_CHARGE_CURE WHERE CHARGE_ID = 300")[0];
            Assert.Equal(detail["INVOICE_DETAIL_ID"] + ",", (string)output.Element("ReturnValue").Element("result").Element("InvoiceDetailId"));
            Assert.Equal(12m, Convert.ToDecimal(detail["AMOUNT"]));
            Assert.Equal(88m, Convert.ToDecimal(Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE OUT_PAT_ID = 5")));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP WHERE REGISTER_ID = @p0", registerId));
            Assert.Equal("True", (string)Root(new LABService().AddRegistrEmergency("1", "5", "2001", "", "<data><RegisterClassId>4</RegisterClassId><IsCharge>1</IsCharge></data>"))
                .Element("ErrMsg"));
            // An unknown operator is answered in ErrMsg.
            Assert.Equal("获取工作人员系统账号信息模型失败！", (string)Root(new LABService().AddRegistrEmergency("1", "5", "7777", "", "<data />")).Element("ErrMsg"));
        }
    }
}
