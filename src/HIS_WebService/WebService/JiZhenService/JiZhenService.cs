/*
 * Registers an existing outpatient as a new hospital admission from an XML request and answers
 * with an XML status string. ExecInPatsSaveJz reads the operator, outpatient ID and department
 * from the request. It builds the operator context in the inherited hisDataObj if that is still
 * null, and loads the outpatient row and the department's default ward. It then fills either fresh
 * inpatient and admission models or ones reused from the patient's previous stay, adjusting codes
 * and visit counts from ConfigIn settings. Ward limits are checked, a pre-save stored procedure
 * runs, and the record is added or edited. On success it posts a new-admission message and copies
 * any nucleic acid detection result.
 */
using System;
using System.Data;
using System.Text;
using ZYHISModel;
using ZYUtilTools;
using ZYHISDAL;
using ZYHISBLLComm;
using ZYHISBLLComm.Age;
using ZYHISBLLComm.Lis;
using ZYHISBLLZYGL;
using ZYHISBLLMZSK;
using ZYHISBLLZYGL.DAL;
using ZYHISBLLZYGL.COMM;
using ZYHISModel.IN;
using System.Xml;
using ZYHISBLLComm.Ris;
using ZYHISBLLComm.Reg;
using ZYHISBLLComm.OP;
using ZYHISBLLComm.Card;
using System.Linq;
using ZYHISBLLAdmin.DICT;
using System.Text.RegularExpressions;
using ZYHISBLLZYGL.REP;
using ZYHISBLLAdmin.Ent;
using RestSharp.Extensions.MonoHttp;
using ZYHISBLLMZYSZ.DICT;
using ZYHISBLLMZYSZ.DCT;

namespace HISWebService.JiZhenService
{
    /// <summary>
    /// hisDataObj is never declared here, so it comes from the AbstractBLL base and lives as long
    /// as this service instance. That is why the operator context set on one call carries over to
    /// later calls on the same instance.
    /// </summary>
    public class JiZhenService : AbstractBLL,IJiZhenService
    {
        /// <summary>
        /// Has an empty body and does nothing when called.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// Expects a root element with UserSysId, OutPatId and DeptId children. It returns a root
        /// element holding IsSuccess (1 or 0), Message and PatInHosCode. Every exception is caught
        /// and turned into the failure form, so callers get a string back instead of an exception.
        /// </summary>
        public string ExecInPatsSaveJz(string xmlStr)
        {
            // Used only to build the SystemUserBL below.
            ITransfer transfer = new Transfer();
            StringBuilder resultXml = new StringBuilder();
            // The declaration and the opening root tag are written first, so each exit path only
            // appends its three child elements and the closing tag.
            resultXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlStr);
                // SelectSingleNode returns null for a missing node, and reading InnerText on it
                // throws. The outer catch reports that as a failure message.
                string sysUserId = xmldoc.SelectSingleNode("/root/UserSysId").InnerText;
                SystemUser user = new SystemUser();
                ISystemUserBL userBL = new SystemUserBL(transfer, hisDataObj);
                // The operator is resolved only while hisDataObj is null. Once it is set, later
                // requests on this instance keep its UserSysId, DeptId and HospitalId and ignore
                // the UserSysId they send.
                if (hisDataObj == null)
                {
                    hisDataObj = new global::ZYHISModel.HISDataObj(global::HISWebService.LocDataBaseInfo.GetDataBaseNow());
                    hisDataObj.UserSysId = sysUserId;
                    user = userBL.GetSystemUserById(sysUserId);
                    if (user != null)
                    {
                        hisDataObj.DeptId = user.DeptId;
                        hisDataObj.HospitalId = user.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        // Aborts before anything is read or saved; the text becomes the Message
                        // element of the reply.
                        throw new Exception("未获取到操作人员信息");
                    }

                }
                ZYHISBLLZYGL.FaceIn facIn = new ZYHISBLLZYGL.FaceIn(hisDataObj);
                // Taken once so CreateTime, PatInTime and the extended record's times all share
                // one server instant.
                DateTime serverTime = hisDataObj.DateTimeNow;
                //入院基本参数
                ZYHISBLLComm.Out.AbstractOutPatBL outpatBll = new ZYHISBLLComm.Out.OutPatBL(hisDataObj);
                // Convert.ToDecimal throws on non-numeric text, which ends in the failure reply.
                decimal outPatID = Convert.ToDecimal(xmldoc.SelectSingleNode("/root/OutPatId").InnerText);
                // Row 0 of this table is the only source of demographics and contacts when a new
                // inpatient record has to be built.
                DataTable dtOutPat = outpatBll.LoadOutPatByOutPatIdNew(outPatID);//查询该患者出门诊信息
                if (dtOutPat == null || dtOutPat.Rows.Count == 0)
                {
                    throw new Exception("未获取到患者信息");
                }
                string docDeptId = xmldoc.SelectSingleNode("/root/DeptId").InnerText;
                ZYHISBLLComm.FaceWardsComm faceWardsComm = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                // The first row's WARD_ID becomes the admission ward, the extended record's ward
                // and the target of the admission message.
                DataSet wardDst = faceWardsComm.QueryWardSpecialInfoByDocDept(docDeptId, "");//默认病区WardSpecial
                if (wardDst == null || wardDst.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("未获取到入院科室信息");
                }

