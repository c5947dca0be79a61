/*
 * Creates one outpatient doctor order from an order-dictionary item, described by an XML request,
 * and returns an XML result holding a success flag, the new order id and any error message. The
 * single method reads the operator, patient, diagnoses and order options from the XML, falling
 * back to stored diagnoses, department or system settings and the patient's own charge class. It
 * then uses one Transfer to write the prescription, main order, optional tooth link and fee rows,
 * updates the registration, and signs the prescription when asked. Every failure inside that work
 * rolls the Transfer back. The base-class fields hisDataObj and transfer carry the operator
 * context and the transaction between all the helper objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using ZYHISBLLComm;
using Newtonsoft.Json;
using ZYHISBLLComm.SystemConfig;
using ZYUtilTools;
using System.Security.Cryptography;
using ZYHISBLLComm.Order;
using ZYHISDAL;
using ZYHISModel;
using ZYHISDAL.Order;
using ZYHISDAL.COMM;
using ZYHISBLLComm.Common;
using ZYHISDAL.Diagnose;
using ZYHISModel.Portal;
using ZYHISDAL.Common;
using ZYHISBLLComm.Re;
using ZYHISBLLComm.Diagnose;
using ZYHISBLLComm.Out;
using ZYHISModel.Context;
using ZYHISBLLComm.DentalPosition;
using ZYHISBLLComm.SignOrder;
using ZYHISBLLComm.Admin;
using ZYHISDAL.Admin;
using ZYHISModel.Admin;
using ZYHISBLLComm.OptManage;
using ZYHISModel.SignOrder;
using System.Web.Services.Protocols;
using ZYHISBLLComm.Delegate;
using HISWebService;
using ZYHISDAL.Triage;
using ZYHISBLLComm.Triage;
using ZYHISDAL.MakeSerial;
using ZYHISBLLComm.MakeSerial;
using ZYHISDAL.Hcsq;
using ZYHISBLLComm.Hcsq;
using ZYHISBLLComm.DICT;
using ZYHISDAL.DICT;


namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// 生成门诊处方（与版本9重复不让覆盖）(被ZYHIS_web用过一次 要保证兼容)
        /// 连接第三方（包括使用OrderType）
        /// </summary>

        public string LabOutOrderForOrderDictNew(decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue)
        {
            // Memo text copied onto the main order; it stays empty when the request has no Memo
            // node.
            string MermoNew = "";
            //0操作失败，1成功(前端缺少处理,只处理正确情况else肯定是失败)
            string SaveResult = "0";
            // Collects the error text; an empty Message at the end is what marks the call as
            // successful.
            string Message = "";
            string orders_id = "";
            // Starts as -1 and is overwritten with a fresh OUT_ORDER_ID serial once the main order
            // is built; that serial is the id returned on success.
            decimal MainOrderId = decimal.MinusOne;
            // Set only when the request supplies SelfBurdenRatio; while it stays false the ratio
            // is later looked up from the charge class instead of using the default 100.
            bool TherateAssignedOrNot = false;
            #region 返回信息（存入的单据编号）
            try
            {
                bool OProcessSuc = false;
                // hisDataObj is shared across calls on this object and is only created when
                // missing; user, hospital and department below are reset on every call.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = OrderDocId;
                // The operator must exist and must not be invalidated; either failure throws,
                // which the outer catch turns into the returned error message.
                SystemUser t_user = GetSysUser(OrderDocId);
                if (t_user == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (t_user.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // The hospital, department and user are set before any helper object below is
                // built from hisDataObj, so those helpers see this operator's context.
                hisDataObj.HospitalId = t_user.HospitalId;//创建对象的时候赋值医院信息
                hisDataObj.DeptId = t_user.DeptId;//创建对象的时候赋值科室信息
                hisDataObj.SystemUser = t_user;
                XmlDocument doc = new XmlDocument();
                // LoadXml throws on malformed input; like every exception in this block it ends up
                // as the Message of a failure result, not as a thrown error.
                doc.LoadXml(InValue);

                // OrderId and Quantity are read with no presence check, unlike the optional fields
                // below; a value decimal.Parse cannot read throws a FormatException and the call
                // fails.
                decimal OrderID = decimal.Parse(GetXmlNodeValue(doc, "data", "OrderId"));
                decimal Quantity = decimal.Parse(GetXmlNodeValue(doc, "data", "Quantity"));
                string ExeDeptId = GetXmlNodeValue(doc, "data", "ExeDeptId");

                decimal OrderMainId = decimal.MinusOne;

                // Optional fields follow one pattern: a default is kept unless the node exists.
                // OrderMainId stays -1 here, so a new main-order serial is generated later.
                if (GetXmlNode(doc, "data", "OrderMainId") != null)
                {
                    OrderMainId = decimal.Parse(GetXmlNodeValue(doc, "data", "OrderMainId"));
                }
                // Default self-burden ratio of 100; it is only kept as 100 if no node is given and
                // the charge-class lookup below is not reached.
                decimal SelfBurdenRatio = decimal.Parse("100");
                if (GetXmlNode(doc, "data", "SelfBurdenRatio") != null)
                {
                    SelfBurdenRatio = decimal.Parse(GetXmlNodeValue(doc, "data", "SelfBurdenRatio"));
                    TherateAssignedOrNot = true;
                }
                decimal DocRegisterID = decimal.MinusOne;
                if (GetXmlNode(doc, "data", "DocRegisterId") != null)
                {
                    DocRegisterID = decimal.Parse(GetXmlNodeValue(doc, "data", "DocRegisterId"));
                }
                // OrderSource defaults to 2 when absent; RequestFormId and RequestType default to
                // -1.
                int orderSource = 2;//默认为门诊端生成医嘱
                if (GetXmlNode(doc, "data", "OrderSource") != null)
                {
                    orderSource = Convert.ToInt32(GetXmlNodeValue(doc, "data", "OrderSource"));
                }
                decimal RequestFormId = decimal.MinusOne;
                if (GetXmlNode(doc, "data", "RequestFormId") != null)
                {
                    RequestFormId = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "RequestFormId"));
                }
                int RequestType = -1;
                if (GetXmlNode(doc, "data", "RequestType") != null)
                {
                    RequestType = Convert.ToInt32(GetXmlNodeValue(doc, "data", "RequestType"));
                }

                // Price and OrderShow require a node whose text is not blank; an empty Price node
                // leaves Price at 0, which later means the dictionary price is used.
                decimal Price = 0;
                if (GetXmlNode(doc, "data", "Price") != null && !string.IsNullOrWhiteSpace(GetXmlNode(doc, "data", "Price").InnerText))
                {
                    Price = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "Price"));
                }
                string OrderShow = "";
                if (GetXmlNode(doc, "data", "OrderShow") != null && !string.IsNullOrWhiteSpace(GetXmlNode(doc, "data", "OrderShow").InnerText))
                {
                    OrderShow = GetXmlNodeValue(doc, "data", "OrderShow");
                }


                FaceDiagnose faceDiagnose = new FaceDiagnose(hisDataObj);
                // Stored diagnoses for this registration and doctor; they fill any DiagIdN or
                // DiagNameN the request leaves out. A null result leaves the defaults 0 and "".
                OutPatDiagnose diagModels = faceDiagnose.GetOutPatDiagnoseByRegisterIdAndDocId(RegisterId, OrderDocId);

                DepartmentBL deptBL = new DepartmentBL(hisDataObj);
                string DiagnoseType = "";
                // Diagnose type comes from the department's special setting when it is non-zero,
                // otherwise from the outpatient diagnose configuration, and finally falls back to
                // "1".
                OutDeptSpecial deptSpeModel = deptBL.GetOutDeptSpecial(hisDataObj.DeptId);
                if (deptSpeModel != null && deptSpeModel.DiagnoseType != 0)
                {
                    DiagnoseType = deptSpeModel.DiagnoseType.ToString();
                }
                if (DiagnoseType == "")
                {
                    //查询门诊诊断管理配置知
                    DiagnoseType = ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                    if (DiagnoseType == "")
                    {
                        DiagnoseType = "1";
                    }
                }

                // Each of the six diagnosis ids is taken from the request when present, otherwise
                // from the stored diagnosis, otherwise left at 0.
                decimal DiagId1 = decimal.Zero;
                if (GetXmlNode(doc, "data", "DiagId1") != null)
                {
                    DiagId1 = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "DiagId1"));
                }
                else
                {
                    if (diagModels != null)
                    {
                        DiagId1 = diagModels.DiagnoseId1;
                    }
                }

                // If the request gives DiagId1 it must also give DiagName1, or the call fails; a
                // name is only taken from the stored diagnosis when the id node is absent too.
                string DiagName1 = "";
                if (GetXmlNode(doc, "data", "DiagName1") != null)
                {
                    DiagName1 = GetXmlNodeValue(doc, "data", "DiagName1");
                }
                else
                {
                    if (GetXmlNode(doc, "data", "DiagId1") != null)
                    {
                        throw new Exception("DiagName1参数不允许为空！");
                    }
                    if (diagModels != null)
                    {
                        DiagName1 = diagModels.DiagnoseName1;
                    }
                }



                // Diagnoses 2 to 6 repeat the same id and name rules as diagnosis 1.
                decimal DiagId2 = decimal.Zero;
                if (GetXmlNode(doc, "data", "DiagId2") != null)
                {
                    DiagId2 = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "DiagId2"));
                }
                else
                {
                    if (diagModels != null)
                    {
                        DiagId2 = diagModels.DiagnoseId2;
                    }
                }

                string DiagName2 = "";
                if (GetXmlNode(doc, "data", "DiagName2") != null)
                {
                    DiagName2 = GetXmlNodeValue(doc, "data", "DiagName2");
                }
                else
                {
                    if (GetXmlNode(doc, "data", "DiagId2") != null)
                    {
                        throw new Exception("DiagName2参数不允许为空！");
                    }
                    if (diagModels != null)
                    {
                        DiagName2 = diagModels.DiagnoseName2;
                    }
                }
                decimal DiagId3 = decimal.Zero;
                if (GetXmlNode(doc, "data", "DiagId3") != null)
                {
                    DiagId3 = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "DiagId3"));
                }
                else
                {
                    if (diagModels != null)
                    {
                        DiagId3 = diagModels.DiagnoseId3;
                    }
                }

                string DiagName3 = "";
                if (GetXmlNode(doc, "data", "DiagName3") != null)
                {
                    DiagName3 = GetXmlNodeValue(doc, "data", "DiagName3");
                }
                else
                {
                    if (GetXmlNode(doc, "data", "DiagId3") != null)
                    {
                        throw new Exception("DiagName3参数不允许为空！");
                    }
                    if (diagModels != null)
                    {
                        DiagName3 = diagModels.DiagnoseName3;
                    }
                }
                decimal DiagId4 = decimal.Zero;
                if (GetXmlNode(doc, "data", "DiagId4") != null)
                {
                    DiagId4 = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "DiagId4"));
                }
                else
                {
                    if (diagModels != null)
                    {
                        DiagId4 = diagModels.DiagnoseId4;
                    }
                }
                string DiagName4 = "";
                if (GetXmlNode(doc, "data", "DiagName4") != null)
                {
                    DiagName4 = GetXmlNodeValue(doc, "data", "DiagName4");
                }
                else
                {
                    if (GetXmlNode(doc, "data", "DiagId4") != null)
                    {
                        throw new Exception("DiagName4参数不允许为空！");
                    }
                    if (diagModels != null)
                    {
                        DiagName4 = diagModels.DiagnoseName4;
                    }
                }
                decimal DiagId5 = decimal.Zero;
                if (GetXmlNode(doc, "data", "DiagId5") != null)
                {
                    DiagId5 = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "DiagId5"));
                }
                else
                {
                    if (diagModels != null)
                    {
                        DiagId5 = diagModels.DiagnoseId5;
                    }
                }
                string DiagName5 = "";
                if (GetXmlNode(doc, "data", "DiagName5") != null)
                {
                    DiagName5 = GetXmlNodeValue(doc, "data", "DiagName5");
                }
                else
                {
                    if (GetXmlNode(doc, "data", "DiagId5") != null)
                    {
                        throw new Exception("DiagName5参数不允许为空！");
                    }
                    if (diagModels != null)
                    {
                        DiagName5 = diagModels.DiagnoseName5;
                    }
                }
                decimal DiagId6 = decimal.Zero;
                if (GetXmlNode(doc, "data", "DiagId6") != null)
                {
                    DiagId6 = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "DiagId6"));
                }
                else
                {
                    if (diagModels != null)
                    {
                        DiagId6 = diagModels.DiagnoseId6;
                    }
                }
                string DiagName6 = "";
                if (GetXmlNode(doc, "data", "DiagName6") != null)
                {
                    DiagName6 = GetXmlNodeValue(doc, "data", "DiagName6");
                }
                else
                {
                    //判断前端参数是否为空对应的ID是否为空，这直接赋值是为了保证以前的功能
                    if (GetXmlNode(doc, "data", "DiagId6") != null)
                    {
                        throw new Exception("DiagName6参数不允许为空！");
                    }
                    if (diagModels != null)
                    {
                        DiagName6 = diagModels.DiagnoseName6;
                    }
                }

                //解决前台传过来的只有DiagId 没有DiagName 的情况
                DataSet dictSet = new DataSet();
                // Copy gives an independent DataSet, so the lookups below work on their own copy
                // of the cached diagnosis dictionary. Any name still empty is filled from it by
                // id.
                dictSet = DictCache.GetDictCache(HisDictType.MZ_ZD_CODE).DataSet.Copy();
                if (dictSet != null && dictSet.Tables[0].Rows.Count > 0)
                {
                    DataRow[] drs = null;
                    if (DiagName1 == "")
                    {
                        // The filter is built from the decimal id, so DiagId1 = 0 gives "
                        // DIAGNOSIS_ID= 0"; when no row matches, the name stays empty.
                        drs = dictSet.Tables[0].Select(" DIAGNOSIS_ID= " + DiagId1);
                        if (drs != null && drs.Length > 0)
                        {
                            DiagName1 = drs[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (DiagName2 == "")
                    {
                        drs = dictSet.Tables[0].Select(" DIAGNOSIS_ID= " + DiagId2);
                        if (drs != null && drs.Length > 0)
                        {
                            DiagName2 = drs[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (DiagName3 == "")
                    {
                        drs = dictSet.Tables[0].Select(" DIAGNOSIS_ID= " + DiagId3);
                        if (drs != null && drs.Length > 0)
                        {
                            DiagName3 = drs[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (DiagName4 == "")
                    {
                        drs = dictSet.Tables[0].Select(" DIAGNOSIS_ID= " + DiagId4);
                        if (drs != null && drs.Length > 0)
                        {
                            DiagName4 = drs[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (DiagName5 == "")
                    {
                        drs = dictSet.Tables[0].Select(" DIAGNOSIS_ID= " + DiagId5);
                        if (drs != null && drs.Length > 0)
                        {
                            DiagName5 = drs[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                    if (DiagName6 == "")
                    {
                        drs = dictSet.Tables[0].Select(" DIAGNOSIS_ID= " + DiagId6);
                        if (drs != null && drs.Length > 0)
                        {
                            DiagName6 = drs[0]["DIAGNOSIS_NAME"].ToString();
                        }
                    }
                }


                // Memo is optional; the node text becomes the order memo unchanged.
                if (GetXmlNode(doc, "data", "Memo") != null)
                {
                    MermoNew = GetXmlNodeValue(doc, "data", "Memo");
                }
                //门诊开处方保存前是否校验折叠信息 默认为false 不校验
                string CheckBegoreSavePrescription = "0";
                // Read from the request but not passed on anywhere in this method; only the sign
                // check flag below reaches a call.
                if (GetXmlNode(doc, "data", "CheckBegoreSavePrescription") != null)
                {
                    CheckBegoreSavePrescription = GetXmlNodeValue(doc, "data", "CheckBegoreSavePrescription").ToString();
                }
                //门诊开处方签名前是否校验折叠信息 默认为false 不校验
                string CheckBeforSignPrescription = "0";
                // Passed to PrescriptionSign when the order is signed at the end; defaults to "0".
                if (GetXmlNode(doc, "data", "CheckBeforSignPrescription") != null)
                {
                    CheckBeforSignPrescription = GetXmlNodeValue(doc, "data", "CheckBeforSignPrescription").ToString();
                }

                //门诊开处方时项目如果执行科室为收费科室或者项目是草药的，开处方后是否直接执行  默认为false  不执行
                bool IsSelfDeptItemDirectExe = false;
                // Counts as true only for "1" or "TRUE" in any letter case; any other non-empty
                // text leaves it false.
                if (GetXmlNode(doc, "data", "IsSelfDeptItemDirectExe") != null && GetXmlNodeValue(doc, "data", "IsSelfDeptItemDirectExe").ToString() != "")
                {
                    if (GetXmlNodeValue(doc, "data", "IsSelfDeptItemDirectExe").ToString() == "1" || GetXmlNodeValue(doc, "data", "IsSelfDeptItemDirectExe").ToString().ToUpper() == "TRUE")
                        IsSelfDeptItemDirectExe = true;
                }

                //实体对应牙位
                string toothId = "";
                // Tooth id and image are optional; when a tooth id is present, the image is later
                // replaced by one looked up from the tooth id.
                if (GetXmlNode(doc, "data", "ToothId") != null)
                {
                    toothId = GetXmlNodeValue(doc, "data", "ToothId");
                }
                string toothImg = "";
                if (GetXmlNode(doc, "data", "ToothImg") != null)
                {
                    toothImg = GetXmlNodeValue(doc, "data", "ToothImg");
                }
                //是否急诊
                string IsEmergency = "0";
                // Copied as text and compared with "1" when the main order's emergency flag is
                // set.
                if (GetXmlNode(doc, "data", "IsEmergency") != null && GetXmlNode(doc, "data", "IsEmergency").ToString() != "")
                {
                    IsEmergency = GetXmlNodeValue(doc, "data", "IsEmergency").ToString();
                }
                //是否重症病人
                bool IsSeriousIllness = false;
                // Only the exact text "1" marks a serious-illness patient; the flag is copied onto
                // the main order and onto every fee row.
                if (GetXmlNode(doc, "data", "SeriousIllness") != null)
                {
                    var t = GetXmlNodeValue(doc, "data", "SeriousIllness").ToString();
                    IsSeriousIllness = t == "1" ? true : false;
                }

                //判断是否存在自定义组
                string PresCustomClassId = "-1";
                // A custom prescription class of "-1" is passed on when the request has none.
                if (GetXmlNode(doc, "data", "PresCustomClassId") != null && GetXmlNode(doc, "data", "PresCustomClassId").ToString() != "")
                {
                    PresCustomClassId = GetXmlNodeValue(doc, "data", "PresCustomClassId").ToString();
                }


                //获取患者信息
                AbstractOutPatBL oPatBL = new OutPatBL(hisDataObj);
                // The patient must exist; the patient's own charge class is the default for the
                // order and its fee rows.
                OutPAT outPat = oPatBL.GetSingleOutPATById(OutPatId);
                if (outPat == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                int ChargeClassId = outPat.ChargeClassId;//收费类别 
                //查询系统配置表是否允许一卡多费 是否允许一卡多费
                string IsOpenOneCardManyChargeClasses = ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                IsOpenOneCardManyChargeClasses = IsOpenOneCardManyChargeClasses == "" ? "0" : IsOpenOneCardManyChargeClasses;
                if (IsOpenOneCardManyChargeClasses == "1")
                {
                    if (GetXmlNode(doc, "data", "ChargeClassId") != null && GetXmlNodeValue(doc, "data", "ChargeClassId") != "")
                    {
                        ChargeClassId = Convert.ToInt32(GetXmlNodeValue(doc, "data", "ChargeClassId"));
                    }
                }

                // A missing setting counts as "0", which sets the date passed in as SufferData to
                // midnight of today; any other value keeps the time to the second, so 14:35:12
                // stays 14:35:12 instead of becoming 00:00:00.
                string IsSufferDataShort = ConfigMZYSZ.GetConfigValueForValue("DiagnoseInFoConfig", "IsSufferDataShort");
                IsSufferDataShort = IsSufferDataShort == "" ? "0" : IsSufferDataShort;
                DateTime DateNowDate = IsSufferDataShort == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));


                //医保类别
                NetWorkingPatClassBL classbl = new NetWorkingPatClassBL(hisDataObj);





                #region 创建事物执行
                //创建事务 
                transfer = new Transfer();
                // From here on the DAL objects and prescription helpers share the new Transfer, so
                // their writes succeed or roll back together.
                try
                {
                    // One timestamp is used for create, stop, sign and execute times so that all
                    // of them match.
                    DateTime opTime = hisDataObj.DateTimeNow;//以当前时间生成医嘱
                    IList<MainOrders> mainOList = new List<MainOrders>();
                    FaceDictOrders faceDict = new FaceDictOrders(hisDataObj);
                    //为了省事 就用异常的方式代替了返回的方式 
                    IChargePriceDAL cpdal = base.GetDALInstance<IChargePriceDAL>(transfer);
                    IChargeClassDAL chargeClassDal = base.GetDALInstance<IChargeClassDAL>();
                    IMainOrderDAL moDal = base.GetDALInstance<IMainOrderDAL>(transfer);
                    ICreateSerial cs = base.GetDALInstance<ICreateSerial>(transfer);
                    decimal currentOrderId = Convert.ToDecimal(OrderID);
                    DictOrders dictOrders = faceDict.GetDictOrders(currentOrderId);
                    // The order item must have at least one charge-price row; without one the
                    // order cannot be priced and the call fails before anything is written.
                    DataSet Dsfee = cpdal.SelectChargePriceByOrderId(OrderID);
                    if (!(Dsfee != null && Dsfee.Tables[0] != null && Dsfee.Tables[0].Rows.Count != 0))
                    {
                        throw new Exception("计价费用未对应！");
                    }
                    DataRowCollection drcCharge = Dsfee.Tables[0].Rows;
                    // With no execution department in the request, the first charge row's
                    // EXE_DEPT_ID is used, and if that is empty the operator's department.
                    if (ExeDeptId == "")
                    {
                        ExeDeptId = drcCharge[0]["EXE_DEPT_ID"].ToString() == "" ? hisDataObj.DeptId : drcCharge[0]["EXE_DEPT_ID"].ToString();
                    }
                    // A caller may put several orders under one main id by passing OrderMainId;
                    // otherwise a new OUT_ORDER_MAIN_ID serial starts a new group.
                    if (OrderMainId == decimal.MinusOne)
                    {
                        OrderMainId = cs.GetNewSerial("OUT_ORDER_MAIN_ID");
                    }
                    AbstractOutPrescription outPrescriptionBL = new OutPrescriptionBL(transfer, hisDataObj);
                    #region 门诊医生医嘱生成
                    MainOrders mainO = new MainOrders();
                    mainO.OrderId = OrderID;
                    mainO.OrderMainId = OrderMainId;
                    mainO.OrderName = dictOrders.OrdersName;
                    // Order property 2 is stored as the existing comment states; fee lookups for
                    // these orders depend on it.
                    mainO.OrderProp = 2;//不等于2医嘱无法查询到生成的费用（2门诊医嘱，4住院医嘱）
                    mainO.OrderStatus = 0;//1：已打印，0：没有打印
                    // An incoming OrderStatus of 1 is stored as 0 and instead triggers signing at
                    // the end; any other value is stored as given. For example 1 gives status 0
                    // plus signing, 3 gives status 3 and no signing.
                    if (OrderStatus != 1)//OrderStatus赋值意思修改为医嘱状态
                    {
                        mainO.OrderStatus = OrderStatus;
                    }

                    mainO.OrderSource = orderSource;
                    mainO.DaysCount = 1;//默认为1
                    mainO.PatId = OutPatId;
                    //联合处方特殊处理 也需要先行读取价格（）                   
                    mainO.Price = dictOrders.IsModify && Price > 0 ? Price : mainO.Price = dictOrders.Price;//启用兼容联合处方 修改价格编辑
                    mainO.Quantity = Quantity;
                    mainO.RegisterId = RegisterId;
                    //默认自负比例 从数据库获取
                    mainO.SelfBurdenRatio = SelfBurdenRatio;
                    // When the request gave no ratio, the charge class decides the self-burden
                    // ratio for a self-paying outpatient and this order item.
                    if (TherateAssignedOrNot == false)
                    {
                        mainO.SelfBurdenRatio = classbl.GetChargeClassNotNetWorkSelfBurdenRatioCure(ChargeClassId, (int)NetWorkClass.自费_不使用网络结算, outPat.OutPatId, (int)PatProp.门诊, mainO.OrderId.ToString());
                    }
                    mainO.SkinTest = -1;
                    mainO.Spec = "";
                    mainO.Speed = 0;
                    mainO.SpeedText = "";

                    mainO.Unit = "";//添加门诊医嘱调用门诊医嘱类生成
                    // Amount is price times quantity, so a price of 25 and a quantity of 2 give
                    // 50.
                    mainO.Amount = mainO.Price * mainO.Quantity;
                    mainO.BillDeptId = hisDataObj.DeptId;//开单科室编码 
                    mainO.CardId = CardId;
                    mainO.ChargeClassId = ChargeClassId;//
                    mainO.ChargeType = dictOrders.OrderType;
                    mainO.CreateTime = opTime;
                    mainO.DocSysId = hisDataObj.UserSysId;//开单人系统账号
                    mainO.DoseUnit = "";
                    mainO.ExeDeptId = ExeDeptId;
                    mainO.ExeSysId = "";
                    mainO.HospitalId = hisDataObj.HospitalId;
                    mainO.IsInvalid = false;
                    mainO.Memo = MermoNew;
                    mainO.StopTime = opTime;
                    mainO.StopDocId = "";
                    mainO.StopDeptId = "";
                    mainO.DrugProduceId = 0;
                    mainO.DrugSelectType = 0;
                    mainO.SetCount = 1;
                    mainO.UsagesForHerbalId = 0;
                    //基础字典表缺失数据填充
                    mainO.RecipeId = -1;
                    mainO.Dose = 0;
                    mainO.UsageId = -1;
                    mainO.FrequencyId = -1;
                    mainO.SkinTestTypeId = -1;
                    mainO.SignDeptId = hisDataObj.DeptId;//签名科室信息
                    mainO.SignSysId = hisDataObj.UserSysId;//系统帐号信息  
                    mainO.SignTime = opTime;//签名时间
                    mainO.ExeTime = opTime;//执行时间

                    // The main order id comes from the OUT_ORDER_ID serial, and the display number
                    // is the patient and card's current maximum plus one, so a maximum of 4 gives
                    // 5.
                    MainOrderId = cs.GetNewSerial("OUT_ORDER_ID");
                    decimal mainOrderNo = Convert.ToDecimal(moDal.SelectMaxMainOrderNo(OutPatId, CardId));
                    mainOrderNo++;
                    mainO.MainOrderId = MainOrderId;
                    mainO.MainOrderNo = mainOrderNo;

                    try
                    {
                        // A DocRegisterId of -1 means none was sent; it is then looked up from the
                        // doctor and registration, staying -1 when no row is found.
                        if (DocRegisterID == decimal.MinusOne)
                        {
                            DataSet DsDoc = outPrescriptionBL.SelectDocRegisterId(mainO.DocSysId, mainO.RegisterId);
                            if (DsDoc != null && DsDoc.Tables.Count > 0 && DsDoc.Tables[0].Rows.Count > 0)
                            {
                                mainO.DocRegisterId = Convert.ToDecimal(DsDoc.Tables[0].Rows[0]["DOC_REGISTER_ID"]);
                            }
                            else
                            {
                                mainO.DocRegisterId = decimal.MinusOne;
                            }
                        }
                        else
                        {
                            mainO.DocRegisterId = DocRegisterID;
                        }
                    }
                    catch (Exception)
                    {
                        // If the lookup throws, the value sent by the caller is used, which on
                        // that path is -1.
                        mainO.DocRegisterId = DocRegisterID;
                    }
                    mainO.RequestFormId = RequestFormId;
                    mainO.RequestType = RequestType;
                    mainO.IsSeriousIllness = IsSeriousIllness;//重症病人
                    mainO.OrderShow = OrderShow;//医嘱显示名称

                    ParamMainOrders prams = new ParamMainOrders();

                    mainOList.Add(mainO);
                    prams.MainOrdersList = mainOList;
                    prams.SpecialType = 0;
                    prams.PatId = OutPatId;
                    prams.PrescriptionType = "医疗医嘱";
                    // Diagnoses are keyed by id, so only one entry per id can exist; the rules
                    // below decide which of the six values get in.
                    prams.Diagnose = new Dictionary<Decimal, String>();
                    prams.CardId = CardId;
                    prams.PrescriptionMemo = "";
                    prams.SufferData = DateNowDate;
                    prams.PrintCount = 1;
                    prams.SymptomId = decimal.MinusOne;//默认为无效值
                    prams.SymptomName = string.Empty;//证候名称默认为空
                    prams.PresCustomClassId = PresCustomClassId;//自定义医嘱分类
                    //将诊断数据重新调整放入字典集中
                    if (!prams.Diagnose.ContainsKey(DiagId1))
                    {
                        // Ids -1 and 0 are only added when they have a name; any other id is added
                        // with its name even if that name is empty.
                        if (DiagId1 == decimal.MinusOne || DiagId1 == decimal.Zero)//如果传进来是-1不存储
                        {
                            if (DiagName1 != "")
                            {
                                prams.Diagnose.Add(DiagId1, DiagName1);
                            }
                        }
                        else
                        {
                            prams.Diagnose.Add(DiagId1, DiagName1);
                        }
                    }

                    // For a repeated id, only 0 is merged: DiagId1 = 0 "A" and DiagId2 = 0 "B"
                    // give one entry 0 -> "A B". A repeated -1 or other id keeps the first name.
                    if (!prams.Diagnose.ContainsKey(DiagId2))
                    {
                        if (DiagId2 == decimal.MinusOne || DiagId2 == decimal.Zero)//如果传进来是-1不存储 
                        {
                            if (DiagName2 != "")
                            {
                                prams.Diagnose.Add(DiagId2, DiagName2);
                            }
                        }
                        else
                        {
                            prams.Diagnose.Add(DiagId2, DiagName2);
                        }
                    }
                    else
                    {
                        // Same merge rule for diagnoses 3 to 6: a second id of 0 with a name adds
                        // that name after a space.
                        if (DiagId2 == decimal.Zero)//西医诊断为0 且有值   将诊断名称拼接
                        {
                            if (DiagName2 != "")
                            {
                                prams.Diagnose[DiagId2] = prams.Diagnose[DiagId2] + " " + DiagName2;
                            }
                        }
                    }

                    if (!prams.Diagnose.ContainsKey(DiagId3))
                    {
                        if (DiagId3 == decimal.MinusOne || DiagId3 == decimal.Zero)//如果传进来是-1不存储
                        {
                            if (DiagName3 != "")
                            {
                                prams.Diagnose.Add(DiagId3, DiagName3);
                            }
                        }
                        else
                        {
                            prams.Diagnose.Add(DiagId3, DiagName3);
                        }
                    }
                    else
                    {
                        if (DiagId3 == decimal.Zero)//西医诊断为0 且有值   将诊断名称拼接
                        {
                            if (DiagName3 != "")
                            {
                                prams.Diagnose[DiagId3] = prams.Diagnose[DiagId3] + " " + DiagName3;
                            }
                        }
                    }
                    if (!prams.Diagnose.ContainsKey(DiagId4))
                    {
                        if (DiagId4 == decimal.MinusOne || DiagId4 == decimal.Zero)//如果传进来是-1不存储    
                        {
                            if (DiagName4 != "")
                            {
                                prams.Diagnose.Add(DiagId4, DiagName4);
                            }
                        }
                        else
                        {
                            prams.Diagnose.Add(DiagId4, DiagName4);
                        }
                    }
                    else
                    {
                        if (DiagId4 == decimal.Zero)//西医诊断为0 且有值   将诊断名称拼接
                        {
                            if (DiagName4 != "")
                            {
                                prams.Diagnose[DiagId4] = prams.Diagnose[DiagId4] + " " + DiagName4;
                            }
                        }
                    }
                    if (!prams.Diagnose.ContainsKey(DiagId5))
                    {
                        if (DiagId5 == decimal.MinusOne || DiagId5 == decimal.Zero)//如果传进来是-1不存储    
                        {
                            if (DiagName5 != "")
                            {
                                prams.Diagnose.Add(DiagId5, DiagName5);
                            }
                        }
                        else
                        {
                            prams.Diagnose.Add(DiagId5, DiagName5);
                        }
                    }
                    else
                    {
                        if (DiagId5 == decimal.Zero)//西医诊断为0 且有值   将诊断名称拼接
                        {
                            if (DiagName5 != "")
                            {
                                prams.Diagnose[DiagId5] = prams.Diagnose[DiagId5] + " " + DiagName5;
                            }
                        }
                    }
                    if (!prams.Diagnose.ContainsKey(DiagId6))
                    {
                        if (DiagId6 == decimal.MinusOne || DiagId6 == decimal.Zero)//如果传进来是-1不存储
                        {
                            if (DiagName6 != "")
                            {
                                prams.Diagnose.Add(DiagId6, DiagName6);
                            }
                        }
                        else
                        {
                            prams.Diagnose.Add(DiagId6, DiagName6);
                        }
                    }
                    else
                    {
                        if (DiagId6 == decimal.Zero)//西医诊断为0 且有值   将诊断名称拼接
                        {
                            if (DiagName6 != "")
                            {
                                prams.Diagnose[DiagId6] = prams.Diagnose[DiagId6] + " " + DiagName6;
                            }
                        }
                    }

                    //中药诊断
                    if (DiagnoseType == "2")
                    {
                        // With diagnose type "2", diagnosis 5 is also passed as the only
                        // Chinese-medicine diagnosis and diagnosis 6 as the symptom id and name.
                        prams.ChinaDiagnose = new Dictionary<Decimal, String>();
                        prams.ChinaDiagnose.Add(DiagId5, DiagName5);
                        prams.SymptomId = DiagId6;
                        prams.SymptomName = DiagName6;
                    }

                    FaceOutPrescription faceOutP = new FaceOutPrescription(transfer, hisDataObj);

                    // The diagnosis write is the first write in the Transfer; its failure rolls
                    // back and returns a failure result right away, so that path is not written to
                    // the error log.
                    prams.SaveType = 1;
                    try
                    {
                        faceOutP.ProcessDiagnose(prams);
                    }
                    catch (Exception)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        Message = "写入诊断表失败！";
                        return getReturnXmlStr("0", "-1", Message, "");
                    }
                    // The prescription is created from the same parameters and its code is copied
                    // onto the main order before insertion, linking the order to the prescription.
                    string PresCode = outPrescriptionBL.AddOutPrescriptionInfo(prams);
                    mainO.PresCode = PresCode;
                    //是否急诊处方
                    mainO.IsEmergency = IsEmergency == "1" ? true : false;
                    // A body-part name is only set when the node exists and is not empty.
                    if (GetXmlNode(doc, "data", "BodypartName") != null && GetXmlNodeValue(doc, "data", "BodypartName") != "")
                    {
                        mainO.BodypartName = GetXmlNodeValue(doc, "data", "BodypartName");
                    }
                    // Every write returns a flag; a false flag rolls back the Transfer and returns
                    // a failure result with a message naming the table that failed.
                    OProcessSuc = moDal.InsertMainOrder(mainO);
                    if (OProcessSuc == false)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        Message = "写入门诊主医嘱表（医生医嘱表）失败！";
                        return getReturnXmlStr("0", "-1", Message, "");
                    }

                    //是否需要获取牙位图               
                    DentalPositionBLL dpBLL = new DentalPositionBLL(hisDataObj);
                    // The tooth link uses the new main order id, so it must come after the main
                    // order id is assigned; a failed insert rolls back everything so far.
                    if (toothId != "")
                    {
                        toothImg = dpBLL.GetDentalPositionImgByToothId(toothId);
                        //插入医嘱牙位关联表信息
                        ZYHISModel.Order.MainOrdersVsTooth mToothO = new ZYHISModel.Order.MainOrdersVsTooth();
                        mToothO.MainOrderId = MainOrderId;
                        mToothO.ToothId = toothId;
                        mToothO.ToothImg = toothImg;
                        mToothO.IsInvalid = false;
                        mToothO.CreateTime = hisDataObj.DateTimeNow;
                        OProcessSuc = moDal.InsertMainOrdersVsTooth(mToothO);
                        if (OProcessSuc == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            Message = "写入医嘱对应牙位信息失败！";
                            return getReturnXmlStr("0", "-1", Message, "");
                        }
                    }

                    //***写入医嘱表(费用表)
                    AbstractOutOrderBL outOrderBLL = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj);
                    // Fee rows are built from the main orders just inserted, so they take over
                    // price, quantity and department from those models.
                    IList<OutOrders> outOrderList = outOrderBLL.CreateOutOrdersModelForAddOutOrdersByMainOrders(prams.MainOrdersList);
                    //启用交易3 
                    IOutOrderDAL outOrderDal = base.GetDALInstance<IOutOrderDAL>(transfer);

                    // Fee row numbers continue from the patient and card's current maximum, one
                    // per row: a maximum of 7 and two rows give 8 and 9.
                    decimal outOrderNo = Convert.ToDecimal(outOrderDal.SelectMaxOutOrderNo(OutPatId, CardId));
                    foreach (OutOrders outODs in outOrderList)
                    {
                        // Each fee row gets its own OUT_ORDER_ID serial and the order's charge
                        // class, department and serious-illness flag before insertion.
                        outODs.OutOrderId = cs.GetNewSerial("OUT_ORDER_ID");
                        outOrderNo++;
                        outODs.OutOrderNo = outOrderNo;
                        outODs.SkinTest = -1;
                        outODs.IsVerifyBack = false;
                        outODs.ChargeClassId = ChargeClassId;
                        outODs.InputDeptId = hisDataObj.DeptId;
                        outODs.IsSeriousIllness = IsSeriousIllness;
                        OProcessSuc = outOrderDal.InsertOutOrders(outODs);
                        if (OProcessSuc == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            Message = "写入医嘱表（费用表）失败！";
                            return getReturnXmlStr("0", "-1", Message, "");
                        }
                    }

                    //更改病人挂号表状态未处方待签名
                    try
                    {
                        // Updates the registration with the prescription; an error whose message
                        // contains "该患者已交暂扣款" is ignored and the order is kept.
                        outPrescriptionBL.ProcessRegisterInfo(prams, PresCode);
                    }
                    catch (Exception ex)
                    {
                        // Any other registration error rolls back and is rethrown, so the outer
                        // catch returns its message as the failure text.
                        if (ex.Message.Contains("该患者已交暂扣款"))
                        {
                        }
                        else
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            throw ex;
                        }
                    }
                    // Signing only happens when the caller passed OrderStatus 1;
                    // ProcessSpBeforeSign must run before PrescriptionSign on the same
                    // prescription code.
                    if (OrderStatus == 1)
                    {
                        string[] stareadmitmsg = new string[2];
                        ParamOutOrderChargeTemp paramTemp = new ParamOutOrderChargeTemp();
                        outPrescriptionBL.ProcessSpBeforeSign(OutPatId, PresCode, ref stareadmitmsg);
                        string writebackmsg = "";
                        List<decimal> tranIdList = new List<decimal>();
                        // The signing call gets the DocRegisterID value read from the request, the
                        // sign check flag and the direct-execute flag; the message and transaction
                        // ids it returns through ref are not used afterwards.
                        outPrescriptionBL.PrescriptionSign(OutPatId, RegisterId, PresCode, prams.PrescriptionType, ref writebackmsg, CheckBeforSignPrescription, DocRegisterID, IsSelfDeptItemDirectExe, ref tranIdList, "0", "0", false);
                    }
                    // ExecuteAll is only reached when every step above succeeded; each early
                    // return and exception before it rolls the Transfer back instead.
                    transfer.ExecuteAll();
                    #endregion 门诊医生医嘱生成 

                }
                catch (Exception ex)
                {
                    // Any exception in the transaction block rolls back and is passed to the outer
                    // catch, which records it; on the registration path this means a second
                    // rollback call.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw ex;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is not rethrown: its text becomes the returned message and is also
                // written to the error log under the service and method label shown.
                Message = ex.Message;
                ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabOutOrderForOrderDict");
            }

            // Success is decided only by an empty Message, so the flag is "1" only on the path
            // that reached ExecuteAll without any exception.
            SaveResult = Message == "" ? "1" : "0";
            // On success the returned id is the new main order id, not the main-order group id; on
            // failure it is "-1".
            orders_id = Message == "" ? MainOrderId.ToString() : "-1";
            return getReturnXmlStr(SaveResult, orders_id, Message, "");
            #endregion
        }

    }
}
