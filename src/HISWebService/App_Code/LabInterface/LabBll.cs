/*
 * Records a lab charge for an inpatient as a formal inpatient order. It parses the XML request,
 * checks the ordering doctor and the charging user, and builds the order from the charge-price
 * record and the optional fields. The order and its extension row are written through one
 * Transfer. Status 7 then runs the execution chain: prepayment check, bill records, status update,
 * tracking row, execution plan and an optional doctor order. Any other status only refreshes the
 * prepay balance. The shared fields hisDataObj and transfer carry the user context and the write
 * session between the steps, and failures roll back and come back in the getReturnXmlStr reply.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using ZYHISBLLComm;
using ZYUtilTools;
using ZYHISModel;
using ZYHISDAL;
using System.Collections;
using ZYHISDAL.Order;
using ZYHISBLLComm.DICT;
using ZYHISDAL.COMM;
using ZYHISBLLComm.Order;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// 检验模块业务处理类
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        #region 临床住院

        /// <summary>
        /// 住院直接计费医嘱
        /// </summary>
        /// <param name="PatInHosId">病人住院号</param>
        /// <param name="OrderDocId">医嘱开立人</param>
        /// <param name="OrderDeptId">医嘱开立科室</param>
        /// <param name="OrderStatus">医嘱状态(7-直接处于执行状态的医嘱)</param>
        /// <param name="InValue">入参信息</param>
        /// <returns></returns>
        public string LabInOrderForCharge(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            // The reply is decided at the end from strRetmsg alone: while it stays empty the call
            // counts as a success and the new order id is returned.
            string strRetcode = "0";
            string strRetmsg = "";
            string strHisOrderId = "";
            decimal chargeId;
            decimal orderQty;//原始医嘱数量
            decimal chargePrice;
            string exeUserSysId = "";
            // -1 means the caller sent no id; for ordermainId it causes a fresh IN_ORDER_MAIN_ID
            // serial to be drawn later, while doccorderId is stored as -1 unchanged.
            decimal ordermainId = Decimal.MinusOne;
            decimal doccorderId = Decimal.MinusOne;
            string exeDeptId = "";
            string exeDocId = "";
            // Default order source, replaced only when the request carries an OrderSource node.
            int loc_OrderSource = 13;
            // This default of 100 never reaches the order: without a SelfBurdenRatio node the
            // ratio is looked up from the charge class instead.
            Decimal selfBurdenMinPercentDefaultValue = 100.0M;  //自负比限制（%）
            decimal inOrderId = Decimal.MinusOne;           //住院医嘱号
            // Only the exact string "1" enables the prepayment check on the status-7 path; any
            // other value skips it.
            string isLimitPrepay = "1";    //是否限制预交金
            int orderTypeInput = 2;
            string deptId = "";
            int uploadTypeInput = 1;
            decimal babyIdInput = decimal.MinusOne;
            // Selects between the caller's ratio and the looked-up ratio when the order is filled
            // in.
            bool isSelfBurdenRatioInput = false;   //是否传入自负比
            string deptInChargeInput = ""; //冲销老医保编码-科室编码
            string docInChargeInput = "";  //冲销老医保编码-医师工号
            bool isContinued = false;      //是否需要持续执行
            bool isAddDocOrder = false;    //是否连带补录医嘱
            int frequencyInput = -1;//频率Id
            int usageInput = -1;    //用法Id
            decimal caregiversId = decimal.MinusOne;  //护工Id
            try
            {
                // hisDataObj is a field and is reused if already set; its DeptId and UserSysId are
                // first set to the ordering doctor here and later switched to the charging user.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.DeptId = OrderDeptId;
                hisDataObj.UserSysId = OrderDocId;
                // The ordering doctor must have an existing, non-invalid account; the exception is
                // caught by the outer handler and its text becomes the reply message.
                SystemUser docUser = GetSysUser(OrderDocId);
                if (docUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (docUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // 医嘱开立人，账户账号关联的医院
                string docHospitalId = docUser.HospitalId;
                // Temporary hospital context; it is replaced by the charging user's hospital,
                // which is the value written into the order.
                hisDataObj.HospitalId = docHospitalId;
                //解析入参
                XmlDocument xmlDoc = new XmlDocument();
                // Malformed XML makes LoadXml throw XmlException, which ends the call through the
                // outer handler with that message.
                xmlDoc.LoadXml(InValue);
                // ChargeId, Quantity and Price are mandatory numerics. Price 0 is allowed and
                // later means "use the catalogue price".
                chargeId = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "ChargeId"));
                orderQty = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "Quantity"));
                chargePrice = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "Price"));
                exeUserSysId = GetXmlNodeValue(xmlDoc, "data", "ExeUserSysId");
                // The charging user is mandatory, because it supplies the department, hospital and
                // the nurse fields of the order.
                if (string.IsNullOrEmpty(exeUserSysId))
                {
                    throw new Exception("计费人员不能为空或者NULL！");
                }

                // Optional nodes follow one pattern: an absent node keeps the default above, and a
                // present node is parsed as is. Only FrequencyId, UsageId and CaregiversId further
                // down also skip a node whose InnerText is empty.
                if (GetXmlNode(xmlDoc, "data", "OrderMainId") != null)
                {
                    ordermainId = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "OrderMainId"));

                }
                if (GetXmlNode(xmlDoc, "data", "DocOrderId") != null)
                {
                    doccorderId = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "DocOrderId"));

                }
                if (GetXmlNode(xmlDoc, "data", "ExeDocId") != null)
                {
                    exeDocId = GetXmlNodeValue(xmlDoc, "data", "ExeDocId");
                }

                if (GetXmlNode(xmlDoc, "data", "ExeDeptId") != null)
                {
                    exeDeptId = GetXmlNodeValue(xmlDoc, "data", "ExeDeptId");
                }

                if (GetXmlNode(xmlDoc, "data", "OrderSource") != null)     //医嘱来源
                {
                    loc_OrderSource = Int32.Parse(GetXmlNodeValue(xmlDoc, "data", "OrderSource"));
                }

                if (GetXmlNode(xmlDoc, "data", "SelfBurdenRatio") != null)  //自负比
                {
                    // A caller-supplied ratio is used verbatim and bypasses the charge-class
                    // lookup.
                    selfBurdenMinPercentDefaultValue = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "SelfBurdenRatio"));
                    isSelfBurdenRatioInput = true;
                }

                if (GetXmlNode(xmlDoc, "data", "IsLimitPrepay") != null)  //是否限制预交金
                {
                    // Kept as a raw string; only "1" turns the prepayment check on.
                    isLimitPrepay = GetXmlNodeValue(xmlDoc, "data", "IsLimitPrepay");
                }
                if (GetXmlNode(xmlDoc, "data", "OrderType") != null)  //医嘱类型
                {
                    orderTypeInput = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "OrderType"));
                }
                if (GetXmlNode(xmlDoc, "data", "NetWorkingUpLoadType") != null)  //医保上传类型
                {
                    uploadTypeInput = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "NetWorkingUpLoadType"));
                }

                if (GetXmlNode(xmlDoc, "data", "BabyId") != null)  //新生儿宝宝Id
                {
                    babyIdInput = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "BabyId"));
                }

                if (GetXmlNode(xmlDoc, "data", "DocInCharge") != null)  //医师工号
                {
                    docInChargeInput = GetXmlNodeValue(xmlDoc, "data", "DocInCharge");
                }

                if (GetXmlNode(xmlDoc, "data", "DeptInCharge") != null)  //科室编码
                {
                    deptInChargeInput = GetXmlNodeValue(xmlDoc, "data", "DeptInCharge");
                }

                if (GetXmlNode(xmlDoc, "data", "FlagContinued") != null)  //是否需要持续执行
                {
                    string flagContinued = GetXmlNodeValue(xmlDoc, "data", "FlagContinued");
                    // An empty value means false. Otherwise Convert.ToBoolean needs "true" or
                    // "false" (case and surrounding spaces ignored), so a value such as "1" throws
                    // FormatException and fails the call.
                    isContinued = Convert.ToBoolean(flagContinued == string.Empty ? "false" : flagContinued);
                }
                if (GetXmlNode(xmlDoc, "data", "FlagAddDocOrder") != null)  //是否连带补录医嘱
                {
                    // An empty value counts as "0"; any other text, e.g. "1" or "Y", enables the
                    // follow-up doctor order.
                    string flagAddDocOrder = GetXmlNodeValue(xmlDoc, "data", "FlagAddDocOrder") == "" ? "0" : GetXmlNodeValue(xmlDoc, "data", "FlagAddDocOrder");
                    isAddDocOrder = flagAddDocOrder != "0";
                }
                // Both the node and a non-empty text are required, so an empty FrequencyId leaves
                // the order's frequency at -1 instead of failing the parse.
                if (GetXmlNode(xmlDoc, "data", "FrequencyId") != null && GetXmlNode(xmlDoc, "data", "FrequencyId").InnerText != "")
                {
                    frequencyInput = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "FrequencyId"));
                }
                if (GetXmlNode(xmlDoc, "data", "UsageId") != null && GetXmlNode(xmlDoc, "data", "UsageId").InnerText != "")
                {
                    usageInput = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "UsageId"));
                }
                if (GetXmlNode(xmlDoc, "data", "CaregiversId") != null && GetXmlNode(xmlDoc, "data", "CaregiversId").InnerText != "")
                {
                    caregiversId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "CaregiversId"));
                }
                // The patient's hospital stay must exist; its InPatId, PatStatus, ChargeClassId
                // and PatWardId feed the checks and the order.
                InPatsBL inPatsBll = new InPatsBL(hisDataObj);
                PatInHospital patInHos;
                //病人住院信息
                patInHos = inPatsBll.GetPatInHospital(PatInHosId);
                if (patInHos == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                //查询住院病人信息
                InPats inPatCurr = inPatsBll.GetInPats(patInHos.InPatId);
                //查询费用类别
                NetWorkingPatClassBL netWorkBll = new NetWorkingPatClassBL(hisDataObj);
                //获取医嘱执行时间
                DateTime execTime = hisDataObj.DateTimeNow;
                // A fresh Transfer per call; every DAL and helper below is created on it, so their
                // writes are rolled back together on failure.
                transfer = new Transfer();

                IChargePriceDAL chargePriceDal = base.GetDALInstance<IChargePriceDAL>(transfer);

                InOrder order = new InOrder();

                //计价信息
                ChargePrice chargeInfo;
                // The catalogue record supplies name, spec, unit, type and the sub/super flags. A
                // request Price of 0 with a catalogue price of 12.5 gives an order price of 12.5,
                // while a request Price of 8 stays 8.
                chargeInfo = chargePriceDal.SelectChargePriceById(chargeId);
                if (chargePrice == 0M)
                {
                    chargePrice = chargeInfo.Price;
                }
                //取执行人科室
                SystemUser ExecUser = GetSysUser(exeUserSysId);
                if (ExecUser == null)
                {
                    throw new Exception("获取计费人员系统账号信息模型失败！");
                }
                if (ExecUser.IsInvalid == true)
                {
                    throw new Exception("计费人员系统账号信息已经作废！");
                }

                if (ExecUser != null)
                {
                    // The session context is switched to the charging user: from here on
                    // department, user and hospital come from that account, not from the ordering
                    // doctor.
                    deptId = ExecUser.DeptId;
                    //医嘱科室	
                    hisDataObj.DeptId = deptId;
                    //医嘱医生
                    hisDataObj.UserSysId = exeUserSysId;

                    //医嘱医生，账户账号关联的医院
                    hisDataObj.HospitalId = ExecUser.HospitalId;
                }
                // Without ExeDeptId, the executing department falls back to the charging user's
                // own department.
                if (exeDeptId == "")
                {
                    exeDeptId = deptId;
                }
                // Any exception in this block rolls the transfer back and is rethrown to the outer
                // handler, which turns it into the reply message.
                try
                {
                    // Configuration can block charging for patients whose PatStatus is strictly
                    // between 2000 and 3000. With IsCanCancel "0" and LimitChargeClassId "3,5", a
                    // patient of charge class 5 is blocked and one of class 4 is not. An empty
                    // list blocks every patient in that status range.
                    string strIsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    string strPatClassLimit = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    if (strIsCanCancel == "0")
                    {
                        //要求费别条件
                        bool isValid = false;
                        if (patInHos.PatStatus > 2000 && patInHos.PatStatus < 3000)
                        {
                            if (strPatClassLimit != "")
                            {
                                //判断费别
                                string[] arrPatClass = strPatClassLimit.Split(',');
                                if (arrPatClass.Length > 0)
                                {
                                    foreach (string strItem in arrPatClass)
                                    {
                                        if (strItem == patInHos.ChargeClassId.ToString())
                                        {
                                            isValid = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                isValid = true;
                            }
                        }
                        if (isValid)
                        {
                            string isChangeStatus = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // The wording of the refusal follows a separate setting: "1" uses the
                            // discharged text, anything else the reserved-discharge text.
                            string isValidCost = isChangeStatus == "1" ? "出院" : "预约出院";
                            throw new Exception("病人已" + isValidCost + "，不能进行操作！");
                        }
                    }
                    //医嘱入库成功
                    bool isSucceeded = false;
                    //面向病人	
                    FacePatComm facePat = new FacePatComm(transfer, hisDataObj);
                    //医嘱DAL	
                    IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(transfer);
                    //创建DAL
                    ICreateSerial createDal = GetDALInstance<ICreateSerial>(transfer);

                    InOrderBL inOrderBll = new InOrderBL(hisDataObj);

                    //获取正式医嘱流水号
                    inOrderId = createDal.GetNewSerial("IN_ORDER_ID");
                    //医嘱主要ID赋值
                    if (ordermainId == Decimal.MinusOne)
                    {
                        ordermainId = createDal.GetNewSerial("IN_ORDER_MAIN_ID");
                    }
                    //医嘱基本信息
                    order.InOrderId = inOrderId;    //医嘱ID 	 
                    order.PatInHosId = PatInHosId;  //病人住院ID
                    order.HospitalId = hisDataObj.HospitalId;   //医院ID 
                    order.InPatId = patInHos.InPatId;   //病人ID 	  	 
                    order.OrderMainId = ordermainId;     //频次组合医嘱ID
                    order.IsDerive = false;     //是否为衍生医嘱 
                    order.OrderCode = "";   //医嘱代码 
                    order.DocOrderId = doccorderId;    //对应的医生医嘱ID
                    order.OrderNo = -1;     //正式医嘱号 	 
                    order.ChargePrice = chargeInfo.ChargeId;    //计价项ID 	 
                    order.DrugProduceId = Decimal.MinusOne;     //药品厂家ID 
                    //获取药品规格
                    if (GetXmlNode(xmlDoc, "data", "Spec") != null)
                    {
                        order.Spec = GetXmlNodeValue(xmlDoc, "data", "Spec");
                    }
                    else
                    {
                        order.Spec = chargeInfo.Spec; //规格 
                    }

                    order.OrderClass = -1;    //医嘱类别 
                    order.OrderClassName = "";  //医嘱类别名称
                    order.OrderSpecial = chargeInfo.ChargeType;   //医嘱特性
                    order.OrderType = orderTypeInput;  //医嘱类型
                    order.OrderProp = 2;    //医嘱性质
                    order.OrderSource = loc_OrderSource; //医嘱来源
                    order.OrderName = chargeInfo.ChargeName;  //医嘱名称
                    order.OrderText = "";   //医嘱内容 
                    order.Price = chargePrice;  //单价 
                    // Dosage is fixed at 1; the charged amount is carried by GetQuantity, taken
                    // from the request Quantity.
                    order.Dosage = 1;   //单次剂量 
                    order.DosageUnit = "";  //剂量单位 
                    order.UsageId = usageInput; //用法ID 
                    order.FrequencyId = frequencyInput; //频率ID 
                    order.GetQuantity = orderQty;  //领药数量 
                    order.GetUnit = chargeInfo.MeasureUnitName;    //领药单位 
                    order.InsertTime = execTime;  //录入时间 
                    order.InsertTimeSys = execTime;   //录入时间系统 
                    order.StartTime = execTime;   //开始时间 
                    order.EndTime = execTime;     //结束时间 
                    order.Duration = 0;     //持续时间
                    order.DurationIntervalTimespanId = -1;  //持续时间间隔时间段 
                    order.OrderDeptId = OrderDeptId;     //医嘱科室 
                    order.OrderDocId = OrderDocId;  //医嘱医生 
                    order.OrderStatus = OrderStatus;    //医嘱状态 
                    order.StopDeptId = "";  //停止科室 
                    order.StopDocId = "";   //停止医生 
                    order.StopTime = execTime;    //停止时间 
                    order.StopTimeSys = execTime; //停止时间系统 
                    order.NurseStopTime = execTime;   //护士停止时间 
                    order.NurseStopTimeSys = execTime;    //护士停止时间系统 
                    order.BillingType = 1;  //计费类型 
                    order.NurseDeptId = deptId;    //护士科室 
                    // The charging user fills the executing, signing and executing-nurse fields,
                    // and its department is the nurse department.
                    order.NurseId = exeUserSysId;   //执行护士 
                    order.StopNurseDeptId = ""; //停止护士科室 
                    order.StopNurseId = "";     //停止护士 
                    order.BabyId = babyIdInput;    //婴儿ID 
                    order.LastExecTime = execTime;    //最后执行时间 
                    order.LastBillTime = execTime;    //最后计费时间 
                    order.WardId = patInHos.PatWardId;  //病区ID 
                    order.SignNurseId = exeUserSysId;   //核对护士 
                    order.ExecNurseId = exeUserSysId;   //执行护士 
                    order.SpecialStatus = 0;    //特殊状态 
                    order.Memo = "";    //备注 
                    order.Speed = 0;    //执行速度 
                    order.SpeedText = "";   //执行速度文本 
                    order.RelationOrderMainId = 0;  //相关医嘱ID 
                    order.ExecTimes = 1;    //已执行次数 
                    order.DispenseStatus = 0;   //发药状态 
                    order.SpecialType = 0;  //特殊类型 
                    order.IsTakemed = false;    //是否自备 
                    order.IsContinued = isContinued;  //是否需要持续执行 
                    order.IsNoncom = false; //是否仅登录 
                    order.IsStatus1 = false;    //是否状态医嘱1 
                    order.IsStatus2 = false;    //是否状态医嘱2 
                    order.IsStatus3 = false;    //是否状态医嘱3 
                    order.IsStatus4 = false;    //是否状态医嘱4 
                    order.IsStatus5 = false;    //是否状态医嘱5 
                    order.Pairs = 1;   //医保套数
                    order.ExeDeptId = exeDeptId;    //执行科室    
                    order.DispenseId = 0;   //领药人 
                    order.DrugSelectType = 1;   //选药单类型 
                    order.DispenseTimes = 1;    //发药总次数 
                    order.UsagesForHerbalId = -1;   //中药用法ID 
                    order.SkinTest = -1;    //皮试状态 
                    order.SkinTestTypeId = -1;  //皮试状态类型 
                    order.IsSub = chargeInfo.IsSub;   //是否为附材 
                    order.IsSuper = chargeInfo.IsSuper;   //是否超量 
                    order.ParentChargeId = Decimal.MinusOne;  //主项目ID 
                    // Either the caller's ratio or the charge-class ratio for the patient's class
                    // and the item's charge code.
                    if (isSelfBurdenRatioInput)
                    {
                        order.SelfBurdenRatio = selfBurdenMinPercentDefaultValue;
                    }
                    else
                    {
                        order.SelfBurdenRatio = netWorkBll.GetChargeClassNotNetWorkSelfBurdenRatio(inPatCurr.ChargeClassId, 2, inPatCurr.InPatId, 2, chargeInfo.ChargeCode);
                    }
                    order.ChargeClassId = inPatCurr.ChargeClassId;   //费别 		
                    order.SurgeryInformId = Decimal.MinusOne;   //对应的手术申请单号
                    order.ExeDocId = exeDocId;  //执行医生
                    // If the order insert reports failure, the method rolls back and returns a
                    // failure reply directly, so this path does not reach the error log.
                    isSucceeded = inOrderDAL.InsertInOrders(order);
                    //记录出入库错误
                    if (!isSucceeded)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        strRetmsg = "写入正式医嘱表失败！";
                        return getReturnXmlStr("0", "-1", strRetmsg, "");
                    }
                    //新增正式医嘱扩展表
                    order.InOrderExtendModel.InOrderId = inOrderId;
                    order.InOrderExtendModel.NetworkingUploadType = uploadTypeInput;  //上传标志
                    order.InOrderExtendModel.DocInCharge = docInChargeInput;   //医师工号
                    order.InOrderExtendModel.DeptInCharge = deptInChargeInput; //科室编码
                    order.InOrderExtendModel.CaregiversId = caregiversId;     //护工
                    isSucceeded = inOrderDAL.InsertInOrderExtend(order.InOrderExtendModel);
                    if (!isSucceeded)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        strRetmsg = "写入正式医嘱扩展表失败！";
                        return getReturnXmlStr("0", "-1", strRetmsg, "");
                    }
                    // Status 7 runs the full execution chain inside the same transfer. Each step
                    // that reports false rolls back and returns its own message with id -1.
                    if (OrderStatus == 7)   //直接处于执行状态的医嘱
                    {
                        string serIdStr = "";
                        IList<decimal> serIdList = new List<decimal>();
                        serIdList.Add(inOrderId);
                        IOrderTrackDAL trackDal = GetDALInstance<IOrderTrackDAL>(transfer);
                        AbstractOrderExecBL execBll = OrderClassFactoryBL.GetInstanceOfAbstractOrderExecBL(transfer, hisDataObj);
                        FaceChargeComm chargeFaceComm = new FaceChargeComm(transfer, hisDataObj);
                        FaceDept deptFace = new FaceDept(transfer, hisDataObj);
                        IInOrderDAL inorderDal = GetDALInstance<IInOrderDAL>(transfer);
                        //限制计费
                        FaceLimitCharge LimitChargeInstance = new FaceLimitCharge(transfer, hisDataObj);
                        //病人信息
                        string patInfo = facePat.GetInPatBedNoAndNameByHosId(PatInHosId);
                        //获取医生站的数据
                        AbstractInOrderBL inOrderBllExec = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);
                        string errorTip = "";
                        // The prepayment check covers only this order's id list. When the
                        // PatPreferentialType setting is "5" the checker's own errorTip is shown;
                        // otherwise a generic shortfall message naming the patient.
                        if (isLimitPrepay == "1")   //考虑预交金是否够用
                        {
                            ParamPatCharge paramPatCharge = new ParamPatCharge();
                            paramPatCharge.PatInHosId = PatInHosId;
                            paramPatCharge.InOrderIdList = serIdList;
                            paramPatCharge.OrderProperty = OrderPropertyEnum.计费;
                            paramPatCharge.IsOnlyLimitChargeThisTime = true;
                            if (LimitChargeInstance.CheckInPatPrepayLeftForClinical(paramPatCharge, ref errorTip, 0) == false)  //判断是否可以计费
                            {
                                string patPreferentialType = ConfigContent.GetConfigValue("PatPreferentialType");
                                if (patPreferentialType == "5")
                                {
                                    throw new Exception(errorTip);
                                }
                                else
                                {
                                    throw new Exception("患者 " + patInfo + " 费用不足，不能执行项目！");
                                }
                            }
                        }
                        // The list holds one id, so the joined string is just that id without a
                        // comma, e.g. "12345".
                        serIdStr = StringHelper.GetStrJoinFromList(serIdList, ",");
                        IList<InOrder> inOrders = new List<InOrder>();
                        inOrders.Add(order);
                        // A non-empty tip from the order-state check aborts the charge, with the
                        // patient's bed and name prefixed.
                        string tipMsg = inOrderBllExec.CheckCureOrderIsInvalid(inOrders, "0"); //核对医嘱状态是否更改
                        if (tipMsg != "")
                        {
                            throw new Exception("患者 " + patInfo + " " + tipMsg);
                        }
                        string msgTip = "";
                        //写入在院费用流水记录-计费
                        IList<InBillRecord> listInBill = inOrderBllExec.CreateInBillRecordForExecCureOrder(inOrders, ref msgTip, "0");
                        //更新医嘱执行标记
                        foreach (ZYHISModel.InOrder orderSub in inOrders)
                        {
                            //编辑医嘱扩展表
                            orderSub.InOrderExtendModel.InBillRecordFlagExe = 1;
                        }
                        // The bill records are written before the status change and the tracking
                        // row, so a failed insert stops the chain before the order is marked
                        // executed.
                        isSucceeded = chargeFaceComm.AddInBillRecord(listInBill);
                        //记录出入库错误
                        if (!isSucceeded)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            strRetmsg = "写入费用记录失败！";
                            return getReturnXmlStr("0", "-1", strRetmsg, "");
                        }
                        // The order is set to the requested status (7) by its id string.
                        isSucceeded = inOrderBllExec.ModiInOrderStatusForNurseExec(PatInHosId, serIdStr, OrderStatus, -1, Decimal.MinusOne, 0, "");
                        //记录出入库错误
                        if (!isSucceeded)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            strRetmsg = "更新医嘱状态失败！";
                            return getReturnXmlStr("0", "-1", strRetmsg, "");
                        }
                        //写入医嘱跟踪记录-计费
                        isSucceeded = trackDal.InsertOrderTrackByInOrderIdStr(serIdStr, 111, "");
                        if (!isSucceeded)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            strRetmsg = "写入医嘱跟踪记录失败！";
                            return getReturnXmlStr("0", "-1", strRetmsg, "");
                        }
                        //医嘱执行计划
                        ParamOrderPreExecPlan paramPlan = new ParamOrderPreExecPlan();
                        paramPlan.PatInHosId = PatInHosId;
                        paramPlan.IdList = serIdList;
                        paramPlan.StandardDate = hisDataObj.DateTimeNow.Date;
                        isSucceeded = execBll.AddOrderPreExecByInOrderFrequency(paramPlan);
                        //记录出入库错误
                        if (!isSucceeded)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            strRetmsg = "写入医嘱预执行计划失败！";
                            return getReturnXmlStr("0", "-1", strRetmsg, "");
                        }
                        //是否连带补录医嘱
                        if (isAddDocOrder)
                        {
                            // The follow-up doctor order is created from this order only when
                            // FlagAddDocOrder was set, under the ordering doctor.
                            FaceDocOrders loc_FaceDocOrders = new FaceDocOrders(transfer, hisDataObj);
                            isSucceeded = loc_FaceDocOrders.CreateDocOrdersByInOrders(PatInHosId, serIdStr, babyIdInput,
                                21, OrderDocId, "0");
                            if (!isSucceeded)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                strRetmsg = "补录医嘱失败！";
                                return getReturnXmlStr("0", "-1", strRetmsg, "");
                            }
                        }
                    }
                    else
                    {
                        //更新在院病人押金余额
                        isSucceeded = facePat.ModiInPatPrepayLeftById(PatInHosId);

                        //记录出入库错误
                        if (!isSucceeded)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            strRetmsg = "更新患者当前押金余额失败！";
                            return getReturnXmlStr("0", "-1", strRetmsg, "");
                        }
                    }
                    // ExecuteAll is reached only after every earlier step has reported success.
                    transfer.ExecuteAll();

                    IList<decimal> idList123 = new List<decimal>();
                    //病床信息变化
                    idList123.Add(PatInHosId);
                    // After the commit, the single-disease bill update runs only when the bed-list
                    // setting is "1"; an empty setting counts as "0".
                    string strShowSingle = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                    if (strShowSingle == "")
                    {
                        strShowSingle = "0";
                    }
                    InOrderBL loc_InOrderBL = new InOrderBL(hisDataObj);
                    if (strShowSingle == "1")
                    {
                        loc_InOrderBL.UpdateSingleDiseaseBill(idList123);
                    }
                }
                catch (Exception errorCharge)
                {
                    // The rollback happens before the rethrow, so no partial order or bill data
                    // from this transfer is kept.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw errorCharge;
                }
            }
            catch (Exception ex)
            {
                // The message becomes the reply text and is logged with the service and method
                // name.
                strRetmsg = ex.Message;
                ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabInOrderForCharge");
            }
            // No message gives code "1" and the new order id; otherwise code "0" and id "-1". For
            // example, a blocked discharge returns "0", "-1" and the refusal text.
            strRetcode = strRetmsg == "" ? "1" : "0";
            strHisOrderId = strRetmsg == "" ? inOrderId.ToString() : "-1";
            return getReturnXmlStr(strRetcode, strHisOrderId, strRetmsg, "");
        }
        #endregion

    }
}
