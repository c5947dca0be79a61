/*
 * Serves LabBll web operations that each resolve an operator, set context on the shared hisDataObj
 * field (operator, hospital, department or ward), call the data or business layer and return an
 * XML string. The writes cover a green-channel record, a doctor visit record and a refund flag on
 * invoice details. They stage work on a Transfer, roll back and return early on failure, and call
 * ExecuteAll only after the try block. The rest check a registration's validity window, cancel
 * refund requests and list ward patients and their uncopied orders, turning any exception into a
 * result of 0 with its message.
 */
using System;
using System.Linq;
using System.Text;
using System.ServiceModel.Activation;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Web;
using ZYHISBLLComm;
using ZYUtilTools;
using ZYHISDAL;
using ZYHISModel;
using ZYHISDAL.Admin;
using Newtonsoft.Json.Linq;
using ZYUtilTools.FTP;
using RestSharp;
using Newtonsoft.Json;


namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {

        /// <summary>
        /// 修改是否急诊绿色通道病人表
        /// </summary>
        /// <param name="OperatorId">操作员Id</param>
        /// <param name="outpatid">门诊患者Id 必填</param>
        /// <param name="InValue"></param>
        /// <xml>
        ///          <data>
        ///              <RegisterId>挂号流水Id</RegisterId>
        ///              <Greenchannelstatus>绿色通道状态1 只对急诊门诊有效</Greenchannelstatus>
        ///              <Centralstatus>中心检开关状态  0关闭  1开启</Centralstatus>
        ///              <validitytime>挂号医生な操作绿色通道的时间</validitytime>
        ///              <Standby>备用字段</Standby>
        ///              <Extension>扩展字段</Extension>
        ///              <Flagsettle>如果存在开启绿色通道时产生的费用  0未结算 1已结算</Flagsettle>
        ///          </data>
        ///         
        /// </xml>
        /// <returns></returns>
        public string UpdateEmergencyCentral(string OperatorId, string outpatid,  string InValue)
        {


            //返回值
            string returnVal = "0";

            //错误信息
            string errMsg = "";
            // Declared but not read again in this method.
            string patTblId = "";

            // Stays empty on every path, so the reply's second slot is empty except on the DAL
            // failure branch, which passes "-1" there instead.
            string addXml = "";

            // Default used when the request has no Flagsettle node or it is empty; the documented
            // values are 0 and 1, so 2 marks "not supplied".
            int Flagsettle =2;

            //获取当前时间
            if (hisDataObj == null)
            {
                // The database object is needed before the try block because its DateTimeNow
                // supplies the default validity time and the create/modify timestamps. An
                // exception here escapes to the caller instead of becoming an XML error reply.
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }


            DateTime dtNow = hisDataObj.DateTimeNow;
            try
            {
                string RegisterId = "";
                string Greenchannelstatus = "";
                string Centralstatus = "";
                // Defaults to the database "now" read above, so a request without validitytime
                // gets the same value as CreateTime and ModifyTime.
                DateTime validitytime = dtNow;
                string Standby = "";
                string Extension = "";

                // A fresh Transfer is assigned to the shared field for each call; all DAL work
                // below is staged on it until ExecuteAll or RollbackTran.
                transfer = new Transfer();

                //填充HISDataObj对象
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The operator id is stored before validation and is later copied to the record's
                // OperatorId.
                hisDataObj.UserSysId = OperatorId;

                // An unknown or voided account throws, which the catch turns into a result of 0
                // carrying the Chinese message and writes to the error log.
                SystemUser oper = GetSysUser(OperatorId);
                if (oper == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (oper.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // Hospital and department come from the operator's account, not from the request;
                // the department becomes OperatorDeptId.
                hisDataObj.HospitalId = oper.HospitalId;
                hisDataObj.DeptId = oper.DeptId;

                // A null or empty InValue skips parsing entirely, so every field keeps its
                // default: empty strings, the current time and Flagsettle 2.
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument doc = new XmlDocument();
                    // Malformed XML makes LoadXml throw an XmlException, which is caught below and
                    // reported with its message.
                    doc.LoadXml(InValue);

                    // Each field is read only when its node under data exists and its text is
                    // non-empty. An empty element such as <RegisterId/> therefore leaves the
                    // default in place rather than clearing it.
                    if (GetXmlNode(doc, "data", "RegisterId") != null && GetXmlNodeValue(doc, "data", "RegisterId") != "")
                    {
                        RegisterId = GetXmlNodeValue(doc, "data", "RegisterId");
                    }

                    if (GetXmlNode(doc, "data", "Greenchannelstatus") != null && GetXmlNodeValue(doc, "data", "Greenchannelstatus") != "")
                    {
                        Greenchannelstatus = GetXmlNodeValue(doc, "data", "Greenchannelstatus");
                    }
                    if (GetXmlNode(doc, "data", "Centralstatus") != null && GetXmlNodeValue(doc, "data", "Centralstatus") != "")
                    {
                        Centralstatus = GetXmlNodeValue(doc, "data", "Centralstatus");
                    }
                    if (GetXmlNode(doc, "data", "validitytime") != null && GetXmlNodeValue(doc, "data", "validitytime") != "")
                    {
                        // The text must parse as a date and time; an unparsable value throws
                        // FormatException and the whole call fails through the catch.
                        validitytime = Convert.ToDateTime(GetXmlNodeValue(doc, "data", "validitytime"));
                    }
                    if (GetXmlNode(doc, "data", "Standby") != null && GetXmlNodeValue(doc, "data", "Standby") != "")
                    {
                        Standby = GetXmlNodeValue(doc, "data", "Standby");
                    }
                    if (GetXmlNode(doc, "data", "Extension") != null && GetXmlNodeValue(doc, "data", "Extension") != "")
                    {
                        Extension = GetXmlNodeValue(doc, "data", "Extension");
                    }
                    if (GetXmlNode(doc, "data", "Flagsettle") != null && GetXmlNodeValue(doc, "data", "Flagsettle") != "")
                    {
                        // Must be an integer string; for example "1" gives 1, while "yes" throws
                        // FormatException.
                        Flagsettle = Convert.ToInt32(GetXmlNodeValue(doc, "data", "Flagsettle"));
                    }
                }

                // The DAL is bound to the same Transfer, so its update is part of the staged work
                // that ExecuteAll later applies.
                ZYHISDAL.Out.IOutPatDAL iOutPatDAL = GetDALInstance<ZYHISDAL.Out.IOutPatDAL>(transfer);
                ZYHISModel.OUT.GreenChannelCenter outPatInfo = new ZYHISModel.OUT.GreenChannelCenter();

                // Convert.ToDecimal on a null string returns 0, while an empty or non-numeric
                // outpatid throws FormatException and is caught below.
                outPatInfo.Outpatid = Convert.ToDecimal(outpatid);
                outPatInfo.RegisterId = RegisterId;               
                outPatInfo.GreenChannelStatus = Greenchannelstatus;
                outPatInfo.CentralStatus = Centralstatus;
                outPatInfo.ValidityTime = validitytime;
                outPatInfo.OperatorId = hisDataObj.UserSysId;
                outPatInfo.OperatorDeptId = hisDataObj.DeptId;
                outPatInfo.CreateTime = dtNow;
                outPatInfo.ModifyTime = dtNow;
                outPatInfo.Standby = Standby;
                outPatInfo.Extension = Extension;
                outPatInfo.Flagsettle = Flagsettle;
                // The whole model, including both timestamps set to dtNow, is handed to the DAL; a
                // false return means the update did not succeed.
                bool SplitSuccess = iOutPatDAL.UpdateEmergencyCentral(outPatInfo);
                if (!SplitSuccess)
                {
                    // Rolls back and returns at once, so ExecuteAll below is never reached on this
                    // path.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    errMsg = "修改急诊绿色通道患者表失败！";
                    return getReturnXmlStr("0", "-1", errMsg, "");
                }

            }
            catch (Exception ex)
            {
                // Any exception above ends the call here with a rollback and a log entry;
                // returning from the catch keeps ExecuteAll from running.
                returnVal = "0";
                errMsg = ex.Message;
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                ErrorLog.AddErrorLog("LABService.svc.cs", ex.Message, "LabBll.cs>UpdateEmergencyCentral");
                return getReturnXmlStr(returnVal, addXml, errMsg, "");
            }
            // Reached only when the try block finished without returning, so the staged update is
            // applied here.
            transfer.ExecuteAll();
            // errMsg is only set on paths that already returned, so this evaluates to "1" whenever
            // execution gets here.
            returnVal = errMsg == "" ? "1" : "0";
            return getReturnXmlStr(returnVal, addXml, errMsg, "");
        }



        /// <summary>
        /// 添加门诊就诊信息
        /// </summary>
        /// <param name="patId"></param>
        /// <param name="docId"></param>
        /// <param name="deptId"></param>
        /// <param name="registerid"></param>
        /// <returns></returns>
        public string AddDocRegister(string patId, string docId, string deptId,string registerid)
        {
            //返回值
            string returnVal = "0";
            // Remains empty on success; each failure branch below sets it before returning.
            string errMsg = "";
            string addXml = "";
            decimal docRegisterId;
            docRegisterId = 0;
            // Assigned before hisDataObj is checked. The DAL and business objects below use this
            // shared Transfer, and failures roll it back.
            transfer = new Transfer();
            OutPAT pat = null;

            ZYHISBLLComm.FacePatComm facePat = new ZYHISBLLComm.FacePatComm(hisDataObj);

            //获取当前时间
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            DateTime dtNow = hisDataObj.DateTimeNow;
            // The doctor id doubles as the operator id, so the new visit record is attributed to
            // this doctor.
            hisDataObj.UserSysId = docId;

            // These account checks sit outside the try block, so a missing or voided account
            // throws to the caller instead of producing an XML reply.
            SystemUser operUser = GetSysUser(docId);
            if (operUser == null)
            {
                throw new Exception("获取工作人员系统账号信息模型失败！");
            }
            if (operUser.IsInvalid)
            {
                throw new Exception("工作人员系统账号信息已经作废！");
            }          
            hisDataObj.HospitalId = operUser.HospitalId;

            // Built after hisDataObj carries the doctor's id and hospital; it performs both the
            // insert and the lookup of the inserted row.
            ZYHISBLLComm.Out.DocRegisterBLL docRegisterBll = new ZYHISBLLComm.Out.DocRegisterBLL(hisDataObj);

            try
            {
                RegisterInfo register = new RegisterInfo();

                ZYHISDAL.Out.IRegisterDAL reg = GetDALInstance<ZYHISDAL.Out.IRegisterDAL>(transfer);
                // An empty registerid is rejected with "参数错误". A non-empty id must parse as a
                // decimal and must match an existing registration.
                if (registerid != "")
                {
                    register = reg.SelectRegister(Convert.ToDecimal(registerid));
                    if (register == null)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        errMsg = "未获取到对应的挂号信息！";
                        return getReturnXmlStr("0", "", errMsg, "");
                    }
                }
                else
                {
                     // No DAL work has been staged yet, but the rollback keeps every early return
                     // consistent.
                     transfer.LastOperationSuccess = false;
                     transfer.RollbackTran();
                     errMsg = "参数错误！";
                    return getReturnXmlStr("0", "", errMsg, "");
                }
                // The patient is read to take its charge class; if this returns null, the next
                // property access throws and the catch reports the error.
                pat = facePat.GetSingleOutPATById(Convert.ToDecimal(patId));
                ZYHISModel.OUT.DocRegister docRegister = new ZYHISModel.OUT.DocRegister();
                // Registration time, class and EMR class are copied from the stored registration,
                // so the visit record matches the registration it belongs to.
                docRegister.RegisterId = register.RegisterId;
                docRegister.ChargeClassId = pat.ChargeClassId;
                docRegister.OutPatId = Convert.ToDecimal(patId);
                docRegister.CreateTime = dtNow;
                docRegister.RegisterTime = register.RegisterTime;
                // Department and doctor come from the operator account, not from the registration,
                // so another doctor's registration can be attached to this doctor.
                docRegister.DeptId = operUser.DeptId;
                docRegister.DocId = operUser.UserSysId;
                
                docRegister.RegisterClassId = register.RegisterClassId;
                // A new visit starts with no deal id, EMR not yet written, DocRegType 1, not
                // invalid and status 0.
                docRegister.OutDealId = 0;
                docRegister.OutEmrClassId = register.OutEmrClassId;
                docRegister.IsWritedEmr = 0;
                docRegister.DocRegType = 1;
                docRegister.IsInvalid = false;
                docRegister.HospitalId = operUser.HospitalId;
                docRegister.DocRegisterStatus = 0;
                // A false return rolls back and returns before ExecuteAll, so nothing from this
                // call is applied.
                if (!docRegisterBll.AddOneDocRegister(docRegister))
                {
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    errMsg = "就诊信息记录表写入失败！";
                    return getReturnXmlStr("0", "", errMsg, "");
                }           
               // The insert result carries no id, so the row is looked up again by patient,
               // registration and doctor to obtain the generated DocRegisterId.
               ZYHISModel.OUT.DocRegister insertDocRegister = docRegisterBll.GetOutPatDocRegisterByRegisterIdDocId(Convert.ToDecimal(patId), register.RegisterId, docRegister.DocId);
                if (insertDocRegister != null)
                {
                    docRegisterId = insertDocRegister.DocRegisterId;
                }
                // If the lookup found nothing, DocRegisterId stays 0. For registration 1001 and
                // visit 57 the payload is
                // <result><RegisterId>1001</RegisterId><DocRegisterId>57</DocRegisterId></result>.
                addXml = "<result><RegisterId>" + register.RegisterId.ToString() + "</RegisterId><DocRegisterId>" + docRegisterId.ToString() + "</DocRegisterId></result>";
            }
            catch (Exception ex)
            {
                // Errors after the account checks end up here with a rollback, a log entry and
                // result 0.
                returnVal = "0";
                errMsg = ex.Message;
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                ErrorLog.AddErrorLog("LABService.svc.cs", ex.Message, "LabBll.cs>AddDocRegister");
                return getReturnXmlStr(returnVal, addXml, errMsg, "");
            }
            // Runs only when the try block completed, applying the staged insert before the reply
            // is built.
            transfer.ExecuteAll();
            returnVal = errMsg == "" ? "1" : "0";
            return getReturnXmlStr(returnVal, addXml, errMsg, "");
        }

        /// <summary>
        /// 门诊发票是否可退费
        /// </summary>
        /// <param name="IdStr">发票明细编号</param>
        /// <param name="Status"></param>
        /// <returns></returns>
        public string LabOutChargeFlagCanRefund(string IdStr, int Status)
        {

            //返回值
            string returnVal = "0";
            string errMsg = "";
            // Starts as true and is overwritten only when the charge call returns, so an exception
            // before that leaves it true.
            bool updateBool = true;

            // An empty id string throws before the try block, so the caller receives an exception
            // rather than an XML reply.
            if (string.IsNullOrEmpty(IdStr))
            {
                throw new Exception("发票明细编号不能为空！");
            }

            // This local Transfer hides the shared field; it is used only within this method.
            Transfer transfer = new Transfer();

            //获取当前时间
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }

            try
            {

                //计费所 业务实体
                ZYHISBLLComm.ChargeFee.IChargeBL irchgComm = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);

                // IdStr and Status are passed through unchanged to the charge layer, which decides
                // how to split and apply them.
                updateBool = irchgComm.UpdateOutChargeFlagCanRefund(IdStr, Status);

            }
            catch (Exception ex)
            {
                
                // The catch does not return, so control still reaches ExecuteAll below, with
                // errMsg holding the message.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                errMsg = ex.Message;
            }

            // Both paths arrive here: after success it applies the staged update, and after a
            // rollback errMsg makes the result 0.
            transfer.ExecuteAll();
            // The second value reports the charge layer's own boolean. After an exception it stays
            // "1" while returnVal is "0", so the outcome has to be read from returnVal.
            returnVal = errMsg == "" ? "1" : "0";
            return getReturnXmlStr(returnVal, updateBool ? "1" : "0", errMsg, "");
        }

        /// <summary>
        /// 根据挂号id获取挂号记录及挂号其他信息：就诊序号、就诊科室id、就诊科室名称、就诊医生id、就诊医生名称、就诊时间、过期时间
        /// </summary>
        /// <param name="registerId">挂号记录业务主键</param>
        /// <param name="PatId">门诊病人ID</param>
        /// <param name="OutCardNo">门诊卡号</param>
        /// <param name="CardType">卡类型</param>
        /// <returns></returns>
        public string CheckRegisterStatusByRegisterId(decimal registerId, decimal outPatId, string outCardNo, int cardType)
        {
            // The reply is a fixed root element with IsSuccess and ErrorMsg, built by string
            // concatenation.
            StringBuilder sb = new StringBuilder();

            // A local HISDataObj is created here, so this method neither reads nor changes the
            // shared hisDataObj field.
            HISDataObj hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            // This DAL comes from ClassBuilder without a Transfer, because the method only reads.
            ZYHISDAL.Out.IRegisterDAL registerDAL = ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IRegisterDAL>();
            RegisterInfo registerInfo = registerDAL.SelectRegister(registerId);
            // An unknown registration id returns IsSuccess 0 without throwing.
            if (registerInfo == null)
            {
                sb.Append("<root>");
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrorMsg>未找到挂号信息</ErrorMsg>");
                sb.Append("</root>");
                return sb.ToString();
            }
            //获取医生科室信息
            ZYHISBLLComm.SystemUserBL systemUserBL = new ZYHISBLLComm.SystemUserBL(hisDataObj);
            SystemUser systemUser = null;
            // When the registration names a doctor, that doctor's account supplies the department
            // and hospital. A doctor id with no matching account throws, and this method has no
            // catch, so the exception reaches the caller.
            if (!string.IsNullOrEmpty(registerInfo.DocId))
            {
                systemUser = systemUserBL.GetSystemUserById(registerInfo.DocId);
                if (systemUser == null)
                {
                    throw new Exception("获取系统账户失败，userSysId有误");
                }
            }
            if (systemUser != null)
            {
                hisDataObj.DeptId = systemUser.DeptId;
                hisDataObj.UserSysId = registerInfo.DocId;
                hisDataObj.HospitalId = systemUser.HospitalId;
                hisDataObj.SystemUser = systemUser;
            }
            else
            {
                // Registrations without a doctor fall back to the department and hospital stored
                // on the registration itself.
                hisDataObj.DeptId = registerInfo.DeptId;
                hisDataObj.UserSysId = registerInfo.DocId;
                hisDataObj.HospitalId = registerInfo.HospitalId;
            }
            ZYHISBLLComm.Out.OutPatBL outPatBll = new ZYHISBLLComm.Out.OutPatBL(hisDataObj);

            ZYHISBLLComm.FacePatComm facePatComm = new ZYHISBLLComm.FacePatComm(hisDataObj);
            ZYHISBLLMZYSZ.Register.FaceRegister faceRegister = new ZYHISBLLMZYSZ.Register.FaceRegister(hisDataObj);
            ZYHISModel.OutCards outcard = null;
            ZYHISModel.OutPAT outpat = null;
            // The card is looked up by number and type, with 0 as the third argument; the patient
            // is then taken from the card's OutPatId, not from the outPatId parameter.
            outcard = outPatBll.GetOutCards(outCardNo, cardType, 0);
            if (outcard != null)
            {
                outpat = facePatComm.GetSingleOutPATById(outcard.OutPatId);

            }
            // A missing card, or a card whose patient cannot be loaded, returns IsSuccess 0 with
            // the card message.
            if (outcard == null || outpat == null)
            {
                sb.Append("<root>");
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrorMsg>未找到门诊卡信息</ErrorMsg>");
                sb.Append("</root>");
                return sb.ToString();
            }
            // Collects department, doctor, card, patient and charge class, using the outPatId
            // argument for patId.
            ZYHISBLLMZYSZ.Register.CanBeUsedRegisterParam param = new ZYHISBLLMZYSZ.Register.CanBeUsedRegisterParam();
            param.deptId = hisDataObj.DeptId;
            param.docId = hisDataObj.UserSysId;
            param.cardId = outcard.OutCardId;
            param.patId = outPatId;
            param.chargeClassId = outpat.ChargeClassId;
            param.cardNo = outCardNo;
            //返回结果的参数值：1为可用，0为疑似，2为归档，3为失效

            string returnType = string.Empty;
            //新增此规则的判断：判断挂号记录时间与当前时间比较，如果挂号时间超过医院设定的过期时间，则挂号记录失效
            string validTimeStr = ConfigMZYSZ.GetConfigValueForValue("Register", "RegisterValidTime");
            // The configured validity is read as hours and converted to minutes below; this string
            // is not used.
            string unit = "minute";
            // Default validity of 24 hours when the RegisterValidTime setting is empty.
            int time = 24;
            if (validTimeStr != "")
            {
                // A non-numeric setting throws FormatException here, and the exception propagates
                // to the caller.
                time = Convert.ToInt32(validTimeStr);
            }
            //转换成分钟计数
            time = time * 60;
            // With the default, 24 × 60 = 1440 minutes, so a registration made at 08:00 stays
            // valid until 08:00 the next day; a setting of "48" gives 2880 minutes.
            DateTime validTime = registerInfo.RegisterTime.AddMinutes(time);//挂号时间往后推时间参数，为失效日期
            // The comparison uses the database time in hisDataObj. The registration is expired
            // only when its end time is strictly earlier than now.
            if (validTime < hisDataObj.DateTimeNow)
            {
                returnType = "3";//过期则判断为失效
            }
            else
            {
                returnType = "1";//未过期则判断为可用
            }
            //根据方法正确性进行返回值
            if (returnType == "1" || returnType == "2")
            {
                // Valid registrations return IsSuccess 1 with an empty ErrorMsg.
                sb.Append("<root>");
                sb.Append("<IsSuccess>1</IsSuccess>");
                sb.Append("<ErrorMsg></ErrorMsg>");
                sb.Append("</root>");
            }
            else if (returnType == "3")
            {
                // Expired registrations return IsSuccess 0 with the "no longer usable" message.
                sb.Append("<root>");
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrorMsg>此挂号记录已不可使用</ErrorMsg>");
                sb.Append("</root>");
            }
            else
            {
                sb.Append("<root>");
                sb.Append("<IsSuccess>0</IsSuccess>");
                sb.Append("<ErrorMsg>" + param.errorMes + "</ErrorMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();

        }

        /// <summary>
        /// 根据退费申请id，取消退费状态
        /// </summary>
        /// <param name="RefundId">退费申请id</param>
        /// <param name="UserSysId">操作员id</param>
        /// <returns></returns>
        public string CancelBackCost(string RefundIds, string UserSysId)
        {
            // Receives the charge layer's result and becomes the result element, 1 for true and 0
            // for false.
            bool ret = false;
            StringBuilder strXml = new StringBuilder();
            try
            {
                // Raised inside the try, so an empty id list still yields an XML reply with result
                // 0 and this message.
                if (string.IsNullOrEmpty(RefundIds))
                {
                    throw new Exception("退费申请id参数不能为空！");
                }
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;

                // The operator id is stored on hisDataObj before lookup; only a missing account is
                // rejected here.
                SystemUser oper = GetSysUser(UserSysId);
                if (oper == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }

                ZYHISBLLComm.FaceChargeComm faceChargeComm = new ZYHISBLLComm.FaceChargeComm(hisDataObj);
                // All refund ids go to the charge layer as one string together with the fixed
                // argument "3,6", and that layer interprets both.
                ret = faceChargeComm.DropCancelBackChargedRecord(RefundIds, "3,6");


                // ErrMsg is empty on the normal path even when ret is false, so result 0 with no
                // message means the charge layer declined.
                strXml.Append("<root>");
                strXml.Append("<result>" + (ret ? "1" : "0") + "</result>");
                strXml.Append("<ErrMsg>" + "</ErrMsg>");
                strXml.Append("</root>");
            }
            catch (Exception ex)
            {
                // Any exception becomes result 0, with the exception text inserted into ErrMsg as
                // is.
                strXml.Append("<root>");
                strXml.Append("<result>0</result>");
                strXml.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                strXml.Append("</root>");
            }
            return strXml.ToString();
        }

        /// <summary>
        /// 护士工作站同病区患者对象医嘱抄转：患者列表（病区id）
        /// </summary>
        /// <param name="wardId">病区id</param>
        /// <returns></returns>
        public string GetInPatForCopyDocOrder(string wardId, string userSysId)
        {
            // Holds the whole reply; on success it wraps one InPatInfo element per patient inside
            // InPatList.
            StringBuilder strXml = new StringBuilder();
            try
            {
                // An empty ward id throws inside the try and comes back as result 0 with this
                // message.
                if (string.IsNullOrEmpty(wardId))
                {
                    throw new Exception("病区id参数不能为空！");
                }
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;

                SystemUser oper = GetSysUser(userSysId);
                if (oper == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                // The ward id is set on hisDataObj as well as passed to the query.
                hisDataObj.WardId = wardId;

                ZYHISBLLComm.FaceWardsComm faceWardsComm = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                // Returns the ward's patients who have orders waiting to be copied; an empty table
                // yields result 0 with "没有待超转医嘱的患者".
                DataSet ds = faceWardsComm.QueryInPatForCopyDocOrder(wardId);
                // Null checks are evaluated left to right, so a null DataSet never reaches the
                // Tables access.
                if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count == 0)
                {
                    strXml.Append("<root>");
                    strXml.Append("<result>0</result>");
                    strXml.Append("<ErrMsg>没有待超转医嘱的患者</ErrMsg>");
                    strXml.Append("</root>");
                    return strXml.ToString();
                }
                // Emitted only when at least one patient row exists.
                strXml.Append("<root>");
                strXml.Append("<result>1</result>");
                strXml.Append("<InPatList>");
                // Adds a string column to the returned table so each row can carry a same-day
                // admission flag.
                ds.Tables[0].Columns.Add("FLAG_IN_TODAY");
                foreach (DataRow dr in ds.Tables[0].Rows)
                { 
                    // Only the yyyy-MM-dd parts are compared, so admission at 09:00 today gives 1,
                    // while 23:30 the previous day gives 0 even if it was an hour ago. A DBNull
                    // PAT_IN_TIME makes Convert.ToDateTime throw, which is caught below.
                    string beginDt= Convert.ToDateTime(dr["PAT_IN_TIME"]).ToString("yyyy-MM-dd");//录入时间 
                    string nowDt = Convert.ToDateTime(hisDataObj.DateTimeNow).ToString("yyyy-MM-dd");
                    if (beginDt == nowDt)
                    {
                        dr["FLAG_IN_TODAY"]="1";
                    }
                    else
                    {
                        dr["FLAG_IN_TODAY"] = "0";
                    }
                    // Seven fields are copied per row; DBNull values become empty strings through
                    // ToString.
                    strXml.Append("<InPatInfo>");
                    strXml.Append("<patInHosId>").Append(dr["PAT_IN_HOS_ID"].ToString()).Append("</patInHosId>");
                    strXml.Append("<patInHosCode>").Append(dr["PAT_IN_HOS_CODE"].ToString()).Append("</patInHosCode>");
                    strXml.Append("<patBedNo>").Append(dr["BED_NO"].ToString()).Append("</patBedNo>");
                    strXml.Append("<patName>").Append(dr["IN_PAT_NAME"].ToString()).Append("</patName>");
                    strXml.Append("<patSex>").Append(dr["SEX_NAME"].ToString()).Append("</patSex>");
                    strXml.Append("<patAge>").Append(dr["PAT_AGE"].ToString()).Append("</patAge>");
                    strXml.Append("<patDiagnose>").Append(dr["MAIN_DIAG_NAME"].ToString()).Append("</patDiagnose>");               
                    strXml.Append("</InPatInfo>");
                }
                strXml.Append("</InPatList>");
                strXml.Append("<ErrMsg></ErrMsg>");
                strXml.Append("</root>");
            }
            catch (Exception ex)
            {
                // Any exception appends an error root with result 0 and the exception message.
                strXml.Append("<root>");
                strXml.Append("<result>0</result>");
                strXml.Append("<ErrMsg>").Append(ex.Message).Append("</ErrMsg>");
                strXml.Append("</root>");
            }
            return strXml.ToString();
        }

        /// <summary>
        /// 护士工作站同病区患者对象医嘱抄转：抄转医嘱（患者在院id字符串，病区id）
        /// </summary>
        /// <param name="PatInHosIdStr">患者id字符串</param>
        /// <param name="WardId">病区id</param>
        /// <returns></returns>
        public string NurseCopyDocOrderService(string PatInHosIdStr, string WardId,string CureOrderRelationOrderMainIdStr, string UserSysId)
        {
            // Holds the order list reply; the catch replaces it so that a failure returns only the
            // error root.
            StringBuilder strXml = new StringBuilder();
            try
            {
                // Declared but not read again in this method.
                bool ret = false;
                // Both id arguments are required; missing values throw inside the try and become
                // result 0 with the message.
                if (string.IsNullOrEmpty(PatInHosIdStr))
                {
                    throw new Exception("患者id参数不能为空！");
                }
                if (string.IsNullOrEmpty(WardId))
                {
                    throw new Exception("病区id参数不能为空！");
                }
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The operator's department and hospital, together with the ward id, form the
                // context for both order queries below.
                hisDataObj.UserSysId = UserSysId;

                SystemUser oper = GetSysUser(UserSysId);
                if (oper == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                hisDataObj.WardId = WardId;
                hisDataObj.DeptId = oper.DeptId;
                hisDataObj.HospitalId = oper.HospitalId;

                #region 获取医生的未超转医嘱
                // PatInHosIdStr is a comma-separated list such as "101,102". An empty entry, as in
                // "101,,102", makes Convert.ToDecimal throw FormatException.
                IList<decimal> inPatList = new List<decimal>();
                string[] arrList = PatInHosIdStr.Split(',');
                for (int i = 0; i < arrList.Length; i++)
                {
                    inPatList.Add(Convert.ToDecimal(arrList[i]));
                }
                IList<decimal> orderMainIdList = new List<decimal>();

                ZYHISBLLComm.Order.InOrderBL bll = new ZYHISBLLComm.Order.InOrderBL(hisDataObj);
                // The first query returns the doctors' uncopied orders for the listed patients and
                // may contain several rows per order main id.
                DataSet ds = bll.GetNotCopyDocOrder(inPatList);
                if (ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Removes duplicate main ids: rows with ORDER_MAIN_ID 5, 5 and 7 give the
                        // list [5, 7].
                        if (!orderMainIdList.Contains(Convert.ToDecimal(dr["ORDER_MAIN_ID"])))
                        {
                            orderMainIdList.Add(Convert.ToDecimal(dr["ORDER_MAIN_ID"]));
                        }
                    }
                }
                // Without any uncopied main order the second query is skipped and the reply is an
                // error.
                if (orderMainIdList == null || orderMainIdList.Count <= 0)
                {
                    throw new Exception("获取医生未超转医嘱失败！");
                }
                #endregion

                #region 获取待抄转医嘱
                // Optional extra main ids supplied by the caller; when the string is empty, an
                // empty list is passed on.
                IList<decimal> relationOrderMainIdList = new List<decimal>();
                if (!string.IsNullOrEmpty(CureOrderRelationOrderMainIdStr))
                {
                    // Each entry must parse as a decimal, otherwise FormatException ends the call
                    // with result 0.
                    IList<string> cureOrderRelationOrderMainIdList = ZYUtilTools.StringHelper.GetListFromStrJoin(CureOrderRelationOrderMainIdStr, ',');
                    for (int i = 0; i < cureOrderRelationOrderMainIdList.Count; i++)
                    {
                        relationOrderMainIdList.Add(Convert.ToDecimal(cureOrderRelationOrderMainIdList[i]));
                    }
                }

                ZYHISBLLComm.FaceInOrderManage faceInOrderManage = new ZYHISBLLComm.FaceInOrderManage(hisDataObj);
                // The second query combines the deduplicated main ids with the caller's related
                // ids to get the detailed rows that are sent back.
                DataTable dt = faceInOrderManage.GetNotCopyDocOrderForCopy(orderMainIdList, relationOrderMainIdList);
                // An empty result is reported as an error instead of an empty InOrderList.
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("未获取到待抄转医嘱！");
                }
                #endregion
                // The success header is written before the rows; if a row throws partway through,
                // the catch discards this partial output.
                strXml.Append("<root>");
                strXml.Append("<result>1</result>");
                strXml.Append("<ErrMsg></ErrMsg>");
                strXml.Append("<InOrderList>");
                foreach (DataRow dr in dt.Rows)
                {
                    strXml.Append("<InOrderInfo>");
                    strXml.Append("<patInHosId>").Append(dr["PAT_IN_HOS_ID"].ToString()).Append("</patInHosId>");
                    strXml.Append("<inPatId>").Append(dr["IN_PAT_ID"].ToString()).Append("</inPatId>");
                    strXml.Append("<orderMainId>").Append(dr["ORDER_MAIN_ID"].ToString()).Append("</orderMainId>");
                    strXml.Append("<orderStatu>").Append(dr["ORDER_STATUS"].ToString()).Append("</orderStatu>");
                    strXml.Append("<babyId>").Append(dr["BABY_ID"].ToString()).Append("</babyId>");
                    strXml.Append("<chargePrice>").Append(dr["ORDER_ID"].ToString()).Append("</chargePrice>");
                    strXml.Append("<docOrderId>").Append(dr["DOC_ORDER_ID"].ToString()).Append("</docOrderId>");
                    strXml.Append("<dosageUnit>").Append(dr["DOSAGE_UNIT"].ToString()).Append("</dosageUnit>");
                    strXml.Append("<drugSpecId>").Append(dr["DRUG_SPEC_ID"].ToString()).Append("</drugSpecId>");
                    strXml.Append("<durationIntervalTimeSpanId>").Append(dr["DURATION_INTERVAL_TIMESPAN_ID"].ToString()).Append("</durationIntervalTimeSpanId>");
                    strXml.Append("<execDeptId>").Append(dr["EXE_DEPT_ID"].ToString()).Append("</execDeptId>");
                    strXml.Append("<quantity>").Append(dr["QUANTITY"].ToString()).Append("</quantity>");
                    strXml.Append("<packageUnitName>").Append(dr["PACKAGE_UNIT_NAME"].ToString()).Append("</packageUnitName>");
                    // Boolean columns become "1" only when their text is "true" in any case, so
                    // "True" gives 1, while "False" or an empty DBNull gives 0.
                    strXml.Append("<flagContinued>").Append(dr["FLAG_CONTINUED"].ToString().ToLower() == "true" ? "1" : "0").Append("</flagContinued>");
                    strXml.Append("<flagDerive>").Append(dr["FLAG_DERIVE"].ToString()).Append("</flagDerive>");
                    strXml.Append("<deriveType>").Append(dr["DERIVE_TYPE"].ToString()).Append("</deriveType>");
                    strXml.Append("<flagNonCom>").Append(dr["FLAG_NONCOM"].ToString().ToLower() == "true" ? "1" : "0").Append("</flagNonCom>");
                    strXml.Append("<flagStatu2>").Append(dr["FLAG_STATUS2"].ToString().ToLower() == "true" ? "1" : "0").Append("</flagStatu2>");
                    strXml.Append("<flagStatu4>").Append(dr["FLAG_STATUS4"].ToString().ToLower() == "true" ? "1" : "0").Append("</flagStatu4>");
                    strXml.Append("<flagStatu5>").Append(dr["FLAG_STATUS5"].ToString().ToLower() == "true" ? "1" : "0").Append("</flagStatu5>");
                    strXml.Append("<flagTakemed>").Append(dr["FLAG_TAKEMED"].ToString().ToLower() == "true" ? "1" : "0").Append("</flagTakemed>");
                    strXml.Append("<memo>").Append(dr["MEMO"].ToString()).Append("</memo>");
                    strXml.Append("<orderClassId>").Append(dr["ORDER_CLASS_ID"].ToString()).Append("</orderClassId>");
                    strXml.Append("<orderClassName>").Append(dr["ORDER_CLASS_NAME"].ToString()).Append("</orderClassName>");
                    strXml.Append("<billDeptId>").Append(dr["ORDER_DEPT_ID"].ToString()).Append("</billDeptId>");
                    strXml.Append("<billDocId>").Append(dr["ORDER_DOC_ID"].ToString()).Append("</billDocId>");
                    strXml.Append("<orderShow>").Append(dr["ORDER_SHOW"].ToString()).Append("</orderShow>");
                    strXml.Append("<orderNo>").Append(dr["ORDER_NO"].ToString()).Append("</orderNo>");
                    strXml.Append("<orderPropId>").Append(dr["ORDER_PROP"].ToString()).Append("</orderPropId>");
                    strXml.Append("<orderSource>").Append(dr["ORDER_SOURCE"].ToString()).Append("</orderSource>");
                    strXml.Append("<orderSpecial>").Append(dr["ORDER_SPECIAL"].ToString()).Append("</orderSpecial>");
                    strXml.Append("<orderText>").Append(dr["ORDER_TEXT"].ToString()).Append("</orderText>");
                    strXml.Append("<orderTypeId>").Append(dr["ORDER_TYPE"].ToString()).Append("</orderTypeId>");
                    strXml.Append("<price>").Append(dr["PRICE"].ToString()).Append("</price>");
                    // Derived orders (FLAG_DERIVE "1") point to their RELATION_ORDER_MAIN_ID, and
                    // every other order points to itself. A row with main id 12, derived from 9,
                    // yields 9, while an underived row 12 yields 12.
                    strXml.Append("<relationOrderMainId>").Append(dr["FLAG_DERIVE"].ToString() == "1" ? dr["RELATION_ORDER_MAIN_ID"].ToString() : dr["ORDER_MAIN_ID"].ToString()).Append("</relationOrderMainId>");
                    strXml.Append("<spec>").Append(dr["SPEC"].ToString()).Append("</spec>");
                    strXml.Append("<specialStatu>").Append(dr["SPECIAL_STATUS"].ToString()).Append("</specialStatu>");
                    strXml.Append("<specialType>").Append(dr["SPECIAL_TYPE"].ToString()).Append("</specialType>");
                    strXml.Append("<speed>").Append(dr["SPEED"].ToString()).Append("</speed>");
                    strXml.Append("<speedMax>").Append(dr["SPEED_END"].ToString()).Append("</speedMax>");
                    strXml.Append("<speedText>").Append(dr["SPEED_TEXT"].ToString()).Append("</speedText>");
                    strXml.Append("<stopDeptId>").Append(dr["STOP_DEPT_ID"].ToString()).Append("</stopDeptId>");
                    strXml.Append("<stopDocId>").Append(dr["STOP_DOC_ID"].ToString()).Append("</stopDocId>");

                    strXml.Append("<drugChargeType>").Append(dr["DRUG_CHARGE_TYPE"].ToString()).Append("</drugChargeType>");
                    strXml.Append("<selfBurdenRatio>").Append(dr["SELF_BURDEN_RATIO"].ToString()).Append("</selfBurdenRatio>");
                    // A constant 1 is emitted for every order, not read from the row.
                    strXml.Append("<dispenseTime>1</dispenseTime>");
                    strXml.Append("<mainOrderProp>").Append(dr["MAIN_ORDER_PROP"].ToString()).Append("</mainOrderProp>");
                    strXml.Append("<pairs>").Append(dr["PAIRS"].ToString()).Append("</pairs>");
                    strXml.Append("<usageId>").Append(dr["USAGE_ID"].ToString()).Append("</usageId>");
                    strXml.Append("<dosage>").Append(dr["DOSAGE"].ToString()).Append("</dosage>");
                    strXml.Append("<frequencyId>").Append(dr["FREQUENCY_ID"].ToString()).Append("</frequencyId>");
                    strXml.Append("<dispenseId>").Append(dr["DISPENSE_ID"].ToString()).Append("</dispenseId>");
                    strXml.Append("<skinTestTypeId>").Append(dr["SKIN_TEST_TYPE_ID"].ToString()).Append("</skinTestTypeId>");
                    strXml.Append("<skinTest>").Append(dr["SKIN_TEST"].ToString()).Append("</skinTest>");
                    strXml.Append("<orderOrderType>").Append(dr["ORDER_ORDER_TYPE"].ToString()).Append("</orderOrderType>");
                    strXml.Append("<isNetWorkingItem>").Append(dr["FLAG_NETWORKING_ITEM"].ToString()).Append("</isNetWorkingItem>");
                    strXml.Append("<isNetWorkingUpLoad>").Append(dr["FLAG_NETWORKING_UPLOAD"].ToString()).Append("</isNetWorkingUpLoad>");

                    // Every order starts with a copy quantity of 0.
                    strXml.Append("<copyQuantity>0</copyQuantity>");
                    // Guarded because the column may be missing from the result, in which case 0
                    // is sent. The other columns are read directly, so a missing one throws
                    // ArgumentException and produces an error reply.
                    strXml.Append("<flagChangeQuantity>").Append(dt.Columns.Contains("FLAG_CHANGE_QUANTITY") ? dr["FLAG_CHANGE_QUANTITY"].ToString() : "0").Append("</flagChangeQuantity>");
                    strXml.Append("<flagAdd>").Append(dr["FLAG_ADD"].ToString().ToLower() == "true" ? "1" : "0").Append("</flagAdd>");
                    strXml.Append("<insertTime>").Append(dr["INSERT_TIME"].ToString()).Append("</insertTime>");
                    strXml.Append("</InOrderInfo>");
                }
                strXml.Append("</InOrderList>");
                strXml.Append("</root>");
            }
            catch (Exception ex)
            {
                // Starting a new builder drops any partially written success XML, so the caller
                // gets only the error root.
                strXml = new StringBuilder();
                strXml.Append("<root>");
                strXml.Append("<result>0</result>");
                strXml.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                strXml.Append("</root>");
            }
            return strXml.ToString();
        }
    }
}
