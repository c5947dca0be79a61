/*
 * Exposes mobile-payment operations as service methods that take and return JSON strings, plus a
 * self-service outpatient settlement that takes and returns XML. The JSON methods share one
 * pattern: create the inherited hisDataObj from the current database when it is null, deserialize
 * the request, pass it to MobilePaymentBL, and turn any exception into Status 999 with its
 * message. MobilePayCash chains several steps. It reads the XML input, loads the cashier and
 * hospital settings, and checks the pending charges with ExecCashVerification. It then takes the
 * payment through the gateway and settles in HIS, cancelling the payment if settlement fails.
 * OperateForPhyicalAfterCash runs after a successful settlement when configured, and
 * GetXmlNodeValue reads the input fields.
 */
namespace HISWebService.NetPay
{
    using System;
    using System.ServiceModel;
    #region using 引用
    using System.Collections.Generic;
    using ZYHISBLLComm;
    using ZYHISModel;
    using ZYHISDAL.Order;
    using ZYUtilTools.Encrypt;
    using ZYUtilTools.Srl;
    using ZYHISModel.Base;
    using System.Xml;
    using System.Text;
    using ZYHISBLLComm.Out;
    using ZYUtilTools;
    using ZYHISBLLMZSK;
    using ZYHISBLLMZSK.Charge.Drug;
    using ZYHISDAL.Out;
    using ZYHISBLLMZSK.Charge.OutCharge;
    using Newtonsoft.Json;
    using ZYHISDAL;
    using ZYHISDAL.COMM;
    using ZYHISBLLComm.Charge;
    using ZYHISModel.DICT;
    #endregion

    /// <summary>
    /// hisDataObj comes from AbstractBLL. Each method creates it only when it is null, so later
    /// calls on the same instance reuse it, including the department, user and hospital values that
    /// MobilePayCash writes into it.
    /// </summary>
    public class NetPayService : AbstractBLL, INetPayService
    {
        public void DoWork()
        {
        }

        /// <summary>
        /// 移动支付收款，入参和返回均为JSON字符串。
        /// </summary>
        /// <param name="inVal"></param>
        /// <returns></returns>
        public string MobilePay(string inVal)
        {
            // Both objects exist before the try. The catch can then set Status and Msg, and the
            // finally can log a response, even when deserialization or the payment call throws. In
            // that case rsp is still this fresh instance.
            ZYHISBLLComm.Charge.MobilePaymentRequest req = new ZYHISBLLComm.Charge.MobilePaymentRequest();
            ZYHISBLLComm.Charge.MobilePaymentResponse rsp = new ZYHISBLLComm.Charge.MobilePaymentResponse();
            try
            {
                // Created once from the current database; later calls on this instance skip this
                // and reuse the same object.
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                MobilePaymentBL bl = new MobilePaymentBL(hisDataObj);
                req = JsonConvert.DeserializeObject<ZYHISBLLComm.Charge.MobilePaymentRequest>(inVal);
                rsp = bl.MobilePayment(req);
            }
            catch (Exception ex)
            {
                // Status 999 marks any exception in this method, and Msg carries the exception
                // text back in the JSON result.
                rsp.Status = 999;
                rsp.Msg = ex.Message;
            }
            finally
            {
                // Logging runs whether the payment succeeded or not, storing the raw JSON input
                // and the serialized response. A logging failure is swallowed so it cannot change
                // what is returned.
                try
                {
                    ZYHISDAL.IBankServiceLogDAL logDal = GetDALInstance<ZYHISDAL.IBankServiceLogDAL>();
                    logDal.InsertBankServiceLog(inVal, JsonConvert.SerializeObject(rsp), "", "MobilePayService", "前置机移动支付");
                }
                catch { }
            }
            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 移动支付退费
        /// </summary>
        /// <param name="inVal"></param>
        /// <returns></returns>
        public string MobileRefund(string inVal)
        {
            ZYHISBLLComm.Charge.MobileRefundRequest req = new ZYHISBLLComm.Charge.MobileRefundRequest();
            ZYHISBLLComm.Charge.MobileRefundResponse rsp = new ZYHISBLLComm.Charge.MobileRefundResponse();

            IBankHisFactoryInterFace facInterface = new BankHisFactoryInterFace();
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                ZYHISBLLComm.Charge.MobilePaymentBL bl = new MobilePaymentBL(hisDataObj);
                req = JsonConvert.DeserializeObject<ZYHISBLLComm.Charge.MobileRefundRequest>(inVal);
                rsp = bl.MobileRefund(req);
            }
            catch (Exception ex)
            {
                rsp.Status = 999;
                rsp.Msg = ex.Message;
            }
            // This log call sits outside the try, so it runs after both the success path and the
            // 999 path. It records req.ResponseStr as the response text rather than the serialized
            // rsp, and an exception from it reaches the caller.
            facInterface.AddBanServiceLog(inVal, req.ResponseStr, "", "MobileRefund", "移动支付退费");
            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 移动支付查询
        /// </summary>
        /// <param name="inVal"></param>
        /// <returns></returns>
        public string MobilePaymentQuery(string inVal)
        {
            // Queries reuse the payment request and response types and, unlike MobilePay, write no
            // service log.
            ZYHISBLLComm.Charge.MobilePaymentRequest req = new ZYHISBLLComm.Charge.MobilePaymentRequest();
            ZYHISBLLComm.Charge.MobilePaymentResponse rsp = new ZYHISBLLComm.Charge.MobilePaymentResponse();
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                MobilePaymentBL bl = new MobilePaymentBL(hisDataObj);
                req = JsonConvert.DeserializeObject<ZYHISBLLComm.Charge.MobilePaymentRequest>(inVal);
                rsp = bl.MobilePaymentQuery(req);
            }
            catch (Exception ex)
            {
                rsp.Status = 999;
                rsp.Msg = ex.Message;
            }
            return JsonConvert.SerializeObject(rsp);
        }

