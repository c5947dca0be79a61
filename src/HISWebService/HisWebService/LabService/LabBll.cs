/*
 * Turns an XML batch of outpatient drug lines into one saved prescription and, when OrderStatus is
 * 1, signs it. Each /root/data node is validated, has its diagnoses and doctor registration
 * resolved, gets its stock details from one of three stock modes, and becomes a MainOrders entry.
 * Several values are declared outside the loop and are not reset per node, so the charge type,
 * agent, and diagnosis values that reach ParamMainOrders come from the last node processed. Serial
 * and order-number work is queued on one Transfer, which is committed only after the save and the
 * optional sign. Any exception becomes the error text of the returned XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

using ZYUtilTools;
using ZYHISModel;
using ZYHISDAL;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.Out;
using ZYHISBLLMZYSZ.Register;
namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        ///<summary>
        /// 医嘱保存
        ///</summary>
        ///<param name="OutPatId">门诊病人标识</param>
        ///<param name="CardId">病人卡ID</param>
        ///<param name="RegisterId">挂号ID</param>
        ///<param name="OrderDocId">工作人员系统账户</param>
        ///<param name="OrderStatus">医嘱处理标记(0未签署 1开立并签署 2发送 3停止)</param>
        ///<param name="InValue">xml参数字符串 root,data{ChargePriceId,SellMinUnit(按零售最小单位销售1是、0否),Quantity,ExeDeptId,Memo,CreateSysTime(创建时间)};成正药功数{ChargePriceId,AgentName(代办人姓名),AgentICDCard(代办人身份证号),DayCount(付数
        ///RecipeId,XieFuId(不按医嘱处方限制规则单独限制),SetCount(取药物的形式for(null)别包装的数量),DocRegisterId(挂号ID为-1时,系统会自动生成)};
        ///诊断 {<diagnose>
        ///<DocRegisterId></DocRegisterId>中医病诊断ID>
        ///<DiagnoseMemo></DiagnoseMemo>
        ///<DiagnoseType></DiagnoseType >//诊断类型
        ///<DiagId1></DiagId1>//诊断ID1(绑定门诊诊断诊断)
        ///<DiagId2></DiagId2>//诊断ID2(绑定门诊诊断诊断)
        ///<DiagId3></DiagId3>//诊断ID3(绑定门诊诊断诊断)
        ///<DiagId4></DiagId4>//诊断ID4(绑定门诊诊断诊断)
        ///<DiagId5></DiagId5>//诊断ID5(绑定门诊诊断诊断)
        ///<DiagId6></DiagId6>//诊断ID6(绑定门诊诊断诊断)
        ///<DiagName1></DiagName1>//诊断名称1
        ///<DiagName2></DiagName2>//诊断名称2
        ///<DiagName3></DiagName3>//诊断名称3
        ///<DiagName4></DiagName4>//诊断名称4
        ///<DiagName5></DiagName5>//诊断名称5
        ///<DiagName6></DiagName6>//诊断名称6
        ///<IsThirdCall></IsThirdCall>是否从第三系统调用(0:否,1:是,加载本次处方已开立的诊断)
        ///</diagnose>
        public string LabOutOrderForDrugOrder(decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue)
        {
            // Declared outside the node loop, so a node without a Memo element inherits the memo
            // of the previous node.
            string Memo = "";
            //1.处理返回值
            string sSuccess = "0"; string sErrMsg = ""; string Result = "";

            #region//初始化参数
            // These required per-order fields are overwritten on every pass of the node loop.
            decimal ChargePriceId;
            decimal DrugProduceId;
            decimal Dose;
            int FrequencyId;
            int UsageId;
            decimal Quantity;
            string ExeDeptId;
            decimal GroupNo;
            //是否传入自负比例
            bool IS_VistFlag = false;
            //自负比例 默认100%
            decimal SelfBurdenRatio = 100;
            //挂号ID 默认-1
            decimal DocRegisterId = (decimal)-1;
            // Receives a fresh OUT_ORDER_ID serial for each order built in the loop.
            decimal MainOrderId = -1;
            // Holds the value returned by SaveOutPrescription. On success it is sent back in the
            // sErrMsg slot of the result XML, and it is also passed to PrescriptionSign.
            string SavePresDone = "";
            // Shared across nodes: when a node has no DrugSelectType element and neither the
            // config branch nor the user branch assigns one, the previous node's value is kept.
            string DrugSelectType = "";
            string ToothId = "";
            // Starts from the patient's own charge class, and may be replaced per node when one
            // card may carry several charge classes.
            int ChargeClassId = 0;
            // Kept at "-1" unless a node supplies a non-empty PresCustomClassId. It is passed to
            // the prescription save as the custom prescription class.
            string PresCustomClassId = "-1";//自定义处方分类
            // Used as the order source of every order unless a node supplies an OrderSource
            // element. Once a node supplies one, later nodes keep it.
            int OrderSource = 4;
            string CheckBegorSaveRecord = "0";
            // Only this flag reaches the call below, where it is passed to PrescriptionSign.
            string CheckBegoreSignRecord = "0";
            // "1" means the call comes from a third-party system. In that case the explicit
            // diagnosis list is not built, IsNeedSaveDiagnosis is false, and only the Chinese or
            // Western medicine diagnosis may be attached.
            string IsThirdCall = "0";
            //诊断类型
            string DiagnoseType = "";

            // Six diagnosis slots. Each is taken from the node's DiagIdN and DiagNameN elements,
            // or else from the diagnosis already recorded for this register and doctor. An empty
            // name is then looked up in the diagnosis dictionary.
            decimal DiagnoseId1 = 0; string DiagnoseName1 = "";
            decimal DiagnoseId2 = 0; string DiagnoseName2 = "";
            decimal DiagnoseId3 = 0; string DiagnoseName3 = "";
            decimal DiagnoseId4 = 0; string DiagnoseName4 = "";
            decimal DiagnoseId5 = 0; string DiagnoseName5 = "";
            decimal DiagnoseId6 = 0; string DiagnoseName6 = "";
            //中西医
            decimal DiagnoseIdChinMed = 0; string DiagnoseNameChinMed = "";
            // These Chinese and Western medicine diagnoses come only from the existing recorded
            // diagnosis. They are used only for third-party calls whose diagnose type resolves to
            // "2".
            decimal DiagnoseIdWestMed = 0; string DiagnoseNameWestMed = "";

            // Reset at the start of every node's processing, so only the agent of the last node
            // reaches param.AgentName and param.AgentIDCard.
            string AgentName = "";
            string AgentIDCard = "";
            // Never reset inside the loop, so once a node sets it to 1 every later order is also
            // marked as a rescue order.
            int isRescueOrder = 0;
            // The 1800-01-01 value is the creation time stored when no node supplies
            // CreateSysTime. A supplied time carries over to later nodes that lack one.
            DateTime CreateTime = new DateTime(1800, 1, 1);
            #endregion

            // Any exception thrown in this block skips the remaining nodes, the save, and
            // transfer.ExecuteAll. Its message becomes Result.
            try
            {
                // The data context is created on first use from the current database information
                // and reused after that.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The caller's account id is stamped on the context before the user is looked up,
                // so later business objects built on hisDataObj act as this user.
                hisDataObj.UserSysId = OrderDocId;

                // The user must exist and must not be invalidated. Its hospital and department
                // become the context values used later as the bill, sign, and doctor-register
                // department.
                SystemUser User = GetSysUser(OrderDocId);
                if (User == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                //是否已作废
                if (User.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = User.HospitalId;
                hisDataObj.DeptId = User.DeptId;
                // The SystemUser attached here is read again in the loop for its SelectDrugType
                // preference.
                hisDataObj.SystemUser = User;

               
                // LoadXml throws on malformed XML. Every /root/data element becomes one order, and
                // with no data elements an empty order list is passed to the save.
                XmlDocument dom = new XmlDocument();
                dom.LoadXml(InValue);
                XmlNodeList nodelist = dom.SelectNodes("/root/data");
                /******门诊医嘱*************/
                IList<MainOrders> listOutOrders = new List<MainOrders>();
                //0 处理outMainOrders
                AbstractOutPatBL PatBL = new ZYHISBLLComm.Out.OutPatBL(hisDataObj);
                // An unknown outpatient id aborts the whole call. A found patient supplies the
                // default charge class for all orders.
                OutPAT outPatModel = PatBL.GetSingleOutPATById(OutPatId);
                if (outPatModel == null)
                {

                    throw new Exception("获取病人信息失败！");
                }
                else
                {
                    // ChargeClassId is read through the AbstractPAT base type.
                    ChargeClassId = (outPatModel as AbstractPAT).ChargeClassId;
                }
                // Provides the agreement-unit self-burden ratio for nodes that do not pass
                // SelfBurdenRatio.
                NetWorkingPatClassBL bllNetWorkPatClass = new NetWorkingPatClassBL(hisDataObj);

                // A new Transfer is created for each call. The serial generator and the main-order
                // data access below share it, so their queued work is committed together by
                // ExecuteAll at the end.
                transfer = new Transfer();
                ICreateSerial ICS = GetDALInstance<ICreateSerial>(transfer);
                // The stock data access is created without the transfer. It is used here only for
                // reads that pick drug name, price, units, and charge type.
                ZYHISDAL.Drug.IDrugStockDAL IDSDAL = GetDALInstance<ZYHISDAL.Drug.IDrugStockDAL>();
               // Used only to fetch the tooth image for a ToothId.
               ZYHISBLLComm.DentalPosition.DentalPositionBLL bllDentalPosition = new ZYHISBLLComm.DentalPosition.DentalPositionBLL(hisDataObj);
                //药品类型
                int ChargeType = 0;
                //配置项
                string ZCYConfig = ConfigMZYSZ.GetConfigValueForValue("ZCYSetting", "GetCountRoundConfig");
                // An empty IsSufferDataShort setting counts as "0". "0" sets the suffer date to
                // today's date at midnight, and any other value keeps the current hours, minutes,
                // and seconds.
                string SufferShortConfig = ConfigMZYSZ.GetConfigValueForValue("DiagnoseInFoConfig", "IsSufferDataShort"); ;
                //是否保留病程时间的时分秒
                SufferShortConfig = (SufferShortConfig == "" ? "0" : SufferShortConfig);
                //病程日期
                DateTime SufferData = SufferShortConfig == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));

                DataSet recipedataSet = new DataSet();
                // The recipe dictionary is copied, so the per-node RECIPE_ID filtering works on a
                // private DataSet rather than the cached one.
                recipedataSet = DictCache.GetDictCache(HisDictType.RECIPE).DataSet.Copy();
                ZYHISBLLComm.FaceOutPrescription FacePresBll;
                string IsShowFeeConfig;
                // Starting at decimal.MinValue lets the first Math.Max below pick the database
                // maximum unchanged.
                decimal LastMainOrderNo = decimal.MinValue;

                // Each data node is handled independently, except for the variables noted above
                // that carry from one node to the next.
                foreach (XmlNode node in nodelist)
                {

                    // Reset to 1 per node. It changes only for herbal charge types that pass a
                    // positive SetCount.
                    int SetCount = 1;//取药物的形式for(null)别包装的数量
                    // These eight elements are required. A missing one makes SelectSingleNode
                    // return null and throws NullReferenceException, and non-numeric text throws
                    // FormatException. Either ends the call.
                    ChargePriceId = Decimal.Parse(node.SelectSingleNode("ChargePriceId").InnerText);
                    DrugProduceId = Decimal.Parse(node.SelectSingleNode("DrugProduceId").InnerText);
                    Dose = Decimal.Parse(node.SelectSingleNode("Dose").InnerText);
                    FrequencyId = Int32.Parse(node.SelectSingleNode("FrequencyId").InnerText); ;
                    UsageId = Int32.Parse(node.SelectSingleNode("UsageId").InnerText); ;
                    Quantity = Decimal.Parse(node.SelectSingleNode("Quantity").InnerText);
                    ExeDeptId = node.SelectSingleNode("ExeDeptId").InnerText;
                    GroupNo = Decimal.Parse(node.SelectSingleNode("GroupNo").InnerText);
                    // Stock mode resolution order: the node's own DrugSelectType, then "3" when
                    // UseTheNewInventoryMode is "1", then the part before the first '-' in the
                    // user's SelectDrugType, and finally "1".
                    if (node.SelectSingleNode("DrugSelectType") != null)
                    {
                        DrugSelectType = node.SelectSingleNode("DrugSelectType").InnerText;
                    }
                    else
                    {
                        if (ConfigContent.GetConfigValue("UseTheNewInventoryMode") == "1")
                        {
                            DrugSelectType = "3";
                        }
                        else if (hisDataObj.SystemUser.SelectDrugType != "")
                        {
                            // For example, a user preference of "2-5" yields stock mode "2".
                            DrugSelectType = hisDataObj.SystemUser.SelectDrugType.Split('-')[0];
                        }
                    }
                    // Reached when nothing above supplied a value. "1" selects the per-producer
                    // stock lookup below.
                    if (DrugSelectType == "")
                    {
                        DrugSelectType = "1";
                    }
                    // Checked after the mode is resolved. An empty execution department aborts the
                    // whole batch.
                    if (String.IsNullOrEmpty(ExeDeptId)) { throw new Exception("药房执行科室不能为空或者NULL！"); }
                    // Supplying SelfBurdenRatio on any node sets IS_VistFlag for good. Later nodes
                    // without the element reuse the last supplied ratio instead of the agreement
                    // lookup.
                    if (node.SelectSingleNode("SelfBurdenRatio") != null)
                    {
                        SelfBurdenRatio = Decimal.Parse(node.SelectSingleNode("SelfBurdenRatio").InnerText);
                        IS_VistFlag = true;
                    }
                    // When no node supplies it, DocRegisterId stays -1 and is resolved or created
                    // by the block further down.
                    if (node.SelectSingleNode("DocRegisterId") != null)
                    {
                        DocRegisterId = Decimal.Parse(node.SelectSingleNode("DocRegisterId").InnerText);
                    }
                    if (node.SelectSingleNode("OrderSource") != null)
                    {
                        OrderSource = Convert.ToInt32(node.SelectSingleNode("OrderSource").InnerText);
                    }
                    // Stored in CheckBegorSaveRecord, which is not passed to any later call in
                    // this method.
                    if (node.SelectSingleNode("CheckBegoreSavePrescription") != null)
                    {
                        CheckBegorSaveRecord = node.SelectSingleNode("CheckBegoreSavePrescription").InnerText;
                    }
                    // Read into the flag passed to PrescriptionSign when OrderStatus is 1.
                    if (node.SelectSingleNode("CheckBeforSignPrescription") != null)
                    {
                        CheckBegoreSignRecord = node.SelectSingleNode("CheckBeforSignPrescription").InnerText;
                    }
                    if (node.SelectSingleNode("Memo") != null)
                    {
                        Memo = node.SelectSingleNode("Memo").InnerText;
                    }
                    if (node.SelectSingleNode("ToothId") != null)
                    {
                        ToothId = node.SelectSingleNode("ToothId").InnerText;
                    }
                    // Only the exact text "1" sets the rescue flag. Any other non-empty text
                    // leaves the current value unchanged.
                    if (node.SelectSingleNode("IsRescueOrder") != null && node.SelectSingleNode("IsRescueOrder").InnerText != "")
                    {

                        if (node.SelectSingleNode("IsRescueOrder").InnerText == "1")
                        { isRescueOrder = 1; }
                    }
                    //开立医嘱时按病人身份: 收费类别对应医保类别,开立医嘱可传入门诊病人类别id
                    string IsOpenOneCardManyChargeClasses = ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                    // An empty config value counts as "0". Only "1" lets a node override the
                    // patient's charge class with its own ChargeClassId.
                    IsOpenOneCardManyChargeClasses = (IsOpenOneCardManyChargeClasses == "" ? "0" : IsOpenOneCardManyChargeClasses);
                    if (IsOpenOneCardManyChargeClasses == "1")
                    {
                        if (node.SelectSingleNode("ChargeClassId") != null && node.SelectSingleNode("ChargeClassId").InnerText != "")
                        {
                            ChargeClassId = Convert.ToInt32(node.SelectSingleNode("ChargeClassId").InnerText);
                        }
                    }
                    // Empty text is ignored, so the class from an earlier node or the "-1" default
                    // remains.
                    if (node.SelectSingleNode("PresCustomClassId") != null && node.SelectSingleNode("PresCustomClassId").InnerText != "")
                    {
                        PresCustomClassId = node.SelectSingleNode("PresCustomClassId").InnerText;
                    }
                    //创建时间
                    if (node.SelectSingleNode("CreateSysTime") != null && node.SelectSingleNode("CreateSysTime").InnerText != "")
                    {
                        // Parsed with Convert.ToDateTime under the current culture. Text it cannot
                        // parse throws and aborts the call.
                        string CreateSysTime = node.SelectSingleNode("CreateSysTime").InnerText;
                        CreateTime = Convert.ToDateTime(CreateSysTime);
                    }
                       // The existing diagnosis for this register and doctor is fetched again for
                       // every node. It is only a fallback when the node lacks a DiagId or
                       // DiagName element.
                       ZYHISBLLComm.Diagnose.FaceDiagnose FaceDiagnose = new ZYHISBLLComm.Diagnose.FaceDiagnose(hisDataObj);
                    OutPatDiagnose TempOutPatDiagnose = FaceDiagnose.GetOutPatDiagnoseByRegisterIdAndDocId(RegisterId, OrderDocId);

                    // Like DiagnoseType below, the last node that supplies this element decides
                    // the value used after the loop.
                    if (node.SelectSingleNode("IsThirdCall") != null)
                    {
                        IsThirdCall = node.SelectSingleNode("IsThirdCall").InnerText;
                    }
                    if (node.SelectSingleNode("DiagnoseType") != null)
                    {
                        DiagnoseType = node.SelectSingleNode("DiagnoseType").InnerText;
                    }
                    // Each slot follows the same pattern: the node's element wins, otherwise the
                    // existing diagnosis fills it. With neither, the slot keeps the previous
                    // node's value, or 0 or "" on the first node.
                    if (node.SelectSingleNode("DiagId1") != null)
                    {
                        DiagnoseId1 = Convert.ToDecimal(node.SelectSingleNode("DiagId1").InnerText);
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseId1 = TempOutPatDiagnose.DiagnoseId1; }
                    }
                    if (node.SelectSingleNode("DiagName1") != null)
                    {
                        DiagnoseName1 = node.SelectSingleNode("DiagName1").InnerText;
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseName1 = TempOutPatDiagnose.DiagnoseName1; }
                    }
                    if (node.SelectSingleNode("DiagId2") != null)
                    {
                        DiagnoseId2 = Convert.ToDecimal(node.SelectSingleNode("DiagId2").InnerText);
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseId2 = TempOutPatDiagnose.DiagnoseId2; }
                    }
                    if (node.SelectSingleNode("DiagName2") != null)
                    {
                        DiagnoseName2 = node.SelectSingleNode("DiagName2").InnerText;
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseName2 = TempOutPatDiagnose.DiagnoseName2; }
                    }
                    if (node.SelectSingleNode("DiagId3") != null)
                    {
                        DiagnoseId3 = Convert.ToDecimal(node.SelectSingleNode("DiagId3").InnerText);
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseId3 = TempOutPatDiagnose.DiagnoseId3; }
                    }
                    if (node.SelectSingleNode("DiagName3") != null)
                    {
                        DiagnoseName3 = node.SelectSingleNode("DiagName3").InnerText;
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseName3 = TempOutPatDiagnose.DiagnoseName3; }
                    }
                    if (node.SelectSingleNode("DiagId4") != null)
                    {
                        DiagnoseId4 = Convert.ToDecimal(node.SelectSingleNode("DiagId4").InnerText);
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseId4 = TempOutPatDiagnose.DiagnoseId4; }
                    }
                    if (node.SelectSingleNode("DiagName4") != null)
                    {
                        DiagnoseName4 = node.SelectSingleNode("DiagName4").InnerText;
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseName4 = TempOutPatDiagnose.DiagnoseName4; }
                    }
                    if (node.SelectSingleNode("DiagId5") != null)
                    {
                        DiagnoseId5 = Convert.ToDecimal(node.SelectSingleNode("DiagId5").InnerText);
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseId5 = TempOutPatDiagnose.DiagnoseId5; }
                    }
                    if (node.SelectSingleNode("DiagName5") != null)
                    {
                        DiagnoseName5 = node.SelectSingleNode("DiagName5").InnerText;
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseName5 = TempOutPatDiagnose.DiagnoseName5; }
                    }
                    if (node.SelectSingleNode("DiagId6") != null)
                    {
                        DiagnoseId6 = Convert.ToDecimal(node.SelectSingleNode("DiagId6").InnerText);
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseId6 = TempOutPatDiagnose.DiagnoseId6; }
                    }
                    if (node.SelectSingleNode("DiagName6") != null)
                    {
                        DiagnoseName6 = node.SelectSingleNode("DiagName6").InnerText;
                    }
                    else
                    {
                        if (TempOutPatDiagnose != null)
                        { DiagnoseName6 = TempOutPatDiagnose.DiagnoseName6; }
                    }
                    //中西医
                    if (TempOutPatDiagnose != null)
                    {
                        // Copied only when an existing diagnosis exists. Otherwise the values set
                        // by an earlier node, or the 0 and "" defaults, remain.
                        DiagnoseIdChinMed = TempOutPatDiagnose.DiagnoseIdChinMed; DiagnoseNameChinMed = TempOutPatDiagnose.DiagnoseNameChinMed;
                        DiagnoseIdWestMed = TempOutPatDiagnose.DiagnoseIdWestMed; DiagnoseNameWestMed = TempOutPatDiagnose.DiagnoseNameWestMed;
                    }
                    //诊断名称为空时从诊断字典取名称
                    DataSet diagnameDS = new DataSet();
                    // A copy of the diagnosis dictionary cache is taken per node, so the filtering
                    // below never touches the shared cache.
                    diagnameDS = DictCache.GetDictCache(HisDictType.ZPBH_CNMED_XIE_XML).DataSet.Copy();
                    // Names are filled in only for slots whose name is still empty after the XML
                    // and existing-diagnosis steps.
                    if (diagnameDS != null && diagnameDS.Tables[0].Rows.Count > 0)
                    {
                        DataRow[] drName = null;
                        if (DiagnoseName1 == "")
                        {
                            // The id is spliced into a DataTable filter. For example, DiagnoseId1
                            // = 0 gives " DIAGNOSIS_ID= 0", and the first matching row supplies
                            // the name. With no match the name stays "".
                            drName = diagnameDS.Tables[0].Select(" DIAGNOSIS_ID= " + DiagnoseId1);
                            if (drName != null && drName.Length > 0)
                            {
                                DiagnoseName1 = drName[0]["DIAGNOSIS_NAME"].ToString();
                            }


                        }
                        // Same dictionary fallback for slot 2.
                        if (DiagnoseName2 == "")
                        {
                            drName = diagnameDS.Tables[0].Select(" DIAGNOSIS_ID= " + DiagnoseId2);
                            if (drName != null && drName.Length > 0)
                            {
                                DiagnoseName2 = drName[0]["DIAGNOSIS_NAME"].ToString();
                            }

                        }
                        // Same dictionary fallback for slot 3.
                        if (DiagnoseName3 == "")
                        {
                            drName = diagnameDS.Tables[0].Select(" DIAGNOSIS_ID= " + DiagnoseId3);
                            if (drName != null && drName.Length > 0)
                            {
                                DiagnoseName3 = drName[0]["DIAGNOSIS_NAME"].ToString();
                            }

                        }
                        // Same dictionary fallback for slot 4.
                        if (DiagnoseName4 == "")
                        {
                            drName = diagnameDS.Tables[0].Select(" DIAGNOSIS_ID= " + DiagnoseId4);
                            if (drName != null && drName.Length > 0)
                            {
                                DiagnoseName4 = drName[0]["DIAGNOSIS_NAME"].ToString();
                            }

                        }
                        // Same dictionary fallback for slot 5.
                        if (DiagnoseName5 == "")
                        {
                            drName = diagnameDS.Tables[0].Select(" DIAGNOSIS_ID= " + DiagnoseId5);
                            if (drName != null && drName.Length > 0)
                            {
                                DiagnoseName5 = drName[0]["DIAGNOSIS_NAME"].ToString();
                            }

                        }
                        // Same dictionary fallback for slot 6.
                        if (DiagnoseName6 == "")
                        {
                            drName = diagnameDS.Tables[0].Select(" DIAGNOSIS_ID= " + DiagnoseId6);
                            if (drName != null && drName.Length > 0)
                            {
                                DiagnoseName6 = drName[0]["DIAGNOSIS_NAME"].ToString();
                            }

                        }
                    }
                   
                    //未传入医生挂号ID时，取已有的医生挂号记录，没有则新建
                    if (DocRegisterId == (decimal)0 || DocRegisterId == (decimal)-1)
                    {
                        // Reached only while DocRegisterId is 0 or -1. Once it has been resolved,
                        // later nodes skip this block.
                        PatRegisterBL patregisterbl = new ZYHISBLLMZYSZ.Register.PatRegisterBL(hisDataObj);
                        DocRegisterBLL bindoctorbll = new ZYHISBLLComm.Out.DocRegisterBLL(hisDataObj);

                        // The register may be missing. The new doctor register then takes the
                        // current time, class 1, register class 0, and register id -1.
                        RegisterInfo registerinfo = patregisterbl.GetRegister(RegisterId);
                        // An existing doctor register for this patient, register, and doctor is
                        // reused rather than duplicated.
                        ZYHISModel.OUT.DocRegister newdocregister = bindoctorbll.GetOutPatDocRegisterByRegisterIdDocId(OutPatId, RegisterId, OrderDocId);

                        if (newdocregister != null)
                        {
                            DocRegisterId = newdocregister.DocRegisterId;
                        }
                        else
                        {
                            // A new doctor register is built from the caller's context and the
                            // patient's charge class.
                            newdocregister = new ZYHISModel.OUT.DocRegister();
                            newdocregister.ChargeClassId = ChargeClassId;
                            newdocregister.CreateTime = hisDataObj.DateTimeNow;
                            newdocregister.DeptId = hisDataObj.DeptId;
                            newdocregister.DocId = hisDataObj.UserSysId;
                            //默认为诊断标识 1. 诊断标识('1疾病诊断','2健康体检','3病史','4中医四诊')
                            newdocregister.DocRegType = 1;
                            newdocregister.HospitalId = hisDataObj.HospitalId;
                            newdocregister.IsInvalid = false;
                            newdocregister.IsWritedEmr = 0;
                            // Falls back to the context's current time when the patient register
                            // was not found.
                            newdocregister.RegisterTime = registerinfo != null ? registerinfo.RegisterTime : hisDataObj.DateTimeNow;
                            newdocregister.OutEmrClassId = registerinfo != null ? registerinfo.OutEmrClassId : 1;
                            newdocregister.OutPatId = OutPatId;
                            newdocregister.RegisterClassId = registerinfo != null ? registerinfo.RegisterClassId : 0;
                            // The real RegisterId is stored only when the register record exists.
                            // Otherwise -1 is stored.
                            newdocregister.RegisterId = registerinfo != null ? RegisterId : -1;
                            newdocregister.FlagObservation = "0";
                            // Status 5 is the value this method always writes for doctor registers
                            // it creates.
                            newdocregister.DocRegisterStatus = 5;
                            // The new id is read back from the model after the add call, and it is
                            // used for this and every later node.
                            bindoctorbll.AddOneDocRegister(newdocregister);
                            DocRegisterId = newdocregister.DocRegisterId;
                        }
                    }
                    ZYHISModel.DrugStockFirmInfo drugStockFirmInfo = new DrugStockFirmInfo();
                    DrugStockSpecInfo drugStockSpecInfo = new DrugStockSpecInfo();
                    DrugStorageInfo drugStorageInfo = new DrugStorageInfo();
                    // Both conversion factors default to 1 and are replaced by the stock record of
                    // the chosen mode.
                    decimal DosePerUnit = 1;
                    decimal AmountPerPackage = 1;
                    // Mode "1" looks up stock by department, producer, and price id. Mode "2"
                    // looks up by department and producer specification. Any other mode uses the
                    // storage lookup. Each mode throws when nothing is found.
                    if (DrugSelectType == "1")
                    {
                        drugStockFirmInfo = IDSDAL.SelectDrugStockFirmInfoForLABService(ExeDeptId, DrugProduceId, ChargePriceId);
                        if (drugStockFirmInfo == null) { throw new Exception("获取药品到产地信息失败！"); }

                        DosePerUnit = drugStockFirmInfo.DosePerUnit;
                        AmountPerPackage= drugStockFirmInfo.AmountPerPackage;
                    }
                    else if (DrugSelectType == "2")
                    {
                        drugStockSpecInfo = IDSDAL.SelectDrugStockInfoSpec(ExeDeptId, DrugProduceId);
                        if (drugStockSpecInfo == null) { throw new Exception("获取药品到规格信息失败！"); }
                        
                        DosePerUnit = drugStockSpecInfo.DosePerUnit;
                        AmountPerPackage = drugStockSpecInfo.AmountPerPackage;
                    }
                    else
                    {
                        drugStorageInfo = IDSDAL.SelectDrugStorageInfo(ExeDeptId, DrugProduceId);
                        if (drugStorageInfo == null) { throw new Exception("获取药品到第三种库存模式信息失败！"); }

                        DosePerUnit = drugStorageInfo.DosePerUnit;
                        AmountPerPackage = drugStorageInfo.AmountPerPackage; 
                    }

                    // Taken from whichever stock record matched the mode. It is used only to pick
                    // the herbal and Western prescription rules for this node.
                    int tempChargeType = DrugSelectType == "1" ? drugStockFirmInfo.ChargeType : DrugSelectType == "2" ? drugStockSpecInfo.ChargeType : drugStorageInfo.ChargeType;
                    //中药饮片 数量的计算规则控制
                    if (tempChargeType >= 81 && tempChargeType <= 90)
                    {
                        // Charge types 81 to 90 are herbal pieces. Only there a positive SetCount
                        // recomputes Quantity and discards the node's own Quantity.
                        if (node.SelectSingleNode("SetCount") != null && node.SelectSingleNode("SetCount").InnerText != "")
                        {
                            SetCount = Convert.ToInt32(node.SelectSingleNode("SetCount").InnerText);
                            //数量原来的数据还原(单服 * 取药份数 / 最小制剂 * 换算系数)
                            if (SetCount > 0)
                            {
                                // Quantity = dose × set count ÷ (amount per package × dose per
                                // unit). For example, Dose 10, SetCount 7, AmountPerPackage 1, and
                                // DosePerUnit 500 give 70 / 500 = 0.14.
                                Quantity = (Dose * SetCount) / (AmountPerPackage * DosePerUnit);
                                // With ZCYConfig "0", 0.14 stays 0.14 after rounding to 4
                                // decimals. Any other value rounds it up to 1.
                                if (ZCYConfig == "0")
                                {
                                    //药品数量保留4位小数
                                    Quantity = Math.Round(Quantity, 4);
                                }
                                else
                                {
                                    //向上取整
                                    Quantity = Math.Ceiling(Quantity);
                                }
                            }
                        }
                    }
                    //医嘱开立时 1.代办人姓名、身份证号 2.付数
                    int RecipeId = -1;
                    // Agent and day-count values are reset per node and are filled only for charge
                    // types 11 to 80.
                    string AgentNametemp = "";
                    string AgentIDCardtemp = "";
                    int DayCount = 1;
                    AgentName = "";
                    AgentIDCard = "";
                    // For these charge types, a supplied RecipeId is checked against the recipe
                    // dictionary for a mandatory agent.
                    if (tempChargeType >= 11 && tempChargeType <= 80)
                    {
                        if (node.SelectSingleNode("RecipeId") != null && node.SelectSingleNode("RecipeId").InnerText != "")
                        {
                            RecipeId = Convert.ToInt32(node.SelectSingleNode("RecipeId").InnerText);
                            if (recipedataSet != null && recipedataSet.Tables[0].Rows.Count > 0)
                            {
                                // When the recipe id is not in the dictionary, no agent check
                                // happens and the agent stays empty.
                                DataRow[] recipedatarow = recipedataSet.Tables[0].Select(" RECIPE_ID=" + RecipeId);
                                if (recipedatarow != null && recipedatarow.Length > 0)
                                {
                                    //代办人是否必填
                                    if (recipedatarow[0]["IS_MUST_INPUT_AGENT"].ToString() == "1")
                                    {
                                        //如果是必填的添加代办人姓名，身份证号不能为空 否则提示错误
                                        if (node.SelectSingleNode("AgentName") != null && node.SelectSingleNode("AgentName").InnerText != "" && (node.SelectSingleNode("AgentICDCard") != null && node.SelectSingleNode("AgentICDCard").InnerText != ""))
                                        {
                                            // Both the agent name and AgentICDCard must be
                                            // non-empty when IS_MUST_INPUT_AGENT is "1". Otherwise
                                            // the call fails with the recipe name in the message.
                                            AgentNametemp = node.SelectSingleNode("AgentName").InnerText;
                                            AgentIDCardtemp = node.SelectSingleNode("AgentICDCard").InnerText;
                                        }
                                        else
                                        {
                                            throw new Exception(recipedatarow[0]["RECIPE_NAME"].ToString() + "必须录入代办人姓名与身份证号！");
                                        }
                                        // The validated agent is copied out. Only the last node's
                                        // agent survives the loop.
                                        AgentName = AgentNametemp;
                                        AgentIDCard = AgentIDCardtemp;
                                    }
                                }
                            }
                        }
                        // The day count stays 1 unless a node with charge type 11 to 80 supplies
                        // DayCount.
                        if (node.SelectSingleNode("DayCount") != null && node.SelectSingleNode("DayCount").InnerText != "")
                        {
                            DayCount = Convert.ToInt32(node.SelectSingleNode("DayCount").InnerText);
                        }
                    }

                    // One timestamp serves as the create, stop, sign, and execute time of this
                    // order.
                    DateTime NowTime = hisDataObj.DateTimeNow;
                    var tempOrderBLL = new FaceDictOrders(hisDataObj);
                    // Shares the call's Transfer, as does the prescription business object below.
                    var MainBLL = GetDALInstance<ZYHISDAL.Order.IMainOrderDAL>(transfer);

                    var Bll = new OutPrescriptionBL(transfer, hisDataObj);

                    // The order is assembled entirely in memory here and is saved later as part of
                    // the whole list.
                    MainOrders TempMainOrders = new MainOrders();
                    //数据层
                    TempMainOrders.OrderId = ChargePriceId;
                    TempMainOrders.OrderMainId = GroupNo;
                    TempMainOrders.OrderName = DrugSelectType == "1" ? drugStockFirmInfo.DrugName : DrugSelectType == "2" ? drugStockSpecInfo.DrugName : drugStorageInfo.DrugName;
                    TempMainOrders.OrderProp = 1;
                    // OrderStatus 1 (open and sign) is stored as 0 and signed after the save.
                    // Every other status is stored as passed.
                    TempMainOrders.OrderStatus = 0;
                    if (OrderStatus != 1)
                    {
                        TempMainOrders.OrderStatus = OrderStatus;
                    }
                    TempMainOrders.OrderSource = OrderSource;
                    TempMainOrders.DaysCount = DayCount;
                    TempMainOrders.PatId = OutPatId;
                    // Mode "1" reads Price, while the other two modes read CurrentPrice.
                    TempMainOrders.Price = DrugSelectType == "1" ? drugStockFirmInfo.Price : DrugSelectType == "2" ? drugStockSpecInfo.CurrentPrice : drugStorageInfo.CurrentPrice;
                    TempMainOrders.Quantity = Quantity;
                    TempMainOrders.RegisterId = RegisterId;
                    // A ratio sent by the caller wins. Otherwise it comes from the patient's
                    // charge class and the drug code of the matched stock record.
                    if (IS_VistFlag)
                    {
                        TempMainOrders.SelfBurdenRatio = SelfBurdenRatio;
                    }
                    else
                    {
                        //获取协议单位，协议类型自负比例
                        TempMainOrders.SelfBurdenRatio = bllNetWorkPatClass.GetChargeClassNotNetWorkSelfBurdenRatio(ChargeClassId, 1, outPatModel.OutPatId, 1, DrugSelectType == "1" ? drugStockFirmInfo.DrugCode : DrugSelectType == "2" ? drugStockSpecInfo.DrugCode : drugStorageInfo.DrugCode);
                    }

                    TempMainOrders.SkinTest = -1;
                    TempMainOrders.Spec = DrugSelectType == "1" ? drugStockFirmInfo.PackageSpec : DrugSelectType == "2" ? drugStockSpecInfo.PackageSpec : drugStorageInfo.PackageSpec;
                    TempMainOrders.Speed = 0M;
                    TempMainOrders.SpeedText = "";
                    TempMainOrders.Unit = DrugSelectType == "1" ? drugStockFirmInfo.PackageUnit : DrugSelectType == "2" ? drugStockSpecInfo.PackageUnit : drugStorageInfo.PackageUnit;

                    //视图
                    TempMainOrders.Amount = TempMainOrders.Price * TempMainOrders.Quantity;
                    // The bill and sign departments are the caller's department, taken from the
                    // system user.
                    TempMainOrders.BillDeptId = hisDataObj.DeptId;
                    TempMainOrders.CardId = CardId;
                    TempMainOrders.ChargeClassId = ChargeClassId;

                    // Overwritten by each node, so the prescription type chosen after the loop
                    // follows the last order's charge type.
                    ChargeType = DrugSelectType == "1" ? drugStockFirmInfo.ChargeType : DrugSelectType == "2" ? drugStockSpecInfo.ChargeType : drugStorageInfo.ChargeType;
                    TempMainOrders.ChargeType = ChargeType;
                    TempMainOrders.CreateTime = NowTime;
                    TempMainOrders.DocSysId = OrderDocId;
                    TempMainOrders.DoseUnit = DrugSelectType == "1" ? drugStockFirmInfo.DoseUnitName : DrugSelectType == "2" ? drugStockSpecInfo.DoseUnitName : drugStorageInfo.DoseUnitName;
                    TempMainOrders.ExeDeptId = ExeDeptId;
                    TempMainOrders.ExeSysId = "";
                    TempMainOrders.HospitalId = hisDataObj.HospitalId;
                    TempMainOrders.IsInvalid = false;
                    TempMainOrders.Memo = Memo;
                    // The stop time is filled with the creation time, and the stop doctor and
                    // department are left empty.
                    TempMainOrders.StopTime = NowTime;
                    TempMainOrders.StopDocId = "";
                    TempMainOrders.StopDeptId = "";
                    TempMainOrders.DrugProduceId = DrugProduceId;
                    // Convert.ToInt32 turns the mode text into a number. Non-numeric text from the
                    // XML throws here.
                    TempMainOrders.DrugSelectType = System.Convert.ToInt32(DrugSelectType);
                    TempMainOrders.SetCount = SetCount;
                    TempMainOrders.UsagesForHerbalId = 0;

                    TempMainOrders.RecipeId = RecipeId;
                    TempMainOrders.Dose = Dose;
                    TempMainOrders.UsageId = UsageId;
                    TempMainOrders.FrequencyId = FrequencyId;

                    TempMainOrders.SkinTestTypeId = -1;
                    TempMainOrders.SignDeptId = hisDataObj.DeptId;
                    TempMainOrders.SignSysId = hisDataObj.UserSysId;
                    TempMainOrders.SignTime = NowTime;
                    TempMainOrders.ExeTime = NowTime;
                    // Each order gets a new serial from the shared generator.
                    MainOrderId = ICS.GetNewSerial("OUT_ORDER_ID");
                   // The next order number is one more than the larger of the database maximum and
                   // the last number given out in this call. For example, with a database maximum
                   // of 5 the first order gets 6, and if the database still reports 5 the second
                   // gets max(5, 6) + 1 = 7.
                   decimal TempMainOrderNo = (decimal)MainBLL.SelectMaxMainOrderNo(OutPatId, CardId);
                    TempMainOrderNo = Math.Max(TempMainOrderNo, LastMainOrderNo) + 1;
                    LastMainOrderNo = TempMainOrderNo;
                    TempMainOrders.MainOrderId = MainOrderId;
                    TempMainOrders.MainOrderNo = TempMainOrderNo;
                    // A lookup failure here does not abort the call. The catch simply stores the
                    // DocRegisterId already held.
                    try
                    {
                        // Only -1 triggers a lookup of the doctor register by doctor and register.
                        // With no row found, -1 is stored on the order.
                        if (DocRegisterId == (decimal)-1)
                        {
                            DataSet ds = Bll.SelectDocRegisterId(TempMainOrders.DocSysId, TempMainOrders.RegisterId);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                TempMainOrders.DocRegisterId = Convert.ToDecimal(ds.Tables[0].Rows[0]["DOC_REGISTER_ID"]);
                            }
                            else
                            {
                                TempMainOrders.DocRegisterId = -1;
                            }
                        }
                        else
                        {
                            TempMainOrders.DocRegisterId = DocRegisterId;
                        }
                    }
                    catch (Exception Ex)
                    {
                        TempMainOrders.DocRegisterId = DocRegisterId;
                    }

                    // One tooth entry per order. MainOrderId stays -1 here even though the order
                    // already has its serial.
                    ZYHISModel.Order.MainOrdersVsTooth MainOrdersVsToothTemp = new ZYHISModel.Order.MainOrdersVsTooth();
                    MainOrdersVsToothTemp.MainOrderId = -1;
                    MainOrdersVsToothTemp.ToothId = ToothId;
                    //牙位关系表中只保存牙位ID
                    MainOrdersVsToothTemp.ToothImg = "";
                    if (ToothId != "")
                    {
                        // The image is fetched only when a tooth id was given. Otherwise the image
                        // stays empty.
                        MainOrdersVsToothTemp.ToothImg = bllDentalPosition.GetDentalPositionImgByToothId(ToothId);
                    }
                    TempMainOrders.MainOrdersVsToothList = MainOrdersVsToothTemp;
                    TempMainOrders.IsRescueOrder = isRescueOrder == 1;
                    //处方录入时，同时添加创建时间信息
                    TempMainOrders.CreateSysTime = CreateTime;
                    // Orders are kept in XML node order.
                    listOutOrders.Add(TempMainOrders);
                }
                // 处理MainOrders

                //创建门诊医嘱 参数
                var param = new ZYHISBLLComm.Order.ParamMainOrders();
                // Every order built above goes into one prescription save.
                param.MainOrdersList = listOutOrders;//医嘱列表
                param.SpecialType = 0;
                param.PatId = OutPatId;
                //中药处方，增加代办人姓名，身份证号
                param.AgentName = AgentName;
                param.AgentIDCard = AgentIDCard;
                // Charge types 0 to 80 map to a Western medicine prescription, and 81 to 90 map to
                // a herbal prescription with an empty ointment list. Above 90, the type is left
                // unset, so neither the sign type nor the third-party diagnosis branch matches it.
                if (ChargeType > 10 && ChargeType <= 80)
                {
                    param.PrescriptionType = "西药处方";
                }
                else if (ChargeType >= 81 && ChargeType <= 90)
                {
                    param.PrescriptionType = "中药处方";
                    IList<OutPrescriptionOintmentSide> ListOintmentSides = new List<OutPrescriptionOintmentSide>();
                    param.ListOintmentSides = ListOintmentSides;
                }
                else if (ChargeType <= 10)
                {
                    //门诊处方
                    param.PrescriptionType = "西药处方";
                }
                //带入诊断
                param.Diagnose = new Dictionary<decimal, string>();
                //非第三方调用，保存诊断
                if (DiagnoseType != "" && IsThirdCall != "1")
                {
                    // Built only when a diagnose type was given and the call is not third-party.
                    // Ids 0 and -1 are added only with a non-empty name, and a repeated non-zero
                    // id keeps its first name.
                    if (!param.Diagnose.ContainsKey(DiagnoseId1))
                    {
                        if (DiagnoseId1 == (decimal)-1 || DiagnoseId1 == (decimal)0)
                        {
                            if (DiagnoseName1 != "")
                            {
                                param.Diagnose.Add(DiagnoseId1, DiagnoseName1);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(DiagnoseId1, DiagnoseName1);
                        }

                    }
                    // For slots 2 to 6, a repeated id 0 appends its name to the existing entry.
                    // For example, slot 1 (0, "A") and slot 2 (0, "B") give key 0 = "A B". A
                    // repeated -1 is ignored.
                    if (!param.Diagnose.ContainsKey(DiagnoseId2))
                    {
                        if (DiagnoseId2 == (decimal)-1 || DiagnoseId2 == (decimal)0)
                        {
                            if (DiagnoseName2 != "")
                            {
                                param.Diagnose.Add(DiagnoseId2, DiagnoseName2);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(DiagnoseId2, DiagnoseName2);
                        }
                    }
                    else if (DiagnoseId2 == (decimal)0)
                    {
                        if (DiagnoseName2 != "")
                        {//ID为0的诊断名称需要拼接起来
                            param.Diagnose[DiagnoseId2] += " " + DiagnoseName2;
                        }
                    }
                    // Same add-or-append rule for slot 3.
                    if (!param.Diagnose.ContainsKey(DiagnoseId3))
                    {
                        if (DiagnoseId3 == (decimal)-1 || DiagnoseId3 == (decimal)0)
                        {
                            if (DiagnoseName3 != "")
                            {
                                param.Diagnose.Add(DiagnoseId3, DiagnoseName3);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(DiagnoseId3, DiagnoseName3);

                        }

                    }
                    else if (DiagnoseId3 == (decimal)0)
                    {
                        if (DiagnoseName3 != "")
                        {//ID为0的诊断名称需要拼接起来
                            param.Diagnose[DiagnoseId3] += " " + DiagnoseName3;
                        }

                    }
                    // Same add-or-append rule for slot 4.
                    if (!param.Diagnose.ContainsKey(DiagnoseId4))
                    {
                        if (DiagnoseId4 == (decimal)-1 || DiagnoseId4 == (decimal)0)
                        {
                            if (DiagnoseName4 != "")
                            {
                                param.Diagnose.Add(DiagnoseId4, DiagnoseName4);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(DiagnoseId4, DiagnoseName4);

                        }

                    }
                    else if (DiagnoseId4 == (decimal)0)
                    {
                        if (DiagnoseName4 != "")
                        {//ID为0的诊断名称需要拼接起来
                            param.Diagnose[DiagnoseId4] += " " + DiagnoseName4;
                        }
                    }

                    // Same add-or-append rule for slot 5.
                    if (!param.Diagnose.ContainsKey(DiagnoseId5))
                    {
                        if (DiagnoseId5 == (decimal)-1 || DiagnoseId5 == (decimal)0)
                        {
                            if (DiagnoseName5 != "")
                            {
                                param.Diagnose.Add(DiagnoseId5, DiagnoseName5);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(DiagnoseId5, DiagnoseName5);

                        }

                    }
                    else if (DiagnoseId5 == (decimal)0)
                    {
                        if (DiagnoseName5 != "")
                        {//ID为0的诊断名称需要拼接起来
                            param.Diagnose[DiagnoseId5] += " " + DiagnoseName5;
                        }
                    }
                    // Same add-or-append rule for slot 6.
                    if (!param.Diagnose.ContainsKey(DiagnoseId6))
                    {
                        if (DiagnoseId6 == (decimal)-1 || DiagnoseId6 == (decimal)0)
                        {
                            if (DiagnoseName6 != "")
                            {
                                param.Diagnose.Add(DiagnoseId6, DiagnoseName6);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(DiagnoseId6, DiagnoseName6);
                        }

                    }
                    else if (DiagnoseId6 == (decimal)0)
                    {
                        if (DiagnoseName6 != "")
                        {//ID为0的诊断名称需要拼接起来
                            param.Diagnose[DiagnoseId6] += " " + DiagnoseName6;
                        }
                    }
                }

                //开医嘱时  第三方带入诊断 中西医保存
                string tpyDiagnoseType = "";
                // Without a diagnose type from the XML, the department's own non-zero type is used
                // first, then the system setting.
                if (DiagnoseType == "")
                {
                    DepartmentBL SpeBll = new DepartmentBL(hisDataObj);
                    // A department type of 0 counts as unset and falls through to the
                    // configuration value.
                    OutDeptSpecial deptspecial = SpeBll.GetOutDeptSpecial(hisDataObj.DeptId);
                    if (deptspecial != null && deptspecial.DiagnoseType != 0)
                    {
                        //取科室
                        tpyDiagnoseType = deptspecial.DiagnoseType.ToString();
                    }
                    if (tpyDiagnoseType == "")
                    {
                        //取系统设置
                        tpyDiagnoseType = ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                    }
                }
                else
                {
                    tpyDiagnoseType = DiagnoseType;
                }
                //开医嘱时  第三方带入诊断 中西医保存
                if (IsThirdCall == "1" && tpyDiagnoseType == "2")
                {
                    if (param.PrescriptionType == "中药处方")
                    {
                        param.Diagnose.Add(DiagnoseIdChinMed, DiagnoseNameChinMed);
                    }
                    else if (param.PrescriptionType == "西药处方")
                    {
                        param.Diagnose.Add(DiagnoseIdWestMed, DiagnoseNameWestMed);
                    }
                }
                param.CardId = CardId;
                param.PrescriptionMemo = "";
                // This is the suffer date computed before the loop, either midnight or the full
                // current time.
                param.SufferData = SufferData;
                param.PrintCount = 1;
                param.SymptomId = -1;
                param.SymptomName = string.Empty;
                //自定义处方类别
                param.PresCustomClassId = PresCustomClassId;
                // Third-party calls ask the save not to store diagnoses.
                param.IsNeedSaveDiagnosis = IsThirdCall != "1";
                FacePresBll = new ZYHISBLLComm.FaceOutPrescription(hisDataObj);
                // The returned value identifies the saved prescription. It feeds the sign call and
                // the success payload.
                SavePresDone = FacePresBll.SaveOutPrescription(param);
                IsShowFeeConfig = "";
                // Only status 1 triggers signing. The orders were stored with status 0 so they can
                // be signed here.
                if (OrderStatus == 1)
                {
                    //签署
                    List<decimal> InSeasCodeList = new List<decimal>();
                    // Signs the saved prescription. It uses the last resolved DocRegisterId and
                    // the prescription type chosen above.
                    string PrescriptionSignres = FacePresBll.PrescriptionSign(OutPatId, RegisterId, SavePresDone, param.PrescriptionType, ref IsShowFeeConfig, CheckBegoreSignRecord, DocRegisterId, ref InSeasCodeList, "0", "0", false);
                    // A non-empty sign result is treated as an error message. Execution still
                    // continues to ExecuteAll.
                    if (PrescriptionSignres != "")
                    {
                        Result = PrescriptionSignres;
                    }
                }
                // Commits the work queued on the shared Transfer. It is reached only when nothing
                // above threw.
                transfer.ExecuteAll();

            }
            catch (Exception ex)
            {
                // The exception text is both logged and returned. SavePresDone may still hold a
                // value but is not returned.
                Result = ex.Message;
                ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabOutOrderForDrugOrder");
            }


            // Success is "1" only when Result is empty. In that case sErrMsg carries SavePresDone.
            // Otherwise it is empty and Result holds the message.
            sSuccess = (Result.Equals("") ? "1" : "0");
            sErrMsg = Result.Equals("") ? SavePresDone :"";

            // The status, payload, and message are wrapped into the reply XML by the shared
            // helper.
            return getReturnXmlStr(sSuccess, sErrMsg, Result, "");


        }
    }
}
