using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Collections;
using HttpJsonTools;

namespace HISWebService.PrilaLixService
{
    /// <summary>
    /// Uses the inherited hisDataObj field as a per-instance context that several methods create
    /// lazily and then fill with the caller's user, hospital and department. Because the field
    /// outlives a single call, a method that does not load an account works with whatever an
    /// earlier call left in it. GetDALInstance, also inherited, supplies the data-access objects
    /// for the usage-class dictionary and charge prices.
    /// </summary>
    public class PrilaLixService:ZYHISBLLComm.AbstractBLL,IPrilaLixService
    {
        /// <summary>
        /// 根据护士站、医嘱执行方式等条件获取病人及医嘱基本信息
        /// </summary>
        /// <param name="userSysId">系统账号ID</param>
        /// <param name="wardId">病区ID</param>
        /// <param name="usageClassId">医嘱执行方式</param>
        /// <param name="isLis">是否实验项目</param>
        /// <param name="isPacs">是否检查项目</param>
        /// <param name="dateTime">选择执行日期</param>
        /// <param name="usageIds">用法ids</param>
        /// <param name="frequencyIds">频次ids</param>
        /// <param name="bedIds">床位ids</param>
        /// <returns>根据护士站、医嘱执行方式等条件获取病人及医嘱基本信息</returns>
        public string GetPatAndOrderInfo(string userSysId, string wardId, string usageClassId, string isLis, string isPacs, string dateTime, string usageIds, string frequencyIds, string bedIds)
        {
            // Stays empty until one of the two serialization calls below fills it, so the return
            // at the end always hands back either the success or the failure JSON.
            string resultStr = "";
            JsonForPatInfo jsonForPatInfo = new JsonForPatInfo();
            try
            {
                // The context is created only on first use and then reused, but the user fields
                // below are overwritten on every call, so the query always runs under the account
                // named in this request.
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;

                // GetSysUser also stores the account on hisDataObj.SystemUser. A missing or
                // invalidated account throws before any order data is read, and the catch block
                // turns the message into a FlagSuc "0" reply.
                ZYHISModel.SystemUser asysUser = GetSysUser(userSysId);
                if (asysUser == null)
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                if (asysUser.IsInvalid)
                    throw new Exception("工作人员系统账号信息已经作废！");

                // Hospital and department are taken from the stored account, not from the request,
                // and copied into the shared context that the business object below is constructed
                // with.
                hisDataObj.HospitalId = asysUser.HospitalId;
                hisDataObj.DeptId = asysUser.DeptId;
                hisDataObj.SystemUser = asysUser;

                // The flag is read from the InOrderExecRecordConfig section and passed to the
                // query as a raw string; this method does not interpret it.
                string onlyLongTemp= ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig","PrilaLixIsOnlySelectDocOrder");

                
                // Passed straight into the query as its last argument; GetOrderRecordInfoByPat
                // reads the same switch but turns it into a per-patient flag instead.
                string isSelectToday =ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig","IsSelectTodayOutHosPatInfo");

                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(hisDataObj);
                // Returns one row per execution record, so a patient appears once for every
                // matching record; the loop below collapses those rows into one PatInfo per
                // patient.
                DataSet patAndOrderInfo = inOrderRecordBLObj.GetPatAndOrderInfoByWardAndUsage(wardId, dateTime, usageClassId, isLis, isPacs, usageIds, frequencyIds, bedIds,onlyLongTemp,isSelectToday);
                // An empty or missing table is not an error: the else branch returns an empty list
                // with FlagSuc "1".
                if (patAndOrderInfo != null && patAndOrderInfo.Tables[0] != null && patAndOrderInfo.Tables[0].Rows.Count > 0)
                {

                    StringBuilder stirngB = new StringBuilder();
                    // Remembers which patients have been summarised, so each patient is emitted
                    // once, in the position of his first row in the result table.
                    IList<decimal> patInHosIdList = new List<decimal>();

                    IList<PatInfo> patInfoList = new List<PatInfo>();
                    foreach (DataRow patOrderRow in  patAndOrderInfo.Tables[0].Rows)
                    {
                        decimal patInHosId = Convert.ToDecimal(patOrderRow["PAT_IN_HOS_ID"]);
                        if (!patInHosIdList.Contains(patInHosId))
                        {
                            patInHosIdList.Add(patInHosId);
                            // Picks out every row of this patient; the header fields are taken
                            // from the first of them and the row count becomes orderTotalCount.
                            DataRow[] patOrderRowTempAll = patAndOrderInfo.Tables[0].Select(" PAT_IN_HOS_ID=" + patInHosId.ToString());

                            if (patOrderRowTempAll != null && patOrderRowTempAll.Length > 0)
                            {
                                // The admission time comes from the row that first introduced this
                                // patient; PatInHosDays turns it and the server time into the day
                                // count shown in inHosDay.
                                DateTime patInTime = Convert.ToDateTime(patOrderRow["PAT_IN_TIME"]);
                                int patInDays = ZYHISBLLComm.PatInHosDays.GetPatInHosDays(patInTime,hisDataObj.DateTimeNow, patInHosId);
                                // A row counts as executed when EXEC_STATUS is 25 or 26, or when
                                // MOBILE_EXEC_STATUS is 1 or more; the same test is used by the
                                // per-unit rate report further down.
                                DataRow[] patOrderRowTempSec = patAndOrderInfo.Tables[0].Select(" PAT_IN_HOS_ID=" + patInHosId.ToString() +" AND (EXEC_STATUS=25 OR EXEC_STATUS=26 OR MOBILE_EXEC_STATUS>=1) ");

                                // Both branches below yield the number of executed rows, and the
                                // count stays 0 when none match. Example: a patient with 5 rows, 2
                                // of them at EXEC_STATUS 25, gets orderTotalCount 5 and
                                // orderExecCount 2.
                                int orderExecCount = 0;
                                if(patOrderRowTempSec!=null&&patOrderRowTempSec.Length>0){
                                    if (patOrderRowTempAll.Length==patOrderRowTempSec.Length)
                                    {
                                        orderExecCount = patOrderRowTempAll.Length;
                                    }else{
                                        orderExecCount = patOrderRowTempSec.Length;
                                    }
                                }

                                PatInfo patInfo = new PatInfo();
                                patInfo.patInHosId = patInHosId.ToString();
                                patInfo.patInHosCode = patOrderRowTempAll[0]["PAT_IN_HOS_CODE"].ToString();
                                patInfo.patName = patOrderRowTempAll[0]["IN_PAT_NAME"].ToString();
                                patInfo.bedNo = patOrderRowTempAll[0]["BED_NO"].ToString();
                                patInfo.sexName = patOrderRowTempAll[0]["SEX_NAME"].ToString();
                                patInfo.ageName = patOrderRowTempAll[0]["PAT_AGE"].ToString();
                                patInfo.mainDiagName = patOrderRowTempAll[0]["MAIN_DIAG_NAME"].ToString();
                                // The day count is suffixed with the literal "天", so the client
                                // receives text such as "3天" rather than a number.
                                patInfo.inHosDay = patInDays.ToString()+"天";
                                patInfo.orderTotalCount = patOrderRowTempAll.Length;
                                patInfo.orderExecCount =orderExecCount;

                                patInfoList.Add(patInfo);
                            }
                           
                        }
                    }
                    jsonForPatInfo.PatInfoList = patInfoList;
                }
                else {
                    // Always sets a list, even when no rows come back, so the serialized reply
                    // never carries a null PatInfoList.
                    jsonForPatInfo.PatInfoList = new List<PatInfo>();
                }


                // FlagSuc "1" with an empty ErrMsg marks success for every JSON reply in this
                // class; failures use "0" with the exception text.
                jsonForPatInfo.FlagSuc = "1";
                jsonForPatInfo.ErrMsg = "";



                resultStr = JsonHelper.SerializeObject(jsonForPatInfo);
            }
            catch (Exception ex)
            {
                // A fresh object replaces any partly built result, so a failure never returns a
                // half-filled patient list.
                jsonForPatInfo = new JsonForPatInfo();
                jsonForPatInfo.FlagSuc = "0";
                jsonForPatInfo.ErrMsg = ex.Message;
                jsonForPatInfo.PatInfoList = new List<PatInfo>();

                resultStr = JsonHelper.SerializeObject(jsonForPatInfo);
            }

            return resultStr;
        }

        /// <summary>
        /// 根据患者和医嘱执行方式等条件获取医嘱信息
        /// </summary>
        /// <param name="patInHosId">住院患者ID</param>
        /// <param name="usageClassId">医嘱执行方式</param>
        /// <param name="isLis">是否检验项目</param>
        /// <param name="isPacs">是否检查项目</param>
        /// <param name="dateTime">选择日期</param>
        /// <param name="usageIds">用法ids</param>
        /// <param name="frequencyIds">频次ids</param>
        /// <returns>根据患者和医嘱执行方式等条件获取医嘱信息</returns>
        public string GetOrderRecordInfoByPat(decimal patInHosId, string usageClassId, string isLis, string isPacs, string dateTime,string usageIds,string frequencyIds,string inValue)
        {
            // Holds the serialized reply from either the success path or the catch block.
            string resultStr = "";

            JsonForOrderRecordInfo jsonForOrderInfo = new JsonForOrderRecordInfo();
            try
            {
                // inValue is optional: only when it carries XML is the caller's account loaded;
                // when it is null or empty the existing hisDataObj is used as it stands.
                if (inValue != null && inValue != "")
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver the parser does not fetch external DTDs or entities
                    // referenced by the input text.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(inValue);

                    // Reads /data/userSysId, so the root element of inValue must be named data; a
                    // missing node throws and ends in the failure reply.
                    string userSysId = GetXmlNodeValue(xmlDoc, "data", "userSysId");


                    if (hisDataObj == null)
                    {
                        hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                    }
                    hisDataObj.UserSysId = userSysId;

                    ZYHISModel.SystemUser asysUser = GetSysUser(userSysId);
                    if (asysUser == null)
                        throw new Exception("获取工作人员系统账号信息模型失败！");
                    if (asysUser.IsInvalid)
                        throw new Exception("工作人员系统账号信息已经作废！");

                    hisDataObj.HospitalId = asysUser.HospitalId;
                    hisDataObj.DeptId = asysUser.DeptId;
                    hisDataObj.SystemUser = asysUser;
                }

                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(hisDataObj);
                IList<OrderRecordInfo> orderRecordInfoList = new List<OrderRecordInfo>();

                // Read on every call, whether or not an account was loaded above, and passed to
                // the query unchanged.
                string onlyLongTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig", "PrilaLixIsOnlySelectDocOrder");


                string isSelectToday = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig", "IsSelectTodayOutHosPatInfo");
                // Defaults to "0" and is the only value that reaches the query from the
                // IsSelectTodayOutHosPatInfo switch.
                string orderIsToday = "0";
                // Becomes "1" only when the switch is "1" and the patient record is found with
                // PatInStatus 2; any other status, or no record, leaves "0".
                if (isSelectToday == "1")
                {
                    ZYHISBLLComm.InPatsBL inPatsBLObj = new ZYHISBLLComm.InPatsBL(hisDataObj);
                    ZYHISModel.PatInHospital patInHosObj=inPatsBLObj.GetAllHosPatByHosId(patInHosId);
                    if(patInHosObj!=null&&patInHosObj.PatInStatus==2){
                        orderIsToday = "1";
                    }
                }

                // dateTime, usage and frequency filters go through unchanged; the row mapping
                // below does not filter further.
                DataSet patAndOrderInfo = inOrderRecordBLObj.GetOrderRecordInfoByPat(patInHosId, dateTime, usageClassId, isLis, isPacs,usageIds,frequencyIds,onlyLongTemp,orderIsToday);
                if (patAndOrderInfo != null && patAndOrderInfo.Tables[0] != null && patAndOrderInfo.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow patOrderRow in patAndOrderInfo.Tables[0].Rows)
                    {
                        OrderRecordInfo orderInfo = new OrderRecordInfo();
                        orderInfo.patInHosId = patOrderRow["PAT_IN_HOS_ID"].ToString();
                        orderInfo.babyId = patOrderRow["BABY_ID"].ToString();
                        orderInfo.inOrderId = patOrderRow["IN_ORDER_ID"].ToString();
                        orderInfo.orderMainId = patOrderRow["ORDER_MAIN_ID"].ToString();
                        orderInfo.orderName = patOrderRow["ORDER_NAME"].ToString();
                        orderInfo.spec = patOrderRow["SPEC"].ToString();
                        // A dosage of zero or less gives an empty dosageName instead of text such
                        // as "0" plus a unit.
                        if (Convert.ToDecimal(patOrderRow["DOSAGE"]) > 0)
                        {
                            // The decimal is printed with the "G0" general format and the unit
                            // text is appended directly, with no space between them.
                            orderInfo.dosageName = Convert.ToDecimal(patOrderRow["DOSAGE"]).ToString("G0") + patOrderRow["DOSAGE_UNIT"].ToString();
                        }
                        else {
                            orderInfo.dosageName = "";
                        }
                        orderInfo.frequencyName = patOrderRow["FREQUENCY_NAME"].ToString();
                        orderInfo.usageName = patOrderRow["USAGE_NAME"].ToString();
                        // GET_QUANTITY must hold a number; a null value makes Convert throw and
                        // the whole request fails.
                        orderInfo.getQuantity =Convert.ToDecimal(patOrderRow["GET_QUANTITY"]).ToString("G0");
                        orderInfo.quantityUnit = patOrderRow["GET_UNIT"].ToString();
                        orderInfo.orderType = Convert.ToInt32(patOrderRow["ORDER_TYPE"]);
                        // The insert time is rendered with the server's default DateTime format,
                        // not a fixed pattern.
                        orderInfo.insertTime = Convert.ToDateTime(patOrderRow["INSERT_TIME"]).ToString();
                        orderInfo.recordAutoId = patOrderRow["AUTO_ID"].ToString();
                        orderInfo.howTimes = Convert.ToInt32(patOrderRow["HOW_TIMES"]);
                        orderInfo.frequencyTimes = patOrderRow["FREQUENCIES_TIMES"].ToString();
                        // The reported status is derived in three steps: the stored EXEC_STATUS,
                        // then MOBILE_EXEC_STATUS 1 or 2 promoted to 25 or 26 when the stored
                        // value is neither, then ORDER_STATUS 9 overriding everything. Example:
                        // EXEC_STATUS 0, MOBILE_EXEC_STATUS 2 and ORDER_STATUS 9 ends as 9.
                        orderInfo.execStatus = Convert.ToInt32(patOrderRow["EXEC_STATUS"]);
                        if (orderInfo.execStatus != 25 && orderInfo.execStatus != 26)
                        {
                            if (Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 1)
                            {
                                orderInfo.execStatus = 25;
                            }
                            else if(Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 2)
                            { 
                                orderInfo.execStatus = 26;                            
                            }
                        }
                        // Applied after the mobile promotion, so an order with ORDER_STATUS 9
                        // reports 9 even if its record was already executed.
                        if (Convert.ToInt32(patOrderRow["ORDER_STATUS"]) == 9) {
                            orderInfo.execStatus = 9;
                        }
                        // The columns must convert to bool; the results are flattened to "1" or
                        // "0" strings for the client.
                        orderInfo.flagDerive = Convert.ToBoolean(patOrderRow["FLAG_DERIVE"]) ? "1" : "0";
                        orderInfo.flagStatus4 = Convert.ToBoolean(patOrderRow["FLAG_STATUS4"]) ? "1" : "0";

                        // Status 25 and 26 both fill the executing nurse and time from the mobile
                        // columns; only 26 also fills the end nurse and end time.
                        orderInfo.execNurse = (orderInfo.execStatus == 25||orderInfo.execStatus == 26) ? patOrderRow["MOBILE_EXEC_NURSE"].ToString(): "";
                        orderInfo.execTime = (orderInfo.execStatus == 25 || orderInfo.execStatus == 26) ? patOrderRow["MOBILE_EXEC_TIME"].ToString() : "";
                        orderInfo.endNurse = (orderInfo.execStatus == 26) ? patOrderRow["MOBILE_END_NURSE"].ToString() : "";
                        orderInfo.endTime = (orderInfo.execStatus == 26) ? patOrderRow["MOBILE_END_TIME"].ToString() : "";
                        // For status 9 the execNurse and execTime slots carry the stopping nurse
                        // and the nurse stop time instead, so clients read them according to
                        // execStatus.
                        if (orderInfo.execStatus == 9)
                        {
                            orderInfo.execNurse = patOrderRow["STOP_NURSE"].ToString();
                            orderInfo.execTime = patOrderRow["NURSE_STOP_TIME"].ToString();
                        }
                        // An empty FREQUENCY_ID or USAGE_ID becomes -1, so the JSON always carries
                        // an integer; a non-numeric value throws.
                        orderInfo.frequencyId = patOrderRow["FREQUENCY_ID"].ToString()!="" ? Convert.ToInt32(patOrderRow["FREQUENCY_ID"].ToString()):-1;
                        orderInfo.usageId = patOrderRow["USAGE_ID"].ToString() != "" ? Convert.ToInt32(patOrderRow["USAGE_ID"].ToString()) : -1;


                        orderRecordInfoList.Add(orderInfo);
                    }

                    jsonForOrderInfo.OrderRecordInfoList = orderRecordInfoList;
                }
                else {
                    jsonForOrderInfo.OrderRecordInfoList = new List<OrderRecordInfo>();
                }



