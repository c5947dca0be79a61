/*
 * Tests the order-limit dictionary through BigDataService. Limits are added from XML
 * (AddOrderLimitDict), read back with names joined from DRUG and DEPARTMENT (GetOrderLimit), and
 * invalidated by a comma-separated list of AUTO_IDs (ModifyOrderLimitInvalid). Each operation
 * answers XML carrying IsSuccess "1" or "0", and the tests also read ORDER_LIMIT_DICT directly.
 * Later tests rely on AUTO_ID numbering starting at 1 in insertion order.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HISWebService.Tests.Foundation
{
    public class BigDataServiceTests : TestDatabase
    {
        private readonly BigDataService.BigDataService service = new BigDataService.BigDataService();

        private static XElement Answer(string xml)
        {
            return XElement.Parse(xml);
        }

        [Fact]
        public void AddOrderLimitDictWritesTheLimitForItsType()
        {
            // orderProp 2 stores the id in ORDER_ID and sets DRUG_ID to -1. limitType 3 stores
            // limitItemId in ROLE_ID and leaves DEPT_ID as an empty string.
            XElement answer = Answer(service.AddOrderLimitDict("<root><orderProp>2</orderProp><drugIdOrOrderId>31</drugIdOrOrderId><limitType>3</limitType><limitItemId>7</limitItemId></root>"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            var row = Rows("SELECT * FROM ORDER_LIMIT_DICT WHERE ORDER_ID = 31")[0];
            Assert.Equal(-1m, row["DRUG_ID"]);
            Assert.Equal(7L, row["ROLE_ID"]);
            Assert.Equal("", row["DEPT_ID"]);
            Assert.Equal(false, row["FLAG_INVALID"]);
        }

        [Fact]
        public void AddOrderLimitDictRejectsXmlWithoutItsNodes()
        {
            // Without drugIdOrOrderId, limitType and limitItemId the call fails and writes
            // nothing.
            XElement answer = Answer(service.AddOrderLimitDict("<root><orderProp>1</orderProp></root>"));

            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            Assert.Equal(0, Rows("SELECT * FROM ORDER_LIMIT_DICT").Count);
        }

        [Fact]
        public void GetOrderLimitNamesTheDrugAndDepartmentAndIgnoresEmptyConditions()
        {
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME) VALUES (5, '头孢呋辛')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('D01', '内科')");
            service.AddOrderLimitDict("<root><orderProp>1</orderProp><drugIdOrOrderId>5</drugIdOrOrderId><limitType>2</limitType><limitItemId>D01</limitItemId></root>");
            // The second limit, on drug 6 in D02, must not appear in the D01 query below.
            service.AddOrderLimitDict("<root><orderProp>1</orderProp><drugIdOrOrderId>6</drugIdOrOrderId><limitType>2</limitType><limitItemId>D02</limitItemId></root>");

            // The empty drugIdOrOrderId is not used as a condition, so the query matches on type 2
            // and department D01 only.
            XElement answer = Answer(service.GetOrderLimit("<root><orderProp>1</orderProp><drugIdOrOrderId></drugIdOrOrderId><limitType>2</limitType><limitItemId>D01</limitItemId><IsInvaild>0</IsInvaild></root>"));

            XElement limit = Assert.Single(answer.Element("ReturnValue").Elements("OrderLimitDict"));
            Assert.Equal("头孢呋辛", (string)limit.Element("ItemName"));
            Assert.Equal("内科", (string)limit.Element("DeptName"));
        }

        [Fact]
        public void GetOrderLimitAnswersWellFormedForNamesWithAnAmpersand()
        {
            // The names contain & and <, which must be escaped for the answer to parse; the parsed
            // values equal the raw names.
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME) VALUES (5, '维生素B&C')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('D01', '内科<一>')");
            service.AddOrderLimitDict("<root><orderProp>1</orderProp><drugIdOrOrderId>5</drugIdOrOrderId><limitType>2</limitType><limitItemId>D01</limitItemId></root>");

            XElement limit = Answer(service.GetOrderLimit("<root><orderProp>1</orderProp><drugIdOrOrderId>5</drugIdOrOrderId><limitType>2</limitType><limitItemId>D01</limitItemId><IsInvaild>0</IsInvaild></root>"))
                .Element("ReturnValue").Element("OrderLimitDict");

            Assert.Equal("维生素B&C", (string)limit.Element("ItemName"));
            Assert.Equal("内科<一>", (string)limit.Element("DeptName"));
        }

        [Fact]
        public void ModifyOrderLimitInvalidHidesTheLimitsFromTheValidQuery()
        {
            service.AddOrderLimitDict("<root><orderProp>1</orderProp><drugIdOrOrderId>5</drugIdOrOrderId><limitType>1</limitType><limitItemId>U1</limitItemId></root>");
            service.AddOrderLimitDict("<root><orderProp>1</orderProp><drugIdOrOrderId>6</drugIdOrOrderId><limitType>1</limitType><limitItemId>U1</limitItemId></root>");

            // These are the AUTO_IDs of the two limits added above.
            XElement answer = Answer(service.ModifyOrderLimitInvalid("1,2"));

            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            string query = "<root><orderProp>1</orderProp><drugIdOrOrderId></drugIdOrOrderId><limitType>1</limitType><limitItemId>U1</limitItemId><IsInvaild>{0}</IsInvaild></root>";
            // IsInvaild 0 asks for valid limits and 1 for invalid ones, so both limits move from
            // the first list to the second.
            Assert.Empty(Answer(service.GetOrderLimit(string.Format(query, 0))).Element("ReturnValue").Elements());
            Assert.Equal(2, Answer(service.GetOrderLimit(string.Format(query, 1))).Element("ReturnValue").Elements().Count());
        }

        [Fact]
        public void ModifyOrderLimitInvalidOfAnUnknownIdFailsAndChangesNothing()
        {
            service.AddOrderLimitDict("<root><orderProp>1</orderProp><drugIdOrOrderId>5</drugIdOrOrderId><limitType>1</limitType><limitItemId>U1</limitItemId></root>");

            // Id 99 does not exist, so the whole call fails and limit 1 is not invalidated either.
            XElement answer = Answer(service.ModifyOrderLimitInvalid("1,99"));

            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            Assert.Equal(false, Rows("SELECT FLAG_INVALID FROM ORDER_LIMIT_DICT WHERE AUTO_ID = 1")[0][0]);
        }
    }
}
