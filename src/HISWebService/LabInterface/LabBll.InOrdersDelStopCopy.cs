/*
 * Handles four actions on lab orders from the doctor's inpatient order-entry screen: delete, stop,
 * cancel stop and copy. Every method follows the same path. It rejects an empty order id, creates
 * the shared hisDataObj only if it does not exist yet, and stamps that object with the caller's
 * user id and with the department and hospital of the caller's staff account. It then hands the
 * work to FaceDocOrders. Any exception or false result becomes resultMsg, and getReturnXmlStr
 * wraps the outcome with "1" for success and "0" for failure. Copy also reprices the valid rows
 * and writes them into a JSON-like array, which it returns as the third output value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using System.Xml;
using ZYHISModel;


namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// 医生工作站-医嘱录入-急性化验删除
        /// </summary>
        /// <param name="OrderMainIdStr">医嘱MainId</param>
        /// <param name="PatInHosId">住院号</param>
        /// <param name="IsUpdateOrderStatus">是否更新医嘱状态</param>
        /// <param name="UserSysId">工作人员ID</param>
        /// <param name="InValue">入参</param>
        /// <returns></returns>
        public string LABInOrdersDel(String OrderMainIdStr, decimal PatInHosId, string IsUpdateOrderStatus, string UserSysId, string InValue)
        {
            // OutValue1 is the status flag and is only decided at the end from resultMsg;
            // OutValue3 carries the payload, which stays empty for delete.
            String OutValue1 = "0";
            String resultMsg = "";
            String OutValue3 = "";
            try
            {
                #region 验证处理
                // A null or empty id is rejected before any database work, and the catch below
                // turns this message into the failure text.
                if (string.IsNullOrEmpty(OrderMainIdStr))
                {
                    throw new Exception("没有要删除的医嘱信息！");
                }
                //获取数据库服务器时间
                if (hisDataObj == null)
                {
                    // The instance is created once, from the database server's current time, and
                    // later calls reuse it. Only its user, department and hospital are overwritten
                    // on each call.
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                // The staff account must exist and must not be invalid. If either check fails, the
                // method throws and the call ends as a failure without touching any order.
                SystemUser Sys_User = GetSysUser(UserSysId);
                if (Sys_User == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (Sys_User.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // Department and hospital come from the staff account, not from the caller. They
                // are set before FaceDocOrders is constructed, so the facade receives a context
                // that already holds them.
                hisDataObj.DeptId = Sys_User.DeptId;
                hisDataObj.HospitalId = Sys_User.HospitalId;

                

                bool flagSuc = false;
                FaceDocOrders faceDocOrders = new FaceDocOrders(hisDataObj);              
                // IsUpdateOrderStatus is passed through unchanged. A false return with no
                // exception still produces a failure, carrying the fixed message below.
                flagSuc = faceDocOrders.RemoveOrder(OrderMainIdStr, PatInHosId,IsUpdateOrderStatus);
                if (!flagSuc)
                {
                    resultMsg = "删除医嘱失败！";
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions, including the validation ones above, are never rethrown, so the
                // caller always gets an XML reply with the message in it.
                resultMsg = ex.Message;
            }

            // Success depends only on resultMsg being empty. For example, RemoveOrder returning
            // false sets the message, and OutValue1 becomes "0".
            OutValue1 = (resultMsg == "") ? "1" : "0";
            return getReturnXmlStr(OutValue1, OutValue3, resultMsg, "");
        }

        /// <summary>
        /// 医生工作站-医嘱录入-急性化验停止
        /// </summary>
        /// <param name="OrderMainIdStr">医嘱MainId</param>
        /// <param name="PatInHosId">住院号</param>
        /// <param name="UserSysId">工作人员ID</param>
        /// <param name="InValue">入参</param>       
        /// <returns></returns>
        public string LABInOrdersStop(String OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue)
        {
            String OutValue1 = "0";
            String resultMsg = "";
            String OutValue3 = "";
            try
            {
                #region 验证处理
                // Same precondition as delete: without an order id, no stop is attempted.
                if (string.IsNullOrEmpty(OrderMainIdStr))
                {
                    throw new Exception("没有要停止的医嘱信息！");
                }


                //获取数据库服务器时间
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                // The default stop time is read from hisDataObj. It is replaced only when InValue
                // supplies a StopDateTime value.
                System.DateTime dtNow = hisDataObj.DateTimeNow;
                SystemUser Sys_User = GetSysUser(UserSysId);
                if (Sys_User == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (Sys_User.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.DeptId = Sys_User.DeptId;
                hisDataObj.HospitalId = Sys_User.HospitalId;

                bool flagSuc = false;

                XmlDocument xmlDoc = new XmlDocument();
                // InValue is optional. When it is present it must be well-formed XML, because
                // LoadXml throws otherwise and the call fails.
                if (!String.IsNullOrEmpty(InValue))
                {
                    xmlDoc.LoadXml(InValue);

                    //解析停止医嘱时间
                    if (this.GetXmlNode(xmlDoc, "data", "StopDateTime") != null)
                    {
                        // StopDateTime is looked up under the data node. DateTime.Parse uses the
                        // current culture, and a value it cannot parse throws, so the order is not
                        // stopped.
                        dtNow = DateTime.Parse(this.GetXmlNodeValue(xmlDoc, "data", "StopDateTime"));//停止医嘱时间
                    }
                }


                FaceDocOrders faceDocOrders = new FaceDocOrders(hisDataObj);
                // StopDocOrders receives the resolved time, either the default or the one parsed
                // from InValue.
                flagSuc = faceDocOrders.StopDocOrders(OrderMainIdStr, PatInHosId, dtNow);
                if (!flagSuc)
                {
                    resultMsg = "停止医嘱失败！";
                }

                #endregion
            }
            catch (Exception ex)
            {
                resultMsg = ex.Message;
            }
            // The same empty-message rule as delete decides the status flag; stop returns no
            // payload.
            OutValue1 = (resultMsg == "") ? "1" : "0";
            return getReturnXmlStr(OutValue1, OutValue3, resultMsg, "");
        }

        /// <summary>
        /// 医生工作站-医嘱录入-急性化验取消停止
        /// </summary>
        /// <param name="OrderMainIdStr">医嘱MainId</param>
        /// <param name="PatInHosId">住院号</param>
        /// <param name="UserSysId">工作人员ID</param>
        /// <param name="InValue">入参</param>       
        /// <returns></returns>
        public string LABInOrdersCancelStop(String OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue)
        {
            String OutValue1 = "0";
            String resultMsg = "";
            String OutValue3 = "";
            try
            {
                #region 验证处理
                // Without an order id there is nothing to restore, so the call fails at once.
                if (string.IsNullOrEmpty(OrderMainIdStr))
                {
                    throw new Exception("没有要取消停止医嘱的信息！");
                }
                //获取数据库服务器时间
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser Sys_User = GetSysUser(UserSysId);
                if (Sys_User == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (Sys_User.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.DeptId = Sys_User.DeptId;
                hisDataObj.HospitalId = Sys_User.HospitalId;

                bool flagSuc = false;
                FaceDocOrders faceDocOrders = new FaceDocOrders(hisDataObj);

                // CancelPrepareStopOrder does the work. A false return without an exception is
                // reported with the fixed failure message.
                flagSuc = faceDocOrders.CancelPrepareStopOrder(OrderMainIdStr, PatInHosId);
                if (!flagSuc)
                {
                    resultMsg = "取消停止医嘱失败！";
                }
                #endregion
            }
            catch (Exception ex)
            {
                resultMsg = ex.Message;
            }
            OutValue1 = (resultMsg == "") ? "1" : "0";
            return getReturnXmlStr(OutValue1, OutValue3, resultMsg, "");
        }

        /// <summary>
        /// 医生工作站-医嘱录入-急性化验复制
        /// </summary>
        /// <param name="OrderMainIdStr">医嘱MainId</param>
        /// <param name="PatInHosId">住院号</param>
        /// <param name="UserSysId">工作人员ID</param>
        /// <param name="InValue">入参</param>
        /// <returns></returns>
        public string LABInOrdersCopy(String OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue)
        {
            String OutValue1 = "0";
            String resultMsg = "";
            String OutValue3 = "";

            // Collects the array text that becomes OutValue3. The text is used only when the whole
            // copy succeeds.
            StringBuilder strSqlOut = new System.Text.StringBuilder();
            try
            {
                #region 验证处理
                if (string.IsNullOrEmpty(OrderMainIdStr))
                {
                    throw new Exception("没有要复制的医嘱信息！");
                }
                //获取数据库服务器时间
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = UserSysId;
                SystemUser Sys_User = GetSysUser(UserSysId);
                if (Sys_User == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (Sys_User.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.DeptId = Sys_User.DeptId;
                hisDataObj.HospitalId = Sys_User.HospitalId;
                FaceDocOrders faceDocOrders = new FaceDocOrders(hisDataObj);
                System.Data.DataTable dt = new System.Data.DataTable();
                // When this setting is missing or empty it counts as "0". When it is "1", lab
                // items that are not modifiable cannot be copied and must be entered through an
                // application form, as the exception below says.
                string orderStr = ConfigContent.GetConfigValue("LabOrderOnAnApplicationFormForIn");
                if (string.IsNullOrEmpty(orderStr))
                {
                    orderStr = "0";
                }

                dt = faceDocOrders.GetSingleOrder(OrderMainIdStr, PatInHosId);
                // A null or empty result returns a failure reply directly. This path skips the
                // catch and the shared return at the end.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return getReturnXmlStr("0", "", "未获取到医嘱信息，复制失败！", "");                    
                }
                // Only rows with FLAG_INVALID = 0 are copied. If none match, the loop never runs
                // and the reply is success with the payload "[ ]".
                DataRow[] arr = dt.Select(" FLAG_INVALID = 0 ");


                FaceDrugInfo faceDrugInfo = new FaceDrugInfo(hisDataObj);

                #region 2016.9.3 添加速度设置参数化
                //获取医嘱速度配置
                SpeedUnitBL speedBL = new SpeedUnitBL(hisDataObj);
                //获取所有配置
                Dictionary<string, decimal> keyValuePairsSpeedUnit = new Dictionary<string, decimal>();
                // The speed-unit map is loaded once per call. Each key is a unit text and each
                // value is the divisor applied to that row's SPEED.
                keyValuePairsSpeedUnit = speedBL.GetAllSpeedUnit();
                #endregion

                strSqlOut.Append("[ ");

                for (int i = 0; i < arr.Length; i++)
                {
                    #region 2016.9.3 添加速度设置参数化

                    #region 首先获得paramid[speed] 的文本
                    // The unit text is resolved from SPEED_TEXT. When SPEED_TEXT is empty,
                    // paramText stays empty and matches a key only if the map holds an empty key.
                    string paramText = "";
                    if ((string)arr[i]["SPEED_TEXT"].ToString() != "")
                    {
                        paramText = speedBL.GetUnitBySpeedText((string)arr[i]["SPEED_TEXT"].ToString());
                    }
                    #endregion

                    #region 预先计算回来的
                    // -1 means "no speed". Both values keep it when no unit key matches paramText.
                    decimal actualSpeed = decimal.MinusOne;
                    decimal paramIdValue = decimal.MinusOne;
                    foreach (KeyValuePair<string, decimal> item in keyValuePairsSpeedUnit)
                    {

                        if (paramText == item.Key)
                        {
                            paramIdValue = item.Value;
                            if (arr[i]["SPEED"].ToString() == "0" || arr[i]["SPEED"].ToString() == "-1")
                            {
                                actualSpeed = decimal.MinusOne;
                            }
                            else
                            {
                                // Worked example: SPEED 120 with a unit value of 60 gives 2, which
                                // is written as "2.00". A SPEED of "0" or "-1" keeps -1 and is
                                // written as "-1.00". A unit value of 0 would throw on division
                                // and fail the copy.
                                actualSpeed = ((decimal)Convert.ToDecimal(arr[i]["SPEED"]) / paramIdValue);
                            }
                            break;
                        }
                    }
                    #endregion

                    #endregion

                    FaceDictOrders faceDictOrders = new FaceDictOrders(hisDataObj);
                    // On every pass of the outer loop, this inner loop reprices all rows in arr,
                    // not just row i. The changes are written into the DataRows themselves, and
                    // the fields of row i are read afterwards.
                    foreach (System.Data.DataRow dr in arr)
                    {
                        if (dr["ORDER_PROP"].ToString() == "1")
                        {
                            // Drug rows (ORDER_PROP "1") ask for a current price by charge type,
                            // spec and executing department. A result of -1 means no new price,
                            // and the stored PRICE is kept. Only PRICE changes here, while the
                            // Price field written below reads PRICE_FLOAT.
                            int ChargeType = Convert.ToInt32(dr["DRUG_CHARGE_TYPE"]);
                            decimal DrugSpecId = Convert.ToDecimal(dr["DRUG_SPEC_ID"]);
                            string exeDeptId = dr["EXE_DEPT_ID"].ToString();

                            decimal decNewPrice = faceDrugInfo.GetNewDrugPrice(ChargeType, DrugSpecId, exeDeptId);
                            if (decNewPrice != decimal.MinusOne)
                            {
                                dr["PRICE"] = decNewPrice;
                            }
                        }
                        else
                        {
                            decimal iOrderId = Convert.ToDecimal(dr["ORDER_ID"]);

                            // Other rows take their price from the order dictionary, but only when
                            // the item is not modifiable. In that case PRICE and PRICE_FLOAT both
                            // receive it, and modifiable items keep their stored prices.
                            DictOrders dictOrders = faceDictOrders.GetDictOrders(iOrderId);
                            if (!dictOrders.IsModify)
                            {


                                if (orderStr == "1" && dictOrders.IsLab)
                                {
                                    // Throwing here aborts the whole copy. Because OutValue3 is
                                    // blank on failure, no partial array reaches the caller.
                                    throw new Exception(dr["ORDER_NAME"].ToString() + "必须开申请单录入,不可以引用！");
                                }
                                dr["PRICE"] = dictOrders.Price;
                                dr["PRICE_FLOAT"] = dictOrders.Price;
                            }
                        }
                    }

                    // A comma goes before every element except the first, so the array never ends
                    // with a trailing comma.
                    if (i != 0)
                    {
                        strSqlOut.Append(",");
                    }
                    strSqlOut.Append("{ ");
                    strSqlOut.Append("OrderMainId:'" + arr[i]["ORDER_MAIN_ID"].ToString() + "',");
                    strSqlOut.Append("OrderNo:'" + arr[i]["ORDER_NO"].ToString() + "',");
                    strSqlOut.Append("OrderId:'" + arr[i]["ORDER_ID"].ToString() + "',");
                    // When DRUG_CHARGE_TYPE is "1", DrugId is looked up through GetDrugPriceById
                    // using ORDER_ID. Otherwise ORDER_ID itself is written as DrugId.
                    if (arr[i]["DRUG_CHARGE_TYPE"].ToString() == "1")
                    {
                        DrugPrice drugPrice = faceDrugInfo.GetDrugPriceById(Convert.ToDecimal(arr[i]["ORDER_ID"]));
                        strSqlOut.Append("DrugId:'" + drugPrice.DrugId.ToString() + "',");
                    }
                    else
                    {
                        strSqlOut.Append("DrugId:'" + arr[i]["ORDER_ID"].ToString() + "',");
                    }
                    strSqlOut.Append("OrderClassId:'" + arr[i]["ORDER_CLASS_ID"].ToString() + "',");
                    strSqlOut.Append("OrderClassName:'" + arr[i]["ORDER_CLASS_NAME"].ToString() + "',");
                    strSqlOut.Append("OrderSpecial:'" + arr[i]["ORDER_SPECIAL"].ToString() + "',");
                    strSqlOut.Append("OrderType:'" + arr[i]["ORDER_TYPE"].ToString() + "',");
                    strSqlOut.Append("OrderProp:'" + arr[i]["ORDER_PROP"].ToString() + "',");
                    strSqlOut.Append("OrderSource:'" + arr[i]["ORDER_SOURCE"].ToString() + "',");
                    // Character 39 (the ASCII apostrophe) is replaced with U+2019 so free text
                    // cannot close the single-quoted value early. Only the order name, order text,
                    // frequency name and memo get this replacement.
                    strSqlOut.Append("OrderName:'" + arr[i]["ORDER_NAME"].ToString().Replace((char)39, (char)8217) + "',");
                    strSqlOut.Append("OrderText:'" + arr[i]["ORDER_TEXT"].ToString().Replace((char)39, (char)8217) + "',");
                    strSqlOut.Append("OrderShow:'" + arr[i]["ORDER_SHOW"].ToString() + "',");
                    strSqlOut.Append("Price:'" + arr[i]["PRICE_FLOAT"].ToString() + "',");
                    strSqlOut.Append("DrugSpecId:'" + arr[i]["DRUG_SPEC_ID"].ToString() + "',");
                    strSqlOut.Append("Spec:'" + arr[i]["SPEC"].ToString() + "',");
                    strSqlOut.Append("DrugChargeType:'" + arr[i]["DRUG_CHARGE_TYPE"].ToString() + "',");
                    strSqlOut.Append("Quantity:'" + arr[i]["QUANTITY_FLOAT"].ToString() + "',");
                    strSqlOut.Append("Dosage:'" + arr[i]["DOSAGE_FLOAT"].ToString() + "',");
                    strSqlOut.Append("DosageUnit:'" + arr[i]["DOSAGE_UNIT"].ToString() + "',");
                    strSqlOut.Append("UsageId:'" + arr[i]["USAGE_ID"].ToString() + "',");
                    strSqlOut.Append("UsageName:'" + arr[i]["USAGE_NAME"].ToString() + "',");
                    strSqlOut.Append("FrequencyId:'" + arr[i]["FREQUENCY_ID"].ToString() + "',");
                    strSqlOut.Append("FrequencyName:'" + arr[i]["FREQUENCY_NAME"].ToString().Replace((char)39, (char)8217) + "',");
                    strSqlOut.Append("InsertTime:'" + arr[i]["INSERT_TIME"].ToString() + "',");
                    strSqlOut.Append("InsertTimeSys:'" + arr[i]["INSERT_TIME_SYS"].ToString() + "',");
                    strSqlOut.Append("DurationIntervalTimespanId:'" + arr[i]["DURATION_INTERVAL_TIMESPAN_ID"].ToString() + "',");
                    strSqlOut.Append("OrderDeptId:'" + arr[i]["ORDER_DEPT_ID"].ToString() + "',");
                    strSqlOut.Append("OrderDocId:'" + arr[i]["ORDER_DOC_ID"].ToString() + "',");
                    strSqlOut.Append("OrderStatus:'" + arr[i]["ORDER_STATUS"].ToString() + "',");
                    strSqlOut.Append("BabyId:'" + arr[i]["BABY_ID"].ToString() + "',");
                    strSqlOut.Append("Memo:'" + arr[i]["MEMO"].ToString().Replace((char)39, (char)8217) + "',");
                    // Speed comes from the unit calculation above, not from the row, and is
                    // formatted with two decimals. SpeedText is the resolved unit text.
                    strSqlOut.Append("Speed:'" + actualSpeed.ToString("0.00") + "',");
                    strSqlOut.Append("SpeedText:'" + paramText + "',");
                    // The flag fields are written unquoted as integers. A DBNull in any of these
                    // columns makes Convert.ToInt32 throw, and the whole copy fails.
                    strSqlOut.Append("FlagTakeMed:" + Convert.ToInt32(arr[i]["FLAG_TAKEMED"]).ToString() + ",");
                    strSqlOut.Append("FlagStatus1:" + Convert.ToInt32(arr[i]["FLAG_STATUS1"]).ToString() + ",");
                    strSqlOut.Append("FlagStatus2:" + Convert.ToInt32(arr[i]["FLAG_STATUS2"]).ToString() + ",");
                    strSqlOut.Append("FlagStatus4:" + Convert.ToInt32(arr[i]["FLAG_STATUS4"]).ToString() + ",");
                    strSqlOut.Append("FlagStatus5:" + Convert.ToInt32(arr[i]["FLAG_STATUS5"]).ToString() + ",");
                    strSqlOut.Append("FlagContinued:" + Convert.ToInt32(arr[i]["FLAG_CONTINUED"]).ToString() + ",");
                    strSqlOut.Append("FlagNoncom:" + Convert.ToInt32(arr[i]["FLAG_NONCOM"]).ToString() + ",");
                    strSqlOut.Append("FlagAdd:" + Convert.ToInt32(arr[i]["FLAG_ADD"]).ToString() + ",");
                    strSqlOut.Append("Pairs:'" + arr[i]["PAIRS"].ToString() + "',");
                    strSqlOut.Append("ExeDeptId:'" + arr[i]["EXE_DEPT_ID"].ToString() + "',");
                    strSqlOut.Append("AmountPrePackage:'" + arr[i]["AMOUNT_PER_PACKAGE"].ToString() + "',");
                    strSqlOut.Append("DosePreUnit:'" + arr[i]["DOSE_PER_UNIT"].ToString() + "',");
                    strSqlOut.Append("DrugReimburse:'" + arr[i]["DRUG_REIMBURSE"].ToString() + "',");
                    strSqlOut.Append("PackageUnitId:'" + arr[i]["PACKAGE_UNIT_ID"].ToString() + "',");
                    strSqlOut.Append("PackageUnitName:'" + arr[i]["PACKAGE_UNIT_NAME"].ToString() + "',");
                    strSqlOut.Append("UsagesForHerbalId:'" + arr[i]["USAGES_FOR_HERBAL_ID"].ToString() + "',");
                    // ST_STATUS, SKIN_TEST and SKIN_TEST_TYPE_ID are written raw and unquoted. An
                    // empty value leaves nothing after the colon.
                    strSqlOut.Append("StStatus:" + arr[i]["ST_STATUS"].ToString() + ",");
                    strSqlOut.Append("SkinTest:" + arr[i]["SKIN_TEST"].ToString() + ",");
                    strSqlOut.Append("SkinTestResultName:'" + arr[i]["RESULT_NAME"].ToString() + "',");
                    strSqlOut.Append("SkinTestFlagOk:'" + arr[i]["FLAG_OK"].ToString() + "',");
                    strSqlOut.Append("SkinTestTypeId:" + arr[i]["SKIN_TEST_TYPE_ID"].ToString() + ",");
                    // The burden ratio and charge type are converted to decimal and written
                    // unquoted, so a DBNull in either column also fails the copy.
                    strSqlOut.Append("SELF_BURDEN_RATIO:" + Convert.ToDecimal(arr[i]["SELF_BURDEN_RATIO"]).ToString() + ",");
                    strSqlOut.Append("ChargeType:" + Convert.ToDecimal(arr[i]["CHARGE_TYPE"]).ToString() + ",");

                    // Both networking flags default to "0". The item flag is normalized through
                    // Convert.ToBoolean to "1" or "0", while the upload flag is copied as stored.
                    string NetWorkingItem = "0";
                    string NetWorkingUpload = "0";
                    if (!(arr[i]["FLAG_NETWORKING_ITEM"] is DBNull) && !string.IsNullOrEmpty(arr[i]["FLAG_NETWORKING_ITEM"].ToString()))
                        NetWorkingItem = (Convert.ToBoolean(arr[i]["FLAG_NETWORKING_ITEM"])) ? "1" : "0";
                    if (!(arr[i]["FLAG_NETWORKING_UPLOAD"] is DBNull) && !string.IsNullOrEmpty(arr[i]["FLAG_NETWORKING_UPLOAD"].ToString()))
                        NetWorkingUpload = arr[i]["FLAG_NETWORKING_UPLOAD"].ToString();

                    strSqlOut.Append("IsNetWorkingItem:" + NetWorkingItem + ",");
                    strSqlOut.Append("IsNetWorkingUpLoad:" + NetWorkingUpload + ",");
                    // A DBNull value here turns into an empty string, so the field is written as
                    // ''. This field has no trailing comma, so the next fields begin with one.
                    strSqlOut.Append("firstExeTime:'" + arr[i]["FIRST_EXE_TIME"]?.ToString() + "'");
                    // FLAG_SPARE_COMPUTE is converted to a boolean and written as 1 or 0. A DBNull
                    // here throws and fails the copy.
                    strSqlOut.Append(",IsSpareComputeConfig:" + (Convert.ToBoolean(arr[i]["FLAG_SPARE_COMPUTE"]) ? "1" : "0"));
                    // DocOrderId is the last field and is written unquoted, directly before the
                    // closing brace.
                    strSqlOut.Append(",DocOrderId:" + arr[i]["DOC_ORDER_ID"]?.ToString());

                    strSqlOut.Append("}");
                }
                strSqlOut.Append("]");
                #endregion
            }
            catch (Exception ex)
            {
                resultMsg = ex.Message;

            }
            OutValue1 = (resultMsg == "") ? "1" : "0";
            // The array is returned only on success. Any failure reply carries an empty payload
            // next to the message.
            OutValue3 = (resultMsg == "") ? strSqlOut.ToString() : "";
            return getReturnXmlStr(OutValue1, OutValue3, resultMsg, "");
        }

    }
}
