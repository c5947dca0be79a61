/*
 * Handles a set of XML request/response exchanges for patient lookup, patient creation,
 * registration, charging, card recharge and inpatient billing, with one public method per request
 * kind. Each handler loads the request string into an XmlDocument, reads fields under
 * /Request/Header and /Request/Body, fills a fresh WebServiceXmlFormEntity, calls the
 * IBankHisFactoryInterFace facade, and builds the reply text by string concatenation behind the
 * header from GetBackXmlHeader. Status "1" in the reply header marks success and "2" marks
 * failure; DoCash and ExecCardRecharge also answer "0" when the transaction serial number already
 * has a settle record. The payment handlers turn the request's pay mode into payment records
 * through ExchangeOutPay or ExchangeOutPrePay and track settlement through AddBanSettleRecord and
 * UpdateBanSettleRecord. On their normal exit path the handlers pass the request and reply to
 * AddBanServiceLog; the duplicate-serial early returns skip that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml;
using ZYHISBLLComm.HisUtitlity;
using ZYHISModel;
using ZYHISModel.MainPage;
using ZYUtilTools;
using ZYHISDAL.DICT;
using OBLALINMisFactory;
using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISBLLZYGL;
using ZYHISBLLComm.HisBaseBusinessInterface;
using ZYHISBLLComm.DICT;
using System.Data;
using ZYHISBAINTERFACE;
using ZYHISBLLComm.PACSWebServiceSoapClient;
namespace HISWebService
{
    /// <summary>
    /// The class has no fields, and every handler creates its own document, entity, facade and
    /// StringBuilder, so no state carries from one call to the next. The try in each handler wraps
    /// everything from LoadXml to the last append, so any thrown exception, including those raised
    /// on purpose for a wrong card type, becomes a failure reply instead of reaching the caller.
    /// </summary>
    public class ExchangeParameter
    {
        /// <summary>
        /// Looks up an outpatient by clinic card number and answers with balance, card status and
        /// personal details; only CardType "0" is accepted. On success the header's HisOpTime
        /// carries the patient record's CreateTime rather than the current time.
        /// </summary>
        public string GetOutPatInfo(string xml)
        {
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel =new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            BankHisOutParam outModel = new BankHisOutParam();
            StringBuilder strBuilder = new StringBuilder();
            // funcode starts empty, so if parsing fails before FunCode is read, the failure header
            // is still well formed, just with an empty FunCode element.
            string funcode ="";
            try
            {
                // With a null resolver, LoadXml does not fetch external DTDs or entities named in
                // the request text.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // SelectSingleNode returns null for an absent path, so a missing element throws
                // NullReferenceException at InnerText and ends in the catch with a status "2"
                // reply carrying that exception's message.
                funcode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                // A wrong card type is thrown as an exception so it leaves through the same catch
                // as a parse error and gets the same error prefix.
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                outModel = infterface.GetOutPatInfo(wsModel);
                // Any result other than "1", null included, takes the failure branch and passes
                // the facade's errMessage through as ResultMsg.
                if (outModel.result == "1")
                {
                    strBuilder.Append(GetBackXmlHeader(funcode, "1", outModel.errMessage, outModel.outPat.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strBuilder.Append("<Body>");
                    // Stored card status 1 is reported as 4 and every other value is passed
                    // through unchanged, so 0 gives 0, 1 gives 4 and 2 gives 2; Money is the
                    // account's BalanceBack.
                    strBuilder.Append("<OutPatientNO>"+outModel.outPat.OutPatCode+"</OutPatientNO><OutPatientID>" + outModel.outPat.OutPatId.ToString() + "</OutPatientID><Money>" + outModel.patAccount.BalanceBack.ToString() + "</Money><CardStatus>" + (outModel.outCards.CardStatus == 1 ? 4 : outModel.outCards.CardStatus).ToString() + "</CardStatus>");
                    // Age is computed by AgeHelper from Birthdate up to the moment of the call, so
                    // the same record can report a different age on a later day.
                    strBuilder.Append("<Name>" + outModel.outPat.PatName + "</Name><Sex>" + outModel.outPat.SexName + "</Sex><Age>" + ZYHISBLLComm.Age.AgeHelper.GetAge("", outModel.outPat.Birthdate, DateTime.Now, 0, 9999) + "</Age><BankCardNO>"+outModel.outCards.SignBankCardCode+"</BankCardNO>");
                    // IDCardType and FeeType are written as the fixed values 1 and 0 whatever the
                    // record holds.
                    strBuilder.Append("<IDCardNo>" + outModel.outPat.PatIdcard + "</IDCardNo><IDCardType>1</IDCardType>");
                    strBuilder.Append("<FeeType>0</FeeType><PhoneNO>" + outModel.outPat.Telphone + "</PhoneNO><Note></Note>");
                }
                else
                {
                    strBuilder.Append(GetBackXmlHeader(funcode, "2", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strBuilder.Append("<Body>");
                }
            }
            catch(Exception ex)
            {
                // Clear throws away whatever the try already appended, such as a success header
                // and a half-written Body, so the reply never carries two headers.
                strBuilder.Clear();
                strBuilder.Append(GetBackXmlHeader(funcode, "2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strBuilder.Append("<Body>");
            }
            // Every path above stops after an open <Body>, which lets this one append close the
            // document for success, failure and exception alike.
            strBuilder.Append("</Body></Response>");
            // UserSysId still holds its initial value when parsing failed before UserID was read,
            // so such calls are logged without a user id.
            infterface.AddBanServiceLog(xml, strBuilder.ToString(), wsModel.UserSysId, "GetOutPatInfo", "获取患者信息");
            return strBuilder.ToString();
        }
        /// <summary>
        /// Reports an inpatient stay for a clinic card: admission id, number, prepayment, ward, bed
        /// and department come from the first row of the GetPatInHosInfo DataSet, while name, sex,
        /// card status and phone come from GetOutPatInfo.
        /// </summary>
        public string GetPatInHosInfo(string xml)
        {
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            StringBuilder strB = new StringBuilder();
            BankHisOutParam outModel = new BankHisOutParam();
            string funcode = "";
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                funcode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                DataSet ds = infterface.GetPatInHosInfo(wsModel);
                // The outpatient lookup runs regardless of the inpatient result and its result
                // code is never checked; its fields are read only in the success branch.
                outModel = infterface.GetOutPatInfo(wsModel);
                // The null test comes first so the short-circuit keeps Tables from being touched
                // on a null DataSet; an empty first table gets the same fixed failure message.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    strB.Append(GetBackXmlHeader(funcode, "2", "未能根据卡号获取到相应住院患者的信息", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body>");
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funcode, "1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body>");
                    // Only the first row of the first table is used when several stays match.
                    strB.Append("<HspID>"+ds.Tables[0].Rows[0]["PAT_IN_HOS_ID"].ToString()+"</HspID><OutPatientNO>"+ds.Tables[0].Rows[0]["PAT_IN_HOS_CODE"].ToString()+"</OutPatientNO>");
                    // Money here is the TOTAL_PREPAY column of the stay, not the account
                    // BalanceBack used by GetOutPatInfo.
                    strB.Append("<Money>" + ds.Tables[0].Rows[0]["TOTAL_PREPAY"].ToString() + "</Money>");
                    // Same mapping as GetOutPatInfo: stored card status 1 becomes 4, other values
                    // pass through.
                    strB.Append("<CardStatus>" + (outModel.outCards.CardStatus == 1 ? 4 : outModel.outCards.CardStatus).ToString() + "</CardStatus>");
                    // Age is taken from the inpatient row's BIRTHDATE, not from outPat.Birthdate;
                    // Convert.ToDateTime throws on DBNull, which sends the call to the catch.
                    strB.Append("<Name>" + outModel.outPat.PatName + "</Name><Sex>" + outModel.outPat.SexName + "</Sex><Age>" + ZYHISBLLComm.Age.AgeHelper.GetAge("", Convert.ToDateTime(ds.Tables[0].Rows[0]["BIRTHDATE"]), DateTime.Now, 0, 9999) + "</Age><BankCardNO>" + outModel.outCards.SignBankCardCode + "</BankCardNO>");
                    strB.Append("<IDCardNo>" + outModel.outPat.PatIdcard + "</IDCardNo><IDCardType>1</IDCardType>");
                    strB.Append("<FeeType>0</FeeType><PhoneNO>" + outModel.outPat.Telphone + "</PhoneNO>");
                    // DeptID is filled from the PAT_CLINIC_ID column and PatientAreaNO from
                    // WARD_NAME.
                    strB.Append("<DeptID>" + ds.Tables[0].Rows[0]["PAT_CLINIC_ID"].ToString() + "</DeptID><DeptName>" + ds.Tables[0].Rows[0]["DEPT_NAME"].ToString() + "</DeptName><PatientAreaNO>"+ds.Tables[0].Rows[0]["WARD_NAME"].ToString()+"</PatientAreaNO><BedNO>"+ds.Tables[0].Rows[0]["BED_NO"].ToString()+"</BedNO><Note></Note>");
                }
            }
            catch (Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funcode, "2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body>");            
            }
            strB.Append("</Body></Response>");
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "GetPatInHosInfo", "获取住院患者信息");
            return strB.ToString();
        }      
        /// <summary>
        /// Checks an identity card number, requiring CardType "1", and reports the matching card's
        /// state as an IDCardStatus code.
        /// </summary>
        public string CheckIdCardNo(string xml)
        {
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            StringBuilder strB = new StringBuilder();
            string funcode = "";
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                funcode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "1")
                {
                    throw new Exception("卡类型不正确,请使用:身份证");
                }
                wsModel.idCardNo = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                DataSet ds = infterface.CheckIdCardNo(wsModel);
                // The success header is written before the lookup result is examined, so an
                // unknown card number is a status "1" reply with IDCardStatus 0 rather than a
                // failure.
                strB.Append(GetBackXmlHeader(funcode, "1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    strB.Append("<Body>");
                    strB.Append("<IDCardStatus>0</IDCardStatus><Note></Note>");
                }
                else
                {
                    strB.Append("<Body>");
                    // CARD_STATUS "0" maps to 1, "2" to 2, and "1" or "3" to 3; any other stored
                    // value appends nothing, leaving an empty Body in a success reply.
                    if (ds.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "0")
                    {
                        strB.Append("<IDCardStatus>1</IDCardStatus><Note></Note>");
                    }
                    else if (ds.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "2")
                    {
                        strB.Append("<IDCardStatus>2</IDCardStatus><Note></Note>");
                    }
                    else if (ds.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "3" || ds.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "1")
                    {
                        strB.Append("<IDCardStatus>3</IDCardStatus><Note></Note>");
                    }
                }
            }
            catch (Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funcode, "2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body>");
            }
            strB.Append("</Body></Response>");
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "CheckIdCardNo", "CheckIdCardNo");
            return strB.ToString();
          
        }
        /// <summary>
        /// Creates a new outpatient from the request body: name, sex, birthday, optional identity
        /// number, address, pinyin codes, password and an opening prepayment amount, then calls
        /// AddOutPatient on the facade. The reply carries only the status and the facade's message.
        /// </summary>
        public string AddOutPatient(string xml)
        {
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            StringBuilder strB = new StringBuilder();
            BankHisOutParam outModel = new BankHisOutParam();
            string funcode = "";
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // FunCode is not read until after all the body fields, so a failure on any earlier
                // field yields a failure header with an empty FunCode.
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.outPat = new OutPAT();
                wsModel.outPat.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.outPat.PatName = doc.SelectSingleNode("/Request/Body/Name").InnerText;
                //性别
                switch (Convert.ToInt32(doc.SelectSingleNode("/Request/Body/Sex").InnerText))
                {
                    case 0:
                        wsModel.outPat.Sex = ExchangeSex("男");
                        break;
                    case 1:
                        wsModel.outPat.Sex = ExchangeSex("女");
                        break;
                    case 2:
                        wsModel.outPat.Sex = ExchangeSex("未知");
                        break;
                }
                // ChargeClassId 1, TownId "-1" and CityId "-1" are constants written into every
                // patient this method creates.
                wsModel.outPat.ChargeClassId = 1;
                wsModel.outPat.Birthdate = Convert.ToDateTime(doc.SelectSingleNode("/Request/Body/Birthday").InnerText);
                // The identity number is stored only when IDCardType is "1"; for any other type
                // the IDCardNo node is not read at all.
                if (doc.SelectSingleNode("/Request/Body/IDCardType").InnerText == "1")
                {
                    wsModel.outPat.PatIdcard = doc.SelectSingleNode("/Request/Body/IDCardNo").InnerText;
                }
                wsModel.outPat.TownId = "-1";
                wsModel.outPat.CityId = "-1";
                //地址
                DictBL bll = new DictBL(HisDictType.GetAddress, null, null);
                string add = doc.SelectSingleNode("/Request/Body/Address").InnerText;
                // AddAddress's result is routed through ToString and Convert.ToInt32, so a value
                // that is not a whole number throws and the patient is not created.
                string countyId= bll.AddAddress(add).ToString();
                wsModel.outPat.AddressId = Convert.ToInt32(countyId);
                wsModel.outPat.TreatTimes = 0;
                //拼音
                PYUtil py = new PYUtil();
                // The name is read again from the request; each pair's Value is appended to
                // InputCode and each Key to FullCode in dictionary enumeration order, and
                // appending to a null string property acts as appending to empty text.
                IDictionary<string, string> pyStr = PYUtil.GetCodeByChar(doc.SelectSingleNode("/Request/Body/Name").InnerText);
                foreach (KeyValuePair<string, string> pair in pyStr)
                {
                    wsModel.outPat.InputCode += pair.Value;
                    wsModel.outPat.FullCode += pair.Key;
                }
                wsModel.outPat.IsInvalid = false;
                wsModel.passward = doc.SelectSingleNode("/Request/Body/PassWord").InnerText;
                OutPrepayPaymentRecord tm = new OutPrepayPaymentRecord();
                // The record is added first and then configured through index 0, which refers to
                // tm only if payModelList was empty before the Add.
                wsModel.payModelList.Add(tm);
                string money = doc.SelectSingleNode("/Request/Body/Money").InnerText;
                wsModel.payModelList[0].PayTypeId = -1;
                // An empty Money element gives 0, text such as "50.5" gives 50.5, and any other
                // non-numeric text throws FormatException.
                wsModel.payModelList[0].Amount = money==""?0:Convert.ToDecimal(money);
                funcode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.flageExe = 1;
                outModel = infterface.AddOutPatient(wsModel);
                // Neither branch adds Body content; the caller learns the outcome only from Status
                // and ResultMsg.
                if (outModel.result == "1")
                {
                    strB.Append(GetBackXmlHeader(funcode, "1", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body>");
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funcode, "2", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body>");
                }
            }
            catch(Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funcode, "2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body>");
            }
            strB.Append("</Body></Response>");
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "AddOutPatient", "新建患者信息");
            return strB.ToString();
        }
        /// <summary>
        /// Lists registration departments as DeptID/DeptName items; this request has no card type
        /// check and needs only UserID and FunCode.
        /// </summary>
        public string GetRegiseterDept(string xml)
        {
            XmlDocument doc = new XmlDocument();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            StringBuilder strB = new StringBuilder();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            string funcode = "";
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                funcode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                DataRow[] rowArry = infterface.GetRegiseterDept(wsModel);
                // A null or empty array is a status "2" reply; the null test must stay first so
                // Length is never read on null.
                if(rowArry!=null&&rowArry.Length!=0)
                {
                    strB.Append(GetBackXmlHeader(funcode, "1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body><Items>");
                    foreach(DataRow dr in rowArry)
                    {
                        strB.Append("<Item><DeptID>"+dr["DEPT_ID"].ToString()+"</DeptID><DeptName>"+dr["DEPT_NAME"].ToString()+"</DeptName>");
                        strB.Append("</Item>");
                    }
                    // Only Items is closed here; Body and Response are closed by the shared append
                    // after the try.
                    strB.Append("</Items>");                    
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funcode, "2", "未能获取到挂号科室列表。", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body>");
                }
            }
            catch (Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funcode, "2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body>");
            }
            strB.Append("</Body></Response>");
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "GetRegiseterDept", "获取科室");
            return strB.ToString();
        }
        /// <summary>
        /// Lists doctors on duty in the requested department whose schedule window contains the
        /// current time, with a registration fee obtained per doctor from QueryRegisterInfo.
        /// </summary>
        public string GetRegDoc(string xml)
        {
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            StringBuilder strB = new StringBuilder();
            string funcode = "";
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.Regmodel.RegisterInfo.DeptId  = doc.SelectSingleNode("/Request/Body/DeptID").InnerText;
                funcode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                DataSet regDocSet = infterface.GetOnWatchRegDoc(wsModel);
                // Capturing the time once means every row is tested against the same instant even
                // if the loop runs for a while.
                DateTime date = DateTime.Now;
                // Only a null DataSet is a failure; an empty first table still yields status "1"
                // with an empty Items list.
                if (regDocSet!=null)
                {
                    strB.Append(GetBackXmlHeader(funcode, "1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body><Items>");
                    foreach (DataRow dr in regDocSet.Tables[0].Rows)
                    {
                        // Rows whose window does not contain now are skipped, and both bounds
                        // count as inside; with a window from 08:00 to 12:00, a call at 14:00
                        // skips the row and one at 12:00 keeps it. An empty start or end value
                        // converts to empty text and throws, which replaces the whole reply with a
                        // failure.
                        if (Convert.ToDateTime(dr["CYCLE_START"].ToString()) > date || Convert.ToDateTime(dr["CYCLE_END"].ToString()) < date)
                        {
                            continue;
                        }
                        strB.Append("<Item>");
                        strB.Append("<DoctID>" + dr["USER_SYS_ID"].ToString() + "</DoctID><DoctName>" + dr["UESR_NAME"].ToString() + "</DoctName>");
                        strB.Append("<RankID>" + dr["POST_TITLE_ID"].ToString() + "</RankID><RankName>" + dr["POST_TITLE_NAME"].ToString() + "</RankName>");
                        // The shared RegisterInfo is overwritten per row before QueryRegisterInfo,
                        // so each fee query sees that row's register class and doctor, and the
                        // last kept row's values remain in wsModel afterwards.
                        wsModel.Regmodel.RegisterInfo.RegisterClassId = int.Parse(dr["REGISTER_CLASS_ID"].ToString());
                        wsModel.Regmodel.RegisterInfo.OutEmrClassId = -1;
                        wsModel.Regmodel.RegisterInfo.DocId = dr["USER_SYS_ID"].ToString();
                        decimal regFee = infterface.QueryRegisterInfo(wsModel).businessAmount;
                        strB.Append("<TypeID>" + dr["REGISTER_CLASS_ID"].ToString() + "</TypeID><TypeName>" + dr["REGISTER_CLASS_NAME"].ToString() + "</TypeName>");
                        // Only RegFee is computed; the other fee fields are fixed at 0 and
                        // TimeFlag is fixed at N.
                        strB.Append("<RegID></RegID><RegFee>" + regFee.ToString() + "</RegFee><TreatFee>0</TreatFee><ServicesFee>0</ServicesFee>");
                        strB.Append("<MetaFee>0</MetaFee><OtherFee>0</OtherFee><TimeRegion></TimeRegion><TimeFlag>N</TimeFlag>");
                        strB.Append("<Specialty></Specialty><RegRemained></RegRemained><TreatLocation></TreatLocation><Note></Note>");
                        strB.Append("</Item>");
                    }
                    strB.Append("</Items>");
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funcode, "2", "获取到挂号医生列表异常。", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body>");
                }
            }
            catch (Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funcode, "2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body>");   
            }
            strB.Append("</Body></Response>");
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "GetRegDoc", "获取医生");
            return strB.ToString();           
        }
        /// <summary>
        /// Executes a registration for a patient, records the payment line, and on success echoes
        /// back type, department, doctor and rank names found by three follow-up lookups; bank card
        /// payments also get a settle record.
        /// </summary>
        public string ExecRegister(string xml)
        {
            DataSet regClassSet = new DataSet();
            DataRow[] deptRows = null;
            DataSet regDocSet = new DataSet();
            string typeName = "";
            string deptName = "";
            string docName = "";
            string rankName = "";
            string BankTranSerNo = "";
            // PayMode starts at "-1" and BankTranDate at a placeholder timestamp; both are
            // replaced only when the request supplies the values.
            string PayMode = "-1";            
            string BankCardNo = "";
            decimal RegFee=0;
            string posId = "";
            string BankTranDate = "1900-01-01 00:00:00";
            string funCode = "";
            StringBuilder strB = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                funCode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                // PatientID must parse as a decimal; text that does not throws and the
                // registration is never attempted.
                wsModel.outPatId = Convert.ToDecimal(doc.SelectSingleNode("/Request/Header/PatientID").InnerText);
                wsModel.Regmodel.RegisterInfo.DeptId = doc.SelectSingleNode("/Request/Body/DeptID").InnerText;
                wsModel.Regmodel.RegisterInfo.DocId = doc.SelectSingleNode("/Request/Body/DoctID").InnerText;
                wsModel.Regmodel.RegisterInfo.RegisterClassId = Convert.ToInt32(doc.SelectSingleNode("/Request/Body/TypeID").InnerText);
                // These fields are constants written into every registration this method creates.
                wsModel.Regmodel.RegisterInfo.EmrCharge = -1;
                wsModel.Regmodel.RegisterInfo.OperatorId = wsModel.UserSysId;
                wsModel.Regmodel.RegisterInfo.OutEmrCode = "";
                wsModel.Regmodel.RegisterInfo.IsFirst = false;
                wsModel.Regmodel.RegisterInfo.RegisterTypeId = -1;
                wsModel.Regmodel.RegisterInfo.RegisterStatus = 0;
                wsModel.Regmodel.RegisterInfo.RegisterSource = 1;
                wsModel.Regmodel.RegisterInfo.RegisterTime = DateTime.Now;
                PayMode = doc.SelectSingleNode("/Request/Body/PayMode").InnerText;
                RegFee =Convert.ToDecimal(doc.SelectSingleNode("/Request/Body/RegFee").InnerText);
                // PayMode "0" uses the clinic card number from the header as the card number; "1"
                // reads the bank card number and an optional serial from Body/BankTran; any other
                // mode leaves BankCardNo empty and ExchangeOutPay returns a blank OutPayment.
                switch (PayMode)
                {
                    case "0":
                        BankCardNo = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                        break;
                    case "1":
                        BankCardNo = doc.SelectSingleNode("/Request/Body/BankTran/BankCardNo").InnerText;
                        // The empty catch makes the serial optional: an absent node throws at
                        // InnerText and BankTranSerNo stays empty.
                        try
                        {
                            BankTranSerNo = doc.SelectSingleNode("/Request/Body/BankTran/BankTranSerNo").InnerText;
                        }
                        catch
                        { }
                        break;                    
                }
                try
                {
                    // Date and time text are joined with one space; if either node is absent the
                    // placeholder is restored. This is read for every pay mode but only used for
                    // bank payments.
                    BankTranDate = doc.SelectSingleNode("/Request/Body/BankTran/BankTranDate").InnerText + " " + doc.SelectSingleNode("/Request/Body/BankTran/BankTranTime").InnerText;
                }
                catch
                {
                    BankTranDate = "1900-01-01 00:00:00";
                }
                try
                {
                    posId = doc.SelectSingleNode("/Request/Body/BankTran/POSID").InnerText;
                }
                catch
                { }
                // The fee from the request becomes the only payment line of the registration.
                wsModel.Regmodel.PayList.Add(ExchangeOutPay(PayMode, BankCardNo, RegFee));
                BankHisOutParam outModel = infterface.ExecRegister(wsModel);
                if (outModel.result == "1")
                {
                    // The three lookups that follow only supply display names; when a lookup finds
                    // nothing its name stays empty and the reply is still a success.
                    regClassSet = infterface.GetRegisterClass(wsModel);
                    if (regClassSet != null)
                    {
                        // The filter uses the numeric register class id and takes the first
                        // matching row.
                        DataRow[] classRow = regClassSet.Tables[0].Select("REGISTER_CLASS_ID="+wsModel.Regmodel.RegisterInfo.RegisterClassId.ToString());
                        if (classRow.Length != 0)
                        {                       
                            typeName = classRow[0]["REGISTER_CLASS_NAME"].ToString();
                        }
                    }
                    deptRows = infterface.GetRegiseterDept(wsModel);
                    if (deptRows != null && deptRows.Length != 0)
                    {
                        // The loop has no break, so if several rows share the department id, the
                        // last one supplies DeptName.
                        foreach(DataRow dr in deptRows)
                        {
                            if (dr["DEPT_ID"].ToString() == wsModel.Regmodel.RegisterInfo.DeptId)
                            {
                                deptName = dr["DEPT_NAME"].ToString();
                            }
                        }                                              
                    }
                    regDocSet = infterface.GetRegDoc(wsModel);
                    if(regDocSet!=null)
                    {
                        // The first row matching the doctor id supplies both DoctName and
                        // RankName.
                        DataRow[] docRows = regDocSet.Tables[0].Select("USER_SYS_ID=" + wsModel.Regmodel.RegisterInfo.DocId);
                        if (docRows.Length != 0)
                        {
                            docName = docRows[0]["UESR_NAME"].ToString();
                            rankName = docRows[0]["POST_TITLE_NAME"].ToString();
                        }
                    }
                    strB.Append(GetBackXmlHeader(funCode, "1", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    // HospID and RegID are echoed from the request and read only here, after the
                    // registration call, so their absence surfaces through the catch as a failure
                    // reply.
                    strB.Append("<Body><HospID>"+doc.SelectSingleNode("/Request/Body/HospID").InnerText);
                    strB.Append("</HospID><TypeName>" + typeName);
                    strB.Append("</TypeName><DeptName>" + deptName);
                    strB.Append("</DeptName><DoctName>" + docName);
                    strB.Append("</DoctName><RankName>" + rankName);
                    strB.Append("</RankName><RegID>"+doc.SelectSingleNode("/Request/Body/RegID").InnerText);
                    strB.Append("</RegID><TimeRegion>");
                    strB.Append("</TimeRegion><RegFee>" + RegFee.ToString());
                    strB.Append("</RegFee><TreatFee>0");
                    strB.Append("</TreatFee><PatientBookFee>0");
                    strB.Append("</PatientBookFee><ServicesFee>0");
                    strB.Append("</ServicesFee><MetaFee>0");
                    strB.Append("</MetaFee><OtherFee>0");
                    strB.Append("</OtherFee><MedInsurePay>0");
                    // The whole fee is reported as PersonalPay with MedInsurePay 0, so e.g. a fee
                    // of 12 yields 12 and 0.
                    strB.Append("</MedInsurePay><PersonalPay>"+RegFee.ToString());
                    strB.Append("</PersonalPay><Specialty>");
                    strB.Append("</Specialty><TreatLocation>");
                    strB.Append("</TreatLocation><WaitNum>");
                    strB.Append("</WaitNum><HisReceiptNo>");
                    // Unlike the handlers above, each branch here closes Body and Response itself,
                    // so nothing is appended after the try.
                    strB.Append("</HisReceiptNo><Note></Note></Body></Response>");
                    // Only bank card payments get a settle record, filed with the request's RegID,
                    // the bank serial, date and POS id.
                    if (PayMode == "1")
                    {
                        infterface.AddBanSettleRecord(wsModel.outPatId, BankCardNo, RegFee, BankTranSerNo, BankTranDate, posId, "ExecRegister", "5", doc.SelectSingleNode("/Request/Body/RegID").InnerText, 2,"");
                    }
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funCode, "2", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                }
            }
            catch (Exception ex)
            {
                strB.Clear();
                // This catch reports the bare exception message, without the prefix used by the
                // handlers above.
                strB.Append(GetBackXmlHeader(funCode, "2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body></Body></Response>");
            }
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "ExecRegister", "执行挂号");
            return strB.ToString();

        }
        /// <summary>
        /// Returns the patient's visit charge records between StartDate and EndDate as one Item per
        /// row of the DataSet from GetOutOrderChargeTempByDoc.
        /// </summary>
        public string GetClinicRecord(string xml)
        {
            DataSet clinicSet = new DataSet();
            string funCode = "";
            StringBuilder strB = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                funCode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.beginDate = doc.SelectSingleNode("/Request/Body/StartDate").InnerText;
                wsModel.endDate = doc.SelectSingleNode("/Request/Body/EndDate").InnerText;
                clinicSet = infterface.GetOutOrderChargeTempByDoc(wsModel);
                // Three outcomes: rows present gives status "1", a null DataSet gives a data-error
                // failure, and an empty table gives a no-records failure.
                if (clinicSet != null&&clinicSet.Tables[0].Rows.Count>0)
                {
                    strB.Append(GetBackXmlHeader(funCode, "1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body><Items>");
                    foreach(DataRow dr in clinicSet.Tables[0].Rows)
                    {
                        // RegID carries the row's ID column, while RegisterArea, TypeName and
                        // RankName are left empty and SIFee is fixed at 0.
                        strB.Append("<Item><RegID>"+dr["ID"].ToString());
                        strB.Append("</RegID><RegDate>"+dr["CREATE_TIME"].ToString());
                        strB.Append("</RegDate><RegisterArea>");
                        strB.Append("</RegisterArea><TypeName>");
                        strB.Append("</TypeName><RankName>");
                        strB.Append("</RankName><DeptName>"+dr["DEPT_NAME"].ToString());
                        strB.Append("</DeptName><DoctName>"+dr["UESR_NAME"].ToString());
                        strB.Append("</DoctName><TotalFee>"+dr["AMOUNT"].ToString());
                        strB.Append("</TotalFee><FeeType>0");
                        strB.Append("</FeeType><FavoriFee>" + dr["PREFERENTIAL_AMOUNT"].ToString());
                        strB.Append("</FavoriFee><SIFee>0");
                        strB.Append("</SIFee><PersonalFee>" + dr["GET_AMOUNT"].ToString());
                        strB.Append("</PersonalFee></Item>");                        
                    }
                    strB.Append("</Items><Note></Note></Body></Response>");
                }
                else if(clinicSet==null)
                {
                    strB.Append(GetBackXmlHeader(funCode, "2", "获取数据异常", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funCode, "2", "无就诊记录", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                }
            }
            catch(Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funCode, "2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body></Body></Response>");
            }
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "GetClinicRecord", "获取就诊记录对应消费信息");
            return strB.ToString();
        }
        /// <summary>
        /// Returns the pending charges for one doctor of the patient: rows from
        /// GetOutOrderChargeTemp are filtered by the doctor id carried in the request's RegID and
        /// written as one recipe with a summed total and a detail list.
        /// </summary>
        public string GetOutOrderChargeTemp(string xml)
        {
            DataSet backSet = new DataSet();
            string funCode = "";
            StringBuilder strB = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                funCode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.UserSysId= doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                // Assigning null first means backSet is null if the facade call throws, though the
                // catch below builds the reply without reading it.
                backSet = null;
                backSet  = infterface.GetOutOrderChargeTemp(wsModel);
                // The doctor id is the text after the first underscore in RegID, so "123_4567"
                // gives "4567"; a RegID without an underscore throws IndexOutOfRangeException and
                // the call fails even though the facade was already queried.
                string doc_sys_id = doc.SelectSingleNode("/Request/Body/RegID").InnerText.Split('_')[1];
                if (backSet != null && backSet.Tables[0].Rows.Count > 0)
                {
                    // Two passes apply the same doctor filter: the first sums AMOUNT into TotalFee
                    // and the second writes the details, so TotalFee equals the sum of the listed
                    // fees; rows of 10.00 and 5.50 give 15.50. If no row matches, the reply is
                    // still status "1" with TotalFee 0 and an empty detail list.
                    decimal accAmount=0;
                    foreach(DataRow dr in backSet.Tables[0].Rows)
                    {
                        if (dr["DOC_SYS_ID"].ToString() != doc_sys_id)
                        {
                            continue;
                        }
                        accAmount += Convert.ToDecimal(dr["AMOUNT"].ToString());
                    }
                    strB.Append(GetBackXmlHeader(funCode, "1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body><Items><RecipeList><RecipeInfo><RecipeType></RecipeType><RecipeID></RecipeID>");
                    strB.Append("<RpTime></RpTime><DeptName></DeptName><DoctName></DoctName>");
                    strB.Append("<TotalFee>" + accAmount.ToString() + "</TotalFee><CashFlag></CashFlag></RecipeInfo><RecipeDetailList>");
                    foreach (DataRow dr in backSet.Tables[0].Rows)
                    {
                        if (dr["DOC_SYS_ID"].ToString() != doc_sys_id)
                        {
                            continue;
                        }
                        strB.Append("<RecipeDetail><ProNo>" + dr["CHARGE_CODE"].ToString());
                        strB.Append("</ProNo><ProID>" + dr["CHARGE_ID"].ToString());
                        strB.Append("</ProID><ProName>" + dr["CHARGE_NAME"].ToString());
                        strB.Append("</ProName><Price>" + dr["PRICE"].ToString());
                        strB.Append("</Price><Unit>" + dr["UNIT"].ToString());
                        strB.Append("</Unit><Quantity>" + dr["QUANTITY"].ToString());
                        strB.Append("</Quantity><Specs>" + dr["SPEC"].ToString());
                        strB.Append("</Specs><Remark>" + dr["DEPT_NAME"].ToString());
                        strB.Append("</Remark><Fee>" + dr["AMOUNT"].ToString());
                        strB.Append("</Fee></RecipeDetail>");
                    }
                    strB.Append("</RecipeDetailList></RecipeList></Items><Note></Note></Body></Response>");
                }
                else if (backSet == null)
                {
                    strB.Append(GetBackXmlHeader(funCode, "2", "获取数据异常", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funCode, "2", "无待收费用", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                }
            }
            catch (Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funCode, "2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body></Body></Response>");
            }
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "GetOutOrderChargeTemp", "获取临时计价信息");
            return strB.ToString();
        }
        /// <summary>
        /// Charges the patient's pending items: it refuses a serial number that already has a
        /// settle record, files a settle record before calling DoCash on the facade, then marks
        /// that record with the invoice ids and codes on success or as failed otherwise.
        /// </summary>
        public string DoCash(string xml)
        {
            string PayMode = "-1";
            string BankCardNo = "";
            decimal PreChargeMoney=0;
            string BankTranSerNo = "";
            string funCode = "";
            StringBuilder strB = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            BankHisOutParam outModel = new BankHisOutParam();
            string BankTranDate = "1900-01-01 00:00:00";
            string posId = "";
            bool bean = false;
            string InvoiceTradeNo = "";
            string invoiceCode = "";
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                funCode=doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.outPatId = Convert.ToDecimal(doc.SelectSingleNode("/Request/Header/PatientID").InnerText);
                // PayMode "0" charges the clinic card given in the header for PreChargeMoney; "1"
                // charges the bank card in Body/BankTran for BankTranAmt. Any other mode leaves
                // the amount at 0 and card number empty.
                PayMode = doc.SelectSingleNode("/Request/Body/PayMode").InnerText;
                switch (PayMode)
                {
                    case "0":
                        BankCardNo = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                        PreChargeMoney = Convert.ToDecimal(doc.SelectSingleNode("/Request/Body/PreChargeMoney").InnerText);
                        try
                        {
                            BankTranSerNo = doc.SelectSingleNode("/Request/Body/BankTran/BankTranSerNo").InnerText;
                        }
                        catch 
                        {
                            // Without a request serial one is made from UserSysId plus the time to
                            // the second, so user "U01" gets "U01" followed by a yyyyMMddHHmmss
                            // stamp; two calls by the same user within one second get the same
                            // serial.
                            BankTranSerNo = wsModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    case "1":
                        BankCardNo = doc.SelectSingleNode("/Request/Body/BankTran/BankCardNo").InnerText;
                        PreChargeMoney = Convert.ToDecimal(doc.SelectSingleNode("/Request/Body/BankTran/BankTranAmt").InnerText);
                        try
                        {
                            BankTranSerNo = doc.SelectSingleNode("/Request/Body/BankTran/BankTranSerNo").InnerText;
                        }
                        catch
                        {
                            BankTranSerNo = wsModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;                   
                }
                // Bank date, time and POS id are read only for PayMode "1" here, unlike
                // ExecRegister, which reads them for every mode.
                if (PayMode == "1")
                {
                    try
                    {
                        BankTranDate = doc.SelectSingleNode("/Request/Body/BankTran/BankTranDate").InnerText + " " + doc.SelectSingleNode("/Request/Body/BankTran/BankTranTime").InnerText;
                    }
                    catch
                    {
                        BankTranDate = "1900-01-01 00:00:00";
                    }
                    try
                    {
                        posId = doc.SelectSingleNode("/Request/Body/BankTran/POSID").InnerText;
                    }
                    catch
                    { }
                }
                wsModel.outPayMentModel.Add(ExchangeOutPay(PayMode, BankCardNo, PreChargeMoney));
                try
                {
                    // A settle record already filed for this patient and serial stops the charge:
                    // the reply is status "0" and the method returns before the closing
                    // AddBanServiceLog call.
                    DataSet ds = infterface.SelectBanSettleRecord(wsModel.outPatId, BankTranSerNo);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            InvoiceTradeNo += ds.Tables[0].Rows[i]["SETTLE_CODE"].ToString() + ",";
                        }
                        InvoiceTradeNo = InvoiceTradeNo.Remove(InvoiceTradeNo.Length - 1, 1);
                        strB.Append(GetBackXmlHeader(funCode, "0", "该患者已存在对应的交易记录，请查对！", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        strB.Append("<Body></Body></Response>");
                        return strB.ToString();
                    }
                    // The settle record is filed with amount 0 before the charge runs, so a record
                    // exists for the serial even if DoCash fails; UpdateBanSettleRecord later
                    // passes 2 after a successful charge and 3 after a failed one.
                    infterface.AddBanSettleRecord(wsModel.outPatId, "", 0, BankTranSerNo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), posId, "DoCash", "2", "-1", 1, "");
                     outModel = infterface.DoCash(wsModel);
                }
                catch(Exception ex)
                {
                    infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "DoCash", "执行缴费");
                }
                DataSet cashSet = null;
                if (outModel.result == "1")
                {
                    cashSet = infterface.GetInvoiceInfo(wsModel);
                    // Both tables must have rows: table 0 supplies the summary fields from its
                    // first row and invoice codes from all rows, and table 1 supplies the detail
                    // lines.
                    if (cashSet != null && cashSet.Tables[0].Rows.Count > 0 && cashSet.Tables[1].Rows.Count > 0)
                    {
                        strB.Append(GetBackXmlHeader(funCode, "1", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        strB.Append("<Body><TranFlowNo></TranFlowNo><Items><RecipeList><Recipe><RecipeID></RecipeID><RecipeType></RecipeType>");
                        strB.Append("<RecipeAmount>0</RecipeAmount><SIFee>0</SIFee><PersonalFee>" + cashSet.Tables[0].Rows[0]["GET_AMOUNT"].ToString());
                        strB.Append("</PersonalFee><FavoriFee>" + cashSet.Tables[0].Rows[0]["PREFERENTIAL_AMOUNT"].ToString());
                        strB.Append("</FavoriFee><SIStr></SIStr><ExecDeptName></ExecDeptName><ReceiptNo></ReceiptNo>");
                        strB.Append("<OpDateTime>" + cashSet.Tables[0].Rows[0]["CREATE_TIME"].ToString());
                        strB.Append("</OpDateTime><Note></Note></Recipe><RecipeDetailList>");
                        foreach (DataRow dr in cashSet.Tables[1].Rows)
                        {
                            strB.Append("<RecipeDetail><ProNo>" + dr["CHARGE_CODE"].ToString());
                            strB.Append("</ProNo><ProID>" + dr["CHARGE_ID"].ToString());
                            strB.Append("</ProID><ProName>" + dr["CHARGE_NAME"].ToString());
                            strB.Append("</ProName><Price>" + dr["PRICE"].ToString());
                            strB.Append("</Price><Unit>" + dr["UNIT"].ToString());
                            strB.Append("</Unit><Quantity>" + dr["QUANTITY"].ToString());
                            strB.Append("</Quantity><Specs>" + dr["SPEC"].ToString());
                            strB.Append("</Specs><Remark>" + dr["DEPT_NAME"].ToString());
                            strB.Append("</Remark><Fee>" + dr["AMOUNT"].ToString());
                            strB.Append("</Fee></RecipeDetail>");
                        }
                        strB.Append("</RecipeDetailList></RecipeList></Items></Body></Response>");
                        // The invoice codes of every summary row are joined with commas and the
                        // trailing comma removed, so A1 and A2 give "A1,A2".
                        foreach (DataRow dr in cashSet.Tables[0].Rows)
                        {
                            invoiceCode += dr["INVOICE_CODE"].ToString() + ",";
                        }
                        invoiceCode = invoiceCode.Substring(0, invoiceCode.Length - 1);
                    }
                    else
                    {
                        strB.Append(GetBackXmlHeader(funCode, "2", "收费成功，获取收费信息失败", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        strB.Append("<Body></Body></Response>");
                    }
                    // InvoiceTradeNo is built the same way from wsModel.invoiceMainIds; if that
                    // list is empty, Substring gets a length of -1 and throws, so the catch
                    // replaces the reply with a failure.
                    foreach (decimal id in wsModel.invoiceMainIds)
                    {
                        InvoiceTradeNo += id.ToString() + ",";
                    }
                    InvoiceTradeNo = InvoiceTradeNo.Substring(0, InvoiceTradeNo.Length - 1);
                    // The settle record is updated with the card, amount, invoice ids and codes
                    // even when fetching the invoice details failed, because this runs for both
                    // branches above.
                    infterface.UpdateBanSettleRecord(wsModel.outPatId, BankCardNo, PreChargeMoney, BankTranSerNo, InvoiceTradeNo, 2, invoiceCode);
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funCode, "2", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                    infterface.UpdateBanSettleRecord(wsModel.outPatId, "", 0, BankTranSerNo, "", 3, "");
                }
            }
            catch(Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funCode, "2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body></Body></Response>");
            }
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "DoCash", "执行收费");
            return strB.ToString();
        }
        /// <summary>
        /// Recharges the patient's clinic card: it refuses a serial that already has a settle
        /// record, files a settle record, runs ExecCardRecharge, then decides success by whether a
        /// prepay record now exists for the serial and updates the settle record to match.
        /// </summary>
        public string ExecCardRecharge(string xml)
        {
            string PayMode = "-1";
            string BankCardNo = "";
            decimal Money = 0;
            string BankTranSerNo = "";
            string funCode = "";
            StringBuilder strB = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            BankHisOutParam outModel = new BankHisOutParam();
            string BankTranDate = "1900-01-01 00:00:00";
            string posId = "";
            DataSet ds = null;
            bool bean = false;
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                funCode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.outPatId = Convert.ToDecimal(doc.SelectSingleNode("/Request/Header/PatientID").InnerText);
                // The mode comes from RechargeType; "0" is a recharge with no card number and "1"
                // a bank card recharge for BankTranAmt, and both read the serial directly under
                // Body rather than under Body/BankTran.
                PayMode = doc.SelectSingleNode("/Request/Body/RechargeType").InnerText;
                switch (PayMode)
                {
                    case "0":
                        BankCardNo = "";
                        Money = Convert.ToDecimal(doc.SelectSingleNode("/Request/Body/Money").InnerText);
                        try
                        {
                            BankTranSerNo = doc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText;
                        }
                        catch
                        {
                            BankTranSerNo = wsModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    case "1":
                        BankCardNo = doc.SelectSingleNode("/Request/Body/BankCardNo").InnerText;
                        Money = Convert.ToDecimal(doc.SelectSingleNode("/Request/Body/BankTranAmt").InnerText);
                        try
                        {
                            BankTranSerNo = doc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText;
                        }
                        catch
                        {
                            BankTranSerNo = wsModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;                    
                }
                if (PayMode == "1")
                {
                    try
                    {
                        BankTranDate = doc.SelectSingleNode("/Request/Body/BankTranDate").InnerText + " " + doc.SelectSingleNode("/Request/Body/BankTranTime").InnerText;
                    }
                    catch
                    {
                        BankTranDate = "1900-01-01 00:00:00";
                    }
                    try
                    {
                        // POSID is still read from Body/BankTran, unlike the other bank fields of
                        // this request, which sit directly under Body.
                        posId = doc.SelectSingleNode("/Request/Body/BankTran/POSID").InnerText;
                    }
                    catch
                    { }
                }
                // The serial becomes BusinessNo on the prepay record, which is what the later
                // IsExistPrepayRecord and QueryPrepayRecord calls look it up by.
                wsModel.payModelList.Add(ExchangeOutPrePay(PayMode, BankCardNo, Money,BankTranSerNo));
                try
                {
                    // A settle record already filed for this patient and serial gives a status "0"
                    // reply and returns before the closing log call.
                    ds = infterface.SelectBanSettleRecord(wsModel.outPatId, BankTranSerNo);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        string prepayCode= ds.Tables[0].Rows[0]["SETTLE_CODE"].ToString(); 
                        strB.Append(GetBackXmlHeader(funCode, "0", "该流水号已存在交易记录，请查对！", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        strB.Append("<Body><Note></Note></Body></Response>");
                        return strB.ToString();
                    }
                    // As in DoCash, the settle record is filed with amount 0 before the recharge,
                    // so it exists even if the recharge throws.
                    infterface.AddBanSettleRecord(wsModel.outPatId, BankCardNo, 0, BankTranSerNo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), posId, "ExecCardRecharge", "1", "-1", 1, "");
                    outModel = infterface.ExecCardRecharge(wsModel);
                }
                catch
                {
                    infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "ExecCardRecharge", "门诊卡充值");
                }
                // Success is judged by whether a prepay record now exists for the serial, not by
                // outModel.result, so this still holds when the recharge call threw and outModel
                // kept its initial value.
                bean = infterface.IsExistPrepayRecord(wsModel.outPatId, BankTranSerNo, 1);
                ds = null;
                if (bean)
                {
                    try
                    {
                        ds = infterface.QueryPrepayRecord(wsModel, BankTranSerNo, 1);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            strB.Append(GetBackXmlHeader(funCode, "1", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        }
                         // If QueryPrepayRecord returns null or no rows, reading the first row
                         // here throws and control moves to the catch below, which decides from
                         // outModel.result instead.
                         infterface.UpdateBanSettleRecord(wsModel.outPatId, BankCardNo, Money, BankTranSerNo, ds.Tables[0].Rows[0]["OUT_PREPAY_ID"].ToString(), 2, ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString());
                    }
                    catch(Exception ex)
                    {
                        // Fallback path: result "1" gives a success header and an update using
                        // PREPAY_ID when rows exist, or an empty id when they do not; any other
                        // result gives a failure header and an update with 3.
                        if (outModel.result == "1")
                        {
                            strB.Append(GetBackXmlHeader(funCode, "1", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                            string preId="";
                            if (ds != null && ds.Tables[0].Rows.Count > 0)
                            {
                                preId= ds.Tables[0].Rows[0]["PREPAY_ID"].ToString();
                            }
                            else
                            {
                                preId= "";
                            }
                            infterface.UpdateBanSettleRecord(wsModel.outPatId, BankCardNo, Money, BankTranSerNo, preId, 2, ds != null && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString() : "");
                        }
                        else
                        {
                            strB.Append(GetBackXmlHeader(funCode, "2", outModel.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                            infterface.UpdateBanSettleRecord(wsModel.outPatId, BankCardNo, 0, BankTranSerNo, "", 3, "");
                        }
                    }
                }
                else
                {
                    // When no prepay record exists the recharge is reported as failed and the
                    // settle record is updated with 3.
                    strB.Append(GetBackXmlHeader(funCode, "2", "程序异常，充值失败！", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    infterface.UpdateBanSettleRecord(wsModel.outPatId, BankCardNo, 0, BankTranSerNo, "", 3, "");
                }
            }
            
            catch(Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funCode, "2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
            }
            // No branch above writes a Body, so this single append completes the reply for every
            // path that reaches it, the outer catch included.
            strB.Append("<Body><Note></Note></Body></Response>");
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "ExecCardRecharge", "卡充值");
            return strB.ToString();
        }
        /// <summary>
        /// Lists the patient's inpatient bill between StartDate and EndDate: the patient fields
        /// come from the first row of table 1, the total from table 0, and every row of table 1
        /// becomes one Item.
        /// </summary>
        public string GetPatInBillRecords(string xml)
        {
            string funcode = "";
            StringBuilder strB = new StringBuilder();
            XmlDocument doc = new XmlDocument();
            WebServiceXmlFormEntity wsModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace infterface = new BankHisFactoryInterFace();
            try
            {
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                string carType = doc.SelectSingleNode("/Request/Header/CardType").InnerText;
                if (carType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                funcode = doc.SelectSingleNode("/Request/Header/FunCode").InnerText;
                wsModel.UserSysId = doc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wsModel.OutPatCode = doc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wsModel.beginDate = doc.SelectSingleNode("/Request/Body/StartDate").InnerText;
                wsModel.endDate = doc.SelectSingleNode("/Request/Body/EndDate").InnerText;
                DataSet ds = infterface.GetPatInBillRecords(wsModel);
                // Only table 1 is tested for rows, yet the total is read from the first row of
                // table 0; an empty table 0 there throws and becomes a failure reply.
                if (ds != null && ds.Tables[1].Rows.Count > 0)
                {
                    strB.Append(GetBackXmlHeader(funcode, "1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body><PatientID>" + ds.Tables[1].Rows[0]["PAT_IN_HOS_ID"].ToString());
                    strB.Append("</PatientID><PatName>" + ds.Tables[1].Rows[0]["IN_PAT_NAME"].ToString());
                    strB.Append("</PatName><ChargeType>" + ds.Tables[1].Rows[0]["CHARGE_CLASS_NAME"].ToString());
                    strB.Append("</ChargeType><DepName>" + ds.Tables[1].Rows[0]["IN_DEPT_NAME"].ToString());
                    strB.Append("</DepName><TotalFee>" + ds.Tables[0].Rows[0]["ALL_AMOUNT"].ToString());
                    strB.Append("</TotalFee><PrintDate>2014-10-17");
                    // StartDate and EndDate echo the request text unchanged, with no date parsing.
                    strB.Append("</PrintDate><StartDate>" + wsModel.beginDate);
                    strB.Append("</StartDate><EndDate>" + wsModel.endDate);
                    strB.Append("</EndDate><Items>");
                    foreach (DataRow dr in ds.Tables[1].Rows)
                    {
                        // CREATE_TIME is shortened to yyyy-MM-dd; a DBNull value throws in
                        // Convert.ToDateTime and fails the whole reply.
                        strB.Append("<Item><Date>" + Convert.ToDateTime(dr["CREATE_TIME"]).ToString("yyyy-MM-dd"));
                        strB.Append("</Date><ItemClass></ItemClass>");
                        strB.Append("<ItemName>" + dr["CHARGE_PRICE_NAME"].ToString());
                        strB.Append("</ItemName><Standard>" + dr["SPEC"].ToString());
                        strB.Append("</Standard><Units>" + dr["UNIT_NAME"].ToString());
                        strB.Append("</Units><Price>" + dr["PRICE"].ToString());
                        strB.Append("</Price><Number>" + dr["QUANTITY"].ToString());
                        strB.Append("</Number><ItemFee>" + dr["GET_AMOUNT"].ToString());
                        strB.Append("</ItemFee><PerformDept>"+dr["DEPT_NAME"].ToString());
                        strB.Append("</PerformDept><Note></Note></Item>");
                    }
                    strB.Append("</Items></Body></Response>");
                }
                else if (ds == null)
                {
                    strB.Append(GetBackXmlHeader(funcode, "2", "获取数据异常", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                }
                else
                {
                    strB.Append(GetBackXmlHeader(funcode, "2", "无住院数据", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    strB.Append("<Body></Body></Response>");
                }
            }
            catch(Exception ex)
            {
                strB.Clear();
                strB.Append(GetBackXmlHeader(funcode, "2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                strB.Append("<Body></Body></Response>");
            }
            infterface.AddBanServiceLog(xml, strB.ToString(), wsModel.UserSysId, "GetPatInBillRecords", "获取住院清单");
            return strB.ToString();
        }
        #region 数据转换
        /// <summary>
        /// Scans the sex dictionary for the first row whose SEX_NAME contains sexName as a
        /// substring and returns its SEX_ID, or -1 when none does; rows are checked in DataSet
        /// order, so a broader name listed earlier wins over an exact one listed later.
        /// </summary>
        public int ExchangeSex(string sexName)
        {
            int sex = -1;
            IDictListDAL sexDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            DataSet dsSex = sexDal.SelectAllSex();
            foreach (DataRow dr in dsSex.Tables[0].Rows)
            {
                if (dr["SEX_NAME"].ToString().IndexOf(sexName) < 0)
                {
                    continue;
                }
                else
                {
                    sex = Convert.ToInt32(dr["SEX_ID"]);
                    break;
                }
            }
            return sex;
        }
        /// <summary>
        /// Builds the payment line for ExecRegister and DoCash: mode "0" takes its PayType from
        /// SelectAllPaytype(1) with UsageType 1, mode "1" uses PayType 3 and UsageType 3, and both
        /// carry the card number, the fee as InAmount, OutAmount 0 and invoice printing on.
        /// </summary>
        public OutPayment ExchangeOutPay(string payMode, string cardNo, decimal chargeFee)
        {
            IDictListDAL PayModeDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            switch (payMode)
            {
                case "0":
                    OutPayment model1 = new OutPayment()
                    {
                        PayType = PayModeDal.SelectAllPaytype(1),
                        UsageType = 1,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0
                    };
                   return  model1;
                   
                case "1":
                    OutPayment model2 = new OutPayment()
                    {
                        PayType = 3,
                        UsageType = 3,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0
                    };
                    return model2;
                    
                
            }
            // Any other mode returns an OutPayment with only its default values, so the fee is not
            // carried.
            return new OutPayment();
        }
        /// <summary>
        /// Builds the prepay record for ExecCardRecharge: mode "0" takes PayTypeId from
        /// SelectAllPaytype(2), mode "1" uses 3, and both carry the amount, card number and serial
        /// as BusinessNo.
        /// </summary>
        public OutPrepayPaymentRecord ExchangeOutPrePay(string payMode, string cardNo, decimal chargeFee,string bussinessNo)
        {
            IDictListDAL PayModeDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            switch (payMode)
            {
                case "0":
                    OutPrepayPaymentRecord model1 = new  OutPrepayPaymentRecord()
                    {
                        PayTypeId=PayModeDal.SelectAllPaytype(2),
                         Amount = chargeFee,
                         CardCode = cardNo,
                         BusinessNo=bussinessNo

                    };
                    return model1;

                case "1":
                    OutPrepayPaymentRecord model2 = new OutPrepayPaymentRecord()
                    {
                        PayTypeId = 3,
                        Amount = chargeFee,
                        CardCode = cardNo,
                        BusinessNo = bussinessNo
                    };
                    return model2;


            }
            // Any other mode returns a record with default values, without the amount or serial.
            return new OutPrepayPaymentRecord();
        }
        /// <summary>
        /// Passes the caller's SQL text straight to the dictionary DAL's SelectDsByString and
        /// returns its DataSet unchanged.
        /// </summary>
        public DataSet QueryDictDsBySqlStr(string strSql)
        {
            IDictListDAL dictdal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            return dictdal.SelectDsByString(strSql);
        }
        #endregion
        /// <summary>
        /// 数据返回Xml格式公共参数
        /// </summary>
        public string GetBackXmlHeader(string FunCode, string Status, string ResultMsg, string HisOpTime, string HisTranSerNo)
        {
            // Produces the XML declaration, an open Response element and a complete Header;
            // Response is left open, so every caller must append a Body and then close Response
            // itself. Values are inserted as given without escaping, and every call in this class
            // passes an empty HisTranSerNo.
            StringBuilder strB = new StringBuilder();
            strB.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            strB.Append("<Response><Header><FunCode>" + FunCode + "</FunCode>");
            strB.Append("<Status>" + Status + "</Status><ResultMsg>" + ResultMsg + "</ResultMsg><HisOpTime>" + HisOpTime + "</HisOpTime><HisTranSerNo>" + HisTranSerNo + "</HisTranSerNo>");
            strB.Append("</Header>");
            return strB.ToString();
        }
    }
}
