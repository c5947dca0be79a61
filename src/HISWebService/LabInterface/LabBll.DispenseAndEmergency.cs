/*
 * Writes the dispensing, registration and emergency green-channel records that the laboratory
 * interface asks for, and reports each outcome as an XML string. Each public method looks up the
 * operator's system user and copies that user's hospital and department into hisDataObj. It then
 * gets DAL and business objects bound to the class field transfer and works through its steps. It
 * calls transfer.ExecuteAll once every step has passed, and RollbackTran when a step throws inside
 * the try. The two dispense methods build a root element with IsSucce and MessageRes, while
 * registration and green-channel entry return through getReturnXmlStr. ProcessOrder is a helper
 * that moves outpatient orders and their prescriptions from one status to another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZYHISWebUtilTools;
using ZYHISBLLComm;
using ZYHISOutDTO;

using ZYHISDAL;
using ZYUtilTools;
using ZYHISModel;
using ZYHISBLLComm.Order;
using ZYHISDAL.Order;
using System.Data;
using System.Xml;
using ZYBLLSSFW.ZYHISBLLComm;
using ZYHISBLLAdmin;
using ZYHISBLLBilling;
using ZYBLLSSFW;
using ZYHISBLLComm.Admin;
using HISWebService.MZKS;
using ZYBLLSSFWDALMZYS;
using ZYHISDAL.Out;
using Newtonsoft.Json;
using HISWebService.CardPay;
using ZYHISBLLDRUG;
using ZYHISBLLHSZ;
using ZYHISDAL.Drug;
using ZYHISDAL.HSZ;
using ZYHISBLLBilling.Inpatient;
using System.Collections;
using ZYHISBLLComm.Out;
using ZYHISDAL.DICT;
using ZYHISDAL.COMM;

namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {

        #region  住院患者申请单

        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="busiCode"></param>
        /// <param name="patInHosIdStr"></param>
        /// <param name="inOrderIdStr"></param>
        /// <param name="userSysIdStr"></param>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string InsertDispenseInfoForZY(string busiCode, string patInHosIdStr, string inOrderIdStr
           , string userSysIdStr, string inValue)
        {
            // transfer is a class field: an existing one from an earlier call is reused, so every
            // DAL below works in that same transfer.
            if (transfer == null)
            {
                transfer = new Transfer();
            }
            SystemUserBL systemUserBl = new SystemUserBL(hisDataObj);

            XmlDocument inXmlDoc = new XmlDocument();


            // patInHosIdStr is a comma-separated list of patient in-hospital ids, for example
            // "1001,1002" for two patients; each token must parse as a decimal later.
            string[] orderList = patInHosIdStr.Split(',');
            string strUserSysId = userSysIdStr;
            string[] inOrderArray = inOrderIdStr.Split(',');
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            // This lookup runs before the try, so a missing user throws to the caller instead of
            // coming back as the False XML result.
            SystemUser sysUserModel = systemUserBl.GetSystemUserById(strUserSysId);
            if (sysUserModel == null)
            {
                throw new Exception("获取工作人员系统账号信息模型失败！");
            }

            // hisDataObj is rebuilt so that the operator's department, user id and hospital
            // replace any state left from an earlier call; the charge and order objects created
            // below read these values.
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = sysUserModel.DeptId;
            hisDataObj.UserSysId = sysUserModel.UserSysId;
            hisDataObj.HospitalId = sysUserModel.HospitalId;
            hisDataObj.SystemUser = sysUserModel;
            hisDataObj.WorkStationId = -1;

            // All DALs take the shared transfer, so their writes are finished together by
            // ExecuteAll or discarded together by RollbackTran.
            ZYHISDAL.ICreateSerial iCreateSerial = base.GetDALInstance<ZYHISDAL.ICreateSerial>(transfer);
            IInOrderDAL inOrderDAL = base.GetDALInstance<IInOrderDAL>(transfer);
            IDispenseDAL iDispense = base.GetDALInstance<IDispenseDAL>(transfer);

            FacePatComm faceInPat = new FacePatComm(transfer, hisDataObj);
            AbstractInOrderBL abInOrder = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);
            FaceChargeComm faceCharge = new FaceChargeComm(transfer, hisDataObj);
            IOrderTrackDAL orderTrackDAL = base.GetDALInstance<IOrderTrackDAL>(transfer);

            IList<decimal> inOrderList = new List<decimal>();

            // Ids are converted before the try, so a non-numeric token throws FormatException
            // straight to the caller.
            for (int i = 0; i < inOrderArray.Length; i++)
            {
                inOrderList.Add(Convert.ToDecimal(inOrderArray[i]));
            }

            IList<decimal> inPatList = new List<decimal>();
            for (int i = 0; i < orderList.Length; i++)
            {
                inPatList.Add(Convert.ToDecimal(orderList[i]));
            }

            string strInOrderIdList = "";
            StringBuilder outList = new StringBuilder();
            outList.Append("<root>");

            try
            {
                // The full order id list, for example "5,6,7", is kept in strAllInOrderIdList for
                // every patient's query, while strInOrderIdList is reassigned per patient further
                // down.
                strInOrderIdList = StringHelper.GetStrJoinFromList(inOrderList, ",");
                string strAllInOrderIdList = strInOrderIdList;
                foreach (decimal patInHos in inPatList)
                {
                    // A patient that cannot be found aborts the whole batch, which also rolls back
                    // the patients already processed in this call.
                    PatInHospital inPatModel = faceInPat.GetAllHosPatByHosId(patInHos);
                    if (inPatModel == null)
                    {
                        throw new Exception("获取患者信息失败！");
                    }

                    // Orders are read for this patient but filtered by the full id list, so ids
                    // belonging to other patients just don't match; a patient with no matching
                    // order aborts the batch.
                    IList<InOrder> tmpInOrderList = abInOrder.GetInOrderList(patInHos, strAllInOrderIdList);
                    if (tmpInOrderList.Count == 0)
                    {
                        throw new Exception("获取患者医嘱信息失败！");
                    }
                    // inOrderList is rebuilt from the orders actually returned, so the later
                    // status, tracking and dispense steps use only this patient's ids.
                    inOrderList = new List<decimal>();
                    foreach (InOrder inorder in tmpInOrderList)
                    {
                        inOrderList.Add(inorder.InOrderId);
                    }
                    IList<InBillRecord> inBillRecordList = new List<InBillRecord>();
                    string strNewInOrderIdList = "";
                    // Billing records are built for the execution of these orders, each is tagged
                    // InBillType 1, and AddInBillRecord then saves the list, which it takes by
                    // ref; a false return aborts.
                    inBillRecordList = abInOrder.CreateInBillRecordForExecCureOrder(tmpInOrderList, ref strNewInOrderIdList, "0");
                    foreach (InBillRecord billrecord in inBillRecordList)
                    {
                        billrecord.InBillType = 1;
                    }

                    if (!faceCharge.AddInBillRecord(ref inBillRecordList))
                    {
                        throw new Exception("写入费用记录失败！");
                    }
                    strInOrderIdList = StringHelper.GetStrJoinFromList(inOrderList, ",");

                    // Status and tracking changes apply only when PatInStatus is 1: the orders
                    // move to status 7 and get track code 111. Patients in any other status still
                    // get bills and dispense records.
                    if (inPatModel.PatInStatus == 1)
                    {
                        if (!abInOrder.ModiInOrderStatusForNurseExec(patInHos, strInOrderIdList, 7, -1, -1, 0, ""))
                        {
                            throw new Exception("更新医嘱状态失败！");
                        }

                        //增加 医嘱状态跟踪记录
                        if (!orderTrackDAL.InsertOrderTrackByInOrderIdStr(strInOrderIdList, 111, ""))
                        {
                            throw new Exception("写入医嘱跟踪记录失败！");
                        }
                    }

                    // The dataset pairs each order with its bill row; if it has no rows, the
                    // method throws "患者医嘱信息不对应" and everything rolls back.
                    DataSet dsExecList = inOrderDAL.SelectInOrderInBillDs(patInHos, strInOrderIdList);

                    if (dsExecList != null && dsExecList.Tables[0].Rows.Count > 0)
                    {
                        // One dispense header is written per patient. Its nurse department, order
                        // type and pharmacy come from the first row only, even when later rows
                        // differ.
                        DispenseMain dispenseMain = new DispenseMain();
                        dispenseMain.CreateTime = hisDataObj.DateTimeNow;
                        dispenseMain.DispenseClassId = 101; //药房类别
                        dispenseMain.DispenseCode = "";
                        // The new DispenseId comes from the "DISPENSE_ID" serial and is copied
                        // into every detail row below.
                        dispenseMain.DispenseId = iCreateSerial.GetNewSerial("DISPENSE_ID");
                        dispenseMain.DispenseStatus = 1; //配药状态为未配药
                        dispenseMain.HospitalId = hisDataObj.HospitalId;
                        dispenseMain.IsTaken = false;
                        dispenseMain.IsWard = false;
                        dispenseMain.NurseDeptId = dsExecList.Tables[0].Rows[0]["NURSE_DEPT_ID"].ToString();
                        dispenseMain.OperatorId = hisDataObj.UserSysId;
                        dispenseMain.OrderType = Convert.ToInt32(dsExecList.Tables[0].Rows[0]["ORDER_TYPE"]);
                        dispenseMain.PharmacyId = dsExecList.Tables[0].Rows[0]["EXE_DEPT_ID"].ToString();
                        dispenseMain.WardId = hisDataObj.DeptId;

                        if (iDispense.InsertDispenseMain(dispenseMain) <= 0)
                        {
                            throw new Exception("写入发药主信息记录时出错！");
                        }
                        // This reserves a pool of detail ids sized at the row count plus two, for
                        // example 5 ids for 3 rows; each detail takes one id through
                        // GetSerialBySerialsPool.
                        base.CreateGetSerialsPool("DISPENSE_DETAIL_ID", dsExecList.Tables[0].Rows.Count + 2, true);

                        DispenseDetail dispenseDetail;
                        foreach (DataRow dr in dsExecList.Tables[0].Rows)
                        {
                            dispenseDetail = new DispenseDetail();
                            dispenseDetail.CreateTime = hisDataObj.DateTimeNow;
                            dispenseDetail.DispenseClassId = 101; //药房
                            dispenseDetail.DispenseId = dispenseMain.DispenseId;
                            dispenseDetail.DispenseDetailId = base.GetSerialBySerialsPool("DISPENSE_DETAIL_ID");
                            dispenseDetail.OrderType = Convert.ToInt32(dr["ORDER_TYPE"]);
                            dispenseDetail.OrderMainId = Convert.ToDecimal(dr["ORDER_MAIN_ID"]);
                            // InPatId comes from the patient model, while PatInHosId is the id
                            // from the input list.
                            dispenseDetail.InPatId = inPatModel.InPatId;
                            dispenseDetail.DrugName = dr["ORDER_NAME"].ToString();
                            dispenseDetail.DrugCode = "";
                            dispenseDetail.DrugSpec = "";
                            // Numeric columns go through ToString before Convert.ToDecimal, so a
                            // DBNull becomes "" and throws FormatException, which rolls back the
                            // batch.
                            dispenseDetail.InBillId = Convert.ToDecimal(dr["IN_BILL_ID"].ToString());
                            dispenseDetail.InOrderId = Convert.ToDecimal(dr["IN_ORDER_ID"].ToString());
                            dispenseDetail.IsPrint = false;
                            dispenseDetail.PackageSpec = dr["SPEC"].ToString();
                            dispenseDetail.PackageUnit = -1;
                            dispenseDetail.PackageUnitName = dr["GET_UNIT"].ToString();
                            dispenseDetail.PatInHosId = patInHos;
                            dispenseDetail.Price = Convert.ToDecimal(dr["PRICE"].ToString());
                            dispenseDetail.Quantity = Convert.ToDecimal(dr["GET_QUANTITY"].ToString());
                            dispenseDetail.ReqTime = hisDataObj.DateTimeNow;
                            dispenseDetail.DrugChargeId = -1;

                            if (iDispense.InsertDispenseDetail(dispenseDetail) <= 0)
                            {
                                throw new Exception("写入发药明细信息记录时出错！");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("患者医嘱信息不对应！");
                    }
                };
                // ExecuteAll runs only after every patient has been processed, so the call saves
                // all patients' bills and dispense records or none of them.
                transfer.ExecuteAll();
                outList.Append("<IsSucce>True</IsSucce>");
                outList.Append("<MessageRes>" + "" + "</MessageRes>");
            }
            catch (Exception ex)
            {
                // On failure the transfer is marked unsuccessful and rolled back, and the
                // exception text is put in MessageRes.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();

                outList.Append("<IsSucce>False</IsSucce>");
                outList.Append("<MessageRes>" + ex.Message + "</MessageRes>");
            }

            // A successful call returns
            // "<root><IsSucce>True</IsSucce><MessageRes></MessageRes></root>".
            outList.Append("</root>");
            return outList.ToString();
        }

        #endregion

        #region  门诊患者申请单

        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="busiCode"></param>
        /// <param name="outPatIdStr">患者id串</param>
        /// <param name="outOrderIdStr"></param>
        /// <param name="userSysIdStr"></param>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string InsertDispenseInfoForMZ(string busiCode, string outPatIdStr, string outOrderIdStr
           , string userSysIdStr, string inValue)
        {
            // As in the inpatient method, an existing transfer field is reused.
            if (transfer == null)
            {
                transfer = new Transfer();
            }
            //获取用户信息

            SystemUserBL systemUserBl = new SystemUserBL(hisDataObj);
            // The user lookup runs before the try and uses hisDataObj as it stands before the
            // rebuild below; a missing user throws to the caller.
            SystemUser sysUserModel = systemUserBl.GetSystemUserById(userSysIdStr);

            if (sysUserModel == null)
            {
                throw new Exception("获取工作人员系统账号信息模型失败！");
            }

            // hisDataObj is rebuilt from the operator, so the pharmacy and sender set on paramOut
            // below are the operator's department and user id.
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = sysUserModel.DeptId;
            hisDataObj.UserSysId = sysUserModel.UserSysId;
            hisDataObj.HospitalId = sysUserModel.HospitalId;
            hisDataObj.SystemUser = sysUserModel;
            hisDataObj.WorkStationId = -1;

            // These DALs and the send-drug business object are bound to the same transfer that
            // ExecuteAll or RollbackTran finishes.
            IOutOrderDAL outOrderDAL = base.GetDALInstance<IOutOrderDAL>(transfer);
            IPharmacyOutReqDAL pharmacyOutReqDAL = base.GetDALInstance<IPharmacyOutReqDAL>(transfer);
            IOutOrderChargeTmpDAL outOrderChargeTmpDAL = base.GetDALInstance<IOutOrderChargeTmpDAL>(transfer);
            AbstractSendDrugForOutPatBL sendDrugForOutPatBL = ClassFactoryForSendAndRefund.GetSendDrugForOutPatBL(transfer, hisDataObj);

            StringBuilder outList = new StringBuilder();
            CradPayResult outResult = new CradPayResult();//卡支付结果
            string outSendId = "";//发送号

            outList.Append("<root>");
            try
            {
                ServiceCardPay card = new ServiceCardPay();
                IList<decimal> outPatList = new List<decimal>();
                IList<decimal> outOrderList = new List<decimal>();
                IList<decimal> outOrderList2 = new List<decimal>();
                IList<OutOrders> outOrdersList = new List<OutOrders>();
                IList<decimal> autoIdStrList = new List<decimal>();
                IList<OutOrderChargeTmp> outOrderChargeTmpList = new List<OutOrderChargeTmp>();

                // outPatIdStr is split on commas; a non-numeric token throws inside the try and
                // returns the False XML.
                string[] array = outPatIdStr.Split(',');
                for (int i = 0; i < array.Length; i++)
                {
                    outPatList.Add(Convert.ToDecimal(array[i]));
                }
                if (outPatList.Count > 0)
                {
                    ParamSendDrugOut paramOut;
                    // For each patient this gathers order ids, then the AutoIds of those orders'
                    // temporary charge rows, and fills a ParamSendDrugOut for that patient.
                    foreach (decimal opid in outPatList)
                    {
                        foreach (OutOrders oi in outOrdersList)
                        {
                            outOrderList.Add(Convert.ToDecimal(oi.OutOrderId));
                            // Orders in status 3 are still added to outOrderList but are left out
                            // of outOrderList2, which drives the charge lookup.
                            if (oi.OrderStatus != 3)
                                outOrderList2.Add(Convert.ToDecimal(oi.OutOrderId));

                        }
                        foreach (decimal oi in outOrderList2)
                        {
                            outOrderChargeTmpList = outOrderChargeTmpDAL.SelectOutOrderChargeTmpsByOrderId(oi);
                        }

                        foreach (OutOrderChargeTmp tmp in outOrderChargeTmpList)
                        {
                            autoIdStrList.Add(tmp.AutoId);
                        }

                        // The pharmacy is the operator's department, the sender is the operator
                        // and OutPatId is the current patient id.
                        paramOut = new ParamSendDrugOut();
                        paramOut.PharmacyId = hisDataObj.DeptId;
                        paramOut.SenderId = hisDataObj.UserSysId;
                        paramOut.OutPatId = opid;
                        paramOut.QueryType = 2; //按患者申请单
                        paramOut.AutoId = autoIdStrList;
                    }

                };

                // Success output has the same root, IsSucce and MessageRes shape as the inpatient
                // method.
                transfer.ExecuteAll();
                outList.Append("<IsSucce>True</IsSucce>");
                outList.Append("<MessageRes>" + "" + "</MessageRes>");
            }
            catch (Exception ex)
            {
                // Any exception inside the try rolls back the transfer and returns IsSucce False
                // with the exception text.
                transfer.RollbackTran();

                outList.Append("<IsSucce>False</IsSucce>");
                outList.Append("<MessageRes>" + ex.Message + "</MessageRes>");
            }

            outList.Append("</root>");
            return outList.ToString();
        }

        /// <summary>
        /// Moves each request's outpatient order from oldStatus to OutOrderStatusa (5 unless
        /// given), then sets the prescription info for those orders to the same status, all inside
        /// the shared transfer.
        /// </summary>
        protected void ProcessOrder(IList<PharmacyOutReq> list, int oldStatus, int OutOrderStatusa = 5)
        {
            string strOutOrderIds = "";
            IOutOrderDAL outOrderDal = base.GetDALInstance<IOutOrderDAL>(transfer);
            foreach (PharmacyOutReq outReqModel in list)
            {
                // Each order is updated from oldStatus to the new status with the current time; a
                // false return throws and names the request's OutRecordId.
                if (!outOrderDal.UpdateOutOrderForExec(outReqModel.OrderId,
                hisDataObj.DateTimeNow,
                oldStatus, OutOrderStatusa))
                {
                    throw new Exception("更新医嘱状态时出错{OutRecordId:" + outReqModel.OutRecordId.ToString() + "}");
                }
                // Order ids build up with a trailing comma, for example orders 11 and 12 give
                // "11,12,".
                strOutOrderIds = strOutOrderIds + outReqModel.OrderId.ToString() + ",";
            }
            // Dropping the last character turns "11,12," into "11,12". An empty list leaves "",
            // and Substring(0, -1) then throws ArgumentOutOfRangeException, so at least one
            // request is needed.
            strOutOrderIds = strOutOrderIds.Substring(0, strOutOrderIds.Length - 1);
            IOutPrescriptionInfoDAL outPrescriptionInfoDAL = base.GetDALInstance<IOutPrescriptionInfoDAL>(transfer);
            // One call moves the prescription info for all listed orders to OutOrderStatusa; a
            // false return throws with the id list.
            if (!outPrescriptionInfoDAL.UpdateOutPrescriptionInfoStatusByOrderId(strOutOrderIds, OutOrderStatusa))
            {
                throw new Exception("更新处方状态时出错{strOutOrderIds:" + strOutOrderIds + "}");
            }
        }
        #endregion

        #region 挂号

        /// <summary>
        /// 挂号
        /// </summary>
        /// <param name="patId">患者Id</param>
        /// <param name="operatorId">操作员系统账号Id</param>
        /// <param name="deptId">操作员科室Id</param>
        /// <param name="InValue">挂号参数Xml</param>
        /// <returns></returns>
        public string AddRegistrEmergency(string patId, string operatorId, string deptId, string InValue)
        {
            // These locals hold the defaults used when InValue lacks a field: IsFirst true,
            // IsCharge false, RegisterSource empty (stored as 1 later), and IsNeedCharge empty
            // until it is parsed.
            string IsSuccess = "0";             //调用是否成功
            string outXmlStr = "";              //返回串
            string msg = "";                    //提示信息
            string RegisterSource = "";         //挂号来源
            string outParam = "";               //返回参数  
            string outResult = "";              //返回参数  
            List<decimal> cardPaymentIDList = new List<decimal>(); //收费ID  
            string OutputString = "";
            string RegisterClassId = "";
            string DocId = "";
            int OutEmrClassId = 0;
            string OutEmrCode = "";
            decimal EmrCharge = 0;
            bool IsFirst = true;
            decimal InvoiceId = 0;
            bool IsCharge = false;
            string IsNeedCharge = "";
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            DateTime nowTime = hisDataObj.DateTimeNow;
            // The serial generator is obtained without the transfer argument, unlike the DALs
            // created later.
            ZYHISDAL.ICreateSerial iCreateSerial = base.GetDALInstance<ZYHISDAL.ICreateSerial>();
            RegisterInfo registerInfo = new RegisterInfo();

            // Each call starts a new transfer, which replaces the class field used by the other
            // methods.
            transfer = new Transfer();

            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // UserSysId is set before the lookup; hospital and department are copied only
                // after the account proves valid.
                hisDataObj.UserSysId = operatorId;
                SystemUser sysUserM = GetSysUser(operatorId);
                if (sysUserM == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                // An invalidated account is rejected through the catch, which rolls back and
                // returns IsSuccess "0".
                if (sysUserM.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                hisDataObj.HospitalId = sysUserM.HospitalId;
                hisDataObj.DeptId = sysUserM.DeptId;
                //门诊挂号费处理
                IRegisterDAL iRegistDAL = base.GetDALInstance<IRegisterDAL>(transfer);

                // Every field below overrides its default only when the data node exists and its
                // value is not empty.
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(InValue);
                    if (GetXmlNode(xmlDoc, "data", "OutEmrClassId") != null && GetXmlNodeValue(xmlDoc, "data", "OutEmrClassId") != "")
                    {
                        OutEmrClassId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "OutEmrClassId"));
                    }
                    if (GetXmlNode(xmlDoc, "data", "OutEmrCode") != null && GetXmlNodeValue(xmlDoc, "data", "OutEmrCode") != "")
                    {
                        OutEmrCode = GetXmlNodeValue(xmlDoc, "data", "OutEmrCode");
                    }

                    if (GetXmlNode(xmlDoc, "data", "EmrCharge") != null && GetXmlNodeValue(xmlDoc, "data", "EmrCharge") != "")
                    {
                        EmrCharge = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "EmrCharge"));
                    }
                    if (GetXmlNode(xmlDoc, "data", "IsFirst") != null && GetXmlNodeValue(xmlDoc, "data", "IsFirst") != "")
                    {
                        // Only "1" means true; any other non-empty value makes IsFirst false.
                        IsFirst = GetXmlNodeValue(xmlDoc, "data", "IsFirst") == "1" ? true : false;
                    }
                    if (GetXmlNode(xmlDoc, "data", "InvoiceId") != null && GetXmlNodeValue(xmlDoc, "data", "InvoiceId") != "")
                    {
                        InvoiceId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "InvoiceId"));
                    }
                    if (GetXmlNode(xmlDoc, "data", "IsCharge") != null && GetXmlNodeValue(xmlDoc, "data", "IsCharge") != "")
                    {
                        // IsCharge follows the same rule: "1" is true and any other non-empty
                        // value is false.
                        IsCharge = GetXmlNodeValue(xmlDoc, "data", "IsCharge") == "1" ? true : false;
                    }

                    if (GetXmlNode(xmlDoc, "data", "RegisterSource") != null && GetXmlNodeValue(xmlDoc, "data", "RegisterSource") != "")
                    {
                        RegisterSource = GetXmlNodeValue(xmlDoc, "data", "RegisterSource");
                    }

                    if (GetXmlNode(xmlDoc, "data", "DocId") != null && GetXmlNodeValue(xmlDoc, "data", "DocId") != "")
                    {
                        DocId = GetXmlNodeValue(xmlDoc, "data", "DocId");
                    }
                    if (GetXmlNode(xmlDoc, "data", "RegisterClassId") != null && GetXmlNodeValue(xmlDoc, "data", "RegisterClassId") != "")
                    {
                        RegisterClassId = GetXmlNodeValue(xmlDoc, "data", "RegisterClassId");
                    }

                    // IsNeedCharge is read directly when given, and otherwise derived from
                    // IsCharge. For example, IsCharge "1" with no IsNeedCharge gives "1". When
                    // InValue is empty it stays "".
                    if (GetXmlNode(xmlDoc, "data", "IsNeedCharge") != null && GetXmlNodeValue(xmlDoc, "data", "IsNeedCharge") != "")
                    {
                        IsNeedCharge = GetXmlNodeValue(xmlDoc, "data", "IsNeedCharge");
                    }
                    else
                    {
                        if (IsCharge) { IsNeedCharge = "1"; }
                        else { IsNeedCharge = "0"; }
                    }
                }

                IRegisterDAL registerDAL = base.GetDALInstance<IRegisterDAL>(transfer);
                // The new RegisterId is used again later for the fee rows and for card payment.
                registerInfo.RegisterId = iCreateSerial.GetNewSerial("REGISTER_ID");
                registerInfo.OutPatId = Convert.ToDecimal(patId);
                registerInfo.RegisterTime = nowTime;
                // An empty deptId falls back to the operator's own department.
                if (string.IsNullOrEmpty(deptId))
                {
                    registerInfo.DeptId = sysUserM.DeptId;
                }
                else
                {
                    registerInfo.DeptId = deptId;
                }
                registerInfo.DocId = DocId;
                // An empty RegisterClassId makes Convert.ToInt32 throw FormatException, which
                // rolls back and returns failure, so the field is required in practice.
                registerInfo.RegisterClassId = Convert.ToInt32(RegisterClassId);
                registerInfo.OutEmrClassId = OutEmrClassId;
                registerInfo.OperatorId = sysUserM.UserSysId;
                registerInfo.OperatorDeptId = sysUserM.DeptId;
                registerInfo.OutEmrCode = OutEmrCode;
                registerInfo.EmrCharge = EmrCharge;
                registerInfo.IsFirst = IsFirst;
                registerInfo.InvoiceId = InvoiceId;
                registerInfo.IsInvalid = false;
                registerInfo.RegisterTypeId = 1;
                registerInfo.HospitalId = sysUserM.HospitalId;
                registerInfo.RegisterStatus = 0;
                // A missing RegisterSource is stored as 1.
                registerInfo.RegisterSource = Convert.ToInt32(RegisterSource == "" ? "1" : RegisterSource);
                registerInfo.TallyTime = hisDataObj.DateTimeNow;
                registerInfo.IsCharge = IsCharge;

                // When IsNeedCharge is "0" the registration is stored with IsCharge true, while
                // the local IsCharge keeps its parsed value for the fee check below.
                if (IsNeedCharge == "0")
                {
                    registerInfo.IsCharge = true;
                }

                // An insert failure rolls back and returns "0" at once, without writing to the
                // error log.
                if (!iRegistDAL.InsertRegister(registerInfo))
                {
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    return getReturnXmlStr("0", "", "挂号信息表写入失败！", "");
                }

                // IsSuccess becomes "1" here; any later exception is reset to "0" by the catch.
                IsSuccess = "1";

                //判断是否有挂号费 收取挂号费
                if (Convert.ToInt32(IsCharge) == 1 && IsNeedCharge == "1")
                {
                    IRegisterClassDAL registerClassDAL = base.GetDALInstance<IRegisterClassDAL>(transfer);
                    IChargePriceDAL chargePriceDAL = base.GetDALInstance<IChargePriceDAL>(transfer);
                    IOutPatDAL outPatDAL = base.GetDALInstance<IOutPatDAL>(transfer);
                    FaceOutFee faceOutFee = new FaceOutFee(hisDataObj);

                    IList<OutOrderChargeTmp> OutOrderChargeTmpList = new List<OutOrderChargeTmp>();
                    // The dictionary maps charge id to price for this registration class and
                    // first-visit flag.
                    IDictionary<decimal, decimal> chargeDictionary = registerClassDAL.SelectRCChargeByRCID(
                       Convert.ToInt32(RegisterClassId), IsFirst);  //费用ID PRICE

                    OutPAT outPatModel = outPatDAL.SelectOutPatByOPID(registerInfo.OutPatId);

                    // An empty fee configuration throws Exception("True"), so the catch rolls back
                    // the registration and returns IsSuccess "0" with message "True".
                    if (chargeDictionary.Count > 0)
                    {
                        foreach (KeyValuePair<decimal, decimal> keyValue in chargeDictionary)
                        {
                            // Each configured charge id is looked up for its name, unit, spec,
                            // type and super flag.
                            ChargePrice chargePrice = chargePriceDAL.SelectChargePriceById(keyValue.Key);


                            // The fee-item object is filled only so that it can produce the model
                            // passed to the preferential price calculation.
                            OutCollectFeeItemBL collectFeeItemBL = new OutCollectFeeItemBL(transfer, hisDataObj);
                            collectFeeItemBL.BillingDeptId = sysUserM.DeptId;
                            collectFeeItemBL.ChargeClassId = outPatModel.ChargeClassId;
                            collectFeeItemBL.DocSysId = DocId;
                            collectFeeItemBL.ExeDepId = sysUserM.DeptId;
                            collectFeeItemBL.isMed = false;
                            collectFeeItemBL.ItemId = chargePrice.ChargeId;
                            collectFeeItemBL.ItemName = chargePrice.ChargeName;
                            collectFeeItemBL.OperatorId = hisDataObj.UserSysId;
                            collectFeeItemBL.PatId = outPatModel.OutPatId;
                            collectFeeItemBL.PrescribeId = "-1";
                            collectFeeItemBL.Price = keyValue.Value;//挂号费
                            collectFeeItemBL.Quantity = 1;
                            collectFeeItemBL.WorkstationId = hisDataObj.WorkStationId;
                            collectFeeItemBL.PatTypeId = outPatModel.PatTypeId;
                            collectFeeItemBL.AutoId = -1;


                            FacePrefer facePrefer = new FacePrefer(transfer, hisDataObj);

                            PreferentialSingleItemModel preferentialModel = collectFeeItemBL.GetPreferentialSingleItemModel();
                            // The preferential result supplies Amount, TotalPreferAmount,
                            // GetAmount and PreferAmount1 to PreferAmount3 for the charge row,
                            // while Price keeps the configured fee.
                            PreferentialReturnValue preferentialRV = facePrefer.GetSinglePreferentialPrice(preferentialModel, 1);
                            // RegisterId and IsRegisterCharge true tie this temporary charge row
                            // to the new registration; it carries no order, so OrderId is 0 and
                            // OrderMainId is -1.
                            OutOrderChargeTmp chargeTmpModel = new OutOrderChargeTmp()
                            {
                                PatId = outPatModel.OutPatId,
                                CardId = outPatModel.OutCardId,
                                RegisterId = registerInfo.RegisterId,
                                OrderMainId = -1,
                                IsExec = false,
                                OrderId = 0,
                                OrderNo = -1,
                                DocSysId = DocId,
                                BillDeptId = sysUserM.DeptId,
                                ExeDeptId = sysUserM.DeptId,
                                Quantity = 1,
                                Unit = chargePrice.MeasureUnitName,
                                Price = keyValue.Value,   //挂号费
                                ChargeId = keyValue.Key,
                                Amount = preferentialRV.Amount,
                                PreferentialAmount = preferentialRV.TotalPreferAmount,
                                MedInsuranceAmount = 0,
                                GetAmount = preferentialRV.GetAmount,
                                Spec = chargePrice.Spec,
                                Dose = 0,
                                DoseUnit = "",
                                UsageId = -1,
                                FrequencyId = -1,
                                ChargeType = chargePrice.ChargeType,
                                IsInvalid = false,
                                CreateTime = hisDataObj.DateTimeNow,
                                HospitalId = hisDataObj.HospitalId,
                                IsGroup = false,
                                GroupAmount = 1,
                                IsStore = false,
                                IsDoc = true,
                                OperatorId = hisDataObj.UserSysId,
                                Col1 = "",
                                Col2 = "",
                                Id1 = -1,
                                Id2 = -2,
                                PresCode = "",
                                ChargeClassId = outPatModel.ChargeClassId,
                                HisUseId = "",
                                SelfBurdenRatio = 1,
                                IsSuper = chargePrice.IsSuper,
                                ParentChargePriceId = chargePrice.ChargeId,
                                PreferAmount1 = preferentialRV.PreferAmount1,
                                PreferAmount2 = preferentialRV.PreferAmount2,
                                PreferAmount3 = preferentialRV.PreferAmount3,
                                IsRegisterCharge = true,
                                PatTypeId = outPatModel.PatTypeId,
                                OrderSource = -1
                            };

                            OutOrderChargeTmpList.Add(chargeTmpModel);
                            // A failed save throws, which also rolls back the registration. After
                            // a saved row OutputString becomes "ok" and is returned as Success.
                            bool IsSaveSuccess = faceOutFee.SaveOutOrderChargeTmp(chargeTmpModel);
                            if (!IsSaveSuccess)
                            {
                                throw new Exception("写入挂号费失败！");
                            }
                            else
                            {
                                OutputString = "ok";
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("True");
                    }
                }



                // Card payment runs only when the HISCardPayment setting is "1"; an empty setting
                // counts as "0".
                string cardPymentFlag = ConfigContent.GetConfigValue("HISCardPayment");
                if (cardPymentFlag == "") { cardPymentFlag = "0"; }
                if (cardPymentFlag == "1")//是否启用卡支付
                {
                    try
                    {
                        AbstractOutPrescription abstractOutPrescription
                            = new OutPrescriptionBL(transfer, hisDataObj);
                        // CardPayRegisterCharge returns the payment ids, which are joined with a
                        // trailing comma; for example 501 and 502 give "501,502,".
                        abstractOutPrescription.CardPayRegisterCharge(Convert.ToDecimal(patId),
                            Convert.ToDecimal(registerInfo.RegisterId), out cardPaymentIDList);

                        foreach (decimal item in cardPaymentIDList)
                        {
                            outResult += item.ToString() + ",";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Card payment errors are only appended to msg: they don't roll back or
                        // change IsSuccess, so the registration and fees are still saved.
                        msg += ex.Message.ToString();
                    }
                }

                // The result carries the new RegisterId, the card payment ids as InvoiceDetailId,
                // and Success "ok" or "".
                outXmlStr = "<result>" +
                                    "<RegisterId>" + registerInfo.RegisterId + "</RegisterId>" +
                                    "<InvoiceDetailId>" + outResult + "</InvoiceDetailId>" +
                                    "<Success>" + OutputString + "</Success>" +
                                "</result>";
            }
            catch (Exception ex)
            {
                // Any failure in the try returns "0" with the exception text after rollback and an
                // error-log entry.
                IsSuccess = "0";
                msg = ex.Message;
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                ErrorLog.AddErrorLog("LABService.svc.cs", ex.Message, "LabBll.cs>AddRegistrEmergency");
                return getReturnXmlStr(IsSuccess, outXmlStr, msg, "");
            }

            // ExecuteAll is reached only on the path where nothing in the try threw.
            transfer.ExecuteAll();
            return getReturnXmlStr(IsSuccess, outXmlStr, msg, "");
        }

        /// <summary>
        /// 写入急诊绿色通道患者信息
        /// </summary>
        /// <param name="OperatorId"></param>
        /// <param name="outpatid"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string InsertEmergencyCentral(string OperatorId, string outpatid, string InValue)
        {
            // Defaults used when InValue lacks a field: Flagsettle 2, validitytime the current
            // time, and empty strings for the rest.
            string IsSuccess = "0";     //调用是否成功
            string outXmlStr = "";      //返回串
            string msg = "";            //提示信息
            var Flagsettle = 2;
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            var ModifyTime = hisDataObj.DateTimeNow;

            string RegisterId = "";
            string Greenchannelstatus = "";
            string Centralstatus = "";
            DateTime validitytime = ModifyTime;
            string Standby = "";
            string Extension = "";

            // A new transfer is created for each call, replacing the class field.
            transfer = new Transfer();
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The operator checks match the registration method: a missing or invalidated
                // account returns IsSuccess "0" through the catch.
                hisDataObj.UserSysId = OperatorId;
                SystemUser sysUserM = GetSysUser(OperatorId);
                if (sysUserM == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUserM.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = sysUserM.HospitalId;
                hisDataObj.DeptId = sysUserM.DeptId;

                // Each field overrides its default only when the data node is present and not
                // empty.
                if (!string.IsNullOrEmpty(InValue))//入参不为空时 给参数赋值
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(InValue);//加载XML
                    if (GetXmlNode(xmlDoc, "data", "RegisterId") != null && GetXmlNodeValue(xmlDoc, "data", "RegisterId") != "")
                    {
                        RegisterId = GetXmlNodeValue(xmlDoc, "data", "RegisterId");
                    }
                    if (GetXmlNode(xmlDoc, "data", "Greenchannelstatus") != null && GetXmlNodeValue(xmlDoc, "data", "Greenchannelstatus") != "")
                    {
                        Greenchannelstatus = GetXmlNodeValue(xmlDoc, "data", "Greenchannelstatus");
                    }

                    if (GetXmlNode(xmlDoc, "data", "Centralstatus") != null && GetXmlNodeValue(xmlDoc, "data", "Centralstatus") != "")
                    {
                        Centralstatus = GetXmlNodeValue(xmlDoc, "data", "Centralstatus");
                    }

                    if (GetXmlNode(xmlDoc, "data", "validitytime") != null && GetXmlNodeValue(xmlDoc, "data", "validitytime") != "")
                    {
                        // A validitytime that Convert.ToDateTime cannot parse throws, and the
                        // catch returns failure.
                        validitytime = Convert.ToDateTime(GetXmlNodeValue(xmlDoc, "data", "validitytime"));
                    }

                    if (GetXmlNode(xmlDoc, "data", "Standby") != null && GetXmlNodeValue(xmlDoc, "data", "Standby") != "")
                    {
                        Standby = GetXmlNodeValue(xmlDoc, "data", "Standby");
                    }

                    if (GetXmlNode(xmlDoc, "data", "Extension") != null && GetXmlNodeValue(xmlDoc, "data", "Extension") != "")
                    {
                        Extension = GetXmlNodeValue(xmlDoc, "data", "Extension");
                    }
                    if (GetXmlNode(xmlDoc, "data", "Flagsettle") != null && GetXmlNodeValue(xmlDoc, "data", "Flagsettle") != "")
                    {
                        // A non-numeric Flagsettle throws FormatException and ends the same way.
                        Flagsettle = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "Flagsettle"));
                    }
                }

                //写入急诊绿色通道信息
                IOutPatDAL outPatDAL = base.GetDALInstance<IOutPatDAL>(transfer);
                // CreateTime and ModifyTime both get the same moment; a non-numeric outpatid
                // throws while this object is built.
                ZYHISModel.OUT.GreenChannelCenter GreenChannelCenterMoudle = new ZYHISModel.OUT.GreenChannelCenter()
                {
                    Outpatid = Convert.ToDecimal(outpatid),
                    RegisterId = RegisterId,
                    GreenChannelStatus = Greenchannelstatus,
                    CentralStatus = Centralstatus,
                    ValidityTime = validitytime,
                    OperatorId = hisDataObj.UserSysId,
                    OperatorDeptId = hisDataObj.DeptId,
                    CreateTime = ModifyTime,
                    ModifyTime = ModifyTime,
                    Standby = Standby,
                    Extension = Extension,
                    Flagsettle= Flagsettle
                };

                // A false insert rolls back and returns "0" with "-1" as the output string, unlike
                // the catch, which returns an empty one.
                var flag = outPatDAL.InsertEmergencyCentral(GreenChannelCenterMoudle);
                if (!flag)
                {
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    msg = "写入急诊绿色通道患者表失败！";
                    return getReturnXmlStr("0", "-1", msg, "");
                }

            }
            catch (Exception ex)
            {
                IsSuccess = "0";
                msg = ex.Message;
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                ErrorLog.AddErrorLog("LABService.svc.cs", ex.Message, "LabBll.cs>InsertEmergencyCentral");
                return getReturnXmlStr(IsSuccess, outXmlStr, msg, "");
            }

            // msg is set only on the paths that have already returned, so reaching this point
            // gives IsSuccess "1".
            transfer.ExecuteAll();
            IsSuccess = msg == "" ? "1" : "0";
            return getReturnXmlStr(IsSuccess, outXmlStr, msg, "");
        }

        #endregion
    }
}
