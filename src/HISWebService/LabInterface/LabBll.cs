/*
 * Creates inpatient doctor orders from an XML request and signs them, either by a list of order
 * main IDs or all at once by order type. LabInDocOrdersMcu turns each data element into a DocOrder
 * plus a tracking row and an extension row, and may add a ward reminder. All these writes go
 * through one Transfer object, which ends in ExecuteAll or in RollbackTran on a failure path.
 * LABInOrdersSign and LABInOrdersSignAll can first check the patient's prepayment, standard orders
 * before temporary ones, then sign and add a ward reminder if none exists yet. All three reuse or
 * create hisDataObj, check the staff account, and report "1" through getReturnXmlStr only when msg
 * stays empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using ZYHISBLLAdmin;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.Order;
using ZYHISDAL;
using ZYHISDAL.Clinic;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYHISModel.Clinic;
using ZYHISModel.COMM;
using ZYUtilTools;
using ZYHISModel.Dict;
using System.Xml;
using System.Data.SqlClient;

namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// 该类提供医疗社区服务
        /// </summary>
        public string LabInDocOrdersMcu(decimal PatInHosId, string OrderDocId, string OrderDeptId, string DiagnosisInfoStr, int OrderStatus,string InValue)
        {
            // resultState and orderId are recomputed from msg at the end, so these initial values
            // only matter to the early returns, which pass their own literals.
            string resultState = "0";
            string msg = "";
            string orderId = "";
            string addrequestId = "";
            // A new Transfer per call is handed to every DAL instance and BLL that writes below,
            // so the order, track and extension rows for all data elements end in the single
            // ExecuteAll near the end or in RollbackTran on a failure path.
            transfer = new Transfer();
            // Overwritten for every data element, so the returned ID is that of the last order
            // created; if root holds no data elements the loop never runs, ExecuteAll still runs
            // and the reply is success with ID -1.
            decimal docOrderId = -1;
            try
            {
                bool isOk = false;
                // An existing hisDataObj is reused, but its DeptId, UserSysId and HospitalId are
                // overwritten for this call, so values from an earlier call don't carry over.
                if (hisDataObj == null)
                {
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                this.hisDataObj.DeptId = OrderDeptId;
                this.hisDataObj.UserSysId = OrderDocId;
                // A missing or invalidated account throws before anything is written; the outer
                // catch turns the text into msg and the reply becomes state "0" with ID -1.
                SystemUser sysUser = this.GetSysUser(OrderDocId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // The hospital comes from the ordering doctor's account, not from the request, and
                // is copied onto every DocOrder below.
                this.hisDataObj.HospitalId = sysUser.HospitalId;  //这里獲取該醫生系統帳號的醫院ID並給hisDataObj賦值

                // The two config values are a two-level switch: OrderPreExec is read only when
                // IsOpen is "1", and an empty value counts as "0", so isOpenOrderPreConfig is "1"
                // only when both are set.
                string isOpenOrderPreInter = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "IsOpen");
                isOpenOrderPreInter = isOpenOrderPreInter == "" ? "0" : isOpenOrderPreInter;
                string isOpenOrderPreConfig = "0";
                if (isOpenOrderPreInter == "1")
                {
                    isOpenOrderPreConfig = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "OrderPreExec");
                    isOpenOrderPreConfig = isOpenOrderPreConfig == "" ? "0" : isOpenOrderPreConfig;
                }


                // inBLL is built on hisDataObj alone, so these patient reads don't go through
                // transfer.
                InPatsBL inBLL = new InPatsBL(hisDataObj);

                // The PatInHospital record gives the InPatId used for the sort number, the
                // inpatient record and the order itself.
                PatInHospital patInhos = inBLL.GetPatInHospital(PatInHosId);
                if (patInhos == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                // inPat supplies ChargeClassId for every order and the IDs used by the self-burden
                // ratio lookup.
                InPats inPat = inBLL.GetInPats(patInhos.InPatId);
                NetWorkingPatClassBL patClassBll = new NetWorkingPatClassBL(hisDataObj);
                // Malformed InValue makes XDocument.Parse throw, which lands in the outer catch
                // with nothing written yet.
                XDocument doc = XDocument.Parse(InValue);
                XElement root = doc.Element("root"); //进入root标签获取下面的 data标签
                foreach (XElement item in root.Elements("data"))
                {
                    // OrderId, Quantity, Memo, ExeDeptId and BabyId are read without a null check,
                    // so a missing one throws before the inner try; the outer catch then rolls
                    // back the orders already written for earlier data elements.
                    decimal orderid = decimal.Parse(item.Element("OrderId").Value);   //医嘱ID 查询医嘱字典表（ cfg_ in_orders）
                    decimal quantity = decimal.Parse(item.Element("Quantity").Value); //数量
                    string memo = item.Element("Memo").Value;  //备注
                    string ExeDeptId = item.Element("ExeDeptId").Value;//取医嘱对应的执行科目
                    decimal babyId = decimal.Parse(item.Element("BabyId").Value);//婴儿ID
                    // Optional elements below keep sentinel defaults (-1, empty string, or
                    // decimal.MinusOne) when absent, and those sentinels are written to the order
                    // as they are.
                    int frequencyId = -1;//频次ID
                    if(item.Element("FrequencyId") !=null)
                    {
                       frequencyId = int.Parse(item.Element("FrequencyId").Value);
                    }
                    decimal dosage = -1; //剂量
                    if (item.Element("Dosage") != null)
                    {
                        dosage = decimal.Parse(item.Element("Dosage").Value);
                    }
                    string dosageUnit = "";//剂量单位
                    if (item.Element("DosageUnit") != null)
                    {
                        dosageUnit = item.Element("DosageUnit").Value;
                    }
                    // RelationOrderMainId is parsed here into relationMain, while the value put on
                    // the order is parsed again from the element further down.
                    decimal relationMain = decimal.MinusOne;//关联记录ID
                    if (item.Element("RelationOrderMainId") != null)
                    {
                        relationMain = decimal.Parse(item.Element("RelationOrderMainId").Value);
                    }                            

                    //自付比例
                    decimal selfRatio = 100;
                    // isFlag records whether SelfBurdenRatio was sent at all, because the default
                    // 100 alone can't tell a sent 100 from an absent element; when unset, the
                    // ratio is looked up from the charge class instead.
                    bool isFlag = false;
                    if (item.Element("SelfBurdenRatio") != null)
                    {
                        selfRatio = decimal.Parse(item.Element("SelfBurdenRatio").Value);
                        isFlag = true;
                    }

                    //医嘱来源
                    int orderSource = 100;
                    if (item.Element("OrderSource") != null)
                    {
                        orderSource = int.Parse(item.Element("OrderSource").Value);
                    }

                    string orderShow = "";//批量退费写入医嘱用的医嘱显示名称（标准医嘱名）
                    if (item.Element("OrderShow")!=null)
                    {
                        orderShow = item.Element("OrderShow").Value;
                    }

                    // InsertTime defaults to the server time from hisDataObj; a supplied value can
                    // differ from it, and with the pre-exec config and IsAdd it also moves the
                    // planned execution window.
                    DateTime InsertTime = hisDataObj.DateTimeNow;
                    if (item.Element("InsertTime") != null)
                    {
                        InsertTime = Convert.ToDateTime(item.Element("InsertTime").Value);
                    }

                    // Convert.ToBoolean accepts only "true" or "false" in any case, so "1" in
                    // IsAdd, IsSave or FlagContinued throws FormatException, unlike FlagStatus2,
                    // which compares against "1".
                    bool isAdd = false;
                    if (item.Element("IsAdd") != null)
                    {
                        isAdd = Convert.ToBoolean(item.Element("IsAdd").Value);
                    }

                    bool isSave = false;
                    if (item.Element("IsSave") != null)
                    {
                        isSave = Convert.ToBoolean(item.Element("IsSave").Value);
                    }

                    decimal id1 =decimal.MinusOne;
                    if (item.Element("Id1") != null)
                    {
                        id1 = decimal.Parse(item.Element("Id1").Value);
                    }

                    string col1 = "";
                    if (item.Element("Col1") != null)
                    {
                        col1 = item.Element("Col1").Value;
                    }
                    // Defaults to a short order; OrderType decides below whether the planned stop
                    // time is one day or fifty years away.
                    int orderType = (int)OrderTypeEnum.SHORT;
                    if (item.Element("OrderType") != null)
                    {
                        orderType = Convert.ToInt32(item.Element("OrderType").Value);
                    }

                    // Only the exact text "1" gives true; any other value, including "true",
                    // leaves the flag false without an error.
                    bool flagStauts2 = false;
                    if (item.Element("FlagStatus2") != null)
                    {
                        flagStauts2 = item.Element("FlagStatus2").Value == "1" ? true : false;
                    }
                    

                    //校验入参
                    decimal RequestId = decimal.MinusOne;
                    // RequestFormId is copied to the extension row as RequestId; Convert.ToDecimal
                    // throws on non-numeric text.
                    if (item.Element("RequestFormId") != null)
                    {
                        RequestId = Convert.ToDecimal(item.Element("RequestFormId").Value);
                    }

                    int RequestType = -1;//先把默认值设置为-1
                    if (item.Element("RequestType") != null)
                    {
                        RequestType = Convert.ToInt32(item.Element("RequestType").Value);
                    }

                    // Defaults to 1 when absent and goes to the extension row unchanged.
                    int NetWorkingUpLoadType = 1;
                    if (item.Element("NetWorkingUpLoadType") != null)
                    {
                        NetWorkingUpLoadType = Convert.ToInt32(item.Element("NetWorkingUpLoadType").Value);
                    }

                    bool isContinued = false;
                    if (item.Element("FlagContinued") != null)
                    {
                        isContinued = Convert.ToBoolean(item.Element("FlagContinued").Value);
                    }

                    // The DAL is bound to transfer, so its reads and writes share the call's
                    // rollback and ExecuteAll.
                    IDocOrderDAL docOrderDal = GetDALInstance<IDocOrderDAL>(transfer);
                    DocOrder docOrder = new DocOrder();
                    // Taken once per data element, so every system time on this order and its
                    // extension row is the same instant.
                    DateTime dateTimeNow = (DateTime)hisDataObj.DateTimeNow;
                    // The inner try rolls back and rethrows on any exception raised while building
                    // and writing this one order.
                    try
                    {
                        
                        // The new order sorts after the patient's current highest sort number,
                        // e.g. a maximum of 12 gives 13.
                        int sortNO = docOrderDal.SelectMaxOrderNo(PatInHosId, patInhos.InPatId);//在该病人该就诊次数最大的排序号上加1
                        sortNO = sortNO + 1;
                        ICreateSerial createSerailDAL = GetDALInstance<ICreateSerial>(transfer);
                        // Two serials are drawn per data element: IN_ORDER_ID for DocOrderId and
                        // IN_ORDER_MAIN_ID for OrderMainId, so every order created here is its own
                        // main order.
                        docOrderId = createSerailDAL.GetNewSerial("IN_ORDER_ID");

                        //获取医嘱
                        decimal orderMainId = createSerailDAL.GetNewSerial("IN_ORDER_MAIN_ID");
                        docOrder.OrderMainId = orderMainId;
                        IDictionary<string, string> itemDataRow = new Dictionary<string, string>();
                        // The dictionary row for OrderId supplies the execution dept default,
                        // ORDER_TYPE, class ID and name, order name, PRICE and FLAG_ST; the parses
                        // below throw on non-numeric text in those columns.
                        itemDataRow = docOrderDal.SelectOrderDict(orderid);//根据传入的医嘱ID 查询 医嘱字典表
                        docOrder.BabyId = babyId;
                        docOrder.BackStatus = 0;
                        docOrder.ChargeClassId = inPat.ChargeClassId;
                        docOrder.CopySignTime = dateTimeNow;
                        docOrder.CopyStopTime = dateTimeNow;
                        docOrder.DocOrderId = docOrderId;
                        docOrder.Dosage = dosage;
                        docOrder.DosageUnit = dosageUnit;
                        docOrder.DrugChargeType = -1;
                        docOrder.DrugId = -1;
                        docOrder.DrugSpecId = -1;
                        docOrder.DurationIntervalTimespanId = -1;

                        // An ExeDeptId element that is present but empty falls back to the
                        // dictionary's EXE_DEPT_ID.
                        if (string.IsNullOrEmpty(ExeDeptId))
                        {
                            docOrder.ExeDeptId = itemDataRow["EXE_DEPT_ID"];
                        }
                        else
                        {
                            docOrder.ExeDeptId = ExeDeptId;
                        }
                        
                        docOrder.FirstExeTime = 0;
                        docOrder.FrequencyId = frequencyId;
                        docOrder.HospitalId = hisDataObj.HospitalId;
                        docOrder.InPatId = patInhos.InPatId;
                        docOrder.InsertTime = InsertTime;
                        docOrder.InsertTimeSys = dateTimeNow;
                        docOrder.IsAdd = isAdd;
                        docOrder.IsContinued = isContinued;
                        // Copy-sign is always set and both copy times are the current instant.
                        docOrder.IsCopySign = true;

                        // OrderStatus 9 marks the order as copy-stopped on creation; any other
                        // status leaves it open.
                        if (OrderStatus == 9)
                        {
                            docOrder.IsCopyStop = true;
                        }
                        else
                        {
                            docOrder.IsCopyStop = false;
                        }
                        docOrder.IsInvalid = false;

                        // The dictionary ORDER_TYPE becomes OrderSpecial, and values strictly
                        // between 8000 and 20000 mark the order IsNoncom, e.g. 8500 gives true
                        // while 8000 or 20000 gives false.
                        int orderSpecial = Int32.Parse(itemDataRow["ORDER_TYPE"]);
                        //2012.2 管理专干-医嘱录入-添加医嘱(非药品)-中药类查询出来的医嘱执行单中显示的是“执行摆药”    原因是之前非药品的医嘱类别sql写的有点问题
                        if (orderSpecial > 8000 && orderSpecial < 20000)
                        {
                            docOrder.IsNoncom = true;
                        }
                        else
                        {
                            docOrder.IsNoncom = false;
                        }

                        // Print, take-med and status flags start false, except IsStatus2, which
                        // follows FlagStatus2.
                        docOrder.IsPrint = false;
                        //是否已经发送住院发药记录表
                        docOrder.IsStatus1 = false;

                        docOrder.IsStatus2 = flagStauts2;

                        docOrder.IsStatus3 = false;
                        docOrder.IsStatus4 = false;
                        docOrder.IsStatus5 = false;
                        docOrder.IsTakemed = false;
                        docOrder.LineType = 0;
                        docOrder.Link1 = -1;
                        docOrder.Link2 = -1;
                        docOrder.Memo = memo;
                        docOrder.Memo2 = "";
                        docOrder.NurseSignId = "";
                        docOrder.NurseStopId = "";
                        docOrder.OrderBillSignId = "";
                        docOrder.OrderBillSignTime = dateTimeNow;
                        // Class ID, class name and order name come from the dictionary row, not
                        // from the request.
                        docOrder.OrderClassId = Int32.Parse(itemDataRow["ORDER_CLASS_ID"]);
                        docOrder.OrderClassName = itemDataRow["ORDER_CLASS_NAME"].ToString();
                        docOrder.OrderDeptId = OrderDeptId;
                        docOrder.OrderDocId = OrderDocId;
                        docOrder.OrderId = orderid;
                        docOrder.OrderMainId = orderMainId;
                        docOrder.OrderName = itemDataRow["ORDERS_NAME"].ToString();
                        // Every order created here gets OrderNo 1 and OrderProp TEMPORARY whatever
                        // its OrderType, which places it among the temporary orders in the
                        // prepayment checks of the signing methods.
                        docOrder.OrderNo = 1;
                        docOrder.OrderProp = (decimal)OrderPropertyEnum.TEMPORARY;
                        //医嘱显示名称
                        if (string.IsNullOrEmpty(orderShow))
                        {
                            // An empty or absent OrderShow falls back to the dictionary order
                            // name.
                            docOrder.OrderShow = itemDataRow["ORDERS_NAME"].ToString();
                        }
                        else
                        {
                            docOrder.OrderShow = orderShow;
                        }
                        docOrder.OrderSource = orderSource;
                        docOrder.OrderSpecial = orderSpecial;
                        docOrder.OrderStatus = OrderStatus;
                        docOrder.OrderText = "";
                        docOrder.OrderType = orderType;
                        docOrder.PackageUnitId = -1;
                        docOrder.PackageUnitName = "";
                        docOrder.Pairs = -1;
                        docOrder.PatInHosId = PatInHosId;
                        // Price comes from the dictionary and quantity from the request.
                        docOrder.Price = decimal.Parse(itemDataRow["PRICE"]);
                        docOrder.Quantity = quantity;
                        docOrder.RedLineId = 1;
                        // An absent RelationOrderMainId element gives -1; when present it is
                        // parsed from the element here.
                        if (null == item.Element("RelationOrderMainId"))
                        {
                            docOrder.RelationOrderMainId = -1;
                        }
                        else
                        {
                            docOrder.RelationOrderMainId = decimal.Parse(item.Element("RelationOrderMainId").Value);
                        }
                        // A sent ratio is used as is; otherwise
                        // GetChargeClassNotNetWorkSelfBurdenRatioCure is asked with the patient's
                        // charge class, InPatId and OrderId.
                        if (isFlag)
                        {
                            docOrder.SelfBurdenRatio = selfRatio;
                        }
                        else
                        {
                            //耗材和检查取费比例放这里获取
                            docOrder.SelfBurdenRatio = patClassBll.GetChargeClassNotNetWorkSelfBurdenRatioCure(inPat.ChargeClassId,2, inPat.InPatId ,2, docOrder.OrderId.ToString());
                        }

                        // OrderStatus 1 records the ordering doctor and dept as first signer and
                        // also triggers the ward reminder further down; other statuses leave both
                        // signer fields empty.
                        if (OrderStatus == 1)
                        {
                            docOrder.SignDeptId1 = OrderDeptId;
                            docOrder.SignDocId1 = OrderDocId;
                        }
                        else
                        {
                            docOrder.SignDeptId1 = "";
                            docOrder.SignDocId1 = "";
                        }

                        docOrder.SignDeptId2 = "";
                        docOrder.SignDocId2 = "";
                        docOrder.SkinTest = -1;
                        docOrder.SkinTestTypeId = -1;
                        // SortNo is the max-plus-one value computed at the start of this data
                        // element.
                        docOrder.SortNo = sortNO;
                        docOrder.Spec = "";
                        docOrder.SpecialStatus = 0;
                        docOrder.SpecialType = 0;
                        docOrder.Speed = -1;
                        docOrder.SpeedText = "";
                        docOrder.StopDeptId = "";
                        docOrder.StopDocId = "";
                        docOrder.StopOrderRelationId = -1;
                        docOrder.StopTime = dateTimeNow;
                        docOrder.StopTimeSys = dateTimeNow;
                        // FLAG_ST is rewritten from "0" or "1" to "false" or "true" in the
                        // dictionary copy so that bool.Parse below accepts it.
                        if (itemDataRow["FLAG_ST"] == "0")
                        {
                            itemDataRow["FLAG_ST"] = "false";
                        }
                        else if (itemDataRow["FLAG_ST"] == "1")
                        {
                            itemDataRow["FLAG_ST"] = "true";
                        }

                        // Text already "True" or "False" in any case also parses; any other value
                        // throws FormatException and takes the inner catch.
                        if (bool.Parse(itemDataRow["FLAG_ST"]))
                        {
                            docOrder.StStatus = "1";
                        }
                        else
                        {
                            docOrder.StStatus = "0";
                        }
                        docOrder.UsageId = -1;
                        docOrder.UsagesForHerbalId = -1;

                        //插入医生医嘱表
                        DocOrderBLL docOrderBLL = new DocOrderBLL(transfer, hisDataObj);
                        // A failed insert rolls back and returns "0" with ID -1 at once, skipping
                        // the remaining data elements, the diagnosis update and ExecuteAll.
                        isOk = docOrderBLL.Add(docOrder);
                        if (!isOk)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            msg = "写入医生医嘱表失败！";
                            return getReturnXmlStr("0", "-1", msg, "");
                        }
                        //添加医嘱跟踪数据
                        FaceOrderTrack faceOrderTrack = new FaceOrderTrack(transfer, hisDataObj);
                        // The tracking row is written with state 0, before any signing.
                        isOk = faceOrderTrack.AddOrderTrackByDocOrder(docOrder, 0);    //先制定医嘱为录入状态
                        if (!isOk)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            msg = "写入医嘱跟踪信息失败！";
                            return getReturnXmlStr("0", "-1", msg, "");
                        }
                        // The extension row shares DocOrderId with the order just added.
                        DocOrderExtendEntity docOrderEx = new DocOrderExtendEntity();
                        docOrderEx.DocOrderId = docOrderId;
                        IDocOrderExtendDAL ideocOrderExDAL = GetDALInstance<IDocOrderExtendDAL>(transfer);
                        docOrderEx.ExeCheckOperatorId = "";
                        docOrderEx.StopCheckOperatorId = "";
                        docOrderEx.ExeCheckTime = dateTimeNow;
                        // These two planned times are overwritten by the order-type branch below.
                        docOrderEx.OrderPreExeTime = dateTimeNow;               //预计开始执行时间（系统当前时间）
                        docOrderEx.OrderPreStopTime = dateTimeNow;              //预计停止执行时间（默认为系统当前时间）
                        docOrderEx.StopCheckTime = dateTimeNow;
                        docOrderEx.Id1 = id1; //对应表里的specificationNumber
                        docOrderEx.Col1 = col1; //对应表里的submitCabinId
                        //校验
                        docOrderEx.RequestFormId = RequestId;        //校验入参

                        // RequestType is written as 8 for every order created here.
                        docOrderEx.RequestType = 8;     //校验入参       ----暂时区分校验类型

                        docOrderEx.NetWorkingUpLoadType = NetWorkingUpLoadType;
                        docOrderEx.IsSave = isSave;
                      
                        // The planned window runs from now: a long order stops fifty years later,
                        // any other order one day later, e.g. now 14:00 gives a stop at 14:00 the
                        // next day.
                        if (docOrder.OrderType == (decimal)(OrderTypeEnum.LONG))
                        {
                            docOrderEx.OrderPreExeTime = dateTimeNow;
                            docOrderEx.OrderPreStopTime = dateTimeNow.AddYears(50);
                        }
                        else    //临时医嘱 预计停止执行时间给定到次日
                        {
                            docOrderEx.OrderPreExeTime = dateTimeNow;
                            docOrderEx.OrderPreStopTime = dateTimeNow.AddDays(1);
                        }
                        // With the pre-exec config on and IsAdd true, the window starts at the
                        // supplied InsertTime; a short order then stops one day after InsertTime,
                        // while a long order keeps its fifty-year stop.
                        if (isOpenOrderPreConfig == "1" && docOrder.IsAdd == true)
                        {
                            docOrderEx.OrderPreExeTime = docOrder.InsertTime;
                            if (docOrder.OrderType == (decimal)(OrderTypeEnum.SHORT))
                            {
                                docOrderEx.OrderPreStopTime = docOrder.InsertTime.AddDays(1);
                            }
                        }
                        // A failed extension insert rolls back the order and track rows already
                        // written in this call and returns "0" with ID -1.
                        isOk = ideocOrderExDAL.InsertDocOrderExtend(docOrderEx);
                        if (!isOk)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            msg = "写入医生医嘱扩展表失败！";
                            return getReturnXmlStr("0", "-1", msg, "");
                        }

                        //写到提示信息表
                        if (OrderStatus == 1)
                        {
                            // The reminder reader uses transfer, so it shares the call's
                            // ExecuteAll and rollback.
                            FaceMessage messagerecordbll = new FaceMessage(transfer, hisDataObj);
                            // Existing reminders are looked up by the content key PatInHosId plus
                            // "_18", e.g. 1001 gives "1001_18", the same key written below, so a
                            // new reminder is added only when none is found.
                            DataSet messagedtResult = messagerecordbll.GetMessageRecordByMessgeClassID(1, "'1','2'", "", "", PatInHosId.ToString() + "_18", "0", "0");
                            // A null DataSet, a null first table or zero rows all count as no
                            // existing reminder.
                            if (messagedtResult == null || messagedtResult.Tables[0] == null || messagedtResult.Tables[0].Rows.Count <= 0)
                            {
                                InPatsBL inpbll = new InPatsBL(hisDataObj);
                                // The patient record is read again to get BedId and the ward that
                                // receives the reminder.
                                PatInHospital pat_inhosp = inpbll.GetPatInHospital(PatInHosId);
                                FaceWardsComm wardbll = new FaceWardsComm(hisDataObj);
                                // If no bed is found, the reminder text shows "无" as the bed
                                // number.
                                Bed bi = wardbll.GetBedInfoById(pat_inhosp.BedId);
                                string bednostr = "";
                                if (bi != null)
                                {
                                    bednostr = bi.BedNo.ToString();
                                }
                                else
                                {
                                    bednostr = "无";
                                }
                                MessageRecord mr = new MessageRecord();
                                mr.CreateTime = this.hisDataObj.DateTimeNow;
                                mr.DeptId = pat_inhosp.PatWardId;
                                mr.MessageClassId = 1;
                                mr.MessageContent = "[" + bednostr + "]床病人[" + inpbll.GetInPatNameByHosId(PatInHosId) + "]有新的医嘱!";
                                // This key is what the lookup above matches on, which stops
                                // repeated orders for one patient from stacking reminders.
                                mr.MessageContentIdVarchar = PatInHosId.ToString() + "_18";
                                mr.MessageStatus = "1";
                                mr.MessageTitle = "医嘱校对提示";
                                mr.MessageToType = 100;
                                mr.Reader = "";
                                mr.ReadTime = this.hisDataObj.DateTimeNow;
                                mr.SourceDept = this.hisDataObj.DeptId;
                                mr.SourceUser = this.hisDataObj.UserSysId;
                                mr.UserSysId = "";
                                messagerecordbll.AddMessageRecord(mr);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception for this order rolls back the call's transfer and is
                        // rethrown to the outer catch, which logs it and returns its message.
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        throw ex;
                    }
                }
                // The diagnosis update runs after all orders on the same transfer; an empty string
                // skips it, and a failure rolls everything back and returns "0" with ID -1.
                if (DiagnosisInfoStr != "")
                {
                    isOk = this.ModifyInPatDiagnosisInfo(DiagnosisInfoStr, patInhos, transfer);
                    if (!isOk)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        msg = "更新患者诊断信息失败！";
                        return getReturnXmlStr("0", "-1", msg, "");
                    }
                }

                // Reached only when every data element and the diagnosis update succeeded;
                // ExecuteAll is the single point where the call's writes are carried out together.
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                // The outer catch rolls back, keeps the exception text as msg and logs it under
                // fixed service and method labels.
                transfer.RollbackTran();
                msg = ex.Message;
                ErrorLog.AddErrorLog("MedicalCommunity.svc", ex, "MedicalCommunity.cs>LabInDocOrdersMcu");
            }
            // An empty msg means success: state "1" with the last DocOrderId; otherwise state "0"
            // with ID -1.
            resultState = msg == "" ? "1" : "0";
            orderId = msg == "" ? docOrderId.ToString() : "-1";
            return getReturnXmlStr(resultState, orderId, msg, "");
        }
        /// <summary>
        /// 社区接口 医生医嘱签名接口（临时和长期医嘱）
        /// </summary>
        /// <param name="OrderMainIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABInOrdersSign(string OrderMainIdStr, string UserSysId, decimal PatInHosId,string InValue)
        {
            string resultState = "0";                //执行结果(0或空字符：全部执行失败;1：全部执行成功;2：部分执行成功）
            string msg = "";                        //执行信息(当ResultState是0或2时,该信息为出错信息;当ResultState是1时,该信息为空）
            string resultid = "";                   //执行结果ID
            // prepayMsg receives the text from the prepayment check and becomes the exception
            // message when the check fails.
            string prepayMsg = "";
            string resultstr = "";
            try
            {
                // An empty or null ID list throws before the account check; the catch below turns
                // it into state "0".
                if (string.IsNullOrEmpty(OrderMainIdStr))    //签名的医嘱主表ID和病人住院表ID不能为空
                {
                    throw new Exception("没有要签名的医嘱信息！");
                }
                if (hisDataObj == null)
                {
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // Unlike LabInDocOrdersMcu, the dept is taken from the signer's account rather
                // than passed in.
                this.hisDataObj.UserSysId = UserSysId;
                SystemUser sysUser = this.GetSysUser(UserSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                this.hisDataObj.DeptId = sysUser.DeptId;
                this.hisDataObj.HospitalId = sysUser.HospitalId;  //这里獲取該醫生系統帳號的醫院ID並給hisDataObj賦值
                bool isOk = false;
                // FaceDocOrders is built without a Transfer, so signing does not share a rollback
                // with anything else in this method.
                FaceDocOrders docorderBLL = new FaceDocOrders(hisDataObj);

                string isCheckEnoughtCharge = "0";//是否校验欠费
                try
                {
                    // "", "null", "1" and null all mean no options; malformed XML is swallowed by
                    // the empty catch, so the check flag stays "0" and signing goes ahead without
                    // the prepayment check.
                    if (InValue != "" && InValue != "null" && InValue != "1" && InValue != null)
                    {
                        XmlDocument XmlFeng = new XmlDocument();
                        XmlFeng.LoadXml(InValue);
                        if (GetXmlNode(XmlFeng, "root", "IsCheckEnoughtCharge") != null)
                        {
                            isCheckEnoughtCharge = GetXmlNodeValue(XmlFeng, "root", "IsCheckEnoughtCharge");
                        }
                    }
                }
                catch (Exception)
                {
                }  

                // Prepayment is checked in two steps, standard orders first and temporary orders
                // second, and any failure throws prepayMsg and stops before signing.
                if (isCheckEnoughtCharge == "1")//需要校验欠费
                {

                    FaceLimitCharge limitChargeBLL = new FaceLimitCharge(hisDataObj);
                    DocOrderBLL docBLL = new DocOrderBLL(hisDataObj);
                    bool isNormal = true;         //是否可签名,即可发送,默认是TRUE
                    decimal recordPrepay = 0;
                    decimal totalPrepay = 0;
                    IList<decimal> orderMainIds = new List<decimal>();
                    // Picks the standard orders among OrderMainIdStr and collects their main IDs
                    // into a comma-joined list for the check.
                    DataSet dsOrders = docBLL.GetDocOrderByOrderProp(OrderMainIdStr, PatInHosId, (decimal)OrderPropertyEnum.STANDARD);//标准医嘱
                    if (dsOrders != null && dsOrders.Tables[0] != null && dsOrders.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow drd in dsOrders.Tables[0].Rows)
                        {
                            orderMainIds.Add(Convert.ToDecimal(drd["ORDER_MAIN_ID"]));
                        }
                        string s_orderMainIds = StringHelper.GetStrJoinFromList(orderMainIds, ",");
                        // recordPrepay comes back through ref; totalPrepay is still 0 for this
                        // first check.
                        isNormal = limitChargeBLL.CheckInPatOrderPrepayLeft(PatInHosId, s_orderMainIds, OrderPropertyEnum.STANDARD, ref recordPrepay, totalPrepay, ref prepayMsg);
                        if (!isNormal)
                        {

                            throw new Exception(prepayMsg);
                        }
                    }
                    // isNormal is still true here when no standard orders were found, so the
                    // temporary check always runs.
                    if (isNormal)
                    {
                        // The amount from the standard check is carried into the temporary check,
                        // e.g. recordPrepay 300 makes totalPrepay 300 for the second call.
                        totalPrepay += recordPrepay;
                        // Orders created by LabInDocOrdersMcu carry OrderProp TEMPORARY, so they
                        // are checked in this step.
                        DataSet dsOrdersT = docBLL.GetDocOrderByOrderProp(OrderMainIdStr, PatInHosId, (decimal)OrderPropertyEnum.TEMPORARY);//临时医嘱
                        if (dsOrdersT != null && dsOrdersT.Tables[0] != null && dsOrdersT.Tables[0].Rows.Count > 0)
                        {
                            // A fresh list keeps the standard IDs out of the temporary check.
                            orderMainIds = new List<decimal>();
                            foreach (DataRow drd in dsOrdersT.Tables[0].Rows)
                            {
                                orderMainIds.Add(Convert.ToDecimal(drd["ORDER_MAIN_ID"]));
                            }
                            string s_orderMainIds = StringHelper.GetStrJoinFromList(orderMainIds, ",");
                            isNormal = limitChargeBLL.CheckInPatOrderPrepayLeft(PatInHosId, s_orderMainIds, OrderPropertyEnum.TEMPORARY, ref recordPrepay, totalPrepay, ref prepayMsg);
                            if (!isNormal)
                            {

                                throw new Exception(prepayMsg);
                            }
                        }
                    }
                }

                //医生医嘱签名
                int result = 1;
                // result comes back through ref; 0 means nothing was signed.
                isOk = docorderBLL.SignDocOrders(OrderMainIdStr, PatInHosId,ref result);
                // With result 0 and isOk true, the reminder step still runs, but the non-empty msg
                // makes the final state "0".
                if (result == 0)
                {
                    resultState = "0";
                    msg = "没有要签名的医嘱信息！";
                }
                if (!isOk)
                {
                    resultState = "0";
                    msg = "医嘱签名失败！";
                    // This string is replaced by the one built at the end, which uses the same
                    // msg.
                    resultstr = getReturnXmlStr(resultState, resultid, msg, "");
                }
                else
                {
                    //写到提示信息表
                    FaceMessage messagerecordbll = new FaceMessage(hisDataObj);
                    // The reminder key here is the bare PatInHosId, unlike the "_18" key used when
                    // orders are created, so the two kinds of reminder don't suppress each other.
                    DataSet messagedtResult = messagerecordbll.GetMessageRecordByMessgeClassID(1, "'1','2'", "", "",
                                                                                                  PatInHosId.ToString
                                                                                                      (), "0", "0");
                    // A null DataSet, a null first table or zero rows all count as no existing
                    // reminder, and only then is a new one added.
                    if (messagedtResult == null || messagedtResult.Tables[0] == null || messagedtResult.Tables[0].Rows.Count <= 0)
                    {
                        InPatsBL inpbll = new InPatsBL(hisDataObj);
                        PatInHospital pat_inhosp = inpbll.GetPatInHospital(PatInHosId);
                        FaceWardsComm wardbll = new FaceWardsComm(hisDataObj);
                        Bed bi = wardbll.GetBedInfoById(pat_inhosp.BedId);
                        string bednostr = "";
                        if (bi != null)
                        {
                            bednostr = bi.BedNo.ToString();
                        }
                        else
                        {
                            bednostr = "无";
                        }
                        MessageRecord mr = new MessageRecord();
                        mr.CreateTime = this.hisDataObj.DateTimeNow;
                        mr.DeptId = pat_inhosp.PatWardId;
                        mr.MessageClassId = 1;
                        mr.MessageContent = "[" + bednostr + "]床病人[" + inpbll.GetInPatNameByHosId(PatInHosId) + "]有新的医嘱!";
                        mr.MessageContentIdVarchar = PatInHosId.ToString();
                        mr.MessageStatus = "1";
                        mr.MessageTitle = "医嘱校对提示";
                        mr.MessageToType = 100;
                        mr.Reader = "";
                        mr.ReadTime = this.hisDataObj.DateTimeNow;
                        mr.SourceDept = this.hisDataObj.DeptId;
                        mr.SourceUser = this.hisDataObj.UserSysId;
                        mr.UserSysId = "";
                        messagerecordbll.AddMessageRecord(mr);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes msg without rollback or logging, and the reply is state
                // "0" with an empty result ID.
                msg = ex.Message;
            }

            // resultState depends only on msg, so any non-empty message from any step gives "0".
            resultState = msg == "" ? "1" : "0";

            resultstr = getReturnXmlStr(resultState, resultid, msg, "");
            return resultstr;
        }

        /// <summary>
        /// 社区接口 医生医嘱全部签名接口
        /// </summary>
        /// <param name="orderType">1 长医嘱 2 临时医嘱 3 长期医嘱临时执行</param>
        /// <param name="UserSysId"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABInOrdersSignAll(int orderType,string UserSysId, decimal PatInHosId,string InValue)
        {
            string resultState = "0";                //执行结果(0或空字符：全部执行失败;1：全部执行成功;2：部分执行成功）
            string msg = "";                        //执行信息(当ResultState是0或2时,该信息为出错信息;当ResultState是1时,该信息为空）
            string resultid = "";                   //执行结果ID
            string prepayMsg = "";
            string resultstr = "";
            try
            {
                // Setup matches LABInOrdersSign except that there is no ID list to check; the
                // orders are chosen by orderType.
                if (hisDataObj == null)
                {
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                this.hisDataObj.UserSysId = UserSysId;
                SystemUser sysUser = this.GetSysUser(UserSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                //医嘱提交
                switch (orderType)
                {
                    // Only types 1, 2 and 3 go on; any other value returns "0" at once, after the
                    // account check but before the dept is set.
                    case 1: break;
                    case 2: break;
                    case 3: break;
                    default:
                        msg = "医嘱类型错误，全部签名失败！";
                        return getReturnXmlStr("0", resultid, msg, "");
                }

                // Dept and hospital come from the signer's account.
                this.hisDataObj.DeptId = sysUser.DeptId;
                this.hisDataObj.HospitalId = sysUser.HospitalId;  //这里獲取該醫生系統帳號的醫院ID並給hisDataObj賦值
                bool isOk = false;
                FaceDocOrders docorderBLL = new FaceDocOrders(hisDataObj);
                //增加全部签名校验区分标志值
                string isCheckEnoughtCharge = "0";//是否校验欠费
                try
                {
                    // Same option parsing as LABInOrdersSign: the sentinel strings and malformed
                    // XML all leave the check flag at "0".
                    if (InValue != "" && InValue != "null" && InValue != "1" && InValue != null)
                    {
                        XmlDocument XmlFeng = new XmlDocument();
                        XmlFeng.LoadXml(InValue);
                        if (GetXmlNode(XmlFeng, "root", "IsCheckEnoughtCharge") != null)
                        {
                            isCheckEnoughtCharge = GetXmlNodeValue(XmlFeng, "root", "IsCheckEnoughtCharge");
                        }
                    }
                }
                catch (Exception)
                {
                }

                // The check runs only when CheckOrderFREGetAll finds orders; those IDs are then
                // split into standard and temporary subsets, checked in that order.
                if (isCheckEnoughtCharge == "1")//需要校验欠费
                {

                    FaceLimitCharge limitChargeBLL = new FaceLimitCharge(hisDataObj);
                    DocOrderBLL docBLL = new DocOrderBLL(hisDataObj);
                    bool isNormal = true;         //是否可签名,即可发送,默认是TRUE
                    decimal recordPrepay = 0;
                    decimal totalPrepay = 0;
                    IList<decimal> orderMainIds = new List<decimal>();
                    // Lists the orders for this patient and orderType that take part in the check;
                    // their main IDs drive both subset queries.
                    DataTable dtCFR = docBLL.CheckOrderFREGetAll(PatInHosId, orderType);
                    if (dtCFR != null && dtCFR.Rows.Count > 0)
                    {
                        foreach (DataRow drd in dtCFR.Rows)
                        {
                            orderMainIds.Add(Convert.ToDecimal(drd["ORDER_MAIN_ID"]));
                        }
                        string s_orderMainIds = StringHelper.GetStrJoinFromList(orderMainIds, ",");
                        // The standard subset is drawn from the full list; the temporary query
                        // below still uses the full list s_orderMainIds.
                        DataSet dsOrders = docBLL.GetDocOrderByOrderProp(s_orderMainIds, PatInHosId, (decimal)OrderPropertyEnum.STANDARD);//标准医嘱
                        if (dsOrders != null && dsOrders.Tables[0] != null && dsOrders.Tables[0].Rows.Count > 0)
                        {
                            orderMainIds = new List<decimal>();
                            foreach (DataRow drd in dsOrders.Tables[0].Rows)
                            {
                                orderMainIds.Add(Convert.ToDecimal(drd["ORDER_MAIN_ID"]));
                            }
                            string s_standardIds = StringHelper.GetStrJoinFromList(orderMainIds, ",");
                            isNormal = limitChargeBLL.CheckInPatOrderPrepayLeft(PatInHosId, s_standardIds, OrderPropertyEnum.STANDARD, ref recordPrepay, totalPrepay, ref prepayMsg);
                            if (!isNormal)
                            {

                                throw new Exception(prepayMsg);
                            }
                        }
                        if (isNormal)
                        {
                            // As in LABInOrdersSign, the standard amount is added to totalPrepay
                            // before the temporary check.
                            totalPrepay += recordPrepay;
                            DataSet dsOrdersT = docBLL.GetDocOrderByOrderProp(s_orderMainIds, PatInHosId, (decimal)OrderPropertyEnum.TEMPORARY);//临时医嘱
                            if (dsOrdersT != null && dsOrdersT.Tables[0] != null && dsOrdersT.Tables[0].Rows.Count > 0)
                            {
                                orderMainIds = new List<decimal>();
                                foreach (DataRow drd in dsOrdersT.Tables[0].Rows)
                                {
                                    orderMainIds.Add(Convert.ToDecimal(drd["ORDER_MAIN_ID"]));
                                }
                                string s_temporaryIds = StringHelper.GetStrJoinFromList(orderMainIds, ",");
                                isNormal = limitChargeBLL.CheckInPatOrderPrepayLeft(PatInHosId, s_temporaryIds, OrderPropertyEnum.TEMPORARY, ref recordPrepay, totalPrepay, ref prepayMsg);
                                if (!isNormal)
                                {

                                    throw new Exception(prepayMsg);
                                }
                            }
                        }
                    }

                }

                // Signing uses orderType and the patient only, not the ID list built for the
                // prepayment check.
                isOk = docorderBLL.SignAllDocOrders(orderType, PatInHosId);
                // On failure resultState is still its initial "0", and msg makes the final state
                // "0" too.
                if (!isOk)
                {
                    
                    msg = "医嘱全部签名失败！";
                    resultstr = getReturnXmlStr(resultState, resultid, msg, "");
                }
                else
                {
                    //写到提示信息表
                    FaceMessage messagerecordbll = new FaceMessage(hisDataObj);
                    // Same reminder step as LABInOrdersSign, keyed by the bare PatInHosId and
                    // added only when none exists.
                    DataSet messagedtResult = messagerecordbll.GetMessageRecordByMessgeClassID(1, "'1','2'", "", "",
                                                                                                  PatInHosId.ToString
                                                                                                      (), "0", "0");
                    if (messagedtResult == null || messagedtResult.Tables[0] == null || messagedtResult.Tables[0].Rows.Count <= 0)
                    {
                        InPatsBL inpbll = new InPatsBL(hisDataObj);
                        PatInHospital pat_inhosp = inpbll.GetPatInHospital(PatInHosId);
                        FaceWardsComm wardbll = new FaceWardsComm(hisDataObj);
                        Bed bi = wardbll.GetBedInfoById(pat_inhosp.BedId);
                        string bednostr = "";
                        if (bi != null)
                        {
                            bednostr = bi.BedNo.ToString();
                        }
                        else
                        {
                            bednostr = "无";
                        }
                        MessageRecord mr = new MessageRecord();
                        mr.CreateTime = this.hisDataObj.DateTimeNow;
                        mr.DeptId = pat_inhosp.PatWardId;
                        mr.MessageClassId = 1;
                        mr.MessageContent = "[" + bednostr + "]床病人[" + inpbll.GetInPatNameByHosId(PatInHosId) + "]有新的医嘱!";
                        mr.MessageContentIdVarchar = PatInHosId.ToString();
                        mr.MessageStatus = "1";
                        mr.MessageTitle = "医嘱校对提示";
                        mr.MessageToType = 100;
                        mr.Reader = "";
                        mr.ReadTime = this.hisDataObj.DateTimeNow;
                        mr.SourceDept = this.hisDataObj.DeptId;
                        mr.SourceUser = this.hisDataObj.UserSysId;
                        mr.UserSysId = "";
                        messagerecordbll.AddMessageRecord(mr);
                    }
                }
            }
            catch (Exception ex)
            {
  
                // Any exception, including a failed prepayment check, becomes msg; the string
                // built here is replaced by the one at the end.
                msg = ex.Message;
                resultstr = getReturnXmlStr(resultState, resultid, msg, "");
            }
            // resultState depends only on msg, so the final string always agrees with msg.
            resultState = msg == "" ? "1" : "0";

            resultstr = getReturnXmlStr(resultState, resultid, msg, "");
            return resultstr;
        }
    }
}
