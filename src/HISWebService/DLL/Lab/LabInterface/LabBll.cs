/*
 * Creates one inpatient doctor order from an XML parameter string and answers with an XML reply
 * string built by getReturnXmlStr. LabInDocOrders checks the ordering staff account and reads the
 * order fields from the "data" element of InValue. It then loads the patient stay and the order's
 * dictionary row, builds a DocOrder and a DocOrderExtendEntity, and writes both through one shared
 * Transfer, optionally updating a formal inpatient order and the patient's diagnosis, before
 * ExecuteAll commits. For OrderStatus 1 it then queues a ward reminder and may update the
 * patient's extended state. Failures inside the data work roll the Transfer back; any exception is
 * logged and its message becomes the reply's error text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;
using System.Collections;
using System.Data;
using ZYUtilTools;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.Order;
using ZYHISDAL;
using ZYHISDAL.OUTPatients;
using ZYHISDAL.Clinic;
namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// OrderStatus is copied to the order and also decides IsCopyStop (value 9), the first
        /// signature fields and the follow-up notification (value 1). On success the reply carries
        /// "1", the new order item ID, an empty error and the new order main ID. A failed write
        /// step returns "0", "-1", the message and an empty last field.
        /// </summary>
        public string LabInDocOrders(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            string ReturnState = "0";    //出参：0或者1
            string ErrorMsg = "";        //出参：如果返回状态为1“”，如果返回状态为0“错误信息”
            // Stays "-1" until an order main ID is allocated. The outer catch does not reset it,
            // so a failure after allocation still reports the allocated main ID in the last reply
            // field.
            string ReturnMsg = "-1";
            decimal OrderId = 0;
            string ExeDeptId = "";
            // The -1, empty and false defaults from here down are what get stored whenever the
            // matching optional node is absent from InValue.
            decimal BabyId = -1;
            int FrequencyId = -1;
            decimal Dosage = -1;
            string DosageUnit = "";
            decimal RelationOrderMainId = decimal.Parse("-1");//关联医嘱组号
            decimal orderItemId = -1;//医嘱ID
            int OrderSource = 100;//医嘱来源 
            string OrderShow = "";//医嘱显示 默认取医嘱库的医嘱名称
            DateTime InsertTime = new DateTime();//插入时间 默认取录入时间
            bool IsAdd = false; //是否是加项，默认false
            decimal id1 = -1; //id1 系统预留字段
            string col1 = "";//col1 系统预留字段
            int OrderType = 2;//医嘱类型
            bool FlagStatus2 = false;//是否会审 
            decimal RequestFormId = decimal.Parse("-1");//会诊单号
            int RequestType = -1;  //会诊单类型
            int NetWorkingUpLoadType = 1; //是否联网上传 1是 0否 默认1
            bool IsSave = false;  //是否保存 默认false
            bool FlagStatus1 = false;//是否主任会诊
            //是否操作成功，新增或修改修改参数
            bool blnOperate = false;  //记录医嘱添加操作是否成功的状态
            bool IsContinued = false;//是否加项
            string DiagnosisInfoStr = "";//诊断信息
            try
            {
                // hisDataObj is created only when not already set, and is then reused by every BL
                // object built below.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // DeptId and UserSysId must be set before the BL objects are created from
                // hisDataObj. They are also reused as the source department and user of the ward
                // message.
                hisDataObj.DeptId = OrderDeptId;
                hisDataObj.UserSysId = OrderDocId;
                // This is the default InsertTime; an InsertTime node in the XML replaces it.
                InsertTime = hisDataObj.DateTimeNow;

                //1.模型接收参数
                //1.1工作人员ID
                SystemUser sysUser = GetSysUser(OrderDocId);
                // These two throws go straight to the outer catch, which logs and reports the
                // message without any rollback.
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                //1.2医院Id
                hisDataObj.HospitalId = sysUser.HospitalId;
                //取当前时间
                DateTime orderPreExecTime = hisDataObj.DateTimeNow;

                XmlDocument inParamDoc = new XmlDocument();
                // If InValue is malformed, LoadXml throws and the parser's message becomes
                // ErrorMsg. OrderId, Quantity and BabyId are parsed below with no presence check,
                // so text decimal.Parse rejects ends the call the same way.
                inParamDoc.LoadXml(InValue);

                #region 医嘱相关信息

                //医嘱项目ID
                OrderId = decimal.Parse(GetXmlNodeValue(inParamDoc, "data", "OrderId"));
                //医嘱数量
                decimal OrderAmount = decimal.Parse(GetXmlNodeValue(inParamDoc, "data", "Quantity"));
                //医嘱备注
                string OrderMemo = GetXmlNodeValue(inParamDoc, "data", "Memo");
                //医嘱执行部门ID
                string exeDeptId = GetXmlNodeValue(inParamDoc, "data", "ExeDeptId");
                // 婴儿ID
                BabyId = decimal.Parse(GetXmlNodeValue(inParamDoc, "data", "BabyId"));
                //医嘱执行频率ID
                if (GetXmlNode(inParamDoc, "data", "FrequencyId") != null)
                {
                    // Each optional node is tested for presence, not emptiness, so a node that is
                    // present must hold text its parser accepts.
                    FrequencyId = int.Parse(GetXmlNodeValue(inParamDoc, "data", "FrequencyId"));
                }
                //医嘱使用剂量
                if (GetXmlNode(inParamDoc, "data", "Dosage") != null)
                {
                    Dosage = decimal.Parse(GetXmlNodeValue(inParamDoc, "data", "Dosage"));
                }
                //医嘱剂量单位
                if (GetXmlNode(inParamDoc, "data", "DosageUnit") != null)
                {
                    DosageUnit = GetXmlNodeValue(inParamDoc, "data", "DosageUnit");
                }
                //关联医嘱组号
                if (GetXmlNode(inParamDoc, "data", "RelationOrderMainId") != null)
                {
                    RelationOrderMainId = decimal.Parse(GetXmlNodeValue(inParamDoc, "data", "RelationOrderMainId"));
                }

                bool isSelfBurdenRatio = false;//记录是否入参中有负担比例
                // The isSelfBurdenRatio flag, not this value, later decides whether the stored
                // ratio comes from the XML or from the charge class lookup.
                decimal SelfBurdenRatio = decimal.Parse("100");//自负比例
                if (GetXmlNode(inParamDoc, "data", "SelfBurdenRatio") != null)
                {
                    SelfBurdenRatio = decimal.Parse(GetXmlNodeValue(inParamDoc, "data", "SelfBurdenRatio"));
                    isSelfBurdenRatio = true;
                }
                //医嘱来源 
                if (GetXmlNode(inParamDoc, "data", "OrderSource") != null)
                {
                    OrderSource = int.Parse(GetXmlNodeValue(inParamDoc, "data", "OrderSource"));
                }
                //医嘱显示 默认取医嘱库的医嘱名称
                if (GetXmlNode(inParamDoc, "data", "OrderShow") != null)
                {
                    OrderShow = GetXmlNodeValue(inParamDoc, "data", "OrderShow").ToString();
                }
                //插入时间 默认取录入时间
                if (GetXmlNode(inParamDoc, "data", "InsertTime") != null)
                {
                    // Convert.ToDateTime parses with the current culture, so the expected date
                    // text format follows the server's culture settings.
                    InsertTime = Convert.ToDateTime(GetXmlNodeValue(inParamDoc, "data", "InsertTime"));
                }
                //是否是加项，默认false
                if (GetXmlNode(inParamDoc, "data", "IsAdd") != null)
                {
                    // Convert.ToBoolean on a string accepts only "true" or "false" (any case), so
                    // "1" here throws. FlagStatus1 and FlagStatus2 below use "1" instead.
                    IsAdd = Convert.ToBoolean(GetXmlNodeValue(inParamDoc, "data", "IsAdd"));
                }
                //是否保存 默认false
                if (GetXmlNode(inParamDoc, "data", "IsSave") != null)
                {
                    IsSave = Convert.ToBoolean(GetXmlNodeValue(inParamDoc, "data", "IsSave"));
                }
                //id1 系统预留字段
                if (GetXmlNode(inParamDoc, "data", "Id1") != null)
                {
                    id1 = decimal.Parse(GetXmlNodeValue(inParamDoc, "data", "Id1"));
                }
                //col1 系统预留字段
                if (GetXmlNode(inParamDoc, "data", "Col1") != null)
                {
                    col1 = GetXmlNodeValue(inParamDoc, "data", "Col1");
                }
                //医嘱类型
                if (GetXmlNode(inParamDoc, "data", "OrderType") != null)
                {
                    OrderType = Convert.ToInt32(GetXmlNodeValue(inParamDoc, "data", "OrderType"));
                }
                //是否会审
                if (GetXmlNode(inParamDoc, "data", "FlagStatus2") != null)
                {
                    // Only the exact text "1" sets the flag; any other text, including "true",
                    // leaves it false.
                    FlagStatus2 = GetXmlNodeValue(inParamDoc, "data", "FlagStatus2") == "1" ? true : false;
                }
                //是否主任会诊
                if (GetXmlNode(inParamDoc, "data", "FlagStatus1") != null)
                {
                    FlagStatus1 = GetXmlNodeValue(inParamDoc, "data", "FlagStatus1") == "1" ? true : false;
                }
                //会诊单号
                if (GetXmlNode(inParamDoc, "data", "RequestFormId") != null)
                {
                    RequestFormId = Convert.ToDecimal(GetXmlNodeValue(inParamDoc, "data", "RequestFormId"));
                }
                //会诊单类型
                if (GetXmlNode(inParamDoc, "data", "RequestType") != null)
                {
                    RequestType = Convert.ToInt32(GetXmlNodeValue(inParamDoc, "data", "RequestType"));
                }
                //是否联网上传 1是 0否 默认1
                if (GetXmlNode(inParamDoc, "data", "NetWorkingUpLoadType") != null)
                {
                    NetWorkingUpLoadType = Convert.ToInt32(GetXmlNodeValue(inParamDoc, "data", "NetWorkingUpLoadType"));
                }
                if (GetXmlNode(inParamDoc, "data", "FlagContinued") != null)
                {
                    string continued = GetXmlNodeValue(inParamDoc, "data", "FlagContinued");
                    // An empty FlagContinued is read as false; any other text must be "true" or
                    // "false".
                    IsContinued = Convert.ToBoolean(continued == string.Empty ? "false" : continued);
                }
                if (GetXmlNode(inParamDoc, "data", "DiagnosisInfoStr") != null)
                {
                    DiagnosisInfoStr = GetXmlNodeValue(inParamDoc, "data", "DiagnosisInfoStr");
                }
                //预约执行时间
                if ((GetXmlNode(inParamDoc, "data", "OrderPreExeTime") != null) && (GetXmlNode(inParamDoc, "data", "OrderPreExeTime").InnerText != ""))
                {
                    // Unlike the nodes above, this one also needs non-empty text. Otherwise
                    // orderPreExecTime keeps hisDataObj.DateTimeNow, read earlier.
                    orderPreExecTime = Convert.ToDateTime(GetXmlNode(inParamDoc, "data", "OrderPreExeTime").InnerText);
                }
                int OrderUseid = -1;
                //用法ID
                if ((GetXmlNode(inParamDoc, "data", "UsageId") != null) && (GetXmlNode(inParamDoc, "data", "UsageId").InnerText != ""))
                {
                    // Empty UsageId text is skipped, leaving -1.
                    OrderUseid = Convert.ToInt32(GetXmlNodeValue(inParamDoc, "data", "UsageId"));
                }
                //护士核对签名ID
                string nurseSignId = "";
                if ((GetXmlNode(inParamDoc, "data", "NurseSignId") != null) && (GetXmlNode(inParamDoc, "data", "NurseSignId").InnerText != ""))
                {
                    nurseSignId = GetXmlNodeValue(inParamDoc, "data", "NurseSignId");
                }
                //住院医嘱ID转末次写入入参医嘱正式医嘱表的ID
                string inOrderId = "";
                if ((GetXmlNode(inParamDoc, "data", "InOrderId") != null) && (GetXmlNode(inParamDoc, "data", "InOrderId").InnerText != ""))
                {
                    // Kept as text here and converted to decimal only when the formal inpatient
                    // order is updated after the order insert.
                    inOrderId = GetXmlNodeValue(inParamDoc, "data", "InOrderId");
                }
                #endregion

                #region 准备数据和模型对象
                // Every DAL taken with this Transfer queues its work on it. ExecuteAll commits
                // that work and RollbackTran discards it, and because the Transfer is stored in
                // the class field, the catch blocks reach the same one.
                transfer = new Transfer();
                IDocOrderDAL iDocOrderDAL = GetDALInstance<IDocOrderDAL>(transfer);
                DocOrder docOrder = new DocOrder();

                //获取病人信息
                InPatsBL inPatBLL = new InPatsBL(hisDataObj);
                // A missing stay throws before any order data is queued.
                PatInHospital patInHosModel = inPatBLL.GetPatInHospital(PatInHosId);
                if (patInHosModel == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                // inpatModel supplies the charge class stored on the order and the InPatId used in
                // the self-burden ratio lookup.
                InPats inpatModel = inPatBLL.GetInPats(patInHosModel.InPatId);
                NetWorkingPatClassBL netClassInfoBLL = new NetWorkingPatClassBL(hisDataObj);

                DateTime sysDate = hisDataObj.DateTimeNow;
                // An empty IsOpen value counts as "0". Only when it is "1" is OrderPreExec read,
                // and an OrderPreExec of "1" makes added items start at their insert time.
                string orderPreOpenValue = ZYHISBLLComm.ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "IsOpen");
                orderPreOpenValue = orderPreOpenValue == "" ? "0" : orderPreOpenValue;
                string orderPreExecValue = "0";
                if (orderPreOpenValue == "1")
                {
                    orderPreExecValue = ZYHISBLLComm.ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "OrderPreExec");
                    orderPreExecValue = orderPreExecValue == "" ? "0" : orderPreExecValue;
                }

                #endregion

                try
                {
                    string IsCancel = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    string LimitChargeClassId = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    // The guard runs only when IsCanCancel is "0" and PatStatus lies strictly
                    // between 2000 and 3000. An empty LimitChargeClassId then refuses every charge
                    // class; otherwise only the listed ones are refused. Example: list "3,5"
                    // refuses ChargeClassId 5 but allows 4, and the exact string match means "3,
                    // 5" would not match 5.
                    if (IsCancel == "0")
                    {
                        bool IsLimit = false;

                        if (patInHosModel.PatStatus > 2000 && patInHosModel.PatStatus < 3000)
                        {
                            if (LimitChargeClassId != "")
                            {
                                string[] ClassId = LimitChargeClassId.Split(',');
                                if (ClassId.Length > 0)
                                {
                                    foreach (string classid in ClassId)
                                    {
                                        if (classid == patInHosModel.ChargeClassId.ToString())
                                        {
                                            IsLimit = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                IsLimit = true;
                            }
                        }
                        if (IsLimit == true)
                        {
                            string IsChangeReqOutHospitalText = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // Chooses only the wording of the refusal message.
                            string patstatus = (IsChangeReqOutHospitalText == "1") ? "出院" : "预约出院";
                            throw new Exception("病人已" + patstatus + "，不能进行操作！");
                        }
                    }
                    int maxOrderNo = iDocOrderDAL.SelectMaxOrderNo(PatInHosId, patInHosModel.InPatId);
                    // New orders sort after the patient's existing ones; for example, a current
                    // maximum of 12 gives SortNo 13.
                    maxOrderNo = maxOrderNo + 1;
                    //保存医嘱
                    ICreateSerial icreateDAL = GetDALInstance<ICreateSerial>(transfer);

                    // orderItemId becomes DocOrderId and the key of the extension row. orderMainId
                    // is the group number and is returned in ReturnMsg.
                    orderItemId = icreateDAL.GetNewSerial("IN_ORDER_ID");                  //医嘱ID
                    decimal orderMainId = icreateDAL.GetNewSerial("IN_ORDER_MAIN_ID");
                    docOrder.OrderMainId = orderMainId;

                    ReturnMsg = orderMainId.ToString();

                    //根据医嘱ID也医嘱和药典的内容
                    IDictionary<string, string> OrderDict = new Dictionary<string, string>();
                    // The code below reads the keys EXE_DEPT_ID, ORDER_TYPE, ORDER_CLASS_ID,
                    // ORDER_CLASS_NAME, ORDERS_NAME, PRICE and FLAG_ST from this dictionary. A
                    // missing key or unparsable number throws into the inner catch, which rolls
                    // back.
                    OrderDict = iDocOrderDAL.SelectOrderDict(OrderId);
                    docOrder.BabyId = BabyId;                                                           //婴儿ID
                    docOrder.BackStatus = 0;
                    docOrder.ChargeClassId = inpatModel.ChargeClassId;                                  //记帐费别
                    docOrder.CopySignTime = sysDate;
                    docOrder.CopyStopTime = sysDate;
                    docOrder.DocOrderId = orderItemId;
                    docOrder.Dosage = Dosage;
                    docOrder.DosageUnit = DosageUnit;

                    docOrder.DrugChargeType = -1;
                    docOrder.DrugId = decimal.Parse("-1");
                    docOrder.DrugSpecId = decimal.Parse("-1");
                    docOrder.DurationIntervalTimespanId = -1;
                    //将XML字符串中的执行部门ID转换给医嘱对象
                    if (string.IsNullOrEmpty(exeDeptId))
                    {
                        // With no ExeDeptId in the XML, the executing department comes from the
                        // order dictionary.
                        docOrder.ExeDeptId = OrderDict["EXE_DEPT_ID"];
                    }
                    else
                    {
                        docOrder.ExeDeptId = exeDeptId;
                    }
                    
                    docOrder.FirstExeTime = 0;                                                   //执行次数
                    docOrder.FrequencyId = FrequencyId;                                                 //执行频率ID
                    docOrder.HospitalId = hisDataObj.HospitalId;
                    docOrder.InPatId = patInHosModel.InPatId;
                    docOrder.InsertTime = InsertTime;                                         //医嘱插入时间
                    docOrder.InsertTimeSys = sysDate;
                    docOrder.IsAdd = IsAdd;
                    docOrder.IsContinued = IsContinued;
                    docOrder.IsCopySign = true;

                    // Status 9 marks the order as already copied for stopping; every other status
                    // leaves it unmarked.
                    if (OrderStatus == 9)
                    {
                        docOrder.IsCopyStop = true;
                    }
                    else
                    {
                        docOrder.IsCopyStop = false;
                    }
                    docOrder.IsInvalid = false;
                    // The ORDER_TYPE value is reused three ways. A value strictly between 8000 and
                    // 20000 sets IsNoncom, the value is stored as OrderSpecial, and it is later
                    // compared with 10002 and 10003. For example, 10002 sets IsNoncom and triggers
                    // the state update after commit.
                    int OrderClassID = int.Parse(OrderDict["ORDER_TYPE"]);
                    if (OrderClassID > 8000 && OrderClassID < 20000)
                    {
                        docOrder.IsNoncom = true;          //是否收费
                    }
                    else
                    {
                        docOrder.IsNoncom = false;
                    }
                    docOrder.IsPrint = false;                                                   //是否医嘱打印
                    docOrder.IsStatus1 = FlagStatus1;                                           //是否主任（主刀）会诊
                    docOrder.IsStatus2 = FlagStatus2;                                           //是否专家会诊
                    docOrder.IsStatus3 = false;
                    docOrder.IsStatus4 = false;
                    docOrder.IsStatus5 = false;
                    docOrder.IsTakemed = false;                                                 //是否自带药
                    docOrder.LineType = 0;                                                      //医嘱行类型
                    docOrder.Link1 = decimal.Parse("-1");                                        //链接查询ID
                    docOrder.Link2 = -1;                                                        //链接查询
                    docOrder.Memo = OrderMemo;                                                  //医嘱备注
                    docOrder.Memo2 = "";                                                        //药学备注
                    docOrder.NurseSignId = nurseSignId;                                         //护士核对者
                    docOrder.NurseStopId = "";                                                  //停嘱护士ID
                    docOrder.OrderBillSignId = "";                                              //医嘱注销人
                    docOrder.OrderBillSignTime = sysDate;                                       //医嘱注销时间
                    docOrder.OrderClassId = int.Parse(OrderDict["ORDER_CLASS_ID"]);             //医嘱大类
                    docOrder.OrderClassName = OrderDict["ORDER_CLASS_NAME"].ToString();         //医嘱类型(西药、检验、会诊等)    
                    docOrder.OrderDeptId = OrderDeptId;                                         //医嘱科室
                    docOrder.OrderDocId = OrderDocId;                                           //开医嘱医生ID
                    docOrder.OrderId = OrderId;                                // 医嘱项目ID
                    docOrder.OrderMainId = orderMainId; ;                               //医嘱组
                    docOrder.OrderName = OrderDict["ORDERS_NAME"].ToString();                   //医嘱名称
                    docOrder.OrderNo = 1;                               //医嘱次数（总次数）
                    docOrder.OrderProp = 2;                                                     //医嘱性质
                    // An empty or absent OrderShow falls back to the dictionary order name.
                    if (string.IsNullOrEmpty(OrderShow))
                    {
                        docOrder.OrderShow = OrderDict["ORDERS_NAME"].ToString();                   //医嘱显示
                    }
                    else
                    {
                        docOrder.OrderShow = OrderShow;                                             //医嘱显示  
                    }

                    docOrder.OrderSource = OrderSource;                                                    //操作来源
                    docOrder.OrderSpecial = OrderClassID;                                       //特殊医嘱类型
                    docOrder.OrderStatus = OrderStatus;                                         //医嘱状态
                    docOrder.OrderText = "";                                                    //中医医嘱内容
                    docOrder.OrderType = OrderType;
                    docOrder.PackageUnitId = -1;
                    docOrder.PackageUnitName = "";
                    docOrder.Pairs = -1;                                                        //几方制剂
                    docOrder.PatInHosId = PatInHosId;                       // 病人标识
                    docOrder.Price = decimal.Parse(OrderDict["PRICE"]);
                    docOrder.Quantity = OrderAmount;
                    docOrder.RedLineId = 1;
                    docOrder.RelationOrderMainId = RelationOrderMainId;                         //关联医嘱号
                    if (isSelfBurdenRatio == false)                                             //没有自负比例为空的时候
                    {
                        // With no ratio in the XML, the ratio is looked up from the patient's
                        // charge class, InPatId and the order item ID, passing the constants 2 and
                        // 2.
                        docOrder.SelfBurdenRatio = netClassInfoBLL.GetChargeClassNotNetWorkSelfBurdenRatioCure(inpatModel.ChargeClassId, 2, inpatModel.InPatId, 2, docOrder.OrderId.ToString());
                    }
                    else
                    {
                        docOrder.SelfBurdenRatio = SelfBurdenRatio;
                    }
                    
                    // Only status 1 records the ordering doctor and department as the first
                    // signer; other statuses leave both empty.
                    if (OrderStatus == 1)
                    {
                        docOrder.SignDeptId1 = OrderDeptId;                                     //保存医嘱签名科室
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
                    docOrder.SortNo = maxOrderNo;                                                 //医嘱序号
                    docOrder.Spec = "";                                                         //规格
                    docOrder.SpecialStatus = 0;
                    docOrder.SpecialType = 0;
                    docOrder.Speed = decimal.Parse("-1");
                    docOrder.SpeedText = "";
                    docOrder.StopDeptId = "";
                    docOrder.StopDocId = "";
                    docOrder.StopOrderRelationId = decimal.Parse("-1");                           //停止符
                    docOrder.StopTime = sysDate;
                    docOrder.StopTimeSys = sysDate;

                    // "0" and "1" are rewritten in the dictionary to "false" and "true" so
                    // bool.Parse accepts them. Any other value must already be boolean text or
                    // bool.Parse throws into the inner catch.
                    if (OrderDict["FLAG_ST"] == "0")
                    {
                        OrderDict["FLAG_ST"] = "false";
                    }
                    else if (OrderDict["FLAG_ST"] == "1")
                    {
                        OrderDict["FLAG_ST"] = "true";
                    }
                    if (bool.Parse(OrderDict["FLAG_ST"]) == true)
                    {
                        docOrder.StStatus = "1";
                    }
                    else
                    {
                        docOrder.StStatus = "0";
                    }
                    docOrder.UsageId = OrderUseid;
                     //用法ID
                    docOrder.UsagesForHerbalId = -1; 
                    DocOrderBLL DocOrderDAL = new DocOrderBLL(transfer, hisDataObj);
                    // The insert is queued on the shared Transfer. If it reports failure, the
                    // Transfer is rolled back and the call returns at once, so the outer catch's
                    // logging does not run.
                    blnOperate = DocOrderDAL.Add(docOrder);
                    if (blnOperate == false)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        ErrorMsg = "写入医生医嘱表失败！";
                        return getReturnXmlStr("0", "-1", ErrorMsg, "");
                    }

                    if (inOrderId != "")
                    {
                        Decimal orderid = Convert.ToDecimal(inOrderId);
                        // The formal inpatient order whose ID came in InOrderId is updated from
                        // the new docOrder. Non-numeric InOrderId text throws and is rolled back
                        // by the inner catch.
                        blnOperate = DocOrderDAL.UpdateInOrder(orderid, docOrder);

                        if (blnOperate == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            ErrorMsg = "更新住院正式医嘱表失败";
                            return getReturnXmlStr("0", "-1", ErrorMsg, "");
                        }
                    }

                    //写入医生医嘱扩展表
                    ZYHISModel.Clinic.DocOrderExtendEntity docOrderExtendEntity = new ZYHISModel.Clinic.DocOrderExtendEntity();
                    docOrderExtendEntity.DocOrderId = orderItemId;
                    ZYHISDAL.Clinic.IDocOrderExtendDAL IDocOrderExtend = GetDALInstance<ZYHISDAL.Clinic.IDocOrderExtendDAL>(transfer);
                    //禁用的属性
                    docOrderExtendEntity.ExeCheckOperatorId = "";
                    docOrderExtendEntity.StopCheckOperatorId = "";
                    // The two pre-times set here are always overwritten by the branch just below;
                    // the check times keep sysDate.
                    docOrderExtendEntity.ExeCheckTime = sysDate;
                    docOrderExtendEntity.OrderPreExeTime = sysDate;
                    docOrderExtendEntity.OrderPreStopTime = sysDate;
                    docOrderExtendEntity.StopCheckTime = sysDate;
                    docOrderExtendEntity.Id1 = id1;
                    docOrderExtendEntity.Col1 = col1;
                    docOrderExtendEntity.RequestFormId = RequestFormId;
                    docOrderExtendEntity.RequestType = RequestType;
                    docOrderExtendEntity.NetWorkingUpLoadType = NetWorkingUpLoadType;
                    docOrderExtendEntity.IsSave = IsSave;
                    // OrderType 1 gets a stop time 50 years after the planned start; every other
                    // type stops one day after. Example: a start of 08:00 gives a stop at 08:00
                    // the next day.
                    if (docOrder.OrderType == 1)
                    {
                        docOrderExtendEntity.OrderPreExeTime = orderPreExecTime;
                        docOrderExtendEntity.OrderPreStopTime = orderPreExecTime.AddYears(50);
                    }
                    else
                    {
                        docOrderExtendEntity.OrderPreExeTime = orderPreExecTime;
                        docOrderExtendEntity.OrderPreStopTime = orderPreExecTime.AddDays(1);
                    }

                    // When pre-execution is configured and the order is an added item, the start
                    // moves to InsertTime. Only OrderType 2 also moves its stop to InsertTime plus
                    // one day; OrderType 1 keeps the 50-year stop computed from orderPreExecTime.
                    if ((orderPreExecValue == "1") && (docOrder.IsAdd == true))
                    {
                        docOrderExtendEntity.OrderPreExeTime = docOrder.InsertTime;
                        if (docOrder.OrderType == 2)
                        {
                            docOrderExtendEntity.OrderPreStopTime = docOrder.InsertTime.AddDays(1);
                        }
                    }

                    // The extension row is queued on the same Transfer, so a failure here also
                    // discards the queued order insert.
                    blnOperate = IDocOrderExtend.InsertDocOrderExtend(docOrderExtendEntity);

                    if (blnOperate == false)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        ErrorMsg = "写入医生医嘱扩展表失败！";
                        return getReturnXmlStr("0", "-1", ErrorMsg, "");
                    }
                    //写入患者诊断信息
                    if (DiagnosisInfoStr != "")
                    {
                        // The diagnosis update takes the same Transfer, so it commits or rolls
                        // back together with the order rows.
                        blnOperate = ModifyInPatDiagnosisInfo(DiagnosisInfoStr, patInHosModel, transfer);
                        if (!blnOperate)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            ErrorMsg = "更新患者诊断信息失败！";
                            return getReturnXmlStr("0", "-1", ErrorMsg, "");
                        }
                    }
                    //提交数据
                    this.transfer.ExecuteAll();

                    // Only status 1 orders trigger the ward reminder and the special-order state
                    // update.
                    if (OrderStatus == 1)
                    {
                        FaceMessage fm = new FaceMessage(hisDataObj);
                        // The reminder is keyed by PatInHosId followed by "_18". A new one is
                        // added only when this query returns no rows, so repeated orders do not
                        // stack reminders while a matching record is found.
                        DataSet dsNew = fm.GetMessageRecordByMessgeClassID(1, "'1','2'", string.Empty, string.Empty, PatInHosId.ToString() + "_18", "0", "0");
                        if (!(dsNew != null && dsNew.Tables[0] != null && dsNew.Tables[0].Rows.Count > 0))
                        {
                            ZYHISBLLComm.InPatsBL inpatBll = new ZYHISBLLComm.InPatsBL(hisDataObj);
                            // The stay is read again to get BedId and the ward department that
                            // receives the message.
                            ZYHISModel.PatInHospital patModel = inpatBll.GetPatInHospital(PatInHosId);
                            ZYHISBLLComm.FaceWardsComm bedBll = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                            ZYHISModel.Bed.Bed bedModel = bedBll.GetBedInfoById(patModel.BedId);
                            string bedNo = "";
                            // A patient with no bed record is shown with the text "无" in place of
                            // a bed number.
                            if (bedModel != null)
                            {
                                bedNo = bedModel.BedNo.ToString();
                            }
                            else
                            {
                                bedNo = "无";
                            }

                            ZYHISModel.COMM.MessageRecord mr = new ZYHISModel.COMM.MessageRecord();
                            mr.CreateTime = hisDataObj.DateTimeNow;
                            mr.DeptId = patModel.PatWardId;
                            mr.MessageClassId = 1;
                            mr.MessageContent = "[" + bedNo + "]床病人[" + inpatBll.GetInPatNameByHosId(PatInHosId) + "]有新的医嘱!";
                            // The same key as the lookup above, so the next call finds this record
                            // and skips adding another.
                            mr.MessageContentIdVarchar = PatInHosId.ToString() + "_18";
                            mr.MessageStatus = "1";
                            mr.MessageTitle = "医嘱校对提示";
                            mr.MessageToType = 100;
                            mr.Reader = "";
                            mr.ReadTime = hisDataObj.DateTimeNow;
                            mr.SourceDept = hisDataObj.DeptId;
                            mr.SourceUser = hisDataObj.UserSysId;
                            mr.UserSysId = "";
                            fm.AddMessageRecord(mr);
                        }
                        if (docOrder.OrderSpecial == 10002)
                        {
                            // OrderSpecial 10002 updates the patient's extended state with 2, and
                            // 10003 with 3. If the update fails, the Transfer is marked failed and
                            // rolled back, and the call returns "0".
                            blnOperate = inPatBLL.ModiInHosExtendedByPat(docOrder.PatInHosId, 2);
                            if (!blnOperate)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                ErrorMsg = "更新患者特殊状态失败！";
                                return getReturnXmlStr("0", "-1", ErrorMsg, "");
                            }

                        }
                        else if (docOrder.OrderSpecial == 10003)
                        {
                            blnOperate = inPatBLL.ModiInHosExtendedByPat(docOrder.PatInHosId, 3);
                            if (!blnOperate)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                ErrorMsg = "更新患者特殊状态失败！";
                                return getReturnXmlStr("0", "-1", ErrorMsg, "");
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    // The inner catch rolls back the shared Transfer and then rethrows, so the
                    // outer catch still logs and reports the message.
                    transfer.LastOperationSuccess = false;
                    //数据回滚
                    this.transfer.RollbackTran();
                    throw error;
                }
            }
            catch (Exception errorMsg)
            {
                // Any exception ends here. Its message becomes ErrorMsg and is logged under the
                // service name and this method's name.
                ErrorMsg = errorMsg.Message;
                ErrorLog.AddErrorLog("LABService.svc", errorMsg.Message, "LabBll.cs>LabInDocOrders");
            }

            //4.返回参数
            ReturnState = (ErrorMsg == "") ? "1" : "0";
            //医嘱ID
            ExeDeptId = (ErrorMsg == "") ? orderItemId.ToString() : "-1";

            // Success is judged only by ErrorMsg being empty. The second reply field, held in the
            // variable ExeDeptId, carries the new order item ID on success and "-1" on failure.
            return getReturnXmlStr(ReturnState, ExeDeptId, ErrorMsg, ReturnMsg);
        }
    }
}
