/*
 * Creates one outpatient order for a single dictionary item from an XML request, and writes it
 * inside one database transaction together with its diagnoses, prescription, main order, charge
 * rows and optional tooth position. It may also sign the order before committing. The caller's
 * staff account first fills the shared hisDataObj context. The XML is then read into local
 * variables that have defaults, and the patient record plus configuration decide the charge class
 * and the illness date. Every DAL and BL that writes gets the same transfer, so one rollback
 * undoes all steps. The result always comes back as an XML string from getReturnXmlStr.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;

using ZYUtilTools;
using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;
using ZYHISDAL.Order;
using ZYHISModel;

using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.Out;
using ZYHISBLLComm.Order;

using System.Collections;

using System.Xml;

using RestSharp;  // 引入RestSharp类库


namespace HISWebService.LabInterface
{
    /// <summary>
    /// 检验外接接口业务类
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        #region 医嘱开立

        /// <summary>
        /// 医嘱开立
        /// </summary>
        /// <param name="OutPatId">患者系统编号</param>
        /// <param name="CardId">就诊卡系统编号</param>
        /// <param name="RegisterId">挂号系统编号</param>
        /// <param name="OrderDocId">开立医生系统编号</param>
        /// <param name="OrderStatus">医嘱状态：0 未签收，1 已签收，-1 已作废</param>
        /// <param name="InValue">入参XML字符串</param>
        /// <returns>是否成功字符串</returns>
        public string LabOutOrderForOrderDict(decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue)
        {
            // Holds the optional Memo element, which is later stored as the order's memo.
            string type = "";
            string result = "0";
            string message = "";
            string resultStr = "";

            decimal orderId, quantity;
            string deptId = "";
            decimal orderMainId = -1;
            // Default self-pay ratio of 100. It is used only when hasSelfBurdenRatio is set.
            // Otherwise the ratio is computed from the charge class.
            decimal selfBurdenRatio = new decimal(100.00);
            decimal docRegisterId = -1;
            decimal outOrderNew = -1;
            // Order source stays 2 unless the XML supplies an OrderSource element.
            int orderSource = 2;  // 医嘱来源默认为2
            decimal dcrid = -1;  // 收费申请单号
            int rdcyType = -1;  // 收费申请单类型
            string checkBeforeSavePrescription = "0";  // 保存前检查处方
            string chekBeforSignPrescription = "0";  // 签署前检查处方
            bool isSelfDeptItemDirectExe = false;  // 是否本科项目直接执行
            bool hasSelfBurdenRatio = false;  // 是否传入自付比例
            // Non-empty only when ToothId is supplied. A non-empty value triggers the
            // tooth-position insert after the main order is saved.
            string selectedTeeth = "";//选中的牙齿
            string toothImg = "";  //牙位图片
            string diagnosisInfo = "";  //诊断信息
            // Works as a flag only: 1 means the diagnoses will be read from the DiagnosisInfoList
            // nodes when the diagnosis map is built.
            int diagnosisCount = 0;  //诊断数量
            string isEmergency = "0";  // 急诊标识
            int orderOneChargeClassId = 0;   // 医嘱多收费类别ID
            bool isSeriousIllness = false;  //是否危重病人
            string presCustomClassId = "-1";  //自定义处方单类别Id
            // The -1 sentinel means no price was supplied. Only a value above 0 can replace the
            // dictionary price.
            decimal newOrderPrice = -1M;  //患者医嘱修改价格
            string orderShow = "";  //医嘱xml数据

            // The outer try turns any exception into an error result and logs it, so the method
            // returns a result string instead of throwing.
            try
            {
                bool isSuccessByDB=false;
                // hisDataObj is an instance field. It is created only on the first call, and its
                // user, hospital and department are overwritten on every call.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }

                hisDataObj.UserSysId = OrderDocId;

                // The staff account must exist and must not be invalid. Either failure throws
                // before any XML is parsed or any data is written.
                SystemUser sysUser = this.GetSysUser(OrderDocId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // Hospital and department come from the staff account, not from the request. The
                // department later serves as the billing, signing and fallback execution
                // department.
                hisDataObj.HospitalId = sysUser.HospitalId;
                hisDataObj.DeptId = sysUser.DeptId;
                hisDataObj.SystemUser = sysUser;

                ///解析XmlString
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the request XML.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(InValue);

                // OrderId, Quantity and ExeDeptId are read without an existence check. A
                // non-numeric OrderId or Quantity makes Decimal.Parse throw, and the request ends
                // in the outer catch.
                orderId = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "OrderId"));
                quantity = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "Quantity"));
                deptId = GetXmlNodeValue(xmlDoc, "data", "ExeDeptId");

                // Each optional element is checked with GetXmlNode before it is read, so an
                // element that is absent leaves the default declared above.
                if (GetXmlNode(xmlDoc, "data", "OrderMainId") != null)
                {
                    orderMainId = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "OrderMainId"));
                }
                if (GetXmlNode(xmlDoc, "data", "SelfBurdenRatio") != null)
                {
                    selfBurdenRatio = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "SelfBurdenRatio"));
                    hasSelfBurdenRatio = true;
                }
                if (GetXmlNode(xmlDoc, "data", "DocRegisterId") != null)
                {
                    docRegisterId = Decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "DocRegisterId"));
                }

                if (GetXmlNode(xmlDoc, "data", "OrderSource") != null)  // 传入医嘱来源
                {
                    orderSource = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "OrderSource"));
                }

                if (GetXmlNode(xmlDoc, "data", "RequestFormId") != null)
                {
                    dcrid = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "RequestFormId"));
                }
                if (GetXmlNode(xmlDoc, "data", "RequestType") != null)
                {
                    rdcyType = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "RequestType"));
                }
                // 病人看诊时传入(保证病人诊断信息登记)
                if (GetXmlNode(xmlDoc, "data", "DiagnosisInfoStr") != null)
                {
                    // A DiagnosisInfoStr value is later split on ',' into "id_name" pairs. For
                    // example, "101_A,102_B" gives two diagnoses.
                    diagnosisInfo = GetXmlNodeValue(xmlDoc, "data", "DiagnosisInfoStr");
                }
                else if (GetXmlNode(xmlDoc, "data", "DiagnosisInfoList") != null && xmlDoc.SelectNodes(@"/data/DiagnosisInfoList/DiagnosisInfo") != null && !string.IsNullOrWhiteSpace(xmlDoc.SelectSingleNode(@"/data/DiagnosisInfoList").InnerText))  // 诊断信息列表
                {
                    // The list is counted as present only when the DiagnosisInfoList node has
                    // non-blank inner text. An empty list falls through to the database lookup
                    // below.
                    diagnosisCount++;
                }
                else
                {
                    //没有传入诊断,所以查库
                    ZYHISBLLComm.Diagnose.FaceDiagnose fdBll = new ZYHISBLLComm.Diagnose.FaceDiagnose(hisDataObj);
                    // When the request has no diagnoses, the diagnosis already recorded for this
                    // registration and doctor is loaded. It is then formatted as '@'-separated
                    // "id_name" pairs.
                    OutPatDiagnose dbOpd = fdBll.GetOutPatDiagnoseByRegisterIdAndDocId(RegisterId, OrderDocId);//当前科室的诊断
                    ZYHISBLLComm.DepartmentBL depBLL = new ZYHISBLLComm.DepartmentBL(hisDataObj);//当前系统操作人科室
                    string diagnoseType = "";
                    //优先级  科室特性>全局配置
                    OutDeptSpecial outDepartmentSpecial = depBLL.GetOutDeptSpecial(hisDataObj.DeptId);
                    // A non-zero department-specific diagnose type wins. Otherwise the
                    // OutDiagnoseTypeConfig value is used, and an empty config falls back to "1".
                    if (outDepartmentSpecial != null && outDepartmentSpecial.DiagnoseType != 0)
                    {
                        diagnoseType = outDepartmentSpecial.DiagnoseType.ToString();
                    }
                    else if (diagnoseType == "")//优先级  科室特性>全局配置
                    {
                        diagnoseType = ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                        if (diagnoseType == "")
                        {
                            diagnoseType = "1";
                        }
                    }
                    // Type "1" joins slots 1 to 6 in order. Type "2" joins the western-medicine
                    // slot, then slots 6, 5, 1, 2 and 3. Any other type, or a missing record,
                    // leaves diagnosisInfo empty, so no diagnosis is written.
                    if (dbOpd != null && diagnoseType == "1")
                    {
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId1 + "_" + dbOpd.DiagnoseName1 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId2 + "_" + dbOpd.DiagnoseName2 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId3 + "_" + dbOpd.DiagnoseName3 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId4 + "_" + dbOpd.DiagnoseName4 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId5 + "_" + dbOpd.DiagnoseName5 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId6 + "_" + dbOpd.DiagnoseName6;
                    }
                    else if (dbOpd != null && diagnoseType == "2")
                    {
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseIdWestMed + "_" + dbOpd.DiagnoseNameWestMed + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId6 + "_" + dbOpd.DiagnoseName6 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId5 + "_" + dbOpd.DiagnoseName5 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId1 + "_" + dbOpd.DiagnoseName1 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId2 + "_" + dbOpd.DiagnoseName2 + "@";
                        diagnosisInfo = diagnosisInfo + dbOpd.DiagnoseId3 + "_" + dbOpd.DiagnoseName3;
                    }
                }

                if (GetXmlNode(xmlDoc, "data", "Memo") != null)
                {
                    type = GetXmlNodeValue(xmlDoc, "data", "Memo");

                }
                if (GetXmlNode(xmlDoc, "data", "CheckBegoreSavePrescription") != null)
                {
                    checkBeforeSavePrescription = GetXmlNodeValue(xmlDoc, "data", "CheckBegoreSavePrescription").ToString();
                }
                if (GetXmlNode(xmlDoc, "data", "CheckBeforSignPrescription") != null)
                {
                    chekBeforSignPrescription = GetXmlNodeValue(xmlDoc, "data", "CheckBeforSignPrescription").ToString();
                }
                // Direct execution is enabled only by "1" or "true" in any letter case. Any other
                // non-empty value leaves it false.
                if (GetXmlNode(xmlDoc, "data", "IsSelfDeptItemDirectExe") != null && GetXmlNodeValue(xmlDoc, "data", "IsSelfDeptItemDirectExe").ToString() != "")
                {
                    if (GetXmlNodeValue(xmlDoc, "data", "IsSelfDeptItemDirectExe").ToString() == "1" || GetXmlNodeValue(xmlDoc, "data", "IsSelfDeptItemDirectExe").ToString().ToUpper() == "TRUE")
                    {
                        isSelfDeptItemDirectExe = true;
                    }
                }

                //通过医嘱Xml判断是否有牙位信息
                if (GetXmlNode(xmlDoc, "data", "ToothId") != null)
                {
                    selectedTeeth = GetXmlNodeValue(xmlDoc, "data", "ToothId");
                }
                if (GetXmlNode(xmlDoc, "data", "ToothImg") != null)
                {
                    toothImg = GetXmlNodeValue(xmlDoc, "data", "ToothImg");
                }
                //通过医嘱xml判断是否急诊
                if (GetXmlNode(xmlDoc, "data", "IsEmergency") != null && GetXmlNode(xmlDoc, "data", "IsEmergency").ToString() != "")
                {
                    isEmergency = GetXmlNodeValue(xmlDoc, "data", "IsEmergency").ToString();
                }
                //通过医嘱xml 判断是否是危重病人
                if (GetXmlNode(xmlDoc, "data", "SeriousIllness") != null)
                {
                    string isserious = GetXmlNodeValue(xmlDoc, "data", "SeriousIllness").ToString();
                    // Only the exact value "1" marks the patient as seriously ill. Any other text,
                    // including "true", gives false.
                    isSeriousIllness = isserious == "1" ? true : false;
                }
                //自定义处方类别Id，医生工作站需要先加载所有自定义处方单类别调用此方法进行查询显示，但是病人收费时只需要传入选中的这一个类别即可
                if (GetXmlNode(xmlDoc, "data", "PresCustomClassId") != null && GetXmlNode(xmlDoc, "data", "PresCustomClassId").ToString() != "")
                {
                    presCustomClassId = GetXmlNodeValue(xmlDoc, "data", "PresCustomClassId").ToString();
                }
                //获取修改之后的医嘱价格
                if (GetXmlNode(xmlDoc, "data", "Price") != null && GetXmlNodeValue(xmlDoc, "data", "Price") != "")
                {
                    // Convert.ToDecimal throws on non-numeric text, which aborts the request
                    // before the transaction starts.
                    newOrderPrice = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "Price"));
                }
                //获取医嘱xml数据
                if (GetXmlNode(xmlDoc, "data", "OrderShow") != null && GetXmlNodeValue(xmlDoc, "data", "OrderShow") !="")
                {
                    orderShow = GetXmlNodeValue(xmlDoc, "data", "OrderShow");
                }

                /**********************************以上为解析Xml**********************************/

                AbstractOutPatBL outPatBLL = new OutPatBL(hisDataObj);
                // The patient must exist. Its ChargeClassId is the default charge class for the
                // order and for every charge row.
                OutPAT outPatObj = outPatBLL.GetSingleOutPATById(OutPatId);
                if (outPatObj == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                //单独赋值医保计划Id(不采用传入到xml)
                orderOneChargeClassId = outPatObj.ChargeClassId;
                string IsOpenOneCardManyChargeClasses = ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                // An empty config value is treated as "0". The XML ChargeClassId then has no
                // effect.
                IsOpenOneCardManyChargeClasses = IsOpenOneCardManyChargeClasses == "" ? "0" : IsOpenOneCardManyChargeClasses;//默认不开启

                /*当开启一卡通支付功能时 且 正在进行一卡通支付医保计划切换功能操作时 读取传入数据  */
                if (IsOpenOneCardManyChargeClasses == "1")
                {
                    //一卡通消费同一个患者可以选择一卡通支付方式   医疗医保  生育医保  其他方式
                    if (GetXmlNode(xmlDoc, "data", "ChargeClassId") != null && GetXmlNodeValue(xmlDoc, "data", "ChargeClassId") != "")
                    {
                        // Only with the feature set to "1" can the request override the patient's
                        // charge class, for example to pick a different insurance plan for this
                        // order.
                        orderOneChargeClassId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "ChargeClassId"));
                    }
                }
                /*****************************************************************************/
                //获取医生文件中对应配置   是否计算病程天数是否按时分秒添加
                string isSufferDataShortConfig = ConfigMZYSZ.GetConfigValueForValue("DiagnoseInFoConfig", "IsSufferDataShort");
                // With the config "0" (or empty), the illness date drops the time of day. Any
                // other value keeps hours, minutes and seconds. The result goes into
                // pmo.SufferData.
                isSufferDataShortConfig = isSufferDataShortConfig == "" ? "0" : isSufferDataShortConfig;
                DateTime sufferData=isSufferDataShortConfig == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));

                NetWorkingPatClassBL NetWorkingPatClassBL = new NetWorkingPatClassBL(hisDataObj);

                // transfer is an instance field, replaced on each call. The DALs and BLs built
                // with it share one transaction, which ExecuteAll commits and RollbackTran undoes.
                transfer = new Transfer();

                try
                {
                    //获取数据库服务器系统时间
                    DateTime createDateTime = hisDataObj.DateTimeNow;

                    //封装门诊主医嘱
                    IList<MainOrders> list = new List<MainOrders>();
                    //医嘱业务层类
                    FaceDictOrders fdoBll = new FaceDictOrders(hisDataObj);
                    /************************DAL*********************************/
                    IChargePriceDAL iChargePriceDAL = this.GetDALInstance<IChargePriceDAL>(transfer);
                    // This DAL is created without the transfer, unlike the DALs that write.
                    IChargeClassDAL iChargeClassDAL = this.GetDALInstance<IChargeClassDAL>();
                    IMainOrderDAL iMainOrderDAL = this.GetDALInstance<IMainOrderDAL>(transfer);
                    ICreateSerial iCreateSerial = this.GetDALInstance<ICreateSerial>(transfer);
                    /************************DAL*********************************/

                    decimal ord = Convert.ToDecimal(orderId);
                    DictOrders dicOrder = fdoBll.GetDictOrders(ord);

                    /********************查询医嘱计价费用列表*************************/
                    DataSet ds = iChargePriceDAL.SelectChargePriceByOrderId(orderId);
                    // The order must have at least one price row. An empty or null result throws,
                    // which rolls back and reports the message.
                    if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count == 0)
                    {
                        throw new Exception("计价费用未对应！");
                    }
                    DataRowCollection drc = ds.Tables[0].Rows;
                    /********************查询医嘱计价费用列表*************************/

                    /********************开医嘱时选择 默认科室*************************/
                    if (deptId == "")
                    {
                        // An empty ExeDeptId takes EXE_DEPT_ID from the first price row. If that
                        // value is blank too, it falls back to the user's department.
                        deptId = drc[0]["EXE_DEPT_ID"].ToString() == "" ? hisDataObj.DeptId : drc[0]["EXE_DEPT_ID"].ToString();
                    }
                    /********************开医嘱时选择 默认科室*************************/

                    /********************设置门诊主医嘱表对应属性*************************/

                    if (orderMainId == -1)
                    {
                        // A new main-order group id is drawn only when OrderMainId was not
                        // supplied. A caller can pass an existing id to group orders.
                        orderMainId = iCreateSerial.GetNewSerial("OUT_ORDER_MAIN_ID");
                    }
                    

                    AbstractOutPrescription aop = new OutPrescriptionBL(transfer, hisDataObj);
                    MainOrders mainOrders = new MainOrders();

                    #region 门诊医嘱实体赋值


                    /********************赋值begin*************************/
                    mainOrders.OrderId = orderId;
                    mainOrders.OrderMainId = orderMainId;
                    mainOrders.OrderName = dicOrder.OrdersName;
                    mainOrders.OrderProp = 2;

                    // Status 1 is not stored directly: the order is saved with status 0 and then
                    // signed further down. Any other value, such as 0 or -1, is stored as given.
                    mainOrders.OrderStatus = 0;
                    //如果传入的不是已签收状态，则使用传入的医嘱状态
                    if (OrderStatus != 1)
                    {
                        mainOrders.OrderStatus = OrderStatus;
                    }

                    mainOrders.OrderSource = orderSource;
                    mainOrders.DaysCount = 1;
                    mainOrders.PatId = OutPatId;

                    //业务逻辑：如果可以修改医嘱价格，医嘱xml中有Price元素且价格大于0则使用传入的价格，否则使用默认取基础信息的价格，表：DICT_ORDERS
                    mainOrders.Price = dicOrder.IsModify && newOrderPrice > 0 ? newOrderPrice : dicOrder.Price;
                    mainOrders.Quantity = quantity;
                    mainOrders.RegisterId = RegisterId;

                    //a.如果传入了自付比例，那么使用传入的自付比例
                    //b.如果没有传入，那么通过医保计划获取
                    if (!hasSelfBurdenRatio)
                    {
                        // For an enum, GetHashCode returns its underlying integer, so the call
                        // passes the numeric values of the order kind and operation kind.
                        mainOrders.SelfBurdenRatio = NetWorkingPatClassBL.GetChargeClassNotNetWorkSelfBurdenRatioCure(orderOneChargeClassId, OrderByTypeEnum.收费医嘱.GetHashCode(), outPatObj.OutPatId, OrderManagerTypeEnum.门诊医嘱新开.GetHashCode(), orderId.ToString());
                    }
                    else
                    {
                        mainOrders.SelfBurdenRatio = selfBurdenRatio;
                    }

                    mainOrders.SkinTest = -1;
                    mainOrders.Spec = "";
                    mainOrders.Speed = 0;
                    mainOrders.SpeedText = "";
                    mainOrders.Unit = "";
                    // Amount is computed once from the final price and quantity. For example, a
                    // price of 12.5 and a quantity of 2 give 25.
                    mainOrders.Amount = mainOrders.Price * mainOrders.Quantity;
                    mainOrders.BillDeptId = hisDataObj.DeptId;
                    mainOrders.CardId = CardId;
                    mainOrders.ChargeClassId = orderOneChargeClassId;
                    mainOrders.ChargeType = dicOrder.OrderType;
                    mainOrders.CreateTime = createDateTime;
                    mainOrders.DocSysId = hisDataObj.UserSysId;
                    mainOrders.DoseUnit = "";
                    mainOrders.ExeDeptId = deptId;
                    mainOrders.ExeSysId = "";
                    mainOrders.HospitalId = hisDataObj.HospitalId;
                    mainOrders.IsInvalid = false;
                    mainOrders.Memo = type;
                    // Stop, sign and execution times are all set to the same creation timestamp
                    // taken from hisDataObj.DateTimeNow.
                    mainOrders.StopTime = createDateTime;
                    mainOrders.StopDocId = "";
                    mainOrders.StopDeptId = "";
                    mainOrders.DrugProduceId = 0;
                    mainOrders.DrugSelectType = (int)SelectDrugsType.临时医嘱;
                    mainOrders.SetCount = 1;
                    mainOrders.UsagesForHerbalId = (int)ZYDIContractEnum.FALSE;
                    mainOrders.RecipeId = -1;
                    mainOrders.Dose = 0;
                    mainOrders.UsageId = -1;
                    mainOrders.FrequencyId = -1;
                    mainOrders.SkinTestTypeId = -1;
                    mainOrders.SignDeptId = hisDataObj.DeptId;
                    mainOrders.SignSysId = hisDataObj.UserSysId;
                    mainOrders.SignTime = createDateTime;
                    mainOrders.ExeTime = createDateTime;


                    // This serial becomes the main order's id. It is also the tooth record's key
                    // and the value returned on success.
                    outOrderNew = iCreateSerial.GetNewSerial("OUT_ORDER_ID");
                    // The display number is one past the current maximum for this patient and
                    // card. For example, a maximum of 7 gives 8.
                    decimal outOrderMainNoNew = Convert.ToDecimal(iMainOrderDAL.SelectMaxMainOrderNo(OutPatId, CardId)); //获取门诊主医嘱表序号的最大值
                    outOrderMainNoNew = outOrderMainNoNew + 1;

                    mainOrders.MainOrderId = outOrderNew;
                    mainOrders.MainOrderNo = outOrderMainNoNew;
                    #endregion

                    try
                    {
                        if (docRegisterId == -1)
                        {
                            // When no DocRegisterId is supplied, the first DOC_REGISTER_ID row for
                            // this doctor and registration is used, or -1 if none exists. A lookup
                            // exception also leaves -1, because docRegisterId is -1 in this
                            // branch.
                            DataSet docidDS = aop.SelectDocRegisterId(mainOrders.DocSysId, mainOrders.RegisterId);
                            if (docidDS != null && docidDS.Tables.Count > 0 && docidDS.Tables[0].Rows.Count > 0)
                            {
                                mainOrders.DocRegisterId = Convert.ToDecimal(docidDS.Tables[0].Rows[0]["DOC_REGISTER_ID"]);
                            }
                            else
                            {
                                mainOrders.DocRegisterId = -1;
                            }

                        }
                        else
                        {
                            mainOrders.DocRegisterId = docRegisterId;
                        }
                    }
                    catch (Exception ex)
                    {
                        mainOrders.DocRegisterId = docRegisterId;
                    }

                    mainOrders.RequestFormId = dcrid;
                    mainOrders.RequestType = rdcyType;
                    mainOrders.IsSeriousIllness = isSeriousIllness;
                    mainOrders.OrderShow = orderShow;
                    /********************赋值end*************************/

                    //保存处方医嘱参数
                    ParamMainOrders pmo = new ParamMainOrders();
                    list.Add(mainOrders);
                    pmo.MainOrdersList = list;
                    pmo.SpecialType = 0;
                    pmo.PatId = OutPatId;
                    pmo.PrescriptionType = "医疗医嘱";
                    pmo.Diagnose = new Dictionary<decimal, string>();
                    pmo.CardId = CardId;
                    pmo.PrescriptionMemo = "";
                    pmo.SufferData = sufferData;
                    pmo.PrintCount = 1;
                    pmo.SymptomId = -1;
                    pmo.SymptomName = string.Empty;
                    pmo.PresCustomClassId = presCustomClassId;//自定义处方单类型Id

                    //写入诊断表
                    decimal id = 0;
                    // Diagnoses are written only if a string or a list was found. Otherwise the
                    // prescription is saved with an empty diagnosis map.
                    if (diagnosisInfo != "" || diagnosisCount > 0)
                    {
                        if (diagnosisCount > 0) // 从表单中循环获得诊断
                        {
                            XmlNodeList xmlNodeList = xmlDoc.SelectNodes(@"/data/DiagnosisInfoList/DiagnosisInfo");

                            foreach (XmlNode node in xmlNodeList)
                            {
                                // An empty DiagId gives -1, and the entry is skipped. A node
                                // without a DiagId or DiagName child throws, which rolls back the
                                // whole order.
                                decimal diagId = node.SelectSingleNode("DiagId").InnerText != "" ? Convert.ToDecimal(node.SelectSingleNode("DiagId").InnerText) : -1;
                                string diagName = node.SelectSingleNode("DiagName").InnerText;

                                if (diagId != -1)
                                {
                                    // The first entry per id wins. Only a repeated id 0 merges
                                    // names: "a" and "b" become "a b".
                                    if (!pmo.Diagnose.ContainsKey(Convert.ToDecimal(diagId)))
                                    {
                                        pmo.Diagnose.Add(diagId, diagName);
                                    }
                                    else if (diagId == 0)
                                    {
                                        if (diagName != "")
                                        {
                                            pmo.Diagnose[diagId] = pmo.Diagnose[diagId] + " " + diagName;
                                        }
                                    }
                                }
                            }
                        }
                        else  // 从组织好的字符串中获得诊断
                        {
                        string[] strTemp = new string[10];
                        if (GetXmlNode(xmlDoc, "data", "DiagnosisInfoStr") != null)
                        {
                            // Request strings are comma-separated. Strings built from the stored
                            // diagnosis are '@'-separated.
                            strTemp = diagnosisInfo.Split(',');
                        }
                        else
                        {
                            strTemp = diagnosisInfo.Split('@');
                        }
                            for (int i = 0; i < strTemp.Length; i++)
                            {
                                string ids = strTemp[i].Split('_')[0].ToString();
                                // Each piece must contain '_' with a numeric id before it. A piece
                                // without '_' or with a non-numeric id throws, and the whole order
                                // rolls back.
                                string names = strTemp[i].Split('_')[1].ToString();
                                id = Convert.ToDecimal(ids);
                                if (!pmo.Diagnose.ContainsKey(id))
                                {
                                    // Ids -1 and 0 are kept only when they carry a name, so empty
                                    // slots from the stored diagnosis are dropped. For example,
                                    // "-1_" is ignored, while "0_note" is kept.
                                    if (id == -1 || id == 0)
                                    {
                                        if (names != "")
                                        {
                                            pmo.Diagnose.Add(id, names);
                                        }
                                    }
                                    else
                                    {
                                        pmo.Diagnose.Add(id, names);
                                    }

                                }
                                else if (id == 0)
                                {
                                    if (names != "")
                                    {
                                        // A repeated id 0 appends its name with a space. For
                                        // example, "0_x,0_y" stores "x y". A repeated non-zero id
                                        // keeps its first name.
                                        pmo.Diagnose[id] = pmo.Diagnose[id] + " " + names;
                                    }
                                }
                            }
                        }

                        FaceOutPrescription fop = new FaceOutPrescription(transfer, hisDataObj);
                        // SaveType is set before ProcessDiagnose so the diagnosis step receives it
                        // in pmo.
                        pmo.SaveType = 1;
                        try
                        {
                            fop.ProcessDiagnose(pmo);
                        }
                        catch (Exception e)
                        {
                            // This failure rolls back and returns an error XML directly. It skips
                            // the outer catch, so nothing is written to the error log.
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            return getReturnXmlStr("0", "-1", "写入诊断表失败！", "");
                        }
                    }

                    //写入门诊处方表
                    string rec = aop.AddOutPrescriptionInfo(pmo);

                    // rec is the prescription code returned when the prescription was written. It
                    // must be set before the main order is inserted, and it is passed again to the
                    // register and signing calls.
                    mainOrders.PresCode = rec;
                    mainOrders.IsEmergency = isEmergency == "1" ? true : false;

                    //检查部位
                    if (GetXmlNode(xmlDoc, "data", "BodypartName") != null && GetXmlNodeValue(xmlDoc, "data", "BodypartName") != "")
                    {
                        mainOrders.BodypartName = GetXmlNodeValue(xmlDoc, "data", "BodypartName");
                    }
         
                    // The main order is inserted only after the prescription exists. A false
                    // result rolls back everything written so far in this transaction.
                    isSuccessByDB = iMainOrderDAL.InsertMainOrder(mainOrders);

                    if (!isSuccessByDB)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        return getReturnXmlStr("0", "-1", "写入门诊主医嘱表（医生医嘱表）失败！", "");
                    }

                    ZYHISBLLComm.DentalPosition.DentalPositionBLL toothBLL=new ZYHISBLLComm.DentalPosition.DentalPositionBLL(hisDataObj);

                    //插入牙位信息
                    if (selectedTeeth != "")
                    {
                        // The image saved with the tooth record comes from the lookup by tooth id,
                        // which replaces any ToothImg value read from the XML.
                        toothImg = toothBLL.GetDentalPositionImgByToothId(selectedTeeth);


                        ZYHISModel.Order.MainOrdersVsTooth dentalPositionModel=new ZYHISModel.Order.MainOrdersVsTooth();
                        // The tooth record is keyed by the same id as the main order just
                        // inserted.
                        dentalPositionModel.MainOrderId = outOrderNew;
                        dentalPositionModel.ToothId = selectedTeeth;
                        dentalPositionModel.ToothImg = toothImg;
                        dentalPositionModel.IsInvalid = false;
                        dentalPositionModel.CreateTime = hisDataObj.DateTimeNow;
                        isSuccessByDB = iMainOrderDAL.InsertMainOrdersVsTooth(dentalPositionModel);

                        if (!isSuccessByDB)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            return getReturnXmlStr("0", "-1", "写入医嘱对应牙位信息失败！", "");
                        }
                    }
                    
                    //写门诊医嘱表（费用表）
                    AbstractOutOrderBL aob = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj);
                    // Charge rows are derived from the saved main-order list. Each row gets its
                    // own OUT_ORDER_ID serial and the next number after the current maximum.
                    IList<OutOrders> listord = aob.CreateOutOrdersModelForAddOutOrdersByMainOrders(pmo.MainOrdersList);
                    IOutOrderDAL iOutOrderDAL = this.GetDALInstance<IOutOrderDAL>(transfer);

                    // Numbering for charge rows uses the charge table's own maximum, separate from
                    // the main-order numbering above. For example, a maximum of 3 and two rows
                    // give 4 and 5.
                    outOrderMainNoNew = Convert.ToDecimal(iOutOrderDAL.SelectMaxOutOrderNo(OutPatId, CardId));

                    foreach (OutOrders ord1 in listord)
                    {
                        ord1.OutOrderId = iCreateSerial.GetNewSerial("OUT_ORDER_ID");        //获取门诊处方表关联操作序列号
                        outOrderMainNoNew = outOrderMainNoNew + 1;                        //门诊医嘱表序号递增
                        ord1.OutOrderNo = outOrderMainNoNew;
                        ord1.SkinTest = -1;
                        ord1.IsVerifyBack = false;
                        ord1.ChargeClassId = orderOneChargeClassId;
                        ord1.InputDeptId = hisDataObj.DeptId;
                        ord1.IsSeriousIllness = isSeriousIllness;
                        // A failed insert stops the loop, so earlier rows of this call are rolled
                        // back with the rest.
                        isSuccessByDB = iOutOrderDAL.InsertOutOrders(ord1);
                        if (!isSuccessByDB)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            return getReturnXmlStr("0", "-1", "写入医嘱表（费用表）失败！", "");
                        }
                    }


                    try
                    {
                        // Registration processing runs after all rows are written. An exception
                        // whose message contains the withheld-payment text is ignored and the
                        // order continues. Any other exception rolls back and is rethrown.
                        aop.ProcessRegisterInfo(pmo, rec);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message.Contains("该患者已交暂扣款"))
                        {
                            //患者已交暂扣款时继续处理，不回滚
                        }
                        else
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            throw ex;
                        }
                    }

                    /******************签名医嘱*********************/
                    if (OrderStatus == 1)
                    {
                        //签署处方相关计价
                        string[] sp = new string[2];
                        ParamOutOrderChargeTemp para = new ParamOutOrderChargeTemp();
                        // Signing runs only when status 1 was requested. It prepares the values in
                        // sp, then signs with the supplied DocRegisterId and direct-execution
                        // flag. The transaction is committed with ExecuteAll only after this step.
                        aop.ProcessSpBeforeSign(OutPatId, rec, ref sp);
                        string isSk = "";
                        List<decimal> kcId = new List<decimal>();
                        //签署处方
                        aop.PrescriptionSign(OutPatId, RegisterId, rec, pmo.PrescriptionType, ref isSk, chekBeforSignPrescription, docRegisterId, isSelfDeptItemDirectExe, ref kcId, "0", "0", false);
                    }
                    /******************签名医嘱*********************/

                    //提交事务
                    transfer.ExecuteAll();

                }
                catch (Exception ex)
                {
                    //回滚事务
                    transfer.LastOperationSuccess = false;
                    // Any exception inside the transaction is rolled back here and rethrown, so
                    // the outer catch records its message.
                    transfer.RollbackTran();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the error text, and the method still returns a
                // result string rather than throwing.
                message = ex.Message;
                //加入记录日志
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabOutOrderForOrderDict");
            }
            // An empty message means success: "1" with the new main-order id. Otherwise the result
            // is "0" with "-1" and the message. Early returns inside the transaction have already
            // produced their own error XML before this point.
            result = message == "" ? "1" : "0";
            resultStr = message == "" ? outOrderNew.ToString() : "-1";
            return getReturnXmlStr(result, resultStr, message, "");

        }

        #endregion

    }
}
