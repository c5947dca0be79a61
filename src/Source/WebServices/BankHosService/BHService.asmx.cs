/*
 * Exposes a bank-facing web service that takes a business code and an XML request, sends it to one
 * handler per operation, and returns an XML reply. BankHosCommService maps each code to a handler
 * and puts the XML declaration in front of the handler's reply. Each handler reads a <data>
 * request and finds the patient card by bank card or HIS card number through FacePatComm. It then
 * runs a query or a write and builds an <output> element: ReturnValue 1 means success, 0 means
 * failure with the reason in ErrMsg. Every handler that reaches its end records the request and
 * the reply through AddBanServiceLog. The inherited hisDataObj is shared state: DoWork and
 * SignContract assign it, and several handlers read whatever was assigned last.
 */
using ZYHISBLLAdmin;
using ZYHISDAL;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.DICT;
using ZYUtilTools;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.Services;
using System.Xml;
using System.Text;
using ZYHISBLLComm;
using System.ServiceModel;
using ZYHISBLLComm.CardPayment;
using ZYHISModel.CardPayment;
using ZYHISBLLComm.ChargeFee;
using ZYHISBLLMZSK;

namespace HISWebService.BankHos
{
    /// <summary>
    /// BHService 的摘要说明
    /// </summary>
    [DesignerCategory("code"), WebServiceBinding(Name = "", Namespace = "")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class BHService :AbstractBLL, IBHService
    {
        /// <summary>
        /// Fills the inherited hisDataObj with the current local time and fixed user, workstation
        /// and department values. Handlers that build FacePatComm or business objects from
        /// hisDataObj depend on it having been assigned, either here or by SignContract.
        /// </summary>
        public void DoWork()
        {
            hisDataObj = new HISDataObj(DateTime.Now);
            hisDataObj.UserSysId = "100000006";
            hisDataObj.WorkStationId = -1;
            hisDataObj.DeptId = "96"; 
        }
        /// <summary>
        /// Entry point for every bank call. An unknown BusiCode such as "999" matches no case, so
        /// the reply is only the XML declaration. ReturnStr always carries the same text as the
        /// return value.
        /// </summary>
        public string BankHosCommService(string BusiCode, string InValue, out string ReturnStr)
        {            
            StringBuilder sbRtn = new StringBuilder();
            sbRtn.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            try
            {
                switch (BusiCode)
                {    
                    case "101":
                        sbRtn.Append(SelectPatInfo(InValue));
                         break;
                    case "201":
                        sbRtn.Append(SignContract(InValue));
                        break;
                    case "202":
                        sbRtn.Append(CancelContract(InValue));
                        break;
                    case "203":
                        sbRtn.Append(SelectContract(InValue));
                        break;
                    case "301":
                        sbRtn.Append(Register(InValue));
                        break;
                    case "302":
                        sbRtn.Append(SelectRegeisterDept(InValue));
                        break;
                    case "303":
                        sbRtn.Append(SelectRegisterClass(InValue));
                        break;
                    case "304":
                        sbRtn.Append(SelectEffectiveRegister(InValue));
                        break;
                    case "401":
                        sbRtn.Append(SelectDetialExpend(InValue));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions that escape a handler end up here, for example malformed XML or a
                // missing request node in handlers that parse outside their own try blocks. The
                // caller then gets the bare message, with no XML declaration or output wrapper.
                ReturnStr = ex.Message;
                return ex.Message;                
            }
            ReturnStr = sbRtn.ToString ();
            return sbRtn.ToString();
        }
       /// <summary>
        /// /查询接口1.1收费窗口查询个人信息
       /// </summary>
       /// <param name="InValue"></param>
       /// <returns></returns>
        public string SelectPatInfo(string InValue)
        {
            // Handles code 101, which looks up a patient by bank card or HIS card number. Lookup
            // failures are gathered into ErrMsg instead of being thrown, so a reply is still
            // built.
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            string rtn = "";
            try
            {
                FacePatComm fpc = new FacePatComm(hisDataObj);       
                string BankCardNo = String.Empty;
                string OutCardNo = String.Empty;
                InValue = InValue.Trim();
                try
                {
                    // With the resolver cleared, LoadXml does not fetch external DTDs or entities
                    // named in the request.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(InValue);
                }
                catch (Exception)
                {
                    throw new Exception("xml错误！" + InValue);
                }
                try
                {
                    // Both nodes must be present under the data root, even when empty. If one is
                    // missing, SelectSingleNode returns null and reading InnerText throws, which
                    // is reported as the XML parse error below.
                    BankCardNo = xmlDoc.SelectSingleNode("/data/BankCardNo").InnerText;
                    OutCardNo = xmlDoc.SelectSingleNode("/data/HisCardNo").InnerText;
            
                }
                catch (Exception)
                {
                    throw new Exception("xml解析错误！" + InValue);
                }
                string strErr = "";
                OutCards oc = null;
                OutPAT outPat = new OutPAT();
                try
                {
                    try
                    {
                        // The raw request goes to AddErro before any lookup. If that call throws,
                        // no lookup runs and the message becomes ErrMsg.
                        fpc.AddErro(InValue);
                    }
                    catch (Exception)
                    {
                        throw new Exception("添加日志错误！" + InValue);
                    }
                    try
                    {
                        // If both numbers are sent, the bank card lookup below runs second and
                        // replaces this result, so the bank card number wins. Example: HisCardNo
                        // empty and BankCardNo set means only GetOutCardsByBankNo runs.
                        if (OutCardNo != "" && OutCardNo.Length > 0)
                        {
                            oc = fpc.GetOutCards(OutCardNo, 1);
                        }

                    }
                    catch (Exception)
                    {
                        throw new Exception ("根据HIS卡号获取患者信息错误！" + OutCardNo);
                    }

                    try
                    {
                        if (BankCardNo != "")
                        {
                            oc = fpc.GetOutCardsByBankNo(BankCardNo);
                        }
                    }
                    catch (Exception ex)
                    {

                        throw new Exception (ex.Message+ "根据银行卡号获取患者信息错误！" + BankCardNo);
                    }

                    // A card whose OutPatId is -1 is treated the same as no card found.
                    if (oc == null || oc.OutPatId == -1)
                    {
                        throw new Exception("未能读取患者信息！" + BankCardNo + "," + InValue);
                    }
                    try
                    {
                        outPat = fpc.GetSingleOutPATById(oc.OutPatId);
                    }
                    catch 
                    {
                        throw new Exception("根据患者ID获取患者信息错误！" + oc.OutPatId.ToString ());
                    }
                }
                catch (Exception ex)
                {
                    // Any failure from the steps above stops here. Its message becomes ErrMsg and
                    // the reply is still assembled.
                    strErr = ex.Message;
                }
                sbrtnXML.Append("<output>");
                // ReturnValue depends only on whether a patient record with a non-null name was
                // loaded, not on whether strErr is empty. The detail block below also requires the
                // name to be non-empty.
                sbrtnXML.Append("<ReturnValue>" + (outPat != null && outPat.PatName != null ? "1" : "0") + "</ReturnValue>");
                // ErrMsg goes through SecurityElement.Escape, which turns &, <, >, quotes and
                // apostrophes into entities; error texts here embed the raw request XML.
                sbrtnXML.Append("<ErrMsg>" + System.Security.SecurityElement.Escape(strErr) + "</ErrMsg>");
                if (outPat != null && outPat.PatName != null && outPat.PatName != "")
                {
                    // The bank and HIS card numbers echoed back are the ones stored on the card
                    // record, not the values sent in the request.
                    sbrtnXML.Append("<BankCardNo>" + oc.SignBankCardCode + "</BankCardNo>");
                    sbrtnXML.Append("<HisCardNo>" + oc.OutCardNo + "</HisCardNo>");
                    sbrtnXML.Append("<PatName>" + outPat.PatName + "</PatName>");
                    sbrtnXML.Append("<Sex>" + outPat.SexName + "</Sex>");
                    // The birth date is written as year-month-day, for example 1980-05-17.
                    sbrtnXML.Append("<BirthDay>" + outPat.Birthdate.ToString("yyyy-MM-dd") + "</BirthDay>");
                    sbrtnXML.Append("<TelNo>" + outPat.Telphone + "</TelNo>");
                    sbrtnXML.Append("<Address>" + outPat.AddressName + "</Address>");
                }
                sbrtnXML.Append("</output>");

                rtn = sbrtnXML.ToString();
            }
            catch (Exception ex)
            {
                 // Any other failure is rethrown with the stack trace appended. The log call below
                 // is then skipped, and BankHosCommService returns this message.
                 throw new Exception("SelectPatInfo出错" + ex.Message + ex.StackTrace);
            }

            bf.AddBanServiceLog(InValue, rtn, "100000006", "SelectPatInfo", "查询个人信息");

            return rtn;
        }

        /// <summary>
        /// 签约接口3.1
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string SignContract(string InValue)
        {
            // Handles code 201, which binds a bank card to a patient. Without a HIS card number it
            // creates a new self-paying patient whose card is already bound to the bank card. With
            // one, it checks that the card is usable, matches name and ID card number against the
            // stored patient, and then binds the bank card. On success the reply carries the
            // patient id.
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            xmlDoc.XmlResolver = null;
            // Parsing and the four node reads below run outside the try block. Malformed XML or a
            // missing BankCardNo, HisCardNo, PatName or IdCardNo node therefore propagates to
            // BankHosCommService and writes no log entry.
            xmlDoc.LoadXml(InValue);
            // Replaces the inherited hisDataObj with one built from the BankSign app settings. It
            // stays assigned after this call, so later handlers on the same instance use these
            // values. A missing or non-numeric workstation setting makes Int32.Parse throw here,
            // outside the try block.
            hisDataObj = new HISDataObj(DateTime.Now);
            hisDataObj.UserSysId = System.Configuration.ConfigurationManager.AppSettings["BankSignOperatorId"];
            hisDataObj.WorkStationId = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["BankSignWorkstationId"]);
            hisDataObj.DeptId = System.Configuration.ConfigurationManager.AppSettings["BankSignDeptId"]; 
            string BankCardNo = GetXmlNodeValue(xmlDoc, "data", "BankCardNo");
            string HisCardNo = GetXmlNodeValue(xmlDoc, "data", "HisCardNo");
            // The name is HTML-decoded, so an entity-encoded name such as one containing &amp; can
            // equal the plain stored name in the comparison below.
            string PatName = HttpUtility.HtmlDecode(GetXmlNodeValue(xmlDoc, "data", "PatName"));
            string IdCardNo = GetXmlNodeValue(xmlDoc, "data", "IdCardNo");
            FacePatComm fpc = new FacePatComm(hisDataObj);
            string strErr = "";
            OutCards oc = null;
            OutPAT outPat = new OutPAT();

            try
            {
                if (HisCardNo == "")
                {
                        ZYHISBLLComm.DictBL dbc = new ZYHISBLLComm.DictBL(hisDataObj);
                        ZYHISBLLComm.Out.OutPatBL dl = new ZYHISBLLComm.Out.OutPatBL(hisDataObj);
                        outPat.PatName = PatName;
                        outPat.PatIdcard = IdCardNo;
                        // Birthday and Sex are read only in this branch, so they are required only
                        // when no HIS card number is sent. A Sex of 男 maps to 1 and any other
                        // value to 2. An unparsable Birthday throws and ends up in ErrMsg.
                        outPat.Birthdate = DateTime.Parse(GetXmlNodeValue(xmlDoc, "data", "Birthday"));
                        outPat.Sex = GetXmlNodeValue(xmlDoc, "data", "Sex") == "男" ? 1 : 2;
                        DataSet ds = dbc.GetChargeClassDictByWhere(" AND CHARGE_CLASS_NAME='自费' ");
                        // Takes the first row of the charge class named 自费. If no such row exists,
                        // Rows[0] throws and its message becomes ErrMsg.
                        outPat.ChargeClassId =Int32.Parse( ds.Tables[0].Rows[0]["CHARGE_CLASS_ID"].ToString());
                        outPat.ChargeClassName = "自费";
                        // Every patient created this way gets the same fixed country, city and
                        // town ids.
                        outPat.CountryId = "1";
                        outPat.CityId = "37010";
                        outPat.TownId = "370124";
                        // This patient code also becomes the new card's number inside
                        // SignContractNoHis.
                        outPat.OutPatCode = dl.GetSpecialOutPatCode(1);
                        // Creates the patient and the card in one transaction. A return of -1
                        // means the save reported failure; an exception from it is caught below
                        // and becomes ErrMsg.
                        outPat.OutPatId = SignContractNoHis(outPat, BankCardNo);
                        if (outPat.OutPatId == -1)
                        {
                            strErr = "患者签约失败！";
                        }
                        // ManageType is set on the in-memory object only after the save has
                        // already run.
                        outPat.ManageType = 1;

                }
                else
                {
                    // A non-empty status string means the card cannot be used. The card found is
                    // returned through the out parameter.
                    string checkstatus= fpc.CheckOutCardsStatus(HisCardNo, 1, out oc);
                    if (checkstatus != "")
                    {
                        strErr = "该就诊卡当前不可用";
                    }
                    else
                    {
                    if (oc == null)
                    {
                        throw new Exception("该卡号不存在！");
                    }
                    // GetSingleOutPATById may return null; the check below then treats the patient
                    // as mismatched.
                    outPat =fpc.GetSingleOutPATById(oc.OutPatId  );
                    // Name and ID card number must both equal the stored values. When they do,
                    // re-signing the same bank card is rejected, and otherwise the requested bank
                    // card number is passed to SingBankNoByOutCardId.
                    if (outPat != null && PatName == outPat.PatName && outPat.PatIdcard == IdCardNo)
                    {//信息相符
                        //检查此卡既有就诊卡号是否已经签约
                        if (BankCardNo != ""&&oc.SignBankCardCode  == BankCardNo)
                        {
                            strErr = "该患者已经进行签约！";
                        }
                        else
                        {
                        // If the binding fails, the message names the card id and bank card
                        // number, for example "患者签约失败！12:6222".
                        strErr = fpc.SingBankNoByOutCardId(oc.OutCardId, BankCardNo) ? "" : "患者签约失败！" +oc.OutCardId .ToString ()+":"+ BankCardNo;
                        }
                    }
                    else
                    { strErr = "患者信息不符或不存在！"; }
                }

                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            // In this and the following handlers, ReturnValue is 1 exactly when no error text was
            // set.
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            // On success PatId is either the stored patient id or, for a new patient, the serial
            // allocated in SignContractNoHis.
            sbrtnXML.Append("<PatId>" + (strErr == "" ? outPat.OutPatId.ToString() : "") + "</PatId>");
            sbrtnXML.Append("</output>");
           
            // Logged under the operator id taken from configuration, not under the fixed user id
            // the other handlers use.
            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), hisDataObj.UserSysId, "SignContract", "签约");
            return sbrtnXML.ToString();

        }

        /// <summary>
        /// 解约接口3.2
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string CancelContract(string InValue)
        {
            // Handles code 202, which removes the bank card binding from a patient card. Cards are
            // looked up in the same order as SelectPatInfo, so a bank card match overrides a HIS
            // card match. Uses the inherited hisDataObj.
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            xmlDoc.XmlResolver = null;
            // Parsing and node reads are outside the try block, so malformed input propagates to
            // BankHosCommService.
            xmlDoc.LoadXml(InValue);
            string BankCardNo = GetXmlNodeValue(xmlDoc, "data", "BankCardNo");
            string HisCardNo = GetXmlNodeValue(xmlDoc, "data", "HisCardNo");
            FacePatComm fpc = new FacePatComm(hisDataObj);
            string strErr = "";
            OutCards oc = null;
            OutPAT outPat = new OutPAT();

            try
            {
                 if (HisCardNo != "" && HisCardNo.Length > 0)
                {
                    oc = fpc.GetOutCards(HisCardNo, 1);
                }
                 if (BankCardNo != "")
                 {
                     oc = fpc.GetOutCardsByBankNo(BankCardNo);
                 }
                if (oc == null)
                {
                    strErr = "该患者就诊卡信息在系统中不存在！";
                }
                else
                {
                    // Removing the binding requires the request's bank card number to equal the
                    // one stored on the card. A request carrying only a HIS card number therefore
                    // always gets the not-signed reply.
                    if (BankCardNo != ""&&oc.SignBankCardCode  == BankCardNo)
                    {
                        // Passing an empty string to SingBankNoByOutCardId is how the stored bank
                        // card number is cleared.
                        strErr = fpc.SingBankNoByOutCardId(oc.OutCardId, "") ? "" : "银行卡解约失败！";
                    }
                    else
                    {
                        strErr = "该患者并未签约！";
                    }
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            sbrtnXML.Append("</output>");
             
            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), "100000006", "CancelContract", "解约");
            return sbrtnXML.ToString();
        }


        /// <summary>
        /// 签约查询3.3
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string SelectContract(string InValue)
        {
            // Handles code 203, which reports whether a card is bound to the given bank card. When
            // no card is found, ReturnValue is still 1, IsSign is 0 and the detail tags are empty.
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(InValue);
            string BankCardNo = GetXmlNodeValue(xmlDoc, "data", "BankCardNo");
            string HisCardNo = GetXmlNodeValue(xmlDoc, "data", "HisCardNo");
            FacePatComm fpc = new FacePatComm(hisDataObj);
            string strErr = "";
            int result = 0;
            OutCards oc = null;
            OutPAT outPat = new OutPAT();
            try
            {
                 if (HisCardNo != "" && HisCardNo.Length > 0)
                {
                    oc = fpc.GetOutCards(HisCardNo, 1);
                }
                 if (BankCardNo != "")
                 {
                     oc = fpc.GetOutCardsByBankNo(BankCardNo);
                 }
                if (oc != null)
                {
                    outPat =fpc.GetSingleOutPATById( oc.OutPatId);
                    if (outPat != null)
                    {
                        // IsSign is 1 only when a bank card number was sent and equals the stored
                        // one. Example: HisCardNo "A1" with an empty BankCardNo finds the card but
                        // gives IsSign 0.
                        if (BankCardNo != ""&&oc.SignBankCardCode  == BankCardNo)
                        {
                            result=1;
                        }
                        else
                        {
                            result = 0;
                        }
                    }
                    else
                    {
                        // Only a card whose patient record cannot be loaded produces an error
                        // here; a missing card does not.
                        strErr = "该患者就诊卡信息在系统中不存在！";
                    }
                }
                else
                { result = 0; }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            sbrtnXML.Append("<IsSign>" + result.ToString() + "</IsSign>");
            // Both oc and outPat come from the lookups above whenever this branch runs.
            if (strErr == "" && oc != null)
            {
                sbrtnXML.Append("<BankCardNo>" + oc.SignBankCardCode + "</BankCardNo>");
                // The HisCardNo tag carries the patient code OutPatCode, not the card number used
                // elsewhere.
                sbrtnXML.Append("<HisCardNo>" + outPat.OutPatCode + "</HisCardNo>");
                sbrtnXML.Append("<PatName>" + outPat.PatName + "</PatName>");
            }
            else
            {
                sbrtnXML.Append("<BankCardNo></BankCardNo>");
                sbrtnXML.Append("<HisCardNo></HisCardNo>");
                sbrtnXML.Append("<PatName></PatName>");
            }
            sbrtnXML.Append("</output>");
             
            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), "100000006", "SelectContract", "签约查询");
            return sbrtnXML.ToString();
        }

        /// <summary>
        /// 挂号获取挂号科室信息
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string Register(string InValue)
        {
            // Handles code 301, which registers a visit for a usable bank-linked card and charges
            // for it. It uses its own HISDataObj, stamped with database time and the BankSign
            // settings, and leaves the inherited one untouched. A bad workstation setting throws
            // here, outside the try block.
            HISDataObj obj =new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            obj.UserSysId= System.Configuration.ConfigurationManager.AppSettings["BankSignOperatorId"];
            obj.WorkStationId = Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["BankSignWorkstationId"]);
            obj.DeptId = System.Configuration.ConfigurationManager.AppSettings["BankSignDeptId"];

            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            xmlDoc.XmlResolver = null;
            // Parsing and node reads run before the try block, so malformed input skips rollback
            // and logging.
            xmlDoc.LoadXml(InValue);
            string BankCardNo = GetXmlNodeValue(xmlDoc, "data", "BankCardNo");
            string TranID = GetXmlNodeValue(xmlDoc, "data", "TranID");
            string DeptId = GetXmlNodeValue(xmlDoc, "data", "DeptId");
            string RegTypeId = GetXmlNodeValue(xmlDoc, "data", "RegTypeId");
            string RegAmount=GetXmlNodeValue(xmlDoc, "data", "RegAmount");

            string strErr = "";
            int result = 0;
            OutCards oc = null;
            OutPAT outPat = new OutPAT();
            // trans collects the writes from FaceCash and RegisterBL. Nothing is committed until
            // ExecuteAll, and any exception rolls all of them back.
            Transfer trans = new Transfer();

            try
            {
                FacePatComm fpc = new FacePatComm(obj);
                FaceCash fc = new FaceCash(obj, trans);
                FaceOutPrepay fo = new FaceOutPrepay(transfer, obj);
                ZYHISBLLComm.Out.OutPatBL outp = new ZYHISBLLComm.Out.OutPatBL(obj);
                oc = fpc.GetOutCardsByBankNo(BankCardNo);
                // isFirst is computed before the card check, using -1 as the patient id when no
                // card matches the bank number.
                bool isFirst = outp.CheckIsFirstRegisterAndDisgnoseByDepId(oc?.OutPatId ?? -1, DeptId);
                OutCards ocard = null;
                // The status check receives a null card number when no card was found. The
                // combined test below rejects either problem with the same message.
                string checkstatus= fpc.CheckOutCardsStatus(oc?.OutCardNo, 1, out ocard);
                if (oc == null || checkstatus!="")
                {
                    result = 0;
                    strErr = "该就诊卡当前不可用或未签约！";
                }
                else
                {
                    // IsSign stays 1 from here on, even if a later step fails and ReturnValue
                    // becomes 0.
                    result = 1;
                    outPat = fpc.GetSingleOutPATById(oc.OutPatId);
                    if (outPat != null)
                    {
                        RegisterInfo reg = new RegisterInfo();
                        reg.OutPatId = oc.OutPatId;
                        reg.DeptId = DeptId;
                        reg.DocId = "";
                        // A non-integer RegTypeId makes Int32.Parse throw, which rolls back the
                        // transaction and becomes ErrMsg.
                        reg.RegisterClassId =Int32.Parse(RegTypeId);
                        reg.OutEmrClassId = 0;
                        reg.OperatorId = obj.UserSysId;
                        reg.OutEmrCode = "";
                        // The record is always marked as a first visit; the computed isFirst is
                        // passed only to SaveRegisterInfoByBank.
                        reg.IsFirst = true;
                        reg.RegisterTypeId =1;
                        reg.RegisterTime = LocDataBaseInfo.GetDataBaseNow();
                        reg.RegisterStatus = 0;
                        reg.RegisterSource = 1;
                        reg.OperatorDeptId = obj.DeptId;
                        // The hospital id is copied from the card before the charge is saved.
                        obj.HospitalId = oc.HospitalId;
                        // Queues the charge and invoice on trans. A false result is turned into an
                        // exception so the rollback below runs.
                        bool flag = fc.SaveRegisterInfoByBank(outPat, isFirst, Int32.Parse(RegTypeId), reg,obj);
                        if (!flag)
                        {
                            throw new Exception("创建发票信息错误！");
                        }

                        ParamSaveRegisterInfo prgInfo = new ParamSaveRegisterInfo{ RegisterInfo = reg, RType = null};

                        // The register is added on the same Transfer, so it commits or rolls back
                        // together with the charge.
                        ZYHISBLLMZSK.IRegisterBL ire = new RegisterBL( trans,obj);
                        if (!ire.AddNewRegister(prgInfo))
                        {
                            throw new Exception("添加挂号信息错误！");
                        }
                    }
                    else
                    {
                        strErr = "患者信息不符或不存在！";
                    }
                }

                // Runs on every branch that does not throw. On the error branches above, this
                // method added nothing to trans.
                trans.ExecuteAll();

            }
            catch (Exception ex)
            {
                // Discards everything queued on trans before the failure.
                trans.RollbackTran();
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            sbrtnXML.Append("<IsSign>" + result.ToString() + "</IsSign>");
            if (strErr == "")
            {
                // oc and outPat are both set whenever strErr is empty.
                sbrtnXML.Append("<BankCardNo>" + oc.SignBankCardCode + "</BankCardNo>");
                sbrtnXML.Append("<HisCardNo>" + oc .OutCardNo + "</HisCardNo>");
                sbrtnXML.Append("<PatName>" + outPat.PatName + "</PatName>");
            }
            else
            {
                sbrtnXML.Append("<BankCardNo></BankCardNo>");
                sbrtnXML.Append("<HisCardNo></HisCardNo>");
                sbrtnXML.Append("<PatName></PatName>");
            }
            sbrtnXML.Append("</output>");
    
            // Logged with the name SelectContract and the label 挂号, which is how these entries
            // appear in the log.
            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), "100000006", "SelectContract", "挂号");
            return sbrtnXML.ToString();
        }
        /// <summary>
        /// 挂号科室查询3.4
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string SelectRegeisterDept(string InValue)
        {
            // Handles code 302, which lists the departments that accept registrations. The request
            // is not parsed; it is used only for the log.
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            string strErr = "";
            DataSet ds = null;
            try
            {
                IDepartmentBL ibl = new ZYHISBLLComm.DepartmentBL(hisDataObj);
                ds = ibl.GetRegisterDepartmentByInputCode("", "0");
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    strErr = "没有挂号科室！";
                }   
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            // An empty result gives Count 0, sets ErrMsg and writes no Row. Only a null DataSet,
            // from an exception or a null result, produces the single placeholder Row.
            sbrtnXML.Append("<Count>" + (ds == null ? "0" : ds.Tables[0].Rows.Count.ToString()) + "</Count>");
            if (ds != null)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    sbrtnXML.Append("<Row>");
                    // Each row maps the ID column to DeptId and the 科室 column to DeptName.
                    sbrtnXML.Append("<DeptId>" + ds.Tables[0].Rows[i]["ID"].ToString () + "</DeptId>");
                    sbrtnXML.Append("<DeptName>" + ds.Tables[0].Rows[i]["科室"].ToString() + "</DeptName>");
                    sbrtnXML.Append("</Row>");
                }
            }
            else
            {
                sbrtnXML.Append("<Row>");
                sbrtnXML.Append("<DeptId></DeptId>");
                sbrtnXML.Append("<DeptName></DeptName>");
                sbrtnXML.Append("</Row>");
            }
            sbrtnXML.Append("</output>");

            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), "100000006", "SelectRegeisterDept", "挂号科室查询");
            return sbrtnXML.ToString();
        }
        /// <summary>
        /// 挂号类别查询3.5
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string SelectRegisterClass(string InValue)
        {
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            // Handles code 303, which lists registration classes and their amounts straight from
            // the DAL returned by ClassBuilder. The request is only logged.
            IRegisterClassDAL les = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IRegisterClassDAL>();
            string strErr = "";
            DataSet ds = null;
            try
            {
                ds = les.SelectRegisterClassAmount();
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    strErr = "没有挂号类别！";
                }
             
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            // Count and placeholder handling follow the same rules as the department query: an
            // empty table yields no Row, and a null DataSet yields one empty Row.
            sbrtnXML.Append("<Count>" + (ds == null ? "0" : ds.Tables[0].Rows.Count.ToString()) + "</Count>");
            if (ds != null)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    sbrtnXML.Append("<Row>");
                    sbrtnXML.Append("<RegTypeId>" + ds.Tables[0].Rows[i]["REGISTER_CLASS_ID"].ToString() + "</RegTypeId>");
                    sbrtnXML.Append("<RegTypeName>" + ds.Tables[0].Rows[i]["REGISTER_CLASS_NAME"].ToString() + "</RegTypeName>");
                    // The amount column holds the fee for each registration class.
                    sbrtnXML.Append("<RegAmount>" + ds.Tables[0].Rows[i]["amount"].ToString() + "</RegAmount>");
                     
                    sbrtnXML.Append("</Row>");
                }
            }
            else
            {
                sbrtnXML.Append("<Row>");
                sbrtnXML.Append("<RegTypeId></RegTypeId>");
                sbrtnXML.Append("<RegTypeName></RegTypeName>");
                sbrtnXML.Append("<RegAmount></RegAmount>");
                sbrtnXML.Append("</Row>");
            }
            sbrtnXML.Append("</output>");
            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), "100000006", "SelectRegisterClass", "挂号类别查询");
            return sbrtnXML.ToString();
        }
        /// <summary>
        /// 有效挂号查询3.6
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string SelectEffectiveRegister(string InValue)
        {
            // Handles code 304, which lists the valid registrations of the patient whose card is
            // linked to the given bank card number.
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            xmlDoc.XmlResolver = null;
            // Parsing happens outside the try block, so malformed XML or a missing BankCardNo
            // propagates to BankHosCommService.
            xmlDoc.LoadXml(InValue);
            string BankCardNo = GetXmlNodeValue(xmlDoc, "data", "BankCardNo");
            FacePatComm fpc = new FacePatComm(hisDataObj);
            DataSet ds = null;
            string strErr = "";
            OutCards summs = null;
            try
            {
                summs = fpc.GetOutCardsByBankNo(BankCardNo);
                 OutCards ocard = null;
                 // A missing card or a non-empty status string is reported with the same message.
                 string checkstatus = fpc.CheckOutCardsStatus(summs?.OutCardNo, 1, out ocard);
                if (summs == null || checkstatus!="")
                {
                    strErr = "该就诊卡当前不可用或未签约！";
                }
                else
                {
                    ZYHISBLLMZYSZ.Register.PatRegisterBL reg = new ZYHISBLLMZYSZ.Register.PatRegisterBL(hisDataObj);
                    // Valid registrations are looked up by the card's patient id.
                    ds = reg.GetValidRegisterList( summs.OutPatId );
                    if (ds == null || ds.Tables[0].Rows.Count == 0)
                    {
                        strErr = "该患者没有有效的挂号信息！";
                    }
                 
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            if (ds != null)
            {
                // If the query returned an empty table, Count is 0 and no Row follows. The
                // placeholder Row appears only when ds is null.
                sbrtnXML.Append("<Count>" + ds.Tables[0].Rows.Count.ToString() + "</Count>");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    sbrtnXML.Append("<Row>");
                    // The RegTypeId tag carries the REGISTER_ID column. Values are concatenated
                    // directly, so a DBNull cell becomes an empty tag.
                    sbrtnXML.Append("<RegTypeId>" + ds.Tables[0].Rows[i]["REGISTER_ID"] + "</RegTypeId>");
                    sbrtnXML.Append("<RegTypeName>" + ds.Tables[0].Rows[i]["REGISTER_TYPE_NAME"].ToString() + "</RegTypeName>");
                    sbrtnXML.Append("<DeptId>" + ds.Tables[0].Rows[i]["DEPT_ID"] + "</DeptId>");
                    sbrtnXML.Append("<DeptName>" + ds.Tables[0].Rows[i]["DEPT_NAME"] + "</DeptName>");
                    sbrtnXML.Append("<RegTime>" + ds.Tables[0].Rows[i]["REGISTER_TIME"] + "</RegTime>");
                    sbrtnXML.Append("<RegAmount>" + ds.Tables[0].Rows[i]["Amount"] + "</RegAmount>");
                    sbrtnXML.Append("</Row>");
                }
            }
            else
            {
                sbrtnXML.Append("<Count>" + 0 + "</Count>");
                sbrtnXML.Append("<Row>");
                sbrtnXML.Append("<RegTypeId></RegTypeId>");
                sbrtnXML.Append("<RegTypeName></RegTypeName>");
                sbrtnXML.Append("<DeptId></DeptId>");
                sbrtnXML.Append("<DeptName></DeptName>");
                sbrtnXML.Append("<RegTime></RegTime>");
                sbrtnXML.Append("<RegAmount></RegAmount>");
                sbrtnXML.Append("</Row>");
            }
            sbrtnXML.Append("</output>");

             
            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), "100000006", "SelectEffectiveRegister", "有效挂号查询");
            return sbrtnXML.ToString();
        }
        /// <summary>
        /// 消费明细查询3.7
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        private string SelectDetialExpend(string InValue)
        {
            // Handles code 401, which lists fee details for the patient linked to a bank card
            // between BeginTime and EndTime.
            IBankHisFactoryInterFace bf = new BankHisFactoryInterFace();
            XmlDocument xmlDoc = new XmlDocument();
            StringBuilder sbrtnXML = new StringBuilder();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(InValue);
            string BankCardNo = GetXmlNodeValue(xmlDoc, "data", "BankCardNo");
            // The time bounds are passed to the query exactly as received, with no parsing here.
            string BeginTime = GetXmlNodeValue(xmlDoc, "data", "BeginTime");
            string EndTime = GetXmlNodeValue(xmlDoc, "data", "EndTime");
            FacePatComm fpc = new FacePatComm(hisDataObj);
            DataSet ds = null;
            string strErr = "";
            OutCards summs = null;
            try
            {
                summs = fpc.GetOutCardsByBankNo(BankCardNo);
                 OutCards ocard = null;
                 string checkstatus = fpc.CheckOutCardsStatus(summs?.OutCardNo, 1, out ocard);
                if (summs == null || checkstatus != "")
                {
                    strErr = "该就诊卡当前不可用或未签约！";
                }
                else
                {
                    // The charge object is built from the inherited transfer and hisDataObj.
                    ZYHISBLLComm.ChargeFee.IChargeBL ss = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    ds = ss.QueryInvoiceDeatilByDateAndoutPatId(BeginTime, EndTime, summs.OutPatId);
                    if (ds == null || ds.Tables[0].Rows.Count == 0)
                    {
                        strErr = "该患者没有费用信息！";
                    }
                }
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
            }
            sbrtnXML.Append("<output>");
            sbrtnXML.Append("<ReturnValue>" + (strErr == "" ? "1" : "0") + "</ReturnValue>");
            sbrtnXML.Append("<ErrMsg>" + strErr + "</ErrMsg>");
            // Unlike the department and registration lists, an empty result here also gets the
            // placeholder Row with Count 0.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                sbrtnXML.Append("<Count>" + ds.Tables[0].Rows.Count.ToString() + "</Count>");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    sbrtnXML.Append("<Row>");
                    sbrtnXML.Append("<Itemcode>" + ds.Tables[0].Rows[i]["CHARGE_CODE"].ToString() + "</Itemcode>");
                    sbrtnXML.Append("<Itemname>" + ds.Tables[0].Rows[i]["CHARGE_NAME"].ToString() + "</Itemname>");
                    sbrtnXML.Append("<unit>" + ds.Tables[0].Rows[i]["UNIT"].ToString() + "</unit>");
                    // The amount tag carries QUANTITY and the sum tag carries GET_AMOUNT.
                    sbrtnXML.Append("<amount>" + ds.Tables[0].Rows[i]["QUANTITY"].ToString() + "</amount>");
                    sbrtnXML.Append("<sum>" + ds.Tables[0].Rows[i]["GET_AMOUNT"].ToString() + "</sum>");
                    sbrtnXML.Append("<ExecDept>" + ds.Tables[0].Rows[i]["EXE_DEPT_NAME"].ToString() + "</ExecDept>");
                    sbrtnXML.Append("<DeptName>" + ds.Tables[0].Rows[i]["BILL_DEPT_NAME"].ToString() + "</DeptName>");
                    sbrtnXML.Append("</Row>");
                }
            }
            else
            {
                sbrtnXML.Append("<Count>" + 0 + "</Count>");
                sbrtnXML.Append("<Row>");
                sbrtnXML.Append("<Itemcode></Itemcode>");
                sbrtnXML.Append("<Itemname></Itemname>");
                sbrtnXML.Append("<unit></unit>");
                sbrtnXML.Append("<amount></amount>");
                sbrtnXML.Append("<sum></sum>");
                sbrtnXML.Append("<ExecDept></ExecDept>");
                sbrtnXML.Append("<DeptName></DeptName>");
                sbrtnXML.Append("</Row>");
            }
            sbrtnXML.Append("</output>");
            bf.AddBanServiceLog(InValue, sbrtnXML.ToString(), "100000006", "SelectDetialExpend", "消费明细查询");
            return sbrtnXML.ToString();
        }

        /// <summary>
        /// 读取XML节点值
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            // Builds an absolute path such as /data/BankCardNo. An empty element yields "", while
            // a missing one makes SelectSingleNode return null and reading InnerText throw
            // NullReferenceException.
            string strTmp = "";
            strTmp = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return strTmp;
        }
        /// <summary>
        /// 签约登记
        /// </summary>
        /// <param name="outPAT"></param>
        /// <param name="BankCardNo"></param>
        /// <returns></returns>
        private decimal SignContractNoHis(OutPAT outPAT,string BankCardNo)
        {
            // Creates a patient and a card for SignContract inside one Transfer. It returns the
            // new patient id, or -1 when the save reports failure.
            Transfer trans = new Transfer();
            ICreateSerial dalSerial = ZYHISDAL.ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>();
            // Both ids are taken from the serial generator before anything is saved.
            decimal outCardid = dalSerial.GetNewSerial("OUT_CARD_ID");
            decimal outPatId = dalSerial.GetNewSerial("OUT_PAT_ID");
            // The ids are written back into outPAT so the caller can read the new OutPatId from
            // its own object.
            outPAT.OutCardId = outCardid;
            outPAT.OutPatId = outPatId;
            OutCards card = new OutCards();
            card.OutCardId = outCardid;
            // The card number is the patient code, and the card starts with status 0, type 1 and a
            // fixed hospital id, already bound to the bank card.
            card.OutCardNo = outPAT.OutPatCode;
            card.HospitalId = "819";
            card.OutPatId =outPatId;
            card.CardStatus = 0;
            card.CardType = 1;
            card.PatAccountId = outPAT.PatAccountId;
            card.SignBankCardCode = BankCardNo;
            try
            {
                ZYHISBLLComm.Out.AbstractOutPatBL bl = new ZYHISBLLComm.Out.OutPatBL(trans, hisDataObj);
                DataTable dt = new DataTable();
                // True commits the queued patient and card together; false rolls them back.
                var isOk = bl.AddNewOutPatient(outPAT, card, dt, true);
                if (isOk)
                {
                    trans.ExecuteAll();
                    return outPAT.OutPatId;
                }
                else
                {
                    trans.RollbackTran();
                    return -1;
                }
            }
            catch (Exception)
            {
                trans.RollbackTran();
                // The original exception message is replaced, so SignContract's ErrMsg shows only
                // this text.
                throw new Exception("无his卡号患者签约失败！");
            }
           
        }
    }
}
