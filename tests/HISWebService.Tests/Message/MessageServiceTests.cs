/*
 * Tests for the message web service, each driving one service method with an XML or JSON string
 * and then reading back the rows it left in the test database through the inherited Exec and Rows
 * helpers. Small builders such as Data, NewMessage, WithCriticalValue, Message, Conditions and the
 * Modify helpers write the request text or seed MESSAGE_RECORD rows. The assertions then check the
 * XML answer, with its ReturnValue and ErrMsg, or the returned DataSet. The remote consultation
 * stub is started once, before the first test, because the MessageManager tests fetch their
 * consultation data through it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.Message.MessageService;

namespace HISWebService.Tests.Message
{
    public class MessageServiceTests : TestDatabase
    {
        /// <summary>
        /// Static so that it outlives the per-test instances xUnit creates, which keeps the stub
        /// server from being started once per test.
        /// </summary>
        private static bool platformStarted;

        public MessageServiceTests()
        {
            if (!platformStarted)
            {
                Stubs.RemoteConsultation.RemoteConsultationServer.Start();
                platformStarted = true;
            }
        }

        /// <summary>
        /// Builds a &lt;data&gt; element with one child per field, in the given order; XElement
        /// escapes the values, and duplicate keys become duplicate children.
        /// </summary>
        private static string Data(IEnumerable<KeyValuePair<string, string>> fields)
        {
            return new XElement("data", fields.Select(f => new XElement(f.Key, f.Value))).ToString();
        }

        /// <summary>
        /// Takes alternating names and values, so Data("A", "1", "B", "2") gives
        /// &lt;A&gt;1&lt;/A&gt;&lt;B&gt;2&lt;/B&gt;; pairs.Length / 2 rounds down, so an odd
        /// trailing name is dropped.
        /// </summary>
        private static string Data(params string[] pairs)
        {
            return Data(Enumerable.Range(0, pairs.Length / 2).Select(i => new KeyValuePair<string, string>(pairs[2 * i], pairs[2 * i + 1])));
        }

        /// <summary>
        /// A complete, valid message that the error tests change one field at a time; MessageAim is
        /// absent, and the first test expects the stored MESSAGE_AIM to be -1.
        /// </summary>
        private static Dictionary<string, string> NewMessage()
        {
            return new Dictionary<string, string>
            {
                { "MessageClassId", "6" }, { "MessageTitle", "危急值" }, { "MessageContent", "血钾 6.8 mmol/L" }, { "MessageStatus", "1" },
                { "MessageToType", "0" }, { "UserSysId", "U1" }, { "DeptId", "D1" }, { "SourceDept", "LAB" }, { "SourceUser", "L1" },
                { "IsAudit", "0" }, { "MessageKeyword", "K-1" }, { "MessageKeyid", "88" }, { "ExpiredTime", "2099-01-01" }, { "IsUrgency", "1" }
            };
        }

        /// <summary>
        /// Mutates and returns the same dictionary, adding the fields that make AddMessageRecord
        /// also write a CRITICAL_VALUE_RECORD row.
        /// </summary>
        private static Dictionary<string, string> WithCriticalValue(Dictionary<string, string> message)
        {
            message["IsAddCriticalValueRecord"] = "1";
            message["CriticalValue"] = "6.8";
            message["OutPatId"] = "70";
            message["PatInHosId"] = "30";
            message["ReportKeyNo"] = "R-9";
            message["ReportTime"] = "2026-03-01 08:00:00";
            message["SendDocId"] = "L1";
            return message;
        }

        private static XElement Answer(string xml)
        {
            return XElement.Parse(xml);
        }

        /// <summary>
        /// 一条提示信息：ID、类别、状态、接收类型、接收人、科室、关键字、关键ID、失效日期
        /// </summary>
        private static void Message(int id, int classId, string status, int toType, string user, string dept, string keyword = "", int keyId = 0,
            string expired = null, int aim = -1)
        {
            // CREATE_TIME is 2026-03-01 plus id minutes, so a higher id is always newer; the
            // expected order of every query below (for example { 2, 1 }) follows from this. A null
            // expired leaves EXPIRED_TIME null.
            Exec("INSERT INTO MESSAGE_RECORD (MESSAGE_ID, MESSAGE_CLASS_ID, MESSAGE_TITLE, MESSAGE_STATUS, MESSAGE_TO_TYPE, USER_SYS_ID, DEPT_ID,"
                + " SOURCE_DEPT, MESSAGE_KEYWORD, MESSAGE_KEYID, EXPIRED_TIME, MESSAGE_AIM, CREATE_TIME) VALUES (@p0, @p1, 'T', @p2, @p3, @p4, @p5, 'S1', @p6, @p7, @p8, @p9, @p10)",
                id, classId, status, toType, user, dept, keyword, keyId, expired, aim, new DateTime(2026, 3, 1).AddMinutes(id));
        }

        private static int[] Ids(DataSet ds)
        {
            // Reads only the first table, so the RECORD_COUNT table of a paged result is ignored
            // here.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["MESSAGE_ID"])).ToArray();
        }

        [Fact]
        public void AddMessageRecordWritesTheMessageAndItsCriticalValueRecord()
        {
            XElement answer = Answer(new Service().AddMessageRecord(Data(WithCriticalValue(NewMessage()))));

            Assert.Equal("1", (string)answer.Element("ReturnValue"));
            DataRow critical = Rows("SELECT * FROM CRITICAL_VALUE_RECORD")[0];
            Assert.Equal("6.8", critical["CRITICAL_VALUE"]);
            Assert.Equal(70L, critical["OUT_PAT_ID"]);
            Assert.Equal(0L, critical["IN_PAT_ID"]);
            Assert.Equal("R-9", critical["REPORT_KEY_NO"]);
            DataRow message = Rows("SELECT * FROM MESSAGE_RECORD")[0];
            // The message row must point at the critical value row written in the same call, so
            // both inserts share the generated id.
            Assert.Equal(critical["CRITICAL_VALUE_RECORD_ID"], message["CRITICAL_VALUE_RECORD_ID"]);
            Assert.Equal(6L, message["MESSAGE_CLASS_ID"]);
            Assert.Equal("U1", message["USER_SYS_ID"]);
            Assert.Equal(88m, Convert.ToDecimal(message["MESSAGE_KEYID"]));
            // The "1" sent as IsUrgency comes back as a boolean column.
            Assert.True((bool)message["IS_URGENCY"]);
            Assert.Equal(-1L, message["MESSAGE_AIM"]);
            Assert.Equal(new DateTime(2099, 1, 1), message["EXPIRED_TIME"]);
        }

        [Fact]
        public void AddMessageRecordRollsBackTheCriticalValueRecordWhenTheMessageIsIncomplete()
        {
            // Only SourceUser is missing, so the critical value part is valid; the empty tables
            // below show that its insert is undone when the message fails validation.
            Dictionary<string, string> message = WithCriticalValue(NewMessage());
            message.Remove("SourceUser");

            XElement answer = Answer(new Service().AddMessageRecord(Data(message)));

            Assert.Equal("0", (string)answer.Element("ReturnValue"));
            Assert.Equal("消息来源人不能为空或者NULL！", (string)answer.Element("ErrMsg"));
            Assert.Equal(0, Rows("SELECT * FROM CRITICAL_VALUE_RECORD").Count);
            Assert.Equal(0, Rows("SELECT * FROM MESSAGE_RECORD").Count);
        }

        [Fact]
        public void AddMessageRecordRefusesACriticalValueWithoutItsSender()
        {
            Dictionary<string, string> message = WithCriticalValue(NewMessage());
            // An empty string is refused just like a missing field.
            message["SendDocId"] = "";

            XElement answer = Answer(new Service().AddMessageRecord(Data(message)));

            Assert.Equal("危急值报告发送人不能为空或者NULL！", (string)answer.Element("ErrMsg"));
            Assert.Equal(0, Rows("SELECT * FROM CRITICAL_VALUE_RECORD").Count);
        }

        private static DataSet Conditions(string classIds, string toType, string extra = "", string isExpired = "0")
        {
            // MessageStatus is sent as a quoted SQL-style list ('1','2'), so handled messages in
            // status 3 drop out. IsFenye 0 (no paging) is appended unless the caller's extra XML
            // already sets it.
            return new Service().GetMessageRecordsByConditions("<data><MessageClassIdStr>" + classIds + "</MessageClassIdStr><MessageStatus>'1','2'</MessageStatus>"
                + "<MessageToType>" + toType + "</MessageToType><MessageAim>-1</MessageAim><UserSysId>U1</UserSysId><UserId></UserId><DeptId>D1</DeptId>"
                + "<IsExpired>" + isExpired + "</IsExpired>" + extra + (extra.Contains("IsFenye") ? "" : "<IsFenye>0</IsFenye>") + "</data>");
        }

        [Fact]
        public void GetMessageRecordsByConditionsFindsTheUsersAndTheDepartmentsOpenMessages()
        {
            // Each seeded row breaks a different filter: wrong department, status 3, another user,
            // another class, an expired department message, and a message for another department.
            Message(1, 6, "1", 0, "U1", "D9");
            Message(2, 6, "2", 1, "", "D1");
            Message(3, 6, "3", 0, "U1", "D1");
            Message(4, 6, "1", 0, "U2", "D1");
            Message(5, 7, "1", 0, "U1", "D1");
            Message(6, 6, "1", 10, "", "D1", expired: "2020-01-01 00:00:00");
            Message(7, 6, "1", 10, "", "D2");
            Exec("INSERT INTO MESSAGE_CLASS (MESSAGE_CLASS_ID, MESSAGE_CLASS_NAME, SYSTEM_ID) VALUES (6, '危急值', 'HSZ'), (7, '会诊', 'MZYSZ')");

            // With type -1 the query covers both the user's own messages and the department's: 1
            // (U1, though in D9) and 2 (department D1). It excludes 3 (status 3), 4 (U2), 5 (class
            // 7) and 6 and 7 (type 10). Newest first gives { 2, 1 }.
            Assert.Equal(new[] { 2, 1 }, Ids(Conditions("6", "-1")));
            // SystemId is matched through MESSAGE_CLASS, so of classes 6 and 7 only 6 (HSZ)
            // remains.
            Assert.Equal(new[] { 1 }, Ids(Conditions("6,7", "0", "<SystemId>HSZ</SystemId>")));
            // An empty class list does not filter on class, so message 5 of class 7 appears beside
            // 1.
            Assert.Equal(new[] { 5, 1 }, Ids(Conditions("", "0")));
            // IsExpired 1 selects the message whose EXPIRED_TIME is already past; 7 is a type-10
            // message too, but for D2.
            Assert.Equal(new[] { 6 }, Ids(Conditions("6", "10", "", "1")));
            Assert.Equal("危急值", Conditions("6", "-1").Tables[0].Rows[0]["MESSAGE_CLASS_NAME"]);
        }

        [Fact]
        public void GetMessageRecordsByConditionsPagesAndCountsAndAnswersNothingForABadRequest()
        {
            for (int id = 1; id <= 5; id++)
            {
                Message(id, 6, "1", 0, "U1", "D1");
            }

            // Five rows newest first are 5, 4, 3, 2, 1; page 2 of size 2 is therefore 3, 2.
            DataSet page = Conditions("6", "0", "<IsFenye>1</IsFenye><CurrentPage>2</CurrentPage><PageSize>2</PageSize>");

            Assert.Equal(new[] { 3, 2 }, Ids(page));
            // The total of all matches, not the page size, is returned in a separate RECORD_COUNT
            // table.
            Assert.Equal(5L, page.Tables["RECORD_COUNT"].Rows[0]["RECORD_COUNT"]);
            // A non-numeric MessageToType yields null instead of an empty DataSet.
            Assert.Null(Conditions("6", "personal"));
        }

        private static DataSet ByClass(string queryType, string keyword, string keyId, string dept = "")
        {
            // SourceDeptId is always sent empty; only DeptId varies.
            return new Service().GetMessageRecordsByMessageClassId(Data("MessageClassId", "6", "MessageStatus", "1", "MessageQueryType", queryType,
                "MessageKeyword", keyword, "MessageKeyid", keyId, "DeptId", dept, "SourceDeptId", ""));
        }

        [Fact]
        public void GetMessageRecordsByMessageClassIdFindsOpenMessagesByKeywordOrKeyId()
        {
            Message(1, 6, "1", 0, "U1", "D1", "K-1", 88);
            Message(2, 6, "1", 0, "U1", "D2", "K-1", 99);
            Message(3, 6, "3", 0, "U1", "D1", "K-1", 88);
            Message(4, 7, "1", 0, "U1", "D1", "K-1", 88);

            // Query type 1 matches on keyword alone: 1 and 2 match K-1; 3 is status 3 and 4 is
            // class 7.
            Assert.Equal(new[] { 2, 1 }, Ids(ByClass("1", "K-1", "0")));
            // Query type 2 matches on MessageKeyid only, so the empty keyword does not matter.
            Assert.Equal(new[] { 2 }, Ids(ByClass("2", "", "99")));
            // Query type 3 needs keyword, key id and department together, which leaves only
            // message 1.
            Assert.Equal(new[] { 1 }, Ids(ByClass("3", "K-1", "88", "D1")));
            // An empty MessageKeyid makes the request fail with null, even for a type that matches
            // on keyword.
            Assert.Null(ByClass("1", "K-1", ""));
        }

        private static XElement ModifyByKey(string classId, string oldStatus)
        {
            // Moves messages of the class and keyword K-1 from OldStatus to status 3, recording U7
            // as reader and the result text.
            return Answer(new Service().ModifyMessageRecordByKeyConditions(Data("MessageClassId", classId, "Reader", "U7", "MessageResult", "已复查",
                "OldStatus", oldStatus, "NewStatus", "3", "MessageQueryType", "1", "MessageKeyWord", "K-1", "MessageKeyId", "0")));
        }

        [Fact]
        public void ModifyMessageRecordByKeyConditionsHandlesTheMatchingMessages()
        {
            Message(1, 6, "1", 0, "U1", "D1", "K-1");
            Message(2, 6, "2", 0, "U1", "D1", "K-1");
            Message(3, 6, "1", 0, "U1", "D1", "K-2");

            Assert.Equal("1", (string)ModifyByKey("6", "1").Element("ReturnValue"));

            DataRow done = Rows("SELECT * FROM MESSAGE_RECORD WHERE MESSAGE_ID = 1")[0];
            Assert.Equal("3", done["MESSAGE_STATUS"]);
            Assert.Equal("已复查", done["MESSAGE_RESULT"]);
            Assert.Equal("U7", done["READER"]);
            // Message 2 has K-1 but status 2, and message 3 has status 1 but keyword K-2, so
            // neither changes.
            Assert.Equal(new[] { "2", "1" }, Rows("SELECT MESSAGE_STATUS FROM MESSAGE_RECORD WHERE MESSAGE_ID > 1 ORDER BY MESSAGE_ID").Cast<DataRow>().Select(r => (string)r[0]));

            // A non-numeric class id is reported as an XML loading error, not as a database error.
            XElement bad = ModifyByKey("six", "1");
            Assert.Equal("0", (string)bad.Element("ReturnValue"));
            Assert.Equal("加载XML文件错误！", (string)bad.Element("ErrMsg"));
        }

        private static XElement ModifyById(string handleWay, string toProcess, string toRead)
        {
            // The read step moves 1 to 2 for IdListToRead and the process step moves 2 to 3 for
            // IdListToProcess; both only touch rows still in the old status.
            return Answer(new Service().ModifyMessageRecordById(Data("UserSysId", "U1", "HandleWay", handleWay, "IdListToProcess", toProcess,
                "IdListToRead", toRead, "ProcessStausOld", "2", "ProcessStausNew", "3", "ReadStatusOld", "1", "ReadStatusNew", "2")));
        }

        [Fact]
        public void ModifyMessageRecordByIdReadsThenProcessesOrIgnoresTheListedMessages()
        {
            Message(1, 6, "1", 0, "U1", "D1");
            Message(2, 6, "1", 0, "U1", "D1");
            Message(3, 6, "2", 0, "U1", "D1");

            // Reading 1 and 2 first lets message 1 reach status 2, so the process step can then
            // move it to 3; message 2 is only read. Final statuses: 1 is 3, 2 is 2.
            Assert.Equal("1", (string)ModifyById("PROCESS_MESSAGE", "1", "1,2").Element("ReturnValue"));
            // Ignoring also moves status 2 to 3 but sets IS_EXPIRED, which tells it apart from
            // processing.
            Assert.Equal("1", (string)ModifyById("IGNORE_MESSAGE", "3", "").Element("ReturnValue"));

            DataRowCollection rows = Rows("SELECT * FROM MESSAGE_RECORD ORDER BY MESSAGE_ID");
            Assert.Equal(new[] { "3", "2", "3" }, rows.Cast<DataRow>().Select(r => (string)r["MESSAGE_STATUS"]));
            Assert.Equal("U1", rows[0]["READER"]);
            Assert.Equal(new[] { false, false, true }, rows.Cast<DataRow>().Select(r => (bool)r["IS_EXPIRED"]));
        }

        [Fact]
        public void ModifyMessageRecordByIdChangesNothingWhenAMessageIsNoLongerInItsOldStatus()
        {
            Message(1, 6, "1", 0, "U1", "D1");
            Message(2, 6, "3", 0, "U1", "D1");

            // Message 1 could be read, but message 2 is already in status 3, so the whole call
            // fails and message 1 stays in status 1 as well, as the last assertion shows.
            XElement answer = ModifyById("PROCESS_MESSAGE", "2", "1");
            Assert.Equal("更新消息状态失败！", (string)answer.Element("ErrMsg"));
            // Message 1 is still in status 1 rather than the old process status 2, so the delay
            // fails too.
            Assert.Equal("更新消息状态失败！", (string)ModifyById("DELAY_MESSAGE", "1", "").Element("ErrMsg"));
            // A non-numeric id list fails the call.
            Assert.Equal("0", (string)ModifyById("PROCESS_MESSAGE", "x", "").Element("ReturnValue"));
            Assert.Equal(new[] { "1", "3" }, Rows("SELECT MESSAGE_STATUS FROM MESSAGE_RECORD ORDER BY MESSAGE_ID").Cast<DataRow>().Select(r => (string)r[0]));
        }

        private static string Phone(string sendFlag)
        {
            // Element names, including SOURSE, must match exactly what the service reads.
            return "<ROOT><MESSAGE_CONTENT>您的检验报告已出</MESSAGE_CONTENT><SEND_PHONENUM>13800000000</SEND_PHONENUM><SEND_FLAG>" + sendFlag + "</SEND_FLAG>"
                + "<SEND_TIME>2026-03-01 10:00:00</SEND_TIME><SOURSE>LIS</SOURSE><EXPECT_TIME>2026-03-01 09:00:00</EXPECT_TIME><CREATE_TIME>2026-03-01 08:00:00</CREATE_TIME></ROOT>";
        }

        [Fact]
        public void AddPhoneMessageInfoQueuesTheTextMessage()
        {
            Assert.Equal("1", (string)Answer(new Service().AddPhoneMessageInfo(Phone("0"))).Element("ReturnValue"));

            DataRow sms = Rows("SELECT * FROM PHONE_MESSAGE")[0];
            Assert.Equal("13800000000", sms["SEND_PHONENUM"]);
            Assert.Equal(0L, sms["SEND_FLAG"]);
            Assert.Equal("LIS", sms["SOURSE"]);
            Assert.Equal(new DateTime(2026, 3, 1, 9, 0, 0), sms["EXPECT_TIME"]);

            // A non-numeric SEND_FLAG fails the insert; the count of 1 shows the failed call adds
            // no row.
            XElement bad = Answer(new Service().AddPhoneMessageInfo(Phone("unsent")));
            Assert.Equal("0", (string)bad.Element("ReturnValue"));
            Assert.StartsWith("HISWebSerivice写入手机消息失败！", (string)bad.Element("ErrMsg"));
            Assert.Equal(1, Rows("SELECT * FROM PHONE_MESSAGE").Count);
        }

        private static string Base64(string json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }

        [Fact]
        public void MessageManagerFetchesTheConsultationMessageAndRecordsTheApplication()
        {
            // The request is base64 UTF-8 JSON carrying only an id and a type. Every other value
            // asserted below comes from the consultation data the service fetches for id 501.
            Assert.True(new Service().MessageManager(Base64("{\"id\":501,\"type\":\"HisMessage\"}")));

            DataRow message = Rows("SELECT * FROM MESSAGE_RECORD")[0];
            Assert.Equal(90001L, message["MESSAGE_CLASS_ID"]);
            Assert.Equal("D01", message["DEPT_ID"]);
            Assert.Equal(10L, message["MESSAGE_TO_TYPE"]);
            Assert.Equal("远程会诊申请", message["MESSAGE_TITLE"]);
            Assert.Contains("王医生", (string)message["MESSAGE_CONTENT"]);
            DataRow treatment = Rows("SELECT * FROM TREATMENT_RECORD")[0];
            Assert.Equal("70012", treatment["OUT_PAT_CODE"]);
            Assert.Equal(9001L, treatment["MTC_APPLY_ID"]);
            Assert.Equal("H02", treatment["HOSPITAL_ID"]);
            Assert.Equal(new DateTime(2026, 3, 2, 9, 30, 0), treatment["APPLY_TIME"]);
        }

        [Fact]
        public void MessageManagerRefusesUnknownMessagesAndWritesNothing()
        {
            // An unknown id, an id whose data is incomplete, a type other than HisMessage, and a
            // body that is not base64 all return false.
            Assert.False(new Service().MessageManager(Base64("{\"id\":599,\"type\":\"HisMessage\"}")));
            Assert.False(new Service().MessageManager(Base64("{\"id\":503,\"type\":\"HisMessage\"}")));
            Assert.False(new Service().MessageManager(Base64("{\"id\":501,\"type\":\"Other\"}")));
            Assert.False(new Service().MessageManager("{\"id\":501}"));

            Assert.Equal(0, Rows("SELECT * FROM MESSAGE_RECORD").Count);
            Assert.Equal(0, Rows("SELECT * FROM TREATMENT_RECORD").Count);
            // Only two of the four refusals leave an ERROR_LOG row under HisMessage. The
            // comparison keeps the first line of each entry and the text after its first ": ".
            Assert.Equal(new[] { "消息显示内容不能为空或者NULL！", "消息接收科室ID不能为空或者NULL！" },
                Rows("SELECT ERROR_MESSAGE FROM ERROR_LOG WHERE METHOD_NAME = 'HisMessage' ORDER BY ERROR_LOG_ID").Cast<DataRow>()
                    .Select(r => ((string)r[0]).Split('\n')[0].Split(new[] { ": " }, 2, StringSplitOptions.None)[1].Trim()));
        }

        [Fact]
        public void MsgManagerRecordsTheEmrMessageForTheDepartment()
        {
            // MsgManager takes plain JSON rather than base64 and needs deptId; a HisMessage type
            // is refused.
            Assert.True(new Service().MsgManager("{\"type\":\"EMRMessage\",\"title\":\"病历质控\",\"content\":\"首程未完成\",\"deptId\":\"D1\"}"));
            Assert.False(new Service().MsgManager("{\"type\":\"EMRMessage\",\"title\":\"病历质控\",\"content\":\"首程未完成\"}"));
            Assert.False(new Service().MsgManager("{\"type\":\"HisMessage\",\"title\":\"病历质控\",\"content\":\"x\",\"deptId\":\"D1\"}"));

            DataRow message = Rows("SELECT * FROM MESSAGE_RECORD")[0];
            Assert.Equal(100001L, message["MESSAGE_CLASS_ID"]);
            Assert.Equal("D1", message["DEPT_ID"]);
            Assert.Equal("首程未完成", message["MESSAGE_CONTENT"]);
            // Only the first of the three calls wrote a message, and one failure is logged under
            // EMRMessage.
            Assert.Equal(1, Rows("SELECT * FROM MESSAGE_RECORD").Count);
            Assert.Equal(1, Rows("SELECT * FROM ERROR_LOG WHERE METHOD_NAME = 'EMRMessage'").Count);
        }
    }
}
