/*
 * xUnit tests for the HIS user web service, calling each public method with XML or plain arguments
 * and checking the XML or JSON text it returns plus the rows it leaves in the database. The
 * constructor seeds a small hospital, department, role, system and user fixture through the
 * inherited Exec helper, and tests add or change rows before calling the service. Helpers Login,
 * Schedule, Password and Staff build request XML so each test only varies the fields it cares
 * about. Rows reads tables back to check writes such as transfers, schedules and password changes.
 */
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZYUtilTools;
using Service = HISWebService.User.User;

namespace HISWebService.Tests.User
{
    /// <summary>
    /// Exec and Rows come from TestDatabase; xUnit builds a new instance for every test, so the
    /// constructor's seed runs before each one.
    /// </summary>
    public class UserTests : TestDatabase
    {
        /// <summary>
        /// A single service object serves every call within one test.
        /// </summary>
        private readonly Service service = new Service();

        /// <summary>
        /// 院区 H1、H2（作废）；内科 D1、外科 D2；医生角色 2 可登门诊医生站 6 与住院医生站 7；张三（工号 1001，密码 123）在内科当医生（101）
        /// </summary>
        public UserTests()
        {
            // H2 is flagged invalid so hospital listings can show that invalid hospitals are
            // skipped.
            Exec("INSERT INTO HOSPITALS (HOSPITAL_ID, HOSPITAL_CODE, HOSPITAL_NAME, FLAG_INVALID) VALUES ('H1', 'A01', '一院', 0), ('H2', 'A02', '旧院', 1)");
            // D1 has department class 1 and D2 class 2; GetAllUserInfo and GetUserInfoByInputCode
            // filter on these ids and codes.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, DEPT_CLASS_ID, HOSPITAL_ID) VALUES ('D1', '0301', '内科', 1, 'H1'), ('D2', '0401', '外科', 2, 'H1')");
            Exec("INSERT INTO ROLE (ROLE_ID, ROLE_NAME) VALUES (2, '医生'), (3, '护士')");
            // System 6 has a URL that GetMainUrlForMzysz builds on; system 7 has an empty URL.
            Exec("INSERT INTO SYSTEMS (SYSTEM_ID, SYS_NAME, SYS_URL) VALUES (6, '门诊医生站', 'http://127.0.0.1/mzysz'), (7, '住院医生站', '')");
            // Role 2 reaches both systems, role 3 none, which is why a nurse-role login is
            // refused.
            Exec("INSERT INTO ROLE_SYSTEM (ROLE_ID, SYSTEM_ID) VALUES (2, 6), (2, 7)");
            Exec("INSERT INTO POST_TITLE (POST_TITLE_ID, POST_TITLE_NAME) VALUES (3, '主治医师')");
            // The password is stored as the MD5 string of "123", the form the login and
            // password-change checks compare against.
            Exec("INSERT INTO USERS (USER_ID, USER_CODE, UESR_NAME, PASSWORD, INPUT_CODE, POST_TITLE_ID, USER_LEVEL) VALUES ('U1', '1001', '张三', @p0, 'ZS', 3, 1)",
                StringHelper.GetMD5String("123"));
            // Row 101 is the one role assignment seeded, and most tests refer to it by that id.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, ROLE_ID, FLAG_PRESCRIBE) VALUES ('101', 'U1', 'D1', 'H1', 2, 1)");
        }

        /// <summary>
        /// Empty SystemId and RoleId put no limit on the powers returned, as the first login test
        /// shows by getting both systems.
        /// </summary>
        private static string Login(string code, string password, string systemId = "", string roleId = "")
        {
            return new XElement("root", new XElement("UserCode", code), new XElement("Password", password),
                new XElement("SystemId", systemId), new XElement("RoleId", roleId)).ToString();
        }

