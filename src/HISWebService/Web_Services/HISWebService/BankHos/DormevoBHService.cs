/*
 * Answers self-service terminal requests, each given and returned as an XML string. The operations
 * cover patient lookup by outpatient or inpatient card, ID card checks, creating a patient with a
 * first prepayment, card reissue and exchange, outpatient and inpatient prepayment top-ups, fee
 * and bill listings, drug and charge price lookups, registration departments and doctors, and
 * registration itself. Each operation loads the request, reads fields by XPath, passes the work to
 * a new BankHisFactoryInterFace, and builds the reply on a StringBuilder that usually starts with
 * GetBackXmlHeader. An exception in the main try replaces the reply with an error reply. Except
 * for the early return on a repeated business number in the two top-up methods, each operation
 * logs the raw request and the reply through AddBanServiceLog before returning. The class holds no
 * fields, so no state carries over between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Services.Description;
using System.ServiceModel;
using ZYHISModel;
using ZYHISDAL.Out;
using ZYHISDAL.COMM;
using System.Data.SqlClient;
using ZYHISBLLComm.Age;
using ZYHISBLLComm;
using System.Xml;
using ZYUtilTools;
using ZYHISBLLComm.COMM;
using ZYHISBLLComm.DICT;
using ZYHISDAL;
using ZYHISDAL.DICT;
using ZYHISDAL.ADMIN;

namespace HISWebService.BankHos
{
    /// <summary>
    /// 银医接口
    /// </summary>
    [DesignerCategory("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "", Namespace = "")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class DormevoBHService : IDormevoBHService
    {
        /// <summary>
        /// 测试wsdl
        /// </summary>
        public void DoWork()
        { }

        /// <summary>
        /// 获取患者信息
        /// </summary>
        /// <param name="xml">入参</param>
        /// <returns>返回文档字符串</returns>
        public string GetOutPatInfo(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            // Created before the try so that the log call at the end can still read UserSysId when
            // parsing fails. In that case the log gets UserSysId as it stood at the moment of
            // failure.
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            BankHisOutParam outModel = new BankHisOutParam();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                // Malformed XML makes LoadXml throw. A missing element makes SelectSingleNode
                // return null, and reading InnerText on it throws. Both cases reach the catch and
                // produce a status "2" reply starting with "参数错误：".
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 1-身份证 2-院内诊疗卡
                // Only "2" passes here. Any other value, including "1", throws, so the caller gets
                // an error reply that names the expected card kind.
                if (cardType != "2")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //患者卡号
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                // A result of "1" means the card matched a patient. Any other result passes
                // errMessage through as the reply message with an empty list.
                outModel = IBankHis.GetOutPatInfo(inModel);
                if (outModel.result == "1")
                {
                    string sexId = "";
                    // Only an exact "女" maps to "2". Every other SexName, including an unknown or
                    // empty one, is reported as "1".
                    if (outModel.outPat.SexName == "女")
                    {
                        sexId = "2";
                    }
                    else
                    {
                        sexId = "1";
                    }
                    // On success the body is the header, then "<resultlist><result>", then the
                    // fields, then "</result>". The shared closing at the end adds
                    // "</resultlist></response>", so every branch here leaves resultlist open.
                    xmlStr.Append(GetBackXmlHeader("1", string.Empty));
                    xmlStr.Append("<resultlist><result>");
                    // Values go into the reply by plain concatenation, so a name or phone number
                    // is copied as stored. YJJYE0 here comes from patAccount.BalanceBack.
                    xmlStr.Append("<PATID0>" + outModel.outPat.OutPatId + "</PATID0><XMING0>" + outModel.outPat.PatName +
                        "</XMING0><YJJYE0>" + outModel.patAccount.BalanceBack + "</YJJYE0><XBIE00>" + sexId + "</XBIE00>");
                    // The birth date is printed as yyyy-MM-dd. Any time part is dropped, so
                    // 1985-03-07 08:00 is printed as 1985-03-07.
                    xmlStr.Append("<CSRQ00>" + Convert.ToDateTime(outModel.outPat.Birthdate).ToString("yyyy-MM-dd") + "</CSRQ00><FZXBH0>" + outModel.outPat.ChargeClassId +
                        "</FZXBH0><FZXMC0>" + outModel.outPat.ChargeClassName + "</FZXMC0>");
                    // QTKH00 is always sent empty.
                    xmlStr.Append("<LXDH00>" + outModel.outPat.Telphone + "</LXDH00><QTKH00></QTKH00></result>");
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", outModel.errMessage));
                    xmlStr.Append("<resultlist>");
                }
            }
            catch (Exception ex)
            {
                // Clearing the buffer discards a partly built success body, so the reply never
                // holds two headers.
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            // This closes the resultlist opened by whichever branch ran, and the response opened
            // by GetBackXmlHeader.
            xmlStr.Append("</resultlist></response>");
            // The log gets the raw request even when it could not be parsed, plus the finished
            // reply.
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetOutPatInfo", "获取门诊患者信息");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 获取住院患者信息
        /// </summary>
        /// <param name="xml">门诊卡号或者住院号二选一</param>
        /// <returns></returns>
        public string GetPatInHosInfo(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            // Same setup as GetOutPatInfo. The outpatient model is filled later, from the card
            // number linked to the inpatient row.
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            BankHisOutParam bankHisOutModel = new BankHisOutParam(); //银医接口出参
            try
            {
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 2-门诊卡 4-住院卡
                // Accepts "2" (outpatient card) and "4" (inpatient card). Every other value is
                // rejected before any lookup.
                if (cardType != "2" && cardType != "4") //门诊卡 与 住院卡
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                // The same CARDNO element fills exactly one of the two keys, depending on the card
                // type. The other key keeps its default from the entity.
                switch (cardType)
                {
                    case "2":  //通过门诊卡查询
                        inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //门诊卡号 或者 住院号
                        break;
                    case "4":  //通过住院卡查询
                        inModel.PatInHosCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText;
                        break;
                }
                DataSet patInHosDs = IBankHis.GetPatInHosInfo(inModel);
                // A null result or an empty first table still gives status "1", with a message and
                // an empty list. A data set with no tables would throw at Tables[0] and end in the
                // catch.
                if (patInHosDs == null || patInHosDs.Tables[0].Rows.Count == 0)
                {
                    xmlStr.Append(GetBackXmlHeader("1", "未能根据卡号获取到相应住院患者的信息"));
                    xmlStr.Append("<resultlist>");
                }
                else
                {
                    // Only the first row is used. Its OUT_PAT_CODE replaces whatever card number
                    // was set above, so the follow-up GetOutPatInfo always looks up the outpatient
                    // record linked to this stay.
                    inModel.OutPatCode = patInHosDs.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString(); //根据住院患者的关联的门诊患者的信息  状态
                    // Name, sex, birth date, charge class and phone come from this outpatient
                    // lookup. Stay details come from patInHosDs. If the lookup leaves outPat null,
                    // the next line throws into the catch.
                    bankHisOutModel = IBankHis.GetOutPatInfo(inModel);
                    string sexId = "";
                    if (bankHisOutModel.outPat.SexName == "女")
                    {
                        sexId = "2";
                    }
                    else
                    {
                        sexId = "1";
                    }
                    xmlStr.Append(GetBackXmlHeader("1", ""));
                    xmlStr.Append("<resultlist><result>");
                    // PATID0 is the outpatient id, and ZYH000 is PAT_IN_HOS_CODE from the stay
                    // row.
                    xmlStr.Append("<PATID0>" + bankHisOutModel.outPat.OutPatId + "</PATID0><ZYH000>" + patInHosDs.Tables[0].Rows[0]["PAT_IN_HOS_CODE"].ToString() + "</ZYH000>");
                    // YJJYE0 here is PREPAY_LEFT from the inpatient row, unlike GetOutPatInfo,
                    // which reports the outpatient account's BalanceBack.
                    xmlStr.Append("<XMING0>" + bankHisOutModel.outPat.PatName + "</XMING0><YJJYE0>" + patInHosDs.Tables[0].Rows[0]["PREPAY_LEFT"].ToString() + "</YJJYE0>"); //住院用 查询预交金的余额
                    xmlStr.Append("<XBIE00>" + sexId + "</XBIE00><CSRQ00>" + Convert.ToDateTime(bankHisOutModel.outPat.Birthdate).ToString("yyyy-MM-dd") + "</CSRQ00>");
                    xmlStr.Append("<FZXBH0>" + bankHisOutModel.outPat.ChargeClassId + "</FZXBH0><FZXMC0>" + bankHisOutModel.outPat.ChargeClassName + "</FZXMC0>");
                    xmlStr.Append("<LXDH00>" + bankHisOutModel.outPat.Telphone + "</LXDH00><QTKH00></QTKH00>");
                    // Ward, department and bed are copied as stored. DBNull columns print as empty
                    // text.
                    xmlStr.Append("<DQBQMC>" + patInHosDs.Tables[0].Rows[0]["WARD_NAME"].ToString() + "</DQBQMC><DQKSMC>" + patInHosDs.Tables[0].Rows[0]["DEPT_NAME"].ToString() + "</DQKSMC><RYCWH0>" + patInHosDs.Tables[0].Rows[0]["BED_NO"].ToString() + "</RYCWH0>");
                    // ZYZFY0 carries TOTAL_COSTS and YJJZE0 carries TOTAL_PREPAY from the same
                    // first row.
                    xmlStr.Append("<ZYZFY0>" + patInHosDs.Tables[0].Rows[0]["TOTAL_COSTS"].ToString() + "</ZYZFY0><YJJZE0>" + patInHosDs.Tables[0].Rows[0]["TOTAL_PREPAY"].ToString() + "</YJJZE0></result>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetPatInHosInfo", "获取住院患者信息");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 校验身份证号
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string CheckIdCardNo(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 1-身份证 2-院内诊疗卡
                // Only "1" is accepted here, the reverse of the card-based methods.
                if (cardType != "1")
                {
                    throw new Exception("卡类型不正确,请使用:身份证");
                }
                inModel.idCardNo = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //身份证号
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                // The lookup goes by the ID number alone. UserSysId is only used for logging.
                DataSet idDs = IBankHis.CheckIdCardNo(inModel);
                // The success header is written before the result is examined. So both "not found"
                // and "found" replies carry status "1", and the state is carried in IDCARDSTATUS.
                xmlStr.Append(GetBackXmlHeader("1", ""));
                // No matching row is reported as IDCARDSTATUS 0 with an empty OUTPATCODE.
                if (idDs == null || idDs.Tables[0].Rows.Count == 0)
                {
                    xmlStr.Append("<resultlist><result>");
                    xmlStr.Append("<IDCARDSTATUS>0</IDCARDSTATUS><OUTPATCODE></OUTPATCODE></result>");
                }
                else
                {
                    xmlStr.Append("<resultlist><result>");
                    // CARD_STATUS maps as follows: "0" becomes IDCARDSTATUS 1, "2" stays 2, and
                    // both "1" and "3" become 3. Other values append nothing after "<result>".
                    if (idDs.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "0")
                    {
                        xmlStr.Append("<IDCARDSTATUS>1</IDCARDSTATUS><OUTPATCODE>" + idDs.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString() + "</OUTPATCODE></result>");
                    }
                    else if (idDs.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "2")
                    {
                        xmlStr.Append("<IDCARDSTATUS>2</IDCARDSTATUS><OUTPATCODE>" + idDs.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString() + "</OUTPATCODE></result>");
                    }
                    else if (idDs.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "3" || idDs.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "1")
                    {
                        xmlStr.Append("<IDCARDSTATUS>3</IDCARDSTATUS><OUTPATCODE>" + idDs.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString() + "</OUTPATCODE></result>");
                    }
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "CheckIdCardNo", "校验身份证号");

            return xmlStr.ToString();
        }

        /// <summary>
        /// 新建门诊患者
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string AddOutPatient(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            // Used only to look up the pay type id for the first prepayment.
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            BankHisOutParam outModel = new BankHisOutParam();
            // Declared outside the try. Zero is accepted by this code, and the amount then travels
            // as the single payment.
            decimal allCzje = 0; //充值金额
            try
            {
                //调用银医修改接口入参
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 1-身份证 2-院内诊疗卡
                if (cardType != "2")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                // A fresh patient object. Every field the service needs is set below from the
                // request or from a fixed value.
                inModel.outPat = new OutPAT();


                inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //患者卡号
                // The card number is stored both on the request entity and on the new patient, so
                // the later GetOutPatInfo can find the patient by the same code.
                inModel.outPat.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; ;  //患者卡号 （门诊和住院是同一个卡号 所以直接复用）
                inModel.outPat.PatName = xmlDoc_in.SelectSingleNode("/request/XMING0").InnerText; //姓名
                //性别
                int sexId = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/XBIE00").InnerText); //性别:1-男 2-女 3-未知
                // Only 1 and 2 set Sex, through ExchangeSex. Any other number, such as 3, leaves
                // Sex at the default of OutPAT. A non-numeric XBIE00 throws in Convert.ToInt32 and
                // fails the whole request.
                switch (sexId)
                {
                    case 1:
                        inModel.outPat.Sex = ExchangeSex("男"); 
                        break;
                    case 2:
                        inModel.outPat.Sex = ExchangeSex("女"); 
                        break;
                }
                inModel.outPat.ChargeClassId = 1;//费用性质  默认为普通
                // Age is copied as text, as given. The birth date below is parsed separately, so
                // the two are not checked against each other.
                inModel.outPat.Age = xmlDoc_in.SelectSingleNode("/request/BRNL00").InnerText; //年龄
                inModel.outPat.Telphone = xmlDoc_in.SelectSingleNode("/request/LXDH00").InnerText; //联系电话
                // Parsed with the server's current culture. Text it cannot parse throws and fails
                // the request before anything is saved.
                inModel.outPat.Birthdate = Convert.ToDateTime(xmlDoc_in.SelectSingleNode("/request/CSRQ00").InnerText);  //出生日期
                inModel.outPat.PatIdcard = xmlDoc_in.SelectSingleNode("/request/SFZHAO").InnerText; //身份证号
                
                
                inModel.outPat.TownId = "-1";
                inModel.outPat.CityId = "-1";
                //地址
                DictBL addressBll = new DictBL((ZYUtilTools.HisDictType)13, null, null); 
                string getAddressId = xmlDoc_in.SelectSingleNode("/request/Address").InnerText;  //联系地址
                // The raw address text is stored through the dictionary layer, which returns an
                // id. The id is turned into a string and then parsed as an int, so a result that
                // is not a whole number throws here.
                string addressId = addressBll.AddAddress(getAddressId).ToString();
                inModel.outPat.AddressId = Convert.ToInt32(addressId); //地址ID
                //用于列表排序的号码
                inModel.outPat.TreatTimes = 0;
                //用于模糊查询的字段
                PYUtil getPY = new PYUtil();
                // GetCodeByChar gives pairs for the name. Each pair's Value is appended to
                // InputCode and each Key to FullCode, in enumeration order. Appending to a null
                // start works as appending to an empty string.
                IDictionary<string, string> keys = PYUtil.GetCodeByChar(xmlDoc_in.SelectSingleNode("/request/XMING0").InnerText);
                foreach (var keyValue in keys)
                {
                    inModel.outPat.InputCode += keyValue.Value;
                    inModel.outPat.FullCode += keyValue.Key;
                }
                inModel.outPat.IsInvalid = false;
                //充值
                allCzje = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/request/CZJE00").InnerText);
                OutPrepayPaymentRecord pay = new OutPrepayPaymentRecord();
                pay.PayTypeId = dictDal.SelectAllPaytype(2); //临时收款 导诊台收款
                pay.Amount = allCzje;  //支付金额
                pay.FundProp = 1;  //资金性质  1 为 预交金
                // The single payment entry. After AddOutPatient, the code reads OutPrepayId back
                // from this same object at index 0.
                inModel.payModelList.Add(pay);
                inModel.flageExe = 1;  //充值成功为 1
                // One call both creates the patient and takes the prepayment. Its result flag
                // picks the reply branch.
                outModel = IBankHis.AddOutPatient(inModel);


                if (outModel.result == "1")
                {
                    // On success the header message is still errMessage, so any message the
                    // service set is passed on with status "1".
                    xmlStr.Append(GetBackXmlHeader("1", outModel.errMessage));
                    //调用查询余额习惯是查询信息和余额一起查询 而不是用充值是返回的信息 为了确保以后充值能够正常返回余额
                    BankHisOutParam queryResult = IBankHis.GetOutPatInfo(inModel);
                    // OutPrepayId is read from the payment object passed in above, so it holds
                    // whatever AddOutPatient set there. That id fetches the new prepayment record
                    // for its time and receipt code.
                    OutPrepayRecord prepayIdsOutModel = IBankHis.GetPrepayRecordById(inModel.payModelList[0].OutPrepayId); //获取此次充值返回的对象
                    xmlStr.Append("<resultlist><result>");
                    // YJJYE0 here is patAccount.Balance from the fresh lookup, not BalanceBack as
                    // in GetOutPatInfo.
                    xmlStr.Append("<YJJYE0>" + queryResult.patAccount.Balance.ToString() + "</YJJYE0>");  //余额
                    // The time is printed with a 24-hour clock, as yyyy-MM-dd HH:mm:ss.
                    xmlStr.Append("<CGJYSJ>" + prepayIdsOutModel.CreateTime.ToString("yyyy-MM-dd HH:mm:ss") + "</CGJYSJ>"); //交易时间
                    xmlStr.Append("<PJH000>" + prepayIdsOutModel.PrepayCode.ToString() + "</PJH000>");  //票据号
                    xmlStr.Append("<PJXH00></PJXH00>");  //票据序号
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", outModel.errMessage));
                    // Unlike the lookup methods, failure branches here open both resultlist and
                    // result, because the shared closing below closes both.
                    xmlStr.Append("<resultlist><result>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist><result>");
            }
            // This closing includes "</result>", so every branch in this method must leave a
            // result element open.
            xmlStr.Append("</result></resultlist></response>");
            //添加日志
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "AddOutPatient", "新建患者信息");
            return xmlStr.ToString();
        }



        /// <summary>
        /// 新建门诊患者(不需要身份证号验证)
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string AddOutPatientNotCheckIdCard(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            // Same flow as AddOutPatient. The only difference is the service call used to create
            // the patient.
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            BankHisOutParam outModel = new BankHisOutParam();
            decimal allCzje = 0; //充值金额

            try
            {
                //调用银医修改接口入参
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 1-身份证 2-院内诊疗卡
                if (cardType != "2")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                inModel.outPat = new OutPAT();


                inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //患者卡号
                inModel.outPat.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; ;  //患者卡号 （门诊和住院是同一个卡号 所以直接复用）
                inModel.outPat.PatName = xmlDoc_in.SelectSingleNode("/request/XMING0").InnerText; //姓名
                //性别
                int sexId = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/XBIE00").InnerText); //性别:1-男 2-女 3-未知
                switch (sexId)
                {
                    case 1:
                        inModel.outPat.Sex = ExchangeSex("男");
                        break;
                    case 2:
                        inModel.outPat.Sex = ExchangeSex("女");
                        break;
                }
                inModel.outPat.ChargeClassId = 1;//费用性质  默认为普通
                inModel.outPat.Age = xmlDoc_in.SelectSingleNode("/request/BRNL00").InnerText; //年龄
                inModel.outPat.Telphone = xmlDoc_in.SelectSingleNode("/request/LXDH00").InnerText; //联系电话
                inModel.outPat.Birthdate = Convert.ToDateTime(xmlDoc_in.SelectSingleNode("/request/CSRQ00").InnerText);  //出生日期
                inModel.outPat.PatIdcard = xmlDoc_in.SelectSingleNode("/request/SFZHAO").InnerText; //身份证号


                inModel.outPat.TownId = "-1";
                inModel.outPat.CityId = "-1";
                //地址
                DictBL addressBll = new DictBL((ZYUtilTools.HisDictType)13, null, null);
                string getAddressId = xmlDoc_in.SelectSingleNode("/request/Address").InnerText;  //联系地址
                string addressId = addressBll.AddAddress(getAddressId).ToString();
                inModel.outPat.AddressId = Convert.ToInt32(addressId); //地址ID
                //用于列表排序的号码
                inModel.outPat.TreatTimes = 0;
                //用于模糊查询的字段
                PYUtil getPY = new PYUtil();
                IDictionary<string, string> keys = PYUtil.GetCodeByChar(xmlDoc_in.SelectSingleNode("/request/XMING0").InnerText);
                foreach (var keyValue in keys)
                {
                    inModel.outPat.InputCode += keyValue.Value;
                    inModel.outPat.FullCode += keyValue.Key;
                }
                inModel.outPat.IsInvalid = false;
                //充值
                allCzje = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/request/CZJE00").InnerText);
                OutPrepayPaymentRecord pay = new OutPrepayPaymentRecord();
                pay.PayTypeId = dictDal.SelectAllPaytype(2); //临时收款 导诊台收款
                pay.Amount = allCzje;  //支付金额
                pay.FundProp = 1;  //资金性质  1 为 预交金
                inModel.payModelList.Add(pay);
                inModel.flageExe = 1;  //充值成功为 1

                // Calls the variant that skips the ID number check. Request parsing, the
                // prepayment entry and the reply layout are the same as in AddOutPatient.
                outModel = IBankHis.AddOutPatientNotCheckIdCard(inModel);


                if (outModel.result == "1")
                {
                    xmlStr.Append(GetBackXmlHeader("1", outModel.errMessage));
                    //调用查询余额习惯是查询信息和余额一起查询 而不是用充值是返回的信息 为了确保以后充值能够正常返回余额
                    BankHisOutParam queryResult = IBankHis.GetOutPatInfo(inModel);
                    OutPrepayRecord prepayIdsOutModel = IBankHis.GetPrepayRecordById(inModel.payModelList[0].OutPrepayId); //获取此次充值返回的对象
                    xmlStr.Append("<resultlist><result>");
                    xmlStr.Append("<YJJYE0>" + queryResult.patAccount.Balance.ToString() + "</YJJYE0>");  //余额
                    xmlStr.Append("<CGJYSJ>" + prepayIdsOutModel.CreateTime.ToString("yyyy-MM-dd HH:mm:ss") + "</CGJYSJ>"); //交易时间
                    xmlStr.Append("<PJH000>" + prepayIdsOutModel.PrepayCode.ToString() + "</PJH000>");  //票据号
                    xmlStr.Append("<PJXH00></PJXH00>");  //票据序号
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", outModel.errMessage));
                    xmlStr.Append("<resultlist><result>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist><result>");
            }
            // The log entry that follows uses the method name "AddOutPatient", so log rows for
            // both creation variants carry the same name.
            xmlStr.Append("</result></resultlist></response>");
            //添加日志
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "AddOutPatient", "新建患者信息");

            return xmlStr.ToString();
        }




        /// <summary>
        /// 自助补卡
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string ReissuePatCard(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            BankHisOutParam outModel = new BankHisOutParam();
            try
            {
                xmlDoc_in.LoadXml(xml);
                //入参参数
                string una_patCode = xmlDoc_in.SelectSingleNode("/request/REPLACEMENTPATCARDNO").InnerText;  //待补辅助卡挂失的补卡编号
                string c_type = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型：0.IC卡, 1.身份证, 2.条码卡
                // An empty CTYPE0 becomes -1, and "2" becomes 2. Non-numeric text throws and fails
                // the request.
                inModel.CardType = (c_type == "") ? -1 : Convert.ToInt32(c_type);
                inModel.outPat = new OutPAT();
                string theOutCardId = xmlDoc_in.SelectSingleNode("/request/OUTCARDID").InnerText;  //卡ID
                // An empty OUTCARDID becomes -1. This id is also used below to find the operator
                // when none is given.
                inModel.outPat.OutCardId = (theOutCardId == "") ? -1 : Convert.ToDecimal(theOutCardId);  //卡ID
                string ty_where = xmlDoc_in.SelectSingleNode("/request/CHANGECARDFROMWHERE").InnerText;  //补卡来源 0.IC卡,1.身份证,2.银联卡,3.年金卡,4.凭身份证信息,5.凭此卡信息,6.中山E通卡,7.预约卡
                string p_patInHosId = xmlDoc_in.SelectSingleNode("/request/PATINHOSID").InnerText;  //住院ID
                // An empty PATINHOSID becomes -1. Otherwise it must parse as a decimal.
                inModel.patInHosId = (p_patInHosId == "") ? -1 : Convert.ToDecimal(p_patInHosId);
                string c_selectCash = xmlDoc_in.SelectSingleNode("/request/SELCASH").InnerText;  //是否使用账户余额补办 1.是,现金 2.是 账户 3.否
                // Only REASON is trimmed before conversion, so " 2 " is read as 2, and blank text
                // is read as -1.
                string t_reason = xmlDoc_in.SelectSingleNode("/request/REASON").InnerText.Trim();  //补卡原因 1.首次 2.挂失丢失 3.挂失发现损坏 4.原卡损坏
                int reason = (t_reason == "") ? -1 : Convert.ToInt32(t_reason);
                // The balance amount stays "0" unless SELCASH is "1". Only then is BLANCEPAY read,
                // and it is passed on as text.
                string m_balancePay = "0";
                if (c_selectCash == "1")
                {
                    m_balancePay = xmlDoc_in.SelectSingleNode("/request/BLANCEPAY").InnerText;  //使用账户余额补办金额
                }
                // The Operator element is optional. If it is missing or empty, the operator is
                // taken from the patient who owns the card, through card, then patient, then
                // CreateOperatorId.
                if (xmlDoc_in.SelectSingleNode("/request/Operator") != null && xmlDoc_in.SelectSingleNode("/request/Operator").InnerText != "")
                {
                    inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/Operator").InnerText;//自助补卡操作用户
                }
                else
                {
                    IOutCardsDAL outCardDal = ClassBuilder.GetInstance().GetClass<IOutCardsDAL>();
                    IOutPatDAL outPatDal = ClassBuilder.GetInstance().GetClass<IOutPatDAL>();
                    //获取卡ID对应的卡信息
                    OutCards outCardOutModel = outCardDal.SelectOutCards(inModel.outPat.OutCardId);
                    if (outCardOutModel == null)
                    {
                        throw new Exception("患者信息不存在");
                    }
                    //根据卡上关联的患者查询 患者来获取操作人ID
                    OutPAT outPatMode = outPatDal.SelectOutPat(outCardOutModel.OutPatId, 0);
                    if (outPatMode == null)
                    {
                        throw new Exception("患者信息不存在");
                    }
                    // The patient's creating operator becomes the acting user for the reissue and
                    // for the log.
                    inModel.UserSysId = outPatMode.CreateOperatorId;////当前操作用户
                }
                ISystemUserDAL userDal = ClassBuilder.GetInstance().GetClass<ISystemUserDAL>();
                // Whichever id was chosen must exist as a system user. Otherwise the request fails
                // before the reissue call.
                SystemUser userModel = userDal.SelectSystemUserById(inModel.UserSysId);
                if (userModel == null)
                {
                    throw new Exception("入参Operator不正确或患者的创建人不正确");
                }

                string invoiceIdList = "";
                decimal newCardId = 0;
                // The service fills invoiceIdList and newCardId through ref. They start as "" and
                // 0 and are sent back only on success.
                outModel = IBankHis.ReissuePatCard(inModel, una_patCode, c_selectCash, m_balancePay, ty_where, reason, ref invoiceIdList, ref newCardId);
                if (outModel.result == "1")
                {
                    xmlStr.Append(GetBackXmlHeader("1", ""));
                    xmlStr.Append("<resultlist><result>");
                    // textCode echoes the service result, which is always "1" on this branch.
                    xmlStr.Append("<textCode>" + outModel.result + "</textCode>");
                    xmlStr.Append("<invoiceIdList>" + invoiceIdList + "</invoiceIdList>");
                    xmlStr.Append("<newCardId>" + newCardId.ToString() + "</newCardId>");
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", outModel.errMessage));
                    xmlStr.Append("<resultlist><result>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist><result>");
            }
            xmlStr.Append("</result></resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "ReissuePatCard", "患者银医自助补卡");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 换卡
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string ChangeOutCardNo(string xml)
        {
            #region 参数定义
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            // This method uses a plain string for the operator instead of the request entity. Its
            // value stays "-1" in the log if the request fails before an operator is found.
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            // Replies here use a bare <root> element with result, msg, invoiceIdList and
            // newCardId. There is no XML declaration and no GetBackXmlHeader, and result is "1"
            // for success and "0" for failure.
            xmlStr.Append("<root>");
            string userSysId="-1";
            #endregion

            try
            {
                //调用银医修改接口入参
                xmlDoc_in.LoadXml(xml);

                // Element names in this method are PascalCase, such as NewOutCardNo and
                // OldOutCardId. The other methods use short upper-case names.
                string newOutCardNo = xmlDoc_in.SelectSingleNode("/request/NewOutCardNo").InnerText; //新的门诊卡号
                string newCardType = xmlDoc_in.SelectSingleNode("/request/NewCardType").InnerText; //卡类型：0.IC卡, 1.身份证, 2.条码卡
                // An empty NewCardType becomes -1. Otherwise it must be an integer.
                int cardType = (newCardType == "") ? -1 : Convert.ToInt32(newCardType);
                string oldOutCardId = xmlDoc_in.SelectSingleNode("/request/OldOutCardId").InnerText;  //卡ID
                // An empty OldOutCardId becomes -1. The same id drives the operator fallback
                // below.
                decimal outCardId = (oldOutCardId == "") ? -1 : Convert.ToDecimal(oldOutCardId);  // oldOutCardId ：被换卡的卡ID （外键）根据此卡ID查询原来卡的信息 
                string selectCash = xmlDoc_in.SelectSingleNode("/request/SelCash").InnerText;  //是否使用账户余额补办 1.是,现金 2.是 账户 3.否
             
                string t_reason = xmlDoc_in.SelectSingleNode("/request/Reason").InnerText.Trim();  //补卡原因 1.首次 2.挂失丢失 3.挂失发现损坏 4.原卡损坏
                int reason = (t_reason == "") ? -1 : Convert.ToInt32(t_reason);
                // PaymentMethod is trimmed and passed through as text without checking.
                string paymentMethod = xmlDoc_in.SelectSingleNode("/request/PaymentMethod").InnerText.Trim();  //支付方式
                string m_balancePay = "0";
                // BlancePay is read only when SelCash is "1". Otherwise "0" is sent.
                if (selectCash == "1")
                { 
                    m_balancePay = xmlDoc_in.SelectSingleNode("/request/BlancePay").InnerText;  //使用账户余额补办金额
                }
                // Same operator rule as ReissuePatCard: use the Operator element, or fall back to
                // the creator of the patient who owns the old card.
                if (xmlDoc_in.SelectSingleNode("/request/Operator") != null && xmlDoc_in.SelectSingleNode("/request/Operator").InnerText != "")
                {
                    userSysId = xmlDoc_in.SelectSingleNode("/request/Operator").InnerText;//自助换卡操作用户
                }
                else
                {
                    IOutCardsDAL outCardDal = ClassBuilder.GetInstance().GetClass<IOutCardsDAL>();
                    IOutPatDAL outPatDal = ClassBuilder.GetInstance().GetClass<IOutPatDAL>();
                    //获取卡ID对应的卡信息
                    OutCards outCardOutModel = outCardDal.SelectOutCards(outCardId);
                    if (outCardOutModel == null)
                    {
                        throw new Exception("患者信息不存在");
                    }
                    //根据卡上关联的患者查询 患者来获取操作人ID
                    OutPAT outPatMode = outPatDal.SelectOutPat(outCardOutModel.OutPatId, 0);
                    if (outPatMode == null)
                    {
                        throw new Exception("患者信息不存在");
                    }
                    userSysId = outPatMode.CreateOperatorId;////当前操作用户
                }
                ISystemUserDAL userDal = ClassBuilder.GetInstance().GetClass<ISystemUserDAL>();
                // A user id not found among system users fails the request before any change is
                // made.
                SystemUser userModel = userDal.SelectSystemUserById(userSysId);
                if (userModel == null)
                {
                    throw new Exception("入参Operator不正确或患者的创建人不正确");
                }

                string invoiceIdList = "";
                decimal newOutCatId = 0;
                // The service returns "ok" on success and error text otherwise. It fills the
                // invoice list and new card id through ref.
                string errReuslt = IBankHis.ChangeOutCardNo(userSysId, newOutCardNo, cardType, outCardId, selectCash, m_balancePay, paymentMethod, reason, ref invoiceIdList, ref newOutCatId); //支持使用余额 换卡
                // A failure still echoes invoiceIdList and newCardId, so the caller sees whatever
                // the service set before it reported the error.
                if (errReuslt != "ok")
                {
                    xmlStr.Append("<result>0</result>");
                    xmlStr.Append("<msg>" + errReuslt + "</msg>");
                    xmlStr.Append("<invoiceIdList>" + invoiceIdList + "</invoiceIdList>");
                    xmlStr.Append("<newCardId>" + newOutCatId.ToString() + "</newCardId>"); //换卡操作以后的 卡ID
                }
                else
                {
                    xmlStr.Append("<result>1</result>");
                    xmlStr.Append("<msg>换卡成功</msg>");
                    xmlStr.Append("<invoiceIdList>" + invoiceIdList + "</invoiceIdList>");
                    xmlStr.Append("<newCardId>" + newOutCatId.ToString() + "</newCardId>"); //换卡操作以后的 卡ID
                }
            }
            catch (Exception ex)
            {
                // Before any exception only "<root>" is in the buffer, so appending the failure
                // fields needs no Clear. The new card id is sent empty.
                xmlStr.Append("<result>0</result>");
                xmlStr.Append("<msg>换卡失败：" + ex.Message + "</msg>");
                xmlStr.Append("<invoiceIdList></invoiceIdList>");
                xmlStr.Append("<newCardId></newCardId>"); //换卡操作以后的 卡ID
            }
            // Closes the root on every path, including the catch.
            xmlStr.Append("</root>");
            //添加日志
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), userSysId, "ChangeOutCardNo", "患者银医自助换卡");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 充值
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string ExecCardRecharge(string xml)
        {
            #region 参数定义
            // These locals are filled per recharge type below. The defaults apply whenever an
            // optional element is missing.
            string RechargeType = "-1"; //充值方式 0-现金  1-银行卡  2-微信  3-支付宝
            string cardNo = "";//充值卡号
            decimal CZJE = 0;
            // This business number keys the duplicate check, the settle record and the later
            // prepayment lookup.
            string businessNo = "";  //业务流水号
            string CZSJ = "1900-01-01 00:00:00";//银行刷卡时间
            string POSID = "";
            // "-1" never matches a real PAY_TYPE_ID, so a missing PayTypeId sends the request to
            // the fallback mapping in ExchangeOutPrePay.
            string PayType = "-1";  //支付方式的ID
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            //调用银医修改接口入参
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            //调用公共方法入参
            StandardInterfaceEntity inModelStandard = new StandardInterfaceEntity();
            BankHisOutParam outModel = new BankHisOutParam();
            DataSet Flows = null;
            bool flagIssetFlows = false;
            // Declared outside the try because both the charge block and the result block below
            // use it.
            OutPAT patModel = null;
            #endregion

            try
            {
                #region 充值
                XmlDocument xmlDoc_in = new XmlDocument();
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 1-身份证 2-院内诊疗卡
                // Only the hospital card is accepted. Other values stop the request before any
                // record is written.
                if (cardType != "2")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; ; //卡号
                RechargeType = xmlDoc_in.SelectSingleNode("/request/RechargeType").InnerText; //充值方式 0-现金  1-银行卡  2-微信  3-支付宝
                // Modes "0", "2" and any other value read CZJE00 and an optional YHLSH0. Mode "1"
                // (bank card) also needs YHKH00 and YHLSH0, and a missing one fails the request.
                switch (RechargeType)
                {
                    case "0":
                        cardNo = "";
                        CZJE = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/request/CZJE00").InnerText);//充值金额
                        try
                        {
                            // A missing or empty YHLSH0 is replaced by UserSysId plus a 14-digit
                            // timestamp. For example, terminal "105" becomes "105" followed by the
                            // time to the second. Two such top-ups for the same patient within one
                            // second share a number, and the second is answered as a duplicate.
                            businessNo = (xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText == "") ? inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss") : xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText;
                        }
                        catch
                        {
                            businessNo = inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    case "1":
                        cardNo = xmlDoc_in.SelectSingleNode("/request/YHKH00").InnerText;
                        CZJE = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/request/CZJE00").InnerText);//充值金额
                        // Read without a fallback, so a bank-card request without YHLSH0 goes to
                        // the outer catch.
                        businessNo = xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText;
                        try
                        {
                            CZSJ = xmlDoc_in.SelectSingleNode("/request/JYRQ00").InnerText + " " + xmlDoc_in.SelectSingleNode("/request/JYSJ00").InnerText;
                            if (CZSJ != "")
                            {
                                CZSJ = DateTime.Now.ToString();
                            }
                        }
                        catch
                        {
                            CZSJ = "1900-01-01 00:00:00";
                        }
                        try
                        {
                            // POSID is optional. When present it is stored in the settle record.
                            POSID = xmlDoc_in.SelectSingleNode("/request/POSID").InnerText;
                        }
                        catch
                        {
                            POSID = "";
                        }
                        break;
                    case "2":
                        cardNo = "";
                        CZJE = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/request/CZJE00").InnerText);  //充值金额
                        try
                        {
                            businessNo = (xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText == "") ? inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss") : xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText;
                        }
                        catch
                        {
                            businessNo = inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    default:
                        cardNo = "";
                        CZJE = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/request/CZJE00").InnerText);  //充值金额
                        try
                        {
                            businessNo = (xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText == "") ? inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss") : xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText;
                        }
                        catch
                        {
                            businessNo = inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                }
                try
                {
                    // PayTypeId is optional. A missing node leaves "-1".
                    PayType = xmlDoc_in.SelectSingleNode("/request/PayTypeId").InnerText;
                }
                catch 
                {
                    PayType = "-1";
                }
                IDictListDAL dictBll = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
                DataSet dataSetItems = new DataSet();
                // Loads the pay types registered for the sys usage id equal to RechargeType. A
                // non-numeric RechargeType throws here.
                dataSetItems = dictBll.SelectAllPaytypeBysysUsageId(Convert.ToInt32(RechargeType));
                int flagPayTypeToItems = 0; //0表示没有此支付方式 1表示存在此支付方式
                if (dataSetItems != null && dataSetItems.Tables.Count > 0)
                {
                    DataTable items = dataSetItems.Tables[0];
                    // Counts rows whose PAY_TYPE_ID text equals PayType. Any count above zero
                    // means the caller's pay type is allowed for this recharge type.
                    for (int i = 0; i < dataSetItems.Tables[0].Rows.Count; i++)
                    {
                        if (items.Rows[i]["PAY_TYPE_ID"].ToString() == PayType) //存在这个支付方式
                        {
                            flagPayTypeToItems += 1;
                        }
                    }
                }

                //解析出支付参数
                OutPrepayPaymentRecord payModelTsc = new OutPrepayPaymentRecord();
                // An allowed PayTypeId is used as given. Otherwise one is derived from
                // RechargeType. For example, RechargeType "2" with no PayTypeId gets
                // SelectAllPaytype(14) through ExchangeOutPrePay.
                if (flagPayTypeToItems > 0)
                {
                    payModelTsc = NewExchangeOutPrePay(RechargeType, cardNo, CZJE, businessNo, PayType);
                }
                else
                {
                    payModelTsc = ExchangeOutPrePay(RechargeType, cardNo, CZJE, businessNo);
                }
                // -1 is the value ExchangeOutPrePay gives when it cannot resolve a pay type, so
                // the request stops before touching the account.
                if (payModelTsc.PayTypeId == -1)
                {
                    throw new Exception("没有此支付方式");
                }
                inModel.payModelList.Add(payModelTsc);

                //记录充值流水记录（每次开始充值之前调用）======================================================
                try
                {
                    // Order matters here. First find the patient, then reject a repeated business
                    // number, then write a pending settle record, and only then charge. The record
                    // therefore exists even if the charge call fails.
                    patModel = inModelStandard.GetOutPatInfo(inModel);
                    Flows = IBankHis.SelectBanSettleRecord(patModel.OutPatId, businessNo);
                    // A business number already recorded for this patient returns status "0" with
                    // the earlier SETTLE_CODE as PJH000. This return leaves the method before the
                    // service log at the end.
                    if (Flows != null && Flows.Tables[0].Rows.Count > 0)
                    {
                        string showOutSettleCode = Flows.Tables[0].Rows[0]["SETTLE_CODE"].ToString();
                        xmlStr.Append(GetBackXmlHeader("0", "该流水号已存在交易记录，请查对！"));
                        xmlStr.Append("<resultlist><result>");
                        xmlStr.Append("<PJH000>" + showOutSettleCode + "</PJH000>");  //票据号
                        xmlStr.Append("</result></resultlist></response>");
                        return xmlStr.ToString();
                    }
                    // The pending record is written with amount 0. It is later updated with the
                    // amount and prepayment id, or marked as failed, by the result block.
                    inModelStandard.AddBanSettleRecord(patModel.OutPatId, cardNo, 0,
                        businessNo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), POSID, "ExecCardRecharge", "1", "-1", Convert.ToInt32("1"), "");

                    //调用充值接口开始充值操作（ 记录充值流水记录）
                    outModel = IBankHis.ExecCardRecharge(inModel);
                }
                catch (Exception)
                {
                    // A failure in this block is only logged, here with the reply so far, and the
                    // method goes on to check the stored prepayment. If the patient lookup itself
                    // failed, patModel is null and the next step throws into the outer catch.
                    IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "ExecCardRecharge", "门诊卡充值");
                }
                #endregion
                #region 充值结果获取
                //门诊充值 之后 查询结果----------------------------
                flagIssetFlows = inModelStandard.IsExistPrepayRecord(patModel.OutPatId, businessNo, Convert.ToInt32("1"));
                DataSet preInfo = null;
                if (flagIssetFlows)
                {
                    try
                    {
                        //调用银医方式获取
                        preInfo = IBankHis.QueryPrepayRecord(inModel, businessNo, Convert.ToInt32("1")); //查询预交金信息；1为门诊
                        if (preInfo != null && preInfo.Tables[0].Rows.Count > 0)
                        {
                            xmlStr.Append(GetBackXmlHeader("1", ""));
                            xmlStr.Append("<resultlist><result>");
                            xmlStr.Append("<YJJYE0>" + preInfo.Tables[0].Rows[0]["BALANCE"].ToString() + "</YJJYE0>");  //余额
                            xmlStr.Append("<CGJYSJ>" + preInfo.Tables[0].Rows[0]["CREATE_TIME"].ToString() + "</CGJYSJ>"); //交易时间
                            xmlStr.Append("<PJH000>" + preInfo.Tables[0].Rows[0]["PREPAY_CODE"].ToString() + "</PJH000>");  //票据号
                            xmlStr.Append("<PJXH00></PJXH00>");  //票据序号
                        }
                        // This runs even when the query returned no rows, so indexing the first
                        // row then throws. Nothing has been appended yet in that case, and the
                        // catch builds the reply instead.
                        inModelStandard.UpdateBanSettleRecord(patModel.OutPatId, cardNo, CZJE, businessNo,
                            preInfo.Tables[0].Rows[0]["OUT_PREPAY_ID"].ToString(), Convert.ToInt32("2"),
                            preInfo.Tables[0].Rows[0]["PREPAY_CODE"].ToString());
                    }
                    catch (Exception)
                    {
                        // Fallback when the stored row could not be read. If nothing is written
                        // yet and the charge reported "1", the reply is rebuilt from a fresh
                        // patient lookup and the prepayment id on the payment object, and the
                        // settle record is completed.
                        if (xmlStr.Length == 0 && outModel.result == "1")
                        {
                            xmlStr.Append(GetBackXmlHeader("1", outModel.errMessage));
                            //调用查询余额习惯是查询信息和余额一起查询 而不是用充值是返回的信息 为了确保以后充值能够正常返回余额
                            BankHisOutParam queryResult = IBankHis.GetOutPatInfo(inModel);
                            inModel.outPatId = queryResult.outPat.OutPatId;
                            OutPrepayRecord prepayIdsOutModel = IBankHis.GetPrepayRecordById(inModel.payModelList[0].OutPrepayId);//获取此次充值返回的对象
                            xmlStr.Append("<resultlist><result>");
                            xmlStr.Append("<YJJYE0>" + queryResult.patAccount.Balance.ToString() + "</YJJYE0>");  //余额
                            xmlStr.Append("<CGJYSJ>" + prepayIdsOutModel.CreateTime.ToString("yyyy-MM-dd HH:mm:ss") + "</CGJYSJ>"); //交易时间
                            xmlStr.Append("<PJH000>" + prepayIdsOutModel.PrepayCode.ToString() + "</PJH000>");  //票据号
                            xmlStr.Append("<PJXH00></PJXH00>");  //票据序号
                            inModelStandard.UpdateBanSettleRecord(patModel.OutPatId, cardNo, CZJE, businessNo,
                            inModel.payModelList[0].OutPrepayId.ToString(), Convert.ToInt32("2"),
                            prepayIdsOutModel.PrepayCode.ToString());
                        }
                        else if (xmlStr.Length == 0)
                        {
                            xmlStr.Append(GetBackXmlHeader("2", outModel.errMessage));
                            xmlStr.Append("<resultlist><result>");
                            inModelStandard.UpdateBanSettleRecord(patModel.OutPatId, cardNo, 0, businessNo,
                            "", Convert.ToInt32("3"), "");
                        }

                    }
                    // Appended once, after any of the branches above. A body that threw partway
                    // through keeps what was written, and only the closing is added.
                    xmlStr.Append("</result></resultlist></response>");
                }
                else
                {
                    // No prepayment row exists for the business number, so the top-up is reported
                    // as failed and the pending settle record is marked failed.
                    xmlStr.Append(GetBackXmlHeader("2", "程序异常，充值失败！"));
                    xmlStr.Append("<resultlist><result></result></resultlist></response>");
                    inModelStandard.UpdateBanSettleRecord(patModel.OutPatId, cardNo, 0, businessNo,
                        "", Convert.ToInt32("3"), "");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Only reached for failures outside the inner try, such as parsing, the pay type
                // check or the existence check. The buffer is cleared so a partial body is
                // dropped.
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", ex.Message));
                xmlStr.Append("<resultlist><result></result></resultlist></response>");
            }
            // Logs the finished reply. After a failed charge block the request is logged twice,
            // once above and once here.
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "ExecCardRecharge", "门诊卡充值");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 住院收费
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string ZYAddDeposit(string xml)
        {
            #region 参数定义
            string RechargeType = "-1"; //充值方式 0-现金  1-银行卡  2-微信  3-支付宝
            string cardNo = "";//充值卡号
            decimal CZJE = 0;  //充值金额
            string businessNo = "";  //业务流水号
            string CZSJ = "1900-01-01 00:00:00";//银行刷卡时间
            string POSID = "";
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            BankHisOutParam bankHisPreModel = new BankHisOutParam();
            DataSet Flows = null;
            bool flagIssetFlows = false;
            #endregion

            try
            {
                //调用银医修改接口入参
                xmlDoc_in.LoadXml(xml);
                // There is no card-type check here. The stay is found by the HosNo element alone.
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                inModel.PatInHosCode = xmlDoc_in.SelectSingleNode("/request/HosNo").InnerText; //新增住院号
                RechargeType = xmlDoc_in.SelectSingleNode("/request/RechargeType").InnerText; //充值方式 0-现金  1-银行卡  2-微信  3-支付宝
                // Read before the mode switch, so every recharge type needs CZJE00.
                CZJE = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/request/CZJE00").InnerText);  //充值金额
                switch (RechargeType)
                {
                    // The cash path reads JYLSH0, while mode "2" and the default read YHLSH0. Each
                    // element falls back to UserSysId plus a timestamp when it is missing or
                    // empty.
                    case "0":
                        cardNo = "";
                        try
                        {
                            businessNo = (xmlDoc_in.SelectSingleNode("/request/JYLSH0").InnerText == "") ? inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss") : xmlDoc_in.SelectSingleNode("/request/JYLSH0").InnerText;
                        }
                        catch
                        {
                            businessNo = inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    case "1":
                        cardNo = xmlDoc_in.SelectSingleNode("/request/YHKH00").InnerText;
                        // The bank-card path needs JYLSH0 with no fallback. A missing one fails
                        // the request.
                        businessNo = xmlDoc_in.SelectSingleNode("/request/JYLSH0").InnerText;
                        try
                        {
                            CZSJ = xmlDoc_in.SelectSingleNode("/request/JYRQ00").InnerText + " " + xmlDoc_in.SelectSingleNode("/request/JYSJ00").InnerText;
                            if (CZSJ != "")
                            {
                                CZSJ = DateTime.Now.ToString();
                            }
                        }
                        catch
                        {
                            CZSJ = "1900-01-01 00:00:00";
                        }
                        try
                        {
                            // The terminal id comes from YHZDH0 here, a different element from the
                            // POSID used in ExecCardRecharge.
                            POSID = xmlDoc_in.SelectSingleNode("/request/YHZDH0").InnerText;
                        }
                        catch
                        {
                            POSID = "";
                        }
                        break;
                    case "2":
                        cardNo = "";
                        try
                        {
                            businessNo = (xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText == "") ? inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss") : xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText;
                        }
                        catch
                        {
                            businessNo = inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    default:
                        cardNo = "";
                        try
                        {
                            businessNo = (xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText == "") ? inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss") : xmlDoc_in.SelectSingleNode("/request/YHLSH0").InnerText;
                        }
                        catch
                        {
                            businessNo = inModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                }
                // Finds the stay by its code. patInHosModel supplies the stay and patient ids used
                // below. If it is missing, the next lines throw and the request fails.
                bankHisPreModel = IBankHis.GetPatInHosModelbyPatInHosCode(inModel);  //根据住院号（住院患者唯一标识）查询住院信息
                inModel.PrepayPara.PrepayRecordModel = new PrepayRecord();  //实例化预交金对象
                inModel.PrepayPara.PrepayRecordModel.Amount = CZJE;  //充值金额
                inModel.PrepayPara.PrepayRecordModel.CasherId = inModel.UserSysId;  //操作用户ID
                inModel.PrepayPara.PrepayRecordModel.PatInHosId = bankHisPreModel.patInHosModel.PatInHosId;  //住院ID
                inModel.PrepayPara.PrepayRecordModel.InPatId = bankHisPreModel.patInHosModel.InPatId; //患者ID
                inModel.PrepayPara.PrepayRecordModel.IsSettle = false;  //false为预交 true为结算
                inModel.PrepayPara.PrepayRecordModel.OrderNo = 10; //OrderNo预交编码为1开头的10位数字
                inModel.PrepayPara.PrepayRecordModel.PrepayIdBack = -1;  //预交退更新为新的ID
                inModel.PrepayPara.PrepayRecordModel.PrepayType = 2;  //预交类型：0.住院登记预交 1.门诊预交 2.住院预交
                inModel.PrepayPara.PrepayRecordModel.SettleId = -1;  //SETTLE_ID外键
                inModel.PrepayPara.PrepayRecordModel.TallySerial = -1;  //对账流水
                inModel.PrepayPara.PrepayRecordModel.PrepayCode = "";
                //银医返回的支付方式
                OutPrepayPaymentRecord payModelBank = ExchangeOutPrePay(RechargeType, cardNo, CZJE, businessNo);
                if (payModelBank.PayTypeId == -1)
                {
                    throw new Exception("没有此支付方式");
                }
                // The inpatient payment record copies the amount, business number and card number.
                // The resolved pay type comes from payModelBank.
                PrepayPaymentRecord payModelTsc = new PrepayPaymentRecord(); //TSC中的支付方式
                payModelTsc.Amount = CZJE;  //支付方式金额
                payModelTsc.BusinessNo = businessNo; //业务流水号
                payModelTsc.CardCode = cardNo; //卡号
                payModelTsc.PayTypeId = payModelBank.PayTypeId; //银行返回的支付方式
                inModel.PrepayPara.PrepayPaymentRecordList.Add(payModelTsc);

                //记录充值流水记录（每次开始充值之前调用）======================================================
                //获取 Patient_ID 住院Id
                try
                {
                    // The duplicate check is keyed on the stay id and the business number. A hit
                    // returns status "0" with the earlier SETTLE_CODE and skips the final log.
                    Flows = IBankHis.SelectBanSettleRecord(bankHisPreModel.patInHosModel.PatInHosId, businessNo);
                    if (Flows != null && Flows.Tables[0].Rows.Count > 0)
                    {
                        string showOutSettleCode = Flows.Tables[0].Rows[0]["SETTLE_CODE"].ToString();
                        xmlStr.Append(GetBackXmlHeader("0", "该流水号已存在交易记录，请查对！"));
                        xmlStr.Append("<resultlist><result>");
                        xmlStr.Append("<PJH000>" + showOutSettleCode + "</PJH000>");  //票据号
                        xmlStr.Append("</result></resultlist></response>");
                        return xmlStr.ToString();
                    }
                    // Same pending-record step as the outpatient top-up, keyed on the stay id with
                    // amount 0. It must come before DoInPrepay so a failed call still leaves a
                    // record.
                    IBankHis.AddBanSettleRecord(bankHisPreModel.patInHosModel.PatInHosId, cardNo, 0,
                        businessNo, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "ZYAddDeposit", "3", "-1", Convert.ToInt32("1"), "");

                    // Replaces the stay lookup result. If an exception happens before this line,
                    // bankHisPreModel still holds the lookup, and the fallback below reads its
                    // result and errMessage.
                    bankHisPreModel = IBankHis.DoInPrepay(inModel);
                }
                catch (Exception)
                {
                    //发生异常 充值没办法确定是否已经是充值成功了 
                    IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "ZYAddDeposit", "预交金充值");
                }


                //住院充值 之后 查询结果----------------------------
                flagIssetFlows = IBankHis.IsExistPrepayRecord(inModel.PrepayPara.PrepayRecordModel.PatInHosId, businessNo, 0); //1为门诊 0为住院
                DataSet preInfo = null; //获取此次充值返回的对象
                if (flagIssetFlows)
                {
                    try
                    {
                        // YJJYE0 is filled from TOTAL_PREPAY of the first row. This branch closes
                        // its own result element because the shared closing only adds resultlist
                        // and response.
                        preInfo = IBankHis.QueryPrepayRecord(inModel, businessNo, 0); //查询预交金信息；1为门诊 0为住院
                        if (preInfo != null && preInfo.Tables[0].Rows.Count > 0)
                        {
                            xmlStr.Append(GetBackXmlHeader("1", bankHisPreModel.errMessage));
                            xmlStr.Append("<resultlist><result>");
                            xmlStr.Append("<YJJYE0>" + preInfo.Tables[0].Rows[0]["TOTAL_PREPAY"].ToString() + "</YJJYE0>");  //余额
                            xmlStr.Append("<CGJYSJ>" + preInfo.Tables[0].Rows[0]["CREATE_TIME"].ToString() + "</CGJYSJ>"); //交易时间
                            xmlStr.Append("<PJH000>" + preInfo.Tables[0].Rows[0]["PREPAY_CODE"].ToString() + "</PJH000></result>");  //票据号;
                        }
                        // Runs even when preInfo is empty, in which case the indexing throws and
                        // the catch builds the reply from bankHisPreModel.
                        IBankHis.UpdateBanSettleRecord(inModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, payModelTsc.Amount, businessNo,
                            preInfo.Tables[0].Rows[0]["PREPAY_ID"].ToString(), Convert.ToInt32("2"),
                            preInfo.Tables[0].Rows[0]["PREPAY_CODE"].ToString());
                    }
                    catch (Exception)
                    {
                        // A service result of "0" turns into a failure reply and a failed settle
                        // record, even though a prepayment row was found to exist.
                        if (bankHisPreModel.result == "0")
                        {
                            xmlStr.Append(GetBackXmlHeader("2", "预交金充值失败：" + bankHisPreModel.errMessage));
                            xmlStr.Append("<resultlist>");
                            IBankHis.UpdateBanSettleRecord(inModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, 0, businessNo,
                            "", Convert.ToInt32("3"), "");
                        }
                        else if (xmlStr.Length == 0)
                        {
                            xmlStr.Append(GetBackXmlHeader("1", bankHisPreModel.errMessage));
                            xmlStr.Append("<resultlist><result>");
                            xmlStr.Append("<YJJYE0>" + bankHisPreModel.Blance.ToString() + "</YJJYE0>");  //余额
                            xmlStr.Append("<CGJYSJ>" + bankHisPreModel.createTime.ToString("yyyy-MM-dd HH:mm:ss") + "</CGJYSJ>"); //交易时间
                            xmlStr.Append("<PJH000>" + bankHisPreModel.businessNo + "</PJH000></result>");  //票据号;
                            string preId = "";
                            if (preInfo != null && preInfo.Tables[0].Rows.Count > 0)
                            {
                                preId = preInfo.Tables[0].Rows[0]["PREPAY_ID"].ToString();
                            }
                            else
                            {
                                preId = "";
                            }
                            IBankHis.UpdateBanSettleRecord(inModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, payModelTsc.Amount, businessNo,
                            preId, Convert.ToInt32("2"),
                            bankHisPreModel.businessNo);
                        }
                    }
                }
                else
                {
                    // No prepayment row for this business number, so the top-up is reported as
                    // failed and the pending record is marked failed.
                    xmlStr.Append(GetBackXmlHeader("2", "预交金充值失败：" + bankHisPreModel.errMessage));
                    xmlStr.Append("<resultlist>");
                    IBankHis.UpdateBanSettleRecord(inModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, 0, businessNo,
                        "", Convert.ToInt32("3"), "");
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner try, such as parsing or the stay lookup, clear the
                // buffer and answer with status "2" prefixed by "参数异常:".
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数异常:" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            // Closes resultlist and response. Every branch above leaves exactly a resultlist open,
            // with any result already closed.
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "ZYAddDeposit", "住院账户预交金充值");

            return xmlStr.ToString();
        }

        /// <summary>
        /// 查询门诊消费记录列表
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string QueryOutPatFeeRecord(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            BankHisOutParam bankHisOutModel = new BankHisOutParam();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 1-身份证 2-院内诊疗卡
                if (cardType != "2")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //卡号 三者都需要(卡号 与 filterC(按卡号过滤): 2-门诊卡过滤)
                // An empty PATID0 becomes -1. Other text must parse as a decimal, and a missing
                // element fails the request.
                if (xmlDoc_in.SelectSingleNode("/request/PATID0").InnerText != "")
                {
                    inModel.outPatId = decimal.Parse(xmlDoc_in.SelectSingleNode("/request/PATID0").InnerText); //患者ID 与 filterC(按患者ID过滤): 1-患者ID过滤

                }
                else
                {
                    inModel.outPatId = -1;
                }
                inModel.beginDate = xmlDoc_in.SelectSingleNode("/request/KSRQI0").InnerText; //开始日期
                inModel.endDate = xmlDoc_in.SelectSingleNode("/request/JZRQI0").InnerText; //结束日期

                // Checks the patient first. A result other than "1" returns its errMessage with an
                // empty list.
                bankHisOutModel = IBankHis.GetOutPatModeById(inModel);
                if (bankHisOutModel.result == "1")
                {
                    //获取数据列表
                    DataSet invoiceMainDs = IBankHis.GetInvoiceMainByWhere(inModel);
                    // No invoices at all is reported as status "1" with "没有费用记录", not as an error.
                    if (invoiceMainDs == null || invoiceMainDs.Tables[0].Rows.Count == 0)
                    {
                        xmlStr.Append(GetBackXmlHeader("1", "没有费用记录"));
                        xmlStr.Append("<resultlist>");
                    }
                    else
                    {
                        xmlStr.Append(GetBackXmlHeader("1", bankHisOutModel.errMessage));
                        xmlStr.Append("<resultlist>");
                        for (int i = 0; i < invoiceMainDs.Tables[0].Rows.Count; i++)
                        {
                            // The date range is applied here, per row, from the start of KSRQI0 to
                            // one second before the day after JZRQI0. With both set to the same
                            // day, rows from 00:00:00 to 23:59:59 pass. A CREATE_TIME with a
                            // fraction after 23:59:59 is left out.
                            if (Convert.ToDateTime(invoiceMainDs.Tables[0].Rows[i]["CREATE_TIME"]) >= Convert.ToDateTime(inModel.beginDate)
                                && Convert.ToDateTime(invoiceMainDs.Tables[0].Rows[i]["CREATE_TIME"]) <= Convert.ToDateTime(inModel.endDate).AddDays(1).AddSeconds(-1))
                            {
                                // SFLSH0 carries INVOICE_CODE and DJLSH0 carries INVOICE_ID. The
                                // DJLSH0 value is what QueryOutPatFeeDetailRecord parses as a
                                // decimal id.
                                xmlStr.Append("<result><SFLSH0>" + invoiceMainDs.Tables[0].Rows[i]["INVOICE_CODE"].ToString()
                                    + "</SFLSH0><DJLSH0>" + invoiceMainDs.Tables[0].Rows[i]["INVOICE_ID"].ToString() + "</DJLSH0>");
                                xmlStr.Append("<MZLSH0></MZLSH0>");
                                // MZLSH0 is always empty. CARDNO echoes the request card number,
                                // and XMING0 comes from the patient lookup.
                                xmlStr.Append("<CARDNO>" + inModel.OutPatCode + "</CARDNO><XMING0>" + bankHisOutModel.outPat.PatName + "</XMING0>");
                                // DBNull in MED_INSURANCE_AMOUNT, GET_AMOUNT or AMOUNT makes
                                // Convert.ToDecimal throw. That fails the whole list, not just the
                                // row.
                                xmlStr.Append("<ZHZFE0>" + Convert.ToDecimal(invoiceMainDs.Tables[0].Rows[i]["MED_INSURANCE_AMOUNT"]).ToString() + "</ZHZFE0>");
                                xmlStr.Append("<JJZFE0></JJZFE0>");
                                xmlStr.Append("<GRZFE0>" + Convert.ToDecimal(invoiceMainDs.Tables[0].Rows[i]["GET_AMOUNT"]).ToString() + "</GRZFE0>");
                                xmlStr.Append("<BCFYZE>" + Convert.ToDecimal(invoiceMainDs.Tables[0].Rows[i]["AMOUNT"]).ToString() + "</BCFYZE>");
                                // Only the date is sent, as yyyyMMdd. The time of day is dropped.
                                xmlStr.Append("<JSSFRQ>" + Convert.ToDateTime(invoiceMainDs.Tables[0].Rows[i]["CREATE_TIME"]).ToString("yyyyMMdd") + "</JSSFRQ>");
                                xmlStr.Append("<PDXX00></PDXX00></result>");
                            }
                        }
                    }

                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", bankHisOutModel.errMessage));
                    xmlStr.Append("<resultlist>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "QueryOutPatFeeRecord", "查询门诊消费记录");
            return xmlStr.ToString();
        }


        /// <summary>
        /// 查询门诊消费记录明细
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string QueryOutPatFeeDetailRecord(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            BankHisOutParam bankHisOutModel = new BankHisOutParam();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                xmlDoc_in.LoadXml(xml);
                // No card-type check is made here. The lookup goes by invoice id.
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)
                inModel.InvoiceCode = xmlDoc_in.SelectSingleNode("/request/SFLSH0").InnerText; //收费流水号  三者选一
                string inMainIds = xmlDoc_in.SelectSingleNode("/request/DJLSH0").InnerText; //门诊处方的ID 多个以数组格式输入  三者选一
                // DJLSH0 is parsed as one decimal into a one-element array. A value holding
                // several ids fails decimal.Parse and the request.
                inModel.invoiceMainIds = new decimal[1];
                inModel.invoiceMainIds[0] = decimal.Parse(inMainIds);

                // An empty result gives status "1" with "没有费用记录" and an empty list.
                DataSet invocieDeaDs = IBankHis.GetInvocieDeaByInvoiceId(inModel);
                if (invocieDeaDs == null || invocieDeaDs.Tables[0].Rows.Count == 0)
                {
                    xmlStr.Append(GetBackXmlHeader("1", "没有费用记录"));
                    xmlStr.Append("<resultlist>");
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("1", ""));
                    xmlStr.Append("<resultlist>");
                    for (int i = 0; i < invocieDeaDs.Tables[0].Rows.Count; i++)
                    {
                        // Each row echoes the request's SFLSH0 and DJLSH0 rather than values from
                        // the row. So every line in one reply shows the same pair.
                        xmlStr.Append("<result><SFLSH0>" + inModel.InvoiceCode + "</SFLSH0>");
                        xmlStr.Append("<DJLSH0>" + inMainIds + "</DJLSH0>");
                        xmlStr.Append("<XMBH00>" + invocieDeaDs.Tables[0].Rows[i]["CHARGE_CODE"].ToString() + "</XMBH00>");
                        xmlStr.Append("<XMMC00>" + invocieDeaDs.Tables[0].Rows[i]["CHARGE_NAME"].ToString() + "</XMMC00>");
                        // XMSPM0 repeats CHARGE_NAME.
                        xmlStr.Append("<XMSPM0>" + invocieDeaDs.Tables[0].Rows[i]["CHARGE_NAME"].ToString() + "</XMSPM0>");
                        xmlStr.Append("<XMDW00>" + invocieDeaDs.Tables[0].Rows[i]["UNIT"].ToString() + "</XMDW00>");
                        // Price, quantity and amount go through Convert.ToDecimal, so DBNull in
                        // any of them fails the whole reply.
                        xmlStr.Append("<XMDJ00>" + Convert.ToDecimal(invocieDeaDs.Tables[0].Rows[i]["PRICE"]).ToString() + "</XMDJ00>");
                        xmlStr.Append("<XMSL00>" + Convert.ToDecimal(invocieDeaDs.Tables[0].Rows[i]["QUANTITY"]).ToString() + "</XMSL00>");
                        xmlStr.Append("<XMJE00>" + Convert.ToDecimal(invocieDeaDs.Tables[0].Rows[i]["AMOUNT"]).ToString() + "</XMJE00>");
                        // SELF_BURDEN_RATIO is sent as stored, in whatever form the query returns
                        // it.
                        xmlStr.Append("<GRZFBL>" + invocieDeaDs.Tables[0].Rows[i]["SELF_BURDEN_RATIO"].ToString() + "</GRZFBL></result>");
                    }
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "QueryOutPatFeeDetailRecord", "查询门诊消费记录明细");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 获取住院清单
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string GetPatInBillRecords(string xml)
        {
            BankHisOutParam bankHisOutModel = new BankHisOutParam();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            XmlDocument xmlDoc_in = new XmlDocument();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            // The settle main list comes from this object. The stay lookup comes from IBankHis.
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            try
            {
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 2-门诊卡 4-住院卡
                if (cardType != "2" && cardType != "4")//门诊卡 与 住院卡
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }

                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)

                switch (cardType)
                {
                    case "2":  //通过门诊卡查询
                        inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //门诊卡号 或者 住院号
                        break;
                    case "4":  //通过住院卡查询
                        inModel.PatInHosCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText;
                        break;
                }
                inModel.beginDate = xmlDoc_in.SelectSingleNode("/request/KSRQI0").InnerText; //开始日期
                inModel.endDate = xmlDoc_in.SelectSingleNode("/request/JZRQI0").InnerText; //结束日期

                //获取数据 PatInHos 为患者的住院对象
                DataSet patInHos = IBankHis.GetPatInHosInfo(inModel);
                // Only a null result is treated as "no stay". A data set with an empty first table
                // goes on to Rows[0] and throws, which gives an error reply.
                if (patInHos == null)
                {
                    xmlStr.Append(GetBackXmlHeader("1", "无患者住院信息"));
                    xmlStr.Append("<resultlist></resultlist></response>");
                }
                else
                {
                    // The first stay row's PAT_IN_HOS_ID becomes the only filter for the settle
                    // list, so only that stay's bills are listed.
                    inModel.patInHosId = Convert.ToDecimal(patInHos.Tables[0].Rows[0]["PAT_IN_HOS_ID"]);
                    //直接将patInHosId 作为了Main数据集的过滤筛选条件 保证了患者的安全性  筛选条件传变量不能传外来参数 否则数据库支持不了
                    DataSet inMain = standardEntity.QueryInPatSettleMainByWhere(inModel);
                    if (inMain != null && inMain.Tables[0].Rows.Count > 0)
                    {
                        // This method builds each branch's complete reply, including the closing
                        // tags. The catch does the same, and there is no shared closing after the
                        // try.
                        xmlStr.Append(GetBackXmlHeader("1", "") + "<resultlist>");
                        foreach (DataRow row in inMain.Tables[0].Rows)
                        {
                            // CARDNO is OUT_PAT_CODE from the stay row and is the same for every
                            // bill. SFLSH0 and DJLSH0 both carry INVOICE_CODE.
                            xmlStr.Append("<result><CARDNO>" + patInHos.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString() + "</CARDNO>");
                            xmlStr.Append("<SFLSH0>" + row["INVOICE_CODE"].ToString() + "</SFLSH0><DJLSH0>" + row["INVOICE_CODE"].ToString() + "</DJLSH0>");
                            xmlStr.Append("<ZYH000>" + row["PAT_IN_HOS_CODE"].ToString() + "</ZYH000>");
                            // DataRow returns DBNull rather than null for empty columns, and
                            // DBNull prints as empty text.
                            xmlStr.Append("<XMING0>" + row["IN_PAT_NAME"]?.ToString() + "</XMING0>");
                            xmlStr.Append("<XBIE00>" + row["SEX"].ToString() + "</XBIE00>");
                            // The age is computed from BIRTHDATE against the current time. A
                            // DBNull birth date makes Convert.ToDateTime throw and fails the whole
                            // list.
                            xmlStr.Append("<BRNL00>" + AgeHelper.GetAge("", Convert.ToDateTime(row["BIRTHDATE"]), DateTime.Now) + "</BRNL00>");
                            xmlStr.Append("<FZXBH0>" + row["CHARGE_CLASS_ID"]?.ToString() + "</FZXBH0>");
                            xmlStr.Append("<FZXMC0>" + row["CHARGE_CLASS_NAME"]?.ToString() + "</FZXMC0>");
                            xmlStr.Append("<ZYKSMC>" + row["DEPT_NAME"].ToString() + "</ZYKSMC>");
                            xmlStr.Append("<KSYSMC>" + row["DocName"].ToString() + "</KSYSMC>");
                            xmlStr.Append("<BCFYZE>" + row["AMOUNT"].ToString() + "</BCFYZE>");
                            xmlStr.Append("<CZYMC0>" + row["UESR_NAME"].ToString() + "</CZYMC0>");
                            xmlStr.Append("<JSRQ00>" + Convert.ToDateTime(row["CREATE_TIME"]).ToString("yyyy-MM-dd") + "</JSRQ00></result>");
                        }
                        xmlStr.Append("</resultlist></response>");
                    }
                    else
                    {
                        // A null settle list is reported as status "2". An empty one is status "1"
                        // with "无住院数据".
                        if (inMain == null) //不存在查询数据错误的情况 直接返回了
                        {
                            xmlStr.Append(GetBackXmlHeader("2", "获取数据异常"));
                            xmlStr.Append("<resultlist></resultlist></response>");
                        }
                        else  //存在数据库查询情况
                        {
                            xmlStr.Append(GetBackXmlHeader("1", "无住院数据"));
                            xmlStr.Append("<resultlist></resultlist></response>");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", ex.Message));
                xmlStr.Append("<resultlist></resultlist></response>");
            }
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetPatInBillRecords", "获取住院清单");
            return xmlStr.ToString();

        }

        /// <summary>
        /// 获取住院清单明细
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string GetPatInBillRecordsDetail(string xml)
        {
            XmlDocument xmlDoc_in = new XmlDocument();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();

            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 2-门诊卡 4-住院卡
                if (cardType != "2" && cardType != "4")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }

                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/request/ZDBH00").InnerText; //终端编号(自助机上面对应的UserID)

                switch (cardType)
                {
                    case "2":  //通过门诊卡查询
                        inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //门诊卡号 或者 住院号
                        break;
                    case "4":  //通过住院卡查询
                        inModel.PatInHosCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText;
                        break;
                }
                inModel.beginDate = xmlDoc_in.SelectSingleNode("/request/KSRQI0").InnerText; //开始日期
                inModel.endDate = xmlDoc_in.SelectSingleNode("/request/JZRQI0").InnerText; //结束日期

                //获取数据


                DataSet inDetailDs = IBankHis.GetPatInBillRecords(inModel);
                // Detail lines are read from the second table of the returned data set. A data set
                // with fewer than two tables throws and gives an error reply.
                if (inDetailDs != null && inDetailDs.Tables[1].Rows.Count > 0)
                {
                    xmlStr.Append(GetBackXmlHeader("1", ""));
                    xmlStr.Append("<resultlist>");
                    foreach (DataRow row in inDetailDs.Tables[1].Rows)
                    {
                        // XMING0 is always taken from the first row of the table, so every line
                        // shows that row's patient name.
                        xmlStr.Append("<result><XMING0>" + inDetailDs.Tables[1].Rows[0]["IN_PAT_NAME"].ToString() + "</XMING0><ZYH000>" + row["PAT_IN_HOS_CODE"].ToString() + "</ZYH000>");
                        // The invoice code and id are always sent empty for inpatient detail
                        // lines.
                        xmlStr.Append("<SFLSH0></SFLSH0><DJLSH0></DJLSH0>");
                        xmlStr.Append("<SFRQ00>" + Convert.ToDateTime(row["CREATE_TIME"]).ToString("yyyy-MM-dd") + "</SFRQ00>");
                        // Each Append closes the previous element and opens the next, so
                        // reordering these lines breaks the tag pairs.
                        xmlStr.Append("<XMBH00>" + row["CHARGE_CODE"].ToString());
                        xmlStr.Append("</XMBH00><XMMC00>" + row["CHARGE_PRICE_NAME"].ToString());
                        xmlStr.Append("</XMMC00><XMGG00>" + row["SPEC"].ToString());
                        xmlStr.Append("</XMGG00><XMDW00>" + row["UNIT_NAME"].ToString());
                        xmlStr.Append("</XMDW00><XMDJ00>" + row["PRICE"].ToString());
                        xmlStr.Append("</XMDJ00><XMSL00>" + row["QUANTITY"].ToString());
                        xmlStr.Append("</XMSL00><XMJE00>" + row["GET_AMOUNT"].ToString());
                        xmlStr.Append("</XMJE00><FPXMBH>" + row["INVOICE_ITEM_CODE"].ToString());
                        xmlStr.Append("</FPXMBH><FPXMMC>" + row["INVOICE_NAME"].ToString());
                        xmlStr.Append("</FPXMMC><HSXMBH>" + row["ACCOUNT_ITEM_CODE"].ToString());
                        xmlStr.Append("</HSXMBH><HSXMMC>" + row["ACCOUNT_NAME"].ToString());
                        xmlStr.Append("</HSXMMC><BAXMBH>" + row["MED_REC_ITEM_CODE"].ToString());
                        xmlStr.Append("</BAXMBH><BAXMMC>" + row["MED_REC_NAME"].ToString());
                        xmlStr.Append("</BAXMMC><SRXMBH>" + row["BILL_ITEM_CODE"].ToString());
                        xmlStr.Append("</SRXMBH><SRXMMC>" + row["BILL_NAME"].ToString());
                        xmlStr.Append("</SRXMMC><CWXMBH>" + row["FINANCE_ITEM_CODE"].ToString());
                        xmlStr.Append("</CWXMBH><CWXMMC>" + row["FINANCE_NAME"].ToString());
                        xmlStr.Append("</CWXMMC></result>");
                    }
                    xmlStr.Append("</resultlist></response>");
                }
                else
                {
                    // Here an empty detail table is status "2" with "无住院数据". GetPatInBillRecords
                    // uses status "1" for the same message.
                    if (inDetailDs == null) //不存在查询数据错误的情况 直接返回了
                    {
                        xmlStr.Append(GetBackXmlHeader("2", "获取数据异常"));
                        xmlStr.Append("<resultlist></resultlist></response>");
                    }
                    else  //存在数据库查询情况
                    {
                        xmlStr.Append(GetBackXmlHeader("2", "无住院数据"));
                        xmlStr.Append("<resultlist></resultlist></response>");
                    }
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", ex.Message));
                xmlStr.Append("<resultlist></resultlist></response>");
            }
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetPatInBillRecordsDetail", "获取住院清单明细列表");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 医保项目查询
        /// </summary>
        /// <returns></returns>
        public string GetChargeAndDrugsInfo(string xml)
        {
            //返回参数
            StringBuilder xmlStr = new StringBuilder();
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            try
            {
                // QSYM00 and MYJLS0 must parse as integers, otherwise the request fails with an
                // error reply.
                int queryTypeC = 1; //0-名称 1-编码 2-类型 排序规则 医保目录
                int queryTypeM = 0;
                xmlDoc_in.LoadXml(xml);
                inModel.InputCode = xmlDoc_in.SelectSingleNode("/request/YPYJSZM").InnerText; //拼音简码字母
                // XMLXBH selects the source: 0 for drugs, 1 for charge items. Any other number
                // gives status "2" with "项目类型不正确!".
                inModel.IsDrugOrCharge = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/XMLXBH").InnerText); // 0药1医疗
                queryTypeC = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/QSYM00").InnerText); //起始页面
                queryTypeM = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/MYJLS0").InnerText); //每页记录条数
                DataSet dataSetDru = null;
                if (inModel.IsDrugOrCharge == 0)
                {
                    dataSetDru = IBankHis.GetDrugPriceByInputCode(inModel);
                    if (dataSetDru != null && dataSetDru.Tables[0].Rows.Count > 0)
                    {
                        xmlStr.Append(GetBackXmlHeader("1", ""));
                        // ZJLS00 carries the number of rows returned by the lookup, written before
                        // the list.
                        xmlStr.Append("<ZJLS00>" + dataSetDru.Tables[0].Rows.Count.ToString() + "</ZJLS00>");
                        xmlStr.Append("<resultlist>");
                        foreach (DataRow row in dataSetDru.Tables[0].Rows)
                        {
                            xmlStr.Append("<result><XMMC00>" + row["DRUG_NAME"].ToString() + "</XMMC00>");
                            xmlStr.Append("<XMGG00>" + row["DRUG_SPEC"].ToString() + "</XMGG00>");
                            // The drug's retail price goes through Convert.ToDecimal, so a DBNull
                            // price fails the whole reply.
                            xmlStr.Append("<XMDJ00>" + Convert.ToDecimal(row["RETAIL_PRICE"]).ToString("G0") + "</XMDJ00>");
                            xmlStr.Append("<ProduceName>" + row["PRODUC_AREA_NAME"].ToString() + "</ProduceName>");
                            // Package carries the measure unit name, and ProduceName carries the
                            // producing area.
                            xmlStr.Append("<Package>" + row["MEASURE_UNIT_NAME"].ToString() + "</Package></result>");
                        }
                        xmlStr.Append("</resultlist></response>");
                    }
                    else
                    {
                        xmlStr.Append(GetBackXmlHeader("2", "未能正确获取药品信息!"));
                        xmlStr.Append("<resultlist></resultlist></response>");
                    }
                }
                else if (inModel.IsDrugOrCharge == 1)
                {
                    dataSetDru = IBankHis.GetChargePriceByInputCode(inModel);
                    if (dataSetDru != null && dataSetDru.Tables[0].Rows.Count > 0)
                    {
                        xmlStr.Append(GetBackXmlHeader("1", ""));
                        xmlStr.Append("<ZJLS00>" + dataSetDru.Tables[0].Rows.Count.ToString() + "</ZJLS00>");
                        xmlStr.Append("<resultlist>");
                        foreach (DataRow row in dataSetDru.Tables[0].Rows)
                        {
                            xmlStr.Append("<result><XMMC00>" + row["CHARGE_NAME"].ToString() + "</XMMC00>");
                            xmlStr.Append("<XMGG00>" + row["SPEC"].ToString() + "</XMGG00>");
                            xmlStr.Append("<XMDJ00>" + Convert.ToDecimal(row["PRICE"]).ToString("G0") + "</XMDJ00>");
                            // Charge items have no producer or package, so both elements are sent
                            // empty.
                            xmlStr.Append("<ProduceName></ProduceName>");
                            xmlStr.Append("<Package></Package></result>");
                        }
                        xmlStr.Append("</resultlist></response>");
                    }
                    else
                    {
                        xmlStr.Append(GetBackXmlHeader("2", "未能正确获取医疗信息!"));
                        xmlStr.Append("<resultlist></resultlist></response>");
                    }
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", "项目类型不正确!"));
                    xmlStr.Append("<resultlist></resultlist></response>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", ex.Message));
                xmlStr.Append("<resultlist></resultlist></response>");
            }
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetChargeAndDrugsInfo", "查询药品或医疗基本信息");
            return xmlStr.ToString();
        }


        /// <summary>
        /// 医保项目查询
        /// </summary>
        /// <returns></returns>
        public string GetChargeAndDrugsInfoDG(string xml)
        {
            //返回参数
            StringBuilder xmlStr = new StringBuilder();
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            // Same lookups as GetChargeAndDrugsInfo, with a different element layout per result.
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            try
            {
                int queryTypeC = 1; //0-名称 1-编码 2-类型 排序规则 医保目录
                int queryTypeM = 0;
                xmlDoc_in.LoadXml(xml);
                inModel.InputCode = xmlDoc_in.SelectSingleNode("/request/YPYJSZM").InnerText; //拼音简码字母
                inModel.IsDrugOrCharge = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/XMLXBH").InnerText); // 0药1医疗
                queryTypeC = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/QSYM00").InnerText); //起始页面
                queryTypeM = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/request/MYJLS0").InnerText); //每页记录条数
                DataSet dataSetDru = null;
                if (inModel.IsDrugOrCharge == 0)
                {
                    dataSetDru = IBankHis.GetDrugPriceByInputCode(inModel);
                    if (dataSetDru != null && dataSetDru.Tables[0].Rows.Count > 0)
                    {
                        xmlStr.Append(GetBackXmlHeader("1", ""));
                        xmlStr.Append("<ZJLS00>" + dataSetDru.Tables[0].Rows.Count.ToString() + "</ZJLS00>");
                        xmlStr.Append("<resultlist>");
                        foreach (DataRow row in dataSetDru.Tables[0].Rows)
                        {
                            xmlStr.Append("<result><XMMC00>" + row["DRUG_NAME"].ToString() + "</XMMC00>");
                            // This layout sends the unit in XMDW00 and a category in XMLB00,
                            // instead of ProduceName and Package.
                            xmlStr.Append("<XMDW00>" + row["MEASURE_UNIT_NAME"].ToString() + "</XMDW00>");
                            xmlStr.Append("<XMDJ00>" + Convert.ToDecimal(row["RETAIL_PRICE"]).ToString("G0") + "</XMDJ00>");
                            // XMGG00 joins the spec and the producing area with two spaces. For
                            // example, "0.25g*24" and an area name become "0.25g*24  " followed by
                            // the area.
                            xmlStr.Append("<XMGG00>" + row["DRUG_SPEC"].ToString() + "  " + row["PRODUC_AREA_NAME"].ToString() + "</XMGG00>");
                            xmlStr.Append("<XMLB00>" + row["DRUG_CLASS_NAME"].ToString() + "</XMLB00></result>");
                        }
                        xmlStr.Append("</resultlist></response>");
                    }
                    else
                    {
                        xmlStr.Append(GetBackXmlHeader("2", "未能正确获取药品信息!"));
                        xmlStr.Append("<resultlist></resultlist></response>");
                    }
                }
                else if (inModel.IsDrugOrCharge == 1)
                {
                    dataSetDru = IBankHis.GetChargePriceByInputCode(inModel);
                    if (dataSetDru != null && dataSetDru.Tables[0].Rows.Count > 0)
                    {
                        xmlStr.Append(GetBackXmlHeader("1", ""));
                        xmlStr.Append("<ZJLS00>" + dataSetDru.Tables[0].Rows.Count.ToString() + "</ZJLS00>");
                        xmlStr.Append("<resultlist>");
                        foreach (DataRow row in dataSetDru.Tables[0].Rows)
                        {
                            xmlStr.Append("<result><XMMC00>" + row["CHARGE_NAME"].ToString() + "</XMMC00>");
                            // The charge-item table is read with a MEASURE_UNIT_NAME column too.
                            // If the lookup lacks it, the indexer throws and the request fails.
                            xmlStr.Append("<XMDW00>" + row["MEASURE_UNIT_NAME"].ToString() + "</XMDW00>");
                            xmlStr.Append("<XMDJ00>" + Convert.ToDecimal(row["PRICE"]).ToString("G0") + "</XMDJ00>");
                            xmlStr.Append("<XMGG00>" + row["SPEC"].ToString() + "</XMGG00>");
                            // For charge items the category is INVOICE_NAME.
                            xmlStr.Append("<XMLB00>" + row["INVOICE_NAME"].ToString() + "</XMLB00></result>");
                        }
                        xmlStr.Append("</resultlist></response>");
                    }
                    else
                    {
                        xmlStr.Append(GetBackXmlHeader("2", "未能正确获取医疗信息!"));
                        xmlStr.Append("<resultlist></resultlist></response>");
                    }
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", "项目类型不正确!"));
                    xmlStr.Append("<resultlist></resultlist></response>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", ex.Message));
                xmlStr.Append("<resultlist></resultlist></response>");
            }
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetChargeAndDrugsInfoDG", "查询药品或医疗基本信息");
            return xmlStr.ToString();
        }
        /// <summary>
        /// 预交金充值记录查询
        /// </summary>
        /// <returns></returns>
        public string QueryPatPrepayRecord(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            BankHisOutParam bankHisOutModel = new BankHisOutParam();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            try
            {
                xmlDoc_in.LoadXml(xml);
                // The card number is read before the card-type check. Both must be present, and a
                // missing element fails the request.
                inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/request/CARDNO").InnerText; //卡号
                string cardType = xmlDoc_in.SelectSingleNode("/request/CTYPE0").InnerText; //卡类型 1-身份证 2-院内诊疗卡
                if (cardType != "2")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                // An empty PATID0 becomes -1. Otherwise it must be a decimal.
                if (xmlDoc_in.SelectSingleNode("/request/PATID0").InnerText != "")
                {
                    inModel.outPatId = decimal.Parse(xmlDoc_in.SelectSingleNode("/request/PATID0").InnerText); //患者ID
                }
                else
                {
                    inModel.outPatId = -1;
                }
                inModel.beginDate = xmlDoc_in.SelectSingleNode("/request/KSRQI0").InnerText; //开始时间
                inModel.endDate = xmlDoc_in.SelectSingleNode("/request/JZRQI0").InnerText; //终止时间
                // ZHLX00 selects the account: "1" for outpatient, "2" for inpatient. Other values
                // give "账户类型不正确!".
                inModel.IsMzOrZy = xmlDoc_in.SelectSingleNode("/request/ZHLX00").InnerText; //账户类型 1门诊 2住院
                // The patient check runs before either account query. A failure returns its
                // errMessage with an empty list.
                bankHisOutModel = IBankHis.GetOutPatModeById(inModel);
                if (bankHisOutModel.result == "1")
                {
                    if (inModel.IsMzOrZy == "1") //门诊账户
                    {
                        //获取数据列表
                        DataSet prePayDs = IBankHis.GetOutPatPrepayRecord(inModel);
                        if (prePayDs == null || prePayDs.Tables[0].Rows.Count == 0)
                        {
                            xmlStr.Append(GetBackXmlHeader("1", "没有门诊预交金记录"));
                            xmlStr.Append("<resultlist>");
                        }
                        else
                        {
                            xmlStr.Append(GetBackXmlHeader("1", bankHisOutModel.errMessage));
                            xmlStr.Append("<resultlist>");
                            for (int i = 0; i < prePayDs.Tables[0].Rows.Count; i++)
                            {
                                // Same inclusive day window as QueryOutPatFeeRecord, from the
                                // start of KSRQI0 to 23:59:59 of JZRQI0, applied row by row.
                                if (Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]) >= Convert.ToDateTime(inModel.beginDate)
                                && Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]) <= Convert.ToDateTime(inModel.endDate).AddDays(1).AddSeconds(-1))
                                {
                                    // SZLX00 is always "充值", so every listed record is reported as
                                    // a top-up whatever its amount.
                                    xmlStr.Append("<result><CZLX00>" + prePayDs.Tables[0].Rows[i]["PAY_TYPE_NAME"].ToString() + "</CZLX00><SZLX00>充值</SZLX00>");
                                    xmlStr.Append("<JYJE00>" + Convert.ToDecimal(prePayDs.Tables[0].Rows[i]["AMOUNT"]).ToString() + "</JYJE00>");
                                    xmlStr.Append("<JYRQ00>" + Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]).ToString("yyyyMMdd") + "</JYRQ00>");
                                    // CREATE_TIME is split into a yyyyMMdd date and an HH:mm:ss
                                    // time.
                                    xmlStr.Append("<JYSJ00>" + Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]).ToString("HH:mm:ss") + "</JYSJ00></result>");
                                }
                            }
                        }
                    }
                    else if (inModel.IsMzOrZy == "2") //住院账户
                    {
                        //获取数据列表
                        DataSet prePayDs = IBankHis.GetInPatPrepayRecord(inModel);
                        if (prePayDs == null || prePayDs.Tables[0].Rows.Count == 0)
                        {
                            xmlStr.Append(GetBackXmlHeader("1", "没有住院预交金记录"));
                            xmlStr.Append("<resultlist>");
                        }
                        else
                        {
                            xmlStr.Append(GetBackXmlHeader("1", bankHisOutModel.errMessage));
                            xmlStr.Append("<resultlist>");
                            for (int i = 0; i < prePayDs.Tables[0].Rows.Count; i++)
                            {
                                // The inpatient list uses the same window and layout as the
                                // outpatient one. Only the data source differs.
                                if (Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]) >= Convert.ToDateTime(inModel.beginDate)
                                    && Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]) <= Convert.ToDateTime(inModel.endDate).AddDays(1).AddSeconds(-1))
                                {
                                    xmlStr.Append("<result><CZLX00>" + prePayDs.Tables[0].Rows[i]["PAY_TYPE_NAME"].ToString() + "</CZLX00><SZLX00>充值</SZLX00>");
                                    xmlStr.Append("<JYJE00>" + Convert.ToDecimal(prePayDs.Tables[0].Rows[i]["AMOUNT"]).ToString() + "</JYJE00>");
                                    xmlStr.Append("<JYRQ00>" + Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]).ToString("yyyyMMdd") + "</JYRQ00>");
                                    xmlStr.Append("<JYSJ00>" + Convert.ToDateTime(prePayDs.Tables[0].Rows[i]["CREATE_TIME"]).ToString("HH:mm:ss") + "</JYSJ00></result>");
                                }
                            }
                        }
                    }
                    else
                    {
                        xmlStr.Append(GetBackXmlHeader("2", "账户类型不正确!"));
                        xmlStr.Append("<resultlist>");
                    }
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", bankHisOutModel.errMessage));
                    xmlStr.Append("<resultlist>");
                }

            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "QueryPatPrepayRecord", "查询预交金记录");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 获取门诊挂号的科室
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string GetRegiseterDept(string xml)
        {
            //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            BankHisOutParam bankHisOutModel = new BankHisOutParam();
            try
            {
                xmlDoc_in.LoadXml(xml);
                // The registration operations read from a <Request> root, while the others read
                // from <request>. XPath is case-sensitive, so each group needs its own root name.
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/Request/UserID").InnerText;

                // Returns an array of rows instead of a data set. Null or empty gives status "2".
                DataRow[] getRegConfigModel = IBankHis.GetRegiseterDept(inModel);
                if (getRegConfigModel != null && getRegConfigModel.Length > 0)
                {
                    xmlStr.Append(GetBackXmlHeader("1", bankHisOutModel.errMessage));
                    xmlStr.Append("<resultlist>");
                    foreach (DataRow row in getRegConfigModel)
                    {
                        // DeptCode carries DEPT_ID, which ExecRegister later matches against
                        // DeptID as text.
                        xmlStr.Append("<result><DeptCode>" + row["DEPT_ID"].ToString() + "</DeptCode><DeptName>" + row["DEPT_NAME"].ToString() + "</DeptName></result>");
                    }
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", "未能获取到挂号科室列表。"));
                    xmlStr.Append("<resultlist>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetRegiseterDept", "获取科室");
            return xmlStr.ToString();
        }

        /// <summary>
        /// 获取门诊挂号的专业医生
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string GetRegDoc(string xml)
        {   //初始入参
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            BankHisOutParam bankHisOutModel = new BankHisOutParam();
            try
            {
                xmlDoc_in.LoadXml(xml);
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/Request/UserID").InnerText;
                // The department id selects the doctors. The same inModel is then reused to price
                // each row.
                inModel.Regmodel.RegisterInfo.DeptId = xmlDoc_in.SelectSingleNode("/Request/DeptId").InnerText; //通过科室ID 获取该科室中可以挂号某类型的医生
                DataSet getRegiseterDoctor = IBankHis.GetOnWatchRegDoc(inModel);
                // Taken once, so every row is compared with the same moment.
                DateTime dataTimeOW = DateTime.Now;
                if (getRegiseterDoctor != null && getRegiseterDoctor.Tables[0].Rows.Count > 0)
                {
                    xmlStr.Append(GetBackXmlHeader("1", ""));
                    xmlStr.Append("<resultlist>");
                    foreach (DataRow row in getRegiseterDoctor.Tables[0].Rows)
                    {
                        // Keeps only rows whose cycle contains the current time, ends included.
                        // For example, a cycle of 08:00 to 12:00 keeps a request made at 12:00 and
                        // skips one at 12:01. Text that does not parse as a date fails the whole
                        // reply.
                        if (Convert.ToDateTime(row["CYCLE_START"].ToString()) > dataTimeOW || Convert.ToDateTime(row["CYCLE_END"].ToString()) < dataTimeOW)
                        {
                            continue;
                        }
                        xmlStr.Append("<result>");
                        xmlStr.Append("<DoctID>" + row["USER_SYS_ID"].ToString() + "</DoctID><DoctName>" + row["UESR_NAME"].ToString() + "</DoctName>");
                        xmlStr.Append("<RankID>" + row["POST_TITLE_ID"].ToString() + "</RankID><RankName>" + row["POST_TITLE_NAME"].ToString() + "</RankName>");
                        // These fields are overwritten for each row before the price call. So each
                        // price uses that row's class and doctor, at the cost of one service call
                        // per listed doctor.
                        inModel.Regmodel.RegisterInfo.RegisterClassId = int.Parse(row["REGISTER_CLASS_ID"].ToString());
                        inModel.Regmodel.RegisterInfo.OutEmrClassId = -1;
                        inModel.Regmodel.RegisterInfo.DocId = row["USER_SYS_ID"].ToString();
                        // businessAmount from QueryRegisterInfo is the registration fee shown for
                        // this doctor and class.
                        decimal registerPrice = IBankHis.QueryRegisterInfo(inModel).businessAmount; //获取挂号价格
                        xmlStr.Append("<TypeID>" + row["REGISTER_CLASS_ID"].ToString() + "</TypeID><TypeName>" + row["REGISTER_CLASS_NAME"].ToString() + "</TypeName>");
                        // Only RegFee is computed. The other fees are fixed at 0, TimeFlag at "N",
                        // and RegID is left empty.
                        xmlStr.Append("<RegID></RegID><RegFee>" + registerPrice.ToString() + "</RegFee><TreatFee>0</TreatFee><ServicesFee>0</ServicesFee>");
                        xmlStr.Append("<MetaFee>0</MetaFee><OtherFee>0</OtherFee><TimeRegion></TimeRegion><TimeFlag>N</TimeFlag>");
                        xmlStr.Append("<Specialty></Specialty><RegRemained></RegRemained><TreatLocation></TreatLocation><Note></Note>");

                        xmlStr.Append("</result>");
                    }
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", "获取到挂号医生列表异常。"));
                    xmlStr.Append("<resultlist>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message));
                xmlStr.Append("<resultlist>");
            }
            xmlStr.Append("</resultlist></response>");
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "GetRegDoc", "获取医生");
            return xmlStr.ToString();
        }


        /// <summary>
        /// 执行挂号
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string ExecRegister(string xml)
        {
            //挂号信息
            DataSet RegType = new DataSet(); DataRow[] Dept = null; DataSet Doc = new DataSet(); //挂号类别ID 科室 医生
            // Filled only after a successful registration, to put names into the reply.
            string TypeName = ""; string DeptName = ""; string DoctName = ""; string RankName = ""; //挂号类别名称 科室名称 医生名称 职称名称
            //初始入参
            string CardType = "-1"; //0:门诊卡 1:银行卡
            string CardNo = "";
            decimal regFee;
            regFee = 0;
            string BankTranSerNo = ""; //银行交易流水号
            string BankTranTime = "1900-01-01 00:00:00"; //银行交易时间            
            string POSID = "";
            //初始出参
            StringBuilder xmlStr = new StringBuilder();
            XmlDocument xmlDoc_in = new XmlDocument();
            WebServiceXmlFormEntity inModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace IBankHis = new BankHisFactoryInterFace();
            try
            {
                xmlDoc_in.LoadXml(xml);
                string cardType = xmlDoc_in.SelectSingleNode("/Request/CardType").InnerText; //卡类型 0:门诊卡 1:银行卡
                if (cardType != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                inModel.UserSysId = xmlDoc_in.SelectSingleNode("/Request/UserID").InnerText;
                inModel.OutPatCode = xmlDoc_in.SelectSingleNode("/Request/CardNo").InnerText;
                // PatientID must be a decimal. It is also used as the id for the bank settle
                // record below.
                inModel.outPatId = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/Request/PatientID").InnerText);
                inModel.Regmodel.RegisterInfo.DeptId = xmlDoc_in.SelectSingleNode("/Request/DeptID").InnerText;
                inModel.Regmodel.RegisterInfo.DocId = xmlDoc_in.SelectSingleNode("/Request/DoctID").InnerText;
                // TypeID must be an integer. It later selects the class name with a numeric
                // filter.
                inModel.Regmodel.RegisterInfo.RegisterClassId = Convert.ToInt32(xmlDoc_in.SelectSingleNode("/Request/TypeID").InnerText);
                inModel.Regmodel.RegisterInfo.EmrCharge = -1;
                inModel.Regmodel.RegisterInfo.OperatorId = inModel.UserSysId;
                inModel.Regmodel.RegisterInfo.OutEmrCode = "";
                inModel.Regmodel.RegisterInfo.IsFirst = false;
                inModel.Regmodel.RegisterInfo.RegisterTypeId = -1;
                inModel.Regmodel.RegisterInfo.RegisterStatus = 0;
                inModel.Regmodel.RegisterInfo.RegisterSource = 1; //挂号来源 因来源为自助机注明 1
                // Every self-service registration is stamped with the server time, not a time from
                // the request.
                inModel.Regmodel.RegisterInfo.RegisterTime = DateTime.Now;
                CardType = xmlDoc_in.SelectSingleNode("/Request/PayMode").InnerText;
                // The fee comes from the request, not from QueryRegisterInfo. It is echoed back as
                // RegFee and PersonalPay.
                regFee = Convert.ToDecimal(xmlDoc_in.SelectSingleNode("/Request/RegFee").InnerText); //挂号金额
                // PayMode "0" pays with the patient card number. "1" reads the bank card number,
                // and its serial number, time and POSID are optional. Any other mode leaves CardNo
                // empty.
                switch (CardType)
                {
                    case "0":
                        CardNo = xmlDoc_in.SelectSingleNode("/Request/CardNo").InnerText;
                        break;
                    case "1":
                        CardNo = xmlDoc_in.SelectSingleNode("/Request/BankTran/BankCardNo").InnerText;
                        try
                        {
                            BankTranSerNo = xmlDoc_in.SelectSingleNode("/Request/BankTran/BankTranSerNo").InnerText;
                        }
                        catch
                        {
                        }
                        try
                        {
                            BankTranTime = xmlDoc_in.SelectSingleNode("/Request/BankTran/BankTranDate").InnerText + " " + xmlDoc_in.SelectSingleNode("/Request/BankTran/BankTranTime").InnerText;
                        }
                        catch
                        {
                            BankTranTime = "1900-01-01 00:00:00";
                        }
                        try
                        {
                            POSID = xmlDoc_in.SelectSingleNode("/Request/BankTran/POSID").InnerText;
                        }
                        catch
                        {
                        }
                        break;
                    default:
                        CardNo = "";
                        break;
                }



                // ExchangeOutPay turns the mode into one payment line. An unknown mode gives a
                // default OutPayment.
                inModel.Regmodel.PayList.Add(ExchangeOutPay(CardType, CardNo, regFee));  //BankTranTime 住院管理没有执行预交金缴费流程 需要重写 住院这块的支付对象 采用了费用明晰的存储过程 那边的存储过程判断了支付对象的有效性 当无效的时候 就会被直接扔掉 这里面就无法报出正确的错误 
                // The registration itself. Everything after this only gathers display names and
                // builds the reply.
                BankHisOutParam regMode = IBankHis.ExecRegister(inModel);
                if (regMode.result == "1")
                {
                    //获取挂号类别
                    RegType = IBankHis.GetRegisterClass(inModel);
                    if (RegType != null)
                    {
                        // Finds the class name with a numeric DataTable filter on the registered
                        // class id. No match leaves TypeName empty.
                        DataRow[] regTypeDr = RegType.Tables[0].Select("REGISTER_CLASS_ID=" + inModel.Regmodel.RegisterInfo.RegisterClassId.ToString());
                        if (regTypeDr.Length > 0)
                        {
                            TypeName = regTypeDr[0]["REGISTER_CLASS_NAME"].ToString();

                        }
                    }
                    //获取科室
                    Dept = IBankHis.GetRegiseterDept(inModel);
                    if (Dept != null && Dept.Length > 0)
                    {
                        foreach (DataRow row in Dept)
                        {
                            // Compared as text against the request DeptID. If more rows match, the
                            // last one wins.
                            if (row["DEPT_ID"].ToString() == inModel.Regmodel.RegisterInfo.DeptId)
                            {
                                DeptName = row["DEPT_NAME"].ToString();
                            }
                        }
                    }
                    //获取医生
                    Doc = IBankHis.GetRegDoc(inModel);
                    if (Doc != null)
                    {

                        // The doctor row is matched by USER_SYS_ID in quotes. Its name and title
                        // fill the reply, and no match leaves them empty.
                        DataRow[] docDr = Doc.Tables[0].Select("USER_SYS_ID='" + inModel.Regmodel.RegisterInfo.DocId + "'");
                        if (docDr.Length > 0)
                        {
                            DoctName = docDr[0]["UESR_NAME"].ToString();
                            RankName = docDr[0]["POST_TITLE_NAME"].ToString();
                        }
                    }
                    xmlStr.Append(GetBackXmlHeader("1", regMode.errMessage));
                    // HospID and RegID are echoed from the request. A missing element throws here,
                    // after the registration call has run.
                    xmlStr.Append("<resultlist><result><HospID>" + xmlDoc_in.SelectSingleNode("/Request/HospID").InnerText);
                    xmlStr.Append("</HospID><TypeName>" + TypeName);
                    xmlStr.Append("</TypeName><DeptName>" + DeptName);
                    xmlStr.Append("</DeptName><DoctName>" + DoctName);
                    xmlStr.Append("</DoctName><RankName>" + RankName);
                    xmlStr.Append("</RankName><RegID>" + xmlDoc_in.SelectSingleNode("/Request/RegID").InnerText);
                    xmlStr.Append("</RegID><TimeRegion>");
                    xmlStr.Append("</TimeRegion><RegFee>" + regFee.ToString());
                    xmlStr.Append("</RegFee><TreatFee>0");
                    xmlStr.Append("</TreatFee><PatientBookFee>0");
                    xmlStr.Append("</PatientBookFee><ServicesFee>0");
                    xmlStr.Append("</ServicesFee><MetaFee>0");
                    xmlStr.Append("</MetaFee><OtherFee>0");
                    xmlStr.Append("</OtherFee><MedInsurePay>0");
                    // MedInsurePay is fixed at 0, so PersonalPay equals the whole fee.
                    xmlStr.Append("</MedInsurePay><PersonalPay>" + regFee.ToString());
                    xmlStr.Append("</PersonalPay><Specialty>");
                    xmlStr.Append("</Specialty><TreatLocation>");
                    xmlStr.Append("</TreatLocation><WaitNum>");
                    xmlStr.Append("</WaitNum><HisReceiptNo>");
                    xmlStr.Append("</HisReceiptNo><Note></Note></result></resultlist></response>");
                    // Only bank-card payments write a settle record, after the reply body is
                    // complete, with the bank serial number, time and POSID.
                    if (CardType == "1")
                    {

                        IBankHis.AddBanSettleRecord(inModel.outPatId, CardNo, regFee, BankTranSerNo, BankTranTime, POSID, "ExecRegister", "5", "-1", Convert.ToInt32("2"), "");

                    }
                }
                else
                {
                    xmlStr.Append(GetBackXmlHeader("2", regMode.errMessage));
                    xmlStr.Append("<resultlist></resultlist></response>");
                }
            }
            catch (Exception ex)
            {
                xmlStr.Clear();
                xmlStr.Append(GetBackXmlHeader("2", ex.Message));
                xmlStr.Append("<resultlist></resultlist></response>");
            }
            IBankHis.AddBanServiceLog(xml, xmlStr.ToString(), inModel.UserSysId, "ExecRegister", "执行挂号");
            return xmlStr.ToString();
        }

        #region 转换方法

        /// <summary>
        /// 支付方式转换
        /// </summary>
        /// <param name="payMode">支付方式 0-现金 1-银行卡</param>
        /// <param name="cardNo"></param>
        /// <param name="chargeFee"></param>
        /// <returns></returns>
        public OutPayment ExchangeOutPay(string payMode, string cardNo, decimal chargeFee)
        {
            //参数
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            // Mode "0" gets the pay type from the dictionary with UsageType 1. Mode "1" uses fixed
            // ids 3 and 3. Any other mode returns a new OutPayment with its defaults.
            switch (payMode)
            {
                case "0":  //现金支付
                    OutPayment payModeCash = new OutPayment() { PayType = dictDal.SelectAllPaytype(1), UsageType = 1, CardNo = cardNo, InAmount = chargeFee, IsInvoicePrint = true, OutAmount = 0 };
                    return payModeCash;
                case "1":  //银行卡支付
                    OutPayment payModeBank = new OutPayment() { PayType = 3, UsageType = 3, CardNo = cardNo, InAmount = chargeFee, IsInvoicePrint = true, OutAmount = 0 };
                    return payModeBank;
                default:
                    return new OutPayment();
            }
        }

        /// <summary>
        /// 性别转换
        /// </summary>
        /// <param name="sexName"></param>
        /// <returns></returns>
        public int ExchangeSex(string sexName)
        {
            // Stays -1 when no row matches, and callers store that value as the sex.
            int sex = -1;
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            DataSet sexDs = dictDal.SelectAllSex();
            foreach (DataRow dr in sexDs.Tables[0].Rows)
            {
                // Matches by substring in table order and stops at the first hit. So "男" matches
                // the first SEX_NAME containing it. An empty sexName would match the first row.
                if (dr["SEX_NAME"].ToString().IndexOf(sexName) >= 0)
                {
                    sex = Convert.ToInt32(dr["SEX_ID"]);
                    break;
                }
            }
            return sex;
        }

        /// <summary>
        /// 预交金支付参数解析 new
        /// </summary>
        /// <param name="payMode"></param>
        /// <param name="cardNo"></param>
        /// <param name="chargeFee"></param>
        /// <param name="BusiNo"></param>
        /// <param name="payTypeId"></param>
        /// <returns></returns>
        public OutPrepayPaymentRecord NewExchangeOutPrePay(string payMode, string cardNo, decimal chargeFee, string BusiNo, string payTypeId)
        {
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            // Every branch builds the same record, so payMode does not change the result.
            // payTypeId must parse as an integer, otherwise this throws to the caller.
            switch (payMode)
            {
                case "0":
                    OutPrepayPaymentRecord payMode0 = new OutPrepayPaymentRecord() { PayTypeId = Convert.ToInt32(payTypeId), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
                    return payMode0;
                case "1":
                    OutPrepayPaymentRecord payMode1 = new OutPrepayPaymentRecord() { PayTypeId = Convert.ToInt32(payTypeId), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
                    return payMode1;
                case "2":
                    OutPrepayPaymentRecord payMode2 = new OutPrepayPaymentRecord() { PayTypeId = Convert.ToInt32(payTypeId), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
                    return payMode2;
                default:
                    return new OutPrepayPaymentRecord() { PayTypeId = Convert.ToInt32(payTypeId), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
            }
        }

        /// <summary>
        /// 预交金支付参数解析 old
        /// </summary>
        /// <param name="payMode"></param>
        /// <param name="cardNo"></param>
        /// <param name="chargeFee"></param>
        /// <param name="BusiNo"></param>
        /// <returns></returns>
        public OutPrepayPaymentRecord ExchangeOutPrePay(string payMode, string cardNo, decimal chargeFee, string BusiNo)
        {
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            // Modes "0", "1" and "2" map to dictionary lookups with 2, 3 and 14. Any other mode is
            // tried as a number itself.
            switch (payMode)
            {
                case "0":
                    OutPrepayPaymentRecord payMode0 = new OutPrepayPaymentRecord() { PayTypeId = dictDal.SelectAllPaytype(2), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
                    return payMode0;
                case "1":
                    OutPrepayPaymentRecord payMode1 = new OutPrepayPaymentRecord() { PayTypeId = dictDal.SelectAllPaytype(3), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo }; ;
                    return payMode1;
                case "2":
                    OutPrepayPaymentRecord payMode2 = new OutPrepayPaymentRecord() { PayTypeId = dictDal.SelectAllPaytype(14), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo }; ;
                    return payMode2;
            }
            int payTypeIdDef = -1;
            try
            {
                // For example, payMode "3" looks up 3, the same as mode "1". Non-numeric text, or
                // a failing lookup, lands in the catch and gives -1. Callers treat -1 as
                // "没有此支付方式".
                payTypeIdDef = dictDal.SelectAllPaytype(Convert.ToInt32(payMode));
            }
            catch
            {
                payTypeIdDef = -1;
            }
            OutPrepayPaymentRecord payMode3 = new OutPrepayPaymentRecord() { PayTypeId = payTypeIdDef, Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
            return payMode3;
        }

        /// <summary>
        /// 返回参数头格式
        /// 1	调用成功
        /// 2	错误
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="ResultMsg"></param>
        /// <returns></returns>
        public string GetBackXmlHeader(string Status, string ResultMsg)
        {
            // Builds the XML declaration, opens <response>, and writes ERRMSG, an empty ERCODE and
            // Status. The response element is left open, and each caller appends the list and
            // "</response>".
            StringBuilder xmlStr = new StringBuilder();
            xmlStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            xmlStr.Append("<response>");
            // The message is inserted as given. Callers pass service messages and exception text
            // straight through.
            xmlStr.Append("<ERRMSG>" + ResultMsg + "</ERRMSG><ERCODE></ERCODE>");
            // Callers use "1" for success and "2" for errors. The top-up methods also use "0" for
            // a business number that was already recorded.
            xmlStr.Append("<Status>" + Status + "</Status>");
            return xmlStr.ToString();
        }
        #endregion
    }
}
