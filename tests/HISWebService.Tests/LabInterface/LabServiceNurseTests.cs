/*
 * Exercises the ward-side operations of LABService against a seeded test database. These are drug
 * and cost refund applications, stopping, signing and deleting orders, billing orders into
 * dispense lists, and executing applied refunds. Each test calls a service method with a business
 * code and ids, parses the XML answer through Root or Result, and reads the tables back with Rows
 * or Scalar. Most expected amounts are derived from the constructor's stay, with prepay 100 and
 * costs 30, and its three orders.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using HISWebService.LabInterface;
using Xunit;

namespace HISWebService.Tests.LabInterface
{
    /// <summary>
    /// LABService 的病区业务：申请退药、停止/签名/撤销医嘱、退费申请、住院发药申请单、写退费单
    /// </summary>
    public class LabServiceNurseTests : TestDatabase
    {
        /// <summary>
        /// Seeds nurse 3001 in dept W1, doctor 3003, ward WD1 belonging to W1, and stay 50 for
        /// patient 8. xUnit builds a new instance per test, so this runs before every test.
        /// </summary>
        public LabServiceNurseTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('3001', '3001', 'W1', 'H1'), ('3003', '3003', 'D1', 'H1')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('W1', '内科病区'), ('PH', '住院药房'), ('LAB', '检验科')");
            Exec("INSERT INTO WARD (WARD_ID, WARD_NAME, UNIT_DEPT_ID) VALUES ('WD1', '内科一病区', 'W1')");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME) VALUES (8, '王芳')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, PAT_WARD_ID, BED_ID, CHARGE_CLASS_ID, PAT_IN_STATUS, TOTAL_PREPAY, TOTAL_COSTS)"
                + " VALUES (50, 8, 'H1', 'WD1', 3, 1, 1, 100, 30)");
            // Order 700 is a PH drug and 701 a lab test, both at status 7 and billed below. Order
            // 702 is an unbilled test at status 1 that the sign, delete and dispense cases act on.
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, ORDER_MAIN_ID, ORDER_PROP, ORDER_TYPE, CHARGE_PRICE, ORDER_NAME, PRICE,"
                + " GET_QUANTITY, GET_UNIT, SPEC, ORDER_STATUS, EXE_DEPT_ID, ORDER_DOC_ID, NURSE_DEPT_ID, DOC_ORDER_ID) VALUES"
                + " (700, 50, 8, 'H1', 60, 1, 2, 410, '阿莫西林', 5, 2, '盒', '0.25g*24', 7, 'PH', '3003', 'W1', 600),"
                + " (701, 50, 8, 'H1', 61, 2, 2, 300, '血常规', 20, 1, '次', '项', 7, 'LAB', '3003', 'W1', 601),"
                + " (702, 50, 8, 'H1', 62, 2, 2, 301, '血糖', 8, 1, '次', '项', 1, 'LAB', '3003', 'W1', 602)");
            // Bill 900 holds 2 boxes at 5 (amount 10) and bill 901 one test at 20; these
            // quantities cap what the refund tests may apply for.
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, PAT_IN_HOS_ID, IN_PAT_ID, IN_ORDER_ID, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, QUANTITY, PRICE, AMOUNT, EXEC_DEPT_ID)"
                + " VALUES (900, 50, 8, 700, 410, '阿莫西林', 2, 5, 10, 'PH'), (901, 50, 8, 701, 300, '血常规', 1, 20, 20, 'LAB')");
        }

        private static XElement Root(string answer)
        {
            return XDocument.Parse(answer).Root;
        }

        private static string Result(string answer)
        {
            return (string)Root(answer).Element("result");
        }

        /// <summary>
        /// Returns the first column of the first row, so the query must match at least one row.
        /// </summary>
        private static object Scalar(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        /// <summary>
        /// Builds a drug refund request for bill 900 at price 5 in which only the quantity varies,
        /// so quantity times 5 gives the expected amount.
        /// </summary>
        private static string DrugRefund(int quantity)
        {
            return "<root><data><Quantity>" + quantity + "</Quantity><DrugPriceId>410</DrugPriceId><ChargeUnit>1</ChargeUnit><ExecDeptId>PH</ExecDeptId>"
                + "<InBillId>900</InBillId><DocId>3003</DocId><refundReason>过敏</refundReason><Price>5</Price><ChargePriceName>阿莫西林</ChargePriceName>"
                + "<ChargeUnitName>盒</ChargeUnitName><Spec>0.25g*24</Spec><DispenseDetailId>0</DispenseDetailId><invoiceItemId></invoiceItemId></data></root>";
        }

        /// <summary>
        /// The amount element acts as a quantity checked against bill 901's single unit, as the
        /// over-limit message below shows.
        /// </summary>
        private static string CostRefund(int amount)
        {
            return "<root><data><amount>" + amount + "</amount><chargePriceId>300</chargePriceId><chargeUnit>1</chargeUnit><execDeptId>LAB</execDeptId>"
                + "<RefundReason>重复</RefundReason><inBillId>901</inBillId><backDocId>3003</backDocId><price>20</price><chargePriceName>血常规</chargePriceName>"
                + "<unitName>次</unitName><spec>项</spec><invoiceItemId></invoiceItemId></data></root>";
        }

        [Fact]
        public void ApplyDrugSer_AppliesToReturnNoMoreThanTheBilledDrug()
        {
            // Applying for 1 of the 2 billed boxes stores AMOUNT 1 × 5 = 5, and the answer's
            // RefunIdList carries the new REFUND_ID.
            XElement output = Root(new LABService().ApplyDrugSer("1", 50, 8, "WD1", "3001", "1", "", DrugRefund(1)));
            Assert.Equal("1", (string)output.Element("result"));
            var record = Rows("SELECT * FROM IN_REFUND_RECORD")[0];
            Assert.Equal(record["REFUND_ID"].ToString(), (string)output.Element("RefunIdList").Element("RefundInfo").Element("RefundId"));
            Assert.Equal(6L, record["REFUND_STATUS"]);
            Assert.Equal(1L, record["REFUND_TYPE"]);
            Assert.Equal("WD1", record["WARD_ID"]);
            Assert.Equal("过敏", record["REFUND_REASON"]);
            Assert.Equal(5m, Convert.ToDecimal(record["AMOUNT"]));
            // Once bill 900 has an application, a further one is refused, and malformed XML gives
            // result 0; neither adds a row.
            Assert.Equal("其他人员已经执行过退费操作，无法执行", (string)Root(new LABService().ApplyDrugSer("1", 50, 8, "WD1", "3001", "1", "", DrugRefund(2))).Element("ErrMsg"));
            Assert.Equal("0", Result(new LABService().ApplyDrugSer("1", 50, 8, "WD1", "3001", "1", "", "<root>")));
            Assert.Single(Rows("SELECT * FROM IN_REFUND_RECORD"));
        }

        [Fact]
        public void RefundInterface_AppliesForTheCostByTheExecutingDeptsWay()
        {
            // With LAB's default setting the application is stored at status 3, type 2, and a
            // second one on the same bill is refused.
            Assert.Equal("1", Result(new LABService().RefundInterface("1", 50, 8, "WD1", "3001", CostRefund(1))));
            var record = Rows("SELECT * FROM IN_REFUND_RECORD")[0];
            Assert.Equal(3L, record["REFUND_STATUS"]);
            Assert.Equal(2L, record["REFUND_TYPE"]);
            Assert.Equal("重复", record["REFUND_REASON"]);
            Assert.Equal("其他人员已经执行过退费操作，无法执行", (string)Root(new LABService().RefundInterface("1", 50, 8, "WD1", "3001", CostRefund(1))).Element("ErrMsg"));
            Exec("DELETE FROM IN_REFUND_RECORD");
            // Setting BACK_CHARGE_TYPE 7 on LAB changes the path: amount 2 exceeds the one billed
            // unit, while amount 1 is stored at status 6 instead of 3.
            Exec("UPDATE DEPARTMENT SET BACK_CHARGE_TYPE = 7 WHERE DEPT_ID = 'LAB'");
            Assert.StartsWith("您输入的数量总计超过最大可退数量1", (string)Root(new LABService().RefundInterface("1", 50, 8, "WD1", "3001", CostRefund(2))).Element("ErrMsg"));
            Assert.Equal("1", Result(new LABService().RefundInterface("1", 50, 8, "WD1", "3001", CostRefund(1))));
            Assert.Equal(6L, Scalar("SELECT REFUND_STATUS FROM IN_REFUND_RECORD"));
        }

        [Fact]
        public void StopOrders_StopsSignsOrDropsTheNursesOrders()
        {
            // Business code 1 stops order 701, taking the stop doctor from ORDER_DOC_ID and the
            // nurse dept from user 3001's USERS_SYS row. Stopping it again fails, and an unknown
            // id is reported as missing.
            Assert.Equal("1", Result(new LABService().StopOrders("1", 50, "3001", "701", "WD1")));
            var order = Rows("SELECT * FROM IN_ORDER WHERE IN_ORDER_ID = 701")[0];
            Assert.Equal("3003", order["STOP_DOC_ID"]);
            Assert.Equal("3001", order["STOP_NURSE_ID"]);
            Assert.Equal("W1", order["STOP_NURSE_DEPT_ID"]);
            Assert.Equal("停止失败", (string)Root(new LABService().StopOrders("1", 50, "3001", "701", "WD1")).Element("ErrMsg"));
            Assert.Equal("无此医嘱信息", (string)Root(new LABService().StopOrders("1", 50, "3001", "799", "WD1")).Element("ErrMsg"));

            // Business code 2 signs order 702, moving ORDER_STATUS from 1 to 3; a repeat sign or
            // an empty id list is refused.
            Assert.Equal("1", Result(new LABService().StopOrders("2", 50, "3001", "702", "WD1")));
            Assert.Equal(3L, Scalar("SELECT ORDER_STATUS FROM IN_ORDER WHERE IN_ORDER_ID = 702"));
            Assert.Equal("3001", Scalar("SELECT SIGN_NURSE_ID FROM IN_ORDER WHERE IN_ORDER_ID = 702"));
            Assert.Equal("医嘱[血糖]已处理，请刷新！", (string)Root(new LABService().StopOrders("2", 50, "3001", "702", "WD1")).Element("ErrMsg"));
            Assert.Equal("医嘱为空", (string)Root(new LABService().StopOrders("2", 50, "3001", "", "WD1")).Element("ErrMsg"));

            // Business code 3 refuses the stopped order 701 but deletes 702, which was signed just
            // above, so these steps must stay after the sign step.
            Assert.Equal("删除失败", (string)Root(new LABService().StopOrders("3", 50, "3001", "701", "WD1")).Element("ErrMsg"));
            Assert.Equal("删除成功", (string)Root(new LABService().StopOrders("3", 50, "3001", "702", "WD1")).Element("ErrMsg"));
            Assert.Empty(Rows("SELECT * FROM IN_ORDER WHERE IN_ORDER_ID = 702"));
        }

        [Fact]
        public void StopOrders_NurseSignNeedsEnoughPrepay()
        {
            // The sign now costs 10 × 8 = 80 against a balance of 100 − 30 = 70, so it is refused
            // and the status stays 1.
            Exec("UPDATE IN_ORDER SET GET_QUANTITY = 10 WHERE IN_ORDER_ID = 702");
            Assert.Equal("患者预交金余额70.00元，不足支付本次费用80.00元！", (string)Root(new LABService().StopOrders("2", 50, "3001", "702", "WD1")).Element("ErrMsg"));
            Assert.Equal(1L, Scalar("SELECT ORDER_STATUS FROM IN_ORDER WHERE IN_ORDER_ID = 702"));
        }

        [Fact]
        public void ExecInsertDispenseInfo_BillsTheOrdersAndMakesTheDispenseList()
        {
            // Turns 702 into a signed PH drug item at price 8 so that dispensing picks it up.
            Exec("UPDATE IN_ORDER SET ORDER_STATUS = 3 WHERE IN_ORDER_ID = 702");
            Exec("UPDATE IN_ORDER SET ORDER_PROP = 1, EXE_DEPT_ID = 'PH', CHARGE_PRICE = 411 WHERE IN_ORDER_ID = 702");
            // Bills 1 × 8 = 8, which raises TOTAL_COSTS from 30 to 38. It also sets the order to
            // 7, writes track 111, and makes one DISPENSE_MAIN for PH and W1 whose detail points
            // at the new bill.
            XElement output = Root(new LABService().ExecInsertDispenseInfo("1", "50", "702", "3001", ""));
            Assert.Equal("True", (string)output.Element("IsSucce"));
            var bill = Rows("SELECT * FROM IN_BILL_RECORD WHERE IN_ORDER_ID = 702")[0];
            Assert.Equal(8m, Convert.ToDecimal(bill["AMOUNT"]));
            Assert.Equal(38m, Convert.ToDecimal(Scalar("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 50")));
            Assert.Equal(7L, Scalar("SELECT ORDER_STATUS FROM IN_ORDER WHERE IN_ORDER_ID = 702"));
            Assert.Equal(111L, Scalar("SELECT TRACK_TYPE FROM ORDER_TRACK WHERE ORDER_ID = 702"));
            var main = Rows("SELECT * FROM DISPENSE_MAIN")[0];
            Assert.Equal("PH", main["PHARMACY_ID"]);
            Assert.Equal("W1", main["WARD_ID"]);
            var detail = Rows("SELECT * FROM DISPENSE_DETAIL")[0];
            Assert.Equal(main["DISPENSE_ID"], detail["DISPENSE_ID"]);
            Assert.Equal(bill["IN_BILL_ID"], detail["IN_BILL_ID"]);
            Assert.Equal(1m, Convert.ToDecimal(detail["QUANTITY"]));
            // An unknown order is reported in MessageRes, but unknown user 7777 throws instead of
            // answering. Business code 2 with ids matching no stay still answers success.
            Assert.Equal("获取患者医嘱信息失败！", (string)Root(new LABService().ExecInsertDispenseInfo("1", "50", "799", "3001", "")).Element("MessageRes"));
            Assert.Equal("获取工作人员系统账号信息模型失败！", Assert.Throws<Exception>(() => new LABService().ExecInsertDispenseInfo("1", "50", "702", "7777", "")).Message);
            Assert.Equal("True", (string)Root(new LABService().ExecInsertDispenseInfo("2", "5", "1", "3001", "")).Element("IsSucce"));
        }

        [Fact]
        public void ExecInsertDispenseInfo_MakesTheDispenseListOfEachPatient()
        {
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME) VALUES (9, '李强')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, PAT_WARD_ID, BED_ID, CHARGE_CLASS_ID, PAT_IN_STATUS, TOTAL_PREPAY, TOTAL_COSTS)"
                + " VALUES (51, 9, 'H1', 'WD1', 4, 1, 1, 100, 0)");
            Exec("UPDATE IN_ORDER SET ORDER_STATUS = 3, ORDER_PROP = 1, EXE_DEPT_ID = 'PH', CHARGE_PRICE = 411 WHERE IN_ORDER_ID = 702");
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, ORDER_MAIN_ID, ORDER_PROP, ORDER_TYPE, CHARGE_PRICE, ORDER_NAME, PRICE,"
                + " GET_QUANTITY, GET_UNIT, SPEC, ORDER_STATUS, EXE_DEPT_ID, ORDER_DOC_ID, NURSE_DEPT_ID, DOC_ORDER_ID) VALUES"
                + " (703, 51, 9, 'H1', 63, 1, 2, 411, '血糖', 8, 1, '次', '项', 3, 'PH', '3003', 'W1', 603)");
            // Stays and orders go in as comma-separated lists, and one DISPENSE_MAIN is made for
            // each stay.
            Assert.Equal("True", (string)Root(new LABService().ExecInsertDispenseInfo("1", "50,51", "702,703", "3001", "")).Element("IsSucce"));
            Assert.Equal(2, Rows("SELECT * FROM DISPENSE_MAIN").Count);
        }

        [Fact]
        public void ExecRefundRecord_RefundsTheAppliedRecordsAndTracksTheOrders()
        {
            // Record 80 on bill 901 is at status 6 and record 81 on bill 900 at status 3; only the
            // first can be executed.
            Exec("INSERT INTO IN_REFUND_RECORD (REFUND_ID, PAT_IN_HOS_ID, IN_PAT_ID, IN_BILL_ID, QUANTITY, PRICE, REFUND_STATUS, NURSE_ID) VALUES"
                + " (80, 50, 8, 901, 1, 20, 6, '3001'), (81, 50, 8, 900, 1, 5, 3, '3001')");
            // Executing 80 sets it to 7, adds a −20 bill tied to REFUND_ID 80, and cuts
            // TOTAL_COSTS from 30 to 10. It also tracks type 223 for order 701 with that order's
            // DOC_ORDER_ID 601.
            Assert.Equal("True", (string)Root(new LABService().ExecRefundRecord("1", "8", "80", "3001", "")).Element("IsSucce"));
            Assert.Equal(7L, Scalar("SELECT REFUND_STATUS FROM IN_REFUND_RECORD WHERE REFUND_ID = 80"));
            var bill = Rows("SELECT * FROM IN_BILL_RECORD WHERE REFUND_ID = 80")[0];
            Assert.Equal(-20m, Convert.ToDecimal(bill["AMOUNT"]));
            Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 50")));
            var track = Rows("SELECT * FROM ORDER_TRACK WHERE TRACK_TYPE = 223")[0];
            Assert.Equal(701L, track["ORDER_ID"]);
            Assert.Equal(601L, track["ORDER_DOC_ID"]);
            // Record 81 is refused for its status and a blank id is refused, so one negative bill
            // remains.
            Assert.Equal("错误退费信息状态", (string)Root(new LABService().ExecRefundRecord("1", "8", "81", "3001", "")).Element("MessageRes"));
            Assert.Equal("请选择待退费用", (string)Root(new LABService().ExecRefundRecord("1", "8", " ", "3001", "")).Element("MessageRes"));
            Assert.Single(Rows("SELECT * FROM IN_BILL_RECORD WHERE AMOUNT < 0"));
        }
    }
}