                InPats inpatModel = new InPats();//入院基本信息表
                ZYHISBLLComm.ParamInPats paramInPats = new ZYHISBLLComm.ParamInPats();
                PatInHosExtended patInHosExtendedModel = new PatInHosExtended();//入院扩展表
                PatInHospital patInModel = new PatInHospital();//入院登记表
                ZYHISBLLComm.FacePatComm faceIn = new ZYHISBLLComm.FacePatComm(hisDataObj);
                // -1 marks that no inpatient master record exists yet. It picks between the
                // new-patient branch and the readmission branch below.
                decimal InPatId = decimal.MinusOne;
                var inpatsBLL = new ZYHISBLLComm.InPatsBL(hisDataObj);
                InPats model = inpatsBLL.GetInPatsByOutPatId(outPatID);
                // An inpatient record already linked to this outpatient ID sends the request down
                // the readmission branch.
                if (model != null && InPatId == decimal.MinusOne)
                {
                    InPatId = model.InPatId;
                }
                string inPatHospitalCode = "";
                // First-admission branch: a new code is issued and every field is copied from the
                // outpatient row. int.Parse, decimal.Parse and ParseExact throw on empty or
                // malformed column text, which aborts the whole request.
                if (InPatId == decimal.MinusOne)
                {
                    inPatHospitalCode = facIn.GetInPatCodes("2");
                    inpatModel.OutPatId = outPatID;
                    inpatModel.InPatId = decimal.MinusOne;
                    inpatModel.InPatName = dtOutPat.Rows[0]["OutPatName"].ToString();
                    inpatModel.Sex = int.Parse(dtOutPat.Rows[0]["Sex"].ToString());
                    inpatModel.SexName = dtOutPat.Rows[0]["SexName"].ToString();
                    // The column's text must match "yyyy-MM-dd HH:mm:ss" exactly, otherwise
                    // ParseExact throws.
                    inpatModel.Birthdate = DateTime.ParseExact(dtOutPat.Rows[0]["Birthdate"].ToString(), "yyyy-MM-dd HH:mm:ss", null);
                    inpatModel.InputCode = dtOutPat.Rows[0]["InputCode"].ToString();
                    inpatModel.FullCode = dtOutPat.Rows[0]["FullCode"].ToString();
                    inpatModel.ChargeClassId = int.Parse(dtOutPat.Rows[0]["ChargeClassId"].ToString());
                    inpatModel.ProfessionId = int.Parse(dtOutPat.Rows[0]["ProfessionId"].ToString());
                    inpatModel.Marriage = dtOutPat.Rows[0]["Marry"].ToString();
                    inpatModel.IsInvalid = false;
                    inpatModel.InHosStatus = (int)InHosStatus.BeInHos;
                    inpatModel.PatientSourceClass = dtOutPat.Rows[0]["PatientSourceClass"].ToString();
                    inpatModel.AddressId = int.Parse(dtOutPat.Rows[0]["AddressId"].ToString());
                    inpatModel.ResidenceAddressId = -1;
                    inpatModel.CompanyId = int.Parse(dtOutPat.Rows[0]["CompanyId"].ToString());
                    inpatModel.CompanyPhone = "";
                    inpatModel.CompanyAddress = "";
                    inpatModel.Postcode = dtOutPat.Rows[0]["Postcode"].ToString();
                    inpatModel.Telphone = dtOutPat.Rows[0]["Telphone"].ToString();
                    inpatModel.HomeTel = dtOutPat.Rows[0]["HomeTel"].ToString();
                    inpatModel.PatIdcard = dtOutPat.Rows[0]["PatIdcard"].ToString();
                    inpatModel.CountryId = dtOutPat.Rows[0]["CountryId"].ToString();
                    inpatModel.ProvinceId = dtOutPat.Rows[0]["ProvinceId"].ToString();
                    inpatModel.CityId = dtOutPat.Rows[0]["CityId"].ToString();
                    inpatModel.TownId = dtOutPat.Rows[0]["TownId"].ToString();
                    inpatModel.NativePlaceId = decimal.Parse(dtOutPat.Rows[0]["NativePlaceId"].ToString());
                    inpatModel.NationId = int.Parse(dtOutPat.Rows[0]["NationId"].ToString());
                    inpatModel.CertNo = dtOutPat.Rows[0]["CertNo"].ToString();
                    inpatModel.CertId = int.Parse(dtOutPat.Rows[0]["CertId"].ToString());
                    inpatModel.SecProfessionId = int.Parse(dtOutPat.Rows[0]["SecProfessionId"].ToString());
                    inpatModel.NativeTownId = dtOutPat.Rows[0]["NativeTownId"].ToString();
                    inpatModel.CompanyProvinceId = "";
                    inpatModel.CompanyCityId = "";
                    inpatModel.CompanyTownId = "";
                    inpatModel.DadName = dtOutPat.Rows[0]["DadName"].ToString();
                    inpatModel.DadAge = int.Parse(dtOutPat.Rows[0]["DadAge"].ToString());
                    inpatModel.DadIdc = dtOutPat.Rows[0]["DadIdc"].ToString();
                    inpatModel.DadTelPhone = dtOutPat.Rows[0]["DadTelPhone"].ToString();
                    inpatModel.MomName = dtOutPat.Rows[0]["MomName"].ToString();
                    inpatModel.MomAge = int.Parse(dtOutPat.Rows[0]["MomAge"].ToString());
                    inpatModel.MomIdc = dtOutPat.Rows[0]["MomIdc"].ToString();
                    inpatModel.MomTelPhone = dtOutPat.Rows[0]["MomTelPhone"].ToString();
                    inpatModel.TreatTimes = 1;//治疗次数
                    // The same freshly issued code serves as both the admission code and the
                    // clinical record code.
                    patInModel.PatInHosCode = inPatHospitalCode;
                    patInModel.HospitalId = hisDataObj.HospitalId;
                    patInModel.ClinicalRecordCode = inPatHospitalCode;
                    patInModel.OutCode = "";

                    patInModel.CreateTime = serverTime;
                    patInModel.BedId = decimal.MinusOne;
                    patInModel.Linkman = dtOutPat.Rows[0]["PatContacts"].ToString();
                    // Contact name, contact address, relationship, introducer and guarantor name
                    // are each cleaned with DelSpecialCharFromString after being read.
                    patInModel.Linkman = StringHelper.DelSpecialCharFromString(patInModel.Linkman);
                    patInModel.LinkmanAddress = dtOutPat.Rows[0]["PatContactsAddressName"].ToString();
                    patInModel.LinkmanAddress = StringHelper.DelSpecialCharFromString(patInModel.LinkmanAddress);
                    patInModel.LinkmanPhone = dtOutPat.Rows[0]["PatContactsTelPhone"].ToString();
                    patInModel.RelationshipName = dtOutPat.Rows[0]["PatContactsRelationName"].ToString();
                    patInModel.RelationshipName = StringHelper.DelSpecialCharFromString(patInModel.RelationshipName);
                    patInModel.IntroducerId = "";
                    patInModel.IntroducerId = StringHelper.DelSpecialCharFromString(patInModel.IntroducerId);
                    patInModel.IntroducerSysId = "-1";
                    patInModel.IntroducerPhone = "";
                    patInModel.QuaranteeId = "";
                    patInModel.QuaranteeName = "";
                    patInModel.QuaranteeName = StringHelper.DelSpecialCharFromString(patInModel.QuaranteeName);
                    patInModel.QuaranteeGetInfo = "";
                    patInModel.QuaranteeRelationship = "";
                    patInModel.PatInStatus = (int)PatInStatus.Normal;
                    patInModel.PatInHosStatus = (int)PatInHosStatusEmun.InHospital;
                    patInModel.PatInBedStatus = (int)BedStatus.NotInBed;
                    patInModel.PatStatus = (int)PatStatus.InHospitalApply;
                    patInModel.PatientSourceClass = dtOutPat.Rows[0]["PatientSourceClass"].ToString();//病人来源
                    string patOutDiagnoseId = "-1";
                    string patMainDiagnoseId = "-1";
                    // Both diagnosis IDs start at -1, parsed from the strings just above.
                    patInModel.PatOutDiagnoseId = decimal.Parse(patOutDiagnoseId);
                    patInModel.PatMainDiagnoseId = decimal.Parse(patMainDiagnoseId);
                    patInModel.PatOutDiagnoseName = "";

                    patInModel.PatInTime = serverTime;
                    patInModel.PatInChargeDocId = "";
                    patInModel.AidDocId = "";
                    patInModel.PatWardId = wardDst.Tables[0].Rows[0]["WARD_ID"].ToString();
                    patInModel.PatClinicId = docDeptId;
                    patInModel.PatMotherId = 0;
                    patInModel.OperatorId = hisDataObj.UserSysId;
                    patInModel.OperatorDeptId = hisDataObj.DeptId;
                    patInModel.OutDocId = "";

                    patInModel.OutOperatorId = "";
                    patInModel.OutOperatorDeptId = "";
                    patInModel.PatInTimeSys = hisDataObj.DateTimeNow;
                    //新生儿入院登记添加胎次
                    string IsBirthTimesWriteZero = ConfigIn.GetConfigValueForValue("BirthTimes", "IsBirthTimesWriteZero");
                    patInModel.BirthTimes = 0;
                    //获取患者年龄
                    patInModel.PatAge = AgeHelper.GetAge("", inpatModel.Birthdate, patInModel.PatInTime, 0, 9999);
                    //是否隐藏年龄单位为0部分
                    string hideZeroSubunits = ConfigIn.GetConfigValueForValue("ZyAgeConfig", "HideZeroSubunits");
                    // Trims a trailing zero-valued age part when the HideZeroSubunits setting is
                    // "1". Only the last '0' is considered, and never one at index 0. It is cut
                    // only when the characters on both sides of it are non-digits, and everything
                    // from that '0' on is dropped. For example, "2岁0月" has its last '0' at index 2
                    // between two non-digits, so it becomes "2岁". In "10岁" the '0' follows a
                    // digit, so it stays.
                    if (hideZeroSubunits == "1" && patInModel.PatAge.LastIndexOf("0") > -1 && patInModel.PatAge.LastIndexOf("0") != 0)
                    {

                        if (!Regex.Match(patInModel.PatAge[patInModel.PatAge.LastIndexOf("0") - 1].ToString(), @"^\d+$").Success && !Regex.Match(patInModel.PatAge[patInModel.PatAge.LastIndexOf("0") + 1].ToString(), @"^\d+$").Success)
                        {
                            patInModel.PatAge = patInModel.PatAge.Substring(0, patInModel.PatAge.LastIndexOf("0"));
                        }
                    }
                    patInModel.PatInDemo1 = "";
                    patInModel.PatInDemo2 = "";
                    patInModel.PatInDemo3 = "";
                    // The admission record takes the same charge class as the inpatient record;
                    // the prepay limit lookup below also uses it.
                    patInModel.ChargeClassId = inpatModel.ChargeClassId;
                    // A first admission always starts its readmission count at 1.
                    patInModel.PatAgainInTimes = 1;
                    patInModel.SingleDiseaseDictId = -1;
                    patInModel.PatTypeId = Convert.ToInt32(dtOutPat.Rows[0]["PatTypeId"].ToString());
                    patInModel.InsuranceCategory = -1;
                    patInModel.ContactProvinceId = "";
                    patInModel.ContactCityId = "";
                    patInModel.ContactTownId = "";
                }
                else
                {
                    // Readmission branch: a patient who already has an in-hospital admission is
                    // rejected before anything changes.
                    if (facIn.GetInHospitalCount(InPatId) > 0)
                    {
                        throw new Exception("该患者已经在院，不能重复办理入院！");
                    }
                    // Fetches the previous admission code and that admission's full data. Row 0 of
                    // the first table later supplies PAT_IN_HOS_ID.
                    inPatHospitalCode = inpatsBLL.GetInPatHosCodeByOutPatID(outPatID);
                    DataSet dstOuthospital = inpatsBLL.GetPatAllInfoByCode(inPatHospitalCode, decimal.MinusOne);
                    string GetHosCodeTime = ConfigIn.GetConfigValueForValue("PatInHosCode", "GetHosCodeTime");
                    string IsGtzero = "0";
                    // When a GetHosCodeTime cutoff is configured and no previous admission has
                    // PAT_IN_TIME after it, a new code will be issued. For example, if all earlier
                    // stays fall before the cutoff, IsGtzero becomes "1".
                    if (!string.IsNullOrEmpty(GetHosCodeTime))
                    {
                        if (dstOuthospital.Tables[0].Select("PAT_IN_TIME>'" + GetHosCodeTime + "'").Length == 0)
                        {
                            IsGtzero = "1";
                        }
                    }
                    string AutoGetId = ConfigIn.GetConfigValueForValue("PatInHosCode", "AutoGetId");
                    // Checked in order: AutoGetId "1" always issues a new code, then the cutoff
                    // rule. Only if neither applies is the yearly-count rule tried. If all three
                    // fail, the previous code is kept.
                    if (AutoGetId == "1") //设置病案号自动取号取号
                    {
                        inPatHospitalCode = facIn.GetInPatCodes("2");
                    }
                    else if (IsGtzero == "1") //设置取号时间点自动取号
                    {
                        inPatHospitalCode = facIn.GetInPatCodes("2");
                    }
                    else //设置最大入院次数自动取号
                    {
                        string IsOpenCheckInAmount = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsOpenCheckInAmount");
                        string IsShowHint = ConfigIn.GetConfigValueForValue("PatInHosCode", "IsShowHint");
                        // Counts this patient's admissions from January 1 of the current server
                        // year up to now.
                        decimal patInTimes = inpatsBLL.GetPatInTimes(InPatId, 1, Convert.ToDateTime(hisDataObj.DateTimeNow.Year.ToString() + "-01-01"), hisDataObj.DateTimeNow);
                        //判断今年入院次数和设置的值
                        if (IsShowHint == "1" && Convert.ToDecimal(IsOpenCheckInAmount) < patInTimes)
                        {
                            inPatHospitalCode = facIn.GetInPatCodes("2");
                        }
                    }

                    // The previous admission record becomes the base of the new one. Any field not
                    // reset below, such as contact details, carries over unchanged.
                    PatInHospital Phmodel = facIn.GetPatOutHospital(Convert.ToDecimal(dstOuthospital.Tables[0].Rows[0]["PAT_IN_HOS_ID"]));
                    // The stored inpatient record replaces the empty model, so demographics come
                    // from it rather than from the current outpatient row.
                    inpatModel = model;
                    inpatModel.IsInvalid = false;
                    inpatModel.InHosStatus = (int)InHosStatus.BeInHos;

                    // TreatTimes becomes one more than the larger of two counts. Which counts are
                    // used depends on IsGetTreattimesByInPats.
                    if (inpatModel.InPatId <= decimal.MinusOne)
                    {

                        inpatModel.TreatTimes = 1;//治疗次数
                    }
                    else
                    {
                        //增加通过ConfigIn表config _item=InHospitalConfig  config_code=IsGetTreattimesByInPats 配置查询inpats的治疗次数
                        string IsGetTreattimesByInPats = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsGetTreattimesByInPats");
                        if (IsGetTreattimesByInPats == "1")
                        {
                            InPats tempinpatModel = faceIn.GetInPats(inpatModel.InPatId);
                            int i = facIn.GetOutHospitalCount(inpatModel.InPatId);
                            int j = tempinpatModel.TreatTimes;
                            // For example, 2 discharges with stored TreatTimes 3 gives 4, and 5
                            // discharges with stored TreatTimes 3 gives 6.
                            if (i >= j)
                            {
                                inpatModel.TreatTimes = i + 1;
                            }
                            else
                            {
                                inpatModel.TreatTimes = j + 1;
                            }
                        }
                        else   //根据配置看实际次数还是设置的次数最大
                        {

                            // In this mode the discharge count is compared with the change-log
                            // count instead of the stored TreatTimes.
                            int outHospitalCount = facIn.GetOutHospitalCount(inpatModel.InPatId);
                            int inPatChangeLog = facIn.GetInPatChangeLog(inpatModel.InPatId);
                            if (outHospitalCount >= inPatChangeLog)
                            {
                                inpatModel.TreatTimes = outHospitalCount + 1;
                            }
                            else
                            {
                                inpatModel.TreatTimes = inPatChangeLog + 1;
                            }
                        }
                    }
                    patInModel = Phmodel;
                    patInModel.PatOutDiagnoseId = decimal.MinusOne;
                    patInModel.PatMainDiagnoseId = decimal.MinusOne;
                    patInModel.PatOutDiagnoseName = "";

                    // Assigned before the readmission counts below, so those counts are looked up
                    // under the code chosen above, which may be newly issued.
                    patInModel.PatInHosCode = inPatHospitalCode;
                    patInModel.HospitalId = hisDataObj.HospitalId;
                    patInModel.ClinicalRecordCode = inPatHospitalCode;
                    patInModel.OutCode = "";

                    patInModel.CreateTime = serverTime;
                    patInModel.BedId = decimal.MinusOne;//入院没有病床的
                    // Only these two carried-over fields are cleaned again; the other contact
                    // fields keep the previous record's values as stored.
                    patInModel.IntroducerId = StringHelper.DelSpecialCharFromString(patInModel.IntroducerId);
                    patInModel.QuaranteeName = StringHelper.DelSpecialCharFromString(patInModel.QuaranteeName);
                    patInModel.QuaranteeGetInfo = "";
                    patInModel.QuaranteeRelationship = "";
                    patInModel.PatInStatus = (int)PatInStatus.Normal;
                    patInModel.PatInHosStatus = (int)PatInHosStatusEmun.InHospital;
                    patInModel.PatInBedStatus = (int)BedStatus.NotInBed;
                    patInModel.PatStatus = (int)PatStatus.InHospitalApply;
                    patInModel.PatOutDiagnoseId = decimal.MinusOne;
                    patInModel.PatMainDiagnoseId = decimal.MinusOne;
                    patInModel.PatOutDiagnoseName = "";

                    patInModel.PatInTime = serverTime;
                    patInModel.PatInChargeDocId = "";
                    patInModel.AidDocId = "";
                    patInModel.PatWardId = wardDst.Tables[0].Rows[0]["WARD_ID"].ToString();
                    patInModel.PatClinicId = docDeptId;
                    patInModel.PatMotherId = 0;
                    patInModel.OperatorId = hisDataObj.UserSysId;
                    patInModel.OperatorDeptId = hisDataObj.DeptId;
                    patInModel.OutDocId = "";

                    patInModel.OutOperatorId = "";
                    patInModel.OutOperatorDeptId = "";
                    patInModel.PatInTimeSys = hisDataObj.DateTimeNow;

                    // Reset to 0 for every admission on this path.
                    patInModel.BirthTimes = 0;

                    //获取患者年龄
                    patInModel.PatAge = AgeHelper.GetAge("", inpatModel.Birthdate, patInModel.PatInTime, 0, 9999);
                    //是否隐藏年龄单位为0部分
                    string hideZeroSubunits = ConfigIn.GetConfigValueForValue("ZyAgeConfig", "HideZeroSubunits");
                    // Same zero-part trimming as in the first-admission branch; see the example
                    // there.
                    if (hideZeroSubunits == "1" && patInModel.PatAge.LastIndexOf("0") > -1 && patInModel.PatAge.LastIndexOf("0") != 0)
                    {

                        if (!Regex.Match(patInModel.PatAge[patInModel.PatAge.LastIndexOf("0") - 1].ToString(), @"^\d+$").Success && !Regex.Match(patInModel.PatAge[patInModel.PatAge.LastIndexOf("0") + 1].ToString(), @"^\d+$").Success)
                        {
                            patInModel.PatAge = patInModel.PatAge.Substring(0, patInModel.PatAge.LastIndexOf("0"));
                        }
                    }
                    patInModel.ChargeClassId = inpatModel.ChargeClassId;
                    // PatAgainInTimes counts stays under the admission code, unlike TreatTimes,
                    // which is counted per inpatient ID.
                    if (inpatModel.InPatId <= decimal.MinusOne)
                    {
                        patInModel.PatAgainInTimes = 1;
                    }
                    else
                    {
                        // Only the exact value "0" uses discharges + 1. Any other value, including
                        // empty, takes the larger of the discharge and log counts. For example, 3
                        // discharges and 4 log entries give 5.
                        string IsGetTreattimesByLog = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsGetTreattimesByLog");
                        //增加通过ConfigIn表config _item=InHospitalConfig  config_code=IsGetTreattimesByInPats 配置查询inpats的治疗次数
                        string IsGetTreattimesByInPats = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsGetTreattimesByInPats");
                        if (IsGetTreattimesByInPats == "1")
                        {
                            InPats tempinpatModel = faceIn.GetInPats(inpatModel.InPatId);
                            // Counted by admission code, not by inpatient ID as in the TreatTimes
                            // block above.
                            int i = facIn.GetOutHospitalCount(patInModel.PatInHosCode);
                            int j = tempinpatModel.TreatTimes;
                            if (i >= j)
                            {
                                patInModel.PatAgainInTimes = i + 1;
                            }
                            else
                            {
                                patInModel.PatAgainInTimes = j + 1;
                            }
                        }
                        else
                        {
                            if (IsGetTreattimesByLog == "0")
                            {
                                patInModel.PatAgainInTimes = facIn.GetOutHospitalCount(patInModel.PatInHosCode) + 1;
                            }
                            else
                            {
                                int outHospitalCount = facIn.GetOutHospitalCount(patInModel.PatInHosCode);
                                int inPatInHospitalLog = facIn.GetPatInHospitalLog(patInModel.PatInHosCode);
                                if (outHospitalCount >= inPatInHospitalLog)
                                {
                                    patInModel.PatAgainInTimes = outHospitalCount + 1;
                                }
                                else
                                {
                                    patInModel.PatAgainInTimes = inPatInHospitalLog + 1;
                                }
                            }
                        }


                    }



                }

