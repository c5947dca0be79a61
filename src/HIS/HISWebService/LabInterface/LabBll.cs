/*
 * Turns an XML list of outpatient lab and exam orders into a saved prescription. Optionally it
 * signs the prescription, and it replies with a result string. LabOutOrderForOrderDictGroupNew
 * first checks the ordering user and loads the diagnosis-type setting. It then turns each
 * /root/data element into a MainOrders model, filling in price, charge class, execution department
 * and diagnoses from dictionaries and from the visit's recorded diagnosis. Every database step
 * runs through one Transfer object, which is committed only after the save, the optional sign and
 * the main-order id lookup have all succeeded. Any exception rolls it back, and the caller gets
 * flag "0" with "-1" ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using ZYHISBLLComm;
using ZYHISBLLComm.Diagnose;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.DentalPosition;
using ZYHISBLLComm.MainPatient;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.Out;
using ZYHISBLLComm.Pa;
using ZYHISBLLZYGL;
using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISDAL.DICT;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYHISModel.Order;
using ZYUtilTools;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// 检验业务逻辑层
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// 直接写处方表
        /// </summary>
        /// <param name="OutPatId"></param>
        /// <param name="CardId"></param>
        /// <param name="RegisterId"></param>
        /// <param name="OrderDocId"></param>
        /// <param name="OrderStatus"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LabOutOrderForOrderDictGroupNew(decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue)
        {
            // Despite its name, this holds the last non-blank Memo read from the input and is
            // written into each model's Memo; it is not part of the returned result.
            string ReturnMessage = "";
            string ReturnFlag = "0";
            string strErrorMessage = "";

            //用于保存，生成的处方单号
            string PrescriptionNo = "";
            string strOutMainOrderId = "";
            // Passed unchanged as "0" to PrescriptionSign.
            string StrMzsfItems = "0";
            int ChargeClassId = 0;
            // Diagnosis slots one to eight live outside the per-order loop, so each order element
            // overwrites them and the values left after the last element are the ones saved with
            // the prescription.
            decimal diagnoseId1 = 0;
            decimal diagnoseId2 = 0;
            decimal diagnoseId3 = 0;
            decimal diagnoseId4 = 0;
            decimal diagnoseId5 = 0;
            decimal diagnoseId6 = 0;
            string diagnoseName1 = "";
            string diagnoseName2 = "";
            string diagnoseName3 = "";
            string diagnoseName4 = "";
            string diagnoseName5 = "";
            string diagnoseName6 = "";
            // Only the value "1" changes behaviour: diagnoses are then not saved, and only one
            // diagnosis is attached to the prescription.
            string IsThirdCall = "0";
            decimal diagnoseId7 = 0;
            decimal diagnoseId8 = 0;
            string diagnoseName7 = "";
            string diagnoseName8 = "";
            string DiseaseSummary = "";
            // Read from the document on every order element and handed to PrescriptionSign only
            // when OrderStatus is 1.
            string strCheckBeforSignPrescription = "0";//签名前处理（检查项目的处理 关联患者的医保分类）
            // Once any element sets this to true it stays true for the rest of the call, because
            // it is never set back to false.
            bool IsSelfDeptItemDirectExe = false;//其他科室医嘱在本科室执行
            // Defaults to "1" and is overwritten by any element carrying a non-empty
            // IsCreatteReqForm, so the last such element decides what SaveOutPrescription
            // receives.
            string IsCreateItemReqForm = "1";//是否新建检验检查申请单
            try
            {
                // A new Transfer is made on each call, and every DAL obtained with it below shares
                // it, so the whole save either commits at ExecuteAll or is rolled back in the
                // catch.
                transfer = new Transfer();

                // hisDataObj is built only when it is not already set, but UserSysId is
                // overwritten on every call so later lookups run as the ordering doctor.
                if (hisDataObj == null)
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.UserSysId = OrderDocId;
                //2015年1月12日 为了处理兼职后的用户，统一从原来的静态缓存，
                //改为直接从数据库里读取用户是为了考虑，兼职后，用户可以随时切换科室登陆。否则兼职读取的科室是缓存里的科室
                SystemUser docUser = this.GetSysUser(OrderDocId);
                // A missing or invalidated account throws here before any XML is parsed, so the
                // caller gets flag "0" and nothing is written.
                if (docUser == null)
                    throw new System.Exception("获取工作人员系统账号信息模型失败！");

                if (docUser.IsInvalid == true)
                    throw new System.Exception("工作人员系统账号信息已经作废！");


                // Hospital and department are taken from the database user record. They become the
                // bill department, the sign department, and the fallback execution department for
                // every order.
                hisDataObj.HospitalId = docUser.HospitalId;
                hisDataObj.DeptId = docUser.DeptId;


                XmlDocument xml = new XmlDocument();
                // Malformed XML makes LoadXml throw, and the outer catch turns that into an error
                // reply.
                xml.LoadXml(InValue);
                // Each /root/data element becomes one main order. With no such elements the loop
                // never runs, and param reaches the save step with only the fields set after the
                // loop.
                XmlNodeList nodelist = xml.SelectNodes("/root/data");
                IList<MainOrders> MainList = new List<MainOrders>();
                AbstractOutPrescription outPaBll = new OutPrescriptionBL(transfer, hisDataObj);
                ParamMainOrders param = new ParamMainOrders();
                // orderBLL and chargedalNew are created here but are not referenced again in this
                // method.
                AbstractOutOrderBL orderBLL = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(
                    transfer, hisDataObj);
                IChargeClassDAL chargedalNew = GetDALInstance<ZYHISDAL.DICT.IChargeClassDAL>();
                DentalPositionBLL dentalPositionBLLTemp = new DentalPositionBLL(hisDataObj);


                // An empty config value is treated as "0", which means the suffer date keeps only
                // the day part.
                string IsSufferDataShort = ConfigMZYSZ.GetConfigValueForValue("DiagnoseInFoConfig", "IsSufferDataShort");
                IsSufferDataShort = IsSufferDataShort == "" ? "0" : IsSufferDataShort;
                // For example, with the setting "0" a current time of 14:30:15 becomes midnight of
                // the same day; with any other value the full time to the second is kept.
                DateTime sufferData = IsSufferDataShort == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));

                DepartmentBL deptbl = new DepartmentBL(hisDataObj);
                //诊断类型 1 诊断名称  2 最小分类编码^分类名称^中医证候编码^中医证候名称（中医证候可以为空）
                string strDiagnoseType = string.Empty;
                // A non-zero DiagnoseType on the department's own settings wins. Otherwise the
                // global OutDiagnoseTypeConfig value is used, and if that is empty too, type "1"
                // is assumed.
                OutDeptSpecial outDeptSpecial = deptbl.GetOutDeptSpecial(hisDataObj.DeptId);
                if (outDeptSpecial != null && outDeptSpecial.DiagnoseType != 0)//如果科室存在单独配置
                {
                    strDiagnoseType = outDeptSpecial.DiagnoseType.ToString();
                }
                if (strDiagnoseType == "")
                {
                    strDiagnoseType = ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                    if (strDiagnoseType == "")
                    {
                        strDiagnoseType = "1";
                    }
                }
                // Each iteration reads one order element, resolves its diagnoses and extras,
                // builds a MainOrders model, adds it to MainList, and refreshes the shared param
                // fields.
                foreach (XmlNode node in nodelist)
                {
                    // These per-order values start at their sentinels, and optional XML children
                    // replace them only when present and not blank.
                    decimal orderId = -1;
                    decimal quantity = 1;
                    string exeDeptId2 = "";
                    //用于医生站开药 绑定附加医嘱的时候使用
                    decimal orderMainId = -1;
                    decimal prescriptionNo = -1;
                    //意外伤害保险
                    decimal selfBurdenRatio = 100;
                    decimal docRegisterId = -1;
                    int orderSource = 2;//医嘱，代表门诊
                    decimal RequestFormId = -1;
                    int requestType = -1;
                    bool isUseInputSelfBurdenRatio = false;

                    //历史数据，有可能保存空格，导致这里解析xml的时候出异常，历史数据好校正
                    orderId = Convert.ToDecimal(node.SelectSingleNode("OrderId").InnerText);
                    quantity = Convert.ToDecimal(node.SelectSingleNode("Quantity").InnerText);
                    exeDeptId2 = node.SelectSingleNode("ExeDeptId").InnerText;
                    if (node.SelectSingleNode("Memo") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("Memo").InnerText))
                    {
                        // Because ReturnMessage is declared outside the loop, an element without a
                        // Memo inherits the memo of an earlier element.
                        ReturnMessage = node.SelectSingleNode("Memo").InnerText;
                    }
                    if (node.SelectSingleNode("OrderMainId") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("OrderMainId").InnerText))
                    {
                        // A supplied OrderMainId marks the order as reusing an existing main
                        // order, which later switches on param.IsUseOldOrderMainId and the serial
                        // and number generation.
                        orderMainId = Decimal.Parse(node.SelectSingleNode("OrderMainId").InnerText);
                    }
                    if (node.SelectSingleNode("SelfBurdenRatio") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("SelfBurdenRatio").InnerText))
                    {
                        selfBurdenRatio = Decimal.Parse(node.SelectSingleNode("SelfBurdenRatio").InnerText);
                        // The flag records that the caller set the ratio, so the value computed
                        // from the charge class is skipped for this order.
                        isUseInputSelfBurdenRatio = true;
                    }
                    if (node.SelectSingleNode("DocRegisterId") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("DocRegisterId").InnerText))
                    {
                        docRegisterId = Decimal.Parse(node.SelectSingleNode("DocRegisterId").InnerText);
                    }
                    if (node.SelectSingleNode("OrderSource") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("OrderSource").InnerText))
                    {
                        orderSource = Convert.ToInt32(node.SelectSingleNode("OrderSource").InnerText);
                    }
                    if (node.SelectSingleNode("RequestFormId") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("RequestFormId").InnerText))
                    {
                        RequestFormId = Decimal.Parse(node.SelectSingleNode("RequestFormId").InnerText);
                    }
                    if (node.SelectSingleNode("RequestType") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("RequestType").InnerText))
                    {
                        requestType = Convert.ToInt32(node.SelectSingleNode("RequestType").InnerText);
                    }
                    //诊断开始
                    FaceDiagnose diagFace = new FaceDiagnose(hisDataObj);
                    // The visit's recorded diagnosis for this register and doctor is fetched again
                    // for each element and supplies any slot the element leaves out.
                    OutPatDiagnose outPatDiag = diagFace.GetOutPatDiagnoseByRegisterIdAndDocId(RegisterId, OrderDocId);
                    if (node.SelectSingleNode("IsThirdCall") != null)
                    {
                        IsThirdCall = node.SelectSingleNode("IsThirdCall").InnerText;
                    }
                    // Each of slots one to six follows the same rule. An id without its name
                    // throws. A name without an id keeps whatever id is already in the slot, taken
                    // from the recorded diagnosis or from an earlier element. An empty name is
                    // filled from the diagnosis dictionary further down.
                    if (node.SelectSingleNode("DiagId1") != null)
                    {
                        diagnoseId1 = Convert.ToDecimal(node.SelectSingleNode("DiagId1").InnerText);
                    }
                    else
                    {
                        if (outPatDiag != null)
                        {
                            diagnoseId1 = outPatDiag.DiagnoseId1;
                        }
                    }
                    if (node.SelectSingleNode("DiagName1") != null)
                    {
                        diagnoseName1 = node.SelectSingleNode("DiagName1").InnerText;
                    }
                    else
                    {
                        if (node.SelectSingleNode("DiagId1") != null)
                        {
                            // Supplying an id without a matching name is rejected, so callers must
                            // send DiagIdN and DiagNameN together.
                            throw new Exception("DiagName1参数不允许为空！");
                        }
                        else
                        {
                            if (outPatDiag != null)
                            {
                                diagnoseName1 = outPatDiag.DiagnoseName1;
                            }
                        }
                    }
                    if (node.SelectSingleNode("DiagId2") != null)
                    {
                        diagnoseId2 = Convert.ToDecimal(node.SelectSingleNode("DiagId2").InnerText);
                    }
                    else
                    {
                        if (outPatDiag != null)
                        {
                            diagnoseId2 = outPatDiag.DiagnoseId2;
                        }
                    }
                    if (node.SelectSingleNode("DiagName2") != null)
                    {
                        diagnoseName2 = node.SelectSingleNode("DiagName2").InnerText;
                    }
                    else
                    {
                        if (node.SelectSingleNode("DiagId2") != null)
                        {
                            throw new Exception("DiagName2参数不允许为空！");
                        }
                        else
                        {
                            if (outPatDiag != null)
                            {
                                diagnoseName2 = outPatDiag.DiagnoseName2;
                            }
                        }
                    }
                    if (node.SelectSingleNode("DiagId3") != null)
                    {
                        diagnoseId3 = Convert.ToDecimal(node.SelectSingleNode("DiagId3").InnerText);
                    }
                    else
                    {
                        if (outPatDiag != null)
                        {
                            diagnoseId3 = outPatDiag.DiagnoseId3;
                        }
                    }
                    if (node.SelectSingleNode("DiagName3") != null)
                    {
                        diagnoseName3 = node.SelectSingleNode("DiagName3").InnerText;
                    }
                    else
                    {
                        if (node.SelectSingleNode("DiagId3") != null)
                        {
                            throw new Exception("DiagName3参数不允许为空！");
                        }
                        else
                        {
                            if (outPatDiag != null)
                            {
                                diagnoseName3 = outPatDiag.DiagnoseName3;
                            }
                        }
                    }
                    if (node.SelectSingleNode("DiagId4") != null)
                    {
                        diagnoseId4 = Convert.ToDecimal(node.SelectSingleNode("DiagId4").InnerText);
                    }
                    else
                    {
                        if (outPatDiag != null)
                        {
                            diagnoseId4 = outPatDiag.DiagnoseId4;
                        }
                    }
                    if (node.SelectSingleNode("DiagName4") != null)
                    {
                        diagnoseName4 = node.SelectSingleNode("DiagName4").InnerText;
                    }
                    else
                    {
                        if (node.SelectSingleNode("DiagId4") != null)
                        {
                            throw new Exception("DiagName4参数不允许为空！");
                        }
                        else
                        {
                            if (outPatDiag != null)
                            {
                                diagnoseName4 = outPatDiag.DiagnoseName4;
                            }
                        }
                    }
                    if (node.SelectSingleNode("DiagId5") != null)
                    {
                        diagnoseId5 = Convert.ToDecimal(node.SelectSingleNode("DiagId5").InnerText);
                    }
                    else
                    {
                        if (outPatDiag != null)
                        {
                            diagnoseId5 = outPatDiag.DiagnoseId5;
                        }
                    }
                    if (node.SelectSingleNode("DiagName5") != null)
                    {
                        diagnoseName5 = node.SelectSingleNode("DiagName5").InnerText;
                    }
                    else
                    {
                        if (node.SelectSingleNode("DiagId5") != null)
                        {
                            throw new Exception("DiagName5参数不允许为空！");
                        }
                        else
                        {
                            if (outPatDiag != null)
                            {
                                diagnoseName5 = outPatDiag.DiagnoseName5;
                            }
                        }
                    }
                    if (node.SelectSingleNode("DiagId6") != null)
                    {
                        diagnoseId6 = Convert.ToDecimal(node.SelectSingleNode("DiagId6").InnerText);
                    }
                    else
                    {
                        if (outPatDiag != null)
                        {
                            diagnoseId6 = outPatDiag.DiagnoseId6;
                        }
                    }
                    if (node.SelectSingleNode("DiagName6") != null)
                    {
                        diagnoseName6 = node.SelectSingleNode("DiagName6").InnerText;
                    }
                    else
                    {
                        if (node.SelectSingleNode("DiagId6") != null)
                        {
                            throw new Exception("DiagName6参数不允许为空！");
                        }
                        else
                        {
                            if (outPatDiag != null)
                            {
                                diagnoseName6 = outPatDiag.DiagnoseName6;
                            }
                        }
                    }
                    // The Chinese-medicine and Western-medicine diagnoses, slots seven and eight,
                    // come only from the recorded diagnosis and are never read from the XML.
                    if (outPatDiag != null)
                    {
                        diagnoseId7 = outPatDiag.DiagnoseIdChinMed;
                        diagnoseName7 = outPatDiag.DiagnoseNameChinMed;
                        diagnoseId8 = outPatDiag.DiagnoseIdWestMed;
                        diagnoseName8 = outPatDiag.DiagnoseNameWestMed;
                    }
                    DataSet diagDs = new DataSet();
                    // Looks are done on a copy of the cached diagnosis dictionary, and Tables[0]
                    // is used directly once the set is non-null.
                    diagDs = DictCache.GetDictCache(HisDictType.DictDiag).DataSet.Copy();
                    if (diagDs != null && diagDs.Tables[0].Rows.Count > 0)
                    {
                        DataRow[] rows = null;
                        // A name still empty here is looked up by id. For example, diagnoseId1 =
                        // 1234 builds the filter " DIAGNOSIS_ID= 1234" and takes DIAGNOSIS_NAME
                        // from the first matching row; when no row matches, the name stays empty.
                        if (diagnoseName1 == "")
                        {
                            rows = diagDs.Tables[0].Select(" DIAGNOSIS_ID= " + diagnoseId1);
                            if (rows != null && rows.Length > 0)
                            {
                                diagnoseName1 = rows[0]["DIAGNOSIS_NAME"].ToString();
                            }
                        }
                        if (diagnoseName2 == "")
                        {
                            rows = diagDs.Tables[0].Select(" DIAGNOSIS_ID= " + diagnoseId2);
                            if (rows != null && rows.Length > 0)
                            {
                                diagnoseName2 = rows[0]["DIAGNOSIS_NAME"].ToString();
                            }
                        }
                        if (diagnoseName3 == "")
                        {
                            rows = diagDs.Tables[0].Select(" DIAGNOSIS_ID= " + diagnoseId3);
                            if (rows != null && rows.Length > 0)
                            {
                                diagnoseName3 = rows[0]["DIAGNOSIS_NAME"].ToString();
                            }
                        }
                        if (diagnoseName4 == "")
                        {
                            rows = diagDs.Tables[0].Select(" DIAGNOSIS_ID= " + diagnoseId4);
                            if (rows != null && rows.Length > 0)
                            {
                                diagnoseName4 = rows[0]["DIAGNOSIS_NAME"].ToString();
                            }
                        }
                        if (diagnoseName5 == "")
                        {
                            rows = diagDs.Tables[0].Select(" DIAGNOSIS_ID= " + diagnoseId5);
                            if (rows != null && rows.Length > 0)
                            {
                                diagnoseName5 = rows[0]["DIAGNOSIS_NAME"].ToString();
                            }
                        }
                        if (diagnoseName6 == "")
                        {
                            rows = diagDs.Tables[0].Select(" DIAGNOSIS_ID= " + diagnoseId6);
                            if (rows != null && rows.Length > 0)
                            {
                                diagnoseName6 = rows[0]["DIAGNOSIS_NAME"].ToString();
                            }
                        }
                    }
                    //诊断End

                    if (node.SelectSingleNode("DiseaseSummary") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("DiseaseSummary").InnerText) && DiseaseSummary == "")
                    {
                        DiseaseSummary = node.SelectSingleNode("DiseaseSummary").InnerText;
                    }

                    // Unlike the other fields, these two flags are read through the document
                    // helpers with the whole XML document rather than the current node.
                    if (GetXmlNode(xml, "data", "CheckBeforSignPrescription") != null)
                    {
                        strCheckBeforSignPrescription = GetXmlNodeValue(xml, "data", "CheckBeforSignPrescription").ToString();
                    }
                    if (GetXmlNode(xml, "data", "IsSelfDeptItemDirectExe") != null && GetXmlNodeValue(xml, "data", "IsSelfDeptItemDirectExe").ToString() != "")
                    {
                        // "1" or any casing of "true" turns direct execution on; any other
                        // non-empty value leaves it as it was.
                        if (GetXmlNodeValue(xml, "data", "IsSelfDeptItemDirectExe").ToString() == "1" || GetXmlNodeValue(xml, "data", "IsSelfDeptItemDirectExe").ToString().ToUpper() == "TRUE")
                        {
                            IsSelfDeptItemDirectExe = true;
                        }
                    }
                    // A price of -1 means no caller price, so the dictionary price is used when
                    // the model is built.
                    decimal price = -1;
                    string ToothId = "";
                    string IsEmergency = "0";
                    bool isSeriousIllness = false;
                    string PresCustomClassId = "-1";

                    string bodypartName = string.Empty;
                    string orderShow = string.Empty;

                    if (node.SelectSingleNode("ToothId") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("ToothId").InnerText))
                    {
                        ToothId = node.SelectSingleNode("ToothId").InnerText;
                    }
                    if (node.SelectSingleNode("IsEmergency") != null && node.SelectSingleNode("IsEmergency").InnerText != "")
                    {
                        IsEmergency = node.SelectSingleNode("IsEmergency").InnerText;
                    }
                    if (node.SelectSingleNode("SeriousIllness") != null)
                    {
                        string strIsSeriousIllness = node.SelectSingleNode("SeriousIllness").InnerText;
                        // Only the exact text "1" marks a serious illness; any other value,
                        // including "true", counts as false.
                        isSeriousIllness = strIsSeriousIllness == "1" ? true : false;
                    }
                    if (node.SelectSingleNode("PresCustomClassId") != null && node.SelectSingleNode("PresCustomClassId").InnerText != "")
                    {
                        PresCustomClassId = node.SelectSingleNode("PresCustomClassId").InnerText;
                    }
                    if (node.SelectSingleNode("IsCreatteReqForm") != null && node.SelectSingleNode("IsCreatteReqForm").InnerText != "")
                    {
                        // The element name IsCreatteReqForm is read exactly as spelled, and the
                        // value carries over to later elements.
                        IsCreateItemReqForm = node.SelectSingleNode("IsCreatteReqForm").InnerText;
                    }

                    if (node.SelectSingleNode("Price") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("Price").InnerText))
                    {
                        price = decimal.Parse(node.SelectSingleNode("Price").InnerText);
                    }
                    if (node.SelectSingleNode("BodypartName") != null && node.SelectSingleNode("BodypartName").InnerText != "")
                    {
                        bodypartName = node.SelectSingleNode("BodypartName").InnerText;
                    }
                    if (node.SelectSingleNode("OrderShow") != null && node.SelectSingleNode("OrderShow").InnerText != "")
                    {
                        orderShow = node.SelectSingleNode("OrderShow").InnerText;
                    }
                    AbstractOutPatBL patBLL = new OutPatBL(hisDataObj);
                    // The patient is loaded for each element, and its charge class is the default
                    // unless the multi-charge-class switch lets the element override it.
                    OutPAT pat = patBLL.GetSingleOutPATById(OutPatId);
                    if (pat == null)
                        throw new System.Exception("获取病人信息失败！");
                    ChargeClassId = pat.ChargeClassId;
                    string IsOpenOneCardManyChargeClasses = ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                    IsOpenOneCardManyChargeClasses = IsOpenOneCardManyChargeClasses == "" ? "0" : IsOpenOneCardManyChargeClasses;
                    // Only when the switch is "1" does a non-blank ChargeClassId child replace the
                    // patient's own charge class for this order.
                    if (IsOpenOneCardManyChargeClasses == "1")//开启一张就诊卡多个费用分类
                    {
                        if (node.SelectSingleNode("ChargeClassId") != null && !string.IsNullOrWhiteSpace(node.SelectSingleNode("ChargeClassId").InnerText))
                        {
                            ChargeClassId = Convert.ToInt32(node.SelectSingleNode("ChargeClassId").InnerText);
                        }
                    }
                    NetWorkingPatClassBL netWorkClassBLL = new NetWorkingPatClassBL(hisDataObj);
                    DateTime nowDate = hisDataObj.DateTimeNow;

                    FaceDictOrders faceDictOrders = new FaceDictOrders(hisDataObj);
                    IChargePriceDAL dalChargePrice = GetDALInstance<ZYHISDAL.COMM.IChargePriceDAL>(transfer);
                    IMainOrderDAL mainOrderDAL = GetDALInstance<ZYHISDAL.Order.IMainOrderDAL>(transfer);
                    ICreateSerial iSerial = GetDALInstance<ZYHISDAL.ICreateSerial>(transfer);
                    decimal _orderId = Convert.ToDecimal(orderId);
                    // OrdersName, Price, IsModify and OrderType of this dictionary order fill the
                    // model below.
                    DictOrders dictOrder = faceDictOrders.GetDictOrders(_orderId);

                    #region 获取计价中心分组信息

                    // An order with no charge-price rows aborts the whole call. The first row also
                    // supplies the default execution department.
                    DataSet dsChargePrice = dalChargePrice.SelectChargePriceByOrderId(orderId);
                    if (dsChargePrice == null || dsChargePrice.Tables[0] == null || dsChargePrice.Tables[0].Rows.Count == 0)
                    {

                        throw new Exception("计价费用未对应！");
                    }
                    System.Data.DataRowCollection rowsCollect = dsChargePrice.Tables[0].Rows;
                    if (exeDeptId2 == "")
                    {
                        // With no ExeDeptId given, the first charge-price row's EXE_DEPT_ID is
                        // used, or the user's own department if that column is empty.
                        exeDeptId2 = (rowsCollect[0]["EXE_DEPT_ID"].ToString() == "" ? hisDataObj.DeptId : rowsCollect[0]["EXE_DEPT_ID"].ToString());
                    }

                    #endregion 获取计价中心分组信息
                    if (orderMainId != -1)
                    {
                        // Set once any element carries an OrderMainId and never reset, so it
                        // applies to the whole save.
                        param.IsUseOldOrderMainId = true;
                    }
                    MainOrders model = new MainOrders();
                    model.OrderId = orderId;
                    model.OrderMainId = orderMainId;
                    #region 组主医嘱信息

                    model.OrderName = dictOrder.OrdersName;
                    //处方属性院内处方
                    model.OrderProp = 2;

                    //新开处方之后，医嘱状态都是新开未提交状态
                    model.OrderStatus = 0;
                    //医嘱签名人、护士站提交人
                    if (OrderStatus == 1)
                    {
                        //医生签名提交
                        model.SignDeptId = hisDataObj.DeptId;
                        // Signing with OrderStatus 1 leaves the model status at 0 and records the
                        // signer. Any other value is stored as the status itself with no signer;
                        // for example, -1 saves the order as status -1.
                        model.SignSysId = hisDataObj.UserSysId;
                    }
                    else
                    {
                        //新开处方暂存，不需要签名提交和提交科室
                        model.SignDeptId = "";
                        model.SignSysId = "";
                        //新开处方暂存，医嘱状态，不提交为-1
                        //医生医保审核直接出库
                        model.OrderStatus = OrderStatus;
                    }
                    model.OrderSource = orderSource;
                    //可输入，目前门诊处方df值为1
                    model.DaysCount = 1;
                    model.PatId = OutPatId;
                    // The caller's price is honoured only for dictionary orders marked modifiable
                    // and only when it is positive. For example, IsModify true with Price 12.5
                    // gives 12.5, while a missing Price (-1) falls back to the dictionary price.
                    model.Price = (dictOrder.IsModify == true && price > 0) ? price : dictOrder.Price;
                    model.Quantity = quantity;
                    model.RegisterId = RegisterId;
                    //新开处方添加时，需要赋值，存医保上的报销比例信息
                    if (isUseInputSelfBurdenRatio)
                    {
                        model.SelfBurdenRatio = selfBurdenRatio;
                    }
                    else
                    {
                        // Without a caller ratio, the self-burden ratio is worked out from the
                        // charge class, the patient and the order id, so the default of 100 never
                        // reaches the model.
                        model.SelfBurdenRatio = netWorkClassBLL.GetChargeClassNotNetWorkSelfBurdenRatioCure(ChargeClassId, 1, pat.OutPatId, 2, model.OrderId.ToString());
                    }
                    //开医嘱时是否皮试
                    //（0，皮试的阳性检验单；	1，皮试的阴性检验单；	-1，不是皮试）
                    model.SkinTest = -1;
                    #region 中药处方接口
                    model.Spec = "";
                    model.Speed = 0;
                    model.SpeedText = "";
                    model.Unit = "";
                    #endregion
                    // For example, price 12.5 and quantity 2 give an amount of 25.
                    model.Amount = model.Price * model.Quantity;
                    model.BillDeptId = hisDataObj.DeptId;
                    model.CardId = CardId;
                    model.ChargeClassId = ChargeClassId;
                    model.ChargeType = dictOrder.OrderType;
                    model.CreateTime = nowDate;
                    model.DocSysId = hisDataObj.UserSysId;
                    model.DoseUnit = "";
                    model.ExeDeptId = exeDeptId2;
                    model.ExeSysId = "";
                    model.HospitalId = hisDataObj.HospitalId;
                    model.IsInvalid = false;
                    model.Memo = ReturnMessage;
                    model.StopTime = nowDate;
                    model.StopDocId = "";
                    model.StopDeptId = "";
                    //药品
                    //先暂时给药品概率值，调用方法后，再赋值
                    model.DrugProduceId = 0;
                    model.DrugSelectType = 0;
                    //-1 表示非中药四组套
                    //1 表示第一组药
                    //2 表示第二组药
                    //3 表示第三组药
                    //4 表示第四组药
                    model.SetCount = 1;
                    model.UsagesForHerbalId = 0;
                    model.RecipeId = -1;
                    model.Dose = 0;
                    model.UsageId = -1;
                    model.FrequencyId = -1;
                    model.SkinTestTypeId = -1;
                    model.SignTime = nowDate;
                    model.ExeTime = nowDate;
                    //主医嘱表自增主键
                    decimal MaxMainorderId = -1;
                    if (orderMainId != -1)
                    {
                        // A serial and a main order number are only generated when an OrderMainId
                        // was supplied. Otherwise both stay -1 and are left for the save step.
                        MaxMainorderId = iSerial.GetNewSerial("OUT_ORDER_ID");
                        prescriptionNo = Convert.ToDecimal(mainOrderDAL.SelectMaxMainOrderNo(OutPatId, CardId));
                        // The number continues after the patient's highest existing number and
                        // counts the orders already in this batch. For example, a stored maximum
                        // of 5 with two models already in MainList gives 8.
                        prescriptionNo = prescriptionNo + 1 + MainList.Count;
                    }
                    model.MainOrderId = MaxMainorderId;//自增序列 传入的ID作为医嘱序列生成的标识
                    model.MainOrderNo = prescriptionNo;//每次开，都从1开始序列自增
                    //添加医嘱调用的序列获取医嘱主表自增主键；用此方法就不用再从数据库再查一次

                    #region 设置科室医嘱表ID
                    try
                    {
                        // Without a caller value, the doctor-register id is looked up from the
                        // doctor and register, falling back to -1 when no row is found.
                        if (docRegisterId == -1)
                        {
                            System.Data.DataSet ds3 = outPaBll.SelectDocRegisterId(model.DocSysId, model.RegisterId);
                            if (ds3 != null && ds3.Tables.Count > 0 && ds3.Tables[0].Rows.Count > 0)
                            {
                                model.DocRegisterId = Convert.ToDecimal(ds3.Tables[0].Rows[0]["DOC_REGISTER_ID"]);
                            }
                            else
                            {
                                model.DocRegisterId = -1;
                            }
                        }
                        else
                        {
                            model.DocRegisterId = docRegisterId;
                        }
                    }
                    catch (Exception)
                    {
                        // Any lookup failure is swallowed and the caller's value, which may be -1,
                        // is used, so this step never aborts the save.
                        model.DocRegisterId = docRegisterId;
                    }
                    #endregion
                    model.RequestFormId = RequestFormId; //检验检查申请单ID
                    model.RequestType = requestType;//检验检查类型

                    MainOrdersVsTooth tooth = new MainOrdersVsTooth();
                    // The tooth link starts with main order id -1, and an image is fetched only
                    // when a ToothId was given.
                    tooth.MainOrderId = -1;
                    tooth.ToothId = ToothId;
                    tooth.ToothImg = "";
                    if (ToothId != "")
                    {

                        tooth.ToothImg = dentalPositionBLLTemp.GetDentalPositionImgByToothId(ToothId);
                    }
                    model.MainOrdersVsToothList = tooth;
                    model.IsEmergency = IsEmergency == "1" ? true : false;
                    model.IsSeriousIllness = isSeriousIllness;
                    model.BodypartName = bodypartName;
                    model.OrderShow = orderShow;
                    #endregion

                    // MainList is shared across iterations and assigned to param by reference, so
                    // param always holds every model built so far.
                    MainList.Add(model);
                    
                    param.MainOrdersList = MainList;
                    // These param fields are reassigned on every iteration, so the last element's
                    // DiseaseSummary and PresCustomClassId are the ones saved.
                    param.SpecialType = 0;
                    param.PatId = OutPatId;
                    param.PrescriptionType = "医疗医嘱";
                    param.Diagnose = new Dictionary<decimal, string>();
                    param.CardId = CardId;
                    param.PrescriptionMemo = "";
                    param.SufferData = sufferData;
                    param.PrintCount = 1;
                    param.SymptomId = -1;
                    param.SymptomName = string.Empty;
                    param.DiseaseSummary = DiseaseSummary;
                    param.PresCustomClassId = PresCustomClassId;
                }

                //保存诊断下面给ParamMainOrders参数进行处理
                param.Diagnose = new Dictionary<decimal, string>();
                param.IsNeedSaveDiagnosis = (IsThirdCall == "1") ? false : true;
                if (IsThirdCall != "1")
                {
                    // Slot one is added when its id is a real one, or, for id -1 or 0, only when
                    // it has a name. A slot whose id is already in the map is not added again.
                    if (!param.Diagnose.ContainsKey(diagnoseId1))
                    {
                        if (diagnoseId1 == -1 || diagnoseId1 == 0)
                        {
                            if (diagnoseName1 != "")
                            {
                                param.Diagnose.Add(diagnoseId1, diagnoseName1);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(diagnoseId1, diagnoseName1);
                        }
                    }

                    if (!param.Diagnose.ContainsKey(diagnoseId2))
                    {
                        if (diagnoseId2 == -1 || diagnoseId2 == 0)
                        {
                            if (diagnoseName2 != "")
                            {
                                param.Diagnose.Add(diagnoseId2, diagnoseName2);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(diagnoseId2, diagnoseName2);
                        }
                    }
                    else if (diagnoseId2 == 0)
                    {
                        if (diagnoseName2 != "")
                        {
                            param.Diagnose[diagnoseId2] = param.Diagnose[diagnoseId2] + " " + diagnoseName2;
                        }
                    }
                    if (!param.Diagnose.ContainsKey(diagnoseId3))
                    {
                        if (diagnoseId3 == -1 || diagnoseId3 == 0)
                        {
                            if (diagnoseName3 != "")
                            {
                                param.Diagnose.Add(diagnoseId3, diagnoseName3);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(diagnoseId3, diagnoseName3);
                        }
                    }
                    else if (diagnoseId3 == 0)
                    {
                        if (diagnoseName3 != "")
                        {
                            param.Diagnose[diagnoseId3] = param.Diagnose[diagnoseId3] + " " + diagnoseName3;
                        }
                    }
                    if (!param.Diagnose.ContainsKey(diagnoseId4))
                    {
                        if (diagnoseId4 == -1 || diagnoseId4 == 0)
                        {
                            if (diagnoseName4 != "")
                            {
                                param.Diagnose.Add(diagnoseId4, diagnoseName4);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(diagnoseId4, diagnoseName4);
                        }
                    }
                    else if (diagnoseId4 == 0)
                    {
                        if (diagnoseName4 != "")
                        {
                            param.Diagnose[diagnoseId4] = param.Diagnose[diagnoseId4] + " " + diagnoseName4;
                        }
                    }
                    if (!param.Diagnose.ContainsKey(diagnoseId5))
                    {
                        if (diagnoseId5 == -1 || diagnoseId5 == 0)
                        {
                            if (diagnoseName5 != "")
                            {
                                param.Diagnose.Add(diagnoseId5, diagnoseName5);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(diagnoseId5, diagnoseName5);
                        }
                    }
                    else if (diagnoseId5 == 0)
                    {
                        if (diagnoseName5 != "")
                        {
                            param.Diagnose[diagnoseId5] = param.Diagnose[diagnoseId5] + " " + diagnoseName5;
                        }
                    }
                    if (!param.Diagnose.ContainsKey(diagnoseId6))
                    {
                        if (diagnoseId6 == -1 || diagnoseId6 == 0)
                        {
                            if (diagnoseName6 != "")
                            {
                                param.Diagnose.Add(diagnoseId6, diagnoseName6);
                            }
                        }
                        else
                        {
                            param.Diagnose.Add(diagnoseId6, diagnoseName6);
                        }
                    }
                    else if (diagnoseId6 == 0)
                    {
                        if (diagnoseName6 != "")
                        {
                            param.Diagnose[diagnoseId6] = param.Diagnose[diagnoseId6] + " " + diagnoseName6;
                        }
                    }
                    // Under diagnosis type "2", slot five also becomes the Chinese diagnosis and
                    // slot six replaces the symptom set in the loop. Both stay in the main
                    // diagnosis map as well.
                    if (strDiagnoseType == "2")//外部接口传最小分类的时候 重构诊断
                    {
                        if (diagnoseName5 != "")
                        {
                            param.ChinaDiagnose = new Dictionary<decimal, string>();
                            param.ChinaDiagnose.Add(diagnoseId5, diagnoseName5);
                        }
                        if (diagnoseName6 != "")
                        {
                            param.SymptomId = diagnoseId6;
                            param.SymptomName = diagnoseName6;
                        }
                    }
                }
                // Third-party calls attach at most one diagnosis: the Western-medicine one under
                // type "2", slot one under type "1", and none for any other type or when the
                // chosen name is empty.
                if (IsThirdCall == "1")
                {
                    if (strDiagnoseType == "2" && diagnoseName8 != "")
                    {
                        param.Diagnose.Add(diagnoseId8, diagnoseName8);
                    }
                    else if (strDiagnoseType == "1" && diagnoseName1 != "")
                    {
                        param.Diagnose.Add(diagnoseId1, diagnoseName1);
                    }
                }
                // The save queues the orders on the shared transfer and returns the prescription
                // number used by the sign step and the id lookup below.
                PrescriptionNo = outPaBll.SaveOutPrescription(param, IsCreateItemReqForm);
                List<decimal> moveinOrderIdList = new List<decimal>();
                if (OrderStatus == 1)
                {
                    //增加写病历数据到文件的中间表
                    string[] strJZBLList = new string[2];
                    ParamOutOrderChargeTemp parOCT = new ParamOutOrderChargeTemp();
                    // Run before PrescriptionSign, it fills strJZBLList through the ref argument
                    // for this prescription.
                    outPaBll.ProcessSpBeforeSign(OutPatId, PrescriptionNo, ref strJZBLList);
                    //过号进行签名提交时
                    string strWarningMessage = "";


                    string processGetOrderPrice = "0";//此处调用为挂号调价，生成费用信息（待签名的时候计算挂号费）一般情况都是签名时候调用，如果需要其他父方法调用，此处值在传递赋值即可
                    // Signing may fill moveinOrderIdList through the ref argument. Only that list
                    // is used afterwards, to drive the upload once the commit is done.
                    outPaBll.PrescriptionSign(OutPatId, RegisterId, PrescriptionNo, param.PrescriptionType, ref strWarningMessage, strCheckBeforSignPrescription, param.DocRegisterId, IsSelfDeptItemDirectExe, ref moveinOrderIdList, StrMzsfItems, processGetOrderPrice, false);
                }
                // The main-order ids found for the new prescription are joined with commas, so ids
                // 101 and 102 become "101,102" in the reply.
                IList<decimal> mainOrderIdList = outPaBll.GetMainOrderIdListForPrescriptionStatus(OutPatId, PrescriptionNo, -1);//根据处方号以及处方状态查询主医嘱ID，-1表示在不确定的情况下查询所有未作废
                strOutMainOrderId = string.Join(",", mainOrderIdList);
                //事物提交
                transfer.ExecuteAll();
                // This upload runs after the commit, and its failures are only logged, so they
                // never change the flag or ids returned.
                if (moveinOrderIdList != null && moveinOrderIdList.Count > 0)
                {
                    try
                    {
                        // Runs only when IsOpenZHZYY is "1" and at least one department id is
                        // configured. The invoice rows of the moved-in orders are then filtered to
                        // those executed by the configured departments.
                        string strIsOpenZHZYY = ConfigMZYSZ.GetConfigValueForValue("ZHZYYConfig", "IsOpenZHZYY");
                        string strZHZYYDeptIds = ConfigMZYSZ.GetConfigValueForValue("ZHZYYConfig", "ZHZYYDeptIds");
                        if (strIsOpenZHZYY == "1" && strZHZYYDeptIds != "" && moveinOrderIdList.Count > 0)
                        {
                            InvoiceDetailsBL invoiceDetailBLL = new InvoiceDetailsBL(hisDataObj);
                            DataSet dsDetail = invoiceDetailBLL.QueryInvoiceDetailInfoById(StringHelper.GetStrJoinFromList(moveinOrderIdList, ","), "");
                            if (dsDetail != null && dsDetail.Tables[0] != null && dsDetail.Tables[0].Rows.Count > 0)
                            {
                                string strPresCode = "";
                                // The comma-separated department ids are reformatted by the helper
                                // so they fit the IN list of the DataTable filter.
                                strZHZYYDeptIds = StringHelper.GetStrJoinSingleQuotesFromStr(strZHZYYDeptIds, ',');
                                DataRow[] rows = dsDetail.Tables[0].Select("EXE_DEPT_ID IN(" + strZHZYYDeptIds + ")");
                                if (rows != null && rows.Length > 0)
                                {
                                    foreach (DataRow row in rows)
                                    {
                                        strPresCode += row["PRES_CODE"].ToString() + ",";
                                    }
                                    WebServiceForInterface wsInterface = new WebServiceForInterface(hisDataObj);
                                    // The trailing comma is cut off before the call, so "P1,P2,"
                                    // is sent as "P1,P2".
                                    wsInterface.ZY_Interface_Upload_PayStatus(strPresCode.Substring(0, strPresCode.Length - 1), 20, 1);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.AddErrorLog("LabBll-LabOutOrderForOrderDictGroupNew", ex, "智慧药房的处方调用接口更新缴费状态出错");
                    }
                }
            }
            catch (Exception exception)
            {
                // Marks the transfer as failed and rolls it back. The exception message becomes
                // the error text returned to the caller.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                strErrorMessage = exception.Message;

                ErrorLog.AddErrorLog("LABService.svc", exception.Message, "LabBll.cs>LabOutOrderForOrderDictGroup");
            }
            // Success is decided only by whether an error message was captured: flag "1" with the
            // real prescription number and ids, or flag "0" with both set to "-1".
            ReturnFlag = strErrorMessage == "" ? "1" : "0";
            PrescriptionNo = strErrorMessage == "" ? PrescriptionNo : "-1";
            strOutMainOrderId = strErrorMessage == "" ? strOutMainOrderId : "-1";
            return ReXmlStr(ReturnFlag, PrescriptionNo, strErrorMessage, strOutMainOrderId);
        }
    }
}
