/*
 * Handles inpatient refund requests that arrive through the lab interface. IsApplyOrRefund only
 * checks and writes nothing. It validates the operator and the patient and returns null while
 * billed rows for the given orders are still open for refund. Otherwise it collects the refund ids
 * already tied to those orders. LabInChargeRefundReq validates the same inputs plus a
 * discharge-status rule and reads the refund status from an XML string. It then writes one refund
 * record per billed row and, for some statuses, posts a negated copy of the original bill. Both
 * methods reuse the class field hisDataObj and create the class field transfer anew. The data
 * objects of LabInChargeRefundReq are built on that transfer, which each failure path rolls back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using ZYHISBLLMZSK;
using ZYHISBLLMZYSZ;
using ZYHISBLLHSZ;
using ZYHISBLLDRUG;
using ZYHISBLLMZJH;
using ZYHISBLLAdmin;
using ZYHISBLLZYGL;
using ZYHISBLLComm;
using ZYHISBLLComm.ChargeFee;
using ZYHISModel;
using ZYUtilTools;
using ZYHISDAL;
using ZYHISDAL.Order;
using System.Xml;

using ZYHISDAL.Charge;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// 检验检查中心业务处理类
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// 判断住院患者是否可申请退费（可退费时，可选择当日已执行退费记录相关住院收费记录执行退费操作）
        /// 入参：住院病人系统编号，医嘱id串（ ',' 分割），操作员系统编号
        /// </summary>
        /// <param name="PatInHosId">入参住院病人系统编号</param>
        /// <param name="InOrderIdStr">入参医嘱系统编号字符串</param>
        /// <param name="UserSysId">入参操作员系统编号</param>
        /// <returns>
        /// 返回List<Decimal> = null时，则表示不可进行申请退费操作；否则返回List<Decimal>，表示当日已有执行退费记录（相关收费记录），
        /// 供作为IsApplyOrRefund中的执行退费的入参使用
        /// </returns>
        public List<decimal> IsApplyOrRefund(decimal PatInHosId, string InOrderIdStr, string UserSysId)
        {
            // Starts empty. It is returned, possibly still empty, only when every check below
            // passes; each failed check returns null instead.
            List<decimal> lst = new List<decimal>();

            // hisDataObj is a class field kept across calls, so it is built from the current
            // database only the first time. Later calls reuse it and just overwrite the operator
            // and the hospital.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.UserSysId = UserSysId;
            // An unknown or voided operator gives null, the same answer as any other refusal, so a
            // caller cannot tell the reasons apart.
            SystemUser sysUser = GetSysUser(UserSysId);
            if (sysUser == null)//获取工作人员系统账号信息模型
            {
                return null;
            }
            if (sysUser.IsInvalid)//工作人员系统账号信息已作废
            {
                return null;
            }
            // Only HospitalId is copied here; LabInChargeRefundReq also copies DeptId, which it
            // needs for refund records.
            hisDataObj.HospitalId = sysUser.HospitalId;

            InPatsBL inPatsBL = new InPatsBL(hisDataObj);

            // transfer is a class field that is replaced on every call rather than reused from an
            // earlier one.
            transfer = new Transfer();
            FacePatComm iFace = new FacePatComm(transfer, hisDataObj);

            PatInHospital patInHosModel = inPatsBL.GetPatInHospital(PatInHosId);
            if (patInHosModel == null) //病人信息为null时，返回null
            {
                return null;
            }
            // A patient flagged for middle settlement is refused outright, with the same null as a
            // missing patient.
            if (patInHosModel.FlagCanMiddleSettle)
            {
                return null;
            }

            // This check comes after the patient lookup, so an empty id string still costs one
            // patient read.
            if (String.IsNullOrEmpty(InOrderIdStr)) //正式医嘱表编号不能为空！
            {
                return null;
            }

            // Built here with hisDataObj alone, unlike LabInChargeRefundReq, which also passes
            // transfer. It serves only the lookup below.
            FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);

            DataSet inBills = faceChargeComm.GetInBillRecordsToRefund(PatInHosId, InOrderIdStr);
            // Any returned row ends the method with null. A null DataSet or an empty first table
            // lets it go on to collect existing refund records.
            if (inBills != null && inBills.Tables[0].Rows.Count > 0)
            {
                return null;
            }

            IList<Decimal> inBillIdLists = new List<decimal>();

            BackChargeBL backChargeBL = new BackChargeBL(hisDataObj);

            // Splits InOrderIdStr on commas into decimal ids. For "11,12" the loop queries refund
            // records for order 11, then for order 12.
            IList<decimal> inOrderIdList = StringHelper.GetDecimalListFromStrJoin(InOrderIdStr, ',');
            foreach (Decimal id in inOrderIdList)
            {
                // Each refund record row adds its IN_BILL_ID. A bill that appears under two
                // orders, or twice for one order, is added twice.
                DataSet RefundRecord = backChargeBL.SelectRefundRecordByinOrdeerId(id);
                foreach (DataRow dr in RefundRecord.Tables[0].Rows)
                {
                    inBillIdLists.Add(Convert.ToDecimal(dr["IN_BILL_ID"]));
                }
            }

            // Second pass: each collected bill id is looked up again to read its REFUND_ID values,
            // so a duplicated bill id yields duplicated refund ids. With no refund records at all,
            // an empty but non-null list is returned.
            foreach (Decimal id in inBillIdLists)
            {
                DataSet RefundRecord = backChargeBL.GetRefundRecord(id);
                foreach (DataRow dr in RefundRecord.Tables[0].Rows)
                {
                    lst.Add(Convert.ToDecimal(dr["REFUND_ID"]));
                }
            }
            return lst;
        }

        /// <summary>
        /// 执行退费
        /// 入参string InValue格式如下：
        /// <data><RefundStatus>退费状态值</RefundStatus></data>退费状态值仅有两种情况2或7，2表示请求退费，7表示确认退费
        /// InOrderIdStr医嘱ID，格式为"1,2,3,4"或者"1"
        /// PatInHosId病人PatInHosId。
        /// UserSysId操作员系统账户id
        /// 输出格式如下：
        /// Result标示成功失败，1或0，String ReturnValue用于返回的值, string RetCode, string RetMsg错误信息，ResponseTime时间
        /// 当返回值0表示失败，返回值1表示成功。
        /// <data><Result>0/1</Result><ReturnValue></ReturnValue><ErrorCode></ErrorCode><ErrorMessage></ErrorMessage>
        /// <ResponseTime></ResponseTime></data>
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="InOrderIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <param name="InValue">退费状态：1执行，2请求退费,6执行退费不收费,7确认退费</param>
        /// <returns></returns>
        public string LabInChargeRefundReq(decimal PatInHosId, string InOrderIdStr, string UserSysId, string InValue)
        {
            // returnResult and returnValue keep these defaults until the end. The outcome is
            // decided only by RetMsg, which stays empty on success.
            string returnResult = "0";
            string RetMsg = "";
            string returnValue = "";
            // Parsed from InValue. The general and Oids paths store it on each record as given,
            // and there only 2 or 7 trigger a bill reversal.
            int RefundStatus;
            // Stays "0" when InValue has no IsSpecialSign node. Any value other than "1" takes the
            // general branch.
            string isspecialsign = "0";
            try
            {
                // Shared result flag for the DAL calls below. Each false result rolls back and
                // returns a failure XML at once.
                bool returnValue0 = false;
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser sysUser = GetSysUser(UserSysId);//获取工作人员系统账号信息模型
                // Validation failures are thrown so that the outer catch turns them into the error
                // message. They come before the inner try, so no rollback is attempted for them.
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // DeptId is stored as the nurse department on refund records of the first order
                // group in the special path.
                hisDataObj.DeptId = sysUser.DeptId;
                hisDataObj.HospitalId = sysUser.HospitalId;

                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities
                // referenced by the caller's XML.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);
                // Int32.Parse throws on a non-numeric RefundStatus such as "abc", and the call
                // then ends in the outer catch as a failure.
                RefundStatus = Int32.Parse(GetXmlNodeValue(xmlDoc, "data", "RefundStatus"));
                if (GetXmlNode(xmlDoc, "data", "IsSpecialSign") != null)
                {
                    isspecialsign = GetXmlNodeValue(xmlDoc, "data", "IsSpecialSign");//0表示普通申请退费V1.0.10；1表示必须到执行科室确认退费v1.0.10
                }
                InPatsBL inPatsBL = new InPatsBL(hisDataObj);

                transfer = new Transfer();
                FacePatComm iFace = new FacePatComm(transfer, hisDataObj);

                PatInHospital patInHosModel = inPatsBL.GetPatInHospital(PatInHosId);
                if (patInHosModel == null) //病人信息为null时，抛异常
                {
                    throw new Exception("获取病人信息失败！");
                }

                // These are the same refusal rules as IsApplyOrRefund, but each reason is reported
                // as a message instead of null.
                if (patInHosModel.FlagCanMiddleSettle)
                {
                    throw new Exception("该患者已申请中间结算,暂不允许申请退费！");
                }

                if (String.IsNullOrEmpty(InOrderIdStr)) //正式医嘱表编号不能为空！
                {
                    throw new Exception("正式医嘱表编号不能为空！");
                }

                //预出院后取消记账和退费
                string CancelDrugFree = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                // The discharge rule applies only when PreOutHosCancelDrugFree/IsCanCancel is "0".
                // A PatStatus strictly between 2000 and 3000 is blocked for every charge class
                // when LimitChargeClassId is empty, or else only for the listed classes. Example:
                // "3,5" with ChargeClassId 5 blocks; with ChargeClassId 4 the request passes.
                string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                if (CancelDrugFree == "0")
                {
                    bool isTrue = false;
                    if (patInHosModel.PatStatus > 2000 && patInHosModel.PatStatus < 3000)
                    {
                        if (LimitChargeClassId != "")
                        {
                            string[] chargeids = LimitChargeClassId.Split(',');
                            if (chargeids.Length != 0)
                            {
                                foreach (string str in chargeids)
                                {
                                    // Matching is an exact string compare, so a list entry such as
                                    // " 5" with a space does not match class 5. A match keeps
                                    // isTrue set; later entries cannot clear it.
                                    if (str == patInHosModel.ChargeClassId.ToString())
                                    {
                                        isTrue = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            isTrue = true;
                        }
                    }
                    if (isTrue)
                    {
                        string changeText = ConfigHsz.GetConfigValueForValue(
                            "ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                        // This setting only chooses the wording of the message; either way the
                        // request is refused.
                        string changeTextNew = changeText == "1" ? "出院" : "预约出院"; 
                        throw new Exception("病人已" + changeTextNew + "，不能进行操作！");                        
                    }
                }

                FaceChargeComm faceChargeComm = new FaceChargeComm(transfer, hisDataObj);

                // The open bill rows for all requested orders. A null DataSet, a null first table
                // and zero rows each mean there is nothing to refund. The general branch uses
                // these rows directly, while the special path queries again per group.
                DataSet inBillsToRefund = faceChargeComm.GetInBillRecordsToRefund(PatInHosId, InOrderIdStr);
                if (inBillsToRefund == null)
                {
                    throw new Exception("没有要退的费用！");
                }
                if (inBillsToRefund.Tables[0] == null)
                {
                    throw new Exception("没有要退的费用！");
                }
                if (!(inBillsToRefund.Tables[0].Rows.Count > 0))
                {
                    throw new Exception("没有要退的费用！");
                }
                // Inner try: any exception from here on rolls transfer back, and the outer catch
                // then turns it into the error message.
                try
                {
                    // Every DAL, the charge logic and faceChargeComm are built on the same
                    // transfer that the failure paths roll back and that ExecuteAll runs at the
                    // end.
                    ICreateSerial createSerialDAL = GetDALInstance<ICreateSerial>(transfer);
                    List<InRefundRecord> addList = new List<InRefundRecord>();
                    IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>(transfer);
                    IChargeBL chargeBL = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(transfer);
                    IDispenseDAL dispenseDAL = GetDALInstance<IDispenseDAL>(transfer);
                    // An empty config value counts as "0". Only "1" triggers the order-status
                    // update before refund records are written.
                    string IsAddInBillRecord = ConfigHsz.
                       GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ConfigHsz.
                       GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");

                    //立即执行退费时不写药品核实不通过通知记录
                    string FlagFalse = ConfigHsz.GetConfigValueForValue(
                        "ChargeBack", "IsAffirmVerifyCure");
                    // FlagVerify for records in the Oids and general paths. The config is split on
                    // '-' and its second part checked: "x-1" gives false, "x-0" gives true and
                    // empty keeps true. A non-empty value without '-' throws and fails the whole
                    // call.
                    bool IsExecuteFlag = true;
                    if (FlagFalse != "")
                    {
                        IsExecuteFlag = FlagFalse.Split('-')[1] == "1" ? false : true;
                    }

                    // Special path: the orders are split into two groups by OrderSpecial, and each
                    // group is queried, written and reversed on its own. For the first group the
                    // RefundStatus from InValue is not used.
                    if (isspecialsign == "1")
                    {
                        //科室划价的项目及医嘱
                        string areaItem = ConfigHsz.GetConfigValueForValue("ChargeBack", "SelfDeptDrugItem");

                        // Each piece goes through Convert.ToDecimal, so an empty piece from a
                        // trailing comma, as in "11,12,", throws and fails the request.
                        string[] Ids = InOrderIdStr.Split(',');
                        DataSet refundIn = null;
                        DataSet refundOut = null;
                        string ids = "";
                        string Oids = "";
                        for (int i = 0; i < Ids.Length; i++)
                        {
                            InOrder order = new InOrder();
                            order = inOrderDAL.SelectInOrdersByOrderId(Convert.ToDecimal(Ids[i]));
                            // Example: order 11 with OrderSpecial 50 and order 12 with 200 give
                            // ids "11," and Oids "12,". The trailing commas are cut before each
                            // group is queried.
                            if (order.OrderSpecial <= 100)
                            {
                                ids += order.InOrderId.ToString() + ",";
                            }
                            else
                            {
                                Oids += order.InOrderId.ToString() + ",";
                            }
                        }

                        //默认全院申请退费
                        if (ids != "")
                        {
                            // RefundStatussign replaces RefundStatus for this group. Every row
                            // sets it to 7 or 6 according to areaItem, so the reversal below runs
                            // only when areaItem is "1", whatever status the caller sent.
                            int RefundStatussign = RefundStatus;
                            ids = ids.Substring(0, ids.Length - 1);
                            // The bill rows are fetched again for this group's orders only, rather
                            // than filtered out of inBillsToRefund.
                            refundIn = faceChargeComm.GetInBillRecordsToRefund(PatInHosId, ids);
                            foreach (DataRow dr in refundIn.Tables[0].Rows)
                            {
                                InRefundRecord model = new InRefundRecord();
                                model.InPatId = patInHosModel.InPatId;
                                model.PatInHosId = patInHosModel.PatInHosId;
                                model.WardId = patInHosModel.PatWardId;
                                model.Quantity = Convert.ToDecimal(dr["QUANTITY"]);
                                model.ChargePriceId = Convert.ToDecimal(dr["CHARGE_PRICE_ID"]);
                                // RefundType 1 marks this group; the Oids and general paths write
                                // 2.
                                model.RefundType = 1;
                                if (areaItem == "1")
                                {
                                    model.RefundSureType = 1;
                                    model.RefundExecdeptsure = 1;
                                    model.RefundStatus = 7; //直接确认退费
                                    RefundStatussign = 7;
                                }
                                else
                                {
                                    model.RefundSureType = 2;
                                    model.RefundExecdeptsure = 2;
                                    model.RefundStatus = 6; //执行退费不收费
                                    RefundStatussign = 6;
                                }
                                model.ChargeUnit = Convert.ToInt32(dr["CHARGE_UNIT"]);
                                model.ExecDeptId = dr["EXEC_DEPT_ID"].ToString();
                                model.InBillId = Convert.ToDecimal(dr["IN_BILL_ID".Trim()]);
                                model.DocId = dr["ORDER_DOC_ID".Trim()].ToString();
                                // Unlike the other paths, the nurse department here is the
                                // operator's department, not the row's NURSE_DEPT_ID.
                                model.NurseDeptId = hisDataObj.DeptId;
                                model.NurseId = UserSysId;
                                // ApplyTime and both affirm times are date-only, while the
                                // reversal bill below uses the full current time.
                                model.ApplyTime = hisDataObj.DateTimeNow.Date;
                                model.Price = Convert.ToDecimal(dr["PRICE".Trim()]);
                                model.Amount = Convert.ToDecimal(dr["AMOUNT".Trim()]);
                                model.GetAmount = Convert.ToDecimal(dr["GET_AMOUNT".Trim()]);
                                model.PreferAmount = Convert.ToDecimal(dr["PREFER_AMOUNT".Trim()]);
                                model.HospitalId = hisDataObj.HospitalId;
                                model.AffirmId = "";
                                model.AffirmTime = hisDataObj.DateTimeNow.Date;
                                model.ExecAffirmId = "";
                                model.ExecAffirmTime = hisDataObj.DateTimeNow.Date;
                                model.ChargePriceName = dr["CHARGE_PRICE_NAME"].ToString();
                                model.ChargeUnitName = "";
                                model.Spec = dr["SPEC"].ToString();
                                // Only this group links a dispense detail; 0 marks a bill without
                                // one, and the other paths always store 0.
                                DispenseDetail ddModel = dispenseDAL.SelectDispenseDetailByInBillId(Convert.ToDecimal(dr["IN_BILL_ID".Trim()]));
                                if (ddModel != null)
                                {
                                    //写请求时已经将药品信息转移至disdetail表中
                                    model.DispenseDetailId = ddModel.DispenseDetailId;
                                }
                                else
                                {
                                    model.DispenseDetailId = 0;
                                }
                                // FlagVerify is set to true here, without regard to IsExecuteFlag.
                                model.FlagVerify = true;
                                addList.Add(model);
                            }

                            //如果计费医嘱设置成执行完医嘱且记账，则在退费时因为退费的业务里面包括状态恢复到执行，故不需要置为待退费,
                            if (IsAddInBillRecord == "1")
                            {
                                // The full InOrderIdStr is passed, not this group's ids, so every
                                // requested order is updated. When both groups are non-empty, the
                                // Oids block repeats the same update.
                                returnValue0 = inOrderDAL.UpdateOrderStatusOnlyInOrders(PatInHosId, InOrderIdStr, 10);
                                if (!returnValue0)
                                {
                                    // Failure pattern used throughout: mark transfer failed, roll
                                    // back and return a failure XML directly, bypassing both catch
                                    // blocks and the error log.
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    RetMsg = "更新医嘱状态失败！";
                                    return getReturnXmlStr("0", "", RetMsg, "");
                                }
                            }

                            foreach (InRefundRecord record in addList)
                            {
                                // A new serial is drawn per record before its insert, so the same
                                // RefundId ties the refund record to its reversal bill.
                                decimal RefundId = createSerialDAL.GetNewSerial("IN_REFUND_RECORD");
                                record.RefundId = RefundId;

                                // The values are taken from the refund record, so the reversal
                                // negates the requested quantity and amounts, not the fields of
                                // the fetched bill.
                                decimal Amount = record.Amount;
                                decimal Quantity = record.Quantity;
                                decimal GetAmount = record.GetAmount;
                                decimal PreferAmount = record.PreferAmount;
                                returnValue0 = backChargeDAL.InsertInRefundRecord(record);
                                if (!returnValue0)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    RetMsg = "写入退费申请记录失败！";
                                    return getReturnXmlStr("0", "", RetMsg, "");
                                }
                                if (RefundStatussign == 2 || RefundStatussign == 7)
                                {
                                    List<InBillRecord> addInBillList = new List<InBillRecord>();
                                    DateTime dateTime = hisDataObj.DateTimeNow;
                                    InBillRecord iModel = new InBillRecord();
                                    Decimal invoiceInfoId = record.RefundId;
                                    Decimal inBillId = record.InBillId;
                                    // The reversal is built from the original bill record. The
                                    // operator becomes both bill and exec nurse, both times become
                                    // now, and quantity and money fields are negated. Example:
                                    // QUANTITY 3 and AMOUNT 45 give a bill with -3 and -45 whose
                                    // RefundId is the new refund id.
                                    iModel = chargeBL.GetInBillRecordByInBillID((Decimal)inBillId);
                                    string noRelation = "";
                                    if (iModel != null || iModel.InBillId != (decimal)0)
                                    {
                                        iModel.BillNurseId = UserSysId;
                                        iModel.ExecNurseId = UserSysId;
                                        iModel.CreateTime = dateTime;
                                        iModel.TallyTime = dateTime;
                                        noRelation = invoiceInfoId.ToString();
                                        iModel.Quantity = -Quantity;
                                        iModel.Amount = -Amount;
                                        iModel.GetAmount = -GetAmount;
                                        iModel.PreferAmount = -PreferAmount;
                                        iModel.RefundId = invoiceInfoId;
                                    }
                                    addInBillList.Add(iModel);
                                    // Each record is reversed alone with a one-item list.
                                    // noRelation carries the refund id as text, and the record's
                                    // own status is passed along.
                                    returnValue0 = chargeBL.ExecTrueBackCharge(addInBillList, noRelation, record.RefundStatus);
                                    if (!returnValue0)
                                    {
                                        transfer.LastOperationSuccess = false;
                                        transfer.RollbackTran();
                                        RetMsg = "确认退费失败！";
                                        return getReturnXmlStr("0", "", RetMsg, "");
                                    }
                                }
                            }
                        }

                        //如果该医嘱是自身科室发药  那么执行科室确认就行
                        if (Oids != "")
                        {
                            // addList is replaced so that the first group's records are not
                            // inserted a second time.
                            addList = new List<InRefundRecord>();
                            Oids = Oids.Substring(0, Oids.Length - 1);
                            refundOut = faceChargeComm.GetInBillRecordsToRefund(PatInHosId, Oids);
                            foreach (DataRow dr in refundOut.Tables[0].Rows)
                            {
                                InRefundRecord model = new InRefundRecord();
                                model.InPatId = patInHosModel.InPatId;
                                model.PatInHosId = patInHosModel.PatInHosId;
                                model.WardId = patInHosModel.PatWardId;
                                model.Quantity = Convert.ToDecimal(dr["QUANTITY".Trim()]);
                                model.ChargePriceId = Convert.ToDecimal(dr["CHARGE_PRICE_ID".Trim()]);
                                // This group uses RefundType 2, execute-department confirmation 1
                                // and the caller's RefundStatus, the same settings as the general
                                // path.
                                model.RefundType = 2;
                                model.RefundSureType = 2;
                                model.RefundExecdeptsure = 1;
                                model.RefundStatus = RefundStatus;
                                model.ChargeUnit = Convert.ToInt32(dr["CHARGE_UNIT".Trim()]);
                                model.ExecDeptId = dr["EXEC_DEPT_ID".Trim()].ToString();
                                model.InBillId = Convert.ToDecimal(dr["IN_BILL_ID".Trim()]);
                                model.DocId = dr["ORDER_DOC_ID".Trim()].ToString();
                                // The nurse department comes from the bill row here, as in the
                                // general path.
                                model.NurseDeptId = dr["NURSE_DEPT_ID".Trim()].ToString();
                                model.NurseId = UserSysId;
                                model.ApplyTime = hisDataObj.DateTimeNow.Date;
                                model.Price = Convert.ToDecimal(dr["PRICE".Trim()]);
                                model.Amount = Convert.ToDecimal(dr["AMOUNT".Trim()]);
                                model.GetAmount = Convert.ToDecimal(dr["GET_AMOUNT".Trim()]);
                                model.PreferAmount = Convert.ToDecimal(dr["PREFER_AMOUNT".Trim()]);
                                model.HospitalId = hisDataObj.HospitalId;
                                model.AffirmId = "";
                                model.AffirmTime = hisDataObj.DateTimeNow.Date;
                                model.ExecAffirmId = "";
                                model.ExecAffirmTime = hisDataObj.DateTimeNow.Date;
                                model.ChargePriceName = dr["CHARGE_PRICE_NAME".Trim()].ToString();
                                model.ChargeUnitName = "";
                                model.Spec = dr["SPEC".Trim()].ToString();
                                model.DispenseDetailId = 0;
                                model.FlagVerify = IsExecuteFlag;
                                addList.Add(model);
                            }

                            //如果计费医嘱设置成执行完医嘱且记账，则在退费时因为退费的业务里面包括状态恢复到执行，故不需要置为待退费,
                            if (IsAddInBillRecord == "1")
                            {
                                returnValue0 = inOrderDAL.UpdateOrderStatusOnlyInOrders(PatInHosId, InOrderIdStr, 10);
                                if (!returnValue0)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    RetMsg = "更新医嘱状态失败！";
                                    return getReturnXmlStr("0", "", RetMsg, "");
                                }
                            }

                            foreach (InRefundRecord record in addList)
                            {
                                decimal RefundId = createSerialDAL.GetNewSerial("IN_REFUND_RECORD");
                                record.RefundId = RefundId;

                                decimal Amount = record.Amount;
                                decimal Quantity = record.Quantity;
                                decimal GetAmount = record.GetAmount;
                                decimal PreferAmount = record.PreferAmount;
                                returnValue0 = backChargeDAL.InsertInRefundRecord(record);
                                if (!returnValue0)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    RetMsg = "写入退费申请记录失败！";
                                    return getReturnXmlStr("0", "", RetMsg, "");
                                }

                                // Unlike the first group, this depends on the caller's status. 2
                                // or 7 reverse the bill now, while 6 or any other value only
                                // leaves the refund record.
                                if (RefundStatus == 2 || RefundStatus == 7)
                                {
                                    List<InBillRecord> addInBillList = new List<InBillRecord>();
                                    DateTime dateTime = hisDataObj.DateTimeNow;
                                    InBillRecord iModel = new InBillRecord();
                                    Decimal invoiceInfoId = record.RefundId;
                                    Decimal inBillId = record.InBillId;
                                    iModel = chargeBL.GetInBillRecordByInBillID((Decimal)inBillId);
                                    string noRelation = "";
                                    if (iModel != null || iModel.InBillId != (decimal)0)
                                    {
                                        iModel.BillNurseId = UserSysId;
                                        iModel.ExecNurseId = UserSysId;
                                        iModel.CreateTime = dateTime;
                                        iModel.TallyTime = dateTime;
                                        noRelation = invoiceInfoId.ToString();
                                        iModel.Quantity = -Quantity;
                                        iModel.Amount = -Amount;
                                        iModel.GetAmount = -GetAmount;
                                        iModel.PreferAmount = -PreferAmount;
                                        iModel.RefundId = invoiceInfoId;
                                    }
                                    addInBillList.Add(iModel);

                                    returnValue0 = chargeBL.ExecTrueBackCharge(addInBillList, noRelation, record.RefundStatus);
                                    if (!returnValue0)
                                    {
                                        transfer.LastOperationSuccess = false;
                                        transfer.RollbackTran();
                                        RetMsg = "确认退费失败！";
                                        return getReturnXmlStr("0", "", RetMsg, "");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // General path: each open bill row found earlier becomes one refund record
                        // with the caller's RefundStatus, no dispense link and FlagVerify from the
                        // config.
                        foreach (DataRow dr in inBillsToRefund.Tables[0].Rows)
                        {
                            InRefundRecord model = new InRefundRecord();
                            model.InPatId = patInHosModel.InPatId;
                            model.PatInHosId = patInHosModel.PatInHosId;
                            model.WardId = patInHosModel.PatWardId;
                            model.Quantity = Convert.ToDecimal(dr["QUANTITY".Trim()]);
                            model.ChargePriceId = Convert.ToDecimal(dr["CHARGE_PRICE_ID".Trim()]);
                            model.RefundType = 2;
                            model.RefundSureType = 2;
                            model.RefundExecdeptsure = 1;
                            model.RefundStatus = RefundStatus;
                            model.ChargeUnit = Convert.ToInt32(dr["CHARGE_UNIT".Trim()]);
                            model.ExecDeptId = dr["EXEC_DEPT_ID".Trim()].ToString();
                            model.InBillId = Convert.ToDecimal(dr["IN_BILL_ID".Trim()]);
                            model.DocId = dr["ORDER_DOC_ID".Trim()].ToString();
                            model.NurseDeptId = dr["NURSE_DEPT_ID".Trim()].ToString();
                            model.NurseId = UserSysId;
                            model.ApplyTime = hisDataObj.DateTimeNow.Date;
                            model.Price = Convert.ToDecimal(dr["PRICE".Trim()]);
                            model.Amount = Convert.ToDecimal(dr["AMOUNT".Trim()]);
                            model.GetAmount = Convert.ToDecimal(dr["GET_AMOUNT".Trim()]);
                            model.PreferAmount = Convert.ToDecimal(dr["PREFER_AMOUNT".Trim()]);
                            model.HospitalId = hisDataObj.HospitalId;
                            model.AffirmId = "";
                            model.AffirmTime = hisDataObj.DateTimeNow.Date;
                            model.ExecAffirmId = "";
                            model.ExecAffirmTime = hisDataObj.DateTimeNow.Date;
                            model.ChargePriceName = dr["CHARGE_PRICE_NAME".Trim()].ToString();
                            model.ChargeUnitName = "";
                            model.Spec = dr["SPEC".Trim()].ToString();
                            model.DispenseDetailId = 0;
                            model.FlagVerify = IsExecuteFlag;
                            addList.Add(model);
                        }

                        //如果计费医嘱设置成执行完医嘱且记账，则在退费时因为退费的业务里面包括状态恢复到执行，故不需要置为待退费,
                        if (IsAddInBillRecord == "1")
                        {
                            returnValue0 = inOrderDAL.UpdateOrderStatusOnlyInOrders(PatInHosId, InOrderIdStr, 10);
                            if (!returnValue0)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                RetMsg = "更新医嘱状态失败！";
                                return getReturnXmlStr("0", "", RetMsg, "");
                            }
                        }

                        // Same sequence as the special path: per record one serial, one insert and
                        // an optional reversal, each failure rolling back everything before it.
                        foreach (InRefundRecord record in addList)
                        {
                            decimal RefundId = createSerialDAL.GetNewSerial("IN_REFUND_RECORD");
                            record.RefundId = RefundId;

                            decimal Amount = record.Amount;
                            decimal Quantity = record.Quantity;
                            decimal GetAmount = record.GetAmount;
                            decimal PreferAmount = record.PreferAmount;
                            returnValue0 = backChargeDAL.InsertInRefundRecord(record);
                            if (!returnValue0)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                RetMsg = "写入退费申请记录失败！";
                                return getReturnXmlStr("0", "", RetMsg, "");
                            }

                            // Example: RefundStatus 2 inserts the record and posts the negated
                            // bill at once, while RefundStatus 6 inserts only the record.
                            if (RefundStatus == 2 || RefundStatus == 7)
                            {
                                List<InBillRecord> addInBillList = new List<InBillRecord>();
                                DateTime dateTime = hisDataObj.DateTimeNow;
                                InBillRecord iModel = new InBillRecord();
                                Decimal invoiceInfoId = record.RefundId;
                                Decimal inBillId = record.InBillId;
                                iModel = chargeBL.GetInBillRecordByInBillID((Decimal)inBillId);
                                string noRelation = "";
                                if (iModel != null || iModel.InBillId != (decimal)0)
                                {
                                    iModel.BillNurseId = UserSysId;
                                    iModel.ExecNurseId = UserSysId;
                                    iModel.CreateTime = dateTime;
                                    iModel.TallyTime = dateTime;
                                    noRelation = invoiceInfoId.ToString();
                                    iModel.Quantity = -Quantity;
                                    iModel.Amount = -Amount;
                                    iModel.GetAmount = -GetAmount;
                                    iModel.PreferAmount = -PreferAmount;
                                    iModel.RefundId = invoiceInfoId;
                                }
                                addInBillList.Add(iModel);

                                returnValue0 = chargeBL.ExecTrueBackCharge(addInBillList, noRelation, record.RefundStatus);
                                if (!returnValue0)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    RetMsg = "确认退费失败！";
                                    return getReturnXmlStr("0", "", RetMsg, "");
                                }
                            }
                        }
                    }
                    // Reached only when every insert and reversal succeeded; this is the single
                    // ExecuteAll call, and every early return rolls back instead.
                    transfer.ExecuteAll();
                }
                catch (Exception e)
                {
                    // Rolls back whatever the inner block did, then rethrows so that the outer
                    // catch records the message.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw e;
                }
            }
            catch (Exception ex)
            {
                // Every thrown message, validation ones included, becomes RetMsg and is logged,
                // and returnValue stays empty.
                RetMsg = ex.Message;
                ErrorLog.AddErrorLog("LABService.svc.cs", ex.Message, "LabBll>LabInChargeRefundReq");
            }
            // The result is "1" only when no message was set. Early-return failures never reach
            // this line.
            returnResult = RetMsg == "" ? "1" : "0";
            return getReturnXmlStr(returnResult, returnValue, RetMsg, "");
        }
    }
}
