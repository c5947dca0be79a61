/*
 * Exposes web-service operations for inpatient drug refund requests, fee refunds, nurse signing of
 * drug orders, deleting orders and stopping orders. Each operation returns its reply as an XML
 * string under a root element, with a result code and an ErrMsg text. Every public operation first
 * calls HisData, which builds the shared hisDataObj context (user, department, hospital) once and
 * then reuses it, so the context from the first call stays on the instance. The two refund
 * operations read /root/data rows into InRefundRecord entities and refuse patients whose status
 * falls between 2000 and 3000 when configured. Before saving, they compare the summed requested
 * quantity per bill/price/invoice item/exec department key against refundable counts loaded
 * through FaceChargeComm, while signing, deleting and stopping pass comma-separated order ids to
 * FaceInOrderManage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ZYHISBLLComm;
using ZYHISBLLComm.Wards;

namespace HISWebService.LabInterface
{
    public partial class LabBll:AbstractBLL
    {
        #region 药品申请退药
        /// <summary>
        /// Turns the /root/data rows of InValue into drug refund requests for one inpatient stay
        /// and saves them through AddBackDrug. The steps run in this order: build the context,
        /// apply the discharge-status block, work out FlagVerify, read each row into an entity and
        /// add its quantity to a per-key total, optionally check those totals against what is still
        /// refundable, then save and build the reply. ReType decides where the refund reason comes
        /// from.
        /// </summary>
        public string ApplyDrug(decimal PatInHosId, decimal PatId,string WardId, string UserSysId,string ReType,string refundReasonHZ, string InValue)
        {
            WebServiceXmlFormEntity xmlForm = new WebServiceXmlFormEntity();
            xmlForm.UserSysId = UserSysId;
            // Fills hisDataObj from UserSysId on first use; the DeptId read below comes from that
            // user's department record, and is not assigned from one when the user is unknown.
            HisData(xmlForm);
            StringBuilder resultString = new StringBuilder();
            resultString.Append("<root>");
            try
            {
                FaceChargeComm faceChargeCommObj = new FaceChargeComm(hisDataObj);
                bool result = false;
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                // LoadXml throws on malformed input, and the catch turns that into a result 0
                // reply. Each /root/data element becomes one refund entity below.
                xmlDoc.LoadXml(InValue);
                System.Xml.XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/root/data");
                DateTime requestDate = System.DateTime.Now;
                // Both card numbers stay empty and are passed as filters to
                // GetBackDrugByInputCodeForOtherDeptDetail.
                string patCostCardNo = "";
                string patCardNo = "";

                decimal patInHosId = PatInHosId;
                decimal inPatId = PatId;
                // Starts as the caller's WardId but is replaced below when the current department
                // maps to a ward.
                string wardId = WardId;
                DepartmentBL deptBllLocal = new DepartmentBL(hisDataObj);
                // dept.DeptClassId picks which part of the ChargeBack/IsAffirmVerifyDrug setting
                // applies further down.
                ZYHISModel.Department dept = deptBllLocal.GetDepartmentById(hisDataObj.DeptId);
                //住院有效控制
                string isCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                // The block runs only when IsCanCancel is exactly "0"; any other value, including
                // an empty setting, skips it. A patient whose PatStatus is strictly between 2000
                // and 3000 is refused when LimitChargeClassId is empty, or when it lists the
                // patient's ChargeClassId; with "3,5", a ChargeClassId of 5 is refused and 4
                // passes.
                if (isCanCancel == "0")
                {
                    InPatsBL inPatsBllLocal = new InPatsBL(hisDataObj);
                    ZYHISModel.PatInHospital patInHospital = inPatsBllLocal.GetPatInHospital(PatInHosId);
                    if (patInHospital == null)
                    {
                        throw new Exception("获取病人信息失败！");
                    }
                    bool IsReqOut = false;
                    if (patInHospital.PatStatus > 2000 && patInHospital.PatStatus < 3000)
                    {
                        if (LimitChargeClassId != "")
                        {
                            // Matching is exact string equality per comma-separated item, so an
                            // item " 5" with a leading space does not match a ChargeClassId of 5.
                            string[] ls = LimitChargeClassId.Split(',');
                            if (ls.Length > 0)
                            {
                                foreach (string s in ls)
                                {
                                    if (s == (patInHospital.ChargeClassId.ToString()))
                                    {
                                        IsReqOut = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            IsReqOut = true;
                        }
                    }
                    if (IsReqOut == true)
                    {
                        string IsChangeReqOutHospitalText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                        // Only the wording depends on this setting: "1" gives 出院 (discharged),
                        // anything else 预约出院 (discharge booked). The thrown exception is caught at
                        // the end and returned as result 0.
                        string lisChangeReqOutHospitalText = IsChangeReqOutHospitalText == "1" ? "出院" : "预约出院";
                        throw new Exception("病人已" + lisChangeReqOutHospitalText + "，不能进行操作！");
                    }
                }
                // Defaults to "0" when the setting is empty, which makes FlagVerify true.
                string IsAffirmVerifyDrug = "0";
                string IsAffirmVerifyDrugConfigVal = ConfigHsz.GetConfigValueForValue("ChargeBack", "IsAffirmVerifyDrug");
                // The setting holds dash-separated parts: a department whose DeptClassId is 7
                // takes the third part, any other department the second. For "0-1-0", class 7 gets
                // "0" and others get "1". A value with too few parts makes the index throw, which
                // ends in the catch as a failure reply.
                if (IsAffirmVerifyDrugConfigVal != "")
                {
                    if (dept.DeptClassId == 7)
                    {
                        IsAffirmVerifyDrug = IsAffirmVerifyDrugConfigVal.Split('-')[2];
                    }
                    else
                    {
                        IsAffirmVerifyDrug = IsAffirmVerifyDrugConfigVal.Split('-')[1];
                    }
                }
                // FlagVerify is false only when the chosen part is "1"; every entity in this
                // request gets the same value.
                bool FlagVerify = IsAffirmVerifyDrug == "1"?false:true;
                // An empty setting counts as "0", which turns on the remaining-quantity check
                // before saving.
                string IsAddInBillRecord = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord") == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");


                WardBL wardBllLocal = new WardBL(hisDataObj);
                // Looked up by the logged-in department, not by the caller's WardId; when no ward
                // is found, the passed WardId is kept.
                var wardObj = wardBllLocal.GetWardByUnitDeptId(hisDataObj.DeptId);
                if (wardObj != null)
                {
                    wardId = wardObj.WardId;
                }
                // Holds the total requested quantity per key
                // InBillId_ChargePriceId_invoiceItemId_ExecDeptId, used by the remaining-quantity
                // check.
                Dictionary<string, decimal> dict = new Dictionary<string, decimal>();


                List<ZYHISModel.InRefundRecord> backDrugList = new List<ZYHISModel.InRefundRecord>();
                string refundReason = "";
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    System.Xml.XmlNode xmlNode = xmlNodeList.Item(i);
                    ZYHISModel.InRefundRecord backDrugEntity = new ZYHISModel.InRefundRecord();
                    backDrugEntity.InPatId = inPatId;
                    backDrugEntity.PatInHosId = patInHosId;
                    backDrugEntity.WardId = wardId;
                    // Each SelectSingleNode below expects the child element to exist: a missing
                    // element gives null and the InnerText access throws, and a non-numeric value
                    // makes Convert throw. Both end in the catch reply with nothing saved.
                    backDrugEntity.Quantity = Convert.ToDecimal(xmlNode.SelectSingleNode("Quantity").InnerText);
                    backDrugEntity.ChargePriceId = Convert.ToDecimal(xmlNode.SelectSingleNode("DrugPriceId").InnerText);
                    // Fixed values for a drug refund request: RefundType 1, RefundSureType 1,
                    // RefundStatus 6; RefundInterfaces uses 2 and 3 instead.
                    backDrugEntity.RefundType = 1;
                    backDrugEntity.RefundSureType = 1;
                    backDrugEntity.RefundStatus = 6;
                    backDrugEntity.ChargeUnit = Convert.ToInt32(xmlNode.SelectSingleNode("ChargeUnit").InnerText);
                    backDrugEntity.ExecDeptId = xmlNode.SelectSingleNode("ExecDeptId").InnerText;
                    backDrugEntity.InBillId = Convert.ToDecimal(xmlNode.SelectSingleNode("InBillId").InnerText);
                    backDrugEntity.DocId = xmlNode.SelectSingleNode("DocId").InnerText;
                    // With ReType "1", each row supplies its own refundReason. Because
                    // refundReason is declared outside the loop, a row without that element keeps
                    // the previous row's reason, or "" on the first row. Any other ReType applies
                    // refundReasonHZ to all rows.
                    if (ReType == "1")
                    {
                        if (xmlNode.SelectSingleNode("refundReason") != null)
                        {
                            refundReason = xmlNode.SelectSingleNode("refundReason").InnerText;
                        }
                    }
                    else
                    {
                        refundReason = refundReasonHZ;
                    }
                    backDrugEntity.RefundReason = refundReason;
                    backDrugEntity.ApplyTime = hisDataObj.DateTimeNow;
                    backDrugEntity.Price = Convert.ToDecimal(xmlNode.SelectSingleNode("Price").InnerText);
                    // Both amounts are Price times Quantity with no discount: Price 2.5 and
                    // Quantity 4 give 10. PreferAmount is set to 0 to match.
                    backDrugEntity.Amount = backDrugEntity.Price * backDrugEntity.Quantity;
                    backDrugEntity.GetAmount = backDrugEntity.Price * backDrugEntity.Quantity;
                    backDrugEntity.PreferAmount = 0;
                    backDrugEntity.NurseDeptId = hisDataObj.DeptId;
                    backDrugEntity.NurseId = hisDataObj.UserSysId;
                    backDrugEntity.HospitalId = hisDataObj.HospitalId;
                    backDrugEntity.AffirmId = "";
                    // AffirmTime keeps the current time, while ExecAffirmTime is cut to midnight
                    // of today by Date; AffirmId and ExecAffirmId both stay empty.
                    backDrugEntity.AffirmTime = hisDataObj.DateTimeNow;
                    backDrugEntity.ExecAffirmId = "";
                    backDrugEntity.ExecAffirmTime = hisDataObj.DateTimeNow.Date;
                    backDrugEntity.RefundExecdeptsure = 3;
                    backDrugEntity.ChargePriceName = xmlNode.SelectSingleNode("ChargePriceName").InnerText;
                    backDrugEntity.ChargeUnitName = xmlNode.SelectSingleNode("ChargeUnitName").InnerText;
                    backDrugEntity.Spec = xmlNode.SelectSingleNode("Spec").InnerText;
                    backDrugEntity.DispenseDetailId = Convert.ToDecimal(xmlNode.SelectSingleNode("DispenseDetailId").InnerText);
                    backDrugEntity.FlagVerify = FlagVerify;
                    backDrugList.Add(backDrugEntity);

                    // Rows for the same bill, price item, invoice item and executing department
                    // share a key, so their quantities add up: two rows of 2 and 3 under
                    // "1001_25_3_D01" give 5. invoiceItemId is read only for this key.
                    string key = backDrugEntity.InBillId.ToString() + "_" + backDrugEntity.ChargePriceId.ToString() + "_" + xmlNode.SelectSingleNode("invoiceItemId").InnerText + "_" + backDrugEntity.ExecDeptId;
                    if (dict.ContainsKey(key))
                    {
                        dict[key] += backDrugEntity.Quantity;
                    }
                    else
                    {
                        dict.Add(key, backDrugEntity.Quantity);
                    }

                }

                // The server-side check runs only when IsAddInBillRecord is "0"; otherwise the
                // entities go straight to AddBackDrug.
                if (IsAddInBillRecord == "0")
                {

                    // Loads the rows still refundable for this stay in the current department. An
                    // empty result is reported as already refunded by another user.
                    DataSet getBackDrugDS = faceChargeCommObj.GetBackDrugByInputCodeForOtherDeptDetail("", patInHosId, hisDataObj.DeptId, patCostCardNo, patCardNo, IsAddInBillRecord);
                    if (getBackDrugDS == null || getBackDrugDS.Tables[0] == null || getBackDrugDS.Tables[0].Rows.Count == 0)
                    {
                        resultString.Append("<result>0</result>");
                        resultString.Append("<ErrMsg>其他人员已经执行过退费操作，无法执行</ErrMsg>");
                        resultString.Append("<isDirectBackDrug></isDirectBackDrug>");
                        resultString.Append("<directBackDrugPharmacyList></directBackDrugPharmacyList>");
                        resultString.Append("<CanPrint></CanPrint>");
                        resultString.Append("<IdList></IdList>");
                        resultString.Append("</root>");
                        return resultString.ToString();
                    }
                    // Sums MAX_COUNT per key, built the same way as in dict so that the two
                    // dictionaries can be compared; several rows with one key add up.
                    Dictionary<string, decimal> dict2 = new Dictionary<string, decimal>();
                    foreach (DataRow item in getBackDrugDS.Tables[0].Rows)
                    {
                        decimal inBillId = Convert.ToDecimal(item["IN_BILL_ID"]);
                        string invoiceItemId = item["INVOICE_ITEM_ID"].ToString();
                        decimal chargePriceId = Convert.ToDecimal(item["CHARGE_PRICE_ID"]);
                        string execDeptId = item["EXEC_DEPT_ID"].ToString();
                        decimal maxCount = Convert.ToDecimal(item["MAX_COUNT"]);

                        string key = inBillId.ToString() + "_" + chargePriceId.ToString() + "_" + invoiceItemId + "_" + execDeptId;

                        if (dict2.ContainsKey(key))
                        {
                            dict2[key] += maxCount;
                        }
                        else
                        {
                            dict2.Add(key, maxCount);
                        }
                    }

                    // Fails if any requested key has no refundable row, or if its requested total
                    // exceeds the refundable total: a request of 5 against a MAX_COUNT sum of 4
                    // fails, while 4 against 4 passes. Keys found only in dict2 are ignored.
                    bool isCanBackNum = true;
                    foreach (var key in dict.Keys)
                    {
                        if (!dict2.ContainsKey(key))
                        {
                            isCanBackNum = false;
                            break;
                        }
                        else
                        {
                            if (dict[key] > dict2[key])
                            {
                                isCanBackNum = false;
                                break;
                            }
                        }
                    }



                    // This reply has the same element set as the other failure replies, and
                    // nothing has been saved at this point.
                    if (!isCanBackNum)
                    {
                        resultString.Append("<result>0</result>");
                        resultString.Append("<ErrMsg>其他人员已经执行过退费操作，无法执行</ErrMsg>");
                        resultString.Append("<isDirectBackDrug></isDirectBackDrug>");
                        resultString.Append("<directBackDrugPharmacyList></directBackDrugPharmacyList>");
                        resultString.Append("<CanPrint></CanPrint>");
                        resultString.Append("<IdList></IdList>");
                        resultString.Append("</root>");
                        return resultString.ToString();
                    }
                }

                // Saves all entities in one call; its boolean alone decides the reply's result and
                // message.
                result = faceChargeCommObj.AddBackDrug(backDrugList);
                string RefundIdList = "";
                StringBuilder backDrug = new StringBuilder();
                // When result is true and there is at least one entity, each entity gets a
                // RefundInfo element with its InBillId and RefundId. An empty /root/data list
                // therefore reports CanPrint 0.
                if (result && backDrugList.Count > 0)
                {
                    foreach (var pItem in backDrugList)
                    {
                        backDrug.Append("<RefundInfo>");
                        backDrug.Append("<InBillId>").Append(pItem.InBillId).Append("</InBillId>");
                        backDrug.Append("<RefundId>").Append(pItem.RefundId).Append("</RefundId>");
                        backDrug.Append("</RefundInfo>");
                        // The RefundInfo element is written before this check, so entities with
                        // RefundStatus 2 still appear in the reply and are only left out of
                        // RefundIdList.
                        if (pItem.RefundStatus == 2)
                        {
                            continue;
                        }
                        if (RefundIdList == "")
                        {
                            RefundIdList = pItem.RefundId.ToString();
                        }
                        else
                        {
                            RefundIdList = RefundIdList + "," + pItem.RefundId.ToString();
                        }
                    }
                    resultString.Append("<CanPrint>1</CanPrint>");
                }
                else
                {
                    resultString.Append("<CanPrint>0</CanPrint>");
                }
                resultString.Append("<result>" + (result ? "1" : "0") + "</result>");
                resultString.Append("<ErrMsg>" + (result ? "申请退药成功" : "申请退药失败") + "</ErrMsg>");
                resultString.Append("<isDirectBackDrug></isDirectBackDrug>");
                resultString.Append("<directBackDrugPharmacyList></directBackDrugPharmacyList>");
                resultString.Append("<IdList></IdList>");
                // The element name RefunIdList is written exactly as shown; renaming it changes
                // the reply format.
                resultString.Append("<RefunIdList>").Append(backDrug.ToString()).Append("</RefunIdList>");
                resultString.Append("</root>");
                return resultString.ToString();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including the discharge block and parse
                // errors, ends here with result 0 and the exception message appended to 申请退药失败.
                // Entities are saved only in AddBackDrug, which runs after every check.
                resultString.Append("<result>0</result>");
                resultString.Append("<ErrMsg>申请退药失败:" + ex.Message + "</ErrMsg>");
                resultString.Append("<isDirectBackDrug></isDirectBackDrug>");
                resultString.Append("<directBackDrugPharmacyList></directBackDrugPharmacyList>");
                resultString.Append("<CanPrint></CanPrint>");
                resultString.Append("<IdList></IdList>");
                resultString.Append("</root>");
                return resultString.ToString();
            }
        }

        /// <summary>
        /// 退费接口
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="PatId"></param>
        /// <param name="WardId"></param>
        /// <param name="UserSysId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string RefundInterfaces(decimal PatInHosId, decimal PatId, string WardId, string UserSysId, string InValue)
        {
            // Refunds non-drug charges: each row in InValue is checked on its own and then in
            // total against the refundable bill records, and the rows are saved with
            // AddBackDrugForOtherDept. Unlike ApplyDrug, the refundable records are loaded before
            // reading the rows, and the check always runs. Replies carry only result and ErrMsg.
            WebServiceXmlFormEntity xmlForm = new WebServiceXmlFormEntity();
            xmlForm.UserSysId = UserSysId;
            HisData(xmlForm);
            StringBuilder resultString = new StringBuilder();
            // Read before the try block, so an exception from this lookup is not turned into a
            // reply. The value is passed as a filter to the bill record query.
            string BackCostDeptSSGL = ConfigHsz.GetConfigValueForValue("BackChargeOrDrugSettingByChargeClass", "BackCostDeptSSGL");
            resultString.Append("<root>");
            try
            {
                FaceChargeComm faceChargeCommObj = new FaceChargeComm(hisDataObj);
                bool result = false;
                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(InValue);
                System.Xml.XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/root/data");
                DateTime requestDate = System.DateTime.Now;
                // Both card numbers remain empty and are passed as filters to the bill record
                // query.
                string patCostCardNo = "";
                string patCardNo = "";

                decimal patInHosId = PatInHosId;
                decimal inPatId = PatId;
                string wardId = WardId;
                DepartmentBL deptBllLocal = new DepartmentBL(hisDataObj);
                ZYHISModel.Department dept = deptBllLocal.GetDepartmentById(hisDataObj.DeptId);
                string IsAffirmVerifyCure = "0";
                //住院有效控制
                string IsAffirmVerifyCureConfigVal = ConfigHsz.GetConfigValueForValue("ChargeBack", "IsAffirmVerifyCure");
                string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                // Same discharge-status block as in ApplyDrug: with IsCanCancel "0", a PatStatus
                // strictly between 2000 and 3000 is refused unless LimitChargeClassId is set and
                // does not list the patient's ChargeClassId.
                if (IsCanCancel == "0")
                {
                    InPatsBL inPatsBllLocal = new InPatsBL(hisDataObj);
                    ZYHISModel.PatInHospital patInHospital = inPatsBllLocal.GetPatInHospital(PatInHosId);
                    if (patInHospital == null)
                    {
                        throw new Exception("获取病人信息失败！");
                    }
                    bool IsReqOut = false;
                    if (patInHospital.PatStatus > 2000 && patInHospital.PatStatus < 3000)
                    {
                        if (LimitChargeClassId != "")
                        {
                            string[] ls = LimitChargeClassId.Split(',');
                            if (ls.Length > 0)
                            {
                                foreach (string s in ls)
                                {
                                    if (s == (patInHospital.ChargeClassId.ToString()))
                                    {
                                        IsReqOut = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            IsReqOut = true;
                        }
                    }
                    if (IsReqOut == true)
                    {
                        string IsChangeReqOutHospitalText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                        string lisChangeReqOutHospitalText = IsChangeReqOutHospitalText == "1" ? "出院" : "预约出院";
                        throw new Exception("病人已" + lisChangeReqOutHospitalText + "，不能进行操作！");
                    }

                }
                // Uses part 3 of the dash-separated setting for DeptClassId 7 and part 2
                // otherwise; FlagVerify is false only when that part is "1".
                if (IsAffirmVerifyCureConfigVal != "")
                {
                    if (dept.DeptClassId == 7)
                    {
                        IsAffirmVerifyCure = IsAffirmVerifyCureConfigVal.Split('-')[2];
                    }
                    else
                    {
                        IsAffirmVerifyCure = IsAffirmVerifyCureConfigVal.Split('-')[1];
                    }
                }
                bool FlagVerify = IsAffirmVerifyCure == "1" ? false : true;
                // An empty setting becomes "0" before it is passed to the bill record query.
                string IsCanRefundZeroPrice = ConfigHsz.GetConfigValueForValue("BackChargeOrDrugSettingByChargeClass", "IsCanRefundZeroPrice");
                if (IsCanRefundZeroPrice == "")
                {
                    IsCanRefundZeroPrice = "0";
                }
                // Queried by inPatId (the PatId argument), not by the stay id, within the current
                // department. No rows means nothing is left to refund.
                DataSet getBackCostInfoDS = faceChargeCommObj.GetPatCoreBillRecordsForBackCostForOtherDeptDetail("", inPatId, hisDataObj.DeptId, BackCostDeptSSGL, "", IsCanRefundZeroPrice, patCardNo, patCostCardNo);
                if (getBackCostInfoDS == null || getBackCostInfoDS.Tables[0] == null || getBackCostInfoDS.Tables[0].Rows.Count == 0)
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>其他人员已经执行过退费操作，无法执行</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }
                Dictionary<string, decimal> dict = new Dictionary<string, decimal>();
                List<ZYHISModel.InRefundRecord> backDrugList = new List<ZYHISModel.InRefundRecord>();

                // One timestamp is taken for the whole batch, so ApplyTime, AffirmTime and
                // ExecAffirmTime match across all entities.
                DateTime dateTimeNow = hisDataObj.DateTimeNow;
                string backChargeType = "0";
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    System.Xml.XmlNode xmlNode = xmlNodeList.Item(i);
                    ZYHISModel.InRefundRecord backDrugEntity = new ZYHISModel.InRefundRecord();
                    backDrugEntity.InPatId = inPatId;
                    backDrugEntity.PatInHosId = patInHosId;
                    backDrugEntity.WardId = wardId;
                    backDrugEntity.Quantity = Convert.ToDecimal(xmlNode.SelectSingleNode("amount").InnerText);
                    backDrugEntity.ChargePriceId = Convert.ToDecimal(xmlNode.SelectSingleNode("chargePriceId").InnerText);
                    // Starting values for a charge refund are RefundType 2 and RefundStatus 3;
                    // RefundStatus becomes 6 when GetBackChargeType returns "7" for the row's
                    // executing department.
                    backDrugEntity.RefundType = 2;
                    backDrugEntity.RefundSureType = 1;
                    backDrugEntity.RefundStatus = 3;
                    backDrugEntity.ChargeUnit = Convert.ToInt32(xmlNode.SelectSingleNode("chargeUnit").InnerText);
                    backDrugEntity.ExecDeptId = xmlNode.SelectSingleNode("execDeptId").InnerText;
                    backDrugEntity.RefundReason = xmlNode.SelectSingleNode("RefundReason").InnerText;
                    // Looked up per row, so rows for different executing departments can end up
                    // with different RefundStatus values.
                    backChargeType = faceChargeCommObj.GetBackChargeType(backDrugEntity.ExecDeptId);
                    if (backChargeType == "7")
                    {
                        backDrugEntity.RefundStatus = 6;
                    }
                    backDrugEntity.InBillId = Convert.ToDecimal(xmlNode.SelectSingleNode("inBillId").InnerText);
                    backDrugEntity.DocId = xmlNode.SelectSingleNode("backDocId").InnerText;
                    backDrugEntity.ApplyTime = dateTimeNow;
                    backDrugEntity.Price = Convert.ToDecimal(xmlNode.SelectSingleNode("price").InnerText);
                    backDrugEntity.Amount = backDrugEntity.Price * backDrugEntity.Quantity;
                    backDrugEntity.GetAmount = backDrugEntity.Price * backDrugEntity.Quantity;


                    // Takes MAX_COUNT from the first refundable row matching the bill id, price
                    // item id and price. If no row matches, indexing [0] throws and the catch
                    // returns a failure reply.
                    Decimal canBackQuantity = Convert.ToDecimal(getBackCostInfoDS.Tables[0].Select("  IN_BILL_ID=" + backDrugEntity.InBillId.ToString() + "AND CHARGE_PRICE_ID = " + backDrugEntity.ChargePriceId.ToString() + " AND PRICE = " + backDrugEntity.Price.ToString())[0]["MAX_COUNT"]);
                    // The first failing row ends the method with nothing saved. Zero or less left
                    // is reported as already refunded by another user; a quantity above what is
                    // left, such as 3 requested with 2 left, gets a message quoting the 2.
                    if (canBackQuantity <= 0)
                    {
                        resultString.Append("<result>0</result>");
                        resultString.Append("<ErrMsg>其他人员已经执行过退费操作，无法执行</ErrMsg>");
                        resultString.Append("</root>");
                        return resultString.ToString();
                    }
                    if (canBackQuantity < backDrugEntity.Quantity)
                    {
                        resultString.Append("<result>0</result>");
                        resultString.Append("<ErrMsg>您输入的数量总计超过最大可退数量" + canBackQuantity.ToString() + ",此项目可退数量还剩" + canBackQuantity.ToString() + ",请重新输入！</ErrMsg>");
                        resultString.Append("</root>");
                        return resultString.ToString();
                    }
            
                    backDrugEntity.PreferAmount = 0;
                    backDrugEntity.NurseDeptId = hisDataObj.DeptId;
                    backDrugEntity.NurseId = hisDataObj.UserSysId;
                    backDrugEntity.HospitalId = hisDataObj.HospitalId;
                    backDrugEntity.AffirmId = "";
                    backDrugEntity.AffirmTime = dateTimeNow;
                    backDrugEntity.ExecAffirmId = "";
                    backDrugEntity.ExecAffirmTime = dateTimeNow;
                    backDrugEntity.RefundExecdeptsure = 3;
                    backDrugEntity.ChargePriceName = xmlNode.SelectSingleNode("chargePriceName").InnerText;
                    backDrugEntity.ChargeUnitName = xmlNode.SelectSingleNode("unitName").InnerText;
                    backDrugEntity.Spec = xmlNode.SelectSingleNode("spec").InnerText;
                    // No dispense detail is tied to a charge refund, so this is set to 0.
                    backDrugEntity.DispenseDetailId = 0;
                    backDrugEntity.FlagVerify = FlagVerify;
                    backDrugList.Add(backDrugEntity);

                    // The per-row checks above cannot catch two rows for the same item that
                    // together exceed the limit, and summing by key here covers that case. Two
                    // rows of 3 against MAX_COUNT 5 each pass alone, but their total of 6 is
                    // refused below.
                    string key = backDrugEntity.InBillId.ToString() + "_" + backDrugEntity.ChargePriceId.ToString() + "_" + xmlNode.SelectSingleNode("invoiceItemId").InnerText + "_" + backDrugEntity.ExecDeptId;

                    if (dict.ContainsKey(key))
                    {
                        dict[key] += backDrugEntity.Quantity;
                    }
                    else
                    {
                        dict.Add(key, backDrugEntity.Quantity);
                    }
                }

                // Uses the same key format as dict, summing MAX_COUNT over every refundable row.
                Dictionary<string, decimal> dict2 = new Dictionary<string, decimal>();
                foreach (DataRow item in getBackCostInfoDS.Tables[0].Rows)
                {
                    decimal inBillId = Convert.ToDecimal(item["IN_BILL_ID"]);
                    string invoiceItemId = item["INVOICE_ITEM_ID"].ToString();
                    decimal chargePriceId = Convert.ToDecimal(item["CHARGE_PRICE_ID"]);
                    string execDeptId = item["EXEC_DEPT_ID"].ToString();
                    decimal maxCount = Convert.ToDecimal(item["MAX_COUNT"]);

                    string key = inBillId.ToString() + "_" + chargePriceId.ToString() + "_" + invoiceItemId + "_" + execDeptId;

                    if (dict2.ContainsKey(key))
                    {
                        dict2[key] += maxCount;
                    }
                    else
                    {
                        dict2.Add(key, maxCount);
                    }
                }

                // Every requested key must be present, with a total no larger than its refundable
                // total; extra refundable keys do not matter.
                bool isCanBackNum = true;
                foreach (var key in dict.Keys)
                {
                    if (!dict2.ContainsKey(key))
                    {
                        isCanBackNum = false;
                        break;
                    }
                    else
                    {
                        if (dict[key] > dict2[key])
                        {
                            isCanBackNum = false;
                            break;
                        }
                    }
                }



                if (!isCanBackNum)
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>其他人员已经执行过退费操作，无法执行</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }

                // Called only after all rows pass both checks; a false return gives 退费失败 (refund
                // failed).
                result = faceChargeCommObj.AddBackDrugForOtherDept(backDrugList);

                if (result)
                {
                    resultString.Append("<result>1</result>");
                    resultString.Append("<ErrMsg></ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }
                else
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>退费失败</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors thrown inside the try, including the discharge block, LoadXml, missing
                // elements and the row lookup, end here with result 0.
                resultString.Append("<result>0</result>");
                resultString.Append("<ErrMsg>退费失败:" + ex.Message + "</ErrMsg>");
                resultString.Append("</root>");
                return resultString.ToString();
            }
        }
        #endregion

        #region 药品护士签名
        /// <summary>
        /// Signs the given drug orders for one stay as the user in UserSysId, via
        /// SignInOrdersByInChargeForSurgery. Result codes are 1 for success or for a message
        /// reporting insufficient stock, 0 for a failed check or any other message, and 2 for an
        /// exception.
        /// </summary>
        public string DrugSign(decimal PatInHosId, string UserSysId, string InOrderId, string WardId)
        {
            WebServiceXmlFormEntity xmlForm = new WebServiceXmlFormEntity();
            xmlForm.UserSysId = UserSysId;
            HisData(xmlForm);
            StringBuilder resultString = new StringBuilder();
            resultString.Append("<root>");
            try
            {
                ZYHISBLLComm.Order.ParamNurseSign paramNurseSign = new ZYHISBLLComm.Order.ParamNurseSign();
                // A null or empty id list is refused before any lookup.
                if (string.IsNullOrEmpty(InOrderId))
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>医嘱为空</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }

                // Each comma-separated item must parse as a decimal. An empty item, as in
                // "12,,13", or a non-number throws and returns result 2.
                string[] InOrderIdList = InOrderId.Split(',');
                IList<decimal> Orders = new List<decimal>();
                for (int i = 0; i < InOrderIdList.Length; i++)
                {
                    Orders.Add(Convert.ToDecimal(InOrderIdList[i]));
                }
                paramNurseSign.OperatorId = hisDataObj.UserSysId;
                paramNurseSign.OrderIdList = Orders;
                paramNurseSign.HosIdList.Add(PatInHosId);
                paramNurseSign.isLimitCharge = false;
                
                // The value passed to signing is true, since this later assignment wins.
                paramNurseSign.isLimitCharge=true;
                ISystemUserBL SystemUserBllObj = new SystemUserBL(hisDataObj);
                // hisDataObj.SystemUser gets the user record, or an empty SystemUser when the id
                // is unknown, so it is not null for the signing call.
                var systemUserObj = SystemUserBllObj.GetSystemUserById(hisDataObj.UserSysId);
                if (systemUserObj != null)
                {
                    hisDataObj.SystemUser = systemUserObj;
                }
                else
                {
                    hisDataObj.SystemUser = new ZYHISModel.SystemUser();
                }
                string errMsg = "";
                FaceInOrderManage faceInOrderManageObj = new FaceInOrderManage(hisDataObj);
                // Must return exactly "OK" to continue. Any other text becomes ErrMsg, and a null
                // or empty result is reported as "1".
                string checkIsTrue = faceInOrderManageObj.CheckIsTrue(InOrderId, PatInHosId, 3);
                if (!checkIsTrue.Equals("OK"))
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>" + (String.IsNullOrEmpty(checkIsTrue) ? "1" : checkIsTrue) + "</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }
                InPatsBL inPatsBllLocal = new InPatsBL(hisDataObj);
                ZYHISModel.PatInHospital patInHospital = inPatsBllLocal.GetPatInHospital(PatInHosId);
                // An empty WardId falls back to the patient's current ward. The value is written
                // to hisDataObj, which HisData keeps on the instance for later calls.
                if (WardId != "")
                {
                    hisDataObj.WardId = WardId;
                }
                else
                {
                    hisDataObj.WardId = patInHospital.PatWardId;
                }

                // Same discharge-status block as in the refund methods, but run after the order
                // check and the ward assignment; its exception gives result 2 here.
                string IsCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                if (IsCanCancel == "0")
                {


                    bool IsReqOut = false;
                    if (patInHospital.PatStatus > 2000 && patInHospital.PatStatus < 3000)
                    {
                        if (LimitChargeClassId != "")
                        {
                            string[] ls = LimitChargeClassId.Split(',');
                            if (ls.Length > 0)
                            {
                                foreach (string s in ls)
                                {
                                    if (s == (patInHospital.ChargeClassId.ToString()))
                                    {
                                        IsReqOut = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            IsReqOut = true;
                        }
                    }
                    if (IsReqOut == true)
                    {
                        string IsChangeReqOutHospitalText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                        string lisChangeReqOutHospitalText = IsChangeReqOutHospitalText == "1" ? "出院" : "预约出院";
                        throw new Exception("病人已" + lisChangeReqOutHospitalText + "，不能进行操作！");
                    }
                }

                // When the setting is "1", order statuses 3 and 5 are passed for signing;
                // otherwise OrderStatusForSurgical keeps the parameter object's own value.
                string IsByDeptForExecNoncom = ConfigHsz.GetConfigValueForValue("InOrdersPageSetting", "IsByDeptForExecNoncom"); 
                if (IsByDeptForExecNoncom == "1")
                {
                    paramNurseSign.OrderStatusForSurgical = "3,5";
                }
                errMsg = faceInOrderManageObj.SignInOrdersByInChargeForSurgery(paramNurseSign);
                // An empty message means success.
                if (string.IsNullOrEmpty(errMsg))
                {
                    resultString.Append("<result>1</result>");
                    resultString.Append("<ErrMsg></ErrMsg>");
                    resultString.Append("</root>");
                }
                else
                {
                    // A message containing 库存不足 (insufficient stock) still reports result 1 along
                    // with the message, so callers must read ErrMsg even when result is 1.
                    if (errMsg.Contains("库存不足"))
                    {
                        resultString.Append("<result>1</result>");
                        resultString.Append("<ErrMsg>" + errMsg + "</ErrMsg>");
                    }
                    else
                    {
                        resultString.Append("<result>0</result>");
                        resultString.Append("<ErrMsg>" + errMsg + "</ErrMsg>");
                    }
                    resultString.Append("</root>");
                }
                return resultString.ToString();
            }
            catch (Exception ex)
            {
                // Exceptions use result 2 here, unlike the 0 used by the other methods in this
                // file.
                resultString.Append("<result>2</result>");
                resultString.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                resultString.Append("</root>");
                return resultString.ToString();
            }
        }
        #endregion

        #region 撤销签名医嘱
        /// <summary>
        /// Deletes the listed orders of one stay through DropInOrderByIdList and reports 删除成功 or
        /// 删除失败 (deleted or delete failed).
        /// </summary>
        public string DeleteOrders(decimal PatInHosId, string UserSysId, string InOrderId)
        {
            WebServiceXmlFormEntity xmlForm = new WebServiceXmlFormEntity();
            xmlForm.UserSysId = UserSysId;
            HisData(xmlForm);
            StringBuilder resultString = new StringBuilder();
            resultString.Append("<root>");
            // This check and the parsing below sit before the try block, so a non-numeric id
            // throws a FormatException to the caller instead of returning an XML reply.
            if (string.IsNullOrEmpty(InOrderId))
            {
                resultString.Append("<result>0</result>");
                resultString.Append("<ErrMsg>医嘱为空</ErrMsg>");
                resultString.Append("</root>");
                return resultString.ToString();
            }

            string[] InOrderIdList = InOrderId.Split(',');
            IList<decimal> Orders = new List<decimal>();
            for (int i = 0; i < InOrderIdList.Length; i++)
            {
                Orders.Add(Convert.ToDecimal(InOrderIdList[i]));
            }
            bool result = false;
            try
            {

                FaceInOrderManage faceInOrderManageObj = new FaceInOrderManage(hisDataObj);
                // The boolean alone decides result 1 or 0; an exception from the call returns
                // result 0 with its message.
                result = faceInOrderManageObj.DropInOrderByIdList(PatInHosId, Orders);
                if (result)
                {
                    resultString.Append("<result>1</result>");
                    resultString.Append("<ErrMsg>删除成功</ErrMsg>");
                    resultString.Append("</root>");
                }
                else
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>删除失败</ErrMsg>");
                    resultString.Append("</root>");
                }
                return resultString.ToString();
            }
            catch (Exception ex)
            {
                resultString.Append("<result>0</result>");
                resultString.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                resultString.Append("</root>");
                return resultString.ToString();
            }
        }
        #endregion

        #region 医嘱重整
        /// <summary>
        /// Stops the listed orders of one stay through NurseInOrderStopById. The current user is
        /// the stopping nurse, and the first order's ordering doctor is the stopping doctor.
        /// </summary>
        public string StopOrderser(decimal PatInHosId, string UserSysId, string InOrderId)
        {
            WebServiceXmlFormEntity xmlForm = new WebServiceXmlFormEntity();
            xmlForm.UserSysId = UserSysId;
            HisData(xmlForm);
            StringBuilder resultString = new StringBuilder();
            resultString.Append("<root>");
            try
            {
                ZYHISBLLComm.Order.ParamStopOrder paramStopOrder = new ZYHISBLLComm.Order.ParamStopOrder();
                if (string.IsNullOrEmpty(InOrderId))
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>医嘱为空</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }

                // Unlike DeleteOrders, parsing is inside the try here, so a malformed id returns
                // result 0 with the exception message.
                string[] InOrderIdList = InOrderId.Split(',');
                IList<decimal> Orders = new List<decimal>();
                for (int i = 0; i < InOrderIdList.Length; i++)
                {
                    Orders.Add(Convert.ToDecimal(InOrderIdList[i]));
                }
                if (Orders == null || Orders.Count == 0)
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>医嘱对象不存在</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }
                FaceInOrderManage faceInOrderManageObj = new FaceInOrderManage(hisDataObj);
                // Only the first order is looked up; its OrderDocId is used as the stopping doctor
                // for every order in the list.
                ZYHISModel.InOrder inOrderObj = faceInOrderManageObj.GetInOrdersByOrderId(Orders[0]);
                if (inOrderObj == null)
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>无此医嘱信息</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }
                SystemUserBL SystemUserBllObj = new SystemUserBL(hisDataObj);
                // A missing doctor account ends the request before anything is changed.
                var systemUserObj = SystemUserBllObj.GetSystemUserByIdWithFullInfo(inOrderObj.OrderDocId);

                if (systemUserObj == null)
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>无此开单医生账户信息</ErrMsg>");
                    resultString.Append("</root>");
                    return resultString.ToString();
                }

                // The doctor and nurse stop times, both the recorded and the system ones, are all
                // set from hisDataObj.DateTimeNow.
                paramStopOrder.DocStopTime = hisDataObj.DateTimeNow;
                paramStopOrder.DocStopTimeSys = hisDataObj.DateTimeNow;
                paramStopOrder.HosIdList.Add(PatInHosId);
                // IsAllStop false limits the stop to OrderIdList; OrderType is fixed at 2 and
                // IsCanStopFlagAdd at true.
                paramStopOrder.IsAllStop = false;
                paramStopOrder.NurseStopTime = hisDataObj.DateTimeNow;
                paramStopOrder.NurseStopTimeSys = hisDataObj.DateTimeNow;
                paramStopOrder.OrderIdList = Orders;
                paramStopOrder.OrderType = 2;
                paramStopOrder.StopNurseId = hisDataObj.UserSysId;
                paramStopOrder.StopDocId = systemUserObj.UserSysId;
                paramStopOrder.IsCanStopFlagAdd = true;

                bool result = false;
                result = faceInOrderManageObj.NurseInOrderStopById(paramStopOrder);
                if (result)
                {
                    resultString.Append("<result>1</result>");
                    resultString.Append("<ErrMsg></ErrMsg>");
                    resultString.Append("</root>");
                }
                else
                {
                    resultString.Append("<result>0</result>");
                    resultString.Append("<ErrMsg>停止失败</ErrMsg>");
                    resultString.Append("</root>");
                }
                return resultString.ToString();
            }
            catch (Exception ex)
            {
                resultString.Append("<result>0</result>");
                resultString.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                resultString.Append("</root>");
                return resultString.ToString();
            }
        }
        #endregion

        #region 数据初始化
        /// <summary>
        /// Builds the shared hisDataObj once and returns it unchanged on later calls. The xmlForm
        /// of later calls is therefore ignored, and the first caller's user, department and
        /// hospital stay in effect.
        /// </summary>
        public ZYHISModel.HISDataObj HisData(WebServiceXmlFormEntity xmlForm)
        {
            if (hisDataObj != null)
            {
                return hisDataObj;
            }
            // The database comes from LocDataBaseInfo.GetDataBaseNow at creation time.
            hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.UserSysId = xmlForm.UserSysId;
            ISystemUserBL SystemUserBllObj = new SystemUserBL(hisDataObj);
            var systemUserObj = SystemUserBllObj.GetSystemUserById(xmlForm.UserSysId);
            // When the user is not found, only UserSysId is set, and DeptId, HospitalId and
            // WorkStationId keep the values the new object starts with. For a found user,
            // WorkStationId is fixed at -1.
            if (systemUserObj != null)
            {
                hisDataObj.DeptId = systemUserObj.DeptId;
                hisDataObj.HospitalId = systemUserObj.HospitalId;
                hisDataObj.WorkStationId = -1;
            }
            return hisDataObj;
        }
        #endregion
    }
}
