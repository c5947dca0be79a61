/*
 * Exercises the EMR web service end to end on a seeded database: marking a register as written,
 * patient allergen records, bed setting and bed changes, dictionary searches, prescription
 * comments with doctor feedback, and consultation pick lists. The constructor seeds shared rows:
 * departments, the users behind accounts 101, 102 and 201, outpatient 5 with inpatient 8, and
 * register 70. Helpers such as Ward, Allergens and Comment add the rows a test needs. XML answers
 * go through Out and Flag, which compare FlagSuc and ErrMsg. Several tests also read the tables
 * back to confirm what was written, or that nothing was written on refusal.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Service = HISWebService.EMR.EmrService;

namespace HISWebService.Tests.EMR
{
    public class EmrServiceTests : TestDatabase
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh service and
        /// runs the constructor's seed again.
        /// </summary>
        private readonly Service service = new Service();

        /// <summary>
        /// 医生 101（张三，内科 K1）、作废账号 102；门诊患者 5（住院患者 8）；挂号 70（患者 5）
        /// </summary>
        public EmrServiceTests()
        {
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME) VALUES ('K1', '内科'), ('W1', '一病区'), ('P1', '西药房'), ('L1', '检验科')");
            Exec("INSERT INTO USERS (USER_ID, UESR_NAME) VALUES ('U1', '张三'), ('U2', '李四')");
            // Account 102 has FLAG_INVALID 1, and the tests use it for the "account invalidated"
            // rejections. Account 201 belongs to ward W1 and is the default operator on the ward.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, FLAG_INVALID) VALUES ('101', 'U1', 'K1', 'H1', 0), ('102', 'U2', 'K1', 'H1', 1),"
                + " ('201', 'U2', 'W1', 'H1', 0)");
            Exec("INSERT INTO OUT_PAT (OUT_PAT_ID, PAT_NAME, FLAG_INVALID) VALUES (5, '王芳', 0)");
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME, BIRTHDATE, TELPHONE) VALUES (8, 5, '王芳', '1985-01-02 00:00:00', '139')");
            Exec("INSERT INTO REGISTER (REGISTER_ID, OUT_PAT_ID, DOC_ID) VALUES (70, 5, '101')");
        }

        private static XElement Out(string answer)
        {
            return XDocument.Parse(answer).Root;
        }

        /// <summary>
        /// ErrMsg is checked before FlagSuc, so a failure shows the service's message first. The
        /// default empty errMsg means a successful call must carry an empty ErrMsg.
        /// </summary>
        private static void Flag(XElement output, string flag, string errMsg = "")
        {
            Assert.Equal(errMsg, (string)output.Element("ErrMsg"));
            Assert.Equal(flag, (string)output.Element("FlagSuc"));
        }

        [Fact]
        public void ModifyRegisterForIsWriteEmrByIdMarksThePatientsRegister()
        {
            // Register 70 belongs to patient 5, so the update matches. With patient 6 no row
            // matches: the error text comes back and the flag stays 1.
            Assert.Equal("SUC", service.ModifyRegisterForIsWriteEmrById("70", "5", "1"));
            // SQLite integer columns come back as Int64, which is why the expected values are
            // written as longs.
            Assert.Equal(1L, Rows("SELECT IS_WRITED_EMR FROM REGISTER WHERE REGISTER_ID = 70")[0][0]);
            Assert.Equal("更新患者书写门诊电子病历状态出错!", service.ModifyRegisterForIsWriteEmrById("70", "6", "0"));
            Assert.Equal(1L, Rows("SELECT IS_WRITED_EMR FROM REGISTER WHERE REGISTER_ID = 70")[0][0]);
        }

        [Fact]
        public void ModifyRegisterForIsWriteEmrByIdNewRecordsTheDoctor()
        {
            string data = "<data><outPatId>5</outPatId><registerId>{0}</registerId><userSysId>101</userSysId><isWritedEmr>1</isWritedEmr></data>";
            XElement output = Out(service.ModifyRegisterForIsWriteEmrByIdNew("1", string.Format(data, "70")));

            Flag(output, "1");
            // ReturnValue joins register, patient and account ids with underscores: 70, 5 and 101
            // give "70_5_101".
            Assert.Equal("70_5_101", (string)output.Element("ReturnValue"));
            var row = Rows("SELECT IS_WRITED_EMR, EMR_DOC_ID FROM REGISTER WHERE REGISTER_ID = 70")[0];
            Assert.Equal(1L, row[0]);
            Assert.Equal("101", row[1]);
            // Register 71 does not exist, so FlagSuc is "0" and the update error is returned.
            Flag(Out(service.ModifyRegisterForIsWriteEmrByIdNew("1", string.Format(data, "71"))), "0", "更新患者书写门诊电子病历状态出错!");
        }

        private void Allergens()
        {
            Exec("INSERT INTO ALLERGEN (ALLERGEN_ID, ALLERGEN_NAME) VALUES (1, '青霉素'), (2, '花粉')");
            Exec("INSERT INTO ALLERGEN_REACTION (ALLERGEN_REACTION_ID, ALLERGEN_REACTION_NAME) VALUES (1, '皮疹'), (2, '休克')");
        }

        [Fact]
        public void SavePatAllergenRecordAddsThenReentersTheSameAllergen()
        {
            Allergens();
            Assert.Equal("SUC", service.SavePatAllergenRecord("5", "70", "-1", "1", "1", "轻度", "101"));
            Assert.Equal("SUC", service.SavePatAllergenRecord("5", "70", "-1", "2", "1", "", "101"));
            //已录的过敏原再录时修改那条记录
            Assert.Equal("SUC", service.SavePatAllergenRecord("5", "70", "-1", "1", "2", "重度", "101"));

            // Only two rows exist because the third call updated the penicillin row. Reaction 休克
            // and memo 重度 replaced 皮疹 and 轻度. DEPT_ID K1 matches the department of operator
            // account 101, and the numeric id columns read back as decimals.
            var rows = Rows("SELECT ALLERGEN_NAME, ALLERGEN_REACTION_NAME, MEMO, OUT_PAT_ID, REGISTER_ID, DEPT_ID, OPERATOR_ID FROM PAT_ALLERGEN_RECORD ORDER BY RECORD_ID");
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "青霉素", "休克", "重度", 5m, 70m, "K1", "101" }, rows[0].ItemArray);
            Assert.Equal("花粉", rows[1][0]);
            // The call for patient 6 saves nothing and returns the failure text.
            Assert.Equal("保存失败", service.SavePatAllergenRecord("6", "70", "-1", "1", "1", "", "101"));
            // An invalid operator account raises an Exception instead of returning a message
            // string.
            Assert.Equal("工作人员系统账号信息已经作废！", Assert.Throws<Exception>(() => service.SavePatAllergenRecord("5", "70", "-1", "1", "1", "", "102")).Message);
        }

        [Fact]
        public void GetLastAllergenRecordGivesTheNewestValidRecordOfTheOutOrInPatient()
        {
            Allergens();
            // Record 1 is keyed by outpatient 5 and record 2 by inpatient 8, whose OUT_PAT_ID is
            // 5. Record 3 is newest but is flagged invalid, so the lookup for patient 5 must
            // return record 2 dated 03-05.
            Exec("INSERT INTO PAT_ALLERGEN_RECORD (RECORD_ID, OUT_PAT_ID, IN_PAT_ID, ALLERGEN_ID, ALLERGEN_NAME, ALLERGEN_REACTION_ID, ALLERGEN_REACTION_NAME, MEMO,"
                + " DEPT_ID, OPERATOR_ID, CREATE_TIME, FLAG_INVALID) VALUES (1, 5, -1, 1, '青霉素', 1, '皮疹', '轻度', 'K1', '101', '2024-03-01 08:00:00', 0),"
                + " (2, -1, 8, 2, '花粉', 2, '休克', '', 'W1', '201', '2024-03-05 08:00:00', 0),"
                + " (3, 5, -1, 1, '青霉素', 2, '休克', '', 'K1', '101', '2024-03-09 08:00:00', 1)");

            // The answer is brace text with some full-width colons, not strict JSON, so it is
            // compared as an exact string. 一病区 and 李四 correspond to record 2's W1 and account 201
            // (user U2).
            Assert.Equal("{IsExistsAllergen:1,AllergenName：花粉,AllergenReaction：休克,AllergenMemo：,SaveDate:2024-03-05,SaveDeptName:一病区,"
                + "SaveUserName:李四,PatAllergenRecordId:2,AllergenId:2,AllergenReactionId:2}", service.GetLastAllergenRecord("5"));
            // A patient with no records still gets the brace text, with IsExistsAllergen 0.
            Assert.StartsWith("{IsExistsAllergen:0,", service.GetLastAllergenRecord("6"));
        }

        [Fact]
        public void DeleteAllergenRecordInvalidatesItOnce()
        {
            Exec("INSERT INTO PAT_ALLERGEN_RECORD (RECORD_ID, OUT_PAT_ID, ALLERGEN_NAME) VALUES (1, 5, '青霉素')");

            // Deleting sets FLAG_INVALID, which reads back as a boolean. A second delete of the
            // same record fails because it is already invalid.
            Assert.Equal("SUC", service.DeleteAllergenRecord("1"));
            Assert.Equal(true, Rows("SELECT FLAG_INVALID FROM PAT_ALLERGEN_RECORD")[0][0]);
            Assert.Equal("作废失败", service.DeleteAllergenRecord("1"));
        }

        /// <summary>
        /// 住院患者 30 在病区 W1、内科，未安床；W1 的空床 3（指派住院医师 301）、4，W2 的床 9；一条待安床提示
        /// </summary>
        private void Ward(int bedStatus = 0)
        {
            // bedStatus goes into PAT_IN_BED_STATUS. The change-bed test passes 1 for a patient
            // already in a bed, and the refusal test later sets 2 to mean a package bed.
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID, PAT_WARD_ID, PAT_CLINIC_ID, PAT_IN_BED_STATUS, PAT_IN_DEMO1)"
                + " VALUES (30, 'Z0030', 8, 5, 'W1', 'K1', @p0, '备注')", bedStatus);
            // FLAGE_SHELVE 1 is expected to be cleared once a bed is set.
            Exec("INSERT INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID, FLAGE_SHELVE, PAT_CONDITION) VALUES (30, 1, 3)");
            Exec("INSERT INTO BED (BED_ID, WARD_ID, BED_NO, IN_HOS_DOC_ID) VALUES (3, 'W1', '12床', '301'), (4, 'W1', '13床', ''), (9, 'W2', '1床', '')");
            // Status '1' is the pending bed-setting message. It becomes '3' after a successful set
            // and stays '1' when the set is refused.
            Exec("INSERT INTO MESSAGE_RECORD (MESSAGE_CLASS_ID, DEPT_ID, MESSAGE_CONTENT_ID_VARCHAR, MESSAGE_STATUS)"
                + " VALUES (6, 'W1', '&patInHosId=30& inPatId=8&operType=1&SetBed=1', '1')");
        }

        /// <summary>
        /// Operation "1" sets a bed. The data gives the doctor in charge (302) and the nurse (401)
        /// but no in-hospital doctor, so the one assigned to the bed is used instead.
        /// </summary>
        private string AnnBed(string bedId, string userSysId = "201", string ward = "W1")
        {
            return service.InPatBedOperation("1", ward, "30", userSysId,
                "<data><BedId>" + bedId + "</BedId><PatInChargeDocId>302</PatInChargeDocId><ManageBedNurseId>401</ManageBedNurseId></data>");
        }

        [Fact]
        public void InPatBedOperationSetsTheFirstBed()
        {
            Ward();
            XElement output = Out(AnnBed("3"));

            Flag(output, "1");
            Assert.Equal("3", (string)output.Element("ReturnValue"));
            // The bed now holds patient stay 30 with status 1.
            Assert.Equal(new object[] { 1L, 30L }, Rows("SELECT BED_STATUS, BED_PAT_IN_ID FROM BED WHERE BED_ID = 3")[0].ItemArray);
            var pat = Rows("SELECT BED_ID, PAT_IN_BED_STATUS, PAT_IN_CHARGE_DOC_ID, SET_BED_TIME IS NOT NULL FROM PAT_IN_HOSPITAL")[0];
            // The IS NOT NULL test comes back as 1L, which proves SET_BED_TIME was filled.
            Assert.Equal(new object[] { 3L, 1L, "302", 1L }, pat.ItemArray);
            Assert.Equal(new object[] { false, 2L }, Rows("SELECT FLAGE_SHELVE, NURSING_CLASS FROM PAT_IN_HOS_EXTENDED")[0].ItemArray);
            // A first bed setting is recorded with source bed 0, operation type 1 and the calling
            // account.
            Assert.Equal(new object[] { 3L, 0L, 30L, "W1", 1L, "201" },
                Rows("SELECT BED_ID, BED_ID_SOURCE, BED_PAT_IN_ID, DEPT_ID, OPERATE_TYPE_ID, OPERATOR_ID FROM BED_USE_RECORD")[0].ItemArray);
            //住院医师取入参，未给时取床位指派的住院医师
            Assert.Equal(new object[] { "302", "301", "401" }, Rows("SELECT PAT_IN_CHARGE_DOC_ID, IN_HOS_DOC_ID, MANAGE_BED_NURSE_ID FROM PAT_CLINICAN")[0].ItemArray);
            // The log copies the doctors, the condition 3 from PAT_IN_HOS_EXTENDED, the
            // PAT_IN_DEMO1 memo and phone 139 from IN_PATS.
            Assert.Equal(new object[] { "302", "301", 2L, 3L, "备注", "139", 2L },
                Rows("SELECT PAT_IN_CHARGE_DOC_ID, IN_HOS_DOC_ID, NURSING_CLASS, PAT_CONDITION, PAT_IN_DEMO1, TELPHONE, DATA_SOURCE FROM PAT_CLINIC_INFO_LOG")[0].ItemArray);
            Assert.Equal("3", Rows("SELECT MESSAGE_STATUS FROM MESSAGE_RECORD")[0][0]);
        }

        [Fact]
        public void InPatBedOperationSetBedRefusesAndWritesNothing()
        {
            Ward();
            // Bed 4 is given another patient, so it is no longer empty.
            Exec("UPDATE BED SET BED_STATUS = 1, BED_PAT_IN_ID = 31 WHERE BED_ID = 4");

            Flag(Out(AnnBed("4")), "0", "目标床位不是空床！");
            Flag(Out(AnnBed("9")), "0", "目标床位不是本病区的床位！");
            // Passing ward W2 while the patient's ward is W1 means the patient does not belong to
            // the calling ward.
            Flag(Out(AnnBed("3", ward: "W2")), "0", "此患者已修改病区，不是本病区患者，不能安床！！");
            Flag(Out(AnnBed("3", "102")), "0", "工作人员系统账号信息已经作废！");
            // After the four refusals the patient still has no bed, no use record exists and the
            // message is still pending, so every refusal happened before any write.
            Assert.Equal(-1L, Rows("SELECT IFNULL(BED_ID, -1) FROM PAT_IN_HOSPITAL")[0][0]);
            Assert.Empty(Rows("SELECT * FROM BED_USE_RECORD"));
            Assert.Equal("1", Rows("SELECT MESSAGE_STATUS FROM MESSAGE_RECORD")[0][0]);
            Exec("UPDATE PAT_IN_HOSPITAL SET PAT_IN_BED_STATUS = 2");
            // A package-bed patient is refused even though bed 3 is empty.
            Flag(Out(AnnBed("3")), "0", "该患者为包床患者，请先取消包床后再安排新床位！");
        }

        [Fact]
        public void InPatBedOperationSetBedChargesTheFixedChargesWhenConfigured()
        {
            Ward();
            // Fixed charges give bed 25 × 1 = 25 and nursing 10 × 2 = 20, so the stay's total is
            // 45.
            Exec("INSERT INTO CHARGE_PRICE (CHARGE_ID, CHARGE_NAME, PRICE) VALUES (1, '床位费', 25), (2, '护理费', 10)");
            Exec("INSERT INTO IN_FIX_CHARGE_PATS (PAT_IN_HOS_ID, CHARGE_PRICE_ID, QUANTITY) VALUES (30, 1, 1), (30, 2, 2)");
            // The service reads ConfigHsz.xml under the base directory. The original bytes, or
            // their absence, are kept so the finally block can restore the file for other tests.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ConfigHsz.xml");
            byte[] old = File.Exists(path) ? File.ReadAllBytes(path) : null;
            XDocument config = old == null ? new XDocument(new XElement("Config")) : XDocument.Load(path);
            // Setting the value to null removes any existing ChangeBedConfig, so the new one is
            // the only element with that name.
            config.Root.SetElementValue("ChangeBedConfig", null);
            config.Root.Add(new XElement("ChangeBedConfig", new XElement("PatInFixCharge", "1")));
            config.Save(path);
            try
            {
                Flag(Out(AnnBed("3")), "1");
            }
            finally
            {
                if (old == null)
                {
                    File.Delete(path);
                }
                else
                {
                    File.WriteAllBytes(path, old);
                }
            }
            // The bills are checked after the config is restored; they were already written during
            // the call.
            Assert.Equal(new[] { 25m, 20m }, Rows("SELECT AMOUNT FROM IN_BILL_RECORD ORDER BY CHARGE_PRICE_ID").Cast<System.Data.DataRow>().Select(r => (decimal)r[0]));
            Assert.Equal(45m, Rows("SELECT TOTAL_COSTS FROM PAT_IN_HOSPITAL")[0][0]);
        }

        private string ChangeBed(string source, string target)
        {
            // Operation "2" changes beds. Only the doctor in charge (303) is given.
            return service.InPatBedOperation("2", "W1", "30", "201",
                "<data><SourceBedId>" + source + "</SourceBedId><TargetBedId>" + target + "</TargetBedId><PatInChargeDocId>303</PatInChargeDocId></data>");
        }

        [Fact]
        public void InPatBedOperationChangesToAnEmptyBedOfTheWard()
        {
            // Ward(1), together with the two updates, puts stay 30 in bed 3 before the change.
            Ward(1);
            Exec("UPDATE PAT_IN_HOSPITAL SET BED_ID = 3, PAT_IN_CHARGE_DOC_ID = '302'");
            Exec("UPDATE BED SET BED_STATUS = 1, BED_PAT_IN_ID = 30 WHERE BED_ID = 3");
            Exec("INSERT INTO PAT_CLINICAN (PAT_IN_HOS_ID, IN_PAT_ID, CHIEF_DOC_ID, PAT_IN_CHARGE_DOC_ID, IN_HOS_DOC_ID, MANAGE_BED_NURSE_ID, PAT_IN_OTHER_DIAGNOSE_ID_FIRST)"
                + " VALUES (30, 8, '300', '302', '301', '401', '7')");

            Flag(Out(ChangeBed("3", "9")), "0", "目标床位不是本病区的床位！");
            XElement output = Out(ChangeBed("3", "4"));

            Flag(output, "1");
            Assert.Equal("4", (string)output.Element("ReturnValue"));
            // Source bed 3 is freed (status 0, patient -1) and target bed 4 holds stay 30.
            Assert.Equal(new object[] { 0L, -1L, 1L, 30L }, Rows("SELECT A.BED_STATUS, A.BED_PAT_IN_ID, B.BED_STATUS, B.BED_PAT_IN_ID FROM BED A, BED B WHERE A.BED_ID = 3 AND B.BED_ID = 4")[0].ItemArray);
            // The clinic department stays K1; only the bed and the doctor in charge change.
            Assert.Equal(new object[] { 4L, "303", "K1" }, Rows("SELECT BED_ID, PAT_IN_CHARGE_DOC_ID, PAT_CLINIC_ID FROM PAT_IN_HOSPITAL")[0].ItemArray);
            //未给的医师、护士保持原样，其他诊断不变
            Assert.Equal(new object[] { "300", "303", "301", "401", "7" },
                Rows("SELECT CHIEF_DOC_ID, PAT_IN_CHARGE_DOC_ID, IN_HOS_DOC_ID, MANAGE_BED_NURSE_ID, PAT_IN_OTHER_DIAGNOSE_ID_FIRST FROM PAT_CLINICAN")[0].ItemArray);
            // The use record stores the target bed with source bed 3.
            Assert.Equal(new object[] { 4L, 3L, 30L, "201" }, Rows("SELECT BED_ID, BED_ID_SOURCE, BED_PAT_IN_ID, OPERATOR_ID FROM BED_USE_RECORD")[0].ItemArray);
            // Bed 3 is now empty, so repeating the same change is refused.
            Flag(Out(ChangeBed("3", "4")), "0", "原床位上没有患者！");
        }

        [Fact]
        public void GetDiagnosisFindsByInputCodeWithItsIcdDiagnosis()
        {
            // Row 2 is of property 2 and points through UP_DIAGNOSIS_ID to row 1. Row 3 also
            // matches 肺炎 but is invalid.
            Exec("INSERT INTO DIAGNOSIS (DIAGNOSIS_ID, DIAGNOSIS_CODE, DIAGNOSIS_NAME, INPUT_CODE, DIAGNOSIS_PROP, UP_DIAGNOSIS_ID, ORDER_NO, FLAG_INVALID) VALUES"
                + " (1, 'J18.9', '肺炎', 'FY', 1, -1, 1, 0), (2, 'Z01', '社区获得性肺炎', 'SQHDXFY', 2, 1, 2, 0), (3, 'J18.0', '支气管肺炎', 'ZQGFY', 1, -1, 3, 1)");
            string data = "<data><inputCode>{0}</inputCode><diagnosisProp>{1}</diagnosisProp></data>";

            // Searching 肺炎 with property 2 finds only row 2. Its icd code and name are those of
            // parent row 1 (J18.9, 肺炎).
            XElement output = Out(service.GetDiagnosis("1", string.Format(data, "肺炎", "2")));
            Flag(output, "1");
            XElement diagnosis = output.Element("ReturnValue").Elements("dianosis").Single();
            Assert.Equal("2", (string)diagnosis.Element("diagnosisId"));
            Assert.Equal("J18.9", (string)diagnosis.Element("icdDiagnosisCode"));
            Assert.Equal("肺炎", (string)diagnosis.Element("icdDiagnosisName"));
            // With property 1 only row 1 comes back, because invalid row 3 is left out.
            Assert.Equal(new[] { "1" }, Out(service.GetDiagnosis("1", string.Format(data, "肺炎", "1"))).Element("ReturnValue").Elements("dianosis").Select(d => (string)d.Element("diagnosisId")));
            Flag(Out(service.GetDiagnosis("1", string.Format(data, "XX", "1"))), "0", "获取诊断信息字典失败！");
        }

        [Fact]
        public void GetSurgeriesFindsHisSurgeriesByInputCode()
        {
            Exec("INSERT INTO SURGERY_CLASS (SURGERY_CLASS_ID, SURGERY_CLASS_NAME) VALUES (1, '普外')");
            // Row 2 also matches 阑尾 but has FLAG_HIS_USE 0, so only row 1 is returned, with its
            // class name 普外.
            Exec("INSERT INTO SURGERIES (SURGERIES_ID, SURGERIES_CODE, SURGERIES_NAME, INPUT_CODE, SURGERY_CLASS_ID, FLAG_HIS_USE) VALUES"
                + " (1, '47.01', '腹腔镜阑尾切除术', 'FQJLWQCS', 1, 1), (2, '47.09', '阑尾切除术', 'LWQCS', 1, 0)");

            XElement output = Out(service.GetSurgeries("1", "<data><inputCode>阑尾</inputCode></data>"));
            Flag(output, "1");
            XElement surgery = output.Element("ReturnValue").Elements("surgeries").Single();
            Assert.Equal("1", (string)surgery.Element("surgeriesId"));
            Assert.Equal("普外", (string)surgery.Element("surgeryClassName"));
            // A search with no match fails with the same message text that the diagnosis search
            // uses.
            Flag(Out(service.GetSurgeries("1", "<data><inputCode>XX</inputCode></data>")), "0", "获取诊断信息字典失败！");
        }

        private void Comment()
        {
            Exec("INSERT INTO PAT_IN_HOSPITAL (PAT_IN_HOS_ID, PAT_IN_HOS_CODE, IN_PAT_ID, OUT_PAT_ID) VALUES (30, 'Z0030', 8, 5)");
            Exec("INSERT INTO ORDER_COMMENT_MAIN (ORDER_COMMENT_ID, PAT_IN_HOS_ID, COMMENT_SYS_ID, MEMO) VALUES (40, 30, '201', '请调整剂量')");
            // Comment 40 on stay 30 has three detail rows of fault types 0, 1 and 3.
            Exec("INSERT INTO ORDER_COMMENT_DETAIL (ORDER_COMMENT_ID, FAULT_TAB_TYPE, FAULT_CONTENT, CONTENT_MEMO) VALUES"
                + " (40, 0, '剂量过大', '阿莫西林'), (40, 1, '内部记录', ''), (40, 3, '重复用药', '头孢')");
        }

        [Fact]
        public void GetPrescriptionsCommentJoinsTheFaultsForTheDoctor()
        {
            Comment();
            XElement content = Out(service.GetPrescriptionsComment("1", "<data><OrderCommentId>40</OrderCommentId></data>")).Element("ReturnValue").Element("orderContent");

            // The type-1 row is left out of faultContent; the other two faults are joined with
            // "|".
            Assert.Equal("剂量过大|重复用药", (string)content.Element("faultContent"));
            Assert.Equal("阿莫西林||头孢", (string)content.Element("faultContentMemo"));
            Assert.Equal("请调整剂量", (string)content.Element("memo"));
        }

        [Fact]
        public void SaveCommentFeedBackStoresTheFeedBackAndTellsThePharmacistOnce()
        {
            Comment();
            string data = "<data><OrderCommentId>{0}</OrderCommentId><PatInHosId>30</PatInHosId><FeedBackDocSysId>101</FeedBackDocSysId><FeedBackMemo>已调整</FeedBackMemo></data>";

            Flag(Out(service.SaveCommentFeedBack("1", string.Format(data, "40"))), "1");
            // Saving twice still updates the main row and produces exactly one message.
            Flag(Out(service.SaveCommentFeedBack("1", string.Format(data, "40"))), "1");

            Assert.Equal(new object[] { "已调整", "101" }, Rows("SELECT FEED_BACK_MEMO, FEED_BACK_DOC_SYS_ID FROM ORDER_COMMENT_MAIN")[0].ItemArray);
            var message = Rows("SELECT MESSAGE_CLASS_ID, DEPT_ID, USER_SYS_ID, SOURCE_DEPT, MESSAGE_CONTENT, MESSAGE_CONTENT_ID_VARCHAR, MESSAGE_TO_TYPE FROM MESSAGE_RECORD");
            Assert.Single(message);
            // Class 303 goes to account 201 in ward W1, which wrote the comment. The source is the
            // doctor's department K1, and the text names stay Z0030 and patient 王芳.
            Assert.Equal(new object[] { 303L, "W1", "201", "K1", "住院号为Z0030的病人王芳的医嘱有新的反馈消息！",
                "&PatInHosId=30&InPatId=8&OrderCommentId=40&DocId=101&Create=1", 1L }, message[0].ItemArray);
            // Comment 41 does not exist, so the feedback fails with FlagSuc "0".
            Assert.Equal("0", (string)Out(service.SaveCommentFeedBack("1", string.Format(data, "41"))).Element("FlagSuc"));
        }

        [Fact]
        public void ConsultationOrderSelectionListsDrugSpecsInStockAndChargeItems()
        {
            Exec("INSERT INTO DRUG (DRUG_ID, DRUG_NAME, INPUT_CODE, CHARGE_TYPE, DRUG_FORM_NAME) VALUES (1, '阿莫西林胶囊', 'AMXL', 11, '胶囊'), (2, '阿司匹林', 'ASPL', 11, '片')");
            Exec("INSERT INTO DRUG_SPEC (DRUG_SPEC_ID, DRUG_ID, DRUG_SPEC, RETAIL_PRICE) VALUES (11, 1, '0.25g*24', 12.5), (21, 2, '25mg*100', 8)");
            Exec("INSERT INTO DRUG_STOCK (DEPT_ID, DRUG_ID, STOCK_VIRTUAL) VALUES ('P1', 1, 30)");
            Exec("INSERT INTO DICT_ORDERS (ORDER_ID, ORDERS_NAME, INPUT_CODE, ORDER_TYPE, PRICE, EXE_DEPT_ID) VALUES (5, '血常规', 'XCG', 4, 20, 'L1')");

            // Type "1" lists drug specs. Input code A matches both drugs, but only drug 1 has
            // stock in P1, so one row comes back with ItemId 11 (the spec id).
            JArray drugs = JArray.Parse(service.ConsultationOrderSelection("1", "<data><inputCode>A</inputCode><exeDeptIds>P1</exeDeptIds></data>"));
            Assert.Equal("11", (string)drugs.Single()["ItemId"]);
            Assert.Equal("0.25g*24", (string)drugs[0]["ItemSpec"]);
            Assert.Equal("P1", (string)drugs[0]["ExeDeptId"]);
            // Without exeDeptIds no stock filter applies, so both drugs are listed.
            Assert.Equal(2, JArray.Parse(service.ConsultationOrderSelection("1", "<data><inputCode>A</inputCode></data>")).Count);
            // Type "2" lists charge items with the name of their executing department. Filtering
            // by P1 instead of L1 gives an empty array.
            JArray items = JArray.Parse(service.ConsultationOrderSelection("2", "<data><inputCode>XCG</inputCode><exeDeptIds>L1</exeDeptIds></data>"));
            Assert.Equal("血常规", (string)items.Single()["ItemName"]);
            Assert.Equal("检验科", (string)items[0]["ExeDeptName"]);
            Assert.Empty(JArray.Parse(service.ConsultationOrderSelection("2", "<data><inputCode>XCG</inputCode><exeDeptIds>P1</exeDeptIds></data>")));
        }

        [Fact]
        public void ConsultationDrugUsagesAndOrderFrequenciesListsByInputCode()
        {
            Exec("INSERT INTO USAGES (USAGE_ID, USAGE_NAME, INPUT_CODE) VALUES (1, '口服', 'KF'), (2, '静脉滴注', 'JMDZ')");
            Exec("INSERT INTO FREQUENCIES (FREQUENCY_ID, FREQUENCY_NAME, INPUT_CODE) VALUES (1, '每日三次', 'TID'), (2, '每日一次', 'QD')");

            // Type "1" searches usages and type "2" searches frequencies. A non-numeric topNum
            // turns the answer into an error array text.
            Assert.Equal("口服", (string)JArray.Parse(service.ConsultationDrugUsagesAndOrderFrequencies("1", "<data><inputCode>KF</inputCode></data>")).Single()["USAGE_NAME"]);
            Assert.Equal("每日一次", (string)JArray.Parse(service.ConsultationDrugUsagesAndOrderFrequencies("2", "<data><inputCode>QD</inputCode></data>")).Single()["FREQUENCY_NAME"]);
            Assert.StartsWith("[{错误信息:", service.ConsultationDrugUsagesAndOrderFrequencies("2", "<data><inputCode>QD</inputCode><topNum>x</topNum></data>"));
        }
    }
}
