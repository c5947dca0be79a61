/*
 * Three LAB service entry points run outpatient and inpatient billing and execution through the
 * HIS business layers, and each answers with an XML reply string built by getReturnXmlStr. Each
 * one loads the operator's account from UserSysId into the hisDataObj field. It then queues its
 * lookups and writes on a Transfer, which ExecuteAll commits or which is rolled back on the first
 * failure. LabOutpatBilling resets invoice details and, unless asked for status only, writes
 * reversing fee and account records and deletes the affected invoice rows. LabOutChargeExe marks
 * treatment and drug items executed and dispenses drugs once per invoice. LabBatchInOrdersExe
 * handles inpatient orders patient by patient, each in its own Transfer, so one patient's failure
 * leaves the others committed and is reported through a partial-failure code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYHISModel.AdviceRecord;
using ZYHISBLLComm.CardPayment;
using System.Data;
using System.Xml;
using ZYHISDAL.GHJZGL;
using ZYHISDAL;
using ZYHISBLLComm.ChargeFee;
using ZYHISDAL.MZBL;
using ZYHISBLLComm.Order;
using ZYHISDAL.COMM;
using ZYHISDAL.Out;
using ZYHISDAL.Drug;
using ZYUtilTools;
using ZYHISBLLDRUG;
using ZYHISBLLZYGL;
using ZYHISBLLMZSK;
using System.Runtime.InteropServices;
using ZYHISBLLComm;
using ZYHISBLLComm.ZYQFGL;
using ZYHISModel.InsuranceApply;
using ZYHISModel.Mzsk;
using ZYHISModel.ZyCharge;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// LAB相关操作  
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        #region 门诊划价接口

        /// <summary>
        /// 门诊划价
        /// </summary>
        /// <param name="InvoiceDetailIdStr">发票明细表ID字符串，以逗号分隔</param>
        /// <param name="outPatId"> 门诊病人ID</param>
        /// <param name="UserSysId"> 操作员ID</param>
        /// <param name="flagOnlyChangeStatus"> 是否只更新划价单状态，false表示连费用也更新</param>
        /// <returns></returns>
        public String LabOutpatBilling(String InvoiceDetailIdStr, decimal outPatId, String UserSysId, bool flagOnlyChangeStatus = false)
        {
            // errDesc doubles as the success signal: the method reports errCode "1" only when it
            // is still empty at the end, so any path that records a message turns the reply into a
            // failure.
            string errCode = "0";
            string errDesc = "";
            string result = "";

            // The Transfer is created before the try so the inner catch can always roll it back.
            // Every DAL and BL instance below is bound to this one object, and nothing is
            // committed until ExecuteAll after the loop.
            transfer = new Transfer();
            bool flag = false;

            try
            {
                #region 更新划价单状态
                if (String.IsNullOrEmpty(InvoiceDetailIdStr))
                {
                    throw new Exception("发票明细表ID字符串不能为空或者NULL！");
                }
                // hisDataObj is reused if already present. Its user, hospital and department are
                // overwritten from the operator on each call, so those three values never carry
                // over from an earlier call.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                // A null or invalidated account stops the call before any work is queued on the
                // Transfer. The exception lands in the outer catch, which logs it and builds the
                // failure reply.
                SystemUser sysUser = GetSysUser(UserSysId);

                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                hisDataObj.HospitalId = sysUser.HospitalId;
                // DeptId decides later whether outpatient order status is touched: every
                // ModifyMzOrdersStatusBilling call is skipped when the operator has no department.
                hisDataObj.DeptId = sysUser.DeptId;

                try
                {
                    FaceInvoiceSet faceInvoiceSetObj = new FaceInvoiceSet(hisDataObj);
                    IChargeBL chargeObj = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    ICreateSerial seribll = GetDALInstance<ICreateSerial>(transfer);
                    IOutChargeCureDAL winCureDAL = GetDALInstance<IOutChargeCureDAL>(transfer);
                    IOutChargeMedDAL winMedDAL = base.GetDALInstance<IOutChargeMedDAL>(transfer);
                    IOutChargeMainDAL drugoutchargemaindal = base.GetDALInstance<IOutChargeMainDAL>(transfer);
                    IPharmacyOutReqDAL drugoutreqbll = base.GetDALInstance<IPharmacyOutReqDAL>(transfer);
                    AbstractSendDrugForOutPatBL drugBll = ClassFactoryForSendAndRefund.GetSendDrugForOutPatBL(transfer, hisDataObj);  //业务逻辑门诊发药


                    // The ID string is split and de-duplicated, keeping first-seen order, e.g.
                    // "5,5,7" gives [5, 7]. Convert.ToDecimal throws FormatException on an empty
                    // or non-numeric piece, such as the middle of "5,,7". The inner catch turns
                    // that into a rollback, and the outer catch turns it into the error text.
                    String[] strArr = InvoiceDetailIdStr.Split(',');
                    IList<decimal> InvoiceDetailIdList = new List<decimal>();
                    foreach (String SubStr in strArr)
                    {
                        if (!InvoiceDetailIdList.Contains(Convert.ToDecimal(SubStr)))
                        {
                            InvoiceDetailIdList.Add(Convert.ToDecimal(SubStr));
                        }
                    }
                    IList<decimal> DeleteInovceMainIds = new List<decimal>();//用于保存已经删除了发票记录的发票主表ID列表
                    IList<ParamCharge> RtnData = new List<ParamCharge>();//用于费用修改的记录
                    if (InvoiceDetailIdList.Count == 0)
                    {
                        throw new Exception("不是有效的发票明细表ID字符串！");
                    }


                    // Each ID is handled fully (status reset, then the optional fee reversal)
                    // before the next one. A false return from any step rolls back the shared
                    // Transfer and returns at once with code "0", without writing to the error
                    // log.
                    for (int i = 0; i < InvoiceDetailIdList.Count; i++)
                    {
                        //1.更新门诊发票明细表修改时间为当前时间，已经是否打印属性为0，完成医生修改划价单状态。
                        flag = chargeObj.ModifyInvoiceDetailChargeFlagExec(InvoiceDetailIdList[i].ToString());
                        if (!flag)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            errDesc = "更新发票明细表失败！";
                            return getReturnXmlStr("0", "", errDesc, "");
                        }

                        // With flagOnlyChangeStatus true, the work for an ID stops after the
                        // detail flag update, so no charge, account or invoice rows are touched.
                        if(!flagOnlyChangeStatus)
                        {
                            // The rows returned for this detail ID are walked one by one. The
                            // INVOICE_CODE column of each row picks the branch, and its INVOICE_ID
                            // names the invoice to clean up.
                            DataSet winCureData = winCureDAL.SelectInvoiceViewMain(InvoiceDetailIdList[i]);

                            for (int WinCureIndex = 0; WinCureIndex < winCureData.Tables[0].Rows.Count; WinCureIndex++)
                            {
                                // A non-empty INVOICE_CODE only sets the outpatient order status
                                // with argument 1. Rows without a code take the other branch,
                                // which reverses the fee, passes 0 for the status and deletes
                                // invoice records.
                                if (winCureData.Tables[0].Rows[WinCureIndex]["INVOICE_CODE"].ToString() != "")
                                {
                                    if (!String.IsNullOrEmpty(hisDataObj.DeptId))
                                    {
                                        flag = chargeObj.ModifyMzOrdersStatusBilling(InvoiceDetailIdList[i].ToString(), 1);
                                        if (!flag)
                                        {
                                            transfer.LastOperationSuccess = false;
                                            transfer.RollbackTran();
                                            errDesc = "更新门诊医嘱表失败！";
                                            return getReturnXmlStr("0", "", errDesc, "");
                                        }
                                    }
                                }
                                else
                                {
                                    //搜集门诊临时计费明细表里所有的数据修改信息

                                    OutChargeCure cureOutChargeModify = winCureDAL.SelectOutChargeCureById(InvoiceDetailIdList[i]);
                                    if (cureOutChargeModify != null)
                                    {

                                        ParamCharge param = new ParamCharge();
                                        param.ChargeId = cureOutChargeModify.ChargeId;
                                        // ChargeProp is derived from ChargeType: 99 gives 1, and
                                        // 100 or more gives 2. Quantity is negated, so a row with
                                        // Quantity 3 is recorded as -3 at the same Price and
                                        // GetAmount.
                                        if (cureOutChargeModify.ChargeType < 100)
                                        {
                                            param.ChargeProp = 1;
                                        }
                                        else
                                        {
                                            param.ChargeProp = 2;
                                        }
                                        param.GetAmount = cureOutChargeModify.GetAmount;
                                        param.Price = cureOutChargeModify.Price;
                                        param.Quantity = -cureOutChargeModify.Quantity;
                                        param.OldInvoiceDetailId = cureOutChargeModify.InvoiceDetailId;
                                        // RtnData is declared outside the ID loop, so it holds
                                        // every ParamCharge built so far in this call. That whole
                                        // list is what the account record call receives.
                                        RtnData.Add(param);

                                        // 门诊账户扣费账记录
                                        if (cureOutChargeModify.GetAmount > decimal.Zero)
                                        {
                                            PatAccountRecordsBL accountRecordsBllObj = new PatAccountRecordsBL(transfer, hisDataObj);
                                            ParamAddPatAccountRecords param1 = new ParamAddPatAccountRecords();

                                            FacePatComm faceOutPATObj = new FacePatComm(transfer, this.hisDataObj);
                                            FaceOutPrepay faceOutPrepayObj = new FaceOutPrepay(transfer, this.hisDataObj);

                                            // The patient is loaded from the outPatId argument
                                            // rather than from the fee row, so the card and
                                            // patient IDs on the account record come from the
                                            // caller. If the lookup returns null, the next line
                                            // throws NullReferenceException and the inner catch
                                            // rolls back.
                                            OutPAT outPATObj = faceOutPATObj.GetSingleOutPATById(outPatId);

                                            param1.CardId = outPATObj.OutCardId;
                                            param1.PatId = outPATObj.OutPatId;

                                            // The amount is posted negated, with AmountType 3 and
                                            // an empty BillCode, e.g. a GetAmount of 25.00 is
                                            // written as -25.00. The returned record ID is not
                                            // used further.
                                            param1.Amount = -cureOutChargeModify.GetAmount;
                                            param1.AmountType = 3;
                                            param1.BillCode = "";
                                            decimal patAccRecId = accountRecordsBllObj.AddPatAccountRecordsByConsumption(param1,
                                                RtnData, null);
                                        }


                                        // SaveOutOrderChargeTmp receives the fee row as loaded,
                                        // not the negated ParamCharge. A false return rolls back
                                        // and ends the call.
                                        flag = chargeObj.SaveOutOrderChargeTmp(cureOutChargeModify);
                                        if (!flag)
                                        {
                                            transfer.LastOperationSuccess = false;
                                            transfer.RollbackTran();
                                            errDesc = "插入临时计价表失败！";
                                            return getReturnXmlStr("0", "", errDesc, "");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("根据项目ID" + InvoiceDetailIdList[i].ToString() + "获取发票明细实体失败！");
                                    }


                                    if (!String.IsNullOrEmpty(hisDataObj.DeptId))
                                    {
                                        // Unlike the coded-invoice branch, the order status is set
                                        // with 0 here, and again only when the operator has a
                                        // department.
                                        flag = chargeObj.ModifyMzOrdersStatusBilling(InvoiceDetailIdList[i].ToString(), 0);
                                        if (!flag)
                                        {
                                            transfer.LastOperationSuccess = false;
                                            transfer.RollbackTran();
                                            errDesc = "更新门诊医嘱表失败！";
                                            return getReturnXmlStr("0", "", errDesc, "");
                                        }
                                    }

                                    // All detail rows under this row's INVOICE_ID are loaded so
                                    // the code can tell whether the request covers the whole
                                    // invoice.
                                    DataSet dsAllWinCureOfInvoice = chargeObj.SelectInvoiceMain(winCureData.Tables[0].Rows[WinCureIndex]["INVOICE_ID"].ToString());

                                    IList<decimal> invoiceIdList = new List<decimal>();
                                    foreach (DataRow row in dsAllWinCureOfInvoice.Tables[0].Rows)
                                    {
                                        invoiceIdList.Add(Convert.ToDecimal(row["INVOICE_DETAIL_ID"]));
                                    }

                                    // Counts how many requested detail IDs belong to this invoice.
                                    // Example: for invoice details {5, 6}, a request of "5,7"
                                    // gives 1, so only detail 5 is deleted. A request of "5,6"
                                    // gives 2, equal to the invoice's detail count, so the invoice
                                    // main row is deleted as well.
                                    int RefundRecordCount = 0;//记录发票主表下发票明细记录中修改为退费状态的数量
                                    foreach (decimal tempinvoiceId in InvoiceDetailIdList)
                                    {
                                        if (invoiceIdList.Contains(tempinvoiceId))
                                        {
                                            RefundRecordCount++;
                                        }
                                    }

                                    if (invoiceIdList.Count == RefundRecordCount)
                                    {
                                        // The main row is deleted first, then the detail for the
                                        // current ID. In both branches only the current ID's
                                        // detail is deleted; other IDs of the same invoice are
                                        // handled on their own pass of the outer loop.
                                        flag = chargeObj.DeleteInvoiceMainById(Convert.ToDecimal(winCureData.Tables[0].Rows[WinCureIndex]["INVOICE_ID"]));
                                        if (!flag)
                                        {
                                            transfer.LastOperationSuccess = false;
                                            transfer.RollbackTran();
                                            errDesc = "删除发票主信息失败！";
                                            return getReturnXmlStr("0", "", errDesc, "");
                                        }

                                        flag = chargeObj.DeleteInvoiceDetailsCharge(InvoiceDetailIdList[i].ToString());
                                        if (!flag)
                                        {
                                            transfer.LastOperationSuccess = false;
                                            transfer.RollbackTran();
                                            errDesc = "删除发票明细信息失败！";
                                            return getReturnXmlStr("0", "", errDesc, "");
                                        }
                                    }
                                    else
                                    {
                                        //退费发票明细记录
                                        flag = chargeObj.DeleteInvoiceDetailsCharge(InvoiceDetailIdList[i].ToString());
                                        if (!flag)
                                        {
                                            transfer.LastOperationSuccess = false;
                                            transfer.RollbackTran();
                                            errDesc = "删除发票明细信息失败！";
                                            return getReturnXmlStr("0", "", errDesc, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside the work block rolls back the shared Transfer and is
                    // rethrown to the outer catch, which turns it into errDesc and a log entry.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw ex;
                }
                // Reached only when every ID went through without an early return or exception.
                // This commits all queued work in one go.
                transfer.ExecuteAll();
                #endregion
            }
            catch (Exception e)
            {
                errDesc = e.Message;
                // Errors are logged under the LabOutpatBilling tag and returned to the caller as
                // text rather than thrown.
                ErrorLog.AddErrorLog("LABService.svc", e.Message, "LabBll.cs>LabOutpatBilling");
            }

            // result is never filled, so even the success reply carries an empty result.
            errCode = errDesc == "" ? "1" : "0";
            return getReturnXmlStr(errCode, result, errDesc, "");
        }
        #endregion

        #region  执行门诊处方接口

        /// <summary>
        /// 执行门诊处方接口
        /// </summary>
        /// <param name="InvoiceDetailIdStr">发票明细表ID字符串，以逗号分隔</param>
        /// <param name="UserSysId"> 操作员ID</param>
        /// <param name="InValue">输入参数XML格式字符串 比如: &lt;data&gt;&lt;ExecTime&gt;执行时间&lt;/ExecTime&gt;&lt;/data&gt;</param>
        /// <returns></returns>
        public String LabOutChargeExe(String InvoiceDetailIdStr, String UserSysId, String InValue)
        {
            string errCode = "0";
            string errDesc = "";
            string result = "";
            // ExecTime stays empty unless InValue carries a non-empty data/ExecTime node. Even
            // when empty, it is still passed to both Modify calls at the end.
            string ExecTime = "";

            try
            {
                if (String.IsNullOrEmpty(InvoiceDetailIdStr))
                {
                    throw new Exception("发票明细表ID字符串不能为空或者NULL！");
                }
                bool flag = false;

                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser sysUser = GetSysUser(UserSysId);

                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                hisDataObj.HospitalId = sysUser.HospitalId;
                hisDataObj.DeptId = sysUser.DeptId;
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument xmldoc = new XmlDocument();
                    // LoadXml throws XmlException on malformed InValue. This happens before the
                    // Transfer is created, so the outer catch only reports it.
                    xmldoc.LoadXml(InValue);
                    if (GetXmlNode(xmldoc, "data", "ExecTime") != null && GetXmlNodeValue(xmldoc, "data", "ExecTime").ToString() != "")
                    {
                        try
                        {
                            ExecTime = GetXmlNodeValue(xmldoc, "data", "ExecTime");
                        }
                        catch (Exception)
                        {
                            ExecTime = "";
                        }
                    }
                }
                // A fresh Transfer is created per call. All lookups, order-track inserts and
                // dispensing below queue on it and are committed together by ExecuteAll.
                transfer = new Transfer();
                try
                {
                    IOutChargeCureDAL drugoutchargecuredal = base.GetDALInstance<IOutChargeCureDAL>(transfer);
                    IOutChargeMedDAL drugoutchargemeddal = base.GetDALInstance<IOutChargeMedDAL>(transfer);
                    IOutChargeMainDAL drugoutchargemaindal = base.GetDALInstance<IOutChargeMainDAL>(transfer);
                    IPharmacyOutReqDAL drugoutreqbll = base.GetDALInstance<IPharmacyOutReqDAL>(transfer);
                    AbstractSendDrugForOutPatBL drugBll = ClassFactoryForSendAndRefund.GetSendDrugForOutPatBL(transfer, hisDataObj);  //业务逻辑门诊发药
                    // Unlike LabOutpatBilling, parsing is left to
                    // StringHelper.GetDecimalListFromStrJoin. An empty list is rejected before any
                    // lookup.
                    IList<decimal> listMainId = StringHelper.GetDecimalListFromStrJoin(InvoiceDetailIdStr, ',');
                    // Collects each distinct invoice ID of drug items, so an invoice with several
                    // requested drug lines is dispensed only once.
                    IList<decimal> listMainIdST = new List<decimal>();
                    if (listMainId.Count == 0)
                    {
                        throw new Exception("不是有效的发票明细表ID字符串！");
                    }
                    for (int i = 0; i < listMainId.Count; i++)
                    {
                        // Each ID is tried first as a treatment fee row, and only if that is
                        // missing as a drug fee row. An ID found in neither throws and rolls back
                        // everything queued so far.
                        OutChargeCure outChargeCureObj = drugoutchargecuredal.SelectOutChargeCureById(listMainId[i]);
                        OutChargeMed outChargeMedObj = null;
                        if (outChargeCureObj == null)
                        {
                            outChargeMedObj = drugoutchargemeddal.SelectOutChargeMedById(listMainId[i]);
                            if (outChargeMedObj == null)
                            {
                                throw new Exception("根据项目ID" + listMainId[i].ToString() + "获取发票明细实体失败！");
                            }
                            // An item already flagged as executed aborts the whole call, so a
                            // request that mixes executed and pending items changes nothing.
                            if (outChargeMedObj.IsExec == true)
                            {
                                throw new Exception("项目" + outChargeMedObj.InvoiceDetailId.ToString() + "已经执行！");
                            }
                            if (!listMainIdST.Contains(outChargeMedObj.InvoiceId))
                            {
                                listMainIdST.Add(outChargeMedObj.InvoiceId);
                            }
                            // The first argument to InsertOrderTrack distinguishes drug rows
                            // (true) from treatment rows (false).
                            flag = drugoutchargemeddal.InsertOrderTrack(true, listMainId[i]);
                        }
                        else
                        {
                            if (outChargeCureObj.IsExec == true)
                            {
                                throw new Exception("项目" + outChargeCureObj.InvoiceDetailId.ToString() + "已经执行！");
                            }
                            flag = drugoutchargemeddal.InsertOrderTrack(false, listMainId[i]);
                        }
                    }
                    //发药
                    if (listMainIdST.Count > 0)  //批量发药
                    {
                        // Dispensing runs once per collected invoice. The operator's department is
                        // used as the pharmacy, the operator as both sender and regulator, and the
                        // patient comes from the invoice main row.
                        foreach (decimal idnum in listMainIdST)
                        {
                            OutChargeMain outChargeMainObj = drugoutchargemaindal.SelectChargeMainById(idnum);
                            //按发药参数发药 
                            ParamSendDrugOut paramSendDrugOut = new ParamSendDrugOut();
                            paramSendDrugOut.PharmacyId = hisDataObj.DeptId;
                            paramSendDrugOut.SenderId = UserSysId;
                            paramSendDrugOut.RegulatorId = UserSysId;
                            paramSendDrugOut.OutPatId = outChargeMainObj.OutPatId;
                            // Requests are read for this invoice and the operator's department.
                            // ProcessReq is called on the same list that CreateOutPharmacyBill
                            // then reads, so the two calls must stay in this order. ProcessInvoice
                            // then runs with "0" on the built bills before SaveOutPharmacyBill
                            // saves them.
                            IList<PharmacyOutReq> drugReqData = drugoutreqbll.SelectPharmacyOutReqByInvoiceId(idnum, hisDataObj.DeptId, ""); //查询指定发票号对应处方的对应药品
                            drugBll.ProcessReq(drugReqData);                                              //处理药品信息（计算库存量、拆零数量等）
                            IDictionary<decimal, ParamSavePharmacyOut> paramSavePharmacyOut = drugBll.CreateOutPharmacyBill(drugReqData, paramSendDrugOut);
                            drugBll.ProcessInvoice(paramSavePharmacyOut, "0");
                            drugBll.SaveOutPharmacyBill(paramSavePharmacyOut);
                        }
                    }
                    IChargeBL chargeObj = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    //更新门诊发票明细表修改时间为当前时间，已经是否打印属性为0，完成医生修改划价单状态。

                    flag = chargeObj.ModifyInvoiceDetailChargeForOutChargeExe(InvoiceDetailIdStr, ExecTime);

                    if (!flag)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        errDesc = "更新发票明细表失败！";
                        return getReturnXmlStr("0", result, errDesc, "");
                    }

                    // Order status is only updated when the operator has a department; otherwise
                    // the call commits with just the detail update.
                    if (!String.IsNullOrEmpty(hisDataObj.DeptId))
                    {
                        flag = chargeObj.ModifyMzOrdersForOutChargeExe(InvoiceDetailIdStr, ExecTime);
                        if (!flag)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            errDesc = "更新门诊医嘱表失败！";
                            return getReturnXmlStr("0", result, errDesc, "");
                        }
                    }
                    transfer.ExecuteAll();
                }
                catch (Exception ex)
                {
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw ex;
                }
            }
            catch (Exception e)
            {
                errDesc = e.Message;
                // Errors are logged under the LabOutChargeExe tag and returned as text with code
                // "0".
                ErrorLog.AddErrorLog("LABService.svc.cs", e.Message, "LabBll.cs>LabOutChargeExe");
            }
            errCode = errDesc == "" ? "1" : "0";
            return getReturnXmlStr(errCode, result, errDesc, "");
        }
        #endregion

        #region 执行住院所有数据
        /// <summary>
        /// 批量执行医嘱
        /// </summary>
        /// <param name="PatInHosIdAndInOrderIdStrXML">XML格式的住院医嘱信息 根据XMLSchema:Schema_PatInHosIdAndInOrderIdStrXML模式</param>
        /// <param name="UserSysId"></param>
        /// <param name="InValue">输入参数XML格式字符串&lt;data&gt;&lt;IsLimitPrepay&gt;"1"-限制充值&lt;/IsLimitPrepay&gt;&lt;IsReturnDetail&gt;"1"-返回处方和单据记录的XML描述&lt;/IsReturnDetail&gt;&lt;ExeDeptId&gt;执行科室&lt;/ExeDeptId&gt;&lt;/data&gt;</param>
        /// <returns></returns>
        public String LabBatchInOrdersExe(String PatInHosIdAndInOrderIdStrXML, String UserSysId, String InValue)
        {
            //----------------------处理返回结果---------------------
            string errCode = "0";           //传出参数错误代码
            // errDesc collects one "id#message&amp;" entry per failed patient plus any outer
            // error. It feeds both the reply text and the final errCode choice.
            string errDesc = string.Empty;  //传出参数错误信息（含子项错误描述信息）
            string result = "";             //传出参数返回结果集
            string InOrderIdStrChild = string.Empty;       //传出参数子项错误医嘱ID字符串
            //---------------------参数的处理------------------------
            string IsLimitPrepayStr = "1";    //是否进行划价检查(字符串型参数)_
            string RetrunDetailStr = "";      //是否需要显示住院处方和住院单据XML记录(字符串参数)_
            string IsReturnDetail = "1";      //是否需要显示住院处方和住院单据XML记录(默认需要)_
            string exeDeptId = string.Empty;    //修改执行科室字符串
            //获取执行失败的住院病人ID
            List<decimal> errPatInHosId = new List<decimal>();
            Dictionary<decimal, string> patInHosIdAndInOrderIdDic = new Dictionary<decimal, string>();

            try
            {
                bool flag = false;
                //获取数据库模型
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser sysUser = GetSysUser(UserSysId);

                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                hisDataObj.DeptId = sysUser.DeptId;
                hisDataObj.HospitalId = sysUser.HospitalId;


                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument xmldocPar = new XmlDocument();
                    xmldocPar.LoadXml(InValue);
                    if (GetXmlNode(xmldocPar, "data", "IsLimitPrepay") != null)
                    {
                        IsLimitPrepayStr = GetXmlNodeValue(xmldocPar, "data", "IsLimitPrepay");
                    }

                    if (GetXmlNode(xmldocPar, "data", "IsReturnDetail") != null)
                    {
                        IsReturnDetail = GetXmlNodeValue(xmldocPar, "data", "IsReturnDetail");
                    }

                    if (GetXmlNode(xmldocPar, "data", "ExeDeptId") != null)
                    {
                        exeDeptId = GetXmlNodeValue(xmldocPar, "data", "ExeDeptId");  //修改执行科室
                    }
                }



                //进行批量执行 ----------------------------------------> 开始

                if (!string.IsNullOrWhiteSpace(PatInHosIdAndInOrderIdStrXML))
                {
                    //解析输入XML，获得PatInHosId和InOrderIdStr对应的HashTable
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(PatInHosIdAndInOrderIdStrXML);
                    // Each /Data/InOrderIdStr element maps its PatInHosId attribute to its text,
                    // the order IDs for that patient. A non-numeric attribute is skipped, and a
                    // repeated patient keeps only its first element. An element without the
                    // attribute makes the indexer return null, so .Value throws and the outer
                    // catch ends the whole batch.
                    XmlNodeList xnlInOrderIdStr = xmldoc.SelectNodes("/Data/InOrderIdStr");
                    foreach (XmlNode xn in xnlInOrderIdStr)
                    {
                        decimal PatInHosId;
                        if (decimal.TryParse(xn.Attributes["PatInHosId"].Value, out PatInHosId))
                        {
                            if (patInHosIdAndInOrderIdDic.ContainsKey(PatInHosId) == false)
                            {
                                patInHosIdAndInOrderIdDic.Add(PatInHosId, xn.InnerText);
                            }
                        }
                    }
                }

                // Each patient runs in its own Transfer: a failure rolls back that patient only,
                // records the ID and message, and the loop moves on. Dictionary enumeration order
                // is not guaranteed, so patients need not be processed in document order.
                foreach (KeyValuePair<decimal, string> dictionaryObj in patInHosIdAndInOrderIdDic)
                {
                    decimal currentPatInHosId = dictionaryObj.Key;  //取得透传的patInHosId
                    //取得当前需要执行的INORDERIDSTR行
                    string currentInOrderIdStr = dictionaryObj.Value;

                    transfer = new Transfer();
                    try
                    {
                        IOrderTrackDAL orderTrackDALObj = GetDALInstance<IOrderTrackDAL>(transfer);
                        AbstractOrderExecBL orderExecBllTemp = OrderClassFactoryBL.GetInstanceOfAbstractOrderExecBL(transfer, hisDataObj);

                        FaceChargeComm faceCharegeObj = new FaceChargeComm(transfer, this.hisDataObj);
                        FaceDept faceDeptObj = new FaceDept(transfer, this.hisDataObj);
                        IInOrderDAL InOrderObj = base.GetDALInstance<IInOrderDAL>(transfer);
                        FaceLimitCharge faceLimitChargeObj = new FaceLimitCharge(transfer, this.hisDataObj);
                        IDepartmentDAL DepartmentObj = base.GetDALInstance<IDepartmentDAL>(transfer);
                        InPatsBL inpatsBllObj = new InPatsBL(this.hisDataObj);
                        FacePatComm facePatCommObj = new FacePatComm(transfer, this.hisDataObj);

                        PatInHospital patInHospital = null;

                        #region 获取病人信息

                        // isAddInBillRecord comes from config, with "" treated as "0". It picks
                        // the patient lookup here, is passed to SelectInOrderIdList, and chooses
                        // the billing branch below. Only "1" uses GetAllHosPatByHosId and only "0"
                        // takes the create-new-fees path, so a value such as "2" loads via
                        // GetPatInHospital yet takes the other billing branch.
                        var isAddInBillRecord = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                        isAddInBillRecord = isAddInBillRecord == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                        if (isAddInBillRecord == "1")
                        {
                            patInHospital = inpatsBllObj.GetAllHosPatByHosId(currentPatInHosId);
                        }
                        else
                        {
                            patInHospital = inpatsBllObj.GetPatInHospital(currentPatInHosId);
                        }
                        if (patInHospital == null)
                        {
                            throw new Exception("获取病人信息失败！");
                        }
                        #endregion

                        #region 遍历病人输入的医嘱记录
                        //进行医嘱参数整理
                        if (String.IsNullOrEmpty(currentInOrderIdStr))
                        {
                            throw new Exception("正式医嘱表编号不能为空！");
                        }


                        //取得配置文件中关于预出院费用不足再继续开医嘱是否可以自动停止的配置信息，
                        //--当配置文件允许取消自动停止下，要去判断当前执行医嘱的病人是否出院，若病人出院则不能执行医嘱
                        //--当配置文件不允许取消自动停止下，此次判断可以忽略，预出院费用不足再继续开医嘱的签署不会自动停止

                        string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");   //是否能取消药品服务自动停止
                        string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");  //适应范围的费用类别 

                        if (IsCanCancel == "0")  //false
                        {
                            bool IsLimitChargeClassId = false;  //是否限制费用类别

                            //判断条件：判断病人当前的病人状态所属状态组为7-预出院;并且此时要求住院证类型设定的适应范围的费用类别为空或者NULL
                            if (patInHospital.PatStatus > 2000 && patInHospital.PatStatus < 3000)
                            {

                                if (LimitChargeClassId != "")
                                {
                                    string[] classId = LimitChargeClassId.Split(',');

                                    if (classId.Length > 0)
                                    {
                                        foreach (string tempClassId in classId)
                                        {
                                            if (tempClassId == patInHospital.ChargeClassId.ToString())
                                            {
                                                IsLimitChargeClassId = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    IsLimitChargeClassId = true;
                                }
                            }

                            //限制条件满足时不能执行医嘱
                            if (IsLimitChargeClassId)
                            {
                                string limitReqOutHospitalText =
                                    ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting",
                                                                     "IsChangeReqOutHospitalText");
                                // The message wording depends on a separate config switch, and "1"
                                // selects the first text.
                                string reqText = limitReqOutHospitalText == "1" ? "出院" : "预约出院";

                                throw new Exception("病人已" + reqText + "，不能进行操作！");
                            }
                        }

                        //参数整理
                        IList<decimal> inoutids = new List<decimal>();
                        // The requested IDs are filtered by SelectInOrderIdList and rejoined, so
                        // every later step works on the filtered list rather than the caller's
                        // text. If no ID remains, the patient fails.
                        inoutids = InOrderObj.SelectInOrderIdList(currentInOrderIdStr, isAddInBillRecord);
                        currentInOrderIdStr = StringHelper.GetStrJoinFromList(inoutids, ",");
                        if (inoutids.Count == 0 || currentInOrderIdStr == "")
                        {
                            throw new Exception("不存在未计费项目！");
                        }

                        //病人床位号
                        string strBedNoName = facePatCommObj.GetInPatBedNoAndNameByHosId(currentPatInHosId);


                        #endregion

                        #region  获取医嘱信息
                        //取得要执行的医嘱
                        AbstractInOrderBL inOrderBLObj = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, this.hisDataObj);
                        // Orders are loaded with the filtered ID string. A non-empty message from
                        // CheckCureOrderIsInvalid fails the patient, prefixed with the bed and
                        // name text.
                        IList<InOrder> InOrderList = inOrderBLObj.GetInOrderListWithLock(currentPatInHosId, currentInOrderIdStr);
                        string checkResule = inOrderBLObj.CheckCureOrderIsInvalid(InOrderList, "0");
                        if (checkResule != "")
                        {
                            throw new Exception("患者 " + strBedNoName + " " + checkResule);
                        }
                        #endregion

                        #region  进行充值余额检验

                        // The prepay balance check runs only when enabled and PatInStatus is 1. It
                        // is given the filtered order IDs with the Cure order property.
                        if (IsLimitPrepayStr == "1" && patInHospital.PatInStatus == 1)
                        {
                            string err = "";
                            ParamPatCharge paramPatCharge = new ParamPatCharge();
                            paramPatCharge.PatInHosId = currentPatInHosId;
                            paramPatCharge.InOrderIdList = inoutids;
                            paramPatCharge.OrderProperty = OrderPropertyEnum.Cure;
                            paramPatCharge.IsOnlyLimitChargeThisTime = true;
                            // On a failed check, the orders get a failure track of type 1 before
                            // the throw. With PatPreferentialType "5" the checker's own message is
                            // returned; otherwise a fixed shortfall message with the bed and name
                            // is used.
                            if (faceLimitChargeObj.CheckInPatPrepayLeftForClinical(paramPatCharge, ref err) == false)
                            {
                                string patPreferentialType = ConfigContent.GetConfigValue("PatPreferentialType");
                                if (patPreferentialType == "5")
                                {
                                    //错误排除后的医嘱状态置为执行失败状态
                                    inOrderBLObj.AddOrderExeFailTrack(InOrderList, 1);
                                    throw new Exception(err);
                                }
                                //错误排除后的医嘱状态置为执行失败状态
                                inOrderBLObj.AddOrderExeFailTrack(InOrderList, 1);
                                throw new Exception("患者 " + strBedNoName + " 费用不足，不能执行项目！");
                            }
                        }
                        #endregion

                        #region 添加费用记录

                        #region  检索出来附加属性 并 修改为激活
                        IList<InBillRecord> InBillRecordObjList = new List<InBillRecord>();  //添加的费用记录

                        string SelfInExecTypeOrderIdStr = "";                                //作为修改执行时间的文本执行型的费用ID字符串
                        Department oldDepart = new Department();
                        Department newDepart = new Department();
                        // When ExeDeptId is given, orders in a different department are moved to
                        // it. Example: orders 11 in dept A and 12 in dept B with ExeDeptId B give
                        // "11," and "A,", trimmed to "11" and "A", so one track entry of type 98
                        // records the change from A to B. Both strings are built in the same loop,
                        // so index i pairs each order with its own old department.
                        if (exeDeptId != "")
                        {
                            //　附加属性里所有病人记录的医嘱执行科室
                            string tempInOrderIdStr = "";
                            string oldLabDeptIdStr = "";//医嘱的旧执行科室
                            foreach (InOrder orderObj in InOrderList)
                            {
                                if (orderObj.ExeDeptId != exeDeptId)
                                {
                                    tempInOrderIdStr = tempInOrderIdStr + orderObj.InOrderId.ToString() + ",";
                                    oldLabDeptIdStr = oldLabDeptIdStr + orderObj.ExeDeptId + ",";
                                }
                            }

                            // The Substring calls that follow rely on the trailing comma every
                            // append leaves, and they only run once this non-empty check has
                            // passed.
                            if (StringHelper.GetStrJoinSingleQuotesFromStr(tempInOrderIdStr, ',') != "")
                            {
                                //移掉末尾的逗号
                                tempInOrderIdStr = tempInOrderIdStr.Substring(0, tempInOrderIdStr.Length - 1);
                                flag = inOrderBLObj.UpdateInOrderExeDeptByInOrderId(tempInOrderIdStr, exeDeptId);
                                if (flag == false)
                                {
                                    throw new Exception("更新执行科室失败！");
                                }

                                // The orders are reloaded after the update so the billing below
                                // sees the new execution department.
                                InOrderList = inOrderBLObj.GetInOrderListWithLock(currentPatInHosId, currentInOrderIdStr);//再次取得医嘱信息

                                //插入修改医嘱执行科室医嘱跟踪记录 
                                oldLabDeptIdStr = oldLabDeptIdStr.Substring(0, oldLabDeptIdStr.Length - 1);
                                string[] strOldLabDeptID = oldLabDeptIdStr.Split(',');
                                string[] inOrders = tempInOrderIdStr.Split(',');
                                for (int i = 0; i < inOrders.Length; i++)
                                {
                                    oldDepart = DepartmentObj.SelectDepartmentById(strOldLabDeptID[i], true);//旧科室
                                    newDepart = DepartmentObj.SelectDepartmentById(exeDeptId, true);//新科室
                                    flag = orderTrackDALObj.InsertOrderTrackByInOrderIdStr(inOrders[i], 98, "由[" + oldDepart.DeptName + "]修改为[" + newDepart.DeptName + "]");
                                    if (!flag)
                                    {
                                        throw new Exception("写入医嘱跟踪记录失败！");
                                    }
                                }
                            }
                        }
                        //检索出所有附加属性记录，准备修改为已经执行


                        if (isAddInBillRecord == "0")
                        {

                            IList<InOrder> orderList = new List<InOrder>();
                            foreach (InOrder orderObj in InOrderList)
                            {

                                if (orderObj.OrderProp == 1 && orderObj.ExeDeptId == this.hisDataObj.DeptId)
                                {
                                    SelfInExecTypeOrderIdStr = SelfInExecTypeOrderIdStr + orderObj.InOrderId.ToString() + ",";
                                }
                                else
                                {
                                    orderList.Add(orderObj);
                                }

                            }
                            string CureAmountZero = "";
                            InBillRecordObjList = inOrderBLObj.CreateInBillRecordForExecCureOrder(orderList, ref CureAmountZero, "0");
                            // AddInBillRecord gets the list by reference, and a false return fails
                            // the patient.
                            flag = faceCharegeObj.AddInBillRecord(ref InBillRecordObjList);
                            if (flag == false)
                            {
                                throw new Exception("写入费用记录失败！");
                            }
                        }
                        else
                        {


                            //修改费用执行，如果病人是预出院则自动添加费用
                            //病人处于“预出院”状态则费用不需要添加，修改病人的费用为执行状态即可
                            string CureAmountZeroStr = "";//不需要计费的执行项目ID
                            // In the other mode, a patient with PatInStatus 1 gets new fee records
                            // for all orders, each marked FlagExec 1 before saving. IDs returned
                            // through CureAmountZeroStr are handled by the block below.
                            if (patInHospital.PatInStatus == 1)
                            {

                                InBillRecordObjList = new List<InBillRecord>();
                                InBillRecordObjList = inOrderBLObj.CreateInBillRecordForExecCureOrder(InOrderList, ref CureAmountZeroStr, "0");  //需要一次性执行的费用;由于在使用附加属性的时候已经将卡片的状态修改了，其余的话直接将执行状态置为1
                                if (InBillRecordObjList.Count > 0)
                                {
                                    foreach (InBillRecord temp in InBillRecordObjList)
                                    {
                                        temp.InBillRecordExtendModel.FlagExec = 1;
                                    }
                                    flag = faceCharegeObj.AddInBillRecord(ref InBillRecordObjList);
                                    if (flag == false)
                                    {
                                        throw new Exception("写入费用记录失败！");
                                    }
                                }
                            }
                            else
                            {
                                // Any other PatInStatus adds no fees. Instead, the existing fee
                                // IDs of these orders are looked up and become the list to mark
                                // executed; finding none fails the patient.
                                IList<decimal> inBillList = InOrderObj.SelctInBillIdByInOrderId(currentPatInHosId, currentInOrderIdStr);  //所有符合条件的医嘱的收费记录编号的列表
                                if (inBillList.Count > 0)
                                {
                                    CureAmountZeroStr = StringHelper.GetStrJoinFromList(inBillList, ",");
                                }
                                else
                                {
                                    throw new Exception("不存在未计费项目！");
                                }

                            }
                            // Each listed fee ID gets FlagExec 1 and is then reloaded and appended
                            // to InBillRecordObjList so the detail XML includes it. Empty pieces
                            // from the split are skipped.
                            if (CureAmountZeroStr != "")
                            {
                                flag = InOrderObj.ModifyInBillRecordFlagExecForExecNetWorkOrder(CureAmountZeroStr, 1);
                                if (flag == false)
                                {
                                    throw new Exception("更新住院费用记录的执行状态！");
                                }
                                //费用记录的执行状态修改后要返回费用记录的信息

                                string[] CureAmountZeroStrList = CureAmountZeroStr.Split(',');
                                for (int i = 0; i < CureAmountZeroStrList.Length; i++)
                                {
                                    if (CureAmountZeroStrList[i] != "")
                                    {
                                        InBillRecord model = faceCharegeObj.getInBillRecordById(Convert.ToDecimal(CureAmountZeroStrList[i]));
                                        InBillRecordObjList.Add(model);
                                    }
                                }
                            }
                        }


                        //对自备药医嘱进行发药
                        if (SelfInExecTypeOrderIdStr != "")
                        {
                            SelfInExecTypeOrderIdStr = SelfInExecTypeOrderIdStr.Substring(0, SelfInExecTypeOrderIdStr.Length - 1);
                            try
                            {
                                SendDrugForPatInHos(patInHospital.PatInHosId, SelfInExecTypeOrderIdStr, ref InBillRecordObjList);
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                        }
                        #endregion

                        #endregion

                        #region 判断是否需要对子项信息进行记录

                        // One <Data><DetailsItem> fragment is appended per patient, so several
                        // patients yield several sibling Data elements in the detail string. It is
                        // added before the status updates, so it stays in the output even if a
                        // later step for this patient throws.
                        if (IsReturnDetail == "1")
                        {
                            RetrunDetailStr = RetrunDetailStr + "<Data><DetailsItem id=\"" + currentPatInHosId.ToString() + "\">";
                            RetrunDetailStr = RetrunDetailStr + getDetailsRoot(InBillRecordObjList);
                            RetrunDetailStr = RetrunDetailStr + "</DetailsItem></Data>";
                        }
                        #endregion

                        #region 更新执行状态、插入跟踪表、执行失败表

                        // PatInStatus 1 moves the orders to status 7 and writes track type 111.
                        // Other patients only get a track entry of type 151 and keep their order
                        // status.
                        if (patInHospital.PatInStatus == 1)
                        {
                            //将医嘱状态修改为执行状态
                            flag = inOrderBLObj.ModiInOrderStatusForNurseExec(currentPatInHosId, currentInOrderIdStr, 7, -1, -1, 0, "");
                            if (!flag)
                            {
                                throw new Exception("更新医嘱状态失败！");
                            }
                            flag = orderTrackDALObj.InsertOrderTrackByInOrderIdStr(currentInOrderIdStr, 111, "");
                            if (!flag)
                            {
                                throw new Exception("写入医嘱跟踪记录失败");
                            }
                        }
                        else
                        {
                            //只是记录任务执行状态
                            flag = orderTrackDALObj.InsertOrderTrackByInOrderId(currentPatInHosId, currentInOrderIdStr, 151, "");
                            if (!flag)
                            {
                                throw new Exception("写入医嘱跟踪记录失败");
                            }
                        }

                        //删除错误排除后的医嘱执行失败记录
                        flag = orderTrackDALObj.DeleteOrderExeFailTrack(currentInOrderIdStr);
                        if (!flag)
                        {
                            throw new Exception("删除医嘱执行失败记录失败！");
                        }

                        #endregion

                        #region 添加预执行计划

                        //添加医嘱预执行计划信息_提交申请
                        if (patInHospital.PatInStatus == 1)
                        {
                            ParamOrderPreExecPlan paramOrderPreExec = new ParamOrderPreExecPlan();
                            paramOrderPreExec.PatInHosId = currentPatInHosId;
                            paramOrderPreExec.IdList = inoutids;
                            //标准日期定义为当天日期
                            paramOrderPreExec.StandardDate = hisDataObj.DateTimeNow.Date;
                            flag = orderExecBllTemp.AddOrderPreExecByInOrderFrequency(paramOrderPreExec);
                            if (!flag)
                            {
                                throw new Exception("写入医嘱预执行计划失败！");
                            }
                        }
                        #endregion

                        // This commits the patient's work. The update below runs afterwards, and
                        // an exception there still lands in the catch and marks the patient as
                        // failed.
                        transfer.ExecuteAll();

                        #region 重大疾病不计入总费用

                        IList<decimal> patientInHosIds = new List<decimal>();
                        patientInHosIds.Add(currentPatInHosId);
                        // UpdateSingleDiseaseBill runs only when
                        // BedListPageSetting/IsShowSingleDisease is "1", and an empty value counts
                        // as "0".
                        var isShowSingleDisease = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                        if (isShowSingleDisease == "")
                        {
                            isShowSingleDisease = "0";
                        }
                        var inOrderBLObject = new InOrderBL(hisDataObj);
                        //病人总费用处理
                        if (isShowSingleDisease == "1")
                        {
                            inOrderBLObject.UpdateSingleDiseaseBill(patientInHosIds);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // The failed patient's ID is kept for the reply, and its message is
                        // appended as id#message followed by the literal text "&amp;".
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        errPatInHosId.Add(currentPatInHosId);
                        errDesc = errDesc + currentPatInHosId.ToString() + "#" + ex.Message + "&amp;";
                    }
                }
                //进行批量执行 <---------------------------------------- 结束
            }
            catch (Exception e)
            {
                // An outer error, such as malformed InValue or input XML, is appended after any
                // per-patient entries.
                errDesc = errDesc + e.Message;
                ErrorLog.AddErrorLog("LABService.svc", e.Message, "LabBll.cs>LabBatchInOrdersExe");
            }

            InOrderIdStrChild = string.Empty;
            // If some but not all patients failed, the code is "2" with their IDs in
            // InOrderIdStrChild, e.g. 3 patients with 1002 failing give "2" and "1002". No
            // failures and no message give "1", which also covers an empty batch. Everything else,
            // including all patients failing or an outer error, gives "0".
            if (errPatInHosId.Count > 0 && errPatInHosId.Count < patInHosIdAndInOrderIdDic.Count)
            {
                errCode = "2";
                InOrderIdStrChild = string.Join(",", errPatInHosId.ToArray());
            }
            else if (errPatInHosId.Count == 0 && string.IsNullOrEmpty(errDesc))
            {
                errCode = "1";
            }
            else
            {
                errCode = "0";
            }

            // The detail XML and the failed-ID list go out as extra arguments, and result is never
            // filled.
            return getReturnXmlStr(errCode, result, errDesc, RetrunDetailStr, InOrderIdStrChild);
        }
        #endregion

    }
}
