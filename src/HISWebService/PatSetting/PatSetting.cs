/*
 * Handles patient registration for a hospital system: it looks up, creates and edits outpatients
 * and their cards, syncs inpatient medical-record page edits, queries inpatient and company data,
 * and records admission requests. Most operations take an XML string with a root element and read
 * its child nodes through GetXmlNodeValue (the node must exist) or GetXmlNode (the node may be
 * absent). They answer with hand-built XML carrying IsSuccess 1 or 0 and ErrMsg. Write operations
 * build every business object on one Transfer, call ExecuteAll only after all steps succeed, and
 * call RollbackTran in the catch. The inherited hisDataObj context is filled from the caller's
 * UserSysId on first use and then stays on the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Web.Services;
using ZYHISBLLComm.A_V4_HISService;
using ZYHISBLLComm.Diagnose;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.In;
using ZYHISBLLComm.Out;
using ZYHISDAL;
using ZYHISDAL.In;
using ZYHISDAL.Out;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYHISBLLComm;
using System.Xml;
using ZYUtilTools;
using System.Text;
using System.ServiceModel;
using ZYHISBLLComm.Age;
using ZYHISBLLComm.CardPayment;
using System.Web.Script.Serialization;
using System.Web.Script.Services;

namespace HISWebService.PatSetting
{
    /// <summary>
    /// PatSetting 的摘要说明
    /// </summary>
    [WebServiceBinding(Name = "", Namespace = "")]
    [DesignerCategory("code")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class PatSetting : AbstractBLL, IPatSetting
    {
        /// <summary>
        /// 测试webservice链接
        /// </summary>
        public void DoWork()
        {
        }
        /// <summary>
        /// 根据卡号、身份证加载已收费患者信息
        /// </summary>
        /// <param name="inValue">卡号、卡类型、身份证</param>
        /// <returns>患者ID -1:表示无患者信息</returns>
        public string GetOutPatId(string inValue)
        {

            // Looks the patient up by card number and by ID card number, then merges the two
            // results into one OutPatId for the reply. Each result starts at -1, which the reply
            // uses for "no patient". A lookup whose input is blank is skipped, so its result stays
            // -1.
            string CardNo = "";
            // CardType defaults to 1 and is replaced only when the CardType node has text, so an
            // empty node keeps 1.
            int CardType = 1;
            string IDcardNo = "";
            decimal IdOutPatIdByCardNo = -1;
            decimal IdOutPatIdByIdCard = -1;
            decimal IdOutPatId = -1;

            // The XML declaration and the opening root are written before any work. The success
            // branch and the failure branch then only append elements and close root.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");

            // eConfig decrypts type-3 card numbers when the encryption switch read below is on.
            ICardNoEncrypt eConfig = new CardNoEncryptForMobile();
            // This business object is built with no data context and is used only for the two read
            // lookups below.
            OutPatBL bll = new OutPatBL((HISDataObj)null);
            try
            {
                // The inner try turns any parsing problem into a message with the parameter-error
                // prefix. That covers malformed XML, a missing node (SelectSingleNode returns
                // null, so InnerText throws) and a non-numeric CardType. The outer catch then
                // reports the message.
                try
                {
                    XmlDocument xd = new XmlDocument();
                    // With XmlResolver cleared, LoadXml does not fetch external resources named in
                    // the input, such as DTDs. The other parsing methods set it the same way.
                    xd.XmlResolver = null;
                    xd.LoadXml(inValue);

                    CardNo = xd.SelectSingleNode("/root/CardNo").InnerText;
                    if (xd.SelectSingleNode("/root/CardType").InnerText != "")
                    {
                        CardType = Convert.ToInt32(xd.SelectSingleNode("/root/CardType").InnerText);
                    }
                    IDcardNo = xd.SelectSingleNode("/root/IDCardNo").InnerText;

                }
                catch (Exception ex)
                {

                    throw new Exception("参数错误:" + ex.Message);
                }

                // At least one identifier is required, so a request with both blank is rejected
                // before any database call.
                if (CardNo == "" && IDcardNo == "")
                {
                    throw new Exception("参数错误:卡号与身份证号不能同时为空！");
                }

                //是否判断卡号加密
                string IsJY = ConfigMZSK.GetConfigValueForValue("CybeNixPaymentPlatformSetting", "CybeNixCardIsEncryptCard");
                // Any configured value other than "0" is treated as "1", including an empty or
                // absent one. Decryption is therefore on unless it is switched off explicitly.
                IsJY = IsJY == "0" ? "0" : "1";

                // Only type-3 card numbers are decrypted, and only while the switch is on. An
                // empty decrypt result means the input did not fit the encryption format, and the
                // call fails.
                if (CardType == 3 && CardNo != "" && IsJY == "1")
                {
                    CardNo = eConfig.Decrypt(CardNo);
                    if (CardNo == "")
                    {
                        throw new Exception("输入卡号错误，不符合加密规则");
                    }
                }

                // The card lookup uses the possibly decrypted number together with the card type.
                // The ID card lookup ignores the card type.
                if (CardNo != "")
                    IdOutPatIdByCardNo = bll.GetOutPatIdByCardNo(CardNo, CardType);

                if (IDcardNo != "")
                    IdOutPatIdByIdCard = bll.GetOutPatIdByIDCard(IDcardNo);

                // Merge rules: both -1 gives -1, and equal results give that value. Otherwise the
                // card result wins when it found a patient. The ID card result is used alone only
                // when no card number was sent. Example: card 17 and ID card 42 gives 17. A card
                // number that is not found (-1) with ID card 42 gives -1, not 42. A blank card
                // number with ID card 42 gives 42.
                if (IdOutPatIdByCardNo == -1 && IdOutPatIdByIdCard == -1)
                {
                    IdOutPatId = -1;
                }
                else if (IdOutPatIdByIdCard == IdOutPatIdByCardNo)
                {
                    IdOutPatId = IdOutPatIdByIdCard;
                }
                else if (IdOutPatIdByCardNo != -1)
                    IdOutPatId = IdOutPatIdByCardNo;
                else if (CardNo == "")
                    IdOutPatId = IdOutPatIdByIdCard;

                // The reply has IsSuccess 1 even when no patient was found; callers detect that
                // case by OutPatId -1.
                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("<OutPatId>" + IdOutPatId.ToString() + "</OutPatId>");
                sb.Append("</root>");
            }
            catch (Exception ex)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 创建患者信息 inValue 参数
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string CreatOutPatInfo(string inValue)
        {
            // Creates an outpatient plus a card, or only a new card for an existing patient, from
            // the XML in inValue, and returns the patient id and card number. An input OutPatId of
            // -1 creates a new patient; any other value attaches the card to that patient.
            XmlDocument xd = new XmlDocument();
            // Every business object below is built on tffer. The final ExecuteAll, or the
            // RollbackTran in the outer catch, therefore applies to all of their writes together.
            Transfer tffer = new Transfer();

            OutPAT outPat = new OutPAT();
            OutCards outCards = new OutCards();
            string cardNo = "";
            string OutPatId = "-1";

            bool IsSuc = false;
            // CreateType defaults to 3 and is replaced only if the CreateType node parses as an
            // integer.
            int createType = 3;//默认白lingapi方式 
            ICreateSerial dalSerial = ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>();
            // The card id serial is taken on every call, before both try blocks, and is used for
            // the new card in both the new-patient and existing-patient paths. An exception from
            // this call is not turned into an XML reply.
            outCards.OutCardId = dalSerial.GetNewSerial("OUT_CARD_ID"); //生成一个外来患者卡ID
            ICardNoEncrypt eConfig = new CardNoEncryptForMobile();
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
            // There are two try levels. The inner catch adds the input-parameter prefix to every
            // message and rethrows; the outer catch rolls back and writes the failure reply. Every
            // ErrMsg from this method therefore carries that prefix, including database failures.
            try
            {
                xd.XmlResolver = null;
                xd.LoadXml(inValue);

                //2016-11-07 修改ws层的结构（重要：未经测试以及充分理解，请勿修改此段代码）
                if (hisDataObj == null)
                {
                    // The context is built only when the instance has none yet. After that it
                    // stays on the instance, so later calls skip this lookup and keep the first
                    // caller's user, department and hospital. Department and hospital come from
                    // the system-user record, and an unknown UserSysId fails the call.
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                    hisDataObj.UserSysId = GetXmlNodeValue(xd, "root", "UserSysId");
                    ISystemUserBL sysBllb = new SystemUserBL(hisDataObj);
                    SystemUser sysUser = sysBllb.GetSystemUserById(hisDataObj.UserSysId);
                    if (sysUser != null)
                    {
                        hisDataObj.DeptId = sysUser.DeptId;
                        hisDataObj.HospitalId = sysUser.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }

                }

                // Both objects are created only after the context is settled, because they take
                // hisDataObj.
                OutPatBL bll = new OutPatBL(tffer, hisDataObj);
                DictBL dictBll = new DictBL(tffer, hisDataObj);
                string CardNo = GetXmlNodeValue(xd, "root", "CardNo");


                // CardType is required and must be an integer. It decides how the card number is
                // generated, decrypted, checked for duplicates and returned.
                int CardType = Convert.ToInt32(GetXmlNodeValue(xd, "root", "CardType"));
                // A blank CardNo means a number is generated. Type 3 uses GetSpecialOutPatCode(3)
                // as is; every other type gets "L" followed by GetSpecialOutPatCode(1).
                // ModiOutPatInfo later checks for that "L" before it allows editing of patients
                // whose card type is not 3.
                if (string.IsNullOrWhiteSpace(CardNo))
                {
                    if (CardType == 3)
                    {
                        cardNo = bll.GetSpecialOutPatCode(3);//生成特殊白联码
                    }
                    else
                    {
                        cardNo = "L" + bll.GetSpecialOutPatCode(1);//生成特殊健康卡码
                    }
                }
                else
                {
                    // A supplied type-3 number is always decrypted here, without the encryption
                    // switch that GetOutPatId reads. Numbers of other types are used exactly as
                    // sent.
                    if (CardType == 3)
                    {
                        cardNo = eConfig.Decrypt(CardNo);
                        if (cardNo == "")
                        {
                            throw new Exception("输入卡号错误，不符合加密规则");
                        }
                    }
                    else
                    {
                        cardNo = CardNo;
                    }
                }
                // OutPatId is required and must parse as a decimal. The value -1 selects the
                // new-patient branch, where the id is replaced by a fresh OUT_PAT_ID serial.
                outPat.OutPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId"));
                if (outPat.OutPatId == decimal.MinusOne)
                {
                    outPat.OutPatId = dalSerial.GetNewSerial("OUT_PAT_ID");
                    // Patient and card are tied together here. The patient's OutCardId is the
                    // serial drawn earlier, OutPatCode and the card number are both the card
                    // number, and both records carry PatAccountId -1.
                    outPat.OutCardId = outCards.OutCardId;
                    outPat.PatAccountId = decimal.MinusOne;
                    outPat.OutPatCode = cardNo;//参数中无就诊号 设置成 cardNo
                    outCards.OutCardNo = outPat.OutPatCode;
                    outCards.PatAccountId = outPat.PatAccountId;
                    outPat.PatName = GetXmlNodeValue(xd, "root", "PatName");
                    // PYUtil.GetCodeByString gives two codes for the name: element 1 becomes
                    // InputCode and element 0 becomes FullCode.
                    outPat.InputCode = PYUtil.GetCodeByString(outPat.PatName)[1];
                    outPat.FullCode = PYUtil.GetCodeByString(outPat.PatName)[0];
                    outPat.TreatTimes = 0;
                    outPat.CertName = "";               //姓名
                    outPat.CertNo = "";             //证件号码
                    outPat.Marry = "";
                    string patSex = GetXmlNodeValue(xd, "root", "Sex");
                    // Sex codes 0, 1 and 2 map to the names for male, female and unknown, and any
                    // other value also maps to unknown. ExchangeSex then turns the name into the
                    // dictionary SEX_ID, or -1 when no row matches.
                    switch (patSex)
                    {
                        case "0":
                            outPat.Sex = ExchangeSex("男");
                            break;
                        case "1":
                            outPat.Sex = ExchangeSex("女");
                            break;
                        case "2":
                            outPat.Sex = ExchangeSex("未知");
                            break;
                        default:
                            outPat.Sex = ExchangeSex("未知");
                            break;
                    }
                    // BirthDate is required and must parse as a date, otherwise the whole call
                    // fails and nothing is saved.
                    outPat.Birthdate = DateTime.Parse(GetXmlNodeValue(xd, "root", "BirthDate"));
                    outPat.PatIdcard = GetXmlNodeValue(xd, "root", "IdCardNo");

                    // A non-empty address (and, below, company) text is passed to DictBL, which
                    // returns the dictionary id that is stored. An empty text stores -1.
                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "Address")))
                    {
                        outPat.AddressId = dictBll.AddAddress(GetXmlNodeValue(xd, "root", "Address"));
                    }
                    else
                    {
                        outPat.AddressId = -1;
                    }
                    outPat.Postcode = GetXmlNodeValue(xd, "root", "PostCode");

                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "Company")))
                    {
                        outPat.CompanyId = dictBll.AddCompany(GetXmlNodeValue(xd, "root", "Company"), 0);
                    }
                    else
                    {
                        outPat.CompanyId = -1;
                    }
                    outPat.Telphone = GetXmlNodeValue(xd, "root", "Telphone");
                    outPat.ChargeClassId = Convert.ToInt32(GetXmlNodeValue(xd, "root", "ChargeClassId"));
                    outPat.ProfessionId = -1;
                    // Country, province, city and town arrive as names and are matched against
                    // cached dictionaries after removing spaces on both sides. Example: "New
                    // York" matches a row named "NewYork". Each loop runs to the end, so the last
                    // matching row wins. A name with no match leaves the id unset, while an empty
                    // name stores "-1".
                    if (GetXmlNodeValue(xd, "root", "Country").Replace(" ", "") != "")
                    {
                        DataSet dcs = DictCache.GetDictCache(HisDictType.Country).DataSet.Copy();
                        if (dcs != null && dcs.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drcs in dcs.Tables[0].Rows)
                            {
                                if (drcs["COUNTRY_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Country").Replace(" ", ""))
                                {
                                    outPat.CountryId = drcs["COUNTRY_ID"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        outPat.CountryId = "-1";
                    }
                    if (GetXmlNodeValue(xd, "root", "Province").Replace(" ", "") != "")
                    {
                        DataSet dpro = DictCache.GetDictCache(HisDictType.Province).DataSet.Copy();
                        if (dpro != null && dpro.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drpro in dpro.Tables[0].Rows)
                            {
                                if (drpro["PROVINCE_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Province").Replace(" ", ""))
                                {
                                    outPat.ProvinceId = drpro["PROVINCE_ID"].ToString();
                                }
                            }
                        }

                    }
                    else
                    {
                        outPat.ProvinceId = "-1";
                    }

                    if (GetXmlNodeValue(xd, "root", "City").Replace(" ", "") != "")
                    {
                        DataSet dc = DictCache.GetDictCache(HisDictType.City).DataSet.Copy();
                        if (dc != null && dc.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drc in dc.Tables[0].Rows)
                            {
                                if (drc["CITY_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "City").Replace(" ", ""))
                                {
                                    outPat.CityId = drc["CITY_ID"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        outPat.CityId = "-1";
                    }
                    if (GetXmlNodeValue(xd, "root", "Town").Replace(" ", "") != "")
                    {
                        DataSet dtow = DictCache.GetDictCache(HisDictType.Town).DataSet.Copy();
                        if (dtow != null && dtow.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drtow in dtow.Tables[0].Rows)
                            {
                                if (drtow["TOWN_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Town").Replace(" ", ""))
                                {
                                    outPat.TownId = drtow["TOWN_ID"].ToString();
                                }
                            }
                        }

                    }
                    else
                    {
                        outPat.TownId = "-1";
                    }

                    // An empty NativePlace leaves NativePlaceId unset rather than storing -1.
                    // NationId is required and must be integer text.
                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "NativePlace")))
                    {
                        outPat.NativePlaceId = dictBll.AddNativePlace(GetXmlNodeValue(xd, "root", "NativePlace"));
                    }

                    string NationId = GetXmlNodeValue(xd, "root", "NationId");

                    outPat.NationId = Convert.ToInt32(NationId);
                    outPat.CreateTime = hisDataObj.DateTimeNow;
                    outPat.CreateOperatorId = hisDataObj.UserSysId;
                    outPat.CreateDeptId = hisDataObj.DeptId;
                    // A missing or non-numeric CreateType node is swallowed here, which leaves the
                    // default 3 in place.
                    try
                    {
                        createType = Convert.ToInt32(GetXmlNodeValue(xd, "root", "CreateType"));
                    }
                    catch (Exception)
                    {

                    }
                    outPat.CreateType = createType;
                    outPat.ManageType = (int)OutPAT.PATIENT_MANAGETYPE.收费;

                    // PatTypeId stays -1 unless three things hold: the patient has an ID card
                    // number, the poverty-comparison config is not "0", and GetPoorPeopleInfo
                    // returns rows. In that case the first row's DEFAULT_PAT_TYPE is used.
                    int intPatTypeId = -1;
                    if (outPat.PatIdcard != "")
                    {
                        if (ConfigMZSK.GetConfigValueForValue("RegisterSet", "IsExecComparisonIdCardForPoverty") != "0")
                        {

                            DataSet dsPatLog = bll.GetPoorPeopleInfo(outPat.PatIdcard);
                            if (dsPatLog != null && dsPatLog.Tables[0].Rows.Count > 0)
                            {
                                intPatTypeId = Convert.ToInt32(dsPatLog.Tables[0].Rows[0]["DEFAULT_PAT_TYPE"]);
                            }
                        }
                    }

                    outPat.PatTypeId = intPatTypeId;
                    outPat.PatContacts = GetXmlNodeValue(xd, "root", "PatContacts");
                }
                else
                {
                    // Existing-patient branch: only a card is added. The patient must exist, and
                    // the card takes that patient's PatAccountId so that both share the account.
                    outCards.OutCardNo = cardNo;
                    OutPAT patInfo = bll.GetOutPat(outPat.OutPatId, 0);
                    if (patInfo == null)
                    {
                        throw new Exception("获取患者信息异常");
                    }
                    outCards.PatAccountId = patInfo.PatAccountId;
                }
                // Duplicate check: if a card with this number and type already exists, the call
                // fails before anything is saved.
                if (bll.GetOutCards(outCards.OutCardNo, CardType, 0) != null)
                {

                    throw new Exception("该卡已经创建患者信息");
                }

                // These card fields are set in both branches. OutPatId is either the fresh serial
                // or the caller's existing id.
                outCards.OutPatId = outPat.OutPatId;
                OutPatId = outPat.OutPatId.ToString(); 
                outCards.HospitalId = hisDataObj.HospitalId;
                outCards.CardStatus = 0; 
                outCards.CardType = CardType;
                outCards.CreateOperatorId = hisDataObj.UserSysId;
                outCards.CreateTime = hisDataObj.DateTimeNow;

                // The XML OutPatId is read again because outPat.OutPatId may already hold the new
                // serial. The last argument is true only when a new patient is being created.
                if (Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId")) != decimal.MinusOne)
                {
                    IsSuc = bll.AddNewOutPatient(outPat, outCards, new DataTable(), false);
                }
                else
                {
                    IsSuc = bll.AddNewOutPatient(outPat, outCards, new DataTable(), true);
                }

                // LastOperationSuccess is cleared before the throw, which marks the Transfer as
                // failed; the outer catch then calls RollbackTran.
                if (!IsSuc)
                {
                    tffer.LastOperationSuccess = false;
                    throw new Exception("创建患者信息失败");
                }

                // ExecuteAll runs only after the insert succeeded. The success elements are
                // appended after it, so an exception inside ExecuteAll still produces the failure
                // reply.
                tffer.ExecuteAll();

                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<OutPatId>" + OutPatId + "</OutPatId>");
                // Type-3 numbers are encrypted again for the reply, so the caller gets them back
                // in the same encrypted form it sends. Other types are returned as stored.
                if (CardType == 3)
                {
                    sb.Append("<OutCardNo>" + eConfig.Encrypt(cardNo) + "</OutCardNo>");
                }
                else
                {
                    sb.Append("<OutCardNo>" + cardNo + "</OutCardNo>");
                }
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("</root>");
            }
            catch (Exception ex)
            {
                throw new Exception("输入参数异常：" + ex.Message);
            }

            }
            catch (Exception ex)
            {
                // The failure reply always has OutPatId -1 and an empty OutCardNo, whatever stage
                // failed.
                tffer.RollbackTran();
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<OutPatId>-1</OutPatId>");
                sb.Append("<OutCardNo></OutCardNo>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 创建患者信息 ForFY 
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string CreatOutPatInfoForFY(string inValue)
        {
            // Same creation flow as CreatOutPatInfo, with three differences. CreateType is fixed
            // to one enum value, PatTypeId is always -1 without the poverty check, and a spouse
            // relation to MainOutPatId is written after the patient, on the same Transfer.
            XmlDocument xd = new XmlDocument();
            Transfer tffer = new Transfer();

            OutPAT outPat = new OutPAT();
            OutCards outCards = new OutCards();
            string cardNo = "";
            string OutPatId = "-1";

            bool IsSuc = false;
            // As in CreatOutPatInfo, the card id serial is taken on every call, before the try
            // blocks.
            ICreateSerial dalSerial = ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>();
            outCards.OutCardId = dalSerial.GetNewSerial("OUT_CARD_ID"); //生成一个外来患者卡ID
            ICardNoEncrypt eConfig = new CardNoEncryptForMobile();
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
            try
            {
                xd.XmlResolver = null;
                xd.LoadXml(inValue);

                //2016-11-07 修改ws层的结构（重要：未经测试以及充分理解，请勿修改此段代码）
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                    hisDataObj.UserSysId = GetXmlNodeValue(xd, "root", "UserSysId");
                    ISystemUserBL sysBllb = new SystemUserBL(hisDataObj);
                    SystemUser sysUser = sysBllb.GetSystemUserById(hisDataObj.UserSysId);
                    if (sysUser != null)
                    {
                        hisDataObj.DeptId = sysUser.DeptId;
                        hisDataObj.HospitalId = sysUser.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }

                }

                OutPatBL bll = new OutPatBL(tffer, hisDataObj);
                DictBL dictBll = new DictBL(tffer, hisDataObj);
                string CardNo = GetXmlNodeValue(xd, "root", "CardNo");


                int CardType = Convert.ToInt32(GetXmlNodeValue(xd, "root", "CardType"));
                if (string.IsNullOrWhiteSpace(CardNo))
                {
                    if (CardType == 3)
                    {
                        cardNo = bll.GetSpecialOutPatCode(3);//生成特殊白联码
                    }
                    else
                    {
                        cardNo = "L" + bll.GetSpecialOutPatCode(1);//生成特殊健康卡码
                    }
                }
                else
                {
                    if (CardType == 3)
                    {
                        cardNo = eConfig.Decrypt(CardNo);
                        if (cardNo == "")
                        {
                            throw new Exception("输入卡号错误，不符合加密规则");
                        }
                    }
                    else
                    {
                        cardNo = CardNo;
                    }
                }

                outPat.OutPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId"));
                if (outPat.OutPatId == decimal.MinusOne)
                {
                    outPat.OutPatId = dalSerial.GetNewSerial("OUT_PAT_ID");
                    outPat.OutCardId = outCards.OutCardId;
                    outPat.PatAccountId = decimal.MinusOne;
                    outPat.OutPatCode = cardNo;//参数中无就诊号 设置成 cardNo
                    outCards.OutCardNo = outPat.OutPatCode;
                    outCards.PatAccountId = outPat.PatAccountId;
                    outPat.PatName = GetXmlNodeValue(xd, "root", "PatName");
                    outPat.InputCode = PYUtil.GetCodeByString(outPat.PatName)[1];
                    outPat.FullCode = PYUtil.GetCodeByString(outPat.PatName)[0];
                    outPat.TreatTimes = 0;
                    string patSex = GetXmlNodeValue(xd, "root", "Sex");
                    switch (patSex)
                    {
                        case "0":
                            outPat.Sex = ExchangeSex("男");
                            break;
                        case "1":
                            outPat.Sex = ExchangeSex("女");
                            break;
                        case "2":
                            outPat.Sex = ExchangeSex("未知");
                            break;
                        default:
                            outPat.Sex = ExchangeSex("未知");
                            break;
                    }
                    outPat.Birthdate = DateTime.Parse(GetXmlNodeValue(xd, "root", "BirthDate"));
                    outPat.PatIdcard = GetXmlNodeValue(xd, "root", "IdCardNo");

                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "Address")))
                    {
                        outPat.AddressId = dictBll.AddAddress(GetXmlNodeValue(xd, "root", "Address"));
                    }
                    else
                    {
                        outPat.AddressId = -1;
                    }
                    outPat.Postcode = GetXmlNodeValue(xd, "root", "PostCode");

                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "Company")))
                    {
                        outPat.CompanyId = dictBll.AddCompany(GetXmlNodeValue(xd, "root", "Company"), 0);
                    }
                    else
                    {
                        outPat.CompanyId = -1;
                    }
                    outPat.Telphone = GetXmlNodeValue(xd, "root", "Telphone");
                    outPat.ChargeClassId = Convert.ToInt32(GetXmlNodeValue(xd, "root", "ChargeClassId"));
                    outPat.ProfessionId = -1;
                    if (GetXmlNodeValue(xd, "root", "Country").Replace(" ", "") != "")
                    {
                        DataSet dcs = DictCache.GetDictCache(HisDictType.Country).DataSet.Copy();
                        if (dcs != null && dcs.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drcs in dcs.Tables[0].Rows)
                            {
                                if (drcs["COUNTRY_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Country").Replace(" ", ""))
                                {
                                    outPat.CountryId = drcs["COUNTRY_ID"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        outPat.CountryId = "-1";
                    }
                    if (GetXmlNodeValue(xd, "root", "Province").Replace(" ", "") != "")
                    {
                        DataSet dpro = DictCache.GetDictCache(HisDictType.Province).DataSet.Copy();
                        if (dpro != null && dpro.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drpro in dpro.Tables[0].Rows)
                            {
                                if (drpro["PROVINCE_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Province").Replace(" ", ""))
                                {
                                    outPat.ProvinceId = drpro["PROVINCE_ID"].ToString();
                                }
                            }
                        }

                    }
                    else
                    {
                        outPat.ProvinceId = "-1";
                    }

                    if (GetXmlNodeValue(xd, "root", "City").Replace(" ", "") != "")
                    {
                        DataSet dc = DictCache.GetDictCache(HisDictType.City).DataSet.Copy();
                        if (dc != null && dc.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drc in dc.Tables[0].Rows)
                            {
                                if (drc["CITY_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "City").Replace(" ", ""))
                                {
                                    outPat.CityId = drc["CITY_ID"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        outPat.CityId = "-1";
                    }
                    if (GetXmlNodeValue(xd, "root", "Town").Replace(" ", "") != "")
                    {
                        DataSet dtow = DictCache.GetDictCache(HisDictType.Town).DataSet.Copy();
                        if (dtow != null && dtow.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drtow in dtow.Tables[0].Rows)
                            {
                                if (drtow["TOWN_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Town").Replace(" ", ""))
                                {
                                    outPat.TownId = drtow["TOWN_ID"].ToString();
                                }
                            }
                        }

                    }
                    else
                    {
                        outPat.TownId = "-1";
                    }

                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "NativePlace")))
                    {
                        outPat.NativePlaceId = dictBll.AddNativePlace(GetXmlNodeValue(xd, "root", "NativePlace"));
                    }

                    string NationId = GetXmlNodeValue(xd, "root", "NationId");

                    outPat.NationId = Convert.ToInt32(NationId);
                    outPat.CreateTime = hisDataObj.DateTimeNow;
                    outPat.CreateOperatorId = hisDataObj.UserSysId;
                    outPat.CreateDeptId = hisDataObj.DeptId;
                    // The creation type is fixed here, and no CreateType node is read.
                    outPat.CreateType = (int)OutPAT.CREATE_TYPE.华还白联线上挂号;
                    outPat.ManageType = (int)OutPAT.PATIENT_MANAGETYPE.收费;
                    // This variant does no lookup of patient type from the poverty data.
                    outPat.PatTypeId = -1;
                    outPat.PatContacts = GetXmlNodeValue(xd, "root", "PatContacts");
                }
                else
                {
                    outCards.OutCardNo = cardNo;
                    OutPAT patInfo = bll.GetOutPat(outPat.OutPatId, 0);
                    if (patInfo == null)
                    {
                        throw new Exception("获取患者信息异常");
                    }
                    outCards.PatAccountId = patInfo.PatAccountId;
                }
                if (bll.GetOutCards(outCards.OutCardNo, CardType, 0) != null)
                {
                    throw new Exception("该卡已经创建患者信息");
                }

                outCards.OutPatId = outPat.OutPatId;
                OutPatId = outPat.OutPatId.ToString();
                outCards.HospitalId = hisDataObj.HospitalId;
                outCards.CardStatus = 0;
                outCards.CardType = CardType;
                outCards.CreateOperatorId = hisDataObj.UserSysId;
                outCards.CreateTime = hisDataObj.DateTimeNow;

                //FY  添加关系表
                OutPatRelation outPatRelation = new OutPatRelation();
                // MainOutPatId is required and is parsed before any insert, so a missing or
                // non-numeric value fails the call with nothing saved. The relation text and type
                // are both fixed to spouse.
                outPatRelation.MainOutPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "MainOutPatId"));
                outPatRelation.RelationMemo = "夫妻";
                outPatRelation.RelationType = (int)(OutPatRelation.RELATION_TYPE.夫妻);
                outPatRelation.CreateOperatorId = hisDataObj.UserSysId;
                outPatRelation.CreateTime = hisDataObj.DateTimeNow;

                if (Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId")) != decimal.MinusOne)
                {
                    IsSuc = bll.AddNewOutPatient(outPat, outCards, new DataTable(), false);
                }
                else
                {
                    IsSuc = bll.AddNewOutPatient(outPat, outCards, new DataTable(), true);
                }

                if (!IsSuc)
                {
                    tffer.LastOperationSuccess = false;
                    throw new Exception("创建患者信息失败");
                }

                // The relation can point at the patient only after AddNewOutPatient.
                // AuxiliaryInfoId is the final OutPatId: the new serial, or the caller's id for an
                // existing patient.
                outPatRelation.AuxiliaryInfoId = outPat.OutPatId.ToString();
                IsSuc = bll.AddOutPatRelationInfo(outPatRelation);
                //添加亲情用户关系

                if (!IsSuc)
                {
                    // A failed relation write marks the Transfer as failed and throws, so the
                    // patient and card inserts are rolled back together with it.
                    tffer.LastOperationSuccess = false;
                    throw new Exception("写入患者关系失败");
                }

                tffer.ExecuteAll();

                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<OutPatId>" + OutPatId + "</OutPatId>");
                if (CardType == 3)
                {
                    sb.Append("<OutCardNo>" + eConfig.Encrypt(cardNo) + "</OutCardNo>");
                }
                else
                {
                    sb.Append("<OutCardNo>" + cardNo + "</OutCardNo>");
                }
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("</root>");
            }
            catch (Exception ex)
            {
                throw new Exception("输入参数异常：" + ex.Message);
            }
            }
            catch (Exception ex)
            {
                tffer.RollbackTran();
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<OutPatId>-1</OutPatId>");
                sb.Append("<OutCardNo></OutCardNo>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 创建患者信息 CreatOutPatInfoWithIdentity 
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="IdentityList"></param>
        /// <returns></returns>
        public string CreatOutPatInfoWithIdentity(string inValue, string IdentityList)
        {
            // The patient part follows CreatOutPatInfoForFY (fixed CreateType, PatTypeId -1). In
            // addition, an optional IsCreateSpecialCard switch changes how numbers are generated,
            // and a list of identity markers is saved with the new card.
            XmlDocument xd = new XmlDocument();
            Transfer tffer = new Transfer();

            OutPAT outPat = new OutPAT();
            OutCards outCards = new OutCards();
            string cardNo = "";
            string OutPatId = "-1";

            bool IsSuc = false;
            // An empty value means the switch was not sent. Any non-blank text turns it on,
            // including "0".
            string IsCreateSpecialCard = "";
            ICreateSerial dalSerial = ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>();
            outCards.OutCardId = dalSerial.GetNewSerial("OUT_CARD_ID"); //生成一个外来患者卡ID
            ICardNoEncrypt eConfig = new CardNoEncryptForMobile();
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
            try
            {
                xd.XmlResolver = null;
                xd.LoadXml(inValue);

                //2016-11-07 修改ws层的结构（重要：未经测试以及充分理解，请勿修改此段代码）
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                    hisDataObj.UserSysId = GetXmlNodeValue(xd, "root", "UserSysId");
                    ISystemUserBL sysBllb = new SystemUserBL(hisDataObj);
                    SystemUser sysUser = sysBllb.GetSystemUserById(hisDataObj.UserSysId);
                    if (sysUser != null)
                    {
                        hisDataObj.DeptId = sysUser.DeptId;
                        hisDataObj.HospitalId = sysUser.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }
                }


                // GetXmlNode returns null for an absent node, so this node is optional, unlike the
                // nodes read with GetXmlNodeValue.
                if (GetXmlNode(xd, "root", "IsCreateSpecialCard") != null)
                {
                    IsCreateSpecialCard = GetXmlNodeValue(xd, "root", "IsCreateSpecialCard").ToString().Trim();
                }

                OutPatBL bll = new OutPatBL(tffer, hisDataObj);
                DictBL dictBll = new DictBL(tffer, hisDataObj);
                string CardNo = GetXmlNodeValue(xd, "root", "CardNo");


                int CardType = Convert.ToInt32(GetXmlNodeValue(xd, "root", "CardType"));
                if (string.IsNullOrWhiteSpace(CardNo))
                {
                    // An empty config value is treated as "0".
                    string OpenGetCardNoJM = ConfigMZSK.GetConfigValueForValue("SpecialOutPatCode", "IsOpenGetCardNoJM");
                    OpenGetCardNoJM = OpenGetCardNoJM == "" ? "0" : OpenGetCardNoJM;
                    // Without the switch, generation matches CreatOutPatInfo, including the "L"
                    // prefix for types other than 3. With the switch, the number comes from
                    // GetSpecialOutPatCodeJM(1) when the config is "1", otherwise from
                    // GetSpecialOutPatCode(1). In both cases there is no "L" prefix, whatever the
                    // CardType.
                    if (IsCreateSpecialCard == "")
                    {
                        if (CardType == 3)
                        {
                            cardNo = bll.GetSpecialOutPatCode(3);//生成特殊白联码
                        }
                        else
                        {
                            cardNo = "L" + bll.GetSpecialOutPatCode(1);//生成特殊健康卡码
                        }
                    }
                    else
                    {
                        if (OpenGetCardNoJM == "1")
                        {
                            cardNo = bll.GetSpecialOutPatCodeJM(1);
                        }
                        else
                        {
                            cardNo = bll.GetSpecialOutPatCode(1);
                        }
                    }
                }
                else
                {
                    if (CardType == 3)
                    {
                        cardNo = eConfig.Decrypt(CardNo);
                        if (cardNo == "")
                        {
                            throw new Exception("输入卡号错误，不符合加密规则");
                        }
                    }
                    else
                    {
                        cardNo = CardNo;
                    }

                }

                outPat.OutPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId"));
                if (outPat.OutPatId == decimal.MinusOne)
                {
                    outPat.OutPatId = dalSerial.GetNewSerial("OUT_PAT_ID");
                    outPat.OutCardId = outCards.OutCardId;
                    outPat.PatAccountId = decimal.MinusOne;
                    outPat.OutPatCode = cardNo;//参数中无就诊号 设置成 cardNo
                    outCards.OutCardNo = outPat.OutPatCode;
                    outCards.PatAccountId = outPat.PatAccountId;
                    outPat.PatName = GetXmlNodeValue(xd, "root", "PatName");
                    outPat.InputCode = PYUtil.GetCodeByString(outPat.PatName)[1];
                    outPat.FullCode = PYUtil.GetCodeByString(outPat.PatName)[0];
                    outPat.TreatTimes = 0;
                    string patSex = GetXmlNodeValue(xd, "root", "Sex");
                    switch (patSex)
                    {
                        case "0":
                            outPat.Sex = ExchangeSex("男");
                            break;
                        case "1":
                            outPat.Sex = ExchangeSex("女");
                            break;
                        case "2":
                            outPat.Sex = ExchangeSex("未知");
                            break;
                        default:
                            outPat.Sex = ExchangeSex("未知");
                            break;
                    }
                    outPat.Birthdate = DateTime.Parse(GetXmlNodeValue(xd, "root", "BirthDate"));
                    outPat.PatIdcard = GetXmlNodeValue(xd, "root", "IdCardNo");

                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "Address")))
                    {
                        outPat.AddressId = dictBll.AddAddress(GetXmlNodeValue(xd, "root", "Address"));
                    }
                    else
                    {
                        outPat.AddressId = -1;

                    }
                    outPat.Postcode = GetXmlNodeValue(xd, "root", "PostCode");

                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "Company")))
                    {
                        outPat.CompanyId = dictBll.AddCompany(GetXmlNodeValue(xd, "root", "Company"), 0);
                    }
                    else
                    {
                        outPat.CompanyId = -1;
                    }
                    outPat.Telphone = GetXmlNodeValue(xd, "root", "Telphone");
                    outPat.ChargeClassId = Convert.ToInt32(GetXmlNodeValue(xd, "root", "ChargeClassId"));
                    outPat.ProfessionId = -1;
                    if (GetXmlNodeValue(xd, "root", "Country").Replace(" ", "") != "")
                    {
                        DataSet dcs = DictCache.GetDictCache(HisDictType.Country).DataSet.Copy();
                        if (dcs != null && dcs.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drcs in dcs.Tables[0].Rows)
                            {
                                if (drcs["COUNTRY_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Country").Replace(" ", ""))
                                {
                                    outPat.CountryId = drcs["COUNTRY_ID"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        outPat.CountryId = "-1";
                    }
                    if (GetXmlNodeValue(xd, "root", "Province").Replace(" ", "") != "")
                    {
                        DataSet dpro = DictCache.GetDictCache(HisDictType.Province).DataSet.Copy();
                        if (dpro != null && dpro.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drpro in dpro.Tables[0].Rows)
                            {
                                if (drpro["PROVINCE_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Province").Replace(" ", ""))
                                {
                                    outPat.ProvinceId = drpro["PROVINCE_ID"].ToString();
                                }
                            }
                        }

                    }
                    else
                    {
                        outPat.ProvinceId = "-1";
                    }

                    if (GetXmlNodeValue(xd, "root", "City").Replace(" ", "") != "")
                    {
                        DataSet dc = DictCache.GetDictCache(HisDictType.City).DataSet.Copy();
                        if (dc != null && dc.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drc in dc.Tables[0].Rows)
                            {
                                if (drc["CITY_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "City").Replace(" ", ""))
                                {
                                    outPat.CityId = drc["CITY_ID"].ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        outPat.CityId = "-1";
                    }
                    if (GetXmlNodeValue(xd, "root", "Town").Replace(" ", "") != "")
                    {
                        DataSet dtow = DictCache.GetDictCache(HisDictType.Town).DataSet.Copy();
                        if (dtow != null && dtow.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow drtow in dtow.Tables[0].Rows)
                            {
                                if (drtow["TOWN_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "Town").Replace(" ", ""))
                                {
                                    outPat.TownId = drtow["TOWN_ID"].ToString();
                                }
                            }
                        }

                    }
                    else
                    {
                        outPat.TownId = "-1";
                    }

                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "NativePlace")))
                    {
                        outPat.NativePlaceId = dictBll.AddNativePlace(GetXmlNodeValue(xd, "root", "NativePlace"));
                    }

                    string NationId = GetXmlNodeValue(xd, "root", "NationId");

                    outPat.NationId = Convert.ToInt32(NationId);
                    outPat.CreateTime = hisDataObj.DateTimeNow;
                    outPat.CreateOperatorId = hisDataObj.UserSysId;
                    outPat.CreateDeptId = hisDataObj.DeptId;
                    outPat.CreateType = (int)OutPAT.CREATE_TYPE.华还白联线上挂号;
                    outPat.ManageType = (int)OutPAT.PATIENT_MANAGETYPE.收费;
                    outPat.PatTypeId = -1;
                    outPat.PatContacts = GetXmlNodeValue(xd, "root", "PatContacts");
                }
                else
                {
                    outCards.OutCardNo = cardNo;
                    OutPAT patInfo = bll.GetOutPat(outPat.OutPatId, 0);
                    if (patInfo == null)
                    {
                        throw new Exception("获取患者信息异常");
                    }
                    outCards.PatAccountId = patInfo.PatAccountId;
                }
                if (bll.GetOutCards(outCards.OutCardNo, CardType, 0) != null)
                {
                    throw new Exception("该卡已经创建患者信息");
                }

                outCards.OutPatId = outPat.OutPatId;
                OutPatId = outPat.OutPatId.ToString();
                outCards.HospitalId = hisDataObj.HospitalId;
                outCards.CardStatus = 0;  
                outCards.CardType = CardType;
                outCards.CreateOperatorId = hisDataObj.UserSysId;
                outCards.CreateTime = hisDataObj.DateTimeNow;

                if (Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId")) != decimal.MinusOne)
                {
                    IsSuc = bll.AddNewOutPatient(outPat, outCards, new DataTable(), false);
                }
                else
                {
                    IsSuc = bll.AddNewOutPatient(outPat, outCards, new DataTable(), true);
                }

                if (!IsSuc)
                {
                    tffer.LastOperationSuccess = false;
                    throw new Exception("创建患者信息失败");
                }

                // IdentityList is optional. It is rewritten so it can be split: brackets are
                // removed, "=" becomes ":", and each "}," becomes "}|". Example:
                // [{"identityId"="1","identityName"="A","identityNo"="9"},{"identityId"="2",...}]
                // becomes
                // {"identityId":"1","identityName":"A","identityNo":"9"}|{"identityId":"2",...}.
                // The separator must be exactly "}," with no space between the two characters.
                if (IdentityList != null && IdentityList.Trim() != "")
                {
                    IdentityList = IdentityList.Replace("[", "").Replace("]", "").Replace("=", ":").Replace("},", "}|");
                    string[] Identity = IdentityList.Split('|');
                    // Split always returns at least one element, so this block runs whenever the
                    // list was not blank.
                    if (Identity.Length > 0)
                    {
                        OutPatsIdentityBLL OutPatsIdentityBll = new OutPatsIdentityBLL(tffer, hisDataObj);
                        OutPatsIdentity OutPatsIdentityMode = new OutPatsIdentity();
                        // Identity rows already stored for this patient and card are deleted
                        // first, so the saved set is exactly the list sent in this call.
                        OutPatsIdentityBll.DeleteList(" OUT_PAT_ID='" + outPat.OutPatId.ToString() + "' and OUT_CARD_ID='" + outCards.OutCardId.ToString() + "' ");
                        for (int i = 0; i < Identity.Length; i++)
                        {
                            // A single model instance is reused, and each pass overwrites all five
                            // fields before the add. identityId must be integer text. Any failed
                            // add throws and rolls back the whole call, including the new patient
                            // and card.
                            IdentityListJson ListJson = getIdentityListJson(Identity[i]);
                            OutPatsIdentityMode.IdentityId = Convert.ToInt32(ListJson.identityId);
                            OutPatsIdentityMode.IdentityName = Convert.ToString(ListJson.identityName);
                            OutPatsIdentityMode.IdentityNo = Convert.ToString(ListJson.identityNo);
                            OutPatsIdentityMode.OutCardId = outCards.OutCardId;
                            OutPatsIdentityMode.OutPatId = outPat.OutPatId;
                            if (!OutPatsIdentityBll.AddOutPatsIdentity(OutPatsIdentityMode))
                            {
                                throw new Exception("添加患者身份标示信息错误！");
                            }
                        }
                    }
                }

                // One ExecuteAll commits together the patient, the card, the deletion of old
                // identities and the new identity rows.
                tffer.ExecuteAll();

                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<OutPatId>" + OutPatId + "</OutPatId>");
                if (CardType == 3)
                {
                    sb.Append("<OutCardNo>" + eConfig.Encrypt(cardNo) + "</OutCardNo>");
                }
                else
                {
                    sb.Append("<OutCardNo>" + cardNo + "</OutCardNo>");
                }
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("</root>");
            }
            catch (Exception ex)
            {
                throw new Exception("输入参数异常：" + ex.Message);
            }
            }
            catch (Exception ex)
            {
                // The rollback also undoes any identity rows added before the failure.
                tffer.RollbackTran();
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<OutPatId>-1</OutPatId>");
                sb.Append("<OutCardNo></OutCardNo>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 创建患者信息 序列化 IdentityList 
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public IdentityListJson getIdentityListJson(string json)
        {
            // Deserializes one object produced by the splitting in CreatOutPatInfoWithIdentity
            // into IdentityListJson. Malformed text throws, and the caller turns that into a
            // failure reply.
            JavaScriptSerializer jsonSerialize = new JavaScriptSerializer();
            IdentityListJson iListJson = jsonSerialize.Deserialize<IdentityListJson>(json);
            return iListJson;
        }

        /// <summary>
        /// 门诊患者患者修改
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string ModiOutPatInfo(string inValue)
        {
            // Edits a fixed set of fields on an existing outpatient (name, ID card, sex, phone,
            // birth date, address) and saves them through ModiOutPat on one Transfer. All six
            // nodes must exist, but an empty value leaves that field unchanged.
            Transfer tffer = new Transfer();
            StringBuilder sb = new StringBuilder();
            ICardNoEncrypt eConfig = new CardNoEncryptForMobile();
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(inValue);

                //2016-11-07 修改ws层的结构（重要：未经测试以及充分理解，请勿修改此段代码）
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                    hisDataObj.UserSysId = GetXmlNodeValue(xd, "root", "UserSysId");
                    ISystemUserBL sysBllb = new SystemUserBL(hisDataObj);
                    SystemUser sysUser = sysBllb.GetSystemUserById(hisDataObj.UserSysId);
                    if (sysUser != null)
                    {
                        hisDataObj.DeptId = sysUser.DeptId;
                        hisDataObj.HospitalId = sysUser.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }

                }

            DictBL dictBll = new DictBL(tffer, hisDataObj);

            OutPatBL bll = new OutPatBL(tffer, hisDataObj);

            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");


            decimal outPatId = decimal.MinusOne;
            string CardNo = "";
            int CardType = 1;



            // OutPatId and CardType are required numbers, and a parse failure is rethrown with the
            // input-parameter prefix.
            try
            {
                outPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId"));
                CardType = Convert.ToInt32(GetXmlNodeValue(xd, "root", "CardType"));

            }
            catch (Exception ex)
            {
                throw new Exception("输入参数异常：" + ex.Message);
            }

            OutPAT patInfo = bll.GetSingleOutPATById(outPatId);

            if (patInfo == null)
            {
                throw new Exception("无此患者：请确认患者ID");
            }
            // Editing is allowed only when the sent CardType is 3 or the stored OutPatCode
            // contains "L", the prefix the create methods give generated numbers for other types.
            // Example: CardType 1 with code "L123" passes, CardType 1 with code "123" is refused,
            // and CardType 3 always passes.
            string outPatCode = patInfo.OutPatCode;
            //根据卡类型修改患者信息的权限
            if (CardType != 3 && !outPatCode.Contains("L"))
            {
                throw new Exception("您无权限修改此卡信息,请到收款处修改");
            }


            string PatName = GetXmlNodeValue(xd, "root", "PatName");
            string IdCardNo = GetXmlNodeValue(xd, "root", "IdCardNo");
            string Sex = GetXmlNodeValue(xd, "root", "Sex");
            string Telphone = GetXmlNodeValue(xd, "root", "Telphone");
            string BirthDate = GetXmlNodeValue(xd, "root", "BirthDate");
            string Address = GetXmlNodeValue(xd, "root", "Address");



            // A request that changes nothing is rejected before any write.
            if (PatName == "" && IdCardNo == "" && Sex == "" && Telphone == "" && BirthDate == "" && Address == "")
            {
                throw new Exception("须至少修改一项患者信息");
            }

            #region 有参数无需修改

            if (PatName != "")
            {
                patInfo.PatName = PatName;
                // A new name also regenerates both PYUtil codes, so searches by code keep finding
                // the patient under the new name.
                patInfo.InputCode = PYUtil.GetCodeByString(patInfo.PatName)[1];
                patInfo.FullCode = PYUtil.GetCodeByString(patInfo.PatName)[0];
            }

            if (IdCardNo != "")
            {
                patInfo.PatIdcard = IdCardNo;
            }

            if (Sex != "")
            {
                switch (Sex)
                {
                    case "0":
                        patInfo.Sex = ExchangeSex("男");
                        break;
                    case "1":
                        patInfo.Sex = ExchangeSex("女");
                        break;
                    case "2":
                        patInfo.Sex = ExchangeSex("未知");
                        break;
                    default:
                        patInfo.Sex = ExchangeSex("未知");
                        break;
                }


            }

            if (Telphone != "")
            {
                patInfo.Telphone = Telphone;
            }



            if (BirthDate != "")
            {
                patInfo.Birthdate = DateTime.Parse(BirthDate);
            }



            if (Address != "")
            {
                // A new address text becomes a dictionary entry through AddAddress, and the
                // patient keeps the returned id.
                patInfo.AddressId = dictBll.AddAddress(Address);
            }

            #endregion


            // Commit happens only on success. A false result throws, so the catch rolls back.
            bool IsSuc = bll.ModiOutPat(patInfo, new DataTable(), "");
            if (IsSuc)
            {
                tffer.ExecuteAll();
                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("</root>");
            }
            else
            {
                throw new Exception("修改失败！");
            }
            }
            catch (Exception ex)
            {
                tffer.RollbackTran();
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 门诊患者住院患者同步修改
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string MedicalRecordOutPatInfo(string inValue)
        {
            // Copies medical-record front-page edits into the inpatient record and into either the
            // admission record (isInHospital "1") or the discharge record (isInHospital "2"), all
            // on one Transfer. Every request and reply is logged in finally.
            Transfer tffer = new Transfer();
            StringBuilder sb = new StringBuilder();
            ICardNoEncrypt eConfig = new CardNoEncryptForMobile();
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(inValue);

                //2016-11-07 修改ws层的结构（重要：未经测试以及充分理解，请勿修改此段代码）
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                    hisDataObj.UserSysId = GetXmlNodeValue(xd, "root", "UserSysId");
                    ISystemUserBL sysBllb = new SystemUserBL(hisDataObj);
                    SystemUser sysUser = sysBllb.GetSystemUserById(hisDataObj.UserSysId);
                    if (sysUser != null)
                    {
                        hisDataObj.DeptId = sysUser.DeptId;
                        hisDataObj.HospitalId = sysUser.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }

                }

                DictBL dictBll = new DictBL(tffer, hisDataObj);
                InPatsBL bll = new InPatsBL(tffer, hisDataObj);
                OutPatBL bllout = new OutPatBL(tffer, hisDataObj);
                ParamInPats ParamInPats = new ParamInPats();
                // The DAL is built on tffer, so its update of the admission or discharge record
                // commits or rolls back together with ModiInPats.
                IInPatsDAL idal = base.GetDALInstance<IInPatsDAL>(tffer);

                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
                decimal inPatId = decimal.MinusOne;
                decimal outPatId = decimal.MinusOne;
                string inHosCode = "";
                string InHosId = "";
                string isInHospital = "1";
                // These five nodes are required. InPatId and OutPatId must be decimals; InHosCode,
                // InHosId and isInHospital are read as text.
                try
                {
                    inPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "InPatId"));
                    outPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId"));
                    inHosCode = GetXmlNodeValue(xd, "root", "InHosCode");

                    InHosId = GetXmlNodeValue(xd, "root", "InHosId");
                    isInHospital = GetXmlNodeValue(xd, "root", "isInHospital");

                }
                catch (Exception ex)
                {

                    throw new Exception("输入参数异常：" + ex.Message);
                }


                InPats inPatInfo = bll.GetInPats(inPatId);
                OutPAT patInfo = bllout.GetSingleOutPATById(outPatId);
                PatInHospital Hosinfo = bll.GetPatInHosInfoByInHosCode(inHosCode);
                // Hosinfo is always loaded by InHosCode. HosOutinfo is loaded, by the numeric
                // InHosId, only when isInHospital is "2"; otherwise it is null.
                PatInHospital HosOutinfo = isInHospital == "2" ? bll.GetPatOutHospital(Convert.ToDecimal(InHosId)) : null;//出院病案表 查询

                string BirthDate = "";
                string PatAge = "";
                string CountryId = "";
                string ProvinceId = "";
                string CityId = "";
                string TownId = "";
                string NativePlaceName = "";
                string NativeTownId = "";
                string NationName = "";
                string CertId = "";
                string PatIdcard = "";
                string ProfessionName = "";
                string Marry = "";
                string LiveAddress = "";
                string Telphone = "";
                string Postcode = "";
                string ResidenceAddress = "";
                string Company = "";
                string CompanyProvinceId = "";
                string CompanyCityId = "";
                string CompanyTownId = "";
                string CompanyPhone = "";
                string PatContacts = "";
                string PatContactsRelation = "";
                string PatContactsAddress = "";
                string ContactProvinceId = "";
                string ContactCityId = "";
                string ContactTownId = "";
                string PatContactsTelPhone = "";

                // A missing inpatient record fails the call before any field is read.
                if (inPatInfo == null)
                {
                    throw new Exception("无此患者：请确认患者ID");
                }

                // All nodes from here on are optional: for an absent node GetXmlNode returns null
                // and the value stays empty, and an empty value means no change.
                if ((GetXmlNode(xd, "root", "BirthDate")) != null)
                {
                    BirthDate = GetXmlNodeValue(xd, "root", "BirthDate");
                }

                if ((GetXmlNode(xd, "root", "Age")) != null)
                {
                    PatAge = GetXmlNodeValue(xd, "root", "Age");
                }

                if ((GetXmlNode(xd, "root", "Country")) != null)
                {
                    CountryId = GetXmlNodeValue(xd, "root", "Country");
                }

                if ((GetXmlNode(xd, "root", "ProvinceId")) != null)
                {
                    ProvinceId = GetXmlNodeValue(xd, "root", "ProvinceId");
                }

                if ((GetXmlNode(xd, "root", "CityId")) != null)
                {
                    CityId = GetXmlNodeValue(xd, "root", "CityId");
                }

                if ((GetXmlNode(xd, "root", "TownId")) != null)
                {
                    TownId = GetXmlNodeValue(xd, "root", "TownId");
                }

                if ((GetXmlNode(xd, "root", "NativePlaceName")) != null)
                {
                    NativePlaceName = GetXmlNodeValue(xd, "root", "NativePlaceName");
                }

                if ((GetXmlNode(xd, "root", "NativeTownId")) != null)
                {
                    NativeTownId = GetXmlNodeValue(xd, "root", "NativeTownId");
                }

                if ((GetXmlNode(xd, "root", "NationName")) != null)
                {
                    NationName = GetXmlNodeValue(xd, "root", "NationName");
                }

                if ((GetXmlNode(xd, "root", "CertId")) != null)
                {
                    CertId = GetXmlNodeValue(xd, "root", "CertId");
                }

                if ((GetXmlNode(xd, "root", "PatIdcard")) != null)
                {
                    PatIdcard = GetXmlNodeValue(xd, "root", "PatIdcard");
                }

                if ((GetXmlNode(xd, "root", "ProfessionName")) != null)
                {
                    ProfessionName = GetXmlNodeValue(xd, "root", "ProfessionName");
                }

                if ((GetXmlNode(xd, "root", "Marry")) != null)
                {
                    Marry = GetXmlNodeValue(xd, "root", "Marry");
                }

                if ((GetXmlNode(xd, "root", "LiveAddress")) != null)
                {
                    LiveAddress = GetXmlNodeValue(xd, "root", "LiveAddress");
                }

                if ((GetXmlNode(xd, "root", "Telphone")) != null)
                {
                    Telphone = GetXmlNodeValue(xd, "root", "Telphone");
                }

                if ((GetXmlNode(xd, "root", "Postcode")) != null)
                {
                    Postcode = GetXmlNodeValue(xd, "root", "Postcode");
                }

                if ((GetXmlNode(xd, "root", "ResidenceAddress")) != null)
                {
                    ResidenceAddress = GetXmlNodeValue(xd, "root", "ResidenceAddress");
                }

                if ((GetXmlNode(xd, "root", "Company")) != null)
                {
                    Company = GetXmlNodeValue(xd, "root", "Company");
                }
                
                if ((GetXmlNode(xd, "root", "CompanyProvinceId")) != null)
                {
                    CompanyProvinceId = GetXmlNodeValue(xd, "root", "CompanyProvinceId");
                }

                if ((GetXmlNode(xd, "root", "CompanyCityId")) != null)
                {
                    CompanyCityId = GetXmlNodeValue(xd, "root", "CompanyCityId");
                }

                if ((GetXmlNode(xd, "root", "CompanyTownId")) != null)
                {
                    CompanyTownId = GetXmlNodeValue(xd, "root", "CompanyTownId");
                }

                if ((GetXmlNode(xd, "root", "CompanyPhone")) != null)
                {
                    CompanyPhone = GetXmlNodeValue(xd, "root", "CompanyPhone");
                }

                if ((GetXmlNode(xd, "root", "PatContacts")) != null)
                {
                    PatContacts = GetXmlNodeValue(xd, "root", "PatContacts");
                }

                if ((GetXmlNode(xd, "root", "PatContactsRelation")) != null)
                {
                    PatContactsRelation = GetXmlNodeValue(xd, "root", "PatContactsRelation");
                }

                if ((GetXmlNode(xd, "root", "PatContactsAddress")) != null)
                {
                    PatContactsAddress = GetXmlNodeValue(xd, "root", "PatContactsAddress");
                }

                if ((GetXmlNode(xd, "root", "ContactProvinceId")) != null)
                {
                    ContactProvinceId = GetXmlNodeValue(xd, "root", "ContactProvinceId");
                }

                if ((GetXmlNode(xd, "root", "ContactCityId")) != null)
                {
                    ContactCityId = GetXmlNodeValue(xd, "root", "ContactCityId");
                }

                if ((GetXmlNode(xd, "root", "ContactTownId")) != null)
                {
                    ContactTownId = GetXmlNodeValue(xd, "root", "ContactTownId");
                }

                if ((GetXmlNode(xd, "root", "PatContactsTelPhone")) != null)
                {
                    PatContactsTelPhone = GetXmlNodeValue(xd, "root", "PatContactsTelPhone");
                }
                #region 有参数无需修改
                // A request in which every optional field is empty is rejected.
                if (BirthDate == "" && PatAge == "" && CountryId == "" && ProvinceId == "" &&
                    CityId == "" && TownId == "" && NativePlaceName == "" && NativeTownId == "" &&
                    NationName == "" && CertId == "" && PatIdcard == "" && ProfessionName == "" &&
                    Marry == "" && LiveAddress == "" && Telphone == "" && Postcode == "" && ResidenceAddress == "" &&
                    Company == "" && CompanyProvinceId == "" && CompanyCityId == "" && CompanyTownId == "" &&
                    CompanyPhone == "" && PatContacts == "" && PatContactsRelation == "" &&
                    PatContactsAddress == "" && ContactProvinceId == "" && ContactCityId == "" && ContactTownId == "" &&
                    PatContactsTelPhone == "")
                {
                    throw new Exception("须至少修改一项患者信息");
                }

                // Precedence for birth date and age: an ID card number wins, then BirthDate, then
                // Age alone. An 18-character ID number gives the birth date from its characters 7
                // to 14. A number of any other length gives no date, the parse fails and the
                // update rolls back.
                if (PatIdcard != "")
                {
                    inPatInfo.PatIdcard = PatIdcard;
                    inPatInfo.Birthdate = DateTime.Parse(PatIdcardToBirthDate(PatIdcard));//比较严谨的前处理
                    // Age here is whole years as text, counted against the server clock rather
                    // than hisDataObj.DateTimeNow.
                    inPatInfo.Age = Convert.ToString(AgeToBirthDate(inPatInfo.Birthdate));//比较严谨的前处理 字符串类型
                    //血透系统 出院病案用到
                    if (isInHospital == "1")
                    {
                        // The record's age is recomputed from the new birth date at its admit
                        // time, not at the current time.
                        Hosinfo.PatAge = AgeHelper.GetAge("", inPatInfo.Birthdate, Hosinfo.PatInTime);
                    }
                    else if (isInHospital == "2")
                    {
                        HosOutinfo.PatAge = AgeHelper.GetAge("", inPatInfo.Birthdate, HosOutinfo.PatInTime);
                    }
                }
                else if (BirthDate != "")
                {
                    // PatAgeDays starts at 999 so that the BirthDate branch below is taken when no
                    // Age was sent or the date could not be parsed.
                    double PatAgeDays = 999;
                    if (PatAge != "")
                    {
                        try
                        {
                            // Gives the absolute number of days between the birth date and now, so
                            // a future date counts the same way as a past one.
                            TimeSpan tiBirthDate = new TimeSpan(DateTime.Parse(BirthDate).Ticks);
                            TimeSpan tiNow = new TimeSpan(hisDataObj.DateTimeNow.Ticks);
                            TimeSpan tiCha = tiBirthDate.Subtract(tiNow).Duration();
                            PatAgeDays = tiCha.TotalDays;
                            
                        }
                        catch
                        { }
                    }
                    // For a patient under 31 days old, the caller's age text is kept as given, and
                    // the birth date is derived back from the admit time through GetBirthByAge.
                    // Example: Age "10天" with admit time T gives birth date T minus 10 days. Older
                    // patients keep the sent BirthDate instead and get their age recomputed by
                    // AgeHelper.
                    if (PatAgeDays < 31)
                    {
                        inPatInfo.Age = PatAge;
                        if (isInHospital == "1")
                        {
                            Hosinfo.PatAge = inPatInfo.Age;
                            inPatInfo.Birthdate = GetBirthByAge(Hosinfo.PatInTime, PatAge);
                        }
                        else if (isInHospital == "2")
                        {
                            HosOutinfo.PatAge = inPatInfo.Age;
                            inPatInfo.Birthdate = GetBirthByAge(HosOutinfo.PatInTime, PatAge);
                        }

                    }
                    else
                    {
                        inPatInfo.Birthdate = DateTime.Parse(BirthDate);
                        inPatInfo.Age = AgeHelper.GetAge("-1", inPatInfo.Birthdate, hisDataObj.DateTimeNow);
                        if (isInHospital == "1")
                        {
                            Hosinfo.PatAge = AgeHelper.GetAge("", inPatInfo.Birthdate, Hosinfo.PatInTime);
                        }
                        else if (isInHospital == "2")
                        {
                            HosOutinfo.PatAge = AgeHelper.GetAge("", inPatInfo.Birthdate, HosOutinfo.PatInTime);
                        }

                    }
                }
                else if (PatAge != "")//入院登记也有这个操作
                {
                    // Age alone: the text is kept and the birth date is derived from the admit
                    // time. When isInHospital is neither "1" nor "2", only the age changes.
                    inPatInfo.Age = PatAge;
                    if (isInHospital == "1")
                    {
                        Hosinfo.PatAge = inPatInfo.Age;
                        inPatInfo.Birthdate = GetBirthByAge(Hosinfo.PatInTime, PatAge);
                    }
                    else if (isInHospital == "2")
                    {
                        HosOutinfo.PatAge = inPatInfo.Age;
                        inPatInfo.Birthdate = GetBirthByAge(HosOutinfo.PatInTime, PatAge);
                    }
                }

                //国家、省市地区
                if (CountryId != "")
                {
                    // Country and region values here are ids sent directly, whereas the create
                    // methods match names against dictionaries.
                    inPatInfo.CountryId = CountryId;
                }
                if (ProvinceId != "")
                {
                    inPatInfo.ProvinceId = ProvinceId;
                }
                if (CityId != "")
                {
                    inPatInfo.CityId = CityId;
                }
                if (TownId != "")
                {
                    inPatInfo.TownId = TownId;
                }
                //籍贯
                if (NativePlaceName != "")
                {
                    // Native place, nation and company arrive as names, and DictBL turns each into
                    // its id.
                    inPatInfo.NativePlaceId = dictBll.AddNativePlace(NativePlaceName);
                }
                if (NativeTownId != "")
                {
                    inPatInfo.NativeTownId = NativeTownId;
                }
                //民族
                if (NationName != "")
                {
                    inPatInfo.NationId = dictBll.GetNationIdByName(NationName);
                }
                //证件类型
                if (CertId != "")
                {
                    // CertId must be integer text, otherwise the call fails.
                    inPatInfo.CertId = Convert.ToInt32(CertId);
                }

                //职业
                if (ProfessionName.Replace(" ", "") != "")
                {
                    // Profession is matched by name with spaces removed on both sides. The loop
                    // does not stop, so the last match wins, and a name with no match leaves
                    // ProfessionId unchanged.
                    DataSet dProfession = DictCache.GetDictCache(HisDictType.Profession).DataSet.Copy();
                    if (dProfession != null && dProfession.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow drProfession in dProfession.Tables[0].Rows)
                        {
                            if (drProfession["PROFESSION_NAME"].ToString().Replace(" ", "") == GetXmlNodeValue(xd, "root", "ProfessionName").Replace(" ", ""))
                            {
                                inPatInfo.ProfessionId = Convert.ToInt32(drProfession["PROFESSION_ID"].ToString());
                            }
                        }
                    }
                }
                //婚姻
                if (Marry != "")
                {
                    inPatInfo.Marriage = Marry;
                }
                //现住址
                if (LiveAddress != "")
                {
                    // LiveAddress and ResidenceAddress both go through AddAddress but set
                    // different ids: AddressId and ResidenceAddressId.
                    inPatInfo.AddressId = dictBll.AddAddress(LiveAddress);
                }
                //电话
                if (Telphone != "")
                {
                    inPatInfo.Telphone = Telphone;
                }
                //邮编
                if (Postcode != "")
                {
                    inPatInfo.Postcode = Postcode;
                }
                //户籍地址
                if (ResidenceAddress != "")
                {
                    inPatInfo.ResidenceAddressId = dictBll.AddAddress(ResidenceAddress);
                }
                //工作单位
                if (Company != "")
                {
                    inPatInfo.CompanyId = dictBll.AddCompany(Company, 0);
                }
                //工作省市地区
                if (CompanyProvinceId != "")
                {
                    inPatInfo.CompanyProvinceId = CompanyProvinceId;
                }
                if (CompanyCityId != "")
                {
                    inPatInfo.CompanyCityId = CompanyCityId;
                }
                if (CompanyTownId != "")
                {
                    inPatInfo.CompanyTownId = CompanyTownId;
                }
                //工作单位联系电话
                if (CompanyPhone != "")
                {
                    inPatInfo.CompanyPhone = CompanyPhone;
                }
             
                

                // Contact-person fields belong to the admission or discharge record, not to the
                // inpatient record. They are written only to the record that isInHospital selects.
                if (isInHospital == "1")
                {
                    //联系人姓名
                if (PatContacts != "")
                {
                    Hosinfo.Linkman = PatContacts;
                }
                //联系人 与病人关系
                if (PatContactsRelation != "")
                {
                    Hosinfo.RelationshipName = PatContactsRelation;
                }
                //联系人地址
                if (PatContactsAddress != "")
                {
                    Hosinfo.LinkmanAddress = PatContactsAddress;
                }
                //联系人 省市地区
                if (ContactProvinceId != "")
                {
                    Hosinfo.ContactProvinceId = ContactProvinceId;
                }
                if (ContactCityId != "")
                {
                    Hosinfo.ContactCityId = ContactCityId;
                }
                if (ContactTownId != "")
                {
                    Hosinfo.ContactTownId = ContactTownId;
                }
                //联系人 联系电话
                if (PatContactsTelPhone != "")
                {
                    Hosinfo.LinkmanPhone = PatContactsTelPhone;
                }
            }
                else if (isInHospital == "2")
                {
                    //联系人姓名
                    if (PatContacts != "")
                    {
                        HosOutinfo.Linkman = PatContacts;
                    }
                    //联系人 与病人关系
                    if (PatContactsRelation != "")
                    {
                        HosOutinfo.RelationshipName = PatContactsRelation;
                    }
                    //联系人地址
                    if (PatContactsAddress != "")
                    {
                        HosOutinfo.LinkmanAddress = PatContactsAddress;
                    }
                    //联系人 省市地区
                    if (ContactProvinceId != "")
                    {
                        HosOutinfo.ContactProvinceId = ContactProvinceId;
                    }
                    if (ContactCityId != "")
                    {
                        HosOutinfo.ContactCityId = ContactCityId;
                    }
                    if (ContactTownId != "")
                    {
                        HosOutinfo.ContactTownId = ContactTownId;
                    }
                    //联系人 联系电话
                    if (PatContactsTelPhone != "")
                    {
                        HosOutinfo.LinkmanPhone = PatContactsTelPhone;
                    }
                }

            #endregion
            
                //修改入院病案数据
                inPatInfo.Sex = -1;
                // Sex is not taken from the input; it is set to -1 on every call just before this
                // save.
                ParamInPats.InPatsModel = inPatInfo;
                bool IsSuc = bll.ModiInPats(ParamInPats);
                // IsSuc2 stays false when isInHospital is neither "1" nor "2", so such calls
                // always end in the failure reply and a rollback.
                bool IsSuc2 = false;
                if (isInHospital == "1")
                {
                    IsSuc2 = idal.UpdatePatInHospital(Hosinfo);//更新入院病案首页数据
                }
                else if (isInHospital == "2")
                {
                    IsSuc2 = idal.UpdatePatOutHospital(HosOutinfo);//出院病案数据
                }

                if (IsSuc && IsSuc2)
                {
                    tffer.ExecuteAll();
                    sb.Append("<IsSuccess>1</IsSuccess>");
                    sb.Append("<ErrMsg></ErrMsg>");
                    sb.Append("</root>");
                }
                else
                {
                    throw new Exception("修改失败！");
                }
            }
            catch (Exception ex)
            {
                tffer.RollbackTran();
                // The exception goes to the error log as well as into the reply.
                ZYHISDAL.ErrorLog.AddErrorLog("", ex, "MedicalRecordOutPatInfo");
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            finally
            {
                // Logging sits in finally, so the request is recorded with both success and
                // failure replies. Any logging exception is swallowed, including one caused by a
                // context that was never set up, so logging cannot change the reply.
                try
                {
                    //接口记录日志
                    IBankServiceLogDAL idal = base.GetDALInstance<IBankServiceLogDAL>();
                    idal.InsertBankServiceLog(inValue, sb.ToString(), hisDataObj.UserSysId, "MedicalRecordOutPatInfo", "病案首页信息同步到his");
                }
                catch
                {
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取患者信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetOutPatInfo(string inValue)
        {
            // Searches outpatients by code, name, phone, charge class, ID card and hospital, and
            // returns every matching row as an OutPatInfo element. The XML is parsed outside any
            // try. Malformed input, or a missing outPatCode, outPatName, chargeClassId,
            // personCard, tel or hospitalId node, therefore throws to the caller instead of
            // returning an error reply.
            XmlDocument xd = new XmlDocument();
            xd.XmlResolver = null;
            xd.LoadXml(inValue);
            string outPatCode = GetXmlNodeValue(xd, "root", "outPatCode");
            string outPatName = GetXmlNodeValue(xd, "root", "outPatName");
            int chargeClassId = Convert.ToInt32(GetXmlNodeValue(xd, "root", "chargeClassId"));
            string personCard = GetXmlNodeValue(xd, "root", "personCard");
            string tel = GetXmlNodeValue(xd, "root", "tel");
            string hospitalId = GetXmlNodeValue(xd, "root", "hospitalId");
            int cardType = 1;
            // cardType, SexId, Address and BirthDate are optional. A missing node or a bad number
            // falls back to 1, "-1", "" and "" respectively.
            try
            {
                cardType = Convert.ToInt32(GetXmlNodeValue(xd, "root", "cardType"));
            }
            catch (Exception)
            {
                cardType = 1;

            }
            string sexId = "-1";
            string address = "";
            string birthdate = "";
            try
            {
                sexId = GetXmlNodeValue(xd, "root", "SexId");
            }
            catch (Exception)
            {
                sexId = "-1";
            }
            try
            {
                address = GetXmlNodeValue(xd, "root", "Address");
            }
            catch (Exception)
            {
                address = "";
            }
            try
            {
                birthdate = GetXmlNodeValue(xd, "root", "BirthDate");
            }
            catch (Exception)
            {
                birthdate = "";
            }
            decimal docRegisterId = decimal.MinusOne;
            try
            {

                // DocRegisterId is optional. When it is positive, the first past diagnosis for
                // that registration is loaded and later written into the matching patient row.
                if (GetXmlNode(xd, "root", "DocRegisterId") != null)
                {
                    docRegisterId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "DocRegisterId"));
                }
            }
            catch (Exception)
            {
                docRegisterId = decimal.MinusOne;
            }

            OutPatDiagnose diagnoseModel = null;
            if (docRegisterId > 0)
            {
                FaceDiagnose fd = new FaceDiagnose(hisDataObj);
                IList<OutPatDiagnose> models = fd.GetOutPatDiagnoseByRegisterIdPast(docRegisterId);
                if (models != null && models.Count > 0)
                {
                    diagnoseModel = models[0];
                }
            }
            OutPAT pat = null;
            StringBuilder sb = new StringBuilder();
            //判断是否无卡注册
            HISDataObj tempHis = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            // tempHis carries only the sent hospital id. It serves the create-on-demand call and
            // the virtual balance lookup.
            tempHis.HospitalId = hospitalId;
            // Card type 1001: CheckPatInfoAndCreatePat runs with the input fields before the
            // search. If it throws, a failure reply with its message is returned at once and no
            // search runs.
            if (cardType == 1001)
            {
                OutPatBL tempBll = new OutPatBL(tempHis);
                pat = new OutPAT();
                try
                {
                    pat = tempBll.CheckPatInfoAndCreatePat(outPatCode, personCard, cardType.ToString(), outPatName, tel, birthdate, sexId, "1", address, "", "-1", true, chargeClassId, true, true, "",  "", -1, false, "","", "", "", "");
                }
                catch (Exception exa)
                {
                    sb.Append("<IsSuccess>0</IsSuccess>");
                    sb.Append("<ErrMsg>" + exa.Message + "</ErrMsg>");
                    sb.Append("</root>");
                    return sb.ToString();
                }
            }

            IOutPatDAL dal = base.GetDALInstance<IOutPatDAL>();
            ZYHISBLLComm.CardPayment.PatAccountBL needbailbll = new PatAccountBL(tempHis);
            // A failure is reported only for a null DataSet or for zero rows; otherwise every
            // returned row is written.
            DataSet ds = dal.SelectOutPatDs(outPatCode, outPatName, tel, chargeClassId, personCard, "1", "1", hospitalId, cardType, "", 1, 50, true);


            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");

            if (ds == null)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>数据异常</ErrMsg>");
                sb.Append("</root>");
            }
            else if (ds.Tables[0].Rows.Count == 0)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>无患者信息</ErrMsg>");
                sb.Append("</root>");
            }
            else
            {
                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("<OutPat>");
                // Each Append closes the previous element and opens the next one. The order of
                // these lines is therefore the element order in the reply, and each line depends
                // on the one before it for well-formed tags.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    sb.Append("<OutPatInfo>");
                    sb.Append("<OutPatId>" + dr["OUT_PAT_ID"].ToString());
                    sb.Append("</OutPatId><OutCardId>" + dr["OUT_CARD_ID"].ToString());
                    sb.Append("</OutCardId><OutCardNo>" + dr["OUT_CARD_NO"].ToString());
                    sb.Append("</OutCardNo><CardType>" + dr["CARD_TYPE"].ToString());
                    sb.Append("</CardType><OutPatName>" + dr["OUT_PAT_NAME"].ToString());
                    sb.Append("</OutPatName><SexId>" + dr["SEX"].ToString());
                    sb.Append("</SexId><SexName>" + dr["SEX_NAME"].ToString());
                    // Birthdate is always written in yyyy-MM-dd HH:mm:ss form, independent of the
                    // server's date format.
                    sb.Append("</SexName><Birthdate>" + Convert.ToDateTime(dr["BIRTHDATE"]).ToString("yyyy-MM-dd HH:mm:ss"));
                    sb.Append("</Birthdate><ChargeClassId>" + dr["CHARGE_CLASS_ID"].ToString());
                    sb.Append("</ChargeClassId><ChargeClassName>" + dr["CHARGE_CLASS_NAME"].ToString());
                    sb.Append("</ChargeClassName><ProfessionId>" + dr["PROFESSION_ID"].ToString());
                    sb.Append("</ProfessionId><ProfessionName>" + dr["PROFESSION_NAME"].ToString());
                    sb.Append("</ProfessionName><AddressId>" + dr["ADDRESS_ID"].ToString());
                    sb.Append("</AddressId><AddressName>" + dr["ADDRESS_NAME"].ToString());
                    sb.Append("</AddressName><CompanyId>" + dr["COMPANY_ID"].ToString());
                    sb.Append("</CompanyId><CompanyName>" + dr["COMPANY_NAME"].ToString());
                    sb.Append("</CompanyName><Postcode>" + dr["POSTCODE"].ToString());
                    sb.Append("</Postcode><Telphone>" + dr["TELPHONE"].ToString());
                    sb.Append("</Telphone><HomeTel>" + dr["HOME_TEL"].ToString());
                    sb.Append("</HomeTel><PatIdcard>" + dr["PAT_IDCARD"].ToString());
                    sb.Append("</PatIdcard><CountryId>" + dr["COUNTRY_ID"].ToString());
                    sb.Append("</CountryId><CountryName>" + dr["COUNTRY_NAME"].ToString());
                    sb.Append("</CountryName><ProvinceId>" + dr["PROVINCE_ID"].ToString());
                    sb.Append("</ProvinceId><ProvinceName>" + dr["PROVINCE_NAME"].ToString());
                    sb.Append("</ProvinceName><CityId>" + dr["CITY_ID"].ToString());
                    sb.Append("</CityId><CityName>" + dr["CITY_NAME"].ToString());
                    sb.Append("</CityName><TownId>" + dr["TOWN_ID"].ToString());
                    sb.Append("</TownId><TownName>" + dr["TOWN_NAME"].ToString());
                    sb.Append("</TownName><NativePlaceId>" + dr["NATIVE_PLACE_ID"].ToString());
                    sb.Append("</NativePlaceId><NativePlaceName>" + dr["NATIVE_PLACE_NAME"].ToString());
                    sb.Append("</NativePlaceName><NationId>" + dr["NATION_ID"].ToString());
                    sb.Append("</NationId><NationName>" + dr["NATION_NAME"].ToString());
                    sb.Append("</NationName><PatAccountId>" + dr["PAT_ACCOUNT_ID"].ToString());
                    sb.Append("</PatAccountId><Balance>" + dr["BALANCE"].ToString());
                    sb.Append("</Balance><BalanceBack>" + dr["BALANCE_BACK"].ToString());
                    sb.Append("</BalanceBack><CardStatus>" + dr["CARD_STATUS"].ToString());
                    sb.Append("</CardStatus><FlagInValid>" + dr["FLAG_INVALID"].ToString());
                    sb.Append("</FlagInValid><SignBankCardCode>" + dr["SIGN_BANK_CARD_CODE"].ToString());
                    sb.Append("</SignBankCardCode><PatTypeId>" + dr["PAT_TYPE_ID"].ToString());
                    sb.Append("</PatTypeId><CreditBlance>" + dr["CREDIT_LINE_REAL"].ToString());//血透需求
                    sb.Append("</CreditBlance><Marry>" + dr["MARRY"].ToString() + "</Marry>");//血透需求
                    // VirtualBalance is added only when a hospital id was sent, with one balance
                    // lookup per row.
                    if (hospitalId != "")
                    {
                        decimal virtualBalance = needbailbll.GetVirtualPatBalanceAccountById(Convert.ToDecimal(dr["OUT_PAT_ID"]));
                        sb.Append("<VirtualBalance>" + virtualBalance.ToString() + "</VirtualBalance>");
                    }
                    sb.Append("<DiscountTime>" + dr["DISCOUNT_TIME"].ToString() + "</DiscountTime>");
                    // Diagnosis elements are filled only for the row whose OUT_PAT_ID equals the
                    // diagnosis's patient. Every other row gets the same six elements empty, so
                    // all OutPatInfo elements have the same shape.
                    if (diagnoseModel != null && diagnoseModel.OutPatId == dr["OUT_PAT_ID"].ToString())
                    {
                        sb.Append("<DiagnoseIdChinMed>" + diagnoseModel.DiagnoseIdChinMed.ToString() + "</DiagnoseIdChinMed>");
                        sb.Append("<DiagnoseNameChinMed>" + diagnoseModel.DiagnoseNameChinMed.ToString() + "</DiagnoseNameChinMed>");
                        sb.Append("<DiagnoseIdWestMed>" + diagnoseModel.DiagnoseIdWestMed.ToString() + "</DiagnoseIdWestMed>");
                        sb.Append("<DiagnoseNameWestMed>" + diagnoseModel.DiagnoseNameWestMed.ToString() + "</DiagnoseNameWestMed>");
                        sb.Append("<DiagnoseIdSymptom>" + diagnoseModel.DiagnoseIdSymptom.ToString() + "</DiagnoseIdSymptom>");
                        sb.Append("<DiagnoseNameSymptom>" + diagnoseModel.DiagnoseNameSymptom.ToString() + "</DiagnoseNameSymptom>");
                    }
                    else
                    {
                        sb.Append("<DiagnoseIdChinMed></DiagnoseIdChinMed>");
                        sb.Append("<DiagnoseNameChinMed></DiagnoseNameChinMed>");
                        sb.Append("<DiagnoseIdWestMed></DiagnoseIdWestMed>");
                        sb.Append("<DiagnoseNameWestMed></DiagnoseNameWestMed>");
                        sb.Append("<DiagnoseIdSymptom></DiagnoseIdSymptom>");
                        sb.Append("<DiagnoseNameSymptom></DiagnoseNameSymptom>");
                    }
                    sb.Append("</OutPatInfo>");
                }
                sb.Append("</OutPat></root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 获取住院患者信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetInPatInfo(string inValue)
        {
            // Finds one inpatient, either by hospital number or by outpatient code through that
            // patient's hospital number, and returns every column of the first row as an element.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(inValue);
                DataSet ds = null;
                //住院号
                string patInHosCode = GetXmlNodeValue(xd, "root", "PatInHosCode");
                //门诊号
                string outPatCode = GetXmlNodeValue(xd, "root", "OutPatCode");
                //就诊卡类别
                int cardType = 1;
                // TryParse sets cardType to 0 on failure, and any value below 1 is raised to 1.
                // Example: "abc" and "0" both become 1, while "3" stays 3.
                int.TryParse(GetXmlNodeValue(xd, "root", "CardType"), out cardType);
                if (cardType < 1)
                {
                    cardType = 1;
                }
                string hospitalId = GetXmlNodeValue(xd, "root", "HospitalId");
                IInPatsDAL dal = ClassBuilder.GetInstance().GetClass<ZYHISDAL.In.IInPatsDAL>();
                IOutPatDAL dalOut = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IOutPatDAL>();
                //住院号查询
                if (patInHosCode != "")
                {
                    // An empty IsShowSingleDisease config becomes "0". IsPatTypeIdFromOutPats is
                    // "1" only when it is configured exactly as "1".
                    string isShowSingleDisease = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease") == "" ? "0" : ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                    string isPatTypeIdFromOutPats = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsPatTypeIdFromOutPats") == "1" ? "1" : "0";
                    ds = dal.SelectPatInfo(patInHosCode, hospitalId, isShowSingleDisease, isPatTypeIdFromOutPats, (decimal)(-1));
                }
                else
                {
                    //门诊号查询
                    OutPAT outPatInfo = new OutPAT();
                    // Outpatient route: the code leads to the patient through
                    // SelectOutPatByOPCode, then the patient id leads to the hospital number. A
                    // null patient leaves the number empty, so ds stays null.
                    if (outPatCode != "")
                    {
                        outPatInfo = dalOut.SelectOutPatByOPCode(outPatCode, cardType);
                    }
                    if (outPatInfo != null)
                    {
                        patInHosCode = dal.SelectInPatHospitalCodeByOutPatId(outPatInfo.OutPatId, hospitalId);
                    }
                    if (patInHosCode != "")
                    {
                        string isShowSingleDisease = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease") == "" ? "0" : ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                        string isPatTypeIdFromOutPats = ConfigIn.GetConfigValueForValue("InHospitalConfig", "IsPatTypeIdFromOutPats") == "1" ? "1" : "0";
                        ds = dal.SelectPatInfo(patInHosCode, hospitalId, isShowSingleDisease, isPatTypeIdFromOutPats, (decimal)(-1));
                    }
                }

                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append("<IsSuccess>1</IsSuccess>");
                    sb.Append("<ErrMsg></ErrMsg>");
                    sb.Append("<InPat>");
                    //InPatId	int	患者系统Id	R
                    //InHosCode	varchar 	住院号	R
                    //InPatName	varchar 	姓名	R
                    //BedNo	varchar 	床号	R
                    //SexId	int 	性别ID编码,RQ
                    //DiagnoseName	varchar 	诊断	R
                    //AttendingDoctorName	varchar 	主治医生	R
                    //BalanceEnough	bool 	余额是否足够	R
                    //ChargeClassId	int 	费用类型ID	R
                    //ChargeClassName	varchar 	费用类型名称	R
                    //OutPatId	int 	门诊患者ID	R
                    //OutCardId	int 	就诊卡Id	R
                    //OutCardNo	varchar 	卡号	R
                    //PatAccountId	int 	账户Id	R
                    //Balance	decimal 	账户余额	R
                    //InHosId	int 	入院登记ID	R
                    //PatInId	int 	登记记录Id	R
                    //LackOfBalance	decimal 	欠费	R
                    //PaySufficiency	decimal 	充足经费	R
                    //InDeptId	int 	科室Id	R
                    //InDeptName	varchar 	科室名称	R
                    //HospitalId	int 	院区ID	R
                    //HospitalName	varchar 	院区名称	R
                    //ProfessionId	int 	职业id	R
                    //ProfessionName	varchar 	职业名称	R
                    //AttendingDoctorId	int 	主治医生Id	R
                    //DiagnoseId	int 	诊断ID	R
                    //PatInTime	date 	入院时间	R
                    foreach (DataColumn DataCol in ds.Tables[0].Columns)
                    {
                        // Element names come from StringHelper.ExchangeColNameToStr applied to
                        // each column name. Only the first row is written, even when more rows
                        // match.
                        string strColName = StringHelper.ExchangeColNameToStr(DataCol.ColumnName);
                        sb.Append("<" + strColName + ">");
                        //bool 特殊处理
                        if (DataCol.DataType == typeof(System.Boolean))
                        {
                            // Boolean columns are written as 1 or 0 instead of True or False.
                            sb.Append(Convert.ToBoolean(ds.Tables[0].Rows[0][DataCol.ColumnName]) ? "1" : "0");
                        }
                        else
                        {
                            sb.Append(ds.Tables[0].Rows[0][DataCol.ColumnName].ToString());
                        }
                        sb.Append("</" + strColName + ">");
                    }
                    sb.Append("</InPat>");
                    sb.Append("</root>");
                }
                else
                {
                    // A null DataSet, meaning no search ran or nothing was found, reports no
                    // patient. A DataSet that exists but has no rows reports a service error.
                    if (ds == null)
                    {
                        throw new Exception("无患者信息！");
                    }
                    else
                    {
                        throw new Exception("服务异常");
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取xml文件节点的值
        /// </summary>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            // Reads the text of /root/nodeName. For a missing node SelectSingleNode returns null
            // and the InnerText access throws NullReferenceException, so every node read through
            // here is required. Callers check optional nodes with GetXmlNode first.
            string retNodeValue = "";
            retNodeValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return retNodeValue;
        }
        /// <summary>
        /// 获取xml文件节点
        /// </summary>
        /// <returns></returns>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            // Returns the node, or null when it is absent. An XPath exception caused by an unusual
            // node name is also caught and reported as null.
            XmlNode retNode = null;
            try
            {
                retNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                retNode = null;
            }
            return retNode;
        }

        /// <summary>
        /// 通过身份证获取生日(yyyy-MM-dd)
        /// </summary>
        public string PatIdcardToBirthDate(string PatIdcard)
        {
            // Only 18-character numbers are handled: index 6-9 is the year, 10-11 the month and
            // 12-13 the day. Example: "AAAAAA19900307BBBB" gives "1990-03-07". Any other length
            // returns an empty string. The characters are not validated.
            string BirthDate = "";
            if (PatIdcard.Length == 18)
            {
                BirthDate = PatIdcard.Substring(6, 4) + "-" + PatIdcard.Substring(10, 2) + "-" + PatIdcard.Substring(12, 2);
            }
            return BirthDate;
        }
        /// <summary>
        /// 根据传入的生日求出年龄
        /// </summary>
        public int AgeToBirthDate(DateTime BirthDate)
        {
            // Counts whole years between the birth date and the server clock, minus one when this
            // year's birthday has not yet come. Example: born on 20 May of year Y and checked on
            // 19 May of Y+24 gives 23. A future birth date gives 0.
            DateTime now = DateTime.Now;
            int age = now.Year - BirthDate.Year;
            if (now.Month < BirthDate.Month || (now.Month == BirthDate.Month && now.Day < BirthDate.Day)) age--;
            return age < 0 ? 0 : age;
        }

        /// <summary>
        /// 根据性别名称获取该对应的编码
        /// </summary>
        /// <param name="sexName">性别名称</param>
        /// <returns>没有找到、未知性别等情况返回默认-1</returns>
        public int ExchangeSex(string sexName)
        {
            // Loads the whole sex table on every call and returns the SEX_ID of the first row
            // whose SEX_NAME contains sexName. The match is by substring, so a longer stored name
            // also matches. Returns -1 when no row contains the name.
            int result = -1;

            ZYHISDAL.DICT.IDictListDAL dictListDal = ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IDictListDAL>();
            DataSet dsSex = dictListDal.SelectAllSex();

            foreach (DataRow curRow in dsSex.Tables[0].Rows)
            {
                if (curRow["SEX_NAME"].ToString().IndexOf(sexName) >= 0)
                {
                    result = Convert.ToInt32(curRow["SEX_ID"]);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 住院病案首页查询 CA接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetInPatInfoQuery(string BusiCode, string inValue)
        {
            // BusiCode "1" queries by admission id and "2" by hospital number, and inValue is
            // passed to PatSettingBLL unchanged. Any other code returns an empty string with no
            // XML at all.
            PatSettingBLL appClasss = new PatSettingBLL();
            StringBuilder sb = new StringBuilder();
            switch (BusiCode)
            {
                case "1"://入院病案首页查询
                    sb.Append(appClasss.InPatInfoQueryByPatInHosId(inValue));
                    break;
                case "2"://出院病案首页查询
                    sb.Append(appClasss.InPatInfoQueryByPatInHosCode(inValue));
                    break;

            }
            return sb.ToString();
        }

        /// <summary>
        /// 住院预约登记 医保接口需求
        /// </summary>
        /// <returns></returns>
        public string ApplicationhospitalizedAdd(string inValue)
        {
            // Records an admission request from XML. All parsing and conversion sit in one try
            // that adds the parameter-error prefix to failures. The insert then runs on tffer and
            // is committed after the reply elements are appended.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            Transfer tffer = new Transfer();
            ApplicationAdmissionCardModel ApplicationAdmissionCardInfo = new ApplicationAdmissionCardModel();

            try
            {
                // Unlike the patient methods, no user lookup happens here, and a new context gets
                // only the database info.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                }
                #region 参数解析 及类型转换
                try
                {
                    DictBL dictBll = new DictBL(tffer, hisDataObj);
                    XmlDocument xd = new XmlDocument();

                    xd.XmlResolver = null;
                    xd.LoadXml(inValue);

                    // These nodes are required and read directly: OutPatId and Prepay_Amount as
                    // decimals, plus PatientName, Sex, AGE, MZ_DEPT_ID, IC_CARD_NO, OUT_PHONE_NO,
                    // Address, OthersContacts, Condition, Zy_Dept_Id, Apply_Doc_Id, AgeUnit,
                    // Profession, Station, CashType and Memo. Any missing one fails the call.
                    ApplicationAdmissionCardInfo.OutPatId = decimal.Parse(xd.SelectSingleNode("/root/OutPatId").InnerText);
                    ApplicationAdmissionCardInfo.PatientName = xd.SelectSingleNode("/root/PatientName").InnerText;
                    ApplicationAdmissionCardInfo.Sex = xd.SelectSingleNode("/root/Sex").InnerText;
                    ApplicationAdmissionCardInfo.Age = xd.SelectSingleNode("/root/AGE").InnerText;
                    ApplicationAdmissionCardInfo.MzDeptId = xd.SelectSingleNode("/root/MZ_DEPT_ID").InnerText;
                    ApplicationAdmissionCardInfo.IcCardNo = xd.SelectSingleNode("/root/IC_CARD_NO").InnerText;

                    ApplicationAdmissionCardInfo.OutPhoneNo = xd.SelectSingleNode("/root/OUT_PHONE_NO").InnerText;
                    if (!string.IsNullOrEmpty(GetXmlNodeValue(xd, "root", "Address")))
                    {
                        ApplicationAdmissionCardInfo.AddressId = dictBll.AddAddress(GetXmlNodeValue(xd, "root", "Address"));
                    }
                    else
                    {
                        ApplicationAdmissionCardInfo.AddressId = -1;

                    }
                    ApplicationAdmissionCardInfo.OthersContacts = xd.SelectSingleNode("/root/OthersContacts").InnerText;
                    ApplicationAdmissionCardInfo.RelationShip_Id = -1; // 数据库暂不使用此字段
                    // DiagnoSis_Id, DiagnoSis_Name and Introduce_Name are optional and default to
                    // -1, "" and "" when missing or unparsable.
                    try
                    {
                        ApplicationAdmissionCardInfo.DiagnoSis_Id = decimal.Parse(xd.SelectSingleNode("/root/DiagnoSis_Id").InnerText);
                    }
                    catch
                    {
                        ApplicationAdmissionCardInfo.DiagnoSis_Id = decimal.MinusOne;
                    }

                    try
                    {
                        ApplicationAdmissionCardInfo.DiagnoSis_Name = xd.SelectSingleNode("/root/DiagnoSis_Name").InnerText == null ? "" : xd.SelectSingleNode("/root/DiagnoSis_Name").InnerText;
                    }
                    catch
                    {
                        ApplicationAdmissionCardInfo.DiagnoSis_Name = "";
                    }

                    ApplicationAdmissionCardInfo.Condition = xd.SelectSingleNode("/root/Condition").InnerText;
                    ApplicationAdmissionCardInfo.Zy_Dept_Id = xd.SelectSingleNode("/root/Zy_Dept_Id").InnerText;
                    ApplicationAdmissionCardInfo.Prepay_Amount = decimal.Parse(xd.SelectSingleNode("/root/Prepay_Amount").InnerText);
                    ApplicationAdmissionCardInfo.Apply_Doc_Id = xd.SelectSingleNode("/root/Apply_Doc_Id").InnerText;
                    ApplicationAdmissionCardInfo.Apply_Status = 0;
                    ApplicationAdmissionCardInfo.AgeUnit = xd.SelectSingleNode("/root/AgeUnit").InnerText;
                    ApplicationAdmissionCardInfo.InHosType = -1;
                    ApplicationAdmissionCardInfo.Profession = xd.SelectSingleNode("/root/Profession").InnerText;
                    ApplicationAdmissionCardInfo.Station = xd.SelectSingleNode("/root/Station").InnerText;
                    ApplicationAdmissionCardInfo.CashType = xd.SelectSingleNode("/root/CashType").InnerText;
                    ApplicationAdmissionCardInfo.Memo = xd.SelectSingleNode("/root/Memo").InnerText;
                    ApplicationAdmissionCardInfo.CustomId = 1;
                    ApplicationAdmissionCardInfo.AdmissionFrom = 2; // 预约入院
                    ApplicationAdmissionCardInfo.InWardId = "";
                    ApplicationAdmissionCardInfo.PatInHosWay = "";
                    try
                    {
                        ApplicationAdmissionCardInfo.Introducer = xd.SelectSingleNode("/root/Introduce_Name").InnerText;
                    }
                    catch
                    {
                        ApplicationAdmissionCardInfo.Introducer = "";
                    }


                    // The birthday comes from the ID card number through IDCardHelper.GetBirthday,
                    // otherwise from the age text counted back from now by GetBirthByAge. Any
                    // exception on this path sets it to now. Without an ID card only the age text
                    // is used, and with neither the birthday is left unset.
                    if (ApplicationAdmissionCardInfo.IcCardNo != "")
                    {

                        try
                        {
                            string ClanderBirthDay = IDCardHelper.GetBirthday(ApplicationAdmissionCardInfo.IcCardNo);
                            if (ClanderBirthDay != "")
                            {
                                ApplicationAdmissionCardInfo.Brithday = Convert.ToDateTime(ClanderBirthDay);
                            }
                            else if (ApplicationAdmissionCardInfo.Age != "")
                            {
                                ApplicationAdmissionCardInfo.Brithday = GetBirthByAge(hisDataObj.DateTimeNow, ApplicationAdmissionCardInfo.Age);
                            }
                        }
                        catch
                        {
                            ApplicationAdmissionCardInfo.Brithday = hisDataObj.DateTimeNow;
                        }

                    }
                    else
                    {
                        if (ApplicationAdmissionCardInfo.Age != "")
                        {
                            ApplicationAdmissionCardInfo.Brithday = GetBirthByAge(hisDataObj.DateTimeNow, ApplicationAdmissionCardInfo.Age);
                        }
                    }

                    try
                    {
                        // When ApplicationInHosPitalForTimeLimit is "1", ValidityID is the
                        // APPLICATION_CLASS_ID of the first row from SelectApplication. Any error
                        // here is ignored and leaves ValidityID unset.
                        if (ConfigIn.GetConfigValueForValue("InHospitalConfig", "ApplicationInHosPitalForTimeLimit") == "1")
                        {
                            ICommKeyDictDAL idal = ClassBuilder.GetInstance().GetClass<ICommKeyDictDAL>();
                            idal.HisDataObj = hisDataObj;
                            DataSet ds = idal.SelectApplication();
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                ApplicationAdmissionCardInfo.ValidityID = Convert.ToInt32(ds.Tables[0].Rows[0]["APPLICATION_CLASS_ID"]);
                            }
                        }
                    }
                    catch
                    {
                    }

                }
                catch (Exception ex)
                {

                    throw new Exception("参数错误:" + ex.Message);
                }
                #endregion

                IApplicationAdmissionCardDAL dal = base.GetDALInstance<IApplicationAdmissionCardDAL>(tffer);
                string IsSuc = dal.InsertApplicationAdmissionCard(ApplicationAdmissionCardInfo);//添加入院申请

                // InsertApplicationAdmissionCard returns the new request id as text, or "-1" on
                // failure, which fails the call. On success the same id goes into AdmissionCardId.
                if (IsSuc == "-1")
                {
                    throw new Exception("写入入院申请失败！");
                }
                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<AdmissionCardId>" + IsSuc + "</AdmissionCardId>");
                sb.Append("<ErrMsg></ErrMsg>");
                sb.Append("</root>");

                tffer.ExecuteAll();

            }
            catch (Exception ex)
            {
                tffer.RollbackTran();
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<AdmissionCardId>-1</AdmissionCardId>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 通过当前日期 减去年龄 时分秒 取出 时分秒
        /// </summary>
        /// <param name="now"></param>
        /// <param name="age"></param>
        /// <returns></returns>
        private DateTime GetBirthByAge(DateTime now, string age)
        {
            // Parses an age text built from unit characters and subtracts it from now: 岁 years, 月
            // months, 天 days, 时 hours, 分 minutes, 秒 seconds. Only the largest unit present is
            // read, plus the next smaller unit when it is also present.
            try
            {

                string Year = "0";
                string Month = "0";
                string Day = "0";
                string Hour = "0";
                string Minute = "0";
                string Second = "0";

                // Examples: "3岁5月" gives 3 years and 5 months, and "2月10天" gives 2 months and 10
                // days. "2岁3天" gives only 2 years, because 月 is absent. Text with no unit, such as
                // "12", is taken as 12 years. "5月3岁" throws in Substring, so the catch returns
                // now.
                if (age.IndexOf("岁") != -1)
                {
                    if (age.IndexOf("岁") != -1 && age.IndexOf("月") != -1)
                    {
                        Year = age.Substring(0, age.IndexOf("岁"));
                        Month = age.Substring(age.IndexOf("岁") + 1, age.IndexOf("月") - age.IndexOf("岁") - 1);
                    }
                    else
                    {
                        Year = age.Substring(0, age.IndexOf("岁"));
                    }
                }
                else if (age.IndexOf("月") != -1)
                {
                    if (age.IndexOf("月") != -1 && age.IndexOf("天") != -1)
                    {
                        Month = age.Substring(0, age.IndexOf("月"));
                        Day = age.Substring(age.IndexOf("月") + 1, age.IndexOf("天") - age.IndexOf("月") - 1);
                    }
                    else
                    {
                        Month = age.Substring(0, age.IndexOf("月"));
                    }
                }
                else if (age.IndexOf("天") != -1)
                {
                    //天 时
                    if (age.IndexOf("天") != -1 && age.IndexOf("时") != -1)
                    {
                        Day = age.Substring(0, age.IndexOf("天"));
                        Hour = age.Substring(age.IndexOf("天") + 1, age.IndexOf("时") - age.IndexOf("天") - 1);
                    }
                    else
                    {
                        Day = age.Substring(0, age.IndexOf("天"));
                    }
                }
                else if (age.IndexOf("时") != -1)
                {
                    //时 分
                    if (age.IndexOf("时") != -1 && age.IndexOf("分") != -1)
                    {
                        Hour = age.Substring(0, age.IndexOf("时"));
                        Minute = age.Substring(age.IndexOf("时") + 1, age.IndexOf("分") - age.IndexOf("时") - 1);
                    }
                    else
                    {
                        Hour = age.Substring(0, age.IndexOf("时"));
                    }
                }
                else if (age.IndexOf("分") != -1)
                {
                    if (age.IndexOf("分") != -1 && age.IndexOf("秒") != -1)
                    {
                        Minute = age.Substring(0, age.IndexOf("分"));
                        Second = age.Substring(age.IndexOf("分") + 1, age.IndexOf("秒") - age.IndexOf("分") - 1);
                    }
                    else
                    {
                        Minute = age.Substring(0, age.IndexOf("分"));
                    }
                }
                else if (age.IndexOf("秒") != -1)
                {
                    Second = age.Substring(0, age.IndexOf("秒"));
                }
                else
                {
                    Year = age;
                }

                int YearInt = 0;
                int MonthInt = 0;
                int DayInt = 0;
                int HourInt = 0;
                int MinuteInt = 0;
                int SecondInt = 0;
                // TryParse leaves 0 for any part that is not an integer, so "a岁" subtracts
                // nothing.
                int.TryParse(Year, out YearInt);
                int.TryParse(Month, out MonthInt);
                int.TryParse(Day, out DayInt);
                int.TryParse(Hour, out HourInt);
                int.TryParse(Minute, out MinuteInt);
                int.TryParse(Second, out SecondInt);


                // Units are subtracted largest first. AddMonths clamps to the month end, so 31
                // March minus one month lands on the last day of February.
                DateTime result = now.AddYears(YearInt * -1);

                result = result.AddMonths(MonthInt * -1);
                result = result.AddDays(DayInt * -1);
                result = result.AddHours(HourInt * -1);
                result = result.AddMinutes(MinuteInt * -1);
                result = result.AddSeconds(SecondInt * -1);
                return result;
            }
            catch
            {
                // Any exception, such as a bad Substring range or a result below
                // DateTime.MinValue, returns now unchanged.
                return now;
            }
        }

        /// <summary>
        /// 急诊患者患者修改
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string EmergencyOutPatInfo(string inValue)
        {
            // Same edit flow as ModiOutPatInfo, with two differences. Permission comes from
            // bll.EmergencyOutPatInfo(outPatId) instead of the card-type and "L" check, and
            // PatContacts, ChargeClassId and NationId can also be changed. All nine field nodes
            // must be present, and an empty value means unchanged.
            Transfer tffer = new Transfer();
            StringBuilder sb = new StringBuilder();
            ICardNoEncrypt eConfig = new CardNoEncryptForMobile();
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(inValue);

                //2016-11-07 修改ws层的结构（重要：未经测试以及充分理解，请勿修改此段代码）
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

                    hisDataObj.UserSysId = GetXmlNodeValue(xd, "root", "UserSysId");
                    ISystemUserBL sysBllb = new SystemUserBL(hisDataObj);
                    SystemUser sysUser = sysBllb.GetSystemUserById(hisDataObj.UserSysId);
                    if (sysUser != null)
                    {
                        hisDataObj.DeptId = sysUser.DeptId;
                        hisDataObj.HospitalId = sysUser.HospitalId;
                        hisDataObj.WorkStationId = -1;
                    }
                    else
                    {
                        throw new Exception("UserSysId输入不正确");
                    }

                }

                DictBL dictBll = new DictBL(tffer, hisDataObj);


                OutPatBL bll = new OutPatBL(tffer, hisDataObj);


                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");

                decimal outPatId = decimal.MinusOne;
                string CardNo = "";
                int CardType = 1;

                try
                {
                    outPatId = Convert.ToDecimal(GetXmlNodeValue(xd, "root", "OutPatId"));
                    CardType = Convert.ToInt32(GetXmlNodeValue(xd, "root", "CardType"));

                }
                catch (Exception ex)
                {
                    throw new Exception("输入参数异常：" + ex.Message);
                }
                OutPAT patInfo = bll.GetSingleOutPATById(outPatId);

                if (patInfo == null)
                {
                    throw new Exception("无此患者：请确认患者ID");
                }
                // The business layer decides whether this patient may be edited. A false result
                // refuses the edit before any field node is read.
                string outPatCode = patInfo.OutPatCode;
                //“修改此卡信息”此按钮只在急诊患者出现，鉴权
                if (!bll.EmergencyOutPatInfo(outPatId))
                {
                    throw new Exception("您无权限修改此卡信息,请到收款处修改");
                }


                string PatName = GetXmlNodeValue(xd, "root", "PatName");
                string IdCardNo = GetXmlNodeValue(xd, "root", "IdCardNo");
                string Sex = GetXmlNodeValue(xd, "root", "Sex");
                string Telphone = GetXmlNodeValue(xd, "root", "Telphone");
                string BirthDate = GetXmlNodeValue(xd, "root", "BirthDate");
                string Address = GetXmlNodeValue(xd, "root", "Address");
                string PatContacts = GetXmlNodeValue(xd, "root", "PatContacts");
                string ChargeClassId = GetXmlNodeValue(xd, "root", "ChargeClassId");
                string NationId = GetXmlNodeValue(xd, "root", "NationId");

                if (PatName == "" && IdCardNo == "" && Sex == "" && Telphone == "" && BirthDate == "" && Address == ""
                    && PatContacts == "" && ChargeClassId == "" && NationId == "")
                {
                    throw new Exception("须至少修改一项患者信息");
                }

                #region 有参数无需修改

                if (PatName != "")
                {
                    patInfo.PatName = PatName;
                    patInfo.InputCode = PYUtil.GetCodeByString(patInfo.PatName)[1];
                    patInfo.FullCode = PYUtil.GetCodeByString(patInfo.PatName)[0];
                }

                if (IdCardNo != "")
                {
                    patInfo.PatIdcard = IdCardNo;
                }

                if (Sex != "")
                {
                    switch (Sex)
                    {
                        case "0":
                            patInfo.Sex = ExchangeSex("男");
                            break;
                        case "1":
                            patInfo.Sex = ExchangeSex("女");
                            break;
                        case "2":
                            patInfo.Sex = ExchangeSex("未知");
                            break;
                        default:
                            patInfo.Sex = ExchangeSex("未知");
                            break;
                    }


                }

                if (Telphone != "")
                {
                    patInfo.Telphone = Telphone;
                }



                if (BirthDate != "")
                {
                    patInfo.Birthdate = DateTime.Parse(BirthDate);
                }



                if (Address != "")
                {
                    patInfo.AddressId = dictBll.AddAddress(Address);
                }
                // ChargeClassId and NationId must be integer text when they are sent, otherwise
                // the call fails and rolls back.
                if (!string.IsNullOrEmpty(ChargeClassId))
                {
                    patInfo.ChargeClassId = Convert.ToInt32(ChargeClassId);
                }
                if (!string.IsNullOrEmpty(NationId))
                {
                    patInfo.NationId = Convert.ToInt32(NationId);
                }
                if (PatContacts != "")
                {
                    patInfo.PatContacts = PatContacts;
                }
                #endregion


                bool IsSuc = bll.ModiOutPat(patInfo, new DataTable(), "");
                if (IsSuc)
                {
                    tffer.ExecuteAll();
                    sb.Append("<IsSuccess>1</IsSuccess>");
                    sb.Append("<ErrMsg></ErrMsg>");
                    sb.Append("</root>");
                }
                else
                {
                    throw new Exception("修改失败！");
                }
            }
            catch (Exception ex)
            {
                tffer.RollbackTran();
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 根据单位名称模糊查询单位
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string QueryCompany(string inValue)
        {
            // Searches companies by the InputCode node and lists each match as a CompanyList
            // element with its id and name. No match gives IsSuccess 0 with a no-data message.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(inValue);
                string inputCode = GetXmlNodeValue(xd, "root", "InputCode");
                ICompanyDAL dalCompany = base.GetDALInstance<ICompanyDAL>(transfer);
                DataSet dsCompany = dalCompany.GetAllCompany(inputCode, "0");//0：不限定 1：精确匹配
                if (dsCompany != null && dsCompany.Tables.Count > 0 && dsCompany.Tables[0].Rows.Count > 0)
                {
                    sb.Append("<IsSuccess>1</IsSuccess>");
                    sb.Append("<ErrMsg></ErrMsg>");
                    foreach (DataRow dr in dsCompany.Tables[0].Rows)
                    {
                        sb.Append("<CompanyList>");
                        sb.AppendFormat("<CompanyId>{0}</CompanyId>", dr["COMPANY_ID"].ToString());
                        sb.AppendFormat("<CompanyName>{0}</CompanyName>", dr["COMPANY_NAME"].ToString());
                        sb.Append("</CompanyList>");
                    }
                    sb.Append("</root>");
                }
                else
                {
                    sb.Append("<IsSuccess>0</IsSuccess>");
                    sb.Append("<ErrMsg>未查询到数据</ErrMsg>");
                    sb.Append("</root>");
                }
            }
            catch (Exception ex)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 更新患者入院表 flag_day_surgery = ?
        /// </summary>
        /// <param name="patInHosIds">患者入院ID 使用 ',' 分割</param>
        /// <param name="flagDaySurgery">0 或 1</param>
        /// <returns>成功 or 失败</returns>
        public string ModifyInPatDaySurgery(string patInHosIds, int flagDaySurgery)
        {
            // Sets the day-surgery flag on the admissions listed in patInHosIds with one DAL call,
            // then commits on true or rolls back on false. The reply mirrors that result.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            Transfer tffer = new Transfer();

            try
            {
                // An empty id list is rejected before any database work.
                if (patInHosIds == "")
                {
                    throw new Exception("患者id不能为空！");
                }

                IInPatsDAL dalInPat = base.GetDALInstance<IInPatsDAL>(tffer);
                bool isSuc = dalInPat.UpdatePatInHosExtendedDaySurgery(patInHosIds, flagDaySurgery);

                if (isSuc)
                {
                    tffer.ExecuteAll();
                }
                else
                {
                    tffer.RollbackTran();
                }

                // Both elements follow isSuc, so a false result gives IsSuccess 0 with the
                // update-failed text.
                sb.Append("<IsSuccess>" + (isSuc ? "1" : "0") + "</IsSuccess>");
                sb.Append("<ErrMsg>" + (isSuc ? "" : "更新失败！") + "</ErrMsg>");
                sb.Append("</root>");
            }
            catch (Exception ex)
            {
                tffer.RollbackTran();
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 修改病人信息病人就诊类别
        /// </summary>
        /// <param name="Outpatid"></param>
        /// <param name="Medicaltypeid"></param>
        /// <param name="usersysid"></param>
        /// <returns></returns>
        public string UpdatePatInfoMedicaltypeid(decimal Outpatid, string Medicaltypeid, string usersysid)
        {
            // Changes an outpatient's medical type after checks in this order: the type exists,
            // the patient exists, an operator id is given and known, and the type differs from the
            // current one. On success a change-log row is written with the new type. The outcome
            // is logged after the try on every call.
            StringBuilder sb = new StringBuilder();

            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }

            OutPatBL bll = new OutPatBL(hisDataObj);
            IOutPatDAL dal = base.GetDALInstance<IOutPatDAL>(transfer);
            dal.HisDataObj = base.HisDataObj;
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                #region 输入

                if (Outpatid.ToString() == "")
                {
                    throw new Exception("患者系统id不能为空");
                }

                // IsHaveMedicalTyid returns a count, and a count below 1 means the type is
                // unknown.
                int flag = dal.IsHaveMedicalTyid(Medicaltypeid);
                if (flag < 1)
                {
                    throw new Exception("没有此就诊类别");
                }

                OutPAT patInfo = bll.GetSingleOutPATById(Outpatid);
                if (patInfo == null)
                {
                    throw new Exception("没有此患者：请确认患者id");
                }

                // The operator id is written into the shared context and replaces any earlier one.
                // The operator's system-user record then sets SystemUser and DeptId.
                if (usersysid != "")
                {
                    hisDataObj.UserSysId = usersysid;
                    ISystemUserBL sysBllb = new SystemUserBL(hisDataObj);
                    SystemUser sysUser = sysBllb.GetSystemUserById(hisDataObj.UserSysId);
                    if (sysUser == null)
                    {
                        throw new Exception("UserSysId输入不正确：请确认操作员编号");
                    }
                    hisDataObj.SystemUser = sysUser;
                    hisDataObj.DeptId = sysUser.DeptId;

                }
                else
                {
                    throw new Exception("操作员id不能为空");
                }

                string ispattyid = dal.GetpatofMedicalTypeId(Outpatid);

                // Sending the patient's current type is rejected, because it would change nothing.
                if (ispattyid == Medicaltypeid)
                {
                    throw new Exception("该患者已是此就诊类别患者无需再次修改");
                }

                #endregion

                // No Transfer is used here: the business object is built from hisDataObj alone,
                // and neither ExecuteAll nor RollbackTran is called.
                bool flage = bll.UpdatePatInfoMedicaltypeid(Outpatid, Medicaltypeid);

                if (flage)
                {
                    sb.Append("<IsSuccess>1</IsSuccess>");
                    sb.Append("<ErrMsg>修改成功</ErrMsg>");
                    sb.Append("</root>");
                    patInfo.MEDICAL_TYPE_ID = Medicaltypeid;
                    dal.InsertOutPatChangeLogForUpdateMedicaltypeid(patInfo, usersysid, 2);
                }
                else
                {
                    throw new Exception("修改失败");
                }

            }
            catch (Exception ex)
            {
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            //记录接口日志
            dal.InsertSelfServicelog("OutpatidMedicaltypeidusersysid", sb.ToString(), usersysid, "UpdatePatInfoMedicaltypeid", "");
            return sb.ToString();
        }

        /// <summary>
        /// 患者身份标示
        /// </summary>
        public struct IdentityListJson
        {
            /// <summary>
            /// The property names match the JSON keys of each IdentityList entry, and all three are
            /// strings. identityId is later converted with Convert.ToInt32, so it must hold integer
            /// text.
            /// </summary>
            public string identityName { get; set; }
            public string identityNo { get; set; }
            public string identityId { get; set; }
        }
    }
}
