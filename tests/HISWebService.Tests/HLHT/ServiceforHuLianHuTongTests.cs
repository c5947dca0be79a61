/*
 * Exercises ServiceforHuLianHuTong.HIPMessageServer end to end. Each test seeds hospital,
 * department, ward, user and national-standard rows, then sends HL7 v3 messages through Call as a
 * fixed operator to a stub platform that keeps what it receives. Call fills every input field the
 * service reads; Ack and Found unwrap the platform acknowledgement from the service's IsFlag
 * envelope, and Error pulls the message out of a failed answer. Most tests add or change a record,
 * then issue the matching query action and check that codes, names and identifiers were translated
 * from the database. The last test builds document DTOs directly and checks their serialized XML.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;
using HISWebService.ServiceforHLHT;
using HISWebService.ServiceforHLHT.DTO;

namespace HISWebService.Tests.HLHT
{
    /// <summary>
    /// Derives from TestDatabase, whose Exec and Rows the constructor and tests use to seed and
    /// read tables around each message.
    /// </summary>
    public class ServiceforHuLianHuTongTests : TestDatabase
    {
        /// <summary>
        /// HL7 v3 namespace of the platform messages. Ack, Found and the tests need it because v3
        /// elements only match with the namespace, while Code matches on local name alone.
        /// </summary>
        private static readonly XNamespace V3 = "urn:hl7-org:v3";
        /// <summary>
        /// Static so the stub platform starts once per test process: xUnit builds a new instance
        /// for every test, and the constructor checks this flag before calling Start.
        /// </summary>
        private static bool platformStarted;

        /// <summary>
        /// BL 读取的全部输入字段（缺一个就读不到），缺省为空
        /// </summary>
        private const string Fields = "Address AssignedPersonid AssignedPersonname BedId BedName BedRoomId BedRoomName BeginDateTime BirthDate BirthTime Birthplace CardCode CardType CareEventID "
            + "CareEventIDValueItemExtension CheckOperatorName CheckTime Denominator DenominatorUnit DeptId DocOrderIds DrugName DrugSpec DrugSpecUnit EffectiveTimevaluehigh "
            + "EffectiveTimevaluelow EmployeeIdsemanticsText EmployeeIdvalueitem EncounterTimeframeValueHigh EncounterTimeframeValueLow EndDateTime IdCard IdentifiedEntitycode "
            + "IdentifiedEntitycodedisplayName IdentifiedEntityid InPatId InPatName InPatType InsertTime Marital MedicationDose MedicationDoseUnit MedicationFrequency "
            + "MedicationFrequencyUnit MedicationUse Memo Numerator NumeratorUnit OrderDeptId OrderDeptName OrderDocId OrderId OrderName OrderType OutAccount OutPatId PatCardCode "
            + "PatDeptId PatDeptName PatInChargeDocId PatInHosCode PatInHosDate PatInHosDeptId PatInHosId PatInHosMemo PatName PatOutHosDate PatientId PatientIdValueItem PresCodeIds "
            + "Province QueryByParameterqueryId QueryByParameterslotTpyevalue ReceiverId RegisterDeptId RegisterId RegisterMemo RegisterTime ResourceDeptsemanticsText "
            + "ResourceDeptvalueitem ResourceSlotcode ResourceSlotcodedisplayName ResourceSlotdeptId ResourceSlotid ResourceSlotprofession ResourceSlottimeFrame "
            + "ResourceSlottimeFramecode ResourceSlottimeFramecodeoriginalText ResourceSlottimeFrameeffectiveTimehigh ResourceSlottimeFrameeffectiveTimelow "
            + "ResourceSlottimeFrameremainNumber ResourceSlottimeFrametotalFrameNumber ResourceSlottotalNumber ResponsibleOrganizationValueItemExtension ScheduleIdvalueitem "
            + "SenderId Sex SexId SlotTpyevalueoriginalText Tel TelName Telecom TypeOfEncounter TypeValue UserId UserName WardId WardName addr beginDate beginTime birthDate "
            + "birthTime city classId county deptId deptName deptType deptTypeName employerOrganizationContactTelecom employerOrganizationName encounterEventid endDate endTime "
            + "ethnicGroup houseNumber locatedEntityHasPartslocatedPlaceid locatedPlaceid locatedPlacelocatedEntityHasPartsid locatedPlacelocatedEntityHasPartsname "
            + "locatedPlacename location1timelow location2locatedEntityHasPartslocatedPlaceid location2locationid location2serviceDeliveryLocationid "
            + "location2serviceDeliveryLocationlocationid location2serviceDeliveryLocationlocationname location2serviceDeliveryLocationname location2timelow newUserId "
            + "occupation oldOutPatId outPatCode outPatId patInHosId patientId postTitleId postalCode queryDeptId queryDeptName queryId serviceDeliveryLocationlocationiditem "
            + "streetName streetNameBase tel uId upUserId";

        /// <summary>
        /// One service instance per test, shared by Call and by the tests that call
        /// HIPMessageServer directly.
        /// </summary>
        private readonly ServiceforHuLianHuTong service = new ServiceforHuLianHuTong();

        /// <summary>
        /// 平台替代程序的记录跨测试保留：每个测试的标识各不相同
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// 一院（A01）的内科 D1、外科 D2 与内科一病区 W1；张三（101，内科医生）在用，李四（102）已作废；
        /// 国家标准对照：性别 1 男性、婚姻 1 未婚、民族 1 汉族、职业 1 公务员、费别 1 职工医保、职称 3 主治医师、医嘱类型 1、用药途径 2 口服、患者类型 1 门诊
        /// </summary>
        public ServiceforHuLianHuTongTests()
        {
            // Runs before the seeding so the platform is listening before any message is sent; the
            // seed inserts below run for every test.
            if (!platformStarted)
            {
                Stubs.HuLianHuTong.HuLianHuTongServer.Start();
                platformStarted = true;
            }
            // H1 with code A01 is the operator's hospital. Tests expect A01 in
            // serviceProviderOrganization and affiliatedPrincipalOrganization, and pointing
            // USERS_SYS at H9 makes the hospital lookup fail.
            Exec("INSERT INTO HOSPITALS (HOSPITAL_ID, HOSPITAL_CODE, HOSPITAL_NAME) VALUES ('H1', 'A01', '一院')");
            Exec("INSERT INTO DEPARTMENT (DEPT_ID, DEPT_NAME, HOSPITAL_ID) VALUES ('D1', '内科', 'H1'), ('D2', '外科', 'H1')");
            Exec("INSERT INTO WARD (WARD_ID, WARD_NAME, UNIT_DEPT_ID) VALUES ('W1', '内科一病区', 'D1')");
            Exec("INSERT INTO ROLE (ROLE_ID, ROLE_NAME) VALUES (2, '医生')");
            // U1 carries the ID-card number that SourceSchedulingSelect must return for doctor
            // 101; U2 has an empty one.
            Exec("INSERT INTO USERS (USER_ID, USER_CODE, UESR_NAME, USER_IDCARD) VALUES ('U1', '1001', '张三', '440101198001011234'), ('U2', '1002', '李四', '')");
            // 101 is the operator Call names in userSysId, and FLAG_INVALID 0 keeps it usable
            // while 102 is voided. HIPMessageServerChecksTheInputAndTheOperator edits these rows
            // to reach the operator errors.
            Exec("INSERT INTO USERS_SYS (USER_SYS_ID, USER_ID, DEPT_ID, HOSPITAL_ID, ROLE_ID, FLAG_INVALID) VALUES ('101', 'U1', 'D1', 'H1', 2, 0), ('102', 'U2', 'D1', 'H1', 2, 1)");
            // Each row maps a local CONVERT_ID under a DICT_TYPE to a standard code and name. For
            // example, Sex 1 under type 1 goes out as 男性, and Marital 1 under type 2 goes out as
            // code 10; the patient test reads both back.
            Exec("INSERT INTO NATIONAL_STANDARD (DICT_TYPE, CONVERT_ID, STANDARD_ID, STANDARD_NAME, STANDARD_CODE, STANDARD_CODE_ID) VALUES"
                + " (1, '1', '1', '男性', '生理性别代码表(GB/T 2261.1)', '2.16.156.10011.2.3.3.4'),"
                + " (2, '1', '10', '未婚', '婚姻状况代码表(GB/T 2261.2)', '2.16.156.10011.2.3.3.5'),"
                + " (3, '1', '01', '汉族', '民族类别代码表(GB 3304)', '2.16.156.10011.2.3.3.3'),"
                + " (4, '1', '01', '城镇职工基本医疗保险', '医疗费用来源类别代码表', '2.16.156.10011.2.3.1.269'),"
                + " (5, '1', '11', '国家公务员', '从业状况(个人身份)代码表(GB/T 2261.4)', '2.16.156.10011.2.3.3.7'),"
                + " (6, '3', '233', '主治医师', '专业技术职务代码表(GB/T 8561)', '2.16.156.10011.2.3.3.8'),"
                + " (7, '1', '01', '药品类医嘱', '医嘱项目类型代码表', '2.16.156.10011.2.3.1.268'),"
                + " (8, '2', '1', '口服', '用药途径代码表', '2.16.156.10011.2.3.1.158'),"
                + " (9, '1', '1', '门诊', '患者类型代码表', '2.16.156.10011.2.3.1.271')");
        }

        /// <summary>
        /// 以张三的身份发一条消息：全部字段（缺省空）、一张就诊卡，再加上给的字段
        /// </summary>
        private string Call(string action, params string[] nameValues)
        {
            // userSysId 101 is the operator for every message. uId joins the per-test id with the
            // action, so repeating an action within one test reuses the same uId. The single card
            // code K plus id becomes the patient's asOtherIDs.
            XElement data = new XElement("data", new XElement("userSysId", "101"), new XElement("uId", id + "-" + action),
                new XElement("asOtherIDs", new XElement("card", new XElement("Code", "K" + id))));
            // Fields is split on single spaces, so exactly one space must separate the names: a
            // doubled space yields an empty name, which XElement rejects.
            foreach (string name in Fields.Split(' '))
            {
                data.Add(new XElement(name, ""));
            }
            // nameValues is read as name, value pairs, so ("outPatId", "P1") sets the outPatId
            // element to P1. A name not in Fields makes Element return null and the assignment
            // throw, and an odd count runs past the end of the array.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                data.Element(nameValues[i]).Value = nameValues[i + 1];
            }
            // Returns the raw answer string; each caller decides whether it should be an
            // acknowledgement or an error.
            return service.HIPMessageServer(action, data.ToString());
        }

        /// <summary>
        /// 成功的应答：外层 IsFlag 1，内层带平台的确认消息
        /// </summary>
        private static XElement Ack(string answer)
        {
            // On success the answer holds IsFlag, plus source/data/source wrapping the platform's
            // MCCI_IN000002UV01 acknowledgement. The whole answer is passed as the assertion
            // message, so a failure shows what came back.
            XElement data = XElement.Parse(answer);
            Assert.True("1" == (string)data.Element("IsFlag"), answer);
            return data.Element("source").Element("data").Element("source").Element(V3 + "MCCI_IN000002UV01");
        }

        /// <summary>
        /// Text of the first v3 text element in the acknowledgement, compared by the tests with
        /// messages such as 患者P...已登记.
        /// </summary>
        private static string AckText(string answer)
        {
            return (string)Ack(answer).Descendants(V3 + "text").First();
        }

        /// <summary>
        /// 查询应答中平台持有的记录
        /// </summary>
        private static XElement[] Found(string answer)
        {
            // Only subject elements directly under controlActProcess of the acknowledgement root
            // count, so subject elements nested inside a record are skipped. Each must hold
            // exactly one child, which is returned; an empty array means the platform found
            // nothing.
            return Ack(answer).Descendants(V3 + "subject").Where(s => s.Parent.Name == V3 + "controlActProcess" && s.Parent.Parent.Name == V3 + "MCCI_IN000002UV01")
                .Select(s => s.Elements().Single()).ToArray();
        }

        /// <summary>
        /// For failed answers: asserts IsFlag 0 and returns the text of the error element.
        /// </summary>
        private static string Error(string answer)
        {
            XElement data = XElement.Parse(answer);
            Assert.Equal("0", (string)data.Element("IsFlag"));
            return (string)data.Element("error");
        }

        /// <summary>
        /// Matches on local name only and takes the first match in document order. It therefore
        /// finds v3 elements without the namespace, but returns only the earliest of repeated
        /// names.
        /// </summary>
        private static XElement Code(XElement record, string name)
        {
            return record.Descendants().First(e => e.Name.LocalName == name);
        }

        /// <summary>
        /// Sends a patient with local codes and reads the stored record back through a find query.
        /// Sex, Marital, ethnicGroup and occupation 1 must come back as the standard names or codes
        /// from the seed table, and the card from Call must appear in asOtherIDs. The hospital and
        /// the operator must be named, an address with &lt; and &amp; must survive intact, and the
        /// log row for this action must contain AA.
        /// </summary>
        [Fact]
        public void PatientRegistryAddRequestSendsThePatientInNationalStandardCodesAndLogsTheAnswer()
        {
            string answer = Call("PatientRegistryAddRequest", "outPatId", "P" + id, "PatName", "王五", "IdCard", "440101199001011234",
                "Sex", "1", "Marital", "1", "ethnicGroup", "1", "occupation", "1", "classId", "1", "Address", "天河路1号<A&B座>");

            Assert.Equal("患者P" + id + "已登记", AckText(answer));
            Assert.Contains("AA", (string)Rows("SELECT LOG_TEXT FROM HL_HT_LOG WHERE LOG_SOURCE = 'PatientRegistryAddRequest-ServiceforHuLianHuTong'")[0][0]);
            XElement patient = Found(Call("PatientRegistryFindCandidatesQuery", "outPatId", "P" + id)).Single();
            Assert.Equal("男性", (string)Code(patient, "administrativeGenderCode").Attribute("displayName"));
            Assert.Equal("10", (string)Code(patient, "maritalStatusCode").Attribute("code"));
            Assert.Equal("汉族", (string)Code(patient, "ethnicGroupCode").Attribute("displayName"));
            Assert.Equal("11", (string)Code(patient, "occupationCode").Attribute("code"));
            Assert.Equal("K" + id, (string)Code(patient, "asOtherIDs").Element(V3 + "id").Attribute("extension"));
            Assert.Equal("一院", (string)Code(patient, "providerOrganization").Element(V3 + "name"));
            Assert.Equal("张三", (string)Code(patient, "assignedPerson").Element(V3 + "name"));
            Assert.Equal("天河路1号<A&B座>", (string)Code(patient, "streetAddressLine"));
        }

        /// <summary>
        /// Builds the message by hand because Call adds only one card; both cards must reach the
        /// platform in the order given.
        /// </summary>
        [Fact]
        public void PatientRegistryAddRequestSendsEveryCardOfThePatient()
        {
            XElement data = new XElement("data", new XElement("userSysId", "101"), new XElement("uId", id + "-cards"),
                new XElement("asOtherIDs", new XElement("card", new XElement("Code", "K" + id)), new XElement("card", new XElement("Code", "L" + id))));
            foreach (string name in Fields.Split(' '))
            {
                data.Add(new XElement(name, ""));
            }
            data.Element("outPatId").Value = "P" + id;
            service.HIPMessageServer("PatientRegistryAddRequest", data.ToString());

            XElement patient = Found(Call("PatientRegistryFindCandidatesQuery", "outPatId", "P" + id)).Single();
            Assert.Equal(new[] { "K" + id, "L" + id }, patient.Descendants(V3 + "asOtherIDs").Select(a => (string)a.Element(V3 + "id").Attribute("extension")));
        }

        /// <summary>
        /// Revising a patient the platform has not registered fails, but the attempt is still
        /// logged once. After both patients are added, the revision succeeds, and merging Q into P
        /// leaves no record for Q.
        /// </summary>
        [Fact]
        public void PatientRegistryRevisingAndMergingNeedThePatientsTheSystemRegistered()
        {
            Assert.Equal("患者P" + id + "不存在", Error(Call("PatientRegistryReviseRequest", "outPatId", "P" + id)));
            Assert.Equal(1L, Rows("SELECT COUNT(*) FROM HL_HT_LOG WHERE LOG_SOURCE = 'PatientRegistryReviseRequest-ServiceforHuLianHuTong'")[0][0]);
            Call("PatientRegistryAddRequest", "outPatId", "P" + id);
            Call("PatientRegistryAddRequest", "outPatId", "Q" + id);

            Assert.Equal("患者P" + id + "已修改", AckText(Call("PatientRegistryReviseRequest", "outPatId", "P" + id, "PatName", "王六")));
            Assert.Equal("患者Q" + id + "已合并到P" + id, AckText(Call("PatientRegistryDuplicatesResolved", "outPatId", "P" + id, "oldOutPatId", "Q" + id)));
            Assert.Empty(Found(Call("PatientRegistryFindCandidatesQuery", "outPatId", "Q" + id)));
        }

        /// <summary>
        /// Adds a provider in D2, then updates it into D1 with postTitleId 3, which the type 6 seed
        /// row turns into 主治医师. The detail query shows the updated name, with 内科 as both issuing
        /// and represented organization. Updating an unknown department fails with 科室...不存在.
        /// </summary>
        [Fact]
        public void ProviderMessagesCarryTheTitleAndTheDepartmentsOfTheDatabase()
        {
            Call("AddProviderRequest", "newUserId", "N" + id, "UserName", "赵医生", "postTitleId", "3", "DeptId", "D2", "Sex", "1");
            Call("UpdateProviderRequest", "upUserId", "N" + id, "UserName", "赵医师", "postTitleId", "3", "DeptId", "D1");

            XElement provider = Found(Call("ProviderDetailsQuery", "UserId", "N" + id)).Single();
            Assert.Equal("PRPM_IN303010UV01", provider.Name.LocalName);
            Assert.Equal("主治医师", (string)Code(provider, "healthCareProvider").Element(V3 + "code").Attribute("displayName"));
            Assert.Equal("内科", (string)Code(provider, "issuingOrganization").Element(V3 + "name"));
            Assert.Equal("赵医师", (string)Code(provider, "healthCarePrincipalPerson").Element(V3 + "name"));
            Assert.Equal("内科", (string)Code(provider, "representedOrganization").Element(V3 + "name"));
            Assert.Equal("科室N" + id + "不存在", Error(Call("UpdateOrganizationRequest", "deptId", "N" + id)));
        }

        /// <summary>
        /// The department's affiliated hospital is A01, the operator's hospital.
        /// representedOrganization is 内科, the operator's own department D1, not the department
        /// being sent.
        /// </summary>
        [Fact]
        public void OrganizationMessagesCarryTheHospitalOfTheOperator()
        {
            Call("AddOrganizationRequest", "deptId", "O" + id, "deptName", "儿科");
            Assert.Equal("科室O" + id + "已修改", AckText(Call("UpdateOrganizationRequest", "deptId", "O" + id, "deptName", "小儿科")));

            XElement dept = Found(Call("OrganizationDetailQuery", "queryDeptId", "O" + id)).Single();
            Assert.Equal("小儿科", (string)Code(dept, "subject1").Descendants(V3 + "name").First());
            Assert.Equal("A01", (string)Code(dept, "affiliatedPrincipalOrganization").Element(V3 + "id").Attribute("extension"));
            Assert.Equal("内科", (string)Code(dept, "representedOrganization").Element(V3 + "name"));
        }

        /// <summary>
        /// Names containing &amp; must come back unchanged after both add and update, and the
        /// detail record is a PRPM_IN403010UV01.
        /// </summary>
        [Fact]
        public void OrganizationMessagesCarryADepartmentNameWithAnAmpersand()
        {
            Assert.Equal("科室O" + id + "已登记", AckText(Call("AddOrganizationRequest", "deptId", "O" + id, "deptName", "耳鼻喉&头颈外科")));
            Assert.Equal("科室O" + id + "已修改", AckText(Call("UpdateOrganizationRequest", "deptId", "O" + id, "deptName", "妇产科&产房")));

            XElement dept = Found(Call("OrganizationDetailQuery", "queryDeptId", "O" + id)).Single();
            Assert.Equal("PRPM_IN403010UV01", dept.Name.LocalName);
            Assert.Equal("妇产科&产房", (string)Code(dept, "subject1").Descendants(V3 + "name").First());
        }

        /// <summary>
        /// OrderType 1 and MedicationUse 2 map through seed types 7 and 8 to 药品类医嘱 and 口服, and
        /// OrderDocId 101 resolves to the operator's name. A query with OrderType 2, which the test
        /// name calls an inpatient query, still finds the order. The receiver and sender ids must
        /// carry LIS and HIS in that order.
        /// </summary>
        [Fact]
        public void AddActOrderNamesTheOrderingDoctorAndAnInpatientQueryFindsIt()
        {
            Call("AddActOrder", "OrderId", "M" + id, "OrderType", "1", "OrderName", "阿莫西林", "MedicationUse", "2", "OrderDocId", "101", "ReceiverId", "LIS", "SenderId", "HIS");

            XElement order = Found(Call("ActOrderQuery", "OrderId", "M" + id, "OrderType", "2")).Single();
            Assert.Equal("张三", (string)Code(order, "assignedPerson").Element(V3 + "name"));
            Assert.Equal("口服", (string)Code(order, "routeCode").Attribute("displayName"));
            Assert.Equal("药品类医嘱", (string)Code(order, "substanceAdministrationRequest").Element(V3 + "code").Attribute("displayName"));
            Assert.Equal(new[] { "LIS", "HIS" }, new[] { "receiver", "sender" }.Select(n => (string)Code(order, n).Descendants(V3 + "id").Single().Attribute("extension")));
        }

        /// <summary>
        /// InPatType 1 maps through seed type 9 to 门诊 and RegisterDeptId D2 to 外科, while the
        /// hospital code A01 comes from the operator.
        /// </summary>
        [Fact]
        public void AmbulatoryEncounterStartedNamesTheDepartmentAndHospital()
        {
            Call("AmbulatoryEncounterStarted", "RegisterId", "R" + id, "InPatType", "1", "RegisterDeptId", "D2");

            XElement encounter = Found(Call("FindAmbulatoryEncountersQuery", "RegisterId", "R" + id)).Single();
            Assert.Equal("门诊", (string)Code(encounter, "encounterEvent").Element(V3 + "code").Attribute("displayName"));
            Assert.Equal("外科", (string)Code(encounter, "location").Descendants(V3 + "name").First());
            Assert.Equal("A01", (string)Code(encounter, "serviceProviderOrganization").Element(V3 + "id").Attribute("extension"));
        }

        /// <summary>
        /// Pointing every USERS_SYS row at H9, which has no HOSPITALS row, makes the service answer
        /// with the hospital error.
        /// </summary>
        [Fact]
        public void AmbulatoryEncounterStartedWithoutTheOperatorsHospitalAnswersTheError()
        {
            Exec("UPDATE USERS_SYS SET HOSPITAL_ID = 'H9'");
            Assert.Equal("无法获取医院相关信息！", Error(Call("AmbulatoryEncounterStarted", "RegisterId", "R" + id, "RegisterDeptId", "D2")));
        }

        /// <summary>
        /// Seeds inpatient 7 with outpatient 70 and card C0070, plus a discharge row with diagnosis
        /// 5. Completing the started encounter sends the card number as patient id, the inpatient
        /// name, and the stored J18.900 as J18.9. Switching the discharge diagnosis to 6 (code
        /// Z99.999) makes the next completion send 其他咨询 as the diagnosis display name, read back
        /// here through the started-encounter query.
        /// </summary>
        [Fact]
        public void InpatientEncounterCompletedSendsTheDischargeCardAndTheIcd10Diagnosis()
        {
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, OUT_PAT_ID, IN_PAT_NAME) VALUES (7, 70, '钱七')");
            Exec("INSERT INTO OUT_CARDS (OUT_CARD_ID, OUT_CARD_NO, OUT_PAT_ID) VALUES (1, 'C0070', 70)");
            Exec("INSERT INTO DIAGNOSIS (DIAGNOSIS_ID, DIAGNOSIS_CODE, DIAGNOSIS_NAME) VALUES (5, 'J18.900', '肺炎'), (6, 'Z99.999', '本院自拟诊断')");
            Exec("INSERT INTO PAT_OUT_HOSPITAL (PAT_IN_HOS_ID, IN_PAT_ID, PAT_IN_TIME, PAT_LEAVE_DIAGNOSE_ID) VALUES (1, 7, '2024-01-01 08:00:00', 5)");
            // The encounter must exist before completion, which then answers 已修改.
            Call("InpatientEncounterStarted", "PatInHosCode", "Z" + id, "CardCode", "C0070", "PatInHosDeptId", "D1");

            Assert.Equal("就诊Z" + id + "已修改", AckText(Call("InpatientEncounterCompleted", "PatInHosCode", "Z" + id, "InPatId", "7", "InPatType", "1")));
            XElement encounter = Found(Call("FindEncountersCompletedQuery", "patInHosId", "Z" + id)).Single();
            Assert.Equal("C0070", (string)Code(encounter, "patient").Element(V3 + "id").Attribute("extension"));
            Assert.Equal("钱七", (string)Code(encounter, "patientPerson").Element(V3 + "name"));
            Assert.Equal("J18.9", (string)Code(encounter, "observationDx").Element(V3 + "code").Attribute("code"));

            Exec("UPDATE PAT_OUT_HOSPITAL SET PAT_LEAVE_DIAGNOSE_ID = 6");
            Call("InpatientEncounterCompleted", "PatInHosCode", "Z" + id, "InPatId", "7");
            encounter = Found(Call("FindEncountersStartedQuery", "PatInHosId", "Z" + id)).Single();
            Assert.Equal("其他咨询", (string)Code(encounter, "observationDx").Element(V3 + "code").Attribute("displayName"));
        }

        /// <summary>
        /// The encounter id appears in the acknowledgement itself, not only in the found record.
        /// Department D1 becomes 内科, InPatType 1 becomes 门诊, and doctor 101 becomes the attender. A
        /// second start with the same PatInHosCode fails with 已存在.
        /// </summary>
        [Fact]
        public void InpatientEncounterStartedNamesTheWardDepartmentAndAFinishedOneCannotStartAgain()
        {
            Call("InpatientEncounterStarted", "PatInHosCode", "Y" + id, "InPatName", "孙八", "PatInHosDeptId", "D1", "InPatType", "1", "PatInChargeDocId", "101");

            string answer = Call("FindEncountersStartedQuery", "PatInHosId", "Y" + id);
            Assert.Equal("Y" + id, (string)Code(Ack(answer), "encounterId").Element(V3 + "value").Attribute("extension"));
            XElement encounter = Found(answer).Single();
            Assert.Equal("内科", (string)Code(encounter, "location").Descendants(V3 + "name").First());
            Assert.Equal("门诊", (string)Code(encounter, "encounterEvent").Element(V3 + "code").Attribute("displayName"));
            Assert.Equal("张三", (string)Code(encounter, "attender").Descendants(V3 + "name").First());
            Assert.Equal("就诊Y" + id + "已存在", Error(Call("InpatientEncounterStarted", "PatInHosCode", "Y" + id)));
        }

        /// <summary>
        /// A second settlement with the same CareEventID fails with 已存在.
        /// </summary>
        [Fact]
        public void OutpatientSettlementAddIsTakenOncePerEncounter()
        {
            Assert.Equal("结算S" + id + "已登记", AckText(Call("OutpatientSettlementAdd", "CareEventID", "S" + id, "OutAccount", "12.50")));
            Assert.Equal("结算S" + id + "已存在", Error(Call("OutpatientSettlementAdd", "CareEventID", "S" + id, "OutAccount", "12.50")));
        }

        /// <summary>
        /// Both document actions are acknowledged with the message uId (id plus the action name).
        /// The log row is found under ProvideAndRegisterDocumentSet_Simple, not under the action
        /// name.
        /// </summary>
        [Fact]
        public void ProvideAndRegisterDocumentSetSendsTheMessageAsItsBase64Content()
        {
            Assert.Equal("文档" + id + "-ProvideAndRegisterDocumentSet-b已登记", AckText(Call("ProvideAndRegisterDocumentSet-b", "PatName", "王五")));
            Assert.Equal("文档" + id + "-ProvideAndRegisterDocumentSet-b-cf已登记", AckText(Call("ProvideAndRegisterDocumentSet-b-cf")));
            Assert.Contains("AA", (string)Rows("SELECT LOG_TEXT FROM HL_HT_LOG WHERE LOG_SOURCE = 'ProvideAndRegisterDocumentSet_Simple-ServiceforHuLianHuTong'")[0][0]);
        }

        /// <summary>
        /// Adds, updates, then selects the card by outPatCode with CardType ALL. The record carries
        /// the updated name, and the single child of its gender element holds the standard name 男性
        /// in a value attribute.
        /// </summary>
        [Fact]
        public void VisitingCardMessagesRegisterChangeAndFindTheCard()
        {
            Call("VisitingCardInfoAdd", "outPatId", "V" + id, "PatName", "周九", "Sex", "1");
            Assert.Equal("就诊卡V" + id + "已修改", AckText(Call("VisitingCardInfoUpdate", "outPatId", "V" + id, "PatName", "周十", "Sex", "1")));

            XElement card = Found(Call("VisitingCardInfoSelect", "outPatCode", "V" + id, "CardType", "ALL")).Single();
            Assert.Equal("PRPA_IN201314UV02", card.Name.LocalName);
            Assert.Contains("周十", card.ToString());
            Assert.Equal("男性", (string)Code(card, "administrativeGenderCode").Elements().Single().Attribute("value"));
        }

        /// <summary>
        /// Doctor 101 resolves to the ID-card number of its user row and ResourceSlotprofession D2
        /// to 外科. The updated total 20 appears as a quoted attribute value.
        /// </summary>
        [Fact]
        public void SourceSchedulingMessagesCarryTheDoctorsIdCardFromTheDatabase()
        {
            Call("SourceSchedulingInsert", "ResourceSlotid", "W" + id, "ResourceSlotprofession", "D2", "IdentifiedEntityid", "101", "ResourceSlottotalNumber", "30");
            Assert.Equal("排班W" + id + "已修改", AckText(Call("SourceSchedulingUpdate", "ResourceSlotid", "W" + id, "ResourceSlotprofession", "D2",
                "IdentifiedEntityid", "101", "ResourceSlottotalNumber", "20")));

            string schedule = Found(Call("SourceSchedulingSelect", "ScheduleIdvalueitem", "W" + id, "EmployeeIdvalueitem", "101")).Single().ToString();
            Assert.Contains("440101198001011234", schedule);
            Assert.Contains("外科", schedule);
            Assert.Contains("\"20\"", schedule);
        }

        /// <summary>
        /// Inpatient 8 supplies the ID-card number that the acknowledgement's patientId must carry.
        /// The updated transfer names ward W1 and the second location D2 by their database names.
        /// </summary>
        [Fact]
        public void InpatientTransferMessagesNameTheDepartmentsAndWards()
        {
            Exec("INSERT INTO IN_PATS (IN_PAT_ID, IN_PAT_NAME, PAT_IDCARD) VALUES (8, '吴十一', '440101197001011234')");
            Call("Inpatienttransferinsert", "encounterEventid", "T" + id, "serviceDeliveryLocationlocationiditem", "D1", "locatedEntityHasPartslocatedPlaceid", "W1");
            Assert.Equal("转诊T" + id + "已修改", AckText(Call("InpatienttransferUpdate", "encounterEventid", "T" + id, "serviceDeliveryLocationlocationiditem", "D1",
                "locatedEntityHasPartslocatedPlaceid", "W1", "location2locationid", "D2")));

            string answer = Call("InpatienttransferSelect", "CareEventIDValueItemExtension", "T" + id, "PatientIdValueItem", "8");
            string transfer = Found(answer).Single().ToString();
            Assert.Contains("内科一病区", transfer);
            Assert.Contains("外科", transfer);
            Assert.Contains("extension=\"440101197001011234\"", Code(Ack(answer), "patientId").ToString());
        }

        /// <summary>
        /// Checks the guards in order: empty message, empty action, then the operator. Moving row
        /// 101 to 103 makes the lookup fail, the next update restores 101 but voids it, and the
        /// last clears the void and points the hospital at H9. Each update depends on the state the
        /// previous one left. The hospital error is only checked to appear somewhere in the answer.
        /// </summary>
        [Fact]
        public void HIPMessageServerChecksTheInputAndTheOperator()
        {
            Assert.Equal("message参数为空", Error(service.HIPMessageServer("AddActOrder", "")));
            Assert.Equal("action参数为空", Error(service.HIPMessageServer("", "<data/>")));
            Exec("UPDATE USERS_SYS SET USER_SYS_ID = '103' WHERE USER_SYS_ID = '101'");
            Assert.Equal("获取工作人员系统账号信息模型失败！", Error(Call("AddActOrder")));
            Exec("UPDATE USERS_SYS SET USER_SYS_ID = '101', FLAG_INVALID = 1 WHERE USER_SYS_ID = '103'");
            Assert.Equal("工作人员系统账号信息已经作废！", Error(Call("AddActOrder")));
            Exec("UPDATE USERS_SYS SET FLAG_INVALID = 0, HOSPITAL_ID = 'H9'");
            Assert.Contains("无法获取医院相关信息！", Call("AddOrganizationRequest", "deptId", "O" + id));
        }

        /// <summary>
        /// 文档内容：诊断编码、剂量单位、医嘱项目内容照给的写，名称可带 &amp; 与 &lt;，签名与身份证号各一个
        /// </summary>
        [Fact]
        public void ClinicalDocumentsCarryTheirOwnDiagnosisDoseUnitAndOrderContent()
        {
            // The DTOs serialize themselves through ToString; parsing the result shows that the &
            // and < in the names were escaped.
            XElement herbal = XElement.Parse(new ClinicalDocument { WestDiagnosisCode = "J18.9", DosageUnit = "g", DrugName = "当归&川芎", PresDocName = "<张三>" }.ToString());
            XElement west = XElement.Parse(new ClinicalDocumentW { WestDiagnosisCode = "J18.9", DosageUnit = "g", DrugName = "阿莫西林<胶囊>" }.ToString());
            // Both document kinds must put the given diagnosis into the ICD-10 value and the given
            // unit into their single doseQuantity.
            foreach (XElement document in new[] { herbal, west })
            {
                Assert.Equal("J18.9", (string)document.Descendants(V3 + "value").First(v => (string)v.Attribute("codeSystemName") == "ICD-10").Attribute("code"));
                Assert.Equal("g", (string)document.Descendants(V3 + "doseQuantity").Single().Attribute("unit"));
            }
            Assert.Equal("当归&川芎", (string)herbal.Descendants(V3 + "manufacturedLabeledDrug").Single().Element(V3 + "name"));
            Assert.Single(herbal.Element(V3 + "legalAuthenticator").Elements(V3 + "signatureCode"));

            // Each array property gets four empty strings; OrderContent must appear as the text of
            // some value element.
            string[] four = { "", "", "", "" };
            XElement order = XElement.Parse(new POCD_MT000040 { OrderContent = "血常规", Age = four, Author = four, Participant = four, OrderCheck = four,
                OrderStop = four, OrderCancel = four, OrderExec = four }.ToString());
            Assert.Contains(order.Descendants(V3 + "value"), v => v.Value == "血常规");
            // IdentityId must appear exactly once as a v3 element under the request root,
            // alongside an empty Comments array and six null HospAddress entries.
            XElement request = XElement.Parse(new ProvideAndRegisterDocumentSetRequest { IdentityId = "440101199001011234", Comments = new string[0], HospAddress = new string[6] }.ToString());
            Assert.Equal("440101199001011234", (string)request.Elements(V3 + "IdentityId").Single());
        }
    }
}
