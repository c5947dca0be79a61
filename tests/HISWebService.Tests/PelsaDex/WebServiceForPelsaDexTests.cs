/*
 * Checks the outpatient referral and order-pricing calls. Each call sends request XML and parses
 * the XML reply; for referrals the test also compares the REGISTER and REFERRAL_RECORD rows the
 * service wrote. The constructor seeds a valid operator U1, an invalidated operator U2 and
 * register 10 for outpatient 5. Referral builds the request from a register id and an operator id,
 * so the tests vary only those two.
 */
using System.Xml.Linq;
using Xunit;
using Service = HISWebService.WebServiceForPelsaDex.WebServiceForPelsaDex;

namespace HISWebService.Tests.PelsaDex
{
    public class WebServiceForPelsaDexTests : TestDatabase
    {
        public WebServiceForPelsaDexTests()
        {
            // U2 is marked invalid after the insert, which gives the tests the
            // invalidated-operator case. Register 10 is in dept K1 with class 3.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('U1', 'U1', 'D1', 'H1'), ('U2', 'U2', 'D1', 'H1')");
            Exec("UPDATE USERS_SYS SET FLAG_INVALID = 1 WHERE USER_SYS_ID = 'U2'");
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, DEPT_ID, REGISTER_CLASS_ID, REGISTER_TIME) VALUES (10, 5, 'K1', 3, '2024-03-01 08:00:00')");
        }

        private static XElement Referral(string registerId, string operatorId)
        {
            // The first argument is an empty string in every call here. The request moves patient
            // 5 to dept K2 and names doctor registration 4 and doctor DOC1.
            return XElement.Parse(new Service().DoReferralForMz("", "<data><OutPatId>5</OutPatId><DeptId>K2</DeptId><OperatorId>" + operatorId
                + "</OperatorId><RegisterId>" + registerId + "</RegisterId><DocRegisterId>4</DocRegisterId><DocSysId>DOC1</DocSysId>"
                + "<ReferralReason>转眼科</ReferralReason></data>"));
        }

        [Fact]
        public void DoReferralForMzRegistersThePatientInTheNewDeptAndRecordsTheReferral()
        {
            XElement answer = Referral("10", "U1");

            Assert.True((string)answer.Element("FlagSuc") == "1", (string)answer.Element("ErrMsg"));
            var register = Rows("SELECT * FROM REGISTER WHERE REGISTER_ID = @p0", (string)answer.Element("ReturnValue"))[0];
            // The new register keeps patient 5 and class 3 from register 10 and takes dept K2 from
            // the request, with source 6. It also takes operator U1's dept D1 and hospital H1.
            Assert.Equal(5L, register["OUT_PAT_ID"]);
            Assert.Equal("K2", register["DEPT_ID"]);
            Assert.Equal(3L, register["REGISTER_CLASS_ID"]);
            Assert.Equal(6L, register["REGISTER_SOURCE"]);
            Assert.Equal("D1", register["OPERATOR_DEPT_ID"]);
            Assert.Equal("H1", register["HOSPITAL_ID"]);
            var referral = Rows("SELECT * FROM REFERRAL_RECORD")[0];
            // The referral record links old register 10 to the new register returned in
            // ReturnValue.
            Assert.Equal(10L, referral["REGISTER_ID"]);
            Assert.Equal(register["REGISTER_ID"], referral["NEW_REGISTER_ID"]);
            Assert.Equal(4L, referral["DOC_REGISTER_ID"]);
            Assert.Equal("DOC1", referral["DOC_SYS_ID"]);
            Assert.Equal("转眼科", referral["REFERRAL_REASON"]);
        }

        [Fact]
        public void DoReferralForMzRefusesAMissingRegisterOrOperatorAndWritesNothing()
        {
            // Missing register 11, unknown operator U9, invalidated U2 and an empty request are
            // each refused. Afterwards only the seeded register exists and no referral has been
            // recorded.
            Assert.Contains("未获取到可进行转科的挂号记录信息", (string)Referral("11", "U1").Element("ErrMsg"));
            Assert.Contains("获取工作人员系统账号信息模型失败", (string)Referral("10", "U9").Element("ErrMsg"));
            XElement invalid = Referral("10", "U2");
            Assert.Equal("0", (string)invalid.Element("FlagSuc"));
            Assert.Contains("已经作废", (string)invalid.Element("ErrMsg"));
            Assert.Contains("XML无参数", new Service().DoReferralForMz("", ""));
            Assert.Equal(1, Rows("SELECT * FROM REGISTER").Count);
            Assert.Equal(0, Rows("SELECT * FROM REFERRAL_RECORD").Count);
        }

        [Fact]
        public void MakeOrderForPelsaDexPricesTheOrderItemsAsSelfPaid()
        {
            string item = "<orderItem><itemName>洗耳道</itemName><itemCount>1</itemCount><itemPrice>5.000</itemPrice><itemTotalPrice>{0}</itemTotalPrice></orderItem>";
            XElement answer = XElement.Parse(new Service().MakeOrderForPelsaDex("<Request ApiParm=\"1.0\" Service=\"MakeOrderForPelsaDex\"><OrderId>1</OrderId><orderItems>"
                + string.Format(item, "7.000") + string.Format(item, "2.5") + "</orderItems><amount>9.5</amount></Request>"));

            Assert.Equal("true", (string)answer.Element("Succ"));
            XElement price = answer.Element("DataList").Element("priceInfo");
            // Each item is priced 5.000 × 1, but the expected 9.50 matches the item totals 7.000 +
            // 2.5 and the amount 9.5. The whole fee is self-paid, so insFee is 0.00, all with two
            // decimal places.
            Assert.Equal("9.50", (string)price.Element("totalFee"));
            Assert.Equal("9.50", (string)price.Element("perFee"));
            Assert.Equal("0.00", (string)price.Element("insFee"));
            // An order with no items answers Succ false with the 订单无收费项目 message.
            XElement empty = XElement.Parse(new Service().MakeOrderForPelsaDex("<Request><orderItems></orderItems></Request>"));
            Assert.Equal("false", (string)empty.Element("Succ"));
            Assert.Contains("订单无收费项目", (string)empty.Element("ErrorMsg"));
        }
    }
}
