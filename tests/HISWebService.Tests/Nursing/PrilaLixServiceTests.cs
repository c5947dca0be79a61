/*
 * Exercises the nursing PrilaLix service end to end against a seeded database, three stub servers
 * and an XML config file on disk. The constructor starts the stubs once per process. It then
 * inserts one inpatient (PAT_IN_HOS_ID 30, bed 5, ward 1) with four orders and six execution
 * records, five of them dated today, so the expected counts trace back to these rows. Tests that
 * need another condition first add rows or config keys, then call the service and check its JSON
 * or XML answer and the tables it wrote. Config edits are undone per test instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Service = HISWebService.PrilaLixService.PrilaLixService;

namespace HISWebService.Tests.Nursing
{
    /// <summary>
    /// Combines the database fixture with IDisposable so that each xUnit test instance can undo its
    /// config edits in Dispose.
    /// </summary>
    public class PrilaLixServiceTests : TestDatabase, IDisposable
    {
        /// <summary>
        /// The tests treat this file as the service's config: SetConfig writes here, and the
        /// refusal tests depend on those writes taking effect.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigHsz.xml");
        /// <summary>
        /// Today's date in the yyyy-MM-dd form the service takes as a date argument, computed once
        /// when the type loads; the seed rows use SQLite date('now','localtime') for the same day.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// Static, so the stub servers start once per process even though xUnit builds a new
        /// instance for every test.
        /// </summary>
        private static bool stubsStarted;
        /// <summary>
        /// Snapshot of the config taken as the instance is built, before any test edits it; null
        /// means no file existed, which Dispose turns into a delete instead of a rewrite.
        /// </summary>
        private readonly string saved = File.Exists(ConfigPath) ? File.ReadAllText(ConfigPath) : null;

        public PrilaLixServiceTests()
        {
            if (!stubsStarted)
            {
                Stubs.WangYi.WangYiServer.Start();
                Stubs.Lis.LisServer.Start();
                Stubs.ZYPF.ZYPFServer.Start();
                stubsStarted = true;
            }
            // Staff account 1001 is valid and 1002 has FLAG_INVALID 1. 1001 is the operator used
            // throughout, and 1002 drives the invalid-account refusal. Both belong to dept 9, the
            // ward's nursing unit.
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('N1', '王护士'), ('N2', '李护士')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('1001', 'N1', '9', 'H1', 0), ('1002', 'N2', '9', 'H1', 1)");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('9', '内科护理单元')");
            Exec("INSERT INTO WARD (WARD_ID, WARD_NAME, UNIT_DEPT_ID) VALUES ('1', '内科病区', '9')");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男'), (2, '女')");
            Exec("INSERT INTO DIAGNOSIS (DIAGNOSIS_ID, DIAGNOSIS_NAME) VALUES (1, '肺炎')");
            Exec("INSERT INTO BED_CLASS (BED_CLASS_ID, BED_CLASS_NAME) VALUES (1, '普通床')");
            // Bed 5 holds the patient; its room 301 and class 1 come back from GetBedChargeInfo.
            // Bed 6 is empty.
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO, ROOM_NO, BED_ORDER_NO, BED_CLASS_ID, BED_STATUS) VALUES (5, '1', '05', '301', 5, 1, 1), (6, '1', '06', '301', 6, 1, 0)");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME, SEX) VALUES (1, '张三', 1)");
            // Admission three days ago gives inHosDay 3天. PAT_STATUS 1001 is the state that a
            // refused DoReqOutHospital leaves unchanged and a successful one turns into 2001.
            // PAT_CLINIC_ID 'D1' satisfies the treatment-group check.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, HOSPITAL_ID, PAT_IN_TIME, PAT_IN_TIME_SYS, PAT_AGE,"
                + " PAT_IN_STATUS, PAT_STATUS, PAT_WARD_ID, PAT_CLINIC_ID, BED_ID, PAT_MAIN_DIAGNOSE_ID) VALUES"
                + " (30, 'Z030', 1, 9, 'H1', date('now', 'localtime', '-3 days'), date('now', 'localtime', '-3 days'), '40岁', 1, 1001, '1', 'D1', 5, 1)");
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID) VALUES (30)");
            Exec("INSERT INTO USAGE_CLASS (USAGE_CLASS_ID, USAGE_CLASS_NAME) VALUES (1, '输液'), (2, '口服')");
            Exec("INSERT INTO USAGES (USAGE_ID, USAGE_NAME, USAGE_CLASS_ID) VALUES (1, '静滴', 1), (2, '口服', 2)");
            Exec("INSERT INTO FREQUENCIES (FREQUENCY_ID, FREQUENCY_NAME) VALUES (1, 'bid'), (2, 'qd')");
            // Orders 100 and 101 share ORDER_MAIN_ID 50 and act as one group; 101 is a derived
            // item (FLAG_DERIVE 1). Order 102 is the oral order of group 51. Order 103 in group 52
            // has ORDER_TYPE 2, the type the uncharged-temporary-order check looks at. All four
            // were inserted yesterday.
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, ORDER_MAIN_ID, DOC_ORDER_ID, ORDER_NAME, SPEC, DOSAGE, DOSAGE_UNIT, USAGE_ID, FREQUENCY_ID,"
                + " GET_QUANTITY, GET_UNIT, ORDER_TYPE, ORDER_PROP, ORDER_SPECIAL, ORDER_STATUS, FLAG_DERIVE, INSERT_TIME) VALUES"
                + " (100, 30, 50, 1, '0.9%氯化钠', '250ml', 250, 'ml', 1, 1, 1, '袋', 1, 1, 0, 1, 0, date('now', 'localtime', '-1 days')),"
                + " (101, 30, 50, 1, '输液器', '', 0, '', 1, 1, 1, '套', 1, 2, 0, 1, 1, date('now', 'localtime', '-1 days')),"
                + " (102, 30, 51, 2, '阿莫西林', '0.25g', 0.5, 'g', 2, 2, 2, '粒', 1, 1, 0, 1, 0, date('now', 'localtime', '-1 days')),"
                + " (103, 30, 52, -1, '血常规', '', 0, '', 1, 2, 1, '次', 2, 2, 1001, 1, 0, date('now', 'localtime', '-1 days'))");
            // Records 1–3 sit at 08:00 today for orders 100–102. Record 4 sits at 09:00 for order
            // 103, already at EXEC_STATUS 25. Record 5 is order 100 at 16:00 with HOW_TIMES 2, and
            // record 6 is order 100 at 08:00 yesterday. A date filter of today sees records 1–5.
            Exec("INSERT INTO IN_ORDER_EXEC_RECORD (AUTO_ID, IN_ORDER_ID, PAT_IN_HOS_ID, FREQUENCY_TIME, HOW_TIMES, EXEC_STATUS) VALUES"
                + " (1, 100, 30, date('now', 'localtime') || ' 08:00:00', 1, 0), (2, 101, 30, date('now', 'localtime') || ' 08:00:00', 1, 0),"
                + " (3, 102, 30, date('now', 'localtime') || ' 08:00:00', 1, 0), (4, 103, 30, date('now', 'localtime') || ' 09:00:00', 1, 25),"
                + " (5, 100, 30, date('now', 'localtime') || ' 16:00:00', 2, 0), (6, 100, 30, date('now', 'localtime', '-1 days') || ' 08:00:00', 1, 0)");
        }

        /// <summary>
        /// Runs after each test so that config keys written by one test do not change the outcome
        /// of the next.
        /// </summary>
        public void Dispose()
        {
            if (saved == null)
            {
                File.Delete(ConfigPath);
            }
            else
            {
                File.WriteAllText(ConfigPath, saved);
            }
        }

        /// <summary>
        /// Writes one Config/section/key value, creating the file with a Config root when it is
        /// absent. For example, ("ClinicalPathway", "IsUse", "1") adds or overwrites
        /// Config/ClinicalPathway/IsUse. Keys written earlier in the same test stay in place.
        /// </summary>
        private static void SetConfig(string section, string key, string value)
        {
            XDocument doc = File.Exists(ConfigPath) ? XDocument.Load(ConfigPath) : new XDocument(new XElement("Config"));
            XElement node = doc.Root.Element(section) ?? new XElement(section);
            // A null Parent means the ?? fallback just created the section, so it has to be
            // attached to the root before saving.
            if (node.Parent == null)
            {
                doc.Root.Add(node);
            }
            node.SetElementValue(key, value);
            doc.Save(ConfigPath);
        }

        /// <summary>
        /// Reads one field of every JSON item as a string, in list order, so positional assertions
        /// line up with the records.
        /// </summary>
        private static string[] Values(System.Collections.Generic.IEnumerable<JToken> list, string field)
        {
            return list.Select(t => (string)t[field]).ToArray();
        }

        /// <summary>
        /// With no filters the patient counts records 1–5 as due, because record 6 falls on
        /// yesterday. Only record 4, seeded at EXEC_STATUS 25, counts as executed. The later calls
        /// show how single arguments narrow these counts.
        /// </summary>
        [Fact]
        public void GetPatAndOrderInfoCountsTheWardPatientsRecordsOfTheDayAndTheExecutedOnes()
        {
            JObject answer = JObject.Parse(new Service().GetPatAndOrderInfo("1001", "1", "", "", "", Today, "", "", ""));

            Assert.Equal("1", (string)answer["FlagSuc"]);
            JToken pat = answer["PatInfoList"].Single();
            Assert.Equal(new[] { "30", "Z030", "张三", "05", "男", "40岁", "肺炎", "3天" },
                new[] { "patInHosId", "patInHosCode", "patName", "bedNo", "sexName", "ageName", "mainDiagName", "inHosDay" }.Select(f => (string)pat[f]));
            Assert.Equal(5, (int)pat["orderTotalCount"]);
            Assert.Equal(1, (int)pat["orderExecCount"]);

            // A fourth argument of "1" keeps only the lab record 4, which is executed, giving 1 of
            // 1.
            JToken lab = JObject.Parse(new Service().GetPatAndOrderInfo("1001", "1", "", "1", "", Today, "", "", ""))["PatInfoList"].Single();
            Assert.Equal(new[] { 1, 1 }, new[] { (int)lab["orderTotalCount"], (int)lab["orderExecCount"] });
            // A last argument of "6" leaves no patient in the list.
            Assert.Empty(JObject.Parse(new Service().GetPatAndOrderInfo("1001", "1", "", "", "", Today, "", "", "6"))["PatInfoList"]);
            // An eighth argument of "2" narrows the count to two of the five records.
            Assert.Equal(2, (int)JObject.Parse(new Service().GetPatAndOrderInfo("1001", "1", "", "", "", Today, "", "2", ""))["PatInfoList"][0]["orderTotalCount"]);
        }

        /// <summary>
        /// Both refusals come from the user lookup: 9999 matches no USERS_SYS row, while 1002
        /// exists but is flagged invalid. The second call passes the user inside its XML argument,
        /// and the record list still comes back empty.
        /// </summary>
        [Fact]
        public void OperationsWithAUserRefuseAMissingOrInvalidUser()
        {
            JObject missing = JObject.Parse(new Service().GetPatAndOrderInfo("9999", "1", "", "", "", Today, "", "", ""));
            Assert.Equal(new[] { "0", "获取工作人员系统账号信息模型失败！" }, new[] { (string)missing["FlagSuc"], (string)missing["ErrMsg"] });
            JObject invalid = JObject.Parse(new Service().GetOrderRecordInfoByPat(30, "", "", "", Today, "", "", "<data><userSysId>1002</userSysId></data>"));
            Assert.Equal("工作人员系统账号信息已经作废！", (string)invalid["ErrMsg"]);
            Assert.Empty(invalid["OrderRecordInfoList"]);
        }

        [Fact]
        public void GetOrderRecordInfoByPatListsTheDaysRecordsWithMobileAndStopStates()
        {
            // Record 1 is marked executed from mobile by 1001, and order 102 is stopped
            // (ORDER_STATUS 9) by the same nurse; the arrays below show how these two changes
            // surface per record.
            Exec("UPDATE IN_ORDER_EXEC_RECORD SET MOBILE_EXEC_STATUS = 1, MOBILE_EXEC_NURSE_ID = '1001', MOBILE_EXEC_TIME = '2026-01-01 08:05:00' WHERE AUTO_ID = 1");
            Exec("UPDATE IN_ORDER SET ORDER_STATUS = 9, STOP_NURSE_ID = '1001', NURSE_STOP_TIME = '2026-01-01 10:00:00' WHERE IN_ORDER_ID = 102");

            JObject answer = JObject.Parse(new Service().GetOrderRecordInfoByPat(30, "", "", "", Today, "", "", "<data><userSysId>1001</userSysId></data>"));

            JToken[] records = answer["OrderRecordInfoList"].ToArray();
            // Record 6 is absent because it falls on yesterday.
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Values(records, "recordAutoId"));
            // dosageName joins DOSAGE and DOSAGE_UNIT: 250 and ml give 250ml, 0.5 and g give 0.5g,
            // and a zero dosage (orders 101 and 103) gives an empty string.
            Assert.Equal(new[] { "250ml", "", "0.5g", "", "250ml" }, Values(records, "dosageName"));
            Assert.Equal(new[] { "08:00", "08:00", "08:00", "09:00", "16:00" }, Values(records, "frequencyTimes"));
            // Record 1 turns 25 through its mobile execution. Record 3 shows 9 from its stopped
            // order. Record 4 keeps its seeded 25, and records 2 and 5 stay 0.
            Assert.Equal(new[] { 25, 0, 9, 25, 0 }, records.Select(r => (int)r["execStatus"]));
            // The name comes from the mobile executor for record 1 and from the stopping nurse for
            // record 3, both 1001, resolved through USERS_SYS to USERS.
            Assert.Equal(new[] { "王护士", "", "王护士", "", "" }, Values(records, "execNurse"));
            // Record 2, the derived infusion-set line, reports usage, frequency, quantity and unit
            // from its own order row.
            Assert.Equal(new[] { "静滴", "bid", "1", "套", "1" }, new[] { "usageName", "frequencyName", "getQuantity", "quantityUnit", "flagDerive" }
                .Select(f => (string)records[1][f]));

            // A second argument of "2" keeps only order 102, the single order with usage and usage
            // class 2.
            JToken[] oral = JObject.Parse(new Service().GetOrderRecordInfoByPat(30, "2", "", "", Today, "", "", ""))["OrderRecordInfoList"].ToArray();
            Assert.Equal(new[] { "102" }, Values(oral, "inOrderId"));
            // Yesterday's date returns only record 6.
            Assert.Single(JObject.Parse(new Service().GetOrderRecordInfoByPat(30, "", "", "", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), "", "", ""))["OrderRecordInfoList"]);
        }

        /// <summary>
        /// Builds the ModifyOrderRecordStatus request for one order group and time; dateTime is
        /// today and isAutoEnd defaults to "0".
        /// </summary>
        private static string StatusXml(int orderMainId, int status, string frequencyTime, string isAutoEnd = "0")
        {
            return "<root><data><orderMainId>" + orderMainId + "</orderMainId><status>" + status + "</status><frequencyTime>" + frequencyTime
                + "</frequencyTime><dateTime>" + Today + "</dateTime><isAutoEnd>" + isAutoEnd + "</isAutoEnd></data></root>";
        }

        [Fact]
        public void ModifyOrderRecordStatusExecutesTheOrderGroupAtTheTimeAndLogsTheCall()
        {
            // Status 1 at 08:00 for group 50 reaches records 1 and 2 (orders 100 and 101) but not
            // record 5 at 16:00. It stamps nurse 1001 and writes a call-log row.
            JObject answer = JObject.Parse(new Service().ModifyOrderRecordStatus("1001", StatusXml(50, 1, "08:00")));

            Assert.Equal("1", (string)answer["FlagSuc"]);
            var rows = Rows("SELECT AUTO_ID, MOBILE_EXEC_STATUS, MOBILE_EXEC_NURSE_ID FROM IN_ORDER_EXEC_RECORD WHERE MOBILE_EXEC_STATUS > 0 ORDER BY AUTO_ID");
            Assert.Equal(new object[] { 1L, 2L }, rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            Assert.Equal("1001", rows[0][2]);
            Assert.Equal(1L, rows[0][1]);
            Assert.Equal("ModifyOrderRecordStatus", Rows("SELECT METHOD_NAME FROM HIS_INTERFACE_CALL_LOG")[0][0]);

            // isAutoEnd "1" at 16:00 moves record 5 to status 2 and records 1001 as the ending
            // nurse.
            JObject.Parse(new Service().ModifyOrderRecordStatus("1001", StatusXml(50, 1, "16:00", "1")));
            var ended = Rows("SELECT MOBILE_EXEC_STATUS, MOBILE_END_NURSE_ID FROM IN_ORDER_EXEC_RECORD WHERE AUTO_ID = 5")[0];
            Assert.Equal(new object[] { 2L, "1001" }, ended.ItemArray);
            // Status 0 with an empty time clears the mobile status of records 1, 2 and 5, the only
            // rows above 0 at this point.
            JObject.Parse(new Service().ModifyOrderRecordStatus("1001", StatusXml(50, 0, "")));
            Assert.Empty(Rows("SELECT * FROM IN_ORDER_EXEC_RECORD WHERE MOBILE_EXEC_STATUS > 0"));
            // The ById variant takes a comma-separated list of record ids and sets status 2 with
            // the ending nurse on records 3 and 4.
            Assert.Contains("\"FlagSuc\":\"1\"", new Service().ModifyOrderRecordStatusById("1001", "3,4", 2));
            Assert.Equal(new object[] { 3L, 4L }, Rows("SELECT AUTO_ID FROM IN_ORDER_EXEC_RECORD WHERE MOBILE_EXEC_STATUS = 2 AND MOBILE_END_NURSE_ID = '1001'")
                .Cast<System.Data.DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void ModifyOrderRecordStatusTakesInTheSameDayExecutionsOfALongOrderEnteredToday()
        {
            // Setting INSERT_TIME of group 50 to now makes it a long order entered today.
            Exec("UPDATE IN_ORDER SET INSERT_TIME = datetime('now', 'localtime') WHERE ORDER_MAIN_ID = 50");
            // Order 104 (ORDER_TYPE 3, RELATION_ORDER_MAIN_ID 50) stands for the group's same-day
            // execution, with its own record 7 at 08:00.
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, ORDER_MAIN_ID, RELATION_ORDER_MAIN_ID, ORDER_NAME, ORDER_TYPE, ORDER_STATUS)"
                + " VALUES (104, 30, 53, 50, '0.9%氯化钠（首日）', 3, 1)");
            Exec("INSERT INTO IN_ORDER_EXEC_RECORD (AUTO_ID, IN_ORDER_ID, PAT_IN_HOS_ID, FREQUENCY_TIME) VALUES (7, 104, 30, date('now', 'localtime') || ' 08:00:00')");

            new Service().ModifyOrderRecordStatus("1001", StatusXml(50, 2, "08:00"));

            // Status 2 for group 50 at 08:00 therefore also reaches record 7, besides records 1
            // and 2.
            Assert.Equal(new object[] { 1L, 2L, 7L }, Rows("SELECT AUTO_ID FROM IN_ORDER_EXEC_RECORD WHERE MOBILE_EXEC_STATUS = 2 ORDER BY AUTO_ID")
                .Cast<System.Data.DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void ModifyOrderRecordStatusFailsWhenNoRecordIsAtTheTime()
        {
            // No record of group 50 sits at 11:11, so nothing is updated and the answer carries
            // FlagSuc 0.
            JObject answer = JObject.Parse(new Service().ModifyOrderRecordStatus("1001", StatusXml(50, 1, "11:11")));

            Assert.Equal(new[] { "0", "更新失败！" }, new[] { (string)answer["FlagSuc"], (string)answer["ErrMsg"] });
            Assert.Empty(Rows("SELECT * FROM IN_ORDER_EXEC_RECORD WHERE MOBILE_EXEC_STATUS > 0"));
            // A request carrying only orderMainId, without status or time, fails as well.
            Assert.Equal("0", JObject.Parse(new Service().ModifyOrderRecordStatus("1001", "<root><data><orderMainId>50</orderMainId></data></root>"))["FlagSuc"]);
        }

        [Fact]
        public void NotExecutedQueriesListTodaysOpenTimesAndTheirRecords()
        {
            // With record 5 executed, 08:00 is the only open time: record 4 at 09:00 is already at
            // EXEC_STATUS 25.
            Exec("UPDATE IN_ORDER_EXEC_RECORD SET MOBILE_EXEC_STATUS = 1 WHERE AUTO_ID = 5");

            JObject times = JObject.Parse(new Service().GetNotExecFrequencyTimes("1", 30, "", "", ""));
            Assert.Equal(new[] { "08:00" }, times["FrequencyTimeList"].Select(t => (string)t));

            // At 08:00 the unexecuted records of orders 100, 101 and 102 come back, with the order
            // name, spec and frequency of each.
            JToken[] records = JObject.Parse(new Service().GetNotExecOrderInfoByPatAndTime(30, "", "", "", "08:00"))["OrderRecordInfoList"].ToArray();
            Assert.Equal(new[] { "100", "101", "102" }, Values(records, "inOrderId"));
            Assert.Equal(new[] { "0.9%氯化钠", "250ml", "bid" }, new[] { "orderName", "spec", "frequencyName" }.Select(f => (string)records[0][f]));
            // 09:00 holds only record 4, which counts as executed, so the list is empty.
            Assert.Empty(JObject.Parse(new Service().GetNotExecOrderInfoByPatAndTime(30, "", "", "", "09:00"))["OrderRecordInfoList"]);
        }

        [Fact]
        public void GetPatAndOrderExecRecordAllInfoGroupsEachOrderExecution()
        {
            // Records come back at 08:00 ×3, 09:00, then 16:00.
            JToken[] records = JObject.Parse(new Service().GetPatAndOrderExecRecordAllInfo("1", 30, Today, "", "", "", 0))["PatAndOrderRecordInfoList"].ToArray();

            Assert.Equal(new[] { "100", "101", "102", "103", "100" }, Values(records, "inOrderId"));
            // groupNo rises per order group and time: orders 100 and 101 (group 50 at 08:00) share
            // 1, and order 100 again at 16:00 gets 4.
            Assert.Equal(new[] { 1, 1, 2, 3, 4 }, records.Select(r => (int)r["groupNo"]));
            // orderClass follows the usage class name, except that order 103 shows as the lab
            // class although its usage is infusion.
            Assert.Equal(new[] { "输液", "输液", "口服", "检验", "输液" }, Values(records, "orderClass"));
            // Only record 4, seeded at EXEC_STATUS 25, reports actualExecute 1.
            Assert.Equal(new[] { 0, 0, 0, 1, 0 }, records.Select(r => (int)r["actualExecute"]));
            // A last argument of 2 leaves only order 103.
            Assert.Equal(new[] { "103" }, Values(JObject.Parse(new Service().GetPatAndOrderExecRecordAllInfo("1", 30, Today, "", "", "", 2))["PatAndOrderRecordInfoList"], "inOrderId"));
        }

        [Fact]
        public void CheckOrderRecordInfoByOrderListsTheOrdersRecordsAtTheTime()
        {
            // Group 50 at 16:00 matches only record 5, whose HOW_TIMES of 2 comes back as
            // howTimes.
            JToken[] records = JObject.Parse(new Service().CheckOrderRecordInfoByOrder(50, "", "", "", "16:00"))["OrderRecordInfoList"].ToArray();

            Assert.Equal(new[] { "5" }, Values(records, "recordAutoId"));
            Assert.Equal(2, (int)records[0]["howTimes"]);
            // Without a time, three records of group 50 return; its seeded records are 1, 2, 5 and
            // yesterday's 6.
            Assert.Equal(3, JObject.Parse(new Service().CheckOrderRecordInfoByOrder(50, "", "", "", ""))["OrderRecordInfoList"].Count());
        }

        [Fact]
        public void GetOrderRecordForUnitExecRateCountsLabAndUsageClassesPerNursingUnit()
        {
            // Only record 1 is marked executed from mobile before the counts are taken.
            Exec("UPDATE IN_ORDER_EXEC_RECORD SET MOBILE_EXEC_STATUS = 1, MOBILE_EXEC_NURSE_ID = '1001' WHERE AUTO_ID = 1");

            JToken[] rates = JObject.Parse(new Service().GetOrderRecordForUnitExecRate("1", "", "", "", Today, Today))["UnitExecRateList"].ToArray();

            // Gives one row per item class for the nursing unit of ward 1. The lab row counts
            // record 4 alone, and the other figures follow from the seeded records of today.
            Assert.Equal(new[] { "检验", "输液", "口服" }, Values(rates, "itemClassName"));
            Assert.Equal(new[] { "1", "4", "1" }, Values(rates, "shouldExec"));
            Assert.Equal(new[] { "1", "2", "0" }, Values(rates, "actualExec"));
            Assert.All(rates, r => Assert.Equal("内科护理单元", (string)r["nurseUnitName"]));
        }

        [Fact]
        public void GetOrderRecordForNurseExecRateCountsEachNursesMobileExecutions()
        {
            // Records 1 (infusion) and 3 (oral) are executed by 1001, so that nurse gets one
            // execution in each class.
            Exec("UPDATE IN_ORDER_EXEC_RECORD SET MOBILE_EXEC_STATUS = 2, MOBILE_EXEC_NURSE_ID = '1001' WHERE AUTO_ID IN (1, 3)");

            JToken[] rates = JObject.Parse(new Service().GetOrderRecordForNurseExecRate("1", "", "", "", Today, Today))["NurseExecRateList"].ToArray();

            Assert.Equal(new[] { "输液", "口服" }, Values(rates, "itemClassName"));
            Assert.Equal(new[] { "1", "1" }, Values(rates, "execCount"));
            Assert.All(rates, r => Assert.Equal("王护士", (string)r["nurseName"]));
        }

        /// <summary>
        /// Requests discharge as user 1001, for patient 30 by default, with leave status 1. The
        /// PatLeaveDiagnoseId argument lets a test pass "0" for a missing diagnosis.
        /// </summary>
        private static XElement ReqOut(string leaveDiagnoseId = "1", decimal patInHosId = 30)
        {
            return XElement.Parse(new Service().DoReqOutHospital("1001", patInHosId, "1", "<data><PatLeaveDiagnoseId>" + leaveDiagnoseId
                + "</PatLeaveDiagnoseId><PatLeaveStatusId>1</PatLeaveStatusId><PatLeaveStatus>治愈</PatLeaveStatus></data>"));
        }

        /// <summary>
        /// Runs a request that should be refused. It asserts that PAT_STATUS is still 1001, then
        /// returns ErrMsg, or an empty string on success so that the caller's Assert.Equal fails on
        /// it.
        /// </summary>
        private static string ReqOutError(string leaveDiagnoseId = "1")
        {
            XElement answer = ReqOut(leaveDiagnoseId);
            Assert.Equal(1001L, Rows("SELECT PAT_STATUS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 30")[0][0]);
            return (string)answer.Element("IsSuccess") == "0" ? (string)answer.Element("ErrMsg") : "";
        }

        /// <summary>
        /// Seeds what the success path needs to push a message: the hospital's code, outpatient 9
        /// pointing at card 3 (K0030), and the message template. Execution records are cleared
        /// first; when they remain, a successful request carries a warning naming the order.
        /// </summary>
        private static void Pushable()
        {
            Exec("DELETE FROM IN_ORDER_EXEC_RECORD");
            Exec("INSERT INTO HOSPITALS (HOSPITAL_ID, HOSPITAL_NAME, HOSPITAL_CODE_WANGYI) VALUES ('H1', '第一院区', 'WY01')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, PAT_NAME, OUT_CARD_ID) VALUES (9, '张三', 3)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, OUT_PAT_ID, CARD_STATUS) VALUES (2, 'K0029', 9, 0), (3, 'K0030', 9, 0)");
            Exec("INSERT INTO CYBE_NIX_MESSAGE (MESSAGE_ID, TITLE, MESSAGE_CONTENT, ACCEPT_MARK) VALUES (1, '出院提醒', '您已办理预约出院', 'ZY')");
        }

        [Fact]
        public void DoReqOutHospitalBooksTheDischargeAndPushesTheMessageToThePatient()
        {
            Pushable();
            // A dispense request with ORDER_TYPE 1 is removed on success, unlike the ORDER_TYPE 2
            // request that blocks discharge in a later test.
            Exec("INSERT INTO DISPENSE_REQ (REQ_ID, PAT_IN_HOS_ID, ORDER_TYPE) VALUES (1, 30, 1)");

            XElement answer = ReqOut();

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            // 2001 is the booked-discharge status.
            Assert.Equal(2001L, Rows("SELECT PAT_STATUS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 30")[0][0]);
            var record = Rows("SELECT IN_PAT_ID, OPERATOR_ID, WARD_ID, BED_ID, PAT_LEAVE_STATUS, FLAG_INVALID FROM PRE_LEAVE_RECORD WHERE PAT_IN_HOS_ID = 30")[0];
            Assert.Equal(new object[] { 1L, "1001", "1", 5L, "治愈", false }, record.ItemArray);
            var extended = Rows("SELECT IN_PAT_ID, PAT_LEAVE_DIAGNOSE_ID, PAT_LEAVE_STATUS, PAT_IN_WARD_ID, FIRST_PAT_LEAVE_ORDER_LEAVE_TIME = PAT_LEAVE_ORDER_LEAVE_TIME"
                + " FROM PAT_IN_HOS_EXTENDED WHERE PAT_IN_HOS_ID = 30")[0];
            // The last column compares FIRST_PAT_LEAVE_ORDER_LEAVE_TIME with
            // PAT_LEAVE_ORDER_LEAVE_TIME, so 1 means both hold the same non-null value.
            Assert.Equal(new object[] { 1L, 1L, "治愈", "1", 1L }, extended.ItemArray);
            Assert.Empty(Rows("SELECT * FROM DISPENSE_REQ"));
            Assert.Equal("DoReqOutHospital", Rows("SELECT METHOD_NAME FROM HIS_INTERFACE_CALL_LOG")[0][0]);
            // Messages are looked up by K0030, the card OUT_PAT 9 points to, not by K0029; Last
            // takes the most recent push.
            JToken pushed = JArray.Parse(Stubs.WangYi.WangYiServer.Messages("{\"hisCardNo\":\"K0030\"}")).Last;
            Assert.Equal(new[] { "WY01", "86", "ZY", "王护士", "出院提醒", "您已办理预约出院", "张三" },
                new[] { "hospitalCode", "type", "diagnosisType", "doctorName", "title", "content", "patientName" }.Select(f => (string)pushed[f]));

            // A second request for the same patient is refused.
            Assert.Equal("该患者已预约出院！", (string)ReqOut().Element("ErrMsg"));
        }

        [Fact]
        public void DoReqOutHospitalRefusesForThePatientsStateAndWardRules()
        {
            // Walks the refusals in the order the service checks them. Each step creates one
            // blocking condition, checks its message, then clears it while keeping the config
            // keys, so each later step also shows the earlier checks passing.
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_IN_BED_STATUS = 2");
            Assert.Equal("该患者为包床患者，请先取消包床后再进行相关操作！", ReqOutError());
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_IN_BED_STATUS = 1, FLAG_CAN_MIDDLE_SETTLE = 1");
            Assert.Equal("已经申请中间结算，请先撤消中间结算,再进行预约出院操作！", ReqOutError());
            Exec("UPDATE PAT_IN_HOSPITAL SET FLAG_CAN_MIDDLE_SETTLE = 0, PAT_CLINIC_ID = ''");
            Assert.Equal("该患者没有分配治疗组，不能预约出院！", ReqOutError());
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_CLINIC_ID = 'D1', CLINICAL_PATHWAY_STATUS = 1");
            // Pathway status 1 blocks only with ClinicalPathway/IsUse on; status 2, set below,
            // passes.
            SetConfig("ClinicalPathway", "IsUse", "1");
            Assert.Equal("路径未执行完成或退出不允许预约出院！", ReqOutError());
            // With MustInputOutDiagnosis on, a leave diagnosis id of "0" counts as missing.
            SetConfig("MustInputOutDiagnosis", "IsOpen", "1");
            Exec("UPDATE PAT_IN_HOSPITAL SET CLINICAL_PATHWAY_STATUS = 2");
            Assert.Equal("请先录入出院诊断，再进行预约出院操作！", ReqOutError("0"));
            // The WARD_SPECIAL flag requires a discharge order. The DOC_ORDER with ORDER_SPECIAL
            // 10001 and BABY_ID -1 serves the mother.
            Exec("INSERT INTO WARD_SPECIAL (WARD_ID, FLAG_MUST_INPUT_OUT_ORDER) VALUES ('1', 1)");
            Assert.Equal("未下【出院医嘱】不能进行预约出院！", ReqOutError());
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, ORDER_TYPE, ORDER_SPECIAL, BABY_ID) VALUES (1, 30, 2, 10001, -1)");
            // Once babies also need an order and baby 7 is in hospital, the mother's order alone
            // is refused until the baby's order (ORDER_SPECIAL 10011, BABY_ID 7) exists.
            Exec("UPDATE WARD_SPECIAL SET FLAG_BABY_MUST_INPUT_OUT_ORDER = 1");
            Exec("INSERT INTO PAT_IN_BABY (BABY_ID, PAT_IN_HOS_ID, BABY_STATUS) VALUES (7, 30, '0')");
            Assert.Equal("母亲和婴儿同时下【出院医嘱】，才可以进行预约出院！", ReqOutError());
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, ORDER_TYPE, ORDER_SPECIAL, BABY_ID) VALUES (2, 30, 2, 10011, 7)");
            // An open PAT_CHANGE_RECORD of CHANGE_TYPE 1 blocks. FLAG_COMPLETE 1 clears it, and
            // CHANGE_TYPE 2 blocks with its own message.
            Exec("INSERT INTO PAT_CHANGE_RECORD (PAT_IN_HOS_ID, CHANGE_TYPE) VALUES (30, 1)");
            Assert.Equal("该患者正在进行转科不能进行预约出院操作！", ReqOutError());
            Exec("UPDATE PAT_CHANGE_RECORD SET FLAG_COMPLETE = 1");
            Exec("INSERT INTO PAT_CHANGE_RECORD (PAT_IN_HOS_ID, CHANGE_TYPE) VALUES (30, 2)");
            Assert.Equal("该患者正在进行转病区不能进行预约出院操作！", ReqOutError());
            Exec("DELETE FROM PAT_CHANGE_RECORD");
            // With change and execution records gone, the same request succeeds.
            Exec("DELETE FROM IN_ORDER_EXEC_RECORD");
            Assert.Equal("1", (string)ReqOut().Element("IsSuccess"));
        }

        [Fact]
        public void DoReqOutHospitalRefusesOpenOrdersDispensingFeesAndOutsideChecks()
        {
            // Under IsMustStopLongOrder, DOC_ORDER 1 (ORDER_TYPE 1) with STOP_TYPE 0 blocks until
            // STOP_TYPE becomes 1.
            SetConfig("ReqOutHosOrderLimitSetting", "IsMustStopLongOrder", "1");
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, ORDER_TYPE, STOP_TYPE) VALUES (1, 30, 1, 0)");
            Assert.Equal("在长期医嘱中有未停止的医嘱，不能进行预约出院！", ReqOutError());
            Exec("UPDATE DOC_ORDER SET STOP_TYPE = 1");
            // With the uncharged-temporary key on, order 103 (IN_ORDER with ORDER_TYPE 2) blocks
            // until its ORDER_STATUS is 7.
            SetConfig("ReqOutHosOrderLimitSetting", "IsLimitNotChargeTempOrder", "1");
            Assert.Equal("在临时医嘱中存在未计费的医嘱，不能进行预约出院！", ReqOutError());
            Exec("UPDATE IN_ORDER SET ORDER_STATUS = 7 WHERE ORDER_TYPE = 2");
            SetConfig("ReqOutHospitalProcessSetting", "IsLimitNoRefundBill", "1");
            // REFUND_STATUS 6 counts as unfinished, and 7 as done.
            Exec("INSERT INTO IN_REFUND_RECORD (REFUND_ID, PAT_IN_HOS_ID, REFUND_STATUS) VALUES (1, 30, 6)");
            Assert.Equal("在退费申请中有未完成的退费操作，不能进行预约出院！", ReqOutError());
            Exec("UPDATE IN_REFUND_RECORD SET REFUND_STATUS = 7");
            Exec("INSERT INTO DISPENSE_REQ (REQ_ID, PAT_IN_HOS_ID, ORDER_TYPE) VALUES (1, 30, 2)");
            Assert.Equal("有未发送的发药请求，不能预约出院！", ReqOutError());
            Exec("DELETE FROM DISPENSE_REQ");
            // A bill dated one hour from now lies after the discharge time, and the message
            // carries the count, 1.
            Exec("INSERT INTO IN_BILL_RECORD (IN_BILL_ID, PAT_IN_HOS_ID, CREATE_TIME) VALUES (1, 30, datetime('now', 'localtime', '+1 hours'))");
            Assert.Equal("出院时间之后还有1笔费用，请先处理", ReqOutError());
            Exec("DELETE FROM IN_BILL_RECORD");
            // With IsOpenCheckLisBarcode 2 the check asks the Lis stub, whose answer supplies the
            // two item names in the message; 0 switches it off again.
            SetConfig("OutHospitalCheckConfig", "IsOpenCheckLisBarcode", "2");
            Assert.Equal("患者有未上机的检验项目:【肝功能,肾功能】；不能预约出院！", ReqOutError());
            SetConfig("OutHospitalCheckConfig", "IsOpenCheckLisBarcode", "0");
            SetConfig("OutHospitalCheckConfig", "IsCheckInfusionLable", "1");
            // A label in store blocks until FLAG_OUT_STORE is set.
            Exec("INSERT INTO PAT_INFUSION_LABLE (PAT_IN_HOS_ID, FLAG_IN_STORE) VALUES (30, 1)");
            Assert.Equal("患者存在已入仓未出仓的静配药品,不能预约出院! ", ReqOutError());
            Exec("UPDATE PAT_INFUSION_LABLE SET FLAG_OUT_STORE = 1");
            // OPEN_NUCLEIC_ACID_DETECTION '2,5' switches the test check on for the ward. The
            // patient's own result (CAREGIVERS_ID -1) must be negative, and the message quotes the
            // latest one.
            Exec("INSERT INTO WARD_SPECIAL (WARD_ID, OPEN_NUCLEIC_ACID_DETECTION) VALUES ('1', '2,5')");
            Exec("INSERT INTO NUCLEIC_ACID_DETECTION_ZY (PAT_IN_HOS_ID, CAREGIVERS_ID, DETECTION_RESULT, RESULT_TIME) VALUES (30, -1, '阳性', date('now', 'localtime'))");
            Assert.StartsWith("住院患者出院前24小时内，需要再进行1次核酸检测，并且检测结果必须为阴性，最新的核酸检测:阳性(", ReqOutError());
            Exec("UPDATE NUCLEIC_ACID_DETECTION_ZY SET DETECTION_RESULT = '阴性'");

            // Every check now passes, but execution records remain, so the success answer warns
            // about order 100's drug while the status still moves to 2001.
            XElement warned = ReqOut();
            Assert.Equal("1", (string)warned.Element("IsSuccess"));
            Assert.Contains("医嘱【0.9%氯化钠】", (string)warned.Element("ErrMsg"));
            Assert.Equal(2001L, Rows("SELECT PAT_STATUS FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = 30")[0][0]);
        }

        [Fact]
        public void DoReqOutHospitalRefusesANucleicAcidTestOlderThan24Hours()
        {
            Exec("INSERT INTO WARD_SPECIAL (WARD_ID, OPEN_NUCLEIC_ACID_DETECTION) VALUES ('1', '2')");
            // A negative result 30 hours old lies outside the 24-hour window and is refused like a
            // positive one.
            Exec("INSERT INTO NUCLEIC_ACID_DETECTION_ZY (PAT_IN_HOS_ID, CAREGIVERS_ID, DETECTION_RESULT, RESULT_TIME) VALUES (30, -1, '阴性', datetime('now', 'localtime', '-30 hours'))");

            Assert.StartsWith("住院患者出院前24小时内，需要再进行1次核酸检测", ReqOutError());
        }

        [Fact]
        public void DoReqOutHospitalSyncsThePatientToLisAndAsksForTheLocalRecordWhenConfigured()
        {
            Pushable();
            // These keys add three side effects after booking: the patient is sent to the Lis
            // stub, a record goes to the ZYPF stub, and a MESSAGE_RECORD row of class 413 carries
            // admission code Z030.
            SetConfig("CriticalValueConfig", "IsOpenSynchronizationHisPatient", "1");
            SetConfig("HszInterfaceConfig", "IsOpenZYPFGeneration", "2");
            SetConfig("ReqOutHospitalProcessSetting", "IsSelfPaidSendMessage", "1");

            Assert.Equal("1", (string)ReqOut().Element("IsSuccess"));

            Assert.Single(JArray.Parse(Stubs.ZYPF.ZYPFServer.Records("{\"patInHosId\":\"30\"}")));
            var message = Rows("SELECT MESSAGE_CLASS_ID, MESSAGE_CONTENT_ID_VARCHAR, MESSAGE_TITLE FROM MESSAGE_RECORD")[0];
            Assert.Equal(new object[] { 413L, "Z030", "出院结算" }, message.ItemArray);
            JObject patient = null;
            // Polls the Lis stub up to 50 times, 100 ms apart, about 5 seconds in all, because the
            // patient may reach it only after DoReqOutHospital has returned.
            for (int i = 0; i < 50 && (patient == null || patient["patient"] == null); i++)
            {
                System.Threading.Thread.Sleep(100);
                patient = JObject.Parse(Stubs.Lis.LisServer.Patient("{\"patInHosId\":\"30\"}"));
            }
            Assert.Equal("Z030", (string)patient["patient"]["PAT_IN_HOS_CODE"]);
        }

        /// <summary>
        /// Wraps one data element in root; busiCode 1 adds, 2 modifies and 3 deletes, as the tests
        /// below use them.
        /// </summary>
        private static string BedChargeXml(string busiCode, string data)
        {
            return new Service().SaveOrModifyOrDelBedChargeInfo(busiCode, "<root><data>" + data + "</data></root>");
        }

        private static string ErrMsg(string xml)
        {
            return (string)XElement.Parse(xml).Element("ErrMsg");
        }

        [Fact]
        public void GetBedChargeInfoSumsTheStartedChargesOfTheBed()
        {
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, PRICE) VALUES (1, 'CW01', '床位费', 30), (2, 'HL01', '护理费', 10)");
            // Bed 5 gets three settings: charge 1 at 30 (contract, started), charge 2 at 10 (not
            // contract, started) and charge 2 at 8 (contract, not started).
            Exec("INSERT INTO BED_CHARGE_CONFIG (BED_ID, CHARGE_PRICE_ID, PRICE, FLAG_IN, FLAG_CONTRACT, FLAG_BEGIN_CHARGE) VALUES"
                + " (5, 1, 30, 1, 1, 1), (5, 2, 10, 1, 0, 1), (5, 2, 8, 1, 1, 0)");

            JToken bed = JObject.Parse(new Service().GetBedChargeInfo("5"))["BedChagreInfoList"].Single();

            // zcsumAmount sums the started settings, 30 + 10 = 40.00. bcsumAmount sums those both
            // started and contract, giving 30.00. The unstarted 8 is left out of both sums but
            // still listed in the details.
            Assert.Equal(new[] { "5", "05", "1", "普通床", "40.00", "30.00", "301" },
                new[] { "bedId", "bedNo", "bedStatus", "bedClassName", "zcsumAmount", "bcsumAmount", "roomNo" }.Select(f => (string)bed["BedChargeMainInfo"][f]));
            Assert.Equal(new[] { "床位费", "护理费", "护理费" }, Values(bed["BedChagreDetailInfoList"], "chargeName"));
            Assert.Equal("8.00", (string)bed["BedChagreDetailInfoList"][2]["price"]);
            // An empty bed id is refused.
            Assert.Equal("床位id参数不能为空！", (string)JObject.Parse(new Service().GetBedChargeInfo(""))["ErrMsg"]);
        }

        [Fact]
        public void SaveOrModifyOrDelBedChargeInfoAddsChecksModifiesAndDeletesBedCharges()
        {
            // Charge 1 is valid, charge 2 is flagged invalid and charge 9 does not exist, so only
            // the first add stores a row.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, FLAG_INVALID) VALUES (1, '床位费', 30, 0), (2, '旧床位费', 20, 1)");
            string flags = "<bedId>5</bedId><flagIn>1</flagIn><flagContract>0</flagContract><flagChargeBegin>1</flagChargeBegin>";

            Assert.Equal("1", (string)XElement.Parse(BedChargeXml("1", flags + "<price>30</price><chargePriceId>1</chargePriceId>")).Element("IsSuccess"));
            Assert.Equal("对应费用项目已作废，传入数据不正确", ErrMsg(BedChargeXml("1", flags + "<price>20</price><chargePriceId>2</chargePriceId>")));
            Assert.Equal("未获取到对应费用项目，传入数据不正确", ErrMsg(BedChargeXml("1", flags + "<price>20</price><chargePriceId>9</chargePriceId>")));
            var added = Rows("SELECT AUTO_ID, BED_ID, CHARGE_PRICE_ID, PRICE, FLAG_IN, FLAG_CONTRACT, FLAG_BEGIN_CHARGE FROM BED_CHARGE_CONFIG").Cast<System.Data.DataRow>().Single();
            // Skip(1) drops the generated AUTO_ID; the flags read back as booleans and the price
            // as a decimal.
            Assert.Equal(new object[] { 5L, 1L, 30m, true, false, true }, added.ItemArray.Skip(1));

            // Modify and delete find the row by autoId. An unknown id 99 fails to modify, and
            // deleting an already removed row fails.
            BedChargeXml("2", "<autoId>" + added[0] + "</autoId><bedId>5</bedId><flagIn>0</flagIn><flagContract>1</flagContract><flagChargeBegin>0</flagChargeBegin>");
            Assert.Equal(new object[] { false, true, false }, Rows("SELECT FLAG_IN, FLAG_CONTRACT, FLAG_BEGIN_CHARGE FROM BED_CHARGE_CONFIG")[0].ItemArray);
            Assert.Equal("修改床位费用设置表失败！", ErrMsg(BedChargeXml("2", "<autoId>99</autoId>" + flags)));
            BedChargeXml("3", "<autoId>" + added[0] + "</autoId><bedId>5</bedId>");
            Assert.Empty(Rows("SELECT * FROM BED_CHARGE_CONFIG"));
            Assert.Equal("删除床位费用设置表失败！", ErrMsg(BedChargeXml("3", "<autoId>" + added[0] + "</autoId><bedId>5</bedId>")));
        }

        [Fact]
        public void SaveOrModifyOrDelBedChargeInfoAnswersOnceForSeveralEntries()
        {
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE, FLAG_INVALID) VALUES (1, '床位费', 30, 0)");
            string data = "<data><bedId>5</bedId><flagIn>1</flagIn><flagContract>0</flagContract><flagChargeBegin>1</flagChargeBegin><price>30</price><chargePriceId>1</chargePriceId></data>";

            // Two data elements, for beds 5 and 6, in one request yield a single answer and two
            // rows.
            XElement answer = XElement.Parse(new Service().SaveOrModifyOrDelBedChargeInfo("1", "<root>" + data + data.Replace("<bedId>5", "<bedId>6") + "</root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            Assert.Equal(2, Rows("SELECT * FROM BED_CHARGE_CONFIG").Count);
        }

        /// <summary>
        /// Builds a caregiver request from user 1001 for patient 30. Type 1 adds with caregiversId
        /// -1, 2 modifies, 3 ends and 4 renews, as used below. caregiverPatId 12 links the
        /// outpatient AddCaregiver seeds.
        /// </summary>
        private static string CaregiverXml(string type, object caregiversId, string name = "李四", string idCard = "440101199001011234", decimal patInHosId = 30)
        {
            return "<data><userSysId>1001</userSysId><type>" + type + "</type><caregiversId>" + caregiversId + "</caregiversId><patInHosId>" + patInHosId
                + "</patInHosId><idCard>" + idCard + "</idCard><telePhone>13800000000</telePhone><caregiversName>" + name + "</caregiversName><addressId>1</addressId>"
                + "<sexId>1</sexId><sexName>女</sexName><epidemiology>无</epidemiology><caregiverTypeCode>01</caregiverTypeCode><caregiverTypeName>家属</caregiverTypeName>"
                + "<idEmptyReason></idEmptyReason><caregiverPatId>12</caregiverPatId><relationShip>配偶</relationShip><termOfValidity>" + Today + "</termOfValidity></data>";
        }

        private static XElement SaveCaregiver(string xml)
        {
            return XElement.Parse(new Service().SaveOrModifyCaregiversInfo(xml));
        }

        /// <summary>
        /// Seeds address 1, outpatient 12 with card K0012 and a negative outpatient test, then
        /// registers the first caregiver and returns the id the service assigns.
        /// </summary>
        private static decimal AddCaregiver()
        {
            Exec("INSERT INTO ADDRESS (ADDRESS_ID, ADDRESS_NAME) VALUES (1, '广州')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, OUT_CARD_ID) VALUES (12, 'M012', '李四', 8)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, OUT_PAT_ID) VALUES (8, 'K0012', 12)");
            Exec("INSERT INTO NUCLEIC_ACID_DETECTION (OUT_PAT_ID, BAR_CODE, DETECTION_RESULT, DETECTION_STATUS, RESULT_TIME) VALUES (12, 'B1', '阴性', 1, datetime('now', 'localtime'))");
            return (decimal)XElement.Parse(new Service().SaveOrModifyCaregiversInfo(CaregiverXml("1", -1))).Element("CaregiversId");
        }

        [Fact]
        public void SaveOrModifyCaregiversInfoRegistersTheFirstCaregiverWithHisOutpatientTest()
        {
            decimal id = AddCaregiver();

            var row = Rows("SELECT PAT_IN_HOS_ID, CAREGIVERS_NAME, SEX_ID, TELEPHONE, RELATIONSHIP, CAREGIVERS_OUT_PAT_ID, FLAG_FIRST, CREATE_OPERATOR_ID"
                + " FROM CAREGIVERS_INFO WHERE CAREGIVERS_ID = @p0", id)[0];
            // SEX_ID 2 matches the sexName element rather than sexId 1. CAREGIVERS_OUT_PAT_ID 12
            // comes from caregiverPatId, and the first caregiver gets FLAG_FIRST.
            Assert.Equal(new object[] { 30L, "李四", 2L, "13800000000", "配偶", 12L, true, "1001" }, row.ItemArray);
            // The outpatient test B1 is copied into the inpatient test table under the caregiver's
            // id.
            Assert.Equal(new object[] { 30L, "阴性", "B1" }, Rows("SELECT PAT_IN_HOS_ID, DETECTION_RESULT, BAR_CODE FROM NUCLEIC_ACID_DETECTION_ZY WHERE CAREGIVERS_ID = @p0", id)[0].ItemArray);

            // Under the default limit of one, a second person is refused. Raising CaregiversLimit
            // to 2 moves the refusal to the binding check, which fires for outpatient 12 under
            // another name and for the same ID card with caregiverPatId -1.
            Assert.Equal("住院患者只允许添加1位陪护人员信息！", (string)SaveCaregiver(CaregiverXml("1", -1, "王五", "440101199202021234")).Element("ErrMsg"));
            SetConfig("CaregiversConfig", "CaregiversLimit", "2");
            Assert.Equal("该陪护人已经绑定了住院患者的陪护证！", (string)SaveCaregiver(CaregiverXml("1", -1, "王五", "440101199202021234")).Element("ErrMsg"));
            Assert.Equal("该陪护人已经绑定了住院患者的陪护证！", (string)SaveCaregiver(CaregiverXml("1", -1).Replace("<caregiverPatId>12", "<caregiverPatId>-1")).Element("ErrMsg"));
            // PAT_IN_STATUS 2 marks the patient as out of hospital.
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_IN_STATUS = 2");
            Assert.Equal("住院患者已不在院！", (string)SaveCaregiver(CaregiverXml("1", -1)).Element("ErrMsg"));
        }

        [Fact]
        public void SaveOrModifyCaregiversInfoUpdatesRenewsAndEndsTheCaregiverOnlyWithATest()
        {
            decimal id = AddCaregiver();

            // Modify renames the caregiver and renew moves TERM_OF_VALIDITY; FLAG_FIRST survives
            // both.
            Assert.Equal("1", (string)SaveCaregiver(CaregiverXml("2", id, "李四四")).Element("IsSuccess"));
            Assert.Equal("1", (string)SaveCaregiver(CaregiverXml("4", id).Replace("<termOfValidity>" + Today, "<termOfValidity>2099-01-01")).Element("IsSuccess"));
            Assert.Equal(new object[] { "李四四", "2099-01-01", true }, Rows("SELECT CAREGIVERS_NAME, TERM_OF_VALIDITY, FLAG_FIRST FROM CAREGIVERS_INFO")[0].ItemArray);

            // Once ward 1 switches on check 5, ending needs a negative test; the copied result is
            // made positive to see the refusal, then negative again.
            Exec("INSERT INTO WARD_SPECIAL (WARD_ID, OPEN_NUCLEIC_ACID_DETECTION) VALUES ('1', '5')");
            Exec("UPDATE NUCLEIC_ACID_DETECTION_ZY SET DETECTION_RESULT = '阳性'");
            Assert.StartsWith("陪护人员结束1次陪护时，需要再进行1次核酸检测，并且检测结果必须为阴性，最新的核酸检测:阳性(",
                (string)SaveCaregiver(CaregiverXml("3", id)).Element("ErrMsg"));
            Exec("UPDATE NUCLEIC_ACID_DETECTION_ZY SET DETECTION_RESULT = '阴性'");
            Assert.Equal("1", (string)SaveCaregiver(CaregiverXml("3", id)).Element("IsSuccess"));
            // Ending invalidates the row and records 1001, after which a modify of that caregiver
            // fails.
            Assert.Equal(new object[] { true, "1001" }, Rows("SELECT FLAG_INVALID, INVALID_OPERATOR_ID FROM CAREGIVERS_INFO")[0].ItemArray);
            Assert.Equal("添加、修改陪护人信息失败！", (string)SaveCaregiver(CaregiverXml("2", id)).Element("ErrMsg"));
        }

        [Fact]
        public void GetPatAndCaregiversLogByIdLogsTheVisitAndListsTheCaregiversVisits()
        {
            decimal id = AddCaregiver();
            string xml = "<data><addOrGet>{0}</addOrGet><caregiverId>" + id + "</caregiverId></data>";

            // After the calls with addOrGet 1 and 3, two visits are listed and CAREGIVERS_LOG
            // holds two rows for the caregiver.
            new Service().GetPatAndCaregiversLogById(string.Format(xml, "1"));
            JObject answer = JObject.Parse(new Service().GetPatAndCaregiversLogById(string.Format(xml, "3")));

            JToken[] visits = answer["PatAndCareLogList"].ToArray();
            Assert.Equal(2, visits.Length);
            Assert.Equal(new[] { "张三", "Z030", "男", "内科病区", "李四", "女", "广州" },
                new[] { "patName", "patInHosCode", "sexName", "wardName", "careName", "careSexName", "careAddress" }.Select(f => (string)visits[0][f]));
            Assert.Equal(2, Rows("SELECT * FROM CAREGIVERS_LOG WHERE CAREGIVERS_ID = @p0", id).Count);
            // An unknown caregiver id is turned away.
            Assert.Equal("不是住院陪护人员，禁止入内！", (string)JObject.Parse(new Service().GetPatAndCaregiversLogById("<data><addOrGet>1</addOrGet><caregiverId>99</caregiverId></data>"))["ErrMsg"]);
        }

        [Fact]
        public void GetCaregiversInfoByPatListsThePatientsCaregiversWithTheirLatestTest()
        {
            decimal id = AddCaregiver();
            // With ward 1 checking tests (value 2), the list adds the latest result with its date,
            // here the negative test copied at registration.
            Exec("INSERT INTO WARD_SPECIAL (WARD_ID, OPEN_NUCLEIC_ACID_DETECTION) VALUES ('1', '2')");

            JToken care = JObject.Parse(new Service().GetCaregiversInfoByPat("<data><wardId>1</wardId><patInHosId>30</patInHosId><caregiverId>-1</caregiverId></data>"))["caregiversList"].Single();

            // SexId and IsFirst follow the stored row, and CreateOperatorName resolves user 1001
            // through USERS.
            Assert.Equal(new[] { id.ToString(), "李四", "2", "M012", "王护士", "1", "阴性(" + Today + ")" },
                new[] { "CaregiversId", "CaregiversName", "SexId", "CaregiversOutPatCode", "CreateOperatorName", "IsFirst", "detectionResult" }.Select(f => (string)care[f]));
        }

        [Fact]
        public void GetCaregiversInfoByOutPatFindsTheOutpatientsCaregiverRegistration()
        {
            decimal id = AddCaregiver();
            string xml = "<data><patInHosId>30</patInHosId><outPatId>{0}</outPatId></data>";

            // Without the WARD_SPECIAL row of the previous test, detectionResult comes back empty.
            JToken care = JObject.Parse(new Service().GetCaregiversInfoByOutPat(string.Format(xml, 12)))["caregiversInfo"];

            Assert.Equal(new[] { id.ToString(), "K0012", "2", "M012", "0", "" }, new[] { "CaregiversId", "PatCardNo", "SexId", "CaregiversOutPatCode", "flagInvalid", "detectionResult" }
                .Select(f => (string)care[f]));
            // An outpatient with no registration gets FlagSuc 1 plus a not-found message rather
            // than an error flag.
            JObject none = JObject.Parse(new Service().GetCaregiversInfoByOutPat(string.Format(xml, 13)));
            Assert.Equal(new[] { "1", "没有查询到相关信息！" }, new[] { (string)none["FlagSuc"], (string)none["ErrMsg"] });
            // Once the patient is out of hospital, the lookup is refused.
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_IN_STATUS = 2");
            Assert.Equal("住院患者已不在院！", (string)JObject.Parse(new Service().GetCaregiversInfoByOutPat(string.Format(xml, 12)))["ErrMsg"]);
        }
    }
}
