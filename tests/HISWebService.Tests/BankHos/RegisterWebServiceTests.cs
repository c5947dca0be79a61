/*
 * Tests RegisterWebService's appointment registration and its cancellation by posting request XML
 * strings and checking both the parsed answer and the rows left in the seeded database. A
 * successful registration is expected to answer flagSuc 10001 and write REGISTER plus an invoice
 * (OUT_CHARGE_MAIN, OUT_CHARGE_CURE, OUT_CHARGE_PAY); refusals leave those tables untouched. Some
 * behaviour depends on an XML config file, which SetConfig edits and Dispose restores after each
 * test. Cancellation tests first register and then cancel with the returned invoice and register
 * ids.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using HISWebService.BankHos;

namespace HISWebService.Tests.BankHos
{
    public class RegisterWebServiceTests : TestDatabase, IDisposable
    {
        /// <summary>
        /// The service is expected to read this file. The text is captured when each test instance
        /// is constructed and written back in Dispose, so a setting changed by one test does not
        /// reach the next.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigMZSK.xml");
        private readonly string savedConfig = File.ReadAllText(ConfigPath);

        /// <summary>
        /// Cashier C1 works in K9 of H1, and doctor D1 has a phone number for the message test. K2
        /// has a sex limit and K3 an age limit. Class 3 charges 20 first and 15 second. Class 4 has
        /// charge id -1. Class 5 is flagged as not a register. Class 6 is free but has a charge.
        /// Patient 7 is male, born 1990, with card C0000007.
        /// </summary>
        public RegisterWebServiceTests()
        {
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME, USER_TEL_PHONE) VALUES ('U0', '收款员', ''), ('U1', '张明', '13800000001')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('C1', 'U0', 'K9', 'H1'), ('D1', 'U1', 'K1', 'H1')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_CODE, DEPT_NAME, DEPT_CLASS_ID, HOSPITAL_ID) VALUES ('K1', 'NK', '内科', 1, 'H1'), ('K2', 'FK', '妇科', 1, 'H1'), ('K3', 'EK', '儿科', 1, 'H1')");
            Exec("INSERT INTO OUT_DEPT_SPECIAL (DEPT_ID, SEX_LIMIT) VALUES ('K2', 2)");
            Exec("INSERT INTO OUT_DEPT_SPECIAL (DEPT_ID, AGE_LIMIT) VALUES ('K3', 14)");
            Exec("INSERT INTO REGISTER_CLASS (REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, CHARGE_ID, FLAG_ADD_REGISTER) VALUES"
                + " (3, '专家号', 20, 15, 101, 1), (4, '义诊', 0, 0, -1, 1), (5, '病历本', 2, 2, 102, 0), (6, '免费号', 0, 0, 103, 1)");
            Exec("INSERT INTO PAY_TYPE (PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID) VALUES (1, '现金', 1), (6, '微信', 6)");
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH) VALUES (1, '就诊卡', 8)");
            Exec("INSERT INTO SEX VALUES (1, '男'), (2, '女')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, OUT_PAT_CODE, OUT_CARD_ID, PAT_NAME, SEX, BIRTHDATE, CHARGE_CLASS_ID) VALUES (7, 'C0000007', 17, '李雷', 1, '1990-05-06 00:00:00', 1)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID) VALUES (17, 'C0000007', 1, 7)");
        }

        public void Dispose()
        {
            File.WriteAllText(ConfigPath, savedConfig);
        }

        /// <summary>
        /// A missing section is created first, and SetElementValue adds or replaces the key, so
        /// this works on a config without that section.
        /// </summary>
        private static void SetConfig(string section, string key, string value)
        {
            XDocument doc = XDocument.Load(ConfigPath);
            XElement node = doc.Root.Element(section);
            if (node == null)
            {
                doc.Root.Add(node = new XElement(section));
            }
            node.SetElementValue(key, value);
            doc.Save(ConfigPath);
        }

        /// <summary>
        /// Defaults describe a valid cash registration of the seeded patient with doctor D1 in NK
        /// for class 3 at 15. outPatId is always -1, so the patient is found by card and name. The
        /// registration time is the current clock.
        /// </summary>
        private static XElement Register(string cardNo = "C0000007", string deptCode = "NK", int registerClassId = 3, string amount = "15",
            int payTypeId = 1, string tradeNo = "", string name = "李雷", string idCard = "", string casher = "C1")
        {
            return XElement.Parse(new RegisterWebService().ExecAppointmentRegister("<root><casherId>" + casher + "</casherId><outCardNo>" + cardNo
                + "</outCardNo><outPatName>" + name + "</outPatName><patIdCardNo>" + idCard + "</patIdCardNo><patPhone>13900000000</patPhone><outPatId>-1</outPatId>"
                + "<registerClassId>" + registerClassId + "</registerClassId><docId>D1</docId><deptCode>" + deptCode + "</deptCode><registerTime>"
                + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</registerTime><payTypeId>" + payTypeId + "</payTypeId><tradeNo>" + tradeNo
                + "</tradeNo><tradeAmount>" + amount + "</tradeAmount><traedTime></traedTime></root>"));
        }

        private static XElement Cancel(object invoiceId, object registerId, string user = "C1")
        {
            return XElement.Parse(new RegisterWebService().CancelAppointmentRegister("<root><invoiceId>" + invoiceId + "</invoiceId><registerId>" + registerId
                + "</registerId><userSysId>" + user + "</userSysId></root>"));
        }

        /// <summary>
        /// Single throws unless the query yields exactly one row, so each use also asserts that
        /// count.
        /// </summary>
        private static DataRow Row(string sql, params object[] args)
        {
            return Rows(sql, args).Cast<DataRow>().Single();
        }

        [Fact]
        public void ExecAppointmentRegisterChargesTheFeeAndWritesTheRegister()
        {
            XElement answer = Register();

            Assert.Equal("10001", (string)answer.Element("flagSuc"));
            Assert.Equal("C0000007", (string)answer.Element("outPatCode"));
            // The answer's registerId and invoiceId must match the written row, and operator dept
            // K9 and hospital H1 come from the cashier's USERS_SYS row.
            DataRow register = Row("SELECT * FROM REGISTER");
            Assert.Equal((string)answer.Element("registerId"), register["REGISTER_ID"].ToString());
            Assert.Equal((string)answer.Element("invoiceId"), register["INVOICE_ID"].ToString());
            Assert.Equal(new object[] { 7L, "K1", "D1", 3L, 2L, 0L, 15m, true, "C1", "K9", "H1" }, new[] { "OUT_PAT_ID", "DEPT_ID", "DOC_ID", "REGISTER_CLASS_ID",
                "REGISTER_SOURCE", "REGISTER_STATUS", "AMOUNT", "FLAG_CHARGE", "OPERATOR_ID", "OPERATOR_DEPT_ID", "HOSPITAL_ID" }.Select(c => register[c]));
            DataRow invoice = Row("SELECT M.GET_AMOUNT, M.RECEIVER_AMOUNT, D.CHARGE_ID, D.QUANTITY, D.AMOUNT, D.DOC_SYS_ID, P.PAY_TYPE_ID, P.AMOUNT AS PAID"
                + " FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_CURE D ON D.INVOICE_ID = M.INVOICE_ID JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID");
            // Cash yields one invoice line of charge 101, quantity 1, amount 15, charged to doctor
            // D1 and paid 15 with pay type 1. Cash writes no mobile payment row.
            Assert.Equal(new object[] { 15m, 15m, 101L, 1m, 15m, "D1", 1L, 15m }, invoice.ItemArray);
            Assert.Equal(0, Rows("SELECT * FROM MOBILE_PAYMENT_RECORD").Count);
        }

        [Fact]
        public void ExecAppointmentRegisterCreatesAnUnknownPatientRecordsTheTradeAndAnswersARepeatedTradeWithItsRegister()
        {
            SetConfig("RegisterSet", "ChargeIsZeroIsProduceInvoice", "1");
            SetConfig("SendDocPhoneMessage", "IsSendPhoneMessageToDoc", "1");
            SetConfig("SendDocPhoneMessage", "SendPhoneMessage", "患者**已挂您的号");

            // Card N0000001 is unknown, so a patient with a type 1 card is created. Pay type 6
            // with trade T100 records the trade and links it to the invoice.
            XElement answer = Register("N0000001", payTypeId: 6, tradeNo: "T100", name: "王芳", idCard: "440101199203041228");

            Assert.Equal("10001", (string)answer.Element("flagSuc"));
            Assert.Equal("N0000001", (string)answer.Element("outPatCode"));
            DataRow pat = Row("SELECT P.* FROM OUT_PAT P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID WHERE C.OUT_CARD_NO = 'N0000001' AND C.CARD_TYPE = 1");
            Assert.Equal("王芳", pat["PAT_NAME"]);
            Assert.Equal(pat["OUT_PAT_ID"], Row("SELECT OUT_PAT_ID FROM REGISTER")[0]);
            DataRow trade = Row("SELECT * FROM MOBILE_PAYMENT_RECORD");
            Assert.Equal(new object[] { pat["OUT_PAT_ID"], 1L, 15m, "T100", "C1" }, new[] { "PAT_ID", "TRADE_STATUS", "TRADE_AMOUNT", "TRADE_NO_HIS", "OPERATOR_ID" }.Select(c => trade[c]));
            Assert.Equal((string)answer.Element("invoiceId"), Row("SELECT INVOICE_ID FROM NET_PAYMENT_VS_INVOICE WHERE INVOICE_TYPE = 1")[0].ToString());
            // The doctor's phone gets the configured text with ** replaced by the patient's name.
            Assert.Equal(new object[] { "13800000001", "患者王芳已挂您的号" }, Row("SELECT SEND_PHONENUM, MESSAGE_CONTENT FROM PHONE_MESSAGE").ItemArray);

            // Repeating trade T100 does not register again. It answers flagSuc 1 with the existing
            // registerId, and REGISTER still holds one row.
            XElement again = Register("N0000001", payTypeId: 6, tradeNo: "T100", name: "王芳", idCard: "440101199203041228");
            Assert.Equal("1", (string)again.Element("flagSuc"));
            Assert.Equal("存在该结算信息，请处理", (string)again.Element("errMsg"));
            Assert.Equal((string)answer.Element("registerId"), (string)again.Element("registerId"));
            Assert.Equal(1, Rows("SELECT * FROM REGISTER").Count);
        }

        [Fact]
        public void ExecAppointmentRegisterOfAFreeClassOrAChargeOnlyClass()
        {
            // Class 4, whose charge id is -1, registers with FLAG_CHARGE set and invoice id 0,
            // writing no invoice. Class 5 writes only an invoice of 2, answers registerId -1 and
            // adds no register row.
            XElement free = Register(registerClassId: 4, amount: "0");
            Assert.Equal("10001", (string)free.Element("flagSuc"));
            DataRow register = Row("SELECT * FROM REGISTER");
            Assert.Equal(true, register["FLAG_CHARGE"]);
            Assert.Equal(0L, register["INVOICE_ID"]);
            Assert.Equal(0, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);

            Exec("DELETE FROM REGISTER");
            XElement book = Register(registerClassId: 5, amount: "2");
            Assert.Equal("-1", (string)book.Element("registerId"));
            Assert.Equal(0, Rows("SELECT * FROM REGISTER").Count);
            Assert.Equal(2m, Row("SELECT GET_AMOUNT FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = @p0", (string)book.Element("invoiceId"))[0]);
        }

        [Fact]
        public void ExecAppointmentRegisterOfAFreeClassWritesAZeroInvoiceWhenChargeIsZeroIsProduceInvoice()
        {
            SetConfig("RegisterSet", "ChargeIsZeroIsProduceInvoice", "1");

            // With ChargeIsZeroIsProduceInvoice set, free class 6 still gets a zero invoice for
            // its charge 103, and the register points at it.
            XElement free = Register(registerClassId: 6, amount: "0");

            Assert.Equal("10001", (string)free.Element("flagSuc"));
            DataRow invoice = Row("SELECT M.INVOICE_ID, M.GET_AMOUNT, D.CHARGE_ID, D.AMOUNT FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_CURE D ON D.INVOICE_ID = M.INVOICE_ID");
            Assert.Equal(new object[] { 0m, 103L, 0m }, invoice.ItemArray.Skip(1));
            Assert.Equal(invoice[0], Row("SELECT INVOICE_ID FROM REGISTER WHERE REGISTER_CLASS_ID = 6")[0]);
        }

        [Fact]
        public void ExecAppointmentRegisterRefusesAWrongInput()
        {
            // Each bad field gets its own message. A request with only casherId answers flagSuc 0
            // and registerId -1, and nothing is registered.
            Assert.Equal("解析入参失败,casherId操作员编号有误", (string)Register(casher: "NOBODY").Element("errMsg"));
            Assert.Equal("解析入参失败,没有deptCode对应的科室信息", (string)Register(deptCode: "XX").Element("errMsg"));
            Assert.Equal("传入的payTypeId不正确", (string)Register(payTypeId: 9).Element("errMsg"));
            Assert.Equal("卡号与患者信息不符", (string)Register(name: "韩梅梅").Element("errMsg"));
            XElement malformed = XElement.Parse(new RegisterWebService().ExecAppointmentRegister("<root><casherId>C1</casherId></root>"));
            Assert.Equal("0", (string)malformed.Element("flagSuc"));
            Assert.Equal("-1", (string)malformed.Element("registerId"));
            Assert.Equal(0, Rows("SELECT * FROM REGISTER").Count);
        }

        [Fact]
        public void ExecAppointmentRegisterKeepsTheDepartmentLimitsTheDoctorsDayAndTheFee()
        {
            // The male patient hits K2's sex limit, and a 1990 birth date exceeds K3's age limit
            // of 14. A fee of 20 against 15 is refused, and none of these write an invoice.
            Assert.Equal("性别男不能挂妇科", (string)Register(deptCode: "FK").Element("errMsg"));
            Assert.Equal("超过14岁不能挂儿科", (string)Register(deptCode: "EK").Element("errMsg"));
            Assert.Equal("支付金额20与挂号费15不符", (string)Register(amount: "20").Element("errMsg"));
            Assert.Equal(0, Rows("SELECT * FROM OUT_CHARGE_MAIN").Count);

            Assert.Equal("10001", (string)Register().Element("flagSuc"));
            // A second registration with the same doctor on the same day is refused by the
            // pre-register procedure, leaving one register row.
            Assert.Equal("执行挂号前的存储过程失败，失败原因:患者当天已挂过该医生的号", (string)Register().Element("errMsg"));
            Assert.Equal(1, Rows("SELECT * FROM REGISTER").Count);
        }

        [Fact]
        public void CancelAppointmentRegisterInvalidatesTheRegisterRefundsItsInvoiceAndFreesItsTimePoint()
        {
            XElement registered = Register();
            string invoiceId = (string)registered.Element("invoiceId");
            string registerId = (string)registered.Element("registerId");
            // The pool row starts at status 30 and is tied to the register through TIME_PONIT, so
            // the cancel has a time point to release.
            Exec("INSERT INTO REGISTER_RESOURCE_POOL (REGISTER_RESOURCE_POOL_ID, WATCH_SCHEDULE_ID, POOL_STATUS) VALUES ('P1', 'S1', 30)");
            Exec("UPDATE REGISTER SET TIME_PONIT = 'P1'");

            XElement answer = Cancel(invoiceId, registerId);

            Assert.Equal("1", (string)answer.Element("flagSuc"));
            Assert.Equal("作废成功", (string)answer.Element("errMsg"));
            Assert.Equal(new object[] { true, "第三方发起退号" }, Row("SELECT FLAG_INVALID, INVALID_CAUSE FROM REGISTER").ItemArray);
            // Cancelling moves the pool to 40 and sets the original invoice's status to 1. It adds
            // a red invoice of type 40001 related to it, whose negative line points at the
            // original line and whose payment is -15.
            Assert.Equal(40L, Row("SELECT POOL_STATUS FROM REGISTER_RESOURCE_POOL")[0]);
            Assert.Equal(1L, Row("SELECT INVOICE_STATUS FROM OUT_CHARGE_MAIN WHERE INVOICE_ID = @p0", invoiceId)[0]);
            DataRow red = Row("SELECT M.INVOICE_TYPE, M.GET_AMOUNT, D.QUANTITY, D.AMOUNT, D.OLD_INVOICE_DETAIL_ID = O.INVOICE_DETAIL_ID, P.AMOUNT"
                + " FROM OUT_CHARGE_MAIN M JOIN OUT_CHARGE_CURE D ON D.INVOICE_ID = M.INVOICE_ID JOIN OUT_CHARGE_PAY P ON P.INVOICE_ID = M.INVOICE_ID"
                + " JOIN OUT_CHARGE_CURE O ON O.INVOICE_ID = M.RELATION_ID WHERE M.RELATION_ID = @p0", invoiceId);
            Assert.Equal(new object[] { 40001L, -15m, -1m, -15m, 1L, -15m }, red.ItemArray);

            // Cancelling again is not an error: flagSuc stays 1 and the message reports the
            // register as already void.
            XElement again = Cancel(invoiceId, registerId);
            Assert.Equal("1", (string)again.Element("flagSuc"));
            Assert.Equal("已作废", (string)again.Element("errMsg"));
        }

        [Fact]
        public void CancelAppointmentRegisterRefusesAWrongInputAnOldRegisterAndAnotherRegistersInvoice()
        {
            XElement first = Register();
            // Backdating makes the first register too old to cancel. Moving it to doctor D2 keeps
            // the second registration from hitting the same-doctor-same-day refusal.
            Exec("UPDATE REGISTER SET REGISTER_TIME = datetime('now', 'localtime', '-2 days')");
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('D2', 'U1', 'K1', 'H1')");
            Exec("UPDATE REGISTER SET DOC_ID = 'D2'");
            XElement second = Register();

            Assert.Equal("解析入参失败,userSysId操作员编号有误", (string)Cancel(first.Element("invoiceId").Value, first.Element("registerId").Value, "NOBODY").Element("errMsg"));
            Assert.Equal("解析入参失败,没有发票信息", (string)Cancel(999, first.Element("registerId").Value).Element("errMsg"));
            Assert.Equal("不可作废挂号信息！", (string)Cancel(first.Element("invoiceId").Value, first.Element("registerId").Value).Element("errMsg"));
            // Pairing the first invoice with the second register is refused. The message names the
            // first invoice's detail and the second register's invoice, so the given invoice's
            // lines are checked against the register's own invoice.
            XElement mismatch = Cancel(first.Element("invoiceId").Value, second.Element("registerId").Value);
            Assert.Equal("0", (string)mismatch.Element("flagSuc"));
            string detailId = Rows("SELECT INVOICE_DETAIL_ID FROM OUT_CHARGE_CURE WHERE INVOICE_ID = @p0", first.Element("invoiceId").Value)[0][0].ToString();
            Assert.Equal("费用明细" + detailId + "不在发票" + second.Element("invoiceId").Value + "中或退费数量超出", (string)mismatch.Element("errMsg"));
            // An empty request is answered under the element flagSuccess. The final counts show
            // that none of these refusals voided a register or changed an invoice.
            Assert.Equal("0", (string)XElement.Parse(new RegisterWebService().CancelAppointmentRegister("<root/>")).Element("flagSuccess"));
            Assert.Equal(0, Rows("SELECT * FROM REGISTER WHERE FLAG_INVALID = 1").Count);
            Assert.Equal(0, Rows("SELECT * FROM OUT_CHARGE_MAIN WHERE INVOICE_STATUS <> 0").Count);
        }

        [Fact]
        public void ExecAppointmentRegisterOfAClassWithoutChargesWhenChargeIsZeroIsProduceInvoice()
        {
            // With the zero-invoice setting on, class 4 with charge id -1 still registers.
            SetConfig("RegisterSet", "ChargeIsZeroIsProduceInvoice", "1");

            XElement free = Register(registerClassId: 4, amount: "0");

            Assert.Equal("10001", (string)free.Element("flagSuc"));
            Assert.Equal(1, Rows("SELECT * FROM REGISTER WHERE REGISTER_CLASS_ID = 4").Count);
        }
    }
}