        [Fact]
        public void UserLoginGivesAPowerForEachSystemOfTheRole()
        {
            XElement answer = XElement.Parse(service.UserLogin(Login("1001", "123")));

            Assert.Equal("", (string)answer.Element("Message"));
            var powers = answer.Element("Powers").Elements("Power").ToList();
            // One Power is expected for each system of role 2, in system id order 6 then 7.
            Assert.Equal(new[] { "6", "7" }, powers.Select(p => (string)p.Element("SystemId")));
            Assert.Equal("101", (string)powers[0].Element("UserSysId"));
            Assert.Equal("内科", (string)powers[0].Element("DeptName"));
            Assert.Equal("一院", (string)powers[0].Element("HospitalName"));
            Assert.Equal("医生", (string)powers[0].Element("RoleName"));
            Assert.Equal("门诊医生站", (string)powers[0].Element("SystemName"));
        }

        [Fact]
        public void UserLoginNamesWhatIsWrong()
        {
            // Each case hits a different check: an unknown code, a wrong password, then valid
            // credentials with a filter that matches nothing.
            Assert.Equal("不存在的用户名", (string)XElement.Parse(service.UserLogin(Login("9999", "123"))).Element("Message"));
            Assert.Equal("密码错误", (string)XElement.Parse(service.UserLogin(Login("1001", "124"))).Element("Message"));
            // Role 3 exists, but user U1 holds no assignment with it.
            Assert.Equal("没有对应的权限", (string)XElement.Parse(service.UserLogin(Login("1001", "123", "", "3"))).Element("Message"));
            // System 8 is absent from the fixture.
            Assert.Equal("没有对应的权限", (string)XElement.Parse(service.UserLogin(Login("1001", "123", "8"))).Element("Message"));
            // Naming both system 7 and role 2 narrows the powers to exactly one.
            XElement one = XElement.Parse(service.UserLogin(Login("1001", "123", "7", "2")));
            Assert.Equal("7", (string)one.Element("Powers").Elements("Power").Single().Element("SystemId"));
        }

        [Fact]
        public void UserLoginRefusesAnInvalidUser()
        {
            // Flagging the user invalid makes login answer as if the code did not exist.
            Exec("UPDATE USERS SET FLAG_INVALID = 1");

            Assert.Equal("不存在的用户名", (string)XElement.Parse(service.UserLogin(Login("1001", "123"))).Element("Message"));
        }

        [Fact]
        public void GetUserInfoListsTheValidStaffOfTheHospitalAsJsonObjects()
        {
            // U2 has only an invalid assignment in the same hospital, so it must be left out of
            // the list.
            Exec("INSERT INTO USERS (USER_ID, USER_CODE, UESR_NAME) VALUES ('U2', '1002', '李四')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, ROLE_ID, FLAG_INVALID) VALUES ('102', 'U2', 'D1', 'H1', 2, 1)");

            // GetUserInfo returns comma-joined JSON objects with no enclosing brackets, so the
            // test wraps the text in brackets to parse it as an array.
            JArray users = JArray.Parse("[" + service.GetUserInfo("一院") + "]");

            JObject user = (JObject)users.Single();
            Assert.Equal("101", (string)user["USER_SYS_ID"]);
            Assert.Equal("张三", (string)user["UESR_NAME"]);
            Assert.Equal("主治医师", (string)user["POST_TITLE_NAME"]);
            // The hospital is matched by name, and a name with no match yields an empty string
            // instead of an empty list.
            Assert.Equal("", service.GetUserInfo("二院"));
        }

