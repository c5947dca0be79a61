/*
 * Turns an XML list of drug charge lines for an inpatient into formal in-hospital orders in one
 * shared Transfer transaction. When the patient's in-status is 1, it also executes those orders,
 * which produces bill records. Each order's id, charge id and bill ids are returned as XML. The
 * method first checks the ordering user and the patient. It then blocks patients in pre-discharge
 * when configured, builds one InOrder and one extension row per data node, and inserts both lists.
 * Any failure rolls back the Transfer and yields an error result.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Data;

using ZYHISBLLComm;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.FaceNetWorking.ServiceBLL;
using ZYHISBLLComm.Wards;
using ZYHISModel;
using ZYHISBLLComm.DICT;

using ZYUtilTools;

using ZYHISDAL;
using ZYHISDAL.Order;
using ZYHISDAL.Lis;
using ZYHISDAL.Clinic;


namespace HISWebService.LabInterface
{
    /// <summary>
    /// BLL层
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// Returns the getReturnXmlStr output. On success it carries code "1" and the last
        /// generated order id, with a chargeIdVsOrderIdList fragment spliced in before the closing
        /// output tag. On failure it carries code "0" and the error message. Exceptions do not
        /// escape: they are logged and turned into that result. InValue must be an XML document
        /// with a root element holding one data element per charge line.
        /// </summary>
        public string LabInOrderForDrug_(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            bool flag = false;
            string resultCode = "0", resultMsg = "", inOrderMainId = "";

            string inOrderId = "";
            // Both ids start at -1, so a failure before any serial is drawn reports -1. inOrderIdN
            // is overwritten for every data node, so after the loop it holds the last order's id.
            decimal inOrderMainIdN = -1;
            decimal inOrderIdN = -1;
            // Stays -1 on every order unless some DispenseClassId element appears in the input.
            int dispenseClassId = -1;
            int needDispenseClass = 0;
            // Keyed by the order id as a string. The first map gives each order's charge id. The
            // second gives the comma-joined bill ids and is filled only when the orders are
            // executed.
            Dictionary<string, string> dicInOrderIdVsChargeId = new Dictionary<string, string>();
            Dictionary<string, string> dicInOrderIdVsInBillId = new Dictionary<string, string>();
            string inBillId = "";
            #region
            try
            {
                // An existing hisDataObj is reused. Only DeptId, UserSysId, HospitalId and WardId
                // are set here, and the loop overwrites them again.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.DeptId = OrderDeptId;
                hisDataObj.UserSysId = OrderDocId;
                // The ordering doctor must resolve to a system user that is not invalidated. Its
                // hospital becomes the context hospital until the first billing user replaces it.
                SystemUser tmpSysUser = GetSysUser(OrderDocId);
                if (tmpSysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (tmpSysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = tmpSysUser.HospitalId;
                //使用一个事务
                transfer = new Transfer();
                // Every DAL and BL built from this Transfer enlists in the same transaction. Later
                // steps depend on it for rollback, including the order execution further down.
                IDocOrderDAL iDocOrderDal = GetDALInstance<IDocOrderDAL>(transfer);
                //药品处理业务
                FaceDrugInfo faceDrugInfoBLL = new FaceDrugInfo(hisDataObj);
                DocOrder docOrder = new DocOrder();
                //病人信息
                InPatsBL inPatBll = new InPatsBL(hisDataObj);

                PatInHospital tmpPatInHos = inPatBll.GetPatInHospital(PatInHosId);
                //病人科室
                XmlDocument docValue = new XmlDocument();
                // LoadXml throws on malformed input. That exception reaches the outer catch and
                // becomes the error message.
                docValue.LoadXml(InValue);

                if (tmpPatInHos == null)
                {
                    throw new Exception("获取病人信息失败！");
                }

                // A root-level WardId overrides the patient's current ward. A data node can still
                // change the ward later through the ward-by-department setting.
                if (GetXmlNode(docValue, "root", "WardId") != null)
                {
                    hisDataObj.WardId = GetXmlNodeValue(docValue, "root", "WardId");
                }
                else
                {
                    hisDataObj.WardId = tmpPatInHos.PatWardId;
                }

                // The in-patient record supplies the ChargeClassId copied onto every order.
                InPats inPats = inPatBll.GetInPats(tmpPatInHos.InPatId);
                //网报分类
                NetWorkingPatClassBL curNetWorkingPatClassBLL = new NetWorkingPatClassBL(hisDataObj);
                //正式医嘱表操作
                IInOrderDAL iInOrderDal = GetDALInstance<IInOrderDAL>(transfer);

                //费用限制
                FaceLimitCharge faceLimitCharge = new FaceLimitCharge(transfer, hisDataObj);

                //序列号生成
                ICreateSerial createSerial = GetDALInstance<ICreateSerial>(transfer);

                #region
                //判断是否存在发药分类
                XmlElement rootElement = docValue.DocumentElement;
                // GetElementsByTagName searches all descendants, not only direct children. One
                // DispenseClassId anywhere makes it required on every data node, and a node
                // lacking it throws a null reference when parsed.
                XmlNodeList dispenseClassList = rootElement.GetElementsByTagName("DispenseClassId");
                if (dispenseClassList.Count > 0)
                {
                    needDispenseClass = 1;
                }
                #endregion
                // Each matched data node becomes exactly one order. With no matches the lists stay
                // empty.
                XmlNodeList myXn = docValue.SelectNodes("/root/data");
                //获取数据中 医嘱最大序列
                int orderMaxNo = iDocOrderDal.SelectMaxOrderNo(PatInHosId, tmpPatInHos.InPatId);
                orderMaxNo++;
                //医嘱组ID由新序列获取
                inOrderMainIdN = createSerial.GetNewSerial("IN_ORDER_MAIN_ID");


                string billingAddUp = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                #region 业务类
                //病人信息业务类
                FacePatComm facePatComm = new FacePatComm(transfer, hisDataObj);
                //正式医嘱追踪
                IOrderTrackDAL orderTrackDal = GetDALInstance<IOrderTrackDAL>(transfer);

                //执行医嘱
                AbstractOrderExecBL abstractNurseExecLongOrderBLL = OrderClassFactoryBL.GetInstanceOfAbstractOrderExecBL(transfer, hisDataObj);
                //费用限制
                FaceChargeComm faceChargeComm = new FaceChargeComm(transfer, hisDataObj);
                //预交金
                FaceDept faceDept = new FaceDept(transfer, hisDataObj);
                //正式医嘱 
                AbstractInOrderBL currAbstractInOrderBLL = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);
                #endregion



                #region 预出院撤销医嘱控制
                // Failures from here on are caught by the inner catch, which rolls back the
                // Transfer and rethrows. Exceptions thrown before this point, such as an invalid
                // user or a missing patient, go straight to the outer catch without that rollback.
                try
                {
                    //条件判断值
                    string isCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    //允许撤销的收费类型编码(如有多个用“，”分隔)
                    string limitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");

                    // The block applies only when IsCanCancel is exactly "0". Any other value,
                    // including an empty one, lets pre-discharge patients through.
                    if (isCanCancel == "0")
                    {
                        bool isControlPatStatus = false;

                        // Both bounds are exclusive, so PatStatus 2000 and 3000 themselves are not
                        // treated as pre-discharge.
                        if (tmpPatInHos.PatStatus > 2000 && tmpPatInHos.PatStatus < 3000)
                        {
                            if (limitChargeClassId != "")
                            {
                                // The split uses an ASCII comma. For example, with
                                // LimitChargeClassId "3,5" and a patient ChargeClassId of 5, the
                                // second entry matches and the patient is blocked. A ChargeClassId
                                // of 4 matches nothing, so the patient passes. An empty setting
                                // blocks every patient in the range.
                                string[] arr = limitChargeClassId.Split(',');
                                if (arr.Length > 0)
                                {
                                    foreach (string chargeClass in arr)
                                    {
                                        if (chargeClass == tmpPatInHos.ChargeClassId.ToString())
                                        {
                                            isControlPatStatus = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                isControlPatStatus = true;
                            }
                        }

                        if (isControlPatStatus)
                        {
                            //判断是否更改预出院字段
                            string isChangeReqOutText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // Only the wording of the message depends on this setting. In both
                            // cases the exception aborts the whole call.
                            string requestOutDate = isChangeReqOutText == "1" ? "出院" : "预约出院";
                            throw new Exception("病人已" + requestOutDate + "，不能进行操作！");
                        }
                    }
                #endregion

                IList<InBillRecord> listBillRecord = new List<InBillRecord>();
                List<InOrder> listInOrder = new List<InOrder>();
                List<InOrderExtend> listInOrderExtend = new List<InOrderExtend>();
                //检验医嘱修改申请状态
                if (OrderStatus == 7)
                {
                    // Status 7 is stored as 3 on every order built below.
                    OrderStatus = 3;
                }

                // Ids and working values are rebuilt for each node. inOrderMainIdN,
                // dispenseClassId and hisDataObj persist across iterations.
                foreach (XmlNode myXNodeValue in myXn)
                {
                    int orderNo = -1;
                    int netWorkingUploadType = 1;
                    //药品ID
                    decimal drugId = -1;
                    //收费项目
                    decimal chargeId = -1;
                    decimal price;
                    int pairs = 0;
                    //自负比例
                    decimal selfBurdenRatio = 100;
                    int BillingType = 1;
                    string isLimitPrepay = "1";

                    string exeUserSysId = "";
                    string exeDeptId = "";
                    decimal quantity;
                    int drugChargeType;
                    decimal dosage;
                    string dosageUnit;
                    int orderType = 2;//默认2 长期医嘱
                    decimal drugSpecId;
                    string spec;

                    int frequencyId;
                    int usageId;



                    decimal docOrderId = -1;

                    string exeDocId = "";

                    int orderSource = 3;
                    // Each node takes its own timestamp. That one value fills the insert, start,
                    // end, stop, last-exec and last-bill times of the order.
                    DateTime inputTime = hisDataObj.DateTimeNow;

                    string deptId = "";
                    if (needDispenseClass == 1)
                    {
                        dispenseClassId = Int32.Parse(myXNodeValue.SelectSingleNode("DispenseClassId").InnerText);
                    }
                    // These twelve children are required. A missing one makes SelectSingleNode
                    // return null and throws. Non-numeric text in a numeric field throws a
                    // FormatException. Either way the call aborts and everything rolls back.
                    chargeId = decimal.Parse(myXNodeValue.SelectSingleNode("ChargeId").InnerText);
                    quantity = decimal.Parse(myXNodeValue.SelectSingleNode("Quantity").InnerText);
                    price = decimal.Parse(myXNodeValue.SelectSingleNode("Price").InnerText);
                    exeUserSysId = myXNodeValue.SelectSingleNode("ExeUserSysId").InnerText;
                    drugChargeType = int.Parse(myXNodeValue.SelectSingleNode("DrugChargeType").InnerText);
                    dosage = decimal.Parse(myXNodeValue.SelectSingleNode("Dosage").InnerText);
                    dosageUnit = myXNodeValue.SelectSingleNode("DosageUnit").InnerText;
                    drugSpecId = decimal.Parse(myXNodeValue.SelectSingleNode("DrugSpecId").InnerText);
                    spec = myXNodeValue.SelectSingleNode("Spec").InnerText;
                    frequencyId = int.Parse(myXNodeValue.SelectSingleNode("FrequencyId").InnerText);
                    usageId = int.Parse(myXNodeValue.SelectSingleNode("UsageId").InnerText);
                    exeDeptId = myXNodeValue.SelectSingleNode("ExeDeptId").InnerText;

                    // Only an empty billing user is rejected here. A missing ExeUserSysId element
                    // has already thrown above.
                    if (String.IsNullOrEmpty(exeUserSysId))
                    {
                        throw new Exception("计费人员不能为空或者NULL！");
                    }

                    //医嘱次序
                    if (myXNodeValue.SelectSingleNode("OrderNo") != null && myXNodeValue.SelectSingleNode("OrderNo").InnerText != "")
                    {
                        // Optional children keep the defaults declared above when absent or empty:
                        // order number -1, doc order -1, source 3, self-burden ratio 100, order
                        // type 2, upload type 1, pairs 0, billing type 1.
                        orderNo = Int32.Parse(myXNodeValue.SelectSingleNode("OrderNo").InnerText);
                    }
                    //医嘱ID
                    if (myXNodeValue.SelectSingleNode("OrderMainId") != null && myXNodeValue.SelectSingleNode("OrderMainId").InnerText != "")
                    {
                        // Without an OrderMainId the order joins the group from the
                        // IN_ORDER_MAIN_ID serial. A value given on one node stays in effect for
                        // every later node that omits it, because the variable lives outside the
                        // loop.
                        inOrderMainIdN = Decimal.Parse(myXNodeValue.SelectSingleNode("OrderMainId").InnerText);
                    }
                    //临时医嘱ID
                    if (myXNodeValue.SelectSingleNode("DocOrderId") != null && myXNodeValue.SelectSingleNode("DocOrderId").InnerText != "")
                    {
                        docOrderId = Decimal.Parse(myXNodeValue.SelectSingleNode("DocOrderId").InnerText);
                    }
                    //执行人
                    if (myXNodeValue.SelectSingleNode("ExeDocId") != null && myXNodeValue.SelectSingleNode("ExeDocId").InnerText != "")
                    {
                        exeDocId = myXNodeValue.SelectSingleNode("ExeDocId").InnerText;
                    }

                    //医嘱来源

                    if (myXNodeValue.SelectSingleNode("OrderSource") != null && myXNodeValue.SelectSingleNode("OrderSource").InnerText != "")
                    {
                        orderSource = Int32.Parse(myXNodeValue.SelectSingleNode("OrderSource").InnerText);
                    }

                    //自负比例
                    if (myXNodeValue.SelectSingleNode("SelfBurdenRatio") != null && myXNodeValue.SelectSingleNode("SelfBurdenRatio").InnerText != "")
                    {
                        selfBurdenRatio = decimal.Parse(myXNodeValue.SelectSingleNode("SelfBurdenRatio").InnerText);
                    }


                    if (myXNodeValue.SelectSingleNode("IsLimitPrepay") != null && myXNodeValue.SelectSingleNode("IsLimitPrepay").InnerText != "")
                    {
                        isLimitPrepay = myXNodeValue.SelectSingleNode("IsLimitPrepay").InnerText;
                    }

                    if (myXNodeValue.SelectSingleNode("OrderType") != null && myXNodeValue.SelectSingleNode("OrderType").InnerText != "")
                    {
                        // Convert.ToInt32 parses the text, so a non-numeric OrderType throws like
                        // the required fields do.
                        orderType = Convert.ToInt32(myXNodeValue.SelectSingleNode("OrderType").InnerText);
                    }

                    if (myXNodeValue.SelectSingleNode("NetWorkingUpLoadType") != null && myXNodeValue.SelectSingleNode("NetWorkingUpLoadType").InnerText != "")
                    {
                        netWorkingUploadType = Convert.ToInt32(myXNodeValue.SelectSingleNode("NetWorkingUpLoadType").InnerText);
                    }


                    if (myXNodeValue.SelectSingleNode("Pairs") != null && myXNodeValue.SelectSingleNode("Pairs").InnerText != "")
                    {
                        pairs = Convert.ToInt32(myXNodeValue.SelectSingleNode("Pairs").InnerText);
                    }


                    if (myXNodeValue.SelectSingleNode("BillingType") != null && myXNodeValue.SelectSingleNode("BillingType").InnerText != "")
                    {
                        BillingType = Convert.ToInt32(myXNodeValue.SelectSingleNode("BillingType").InnerText);
                    }
                    string getUnit = "";
                    if (myXNodeValue.SelectSingleNode("GetUnit") != null && myXNodeValue.SelectSingleNode("GetUnit").InnerText != "")
                    {
                        getUnit = myXNodeValue.SelectSingleNode("GetUnit").InnerText;
                    }
                    string docInCharge = "";
                    if (myXNodeValue.SelectSingleNode("DocInCharge") != null && myXNodeValue.SelectSingleNode("DocInCharge").InnerText != "")
                    {
                        docInCharge = myXNodeValue.SelectSingleNode("DocInCharge").InnerText;
                    }
                    string deptInCharge = "";
                    if (myXNodeValue.SelectSingleNode("DeptInCharge") != null && myXNodeValue.SelectSingleNode("DeptInCharge").InnerText != "")
                    {
                        deptInCharge = myXNodeValue.SelectSingleNode("DeptInCharge").InnerText;
                    }
                    bool flagContinued = false;
                    if (myXNodeValue.SelectSingleNode("FlagContinued") != null && myXNodeValue.SelectSingleNode("FlagContinued").InnerText != "")
                    {
                        // Convert.ToBoolean accepts only "true" or "false" in any letter case.
                        // Text such as "1" throws and aborts the call.
                        flagContinued = Convert.ToBoolean(myXNodeValue.SelectSingleNode("FlagContinued").InnerText);
                    }
                    //根据开医嘱科室获得病区
                    string isGetWardByOrderDept = ConfigHsz.GetConfigValueForValue("HZFYGLConfig", "HisWebServiceIsGetWardByOrderDept");
                    // An empty setting is treated as "0", which keeps the ward chosen before the
                    // loop.
                    isGetWardByOrderDept = isGetWardByOrderDept == "" ? "0" : isGetWardByOrderDept;


                    //获得人员科室信息
                    SystemUser tmpUser = GetSysUser(exeUserSysId);
                    // Each line's billing user must also exist and be valid. Its department, user
                    // id and hospital then replace the context values, so the last node's user is
                    // the one the later order execution runs as.
                    if (tmpUser == null)
                    {
                        throw new Exception("获取计费人员系统账号信息模型失败！");
                    }
                    if (tmpUser.IsInvalid)
                    {
                        throw new Exception("计费人员系统账号信息已经作废！");
                    }
                    if (tmpUser != null)
                    {
                        deptId = tmpUser.DeptId;
                        hisDataObj.DeptId = deptId;
                        hisDataObj.UserSysId = exeUserSysId;
                        hisDataObj.HospitalId = tmpUser.HospitalId;
                        // The lookup uses the billing user's department just assigned, not
                        // OrderDeptId. If no ward is found, the previous WardId is kept.
                        if (isGetWardByOrderDept == "1")
                        {
                            WardBL wardbll = new WardBL(hisDataObj);
                            Ward wardModel = wardbll.GetWardByUnitDeptId(hisDataObj.DeptId);
                            if (wardModel!=null)
                            {
                                hisDataObj.WardId = wardModel.WardId;
                            }
                        }

                    }

                    //根据药剂类型判断是药品还是药品价格
                    if (drugChargeType == 1 || drugChargeType == 2 || drugChargeType == 3)
                    {
                        // For drug charge types 1 to 3, ChargeId names a drug price row and the
                        // drug id is read from it. For any other type, ChargeId is the drug id
                        // itself.
                        DrugPrice tmpDrugPrice = faceDrugInfoBLL.GetDrugPriceById(chargeId);
                        drugId = tmpDrugPrice.DrugId;
                    }
                    else
                    {
                        drugId = chargeId;
                    }

                    //获得药品详细
                    ZYHISModel.DICT.DrugInfo tmpDrugInfo = faceDrugInfoBLL.GetDrugById(drugId);
                    // A missing drug aborts the whole call, so either every line becomes an order
                    // or none does.
                    if (tmpDrugInfo == null)
                    {
                        throw new Exception("获取药品信息失败！");
                    }
                    //获得正式医嘱ID
                    inOrderIdN = createSerial.GetNewSerial("IN_ORDER_ID");


                    //=============================================

                    InOrder inOrder = new InOrder();
                    // The order takes its name and charge class from the drug record. Ids, dosage
                    // and frequency come from the XML, and the ward, nurse and department come
                    // from the billing-user context set above.
                    inOrder.InOrderId = inOrderIdN;
                    inOrder.PatInHosId = PatInHosId;
                    inOrder.HospitalId = hisDataObj.HospitalId;
                    inOrder.InPatId = tmpPatInHos.InPatId;
                    inOrder.OrderMainId = inOrderMainIdN;
                    inOrder.IsDerive = false; // 是否导出 
                    inOrder.OrderCode = ""; //医嘱组标志 
                    inOrder.DocOrderId = docOrderId;
                    inOrder.OrderNo = orderNo;
                    // The charge id from the input is stored in ChargePrice. The output map
                    // reports it back per order.
                    inOrder.ChargePrice = chargeId;
                    inOrder.DrugProduceId = drugSpecId; //厂家
                    inOrder.Spec = spec;
                    inOrder.OrderClass = tmpDrugInfo.ChargeType;  //费用类别 
                    inOrder.OrderClassName = ""; //费用类名 
                    inOrder.OrderSpecial = tmpDrugInfo.ChargeType;  //医嘱保留分类 
                    inOrder.OrderType = orderType;
                    inOrder.OrderProp = 1;  //医嘱性质 
                    inOrder.OrderSource = orderSource;
                    inOrder.OrderName = tmpDrugInfo.DrugName;
                    inOrder.OrderText = ""; //医嘱文本 
                    inOrder.Price = price;
                    inOrder.Dosage = dosage;
                    inOrder.DosageUnit = dosageUnit;
                    inOrder.UsageId = usageId; //用法 
                    inOrder.FrequencyId = frequencyId; //执行频率 
                    inOrder.GetQuantity = quantity;
                    inOrder.GetUnit = getUnit; //发药单位 
                    inOrder.InsertTime = inputTime;
                    inOrder.InsertTimeSys = inputTime;
                    // Start, end and stop times are all the same timestamp, and ExecTimes is 1, so
                    // each order is recorded as already stopped at entry.
                    inOrder.StartTime = inputTime;
                    inOrder.EndTime = inputTime;
                    inOrder.Duration = -1;
                    inOrder.DurationIntervalTimespanId = -1; //持续单位 
                    inOrder.OrderDeptId = OrderDeptId;
                    inOrder.OrderDocId = OrderDocId;
                    inOrder.OrderStatus = OrderStatus;
                    inOrder.StopDeptId = "";
                    inOrder.StopDocId = "";
                    inOrder.StopTime = inputTime;
                    inOrder.StopTimeSys = inputTime;
                    inOrder.NurseStopTime = inputTime;
                    inOrder.NurseStopTimeSys = inputTime;
                    inOrder.BillingType = BillingType; //首次执行 
                    inOrder.NurseDeptId = deptId;
                    inOrder.NurseId = exeUserSysId;
                    inOrder.StopNurseDeptId = "";
                    inOrder.StopNurseId = "";
                    inOrder.BabyId = -1; //宝宝ID 
                    inOrder.LastExecTime = inputTime;
                    inOrder.LastBillTime = inputTime;
                    inOrder.WardId = hisDataObj.WardId;
                    inOrder.SignNurseId = exeUserSysId;    //护士签名人 
                    inOrder.ExecNurseId = exeUserSysId;    //医嘱执行人 
                    inOrder.SpecialStatus = 0;  //特殊状态 
                    inOrder.Memo = "";
                    inOrder.Speed = decimal.Zero;  //滴速 
                    inOrder.SpeedText = "";
                    inOrder.RelationOrderMainId = decimal.Zero; //关联医嘱号 
                    inOrder.ExecTimes = 1;  //执行次数 
                    inOrder.DispenseStatus = 0;
                    inOrder.SpecialType = 0;
                    inOrder.IsTakemed = false;
                    inOrder.IsContinued = flagContinued;
                    inOrder.IsNoncom = false;
                    inOrder.IsStatus1 = false;
                    inOrder.IsStatus2 = false;
                    inOrder.IsStatus3 = false;
                    inOrder.IsStatus4 = false;
                    inOrder.IsStatus5 = false; //特出背景色 
                    inOrder.Pairs = pairs;
                    inOrder.ExeDeptId = exeDeptId; //执行科室 
                    inOrder.DispenseId = dispenseClassId;
                    inOrder.DrugSelectType = drugChargeType;
                    inOrder.DispenseTimes = 1;
                    inOrder.UsagesForHerbalId = 0;
                    inOrder.SkinTest = -1;
                    inOrder.SkinTestTypeId = -1;
                    inOrder.IsSub = false;
                    inOrder.IsSuper = false;
                    inOrder.ParentChargeId = -1;
                    inOrder.SelfBurdenRatio = selfBurdenRatio;
                    // ChargeClassId comes from the in-patient record, not from the PatInHospital
                    // row checked in the pre-discharge rule.
                    inOrder.ChargeClassId = inPats.ChargeClassId;
                    inOrder.SurgeryInformId = -1;
                    inOrder.ExeDocId = exeDocId;
                    listInOrder.Add(inOrder);

                    // The extension model is reached through the order already added to the list.
                    // It is filled with the same order id and added to its own list, so the two
                    // inserts stay paired row for row.
                    inOrder.InOrderExtendModel.InOrderId = inOrderIdN;
                    inOrder.InOrderExtendModel.NetworkingUploadType = netWorkingUploadType;
                    inOrder.InOrderExtendModel.DocInCharge = docInCharge;
                    inOrder.InOrderExtendModel.DeptInCharge = deptInCharge;
                    listInOrderExtend.Add(inOrder.InOrderExtendModel);
                    //====================================================

                    //获取正式医嘱ID
                    inOrderId = inOrderId + inOrderIdN.ToString() + ",";
                    // The comma-terminated id string is the input for the execution step. This map
                    // feeds the response.
                    dicInOrderIdVsChargeId.Add(inOrderIdN.ToString(), chargeId.ToString());
                }
                //写入入院医嘱中
                flag = iInOrderDal.InsertInOrders(listInOrder);
                // A failed insert rolls back and returns straight away with order id "-1". This
                // return bypasses the outer result building, and code "0" is reported.
                if (!flag)
                {
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    resultMsg = "写入正式医嘱表失败！";
                    return getReturnXmlStr(resultCode, "-1", resultMsg, "");
                }
                // Extension rows are written only after the order rows were accepted.
                flag = iInOrderDal.InsertInOrderExtend(listInOrderExtend);
                if (!flag)
                {
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    resultMsg = "写入正式医嘱扩展表失败！";
                    return getReturnXmlStr(resultCode, "-1", resultMsg, "");
                }
                #region 记录病人在院状态下  不是预出院 开临时医嘱进行收费
                // Orders are executed and billed only for patients whose in-status is 1. For any
                // other status the orders are written but not executed, and the response carries
                // empty inBillId values.
                if (tmpPatInHos.PatInStatus == 1)
                {
                    string res = "";
                    FaceInOrderManage iInOrderManageBLL = new FaceInOrderManage(hisDataObj);
                    ParamOrderExec paramOrderExec = new ParamOrderExec();
                    paramOrderExec.DeptId = hisDataObj.DeptId;
                    paramOrderExec.OperatorId = hisDataObj.UserSysId;
                    // Dropping the final character strips the trailing comma. If this is reached
                    // with no data nodes, inOrderId is empty and Substring throws, which the
                    // catches turn into an error result.
                    string[] arrInOrderId = inOrderId.Substring(0, inOrderId.Length - 1).Split(',');
                    if (arrInOrderId == null || arrInOrderId.Length == 0)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        resultMsg = "获取正式医嘱ID失败！";
                        return getReturnXmlStr(resultCode, "", resultMsg, "");
                    }
                    paramOrderExec.HosIdList.Add(Convert.ToDecimal(tmpPatInHos.PatInHosId));
                    for (int i = 0; i < arrInOrderId.Length; i++)
                    {
                        paramOrderExec.OrderIdList.Add(Convert.ToDecimal(arrInOrderId[i]));
                    }

                    // Execution runs in the same Transfer as the inserts. A non-empty return
                    // string is treated as an error message that rolls everything back and is
                    // returned as the result.
                    res = iInOrderManageBLL.NurseExecLongInOrdersById(paramOrderExec, transfer);
                    if (res != "")
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        resultMsg = res;
                        return getReturnXmlStr(resultCode, "", resultMsg, "");
                    }
                    FaceChargeComm faceChargeCommeMthod = new FaceChargeComm(null, hisDataObj);
                    // Bill records are fetched for the patient and the new order ids. Tables[0] is
                    // read directly, and a null DataSet or zero rows leave the bill map empty.
                    DataSet dsBill = faceChargeCommeMthod.GetInBillRecordByOrderIds(paramOrderExec.HosIdList, paramOrderExec.OrderIdList);
                    if (dsBill != null && dsBill.Tables[0].Rows.Count > 0)
                    {
                        // For each order, all rows are scanned and matching IN_BILL_ID values are
                        // concatenated. At the last row the string is stored and reset. For
                        // example, orders 101 and 102 with rows (101,A), (101,B), (102,C) give
                        // 101→"A,B" and 102→"C". An order with no rows gets an empty string.
                        for (int i = 0; i < arrInOrderId.Length; i++)
                        {
                            for (int j = 0; j < dsBill.Tables[0].Rows.Count; j++)
                            {
                                if (Convert.ToDecimal(arrInOrderId[i]) == Convert.ToDecimal(dsBill.Tables[0].Rows[j]["IN_ORDER_ID"]))
                                {
                                    inBillId += dsBill.Tables[0].Rows[j]["IN_BILL_ID"].ToString() + ",";
                                }
                                if (j == dsBill.Tables[0].Rows.Count - 1)
                                {

                                    // An entry is added for every order id once any rows exist, so
                                    // later key lookups always find a match.
                                    dicInOrderIdVsInBillId.Add(arrInOrderId[i].ToString(), inBillId.TrimEnd(','));
                                    inBillId = "";
                                }
                            }
                        }
                    }
                }
                #endregion
                // Reached only after every step succeeded. Each failure path above rolls back
                // instead of arriving here.
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                // Rolls back the shared Transfer and rethrows, so the outer catch still records
                // the message.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                throw ex;
            }
            #endregion
            }
            catch (Exception ex)
            {
                // The message becomes the result, and the error is logged instead of rethrown, so
                // callers always get an XML string.
                resultMsg = ex.Message;
                ErrorLog.AddErrorLog("LABService.svc", ex, "LabBll.cs>LabInOrderForDrug");
            }
            // Success is judged only by an empty resultMsg. Early returns inside the try never
            // reach this point.
            resultCode = resultMsg == "" ? "1" : "0";
            // This reports the last per-line order id (inOrderIdN), not the group id. It is "-1"
            // on failure.
            inOrderMainId = resultMsg == "" ? inOrderIdN.ToString() : "-1";
            if (resultMsg == "")
            {
                string outStr = "<chargeIdVsOrderIdList>";
                foreach (KeyValuePair<string, string> dicChildren in dicInOrderIdVsChargeId)
                {
                    // If no bill map exists, every order is emitted with an empty inBillId.
                    // Otherwise an order is emitted only when its key is in the bill map, which
                    // holds every order once filled.
                    if (dicInOrderIdVsInBillId.Count > 0)
                    {
                        foreach (KeyValuePair<string, string> dicChildren2 in dicInOrderIdVsInBillId)
                        {
                            if (dicChildren.Key == dicChildren2.Key)
                            {
                                outStr = outStr + "<chargeIdVsOrderId><inOrderId>" + dicChildren.Key + "</inOrderId><chargeId>" + dicChildren.Value + "</chargeId><inBillId>" + dicChildren2.Value + "</inBillId></chargeIdVsOrderId>";
                            }
                        }
                    }
                    else
                    {
                        outStr = outStr + "<chargeIdVsOrderId><inOrderId>" + dicChildren.Key + "</inOrderId><chargeId>" + dicChildren.Value + "</chargeId><inBillId></inBillId></chargeIdVsOrderId>";
                    }
                }
                outStr += "</chargeIdVsOrderIdList>";
                inOrderMainId = resultMsg == "" ? inOrderIdN.ToString() : "-1";
                string outMsg = getReturnXmlStr(resultCode, inOrderMainId, resultMsg,"");
                // Nine characters is the length of "</output>". The fragment is spliced in before
                // the closing tag, which is then appended again. This relies on getReturnXmlStr
                // ending with that tag.
                outMsg = outMsg.Substring(0, outMsg.Length - 9);
                outMsg += outStr;
                outMsg += "</output>";
                return outMsg;
            }
            // Reached only on failure, with code "0", order id "-1" and the caught message.
            return getReturnXmlStr(resultCode, inOrderMainId, resultMsg, "");
        }
    }
}
