/*
 * Tests the card-reading service by rewriting sections of ConfigMZSK.xml, seeding tables through
 * TestDatabase, sending XML requests and parsing the XML answers. The config text is captured
 * before the constructor writes Length 8. Dispose writes that text back, or deletes the file if it
 * did not exist, so a setting changed by one test does not leak into the next. CardNo and Answer
 * hold the request building and answer reading that most tests share.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;
using ZYHISBLLComm;

namespace HISWebService.Tests.Card
{
    public class ReadCardTests : TestDatabase, IDisposable
    {
        /// <summary>
        /// Resolved against the test output directory, so every test edits and restores the same
        /// file.
        /// </summary>
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigMZSK.xml");
        /// <summary>
        /// A field initializer runs before the constructor body, so this holds the text from before
        /// Length is set; null records that the file was absent.
        /// </summary>
        private readonly string saved = File.Exists(ConfigPath) ? File.ReadAllText(ConfigPath) : null;
        private readonly ReadCard.ReadCard service = new ReadCard.ReadCard();

        public ReadCardTests()
        {
            // Length 8 is why CardNo("1234567890", 1) comes back as "12345678".
            SetConfig("ReadCardConfig", "Length", "8");
        }

        public void Dispose()
        {
            if (saved == null)
            {
                File.Delete(ConfigPath);
            }
            else
            {
                File.WriteAllText(ConfigPath, saved);
            }
        }

        /// <summary>
        /// Loads the file, or starts a document with a Config root, then reuses or creates the
        /// section and sets one child value. It saves at once, so the next service call reads the
        /// new value. An empty value still leaves an element, which is what the missing-settings
        /// test relies on.
        /// </summary>
        private static void SetConfig(string section, string key, string value)
        {
            XDocument doc = File.Exists(ConfigPath) ? XDocument.Load(ConfigPath) : new XDocument(new XElement("Config"));
            XElement node = doc.Root.Element(section) ?? new XElement(section);
            // A null parent means the section was just created and must be attached to the root;
            // an existing section is already in the tree.
            if (node.Parent == null)
            {
                doc.Root.Add(node);
            }
            node.SetElementValue(key, value);
            doc.Save(ConfigPath);
        }

        private static XElement Answer(string xml)
        {
            return XElement.Parse(xml);
        }

        /// <summary>
        /// Returns ReCardNo when IsSuccess is "1", otherwise "error:" plus ErrMsg, so success and
        /// failure compare as plain strings.
        /// </summary>
        private string CardNo(string cardNo, int cardType)
        {
            XElement root = Answer(service.GetCardNo("<root><CardNo>" + cardNo + "</CardNo><CardType>" + cardType + "</CardType></root>"));
            return (string)root.Element("IsSuccess") == "1" ? (string)root.Element("ReCardNo") : "error:" + (string)root.Element("ErrMsg");
        }

        [Fact]
        public void GetLengthVsCardTypeListsTheValidTypesByLengthOnlyWhenOnePersonManyCardsIsOpen()
        {
            // With the one-person-many-cards switch off, TypeVsLength is "-1". Once it is on and
            // OUT_CARD_TYPE is empty, the call answers the lookup error.
            Assert.Equal("-1", (string)Answer(service.GetLengthVsCardType()).Element("TypeVsLength"));
            SetConfig("ReadCardConfig", "IsOpenOnePersonManyCards", "1");
            Assert.Equal("获取卡类型与卡长度对应关系异常!", (string)Answer(service.GetLengthVsCardType()).Element("ErrMsg"));

            // Type 4 is flagged invalid and type 5 has length 0, and neither appears in the
            // expected list. Entries are type_length_name joined by "|", and length 8 comes before
            // length 10.
            Exec("INSERT INTO OUT_CARD_TYPE (CARD_TYPE_ID, CARD_TYPE_NAME, CARD_LENGTH, FLAG_INVALID) VALUES"
                + " (1, '就诊卡', 10, 0), (3, '白联卡', 8, 0), (4, '旧卡', 6, 1), (5, '虚拟卡', 0, 0)");
            XElement root = Answer(service.GetLengthVsCardType());
            Assert.Equal("1", (string)root.Element("IsSuccess"));
            Assert.Equal("3_8_白联卡|1_10_就诊卡", (string)root.Element("TypeVsLength"));
        }

        [Fact]
        public void GetCardNoCutsPlainCardsToTheConfiguredLengthAndDropsNonDigitsWhenConfigured()
        {
            // Type 1 is cut to the configured 8. Type 2 is returned unchanged even with a letter,
            // and so is type 0 at 11 digits.
            Assert.Equal("12345678", CardNo("1234567890", 1));
            Assert.Equal("12A45", CardNo("12A45", 2));
            Assert.Equal("99999999999", CardNo("99999999999", 0));
            // With DelSpecialCharFromCardNo on, the 'A' and the '=' are dropped, so "12A45="
            // becomes "1245".
            SetConfig("ReadCardConfig", "DelSpecialCharFromCardNo", "1");
            Assert.Equal("1245", CardNo("12A45=", 2));
        }

        [Fact]
        public void GetCardNoDecryptsPlatformCardsAndEncryptedReaderCards()
        {
            // Type 3 is decrypted back to the plain number until CybeNixCardIsEncryptCard is set
            // to "0"; after that the ciphertext is returned as given.
            string encrypted = new CardNoEncryptForMobile().Encrypt("20260001");
            Assert.Equal("20260001", CardNo(encrypted, 3));
            SetConfig("CybeNixPaymentPlatformSetting", "CybeNixCardIsEncryptCard", "0");
            Assert.Equal(encrypted, CardNo(encrypted, 3));

            // CommNeed 2 with ReadType2 3 makes a type-1 card decrypt as well. Setting CardType2
            // to CodeCard turns that off, and the text is then only cut to the first 8 characters.
            SetConfig("ReadCardConfig", "CommNeed", "2");
            SetConfig("ReadCardConfig", "ReadType2", "3");
            Assert.Equal("20260001", CardNo(encrypted, 1));
            SetConfig("ReadCardConfig", "CardType2", "CodeCard");
            Assert.Equal(encrypted.Substring(0, 8), CardNo(encrypted, 1));
        }

        [Fact]
        public void GetCardNoAnswersItsErrorsForBadInputAndMissingSettings()
        {
            // A request without CardType is rejected, and an empty Length gives the config error.
            Assert.Equal("输入参数不正确，请确认！", (string)Answer(service.GetCardNo("<root><CardNo>123</CardNo></root>")).Element("ErrMsg"));
            SetConfig("ReadCardConfig", "Length", "");
            Assert.Equal("error:获取读卡配置失败！请重试或联系管理员！", CardNo("123", 1));
        }

        [Fact]
        public void CardChangeMovesThePatientToTheNewCardAndRetiresTheOldOne()
        {
            // Patient 9 holds master card A001 (id 5). B002 (id 6) belongs to patient 8 and is
            // already taken.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID) VALUES ('1001', '1001', 'D1', 'H1')");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, PAT_NAME, PAT_IDCARD, OUT_CARD_ID, PAT_ACCOUNT_ID) VALUES (9, '张三', '440101199001011234', 5, 7)");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, CARD_TYPE, OUT_PAT_ID, PAT_ACCOUNT_ID, CARD_STATUS, FLAG_MASTER_CARD, CREATE_OPERATOR_ID)"
                + " VALUES (5, 'A001', 1, 9, 7, 0, 1, '1001'), (6, 'B002', 1, 8, 8, 0, 0, '1001')");
            string Change(string newNo) => service.CardChange("<root><oldCardNo>A001</oldCardNo><newCardNo>" + newNo + "</newCardNo><patIdCardNo>440101199001011234</patIdCardNo></root>");

            // Changing to the taken B002 fails, while the unused C003 succeeds.
            Assert.Equal("换卡失败", (string)Answer(Change("B002")).Element("ErrMsg"));
            Assert.Equal("1", (string)Answer(Change("C003")).Element("IsSuccess"));

            var card = Rows("SELECT OUT_CARD_ID, OUT_PAT_ID, PAT_ACCOUNT_ID, FLAG_MASTER_CARD, CREATE_OPERATOR_ID FROM OUT_CARDS WHERE OUT_CARD_NO = 'C003'")[0];
            // The new card takes over the patient, account, master flag and creator of A001.
            Assert.Equal(new object[] { 9L, 7L, true, "1001" }, new[] { card[1], card[2], card[3], card[4] });
            // Card 5 is left with status 2, and the patient's OUT_CARD_ID now points at the new
            // card.
            Assert.Equal(2L, Rows("SELECT CARD_STATUS FROM OUT_CARDS WHERE OUT_CARD_ID = 5")[0][0]);
            Assert.Equal(card[0], Rows("SELECT OUT_CARD_ID FROM OUT_PAT WHERE OUT_PAT_ID = 9")[0][0]);
            // A later change from A001, which was retired by the C003 change, answers the
            // not-found error.
            Assert.Equal("本地数据不存在该卡号信息", (string)Answer(Change("D004")).Element("ErrMsg"));
        }

        [Fact]
        public void CardChangeAnswersAnErrorForARequestWithoutTheIdCardNo()
        {
            // patIdCardNo is missing, so the call answers IsSuccess "0" with the input error.
            XElement answer = Answer(service.CardChange("<root><oldCardNo>A001</oldCardNo><newCardNo>C003</newCardNo></root>"));

            Assert.Equal(new[] { "0", "输入参数不正确，请确认！" }, new[] { (string)answer.Element("IsSuccess"), (string)answer.Element("ErrMsg") });
        }
    }
}
