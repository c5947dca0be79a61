/*
 * Exposes lab-interface operations for inpatient charge refunds, barcode flags and charge-price
 * saving, and most of them report their outcome as an XML string from getReturnXmlStr, with flag
 * "1" when no error message was recorded and "0" otherwise. The three refund methods share one
 * path: they point hisDataObj at the operator's account, load the patient, apply a configured
 * pre-discharge guard, queue work on a fresh transfer through DAL and BL objects bound to it, then
 * call ExecuteAll, or RollbackTran on any exception. LabInChargeRefundHighValue turns a patient's
 * chargeable bill rows into refund application records. LabInChargeRefundSure and
 * LabInChargeRefund take refund record ids and write negated bill records, sending drug orders
 * executed by the operator's own department down a separate drug path. The members hisDataObj and
 * transfer are overwritten on each call and shared with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using HISWebService.IHISWebService;
using ZYHISDAL;
using System.Xml;
using ZYHISBLLComm;
using HISWebService.ServerNewOrder.ServerNewOrder;
using System.Data;
using ZYHISBLLDRUG;
using ZYHISBLLDRUG.BillDispenseDrug;
using HISWebService.IDataRegulation;
using HISWebService.DataRegulation;
using ZYHISBLLMZJH;
using ZYHISBLLMZSK;
using ZYUtilTools;
using ZYHISBLLMZYSZ;
using System.Data.SqlClient;
using ZYHISBLLHSZ;
using ZYHISModel;
using ZYHISDAL.Charge;
using ZYHISDAL.Order;
using ZYHISBLLComm.ChargeFee;
using System.Security.Cryptography;

namespace HISWebService.LabInterface
{
    public partial class LabBll : ZYHISBLLComm.AbstractBLL
    {
        /// <summary>
        /// Creates one refund application record per bill row that GetInBillRecordsToRefund returns
        /// for the patient and the order id string, stamps every record with the RefundStatus taken
        /// from the request XML, and hands each new record id to pharmacy back-drug handling.
        /// InOrderIdStr is passed unchanged both to the bill query and to the order status update.
        /// Failures end up in errorMsg and are logged under the label
        /// "LabBll&gt;LabInChargeRefundReq".
        /// </summary>
        public string LabInChargeRefundHighValue(decimal PatInHosId, string InOrderIdStr, string UserSysId, string InValue)
        {
            // The value actually returned is decided at the end: "1" when errorMsg is still empty,
            // otherwise "0".
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败
            string errorMsg = "";             //错误信息
            string BackValue = "";            //返回数据（xml）

            try
            {
                int RefundStatus;

                //----构架操作数据对象---------------------------------------------------
                bool isSuccess = false;
                // An existing hisDataObj is reused, and only its user, department and hospital are
                // refreshed below, so any other state it already holds carries over into this
                // call.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                // A null or invalidated operator account aborts the call before the request XML is
                // read or any database work is queued.
                ZYHISModel.SystemUser OperatorMap = GetSysUser(UserSysId);
                if (OperatorMap == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (OperatorMap.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                this.hisDataObj.DeptId = OperatorMap.DeptId; //发送部门id 
                hisDataObj.HospitalId = OperatorMap.HospitalId;

                XmlDocument xmlDoc = new XmlDocument();
                // Malformed InValue throws here inside the outer try, so the parser message
                // becomes the returned error text and is logged.
                xmlDoc.LoadXml(InValue);

                // The request must contain data/RefundStatus as an integer; int.Parse throws on
                // empty or non-numeric text, which ends the call with that message before transfer
                // exists.
                RefundStatus = int.Parse(GetXmlNodeValue(xmlDoc, "data", "RefundStatus"));

                InPatsBL PatInBL = new InPatsBL(hisDataObj);
                // A new transfer is created on every call, and every DAL and BL object below is
                // built on it, so their writes belong to the unit that ExecuteAll runs or
                // RollbackTran discards.
                transfer = new ZYUtilTools.Transfer();

                //封装类
                ZYHISBLLComm.FacePatComm facePatComm = new ZYHISBLLComm.FacePatComm(transfer, hisDataObj);
                // backChargeBL shares the same transfer, so its back-drug handling in the insert
                // loop belongs to the same unit as the refund record inserts.
                ZYHISBLLComm.BackChargeBL backChargeBL = new BackChargeBL(transfer, hisDataObj);

                //获取病人信息模型
                ZYHISModel.PatInHospital PatIn = PatInBL.GetPatInHospital(PatInHosId);
                if (PatIn == null)
                {
                    throw new Exception("获取病人信息失败！");
                }

                // A patient flagged for middle settlement is refused before the order ids are even
                // checked.
                if (PatIn.FlagCanMiddleSettle == true)
                {
                    throw new Exception("该患者已申请中间结算,暂不允许申请退费！");
                }

                //正式医嘱表id字符串
                if (string.IsNullOrEmpty(InOrderIdStr))
                {
                    throw new Exception("正式医嘱表编号不能为空！");
                }

                //从住院处理表中查找未退費且未申請退费的项目
                ZYHISBLLComm.FaceChargeComm faceBill = new ZYHISBLLComm.FaceChargeComm(transfer, hisDataObj);
                // A null DataSet, a null first table and a table with zero rows all produce the
                // same "nothing to refund" error.
                DataSet InBillsTable = faceBill.GetInBillRecordsToRefund(PatInHosId, InOrderIdStr);
                if (InBillsTable == null)
                {
                    throw new Exception("没有要退的费用！");
                }
                if (InBillsTable.Tables[0] == null)
                {
                    throw new Exception("没有要退的费用！");
                }
                if (InBillsTable.Tables[0].Rows.Count <= 0)
                {
                    throw new Exception("没有要退的费用！");
                }
                try
                {
                    // Pre-discharge guard: when IsCanCancel is exactly "0" and PatStatus is
                    // strictly between 2000 and 3000, the operation is refused if
                    // LimitChargeClassId is empty (every charge class blocked) or lists the
                    // patient's ChargeClassId. For example, with LimitChargeClassId "1,3", class 3
                    // is refused and class 2 passes. Any other IsCanCancel value skips the guard.
                    string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    //判断病人是否已预约出院，且系统参数设置为预约出院不能退药
                    if (IsCanCancel == "0")
                    {
                        bool isCostContrlCharge = false;
                        if (PatIn.PatStatus > 2000 && PatIn.PatStatus < 3000)
                        {
                            if (LimitChargeClassId != "")
                            {
                                string[] CostLimitValue = LimitChargeClassId.Split(',');
                                if (CostLimitValue.Length > 0)
                                {
                                    foreach (string ChargeClasIdStr in CostLimitValue)
                                    {
                                        // The comparison is an exact string match with no
                                        // trimming, so an entry such as " 3" does not match class
                                        // 3. The loop keeps running after a match, but that does
                                        // not change the result.
                                        if (ChargeClasIdStr == PatIn.ChargeClassId.ToString())
                                        {
                                            isCostContrlCharge = true;
                                        }
                                    }
                                }
                            }
                            else
                                isCostContrlCharge = true;
                        }
                        if (isCostContrlCharge)
                        {
                            string IsChangeReqOutHospitalText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // This setting changes only the wording of the error: "1" gives "出院",
                            // and any other value gives "预约出院".
                            string ReqOutHospitalText = IsChangeReqOutHospitalText == "1" ? "出院" : "预约出院";


                            // This throw happens inside the inner try, so the inner catch calls
                            // RollbackTran before the message reaches the outer catch.
                            throw new Exception("病人已" + ReqOutHospitalText + "，不能进行操作！");
                        }
                    }
                    // creObj supplies a new IN_REFUND_RECORD serial for each record in the insert
                    // loop.
                    ZYHISDAL.ICreateSerial creObj = base.GetDALInstance<ZYHISDAL.ICreateSerial>(transfer);
                    List<InRefundRecord> InRefundRecordList = new List<InRefundRecord>();
                    //获取退费接口
                    IBackChargeDAL dalInBackCharge = base.GetDALInstance<IBackChargeDAL>(transfer);
                    IChargeBL dalBill = ZYHISBLLComm.ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    IInOrderDAL iiodal = base.GetDALInstance<ZYHISDAL.Order.IInOrderDAL>(transfer);
                    IDispenseDAL idd = base.GetDALInstance<ZYHISDAL.Order.IDispenseDAL>(transfer);
                    // The setting is read twice. An empty value becomes "0", and only "1" turns on
                    // the order status update to 10 before the inserts.
                    string hasAddChargePriceAndISCanAffim = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                    string ischargebackcured = ConfigHsz.GetConfigValueForValue("ChargeBack", "IsAffirmVerifyCure");
                    //科室是否确认走药 1、不确认走药，2、确认走药[判断] 
                    bool IsVerifyCure = true;
                    if (ischargebackcured != "")
                    {
                        // IsAffirmVerifyCure is split on '-', and only its second part matters:
                        // "0-1" makes FlagVerify false, "0-2" makes it true, and an empty setting
                        // leaves it true. A non-empty value with no dash makes index 1 throw, and
                        // that message is returned after rollback.
                        IsVerifyCure = ischargebackcured.Split('-')[1] == "1" ? false : true;
                    }

                    // All bill rows are converted before anything is inserted. Convert.ToDecimal
                    // and Convert.ToInt32 throw on DBNull columns, which aborts the whole request
                    // through the inner catch.
                    foreach (DataRow row in InBillsTable.Tables[0].Rows)
                    {
                        ZYHISModel.InRefundRecord refundRecord = new InRefundRecord();
                        refundRecord.InPatId = PatIn.InPatId;
                        refundRecord.PatInHosId = PatIn.PatInHosId;
                        refundRecord.WardId = PatIn.PatWardId;
                        refundRecord.Quantity = Convert.ToDecimal(row["QUANTITY"]);
                        refundRecord.ChargePriceId = Convert.ToDecimal(row["CHARGE_PRICE_ID"]);
                        refundRecord.RefundType = 1;         //医嘱退费  
                        //退费方式
                        refundRecord.RefundSureType = 2;//退费第一步置为退费申请类型

                        refundRecord.RefundExecdeptsure = 1;//执行科室确认
                        // Unlike the fixed fields around it, this status comes from the caller.
                        // Both confirm methods accept only records whose status is 3 or 6, so this
                        // value decides whether they can confirm these records later.
                        refundRecord.RefundStatus = RefundStatus;
                        refundRecord.ChargeUnit = Convert.ToInt32(row["CHARGE_UNIT"]);
                        refundRecord.ExecDeptId = row["EXEC_DEPT_ID"].ToString();
                        refundRecord.InBillId = Convert.ToDecimal(row["IN_BILL_ID"]);
                        refundRecord.DocId = row["ORDER_DOC_ID"].ToString();
                        refundRecord.NurseDeptId = row["NURSE_DEPT_ID"].ToString();
                        refundRecord.NurseId = UserSysId;
                        // ApplyTime, AffirmTime and ExecAffirmTime all take only the date part of
                        // the server time, so an application made at 14:35 is stored at 00:00 of
                        // that day.
                        refundRecord.ApplyTime = hisDataObj.DateTimeNow.Date;
                        refundRecord.Price = Convert.ToDecimal(row["PRICE"]);
                        refundRecord.Amount = Convert.ToDecimal(row["AMOUNT"]);
                        refundRecord.GetAmount = Convert.ToDecimal(row["GET_AMOUNT"]);
                        refundRecord.PreferAmount = Convert.ToDecimal(row["PREFER_AMOUNT"]);
                        refundRecord.HospitalId = this.hisDataObj.HospitalId;
                        refundRecord.AffirmId = "";
                        refundRecord.AffirmTime = hisDataObj.DateTimeNow.Date;
                        refundRecord.ExecAffirmId = "";
                        refundRecord.ExecAffirmTime = hisDataObj.DateTimeNow.Date;
                        refundRecord.ChargePriceName = row["CHARGE_PRICE_NAME"].ToString();
                        refundRecord.ChargeUnitName = "";
                        refundRecord.Spec = row["SPEC"].ToString();
                        refundRecord.DispenseDetailId = 0;
                        refundRecord.FlagVerify = IsVerifyCure;

                        InRefundRecordList.Add(refundRecord);
                    }

                    //----执行插入操作-----------------------------------------------------------------------------
                    if (hasAddChargePriceAndISCanAffim == "1")
                    {
                        // All orders in InOrderIdStr are set to status 10 in one call. If that
                        // fails, the method rolls back and returns at once, skipping the error log
                        // in the outer catch.
                        isSuccess = iiodal.UpdateOrderStatusOnlyInOrders(PatInHosId, InOrderIdStr, 10);
                        if (isSuccess == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            errorMsg = "更新医嘱状态失败！";
                            return getReturnXmlStr("0", "", errorMsg, "");
                        }
                    }

                    foreach (InRefundRecord refundRecord in InRefundRecordList)
                    {

                        // The serial is assigned before the insert so that the same id can be
                        // passed to SendaryPharmacyBackDrug after the record is written.
                        decimal refunId = creObj.GetNewSerial("IN_REFUND_RECORD");
                        refundRecord.RefundId = refunId;
                        decimal amount = refundRecord.Amount;
                        decimal quntity = refundRecord.Quantity;
                        decimal getAmount = refundRecord.GetAmount;
                        decimal preferAmount = refundRecord.PreferAmount;
                        // The first failed insert rolls back everything queued so far, including
                        // records inserted in earlier iterations, and returns without logging.
                        isSuccess = dalInBackCharge.InsertInRefundRecord(refundRecord);
                        if (!isSuccess)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            errorMsg = "写入退费申请记录失败！";
                            return getReturnXmlStr("0", "", errorMsg, "");
                        }

                        // Each refund id is sent alone, in a one-item list with false as the
                        // second argument, so back-drug handling runs once per record inside the
                        // same transfer.
                        List<decimal> refundIdList = new List<decimal>();
                        refundIdList.Add(refunId);
                        backChargeBL.SendaryPharmacyBackDrug(refundIdList, false);//退药申请处理
                    }
                    // ExecuteAll runs only after every record has been inserted and handed on, and
                    // an exception from it is caught by the inner catch and rolled back.
                    transfer.ExecuteAll();

                }
                catch (Exception exp)
                {
                    // The inner catch only covers work after transfer was created. Earlier
                    // exceptions go straight to the outer catch without a rollback call.
                    transfer.LastOperationSuccess = false;

                    transfer.RollbackTran();
                    throw exp;
                }

            }
            catch (Exception exp)
            {
                errorMsg = exp.Message;
                // Every error caught here is written to the error log with this file label and
                // method label before the XML result is built.
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc.cs", exp.Message, "LabBll>LabInChargeRefundReq");
            }

            //----赋值返回结果-------------------------------------------------------------
            errorFlag = errorMsg == "" ? "1" : "0";
            //----函数返回结果---------------
            return getReturnXmlStr(errorFlag, BackValue, errorMsg, "");
        }

        //确认退费函数
        public string LabInChargeRefundSure(decimal PatInHosId, string RefundIdStr, string UserSysId, string InValue)
        {
            // Confirms refund applications one record at a time. RefundIdStr is split on commas,
            // and each record must exist with status 3 or 6. Its bill record is copied with
            // negated values, and then ExecTrueBackCharge (amount mode 7) or
            // ExecTrueBackChargeForDrug runs for that one record inside the loop. All of this is
            // committed once with ExecuteAll, and any failure rolls back the records already
            // processed.
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败
            string errorMsg = "";             //错误信息
            string BackValue = "";            //返回数据
            try
            {
                bool isSuccess = false;
                //----构架操作数据对象---------------------------------------------------

                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                ZYHISModel.SystemUser OperatorMap = GetSysUser(UserSysId);
                if (OperatorMap == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (OperatorMap.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // This department is compared with each order's ExeDeptId below, so the operator's
                // department decides which refund path each record takes.
                this.hisDataObj.DeptId = OperatorMap.DeptId; //发送部门id 
                hisDataObj.HospitalId = OperatorMap.HospitalId;
                // A non-empty InValue must be well-formed XML, otherwise LoadXml throws and the
                // call fails with the parser message.
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument SendReq = new XmlDocument();
                    SendReq.LoadXml(InValue);

                }
                InPatsBL PatInBL = new InPatsBL(hisDataObj);


                transfer = new ZYUtilTools.Transfer();
                //封装类
                ZYHISBLLComm.FacePatComm facePatComm = new ZYHISBLLComm.FacePatComm(transfer, hisDataObj);

                //获取病人信息模型
                ZYHISModel.PatInHospital PatIn = PatInBL.GetPatInHospital(PatInHosId);
                if (PatIn == null)
                {
                    throw new Exception("获取病人信息失败！");
                }


                //退费申请表id字符串
                if (string.IsNullOrEmpty(RefundIdStr))
                {
                    throw new Exception("退费申请表编号不能为空！");
                }
                try
                {
                    string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    //判断病人是否已预约出院，且系统参数设置为预约出院不能退药
                    if (IsCanCancel == "0")
                    {
                        bool isCostContrlCharge = false;
                        if (PatIn.PatStatus > 2000 && PatIn.PatStatus < 3000)
                        {
                            if (LimitChargeClassId != "")
                            {
                                string[] CostLimitValue = LimitChargeClassId.Split(',');
                                if (CostLimitValue.Length > 0)
                                {
                                    foreach (string ChargeClasIdStr in CostLimitValue)
                                    {
                                        if (ChargeClasIdStr == PatIn.ChargeClassId.ToString())
                                        {
                                            isCostContrlCharge = true;
                                        }
                                    }
                                }
                            }
                            else
                                isCostContrlCharge = true;
                        }
                        if (isCostContrlCharge)
                        {
                            string IsChangeReqOutHospitalText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            string ReqOutHospitalText = IsChangeReqOutHospitalText == "1" ? "出院" : "预约出院";


                            throw new Exception("病人已" + ReqOutHospitalText + "，不能进行操作！");
                        }
                    }
                    // RefundIdStr is turned into a list of decimals by splitting on commas, so
                    // "101,102" yields 101 and then 102, which are processed in that order.
                    IList<decimal> InReRecordIdList = StringHelper.GetDecimalListFromStrJoin(RefundIdStr, ',');

                    //获取退费接口
                    IBackChargeDAL dalInBackCharge = base.GetDALInstance<IBackChargeDAL>(transfer);
                    IChargeBL dalBill = ZYHISBLLComm.ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    IInOrderDAL iiodal = base.GetDALInstance<ZYHISDAL.Order.IInOrderDAL>(transfer);
                    string hasAddChargePriceAndISCanAffim = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                    for (int i = 0; i < InReRecordIdList.Count; i++)
                    {
                        // Records are checked one by one, so an id in the middle of the list that
                        // is missing or has the wrong status rolls back the records already
                        // handled before it.
                        ZYHISModel.InRefundRecord IrrM = dalInBackCharge.SelectInRefundRecordById(InReRecordIdList[i]);
                        if (IrrM == null)
                        {
                            throw new Exception("获取退费记录表失败！");
                        }
                        if (IrrM.RefundStatus != 3 && IrrM.RefundStatus != 6)//2015-12-07
                        {
                            throw new Exception("退费申请不是正常需要确认的状态！");
                        }
                        decimal amount = IrrM.Amount;
                        decimal quntity = IrrM.Quantity;
                        decimal getAmount = IrrM.GetAmount;
                        decimal preferAmount = IrrM.PreferAmount;
                        // The list is recreated on every pass, so each ExecTrueBackCharge call
                        // here gets at most the one bill record of the current refund.
                        List<InBillRecord> iborlist = new System.Collections.Generic.List<ZYHISModel.InBillRecord>();
                        DateTime now = hisDataObj.DateTimeNow;

                        ZYHISModel.InBillRecord ibr = new InBillRecord();
                        decimal refundId = IrrM.RefundId;
                        decimal inBillId = IrrM.InBillId;
                        // When the bill record is null or has InBillId 0, both id strings stay
                        // empty and this refund id is skipped without an error.
                        ibr = dalBill.GetInBillRecordByInBillID(inBillId);
                        string refundIdStr = "";
                        string refundIdForDrugStr = "";
                        if (ibr != null && ibr.InBillId != 0)
                        {
                            // The copy reverses the original charge using the refund record's
                            // figures, not the bill's own ones. A refund of quantity 2 and amount
                            // 30 writes -2 and -30, with the operator as nurse and the current
                            // server time as create and tally time.
                            ibr.BillNurseId = UserSysId;
                            ibr.ExecNurseId = UserSysId;
                            ibr.CreateTime = now;
                            ibr.TallyTime = now;
                            ibr.Quantity = -quntity;
                            ibr.Amount = -amount;
                            ibr.GetAmount = -getAmount;
                            ibr.PreferAmount = -preferAmount;

                            InOrder io = iiodal.SelectInOrdersByOrderId(ibr.InOrderId);
                            if (io.OrderProp == 1 && io.ExeDeptId == this.hisDataObj.DeptId)//药品的医嘱并且是本科室执行
                            {
                                // The drug path gets only the refund id as a string. The negated
                                // bill record built above is not added to iborlist for drug
                                // orders.
                                refundIdForDrugStr = refundId.ToString();
                            }
                            else
                            {
                                refundIdStr = refundId.ToString();
                                iborlist.Add(ibr);
                            }

                            ibr.RefundId = refundId;
                            if (hasAddChargePriceAndISCanAffim == "1")
                            {
                                // Only the order of this bill record is set to status 10, and only
                                // when IsAddInBillRecord is "1". A failure returns at once after
                                // rollback.
                                isSuccess = iiodal.UpdateOrderStatusOnlyInOrders(PatInHosId, ibr.InOrderId.ToString(), 10);
                                if (isSuccess == false)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    errorMsg = "更新医嘱状态失败！";
                                    return getReturnXmlStr("0", "", errorMsg, "");
                                }
                            }
                        }
                        if (refundIdStr != "")
                        {
                            // The amount mode is fixed at 7 here, while LabInChargeRefund works it
                            // out from the department's back-charge type.
                            isSuccess = dalBill.ExecTrueBackCharge(iborlist, refundIdStr, 7);
                            if (!isSuccess)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                errorMsg = "确认退费失败！";
                                return getReturnXmlStr("0", "", errorMsg, "");
                            }

                        }
                        if (refundIdForDrugStr != "")
                        {
                            isSuccess = dalBill.ExecTrueBackChargeForDrug(refundIdForDrugStr);
                            if (!isSuccess)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                errorMsg = "确认退费失败！";
                                return getReturnXmlStr("0", "", errorMsg, "");
                            }
                        }

                    }
                    // ExecuteAll runs once after every listed refund has been processed.
                    transfer.ExecuteAll();

                }
                catch (Exception exp)
                {
                    transfer.LastOperationSuccess = false;

                    transfer.RollbackTran();
                    throw exp;
                }

            }
            catch (Exception exp)
            {
                errorMsg = exp.Message;
                // Errors are logged under "LabBll>LabInChargeRefundSure", and the returned data
                // part stays empty even on success.
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc.cs", exp.Message, "LabBll>LabInChargeRefundSure");
            }

            //----赋值返回结果-------------------------------------------------------------
            errorFlag = errorMsg == "" ? "1" : "0";
            //----函数返回结果---------------
            return getReturnXmlStr(errorFlag, BackValue, errorMsg, "");

        }

        //开单退费函数
        public string LabInChargeRefund(decimal PatInHosId, string RefundIdStr, string UserSysId, string InValue)
        {
            // Confirms refund applications on behalf of the ordering department. It applies the
            // same record checks as LabInChargeRefundSure, but it gathers every valid refund into
            // one comma-joined id string and one bill list per path. It then calls
            // ExecTrueBackCharge and ExecTrueBackChargeForDrug at most once each, with an amount
            // mode chosen from the operator department's back-charge type. On success the returned
            // data part carries a follow-up message when that mode is 3.
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败
            string errorMsg = "";             //错误信息
            string BackValue = "";            //返回数据（xml）
            // backMessage stays empty unless the amount mode works out to 3, and it is returned in
            // place of BackValue.
            string backMessage = "";
            try
            {
                bool isSuccess = false;
                // Here isVerifyCure only chooses which follow-up message is returned. It does not
                // change any written record.
                bool isVerifyCure = true;
                //----构架操作数据对象---------------------------------------------------

                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                ZYHISModel.SystemUser OperatorMap = GetSysUser(UserSysId);
                if (OperatorMap == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (OperatorMap.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                this.hisDataObj.DeptId = OperatorMap.DeptId; //发送部门id 
                hisDataObj.HospitalId = OperatorMap.HospitalId;
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument SendReq = new XmlDocument();
                    SendReq.LoadXml(InValue);

                }
                InPatsBL PatInBL = new InPatsBL(hisDataObj);


                transfer = new ZYUtilTools.Transfer();
                //封装类
                ZYHISBLLComm.FacePatComm facePatComm = new ZYHISBLLComm.FacePatComm(transfer, hisDataObj);

                //获取病人信息模型
                ZYHISModel.PatInHospital PatIn = PatInBL.GetPatInHospital(PatInHosId);
                if (PatIn == null)
                {
                    throw new Exception("获取病人信息失败！");
                }


                //退费申请表id字符串
                if (string.IsNullOrEmpty(RefundIdStr))
                {
                    throw new Exception("退费申请表编号不能为空！");
                }
                try
                {
                    string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    //判断病人是否已预约出院，且系统参数设置为预约出院不能退药
                    if (IsCanCancel == "0")
                    {
                        bool isCostContrlCharge = false;
                        if (PatIn.PatStatus > 2000 && PatIn.PatStatus < 3000)
                        {
                            if (LimitChargeClassId != "")
                            {
                                string[] CostLimitValue = LimitChargeClassId.Split(',');
                                if (CostLimitValue.Length > 0)
                                {
                                    foreach (string ChargeClasIdStr in CostLimitValue)
                                    {
                                        if (ChargeClasIdStr == PatIn.ChargeClassId.ToString())
                                        {
                                            isCostContrlCharge = true;
                                        }
                                    }
                                }
                            }
                            else
                                isCostContrlCharge = true;
                        }
                        if (isCostContrlCharge)
                        {
                            string IsChangeReqOutHospitalText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            string ReqOutHospitalText = IsChangeReqOutHospitalText == "1" ? "出院" : "预约出院";


                            throw new Exception("病人已" + ReqOutHospitalText + "，不能进行操作！");
                        }
                    }
                    string ischargebackctr = ConfigHsz.GetConfigValueForValue("ChargeBack", "IsAffirmVerifyCure");
                    string hasAddChargePriceAndISCanAffim = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");

                    if (ischargebackctr != "")
                    {
                        // Uses the same dash-separated setting as LabInChargeRefundHighValue: a
                        // second part of "1" gives false, anything else gives true, and a value
                        // without a dash throws.
                        isVerifyCure = ischargebackctr.Split('-')[1] == "1" ? false : true;
                    }
                    IList<decimal> InReRecordIdList = StringHelper.GetDecimalListFromStrJoin(RefundIdStr, ',');

                    //获取退费接口
                    IBackChargeDAL dalInBackCharge = base.GetDALInstance<IBackChargeDAL>(transfer);
                    IChargeBL dalBill = ZYHISBLLComm.ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    IInOrderDAL iiodal = base.GetDALInstance<ZYHISDAL.Order.IInOrderDAL>(transfer);
                    // These accumulators live outside the loop, so every refund id ends up in a
                    // single call per path instead of one call per record.
                    List<InBillRecord> iborlist = new System.Collections.Generic.List<ZYHISModel.InBillRecord>();
                    string refundIdStr = "";
                    string refundIdForDrugStr = "";
                    for (int i = 0; i < InReRecordIdList.Count; i++)
                    {
                        ZYHISModel.InRefundRecord IrrM = dalInBackCharge.SelectInRefundRecordById(InReRecordIdList[i]);
                        if (IrrM == null)
                        {
                            throw new Exception("获取退费记录表失败！");
                        }
                        if (IrrM.RefundStatus != 3 && IrrM.RefundStatus != 6)//2015-12-07
                        {
                            throw new Exception("退费申请不是正常需要确认的状态！");
                        }
                        decimal amount = IrrM.Amount;
                        decimal quntity = IrrM.Quantity;
                        decimal getAmount = IrrM.GetAmount;
                        decimal preferAmount = IrrM.PreferAmount;
                        DateTime now = hisDataObj.DateTimeNow;

                        ZYHISModel.InBillRecord ibr = new InBillRecord();
                        decimal refundId = IrrM.RefundId;
                        decimal inBillId = IrrM.InBillId;
                        ibr = dalBill.GetInBillRecordByInBillID(inBillId);
                        // Missing bill records, or ones with InBillId 0, are skipped without an
                        // error, exactly as in LabInChargeRefundSure.
                        if (ibr != null && ibr.InBillId != 0)
                        {
                            ibr.BillNurseId = UserSysId;
                            ibr.ExecNurseId = UserSysId;
                            ibr.CreateTime = now;
                            ibr.TallyTime = now;
                            ibr.Quantity = -quntity;
                            ibr.Amount = -amount;
                            ibr.GetAmount = -getAmount;
                            ibr.PreferAmount = -preferAmount;
                            ibr.RefundId = refundId;
                            InOrder io = iiodal.SelectInOrdersByOrderId(ibr.InOrderId);
                            if (io.OrderProp == 1 && io.ExeDeptId == this.hisDataObj.DeptId)//药品的医嘱并且是本科室执行
                            {
                                // Every id is written with a trailing comma. For ids 101 and 102
                                // this builds "101,102,", which the trimming step after the loop
                                // turns into "101,102".
                                refundIdForDrugStr = refundIdForDrugStr + refundId.ToString() + ",";
                            }
                            else
                            {
                                refundIdStr = refundIdStr + refundId.ToString() + ",";
                                iborlist.Add(ibr);
                            }

                            if (hasAddChargePriceAndISCanAffim == "1")
                            {
                                // The order status update still runs per bill record inside the
                                // loop and returns early after rollback if it fails.
                                isSuccess = iiodal.UpdateOrderStatusOnlyInOrders(PatInHosId, ibr.InOrderId.ToString(), 10);
                                if (isSuccess == false)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    errorMsg = "更新医嘱状态失败！";
                                    return getReturnXmlStr("0", "", errorMsg, "");
                                }
                            }
                        }

                    }
                    // This BackChargeBL is built from hisDataObj alone, without the transfer used
                    // for the writes.
                    BackChargeBL bcBL = new BackChargeBL(hisDataObj);
                    // The department's back-charge type becomes the amount mode: types 5 and 8
                    // give 3, type 7 and every other value give 7. A non-numeric result from
                    // GetBackChargeType makes Convert.ToInt32 throw, and that message is returned
                    // after rollback.
                    int verifyCured = Convert.ToInt32(bcBL.GetBackChargeType(this.hisDataObj.DeptId));
                    int amountWay = 0;
                    if (verifyCured == 5)
                    {
                        amountWay = 3;
                    }
                    else if (verifyCured == 7)
                    {
                        amountWay = 7;
                    }
                    else if (verifyCured == 8)
                    {
                        amountWay = 3;
                    }
                    else
                    {
                        amountWay = 7;
                    }
                    // With mode 3 the caller is told the department-level confirmation is done and
                    // must still be confirmed at the inpatient office. When isVerifyCure is false,
                    // the message also asks for a refund review first.
                    if (amountWay == 3)
                    {
                        if (isVerifyCure)
                        {
                            backMessage = "本科室退费确认成功,请到住院处确认！";
                        }
                        else
                        {
                            backMessage = "本科室退费确认成功,请先进行退费审核再到住院处确认退费！";
                        }
                    }

                    if (refundIdForDrugStr != "")
                    {
                        // The trailing comma is removed only from a non-empty string, so an empty
                        // string never reaches Substring with a negative length.
                        refundIdForDrugStr = refundIdForDrugStr.Substring(0, refundIdForDrugStr.Length - 1);

                    }
                    if (refundIdStr != "")
                    {
                        refundIdStr = refundIdStr.Substring(0, refundIdStr.Length - 1);
                    }
                    if (refundIdStr != "")
                    {
                        // All non-drug bill records collected above are sent in one call together
                        // with the joined id string and the amount mode worked out earlier.
                        isSuccess = dalBill.ExecTrueBackCharge(iborlist, refundIdStr, amountWay);
                        if (!isSuccess)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            errorMsg = "确认退费失败！";
                            return getReturnXmlStr("0", "", errorMsg, "");
                        }
                    }
                    if (refundIdForDrugStr != "")
                    {
                        // Drug refunds are processed after the non-drug ones, so a failure here
                        // also rolls back the non-drug work queued just before.
                        isSuccess = dalBill.ExecTrueBackChargeForDrug(refundIdForDrugStr);
                        if (!isSuccess)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            errorMsg = "确认退费失败！";
                            return getReturnXmlStr("0", "", errorMsg, "");
                        }
                    }

                    // Nothing from the loop is executed until this single ExecuteAll call, so a
                    // failure at any earlier point leaves no partial refund behind.
                    transfer.ExecuteAll();

                }
                catch (Exception exp)
                {
                    transfer.LastOperationSuccess = false;

                    transfer.RollbackTran();
                    throw exp;
                }

            }
            catch (Exception exp)
            {
                errorMsg = exp.Message;
                // Errors are logged under "LabBll>LabInChargeRefund". The caught message replaces
                // backMessage as the reason for the "0" flag.
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc.cs", exp.Message, "LabBll>LabInChargeRefund");
            }

            //----赋值返回结果-------------------------------------------------------------
            errorFlag = errorMsg == "" ? "1" : "0";
            //----函数返回结果---------------
            return getReturnXmlStr(errorFlag, backMessage, errorMsg, "");

        }

        public string LabOutChargeRefund(string InValue)
        {
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败

            //-----获取Web服务的参数------------------------------------
            //写入xml文档中
            XmlDocument SendReq = new XmlDocument();
            // LoadXml is not inside a try here, so malformed InValue throws straight to the caller
            // instead of coming back as an error result.
            SendReq.LoadXml(InValue);

            string InvoiceDetailId = GetXmlNodeValue(SendReq, "data", "InvoiceDetailId");

            return getReturnXmlStr("", errorFlag, "", "");
        }

        /// <summary>
        /// InValue itself is the invoice detail id, not XML. UpdateFlagBarCode is called with 1 and
        /// that id, while LabInChargeBarCode passes 2 and an order id.
        /// </summary>
        public string LabOutChargeBarCode(string InValue)
        {
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败
            string errorMsg = "";             //错误信息
            string BackValue = "0";            //返回数据（xml）
            string InvoiceDetailId = "";
            int countRow = 0;
            InvoiceDetailId = InValue;
            // An empty id throws before the try, so the caller gets an exception here rather than
            // an error XML.
            if (string.IsNullOrEmpty(InvoiceDetailId))
            {
                throw new Exception("发票明细表编号不能为空！");
            }
            try
            {
                // This FaceChargeComm is built from hisDataObj alone, with no transfer and no
                // ExecuteAll, and nothing here sets up hisDataObj first.
                ZYHISBLLComm.FaceChargeComm faceBill = new ZYHISBLLComm.FaceChargeComm(hisDataObj);
                countRow = faceBill.UpdateFlagBarCode(1, InvoiceDetailId);

            }
            catch (Exception exp)
            {
                errorMsg = exp.Message;
            }
            // A count of 0 always replaces errorMsg. If UpdateFlagBarCode threw, countRow is still
            // 0, so the exception text is replaced by the "no matching record" message.
            if (countRow == 0) errorMsg="编号没有对应的数据记录";
            //----赋值返回结果-------------------------------------------------------------
            errorFlag = errorMsg == "" ? "1" : "0";
            //----函数返回结果---------------
            return getReturnXmlStr(errorFlag, BackValue, errorMsg, "");
        }

        public string LabInChargeBarCode(string InValue)
        {
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败
            string errorMsg = "";             //错误信息
            string BackValue = "0";            //返回数据（xml）
            string InOrderId;
            int countRow = 0;
            InOrderId = InValue;
            // As in LabOutChargeBarCode, an empty order id throws to the caller before any update
            // is tried.
            if (string.IsNullOrEmpty(InOrderId))
            {
                throw new Exception("正式医嘱表编号不能为空！");
            }
            try
            {
                ZYHISBLLComm.FaceChargeComm faceBill = new ZYHISBLLComm.FaceChargeComm(hisDataObj);
                countRow = faceBill.UpdateFlagBarCode(2, InOrderId);

            }
            catch (Exception exp)
            {
                errorMsg = exp.Message;
            }
            // The same count check applies here: zero updated rows, or a thrown exception, both
            // return flag "0" with the "no matching record" message.
            if (countRow == 0) errorMsg = "编号没有对应的数据记录";
            //----赋值返回结果-------------------------------------------------------------
            errorFlag = errorMsg == "" ? "1" : "0";
            //----函数返回结果---------------
            return getReturnXmlStr(errorFlag, BackValue, errorMsg, "");
        }

        public string LabInInvalidOrdersWhenInvilidRequests(string InValue)
        {
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败

            //-----获取Web服务的参数------------------------------------
            //写入xml文档中
            XmlDocument SendReq = new XmlDocument();
            // Malformed InValue is not caught here and throws to the caller.
            SendReq.LoadXml(InValue);

            string DocOrderId = GetXmlNodeValue(SendReq, "data", "DocOrderId");

            return getReturnXmlStr("", errorFlag, "", "");
        }

        public string LabOutInvalidOrdersWhenInvilidRequests(string InValue)
        {
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败

            //-----获取Web服务的参数------------------------------------
            //写入xml文档中
            XmlDocument SendReq = new XmlDocument();
            // Malformed InValue is not caught here and throws to the caller.
            SendReq.LoadXml(InValue);

            string MainOrderId = GetXmlNodeValue(SendReq, "data", "MainOrderId");

            return getReturnXmlStr("",errorFlag, "", "");
        }

        public string LabInvalidOutOrderChargeTmp(string InValue)
        {
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败

            //-----获取Web服务的参数------------------------------------
            //写入xml文档中
            XmlDocument SendReq = new XmlDocument();
            // Malformed InValue is not caught here and throws to the caller.
            SendReq.LoadXml(InValue);

            string OutOrderId = GetXmlNodeValue(SendReq, "data", "OutOrderId");

            return getReturnXmlStr("",errorFlag, "", "");
        }

        public string LabInInvalidRefundRecord(string InValue)
        {
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败

            //-----获取Web服务的参数------------------------------------
            //写入xml文档中
            XmlDocument SendReq = new XmlDocument();
            // Malformed InValue is not caught here and throws to the caller.
            SendReq.LoadXml(InValue);

            string RefundId = GetXmlNodeValue(SendReq, "data", "RefundId");

            return getReturnXmlStr("",errorFlag, "", "");
        }

        //储值卡费用收费保存
        public string SaveChargePrice(string BusiCode, string OperatorId, string InValue)
        {
            // Saves a charge price from the request XML. When BusiCode is "0", it takes a new
            // CHARGE_ID serial and adds the charge, passing along the optional order flag and
            // order class. Any other BusiCode updates the existing charge whose id is in
            // data/ChargeId. On success the returned data part is the charge id, for example
            // "5001" for a new serial 5001, and on any failure it is "-1". Errors here are not
            // written to the error log.
            string errorFlag = "0";             //调用是否成功--0：成功；-1：失败
            string errorMsg = "";             //错误信息
            decimal chargeId = -1;
            string BackValue = "";            //返回数据（xml）
            // RespStatus and OrderClassId keep "0" and "-1" unless the request has a data/AddOrder
            // node. OrderClassId is read only when AddOrder is "1".
            string RespStatus = "0";// 是否已经开立医嘱
            string OrderClassId = "-1";

            try
            {
                //----构架操作数据对象---------------------------------------------------
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = OperatorId;
                ZYHISModel.SystemUser OperatorMap = GetSysUser(OperatorId);
                if (OperatorMap == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (OperatorMap.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                this.hisDataObj.DeptId = OperatorMap.DeptId;
                hisDataObj.HospitalId = OperatorMap.HospitalId;



                //----请求处理----------------------------------------------------------

                XmlDocument InBackData = new XmlDocument();
                InBackData.LoadXml(InValue);

                // The charge model is built from the XML before the transfer exists, so a failure
                // while building it skips the rollback path and goes straight to the outer catch.
                ZYHISModel.ChargePrice chargeprice = CreateChargePrice(InBackData, BusiCode);//封装类型为医嘱类型的收费
                if (GetXmlNode(InBackData, "data", "AddOrder") != null)
                {
                    RespStatus = GetXmlNodeValue(InBackData, "data", "AddOrder");
                    if (RespStatus == "1")
                    {
                        OrderClassId = GetXmlNodeValue(InBackData, "data", "OrderClassId");
                    }
                }
                transfer = new ZYUtilTools.Transfer();
                try
                {
                    if (BusiCode == "0")//如果是新单据 插入收费表
                    {
                        // The serial generator is built on the new transfer, so taking the id and
                        // adding the charge both belong to the unit that ExecuteAll runs.
                        ICreateSerial idal = ClassBuilder.GetInstance().Factory.GetDALInstance<ZYHISDAL.ICreateSerial>(transfer);
                        chargeId = idal.GetNewSerial("CHARGE_ID");
                        chargeprice.ChargeId = chargeId;
                        AddChargePrice(chargeprice, RespStatus,OrderClassId);
                    }
                    else//插入收费保存
                    {
                        // For an existing charge, data/ChargeId must parse as a decimal. A missing
                        // or non-numeric value throws, is rolled back, and returns "-1".
                        chargeId = decimal.Parse(GetXmlNodeValue(InBackData, "data", "ChargeId"));//取收费编号
                        chargeprice.ChargeId = chargeId;
                        ChangeChargePrice(chargeprice);
                    }

                    transfer.ExecuteAll();
                }
                catch (Exception exp)
                {
                    transfer.LastOperationSuccess = false;

                    transfer.RollbackTran();
                    throw exp;
                }

            }
            catch (Exception exp)
            {
                errorMsg = exp.Message;
            }

            //----赋值返回结果-------------------------------------------------------------
            errorFlag = errorMsg == "" ? "1" : "0";
            // chargeId starts at -1 and is reported only when errorMsg is empty. Any failure
            // reports "-1", even if a new serial had already been taken.
            BackValue = errorMsg == "" ? chargeId.ToString() : "-1";

            //----函数返回结果---------------
            return getReturnXmlStr(errorFlag, BackValue, errorMsg, "");
        }



    }

}
