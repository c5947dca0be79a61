/*
 * Records externally charged inpatient items as formal orders inside one Transfer, and reports
 * back the new order ids. LabInOrdersForCharge first checks the ordering doctor and the
 * pre-discharge restriction. It then turns each /root/data node of the XML request into an InOrder
 * row plus an extend row. With OrderStatus 7 it goes on to check the balance, write bill records,
 * update status, write tracking rows and add a pre-execution plan; otherwise it only updates the
 * prepay balance. A failure while writing rolls back the shared transfer, and each return path
 * wraps its result with getReturnXmlStr; CreateDocOrderTable separately builds an empty order
 * DataTable schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Xml;
using ZYUtilTools;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISModel;
using ZYHISBLLComm.Order;
using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISDAL.Order;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// 业务逻辑层
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        #region 诊间支付
        //20150112增加 处理LABINTERFACE.svc传过来的诊间支付操作

        /// <summary>
        /// 处理诊间支付操作
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LabInOrdersForCharge(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            // ExecStatus, exception and errcode2 become the three values passed to getReturnXmlStr
            // at the end: status 1 with the order list on success, or status 0 with -1 and the
            // error message otherwise.
            string ExecStatus = "0";
            string exception = "";
            string errcode2 = "";
            //是否需要检查患者余额
            string isLimitChargeValue = "1";

            //收集所有医嘱的HVBarCode信息
            Dictionary<string, Tuple<string, string>> inOrderIdForInOrderChargeIdVSHVBarCode = new Dictionary<string, Tuple<string, string>>();

            // The outer try turns any exception, including those rethrown by the inner handler,
            // into an error message and a log entry instead of letting it leave the method. The
            // early returns further down bypass it and write no log entry.
            try
            {
                #region//基础数据对象构建
                // hisDataObj is a field kept between calls and created only on first use. Its
                // DeptId, UserSysId and HospitalId are set here from the ordering doctor and
                // overwritten for each data node from that node's charge user, so helpers built
                // after the loop see the last node's user context.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.DeptId = OrderDeptId;
                hisDataObj.UserSysId = OrderDocId;
                // The ordering doctor must exist and must not be invalidated before anything is
                // parsed or written; either failure throws straight to the outer handler.
                SystemUser sysUser = this.GetSysUser(OrderDocId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = sysUser.HospitalId;
                //参数解析
                XmlDocument xmldoc = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not fetch external entities or DTDs
                // referenced by the request text.
                xmldoc.XmlResolver = null;
                // Parsing happens before transfer exists and outside the inner try, so malformed
                // XML fails without any rollback step, directly in the outer catch.
                xmldoc.LoadXml(InValue);


                // Each data element under root describes one item to charge. An empty list creates
                // no orders, yet control still reaches the OrderStatus branch after the loop.
                XmlNodeList dataList = xmldoc.SelectNodes("/root/data");

                // A fresh Transfer is created on each call and handed to every DAL and Face helper
                // below, so RollbackTran and ExecuteAll all act on this one object.
                transfer = new Transfer();
                #endregion//基础数据对象构建

                // The inner try exists so that any exception during the checks or writes marks the
                // transfer failed and rolls it back before the exception is rethrown.
                try
                {
                    #region 数据检查

                    InPatsBL inPatBLL = new InPatsBL(hisDataObj);
                    PatInHospital patInHos = inPatBLL.GetPatInHospital(PatInHosId);
                    if (patInHos == null)
                    {
                        throw new Exception("获取病人信息失败！");
                    }

                    // InPats supplies ChargeClassId and InPatId for the self-burden ratio lookup
                    // and for the order's charge class, while the pre-discharge restriction below
                    // reads ChargeClassId from patInHos instead.
                    InPats inPat = inPatBLL.GetInPats(patInHos.InPatId);
                    string flagCChargeValue = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");//预约出院费用管理`病人诊间支付、预约出院参数配置`是否允许取消预约出院
                    string LimitChargeClassIdValue = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    // The restriction applies only when IsCanCancel is exactly "0"; any other
                    // configured value lets patients in the pre-discharge status range through.
                    if (flagCChargeValue == "0")//如果"病人诊间支付、预约出院参数配置"中不允许取消预约出院
                    {
                        // flagC ends true only for a patient whose PatStatus lies strictly between
                        // 2000 and 3000 (2001 to 2999) and whose charge class is covered by the
                        // rule below.
                        bool flagC = false;

                        //判断客户端的计费类型是否存在限制计费类型的配置信息，如果有，该计费类型是否允许操作
                        if (patInHos.PatStatus > 2000 && patInHos.PatStatus < 3000)//判断预约出院状态
                        {
                            // An empty LimitChargeClassId blocks every charge class; otherwise
                            // only classes in the comma list are blocked. With "3,5", a patient of
                            // class 5 is blocked and class 4 passes. Entries are compared as exact
                            // strings, so "3, 5" would not match class 5.
                            if (LimitChargeClassIdValue != "")
                            {
                                string[] LimitChargeClassIdValueLst = LimitChargeClassIdValue.Split(',');
                                if (LimitChargeClassIdValueLst.Length > 0)
                                {
                                    foreach (string v in LimitChargeClassIdValueLst)
                                    {
                                        if (v == patInHos.ChargeClassId.ToString())
                                        {
                                            flagC = true;//当前计费类型在限制计费类型中，不允许操作
                                        }
                                    }
                                }
                            }
                            else
                            {
                                flagC = true;//当前计费类型不受限制，不允许操作
                            }
                        }

                        if (flagC)
                        {
                            //获取病患的HIS状态名称
                            string optFlagValue = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            string flagOPTString = "";
                            // The error wording follows IsChangeReqOutHospitalText: "1" selects
                            // 出院, and any other value selects 预约出院.
                            if (optFlagValue == "1")
                            {
                                flagOPTString = "出院";
                            }
                            else
                            {
                                flagOPTString = "预约出院";
                            }
                            throw new Exception("病人已" + flagOPTString + "，不能进行操作！");
                        }
                    }

                    #endregion

                    // isLab is reused. Inside the loop it first records whether the node supplied
                    // SelfBurdenRatio, then holds each insert result, and it is reset to false at
                    // the end of each iteration so the next node starts clean. After the loop it
                    // holds the result of each OrderStatus 7 step in turn.
                    bool isLab = false;
                    #region 变量定义

                    // All three DAL instances and faceComm share the transfer, so their writes
                    // succeed or roll back together with the rest of this call.
                    var chargeDAL = GetDALInstance<IChargePriceDAL>(transfer);   //计费项目字典操作接口
                    var inOrderDAL = GetDALInstance<IInOrderDAL>(transfer);//正式医嘱表

                    var serialDAL = GetDALInstance<ICreateSerial>(transfer);
                    FacePatComm faceComm = new FacePatComm(transfer, hisDataObj);



                    // inOrderList and inOrdIds collect only orders whose main and extend rows were
                    // both inserted. They feed the billing, status, tracking and plan steps after
                    // the loop.
                    IList<InOrder> inOrderList = new List<InOrder>();
                    IList<decimal> inOrdIds = new List<decimal>();


                    #endregion

                    #region 写入数据

                    foreach (XmlNode dataNode in dataList)
                    {

                        decimal chargeId;    //计费项目Id
                        decimal quantity;    //数量
                        decimal price;       //单价

                        string exeUserSysId = "";                    //计费人员id

                        // orderMainId -1 means no group was given. Nodes that send the same
                        // OrderMainId are stored under one main id, and each node without one gets
                        // its own new main id.
                        decimal orderMainId = -1;                 //(彼此关联医嘱)主医嘱ID 页面进去值赋的是-1 非页面进去值赋的新生成值
                        decimal docOrderId = -1;                  //医嘱ID
                        string exeDoctor = "";                       //执行医生
                        string exeDept = "";                         //执行科室
                        int orderSource = 13;         //医嘱来源
                        decimal selfBurdenRatioValue = 100;            //自付比例
                        // isLimitChargeValue is reset for every node, so the balance check after
                        // the loop follows the IsLimitPrepay of the last node only. When there are
                        // no nodes it stays "1".
                        isLimitChargeValue = "1";
                        int orderType = 2;
                        string noterNurseValue = "";
                        int netWorkingUploadType = 1;
                        decimal babyId = -1;
                        string hvBarCode = "";
                        string deptInCharge = "";
                        string docInCharge = "";
                        bool isContinued = false;
                        int frequencyId = -1;
                        int usageId = -1;
                        decimal caregiversId = -1;

                        // ChargeId, Quantity, Price and ExeUserSysId are required. A missing
                        // element makes SelectSingleNode return null and the InnerText access
                        // throws, and a malformed number makes Parse throw; either way the
                        // transfer is rolled back. The optional elements below keep their defaults
                        // when absent or empty.
                        chargeId = decimal.Parse(dataNode.SelectSingleNode("ChargeId").InnerText);
                        quantity = decimal.Parse(dataNode.SelectSingleNode("Quantity").InnerText);
                        price = decimal.Parse(dataNode.SelectSingleNode("Price").InnerText);
                        exeUserSysId = dataNode.SelectSingleNode("ExeUserSysId").InnerText;
                        if (string.IsNullOrEmpty(exeUserSysId))
                            throw new Exception("计费人员不能为空或者NULL！");
                        if (dataNode.SelectSingleNode("OrderMainId") != null && dataNode.SelectSingleNode("OrderMainId").InnerText != "")
                            orderMainId = decimal.Parse(dataNode.SelectSingleNode("OrderMainId").InnerText);
                        if (dataNode.SelectSingleNode("DocOrderId") != null && dataNode.SelectSingleNode("DocOrderId").InnerText != "")
                            docOrderId = decimal.Parse(dataNode.SelectSingleNode("DocOrderId").InnerText);
                        if (dataNode.SelectSingleNode("ExeDocId") != null && dataNode.SelectSingleNode("ExeDocId").InnerText != "")
                            exeDoctor = dataNode.SelectSingleNode("ExeDocId").InnerText;
                        if (dataNode.SelectSingleNode("ExeDeptId") != null && dataNode.SelectSingleNode("ExeDeptId").InnerText != "")
                            exeDept = dataNode.SelectSingleNode("ExeDeptId").InnerText;
                        if (dataNode.SelectSingleNode("OrderSource") != null && dataNode.SelectSingleNode("OrderSource").InnerText != "")
                            orderSource = int.Parse(dataNode.SelectSingleNode("OrderSource").InnerText);
                        // Supplying SelfBurdenRatio both sets the ratio and, through isLab, skips
                        // the computed ratio lookup for this node.
                        if (dataNode.SelectSingleNode("SelfBurdenRatio") != null && dataNode.SelectSingleNode("SelfBurdenRatio").InnerText != "")
                        {
                            selfBurdenRatioValue = decimal.Parse(dataNode.SelectSingleNode("SelfBurdenRatio").InnerText);
                            isLab = true;
                        }
                        if (dataNode.SelectSingleNode("IsLimitPrepay") != null && dataNode.SelectSingleNode("IsLimitPrepay").InnerText != "")
                        {
                            isLimitChargeValue = dataNode.SelectSingleNode("IsLimitPrepay").InnerText;            //是否需要检查全院统一限价，0不检查，1检查
                        }
                        if (dataNode.SelectSingleNode("OrderType") != null && dataNode.SelectSingleNode("OrderType").InnerText != "")
                        {
                            orderType = Convert.ToInt32(dataNode.SelectSingleNode("OrderType").InnerText); //医嘱类型检验2，护理6
                        }

                        if (dataNode.SelectSingleNode("NetWorkingUpLoadType") != null && dataNode.SelectSingleNode("NetWorkingUpLoadType").InnerText != "")
                        {
                            netWorkingUploadType = Convert.ToInt32(dataNode.SelectSingleNode("NetWorkingUpLoadType").InnerText); //新农合上传方式
                        }

                        if (dataNode.SelectSingleNode("BabyId") != null && dataNode.SelectSingleNode("BabyId").InnerText != "")
                        {
                            babyId = Convert.ToDecimal(dataNode.SelectSingleNode("BabyId").InnerText); //婴儿ID
                        }

                        if (dataNode.SelectSingleNode("HVBarCode") != null && dataNode.SelectSingleNode("HVBarCode").InnerText != "")
                        {
                            hvBarCode = dataNode.SelectSingleNode("HVBarCode").InnerText;
                        }
                        if (dataNode.SelectSingleNode("DeptInCharge") != null && dataNode.SelectSingleNode("DeptInCharge").InnerText != "")
                        {
                            deptInCharge = dataNode.SelectSingleNode("DeptInCharge").InnerText;
                        }
                        if(dataNode.SelectSingleNode("DocInCharge")!=null && dataNode.SelectSingleNode("DocInCharge").InnerText != "")
                        {
                            docInCharge = dataNode.SelectSingleNode("DocInCharge").InnerText;
                        }
                        // FlagContinued goes through Convert.ToBoolean, so it must read True or
                        // False in any case; a value such as 1 throws and aborts the call.
                        if (dataNode.SelectSingleNode("FlagContinued") != null && dataNode.SelectSingleNode("FlagContinued").InnerText != "")
                        {
                            isContinued = Convert.ToBoolean(dataNode.SelectSingleNode("FlagContinued").InnerText);
                        }
                        if (dataNode.SelectSingleNode("FrequencyId") != null && dataNode.SelectSingleNode("FrequencyId").InnerText != "")
                        {
                            frequencyId = Convert.ToInt32(dataNode.SelectSingleNode("FrequencyId").InnerText);
                        }
                        if (dataNode.SelectSingleNode("UsageId") != null && dataNode.SelectSingleNode("UsageId").InnerText != "")
                        {
                            usageId = Convert.ToInt32(dataNode.SelectSingleNode("UsageId").InnerText);
                        }
                        if (dataNode.SelectSingleNode("CaregiversId") != null && dataNode.SelectSingleNode("CaregiversId").InnerText != "")
                        {
                            caregiversId = Convert.ToDecimal(dataNode.SelectSingleNode("CaregiversId").InnerText);
                        }
                        
                        // A new NetWorkingPatClassBL is built for each node, and it is used only
                        // when the node did not supply SelfBurdenRatio.
                        NetWorkingPatClassBL patClassBLL = new NetWorkingPatClassBL(hisDataObj);

                        //数据库服务器时间
                        DateTime nowTime = hisDataObj.DateTimeNow;
                        //写入表医嘱表数据
                        InOrder inOrderModel = new InOrder();

                        // The charge dictionary row supplies the name, spec, unit, type and
                        // sub/super flags for the order. A Price of 0 means the dictionary price
                        // is used: Price 0 with a dictionary price of 8.5 stores 8.5, while Price
                        // 12 stores 12.
                        ChargePrice chargePriceModel = chargeDAL.SelectChargePriceById(chargeId);
                        if (price == 0)
                        {
                            price = chargePriceModel.Price;
                        }
                        // Each node's charge user is validated like the ordering doctor. That
                        // user's department then becomes the nurse department, the default
                        // execution department and the new department of hisDataObj.
                        SystemUser exeUserInfo = this.GetSysUser(exeUserSysId);//查询计费人员权限信息
                        if (exeUserInfo == null)
                        {
                            throw new Exception("获取计费人员系统账号信息模型失败！");
                        }
                        if (exeUserInfo.IsInvalid)
                        {
                            throw new Exception("计费人员系统账号信息已经作废！");
                        }
                        if (exeUserInfo != null)
                        {
                            noterNurseValue = exeUserInfo.DeptId;
                            hisDataObj.DeptId = noterNurseValue;
                            hisDataObj.UserSysId = exeUserSysId;
                            hisDataObj.HospitalId = exeUserInfo.HospitalId;
                        }
                        // When ExeDeptId is absent, the order executes in the charge user's
                        // department.
                        if (exeDept == "")
                            exeDept = noterNurseValue;

                        // Ids come from named serials. An OrderMainId of -1, whether defaulted or
                        // sent explicitly, triggers a new main id.
                        decimal inOrderId = serialDAL.GetNewSerial("IN_ORDER_ID");
                        if (orderMainId == -1)
                            orderMainId = serialDAL.GetNewSerial("IN_ORDER_MAIN_ID");

                        inOrderModel.InOrderId = inOrderId;
                        inOrderModel.PatInHosId = PatInHosId;
                        inOrderModel.HospitalId = hisDataObj.HospitalId;
                        inOrderModel.InPatId = patInHos.InPatId;
                        inOrderModel.OrderMainId = orderMainId;
                        inOrderModel.IsDerive = false;
                        inOrderModel.OrderCode = "";
                        inOrderModel.DocOrderId = docOrderId;
                        inOrderModel.OrderNo = -1;
                        inOrderModel.ChargePrice = chargePriceModel.ChargeId;
                        inOrderModel.DrugProduceId = -1;//表示非药品
                        // A non-empty Spec in the node overrides the dictionary spec.
                        if (dataNode.SelectSingleNode("Spec") != null && dataNode.SelectSingleNode("Spec").InnerText != "")
                        {
                            inOrderModel.Spec = dataNode.SelectSingleNode("Spec").InnerText;
                        }
                        else
                        {
                            inOrderModel.Spec = chargePriceModel.Spec;
                        }
                        inOrderModel.OrderClass = -1;
                        inOrderModel.OrderClassName = "";
                        inOrderModel.OrderSpecial = chargePriceModel.ChargeType;
                        inOrderModel.OrderType = orderType;//医嘱类型（2）检验医嘱
                        inOrderModel.OrderProp = 2; //医嘱性质（1长期，2临时）
                        inOrderModel.OrderSource = orderSource;
                        inOrderModel.OrderName = chargePriceModel.ChargeName;
                        inOrderModel.OrderText = "";
                        inOrderModel.Price = price;
                        inOrderModel.Dosage = 1;//药剂量（处方药技员传1）---开药时，取自药品字典表的处方药剂量
                        inOrderModel.DosageUnit = "";
                        inOrderModel.UsageId = usageId;
                        inOrderModel.FrequencyId = frequencyId;
                        inOrderModel.GetQuantity = quantity;
                        inOrderModel.GetUnit = chargePriceModel.MeasureUnitName;
                        // Every time field takes the same database time read for this node, so the
                        // insert, start, end, stop and last-bill times all coincide.
                        inOrderModel.InsertTime = nowTime;//输入时间（执行）
                        inOrderModel.InsertTimeSys = nowTime;
                        inOrderModel.StartTime = nowTime;//开始时间（执行）
                        inOrderModel.EndTime = nowTime;//结束时间（执行）
                        inOrderModel.Duration = 0;
                        inOrderModel.DurationIntervalTimespanId = -1;
                        inOrderModel.OrderDeptId = OrderDeptId;//开立科室
                        inOrderModel.OrderDocId = OrderDocId;//医哪
                        // The caller's OrderStatus is stored on every order, and after the loop it
                        // also decides between immediate billing (7) and a balance update only.
                        inOrderModel.OrderStatus = OrderStatus;  //医嘱状态（7编辑状态，4辑入状态）
                        inOrderModel.StopDeptId = "";
                        inOrderModel.StopDocId = "";
                        inOrderModel.StopTime = nowTime;
                        inOrderModel.StopTimeSys = nowTime;
                        inOrderModel.NurseStopTime = nowTime;
                        inOrderModel.NurseStopTimeSys = nowTime;
                        inOrderModel.BillingType = 1;   //计费属性(0正记,1记费,2不记费)
                        inOrderModel.NurseDeptId = noterNurseValue;
                        inOrderModel.NurseId = exeUserSysId;
                        inOrderModel.StopNurseDeptId = "";
                        inOrderModel.StopNurseId = "";
                        inOrderModel.BabyId = babyId;
                        inOrderModel.LastExecTime = nowTime;
                        inOrderModel.LastBillTime = nowTime;
                        inOrderModel.WardId = patInHos.PatWardId;
                        inOrderModel.SignNurseId = exeUserSysId;
                        inOrderModel.ExecNurseId = exeUserSysId;
                        inOrderModel.SpecialStatus = 0;
                        inOrderModel.Memo = "";
                        inOrderModel.Speed = 0;
                        inOrderModel.SpeedText = "";
                        inOrderModel.RelationOrderMainId = 0;
                        inOrderModel.ExecTimes = 1;
                        inOrderModel.DispenseStatus = 0;
                        inOrderModel.SpecialType = 0;
                        //扩展表的字段
                        inOrderModel.IsTakemed = false;
                        inOrderModel.IsContinued = isContinued;
                        inOrderModel.IsNoncom = false;
                        inOrderModel.IsStatus1 = false;
                        inOrderModel.IsStatus2 = false;
                        inOrderModel.IsStatus3 = false;
                        inOrderModel.IsStatus4 = false;
                        inOrderModel.IsStatus5 = false;
                        inOrderModel.Pairs = 1;
                        inOrderModel.ExeDeptId = exeDept;
                        inOrderModel.DispenseId = 0;
                        inOrderModel.DrugSelectType = 1;
                        inOrderModel.DispenseTimes = 1;
                        inOrderModel.UsagesForHerbalId = -1;
                        inOrderModel.SkinTest = -1;
                        inOrderModel.SkinTestTypeId = -1;
                        inOrderModel.IsSub = chargePriceModel.IsSub;  //药品子项标识(0非子项1子项)
                        inOrderModel.IsSuper = chargePriceModel.IsSuper;
                        inOrderModel.ParentChargeId = -1;//父费用ID
                        // A node-supplied ratio is used as given. Otherwise the ratio is looked up
                        // from the inpatient's charge class, InPatId and the dictionary charge
                        // code.
                        if (isLab)
                            inOrderModel.SelfBurdenRatio = selfBurdenRatioValue;
                        else
                            inOrderModel.SelfBurdenRatio = patClassBLL.GetChargeClassNotNetWorkSelfBurdenRatio(inPat.ChargeClassId, 2, inPat.InPatId, 2, chargePriceModel.ChargeCode);
                        inOrderModel.ChargeClassId = inPat.ChargeClassId;
                        inOrderModel.SurgeryInformId = -1;//手术通知单号
                        inOrderModel.ExeDocId = exeDoctor;
                        #region 写入正式医嘱表orderinfo

                        // A false result from either insert marks the transfer failed, rolls it
                        // back and returns a failure response at once. This skips the outer catch
                        // and its error log.
                        isLab = inOrderDAL.InsertInOrders(inOrderModel);
                        if (!isLab)
                        {
                            transfer.LastOperationSuccess = false; //记录失败是防止后面操作成功再把事物提交
                            transfer.RollbackTran();    //回滚事物
                            exception = "写入正式医嘱表失败！";
                            return getReturnXmlStr("0", "-1", exception, "");
                        }
                        #endregion
                        #region 写入正式医嘱扩展表ORDER_EXTEND中的表inOrderModel.ExtendModel
                        //造数据
                        inOrderModel.InOrderExtendModel.InOrderId = inOrderId;
                        // The extend row is keyed by the same inOrderId and carries the networking
                        // upload type, the responsible department and doctor, and the caregiver.
                        inOrderModel.InOrderExtendModel.NetworkingUploadType = netWorkingUploadType;
                        inOrderModel.InOrderExtendModel.DeptInCharge = deptInCharge;
                        inOrderModel.InOrderExtendModel.DocInCharge = docInCharge;
                        inOrderModel.InOrderExtendModel.CaregiversId = caregiversId;
                        isLab = inOrderDAL.InsertInOrderExtend(inOrderModel.InOrderExtendModel);
                        if (!isLab)
                        {
                            transfer.LastOperationSuccess = false; //记录失败是防止后面操作成功再把事物提交
                            transfer.RollbackTran();    //回滚事物
                            exception = "写入正式医嘱扩展表失败！";
                            return getReturnXmlStr("0", "-1", exception, "");
                        }
                        #endregion
                        inOrderList.Add(inOrderModel);
                        inOrdIds.Add(inOrderId);

                        isLab = false;

                        // The response map is keyed by the order id as text and keeps the charge
                        // id and HVBarCode. It is filled only after both inserts succeed, and it
                        // is reported only when the whole call succeeds.
                        inOrderIdForInOrderChargeIdVSHVBarCode.Add(inOrderId.ToString(), new Tuple<string, string>(chargeId.ToString(), hvBarCode));

                    }

                    #region "医嘱状态直接为已收费"
                    // Status 7 runs the full charge chain in a fixed order: balance check, order
                    // validation, bill records, status update, tracking rows and pre-execution
                    // plan. Each step uses either the comma-joined id string or the id list built
                    // in the loop.
                    if (OrderStatus == 7)
                    {
                        //医嘱ID拼接字符串
                        string inOrderIdStr = StringHelper.GetStrJoinFromList(inOrdIds, ",");

                        //得到ORDER_TRACK实例
                        IOrderTrackDAL inOrderTrackInfoDAL = this.GetDALInstance<IOrderTrackDAL>(transfer);
                        //获取HISModel执行医嘱的对象
                        AbstractOrderExecBL orderExecBll = OrderClassFactoryBL.GetInstanceOfAbstractOrderExecBL(transfer, hisDataObj);
                        //获取公共对象
                        FaceChargeComm faceCharge = new FaceChargeComm(transfer, hisDataObj);
                        FaceDept faceDept = new FaceDept(transfer, hisDataObj);
                        IInOrderDAL inOrderInfoDAL = this.GetDALInstance<IInOrderDAL>(transfer);
                        FaceLimitCharge limitChargeComm = new FaceLimitCharge(transfer, hisDataObj);
                        //得到当前登录病人床号
                        string patInfo = faceComm.GetInPatBedNoAndNameByHosId(PatInHosId);

                        //医嘱BLL操作实例
                        AbstractInOrderBL inOrderBasedBLL = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);
                        string errCode = "";

                        #region 判断金额是否大于患者余额
                        // The balance check runs when the last node's IsLimitPrepay is "1", and
                        // IsOnlyLimitChargeThisTime limits it to the orders created in this call.
                        if (isLimitChargeValue == "1")
                        {
                            //检查门诊患者余额是否足够,检查出院时是否余额足够
                            ParamPatCharge paramModel = new ParamPatCharge();
                            paramModel.PatInHosId = PatInHosId;
                            paramModel.InOrderIdList = inOrdIds;
                            paramModel.OrderProperty = OrderPropertyEnum.LongTime;
                            paramModel.IsOnlyLimitChargeThisTime = true;

                            string message = "";
                            if (!limitChargeComm.CheckInPatPrepayLeftForClinical(paramModel, ref message, 0))
                            {
                                // With PatPreferentialType "5", the check's own message is shown;
                                // otherwise a generic message names the patient through patInfo.
                                string patPreferentialType = ConfigContent.GetConfigValue("PatPreferentialType");
                                if (patPreferentialType == "5")
                                {
                                    throw new Exception(message);
                                }
                                else
                                {
                                    throw new Exception("患者 " + patInfo + " 费用不足，不能执行项目！");
                                }
                            }
                        }
                        #endregion

                        #region 写费用记录表
                        // CheckCureOrderIsInvalid returns an empty string when every order passes.
                        // Any other text aborts the whole call before bill records are built.
                        string message2 = inOrderBasedBLL.CheckCureOrderIsInvalid(inOrderList, "0");//执行检查检验医嘱
                        if (message2 != "")
                        {
                            throw new Exception("患者 " + patInfo + " " + message2);
                        }

                        errCode = "";
                        //针对药品执行的费用记录(IN_BILLRECORD)的金额为正数
                        IList<InBillRecord> inBillRecordList =
                        inOrderBasedBLL.CreateInBillRecordForExecCureOrder(inOrderList, ref errCode, "0");

                        // InBillRecordFlagExe is set on the in-memory extend models after their
                        // rows were inserted and before AddInBillRecord runs.
                        foreach (InOrder order in inOrderList)
                        {
                            order.InOrderExtendModel.InBillRecordFlagExe = 1;
                        }
                        isLab = faceCharge.AddInBillRecord(inBillRecordList);

                        if (!isLab)
                        {
                            transfer.LastOperationSuccess = false; //记录失败是防止后面操作成功再把事物提交
                            transfer.RollbackTran();    //回滚事物
                            exception = "写入费用记录失败！";
                            return getReturnXmlStr("0", "-1", exception, "");
                        }
                        #endregion

                        #region 修改ORDER_INFO的医嘱执行状态 为编辑状态
                        // Status 7 is written for all ids in inOrderIdStr through the
                        // nurse-execution status update.
                        isLab = inOrderBasedBLL.ModiInOrderStatusForNurseExec(PatInHosId, inOrderIdStr, 7, -1, -1, 0, "");
                        if (!isLab)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            exception = "更新医嘱状态失败！";
                            return getReturnXmlStr("0", "-1", exception, "");
                        }
                        #endregion

                        #region 写入医嘱跟踪表ORDER_TRACK
                        // Tracking rows are written for the ids in inOrderIdStr, using code 111 as
                        // given.
                        isLab = inOrderTrackInfoDAL.InsertOrderTrackByInOrderIdStr(inOrderIdStr,
                                111, "");
                        if (!isLab)
                        {
                            transfer.LastOperationSuccess = false; //记录失败是防止后面操作成功再把事物提交
                            transfer.RollbackTran();    //回滚事物
                            exception = "写入医嘱跟踪记录失败！";
                            return getReturnXmlStr("0", "-1", exception, "");
                        }
                        #endregion

                        #region 写入处置医嘱预执行计划（门诊诊间支付）
                        // The plan is built from each order's frequency, starting on the date part
                        // of the current database time.
                        ParamOrderPreExecPlan paramModel2 = new ParamOrderPreExecPlan();
                        paramModel2.PatInHosId = PatInHosId;   //住院标识
                        paramModel2.IdList = inOrdIds;   //医嘱Id集合
                        paramModel2.StandardDate = this.hisDataObj.DateTimeNow.Date;
                        isLab = orderExecBll.AddOrderPreExecByInOrderFrequency(paramModel2);
                        if (!isLab)
                        {
                            transfer.LastOperationSuccess = false; //记录失败是防止后面操作成功再把事物提交
                            transfer.RollbackTran();    //回滚事物
                            exception = "写入医嘱预执行计划失败！";
                            return getReturnXmlStr("0", "-1", exception, "");
                        }
                        #endregion

                    }
                    else
                    {
                        //判断完之后，病人余额减少了，要更新余额
                        #region 更新患者当前押金余额
                        isLab = faceComm.ModiInPatPrepayLeftById(PatInHosId);
                        // Outside status 7 no bill records are written; only the patient's prepay
                        // balance is updated through faceComm.
                        if (!isLab)
                        {
                            transfer.LastOperationSuccess = false; //记录失败是防止后面操作成功再把事物提交
                            transfer.RollbackTran();    //回滚事物
                            exception = "更新患者当前押金余额失败！";
                            return getReturnXmlStr("0", "-1", exception, "");
                        }
                        #endregion
                    }
                    #endregion
                    #endregion
                }
                catch (Exception ee)
                {
                    // Rollback happens before the rethrow, so the outer catch only has to record
                    // the message.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw ee;
                }
                // ExecuteAll runs only when the inner block finished without an exception or an
                // early return.
                transfer.ExecuteAll();

                #region 更新病人最昂贵疾病，与对应的费用百分比
                //病人Id集合
                List<decimal> patInHosIdList = new List<decimal>();
                patInHosIdList.Add(PatInHosId);
                //获取“床位一览表”中的配置处理——是基本信息与上次接诊医生，还是最昂贵病的疾病与当前诊病医生的切换
                string isShowSingleDisease = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");
                // An empty IsShowSingleDisease counts as "0", and only "1" recomputes the
                // single-disease data for this patient. An exception there still makes the
                // response report failure, although ExecuteAll has already run.
                if (isShowSingleDisease == "")
                    isShowSingleDisease = "0";

                InOrderBL new_InOrder = new InOrderBL(this.hisDataObj);
                //重新更新首页单病种获取
                if (isShowSingleDisease == "1")
                {
                    new_InOrder.UpdateSingleDiseaseBill(patInHosIdList);
                }
                #endregion
            }
            catch (Exception ee)
            {
                // Only the message is kept for the response, and the log entry names the service
                // and the method.
                exception = ee.Message;
                //将异常信息记录到日志文件
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", ee.Message, "LabBll.cs>LabInOrdersForCharge");
            }

            // Success is judged purely by whether an error message was recorded.
            ExecStatus = (exception != "" ? "0" : "1");
            // For order 1001 with charge 55 and barcode B1, the entry is
            // <chargeIdVsOrderId><inOrderId>1001</inOrderId><chargeId>55</chargeId><HVBarCode>B1</HVBarCode></chargeIdVsOrderId>.
            // Without a barcode, the HVBarCode element is left out.
            string returnData = "<chargeIdVsOrderIdList>";
            foreach (KeyValuePair<string, Tuple<string, string>> kvp in inOrderIdForInOrderChargeIdVSHVBarCode)
            {
                if (kvp.Value.Item2 != "" && kvp.Value.Item2 != null)
                {
                    returnData += "<chargeIdVsOrderId>" + "<inOrderId>" + kvp.Key + "</inOrderId>" + "<chargeId>" + kvp.Value.Item1 + "</chargeId>" + "<HVBarCode>" + kvp.Value.Item2 + "</HVBarCode>" + "</chargeIdVsOrderId>";
                }
                else
                {
                    returnData += "<chargeIdVsOrderId>" + "<inOrderId>" + kvp.Key + "</inOrderId>" + "<chargeId>" + kvp.Value.Item1 + "</chargeId>" + "</chargeIdVsOrderId>";
                }
            }
            returnData += "</chargeIdVsOrderIdList>";
            // On failure errcode2 is -1, and the order list built above is dropped.
            errcode2 = (exception != "" ? "-1" : returnData);

            return getReturnXmlStr(ExecStatus, errcode2, exception, "");
        }

        #endregion


        #region 由LABINTERFACE.svc过来的方法 对其它接口的影响要注意
        /// <summary>
        /// Builds an empty DataTable whose column names and types form the doc-order schema. Rows
        /// added by callers must use these exact names, including SELF_BURDEN_RATIO and the
        /// lower-case firstExeTime.
        /// </summary>
        public DataTable CreateDocOrderTable()
        {
            DataTable docTable = new DataTable();
            docTable.Columns.Add("OrderMainId", typeof(string));
            docTable.Columns.Add("PatInHosId", typeof(string));
            docTable.Columns.Add("InPatId", typeof(string));
            docTable.Columns.Add("OrderId", typeof(string));
            docTable.Columns.Add("OrderNo", typeof(string));
            docTable.Columns.Add("DrugId", typeof(string));
            docTable.Columns.Add("OrderClassId", typeof(string));
            docTable.Columns.Add("OrderClassName", typeof(string));
            docTable.Columns.Add("OrderSpecial", typeof(string));
            docTable.Columns.Add("OrderType", typeof(string));
            docTable.Columns.Add("OrderProp", typeof(string));
            docTable.Columns.Add("OrderSource", typeof(string));
            docTable.Columns.Add("OrderName", typeof(string));
            docTable.Columns.Add("OrderText", typeof(string));
            docTable.Columns.Add("OrderShow", typeof(string));
            docTable.Columns.Add("Price", typeof(string));
            docTable.Columns.Add("DrugSpecId", typeof(string));
            docTable.Columns.Add("Spec", typeof(string));
            docTable.Columns.Add("DrugChargeType", typeof(string));
            docTable.Columns.Add("Quantity", typeof(string));
            docTable.Columns.Add("Dosage", typeof(string));
            docTable.Columns.Add("DosageUnit", typeof(string));
            docTable.Columns.Add("UsageId", typeof(string));
            docTable.Columns.Add("UsageName", typeof(string));
            // FrequencyId, OrderDocId and FlagContinued are int columns. Every other column is a
            // string, so callers store numbers, times and flags as text.
            docTable.Columns.Add("FrequencyId", typeof(int));
            docTable.Columns.Add("FrequencyName", typeof(string));
            docTable.Columns.Add("InsertTime", typeof(string));
            docTable.Columns.Add("InsertTimeSys", typeof(string));
            docTable.Columns.Add("DurationIntervalTimespanId", typeof(string));
            docTable.Columns.Add("OrderDeptId", typeof(string));
            docTable.Columns.Add("OrderDocId", typeof(int));
            docTable.Columns.Add("OrderStatus", typeof(string));
            docTable.Columns.Add("BabyId", typeof(string));
            docTable.Columns.Add("BabyIsUse", typeof(string));
            docTable.Columns.Add("Memo", typeof(string));
            docTable.Columns.Add("Speed", typeof(string));
            docTable.Columns.Add("SpeedText", typeof(string));
            docTable.Columns.Add("FlagTakeMed", typeof(string));
            docTable.Columns.Add("FlagStatus1", typeof(string));
            docTable.Columns.Add("FlagStatus2", typeof(string));
            docTable.Columns.Add("FlagStatus4", typeof(string));
            docTable.Columns.Add("FlagStatus5", typeof(string));
            docTable.Columns.Add("FlagContinued", typeof(int));
            docTable.Columns.Add("FlagNoncom", typeof(string));
            docTable.Columns.Add("FlagAdd", typeof(string));
            docTable.Columns.Add("Pairs", typeof(string));
            docTable.Columns.Add("ExeDeptId", typeof(string));
            docTable.Columns.Add("AmountPrePackage", typeof(string));
            docTable.Columns.Add("DosePreUnit", typeof(string));
            docTable.Columns.Add("DrugReimburse", typeof(string));
            docTable.Columns.Add("PackageUnitId", typeof(string));
            docTable.Columns.Add("PackageUnitName", typeof(string));
            docTable.Columns.Add("UsagesForHerbalId", typeof(string));
            docTable.Columns.Add("StStatus", typeof(string));
            docTable.Columns.Add("SkinTest", typeof(string));
            docTable.Columns.Add("SkinTestResultName", typeof(string));
            docTable.Columns.Add("SkinTestFlagOk", typeof(string));
            docTable.Columns.Add("SkinTestTypeId", typeof(string));
            docTable.Columns.Add("SELF_BURDEN_RATIO", typeof(string));
            docTable.Columns.Add("ChargeType", typeof(string));
            docTable.Columns.Add("IsNetWorkingItem", typeof(string));
            docTable.Columns.Add("IsNetWorkingUpLoad", typeof(string));
            docTable.Columns.Add("firstExeTime", typeof(string));
            docTable.Columns.Add("IsSpareComputeConfig", typeof(string));
            docTable.Columns.Add("DocOrderId", typeof(string));
            // Each call returns a new table with columns only and no rows.
            return docTable;
        }
        #endregion

    }
}
