/*
 * Takes a lab system's XML list of order items for one outpatient visit and records them as
 * outpatient doctor orders, charge rows and prescription data, optionally also pricing and signing
 * them. The method checks the ordering doctor's account, builds a diagnosis string when none is
 * passed in, and turns each `data` element into a `MainOrders` model using the order dictionary
 * and charge price tables. It then hands the collected list to the prescription layer, inserts the
 * main orders and the derived charge rows, and records the prescription result. Every data-access
 * object is bound to one `transfer` created per call, so any failure rolls back the whole batch
 * and `transfer.ExecuteAll()` runs only after every step has succeeded. The result is always an
 * XML string built by `getReturnXmlStr` with a success flag, a return value and an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ZYUtilTools;
using ZYHISDAL;
using ZYHISBLLComm.DICT;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISBLLComm.Order;
using System.Xml.Linq;
using ZYHISBLLComm.Diagnose;
using ZYHISDAL.Order;
using ZYHISBLLComm.Out;
using ZYHISBLLComm.DICT.ChargeType;
using ZYHISDAL.COMM;

namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        //检验系统出检验全自动接口方法 : 增加      修改医嘱  门诊医嘱处方表
        public string LabOutOrderForOrderDictsMcu(decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, decimal DocRegisterId, string DiagnosisInfoStr, int OrderStatus, string InValue)
        {
            // Declared outside the item loop, so a later `data` element with no `Memo` child keeps
            // the memo of the element before it.
            string Memo = "";
            string IsSuccess = "0";
            string ErrorMessage = "";
            string RetValue = "";
            // Stays "-1" until `AddOutPrescriptionInfo` replaces it; on success it is the value
            // returned to the caller.
            string ReturnValue = "-1";
            // Passed unchanged as the fee-check and commit arguments of `PrescriptionSign` when
            // `OrderStatus` is 1.
            string PrescriptionSigner = "0";
            string CheckFee = "0";
            bool CommitData = false;
            // A new `Transfer` per call; every DAL and BL built below with it shares this one unit
            // of work, which is rolled back on each failure path.
            transfer = new ZYUtilTools.Transfer();
            try
            {
                bool isSuccess = false;

                // `hisDataObj` is created only when not already set, and is then reused by every
                // business object built in this method.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The user id is set before the account lookup, so it is already set when the
                // checks below throw and the outer catch rolls back.
                hisDataObj.UserSysId = OrderDocId;
                SystemUser _SystemUser = GetSysUser(OrderDocId);

                // A missing or voided account throws into the outer catch, which turns the message
                // into a failed XML result.
                if (_SystemUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                else if (_SystemUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // Hospital and department come from the doctor's account; the department is reused
                // below as the default executing department, the billing, signing and input
                // department.
                hisDataObj.HospitalId = _SystemUser.HospitalId;
                hisDataObj.DeptId = _SystemUser.DeptId;
                hisDataObj.SystemUser = _SystemUser;

                //医嘱
                ZYHISDAL.Order.IMainOrderDAL _MainOrdersDAL = base.GetDALInstance<ZYHISDAL.Order.IMainOrderDAL>(transfer);
                FaceDictOrders _FaceDictOrders = new FaceDictOrders(hisDataObj);
                IChargePriceDAL _FaceChargePrice = base.GetDALInstance<ZYHISDAL.COMM.IChargePriceDAL>(transfer);
                ZYHISDAL.DICT.IChargeClassDAL _FaceChargeClass = base.GetDALInstance<ZYHISDAL.DICT.IChargeClassDAL>();
                ICreateSerial _FaceCreateSerial = base.GetDALInstance<ZYHISDAL.ICreateSerial>(transfer);

                //诊断
                FaceDiagnose _FaceDiagnose = new FaceDiagnose(hisDataObj);

                IList<MainOrders> _MainOrdersList = new List<MainOrders>();

                // Parsed before any item is read; malformed XML throws into the outer catch and
                // nothing is written.
                XDocument doc = XDocument.Parse(InValue);

                //未传入诊断时，取医生已下的门诊诊断
                if (DiagnosisInfoStr == "")
                {
                    OutPatDiagnose _OutPatDiagnose = _FaceDiagnose.GetOutPatDiagnoseByRegisterIdAndDocId(RegisterId, OrderDocId);
                    DepartmentBL _DepartmentBL = new DepartmentBL(hisDataObj);
                    string diagnoseType = "";
                    OutDeptSpecial _OutDeptSpecial = _DepartmentBL.GetOutDeptSpecial(hisDataObj.DeptId);
                    // The diagnosis layout is chosen in order: the department's own non-zero
                    // setting, then the configured `DiagnoseType`, then "1".
                    if (_OutDeptSpecial != null && _OutDeptSpecial.DiagnoseType != 0)
                    {
                        diagnoseType = _OutDeptSpecial.DiagnoseType.ToString();
                    }
                    if (diagnoseType == "")
                    {
                        diagnoseType = ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                        if (diagnoseType == "")
                        {
                            diagnoseType = "1";
                        }
                    }
                    // Layout "1" lists slots 1 to 6 in order; each entry is "id_name", entries are
                    // joined by commas and the last has no trailing comma, e.g. "12_Fever,0_,...".
                    if (_OutPatDiagnose != null && diagnoseType == "1")
                    {
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId1.ToString() + "_" + _OutPatDiagnose.DiagnoseName1 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId2.ToString() + "_" + _OutPatDiagnose.DiagnoseName2 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId3.ToString() + "_" + _OutPatDiagnose.DiagnoseName3 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId4.ToString() + "_" + _OutPatDiagnose.DiagnoseName4 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId5.ToString() + "_" + _OutPatDiagnose.DiagnoseName5 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId6.ToString() + "_" + _OutPatDiagnose.DiagnoseName6;
                    }
                    else if (_OutPatDiagnose != null && diagnoseType == "2")
                    {
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseIdWestMed.ToString() + "_" + _OutPatDiagnose.DiagnoseNameWestMed + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId6.ToString() + "_" + _OutPatDiagnose.DiagnoseName6 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId5.ToString() + "_" + _OutPatDiagnose.DiagnoseName5 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId1.ToString() + "_" + _OutPatDiagnose.DiagnoseName1 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId2.ToString() + "_" + _OutPatDiagnose.DiagnoseName2 + ",";
                        DiagnosisInfoStr += _OutPatDiagnose.DiagnoseId3.ToString() + "_" + _OutPatDiagnose.DiagnoseName3;
                    }
                }

                // Expects `<root><data>...</data>...</root>`; each `data` element becomes one
                // order, and with no `data` elements the list stays empty.
                IEnumerable<XElement> dataEles = doc.Element("root").Elements("data");
                foreach (XElement ele in dataEles)
                {
                    decimal orderId = 0;
                    decimal quantity = 0;
                    string exeDeptId = "";
                    decimal orderMainId = -1;
                    // The default of 100 is used only if the element carries `SelfBurdenRatio`;
                    // otherwise the ratio is computed from the patient's charge class below.
                    decimal SelfBurdenRatio = 100;
                    decimal RequestFormId = -1;
                    int RequestType = -1;
                    int OrderSource = 2;
                    bool IsSetselfBurdenRatio = false;

                    // `OrderId`, `Quantity` and `ExeDeptId` are required: a missing element throws
                    // on `.Value` and a non-numeric value throws on parse, both ending in the
                    // outer catch.
                    orderId = decimal.Parse(ele.Element("OrderId").Value);
                    quantity = decimal.Parse(ele.Element("Quantity").Value);
                    exeDeptId = ele.Element("ExeDeptId").Value;
                    if (ele.Element("OrderMainId") != null)
                    {
                        orderMainId = decimal.Parse(ele.Element("OrderMainId").Value);
                    }
                    if (ele.Element("SelfBurdenRatio") != null)
                    {
                        SelfBurdenRatio = decimal.Parse(ele.Element("SelfBurdenRatio").Value);
                        IsSetselfBurdenRatio = true;
                    }
                    if (ele.Element("OrderSource") != null)
                    {
                        OrderSource = Convert.ToInt32(ele.Element("OrderSource").Value);
                    }
                    if (ele.Element("RequestFormId") != null)
                    {
                        RequestFormId = Convert.ToDecimal(ele.Element("RequestFormId").Value);
                    }
                    if (ele.Element("RequestType") != null)
                    {
                        RequestType = Convert.ToInt32(ele.Element("RequestType").Value);
                    }
                    if (ele.Element("Memo") != null)
                    {
                        Memo = ele.Element("Memo").Value;
                    }

                    //获取门诊病人模型
                    ZYHISBLLComm.Out.AbstractOutPatBL _FaceOutPat = new OutPatBL(hisDataObj);
                    // The patient is reloaded for each item; a missing patient aborts the whole
                    // batch, including items already built.
                    OutPAT _OutPAT = _FaceOutPat.GetSingleOutPATById(OutPatId);
                    if (_OutPAT == null)
                    {
                        throw new Exception("获取病人信息失败！");
                    }

                    //获取当前服务器时间
                    DateTime dt = hisDataObj.DateTimeNow;
                    decimal _OrderId = Convert.ToDecimal(orderId);
                    DictOrders _DictOrders = _FaceDictOrders.GetDictOrders(_OrderId);

                    //添加医嘱
                    DataSet _SearchDS = _FaceChargePrice.SelectChargePriceByOrderId(orderId);
                    // An order with no charge price rows cannot be billed, so the call fails
                    // before anything is written.
                    if (_SearchDS == null || _SearchDS.Tables[0] == null || _SearchDS.Tables[0].Rows.Count == 0)
                    {
                        throw new Exception("计价费用未对应！");
                    }
                    DataRowCollection _DrOrder = _SearchDS.Tables[0].Rows;
                    //如果执行科室为空，则取计价的执行科室，计价也无则默认为登陆的科室
                    if (exeDeptId == "")
                    {
                        // Fallback chain for the executing department: the XML value, then
                        // `EXE_DEPT_ID` of the first price row, then the doctor's department.
                        exeDeptId = _DrOrder[0]["EXE_DEPT_ID"].ToString() == "" ? hisDataObj.DeptId : _DrOrder[0]["EXE_DEPT_ID"].ToString();
                    }

                    // Items without `OrderMainId` each draw a new `OUT_ORDER_MAIN_ID` serial, so
                    // they are not grouped; items sharing a supplied id are grouped under it.
                    if (orderMainId == -1)
                    {
                        orderMainId = _FaceCreateSerial.GetNewSerial("OUT_ORDER_MAIN_ID");
                    }

                    MainOrders _MainOrders = new MainOrders();
                    _MainOrders.OrderId = orderId;
                    _MainOrders.OrderMainId = orderMainId;
                    _MainOrders.OrderName = _DictOrders.OrdersName;
                    // Each order is built as a temporary order in stored status 0 with one day and
                    // one set; `OrderStatus` only decides the pricing step at the end.
                    _MainOrders.OrderProp = 2;//临时医嘱
                    _MainOrders.OrderStatus = 0;//暂存状态
                    _MainOrders.OrderSource = OrderSource; //医生录入
                    _MainOrders.DaysCount = 1;
                    _MainOrders.PatId = OutPatId;
                    _MainOrders.Price = _DictOrders.Price;
                    _MainOrders.Quantity = quantity;
                    _MainOrders.RegisterId = RegisterId;
                    if (IsSetselfBurdenRatio)
                    {
                        _MainOrders.SelfBurdenRatio = SelfBurdenRatio;
                    }
                    else
                    {
                        ZYHISBLLComm.DICT.NetWorkingPatClassBL netWorkDictClassBL = new NetWorkingPatClassBL(hisDataObj);
                        // Without an explicit ratio, the self-pay ratio is looked up by the
                        // patient's charge class, patient id and this order id.
                        _MainOrders.SelfBurdenRatio = netWorkDictClassBL.GetChargeClassNotNetWorkSelfBurdenRatioCure(_OutPAT.ChargeClassId, 1, _OutPAT.OutPatId, 2, _MainOrders.OrderId.ToString());
                    }
                    _MainOrders.SkinTest = -1;
                    _MainOrders.Spec = "";
                    _MainOrders.Speed = 0;
                    _MainOrders.SpeedText = "";
                    _MainOrders.Unit = "";
                    // Amount is the dictionary unit price times the requested quantity, e.g. 35 ×
                    // 2 = 70.
                    _MainOrders.Amount = _MainOrders.Price * _MainOrders.Quantity;
                    _MainOrders.BillDeptId = hisDataObj.DeptId;
                    _MainOrders.CardId = CardId;
                    _MainOrders.ChargeClassId = _OutPAT.ChargeClassId;
                    _MainOrders.ChargeType = _DictOrders.OrderType;
                    _MainOrders.CreateTime = dt;
                    _MainOrders.DocSysId = hisDataObj.UserSysId;
                    _MainOrders.DoseUnit = "";
                    _MainOrders.ExeDeptId = exeDeptId;
                    _MainOrders.ExeSysId = "";
                    _MainOrders.HospitalId = hisDataObj.HospitalId;
                    _MainOrders.IsInvalid = false;
                    _MainOrders.Memo = Memo;
                    _MainOrders.StopTime = dt;
                    _MainOrders.StopDocId = "";
                    _MainOrders.StopDeptId = "";

                    //暂时不用的api字段：
                    _MainOrders.DrugProduceId = 0;
                    _MainOrders.DrugSelectType = 0;
                    _MainOrders.SetCount = 1;
                    _MainOrders.UsagesForHerbalId = 0;
                    _MainOrders.RecipeId = -1; //无处方 处方执行日期为空
                    _MainOrders.Dose = 0;
                    _MainOrders.UsageId = -1;
                    _MainOrders.FrequencyId = -1;
                    _MainOrders.SkinTestTypeId = -1;
                    //------------------------------------------------
                    _MainOrders.SignDeptId = hisDataObj.DeptId;
                    _MainOrders.SignSysId = hisDataObj.UserSysId;
                    _MainOrders.SignTime = dt;

                    //执行时间
                    _MainOrders.ExeTime = dt;   //由于直接签名执行，没有获取签名时间，暂时使用"医嘱录入时间作为医嘱执行时间"

                    // Draws from the `OUT_ORDER_ID` sequence, which also supplies the charge row
                    // ids below.
                    decimal _MainOrderId = _FaceCreateSerial.GetNewSerial("OUT_ORDER_ID");
                    decimal _MainOrderNo = (decimal)_MainOrdersDAL.SelectMaxMainOrderNo(OutPatId, CardId);
                    // No rows are inserted until after the loop, so the database maximum is the
                    // same for every item and the list count keeps the numbers apart: with a
                    // maximum of 5, the first item gets 6 and the second 7.
                    _MainOrderNo += 1 + _MainOrdersList.Count;
                    _MainOrders.MainOrderId = _MainOrderId;
                    _MainOrders.MainOrderNo = _MainOrderNo;
                    _MainOrders.DocRegisterId = DocRegisterId;
                    //检验外部系统医嘱属性
                    _MainOrders.RequestFormId = RequestFormId; //申请单ID
                    _MainOrders.RequestType = RequestType; //申请单类型
                    _MainOrders.Id1 = RequestType; //检查类型
                    _MainOrders.Col1 = RequestFormId.ToString(); //检查ID
                    _MainOrdersList.Add(_MainOrders);
                }
                //开始提交门诊医生医嘱表
                ParamMainOrders _ParamMainOrders = new ParamMainOrders();
                _ParamMainOrders.MainOrdersList = _MainOrdersList;
                _ParamMainOrders.SpecialType = 0;
                _ParamMainOrders.PatId = OutPatId;
                _ParamMainOrders.PrescriptionType = "医疗医嘱";
                _ParamMainOrders.Diagnose = new Dictionary<decimal, string>();
                _ParamMainOrders.CardId = CardId;
                _ParamMainOrders.PrescriptionMemo = "";
                // Time of day is dropped, keeping only today's server date.
                _ParamMainOrders.SufferData = Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd"));
                _ParamMainOrders.PrintCount = 1;
                _ParamMainOrders.SymptomId = -1;
                _ParamMainOrders.SymptomName = string.Empty;
                //如果有诊断
                decimal key = 0;
                if (DiagnosisInfoStr != "")
                {
                    // Each "id_name" entry becomes a dictionary pair keyed by id; repeated ids are
                    // skipped except id 0, whose names are joined with spaces, e.g. "0_A,0_B"
                    // gives {0: "A B"}.
                    string[] _Diagnosis = DiagnosisInfoStr.Split(',');
                    for (int i = 0; i < _Diagnosis.Length; i++)
                    {
                        string _DiagnoseId = _Diagnosis[i].Split('_')[0].ToString();
                        string _DiagnoseName = _Diagnosis[i].Split('_')[1].ToString();
                        key = Convert.ToDecimal(_DiagnoseId);
                        if (!_ParamMainOrders.Diagnose.ContainsKey(key))
                        {
                            _ParamMainOrders.Diagnose.Add(key, _DiagnoseName);
                        }
                        else if (key == 0)
                        {
                            _ParamMainOrders.Diagnose[key] = _ParamMainOrders.Diagnose[key] + " " + _DiagnoseName;
                        }
                    }

                    ZYHISBLLComm.FaceOutPrescription _FaceOutPrescription = new ZYHISBLLComm.FaceOutPrescription(transfer, hisDataObj);

                    // `SaveType` 1 is set only on this path; with no diagnosis the header keeps
                    // its default.
                    _ParamMainOrders.SaveType = 1;
                    //处理诊断
                    try
                    {
                        // A diagnosis failure rolls back and returns at once with a fixed message;
                        // the exception itself is not logged.
                        _FaceOutPrescription.ProcessDiagnose(_ParamMainOrders);
                    }
                    catch (Exception)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        ErrorMessage = "写入诊断表失败！";
                        return getReturnXmlStr("0", "-1", ErrorMessage, "");
                    }
                }
                //写入医嘱表-门诊医生医嘱表
                ZYHISBLLComm.Out.AbstractOutPrescription _FaceOutPrescriptionBL = new ZYHISBLLComm.Out.OutPrescriptionBL(transfer, hisDataObj);
                // The returned value identifies the prescription and is passed to the
                // registration, pre-sign and sign steps that follow.
                ReturnValue = _FaceOutPrescriptionBL.AddOutPrescriptionInfo(_ParamMainOrders);

                foreach (MainOrders _MainOrders in _MainOrdersList)
                {
                    // Main orders are inserted one by one after the prescription header; the first
                    // failed insert rolls back everything done so far.
                    isSuccess = _MainOrdersDAL.InsertMainOrder(_MainOrders);

                    if (isSuccess == false)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        ErrorMessage = "写入门诊主医嘱表（医生医嘱表）失败！";
                        return getReturnXmlStr("0", "-1", ErrorMessage, "");
                    }
                }

                //写入费用表
                IList<OutOrders> _OutOrdersList = new List<OutOrders>();

                AbstractOutOrderBL _FaceOutOrders = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj);
                // Charge rows are derived from the same main order list, so they follow the same
                // items in the same order.
                _OutOrdersList = _FaceOutOrders.CreateOutOrdersModelForAddOutOrdersByMainOrders(_ParamMainOrders.MainOrdersList);

                IOutOrderDAL _OutOrdersDAL = base.GetDALInstance<ZYHISDAL.Order.IOutOrderDAL>(transfer);
                decimal _OutOrderNo = 0;
                // Charge numbers continue from the patient card's current maximum and go up by one
                // per row, e.g. maximum 8 gives 9, 10, ...
                _OutOrderNo = (decimal)_OutOrdersDAL.SelectMaxOutOrderNo(OutPatId, CardId);

                foreach (OutOrders _OutOrders in _OutOrdersList)
                {
                    _OutOrders.OutOrderId = _FaceCreateSerial.GetNewSerial("OUT_ORDER_ID");
                    _OutOrderNo += 1;
                    _OutOrders.OutOrderNo = _OutOrderNo;
                    _OutOrders.SkinTest = -1;
                    _OutOrders.IsVerifyBack = false;
                    _OutOrders.InputDeptId = hisDataObj.DeptId;
                    isSuccess = _OutOrdersDAL.InsertOutOrders(_OutOrders);
                    if (isSuccess == false)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        ErrorMessage = "写入医嘱表（费用表）失败！";
                        return getReturnXmlStr("0", "-1", ErrorMessage, "");
                    }
                }

                //保存门诊处方签名执行结果
                try
                {
                    // An exception whose message contains the held-deposit text is ignored and the
                    // flow continues; any other exception goes to the outer catch.
                    _FaceOutPrescriptionBL.ProcessRegisterInfo(_ParamMainOrders, ReturnValue);
                }
                catch (Exception ex)
                {
                    if (!ex.Message.Contains("该患者已交暂扣款"))
                    {
                        throw ex;
                    }
                }

                //如果状态是"已计价"的话需要做计价和审核
                if (OrderStatus == 1)
                {
                    //处理 计费审核前事件
                    string[] RetValues = new string[2];
                    ParamOutOrderChargeTemp _ParamOutOrderChargeTemp = new ParamOutOrderChargeTemp();
                    _FaceOutPrescriptionBL.ProcessSpBeforeSign(OutPatId, ReturnValue, ref RetValues);
                    //审核计费
                    string _Message = "";
                    List<decimal> IL = new List<decimal>();
                    _FaceOutPrescriptionBL.PrescriptionSign(OutPatId, RegisterId, ReturnValue, _ParamMainOrders.PrescriptionType, ref _Message, CheckFee, DocRegisterId, CommitData, ref IL, "0", "0", false);
                }

                // Runs only after every insert and step above has succeeded; any failure path
                // exits before it.
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                // Any exception not handled above rolls back the transfer, logs the error and
                // leaves `ErrorMessage` set, which makes the result a failure.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                ErrorMessage = ex.Message;
                ErrorLog.AddErrorLog("MedicalCommunity.svc", ex, "MedicalCommunity.cs>LabOutOrderForOrderDictsMcu");
            }

            // Success depends only on `ErrorMessage` being empty: on success the prescription
            // return value is sent back, otherwise "-1" with the message.
            IsSuccess = ErrorMessage == "" ? "1" : "0";
            RetValue = ErrorMessage == "" ? ReturnValue : "-1";
            return getReturnXmlStr(IsSuccess, RetValue, ErrorMessage, "");
        }
    }
}
