/*
 * Builds outgoing interoperability messages from a local XML request and relays them to a remote
 * message server, with one public method per message kind. Each public method reads fields from a
 * request whose elements sit under a data root, using XPath. It maps local codes to standard codes
 * through ConvertDict, which searches a dictionary table loaded once into a static DataSet. It
 * then fills a message object and sends that object's ToString() text with
 * WebServiceIntercommection.ExecHIPMessageServer. The reply goes through SetReturnXml, which sets
 * the shared IsSucc, ErrorStr and ReturnXml fields from its acknowledgement code. Callers
 * construct the object with an action name, call one interface method, then read
 * GetSuccessOrFailure; methods without their own try/catch let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZYHISDAL.COMM;
using ZYUtilTools;
using System.Data;
using ZYHISModel;
using System.Xml;
using ZYHISDAL;
using HISWebService.ServiceforHLHT.DTO;
using static HISWebService.ServiceforHLHT.DTO.OtherTemplate;
using ZYHISBLLComm;
using System.Dynamic;
using System.Reflection;
using ZYHISBLLMZYSZ.Register;
using System.Text.RegularExpressions;
using ZYHISDAL.Order;
using ZYHISModel.DICT;
using ZYHISDAL.DICT;
using ZYHISDAL.Wards;
using ZYHISDAL.In;
namespace HISWebService.ServiceforHLHT
{
    /// <summary>
    /// 护联护通BLL
    /// </summary>
    public class ServiceforHuLianHuTongBL : AbstractBLL
    {
        /// <summary>
        /// Message action name handed to ExecHIPMessageServer by most methods. ActOrderQuery can
        /// overwrite it. The two prescription upload methods ending in ZYCF send under a fixed
        /// action string instead of this field.
        /// </summary>
        private string Action = string.Empty;
        /// <summary>
        /// Outcome flag read by GetSuccessOrFailure. It starts true and is then set by
        /// SetReturnXml, by the catch blocks, and directly at the end of the document-set upload
        /// methods.
        /// </summary>
        private bool IsSucc = true;
        /// <summary>
        /// Error text placed in the failure envelope. SetReturnXml clears it on an AA
        /// acknowledgement and fills it from the reply otherwise.
        /// </summary>
        private string ErrorStr = string.Empty;
        /// <summary>
        /// The complete data block that SetReturnXml builds around the raw reply.
        /// GetSuccessOrFailure nests it inside its own source element on success.
        /// </summary>
        private string ReturnXml = string.Empty;
        /// <summary>
        /// Standard-code mapping table shared by every instance in the process. The first
        /// constructor call that finds it null loads it, and this class does not reload it
        /// afterwards, so later instances see the same rows.
        /// </summary>
        private static DataSet DictInternational = null;

        /// <summary>
        /// Builds the service for one action without a transfer object. The action name is kept for
        /// the outgoing call, and the mapping table is loaded if no earlier instance has done so.
        /// </summary>
        public ServiceforHuLianHuTongBL(ZYHISModel.HISDataObj hisDataObj, string action)
            : base(hisDataObj)
        {
            // The outcome is reset to success and the reply cleared, so a fresh instance reports
            // success until a method records otherwise.
            IsSucc = true;
            Action = action;
            ReturnXml = string.Empty;
            // Lazy one-time load: later instances skip the database read and reuse the static
            // table.
            if (DictInternational == null)
            {
                GetDataSetForDict();
            }
        }

        /// <summary>
        /// Same as the other constructor, but passes transfer to the base class. The methods that
        /// call GetDALInstance&lt;...&gt;(transfer) read their data through it.
        /// </summary>
        public ServiceforHuLianHuTongBL(ITransfer transfer, ZYHISModel.HISDataObj hisDataObj, string action)
            : base(transfer, hisDataObj)
        {
            IsSucc = true;
            Action = action;
            ReturnXml = string.Empty;
            // Same lazy load as the first constructor; whichever constructor runs first fills the
            // shared table.
            if (DictInternational == null)
            {
                GetDataSetForDict();
            }
        }


        /// <summary>
        /// 得到成功或失败标志
        /// </summary>
        public string GetSuccessOrFailure()
        {
            // Wraps the outcome in a fixed data envelope with IsFlag 1 or 0. On success, the
            // source element receives ReturnXml, which is already a complete data block from
            // SetReturnXml, so a successful reply has one data block nested inside another. On
            // failure, only ErrorStr is written and source stays empty. The method only reads
            // state, so it can be called repeatedly.
            StringBuilder sb = new StringBuilder();
            if (IsSucc)
            {
                sb.Append("<data>");
                sb.Append("<IsFlag>1</IsFlag>");
                sb.Append("<error></error>");
                sb.AppendFormat("<source>{0}</source>", ReturnXml);
                sb.Append("</data>");
            }
            else
            {
                sb.Append("<data>");
                sb.Append("<IsFlag>0</IsFlag>");
                sb.AppendFormat("<error>{0}</error>", ErrorStr);
                sb.Append("<source></source>");
                sb.Append("</data>");
            }
            return sb.ToString();
        }


        /// <summary>
        /// Looks up the standard code for a local value among the rows of the first table. A row
        /// matches when its DICT_TYPE equals the enum's integer value as text and its CONVERT_ID
        /// equals dataid. The first match is copied into a ConvertDictMoel: STANDARD_ID to ConId,
        /// STANDARD_NAME to ConName, STANDARD_CODE to ConCode, STANDARD_CODE_ID to ConCodeId, and
        /// the two PARAMETER columns to Param1 and Param2. Example: with an enum value of 3 and
        /// dataid "1", only rows holding "3" and "1" match. Matching is exact text equality, so
        /// "01" and "1" differ.
        /// </summary>
        private ConvertDictMoel ConvertDict(ZYHISModel.CommonEnumData.DataType dataType, string dataid)
        {
            // Guards against an empty DataSet before Tables[0] is indexed. DictInternational
            // itself must already have been set by a constructor.
            if (DictInternational.Tables.Count != 0 && DictInternational.Tables[0].Rows.Count != 0)
            {
                // Select("") returns every row, so the where clause filters the whole table in
                // memory on each call.
                var q = from k in DictInternational.Tables[0].Select("")
                        where k["DICT_TYPE"].ToString() == ((int)dataType).ToString() && k["CONVERT_ID"].ToString() == dataid
                        select new ConvertDictMoel
                        {
                            ConId = k["STANDARD_ID"].ToString(),
                            ConName = k["STANDARD_NAME"].ToString(),
                            ConCode = k["STANDARD_CODE"].ToString(),
                            ConCodeId = k["STANDARD_CODE_ID"].ToString(),
                            Param1 = k["PARAMETER1"].ToString(),
                            Param2 = k["PARAMETER2"].ToString()
                        };
                // No match gives a freshly constructed ConvertDictMoel rather than null, so
                // callers can read its members without a null check. When several rows match, the
                // first in table order wins.
                if (q.Count() == 0)
                {
                    return new ConvertDictMoel();
                }
                return q.ToList()[0];
            }
            else
            {
                // An empty table or one without rows gives the same freshly constructed result as
                // a failed match.
                return new ConvertDictMoel();
            }
        }


        /// <summary>
        /// 获取字典对照表
        /// </summary>
        private void GetDataSetForDict()
        {
            // Reads the whole mapping table through the MSSQL implementation. The result replaces
            // the static field, so it is visible to every instance.
            INationalStandardForHLHtDAL nationalDAL = new NationalStandardForHLHtDALMSSQL();
            DictInternational = nationalDAL.GetNationalStandardData();
        }


        /// <summary>
        /// 设定返回xml数据的成功或者失败
        /// </summary>
        private void SetReturnXml(bool issucc, string xmlstr, string returnregex = "", string errorregex = "")
        {
            // Interprets the reply text. Blank or whitespace-only input is treated as no reply.
            // Otherwise, the first acknowledgement typeCode attribute decides the outcome. AA, in
            // any case and with quotes removed, means success and clears the error. Anything else,
            // including no match at all, means failure, with the error text taken from the first
            // text element that closes an acknowledgementDetail.
            if (!string.IsNullOrWhiteSpace(xmlstr))
            {
                // The lazy (.*?) group stops at the first quote followed by a closing bracket, so
                // an acknowledgement with typeCode AE yields AE. IgnoreCase lets the tag name vary
                // in case.
                Regex reg = new Regex(@"<acknowledgement typeCode=""(.*?)"">", RegexOptions.IgnoreCase);
                // Failure is assumed before parsing, so an exception inside the try block leaves a
                // failure state. Both branches below replace the generic parse-failure text.
                IsSucc = false;
                ErrorStr = "解析响应xml时，格式分析失败!";
                try
                {
                    // Groups[1].Value is an empty string when the pattern does not match. An empty
                    // string falls into the failure branch rather than throwing.
                    string issuccflag = reg.Match(xmlstr).Groups[1].Value;
                    // Example: typeCode "aa" becomes "AA" after ToUpper and counts as success.
                    // "AE" or "AR" take the else branch.
                    if (issuccflag.Replace("\"", string.Empty).ToUpper() == "AA")
                    {
                        IsSucc = true;
                        ErrorStr = string.Empty;
                    }
                    else
                    {
                        IsSucc = false;
                        // Only the first detail text is kept, so a reply with several
                        // acknowledgementDetail entries reports just the first. If the pattern is
                        // absent, ErrorStr becomes empty while IsSucc stays false.
                        Regex errorreg = new Regex(@"<text>(.*?)</text></acknowledgementDetail>", RegexOptions.IgnoreCase);
                        ErrorStr = errorreg.Match(xmlstr).Groups[1].Value;
                    }
                }
                catch (Exception ex)
                {
                    // The exception message replaces the parse-failure text as the error.
                    IsSucc = false;
                    ErrorStr = ex.Message;
                }
            }
            else
            {
                // A null, empty or whitespace reply is reported with a fixed no-content message.
                IsSucc = false;
                ErrorStr = "接口无响应内容！";
            }

            #region 下面的内容，用于ReturnXml 的返回

            // The raw reply is embedded unchanged inside source, and the flag is "1" or "0" from
            // the state just computed. Example: an AA reply R gives data with an empty error,
            // IsFlag 1 and source R. This runs on every path, so ReturnXml always reflects the
            // latest reply, even a failed one.
            ReturnXml = string.Format("<data><error>{2}</error><IsFlag>{1}</IsFlag><source>{0}</source></data>",
                xmlstr, IsSucc ? "1" : "0", ErrorStr);

            #endregion
        }


        #region 人员档案的接口 #201311 #201314 #201304 #201305
        /// <summary>
        /// （#201311）ZYS1706调用,新增建档申请 20111
        /// </summary>
        public void PatientRegistryAddRequest(string message)
        {
            //记录日志 开始
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            // Builds the new-record message for one patient. Every element read below must exist
            // somewhere under data, because SelectSingleNode returns null for a missing node and
            // reading InnerText on it throws NullReferenceException. The hospital record supplies
            // the organisation code and name, and the logged-in user becomes the assigned entity.
            // No try/catch is used, so any failure reaches the caller before anything is sent.
            PRPA_IN201311UV02 porder = new PRPA_IN201311UV02();

            XmlDocument xmldoc = new XmlDocument();
            // LoadXml throws XmlException on malformed input.
            xmldoc.LoadXml(message);

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            // Hospital record for the session's HospitalId. Its code scopes the extra card ids and
            // identifies the provider organisation, so the method refuses to continue without it.
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }

            // The caller may pass its own message id in uId. Only an exactly empty value is
            // replaced by a new GUID, so every message carries an id.
            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            // Timestamp from the session clock in the 14-digit year-to-second form. The same clock
            // value is written to EffectiveTime below.
            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.Patient.Id = xmldoc.SelectSingleNode("//data//outPatId").InnerText;
            porder.Patient.StatusCode = "active";
            porder.Patient.EffectiveTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");

            porder.Patient.PatientPerson.Id = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            porder.Patient.PatientPerson.Name = xmldoc.SelectSingleNode("//data//PatName").InnerText;
            porder.Patient.PatientPerson.Telecom = xmldoc.SelectSingleNode("//data//Tel").InnerText;

            //性别转换
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            // ConId goes to Code, ConName to Name, ConCodeId to CodeSystem and ConCode to
            // CodeSystemName. Every coded field in this class uses this same four-part copy. An
            // unmapped Sex value sends whatever a new ConvertDictMoel holds.
            porder.Patient.PatientPerson.AdministrativeGender.Code = condict.ConId;
            porder.Patient.PatientPerson.AdministrativeGender.Name = condict.ConName;
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystem = condict.ConCodeId;
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystemName = condict.ConCode;

            // The birth date is passed through as text, without any format check.
            porder.Patient.PatientPerson.BirthTime = xmldoc.SelectSingleNode("//data//BirthDate").InnerText;

            // Address parts are copied verbatim. The XPath names are case-sensitive, so the
            // request must use Province in capitals but city and county in lower case.
            porder.Patient.PatientPerson.Addr.streetAddressLine = xmldoc.SelectSingleNode("//data//Address").InnerText;
            porder.Patient.PatientPerson.Addr.state = xmldoc.SelectSingleNode("//data//Province").InnerText;
            porder.Patient.PatientPerson.Addr.city = xmldoc.SelectSingleNode("//data//city").InnerText;
            porder.Patient.PatientPerson.Addr.county = xmldoc.SelectSingleNode("//data//county").InnerText;
            porder.Patient.PatientPerson.Addr.streetNameBase = xmldoc.SelectSingleNode("//data//streetNameBase").InnerText;
            porder.Patient.PatientPerson.Addr.streetName = xmldoc.SelectSingleNode("//data//streetName").InnerText;
            porder.Patient.PatientPerson.Addr.houseNumber = xmldoc.SelectSingleNode("//data//houseNumber").InnerText;
            porder.Patient.PatientPerson.Addr.postalCode = xmldoc.SelectSingleNode("//data//postalCode").InnerText;


            //婚姻状态
            ConvertDictMoel condictr = ConvertDict(ZYHISModel.CommonEnumData.DataType.Marital, xmldoc.SelectSingleNode("//data//Marital").InnerText);
            // Marital status uses the Marital dictionary type and the same four-part copy.
            porder.Patient.PatientPerson.maritalStatus.Code = condictr.ConId;
            porder.Patient.PatientPerson.maritalStatus.Name = condictr.ConName;
            porder.Patient.PatientPerson.maritalStatus.CodeSystem = condictr.ConCodeId;
            porder.Patient.PatientPerson.maritalStatus.CodeSystemName = condictr.ConCode;

            //民族
            ConvertDictMoel condicthr = ConvertDict(ZYHISModel.CommonEnumData.DataType.EthnicGroup, xmldoc.SelectSingleNode("//data//ethnicGroup").InnerText);
            // Ethnic group uses the EthnicGroup dictionary type; the request element is named
            // ethnicGroup.
            porder.Patient.PatientPerson.ethnicGroup.Code = condicthr.ConId;
            porder.Patient.PatientPerson.ethnicGroup.Name = condicthr.ConName;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystem = condicthr.ConCodeId;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystemName = condicthr.ConCode;
            //民族

            //职业状态
            ConvertDictMoel condictor = ConvertDict(ZYHISModel.CommonEnumData.DataType.Occupation, xmldoc.SelectSingleNode("//data//occupation").InnerText);
            // Occupation uses the Occupation dictionary type; the request element is occupation,
            // in lower case.
            porder.Patient.PatientPerson.occupation.Code = condictor.ConId;
            porder.Patient.PatientPerson.occupation.Name = condictor.ConName;
            porder.Patient.PatientPerson.occupation.CodeSystem = condictor.ConCodeId;
            porder.Patient.PatientPerson.occupation.CodeSystemName = condictor.ConCode;
            //职业状态

            porder.Patient.PatientPerson.employerOrganizationName = xmldoc.SelectSingleNode("//data//employerOrganizationName").InnerText;
            // The request element is employerOrganizationContactTelecom, while the property name
            // ends in ContactPartyTelecom.
            porder.Patient.PatientPerson.employerOrganizationContactPartyTelecom = xmldoc.SelectSingleNode("//data//employerOrganizationContactTelecom").InnerText;

            //asOtherIDs
            porder.Patient.PatientPerson.asOtherIDs = new List<ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs>();
            // Only card elements directly under /data/asOtherIDs are read, an absolute path unlike
            // the // lookups above. Each card needs a Code child, or InnerText throws. Zero cards
            // give an empty list.
            foreach (XmlElement ix in xmldoc.SelectNodes(@"/data/asOtherIDs/card"))
            {
                porder.Patient.PatientPerson.asOtherIDs.Add(new ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs()
                {
                    Id = ix.SelectSingleNode("Code").InnerText,
                    scopingOrganizationId = hospitalvo.HospitalCode
                });
            }

            //asOtherIDs
            porder.Patient.PatientPerson.asOtherIDs = new List<ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs>();
            foreach (XmlElement ix in xmldoc.SelectNodes(@"/data/asOtherIDs/card"))
            {
                porder.Patient.PatientPerson.asOtherIDs.Add(new ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs()
                {
                    Id = ix.SelectSingleNode("Code").InnerText,
                    scopingOrganizationId = hospitalvo.HospitalCode
                });
            }


            // The relationship code is always sent empty. Only the contact phone (Telecom) and
            // contact name (TelName) come from the request.
            porder.Patient.PatientPerson.personalRelationship.code = string.Empty;
            porder.Patient.PatientPerson.personalRelationship.telecom = xmldoc.SelectSingleNode("//data//Telecom").InnerText;
            porder.Patient.PatientPerson.personalRelationship.name = xmldoc.SelectSingleNode("//data//TelName").InnerText;

            // The provider organisation is the session hospital, and its Code is sent empty.
            porder.Patient.PatientPerson.providerOrganization.Id = hospitalvo.HospitalCode;
            porder.Patient.PatientPerson.providerOrganization.Name = hospitalvo.HospitalName;
            porder.Patient.PatientPerson.providerOrganization.Code = string.Empty;

            //档案类型 
            ConvertDictMoel condictorn = ConvertDict(ZYHISModel.CommonEnumData.DataType.Beneficiary, xmldoc.SelectSingleNode("//data//classId").InnerText);
            // classId from the request is mapped with the Beneficiary dictionary type.
            porder.Patient.PatientPerson.beneficiary.Code = condictorn.ConId;
            porder.Patient.PatientPerson.beneficiary.Name = condictorn.ConName;
            porder.Patient.PatientPerson.beneficiary.CodeSystem = condictorn.ConCodeId;
            porder.Patient.PatientPerson.beneficiary.CodeSystemName = condictorn.ConCode;


            // The logged-in user is recorded as the assigned entity. SystemUser is cast to
            // ZYHISModel.User to read UserName, and the cast throws InvalidCastException if it
            // holds another type.
            porder.Patient.PatientPerson.assignedEntity.Code = hisDataObj.UserSysId;
            porder.Patient.PatientPerson.assignedEntity.Name = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;

            // A new transport object is created per call, so nothing is shared between requests.
            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged before it is interpreted, so even replies that cannot be parsed
            // are kept. If ExecHIPMessageServer throws, nothing is logged here.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "PatientRegistryAddRequest-ServiceforHuLianHuTong");

            // Sets IsSucc, ErrorStr and ReturnXml from the acknowledgement. This is the only place
            // this method sets the outcome.
            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#201314）ZYS1706调用,编辑建档申请 20111
        /// </summary>
        public void PatientRegistryReviseRequest(string message)
        {
            // Same steps as PatientRegistryAddRequest, filling the revise message type instead.
            // The request layout is identical, including outPatId, IdCard, the coded fields and
            // the asOtherIDs cards. A missing element throws before anything is sent.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            // The revise message type; the patient id in outPatId identifies the record being
            // changed.
            PRPA_IN201314UV02 porder = new PRPA_IN201314UV02();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            // The hospital is required here too, for the card scope and the provider organisation.
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            // The same local patient id that PatientRegistryAddRequest sends.
            porder.Patient.Id = xmldoc.SelectSingleNode("//data//outPatId").InnerText;
            porder.Patient.StatusCode = "active";
            porder.Patient.EffectiveTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");

            porder.Patient.PatientPerson.Id = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            porder.Patient.PatientPerson.Name = xmldoc.SelectSingleNode("//data//PatName").InnerText;
            porder.Patient.PatientPerson.Telecom = xmldoc.SelectSingleNode("//data//Tel").InnerText;

            //性别转换
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            porder.Patient.PatientPerson.AdministrativeGender.Code = condict.ConId;
            porder.Patient.PatientPerson.AdministrativeGender.Name = condict.ConName;
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystem = condict.ConCodeId;
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystemName = condict.ConCode;

            porder.Patient.PatientPerson.BirthTime = xmldoc.SelectSingleNode("//data//BirthDate").InnerText;

            porder.Patient.PatientPerson.Addr.streetAddressLine = xmldoc.SelectSingleNode("//data//Address").InnerText;
            porder.Patient.PatientPerson.Addr.state = xmldoc.SelectSingleNode("//data//Province").InnerText;
            porder.Patient.PatientPerson.Addr.city = xmldoc.SelectSingleNode("//data//city").InnerText;
            porder.Patient.PatientPerson.Addr.county = xmldoc.SelectSingleNode("//data//county").InnerText;
            porder.Patient.PatientPerson.Addr.streetNameBase = xmldoc.SelectSingleNode("//data//streetNameBase").InnerText;
            porder.Patient.PatientPerson.Addr.streetName = xmldoc.SelectSingleNode("//data//streetName").InnerText;
            porder.Patient.PatientPerson.Addr.houseNumber = xmldoc.SelectSingleNode("//data//houseNumber").InnerText;
            porder.Patient.PatientPerson.Addr.postalCode = xmldoc.SelectSingleNode("//data//postalCode").InnerText;

            //婚姻状态
            ConvertDictMoel condictr = ConvertDict(ZYHISModel.CommonEnumData.DataType.Marital, xmldoc.SelectSingleNode("//data//Marital").InnerText);
            porder.Patient.PatientPerson.maritalStatus.Code = condictr.ConId;
            porder.Patient.PatientPerson.maritalStatus.Name = condictr.ConName;
            porder.Patient.PatientPerson.maritalStatus.CodeSystem = condictr.ConCodeId;
            porder.Patient.PatientPerson.maritalStatus.CodeSystemName = condictr.ConCode;

            //民族
            ConvertDictMoel condicthr = ConvertDict(ZYHISModel.CommonEnumData.DataType.EthnicGroup, xmldoc.SelectSingleNode("//data//ethnicGroup").InnerText);
            porder.Patient.PatientPerson.ethnicGroup.Code = condicthr.ConId;
            porder.Patient.PatientPerson.ethnicGroup.Name = condicthr.ConName;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystem = condicthr.ConCodeId;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystemName = condicthr.ConCode;
            //民族

            //职业状态
            ConvertDictMoel condictor = ConvertDict(ZYHISModel.CommonEnumData.DataType.Occupation, xmldoc.SelectSingleNode("//data//occupation").InnerText);
            porder.Patient.PatientPerson.occupation.Code = condictor.ConId;
            porder.Patient.PatientPerson.occupation.Name = condictor.ConName;
            porder.Patient.PatientPerson.occupation.CodeSystem = condictor.ConCodeId;
            porder.Patient.PatientPerson.occupation.CodeSystemName = condictor.ConCode;
            //职业状态

            porder.Patient.PatientPerson.employerOrganizationName = xmldoc.SelectSingleNode("//data//employerOrganizationName").InnerText;
            porder.Patient.PatientPerson.employerOrganizationContactPartyTelecom = xmldoc.SelectSingleNode("//data//employerOrganizationContactTelecom").InnerText;

            //asOtherIDs
            porder.Patient.PatientPerson.asOtherIDs = new List<ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs>();
            // Card ids are scoped to the session hospital code, as in the add request.
            foreach (XmlElement ix in xmldoc.SelectNodes(@"/data/asOtherIDs/card"))
            {
                porder.Patient.PatientPerson.asOtherIDs.Add(new ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs()
                {
                    Id = ix.SelectSingleNode("Code").InnerText,
                    scopingOrganizationId = hospitalvo.HospitalCode
                });
            }

            // As in the add request, the relationship code is empty and only phone and name come
            // from the request.
            porder.Patient.PatientPerson.personalRelationship.code = string.Empty;
            porder.Patient.PatientPerson.personalRelationship.telecom = xmldoc.SelectSingleNode("//data//Telecom").InnerText;
            porder.Patient.PatientPerson.personalRelationship.name = xmldoc.SelectSingleNode("//data//TelName").InnerText;

            porder.Patient.PatientPerson.providerOrganization.Id = hospitalvo.HospitalCode;
            porder.Patient.PatientPerson.providerOrganization.Name = hospitalvo.HospitalName;
            porder.Patient.PatientPerson.providerOrganization.Code = string.Empty;

            //档案类型 
            ConvertDictMoel condictorn = ConvertDict(ZYHISModel.CommonEnumData.DataType.Beneficiary, xmldoc.SelectSingleNode("//data//classId").InnerText);
            porder.Patient.PatientPerson.beneficiary.Code = condictorn.ConId;
            porder.Patient.PatientPerson.beneficiary.Name = condictorn.ConName;
            porder.Patient.PatientPerson.beneficiary.CodeSystem = condictorn.ConCodeId;
            porder.Patient.PatientPerson.beneficiary.CodeSystemName = condictorn.ConCode;


            // The current session user is recorded as the editor.
            porder.Patient.PatientPerson.assignedEntity.Code = hisDataObj.UserSysId;
            porder.Patient.PatientPerson.assignedEntity.Name = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The log tag names this method so its entries can be told apart from the add request.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "PatientRegistryReviseRequest-ServiceforHuLianHuTong");

            // The outcome comes only from the acknowledgement in the reply.
            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#201304) 新增→本地系统重复数据处理结果通知 ZYS1705调用0916
        /// </summary>
        public void PatientRegistryDuplicatesResolved(string message)
        {
            // Reports that a duplicate record was resolved. It sends the old and new local patient
            // ids and the identity card number. No hospital lookup or dictionary mapping is
            // needed.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            /******开始记录日志*******/
            PRPA_IN201304UV02 porder = new PRPA_IN201304UV02();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            // effectiveTime and CreationTime share the session clock value.
            porder.effectiveTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.IdCard = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            // outPatId is the id that remains, and oldOutPatId is the one being replaced.
            porder.newPatId = xmldoc.SelectSingleNode("//data//outPatId").InnerText;
            porder.oldPatId = xmldoc.SelectSingleNode("//data//oldOutPatId").InnerText;
            porder.UserSysId = hisDataObj.UserSysId;
            // The current user's id and name are sent as the person who resolved the duplicate.
            porder.UserSysName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;

            //网络通讯
            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();


            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged before SetReturnXml interprets it.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "PatientRegistryDuplicatesResolved-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#201305) 相似患者匹配查询 ZYS1706调用0917
        /// </summary>
        public void PatientRegistryFindCandidatesQuery(string message)
        {
            // Unlike most methods here, failures are caught. The exception text is logged and
            // stored as the error, so the caller sees IsFlag 0 from GetSuccessOrFailure instead of
            // an exception.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            try
            {
                /******开始记录日志*******/
                PRPA_IN201305UV02 porder = new PRPA_IN201305UV02();

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(message);

                porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
                if (porder.Id == string.Empty)
                {
                    porder.Id = Guid.NewGuid().ToString();
                }

                porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
                string TypeValue = xmldoc.SelectSingleNode("//data//TypeValue").InnerText;
                int typevalue = 0;
                // TypeValue must be an integer; anything else, including an empty element, becomes
                // 100. Example: "85" gives 85, "high" gives 100, "-5" gives -5.
                porder.TypeValue = int.TryParse(TypeValue, out typevalue) ? typevalue : 100;
                // A fixed label for the match value, not taken from the request.
                porder.ValueMemo = "匹配程度";

                //predecessorText 可为空
                porder.PatId = xmldoc.SelectSingleNode("//data//outPatId").InnerText;
                // A fixed label describing PatId.
                porder.PatIdMemo = "本地系统的患者ID";
                // Receiver and sender ids come from the request rather than from configuration.
                porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
                porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;


                WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
                //网络通讯调用取得返回值

                string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

                dal.InsertHlHtLog("xmlstr", xmlstr, 0, "PatientRegistryFindCandidatesQuery-ServiceforHuLianHuTong");

                SetReturnXml(true, xmlstr);
            }
            catch (Exception e)
            {
                // The full exception, including its stack trace, goes to the log, while only the
                // message reaches ErrorStr.
                dal.InsertHlHtLog("error-PatientRegistryFindCandidatesQuery", e.ToString(), 0, "PatientRegistryFindCandidatesQuery");
                IsSucc = false;
                ErrorStr = e.Message;
            }
        }


        #endregion


        #region 医护人员信息管理的接口 #301010 #303010 #306010
        /// <summary>
        /// (#301010)医护人员信息维护，新增医护人员 ZYS1707调用1022
        /// </summary>
        public void AddProviderRequest(string message)
        {

            // Registers a new staff member. The request supplies identity, title, sex, address,
            // validity dates and department id. The names of that department and of the current
            // user's department come from the local department table. No try/catch is used, so a
            // missing element or a failed lookup reaches the caller.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            /******开始记录日志*******/
            PRPM_IN301010UV01 porder = new PRPM_IN301010UV01();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.UserId = xmldoc.SelectSingleNode("//data//newUserId").InnerText;//医护人员编码 

            // postTitleId is mapped with the ProfessionalTitle dictionary type.
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.ProfessionalTitle, xmldoc.SelectSingleNode("//data//postTitleId").InnerText);
            porder.ProfessionalTitle.code = condict.ConId;//医护人员职称编码 
            porder.ProfessionalTitle.name = condict.ConName;//医护人员职称名称
            porder.ProfessionalTitle.syscode = condict.ConCodeId;//医护人员职称编码系统
            porder.ProfessionalTitle.sysname = condict.ConCode;//医护人员职称编码名称

            porder.addr = xmldoc.SelectSingleNode("//data//addr").InnerText;
            porder.telecom = xmldoc.SelectSingleNode("//data//tel").InnerText;

            string beginDate = xmldoc.SelectSingleNode("//data//beginDate").InnerText;
            // An empty beginDate defaults to today's date in 8-digit year-month-day form, taken
            // from DateTime.Now, the machine clock, rather than from the session clock used for
            // CreationTime.
            beginDate = string.IsNullOrEmpty(beginDate) ? System.DateTime.Now.ToString("yyyyMMdd") : beginDate;
            porder.beginDate = beginDate;
            // endDate may be empty and is passed through as it is.
            porder.endDate = xmldoc.SelectSingleNode("//data//endDate").InnerText;
            porder.IdCard = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            porder.UserName = xmldoc.SelectSingleNode("//data//UserName").InnerText;

            // Sex is mapped with the Sex dictionary type.
            ConvertDictMoel condictf = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            porder.AdministrativeGender.code = condictf.ConId;//性别编码
            porder.AdministrativeGender.name = condictf.ConName;//性别名称
            porder.AdministrativeGender.syscode = condictf.ConCodeId;//性别编码系统
            porder.AdministrativeGender.sysname = condictf.ConCode;//性别编码名称

            porder.birthTime = xmldoc.SelectSingleNode("//data//birthTime").InnerText;

            // Department lookups go through the DAL created from transfer. A missing department
            // gives an empty name rather than an exception.
            IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);

            porder.DeptId = xmldoc.SelectSingleNode("//data//DeptId").InnerText;//科室编码
            Department department = departmentdal.SelectDepartmentById(porder.DeptId,true);
            porder.DeptName = department == null ? "" : department.DeptName;//科室名称

            porder.Birthplace = xmldoc.SelectSingleNode("//data//Birthplace").InnerText;//出生地

            porder.UserSysId = hisDataObj.UserSysId;
            porder.UserSysName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;
            porder.UserSysDeptId = hisDataObj.DeptId;
            // The session user's own department is looked up separately, and a null result again
            // becomes an empty name.
            Department department2 = departmentdal.SelectDepartmentById(hisDataObj.DeptId, true);
            porder.UserSysDeptName = department2 == null ? "" : department2.DeptName;
            // UserSysDeptUserSysName repeats the current user's name.
            porder.UserSysDeptUserSysName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;
            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged before interpretation.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "AddProviderRequest-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);

        }


        /// <summary>
        /// (#303010)医护人员信息维护，修改医护人员信息 ZYS1706
        /// </summary>
        public void UpdateProviderRequest(string message)
        {
            // Same mapping as AddProviderRequest. The only difference in the request is that the
            // staff id is read from upUserId instead of newUserId.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            /******开始记录日志*******/
            PRPM_IN303010UV01 porder = new PRPM_IN303010UV01();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);


            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            // upUserId names the staff member being changed.
            porder.UserId = xmldoc.SelectSingleNode("//data//upUserId").InnerText;


            // The title is mapped with the ProfessionalTitle dictionary, as in the add request.
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.ProfessionalTitle, xmldoc.SelectSingleNode("//data//postTitleId").InnerText);
            porder.ProfessionalTitle.code = condict.ConId;//医护人员职称编码 
            porder.ProfessionalTitle.name = condict.ConName;//医护人员职称名称
            porder.ProfessionalTitle.syscode = condict.ConCodeId;//医护人员职称编码系统
            porder.ProfessionalTitle.sysname = condict.ConCode;//医护人员职称编码名称


            porder.addr = xmldoc.SelectSingleNode("//data//addr").InnerText;
            porder.telecom = xmldoc.SelectSingleNode("//data//tel").InnerText;

            string beginDate = xmldoc.SelectSingleNode("//data//beginDate").InnerText;
            // An empty beginDate again defaults to DateTime.Now formatted yyyyMMdd.
            beginDate = string.IsNullOrEmpty(beginDate) ? System.DateTime.Now.ToString("yyyyMMdd") : beginDate;
            porder.beginDate = beginDate;

            porder.endDate = xmldoc.SelectSingleNode("//data//endDate").InnerText;
            porder.IdCard = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            porder.UserName = xmldoc.SelectSingleNode("//data//UserName").InnerText;


            ConvertDictMoel condictf = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            porder.AdministrativeGender.code = condictf.ConId;//性别编码
            porder.AdministrativeGender.name = condictf.ConName;//性别名称
            porder.AdministrativeGender.syscode = condictf.ConCodeId;//性别编码系统
            porder.AdministrativeGender.sysname = condictf.ConCode;//性别编码名称


            porder.birthTime = xmldoc.SelectSingleNode("//data//birthTime").InnerText;

            IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);

            porder.DeptId = xmldoc.SelectSingleNode("//data//DeptId").InnerText;//科室编码
            // The department name is resolved locally, and a null lookup becomes "".
            Department department = departmentdal.SelectDepartmentById(porder.DeptId, true);
            porder.DeptName = department == null ? "" : department.DeptName;//科室名称

            porder.Birthplace = xmldoc.SelectSingleNode("//data//Birthplace").InnerText;//出生地

            porder.UserSysId = hisDataObj.UserSysId;
            porder.UserSysName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;
            porder.UserSysDeptId = hisDataObj.DeptId;
            // The editing user's department name, empty if not found.
            Department department2 = departmentdal.SelectDepartmentById(hisDataObj.DeptId, true);
            porder.UserSysDeptName = department2 == null ? "" : department2.DeptName;
            porder.UserSysDeptUserSysName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;
            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "UpdateProviderRequest-ServiceforHuLianHuTong");

            // The outcome comes from the reply acknowledgement.
            SetReturnXml(true, xmlstr);
        }

        /// <summary>
        /// (#306010)医护人员信息维护，医护人员详细信息查询 ZYS1706调用
        /// </summary>
        public void ProviderDetailsQuery(string message)
        {
            // Query for staff details. Each search value is paired with a fixed text naming the
            // model attribute it filters on; for example, UserId is paired with
            // HealthCareProvider.id.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            /******开始记录日志*******/
            PRPM_IN306010UV01 porder = new PRPM_IN306010UV01();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");

            // Sex is mapped to the standard code before it is sent as a criterion.
            ConvertDictMoel condictf = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            porder.Sex.code = condictf.ConId;
            porder.Sex.name = condictf.ConName;
            porder.Sex.syscode = condictf.ConCodeId;
            porder.Sex.sysname = condictf.ConCode;

            // The attribute path strings are literals, not values from the request.
            porder.SexText = "PrincipalPerson.administrativeGenderCode";

            porder.birthDate = xmldoc.SelectSingleNode("//data//birthDate").InnerText;
            porder.birthDateText = "PrincipalPerson.birthDate";

            porder.UserId = xmldoc.SelectSingleNode("//data//UserId").InnerText;
            porder.UserIdText = "HealthCareProvider.id";

            porder.UserName = xmldoc.SelectSingleNode("//data//UserName").InnerText;
            porder.UserNameText = "PrincipalPerson.name";

            // Receiver and sender ids pass straight through from the request.
            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged first, then interpreted.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "ProviderDetailsQuery-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }
        #endregion


        #region 科室信息的接口 #401030 #403010 #406010
        /// <summary>
        /// （#401030）ZYS1706，新增科室请求 1103
        /// </summary>
        public void AddOrganizationRequest(string message)
        {
            // Registers a new department under the session hospital. Address, phone, validity
            // period and the department's id, name and type come from the request. The hospital
            // code and name and the creating user and department come from the session. The
            // hospital must exist before anything else is read.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            /******开始记录日志*******/
            PRPM_IN401030UV01 porder = new PRPM_IN401030UV01();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }
            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.Addr = xmldoc.SelectSingleNode("//data//addr").InnerText;//地址 
            porder.Telecom = xmldoc.SelectSingleNode("//data//Telecom").InnerText;//电话 


            string tloginDate = xmldoc.SelectSingleNode("//data//beginTime").InnerText;
            // Only an exactly empty beginTime is replaced, by the session date in 8-digit form;
            // whitespace is sent as it is.
            tloginDate = (tloginDate == string.Empty ? hisDataObj.DateTimeNow.ToString("yyyyMMdd") : tloginDate); //开始时间
            porder.EffectiveTime.beginTime = tloginDate;//机构有效期开始时间
            // endTime may be empty and is sent unchanged.
            porder.EffectiveTime.endTime = xmldoc.SelectSingleNode("//data//endTime").InnerText;//结束时间


            // The organisation code and name come from the hospital record, not from the request.
            porder.HospCode = hospitalvo.HospitalCode;//机构代码
            porder.HospName = hospitalvo.HospitalName;//机构名称

            porder.UserSysId = hisDataObj.UserSysId;
            porder.UserName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;
            porder.SysDeptId = hisDataObj.DeptId;
            // The creating user's department name is read from the session object rather than from
            // a department lookup.
            porder.SysDeptName = hisDataObj.SystemUser.deptName;

            porder.NewDeptId = xmldoc.SelectSingleNode("//data//deptId").InnerText;//新科室编码]
            porder.NewDeptName = xmldoc.SelectSingleNode("//data//deptName").InnerText;//新科室名称] 


            // The department type code and name are sent as given. No dictionary mapping is
            // applied, and the code-system fields stay empty.
            porder.NewDeptType.code = xmldoc.SelectSingleNode("//data//deptType").InnerText;//新科室类型编码 
            porder.NewDeptType.name = xmldoc.SelectSingleNode("//data//deptTypeName").InnerText;//新科室类型名称 
            porder.NewDeptType.syscode = "";//新科室类型编码系统
            porder.NewDeptType.sysname = "";//新科室类型编码名称



            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged before interpretation.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "AddOrganizationRequest-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);

        }


        /// <summary>
        /// （#403010）ZYS1707 医疗机构、科室信息维护，修改科室请求 1103
        /// </summary>
        public void UpdateOrganizationRequest(string message)
        {
            // Same content and request layout as AddOrganizationRequest, sent as the change
            // message type.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            /******开始记录日志*******/
            PRPM_IN403010UV01 porder = new PRPM_IN403010UV01();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }
            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.Addr = xmldoc.SelectSingleNode("//data//addr").InnerText;//地址 
            porder.Telecom = xmldoc.SelectSingleNode("//data//Telecom").InnerText;//电话 

            string tloginDate = xmldoc.SelectSingleNode("//data//beginTime").InnerText;
            // An empty beginTime becomes the session date, as in the add request.
            tloginDate = (tloginDate == string.Empty ? hisDataObj.DateTimeNow.ToString("yyyyMMdd") : tloginDate); //开始时间
            porder.EffectiveTime.beginTime = tloginDate;//机构有效期开始时间
            porder.EffectiveTime.endTime = xmldoc.SelectSingleNode("//data//endTime").InnerText;//结束时间


            porder.HospCode = hospitalvo.HospitalCode;//机构代码
            porder.HospName = hospitalvo.HospitalName;//机构名称

            porder.UserSysId = hisDataObj.UserSysId;
            porder.UserName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;
            porder.SysDeptId = hisDataObj.DeptId;
            porder.SysDeptName = hisDataObj.SystemUser.deptName;

            porder.NewDeptId = xmldoc.SelectSingleNode("//data//deptId").InnerText;//新科室编码
            porder.NewDeptName = xmldoc.SelectSingleNode("//data//deptName").InnerText;//新科室名称


            // The type code and name pass through unmapped, as in the add request.
            porder.NewDeptType.code = xmldoc.SelectSingleNode("//data//deptType").InnerText;
            porder.NewDeptType.name = xmldoc.SelectSingleNode("//data//deptTypeName").InnerText;
            porder.NewDeptType.syscode = "";
            porder.NewDeptType.sysname = "";

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "UpdateOrganizationRequest-ServiceforHuLianHuTong");

            // The outcome comes from the acknowledgement.
            SetReturnXml(true, xmlstr);
        }

        /// <summary>
        /// （#406010）ZYS1707 医疗机构、科室信息维护，医疗机构、科室详细信息查询请求 1222
        /// </summary>
        public void OrganizationDetailQuery(string message)
        {
            // Asks the remote side about a department by queryDeptId and queryDeptName. No local
            // lookups are done.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            /******开始记录日志*******/
            PRPM_IN406010UV01 porder = new PRPM_IN406010UV01();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");

            // The query department id and name come from the request elements prefixed with query.
            porder.DeptId = xmldoc.SelectSingleNode("//data//queryDeptId").InnerText;
            porder.DeptName = xmldoc.SelectSingleNode("//data//queryDeptName").InnerText;

            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "OrganizationDetailQuery-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }
        #endregion


        #region  临床诊疗项目发往接口
        /// <summary>
        /// （#201311）申请单添加医嘱信息 POOR_IN200901UV 1305
        /// </summary>
        public void AddActOrder(string message)
        {
            // Sends one order with its patient context. Order, drug, patient, bed and ward values
            // come straight from the request. Only the order type, route of administration and sex
            // are mapped through the dictionary, and the ordering doctor's name is looked up
            // locally from OrderDocId. Every listed element must exist.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            SystemUserBL syBLL = new SystemUserBL(hisDataObj);

            POOR_IN200901UV porder = new POOR_IN200901UV();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.OrderId = xmldoc.SelectSingleNode("//data//OrderId").InnerText;//医嘱标识号

            // OrderType is mapped with the DoctorProjectsType dictionary type.
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.DoctorProjectsType, xmldoc.SelectSingleNode("//data//OrderType").InnerText);
            porder.OrderType.code = condict.ConId;//医嘱项目类型编码
            porder.OrderType.name = condict.ConName;//医嘱项目类型名称
            porder.OrderType.syscode = condict.ConCodeId;//医嘱项目类型编码系统
            porder.OrderType.sysname = condict.ConCode;//医嘱项目类型编码名称


            porder.Text = xmldoc.SelectSingleNode("//data//OrderName").InnerText;//医嘱显示名称
            porder.BeginDateTime = xmldoc.SelectSingleNode("//data//BeginDateTime").InnerText;//医嘱开始时间
            porder.EndDateTime = xmldoc.SelectSingleNode("//data//EndDateTime").InnerText;//医嘱停止时间
            porder.DateValue = xmldoc.SelectSingleNode("//data//MedicationFrequency").InnerText;//周期数值
            porder.DateValueUnit = xmldoc.SelectSingleNode("//data//MedicationFrequencyUnit").InnerText;//周期数值单位
            // An empty MedicationUse is looked up as "-1". The element is read twice, once for the
            // test and once for the value.
            string id = xmldoc.SelectSingleNode("//data//MedicationUse").InnerText == "" ? "-1" : xmldoc.SelectSingleNode("//data//MedicationUse").InnerText;
            // The route is mapped with the UseOfMedicine dictionary type.
            ConvertDictMoel condictn = ConvertDict(ZYHISModel.CommonEnumData.DataType.UseOfMedicine, id);
            porder.MedicationUse.code = condictn.ConId;//用药途径编码
            porder.MedicationUse.name = condictn.ConName;//用药途径名称

            porder.MedicationUse.syscode = condictn.ConCodeId;//药物用药途径编码系统
            porder.MedicationUse.sysname = condictn.ConCode;//药物用药途径名称


            porder.MedicationDose = xmldoc.SelectSingleNode("//data//MedicationDose").InnerText;//药物单次用量
            porder.MedicationDoseUnit = xmldoc.SelectSingleNode("//data//MedicationDoseUnit").InnerText;//药物单次用量单位
            porder.Numerator = xmldoc.SelectSingleNode("//data//Numerator").InnerText;//药物分子数值
            porder.NumeratorUnit = xmldoc.SelectSingleNode("//data//NumeratorUnit").InnerText;//药物分子数值量纲或计量单位
            porder.Denominator = xmldoc.SelectSingleNode("//data//Denominator").InnerText;//药物分母数值
            porder.DenominatorUnit = xmldoc.SelectSingleNode("//data//DenominatorUnit").InnerText;//药物分母数值量纲或计量单位
            //药物剂型编码
            porder.Dosage.code = "00";//必须0
            // The dosage form fields are literals and stay the same for every order, whatever the
            // drug.
            porder.Dosage.name = "原料";
            porder.Dosage.syscode = "2.16.156.10011.2.3.1.211";
            porder.Dosage.sysname = "药物剂型代码表";

            porder.DrugName = xmldoc.SelectSingleNode("//data//DrugName").InnerText;//药物名称
            porder.DrugSpec = xmldoc.SelectSingleNode("//data//DrugSpec").InnerText;//药物规格
            porder.DrugSpecUnit = xmldoc.SelectSingleNode("//data//DrugSpecUnit").InnerText;//药物规格量纲或计量单位

            porder.InsertTime = xmldoc.SelectSingleNode("//data//InsertTime").InnerText;//医嘱开立时间
            porder.OrderDocId = xmldoc.SelectSingleNode("//data//OrderDocId").InnerText;//开嘱医生ID
            // The doctor record is cast to ZYHISModel.User to read the name. If GetSystemUserById
            // returns null, reading UserName throws NullReferenceException.
            ZYHISModel.SystemUser vo = syBLL.GetSystemUserById(porder.OrderDocId);
            porder.OrderDocName = ((ZYHISModel.User)vo).UserName;//开嘱医生名称

            porder.OrderDeptId = xmldoc.SelectSingleNode("//data//OrderDeptId").InnerText;//开嘱医生科室ID	
            porder.OrderDeptName = xmldoc.SelectSingleNode("//data//OrderDeptName").InnerText;//开嘱医生科室名称

            porder.CheckTime = xmldoc.SelectSingleNode("//data//CheckTime").InnerText;//审核时间
            porder.CheckOperatorName = xmldoc.SelectSingleNode("//data//CheckOperatorName").InnerText;//医嘱审核医生或护士	
            porder.Memo = xmldoc.SelectSingleNode("//data//Memo").InnerText;//备注

            // PatCardCode from the request fills RegisterCode.
            porder.RegisterCode = xmldoc.SelectSingleNode("//data//PatCardCode").InnerText;//患者挂号流水号
            porder.PatInHosCode = xmldoc.SelectSingleNode("//data//PatInHosCode").InnerText;//患者住院登记号	
            porder.Telecom = xmldoc.SelectSingleNode("//data//Telecom").InnerText;//联系方式

            porder.IdCard = xmldoc.SelectSingleNode("//data//IdCard").InnerText;//身份证号码
            porder.PatName = xmldoc.SelectSingleNode("//data//PatName").InnerText;//患者姓名

            //性别转换
            ConvertDictMoel condicts = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            porder.Sex.code = condicts.ConId;//性别编码
            porder.Sex.name = condicts.ConName;//性别名称
            porder.Sex.syscode = condicts.ConCodeId;//性别编码系统
            porder.Sex.sysname = condicts.ConCode;

            porder.BirthTime = xmldoc.SelectSingleNode("//data//BirthTime").InnerText;//患者出生日期

            // Extra record ids are collected from every asOtherID element under any asOtherIDs
            // element. This is a descendant search, unlike the /data/asOtherIDs/card path used for
            // patient registry. Each entry needs HealthRecordsCode and HealthRecordsId children.
            porder.HealthRecordss = new List<ServiceforHLHT.DTO.POOR_IN200901UV.HealthRecords>();

            foreach (XmlElement ix in xmldoc.SelectNodes(@"//data//asOtherIDs//asOtherID"))
            {
                porder.HealthRecordss.Add(new ServiceforHLHT.DTO.POOR_IN200901UV.HealthRecords()
                {
                    HealthRecordsCode = ix.SelectSingleNode("HealthRecordsCode").InnerText,
                    HealthRecordsId = ix.SelectSingleNode("HealthRecordsId").InnerText
                });
            }

            // Bed, room, department and ward ids and names are all taken from the request with no
            // lookups.
            porder.BedId = xmldoc.SelectSingleNode("//data//BedId").InnerText;//患者床位编码	
            porder.BedName = xmldoc.SelectSingleNode("//data//BedName").InnerText;//患者床位名称
            porder.BedRoomId = xmldoc.SelectSingleNode("//data//BedRoomId").InnerText;//患者病房编码
            porder.BedRoomName = xmldoc.SelectSingleNode("//data//BedRoomName").InnerText;//患者病房名称

            porder.DeptId = xmldoc.SelectSingleNode("//data//PatDeptId").InnerText;//患者科室编码
            porder.DeptName = xmldoc.SelectSingleNode("//data//PatDeptName").InnerText;//患者科室名称

            porder.WardId = xmldoc.SelectSingleNode("//data//WardId").InnerText;//患者病区编码
            porder.WardName = xmldoc.SelectSingleNode("//data//WardName").InnerText;//患者病区名称

            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged before interpretation.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "AddActOrder-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        ///（#201311）申请单查询 QUMT_IN020030PL 1305
        /// </summary>
        public void ActOrderQuery(string message)
        {
            // Order query. Fields pass straight from the request with no lookups. OrderType is
            // kept as raw text and also selects the action.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            QUMT_IN020030PL porder = new QUMT_IN020030PL();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.OrderId = xmldoc.SelectSingleNode("//data//OrderId").InnerText;
            porder.OrderDocId = xmldoc.SelectSingleNode("//data//OrderDocId").InnerText;
            porder.BeginDateTime = xmldoc.SelectSingleNode("//data//BeginDateTime").InnerText;
            porder.EndDateTime = xmldoc.SelectSingleNode("//data//EndDateTime").InnerText;
            // PatCardCode fills RegisterCode, as in AddActOrder.
            porder.RegisterCode = xmldoc.SelectSingleNode("//data//PatCardCode").InnerText;
            porder.OrderType = xmldoc.SelectSingleNode("//data//OrderType").InnerText;
            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            //住院医嘱为ActOrderQueryZY
            if (porder.OrderType=="2")
            {
                // An OrderType of exactly "2" switches to the ActOrderQueryZY action. The field
                // itself is overwritten, so any later call on the same instance also uses
                // ActOrderQueryZY. Other values keep the action given to the constructor.
                Action = "ActOrderQueryZY";
            }


            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged, then interpreted.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "ActOrderQuery-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);

        }
        #endregion


        #region 门诊就诊管理的接口 #401001 #900300
        /// <summary>
        /// （#401001）医疗机构、科室管理 ZYS1707 1310 QC DDT
        /// </summary>
        public void AmbulatoryEncounterStarted(string message)
        {
            // Outpatient registration message wrapped in try/catch. Any failure, including a
            // missing node or a missing hospital, is logged and turned into IsFlag 0 instead of an
            // exception.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            try
            {
                /******开始记录日志*******/
                PRPA_IN401001UV02 porder = new PRPA_IN401001UV02();

                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(message);

                porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
                if (porder.Id == string.Empty)
                {
                    porder.Id = Guid.NewGuid().ToString();
                }

                porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");

                porder.RegisterId = xmldoc.SelectSingleNode("//data//RegisterId").InnerText;

                // InPatType is mapped with the PatType dictionary type.
                ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.PatType, xmldoc.SelectSingleNode("//data//InPatType").InnerText);
                porder.PatTypeCode.code = condict.ConId;//病人类型编码
                porder.PatTypeCode.name = condict.ConName; ;//病人类型名称
                porder.PatTypeCode.syscode = condict.ConCodeId;//病人类型编码系统
                porder.PatTypeCode.sysname = condict.ConCode;//病人类型编码名称
                porder.RegisterTime = xmldoc.SelectSingleNode("//data//RegisterTime").InnerText;//挂号时间
                porder.RegisterMemo = xmldoc.SelectSingleNode("//data//RegisterMemo").InnerText;//挂号备注
                // CardCode fills the patient card number.
                porder.InPatCardCode = xmldoc.SelectSingleNode("//data//CardCode").InnerText;//病人卡号
                porder.InPatName = xmldoc.SelectSingleNode("//data//InPatName").InnerText;//病人姓名
                // The registering user's id and name come from the session.
                porder.UserSysId = base.HisDataObj.UserSysId;//登记人用户ID
                porder.UserSysName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;//登记人名称

                porder.RegisterDeptId = xmldoc.SelectSingleNode("//data//RegisterDeptId").InnerText;//门诊挂号科室ID
                // The registration department's name is looked up locally, and a null result
                // becomes "".
                IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);
                Department department = departmentdal.SelectDepartmentById(porder.RegisterDeptId, true);
                porder.RegisterDeptName = department == null ? "" : department.DeptName;//门诊挂号科室名称

                HospitalBL bll1 = new HospitalBL(hisDataObj);
                Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

                // The hospital check comes after most fields are filled. Throwing here is caught
                // below like any other error.
                if (hospitalvo == null)
                {
                    throw new Exception("无法获取医院相关信息！");
                }
                porder.HospCode = hospitalvo.HospitalCode;
                WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
                //网络通讯调用取得返回值

                string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

                dal.InsertHlHtLog("xmlstr", xmlstr, 0, "AmbulatoryEncounterStarted-ServiceforHuLianHuTong");

                SetReturnXml(true, xmlstr);
            }
            catch (Exception e)
            {
                // The full exception goes to the log, and only its message to ErrorStr.
                dal.InsertHlHtLog("error-AmbulatoryEncounterStarted", e.ToString(), 0, "AmbulatoryEncounterStarted");
                IsSucc = false;
                ErrorStr = e.Message;
            }
        }


        /// <summary>
        /// （#900300）医生工作站中接诊按钮调ZYS1706调用调用查询接口 1210
        /// </summary>
        public void FindAmbulatoryEncountersQuery(string message)
        {
            // Outpatient encounter query by registration id, card number and patient type, with
            // the same patient-type mapping as registration.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN900300UV02 porder = new PRPA_IN900300UV02();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.RegisterId = xmldoc.SelectSingleNode("//data//RegisterId").InnerText;//门诊挂号流水号
            porder.InPatCardCode = xmldoc.SelectSingleNode("//data//CardCode").InnerText;//病人卡号

            // PatType mapping of InPatType.
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.PatType, xmldoc.SelectSingleNode("//data//InPatType").InnerText);
            porder.PatTypeCode.code = condict.ConId;//病人类型编码
            porder.PatTypeCode.name = condict.ConName;//病人类型名称
            porder.PatTypeCode.syscode = condict.ConCodeId;//病人类型编码
            porder.PatTypeCode.sysname = condict.ConCode;//病人类型名称

            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "FindAmbulatoryEncountersQuery-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }
        #endregion


        #region  住院就诊管理 
        /// <summary>
        /// （#401030）住院登记接口，ZYS1706调用 0916 1301
        /// </summary>
        public void InpatientEncounterStarted(string message)
        {
            // Admission message. The admission number, date, note, card and name come from the
            // request. The attending doctor's name, the admitting department's name and the
            // hospital code are looked up locally.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            PRPA_IN402001UV02 porder = new PRPA_IN402001UV02();

            XmlDocument xmldoc = new XmlDocument();

            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            // PatInHosCode is the admission number.
            porder.PatInHosCode = xmldoc.SelectSingleNode("//data//PatInHosCode").InnerText;

            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.PatType, xmldoc.SelectSingleNode("//data//InPatType").InnerText);
            //病人类型编码
            porder.PatTypeCode.code = condict.ConId;
            porder.PatTypeCode.name = condict.ConName;//病人类型名称
            porder.PatTypeCode.syscode = condict.ConCodeId;//病人类型编码系统
            porder.PatTypeCode.sysname = condict.ConCode;//病人类型编码名称

            porder.PatInHosDate = xmldoc.SelectSingleNode("//data//PatInHosDate").InnerText;
            porder.PatInHosMemo = xmldoc.SelectSingleNode("//data//PatInHosMemo").InnerText;
            // CardCode is stored as InPatCode.
            porder.InPatCode = xmldoc.SelectSingleNode("//data//CardCode").InnerText;
            porder.InPatName = xmldoc.SelectSingleNode("//data//InPatName").InnerText;

            porder.PatInChargeDocId = (xmldoc.SelectSingleNode("//data//PatInChargeDocId").InnerText == null ? "" : xmldoc.SelectSingleNode("//data//PatInChargeDocId").InnerText);//住院主治医生ID
            SystemUserBL systembll = new SystemUserBL(hisDataObj);
            // SystemUserBL lookup by the attending doctor id. A null result leaves the name empty
            // on the next line.
            SystemUser systemvo = systembll.GetSystemUserById(porder.PatInChargeDocId);

            porder.PatInChargeDocName = systemvo == null ? "" : systemvo.UserName;//住院主治医生名称
            porder.PatInHosDeptId = xmldoc.SelectSingleNode("//data//PatInHosDeptId").InnerText;//住院科室ID
            IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);
            // The admitting department is resolved locally, and a null result becomes "".
            Department department = departmentdal.SelectDepartmentById(porder.PatInHosDeptId, true);
            porder.PatInHosDeptName = department == null ? "" : department.DeptName;//住院科室名称

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            // Here the hospital is checked only after the message fields are filled, and the
            // thrown exception reaches the caller.
            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }

            porder.HospitalCode = hospitalvo.HospitalCode;//医院编码/机构编码



            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged before interpretation.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "InpatientEncounterStarted-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#900300）住院检索接口，ZYS1706调用 0917 1204
        /// </summary>
        public void FindEncountersStartedQuery(string message)
        {
            // Admission query. PatInHosId fills RegisterId, whereas the outpatient query fills it
            // from RegisterId.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN900300UV02 porder = new PRPA_IN900300UV02();

            XmlDocument xmldoc = new XmlDocument();

            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.RegisterId = xmldoc.SelectSingleNode("//data//PatInHosId").InnerText;
            porder.InPatCardCode = xmldoc.SelectSingleNode("//data//CardCode").InnerText;

            // PatType mapping, as in the other encounter methods.
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.PatType, xmldoc.SelectSingleNode("//data//InPatType").InnerText);
            porder.PatTypeCode.code = condict.ConId;//病人类型编码
            porder.PatTypeCode.name = condict.ConName; ;//病人类型名称
            porder.PatTypeCode.syscode = condict.ConCodeId;//病人类型编码
            porder.PatTypeCode.sysname = condict.ConCode;//病人类型名称

            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "FindEncountersStartedQuery-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#401030）住院登记接口，ZYS1707调用0916
        /// </summary>
        public void InpatientEncounterCompleted(string message)
        {
            // Discharge message. The discharge date comes from the request. The card number, name
            // and discharge diagnosis are read from the in-patient record found by InPatId.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN402003UV02 porder = new PRPA_IN402003UV02();

            XmlDocument xmldoc = new XmlDocument();

            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.PatInHosCode = xmldoc.SelectSingleNode("//data//PatInHosCode").InnerText;

            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.PatType, xmldoc.SelectSingleNode("//data//InPatType").InnerText);
            porder.PatTypeCode.code = condict.ConId;
            porder.PatTypeCode.name = condict.ConName; ;
            porder.PatTypeCode.syscode = condict.ConCodeId;
            porder.PatTypeCode.sysname = condict.ConCode;
            porder.PatOutHosDate = xmldoc.SelectSingleNode("//data//PatOutHosDate").InnerText;

            // InPatId must be a decimal number. Convert.ToDecimal throws FormatException for text
            // such as "" or "A1".
            decimal inpatid = Convert.ToDecimal(xmldoc.SelectSingleNode("//data//InPatId").InnerText);
            IInPatsDAL inpatdal = GetDALInstance<IInPatsDAL>(transfer);
            DataSet inpat = inpatdal.SelectOutHosCardNoOrInfoForInPatId(inpatid);
            // Only the first row is used when the lookup returns several.
            if (inpat.Tables.Count > 0 && inpat.Tables[0].Rows.Count > 0)
            {
                DataTable dt = inpat.Tables[0];
                porder.InPatCode = dt.Rows[0]["OUT_CARD_NO"].ToString();
                porder.InPatName = dt.Rows[0]["IN_PAT_NAME"].ToString();
                // The direct (decimal) unboxing needs the column to hold a decimal; DBNull or
                // another numeric type throws InvalidCastException. GetICD10Diagnose returns a
                // two-element code and name pair.
                string[] diag = GetICD10Diagnose((decimal)dt.Rows[0]["PAT_LEAVE_DIAGNOSE_ID"]);

                porder.PatOutDiagnose.code = diag[0];
                porder.PatOutDiagnose.name = diag[1];
                // A fixed code-system string and name for the diagnosis code.
                porder.PatOutDiagnose.syscode = "2.16.156.10011.2.3.3.11.1";
                porder.PatOutDiagnose.sysname = "诊断代码表(ICD-10)";
            }
            else
            {
                // With no record, the card number and name are sent empty.
                porder.InPatCode = "";
                porder.InPatName = "";


                // Without a record, the diagnosis fields take whatever a new ConvertDictMoel
                // holds.
                ConvertDictMoel condictgs = new ConvertDictMoel();
                porder.PatOutDiagnose.code = condictgs.ConId;//出院诊断编码
                porder.PatOutDiagnose.name = condictgs.ConName;//出院诊断名称
                porder.PatOutDiagnose.syscode = condictgs.ConCodeId;
                porder.PatOutDiagnose.sysname = condictgs.ConCode;
            }
            // The discharging user is the session user.
            porder.UserSysId = hisDataObj.UserSysId;
            porder.UserSysName = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值
            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged, then interpreted.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "InpatientEncounterCompleted-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);

        }


        /// <summary>
        /// （#900300）确定出院接口调取查询接口  0916 1219 QC DDT
        /// </summary>
        public void FindEncountersCompletedQuery(string message)
        {
            // Discharge query. patInHosId, with a lower-case p, fills RegisterId, and InPatId
            // fills InPatCardCode.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN900300UV02 porder = new PRPA_IN900300UV02();

            XmlDocument xmldoc = new XmlDocument();

            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.RegisterId = xmldoc.SelectSingleNode("//data//patInHosId").InnerText;
            porder.InPatCardCode = xmldoc.SelectSingleNode("//data//InPatId").InnerText;

            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.PatType, xmldoc.SelectSingleNode("//data//InPatType").InnerText);
            porder.PatTypeCode.code = condict.ConId;//病人类型编码
            porder.PatTypeCode.name = condict.ConName; ;//病人类型名称
            porder.PatTypeCode.syscode = condict.ConCodeId;//病人类型编码
            porder.PatTypeCode.sysname = condict.ConCode;//病人类型名称

            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值            
            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "FindEncountersCompletedQuery-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }
        #endregion


        #region  临床文档发往接口
        /// <summary>
        /// （#100000）追加驻院处方接口，ZYS1706调用 0916
        /// </summary>
        public void ProvideAndRegisterDocumentSet(string message)
        {
            // Uploads one clinical document per in-patient order. For each order, it gathers the
            // stay, patient, order rows, allergy, doctor, bed, ward and department data. It builds
            // an order document, base64-encodes it into the request and sends it. Sending stops at
            // the first failed acknowledgement, and nothing is written to the log table in this
            // method.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);
            // Example: "12,,12,15" splits into 12, 12 and 15; Distinct below leaves 12 and 15.
            string[] docorderids = xmldoc.SelectSingleNode("//data//DocOrderIds").InnerText.Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries);
            List<DocOrder> docorders = new List<DocOrder>();
            ZYHISBLLComm.Order.DocOrderBLL docorderbll = new ZYHISBLLComm.Order.DocOrderBLL(HisDataObj);
            List<string> tempnocnldocorderids = docorderids.ToList().Distinct().ToList();
            foreach (string item in tempnocnldocorderids)
            {
                // decimal.Parse throws for non-numeric ids, before anything is sent.
                docorders.Add(docorderbll.GetDocOrderByDocOrderId(decimal.Parse(item)));
            }

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            // The hospital must exist; its code and name go into every document.
            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }

            ZYHISBLLComm.Customer.CustomerInformationBLL customerinformationbll = new ZYHISBLLComm.Customer.CustomerInformationBLL(hisDataObj);
            // Customer information supplies the hospital phone and e-mail. Only the first row is
            // used, and an empty table makes ToList()[0] throw ArgumentOutOfRangeException.
            var vw = from s in customerinformationbll.GetList("1=1").Tables[0].Rows.Cast<DataRow>()
                     select new
                     {
                         HospName = s["CUSTOMER_NAME"].ToString(),
                         HospWeb = s["CUSTMOER_WEB"].ToString(),
                         HospTel = s["CUSTMOER_TELL"].ToString(),
                         HospEmail = s["CUSTMOER_EMAIL"].ToString()
                     };
            var people = vw.ToList()[0];
            IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(transfer);
            ZYHISBLLComm.PAT.PatAllergenRecordBL bllz = new ZYHISBLLComm.PAT.PatAllergenRecordBL(transfer, hisDataObj);

            SystemUserBL systembll = new SystemUserBL(hisDataObj);

            ZYHISBLLComm.FaceWardsComm faceWardsComm = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
            ZYHISBLLComm.IDepartmentBL departmentbll = new DepartmentBL(hisDataObj);
            ZYHISBLLComm.Wards.WardBL wardbll = new ZYHISBLLComm.Wards.WardBL(hisDataObj);
            ZYHISBLLComm.InPatsBL inpatbll = new ZYHISBLLComm.InPatsBL(hisDataObj);
            string rpstxml = string.Empty;
            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            // Per-call caches, keyed by id, so that several orders for the same stay, patient,
            // order group, bed, ward, department or user trigger one lookup each. Null results are
            // cached too, so a missing record is not queried again within this call.
            Dictionary<decimal, List<InOrder>> cachedInorder = new Dictionary<decimal, List<InOrder>>(tempnocnldocorderids.Count);
            Dictionary<decimal, InPats> cachedInpat = new Dictionary<decimal, InPats>(tempnocnldocorderids.Count);
            Dictionary<decimal, PatInHospital> cachepatinHos = new Dictionary<decimal, PatInHospital>(tempnocnldocorderids.Count);
            Dictionary<decimal, DataSet> cachedAllergenDict = new Dictionary<decimal, DataSet>();
            Dictionary<decimal, ZYHISModel.Bed.Bed> cacheBedDict = new Dictionary<decimal, ZYHISModel.Bed.Bed>();
            Dictionary<string, Ward> cacheWardDict = new Dictionary<string, Ward>();
            Dictionary<string, Department> cacheDeptDict = new Dictionary<string, Department>();
            Dictionary<string, ZYHISModel.SystemUser> cachedUserDict = new Dictionary<string, SystemUser>();

            foreach (DocOrder item in docorders)
            {
                // Stay record for the order, fetched once per stay id. A null stay skips the order
                // without sending anything.
                if (!cachepatinHos.ContainsKey(item.PatInHosId))
                {
                    cachepatinHos.Add(item.PatInHosId, inpatbll.GetPatInHospital(item.PatInHosId));
                }
                PatInHospital patinhosvo = cachepatinHos[item.PatInHosId];
                if (patinhosvo == null)
                {
                    continue;
                }

                // Patient record cached by InPatId.
                if (!cachedInpat.ContainsKey(patinhosvo.InPatId))
                {
                    cachedInpat.Add(patinhosvo.InPatId, inpatbll.GetInPats(patinhosvo.InPatId));
                }
                InPats inpatvo = cachedInpat[patinhosvo.InPatId];

                //获取基本就诊卡信息的通知接口
                GetDocumentStroedInfoRequest gets = new GetDocumentStroedInfoRequest();
                // The message id is uId when given. Otherwise a new GUID is drawn in each
                // iteration, so without uId every order's message gets its own id, while with uId
                // all of them share it.
                gets.Guid = xmldoc.SelectSingleNode("//data//uId").InnerText;
                gets.Guid = gets.Guid == string.Empty ? Guid.NewGuid().ToString() : gets.Guid;
                gets.ICCard = inpatvo.PatIdcard;

                //获取就诊卡对应的文档集信息 接口
                RetrieveDocumentSetRequest  retrieve = new RetrieveDocumentSetRequest();
                retrieve.Guid = gets.Guid;
                retrieve.DocOrderId = item.DocOrderId.ToString();
                /********************************************
                          #200907 临床文档集提供和/或注册 
                ***********************************************/
                ProvideAndRegisterDocumentSetRequest porder = new ProvideAndRegisterDocumentSetRequest();
                porder.Id = gets.Guid;

                porder.Title = "住院医嘱";//医嘱   

                // The stay code serves as the source patient id, and the identity card number
                // fills both the health card and identity fields.
                porder.SourcePatientID = patinhosvo.PatInHosCode;//发源机构患者EID
                porder.SourcePatientName = inpatvo.InPatName;//发源机构患者姓名	    
                porder.HealthCardId = inpatvo.PatIdcard;//健康卡号	
                porder.IdentityId = inpatvo.PatIdcard;//身份证号	

                porder.organization = hospitalvo.HospitalCode; //医疗机构编号
                porder.HospAddress = new string[] { "中国", "某省", "某市", "示例区示例路", "1号", "000000\u00A0" };
                porder.HospName = hospitalvo.HospitalName;                //医院名称	
                porder.TelephoneNumber = people.HospTel;
                porder.HospEmailAddress = people.HospEmail; //医院电子邮箱名

                // Order rows for the order group, cached by OrderMainId. Only the first row is
                // used below.
                if (!cachedInorder.ContainsKey((item.OrderMainId)))
                {
                    cachedInorder.Add(item.OrderMainId, ZYHISDAL.AbstractDAL.ToList<InOrder>(inOrderDAL.SelectInOrdersDsByOrderMainId(item.OrderMainId.ToString())).ToList());
                }
                List<InOrder> inorders = cachedInorder[item.OrderMainId];
                InOrder inorder = null;

                // Submission and creation time use the order's insert date in 8-digit form.
                porder.SubmissionTime = item.InsertTime.ToString("yyyyMMdd");//创作时间	
                porder.CreateTime = porder.SubmissionTime;

                if (!cachedAllergenDict.ContainsKey(patinhosvo.InPatId))
                {
                    // Allergy records are requested by patient id with -1 as the second argument,
                    // and cached per patient.
                    cachedAllergenDict.Add(patinhosvo.InPatId, bllz.SelectAllPatAllergenRecordByPatId(patinhosvo.InPatId, -1));
                }
                DataSet allergendt = cachedAllergenDict[patinhosvo.InPatId];
                porder.Comments = new string[1];
                // Only the first allergy row is reported: its allergen name goes to Comments[0]
                // and its reaction name to DiagnosisResult. With no rows, both are empty strings.
                if (allergendt != null && allergendt.Tables[0].Rows.Count > 0)
                {
                    var q = allergendt.Tables[0].Rows[0];
                    porder.Comments[0] = q["ALLERGEN_NAME"].ToString();
                    porder.DiagnosisResult = q["ALLERGEN_REACTION_NAME"].ToString();  
                }
                else
                {
                    porder.Comments[0] = string.Empty;
                    porder.DiagnosisResult = string.Empty;
                }

                porder.ServerOrganization = hospitalvo.HospitalName;//发源机构名
                // EpisodeID and DocOrderId both carry the order id.
                porder.EpisodeID = retrieve.DocOrderId;//就诊次序号 就诊申请单编码
                porder.InTime = patinhosvo.PatInTime.ToString("yyyyMMdd");//入院时间	
                porder.OutTime = string.Empty;//出院时间	
                porder.AdmissionType = "住院";//就诊类型

                // The attending doctor of the stay. A null user leaves both doctor and department
                // empty.
                SystemUser systemvo = GetSystemUserForCache(patinhosvo.PatInChargeDocId, ref cachedUserDict);

                if (systemvo != null)
                {
                    porder.AdmissionDoctor = systemvo.UserName;//就诊医生

                    if (!cacheDeptDict.ContainsKey(systemvo.DeptId))
                    {
                        // Department cached by the doctor's DeptId.
                        cacheDeptDict.Add(systemvo.DeptId, departmentbll.GetDepartmentById(systemvo.DeptId));
                    }
                    ZYHISModel.Department departmentvo = cacheDeptDict[systemvo.DeptId];
                    porder.AdmissionDepart = departmentvo.DeptName;//就诊科室
                }
                else
                {
                    porder.AdmissionDoctor = string.Empty;
                    porder.AdmissionDepart = string.Empty;
                }

                SystemUser vo = new SystemUser();
                Department departmentvo1 = null;

                if (inorders != null)
                {
                    // The first order row supplies the executing nurse (ExecNurseId), whose name,
                    // department and role become the document author.
                    inorder = inorders[0];
                    vo = GetSystemUserForCache(inorders[0].ExecNurseId, ref cachedUserDict);

                    porder.AuthorName = vo.UserName;
                    // This department lookup is not cached. departmentvo1 is reused for the
                    // executed-order case further down.
                    departmentvo1 = departmentbll.GetDepartmentById(vo.DeptId);
                    porder.AuthorInstitution = departmentvo1.DeptName;
                    porder.AuthorRole = vo.roleName;//拟制者角色名称	
                    porder.AuthorSpecialty = string.Empty;//拟制者专业
                }

                porder.DocOrderId = item.DocOrderId.ToString();//临床文档事件唯一标识
                #region 获取内容
                //医嘱实体
                POCD_MT000040 pocd = new POCD_MT000040();

                // pocd is the order document body, and its XML text becomes porder.Content.
                pocd.InPatCode = patinhosvo.PatInHosCode;
                pocd.Telecom = patinhosvo.LinkmanPhone;
                pocd.CardId = inpatvo.PatIdcard;
                pocd.PatName = inpatvo.InPatName;
                //性别转换
                ConvertDictMoel condictn = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, inpatvo.Sex.ToString());
                // Sex comes from the patient record's Sex value, mapped with the Sex dictionary.
                pocd.Sex.code = condictn.ConId;//性别编码	
                pocd.Sex.name = condictn.ConName;//性别名称
                pocd.Sex.syscode = condictn.ConCodeId;//性别编码系统	
                pocd.Sex.sysname = condictn.ConCode;//性别编码名称

                DateTime dtNow = hisDataObj.DateTimeNow;
                // Age in whole years is the year difference, minus one if this year's birthday has
                // not come yet. Example: a year difference of 40, with the current month equal to
                // the birth month but day 10 before birth day 15, gives 39.
                int currentAge = dtNow.Year - inpatvo.Birthdate.Year;

                if (dtNow.Month < inpatvo.Birthdate.Month ||
                   (dtNow.Month == inpatvo.Birthdate.Month
                         && dtNow.Day < inpatvo.Birthdate.Day))
                {
                    currentAge--;
                }
                // A birth date later than now would give a negative age, so it is clamped to 0.
                string _age = (currentAge < 0 ? 0 : currentAge).ToString();
                // Age is sent as a value and unit pair.
                pocd.Age = new string[2] { _age, "岁" };


                pocd.HospCode = hospitalvo.HospitalCode;
                pocd.HospName = hospitalvo.HospitalName;

                pocd.OrderTime = item.InsertTime.ToString("yyyyMMddHHmmss");
                pocd.OrderSysId = item.OrderDocId;

                // The ordering doctor comes from the cache. Its name and department also form the
                // document Author array.
                SystemUser vo2 = GetSystemUserForCache(item.OrderDocId, ref cachedUserDict);

                pocd.OrderSysName = ((ZYHISModel.User)vo2).UserName;
                pocd.BedId = patinhosvo.BedId.ToString();
                // Bed cached by BedId; BedNo is sent as the bed name.
                if (!cacheBedDict.ContainsKey(patinhosvo.BedId))
                {
                    cacheBedDict.Add(patinhosvo.BedId, faceWardsComm.GetBedInfoById(patinhosvo.BedId));
                }
                ZYHISModel.Bed.Bed bedvo = cacheBedDict[patinhosvo.BedId];
                pocd.BedName = bedvo.BedNo;
                pocd.WardId = patinhosvo.PatWardId;
                // Ward cached by PatWardId. Its UnitDeptId is used as the document department and
                // resolved through the shared department cache.
                if (!cacheWardDict.ContainsKey(patinhosvo.PatWardId))
                {
                    cacheWardDict.Add(patinhosvo.PatWardId, wardbll.GetWardById(patinhosvo.PatWardId));
                }
                Ward wardvo = cacheWardDict[patinhosvo.PatWardId];
                pocd.WardName = wardvo.WardName;
                pocd.DeptId = (wardvo).UnitDeptId;
                if (!cacheDeptDict.ContainsKey(wardvo.UnitDeptId))
                {
                    cacheDeptDict.Add(wardvo.UnitDeptId, departmentbll.GetDepartmentById(wardvo.UnitDeptId));
                }
                ZYHISModel.Department departmentvo3 = cacheDeptDict[wardvo.UnitDeptId];
                pocd.DeptName = departmentvo3.DeptName;

                // OrderType 1 is labelled long-term, and every other value temporary. The code is
                // the raw number as text.
                pocd.OrderType.code = inorder.OrderType.ToString();
                pocd.OrderType.name = inorder.OrderType == 1 ? "长期医嘱" : "临时医嘱";
                pocd.OrderType.syscode = "2.16.156.10011.2.3.2.58";
                pocd.OrderType.sysname = "医嘱类别代码表";

                // The order class comes from the DoctorProjectsType dictionary, using the order's
                // OrderClassId.
                ConvertDictMoel condictm = ConvertDict(ZYHISModel.CommonEnumData.DataType.DoctorProjectsType, item.OrderClassId.ToString());

                // An empty ConName is treated as no mapping, and the fixed other-order class "99"
                // with its literal code system is sent instead.
                if (condictm.ConName != string.Empty)
                {
                    pocd.OrderClass.code = condictm.ConId;
                    pocd.OrderClass.name = condictm.ConName;
                    pocd.OrderClass.syscode = condictm.ConCodeId;
                    pocd.OrderClass.sysname = condictm.ConCode;
                }       
                else
                {                    
                    pocd.OrderClass.code = "99";
                    pocd.OrderClass.name = "其他医嘱";
                    pocd.OrderClass.syscode = "2.16.156.10011.2.3.1.268";
                    pocd.OrderClass.sysname = "医嘱项目类型代码表";
                }
                pocd.OrderContent = item.OrderName;//医嘱项目内容
                // Start and end dates come from the first order row, in 8-digit form.
                pocd.BeginTime = inorder.StartTime.ToString("yyyyMMdd");
                pocd.EndTime = inorder.EndTime.ToString("yyyyMMdd");

                if (!cacheDeptDict.ContainsKey(vo2.DeptId))
                {
                    cacheDeptDict.Add(vo2.DeptId, departmentbll.GetDepartmentById(vo2.DeptId));
                }
                ZYHISModel.Department departmentvo4 = cacheDeptDict[vo2.DeptId];

                // Author holds the order time, doctor id, doctor name and the doctor's department
                // name, in that order.
                pocd.Author = new string[]{
                    pocd.OrderTime, pocd.OrderSysId,pocd.OrderSysName,departmentvo4.DeptName
                };

                // exec holds the date, person id and person name of the actor for the order's
                // status. deptId is that person's department, used for the OrderExec entry.
                string[] exec = new string[0];
                string deptId = string.Empty;

                // Status 7 uses the executing nurse (vo from the first order row) and the last
                // execution time. Status 9 uses the stopping nurse, or the stopping doctor when no
                // nurse user is found. Statuses 1 and 3 use the signing nurse with the row's
                // insert time. All other statuses use the signing nurse with the last execution
                // time.
                switch (inorder.OrderStatus)
                {
                    case 7://已执行
                        exec = new string[] { inorder.LastExecTime.ToString("yyyyMMdd"), inorder.ExecNurseId, ((ZYHISModel.User)vo).UserName };
                        deptId = vo.DeptId;
                        break;
                    case 9://已停嘱
                        // The nurse lookup result, including null, is cached, so the doctor
                        // fallback is reached again for the same missing nurse without a new
                        // query.
                        vo = GetSystemUserForCache(inorder.StopNurseId, ref cachedUserDict);
                        if (vo == null)
                        {
                            // Doctor fallback: the date is StopTime and the department StopDeptId.
                            vo = GetSystemUserForCache(item.StopDocId, ref cachedUserDict);
                            exec = new string[] { inorder.StopTime.ToString("yyyyMMdd"), inorder.StopDocId, ((ZYHISModel.User)vo).UserName };
                            deptId = inorder.StopDeptId;
                        }
                        else
                        {
                            // Nurse found: the date is NurseStopTime and the department
                            // StopNurseDeptId.
                            exec = new string[] { inorder.NurseStopTime.ToString("yyyyMMdd"), inorder.StopDocId, ((ZYHISModel.User)vo).UserName };
                            deptId = inorder.StopNurseDeptId;
                        }
                        break;
                    case 1:
                    case 3:
                        SystemUser userinfo = GetSystemUserForCache( inorder.SignNurseId, ref cachedUserDict);
                        exec = new string[] { inorder.InsertTime.ToString("yyyyMMdd"), inorder.SignNurseId, ((ZYHISModel.User)userinfo).UserName };
                        deptId = userinfo.DeptId;
                        break;
                    default:
                        SystemUser userinfo1 = GetSystemUserForCache(inorder.SignNurseId, ref cachedUserDict);
                        exec = new string[] { inorder.LastExecTime.ToString("yyyyMMdd"), inorder.SignNurseId, ((ZYHISModel.User)userinfo1).UserName };
                        deptId = (userinfo1).DeptId;
                        break;
                }
                // The same three-item actor array is sent as check, participant, stop and cancel.
                pocd.OrderCheck = exec;
                pocd.Participant = exec;
                pocd.OrderStop = exec;
                pocd.OrderCancel = exec;
                // State is "1" only for status 7; every other status sends "0".
                pocd.OrderState = inorder.OrderStatus == 7 ? "1" : "0";//执行状态
                if (inorder.OrderStatus == 7)//执行
                {
                    // For executed orders, the department name comes from departmentvo1, the
                    // executing nurse's department found above.
                    pocd.OrderExec = new string[] { inorder.LastExecTime.ToString("yyyyMMdd"), inorder.ExecNurseId, ((ZYHISModel.User)vo).UserName, departmentvo1.DeptName };
                }
                else
                {
                    // Other statuses resolve deptId through the cache. An empty or unknown deptId
                    // is cached with whatever the lookup returns.
                    if (!cacheDeptDict.ContainsKey(deptId))
                    {
                        cacheDeptDict.Add(deptId, departmentbll.GetDepartmentById(deptId));
                    }

                    pocd.OrderExec = new string[] { exec[0], exec[1], exec[2], cacheDeptDict[deptId].DeptName };
                }
                pocd.DrugOrderId = string.Empty;//关联药品医嘱编码
                // OrderProp 1 links the document to the order's OrderId; other orders send an
                // empty link.
                if (inorder.OrderProp == 1)//药品
                {
                    pocd.DrugOrderId = item.OrderId.ToString();
                }
                pocd.InspAppId = string.Empty;//关联检查检验项目申请编码

                // The document XML is UTF-8 encoded and base64-wrapped, so it travels as plain
                // text inside the request.
                porder.Content = ConvertBase64(pocd.ToString());
                #endregion
                //invoke the remote service by ws
                rpstxml = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
                // Each reply overwrites ReturnXml, so after a full run it holds only the last
                // order's reply.
                SetReturnXml(true, rpstxml);
                // The first failed acknowledgement stops the loop. Orders already sent stay sent
                // and the rest are not sent. The failing reply remains in ReturnXml and ErrorStr.
                if (!IsSucc)
                {
                    return;
                }
            }

            // Reached only when every order was acknowledged or skipped. With no orders at all,
            // the method reports success without sending anything, and ReturnXml keeps its earlier
            // value.
            IsSucc = true;
            ErrorStr = "医嘱注册成功！";
        }


        /// <summary>
        ///（#200907）ZYS1706 医院向护通上传门诊处方
        /// </summary>
        public void ProvideAndRegisterDocumentSetZYCF(string message)
        {
            // Uploads outpatient prescriptions as clinical documents. PresCodeIds lists
            // prescription codes and OutPatId names the patient. For each matching main order
            // whose prescription type is the western-medicine or Chinese-medicine type, a document
            // of the matching shape is built. It is then base64-encoded and sent under the fixed
            // action ProvideAndRegisterDocumentSet-b. Sending stops at the first failure, and no
            // log entry is written.
            XmlDocument xmldoc = new XmlDocument();
            ZYHISBLLComm.Customer.CustomerInformationBLL customerinformationbll = new ZYHISBLLComm.Customer.CustomerInformationBLL(hisDataObj);
            ZYHISBLLComm.PAT.PatAllergenRecordBL patallergenrecordbll = new ZYHISBLLComm.PAT.PatAllergenRecordBL(transfer, hisDataObj);
            ZYHISBLLComm.Order.MainOrderBL mainorderbll = new ZYHISBLLComm.Order.MainOrderBL(hisDataObj);
            ZYHISBLLComm.HospitalBL hospitalbll = new ZYHISBLLComm.HospitalBL(hisDataObj);
            ZYHISBLLMZYSZ.Register.PatRegisterBL patregisterbll = new ZYHISBLLMZYSZ.Register.PatRegisterBL(hisDataObj);
            ZYHISBLLComm.IDepartmentBL departmentbll = new ZYHISBLLComm.DepartmentBL(hisDataObj);
            IOutPrescriptionInfoDAL prescriptionInfoDal = GetDALInstance<IOutPrescriptionInfoDAL>(transfer);
            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            IFrequenciesDAL frequenciesDAL = GetDALInstance<IFrequenciesDAL>(transfer);

            xmldoc.LoadXml(message);

            // Codes are split on commas, with empties dropped and duplicates removed, then joined
            // back into one comma list for the order query. Example: "A,,B,A" becomes "A,B".
            IEnumerable<string> tempcorderids = xmldoc.SelectSingleNode("//data//PresCodeIds").InnerText.Split(new string[] { ",", }, StringSplitOptions.RemoveEmptyEntries).Distinct();
            string allDocorderids = string.Join(",", tempcorderids);
            // OutPatId must parse as a decimal; decimal.Parse throws otherwise.
            decimal outpatid = decimal.Parse(xmldoc.SelectSingleNode("//data//OutPatId").InnerText);
            //医院信息
            Hospitals hospitalvo = hospitalbll.GetHospital(hisDataObj.HospitalId);
            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }
            //客户信息
            var vw = (from s in customerinformationbll.GetList("1=1").Tables[0].Rows.Cast<DataRow>()
                      select new
                      {
                          HospName = s["CUSTOMER_NAME"].ToString(),
                          HospWeb = s["CUSTMOER_WEB"].ToString(),
                          HospTel = s["CUSTMOER_TELL"].ToString(),
                          HospEmail = s["CUSTMOER_EMAIL"].ToString()
                      }).ToList()[0];

            // Main orders matching the prescription codes for this patient. One document is built
            // per order row, not per prescription.
            List<ZYHISModel.MainOrders> mainorders = ((ZYHISBLLComm.Order.AbstractMainOrderBL)mainorderbll).GetMZYSZCFOrderForParamByPresCode(allDocorderids, outpatid);

            ZYHISBLLComm.Out.OutPatBL outpatbll = new ZYHISBLLComm.Out.OutPatBL(hisDataObj);

            // Patient record fetched with 0 as the second argument. Its name, card number, sex and
            // birth date fill every document.
            ZYHISModel.OutPAT outpatinfo = ((ZYHISBLLComm.Out.AbstractOutPatBL)outpatbll).GetOutPat(outpatid, 0);

            // Allergy records by patient, with -1 in the first position. The same first row is
            // used for every order.
            var allergendt = patallergenrecordbll.SelectAllPatAllergenRecordByPatId(-1, outpatid);

            // Per-call caches for registrations, departments, users, prescription headers and
            // frequencies, so repeated ids cost one lookup each.
            Dictionary<decimal, RegisterInfo> cached = new Dictionary<decimal, RegisterInfo>();
            Dictionary<string, Department> cacheDept = new Dictionary<string, Department>();
            Dictionary<string, ZYHISModel.SystemUser> cachedUserDict = new Dictionary<string, SystemUser>();
            Dictionary<string, OutPrescriptionInfo> cachedPrescription = new Dictionary<string, OutPrescriptionInfo>();
            Dictionary<decimal, ZYHISModel.DICT.Frequencies> cachedFrequencies = new Dictionary<decimal, ZYHISModel.DICT.Frequencies>();
            foreach (ZYHISModel.MainOrders item in mainorders)
            {
                // Prescription header cached by PresCode, so several orders in one prescription
                // share one lookup.
                if (!cachedPrescription.ContainsKey(item.PresCode))
                {
                    cachedPrescription.Add(item.PresCode, prescriptionInfoDal.SelectOutPrescriptionInfo(item.PresCode));
                }
                OutPrescriptionInfo outpresvo = cachedPrescription[item.PresCode];
                // Only the two prescription type texts 西药处方 and 中药处方 are uploaded. Other types are
                // skipped without any message.
                if ((outpresvo.PrescriptionType != "西药处方") && (outpresvo.PrescriptionType != "中药处方"))
                {
                    continue;
                }
                ProvideAndRegisterDocumentSetRequest porder = new ProvideAndRegisterDocumentSetRequest();
                // With an empty uId each order gets its own GUID; with uId, all documents share
                // it.
                porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
                porder.Id = porder.Id == string.Empty ? Guid.NewGuid().ToString() : porder.Id;
                porder.Title = outpresvo.PrescriptionType;//门诊病历标题MR MR 门诊记录  
                // RegisterId doubles as the source patient id for outpatient documents.
                porder.SourcePatientID = item.RegisterId.ToString();//发源机构患者EID
                porder.SourcePatientName = outpatinfo.PatName;//发源机构患者姓名	    
                porder.HealthCardId = outpatinfo.PatIdcard;//健康卡号	
                porder.IdentityId = outpatinfo.PatIdcard;//省份证号	
                //医院信息	
                porder.organization = hospitalvo.HospitalCode;
                porder.HospAddress = new string[] { "中国", "某省", "某市", "示例区示例路", "1号", "000000\u00A0" };
                porder.HospName = hospitalvo.HospitalName;
                porder.TelephoneNumber = vw.HospTel;
                porder.HospEmailAddress = vw.HospEmail;
                // Here the time keeps the full 14-digit form, while the in-patient upload uses 8
                // digits.
                porder.SubmissionTime = item.CreateTime.ToString("yyyyMMddHHmmss");//门诊记录提交时间
                porder.CreateTime = porder.SubmissionTime;

                porder.Comments = new string[1];
                // Only the first allergy row is used, and both fields are empty when there are
                // none.
                if (allergendt != null && allergendt.Tables[0].Rows.Count > 0)
                {
                    var q = allergendt.Tables[0].Rows[0];
                    porder.Comments[0] = q["ALLERGEN_NAME"].ToString();
                    porder.DiagnosisResult = q["ALLERGEN_REACTION_NAME"].ToString();   //"过敏反应名称
                }
                else
                {
                    porder.Comments[0] = string.Empty;
                    porder.DiagnosisResult = string.Empty;
                }

                porder.ServerOrganization = hospitalvo.HospitalName;//发源机构名	
                porder.EpisodeID = item.MainOrderId.ToString();//就诊次序号 
                //就诊信息
                ZYHISModel.RegisterInfo registervo;
                // Registration record cached by RegisterId; its time becomes InTime.
                if (cached.ContainsKey(item.RegisterId))
                {
                    registervo = cached[item.RegisterId];
                }
                else
                {
                    registervo = patregisterbll.GetRegister(item.RegisterId);
                    cached.Add(item.RegisterId, registervo);
                }
                porder.InTime = registervo.RegisterTime.ToString("yyyyMMdd");
                porder.OutTime = string.Empty;
                porder.AdmissionType = "门诊";
                // Billing department, cached. When it is null, AdmissionDepart is not assigned in
                // this iteration.
                if (!cacheDept.ContainsKey(item.BillDeptId))
                {
                    cacheDept.Add(item.BillDeptId, departmentbll.GetDepartmentById(item.BillDeptId));
                }
                ZYHISModel.Department departmentvo = cacheDept[item.BillDeptId];
                if (departmentvo != null)
                {
                    porder.AdmissionDepart = departmentvo.DeptName;
                }

                // The prescribing doctor. A null user clears both doctor and department,
                // overriding the department set above.
                SystemUser vo = GetSystemUserForCache(item.DocSysId, ref cachedUserDict);
                if (vo != null)
                {
                    porder.AdmissionDoctor = vo.UserName;
                }
                else
                {
                    porder.AdmissionDoctor = string.Empty;
                    porder.AdmissionDepart = string.Empty;
                }
                // The same cached user as vo; it is cast to User for the author name.
                ZYHISModel.SystemUser userinfo = GetSystemUserForCache(item.DocSysId, ref cachedUserDict);

                porder.AuthorName = ((ZYHISModel.User)userinfo).UserName; //拟制者名	
                // The executing department is looked up without caching and names the author
                // institution.
                Department exeDept = departmentbll.GetDepartmentById(item.ExeDeptId);  
                porder.AuthorInstitution = exeDept.DeptName;//拟制者单位	
                // A null role name becomes an empty string.
                porder.AuthorRole = userinfo.roleName ?? string.Empty;//拟制者角色	
                porder.AuthorSpecialty = string.Empty;//拟制者专业
                porder.DocOrderId = item.MainOrderId.ToString();//就诊申请单编码
                #region 获取内容
                string yaoji = string.Empty;

                // Western prescription document (ClinicalDocumentW).
                if (outpresvo.PrescriptionType == "西药处方")
                {
                    ClinicalDocumentW presc = new ClinicalDocumentW();
                    presc.Id = porder.DocOrderId;
                    presc.CreateTime = porder.CreateTime;
                    presc.PresCode = item.MainOrderId.ToString();
                    presc.RegisterId = item.RegisterId.ToString();
                    presc.IdCardNo = outpatinfo.PatIdcard;
                    presc.OutPatName = outpatinfo.PatName;
                    //性别转换
                    ConvertDictMoel condictw = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, outpatinfo.Sex.ToString());
                    // Sex comes from the patient record, mapped with the Sex dictionary.
                    presc.Sex.code = condictw.ConId;//性别编码	
                    presc.Sex.name = condictw.ConName;//性别名称
                    presc.Sex.syscode = condictw.ConCodeId;//性别编码系统	
                    presc.Sex.sysname = condictw.ConCode;//性别编码名称

                    DateTime dtNow = hisDataObj.DateTimeNow;
                    // Age uses the same birthday rule as the in-patient document, clamped at 0,
                    // and is sent as a bare number without a unit.
                    int currentAge = dtNow.Year - outpatinfo.Birthdate.Year;
                    if (dtNow.Month < outpatinfo.Birthdate.Month ||
                       (dtNow.Month == outpatinfo.Birthdate.Month
                             && dtNow.Day < outpatinfo.Birthdate.Day))
                    {
                        currentAge--;
                    }
                    presc.Age = (currentAge < 0 ? 0 : currentAge).ToString();

                    // The department and doctor fields reuse what was placed on porder above.
                    presc.DeptName = porder.AdmissionDepart;
                    presc.HospId = hospitalvo.HospitalCode;
                    presc.HospName = hospitalvo.HospitalName;
                    presc.PresCreateTime = item.CreateTime.ToString("yyyyMMdd");
                    presc.PresDocId = item.DocSysId;
                    // The audit, deploy, check and send roles all carry the prescribing doctor's
                    // name. The send role's id is ExeSysId, while the others use DocSysId.
                    presc.PresDocName = porder.AdmissionDoctor;//医生
                    presc.PresAuditDocId = item.DocSysId;
                    presc.PresAuidtDocName = porder.AdmissionDoctor;
                    presc.PresDeployDocId = item.DocSysId;
                    presc.PresDeployDocName = porder.AdmissionDoctor;
                    presc.PresCheckDocId = item.DocSysId;
                    presc.PresCheckDocName = porder.AdmissionDoctor;
                    presc.PresSendDocId = item.ExeSysId;
                    presc.PresSendDocName = porder.AdmissionDoctor;

                    // An empty UsageId is looked up as "-1" in the route dictionary.
                    string usageId = outpresvo.UsageId == "" ? "-1" : outpresvo.UsageId;
                    ConvertDictMoel condictww = ConvertDict(ZYHISModel.CommonEnumData.DataType.UseOfMedicine,usageId);
                    presc.MedicationUse.code = condictww.ConId;//用药途径编码
                    presc.MedicationUse.name = condictww.ConName;//用药途径名称
                    presc.MedicationUse.syscode = condictww.ConCodeId;//药物用药途径编码系统
                    presc.MedicationUse.sysname = condictww.ConCode;//药物用药途径名称

                    presc.Dosage = item.Dose.ToString();
                    presc.DosageUnit = item.DoseUnit;
                    // Frequency record cached by FrequencyId; its name is sent as text.
                    if (!cachedFrequencies.ContainsKey(item.FrequencyId))
                    {
                        cachedFrequencies.Add(item.FrequencyId,
                            frequenciesDAL.SelectFrequenciesByID(item.FrequencyId));
                    }
                    ZYHISModel.DICT.Frequencies frevo = cachedFrequencies[item.FrequencyId];
                    presc.Frequency = frevo.FrequencyName;

                    //药物剂型编码
                    presc.DosageForm.code = "00";
                    // The dosage form fields are literals, the same as in AddActOrder.
                    presc.DosageForm.name = "原料";
                    presc.DosageForm.syscode = "2.16.156.10011.2.3.1.211";
                    presc.DosageForm.sysname = "药物剂型代码表";

                    presc.DrugName = item.OrderName;//药物名称	
                    presc.DrugSpec = item.Spec;//药物规格	
                    // The total dosage is sent as the single dose value.
                    presc.DrugSumDosage = item.Dose.ToString();//药物总剂量（开立量）
                    presc.PresDay = item.DaysCount.ToString();//处方天数	
                    presc.PresGroupId = item.PresCode;//处方组	
                    // The amount is unit price times quantity; for example, 12.5 × 4 gives 50.
                    presc.PresPrice = item.Price * item.Quantity;//医嘱金额	
                    presc.Memo = item.Memo;//医嘱备注	
                    // Only the code of the ICD lookup pair is used; the name comes from the
                    // prescription header.
                    presc.WestDiagnosisCode = GetICD10Diagnose(outpresvo.DiagnoseIdWestMed)[0];//西医诊断编码
                    presc.WestDiagnosisName = outpresvo.DiagnoseNameWestMed;//西医诊断名

                    yaoji = presc.ToString();
                }
                else if (outpresvo.PrescriptionType == "中药处方")
                {
                    // Chinese-medicine prescription document (ClinicalDocument), with the same
                    // header fields plus sign time, prescription type and traditional diagnosis.
                    ClinicalDocument presc = new ClinicalDocument();
                    presc.Id = porder.DocOrderId;
                    presc.CreateTime = porder.CreateTime;
                    presc.PresCode = item.MainOrderId.ToString();
                    presc.RegisterId = item.RegisterId.ToString();
                    presc.IdCardNo = outpatinfo.PatIdcard;
                    presc.OutPatName = outpatinfo.PatName;
                    //性别转换
                    ConvertDictMoel condictw = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, outpatinfo.Sex.ToString());
                    presc.Sex.code = condictw.ConId;//性别编码	
                    presc.Sex.name = condictw.ConName;//性别名称
                    presc.Sex.syscode = condictw.ConCodeId;//性别编码系统	
                    presc.Sex.sysname = condictw.ConCode;//性别编码名称
                    DateTime dtNow = hisDataObj.DateTimeNow;

                    int currentAge = dtNow.Year - outpatinfo.Birthdate.Year;

                    if (dtNow.Month < outpatinfo.Birthdate.Month ||
                       (dtNow.Month == outpatinfo.Birthdate.Month
                             && dtNow.Day < outpatinfo.Birthdate.Day))
                    {
                        currentAge--;
                    }
                    presc.Age = (currentAge < 0 ? 0 : currentAge).ToString();

                    presc.DeptName = porder.AdmissionDepart;
                    presc.HospId = hospitalvo.HospitalCode;
                    presc.HospName = hospitalvo.HospitalName;
                    presc.PresCreateTime = item.CreateTime.ToString("yyyyMMdd");
                    presc.PresDocId = item.DocSysId;
                    presc.PresDocName = porder.AdmissionDoctor;

                    // Signed orders report SignTime; all others report CreateTime as the sign
                    // date.
                    if (item.OrderStatus == (int)ZYHISModel.CommonEnumData.EMROrderStatus.Sign)
                    {
                        presc.SignTime = item.SignTime.ToString("yyyyMMdd");
                    }
                    else
                    {
                        presc.SignTime = item.CreateTime.ToString("yyyyMMdd");
                    }

                    presc.PresAuditDocId = item.DocSysId;
                    presc.PresAuidtDocName = porder.AdmissionDoctor;
                    presc.PresDeployDocId = item.DocSysId;
                    presc.PresDeployDocName = porder.AdmissionDoctor;
                    presc.PresCheckDocId = item.DocSysId;
                    presc.PresCheckDocName = porder.AdmissionDoctor;
                    presc.PresSendDocId = item.ExeSysId;
                    presc.PresSendDocName = porder.AdmissionDoctor;

                    string usageId = outpresvo.UsageId == "" ? "-1" : outpresvo.UsageId;
                    // Route mapping with the UseOfMedicine dictionary, with "-1" for an empty
                    // UsageId.
                    ConvertDictMoel condictww = ConvertDict(ZYHISModel.CommonEnumData.DataType.UseOfMedicine,usageId);
                    presc.MedicationUse.code = condictww.ConId;//用药途径编码
                    presc.MedicationUse.name = condictww.ConName;//用药途径名称
                    presc.MedicationUse.syscode = condictww.ConCodeId;//药物用药途径编码系统
                    presc.MedicationUse.sysname = condictww.ConCode;//药物用药途径名称

                    presc.Dosage = item.Dose.ToString();//药物单次用量数值	
                    presc.DosageUnit = item.DoseUnit;//药物单次用量单位	
                    //药物剂型编码
                    presc.DosageForm.code = "00";
                    presc.DosageForm.name = "原料";
                    presc.DosageForm.syscode = "2.16.156.10011.2.3.1.211";
                    presc.DosageForm.sysname = "药物剂型代码表";

                    presc.DrugName = item.OrderName;//药物名称	
                    presc.DrugSpec = item.Spec;//药物规格	
                    presc.DrugSumDosage = item.Dose.ToString();//药物总剂量（开立量）
                    presc.PresDay = item.DaysCount.ToString();//处方天数	
                    presc.PresGroupId = item.PresCode;//处方组	

                    #region new
                    // The tablet count fields are sent empty.
                    presc.RecipelTablet = string.Empty;//处方片剂数(目)	
                    presc.RecipelTabletCount = string.Empty;//处方片剂数(片)		

                    #endregion
                    presc.UsageMethod = outpresvo.UsageMemo;//用药方法	
                    //处方类型
                    ConvertDictMoel condictwww = ConvertDict(ZYHISModel.CommonEnumData.DataType.PresType, "中药处方");
                    // The prescription type dictionary is keyed by the literal type text. When no
                    // code system is found, the fixed class "2" with its literal code system is
                    // sent instead.
                    if (condictwww.ConCodeId == string.Empty)
                    {
                        presc.PresType.code = "2";//处方类别编码
                        presc.PresType.name = "中成药处方";//处方类别名称
                        presc.PresType.syscode = "2.16.156.10011.2.3.2.40";//处方类别编码系统
                        presc.PresType.sysname = "处方类别代码表";//处方类别编码名称
                    }
                    else
                    {
                        presc.PresType.code = condictwww.ConId;//处方类别编码
                        presc.PresType.name = condictwww.ConName;//处方类别名称
                        presc.PresType.syscode = condictwww.ConCodeId;//处方类别编码系统
                        presc.PresType.sysname = condictwww.ConCode;//处方类别编码名称
                    }

                    // The amount is again unit price times quantity.
                    presc.PresPrice = item.Price * item.Quantity;//医嘱金额	
                    presc.Memo = item.Memo;//医嘱备注	
                    presc.WestDiagnosisCode = GetICD10Diagnose(outpresvo.DiagnoseIdWestMed)[0];//西医诊断编码		
                    presc.WestDiagnosisName = outpresvo.DiagnoseNameSymptom;//西医诊断名	
                    // One diagnosis lookup on DiagnoseIdChinMed feeds both the disease and the
                    // syndrome fields.
                    string[] diag = GetICD10Diagnose(outpresvo.DiagnoseIdChinMed);
                    presc.CnDiagnosis.code = diag[0];//中医病名编码
                    presc.CnDiagnosis.name = diag[1];//中医病名名称	
                    presc.CnDiagnosis.syscode = "2.16.156.10011.2.3.3.14";//中医病名编码系统	
                    presc.CnDiagnosis.sysname = "中医病证分类与代码表( GB/T 15657)";//中医病名编码名称
                    presc.TcmSyndrome.code = diag[0];
                    presc.TcmSyndrome.name = diag[1];
                    presc.TcmSyndrome.syscode = "2.16.156.10011.2.3.3.14";
                    presc.TcmSyndrome.sysname = "中医病证分类与代码表( GB/T 15657)";
                    yaoji = presc.ToString();
                }
                // Exactly one of the two branches has run, because other types were skipped above,
                // so yaoji is always set by one of them.
                porder.Content = ConvertBase64(yaoji);
                #endregion
                // The action is the fixed string here, not the Action field.
                string rpstxml = webseviceinter.ExecHIPMessageServer("ProvideAndRegisterDocumentSet-b", porder.ToString());
                SetReturnXml(true, rpstxml);
                // The first failure stops the loop, as in the in-patient upload. Orders already
                // sent remain sent.
                if (!IsSucc)
                {
                    return;
                }

            }
            // Reached only when every uploaded order was acknowledged. An empty or fully skipped
            // order list also ends here without any call.
            IsSucc = true;
            ErrorStr = "处方录入成功！";
        }



        #region 
        /// <summary>
        ///（#200907）追加驻院处方接口(简便版)
        /// </summary>
        public void ProvideAndRegisterDocumentSet_Simple(string message)
        {
            // Simplified upload. The whole incoming message, not a built document, is
            // base64-encoded into Content, and only the id is read from it. Errors are caught,
            // logged and reported as IsFlag 0.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            try
            {
                XmlDocument xmldoc = new XmlDocument();

                xmldoc.LoadXml(message);
                WebServiceIntercommection webseviceinter = new WebServiceIntercommection();

                ProvideAndRegisterDocumentSetRequest porder = new ProvideAndRegisterDocumentSetRequest();
                // Comments becomes an empty array, and HospAddress a six-slot array whose elements
                // are null. The reflection pass below touches only properties of type string, so
                // these arrays stay as set.
                porder.Comments = new string[0];
                porder.HospAddress = new string[6];

                porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
                // An empty or missing-text uId becomes a new GUID.
                porder.Id = string.IsNullOrEmpty(porder.Id) ? Guid.NewGuid().ToString() : porder.Id;
                porder.Content = ConvertBase64(message);

                // Every public string property that is still null is set to "", so serialization
                // sees empty strings instead of null.
                Type t = porder.GetType();  //使用Type类如下
                PropertyInfo[] props = t.GetProperties();
                foreach (PropertyInfo prop in props)
                {
                    String name = prop.Name;
                    object value = prop.GetValue(porder, null);
                    if (prop.PropertyType == typeof(string))
                    {
                        if (value == null)
                        {
                            prop.SetValue(porder, "", null);
                        }
                    }
                }
                // The reply is logged before interpretation.
                string rpstxml = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
                dal.InsertHlHtLog("xmlstr", rpstxml, 0, "ProvideAndRegisterDocumentSet_Simple-ServiceforHuLianHuTong");
                // SetReturnXml, called next, recomputes IsSucc and ErrorStr from the reply.
                IsSucc = true;
                ErrorStr = "医嘱注册成功！";
                SetReturnXml(true, rpstxml);

            }
            catch (Exception e)
            {
                // The full exception goes to the log, and only its message to ErrorStr.
                dal.InsertHlHtLog("error-ProvideAndRegisterDocumentSet_Simple", e.ToString(), 0, "ProvideAndRegisterDocumentSet_Simple");
                IsSucc = false;
                ErrorStr = e.Message;
            }

        }


        ///<summary>
        /// 医院向护通上传门诊处方（简便版）
        /// </summary>
        public void ProvideAndRegisterDocumentSetZYCF_Simple(string message)
        {
            // Same as ProvideAndRegisterDocumentSet_Simple, but with the fixed prescription
            // action, no log entry and no try/catch, so errors reach the caller.
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();


            ProvideAndRegisterDocumentSetRequest porder = new ProvideAndRegisterDocumentSetRequest();
            porder.Comments = new string[0];
            porder.HospAddress = new string[6];


            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            porder.Id = string.IsNullOrEmpty(porder.Id) ? Guid.NewGuid().ToString() : porder.Id;
            porder.Content = ConvertBase64(message);

            // The same null-to-empty pass over string properties as in the other simplified
            // upload.
            Type t = porder.GetType();  //使用Type类如下
            PropertyInfo[] props = t.GetProperties();
            foreach (PropertyInfo prop in props)
            {
                String name = prop.Name;
                object value = prop.GetValue(porder, null);
                if (prop.PropertyType == typeof(string))
                {
                    if (value == null)
                    {
                        prop.SetValue(porder, "", null);
                    }
                }
            }

            // Fixed action string, not the Action field.
            string rpstxml = webseviceinter.ExecHIPMessageServer("ProvideAndRegisterDocumentSet-b", porder.ToString());

            // SetReturnXml on the next line recomputes the outcome from the reply.
            IsSucc = true;
            ErrorStr = "处方录入成功！";
            SetReturnXml(true, rpstxml);

        }
        #endregion


        #endregion


        #region  提供者认可信息发往接口
        /// <summary>
        ///（#200909）扣费成功接口调取，ZYS1706 调用完成扣费之后 1222
        /// </summary>
        public void OutpatientSettlementAdd(string message)
        {
            // Notifies the remote side of a completed charge. The event id, patient id, encounter
            // type and amount are passed through as text.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN401001UV03 porder = new PRPA_IN401001UV03();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = this.HisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.CareEventID = xmldoc.SelectSingleNode("//data//CareEventID").InnerText;
            porder.PatientId = xmldoc.SelectSingleNode("//data//PatientId").InnerText;
            porder.TypeOfEncounter = xmldoc.SelectSingleNode("//data//TypeOfEncounter").InnerText;
            // The amount is not parsed or formatted; whatever text the request holds is sent.
            porder.OutAccount = xmldoc.SelectSingleNode("//data//OutAccount").InnerText;//结算金额
            porder.ReceiverId = xmldoc.SelectSingleNode("//data//ReceiverId").InnerText;
            porder.SenderId = xmldoc.SelectSingleNode("//data//SenderId").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "OutpatientSettlementAdd-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }
        #endregion


        #region 就诊卡信息的接口 （#201311） （#201314） （#201305）

        /// <summary>
        /// （#201311）ZYS1706调用，新增就诊卡信息的接口 1103
        /// </summary>
        public void VisitingCardInfoAdd(string message)
        {
            // Card registration message with the same request layout and field mapping as
            // PatientRegistryAddRequest, built on its own message type.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            PRPA_IN201311UV02002 porder = new PRPA_IN201311UV02002();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            // The hospital record is required for card scoping and the provider organisation.
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }

            // uId or a new GUID, as in every other method.
            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.Patient.Id = xmldoc.SelectSingleNode("//data//outPatId").InnerText;
            porder.Patient.StatusCode = "active";
            porder.Patient.EffectiveTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.Patient.PatientPerson.Id = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            porder.Patient.PatientPerson.Name = xmldoc.SelectSingleNode("//data//PatName").InnerText;
            porder.Patient.PatientPerson.Telecom = xmldoc.SelectSingleNode("//data//Tel").InnerText;

            //性别转换
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            porder.Patient.PatientPerson.AdministrativeGender.Code = condict.ConId;//性别编码
            porder.Patient.PatientPerson.AdministrativeGender.Name = condict.ConName;//性别名称
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystem = condict.ConCodeId;//性别编码系统
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystemName = condict.ConCode;//性别编码名称

            porder.Patient.PatientPerson.BirthTime = xmldoc.SelectSingleNode("//data//BirthDate").InnerText;

            porder.Patient.PatientPerson.Addr.streetAddressLine = xmldoc.SelectSingleNode("//data//Address").InnerText;
            porder.Patient.PatientPerson.Addr.state = xmldoc.SelectSingleNode("//data//Province").InnerText;
            porder.Patient.PatientPerson.Addr.city = xmldoc.SelectSingleNode("//data//city").InnerText;
            porder.Patient.PatientPerson.Addr.county = xmldoc.SelectSingleNode("//data//county").InnerText;
            porder.Patient.PatientPerson.Addr.streetNameBase = xmldoc.SelectSingleNode("//data//streetNameBase").InnerText;
            porder.Patient.PatientPerson.Addr.streetName = xmldoc.SelectSingleNode("//data//streetName").InnerText;
            porder.Patient.PatientPerson.Addr.houseNumber = xmldoc.SelectSingleNode("//data//houseNumber").InnerText;
            porder.Patient.PatientPerson.Addr.postalCode = xmldoc.SelectSingleNode("//data//postalCode").InnerText;


            //婚姻状态
            ConvertDictMoel condictr = ConvertDict(ZYHISModel.CommonEnumData.DataType.Marital, xmldoc.SelectSingleNode("//data//Marital").InnerText);
            porder.Patient.PatientPerson.maritalStatus.Code = condictr.ConId;
            porder.Patient.PatientPerson.maritalStatus.Name = condictr.ConName;
            porder.Patient.PatientPerson.maritalStatus.CodeSystem = condictr.ConCodeId;
            porder.Patient.PatientPerson.maritalStatus.CodeSystemName = condictr.ConCode;

            //民族
            ConvertDictMoel condicthr = ConvertDict(ZYHISModel.CommonEnumData.DataType.EthnicGroup, xmldoc.SelectSingleNode("//data//ethnicGroup").InnerText);
            porder.Patient.PatientPerson.ethnicGroup.Code = condicthr.ConId;
            porder.Patient.PatientPerson.ethnicGroup.Name = condicthr.ConName;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystem = condicthr.ConCodeId;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystemName = condicthr.ConCode;
            //民族

            //职业状态
            ConvertDictMoel condictor = ConvertDict(ZYHISModel.CommonEnumData.DataType.Occupation, xmldoc.SelectSingleNode("//data//occupation").InnerText);
            porder.Patient.PatientPerson.occupation.Code = condictor.ConId;
            porder.Patient.PatientPerson.occupation.Name = condictor.ConName;
            porder.Patient.PatientPerson.occupation.CodeSystem = condictor.ConCodeId;
            porder.Patient.PatientPerson.occupation.CodeSystemName = condictor.ConCode;
            //职业状态

            porder.Patient.PatientPerson.employerOrganizationName = xmldoc.SelectSingleNode("//data//employerOrganizationName").InnerText;
            porder.Patient.PatientPerson.employerOrganizationContactPartyTelecom = xmldoc.SelectSingleNode("//data//employerOrganizationContactTelecom").InnerText;

            //asOtherIDs
            porder.Patient.PatientPerson.asOtherIDs = new List<ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs>();
            // Card ids come only from /data/asOtherIDs/card, each scoped to the session hospital
            // code.
            foreach (XmlElement ix in xmldoc.SelectNodes(@"/data/asOtherIDs/card"))
            {
                porder.Patient.PatientPerson.asOtherIDs.Add(new ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs()
                {
                    Id = ix.SelectSingleNode("Code").InnerText,
                    scopingOrganizationId = hospitalvo.HospitalCode
                });
            }

            //asOtherIDs
            porder.Patient.PatientPerson.asOtherIDs = new List<ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs>();
            foreach (XmlElement ix in xmldoc.SelectNodes(@"/data/asOtherIDs/card"))
            {
                porder.Patient.PatientPerson.asOtherIDs.Add(new ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs()
                {
                    Id = ix.SelectSingleNode("Code").InnerText,
                    scopingOrganizationId = hospitalvo.HospitalCode
                });
            }


            porder.Patient.PatientPerson.personalRelationship.code = string.Empty;
            porder.Patient.PatientPerson.personalRelationship.telecom = xmldoc.SelectSingleNode("//data//Telecom").InnerText;
            porder.Patient.PatientPerson.personalRelationship.name = xmldoc.SelectSingleNode("//data//TelName").InnerText;

            porder.Patient.PatientPerson.providerOrganization.Id = hospitalvo.HospitalCode;
            porder.Patient.PatientPerson.providerOrganization.Name = hospitalvo.HospitalName;
            porder.Patient.PatientPerson.providerOrganization.Code = string.Empty;

            //档案类型 
            ConvertDictMoel condictorn = ConvertDict(ZYHISModel.CommonEnumData.DataType.Beneficiary, xmldoc.SelectSingleNode("//data//classId").InnerText);
            porder.Patient.PatientPerson.beneficiary.Code = condictorn.ConId;
            porder.Patient.PatientPerson.beneficiary.Name = condictorn.ConName;
            porder.Patient.PatientPerson.beneficiary.CodeSystem = condictorn.ConCodeId;
            porder.Patient.PatientPerson.beneficiary.CodeSystemName = condictorn.ConCode;

            //当前用户ID     
            porder.Patient.PatientPerson.assignedEntity.Code = hisDataObj.UserSysId;
            //当前用户名称
            porder.Patient.PatientPerson.assignedEntity.Name = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());
            // The reply is logged before interpretation.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "VisitingCardInfoAdd-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        ///  （#201314）ZYS1706调用，修改就诊卡信息的接口 1103
        /// </summary>
        public void VisitingCardInfoUpdate(string message)
        {
            // Card change message, with the same layout and mapping as VisitingCardInfoAdd.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN201314UV02002 porder = new PRPA_IN201314UV02002();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            HospitalBL bll1 = new HospitalBL(hisDataObj);
            Hospitals hospitalvo = bll1.GetHospital(hisDataObj.HospitalId);

            if (hospitalvo == null)
            {
                throw new Exception("无法获取医院相关信息！");
            }

            porder.Id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.Id == string.Empty)
            {
                porder.Id = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            // outPatId identifies the card holder being changed.
            porder.Patient.Id = xmldoc.SelectSingleNode("//data//outPatId").InnerText;
            porder.Patient.StatusCode = "active";
            porder.Patient.EffectiveTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.Patient.PatientPerson.Id = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            porder.Patient.PatientPerson.Name = xmldoc.SelectSingleNode("//data//PatName").InnerText;
            porder.Patient.PatientPerson.Telecom = xmldoc.SelectSingleNode("//data//Tel").InnerText;

            //性别转换
            ConvertDictMoel condict = ConvertDict(ZYHISModel.CommonEnumData.DataType.Sex, xmldoc.SelectSingleNode("//data//Sex").InnerText);
            porder.Patient.PatientPerson.AdministrativeGender.Code = condict.ConId;//性别编码
            porder.Patient.PatientPerson.AdministrativeGender.Name = condict.ConName;//性别名称
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystem = condict.ConCodeId;//性别编码系统
            porder.Patient.PatientPerson.AdministrativeGender.CodeSystemName = condict.ConCode;//性别编码名称

            porder.Patient.PatientPerson.BirthTime = xmldoc.SelectSingleNode("//data//BirthDate").InnerText;

            porder.Patient.PatientPerson.Addr.streetAddressLine = xmldoc.SelectSingleNode("//data//Address").InnerText;
            porder.Patient.PatientPerson.Addr.state = xmldoc.SelectSingleNode("//data//Province").InnerText;
            porder.Patient.PatientPerson.Addr.city = xmldoc.SelectSingleNode("//data//city").InnerText;
            porder.Patient.PatientPerson.Addr.county = xmldoc.SelectSingleNode("//data//county").InnerText;
            porder.Patient.PatientPerson.Addr.streetNameBase = xmldoc.SelectSingleNode("//data//streetNameBase").InnerText;
            porder.Patient.PatientPerson.Addr.streetName = xmldoc.SelectSingleNode("//data//streetName").InnerText;
            porder.Patient.PatientPerson.Addr.houseNumber = xmldoc.SelectSingleNode("//data//houseNumber").InnerText;
            porder.Patient.PatientPerson.Addr.postalCode = xmldoc.SelectSingleNode("//data//postalCode").InnerText;


            //婚姻状态
            ConvertDictMoel condictr = ConvertDict(ZYHISModel.CommonEnumData.DataType.Marital, xmldoc.SelectSingleNode("//data//Marital").InnerText);
            porder.Patient.PatientPerson.maritalStatus.Code = condictr.ConId;
            porder.Patient.PatientPerson.maritalStatus.Name = condictr.ConName;
            porder.Patient.PatientPerson.maritalStatus.CodeSystem = condictr.ConCodeId;
            porder.Patient.PatientPerson.maritalStatus.CodeSystemName = condictr.ConCode;

            //民族
            ConvertDictMoel condicthr = ConvertDict(ZYHISModel.CommonEnumData.DataType.EthnicGroup, xmldoc.SelectSingleNode("//data//ethnicGroup").InnerText);
            porder.Patient.PatientPerson.ethnicGroup.Code = condicthr.ConId;
            porder.Patient.PatientPerson.ethnicGroup.Name = condicthr.ConName;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystem = condicthr.ConCodeId;
            porder.Patient.PatientPerson.ethnicGroup.CodeSystemName = condicthr.ConCode;
            //民族

            //职业状态
            ConvertDictMoel condictor = ConvertDict(ZYHISModel.CommonEnumData.DataType.Occupation, xmldoc.SelectSingleNode("//data//occupation").InnerText);
            porder.Patient.PatientPerson.occupation.Code = condictor.ConId;
            porder.Patient.PatientPerson.occupation.Name = condictor.ConName;
            porder.Patient.PatientPerson.occupation.CodeSystem = condictor.ConCodeId;
            porder.Patient.PatientPerson.occupation.CodeSystemName = condictor.ConCode;
            //职业状态

            porder.Patient.PatientPerson.employerOrganizationName = xmldoc.SelectSingleNode("//data//employerOrganizationName").InnerText;
            porder.Patient.PatientPerson.employerOrganizationContactPartyTelecom = xmldoc.SelectSingleNode("//data//employerOrganizationContactTelecom").InnerText;

            //asOtherIDs
            porder.Patient.PatientPerson.asOtherIDs = new List<ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs>();
            // Card ids are read from /data/asOtherIDs/card, each needing a Code child.
            foreach (XmlElement ix in xmldoc.SelectNodes(@"/data/asOtherIDs/card"))
            {
                porder.Patient.PatientPerson.asOtherIDs.Add(new ServiceforHLHT.DTO.IntercommectionAbs.P_asOtherIDs()
                {
                    Id = ix.SelectSingleNode("Code").InnerText,
                    scopingOrganizationId = hospitalvo.HospitalCode
                });
            }


            porder.Patient.PatientPerson.personalRelationship.code = string.Empty;
            porder.Patient.PatientPerson.personalRelationship.telecom = xmldoc.SelectSingleNode("//data//Telecom").InnerText;
            porder.Patient.PatientPerson.personalRelationship.name = xmldoc.SelectSingleNode("//data//TelName").InnerText;

            porder.Patient.PatientPerson.providerOrganization.Id = hospitalvo.HospitalCode;
            porder.Patient.PatientPerson.providerOrganization.Name = hospitalvo.HospitalName;
            porder.Patient.PatientPerson.providerOrganization.Code = string.Empty;

            //档案类型 
            ConvertDictMoel condictorn = ConvertDict(ZYHISModel.CommonEnumData.DataType.Beneficiary, xmldoc.SelectSingleNode("//data//classId").InnerText);
            porder.Patient.PatientPerson.beneficiary.Code = condictorn.ConId;
            porder.Patient.PatientPerson.beneficiary.Name = condictorn.ConName;
            porder.Patient.PatientPerson.beneficiary.CodeSystem = condictorn.ConCodeId;
            porder.Patient.PatientPerson.beneficiary.CodeSystemName = condictorn.ConCode;

            //当前用户ID     
            porder.Patient.PatientPerson.assignedEntity.Code = hisDataObj.UserSysId;
            //当前用户名称
            porder.Patient.PatientPerson.assignedEntity.Name = ((ZYHISModel.User)hisDataObj.SystemUser).UserName;

            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "VisitingCardInfoUpdate-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#201305）ZYS1706调用，查询就诊卡信息的接口  1210
        /// </summary>
        public void VisitingCardInfoSelect(string message)
        {
            // Card query. Values pass through without dictionary mapping; SexId and Sex are sent
            // as code and display text.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN201305UV02001 porder = new PRPA_IN201305UV02001();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.ID = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.ID == string.Empty)
            {
                porder.ID = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");

            porder.QueryId = xmldoc.SelectSingleNode("//data//CardType").InnerText;//测试用 ： ALL
            // outPatCode fills the parameter list id.
            porder.ParameterListId = xmldoc.SelectSingleNode("//data//outPatCode").InnerText;
            porder.LivingSubjectAdministrativeGende = xmldoc.SelectSingleNode("//data//SexId").InnerText;//性别
            porder.LivingSubjectAdministrativeGenderValueDisplayName = xmldoc.SelectSingleNode("//data//Sex").InnerText;//性别
            porder.livingSubjectId = xmldoc.SelectSingleNode("//data//IdCard").InnerText;
            porder.livingSubjectName = xmldoc.SelectSingleNode("//data//PatName").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged, then interpreted.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "VisitingCardInfoSelect-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }
        #endregion


        #region 预约转诊的接口 #030101 #030102 #100000

        /// <summary>
        /// （#030101）ZYS1707 预约转诊，发布预约转诊时段信息 1112 ?
        /// </summary>
        public void SourceSchedulingInsert(string message)
        {
            // Publishes an appointment slot. Slot, time-frame and person fields come from the
            // request. The department name for ResourceSlotprofession, and the identity card and
            // name of the user IdentifiedEntityid, are looked up locally.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRSC_IN030101UV porder = new PRSC_IN030101UV();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.ID = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.ID == string.Empty)
            {
                porder.ID = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.AssignedPersonid = xmldoc.SelectSingleNode("//data//AssignedPersonid").InnerText;
            porder.AssignedPersonname = xmldoc.SelectSingleNode("//data//AssignedPersonname").InnerText;
            porder.ResourceSlotid = xmldoc.SelectSingleNode("//data//ResourceSlotid").InnerText;
            porder.ResourceSlotprofession = xmldoc.SelectSingleNode("//data//ResourceSlotprofession").InnerText;
            IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);
            // ResourceSlotprofession is treated as a department id, and a missing department gives
            // an empty name.
            Department department = departmentdal.SelectDepartmentById(porder.ResourceSlotprofession, true);
            porder.ResourceSlotprofessiondisplayName = department == null ? "" : department.DeptName;
            porder.ResourceSlottotalNumber = xmldoc.SelectSingleNode("//data//ResourceSlottotalNumber").InnerText;
            porder.ResourceSlotdeptId = xmldoc.SelectSingleNode("//data//ResourceSlotdeptId").InnerText;
            porder.ResourceSlotcode = xmldoc.SelectSingleNode("//data//ResourceSlotcode").InnerText;
            porder.ResourceSlotcodedisplayName = xmldoc.SelectSingleNode("//data//ResourceSlotcodedisplayName").InnerText;
            porder.IdentifiedEntityid = xmldoc.SelectSingleNode("//data//IdentifiedEntityid").InnerText;
            porder.IdentifiedEntitycode = xmldoc.SelectSingleNode("//data//IdentifiedEntitycode").InnerText;
            porder.IdentifiedEntitycodedisplayName = xmldoc.SelectSingleNode("//data//IdentifiedEntitycodedisplayName").InnerText;
            IUserDAL userdal = GetDALInstance<IUserDAL>(transfer);
            // User lookup with -1 as the second argument. A missing user leaves both identity card
            // and name empty.
            ZYHISModel.User user = userdal.SelectUserByUserSysId(porder.IdentifiedEntityid, -1);
            porder.IdentifiedEntityPersonid = user == null ? "" : user.UserIdcard;
            porder.IdentifiedEntityPersonname = user == null ? "" : user.UserName;
            porder.ResourceSlottimeFrame = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrame").InnerText;
            porder.ResourceSlottimeFramecode = xmldoc.SelectSingleNode("//data//ResourceSlottimeFramecode").InnerText;
            porder.ResourceSlottimeFramecodeoriginalText = xmldoc.SelectSingleNode("//data//ResourceSlottimeFramecodeoriginalText").InnerText;
            porder.ResourceSlottimeFrametotalFrameNumber = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrametotalFrameNumber").InnerText;
            // The effective low and high times pass through as text, without validation.
            porder.ResourceSlottimeFrameeffectiveTimelow = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrameeffectiveTimelow").InnerText;
            porder.ResourceSlottimeFrameeffectiveTimehigh = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrameeffectiveTimehigh").InnerText;
            porder.ResourceSlottimeFrameremainNumber = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrameremainNumber").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "SourceSchedulingInsert-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#030102）ZYS1706 预约转诊，发布预约转诊时段信息查询 1112
        /// </summary>
        public void SourceSchedulingUpdate(string message)
        {
            // Same field mapping as SourceSchedulingInsert, for the second slot message type.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            PRSC_IN030102UV porder = new PRSC_IN030102UV();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.ID = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.ID == string.Empty)
            {
                porder.ID = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.AssignedPersonid = xmldoc.SelectSingleNode("//data//AssignedPersonid").InnerText;
            porder.AssignedPersonname = xmldoc.SelectSingleNode("//data//AssignedPersonname").InnerText;
            porder.ResourceSlotid = xmldoc.SelectSingleNode("//data//ResourceSlotid").InnerText;
            porder.ResourceSlotprofession = xmldoc.SelectSingleNode("//data//ResourceSlotprofession").InnerText;
            IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);
            // Department name lookup, empty when not found.
            Department department = departmentdal.SelectDepartmentById(porder.ResourceSlotprofession, true);
            porder.ResourceSlotprofessiondisplayName = department == null ? "" : department.DeptName;
            porder.ResourceSlottotalNumber = xmldoc.SelectSingleNode("//data//ResourceSlottotalNumber").InnerText;
            porder.ResourceSlotdeptId = xmldoc.SelectSingleNode("//data//ResourceSlotdeptId").InnerText;
            porder.ResourceSlotcode = xmldoc.SelectSingleNode("//data//ResourceSlotcode").InnerText;
            porder.ResourceSlotcodedisplayName = xmldoc.SelectSingleNode("//data//ResourceSlotcodedisplayName").InnerText;
            porder.IdentifiedEntityid = xmldoc.SelectSingleNode("//data//IdentifiedEntityid").InnerText;
            porder.IdentifiedEntitycode = xmldoc.SelectSingleNode("//data//IdentifiedEntitycode").InnerText;
            porder.IdentifiedEntitycodedisplayName = xmldoc.SelectSingleNode("//data//IdentifiedEntitycodedisplayName").InnerText;
            IUserDAL userdal = GetDALInstance<IUserDAL>(transfer);
            // User lookup for the identified person, empty fields when not found.
            ZYHISModel.User user = userdal.SelectUserByUserSysId(porder.IdentifiedEntityid, -1);
            porder.IdentifiedEntityPersonid = user == null ? "" : user.UserIdcard;
            porder.IdentifiedEntityPersonname = user == null ? "" : user.UserName;
            porder.ResourceSlottimeFrame = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrame").InnerText;
            porder.ResourceSlottimeFramecode = xmldoc.SelectSingleNode("//data//ResourceSlottimeFramecode").InnerText;
            porder.ResourceSlottimeFramecodeoriginalText = xmldoc.SelectSingleNode("//data//ResourceSlottimeFramecodeoriginalText").InnerText;
            porder.ResourceSlottimeFrametotalFrameNumber = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrametotalFrameNumber").InnerText;
            porder.ResourceSlottimeFrameeffectiveTimelow = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrameeffectiveTimelow").InnerText;
            porder.ResourceSlottimeFrameeffectiveTimehigh = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrameeffectiveTimehigh").InnerText;
            porder.ResourceSlottimeFrameremainNumber = xmldoc.SelectSingleNode("//data//ResourceSlottimeFrameremainNumber").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged before interpretation.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "SourceSchedulingUpdate-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#100000）ZYS1706 预约转诊，发布预约转诊时段信息 1112 ?
        /// </summary>
        public void SourceSchedulingSelect(string message)
        {
            // Slot query. Criteria pass through, and the employee id is also resolved to the
            // user's identity card number.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRSC_IN100000UV porder = new PRSC_IN100000UV();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.ID = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.ID == string.Empty)
            {
                porder.ID = Guid.NewGuid().ToString();
            }

            porder.CreationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.QueryByParameterqueryId = xmldoc.SelectSingleNode("//data//QueryByParameterqueryId").InnerText;
            porder.ScheduleIdvalueitem = xmldoc.SelectSingleNode("//data//ScheduleIdvalueitem").InnerText;
            porder.EffectiveTimevaluelow = xmldoc.SelectSingleNode("//data//EffectiveTimevaluelow").InnerText;
            porder.EffectiveTimevaluehigh = xmldoc.SelectSingleNode("//data//EffectiveTimevaluehigh").InnerText;
            porder.ResourceDeptvalueitem = xmldoc.SelectSingleNode("//data//ResourceDeptvalueitem").InnerText;
            porder.ResourceDeptsemanticsText = xmldoc.SelectSingleNode("//data//ResourceDeptsemanticsText").InnerText;
            porder.EmployeeIdvalueitem = xmldoc.SelectSingleNode("//data//EmployeeIdvalueitem").InnerText;
            IUserDAL userdal = GetDALInstance<IUserDAL>(transfer);
            // A missing user gives an empty identity card criterion.
            ZYHISModel.User user = userdal.SelectUserByUserSysId(porder.EmployeeIdvalueitem, -1);
            porder.QueryByParameteremployeeIdvalueitem = user == null ? "" : user.UserIdcard;
            porder.EmployeeIdsemanticsText = xmldoc.SelectSingleNode("//data//EmployeeIdsemanticsText").InnerText;
            porder.QueryByParameterslotTpyevalue = xmldoc.SelectSingleNode("//data//QueryByParameterslotTpyevalue").InnerText;
            porder.SlotTpyevalueoriginalText = xmldoc.SelectSingleNode("//data//SlotTpyevalueoriginalText").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "SourceSchedulingSelect-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }

        #endregion


        #region 集成文档发布与查询的接口 #302011 #302012 #900300

        /// <summary>
        /// （#302011）ZYS1706调用，登记转诊信息新增 1112 ?
        /// </summary>
        public void Inpatienttransferinsert(string message)
        {
            // Transfer record. The source location uses serviceDeliveryLocationlocationiditem as a
            // department id and locatedEntityHasPartslocatedPlaceid as a ward id. The target uses
            // location2locationid and location2locatedEntityHasPartslocatedPlaceid. Their names
            // are looked up locally, and all other location fields pass through.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN302011UV porder = new PRPA_IN302011UV();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.id == string.Empty)
            {
                porder.id = Guid.NewGuid().ToString();
            }

            porder.creationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.encounterEventid = xmldoc.SelectSingleNode("//data//encounterEventid").InnerText; ;
            // Both encounter item fields are sent empty.
            porder.encounterEventiditem = "";
            porder.subjectencounterEventiditem = "";
            // The request element patientId fills the patient item.
            porder.patientiditem = xmldoc.SelectSingleNode("//data//patientId").InnerText;
            porder.location1timelow = xmldoc.SelectSingleNode("//data//location1timelow").InnerText;
            porder.serviceDeliveryLocationlocationiditem = xmldoc.SelectSingleNode("//data//serviceDeliveryLocationlocationiditem").InnerText;
            IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);
            Department department = departmentdal.SelectDepartmentById(porder.serviceDeliveryLocationlocationiditem, true);
            porder.serviceDeliveryLocationlocationname = department == null ? "" : department.DeptName;
            porder.locatedEntityHasPartslocatedPlaceid = xmldoc.SelectSingleNode("//data//locatedEntityHasPartslocatedPlaceid").InnerText;
            IWardDAL warddal = GetDALInstance<IWardDAL>(transfer);
            // Ward lookup; a null ward gives an empty name.
            Ward ward = warddal.SelectWardById(porder.locatedEntityHasPartslocatedPlaceid);
            porder.locatedEntityHasPartslocatedPlacenameitem = ward == null ? "" : ward.WardName;
            porder.locatedPlaceid = xmldoc.SelectSingleNode("//data//locatedPlaceid").InnerText;
            porder.locatedPlacename = xmldoc.SelectSingleNode("//data//locatedPlacename").InnerText;
            porder.locatedPlacelocatedEntityHasPartsid = xmldoc.SelectSingleNode("//data//locatedPlacelocatedEntityHasPartsid").InnerText;
            porder.locatedPlacelocatedEntityHasPartsname = xmldoc.SelectSingleNode("//data//locatedPlacelocatedEntityHasPartsname").InnerText;
            porder.location2timelow = xmldoc.SelectSingleNode("//data//location2timelow").InnerText;
            porder.location2locationid = xmldoc.SelectSingleNode("//data//location2locationid").InnerText;
            // Target department lookup, empty when not found.
            Department department2 = departmentdal.SelectDepartmentById(porder.location2locationid, true);
            porder.location2locationname = department2 == null ? "" : department2.DeptName;
            porder.location2locatedEntityHasPartslocatedPlaceid = xmldoc.SelectSingleNode("//data//location2locatedEntityHasPartslocatedPlaceid").InnerText;
            // Target ward lookup, empty when not found.
            Ward ward2 = warddal.SelectWardById(porder.location2locatedEntityHasPartslocatedPlaceid);
            porder.location2locatedEntityHasPartslocatedPlacename = ward2 == null ? "" : ward2.WardName;
            porder.location2serviceDeliveryLocationid = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationid").InnerText;
            porder.location2serviceDeliveryLocationname = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationname").InnerText;
            porder.location2serviceDeliveryLocationlocationid = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationlocationid").InnerText;
            porder.location2serviceDeliveryLocationlocationname = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationlocationname").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "Inpatienttransferinsert-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        ///（#302012）ZYS1706调用，登记转诊信息修改 1112 ?
        /// </summary>
        public void InpatienttransferUpdate(string message)
        {
            // Same mapping as Inpatienttransferinsert, for the update message type.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);

            PRPA_IN302012UV porder = new PRPA_IN302012UV();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.id = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.id == string.Empty)
            {
                porder.id = Guid.NewGuid().ToString();
            }

            porder.creationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.encounterEventid = xmldoc.SelectSingleNode("//data//encounterEventid").InnerText; ;
            porder.encounterEventiditem = "";
            porder.subjectencounterEventiditem = "";
            porder.patientiditem = xmldoc.SelectSingleNode("//data//patientId").InnerText;
            porder.location1timelow = xmldoc.SelectSingleNode("//data//location1timelow").InnerText;
            porder.serviceDeliveryLocationlocationiditem = xmldoc.SelectSingleNode("//data//serviceDeliveryLocationlocationiditem").InnerText;
            IDepartmentDAL departmentdal = GetDALInstance<IDepartmentDAL>(transfer);
            // Source department name, empty when not found.
            Department department = departmentdal.SelectDepartmentById(porder.serviceDeliveryLocationlocationiditem, true);
            porder.serviceDeliveryLocationlocationname = department == null ? "" : department.DeptName;
            porder.locatedEntityHasPartslocatedPlaceid = xmldoc.SelectSingleNode("//data//locatedEntityHasPartslocatedPlaceid").InnerText;
            IWardDAL warddal = GetDALInstance<IWardDAL>(transfer);
            // Source ward name, empty when not found.
            Ward ward = warddal.SelectWardById(porder.locatedEntityHasPartslocatedPlaceid);
            porder.locatedEntityHasPartslocatedPlacenameitem = ward == null ? "" : ward.WardName;
            porder.locatedPlaceid = xmldoc.SelectSingleNode("//data//locatedPlaceid").InnerText;
            porder.locatedPlacename = xmldoc.SelectSingleNode("//data//locatedPlacename").InnerText;
            porder.locatedPlacelocatedEntityHasPartsid = xmldoc.SelectSingleNode("//data//locatedPlacelocatedEntityHasPartsid").InnerText;
            porder.locatedPlacelocatedEntityHasPartsname = xmldoc.SelectSingleNode("//data//locatedPlacelocatedEntityHasPartsname").InnerText;
            porder.location2timelow = xmldoc.SelectSingleNode("//data//location2timelow").InnerText;
            porder.location2locationid = xmldoc.SelectSingleNode("//data//location2locationid").InnerText;
            Department department2 = departmentdal.SelectDepartmentById(porder.location2locationid, true);
            porder.location2locationname = department2 == null ? "" : department2.DeptName;
            porder.location2locatedEntityHasPartslocatedPlaceid = xmldoc.SelectSingleNode("//data//location2locatedEntityHasPartslocatedPlaceid").InnerText;
            Ward ward2 = warddal.SelectWardById(porder.location2locatedEntityHasPartslocatedPlaceid);
            porder.location2locatedEntityHasPartslocatedPlacename = ward2 == null ? "" : ward2.WardName;
            porder.location2serviceDeliveryLocationid = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationid").InnerText;
            porder.location2serviceDeliveryLocationname = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationname").InnerText;
            porder.location2serviceDeliveryLocationlocationid = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationlocationid").InnerText;
            porder.location2serviceDeliveryLocationlocationname = xmldoc.SelectSingleNode("//data//location2serviceDeliveryLocationlocationname").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged before interpretation.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "InpatienttransferUpdate-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }


        /// <summary>
        /// （#900300）ZYS1706调用，登记转诊信息查询 1112
        /// </summary>
        public void InpatienttransferSelect(string message)
        {
            // Transfer query. PatientIdValueItem must be a decimal patient id, and it is also used
            // to look up the identity card number.
            INationalStandardForHLHtDAL dal = new NationalStandardForHLHtDALMSSQL(null);
            PRPA_IN900300UV porder = new PRPA_IN900300UV();

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(message);

            porder.ID = xmldoc.SelectSingleNode("//data//uId").InnerText;
            if (porder.ID == string.Empty)
            {
                porder.ID = Guid.NewGuid().ToString();
            }

            porder.creationTime = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss");
            porder.queryId = xmldoc.SelectSingleNode("//data//queryId").InnerText;
            porder.CareEventIDValueItemExtension = xmldoc.SelectSingleNode("//data//CareEventIDValueItemExtension").InnerText;
            porder.EncounterTimeframeValueLow = xmldoc.SelectSingleNode("//data//EncounterTimeframeValueLow").InnerText;
            porder.EncounterTimeframeValueHigh = xmldoc.SelectSingleNode("//data//EncounterTimeframeValueHigh").InnerText;
            porder.PatientIdValueItem = xmldoc.SelectSingleNode("//data//PatientIdValueItem").InnerText;
            IInPatsDAL inpatdal = GetDALInstance<IInPatsDAL>(transfer);
            // Convert.ToDecimal throws FormatException for non-numeric ids. A missing patient
            // gives an empty extension.
            InPats inpatvo = inpatdal.SelectInPats(Convert.ToDecimal(porder.PatientIdValueItem));
            porder.PatientIdValueItemExtension = inpatvo == null ? "" : inpatvo.PatIdcard;
            porder.ResponsibleOrganizationValueItemExtension = xmldoc.SelectSingleNode("//data//ResponsibleOrganizationValueItemExtension").InnerText;


            WebServiceIntercommection webseviceinter = new WebServiceIntercommection();
            //网络通讯调用取得返回值

            string xmlstr = webseviceinter.ExecHIPMessageServer(Action, porder.ToString());

            // The reply is logged first.
            dal.InsertHlHtLog("xmlstr", xmlstr, 0, "InpatienttransferSelect-ServiceforHuLianHuTong");

            SetReturnXml(true, xmlstr);
        }

        #endregion


        #region 拖入的内部转换函数

        /// <summary>
        /// 从缓存中取用户信息
        /// </summary>
        /// <param name="sysId">用户的系统ID</param>
        /// <param name="userDict">字典</param>
        /// <returns>User</returns>
        private ZYHISModel.SystemUser GetSystemUserForCache(string sysId, ref Dictionary<string, ZYHISModel.SystemUser> userDict)
        {
            // Returns the user for sysId from userDict, querying SystemUserBL only on the first
            // request for that id. Null results are stored as well, so later requests for a
            // missing id return null without a query. A null sysId makes ContainsKey throw
            // ArgumentNullException.
            if (!userDict.ContainsKey(sysId))
            {
                // A new BLL is created only on a miss; hits cost no database access.
                ZYHISBLLComm.SystemUserBL systemBLL = new ZYHISBLLComm.SystemUserBL(hisDataObj);

                userDict.Add(sysId, systemBLL.GetSystemUserById(sysId));
            }
            return userDict[sysId];
        }


        /// <summary>
        /// UTF-8 bytes, then base64, so non-ASCII text survives transport. Example: "ab" gives
        /// "YWI=". A null str makes GetBytes throw.
        /// </summary>
        private string ConvertBase64(string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            return Convert.ToBase64String(bytes);
        }

        #endregion

        /// <summary>
        /// Turns a local diagnosis id into a code and name pair from a remote diagnosis service.
        /// The local record supplies code and name, the URL comes from configuration, and
        /// FindResDiagnosis is invoked with code, name and "1". A reply whose name is the failure
        /// text yields the fixed fallback pair. So does any exception inside the try block,
        /// including a null local record or a malformed reply.
        /// </summary>
        private string[] GetICD10Diagnose(decimal id)
        {
            IDiagNosisDAL diagdal = GetDALInstance<IDiagNosisDAL>(transfer);
            ZYHISModel.DiagNoSis diagn = diagdal.SelectDiagNoSisById(id);
            // URL from the HuLianHuTongServersConfig section, key DiagnoseWebServersUrl. This read
            // and the DAL lookup above sit outside the try block, so their exceptions reach the
            // caller.
            string url = ZYHISBLLComm.ConfigPip.GetConfigValueForValue("HuLianHuTongServersConfig", "DiagnoseWebServersUrl");
            try
            {
                WebServiceAgent wsAgent = new WebServiceAgent(url);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(wsAgent.Invoke("FindResDiagnosis", new object[] { diagn.DiagnosisCode, diagn.DiagnosisName, "1" }).ToString());

                // Both result/code and result/name must exist. A missing node throws inside the
                // try block and falls back.
                string[] diag = new string[] { xml.SelectSingleNode("result/code").InnerText, xml.SelectSingleNode("result/name").InnerText };

                // The failure marker is checked after the array is built. Every path returns
                // exactly two elements, which callers index as [0] and [1].
                if (xml.SelectSingleNode("result/name").InnerText == "失败")
                {
                    return new string[] { "94.4900", "其他咨询" };
                }

                return diag;

            }
            catch (Exception)
            {
                // Any exception, from the agent, the parse or a missing node, returns the same
                // fixed pair as the failure marker does.
                return new string[] { "94.4900", "其他咨询" };
            }
        }
    }
}