        /// <summary>
        /// 移动支付退款查询
        /// </summary>
        /// <param name="inVal"></param>
        /// <returns></returns>
        public string QueryMobileRefund(string inVal)
        {
            // Same pattern as MobilePaymentQuery, using the refund request and response types.
            ZYHISBLLComm.Charge.MobileRefundRequest req = new ZYHISBLLComm.Charge.MobileRefundRequest();
            ZYHISBLLComm.Charge.MobileRefundResponse rsp = new ZYHISBLLComm.Charge.MobileRefundResponse();
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                MobilePaymentBL bl = new MobilePaymentBL(hisDataObj);
                req = JsonConvert.DeserializeObject<ZYHISBLLComm.Charge.MobileRefundRequest>(inVal);
                rsp = bl.QueryMobileRefund(req);
            }
            catch (Exception ex)
            {
                rsp.Status = 999;
                rsp.Msg = ex.Message;
            }
            return JsonConvert.SerializeObject(rsp);
        }


        /// <summary>
        /// 撤销移动支付，返回是否撤销成功
        /// </summary>
        /// <param name="inVal"></param>
        /// <returns></returns>
        public string CancelMobilePayment(string inVal)
        {
            ZYHISBLLComm.Charge.MobilePaymentRequest req = new ZYHISBLLComm.Charge.MobilePaymentRequest();
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                MobilePaymentBL bl = new MobilePaymentBL(hisDataObj);
                req = JsonConvert.DeserializeObject<ZYHISBLLComm.Charge.MobilePaymentRequest>(inVal);
                // The bool result is returned as text, "True" or "False".
                return bl.CancelMobilePayment(req).ToString();
            }
            catch (Exception ex)
            {
                // Any exception, including malformed JSON, yields "False" with no message.
                return false.ToString();
            }
        }

        /// <summary>
        /// 门诊自助机使用移动支付付款码进行结算
        /// </summary>
        /// <param name="inVal">XML格式
        /// <root>
        /// <outPatId></outPatId>//门诊号
        /// <chargeTempAutoIds></chargeTempAutoIds> //临时表的自动编号。
        /// <authCode></authCode> //付款码
        /// <userSysId></userSysId>//使用HIS内收款员的账号
        /// </root>
        /// </param>
        /// <returns>
        /// <root>
        /// <flagSuc></flagSuc>输出标识(10001：成功；10002：收费校验不通过；10004：失败；10005：撤销失败)
        /// <errMsg></errMsg> 错误信息
        /// <invoiceIds>发票号（不带发票名称）和分隔符；当结算成功时返回。</invoiceIds>
        /// </root>
        /// </returns>
        public string MobilePayCash(string inVal)
        {
            //解析入参
            XmlDocument xmlIn = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // input.
            xmlIn.XmlResolver = null;
            StringBuilder xmlOut = new StringBuilder("");

            ZYHISBLLComm.Charge.MobilePaymentRequest mobileReq = new ZYHISBLLComm.Charge.MobilePaymentRequest();
            ZYHISBLLComm.Charge.MobilePaymentResponse mobileRsp = new ZYHISBLLComm.Charge.MobilePaymentResponse();
            // The local payment record tracks the trade through this call. It is inserted before
            // paying, set to trade status 5 once the gateway succeeds, 1 after settlement, or 6
            // after a successful cancel.
            MobilePaymentRecord record = new MobilePaymentRecord();
            bool cashSuc = false;
            // Set only when the gateway itself rejected the payment. The outer catch reads it so
            // it does not try to cancel a payment that never went through.
            bool refundSuc = false;
            int PayType = -1;
            decimal outPatId = -1;
            // prePayment totals GetAmount over the pending charges and becomes both the payment
            // line's InAmount and the gateway TotalFee.
            decimal prePayment = 0, preferentlyAmount = 0, newInsuranceMedSplit = 0, newAmount = 0;
            string tmpOrderChargeAutoIds = "", authCode = "", userSysId = "";
            string prescriptionIds = "";
         
            try
            {
                // Any parse failure returns 10004 before the database is touched. GetXmlNodeValue
                // turns a missing node into "", so a missing outPatId makes Convert.ToDecimal("")
                // throw and ends here, while missing text fields just stay empty.
                xmlIn.LoadXml(inVal);
                outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlIn, "root", "outPatId"));
                userSysId = GetXmlNodeValue(xmlIn, "root", "userSysId");
                tmpOrderChargeAutoIds = GetXmlNodeValue(xmlIn, "root", "chargeTempAutoIds");
                authCode = GetXmlNodeValue(xmlIn, "root", "authCode");
            }
            catch (Exception ex)
            {
                return "<root><flagSuc>10004</flagSuc><errMsg>解析入参失败,失败原因:" + ex.Message + "</errMsg></root>";
            }

            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                ZYHISBLLComm.SystemUserBL userBL = new ZYHISBLLComm.SystemUserBL(hisDataObj);
                // The cashier account given as userSysId determines the department, hospital and
                // merchant settings used for the rest of the call. An unknown id returns 10004.
                SystemUser userInfo = userBL.GetSystemUserById(userSysId);
                if (userInfo == null)
                {
                    return "<root><flagSuc>10004</flagSuc><errMsg>解析入参失败,失败原因:获取系统账户失败，userSysId有误</errMsg></root>";
                }
                hisDataObj.DeptId = userInfo.DeptId;
                hisDataObj.UserSysId = userSysId;
                hisDataObj.HospitalId = userInfo.HospitalId;
                ZYHISBLLComm.HospitalBL hosBL = new ZYHISBLLComm.HospitalBL(hisDataObj);
                // Merchant settings come from the cashier's hospital. The outpatient merchant read
                // here may later replace HosIdVsAliWechat in the gateway request.
                hisDataObj.HosIdVsAliWechat = hosBL.GetHospital(hisDataObj.HospitalId).HosIdVsAliWechat;
                hisDataObj.MZMobilePaymentMerchants = hosBL.GetHospital(hisDataObj.HospitalId).MZMobilePaymentMerchants;
                hisDataObj.ZYMobilePaymentMerchants = hosBL.GetHospital(hisDataObj.HospitalId).ZYMobilePaymentMerchants;
            }
            catch (Exception ex)
            {
                return "<root><flagSuc>10004</flagSuc><errMsg>构造HIS基础数据出错，原因：" + ex.Message + "</errMsg></root>";
            }

            MobilePaymentBL mobileBL = new MobilePaymentBL(hisDataObj);
            WebServiceForNetPay netPay = new WebServiceForNetPay(hisDataObj);
            try
            {
                //解析tmpOrderChargeAutoIds
                IList<decimal> billIds = new List<decimal>();
                ZYHISBLLComm.Out.OutPatBL patBLL = new OutPatBL(hisDataObj);
                // The patient record supplies ChargeClassId for verification and settlement.
                var pat = ((AbstractOutPatBL)patBLL).GetOutPat(outPatId, 0);
                ZYHISBLLComm.ChargeFee.IChargeBL tmpChargeBLL = new ZYHISBLLComm.ChargeFee.ChargeBL(hisDataObj);
                // The comma-separated id text is passed through unchanged. If no pending charges
                // match, the call returns 10004.
                var tmpOrderChargeList = tmpChargeBLL.GetOutOrderChargeTmpListByAutoIdList(tmpOrderChargeAutoIds);

                if (tmpOrderChargeList.Count == 0)
                {
                    return "<root><flagSuc>10004</flagSuc><errMsg>解析入参失败,失败原因:不存在要收费的项目</errMsg></root>";
                }

                //收费前进行校验
                string[] autoIds = tmpOrderChargeAutoIds.Split(',');
                // Each piece of the id list must parse as a decimal. A piece such as "" from a
                // trailing comma makes Convert.ToDecimal throw into the outer catch.
                IList<decimal> queryAutoIds = new List<decimal>();

                foreach (var autoid in autoIds)
                {
                    queryAutoIds.Add(Convert.ToDecimal(autoid));
                }
                // Verification runs with isPreDiv false, so besides matching the ids against the
                // patient's pending charges it also runs the pharmacy and prescription updates.
                // Any result other than "1" is the reason text and returns 10002.
                string execCashVerificationRsp = ExecCashVerification(outPatId, queryAutoIds, userSysId, false, pat.ChargeClassId);
                if(execCashVerificationRsp != "1")
                {
                    return "<root><flagSuc>10002</flagSuc><errMsg>收费前进行检测不可以进行收费，原因" + execCashVerificationRsp + "</errMsg></root>"; 
                }

                // Example: two charges with GetAmount 12.50 and 7.30 give prePayment 19.80, and
                // billIds keeps their AutoIds in list order.
                foreach (OutOrderChargeTmp charge in tmpOrderChargeList)
                {
                    prePayment += (decimal)(charge.GetAmount);
                    preferentlyAmount += (decimal)(charge.PreferentialAmount);
                    newInsuranceMedSplit += (decimal)charge.MedInsuranceAmount;
                    newAmount += (decimal)charge.Amount;
                    billIds.Add(charge.AutoId);
                }
                string payment = prePayment.ToString();
                string payableAmount = prePayment.ToString();
                string preferentialAmount = preferentlyAmount.ToString();
                string insurMedSplitAmount = newInsuranceMedSplit.ToString();
                string realPayment = newAmount.ToString();
                string gatheringBuyer = "";
                IList<OutPayment> outPayments = new List<OutPayment>();
                ZYHISBLLComm.DictBL dictBLL = new ZYHISBLLComm.DictBL(ZYUtilTools.HisDictType.OUT_PAYMENTMETHOD, null, hisDataObj);
                string accountId = pat.PatAccountId.ToString();
                // The first two characters of the payment code choose the usage type: 10 to 15
                // give PayType 11, 25 to 30 give PayType 10, and anything else returns 10004. A
                // code shorter than two characters makes Substring throw into the outer catch.
                string sysusageid = authCode.Substring(0, 2);
                if (sysusageid == "10" || sysusageid == "11" || sysusageid == "12" || sysusageid == "13" || sysusageid == "14" || sysusageid == "15")
                {
                    PayType = 11;
                }
                else if (sysusageid == "25" || sysusageid == "26" || sysusageid == "27" || sysusageid == "28" || sysusageid == "29" || sysusageid == "30")
                {
                    PayType = 10;
                }
                else
                {
                    return "<root><flagSuc>10004</flagSuc><errMsg>付款码错误</errMsg></root>";
                }
                
                // A single payment line covers the whole amount with no change given. Its PayType
                // is the dictionary id of the pay type found by usage type.
                OutPayment outp = new OutPayment();
                ZYHISModel.DICT.PayType paytypeentity = mobileBL.SelectPayTypeBySysUsageId(PayType);
                outp.PayType = int.Parse(paytypeentity.Id);
                OutPayType outPayType = (OutPayType)dictBLL.GetSingleDictById(outp.PayType);
                outp.UsageType = PayType;
                outp.InAmount = prePayment;
                outp.OutAmount = 0;
                outp.IsInvoicePrint = true;
                outPayments.Add(outp);
                string operatorId = userSysId;
                IWorkStationDAL workStationDAL = ClassBuilder.GetInstance().GetClass<IWorkStationDAL>();
                workStationDAL.HisDataObj = hisDataObj;
                // WorkStationId is read from hisDataObj as already set; this method assigns only
                // department, user, hospital and merchant values.
                WorkStation currentWorkStation = workStationDAL.SelectWorkStationById(hisDataObj.WorkStationId);
                FaceOutFee outMan = new FaceOutFee(hisDataObj);
                OutCollectFeeModelBL outCfmModel = new OutCollectFeeModelBL();
                outCfmModel.ChargeClassId = pat.ChargeClassId;
                outCfmModel.from_PrintOwnOrMzsk = "3";
                // The settlement model reloads the pending charges by their AutoIds and carries
                // the patient's charge class and outpatient id.
                outCfmModel.OutOrderChargeTmps = outMan.GetOutOrderChargeTmpByIds(billIds);
                outCfmModel.OutPatId = outPatId;
                outCfmModel.NetBillNo = gatheringBuyer;
                outCfmModel.IsNeedCardRecharge = 0;
                ICollectFeeBuilderBL collectFeeBuilderBL = MZSKChargeFactoryBL.GetICollectFeeBuilderBL(hisDataObj);
                decimal[] invoiceIds = new decimal[] { };
                IList<IOutInvoiceBL> invoiceModels = null;
                string warningText = "";

                // The gateway code follows the usage type: PayType 10 sends 1 and PayType 11 sends
                // 2. Example: a code starting "28" gives PayType 10 and PayTypeCode 1.
                mobileReq.PayTypeCode = PayType == 10 ? 1 : 2;
                mobileReq.AuthCode = authCode;
                mobileReq.OperatorId = decimal.Parse(hisDataObj.UserSysId);
                mobileReq.TradeNoHIS = mobileBL.CreateTradeNoHIS("X", hisDataObj.UserSysId);
                mobileReq.Body = "门诊缴费";
                // TotalFee is prePayment formatted to two decimals and parsed back, so 19.8
                // becomes 19.80.
                mobileReq.TotalFee = Convert.ToDecimal(prePayment.ToString("F2"));
                string configHosIDForAliWechat = hisDataObj.HosIdVsAliWechat;
                // The outpatient merchant id replaces the hospital default unless it is empty or
                // "-1".
                if (hisDataObj.MZMobilePaymentMerchants != "" && hisDataObj.MZMobilePaymentMerchants != "-1")
                {
                    configHosIDForAliWechat = hisDataObj.MZMobilePaymentMerchants;
                }
                mobileReq.HosIdVsAliWechat = configHosIDForAliWechat;
                mobileReq.OutPatId = (outCfmModel.OutPatId).ToString();
                mobileReq.BussinessCode = "5";
                // The comma-joined charge ids, for example "101,102".
                mobileReq.BussinessInfo = StringHelper.GetStrJoinFromList(billIds, ",");

                // The local record is written before contacting the gateway. If the insert fails,
                // 10004 is returned and no payment is attempted.
                record = mobileBL.CreateInitMobilePaymentRecord(mobileReq.AuthCode, mobileReq.TotalFee, 1, Convert.ToDecimal(outPatId), mobileReq.PayTypeCode, mobileReq.TradeNoHIS, -1);
                try
                {
                    mobileBL.InsertMobilePaymentRecord(record);
                }
                catch (Exception ex)
                {
                    return "<root><flagSuc>10004</flagSuc><errMsg>写入订单支付信息失败</errMsg></root>";
                }
                // Any status other than 1 counts as a failed payment. refundSuc is set so the
                // catch skips cancelling, and the gateway message becomes errMsg.
                mobileRsp = netPay.MobilePay(mobileReq);
                if (mobileRsp.Status != 1)
                {
                    refundSuc = true;
                    throw new Exception(mobileRsp.Msg);
                }
                // Status 5 and the gateway's OpenID, trade time and transaction id are stored
                // before settlement, so a payment that is taken but not settled is already
                // recorded.
                record.TradeStatus = 5;
                record.OpenId = mobileRsp.OpenID;
                record.TradeTime = mobileRsp.TradeTime;
                record.TransactionId = mobileRsp.TransactionId;
                mobileBL.UpdateMobilePaymentRecord(record);
                // Settlement fills invoiceIds, invoiceModels and warningText through out
                // parameters. Its bool result chooses between the success path and cancelling the
                // payment.
                cashSuc = collectFeeBuilderBL.CreateCollectFee(out invoiceIds, outCfmModel, outPayments, currentWorkStation, operatorId,
                                                                            gatheringBuyer, out invoiceModels, out warningText);
                if (cashSuc)
                {
                    // Each follow-up step after a successful settlement has its own try and only
                    // logs its errors, so they do not change the 10001 result.
                    prescriptionIds = StringHelper.GetStrJoinFromList(invoiceIds, ",");
                    try
                    {
                        var outStoredExecBL = new OutStoredExecBL(hisDataObj);
                        outStoredExecBL.RunSPAfterCashSuccessWithoutTran(prescriptionIds, outCfmModel.OutPatId, base.HisDataObj.UserSysId);
                    }
                    catch (Exception ex)
                    {
                        ZYHISDAL.ErrorLog.AddErrorLog("移动支付对外 自助结算 接口收费成功后调用无事务存储过程失败", ex, "CybeNixExecCash");
                    }
                    IOutOrderDAL outDal = ClassBuilder.GetInstance().GetClass<IOutOrderDAL>();

                    xmlOut.AppendFormat("<root><flagSuc>10001</flagSuc><invoiceIds>{0}</invoiceIds>", prescriptionIds);

                    xmlOut.Append("</root>");
                    try
                    {
                        // The record's trade time is reset to the HIS clock and its status to 1.
                        // Then every invoice is linked to the payment with value 1; a repeated
                        // invoice id would make Dictionary.Add throw, which is logged here.
                        record.TradeTime = hisDataObj.DateTimeNow;
                        record.TradeStatus = 1;
                        mobileBL.UpdateMobilePaymentRecord(record);
                        Dictionary<decimal, int> PayTypes = new Dictionary<decimal, int>();
                        foreach (var invoice in invoiceIds)
                        {
                            PayTypes.Add(invoice, 1);
                        }
                        mobileBL.InsertNetPaymentVsInvoice(record.MobPaymentId, PayTypes);
                    }
                    catch (Exception ex)
                    {
                        ZYHISDAL.ErrorLog.AddErrorLog("移动支付对外 自助结算 接口修改订单支付记录信息失败", ex, "CybeNixExecCash");
                    }
                    //收费成功后回调体检接口，设置体检的已缴费标识
                    try
                    {
                        // The physical-exam callback runs only when the CashItemSel/PhyscialCash
                        // setting is "1"; its errors are logged and ignored.
                        if (ConfigMZSK.GetConfigValueForValue("CashItemSel", "PhyscialCash") == "1")
                        {
                            OperateForPhyicalAfterCash(invoiceIds, (outCfmModel.OutPatId).ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ZYHISDAL.ErrorLog.AddErrorLog("9999", ex, "移动支付对外 自助结算 接口，回更体检收费标志出错");
                    }
                    return xmlOut.ToString();
                }
                else
                {
                    // When settlement returns false, the payment is cancelled at the gateway. A
                    // successful cancel sets status 6 and returns 10004. A failed cancel keeps
                    // status 5 and returns 10005, sending the patient to the cashier.
                    if (netPay.CancelMobilePayment(mobileReq))
                    {
                        record.TradeStatus = 6;
                        mobileBL.UpdateMobilePaymentRecord(record);
                        return "<root><flagSuc>10004</flagSuc><errMsg>HIS结算失败，支付撤销成功！</errMsg></root>";
                    }
                    else
                    {
                        //记录异常订单
                        record.TradeStatus = 5;
                        mobileBL.UpdateMobilePaymentRecord(record);
                        return "<root><flagSuc>10005</flagSuc><errMsg>HIS结算失败，请您及时去收款处 处理异常订单！</errMsg></root>";
                    }
                }
            }
            catch (Exception ex)
            {
                // If an exception follows a gateway success (status 1 and refundSuc still false),
                // the payment is cancelled, and a failed cancel returns 10005 as in the
                // settlement-failure branch. Otherwise the original message is returned with
                // 10004.
                string errorMsg = "";
                try
                {
                    //支付成功，结算失败时
                    if (!refundSuc && mobileRsp.Status == 1)
                    {
                        if (netPay.CancelMobilePayment(mobileReq))
                        {
                            errorMsg = "本次缴费失败！请您重新操作！失败原因：" + ex.Message;
                            record.TradeStatus = 6;
                            mobileBL.UpdateMobilePaymentRecord(record);
                        }
                        else
                        {
                            record.TradeStatus = 5;
                            mobileBL.UpdateMobilePaymentRecord(record);
                            return "<root><flagSuc>10005</flagSuc><errMsg>HIS结算失败，请您及时去收款处 处理异常订单！</errMsg></root>";
                        }
                    }
                    else
                    {
                        errorMsg = ex.Message;
                    }
                }
                catch (Exception ex2)
                {
                    // If cancelling or updating the record throws, that second error's message is
                    // returned instead.
                    errorMsg = ex2.Message;
                }
                return "<root><flagSuc>10004</flagSuc><errMsg>" + errorMsg + "</errMsg></root>";
            }
        }
        /// <summary>
        /// 自助机结算前，对数据进行再次校验，将被删除的费用移除提交，判断是否需要开方
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="tmpOrderChargeIds"></param>
        /// <param name="cashersysid"></param>
        /// <returns></returns>
        public string ExecCashVerification(decimal outPatId, IList<decimal> tmpOrderChargeIds, string cashersysid, bool isPreDiv, int chargeClassId)
        {
            //收费前检验
            //对输入参数tmpOrderChargeIds进行空字符串验证
            if (tmpOrderChargeIds == null || tmpOrderChargeIds.Count == 0)
            {
                // Returns "1" when all checks pass and otherwise the reason text, which
                // MobilePayCash places in errMsg. A null or empty list fails here, before any
                // lookup.
                return "费用列表为空!";
            }
            int inputChargeRowCount = tmpOrderChargeIds.Count;
            //检验收缓存的数据和输入参数是否一致，不一致提示，提醒用户重新选择数据
            FaceOutFee faceOut = new FaceOutFee(this.hisDataObj);
            System.Data.DataSet closeAccountInfoSet = null;
            // With IsOpenOneCardManyChargeClasses set to "1", only the patient's pending charges
            // in the given charge class are loaded; otherwise -1 is passed in its place.
            string IsOpenOneCardManyChargeClasses = ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
            if (IsOpenOneCardManyChargeClasses == "1")
            {
                closeAccountInfoSet = faceOut.GetDataSetByPatId(outPatId, chargeClassId, "0", "-1", "0");
            }
            else
            {
                closeAccountInfoSet = faceOut.GetDataSetByPatId(outPatId, -1, "0", "-1", "0");
            }
            string isOpenFreedomCash = ConfigMZSK.GetConfigValueForValue("FreedomSelectCash", "ConfigOpen");
            string prescriptionNeedCheck = ConfigDrug.GetConfigValueForValue("OutSendDrugConfig", "PrescriptionNeedCheck");
            // The row count must equal the number of ids unless free charge selection or
            // prescription checking is switched on. In either of those modes the counts may differ
            // and only the id check below applies.
            if (closeAccountInfoSet.Tables[0].Rows.Count != inputChargeRowCount && isOpenFreedomCash != "1"
                 && prescriptionNeedCheck != "1")
            {
                return "病人费用发生改变，请重新读取数据！";
            }
            //对输入参数tmpOrderChargeIds和查询出来的明细AutoId进行比较，看是否有相同的，对比进行防止删除操作
            decimal inputRowChange = 0;
            // Stops at the first id not found among the AUTO_ID rows. Example: ids 101,102 against
            // rows 101,103 pass the count check, but 102 is not found, so the message names item
            // 102. Zero means every id was found.
            foreach (decimal tmpOrderChargeAutoId in tmpOrderChargeIds)
            {
                int temp = 0;
                for (int i = 0; i < closeAccountInfoSet.Tables[0].Rows.Count; i++)
                {
                    if (tmpOrderChargeAutoId == decimal.Parse(closeAccountInfoSet.Tables[0].Rows[i]["AUTO_ID"].ToString()))
                    {
                        temp = 1;
                        break;
                    }
                }
                if (temp == 0)
                {
                    inputRowChange = tmpOrderChargeAutoId;
                    break;
                }
            }
            if (inputRowChange != 0)
            {
                return "收费项目" + inputRowChange.ToString() + "被删除，请重新获取收费项目！";
            }

            #region 更新处方状态
            // The pharmacy adjustment and prescription code steps run only for a real settlement,
            // not when isPreDiv is true.
            if (!isPreDiv)
            {
                FaceOutFee feeManage = new FaceOutFee(this.hisDataObj);
                //执行确认提交收费前动态调整药房的过程
                string spChangePharmacyBeforeCash = ConfigContent.GetConfigValue("ChangePharmacyBeforeOutCashSP");
                // The patient id used by both steps comes from the first charge in the list.
                var tmpOrderCharge = feeManage.GetOutOrderChargeTmpById(tmpOrderChargeIds[0]);
                // The stored procedure named by ChangePharmacyBeforeOutCashSP runs only when that
                // setting is not empty. Its exception message becomes the result.
                if (!string.IsNullOrEmpty(spChangePharmacyBeforeCash))
                {
                    ZYHISBLLMZSK.OutStoredExecBL outStoredExecBL = new ZYHISBLLMZSK.OutStoredExecBL(hisDataObj);
                    try
                    {
                        outStoredExecBL.RunChanePharmacyBeforeCash(spChangePharmacyBeforeCash, tmpOrderCharge.PatId, hisDataObj.WorkStationId, cashersysid);
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
                FaceMainOrder mainOrderMan = new FaceMainOrder(this.hisDataObj);
                IList<decimal> patIds = new List<decimal>();
                patIds.Add(tmpOrderCharge.PatId);
                // CreatePresCode returns an empty string on success; any other text fails
                // verification.
                if (mainOrderMan.CreatePresCode(patIds) != "")
                {
                    return "更新处方时出错!";
                }
            }
            #endregion

            return "1";
        }

        /// <summary>
        /// 由收费成功返回的发票号，获取对应的体检就诊号，处方号，项目名称，进行体检的收费标识的设置
        /// </summary>
        /// <param name="invoiceIds"></param>
        /// <param name="patId"></param>
        public void OperateForPhyicalAfterCash(decimal[] invoiceIds, string patId)
        {
            // Maps Col1 to a comma-joined list of InvoiceDetailIds, gathered across all invoices
            // and sent in a single call at the end.
            System.Collections.Generic.IDictionary<string, string> dicPersonCombPriID = new System.Collections.Generic.Dictionary<string, string>();
            try
            {
                IOutChargeCureDAL outChargeCureDAL = ClassBuilder.GetInstance().GetClass<IOutChargeCureDAL>();
                WebServiceForPhysical phyForCash = new WebServiceForPhysical(hisDataObj);
                foreach (decimal invoiceId in invoiceIds)
                {
                    IList<OutChargeCure> outChargeCureList = new List<OutChargeCure>();
                    outChargeCureList = outChargeCureDAL.SelectOutChargeCuresByInvoiceId(invoiceId);
                    int temp = 0;
                    foreach (OutChargeCure outChargeCureTemp in outChargeCureList)
                    {
                        // Only rows whose Id1 is 11 are collected. Example: two such rows with
                        // Col1 "P1" and details 5 and 7 give P1 the value "5,7".
                        if (outChargeCureTemp.Id1 == 11)
                        {
                            if (!dicPersonCombPriID.ContainsKey(outChargeCureTemp.Col1))
                            {
                                dicPersonCombPriID.Add(outChargeCureTemp.Col1, outChargeCureTemp.InvoiceDetailId.ToString());
                            }
                            else
                            {
                                dicPersonCombPriID[outChargeCureTemp.Col1] = dicPersonCombPriID[outChargeCureTemp.Col1] + "," + outChargeCureTemp.InvoiceDetailId.ToString();
                            }
                            temp = 1;
                        }
                    }
                    // An invoice is flagged as executed only if at least one of its rows was
                    // collected.
                    if(temp == 1)
                    {
                        outChargeCureDAL.UpdateFlagExecByInvoiceId(invoiceId);
                    }
                }
                // The physical-exam service is called once, and only when something was collected.
                // patId must parse as a decimal.
                if (dicPersonCombPriID.Count > 0)
                {
                    phyForCash.ModiChargeStatusToPhysical(decimal.Parse(patId), hisDataObj.HospitalId, hisDataObj.UserSysId, dicPersonCombPriID);
                }
            }
            catch (Exception ex)
            {
                // On any failure, the outpatient id, hospital, operator and the pairs collected so
                // far are written to the error log as XML, and nothing is thrown to the caller.
                System.Text.StringBuilder builderTmp = new System.Text.StringBuilder();
                builderTmp.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
                builderTmp.Append("<outPatId>" + patId);
                builderTmp.Append("</outPatId><hosCode>" + hisDataObj.HospitalId);
                builderTmp.Append("</hosCode><operatorId>" + hisDataObj.UserSysId);
                builderTmp.Append("</operatorId><combs>");
                foreach (var dicPersons in dicPersonCombPriID)
                {
                    builderTmp.Append("<comb><personCombId>" + dicPersons.Key);
                    builderTmp.Append("</personCombId><payPrimary>" + dicPersons.Value);
                    builderTmp.Append("</payPrimary></comb>");
                }
                builderTmp.Append("</combs></root>");
                ZYHISDAL.ErrorLog.AddErrorLog("PhyscialCharge", "收款后回更体检收费标识失败，参数：" + builderTmp.ToString(), "");
            }
        }

        /// <summary>
        /// Reads /root/node by XPath. A missing node makes SelectSingleNode return null, and the
        /// resulting NullReferenceException is caught, so missing nodes and other errors both give
        /// "".
        /// </summary>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            String nodeValue = "";
            try
            {
                // 根据传人的节点名称提取对应值              
                nodeValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            }
            catch (Exception ex)
            {
                nodeValue = "";
            }
            return nodeValue;
        }
    }
}
