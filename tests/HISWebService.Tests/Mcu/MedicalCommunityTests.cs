/*
 * Drives McuInterface, which takes one JSON object holding FunCode and FunParam, dispatches on
 * FunCode, and answers JSON with IsSuc, ErrMsg and Result. Each test builds FunParam from
 * anonymous objects, sends it through Call, Ok or Fail, and then checks the answer and the tables
 * that were written. The constructor seeds two hospitals, storages S01 and S02, pharmacy P01,
 * local drug 400 with spec 420, center-to-local mappings, and stock row 11 in S01. Center ids such
 * as firm 70 and spec 9420 reach local rows only through those mappings. McuServer is started once
 * per process through a static flag.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using McuService = HISWebService.MedicalCommunity.MedicalCommunity;

namespace HISWebService.Tests.Mcu
{
    /// <summary>
    /// 医疗社区接口 McuInterface 按 FunCode 分派的各业务：药库 S01、S02，药房 P01，药库员 U1；本地药品 400（规格 420），厂商 7、产地 8；
    /// 中心厂商 70、产地 80、药品 9400（规格 9420）已对照到本地；S01 有规格 420 的库存 11（批号 B1，30 盒）
    /// </summary>
    public class MedicalCommunityTests : TestDatabase
    {
        /// <summary>
        /// Static because xUnit builds a new class instance for every test. An instance field would
        /// make each instance try to start the server again.
        /// </summary>
        private static bool platformStarted;

        public MedicalCommunityTests()
        {
            if (!platformStarted)
            {
                Stubs.Mcu.McuServer.Start();
                platformStarted = true;
            }
            Exec("INSERT INTO HOSPITALS (HOSPITAL_ID, HOSPITAL_NAME) VALUES ('H1', '总院'), ('H2', '分院')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, DEPT_CLASS_ID, HOSPITAL_ID) VALUES ('S01', '西药库', 5, 'H1'), ('S02', '分院药库', 5, 'H2'), ('P01', '药房', 4, 'H1')");
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('U1', '张库管')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'S01', 'H1'), ('U2', 'U1', 'P01', 'H1')");
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_CODE, DRUG_NAME, INPUT_CODE, MAX_MEASURE_UNIT_NAME) VALUES (400, 'Y400', '阿莫西林胶囊', 'AMXL', '盒')");
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC, AMOUNT_PER_PACKAGE, RETAIL_PRICE) VALUES (420, 400, '0.25g*24', 24, 12.5)");
            Exec("INSERT INTO FIRM (FIRM_ID, FIRM_NAME) VALUES (7, '华北制药')");
            Exec("INSERT INTO PRODUC_AREA (PRODUC_AREA_ID, PRODUC_AREA_NAME) VALUES (8, '石家庄')");
            // Mappings are keyed by center id: center firm 70 maps to local 7, area 80 to 8 and
            // unit 60 to 6.
            Exec("INSERT INTO CENTER_VS_LOCAL_DICT (DICT_TYPE, CENTER_ID, CENTER_NAME, LOCAL_ID, LOCAL_NAME, VS_TYPE, VS_STATE) VALUES"
                + " ('Firms', '70', '华北制药', '7', '华北制药', 2, 2), ('ProducAreas', '80', '石家庄', '8', '石家庄', 2, 2), ('MeasureUnit', '60', '项', '6', '项', 2, 2)");
            // Center spec 9420 of center drug 9400 maps to local spec 420 of drug 400.
            Exec("INSERT INTO CENTER_VS_LOCAL_DRUG (CENTER_DRUG_SPEC_ID, CENTER_DRUG_ID, LOCAL_DRUG_ID, LOCAL_DRUG_SPEC_ID, LOCAL_DRUG_SPEC) VALUES (9420, 9400, 400, 420, '0.25g*24')");
            // Stock row 11 holds 30 packages of spec 420 in batch B1 at purchase price 2.5, with
            // firm 7 and area 8.
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (ID, DEPT_ID, HOSPITAL_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, BATCH_NO, EXPIRE_DATE, PURCHASE_PRICE, QUANTITY,"
                + " APPROVAL_NO, PRODUC_AREA_ID, FIRM_ID) VALUES (11, 'S01', 'H1', 420, 0, 'B1', '2030-01-01 00:00:00', 2.5, 30, 'H123', 8, 7)");
            // Virtual stock is 30 against a lower limit of 50, which the warning and purchase-plan
            // queries later report.
            Exec("INSERT INTO DRUG_STOCK (DEPT_ID, DRUG_ID, STOCK_VIRTUAL, STOCK_LOWER_LIMIT) VALUES ('S01', 400, 30, 50)");
        }

        private static JObject Call(string funCode, object funParam)
        {
            // Serializes FunCode and FunParam into the single JSON string McuInterface takes, then
            // parses its JSON answer.
            return JObject.Parse(new McuService().McuInterface(JsonConvert.SerializeObject(new { FunCode = funCode, FunParam = funParam })));
        }

        private static JObject Ok(string funCode, object funParam)
        {
            JObject answer = Call(funCode, funParam);
            // Uses ErrMsg as the failure text, so a refused call shows the service's reason.
            Assert.True((bool)answer["IsSuc"], (string)answer["ErrMsg"]);
            return answer;
        }

        private static string Fail(string funCode, object funParam)
        {
            JObject answer = Call(funCode, funParam);
            // Asserts that the call was refused, then returns ErrMsg for the caller's own checks.
            Assert.False((bool)answer["IsSuc"]);
            return (string)answer["ErrMsg"];
        }

        private static decimal Number(string sql, params object[] args)
        {
            return Convert.ToDecimal(Rows(sql, args)[0][0]);
        }

        private static object InStorage(string mainId, string firmId, params object[] details)
        {
            // One in-storage bill into S01, with U1 as both requesting and confirming operator.
            // FirmId is a center firm id and must have a mapping.
            return new[] { new { MainId = mainId, FirmId = firmId, DrugClassId = "-1", DeptId = "S01", ReqOperatorId = "U1", ConfirmOperatorId = "U1", Details = details } };
        }

        private static object InDetail(string dId, string dsi, string qt, params string[][] ccl)
        {
            // One bill line with fixed batch B9, purchase price 3 and approval H999. DSI is a
            // center spec id, and CCL holds control-code triples, empty unless some are passed.
            return new { DId = dId, DSI = dsi, BN = "B9", ED = "2031-06-30", PP = "3", PAI = "80", QT = qt, AN = "H999", PD = "2024-06-01", CCL = ccl };
        }

        [Fact]
        public void AnUnknownFunCodeIsRefused()
        {
            Assert.Equal("调用接口不合法！", Fail("Nothing", new { }));
        }

        [Fact]
        public void SetMcuConfigRewritesOnlyKnownKeys()
        {
            // The test rewrites ConfigDrug.xml in the output folder, so it saves the text first
            // and restores it in finally whatever the outcome.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigDrug.xml");
            string saved = File.ReadAllText(path);
            try
            {
                Ok("SetMcuConfig", new { McuOrgCode = "ORG-9" });
                Assert.Equal("ORG-9", ZYHISBLLComm.ConfigDrug.GetConfigValueForValue("MedicalCommunity", "McuOrgCode"));
                // An unknown key fails the whole call and is named as MedicalCommunity->Unknown.
                // McuOrgCode stays ORG-9, so the known key sent alongside it is not written
                // either.
                Assert.Contains("MedicalCommunity->Unknown", Fail("SetMcuConfig", new { McuOrgCode = "ORG-8", Unknown = "1" }));
                Assert.Equal("ORG-9", ZYHISBLLComm.ConfigDrug.GetConfigValueForValue("MedicalCommunity", "McuOrgCode"));
            }
            finally
            {
                File.WriteAllText(path, saved);
            }
        }

        [Fact]
        public void SetMcuMenuWritesMenusByTheRuleOfTheirType()
        {
            // With no MCU_MEUN_SQLS row for the menu type, the call fails and the message names
            // that table.
            Assert.Contains("MCU_MEUN_SQLS", Fail("SetMcuMenu", new[] { new { MenuType = "1", MenuName = "调拨申请", Url = "/mcu/apply" } }));
            // The type-1 row holds the INSERT run for each menu item, with @MenuName and @Url
            // bound from that item.
            Exec("INSERT INTO MCU_MEUN_SQLS (MENU_TYPE, EXEC_SQL) VALUES (1, 'INSERT INTO POPEDOM (POPEDOM_NAME, POPEDOM_URL, SYSTEM_ID, PARENT_ID) VALUES (@MenuName, @Url, 30, 0)')");
            Ok("SetMcuMenu", new[] { new { MenuType = "1", MenuName = "调拨申请", Url = "/mcu/apply" }, new { MenuType = "1", MenuName = "库存", Url = "/mcu/stock?a=1" } });
            var menus = Rows("SELECT POPEDOM_NAME, POPEDOM_URL FROM POPEDOM ORDER BY POPEDOM_ITEM_ID");
            // Stored URLs gain a base address in front. A URL without a query string also gets a
            // trailing '?', while one that already has a query is kept as it is.
            Assert.Equal("http://127.0.0.1:8822/mcu/apply?", menus[0]["POPEDOM_URL"]);
            Assert.Equal("http://127.0.0.1:8822/mcu/stock?a=1", menus[1]["POPEDOM_URL"]);
            // Menu type 2 has no rule row and is refused.
            Assert.Contains("不正确", Fail("SetMcuMenu", new[] { new { MenuType = "2", MenuName = "x", Url = "/x" } }));
        }

        [Fact]
        public void McuDrugDictLoadMatchesDictionariesByName()
        {
            // Dictionaries are matched by name. Center firm 71 takes local firm 7, whose name is
            // the same. Firm 72 and area 82 have no local namesake and are listed in ErrMsg, yet
            // the call still succeeds.
            JObject answer = Ok("McuDrugDictLoad", new
            {
                DrugClasses = new object[0], DoseUnits = new object[0], MeasureUnit = new object[0], DrugForms = new object[0],
                Firms = new[] { new { FIRM_ID = 71, FIRM_NAME = "华北制药" }, new { FIRM_ID = 72, FIRM_NAME = "无名厂" } },
                ProducAreas = new[] { new { PRODUC_AREA_ID = 82, PRODUC_AREA_NAME = "保定" } }
            });
            Assert.Equal("7", (string)answer["Result"]["firmsResult"][0]["LOCAL_ID"]);
            // ProducAreas is listed under success even though its only item did not match.
            Assert.Equal("ProducAreas", (string)answer["Result"]["success"][0]);
            Assert.Contains("无名厂", (string)answer["ErrMsg"]);
            Assert.Contains("保定", (string)answer["ErrMsg"]);
            // Matched and unmatched items are both stored, with VS_STATE 2 for the match and 1 for
            // the miss.
            Assert.Equal(2L, Convert.ToInt64(Rows("SELECT VS_STATE FROM CENTER_VS_LOCAL_DICT WHERE DICT_TYPE = 'Firms' AND CENTER_ID = '71'")[0][0]));
            Assert.Equal(1L, Convert.ToInt64(Rows("SELECT VS_STATE FROM CENTER_VS_LOCAL_DICT WHERE DICT_TYPE = 'Firms' AND CENTER_ID = '72'")[0][0]));
        }

        [Fact]
        public void McuDrugLoadMatchesDrugsByCodeAndSpecsBySpec()
        {
            // Drugs match by DRUG_CODE: 9500, with code Y400, matches local 400, while 9600 does
            // not. Specs of a matched drug then match by spec text: 9520 '0.25g*24' matches 420,
            // but 9521 '0.5g*12' does not.
            JObject answer = Ok("McuDrugLoad", new
            {
                Drugs = new[] { new { DRUG_ID = 9500, DRUG_CODE = "Y400", DRUG_NAME = "阿莫西林" }, new { DRUG_ID = 9600, DRUG_CODE = "Z1", DRUG_NAME = "无此药" } },
                DrugSpec = new[] { new { DRUG_SPEC_ID = 9520, DRUG_ID = 9500, DRUG_SPEC = "0.25g*24" }, new { DRUG_SPEC_ID = 9521, DRUG_ID = 9500, DRUG_SPEC = "0.5g*12" } }
            });
            Assert.Equal("420", (string)answer["Result"]["matchSpecData"][0]["LOCAL_DRUG_SPEC_ID"]);
            Assert.Equal(9521L, (long)answer["Result"]["notMatchSpecData"][0]["DRUG_SPEC_ID"]);
            Assert.Equal(9600L, (long)answer["Result"]["notMatchData"][0]["DRUG_ID"]);
            Assert.Contains("无此药", (string)answer["ErrMsg"]);
            // The spec match is saved, mapping center spec 9520 to local spec 420.
            Assert.Equal(420L, Convert.ToInt64(Rows("SELECT LOCAL_DRUG_SPEC_ID FROM CENTER_VS_LOCAL_DRUG WHERE CENTER_DRUG_SPEC_ID = 9520")[0][0]));
        }

        [Fact]
        public void McuDrugChangeUpdatesTheMatchedLocalDrug()
        {
            // Center spec 9420 maps to local 420 of drug 400, so the new name lands on DRUG 400
            // and the new price on DRUG_SPEC 420.
            Ok("McuDrugChange", new { DrugSpecId = 9420, DrugName = "阿莫西林胶囊(新)", DrugSpec = "0.25g*24粒", RetailPrice = 13.8 });
            Assert.Equal("阿莫西林胶囊(新)", Rows("SELECT DRUG_NAME FROM DRUG WHERE DRUG_ID = 400")[0][0]);
            Assert.Equal(13.8m, Number("SELECT RETAIL_PRICE FROM DRUG_SPEC WHERE DRUG_SPEC_ID = 420"));
            // An unmapped spec id fails with a message prefix.
            Assert.StartsWith("更新药品信息出错:", Fail("McuDrugChange", new { DrugSpecId = 1, RetailPrice = 1 }));
        }

        [Fact]
        public void AutoInStorageSavesAndTalliesMatchedBills()
        {
            // Firm 70 and spec 9420 both have mappings and the line has no control codes, so the
            // bill is saved and tallied in one call.
            JObject answer = Ok("AutoInStorage", InStorage("M1", "70", InDetail("D1", "9420", "20")));
            Assert.Equal("M1", (string)answer["Result"]["mainid"][0]);
            var bill = Rows("SELECT * FROM IN_STORAGE_MAIN")[0];
            // The bill is stored as tallied, with the local firm 7 in place of center firm 70 and
            // DATA_SOURCE 2.
            Assert.Equal(1L, Convert.ToInt64(bill["IS_TALLY"]));
            Assert.Equal(7L, Convert.ToInt64(bill["FIRM_ID"]));
            Assert.Equal(2L, Convert.ToInt64(bill["DATA_SOURCE"]));
            // Tallying creates a new B9 stock row in S01 holding the 20 packages, with area 8 and
            // approval H999.
            var stock = Rows("SELECT * FROM PHARMACY_DRUG_STOCK WHERE BATCH_NO = 'B9'")[0];
            Assert.Equal("S01", stock["DEPT_ID"]);
            Assert.Equal(20m, Convert.ToDecimal(stock["QUANTITY"]));
            Assert.Equal(8L, Convert.ToInt64(stock["PRODUC_AREA_ID"]));
            Assert.Equal("H999", stock["APPROVAL_NO"]);
            // Worked number: the seeded virtual stock of 30 plus the 20 received gives 50.
            Assert.Equal(50m, Number("SELECT STOCK_VIRTUAL FROM DRUG_STOCK WHERE DEPT_ID = 'S01' AND DRUG_ID = 400"));
        }

        [Fact]
        public void AutoInStorageSkipsBillsWithoutComparison()
        {
            // Firm 99 has no mapping, so the bill fails with 'FirmId：99' in the message. Spec 1
            // has none either and fails the same way. Neither bill is saved.
            JObject answer = Call("AutoInStorage", InStorage("M2", "99", InDetail("D2", "9420", "5")));
            Assert.False((bool)answer["IsSuc"]);
            Assert.Contains("FirmId：99", (string)answer["ErrMsg"]);
            Assert.Contains("DrugSpecId：1", Fail("AutoInStorage", InStorage("M3", "70", InDetail("D3", "1", "5"))));
            Assert.Empty(Rows("SELECT * FROM IN_STORAGE_MAIN"));
        }

        [Fact]
        public void BillsWithControlCodesAreTalliedByTallyBackStorageWithTheirCodes()
        {
            // A line with control codes is saved but not tallied, so no B9 stock exists yet.
            Ok("AutoInStorage", InStorage("M4", "70", InDetail("D4", "9420", "2", new[] { "C1", "C1a", "C1b" }, new[] { "C2", "C2a", "C2b" })));
            Assert.Empty(Rows("SELECT * FROM PHARMACY_DRUG_STOCK WHERE BATCH_NO = 'B9'"));
            // TallyBackStorage tallies line D4 of bill M4 with one code triple, and the stock then
            // shows the full QT of 2.
            JObject answer = Ok("TallyBackStorage", new[] { new { MainId = "M4", TallyOperatorId = "U1", Details = new[] { new { DId = "D4", CCL = new[] { new[] { "C1", "C1a", "C1b" } } } } } });
            Assert.Equal("M4", (string)answer["Result"][0]);
            Assert.Equal(2m, Number("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE BATCH_NO = 'B9'"));
            // The second element of the triple is stored as DRUG_CONTROL_CODE1, and
            // AMOUNT_PER_PACKAGE 24 is taken from spec 420.
            var code = Rows("SELECT * FROM IN_STORAGE_DETAIL_CONTROL_CODE")[0];
            Assert.Equal("C1a", code["DRUG_CONTROL_CODE1"]);
            Assert.Equal(24m, Convert.ToDecimal(code["AMOUNT_PER_PACKAGE"]));
            // Tallying the same bill a second time is refused as already tallied.
            Assert.Contains("已记账", Fail("TallyBackStorage", new[] { new { MainId = "M4", TallyOperatorId = "U1", Details = new[] { new { DId = "D4", CCL = new string[0][] } } } }));
        }

        [Fact]
        public void AutoInStorageTalliesABillWithoutControlCodesAfterOneWithThem()
        {
            // Two bills in one call: M4 carries control codes, M5 does not.
            object[] bills = { ((object[])InStorage("M4", "70", InDetail("D4", "9420", "2", new[] { "C1", "C1a", "C1b" })))[0], ((object[])InStorage("M5", "70", InDetail("D5", "9420", "3")))[0] };

            JObject answer = Ok("AutoInStorage", bills);

            // Only M5 is reported as tallied, so B9 stock is its 3 packages. M4's 2 packages wait
            // for TallyBackStorage.
            Assert.Equal("M5", (string)answer["Result"]["mainid"].Single());
            Assert.Equal(3m, Number("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE BATCH_NO = 'B9'"));
        }

        [Fact]
        public void GetCanRefundStorageNumFindsTheBatchOfTheComparedDrug()
        {
            // Center ids 9420, 70 and 80 resolve to local 420, 7 and 8. Together with batch B1 and
            // price 2.5 they select stock row 11 with 30 packages.
            JObject answer = Ok("GetCanRefundStorageNum", new { DrugSpecId = "9420", FirmId = "70", ProducId = "80", DeptId = "S01", BatchNo = "B1", PurchasePrice = "2.5" });
            Assert.Equal("11", (string)answer["Result"]["drugStockId"]);
            Assert.Equal(30m, (decimal)answer["Result"]["stockQuantity"]);
            // Batch B2 matches no row, and the answer is still a success, with drugStockId '-1'.
            answer = Ok("GetCanRefundStorageNum", new { DrugSpecId = "9420", FirmId = "70", ProducId = "80", DeptId = "S01", BatchNo = "B2", PurchasePrice = "2.5" });
            Assert.Equal("-1", (string)answer["Result"]["drugStockId"]);
            // The query fails when the firm has no mapping.
            Assert.Equal("未获取到当前供应商的对照信息！", Fail("GetCanRefundStorageNum", new { DrugSpecId = "9420", FirmId = "99", ProducId = "80", DeptId = "S01" }));
        }

        [Fact]
        public void StorageBackSavesAReturnBillThatTallyBackStorageTakesFromItsStock()
        {
            // A return bill for 5 packages of center spec 9420, drawn from stock row 11.
            JObject answer = Ok("StorageBack", new[] { new { MainId = "R1", FirmId = "70", DeptId = "S01", BackOperatorId = "U1", BuyerId = "U1",
                Details = new[] { new { DId = "RD1", DSI = "9420", StoreId = "11", PP = "2.5", QT = "5", AN = "H123" } } } });
            Assert.Equal("R1", (string)answer["Result"]["mainid"][0]);
            var bill = Rows("SELECT * FROM IN_STORAGE_MAIN")[0];
            // The return bill is stored as class 10 with IS_ABATEMENT 1, and its detail quantity
            // is negated to -5. Stock row 11 stays at 30 until the bill is tallied.
            Assert.Equal(10L, Convert.ToInt64(bill["IN_STORAGE_CLASS_ID"]));
            Assert.Equal(1L, Convert.ToInt64(bill["IS_ABATEMENT"]));
            Assert.Equal(-5m, Number("SELECT QUANTITY FROM IN_STORAGE_DETAIL"));
            Assert.Equal(30m, Number("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = 11"));
            // Tallying applies the -5, so the stock goes from 30 to 25.
            Ok("TallyBackStorage", new[] { new { MainId = "R1", TallyOperatorId = "U1", Details = new[] { new { DId = "RD1", CCL = new string[0][] } } } });
            Assert.Equal(25m, Number("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = 11"));
        }

        [Fact]
        public void StockQueriesAnswerFromTheStock()
        {
            // A second S01 batch, B0, with 4 packages and no firm or area, expiring ten days from
            // the current date.
            Exec("INSERT INTO PHARMACY_DRUG_STOCK (ID, DEPT_ID, HOSPITAL_ID, DRUG_STOCK_ID_SPEC, PACKAGE_UNIT_ID, BATCH_NO, EXPIRE_DATE, PURCHASE_PRICE, QUANTITY)"
                + " VALUES (12, 'S01', 'H1', 420, 0, 'B0', date('now', '+10 days'), 2, 4)");
            // Stock for center drug 9400 sums both batches: 30 + 4 = 34, reported in the drug's
            // MAX_MEASURE_UNIT_NAME.
            JObject stock = Ok("QueryDrugStock", new { DrugId = 9400, UserSysId = "U1" });
            Assert.Equal(34m, (decimal)stock["Result"][0]["drugStockAmount"]);
            Assert.Equal("盒", (string)stock["Result"][0]["packageUnit"]);
            Assert.Contains("没有对照", Fail("QueryDrugStock", new { DrugId = 1, UserSysId = "U1" }));

            // Querying by local spec 420, firm 7 and area 8 matches only B1, because B0 has no
            // firm or area.
            JObject batches = Ok("QueryDurgStockBatchnfo", new[] { new { DrugSpecId = "420", DrugId = "", FirmId = "7", ProducId = "8" } });
            Assert.Single(batches["Result"]);
            Assert.Equal("石家庄", (string)batches["Result"][0]["producAreaName"]);
            Assert.Equal("没有查询到对应的库存！", Fail("QueryDurgStockBatchnfo", new[] { new { DrugSpecId = "420", DrugId = "", FirmId = "99", ProducId = "" } }));

            // Only B0 expires within 30 days. The warning query lists the drug's limit of 50.
            Assert.Equal(12L, (long)Ok("QueryDrugExpireDateInfo", new { DeptId = "S01", Days = 30 })["Result"].Single()["ID"]);
            Assert.Equal(50m, (decimal)Ok("QueryDrugStockWaringInfo", new { DeptId = "S01" })["Result"].Single()["STOCK_LOWER_LIMIT"]);
            // The plan quantity is 50 - 34 = 16, so it is computed from the summed batch stock,
            // not from the virtual stock of 30.
            Assert.Equal(16m, (decimal)Ok("GetPurchasePlan", new { DeptId = "S01" })["Result"].Single()["PLAN_QUANTITY"]);
            Assert.Equal(34m, (decimal)Ok("QueryDrugSelInfo", new { InputCode = "AMXL", DeptId = "S01" })["Result"].Single()["STOCK_AMOUNT"]);
        }

        [Fact]
        public void QueryDurgStockBatchnfoAnswersTheStockOfEarlierRowsWhenTheLastHasNone()
        {
            // Two query rows, and the second matches nothing. The answer still carries the first
            // row's batch instead of failing.
            JObject batches = Ok("QueryDurgStockBatchnfo", new[] { new { DrugSpecId = "420", DrugId = "", FirmId = "7", ProducId = "8" }, new { DrugSpecId = "420", DrugId = "", FirmId = "99", ProducId = "" } });

            Assert.Equal("石家庄", (string)batches["Result"].Single()["producAreaName"]);
        }

        [Fact]
        public void NetWorkingItemVsHisLoadAndDelete()
        {
            Ok("NetWorkingItemVsHisLoad", new { Items = new[] { new { NetworkingItemCode = "N1", NetworkingItemName = "阿莫西林", ItemType = 1, HisItemId = 400, HospitalId = "H1" },
                new { NetworkingItemCode = "N2", NetworkingItemName = "血常规", ItemType = 2, HisItemId = 200, HospitalId = "H1" } } });
            Assert.Equal(2, Rows("SELECT * FROM NETWORKING_ITEM_VS_HIS").Count);
            // Deleting by code N1 and hospital H1 leaves only N2.
            Ok("NetWorkingItemVsHisDelete", new[] { new { NetworkingItemCode = "N1", HospitalId = "H1" } });
            Assert.Equal("N2", Rows("SELECT NETWORKING_ITEM_CODE FROM NETWORKING_ITEM_VS_HIS").Cast<System.Data.DataRow>().Single()[0]);
        }

        private static object Apply(string applyMainId, string inDeptId, string outDeptId)
        {
            // One apply line asking for 5 packages from stock row 11 to move from OutDeptId to
            // InDeptId, for hospital H2.
            return new[] { new { InDeptId = inDeptId, OutDeptId = outDeptId, applyMainId, UserSysId = "U1", hospitalId = "H2", applyDetailId = 1, drugNum = 5, drugStockId = 11 } };
        }

        [Fact]
        public void RequestOutStockMovesStockBetweenStoragesAndReportsToThePlatform()
        {
            // Moving from S01 to S02: row 11 drops from 30 to 25, S02 gains a row of 5, and the
            // out-storage bill under the returned CK code has STATUS 2.
            JObject answer = Ok("RequestOutStock", Apply("AP1001", "S02", "S01"));
            string code = (string)answer["Result"][0]["outStockNum"];
            Assert.StartsWith("CK", code);
            Assert.Equal(25m, Number("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE ID = 11"));
            Assert.Equal(5m, Number("SELECT QUANTITY FROM PHARMACY_DRUG_STOCK WHERE DEPT_ID = 'S02'"));
            Assert.Equal(2L, Convert.ToInt64(Rows("SELECT STATUS FROM OUT_STORAGE_MAIN WHERE OUT_STORAGE_CODE = @p0", code)[0][0]));

            // AP1003 is refused as voided, and P01 is refused because it is not a storage.
            Assert.Contains("申请单 AP1003 已作废", Fail("RequestOutStock", Apply("AP1003", "S02", "S01")));
            Assert.StartsWith("传入参数有误，出库科室P01不是药库！", Fail("RequestOutStock", Apply("AP1002", "S02", "P01")));
            // Asking for 500 packages against the 30 in row 11 is refused, and the message names
            // the stock row.
            Assert.StartsWith("单据新建保存失败！库存 11 不足", Fail("RequestOutStock", new[] { new { InDeptId = "S02", OutDeptId = "S01", applyMainId = "AP1002", UserSysId = "U1",
                hospitalId = "H2", applyDetailId = 1, drugNum = 500, drugStockId = 11 } }));
        }

        private static object ChargeLoad(string preStr = "送检")
        {
            // Every charge shares price 30, type 3001, center measure unit 60, and the same
            // invoice, account, record, bill and finance items.
            Func<int, string, object> charge = (id, name) => new
            {
                ChargeId = id, ChargeCode = "C" + id, ChargeName = name, Price = 30, ChargeType = 3001, MeasureUnitId = 60,
                InvoiceItemId = "I1", InvoiceItemName = "化验费", InvoiceItemCode = "HY", InvoiceItemIsInvalid = "0",
                AccountItemId = "A1", AccountItemName = "检验", MedRecItemId = "M1", MedRecItemName = "检验", BillItemId = "B1", BillItemName = "检验收入",
                FinanceItemId = "F1", FinanceItemName = "医疗收入"
            };
            // Order 900 maps to charge 800. Charge 800 holds 2 of 801, and 801 holds 1 of 802.
            // PreStr is put in front of names.
            return new
            {
                Orders = new[] { new { OrderId = 900, OrderCode = "X900", OrdersName = "肝功能", OrderType = 3001, OrderClass = 4, Price = 30 } },
                ChargePrice = new[] { charge(800, "肝功能组套"), charge(801, "转氨酶组"), charge(802, "谷丙转氨酶") },
                OrderVsCharges = new[] { new { OrderId = 900, ChargeId = 800 } },
                ChargeGroups = new[] { new { ChargePriceId = 800, ChildPriceId = 801, MeasureNum = 2 }, new { ChargePriceId = 801, ChildPriceId = 802, MeasureNum = 1 } },
                PreStr = preStr
            };
        }

        [Fact]
        public void McuChargeLoadAddsOrdersAndGroupChargesForEachHospitalOnce()
        {
            // The load covers both hospitals, so OrderVsMcu has 2 entries, one per hospital.
            JObject answer = Ok("McuChargeLoad", ChargeLoad());
            Assert.Equal(2, answer["Result"]["OrderVsMcu"].Count());
            var orders = Rows("SELECT * FROM DICT_ORDERS ORDER BY HOSPITAL_ID");
            // PreStr is prefixed to the order name, and the order code gains the prefix SJ.
            Assert.Equal("送检肝功能", orders[0]["ORDERS_NAME"]);
            Assert.Equal("SJX900", orders[1]["ORDER_CODE"]);
            var charges = Rows("SELECT * FROM CHARGE_PRICE ORDER BY HOSPITAL_ID, CHARGE_ID");
            // Four charge rows across the two hospitals, two per hospital, with 800 first in each.
            Assert.Equal(4, charges.Count);
            Assert.Equal("送检肝功能组套", charges[0]["CHARGE_NAME"]);
            // Center unit 60 becomes local unit 6 through the MeasureUnit mapping, and the invoice
            // item name gets the prefix.
            Assert.Equal(6L, Convert.ToInt64(charges[0]["MEASURE_UNIT_ID"]));
            Assert.Equal("送检化验费", Rows("SELECT INVOICE_NAME FROM INVOICE_ITEM WHERE INVOICE_ITEM_ID = @p0", charges[0]["INVOICE_ITEM_ID"])[0][0]);
            // Each order links only to a charge in its own hospital.
            Assert.Equal(2, Rows("SELECT * FROM ORDER_VS_CHARGE O JOIN CHARGE_PRICE C ON C.CHARGE_ID = O.CHARGE_ID JOIN DICT_ORDERS D ON D.ORDER_ID = O.ORDER_ID"
                + " WHERE C.HOSPITAL_ID = D.HOSPITAL_ID").Count);
            var child = Rows("SELECT * FROM CHARGE_PRICE_CHILD ORDER BY CHARGE_PRICE_ID")[0];
            Assert.Equal(Convert.ToInt64(charges[0]["CHARGE_ID"]), Convert.ToInt64(child["CHARGE_PRICE_ID"]));
            Assert.Equal(Convert.ToInt64(charges[1]["CHARGE_ID"]), Convert.ToInt64(child["CHILD_PRICE_ID"]));
            // Each hospital gets one child link, 800 holding 801 with amount 2, for 2 child rows
            // in all.
            Assert.Equal(2m, Convert.ToDecimal(child["CHILD_AMOUNT"]));
            Assert.Equal(2, Rows("SELECT * FROM CHARGE_PRICE_CHILD").Count);

            // Loading the same data again adds nothing, so the counts stay at 2, 4, 2 and a single
            // invoice item.
            Ok("McuChargeLoad", ChargeLoad());
            Assert.Equal(2, Rows("SELECT * FROM DICT_ORDERS").Count);
            Assert.Equal(4, Rows("SELECT * FROM CHARGE_PRICE").Count);
            Assert.Equal(2, Rows("SELECT * FROM CHARGE_PRICE_CHILD").Count);
            Assert.Equal(1, Rows("SELECT * FROM INVOICE_ITEM").Count);
            // A prefix that contains ';' is refused.
            Assert.Equal("名称不能包含特殊字符;", Fail("McuChargeLoad", ChargeLoad("送检;")));
        }

        [Fact]
        public void ModiChargeInfoChangesThePriceInEveryHospital()
        {
            // Center charge 801 maps to 501 in H1 and to 502 in H2, both priced 8.
            Exec("INSERT INTO CHARGE_VS_MCU_CHARGES (HOSPITAL_ID, CHARGE_ID, CENTER_CHARGE_ID) VALUES ('H1', 501, 801), ('H2', 502, 801)");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, HOSPITAL_ID) VALUES (501, '谷丙转氨酶', 8, 'H1'), (502, '谷丙转氨酶', 8, 'H2')");
            Exec("INSERT INTO SELECT_CHARGE (CHARGE_ID, CHARGE_NAME, PRICE) VALUES (501, '谷丙转氨酶', 8)");
            // Both charges become 9.5, so the sum is 19, and SELECT_CHARGE row 501 follows the new
            // price.
            Ok("ModiChargeInfo", new { ChargeId = 801, Price = 9.5 });
            Assert.Equal(19m, Number("SELECT SUM(PRICE) FROM CHARGE_PRICE"));
            Assert.Equal(9.5m, Number("SELECT PRICE FROM SELECT_CHARGE WHERE CHARGE_ID = 501"));
            Assert.Equal("未查找到当前项目，请确认是否已同步目录", Fail("ModiChargeInfo", new { ChargeId = 1, Price = 1 }));
        }

        [Fact]
        public void LabInOrdersEntersInpatientOrdersThroughLabBll()
        {
            // Doctor account 1001 in D1, admission 50 in ward W1, and lab item 200.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('1001', '1001', 'D1', 'H1')");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME) VALUES (8, '王芳')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, HOSPITAL_ID, PAT_WARD_ID, BED_ID, CHARGE_CLASS_ID, PAT_IN_STATUS, TOTAL_PREPAY)"
                + " VALUES (50, 8, 'H1', 'W1', 3, 1, 1, 1000)");
            Exec("INSERT INTO ORDER_CLASS (ORDER_CLASS_ID, ORDER_CLASS_NAME) VALUES (4, '检验')");
            Exec("INSERT INTO DICT_ORDERS (ORDER_ID, ORDERS_NAME, ORDER_TYPE, ORDER_CLASS, PRICE, EXE_DEPT_ID, FLAG_LAB) VALUES (200, '血常规', 3001, 4, 20, 'LAB', 1)");
            // One order line in XML with an empty ExeDeptId.
            string xml = "<root><data><OrderId>200</OrderId><Quantity>1</Quantity><Memo>空腹</Memo><ExeDeptId></ExeDeptId><BabyId>-1</BabyId></data></root>";
            JObject answer = Ok("LabInOrders", new { BusiCode = "1", PatInHosId = 50, OrderDocId = "1001", OrderDeptId = "D1", DiagnosisInfoStr = "7_高血压", OrderStatus = 1, XMLStr = xml });
            // Result '1', and the doctor order is stored under admission 50 with the item's name.
            Assert.Equal("1", (string)answer["Result"]);
            Assert.Equal("血常规", Rows("SELECT ORDER_NAME FROM DOC_ORDER WHERE PAT_IN_HOS_ID = 50")[0][0]);
            // Doctor account X does not exist, so the call is refused.
            Assert.Equal("获取工作人员系统账号信息模型失败！", Fail("LabInOrders", new { BusiCode = "1", PatInHosId = 50, OrderDocId = "X", OrderDeptId = "D1",
                DiagnosisInfoStr = "", OrderStatus = 1, XMLStr = xml }));
        }

        [Fact]
        public void LabOutOrdersEntersASignedOutpatientPrescriptionThroughLabBll()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('2001', '2001', 'D1', 'H1')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, CHARGE_CLASS_ID, PAT_TYPE_ID) VALUES (5, 'C005', '王芳', 1, 3)");
            Exec("INSERT INTO CHARGE_CLASS (CHARGE_CLASS_ID, CHARGE_CLASS_NAME) VALUES (1, '自费')");
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, OUT_CARD_ID, REGISTER_CLASS_ID) VALUES (40, 5, 7, 1)");
            Exec("INSERT INTO DICT_ORDERS (ORDER_ID, ORDERS_NAME, ORDER_TYPE, PRICE) VALUES (200, '血常规', 3001, 20), (201, '胸片', 3002, 80)");
            // Order 200 costs 5 × 1 + 1 × 2 = 7 through its two charges. Order 201 has no charges.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE, CHARGE_TYPE, EXE_DEPT_ID) VALUES (300, 'C300', '静脉采血', 5, 3001, 'LAB'), (301, 'C301', '采血管', 1, 3001, 'LAB')");
            Exec("INSERT INTO ORDER_VS_CHARGE (ORDER_ID, CHARGE_ID, QUANTITY) VALUES (200, 300, 1), (200, 301, 2)");
            // Builds the call for a given outpatient and order. RequestFormId 77 and RequestType 3
            // travel in the XML.
            Func<int, int, object> param = (outPatId, orderId) => new { OutPatId = outPatId, CardId = 7, RegisterId = 40, OrderDocId = "2001", DiagnosisInfoStr = "5_肺炎", DocRegisterId = 0,
                OrderStatus = 1, XMLStr = "<root><data><OrderId>" + orderId + "</OrderId><Quantity>1</Quantity><ExeDeptId></ExeDeptId><RequestFormId>77</RequestFormId>"
                    + "<RequestType>3</RequestType></data></root>" };
            // Result is the prescription code. Its main order holds RequestType 3 in ID1,
            // RequestFormId in COL1 and PRESCRIPTION_STATUS 1.
            string presCode = (string)Ok("LabOutOrders", param(5, 200))["Result"];
            var main = Rows("SELECT * FROM MAIN_ORDERS WHERE PRES_CODE = @p0", presCode)[0];
            Assert.Equal("血常规", main["ORDER_NAME"]);
            Assert.Equal(3L, Convert.ToInt64(main["ID1"]));
            Assert.Equal("77", main["COL1"]);
            Assert.Equal(1L, Convert.ToInt64(main["PRESCRIPTION_STATUS"]));
            // The outpatient order amounts sum to the 7 worked out above.
            Assert.Equal(7m, Number("SELECT SUM(AMOUNT) FROM OUT_ORDERS WHERE MAIN_ORDER_ID = @p0", main["MAIN_ORDER_ID"]));
            // Outpatient 99 does not exist and order 201 has no charges, so both calls fail.
            // Neither leaves a MAIN_ORDERS row, so only the first prescription remains.
            Assert.Equal("获取病人信息失败！", Fail("LabOutOrders", param(99, 200)));
            Assert.Equal("计价费用未对应！", Fail("LabOutOrders", param(5, 201)));
            Assert.Single(Rows("SELECT * FROM MAIN_ORDERS"));
        }
    }
}