                // The extended record is built the same way for both branches, starting with no
                // transfer, an unlocked settlement, zero totals and all times at serverTime.
                patInHosExtendedModel.InsuranceType = 1;
                patInHosExtendedModel.InsuranceNo = "";
                patInHosExtendedModel.PatAdtStatus = (int)PatAdtStatus.NOTShift;
                patInHosExtendedModel.PatSettleStatus = (int)PatSettleStatusEmun.NotLock;
                patInHosExtendedModel.PatSettleTimes = 0;
                patInHosExtendedModel.PatLeaveDiagnoseId = 0;
                patInHosExtendedModel.PatLeaveStatus = "";
                patInHosExtendedModel.PatLeaveStatusId = -1;
                patInHosExtendedModel.PatLeaveOrderLeaveTime = serverTime;
                patInHosExtendedModel.PatLeaveSettleTime = serverTime;
                patInHosExtendedModel.PatInDeptTime = serverTime;
                patInHosExtendedModel.LastSettleTime = serverTime;

                patInHosExtendedModel.TotalPrepay = 0;
                patInHosExtendedModel.TotalPreferAmount = 0;
                patInHosExtendedModel.IsContract = false;
                patInHosExtendedModel.FlageShelve = false;
                patInHosExtendedModel.PatInClinicId = docDeptId;
                // The string starts empty, so the limit is always taken from
                // GetPrepayLimitBySysConfig using the ward, charge class and guarantor set above.
                string tmpSetPrepayLimit = "";
                if (tmpSetPrepayLimit.Trim() == "")
                {
                    ParamPrepayLimit ppl = new ParamPrepayLimit();
                    ppl.WardId = patInModel.PatWardId;
                    ppl.ChargeClassId = inpatModel.ChargeClassId;
                    ppl.QuaranteeId = patInModel.QuaranteeId;
                    tmpSetPrepayLimit = faceIn.GetPrepayLimitBySysConfig(ppl).ToString();
                }
                patInHosExtendedModel.PrepayLimit = decimal.Parse(tmpSetPrepayLimit);//不会为空 有默认
                patInHosExtendedModel.PrepayLeft = 0;
                patInHosExtendedModel.PatCondition = (int)Condition.Nomal;
                string NursingClassId = ConfigIn.GetConfigValueForValue("InHospitalDefaultPatInfoSetting", "NursingClassId");//获取患者护理级别 默认对应HIS系统的默认设置  如果系统参数为空   默认2
                // An empty setting falls back to nursing class 2; non-numeric text makes
                // Convert.ToInt32 throw.
                if (NursingClassId == "")
                {
                    NursingClassId = "2";
                }
                int tmpNursingClassId = Convert.ToInt32(NursingClassId);

