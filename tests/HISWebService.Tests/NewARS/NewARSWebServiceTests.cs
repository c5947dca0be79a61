/*
 * Tests the registration web service against the test database. The constructor seeds one
 * hospital, one registering department, one doctor whose system id D01 is in that department, the
 * doctor's post title and register class 3 priced 20 and 15. Helpers add schedules keyed by a
 * unique code, resource pools (time points) tied to a schedule, one patient with card, account and
 * registrations, and the XML or JSON requests the service expects. Each test calls one service
 * method and checks both the returned text and the rows left in the tables, including that failing
 * calls write nothing or undo what they changed.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HISWebService.Tests.NewARS
{
    public class NewARSWebServiceTests : TestDatabase
    {
        /// <summary>
        /// Computed once per run; the tests that use it seed rows dated today and expect the
        /// service to select them as today's.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        public NewARSWebServiceTests()
        {
            Exec("INSERT INTO HOSPITALS (HOSPITAL_ID, HOSPITAL_NAME, INPUT_CODE) VALUES ('H1', '总院', 'ZY')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, INPUT_CODE, DEPT_CLASS_ID, FLAG_REGISTER, DEPT_ADDRESS, HOSPITAL_ID) VALUES ('0101', 'NK', '内科', 'NK', 1, 1, '门诊二楼', 'H1')");
            Exec("INSERT INTO USERS (USER_ID, USER_CODE, UESR_NAME, INPUT_CODE, POST_TITLE_ID, USER_TEL_PHONE) VALUES ('U1', '1001', '张明', 'ZM', 2, '13800000000')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, ROLE_ID, FLAG_REGISTER) VALUES ('D01', 'U1', '0101', 'H1', 1, 1)");
            Exec("INSERT INTO POST_TITLE (POST_TITLE_ID, POST_TITLE_NAME) VALUES (2, '主任医师')");
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, ORDER_NO) VALUES (3, '专家号', 20, 15, 1)");
        }

        private static NewARSWebService.NewARSWebService Service()
        {
            return new NewARSWebService.NewARSWebService();
        }

        private static void Schedule(string code, string workDate, int limits)
        {
            // The code is stored as WATCH_SCHEDULE_UNIQUE_ID, the key other helpers and requests
            // refer to; every schedule gets cycle 1 and doctor D01 in department 0101 with class
            // 3.
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, HOSPITAL_ID, REGISTER_CLASS_ID, REGISTRATION_LIMITS, CYCLE_ID, WORK_DATE, WATCH_SCHEDULE_UNIQUE_ID)"
                + " VALUES ('D01', '0101', 'H1', 3, @p0, 1, @p1, @p2)", limits, workDate, code);
        }

        private static void Pool(string poolId, string code, string timeDian, int status, int serial)
        {
            // The insert is positional: pool id, schedule code, time, status, platform code 2 and
            // serial number, in the table's column order.
            Exec("INSERT INTO REGISTER_RESOURCE_POOL VALUES (@p0, @p1, @p2, @p3, 2, @p4)", poolId, code, timeDian, status, serial);
        }

        private static void Patient()
        {
            Exec("INSERT INTO SEX (SEX_ID, SEX_NAME) VALUES (1, '男')");
            // Patient 7 has card C0007 (card id 17, type 1) and account 70 with balance 100 and
            // virtual balance 30, which the accuracy test reads back.
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, PAT_NAME, SEX, BIRTHDATE, PAT_IDCARD, TELPHONE, PAT_ACCOUNT_ID) VALUES (7, 'C0007', '李雷', 1, '1990-05-06 00:00:00', '440101199005061234', '13900000000', 70)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID) VALUES (17, 'C0007', 1, 7)");
            Exec("INSERT INTO PAT_ACCOUNT (PAT_ACCOUNT_ID, OUT_PAT_ID, BALANCE, VIRTUAL_BALANCE) VALUES (70, 7, 100, 30)");
        }

        private static void Register(string time, string poolId, string flagAppointment)
        {
            // The time point id goes into TIME_PONIT and the same time is used for both
            // REGISTER_TIME and CREATE_TIME; each row is charged 20 on invoice 5.
            Exec("INSERT INTO REGISTER (OUT_PAT_ID, OUT_CARD_ID, HOSPITAL_ID, DEPT_ID, DOC_ID, REGISTER_CLASS_ID, REGISTER_TIME, CREATE_TIME, TIME_PONIT, FLAG_APPOINTMENT, AMOUNT, INVOICE_ID)"
                + " VALUES (7, 17, 'H1', '0101', 'D01', 3, @p0, @p0, @p1, @p2, 20, 5)", time, poolId, flagAppointment);
        }

        private static string ScheduleXml(string beginDate, string endDate, string workDate)
        {
            // DeptId and RegisterClassId are -1, so the test expects the service to fill them in
            // from the doctor; CycleId 1,2 produces one row per cycle.
            return "<root><Operater>-1</Operater><UserSysIdsStr>D01</UserSysIdsStr><BeginDate>" + beginDate + "</BeginDate><EndDate>" + endDate + "</EndDate>"
                + "<WatchSchedules><WatchSchedule><OperateType>1</OperateType><UserSysId>D01</UserSysId><DeptId>-1</DeptId><RegisterClassId>-1</RegisterClassId>"
                + "<RoomId>5</RoomId><RegistrationLimits>20</RegistrationLimits><AppointmentLimits>10</AppointmentLimits><CycleId>1,2</CycleId>"
                + "<WorkDate>" + workDate + "</WorkDate><SchedulingCode>S9</SchedulingCode><StartTime>08:00</StartTime><EndTime>12:00</EndTime>"
                + "</WatchSchedule></WatchSchedules></root>";
        }

        [Fact]
        public void SaveWatchScheduleInfoReplacesTheDoctorsSchedulesOfThePeriodTakingDeptAndClassFromTheDoctor()
        {
            // Links post title 2 to register class 3, the class the saved schedules are expected
            // to get.
            Exec("INSERT INTO POST_TITLE_VS_REGISTER_CLASS VALUES (2, 3)");
            // OLD lies inside the saved period and is expected to be replaced; LATER lies after it
            // and is expected to stay.
            Schedule("OLD", "2030-01-09", 5);
            Schedule("LATER", "2030-01-20", 5);

            string answer = Service().SaveWatchScheduleInfo(ScheduleXml("2030-01-07", "2030-01-13", "2030-01-08"));

            Assert.Contains("<isSuccess>1</isSuccess>", answer);
            var rows = Rows("SELECT * FROM OUT_WATCH_SCHEDULE_NEW ORDER BY WORK_DATE, CYCLE_ID").Cast<System.Data.DataRow>().ToList();
            // The two new S9 rows for 2030-01-08 come first, then LATER on 2030-01-20; OLD is
            // gone.
            Assert.Equal(new[] { "S9", "S9", "LATER" }, rows.Select(r => r["WATCH_SCHEDULE_UNIQUE_ID"].ToString()));
            Assert.Equal(new[] { "1", "2" }, rows.Take(2).Select(r => r["CYCLE_ID"].ToString()));
            Assert.All(rows.Take(2), r =>
            {
                Assert.Equal("0101", r["DEPT_ID"]);
                Assert.Equal(3L, r["REGISTER_CLASS_ID"]);
                Assert.Equal("H1", r["HOSPITAL_ID"]);
                // 2030-01-08 is a Tuesday, stored as 2.
                Assert.Equal("2", r["DAY_OF_WEEK"]);
                Assert.Equal(20L, r["REGISTRATION_LIMITS"]);
            });
        }

        [Fact]
        public void SaveWatchScheduleInfoRefusesAScheduleOutsideThePeriodAndKeepsTheOldOnes()
        {
            Schedule("OLD", "2030-01-09", 5);

            // Work date 2030-01-15 lies after the period ending 2030-01-13, so the whole save is
            // refused.
            string answer = Service().SaveWatchScheduleInfo(ScheduleXml("2030-01-07", "2030-01-13", "2030-01-15"));

            Assert.Contains("<isSuccess>0</isSuccess>", answer);
            Assert.Contains("不在排班日期范围内", answer);
            // The refused save leaves the existing schedule in place.
            Assert.Equal("OLD", Assert.Single(Rows("SELECT WATCH_SCHEDULE_UNIQUE_ID FROM OUT_WATCH_SCHEDULE_NEW").Cast<System.Data.DataRow>())[0]);
            // A request with no dates or schedules fails while its parameters are processed.
            Assert.Contains("参数处理有误", Service().SaveWatchScheduleInfo("<root><Operater>-1</Operater></root>"));
        }

        [Fact]
        public void ModifyWatchScheduleInfoUpdatesTheScheduleOfTheCode()
        {
            Schedule("S1", "2030-01-09", 5);

            JObject answer = JObject.Parse(Service().ModifyWatchScheduleInfo(JsonConvert.SerializeObject(new
            {
                SchedulingCode = "S1", DocId = "D01", DeptId = "0101", RegisterClassId = "3", RegistrationLimits = "30", AppointmentLimits = "12",
                RoomId = "8", WorkDate = "2030-01-10", StartTime = "13:30", EndTime = "17:00"
            })));

            Assert.Equal("1", (string)answer["IsSuccess"]);
            var row = Rows("SELECT * FROM OUT_WATCH_SCHEDULE_NEW")[0];
            Assert.Equal(30L, row["REGISTRATION_LIMITS"]);
            // The new work date, 2030-01-10, is a Thursday, stored as 4.
            Assert.Equal("4", row["DAY_OF_WEEK"]);
            Assert.Equal("13:30", row["WATCH_SCHEDULE_BEGIN_TIME"]);
            // Exactly one log row holds a non-empty answer for this call.
            Assert.Equal(1, Rows("SELECT * FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'ModifyWatchScheduleInfo' AND OUT_VALUE <> ''").Count);

            // No schedule has code NONE, so nothing is updated and the call fails.
            answer = JObject.Parse(Service().ModifyWatchScheduleInfo("{\"SchedulingCode\":\"NONE\",\"RegisterClassId\":\"3\",\"RegistrationLimits\":\"1\",\"AppointmentLimits\":\"1\",\"RoomId\":\"1\",\"WorkDate\":\"2030-01-10\"}"));
            Assert.Equal("0", (string)answer["IsSuccess"]);
            Assert.Equal("修改排班失败！", (string)answer["ErrMsg"]);
        }

        [Fact]
        public void DropWatchScheduleInfoDeletesTheScheduleAndItsResourcePool()
        {
            Schedule("S1", "2030-01-09", 5);
            Pool("P1", "S1", "08:00", 40, 1);

            JObject answer = JObject.Parse(Service().DropWatchScheduleInfo("{\"SchedulingCode\":\"S1\"}"));

            Assert.Equal("1", (string)answer["IsSuccess"]);
            Assert.Empty(Rows("SELECT * FROM OUT_WATCH_SCHEDULE_NEW"));
            Assert.Empty(Rows("SELECT * FROM REGISTER_RESOURCE_POOL"));
            // A second drop of the same code finds nothing left to delete and fails.
            Assert.Equal("删除排班失败！", (string)JObject.Parse(Service().DropWatchScheduleInfo("{\"SchedulingCode\":\"S1\"}"))["ErrMsg"]);
        }

        [Fact]
        public void QueryHisPatientInfoFindsThePatientOfTheCard()
        {
            Patient();

            JObject answer = JObject.Parse(Service().QueryHisPatientInfo("{\"OutPatCode\":\"C0007\",\"CardType\":\"1\",\"HospitalId\":\"H1\"}"));

            Assert.Equal("李雷", (string)answer["OutPatName"]);
            Assert.Equal("男", (string)answer["SexName"]);
            Assert.Equal("1990-05-06 00:00:00", (string)answer["BirthDate"]);
            Assert.Equal("440101199005061234", (string)answer["PatIdCard"]);
            // Card type 2 does not match the patient's card, and the answer is the literal text
            // null.
            Assert.Equal("null", Service().QueryHisPatientInfo("{\"OutPatCode\":\"C0007\",\"CardType\":\"2\"}"));
        }

        /// <summary>
        /// Each code becomes one pool numbered by its position: PoolList("S1", "S1") gives P0 at
        /// 08:00 with serial 1 and P1 at 08:10 with serial 2. SourceNumber 2 is the count that
        /// AddRegistrationLimits adds to the schedule's limit.
        /// </summary>
        private static string PoolList(params string[] codes)
        {
            return JsonConvert.SerializeObject(new
            {
                SchedulingCode = "S1",
                SourceNumber = "2",
                RegisterResourcePoolList = codes.Select((c, i) => new { SchedulingCode = c, RegisterResourcePoolId = "P" + i, TimeDian = "08:" + (10 * i).ToString("00"), PoolStatus = "40", PlatformCode = "2", SerialNumber = (i + 1).ToString() })
            });
        }

        [Fact]
        public void SaveRegisterResourcePoolWritesThePoolsOfTheSchedules()
        {
            Schedule("S1", "2030-01-09", 5);

            JObject answer = JObject.Parse(Service().SaveRegisterResourcePool(PoolList("S1", "S1")));

            Assert.Equal("1", (string)answer["IsSuccess"]);
            Assert.Equal(new[] { "08:00", "08:10" }, Rows("SELECT TIME_DIAN FROM REGISTER_RESOURCE_POOL WHERE WATCH_SCHEDULE_ID = 'S1' ORDER BY SERIAL_NUMBER").Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void SaveRegisterResourcePoolWritesNothingWhenAPoolsScheduleIsUnknown()
        {
            Schedule("S1", "2030-01-09", 5);

            // The second pool points at a schedule that does not exist.
            JObject answer = JObject.Parse(Service().SaveRegisterResourcePool(PoolList("S1", "NONE")));

            Assert.Equal("0", (string)answer["IsSuccess"]);
            Assert.Equal("下沉号源失败！", (string)answer["ErrMsg"]);
            // Not even the valid first pool is kept, so the pools are written all or nothing.
            Assert.Empty(Rows("SELECT * FROM REGISTER_RESOURCE_POOL"));
        }

        [Fact]
        public void ModifyRegisterResourcePoolChangesTimeStatusAndPlatform()
        {
            Schedule("S1", "2030-01-09", 5);
            Pool("P1", "S1", "08:00", 40, 1);

            JObject answer = JObject.Parse(Service().ModifyRegisterResourcePool("{\"RegisterResourcePoolList\":[{\"RegisterResourcePoolId\":\"P1\",\"TimeDian\":\"09:00\",\"PoolStatus\":\"20\",\"PlatformCode\":\"3\"}]}"));

            Assert.Equal("1", (string)answer["IsSuccess"]);
            var row = Rows("SELECT * FROM REGISTER_RESOURCE_POOL")[0];
            Assert.Equal("09:00", row["TIME_DIAN"]);
            Assert.Equal(20L, row["POOL_STATUS"]);
            Assert.Equal(3L, row["PLAFORM_CODE"]);
            // No pool has id P9, so the update fails.
            Assert.Equal("修改号源失败！", (string)JObject.Parse(Service().ModifyRegisterResourcePool("{\"RegisterResourcePoolList\":[{\"RegisterResourcePoolId\":\"P9\",\"TimeDian\":\"09:00\",\"PoolStatus\":\"20\",\"PlatformCode\":\"3\"}]}"))["ErrMsg"]);
        }

        [Fact]
        public void AddRegistrationLimitsRaisesTheLimitAndAddsThePools()
        {
            Schedule("S1", "2030-01-09", 5);

            JObject answer = JObject.Parse(Service().AddRegistrationLimits(PoolList("S1", "S1")));

            Assert.Equal("1", (string)answer["IsSuccess"]);
            // The limit of 5 is raised by SourceNumber 2 to 7.
            Assert.Equal(7L, Rows("SELECT REGISTRATION_LIMITS FROM OUT_WATCH_SCHEDULE_NEW")[0][0]);
            Assert.Equal(2, Rows("SELECT * FROM REGISTER_RESOURCE_POOL").Count);
        }

        [Fact]
        public void AddRegistrationLimitsUndoesTheRaiseWhenThePoolsCannotBeWritten()
        {
            Schedule("S1", "2030-01-09", 5);

            JObject answer = JObject.Parse(Service().AddRegistrationLimits(PoolList("S1", "NONE")));

            Assert.Equal("加号失败！", (string)answer["ErrMsg"]);
            // With the pools refused, the limit is back at 5.
            Assert.Equal(5L, Rows("SELECT REGISTRATION_LIMITS FROM OUT_WATCH_SCHEDULE_NEW")[0][0]);
            Assert.Empty(Rows("SELECT * FROM REGISTER_RESOURCE_POOL"));
        }

        [Fact]
        public void GetHisCardTypeInfoListsTheValidCardTypesByLength()
        {
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH) VALUES (1, '就诊卡', 10), (2, '社保卡', 9), (3, '身份证', 18)");
            // Card type 4 is flagged invalid and must not be listed.
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH, FLAG_INVALID) VALUES (4, '旧卡', 8, 1)");

            JObject answer = JObject.Parse(Service().GetHisCardTypeInfo("{\"HospitalId\":\"H1\"}"));

            // Valid types come back ordered by card length: 9, 10, then 18.
            Assert.Equal(new[] { "社保卡", "就诊卡", "身份证" }, answer["CardTypeInfo"].Select(c => (string)c["CardTypeName"]));
            Assert.Equal("9", (string)answer["CardTypeInfo"][0]["CardLength"]);
        }

        [Fact]
        public void GetDocAllDayRegisterListsTheRegistrationsOfThePeriodWithTheirTimePoint()
        {
            Patient();
            Schedule("S1", "2030-01-09", 5);
            Pool("P1", "S1", "08:30", 30, 4);
            Register("2030-01-09 08:30:00", "P1", "1");
            Register("2030-01-09 10:05:00", "", "0");
            // The registration on 2030-01-12 lies outside the queried period and is not expected
            // in the answer.
            Register("2030-01-12 09:00:00", "", "0");

            JObject answer = JObject.Parse(Service().GetDocAllDayRegister("{\"HospitalId\":\"H1\",\"StateDate\":\"2030-01-09\",\"EndDate\":\"2030-01-10\"}"));

            Assert.Equal("1", (string)answer["IsSuccess"]);
            JArray list = (JArray)answer["Registration"];
            // A registration on a time point shows that pool's time (08:30); one without shows the
            // time part of its register time (10:05:00).
            Assert.Equal(new[] { "08:30", "10:05:00" }, list.Select(r => (string)r["WorkTime"]));
            Assert.Equal("张明", (string)list[0]["DocName"]);
            Assert.Equal("李雷", (string)list[0]["PatuienName"]);
            // PlatformCode 2 comes from pool P1, as the Pool helper sets it.
            Assert.Equal("2", (string)list[0]["PlatformCode"]);
            // Hospital H2 has no registrations.
            Assert.Equal("没有查询到挂号记录", (string)JObject.Parse(Service().GetDocAllDayRegister("{\"HospitalId\":\"H2\",\"StateDate\":\"2030-01-09\",\"EndDate\":\"2030-01-10\"}"))["ErrMsg"]);
        }

        [Fact]
        public void GetOutPatPreRegisterInfoFindsTodaysAppointmentsByCardOrIdCard()
        {
            Patient();
            Register(Today + " 09:00:00", "P1", "1");
            // Both registrations are today, but only the one with FLAG_APPOINTMENT 1 is expected
            // as an appointment.
            Register(Today + " 10:00:00", "", "0");

            JObject byCard = JObject.Parse(Service().GetOutPatPreRegisterInfo("{\"OutPatCard\":\"C0007\",\"PatIdCard\":\"\"}"));
            JObject byIdCard = JObject.Parse(Service().GetOutPatPreRegisterInfo("{\"OutPatCard\":\"\",\"PatIdCard\":\"440101199005061234\"}"));

            JToken pre = Assert.Single(byCard["PreRegisterInfo"]);
            Assert.Equal("P1", (string)pre["TimeDianId"]);
            Assert.Equal(Today + " 09:00:00", (string)pre["RegisterTime"]);
            Assert.Equal("内科", (string)pre["DeptName"]);
            // The search by id card finds the same single appointment as the search by card
            // number.
            Assert.Single(byIdCard["PreRegisterInfo"]);
            Assert.Equal("患者当天没有挂号记录", (string)JObject.Parse(Service().GetOutPatPreRegisterInfo("{\"OutPatCard\":\"C9999\"}"))["ErrMsg"]);
        }

        [Fact]
        public void GetDocRegisterTiemDianIsCanUseGivesTheFreeTimePointsInTheWindow()
        {
            Schedule("S1", "2030-01-09", 5);
            Pool("P1", "S1", "08:00", 40, 1);
            // P2 has status 30 rather than 40, the same status ExecRegister gives a time point it
            // has used.
            Pool("P2", "S1", "08:10", 30, 2);
            Pool("P3", "S1", "09:10", 40, 3);
            Pool("P4", "S1", "11:30", 40, 4);

            JObject answer = JObject.Parse(Service().GetDocRegisterTiemDianIsCanUse("{\"DocId\":\"D01\",\"WorkDate\":\"2030-01-09\",\"BeginTime\":\"08:00:00\",\"EndTime\":\"10:00:00\"}"));

            // In the 08:00 to 10:00 window P1 and P3 are free; P2 is excluded by its status and P4
            // at 11:30 by the window.
            Assert.Equal(new[] { "P1", "P3" }, answer["PointOfTimeInfo"].Select(p => (string)p["TimeDianId"]));
            Assert.Equal("S1", (string)answer["PointOfTimeInfo"][0]["WatchUniqueId"]);
            // Only the first call has run at this point, and it wrote one log row.
            Assert.Equal(1, Rows("SELECT * FROM BANK_SERVICE_LOG WHERE METHOD_NAME = 'GetDocRegisterTiemDianIsCanUse'").Count);
            // No schedule exists for 2030-01-10.
            Assert.Equal("该医生没有可用时间点", (string)JObject.Parse(Service().GetDocRegisterTiemDianIsCanUse("{\"DocId\":\"D01\",\"WorkDate\":\"2030-01-10\",\"BeginTime\":\"08:00:00\",\"EndTime\":\"10:00:00\"}"))["ErrMsg"]);
        }

        [Fact]
        public void GetOutPatAccuracyRegisterInfoGivesThePatientWithTheRegistrationsOfThePeriod()
        {
            Patient();
            Schedule("S1", "2030-01-09", 5);
            Pool("P1", "S1", "08:30", 30, 4);
            Register("2030-01-09 08:30:00", "P1", "1");
            // The February registration falls outside the January window and is not expected.
            Register("2030-02-01 08:30:00", "", "0");

            XElement answer = XElement.Parse(Service().GetOutPatAccuracyRegisterInfo("<root><outPatCode>C0007</outPatCode><cardType>1</cardType><hospitalId>H1</hospitalId>"
                + "<beginTime>2030-01-01 00:00:00</beginTime><endTime>2030-01-31 23:59:59</endTime></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            XElement pat = answer.Element("OutPat").Element("OutPatInfo");
            Assert.Equal("李雷", (string)pat.Element("OutPatName"));
            Assert.Equal("100", (string)pat.Element("Balance"));
            Assert.Equal("30", (string)pat.Element("VirtualBalance"));
            XElement register = Assert.Single(pat.Elements("RegisterInfo")).Element("Register");
            // OrderNoShow 4 is the serial number of pool P1, the registration's time point.
            Assert.Equal("4", (string)register.Element("OrderNoShow"));
            Assert.Equal("1", (string)register.Element("IsPay"));
            // A request without card type, hospital and times is refused.
            Assert.Contains("获取参数错误", Service().GetOutPatAccuracyRegisterInfo("<root><outPatCode>C0007</outPatCode></root>"));
        }

        [Fact]
        public void GetRegisterInfoByDocIdCountsTodaysLimitAndRegistrations()
        {
            Patient();
            Schedule("S1", Today, 5);
            // Two schedules today with limits 5 and 3 give 8 in total; with one registration
            // today, 8 - 1 = 7 remain.
            Schedule("S2", Today, 3);
            Register(Today + " 09:00:00", "", "0");

            JObject answer = JObject.Parse(Service().GetRegisterInfoByDocId("D01"));

            JToken doc = Assert.Single(answer["RegisterInfoByDocId"]);
            Assert.Equal(8, (int)doc["AllRegisterNum"]);
            Assert.Equal(1, (int)doc["HaveRegisterNum"]);
            Assert.Equal(7, (int)doc["LastRegisterNum"]);
            // An empty doctor id is refused.
            Assert.Equal("传入参数为空！", (string)JObject.Parse(Service().GetRegisterInfoByDocId(""))["ErrMsg"]);
        }

        private static string RegisterXml(string fee, string timeDianId)
        {
            // Registers patient 7 with doctor D01 on schedule S1 through operator OP1, paying fee
            // by bank card with serial B001.
            return "<root><UserSysId>OP1</UserSysId><OutPatId>7</OutPatId><DeptID>0101</DeptID><DoctID>D01</DoctID><RegisterClassId>3</RegisterClassId>"
                + "<PayMode>1</PayMode><RegisterFee>" + fee + "</RegisterFee><BankTranSerNo>B001</BankTranSerNo><WatchUniqueId>S1</WatchUniqueId>"
                + "<TimeDianId>" + timeDianId + "</TimeDianId><FlagAppointment>0</FlagAppointment></root>";
        }

        private static void RegisterDesk()
        {
            Patient();
            // Patient 7 gets card id 17 as its current card.
            Exec("UPDATE OUT_PAT SET OUT_CARD_ID = 17 WHERE OUT_PAT_ID = 7");
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('U2', '自助机')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('OP1', 'U2', '0101', 'H1')");
            // Pay type 6 is the bank card type the registration fee is expected under.
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (6, '银行卡', 3)");
            Schedule("S1", Today, 5);
            // P1 is free (status 40, serial 12); P2 already has status 30.
            Pool("P1", "S1", "09:30", 40, 12);
            Pool("P2", "S1", "09:40", 30, 13);
        }

        [Fact]
        public void ExecRegisterRegistersOnTheTimePointChargingTheFeeToTheBankCard()
        {
            RegisterDesk();

            XElement answer = XElement.Parse(Service().ExecRegister(RegisterXml("15", "P1")));

            Assert.Equal("1", (string)answer.Element("Status"));
            // The serial number and time come from pool P1.
            Assert.Equal("12", (string)answer.Element("RegisterSerialNumber"));
            Assert.Equal("09:30:00", (string)answer.Element("RegisterTime"));
            Assert.Equal("张明|内科|门诊二楼|专家号|C0007", (string)answer.Element("DocName") + "|" + (string)answer.Element("DeptName") + "|"
                + (string)answer.Element("DeptAddress") + "|" + (string)answer.Element("RegisterClassName") + "|" + (string)answer.Element("OutPatCode"));
            var register = Rows("SELECT * FROM REGISTER")[0];
            Assert.Equal((string)answer.Element("RegisterId"), register["REGISTER_ID"].ToString());
            // The registration keeps operator OP1, time point P1, schedule S1 and cycle 1.
            Assert.Equal("15|P1|S1|1|OP1", register["AMOUNT"] + "|" + register["TIME_PONIT"] + "|" + register["WATCH_SCHEDULE_UNIQUE_ID"] + "|" + register["CYCLE_ID"] + "|" + register["OPERATOR_ID"]);
            // The used time point changes status from 40 to 30.
            Assert.Equal(30L, Rows("SELECT POOL_STATUS FROM REGISTER_RESOURCE_POOL WHERE REGISTER_RESOURCE_POOL_ID = 'P1'")[0][0]);
            var pay = Rows("SELECT M.GET_AMOUNT, P.PAY_TYPE_ID, P.AMOUNT FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID WHERE M.INVOICE_ID = @p0", register["INVOICE_ID"])[0];
            Assert.Equal("15|6|15", pay[0] + "|" + pay[1] + "|" + pay[2]);
            // The bank settlement keeps the serial number B001 and the amount 15.
            Assert.Equal("B001|15", Rows("SELECT BANK_NO, TRAN_AMOUNT FROM BANK_SETTLE_RECORD WHERE OUT_PAT_ID = 7")[0].ItemArray.Aggregate("", (a, v) => a == "" ? v.ToString() : a + "|" + v));
        }

        [Fact]
        public void ExecRegisterRefusesAUsedTimePointAWrongFeeAndASecondRegistration()
        {
            RegisterDesk();

            XElement used = XElement.Parse(Service().ExecRegister(RegisterXml("15", "P2")));
            // The expected fee is 15, the class's second price, so paying 10 is refused.
            XElement wrongFee = XElement.Parse(Service().ExecRegister(RegisterXml("10", "P1")));

            Assert.Equal("当前时间点已使用，请重新选择", (string)used.Element("Msg"));
            Assert.Equal("支付金额10与挂号费15不符", (string)wrongFee.Element("Msg"));
            Assert.Empty(Rows("SELECT * FROM REGISTER"));
            Assert.Empty(Rows("SELECT * FROM OUT_CHARGE_MAIN"));
            // The refused calls leave no registration or charge and P1 still free.
            Assert.Equal(40L, Rows("SELECT POOL_STATUS FROM REGISTER_RESOURCE_POOL WHERE REGISTER_RESOURCE_POOL_ID = 'P1'")[0][0]);

            Assert.Equal("1", (string)XElement.Parse(Service().ExecRegister(RegisterXml("15", "P1"))).Element("Status"));
            // P1 is freed again so that the next refusal can only come from the
            // one-registration-per-doctor-per-day rule.
            Exec("UPDATE REGISTER_RESOURCE_POOL SET POOL_STATUS = 40");
            Assert.Equal("患者当天已挂过该医生的号", (string)XElement.Parse(Service().ExecRegister(RegisterXml("15", "P1"))).Element("Msg"));
        }

        [Fact]
        public void QueryRegisterClassInfoListsTheClassesForEachHospital()
        {
            string answer = Service().QueryRegisterClassInfo("<root><HospitalID>H1</HospitalID></root>");

            // One Register element for the one class.
            Assert.Equal("Register", XElement.Parse(answer).Elements().Single().Name.LocalName);
            // HospitalMark ZY is the hospital's input code.
            Assert.Contains("<Register><RegisterTypeID>3</RegisterTypeID><RegisterTypeName>专家号</RegisterTypeName><CostFirst>20</CostFirst><CostSecond>15</CostSecond>"
                + "<HospitalID>H1</HospitalID><HospitalMark>ZY</HospitalMark><OrderNumber>1</OrderNumber></Register>", answer);
        }

        [Fact]
        public void QueryWatchScheduleDocInfoListsTheDoctorsWithASchedule()
        {
            // Scheduled for 2099, well after any run date.
            Schedule("S1", "2099-01-09", 5);

            XElement answer = XElement.Parse(Service().QueryWatchScheduleDocInfo("<root><HospitalID>H1</HospitalID><DeptClassID>1</DeptClassID><DeptID></DeptID></root>"));

            XElement doc = Assert.Single(answer.Elements("DocInfo"));
            Assert.Equal("张明", (string)doc.Element("docName"));
            Assert.Equal("主任医师", (string)doc.Element("docTitle"));
            Assert.Equal("13800000000", (string)doc.Element("phone"));
            // Hospital H2 has no doctors.
            Assert.Contains("未查询到医生信息", Service().QueryWatchScheduleDocInfo("<root><HospitalID>H2</HospitalID><DeptClassID></DeptClassID><DeptID></DeptID></root>"));
        }

        [Fact]
        public void QueryAllDeptInfoFlagsFoundDepartmentsAsSuccess()
        {
            XElement answer = XElement.Parse(Service().QueryAllDeptInfo("<root><hospitalId>H1</hospitalId><deptClassIds>1</deptClassIds><inputCode></inputCode></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
        }

        [Fact]
        public void QueryAllDeptInfoListsTheRegistrationDepartments()
        {
            // Surgery is in class 1 but its input code does not match N; the class-5 department
            // has FLAG_REGISTER 0.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, INPUT_CODE, DEPT_CLASS_ID, FLAG_REGISTER, HOSPITAL_ID) VALUES ('0201', 'WK', '外科', 'WK', 1, 1, 'H1'), ('0901', 'YK', '药库', 'YK', 5, 0, 'H1')");

            XElement answer = XElement.Parse(Service().QueryAllDeptInfo("<root><hospitalId>H1</hospitalId><deptClassIds>1,2</deptClassIds><inputCode>N</inputCode></root>"));

            Assert.Equal(new[] { "内科" }, answer.Element("Dept").Elements("DeptInfo").Select(d => (string)d.Element("deptName")));
            // Class 5, whose only department has FLAG_REGISTER 0, yields no departments.
            Assert.Contains("未查询到科室信息", Service().QueryAllDeptInfo("<root><hospitalId>H1</hospitalId><deptClassIds>5</deptClassIds><inputCode></inputCode></root>"));
        }
    }
}
