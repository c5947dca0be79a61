/*
 * Business logic for the lab interface, in four parts. One part records an outpatient registration
 * together with the matching doctor-visit record, reading optional values from an XML string.
 * Another posts a single charge for an inpatient stay without an order, a third maps a sex name to
 * its dictionary id, and the fourth dispenses drugs for an inpatient's pending requests. The first
 * two fill the shared hisDataObj (operator, hospital, department) themselves and report through
 * getReturnXmlStr with flag "1" or "0". SendDrugForPatInHos instead uses the class's transfer and
 * hisDataObj as the caller left them and throws on any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Xml;

using ZYUtilTools;
using OBLALINModel = ZYHISModel;
using ZYHISBLLComm;
using ZYHISBLLComm.Order;
using ZYHISDAL.Order;
using ZYHISDAL;
using ZYHISDAL.In;
using ZYHISDAL.DICT;
using ZYHISModel;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// 功    能：体检系统
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        #region 添加挂号信息和就诊信息 AddRegistrationAndDocRegister

        /// <summary>
        /// 添加挂号信息和就诊信息
        /// </summary>
        /// <param name="patId">门诊病人Id</param>
        /// <param name="docId">医生Id</param>
        /// <param name="deptId">科室Id</param>
        /// <param name="InValue">外部传入参数组合成的XML字符串</param> 
        /// <returns>返回XML</returns>
        public string AddRegistrationAndDocRegister(string patId, string docId, string deptId, string InValue)
        {
            //返回标识(0代表失败，1代表成功)
            string returnMessage = "0";
            //返回说明
            string message = "";
            //输出的返回xml数据信息
            string xmloutstr = "";
            // These values default to 0, empty or false and are replaced only when the matching
            // child of the data element in InValue is present and not empty.
            int outEmrClassId = 0;//外部就诊科类别
            string outEmrCode = ""; //本次门诊号
            decimal emrCharge = 0;//诊金
            bool isFirst = false; //是否首诊
            decimal invoiceId = 0;//票据号
            decimal docRegisterId = 0;//门诊就诊记录序号
            OBLALINModel.RegisterInfo register = new OBLALINModel.RegisterInfo();
            // tran is also stored in the class field transfer, so the register DAL obtained with
            // transfer below writes inside the same transaction that tran later rolls back or
            // executes.
            Transfer tran = new Transfer();//事务
            transfer = tran;
            // This serial generator is only used to draw the new REGISTER_ID.
            ZYHISDAL.ICreateSerial idal = this.GetDALInstance<ZYHISDAL.ICreateSerial>();
            bool isCharge = false;
            OBLALINModel.OutPAT outpat = null;
            //初始化病人处理类
            ZYHISBLLComm.FacePatComm pb = new ZYHISBLLComm.FacePatComm(hisDataObj);
            try
            {
                // When no HISDataObj is set on this instance, one is built for the current
                // database; its DateTimeNow gives the default register time.
                if (hisDataObj == null)
                {
                    hisDataObj = new OBLALINModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                DateTime registerTime = hisDataObj.DateTimeNow;
                // The doctor id also serves as the operator account: the system user is looked up
                // by docId, and its department and hospital are used for the operator fields.
                hisDataObj.UserSysId = docId;
                
                OBLALINModel.SystemUser sysUser = GetSysUser(docId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                hisDataObj.HospitalId = sysUser.HospitalId;
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // patId must be numeric text; otherwise Convert.ToDecimal throws, and the outer
                // catch rolls back, logs and returns flag "0" with the exception message.
                outpat = pb.GetSingleOutPATById(Convert.ToDecimal(patId));
                if (outpat == null)
                {
                    throw new Exception("获取病人信息模型失败！");
                }
                ZYHISBLLComm.Out.DocRegisterBLL doclocalBLL = new ZYHISBLLComm.Out.DocRegisterBLL(hisDataObj);
                try
                {
                    if (!string.IsNullOrEmpty(InValue))
                    {
                        XmlDocument xdoc = new XmlDocument(); //xml包装类
                        // With no resolver, LoadXml does not fetch external DTDs or entities
                        // referenced by the input.
                        xdoc.XmlResolver = null;
                        xdoc.LoadXml(InValue);
                        if (GetXmlNode(xdoc, "data", "OutEmrClassId") != null && GetXmlNodeValue(xdoc, "data", "OutEmrClassId") != "")
                        {
                            // Non-numeric text here throws inside the inner try, which rolls back
                            // and returns "0".
                            outEmrClassId = Convert.ToInt32(GetXmlNodeValue(xdoc, "data", "OutEmrClassId"));
                        }
                        if (GetXmlNode(xdoc, "data", "OutEmrCode") != null && GetXmlNodeValue(xdoc, "data", "OutEmrCode") != "")
                        {
                            outEmrCode = GetXmlNodeValue(xdoc, "data", "OutEmrCode");
                        }
                        if (GetXmlNode(xdoc, "data", "EmrCharge") != null && GetXmlNodeValue(xdoc, "data", "EmrCharge") != "")
                        {
                            emrCharge = Convert.ToDecimal(GetXmlNodeValue(xdoc, "data", "EmrCharge"));
                        }
                        if (GetXmlNode(xdoc, "data", "IsFirst") != null && GetXmlNodeValue(xdoc, "data", "IsFirst") != "")
                        {
                            // Only the exact text "1" gives true; "0", "true" or any other text
                            // gives false. The same holds for IsCharge below.
                            isFirst = GetXmlNodeValue(xdoc, "data", "IsFirst") == "1" ? true : false;
                        }
                        if (GetXmlNode(xdoc, "data", "InvoiceId") != null && GetXmlNodeValue(xdoc, "data", "InvoiceId") != "")
                        {
                            invoiceId = Convert.ToDecimal(GetXmlNodeValue(xdoc, "data", "InvoiceId"));
                        }
                        if (GetXmlNode(xdoc, "data", "RegisterTime") != null && GetXmlNodeValue(xdoc, "data", "RegisterTime") != "")
                        {
                            // A RegisterTime from the XML replaces server time and is also used as
                            // the doctor-visit CreateTime.
                            registerTime = Convert.ToDateTime(GetXmlNodeValue(xdoc, "data", "RegisterTime"));
                        }
                        if (GetXmlNode(xdoc, "data", "IsCharge") != null && GetXmlNodeValue(xdoc, "data", "IsCharge") != "")
                        {
                            isCharge = GetXmlNodeValue(xdoc, "data", "IsCharge") == "1" ? true : false;
                        }
                    }
                
                    ZYHISDAL.Out.IRegisterDAL idalRegister = GetDALInstance<ZYHISDAL.Out.IRegisterDAL>(transfer);
                    // The new register id links the register row to the doctor-visit row and is
                    // returned to the caller.
                    register.RegisterId = idal.GetNewSerial("REGISTER_ID");
                    register.OutPatId = Convert.ToDecimal(patId);
                    register.RegisterTime = registerTime;
                    // DeptId and DocId come from the arguments, while the operator fields take the
                    // account of docId.
                    register.DeptId = deptId;
                    register.DocId = docId;
                    register.RegisterClassId = 1;//专家挂号
                    register.OutEmrClassId = outEmrClassId;
                    register.OperatorId = sysUser.UserSysId;
                    register.OperatorDeptId = sysUser.DeptId;
                    register.OutEmrCode = outEmrCode;
                    register.EmrCharge = emrCharge;
                    register.IsFirst = isFirst;
                    register.InvoiceId = invoiceId;
                    register.IsInvalid = false;
                    register.RegisterTypeId = 1;//初诊的时间
                    register.HospitalId = sysUser.HospitalId;
                    register.RegisterStatus = 5;//医生签到状态
                    register.RegisterSource = 1; //面挂
                    // TallyTime is always server time, even when RegisterTime was supplied in the
                    // XML.
                    register.TallyTime = hisDataObj.DateTimeNow;
                    register.IsCharge = isCharge;
                    //插入挂号信息表
                    if (!idalRegister.InsertRegister(register))
                    {
                        // The transaction is marked failed and rolled back, and flag "0" is
                        // returned early, so ExecuteAll at the end is not reached.
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        message = "挂号信息表写入失败！";
                        return getReturnXmlStr("0", "", message, "");
                    }
                    // The visit record copies the register's id, time, class and outpatient
                    // category, takes the charge class from the patient, and takes DeptId and
                    // DocId from the account rather than from the deptId argument.
                    OBLALINModel.OUT.DocRegister docRegister = new OBLALINModel.OUT.DocRegister();
                    docRegister.RegisterId = register.RegisterId;
                    docRegister.ChargeClassId = outpat.ChargeClassId;
                    docRegister.OutPatId = Convert.ToDecimal(patId);
                    docRegister.CreateTime = registerTime;
                    docRegister.RegisterTime = register.RegisterTime;
                    docRegister.DeptId = sysUser.DeptId;
                    docRegister.DocId = sysUser.UserSysId;
                    docRegister.RegisterClassId = register.RegisterClassId;
                    docRegister.OutDealId = 0;
                    docRegister.OutEmrClassId = register.OutEmrClassId;
                    docRegister.IsWritedEmr = 0;
                    docRegister.DocRegType = 1; //初诊
                    docRegister.IsInvalid = false;
                    docRegister.HospitalId = sysUser.HospitalId;
                    docRegister.DocRegisterStatus = 5; //医生签到
                    if (!doclocalBLL.AddOneDocRegister(docRegister))
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran(); 
                        message = "就诊信息记录表写入失败！";
                        return getReturnXmlStr("0", "", message, "");
                    }
                    // The just-added visit is read back by patient, register id and doctor to get
                    // its generated DocRegisterId; if none is found, 0 is returned in its place.
                    OBLALINModel.OUT.DocRegister reg = doclocalBLL.GetOutPatDocRegisterByRegisterIdDocId(Convert.ToDecimal(patId), register.RegisterId, register.DocId);
                    if (reg != null)
                    {
                        docRegisterId = reg.DocRegisterId;
                    }
                    //加入到返回值
                    xmloutstr = "<result>" + "<RegisterId>" + register.RegisterId.ToString() + "</RegisterId>" + "<DocRegisterId>"
                              + docRegisterId.ToString() + "</DocRegisterId>" + "</result>";
                    
                }
                catch (Exception ex)
                {
                    // Because xmloutstr is assigned only as the last step of the try, any
                    // exception here returns an empty result body along with the message.
                    returnMessage = "0";
                    message = ex.Message;
                    tran.LastOperationSuccess = false;
                    tran.RollbackTran();
                    ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc.cs", ex.Message, "LabBll.cs>AddRegistrationAndDocRegister");
                    return getReturnXmlStr(returnMessage, xmloutstr, message, "");
                }

            }
            catch (Exception ex)
            {
                // Failures before the inner try land here: the account lookup, an invalid account
                // or a missing patient.
                returnMessage = "0";
                message = ex.Message;
                tran.LastOperationSuccess = false;
                tran.RollbackTran();
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc.cs", ex.Message, "LabBll.cs>AddRegistrationAndDocRegister");
                return getReturnXmlStr(returnMessage, xmloutstr, message, "");
            }
            // Pending work is executed only on the path with no early return and no exception;
            // message is still empty there, so the flag becomes "1".
            tran.ExecuteAll();
            returnMessage = message == "" ? "1" : "0";

            return getReturnXmlStr(returnMessage, xmloutstr, message, "");
        }
        #endregion
        #region 添加收费信息 AddInBillRecordNotInOrders
        /// <summary>
        /// 为住院病人添加不经医嘱的收费记录
        /// </summary>
        /// <param name="chargePriceId">收费项目Id</param>
        /// <param name="patInHosId">住院登记主键</param>
        /// <param name="quantity"></param>
        /// <param name="price"></param>
        /// <param name="docId"></param>
        /// <param name="userSysId"></param>
        public string AddInBillRecordNotInOrders(decimal chargePriceId, decimal patInHosId, decimal quantity, decimal price, string docId, string userSysId)
        {
            // This local transaction hides the class field, so the charge posted through commbll
            // belongs to this method alone and is committed here.
            ITransfer transfer = new Transfer();//事务

            bool isSuc = false;
            string strErr = "";

            string returnMessage = "0";
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new OBLALINModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }

                // userSysId supplies the operator, hospital and department, while docId is only
                // stored as the ordering doctor.
                hisDataObj.UserSysId = userSysId;
                OBLALINModel.SystemUser sysUser = GetSysUser(userSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = sysUser.HospitalId;
                // The account's department becomes the ordering, executing and billing department
                // of the record.
                hisDataObj.DeptId = sysUser.DeptId;
                
                ZYHISBLLComm.FaceChargeComm commbll = new ZYHISBLLComm.FaceChargeComm(transfer, hisDataObj);
                ZYHISBLLComm.Order.InOrderBL sbl = new ZYHISBLLComm.Order.InOrderBL(hisDataObj);
                ZYHISBLLComm.InPatsBL bll = new ZYHISBLLComm.InPatsBL(hisDataObj);

                OBLALINModel.ChargePrice chargePriceModel = commbll.GetChargePriceById(Convert.ToDecimal(chargePriceId));
                OBLALINModel.PatInHospital patInHos = bll.GetPatInHospital(Convert.ToDecimal(patInHosId));
                // These early returns give flag "0" before anything has been written, so there is
                // nothing to roll back.
                if (patInHos == null)
                {
                    return getReturnXmlStr("0", "", "获取住院病人信息失败！", "");
                }
                if (chargePriceModel == null)
                {
                    return getReturnXmlStr("0", "", "获取收费项目信息失败！", "");
                }
                // The record is marked as not coming from an order: order, group and baby ids are
                // -1, and BillSource is 7. Amount is quantity times price, for example 2 × 15.5 =
                // 31 for both Amount and GetAmount, with PreferAmount 0 and SelfBurdenRatio 100.
                OBLALINModel.InBillRecord record = new OBLALINModel.InBillRecord()
                {
                    InBillMainId = 0,
                    HospitalId = hisDataObj.HospitalId,
                    InOrderId = -1,
                    InBillType = chargePriceModel == null ? 0 : chargePriceModel.ChargeType,
                    IsFix = false,
                    OrderMainId = -1,
                    InPatId = patInHos.InPatId,
                    PatInHosId = patInHos.PatInHosId,
                    GroupType = 0,
                    BillGroupId = -1,
                    BabyId = -1,
                    ChargePriceId = chargePriceModel.ChargeId,
                    ChargePriceName = chargePriceModel == null ? "" : chargePriceModel.ChargeName,
                    InvoiceItemId = chargePriceModel == null ? "" : chargePriceModel.InvoiceItemId,
                    MedicareItemId = chargePriceModel == null ? "" : chargePriceModel.MedicareItemId,
                    AccountItemId = chargePriceModel == null ? "" : chargePriceModel.AccountItemId,
                    MedRecItemId = chargePriceModel == null ? "" : chargePriceModel.MedRecItemId,
                    BillItemId = chargePriceModel == null ? "" : chargePriceModel.BillItemId,
                    FinanceItemId = chargePriceModel == null ? "" : chargePriceModel.FinanceItemId,
                    ChargeUnit = chargePriceModel == null ? -1 : chargePriceModel.MeasureUnitId,
                    UnitName = chargePriceModel.MeasureUnitName,
                    Spec = chargePriceModel.Spec,
                    Price = Convert.ToDecimal(price),
                    Quantity = Convert.ToDecimal(quantity),
                    PatInDept = patInHos == null ? "" : patInHos.PatClinicId,
                    PatWardId = patInHos.PatWardId,
                    OrderDeptId = hisDataObj.DeptId,
                    ExecDeptId = hisDataObj.DeptId,
                    BillDeptId = hisDataObj.DeptId,
                    DeptAccountSec = "",
                    NursingDeptSec = "",
                    OrderDocId = docId,
                    BillNurseId = "",
                    ExecNurseId = "",
                    ExecDocId = "",
                    CreateTime = hisDataObj.DateTimeNow,
                    TallyTime = hisDataObj.DateTimeNow,
                    Amount = Convert.ToDecimal(quantity) * Convert.ToDecimal(price),
                    GetAmount = Convert.ToDecimal(quantity) * Convert.ToDecimal(price),
                    PreferAmount = 0,
                    SettleTime = -1,
                    DispenseDetailId = -1,
                    BillSource = 7,
                    DocId1 = "",
                    DocId2 = "",
                    DocId3 = "",
                    DocId4 = "",
                    IsSub = false,
                    IsSuper = false,
                    ParentChargeId = chargePriceModel.ChargeId,
                    SelfBurdenRatio = 100,
                    InBillRecordExtendModel = new InBillRecordExtend()
                    {
                        InOrderId = -1,
                        IsNetworkingItem = true,
                        NetworkingUploadType = 1
                    }
                }; //local入库

                // AddInBillRecord takes a list, so the single record is wrapped in one.
                List<OBLALINModel.InBillRecord> list = new List<InBillRecord>();
                list.Add(record);
                isSuc = commbll.AddInBillRecord(list);
                // The commit is attempted only when the add succeeded; with && a failed add skips
                // the commit.
                isSuc = isSuc && transfer.TryCommitTran();
                if (!isSuc)
                {
                    // Either a failed add or a failed commit leads to a rollback and flag "0" with
                    // an empty message.
                    transfer.RollbackTran();
                }
                else
                {
                    IList<decimal> patInHosIds = new List<decimal>();
                    patInHosIds.Add(Convert.ToDecimal(patInHosId));
                    // After a successful commit, the single-disease bill of this stay is refreshed
                    // only when the BedListPageSetting/IsShowSingleDisease setting is "1"; an
                    // empty setting counts as "0".
                    string strValue = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                    if (strValue == "")
                    {
                        strValue = "0";
                    }
                    if (strValue == "1")
                    {
                        //更新下单病床列表费用表
                        sbl.UpdateSingleDiseaseBill(patInHosIds);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the rollback, so on this path the caller gets
                // the exception and no XML.
                returnMessage = "0";
                transfer.RollbackTran();
                strErr = ex.Message;
                throw;
            }
            // isSuc is true only when both the add and the commit succeeded.
            if (isSuc)
            {
                returnMessage = "1";
            }
            return getReturnXmlStr(returnMessage, "", strErr, "");
        }
        #endregion
        #region 转换性别 ExchangeSex()

        /// <summary>
        /// Loads all sex dictionary rows and returns the SEX_ID of the first row whose SEX_NAME
        /// contains sexName, or -1 when none does. The match is a substring test, so row order
        /// decides between several matches. An empty sexName matches the first row, because IndexOf
        /// of an empty string returns 0.
        /// </summary>
        public int ExchangeSex(string sexName)
        {
            int sexId = -1;

            IDictListDAL idal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            DataSet ds = idal.SelectAllSex();

            foreach (DataRow drTemp in ds.Tables[0].Rows)
            {
                if (drTemp["SEX_NAME"].ToString().IndexOf(sexName) >= 0)
                {
                    sexId = Convert.ToInt32(drTemp["SEX_ID"]);
                    break;
                }
            }
            return sexId;
        }
        #endregion
        #region 发药 SendDrugForPatInHos() 
        /// <summary>
        /// 发药 
        /// </summary>
        /// <param name="patInHosId">住院病人唯一标志</param>
        /// <param name="inOrderIds">医嘱Id串</param>
        public void SendDrugForPatInHos(decimal patInHosId, string inOrderIds, ref IList<OBLALINModel.InBillRecord> inBillRecordList)
        {
            // Every DAL and helper here is bound to the class's transfer and hisDataObj. This
            // method itself calls no commit or rollback, so the caller owns the transaction and
            // its outcome after the exceptions thrown below. dal is used for the select and
            // dalDispense for the final delete.
            IDispenseDAL dal = GetDALInstance<IDispenseDAL>(transfer);
            IInPatsDAL dalInPat = GetDALInstance<IInPatsDAL>(transfer);
            ZYHISBLLComm.FacePatComm fpb = new FacePatComm(transfer, hisDataObj);
            ZYHISBLLComm.FacePharmacyComm fphamb = new FacePharmacyComm(transfer, hisDataObj);
            ZYHISBLLComm.FaceDrugInfo fdgib = new ZYHISBLLComm.FaceDrugInfo(transfer, hisDataObj);
            IInOrderDAL dalInOrder = GetDALInstance<IInOrderDAL>(transfer);
            IOrderTrackDAL dalOrderTrack = GetDALInstance<IOrderTrackDAL>(transfer);
            IDispenseDAL dalDispense = GetDALInstance<IDispenseDAL>(transfer);
            ZYHISBLLComm.Order.InOrderBL inOrderBl = new ZYHISBLLComm.Order.InOrderBL(transfer, hisDataObj);
            ZYHISBLLComm.FaceChargeComm facecharge = new ZYHISBLLComm.FaceChargeComm(transfer, hisDataObj);

            // Loads the pending dispense requests for the stay and the given order ids; an empty
            // result is treated as an error.
            IList<OBLALINModel.DispenseReq> drlist = dal.SelectDispenseReqList(patInHosId, inOrderIds);
            if (drlist.Count == 0)
            {
                throw new Exception("获取发药请求出错！");
            }
            bool isSuc = true;
            OBLALINModel.InPats inPat = fpb.GetInPats(Convert.ToDecimal(drlist[0].InPatId));
            IList<decimal> reqIds = new List<decimal>();
            string oldPharmacyId = "";
            IList<ZYHISBLLComm.ParamDispenseBill> dispenseBillList = new List<ZYHISBLLComm.ParamDispenseBill>();
            // A new dispense bill starts whenever PharmacyId differs from the previous row's.
            // Example: pharmacies A, A, B, A give three bills (A, B, A), so the grouping depends
            // on the order the requests come back in.
            for (int i = 0; i < drlist.Count; i++)
            {
                if (oldPharmacyId != drlist[i].PharmacyId)
                {
                    oldPharmacyId = drlist[i].PharmacyId;
                    ZYHISBLLComm.ParamDispenseBill dispenseBill = new ZYHISBLLComm.ParamDispenseBill();
                    dispenseBill.main = new OBLALINModel.DispenseMain();
                    dispenseBill.main.CreateTime = hisDataObj.DateTimeNow;
                    dispenseBill.main.DispenseStatus = 1;
                    // Header fields such as class, nurse department, ward and patient name are
                    // taken from the first request for every bill, not from the current row.
                    dispenseBill.main.DispenseClassId = drlist[0].DispenseClassId;
                    dispenseBill.main.HospitalId = hisDataObj.HospitalId;
                    dispenseBill.main.IsTaken = false;
                    dispenseBill.main.IsWard = false;
                    dispenseBill.main.NurseDeptId = drlist[0].NurseDeptId;
                    dispenseBill.main.OperatorId = hisDataObj.UserSysId;
                    dispenseBill.main.PharmacyId = oldPharmacyId;
                    dispenseBill.main.WardId = drlist[0].WardId;
                    dispenseBill.main.OrderType = 0; //长期
                    //记录药 病人名称
                    OBLALINModel.InPats inpatTmp = dalInPat.SelectInPats(drlist[0].InPatId);
                    // The bill's DispenseCode holds the patient's name.
                    dispenseBill.main.DispenseCode = inpatTmp.InPatName;

                    dispenseBill.detailList = new List<OBLALINModel.DispenseDetail>();
                    dispenseBillList.Add(dispenseBill);
                }
                IDictionary<decimal, decimal> stockIdAndDispenseQty;
                try
                {
                    //扣减药库药房库存，由BLL层调用FaceBll
                    stockIdAndDispenseQty = fphamb.ReduceStore(drlist[i].PharmacyId, drlist[i].DrugStockIdProducer, drlist[i].Quantity, !drlist[i].IsStore);
                }
                catch (Exception)
                {
                    throw new Exception("减库存出错！");
                }
                // The last bill in the list is always the one for the current pharmacy group.
                int dispenseBillIndex = dispenseBillList.Count - 1;
                //入账
                OBLALINModel.DrugPrice drugPrice = fdgib.GetDrugPriceById(drlist[i].DrugChargeId);
                IList<OBLALINModel.InBillRecord> listChargeCur = new List<OBLALINModel.InBillRecord>();
                // Each request gets its own charge record. It is appended to the caller's ref list
                // before the success check, so the list still holds it when the throw below
                // follows.
                listChargeCur.Add(inOrderBl.CreateInBillRecordForSendDrug(drlist[i], drugPrice, hisDataObj.DateTimeNow));
                isSuc = facecharge.AddInBillRecord(listChargeCur);
                inBillRecordList.Add(listChargeCur[0]);
                if (!isSuc)
                {
                    throw new Exception("写入费用信息失败！");
                }

                //记录发药详细 
                foreach (KeyValuePair<decimal, decimal> item in stockIdAndDispenseQty)
                {
                    OBLALINModel.DispenseDetail dispenseDetail = new OBLALINModel.DispenseDetail();
                    dispenseDetail.CreateTime = dispenseBillList[dispenseBillIndex].main.CreateTime;
                    dispenseDetail.DispenseClassId = drlist[i].DispenseClassId;
                    dispenseDetail.DrugChargeId = drlist[i].DrugChargeId;
                    dispenseDetail.DrugCode = drugPrice.ChargeCode;
                    dispenseDetail.DrugId = drugPrice.DrugId;
                    dispenseDetail.DrugName = drugPrice.ChargeName;
                    dispenseDetail.DrugSpec = drugPrice.MinSpec;
                    dispenseDetail.DrugStockIdProducer = drlist[i].DrugStockIdProducer;
                    dispenseDetail.InOrderId = drlist[i].InOrderId;
                    dispenseDetail.InPatId = drlist[i].InPatId;
                    dispenseDetail.OrderMainId = drlist[i].OrderMainId;
                    dispenseDetail.OrderType = drlist[i].OrderType;
                    dispenseDetail.PackageSpec = drugPrice.Spec;
                    dispenseDetail.PackageUnit = drugPrice.MeasureUnitId;
                    dispenseDetail.PackageUnitName = drlist[i].PackageUnit;
                    dispenseDetail.PatInHosId = drlist[i].PatInHosId;
                    dispenseDetail.Price = drugPrice.Price;
                    dispenseDetail.Quantity = item.Value;
                    dispenseDetail.StockId = item.Key;
                    dispenseDetail.InBillId = listChargeCur[0].InBillId;
                    dispenseDetail.ReqMainId = drlist[i].ReqMainId;
                    dispenseDetail.ReqTime = hisDataObj.DateTimeNow;
                    dispenseBillList[dispenseBillIndex].detailList.Add(dispenseDetail);
                }

                //更改医嘱状态
                isSuc = dalInOrder.UpdateInOrderStatusById(drlist[i].InOrderId, 5, 7);
                if (!isSuc)
                {
                    throw new Exception("更新医嘱状态错误！");
                }
                //写入医嘱跟踪记录
                isSuc = dalOrderTrack.InsertOrderTrackByInOrderId(drlist[i].PatInHosId, drlist[i].InOrderId.ToString(), 150, "");//发药状态
                if (!isSuc)
                {
                    throw new Exception("写入医嘱跟踪记录错误！");
                }
                //发药请求跟踪
                reqIds.Add(drlist[i].ReqId);

            }//for i
            ZYHISBLLComm.AbstractDispenseBL dispenseBl = ZYHISBLLComm.ClassFactoryForDrugComm.GetDispenseBL(transfer, hisDataObj);
            //发药账单
            isSuc = dispenseBl.SaveDispenseBill(dispenseBillList);
            if (!isSuc)
            {
                throw new Exception("写入发药记录错误！");
            }
            //完成发药后，删除发药请求
            if (reqIds.Count > 0)
            {
                // The collected request ids are joined with commas and deleted in one call; a
                // failed delete throws like the other steps.
                string ids = ZYUtilTools.StringHelper.GetStrJoinFromList(reqIds, ",");
                isSuc = dalDispense.DeleteDispenseReq(ids);
                if (!isSuc)
                {
                    throw new Exception("删除发药请求失败！");
                }
            }
        }
        #endregion
   
    }
}
