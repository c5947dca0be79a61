/*
 * Looks up chargeable order items for a lab client, and applies lab refunds with optional
 * re-billing, on the shared LabBll state. QueryOutOrders parses an XML request and resolves the
 * operator, department and outpatient. For each comma-separated input code it queries items
 * through one of two search paths, chosen by department class and BusiCode, and maps every result
 * row to a Data element. LABInRefundAndInCharge loads an inpatient's bill records for the given
 * order ids and writes one refund record per bill row. When the refund status is PharmacyPass or
 * CanCancelCharge, it also posts negative bills and re-bills the charge orders, all within one
 * Transfer transaction. Both methods fill hisDataObj with user, department and hospital before
 * building the BL objects that take it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ZYHISBLLComm;
using ZYHISBLLComm.ChargeFee;
using ZYHISBLLComm.COMM;
using ZYHISBLLComm.Interface;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.Out;
using ZYHISBLLZYGL.OutHosFeeConfirm;
using ZYHISDAL;
using ZYHISDAL.Charge;
using ZYHISDAL.COMM;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYHISModel.Order;
using ZYHISModel.OutHosFeeConfirm;
using ZYHISModel.OutHosRemind;
using ZYHISModel.PatXTForLab;
using ZYHISModel.Pharmacy;
using ZYUtilTools;

namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        #region 查询医嘱接口相关

        /// <summary>
        ///     查询医嘱接口相关
        /// </summary>
        /// <param name="inVal">输入参数</param>
        /// <returns>xml字符串</returns>
        internal XElement[] QueryOutOrders(string inVal)
        {
            //验证基本信息
            if (string.IsNullOrEmpty(inVal))
            {
                // Null or empty input is rejected with an ArgumentException naming inVal, before
                // XDocument.Parse ever runs.
                throw new ArgumentException("参数inVal不能为空", "inVal");
            }

            // Only direct children of the root are read below (UserSysId, InputCode, BusiCode,
            // OutPatId), and a missing element is read as the empty string rather than null.
            var inValXml = XDocument.Parse(inVal).Root;

            // A new HISDataObj stamped with the local clock replaces any earlier one, unlike the
            // refund method below, which reuses an existing object and takes database time.
            hisDataObj = new HISDataObj(DateTime.Now);

            //操作人ID
            var userSysId = inValXml.Element("UserSysId") == null ? "" : inValXml.Element("UserSysId").Value;

            // The operator is mandatory because their department decides both the search path and
            // the department filters used below.
            if (string.IsNullOrEmpty(userSysId))
            {
                throw new Exception("UserSysId不能为空");
            }

            hisDataObj.UserSysId = userSysId;

            //查询操作员具体信息
            ISystemUserBL userBLL = new SystemUserBL(hisDataObj);
            // The user record supplies the department, hospital and user model that later BL
            // objects receive through hisDataObj; an unknown id stops the query.
            SystemUser user = userBLL.GetSystemUserById(userSysId);
            if (user == null)
            {
                throw new Exception("根据UserSysId未找到用户");
            }

            //部门id
            var deptId = user.DeptId;
            hisDataObj.DeptId = user.DeptId;
            hisDataObj.HospitalId = user.HospitalId;
            hisDataObj.SystemUser = user;

            //条码
            string strInputCode = inValXml.Element("InputCode") == null ? "" : inValXml.Element("InputCode").Value;
            // Split keeps empty entries, so an absent InputCode yields one empty code and a
            // trailing comma adds another; each entry runs its own search, e.g. "ab,cd" runs two
            // searches.
            var inputCodeArr = strInputCode.Split(',');

            //pc还是app
            DepartmentBL deptBll = new DepartmentBL(hisDataObj);
            // The department is used straight away, so deptId must match an existing department.
            // Class 10 sends every code through FaceChargeComm; any other class goes through
            // OrderChargeSelectBL.
            var dept = deptBll.GetDepartmentById(deptId);
            //部门类型
            var isApp = dept.DeptClassId == 10;


            //业务类型
            var busiCode = inValXml.Element("BusiCode") == null ? "" : inValXml.Element("BusiCode").Value;

            //门诊号
            decimal outPatId = 0;
            // OutPatId must parse as a decimal; a missing element parses the empty string, so a
            // missing id and a value such as "12a" both throw the format error.
            if (!decimal.TryParse(inValXml.Element("OutPatId") == null ? "" : inValXml.Element("OutPatId").Value,
                    out outPatId))
            {
                throw new Exception("OutPatId格式错误");
            }

            //查询医嘱所属系统计费类型
            var outPatBll = new OutPatBL(hisDataObj);
            // The second argument is fixed at 0; the patient's ChargeClassId becomes the billing
            // class passed to every item search in the loop.
            var outPat = outPatBll.GetOutPat(outPatId, 0);
            if (outPat == null)
            {
                throw new Exception("未找到该患者");
            }
            var chargeClassId = outPat.ChargeClassId;

            // Results from all input codes are collected in input order, and items found by more
            // than one code appear once per code.
            var lstWebOrders = new List<XElement>();

            //循环医嘱表
            foreach (var inputCode in inputCodeArr)
            {
                //收费商品列表
                DataSet ds = null;
                // BusiCode means different things on the two paths: here 1 is the ward search and
                // 2 the outpatient search, while below 1 and 2 choose the pharmacy and
                // prescription filters; any other value throws on either path.
                if (isApp)
                {
                    FaceChargeComm faceChargeComm = new FaceChargeComm(hisDataObj);
                    switch (busiCode)
                    {
                        //住院
                        case "1":
                            // Ward search: source "0" and false are passed positionally, alongside
                            // the department and the patient's billing class.
                            ds = faceChargeComm.GetOrdersInfoByInputCodeForXYGZZ(inputCode, NurseChargeType.WARD,
                                deptId, "0", chargeClassId, false
                                );
                            break;
                        //门诊
                        case "2":
                            // The outpatient search takes a parameter object; isXy and
                            // sortNoPharmacySource are the fixed values given in the inline notes.
                            var ps = new ParamSelectOrder();
                            ps.inputCode = inputCode;
                            ps.chargeClassId = chargeClassId;
                            ps.source = "0";
                            ps.nurseChargeType = NurseChargeType.OUT;
                            ps.deptId = deptId;
                            ps.isXy = true; //固定传true
                            ps.sortNoPharmacySource = 2; //固定传2                        
                            ds = faceChargeComm.GetOrdersInfoByInputCodeForDoc(ps);
                            break;
                        default:
                            throw new Exception("BusiCode错误");
                    }
                }
                else
                {
                    //调用程序上的上面逻辑
                    var paOrderSelect = new ParamDocOrderSelect();
                    paOrderSelect.InputCode = inputCode;
                    paOrderSelect.SelectOrderModule = 2; //固定传2 门诊选项目界面
                    // When MZYSZItemSelect is "1", a leading % wildcard is added, e.g. "ab"
                    // becomes "%ab"; otherwise the code is passed unchanged.
                    if (ConfigIn.GetConfigValueForValue("SelectOrderSetting", "MZYSZItemSelect") == "1")
                    {
                        paOrderSelect.InputCode = "%" + paOrderSelect.InputCode;
                    }


                    paOrderSelect.ChargeClassId = chargeClassId;
                    paOrderSelect.Source = "0"; //固定传0
                    paOrderSelect.DeptId = deptId;
                    paOrderSelect.SortNoPharmacySource = 2; //原系统传2
                    paOrderSelect.ChargeTypeOrOrderClass = -1; //为了速度，加这个条件！			

                    #region 固定写死的内容

                    paOrderSelect.IsXy = false; //门诊选项目界面固定传false

                    #endregion

                    #region 集团化医院配置

                    // The group-hospital flag is on only when GroupHospitalConfig/IsOpen is "1"
                    // and that section's MZYSZItemSelect is also exactly "1". An empty value falls
                    // back to "0".
                    string strIsInGroupHosCheck = "0";
                    string configGroupHosIsOpen = ConfigIn.GetConfigValueForValue("GroupHospitalConfig", "IsOpen");
                    if (configGroupHosIsOpen == "1")
                    {
                        strIsInGroupHosCheck = ConfigIn.GetConfigValueForValue("GroupHospitalConfig",
                            "MZYSZItemSelect");
                    }

                    if (strIsInGroupHosCheck == "")
                    {
                        strIsInGroupHosCheck = "0";
                    }

                    paOrderSelect.IsOpenGroupHospital = (strIsInGroupHosCheck == "1");

                    #endregion

                    var orderChargeSelectBll = new OrderChargeSelectBL(hisDataObj);
                    //选了业务类型
                    switch (busiCode)
                    {
                        //药房
                        case "1":

                            #region 药房显示的一定是药品且对应药房中心储存的数据

                            // Pharmacy mode keeps drugs and herbals only, limited to a pharmacy id
                            // list that is resolved by the fallback chain below.
                            paOrderSelect.OrderProperty = OrderPropertyEnum.DrugAndHerbal;
                            var deptVsPharmacyBll = new DeptVsPharmacyBL(hisDataObj);
                            var deptBll2 = new DepartmentBL(hisDataObj);
                            string strUserSysDefaultPharmacyConfig =
                                ConfigIn.GetConfigValueForValue("UserSysDefaultPharmacyConfig",
                                    "MZYSZDefaultPharmacyConfig");
                            string pharmacyIdStrOfSys = "";
                            // Priority order: the user's DefaultPharmacyId when
                            // UserSysDefaultPharmacyConfig is "1" and an extended record exists;
                            // then GetPharmacyByDeptIdOrWardId with 2; then
                            // GetOutDeptPharmacyDepts. Each fallback runs only when the previous
                            // result is exactly the empty string.
                            if (strUserSysDefaultPharmacyConfig == "1")
                            {
                                FaceUserComm faceUserComm = new FaceUserComm(hisDataObj);
                                SystemUserExtended systemUserEx = faceUserComm.GetOneUserSysExtendedByUserSysId(userSysId);
                                if (systemUserEx != null)
                                {
                                    pharmacyIdStrOfSys = systemUserEx.DefaultPharmacyId;
                                }
                            }

                            if (pharmacyIdStrOfSys == "")
                            {
                                pharmacyIdStrOfSys =
                                    deptVsPharmacyBll.GetPharmacyByDeptIdOrWardId(hisDataObj.DeptId, 2);
                                if (pharmacyIdStrOfSys == "")
                                {
                                    pharmacyIdStrOfSys = deptBll2.GetOutDeptPharmacyDepts(hisDataObj.DeptId);
                                }
                            }

                            //加单引号
                            pharmacyIdStrOfSys =
                                StringHelper.GetStrJoinSingleQuotesFromStr(pharmacyIdStrOfSys, ',');
                            paOrderSelect.PharmacyIdStr = pharmacyIdStrOfSys;

                            #endregion

                            break;
                        //处方
                        case "2":

                            #region 取数目中门诊处方医嘱表的医嘱

                            // Prescription mode: results are limited to order ids linked to this
                            // department in the outpatient prescription table.
                            paOrderSelect.OrderProperty = OrderPropertyEnum.OutDrug; //处方表存储的都是药品

                            IOutPrescriptionInfoDAL outPrescriptionDal =
                                ClassBuilder.GetInstance().GetClass<IOutPrescriptionInfoDAL>();
                            // A null DataSet leaves the id list empty; otherwise every row of its
                            // first table contributes one id.
                            DataSet outPreInfo = outPrescriptionDal.SelectVsOrderIdByDeptId(hisDataObj.HospitalId, deptId);
                            string strOrderIds = "";
                            if (outPreInfo != null)
                            {
                                foreach (DataRow dr in outPreInfo.Tables[0].Rows)
                                {
                                    // Builds a quoted list with a trailing comma, e.g. rows 5 and
                                    // 7 give '5','7',; a DBNull ORDER_ID turns into the empty
                                    // string and adds ''.
                                    strOrderIds += "'" + dr["ORDER_ID"]?.ToString() + "',";
                                }
                            }

                            if (strOrderIds != "")
                            {
                                // Removes only the final comma added by the loop; the guard skips
                                // this when no row was found, so Substring never gets a negative
                                // length.
                                strOrderIds = strOrderIds.Substring(0, strOrderIds.Length - 1);
                            }


                            paOrderSelect.OrderVsDeptOrderIdStr = strOrderIds;

                            #endregion

                            break;
                        default:
                            throw new Exception("BusiCode错误");
                    }


                    // Both BusiCode branches reach this single query, because unknown codes have
                    // already thrown inside the switch.
                    ds = orderChargeSelectBll.GetOrdersInfoForMzysz(paOrderSelect);
                }

                // Each row of the first table becomes one Data element whose children copy columns
                // by name; a missing column throws, so both search paths must return all seventeen
                // columns read here.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    var item = new XElement("Data");

                    // QueryStr records which input code produced the row, so a caller that sent
                    // several codes can group the merged results.
                    item.Add(new XElement("QueryStr", inputCode));
                    item.Add(new XElement("Id", dr["ID"].ToString()));
                    item.Add(new XElement("Name", dr["NAME"].ToString()));
                    item.Add(new XElement("Price", dr["PRICE"].ToString()));
                    item.Add(new XElement("Unit", dr["UNIT"].ToString()));
                    item.Add(new XElement("Spec", dr["SPEC"].ToString()));
                    // Element names such as StockVirltual and ProducAreaName are part of the XML
                    // returned to callers as written; renaming one changes the output.
                    item.Add(new XElement("StockVirltual", dr["STOCK_VIRTUAL"].ToString()));
                    item.Add(new XElement("DeptName", dr["DeptName"].ToString()));
                    item.Add(new XElement("DoseUnitName", dr["DOSE_UNIT_NAME"].ToString()));
                    item.Add(new XElement("ProducAreaName", dr["PRODUC_AREA_NAME"].ToString()));
                    item.Add(new XElement("InputCode", dr["INPUT_CODE"].ToString()));
                    item.Add(new XElement("DrugProduceId", dr["DRUG_PRODUCE_ID"].ToString()));
                    item.Add(new XElement("SelfBurdenRatio", dr["SELF_BURDEN_RATIO"].ToString()));
                    item.Add(new XElement("ChargeType", dr["CHARGE_TYPE"].ToString()));
                    item.Add(new XElement("ExeDeptId", dr["EXE_DEPT_ID"].ToString()));
                    item.Add(new XElement("AmountPerPackage", dr["AMOUNT_PER_PACKAGE"].ToString()));
                    item.Add(new XElement("DosePerUnit", dr["DOSE_PER_UNIT"].ToString()));
                    item.Add(new XElement("DrugId", dr["DRUG_ID"].ToString()));


                    lstWebOrders.Add(item);
                }
            }

            return lstWebOrders.ToArray();
        }

        #endregion


        /// <summary>
        /// 检验项目退费方法
        /// </summary>
        /// <param name="PatInHosId">病人住院流水号</param>
        /// <param name="InOrderIdStr">正式医嘱表编号串</param>
        /// <param name="UserSysId">登录用户系统ID</param>
        /// <param name="InValue">UI传入的参数xml</param>
        /// <returns>1成功；0失败</returns>
        public string LABInRefundAndInCharge(decimal PatInHosId,string InOrderIdStr, string UserSysId, string InValue)
        {
            // Early failures return getReturnXmlStr with "0". The normal exit uses
            // getReturnXmlStrDetail, where Status becomes "1" only if ErrReason is still empty.
            string Status = "0";
            string ErrReason = "";
            string rowId = "";
            int status;
            string isReturnDetail = "";
            string ReturnDetail = "";
            // IsLimitPrepay defaults to "0" when the XML omits it, which turns the prepay check
            // off.
            string isLimitPrepay = "0";
            try
            {
                #region  创建数据库事务对象

                Boolean result = false;
                // An existing hisDataObj is reused, with its user, department and hospital
                // overwritten; otherwise one is created with database time, whose date is later
                // stored as the apply and affirm dates.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser systemuser = GetSysUser(UserSysId);
                if (systemuser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                // A user who is found but whose account has been invalidated is still rejected.
                if (systemuser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.DeptId = systemuser.DeptId;
                hisDataObj.HospitalId = systemuser.HospitalId;
                #endregion

                #region 获取UI传入的参数IsReturnDetail

                XmlDocument xmlDc = new XmlDocument();
                // With XmlResolver set to null, DTDs and external entities inside InValue are not
                // resolved while loading.
                xmlDc.XmlResolver = null;
                xmlDc.LoadXml(InValue);
                // RefundStatus is read under data and parsed as an int, so a value that is not an
                // integer throws into the outer catch; this status later decides whether bills are
                // reversed.
                status = int.Parse(GetXmlNodeValue(xmlDc, "data", "RefundStatus"));
                // Optional flags are read only when their node exists under data; otherwise the
                // defaults above remain.
                if (GetXmlNode(xmlDc, "data", "IsReturnDetail") != null)
                {
                    isReturnDetail = GetXmlNodeValue(xmlDc, "data", "IsReturnDetail");
                }
                if (GetXmlNode(xmlDc, "data", "IsLimitPrepay") != null)
                {
                    isLimitPrepay = GetXmlNodeValue(xmlDc, "data", "IsLimitPrepay");
                }
                #endregion

                #region 初步合法性验证

                InPatsBL inpatbll = new InPatsBL(hisDataObj);
                // A fresh Transfer is shared by the Face*, charge and order objects built with it
                // below, so their writes are committed together by ExecuteAll or undone by
                // RollbackTran.
                transfer = new Transfer();
                FacePatComm facePatComm = new FacePatComm(transfer, hisDataObj);
                PatInHospital patInHospital = inpatbll.GetPatInHospital(PatInHosId);
                if (patInHospital == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                // A patient flagged for middle settlement is refused before the order id string is
                // even checked.
                if (patInHospital.FlagCanMiddleSettle)
                {
                    throw new Exception("该患者已申请中间结算,暂不允许申请退费！");
                }
                if (string.IsNullOrEmpty(InOrderIdStr))
                {
                    throw new Exception("正式医嘱表编号不能为空！");
                }
                #endregion
                #region 取选中退费的医嘱费用

                FaceChargeComm facechargecomm = new FaceChargeComm(transfer, hisDataObj);
                // One refund record is built for each bill row returned here, so an empty result
                // ends with the no-fee error before any write.
                DataSet ds = facechargecomm.GetInBillRecordsToRefund(PatInHosId, InOrderIdStr);
                if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count <= 0)
                {
                    throw new Exception("没有要退的费用！");
                }

                #endregion
                // Any exception after this point rolls back the Transfer and is rethrown; the
                // outer catch then turns its message into ErrReason.
                try
                {
                    #region 预出院也取消药品赠送费用过程 如果配置过啦 则进行判断


                    // With IsCanCancel at "0", a patient whose PatStatus lies strictly between
                    // 2000 and 3000 is blocked. If LimitChargeClassId lists ids, the block applies
                    // only to those charge classes; e.g. "3,5" blocks class 5 but not class 4.
                    string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree",
                        "LimitChargeClassId");
                    if (IsCanCancel == "0")
                    {
                        bool isCheckPreOutHos = false;
                        if (patInHospital.PatStatus > 2000 && patInHospital.PatStatus < 3000)
                        {
                            if (LimitChargeClassId != "")
                            {
                                string[] strArrTemp = LimitChargeClassId.Split(',');
                                if (strArrTemp.Length > 0)
                                {
                                    foreach (string str in strArrTemp)
                                    {
                                        if (str == patInHospital.ChargeClassId.ToString())
                                        {
                                            isCheckPreOutHos = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                isCheckPreOutHos = true;
                            }
                        }
                        if (isCheckPreOutHos)
                        {
                            string IsChangeReqOutHospitalText = ConfigHsz.GetConfigValueForValue(
                                "ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // The wording depends on IsChangeReqOutHospitalText: "1" picks the
                            // discharge text, any other value the booked-discharge text.
                            string outHospitalText = IsChangeReqOutHospitalText == "1" ? "出院" : "预约出院";
                            throw new Exception("病人已" + outHospitalText + "，不能进行操作！");
                        }
                    }

                    #endregion
                    #region 处理退费记录表数据
                   
                    ICreateSerial createSerialDAL = GetDALInstance<ICreateSerial>(transfer);
                    List<InRefundRecord> IsList = new List<InRefundRecord>();
                    IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>(transfer);
                    IChargeBL chargeBll = ChargeClassFactoryBL.GetIChargeBL(transfer, hisDataObj);
                    IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(transfer);
                    IDispenseDAL iDispenseDAL = GetDALInstance<IDispenseDAL>(transfer);
                    FaceChargeComm FeceChargeComm = new FaceChargeComm(transfer, hisDataObj);
                    AbstractInOrderBL inOrderBLL = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);

                    FaceLimitCharge FaceLimitCharge = new FaceLimitCharge(transfer, hisDataObj);
                    //取病人费用段限金额在院时流程是否使用新的取病人费用金额方法
                    string IsCheckSameChildItemForBill = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree",
                        "IsCheckSameChildItemForBill");
                    
                    // IsAddInBillRecord falls back to "0" when unset, and "0" is the only value
                    // that re-bills charge orders after a reversal.
                    string IsAddInBillRecord = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord")=="" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                    string IsAffirmVerifyCure = ConfigHsz.GetConfigValueForValue("ChargeBack", "IsAffirmVerifyCure");
                    bool FlagVerify = true;
                    // IsAffirmVerifyCure is read as a hyphenated pair and only its second part
                    // matters: "x-1" makes FlagVerify false and any other second part true. An
                    // empty setting keeps true, and a non-empty value must contain a hyphen or
                    // indexing throws.
                    if (IsAffirmVerifyCure != "")
                    {
                        FlagVerify = IsAffirmVerifyCure.Split('-')[1] == "1" ? false : true;
                    }

                    // The first pass only builds records in memory, so a DBNull in a numeric
                    // column throws during conversion before anything is inserted.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        InRefundRecord inRefundRecord = new InRefundRecord();
                        inRefundRecord.InPatId = patInHospital.InPatId;
                        inRefundRecord.PatInHosId = patInHospital.PatInHosId;
                        inRefundRecord.WardId = patInHospital.PatWardId;
                        inRefundRecord.Quantity = Convert.ToDecimal(dr["QUANTITY"]);
                        inRefundRecord.ChargePriceId = Convert.ToDecimal(dr["CHARGE_PRICE_ID"]);
                        // Every record is a nurse application confirmed by negative charge, with
                        // exec-dept confirmation 1; RefundStatus carries the status parsed from
                        // the UI.
                        inRefundRecord.RefundType = (int)InRefundRecord.RefundTypeEnum.NurseApp;
                        inRefundRecord.RefundSureType = (int)InRefundRecord.RefundSureTypeEnum.NegativeCharge;
                        inRefundRecord.RefundExecdeptsure = 1;
                        inRefundRecord.RefundStatus = status;
                        inRefundRecord.ChargeUnit = Convert.ToInt32(dr["CHARGE_UNIT"]);
                        inRefundRecord.ExecDeptId = dr["EXEC_DEPT_ID"].ToString();
                        inRefundRecord.InBillId = Convert.ToDecimal(dr["IN_BILL_ID"]);
                        inRefundRecord.DocId = dr["ORDER_DOC_ID"].ToString();
                        inRefundRecord.NurseDeptId = dr["NURSE_DEPT_ID"].ToString();
                        // The caller is stored as the nurse, and the apply, affirm and exec-affirm
                        // times all take the date part of hisDataObj's time, with both affirm ids
                        // left empty.
                        inRefundRecord.NurseId = UserSysId;
                        inRefundRecord.ApplyTime = hisDataObj.DateTimeNow.Date;
                        inRefundRecord.Price = Convert.ToDecimal(dr["PRICE"]);
                        inRefundRecord.Amount = Convert.ToDecimal(dr["AMOUNT"]);
                        inRefundRecord.GetAmount = Convert.ToDecimal(dr["GET_AMOUNT"]);
                        inRefundRecord.PreferAmount = Convert.ToDecimal(dr["PREFER_AMOUNT"]);
                        inRefundRecord.HospitalId = hisDataObj.HospitalId;
                        inRefundRecord.AffirmId = "";
                        inRefundRecord.AffirmTime = hisDataObj.DateTimeNow.Date;
                        inRefundRecord.ExecAffirmId = "";
                        inRefundRecord.ExecAffirmTime = hisDataObj.DateTimeNow.Date;
                        inRefundRecord.ChargePriceName = dr["CHARGE_PRICE_NAME"].ToString();
                        inRefundRecord.ChargeUnitName = "";
                        inRefundRecord.Spec = dr["SPEC"].ToString();
                        inRefundRecord.DispenseDetailId = 0;
                        inRefundRecord.FlagVerify = FlagVerify;
                        IsList.Add(inRefundRecord);
                    }

                    // In the second pass each record gets a new serial from IN_REFUND_RECORD and
                    // is inserted. For PharmacyPass or CanCancelCharge it is reversed at once; the
                    // first failure rolls back everything already done in the Transfer.
                    foreach (InRefundRecord inRefundRecord in IsList)
                    {
                        decimal reaundid = createSerialDAL.GetNewSerial("IN_REFUND_RECORD");
                        inRefundRecord.RefundId = reaundid;

                        // The original quantity and money values are captured before the bill is
                        // reloaded, so the reversal can negate them.
                        decimal amount = inRefundRecord.Amount;
                        decimal quantity = inRefundRecord.Quantity;
                        decimal getamount = inRefundRecord.GetAmount;
                        decimal preferamount = inRefundRecord.PreferAmount;

                        result = backChargeDAL.InsertInRefundRecord(inRefundRecord);
                        if (result == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            ErrReason = "写入退费申请记录失败！";
                            return getReturnXmlStr("0", "", ErrReason, "");
                        }
                        if (status == (int)InRefundRecord.RefundStatusEnum.PharmacyPass ||
                            status == (int)InRefundRecord.RefundStatusEnum.CanCancelCharge)
                        {
                            List<InBillRecord> list = new List<InBillRecord>();

                            DateTime dt = hisDataObj.DateTimeNow;
                            InBillRecord record = new InBillRecord();
                            decimal id = inRefundRecord.RefundId;
                            decimal inbillid = inRefundRecord.InBillId;
                            // The stored bill is reused as the reversal: both nurse ids are set to
                            // the caller, its times to now, and quantity and money fields are
                            // negated. E.g. quantity 2 and amount 30 are posted as -2 and -30,
                            // with RefundId pointing to the new refund record.
                            record = chargeBll.GetInBillRecordByInBillID(inbillid);
                            string allRefundId = "";
                            if (record != null || record.InBillId != 0)
                            {
                                record.BillNurseId = UserSysId;
                                record.ExecNurseId = UserSysId;
                                record.CreateTime = dt;
                                record.TallyTime = dt;
                                allRefundId = id.ToString();
                                record.Quantity = -quantity;
                                record.Amount = -amount;
                                record.GetAmount = -getamount;
                                record.PreferAmount = -preferamount;
                                record.RefundId = id;
                            }
                            list.Add(record);

                            // Each refund is reversed on its own, with a one-item list and its
                            // single refund id passed as allRefundId.
                            result = chargeBll.ExecTrueBackCharge(list, allRefundId, inRefundRecord.RefundStatus);
                            if (!result)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                ErrReason = "确认退费失败！";
                                return getReturnXmlStr("0", "", ErrReason, "");
                            }
                        }
                    }
                    #endregion

                    // Re-billing runs only for the two statuses that reversed bills above; any
                    // other status leaves just the refund applications, which are committed.
                    if (status == (int)InRefundRecord.RefundStatusEnum.PharmacyPass ||
                           status == (int)InRefundRecord.RefundStatusEnum.CanCancelCharge)
                    {
                        #region 开立正常计费项目的重新计算费用逻辑
                        // The InOrder rows for the same comma-separated ids feed the prepay check,
                        // the child-item pass and the bill creation below.
                        IList<InOrder> inOrderList = inOrderBLL.GetInOrderListWithLock(PatInHosId, InOrderIdStr);
                        #region  选中执行的时候对病人的费用是否充足进行判断处理
                        //取需要处理的医嘱
                        if (isLimitPrepay=="1" && patInHospital.PatInStatus ==1) 
                        {
                            // The prepay check runs only when the UI sent IsLimitPrepay "1" and
                            // the patient's PatInStatus is 1; the ids come from the same comma
                            // string.
                            IList<decimal> inOrderIdList = new List<decimal>();
                            inOrderIdList = StringHelper.GetDecimalListFromStrJoin(InOrderIdStr, ',');
                            //构造费用段限的参数
                            ParamPatCharge paramPatCharge = new ParamPatCharge();
                            paramPatCharge.PatInHosId = PatInHosId;
                            paramPatCharge.InOrderIdList = inOrderIdList;
                            paramPatCharge.OrderProperty = ZYUtilTools.OrderPropertyEnum.OutDrug;
                            paramPatCharge.IsOnlyLimitChargeThisTime = true;

                            string KeyName = "";
                            // A failed check marks every loaded order as ExecuteFail and throws.
                            // With PatPreferentialType "5" the message is the KeyName returned by
                            // the check; otherwise it is built from the patient's bed number and
                            // name.
                            if (
                                !FaceLimitCharge.CheckInPatPrepayLeftForClinical(paramPatCharge, ref KeyName))
                            {
                             
                                //需要按配置提示
                                string patPreferentialType = ConfigContent.GetConfigValue("PatPreferentialType");
                                if (patPreferentialType == "5")
                                {                              
                                    inOrderBLL.AddOrderExeFailTrack(inOrderList, Order.OrderExeStatusEnum.ExecuteFail);
                                    throw new Exception(KeyName);
                                }
                                else
                                {
                                    string patBedNoAndName = facePatComm.GetInPatBedNoAndNameByHosId(PatInHosId);
                                    inOrderBLL.AddOrderExeFailTrack(inOrderList, Order.OrderExeStatusEnum.ExecuteFail);
                                    throw new Exception("患者 " + patBedNoAndName + " 费用不足，不能执行项目！");
                                }
                            }
                        }
                        #endregion
                        IList<InBillRecord> inbillRecordList = new List<InBillRecord>();

                        //是否重计算了，用于这两个东西的是否加载！
                        IChargePriceDAL chargePriceDAL = GetDALInstance<IChargePriceDAL>(transfer);
                        #region 1.检测项目中是否有重复的子项目

                        // With IsCheckSameChildItemForBill at "1", each package (IsSuper) charge
                        // order adds child price ids not yet claimed by an earlier order in this
                        // batch. Its price becomes the total of those newly claimed children.
                        if (IsCheckSameChildItemForBill == "1")
                        {
                            try
                            {
                                // CheckSameChildChargeType limits which package charge types are
                                // expanded. Items are single numbers or inclusive ranges, e.g.
                                // "3,10-12" admits types 3, 10, 11 and 12; an empty value admits
                                // all types.
                                string CheckSameChildChargeType = ConfigHsz.GetConfigValueForValue("InterfaceChargeConfig", "CheckSameChildChargeType");
                                //取子项目,由于IChargePriceDAL的类里面没有相关方法，而添加方法需要覆盖的DLL较多，暂时用下面方法，后期经过讨论再决定如何修改。
                                IChargeGroupDAL chargeGroupDAL = GetDALInstance<IChargeGroupDAL>();

                                // Shared across all orders in the batch, so each child price id is
                                // counted only by the first order that contains it.
                                List<decimal> childItemIdList = new List<decimal>();

                                foreach (InOrder inOrder in inOrderList)
                                {
                                    //定价项目才算子项目
                                    if (inOrder.OrderProp == (int)InOrder.OrderPropType.Charge)
                                    {
                                        ChargePrice chargePrice = chargePriceDAL.SelectChargePriceById(inOrder.ChargePrice);
                                        //计价项目为套餐项目
                                        if (chargePrice != null && chargePrice.IsSuper)
                                        {
                                            //是否配置了只有部分的套餐项目才产生子项目
                                            if ( CheckSameChildChargeType != "")
                                            {
                                                //默认没有该套餐项目
                                                int isIn = 0;
                                                string[] arr = CheckSameChildChargeType.Split(',');
                                                foreach (string a in arr)
                                                {
                                                    if (a.IndexOf('-') > -1)
                                                    {
                                                        if (chargePrice.ChargeType >= Convert.ToInt32(a.Split('-')[0]) && chargePrice.ChargeType <= Convert.ToInt32(a.Split('-')[1]))
                                                        {
                                                            isIn++;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (Convert.ToInt32(a) == chargePrice.ChargeType)
                                                        {
                                                            isIn++;
                                                        }
                                                    }
                                                }
                                                //没有该套餐项目
                                                if (isIn == 0)
                                                {
                                                    continue;
                                                }
                                            }
                                          
                                            decimal totalPrice = 0;

                                            IList<ChargeGroup> chargeGroupList = chargeGroupDAL.SelectChargeGroupListByChargePriceId(inOrder.ChargePrice);

                                            if (chargeGroupList != null && chargeGroupList.Count > 0)
                                            {
                                                foreach (ChargeGroup cg in chargeGroupList)
                                                {
                                                    if (!childItemIdList.Contains(cg.ChildPriceId))
                                                    {
                                                        //UI没有取到医嘱表的套餐id属性，原因是后台没有返回，所以只能在这里赋值
                                                        childItemIdList.Add(cg.ChildPriceId);
                                                        inOrder.BillChildChargeIdList.Add(cg.ChildPriceId);

                                                        // Only newly claimed children add to the total, e.g.
                                                        // children at 5 x 2 and 3 x 1 give 13; if every
                                                        // child was already claimed, the price ends at 0.
                                                        totalPrice += (cg.ChildPrice * cg.ChildAmount);
                                                    }
                                                }

                                                // IsChangeItem is set to "1" when this order's
                                                // BillChildChargeIdList is still empty after the
                                                // loop while the shared list is not, i.e. earlier
                                                // orders claimed all its children.
                                                if (childItemIdList != null && childItemIdList.Count > 0 && inOrder.BillChildChargeIdList != null && inOrder.BillChildChargeIdList.Count == 0)
                                                {
                                                    inOrder.IsChangeItem = "1";
                                                }
                                                //-- 当有子项目时是以子项目计算
                                                inOrder.Price = totalPrice;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error in the expansion rolls back and returns a failure XML
                                // with the exception text appended, instead of reaching the outer
                                // catch.
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                ErrReason = "检测计价项目中是否有重复的子项目时失败！" + ex.Message;
                                return getReturnXmlStr("0", "", ErrReason, "");
                            }                            
                        }

                        #endregion

                        #region 2.是否执行机构频率，由于特殊的套餐中的嘱托项可能没有设置执行范围等原因
                        /*所以增加该判断，如果配置了按医嘱执行而不是按医嘱子项目执行时该段代码可以忽略，这样避免了在医嘱的同一个子项目上多个方法同时出现更新的错误
                         注：该配置与医嘱子项目的配置给了用户一致性，防止用户配置执行子项目后退药的子项目前面有方法执行过而导致出现错误的子项目。*/
                        if (IsAddInBillRecord == "0")
                        {
                            // Only charge-type orders are re-billed; their bill records come from
                            // CreateInBillRecordForExecCureOrder with "0" as the last argument.
                            IList<InOrder> inOrderListInExe = new List<InOrder>();
                            foreach (InOrder inOrder in inOrderList)
                            {
                                if (inOrder.OrderProp == (int)InOrder.OrderPropType.Charge)
                                {
                                    inOrderListInExe.Add(inOrder);
                                }
                            }
                            string HasErrReason = "";
                            inbillRecordList = inOrderBLL.CreateInBillRecordForExecCureOrder(inOrderListInExe, ref HasErrReason, "0");

                            foreach (InBillRecord inBillRecord in inbillRecordList)
                            {
                                // Each new bill is flagged with FlagExec 1 before it is written.
                                inBillRecord.InBillRecordExtendModel.FlagExec = 1;
                            }

                            // The list is passed by ref, so the detail output below serialises the
                            // list as it stands after the write.
                            result = FeceChargeComm.AddInBillRecord(ref inbillRecordList);
                            if (result == false)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                ErrReason = "写入费用记录失败！";
                                return getReturnXmlStr("0", "", ErrReason, "");
                            }
                        }

                        //返回明细数据
                        if (isReturnDetail == "1")
                        {
                            // Details are built only on request; when IsAddInBillRecord is not "0"
                            // the list is still empty.
                            ReturnDetail = getDetailsRoot(inbillRecordList);
                        }
                        #endregion
                        #endregion
                    }

                    // Commits the Transfer. This is reached only when no step returned or threw,
                    // including statuses that left the bills untouched.
                    transfer.ExecuteAll(); //事务提交
                }
                catch (Exception e)
                {
                    // Rolling back here means the outer catch only has to record the message.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw e;
                }
            }
            catch (Exception e)
            {
                ErrReason = e.Message;
                // The exception is logged under the LabBll method tag and then swallowed; the
                // caller sees it only as status "0" with ErrReason.
                ErrorLog.AddErrorLog("LABService.svc.cs", e.Message, "LabBll>LABInRefundAndInCharge");
            }
            // Success is judged only by ErrReason being empty; rowId stays empty on every path.
            Status = ErrReason == "" ? "1" : "0";
            return getReturnXmlStrDetail(Status, rowId, ErrReason, ReturnDetail);
        }       
    }

}