                patInHosExtendedModel.NursingClass = tmpNursingClassId;
                patInHosExtendedModel.TotalCosts = 0;
                // Matches patInModel.PatWardId, since both come from the same default ward row.
                patInHosExtendedModel.PatInWardId = wardDst.Tables[0].Rows[0]["WARD_ID"].ToString();
                //检查病区性别，是否可以住院
                ZYHISBLLComm.FaceWardsComm face = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                WardSpecial ws = new WardSpecial();
                ws = face.SelectWardSpecial(patInModel.PatWardId);
                // A ward without a WardSpecial record skips both the sex and age checks.
                if (ws != null)
                {
                    string resultStr = "";
                    // A SexLimit of -1 admits any sex; any other value must equal the patient's
                    // Sex, compared as strings.
                    if (ws.SexLimit.ToString() != "-1" && inpatModel.Sex.ToString() != ws.SexLimit.ToString())
                    {
                        throw new Exception("该患者不可以到该病区进行入院治疗！");
                    }
                    // Age is measured at the current server time. The limit applies only when the
                    // text ends in the years unit "岁": "70岁" against an AgeLimit of 65 throws.
                    // Ages ending in any other unit pass.
                    string age = AgeHelper.GetAge("-1", inpatModel.Birthdate, hisDataObj.DateTimeNow, 0, 9999);
                    string lastUnit = age.Substring(age.Length - 1, 1);
                    age = age.Replace("岁", "");
                    if (lastUnit == "岁" && int.Parse(age) > ws.AgeLimit)
                    {
                        throw new Exception("大于" + ws.AgeLimit.ToString() + "岁患者,不可以到该病区进行入院治疗！");
                    }
                }


