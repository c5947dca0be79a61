/*
 * Tests SelderaYYService's XML entry points against a database seeded for each test. Each test
 * wraps a Service body in a Req envelope with a transaction code, calls one service method, parses
 * the returned XML, and checks RespCode along with the elements it lists. The constructor seeds
 * the departments, users, titles and levels that every test shares. The Schedule helper adds watch
 * schedules only where a test needs them, with dates taken from the current day so the service's
 * date windows hold on any day the tests run.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using HISWebService.BankHos;

namespace HISWebService.Tests.BankHos
{
    public class SelderaYYServiceTests : TestDatabase
    {
        /// <summary>
        /// Computed once when the class loads, in the yyyy-MM-dd form that the answers use for Date
        /// and WorkDate.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");
        private static readonly string Tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");

        /// <summary>
        /// xUnit creates a new instance for each test, so this seeding runs before every test. Only
        /// K1 and K2 are valid class-1 departments of H1. K3 differs by class, K4 is flagged
        /// invalid and K5 belongs to H2, which lets the department tests show each filter. D3 has
        /// FLAG_REGISTER 0, so only D1 and D2 count as registering doctors.
        /// </summary>
        public SelderaYYServiceTests()
        {
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, PARENT_DEPT_ID, DEPT_CLASS_ID, FLAG_INVALID, HOSPITAL_ID) VALUES"
                + " ('K2', '02', '外科', 'K0', 1, 0, 'H1'), ('K1', '01', '内科', 'K0', 1, 0, 'H1'), ('K3', '03', '内科病房', 'K0', 2, 0, 'H1'),"
                + " ('K4', '04', '老内科', 'K0', 1, 1, 'H1'), ('K5', '05', '分院内科', 'K0', 1, 0, 'H2')");
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME, POST_TITLE_ID, USER_LEVEL) VALUES ('U1', '张明', 2, 1), ('U2', '王芳', 3, 2), ('U3', '李强', 3, 2)");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_REGISTER, FLAG_INVALID) VALUES"
                + " ('D1', 'U1', 'K1', 'H1', 1, 0), ('D2', 'U2', 'K1', 'H1', 1, 0), ('D3', 'U3', 'K1', 'H1', 0, 0)");
            Exec("INSERT INTO POST_TITLE VALUES (2, '主任医师'), (3, '主治医师')");
            Exec("INSERT INTO USER_LEVEL_DICT VALUES (1, '专家'), (2, '普通')");
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME) VALUES (3, '专家号')");
        }

        /// <summary>
        /// Adds one H1 schedule with register class 3. The work date gets a midnight time part, and
        /// the begin and end times pass through unchanged, including empty strings.
        /// </summary>
        private static void Schedule(string doc, string dept, string workDate, string begin, string end)
        {
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, HOSPITAL_ID, REGISTER_CLASS_ID, WORK_DATE, WATCH_SCHEDULE_BEGIN_TIME, WATCH_SCHEDULE_END_TIME)"
                + " VALUES (@p0, @p1, 'H1', 3, @p2, @p3, @p4)", doc, dept, workDate + " 00:00:00", begin, end);
        }

        /// <summary>
        /// The Service body is inserted as raw XML, so callers must pass well-formed fragments, or
        /// nothing at all, as the refusal tests do.
        /// </summary>
        private static string Req(string code, string service)
        {
            return "<Req><TransactionCode>" + code + "</TransactionCode><Service>" + service + "</Service></Req>";
        }

        /// <summary>
        /// Department query for H1 under code 1001. Empty name and code leave those two filters
        /// blank.
        /// </summary>
        private static string DeptReq(string type, string name = "", string code = "")
        {
            return Req("1001", "<HosID>H1</HosID><Type>" + type + "</Type><DeptName>" + name + "</DeptName><DeptCode>" + code + "</DeptCode>");
        }

        /// <summary>
        /// Doctor query for department K1 under code 1002, with empty doctor code and name, so only
        /// Type varies.
        /// </summary>
        private static string DoctorReq(string type)
        {
            return Req("1002", "<HosID>H1</HosID><Type>" + type + "</Type><DeptCode>K1</DeptCode><DoctorCode></DoctorCode><DoctorName></DoctorName>");
        }

        /// <summary>
        /// Schedule query for department K1 under code 2001. An empty hosId triggers the
        /// required-field check.
        /// </summary>
        private static string ScheduleReq(string hosId, string date, string doc)
        {
            return Req("2001", "<HosID>" + hosId + "</HosID><Date>" + date + "</Date><DeptCode>K1</DeptCode><DoctorCode>" + doc + "</DoctorCode>");
        }

        [Fact]
        public void GetTimeGivesTheDatabaseClockAndRefusesABadRequest()
        {
            XElement answer = XElement.Parse(new SelderaYYService().GetTime(Req("7001", "")));

            Assert.Equal("10000", (string)answer.Element("RespCode"));
            // The Time element must parse as a date within one minute of the local clock, so the
            // two clocks must agree.
            Assert.True(Math.Abs((DateTime.Parse((string)answer.Element("Time")) - DateTime.Now).TotalMinutes) < 1);
            // A bare Req with neither code nor Service is refused with -20000 and the
            // incorrect-parameters message.
            XElement bad = XElement.Parse(new SelderaYYService().GetTime("<Req/>"));
            Assert.Equal("-20000", (string)bad.Element("RespCode"));
            Assert.Equal("输入参数不正确", (string)bad.Element("RespMessage"));
        }

        [Fact]
        public void QueryHospitalAnswersForTheHospitalAskedFor()
        {
            XElement answer = XElement.Parse(new SelderaYYService().QueryHospital(Req("1003", "<HosID>H1</HosID>")));

            Assert.Equal("10000", (string)answer.Element("RespCode"));
            Assert.Equal("H1", (string)answer.Element("Hos").Element("HosID"));
            // The HosID in the answer echoes the request. An empty Service body has no HosID and
            // is refused.
            Assert.Equal("-20000", (string)XElement.Parse(new SelderaYYService().QueryHospital(Req("1003", ""))).Element("RespCode"));
        }

        [Fact]
        public void QueryDeptListsTheHospitalsValidClinicDepartmentsByCodeAndName()
        {
            // Type 0 lists K1 before K2 even though K2 was inserted first, so the order follows
            // DEPT_CODE 01 and 02. K3, K4 and K5 drop out. The name filter 内 then matches only K1,
            // and adding code K2 returns nothing, so the name and code filters both apply.
            XElement answer = XElement.Parse(new SelderaYYService().QueryDept(DeptReq("0")));

            Assert.Equal("10000", (string)answer.Element("RespCode"));
            Assert.Equal(new[] { "K1", "K2" }, answer.Elements("Dept").Select(d => (string)d.Element("Code")));
            Assert.Equal("K0", (string)answer.Element("Dept").Element("ParientID"));
            Assert.Equal(new[] { "K1" }, XElement.Parse(new SelderaYYService().QueryDept(DeptReq("0", "内"))).Elements("Dept").Select(d => (string)d.Element("Code")));
            Assert.Empty(XElement.Parse(new SelderaYYService().QueryDept(DeptReq("0", "内", "K2"))).Elements("Dept"));
        }

        [Fact]
        public void QueryDeptOfTheScheduleListsEachDepartmentPerWorkDateOfTheComingWeek()
        {
            // K1 has two schedules tomorrow but must appear once. K2 runs today. The K1 schedule
            // ten days out lies outside the week and is dropped. The expected order, K2 with Today
            // and then K1 with Tomorrow, follows the work date.
            Schedule("D1", "K1", Tomorrow, "08:00", "12:00");
            Schedule("D2", "K1", Tomorrow, "13:00", "17:00");
            Schedule("D1", "K2", Today, "08:00", "12:00");
            Schedule("D1", "K1", DateTime.Now.AddDays(10).ToString("yyyy-MM-dd"), "08:00", "12:00");

            XElement answer = XElement.Parse(new SelderaYYService().QueryDept(DeptReq("1")));

            Assert.Equal(new[] { "K2|" + Today, "K1|" + Tomorrow },
                answer.Elements("Dept").Select(d => (string)d.Element("Code") + "|" + (string)d.Element("WorkDate")));
            // Type 2 is not a supported query type and is answered with -14444.
            XElement refused = XElement.Parse(new SelderaYYService().QueryDept(DeptReq("2")));
            Assert.Equal("-14444", (string)refused.Element("RespCode"));
            Assert.Equal("不支持此类型查询", (string)refused.Element("RespMessage"));
        }

        [Fact]
        public void QueryDoctorListsTheDepartmentsRegisteringDoctors()
        {
            // D3 is left out because it does not register. The first Doctor is D1, whose level and
            // title come through U1 from USER_LEVEL_DICT 1 and POST_TITLE 2.
            XElement answer = XElement.Parse(new SelderaYYService().QueryDoctor(DoctorReq("0")));

            Assert.Equal("10000", (string)answer.Element("RespCode"));
            XElement doctor = answer.Element("Doctor");
            Assert.Equal(new[] { "D1", "D2" }, answer.Elements("Doctor").Select(d => (string)d.Element("DocCode")));
            Assert.Equal("张明", (string)doctor.Element("DocName"));
            Assert.Equal("1", (string)doctor.Element("LevelID"));
            Assert.Equal("专家", (string)doctor.Element("Level"));
            Assert.Equal("主任医师", (string)doctor.Element("Title"));
            Assert.Equal("2", (string)doctor.Element("TitleCode"));
        }

        [Fact]
        public void QueryDoctorOfTheScheduleListsEachDoctorOnWatchTodayOnce()
        {
            // D2 has two sessions today and must be listed once. D1 is on watch only tomorrow and
            // is excluded.
            Schedule("D2", "K1", Today, "08:00", "12:00");
            Schedule("D2", "K1", Today, "13:00", "17:00");
            Schedule("D1", "K1", Tomorrow, "08:00", "12:00");

            XElement answer = XElement.Parse(new SelderaYYService().QueryDoctor(DoctorReq("1")));

            XElement doctor = Assert.Single(answer.Elements("Doctor"));
            Assert.Equal("D2", (string)doctor.Element("DocCode"));
            Assert.Equal("普通", (string)doctor.Element("Level"));
            Assert.Equal("-14444", (string)XElement.Parse(new SelderaYYService().QueryDoctor(DoctorReq("3"))).Element("RespCode"));
        }

        [Fact]
        public void QueryAdmScheduleGivesTheSchedulesOfTheDateOrFromTodayOn()
        {
            // Tomorrow holds D1's morning and D2's afternoon sessions. Today's D1 schedule has
            // empty times, and yesterday's must not show up.
            Schedule("D1", "K1", Tomorrow, "08:00", "12:00");
            Schedule("D2", "K1", Tomorrow, "13:30", "17:00");
            Schedule("D1", "K1", Today, "", "");
            Schedule("D1", "K1", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), "08:00", "12:00");

            // With a Date given, only that day's two schedules come back, so PCount is 2. The last
            // Sch is D2's afternoon session. Its times are widened to HH:mm:ss, and its SID equals
            // the WATCH_SCHEDULE_ID the database assigned.
            XElement answer = XElement.Parse(new SelderaYYService().QueryAdmSchedule(ScheduleReq("H1", Tomorrow, "")));

            Assert.Equal("10000", (string)answer.Element("RespCode"));
            Assert.Equal("2", (string)answer.Element("Page").Element("PCount"));
            XElement sch = answer.Elements("Sch").Last();
            Assert.Equal(Tomorrow, (string)sch.Element("Date"));
            Assert.Equal("13:30:00", (string)sch.Element("STime"));
            Assert.Equal("17:00:00", (string)sch.Element("ETime"));
            Assert.Equal("内科", (string)sch.Element("DeptName"));
            Assert.Equal("王芳", (string)sch.Element("DocName"));
            Assert.Equal("专家号", (string)sch.Element("Clinic"));
            Assert.Equal("3", (string)sch.Element("ClinicCode"));
            Assert.Equal(Rows("SELECT WATCH_SCHEDULE_ID FROM OUT_WATCH_SCHEDULE_NEW WHERE USER_SYS_ID = 'D2'")[0][0].ToString(), (string)sch.Element("SID"));

            // With no Date and doctor D1, schedules run from today on. Yesterday's schedule is
            // excluded, and today's empty times are reported as the whole day, 00:00:00 to
            // 23:59:59.
            XElement fromToday = XElement.Parse(new SelderaYYService().QueryAdmSchedule(ScheduleReq("H1", "", "D1")));
            Assert.Equal(new[] { Today + "|00:00:00|23:59:59", Tomorrow + "|08:00:00|12:00:00" },
                fromToday.Elements("Sch").Select(s => (string)s.Element("Date") + "|" + (string)s.Element("STime") + "|" + (string)s.Element("ETime")));

            // An empty HosID is refused with a message that names the hospital ID.
            XElement refused = XElement.Parse(new SelderaYYService().QueryAdmSchedule(ScheduleReq("", "", "")));
            Assert.Equal("-20000", (string)refused.Element("RespCode"));
            Assert.Equal("输入参数不正确:医院ID不能为空", (string)refused.Element("RespMessage"));
        }

        [Fact]
        public void QueryDoctorGivesOnlyTheAskedDoctor()
        {
            // A non-empty DoctorCode narrows Type 0 to that single doctor.
            string request = Req("1002", "<HosID>H1</HosID><Type>0</Type><DeptCode>K1</DeptCode><DoctorCode>D2</DoctorCode><DoctorName></DoctorName>");

            XElement answer = XElement.Parse(new SelderaYYService().QueryDoctor(request));

            Assert.Equal("D2", (string)Assert.Single(answer.Elements("Doctor")).Element("DocCode"));
        }
    }
}
