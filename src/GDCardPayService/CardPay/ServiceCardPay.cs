/*
 * Exposes outpatient card payment, charging, refund requests, card recharge, balance lookups and
 * invoice queries as service methods that other systems call with plain string arguments. Most
 * public methods first make sure the shared hisDataObj exists and then write the caller's
 * department, operator and hospital onto it. Those values stay on the instance and feed every
 * business object built later in the same call. The actual work is handed to Face*, *BL and DAL
 * objects. Methods that change several records give them one Transfer, then finish with
 * ExecuteAll, or with RollbackTran when a step fails or throws. Configuration keys read through
 * ConfigContent and ConfigMZSK decide which branches run, and results come back as "SUC" or a
 * message text, as hand-built XML strings carrying state codes, or as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISDAL.Charge;
using ZYHISDAL.DICT;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYHISModel.DICT;
using ZYHISModel.Event;
using ZYHISModel.Order;
using ZYHISModel.Order.Refund;
using ZYHISDAL.ODI;
using ZYUtilTools;
using System.Collections;
using ZYHISBLLComm.Bill;
using ZYHISBLLComm.CardPayment;
using ZYHISBLLComm.ChargeFee;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.Drug;
using ZYHISBLLComm.Event;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.Out;
using ZYHISBLLComm.UploadCharge;
using ZYHISDAL.COMM;
using ZYHISDAL.InPat;
using ZYHISDAL.Out;
using ZYHISDAL.Pivas;
using ZYHISDAL.RIS;
using ZYHISModel.Charge;
using ZYHISDAL.HDM.Charge;
using ZYHISModel.HDM.Charge;
using ZYHISBLLComm.MobilePayment;
using ZYHISModel;
using ZYHISBLLMZSK;
using ZYHISModel.InPat.Basic.InPatTransfer;
using ZYHISModel.MobilePayment;
using ZYHISModel;
using ZYHISModel.Pivas;
using ZYHISBLLMZSK.Charge;
using System.ServiceModel.Web;
using System.Web;
using ZYHISModel.InPat;
using ZYHISModel.MZForPrint;
using ZYHISModel.Order.Drug;
using System.Data;
using ZYHISBLLMZSK.Invoice;
using System.Xml;
using Newtonsoft.Json;
using ZYHISModel.Charge.HisRechargeForJKReport;
using ZYHISBLLMZSK.Charge.OutCharge;

namespace HISWebService.CardPay
{
    /// <summary>
    /// IncludeExceptionDetailInFaults lets an exception that escapes a method reach the caller as
    /// fault detail. Most methods here catch exceptions themselves and put the message into their
    /// string result, so faults arise mainly from parsing steps placed before a method's try block.
    /// </summary>
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "", Namespace = "")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class ServiceCardPay : AbstractBLL, IServiceCardPay
    {
        /// <summary>
        /// Has an empty body, so calling it changes nothing and returns nothing.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null argument, appends "Suffix" to StringValue only
        /// when BoolValue is true, and returns the same instance it received, changed in place.
        /// </summary>
        public CompositeType GetDataUsingDataContract(CompositeType composite)
        {
            if (composite == null)
            {
                throw new ArgumentNullException("composite");
            }
            if (composite.BoolValue)
            {
                composite.StringValue += "Suffix";
            }
            return composite;
        }

        /// <summary>
        /// Returns its argument unchanged, so a caller can use it as a round-trip check of the
        /// service.
        /// </summary>
        public string TestMethod(string value)
        {
            return value;
        }

        /// <summary>
        /// 获取操作员所属医院Id
        /// </summary>
        /// <param name="systemUserId">操作员编码</param>
        /// <returns></returns>
        public string GetSysUserHospitalId(string systemUserId)
        {
            // Looks the operator up by id and returns the user's HospitalId, or an empty string
            // when no user matches. Callers assign the result straight to hisDataObj.HospitalId,
            // so an unknown operator leaves the hospital context empty for the rest of the call.
            SystemUserBL systemBLL = new SystemUserBL(hisDataObj);
            SystemUser ssystem = systemBLL.GetSystemUserById(systemUserId);
            if (ssystem == null)
                return "";
            return ssystem.HospitalId;
        }

        /// <summary>
        /// 发药处通过门诊缴费号执行非己方医嘱缴费
        /// </summary>
        /// <param name="outPatId">门诊缴费号</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string PayForOutChargeByExeDept(string outPatId, string exeDeptId,
            string userSysId)
        {
            // Charges every pending item this department executes for one outpatient through card
            // payment and returns "SUC", or the first failure text met along the way.
            string message = "";
            // hisDataObj is created only when the instance has none yet. The next lines overwrite
            // DeptId, UserSysId and HospitalId on it, so the context of an earlier call on the
            // same instance is replaced rather than reused.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //实例化一个执行类
            FaceChargeComm faceCharge = new FaceChargeComm(hisDataObj);

            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            // Convert.ToDecimal sits before the try block, so a non-numeric outPatId throws
            // FormatException out of the method instead of becoming a returned message.
            OutPAT outPat = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));
            // A missing patient ends the call early with a message, before any configuration is
            // read or any charge is attempted.
            if (outPat == null)
            {
                message = "获取病人信息失败！";
                return message;
            }
            string result = "";

            string invoicedeaList = "";

            string[] invoiceAry = invoicedeaList.Split(',');
            string[] preferentialAry = invoicedeaList.Split(',');
            string[] medInsuranceAry = invoicedeaList.Split(',');

            // These three lists stay empty here and are passed unchanged to
            // PayProcessForMzOtherDeptService below.
            List<decimal> outChargeDeaIds = new List<decimal>();
            List<decimal> orderdIds = new List<decimal>();
            List<decimal> chargeTmpOrderIds = new List<decimal>();
            try
            {
                // An empty HISCardPayment value is treated as switched off. Only the exact value
                // "1" reaches the charging branch; for example "0" or "2" go to the else branch,
                // which sets the same disabled message.
                string cardPayment = ConfigContent.GetConfigValue("HISCardPayment");
                if (cardPayment == "")
                {
                    cardPayment = "0";
                    message = "未开启卡支付功能！";
                }
                if (cardPayment == "1")
                {
                    OutPatBL outPatBL = new OutPatBL(hisDataObj);
                    // The patient is read again through a second OutPatBL to get ChargeClassId.
                    OutPAT outPatNow = outPatBL.GetOutPat(outPat.OutPatId);
                    int chargeClassId1 = outPatNow.ChargeClassId;
                    IChargeClassDAL chargeClassDAL = ClassBuilder.GetInstance().GetClass<IChargeClassDAL>();
                    NetWorkingPatClassBL netBll = new NetWorkingPatClassBL(hisDataObj);
                    ChargeClassFull chargeClass = chargeClassDAL.SelectChargeClassFull(chargeClassId1);
                    // isNeedMedCard becomes "1" only when all four hold: the charge class is
                    // found, it has a NetworkingPatClassId above 0, that networking class is
                    // found, and its IsOut flag is true. Any missing link leaves it "0".
                    string isNeedMedCard = "0";
                    if (chargeClass != null)
                    {
                        if (chargeClass.NetworkingPatClassId > 0)
                        {
                            NetWorkingPatClass netWorkModel = netBll.GetNetWorkingPatClass(chargeClass.NetworkingPatClassId);
                            if (netWorkModel != null)
                            {
                                if (netWorkModel.IsOut)
                                {
                                    isNeedMedCard = "1";
                                }
                            }
                        }
                    }
                    // A networked patient is sent back to the cashier's desk unless
                    // IsOpenOneCardManyChargeClasses or NetPatCardPay is "1". For example, with
                    // isNeedMedCard "1" and both keys "0", the method returns the go-to-cashier
                    // text without charging.
                    if (isNeedMedCard == "1" && ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") != "1" && ConfigContent.GetConfigValue("NetPatCardPay") != "1")
                    {
                        return "此患者为联网报销病人，请到收款处进行收费！";
                    }
                    //根据发票号，明细启零数组 以及 //账户交易记录数组 进行发票的生成
                    result = faceCharge.PayProcessForMzOtherDeptService(outPat.OutPatId,
                        outPat.OutCardId, outChargeDeaIds, orderdIds, chargeTmpOrderIds);
                    if (result != "SUC")
                    {
                        message = result;
                    }
                }
                else
                {
                    message = "未开启卡支付功能！";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            // "SUC" is returned only when the payment call itself returned "SUC". Otherwise the
            // method returns message, which holds the disabled notice, the payment call's own
            // text, or an exception message.
            return result == "SUC" ? "SUC" : message;
        }

        /// <summary>
        /// 收缴费处通过门诊缴费号及医嘱序号（逗号隔开）执行非己方医嘱缴费
        /// </summary>
        /// <param name="outPatId">门诊缴费号</param>
        /// <param name="orderId">医嘱序号（逗号隔开）</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string PayForOutChargeByOrderId(string outPatId, string orderId, string exeDeptId,
            string userSysId)
        {
            // Same flow as PayForOutChargeByExeDept, but limited to the comma-separated order ids
            // given, with any additional charges created for the patient added in front of them.
            string message = "";
            //添加日志 记录入参信息
            WebserviceLog webLog = new WebserviceLog();
            if (message != "")
            {
                webLog.BusinessCode = message;
                webLog.EventType = 1;
                webLog.InterfaceParam = outPatId + "#" + orderId + "#" + exeDeptId + "#" + userSysId + "#" + message;
                webLog.Memo = "";//备注
                SysSettingsLogBLL.AddWebserviceLog(webLog);
            }
            // Shared context setup: the new or existing hisDataObj is overwritten with this call's
            // department, operator and hospital.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;//操作员
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            //根据门诊缴费号获取门诊病人信息
            OutPAT outPat = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));

            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
            // Creates additional-charge rows for the patient in the pending-charge table and
            // returns their ids as a comma list, or an empty string when none were created.
            // Prepending them means they are charged together with the requested orders; for
            // example "11,12" plus "30" gives "11,12,30".
            string additionalChargesIds = faceChargeComm.creatAdditionalChargesToChargeTmp(outPatId, "", "2");
            if (additionalChargesIds != "")
            {
                orderId = additionalChargesIds + "," + orderId;
            }

            string reason = "";
            string result = "";
            string invoicedeaList = "";

            string[] invoiceAry = invoicedeaList.Split(',');
            // Every part of orderId must be numeric. The parsing loop sits outside the try block,
            // so an empty orderId, or one with a doubled comma such as "30,,31", throws
            // FormatException out of the method.
            string[] orderIdAry = orderId.Split(',');
            string[] medInsuranceAry = invoicedeaList.Split(',');

            List<decimal> outChargeDeaIds = new List<decimal>();
            List<decimal> orderdIds = new List<decimal>();
            if (orderIdAry != null && orderIdAry.Length > 0)
            {
                foreach (string orderItem in orderIdAry)
                {
                    orderdIds.Add(Convert.ToDecimal(orderItem));
                }
            }
            List<decimal> chargeTmpOrderIds = new List<decimal>();
            try
            {
                // As in the department variant, an empty key and any value other than "1" both
                // leave card payment off.
                string cardPayment = ConfigContent.GetConfigValue("HISCardPayment");
                if (cardPayment == "")
                {
                    cardPayment = "0";
                    reason = "未开启卡支付功能！";
                }
                if (cardPayment == "1")
                {
                    // Networked-patient detection here follows the same four-step lookup as
                    // PayForOutChargeByExeDept.
                    int chargeClassId = outPat.ChargeClassId;
                    IChargeClassDAL chargeClassDAL = ClassBuilder.GetInstance().GetClass<IChargeClassDAL>();
                    NetWorkingPatClassBL netBll = new NetWorkingPatClassBL(hisDataObj);
                    ChargeClassFull chargeClass = chargeClassDAL.SelectChargeClassFull(chargeClassId);
                    string isNeedMedCard = "0";
                    if (chargeClass != null)
                    {
                        if (chargeClass.NetworkingPatClassId > 0)
                        {
                            NetWorkingPatClass netWorkModel = netBll.GetNetWorkingPatClass(chargeClass.NetworkingPatClassId);
                            if (netWorkModel != null)
                            {
                                if (netWorkModel.IsOut)
                                {
                                    isNeedMedCard = "1";
                                }
                            }
                        }
                    }
                    // The networked-patient block also requires at least one parsed order id. With
                    // either configuration override set to "1", networked patients are charged
                    // here as well.
                    if (isNeedMedCard == "1" && orderdIds.Count > 0 && ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") != "1" && ConfigContent.GetConfigValue("NetPatCardPay") != "1")
                    {
                        return "此患者为联网报销病人，请到收款处进行收费！";
                    }
                    //根据发票号，明细启零数组 以及 //账户交易记录数组 进行发票的生成
                    result = faceChargeComm.PayProcessForMzOtherDeptService(outPat.OutPatId,
                        outPat.OutCardId,
                        outChargeDeaIds, orderdIds, chargeTmpOrderIds);
                }
                else
                {
                    reason = "未开启卡支付功能！";
                }
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            // reason holds configuration or exception text. When it is empty, the payment result
            // is used instead. For example, a payment call that returns "SUC" gives "SUC", while
            // one that returns a stock message passes that message through.
            if (reason == "")
            {
                reason = result;
            }
            result = result == "SUC" ? "SUC" : reason;
            if (message != "")
            {
                webLog.BusinessCode = message;
                webLog.EventType = 2;
                webLog.InterfaceParam = result;//返回值
                webLog.Memo = "";//备注
                SysSettingsLogBLL.AddWebserviceLog(webLog);
            }
            return result;
        }

        /// <summary>
        /// XML variant of PayForOutChargeByOrderId. It also accepts credit (patient-sign) payment,
        /// and on success it reports which orders and invoice details were produced.
        /// </summary>
        public string PayForOutChargeByOrderIdXml(string outPatId, string orderId, string exeDeptId,
            string userSysId)
        {
            string message = "";
            //添加日志 记录入参信息
            WebserviceLog webLog = new WebserviceLog();
            if (message != "")
            {
                webLog.BusinessCode = message;
                webLog.EventType = 1;
                webLog.InterfaceParam = outPatId + "#" + orderId + "#" + exeDeptId + "#" + userSysId + "#" + message;
                webLog.Memo = "";//备注
                SysSettingsLogBLL.AddWebserviceLog(webLog);
            }
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;//操作员
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            //根据门诊缴费号获取门诊病人信息
            OutPAT outPat = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));

            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
            // Filled by the ref overload of PayProcessForMzOtherDeptService. Its outChargeList
            // supplies the order and invoice-detail ids written into the success XML.
            ParamCardPayResult paramCardPayResult = null;
            //采用XML返回供机顶盒查询检查检验医嘱可以
            StringBuilder sb = new StringBuilder();
            // Encoding.UTF8.BodyName yields "utf-8", so the declaration reads encoding="utf-8".
            // The root element is closed after the result element is added at the end.
            sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root>");


            string additionalChargesIds = faceChargeComm.creatAdditionalChargesToChargeTmp(outPatId, "", "2");
            if (additionalChargesIds != "")
            {
                orderId = additionalChargesIds + "," + orderId;
            }

            string reason = "";
            string result = "";
            string invoicedeaList = "";

            string[] invoiceAry = invoicedeaList.Split(',');
            string[] orderIdAry = orderId.Split(',');
            string[] medInsuranceAry = invoicedeaList.Split(',');

            List<decimal> outChargeDeaIds = new List<decimal>();
            List<decimal> orderdIds = new List<decimal>();
            if (orderIdAry != null && orderIdAry.Length > 0)
            {
                foreach (string orderItem in orderIdAry)
                {
                    orderdIds.Add(Convert.ToDecimal(orderItem));
                }
            }
            List<decimal> chargeTmpOrderIds = new List<decimal>();
            try
            {

                // An unknown operator throws inside the try block, so the operator-error text ends
                // up in the failure XML rather than escaping the method.
                SystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);
                SystemUser user = systemUserBLL.GetSystemUserById(userSysId);
                if (user == null)
                {
                    throw new Exception("操作员编号错误");
                }
                //卡支付
                string cardPay = ConfigContent.GetConfigValue("HISCardPayment");
                cardPay = cardPay != "1" ? "0" : "1";
                //信用支付
                string outSign = ConfigMZSK.GetConfigValueForValue("PatSignConfig", ConfigMZSK.PatSignConfig.IsOpen.ToString());
                outSign = outSign != "1" ? "0" : "1";
                // A reason set here decides the reply at the end: the success XML is written only
                // when reason is still empty and the payment returned "SUC". Otherwise this text
                // is reported with state 0.
                if (outSign == "1" && cardPay == "1")
                {
                    reason = "卡支付和信用支付不可同时开启，请联系管理员更改！";
                }
                if (cardPay == "0" && outSign == "0")
                {
                    reason = "未开启卡支付或信用支付功能！";
                }
                // Either switch being on is enough to enter the charging branch. The
                // networked-patient check then applies to both payment modes.
                if (cardPay == "1" || outSign == "1")
                {
                    int chargeClassId = outPat.ChargeClassId;
                    IChargeClassDAL chargeClassDAL = ClassBuilder.GetInstance().GetClass<IChargeClassDAL>();
                    NetWorkingPatClassBL netBll = new NetWorkingPatClassBL(hisDataObj);
                    ChargeClassFull chargeClass = chargeClassDAL.SelectChargeClassFull(chargeClassId);
                    string isNeedMedCard = "0";
                    if (chargeClass != null)
                    {
                        if (chargeClass.NetworkingPatClassId > 0)
                        {
                            NetWorkingPatClass netWorkModel = netBll.GetNetWorkingPatClass(chargeClass.NetworkingPatClassId);
                            if (netWorkModel != null)
                            {
                                if (netWorkModel.IsOut)
                                {
                                    isNeedMedCard = "1";
                                }
                            }
                        }
                    }
                    // Any value other than "1" becomes "0". Only "0" lets the networked-patient
                    // check below throw.
                    string canUseNetCardPayByOFFNetPay = ConfigContent.GetConfigValue("IsCanUseNetCardYayByOFFNetPay");
                    canUseNetCardPayByOFFNetPay = canUseNetCardPayByOFFNetPay == "1" ? "1" : "0";
                    // Unlike the string variants, the networked-patient case throws here. The
                    // caught message then becomes the RetMessage of a state-0 reply, and
                    // IsCanUseNetCardYayByOFFNetPay = "1" skips the check entirely.
                    if (isNeedMedCard == "1" && orderdIds.Count > 0 && ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") != "1" && ConfigContent.GetConfigValue("NetPatCardPay") != "1")
                    {
                        if (canUseNetCardPayByOFFNetPay == "0")
                        {
                            throw new Exception( "此患者为联网报销病人，请到收款处进行收费！");
                        }
                    }
                    //根据发票号，明细启零数组 以及 //账户交易记录数组 进行发票的生成
                    result = faceChargeComm.PayProcessForMzOtherDeptService(outPat.OutPatId, outPat.OutCardId,
                        outChargeDeaIds, orderdIds, chargeTmpOrderIds, ref paramCardPayResult);

                }
                else
                {
                    reason = "未开启卡支付或信用支付功能！";
                }
            }
            catch (Exception ex)
            {
                reason = ex.Message;
            }
            // On success each outChargeList entry adds one order id and one invoice-detail id,
            // each followed by a comma, and the trailing comma is then cut off. For example,
            // orders 101 and 102 with details 501 and 502 give "101,102" and "501,502".
            if (reason == "" && result == "SUC")
            {
                reason = result;
                string invoicedeaId = "";
                string orderIds = "";
                if (paramCardPayResult != null && paramCardPayResult.outChargeList.Count > 0)
                {
                    for (int i = 0; i < paramCardPayResult.outChargeList.Count; i++)
                    {
                         orderIds = orderIds + paramCardPayResult.outChargeList[i].OrderId.ToString() + ",";
                         invoicedeaId = invoicedeaId + paramCardPayResult.outChargeList[i].InvoiceDetailId.ToString() + ",";
                    }
                    // Both lists grow in the same loop, so testing only invoicedeaId is enough to
                    // know both need their trailing comma trimmed.
                    if(invoicedeaId!="")
                    {
                        orderIds = orderIds.Substring(0, orderIds.Length - 1);
                        invoicedeaId = invoicedeaId.Substring(0, invoicedeaId.Length - 1);
                    }
                }
                // states 1 marks success. RetMessage holds "SUC", and the two lists pair up by
                // position, so the nth order id belongs to the nth invoice-detail id.
                sb.Append("<result><states>1</states><RetMessage>" + reason + "</RetMessage><outOrderIdList>" + orderIds + "</outOrderIdList><invoiceDeaIdList>" + invoicedeaId + "</invoiceDeaIdList></result>");
            }
            else
            {
                // When nothing was recorded in reason, the payment call's own non-SUC return is
                // reported as the failure text.
                if (reason == "")
                {
                    reason = result;
                }
                // On failure states is 0 and both id lists are empty elements, so callers can read
                // the same tags in either case.
                sb.Append("<result><states>0</states><RetMessage>" + reason + "</RetMessage><outOrderIdList></outOrderIdList><invoiceDeaIdList></invoiceDeaIdList></result>");
            }
            sb.Append("</root>");
            if (message != "")
            {
                webLog.BusinessCode = message;
                webLog.EventType = 2;
                webLog.InterfaceParam = sb.ToString();//返回值
                webLog.Memo = "";//备注
                SysSettingsLogBLL.AddWebserviceLog(webLog);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 按护理采集大类专用的划价方法
        /// </summary>
        /// <param name="outPatId">门诊号</param>
        /// <param name="mainOrderIdStr">采集大类对应的医嘱号，逗号隔开</param>
        /// <param name="exeDeptId"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        public string PayForOutChargeByMainOrderIdStr(string outPatId, string mainOrderIdStr, string exeDeptId,
            string userSysId)
        {
            // Used by nursing collection: the caller passes main-order ids, and the outpatient
            // orders under them are charged.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            //根据门诊缴费号获取门诊病人信息
            OutPAT outPat = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));

            FaceChargeComm faceCharge = new FaceChargeComm(hisDataObj);

            FaceOutOrder faceOutOrder = new FaceOutOrder(hisDataObj);

            DataSet ds = new DataSet();

            // Loads the outpatient order rows that belong to the given main orders. Their
            // OUT_ORDER_ID values become the order list to charge.
            if (mainOrderIdStr != "")
            {
                //获取要划价的明细
                ds = faceOutOrder.GetOutOrdersDsByMainOrderIdStr(outPat.OutPatId, outPat.OutCardId, mainOrderIdStr);
            }
            string orderIds = "";
            // Builds a comma list of OUT_ORDER_ID values and drops the trailing comma. For
            // example, rows 7 and 8 give "7,8", and no rows give an empty string.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                orderIds = orderIds + dr["OUT_ORDER_ID"] + ",";
            }

            if (orderIds != "")
            {
                orderIds = orderIds.Substring(0, orderIds.Length - 1);
            }
            string message = "";
            string result = "";

            string invoicedeaList = "";

            string[] invoiceAry = invoicedeaList.Split(',');
            string[] orderIdAry = orderIds.Split(',');
            string[] medInsuranceAry = invoicedeaList.Split(',');

            List<decimal> outChargeDeaIds = new List<decimal>();
            List<decimal> orderdIds = new List<decimal>();
            List<decimal> chargeTmpOrderIds = new List<decimal>();

            // CheckOutChargeStatus returns "SUC" when it found rows and none has a printed barcode
            // (and it then updates their invoice-detail flags). It returns a barcode-printed
            // message when some do, and an empty string when it found no rows. Any non-empty value
            // is returned at once, so the charging below runs only for an empty check result.
            if (mainOrderIdStr != "")
            {
                message = CheckOutChargeStatus(outPat.OutPatId.ToString(), mainOrderIdStr, exeDeptId,
             userSysId);
            }
            else
            {
                message = "获取医嘱失败！";
            }
            if (message != "")
            {
                return message;
            }
            // Empty parts are skipped here, unlike in the other charging methods. For example,
            // "5,,6" yields 5 and 6.
            if (orderIdAry != null && orderIdAry.Length > 0)
            {
                foreach (string orderItem in orderIdAry)
                {
                    if (!string.IsNullOrEmpty(orderItem))
                    {
                        orderdIds.Add(Convert.ToDecimal(orderItem));
                    }
                }
            }
            try
            {
                // Card payment gating and networked-patient detection below follow
                // PayForOutChargeByExeDept.
                string cardPayment = ConfigContent.GetConfigValue("HISCardPayment");
                if (cardPayment == "")
                {
                    cardPayment = "0";
                    message = "未开启卡支付功能！";
                }
                if (cardPayment == "1")
                {
                    int chargeClassId = outPat.ChargeClassId;
                    IChargeClassDAL chargeClassDAL = ClassBuilder.GetInstance().GetClass<IChargeClassDAL>();
                    NetWorkingPatClassBL netBll = new NetWorkingPatClassBL(hisDataObj);
                    ChargeClassFull chargeClass = chargeClassDAL.SelectChargeClassFull(chargeClassId);
                    string isNeedMedCard = "0";
                    if (chargeClass != null)
                    {
                        if (chargeClass.NetworkingPatClassId > 0)
                        {
                            NetWorkingPatClass netWorkModel = netBll.GetNetWorkingPatClass(chargeClass.NetworkingPatClassId);
                            if (netWorkModel != null)
                            {
                                if (netWorkModel.IsOut)
                                {
                                    isNeedMedCard = "1";
                                }
                            }
                        }
                    }
                    if (isNeedMedCard == "1" && orderdIds.Count > 0 && ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") != "1" && ConfigContent.GetConfigValue("NetPatCardPay") != "1")
                    {
                        return "此患者为联网报销病人，请到收款处进行收费！";
                    }

                    //根据发票号，明细启零数组 以及 //账户交易记录数组 进行发票的生成
                    result = faceCharge.PayProcessForMzOtherDeptService(outPat.OutPatId,
                            outPat.OutCardId, chargeTmpOrderIds, orderdIds, outChargeDeaIds);

                    //计费成功后修改发票明细执行标志
                    if (result == "SUC")
                    {
                        FaceChargeComm faceChargeNew = new FaceChargeComm(hisDataObj);
                        DataTable dstable = faceChargeNew.GetDetialInvoiceId(outPat.OutPatId, mainOrderIdStr);
                        // Takes the shared transfer field, which this method does not assign, so
                        // the charge BL joins whatever transfer the instance currently holds.
                        var chargeBLL = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                        IList<decimal> invoiceIdList = new List<decimal>();
                        foreach (DataRow dr in dstable.Rows)
                        {
                            invoiceIdList.Add(Convert.ToDecimal(dr["INVOICE_DETAIL_ID"]));
                        }
                        // An empty invoice string is passed on when no detail rows came back. What
                        // the flag update does with it is left to
                        // ModifyInvoiceChargeDetailFlagExec.
                        string invoice = "";
                        if (invoiceIdList.Count > 0)
                        {
                            invoice = StringHelper.GetStrJoinFromList(invoiceIdList, ",");
                        }
                        chargeBLL.ModifyInvoiceChargeDetailFlagExec(invoice, true, false, true);
                    }
                }
                else
                {
                    message = "未开启卡支付功能！";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }

            if (message == "")
            {
                message = result;
            }
            // The same fallback as the order-id variant: the payment result replaces an empty
            // message, and only "SUC" passes through as success.
            return result == "SUC" ? "SUC" : message;

        }


        /// <summary>
        /// 按护理采集大类专用的划价方法 --判断医嘱是否能划价or发药 若否 则返回不能缴费的原因
        /// 判断是否打印条码
        /// </summary>
        /// <param name="outPatId">门诊号</param>
        /// <param name="mainOrderIdStr">采集大类对应的医嘱号，逗号隔开</param>
        /// <param name="exeDeptId"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        public string CheckOutChargeStatus(string outPatId, string mainOrderIdStr, string exeDeptId,
            string userSysId)
        {
            // Returns "SUC" when there are rows and none carries FLAG_EXEC, a list of order names
            // with the barcode-printed suffix when some do, and an empty string when no rows were
            // found. PayForOutChargeByMainOrderIdStr relies on these three outcomes.
            string result = "";
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            //根据门诊缴费号获取门诊病人信息
            OutPAT outPat = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));

            FaceChargeComm faceCharge = new FaceChargeComm(hisDataObj);

            FaceOutOrder faceOutOrder = new FaceOutOrder(hisDataObj);

            DataSet ds = new DataSet();

            if (mainOrderIdStr != "")
            {
                //获取要划价的明细 该医嘱是否能划价
                ds = faceOutOrder.CheckOutChargeStatus(outPat.OutPatId, outPat.OutCardId, mainOrderIdStr);
            }
            string message = "";
            // Collects each flagged ORDER_NAME once. The duplicate test is a substring test on the
            // text built so far, so a name contained in an earlier name, such as "A" after "AB",
            // is not added again.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (Convert.ToBoolean(dr["FLAG_EXEC"]))
                {
                    string orderName = dr["ORDER_NAME"].ToString();
                    if (!message.Contains(orderName))
                    {
                        message = message + orderName + ",";

                    }
                }
            }
            // Cuts the trailing comma and appends the barcode-printed suffix. For example, "X,Y,"
            // becomes "X,Y" followed by that text.
            if (message != "")
            {
                message = message.Substring(0, message.Length - 1);
                message += " 条码已打印！";

            }
            else
            {
                // With no printed barcodes and at least one row, the invoice details of these main
                // orders have their execution flags changed through the shared transfer, and "SUC"
                // is returned. Zero rows leave result empty.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    result = "SUC";
                    DataTable dstable = faceCharge.GetDetialInvoiceId(outPat.OutPatId, mainOrderIdStr);
                    var chargeBLL = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    IList<decimal> invoiceIdList = new List<decimal>();
                    foreach (DataRow dr in dstable.Rows)
                    {
                        invoiceIdList.Add(Convert.ToDecimal(dr["INVOICE_DETAIL_ID"]));
                    }
                    string invoice = "";
                    if (invoiceIdList.Count > 0)
                    {
                        invoice = StringHelper.GetStrJoinFromList(invoiceIdList, ",");
                    }
                    chargeBLL.ModifyInvoiceChargeDetailFlagExec(invoice, true, false, true);
                }
            }
            if (message != "")
            {
                result = message;
            }

            return result;

        }

        /// <summary>
        /// 根据刷卡得到的完整卡号获取门诊卡号
        /// </summary>
        /// <param name="cardNo">完整卡号</param>
        /// <returns>门诊卡号</returns>
        public string GetCardInfoByFullNo(string cardNo)
        {
            string outCardNo = "";
            // The decryptor is chosen from the length of the number as swiped, before any
            // bank-card trimming below.
            ICardNoEncrypt cardNoEncrypt = CardNoEncryptFactoryBL.CreateCardNoEncrypt(cardNo.Length);
            //银行卡支付时按银行卡号查找绑定的门诊卡
            if (ConfigContent.GetConfigValue("BankCardPayment") == "1" && cardNo.Length >= 19)
            {
                cardNo = cardNo.Substring(0, cardNo.IndexOf('=') != -1 ? cardNo.IndexOf('=') : 19);
                OutPatBL outPatBLL = new OutPatBL(hisDataObj);
                OutCards outCard = outPatBLL.SelectPatCodeByBankCard(cardNo);
                if (outCard != null)
                {
                    outCardNo = outCard.OutCardNo.ToString();
                }
            }
            // Falls back to decrypting when no bound card was found or bank-card payment is off.
            // cardNo may already have been shortened by the bank-card branch.
            if (outCardNo == "")
            {
                outCardNo = cardNoEncrypt.Decrypt(cardNo);
            }
            return outCardNo;
        }

        /// <summary>
        /// 按划价明细ID串（逗号隔开）进行卡支付计费
        /// </summary>
        /// <param name="AutoId">划价明细ID串</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string PayForOutCharge(string AutoId, string userSysId)
        {
            // Charges the given pending-charge rows (comma-separated AutoIds) to card payment in
            // one transfer and moves their orders on. It returns "SUC" or an error text.
            string message = "";
            ParamCardPayResult payResult = null;
            bool res = false;
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            // Only an empty HISCardPayment value stops this method. Unlike the other charging
            // methods, any other value, including "0", continues to charge.
            string cardPayment = ConfigContent.GetConfigValue("HISCardPayment");
            if (cardPayment == "")
            {
                cardPayment = "0";
                message = "未开启卡支付功能！";
                return message;
            }
            // Parsing sits outside the try block, so an empty or non-numeric id throws
            // FormatException out of the method.
            string[] autoIdAry = AutoId.Split(',');
            List<decimal> autoIdList = new List<decimal>();
            if (autoIdAry != null && autoIdAry.Length > 0)
            {
                foreach (string autoIdItem in autoIdAry)
                {
                    autoIdList.Add(Convert.ToDecimal(autoIdItem));
                }
            }
            // Assigns a fresh Transfer to the shared transfer field. FaceOutFee, FaceOutPrepay and
            // the order DAL all use it, so the invoice creation and the status updates commit or
            // roll back together.
            transfer = new Transfer();
            FaceOutFee faceOutFee = new FaceOutFee(transfer, hisDataObj);
            FaceOutPrepay faceOutPrepay = new FaceOutPrepay(transfer, hisDataObj);
            IOutOrderDAL outOrderDAL = GetDALInstance<IOutOrderDAL>(transfer);
            try
            {
                IList<OutOrderChargeTmp> chargeTmpList = faceOutFee.GetOutOrderChargeTmpByIds(autoIdList);
                // No matching rows leaves res false with an empty message, so the method returns
                // an empty string.
                if (chargeTmpList == null || chargeTmpList.Count == 0)
                {
                    res = false;
                }
                else
                {
                    // All rows are charged against the patient id of the first row, so the ids
                    // passed should belong to one patient.
                    payResult = faceOutPrepay.CashTmpChargeToInvoiceForWebService(chargeTmpList, chargeTmpList[0].PatId, true);
                    //修改医嘱状态
                    foreach (OutOrderChargeTmp chargeTmp in chargeTmpList)
                    {
                        res = outOrderDAL.UpdateOutOrderStatus(chargeTmp.OrderId, 1, 5, false);
                        if (!res)
                        {
                            break;
                        }
                    }
                }
                // TryCommitTran reports a failed commit as false. The transaction is then rolled
                // back and the commit-failure text returned.
                if (!transfer.TryCommitTran())
                {
                    message = "计费失败！";
                    res = false;
                    transfer.RollbackTran();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = false;
                transfer.RollbackTran();
            }
            // Runs whenever CashTmpChargeToInvoiceForWebService produced a result, independently
            // of res. It uses a FaceOutFee built without the transfer.
            if (payResult != null)
            {
                FaceOutFee faceOutFeeNew = new FaceOutFee(hisDataObj);
                faceOutFeeNew.AddLabOutChargeCureSp(payResult.outChargeList);
            }
            return res ? "SUC" : message;
        }

        /// <summary>
        /// 新老支付平台通用接口
        /// 获取病人卡上余额（开启信用支付时含信用额度）
        /// </summary>
        /// <param name="outPatId">门诊缴费号，可用逗号附加登录院区id</param>
        /// <returns>余额，失败时返回“获取失败”</returns>
        public string GetPatBalance(string outPatId)
        {
            // Any failure, including a non-numeric id caught inside the try block, produces the
            // fixed "获取失败" text instead of a number.
            string balance = "获取失败";
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            // The input may carry a hospital id after a comma. For example, "1203,H01" gives
            // outpatient id 1203 and sets hisDataObj.HospitalId to "H01". Conversion happens
            // before the try block, so a non-numeric id throws out of the method.
            string[] input = outPatId.Split(',');
            decimal outPatIdT = Convert.ToDecimal(input[0]);
            if (input.Length > 1)
            {
                hisDataObj.HospitalId = input[1];
            }
            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            OutPAT outPat = outPatBLL.GetOutPat(outPatIdT);
            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
            FaceOutPatsSignInfo faceOutPatsBLL = new FaceOutPatsSignInfo(hisDataObj);
            try
            {
                // When patient signing is enabled and a sign record exists, its real credit line
                // is added to the account amount. For example, an amount of 200 plus a credit line
                // of 500 gives "700".
                decimal lsMoney = 0;
                string isOpen = ConfigMZSK.GetConfigValueForValue("PatSignConfig", ConfigMZSK.PatSignConfig.IsOpen.ToString());
                if (isOpen == "1")
                {
                    OutPatsSignInfo sign = faceOutPatsBLL.GetOutPatsSignInfo(outPatIdT);
                    if (sign != null)
                    {
                        lsMoney = sign.CreditLineReal;
                    }
                }
                balance = (faceChargeComm.GetOutChargeAmountByCompare
                    (ChargeNameForOut.AllCharge, Convert.ToDecimal(outPatIdT)) + lsMoney).ToString();
            }
            catch (Exception)
            {
                balance = "获取失败";
            }
            return balance;
        }
        /// <summary>
        /// 新老支付平台通用接口
        /// 获取病人可支付余额（扣除已划价未收费金额）
        /// </summary>
        /// <param name="outPatId">门诊缴费号，可用逗号附加登录院区id</param>
        /// <returns>余额，失败时返回“获取失败”</returns>
        public string GetPatBalanceCanPay(string outPatId)
        {
            // Returns the card amount minus charges that are priced but not yet paid, as a decimal
            // string, or "获取失败" on any error.
            string balance = "获取失败";
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            string[] input = outPatId.Split(',');
            decimal outPatIdT = Convert.ToDecimal(input[0]);
            if (input.Length > 1)
            {
                hisDataObj.HospitalId = input[1];
            }

            OutPatBL outPatBLL = new OutPatBL(hisDataObj);
            PatAccountBL patAccountBLL = new PatAccountBL(hisDataObj);
            OutPAT outPat = outPatBLL.GetOutPat(outPatIdT);
            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
            try
            {
                // The account amount is turned into a string and parsed back, with an empty string
                // counted as 0. Pending unpaid charges are then subtracted; for example, 300 with
                // 80 pending gives "220".
                balance = faceChargeComm.GetOutChargeAmountByCompare
                    (ChargeNameForOut.AllCharge, Convert.ToDecimal(outPatIdT)) + "";
                // A missing patient makes outPat.OutPatId throw here. The catch then returns the
                // failure text.
                decimal unableOut = patAccountBLL.GetOutOrderChargeTmpAmount(outPat.OutPatId);
                balance = ((Convert.ToDecimal((balance == "") ? "0" : balance)) - unableOut) + "";
            }
            catch (Exception)
            {
                balance = "获取失败";
            }
            return balance;
        }

        /// <summary>
        /// 判断押金余额是否能支付本次费用
        /// </summary>
        /// <param name="PatInHosId">病人ID</param>
        /// <param name="Amount">本次费用</param>
        /// <param name="exeDeptId">操作员科室Id</param>
        /// <returns></returns>
        public string CheckInPatPrepayLeftAmount(decimal PatInHosId, decimal Amount, string exeDeptId)
        {
            // DeptId is set only when a new hisDataObj is created. An existing object keeps
            // whatever department an earlier call left on it.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.DeptId = exeDeptId;
            }
            // FaceLimitCharge takes the shared transfer field as it stands. This method does not
            // assign that field.
            FaceLimitCharge faceLimit = new FaceLimitCharge(transfer, hisDataObj);


            bool res = false;
            string message = "";

            try
            {
                FacePatComm facePatComm = new FacePatComm(hisDataObj);
                PatInHospital patInHosModel = facePatComm.GetPatInHospital(PatInHosId);
                string unAlterable = "";
                if (patInHosModel != null)
                {
                    // Asks whether the inpatient's deposit covers a fixed amount for this charge
                    // only. The ward comes from the patient record.
                    ParamPatCharge paramPat = new ParamPatCharge();
                    paramPat.PatInHosId = PatInHosId;
                    paramPat.ChargeAmount = Amount;
                    paramPat.OrderProperty = OrderPropertyEnum.dynamic;
                    paramPat.WardId = patInHosModel.PatWardId;
                    paramPat.IsOnlyLimitChargeThisTime = true;
                    res = faceLimit.CheckInPatPrepayLeftForClinical(paramPat, ref unAlterable);
                }
                else
                {
                    message = "获取病人信息失败！";
                }
                // Reply rules: "SUC" when the check passes. Otherwise, with PatPreferentialType =
                // "5", the unAlterable text from the check is returned as is, which stays empty
                // when the patient was not found. In all other cases an earlier message is kept,
                // or the insufficient-deposit text is used.
                if (res)
                {
                    message = "SUC";
                }
                else
                {
                    //前置代码文件PatInfoAndOrderData.cs，有对比查询数据字符串进行转换
                    //让医院不需要改代码文件，将预交金不足让提示改成机床医院自有语言，做外部设置
                    string patPrefertType = ConfigContent.GetConfigValue("PatPreferentialType");
                    if (patPrefertType == "5")
                    {
                        message = unAlterable;
                    }
                    else
                    {
                        message = message == "" ? "押金余额不足以支付本次费用！" : message;
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return message;
        }



        /// <summary>
        /// 判断押金余额是否能支付本次费用
        /// </summary>
        /// <param name="PatInHosId">病人ID</param>
        /// <param name="InOrderIdStr">医嘱ID串，逗号隔开</param>
        /// <param name="exeDeptId">操作员科室Id</param>
        /// <returns></returns>
        public string CheckInPatPrepayLeft(decimal PatInHosId, string InOrderIdStr, string exeDeptId)
        {
            // Same deposit check as CheckInPatPrepayLeftAmount, but the amount is derived by
            // FaceLimitCharge from inpatient order ids instead of being passed in.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.DeptId = exeDeptId;
            }
            FaceLimitCharge faceLimit = new FaceLimitCharge(transfer, hisDataObj);


            bool res = false;
            string message = "";
            List<decimal> listInorder = new List<decimal>();
            try
            {
                // Parsing sits inside the try block, so a non-numeric id returns the exception
                // message. An empty string returns the order-fetch-failure text straight away.
                if (InOrderIdStr != "")
                {
                    string[] inOrderList = InOrderIdStr.Split(',');
                    foreach (string item in inOrderList)
                    {
                        listInorder.Add(Convert.ToDecimal(item));
                    }
                    if (listInorder.Count == 0)
                    {
                        message = "获取医嘱失败！";
                        return message;
                    }
                }
                else
                {
                    message = "获取医嘱失败！";
                    return message;
                }
                FacePatComm facePatComm = new FacePatComm(hisDataObj);
                PatInHospital patInHosModel = facePatComm.GetPatInHospital(PatInHosId);
                string unAlterable = "";
                if (patInHosModel != null)
                {
                    // InOrderIdList replaces ChargeAmount here. The other fields match the
                    // amount-based variant.
                    ParamPatCharge paramPat = new ParamPatCharge();
                    paramPat.PatInHosId = PatInHosId;
                    paramPat.InOrderIdList = listInorder;

                    paramPat.OrderProperty = OrderPropertyEnum.dynamic;
                    paramPat.WardId = patInHosModel.PatWardId;
                    paramPat.IsOnlyLimitChargeThisTime = true;
                    res = faceLimit.CheckInPatPrepayLeftForClinical(paramPat, ref unAlterable);
                }
                else
                {
                    message = "获取病人信息失败！";
                }
                if (res)
                {
                    message = "SUC";
                }
                else
                {
                    //前置代码文件PatInfoAndOrderData.cs，有对比查询数据字符串进行转换
                    //让医院不需要改代码文件，将预交金不足让提示改成机床医院自有语言，做外部设置
                    string patPrefertType = ConfigContent.GetConfigValue("PatPreferentialType");
                    // The reply rules are the same as in CheckInPatPrepayLeftAmount.
                    if (patPrefertType == "5")
                    {
                        message = unAlterable;
                    }
                    else
                    {
                        message = message == "" ? "押金余额不足以支付本次费用！" : message;
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return message;
        }


        /// <summary>
        /// 退费处理接口
        /// </summary>
        /// <param name="PatId">门诊号</param>
        /// <param name="BackChargeArr">需要退费的费用明细号，多个用逗号隔开</param>
        /// <returns></returns>
        public string BackProcessForMZ(string PatId, string BackChargeArr, string exeDeptId,
            string userSysId)
        {
            // This local transfer hides the shared field inside this method. FaceChargeComm and
            // the charge BL below both use it, so their work is committed by the ExecuteAll or
            // undone by the RollbackTran in this method.
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            OutPAT outPat = null;
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            FaceChargeComm faceChargeComm = new FaceChargeComm(transfer, hisDataObj);

            AffirmBackCostParam affPara = new AffirmBackCostParam();
            bool res = false;
            string message = "";

            decimal cardId = 0;

            OutPatBL outPatBLLNOW = new OutPatBL(hisDataObj);
            if (PatId != "")
            {
                #region 获取病人信息
                // A missing patient makes outPat.OutCardId throw, and the catch turns it into the
                // patient-fetch-failure message, the same as a non-numeric PatId.
                try
                {
                    decimal modelPat = Convert.ToDecimal(PatId);
                    //获取病人信息
                    outPat = outPatBLLNOW.GetOutPat(modelPat);
                    cardId = outPat.OutCardId;
                }
                catch (Exception)
                {
                    message = "获取病人信息失败！";
                }
                #endregion
                //如果获取到病人信息 继续执行
                if (message == "" && outPat != null)
                {
                    try
                    {
                        //对登记退费的申请单位检查，防止未登记退费导致的退费成功，但是退费记录不生成问题的发生
                        string noReqDetialIdStr = faceChargeComm.CheckReqBeforeBackProcess(Convert.ToDecimal(PatId), BackChargeArr);
                        string isNeedReq = ConfigMZSK.GetConfigValueForValue("RefundConfig", ConfigMZSK.RefundConfigParam.IsRequestForCharge.ToString());
                        if (noReqDetialIdStr != "" && isNeedReq == "1")
                        {
                            message = "存在未申请的退费医嘱：" + noReqDetialIdStr;
                            throw new Exception(message);
                        }
                        //检查是否存在已缴费但是未申请退费的项目  用于非本科室退费申请申请之后取消缴费的项目
                        bool haveNoReqCardFee = faceChargeComm.IsHasCardFeeToRefundNoReq(Convert.ToDecimal(PatId), BackChargeArr);
                        if (haveNoReqCardFee)
                        {
                            transfer.LastOperationSuccess = false;
                            message = "存在卡支付没有申请退费的项目 !";
                            throw new Exception(message);
                        }
                        //根据输入的退费明细ID串得到有效的退费申请主表和明细表的ID串
                        string backReqId = faceChargeComm.GetBackReqId(Convert.ToDecimal(PatId), BackChargeArr);
                        if (backReqId != "")
                        {
                            string[] backckReqArr = backReqId == "" ? null : backReqId.Split(',');
                            decimal patId = Convert.ToDecimal(PatId);
                            decimal cardIdevt = cardId;
                            if (backckReqArr != null && backckReqArr.Length > 0)
                            {
                                foreach (string backReqIdValue in backckReqArr)
                                {
                                    affPara.BackChargeArr.Add(Convert.ToDecimal(backReqIdValue));
                                }
                            }
                            affPara.PatId = patId;
                            affPara.CardId = cardIdevt;
                            res = faceChargeComm.BackProcessForMzOtherDept(affPara, 0);

                            res = transfer.ExecuteAll();
                            message = affPara.Error;//明细存在未申请不可以退费
                        }
                        //如果没有启用项目退费申请 则不需要知道申请单 
                        //执行修改执行标志为待退费和处方类的停止执行标志
                        if (isNeedReq == "0")
                        {
                            //如果用户输入的为全部收费项目的发票列表号 那么发药 检验 检查 明细则不退费
                            DataTable dsdetailTable = faceChargeComm.GetBackDetialInvoiceId(Convert.ToDecimal(PatId), BackChargeArr);

                            var chargeBLL = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                            IList<decimal> invoiceIdList = new List<decimal>();
                            foreach (DataRow dr in dsdetailTable.Rows)
                            {
                                int invoiceType = Convert.ToInt32(dr["INVOICE_TYPE"]);
                                // Only invoice types inside these ranges are included: 1 to 500,
                                // 651 to 700, 2000 to 3000 and 3501 to 4000. For example, 600 and
                                // 3001 are left out, while 651 and 3000 are kept.
                                if ((invoiceType >= 1 && invoiceType <= 500) || (invoiceType >= 651 && invoiceType <= 700)
                                    || (invoiceType >= 2000 && invoiceType <= 3000) || (invoiceType >= 3501 && invoiceType <= 4000))
                                    invoiceIdList.Add(Convert.ToDecimal(dr["INVOICE_DETAIL_ID"]));
                            }
                            string invoice = "";
                            if (invoiceIdList.Count > 0)
                            {
                                invoice = StringHelper.GetStrJoinFromList(invoiceIdList, ",");
                            }
                            affPara.IsSuccess = chargeBLL.ModifyInvoiceChargeDetailFlagExec(invoice, false, false, true);
                            if (!affPara.IsSuccess)
                            {
                                transfer.LastOperationSuccess = false;
                                message = "修改发票明细执行标志失败!";
                                throw new Exception(message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        transfer.RollbackTran();
                        message = ex.Message;
                    }
                }
            } //end if  (PatId != "")
            else
            {
                message = "获取病人信息失败！";
            }
            // A false res with an empty message still returns "SUC". Only a non-empty message
            // turns the reply into a failure.
            if (res)
            {
                return "SUC";
            }
            else
            {
                if (message != null && message != "")
                {
                    return message;
                }
                else
                {
                    return "SUC";
                }
            }

        }

        /// <summary>
        /// 退费处理接口
        /// </summary>
        /// <param name="patId">门诊号</param>
        /// <param name="invoiceDetailIdWithQuantity">需要退费的费用明细号，多个用逗号隔开 "明细号"+"_"+"数量"</param>
        /// <returns></returns>
        public string BackProcessChargeForMZ(string patId, string invoiceDetailIdWithQuantity, string exeDeptId,
            string userSysId)
        {
            // Local transfer shared by FaceChargeComm and the charge BL. Its work is executed
            // after a successful result or rolled back when a message is set.
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            OutPAT outPat = null;
            //传入参数信息   
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);

            //退费前是否需要申请
            string isNeedReq = ConfigMZSK.GetConfigValueForValue("RefundConfig", ConfigMZSK.RefundConfigParam.IsRequestForCharge.ToString());
            //退费后执行项目是否需要发药处退药申请和探针申请
            string isNeedReqMed = ConfigMZSK.GetConfigValueForValue("RefundConfig", ConfigMZSK.RefundConfigParam.IsRequestForMed.ToString());
            FaceChargeComm faceChargeComm = new FaceChargeComm(transfer, hisDataObj);

            AffirmBackCostParam affPara = new AffirmBackCostParam();

            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root>");

            bool res = false;
            string message = "";
            string resultMessage = "";

            decimal cardId = 0;

            //退费数量大于0的明细
            string backDetailIdStr = "";
            //退费数量为0的明细 取消计费
            string cancelDetailIdStr = "";

            OutPatBL outPatBLLNOW = new OutPatBL(hisDataObj);
            IRefundRequestOrderDAL refundRequestOrderDAL = GetDALInstance<IRefundRequestOrderDAL>(this.transfer);

            if (patId != "")
            {
                #region 获取病人信息
                // Conversion and lookup sit outside the try block. A non-numeric patId throws out
                // of the method, while a missing patient gives the patient-fetch-failure result.
                decimal modelPat = Convert.ToDecimal(patId);
                //获取病人信息
                outPat = outPatBLLNOW.GetOutPat(modelPat);
                cardId = outPat != null ? outPat.OutCardId : 0;
                #endregion
                if (outPat != null)
                {
                    try
                    {
                        // Each entry is "detailId_quantity". A quantity above 0 puts the id in the
                        // refund list; 0 or less puts it in the cancel list. For example,
                        // "501_1,502_0" gives refund "501" and cancel "502,". Entries without
                        // exactly one underscore are ignored.
                        string[] feeArray = invoiceDetailIdWithQuantity == "" ? null : invoiceDetailIdWithQuantity.Split(',');
                        if (feeArray == null || feeArray.Length == 0)
                        {
                            message = "退费的费用为空";
                            throw new Exception(message);
                        }
                        for (int t = 0; t < feeArray.Length; t++)
                        {
                            string[] feeEach = feeArray[t].Split('_');

                            //申请数量大于0的为退费明细 否则为取消计费的明细
                            if (feeEach != null && feeEach.Length == 2)
                            {
                                if (Convert.ToDecimal(feeEach[1]) > 0)
                                {
                                    backDetailIdStr = backDetailIdStr + feeEach[0] + ",";
                                }
                                else
                                {
                                    cancelDetailIdStr = cancelDetailIdStr + feeEach[0] + ",";
                                }
                            }
                        }
                        if (backDetailIdStr != "")
                        {
                            backDetailIdStr = backDetailIdStr.Substring(0, backDetailIdStr.Length - 1);
                        }

                        if (isNeedReq == "1" || isNeedReqMed == "1")
                        {
                            //生成本科室的退费申请
                            bool patResult = faceChargeComm.AddRefundRequestAndOrder(modelPat, cardId,
                                invoiceDetailIdWithQuantity);
                            if (!patResult)
                            {
                                message = "生成本科室申请记录失败";
                                throw new Exception(message);
                            }
                            //检查是否存在未申请的费用明细不可以退费
                            string noReqDetialIdStr = faceChargeComm.CheckReqAndAddReq(modelPat, cardId,
                                invoiceDetailIdWithQuantity);

                            if (noReqDetialIdStr != "" && (isNeedReq == "1" || isNeedReqMed == "1"))
                            {
                                message = "存在未申请的退费医嘱：" + noReqDetialIdStr;
                                throw new Exception(message);
                            }

                            //检查是否存在本次未处理的退费申请项目
                            DataSet reqSet = faceChargeComm.GetRefundRequestBackChargeItems(modelPat, cardId);
                            if (reqSet != null && reqSet.Tables[0].Rows.Count != 0)
                            {
                                for (int j = 0; j < reqSet.Tables[0].Rows.Count; j++)
                                {
                                    if (backDetailIdStr.IndexOf(reqSet.Tables[0].Rows[j]["INVOICE_DETAIL_ID"].ToString()) < 0)
                                    {
                                        message = message + reqSet.Tables[0].Rows[j]["CHARGE_NAME"].ToString() + ",";
                                    }
                                }
                                if (message != "")
                                {
                                    resultMessage = "存在未处理的退费申请项目：" + message;
                                    message = "";
                                }
                            }

                            //获取本科室退费申请记录对应发票列表号
                            string backReqId = faceChargeComm.GetBackReqIdByinvoiceDetailIdList(modelPat,
                                backDetailIdStr);
                            if (backReqId != "")
                            {
                                string[] backckReqArr = backReqId == "" ? null : backReqId.Split(',');
                                decimal cardIdevt = cardId;

                                //申请库房退药
                                string drugListid = "";
                                if (backckReqArr != null && backckReqArr.Length > 0)
                                {
                                    foreach (string backReqIdValue in backckReqArr)
                                    {
                                        DataTable backReqDt = faceChargeComm.GetBackReqChargeTypeByRefundRequestOrderId(modelPat, Convert.ToDecimal(backReqIdValue));
                                        // CHARGE_TYPE above 100 goes to the medical-technology
                                        // refund list. 100 or below goes to the drug list and also
                                        // contributes its AUTO_ID to the stock return request. The
                                        // lookup reads Rows[0], so each request id must return at
                                        // least one row.
                                        if (Convert.ToInt32(backReqDt.Rows[0]["CHARGE_TYPE"]) > 100)
                                        {
                                            // 不是药品处方类的医嘱 放到申请医技退费功能
                                            affPara.BackChargeArr.Add(Convert.ToDecimal(backReqIdValue));

                                        }
                                        else
                                        {
                                            //施用退发药处退材料
                                            affPara.BackDrugArr.Add(Convert.ToDecimal(backReqIdValue));
                                            drugListid = drugListid + Convert.ToInt32(backReqDt.Rows[0]["AUTO_ID"]) + ",";
                                        }
                                    }
                                }

                                //退药
                                affPara.PatId = modelPat;
                                affPara.CardId = cardIdevt;

                                //申请库房退药
                                if (drugListid != "")
                                {
                                    drugListid = drugListid.Substring(0, drugListid.Length - 1);

                                    //获取退费科室 病区 交费时间
                                    IDictionary<decimal, IList<RefundDetail>> refundDic = faceChargeComm.CreateRefundInfo(affPara.PatId,
                                        hisDataObj.DeptId, drugListid);

                                    ParamRefundDrugOutResult resultWeb = faceChargeComm.RefundDrugOutPat(refundDic, hisDataObj.DeptId, "医技退材料", affPara.PatId);
                                    resultMessage += resultWeb.MessageRes;
                                }

                                //生成的退费请求单
                                res = faceChargeComm.BackProcessForMzDpt(affPara, 0);
                                resultMessage += affPara.Message;
                            }
                            else
                            {
                                message = "申请错误请重试！";
                                throw new Exception(message);
                            }
                        }
                        else
                        {
                            var chargeBLL = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                            //修改执行标志的费用ID
                            if (backDetailIdStr != "")
                            {
                                DataTable cancelInvoice = faceChargeComm.GetBackDetialInvoiceIdByDetailIdList(modelPat,
                                backDetailIdStr, false);
                                IList<decimal> invoiceIdList = new List<decimal>();
                                foreach (DataRow dr in cancelInvoice.Rows)
                                {
                                    int invoiceType = Convert.ToInt32(dr["INVOICE_TYPE"]);
                                    if ((invoiceType >= 1 && invoiceType <= 500) || (invoiceType >= 651 && invoiceType <= 700)
                                        || (invoiceType >= 2000 && invoiceType <= 3000) || (invoiceType >= 3501 && invoiceType <= 4000))
                                        invoiceIdList.Add(Convert.ToDecimal(dr["INVOICE_DETAIL_ID"]));
                                }
                                string invoice = "";
                                if (invoiceIdList.Count > 0)
                                {
                                    invoice = StringHelper.GetStrJoinFromList(invoiceIdList, ",");
                                    affPara.IsSuccess = chargeBLL.ModifyInvoiceChargeDetailFlagExec(invoice, false, false, true);
                                    res = affPara.IsSuccess;
                                    if (!affPara.IsSuccess)
                                    {
                                        transfer.LastOperationSuccess = false;
                                        message = "修改发票明细执行标志失败!";
                                        throw new Exception(message);
                                    }
                                }
                                else
                                {
                                    transfer.LastOperationSuccess = false;
                                    message = "已没有需要取消的费用!";
                                    throw new Exception(message);
                                }
                            }
                            // Cancel details use (true, false, true) instead. The trailing comma
                            // of the cancel list is cut right in the call.
                            if (cancelDetailIdStr != "")
                            {
                                //修改执行标志 取消计费
                                DataTable cancelInvoice = faceChargeComm.GetBackDetialInvoiceIdByDetailIdList(modelPat,
                                cancelDetailIdStr.Substring(0, cancelDetailIdStr.Length - 1), true);
                                IList<decimal> invoiceIdList = new List<decimal>();
                                foreach (DataRow dr in cancelInvoice.Rows)
                                {
                                    int invoiceType = Convert.ToInt32(dr["INVOICE_TYPE"]);
                                    if ((invoiceType >= 1 && invoiceType <= 500) || (invoiceType >= 651 && invoiceType <= 700)
                                        || (invoiceType >= 2000 && invoiceType <= 3000) || (invoiceType >= 3501 && invoiceType <= 4000))
                                        invoiceIdList.Add(Convert.ToDecimal(dr["INVOICE_DETAIL_ID"]));
                                }
                                string invoice = "";
                                if (invoiceIdList.Count > 0)
                                {
                                    invoice = StringHelper.GetStrJoinFromList(invoiceIdList, ",");
                                    affPara.IsSuccess = chargeBLL.ModifyInvoiceChargeDetailFlagExec(invoice, true, false, true);
                                    res = affPara.IsSuccess;
                                    if (!affPara.IsSuccess)
                                    {
                                        transfer.LastOperationSuccess = false;
                                        message = "修改发票明细执行标志失败!";
                                        throw new Exception(message);
                                    }
                                }
                                else
                                {
                                    transfer.LastOperationSuccess = false;
                                    message = "已没有需要取消的费用!";
                                    throw new Exception(message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Clears the transaction-scope flag before rolling back, and res is forced
                        // false so no success element is written.
                        transfer.IsOnTransactionScope = false;
                        res = false;
                        transfer.RollbackTran();
                        message = ex.Message;
                    }
                }
                else
                {
                    message = "获取病人信息失败！";
                }
            } //end if  (patId != "")
            else
            {
                message = "获取病人信息失败！";
            }

            // Every path that sets message also leaves res false, so at most one result element is
            // written. With neither set, for example when both lists are empty on the direct-flag
            // path, the reply is an empty root element.
            if (message != null && message != "")
            {
                transfer.RollbackTran();
                sb.Append("<result><states>-1</states><describe><![CDATA[" + message + "]]></describe></result>");
            }
            if (res)
            {
                string isNeedBackLater = "0";

                // Queued operations are executed only here, on the success path.
                res = transfer.ExecuteAll();

                //百灵支付平台退费无需收款确认时 直接调用其现金退费接口
                if (ConfigMZSK.GetConfigValueForValue("CybeNixPaymentPlatformSetting", ConfigMZSK.CybeNixPaymentPlatformSetting.CybeNixRefundNotNeedToCollectionConfirm.ToString()) == "1")
                {
                    string casherId= ConfigMZSK.GetConfigValueForValue("CybeNixPaymentPlatformSetting", ConfigMZSK.CybeNixPaymentPlatformSetting.CybeNixRefundNotNeedToCollectionConfirmCasherId.ToString());
                   
                    StringBuilder sb1 = new StringBuilder();
                    sb1.Append("<root>");
                    sb1.Append("<UserSysId>" + casherId + "</UserSysId>");
                    sb1.Append("<OutPatId>" + patId + "</OutPatId>");
                    sb1.Append("<invoiceDetailIds>" + backDetailIdStr + "</invoiceDetailIds>");
                    
                    sb1.Append("</root>");
                    WebServiceForCybeNixService ebServiceForCybeNixService = new WebServiceForCybeNixService(hisDataObj);
                    var result = ebServiceForCybeNixService.CybeNixCashRefund(sb1.ToString());
                    resultMessage = result.ErrMsg;
                }

                try
                {
                    // IsNeedBackNow is "1" when GetCanRefundDetailId finds refundable detail ids
                    // among the input. Any error there yields "0".
                    GetTradeCodeBL tradeBll = new GetTradeCodeBL(hisDataObj);
                    string detailId22 = tradeBll.GetCanRefundDetailId(invoiceDetailIdWithQuantity);
                    if (detailId22 != "")
                    {
                        isNeedBackLater = "1";
                    }
                }
                catch (Exception)
                {
                    isNeedBackLater = "0";
                }
                // An empty information text is reported as the success word, so describe is never
                // empty on success.
                resultMessage = resultMessage == "" ? "成功" : resultMessage;
                
                sb.Append("<result><states>1</states><describe><![CDATA[" + resultMessage + "]]></describe><IsNeedBackNow>" + isNeedBackLater + "</IsNeedBackNow></result>");
            }
            sb.Append("</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 发药处退药申请接口
        /// </summary>
        /// <returns></returns>
        public string BackProcessForPacs(string PatId, string OutOrderIdWithQuantity, string exeDeptId,
            string userSysId)
        {
            // Builds a return application for outpatient orders as "orderId_quantity" pairs. It
            // returns "SUC", the application's error text, or a failure message.
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);

            FaceChargeComm faceChargeComm = new FaceChargeComm(transfer, hisDataObj);

            bool res = false;
            string message = "";

            decimal cardId = 0;

            OutPatBL outPatBLLNOW = new OutPatBL(hisDataObj);
            OutPAT outPat = null;
            if (PatId != "")
            {
                #region 获取病人信息
                // As in BackProcessForMZ, a missing patient throws on OutCardId and is reported as
                // the patient-fetch-failure message.
                try
                {
                    decimal modelPat = Convert.ToDecimal(PatId);
                    //获取病人信息
                    outPat = outPatBLLNOW.GetOutPat(modelPat);
                    cardId = outPat.OutCardId;
                }
                catch (Exception)
                {
                    message = "获取病人信息失败！";
                }
                #endregion
                //如果获取到病人信息 继续执行
                if (message == "")
                {
                    ReqBackCostParam paraClass = new ReqBackCostParam();
                    try
                    {
                        // An empty input is reported with the patient-fetch-failure text as well,
                        // so that reply does not tell the two cases apart.
                        string[] outOrerIdArg = OutOrderIdWithQuantity == "" ? null : OutOrderIdWithQuantity.Split(',');
                        if (outOrerIdArg == null || outOrerIdArg.Length == 0)
                        {
                            //没有要申请的预处理信息
                            message = "获取病人信息失败！";
                        }
                        else
                        {
                            //获得需要申请的医嘱 如果为检查检验 那么冻结（修改执行标志 收取费用取消的时候检查并提示）
                            for (int t = 0; t < outOrerIdArg.Length; t++)
                            {
                                // Only pairs with exactly one underscore are added, keyed by order
                                // id with the requested quantity as value. Other entries are
                                // ignored.
                                string[] eachOutOrderIdWithQ = outOrerIdArg[t].Split('_');
                                if (eachOutOrderIdWithQ != null && eachOutOrderIdWithQ.Length == 2)
                                {
                                    //两个参数 医嘱id 以及退药申请药品数量
                                    paraClass.Aryy.Add(Convert.ToDecimal(eachOutOrderIdWithQ[0]), Convert.ToDecimal(eachOutOrderIdWithQ[1]));
                                }
                            }
                            paraClass.PatId = outPat.OutPatId;
                            paraClass.CardId = cardId;
                            // paraClass.Error is copied into message whatever res is. A successful
                            // application with an error text therefore returns that text instead
                            // of "SUC".
                            res = faceChargeComm.ApplyProcessForYJZX(paraClass, "0");
                            message = paraClass.Error;//明细存在未申请不可以退费
                        }
                    }
                    catch (Exception ex)
                    {
                        message = ex.Message;
                        res = false;
                    }
                }
            } //end if  (PatId != "")
            else
            {
                message = "获取病人信息失败！";
            }

            // A failed application returns message, which is empty when the application failed
            // without setting an error.
            if (res)
            {
                if (message == "" || message == null)
                {
                    return "SUC";
                }
                else
                {
                    return message;
                }
            }
            else
            {
                return message;
            }

        }


        /// <summary>
        /// PACS退费申请接口
        /// </summary>
        /// <param name="PatId">门诊病人ID</param>
        /// <param name="CardId">卡id</param>
        /// <param name="InvoiceDetailLArry">申请退费的费用明细，多个用逗号隔开 "明细号"+"_"+"数量"</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string MedicalTechnologyRefundRequest(string PatId, string CardId, string InvoiceDetailLArry, string exeDeptId,
            string userSysId)
        {
            // Records refund requests for invoice details given as "detailId_quantity" pairs and
            // answers in XML.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?>");
            string message = "0";
            bool res = false;

            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);

            // 实例化退费功能的业务类
            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
            ReqBackCostParam paraClass = new ReqBackCostParam();
            try
            {
                decimal modelPat = Convert.ToDecimal(PatId);
                decimal modelCardId = Convert.ToDecimal(CardId);
                string[] outOrerIdArg = null;
                // Split always returns at least one element, so the empty check below does not end
                // the call for an empty string. An empty input simply adds no pairs.
                string[] InvoiceDetailIdArg = InvoiceDetailLArry.Split(',');
                if ((outOrerIdArg == null || outOrerIdArg.Length == 0) && (InvoiceDetailIdArg == null || InvoiceDetailIdArg.Length == 0))
                {
                    //没有要申请的预处理信息
                    sb.Append("<result><states>-1</states><describe>所申请的费用明细id为空！</describe></result>");
                    return sb.ToString();
                }
                else
                {
                    if (InvoiceDetailIdArg != null)
                    {
                        //获得需要申请的医嘱 如果为检查检验 那么冻结（修改执行标志 收取费用取消的时候检查并提示）
                        for (int t = 0; t < InvoiceDetailIdArg.Length; t++)
                        {
                            string[] eachOutOrderIdWithQ = InvoiceDetailIdArg[t].Split('_');
                            // Each valid pair maps an invoice detail id to the quantity to refund.
                            // Entries without exactly one underscore are skipped.
                            if (eachOutOrderIdWithQ != null && eachOutOrderIdWithQ.Length == 2)
                            {
                                paraClass.InvoiceAryy.Add(Convert.ToDecimal(eachOutOrderIdWithQ[0]),
                                    Convert.ToDecimal(eachOutOrderIdWithQ[1]));
                                //两个参数 费用明细id 以及退费申请数量
                            }
                        }
                    }
                    paraClass.PatId = modelPat;
                    paraClass.CardId = modelCardId;
                    List<decimal> successDetialId = new List<decimal>();
                    //添加退费成功后返回的明细ID串
                    res = faceChargeComm.ApplyProcessMzNew(paraClass, ref successDetialId);  //医技申请调用的方法  医技（检查） 护理（材料）
                    message = paraClass.Error; //明细存在未申请不可以退费
                    sb.Append("<result><states>1</states><describe>申请成功!</describe></result>");

                }
            }
            catch (Exception ex)
            {
                // Errors are logged under a fixed PACS refund label and reported in the XML with
                // states -1.
                message = ex.Message;
                res = false;
                ErrorLog.AddErrorLog("PACS退费", ex.Message, "MedicalTechnologyRefundRequest");
                sb.Append("<result><states>-1</states><describe>" + message + "</describe></result>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// PACS获取退费申请明细列表
        /// </summary>
        /// <param name="PatId">门诊病人ID</param>
        /// <param name="CardId">卡id</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string MedicalTechnologyDetailList(string PatId, string CardId, string exeDeptId, string userSysId)
        {
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            //传入参数信息            
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
            StringBuilder sb = new StringBuilder();

            //采用XML返回供机顶盒查询检查检验医嘱可以
            sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root>");
            // Conversion sits before the try block, so a non-numeric PatId or CardId throws out of
            // the method.
            decimal modelPat = Convert.ToDecimal(PatId);
            decimal modelCardId = Convert.ToDecimal(CardId);

            try
            {
                // states 0 means the query worked but found nothing, 1 means rows exist, and -1
                // means an error. On 1, the chargedetail elements follow the result element as
                // siblings under root.
                DataSet backRefundDt = faceChargeComm.GetRefundRequestBackChargeItems(modelPat, modelCardId);
                if (backRefundDt != null)
                {
                    DataTable tablebackRefundDt = backRefundDt.Tables[0];
                    if (tablebackRefundDt.Rows.Count == 0)
                    {
                        //0是查询成功没有数据 -1失败
                        sb.Append("<result><states>0</states><describe>没有要返回的数据</describe></result>");
                    }
                    else
                    {
                        //如果不为空 先正常返回
                        sb.Append("<result><states>1</states><describe>有退费的费用</describe></result>");
                        //循环添加 费用明细id 及退费数量
                        for (int i = 0; i < tablebackRefundDt.Rows.Count; i++)
                        {
                            sb.Append("<chargedetail><chargedetailid>" + tablebackRefundDt.Rows[i]["INVOICE_DETAIL_ID"].ToString()
                                + "</chargedetailid><chargedetailcount>" + tablebackRefundDt.Rows[i]["REFUND_QUANTITY"].ToString()
                                + "</chargedetailcount></chargedetail>");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Append("<result><states>-1</states><describe>" + ex.Message + "</describe></result>");
                ErrorLog.AddErrorLog("PACS退费", ex, "MedicalTechnologyRefundRequest");
            }
            sb.Append("</root>");
            return sb.ToString();
        }


        /// <summary>
        /// 删除医嘱通过医嘱ID
        /// </summary>
        /// <param name="docOrderIds"></param>
        /// <returns></returns>
        public string RemoveDocOrderByOrderIds(string docOrderIds)
        {
            // Deletes doctor orders only after confirming they have not been transcribed yet. Both
            // steps run on one local transfer.
            bool res = true;
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }

            FaceDocOrders faceDoc = new FaceDocOrders(transfer, hisDataObj);
            try
            {

                //门诊医嘱删除接口：HIS在检查到医嘱为未执行状态就删除该医嘱，其余则返回失败消息
                //检查门诊医嘱的状态为 "未抄转" 之后的操作不允许删除该医嘱
                res = faceDoc.CheckOrderStausBeforeDeleteOrderByOrderIds(docOrderIds);
                if (!res)
                {
                    transfer.RollbackTran();
                    return "只允许对【未抄转】的医嘱执行删除操作！";
                }
                res = faceDoc.RemoveOrderByOrderIds(docOrderIds);
                if (!res)
                {
                    transfer.RollbackTran();
                    return "删除失败！";
                }
            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                return ex.Message;
            }
            // Executes the queued removal. The method returns "SUC" without looking at
            // ExecuteAll's result.
            transfer.ExecuteAll();
            return "SUC";
        }


        /// <summary>
        ///删除划价医嘱通过：医嘱ID集 
        /// </summary>
        /// <param name="mainOrderIds"></param>
        /// <returns></returns>
        public string RemoveOutOrderByOrderIds(string mainOrderIds)
        {
            // Deletes priced main orders and their outpatient orders, after checking the status of
            // both first.
            bool res = true;
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }

            FaceMainOrder faceMainOrder = new FaceMainOrder(transfer, hisDataObj);
            FaceOutOrder faceOutOrder = new FaceOutOrder(transfer, hisDataObj);
            try
            {

                //门诊医嘱删除接口：HIS在检查到医嘱未划价/未签名状态就删除该医嘱，其余则返回失败消息
                //检查门诊医嘱的状态为 "未签名" 之后的操作不允许删除该医嘱
                res = faceMainOrder.CheckMainOrderStausBeforeDelByIds(mainOrderIds);
                if (!res)
                {
                    transfer.RollbackTran();
                    return "只允许对【未签名】的医嘱执行删除操作！";
                }
                res = faceOutOrder.CheckOutOrderStausBeforeDelByIds(mainOrderIds);
                if (!res)
                {
                    transfer.RollbackTran();
                    return "只允许对【未签名】的医嘱执行删除操作！";
                }
                // Main orders are removed before their outpatient orders, and both removals share
                // the local transfer.
                res = faceMainOrder.RemoveMainOrdersById(mainOrderIds);
                if (!res)
                {
                    transfer.RollbackTran();
                    return "删除失败！";
                }
                res = faceOutOrder.RemoveOutOrdersById(mainOrderIds);
                if (!res)
                {
                    transfer.RollbackTran();
                    return "删除失败！";
                }

            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                return ex.Message;
            }
            transfer.ExecuteAll();
            return "SUC";
        }

        /// <summary>
        /// 删除划价计费临时表医嘱通过：outPatId ，col（传入示例 out_order_id=3313503）
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public string RemoveOutOrderChargeTmp(decimal outPatId, string col)
        {
            // col is a column condition such as "out_order_id=3313503", and the matching
            // pending-charge rows of the patient are removed.
            bool res = true;
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }

            FaceOutFee faceOutFee = new FaceOutFee(transfer, hisDataObj);
            try
            {
                //获取对应的划价明细id串 remove 掉
                res = faceOutFee.RemoveOutOrderChargeTmpsByCol(outPatId, col);

            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                return ex.Message;
            }
            transfer.ExecuteAll();
            return "SUC";
        }

        /// <summary>
        /// 获取病人的退费申请明细列表（供PACS调用）
        /// </summary>
        /// <param name="patId">门诊病人ID</param>
        /// <param name="deptId">科室id</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string GetRequestForChargeListToPacs(string patId, string deptId, string userSysId)
        {
            // Lists the refund requests of a patient for PACS. Every result element carries
            // isrequestforcharge so the caller knows whether requests are in use.
            decimal cardId = 0;
            OutPAT outPat = null;
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.DeptId = deptId;          
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);

            #region 从配置中获取参数
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root>");
            //退费前是否需要申请
            string isNeedReq = ConfigMZSK.GetConfigValueForValue("RefundConfig", ConfigMZSK.RefundConfigParam.IsRequestForCharge.ToString());
            #endregion

            OutPatBL outPatBLLNOW = new OutPatBL(hisDataObj);
            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
            // An empty patId yields only the bare root element, with no result inside.
            if (patId != "")
            { 
                #region 获取病人信息
                decimal modelPat = Convert.ToDecimal(patId);
                //获取病人信息
                outPat = outPatBLLNOW.GetOutPat(modelPat);
                cardId = outPat != null ? outPat.OutCardId : 0;
                #endregion
                if (outPat != null)
                {
                    //需要申请时才获取退费申请清单
                    if (isNeedReq == "1")
                    {
                        decimal cardIdDecimal = Convert.ToDecimal(cardId);
                        try
                        {
                            DataSet dataset = faceChargeComm.GetRefundRequestBackChargeItems(modelPat, cardIdDecimal);
                            if (dataset != null)
                            {
                                DataTable dataTable = dataset.Tables[0];
                                if (dataTable.Rows.Count == 0)
                                {
                                    //0是查询成功没有数据 -1失败
                                    sb.Append("<result><isrequestforcharge>1</isrequestforcharge><states>0</states><describe>没有要返回的数据</describe></result>");
                                }
                                else
                                {
                                    //如果不为空 先正常返回
                                    sb.Append("<result><isrequestforcharge>1</isrequestforcharge><states>1</states><describe>有退费的费用</describe></result><chargedetaillist>");
                                    //循环添加 费用明细id 及退费数量
                                    for (int i = 0; i < dataTable.Rows.Count; i++)
                                    {
                                        sb.Append("<chargedetail><chargedetailid>" + dataTable.Rows[i]["INVOICE_DETAIL_ID"].ToString() + "</chargedetailid><chargedetailcount>" + dataTable.Rows[i]["REFUND_QUANTITY"].ToString() + "</chargedetailcount></chargedetail>");
                                    }
                                    sb.Append("</chargedetaillist>");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            sb.Append("<result><isrequestforcharge>1</isrequestforcharge><states>-1</states><describe><![CDATA[" + ex.Message + "]]></describe></result>");
                            ErrorLog.AddErrorLog("PACS调用退费申请记录", ex, "MedicalTechnologyRefundRequest");
                        }
                    }
                    else
                    {
                        sb.Append("<result><isrequestforcharge>0</isrequestforcharge><states>0</states><describe>没有要返回的数据</describe></result>");
                    }
                }//如果获取病人信息失败 并且不存在
                else
                {
                    // An unknown patient reports states -1 and echoes the configured switch value,
                    // which may be something other than 0 or 1.
                    sb.Append("<result><isrequestforcharge>" + isNeedReq + "</isrequestforcharge><states>-1</states><describe>不存在此患者</describe></result>");
                }
            }
            sb.Append("</root>");
            return sb.ToString();
        }


        /// <summary>
        /// 通过现金收费，走收费处执行返回发票明细ID串的收费方式
        /// </summary>
        /// <param name="outPatId">缴费序号</param>
        /// <param name="chargeTempAutoIDS">收费明细id段</param>
        /// <param name="PayID">支付方式</param>
        /// <param name="payPal">支付方式附加编码</param>
        /// <param name="exeDeptId">执行科室id</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string PayForOutChargeByCash(string outPatId, string chargeTempAutoIDS, string PayID, string payPal, string exeDeptId, string userSysId)
        {
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.DeptId = exeDeptId; //执行科室           
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            // Output is wrapped in a string element with a namespace, so the reply reads like a
            // serialised string result.
            string outXml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><string xmlns='http://tempuri.org/'><Output>";
            decimal costAmount = 0;
            decimal preferentailAmount = 0;
            decimal medinsuranceAmount = 0;
            decimal relCostAmount = 0;

            bool flag_suc = false;
            string ls_error = "收费执行失败";

            try
            {
                IList<decimal> tempIdList = new List<decimal>();

                OutPatBL outPatBLL = new OutPatBL(hisDataObj);
                OutPAT outPatModel = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));

                ChargeBL chargeBLL = new ChargeBL(hisDataObj);


                // Loads the pending-charge rows by the comma-separated AutoIds. When none match, a
                // plain text message is returned instead of XML.
                IList<OutOrderChargeTmp> tempList = chargeBLL.GetOutOrderChargeTmpListByAutoIdList(chargeTempAutoIDS);



                if (tempList.Count == 0)
                {
                    return "不存在要收费的项目";
                }

                // costAmount sums GetAmount and becomes the single payment's InAmount. The other
                // totals sum the discount, insurance and full amounts. For example, two rows with
                // GetAmount 30 and 20 give a payment of 50.
                foreach (OutOrderChargeTmp chargeTemp in tempList)
                {
                    costAmount += chargeTemp.GetAmount;
                    preferentailAmount += chargeTemp.PreferentialAmount;
                    medinsuranceAmount += chargeTemp.MedInsuranceAmount;
                    relCostAmount += chargeTemp.Amount;
                    tempIdList.Add(chargeTemp.AutoId);
                }

                string patId = outPatId;
                int chargeClassId = outPatModel.ChargeClassId;
                string cash = costAmount.ToString();
                string credit = costAmount.ToString();
                string chargeOrder = "0";
                string pFavorAmount = preferentailAmount.ToString();
                string pInsurAmount = medinsuranceAmount.ToString();
                string costAmountAll = relCostAmount.ToString();
                string chargeDeaAry = "";
                //设置为院内收费 
                string printOwnOrMzsk = "2";
                //生成付款信息
                IList<OutPayment> itemOutPaymentList = new List<OutPayment>();
                DictBL dictBLL = new DictBL(HisDictType.AllPayType, null, hisDataObj);
                string surplusCurrentFeeIdStr = "";

                string accountId = outPatModel.PatAccountId.ToString();
                OutPayment model = new OutPayment();

                InvoiceForRefundBL invoiceForRefundBLL = new InvoiceForRefundBL(hisDataObj);

                // PayID and payPal must be integers. The pay type is looked up in the all-pay-type
                // dictionary and cast to OutPayType to supply UsageType.
                model.PayType = Convert.ToInt32(PayID);
                model.PayTypePal = Convert.ToInt32(payPal);
                OutPayType payType = (OutPayType)dictBLL.GetSingleDictById(model.PayType);

                model.UsageType = payType.UsageType;
                model.InAmount = costAmount;
                model.OutAmount = 0;

                itemOutPaymentList.Add(model);

                // The workstation comes from hisDataObj.WorkStationId, which this method does not
                // set.
                IWorkStationDAL workStationDAL = ClassBuilder.GetInstance().GetClass<IWorkStationDAL>();
                workStationDAL.HisDataObj = hisDataObj;
                WorkStation workStationModel = workStationDAL.SelectWorkStationById(hisDataObj.WorkStationId);
                FaceCash faceCash = new FaceCash(hisDataObj);


                var faceOutFee = new FaceOutFee(hisDataObj);
                OutCollectFeeModelBL outFeeModelBLL = new OutCollectFeeModelBL();

                // from_PrintOwnOrMzsk = "2" marks the collection as in-hospital charging, and the
                // rows are reloaded by id so the fee builder gets fresh models.
                outFeeModelBLL.ChargeClassId = chargeClassId;
                outFeeModelBLL.from_PrintOwnOrMzsk = printOwnOrMzsk;
                outFeeModelBLL.OutOrderChargeTmps = faceOutFee.GetOutOrderChargeTmpByIds(tempIdList);
                outFeeModelBLL.OutPatId = Decimal.Parse(patId);
                outFeeModelBLL.NetBillNo = chargeDeaAry;
                outFeeModelBLL.IsNeedCardRecharge = 1;

                decimal[] outInvoiceDetailIdOrder = new decimal[] { };
                IList<IOutInvoiceBL> outInvoiceBllOrder = null;
                string pressRetType = "";
                // CreateCollectFee fills outInvoiceDetailIdOrder by ref. The stored procedure
                // below and the returned InvoiceCode both use these ids.
                flag_suc = faceCash.CreateCollectFee(
                   ref outInvoiceDetailIdOrder,
                    outFeeModelBLL,
                    itemOutPaymentList,
                    workStationModel,
                    userSysId,
                    surplusCurrentFeeIdStr,
                    ref pressRetType,
                    ref outInvoiceBllOrder);



                // On success the ids are joined, for example 7001 and 7002 give "7001,7002". The
                // post-cash stored procedure then runs outside any transaction, and the success
                // XML is built.
                if (flag_suc)
                {
                    //发票明细ID
                   string invoiceDetailId= StringHelper.GetStrJoinFromList(outInvoiceDetailIdOrder,",");
                    var outStoredExecBL = new OutStoredExecBL(hisDataObj);

                    //执行存储过程
                    outStoredExecBL.RunSPAfterCashSuccessWithoutTran(invoiceDetailId, outFeeModelBLL.OutPatId,
                    this.HisDataObj.UserSysId);

                    outXml = outXml + "<FlagSuc>1</FlagSuc><InvoiceCode>" + invoiceDetailId + "</InvoiceCode><ErrMsg></ErrMsg></Output></string>";
                }


            }
            catch (Exception ex)
            {
                flag_suc = false;
                ls_error = ex.Message;
            }

            // A false flag without an exception still reaches the failure XML, using the default
            // collect-failure text.
            if (flag_suc)
            {
                return outXml;
            }
            else
            {
                outXml = outXml + "<FlagSuc>0</FlagSuc><InvoiceCode></InvoiceCode><ErrMsg>" + ls_error + "</ErrMsg></Output></string>";
                return outXml;
            }
        }

        /// <summary>
        /// 退费处理接口（按费用明细生成退费申请后退费）
        /// </summary>
        /// <param name="patId">门诊号</param>
        /// <param name="invoiceDetailIdWithQuantity">需要退费的费用明细号，多个用逗号隔开 "明细号"+"_"+"数量"</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        public string BackProcessChargeForMZNew(string patId, string invoiceDetailIdWithQuantity, string exeDeptId,
            string userSysId)
        {
            // Refund by invoice detail. This department's requests are always created first, and
            // then either processed or, with requests switched off, turned into flag changes.
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            OutPAT outPat = null;
            hisDataObj.DeptId = exeDeptId; //执行科室
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);

            //退费前是否需要申请
            string isNeedReq = ConfigMZSK.GetConfigValueForValue("RefundConfig", ConfigMZSK.RefundConfigParam.IsRequestForCharge.ToString());
            FaceChargeComm faceChargeComm = new FaceChargeComm(transfer, hisDataObj);
            AffirmBackCostParam affPara = new AffirmBackCostParam();

            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root>");

            bool res = false;
            string message = "";
            string resultMessage = "";
            decimal cardId = 0;
            string backDetailIdStr = "";

            OutPatBL outPatBLLNOW = new OutPatBL(hisDataObj);
            if (patId != "")
            {
                decimal modelPat = Convert.ToDecimal(patId);
                //获取病人信息
                outPat = outPatBLLNOW.GetOutPat(modelPat);
                cardId = outPat != null ? outPat.OutCardId : 0;
                if (outPat != null)
                {
                    try
                    {
                        // Unlike BackProcessChargeForMZ, every "detailId_quantity" entry goes into
                        // the refund list whatever its quantity. For example, "501_1,502_0" gives
                        // "501,502".
                        string[] feeArray = invoiceDetailIdWithQuantity == "" ? null : invoiceDetailIdWithQuantity.Split(',');
                        if (feeArray == null || feeArray.Length == 0)
                        {
                            message = "没有要退费的费用！";
                            throw new Exception(message);
                        }
                        for (int t = 0; t < feeArray.Length; t++)
                        {
                            string[] feeEach = feeArray[t].Split('_');
                            if (feeEach != null && feeEach.Length == 2)
                            {
                                backDetailIdStr = backDetailIdStr + feeEach[0] + ",";
                            }
                        }
                        if (backDetailIdStr != "")
                        {
                            backDetailIdStr = backDetailIdStr.Substring(0, backDetailIdStr.Length - 1);
                        }

                        //生成本科室的退费申请
                        bool patResult = faceChargeComm.AddRefundRequestAndOrder(modelPat, cardId, invoiceDetailIdWithQuantity);
                        if (!patResult)
                        {
                            message = "生成本科室申请记录失败";
                            throw new Exception(message);
                        }
                        //检查是否存在未申请的费用明细不可以退费
                        string noReqDetialIdStr = faceChargeComm.CheckReqBeforeBackProcessByinvoiceDetailId(modelPat, backDetailIdStr);
                        if (noReqDetialIdStr != "" && isNeedReq == "1")
                        {
                            message = "存在未申请的退费医嘱：" + noReqDetialIdStr;
                            throw new Exception(message);
                        }

                        //获取本科室退费申请记录对应发票列表号
                        string backReqId = faceChargeComm.GetBackReqIdByinvoiceDetailIdList(modelPat, backDetailIdStr);
                        if (backReqId != "")
                        {
                            string[] backckReqArr = backReqId == "" ? null : backReqId.Split(',');
                            decimal cardIdevt = cardId;
                            if (backckReqArr != null && backckReqArr.Length > 0)
                            {
                                foreach (string backReqIdValue in backckReqArr)
                                {
                                    affPara.BackChargeArr.Add(Convert.ToDecimal(backReqIdValue));
                                }
                            }
                            affPara.PatId = modelPat;
                            affPara.CardId = cardIdevt;
                            // res and the information text come from processing the requests found
                            // for these details.
                            res = faceChargeComm.BackProcessForMzDpt(affPara, 0);
                            resultMessage = affPara.Message;
                        }
                        //如果没有启用项目退费申请 则修改执行标志
                        if (isNeedReq == "0")
                        {
                            DataTable cancelInvoice = faceChargeComm.GetBackDetialInvoiceIdByDetailIdList(modelPat, backDetailIdStr, false);
                            var chargeBLL = ChargeClassFactoryBL.GetIChargeBL(this.transfer, hisDataObj);
                            IList<decimal> invoiceIdList = new List<decimal>();
                            foreach (DataRow dr in cancelInvoice.Rows)
                            {
                                int invoiceType = Convert.ToInt32(dr["INVOICE_TYPE"]);
                                if ((invoiceType >= 1 && invoiceType <= 500) || (invoiceType >= 651 && invoiceType <= 700)
                                    || (invoiceType >= 2000 && invoiceType <= 3000) || (invoiceType >= 3501 && invoiceType <= 4000))
                                    invoiceIdList.Add(Convert.ToDecimal(dr["INVOICE_DETAIL_ID"]));
                            }
                            string invoice = "";
                            if (invoiceIdList.Count > 0)
                            {
                                invoice = StringHelper.GetStrJoinFromList(invoiceIdList, ",");
                                affPara.IsSuccess = chargeBLL.ModifyInvoiceChargeDetailFlagExec(invoice, false, false, true);
                                res = affPara.IsSuccess;
                                if (!affPara.IsSuccess)
                                {
                                    this.transfer.LastOperationSuccess = false;
                                    message = "修改发票明细执行标志失败!";
                                }
                            }
                            else
                            {
                                this.transfer.LastOperationSuccess = false;
                                message = "已没有需要取消的费用!";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        transfer.IsOnTransactionScope = false;
                        res = false;
                        transfer.RollbackTran();
                        message = ex.Message;
                    }
                }
                else
                {
                    message = "获取病人信息失败！";
                }
            }
            else
            {
                message = "获取病人信息失败！";
            }

            // A non-empty message rolls back the local transfer and writes states -1. Otherwise a
            // true res executes it and writes states 1.
            if (message != null && message != "")
            {
                transfer.RollbackTran();
                sb.Append("<result><states>-1</states><describe><![CDATA[" + message + "]]></describe></result>");
            }
            if (res)
            {
                res = transfer.ExecuteAll();
                resultMessage = resultMessage == "" ? "成功" : resultMessage;
                sb.Append("<result><states>1</states><describe><![CDATA[" + resultMessage + "]]></describe></result>");
            }
            sb.Append("</root>");
            return sb.ToString();
        }

        /// <summary>
        /// 在线就诊卡充值
        /// </summary>
        /// <param name="outPatId">门诊缴费号</param>
        /// <param name="payTypeId">支付方式</param>
        /// <param name="amount">充值金额</param>
        /// <param name="userSysId">操作员</param>
        /// <param name="exeDeptId">操作科室</param>
        /// <returns></returns>
        public string OnLineCardRecharge(string outPatId, string payTypeId, string amount, string userSysId, string exeDeptId)
        {
            // Records a card top-up and, when configured, charges the patient's pending non-lab
            // items from the new balance. Everything runs in one transfer that is rolled back on
            // any failure.
            bool isSuccess = true;
            string errMsg = "";
            int payType = -1;
            decimal rechargeAmount = 0;
            decimal patId = -1;
            decimal prepayId = -1;
            string prepayCode = "";
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            OutPAT outPat = null;
            hisDataObj.DeptId = exeDeptId;
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            OutPatBL outPatBLL = new OutPatBL(transfer, hisDataObj);
            CardRechargeBL cardRechargeBLL = new CardRechargeBL(transfer, hisDataObj);
            try
            {
                patId = Convert.ToDecimal(outPatId);
                payType = Convert.ToInt32(payTypeId);
                rechargeAmount = Convert.ToDecimal(amount);
                // The numbers are parsed first, then the operator and department are rejected when
                // empty or "-1". Both errors land in the catch and the failure XML.
                if (userSysId == "" || userSysId == "-1" || exeDeptId == "" || exeDeptId == "-1")
                {
                    throw new Exception("参数不正确");
                }
                outPat = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));
                if (outPat != null)
                {
                    ICollectFeeBuilderBL collectFeeBuilder = MZSKChargeFactoryBL.GetICollectFeeBuilderBL(hisDataObj);
                    collectFeeBuilder.HisDataObj = hisDataObj;
                    // Saves the top-up through the transfer and returns the prepay id. The record
                    // is then read back to get PrepayCode, which becomes InvoiceCode in the reply.
                    prepayId = collectFeeBuilder.SavePatPrePayInfo(patId, rechargeAmount, payType, outPat, transfer);
                    OutPrepayRecord prepayRecord = cardRechargeBLL.GetOutPrepayRecord(prepayId);
                    if (prepayRecord != null)
                    {
                        prepayCode = prepayRecord.PrepayCode;
                        //充值后自动收取未收费的项目
                        if (ConfigMZSK.GetConfigValueForValue("CardPayConfig", "ReChargeAfterCash") == "1" && prepayRecord.Amount > 0)
                        {
                            string isNetWorkPat = cardRechargeBLL.IsNetWorkSettlePat(outPat.ChargeClassId.ToString());
                            if (isNetWorkPat == "0" || ConfigMZSK.GetConfigValueForValue("CardPayConfig", "CashNetChargeClassId") == "1"
                                || ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") == "1")
                            {
                                FaceOutPrepay faceOutPrepay = new FaceOutPrepay(transfer, hisDataObj);
                                IOutOrderChargeTmpDAL chargeTmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>(transfer);
                                IOutOrderDAL outOrderDAL = GetDALInstance<IOutOrderDAL>(transfer);
                                // Selects rows billed and executed by the same department, with
                                // CHARGE_TYPE above 100 and a charge whose price entry has
                                // FLAG_LAB = 0.
                                IList<OutOrderChargeTmp> chargeTmpList = chargeTmpDAL.SelectModelList(" PAT_ID=" + outPat.OutPatId.ToString() + " AND BILL_DEPT_ID=EXE_DEPT_ID AND CHARGE_TYPE>100 AND CHARGE_ID IN (SELECT CHARGE_ID FROM comm.COMM.CHARGE_PRICE WHERE FLAG_LAB=0)");
                                if (chargeTmpList != null && chargeTmpList.Count > 0)
                                {
                                    if (ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") == "1")
                                    {
                                        OutOrderBL outOrderBLL = new OutOrderBL(transfer, hisDataObj);
                                        // Walks backwards so that removing a row does not shift
                                        // the rows still to be checked. For example, with rows 0
                                        // to 2 and row 1 removed, row 0 is visited next.
                                        for (int index = chargeTmpList.Count - 1; index >= 0; index--)
                                        {
                                            if (outOrderBLL.CheckChargeClassIsNetWork(chargeTmpList[index].ChargeClassId))
                                            {
                                                chargeTmpList.Remove(chargeTmpList[index]);
                                            }
                                        }
                                    }
                                    // Charges the remaining rows. A failed order update then
                                    // throws, and the catch rolls back the top-up together with
                                    // the charges.
                                    faceOutPrepay.CashTmpChargeToInvoice(chargeTmpList, outPat.OutPatId, true, false);
                                    foreach (OutOrderChargeTmp chargeTmp in chargeTmpList)
                                    {
                                        bool updateRes = outOrderDAL.UpdateOutOrderForExecDeptId(chargeTmp.OrderId, hisDataObj.DateTimeNow, 1, 5);
                                        if (!updateRes)
                                        {
                                            throw new Exception("更新医嘱状态失败");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("获取预交金单据号错误");
                    }
                }
                else
                {
                    throw new Exception("不存在此患者");
                }
                // Executes everything queued on the transfer, including the top-up, only after all
                // steps have succeeded.
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                isSuccess = false;
                errMsg = ex.Message;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?><string xmlns='http://tempuri.org/'><Output>");
            if (isSuccess)
            {
                sb.Append("<FlagSuc>1</FlagSuc><InvoiceCode>" + prepayCode);
                sb.Append("</InvoiceCode><ErrMsg></ErrMsg>");
            }
            else
            {
                sb.Append("<FlagSuc>0</FlagSuc><InvoiceCode>");
                sb.Append("</InvoiceCode><ErrMsg>" + errMsg + "</ErrMsg>");
            }
            sb.Append("</Output></string>");
            return sb.ToString();
        }

        /// <summary>
        /// 根据原发票明细ID获取对应的最新发票明细ID
        /// </summary>
        /// <param name="InvoiceIdList">发票明细ID串</param>
        /// <returns></returns>
        public string CheckInvoiceDeaIdEffective(string InvoiceIdList)
        {
            // Maps original invoice detail ids to the detail ids of the last invoices reached by
            // following INVOICE_ID links, matched by order and charge.
            StringBuilder sb = new StringBuilder();
            StringBuilder invoiceDeaSb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?>");
            string message = "0";
            IOutChargeMainDAL outChargeMainDAL = ClassBuilder.GetInstance().GetClass<IOutChargeMainDAL>();
            try
            {
                string invoiceIds = "";
                string invoiceIdStr = "";
                DataSet oldDetailSet = outChargeMainDAL.SelectInvoiceDeaInfoByIdList(InvoiceIdList);
                DataSet newDetailSet = null;
                DataSet currentSet = null;
                if (oldDetailSet != null)
                {
                    // Collects the INVOICE_ID of each original detail, repeats included. For
                    // example, details in invoices 10, 10 and 11 give "10,10,11,", and the
                    // trailing comma is cut below.
                    for (int i = 0; i < oldDetailSet.Tables[0].Rows.Count; i++)
                    {
                        invoiceIds = invoiceIds + oldDetailSet.Tables[0].Rows[i]["INVOICE_ID"].ToString() + ",";
                        invoiceIdStr = invoiceIds;
                    }
                }
                if (invoiceIdStr != "")
                {
                    invoiceIdStr = invoiceIdStr.Substring(0, invoiceIdStr.Length - 1);
                    // Each round queries with the INVOICE_ID values of the previous result and
                    // keeps the last non-empty set. It stops at an empty result or after 1000
                    // rounds.
                    currentSet = outChargeMainDAL.SelectInvoiceDeaInfoByInvoiceId(invoiceIdStr);
                    newDetailSet = currentSet;
                    if (currentSet != null)
                    {
                        for (int level = 0; level < 1000; level++)
                        {
                            invoiceIdStr = "";
                            foreach (DataRow dr in currentSet.Tables[0].Rows)
                            {
                                invoiceIdStr = invoiceIdStr + dr["INVOICE_ID"].ToString() + ",";
                            }
                            if (invoiceIdStr != "")
                            {
                                invoiceIdStr = invoiceIdStr.Substring(0, invoiceIdStr.Length - 1);
                                currentSet = outChargeMainDAL.SelectInvoiceDeaInfoByInvoiceId(invoiceIdStr);
                                if (currentSet == null || currentSet.Tables[0].Rows.Count == 0)
                                {
                                    break;
                                }
                                newDetailSet = currentSet;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                if (newDetailSet != null)
                {
                    // A pair is written only when exactly one row of the last set matches both
                    // ORDER_ID and CHARGE_ID. Details with no match or several matches are left
                    // out of InvoiceDeaList.
                    for (int i = 0; i < oldDetailSet.Tables[0].Rows.Count; i++)
                    {
                        DataRow oldRow = oldDetailSet.Tables[0].Rows[i];
                        DataRow[] newRows = newDetailSet.Tables[0].Select(" ORDER_ID=" + oldRow["ORDER_ID"].ToString() + " And CHARGE_ID=" + oldRow["CHARGE_ID"].ToString());
                        if (newRows != null && newRows.Length == 1)
                        {
                            invoiceDeaSb.Append("<InvoiceDea><OldInvoiceDeaId>" + oldRow["INVOICE_DETAIL_ID"].ToString() + "</OldInvoiceDeaId><newInvoiceDea>" + newRows[0]["INVOICE_DETAIL_ID"].ToString() + "</newInvoiceDea></InvoiceDea>");
                        }
                    }
                }
                // states 1 is written even when no pair was found, so an empty InvoiceDeaList
                // means no mapping rather than an error.
                sb.Append("<result><states>1</states><describe></describe><InvoiceDeaList>" + invoiceDeaSb.ToString() + "</InvoiceDeaList></result>");
            }
            catch (Exception ex)
            {
                message = ex.Message;
                ErrorLog.AddErrorLog("验证发票明细失败", ex.Message, "CheckInvoiceDeaIdEffective");
                sb.Append("<result><states>-1</states><describe>" + message + "</describe><InvoiceDeaList></InvoiceDeaList></result>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 查询发票信息
        /// </summary>
        /// <param name="inValue">
        /// &lt;root&gt; OutPatId、InvoiceCode、IsOpenSelDate、BeginTime、EndTime、HospitalId、IsCardPayType &lt;/root&gt;
        /// </param>
        /// <returns></returns>
        public string QueryInvoiceInfo(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Without a resolver, external resources referenced by the input XML are not fetched
            // while it is loaded.
            xmlDoc.XmlResolver = null;
            decimal outPatId = -1;
            string invoiceCode = "";
            int isOpenSelDate = 0;
            DateTime beginTime = DateTime.Now;
            DateTime endTime = DateTime.Now;
            string hospitalId = "";
            int isCardPayType = -1;
            StringBuilder sb = new StringBuilder();
            List<string> invoiceIdList = new List<string>();
            try
            {
                // Every listed node must be present. Any missing node or bad number is reported as
                // the single invalid-parameter text, and BeginTime and EndTime are read only when
                // IsOpenSelDate is 1.
                try
                {
                    xmlDoc.LoadXml(inValue);
                    outPatId = Convert.ToDecimal(xmlDoc.SelectSingleNode("/root/OutPatId").InnerText);
                    invoiceCode = xmlDoc.SelectSingleNode("/root/InvoiceCode").InnerText;
                    isOpenSelDate = Convert.ToInt32(xmlDoc.SelectSingleNode("/root/IsOpenSelDate").InnerText);
                    if (isOpenSelDate == 1)
                    {
                        beginTime = Convert.ToDateTime(xmlDoc.SelectSingleNode("/root/BeginTime").InnerText);
                        endTime = Convert.ToDateTime(xmlDoc.SelectSingleNode("/root/EndTime").InnerText);
                    }
                    hospitalId = xmlDoc.SelectSingleNode("/root/HospitalId").InnerText;
                    isCardPayType = Convert.ToInt32(xmlDoc.SelectSingleNode("/root/IsCardPayType").InnerText);
                }
                catch (Exception)
                {
                    throw new Exception("输入参数不正确");
                }
                // outPatId -1 together with an empty InvoiceCode is rejected, so at least one
                // search key must be given.
                if (outPatId == -1 && invoiceCode == "")
                {
                    throw new Exception("患者ID、发票号不能同时为默认值");
                }
                // Uses the hisDataObj the instance already holds. This method neither creates nor
                // fills it.
                InvoiceForCardPaymentBL invoiceBLL = new InvoiceForCardPaymentBL(hisDataObj);
                DataSet invoiceSet = invoiceBLL.QueryInvoiceMainInfo(outPatId, invoiceCode, isOpenSelDate, beginTime, endTime, hospitalId, isCardPayType);
                if (invoiceSet != null)
                {
                    if (invoiceSet.Tables[0].Rows.Count > 0)
                    {
                        sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root>");
                        sb.Append("<IsSuccess>1</IsSuccess><ErrMsg></ErrMsg>");
                        // Grouping relies on the rows of one invoice arriving together. A new
                        // INVOICE_ID closes the open invoice and opens another, while a repeated
                        // one adds its detail to whichever invoice is open. For example, rows A,
                        // A, B produce two Invoices elements with two and one details.
                        foreach (DataRow dr in invoiceSet.Tables[0].Rows)
                        {
                            if (!invoiceIdList.Contains(dr["INVOICE_ID"].ToString()))
                            {
                                if (invoiceIdList.Count > 0)
                                {
                                    sb.Append("</InvoiceDetails></Invoices>");
                                }
                                invoiceIdList.Add(dr["INVOICE_ID"].ToString());
                                sb.Append("<Invoices>");
                                sb.Append("<OutPatId>" + dr["OUT_PAT_ID"].ToString());
                                sb.Append("</OutPatId><InvoiceId>" + dr["INVOICE_ID"].ToString());
                                sb.Append("</InvoiceId><InvoiceCode>" + dr["INVOICE_CODE"].ToString());
                                sb.Append("</InvoiceCode><Amount>" + dr["AMOUNT"].ToString());
                                sb.Append("</Amount><GetAmount>" + dr["GET_AMOUNT"].ToString());
                                sb.Append("</GetAmount><MedAmount>" + dr["MED_INSURANCE_AMOUNT"].ToString());
                                sb.Append("</MedAmount><PreAmount>" + dr["PREFERENTIAL_AMOUNT"].ToString());
                                sb.Append("</PreAmount><CreatTime>" + Convert.ToDateTime(dr["CREATE_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                                sb.Append("</CreatTime><CardPayType>" + dr["CARD_PAY_TYPE"].ToString());
                                sb.Append("</CardPayType><ChargeClassId>" + dr["CHARGE_CLASS_ID"].ToString());
                                sb.Append("</ChargeClassId><InvoiceDetails>");
                            }
                            sb.Append("<InvoiceDetail><InvoiceItemId>" + dr["INVOICE_ITEM_ID"].ToString());
                            sb.Append("</InvoiceItemId><InvoiceItemName>" + dr["INVOICE_NAME"].ToString());
                            sb.Append("</InvoiceItemName><ItemAmount>" + dr["SUM_AMOUNT"].ToString());
                            sb.Append("</ItemAmount><ItemGetAmount>" + dr["SUM_GET_AMOUNT"].ToString());
                            sb.Append("</ItemGetAmount><ItemMedAmount>" + dr["SUM_MED_INSURANCE_AMOUNT"].ToString());
                            sb.Append("</ItemMedAmount><ItemPreAmount>" + dr["SUM_PREFERENTIAL_AMOUNT"].ToString());
                            sb.Append("</ItemPreAmount></InvoiceDetail>");
                        }
                        sb.Append("</InvoiceDetails></Invoices></root>");
                    }
                    else
                    {
                        throw new Exception("无发票信息记录");
                    }
                }
                else
                {
                    throw new Exception("查询发票主记录错误");
                }
            }
            catch (Exception ex)
            {
                // Whatever was built is discarded, and only the error root is returned.
                sb.Clear();
                sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?>");
                sb.Append("<root><IsSuccess>0</IsSuccess><ErrMsg>");
                sb.Append(ex.Message);
                sb.Append("</ErrMsg></root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 卡支付发票医保结算后退现金
        /// </summary>
        /// <param name="inValue">
        /// &lt;root&gt; UserSysId、ExeDeptId、InvoiceId、netBillNo、OutPaymentList(UsageType、PayType、Amount) &lt;/root&gt;
        /// </param>
        /// <returns></returns>
        public string CardPayInvoiceMedCash(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder sb = new StringBuilder();
            List<OutPayment> paymentList = new List<OutPayment>();
            decimal invoiceId = -1;
            string operatorId = "";
            string deptId = "";
            string netBillNo = "";
            try
            {
                try
                {
                    xmlDoc.LoadXml(inValue);
                    operatorId = xmlDoc.SelectSingleNode("/root/UserSysId").InnerText;
                    deptId = xmlDoc.SelectSingleNode("/root/ExeDeptId").InnerText;
                    invoiceId = Convert.ToDecimal(xmlDoc.SelectSingleNode("/root/InvoiceId").InnerText);
                    netBillNo = xmlDoc.SelectSingleNode("/root/netBillNo").InnerText;
                    // Each OutPaymentList node becomes one payment with UsageType, PayType and
                    // Amount as InAmount. Any missing child fails parsing with the
                    // invalid-parameter text.
                    XmlNodeList paymentNodes = xmlDoc.SelectNodes("/root/OutPaymentList");
                    foreach (XmlNode paymentNode in paymentNodes)
                    {
                        OutPayment payment = new OutPayment();
                        payment.UsageType = int.Parse(paymentNode.SelectSingleNode("UsageType").InnerText);
                        payment.PayType = int.Parse(paymentNode.SelectSingleNode("PayType").InnerText);
                        payment.InAmount = decimal.Parse(paymentNode.SelectSingleNode("Amount").InnerText);
                        payment.OutAmount = 0;
                        paymentList.Add(payment);
                    }
                }
                catch (Exception)
                {
                    throw new Exception("输入参数不正确");
                }
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.DeptId = deptId;
                hisDataObj.UserSysId = operatorId;
                hisDataObj.HospitalId = GetSysUserHospitalId(operatorId);
                IRefundBuilderBL refundBuilder = new RefundBuilderBL(hisDataObj);
                // Refunds the card-paid invoice as cash after the insurance settlement. The result
                // supplies the print invoice ids.
                ResultOutRefund refundResult = refundBuilder.CardPayInvoiceResCash(invoiceId, paymentList, netBillNo);
                // In this method IsSuccess 0 marks success and 1 marks failure, the reverse of
                // QueryInvoiceInfo's flag.
                if (refundResult.IsSucess)
                {
                    sb.Clear();
                    sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?>");
                    sb.Append("<root><IsSuccess>0</IsSuccess><PrintInvoiceId>" + refundResult.PrintInvoiceIdList + "</PrintInvoiceId>");
                    sb.Append("<ErrMsg>成功！");
                    sb.Append("</ErrMsg></root>");
                }
                else
                {
                    sb.Clear();
                    sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?>");
                    sb.Append("<root><IsSuccess>1</IsSuccess><ErrMsg>");
                    sb.Append("失败");
                    sb.Append("</ErrMsg></root>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?>");
                sb.Append("<root><IsSuccess>1</IsSuccess><ErrMsg>");
                sb.Append(ex.Message);
                sb.Append("</ErrMsg></root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 根据医嘱ID串获取对应的发票明细ID
        /// </summary>
        /// <param name="inValue">&lt;root&gt; outPatId、outOrderIds &lt;/root&gt;</param>
        /// <returns></returns>
        public string GetInvoiceDetailsByOrderIds(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            decimal outPatId = -1;
            string outOrderIds = "";
            StringBuilder sb = new StringBuilder();
            try
            {
                try
                {
                    xmlDoc.LoadXml(inValue);
                    outPatId = Convert.ToDecimal(xmlDoc.SelectSingleNode("/root/outPatId").InnerText);
                    outOrderIds = xmlDoc.SelectSingleNode("/root/outOrderIds").InnerText;
                    // An empty order list throws a plain exception. Its message is appended after
                    // the invalid-parameter prefix.
                    if (outOrderIds.Length == 0)
                    {
                        throw new Exception();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("输入参数不正确：" + ex.Message);
                }
                InvoiceForCardPaymentBL invoiceBLL = new InvoiceForCardPaymentBL(hisDataObj);
                DataSet detailSet = invoiceBLL.QueryInvoiceDetailsInfo(outPatId, outOrderIds);
                if (detailSet != null)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root><suc>1</suc><rows>");
                    // One row element is written per requested id, in input order. An id with
                    // exactly one detail row gets its INVOICE_DETAIL_ID, and an id with none or
                    // several gets -1.
                    string[] orderIdAry = outOrderIds.Split(',');
                    foreach (string orderId in orderIdAry)
                    {
                        sb.Append("<row>");
                        // The order id goes into the filter text as given, so a non-numeric id
                        // makes Select throw and the reply becomes suc 0.
                        DataRow[] rows = detailSet.Tables[0].Select(" ORDER_ID = " + orderId);
                        if (rows.Length == 1)
                        {
                            sb.Append("<orderId>" + orderId);
                            sb.Append("</orderId><invoiceDetailId>" + rows[0]["INVOICE_DETAIL_ID"].ToString());
                            sb.Append("</invoiceDetailId>");
                        }
                        else
                        {
                            sb.Append("<orderId>" + orderId);
                            sb.Append("</orderId><invoiceDetailId>-1");
                            sb.Append("</invoiceDetailId>");
                        }
                        sb.Append("</row>");
                    }
                    sb.Append("</rows></root>");
                }
                else
                {
                    throw new Exception("获取发票信息失败");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root><suc>0</suc>");
                sb.Append("<errMsg>" + ex.Message + "</errMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 撤销联网结算
        /// </summary>
        /// <param name="xml">&lt;Request&gt; InvoiceId（逗号隔开）、OperatorId &lt;/Request&gt;</param>
        /// <returns></returns>
        public string RevockNetworkSettle(string xml)
        {
            // Undoes network settlement for the comma-separated invoice ids and answers with
            // Status 1 and the invoice main ids, or Status 2 and an error.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><Response><Header>");
            IBankHisFactoryInterFace bankHisFactory = new BankHisFactoryInterFace();
            WebServiceXmlFormEntity formEntity = new WebServiceXmlFormEntity();
            BankHisOutParam outParam = new BankHisOutParam();
            try
            {
                xmlDoc.LoadXml(xml);
                string invoiceIds = xmlDoc.SelectSingleNode("/Request/InvoiceId").InnerText;
                formEntity.UserSysId = xmlDoc.SelectSingleNode("/Request/OperatorId").InnerText;
                string[] invoiceIdAry = invoiceIds.Split(',');
                outParam = bankHisFactory.RevokeNetworkSettle(formEntity, invoiceIdAry);
                if (outParam.result == "1")
                {
                    sb.Append("<Status>1</Status><ResultMsg>" + string.Join(",", outParam.invoiceMainIds) + "</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</HisOpTime>");
                }
                else
                {
                    sb.Append("<Status>2</Status><ResultMsg>" + outParam.errMessage + "</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</HisOpTime>");
                }
            }
            catch (Exception ex)
            {
                // A missing node or a failure in the factory call ends up here as Status 2, with
                // the timestamp still written.
                sb.Append("<Status>2</Status><ResultMsg>" + ex.Message + "</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</HisOpTime>");
            }
            sb.Append("</Header><Body></Body></Response>");
            return sb.ToString();
        }

        /// <summary>
        /// 获取病人信用支付签约信息
        /// </summary>
        /// <param name="patId">门诊缴费号</param>
        /// <returns></returns>
        public string GetPatsSignInfo(string patId)
        {
            StringBuilder sb = new StringBuilder();
            decimal outPatId = -1;
            try
            {
                // Empty, "-1" and null ids are rejected before conversion. A non-numeric id fails
                // conversion with the same text.
                if (patId == "" || patId == "-1" || patId == null)
                {
                    throw new Exception("参数不正确");
                }
                try
                {
                    outPatId = Convert.ToDecimal(patId);
                }
                catch
                {
                    throw new Exception("参数不正确");
                }
                //卡支付
                string cardPay = ConfigContent.GetConfigValue("HISCardPayment");
                // Both switches are normalised as in PayForOutChargeByOrderIdXml. The sign record
                // is returned only when patient signing alone is on.
                cardPay = cardPay != "1" ? "0" : "1";
                //信用支付
                string outSign = ConfigMZSK.GetConfigValueForValue("PatSignConfig", ConfigMZSK.PatSignConfig.IsOpen.ToString());
                outSign = outSign != "1" ? "0" : "1";
                if (outSign == "1" && cardPay == "1")
                {
                    throw new Exception("卡支付和信用支付不可同时开启，请联系管理员更改！");
                }
                if (outSign != "1")
                {
                    throw new Exception("未开启信用支付功能！");
                }
                // Uses the hisDataObj the instance already holds.
                FaceOutPatsSignInfo faceOutPatsBLL = new FaceOutPatsSignInfo(hisDataObj);
                OutPatsSignInfo sign = faceOutPatsBLL.GetOutPatsSignInfo(outPatId);
                if (sign != null)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root><suc>1</suc>");
                    sb.Append("<OutPatId>" + sign.OutPatId.ToString());
                    sb.Append("</OutPatId><CreditLineReal>" + sign.CreditLineReal.ToString());
                    sb.Append("</CreditLineReal>");
                    sb.Append("</root>");
                }
                else
                {
                    sb.Clear();
                    sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root><suc>0</suc>");
                    sb.Append("<errMsg>没有查询到签约信息</errMsg>");
                    sb.Append("</root>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><root><suc>0</suc>");
                sb.Append("<errMsg>" + ex.Message + "</errMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 作废发票
        /// </summary>
        /// <param name="invoiceIds">发票ID，逗号隔开</param>
        /// <param name="operatorId">操作员</param>
        /// <returns></returns>
        public string CancellationInvoice(string invoiceIds, string operatorId)
        {
            IList<decimal> invoiceIdList = new List<decimal>();
            // The ids are parsed and the operator is checked before the try block. A bad id or an
            // unknown operator therefore throws out of the method instead of returning Status 2.
            string[] invoiceIdAry = invoiceIds.Split(',');
            string status = string.Empty;
            string resultMsg = string.Empty;
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><Response><Header>");
            for (int i = 0; i < invoiceIdAry.Length; i++)
            {
                invoiceIdList.Add(Convert.ToDecimal(invoiceIdAry[i]));
            }
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.UserSysId = operatorId;
            SystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);
            SystemUser user = systemUserBLL.GetSystemUserById(operatorId);
            if (user == null)
            {
                throw new Exception("操作员编号错误");
            }
            hisDataObj.DeptId = user.DeptId;
            ITransfer invoiceTransfer = new Transfer();
            InvoiceCodeSetOperatorBL invoiceCodeSetOperatorBLL = new InvoiceCodeSetOperatorBL(invoiceTransfer, hisDataObj);
            try
            {
                FaceCash faceCash = new FaceCash(hisDataObj);
                bool canCancel = false;
                // Only invoices with InvoiceType below 10000 may be voided. Each one that fails
                // sets status "2" and adds its code to the message, so a later valid invoice does
                // not hide an earlier failure. For example, types 50 and 12000 give status "2" and
                // name the second invoice.
                for (int i = 0; i < invoiceIdList.Count; i++)
                {
                    canCancel = faceCash.SelectChargeMainById(invoiceIdList[i]).InvoiceType < 10000;
                    if (!canCancel)
                    {
                        status = "2";
                        resultMsg = resultMsg + "发票号:" + faceCash.SelectChargeMainById(invoiceIdList[i]).InvoiceCode + "不可作废;";
                    }
                }
                // Voiding starts only when every invoice passed the check. status becomes "1" if
                // at least one void call returned true.
                if (canCancel && status != "2")
                {
                    foreach (decimal invoiceId in invoiceIdList)
                    {
                        if (invoiceCodeSetOperatorBLL.ModiInvoiceInvalid(invoiceId))
                        {
                            status = "1";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                invoiceTransfer.RollbackTran();
                status = "2";
                resultMsg = ex.Message;
            }
            invoiceTransfer.ExecuteAll();
            // Any status other than "2" is reported as success, including an empty status when no
            // void call returned true.
            if (status != "2")
            {
                sb.Append("<Status>1</Status><ResultMsg>作废发票成功</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</HisOpTime>");
            }
            else
            {
                sb.Append("<Status>2</Status><ResultMsg>" + resultMsg + "</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</HisOpTime>");
            }
            sb.Append("</Header><Body></Body></Response>");
            return sb.ToString();
        }

        /// <summary>
        /// 第三方就诊卡充值
        /// </summary>
        /// <param name="inVal">&lt;root&gt; outPatId、userSysId、hospitalId、payType、payAmount、tradeNo、prepayPropId &lt;/root&gt;</param>
        /// <returns></returns>
        public string ThirdPartyExecCardRecharge(string inVal)
        {
            // Tops up a card for a third party. Reply codes are 10001 for success, 10002 for bad
            // input or failure, and 10003 for a trade number already recorded.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            decimal outPatId = -1;
            string userSysId = "-1";
            string hospitalId = "-1";
            int payType = -1;
            decimal payAmount = -1;
            string tradeNo = "-1";
            string result = "";
            int prepayPropId = -1;
            try
            {
                // Every node is required, and any parse failure returns 10002 with the parser's
                // message.
                xmlDoc.LoadXml(inVal);
                outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "outPatId"));
                userSysId = GetXmlNodeValue(xmlDoc, "root", "userSysId");
                hospitalId = GetXmlNodeValue(xmlDoc, "root", "hospitalId");
                payType = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "payType"));
                payAmount = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "payAmount"));
                tradeNo = GetXmlNodeValue(xmlDoc, "root", "tradeNo");
                prepayPropId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "prepayPropId"));
            }
            catch (Exception ex)
            {
                return "<root><flagSuc>10002</flagSuc><errMsg>解析入参失败,失败原因:" + ex.Message + "</errMsg></root>";
            }
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            SystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);
            SystemUser user = systemUserBLL.GetSystemUserById(userSysId);
            // The operator's own department and hospital become the context, not values passed by
            // the caller.
            if (user == null)
            {
                return "<root><flagSuc>10002</flagSuc><errMsg>解析入参失败,失败原因:获取系统账户失败，userSysId有误</errMsg></root>";
            }
            hisDataObj.DeptId = user.DeptId;
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = user.HospitalId;
            ZYHISBLLComm.Charge.MobilePaymentBL mobilePaymentBLL = new ZYHISBLLComm.Charge.MobilePaymentBL(hisDataObj);
            ZYHISModel.MobilePaymentRecord paymentRecord = new ZYHISModel.MobilePaymentRecord();
            try
            {
                //同一交易号只能充值一次
                DataSet tradeSet = mobilePaymentBLL.SelectMobBalanceByHiSTrade(tradeNo);
                if (tradeSet != null && tradeSet.Tables[0].Rows.Count > 0)
                {
                    return "<root><flagSuc>10003</flagSuc><errMsg>该患者已存在对应的交易记录，请查对！</errMsg></root>";
                }
                PatAccountBL patAccountBLL = new PatAccountBL(hisDataObj);
                PatAccount patAccount = patAccountBLL.GetPatAccount(outPatId);
                if (patAccount == null)
                {
                    return "<root><flagSuc>10002</flagSuc><errMsg>解析入参失败,失败原因:outPatId没有相对应账户信息</errMsg></root>";
                }
                OutPatBL outPatBLL = new OutPatBL(hisDataObj);
                // outPat is read without a check. A missing patient throws on OutCardId, and the
                // outer catch turns that into a 10002 failure.
                OutPAT outPat = outPatBLL.GetOutPat(outPatId);

                //预交金记录
                OutPrepayRecord prepayRecord = new OutPrepayRecord();
                prepayRecord.PatId = outPatId;
                prepayRecord.CardId = outPat.OutCardId;
                prepayRecord.HospitalId = hisDataObj.HospitalId;
                prepayRecord.PrepayType = 2;
                prepayRecord.PrepayProp = prepayPropId;
                prepayRecord.CreateTime = hisDataObj.DateTimeNow;
                prepayRecord.Amount = payAmount;
                prepayRecord.CasherId = hisDataObj.UserSysId;
                prepayRecord.CasherDeptId = hisDataObj.DeptId;
                prepayRecord.IsSettle = false;
                prepayRecord.PrepayIdBack = -1;
                prepayRecord.TallyTime = Convert.ToDateTime("2000-01-01");
                prepayRecord.TallySerial = -1;
                prepayRecord.TallySerialDept = -1;
                prepayRecord.TallyTimeDept = Convert.ToDateTime("2000-01-01");
                prepayRecord.TallyTimeFinance = Convert.ToDateTime("2000-01-01");
                prepayRecord.TallySerialFinance = -1;
                prepayRecord.WorkStationId = hisDataObj.WorkStationId;
                prepayRecord.PatAccountId = patAccount.PatAccountId;

                //支付明细
                decimal totalAmount = 0;
                // A single payment line carries the whole amount and the trade number as
                // BusinessNo.
                List<OutPrepayPaymentRecord> prepayPaymentList = new List<OutPrepayPaymentRecord>();
                OutPrepayPaymentRecord prepayPayment = new OutPrepayPaymentRecord();
                prepayPayment.PayTypeId = payType;
                prepayPayment.Amount = payAmount;
                totalAmount += prepayPayment.Amount;
                prepayPayment.CardCode = "";
                prepayPayment.CreateTime = hisDataObj.DateTimeNow;
                prepayPayment.BusinessNo = tradeNo;
                prepayPaymentList.Add(prepayPayment);

                //账户流水
                ParamAddPatAccountRecords accountRecords = new ParamAddPatAccountRecords();
                accountRecords.PatId = outPatId;
                accountRecords.Amount = payAmount;
                accountRecords.AmountProp = prepayPropId;
                accountRecords.CardId = outPat.OutCardId;
                accountRecords.AmountType = -1;
                FaceCash faceCash = new FaceCash(hisDataObj);
                if (prepayPaymentList == null || prepayPaymentList.Count == 0)
                {
                    return "<root><flagSuc>10002</flagSuc><errMsg>解析入参失败,失败原因:没有获取到支付明细</errMsg></root>";
                }

                //移动支付交易记录
                paymentRecord.AuthCode = "";
                paymentRecord.TradeAmount = payAmount;
                paymentRecord.CreateTime = hisDataObj.DateTimeNow;
                paymentRecord.HospitalId = hisDataObj.HospitalId;
                paymentRecord.OperatorId = hisDataObj.UserSysId;
                paymentRecord.PatId = outPatId;
                paymentRecord.PayType = 99;
                paymentRecord.TradeNoHis = tradeNo;
                paymentRecord.TradeStatus = 4;
                paymentRecord.PatType = 1;
                paymentRecord.TradeType = 1;
                paymentRecord.UsePayment = 2;
                decimal mobPaymentId = mobilePaymentBLL.InsertMobilePaymentRecord(paymentRecord);
                decimal outPrepayId = faceCash.ExCardRecharge(prepayPaymentList, prepayRecord, accountRecords);
                // After a successful top-up the record gets a trade time and status 1, and it is
                // linked to the prepay id with the value 2. A failure here is only logged, and the
                // success reply is still returned.
                try
                {
                    paymentRecord.TradeTime = hisDataObj.DateTimeNow;
                    paymentRecord.TradeStatus = 1;
                    mobilePaymentBLL.UpdateMobilePaymentRecord(paymentRecord);
                    Dictionary<decimal, int> prepayDic = new Dictionary<decimal, int>();
                    prepayDic.Add(outPrepayId, 2);
                    mobilePaymentBLL.InsertNetPaymentVsInvoice(paymentRecord.MobPaymentId, prepayDic);
                }
                catch (Exception ex)
                {
                    ErrorLog.AddErrorLog("第三方就诊卡充值接口修改订单状态", ex, "");
                }
                result = string.Format("<root><flagSuc>10001</flagSuc><OutPrepayId>{0}</OutPrepayId><MobPaymentId>{1}</MobPaymentId></root>", outPrepayId, mobPaymentId);
                return result;
            }
            catch (Exception ex)
            {
                // Marks the record with status 7. This also runs when the failure happened before
                // the record was inserted, and an error in this update is only logged.
                try
                {
                    paymentRecord.TradeStatus = 7;
                    mobilePaymentBLL.UpdateMobilePaymentRecord(paymentRecord);
                }
                catch (Exception exUpdate)
                {
                    ErrorLog.AddErrorLog("第三方就诊卡充值接口修改订单状态", exUpdate, "");
                }
                return "<root><flagSuc>10002</flagSuc><errMsg>充值失败:" + ex.Message + "</errMsg></root>";
            }
        }

        /// <summary>
        /// 获取XML节点的值
        /// </summary>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string nodeValue = "";
            // The path is "/rootName/nodeName". A missing node makes InnerText throw
            // NullReferenceException, which callers use as their missing-parameter signal.
            nodeValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return nodeValue;
        }

        /// <summary>
        /// 应急充值
        /// </summary>
        /// <param name="outPatId">门诊缴费号</param>
        /// <param name="payTypeId">支付方式</param>
        /// <param name="amount">充值金额</param>
        /// <param name="userSysId">操作员</param>
        /// <param name="exeDeptId">操作科室</param>
        /// <returns></returns>
        public string VirtualRecharge(string outPatId, string payTypeId, string amount, string userSysId, string exeDeptId)
        {
            // Same flow as OnLineCardRecharge, including the optional auto-charge. The prepay is
            // saved through EmergencyRechargeInfo instead of SavePatPrePayInfo.
            bool isSuccess = true;
            string errMsg = "";
            int payType = -1;
            decimal rechargeAmount = 0;
            decimal patId = -1;
            decimal prepayId = -1;
            string prepayCode = "";
            ITransfer transfer = new Transfer();
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            OutPAT outPat = null;
            hisDataObj.DeptId = exeDeptId;
            hisDataObj.UserSysId = userSysId;
            hisDataObj.HospitalId = GetSysUserHospitalId(userSysId);
            OutPatBL outPatBLL = new OutPatBL(transfer, hisDataObj);
            CardRechargeBL cardRechargeBLL = new CardRechargeBL(transfer, hisDataObj);
            try
            {
                patId = Convert.ToDecimal(outPatId);
                payType = Convert.ToInt32(payTypeId);
                rechargeAmount = Convert.ToDecimal(amount);
                if (userSysId == "" || userSysId == "-1" || exeDeptId == "" || exeDeptId == "-1")
                {
                    throw new Exception("参数不正确");
                }
                outPat = outPatBLL.GetOutPat(Convert.ToDecimal(outPatId));
                if (outPat != null)
                {
                    ICollectFeeBuilderBL collectFeeBuilder = MZSKChargeFactoryBL.GetICollectFeeBuilderBL(hisDataObj);
                    collectFeeBuilder.HisDataObj = hisDataObj;
                    prepayId = collectFeeBuilder.EmergencyRechargeInfo(patId, rechargeAmount, payType, outPat, transfer);
                    OutPrepayRecord prepayRecord = cardRechargeBLL.GetOutPrepayRecord(prepayId);
                    if (prepayRecord != null)
                    {
                        prepayCode = prepayRecord.PrepayCode;
                        //充值后自动收取未收费的项目
                        if (ConfigMZSK.GetConfigValueForValue("CardPayConfig", "ReChargeAfterCash") == "1" && prepayRecord.Amount > 0)
                        {
                            string isNetWorkPat = cardRechargeBLL.IsNetWorkSettlePat(outPat.ChargeClassId.ToString());
                            if (isNetWorkPat == "0" || ConfigMZSK.GetConfigValueForValue("CardPayConfig", "CashNetChargeClassId") == "1"
                                || ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") == "1")
                            {
                                FaceOutPrepay faceOutPrepay = new FaceOutPrepay(transfer, hisDataObj);
                                IOutOrderChargeTmpDAL chargeTmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>(transfer);
                                IOutOrderDAL outOrderDAL = GetDALInstance<IOutOrderDAL>(transfer);
                                IList<OutOrderChargeTmp> chargeTmpList = chargeTmpDAL.SelectModelList(" PAT_ID=" + outPat.OutPatId.ToString() + " AND BILL_DEPT_ID=EXE_DEPT_ID AND CHARGE_TYPE>100 AND CHARGE_ID IN (SELECT CHARGE_ID FROM comm.COMM.CHARGE_PRICE WHERE FLAG_LAB=0)");
                                if (chargeTmpList != null && chargeTmpList.Count > 0)
                                {
                                    if (ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses") == "1")
                                    {
                                        OutOrderBL outOrderBLL = new OutOrderBL(transfer, hisDataObj);
                                        for (int index = chargeTmpList.Count - 1; index >= 0; index--)
                                        {
                                            if (outOrderBLL.CheckChargeClassIsNetWork(chargeTmpList[index].ChargeClassId))
                                            {
                                                chargeTmpList.Remove(chargeTmpList[index]);
                                            }
                                        }
                                    }
                                    faceOutPrepay.CashTmpChargeToInvoice(chargeTmpList, outPat.OutPatId, true, false);
                                    foreach (OutOrderChargeTmp chargeTmp in chargeTmpList)
                                    {
                                        bool updateRes = outOrderDAL.UpdateOutOrderForExecDeptId(chargeTmp.OrderId, hisDataObj.DateTimeNow, 1, 5);
                                        if (!updateRes)
                                        {
                                            throw new Exception("更新医嘱状态失败");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("获取预交金单据号错误");
                    }
                }
                else
                {
                    throw new Exception("不存在此患者");
                }
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                transfer.RollbackTran();
                isSuccess = false;
                errMsg = ex.Message;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?><string xmlns='http://tempuri.org/'><Output>");
            if (isSuccess)
            {
                sb.Append("<FlagSuc>1</FlagSuc><InvoiceCode>" + prepayCode);
                sb.Append("</InvoiceCode><ErrMsg></ErrMsg>");
            }
            else
            {
                sb.Append("<FlagSuc>0</FlagSuc><InvoiceCode>");
                sb.Append("</InvoiceCode><ErrMsg>" + errMsg + "</ErrMsg>");
            }
            sb.Append("</Output></string>");
            return sb.ToString();
        }

        /// <summary>
        /// 获取第三方卡充值可退金额
        /// </summary>
        /// <param name="inVal">&lt;root&gt; OutPatId、UserSysId、prepayPropId（可选） &lt;/root&gt;</param>
        /// <returns>JSON格式的可退余额信息</returns>
        public string GetThirdPartyCardRechargeBalance(string inVal)
        {
            StringBuilder sb = new StringBuilder();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            IBankHisFactoryInterFace bankHisFactory = new BankHisFactoryInterFace();
            // The reply returned at the end is the JSON string, not this builder.
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            decimal outPatId = -1;
            string userSysId = "";
            decimal balance = 0;
            decimal patAccountId = -1;
            string prepayPropId = "-1";
            List<CardBalance> cardBalanceList = new List<CardBalance>();
            CardReChargeBalanceModel balanceModel = new CardReChargeBalanceModel();
            string jsonResult;
            try
            {
                xmlDoc.LoadXml(inVal);
                outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "OutPatId"));
                userSysId = GetXmlNodeValue(xmlDoc, "root", "UserSysId");
                // prepayPropId is optional. A missing node throws inside GetXmlNodeValue and falls
                // back to "-1", which selects every externally usable fund property below.
                try
                {
                    prepayPropId = GetXmlNodeValue(xmlDoc, "root", "prepayPropId");
                }
                catch (Exception)
                {
                    prepayPropId = "-1";
                }
                // Logs the request parameters under a fixed method label. The JSON reply is logged
                // the same way before returning.
                bankHisFactory.AddBanServiceLog("OutPatId(" + outPatId.ToString() + "):" + outPatId.ToString() + " ; UserSysId(" + userSysId + "):" + userSysId, "", userSysId, "GetCybeNixFundBlance", "获取第三方卡充值可退金额");
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                SystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);
                SystemUser user = systemUserBLL.GetSystemUserById(userSysId);
                if (user == null)
                {
                    throw new Exception("获取系统账户失败，userSysId有误");
                }
                hisDataObj.DeptId = user.DeptId;
                hisDataObj.UserSysId = userSysId;
                hisDataObj.HospitalId = user.HospitalId;
                PatAccountRecordsBL accountRecordsBLL = new PatAccountRecordsBL(hisDataObj);
                PatAccountBL patAccountBLL = new PatAccountBL(hisDataObj);
                DictBL dictBLL = new DictBL(hisDataObj);
                PatAccount patAccount = null;
                patAccount = patAccountBLL.GetPatAccount(outPatId);
                if (patAccount == null || patAccount.PatAccountId == -1)
                {
                    throw new Exception("没有查询到患者卡帐户信息");
                }
                patAccountId = patAccount.PatAccountId;
                // One row per fund property, with its balance in BLANCE and its refundability in
                // FLAG_BACK.
                DataSet fundSet = accountRecordsBLL.GetFundPropBlance(patAccountId, false, false);
                if (fundSet == null)
                {
                    throw new Exception("获取资金属性可退余额失败");
                }
                if (fundSet.Tables[0].Rows.Count == 0)
                {
                    balance = 0;
                }
                else
                {
                    bool canBack = true;
                    DataRow[] negativeRows = fundSet.Tables[0].Select("BLANCE < 0");
                    IPatAccountDAL patAccountDAL = ClassBuilder.GetInstance().GetClass<IPatAccountDAL>();
                    PatAccount accountModel = patAccountDAL.SelectPatAccountById(patAccountId);
                    //负余额及冻结金额从可退资金中扣除
                    if (negativeRows.Length != 0 || accountModel.FrozenAmount > 0)
                    {
                        decimal deductAmount = 0;
                        foreach (DataRow negativeRow in negativeRows)
                        {
                            deductAmount += Convert.ToDecimal(negativeRow["BLANCE"]);
                            fundSet.Tables[0].Rows.Remove(negativeRow);
                        }
                        deductAmount += accountModel.FrozenAmount * -1;
                        // After the negative rows are removed, at least one refundable row must
                        // remain. Otherwise the call fails.
                        if (fundSet.Tables[0].Select("FLAG_BACK = 1").Length == 0)
                        {
                            canBack = false;
                            throw new Exception("可退资金异常");
                        }
                        int rowIndex = 0;
                        while (rowIndex < fundSet.Tables[0].Rows.Count)
                        {
                            DataRow fundRow = fundSet.Tables[0].Rows[rowIndex];
                            if (Convert.ToBoolean(fundRow["FLAG_BACK"]))
                            {
                                if (deductAmount >= 0)
                                {
                                    break;
                                }
                                // A row larger than what is left absorbs the rest and stops the
                                // loop, and an exactly equal row is removed and also stops it. A
                                // smaller row is removed, and rowIndex is stepped back so the next
                                // row, now at the same index, is checked.
                                if (Convert.ToDecimal(fundRow["BLANCE"]) > deductAmount * -1)
                                {
                                    decimal leftAmount = Convert.ToDecimal(fundRow["BLANCE"]) + deductAmount;
                                    fundRow["BLANCE"] = leftAmount;
                                    break;
                                }
                                if (Convert.ToDecimal(fundRow["BLANCE"]) == deductAmount * -1)
                                {
                                    fundSet.Tables[0].Rows.Remove(fundRow);
                                    break;
                                }
                                deductAmount += Convert.ToDecimal(fundRow["BLANCE"]);
                                fundSet.Tables[0].Rows.Remove(fundRow);
                                rowIndex--;
                            }
                            rowIndex++;
                        }
                        // If the deduction consumed every row, nothing is refundable and the
                        // listing below is skipped.
                        if (fundSet.Tables[0].Rows.Count == 0)
                        {
                            balance = 0;
                            canBack = false;
                        }
                    }
                    if (canBack)
                    {
                        string backConfig = ConfigMZSK.GetConfigValueForValue("CardPayConfig", "BackConfig");
                        DataSet externalFundSet = null;
                        if (prepayPropId == "-1")
                        {
                            externalFundSet = dictBLL.GetExternalUseFundProp(true);
                            if (externalFundSet == null || externalFundSet.Tables[0].Rows.Count <= 0)
                            {
                                throw new Exception("获取院外使用的移动支付资金属性失败！");
                            }
                        }
                        //扣除已划价未收费金额
                        decimal unChargedAmount = 0;
                        // With BackConfig = "1", priced-but-unpaid charges are also deducted,
                        // starting with the first row whatever its FLAG_BACK.
                        if (backConfig == "1")
                        {
                            unChargedAmount = patAccountBLL.GetOutOrderChargeTmpAmount(outPatId);
                        }
                        foreach (DataRow fundRow in fundSet.Tables[0].Rows)
                        {
                            CardBalance cardBalance = new CardBalance();
                            if (unChargedAmount > 0 && backConfig == "1")
                            {
                                // A row larger than the unpaid sum keeps the difference. An equal
                                // or smaller row is skipped and shrinks the sum. For example, 20
                                // unpaid against rows of 15 and 50 skips the first and leaves 45.
                                if (Convert.ToDecimal(fundRow["BLANCE"]) - unChargedAmount > 0)
                                {
                                    fundRow["BLANCE"] = Convert.ToDecimal(fundRow["BLANCE"]) - unChargedAmount;
                                    unChargedAmount = 0;
                                }
                                else
                                {
                                    unChargedAmount -= Convert.ToDecimal(fundRow["BLANCE"]);
                                    continue;
                                }
                            }
                            // Only refundable rows are listed. With no prepayPropId, a row is
                            // listed when its property is among the externally usable ones;
                            // otherwise only the requested property is listed.
                            if (!Convert.ToBoolean(fundRow["FLAG_BACK"]))
                            {
                            }
                            else if (prepayPropId == "-1")
                            {
                                foreach (DataRow externalRow in externalFundSet.Tables[0].Rows)
                                {
                                    if (Convert.ToDecimal(externalRow["FUND_PROP_ID"]) == Convert.ToDecimal(fundRow["FUND_PROP_ID"]))
                                    {
                                        balance = Convert.ToDecimal(fundRow["BLANCE"]);
                                        cardBalance.FundPropId = fundRow["FUND_PROP_ID"].ToString();
                                        cardBalance.FundPropBalance = balance;
                                        cardBalanceList.Add(cardBalance);
                                    }
                                }
                            }
                            else
                            {
                                if (prepayPropId == fundRow["FUND_PROP_ID"].ToString())
                                {
                                    balance = Convert.ToDecimal(fundRow["BLANCE"]);
                                    cardBalance.FundPropId = prepayPropId;
                                    cardBalance.FundPropBalance = balance;
                                    cardBalanceList.Add(cardBalance);
                                }
                            }
                        }
                    }
                }
                balanceModel.IsSuccess = "1";
                balanceModel.ErrMsg = "";
                balanceModel.PatAccountId = patAccountId.ToString();
                balanceModel.CardBalance = cardBalanceList;
            }
            catch (Exception ex)
            {
                // IsSuccess is "1" here as well, so a caller tells failure apart by a non-empty
                // ErrMsg and PatAccountId "-1".
                balanceModel.IsSuccess = "1";
                balanceModel.ErrMsg = ex.Message;
                balanceModel.PatAccountId = "-1";
                balanceModel.CardBalance = cardBalanceList;
                ErrorLog.AddErrorLog("获取第三方卡充值可退金额", ex, "");
            }
            jsonResult = JsonConvert.SerializeObject(balanceModel);
            bankHisFactory.AddBanServiceLog("OutPatId(" + outPatId.ToString() + "):" + userSysId + " ; UserSysId(" + userSysId + "):" + userSysId, jsonResult, userSysId, "GetCybeNixFundBlance", "获取第三方卡充值可退金额");
            return jsonResult;
        }
    }
}
