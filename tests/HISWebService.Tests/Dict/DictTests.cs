/*
 * Tests the usage and frequency dictionary lookups, which take an XML data element with inputCode
 * and an optional topNum and answer with FlagSuc, ReturnValue and ErrMsg. Three usages and two
 * frequencies are seeded. The tests check prefix matching, ordering by ORDER_NO, the topNum cap,
 * matching on the name, and the two separate error prefixes.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HISWebService.Tests.Dict
{
    public class DictTests : TestDatabase
    {
        private readonly HISWebService.Dict.Dict service = new HISWebService.Dict.Dict();

        public DictTests()
        {
            // Usages 1 and 2 both start with JM, and their ORDER_NO values of 2 and 1 put usage 2
            // ahead of usage 1; usage 3 (KF) never matches JM.
            Exec("INSERT INTO USAGES (USAGE_ID, USAGE_NAME, INPUT_CODE, ORDER_NO, FLAG_INFUSION) VALUES (1, '静脉滴注', 'JMDZ', 2, 1), (2, '静脉注射', 'JMZS', 1, 0), (3, '口服', 'KF', 3, 0)");
            Exec("INSERT INTO FREQUENCIES (FREQUENCY_ID, FREQUENCY_NAME, INPUT_CODE, ORDER_NO, COUNT_EVERYTIME, EXEC_DAYS) VALUES (1, '每日三次', 'TID', 1, 3, 1), (2, '每日一次', 'QD', 2, 1, 1)");
        }

        [Fact]
        public void GetUsageGivesTheMatchingUsagesInOrderUpToTopNum()
        {
            // topNum 1 keeps only the first JM match in ORDER_NO order, which is usage 2.
            XElement answer = XElement.Parse(service.GetUsage("<data><inputCode>JM</inputCode><topNum>1</topNum></data>"));

            Assert.Equal("1", (string)answer.Element("FlagSuc"));
            XElement usage = Assert.Single(answer.Element("ReturnValue").Elements("Usage"));
            Assert.Equal("2", (string)usage.Element("UsageId"));
            Assert.Equal("静脉注射", (string)usage.Element("UsageName"));
            // Without topNum both JM usages come back, so leaving it out does not cap a two-row
            // result.
            Assert.Equal(2, XElement.Parse(service.GetUsage("<data><inputCode>JM</inputCode></data>")).Element("ReturnValue").Elements().Count());
        }

        [Fact]
        public void GetFrequenciesMatchesTheInputCodeOrTheName()
        {
            // The input is a fragment of a frequency name, not an input code, and it matches only
            // the QD row's name.
            XElement answer = XElement.Parse(service.GetFrequencies("<data><inputCode>每日一</inputCode></data>"));

            XElement frequency = Assert.Single(answer.Element("ReturnValue").Elements("Frequency"));
            Assert.Equal("QD", (string)frequency.Element("InputCode"));
            Assert.Equal("1", (string)frequency.Element("CountEveryTime"));
        }

        [Fact]
        public void AnInputWithoutInputCodeOrWithAWrongTopNumGivesTheErrorAnswer()
        {
            // A missing inputCode is rejected while the input is parsed. A non-numeric topNum
            // passes parsing and fails later, so the two errors carry different ErrMsg prefixes,
            // both with FlagSuc 0.
            XElement parse = XElement.Parse(service.GetUsage("<data><topNum>5</topNum></data>"));
            XElement inner = XElement.Parse(service.GetFrequencies("<data><inputCode>Q</inputCode><topNum>abc</topNum></data>"));

            Assert.Equal("0", (string)parse.Element("FlagSuc"));
            Assert.StartsWith("失败，入参解析错误", (string)parse.Element("ErrMsg"));
            Assert.Equal("0", (string)inner.Element("FlagSuc"));
            Assert.StartsWith("失败，接口内部错误", (string)inner.Element("ErrMsg"));
        }
    }
}