        [Fact]
        public void GetMainUrlForMzyszPointsAtTheOutpatientDoctorStation()
        {
            string url = service.GetMainUrlForMzysz("101");

            // The URL joins the system 6 URL with the page, a fixed workstation id of -1 and the
            // user assignment id.
            Assert.StartsWith("http://127.0.0.1/mzysz/Default.aspx?workstationId=-1&userSysId=101&tsCheck=", url);
            string tss = url.Substring(url.IndexOf("tsCheck=") + 8);
            // tsCheck holds a 14-character stamp followed by the MD5 of the assignment id plus
            // that stamp, so for id 101 the tail must equal MD5 of "101" followed by the first 14
            // characters.
            Assert.Equal(StringHelper.GetMD5String("101" + tss.Substring(0, 14)), tss.Substring(14));
            Exec("DELETE FROM SYSTEMS WHERE SYSTEM_ID = 6");
            // With system 6 removed there is no URL to build, and the answer starts with "0-".
            Assert.StartsWith("0-", service.GetMainUrlForMzysz("101"));
        }

        [Fact]
        public void GetAllUserInfoGivesTheValidUsersThatMatch()
        {
            // Input code "Z" matches the seeded "ZS", and class list "1,3" includes D1's class 1.
            XElement answer = XElement.Parse(service.GetAllUserInfo("<root><inputCode>Z</inputCode><deptClassIds>1,3</deptClassIds><hospitalId>H1</hospitalId></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            XElement user = answer.Element("Users").Elements("UserInfo").Single();
            Assert.Equal("张三", (string)user.Element("UserName"));
            Assert.Equal("内科", (string)user.Element("DeptName"));
            Assert.Equal("医生", (string)user.Element("RoleName"));
            // Row 101 is seeded without a stop time, so this pins the fixed value reported when
            // none was given.
            Assert.Equal("2099-12-31 00:00:00", (string)user.Element("UserSysStopTime"));
            // Class 2 is D2, where no one is assigned, so the error text comes back.
            Assert.Equal("无用户信息", (string)XElement.Parse(service.GetAllUserInfo("<root><inputCode></inputCode><deptClassIds>2</deptClassIds><hospitalId></hospitalId></root>")).Element("ErrMsg"));
        }

        [Fact]
        public void GetAllHospitalInfoGivesTheValidHospitals()
        {
            XElement answer = XElement.Parse(service.GetAllHospitalInfo());

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            // Only A01 is listed because H2 is invalid.
            Assert.Equal("A01", (string)answer.Element("Hospitals").Elements("HospitalInfo").Single().Element("HospitalCode"));
            Exec("UPDATE HOSPITALS SET FLAG_INVALID = 1");
            Assert.Equal("无医院信息", (string)XElement.Parse(service.GetAllHospitalInfo()).Element("ErrMsg"));
        }

        [Fact]
        public void GetAuthorityPopedomGivesTheRoleMenusOfTheSystem()
        {
            // Items 1 and 2 belong to system 6 with order numbers 2 and 1, item 3 to system 7, and
            // item 4 to system 6 but only role 3.
            Exec("INSERT INTO POPEDOM (POPEDOM_ITEM_ID, POPEDOM_NAME, SYSTEM_ID, PARENT_ID, POPEDOM_URL, FLAG_FASTMENU, ORDER_NO) VALUES"
                + " (1, '门诊病历', 6, 0, 'emr.aspx', 1, 2), (2, '处方', 6, 0, 'pres.aspx', 0, 1), (3, '医嘱', 7, 0, 'order.aspx', 0, 1), (4, '退费', 6, 0, 'x.aspx', 0, 3)");
            Exec("INSERT INTO ROLE_POPEDOM (ROLE_ID, POPEDOM_ITEM_ID) VALUES (2, 1), (2, 2), (2, 3), (3, 4)");

            XElement answer = XElement.Parse(service.GetAuthorityPopedom("101", "6"));

            Assert.Equal("1", (string)answer.Element("FlagSuc"));
            var menus = answer.Element("ReturnValue").Elements("Popedom").ToList();
            // Menus come sorted by ORDER_NO, so the prescription item (1) precedes the medical
            // record item (2); item 3 is another system's and item 4 another role's.
            Assert.Equal(new[] { "处方", "门诊病历" }, menus.Select(m => (string)m.Element("PopedomName")));
            // menus[1] is item 1, the only one seeded with FLAG_FASTMENU = 1.
            Assert.Equal("1", (string)menus[1].Element("IsFastMenu"));
            // No menu belongs to system 9, so FlagSuc is 0 with an error message.
            XElement none = XElement.Parse(service.GetAuthorityPopedom("101", "9"));
            Assert.Equal("0", (string)none.Element("FlagSuc"));
            Assert.Equal("未查询到有效的菜单权限！", (string)none.Element("ErrMsg"));
        }

        [Fact]
        public void GetUserInfoByUserSysIdGivesTheFullRecord()
        {
            XElement answer = XElement.Parse(service.GetUserInfoByUserSysId("101"));

            Assert.Equal("1", (string)answer.Element("FlagSuc"));
            XElement user = answer.Element("ReturnValue").Element("Users").Element("UserInfo");
            Assert.Equal("1001", (string)user.Element("UserCode"));
            // FLAG_PRESCRIBE stored as 1 is written out as the boolean text "True".
            Assert.Equal("True", (string)user.Element("FlagPrescribe"));
            Assert.Equal("0301", (string)user.Element("DeptCode"));
            Assert.Equal("无用户信息", (string)XElement.Parse(service.GetUserInfoByUserSysId("999")).Element("ErrMsg"));
        }

        [Fact]
        public void GetUserInfoByInputCodeFiltersByTheGivenConditions()
        {
            // A second, invalid assignment of U1 as role 3 in D2.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, ROLE_ID, FLAG_INVALID) VALUES ('102', 'U1', 'D2', 'H1', 3, 1)");

            // Lower-case "zs" still finds both assignments, including the invalid one, when no
            // other filter is given.
            XElement all = XElement.Parse(service.GetUserInfoByInputCode("<data><inputCode>zs</inputCode></data>"));
            // Comma lists are accepted for deptId, and flagSysInvalid 1 keeps just the invalid row
            // 102.
            XElement d2 = XElement.Parse(service.GetUserInfoByInputCode("<data><inputCode>ZS</inputCode><deptId>D2,D9</deptId><flagSysInvalid>1</flagSysInvalid></data>"));
            // topNum 1 limits the result to one row, and that row is 101.
            XElement top = XElement.Parse(service.GetUserInfoByInputCode("<data><deptCode>0301,0401</deptCode><topNum>1</topNum></data>"));

            Assert.Equal(2, all.Element("ReturnValue").Element("Users").Elements("UserInfo").Count());
            XElement user = d2.Element("ReturnValue").Element("Users").Elements("UserInfo").Single();
            Assert.Equal("102", (string)user.Element("userSysId"));
            Assert.Equal("外科", (string)user.Element("deptName"));
            Assert.Equal("护士", (string)user.Element("roleName"));
            Assert.Equal("101", (string)top.Element("ReturnValue").Element("Users").Elements("UserInfo").Single().Element("userSysId"));
            // No assignment has role 5.
            Assert.Equal("无用户信息", (string)XElement.Parse(service.GetUserInfoByInputCode("<data><roleIds>5</roleIds></data>")).Element("ErrMsg"));
        }

        [Fact]
        public void UserTransferMovesTheRolesToTheNewDepartment()
        {
            // U1 gains a valid role 3 in D1 and an invalid role 3 in D2; U2's row is in an
            // unrelated department.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, ROLE_ID, FLAG_INVALID) VALUES ('102', 'U1', 'D1', 'H1', 3, 0), ('103', 'U1', 'D2', 'H1', 3, 1), ('1', 'U2', 'D3', 'H1', 2, 0)");

            XElement answer = XElement.Parse(service.UserTransfer("<root><UserId>U1</UserId><OldDeptId>D1</OldDeptId><NewDeptId>D2</NewDeptId></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            var rows = Rows("SELECT USER_SYS_ID, DEPT_ID, ROLE_ID, FLAG_INVALID, FLAG_PRESCRIBE FROM USERS_SYS WHERE USER_ID = 'U1' ORDER BY DEPT_ID, ROLE_ID").Cast<System.Data.DataRow>()
                .Select(r => r["USER_SYS_ID"] + "," + r["DEPT_ID"] + "," + r["ROLE_ID"] + "," + r["FLAG_INVALID"] + "," + r["FLAG_PRESCRIBE"]).ToArray();
            // After moving from D1 to D2, both D1 rows are invalid, role 3's existing D2 row 103
            // is made valid again, and role 2, which had no D2 row, gets new row 104 carrying its
            // prescribe flag True.
            Assert.Equal(new[] { "101,D1,2,True,True", "102,D1,3,True,False", "104,D2,2,False,True", "103,D2,3,False,False" }, rows);
        }

        [Fact]
        public void UserTransferOfAnUnknownUserChangesNothing()
        {
            XElement answer = XElement.Parse(service.UserTransfer("<root><UserId>U9</UserId><OldDeptId>D1</OldDeptId><NewDeptId>D2</NewDeptId></root>"));

            // An unknown user returns an error and IsSuccess 0.
            Assert.Equal("未查询到人员信息", (string)answer.Element("ErrMsg"));
            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            // Only the seeded assignment remains, so no row was added.
            Assert.Equal(1, Rows("SELECT * FROM USERS_SYS").Count);
        }

        [Fact]
        public void GetUserInfoForThirdPartSystemGivesTheProfilesAsJson()
        {
            // Level 1 maps to a named level that the JSON reports in place of the number.
            Exec("INSERT INTO USER_LEVEL_DICT (USER_LEVEL, LEVEL_NAME) VALUES (1, '专家')");
            // ACCOUNTS_DEPT_ID and SECONDARY_DEPT_ID are set so that the department names can be
            // looked up; D2 resolves to its name.
            Exec("UPDATE USERS SET USER_SPECIALTY = '心血管', ACCOUNTS_DEPT_ID = 'D1', SECONDARY_DEPT_ID = 'D2'");

            JObject answer = JObject.Parse(service.GetUserInfoForThirdPartSystem());

            Assert.Equal("1", (string)answer["isSuccess"]);
            JToken user = answer["list"].Single();
            Assert.Equal("专家", (string)user["userLevel"]);
            Assert.Equal("心血管", (string)user["userSpecialty"]);
            Assert.Equal("外科", (string)user["secondaryDeptName"]);
            Exec("UPDATE USERS SET FLAG_INVALID = 1");
            // With the only user invalid, the answer is the failure message.
            Assert.Equal("获取用户信息失败！", (string)JObject.Parse(service.GetUserInfoForThirdPartSystem())["errMsg"]);
        }

        /// <summary>
        /// Builds a one-entry save request for a one-week range, with operate type 1, register
        /// class -1, room 3, limits 20 and 10, and cycles "1,2"; the caller picks the assignment,
        /// department and work date.
        /// </summary>
        private static string Schedule(string userSysId, string deptId, string workDate)
        {
            return "<root><Operater>101</Operater><UserSysIdsStr>101</UserSysIdsStr><BeginDate>2024-05-06</BeginDate><EndDate>2024-05-12</EndDate>"
                + "<WatchSchedules><WatchSchedule><OperateType>1</OperateType><UserSysId>" + userSysId + "</UserSysId><DeptId>" + deptId + "</DeptId>"
                + "<RegisterClassId>-1</RegisterClassId><RoomId>3</RoomId><RegistrationLimits>20</RegistrationLimits><AppointmentLimits>10</AppointmentLimits>"
                + "<CycleId>1,2</CycleId><WorkDate>" + workDate + "</WorkDate></WatchSchedule></WatchSchedules></root>";
        }

        [Fact]
        public void SaveWatchScheduleInfoWritesAScheduleForEachCycle()
        {
            // Post title 3, held by U1, maps to register class 12, which replaces the -1 in the
            // request.
            Exec("INSERT INTO POST_TITLE_VS_REGISTER_CLASS (POST_TITLE_ID, REGISTER_CLASS_ID) VALUES (3, 12)");
            // An earlier schedule inside the range must not survive the save, since only the two
            // new rows are expected afterwards.
            Exec("INSERT INTO OUT_WATCH_SCHEDULE_NEW (USER_SYS_ID, DEPT_ID, WORK_DATE) VALUES ('101', 'D1', '2024-05-08 00:00:00')");

            XElement answer = XElement.Parse(service.SaveWatchScheduleInfo(Schedule("101", "-1", "2024-05-07")));

            Assert.Equal("1", (string)answer.Element("isSuccess"));
            var rows = Rows("SELECT * FROM OUT_WATCH_SCHEDULE_NEW ORDER BY CYCLE_ID").Cast<System.Data.DataRow>().ToList();
            // Cycle list "1,2" yields one row per cycle.
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r["CYCLE_ID"].ToString()));
            // Department -1 resolves to the user's D1 and hospital H1; the limit of 20 is kept and
            // the day of week stored is 2.
            Assert.All(rows, r => Assert.Equal("D1|H1|12|20|2", r["DEPT_ID"] + "|" + r["HOSPITAL_ID"] + "|" + r["REGISTER_CLASS_ID"] + "|" + r["REGISTRATION_LIMITS"] + "|" + r["DAY_OF_WEEK"]));
        }

        [Fact]
        public void SaveWatchScheduleInfoRefusesWhatItCannotSave()
        {
            // The work date cannot be parsed, which is reported as a parameter error.
            XElement bad = XElement.Parse(service.SaveWatchScheduleInfo(Schedule("101", "D1", "五月七日")));
            // This work date lies outside the begin and end range, so it is refused too.
            XElement outside = XElement.Parse(service.SaveWatchScheduleInfo(Schedule("101", "D1", "2024-05-20")));

            Assert.Equal("0", (string)bad.Element("isSuccess"));
            Assert.StartsWith("参数处理有误", (string)bad.Element("errMsg"));
            Assert.Equal("0", (string)outside.Element("isSuccess"));
            // Neither refused request left a schedule row.
            Assert.Equal(0, Rows("SELECT * FROM OUT_WATCH_SCHEDULE_NEW").Count);
        }

        /// <summary>
        /// Builds a change request that identifies the user by code only, with user type 1 and
        /// empty id fields.
        /// </summary>
        private static string Password(string userCode, string oldPassword, string password)
        {
            return "<root><userid></userid><usercode>" + userCode + "</usercode><passwordold>" + oldPassword + "</passwordold><password>" + password
                + "</password><usertype>1</usertype><usersysid></usersysid></root>";
        }

        [Fact]
        public void UpdateNewPassWordChangesThePasswordWhenTheOldOneMatches()
        {
            XElement answer = XElement.Parse(service.UpdateNewPassWord(Password("1001", "123", "456")));

            Assert.Equal("1", (string)answer.Element("isSuccess"));
            // The new password is stored as its MD5 string, just like the seeded one.
            Assert.Equal(StringHelper.GetMD5String("456"), Rows("SELECT PASSWORD FROM USERS")[0]["PASSWORD"]);
            // Login succeeds with the new password, proving both methods use the same hash.
            Assert.Equal("", (string)XElement.Parse(service.UserLogin(Login("1001", "456"))).Element("Message"));
        }

        [Fact]
        public void UpdateNewPassWordRefusesAWrongOldPasswordOrUnknownUser()
        {
            XElement wrong = XElement.Parse(service.UpdateNewPassWord(Password("1001", "000", "456")));
            XElement unknown = XElement.Parse(service.UpdateNewPassWord(Password("9999", "123", "456")));

            Assert.Equal("密码错误：与原密码不同", (string)wrong.Element("errMsg"));
            Assert.Equal("未查到数据", (string)unknown.Element("errMsg"));
            // The stored hash is still that of "123" after both refusals.
            Assert.Equal(StringHelper.GetMD5String("123"), Rows("SELECT PASSWORD FROM USERS")[0]["PASSWORD"]);
            // Each refused change writes one ERROR_LOG row.
            Assert.Equal(2, Rows("SELECT * FROM ERROR_LOG").Count);
        }

        /// <summary>
        /// Builds a staff sync request with fixed password, class, post title, level and id card;
        /// code, name and the invalid flag vary.
        /// </summary>
        private static string Staff(string code, string name, string flag)
        {
            return "<root><userCode>" + code + "</userCode><userName>" + name + "</userName><userFlag>" + flag + "</userFlag><password>P</password>"
                + "<userClassId>1</userClassId><postTitleId>3</postTitleId><userLevel>2</userLevel><userIdCard>440101</userIdCard></root>";
        }

        [Fact]
        public void WriteInUserInfoAddsANewUserWithPinyinCodes()
        {
            XElement answer = XElement.Parse(service.WriteInUserInfo(Staff("2001", "李明", "0")));

            Assert.Equal("1", (string)answer.Element("isSuccess"));
            var row = Rows("SELECT * FROM USERS WHERE USER_CODE = '2001'")[0];
            Assert.Equal((string)answer.Element("userId"), row["USER_ID"]);
            // INPUT_CODE and FULL_CODE are the pinyin initials and full pinyin of the name,
            // USER_MEMO is a fixed source tag, and flag "0" stores a valid user.
            Assert.Equal("李明|LM|LIMING|HRP产品同步|2|False", row["UESR_NAME"] + "|" + row["INPUT_CODE"] + "|" + row["FULL_CODE"] + "|" + row["USER_MEMO"] + "|" + row["USER_LEVEL"] + "|" + row["FLAG_INVALID"]);
        }

        [Fact]
        public void WriteInUserInfoKeepsTheGivenIdCard()
        {
            service.WriteInUserInfo(Staff("2001", "李明", "0"));

            Assert.Equal("440101", Rows("SELECT USER_IDCARD FROM USERS WHERE USER_CODE = '2001'")[0][0]);
        }

        [Fact]
        public void WriteInUserInfoUpdatesOrInvalidatesAKnownUser()
        {
            XElement update = XElement.Parse(service.WriteInUserInfo(Staff("1001", "张珊", "0")));
            // A code already present updates user U1 in place and returns its id.
            Assert.Equal("U1", (string)update.Element("userId"));
            // The SQL turns the flag into text so the check holds however the column is read back.
            Assert.Equal("张珊,False", Rows("SELECT UESR_NAME || ',' || CASE FLAG_INVALID WHEN 1 THEN 'True' ELSE 'False' END AS V FROM USERS")[0]["V"]);

            // Flag "1" marks the existing user invalid rather than removing it.
            XElement invalid = XElement.Parse(service.WriteInUserInfo(Staff("1001", "张珊", "1")));
            Assert.Equal("1", (string)invalid.Element("isSuccess"));
            Assert.Equal(true, Rows("SELECT FLAG_INVALID FROM USERS")[0]["FLAG_INVALID"]);
            // Neither call added a user.
            Assert.Equal(1, Rows("SELECT * FROM USERS").Count);
        }

        [Fact]
        public void WriteInUserInfoRefusesInputWithoutItsNodes()
        {
            //errMsg 带整个异常（含堆栈），不一定是合式 XML
            string answer = service.WriteInUserInfo("<root><userCode>2001</userCode></root>");

            // Without its other nodes the request fails with isSuccess 0 and userId -1, and no
            // user row is written.
            Assert.Contains("<isSuccess>0</isSuccess>", answer);
            Assert.EndsWith("<userId>-1</userId></root>", answer);
            Assert.Equal(0, Rows("SELECT * FROM USERS WHERE USER_CODE = '2001'").Count);
        }
    }
}