                //给入院登记类赋值并执行SaveChange方法，如果已经存在则执行UpdateChanges
                paramInPats.InPatsModel = inpatModel;
                // No bed record is passed, matching BedId -1 and the not-in-bed status set
                // earlier.
                paramInPats.PatInHospitalModel = patInModel;
                paramInPats.PatInHosExtendedModel = patInHosExtendedModel;
                paramInPats.bedUseRecordModel = null;
                //尝试执行入院存储过程
                ZYHISBLLZYGL.COMM.InStoredExecBL insSql = new ZYHISBLLZYGL.COMM.InStoredExecBL(hisDataObj);
                string errMess = "";
                string rst = "";
                // This hook runs before the save. Any result other than "ok" aborts with its
                // errMess, and nothing has been written by this method at that point.
                rst = insSql.RunStoreBeforeZYSavePatInHos(hisDataObj.UserSysId, inpatModel.OutPatId, inpatModel.PatIdcard, inpatModel.InPatName, patInModel.PatInHosCode, patInModel.PatWardId, patInModel.PatClinicId, out errMess);
                if (rst != "ok")
                {
                    throw new Exception(errMess);
                }
                //添加时判断，如果存在带别的修改
                string BackValue = "";
                // An InPatId of -1 means the first-admission branch ran, so a new record is added.
                // Otherwise the existing inpatient is saved through the edit path.
                if (inpatModel.InPatId == decimal.MinusOne)
                {
                    rst = facIn.AddNewInPats(paramInPats, false, out BackValue, -1);
                }
                else
                {
                    rst = facIn.AddNewInPatsByEdit(paramInPats, false, out BackValue);
                }

