/*
 * Turns pending outpatient charge records into trade orders for an external channel, shows those
 * charges grouped for display, and queries, cancels and settles the orders. Each public method
 * writes its reply by hand as an XML string: a root element with an IsSuc flag, usually an ErrMsg,
 * and data for that method. Exceptions caught inside a method become IsSuc 0 with the exception
 * message. Most methods reset the inherited hisDataObj field with a new database handle and an
 * operator, and then build every business object from that field. The operator comes from the
 * ReimOnlineConfig CasherUserSysId setting or from the order's OperatorId. Most methods also
 * record the raw input and the full reply through AddBanServiceLog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Web.Services;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISBLLMZSK;
using ZYHISBLLMZSK.Invoice;
using ZYHISBLLDRUG;

using ZYHISModel;
using ZYHISModel.DICT;
using ZYHISModel.OUT;
using ZYUtilTools;

using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;

using HISWebService.ReimOnline;

namespace HISWebService.ReimOnline
{
    /// <summary>
    /// hisDataObj comes from AbstractBLL and is shared by all methods of an instance.
    /// CreateTradeOrder, GetGroupChargeTmp, TradeSettle and both ExecDepts methods replace it on
    /// every call. CancelTradeOrder and GetTradeOrder create it only when it is still null, so they
    /// can run with an operator that an earlier call on the same instance set up.
    /// </summary>
    public class ReimOnlineService : AbstractBLL, IReimOnlineService
    {
        /// <summary>
        /// Has an empty body and does nothing.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// 产生订单(先根据临时计价表产生发票，再根据发票产生订单)
        /// </summary>
        /// <param name="autoIds">临时计价表AutoId使用","进行分割的字符串</param>
        /// <returns></returns>
        public string CreateTradeOrder(string autoIds)
        {
            // The reply is built up in sb, and the closing root tag is added after the try/catch,
            // so both the success path and the error path return well-formed nesting.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            // This generic text is what the caller gets when CreateCollectFeeTrade returns false
            // without throwing. The detail that call writes into strErrMsg is not put into the
            // reply.
            string strErrorMessage = "产生订单失败";
            try
            {
                IList<decimal> autoIdList = new List<decimal>();
                // Each comma-separated piece is parsed with Convert.ToDecimal, so "12,15" gives
                // [12, 15]. An empty piece, such as one left by a trailing comma, or any
                // non-numeric text throws FormatException, which the outer catch turns into
                // ErrMsg.
                string[] idArr = autoIds.Split(',');
                for (int i = 0; i < idArr.Length; i++)
                {
                    autoIdList.Add(Convert.ToDecimal(idArr[i]));
                }
                if (autoIdList.Count == 0)
                {
                    throw new Exception("入参不正确！");
                }
                // Context setup: the operator is the configured cashier user, whose record
                // supplies the department and hospital. WorkStationId is set to -1, and that id is
                // used for the workstation lookup further down. If the configured user is not
                // found, the call stops with a configuration error.
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                this.hisDataObj.UserSysId = ConfigMZSK.GetConfigValueForValue("ReimOnlineConfig", "CasherUserSysId");
                ISystemUserBL systemUserBL = new SystemUserBL(this.hisDataObj);
                SystemUser user = systemUserBL.GetSystemUserById(this.hisDataObj.UserSysId);
                if (user != null)
                {
                    this.hisDataObj.DeptId = user.DeptId;
                    this.hisDataObj.HospitalId = user.HospitalId;
                    this.hisDataObj.WorkStationId = -1;
                    this.hisDataObj.SystemUser = user;
                }
                else
                {
                    throw new Exception("ReimOnlineConfig->CasherUserSysId配置不正确");
                }
                // Loads the pending charge rows for the given AutoIds. If none come back the call
                // stops, because the next steps read the first row.
                FaceOutFee outChargeTmpBll = new FaceOutFee(this.hisDataObj);
                OutCollectFeeModelBL outCollectFeeModelBl = new OutCollectFeeModelBL();
                outCollectFeeModelBl.OutOrderChargeTmps =
                        outChargeTmpBll.GetOutOrderChargeTmpByIds(autoIdList);
                if (outCollectFeeModelBl.OutOrderChargeTmps.Count == 0)
                {
                    throw new Exception("没有获取到临时计价信息！");
                }
                // The patient and charge class for the whole batch come only from the first
                // returned row. Later calls use them for verification and order creation.
                string patId = outCollectFeeModelBl.OutOrderChargeTmps[0].PatId.ToString();
                string strChargeClassId =
                    outCollectFeeModelBl.OutOrderChargeTmps[0].ChargeClassId.ToString();
                outCollectFeeModelBl.ChargeClassId = int.Parse(strChargeClassId);
                outCollectFeeModelBl.from_PrintOwnOrMzsk = "1";//表示不是门诊收款界面产生的数据
                outCollectFeeModelBl.OutPatId = decimal.Parse(patId);
                outCollectFeeModelBl.NetBillNo = "";
                outCollectFeeModelBl.TradeClass = false;
                outCollectFeeModelBl.IsNet = true;
                //现金
                IList<OutPayment> outPaymentList = new List<OutPayment>();
                // A single payment entry with zero amounts and usage type 2 goes into the order
                // creation call. Its PayType stays 0, and no invoice printing is requested.
                OutPayment outPayment = new OutPayment();
                IPayTypeDAL payTypeDAL =
                    ClassBuilder.GetInstance().GetClass<IPayTypeDAL>();
                PayType payType = payTypeDAL.SelectPayTypeBySysUsageId(2);

                //支付方式为0，表示为非现金方式
                outPayment.PayType = 0;
                outPayment.UsageType = 2;
                outPayment.InAmount = 0;
                outPayment.OutAmount = 0;
                outPayment.IsInvoicePrint = false; //发票不在银医机打印
                outPaymentList.Add(outPayment);

                // The workstation is looked up with the -1 id set during context setup, and the
                // result is passed into order creation.
                IWorkStationDAL workStationDAL = ClassBuilder.GetInstance().GetClass<IWorkStationDAL>();
                workStationDAL.HisDataObj = this.hisDataObj;
                WorkStation workStation = workStationDAL.SelectWorkStationById(this.hisDataObj.WorkStationId);
                OutCardsBLL outCards = new OutCardsBLL(this.hisDataObj);
                FaceCash faceCash = new FaceCash(this.hisDataObj);
                // Deduction and verification run before any order is created. A return other than
                // "1" is treated as an error text and thrown, so it reaches the caller as ErrMsg.
                // An empty charge class string would be passed as -1.
                string result = faceCash.ExecCashVerification(decimal.Parse(patId), "-1", autoIdList, null, this.hisDataObj.UserSysId, true, strChargeClassId == "" ? -1 : Convert.ToInt32(strChargeClassId), "0");
                if (result != "1")
                {
                    throw new Exception(result);
                }
                //扣费成功后，开始生成发票，生成订单
                decimal[] tradeIds = new decimal[] { };
                bool isSuc = false;
                string strErrMsg = "";
                // An exception from order creation is rethrown, so the outer catch logs it and
                // reports its message, the same as other failures.
                try
                {
                    isSuc = faceCash.CreateCollectFeeTrade(ref tradeIds, outCollectFeeModelBl, outPaymentList, workStation, this.hisDataObj.UserSysId, "", ref strErrMsg);
                }
                catch (Exception exCreateCollectFeeTrade)
                {
                    isSuc = false;
                    throw exCreateCollectFeeTrade;
                }
                if (isSuc)
                {
                    // On success the ids are joined with commas, so {101, 102} becomes
                    // <TradeIds>101,102</TradeIds>. On success ErrMsg comes before TradeIds, and
                    // on failure TradeIds comes before ErrMsg.
                    sb.Append("<IsSuc>1</IsSuc><ErrMsg>订单创建成功</ErrMsg><TradeIds>");
                    sb.Append(String.Join(",", tradeIds) + "</TradeIds>");
                }
                else
                {
                    sb.Append("<IsSuc>0</IsSuc><TradeIds>-1</TradeIds><ErrMsg>");
                    sb.Append(strErrorMessage + "</ErrMsg>");
                }
            }
            catch (Exception ex)
            {
                // The outer catch logs the exception and reports TradeIds -1 with the exception
                // message as ErrMsg.
                ErrorLog.AddErrorLog("ReimOnline", ex, "CreateTradeOrder");
                sb.Append("<IsSuc>0</IsSuc><TradeIds>-1</TradeIds><ErrMsg>");
                sb.Append(ex.Message + "</ErrMsg>");
            }
            sb.Append("</root>");

            // The request ids and the finished reply are written to the bank-service log. Any
            // exception from logging is swallowed so that the reply is still returned.
            try
            {
                IBankHisFactoryInterFace ibankHisFace = new BankHisFactoryInterFace();
                ibankHisFace.AddBanServiceLog(autoIds, sb.ToString(), this.hisDataObj.UserSysId, "CreateTradeOrder", "根据临时计价产生订单出入参");
            }
            catch
            {
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取临时计价汇总页面信息,包括医生信息、计费科室信息、临时计价总金额
        /// </summary>
        /// <param name="out_pat_id"></param>
        /// <returns></returns>
        public string GetGroupChargeTmp(decimal out_pat_id)
        {
            // Same reply framing and cashier-context setup as CreateTradeOrder, except that here
            // the pending charges are fetched by patient id instead of by AutoIds.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                this.hisDataObj.UserSysId = ConfigMZSK.GetConfigValueForValue("ReimOnlineConfig", "CasherUserSysId");
                ISystemUserBL systemUserBL = new SystemUserBL(this.hisDataObj);
                SystemUser user = systemUserBL.GetSystemUserById(this.hisDataObj.UserSysId);
                if (user != null)
                {
                    this.hisDataObj.DeptId = user.DeptId;
                    this.hisDataObj.HospitalId = user.HospitalId;
                    this.hisDataObj.WorkStationId = -1;
                    this.hisDataObj.SystemUser = user;
                }
                else
                {
                    throw new Exception("ReimOnlineConfig->CasherUserSysId配置不正确");
                }
                FaceOutFee outChargeTmpBll = new FaceOutFee(this.hisDataObj);
                OutCollectFeeModelBL outCollectFeeModelBl = new OutCollectFeeModelBL();
                outCollectFeeModelBl.OutOrderChargeTmps =
                    outChargeTmpBll.GetOutOrderChargeTmpByPatId(out_pat_id);
                // With no pending charges for the patient the call stops, because the model setup
                // below reads the first row.
                if (outCollectFeeModelBl.OutOrderChargeTmps.Count == 0)
                {
                    throw new Exception("没有获取到临时计价信息！");
                }
                //先判断是否要先把数据按医生分拆
                bool boolean_MZDivInvCashSep = false;
                // The split only happens when MZDivInvCashSep/Separate is exactly "1". Any other
                // value, including a missing one, skips it.
                if (ConfigMZSK.GetConfigValueForValue("MZDivInvCashSep", "Separate") == "1")
                {
                    boolean_MZDivInvCashSep = true;
                }
                string patId = outCollectFeeModelBl.OutOrderChargeTmps[0].PatId.ToString();
                string strChargeClassId = outCollectFeeModelBl.OutOrderChargeTmps[0].ChargeClassId.ToString();
                outCollectFeeModelBl.ChargeClassId = int.Parse(strChargeClassId);
                outCollectFeeModelBl.from_PrintOwnOrMzsk = "1";//表示不是门诊收款界面产生的数据
                outCollectFeeModelBl.OutPatId = decimal.Parse(patId);
                outCollectFeeModelBl.NetBillNo = "";
                outCollectFeeModelBl.TradeClass = false;
                outCollectFeeModelBl.IsNet = true;
                //现金
                IList<OutPayment> outPaymentList = new List<OutPayment>();
                OutPayment outPayment = new OutPayment();
                IPayTypeDAL payTypeDAL =
                    ClassBuilder.GetInstance().GetClass<IPayTypeDAL>();
                PayType payType = payTypeDAL.SelectPayTypeBySysUsageId(2);
                // Here the payment's PayType is the Id of the pay type with system usage 2, parsed
                // as an int. If no such pay type exists, the dereference throws and the reply
                // becomes IsSuc 0. IsInvoicePrint is set to true here as well.
                outPayment.PayType = int.Parse(payType.Id);
                outPayment.UsageType = 2;
                outPayment.InAmount = 0;
                outPayment.OutAmount = 0;
                outPayment.IsInvoicePrint = true;
                outPaymentList.Add(outPayment);

                IWorkStationDAL workStationDAL = ClassBuilder.GetInstance().GetClass<IWorkStationDAL>();
                workStationDAL.HisDataObj = this.hisDataObj;
                WorkStation workStation = workStationDAL.SelectWorkStationById(this.hisDataObj.WorkStationId);

                FaceCash faceCash = new FaceCash(this.hisDataObj);
                if (boolean_MZDivInvCashSep)
                {
                    try
                    {
                        // The split receives the prepared model, payments and workstation. Its
                        // string result is not checked; only an exception stops the call, and it
                        // is rethrown to the outer catch.
                        string res = faceCash.DivOutOrderChargeTmpBeforeCash(outCollectFeeModelBl.OutOrderChargeTmps, workStation, this.hisDataObj.UserSysId, outCollectFeeModelBl, outPaymentList);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                // The rows are read again after any split, so the grouping below reflects how the
                // split assigned INVOICE_ID values.
                DataSet ds = outChargeTmpBll.GetOutOrderChargeTemp(out_pat_id);
                if (ds != null)
                {
                    // Rows are grouped into consecutive runs that share an INVOICE_ID. For
                    // example, rows (inv 5, 10.00), (inv 5, 2.50), (inv 7, 3.00) give one Group
                    // with two ChargeTmp and CashAmount 12.50, then one Group with CashAmount
                    // 3.00. If rows for the same invoice are not adjacent, they produce separate
                    // groups.
                    int invoiceId = -1;
                    int i = 1;
                    decimal cashAmount = 0;
                    sb.Append("<IsSuc>1</IsSuc><ErrMsg></ErrMsg>");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // The first row opens the first group. DocName and BillDeptName in each
                        // group come from the first row of that group. UESR_NAME is the column
                        // name as it is used here.
                        if (i == 1)
                        {
                            invoiceId = Convert.ToInt32(dr["INVOICE_ID"]);
                            sb.Append("<Group>");
                            sb.Append("<DocName>" + dr["UESR_NAME"].ToString() + "</DocName>");
                            sb.Append("<BillDeptName>" + dr["DEPT_NAME"].ToString() + "</BillDeptName>");
                        }
                        // A row with the same invoice as the previous row adds its AMOUNT to the
                        // running CashAmount and is written as another ChargeTmp.
                        if (invoiceId == Convert.ToInt32(dr["INVOICE_ID"]))
                        {
                            cashAmount += Convert.ToDecimal(dr["AMOUNT"]);
                            sb.Append("<ChargeTmp>");
                            sb.Append("<AutoId>" + dr["AUTO_ID"].ToString() + "</AutoId>");
                            sb.Append("<Amount>" + Convert.ToDecimal(dr["AMOUNT"]).ToString() + "</Amount>");
                            sb.Append("<ChargeName>" + dr["CHARGE_NAME"].ToString() + "</ChargeName>");
                            sb.Append("<Price>" + dr["PRICE"].ToString() + "</Price>");
                            sb.Append("<Quantity>" + dr["QUANTITY"].ToString() + "</Quantity>");
                            sb.Append("<ExeDeptName>" + dr["EXE_DEPT_NAME"].ToString() + "</ExeDeptName>");
                            sb.Append("<DoseUnit>" + dr["DOSE_UNIT"].ToString() + "</DoseUnit>");
                            sb.Append("</ChargeTmp>");
                        }
                        else
                        {
                            // When the invoice changes, the previous group is closed with its
                            // total. The total is then reset to 0, and a new group opens with this
                            // row's doctor, department and first charge.
                            invoiceId = Convert.ToInt32(dr["INVOICE_ID"]);
                            sb.Append("<CashAmount>" + cashAmount.ToString() + "</CashAmount>");
                            sb.Append("</Group>");
                            cashAmount = 0;
                            sb.Append("<Group>");
                            sb.Append("<DocName>" + dr["UESR_NAME"].ToString() + "</DocName>");
                            sb.Append("<BillDeptName>" + dr["DEPT_NAME"].ToString() + "</BillDeptName>");
                            cashAmount += Convert.ToDecimal(dr["AMOUNT"]);
                            sb.Append("<ChargeTmp>");
                            sb.Append("<AutoId>" + dr["AUTO_ID"].ToString() + "</AutoId>");
                            sb.Append("<Amount>" + Convert.ToDecimal(dr["AMOUNT"]).ToString() + "</Amount>");
                            sb.Append("<ChargeName>" + dr["CHARGE_NAME"].ToString() + "</ChargeName>");
                            sb.Append("<Price>" + dr["PRICE"].ToString() + "</Price>");
                            sb.Append("<Quantity>" + dr["QUANTITY"].ToString() + "</Quantity>");
                            sb.Append("<ExeDeptName>" + dr["EXE_DEPT_NAME"].ToString() + "</ExeDeptName>");
                            sb.Append("<DoseUnit>" + dr["DOSE_UNIT"].ToString() + "</DoseUnit>");
                            sb.Append("</ChargeTmp>");
                        }
                        // After the last row the open group is closed. If the table has no rows,
                        // no Group is written and the reply has only IsSuc 1 and an empty ErrMsg.
                        if (i == ds.Tables[0].Rows.Count)
                        {
                            sb.Append("<CashAmount>" + cashAmount.ToString() + "</CashAmount>");
                            sb.Append("</Group>");
                        }
                        i++;
                    }
                    sb.Append("</root>");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddErrorLog("ReimOnline", ex, "CancelTradeOrder");
                // sb is cleared and rebuilt from the XML header, so a failure part-way through
                // grouping never returns half-written groups. This method writes nothing to the
                // bank-service log.
                sb.Clear();
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
                sb.Append("<IsSuc>0</IsSuc><ErrMsg>");
                sb.Append(ex.Message + "</ErrMsg>");
                sb.Append("</root>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 订单取消
        /// </summary>
        /// <param name="TradeIds">订单Id,以","分割</param>
        /// <returns></returns>
        public string CancelTradeOrder(string TradeIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            string[] tradeIdsArr = TradeIds.Split(',');
            // The cashier context is built only when the field is still null. This setup is
            // outside the try block, so a cashier user that cannot be found surfaces as an
            // exception to the caller instead of an IsSuc 0 reply.
            if (this.hisDataObj == null)
            {
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                this.hisDataObj.UserSysId = ConfigMZSK.GetConfigValueForValue("ReimOnlineConfig", "CasherUserSysId");
                ISystemUserBL systemUserBL = new SystemUserBL(this.hisDataObj);
                SystemUser user = systemUserBL.GetSystemUserById(this.hisDataObj.UserSysId);
                if (user != null)
                {
                    this.hisDataObj.DeptId = user.DeptId;
                    this.hisDataObj.HospitalId = user.HospitalId;
                    this.hisDataObj.WorkStationId = -1;
                    this.hisDataObj.SystemUser = user;
                }
                else
                {
                    throw new Exception("ReimOnlineConfig->CasherUserSysId配置不正确");
                }
            }
            GetTradeCodeBL getTradeCodeBl = new GetTradeCodeBL(this.hisDataObj);
            string cancelTradeIds = "";
            decimal outPatId = -1;
            try
            {
                // Ids with no matching order are skipped. Only orders with TradeStatus 1 are
                // collected, each followed by a comma. outPatId keeps the patient of the last
                // order found. For example, input "7,8,9" with 8 and 9 in status 1 collects
                // "8,9,", which is trimmed to "8,9".
                for (int i = 0; i < tradeIdsArr.Length; i++)
                {
                    TradeOrder tradeOrder =
                        getTradeCodeBl.GetTradeOrder(Convert.ToDecimal(tradeIdsArr[i]));
                    if (tradeOrder == null)
                    {
                        continue;
                    }
                    outPatId = tradeOrder.OutPatId;
                    if (tradeOrder.TradeStatus == 1)
                    {
                        cancelTradeIds = cancelTradeIds + tradeIdsArr[i] + ",";
                    }
                }

                // The call stops when no order qualified or no order was found at all. The input
                // ids are then reported as not cancellable.
                if (cancelTradeIds == "" || outPatId == -1)
                {
                    throw new Exception("没有可取消的订单");
                }
                cancelTradeIds = cancelTradeIds.TrimEnd(',');
                // CancelTrade receives all qualifying ids at once with a single patient id. Only
                // the exact text "ok" counts as success, and any other returned text is replaced
                // by a generic failure message.
                string res = getTradeCodeBl.CancelTrade(cancelTradeIds, outPatId);
                if (res == "ok")
                {
                    // On success the reply echoes only the ids that were actually cancelled, which
                    // may be fewer than the ids requested.
                    sb.Append("<IsSuc>1</IsSuc><ErrMsg>订单取消成功</ErrMsg><CancelTradeId>" + cancelTradeIds + "</CancelTradeId>");
                }
                else
                {
                    sb.Append("<IsSuc>0</IsSuc><ErrMsg>取消订单失败</ErrMsg>");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddErrorLog("ReimOnline", ex, "CancelTradeOrder");
                sb.Append("<IsSuc>0</IsSuc><ErrMsg>");
                sb.Append(ex.Message + "</ErrMsg>");
            }
            sb.Append("</root>");

            // This logging is outside any try block, so an exception here propagates to the caller
            // after the reply has been built.
            IBankHisFactoryInterFace ibankHisFace = new BankHisFactoryInterFace();
            ibankHisFace.AddBanServiceLog(TradeIds, sb.ToString(), this.hisDataObj.UserSysId, "CancelTradeOrder", "取消订单出入参");
            return sb.ToString();
        }

        /// <summary>
        ///  查询订单接口
        /// </summary>
        /// <param name="TradeIds">订单Id,以","分割</param>
        /// <returns></returns>
        public string GetTradeOrder(string TradeIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            string[] tradeIdsArr = TradeIds.Split(',');
            // Only a database handle is created here, with no operator lookup, because the query
            // needs no cashier identity.
            if (this.hisDataObj == null)
            {
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            GetTradeCodeBL getTradeCodeBl = new GetTradeCodeBL(this.hisDataObj);
            try
            {
                // The TradeList element is opened before the loop. On success the reply carries no
                // IsSuc or ErrMsg element, only the list.
                sb.Append("<TradeList>");
                for (int i = 0; i < tradeIdsArr.Length; i++)
                {
                    TradeOrder tradeOrder =
                        getTradeCodeBl.GetTradeOrder(Convert.ToDecimal(tradeIdsArr[i]));
                    // Ids with no matching order produce no Trade element, so the list can be
                    // shorter than the input. Dates use the yyyy-MM-dd HH:mm:ss format, and
                    // boolean fields are written as 1 or 0.
                    if (tradeOrder != null)
                    {
                        sb.Append("<Trade TradeId=\"" + tradeOrder.TradeId.ToString() + "\">");
                        sb.Append("<TradeId>" + tradeOrder.TradeId.ToString() + "</TradeId>");
                        sb.Append("<TradeCode>" + tradeOrder.TradeCode + "</TradeCode>");
                        sb.Append("<TradeType>" + tradeOrder.TradeType.ToString() + "</TradeType>");
                        sb.Append("<TradeStatus>" + tradeOrder.TradeStatus.ToString() + "</TradeStatus>");
                        sb.Append("<OutPatId>" + tradeOrder.OutPatId.ToString() + "</OutPatId>");
                        sb.Append("<ChargeClassId>" + tradeOrder.ChargeClassId.ToString() + "</ChargeClassId>");
                        sb.Append("<CreateTime>" + tradeOrder.CreateTime.ToString("yyyy-MM-dd HH:mm:ss") + "</CreateTime>");
                        sb.Append("<OperatorId>" + tradeOrder.OperatorId + "</OperatorId>");
                        sb.Append("<OperatorDeptId>" + tradeOrder.OperatorDeptId + "</OperatorDeptId>");
                        sb.Append("<Amount>" + tradeOrder.Amount.ToString() + "</Amount>");
                        sb.Append("<PreferentialAmount>" + tradeOrder.PreferentialAmount.ToString() + "</PreferentialAmount>");
                        sb.Append("<TallySerial>" + tradeOrder.TallySerial.ToString() + "</TallySerial>");
                        sb.Append("<TallyTime>" + tradeOrder.TallyTime.ToString("yyyy-MM-dd HH:mm:ss") + "</TallyTime>");
                        sb.Append("<InvalidTime>" + tradeOrder.InvalidTime.ToString("yyyy-MM-dd HH:mm:ss") + "</InvalidTime>");
                        sb.Append("<InvalidReason>" + tradeOrder.InvalidReason + "</InvalidReason>");
                        sb.Append("<TradeBackCount>" + tradeOrder.TradeBackCount.ToString() + "</TradeBackCount>");
                        sb.Append("<TradeBackId>" + tradeOrder.TradeBackId.ToString() + "</TradeBackId>");
                        sb.Append("<TradeClass>" + (tradeOrder.TradeClass ? "1" : "0") + "</TradeClass>");
                        sb.Append("<TradeSettleType>" + tradeOrder.TradeSettleType.ToString() + "</TradeSettleType>");
                        sb.Append("<TradeProp>" + tradeOrder.TradeProp.ToString() + "</TradeProp>");
                        sb.Append("<IsExecDepeSettle>" + (tradeOrder.IsExecDepeSettle ? "1" : "0") + "</IsExecDepeSettle>");
                        sb.Append("<IsNet>" + (tradeOrder.IsNet ? "1" : "0") + "</IsNet>");
                        sb.Append("<Memo>" + tradeOrder.Memo + "</Memo>");
                        sb.Append("</Trade>");
                    }
                }
                sb.Append("</TradeList>");
            }
            catch (Exception ex)
            {
                ErrorLog.AddErrorLog("ReimOnline", ex, "GetTradeOrder");
                // The catch closes the list that was opened before the loop, then adds IsSuc 0 and
                // the message.
                sb.Append("</TradeList>");
                sb.Append("<IsSuc>0</IsSuc><ErrMsg>");
                sb.Append(ex.Message + "</ErrMsg>");
            }
            sb.Append("</root>");
            // This logging is not wrapped in a try block, so a logging exception reaches the
            // caller.
            IBankHisFactoryInterFace ibankHisFace = new BankHisFactoryInterFace();
            ibankHisFace.AddBanServiceLog(TradeIds, sb.ToString(), this.hisDataObj.UserSysId, "GetTradeOrder", "查询订单");
            return sb.ToString();
        }

        /// <summary>
        /// 订单结算
        /// </summary>
        /// <param name="TradeIds">结算订单ID</param>
        /// <returns></returns>
        public string TradeSettle(string TradeIds)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            string[] tradeIdsArr = TradeIds.Split(',');
            // The cashier context is built outside the try block, so a bad CasherUserSysId setting
            // throws out of the method instead of returning XML.
            this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            this.hisDataObj.UserSysId = ConfigMZSK.GetConfigValueForValue("ReimOnlineConfig", "CasherUserSysId");
            ISystemUserBL systemUserBL = new SystemUserBL(this.hisDataObj);
            SystemUser user = systemUserBL.GetSystemUserById(this.hisDataObj.UserSysId);
            if (user != null)
            {
                this.hisDataObj.DeptId = user.DeptId;
                this.hisDataObj.HospitalId = user.HospitalId;
                this.hisDataObj.WorkStationId = -1;
                this.hisDataObj.SystemUser = user;
            }
            else
            {
                throw new Exception("ReimOnlineConfig->CasherUserSysId配置不正确");
            }
            GetTradeCodeBL getTradeCodeBl = new GetTradeCodeBL(this.hisDataObj);

            // A single list gathers the payment records of every order in the request, and that
            // list goes to one settlement call.
            IList<OutPayment> outPaymentList = new List<OutPayment>();
            decimal patId = -1;
            string businessNo = "";
            try
            {
                decimal inAmountTotal = 0;
                // For each order: a missing order stops the whole settlement. patId is
                // overwritten, so the last order's patient is used. businessNo keeps the last
                // non-empty BusinessNo seen across all records.
                for (int i = 0; i < tradeIdsArr.Length; i++)
                {
                    inAmountTotal = 0;
                    TradeOrder tradeOrder =
                        getTradeCodeBl.GetTradeOrder(Convert.ToDecimal(tradeIdsArr[i]));
                    if (tradeOrder == null)
                    {
                        throw new Exception("没有获取到订单信息");
                    }
                    patId = tradeOrder.OutPatId;
                    IList<TradePayRecord> tradePayRecordsList = getTradeCodeBl.GetTradePayRecordList(tradeOrder.TradeId);
                    for (int j = 0; j < tradePayRecordsList.Count; j++)
                    {
                        inAmountTotal += tradePayRecordsList[j].Amount;
                        OutPayment outPayment = new OutPayment();
                        outPayment.PayType = tradePayRecordsList[j].PayTypeId;
                        outPayment.UsageType = tradePayRecordsList[j].SysUsageId;
                        outPayment.InAmount = tradePayRecordsList[j].Amount;
                        outPayment.OutAmount = 0;
                        outPayment.IsAlreadySave = true;
                        outPayment.CardNo = "";
                        outPayment.Memo = "";
                        outPaymentList.Add(outPayment);
                        if (tradePayRecordsList[j].BusinessNo != "")
                        {
                            businessNo = tradePayRecordsList[j].BusinessNo;
                        }
                    }
                    // Each order's payments must be within 0.1 of its amount. For an order of
                    // 100.00, payments of 99.95 pass (a difference of 0.05) and payments of 99.85
                    // fail (a difference of 0.15).
                    if (Math.Abs(tradeOrder.Amount - inAmountTotal) > 0.1m)
                    {
                        throw new Exception("订单" + tradeOrder.TradeId + "的支付金额与应收金额相差过大");
                    }
                }
                IList<IOutInvoiceBL> outInvoicesUpdate = null;
                decimal[] InvoiceIds = new decimal[] { };
                string strUpdatedInfo = "";
                // The raw comma-separated id string is passed as it is. outInvoicesUpdate is
                // passed as null, and InvoiceIds is filled through ref. Only the exact text "ok"
                // counts as success; any other text is thrown as the error message.
                string strSettle = getTradeCodeBl.TradeSettle(patId, TradeIds, outPaymentList, outInvoicesUpdate, ref InvoiceIds, ref strUpdatedInfo, businessNo, false, "3");
                if (strSettle == "ok")
                {
                    //临床接口-开始------------------------------
                    try
                    {
                        // The physical-exam callback runs only when CashItemSel/PhyscialCash is
                        // "1". Its errors are logged and do not fail a settlement that has already
                        // succeeded.
                        if (ConfigMZSK.GetConfigValueForValue("CashItemSel", "PhyscialCash") == "1")//体检系统
                        {
                            BTrade BTradeBLL = new BTrade(new AbstractSubPage());
                            BTradeBLL.OperateForPhyicalAfterCash(InvoiceIds, patId.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.AddErrorLog("10001", ex, "订单结算,回更体检标志失败");
                    }
                    //临床接口-结束------------------------------

                    if (ConfigMZSK.GetConfigValueForValue("SelriNexPrintInvoiceConfig", "IsOpen") == "1")
                    {
                        // When the optional log flag is on, the invoice ids are logged before
                        // sending and again with the send result.
                        if (ConfigMZSK.GetConfigValueForValue("SelriNexPrintInvoiceConfig", "IsOpenLog") == "1")
                        {
                            ErrorLog.AddErrorLog("ReimOnline", "入参：" + String.Join(",", InvoiceIds), "SendInvoice");
                        }
                        // The send result is only written to the optional log. A failed send does
                        // not change the IsSuc 1 reply.
                        ZYHISBLLComm.WebServiceForSmartPharmacy ws = new ZYHISBLLComm.WebServiceForSmartPharmacy(this.hisDataObj);
                        bool isSucSendInv = ws.SendInvoice(InvoiceIds);
                        if (ConfigMZSK.GetConfigValueForValue("SelriNexPrintInvoiceConfig", "IsOpenLog") == "1")
                        {
                            ErrorLog.AddErrorLog("ReimOnline", "状态：" + (isSucSendInv ? "成功" : "失败") + "  入参：" + String.Join(",", InvoiceIds), "SendInvoice");
                        }
                    }

                    // The invoice ids filled by the settlement are returned joined with commas.
                    sb.Append("<IsSuc>1</IsSuc><ErrMsg>订单结算成功</ErrMsg><InvoiceIds>");
                    sb.Append(StringHelper.GetStrJoinFromList<decimal>(InvoiceIds, ",") + "</InvoiceIds>");
                }
                else
                {
                    throw new Exception(strSettle.ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddErrorLog("ReimOnline", ex, "TradeSettle");
                // On failure InvoiceIds is returned empty, and ErrMsg carries either the exception
                // text or the text returned by the settlement.
                sb.Append("<IsSuc>0</IsSuc><InvoiceIds></InvoiceIds><ErrMsg>");
                sb.Append(ex.Message + "</ErrMsg>");
            }
            sb.Append("</root>");

            // This logging is outside any try block, so a logging exception reaches the caller.
            IBankHisFactoryInterFace ibankHisFace = new BankHisFactoryInterFace();
            ibankHisFace.AddBanServiceLog(TradeIds, sb.ToString(), this.hisDataObj.UserSysId, "TradeSettle", "订单结算");
            return sb.ToString();
        }

        /// <summary>
        /// 订单结算(支持按执行科室结算)
        /// </summary>
        /// <param name="TradeId">结算订单ID</param>
        /// <returns></returns>
        public string TradeSettleForExecDepts(string TradeId, string IsNeedSendDrug, string IsNeedExecCharge)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                // Unlike TradeSettle, context setup is inside the try block, so every failure
                // here, including a missing order or user, is returned as an IsSuc 0 reply.
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                GetTradeCodeBL getTradeCodeBl = new GetTradeCodeBL(this.hisDataObj);
                TradeOrder tradeOrder = getTradeCodeBl.GetTradeOrder(Convert.ToDecimal(TradeId));
                if (tradeOrder == null)
                {
                    throw new Exception("没有获取到订单信息");
                }
                // Only an order with TradeStatus 3 can be settled through this path. Any other
                // status is rejected before payments are read.
                if (tradeOrder.TradeStatus != 3)
                {
                    throw new Exception("订单状态异常，无法结算");
                }

                // The operator is taken from the order's own OperatorId rather than the configured
                // cashier. An operator that cannot be found is reported as bad order data.
                this.hisDataObj.UserSysId = tradeOrder.OperatorId;
                ISystemUserBL systemUserBL = new SystemUserBL(this.hisDataObj);
                SystemUser user = systemUserBL.GetSystemUserById(this.hisDataObj.UserSysId);
                if (user != null)
                {
                    this.hisDataObj.DeptId = user.DeptId;
                    this.hisDataObj.HospitalId = user.HospitalId;
                    this.hisDataObj.WorkStationId = -1;
                    this.hisDataObj.SystemUser = user;
                }
                else
                {
                    throw new Exception("订单信息错误");
                }

                IList<OutPayment> outPaymentList = new List<OutPayment>();
                string businessNo = "";
                decimal inAmountTotal = 0;
                IList<TradePayRecord> tradePayRecordsList = getTradeCodeBl.GetTradePayRecordList(tradeOrder.TradeId);
                // The order's payment records are turned into payment entries, as in TradeSettle,
                // and the last non-empty BusinessNo is kept.
                for (int j = 0; j < tradePayRecordsList.Count; j++)
                {
                    inAmountTotal += tradePayRecordsList[j].Amount;
                    OutPayment outPayment = new OutPayment();
                    outPayment.PayType = tradePayRecordsList[j].PayTypeId;
                    outPayment.UsageType = tradePayRecordsList[j].SysUsageId;
                    outPayment.InAmount = tradePayRecordsList[j].Amount;
                    outPayment.OutAmount = 0;
                    outPayment.IsAlreadySave = true;
                    outPayment.CardNo = "";
                    outPayment.Memo = "";
                    outPaymentList.Add(outPayment);
                    if (tradePayRecordsList[j].BusinessNo != "")
                    {
                        businessNo = tradePayRecordsList[j].BusinessNo;
                    }
                }
                // The same 0.1 tolerance between the order amount and the sum of its payments
                // applies as in TradeSettle.
                if (Math.Abs(tradeOrder.Amount - inAmountTotal) > 0.1m)
                {
                    throw new Exception("订单" + tradeOrder.TradeId + "的支付金额与应收金额相差过大");
                }

                IList<IOutInvoiceBL> outInvoicesUpdate = null;
                // InvoiceIds starts as a one-element array holding 0 and is filled through ref by
                // the settlement call. IsNeedExecCharge is passed through unchanged as a string.
                decimal[] InvoiceIds = new decimal[] { 0 };
                string strUpdatedInfo = "";
                string strSettle = getTradeCodeBl.TradeSettleForExecDepts(tradeOrder.OutPatId, tradeOrder.TradeId, outPaymentList, outInvoicesUpdate, ref InvoiceIds, ref strUpdatedInfo, businessNo, IsNeedExecCharge);
                if (strSettle == "ok")
                {
                    sb.Append("<IsSuc>1</IsSuc><ErrMsg>订单结算成功</ErrMsg><InvoiceIds>");
                    sb.Append(StringHelper.GetStrJoinFromList<decimal>(InvoiceIds, ",") + "</InvoiceIds>");

                    // Drugs are sent only when IsNeedSendDrug is exactly "1". The result only sets
                    // IsSucSendDrug and does not change IsSuc. Every reply, including an error
                    // reply, contains an IsSucSendDrug element.
                    if (IsNeedSendDrug == "1")
                    {
                        //发送药品
                        ParamSendDrugOutResult paramSendDrugOutResult = getTradeCodeBl.SendDrugForExecSettle(tradeOrder.OutPatId, InvoiceIds);
                        sb.Append("<IsSucSendDrug>" + (paramSendDrugOutResult.IsSucce ? "1" : "0") + "</IsSucSendDrug>");
                    }
                    else
                    {
                        sb.Append("<IsSucSendDrug>0</IsSucSendDrug>");
                    }
                }
                else
                {
                    throw new Exception(strSettle.ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddErrorLog("ReimOnline", ex, "TradeSettle");
                sb.Append("<IsSuc>0</IsSuc><InvoiceIds></InvoiceIds><IsSucSendDrug>0</IsSucSendDrug><ErrMsg>");
                sb.Append(ex.Message + "</ErrMsg>");
            }
            sb.Append("</root>");
            // Logging failures are swallowed so that the reply is still returned.
            try
            {
                IBankHisFactoryInterFace ibankHisFace = new BankHisFactoryInterFace();
                ibankHisFace.AddBanServiceLog(TradeId, sb.ToString(), this.hisDataObj.UserSysId, "TradeSettleForExecDepts", "订单模式诊间结算");
            }
            catch
            {
            }
            return sb.ToString();
        }

        /// <summary>
        /// 根据执行科室取消订单(无结算单)
        /// </summary>
        /// <param name="TradeId">订单Id</param>
        /// <returns></returns>
        public string CancelTradeOrderForExecDepts(string TradeId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                // Cancels a single order. The context is built inside the try block, so all
                // failures become IsSuc 0 replies.
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                GetTradeCodeBL getTradeCodeBl = new GetTradeCodeBL(this.hisDataObj);
                TradeOrder tradeOrder =
                    getTradeCodeBl.GetTradeOrder(Convert.ToDecimal(TradeId));
                if (tradeOrder == null)
                {
                    throw new Exception("没有获取到订单信息");
                }
                // Only an order with TradeStatus 2 is rejected up front. Any other status goes on
                // to CancelTrade, which decides whether the order can be cancelled.
                if (tradeOrder.TradeStatus == 2)
                {
                    throw new Exception("订单已取消");
                }
                // As in TradeSettleForExecDepts, the operator is the order's OperatorId, and an
                // operator that cannot be found is reported as bad order data.
                this.hisDataObj.UserSysId = tradeOrder.OperatorId;
                ISystemUserBL systemUserBL = new SystemUserBL(this.hisDataObj);
                SystemUser user = systemUserBL.GetSystemUserById(this.hisDataObj.UserSysId);
                if (user != null)
                {
                    this.hisDataObj.DeptId = user.DeptId;
                    this.hisDataObj.HospitalId = user.HospitalId;
                    this.hisDataObj.WorkStationId = -1;
                    this.hisDataObj.SystemUser = user;
                }
                else
                {
                    throw new Exception("订单信息错误");
                }

                // Unlike CancelTradeOrder, a result other than "ok" is appended to the failure
                // message, so the caller sees the reason from CancelTrade.
                string res = getTradeCodeBl.CancelTrade(TradeId, tradeOrder.OutPatId);
                if (res == "ok")
                {
                    sb.Append("<IsSuc>1</IsSuc><ErrMsg>订单取消成功</ErrMsg><CancelTradeId>" + TradeId + "</CancelTradeId>");
                }
                else
                {
                    sb.Append("<IsSuc>0</IsSuc><ErrMsg>取消订单失败：" + res + "</ErrMsg>");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddErrorLog("ReimOnline", ex, "CancelTradeOrder");
                sb.Append("<IsSuc>0</IsSuc><ErrMsg>");
                sb.Append(ex.Message + "</ErrMsg>");
            }
            sb.Append("</root>");
            // Logging failures are swallowed so that the reply is still returned.
            try
            {
                IBankHisFactoryInterFace ibankHisFace = new BankHisFactoryInterFace();
                ibankHisFace.AddBanServiceLog(TradeId, sb.ToString(), this.hisDataObj.UserSysId, "CancelTradeOrderForExecDepts", "取消诊间结算订单出入参");
            }
            catch
            {
            }
            return sb.ToString();
        }

    }
}
