/*
 * Checks LABService's lab-interface queries and writers against a seeded test database. These
 * cover order tracking, outpatient registration, prescription numbers, config reading, today's
 * order checks, patient and charge item lookups, and request form entry. Answers are XML whose
 * FlagSuc is 1 on success and 0 on failure; Ok and Fail assert that flag and return the answer or
 * its ErrMsg. Written values are read back from the tables with Rows or Scalar.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using HISWebService.LabInterface;
using Xunit;

namespace HISWebService.Tests.LabInterface
{
    /// <summary>
    /// LABService 的医嘱跟踪、挂号、处方号、配置、当日医嘱、患者与计价查询、补录申请单
    /// </summary>
    public class LabServiceTests : TestDatabase
    {
        /// <summary>
        /// Seeds valid users 3001 and 3003 and invalid user 3009. It also adds patient 8, who is
        /// outpatient 5, stay 50 coded Z50 on bed 3, and order 700 at status 3 with its extend row.
        /// </summary>
        public LabServiceTests()
        {
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('3001', '3001', 'LAB', '1'), ('3003', '3003', 'D1', '1')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('3009', '3009', 'LAB', '1', 1)");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, SEX) VALUES (8, 5, '王芳', 2)");
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (2, '女')");
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, HOSPITAL_ID, PAT_WARD_ID, BED_ID, CHARGE_CLASS_ID, PAT_IN_STATUS)"
                + " VALUES (50, 'Z50', 8, '1', 'W1', 3, 1, 1)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, CHARGE_CLASS_ID) VALUES (5, 'C005', '王芳', 1)");
            Exec("INSERT INTO IN_ORDER (IN_ORDER_ID, PAT_IN_HOS_ID, HOSPITAL_ID, ORDER_NAME, ORDER_STATUS) VALUES (700, 50, '1', '血常规', 3)");
            Exec("INSERT INTO IN_ORDER_EXTEND (IN_ORDER_ID) VALUES (700)");
        }

        private static XElement Answer(string answer)
        {
            return XDocument.Parse(answer).Root;
        }

        private static XElement Ok(string answer)
        {
            XElement output = Answer(answer);
            // ErrMsg becomes the assertion message, so a failing test shows the service's own
            // error text.
            Assert.True((string)output.Element("FlagSuc") == "1", (string)output.Element("ErrMsg"));
            return output;
        }

        private static string Fail(string answer)
        {
            XElement output = Answer(answer);
            Assert.Equal("0", (string)output.Element("FlagSuc"));
            return (string)output.Element("ErrMsg");
        }

        private static object Scalar(string sql, params object[] args)
        {
            return Rows(sql, args)[0][0];
        }

        [Fact]
        public void SaveOrderTrack_SetsTheTrackStatusOfInpatientOrOutpatientOrders()
        {
            // Business code 1 targets inpatient orders: TrackType 2 and the operator land on
            // IN_ORDER_EXTEND, and the id returns quoted.
            Assert.Equal("'700'", (string)Ok(new LABService().SaveOrderTrack("1", "<data><DetailId>700</DetailId><UserSysId>3001</UserSysId><TrackType>2</TrackType></data>"))
                .Element("ReturnValue"));
            var extend = Rows("SELECT * FROM IN_ORDER_EXTEND WHERE IN_ORDER_ID = 700")[0];
            Assert.Equal(2L, extend["ORDER_STATUS_EXTEND"]);
            Assert.Equal("3001", extend["EXTEND_OPERATOR_ID"]);
            Exec("INSERT INTO MAIN_ORDERS (MAIN_ORDER_ID, PAT_ID, INVOICE_DETAIL_ID) VALUES (90, 5, 900)");
            // Business code 0 targets outpatient orders, matched by INVOICE_DETAIL_ID 900 rather
            // than MAIN_ORDER_ID 90.
            Ok(new LABService().SaveOrderTrack("0", "<data><DetailId>900</DetailId><UserSysId>3001</UserSysId><TrackType>3</TrackType></data>"));
            Assert.Equal(3L, Scalar("SELECT ORDER_STATUS_EXTEND FROM MAIN_ORDERS WHERE MAIN_ORDER_ID = 90"));
            Assert.Equal("未查询到医嘱信息！", Fail(new LABService().SaveOrderTrack("1", "<data><DetailId>799</DetailId><UserSysId>3001</UserSysId><TrackType>2</TrackType></data>")));
            // Order 700 exists here, so this refusal comes from user 3009's FLAG_INVALID.
            Assert.Equal("工作人员系统账号信息已经作废！", Fail(new LABService().SaveOrderTrack("1", "<data><DetailId>700</DetailId><UserSysId>3009</UserSysId><TrackType>2</TrackType></data>")));
            Assert.Equal("获取信息失败！", Fail(new LABService().SaveOrderTrack("1", "")));
        }

        [Fact]
        public void AddRegister_WritesTheRegisterOnlyForBusiCodeZero()
        {
            // Business code 0 writes one REGISTER row from the arguments, takes FLAG_FIRST and
            // OUT_EMR_CODE from the XML, and returns the new REGISTER_ID.
            XElement output = Ok(new LABService().AddRegister("0", "5", "3003", "D1", "2", "1", "<data><IsFirst>1</IsFirst><OutEmrCode>E1</OutEmrCode></data>"));
            var register = Rows("SELECT * FROM REGISTER")[0];
            Assert.Equal(register["REGISTER_ID"].ToString(), (string)output.Element("ReturnValue"));
            Assert.Equal(5L, register["OUT_PAT_ID"]);
            Assert.Equal("D1", register["DEPT_ID"]);
            Assert.Equal(2L, register["REGISTER_CLASS_ID"]);
            Assert.Equal(5L, register["REGISTER_SOURCE"]);
            Assert.Equal(true, register["FLAG_FIRST"]);
            Assert.Equal(true, register["FLAG_CHARGE"]);
            Assert.Equal("E1", register["OUT_EMR_CODE"]);
            // An unknown user fails, and business code 1 returns only an XML declaration without
            // writing, so a single row remains.
            Assert.Equal("获取工作人员系统账号信息模型失败！", Fail(new LABService().AddRegister("0", "5", "7777", "D1", "2", "0", "")));
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>", new LABService().AddRegister("1", "5", "3003", "D1", "2", "0", ""));
            Assert.Single(Rows("SELECT * FROM REGISTER"));
        }

        [Fact]
        public void CreatePresCode_GivesThePatientANewPrescriptionNumber()
        {
            // Two calls for outpatient 5 must leave different PRES_CODE values; id −1 matches no
            // patient.
            Ok(new LABService().CreatePresCode("0", "5", ""));
            string first = Scalar("SELECT PRES_CODE FROM OUT_PRES_CODE WHERE OUT_PAT_ID = 5").ToString();
            Ok(new LABService().CreatePresCode("0", "5", ""));
            Assert.NotEqual(first, Scalar("SELECT PRES_CODE FROM OUT_PRES_CODE WHERE OUT_PAT_ID = 5").ToString());
            Assert.Equal("患者信息为空", Fail(new LABService().CreatePresCode("0", "-1", "")));
        }

        [Fact]
        public void GetHisConfig_ReadsTheSettingOfTheNamedConfigFile()
        {
            // The first argument picks the config file, and the next two pick a section and a key.
            Assert.Equal("http://127.0.0.1:8827/MobileDoctor/", (string)Ok(new LABService().GetHisConfig("HSZ", "MobileDoctorWebService", "WebServiceUrl", ""))
                .Element("ReturnValue"));
            // A missing section or key yields an empty value, while an empty section or unknown
            // file name gets the same refusal.
            Assert.Equal("", (string)Ok(new LABService().GetHisConfig("ZY", "NoSuchSection", "NoKey", "")).Element("ReturnValue"));
            Assert.Equal("配置名称不可为空", Fail(new LABService().GetHisConfig("HSZ", "", "WebServiceUrl", "")));
            Assert.Equal("配置名称不可为空", Fail(new LABService().GetHisConfig("OTHER", "MobileDoctorWebService", "WebServiceUrl", "")));
        }

        [Fact]
        public void CheckIsHaveOrderToday_LooksAtTodaysOutpatientOrInpatientOrders()
        {
            // Order 200 is dated today and 201 two days back, both from SQLite's local-time 'now'.
            Exec("INSERT INTO MAIN_ORDERS (MAIN_ORDER_ID, PAT_ID, ORDER_ID, CREATE_TIME) VALUES (90, 5, 200, datetime('now','localtime')),"
                + " (91, 5, 201, datetime('now','localtime','-2 days'))");
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, ORDER_ID, BABY_ID, INSERT_TIME) VALUES (600, 50, 200, 4, datetime('now','localtime'))");
            // Only the outpatient order made today counts. The inpatient check answers 1 only when
            // BabyId 4 matches the order's BABY_ID, and a non-numeric patient id fails.
            Assert.Equal("1", (string)Ok(new LABService().CheckIsHaveOrderToday("0", "5", "200", "")).Element("ReturnValue"));
            Assert.Equal("0", (string)Ok(new LABService().CheckIsHaveOrderToday("0", "5", "201", "")).Element("ReturnValue"));
            Assert.Equal("1", (string)Ok(new LABService().CheckIsHaveOrderToday("1", "50", "200", "<data><BabyId>4</BabyId></data>")).Element("ReturnValue"));
            Assert.Equal("0", (string)Ok(new LABService().CheckIsHaveOrderToday("1", "50", "200", "")).Element("ReturnValue"));
            Fail(new LABService().CheckIsHaveOrderToday("0", "五", "200", ""));
        }

        [Fact]
        public void OutPatInfoQuery_PointsToThePatSettingService()
        {
            // The outpatient lookup is not served here and fails with a message naming
            // PatSetting.svc.
            Assert.Contains("PatSetting.svc", Fail(new LABService().OutPatInfoQuery("<data />")));
        }

        [Fact]
        public void InPatInfoQuery_GivesThePatientByInHospitalCode()
        {
            // Bed 3 on W1 supplies BED_NO 12, and SEX supplies the sex name in the answer.
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO) VALUES (3, 'W1', '12')");
            XElement output = Ok(new LABService().InPatInfoQuery("<data><PatInHosCode>Z50</PatInHosCode></data>"));
            XElement value = output.Element("ReturnValue");
            Assert.Equal("王芳", (string)value.Element("IN_PAT_NAME"));
            Assert.Equal("50", (string)value.Element("PAT_IN_HOS_ID"));
            Assert.Equal("12", (string)value.Element("BED_NO"));
            Assert.Equal("女", (string)value.Element("SEX_NAME"));
            Assert.Equal("获取病人信息失败!", Fail(new LABService().InPatInfoQuery("<data><PatInHosCode>Z99</PatInHosCode></data>")));
        }

        [Fact]
        public void ChargePriceQuery_ListsValidChargeItemsInTheTypeRange()
        {
            // Items 300 and 301 fall in range 3000–3999, while 302 has type 4001 and 303 is marked
            // invalid, so the first query returns 300 then 301.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, INPUT_CODE, PRICE, CHARGE_TYPE, ORDER_NO) VALUES (300, 'C300', '血常规', 'XCG', 20, 3001, 1),"
                + " (301, 'C301', '血糖', 'XT', 8, 3001, 2), (302, 'C302', '胸片', 'XP', 80, 4001, 3)");
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_CODE, CHARGE_NAME, INPUT_CODE, PRICE, CHARGE_TYPE, FLAG_INVALID) VALUES (303, 'C303', '血型', 'XX', 10, 3001, 1)");
            XElement output = Ok(new LABService().ChargePriceQuery("<data><InputCode>X</InputCode><BeginChargeType>3000</BeginChargeType><EndChargeType>3999</EndChargeType></data>"));
            Assert.Equal(new[] { "300", "301" }, output.Element("ReturnValue").Elements("ChargePrice").Select(e => (string)e.Element("CHARGE_ID")));
            // Widening to 4999 admits 302, but TopCount 1 keeps one item; an input code that
            // matches nothing is reported as a failure.
            output = Ok(new LABService().ChargePriceQuery("<data><InputCode>X</InputCode><BeginChargeType>3000</BeginChargeType><EndChargeType>4999</EndChargeType><TopCount>1</TopCount></data>"));
            Assert.Single(output.Element("ReturnValue").Elements("ChargePrice"));
            Assert.Equal("获取计价项目信息失败!", Fail(new LABService().ChargePriceQuery("<data><InputCode>Q</InputCode><BeginChargeType>3000</BeginChargeType><EndChargeType>3999</EndChargeType></data>")));
        }

        [Fact]
        public void LABAddRequestForm_RecordsTheRequestFormOnOutpatientOrInpatientOrders()
        {
            Exec("INSERT INTO MAIN_ORDERS (MAIN_ORDER_ID, PAT_ID) VALUES (90, 5), (91, 5)");
            // PatType 1 updates MAIN_ORDERS from order_form pairs split by '|', so 90_800|91_801
            // puts form 800 on 90 and 801 on 91.
            Ok(new LABService().LABAddRequestForm("<data><PatType>1</PatType><OrderParam>90_800|91_801</OrderParam><RequestType>0</RequestType></data>"));
            Assert.Equal("800,801", string.Join(",", Rows("SELECT REQUEST_FORM_ID FROM MAIN_ORDERS ORDER BY MAIN_ORDER_ID").Cast<System.Data.DataRow>().Select(r => r[0])));
            Exec("INSERT INTO DOC_ORDER (DOC_ORDER_ID, PAT_IN_HOS_ID, ORDER_MAIN_ID) VALUES (600, 50, 60)");
            Exec("INSERT INTO DOC_ORDER_EXTEND (DOC_ORDER_ID) VALUES (600)");
            // PatType 2 finds the inpatient order by ORDER_MAIN_ID 60 within stay 50 and writes
            // form 802 and RequestType 1 to DOC_ORDER 600's extend row.
            Ok(new LABService().LABAddRequestForm("<data><PatType>2</PatType><OrderParam>60_802</OrderParam><RequestType>1</RequestType><PatInHosId>50</PatInHosId></data>"));
            var extend = Rows("SELECT * FROM DOC_ORDER_EXTEND WHERE DOC_ORDER_ID = 600")[0];
            Assert.Equal(802m, Convert.ToDecimal(extend["REQUEST_FORM_ID"]));
            Assert.Equal(1L, extend["REQUEST_TYPE"]);
            // Main order 99 does not exist, so the update fails and is reported.
            Assert.Equal("补录申请单时更新医嘱信息失败！", Fail(new LABService().LABAddRequestForm("<data><PatType>1</PatType><OrderParam>99_803</OrderParam><RequestType>0</RequestType></data>")));
        }
    }
}
