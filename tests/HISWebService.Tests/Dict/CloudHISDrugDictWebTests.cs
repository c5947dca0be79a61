/*
 * Tests the CloudHISDrugDictWeb service's drug dictionary queries. These are dictionary entries by
 * type and invalid flag, drug specs filtered by class, form, input code, share department and row
 * limit, and single drug and spec rows by id. Requests are XML strings. A successful reply carries
 * its table in an item element as Base64 of UTF-8 JSON, which Items unpacks after checking
 * IsSuccess; a failure sets IsSuccess to 0 and fills ErrMess. The constructor seeds one producer,
 * three drugs (one of them invalid) and five specs with differing share departments and invalid
 * flags.
 */
using System;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HISWebService.Tests.Dict
{
    public class CloudHISDrugDictWebTests : TestDatabase
    {
        private readonly HISWebService.Dict.CloudHISDrugDictWeb service = new HISWebService.Dict.CloudHISDrugDictWeb();

        public CloudHISDrugDictWebTests()
        {
            Exec("INSERT INTO PRODUC_AREA (PRODUC_AREA_ID, PRODUC_AREA_NAME) VALUES (1, '华北制药')");
            // Drug 3 is invalid, so its valid spec 15 is expected to be left out of spec queries.
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME, INPUT_CODE, DRUG_CLASS_ID, DRUG_FORM_ID, FLAG_INVALID) VALUES"
                + " (1, '阿莫西林胶囊', 'AMXL', 1, 2, 0), (2, '阿奇霉素片', 'AQMS', 1, 3, 0), (3, '阿司匹林片', 'ASPL', 2, 3, 1)");
            // A spec passes the share filter when its department is empty or the requested one.
            // For S1, class 1 and input code A, spec 12 (S2) and invalid spec 14 drop out, leaving
            // 11 and 13.
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC, PRODUC_AREA_ID, AMOUNT_PER_PACKAGE, SHARE_DEPT_ID, FLAG_INVALID) VALUES"
                + " (11, 1, '0.25g*24粒', 1, 24, '', 0), (12, 1, '0.5g*12粒', 1, 12, 'S2', 0), (13, 2, '0.25g*6片', NULL, 6, 'S1', 0), (14, 2, '0.5g*6片', NULL, 6, '', 1), (15, 3, '25mg*30片', NULL, 30, '', 0)");
        }

        /// <summary>
        /// 回答的 item 为 DataTable 的 JSON 的 Base64
        /// </summary>
        private static JArray Items(XElement answer)
        {
            Assert.Equal("1", (string)answer.Element("IsSuccess"));
            // The Base64 text is decoded to bytes, read as UTF-8 and parsed as a JSON array of row
            // objects.
            return JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)answer.Element("item"))));
        }

        private static string Spec(string classId, string formId, string inputCode, string top, string shareDept)
        {
            // Unused filters are sent as empty elements, and TopCount limits the number of rows.
            return "<root><DrugClassId>" + classId + "</DrugClassId><DrugFormId>" + formId + "</DrugFormId><InputCode>" + inputCode
                + "</InputCode><TopCount>" + top + "</TopCount><ShareDeptId>" + shareDept + "</ShareDeptId></root>";
        }

        [Fact]
        public void QueryDrugDictInfoGivesTheDictOfTheTypeByItsInvalidFlag()
        {
            Exec("INSERT INTO DRUG_DICT (DRUG_DICT_TYPE_ID, DRUG_DICT_ID, DRUG_DICT_NAME, FLAG_INVALID) VALUES (3, 1, '国家基本药物', 0), (3, 2, '省增补', 1), (5, 1, '甲类', 0)");

            // FlagInvalid 0 returns only valid entries of type 3, while 2 returns all of them; the
            // type 5 row is in neither.
            JArray valid = Items(XElement.Parse(service.QueryDrugDictInfo("<root><DrugDictTypeID>3</DrugDictTypeID><FlagInvalid>0</FlagInvalid></root>")));
            JArray all = Items(XElement.Parse(service.QueryDrugDictInfo("<root><DrugDictTypeID>3</DrugDictTypeID><FlagInvalid>2</FlagInvalid></root>")));

            Assert.Equal("国家基本药物", (string)Assert.Single(valid)["DRUG_DICT_NAME"]);
            Assert.Equal(2, all.Count);
        }

        /// <summary>
        /// Type 8 and flag 3 are rejected as bad input, while type 6 passes the check but has no
        /// rows, so the query fails.
        /// </summary>
        [Theory]
        [InlineData("8", "0", "入参不正确")]
        [InlineData("3", "3", "入参不正确")]
        [InlineData("6", "0", "查询字典失败")]
        public void QueryDrugDictInfoRefusesAWrongTypeOrFlagAndAnEmptyDict(string type, string flag, string error)
        {
            XElement answer = XElement.Parse(service.QueryDrugDictInfo("<root><DrugDictTypeID>" + type + "</DrugDictTypeID><FlagInvalid>" + flag + "</FlagInvalid></root>"));

            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            Assert.Equal(error, (string)answer.Element("ErrMess"));
        }

        [Fact]
        public void QueryDrugSpecInfoFiltersByClassFormInputCodeAndShareDept()
        {
            JArray specs = Items(XElement.Parse(service.QueryDrugSpecInfo(Spec("1", "", "A", "", "S1"))));

            // The test expects spec 11 before 13, each with its producer name joined in; spec 13
            // has no producer.
            Assert.Equal(new[] { 11L, 13L }, new[] { (long)specs[0]["DRUG_SPEC_ID"], (long)specs[1]["DRUG_SPEC_ID"] });
            Assert.Equal("华北制药", (string)specs[0]["PRODUC_AREA_NAME"]);
            Assert.Equal(2, specs.Count);
            Assert.Equal(11L, (long)Assert.Single(Items(XElement.Parse(service.QueryDrugSpecInfo(Spec("", "2", "", "", "S1")))))["DRUG_SPEC_ID"]);
        }

        [Fact]
        public void QueryDrugSpecInfoTakesTopCountAndSaysWhenNothingMatches()
        {
            // TopCount 1 with no other filter returns exactly one spec.
            Assert.Single(Items(XElement.Parse(service.QueryDrugSpecInfo(Spec("", "", "", "1", "")))));
            // Class 2 matches only drug 3, which is invalid, so no spec is found.
            XElement none = XElement.Parse(service.QueryDrugSpecInfo(Spec("2", "", "", "", "")));

            Assert.Equal("0", (string)none.Element("IsSuccess"));
            Assert.Equal("没有查询到药品规格", (string)none.Element("ErrMess"));
        }

        [Fact]
        public void GetDrugTableInfoGivesTheDrugRow()
        {
            JObject drug = (JObject)Assert.Single(Items(XElement.Parse(service.GetDrugTableInfo("<root><DrugId>2</DrugId></root>"))));

            Assert.Equal("阿奇霉素片", (string)drug["DRUG_NAME"]);
            Assert.False((bool)drug["FLAG_ANTIBIOTIC"]);
        }

        [Fact]
        public void GetDrugSpecTableInfoGivesTheSpecRow()
        {
            // The element is named DrugId but carries a spec id; 14 is an invalid spec and is
            // still returned.
            JObject spec = (JObject)Assert.Single(Items(XElement.Parse(service.GetDrugSpecTableInfo("<root><DrugId>14</DrugId></root>"))));

            Assert.Equal("0.5g*6片", (string)spec["DRUG_SPEC"]);
            Assert.True((bool)spec["FLAG_INVALID"]);
        }

        /// <summary>
        /// Zero is refused as not a positive integer and 99 as not found; the spec call's message
        /// has spaces around DrugId.
        /// </summary>
        [Theory]
        [InlineData("0", "入参DrugId必须为正整数")]
        [InlineData("99", "查询药品信息失败")]
        public void GetDrugTableInfoRefusesAWrongIdAndAnUnknownDrug(string id, string error)
        {
            XElement answer = XElement.Parse(service.GetDrugTableInfo("<root><DrugId>" + id + "</DrugId></root>"));

            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            Assert.Equal(error, (string)answer.Element("ErrMess"));
        }

        [Theory]
        [InlineData("x", "入参 DrugId 必须为正整数")]
        [InlineData("99", "查询药品规格失败")]
        public void GetDrugSpecTableInfoRefusesAWrongIdAndAnUnknownSpec(string id, string error)
        {
            XElement answer = XElement.Parse(service.GetDrugSpecTableInfo("<root><DrugId>" + id + "</DrugId></root>"));

            Assert.Equal("0", (string)answer.Element("IsSuccess"));
            Assert.Equal(error, (string)answer.Element("ErrMess"));
        }
    }
}
