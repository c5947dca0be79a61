/*
 * Runs the ward chest service's XML entry points end to end against the database inherited from
 * DrugDatabase. The entry points cover finishing dispense and return requests, applying for and
 * finishing ward restocking, deleting untallied bills, and querying ward stock. Each test builds
 * request XML with the private helpers, calls a fresh service instance, parses the reply, and then
 * checks both the reply fields and the resulting rows. ApplyAndFinish chains the apply reply into
 * the finish request, so the finish tests depend on apply succeeding for both drugs.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.Drug.WardChestHisWeb;

namespace HISWebService.Tests.Drug
{
    public class WardChestHisWebTests : DrugDatabase
    {
        /// <summary>
        /// 药库 S01 有阿莫西林（规格 100）20 盒，药房 P01 有布洛芬（规格 200）5 盒；Config/ConfigDrug.xml 配 W01 先向 S01、再向 P01 请领
        /// </summary>
        public WardChestHisWebTests()
        {
            // Stock 21 (S01, spec 100, 20 boxes) and stock 22 (P01, spec 200, 5 boxes) set the
            // numbers asserted later: moving 4 and 3 boxes leaves 16 and 2.
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (ID, DEPT_ID, HOSPITAL_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, BATCH_NO, QUANTITY) VALUES (21, 'S01', 'H1', 100, 1, 'B9', 20), (22, 'P01', 'H1', 200, 1, 'B5', 5)");
        }

        /// <summary>
        /// One item is built per order id, each for patient 30 and pharmacy P01, and the parsed
        /// reply root is returned; callers read its SendDrugResult child.
        /// </summary>
        private static XElement FinishSend(params int[] inOrderIds)
        {
            string items = string.Concat(inOrderIds.Select(id => "<item><IN_ORDER_ID>" + id + "</IN_ORDER_ID><PAT_IN_HOS_ID>30</PAT_IN_HOS_ID><PHARMACY_ID>P01</PHARMACY_ID></item>"));
            return XElement.Parse(new Service().FinishSendDrug("<root><HospitalId>H1</HospitalId><OperatorID>U1</OperatorID>" + items + "</root>"));
        }

        private static string Drug(int drugId, decimal quantity, string deptId = "W01")
        {
            // Package unit is fixed at 1, and the ward defaults to W01, the dept the apply tests
            // rely on for the S01-then-P01 chain.
            return "<drug><DRUG_ID>" + drugId + "</DRUG_ID><PACKAGE_UNIT_ID>1</PACKAGE_UNIT_ID><QUANTITY>" + quantity + "</QUANTITY><ADD_DRUG_DEPT_ID>" + deptId + "</ADD_DRUG_DEPT_ID></drug>";
        }

        private static XElement[] Apply(params string[] drugs)
        {
            // Returns the reply's item elements in reply order; these need not match the drugs one
            // to one, since lines for the same drug and ward can merge into one bill item.
            return XElement.Parse(new Service().WardChestApplyAddDrug("<root><HospitalId>H1</HospitalId><OperatorID>U1</OperatorID>" + string.Concat(drugs) + "</root>"))
                .Elements("item").ToArray();
        }

        /// <summary>
        /// 请领阿莫西林 4 盒、布洛芬 3 盒，再按请领结果完成加药
        /// </summary>
        private static XElement[] ApplyAndFinish()
        {
            // Each apply item becomes a finish item: BILL_MAIN_ID is sent back as
            // OUT_STORAGE_MAIN_ID, StorageDeptId and BillType pass through unchanged, and W01 is
            // the receiving dept.
            string items = string.Concat(Apply(Drug(100, 4), Drug(200, 3)).Select(i => "<item><OUT_STORAGE_MAIN_ID>" + (string)i.Element("BILL_MAIN_ID")
                + "</OUT_STORAGE_MAIN_ID><PharmacyDeptId>W01</PharmacyDeptId><StorageDeptId>" + (string)i.Element("StorageDeptId")
                + "</StorageDeptId><BillType>" + (string)i.Element("BillType") + "</BillType></item>"));
            return XElement.Parse(new Service().FinishWardChestAddDrug("<root><HospitalId>H1</HospitalId><OperatorID>U1</OperatorID>" + items + "</root>"))
                .Elements("item").ToArray();
        }

        /// <summary>
        /// After both bills finish, S01 batch 21 goes from 20 to 16 and P01 batch 22 from 5 to 2.
        /// W01 gains rows with the same spec and batch (B9 with 4, B5 with 3), and both out-storage
        /// mains reach status 2.
        /// </summary>
        private static void AssertWardReceivedBoth(XElement[] finished)
        {
            Assert.All(finished, i => Assert.Equal("0", (string)i.Element("SUCCESS_FLAG")));
            Assert.Equal(16m, Quantity(21));
            Assert.Equal(2m, Quantity(22));
            Assert.Equal(4m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'W01' AND DRUG_STOCK_ID_SPEC = 100 AND BATCH_NO = 'B9'"));
            Assert.Equal(3m, Scalar("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'W01' AND DRUG_STOCK_ID_SPEC = 200 AND BATCH_NO = 'B5'"));
            Assert.Equal(2, Rows("SELECT * FROM OUT_STORAGE_MAIN WHERE STATUS = 2").Count);
        }

        [Fact]
        public void FinishSendDrugSendsTheOrdersRequestsAndTellsWhyOthersFailed()
        {
            Req(1, 30, 501, 1, 2);
            Req(2, 30, 502, 2, 6);

            // Order 503 has no request set up, so it is expected to come back as not found in HIS.
            XElement[] items = FinishSend(501, 502, 503).Element("SendDrugResult").Elements("item").ToArray();

            // Results come back in request order: only 501 succeeds, 502 fails for lack of stock,
            // and 503 is not found.
            Assert.Equal(new[] { "0", "-1", "-1" }, items.Select(i => (string)i.Element("IsSuccess")));
            Assert.Equal("2", (string)items[0].Element("SendDrugStatus"));
            Assert.Equal("库存不足", (string)items[1].Element("MESSAGE"));
            Assert.Equal("HIS里没有查到对应的发药请求！", (string)items[2].Element("MESSAGE"));
            // Sending 501 leaves stock 11 at 1 and bills that order an amount of 25.
            Assert.Equal(1m, Quantity(11));
            Assert.Equal(25m, Scalar("SELECT AMOUNT FROM IN_BILL_RECORD WHERE IN_ORDER_ID = 501"));
        }

        [Fact]
        public void FinishSendDrugReportsWhenThePharmacySentNothing()
        {
            // With only the request that fails for stock, the pharmacy sends nothing, and the item
            // reports that no drug or material was sent.
            Req(2, 30, 502, 2, 6);

            XElement item = FinishSend(502).Element("SendDrugResult").Element("item");

            Assert.Equal("-1", (string)item.Element("IsSuccess"));
            Assert.Equal("未能发出任何药品材料！", (string)item.Element("MESSAGE"));
        }

        [Fact]
        public void WardChestApplyAddDrugBillsEachDrugFromTheFirstConfiguredDeptHoldingEnough()
        {
            // The two W01 lines for drug 100 total 4, which S01 holds, so they merge into one item
            // with quantity 4.000 and bill type 1. Drug 200 is absent from S01, so it falls to P01
            // with bill type 0. W09 has no configured dept and gets an errlog.
            XElement[] items = Apply(Drug(100, 2), Drug(100, 2), Drug(200, 3), Drug(100, 1, "W09"));

            Assert.Equal(new[] { "0", "0", "-1" }, items.Select(i => (string)i.Element("SUCCESS_FLAG")));
            Assert.Equal("4.000", (string)items[0].Element("QUANTITY"));
            Assert.Equal(new[] { "S01", "1" }, new[] { (string)items[0].Element("StorageDeptId"), (string)items[0].Element("BillType") });
            Assert.Equal(new[] { "P01", "0" }, new[] { (string)items[1].Element("StorageDeptId"), (string)items[1].Element("BillType") });
            Assert.Equal("科室ID:W09，没有配置请领或调拨的药库或药房科室，请检查！", (string)items[2].Element("ERROR_MESSAGE").Element("errlog"));
            // Applying only writes a status 0 bill whose detail points at stock 21.
            Assert.Equal(4m, Scalar("SELECT D.QUANTITY FROM OUT_STORAGE_DETAIL D JOIN OUT_STORAGE_MAIN M ON M.OUT_STORAGE_MAIN_ID = D.OUT_STORAGE_MAIN_ID"
                + " WHERE M.DEPT_OUT = 'S01' AND M.DEPT_IN = 'W01' AND M.STATUS = 0 AND D.STOCK_ID = 21"));
            // Stock is not reduced at apply time; 21 stays at 20 until the finish step.
            Assert.Equal(20m, Quantity(21));
        }

        [Fact]
        public void WardChestApplyAddDrugBillsEachWardSeparately()
        {
            XElement[] items = null;
            // This config adds W02, mapped to S01 only, so the W02 line is billed separately from
            // the W01 line.
            WithConfigDrug("<WardChestSet><OutStockDeptID>W01|S01,P01;W02|S01</OutStockDeptID></WardChestSet>", () => items = Apply(Drug(100, 2), Drug(100, 3, "W02")));

            Assert.Equal(new[] { "0", "0" }, items.Select(i => (string)i.Element("SUCCESS_FLAG")));
            Assert.Equal(3m, Scalar("SELECT D.QUANTITY FROM OUT_STORAGE_DETAIL D JOIN OUT_STORAGE_MAIN M ON M.OUT_STORAGE_MAIN_ID = D.OUT_STORAGE_MAIN_ID WHERE M.DEPT_IN = 'W02'"));
        }

        [Fact]
        public void WardChestApplyAddDrugNamesWhatIsShortAndNeedsTheDeptSetting()
        {
            // Six boxes of drug 200 is more than P01's 5 and S01 holds none, so one errlog is
            // returned per configured dept, in config order.
            XElement item = Apply(Drug(200, 6)).Single();

            Assert.Equal(new[] { "出库科室ID:S01，药品ID为 200，包装单位ID为 1 查不到有效库存信息！", "出库科室ID:P01，药品ID为 200，包装单位ID为 1 的库存不足！" },
                item.Element("ERROR_MESSAGE").Elements("errlog").Select(e => (string)e));
            // With an empty config the call throws instead of returning an error item.
            WithConfigDrug("", () => Assert.Equal("病区柜加药时出库科室ID配置出错，请检查！",
                Assert.Throws<Exception>(() => Apply(Drug(200, 1))).Message));
        }

        [Fact]
        public void FinishWardChestAddDrugMovesTheStockIntoTheWard()
        {
            AssertWardReceivedBoth(ApplyAndFinish());
        }

        [Fact]
        public void FinishWardChestAddDrugLetsTheWardConfirmWhenTheSettingsAskForIt()
        {
            XElement[] finished = null;
            // This config turns on InStorageTallyMakeSure and names
            // InPharmacyTallyMakeSureChangeBL, and the stock outcome must match the default path.
            WithConfigDrug("<WardChestSet><OutStockDeptID>W01|S01,P01</OutStockDeptID></WardChestSet><StorageTracOut><InStorageTallyMakeSure>1</InStorageTallyMakeSure></StorageTracOut>"
                + "<InPharmacyConfig><IInPharmacyBL>InPharmacyTallyMakeSureChangeBL</IInPharmacyBL></InPharmacyConfig>", () => finished = ApplyAndFinish());

            AssertWardReceivedBoth(finished);
        }

        [Fact]
        public void FinishWardChestAddDrugLeavesABillWhoseStockRanShort()
        {
            // The trigger fires when apply inserts the detail row for stock 21 and cuts that stock
            // to 1. The 4-box S01 bill then fails at finish while the P01 bill still succeeds.
            Exec("CREATE TRIGGER SHORT AFTER INSERT ON OUT_STORAGE_DETAIL WHEN NEW.STOCK_ID = 21 BEGIN UPDATE PHARMACY_DRUG_STOCK SET QUANTITY = 1 WHERE ID = 21; END");

            XElement[] finished = ApplyAndFinish();

            Assert.Equal("库存 21 不足，记账失败！", (string)finished[0].Element("ERROR_MESSAGE"));
            Assert.Equal("0", (string)finished[1].Element("SUCCESS_FLAG"));
            Assert.Equal(1m, Quantity(21));
            // The failed bill adds nothing to W01 for spec 100, and stock 21 stays at the
            // triggered 1 rather than going negative.
            Assert.Equal(0, Rows("SELECT * FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'W01' AND DRUG_STOCK_ID_SPEC = 100").Count);
        }

        [Fact]
        public void StorageToPharmacyBillDeleteDeletesTheBillsNotYetTallied()
        {
            XElement[] items = Apply(Drug(100, 4), Drug(200, 3));
            // Status 2 marks the S01 bill as tallied, so deleting it is refused.
            Exec("UPDATE OUT_STORAGE_MAIN SET STATUS = 2 WHERE DEPT_OUT = 'S01'");

            string answer = new Service().StorageToPharmacyBillDelete("<root><HospitalId>H1</HospitalId><InDeptId>W01</InDeptId><OperatorID>U1</OperatorID>"
                + string.Concat(items.Select(i => "<item><BILL_MAIN_ID>" + (string)i.Element("BILL_MAIN_ID") + "</BILL_MAIN_ID><StorageDeptId>"
                + (string)i.Element("StorageDeptId") + "</StorageDeptId></item>")) + "</root>");

            // The reply names the tallied S01 bill. Only that bill and its single detail row
            // remain, which means the P01 bill was still deleted.
            Assert.Equal("出库单 " + Rows("SELECT OUT_STORAGE_MAIN_ID FROM OUT_STORAGE_MAIN")[0][0] + " 已记账，不能删除！", answer);
            Assert.Equal("S01", Rows("SELECT DEPT_OUT FROM OUT_STORAGE_MAIN")[0][0]);
            Assert.Equal(1, Rows("SELECT * FROM OUT_STORAGE_DETAIL").Count);
        }

        /// <summary>
        /// 患者 30 医嘱 501 从批 11 发了阿莫西林 5 盒（发药明细 70），申请退药 refundId：quantity 盒
        /// </summary>
        private static void RefundReq(int refundId, decimal quantity)
        {
            // INSERT OR IGNORE lets a second RefundReq call reuse dispense detail 70 instead of
            // failing on its key.
            Exec("INSERT OR IGNORE INTO DISPENSE_DETAIL (DISPENSE_DETAIL_ID, DISPENSE_ID, PAT_IN_HOS_ID, IN_PAT_ID, IN_ORDER_ID, DRUG_CHARGE_ID, STOCK_ID, QUANTITY, PRICE, IN_BILL_ID)"
                + " VALUES (70, 60, 30, 8, 501, 1, 11, 5, 12.5, 90)");
            // Each refund request is written with status 6 and exec dept P01, for the price 12.5
            // and bill 90 of detail 70.
            Exec("INSERT INTO IN_REFUND_RECORD (REFUND_ID, PAT_IN_HOS_ID, IN_PAT_ID, QUANTITY, CHARGE_PRICE_ID, CHARGE_PRICE_NAME, PRICE, IN_BILL_ID, DISPENSE_DETAIL_ID,"
                + " REFUND_STATUS, EXEC_DEPT_ID) VALUES (@p0, 30, 8, @p1, 1, '阿莫西林胶囊', 12.5, 90, 70, 6, 'P01')", refundId, quantity);
        }

        private static XElement[] FinishReturn(params int[] inOrderIds)
        {
            string items = string.Concat(inOrderIds.Select(id => "<item><IN_ORDER_ID>" + id + "</IN_ORDER_ID><PAT_IN_HOS_ID>30</PAT_IN_HOS_ID></item>"));
            return XElement.Parse(new Service().FinishReturnDrug("<root><HospitalId>H1</HospitalId><OperatorID>U1</OperatorID>" + items + "</root>"))
                .Element("ReturnDrugResult").Elements("item").ToArray();
        }

        private static XElement QueryInventory(string wardId)
        {
            return XElement.Parse(new Service().QueryWardDrugInventory("<root><HospitalId>H1</HospitalId><WardId>" + wardId + "</WardId></root>"));
        }

        [Fact]
        public void FinishReturnDrugRefundsTheOrdersRequestsAndTellsWhichHadNone()
        {
            RefundReq(40, 2);
            RefundReq(41, 1);

            // Order 503 has no refund request, so it is reported as not found.
            XElement[] items = FinishReturn(501, 503);

            Assert.Equal(new[] { "0", "-1" }, items.Select(i => (string)i.Element("IsSuccess")));
            Assert.Equal("HIS里没有查到对应的退药申请！", (string)items[1].Element("MESSAGE"));
            // Refunds 40 (2 boxes) and 41 (1 box) return 3 of the 5 dispensed: batch 11 rises by 3
            // to 6, and REFUND_QUANTITY on detail 70 becomes 3.
            Assert.Equal(6m, Quantity(11));
            Assert.Equal(3m, Scalar("SELECT REFUND_QUANTITY FROM DISPENSE_DETAIL WHERE DISPENSE_DETAIL_ID = 70"));
            // The refund billing totals -37.5, which is -3 × 12.5.
            Assert.Equal(-37.5m, Scalar("SELECT SUM(AMOUNT) FROM IN_BILL_RECORD WHERE REFUND_ID IN (40, 41)"));
            Assert.Equal(2, Rows("SELECT * FROM IN_REFUND_RECORD WHERE REFUND_STATUS = 7 AND AFFIRM_ID = 'U1'").Count);
            // Both requests now have status 7 and affirm id U1, so a repeat call for 501 finds
            // none pending.
            Assert.Equal("HIS里没有查到对应的退药申请！", (string)FinishReturn(501)[0].Element("MESSAGE"));
        }

        [Fact]
        public void FinishReturnDrugRefundsNothingWhenThePharmacyRefuses()
        {
            // 4 + 2 = 6 exceeds the 5 dispensed. After 4 boxes only 1 is refundable, so request
            // 41's 2 boxes are rejected.
            RefundReq(40, 4);
            RefundReq(41, 2);

            XElement item = FinishReturn(501).Single();

            Assert.Equal("-1", (string)item.Element("IsSuccess"));
            Assert.Equal("退药失败，错误信息：阿莫西林胶囊 退药数量 2 不对，可退 1！", (string)item.Element("MESSAGE"));
            // The whole order is refused: batch 11 stays at 3 and no request reaches status 7.
            Assert.Equal(3m, Quantity(11));
            Assert.Equal(0, Rows("SELECT * FROM IN_REFUND_RECORD WHERE REFUND_STATUS = 7").Count);
            // A request with no items returns an empty string rather than a ReturnDrugResult.
            Assert.Equal("", new Service().FinishReturnDrug("<root><HospitalId>H1</HospitalId><OperatorID>U1</OperatorID></root>"));
        }

        [Fact]
        public void QueryWardDrugInventorySumsTheWardsBatchesOfItsHospital()
        {
            // Only the W01 rows for H1 count. Spec 100 unit 1 sums across batches B1 and B9 (2 +
            // 1.5 = 3.500), unit 2 stays a separate line (6.000), and the H2 and P01 rows are left
            // out.
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (DEPT_ID, HOSPITAL_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, BATCH_NO, QUANTITY) VALUES ('W01', 'H1', 100, 1, 'B1', 2),"
                + " ('W01', 'H1', 100, 1, 'B9', 1.5), ('W01', 'H1', 100, 2, 'B9', 6), ('W01', 'H2', 200, 1, 'B5', 9), ('P01', 'H1', 200, 1, 'B5', 9)");

            XElement answer = QueryInventory("W01");

            Assert.Equal("0", (string)answer.Element("SUCCESS_FLAG"));
            Assert.Equal(new[] { "100|1|3.500", "100|2|6.000" }, answer.Elements("item")
                .Select(i => (string)i.Element("DRUG_ID") + "|" + (string)i.Element("PACKAGE_UNIT_ID") + "|" + (string)i.Element("QUANTITY")));
        }

        [Fact]
        public void QueryWardDrugInventoryRefusesAWardWithoutAChest()
        {
            // P01 is configured only as a supplying dept, not as a ward chest, so the query is
            // refused with no items.
            XElement answer = QueryInventory("P01");

            Assert.Equal("-1", (string)answer.Element("SUCCESS_FLAG"));
            Assert.Equal("病区ID:P01，没有配置病区药柜，请检查！", (string)answer.Element("ERROR_MESSAGE"));
            Assert.Empty(answer.Elements("item"));
        }
    }
}
