/*
 * Serves lab-interface web-service calls that look up patient, order and charge-item data, and
 * that record request forms against existing orders. Each public entry point takes plain strings
 * or an XML string with a "data" node, calls the HIS business facades or DAL objects, and passes a
 * success flag, an output body and error text to getReturnXmlStr. The query methods build their
 * output bodies as XML element fragments, one element per data column. LABAddRequestForm shares a
 * single ITransfer with ModifyDiagnosisInfo and ModifyInPatDiagnosisInfo. Any of them can clear
 * tf.LastOperationSuccess, and LABAddRequestForm's finally block then either runs ExecuteAll or
 * rolls back everything queued on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Web.Services;
using ZYHISModel;
using ZYHISDAL;
using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISBLLComm.Wards;
using ZYUtilTools;


namespace HISWebService.LabInterface
{
    public partial class LabBll: ZYHISBLLComm.AbstractBLL
    {
        /// <summary>
        /// 获取当日有无医嘱
        /// </summary>
        /// <param name="BusiCode">0门诊,1住院</param>
        /// <param name="PatId"></param>
        /// <param name="OrderId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string CheckIsHaveOrderToday(string BusiCode, string PatId, string OrderId, string InValue)
        {
            // Unlike the other methods, the flag starts as failure here. A BusiCode other than "0"
            // or "1" runs neither branch and returns "0" with an empty body and no error text.
            string isSuccess = "0";
            string ErrRes = "";
            string OutValue = "";

            try
            {

                // A non-numeric PatId or OrderId makes Convert.ToDecimal throw. The catch block
                // below then reports failure with the exception message. OrderId is passed as the
                // second argument of both count queries.
                decimal LoginPatId = Convert.ToDecimal(PatId);
                decimal LoginUserID = Convert.ToDecimal(OrderId);

                // The outpatient branch counts through FaceMainOrder and collapses the count to
                // "1" (at least one) or "0" (none).
                if (BusiCode == "0")
                {
                    ZYHISBLLComm.FaceMainOrder faceMainOrder = new ZYHISBLLComm.FaceMainOrder(hisDataObj);
                    int counts = faceMainOrder.CheckIsHaveOrderToday(LoginPatId, LoginUserID);

                    if (counts > 0)
                    {
                        OutValue = "1";
                    }
                    else
                    {
                        OutValue = "0";
                    }

                    isSuccess = "1";
                }

                //住院
                if (BusiCode == "1")
                {
                    // -1 is what reaches FaceDictOrders when InValue is empty, has no BabyId node,
                    // or has an empty BabyId.
                    decimal BabyId = -1;

                    if (InValue != "" && !string.IsNullOrEmpty(InValue))
                    {
                        XmlDocument doc = new XmlDocument();
                        // Clearing the resolver stops LoadXml from fetching external DTDs or
                        // entities that the input refers to.
                        doc.XmlResolver = null;
                        doc.LoadXml(InValue);

                        // The node is checked for existence before its value is read, so a missing
                        // BabyId keeps the default. A present but non-numeric value throws and is
                        // reported as failure.
                        if (GetXmlNode(doc, "data", "BabyId") != null && GetXmlNodeValue(doc, "data", "BabyId") != "")
                        {
                            BabyId = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "BabyId"));
                        }
                    }

                    // The inpatient branch uses FaceDictOrders and passes the baby id as a third
                    // argument. Otherwise it maps the count exactly like the outpatient branch.
                    ZYHISBLLComm.FaceDictOrders faceDictOrders = new ZYHISBLLComm.FaceDictOrders(hisDataObj);
                    int counts = faceDictOrders.CheckIsHaveOrderToday(LoginPatId, LoginUserID, BabyId);

                    if (counts > 0)
                    {
                        OutValue = "1";
                    }
                    else
                    {
                        OutValue = "0";
                    }

                    isSuccess = "1";
                }
            }
            catch (Exception ex)
            {
                // On any exception the body is forced to "0", so a caller reading only OutValue
                // sees "no order". It must check the success flag to tell that apart from a real
                // "no".
                isSuccess = "0";
                OutValue = "0";
                ErrRes = ex.Message;
            }

            return getReturnXmlStr(isSuccess, OutValue, ErrRes, "");
        }

        public string OutPatInfoQuery(string InValue)
        {
            // This always returns failure with a fixed message pointing callers to another
            // service. InValue is never read.
            return getReturnXmlStr("0", "", "This interface invalid, please use new webservive address 'IP/HISWebService/PatSetting/PatSetting.svc' interface 'string GetOutPatInfo(string inValue)', see document for details", "");
        }



        /// <summary>
        /// 住院病人基本信息查询
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string InPatInfoQuery(string InValue)
        {
            // Starts as success, so only the empty-result test and the catch block can turn the
            // flag to failure.
            string isSuccess = "1";
            string ErrRes = "";
            string OutValue = "";

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(InValue);

                // The patient is looked up by the inpatient code taken from the data node of the
                // input XML.
                string PatInHosCode = GetXmlNodeValue(doc, "data", "PatInHosCode");

                ZYHISBLLComm.FacePatComm patComm = new FacePatComm(hisDataObj);
                DataSet ds = patComm.InPatInfoQuery(PatInHosCode);

                // A null DataSet or an empty first table gives a failure with a fixed error
                // message. A DataSet with no tables at all throws on Tables[0] and ends up in the
                // catch block instead.
                if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count == 0)
                {
                    isSuccess = "0";
                    OutValue = "";
                    ErrRes = "获取病人信息失败!";
                }
                else if (ds.Tables[0].Rows.Count == 1)
                {
                    // The body is built only when exactly one row matches the inpatient code.
                    DataRow dr = ds.Tables[0].Rows[0];

                    // Each column is written as one element named after it. A database null
                    // becomes an empty element because DBNull's ToString returns an empty string,
                    // so "<TELPHONE></TELPHONE>" means no phone on file. The fragment has no
                    // enclosing element of its own.
                    StringBuilder sb = new StringBuilder();

                    //病人类别
                    sb.Append("<PAT_TYPE>2</PAT_TYPE>");

                    //住院病人信息赋值
                    sb.Append("<OUT_PAT_ID>" + dr["OUT_PAT_ID"]?.ToString() + "</OUT_PAT_ID>");

                    //门诊号
                    sb.Append("<OUT_PAT_CODE>" + dr["OUT_PAT_CODE"]?.ToString() + "</OUT_PAT_CODE>");

                    //病人姓名
                    sb.Append("<IN_PAT_NAME>" + dr["IN_PAT_NAME"]?.ToString() + "</IN_PAT_NAME>");

                    //病人住院记录号(本次住院次数)
                    sb.Append("<IN_PAT_ID>" + dr["IN_PAT_ID"]?.ToString() + "</IN_PAT_ID>");

                    //病人住院记录号(历次住院次数)
                    sb.Append("<PAT_IN_HOS_ID>" + dr["PAT_IN_HOS_ID"]?.ToString() + "</PAT_IN_HOS_ID>");

                    //病人住院号
                    sb.Append("<PAT_IN_HOS_CODE>" + dr["PAT_IN_HOS_CODE"]?.ToString() + "</PAT_IN_HOS_CODE>");

                    //病人姓名输入码
                    sb.Append("<INPUT_CODE>" + dr["INPUT_CODE"]?.ToString() + "</INPUT_CODE>");

                    //病人电话
                    sb.Append("<TELPHONE>" + dr["TELPHONE"]?.ToString() + "</TELPHONE>");

                    //创建日期
                    sb.Append("<CREATE_TIME>" + dr["CREATE_TIME"]?.ToString() + "</CREATE_TIME>");

                    //病人在床状态0待床1在床2出院3出院登记
                    sb.Append("<PAT_IN_BED_STATUS>" + dr["PAT_IN_BED_STATUS"]?.ToString() + "</PAT_IN_BED_STATUS>");

                    //病人住院次数
                    sb.Append("<PAT_AGAIN_IN_TIMES>" + dr["PAT_AGAIN_IN_TIMES"]?.ToString() + "</PAT_AGAIN_IN_TIMES>");

                    //住院机构ID
                    sb.Append("<HOSPITAL_ID>" + dr["HOSPITAL_ID"]?.ToString() + "</HOSPITAL_ID>");

                    //病人病区
                    sb.Append("<PAT_WARD_ID>" + dr["PAT_WARD_ID"]?.ToString() + "</PAT_WARD_ID>");
                    // The ward name is sent next to the ward id, so callers get both the key and
                    // its display text. The department, sex, address and charge-class pairs below
                    // follow the same pattern.
                    sb.Append("<WARD_NAME>" + dr["WARD_NAME"]?.ToString() + "</WARD_NAME>");

                    //病人床号
                    sb.Append("<BED_NO>" + dr["BED_NO"]?.ToString() + "</BED_NO>");

                    //病人病室
                    sb.Append("<ROOM_NO>" + dr["ROOM_NO"]?.ToString() + "</ROOM_NO>");

                    //病人床位
                    sb.Append("<BED_ORDER_NO>" + dr["BED_ORDER_NO"]?.ToString() + "</BED_ORDER_NO>");

                    //病人护理级别
                    sb.Append("<PAT_CLINIC_ID>" + dr["PAT_CLINIC_ID"]?.ToString() + "</PAT_CLINIC_ID>");

                    //病人科室
                    sb.Append("<DEPT_CODE>" + dr["DEPT_CODE"]?.ToString() + "</DEPT_CODE>");
                    // The department name accompanies DEPT_CODE from the same row.
                    sb.Append("<DEPT_NAME>" + dr["DEPT_NAME"]?.ToString() + "</DEPT_NAME>");

                    //病人性别
                    sb.Append("<SEX>" + dr["SEX"]?.ToString() + "</SEX>");
                    // SEX carries the stored code and SEX_NAME its display text.
                    sb.Append("<SEX_NAME>" + dr["SEX_NAME"]?.ToString() + "</SEX_NAME>");

                    //病人籍贯
                    sb.Append("<ADDRESS_ID>" + dr["ADDRESS_ID"]?.ToString() + "</ADDRESS_ID>");
                    // ADDRESS_NAME is the text for ADDRESS_ID.
                    sb.Append("<ADDRESS_NAME>" + dr["ADDRESS_NAME"]?.ToString() + "</ADDRESS_NAME>");

                    //病人费别
                    sb.Append("<CHARGE_CLASS_ID>" + dr["CHARGE_CLASS_ID"]?.ToString() + "</CHARGE_CLASS_ID>");
                    // CHARGE_CLASS_NAME is the text for CHARGE_CLASS_ID.
                    sb.Append("<CHARGE_CLASS_NAME>" + dr["CHARGE_CLASS_NAME"]?.ToString() + "</CHARGE_CLASS_NAME>");


                    //病人疾病
                    sb.Append("<PAT_MAIN_DIAGNOSE_ID>" + dr["PAT_MAIN_DIAGNOSE_ID"]?.ToString() + "</PAT_MAIN_DIAGNOSE_ID>");
                    // The main diagnosis is sent three ways: its id, its diagnosis code and its
                    // name.
                    sb.Append("<DIAGNOSIS_CODE>" + dr["DIAGNOSIS_CODE"]?.ToString() + "</DIAGNOSIS_CODE>");
                    sb.Append("<MAIN_DIAG_NAME>" + dr["MAIN_DIAG_NAME"]?.ToString() + "</MAIN_DIAG_NAME>");


                    //病人生日
                    sb.Append("<BIRTHDATE>" + dr["BIRTHDATE"]?.ToString() + "</BIRTHDATE>");

                    //病人年龄
                    sb.Append("<PAT_AGE>" + dr["PAT_AGE"]?.ToString() + "</PAT_AGE>");
                    // Unlike the other columns, this one goes through Convert.ToInt32, so a value
                    // stored as 1.0 is written as "1". It also needs a non-null value, because
                    // Convert.ToInt32 throws on DBNull and the whole call then reports failure
                    // through the catch block.
                    sb.Append("<ClinicalPathWayStatus>" + Convert.ToInt32(dr["CLINICAL_PATHWAY_STATUS"]).ToString() + "</ClinicalPathWayStatus>");

                    // OutValue is set only in the single-row case.
                    OutValue = sb.ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors from parsing the XML, from the query or from reading a column all end
                // here. The exception message becomes the error text.
                isSuccess = "0";
                OutValue = "";
                ErrRes = ex.Message;
            }


            // Success, body and error text are passed to getReturnXmlStr, which produces the reply
            // string.
            return getReturnXmlStr(isSuccess, OutValue, ErrRes, "");
        }
        
        /// <summary>
        /// 获取计价项目信息列表
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string ChargePriceQuery(string InValue)
        {
            // As in InPatInfoQuery, the flag can turn to failure only through the empty-result
            // test or the catch block.
            string isSuccess = "1";
            string ErrRes = "";
            string OutValue = "";

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(InValue);

                //根据编码内容查询
                string InputCode = GetXmlNodeValue(doc, "data", "InputCode");

                //起始计价单位Id
                int BeginChargeType = Convert.ToInt32(GetXmlNodeValue(doc, "data", "BeginChargeType"));

                //结束计价单位Id
                int EndChargeType = Convert.ToInt32(GetXmlNodeValue(doc, "data", "EndChargeType"));

                // These defaults are what the DAL receives when the optional TopCount and
                // HospitalId nodes are missing. InputCode and the two charge-type bounds have no
                // such presence check.
                int TopCount = 0;
                string HospitalId = "";


                // The node is checked before its value is read, so omitting TopCount is allowed. A
                // present but non-numeric value throws and the call reports failure.
                if (GetXmlNode(doc, "data", "TopCount") != null)
                {
                    TopCount = Convert.ToInt32(GetXmlNodeValue(doc, "data", "TopCount"));
                }

                if (GetXmlNode(doc, "data", "HospitalId") != null)
                {
                    HospitalId = GetXmlNodeValue(doc, "data", "HospitalId");
                }

                // The DAL is obtained through the base class and is not given a transfer, so this
                // query runs outside any transaction object used elsewhere in the class.
                ZYHISDAL.Charge.IChargeManagementDAL dal= base.GetDALInstance<ZYHISDAL.Charge.IChargeManagementDAL>();
                DataSet ds = dal.SelectChargePriceForWebService(InputCode, BeginChargeType, EndChargeType, TopCount, HospitalId);

                // No matching charge items is reported as failure with a fixed message rather than
                // as an empty success.
                if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count == 0)
                {
                    isSuccess = "0";
                    OutValue = "";
                    ErrRes = "获取计价项目信息失败!";
                }
                else
                {
                    // Each row becomes one ChargePrice element holding all its columns. Two rows
                    // give "<ChargePrice>…</ChargePrice><ChargePrice>…</ChargePrice>".
                    StringBuilder sb = new StringBuilder();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        sb.Append("<ChargePrice>");

                        sb.Append("<CHARGE_ID>" + dr["CHARGE_ID"]?.ToString() + "</CHARGE_ID>");
                        sb.Append("<CHARGE_CODE>" + dr["CHARGE_CODE"]?.ToString() + "</CHARGE_CODE>");
                        sb.Append("<CHARGE_NAME>" + dr["CHARGE_NAME"]?.ToString() + "</CHARGE_NAME>");
                        sb.Append("<INPUT_CODE>" + dr["INPUT_CODE"]?.ToString() + "</INPUT_CODE>");
                        sb.Append("<PRICE>" + dr["PRICE"]?.ToString() + "</PRICE>");
                        sb.Append("<SPEC>" + dr["SPEC"]?.ToString() + "</SPEC>");
                        sb.Append("<FLAG_INVALID>" + dr["FLAG_INVALID"]?.ToString() + "</FLAG_INVALID>");
                        sb.Append("<MEASURE_UNIT_ID>" + dr["MEASURE_UNIT_ID"]?.ToString() + "</MEASURE_UNIT_ID>");
                        sb.Append("<MEASURE_UNIT_NAME>" + dr["MEASURE_UNIT_NAME"]?.ToString() + "</MEASURE_UNIT_NAME>");
                        sb.Append("<START_TIME>" + dr["START_TIME"]?.ToString() + "</START_TIME>");
                        sb.Append("<STOP_TIME>" + dr["STOP_TIME"]?.ToString() + "</STOP_TIME>");
                        sb.Append("<ORDER_NO>" + dr["ORDER_NO"]?.ToString() + "</ORDER_NO>");
                        sb.Append("<INVOICE_ITEM_ID>" + dr["INVOICE_ITEM_ID"]?.ToString() + "</INVOICE_ITEM_ID>");
                        sb.Append("<ACCOUNT_ITEM_ID>" + dr["ACCOUNT_ITEM_ID"]?.ToString() + "</ACCOUNT_ITEM_ID>");
                        sb.Append("<MED_REC_ITEM_ID>" + dr["MED_REC_ITEM_ID"]?.ToString() + "</MED_REC_ITEM_ID>");
                        sb.Append("<BILL_ITEM_ID>" + dr["BILL_ITEM_ID"]?.ToString() + "</BILL_ITEM_ID>");
                        sb.Append("<FINANCE_ITEM_ID>" + dr["FINANCE_ITEM_ID"]?.ToString() + "</FINANCE_ITEM_ID>");
                        sb.Append("<FLAG_MODIFY>" + dr["FLAG_MODIFY"]?.ToString() + "</FLAG_MODIFY>");
                        sb.Append("<FLAG_OUT>" + dr["FLAG_OUT"]?.ToString() + "</FLAG_OUT>");
                        sb.Append("<FLAG_CLINIC>" + dr["FLAG_CLINIC"]?.ToString() + "</FLAG_CLINIC>");
                        sb.Append("<FLAG_NURSE>" + dr["FLAG_NURSE"]?.ToString() + "</FLAG_NURSE>");
                        sb.Append("<FLAG_LAB>" + dr["FLAG_LAB"]?.ToString() + "</FLAG_LAB>");
                        sb.Append("<FLAG_SUB>" + dr["FLAG_SUB"]?.ToString() + "</FLAG_SUB>");
                        sb.Append("<FLAG_SUPER>" + dr["FLAG_SUPER"]?.ToString() + "</FLAG_SUPER>");
                        sb.Append("<CHARGE_TYPE>" + dr["CHARGE_TYPE"]?.ToString() + "</CHARGE_TYPE>");
                        sb.Append("<EXE_DEPT_ID>" + dr["EXE_DEPT_ID"]?.ToString() + "</EXE_DEPT_ID>");
                        sb.Append("<SPECIAL_TYPE>" + dr["SPECIAL_TYPE"]?.ToString() + "</SPECIAL_TYPE>");
                        sb.Append("<SUPERIOR_ID>" + dr["SUPERIOR_ID"]?.ToString() + "</SUPERIOR_ID>");
                        sb.Append("<HOSPITAL_ID>" + dr["HOSPITAL_ID"]?.ToString() + "</HOSPITAL_ID>");
                        sb.Append("<FLAG_NURSE_MODI_EXEDEPT>" + dr["FLAG_NURSE_MODI_EXEDEPT"]?.ToString() + "</FLAG_NURSE_MODI_EXEDEPT>");
                        sb.Append("<FLAG_DRUG>" + dr["FLAG_DRUG"]?.ToString() + "</FLAG_DRUG>");
                        sb.Append("<DRUG_ID>" + dr["DRUG_ID"]?.ToString() + "</DRUG_ID>");
                        sb.Append("<PUB_TYPE>" + dr["PUB_TYPE"]?.ToString() + "</PUB_TYPE>");
                        sb.Append("<MEMO>" + dr["MEMO"]?.ToString() + "</MEMO>");
                        sb.Append("<FLAG_BLOOD>" + dr["FLAG_BLOOD"]?.ToString() + "</FLAG_BLOOD>");
                        sb.Append("<FLAG_SURGERY>" + dr["FLAG_SURGERY"]?.ToString() + "</FLAG_SURGERY>");
                        sb.Append("</ChargePrice>");

                        // OutValue is overwritten with the whole builder on every pass, so after
                        // the last row it holds every row's element.
                        OutValue = sb.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = "0";
                OutValue = "";
                ErrRes = ex.Message;
            }

            return getReturnXmlStr(isSuccess, OutValue, ErrRes, "");
        }
        
        #region 补录申请单

        /// <summary>
        /// Records request forms against existing orders and updates their diagnoses. Outpatient
        /// calls can also sign the affected prescriptions. The input XML supplies PatType,
        /// OrderParam and RequestType, plus optional DiagnosisInfoStr and PatInHosId. All changes
        /// made through tf are committed or rolled back together in the finally block.
        /// </summary>
        public string LABAddRequestForm(string InValue)
        {
            // The transfer is handed to the facades, DAL objects and helper methods below. The
            // finally block decides from IsSuccess and tf.LastOperationSuccess whether its queued
            // work is executed or rolled back.
            ITransfer tf = new Transfer();

            // Success stays false unless a PatType branch sets it, so a PatType other than 1 or 2
            // ends as a failure with the generic error text.
            bool Success = false;
            string IsSuccess = "1";
            string ErrRes = "";
            string OutValue = "";
            string MainOrderIdStr = "";
            int RequestType = -1;
            // Maps order id to request-form id. A repeated order id in OrderParam makes
            // Dictionary.Add throw ArgumentException, which fails the call and rolls back.
            Dictionary<decimal, decimal> MainOrdersList = new Dictionary<decimal, decimal>();
            string SingleMainOrders = "";
            string DiagnosisInfoStr = "";
            // -1 is passed to GetPatInHospital when PatInHosId is absent.
            decimal LocPatInHosId = -1;

            try
            {
                // When no data object has been set on this instance, one is built from the current
                // database info before any facade uses it.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }

                

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(InValue);

                //病人类型(0、不明确 1、门诊 2、住院 3、其他 4、体检)
                int PatType = Convert.ToInt32(GetXmlNodeValue(doc, "data", "PatType"));

                //医嘱Id与申请单Id的组合(格式：医嘱Id_申请单Id)
                MainOrderIdStr = GetXmlNodeValue(doc, "data", "OrderParam");

                //申请单类型(0：检验 1：检查)
                RequestType = Convert.ToInt32(GetXmlNodeValue(doc, "data", "RequestType"));

                if (GetXmlNode(doc, "data", "DiagnosisInfoStr") != null)
                {
                    DiagnosisInfoStr = GetXmlNodeValue(doc, "data", "DiagnosisInfoStr");
                }

                //病人住院区域Id
                if (GetXmlNode(doc, "data", "PatInHosId") != null)
                {
                    LocPatInHosId = Convert.ToDecimal(GetXmlNodeValue(doc, "data", "PatInHosId"));
                }

                // OrderParam is split on '|' into pairs and each pair on '_' into order id and
                // form id, so "1001_501|1002_502" gives {1001:501, 1002:502}. A pair without '_'
                // throws IndexOutOfRangeException. An empty OrderParam splits into one empty
                // string, which fails Convert.ToDecimal; both failures go to the catch block.
                for (int i = 0; i < MainOrderIdStr.Split('|').Length; i++)
                {
                    SingleMainOrders = MainOrderIdStr.Split('|')[i];
                    MainOrdersList.Add(Convert.ToDecimal(SingleMainOrders.Split('_')[0]), Convert.ToDecimal(SingleMainOrders.Split('_')[1]));
                }

                // PatType 1 is handled as outpatient and 2 as inpatient. The other documented
                // values fall to default and change nothing.
                switch (PatType)
                {
                    //门诊
                    case 1:
                        // The outpatient facade receives tf, so its update joins the shared commit
                        // or rollback.
                        ZYHISBLLComm.FaceMainOrder faceMainOrder = new ZYHISBLLComm.FaceMainOrder(tf, hisDataObj);
                        Success = faceMainOrder.ModifyMainOrderForRequestInfo(MainOrdersList, RequestType);
                        // Clearing LastOperationSuccess makes the finally block roll back even
                        // though no exception was thrown.
                        if (!Success)
                        {
                            ErrRes = "补录申请单时更新医嘱信息失败！";
                            tf.LastOperationSuccess = false;
                        }
                        else
                        {
                            // The order ids are joined into a comma list, for example "1001,1002".
                            // This form is what ModifyDiagnosisInfo and the order lookups below
                            // expect.
                            string TotalMainOrderId = "";
                            foreach (KeyValuePair<decimal, decimal> ord in MainOrdersList)
                            {
                                TotalMainOrderId += ord.Key.ToString() + ",";
                            }
                            TotalMainOrderId = TotalMainOrderId.TrimEnd(',').ToString();

                            // Diagnoses are updated only when the caller sent them. On failure,
                            // the break leaves the switch and skips the signing step entirely.
                            if (DiagnosisInfoStr != "")
                            {
                                Success = ModifyDiagnosisInfo(TotalMainOrderId, DiagnosisInfoStr, tf);
                                if (!Success)
                                {
                                    ErrRes = "补录申请单时更新诊断信息失败！";
                                    tf.LastOperationSuccess = false;
                                    break;
                                }
                            }

                            // Automatic signing runs only when this configuration value is exactly
                            // "1" and every earlier step succeeded.
                            string IsSignAfterSaveReqForm = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("LisWebService", "IsSignAfterSaveReqForm");
                            if (Success && IsSignAfterSaveReqForm == "1")
                            {
                                ZYHISDAL.Order.IMainOrderDAL mainOrderDAL = base.GetDALInstance<ZYHISDAL.Order.IMainOrderDAL>(tf);
                                //查询医嘱是否已经审核
                                MainOrders curOrderInfo = mainOrderDAL.SelectMainOrder(Convert.ToDecimal(TotalMainOrderId.Split(',')[0]));

                                //获取该病人的确认和发送状态的总处方号
                                List<string> totalPreListOrders = new List<string>();
                                // The first order's prescription code seeds the list. The loop
                                // below adds each other distinct PRES_CODE among the listed
                                // orders, so every prescription is signed at most once.
                                totalPreListOrders.Add(curOrderInfo.PresCode);

                                // This reloads the orders by the same comma list. An empty result
                                // is treated as an error and rolls the whole request back.
                                DataSet ds = mainOrderDAL.SelectMainOrdersDsByMainOrderid(curOrderInfo.PatId, TotalMainOrderId);
                                if (ds != null && ds.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow dr in ds.Tables[0].Rows)
                                    {
                                        if (!totalPreListOrders.Contains(dr["PRES_CODE"].ToString()))
                                        {
                                            totalPreListOrders.Add(dr["PRES_CODE"].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    throw new Exception("获取医嘱信息错误！");
                                }


                                // The data object is switched to the ordering doctor's account,
                                // hospital and department, so the signing calls below run as that
                                // doctor. A missing or invalidated account aborts the request.
                                hisDataObj.UserSysId = curOrderInfo.DocSysId;
                                SystemUser user = GetSysUser(curOrderInfo.DocSysId);
                                if (user == null)
                                {
                                    throw new Exception("获取工作人员系统账号信息模型失败！");
                                }

                                if (user.IsInvalid == true)
                                {
                                    throw new Exception("工作人员系统账号信息已经作废！");
                                }

                                hisDataObj.HospitalId = user.HospitalId;
                                hisDataObj.DeptId = user.DeptId;
                                hisDataObj.SystemUser = user;

                                AbstractOutPrescription outPrescriptionBll = new OutPrescriptionBL(tf, hisDataObj);
                                string ErrorMsg = "";
                                // The three request-form check flags for the lab, PACS and ECG
                                // services are read once and reused for every prescription code.
                                string IsCheckRequestFormBeforeSign = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("LisWebService", "IsCheckRequestFormBeforeSign");
                                string IsCheckRequestFormBeforeSignPacs = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("PacsWebService", "IsCheckRequestFormBeforeSign");
                                string IsCheckRequestFormBeforeSignEcg = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ECGWebService", "IsCheckRequestFormBeforeSign");
                                foreach (string preListCode in totalPreListOrders)
                                {
                                    // For each prescription code, the patient's order ids are
                                    // fetched with -1 as the status argument and joined into a
                                    // comma list for the form check.
                                    IList<decimal> unSignMainOrderIdList = mainOrderDAL.SelectMainOrderIdListForPrescriptionStatus(curOrderInfo.PatId, preListCode, -1);
                                    string unSignMainOrderId = "";
                                    foreach (decimal Id in unSignMainOrderIdList)
                                    {
                                        unSignMainOrderId += Id.ToString() + ",";
                                    }
                                    unSignMainOrderId = unSignMainOrderId.Trim(',');

                                    DataSet dsUnFillRF = faceMainOrder.GetMainOrdersNoRequestForm(curOrderInfo.PatId, preListCode, unSignMainOrderId, IsCheckRequestFormBeforeSign, IsCheckRequestFormBeforeSignPacs, IsCheckRequestFormBeforeSignEcg);
                                    int unFillRFCount = 0;
                                    if (dsUnFillRF != null)
                                    {
                                        // Only tables 0, 1 and 3 of the result are counted. For
                                        // example, 0 + 2 + 0 = 2 means the prescription is skipped
                                        // and left unsigned, without adding any error text.
                                        unFillRFCount = dsUnFillRF.Tables[0].Rows.Count + dsUnFillRF.Tables[1].Rows.Count + dsUnFillRF.Tables[3].Rows.Count;
                                    }
                                    else
                                    {
                                        throw new Exception("获取验证申请单信息失败");
                                    }
                                    if (unFillRFCount == 0)
                                    {
                                        string[] ResultArr = new string[2];
                                        // ProcessSpBeforeSign fills ResultArr. The prescription is
                                        // signed only when the first slot is "OK". Otherwise the
                                        // second slot becomes the error text, but IsSuccess and tf
                                        // are left unchanged, so the earlier updates still commit.
                                        outPrescriptionBll.ProcessSpBeforeSign(curOrderInfo.PatId, preListCode, ref ResultArr);
                                        if (ResultArr[0] == "OK")
                                        {
                                            List<decimal> pharOrdsList = new List<decimal>();

                                            outPrescriptionBll.PrescriptionSign(curOrderInfo.PatId, curOrderInfo.RegisterId, preListCode, "医疗医嘱", ref ErrorMsg, "99", curOrderInfo.DocRegisterId, true, ref pharOrdsList, "0", "0", false);
                                        }
                                        else
                                        {
                                            ErrRes = ResultArr[1];
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    //住院
                    case 2:
                        // The inpatient facade is built with hisDataObj only. FacePatComm and
                        // ModifyInPatDiagnosisInfo below receive tf.
                        ZYHISBLLComm.FaceDocOrders faceDocOrders = new ZYHISBLLComm.FaceDocOrders(hisDataObj);
                        Success = faceDocOrders.ModifyDocOrderForRequestInfo(MainOrdersList, RequestType);
                        if (!Success)
                        {
                            ErrRes += "补录申请单时更新医嘱信息失败！";
                            tf.LastOperationSuccess = false;
                        }
                        else
                        {
                            //更新诊断信息
                            ZYHISBLLComm.FacePatComm facePatComm = new FacePatComm(tf, hisDataObj);
                            // The inpatient record is looked up by PatInHosId, which is -1 when
                            // the node was absent.
                            PatInHospital patInHosModel = facePatComm.GetPatInHospital(LocPatInHosId);

                            // The diagnosis update is skipped when no inpatient record is found or
                            // no diagnoses were sent. Success keeps the value from the order
                            // update, so the request can still commit.
                            if (patInHosModel != null && DiagnosisInfoStr != "")
                            {
                                Success = ModifyInPatDiagnosisInfo(DiagnosisInfoStr, patInHosModel, tf);
                                if (!Success)
                                {
                                    ErrRes += "补录申请单时更新患者诊断信息失败！";
                                    tf.LastOperationSuccess = false;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Failure is mapped to "0" here. The generic message is used only when no step has
                // already written a more specific error.
                if (!Success)
                {
                    IsSuccess = "0";
                    if (ErrRes == "")
                    {
                        ErrRes += "补录申请单失败！";
                    }
                    OutValue = "";
                }
            }
            catch (ExceptionEnoughCash eee)
            {
                // This exception type is reported with the success flag "1" and its message. Since
                // the finally block checks that flag, queued work commits unless
                // tf.LastOperationSuccess was cleared. The clause must stay ahead of the general
                // Exception catch to take effect.
                IsSuccess = "1";
                ErrRes = eee.Message;
                OutValue = "";
            }
            catch (Exception ex)
            {
                // Any other exception, including one thrown by the helper methods, marks failure
                // and leads to rollback.
                IsSuccess = "0";
                ErrRes = ex.Message;
                OutValue = "";
            }
            finally
            {
                // Work is committed only when both the reply flag and the transfer's own flag show
                // success. Every other path, including exceptions, rolls back.
                if (IsSuccess == "1" && tf.LastOperationSuccess)
                {
                    tf.ExecuteAll();
                }
                else
                {
                    tf.RollbackTran();
                }
            }

            // The result is built after the commit or rollback, so the reply describes the final
            // outcome.
            return getReturnXmlStr(IsSuccess, OutValue, ErrRes, "");
        }
       /// <summary>
       /// 补录申请单时更新诊断信息
       /// </summary>
       /// <param name="MainOrderIdStr">主医嘱Id串</param>
       /// <param name="DiagnosisInfoStr">诊断信息(格式：主诊断Id_主诊断名称,其它诊断1Id_其它诊断1名称,其它诊断2Id_其它诊断2名称...)</param>
       /// <returns></returns>
        public bool ModifyDiagnosisInfo(string MainOrderIdStr, string DiagnosisInfoStr, ITransfer tf)
        {
            // An empty id list means there is nothing to update, and that counts as success.
            if (MainOrderIdStr == "")
            {
                return true;
            }

            ZYHISBLLComm.FaceMainOrder faceMainOrder = new ZYHISBLLComm.FaceMainOrder(tf,hisDataObj);

            IList<MainOrders> mainOrdersList = new List<MainOrders>();
            // The orders are loaded through tf with -1 as the second argument. Finding none is
            // also treated as success.
            mainOrdersList = faceMainOrder.GetMZYSZCFOrderForParam(MainOrderIdStr, -1);

            if (mainOrdersList.Count == 0)
            {
                return true;
            }

            // Patient id and, further down, card id come from the first loaded order, so all ids
            // passed in are taken to belong to one patient.
            ZYHISBLLComm.Order.ParamMainOrders paramModel = new ZYHISBLLComm.Order.ParamMainOrders();
            paramModel.MainOrdersList = mainOrdersList;
            paramModel.SpecialType = 0;
            paramModel.PatId = mainOrdersList[0].PatId;
            paramModel.PrescriptionType = "医疗医嘱";

            // DiagnosisInfoStr is parsed as comma-separated "id_name" pairs. The first name for a
            // non-zero id wins, and later names for id 0 are appended with a space.
            // "12_A,0_B,0_C,12_D" yields {12:"A", 0:"B C"}. An entry without '_' throws and the
            // exception propagates to the caller.
            paramModel.Diagnose = new Dictionary<decimal, string>();
            decimal locOtherDiagnoseId = 0;
            string[] str = DiagnosisInfoStr.Split(',');
            for (int i = 0; i < str.Length; i++)
            {
                string DiagnoseId = str[i].Split('_')[0].ToString();
                string DiagnoseName = str[i].Split('_')[1].ToString();

                locOtherDiagnoseId = Convert.ToDecimal(DiagnoseId);
                if (!paramModel.Diagnose.ContainsKey(locOtherDiagnoseId))
                {
                    paramModel.Diagnose.Add(locOtherDiagnoseId, DiagnoseName);
                }
                else
                {
                    if (locOtherDiagnoseId == 0)
                    {
                        paramModel.Diagnose[locOtherDiagnoseId] = paramModel.Diagnose[locOtherDiagnoseId] + " " + DiagnoseName;
                    }
                }
            }

            paramModel.CardId = mainOrdersList[0].CardId;
            paramModel.PrescriptionMemo = "";
            // The string round-trip drops the time of day, leaving today's date at midnight.
            paramModel.SufferData = Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd"));
            paramModel.SymptomId = -1;
            paramModel.SymptomName = string.Empty;
            paramModel.SaveType = 1;

            ZYHISBLLComm.FaceOutPrescription outPrescriptionBll = new ZYHISBLLComm.FaceOutPrescription(tf, hisDataObj);

            string preDataStr = "";

            //处方诊断信息处理
            outPrescriptionBll.ProcessDiagnose(paramModel);
            // Each order with a non-empty prescription code adds that code in single quotes,
            // giving "'P1','P2'" after the trailing comma is trimmed. An order's code is added
            // again if it repeats.
            if (paramModel.MainOrdersList.Count > 0)
            {
                //处方号保存相关处理
                foreach (MainOrders mainOrderModel in paramModel.MainOrdersList)
                {
                    if (mainOrderModel.PresCode != "")
                    {
                        preDataStr += "'" + mainOrderModel.PresCode + "',";
                    }
                }
            }

            preDataStr = preDataStr.TrimEnd(',').ToString();


            // The first dictionary entry enumerated becomes the main diagnosis and the rest are
            // comma-joined as other diagnoses. {12:"A", 0:"B C", 15:"E"} gives main 12/"A", other
            // ids "0,15" and names "B C,E".
            OutPrescriptionInfo locOutPreInfoModel = new OutPrescriptionInfo();
            locOutPreInfoModel.DiagnoseIdWestMed = 0;
            locOutPreInfoModel.DiagnoseNameWestMed = "";
            locOutPreInfoModel.OtherDiagnoseIds = "";
            locOutPreInfoModel.OtherDiagnoseNames = "";
            //主诊断放在没有修改的地方
            foreach (KeyValuePair<decimal, string> diagModel in paramModel.Diagnose)
            {
                //locOutPreInfoModel.DiagnoseIdWestMed是主诊断 locOutPreInfoModel.DiagnoseNameWestMed是诊断名称
                if (locOutPreInfoModel.DiagnoseIdWestMed == 0 && locOutPreInfoModel.DiagnoseNameWestMed == "")
                {
                    locOutPreInfoModel.DiagnoseIdWestMed = diagModel.Key;
                    locOutPreInfoModel.DiagnoseNameWestMed = diagModel.Value;
                }
                else
                {
                    locOutPreInfoModel.OtherDiagnoseIds = locOutPreInfoModel.OtherDiagnoseIds + diagModel.Key + ",";
                    locOutPreInfoModel.OtherDiagnoseNames = locOutPreInfoModel.OtherDiagnoseNames + diagModel.Value + ",";
                }
            }
            locOutPreInfoModel.OtherDiagnoseIds = locOutPreInfoModel.OtherDiagnoseIds.TrimEnd(',').ToString();
            locOutPreInfoModel.OtherDiagnoseNames = locOutPreInfoModel.OtherDiagnoseNames.TrimEnd(',').ToString();
            
            // A failed update clears tf's flag, so the caller's finally block rolls back, and
            // returns false so the caller can set its own error text.
            bool locIsSuccess = outPrescriptionBll.ModifyOutPrescriptionInfoDiagnosis(preDataStr, locOutPreInfoModel);
            if (!locIsSuccess)
            {
                tf.LastOperationSuccess = false;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 补录申请单时更新诊断信息
        /// </summary>
        /// <param name="DiagnosisInfoStr">诊断信息(格式：主诊断Id_主诊断名称,其它诊断1Id_其它诊断1名称,其它诊断2Id_其它诊断2名称...)</param>
        /// <param name="patInHosModel">患者信息</param>
        /// <returns></returns>
        public bool ModifyInPatDiagnosisInfo(string DiagnosisInfoStr, PatInHospital patInHosModel, ITransfer tf)
        {
            // Stays true when nothing changes, so the method reports success when every sent id
            // already matches.
            bool Success = true;
            ZYHISDAL.In.IInPatsDAL inPatsDAL = base.GetDALInstance<ZYHISDAL.In.IInPatsDAL>(tf);
            ZYHISBLLComm.Wards.PatClinicBL patClinicBLL = new PatClinicBL(tf,hisDataObj);

            // Entries are read by position. Only the id part before '_' is used, and names are
            // ignored.
            string[] str = DiagnosisInfoStr.Split(',');

            // With only one entry this empty model is never loaded or saved, because OtherFlag can
            // only be set for positions 1 to 3.
            PatClinican patClinicModel = new PatClinican();

            string NewMainDiguoseId = "";
            bool MainFlag = false;
            bool OtherFlag = false;

            // The clinician record is fetched only when there are other diagnoses to compare
            // against.
            if (str.Length > 1)
            {
                patClinicModel = patClinicBLL.GetPatClinicanByPatInHosIdAndInPatId(patInHosModel.PatInHosId, patInHosModel.InPatId);
            }

            // Position 0 is the main diagnosis, and positions 1 to 3 go to the first, second and
            // third other diagnosis. Any fourth and later entries are ignored.
            for (int i = 0; i < str.Length; i++)
            {
                NewMainDiguoseId = str[i].Split('_')[0];

                switch (i)
                {
                    case 0:
                        // This compares the decimal's string form with the sent text, so 12
                        // against "12" is unchanged, while "12.0" counts as a change and is stored
                        // as 12.0.
                        if (patInHosModel.PatMainDiagnoseId.ToString() != NewMainDiguoseId)
                        {
                            patInHosModel.PatMainDiagnoseId = Convert.ToDecimal(NewMainDiguoseId);

                            MainFlag = true;
                        }
                        break;

                    case 1:
                        // The other-diagnosis ids are stored as strings and compared as plain
                        // text.
                        if (patClinicModel.PatInOtherDiagnoseIdFirst != NewMainDiguoseId)
                        {
                            patClinicModel.PatInOtherDiagnoseIdFirst = NewMainDiguoseId;

                            OtherFlag = true;
                        }
                        break;

                    case 2:
                        if (patClinicModel.PatInOtherDiagnoseIdSecond != NewMainDiguoseId)
                        {
                            patClinicModel.PatInOtherDiagnoseIdSecond = NewMainDiguoseId;

                            OtherFlag = true;
                        }
                        break;
                    case 3:
                        if (patClinicModel.PatInOtherDiagnoseIdThird != NewMainDiguoseId)
                        {
                            patClinicModel.PatInOtherDiagnoseIdThird = NewMainDiguoseId;

                            OtherFlag = true;
                        }
                        break;

                    default:

                        break;

                }
            }

            // A changed main diagnosis updates the inpatient record and then writes a log row with
            // type 2. Either failure clears tf's flag and throws to the caller.
            if (MainFlag)
            {
                Success = inPatsDAL.UpdatePatInHospital(patInHosModel);
                if (!Success)
                {
                    tf.LastOperationSuccess = false;
                    throw new Exception("更新患者主诊断失败！");
                }

                Success = inPatsDAL.AddPatInHospitalLog(patInHosModel, 2);
                if (!Success)
                {
                    tf.LastOperationSuccess = false;
                    throw new Exception("更改患者主诊断时写入患者信息日志表失败！");
                }
            }
            // Changed other diagnoses are saved to the clinician record keyed by the inpatient id.
            // Failure clears the flag and throws.
            if (OtherFlag)
            {
                Success = patClinicBLL.ModifyPatClinicanDiagnoseInfo(patClinicModel, patInHosModel.PatInHosId);
                if (!Success)
                {
                    tf.LastOperationSuccess = false;
                    throw new Exception("更改患者其他诊断时写入三级检诊表失败！");
                }
            }
            // A false from any update throws before reaching here, so this returns true whether or
            // not anything was written.
            return Success;
        }
        #endregion
    }
}
