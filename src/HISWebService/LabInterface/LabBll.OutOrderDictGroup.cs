/*
 * Turns an XML list of outpatient order-dictionary items into one saved prescription for a patient
 * visit, and signs it when asked. LabOutOrderForOrderDictGroup first binds the shared hisDataObj
 * to the ordering doctor's account. It then walks every /root/data node, building one MainOrders
 * per node from the node's fields, the order dictionary and its charge-price rows, and gathering
 * diagnosis text along the way. After the loop the diagnoses become an id-to-name map, the
 * prescription is saved through OutPrescriptionBL and optionally signed, and its main order ids
 * are listed before transfer.ExecuteAll runs. An exception from any of these steps rolls the
 * transfer back, is logged, and is reported through ReXmlStr with "-1" in place of the ids.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections.Generic;
using ZYHISDAL;
using System.Web.Services;
using ZYUtilTools.Encrypt;
using ZYUtilTools;
using ZYHISDAL.Order;
using ZYHISDAL.COMM;
using ZYHISModel;
using System.ServiceModel;
using ZYHISDAL.Insurance;
using ZYHISDAL.DAL.COMM.BASE;
using ZYHISDAL.Login;
using ZYHISDAL.PAT;
using ZYHISDAL.DICT;
using ZYHISModel.Hospitalization;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISBLLComm.DentalPosition;
using ZYHISBLLComm.Diagnose;
using ZYHISBLLZYGL;
using ZYHISBLLHSZ;
using ZYHISBLLMZSK;
using ZYHISBLLAdmin;
using ZYHISBLLMZYSZ;
using ZYHISDAL.DAL.TSJ;
using ZYHISBLLComm.GOVAPPROVED;
using System.Security.Cryptography;
using ZYHISDAL.Login.Comm;
using ZYHISBLLMZJH;
using ZYHISDAL.DAL.Rkm;

namespace HISWebService.LabInterface
{
    public partial class LabBll: AbstractBLL
    {

         /// <summary>
         /// Returns the ReXmlStr reply built from a success flag, the prescription id, the error
         /// message and the comma-joined main order ids. OrderStatus 1 saves the orders as opened
         /// (status 0) and then signs the prescription; any other value is stored as the order
         /// status with no signer, and signing is skipped. InValue must be well-formed XML; a data
         /// node missing OrderId, Quantity or ExeDeptId makes SelectSingleNode return null, and the
         /// resulting exception ends the call in the error reply.
         /// </summary>
         public string LabOutOrderForOrderDictGroup(decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue)
        {
            // retValue first holds the latest non-empty Memo from the input, which is copied into
            // each order, and is overwritten at the end with the prescription id or "-1".
            string retValue = "";
            string success = "0";
            string errMsg = "";
            // Diagnose collects "id_name" pairs joined by commas; it is filled once, either from
            // the first data node carrying DiagnosisInfoStr or from the stored visit diagnosis,
            // and it is parsed after the loop.
            string Diagnose = "";
            string DiseaseSummary = "";
            // DiagnoseCount counts data nodes with a non-blank DiagnosisInfoList; any positive
            // count makes the list-based diagnosis path win over Diagnose.
            int DiagnoseCount = 0;
            string prescId = "";
            // checkBeforScripts and chk_IsSelfDeptItemDirectExe are passed to PrescriptionSign and
            // are read from the document as a whole rather than from each order.
            string checkBeforScripts = "0";
            bool chk_IsSelfDeptItemDirectExe = false;
            string prescIdList = "";
            try
            {
                #region 验证用户是否有开医嘱
                bool retLogin = false;
                // A fresh Transfer for each call carries the work of the BL and DAL objects
                // created with it; it is committed by ExecuteAll at the end or rolled back in the
                // catch.
                transfer = new Transfer();
                // An existing hisDataObj is reused, but its UserSysId, HospitalId and DeptId are
                // overwritten with the ordering doctor's values. These later serve as sign user,
                // bill department and default execution department.
                if (this.hisDataObj == null)
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.UserSysId = OrderDocId;
                ZYHISModel.SystemUser sysDoc = this.GetSysUser(OrderDocId);
                // A missing or voided staff account stops the call before any XML is read.
                if (sysDoc == null)
                { throw new Exception("获取工作人员系统账号信息模型失败！"); }
                if (sysDoc.IsInvalid)
                { throw new Exception("工作人员系统账号信息已经作废！"); }
                hisDataObj.HospitalId = sysDoc.HospitalId;
                hisDataObj.DeptId = sysDoc.DeptId;
                #endregion

                #region 解析入参
                XmlDocument doc = new XmlDocument();
                // Setting XmlResolver to null keeps LoadXml from resolving external entities or
                // DTDs referenced by the input.
                doc.XmlResolver = null;
                doc.LoadXml(InValue);
                // Each /root/data node describes one order item to add to the same prescription.
                XmlNodeList listMainOrderInfo = doc.SelectNodes("/root/data");
                IList<MainOrders> MainOrdersList = new List<MainOrders>();
                AbstractOutPrescription outPrescrption = new OutPrescriptionBL(transfer, hisDataObj);
                // paramMainOrders is shared by all iterations: each pass appends its order to
                // MainOrdersList and reassigns the prescription-level fields, so the values from
                // the last data node are the ones saved.
                ParamMainOrders paramMainOrders = new ParamMainOrders();
                AbstractOutOrderBL outOrderBL = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj);
                IChargeClassDAL iChargeClassDAL = GetDALInstance<IChargeClassDAL>();
                DentalPositionBLL dentalPositionBLL = new DentalPositionBLL(this.hisDataObj);

                // When IsSufferDataShort is "0" or unset, SufferData keeps only the date part of
                // the current time, so 14:30 becomes midnight of the same day; any other value
                // keeps the full time.
                string sufferDataConfig = ConfigMZYSZ.GetConfigValueForValue("DiagnoseInFoConfig", "IsSufferDataShort");
                sufferDataConfig = sufferDataConfig == "" ? "0" : sufferDataConfig;
                DateTime SusterTime = sufferDataConfig == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));
                // Defaults to "1". Because the variable lives outside the loop, the last data node
                // carrying a non-empty IsCreatteReqForm decides what SaveOutPrescription receives.
                string IsCreatteReqForm = "1";//是否生成申请单

                foreach (XmlNode item in listMainOrderInfo)
                {
                    #region 取XML数据
                    // These defaults apply when optional nodes are absent or blank: -1 marks an id
                    // as not supplied, OrderSource falls back to 2, and SelfBurdenRatio 100 is
                    // only used once useSelfBurdenRatio is set.
                    decimal OrderId = -1;
                    decimal Quanty = 1;
                    string ExeDeptId = "";
                    decimal OrderMainId = -1;
                    decimal DocRegisterId = -1;
                    decimal SelfBurdenRatio = 100;
                    decimal MainOrderId = -1;
                    decimal MainOrderNo = -1;
                    int OrderSource = 2;
                    decimal RequestFormId = -1;
                    int chk_RequestType = -1;
                    bool useSelfBurdenRatio = false;
                    string ToothId = "";
                    string ToothImg = "";
                    string IsEmergency = "0";
                    Boolean IsSeriousIllness = false;
                    string presCustomClassId = "-1";
                    decimal orderPrice = 0;
                    string fracturePart = "";
                    string orderShow = "";
                    Boolean isRescue = false;
                    DateTime createSysTime = new DateTime(1800, 1, 1);

                    // These three nodes are required: decimal.Parse throws on blank or non-numeric
                    // text and a missing node throws on InnerText, either of which ends in the
                    // error reply.
                    OrderId = decimal.Parse(item.SelectSingleNode("OrderId").InnerText);
                    Quanty = decimal.Parse(item.SelectSingleNode("Quantity").InnerText);
                    ExeDeptId = item.SelectSingleNode("ExeDeptId").InnerText;

                    if (item.SelectSingleNode("Memo") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("Memo").InnerText))
                    {
                        // retValue is only replaced by a non-empty Memo, so a data node without
                        // Memo keeps the memo of an earlier node.
                        retValue = item.SelectSingleNode("Memo").InnerText;
                    }

                    //医嘱主ID根据医嘱ID对应      
                    if (item.SelectSingleNode("OrderMainId") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("OrderMainId").InnerText))
                    {
                        // A supplied OrderMainId marks the whole parameter set to reuse old main
                        // ids, and further down it triggers a new serial MainOrderId and
                        // MainOrderNo for this order.
                        OrderMainId = decimal.Parse(item.SelectSingleNode("OrderMainId").InnerText);
                    }
                    if (item.SelectSingleNode("SelfBurdenRatio") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("SelfBurdenRatio").InnerText))
                    {
                        // An explicit SelfBurdenRatio replaces the ratio that would otherwise be
                        // computed from the charge class; zero counts as supplied.
                        SelfBurdenRatio = decimal.Parse(item.SelectSingleNode("SelfBurdenRatio").InnerText);
                        useSelfBurdenRatio = true;
                    }
                    if (item.SelectSingleNode("DocRegisterId") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("DocRegisterId").InnerText))
                    {
                        DocRegisterId = decimal.Parse(item.SelectSingleNode("DocRegisterId").InnerText);
                    }
                    if (item.SelectSingleNode("OrderSource") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("OrderSource").InnerText))
                    {
                        OrderSource = Convert.ToInt32(item.SelectSingleNode("OrderSource").InnerText);
                    }
                    if (item.SelectSingleNode("RequestFormId") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("RequestFormId").InnerText))
                    {
                        RequestFormId = decimal.Parse(item.SelectSingleNode("RequestFormId").InnerText);
                    }
                    if (item.SelectSingleNode("RequestType") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("RequestType").InnerText))
                    {
                        chk_RequestType = Convert.ToInt32(item.SelectSingleNode("RequestType").InnerText);
                    }
                    // Only the first data node with DiagnosisInfoStr is taken, because the
                    // Diagnose == "" test fails afterwards; later nodes then fall through to the
                    // DiagnosisInfoList check.
                    if (item.SelectSingleNode("DiagnosisInfoStr") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("DiagnosisInfoStr").InnerText) && Diagnose == "")
                    {
                        Diagnose = item.SelectSingleNode("DiagnosisInfoStr").InnerText;
                    }
                    //判断是否有传入诊断列表（取新诊疗诊断信息）
                    else if (item.SelectSingleNode("DiagnosisInfoList") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("DiagnosisInfoList").InnerText))
                    {
                        // The list itself is not read here; the DiagnosisInfo nodes of all data
                        // nodes are collected after the loop.
                        DiagnoseCount += 1;
                    }
                    else
                    {
                        // With no diagnosis in the input, the doctor's stored diagnosis for this
                        // registration is used. DiagnoseType is taken from the department's
                        // special setting first, then from OutDiagnoseTypeConfig, and otherwise
                        // defaults to "1".
                        if (Diagnose == "")
                        {
                            FaceDiagnose faceDiagnose = new FaceDiagnose(this.hisDataObj);
                            ZYHISModel.OutPatDiagnose OutPatDiagnose = faceDiagnose.GetOutPatDiagnoseByRegisterIdAndDocId(RegisterId, OrderDocId);
                            DepartmentBL departmentBL = new DepartmentBL(this.hisDataObj);
                            string DiagnoseType = "";
                            ZYHISModel.OutDeptSpecial outDeptSpecial = departmentBL.GetOutDeptSpecial(hisDataObj.DeptId);
                            if (outDeptSpecial != null && outDeptSpecial.DiagnoseType != 0)
                            {
                                DiagnoseType = outDeptSpecial.DiagnoseType.ToString();
                            }
                            if (DiagnoseType == "")
                            {
                                DiagnoseType = ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                                if (DiagnoseType == "")
                                {
                                    DiagnoseType = "1";
                                }
                            }
                            // Type 1 joins diagnoses 1 to 6, and type 2 starts with the
                            // western-medicine diagnosis followed by 6, 5, 1, 2 and 3. Any other
                            // type, or no stored diagnosis, leaves Diagnose empty, so the lookup
                            // is repeated for the next data node.
                            if (OutPatDiagnose != null && DiagnoseType == "1")
                            {
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId1 + "_" + OutPatDiagnose.DiagnoseName1 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId2 + "_" + OutPatDiagnose.DiagnoseName2 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId3 + "_" + OutPatDiagnose.DiagnoseName3 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId4 + "_" + OutPatDiagnose.DiagnoseName4 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId5 + "_" + OutPatDiagnose.DiagnoseName5 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId6 + "_" + OutPatDiagnose.DiagnoseName6;
                            }
                            else if (OutPatDiagnose != null && DiagnoseType == "2")
                            {
                                //中医诊断
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseIdWestMed + "_" + OutPatDiagnose.DiagnoseNameWestMed + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId6 + "_" + OutPatDiagnose.DiagnoseName6 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId5 + "_" + OutPatDiagnose.DiagnoseName5 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId1 + "_" + OutPatDiagnose.DiagnoseName1 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId2 + "_" + OutPatDiagnose.DiagnoseName2 + ",";
                                Diagnose = Diagnose + OutPatDiagnose.DiagnoseId3 + "_" + OutPatDiagnose.DiagnoseName3;
                            }
                        }
                    }
                    // As with DiagnosisInfoStr, only the first non-blank DiseaseSummary is kept.
                    if (item.SelectSingleNode("DiseaseSummary") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("DiseaseSummary").InnerText) && DiseaseSummary == "")
                    {
                        DiseaseSummary = item.SelectSingleNode("DiseaseSummary").InnerText;
                    }

                    // GetXmlNode is called with the whole document, so these two flags are not
                    // taken from the current item and are re-read on every pass.
                    XmlNode SignBeforScriptsNode = GetXmlNode(doc, "data", "CheckBeforSignPrescription");
                    if (SignBeforScriptsNode != null)
                    {
                        checkBeforScripts = GetXmlNodeValue(doc, "data", "CheckBeforSignPrescription").ToString();
                    }

                    if (GetXmlNode(doc, "data", "IsSelfDeptItemDirectExe") != null)
                    {
                        if (GetXmlNodeValue(doc, "data", "IsSelfDeptItemDirectExe").ToString() != "")
                        {
                            // A value of "1" or "true" in any letter case turns the flag on; once
                            // set, no later pass turns it off.
                            if (GetXmlNodeValue(doc, "data", "IsSelfDeptItemDirectExe").ToString() == "1" || GetXmlNodeValue(doc, "data", "IsSelfDeptItemDirectExe").ToString().ToUpper() == "TRUE")
                            {
                                chk_IsSelfDeptItemDirectExe = true;
                            }
                        }
                    }

                    //牙位信息
                    if (item.SelectSingleNode("ToothId") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("ToothId").InnerText))
                    {
                        ToothId = item.SelectSingleNode("ToothId").InnerText;
                    }

                    if (item.SelectSingleNode("IsEmergency") != null && item.SelectSingleNode("IsEmergency").InnerText != "")
                    {
                        IsEmergency = item.SelectSingleNode("IsEmergency").InnerText;
                    }

                    if (item.SelectSingleNode("SeriousIllness") != null)
                    {
                        string SeriousIllness = item.SelectSingleNode("SeriousIllness").InnerText;
                        // A present SeriousIllness node with any text other than "1", including
                        // blank, means false.
                        IsSeriousIllness = SeriousIllness == "1" ? true : false;
                    }
                        //判断传个定制的处方类型的值

                    if (item.SelectSingleNode("PresCustomClassId") != null && item.SelectSingleNode("PresCustomClassId").InnerText != "")
                    {
                        presCustomClassId = item.SelectSingleNode("PresCustomClassId").InnerText;
                    }
                    if (item.SelectSingleNode("IsCreatteReqForm") != null && item.SelectSingleNode("IsCreatteReqForm").InnerText != "")
                    {
                        IsCreatteReqForm = item.SelectSingleNode("IsCreatteReqForm").InnerText;
                    }
                    if (item.SelectSingleNode("Price") != null && item.SelectSingleNode("Price").InnerText != "")
                    {
                        // Price is only applied when the dictionary item allows price changes and
                        // the value is above zero.
                        orderPrice = Convert.ToDecimal(item.SelectSingleNode("Price").InnerText);
                    }
                    if (item.SelectSingleNode("BodypartName") != null && item.SelectSingleNode("BodypartName").InnerText != "")
                    {
                        fracturePart = item.SelectSingleNode("BodypartName").InnerText;
                    }
                    if (item.SelectSingleNode("OrderShow") != null && item.SelectSingleNode("OrderShow").InnerText != "")
                    {
                        orderShow = item.SelectSingleNode("OrderShow").InnerText;
                    }
                    if (item.SelectSingleNode("IsRescueOrder") != null && item.SelectSingleNode("IsRescueOrder").InnerText != "")
                    {
                        string rescue = item.SelectSingleNode("IsRescueOrder").InnerText;
                        isRescue = rescue == "1" ? true : false;
                    }
                    if (item.SelectSingleNode("CreateSysTime") != null && item.SelectSingleNode("CreateSysTime").InnerText != "")
                    {
                        string createTime = item.SelectSingleNode("CreateSysTime").InnerText;
                        // Convert.ToDateTime parses with the current culture; text it cannot parse
                        // throws and fails the call.
                        createSysTime = Convert.ToDateTime(createTime);
                    }
                    #endregion


                    AbstractOutPatBL outPatientBLL = new OutPatBL(this.hisDataObj);
                    // The patient is reloaded on every pass, and a missing patient aborts the
                    // whole call.
                    OutPAT patientInfoModel = outPatientBLL.GetSingleOutPATById(OutPatId);
                    if (patientInfoModel == null) { throw new Exception("获取病人信息失败！"); }

                    int ChargeClassId = patientInfoModel.ChargeClassId;
                    // Only when IsOpenOneCardManyChargeClasses is "1" can a data node choose its
                    // own ChargeClassId; otherwise the patient's charge class is used.
                    string isOpenOneCardManyChargeClasses = ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                    isOpenOneCardManyChargeClasses = isOpenOneCardManyChargeClasses == "" ? "0" : isOpenOneCardManyChargeClasses;
                    if (isOpenOneCardManyChargeClasses == "1")
                    {
                        if (item.SelectSingleNode("ChargeClassId") != null && !string.IsNullOrWhiteSpace(item.SelectSingleNode("ChargeClassId").InnerText))
                        {
                            ChargeClassId = Convert.ToInt32(item.SelectSingleNode("ChargeClassId").InnerText);
                        }
                    }
                    NetWorkingPatClassBL netWorkingPatClassBL = new NetWorkingPatClassBL(this.hisDataObj);
                    // dtOrderTime, taken for each item, becomes the order's create, stop, sign and
                    // execute time.
                    DateTime dtOrderTime = hisDataObj.DateTimeNow;


                    FaceDictOrders faceDictOrders = new FaceDictOrders(this.hisDataObj);
                    IChargePriceDAL chargePriceDAL = GetDALInstance<IChargePriceDAL>(transfer);
                    IMainOrderDAL mainOrder = GetDALInstance<IMainOrderDAL>(transfer);
                    ZYHISDAL.ICreateSerial createSerial = GetDALInstance<ZYHISDAL.ICreateSerial>(transfer);

                    decimal newOrderId = Convert.ToDecimal(OrderId);
                    DictOrders dictOrderModel = faceDictOrders.GetDictOrders(newOrderId);


                    // Every order must have at least one charge price row; the first row also
                    // supplies the default execution department.
                    DataSet dsCharge = chargePriceDAL.SelectChargePriceByOrderId(OrderId);

                    if (!(dsCharge != null && dsCharge.Tables[0] != null && dsCharge.Tables[0].Rows.Count > 0))
                    {
                        throw new Exception("计价费用未对应！");
                    }
                    DataRowCollection drCollection = dsCharge.Tables[0].Rows;

                    #region 构建个体处方模型实例
                    if (ExeDeptId == "")
                    {
                        // A blank ExeDeptId takes the first charge row's EXE_DEPT_ID, or the
                        // doctor's department when that column is also empty.
                        ExeDeptId = drCollection[0]["EXE_DEPT_ID"].ToString() == "" ? hisDataObj.DeptId : drCollection[0]["EXE_DEPT_ID"].ToString();
                    }
                    if (OrderMainId != -1)
                    {
                        // Once any data node sets IsUseOldOrderMainId, it stays true for the whole
                        // prescription.
                        paramMainOrders.IsUseOldOrderMainId = true;
                    }
                    MainOrders temp = new MainOrders();
                    temp.OrderId = OrderId;
                    temp.OrderMainId = OrderMainId;
                    temp.OrderName = dictOrderModel.OrdersName;
                    temp.OrderProp = 2;   // 药方类别（西药方，中药方）；       
                    temp.OrderStatus = 0;  // 医嘱状态（0-开立）
                    // OrderStatus 1 records the current doctor and department as signer while
                    // keeping status 0; other values are copied into OrderStatus with empty signer
                    // fields.
                    if (OrderStatus == 1)
                    {
                        temp.SignDeptId = hisDataObj.DeptId;
                        temp.SignSysId = hisDataObj.UserSysId;
                    }
                    else
                    {
                        temp.SignDeptId = "";
                        temp.SignSysId = "";
                        temp.OrderStatus = OrderStatus;
                    }
                    temp.OrderSource = OrderSource;   // 医嘱来源（门诊：正常开医嘱，急诊：急诊科医生，加床：
                    temp.DaysCount = 1; // 天数
                    temp.PatId = OutPatId; // 病人id    
                    // For example, a modifiable dictionary item priced 10 with Price 12.5 in the
                    // input gets 12.5; with Price 0, or for a non-modifiable item, it keeps 10.
                    // Amount below is Price times Quantity, so 12.5 × 2 = 25.
                    temp.Price = (dictOrderModel.IsModify && orderPrice > 0) ? orderPrice : dictOrderModel.Price;  // 价格，需修改              
                    temp.Quantity = Quanty; // 数量  
                    temp.RegisterId = RegisterId; // 挂号id
                    if (useSelfBurdenRatio == true)
                    {
                        temp.SelfBurdenRatio = SelfBurdenRatio;
                    }
                    else
                    {
                        // Without an explicit ratio, the self-burden ratio is computed from the
                        // charge class, the patient and this order id.
                        temp.SelfBurdenRatio = netWorkingPatClassBL.GetChargeClassNotNetWorkSelfBurdenRatioCure(ChargeClassId, 1, patientInfoModel.OutPatId, 2, temp.OrderId.ToString());
                    }
                    temp.SkinTest = -1; // 皮试结果(-1-非皮试药物，0-阴性，1-阳性)
                    temp.Spec = "";    // 规格          
                    temp.Speed = 0;                               // 流速
                    temp.SpeedText = ""; // 流速单位文本                    
                    temp.Unit = "";
                    temp.Amount = temp.Price * temp.Quantity;  // 总价格
                    temp.BillDeptId = hisDataObj.DeptId; // 开单科室id
                    temp.CardId = CardId;// 就诊卡Id
                    temp.ChargeClassId = ChargeClassId;  // 费别id           
                    temp.ChargeType = dictOrderModel.OrderType;     // 收费类别                   
                    temp.CreateTime = dtOrderTime;    // 开单时间            
                    temp.DocSysId = hisDataObj.UserSysId; // 医生sysID，用于病区医嘱录入时传入医生
                    temp.DoseUnit = "";  // 单次计量单位
                    temp.ExeDeptId = ExeDeptId;  //执行科室                   
                    temp.ExeSysId = "";           // 执行人                  
                    temp.HospitalId = hisDataObj.HospitalId; // 院区id
                    temp.IsInvalid = false;  // 无效医嘱
                    temp.Memo = retValue;  // 备注                    
                    temp.StopTime = dtOrderTime;  // 停止时间
                    temp.StopDocId = ""; // 停止人id
                    temp.StopDeptId = ""; // 停止科室id
                    temp.DrugProduceId = 0;     // 药厂id
                    temp.DrugSelectType = 0;  // 药品选择模式
                    temp.SetCount = 1;  // 套餐群组数;
                    temp.UsagesForHerbalId = 0;
                    // 初始化模型
                    temp.RecipeId = -1;      //处方编码／中药组ID
                    temp.Dose = 0;  // 单次剂量                
                    temp.UsageId = -1; // 用药方式
                    temp.FrequencyId = -1; // 用药频次
                    temp.SkinTestTypeId = -1;
                    temp.SignTime = dtOrderTime;           // 签收时间
                    temp.ExeTime = dtOrderTime;
                    // Main ids and numbers are only assigned for orders with OrderMainId; other
                    // orders keep -1. MainOrderNo continues after the patient's highest stored
                    // number, offset by the orders already in the list, so a stored maximum of 5
                    // with two earlier orders gives 5 + 1 + 2 = 8.
                    if (OrderMainId != -1)
                    {
                        MainOrderId = createSerial.GetNewSerial("OUT_ORDER_ID");
                        MainOrderNo = (decimal)mainOrder.SelectMaxMainOrderNo(OutPatId, CardId);
                        MainOrderNo = MainOrderNo + 1 + MainOrdersList.Count;
                    }
                    temp.MainOrderId = MainOrderId;
                    temp.MainOrderNo = MainOrderNo;
                    try
                    {
                        // Without DocRegisterId, the doctor's registration record for this visit
                        // is looked up. If no row is found the value is -1, and if the lookup
                        // throws it falls back to the input value, which is also -1 in that
                        // branch.
                        if (DocRegisterId == -1)
                        {
                            //查找医生挂号记录
                            DataSet dsTemp = outPrescrption.SelectDocRegisterId(temp.DocSysId, temp.RegisterId);
                            if (dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                            {
                                temp.DocRegisterId = Convert.ToDecimal(dsTemp.Tables[0].Rows[0]["DOC_REGISTER_ID"]);
                            }
                            else
                            {
                                temp.DocRegisterId = -1;
                            }
                        }
                        else
                        {
                            temp.DocRegisterId = DocRegisterId;
                        }
                    }
                    catch (Exception)
                    {
                        temp.DocRegisterId = DocRegisterId;
                    }
                    temp.RequestFormId = RequestFormId;
                    temp.RequestType = chk_RequestType;
                    // Each order carries one tooth link; its image is only fetched when ToothId is
                    // given and otherwise stays empty.
                    temp.MainOrdersVsToothList = new ZYHISModel.Order.MainOrdersVsTooth();
                    temp.MainOrdersVsToothList.MainOrderId = -1;
                    temp.MainOrdersVsToothList.ToothId = ToothId;
                    temp.MainOrdersVsToothList.ToothImg = "";
                    if (ToothId != "")
                    {
                        temp.MainOrdersVsToothList.ToothImg = dentalPositionBLL.GetDentalPositionImgByToothId(ToothId);
                    }
                    temp.IsEmergency = IsEmergency == "1" ? true : false;
                    temp.IsSeriousIllness = IsSeriousIllness;
                    temp.BodypartName = fracturePart;
                    temp.OrderShow = orderShow;
                    temp.IsRescueOrder = isRescue;
                    temp.CreateSysTime = createSysTime;
                    MainOrdersList.Add(temp);
                    // These prescription-level fields are reset on each pass; in particular,
                    // Diagnose gets a new empty dictionary, so it is only filled after the loop.
                    paramMainOrders.MainOrdersList = MainOrdersList;
                    paramMainOrders.SpecialType = 0; // 特殊类型（0-是否直接发送，1-天数修改需要重新获取处方）
                    paramMainOrders.PatId = OutPatId;
                    paramMainOrders.PrescriptionType = "医疗医嘱";
                    paramMainOrders.Diagnose = new Dictionary<decimal, string>();
                    paramMainOrders.CardId = CardId;
                    paramMainOrders.PrescriptionMemo = "";
                    paramMainOrders.SufferData = SusterTime;
                    paramMainOrders.PrintCount = 1;
                    paramMainOrders.SymptomId = -1;
                    paramMainOrders.SymptomName = string.Empty;
                    paramMainOrders.DiseaseSummary = DiseaseSummary;
                    paramMainOrders.PresCustomClassId = presCustomClassId;
                    #endregion
                }
                #endregion
                // The list path is chosen whenever any data node had a DiagnosisInfoList, even if
                // Diagnose was also filled.
                decimal diagId = 0;
                if (Diagnose != "" || DiagnoseCount > 0)
                {
                    if (DiagnoseCount > 0)//收新诊断
                    {
                        // The XPath gathers DiagnosisInfo nodes from all data nodes, and each one
                        // needs DiagId and DiagName child nodes. A blank DiagId becomes -1, and
                        // that entry is skipped.
                        XmlNodeList list = doc.SelectNodes("/root/data/DiagnosisInfoList/DiagnosisInfo");//获取所有诊断数据节点
                        foreach (XmlNode diagNode in list)
                        {
                            decimal markDiagId = diagNode.SelectSingleNode("DiagId").InnerText != "" ? Convert.ToDecimal(diagNode.SelectSingleNode("DiagId").InnerText) : -1;
                            string diagInfo = diagNode.SelectSingleNode("DiagName").InnerText;
                            if (markDiagId != -1)
                            {
                                // The first occurrence of an id is added, with id 0 added only
                                // when its text is non-empty. A repeated id 0 has its text
                                // appended after a space, and other repeated ids are ignored.
                                if (!paramMainOrders.Diagnose.ContainsKey(Convert.ToDecimal(markDiagId)))
                                {

                                    if (markDiagId == -1 || markDiagId == 0)
                                    {
                                        if (diagInfo != "")
                                            paramMainOrders.Diagnose.Add(markDiagId, diagInfo);
                                    }
                                    else
                                    {
                                        paramMainOrders.Diagnose.Add(markDiagId, diagInfo);
                                    }
                                }
                                else
                                {
                                    if (markDiagId == 0)
                                    {
                                        if (diagInfo != "")
                                            paramMainOrders.Diagnose[markDiagId] = paramMainOrders.Diagnose[markDiagId] + " " + diagInfo;
                                    }

                                }
                            }
                        }
                    }
                    else//老诊断
                    {
                        // Each comma-separated part must contain "_", or indexing [1] throws, and
                        // its id part must be numeric. For example, "0_A,0_B,12_C,12_D" yields {0:
                        // "A B", 12: "C"}; ids -1 and 0 are only kept when their text is not
                        // empty.
                        string[] strs = Diagnose.Split(',');
                        for (int i = 0; i < strs.Length; i++)
                        {
                            string strdId = strs[i].Split('_')[0].ToString();
                            string strdInfo = strs[i].Split('_')[1].ToString();
                            diagId = Convert.ToDecimal(strdId);
                            if (!paramMainOrders.Diagnose.ContainsKey(diagId))
                            {
                                if (diagId == -1 || diagId == 0)
                                {
                                    if (strdInfo != "")
                                        paramMainOrders.Diagnose.Add(diagId, strdInfo);
                                }
                                else
                                {
                                    paramMainOrders.Diagnose.Add(diagId, strdInfo);
                                }
                            }
                            else
                            {
                                if (diagId == 0)
                                {
                                    paramMainOrders.Diagnose[diagId] = paramMainOrders.Diagnose[diagId] + " " + strdInfo;
                                }

                            }
                        }
                    }

                    // SaveType 1 is only set when at least one diagnosis source was present.
                    paramMainOrders.SaveType = 1;
                }
                //处方留样改为统一传值
                prescId = outPrescrption.SaveOutPrescription(paramMainOrders, IsCreatteReqForm);
                // Signing runs only for OrderStatus 1: ProcessSpBeforeSign is called first on the
                // saved prescription, then PrescriptionSign with the document-level
                // checkBeforScripts and chk_IsSelfDeptItemDirectExe flags.
                if (OrderStatus == 1)
                {
                    string[] markIsRemind = new string[2];
                    ParamOutOrderChargeTemp paramBeforSign = new ParamOutOrderChargeTemp();
                    outPrescrption.ProcessSpBeforeSign(OutPatId, prescId, ref markIsRemind);
                    string IsAskModify = "";
                    List<decimal> CanceledOrderIdList = new List<decimal>();
                    outPrescrption.PrescriptionSign(OutPatId, RegisterId, prescId, paramMainOrders.PrescriptionType, ref IsAskModify, checkBeforScripts, paramMainOrders.DocRegisterId, chk_IsSelfDeptItemDirectExe, ref CanceledOrderIdList, "0", "0", false);// 如果有“增”、“改”的处方，弹出列表处理
                }
                // The main order ids of the saved prescription are returned comma-separated, for
                // example "301,302".
                IList<decimal> iOrderId = outPrescrption.GetMainOrderIdListForPrescriptionStatus(OutPatId, prescId, -1);
                prescIdList = String.Join(",", iOrderId);

                // ExecuteAll runs only after saving, signing and the id query have all succeeded;
                // an exception in any of them goes to the rollback instead.
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                // The failure is marked on the transfer and rolled back, and the message is kept
                // for the reply and written to the error log.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                errMsg = ex.Message;
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabOutOrderForOrderDictGroup");
            }
            // On success the reply carries "1", the prescription id and the id list; on failure it
            // carries "0", "-1" for both ids, and the error text.
            success = errMsg == "" ? "1" : "0";
            retValue = errMsg == "" ? prescId : "-1";
            prescIdList = errMsg == "" ? prescIdList : "-1";
            return ReXmlStr(success, retValue, errMsg, prescIdList);
        }
        
    }
}
