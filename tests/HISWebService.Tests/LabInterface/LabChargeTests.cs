/*
 * Drives LabBll's inpatient and outpatient charging paths against the shared test database. These
 * paths are executing and billing orders, revoking bills, refund requests and confirmations, drug
 * dispensing and stock return, barcode flags, charges without an order, charge-item maintenance
 * and registration. Each test starts from the fixture rows written in the constructor. It calls
 * one or more LabBll methods in sequence and then reads the tables back with Rows and Scalar to
 * check bills, patient costs, statuses and tracks. The order of calls matters: refunds and
 * revocations first need Execute700 to have billed order 700, and confirmations need a refund id
 * from Request700.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using HISWebService.LabInterface;
using Xunit;

namespace HISWebService.Tests.LabInterface
{
    /// <summary>
    /// LAB 接口计费、撤销与退费：LABService 的 LABInCharge、LABBatchInCharge、ZYRevocationBilling、MZRevocationBilling(New)、LABOutCharge、
    /// LABInRefund(New)、LABUpdateFlagBarcode、SaveChargePrice、LABInChargeNotInOrders、AddRegistrationAndDocRegister 所调的 LabBll 方法
    /// </summary>
    public class LabChargeTests : TestDatabase
    {
        /// <summary>
        /// Fixture shared by every test. Order 700 belongs to patient 50, whose prepay is 1000.
        /// Order 701 belongs to patient 51, whose prepay of 10 cannot cover the 20 charge. Both
        /// orders bill charge item 300 at a price of 20.
        /// </summary>
        public LabChargeTests()
        {
            // The LAB user 3001 executes lab orders, the PH user 3002 handles pharmacy drug
            // orders, and 3003 is the ordering doctor.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('3001', '3001', 'LAB', 'H1'), ('3002', '3002', 'PH', 'H1'), ('3003', '3003', 'D1', 'H1')");
            // A LAB user flagged invalid, used to provoke the voided-account error.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('3009', '3009', 'LAB', 'H1', 1)");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('LAB', '检验科'), ('CT', 'CT室'), ('PH', '住院药房')");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME) VALUES (8, '王芳'), (9, '李强')");
            // TOTAL_COSTS starts at 0 so that every later Costs check reads exactly what the
            // tested call added or took back.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, PAT_WARD_ID, BED_ID, CHARGE_CLASS_ID, PAT_IN_STATUS, TOTAL_PREPAY, TOTAL_COSTS)"
                + " VALUES (50, 8, 'H1', 'W1', 3, 1, 1, 1000, 0), (51, 9, 'H1', 'W1', 4, 1, 1, 10, 0)");
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO) VALUES (3, 'W1', '12'), (4, 'W1', '13')");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, CHARGE_TYPE, MEASURE_UNIT_ID, SPEC) VALUES (300, 'C300', '血常规', 20, 3001, 2, '项')");
            Exec("INSERT INTO MEASURE_UNIT (MEASURE_UNIT_ID, MEASURE_UNIT_NAME) VALUES (2, '次')");
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, ORDER_NAME, ORDER_STATUS) VALUES (600, 50, '血常规', 1), (601, 51, '血常规', 1)");
            // Both in-orders start at ORDER_STATUS 3 with GET_QUANTITY 1 and price 20, so
            // executing one bills 20 × 1 = 20.
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, DOC_ORDER_ID, ORDER_MAIN_ID, ORDER_PROP, CHARGE_PRICE, ORDER_NAME, PRICE,"
                + " GET_QUANTITY, ORDER_STATUS, EXE_DEPT_ID, ORDER_DOC_ID, NURSE_DEPT_ID) VALUES (700, 50, 8, 'H1', 600, 60, 2, 300, '血常规', 20, 1, 3, 'LAB', '3003', 'W1'),"
                + " (701, 51, 9, 'H1', 601, 61, 2, 300, '血常规', 20, 1, 3, 'LAB', '3003', 'W1')");
        }

        /// <summary>
        /// Parses a reply and asserts FlagSuc is "1". ErrMsg is passed as the assertion message, so
        /// a failing test shows the server's own error text.
        /// </summary>
        private static XElement Ok(string answer)
        {
            XElement output = XElement.Parse(answer);
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            return output;
        }

        /// <summary>
        /// Parses a reply, asserts FlagSuc is "0" and returns ErrMsg so the caller can compare the
        /// exact error text.
        /// </summary>
        private static string Fail(string answer)
        {
            XElement output = XElement.Parse(answer);
            Assert.Equal("0", (string)output.Element("FlagSuc"));
            return (string)output.Element("ErrMsg");
        }

        /// <summary>
        /// Returns the first column of the first row, so the query must return at least one row.
        /// </summary>
        private static object Scalar(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        /// <summary>
        /// Reads the running TOTAL_COSTS of an inpatient stay, which billing raises and refunds
        /// lower.
        /// </summary>
        private static decimal Costs(int patInHosId)
        {
            return Convert.ToDecimal(Scalar("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = @p0", patInHosId));
        }

        /// <summary>
        /// Sums the bills of one in-order. IFNULL gives 0 when no bill row exists, so a fully
        /// deleted or netted-out order reads as 0.
        /// </summary>
        private static decimal BillSum(int inOrderId)
        {
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(AMOUNT), 0) FROM IN_BILL_RECORD WHERE IN_ORDER_ID = @p0", inOrderId));
        }

        /// <summary>
        /// 检验科执行（划价）医嘱 700
        /// </summary>
        private static void Execute700()
        {
            // Signed by 3001 in LAB with empty extra data, so the defaults apply, including the
            // prepay check. Patient 50's prepay of 1000 covers it.
            Ok(new LabBll().LabInOrdersExe(50, "700", "3001", ""));
        }

        /// <summary>
        /// 申请退医嘱 700 的费用（退费状态 status），返回退费申请ID
        /// </summary>
        private static decimal Request700(int status)
        {
            // The requested refund status is sent inside the data XML. Status 7 is confirmed at
            // once, while 6 waits for confirmation in these tests.
            Ok(new LabBll().LabInChargeRefundReq(50, "700", "3003", "<data><RefundStatus>" + status + "</RefundStatus></data>"));
            // Takes the highest REFUND_ID as the record just written, which holds while a test
            // makes one request at a time.
            return Convert.ToDecimal(Scalar("SELECT MAX(REFUND_ID) FROM IN_REFUND_RECORD"));
        }

        /// <summary>
        /// One execution of order 700 should bill 20 to LAB and mark the bill executed. It should
        /// raise the patient's costs by 20, move the order to status 7 with track type 111 and
        /// write one pre-execution row.
        /// </summary>
        [Fact]
        public void LabInOrdersExe_BillsTheOrderAndMarksItExecuted()
        {
            XElement output = Ok(new LabBll().LabInOrdersExe(50, "700", "3001", ""));
            var bill = Rows("SELECT * FROM IN_BILL_RECORD WHERE IN_ORDER_ID = 700")[0];
            Assert.Equal(20m, Convert.ToDecimal(bill["AMOUNT"]));
            Assert.Equal("LAB", bill["EXEC_DEPT_ID"]);
            Assert.Equal(1L, bill["FLAG_EXEC"]);
            Assert.Equal(20m, Costs(50));
            // The reply echoes the bill id under Details/Detail, so callers can tie their item to
            // the bill.
            Assert.Equal(bill["IN_BILL_ID"].ToString(), (string)output.Element("Details").Element("Detail").Element("IN_BILL_ID"));
            Assert.Equal(7L, Scalar("SELECT ORDER_STATUS FROM IN_ORDER WHERE IN_ORDER_ID = 700"));
            Assert.Equal(111L, Scalar("SELECT TRACK_TYPE FROM ORDER_TRACK WHERE ORDER_ID = 700"));
            Assert.Single(Rows("SELECT * FROM ORDER_PRE_EXEC WHERE IN_ORDER_ID = 700"));
            // Executing the same order a second time finds nothing left to bill and fails. BillSum
            // staying at 20 proves that no duplicate bill was written.
            Assert.Equal("不存在未计费项目！", Fail(new LabBll().LabInOrdersExe(50, "700", "3001", "")));
            Assert.Equal(20m, BillSum(700));
        }

        /// <summary>
        /// Each bad input below is refused with its own message. None of them leaves a bill or an
        /// execution-failure track.
        /// </summary>
        [Fact]
        public void LabInOrdersExe_RefusesBadStaffPatientOrPrepayAndKeepsNothing()
        {
            // 7777 has no USERS_SYS row. 3009 exists but is flagged invalid, which gives a
            // different message.
            Assert.Equal("获取工作人员系统账号信息模型失败！", Fail(new LabBll().LabInOrdersExe(50, "700", "7777", "")));
            Assert.Equal("工作人员系统账号信息已经作废！", Fail(new LabBll().LabInOrdersExe(50, "700", "3009", "")));
            Assert.Equal("获取病人信息失败！", Fail(new LabBll().LabInOrdersExe(99, "700", "3001", "")));
            Assert.Equal("正式医嘱表编号不能为空！", Fail(new LabBll().LabInOrdersExe(50, "", "3001", "")));
            // Patient 51 has 10 prepaid against a 20 charge, so the default prepay check refuses.
            // The message names bed 13 through the BED join.
            Assert.Equal("患者 [13]床 李强 费用不足，不能执行项目！", Fail(new LabBll().LabInOrdersExe(51, "701", "3001", "")));
            // IsLimitPrepay 0 turns the prepay check off, so the same order now bills and costs
            // rise to 20 despite only 10 prepaid.
            Ok(new LabBll().LabInOrdersExe(51, "701", "3001", "<data><IsLimitPrepay>0</IsLimitPrepay><IsReturnDetail>0</IsReturnDetail></data>"));
            Assert.Equal(20m, Costs(51));
            Assert.Empty(Rows("SELECT * FROM ORDER_EXE_FAIL_TRACK"));
        }

        /// <summary>
        /// Two calls are made. The first moves the order to CT and bills it unexecuted. The second,
        /// with IsExec 2, executes the existing pending bill instead of billing again.
        /// </summary>
        [Fact]
        public void LabInOrdersExe_ChangesTheExecutingDeptAndTallyesPendingBillsLater()
        {
            // ExeDeptId changes the executing department and writes a type 98 track whose memo
            // names the old and new department names. IsExec 0 leaves the bill's FLAG_EXEC at 0.
            Ok(new LabBll().LabInOrdersExe(50, "700", "3001", "<data><ExeDeptId>CT</ExeDeptId><IsExec>0</IsExec></data>"));
            Assert.Equal("CT", Scalar("SELECT EXE_DEPT_ID FROM IN_ORDER WHERE IN_ORDER_ID = 700"));
            Assert.Equal("由[检验科]修改为[CT室]", Scalar("SELECT TRACK_MEMO FROM ORDER_TRACK WHERE TRACK_TYPE = 98"));
            Assert.Equal(0L, Scalar("SELECT FLAG_EXEC FROM IN_BILL_RECORD WHERE IN_ORDER_ID = 700"));
            // IsExec 2 finds the pending bill for order 700 and sets FLAG_EXEC to 1. The reply
            // lists the order under Details.
            XElement output = Ok(new LabBll().LabInOrdersExe(50, "700", "3001", "<data><IsExec>2</IsExec></data>"));
            Assert.Equal(1L, Scalar("SELECT FLAG_EXEC FROM IN_BILL_RECORD WHERE IN_ORDER_ID = 700"));
            Assert.Equal("700", (string)output.Element("Details").Element("Detail").Element("IN_ORDER_ID"));
            // Costs stay at 20 after both calls, so the second call added no new amount.
            Assert.Equal(20m, Costs(50));
        }

        /// <summary>
        /// A batch holds one InOrderIdStr per patient, with the stay id in the PatInHosId
        /// attribute. Patient 50 succeeds and 51 fails on prepay.
        /// </summary>
        [Fact]
        public void LabBatchInOrdersExe_BillsEachPatientAndNamesThoseThatFailed()
        {
            string xml = "<Data><InOrderIdStr PatInHosId=\"50\">700</InOrderIdStr><InOrderIdStr PatInHosId=\"51\">701</InOrderIdStr></Data>";
            //错误串以 & 相隔
            string output = new LabBll().LabBatchInOrdersExe(xml, "3001", "");
            // FlagSuc 2 marks a partial success. Successful details are grouped by DetailsItem id,
            // which is the stay id.
            Assert.StartsWith("<output><FlagSuc>2</FlagSuc>", output);
            Assert.Contains("<Details><Data><DetailsItem id=\"50\"><Detail><IN_ORDER_ID>700</IN_ORDER_ID>", output);
            XElement parsed = XElement.Parse(output);
            Assert.Equal("51", (string)parsed.Element("FailPatInHosIds"));
            // Each failure is written as stayId#message followed by &. With one failure the result
            // is the id 51, the prepay message and a single trailing &.
            Assert.Equal("51#患者 [13]床 李强 费用不足，不能执行项目！&", (string)parsed.Element("ErrMsg"));
            Assert.Equal(20m, BillSum(700));
            Assert.Equal(0m, BillSum(701));
            // An invalid executing user fails the whole batch with FlagSuc 0 before any patient is
            // processed.
            Assert.Equal("工作人员系统账号信息已经作废！", Fail(new LabBll().LabBatchInOrdersExe(xml, "3009", "")));
        }

        /// <summary>
        /// Revoking executed order 700 removes its bill rather than writing a negative one, and
        /// returns costs to 0. It sets both the in-order 700 and its doctor order 600 to status 5.
        /// </summary>
        [Fact]
        public void LabRevocationOutCharge_TakesBackTheBillsAndFailsTheOrders()
        {
            Execute700();
            Ok(new LabBll().LabRevocationOutCharge(50, "700", "3001"));
            Assert.Empty(Rows("SELECT * FROM IN_BILL_RECORD"));
            Assert.Equal(0m, Costs(50));
            Assert.Equal(5L, Scalar("SELECT ORDER_STATUS FROM IN_ORDER WHERE IN_ORDER_ID = 700"));
            Assert.Equal(5L, Scalar("SELECT ORDER_STATUS FROM DOC_ORDER WHERE DOC_ORDER_ID = 600"));
            Assert.Equal("获取病人信息失败！", Fail(new LabBll().LabRevocationOutCharge(99, "700", "3001")));
            Assert.Equal("正式医嘱表编号不能为空！", Fail(new LabBll().LabRevocationOutCharge(50, "", "3001")));
        }

        /// <summary>
        /// A refund request at status 7 is confirmed immediately. It should record the refund
        /// amount of 20 with the requesting doctor and offset the bill with a -20 row tied to the
        /// refund id.
        /// </summary>
        [Fact]
        public void LabInChargeRefundReq_ConfirmedAtOnceWritesTheNegativeBill()
        {
            Execute700();
            decimal refundId = Request700(7);
            var record = Rows("SELECT * FROM IN_REFUND_RECORD WHERE REFUND_ID = @p0", refundId)[0];
            Assert.Equal(7L, record["REFUND_STATUS"]);
            Assert.Equal(20m, Convert.ToDecimal(record["AMOUNT"]));
            Assert.Equal("3003", record["DOC_ID"]);
            Assert.Equal(-20m, Convert.ToDecimal(Scalar("SELECT AMOUNT FROM IN_BILL_RECORD WHERE REFUND_ID = @p0", refundId)));
            // The original 20 plus the -20 refund bill sum to 0, and costs drop back from 20 to 0.
            Assert.Equal(0m, BillSum(700));
            Assert.Equal(0m, Costs(50));
            // The order is now fully refunded, so a second request finds nothing to refund.
            Assert.Equal("没有要退的费用！", Fail(new LabBll().LabInChargeRefundReq(50, "700", "3003", "<data><RefundStatus>7</RefundStatus></data>")));
        }

        /// <summary>
        /// BACK_CHARGE_TYPE 5 on LAB adds a second step. The department confirmation moves the
        /// refund to status 3 without touching money, and only the inpatient office confirmation
        /// (LabInChargeRefundSure) writes the refund and sets status 7.
        /// </summary>
        [Fact]
        public void LabInChargeRefund_DeptConfirmsThenInHospitalOfficeConfirms()
        {
            Execute700();
            // This must be set before the request, because it decides the confirmation path taken
            // later.
            Exec("UPDATE DEPARTMENT SET BACK_CHARGE_TYPE = 5 WHERE DEPT_ID = 'LAB'");
            decimal refundId = Request700(6);
            Assert.Equal(20m, Costs(50));
            // After the department step, costs are still 20, which shows that no money moved yet.
            Assert.Equal("本科室退费确认成功,请到住院处确认！", (string)Ok(new LabBll().LabInChargeRefund(50, refundId.ToString(), "3001", "")).Element("ReturnValue"));
            Assert.Equal(3L, Scalar("SELECT REFUND_STATUS FROM IN_REFUND_RECORD WHERE REFUND_ID = @p0", refundId));
            Assert.Equal(20m, Costs(50));
            Ok(new LabBll().LabInChargeRefundSure(50, refundId.ToString(), "3001", ""));
            Assert.Equal(7L, Scalar("SELECT REFUND_STATUS FROM IN_REFUND_RECORD WHERE REFUND_ID = @p0", refundId));
            Assert.Equal(0m, BillSum(700));
            Assert.Equal(0m, Costs(50));
            // Confirming again is refused once the record has left the awaiting-confirmation
            // status.
            Assert.Equal("退费申请不是正常需要确认的状态！", Fail(new LabBll().LabInChargeRefundSure(50, refundId.ToString(), "3001", "")));
            Assert.Equal("获取退费记录表失败！", Fail(new LabBll().LabInChargeRefund(50, "999", "3001", "")));
            Assert.Equal("退费申请表编号不能为空！", Fail(new LabBll().LabInChargeRefundSure(50, "", "3001", "")));
        }

        /// <summary>
        /// IsApplyOrRefund returns null when there is nothing to refund or refunding is blocked. It
        /// returns the ids of pending applications when there are some, and an empty list once they
        /// are all refunded.
        /// </summary>
        [Fact]
        public void LabInRefundNew_AppliesFirstThenRefundsTheAppliedRecords()
        {
            Execute700();
            LabBll lab = new LabBll();
            // Before any application it returns null.
            Assert.Null(lab.IsApplyOrRefund(50, "700", "3003"));
            decimal refundId = Request700(6);
            // A fresh LabBll is used for each step so that no state cached in the earlier instance
            // affects the lookup.
            lab = new LabBll();
            var ids = lab.IsApplyOrRefund(50, "700", "3003");
            Assert.Equal(new[] { refundId }, ids);
            // The ids are joined with a trailing comma. Without BACK_CHARGE_TYPE set, one
            // LabInChargeRefund call confirms directly to status 7 and returns costs to 0.
            Ok(lab.LabInChargeRefund(50, string.Join(",", ids) + ",", "3001", ""));
            Assert.Equal(7L, Scalar("SELECT REFUND_STATUS FROM IN_REFUND_RECORD WHERE REFUND_ID = @p0", refundId));
            Assert.Equal(0m, Costs(50));
            Assert.Empty(new LabBll().IsApplyOrRefund(50, "700", "3003"));
            // A patient marked for middle settlement blocks both the lookup (null) and any new
            // refund request.
            Exec("UPDATE PAT_IN_HOSPITAL SET FLAG_CAN_MIDDLE_SETTLE = 1 WHERE PAT_IN_HOS_ID = 50");
            Assert.Null(new LabBll().IsApplyOrRefund(50, "700", "3003"));
            Assert.Equal("该患者已申请中间结算,暂不允许申请退费！", Fail(new LabBll().LabInChargeRefundReq(50, "700", "3003", "<data><RefundStatus>2</RefundStatus></data>")));
        }

        /// <summary>
        /// Order 710 is a drug order executed by the pharmacy user 3002. Execution consumes the
        /// dispense request, takes 2 from stock and bills 12.5 × 2 = 25. A refund then puts the 2
        /// back.
        /// </summary>
        [Fact]
        public void SelfDeptDrugOrder_IsDispensedOnExecutionAndRefundedBackToStock()
        {
            // DRUG_PRICE 410 points at spec 420, which is the DRUG_STOCK_ID_SPEC of stock row 90
            // in PH. That link lets execution find the stock to reduce.
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, CHARGE_NAME, PACKAGE_UNIT_ID, PACKAGE_UNIT_NAME, PRICE) VALUES (410, 420, '阿莫西林', 1, '盒', 12.5)");
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (ID, DEPT_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, QUANTITY) VALUES (90, 'PH', 420, 1, 10)");
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, ORDER_MAIN_ID, ORDER_PROP, CHARGE_PRICE, ORDER_NAME, PRICE, GET_QUANTITY,"
                + " ORDER_STATUS, EXE_DEPT_ID) VALUES (710, 50, 8, 'H1', 62, 1, 410, '阿莫西林', 12.5, 2, 3, 'PH')");
            Exec("INSERT INTO DISPENSE_REQ (REQ_ID, PAT_IN_HOS_ID, IN_PAT_ID, IN_ORDER_ID, PHARMACY_ID, WARD_ID, DRUG_CHARGE_ID, QUANTITY, HOSPITAL_ID)"
                + " VALUES (80, 50, 8, 710, 'PH', 'W1', 410, 2, 'H1')");
            Ok(new LabBll().LabInOrdersExe(50, "710", "3002", ""));
            // Stock goes from 10 to 8 for the request quantity of 2.
            Assert.Equal(8m, Convert.ToDecimal(Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = 90")));
            Assert.Empty(Rows("SELECT * FROM DISPENSE_REQ"));
            var detail = Rows("SELECT * FROM DISPENSE_DETAIL")[0];
            Assert.Equal(25m, BillSum(710));
            // The dispense detail keeps the bill id, which is what later ties a refund back to the
            // dispensed stock.
            Assert.Equal(Scalar("SELECT IN_BILL_ID FROM IN_BILL_RECORD WHERE IN_ORDER_ID = 710"), detail["IN_BILL_ID"]);
            Assert.Equal(7L, Scalar("SELECT ORDER_STATUS FROM IN_ORDER WHERE IN_ORDER_ID = 710"));
            // ORDER BY TRACK_ID reads the first track written for the drug order, which is
            // expected to be type 150 rather than the lab order's 111.
            Assert.Equal(150L, Scalar("SELECT TRACK_TYPE FROM ORDER_TRACK WHERE ORDER_ID = 710 ORDER BY TRACK_ID"));

            Ok(new LabBll().LabInChargeRefundReq(50, "710", "3002", "<data><RefundStatus>6</RefundStatus></data>"));
            decimal refundId = Convert.ToDecimal(Scalar("SELECT REFUND_ID FROM IN_REFUND_RECORD"));
            // Confirming the status 6 request returns the dispensed 2 to stock (back to 10) and
            // nets the bill and the costs to 0.
            Ok(new LabBll().LabInChargeRefund(50, refundId.ToString(), "3002", ""));
            Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = 90")));
            Assert.Equal(0m, BillSum(710));
            Assert.Equal(0m, Costs(50));
            Assert.Equal(7L, Scalar("SELECT REFUND_STATUS FROM IN_REFUND_RECORD"));
        }

        /// <summary>
        /// The high-value refund path records an application of type 1 at status 6, linked to the
        /// dispense detail. Costs stay at 20 because nothing is confirmed yet.
        /// </summary>
        [Fact]
        public void LabInChargeRefundHighValue_AppliesAndHandsDispensedItemsToThePharmacy()
        {
            Execute700();
            // The dispense detail is written by hand from order 700's bill, so that the refund has
            // a dispensed item to hand to the pharmacy.
            Exec("INSERT INTO DISPENSE_DETAIL (DISPENSE_DETAIL_ID, PAT_IN_HOS_ID, IN_ORDER_ID, QUANTITY, IN_BILL_ID) SELECT 77, 50, 700, 1, IN_BILL_ID FROM IN_BILL_RECORD");
            Ok(new LabBll().LabInChargeRefundHighValue(50, "700", "3001", "<data><RefundStatus>6</RefundStatus></data>"));
            var record = Rows("SELECT * FROM IN_REFUND_RECORD")[0];
            Assert.Equal(1L, record["REFUND_TYPE"]);
            Assert.Equal(6L, record["REFUND_STATUS"]);
            Assert.Equal(77L, record["DISPENSE_DETAIL_ID"]);
            Assert.Equal(20m, Costs(50));
            // With one application already open for the order, a second one finds nothing left to
            // refund.
            Assert.Equal("没有要退的费用！", Fail(new LabBll().LabInChargeRefundHighValue(50, "700", "3001", "<data><RefundStatus>6</RefundStatus></data>")));
        }

        /// <summary>
        /// 门诊患者 5 用账户（余额 100）付了发票 30：诊疗明细 31（20 元）、32（7 元），医嘱明细 800、801
        /// </summary>
        private static void OutInvoice(string invoiceCode = null)
        {
            // Outpatient 5 with card 7. Orders 800 and 801 share main order 90 and prescription
            // P1, and 802 is a separate main order 91.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_NAME) VALUES (5, 'C005', 7, '王芳')");
            // The account starts at 73. Refunding both details of 20 and 7 raises it to 93 and
            // then to 100.
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE) VALUES (70, 5, 73)");
            Exec("INSERT INTO OUT_ORDERS (OUT_ORDER_ID, MAIN_ORDER_ID, PAT_ID, CARD_ID, REGISTER_ID, PRES_CODE, ORDER_STATUS, FLAG_INVALID)"
                + " VALUES (800, 90, 5, 7, 40, 'P1', 1, 0), (801, 90, 5, 7, 40, 'P1', 1, 0), (802, 91, 5, 7, 40, 'P2', 1, 0)");
            Exec("INSERT INTO OUT_CHARGE_MAIN (INVOICE_ID, OUT_PAT_ID, CARD_ID, AMOUNT, PREFERENTIAL_AMOUNT, MED_INSURANCE_AMOUNT, GET_AMOUNT, INVOICE_STATUS, INVOICE_CODE)"
                + " VALUES (30, 5, 7, 27, 0, 0, 27, 0, @p0)", invoiceCode);
            // Invoice 30 totals 27, split as detail 31 for 20 on order 800 and detail 32 for 7 on
            // order 801. Both are already executed by LAB.
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, OUT_PAT_ID, CARD_ID, ORDER_ID, CHARGE_ID, CHARGE_TYPE, PRICE, QUANTITY, AMOUNT,"
                + " PREFERENTIAL_AMOUNT, MED_INSURANCE_AMOUNT, GET_AMOUNT, EXE_DEPT_ID, FLAG_EXEC) VALUES (31, 30, 5, 7, 800, 300, 3001, 20, 1, 20, 0, 0, 20, 'LAB', 1),"
                + " (32, 30, 5, 7, 801, 300, 3001, 7, 1, 7, 0, 0, 7, 'LAB', 1)");
            Exec("INSERT INTO OUT_CHARGE_PAY (INVOICE_ID, PAY_TYPE_ID, AMOUNT) VALUES (30, 2, 27)");
        }

        /// <summary>
        /// Refunding one unprinted invoice detail credits the account, removes the detail and
        /// reduces the invoice and its payment. It also puts the item back to pricing in
        /// OUT_ORDER_CHARGE_TMP and resets the order to status 0.
        /// </summary>
        [Fact]
        public void LabOutpatBilling_PutsTheChargeBackToPricingAndRefundsTheAccount()
        {
            OutInvoice();
            // The last argument false means the money is refunded, not just the status changed.
            Ok(new LabBll().LabOutpatBilling("31", 5, "3001", false));
            // 73 + 20 = 93. A matching account record of 20 is written.
            Assert.Equal(93m, Convert.ToDecimal(Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 70")));
            Assert.Equal(20m, Convert.ToDecimal(Scalar("SELECT AMOUNT FROM PAT_ACCOUNT_RECORDS")));
            var tmp = Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP")[0];
            Assert.Equal(800L, tmp["ORDER_ID"]);
            Assert.Equal("P1", tmp["PRES_CODE"]);
            Assert.Equal(20m, Convert.ToDecimal(tmp["GET_AMOUNT"]));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID = 31"));
            // The invoice keeps only detail 32, so 27 − 20 = 7 both on the main row and on the
            // payment.
            Assert.Equal(7m, Convert.ToDecimal(Scalar("SELECT GET_AMOUNT FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = 30")));
            Assert.Equal(7m, Convert.ToDecimal(Scalar("SELECT AMOUNT FROM OUT_CHARGE_PAY WHERE INVOICE_ID = 30")));
            Assert.Equal(0L, Scalar("SELECT ORDER_STATUS FROM OUT_ORDERS WHERE OUT_ORDER_ID = 800"));

            // Refunding the last detail credits 7 (93 → 100) and removes the now-empty invoice and
            // its payment. The pricing table then holds 20 + 7 = 27.
            Ok(new LabBll().LabOutpatBilling("32", 5, "3001", false));
            Assert.Equal(100m, Convert.ToDecimal(Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 70")));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_MAIN"));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_PAY"));
            Assert.Equal(27m, Convert.ToDecimal(Scalar("SELECT SUM(GET_AMOUNT) FROM OUT_ORDER_CHARGE_TMP")));
            // Detail 31 no longer exists, so the detail update fails.
            Assert.Equal("更新发票明细表失败！", Fail(new LabBll().LabOutpatBilling("31", 5, "3001", false)));
            Assert.Equal("发票明细表ID字符串不能为空或者NULL！", Fail(new LabBll().LabOutpatBilling("", 5, "3001", false)));
        }

        /// <summary>
        /// The call is made twice. With true only the execution status is reset. With a printed
        /// invoice (INVOICE_CODE set), false clears the executor but keeps the details and the
        /// account balance.
        /// </summary>
        [Fact]
        public void LabOutpatBilling_PrintedInvoiceOrOnlyStatusLeavesTheMoneyAlone()
        {
            OutInvoice("F001");
            // true resets FLAG_EXEC on both details but leaves order 800 at status 1.
            Ok(new LabBll().LabOutpatBilling("31,32", 5, "3001", true));
            Assert.Equal(0L, Scalar("SELECT SUM(FLAG_EXEC) FROM OUT_CHARGE_CURE"));
            Assert.Equal(1L, Scalar("SELECT ORDER_STATUS FROM OUT_ORDERS WHERE OUT_ORDER_ID = 800"));
            Exec("UPDATE OUT_ORDERS SET EXE_SYS_ID = '3001'");
            // With the invoice code F001 the details stay, the balance stays at 73, nothing goes
            // back to pricing and EXE_SYS_ID is set to null.
            Ok(new LabBll().LabOutpatBilling("31,32", 5, "3001", false));
            Assert.Equal(2, Rows("SELECT * FROM OUT_CHARGE_CURE").Count);
            Assert.Equal(73m, Convert.ToDecimal(Scalar("SELECT BALANCE FROM PAT_ACCOUNT WHERE PAT_ACCOUNT_ID = 70")));
            Assert.Empty(Rows("SELECT * FROM OUT_ORDER_CHARGE_TMP"));
            Assert.Equal(DBNull.Value, Scalar("SELECT EXE_SYS_ID FROM OUT_ORDERS WHERE OUT_ORDER_ID = 800"));
        }

        /// <summary>
        /// Executes cure detail 31 and drug detail 33 together. Detail 32 is left alone. The drug
        /// goes through an outpatient pharmacy dispense that takes 2 from stock.
        /// </summary>
        [Fact]
        public void LabOutChargeExe_ExecutesTheItemsAndDispensesTheDrugs()
        {
            OutInvoice();
            Exec("UPDATE OUT_CHARGE_CURE SET FLAG_EXEC = 0");
            Exec("INSERT INTO DRUG_PRICE (DRUG_PRICE_ID, DRUG_SPEC_ID, CHARGE_NAME, PACKAGE_UNIT_ID, PRICE) VALUES (410, 420, '阿莫西林', 1, 12.5)");
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (ID, DEPT_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, QUANTITY) VALUES (90, 'PH', 420, 1, 10)");
            Exec("INSERT INTO OUT_CHARGE_MED (INVOICE_DETAIL_ID, INVOICE_ID, OUT_PAT_ID, CHARGE_ID, PRICE, QUANTITY, AMOUNT, GET_AMOUNT, ORDER_ID)"
                + " VALUES (33, 30, 5, 410, 12.5, 2, 25, 25, 802)");
            Exec("INSERT INTO PHARMACY_OUT_REQ (REQ_ID, INVOICE_ID, OUT_PAT_ID, PHARMACY_ID, DRUG_CHARGE_ID, QUANTITY) VALUES (81, 30, 5, 'PH', 410, 2)");
            // The ids can mix cure and drug details. ExecTime in the data XML becomes the order's
            // EXE_TIME.
            Ok(new LabBll().LabOutChargeExe("31,33", "3002", "<data><ExecTime>2026-01-02 08:30:00</ExecTime></data>"));
            Assert.Equal(true, Scalar("SELECT FLAG_EXEC FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID = 31"));
            Assert.Equal(false, Scalar("SELECT FLAG_EXEC FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID = 32"));
            Assert.Equal(true, Scalar("SELECT FLAG_EXEC FROM OUT_CHARGE_MED WHERE INVOICE_DETAIL_ID = 33"));
            var order = Rows("SELECT * FROM OUT_ORDERS WHERE OUT_ORDER_ID = 800")[0];
            Assert.Equal("3002", order["EXE_SYS_ID"]);
            Assert.Equal(new DateTime(2026, 1, 2, 8, 30, 0), Convert.ToDateTime(order["EXE_TIME"]));
            // Tracks are written only for the orders behind the executed details: 800 for detail
            // 31 and 802 for detail 33, and not 801.
            Assert.Equal("800,802", string.Join(",", Rows("SELECT ORDER_ID FROM ORDER_TRACK ORDER BY ORDER_ID").Cast<System.Data.DataRow>().Select(r => r[0])));
            Assert.Equal(30L, Scalar("SELECT INVOICE_ID FROM OUT_PHARMACY"));
            Assert.Equal(2m, Convert.ToDecimal(Scalar("SELECT QUANTITY FROM OUT_PHARMACY_DETAIL")));
            Assert.Equal(8m, Convert.ToDecimal(Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = 90")));
            Assert.Empty(Rows("SELECT * FROM PHARMACY_OUT_REQ"));
            // The list fails as a whole. Detail 31 is already executed, so 32, listed before it,
            // stays unexecuted too.
            Assert.Equal("项目31已经执行！", Fail(new LabBll().LabOutChargeExe("32,31", "3002", "")));
            Assert.Equal(false, Scalar("SELECT FLAG_EXEC FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID = 32"));
            Assert.Equal("根据项目ID99获取发票明细实体失败！", Fail(new LabBll().LabOutChargeExe("99", "3002", "")));
            Assert.Equal("发票明细表ID字符串不能为空或者NULL！", Fail(new LabBll().LabOutChargeExe("", "3002", "")));
        }

        /// <summary>
        /// The outpatient call flags one invoice detail by its id, and the inpatient call flags the
        /// bills of an in-order.
        /// </summary>
        [Fact]
        public void LabBarCode_MarksTheOutpatientDetailOrTheInpatientOrderBills()
        {
            Execute700();
            Exec("INSERT INTO OUT_CHARGE_CURE (INVOICE_DETAIL_ID, INVOICE_ID, CHARGE_ID) VALUES (31, 30, 300)");
            Ok(new LabBll().LabOutChargeBarCode("31"));
            Ok(new LabBll().LabInChargeBarCode("700"));
            Assert.Equal(true, Scalar("SELECT FLAG_BARCODE FROM OUT_CHARGE_CURE WHERE INVOICE_DETAIL_ID = 31"));
            Assert.Equal(true, Scalar("SELECT FLAG_BARCODE FROM IN_BILL_RECORD WHERE IN_ORDER_ID = 700"));
            // Order 701 was never executed, so it has no bill to flag.
            Assert.Equal("编号没有对应的数据记录", Fail(new LabBll().LabInChargeBarCode("701")));
            // An empty outpatient id string throws instead of answering with FlagSuc 0.
            Assert.Throws<Exception>(() => new LabBll().LabOutChargeBarCode(""));
        }

        /// <summary>
        /// Bills charge item 300 to stay 50 without an order. The bill's IN_ORDER_ID is -1, and the
        /// amount is quantity × the given price, 2 × 3.5 = 7.
        /// </summary>
        [Fact]
        public void AddInBillRecordNotInOrders_ChargesThePatientWithoutAnOrder()
        {
            Ok(new LabBll().AddInBillRecordNotInOrders(300, 50, 2, 3.5m, "3003", "3001"));
            var bill = Rows("SELECT * FROM IN_BILL_RECORD")[0];
            Assert.Equal(-1L, bill["IN_ORDER_ID"]);
            Assert.Equal(7m, Convert.ToDecimal(bill["AMOUNT"]));
            Assert.Equal("血常规", bill["CHARGE_PRICE_NAME"]);
            Assert.Equal(7m, Costs(50));
            // An unknown executing user throws instead of answering with FlagSuc 0.
            Assert.Throws<Exception>(() => new LabBll().AddInBillRecordNotInOrders(300, 50, 2, 3.5m, "3003", "7777"));
        }

        /// <summary>
        /// An unknown stay (99) or charge item (399) is refused before any bill is written.
        /// </summary>
        [Fact]
        public void AddInBillRecordNotInOrders_AnswersAnUnknownPatientOrItem()
        {
            Assert.Equal("获取住院病人信息失败！", Fail(new LabBll().AddInBillRecordNotInOrders(300, 99, 2, 3.5m, "3003", "3001")));
            Assert.Equal("获取收费项目信息失败！", Fail(new LabBll().AddInBillRecordNotInOrders(399, 50, 2, 3.5m, "3003", "3001")));
            Assert.Empty(Rows("SELECT * FROM IN_BILL_RECORD"));
        }

        /// <summary>
        /// The first argument chooses the action: "0" adds a new item and returns its id, and "1"
        /// updates the item named by ChargeId.
        /// </summary>
        [Fact]
        public void SaveChargePrice_AddsThenChangesAChargeItem()
        {
            string data = "<data><ChargeId>{0}</ChargeId><ChargeCode>C901</ChargeCode><ChargeName>{1}</ChargeName><InputCode>NGN</InputCode><ChargeType>3001</ChargeType>"
                + "<MeasureUnitId>2</MeasureUnitId><InvoiceItemId>I1</InvoiceItemId><AccountItemId>A1</AccountItemId><MedRecItemId>M1</MedRecItemId>"
                + "<BillItemId>B1</BillItemId><FinanceItemId>F1</FinanceItemId><ChargePrice>15</ChargePrice><ExeDeptId>LAB</ExeDeptId></data>";
            // ChargeId 0 is passed on add, and the new id comes back in ReturnValue.
            decimal chargeId = (decimal)Ok(new LabBll().SaveChargePrice("0", "3001", string.Format(data, 0, "肾功能"))).Element("ReturnValue");
            var price = Rows("SELECT * FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", chargeId)[0];
            Assert.Equal("肾功能", price["CHARGE_NAME"]);
            // MEASURE_UNIT_NAME is filled from MeasureUnitId 2 through the MEASURE_UNIT table.
            Assert.Equal("次", price["MEASURE_UNIT_NAME"]);
            Assert.Equal(15m, Convert.ToDecimal(price["PRICE"]));
            Ok(new LabBll().SaveChargePrice("1", "3001", string.Format(data, chargeId, "肾功能三项")));
            Assert.Equal("肾功能三项", Scalar("SELECT CHARGE_NAME FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", chargeId));
            // An unknown user answers with ReturnValue -1. The reply is read directly because
            // FlagSuc is not checked here.
            Assert.Equal("-1", (string)XElement.Parse(new LabBll().SaveChargePrice("0", "7777", string.Format(data, 0, "x"))).Element("ReturnValue"));
        }

        /// <summary>
        /// Writes a register at status 5 with the given EMR code and a doctor visit linked to it.
        /// The reply returns both new ids under ReturnValue/result.
        /// </summary>
        [Fact]
        public void AddRegistrationAndDocRegister_WritesTheRegisterAndTheDoctorVisit()
        {
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, CHARGE_CLASS_ID) VALUES (5, 'C005', '王芳', 1)");
            XElement output = Ok(new LabBll().AddRegistrationAndDocRegister("5", "3003", "D1", "<data><OutEmrCode>E01</OutEmrCode><IsFirst>1</IsFirst></data>"));
            var register = Rows("SELECT * FROM REGISTER")[0];
            Assert.Equal((string)output.Element("ReturnValue").Element("result").Element("RegisterId"), register["REGISTER_ID"].ToString());
            Assert.Equal("E01", register["OUT_EMR_CODE"]);
            Assert.Equal(5L, register["REGISTER_STATUS"]);
            var visit = Rows("SELECT * FROM DOC_REGISTER")[0];
            Assert.Equal((string)output.Element("ReturnValue").Element("result").Element("DocRegisterId"), visit["DOC_REGISTER_ID"].ToString());
            Assert.Equal(register["REGISTER_ID"], visit["REGISTER_ID"]);
            Assert.Equal("3003", visit["DOC_ID"]);
            // An unknown patient fails, and the single REGISTER row shows that the failed call
            // wrote no register.
            Assert.Equal("获取病人信息模型失败！", Fail(new LabBll().AddRegistrationAndDocRegister("99", "3003", "D1", "")));
            Assert.Single(Rows("SELECT * FROM REGISTER"));
        }
    }
}
