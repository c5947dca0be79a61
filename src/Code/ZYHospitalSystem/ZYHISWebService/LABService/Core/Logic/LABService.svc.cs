/*
 * Registers a ward's drug orders sent as XML for an inpatient and returns an XML result string. It
 * checks the ordering user and the patient, and refuses the request when configuration marks the
 * patient as in a blocked status. Each /root/data node becomes one order row plus one extension
 * row. When the patient's PatInStatus is 1, the new orders are then passed to nurse execution. All
 * of this runs on one transfer object: every failure path marks it unsuccessful and rolls it back,
 * and ExecuteAll is called only once every step has succeeded. On success the reply carries the
 * last new order id and a list linking each new order id to its ChargeId.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using ZYHISDAL;
using ZYHISBLLComm;
using ZYHISModel;
using ZYHISModel.DICT;
using ZYUtilTools;
using ZYHISBLLHSZ;
using ZYHISDAL.MZYS;
using ZYHISDAL.Clinic;
using ZYHISDAL.Order;
using ZYHISDAL.Drug;
using ZYHISBLLComm.DICT;
using ZYHISDAL.DICT;
using ZYHISBLLZYGL;
using ZYHISBLLAdmin;
using ZYHISBLLComm.Order;
using ZYHISBLLMZJH;
using ZYHISBLLMZSK;


namespace HISWebService.LabInterface
{
    public partial class LabBll:AbstractBLL
    {
        /// <summary>
        /// 医嘱处方接收（野战医院）供药接口
        /// </summary>
        public string LabInOrderForDrug(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            // Method-wide state read after the try block: summary is empty exactly when the
            // request succeeded, and NewInOrderId holds the id of the last order row created, or
            // -1 if none was created.
            bool IsRun = false;
            string code = "0";
            string summary = "";
            string OutValue = "";
            decimal NewOrderMainId = decimal.MinusOne;
            decimal NewInOrderId = decimal.MinusOne;
            int DispenseClassId = -1;
            int IsDispense = 0;
            // Maps each new order id (key) to the ChargeId of the row it came from. Keys are fresh
            // serials, so Add does not meet a duplicate key, while two rows may share the same
            // ChargeId value.
            Dictionary<string, string> chargeIdVsOrderIdDic = new Dictionary<string, string>();
            try
            {
                // hisDataObj is a class field and is kept if it already exists. Only its user,
                // department, hospital and ward are overwritten below.
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = OrderDocId;


                // The ordering doctor's account must exist and be valid. Otherwise the thrown
                // message becomes the summary of a failure reply.
                SystemUser SysUser = GetSysUser(OrderDocId);
                if (SysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (SysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // With no department passed in, the doctor's own department is used. This value is
                // stored as OrderDeptId on every order row.
                if (string.IsNullOrEmpty(OrderDeptId))
                {
                    OrderDeptId = SysUser.DeptId;
                }
                hisDataObj.DeptId = OrderDeptId;
                hisDataObj.HospitalId = SysUser.HospitalId;
                // A new transfer is created for every call. The DAL and business objects built
                // from it below share the same transaction scope.
                transfer = new Transfer();

                IDocOrderDAL iDocOrderDAL = GetDALInstance<IDocOrderDAL>(transfer);
                FaceDrugInfo iFaceDrugInfo = new FaceDrugInfo(hisDataObj);
                DocOrder pDocOrder = new DocOrder();
                InPatsBL ChargeIDInP = new InPatsBL(hisDataObj);
                // 获取出入院登记记录
                PatInHospital pInpatients = ChargeIDInP.GetPatInHospital(PatInHosId);

                // 调用方法（LoadXml），定义变量：InValue  的XMl声明  、XML格式   
                XmlDocument xmlnew = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the input. The XML is parsed before the patient null check, so malformed XML is
                // reported ahead of a missing patient.
                xmlnew.XmlResolver = null;
                xmlnew.LoadXml(InValue);
                if (pInpatients == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                // A root-level WardId in the request overrides the patient's registered ward. The
                // same choice is repeated for each order row.
                if (GetXmlNode(xmlnew, "root", "WardId") != null)
                {
                    //使用传过来的病区参数
                    hisDataObj.WardId = GetXmlNodeValue(xmlnew, "root", "WardId");
                }
                else
                {
                    hisDataObj.WardId = pInpatients.PatWardId;
                }

                InPats pInPats = ChargeIDInP.GetInPats(pInpatients.InPatId);

                //业务（方法调用）
                NetWorkingPatClassBL NetWorkingPatClass = new NetWorkingPatClassBL(hisDataObj);
                IInOrderDAL iInOrderDAL = GetDALInstance<IInOrderDAL>(transfer);
                FaceLimitCharge iFaceLimitCharge = new FaceLimitCharge(transfer, hisDataObj);
                ICreateSerial iCreateSerial = GetDALInstance<ICreateSerial>(transfer);
                XmlElement rootElement = xmlnew.DocumentElement;
                // The search covers the whole document. If any DispenseClassId element exists,
                // every data node must then carry its own DispenseClassId child, because a missing
                // one makes SelectSingleNode return null and the parse fails.
                XmlNodeList dispenseNodeList = rootElement.GetElementsByTagName("DispenseClassId");
                if (dispenseNodeList.Count > 0)
                {
                    IsDispense = 1;
                }

                XmlNodeList xnlDrug = xmlnew.SelectNodes("/root/data");
                int orderNo = iDocOrderDAL.SelectMaxOrderNo(PatInHosId, pInpatients.InPatId);
                orderNo++;
                // One order main id is generated for the whole request and shared by all rows. A
                // row that supplies OrderMainId replaces it for that row and for every row after
                // it, because the variable lives outside the loop.
                NewOrderMainId = iCreateSerial.GetNewSerial("IN_ORDER_MAIN_ID");
                string sqlDrugChargePrint = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                FacePatComm iFacePatComm = new FacePatComm(transfer, hisDataObj);
                IOrderTrackDAL iOrderTrackDAL = GetDALInstance<IOrderTrackDAL>(transfer);
                AbstractOrderExecBL ibllOrderExec = OrderClassFactoryBL.GetInstanceOfAbstractOrderExecBL(transfer, hisDataObj);
                FaceChargeComm iFaceChargeComm = new FaceChargeComm(transfer, hisDataObj);
                FaceDept iFaceDept = new FaceDept(transfer, hisDataObj);
                AbstractInOrderBL ibllInOrderExec = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);
                InOrderBL ibllInOrderExec2 = new InOrderBL(hisDataObj);
                try
                {
                    //出院结算后反药房退药相关校验
                    string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    // The discharge check runs only when IsCanCancel is exactly "0". It blocks
                    // when PatStatus is strictly between 2000 and 3000 and the charge class
                    // matches.
                    if (IsCanCancel == "0")
                    {
                        bool checkCharge = false;
                        if (pInpatients.PatStatus > 2000 && pInpatients.PatStatus < 3000)
                        {
                            // An empty LimitChargeClassId blocks every charge class. Otherwise the
                            // entries are compared without trimming: "1,3" blocks ChargeClassId 3,
                            // but "1, 3" does not, because " 3" fails to match.
                            if (LimitChargeClassId != "")
                            {
                                string[] classIdList = LimitChargeClassId.Split(',');
                                if (classIdList.Length > 0)
                                {
                                    foreach (string item in classIdList)
                                    {
                                        if (item == pInpatients.ChargeClassId.ToString())
                                        {
                                            checkCharge = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                checkCharge = true;
                            }
                        }
                        if (checkCharge)
                        {
                            string reqOutHospitalProcessSetting = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // A setting of "1" selects the first wording of the message; any other
                            // value selects the second. The exception is thrown inside the inner
                            // try, so the transfer is rolled back before the message is returned.
                            string reqOutHospitalText = reqOutHospitalProcessSetting == "1" ? "出院" : "预约出院";
                            throw new Exception("病人已" + reqOutHospitalText + "，不能进行操作！");
                        }
                    }

                    // 医嘱计费列表
                    IList<InBillRecord> drugChargeList = new List<InBillRecord>();
                    // A status of 7 is stored as 3, and every row in this request gets the same
                    // status.
                    if (OrderStatus == 7)
                    {
                        OrderStatus = 3;

                    }
                    //写入数据库医嘱ID列表
                    string orderIdList = "";
                    //遍历医嘱，写入正式医嘱表
                    foreach (XmlNode newdata in xnlDrug)
                    {
                        // Per-row defaults stay in force when the matching optional node is
                        // missing or empty. The defaults are orderNo_ -1, orderSource 3, orderType
                        // 2, SelfBurdenRatio 100, NetWorkingUpLoadType 1 and BillingType 1.
                        int orderNo_ = -1;
                        decimal chargeId_;
                        chargeId_ = default(decimal);
                        int orderSource = 3;
                        int orderType = 2;
                        string praceType = "";
                        decimal orderDocId_ = decimal.MinusOne;

                        decimal Quantity;
                        decimal Price;
                        int Pairs = 0;
                        string orderDeptId_ = "";
                        string ExeUserSysId = "";
                        decimal SelfBurdenRatio = new decimal(100);  //设置药品计价--自负比例  

                        #region 底层接口新增节点

                        string IsLimitPrepay = "1";
                        // 网络上传类型
                        int NetWorkingUpLoadType = 1;
                        decimal DrugSpecId;
                        string DrugSpec; // 药品规格
                        int FrequencyId; // 频次
                        int UsageId; // 用法
                        //执行科室
                        string exeDeptId = "";

                        decimal Dosage;
                        string DosageUnit = "";
                        //业务计费相关参数
                        int BillingType = 1;
                        string getUnit = "";
                        string DocInCharge = "";
                        string DeptInCharge = "";
                        bool IsContinuedOrder = false;
                        // The time is taken once per row, so all of that row's start, end, stop,
                        // exec and bill times are equal.
                        DateTime orderTime = hisDataObj.DateTimeNow;

                        #endregion

                        if (IsDispense == 1)
                        {
                            // DispenseClassId is declared outside the loop, so the last parsed
                            // value remains available to later rows and is written to DispenseId.
                            DispenseClassId = int.Parse(newdata.SelectSingleNode("DispenseClassId").InnerText);
                        }
                        // These nodes are required. A missing node throws NullReferenceException,
                        // and text that does not parse as a number throws FormatException. Either
                        // one ends the request with a rollback and a failure reply carrying the
                        // exception message.
                        chargeId_ = decimal.Parse(newdata.SelectSingleNode("ChargeId").InnerText);
                        Quantity = decimal.Parse(newdata.SelectSingleNode("Quantity").InnerText);
                        Price = decimal.Parse(newdata.SelectSingleNode("Price").InnerText);
                        ExeUserSysId = newdata.SelectSingleNode("ExeUserSysId").InnerText;
                        int DrugChargeType = int.Parse(newdata.SelectSingleNode("DrugChargeType").InnerText);
                        Dosage = decimal.Parse(newdata.SelectSingleNode("Dosage").InnerText);
                        DosageUnit = newdata.SelectSingleNode("DosageUnit").InnerText;
                        DrugSpecId = decimal.Parse(newdata.SelectSingleNode("DrugSpecId").InnerText);
                        DrugSpec = newdata.SelectSingleNode("Spec").InnerText;
                        FrequencyId = int.Parse(newdata.SelectSingleNode("FrequencyId").InnerText);
                        UsageId = int.Parse(newdata.SelectSingleNode("UsageId").InnerText);
                        exeDeptId = newdata.SelectSingleNode("ExeDeptId").InnerText;

                        // An empty ExeUserSysId is rejected explicitly, because the billing user's
                        // account drives the department and hospital used below.
                        if (string.IsNullOrEmpty(ExeUserSysId))
                        {
                            throw new Exception("计费人员不能为空或者NULL！");
                        }

                        if (newdata.SelectSingleNode("OrderNo") != null && newdata.SelectSingleNode("OrderNo").InnerText != "")
                        {
                            orderNo_ = int.Parse(newdata.SelectSingleNode("OrderNo").InnerText);
                        }
                        if (newdata.SelectSingleNode("OrderMainId") != null && newdata.SelectSingleNode("OrderMainId").InnerText != "")
                        {
                            NewOrderMainId = decimal.Parse(newdata.SelectSingleNode("OrderMainId").InnerText);
                        }

                        if (newdata.SelectSingleNode("DocOrderId") != null && newdata.SelectSingleNode("DocOrderId").InnerText != "")
                        {
                            orderDocId_ = decimal.Parse(newdata.SelectSingleNode("DocOrderId").InnerText);
                        }
                        if (newdata.SelectSingleNode("ExeDocId") != null && newdata.SelectSingleNode("ExeDocId").InnerText != "")
                        {
                            // The ExeDocId text is kept here and written to the order's ExeDocId
                            // field.
                            praceType = newdata.SelectSingleNode("ExeDocId").InnerText;
                        }
                        if (newdata.SelectSingleNode("OrderSource") != null && newdata.SelectSingleNode("OrderSource").InnerText != "")
                        {
                            orderSource = int.Parse(newdata.SelectSingleNode("OrderSource").InnerText);
                        }

                        #region 底层接口新增节点

                        if (newdata.SelectSingleNode("SelfBurdenRatio") != null && newdata.SelectSingleNode("SelfBurdenRatio").InnerText != "")
                        {
                            SelfBurdenRatio = decimal.Parse(newdata.SelectSingleNode("SelfBurdenRatio").InnerText);
                        }

                        if (newdata.SelectSingleNode("IsLimitPrepay") != null && newdata.SelectSingleNode("IsLimitPrepay").InnerText != "")
                        {
                            IsLimitPrepay = newdata.SelectSingleNode("IsLimitPrepay").InnerText;
                        }

                        if (newdata.SelectSingleNode("OrderType") != null && newdata.SelectSingleNode("OrderType").InnerText != "")
                        {
                            orderType = Convert.ToInt32(newdata.SelectSingleNode("OrderType").InnerText);
                        }

                        #endregion
                        #region 一体化境外就诊新增节点

                        if (newdata.SelectSingleNode("Pairs") != null && newdata.SelectSingleNode("Pairs").InnerText != "")
                        {
                            Pairs = Convert.ToInt32(newdata.SelectSingleNode("Pairs").InnerText);
                        }
                        #endregion
                        #region 增加节点
                        if (newdata.SelectSingleNode("BillingType") != null && newdata.SelectSingleNode("BillingType").InnerText != "")
                        {
                            BillingType = Convert.ToInt32(newdata.SelectSingleNode("BillingType").InnerText);
                        }
                        if (newdata.SelectSingleNode("GetUnit") != null && newdata.SelectSingleNode("GetUnit").InnerText != "")
                        {
                            getUnit = newdata.SelectSingleNode("GetUnit").InnerText;
                        }
                        if (newdata.SelectSingleNode("NetWorkingUpLoadType") != null && newdata.SelectSingleNode("NetWorkingUpLoadType").InnerText != "")
                        {
                            NetWorkingUpLoadType = Convert.ToInt32(newdata.SelectSingleNode("NetWorkingUpLoadType").InnerText);
                        }
                        if (newdata.SelectSingleNode("DocInCharge") != null && newdata.SelectSingleNode("DocInCharge").InnerText != "")
                        {
                            DocInCharge = newdata.SelectSingleNode("DocInCharge").InnerText;
                        }
                        if (newdata.SelectSingleNode("DeptInCharge") != null && newdata.SelectSingleNode("DeptInCharge").InnerText != "")
                        {
                            DeptInCharge = newdata.SelectSingleNode("DeptInCharge").InnerText;
                        }
                        // Convert.ToBoolean accepts only "true" or "false" (case-insensitive,
                        // surrounding spaces allowed). A value such as "1" throws FormatException
                        // and fails the request.
                        if (newdata.SelectSingleNode("FlagContinued") != null && newdata.SelectSingleNode("FlagContinued").InnerText != "")
                        {
                            IsContinuedOrder = Convert.ToBoolean(newdata.SelectSingleNode("FlagContinued").InnerText);
                        }
                        #endregion

                        // The billing user's account is looked up for each row and must be valid.
                        SystemUser BilledUser = GetSysUser(ExeUserSysId);
                        if (BilledUser == null)
                        {
                            throw new Exception("获取计费人员系统账号信息模型失败！");
                        }
                        if (BilledUser.IsInvalid)
                        {
                            throw new Exception("计费人员系统账号信息已经作废！");
                        }
                        // Each row overwrites the shared hisDataObj with its billing user's
                        // department, user and hospital. Later rows, and the nurse execution after
                        // the loop, therefore run under the last row's billing user. For example,
                        // with rows billed by users in departments A and then B, the execution
                        // parameters use B.
                        if (BilledUser != null)
                        {
                            orderDeptId_ = BilledUser.DeptId;
                            hisDataObj.DeptId = orderDeptId_;
                            hisDataObj.UserSysId = ExeUserSysId;
                            hisDataObj.HospitalId = BilledUser.HospitalId;
                        }

                        // 获取药品ID
                        DrugPrice sDrugPrice = iFaceDrugInfo.GetDrugPriceById(chargeId_);

                        decimal iDrugId;
                        iDrugId = sDrugPrice.DrugId;
                        DrugInfo sDrugInfo = iFaceDrugInfo.GetDrugById(iDrugId);

                        if (sDrugInfo == null)
                        {
                            throw new Exception("获取药品信息失败！");
                        }


                        #region 医嘱信息

                        // Each row takes a new IN_ORDER_ID serial, which keys both the order row
                        // and its extension row.
                        NewInOrderId = iCreateSerial.GetNewSerial("IN_ORDER_ID");
                        InOrder pInOrders = new InOrder();
                        pInOrders.InOrderId = NewInOrderId;
                        pInOrders.PatInHosId = PatInHosId;
                        // This takes the hospital of the row's billing user, set just above, not
                        // that of the ordering doctor.
                        pInOrders.HospitalId = hisDataObj.HospitalId;
                        pInOrders.InPatId = pInpatients.InPatId;
                        pInOrders.OrderMainId = NewOrderMainId;
                        pInOrders.IsDerive = false;
                        pInOrders.OrderCode = "";
                        pInOrders.DocOrderId = orderDocId_;
                        pInOrders.OrderNo = orderNo_;

                        pInOrders.ChargePrice = chargeId_;
                        pInOrders.DrugProduceId = DrugSpecId;
                        pInOrders.Spec = DrugSpec;
                        // The drug's ChargeType fills both OrderClass and OrderSpecial.
                        pInOrders.OrderClass = sDrugInfo.ChargeType;
                        pInOrders.OrderClassName = "";
                        pInOrders.OrderSpecial = sDrugInfo.ChargeType;
                        pInOrders.OrderType = orderType;
                        pInOrders.OrderProp = 1;
                        pInOrders.OrderSource = orderSource;
                        pInOrders.OrderName = sDrugInfo.DrugName;
                        pInOrders.OrderText = "";
                        pInOrders.Price = Price;
                        pInOrders.Dosage = Dosage;
                        pInOrders.DosageUnit = DosageUnit;
                        pInOrders.UsageId = UsageId;
                        pInOrders.FrequencyId = FrequencyId;
                        pInOrders.GetQuantity = Quantity;
                        pInOrders.GetUnit = getUnit;
                        pInOrders.InsertTime = orderTime;
                        pInOrders.InsertTimeSys = orderTime;
                        pInOrders.StartTime = orderTime;
                        pInOrders.EndTime = orderTime;

                        pInOrders.Duration = decimal.MinusOne;
                        pInOrders.DurationIntervalTimespanId = -1;
                        // Ordering department and doctor come from the request, while the nurse,
                        // sign and exec fields come from the row's billing user.
                        pInOrders.OrderDeptId = OrderDeptId;
                        pInOrders.OrderDocId = OrderDocId;
                        pInOrders.OrderStatus = OrderStatus;
                        pInOrders.StopDeptId = "";
                        pInOrders.StopDocId = "";
                        pInOrders.StopTime = orderTime;
                        pInOrders.StopTimeSys = orderTime;
                        pInOrders.NurseStopTime = orderTime;
                        pInOrders.NurseStopTimeSys = orderTime;

                        pInOrders.BillingType = BillingType;
                        pInOrders.NurseDeptId = orderDeptId_;
                        pInOrders.NurseId = ExeUserSysId;
                        pInOrders.StopNurseDeptId = "";
                        pInOrders.StopNurseId = "";
                        pInOrders.BabyId = decimal.MinusOne;
                        pInOrders.LastExecTime = orderTime;
                        pInOrders.LastBillTime = orderTime;
                        if (GetXmlNode(xmlnew, "root", "WardId") != null)
                        {
                            //使用传过来的病区参数
                            pInOrders.WardId = GetXmlNodeValue(xmlnew, "root", "WardId");
                        }
                        else
                        {
                            pInOrders.WardId = pInpatients.PatWardId;
                        }
                        pInOrders.SignNurseId = ExeUserSysId;
                        pInOrders.ExecNurseId = ExeUserSysId;
                        pInOrders.SpecialStatus = 0;
                        pInOrders.Memo = "";
                        pInOrders.Speed = decimal.Zero;
                        pInOrders.SpeedText = "";
                        pInOrders.RelationOrderMainId = decimal.Zero;
                        pInOrders.ExecTimes = 1;
                        pInOrders.DispenseStatus = 0;
                        pInOrders.SpecialType = 0;
                        pInOrders.IsTakemed = false;
                        pInOrders.IsContinued = IsContinuedOrder;
                        pInOrders.IsNoncom = false;
                        pInOrders.IsStatus1 = false;
                        pInOrders.IsStatus2 = false;
                        pInOrders.IsStatus3 = false;
                        pInOrders.IsStatus4 = false;
                        pInOrders.IsStatus5 = false;
                        pInOrders.Pairs = Pairs;
                        pInOrders.ExeDeptId = exeDeptId;
                        pInOrders.DispenseId = DispenseClassId;
                        pInOrders.DrugSelectType = DrugChargeType;
                        pInOrders.DispenseTimes = 1;
                        pInOrders.UsagesForHerbalId = 0;
                        pInOrders.SkinTest = -1;
                        pInOrders.SkinTestTypeId = -1;
                        pInOrders.IsSub = false;
                        pInOrders.IsSuper = false;
                        pInOrders.ParentChargeId = decimal.MinusOne;
                        pInOrders.SelfBurdenRatio = SelfBurdenRatio;
                        // ChargeClassId is read from the InPats record fetched by the patient's
                        // InPatId, not from the PatInHospital record.
                        pInOrders.ChargeClassId = pInPats.ChargeClassId;
                        pInOrders.SurgeryInformId = decimal.MinusOne;
                        pInOrders.ExeDocId = praceType;
                        #endregion

                        // A false result stops the whole request after a rollback. At this point
                        // code is still "0", so the reply is a failure with value "-1", and rows
                        // written earlier in the loop are rolled back with it.
                        IsRun = iInOrderDAL.InsertInOrders(pInOrders);
                        if (IsRun == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            summary = "写入正式医嘱表失败！";
                            return getReturnXmlStr(code, "-1", summary, "");
                        }

                        #region 底层新增接口医嘱扩展表
                        // The extension row is keyed by the same order id and holds the upload
                        // type and the in-charge doctor and department. A failure rolls back in
                        // the same way as the main insert.
                        pInOrders.InOrderExtendModel.InOrderId = NewInOrderId;
                        pInOrders.InOrderExtendModel.NetworkingUploadType = NetWorkingUpLoadType;
                        pInOrders.InOrderExtendModel.DocInCharge = DocInCharge;
                        pInOrders.InOrderExtendModel.DeptInCharge = DeptInCharge;
                        IsRun = iInOrderDAL.InsertInOrderExtend(pInOrders.InOrderExtendModel);
                        if (IsRun == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            summary = "写入正式医嘱扩展表失败！";
                            return getReturnXmlStr(code, "-1", summary, "");
                        }
                        #endregion

                        // The ids are gathered as "id," pieces, for example "501,502,", and split
                        // again below for nurse execution.
                        orderIdList = orderIdList + NewInOrderId.ToString() + ",";
                        chargeIdVsOrderIdDic.Add(NewInOrderId.ToString(), chargeId_.ToString());
                    }

                    // Nurse execution runs only when PatInStatus is 1. In any other status the
                    // orders are inserted and committed without it.
                    if (pInpatients.PatInStatus == 1)
                    {
                        string tempStr = "";
                        FaceInOrderManage nurse = new FaceInOrderManage(hisDataObj);
                        ParamOrderExec pempOrderExec = new ParamOrderExec();
                        pempOrderExec.DeptId = hisDataObj.DeptId;
                        pempOrderExec.OperatorId = hisDataObj.UserSysId;
                        // The trailing comma is trimmed and empty entries are dropped. With no
                        // data nodes the array is empty, so a patient in status 1 gets a failure
                        // reply with an empty value instead of a commit.
                        string[] charinID = orderIdList.TrimEnd(',').Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (charinID == null || charinID.Length == 0)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            summary = "获取正式医嘱ID失败！";
                            return getReturnXmlStr(code, "", summary, "");
                        }
                        // The execution parameters cover this one patient and every order id
                        // created by the request.
                        pempOrderExec.HosIdList.Add(Convert.ToDecimal(pInpatients.PatInHosId));
                        for (int i = 0; i < charinID.Length; i++)
                        {
                            pempOrderExec.OrderIdList.Add(Convert.ToDecimal(charinID[i]));
                        }
                        // Any non-empty string returned is treated as the error text, and it
                        // becomes the reply's summary after a rollback.
                        tempStr = nurse.NurseExecLongInOrdersById(pempOrderExec, transfer);
                        if (tempStr != "")
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            summary = tempStr;
                            return getReturnXmlStr(code, "", summary, "");
                        }
                    }
                    // ExecuteAll is reached only after all inserts and any nurse execution have
                    // succeeded. With no data nodes and a status other than 1, it runs with
                    // nothing inserted, and the reply reports success with value -1 and an empty
                    // list.
                    transfer.ExecuteAll();

                }
                catch (Exception ex)
                {
                    // Any exception inside the business steps rolls the transfer back first. The
                    // outer catch then turns the message into the summary and writes the error
                    // log.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                summary = ex.Message;
                //记录异常
                ErrorLog.AddErrorLog("LABService.svc", ex, "LabBll.cs>LabInOrderForDrug");
            }

            // code "1" with the last order id means success. code "0" with "-1" is returned for
            // failures caught by the outer handler.
            code = summary == "" ? "1" : "0";
            OutValue = summary == "" ? NewInOrderId.ToString() : "-1";
            if (summary == "")
            {
                //写入计费关系列表
                string strresult = "<chargeIdVsOrderIdList>";
                foreach (KeyValuePair<string, string> autokey in chargeIdVsOrderIdDic)
                {
                    strresult = strresult + "<chargeIdVsOrderId><inOrderId>" + autokey.Key + "</inOrderId><chargeId>" + autokey.Value + "</chargeId></chargeIdVsOrderId>";
                }
                strresult = strresult + "</chargeIdVsOrderIdList>";
                // Only the last created order id is returned as the value. Callers find the other
                // ids in the mapping list.
                OutValue = NewInOrderId.ToString();
                string returnStr = getReturnXmlStr(code, OutValue, summary, "");
                //去</output>闭合标签
                returnStr = returnStr.Substring(0, returnStr.Length - 9);

                returnStr = returnStr + strresult;
                returnStr = returnStr + "</output>";
                return returnStr;
            }
            else
            {
                // On failure the reply has no mapping list, even when some rows had been inserted
                // before the rollback.
                string returnStr = getReturnXmlStr(code, OutValue, summary, "");
                return returnStr;
            }

        }
    }

}
