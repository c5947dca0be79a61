/*
 * Tests the department lookup GetDept against four seeded DEPARTMENT rows. Each test builds an XML
 * query of input code, comma-separated class ids and hospital id, then parses the XML answer. It
 * checks the success flag, the order of the returned ids, how start time and the register flag are
 * rendered, and the message when nothing matches.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HISWebService.Tests.Dict
{
    public class DeptSettingTests : TestDatabase
    {
        private readonly HISWebService.Dict.DeptSetting service = new HISWebService.Dict.DeptSetting();

        public DeptSettingTests()
        {
            // D01 and D02 share hospital H1 and class 1 and have input codes starting with N, with
            // ORDER_NO 2 and 1. D03 is the only XYF row and has class 3. D04 is in H2, starts at
            // 08:30 rather than midnight and has FLAG_REGISTER 1.
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, HOSPITAL_ID, INPUT_CODE, DEPT_CLASS_ID, ORDER_NO, FLAG_REGISTER, START_TIME, STOP_TIME) VALUES"
                + " ('D01', '001', '内科', 'H1', 'NK', 1, 2, 1, '2020-01-01 00:00:00', '2099-12-31 00:00:00'),"
                + " ('D02', '002', '内分泌科', 'H1', 'NFMK', 1, 1, 0, '2020-01-01 00:00:00', '2099-12-31 00:00:00'),"
                + " ('D03', '003', '西药房', 'H1', 'XYF', 3, 3, 0, '2020-01-01 00:00:00', '2099-12-31 00:00:00'),"
                + " ('D04', '004', '内科', 'H2', 'NK', 1, 4, 1, '2021-05-01 08:30:00', '2099-12-31 00:00:00')");
        }

        private static string Query(string inputCode, string classIds, string hospitalId)
        {
            // Arguments go in as raw text, and an empty argument yields an empty element; the H2
            // call uses this to leave input code and classes open.
            return "<root><inputCode>" + inputCode + "</inputCode><deptClassIds>" + classIds + "</deptClassIds><hospitalId>" + hospitalId + "</hospitalId></root>";
        }

        [Fact]
        public void GetDeptFiltersByInputCodeClassesAndHospital()
        {
            XElement answer = XElement.Parse(service.GetDept(Query("N", "1,2", "H1")));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            // Input N with classes 1,2 in H1 matches D01 (NK) and D02 (NFMK), while D03 (class 3)
            // and D04 (H2) fall out. D02 comes first because its ORDER_NO is 1, not because of id
            // order.
            Assert.Equal(new[] { "D02", "D01" }, answer.Element("Dept").Elements("DeptInfo").Select(d => (string)d.Element("DeptId")));
            XElement d04 = XElement.Parse(service.GetDept(Query("", "", "H2"))).Element("Dept").Element("DeptInfo");
            // The seconds-precision form keeps the 08:30 time of day, so truncation to a date
            // would fail this check.
            Assert.Equal("2021-05-01 08:30:00", (string)d04.Element("StartTime"));
            // FLAG_REGISTER 1 is rendered as the text True.
            Assert.Equal("True", (string)d04.Element("IsRegister"));
        }

        [Fact]
        public void GetDeptWithoutMatchingDepartmentsSaysSo()
        {
            // Class filter 1 alone rules out D03, the only row with code XYF, so the answer
            // carries IsSuccess 0 and the no-department message.
            XElement answer = XElement.Parse(service.GetDept(Query("XYF", "1", "")));

            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            Assert.Equal("无科室数据", (string)answer.Element("ErrMsg"));
        }
    }
}