                jsonForOrderInfo.FlagSuc = "1";
                jsonForOrderInfo.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonForOrderInfo);
            }
            catch (Exception ex)
            {
                // The failure reply still includes an empty OrderRecordInfoList, so clients can
                // read the list without a null check.
                jsonForOrderInfo = new JsonForOrderRecordInfo();
                jsonForOrderInfo.FlagSuc = "0";
                jsonForOrderInfo.ErrMsg = ex.Message;
                jsonForOrderInfo.OrderRecordInfoList = new List<OrderRecordInfo>();

                resultStr = JsonHelper.SerializeObject(jsonForOrderInfo);
            }
            return resultStr;
        }


        /// <summary>
        /// 根据自增ID更新医嘱执行表的执行状态
        /// </summary>
        /// <param name="userSysId">工作人员账号</param>
        /// <param name="autoIds">多个自增ID</param>
        /// <param name="status">更新成什么状态</param>
        /// <returns>是否成功</returns>
        public string ModifyOrderRecordStatusById(string userSysId, string autoIds, int status)
        {
            // Holds the serialized status reply for either outcome.
            string resultStr = "";
            JsonForUpdateStatus jsonForUpdateStatus = new JsonForUpdateStatus();
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;

                ZYHISModel.SystemUser asysUser = GetSysUser(userSysId);
                if (asysUser == null)
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                if (asysUser.IsInvalid)
                    throw new Exception("工作人员系统账号信息已经作废！");

                hisDataObj.HospitalId = asysUser.HospitalId;
                hisDataObj.DeptId = asysUser.DeptId;
                hisDataObj.SystemUser = asysUser;


                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(hisDataObj);
                // autoIds is passed through unchanged as the list of record ids; the time written
                // with the new status is the server clock from hisDataObj, rendered with ToString,
                // not a time from the caller.
                bool isSuc = inOrderRecordBLObj.ModifyInOrderExecRecordStatus(autoIds, status, userSysId, hisDataObj.DateTimeNow.ToString());
                // A false result is reported with the fixed message "更新失败！" rather than an
                // exception, so both failure routes end as FlagSuc "0".
                if (isSuc)
                {
                    jsonForUpdateStatus.FlagSuc = "1";
                    jsonForUpdateStatus.ErrMsg = "";
                }
                else {

                    jsonForUpdateStatus.FlagSuc = "0";
                    jsonForUpdateStatus.ErrMsg = "更新失败！";
                }


                resultStr = JsonHelper.SerializeObject(jsonForUpdateStatus);
            }
            catch (Exception ex)
            {

                jsonForUpdateStatus = new JsonForUpdateStatus();
                jsonForUpdateStatus.FlagSuc = "0";
                jsonForUpdateStatus.ErrMsg = ex.Message;

                resultStr = JsonHelper.SerializeObject(jsonForUpdateStatus);
            }

            return resultStr;
        }


        /// <summary>
        /// Updates execution status for whole orders described in an XML batch: each /root/data
        /// entry names an order main id, a target status, a frequency time, a date and an auto-end
        /// flag, and the matching execution records of that order group are updated through
        /// ModifyInOrderExecRecordStatusByTime. Every call, successful or not, is written to the
        /// interface call log with its input and reply.
        /// </summary>
        public string ModifyOrderRecordStatus(string userSysId, string inValue)
        {
            string resultStr = "";
            JsonForUpdateStatus jsonForUpdateStatus = new JsonForUpdateStatus();

            // Declared outside the try so the call log at the end can be written after both the
            // success and the failure path.
            ZYHISBLLComm.EventLog.FaceEvent faceEventObj;
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;

                ZYHISModel.SystemUser asysUser = GetSysUser(userSysId);
                if (asysUser == null)
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                if (asysUser.IsInvalid)
                    throw new Exception("工作人员系统账号信息已经作废！");

                hisDataObj.HospitalId = asysUser.HospitalId;
                hisDataObj.DeptId = asysUser.DeptId;
                hisDataObj.SystemUser = asysUser;



              
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);
                // Each /root/data element describes one order; an input with no such elements
                // updates nothing and still reports success.
                XmlNodeList xmlDataList = xmlDoc.SelectNodes("/root/data");

                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(hisDataObj);
                foreach (XmlNode dataNode in xmlDataList)
                {
                    // All five child elements are required: a missing one makes SelectSingleNode
                    // return null, the InnerText access throws, and the batch stops with a failure
                    // reply.
                    decimal orderMainId=Convert.ToDecimal(dataNode.SelectSingleNode("orderMainId").InnerText);
                    int status = Convert.ToInt32(dataNode.SelectSingleNode("status").InnerText);
                    string frequencyTime = dataNode.SelectSingleNode("frequencyTime").InnerText;
                    string dateTime = dataNode.SelectSingleNode("dateTime").InnerText;
                    string isAutoEnd = dataNode.SelectSingleNode("isAutoEnd").InnerText;

                    // Returns the main order together with its derived orders; an order id with no
                    // rows is skipped without any error.
                    DataSet patAndOrderInfo = inOrderRecordBLObj.GetInOrderAndDeriveOrderByOrderMainId(orderMainId);
                    if (patAndOrderInfo != null && patAndOrderInfo.Tables[0] != null && patAndOrderInfo.Tables[0].Rows.Count > 0)
                    {
                        // The patient id is taken from the first row and passed to the update
                        // together with the id list.
                        DataRow orderMainRow = patAndOrderInfo.Tables[0].Rows[0];
                        decimal patInHosId = Convert.ToDecimal(orderMainRow["PAT_IN_HOS_ID"]);

                        IList<decimal> inOrderIdList = new List<decimal>();
                        // Collects the IN_ORDER_ID of every row in the group and joins them with a
                        // comma into the id list the update receives.
                        foreach (DataRow orderMainRowTemp in patAndOrderInfo.Tables[0].Rows)
                        {
                            inOrderIdList.Add(Convert.ToInt32(orderMainRowTemp["IN_ORDER_ID"]));
                        }
                        string inOrderIds = ZYUtilTools.StringHelper.GetStrJoinFromList(inOrderIdList, ",");


                        //处理执行当天的医嘱，特殊医嘱
                        if (Convert.ToInt32(orderMainRow["ORDER_TYPE"]) == 1 && Convert.ToDateTime(orderMainRow["INSERT_TIME"]).Date == hisDataObj.DateTimeNow.Date)
                        {

                            DataSet patAndOrderInfoSpcel = inOrderRecordBLObj.GetOtherInOrderById(inOrderIds);
                            if (patAndOrderInfoSpcel != null && patAndOrderInfoSpcel.Tables[0] != null && patAndOrderInfoSpcel.Tables[0].Rows.Count > 0)
                            {
                                inOrderIdList = new List<decimal>();
                                foreach (DataRow orderMainRowTemp in patAndOrderInfoSpcel.Tables[0].Rows)
                                {
                                    inOrderIdList.Add(Convert.ToInt32(orderMainRowTemp["IN_ORDER_ID"]));
                                }
                                inOrderIds = ZYUtilTools.StringHelper.GetStrJoinFromList(inOrderIdList, ",");
                            }
                        }


                        // A false result throws, which ends the loop: entries before this one have
                        // already been sent to their own update calls, and later entries are not
                        // processed.
                        bool isSuc = inOrderRecordBLObj.ModifyInOrderExecRecordStatusByTime(inOrderIds, status, userSysId, dateTime, frequencyTime, isAutoEnd, patInHosId);
                        if (!isSuc)
                        {
                            throw new Exception("更新失败！");
                        }
                    }
                }

                jsonForUpdateStatus.FlagSuc = "1";
                jsonForUpdateStatus.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonForUpdateStatus);
                
            }
            catch (Exception ex)
            {

                jsonForUpdateStatus = new JsonForUpdateStatus();
                jsonForUpdateStatus.FlagSuc = "0";
                jsonForUpdateStatus.ErrMsg = ex.Message;

                resultStr = JsonHelper.SerializeObject(jsonForUpdateStatus);
            }

            // Runs after the try/catch, so the log records the raw inValue and the exact reply
            // string for both outcomes.
            faceEventObj = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
            faceEventObj.InsertHisInterfaceCallLog("ModifyOrderRecordStatus", userSysId, inValue, resultStr);

            return resultStr;
        }

        /// <summary>
        /// 根据病区，病人和执行方式等查询未执行的频次日期
        /// </summary>
        /// <param name="wardId">病区ID</param>
        /// <param name="patInHosId">住院病人Id</param>
        /// <param name="usageClassId">医嘱执行方式</param>
        /// <param name="isLis">是否检验项目</param>
        /// <param name="isPacs">是否检查项目</param>
        /// <returns>根据病区，病人和执行方式等查询未执行的频次日期</returns>
        public string GetNotExecFrequencyTimes(string wardId, decimal patInHosId, string usageClassId, string isLis, string isPacs)
        {
            // Holds the serialized list of frequency times or the failure reply.
            string resultStr = "";
            JsonForFrequencyTimes jsonInfo = new JsonForFrequencyTimes();
            try
            {
                // Receives each distinct FREQUENCIES_TIMES value in the order the query returns
                // them.
                IList<string> freTimeList = new List<string>();


                // No account is loaded here; the business object is built from hisDataObj as
                // earlier calls left it.
                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(hisDataObj);
                string onlyLongTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig", "PrilaLixIsOnlySelectDocOrder");

                // The empty string fills the query's sixth argument; the ward, patient,
                // usage-class and item-type filters go through unchanged.
                DataSet freInfo = inOrderRecordBLObj.GetNotExecFrequencyTimes(wardId, patInHosId, usageClassId, isLis, isPacs,"",onlyLongTemp);
                if (freInfo != null && freInfo.Tables[0] != null && freInfo.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow frequencyRow in freInfo.Tables[0].Rows)
                    {
                        // Keeps only the first occurrence of each value. Example: rows with A, B,
                        // A give the list [A, B].
                        if (!freTimeList.Contains(frequencyRow["FREQUENCIES_TIMES"].ToString()))
                        {
                            freTimeList.Add(frequencyRow["FREQUENCIES_TIMES"].ToString());
                        }
                    }

                    jsonInfo.FrequencyTimeList = freTimeList;

                }
                else {
                    jsonInfo.FrequencyTimeList = new List<string>();
                }

                jsonInfo.FlagSuc = "1";
                jsonInfo.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonInfo);
            }
            catch (Exception ex)
            {
                jsonInfo = new JsonForFrequencyTimes();
                jsonInfo.FlagSuc = "0";
                jsonInfo.ErrMsg = ex.Message;
                jsonInfo.FrequencyTimeList = new List<string>();

                resultStr = JsonHelper.SerializeObject(jsonInfo);
            }


            return resultStr;
        }


        /// <summary>
        /// 根据病人ID和频次日期等条件查询医嘱信息
        /// </summary>
        /// <param name="patInHosId">住院病人ID</param>
        /// <param name="usageClassId">医嘱执行方式</param>
        /// <param name="isLis">是否检验项目</param>
        /// <param name="isPacs">是否检查项目</param>
        /// <param name="frequencyTime">频次日期</param>
        /// <returns>返回医嘱信息</returns>
        public string GetNotExecOrderInfoByPatAndTime(decimal patInHosId, string usageClassId, string isLis, string isPacs,string frequencyTime)
        {


            // Holds the serialized order list or the failure reply.
            string resultStr = "";

            JsonForOrderRecordInfo jsonForOrderInfo = new JsonForOrderRecordInfo();
            try
            {

                IList<OrderRecordInfo> orderRecordInfoList = new List<OrderRecordInfo>();

                // Built from hisDataObj as it stands; this method does not load an account or read
                // inValue.
                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(hisDataObj);
                string onlyLongTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig", "PrilaLixIsOnlySelectDocOrder");

                // The date argument is passed as an empty string, so only the frequency time,
                // usage class and item-type filters narrow the records.
                DataSet patAndOrderInfo = inOrderRecordBLObj.GetNotExecOrderRecordInfoByPat(patInHosId, "", usageClassId, isLis, isPacs,frequencyTime,onlyLongTemp);
                if (patAndOrderInfo != null && patAndOrderInfo.Tables[0] != null && patAndOrderInfo.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow patOrderRow in patAndOrderInfo.Tables[0].Rows)
                    {
                        OrderRecordInfo orderInfo = new OrderRecordInfo();
                        orderInfo.patInHosId = patOrderRow["PAT_IN_HOS_ID"].ToString();
                        orderInfo.babyId = patOrderRow["BABY_ID"].ToString();
                        orderInfo.inOrderId = patOrderRow["IN_ORDER_ID"].ToString();
                        orderInfo.orderMainId = patOrderRow["ORDER_MAIN_ID"].ToString();
                        orderInfo.orderName = patOrderRow["ORDER_NAME"].ToString();
                        orderInfo.spec = patOrderRow["SPEC"].ToString();
                        if (Convert.ToDecimal(patOrderRow["DOSAGE"]) > 0)
                        {
                            orderInfo.dosageName = Convert.ToDecimal(patOrderRow["DOSAGE"]).ToString("G0") + patOrderRow["DOSAGE_UNIT"].ToString();
                        }
                        else
                        {
                            orderInfo.dosageName = "";
                        }
                        orderInfo.frequencyName = patOrderRow["FREQUENCY_NAME"].ToString();
                        orderInfo.usageName = patOrderRow["USAGE_NAME"].ToString();
                        orderInfo.getQuantity =Convert.ToDecimal(patOrderRow["GET_QUANTITY"]).ToString("G0");
                        orderInfo.quantityUnit = patOrderRow["GET_UNIT"].ToString();
                        orderInfo.orderType = Convert.ToInt32(patOrderRow["ORDER_TYPE"]);
                        orderInfo.insertTime = Convert.ToDateTime(patOrderRow["INSERT_TIME"]).ToString();
                        orderInfo.recordAutoId = patOrderRow["AUTO_ID"].ToString();
                        orderInfo.howTimes = Convert.ToInt32(patOrderRow["HOW_TIMES"]);
                        orderInfo.frequencyTimes = patOrderRow["FREQUENCIES_TIMES"].ToString();
                        // Same three-step status derivation as in GetOrderRecordInfoByPat: stored
                        // status, mobile promotion to 25 or 26, then ORDER_STATUS 9 overriding.
                        orderInfo.execStatus = Convert.ToInt32(patOrderRow["EXEC_STATUS"]);
                        if (orderInfo.execStatus != 25 && orderInfo.execStatus != 26)
                        {
                            if (Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 1)
                            {
                                orderInfo.execStatus = 25;
                            }
                            else if (Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 2)
                            {
                                orderInfo.execStatus = 26;
                            }
                        }
                        if (Convert.ToInt32(patOrderRow["ORDER_STATUS"]) == 9)
                        {
                            orderInfo.execStatus = 9;
                        }

                        orderInfo.flagDerive = Convert.ToBoolean(patOrderRow["FLAG_DERIVE"]) ? "1" : "0";
                        orderInfo.flagStatus4 = Convert.ToBoolean(patOrderRow["FLAG_STATUS4"]) ? "1" : "0";

                        // Unlike GetOrderRecordInfoByPat, the executing nurse and time are filled
                        // only for status 25; a record at 26 carries only the end nurse and end
                        // time.
                        orderInfo.execNurse = orderInfo.execStatus == 25 ? patOrderRow["MOBILE_EXEC_NURSE"].ToString() : "";
                        orderInfo.execTime = orderInfo.execStatus == 25 ? patOrderRow["MOBILE_EXEC_TIME"].ToString() : "";
                        orderInfo.endNurse = orderInfo.execStatus == 26 ? patOrderRow["MOBILE_END_NURSE"].ToString() : "";
                        orderInfo.endTime = orderInfo.execStatus == 26 ? patOrderRow["MOBILE_END_TIME"].ToString() : "";
                        // For status 9 the stop nurse and nurse stop time take over the execNurse
                        // and execTime slots.
                        if (orderInfo.execStatus == 9)
                        {
                            orderInfo.execNurse = patOrderRow["STOP_NURSE"].ToString();
                            orderInfo.execTime = patOrderRow["NURSE_STOP_TIME"].ToString();
                        }
                        // Empty ids become -1; non-numeric text throws and turns the whole reply
                        // into a failure.
                        orderInfo.frequencyId = patOrderRow["FREQUENCY_ID"].ToString() != "" ? Convert.ToInt32(patOrderRow["FREQUENCY_ID"].ToString()) : -1;
                        orderInfo.usageId = patOrderRow["USAGE_ID"].ToString() != "" ? Convert.ToInt32(patOrderRow["USAGE_ID"].ToString()) : -1;


                        orderRecordInfoList.Add(orderInfo);
                    }

                    jsonForOrderInfo.OrderRecordInfoList = orderRecordInfoList;
                }
                else
                {
                    jsonForOrderInfo.OrderRecordInfoList = new List<OrderRecordInfo>();
                }



                jsonForOrderInfo.FlagSuc = "1";
                jsonForOrderInfo.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonForOrderInfo);
            }
            catch (Exception ex)
            {
                jsonForOrderInfo = new JsonForOrderRecordInfo();
                jsonForOrderInfo.FlagSuc = "0";
                jsonForOrderInfo.ErrMsg = ex.Message;
                jsonForOrderInfo.OrderRecordInfoList = new List<OrderRecordInfo>();

                resultStr = JsonHelper.SerializeObject(jsonForOrderInfo);
            }
            return resultStr;


        }


        /// <summary>
        /// 获取今日病人医嘱执行记录表
        /// </summary>
        /// <param name="wardId">病区ID</param>
        /// <param name="patInHosId">住院病人ID</param>
        /// <param name="dateTime">日期</param>
        /// <param name="usageClassId">医嘱执行方式</param>
        /// <param name="isLis">是否检验项目</param>
        /// <param name="isPacs">是否检查项目</param>
        /// <param name="orderType">医嘱类型1.特殊医嘱2.长效医嘱3.临时医嘱</param>
        /// <returns>病人医嘱执行记录列表数据</returns>
        public string GetPatAndOrderExecRecordAllInfo(string wardId, decimal patInHosId, string dateTime, string usageClassId, string isLis, string isPacs, int orderType)
        {
            // Holds the serialized detail list or the failure reply.
            string resultStr = "";

            JsonForPatAndOrderRecordAllInfo jsonOrderInfo = new JsonForPatAndOrderRecordAllInfo();
            try
            {

                IList<PatAndOrderRecordAllInfo> orderRecordInfoList = new List<PatAndOrderRecordAllInfo>();

                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(hisDataObj);

                // Passed to GetPatAndOrderExecRecord together with the ward, patient, date,
                // usage-class, item-type and orderType filters.
                string onlyLongTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig", "PrilaLixIsOnlySelectDocOrder");

                DataSet patAndOrderInfo = inOrderRecordBLObj.GetPatAndOrderExecRecord(wardId, patInHosId, dateTime, usageClassId, isLis, isPacs, orderType,onlyLongTemp);
                if (patAndOrderInfo != null && patAndOrderInfo.Tables[0] != null && patAndOrderInfo.Tables[0].Rows.Count > 0)
                {
                    // Group numbering relies on the query returning each patient's rows together
                    // and, within a patient, rows of one order and one HOW_TIMES value next to
                    // each other.
                    int groupNoTemp = 1;

                    // Start at -1 so the first row always opens a new patient and gets group 1.
                    decimal currentPatInHosId = -1;
                    decimal currentOrderMainId = -1;
                    int currentHowTimes= -1;
                    foreach (DataRow patOrderRow in patAndOrderInfo.Tables[0].Rows)
                    {
                        PatAndOrderRecordAllInfo orderInfo = new PatAndOrderRecordAllInfo();
                        orderInfo.bedNo = patOrderRow["BED_NO"].ToString();
                        orderInfo.patName = patOrderRow["IN_PAT_NAME"].ToString();
                        orderInfo.inOrderId = patOrderRow["IN_ORDER_ID"].ToString();
                        orderInfo.orderMainId = patOrderRow["ORDER_MAIN_ID"].ToString();
                        orderInfo.orderName = patOrderRow["ORDER_NAME"].ToString();
                        orderInfo.frequencyName = patOrderRow["FREQUENCY_NAME"].ToString();
                        // Starts from the usage class name; the ORDER_SPECIAL ranges below replace
                        // it with a fixed label.
                        orderInfo.orderClass = patOrderRow["USAGE_CLASS_NAME"].ToString();
                        //补加检验检查处理代码 
                        if (Convert.ToInt32(patOrderRow["ORDER_SPECIAL"]) >= 1000 && Convert.ToInt32(patOrderRow["ORDER_SPECIAL"]) <= 2000)
                        {
                            orderInfo.orderClass = "检验";
                        }
                        else if (Convert.ToInt32(patOrderRow["ORDER_SPECIAL"]) >= 5001 && Convert.ToInt32(patOrderRow["ORDER_SPECIAL"]) <= 5500)
                        {
                            orderInfo.orderClass = "检查";
                        }
                        orderInfo.orderType = Convert.ToInt32(patOrderRow["ORDER_TYPE"]);



                        //分组
                        if (Convert.ToDecimal(patOrderRow["PAT_IN_HOS_ID"]) != currentPatInHosId)
                        {
                            groupNoTemp = 1;
                            orderInfo.groupNo = groupNoTemp;
                        }
                        else {
                            if (Convert.ToDecimal(orderInfo.orderMainId) == currentOrderMainId && Convert.ToInt32(patOrderRow["HOW_TIMES"]) == currentHowTimes)
                            {
                                orderInfo.groupNo = groupNoTemp;
                            }
                            else {
                                groupNoTemp++;
                                orderInfo.groupNo = groupNoTemp;
                            }
                        }

                        // Here both MOBILE_EXEC_STATUS 1 and 2 are reported as 25, so this report
                        // has no separate 26 state.
                        orderInfo.execStatus = Convert.ToInt32(patOrderRow["EXEC_STATUS"]);
                        if (orderInfo.execStatus != 25)
                        {
                            if (Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 1 || Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 2)
                            {
                                orderInfo.execStatus = 25;
                            }
                        }
                        orderInfo.execTime = orderInfo.execStatus == 25 ? patOrderRow["MOBILE_EXEC_TIME"].ToString() : "";
                        orderInfo.execNurse = orderInfo.execStatus == 25 ? patOrderRow["MOBILE_EXEC_NURSE"].ToString() : "";

                        // Only a stored EXEC_STATUS of 9 fills stopTime; ORDER_STATUS is not read
                        // in this method.
                        orderInfo.stopTime = orderInfo.execStatus == 9 ? patOrderRow["STOP_TIME"].ToString() : "";

                        // Each row counts as one due execution, and actualExecute is 1 only for
                        // status 25, so summing both columns over a group gives due and done
                        // counts.
                        orderInfo.shouldExecute = 1;
                        orderInfo.actualExecute =orderInfo.execStatus == 25 ? 1 : 0;

                        orderRecordInfoList.Add(orderInfo);

                        // The current row's keys are remembered for the comparison on the next
                        // row.
                        currentPatInHosId = Convert.ToDecimal(patOrderRow["PAT_IN_HOS_ID"]);
                        currentOrderMainId =Convert.ToDecimal(orderInfo.orderMainId);
                        // An empty HOW_TIMES is remembered as 1.
                        currentHowTimes = patOrderRow["HOW_TIMES"].ToString()!="" ? Convert.ToInt32(patOrderRow["HOW_TIMES"]):1;
                    }

                    jsonOrderInfo.PatAndOrderRecordInfoList = orderRecordInfoList;
                }
                else
                {
                    jsonOrderInfo.PatAndOrderRecordInfoList = new List<PatAndOrderRecordAllInfo>();
                }



                jsonOrderInfo.FlagSuc = "1";
                jsonOrderInfo.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonOrderInfo);
            }
            catch (Exception ex)
            {
                jsonOrderInfo = new JsonForPatAndOrderRecordAllInfo();
                jsonOrderInfo.FlagSuc = "0";
                jsonOrderInfo.ErrMsg = ex.Message;
                jsonOrderInfo.PatAndOrderRecordInfoList = new List<PatAndOrderRecordAllInfo>();

                resultStr = JsonHelper.SerializeObject(jsonOrderInfo);
            }

            return resultStr;
        }


        /// <summary>
        /// 根据医嘱Id 医嘱执行方式和频次等条件查询医嘱信息
        /// </summary>
        /// <param name="orderMainId">医嘱号ID</param>
        /// <param name="usageClassId">医嘱执行方式</param>
        /// <param name="isLis">是否检验项目</param>
        /// <param name="isPacs">是否检查项目</param>
        /// <param name="frequencyTime">频次日期</param>
        /// <returns>返回医嘱执行记录</returns>
        public string CheckOrderRecordInfoByOrder(decimal orderMainId,string usageClassId, string isLis, string isPacs, string frequencyTime)
        {
           

            // Holds the serialized record list or the failure reply.
            string resultStr = "";

            JsonForOrderRecordInfo jsonForOrderInfo = new JsonForOrderRecordInfo();
            try
            {

                IList<OrderRecordInfo> orderRecordInfoList = new List<OrderRecordInfo>();

                // Constructed with null instead of hisDataObj; no account is loaded by this
                // method.
                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(null);

               
                // Unlike the other order queries, no PrilaLixIsOnlySelectDocOrder switch is passed
                // here.
                DataSet patAndOrderInfo = inOrderRecordBLObj.CheckOrderRecordInfoByOrder(orderMainId, usageClassId, isLis, isPacs,frequencyTime);
                if (patAndOrderInfo != null && patAndOrderInfo.Tables[0] != null && patAndOrderInfo.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow patOrderRow in patAndOrderInfo.Tables[0].Rows)
                    {
                        OrderRecordInfo orderInfo = new OrderRecordInfo();
                        orderInfo.patInHosId = patOrderRow["PAT_IN_HOS_ID"].ToString();
                        orderInfo.babyId = patOrderRow["BABY_ID"].ToString();
                        orderInfo.inOrderId = patOrderRow["IN_ORDER_ID"].ToString();
                        orderInfo.orderMainId = patOrderRow["ORDER_MAIN_ID"].ToString();
                        orderInfo.orderName = patOrderRow["ORDER_NAME"].ToString();
                        orderInfo.spec = patOrderRow["SPEC"].ToString();
                        if (Convert.ToDecimal(patOrderRow["DOSAGE"]) > 0)
                        {
                            orderInfo.dosageName = Convert.ToDecimal(patOrderRow["DOSAGE"]).ToString("G0") + patOrderRow["DOSAGE_UNIT"].ToString();
                        }
                        else
                        {
                            orderInfo.dosageName = "";
                        }
                        orderInfo.frequencyName = patOrderRow["FREQUENCY_NAME"].ToString();
                        orderInfo.usageName = patOrderRow["USAGE_NAME"].ToString();
                        orderInfo.getQuantity = Convert.ToDecimal(patOrderRow["GET_QUANTITY"]).ToString("G0");
                        orderInfo.quantityUnit = patOrderRow["GET_UNIT"].ToString();
                        orderInfo.orderType = Convert.ToInt32(patOrderRow["ORDER_TYPE"]);
                        orderInfo.insertTime = Convert.ToDateTime(patOrderRow["INSERT_TIME"]).ToString();
                        orderInfo.recordAutoId = patOrderRow["AUTO_ID"].ToString();
                        orderInfo.howTimes = Convert.ToInt32(patOrderRow["HOW_TIMES"]);
                        orderInfo.frequencyTimes = patOrderRow["FREQUENCIES_TIMES"].ToString();
                        // Same status derivation as the other record lists: stored status, mobile
                        // promotion to 25 or 26, then ORDER_STATUS 9 overriding.
                        orderInfo.execStatus = Convert.ToInt32(patOrderRow["EXEC_STATUS"]);
                        if (orderInfo.execStatus != 25 && orderInfo.execStatus != 26)
                        {
                            if (Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 1)
                            {
                                orderInfo.execStatus = 25;
                            }
                            else if (Convert.ToInt32(patOrderRow["MOBILE_EXEC_STATUS"]) == 2)
                            {
                                orderInfo.execStatus = 26;
                            }
                        }
                        if (Convert.ToInt32(patOrderRow["ORDER_STATUS"]) == 9)
                        {
                            orderInfo.execStatus = 9;
                        }
                        orderInfo.flagDerive = Convert.ToBoolean(patOrderRow["FLAG_DERIVE"]) ? "1" : "0";
                        orderInfo.flagStatus4 = Convert.ToBoolean(patOrderRow["FLAG_STATUS4"]) ? "1" : "0";

                        // As in GetNotExecOrderInfoByPatAndTime, execNurse and execTime are filled
                        // only at status 25, while status 26 fills only the end fields.
                        orderInfo.execNurse = orderInfo.execStatus == 25 ? patOrderRow["MOBILE_EXEC_NURSE"].ToString() : "";
                        orderInfo.execTime = orderInfo.execStatus == 25 ? patOrderRow["MOBILE_EXEC_TIME"].ToString() : "";
                        orderInfo.endNurse = (orderInfo.execStatus == 26) ? patOrderRow["MOBILE_END_NURSE"].ToString() : "";
                        orderInfo.endTime = (orderInfo.execStatus == 26) ? patOrderRow["MOBILE_END_TIME"].ToString() : "";
                        if (orderInfo.execStatus == 9)
                        {
                            orderInfo.execNurse = patOrderRow["STOP_NURSE"].ToString();
                            orderInfo.execTime = patOrderRow["NURSE_STOP_TIME"].ToString();
                        }
                        orderInfo.frequencyId = patOrderRow["FREQUENCY_ID"].ToString() != "" ? Convert.ToInt32(patOrderRow["FREQUENCY_ID"].ToString()) : -1;
                        orderInfo.usageId = patOrderRow["USAGE_ID"].ToString() != "" ? Convert.ToInt32(patOrderRow["USAGE_ID"].ToString()) : -1;


                        orderRecordInfoList.Add(orderInfo);
                    }

                    jsonForOrderInfo.OrderRecordInfoList = orderRecordInfoList;
                }
                else
                {
                    jsonForOrderInfo.OrderRecordInfoList = new List<OrderRecordInfo>();
                }



                jsonForOrderInfo.FlagSuc = "1";
                jsonForOrderInfo.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonForOrderInfo);
            }
            catch (Exception ex)
            {
                jsonForOrderInfo = new JsonForOrderRecordInfo();
                jsonForOrderInfo.FlagSuc = "0";
                jsonForOrderInfo.ErrMsg = ex.Message;
                jsonForOrderInfo.OrderRecordInfoList = new List<OrderRecordInfo>();

                resultStr = JsonHelper.SerializeObject(jsonForOrderInfo);
            }
            return resultStr;

        }

        /// <summary>
        /// 查询各护理单元医嘱执行率
        /// </summary>
        /// <param name="wardId">病区ID</param>
        /// <param name="usageClassId">医嘱执行方式（一级分类ID(一次性，长嘱，临嘱),多个逗号分开，不传代表所有方式，指收费方式）</param>
        /// <param name="isLis">是否LIS项目 1是，其他不是</param>
        /// <param name="isPacs">是否PACS项目 1是，其他不是</param>
        /// <param name="startDate">执行记录开始日期（CONVERT(VARCHAR(10), FREQUENCY_TIME,120)>=''开始日期''）</param>
        /// <param name="endDate">执行记录结束日期（CONVERT(VARCHAR(10), FREQUENCY_TIME,120)&lt;=''结束日期''）</param>
        /// <returns>各护理单元医嘱执行率</returns>
        public string GetOrderRecordForUnitExecRate(string wardId, string usageClassId, string isLis, string isPacs, string startDate, string endDate)
        {
            // Holds the serialized rate list or the failure reply.
            string resultStr = "";
            JsonForUnitExecRate jsonInfo = new JsonForUnitExecRate();
            try
            {
                // Filled with the USAGE_CLASS_ID values returned for usageClassId; each one
                // produces its own rate line per unit further down.
                IList<int> usageClassList = new List<int>();

                ZYHISDAL.DICT.IUsageClassDAL usageClassDALObj = GetDALInstance<ZYHISDAL.DICT.IUsageClassDAL>();
                System.Data.DataSet usageClassDS = usageClassDALObj.SelectUsageClass(usageClassId);
                if (usageClassDS != null && usageClassDS.Tables[0] != null && usageClassDS.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow usageClassRow in usageClassDS.Tables[0].Rows)
                    {
                        usageClassList.Add(Convert.ToInt32(usageClassRow["USAGE_CLASS_ID"]));
                    }
                }


                // Built with null rather than hisDataObj, so this report does not depend on an
                // account having been loaded.
                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(null);
                IList<UnitExecRate> execRateList = new List<UnitExecRate>();

                string onlyLongTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig", "PrilaLixIsOnlySelectDocOrder");

                // The empty string passed before onlyLongTemp leaves the records unfiltered by
                // execution status, so due and executed counts can both be taken from one result
                // set.
                DataSet execCountInfo = inOrderRecordBLObj.GetOrderRecordForExecRate(wardId, usageClassId, isLis, isPacs, startDate, endDate, "",onlyLongTemp);
                if (execCountInfo != null && execCountInfo.Tables[0] != null && execCountInfo.Tables[0].Rows.Count > 0)
                {
                    // Remembers the units already reported, so each UNIT_DEPT_ID is processed
                    // once, at its first row.
                    IList<string> unitIdList = new List<string>();

                    foreach (DataRow execCountRow in execCountInfo.Tables[0].Rows)
                    {
                        if (unitIdList.Contains(execCountRow["UNIT_DEPT_ID"].ToString()))
                        {
                            continue;
                        }
                        int shouldExecCount = 0;
                        int actualExecCount = 0;
                        int shouldExecCount1 = 0;
                        int actualExecCount1 = 0;
                        unitIdList.Add(execCountRow["UNIT_DEPT_ID"].ToString());


                        // UNIT_DEPT_ID is written unquoted into the filter expression, so the
                        // filter treats it as a number.
                        DataRow[] execRows = execCountInfo.Tables[0].Select(" UNIT_DEPT_ID=" + execCountRow["UNIT_DEPT_ID"].ToString()); ;

                        foreach (DataRow execRow in execRows)
                        {
                            // Only rows with ORDER_PROP 2 feed the two item-type buckets; other
                            // rows are counted only in the usage-class lines below.
                            if (Convert.ToInt32(execRow["ORDER_PROP"]) == 2)
                            {
                                // ORDER_SPECIAL 1000 to 2000 inclusive goes to the "检验" bucket; a
                                // row counts as executed with the same test used in
                                // GetPatAndOrderInfo.
                                if ((Convert.ToInt32(execRow["ORDER_SPECIAL"]) >= 1000 && Convert.ToInt32(execRow["ORDER_SPECIAL"]) <= 2000))
                                {
                                    shouldExecCount++;
                                    if ((Convert.ToInt32(execRow["EXEC_STATUS"]) == 25 || Convert.ToInt32(execRow["EXEC_STATUS"]) == 26) || Convert.ToInt32(execRow["MOBILE_EXEC_STATUS"])>=1) 
                                    {
                                        actualExecCount++;
                                    }
                                }
                                else if (Convert.ToInt32(execRow["ORDER_SPECIAL"]) >= 5001)
                                {
                                    shouldExecCount1++;
                                    if ((Convert.ToInt32(execRow["EXEC_STATUS"]) == 25 || Convert.ToInt32(execRow["EXEC_STATUS"]) == 26) || Convert.ToInt32(execRow["MOBILE_EXEC_STATUS"])>=1)
                                    {
                                        actualExecCount1++;
                                    }
                                }
                            }
                        }

                        // A bucket produces a line only when it has at least one due row. Example:
                        // a unit with 4 qualifying lab rows, 3 of them executed, yields shouldExec
                        // "4" and actualExec "3".
                        if (shouldExecCount > 0) {
                            UnitExecRate uniRateinfo = new UnitExecRate();
                            uniRateinfo.nurseUnitName = execCountRow["NURSE_DEPT_NAME"].ToString();
                            uniRateinfo.itemClassName = "检验";
                            uniRateinfo.shouldExec = shouldExecCount.ToString();
                            uniRateinfo.actualExec = actualExecCount.ToString();

                            execRateList.Add(uniRateinfo);
                        }
                        if (shouldExecCount1 > 0)
                        {
                            UnitExecRate uniRateinfo = new UnitExecRate();
                            uniRateinfo.nurseUnitName = execCountRow["NURSE_DEPT_NAME"].ToString();
                            uniRateinfo.itemClassName = "检查";
                            uniRateinfo.shouldExec = shouldExecCount1.ToString();
                            uniRateinfo.actualExec = actualExecCount1.ToString();

                            execRateList.Add(uniRateinfo);
                        }

                        // One extra line per usage class that has rows for this unit, matched on
                        // PARENT_USAGE_ID; these rows are not filtered by ORDER_PROP, so a record
                        // can be counted both here and in a bucket above.
                        foreach (int usageClassTempId in usageClassList)
                        {
                            DataRow[] execRowsTmep = execCountInfo.Tables[0].Select(" UNIT_DEPT_ID=" + execCountRow["UNIT_DEPT_ID"].ToString()+ " AND PARENT_USAGE_ID =" + usageClassTempId.ToString());
                            if (execRowsTmep != null && execRowsTmep.Length > 0)
                            {
                                UnitExecRate uniRateinfo = new UnitExecRate();
                                uniRateinfo.nurseUnitName = execRowsTmep[0]["NURSE_DEPT_NAME"].ToString();
                                uniRateinfo.itemClassName = execRowsTmep[0]["USAGE_CLASS_NAME"].ToString();
                                uniRateinfo.shouldExec = execRowsTmep.Length.ToString();

                                // Executed rows for the usage-class line use the same status test
                                // as the buckets, written as a filter expression.
                                DataRow[] execedRowsTmep = execCountInfo.Tables[0].Select(" UNIT_DEPT_ID=" + execCountRow["UNIT_DEPT_ID"].ToString() + " AND PARENT_USAGE_ID=" + usageClassTempId.ToString() + " AND (EXEC_STATUS=25 OR EXEC_STATUS=26 OR MOBILE_EXEC_STATUS>=1) ");

                                uniRateinfo.actualExec = execedRowsTmep.Length.ToString();

                                execRateList.Add(uniRateinfo);
                            }
                        }
                     
                    }

                    jsonInfo.UnitExecRateList = execRateList;

                }
                else
                {
                    jsonInfo.UnitExecRateList = new List<UnitExecRate>();
                }

                jsonInfo.FlagSuc = "1";
                jsonInfo.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonInfo);
            }
            catch (Exception ex)
            {
                jsonInfo = new JsonForUnitExecRate();
                jsonInfo.FlagSuc = "0";
                jsonInfo.ErrMsg = ex.Message;
                jsonInfo.UnitExecRateList = new List<UnitExecRate>();

                resultStr = JsonHelper.SerializeObject(jsonInfo);
            }


            return resultStr;
        }


        /// <summary>
        /// 查询各护士医嘱执行
        /// </summary>
        /// <param name="wardId">病区ID</param>
        /// <param name="usageClassId">医嘱执行方式（一级分类ID(一次性，长嘱，临嘱),多个逗号分开，不传代表所有方式，指收费方式）</param>
        /// <param name="isLis">是否LIS项目 1是，其他不是</param>
        /// <param name="isPacs">是否PACS项目 1是，其他不是</param>
        /// <param name="startDate">执行记录开始日期（CONVERT(VARCHAR(10), FREQUENCY_TIME,120)>=''开始日期''）</param>
        /// <param name="endDate">执行记录结束日期（CONVERT(VARCHAR(10), FREQUENCY_TIME,120)&lt;=''结束日期''）</param>
        /// <returns>各护士医嘱执行</returns>
        public string GetOrderRecordForNurseExecRate(string wardId, string usageClassId, string isLis, string isPacs, string startDate, string endDate)
        {
            // Holds the serialized per-nurse list or the failure reply.
            string resultStr = "";
            JsonForNurseExecRate jsonInfo = new JsonForNurseExecRate();
            try
            {
                IList<int> usageClassList = new List<int>();

                ZYHISDAL.DICT.IUsageClassDAL usageClassDALObj = GetDALInstance<ZYHISDAL.DICT.IUsageClassDAL>();
                System.Data.DataSet usageClassDS = usageClassDALObj.SelectUsageClass(usageClassId);
                if (usageClassDS != null && usageClassDS.Tables[0] != null && usageClassDS.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow usageClassRow in usageClassDS.Tables[0].Rows)
                    {
                        usageClassList.Add(Convert.ToInt32(usageClassRow["USAGE_CLASS_ID"]));
                    }
                }


                // Built with null instead of hisDataObj, as in the unit report.
                ZYHISBLLComm.Order.InOrderRecordBL inOrderRecordBLObj = new ZYHISBLLComm.Order.InOrderRecordBL(null);
                IList<NurseExecRate> execRateList = new List<NurseExecRate>();

                string onlyLongTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("InOrderExecRecordConfig", "PrilaLixIsOnlySelectDocOrder");

                // Passes "25,26" as the status filter, unlike the unit report which passes an
                // empty string.
                DataSet execCountInfo = inOrderRecordBLObj.GetOrderRecordForExecRate(wardId, usageClassId, isLis, isPacs, startDate, endDate, "25,26",onlyLongTemp);
                if (execCountInfo != null && execCountInfo.Tables[0] != null && execCountInfo.Tables[0].Rows.Count > 0)
                {
                    IList<string> unitIdList = new List<string>();

                    foreach (DataRow execCountRow in execCountInfo.Tables[0].Rows)
                    {
                        // Groups rows by the nurse who executed them through the mobile columns;
                        // each nurse id is processed once, at its first row.
                        if (unitIdList.Contains(execCountRow["MOBILE_EXEC_NURSE_ID"].ToString()))
                        {
                            continue;
                        }
                        int shouldExecCount = 0;
                        int actualExecCount = 0;
                        int shouldExecCount1 = 0;
                        int actualExecCount1 = 0;
                        unitIdList.Add(execCountRow["MOBILE_EXEC_NURSE_ID"].ToString());


                        // MOBILE_EXEC_NURSE_ID is written unquoted into the filter expression, so
                        // the filter treats it as a number.
                        DataRow[] execRows = execCountInfo.Tables[0].Select(" MOBILE_EXEC_NURSE_ID=" + execCountRow["MOBILE_EXEC_NURSE_ID"].ToString()); ;

                        foreach (DataRow execRow in execRows)
                        {
                            // The bucket rules match the unit report: ORDER_PROP 2, then
                            // ORDER_SPECIAL 1000 to 2000 for "检验" and 5001 or more for "检查".
                            if (Convert.ToInt32(execRow["ORDER_PROP"]) == 2)
                            {
                                if ((Convert.ToInt32(execRow["ORDER_SPECIAL"]) >= 1000 && Convert.ToInt32(execRow["ORDER_SPECIAL"]) <= 2000))
                                {
                                    shouldExecCount++;
                                    if ((Convert.ToInt32(execRow["EXEC_STATUS"]) == 25 || Convert.ToInt32(execRow["EXEC_STATUS"]) == 26) || Convert.ToInt32(execRow["MOBILE_EXEC_STATUS"]) >= 1)
                                    {
                                        actualExecCount++;
                                    }
                                }
                                else if (Convert.ToInt32(execRow["ORDER_SPECIAL"]) >= 5001)
                                {
                                    shouldExecCount1++;
                                    if ((Convert.ToInt32(execRow["EXEC_STATUS"]) == 25 || Convert.ToInt32(execRow["EXEC_STATUS"]) == 26) || Convert.ToInt32(execRow["MOBILE_EXEC_STATUS"]) >= 1)
                                    {
                                        actualExecCount1++;
                                    }
                                }
                            }
                        }

                        if (shouldExecCount > 0)
                        {
                            NurseExecRate uniRateinfo = new NurseExecRate();
                            uniRateinfo.nurseName = execCountRow["MOBILE_EXEC_NURSE"].ToString();
                            uniRateinfo.itemClassName = "检验";
                            // execCount reports the number of matching rows for this nurse in the
                            // bucket. Example: a nurse with 6 qualifying rows in the "检验" range
                            // gets execCount "6".
                            uniRateinfo.execCount = shouldExecCount.ToString();
                            execRateList.Add(uniRateinfo);
                        }
                        if (shouldExecCount1 > 0)
                        {
                            NurseExecRate uniRateinfo = new NurseExecRate();
                            uniRateinfo.nurseName = execCountRow["MOBILE_EXEC_NURSE"].ToString();
                            uniRateinfo.itemClassName = "检查";
                            uniRateinfo.execCount = shouldExecCount1.ToString();

                            execRateList.Add(uniRateinfo);
                        }

                        foreach (int usageClassTempId in usageClassList)
                        {
                            // One line per usage class with rows for this nurse, matched on
                            // PARENT_USAGE_ID; execCount is the number of such rows.
                            DataRow[] execRowsTmep = execCountInfo.Tables[0].Select(" MOBILE_EXEC_NURSE_ID=" + execCountRow["MOBILE_EXEC_NURSE_ID"].ToString() + " AND PARENT_USAGE_ID =" + usageClassTempId.ToString());
                            if (execRowsTmep != null && execRowsTmep.Length > 0)
                            {
                                NurseExecRate uniRateinfo = new NurseExecRate();
                                uniRateinfo.nurseName = execRowsTmep[0]["MOBILE_EXEC_NURSE"].ToString();
                                uniRateinfo.itemClassName = execRowsTmep[0]["USAGE_CLASS_NAME"].ToString();
                                uniRateinfo.execCount = execRowsTmep.Length.ToString();

                                execRateList.Add(uniRateinfo);
                            }
                        }

                    }

                    jsonInfo.NurseExecRateList = execRateList;

                }
                else
                {
                    jsonInfo.NurseExecRateList = new List<NurseExecRate>();
                }

                jsonInfo.FlagSuc = "1";
                jsonInfo.ErrMsg = "";

                resultStr = JsonHelper.SerializeObject(jsonInfo);
            }
            catch (Exception ex)
            {
                jsonInfo = new JsonForNurseExecRate();
                jsonInfo.FlagSuc = "0";
                jsonInfo.ErrMsg = ex.Message;
                jsonInfo.NurseExecRateList = new List<NurseExecRate>();

                resultStr = JsonHelper.SerializeObject(jsonInfo);
            }

            return resultStr;
        }



        /// <summary>
        /// 病人提交出院请求
        /// </summary>
        /// <param name="userSysId">系统账号ID</param>
        /// <param name="patInHosId">住院病人ID</param>
        /// <param name="wardId">病区ID</param>
        /// <param name="inValue">出院信息XML（出院诊断ID、出院情况ID、出院情况、申请出院时间）</param>
        /// <returns>返回XML，IsSuccess 1成功，0失败，ErrMsg为错误信息</returns>
        public string DoReqOutHospital(string userSysId,decimal patInHosId, string wardId, string inValue) {
            // The reply is built as XML text; the root element is opened here and each branch
            // below closes it.
            StringBuilder resultStr = new StringBuilder();
            resultStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                // Reused for both the transfer-out check and the ward-only transfer check further
                // down.
                bool isChangeRec = false;

                // Set to "1" only on full success; the post-success steps near the end run only
                // for "1", and the value itself is not written into the reply.
                string resultCode = "";
               

                // Created on first use and then reused across calls, like the other methods that
                // load an account.
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }

                ZYHISModel.SystemUser asysUser = GetSysUser(userSysId);
                if (asysUser == null)
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                if (asysUser.IsInvalid)
                    throw new Exception("工作人员系统账号信息已经作废！");

                // GetSysUser has already stored the account on hisDataObj.SystemUser; the user,
                // department and hospital are copied here before any business object is built.
                hisDataObj.UserSysId = userSysId;
                hisDataObj.DeptId = asysUser.DeptId;
                hisDataObj.HospitalId = asysUser.HospitalId;





                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);

                // All three values are required: a missing node throws in GetXmlNodeValue, and
                // empty or non-numeric text makes Convert throw.
                decimal patLeaveDiagnoseId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "PatLeaveDiagnoseId"));//出院诊断ID
                int patLeaveStatusId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "PatLeaveStatusId"));//出院状态ID
                string patLeaveStatus =GetXmlNodeValue(xmlDoc, "data", "PatLeaveStatus");//出院状态

                // These three switches are not interpreted here; they are passed to
                // ExecReqOutHospital, which returns the codes handled in the switch further down.
                string onlyLongTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ReqOutHosOrderLimitSetting", "IsMustStopLongOrder");
                string chargeTemp = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ReqOutHosOrderLimitSetting", "IsLimitNotChargeTempOrder");
                string limitNoRefundBill = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsLimitNoRefundBill");



                ZYHISBLLComm.InPatsBL inPatsBLObj = new ZYHISBLLComm.InPatsBL(hisDataObj);

                // A patient that cannot be loaded ends the request before any check or write.
                ZYHISModel.PatInHospital patInHospObj= inPatsBLObj.GetPatInHospital(patInHosId);
                if (patInHospObj == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                decimal inPatId = patInHospObj.InPatId;
                string currentOrder = "";
                // Defaults to the server time; the ReqTime override and the CancelOutHosDatTime
                // lookup below can replace it.
                DateTime lastLeaveTime = hisDataObj.DateTimeNow;
                ZYHISModel.PreLeaveRecord preLeaveRecord = new ZYHISModel.PreLeaveRecord();


                ZYHISBLLComm.FaceWardsComm wardFace = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                ZYHISBLLComm.FacePatComm patFace = new ZYHISBLLComm.FacePatComm(hisDataObj);



                // May be null; a new record is made later from the admission time when nothing is
                // stored yet.
                ZYHISModel.PatInHosExtended extended = patFace.GetPatInHosExtended(patInHosId);

                string isChangeText = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                // Any value other than "1" counts as "0"; the choice only changes the word used
                // inside the error messages below.
                isChangeText = isChangeText == "1" ? "1" : "0";
                string strWrongMsg02 = "";
                if (isChangeText == "1")
                {
                    strWrongMsg02 = "出院";
                }
                else
                {
                    strWrongMsg02 = "预约出院";
                }
                //--并且可以强制修改预约出院时间
                string isModifyLastRequTime = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ReqOutHospitalTimeConfig", "IsModifyReqOutHosTime");
                // A caller-supplied ReqTime replaces the leave time only when the
                // IsModifyReqOutHosTime switch is "1" and the node exists with text; otherwise the
                // server time stays.
                if (isModifyLastRequTime == "1"&&GetXmlNode(xmlDoc, "data", "ReqTime") != null && GetXmlNodeValue(xmlDoc, "data", "ReqTime") != "")
                {
                    DateTime ReqTime = Convert.ToDateTime(GetXmlNodeValue(xmlDoc, "data", "ReqTime"));
                    lastLeaveTime = ReqTime;
                }




                // The guards below run in a fixed order and the first that fails ends the request
                // with its own message; nothing has been written yet at this point.
                if (patInHospObj.PatInBedStatus == 2)
                {
                    resultCode = "-1";
                    throw new Exception("该患者为包床患者，请先取消包床后再进行相关操作！");
                }

                // A patient already at PatStatus 2001 is refused before any date checks, so a
                // second request does not create another record.
                if (patInHospObj.PatStatus == 2001)
                {
                    resultCode = "-1";
                    throw new Exception("该患者已预约出院！");

                }

                //--判断时间是否大于当前时间
                if (lastLeaveTime > hisDataObj.DateTimeNow)
                {
                    // Only a ReqTime override can get here, since the default leave time equals
                    // the server time and passes this test.
                    throw new Exception("出院时间不能晚于当前时间");
                }

                //--判断时间是否小于入院时间
                if (patInHospObj.PatInTime > lastLeaveTime)
                {
                    // The leave time may equal the admission time but not precede it.
                    throw new Exception("出院时间不能早于入院时间");
                }

                if (patInHospObj.FlagCanMiddleSettle == true)
                {
                    throw new Exception("已经申请中间结算，请先撤消中间结算,再进行"+strWrongMsg02+"操作！");
                }

                

                // PatClinicId must be non-empty; the same value is later copied into the pre-leave
                // record.
                if (patInHospObj.PatClinicId == "")
                {
                    throw new Exception("该患者没有分配治疗组，不能"+strWrongMsg02+"！");
                }

                //临床路径检查补丁(出院)
                string IsUse = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ClinicalPathway", "IsUse").ToString();
                // The pathway check runs only when IsUse is "1" or "2"; the business object is
                // given its own database type and connection from the ClinicalPathway settings.
                if (IsUse == "1" || IsUse == "2")
                {
                    string dbType = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ClinicalPathway", "DBType");
                    string connStr = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ClinicalPathway", "DBConnStr");
                    ZYHISBLLComm.ClinicalPathway.ClinicalPathwayBLL cp = new ZYHISBLLComm.ClinicalPathway.ClinicalPathwayBLL(dbType, connStr, null, hisDataObj, IsUse);

                    // A true result from IsFinishCP refuses the request with the pathway message.
                    if (cp.IsFinishCP(patInHosId))
                    {
                        throw new Exception("路径未执行完成或退出不允许" + strWrongMsg02 + "！");
                    }

                }


                string outDiag = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("MustInputOutDiagnosis", "IsOpen");
                // With MustInputOutDiagnosis switched on, a diagnosis id of zero or less refuses
                // the request.
                if (outDiag == "1")
                {
                    if (patLeaveDiagnoseId <= 0)
                    {
                        throw new Exception("请先录入出院诊断，再进行" + strWrongMsg02 + "操作！");
                    }
                }

                // Ward-level rules apply only when the ward has a WardSpecial record; with none,
                // both order checks are skipped.
                ZYHISModel.WardSpecial  wardSpObj=wardFace.SelectWardSpecial(wardId);
                if (wardSpObj != null)
                {
                    ZYHISBLLComm.FaceDocOrders docFace = new ZYHISBLLComm.FaceDocOrders(hisDataObj);

                    DataSet data = patFace.GetInPatsBabyDs(patInHosId, "0");
                    // When the mother rule is on and the patient has baby rows, both mother and
                    // baby need one of the order codes "10001,10011,10012"; the baby check runs
                    // only if the mother check passed.
                    if (wardSpObj.FlagBabyMustInputOutOrder && data.Tables[0] != null && data.Tables[0].Rows.Count > 0)
                    {
                        bool isInputOutDoc = false;
                        //--当判断母亲和婴儿是否同时下出院医嘱
                        isInputOutDoc = docFace.IsHaveSpecilOrdersForParents(patInHosId, "10001,10011,10012");
                        if(isInputOutDoc)
                          isInputOutDoc = docFace.IsHaveSpecilOrdersForBaby(patInHosId, "10001,10011,10012");


                        if (!isInputOutDoc)
                        {
                            throw new Exception("母亲和婴儿同时下【出院医嘱】，才可以进行" + strWrongMsg02 + "！");
                        }

                    }
                    else if (wardSpObj.FlagMustInputOutOrder)
                    {
                        bool isHaveOrder = docFace.IsHaveSpecilOrders(patInHosId, "10001,10011,10012");

                        if (!isHaveOrder)
                        {
                            throw new Exception("未下【出院医嘱】不能进行" + strWrongMsg02 + "！");
                        }
                    }
                }

                // This switch comes from ConfigIn, not ConfigHsz like the other settings in this
                // method.
                string certCollectOpenTemp = ZYHISBLLComm.ConfigIn.GetConfigValueForValue("CertificatesCollectionConfig", "IsOpen");
                if (certCollectOpenTemp == "1")
                {
                    // Certificates are checked only for patients for whom CheckInPatIsCertificates
                    // returns true.
                    if (inPatsBLObj.CheckInPatIsCertificates(patInHosId, inPatId))
                    {
                        DataSet ds = inPatsBLObj.GetAllPatCertificatesByPatInHosId(patInHosId,inPatId);

                        int allCount = ds.Tables[0].Rows.Count;
                        // Counts certificates whose AUDIT_STATE is "0". Example: three
                        // certificates with one at "0" refuses with the audit message; no
                        // certificates at all refuses with the collection message.
                        int noReviewCount = ds.Tables[0].AsEnumerable().Count(q =>q["AUDIT_STATE"].ToString()=="0");
                        if (allCount != 0 && noReviewCount != 0)
                        {
                            resultCode = "-1";
                            throw new Exception("未对该联网患者证件信息进行审核，不能"+strWrongMsg02+"操作！");
                        }
                        if (allCount == 0)
                        {
                            resultCode = "-1";
                            throw new Exception("未对该联网患者证件信息进行采集，不能" + strWrongMsg02 + "操作！");
                        }

                    }
                }


                // Both transfer checks must be clear: a pending department transfer or a pending
                // ward-only transfer refuses the request.
                isChangeRec = wardFace.OutExistsChangeRecordNoComplete(patInHosId);
                if (isChangeRec)
                {
                    resultCode = "-1";
                    throw new Exception("该患者正在进行转科不能进行" + strWrongMsg02 + "操作！");
                }

                isChangeRec = wardFace.ExistsOnlyChangeRecordNoComplete(patInHosId);
                if (isChangeRec)
                {
                    resultCode = "-1";
                    throw new Exception("该患者正在进行转病区不能进行" + strWrongMsg02 + "操作！");
                }





                // When enabled, a recent earlier pre-leave record can supply the leave time; this
                // runs after the time-range checks above, so the substituted time is used as
                // returned.
                string isOpen = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("CancelOutHosDatTime", "isOpen");
                if (isOpen == "1")
                {
                    // HourAmount must parse as an integer; a bad value throws here, outside the
                    // inner try, and ends with its own parse message.
                    int HourAmount = int.Parse(ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("CancelOutHosDatTime", "HourAmount"));
                    // The lookup window starts HourAmount hours before the leave time. Example:
                    // HourAmount 24 and a leave time of 10:00 looks up from 10:00 the previous
                    // day.
                    DateTime nowDate = lastLeaveTime.AddHours(-HourAmount);
                    try
                    {
                        string currentDate = patFace.GetPreLeaveRecordDate(patInHosId, nowDate.ToString());
                        // A null or empty result keeps the current leave time; a returned date
                        // replaces it.
                        if (currentDate != "" && currentDate != null)
                        {
                            lastLeaveTime = DateTime.Parse(currentDate);
                        }
                    }
                    catch
                    {
                        resultCode = "-1";
                        if (isChangeText == "1")
                        {
                            throw new Exception("开启了" + HourAmount.ToString() + "小时内再次出院,出院时间不更新配置,获取上次出院时间失败！");
                        }
                        else
                        {
                            throw new Exception("开启了" + HourAmount.ToString() + "小时内再次预约出院,预约出院时间不更新配置,获取上次预约时间失败！");
                        }
                    }
                }


                
                string isOpenCheckLisBarcode = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("OutHospitalCheckConfig", "IsOpenCheckLisBarcode");
                // The barcode check runs only when the switch is exactly "2".
                if (isOpenCheckLisBarcode == "2")
                {

                    ZYHISBLLComm.WebServiceForLis wbForLis = new ZYHISBLLComm.WebServiceForLis(hisDataObj);


                    PatLisBarcodeResult patLisBarcode = wbForLis.CheckPatLisBarcode(patInHosId.ToString(), hisDataObj.HospitalId);
                    // IsSuccess is compared as the text "true"; any other value refuses the
                    // request and lists the CHARGE_NAME of every returned item.
                    if (patLisBarcode.IsSuccess != "true")
                    {
                        string ordNames = "";
                        foreach (OrderList ord in patLisBarcode.Msg)
                        {
                            // Names are joined with trailing commas and the last comma is cut off
                            // before the message is built.
                            ordNames += ord.CHARGE_NAME + ",";
                        }
                        resultCode = "-1";
                        throw new Exception("患者有未上机的检验项目:【" + ordNames.Substring(0, ordNames.Length - 1)+"】；不能"+strWrongMsg02+"！");
                    }

                }

                string isOpenCheckInfusion = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("OutHospitalCheckConfig", "IsCheckInfusionLable");

                // Any row returned for the patient's infusion labels refuses the request.
                if (isOpenCheckInfusion == "1") {
                    DataSet infusionLables=patFace.GetPatInfusionLable(patInHosId);
                    if (infusionLables != null && infusionLables.Tables.Count > 0 && infusionLables.Tables[0].Rows.Count > 0)
                    {
                        resultCode = "-1";
                        throw new Exception("患者存在已入仓未出仓的静配药品,不能" + strWrongMsg02 + "! ");
                    }

                }



                //--检查核酸检测
                if (wardSpObj != null && wardSpObj.OpenNucleicAcidDetection != "" && (wardSpObj.OpenNucleicAcidDetection.IndexOf("2") > -1 || wardSpObj.OpenNucleicAcidDetection.IndexOf("5") > -1))
                {
                    // The nucleic acid rule applies when the ward setting contains "2" or "5"; "5"
                    // also demands a negative result.
                    string nucleicAcidInfo = "";
                    bool isCheckOutHos = true;
                    ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL bllObj = new ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL(hisDataObj);
                    DataSet dataTemp = bllObj.GetNucleicAcidDetectionZY(patInHosId.ToString(), -1, "");
                    if (dataTemp != null && dataTemp.Tables[0] != null && dataTemp.Tables[0].Rows.Count > 0)
                    {
                        // Only rows with CAREGIVERS_ID of 0 or below are considered, so caregiver
                        // results in the same set are ignored; the first such row is judged.
                        DataRow[] patDetectionRows = dataTemp.Tables[0].Select(" CAREGIVERS_ID<=0 ");
                        if (patDetectionRows != null && patDetectionRows.Length > 0)
                        {
                            DateTime resultTime = Convert.ToDateTime(patDetectionRows[0]["RESULT_TIME"]);
                            DateTime currentTime = Convert.ToDateTime(hisDataObj.DateTimeNow);
                            TimeSpan subTimeTemp = currentTime.Subtract(resultTime);
                            string detectionResult = patDetectionRows[0]["DETECTION_RESULT"].ToString();

                            // A result older than 24 hours refuses the request. Example: a result
                            // 25 hours old fails; one 23 hours old passes unless the "5" rule
                            // finds no "阴性" in the result text.
                            if (subTimeTemp.TotalHours > 24)
                            {
                                isCheckOutHos = false;
                            }
                            else
                            {
                                if (wardSpObj.OpenNucleicAcidDetection.IndexOf("5") > -1)
                                {
                                    if (detectionResult.IndexOf("阴性") <= -1)
                                    {
                                        isCheckOutHos = false;
                                    }
                                }
                            }
                            // Result text and date are kept for the message, so a refusal shows
                            // the latest test the check looked at.
                            nucleicAcidInfo = detectionResult + "(" + resultTime.ToString("yyyy-MM-dd") + ")";
                        }
                        else
                        {
                            isCheckOutHos = false;
                        }
                    }
                    else
                    {
                        isCheckOutHos = false;
                    }
                    // No test at all, a test that is too old, or a non-negative result under rule
                    // "5" all refuse with one message built from the parts below.
                    if (!isCheckOutHos)
                    {
                        resultCode = "-1";
                        string strInfoTemp="住院患者出院前24小时内，需要再进行1次核酸检测";
                        if (wardSpObj.OpenNucleicAcidDetection.IndexOf("5") > -1) {
                            strInfoTemp += "，并且检测结果必须为阴性";
                        }
                        if (nucleicAcidInfo != "")
                        {
                            strInfoTemp = strInfoTemp + "，最新的核酸检测:" + nucleicAcidInfo;
                        }
                        throw new Exception(strInfoTemp + "！");
                    }
                }


                // Starts false and is stored in preLeaveRecord; it is also one of the conditions
                // of the settlement message block further down.
                bool bedSettle = false;




                

                // A patient without an extended record gets a new one whose department entry time
                // is the system admission time.
                if (extended == null)
                {
                    extended = new ZYHISModel.PatInHosExtended();
                    extended.PatInDeptTime = patInHospObj.PatInTimeSys;
                }
                extended.PatInHosId = patInHosId;
                extended.InPatId = inPatId;
                extended.PatLeaveDiagnoseId = patLeaveDiagnoseId;
                extended.PatLeaveStatusId = patLeaveStatusId;
                extended.PatLeaveStatus = patLeaveStatus;
                // The chosen leave time is written as the discharge-order leave time of the
                // extended record.
                extended.PatLeaveOrderLeaveTime = lastLeaveTime;




                ZYHISBLLComm.InPatsBL ipFace = new ZYHISBLLComm.InPatsBL(hisDataObj);
                // When the stored first leave-order time equals the first leave-settle time, the
                // new leave time becomes the first leave-order time; otherwise the stored value is
                // kept.
                ZYHISModel.PatInHosExtended ext = ipFace.GetPatInHosExtended(patInHosId);
                if (ext.FirstPatLeaveOrderLeaveTime == ext.FirstPatLeaveSettleTime)
                {
                    extended.FirstPatLeaveOrderLeaveTime = lastLeaveTime;
                }
                else
                {
                    extended.FirstPatLeaveOrderLeaveTime = ext.FirstPatLeaveOrderLeaveTime;
                }
                extended.PatInWardId = wardId;


               
                string typeNames = "";
                // Builds the fixed text "1,3,6" that ExecReqOutHospital receives as typeNames.
                typeNames = (1.ToString() + "," + 3.ToString() + "," + 6.ToString());

                // The pre-leave record uses the leave time for both UseTime and StopTime, the
                // server time for CreateTime and type 0; bed, treatment group and ward come from
                // the patient record.
                preLeaveRecord.PatInHosId = patInHosId;
                preLeaveRecord.InPatId = inPatId;
                preLeaveRecord.CreateTime = hisDataObj.DateTimeNow;
                preLeaveRecord.UseTime = lastLeaveTime;
                preLeaveRecord.StopTime = lastLeaveTime;
                preLeaveRecord.OperatorId = hisDataObj.UserSysId;
                preLeaveRecord.IsInvalid = false;
                preLeaveRecord.HospitalId = hisDataObj.HospitalId;
                preLeaveRecord.BedId = patInHospObj.BedId;
                preLeaveRecord.PreLeaveType = 0;
                preLeaveRecord.PatClinicId = patInHospObj.PatClinicId;
                preLeaveRecord.WardId = patInHospObj.PatWardId;
                preLeaveRecord.PatLeaveStatusId = patLeaveStatusId;
                preLeaveRecord.PatLeaveStatus = patLeaveStatus;
                preLeaveRecord.bedSettle = bedSettle;




                string sqlStr = string.Empty;
                StringBuilder builder = new StringBuilder();
                string errMsg = "";
                // errMsg is still empty here, so the stored procedure always runs before the
                // discharge request is executed.
                if (errMsg == "")
                {
                    //提交出院请求之前先执行存储过程
                    string procedureResult = patFace.RunStoreBeforeDoOutHospitalBook(inPatId, wardId, patInHosId, ref sqlStr,lastLeaveTime);
                    if ((procedureResult == "ok") && string.IsNullOrEmpty(sqlStr))
                    {
                        errMsg = "";
                    }
                    else if ((procedureResult == "ok") && !string.IsNullOrEmpty(sqlStr))
                    {
                        errMsg = "12.5";

                        // Splitting on ';' and appending the pieces drops the semicolons, so the
                        // builder holds the returned text without separators.
                        foreach (string str in sqlStr.Split(';'))
                        {
                            builder.Append(str);
                        }
                    }
                    else
                    {
                        // Any procedure result other than "ok" becomes code "12", and the builder
                        // text becomes the error message in the switch below.
                        errMsg = "12";
                        if (!string.IsNullOrEmpty(sqlStr))
                        {
                            foreach (string str in sqlStr.Split(';'))
                            {
                                builder.Append(str);
                            }
                        }
                    }
                }
                // ExecReqOutHospital writes detail text into err; codes 14 to 19 report that text
                // as the error.
                string err = "";
                if (errMsg == "")
                {
                    // The discharge request itself runs only after the procedure stage left no
                    // code or left "12.5"; code "12" skips it.
                    errMsg = patFace.ExecReqOutHospital(extended, typeNames, preLeaveRecord, onlyLongTemp, chargeTemp, limitNoRefundBill,ref err);
                }
                else if (errMsg.IndexOf(".5") != -1)
                {
                    string msg = patFace.ExecReqOutHospital(extended, typeNames, preLeaveRecord, onlyLongTemp, chargeTemp, limitNoRefundBill,ref err);
                    // After a "12.5" result, an empty return from ExecReqOutHospital keeps "12.5",
                    // while any returned code replaces it.
                    errMsg = string.IsNullOrEmpty(msg) ? errMsg : msg;
                }

                // Maps result codes to messages; the resultCode values set here are only used for
                // the "1" test further down.
                switch (errMsg)
                {
                    case "":
                        resultCode = "1";
                        
                        break;
                    case "-1":
                        resultCode = "-1";
                        errMsg = "删除发药请求失败！";
                       
                        break;

                    case "1":
                        resultCode = "-2";
                        errMsg ="在长期医嘱中有未停止的医嘱，不能进行"+strWrongMsg02+"！";
                      
                        break;

                    case "2":
                        resultCode = "-3";
                        errMsg = "在临时医嘱中存在未计费的医嘱，不能进行"+strWrongMsg02+"！";
                       
                        break;

                    case "3":
                        resultCode = "-4";
                        errMsg = "在退费申请中有未完成的退费操作，不能进行"+strWrongMsg02+"！";
                        
                        break;

                    case "4":
                        resultCode = "-1";
                        errMsg = "修改患者住院信息失败，不能进行" + strWrongMsg02 + "！";
                       

                        break;

                    case "5":
                        resultCode = "-1";
                        errMsg = "写入预约出院记录失败，不能进行"+strWrongMsg02+"！";
                      

                        break;
                    case "6":
                        resultCode = "-1";
                        errMsg = "删除患者消息失败，不能进行"+strWrongMsg02+"！";
                       

                        break;
                    case "7":
                        resultCode = "-5";
                        errMsg = "有未发送的发药请求，不能"+strWrongMsg02+"！";
                        
                        break;
                    case "12":
                        resultCode = "-6";
                        errMsg = builder.ToString();
                       

                        break;
                    // Counts as success for the reply but not for the follow-up steps. Example:
                    // procedure returns "ok" with "a;b", ExecReqOutHospital returns "", errMsg is
                    // cleared, the reply is IsSuccess 1 with ErrMsg "ab", and resultCode "-6.5"
                    // skips the messages, sync, push and generation steps.
                    case "12.5":
                        resultCode = "-6.5";
                        errMsg = "";
                      
                        break;

                    case "14":
                        resultCode = "-1";
                        errMsg = err;
                        break;

                    case "15":
                        resultCode = "-1";
                        errMsg = err;
                        break;

                    case "16":
                        resultCode = "-1";
                        errMsg = err;
                        break;

                    case "17":
                        resultCode = "-1";
                        errMsg = err;
                        break;

                    case "18":
                        resultCode = "-1";
                        errMsg = err;
                        break;

                    case "19":
                        resultCode = "-1";
                        errMsg = err;
                        break;

                }

                // A code missing from the switch is thrown as-is, so the client sees the bare code
                // text as the error message.
                if (errMsg != "") {
                    throw new Exception(errMsg);
                }

                string outTypeTmep= ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("HSZOutHos", "OutHospitalSettleModel");
                // The settlement reminder, message class 412, needs a successful request, a
                // network-registered patient, bedSettle true and OutHospitalSettleModel "2".
                if (resultCode == "1" && ipFace.CheckInPatIsNetworkRegByPatIdOrHosId(patInHosId, inPatId) && bedSettle && outTypeTmep == "2")
                {
                    ZYHISModel.COMM.MessageRecord record = new ZYHISModel.COMM.MessageRecord();
                    ZYHISBLLComm.InPatsBL patBLL = new ZYHISBLLComm.InPatsBL(hisDataObj);
                    ZYHISModel.PatInHospital PatInHospital = patBLL.GetPatInHospital(patInHosId);
                    ZYHISBLLComm.FaceWardsComm faceWard = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                    ZYHISBLLComm.FaceMessage message = new ZYHISBLLComm.FaceMessage(hisDataObj);
                    record.CreateTime = hisDataObj.DateTimeNow;
                    record.DeptId = PatInHospital.PatClinicId;
                    record.MessageClassId = 412;
                    record.MessageContent = "[" + currentOrder + "]病人[" + patBLL.GetInPatNameByHosId(patInHosId) + "(住院号:" + patInHospObj.PatInHosCode + ") ]需要出院!";
                    record.MessageContentIdVarchar = patInHosId.ToString();
                    record.MessageStatus = "1";
                    record.MessageTitle = "出院提示";
                    record.MessageToType = 1000;
                    record.Reader = "";
                    record.ReadTime = hisDataObj.DateTimeNow;
                    record.SourceDept = hisDataObj.DeptId;
                    record.SourceUser = hisDataObj.UserSysId;
                    record.UserSysId = "";
                    record.UserId = "";
                    // The outcome of AddMessageRecord is not checked, and exceptions are
                    // swallowed, so a message failure never undoes a completed discharge request.
                    bool b1 = true;
                    try
                    {
                        b1 = message.AddMessageRecord(record);
                    }
                    catch (Exception)
                    {

                    }
                }


                
                string isSendMsg = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsSelfPaidSendMessage");
                // The self-paid message, class 413, goes out only on success, with the
                // IsSelfPaidSendMessage switch at "1" and a patient that is not
                // network-registered; its content id is the inpatient code.
                if (resultCode == "1" && isSendMsg == "1" && !ipFace.CheckInPatIsNetworkRegByPatIdOrHosId(patInHosId, inPatId))
                {
                    ZYHISModel.COMM.MessageRecord record = new ZYHISModel.COMM.MessageRecord();
                    ZYHISBLLComm.InPatsBL patBLL = new ZYHISBLLComm.InPatsBL(hisDataObj);
                    ZYHISModel.PatInHospital PatInHospital = patBLL.GetPatInHospital(patInHosId);
                    ZYHISBLLComm.FaceWardsComm faceWard = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                    ZYHISBLLComm.FaceMessage message = new ZYHISBLLComm.FaceMessage(hisDataObj);
                    record.CreateTime = hisDataObj.DateTimeNow;
                    record.DeptId = "";
                    record.MessageClassId = 413;
                    record.MessageContent = "[" + currentOrder + "]病人[" + patBLL.GetInPatNameByHosId(patInHosId) + "(住院号:" + patInHospObj.PatInHosCode + ") ]需要出院!";
                    record.MessageContentIdVarchar = patInHospObj.PatInHosCode;
                    record.MessageStatus = "1";
                    record.MessageTitle = "出院结算";
                    record.MessageToType = 1000;
                    record.Reader = "";
                    record.ReadTime = hisDataObj.DateTimeNow;
                    record.SourceDept = hisDataObj.DeptId;
                    record.SourceUser = hisDataObj.UserSysId;
                    record.UserSysId = "";
                    record.UserId = "";
                    bool b1 = true;
                    try
                    {
                        b1 = message.AddMessageRecord(record);
                    }
                    catch (Exception)
                    {

                    }
                }


    


                // The steps below run only after full success; a failing step does not change the
                // reply.
                if (resultCode == "1")
                {

                    string isSyHisTempForLis = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("CriticalValueConfig", "IsOpenSynchronizationHisPatient");
                    if (isSyHisTempForLis == "1")
                    {
                        ZYHISBLLComm.WebServiceForLis wbForLis = new ZYHISBLLComm.WebServiceForLis(hisDataObj);
                        // The patient sync for the lab system starts asynchronously and its result
                        // is not awaited here.
                        wbForLis.AsyncUpdateHisPatient(patInHosId, "0", "", "");

                    }



                    #region 增加执行跳转到网医出院消息推送
                    
                    string ReqOutMessageTypeId = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ExchangeDateWangYiForHSZ", "ReqOutHosPushMessageTypeId");
                    string ReqOutMessageUrl = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ExchangeDateWangYiForHSZ", "PushMessageUrlForHsz");
                    // The push runs only when both the message type id and the push address are
                    // configured.
                    if (ReqOutMessageTypeId != "" && ReqOutMessageUrl != "" ) {

                        try
                        {

                            ZYHISBLLComm.FaceMessage messageBLL = new ZYHISBLLComm.FaceMessage(hisDataObj);

                            DataSet outCardDs = inPatsBLObj.GetOutCardsByPatId(patInHosId);
                            // Needs an outpatient card number for the patient; with none, nothing
                            // is sent.
                            if (outCardDs != null && outCardDs.Tables[0] != null && outCardDs.Tables[0].Rows.Count > 0 && outCardDs.Tables[0].Rows[0]["OUT_CARD_NO"].ToString() != "")
                            {
                                DataSet currentMessageInfo = messageBLL.GetCybeNixMessageById(Convert.ToDecimal(ReqOutMessageTypeId));
                                if (currentMessageInfo != null && currentMessageInfo.Tables[0] != null && currentMessageInfo.Tables[0].Rows.Count > 0)
                                {
                                    ZYHISBLLComm.HospitalBL hosBll = new ZYHISBLLComm.HospitalBL(hisDataObj);
                                    ZYHISModel.Hospitals hosModel=hosBll.GetHospital(hisDataObj.HospitalId);
                                    ZYHISBLLComm.SystemUserBL sysUserBLL = new ZYHISBLLComm.SystemUserBL(hisDataObj);
                                    ZYHISModel.SystemUser sysUserModelTemp = sysUserBLL.GetSystemUserById(hisDataObj.UserSysId);


                                    SendOutHosMsg postParaData = new SendOutHosMsg();
                                    postParaData.hisCardNo = outCardDs.Tables[0].Rows[0]["OUT_CARD_NO"].ToString();
                                    postParaData.hospitalCode = hosModel != null ? hosModel.HospitalCodeWangyi : "";
                                    // The type code "86" is fixed; title, content and the
                                    // diagnosis type come from the configured message template
                                    // row.
                                    postParaData.type = "86";
                                    postParaData.diagnosisType = currentMessageInfo.Tables[0].Rows[0]["ACCEPT_MARK"].ToString();
                                    postParaData.diagnosis = "";
                                    postParaData.doctorName = sysUserModelTemp != null ? sysUserModelTemp.UserName : "";
                                    postParaData.content = currentMessageInfo.Tables[0].Rows[0]["MESSAGE_CONTENT"].ToString();
                                    postParaData.title = currentMessageInfo.Tables[0].Rows[0]["TITLE"].ToString();
                                    postParaData.patientName = outCardDs.Tables[0].Rows[0]["IN_PAT_NAME"].ToString();

                                    HttpJsonTools.HttpWebRequestHelper httpHelperObj = new HttpJsonTools.HttpWebRequestHelper(ReqOutMessageUrl);

                                    SendOutHosMsgResult sendResult = new SendOutHosMsgResult();
                                    string retInfo = "";
                                    retInfo = httpHelperObj.Send(postParaData);
                                    // A reply with success false is written to the error log with
                                    // the parameters; network or parse failures are swallowed by
                                    // the catch below.
                                    sendResult = Newtonsoft.Json.JsonConvert.DeserializeObject<SendOutHosMsgResult>(retInfo);
                                    if (!sendResult.success)
                                    {
                                        ZYHISDAL.ErrorLog.AddErrorLog("护士站预约出院推送出院消息", sendResult.msg + "。参数:" + postParaData.ToString(), "");
                                    }



                                }

                            }

                        }
                        catch (Exception)
                        {
                         
                        }
                    
                    
                    
                    }


                    #endregion


                    #region 请求出院自动生成局部病历

                    string outHosGenerationTypeId = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("HszInterfaceConfig","IsOpenZYPFGeneration");

                    // The partial record generation is requested only when the switch is "2" or
                    // "3".
                    if (outHosGenerationTypeId == "2" || outHosGenerationTypeId == "3")
                    {
                        ZYHISBLLComm.WebServiceCall webCallObj = new ZYHISBLLComm.WebServiceCall();
                        webCallObj.CallZYPFGeneration(patInHosId, hisDataObj.UserSysId);
                    }
                   


                    #endregion


                }

                resultStr.Append("<IsSuccess>1</IsSuccess>");
                // On success ErrMsg carries the builder text, which is empty unless the procedure
                // returned SQL text.
                resultStr.Append("<ErrMsg>").Append(builder.ToString()).Append("</ErrMsg>");
                resultStr.Append("</root>");
            }
            catch (Exception ex)
            {
                resultStr.Append("<IsSuccess>0</IsSuccess>");
                // The exception text is appended as-is inside ErrMsg.
                resultStr.Append("<ErrMsg>").Append(ex.Message).Append("</ErrMsg>");
                resultStr.Append("</root>");
            }




            try
            {
                //--记录日志
                string args = "<root><userSysId>" + userSysId + "</userSysId><patInHosId>" + patInHosId.ToString() + "</patInHosId><wardId>" + wardId + "</wardId><inValue>" + inValue + "</inValue></root>";
                string bakRet = resultStr.ToString();

                ZYHISBLLComm.EventLog.FaceEvent faceEventObj = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
                // The call is logged with an empty user id; any logging failure is swallowed so it
                // cannot change the reply.
                faceEventObj.InsertHisInterfaceCallLog("DoReqOutHospital", "", args, bakRet);
            }
            catch (Exception)
            {
             
            }

            string outResultStr= resultStr.ToString();

            return outResultStr;
        }


        /// <summary>
        /// 根据床位ID获取床位医嘱收费信息
        /// </summary>
        /// <param name="bedId">床位ID</param>
        /// <returns>根据床位ID获取床位医嘱收费信息</returns>
        public string GetBedChargeInfo(string bedId) { 
            // Holds the serialized bed charge list or the failure reply.
            string resultStr = "";

          JsonForBedChagreInfo json = new JsonForBedChagreInfo();
            try
            {
                // An empty bed id is refused before any lookup.
                if (bedId == "")
                    throw new Exception("床位id参数不能为空！");
                
                IList<BedChagreInfoList> chargeList = new List<BedChagreInfoList>();

                ZYHISBLLComm.FaceWardsComm waredComObj = new ZYHISBLLComm.FaceWardsComm(hisDataObj);


                // The -1 ward argument leaves the lookup to the bed id alone; each returned bed
                // gets its own entry with details and totals.
                DataSet bedsDS = waredComObj.GetBedsInfoFromSingleWardByBedId(-1, bedId);
                if (bedsDS != null && bedsDS.Tables[0] != null && bedsDS.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow bedRow in bedsDS.Tables[0].Rows)
                    {
                        BedChagreInfoList bedChargeTemp = new BedChagreInfoList();
                        bedChargeTemp.BedChagreDetailInfoList = new List<BedChagreDetailInfo>();
                        bedChargeTemp.BedChargeMainInfo = new BedChargeMainInfo();

                        // BED_ID must convert to an integer; the charge rows of each bed are
                        // listed in full and also summed into two totals.
                        DataSet chargeConfigDS = waredComObj.GetBedChargeConfig(Convert.ToInt32(bedRow["BED_ID"]));
                        Decimal zcChargeInfo =0;
                        Decimal bcChargeInfo =0;
                        if (chargeConfigDS != null && chargeConfigDS.Tables[0]!=null && chargeConfigDS.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow chargeRow in chargeConfigDS.Tables[0].Rows)
                            {
                                BedChagreDetailInfo bedChagreDetailInfoTemp = new BedChagreDetailInfo();
                                bedChagreDetailInfoTemp.autoId = chargeRow["AUTO_ID"].ToString();
                                bedChagreDetailInfoTemp.bedId = chargeRow["BED_ID"].ToString();
                                bedChagreDetailInfoTemp.bedNo = chargeRow["BED_NO"].ToString();
                                bedChagreDetailInfoTemp.chargePriceId = chargeRow["CHARGE_PRICE_ID"].ToString();
                                bedChagreDetailInfoTemp.chargeCode = chargeRow["CHARGE_CODE"].ToString();
                                bedChagreDetailInfoTemp.chargeName = chargeRow["CHARGE_NAME"].ToString();
                                // Prices are formatted with two decimals, such as "12.50".
                                bedChagreDetailInfoTemp.price = Convert.ToDecimal(chargeRow["PRICE"]).ToString("0.00");
                                bedChagreDetailInfoTemp.flagIn = chargeRow["FLAG_IN"].ToString();
                                bedChagreDetailInfoTemp.flagContract = chargeRow["FLAG_CONTRACT"].ToString();
                                bedChagreDetailInfoTemp.flagBeginCharge = chargeRow["FLAG_BEGIN_CHARGE"].ToString();
                                bedChargeTemp.BedChagreDetailInfoList.Add(bedChagreDetailInfoTemp);

                                // The first total sums prices flagged FLAG_IN "1" and the second
                                // those flagged FLAG_CONTRACT "1", both only when
                                // FLAG_BEGIN_CHARGE is "1". Example: 30 with FLAG_IN and 20 with
                                // FLAG_CONTRACT, both started, give zcsumAmount "30.00" and
                                // bcsumAmount "20.00"; an item with both flags counts in both
                                // totals.
                                if (chargeRow["FLAG_IN"].ToString() == "1" && chargeRow["FLAG_BEGIN_CHARGE"].ToString() == "1")
                                {
                                    zcChargeInfo += Convert.ToDecimal(chargeRow["PRICE"].ToString());
                                }
                                if (chargeRow["FLAG_CONTRACT"].ToString() == "1" && chargeRow["FLAG_BEGIN_CHARGE"].ToString() == "1")
                                {
                                    bcChargeInfo += Convert.ToDecimal(chargeRow["PRICE"].ToString());
                                }

                            }

                           
                        }


                        BedChargeMainInfo bedMainInfo = new BedChargeMainInfo();
                        bedMainInfo.bedId = bedRow["BED_ID"].ToString();
                        bedMainInfo.bedNo = bedRow["BED_NO"].ToString();
                        bedMainInfo.bedStatus = bedRow["BED_STATUS"].ToString();
                        bedMainInfo.bedClassName = bedRow["BED_CLASS_NAME"].ToString();  
                        bedMainInfo.zcsumAmount = zcChargeInfo.ToString("0.00");
                        bedMainInfo.bcsumAmount = bcChargeInfo.ToString("0.00");
                        bedMainInfo.roomNo = bedRow["ROOM_NO"].ToString();

                        // Replaces the empty main info created with the entry, so every entry
                        // carries the bed's own data.
                        bedChargeTemp.BedChargeMainInfo = bedMainInfo;

                        chargeList.Add(bedChargeTemp);
                    }

                    
                    json.BedChagreInfoList = chargeList;
                }
                else {
                    json.BedChagreInfoList = new List<BedChagreInfoList>();
                }
               

                json.FlagSuc = "1";
                json.ErrMsg = "";  

               

                resultStr = JsonHelper.SerializeObject(json);
            }
            catch (Exception ex)
            {
                json = new JsonForBedChagreInfo();
                json.FlagSuc = "0";
                json.ErrMsg = ex.Message;
                json.BedChagreInfoList = new List<BedChagreInfoList>();

                resultStr = JsonHelper.SerializeObject(json);
            }
            return resultStr;
        }





        /// <summary>
        /// Adds, modifies or deletes bed charge settings listed as /root/data elements, chosen by
        /// busiCode: "1" adds, "2" modifies, and any other value deletes. Entries are processed one
        /// by one; the first failed write returns a failure reply at once, while entries already
        /// written stay written. The reply is XML with IsSuccess and ErrMsg, and exceptions are
        /// also written to the error log.
        /// </summary>
        public string SaveOrModifyOrDelBedChargeInfo(string busiCode, string inValue)
        {
            StringBuilder resultStr = new StringBuilder();
            resultStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);

                // Every entry uses the same busiCode, so one call cannot mix adds, modifies and
                // deletes.
                XmlNodeList xmlData = xmlDoc.SelectNodes("/root/data");

                ZYHISBLLComm.FaceWardsComm chargeFace = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                ZYHISDAL.COMM.IChargePriceDAL priceDal = GetDALInstance<ZYHISDAL.COMM.IChargePriceDAL>();
                foreach (XmlNode dataNode in xmlData)
                {

                    // Starts true and is replaced by the result of whichever write runs for this
                    // entry.
                    bool b = true;

                    // Adds and modifications read the same four elements; a missing element makes
                    // the indexer throw and ends in the catch.
                    if (busiCode == "1" || busiCode == "2")
                    {
                        ZYHISModel.Bed.BedChargeConfig model = new ZYHISModel.Bed.BedChargeConfig();
                        model.BedId = Convert.ToInt32(dataNode.SelectNodes("bedId")[0].InnerText);
                        // Only the text "1" gives true; any other value, including empty text,
                        // gives false.
                        model.IsIn = (dataNode.SelectNodes("flagIn")[0].InnerText == "1" ? 1 : 0) == 1 ? true : false;
                        model.IsContract = (dataNode.SelectNodes("flagContract")[0].InnerText == "1" ? 1 : 0) == 1 ? true : false;
                        model.IsBeginCharge = (dataNode.SelectNodes("flagChargeBegin")[0].InnerText == "1" ? 1 : 0) == 1 ? true : false;
                        if (busiCode == "1")
                        {
                            // Only adds read price and chargePriceId, and the charge item must
                            // exist and not be invalid before the setting is stored.
                            model.Price = Convert.ToDecimal(dataNode.SelectNodes("price")[0].InnerText);
                            model.ChargePriceId = Convert.ToDecimal(dataNode.SelectNodes("chargePriceId")[0].InnerText);

                            ZYHISModel.ChargePrice priceModelTemp=priceDal.SelectChargePriceById(model.ChargePriceId);
                           
                            if (priceModelTemp == null)
                            {
                                throw new Exception("未获取到对应费用项目，传入数据不正确");
                            }
                            else if (priceModelTemp.IsInvalid)
                            {
                                throw new Exception("对应费用项目已作废，传入数据不正确");
                            }


                            b = chargeFace.AddBedChargeConfig(model);

                        }
                        else
                        {
                            // A modification is addressed by autoId and sends the flags and bed id
                            // only; price and charge item are not read.
                            model.AutoId = Convert.ToDecimal(dataNode.SelectNodes("autoId")[0].InnerText);
                            b = chargeFace.ModiBedChargeConfigForUse(model);
                        }
                    }
                    else { 
                        // Deletion needs only the bed id and autoId of the setting.
                        int bedId = Convert.ToInt32(dataNode.SelectNodes("bedId")[0].InnerText);
                        decimal atuoId =Convert.ToDecimal(dataNode.SelectNodes("autoId")[0].InnerText);

                        b = chargeFace.DelBedChargeConfigForUse(atuoId, bedId);
                    }

                    if (b)
                    {
                        // Success is written once, after the last entry succeeds, so the reply
                        // holds a single IsSuccess element.
                        if (dataNode == xmlData[xmlData.Count - 1])
                        {
                            resultStr.Append("<IsSuccess>1</IsSuccess>");
                            resultStr.Append("<ErrMsg></ErrMsg>");
                            resultStr.Append("</root>");
                        }
                    }
                    else
                    {
                        // The error text names the action from busiCode: "2" gives modify, "3"
                        // gives delete, and every other code gives add.
                        resultStr.Append("<IsSuccess>0</IsSuccess>");
                        string mainTempStr = "添加";
                        if (busiCode == "2")
                        {
                            mainTempStr = "修改";
                        }
                        else if (busiCode == "3")
                        {
                            mainTempStr = "删除";
                        }
                        resultStr.Append("<ErrMsg>").Append(mainTempStr).Append("床位费用设置表失败！</ErrMsg>");
                        resultStr.Append("</root>");
                        return resultStr.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions, including validation failures on the charge item, are logged under
                // this method's name before the failure reply is built.
                ZYHISDAL.ErrorLog.AddErrorLog("SaveOrModifyOrDelBedChargeInfo", ex.Message, "");
                resultStr.Append("<IsSuccess>0</IsSuccess>");
                resultStr.Append("<ErrMsg>").Append(ex.Message).Append("</ErrMsg>");
                resultStr.Append("</root>");
            }



            return resultStr.ToString();
        }




        #region 一线陪护系统消息处理
        /// <summary>
        /// Records and reads caregiver visit logs. The data element's addOrGet value chooses the
        /// work: "1" adds a log entry, "2" returns the log rows joined with the bound patient's
        /// details, and "3" does both. A caregiver with no binding is refused before anything is
        /// written.
        /// </summary>
        public string GetPatAndCaregiversLogById(string inValue)
        {
            string resultStr = "";
            JsonForPatAndCareLog jsonForCaregiversInfoL = new JsonForPatAndCareLog();
            try
            {
                // Stays empty for "1", so an add-only request returns success with an empty list.
                List<PatAndCareLog> patAndCareLog = new List<PatAndCareLog>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);

                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }

                // The caregiverId element must hold a number; a missing node or bad text ends in
                // the failure reply.
                string addOrGet = GetXmlNodeValue(xmlDoc, "data", "addOrGet");
                decimal caregiversId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "caregiverId"));

                ZYHISBLLHSZ.Comm.FaceCaregiversInfo caregiversFace = new ZYHISBLLHSZ.Comm.FaceCaregiversInfo(hisDataObj);
                //判断当前陪护人员是否已经绑定住院患者

                DataSet relType = caregiversFace.GetCaregiversInfo(-1, "", caregiversId);
                // The caregiver must be bound, meaning GetCaregiversInfo returns at least one row;
                // otherwise the fixed refusal message is returned.
                if (!(relType != null && relType.Tables[0] != null && relType.Tables[0].Rows.Count > 0))
                {
                    throw new Exception("不是住院陪护人员，禁止入内！");
                }

                if (addOrGet == "1" || addOrGet == "3")
                {

                    ZYHISBLLHSZ.Comm.CaregiversInfoBL caregiversInfoBl = new ZYHISBLLHSZ.Comm.CaregiversInfoBL(hisDataObj);
                    // The log is written from the full caregiver model, which must exist even
                    // though the binding check passed.
                    ZYHISModel.IN.CaregiversInfo careModel = caregiversInfoBl.GetCaregiversInfoById(caregiversId);
                    if (careModel == null)
                    {
                        throw new Exception("不是住院陪护人员，禁止入内！");
                    }

                    // A false result from AddCaregiversLog becomes an error, so the read step of
                    // "3" does not run.
                    bool isSuc = caregiversFace.AddCaregiversLog(careModel);

                    if (!isSuc)
                    {
                        throw new Exception("添加日志记录失败！");
                    }

                }


                if (addOrGet == "2" || addOrGet == "3")
                {
                    if (relType != null && relType.Tables[0] != null && relType.Tables[0].Rows.Count > 0)
                    {
                        // The patient is taken from the first binding row; the log rows are then
                        // joined with that patient's details.
                        decimal patInHosIdTemp = Convert.ToDecimal(relType.Tables[0].Rows[0]["PAT_IN_HOS_ID"]);

                        DataSet patInfo = caregiversFace.GetPatInfo(patInHosIdTemp, "");
                        if (patInfo != null && patInfo.Tables[0] != null && patInfo.Tables[0].Rows.Count > 0)
                        {

                            DataSet dataNode = caregiversFace.GetCaregiversLog(caregiversId);
                            DataRow patRow = patInfo.Tables[0].Rows[0];
                     

                            // Each log row becomes one entry, with the patient fields repeated in
                            // every entry.
                            foreach (DataRow careRow in dataNode.Tables[0].Rows)
                            {
                                PatAndCareLog patAndCareLogTemp = new PatAndCareLog();
                                patAndCareLogTemp.patInHosId = patInHosIdTemp.ToString();
                                patAndCareLogTemp.patName = patRow["IN_PAT_NAME"].ToString();
                                patAndCareLogTemp.patInHosCode = patRow["PAT_IN_HOS_CODE"].ToString();
                                patAndCareLogTemp.sexName = patRow["SEX_NAME"].ToString();
                                patAndCareLogTemp.wardName = patRow["WARD_NAME"].ToString();
                                patAndCareLogTemp.careName = careRow["CAREGIVERS_NAME"].ToString();
                                patAndCareLogTemp.careIdCard = careRow["ID_CARD"].ToString();
                                patAndCareLogTemp.careSexName = careRow["SEX_NAME"].ToString();
                                patAndCareLogTemp.careAddress = careRow["ADDRESS_NAME"].ToString();
                                patAndCareLogTemp.careTelpone = careRow["TELEPHONE"].ToString();
                                patAndCareLogTemp.careInHosTime = careRow["INSERT_TIME"].ToString();

                                patAndCareLog.Add(patAndCareLogTemp);
                            }

                        }
                        else {
                            throw new Exception("不是住院陪护人员，禁止入内！");
                        }
                    }
                    else {
                        throw new Exception("不是住院陪护人员，禁止入内！");
                    }
                }

                jsonForCaregiversInfoL.FlagSuc = "1";
                jsonForCaregiversInfoL.ErrMsg = "";
                jsonForCaregiversInfoL.PatAndCareLogList = patAndCareLog;
            }
            catch (Exception ex)
            {

                jsonForCaregiversInfoL = new JsonForPatAndCareLog();
                jsonForCaregiversInfoL.FlagSuc = "0";
                jsonForCaregiversInfoL.ErrMsg = ex.Message;
                jsonForCaregiversInfoL.PatAndCareLogList = new List<PatAndCareLog>();
            }

            // Serialization happens after the try/catch, so both outcomes pass through the same
            // call.
            resultStr = HttpJsonTools.JsonHelper.SerializeObject(jsonForCaregiversInfoL);
            return resultStr;
        }




        /// <summary>
        /// Adds, updates, ends or extends a caregiver binding for an inpatient, chosen by the data
        /// element's type value: "1" adds, "2" updates, "3" invalidates and "4" changes the term of
        /// validity. The caller's account is loaded first, the patient must still be in hospital,
        /// and adds are limited by the configured caregiver count. The XML reply carries the
        /// caregiver id, or -1 on failure.
        /// </summary>
        public string SaveOrModifyCaregiversInfo(string inValue)
        {
            StringBuilder resultStr = new StringBuilder();
            resultStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);
                string userSysId = GetXmlNodeValue(xmlDoc, "data", "userSysId");

                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;

                ZYHISModel.SystemUser asysUser = GetSysUser(userSysId);
                if (asysUser == null)
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                if (asysUser.IsInvalid)
                    throw new Exception("工作人员系统账号信息已经作废！");

                hisDataObj.HospitalId = asysUser.HospitalId;
                hisDataObj.DeptId = asysUser.DeptId;
                hisDataObj.SystemUser = asysUser;


                



                // type, caregiversId and patInHosId are required elements; a missing one or
                // non-numeric id text ends in the failure reply.
                string act = GetXmlNodeValue(xmlDoc, "data", "type");
                decimal caregiversId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "caregiversId"));
                decimal patInHosId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "patInHosId"));

                ZYHISBLLComm.InPatsBL inPatBLL = new ZYHISBLLComm.InPatsBL(hisDataObj);
                // Only a patient with PatInStatus 1 is accepted; the ward id taken from the record
                // is used by the type "3" test rule.
                ZYHISModel.PatInHospital currentPatModel = inPatBLL.GetAllHosPatByHosId(patInHosId);
                if (currentPatModel == null)
                {
                    throw new Exception("住院患者信息获取失败！");
                }
                else if (currentPatModel.PatInStatus != 1)
                {
                    throw new Exception("住院患者已不在院！");
                }
                string wardId = currentPatModel.PatWardId;

                ZYHISBLLHSZ.Comm.FaceCaregiversInfo caregiversFace = new ZYHISBLLHSZ.Comm.FaceCaregiversInfo(hisDataObj);
                ZYHISModel.IN.CaregiversInfo model = new ZYHISModel.IN.CaregiversInfo();

                bool isSuc = true;
                decimal currentOutPatId = -1;

                if (act == "1")
                {
                    // An empty limit counts as "1"; a non-numeric value makes Convert.ToInt32
                    // throw.
                    string strCaregivers = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("CaregiversConfig", "CaregiversLimit");
                    strCaregivers = strCaregivers == "" ? "1" : strCaregivers;

                    DataSet selectDS = caregiversFace.GetAllCaregiversInfo(patInHosId, 0);
                    if (selectDS != null && selectDS.Tables[0] != null && selectDS.Tables[0].Rows.Count > 0)
                    {
                        
                        // Adding must not exceed the limit. Example: limit "2" with two rows
                        // already returned gives 2 + 1 > 2 and the add is refused; with no rows
                        // the check is skipped.
                        if (selectDS.Tables[0].Rows.Count + 1 > Convert.ToInt32(strCaregivers))
                        {
                            throw new Exception("住院患者只允许添加" + strCaregivers + "位陪护人员信息！");
                        }
                    }
                }

                if (act == "1" || act == "2")
                {
                    string idCard = GetXmlNodeValue(xmlDoc, "data", "idCard");
                    string telePhone = GetXmlNodeValue(xmlDoc, "data", "telePhone");
                    string caregiversName = GetXmlNodeValue(xmlDoc, "data", "caregiversName");
                    // addressId and sexId are required integers; a non-empty sexName element
                    // replaces sexId with the id ExchangeSex finds, which is -1 when no name
                    // matches.
                    int addressId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "addressId"));
                    int sexId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "sexId"));

                    if (GetXmlNode(xmlDoc, "data", "sexName") != null)
                    {
                        string sexTempName=GetXmlNodeValue(xmlDoc, "data", "sexName");
                        if (sexTempName != "")
                        {
                            sexId =ExchangeSex(sexTempName);
                        }
                    }

                    string epidemiology = GetXmlNodeValue(xmlDoc, "data", "epidemiology");
                    string careTypeCode = GetXmlNodeValue(xmlDoc, "data", "caregiverTypeCode");
                    string careTypeName = GetXmlNodeValue(xmlDoc, "data", "caregiverTypeName");
                    string idEmptyReason = GetXmlNodeValue(xmlDoc, "data", "idEmptyReason");//身份证为空原因
                    // caregiverPatId is required for both add and update; a value above zero also
                    // drives the duplicate check and the test-result copy below.
                    currentOutPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "caregiverPatId"));


                    string idImages = "";
                    if (GetXmlNode(xmlDoc, "data", "idImages") != null)
                    {
                        idImages = GetXmlNodeValue(xmlDoc, "data", "idImages");
                        if (idImages != "")
                        {
                            // Surrounding double quotes are removed from the image text before it
                            // is stored.
                            idImages = idImages.Trim('"');
                        }
                    }
                    string relationShip = GetXmlNodeValue(xmlDoc, "data", "relationShip");//相关关系

                    string faceImages = "";
                    if (GetXmlNode(xmlDoc, "data", "faceImages") != null)
                    {
                        faceImages = GetXmlNodeValue(xmlDoc, "data", "faceImages");
                        if (faceImages != "")
                        {
                            faceImages = faceImages.Trim('"');
                        }
                    }

                    string termOfValidity = "";
                    if (GetXmlNode(xmlDoc, "data", "termOfValidity") != null)
                    {
                        termOfValidity = GetXmlNodeValue(xmlDoc, "data", "termOfValidity");//有效期
                    }
                    
                    int infoSource = 0;//本次是否到访 0到访1未到访 2待核酸结果
                    // The value is 0 whenever the element is absent.
                    if (GetXmlNode(xmlDoc, "data", "infoSource") != null) {
                        infoSource = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "data", "infoSource"));
                    }


                    if (act == "1")
                    {

                        // On add, the caregiver is refused when already bound by outpatient id, or
                        // by id card number when one is given.
                        if (currentOutPatId > 0)
                        {
                            DataSet chkDataSetTemp1 = caregiversFace.GetCaregiversInfoByOut(patInHosId, currentOutPatId, 0);
                            if (chkDataSetTemp1 != null && chkDataSetTemp1.Tables[0] != null && chkDataSetTemp1.Tables[0].Rows.Count > 0)
                            {
                                throw new Exception("该陪护人已经绑定了住院患者的陪护证！");
                            }
                        }
                        if (idCard != "")
                        {
                            DataSet chkDataSetTemp2 = caregiversFace.GetPatInHosByIdCard(idCard, patInHosId);
                            if (chkDataSetTemp2 != null && chkDataSetTemp2.Tables[0] != null && chkDataSetTemp2.Tables[0].Rows.Count > 0)
                            {
                                throw new Exception("该陪护人已经绑定了住院患者的陪护证！");
                            }
                        }
                    }


                    // The same model fills both add and update; InvalidTime is set to the server
                    // time with an empty operator.
                    model.CaregiversId = caregiversId;
                    model.CaregiversName = caregiversName;
                    model.IdCard = idCard;
                    model.PatInHosId = patInHosId;
                    model.TelePhone = telePhone;
                    model.AddressId = addressId;
                    model.SexId = sexId;
                    model.Epidemiology = epidemiology;
                    model.CaregiverTypeCode = careTypeCode;
                    model.CaregiverTypeName = careTypeName;
                    model.IdCardEmptyReason = idEmptyReason;
                    model.CaregiversOutPatId = currentOutPatId;

                    model.CreateTime = hisDataObj.DateTimeNow;
                    model.CreateOperatorId = hisDataObj.UserSysId;

                    model.InvalidTime = hisDataObj.DateTimeNow;
                    model.InvalidOperatorId = "";

                    model.IdImages = idImages;
                    model.relationShip = relationShip;
                    model.faceImages = faceImages;
                    model.termOfValidity = termOfValidity;
                    model.infoSource = infoSource;

                    if (act == "1")
                    {
                        // The first caregiver ever recorded for the patient is flagged IsFirst;
                        // the -1 argument queries differently from the 0 used for the limit check.
                        DataSet selectDS = caregiversFace.GetAllCaregiversInfo(patInHosId,-1);
                        if (selectDS != null && selectDS.Tables[0] != null && selectDS.Tables[0].Rows.Count > 0)
                        {
                            model.IsFirst = false;
                        }
                        else {
                            model.IsFirst = true;
                        }


                        isSuc = caregiversFace.AddCaregiversInfo(model);
                        // After the add, the id is read back from the model, so the reply returns
                        // the id the add produced.
                        caregiversId = model.CaregiversId;
                    }
                    else
                    {
                        isSuc = caregiversFace.UpdateCaregiversInfo(model);
                    }
                }
                else if (act == "3")
                {
                    #region 添加核酸检测
                    ZYHISBLLComm.Wards.WardSpecialBL wsb = new ZYHISBLLComm.Wards.WardSpecialBL(hisDataObj);
                    // The test rule applies only when the ward setting contains "2" or "5";
                    // otherwise the binding is ended without a test check.
                    ZYHISModel.WardSpecial wsm = wsb.GetWardSpecial(wardId);
                    if (wsm != null && wsm.OpenNucleicAcidDetection != "" && (wsm.OpenNucleicAcidDetection.IndexOf("2") > -1 || wsm.OpenNucleicAcidDetection.IndexOf("5") > -1))
                    {
                        string nucleicAcidInfo = "";
                        bool isCheckOutHos = true;
                        ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL bllObj = new ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL(hisDataObj);
                        // Unlike the discharge check, this lookup is narrowed to this caregiver's
                        // id, and its first row is judged.
                        DataSet dataTemp = bllObj.GetNucleicAcidDetectionZY(patInHosId.ToString(), caregiversId, "");
                        if (dataTemp != null && dataTemp.Tables[0] != null && dataTemp.Tables[0].Rows.Count > 0)
                        {
                            DateTime resultTime = Convert.ToDateTime(dataTemp.Tables[0].Rows[0]["RESULT_TIME"]);
                            DateTime currentTime = Convert.ToDateTime(hisDataObj.DateTimeNow);
                            TimeSpan subTimeTemp = currentTime.Subtract(resultTime);
                            string detectionResult = dataTemp.Tables[0].Rows[0]["DETECTION_RESULT"].ToString();

                            // TimeSpan.Days counts whole days, so a result 47 hours old gives 1
                            // and passes while one 48 hours old gives 2 and refuses; rule "5" also
                            // needs "阴性" in the result text.
                            if (subTimeTemp.Days > 1)
                            {
                                isCheckOutHos = false;
                            }
                            else
                            {
                                if (wsm.OpenNucleicAcidDetection.IndexOf("5") > -1)
                                {
                                    if (detectionResult.IndexOf("阴性") <= -1)
                                    {
                                        isCheckOutHos = false;
                                    }
                                }
                            }
                            nucleicAcidInfo = detectionResult + "(" + resultTime.ToString("yyyy-MM-dd") + ")";
                        }
                        else
                        {
                            isCheckOutHos = false;
                        }
                        if (!isCheckOutHos)
                        {
                            string strInfoTemp = "陪护人员结束1次陪护时，需要再进行1次核酸检测";
                            if (wsm.OpenNucleicAcidDetection.IndexOf("5") > -1)
                            {
                                strInfoTemp += "，并且检测结果必须为阴性";
                            }
                            if (nucleicAcidInfo != "")
                            {
                                strInfoTemp = strInfoTemp + "，最新的核酸检测:" + nucleicAcidInfo;
                            }
                            throw new Exception(strInfoTemp );
                        }
                    }

                    #endregion

                    // Reached only when the test rule passed or does not apply.
                    isSuc=caregiversFace.InvalidCaregiversInfo(caregiversId);
                    
                }
                else if (act == "4") {
                    // Only the caregiver id and term of validity are sent; an absent
                    // termOfValidity element sends empty text.
                    string termOfValidity = "";
                    if (GetXmlNode(xmlDoc, "data", "termOfValidity") != null)
                    {
                        termOfValidity = GetXmlNodeValue(xmlDoc, "data", "termOfValidity");//有效期
                    }
                    model.CaregiversId = caregiversId;
                    model.termOfValidity = termOfValidity;

                    isSuc =caregiversFace.ModifyCaregiversTermOfValidity(model);
                }



                // A type outside "1" to "4" leaves isSuc true and returns success without any
                // write.
                if (!isSuc)
                {
                    throw new Exception("添加、修改陪护人信息失败！");
                }
                try
                {
                    // After an add or update with an outpatient id, that outpatient's first test
                    // result is copied onto the caregiver record; any failure here is swallowed so
                    // it cannot undo the saved binding.
                    if ((act == "1" || act == "2") && currentOutPatId > 0)
                    {
                        #region 复制核酸检测
                        ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL bllObj = new ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL(hisDataObj);
                        DataSet dataTemp = bllObj.GetNucleicAcidDetection(currentOutPatId, "", "");
                        if (dataTemp != null && dataTemp.Tables[0] != null && dataTemp.Tables[0].Rows.Count > 0)
                        {
                            ZYHISModel.IN.NucleicAcidDetectionZY model1 = new ZYHISModel.IN.NucleicAcidDetectionZY();
                            model1.CaregiversId = model.CaregiversId;
                            model1.PatInHosId = model.PatInHosId;
                            model1.OperatorId = hisDataObj.UserSysId;
                            model1.DetectionResult = dataTemp.Tables[0].Rows[0]["DETECTION_RESULT"].ToString();
                            model1.IsDocInput = false;
                            model1.ResultTime = Convert.ToDateTime(dataTemp.Tables[0].Rows[0]["RESULT_TIME"]);
                            model1.CreateTime = hisDataObj.DateTimeNow;
                            model1.BarCode = dataTemp.Tables[0].Rows[0]["BAR_CODE"].ToString();
                            // DETECTION_STATUS must convert to an integer and RESULT_TIME to a
                            // date, or the copy is skipped through the swallowing catch.
                            model1.DetectionStatus = Convert.ToInt32(dataTemp.Tables[0].Rows[0]["DETECTION_STATUS"]);
                            bllObj.AddNucleicAcidDetectionZY(model1);
                        }

                        #endregion
                    }

                }
                catch (Exception)
                {

                }
                
                resultStr.Append("<IsSuccess>1</IsSuccess>");
                resultStr.Append("<ErrMsg></ErrMsg>");
                // On success the reply carries the stored caregiver id, the new one after an add.
                resultStr.Append("<CaregiversId>").Append(caregiversId).Append("</CaregiversId>");
                resultStr.Append("</root>");
            }
            catch (Exception ex)
            {
                // The exception text is logged under this method's name and also returned in
                // ErrMsg, with -1 as the caregiver id.
                ZYHISDAL.ErrorLog.AddErrorLog("SaveOrModifyCaregiversInfo", ex.Message, "");
                resultStr.Append("<IsSuccess>0</IsSuccess>");
                resultStr.Append("<ErrMsg>").Append(ex.Message).Append("</ErrMsg>");
                resultStr.Append("<CaregiversId>-1</CaregiversId>");
                resultStr.Append("</root>");
            }
            return resultStr.ToString();
        }

        /// <summary>
        /// Lists a patient's caregivers as JSON, adding each caregiver's latest test result text
        /// when the ward has a test rule set. Reads wardId, patInHosId and caregiverId from the
        /// data element, queries bindings, adds a DETECTION_RESULT column to the result table,
        /// fills it, and maps every row into a CaregiversInfoJson entry.
        /// </summary>
        public string GetCaregiversInfoByPat(string inValue)
        {
            
            
            string resultStr = "";
            JsonForCaregiversInfoList jsonForCaregiversInfoL = new JsonForCaregiversInfoList();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);

                // All three elements are required; a missing one or non-numeric id ends in the
                // failure reply.
                string wardId= GetXmlNodeValue(xmlDoc, "data", "wardId");
                decimal patInHosId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "patInHosId"));

                decimal caregiversId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "caregiverId"));

             
                // Stays empty when the ward has no WardSpecial record, which skips the test-result
                // lookup below.
                string isHasTestOrderRule="";
                ZYHISBLLHSZ.Comm.FaceCaregiversInfo caregiversFace = new ZYHISBLLHSZ.Comm.FaceCaregiversInfo(hisDataObj);
                ZYHISBLLComm.Wards.WardSpecialBL wardSpcialBLLObj = new ZYHISBLLComm.Wards.WardSpecialBL(hisDataObj);
                ZYHISModel.WardSpecial  wardSpcialModel=wardSpcialBLLObj.GetWardSpecial(wardId);
                if (wardSpcialModel != null)
                {
                    isHasTestOrderRule = wardSpcialModel.OpenNucleicAcidDetection;
                }

                List<ZYHISModel.IN.CaregiversInfoJson> caregiversJsonList = new List<ZYHISModel.IN.CaregiversInfoJson>();
                DataSet dataNode = null;

                // The query is narrowed by patient and by caregiverId.
                dataNode = caregiversFace.GetCaregiversInfo(patInHosId, "", caregiversId);
                if (dataNode != null && dataNode.Tables[0] != null && dataNode.Tables[0].Rows.Count > 0)
                {
                    // The added column is first set to empty text for every row, so rows without a
                    // test result still serialize a string.
                    dataNode.Tables[0].Columns.Add("DETECTION_RESULT");
                    foreach (DataRow careRow in dataNode.Tables[0].Rows)
                    {
                        decimal caregiversIdTemp = Convert.ToDecimal(careRow["CAREGIVERS_ID"]);
                        careRow["DETECTION_RESULT"] = "";
                    }
                    if (isHasTestOrderRule != "")
                    {
                        ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL bllObj = new ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL(hisDataObj);
                        // One lookup covers all caregivers of the patient; each row then picks its
                        // own results from that set.
                        DataSet dataTemp = bllObj.GetNucleicAcidDetectionZY(patInHosId.ToString(), -1, "");
                        foreach (DataRow careRow in dataNode.Tables[0].Rows)
                        {
                            decimal caregiversIdTemp = Convert.ToDecimal(careRow["CAREGIVERS_ID"]);
                            if (dataTemp != null && dataTemp.Tables[0] != null && dataTemp.Tables[0].Rows.Count > 0)
                            {
                                // The first matching test row supplies the text, written as result
                                // plus date, such as "阴性(2024-01-02)" style text built from the
                                // row.
                                DataRow[] rows = dataTemp.Tables[0].Select(" PAT_IN_HOS_ID=" + patInHosId.ToString() + " AND CAREGIVERS_ID=" + caregiversIdTemp.ToString());
                                if (rows != null && rows.Length > 0)
                                {
                                    string nucleicAcidInfo = rows[0]["DETECTION_RESULT"].ToString() + "(" + Convert.ToDateTime(rows[0]["RESULT_TIME"]).ToString("yyyy-MM-dd") + ")";
                                    careRow["DETECTION_RESULT"] = nucleicAcidInfo;
                                }
                            }
                        }
                    }

              
                    
                    
                    foreach (DataRow careRow in dataNode.Tables[0].Rows)
                    {

                        ZYHISModel.IN.CaregiversInfoJson careTemp = new ZYHISModel.IN.CaregiversInfoJson();
                        careTemp.CaregiversId = careRow["CAREGIVERS_ID"].ToString();
                        careTemp.IdCard = careRow["ID_CARD"].ToString();
                        careTemp.PatInHosId = careRow["PAT_IN_HOS_ID"].ToString();
                        careTemp.TelePhone = careRow["TELEPHONE"].ToString();
                        careTemp.CaregiversName = careRow["CAREGIVERS_NAME"].ToString();
                        careTemp.AddressId = careRow["ADDRESS_ID"].ToString();
                        careTemp.AddressName = careRow["ADDRESS_NAME"].ToString();
                        careTemp.SexId = careRow["SEX_ID"].ToString();
                        careTemp.SexName = careRow["SEX_NAME"].ToString();
                        careTemp.Epidemiology = careRow["EPIDEMIOLOGY"].ToString();
                        careTemp.CaregiverTypeCode = careRow["CAREGIVER_TYPE_CODE"].ToString();
                        careTemp.CaregiverTypeName = careRow["CAREGIVER_TYPE_NAME"].ToString();
                        careTemp.IdCardEmptyReason = careRow["ID_CARD_EMPTY_REASON"].ToString();
                        careTemp.CaregiversOutPatId = careRow["CAREGIVERS_OUT_PAT_ID"].ToString();
                        careTemp.CaregiversOutPatCode = careRow["OUT_PAT_CODE"].ToString();
                        careTemp.CreateTime = careRow["CREATE_TIME"].ToString();
                        careTemp.CreateOperatorId = careRow["CREATE_OPERATOR_ID"].ToString();
                        careTemp.CreateOperatorName = careRow["CREATE_UESR_NAME"].ToString();
                        // An empty FLAG_FIRST becomes "0"; otherwise the value must convert to
                        // bool and is flattened to "1" or "0".
                        careTemp.IsFirst = careRow["FLAG_FIRST"].ToString() == "" ? "0" : (Convert.ToBoolean(careRow["FLAG_FIRST"].ToString()) ? "1" : "0");
                        careTemp.IdImages = careRow["ID_IMAGE"].ToString();
                        careTemp.relationShip = careRow["RELATIONSHIP"].ToString();
                        careTemp.faceImages = careRow["FACE_IMAGE"].ToString();
                        careTemp.detectionResult = careRow["DETECTION_RESULT"].ToString();
                        caregiversJsonList.Add(careTemp);
                        
                    }
                }

               
                jsonForCaregiversInfoL.FlagSuc = "1";
                jsonForCaregiversInfoL.ErrMsg = "";
                jsonForCaregiversInfoL.caregiversList = caregiversJsonList;


            }
            catch (Exception ex)
            {
                jsonForCaregiversInfoL = new JsonForCaregiversInfoList();
                jsonForCaregiversInfoL.FlagSuc = "0";
                jsonForCaregiversInfoL.ErrMsg = ex.Message;
                jsonForCaregiversInfoL.caregiversList = new List<ZYHISModel.IN.CaregiversInfoJson>();
            }

            resultStr = HttpJsonTools.JsonHelper.SerializeObject(jsonForCaregiversInfoL);
            return resultStr;
        }





        /// <summary>
        /// Looks up the caregiver bound to an inpatient through an outpatient id and returns one
        /// caregiver record as JSON. The patient must still be in hospital; test result text is
        /// filled as in GetCaregiversInfoByPat, and an empty query gives success with a message and
        /// an empty record.
        /// </summary>
        public string GetCaregiversInfoByOutPat(string inValue)
        {
            string resultStr = "";
            JsonForCaregiversInfo jsonForCaregiversInfoL = new JsonForCaregiversInfo();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(inValue);


                decimal patInHosId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "patInHosId"));
                //--验证住院患者信息
                ZYHISBLLComm.InPatsBL inPatBLL = new ZYHISBLLComm.InPatsBL(hisDataObj);
                // Only a patient with PatInStatus 1 is accepted; the ward id from the record
                // decides whether test results are looked up.
                ZYHISModel.PatInHospital currentPatModel = inPatBLL.GetAllHosPatByHosId(patInHosId);
                if (currentPatModel == null)
                {
                    throw new Exception("住院患者信息获取失败或不存在！");
                }
                else if (currentPatModel.PatInStatus != 1)
                {
                    throw new Exception("住院患者已不在院！");
                }
                string wardId = currentPatModel.PatWardId;

                // outPatId is required and must be numeric.
                decimal outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "data", "outPatId"));


                string isHasTestOrderRule = "";
                ZYHISBLLHSZ.Comm.FaceCaregiversInfo caregiversFace = new ZYHISBLLHSZ.Comm.FaceCaregiversInfo(hisDataObj);
                ZYHISBLLComm.Wards.WardSpecialBL wardSpcialBLLObj = new ZYHISBLLComm.Wards.WardSpecialBL(hisDataObj);
                ZYHISModel.WardSpecial wardSpcialModel = wardSpcialBLLObj.GetWardSpecial(wardId);
                if (wardSpcialModel != null)
                {
                    isHasTestOrderRule = wardSpcialModel.OpenNucleicAcidDetection;
                }


                string outMsg = "";

                ZYHISModel.IN.CaregiversInfoJson careTemp = new ZYHISModel.IN.CaregiversInfoJson();
                DataSet dataNode = null;
                // The -1 argument queries differently from the 0 used in the add check of
                // SaveOrModifyCaregiversInfo.
                dataNode = caregiversFace.GetCaregiversInfoByOut(patInHosId, outPatId,-1);
                if (dataNode != null && dataNode.Tables[0] != null && dataNode.Tables[0].Rows.Count > 0)
                {
                    // Every row gets empty result text first; the lookup below overwrites it for
                    // rows with a matching test.
                    dataNode.Tables[0].Columns.Add("DETECTION_RESULT");
                    foreach (DataRow careRow in dataNode.Tables[0].Rows)
                    {
                        decimal caregiversIdTemp = Convert.ToDecimal(careRow["CAREGIVERS_ID"]);
                        careRow["DETECTION_RESULT"] = "";
                    }
                    if (isHasTestOrderRule != "")
                    {
                        ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL bllObj = new ZYHISBLLComm.NucleicAcidDetection.NucleicAcidDetectionBL(hisDataObj);
                        DataSet dataTemp = bllObj.GetNucleicAcidDetectionZY(patInHosId.ToString(), -1, "");
                        foreach (DataRow careRow in dataNode.Tables[0].Rows)
                        {
                            decimal caregiversIdTemp = Convert.ToDecimal(careRow["CAREGIVERS_ID"]);
                            if (dataTemp != null && dataTemp.Tables[0] != null && dataTemp.Tables[0].Rows.Count > 0)
                            {
                                // The first matching test row supplies the text as result plus
                                // date in yyyy-MM-dd format.
                                DataRow[] rows = dataTemp.Tables[0].Select(" PAT_IN_HOS_ID=" + patInHosId.ToString() + " AND CAREGIVERS_ID=" + caregiversIdTemp.ToString());
                                if (rows != null && rows.Length > 0)
                                {
                                    string nucleicAcidInfo = rows[0]["DETECTION_RESULT"].ToString() +  "(" + Convert.ToDateTime(rows[0]["RESULT_TIME"]).ToString("yyyy-MM-dd") + ")";
                                    careRow["DETECTION_RESULT"] = nucleicAcidInfo;
                                }
                            }
                        }
                    }
                    // careTemp is replaced for each row, so when several rows match, only the last
                    // row's values are returned.
                    foreach (DataRow careRow in dataNode.Tables[0].Rows)
                    {


                        careTemp = new ZYHISModel.IN.CaregiversInfoJson();
                        careTemp.CaregiversId = careRow["CAREGIVERS_ID"].ToString();
                        careTemp.IdCard = careRow["ID_CARD"].ToString();
                        careTemp.PatInHosId = careRow["PAT_IN_HOS_ID"].ToString();
                        careTemp.PatCardNo = careRow["PAT_CARD_NO"].ToString();
                        careTemp.TelePhone = careRow["TELEPHONE"].ToString();
                        careTemp.CaregiversName = careRow["CAREGIVERS_NAME"].ToString();
                        careTemp.AddressId = careRow["ADDRESS_ID"].ToString();
                        careTemp.AddressName = careRow["ADDRESS_NAME"].ToString();
                        careTemp.SexId = careRow["SEX_ID"].ToString();
                        careTemp.SexName = careRow["SEX_NAME"].ToString();
                        careTemp.Epidemiology = careRow["EPIDEMIOLOGY"].ToString();
                        careTemp.CaregiverTypeCode = careRow["CAREGIVER_TYPE_CODE"].ToString();
                        careTemp.CaregiverTypeName = careRow["CAREGIVER_TYPE_NAME"].ToString();
                        careTemp.IdCardEmptyReason = careRow["ID_CARD_EMPTY_REASON"].ToString();
                        careTemp.CaregiversOutPatId = careRow["CAREGIVERS_OUT_PAT_ID"].ToString();
                        careTemp.CaregiversOutPatCode = careRow["OUT_PAT_CODE"].ToString();
                        careTemp.CreateTime = careRow["CREATE_TIME"].ToString();
                        careTemp.CreateOperatorId = careRow["CREATE_OPERATOR_ID"].ToString();
                        careTemp.CreateOperatorName = careRow["CREATE_UESR_NAME"].ToString();
                        careTemp.IsFirst = careRow["FLAG_FIRST"].ToString() == "" ? "0" : (Convert.ToBoolean(careRow["FLAG_FIRST"].ToString()) ? "1" : "0");
                        careTemp.IdImages = careRow["ID_IMAGE"].ToString();
                        careTemp.relationShip = careRow["RELATIONSHIP"].ToString();
                        careTemp.faceImages = careRow["FACE_IMAGE"].ToString();
                        careTemp.detectionResult = careRow["DETECTION_RESULT"].ToString();
                        // FLAG_INVALID must convert to bool and is flattened to "1" or "0", so
                        // clients can tell ended bindings apart.
                        careTemp.flagInvalid = Convert.ToBoolean(careRow["FLAG_INVALID"]) ? "1" : "0";
                        careTemp.termOfValidity = careRow["TERM_OF_VALIDITY"].ToString();
                        careTemp.infoSource = careRow["INFO_SOURCE"].ToString();

                    }
                }
                else
                {
                    // No rows is not an error: FlagSuc stays "1", ErrMsg carries this message and
                    // the record is empty.
                    outMsg = "没有查询到相关信息！";
                }



                jsonForCaregiversInfoL.FlagSuc = "1";
                jsonForCaregiversInfoL.ErrMsg = outMsg;
                jsonForCaregiversInfoL.caregiversInfo = careTemp;


            }
            catch (Exception ex)
            {
                jsonForCaregiversInfoL = new JsonForCaregiversInfo();
                jsonForCaregiversInfoL.FlagSuc = "0";
                jsonForCaregiversInfoL.ErrMsg = ex.Message;
                jsonForCaregiversInfoL.caregiversInfo = new ZYHISModel.IN.CaregiversInfoJson();
            }

            resultStr = HttpJsonTools.JsonHelper.SerializeObject(jsonForCaregiversInfoL);
            return resultStr;
        }
        #endregion






        /// <summary>
        /// Loads a staff account by id and, as a side effect, stores it on hisDataObj.SystemUser,
        /// null included; hisDataObj must already exist, which each caller ensures by creating it
        /// first.
        /// </summary>
        public ZYHISModel.SystemUser GetSysUser(string systemUserId)
        {

            ZYHISBLLComm.SystemUserBL sysUserBLLObj = new ZYHISBLLComm.SystemUserBL(hisDataObj);

            ZYHISModel.SystemUser ret = sysUserBLLObj.GetSystemUserById(systemUserId);

            hisDataObj.SystemUser = ret;

            return ret;
        }


        /// <summary>
        /// Maps a sex name to its dictionary id: the first dictionary row whose SEX_NAME contains
        /// sexName as a substring wins, and -1 is returned when no row matches.
        /// </summary>
        public int ExchangeSex(string sexName) {
            int sexId = -1;
            ZYHISDAL.DICT.IDictListDAL dictListBLLObj=ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IDictListDAL>();
            DataSet dictInfo = dictListBLLObj.SelectAllSex();
            foreach (DataRow sexDictRow in dictInfo.Tables[0].Rows)
            {

                // Matching is by containment, not equality, so a short name can match a longer
                // entry; rows are taken in dictionary order.
                if (sexDictRow["SEX_NAME"].ToString().IndexOf(sexName) >= 0)
                {
                    sexId = Convert.ToInt32(sexDictRow["SEX_ID"]);
                    break;
                }
            
            }

            return sexId;
        }

        #region 公用取XML值的方法

        /// <summary>
        /// 获取字符串类型的XML NodeValue值
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string ret = "";
            // Builds the path "/root/node"; a missing node makes SelectSingleNode return null and
            // the InnerText access throw, which callers turn into their failure reply.
            ret = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return ret;
        }


        /// <summary>
        /// Like GetXmlNodeValue but converts the text with Convert.ChangeType; text that cannot
        /// convert to T throws.
        /// </summary>
        private T GetXmlNodeObjValue<T>(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string ret = "";
            ret = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return (T)Convert.ChangeType(ret, typeof(T));
        }

        /// <summary>
        /// 根节点XmlNode获取子节点XmlNode值,如果没有返回null
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode ret = null;
            try
            {
                // A missing node yields null rather than an exception, which is why callers test
                // optional elements with this method before reading them.
                ret   =xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                ret = null;
            }
            return ret;
        }

        #endregion 

    #region 自定义返回的JSON模型

    
    #region 未执行医嘱执行记录查询 JSON模型
    /// <summary>
    /// JSON reply of GetBedChargeInfo; the list is empty on failure or when the bed is not found.
    /// </summary>
    public class JsonForBedChagreInfo
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public IList<BedChagreInfoList> BedChagreInfoList { get; set; }
    }

    /// <summary>
    /// One bed: its main data with charge totals, plus every charge setting row for it.
    /// </summary>
    public class BedChagreInfoList {
        public BedChargeMainInfo BedChargeMainInfo { get; set; }
        public IList<BedChagreDetailInfo> BedChagreDetailInfoList { get; set; }
    
    }
    /// <summary>
    /// Bed data plus the two charge totals computed in GetBedChargeInfo.
    /// </summary>
    public class BedChargeMainInfo
    {
        public string bedId { get; set; }
        public string bedNo { get; set; }
        public string bedStatus { get; set; }
        public string bedClassName { get; set; }
        /// <summary>
        /// Sum of prices flagged FLAG_IN "1" and FLAG_BEGIN_CHARGE "1", formatted with two
        /// decimals.
        /// </summary>
        public string zcsumAmount { get; set; }
        /// <summary>
        /// Sum of prices flagged FLAG_CONTRACT "1" and FLAG_BEGIN_CHARGE "1", formatted with two
        /// decimals.
        /// </summary>
        public string bcsumAmount { get; set; }
        public string roomNo { get; set; }
       
    }


    /// <summary>
    /// One bed charge setting row, with every value carried as text; autoId is the key
    /// SaveOrModifyOrDelBedChargeInfo uses to modify or delete it.
    /// </summary>
    public class BedChagreDetailInfo
    {
        public string autoId { get; set; }
        public string bedId { get; set; }
        public string bedNo { get; set; }
        public string chargePriceId { get; set; }
        public string chargeCode { get; set; }
        public string chargeName { get; set; }
        public string price { get; set; }
        public string flagIn { get; set; }
        public string flagContract { get; set; }
        public string flagBeginCharge { get; set; }
    }



    /// <summary>
    /// JSON reply of GetPatAndOrderInfo.
    /// </summary>
    public class JsonForPatInfo 
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public IList<PatInfo> PatInfoList { get; set; }
    }


    /// <summary>
    /// One patient summary, built from the first row of that patient and counts over all of his
    /// rows.
    /// </summary>
    public class PatInfo
    {
        public string patInHosId { get; set; }
        public string patInHosCode { get; set; }
        public string patName { get; set; }
        public string bedNo { get; set; }
        public string sexName { get; set; }
        public string ageName { get; set; }
        public string mainDiagName { get; set; }
        /// <summary>
        /// Day count with "天" appended, not a bare number.
        /// </summary>
        public string inHosDay { get; set; }
        /// <summary>
        /// Number of execution rows returned for the patient.
        /// </summary>
        public int orderTotalCount { get; set; }
        /// <summary>
        /// Rows with EXEC_STATUS 25 or 26 or MOBILE_EXEC_STATUS of 1 or more; 0 when none.
        /// </summary>
        public int orderExecCount { get; set; }

    }
    #endregion
    
    #region 医嘱执行记录查询 JSON模型

    /// <summary>
    /// 医嘱执行记录查询
    /// </summary>
    public class JsonForOrderRecordInfo
    {
        /// <summary>
        /// "1" on success, "0" on failure; ErrMsg holds the exception text on failure.
        /// </summary>
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public IList<OrderRecordInfo> OrderRecordInfoList { get; set; }
    }

    /// <summary>
    /// 医嘱执行记录实体模型
    /// </summary>
    public class OrderRecordInfo
    {
        /// <summary>
        /// Filled by GetOrderRecordInfoByPat, GetNotExecOrderInfoByPatAndTime and
        /// CheckOrderRecordInfoByOrder with the same mapping, apart from which statuses fill
        /// execNurse and execTime.
        /// </summary>
        public string patInHosId { get; set; }
        public string babyId { get; set; }
        public string inOrderId { get; set; }
        public string orderMainId { get; set; }
        public string orderName { get; set; }
        public string spec { get; set; }
        /// <summary>
        /// Dosage with its unit appended, or empty when the dosage is zero or less.
        /// </summary>
        public string dosageName { get; set; }
        public string frequencyName { get; set; }
        public string usageName { get; set; }
        public string getQuantity { get; set; }
        public string quantityUnit { get; set; }
        public int orderType { get; set; }
        public string insertTime { get; set; }
        public string flagDerive { get; set; }
        public string flagStatus4 { get; set; }

        public string recordAutoId { get; set; }
        public int howTimes { get; set; }
        public string frequencyTimes { get; set; }
        /// <summary>
        /// Derived status: stored value, mobile status promoted to 25 or 26, and 9 whenever
        /// ORDER_STATUS is 9.
        /// </summary>
        public int execStatus { get; set; }
        /// <summary>
        /// At status 9 these two fields hold the stopping nurse and the nurse stop time.
        /// </summary>
        public string execNurse { get; set; }
        public string execTime { get; set; }

        public string endNurse { get; set; }
        public string endTime { get; set; }

        /// <summary>
        /// -1 when the source column is empty, as is usageId below.
        /// </summary>
        public int frequencyId { get; set; }
        public int usageId { get; set; }
    }

    #endregion

    #region 更改执行记录状态 JSON模型
    /// <summary>
    /// Reply of both status-update methods; it carries no data besides the outcome.
    /// </summary>
    public class JsonForUpdateStatus
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

    }
    #endregion

    #region 更医嘱执行方式频次日期查询 JSON模型
    /// <summary>
    /// 更医嘱执行方式频次日期查询
    /// </summary>
    public class JsonForFrequencyTimes
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        /// <summary>
        /// Distinct frequency times in the order the query returned them; empty on failure.
        /// </summary>
        public IList<string> FrequencyTimeList { get; set; }
    }
    #endregion

    #region 病人医嘱执行明细JSON类

    public class JsonForPatAndOrderRecordAllInfo
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public IList<PatAndOrderRecordAllInfo> PatAndOrderRecordInfoList { get; set; }
    }

    /// <summary>
    /// One execution row of GetPatAndOrderExecRecordAllInfo, with the row's group number inside its
    /// patient.
    /// </summary>
    public class PatAndOrderRecordAllInfo
    {
        public string bedNo { get; set; }
        public string patName { get; set; }
        /// <summary>
        /// Restarts at 1 for each patient and goes up when the order or its HOW_TIMES changes from
        /// the previous row.
        /// </summary>
        public int groupNo { get; set; }
        public string inOrderId { get; set; }
        public string orderMainId { get; set; }
        public string orderName { get; set; }
        public string frequencyName { get; set; }
        /// <summary>
        /// Usage class name, or "检验" or "检查" when ORDER_SPECIAL falls in the ranges checked in the
        /// filling method.
        /// </summary>
        public string orderClass { get; set; }
        public int orderType { get; set; }
        public int execStatus { get; set; }
        public string execTime { get; set; }
        public string execNurse { get; set; }
        public string stopTime { get; set; }
        /// <summary>
        /// Always 1 per row, so a sum over rows gives the due count.
        /// </summary>
        public int shouldExecute { get; set; }
        /// <summary>
        /// 1 when the derived status is 25, else 0.
        /// </summary>
        public int actualExecute { get; set; }
    }
    #endregion

    #region 护理单元执行执行率
    public class JsonForUnitExecRate
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public IList<UnitExecRate> UnitExecRateList { get; set; }
    }

    /// <summary>
    /// One line of the unit report: either an item-type bucket or a usage class, with due and
    /// executed counts as text.
    /// </summary>
    public class UnitExecRate
    {
        public string nurseUnitName { get; set; }
        public string itemClassName { get; set; }
        /// <summary>
        /// Number of qualifying rows for the unit in this bucket or usage class.
        /// </summary>
        public string shouldExec { get; set; }
        /// <summary>
        /// Those of the qualifying rows that pass the executed test.
        /// </summary>
        public string actualExec { get; set; }
    }
    #endregion


    #region 护士工作量统计
    public class JsonForNurseExecRate
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public IList<NurseExecRate> NurseExecRateList { get; set; }
    }

    /// <summary>
    /// One line of the per-nurse report for an item-type bucket or a usage class.
    /// </summary>
    public class NurseExecRate
    {
        public string nurseName { get; set; }
        public string itemClassName { get; set; }
        /// <summary>
        /// Number of qualifying rows for this nurse, as text.
        /// </summary>
        public string execCount { get; set; }
    }
    #endregion


    #region 一线陪护系统消息处理

    /// <summary>
    /// JSON reply of GetPatAndCaregiversLogById; the list is empty for add-only requests and on
    /// failure.
    /// </summary>
    public class JsonForPatAndCareLog
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public List<PatAndCareLog> PatAndCareLogList { get; set; }
    }

    /// <summary>
    /// One log row joined with the bound patient's details.
    /// </summary>
    public class PatAndCareLog
    {
        public string patInHosId { get; set; }
        public string patName { get; set; }
        public string patInHosCode { get; set; }
        public string sexName { get; set; }
        public string wardName { get; set; }
        public string careName { get; set; }
        public string careIdCard { get; set; }
        public string careTelpone { get; set; }
        public string careSexName { get; set; }
        public string careAddress { get; set; }
        /// <summary>
        /// Insert time of the log row, in the text form the DataRow gives.
        /// </summary>
        public string careInHosTime { get; set; }
    }




    /// <summary>
    /// JSON reply of GetCaregiversInfoByPat; the list is empty on failure.
    /// </summary>
    public class JsonForCaregiversInfoList
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        public List<ZYHISModel.IN.CaregiversInfoJson> caregiversList { get; set; }
    }




    /// <summary>
    /// JSON reply of GetCaregiversInfoByOutPat, holding a single record.
    /// </summary>
    public class JsonForCaregiversInfo
    {
        public string FlagSuc { get; set; }
        public string ErrMsg { get; set; }

        /// <summary>
        /// Holds the last matching row's data, or an empty record when nothing matched or the
        /// request failed.
        /// </summary>
        public ZYHISModel.IN.CaregiversInfoJson caregiversInfo { get; set; }
    }
    #endregion

    #endregion

    }

} 
