/*
 * Lets an outside health-record system register outpatients. HealthRecordCommService switches on
 * BusiCode and, for "2001", passes the request XML to CreateOutPatInfo. CreateOutPatInfo reads
 * fields under the /data root through GetXmlNodeValue, builds a working context from the user ID
 * configured as HealthRecordUserSysId, fills an OutPAT model and picks a card number. That number
 * comes from the input, from an existing card found by ID number, or from a newly generated code.
 * If no card with that number and type exists, SavePatInfo draws new IDs and saves patient and
 * card in one Transfer. Each return of CreateOutPatInfo answers with an output element holding
 * ReturnValue, ErrMsg, PatId and OutPatCode.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

using ZYHISBLLComm;
using ZYHISModel;

using System.Data.Common;
using System.Data.SqlClient;
using ZYHISBLLAdmin;
using ZYHISDAL;
using ZYHISBLLComm.PAT;
using ZYHISBLLComm.DICT;
using System.Text;
using ZYHISBLLComm.Out;
using ZYUtilTools;
using ZYHISBLLComm.INTERFACE;
using ZYHISBLLComm.Registers;
using ZYHISBLLComm.InPatManage;


namespace HISWebService.HealthRecord
{
    /// <summary>
    /// HealthRecord 的摘要说明
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "", Namespace = "")]
    [System.ServiceModel.ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class HealthRecord : AbstractBLL, IHealthRecord
    {

        public void DoWork()
        {
        }



        #region 群健康接口
        /// <summary>
        /// Only BusiCode "2001" is handled; other codes return just the XML declaration, which is
        /// also prepended to CreateOutPatInfo's output element.
        /// </summary>
        public string HealthRecordCommService(string BusiCode, string InValue)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "2001":
                    sb.Append(CreateOutPatInfo(InValue));  //创建患者信息
                    break;

            }
            return sb.ToString();
        }


        /// <summary>
        /// 根据入参信息，创建门诊患者信息
        /// </summary>
        /// <param name="InValue">入参信息</param>
        /// <returns></returns>
        private string CreateOutPatInfo(string InValue)
        {
            // XmlResolver is set to null before LoadXml so the parser resolves no external
            // resources. Malformed InValue makes LoadXml throw, and that exception is not caught
            // in this method.
            XmlDocument InXmlDoc = new XmlDocument();
            InXmlDoc.XmlResolver = null;
            StringBuilder outXmlParam = new StringBuilder();
            InXmlDoc.LoadXml(InValue);
            // ReturnValue codes used below: "1" means a patient was created or found, "0" means
            // failure, and "101" means a card with that number and type already exists.
            string ReturnValue = "1";//是否成功

            //群健康调用时，传入的医生并不是从HIS系统获取到的。因此使用配置的UserSysId
            string healthRecordUserSysId = ConfigContent.GetConfigValue("HealthRecordUserSysId");
            // An empty configured value stops the request before any lookup, answering ReturnValue
            // 0 with empty PatId and OutPatCode.
            if (healthRecordUserSysId == "")
            {
                outXmlParam.Append("<output>");
                outXmlParam.Append("<ReturnValue>0</ReturnValue>");
                outXmlParam.Append("<ErrMsg>未配置医生Id,请配置MASSUN.BRARIBEX.CONFIG_CONTENT中HealthRecordUserSysId的值</ErrMsg>");
                outXmlParam.Append("<PatId></PatId>");
                outXmlParam.Append("<OutPatCode></OutPatCode>");
                outXmlParam.Append("</output>");
                return outXmlParam.ToString();
            }
            ISystemUserBL systemUserBL = new SystemUserBL(hisDataObj);
            // The user is looked up with the current hisDataObj, which is then replaced. The new
            // context carries the configured user ID, WorkStationId -1 and the user's DeptId, and
            // every business object created after this point uses it.
            SystemUser user = systemUserBL.GetSystemUserById(healthRecordUserSysId);
            if (user != null)
            {
                hisDataObj = new HISDataObj(DateTime.Now);//添加的时候工作站为-1
                hisDataObj.UserSysId = healthRecordUserSysId;//用户的id添加医生的Id,后面来数据进行规范
                hisDataObj.WorkStationId = -1;
                hisDataObj.DeptId = user.DeptId;//用户的科室，从这里的user中取得科室的id
            }
            else
            {
                outXmlParam.Append("<output>");
                outXmlParam.Append("<ReturnValue>0</ReturnValue>");
                outXmlParam.Append("<ErrMsg>没有此医生，请修改配置MASSUN.BRARIBEX.CONFIG_CONTENT中HealthRecordUserSysId的值，或者去系统管理-用户维护中维护，填写正确的UserSysId</ErrMsg>");
                outXmlParam.Append("<PatId></PatId>");
                outXmlParam.Append("<OutPatCode></OutPatCode>");
                outXmlParam.Append("</output>");
                return outXmlParam.ToString();
            }

            FacePatComm FacePatComm = new FacePatComm(hisDataObj);//患者树的公共类
            OutCards outCards = null;
            OutPAT outPAT = new OutPAT();
            string ErrMsg = "";
            decimal outPatId = -1;//门诊患者的ID

            DictBL dictBL = new DictBL(hisDataObj);
            OutPatBL outPatBL = new OutPatBL(hisDataObj);//门诊患者ID
            // CardNo may be empty; a card number is then generated further down.
            outPAT.OutPatCode = GetXmlNodeValue(InXmlDoc, "data", "CardNo");
            try
            {
                // GetXmlNodeValue throws when the node is absent, and Convert.ToInt32 throws on
                // non-numeric text; this catch turns both cases into card type 1.
                outPAT.CardType = Convert.ToInt32(GetXmlNodeValue(InXmlDoc, "data", "CardType"));
            }
            catch (Exception)
            {
                outPAT.CardType = 1;
            }

            outPAT.PatName = GetXmlNodeValue(InXmlDoc, "data", "PatName");
            // Sex text maps 男 to 1, 女 to 2 and 未知 to 0; anything else, including an empty node,
            // maps to 3. A missing Sex node throws instead.
            if (GetXmlNodeValue(InXmlDoc, "data", "Sex") == "男")
            {
                outPAT.Sex = 1;
            }
            else if (GetXmlNodeValue(InXmlDoc, "data", "Sex") == "女")
            {
                outPAT.Sex = 2;
            }
            else if (GetXmlNodeValue(InXmlDoc, "data", "Sex") == "未知")
            {
                outPAT.Sex = 0;
            }
            else
            {
                outPAT.Sex = 3;
            }
            // BirthDate and the other fields read without a try must be present. DateTime.Parse
            // also throws on text it cannot parse, and these exceptions leave the method without
            // any output element.
            outPAT.Birthdate = DateTime.Parse(GetXmlNodeValue(InXmlDoc, "data", "BirthDate"));
            outPAT.PatIdcard = GetXmlNodeValue(InXmlDoc, "data", "IdCardNo");
            //先查第三方的Id，在确认Address
            outPAT.AddressId = dictBL.AddAddress(GetXmlNodeValue(InXmlDoc, "data", "Address"));
            outPAT.Postcode = GetXmlNodeValue(InXmlDoc, "data", "PostCode");
            outPAT.CompanyId = dictBL.AddCompany(GetXmlNodeValue(InXmlDoc, "data", "Company"));
            outPAT.Telphone = GetXmlNodeValue(InXmlDoc, "data", "Telphone");
            // ChargeClassId comes from the request, while ChargeClassName is always set to 自费
            // whatever ID was sent.
            outPAT.ChargeClassId = Convert.ToInt32(GetXmlNodeValue(InXmlDoc, "data", "ChargeClassId"));
            outPAT.ChargeClassName = "自费";
            outPAT.CountryId = "-1";
            outPAT.CityId = "-1";
            outPAT.TownId = "-1";
            outPAT.ManageType = 1;
            // GetCodeByString is called twice on the name: element 1 of its result becomes
            // InputCode and element 0 becomes FullCode.
            outPAT.InputCode = PYUtil.GetCodeByString(outPAT.PatName)[1];
            outPAT.FullCode = PYUtil.GetCodeByString(outPAT.PatName)[0];
            string IsQuery = "0";
            try
            {
                // IsCreateCard "1" gives a generated code without a prefix; any other value, or a
                // missing node, gives an L-prefixed code. Either choice applies only when CardNo
                // is blank.
                IsQuery = GetXmlNodeValue(InXmlDoc, "data", "IsCreateCard");
            }
            catch
            {
                IsQuery = "0";
            }
            string IsReturnCardInfoByPatIdCard = ConfigContent.GetConfigValue("IsReturnCardInfoByPatIdCard");
            // Any configured value other than "1" is treated as "0", so an unset key means cards
            // are not looked up by ID number.
            IsReturnCardInfoByPatIdCard = IsReturnCardInfoByPatIdCard == "1" ? IsReturnCardInfoByPatIdCard : "0";//是否根据身份证查询当前卡信息0-不查询1-根据身份证获取卡号
            //群健康传入的卡号存在可能为空的情况，那么需要系统分配卡号--使用医院系统分配的卡号

            if (IsReturnCardInfoByPatIdCard == "0")
            {
                // Mode 0 never looks for existing cards by ID number: it only picks or generates a
                // card number, checks it, and saves.
                if (IsQuery == "1")
                {
                    //医院卡
                    if (string.IsNullOrWhiteSpace(outPAT.OutPatCode))
                    {
                        outPAT.OutPatCode = outPatBL.GetSpecialOutPatCode(1);
                        outPAT.CardType = 1;
                    }
                }
                else
                {
                    //群健康卡  //群健康卡统一添加前缀L,表示是群健康传入使用的卡号
                    if (string.IsNullOrWhiteSpace(outPAT.OutPatCode))
                    {
                        // For example, if GetSpecialOutPatCode(1) returns a code C, the card
                        // number becomes "L" followed by C, so these cards differ from
                        // hospital-issued ones by the prefix.
                        outPAT.OutPatCode = "L" + outPatBL.GetSpecialOutPatCode(1);//统一使用内部的卡号
                        outPAT.CardType = 1;
                    }
                }
                try
                {
                    // The existence check uses both number and type. When a card exists, nothing
                    // is saved, outPatId stays -1 and ReturnValue is 101; a SavePatInfo result of
                    // -1 maps to 0.
                    outCards = FacePatComm.GetOutCards(outPAT.OutPatCode, outPAT.CardType);
                    if (outCards != null)
                    {
                        ErrMsg = "该卡已经创建患者信息";
                        ReturnValue = "101";
                    }
                    else
                    {
                        outPatId = SavePatInfo(outPAT);
                        ReturnValue = outPatId == -1 ? "0" : "1";
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the check or from SavePatInfo become ErrMsg with ReturnValue
                    // 0 and are still answered with an output element.
                    ErrMsg = ex.Message;
                    ReturnValue = "0";
                }
            }
            else
            {
                // Mode 1 with an ID number reuses a card already linked to that number instead of
                // creating a patient.
                if (outPAT.PatIdcard != "")
                {
                    DataSet ds = new DataSet();
                    DataRow[] drs = null;
                    OutPatBL outpatBL = new OutPatBL(hisDataObj);
                    try
                    {
                        ds = outpatBL.GetCardListByPatIdCardNo(outPAT.PatIdcard);//查询所有的卡
                    }
                    catch (Exception)
                    {
                        ErrMsg = "根据身份证号查询就诊卡失败";
                        ReturnValue = "0";

                    }

                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {

                        //身份证存在多个卡时，按照创建时间来进行排序取得最新创建的那张卡
                        drs = ds.Tables[0].Select("", "CREATE_TIME DESC");
                        // Rows are sorted by CREATE_TIME descending and the loop breaks after the
                        // first row, so the newest card wins. For example, with two cards the
                        // later one's OUT_CARD_NO and OUT_PAT_ID are returned with ReturnValue 1,
                        // and nothing new is created.
                        foreach (DataRow dr in drs)
                        {
                            outPAT.OutPatCode = dr["OUT_CARD_NO"].ToString();
                            outPatId =Convert.ToDecimal(dr["OUT_PAT_ID"].ToString());

                            break;
                        }
                        ReturnValue = "1";
                    }
                    else
                    {
                        //医院卡
                        if (IsQuery == "1")
                        {
                            if (string.IsNullOrWhiteSpace(outPAT.OutPatCode))
                            {
                                outPAT.OutPatCode = outPatBL.GetSpecialOutPatCode(1);//如果都没有则医院分配一张卡
                                outPAT.CardType = 1;
                            }
                        }
                        else
                        {
                            //群健康卡
                            if (string.IsNullOrWhiteSpace(outPAT.OutPatCode))//如果都没有则群健康分配一张新的卡
                            {
                                outPAT.OutPatCode = "L" + outPatBL.GetSpecialOutPatCode(1);
                                outPAT.CardType = 1;
                            }
                        }
                        //没有则创建（没有群健康卡则创建群健康，否则使用医院卡，如果没有则医院卡）
                        //创建完则返回，否则返回创建失败
                        try
                        {
                            // When no card is found for the ID number, this branch repeats the
                            // mode-0 steps: pick or generate the number, check it, then save.
                            outCards = FacePatComm.GetOutCards(outPAT.OutPatCode, outPAT.CardType);
                            if (outCards != null)
                            {
                                ErrMsg = "该卡已经创建患者信息";
                                ReturnValue = "101";
                            }
                            else
                            {
                                outPatId = SavePatInfo(outPAT);
                                ReturnValue = outPatId == -1 ? "0" : "1";
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrMsg = ex.Message;
                            ReturnValue = "0";
                        }
                    }
                }
                else
                {
                    // Mode 1 without an ID number runs the same steps as mode 0.
                    if (IsQuery == "1")//需要找他一张医院的就诊卡，判断身份证否为空
                    {
                        //医院卡
                        if (string.IsNullOrWhiteSpace(outPAT.OutPatCode))
                        {
                            outPAT.OutPatCode = outPatBL.GetSpecialOutPatCode(1);
                            outPAT.CardType = 1;
                        }
                    }
                    else
                    {
                        //群健康卡
                        if (string.IsNullOrWhiteSpace(outPAT.OutPatCode))
                        {
                           outPAT.OutPatCode = "L" + outPatBL.GetSpecialOutPatCode(1);
                            outPAT.CardType = 1;
                        }
                    }
                    try
                    {
                        outCards = FacePatComm.GetOutCards(outPAT.OutPatCode, outPAT.CardType);
                        if (outCards != null)
                        {
                            ErrMsg = "该卡已经创建患者信息";
                            ReturnValue = "101";
                        }
                        else
                        {
                            outPatId = SavePatInfo(outPAT);
                            ReturnValue = outPatId == -1 ? "0" : "1";
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrMsg = ex.Message;
                        ReturnValue = "0";
                    }
                }

            }

            // PatId is -1 whenever no patient was created or found. OutPatCode returns the number
            // actually used, including a generated or reused one.
            outXmlParam.Append("<output>");
            outXmlParam.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            outXmlParam.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            outXmlParam.Append("<PatId>" + outPatId.ToString() + "</PatId>");//群健康患者的Id
            outXmlParam.Append("<OutPatCode>" + outPAT.OutPatCode + "</OutPatCode>");//门诊患者的号，如创建时有系统给定，则返回历史号码
            outXmlParam.Append("</output>");
            return outXmlParam.ToString();
        }

        /// <summary>
        /// 保存门诊病人信息
        /// </summary>
        /// <param name="outPAT"></param>
        /// <returns></returns>
        private decimal SavePatInfo(OutPAT outPAT)
        {
            // New OUT_CARD_ID and OUT_PAT_ID serials are drawn first and written to both the
            // patient model and the new card, tying the card to the patient before the save.
            Transfer tran = new Transfer();
            ICreateSerial sDAL = ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>();
            decimal outCardId = sDAL.GetNewSerial("OUT_CARD_ID");
            decimal outPatId = sDAL.GetNewSerial("OUT_PAT_ID");
            outPAT.OutCardId = outCardId;
            outPAT.OutPatId = outPatId;
            OutCards outCards = new OutCards();
            outCards.OutCardId = outCardId;
            outCards.OutCardNo = outPAT.OutPatCode;
            outCards.HospitalId = hisDataObj.HospitalId;
            outCards.OutPatId = outPatId;
            // The card is saved as the patient's master card with CardStatus 0, the model's
            // CardType and PatAccountId, the context's HospitalId and an empty operator ID.
            outCards.CardStatus = 0;
            outCards.CardType = outPAT.CardType;
            outCards.PatAccountId = outPAT.PatAccountId;
            outCards.IsMasterCard = true;
            outCards.CreateOperatorId = "";
            outCards.CreateTime = DateTime.Now;

            try
            {
                AbstractOutPatBL outPatBL = new OutPatBL(tran, hisDataObj);
                // AddNewOutPatient runs with tran and an empty DataTable. A true result leads to
                // ExecuteAll and the new OutPatId; a false result leads to a rollback and -1.
                bool IsSaveSuccess = outPatBL.AddNewOutPatient(outPAT, outCards, new DataTable(), true);
                if (IsSaveSuccess)
                {
                    tran.ExecuteAll();
                    return outPAT.OutPatId;
                }
                else
                {
                    tran.RollbackTran();
                    return -1;
                }
            }
            catch
            {
                // Any exception rolls the Transfer back and is rethrown as a new exception with a
                // fixed message, which CreateOutPatInfo reports as ErrMsg. The original
                // exception's details are not carried over.
                tran.RollbackTran();
                throw new Exception("创建患者信息失败");
            }
        }

        /// <summary>
        /// 获取xml子节点值
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            // Builds the path /rootName/nodeName; for example, rootName "data" and nodeName
            // "PatName" give /data/PatName. SelectSingleNode returns null when nothing matches, so
            // a missing node throws NullReferenceException on InnerText rather than returning the
            // empty default.
            string result = "";
            result = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;

            return result;


        }
        #endregion




    }
}
