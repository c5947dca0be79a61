/*
 * Tests the SelriNex service against a stub platform server. It covers account licensing, booking
 * appointments for the account holder or for another person, and pulling the platform's
 * appointments into local schedule slots. OnPlatform queries the stub directly with a licence to
 * see what the service booked. TimeDians seeds a department's schedule and its pool of time slots
 * so that GetAppointment has somewhere to put what it fetches. The tests rely on data the stub
 * holds for schedules PB001 to PB004 and hospitals H001 and H002.
 */
using System;
using System.Linq;
using Xunit;
using ZYHISBLLComm.ARS;
using Service = HISWebService.SelriNexService.SelriNexService;

namespace HISWebService.Tests.Clinical
{
    public class SelriNexServiceTests : TestDatabase
    {
        /// <summary>
        /// Static so the stub is started once per run, since xUnit builds a new instance of the
        /// class for each test.
        /// </summary>
        private static bool platformStarted;

        public SelriNexServiceTests()
        {
            if (!platformStarted)
            {
                Stubs.SelriNex.SelriNexServer.Start();
                platformStarted = true;
            }
        }

        private static AppointmentInfos OnPlatform(string yydm, string date)
        {
            WebServiceForSelriNex platform = new WebServiceForSelriNex(null);
            // Gets a licence for the test account first, then passes it to the owner appointment
            // query for one day in hospital yydm.
            return platform.GetAppointmentInfoOwer(platform.GetLicense("JG001", "1", "wangfang", "123456", "").license, "JG001", yydm, date, date, 0, "");
        }

        /// <summary>
        /// 科室 deptId 在 date 的排班及其号源（时间点、状态）
        /// </summary>
        private static void TimeDians(string deptId, string date, params string[] pool)
        {
            // WATCH_SCHEDULE_UNIQUE_ID is the department id joined to the midnight timestamp. Each
            // pool row's WATCH_SCHEDULE_ID is built the same way so that the two link up; for
            // example, D1 and 2030-01-07 give "D12030-01-07 00:00:00".
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (DEPT_ID, WORK_DATE, WATCH_SCHEDULE_UNIQUE_ID) VALUES (@p0, @p1, @p0 || @p1)", deptId, date + " 00:00:00");
            // pool holds pairs of time point and status, so "08:00","30" gives row D1-08:00 with
            // POOL_STATUS 30; a trailing unpaired value is skipped.
            for (int i = 0; i + 1 < pool.Length; i += 2)
            {
                Exec("INSERT INTO REGISTER_RESOURCE_POOL (REGISTER_RESOURCE_POOL_ID, WATCH_SCHEDULE_ID, TIME_DIAN, POOL_STATUS) VALUES (@p0, @p1 || @p2, @p3, @p4)",
                    deptId + "-" + pool[i], deptId, date + " 00:00:00", pool[i], Convert.ToInt32(pool[i + 1]));
            }
        }

        [Fact]
        public void AddSchedulingAsksThePlatformWithTheAccountsLicence()
        {
            new Service().AddScheduling("JG001", "1", "wangfang", "123456", "", "H001", "NK", "", "1", "");

            // A wrong password must throw with the platform's message.
            Exception refused = Assert.ThrowsAny<Exception>(() => new Service().AddScheduling("JG001", "1", "wangfang", "bad", "", "H001", "NK", "", "1", ""));
            Assert.Equal("账户或密码错误", refused.Message);
        }

        [Fact]
        public void AppointmentBooksAPlaceForTheAccountHolderWhileTheScheduleHasOne()
        {
            Assert.True(new Service().Appointment("JG001", "1", "wangfang", "123456", "", "PB003", ""));
            // Booking PB003 succeeds and PB002 is refused; the stub then shows the booking on
            // 2030-01-09 and none on 2030-01-08.
            Assert.False(new Service().Appointment("JG001", "1", "wangfang", "123456", "", "PB002", ""));

            Assert.Contains(OnPlatform("H001", "2030-01-09").infoList, a => a.appointerName == "王芳" && a.docId == "U2");
            Assert.Equal(0, OnPlatform("H001", "2030-01-08").count);
        }

        [Fact]
        public void AppointmentNotOwerBooksForTheGivenPerson()
        {
            Assert.True(new Service().AppointmentNotOwer("JG001", "1", "wangfang", "123456", "", "PB004", "张三", "1", "1990-01-01", "1", "K77", "1",
                "440101199001010011", "020-1", "13700000000", ""));

            WebServiceForSelriNex platform = new WebServiceForSelriNex(null);
            AppointmentInfos found = platform.GetAppointmentInfoNotOwer(platform.GetLicense("JG001", "1", "wangfang", "123456", "").license, "JG001", "H002",
                "张三", "440101199001010011", "", "", "", "");
            Assert.Equal("13700000000", found.infoList.Single().phone);
        }

        [Fact]
        public void GetAppointmentPutsThePlatformsAppointmentsOnFreeTimeDiansOnce()
        {
            new Service().Appointment("JG001", "1", "wangfang", "123456", "", "PB001", "");
            TimeDians("D1", "2030-01-07", "08:00", "30", "08:10", "40", "08:20", "40", "09:00", "40");

            Assert.True(new Service().GetAppointment("JG001", "1", "wangfang", "123456", "", "H001", "2030-01-07", "2030-01-07", 0, ""));
            // The import is run twice to check that the second run adds nothing: afterwards there
            // is still one APPOINTMENT_REGISTER row.
            Assert.True(new Service().GetAppointment("JG001", "1", "wangfang", "123456", "", "H001", "2030-01-07", "2030-01-07", 0, ""));

            var counted = Rows("SELECT * FROM APPOINTMENT_REGISTER")[0];
            // The booking lands on D1-08:10, the first slot seeded with 40 since 08:00 was 30.
            // That slot becomes 30, while 08:20 and 09:00 stay at 40.
            Assert.Equal("D1-08:10", counted["TIME_DIAN_ID"]);
            Assert.Equal("U1", counted["DOC_ID"]);
            Assert.Equal(1, Rows("SELECT * FROM APPOINTMENT_REGISTER").Count);
            Assert.Equal(30L, Rows("SELECT POOL_STATUS FROM REGISTER_RESOURCE_POOL WHERE REGISTER_RESOURCE_POOL_ID = 'D1-08:10'")[0][0]);
            Assert.Equal(2, Rows("SELECT * FROM REGISTER_RESOURCE_POOL WHERE POOL_STATUS = 40").Count);
            // The appointer's patient row is stored with the ID card number the stub returns.
            Assert.Equal("440101198501020021", Rows("SELECT ID_CARD_NO FROM APPOINTMENT_PAT_INFO WHERE PAT_NAME = '王芳'")[0][0]);
        }

        [Fact]
        public void GetAppointmentNotOwerCountsNothingWithoutAFreeTimeDian()
        {
            new Service().Appointment("JG001", "1", "wangfang", "123456", "", "PB003", "");
            TimeDians("D2", "2030-01-09", "14:00", "30");

            // With its only slot seeded at 30, the import returns false and writes neither a
            // register row nor a patient row.
            Assert.False(new Service().GetAppointmentNotOwer("JG001", "1", "wangfang", "123456", "", "H001", "2030-01-09", "2030-01-09", 0, ""));
            Assert.Equal(0, Rows("SELECT * FROM APPOINTMENT_REGISTER").Count);
            Assert.Equal(0, Rows("SELECT * FROM APPOINTMENT_PAT_INFO").Count);
        }
    }
}