                string IsOpenBedShare = ConfigHsz.GetConfigValueForValue("BedShareConfig", "IsOpenBedShare");//开启床位拼床模式
                #region//添加新入院患者消息发送
                // An empty rst from either save call is treated as success. Only then are the
                // message and detection copy attempted.
                if (rst == "")//如果保存成功了
                {
                    ZYHISBLLComm.DICT.CustomDictBL cusbl = new ZYHISBLLComm.DICT.CustomDictBL(hisDataObj);
                    ZYHISBLLComm.DepartmentBL deptBL = new ZYHISBLLComm.DepartmentBL(hisDataObj);
                    FaceMessage fm = new FaceMessage(hisDataObj);
                    ZYHISModel.COMM.MessageRecord msgRecord = new ZYHISModel.COMM.MessageRecord();
                    msgRecord.CreateTime = hisDataObj.DateTimeNow;
                    msgRecord.DeptId = patInModel.PatWardId;
                    msgRecord.MessageClassId = (int)ZYUtilTools.MsgClass.InPats;
                    // Looks up the clinic department name and the sex dictionary name. An
                    // exception here reaches the outer catch and gives IsSuccess 0 even though the
                    // save call has already returned.
                    msgRecord.MessageContent = "有《" + deptBL.GetDepartmentById(paramInPats.PatInHosExtendedModel.PatInClinicId).DeptName + "》新入院患者：" + inpatModel.InPatName + ",性别：" + ((AbstractBLL)cusbl).GetDict((HisDictType.Sex)).SelectSingleDictById(inpatModel.Sex).Name;
                    // Packs the admission and inpatient IDs read from the models passed to the
                    // save, the Add edit state and SetBed=1 into one parameter string.
                    msgRecord.MessageContentIdVarchar = "&patInHosId=" + paramInPats.PatInHospitalModel.PatInHosId.ToString() + "& inPatId=" + paramInPats.PatInHospitalModel.InPatId.ToString() + "&operType="+(int)EditState.Add+"&SetBed=1";
                    msgRecord.MessageStatus = ((int)MsgStatus.New).ToString();
                    msgRecord.MessageTitle = "新入院患者提示";
                    msgRecord.MessageToType = (int)ZYUtilTools.MsgType.InPatsNotice;
                    msgRecord.Reader = "";
                    msgRecord.ReadTime = hisDataObj.DateTimeNow;
                    msgRecord.SourceDept = hisDataObj.DeptId;
                    msgRecord.SourceUser = hisDataObj.UserSysId;
                    msgRecord.UserSysId = "";
                    // The notice is addressed to the admission ward through DeptId, with Reader
                    // and UserSysId left empty.
                    fm.AddMessageRecord(msgRecord);
                    #region //添加核酸检测信息
                    // Every exception in this block is swallowed, so the detection copy never
                    // changes the reply.
                    try
                    {
                        // Runs only for a positive outpatient ID.
                        if (inpatModel.OutPatId > 0)
                        {
                            ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL naDetectionBl = new ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL(hisDataObj);
                            // Only the first returned row is copied onto the new admission. A null
                            // or unconvertible RESULT_TIME or DETECTION_STATUS throws and is
                            // swallowed.
                            DataSet ds = naDetectionBl.GetNucleicAcidDetection(inpatModel.OutPatId, "", "");
                            if (ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                            {
                                NucleicAcidDetectionZY naModel = new NucleicAcidDetectionZY();
                                naModel.CaregiversId = -1;
                                naModel.PatInHosId = paramInPats.PatInHospitalModel.PatInHosId;
                                naModel.OperatorId = hisDataObj.UserSysId;
                                naModel.DetectionResult = ds.Tables[0].Rows[0]["DETECTION_RESULT"].ToString();
                                naModel.IsDocInput = false;
                                naModel.ResultTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["RESULT_TIME"]);
                                naModel.CreateTime = hisDataObj.DateTimeNow;
                                naModel.BarCode = ds.Tables[0].Rows[0]["BAR_CODE"].ToString();
                                naModel.DetectionStatus = Convert.ToInt32(ds.Tables[0].Rows[0]["DETECTION_STATUS"]);
                                naDetectionBl.AddNucleicAcidDetectionZY(naModel);
                            }
                        }
                    }
                    catch (Exception) { }
                    #endregion
                }


                #endregion
                // Reports the code chosen by the branch above, which on readmission may be the
                // previous code or a newly issued one.
                if (rst == "")
                {
                    resultXml.Append("<IsSuccess>1</IsSuccess>");
                    resultXml.Append("<Message>成功</Message>");
                    resultXml.Append("<PatInHosCode>" + inPatHospitalCode + "</PatInHosCode>");
                    resultXml.Append("</root>");
                }
                else
                {
                    resultXml.Append("<IsSuccess>0</IsSuccess>");
                    // The text returned by the save call is inserted into the Message element as
                    // it is.
                    resultXml.Append("<Message>" + rst + "</Message>");
                    resultXml.Append("<PatInHosCode></PatInHosCode>");
                    resultXml.Append("</root>");
                }
            }
            catch (Exception ex)
            {
                resultXml.Append("<IsSuccess>0</IsSuccess>");
                resultXml.Append("<Message>" + ex.Message + "</Message>");
                resultXml.Append("<PatInHosCode></PatInHosCode>");
                resultXml.Append("</root>");
            }
            // All three paths have closed the root element by this point, so the returned string
            // is a complete XML document.
            return resultXml.ToString();
        }
    }
}
