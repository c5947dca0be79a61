/*
 * Answers lab requests for the hospital system, reusing the inherited hisDataObj and transfer
 * state of the partial LabBll class. GetPatChargeCost and SaveNucleicAcidDetection first check the
 * caller's staff account and copy its department and hospital onto hisDataObj, which every
 * business object they create is given. GetPatChargeCost turns billable inpatient order rows into
 * a JSON cost list, and SaveNucleicAcidDetection inserts or updates test records from XML, copying
 * each result across linked outpatient and inpatient records. QueryDrugInfoByOrder adds
 * prescription totals, drug types and diagnoses to drug rows, and CancelOutOrderCost cancels a
 * signed order's charges inside a transfer that rolls back on failure.
 */
using HttpJsonTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ZYUtilTools;
using ZYHISBLLComm;
using ZYHISBLLComm.Order;
using ZYHISModel;
using System.Xml;
using System.Data;
using ZYHISDAL.Order;
using ZYHISModel.OUT;
using ZYHISBLLComm.NucleicAcidDetection;
using System.Text;
using ZYHISBLLHSZ.Comm;
using ZYHISModel.IN;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// Lab BLL类
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// 获取病房患者费用情况 
        /// </summary>
        /// <param name="WardId"></param>病区ID
        /// <returns></returns>
        public string GetPatChargeCost(string UserSysId, string WardId, string PatInHosIds, int OrderType, int IsCanSelCharge, string beginDate, string endDate, string inValue)
        {
            // Errors thrown anywhere below go to the outer catch, so the caller always gets a JSON
            // string, never an exception: FlagSuc "1" with the list, or FlagSuc "0" with the
            // message and an empty list.
            string res = "";
            JsonForPatChargeCost jsonObj = new JsonForPatChargeCost();
            try
            {
                //判断参数传入
                if (WardId == "" && PatInHosIds == "")
                {
                    // With both empty there would be no patient IDs and no ward to look them up
                    // from.
                    throw (new Exception("WardId参数和PatInHosIds参数不能都为空！"));
                }
                // hisDataObj is created only once and then reused, but the user, department and
                // hospital on it are overwritten on every call, so they must be set before the
                // business objects below are built.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser user = GetSysUser(UserSysId);
                if (user == null)
                {
                    throw (new Exception("获取工作人员系统账号信息模型失败！"));
                }
                if (user.IsInvalid == true)
                {
                    throw (new Exception("工作人员系统账号信息已经作废！"));
                }
                // Queries made from here on are scoped to the caller's department and hospital
                // unless the "all departments" switch below clears the department filter.
                hisDataObj.DeptId = user.DeptId;
                hisDataObj.HospitalId = user.HospitalId;

                FaceInOrderManage faceInOrderManage = new FaceInOrderManage(hisDataObj);

                //拼接出院患者Id
                System.Collections.Generic.IList<decimal> outHosIds = new System.Collections.Generic.List<decimal>();
                // Explicit IDs take priority over the ward. For example, "101,102" gives the two
                // IDs 101 and 102. Any part that is not a number makes Convert.ToDecimal throw,
                // and the whole call reports FlagSuc "0".
                if (PatInHosIds != "")
                {
                    string[] strArr = PatInHosIds.Split(',');
                    for (int i = 0; i < strArr.Length; i++)
                    {
                        outHosIds.Add(Convert.ToDecimal(strArr[i]));
                    }
                }
                else
                {
                    // With no IDs given, every patient listed by the ward's bed query is used. An
                    // empty ward is reported as an error rather than as an empty list.
                    FaceWardsComm faceFwardsComm = new FaceWardsComm(hisDataObj);
                    DataSet outWardsDS = faceFwardsComm.QueryBedListInPat(WardId);

                    if (outWardsDS == null || outWardsDS.Tables[0] == null || outWardsDS.Tables[0].Rows.Count == 0)
                    {
                        throw (new Exception("没有查询到该病区下的患者！"));
                    }
                    foreach (DataRow rows in outWardsDS.Tables[0].Rows)
                    {
                        outHosIds.Add(Convert.ToDecimal(rows["PAT_IN_HOS_ID"]));
                    }
                }
                // Maps the caller's department class to a bill type: class 6 gives 3, class 2
                // gives 2, and any other class keeps -1.
                int BillType = -1;
                DepartmentBL deptBll = new DepartmentBL(hisDataObj);
                Department dept = deptBll.GetDepartmentById(hisDataObj.DeptId);
                if (dept.DeptClassId == 6)
                {
                    BillType = 3;
                }
                else if (dept.DeptClassId == 2)
                {
                    BillType = 2;
                }
                // Only the query parameter changes -1 to 1. The row filter below still checks the
                // original IsCanSelCharge, so -1 lets rows of every execution state through.
                int isCanSelChargeParam = IsCanSelCharge;
                if (isCanSelChargeParam == -1)
                {
                    isCanSelChargeParam = 1;
                }
                string isAllDept = "0";
                //取表头参数
                try
                {
                    // The optional XML header may set data/IsGetAllDeptCharge. Malformed XML is
                    // swallowed by the empty catch, which leaves isAllDept at "0" instead of
                    // failing the call.
                    if (inValue != "" && inValue != null)
                    {
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.LoadXml(inValue);
                        if (GetXmlNode(xmldoc, "data", "IsGetAllDeptCharge") != null)
                        {
                            isAllDept = GetXmlNodeValue(xmldoc, "data", "IsGetAllDeptCharge");
                        }
                    }
                }
                catch (Exception)
                {
                }
                // The same isAllDept value is used twice: it clears the department filter and it
                // is passed as isExcludeDeptId.
                ParamNetWorkOrderQuery param = new ParamNetWorkOrderQuery();

                param.DeptId = hisDataObj.DeptId;
                param.HosIdList = outHosIds;

                // Rows are also checked for ORDER_PROP 2 in the loop below, so rows with another
                // value that the query returns are still dropped.
                param.OrderProp = 2;
                param.OrderType = OrderType;
                param.WardId = WardId;
                param.BillType = BillType;
                param.IsCanSelCharge = isCanSelChargeParam;
                param.ForChargeType = "";
                param.ChargePriceId = -1;
                param.BedNum = "";
                // A department ID of "0", or a request for all departments, sends an empty
                // department filter. A ward ID of "0" is likewise sent as an empty ward filter
                // below.
                if (hisDataObj.DeptId == "0" || isAllDept == "1")
                {
                    param.DeptId = "";
                }
                if (WardId == "0")
                {
                    param.WardId = "";
                }
                param.beginDate = beginDate;
                param.endDate = endDate;
                param.isOnlyQueryCure = "1";//仅查询可计费的医嘱
                param.isExcludeDeptId = isAllDept;
                DataSet resultDS = faceInOrderManage.GetNetWorkOrder(param);
                if (resultDS == null || resultDS.Tables[0] == null || resultDS.Tables[0].Rows.Count == 0)
                {
                    throw (new Exception("未查询到患者费用信息！"));
                }
                //物价接口业务对象
                FacePatComm faceCharedge = new FacePatComm(hisDataObj);
                DepartmentBL deptService = new DepartmentBL(hisDataObj);

                IList<PatChargeCost> chargeCostList = new List<PatChargeCost>();
                // Any failure while mapping a single row is wrapped with the prefix "获取信息失败！" and
                // aborts the whole list; the method never returns a partial list.
                foreach (DataRow rows in resultDS.Tables[0].Rows)
                {
                    try
                    {
                        if (Convert.ToInt32(rows["ORDER_PROP"]) != 2)
                        {
                            continue;
                        }
                        int orderStatus = Convert.ToInt32(rows["ORDER_STATUS"].ToString());
                        // IsCanSelCharge 1 keeps only rows with status 7 or FLAG_EXEC "1". A value
                        // of 0 keeps only the remaining rows, and any other value keeps both
                        // kinds.
                        if (IsCanSelCharge == 1)
                        {
                            if ((orderStatus != 7) && (rows["FLAG_EXEC"].ToString() != "1"))
                            {
                                continue;
                            }
                        }
                        else if (IsCanSelCharge == 0)
                        {
                            if (orderStatus == 7 || rows["FLAG_EXEC"].ToString() == "1")
                            {
                                continue;
                            }
                        }

                        decimal outPatInHosId = Convert.ToDecimal(rows["PAT_IN_HOS_ID"]);
                        // The baby's name and the executing department's name are written back
                        // into the DataRow, so the reads of BABY_NAME and EXE_DEPT_NAME further
                        // down pick up the looked-up values.
                        if (Convert.ToInt32(rows["BABY_ID"]) > 0)
                        {
                            DataSet babyDs = faceInOrderManage.SelectBabyById(Convert.ToInt32(rows["BABY_ID"]));
                            rows["BABY_NAME"] = babyDs.Tables[0].Rows[0]["BABY_NAME"];
                        }
                        //名称
                        string deptId = rows["EXE_DEPT_ID"].ToString();
                        Department deptModel = deptService.GetDepartmentById(deptId);
                        rows["EXE_DEPT_NAME"] = deptModel.DeptName;
                        PatChargeCost chargeCost = new PatChargeCost();
                        chargeCost.patInHosId = outPatInHosId.ToString("G0");
                        chargeCost.bedNo = rows["BED_NO"].ToString();
                        chargeCost.patName = rows["IN_PAT_NAME"].ToString();
                        string patSex = "";
                        if (rows["SEX"].ToString() == "1")
                        {
                            patSex = "男";
                        }
                        else if (rows["SEX"].ToString() == "2")
                        {
                            patSex = "女";
                        }
                        chargeCost.patSex = patSex;
                        chargeCost.patAge = rows["PAT_AGE"].ToString();
                        chargeCost.chargClassName = rows["CHARGE_CLASS_NAME"].ToString();
                        chargeCost.chargeName = rows["ORDER_NAME"].ToString();
                        chargeCost.orderName = rows["DOC_ORDER_NAME"].ToString();
                        // Quantity is formatted with "G0", and price is rounded to two decimals
                        // before it is stored.
                        chargeCost.quantity = Convert.ToDecimal(rows["GET_QUANTITY"]).ToString("G0");
                        chargeCost.unit = rows["GET_UNIT"].ToString();
                        chargeCost.price = Convert.ToDecimal(rows["PRICE"]).ToString("0.00");
                        // Amount is computed from the already rounded price string times the
                        // quantity string. For example, price 3.456 becomes "3.46", and with
                        // quantity 2 the amount is "6.92".
                        chargeCost.amount = Convert.ToDecimal(Convert.ToDecimal(chargeCost.price) * Convert.ToDecimal(chargeCost.quantity)).ToString("0.00");
                        chargeCost.exeDeptName = rows["EXE_DEPT_NAME"].ToString();
                        chargeCost.orderDeptName = rows["ORDER_DEPT_NAME"].ToString();
                        chargeCost.orderDocName = rows["UESR_NAME"].ToString();
                        chargeCost.orderInsertTime = rows["DOC_INSERT_TIME"].ToString();
                        chargeCost.nurseSubmitTime = rows["LAST_EXEC_TIME"].ToString();
                        chargeCost.memo = rows["MEMO"].ToString();
                        chargeCost.flagExec = rows["FLAG_EXEC"].ToString();
                        // Status 7 with FLAG_EXEC "0" is reported as executed. Only executed rows
                        // carry the executor's name and the last bill time; the others get empty
                        // strings.
                        if (orderStatus == 7 && chargeCost.flagExec == "0")
                        {
                            chargeCost.flagExec = "1";
                        }
                        if (chargeCost.flagExec == "1")
                        {
                            chargeCost.exeDocName = rows["EXEC_UESR_NAME"].ToString();
                            chargeCost.exeDocTime = rows["LAST_BILL_TIME"].ToString();
                        }
                        else
                        {
                            chargeCost.exeDocName = "";
                            chargeCost.exeDocTime = "";
                        }
                        chargeCost.babyName = rows["BABY_NAME"].ToString();

                        chargeCostList.Add(chargeCost);
                    }
                    catch (Exception ex)
                    {
                        throw (new Exception("获取信息失败！" + ex.Message));
                    }
                }
                jsonObj.PatChargeCostList = chargeCostList;
                jsonObj.FlagSuc = "1";
                jsonObj.ErrMsg = "";
                res = HttpJsonTools.JsonHelper.SerializeObject(jsonObj);
            }
            catch (Exception ex)
            {
                // A fresh object is built here so that a list filled before the failure is not
                // sent back.
                jsonObj = new JsonForPatChargeCost();
                jsonObj.FlagSuc = "0";
                jsonObj.ErrMsg = ex.Message;
                jsonObj.PatChargeCostList = new List<PatChargeCost>();
                res = HttpJsonTools.JsonHelper.SerializeObject(jsonObj);
            }
            return res;
        }

        public string SaveNucleicAcidDetection(string userSysId, string inValue)
        {

            // The XML declaration is written first, so both the success and the failure branches
            // produce a complete document that always starts with it.
            StringBuilder output = new StringBuilder();
            output.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;
                SystemUser user = GetSysUser(userSysId);
                if (user == null)
                {
                    throw (new Exception("获取工作人员系统账号信息模型失败！"));
                }
                if (user.IsInvalid == true)
                {
                    throw (new Exception("工作人员系统账号信息已经作废！"));
                }
                hisDataObj.DeptId = user.DeptId;
                hisDataObj.HospitalId = user.HospitalId;

                CaregiversInfoBL caregiversInfoBL = new CaregiversInfoBL(hisDataObj);

                NucleicAcidDetectionBL nucleicAcidDetectionBL = new NucleicAcidDetectionBL(hisDataObj);

                // Expects a root element holding any number of data nodes. Each node needs mzOrZy,
                // resultTime, barCode and detectionResult, plus outPatId when mzOrZy is 1, or
                // patInHosId and caregivesId when it is 2. A missing element or a value that
                // cannot be converted throws, and the call reports FlagSuc "0".
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(inValue);
                XmlNodeList nodelist = xmldoc.SelectNodes("/root/data");
                foreach (XmlNode xn in nodelist)
                {
                    // The flags are reset for every node. isAddMz and isAddZy become false once an
                    // existing record with the same barcode has been updated, which means no
                    // insert is needed.
                    bool isAdd = true;
                    bool isAddMz = true;
                    bool isAddZy = true;

                    // Only 1 (outpatient first) and 2 (inpatient first) are handled. Nodes with
                    // any other value are skipped without an error.
                    int i = Convert.ToInt32(xn.SelectSingleNode("mzOrZy").InnerText);
                    string detectionResultStr = "";
                    string resultTimestr = xn.SelectSingleNode("resultTime").InnerText;
                    string barCode = xn.SelectSingleNode("barCode").InnerText;
                    // Codes 1 to 7 map to a status text. Any other code leaves the text empty but
                    // is still stored as DetectionStatus.
                    int detectionResultInt = Convert.ToInt32(xn.SelectSingleNode("detectionResult").InnerText);
                    switch (detectionResultInt)
                    {
                        case 1:
                            detectionResultStr = "已采集";
                            break;
                        case 2:
                            detectionResultStr = "已送达";
                            break;
                        case 3:
                            detectionResultStr = "已接收";
                            break;
                        case 4:
                            detectionResultStr = "已登记";
                            break;
                        case 5:
                            detectionResultStr = "阴性";
                            break;
                        case 6:
                            detectionResultStr = "阳性";
                            break;
                        case 7:
                            detectionResultStr = "召回";
                            break;
                    }

                    // In the outpatient path, the outpatient record is saved first and then copied
                    // onto an inpatient record for each caregiver linked to that outpatient ID.
                    if (i == 1)
                    {

                        decimal outPatId = Convert.ToDecimal(xn.SelectSingleNode("outPatId").InnerText);

                        NucleicAcidDetectionMZ nucleicAcidDetectionResultMZ = new NucleicAcidDetectionMZ();
                        nucleicAcidDetectionResultMZ.OutPatId = outPatId;

                        nucleicAcidDetectionResultMZ.OperatorId = userSysId;
                        nucleicAcidDetectionResultMZ.DetectionResult = detectionResultStr;
                        nucleicAcidDetectionResultMZ.IsDocInput = false;
                        nucleicAcidDetectionResultMZ.ResultTime = Convert.ToDateTime(resultTimestr);
                        nucleicAcidDetectionResultMZ.CreateTime = hisDataObj.DateTimeNow;
                        nucleicAcidDetectionResultMZ.BarCode = barCode;
                        nucleicAcidDetectionResultMZ.DetectionStatus = detectionResultInt;

                        // An empty barcode always inserts a new record. A non-empty barcode
                        // updates the record it matches, if one exists.
                        if (barCode != "")
                        {
                            DataSet dsNucleic = nucleicAcidDetectionBL.GetNucleicAcidDetection(outPatId, "", barCode);
                            if (dsNucleic != null && dsNucleic.Tables[0] != null && dsNucleic.Tables[0].Rows.Count > 0)
                            {
                                isAdd = nucleicAcidDetectionBL.UpdateNucleicAcidDetectionMZ(nucleicAcidDetectionResultMZ);
                                isAddMz = false;
                            }
                        }
                        if (isAddMz)
                        {
                            isAdd = nucleicAcidDetectionBL.SaveNucleicAcidDetectionDoc(nucleicAcidDetectionResultMZ);
                        }
                        if (!isAdd)
                        {
                            throw new Exception("写入门诊核酸检测信息表失败！");
                        }

                        // Each caregiver row gives one inpatient record keyed by caregiver ID and
                        // inpatient ID, with the same barcode lookup deciding between update and
                        // insert.
                        DataSet dataSetCaregive = caregiversInfoBL.GetCaregiversInfoByOutPatId(outPatId);
                        if (dataSetCaregive != null && dataSetCaregive.Tables[0] != null && dataSetCaregive.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow rows in dataSetCaregive.Tables[0].Rows)
                            {
                                // Reset for every caregiver, so one row that is updated does not
                                // stop the next row from being inserted.
                                isAddZy = true;
                                NucleicAcidDetectionZY nucleicAcidDetectionZY = new NucleicAcidDetectionZY();
                                nucleicAcidDetectionZY.CaregiversId = Convert.ToDecimal(rows["CAREGIVERS_ID"]);
                                nucleicAcidDetectionZY.PatInHosId = Convert.ToDecimal(rows["PAT_IN_HOS_ID"]);
                                nucleicAcidDetectionZY.OperatorId = userSysId;
                                nucleicAcidDetectionZY.DetectionResult = detectionResultStr;
                                nucleicAcidDetectionZY.IsDocInput = false;
                                nucleicAcidDetectionZY.ResultTime = Convert.ToDateTime(resultTimestr);
                                nucleicAcidDetectionZY.CreateTime = hisDataObj.DateTimeNow;
                                nucleicAcidDetectionZY.BarCode = barCode;
                                nucleicAcidDetectionZY.DetectionStatus = detectionResultInt;
                                if (barCode != "")
                                {
                                    DataSet dsZY = nucleicAcidDetectionBL.GetNucleicAcidDetectionZY(nucleicAcidDetectionZY.PatInHosId.ToString(), nucleicAcidDetectionZY.CaregiversId, barCode);
                                    if (dsZY != null && dsZY.Tables[0] != null && dsZY.Tables[0].Rows.Count > 0)
                                    {
                                        isAdd = nucleicAcidDetectionBL.UpdateNucleicAcidDetectionZY(nucleicAcidDetectionZY);
                                        isAddZy = false;
                                    }
                                }
                                if (isAddZy)
                                {
                                    isAdd = nucleicAcidDetectionBL.AddNucleicAcidDetectionZY(nucleicAcidDetectionZY);
                                }
                                if (!isAdd)
                                {
                                    throw new Exception("写入住院核酸检测信息表失败！");
                                }
                            }
                        }

                    }
                    else if (i == 2)
                    {
                        // An empty caregivesId becomes -1, which tells the code below to find the
                        // linked outpatient through the inpatient ID instead of through the
                        // caregiver.
                        decimal caregivesId = xn.SelectSingleNode("caregivesId").InnerText == "" ? -1 : Convert.ToDecimal(xn.SelectSingleNode("caregivesId").InnerText);
                        decimal patInHosId = Convert.ToDecimal(xn.SelectSingleNode("patInHosId").InnerText);

                        NucleicAcidDetectionZY nucleicAcidDetectionZY = new NucleicAcidDetectionZY();
                        nucleicAcidDetectionZY.CaregiversId = caregivesId;
                        nucleicAcidDetectionZY.PatInHosId = patInHosId;
                        nucleicAcidDetectionZY.OperatorId = userSysId;
                        nucleicAcidDetectionZY.DetectionResult = detectionResultStr;
                        nucleicAcidDetectionZY.IsDocInput = false;
                        nucleicAcidDetectionZY.ResultTime = Convert.ToDateTime(resultTimestr);
                        nucleicAcidDetectionZY.CreateTime = hisDataObj.DateTimeNow;
                        nucleicAcidDetectionZY.BarCode = barCode;
                        nucleicAcidDetectionZY.DetectionStatus = detectionResultInt;
                        if (barCode != "")
                        {
                            DataSet dsZY = nucleicAcidDetectionBL.GetNucleicAcidDetectionZY(nucleicAcidDetectionZY.PatInHosId.ToString(), nucleicAcidDetectionZY.CaregiversId, barCode);
                            if (dsZY != null && dsZY.Tables[0] != null && dsZY.Tables[0].Rows.Count > 0)
                            {
                                isAdd = nucleicAcidDetectionBL.UpdateNucleicAcidDetectionZY(nucleicAcidDetectionZY);
                                isAddZy = false;
                            }
                        }
                        if (isAddZy)
                        {
                            isAdd = nucleicAcidDetectionBL.AddNucleicAcidDetectionZY(nucleicAcidDetectionZY);
                        }
                        if (!isAdd)
                        {
                            throw new Exception("写入住院核酸检测信息表失败！");
                        }

                        // In the inpatient path, after the inpatient record is saved, the linked
                        // outpatient ID is found so the same result can be copied to the
                        // outpatient record. It stays -1 when no link is found.
                        decimal outPatId = -1;
                        // A caregiver's record supplies its own outpatient ID. Without a
                        // caregiver, the first outpatient row found for the inpatient ID is used.
                        if (caregivesId > 0)
                        {
                            CaregiversInfo caregiversInfo = caregiversInfoBL.GetCaregiversInfoById(caregivesId);
                            if (caregiversInfo != null && caregiversInfo.CaregiversOutPatId > 0)
                            {
                                outPatId = caregiversInfo.CaregiversOutPatId;
                            }
                        }
                        else
                        {
                            DataSet dataSet = caregiversInfoBL.GetOutPatByPatInHosId(patInHosId);
                            if (dataSet != null && dataSet.Tables[0] != null && dataSet.Tables[0].Rows.Count > 0)
                            {
                                outPatId = Convert.ToDecimal(dataSet.Tables[0].Rows[0]["OUT_PAT_ID"]);
                            }
                        }

                        // No outpatient record is written when no linked outpatient ID greater
                        // than zero was found.
                        if (outPatId > 0)
                        {
                            NucleicAcidDetectionMZ nucleicAcidDetectionResultMZ = new NucleicAcidDetectionMZ();
                            nucleicAcidDetectionResultMZ.OutPatId = outPatId;
                            nucleicAcidDetectionResultMZ.OperatorId = userSysId;
                            nucleicAcidDetectionResultMZ.DetectionResult = detectionResultStr;
                            nucleicAcidDetectionResultMZ.IsDocInput = false;
                            nucleicAcidDetectionResultMZ.ResultTime = Convert.ToDateTime(resultTimestr);
                            nucleicAcidDetectionResultMZ.CreateTime = hisDataObj.DateTimeNow;
                            nucleicAcidDetectionResultMZ.BarCode = barCode;
                            nucleicAcidDetectionResultMZ.DetectionStatus = detectionResultInt;
                            if (barCode != "")
                            {
                                DataSet dsNucleic = nucleicAcidDetectionBL.GetNucleicAcidDetection(nucleicAcidDetectionResultMZ.OutPatId, "", barCode);
                                if (dsNucleic != null && dsNucleic.Tables[0] != null && dsNucleic.Tables[0].Rows.Count > 0)
                                {
                                    isAdd = nucleicAcidDetectionBL.UpdateNucleicAcidDetectionMZ(nucleicAcidDetectionResultMZ);
                                    isAddMz = false;
                                }
                            }
                            if (isAddMz)
                            {
                                isAdd = nucleicAcidDetectionBL.SaveNucleicAcidDetectionDoc(nucleicAcidDetectionResultMZ);
                            }
                            if (!isAdd)
                            {
                                throw new Exception("写入门诊核酸检测信息表失败！");
                            }
                        }
                    }
                }
                // Reached only after every data node has been processed. Any exception skips the
                // remaining nodes and returns FlagSuc 0 with the exception message.
                output.Append("<output>");
                output.Append("<FlagSuc>1</FlagSuc>");
                output.Append("<ErrMsg></ErrMsg>");
                output.Append("</output>");
            }
            catch (Exception ex)
            {
                // The message is appended to the XML as it stands.
                output.Append("<output>");
                output.Append("<FlagSuc>0</FlagSuc>");
                output.Append("<ErrMsg>").Append(ex.Message).Append("</ErrMsg>");
                output.Append("</output>");
            }
            return output.ToString();


        }

        /// <summary>
        /// 由医嘱单号字符串查询出门诊药品信息列表
        /// </summary>
        /// <param name="mainOrderIdStr"></param>
        /// <returns></returns>
        public List<OrderDrugInfo> QueryDrugInfoByOrder(string mainOrderIdStr)
        {
            // A null result from the DAL is treated as a database error with code 30001. An empty
            // list is returned unchanged.
            IMainOrderDAL dal = GetDALInstance<IMainOrderDAL>();
            List<OrderDrugInfo> itemList = dal.SelectDrugInfoByOrder(mainOrderIdStr);
            if (itemList == null)
            {
                throw new CybeNixException("数据库查询出错", "30001");
            }
            // Configuration value used only when an item's DiagnoseType is 0. An empty value
            // counts as "0".
            string returnData = ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
            returnData = returnData == "" ? "0" : returnData;
            
            //首先按PresNo分组求总价
            var itemGroup = from p in itemList
                            group p by new { p.PresNO } into g
                            select new
                            {
                                presNo = g.Key.PresNO,
                                medTotalPrice = g.Sum(p => p.Amount)
                            };
            // Each item gets the total of every item sharing its PresNO. For example, two items
            // under PresNO "A" with amounts 10 and 5 both get 15. First always finds a match
            // because every item's PresNO is one of the group keys.
            foreach (var item in itemList)
            {
                //在group中找到对应的总价
                item.MedTotalPrice = (from p in itemGroup
                                      where p.presNo == item.PresNO
                                      select p).First().medTotalPrice;
                //判断药品类型（毒性 化疗 其它）
                if (item.FlagPoison == true)
                {
                    // FlagPoison is checked first, so it overrides the charge type.
                    item.MedType = "3";
                }
                else if (item.ChargeType > 10 && item.ChargeType < 60)
                {
                    // The bounds are exclusive: ChargeType 11 to 59 gives "1", and 61 to 79 gives
                    // "2". The values 60 and 80, and anything outside both ranges, fall through to
                    // "0".
                    item.MedType = "1";
                }
                else if (item.ChargeType > 60 && item.ChargeType < 80)
                {
                    item.MedType = "2";
                }
                else
                {
                    item.MedType = "0";
                }
                // DiagnoseType 0 defers to the configuration ("1" selects DiagnoseName1), type 1
                // always uses DiagnoseName1, and any other type uses DiagnoseNameChinMed.
                if (item.DiagnoseType == 0)
                {
                    if (returnData == "1")
                    {
                        item.Diagnosis = item.DiagnoseName1;
                    }
                    else
                    {
                        item.Diagnosis = item.DiagnoseNameChinMed;
                    }
                }
                else if (item.DiagnoseType == 1)
                {
                    item.Diagnosis = item.DiagnoseName1;
                }
                else
                {
                    item.Diagnosis = item.DiagnoseNameChinMed;
                }
            }
            return itemList;
        }
        
        /// <summary>
        /// 取消医嘱计费
        /// </summary>
        /// <param name="outOrderId"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        public bool CancelOutOrderCost(decimal outOrderId, string userSysId)
        {
            // Stays true only if both DAL changes succeed. A failure throws instead of returning
            // false.
            bool isSuccess = true;
            // The DAL is bound to transfer so the charge deletion and the status change are
            // committed together by ExecuteAll or rolled back together.
            if (transfer == null)
                transfer = new Transfer();
            IOutOrderDAL dal = GetDALInstance<IOutOrderDAL>(transfer);
            try
            {
                // Unlike the other methods, this one replaces hisDataObj with a new one on every
                // call.
                hisDataObj = new HISDataObj(DateTime.Now);
                SystemUser user = GetSysUser(userSysId);
                if (hisDataObj.SystemUser == null)
                {
                    throw new CybeNixException("未查询到用户信息", "10002");
                }
                OutOrders outOrder = dal.SelectOutOrders(outOrderId);
                if (outOrder == null)
                {
                    throw new CybeNixException("未查询到该医嘱", "10002");
                }
                // Only an order in the signed state can be cancelled. Any other state throws with
                // code 20003 before anything is changed.
                if (outOrder.OrderStatus != (int)OUT_ORDER_STATUS.ORDER_SIGNED)
                {
                    throw new CybeNixException("医嘱状态不是已签名", "20003");
                }
                // Temporary charges are removed before the status change. If either step reports
                // failure it throws, so ExecuteAll is reached only after both have succeeded.
                isSuccess = dal.DeleteTempChargeByOrderId(outOrderId);
                if (isSuccess == false)
                {
                    throw new CybeNixException("删除临时计价时出错", "30001");
                }
                isSuccess = dal.UpdateOutOrderStatus(outOrderId, (int)OUT_ORDER_STATUS.ORDER_CANCELED);
                if (isSuccess == false)
                {
                    throw new CybeNixException("更新医嘱状态失败", "30001");
                }
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                // Marks the transfer as failed and rolls it back, then rethrows, so the caller
                // sees the original error rather than a false result.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                throw ex;
            }
            return isSuccess;
        }
    }

    /// <summary>
    /// 自助建卡支付状态
    /// </summary>
    public class CradPayResult
    {
        /// <summary>
        /// Plain backing fields for the three string properties below, with no checks on get or
        /// set.
        /// </summary>
        private string _states;
        private string _ret_message;
        private string _invoiceDeaId_list;

        public string states { get => _states; set => _states = value; }
        public string RetMessage { get => _ret_message; set => _ret_message = value; }
        public string invoiceDeaIdList { get => _invoiceDeaId_list; set => _invoiceDeaId_list = value; }
    }

    /// <summary>
    /// 患者费用json对象
    /// </summary>
    public class JsonForPatChargeCost
    {
        /// <summary>
        /// Response shape of GetPatChargeCost: FlagSuc "1" or "0", ErrMsg, which is empty on
        /// success, and the cost rows.
        /// </summary>
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }
        public IList<PatChargeCost> PatChargeCostList { get; set; }
    }

    /// <summary>
    /// 患者费用对象
    /// </summary>
    public class PatChargeCost
    {
        /// <summary>
        /// Every field is a preformatted string. The inpatient ID is a decimal formatted with "G0",
        /// and patSex is "男" for SEX 1, "女" for SEX 2 and empty otherwise.
        /// </summary>
        public string patInHosId { get; set; }
        public string bedNo { get; set; }
        public string patName { get; set; }
        public string patSex { get; set; }
        public string patAge { get; set; }
        public string chargClassName { get; set; }
        public string chargeName { get; set; }
        public string orderName { get; set; }
        /// <summary>
        /// Filled by formatting GET_QUANTITY with "G0".
        /// </summary>
        public string quantity { get; set; }
        public string unit { get; set; }
        /// <summary>
        /// Unit price with two decimals. amount is calculated from this rounded value.
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// Two-decimal product of the rounded price and the quantity.
        /// </summary>
        public string amount { get; set; }
        public string exeDeptName { get; set; }
        public string orderDeptName { get; set; }
        public string orderDocName { get; set; }
        public string orderInsertTime { get; set; }
        public string nurseSubmitTime { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// "1" when FLAG_EXEC is "1", or when the order status is 7 and FLAG_EXEC is "0".
        /// exeDocName and exeDocTime are filled only in that case.
        /// </summary>
        public string flagExec { get; set; }
        public string exeDocName { get; set; }
        public string exeDocTime { get; set; }
        public string babyName { get; set; }
    }
}
