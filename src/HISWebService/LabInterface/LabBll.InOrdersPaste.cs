/*
 * Copies existing inpatient orders, given as a comma-separated list of order main IDs, onto a
 * target inpatient and returns the outcome as an XML string built by getReturnXmlStr. The method
 * first validates the operator account and the target patient, then reads the old and new baby IDs
 * from InValue. Each order group is loaded from the source patient, its prices are refreshed to
 * current values, and each active row is mapped onto a new row of one shared order table. Rows
 * whose mother/baby ownership does not fit the target are skipped and counted. All surviving rows
 * are saved in a single AddDocOrdersList call at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Xml;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISModel;

namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {

        #region 医嘱模块——LabWebHisInterface

        /// <summary>
        /// 医嘱粘贴方法
        /// </summary>
        /// <param name="OrderMainIdStr">需要医嘱粘贴的医嘱主键[,]</param>
        /// <param name="InValue">包含原婴儿ID和目标婴儿ID的XML</param>
        public string LABInOrdersPaste(string OrderMainIdStr, string UserSysId, decimal oldPatInHosId,
            decimal patInHosId, string targetOrderType, string InValue)
        {
            // Starts as failure and is only recomputed at the very end, so both early returns
            // report "0".
            string flag = "0";
            string message = "";
            // Passed to getReturnXmlStr as-is and never assigned, so every return carries an empty
            // result.
            string result = "";

            // Source code written into each new row: 11 when pasting within the same patient,
            // switched to 12 below when the source patient differs.
            int orderSource = 11;

            // Both baby IDs are overwritten from InValue before use; -1 throughout means "no
            // baby", i.e. the mother's own orders.
            decimal oldBabyId = decimal.MinusOne;
            decimal newBabyId = decimal.MinusOne;

            // Counters of rows skipped for mother/baby mismatch; they only select which warning
            // text is appended at the end.
            int copyerBabyToParent = 0;
            int copyerParentToBaby = 0;

            try
            {

                if (string.IsNullOrEmpty(OrderMainIdStr))
                {
                    throw new Exception("没有要粘贴的医嘱信息！");
                }

                // hisDataObj is shared instance state; its user, dept and hospital must be filled
                // in before InPatsBL, FaceDocOrders and the other helpers are constructed from it.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }

                hisDataObj.UserSysId = UserSysId;



                //通过用户tb_system_user_id获取用户对象
                SystemUser sysUser = GetSysUser(UserSysId);

                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (sysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                // The operator's department later becomes OrderDeptId on every pasted row.
                hisDataObj.DeptId = sysUser.DeptId;
                hisDataObj.HospitalId = sysUser.HospitalId;

                //配置项[CanOrderWithNoChargeDoc]
                //判断是否需要从配置项里取值，禁止无主治医生不能开医嘱，如果没有配置项则默认允许
                string CanOrderWithNoChargeDoc = "1";
                CanOrderWithNoChargeDoc =
                        ZYHISBLLComm.ConfigContent.GetConfigValue("CanOrderWithNoChargeDoc");

                // Only an empty string is mapped to the default "1"; any value other than "0"
                // allows ordering without an attending doctor.
                CanOrderWithNoChargeDoc = (CanOrderWithNoChargeDoc == "") ? "1"
                    : CanOrderWithNoChargeDoc;

                InPatsBL inPatsBL = new InPatsBL(hisDataObj);

                // Loaded for the target patient; its InPatId is copied into every new row.
                PatInHospital patient = inPatsBL.GetPatInHospital(patInHosId);
                if (CanOrderWithNoChargeDoc == "0")
                {
                    // An attending doctor ID of "-1" or "" counts as none, and the paste is
                    // refused with flag "0" before any order is read.
                    if (patient.PatInChargeDocId == "-1" || patient.PatInChargeDocId == "")
                    {
                        message = "没有主治医生，请先从护士站设置主治医生后才能录入医嘱！";
                        return getReturnXmlStr(flag, result, message, "");
                    }
                }

                PatInHosExtended patExt = inPatsBL.GetPatInHosExtended(patInHosId);

                // A patient flagged as shelved gets no orders, and the method returns early with
                // flag "0".
                if (patExt.FlageShelve)
                {
                    message = "该病人是\"搁置\"状态，不能进行医嘱录入！";
                    return getReturnXmlStr(flag, result, message, "");
                }

                //是否支持检验项目另开申请单录入
                string labSetting = ZYHISBLLComm.ConfigContent.GetConfigValue("LabOrderOnAnApplicationFormForIn");
                // Missing or empty setting becomes "0"; only "1" makes lab items refuse to be
                // copied.
                if (string.IsNullOrEmpty(labSetting))
                {
                    labSetting = "0";
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(InValue);
                // InValue must contain data/OldBabyId and data/NewBabyId as decimals; a missing or
                // non-numeric value throws into the outer catch and its message is returned.
                oldBabyId = decimal.Parse(GetXmlNodeValue(doc, "data", "OldBabyId"));
                newBabyId = decimal.Parse(GetXmlNodeValue(doc, "data", "NewBabyId"));

                DataTable dtOrder = null;
                //建表结构
                dtOrder = CreateDocOrderTable();
                FaceDocOrders docOrder = new FaceDocOrders(hisDataObj);

                // Split on commas with no trimming, so each piece is passed to GetSingleOrder
                // exactly as given.
                string[] arrOrderMainId = OrderMainIdStr.Split(',');
                for (int i = 0; i < arrOrderMainId.Length; i++)
                {
                    DataTable dt = new DataTable();
                    // An error here abandons only the current order group: its message replaces
                    // any earlier one and the loop moves on, so only the last failure's text
                    // survives.
                    try
                    {
 
                        //判断原婴儿和目标婴儿信息是否符合
                        if (oldBabyId != decimal.MinusOne && newBabyId != decimal.MinusOne)
                        {
                            // Runs only when both baby IDs are set: the source and target patients
                            // must each have at least one baby row from GetInPatsBabyDs with
                            // status "0", else this group fails.
                            FacePatComm facePat = new FacePatComm(this.hisDataObj);

                            DataSet oldBabys = facePat.GetInPatsBabyDs(oldPatInHosId, "0");
                            DataSet newBabys = facePat.GetInPatsBabyDs(patInHosId, "0");
                            DataRow[] oldBabysRows = oldBabys.Tables[0].Select("");
                            DataRow[] newBabysRows = newBabys.Tables[0].Select("");

                            if (oldBabys == null || oldBabysRows.Length == 0)
                            {
                                throw new Exception("原患者没有正常在院状态的婴儿信息！");
                            }
                            if (newBabys == null || newBabysRows.Length == 0)
                            {
                                throw new Exception("目标患者没有正常在院状态的婴儿信息！");
                            }
                        }

                        string orderMainId = arrOrderMainId[i];

                        //从原患者表中找数据
                        if (oldPatInHosId != patInHosId)
                        {
                            // A different target patient means the orders are read from the source
                            // patient and the source code becomes 12, which enables the
                            // cross-patient baby rules below.
                            dt = docOrder.GetSingleOrder(orderMainId, oldPatInHosId);
                            orderSource = 12;//医嘱来源 iFrame跨病人复制医嘱
                        }
                        else
                        {
                            dt = docOrder.GetSingleOrder(orderMainId, patInHosId);
                        }

                        if (dt == null || dt.Rows.Count == 0)
                        {
                            throw new Exception("没有符合条件的复制医嘱！");
                        }

                        // Only rows with FLAG_INVALID = 0 are copied; a group whose rows are all
                        // invalidated fails with an error.
                        DataRow[] drs = dt.Select(" FLAG_INVALID = 0 ");
                        FaceDrugInfo faceDrugInfo = new FaceDrugInfo(hisDataObj);

                        SpeedUnitBL speedUnitBll = new SpeedUnitBL(hisDataObj);
                        // Maps each speed unit text to a divisor used to convert SPEED into the
                        // stored value.
                        Dictionary<string, decimal> mySpeedUnit = speedUnitBll.GetAllSpeedUnit();

                        if (drs.Length == 0)
                        {
                            throw new Exception("复制医嘱已作废！");
                        }

                        //用当前价格
                        for (int j = 0; j < drs.Length; j++)
                        {
                            // BABY_ID of this row, compared below with the baby IDs from InValue
                            // to decide whether the row may be pasted.
                            decimal sourceBaby = System.Convert.ToDecimal(drs[j]["BABY_ID"]);

                            string SpeedText = "";
                            if (drs[j]["SPEED_TEXT"].ToString() != "")
                            {
                                SpeedText = speedUnitBll.GetUnitBySpeedText(drs[j]["SPEED_TEXT"].ToString());
                            }
                            // Both stay -1 when SPEED_TEXT is empty or its unit is not in the
                            // dictionary, so such rows are written with speed "-1.00".
                            decimal speed = decimal.MinusOne;
                            decimal mySpeedId = decimal.MinusOne;
                            foreach (KeyValuePair<string, decimal> item in mySpeedUnit)
                            {
                                if (SpeedText == item.Key)
                                {
                                    mySpeedId = item.Value;
                                    if (drs[j]["SPEED"].ToString() == "0" || drs[j]["SPEED"].ToString() == "-1")
                                    {
                                        speed = decimal.MinusOne;
                                    }
                                    else
                                    {
                                        // Worked example: SPEED 120 with a unit divisor of 60
                                        // gives 2, written later as "2.00"; a SPEED of "0" or "-1"
                                        // is kept as -1 instead.
                                        speed = System.Convert.ToDecimal(drs[j]["SPEED"]) / mySpeedId;
                                    }
                                    break;
                                }
                            }

                            FaceDictOrders faceDictOrders = new FaceDictOrders(hisDataObj);

                            // Refreshes PRICE on every row of the group on each pass of the outer
                            // loop; on the first pass it already visits all rows, so the lab check
                            // below fails a group before any of its rows is added.
                            foreach (DataRow odr in drs)
                            {
                                if (odr["ORDER_PROP"].ToString() == "1")//药品用最新价格
                                {
                                    int chargeType = System.Convert.ToInt32(odr["DRUG_CHARGE_TYPE"]);
                                    decimal drugSpecId = System.Convert.ToDecimal(odr["DRUG_SPEC_ID"]);
                                    string exeDeptId = odr["EXE_DEPT_ID"].ToString();
                                    // Drug rows (ORDER_PROP "1") take the latest price for their
                                    // charge type, spec and executing dept; a result of -1 leaves
                                    // the stored price unchanged.
                                    decimal price = faceDrugInfo.GetNewDrugPrice(chargeType, drugSpecId, exeDeptId);
                                    if (price != decimal.MinusOne) { odr["PRICE"] = price; }
                                }
                                else //非药品用最新价格
                                {
                                    decimal orderId = System.Convert.ToDecimal(odr["ORDER_ID"]);
                                    DictOrders dictOrders = faceDictOrders.GetDictOrders(orderId);
                                    // Non-drug items marked IsModify keep their copied price;
                                    // otherwise both PRICE and PRICE_FLOAT are reset to the
                                    // dictionary price.
                                    if (!dictOrders.IsModify)
                                    {
                                        // With the lab setting on, a lab item must be ordered
                                        // through an application form, so the whole group is
                                        // rejected.
                                        if (labSetting == "1" && dictOrders.IsLab)
                                        {
                                            throw new Exception(odr["ORDER_NAME"].ToString() + "必须开申请单录入,不可以引用！");
                                        }
                                        odr["PRICE"] = dictOrders.Price;
                                        //以前无法改价格问题
                                        odr["PRICE_FLOAT"] = dictOrders.Price;
                                    }
                                }

                            }

                            // The new row is filled from the source row; columns not set here keep
                            // whatever defaults CreateDocOrderTable gives them.
                            DataRow newrow = dtOrder.NewRow();
                            newrow["OrderMainId"] = drs[j]["ORDER_MAIN_ID"].ToString();
                            newrow["OrderNo"] = drs[j]["ORDER_NO"].ToString();
                            newrow["OrderId"] = drs[j]["ORDER_ID"].ToString();
                            // For DRUG_CHARGE_TYPE "1" the ORDER_ID is resolved through the drug
                            // price record to get DrugId; for other types ORDER_ID itself is
                            // stored.
                            if (drs[j]["DRUG_CHARGE_TYPE"].ToString() == "1")
                            {
                                DrugPrice drug = faceDrugInfo.GetDrugPriceById(System.Convert.ToDecimal(drs[j]["ORDER_ID"]));
                                newrow["DrugId"] = drug.DrugId;
                            }
                            else
                            {
                                newrow["DrugId"] = drs[j]["ORDER_ID"].ToString();
                            }
                            newrow["OrderClassId"] = drs[j]["ORDER_CLASS_ID"].ToString();
                            newrow["OrderClassName"] = drs[j]["ORDER_CLASS_NAME"].ToString();
                            newrow["OrderSpecial"] = drs[j]["ORDER_SPECIAL"].ToString();
                            // A target order type of "0" (after trimming) keeps each row's own
                            // ORDER_TYPE; any other value forces that type on all rows.
                            string TENorderType = targetOrderType.Trim() == "0" ? drs[j]["ORDER_TYPE"].ToString() : targetOrderType;
                            newrow["OrderType"] = TENorderType;
                            newrow["OrderProp"] = drs[j]["ORDER_PROP"].ToString();
                            newrow["OrderSource"] = orderSource;
                            newrow["OrderName"] = drs[j]["ORDER_NAME"].ToString();
                            newrow["OrderText"] = drs[j]["ORDER_TEXT"].ToString();
                            newrow["OrderShow"] = drs[j]["ORDER_SHOW"].ToString();
                            newrow["Price"] = drs[j]["PRICE"].ToString();
                            newrow["DrugSpecId"] = drs[j]["DRUG_SPEC_ID"].ToString();
                            newrow["Spec"] = drs[j]["SPEC"].ToString();
                            newrow["DrugChargeType"] = drs[j]["DRUG_CHARGE_TYPE"].ToString();
                            newrow["Quantity"] = drs[j]["QUANTITY_FLOAT"].ToString();
                            newrow["Dosage"] = drs[j]["DOSAGE_FLOAT"].ToString();
                            newrow["DosageUnit"] = drs[j]["DOSAGE_UNIT"].ToString();
                            newrow["UsageId"] = drs[j]["USAGE_ID"].ToString();


                            // When a type "1" row is pasted as type "2" and
                            // OrderCopyLongToTempSetting is "2", the frequency is replaced by the
                            // configured StFrequenciesId.
                            if (TENorderType == "2" && drs[j]["ORDER_TYPE"].ToString() == "1" &&
                                ConfigContent.GetConfigValue("OrderCopyLongToTempSetting") == "2")
                            {
                                newrow["FrequencyId"] = ConfigContent.GetConfigValue("StFrequenciesId");

                            }
                            else
                            {
                                newrow["FrequencyId"] = drs[j]["FREQUENCY_ID"].ToString();
                            }

                            newrow["DurationIntervalTimespanId"] = drs[j]["DURATION_INTERVAL_TIMESPAN_ID"].ToString();

                            newrow["OrderDeptId"] = hisDataObj.DeptId;

                            // The pasting user, not the original doctor, becomes the ordering
                            // doctor, and the new order starts at status 0.
                            newrow["OrderDocId"] = UserSysId;//登录人
                            newrow["OrderStatus"] = 0;

                            // Cross-patient paste: every row gets the target baby ID, and
                            // BabyIsUse is 1 only when a target baby is given.
                            if (orderSource == 12) //跨病人复制医嘱，母婴ID需要修改 2019年1月14日
                            {
                                newrow["BabyId"] = (newBabyId == decimal.MinusOne) ? decimal.MinusOne : newBabyId;
                                newrow["BabyIsUse"] = (newBabyId == decimal.MinusOne) ? 0 : 1;

                                //管控父医嘱转子 婴医嘱转母
                                if (newBabyId == decimal.MinusOne && sourceBaby != decimal.MinusOne)
                                {

                                    //原医嘱是婴医嘱且目标患者没有婴儿信息 不能复制拷贝
                                    copyerBabyToParent++;
                                    // A baby row cannot go to a target with no baby; continue
                                    // drops the row before it is added to dtOrder.
                                    continue;
                                }
                                else if (newBabyId != decimal.MinusOne && sourceBaby == decimal.MinusOne)
                                {
                                    //原医嘱是母医嘱 目标患者有婴儿信息 不能复制拷贝
                                    copyerParentToBaby++;
                                    // A mother row (BABY_ID -1) cannot go to a target baby, so it
                                    // is dropped as well.
                                    continue;
                                }

                            }
                            else //iframe 同病人复制医嘱  如果 母婴ID为 decimal.MinusOne 就 用源 母医嘱 婴医嘱 保证 会复制过去  2019年1月14日
                            {
                                // Same-patient paste with a target baby applies the same two skip
                                // rules as the cross-patient branch.
                                if (newBabyId != decimal.MinusOne)
                                {

                                    newrow["BabyId"] = (newBabyId == decimal.MinusOne) ? decimal.MinusOne : newBabyId;
                                    newrow["BabyIsUse"] = (newBabyId == decimal.MinusOne) ? 0 : 1;
                                    //管控父医嘱转子 婴医嘱转母
                                    if (newBabyId == decimal.MinusOne && sourceBaby != decimal.MinusOne)
                                    {

                                        //原医嘱是婴医嘱且目标患者没有婴儿信息 不能复制拷贝
                                        copyerBabyToParent++;
                                        continue;
                                    }
                                    else if (newBabyId != decimal.MinusOne && sourceBaby == decimal.MinusOne)
                                    {
                                        //原医嘱是母医嘱 目标患者有婴儿信息 不能复制拷贝
                                        copyerParentToBaby++;
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Same patient with no target baby keeps the row's own
                                    // BABY_ID; BabyIsUse follows whether an old baby ID was given.
                                    newrow["BabyId"] = System.Convert.ToDecimal(drs[j]["BABY_ID"]);
                                    newrow["BabyIsUse"] = (oldBabyId == decimal.MinusOne) ? 0 : 1;

                                    //管控父医嘱转子 婴医嘱转母
                                    if ((oldBabyId != sourceBaby) || (oldBabyId == decimal.MinusOne && sourceBaby != decimal.MinusOne))
                                    {
                                        //原医嘱是婴医嘱且目标患者没有婴儿信息 不能复制拷贝
                                        copyerBabyToParent++;
                                        continue;
                                    }
                                    else if (oldBabyId != decimal.MinusOne && sourceBaby == decimal.MinusOne)
                                    {
                                        //原医嘱是母医嘱 目标患者有婴儿信息 不能复制拷贝
                                        copyerParentToBaby++;
                                        continue;
                                    }
                                }
                            }
                            newrow["Memo"] = drs[j]["MEMO"].ToString();
                            // Formatted to two decimals, so -1 becomes "-1.00".
                            newrow["Speed"] = speed.ToString("0.00");
                            newrow["SpeedText"] = SpeedText;
                            newrow["FlagTakeMed"] = 0;

                            // The four status flags are read as booleans and stored as 1/0; a
                            // DBNull value here would make Convert.ToBoolean throw and fail the
                            // group.
                            newrow["FlagStatus1"] = Convert.ToBoolean(drs[j]["FLAG_STATUS1"]) ? 1 : 0;
                            newrow["FlagStatus4"] = Convert.ToBoolean(drs[j]["FLAG_STATUS4"]) ? 1 : 0;
                            newrow["FlagStatus2"] = Convert.ToBoolean(drs[j]["FLAG_STATUS2"]) ? 1 : 0;
                            newrow["FlagStatus5"] = Convert.ToBoolean(drs[j]["FLAG_STATUS5"]) ? 1 : 0;

                            // Continuation and add flags are reset to 0 on the copy rather than
                            // copied from the source row.
                            newrow["FlagContinued"] = 0;
                            newrow["FlagNoncom"] = System.Convert.ToInt32(drs[j]["FLAG_NONCOM"]).ToString();
                            // FLAG_NONCOM equal to 1 overrides any frequency chosen above with -1.
                            if (System.Convert.ToInt32(drs[j]["FLAG_NONCOM"]) == 1)
                            {   //如果是【我要自带】
                                newrow["FrequencyId"] = -1;
                            }
                            newrow["FlagAdd"] = 0;
                            newrow["Pairs"] = drs[j]["PAIRS"].ToString();
                            newrow["ExeDeptId"] = drs[j]["EXE_DEPT_ID"].ToString();
                            newrow["AmountPrePackage"] = drs[j]["AMOUNT_PER_PACKAGE"].ToString();
                            newrow["DosePreUnit"] = drs[j]["DOSE_PER_UNIT"].ToString();
                            newrow["DrugReimburse"] = drs[j]["DRUG_REIMBURSE"].ToString();
                            newrow["PackageUnitId"] = drs[j]["PACKAGE_UNIT_ID"].ToString();
                            newrow["PackageUnitName"] = drs[j]["PACKAGE_UNIT_NAME"].ToString();
                            newrow["UsagesForHerbalId"] = drs[j]["USAGES_FOR_HERBAL_ID"].ToString();
                            newrow["StStatus"] = drs[j]["ST_STATUS"].ToString();
                            newrow["SkinTest"] = drs[j]["SKIN_TEST"].ToString();

                            newrow["SkinTestResultName"] = drs[j]["RESULT_NAME"].ToString();
                            newrow["SkinTestFlagOk"] = drs[j]["FLAG_OK"].ToString();
                            newrow["SkinTestTypeId"] = drs[j]["SKIN_TEST_TYPE_ID"].ToString();
                            newrow["SELF_BURDEN_RATIO"] = drs[j]["SELF_BURDEN_RATIO"].ToString();
                            newrow["ChargeType"] = drs[j]["CHARGE_TYPE"].ToString();

                            string isNetWorkingItem = "0";
                            string isNetWorkingUpLoad = "0";
                            // Networking flags default to "0" when the column is DBNull or empty,
                            // so these columns tolerate missing values unlike the status flags
                            // above.
                            if (!(drs[j]["FLAG_NETWORKING_ITEM"] is DBNull) && !string.IsNullOrEmpty(drs[j]["FLAG_NETWORKING_ITEM"].ToString()))
                                isNetWorkingItem = Convert.ToBoolean(drs[j]["FLAG_NETWORKING_ITEM"]) ? "1" : "0";

                            if (!(drs[j]["FLAG_NETWORKING_UPLOAD"] is DBNull) && !string.IsNullOrEmpty(drs[j]["FLAG_NETWORKING_UPLOAD"].ToString()))
                                isNetWorkingUpLoad = Convert.ToBoolean(drs[j]["FLAG_NETWORKING_UPLOAD"]) ? "1" : "0";


                            newrow["IsNetWorkingItem"] = isNetWorkingItem;
                            newrow["IsNetWorkingUpLoad"] = isNetWorkingUpLoad;
                            newrow["firstExeTime"] = drs[j]["FIRST_EXE_TIME"].ToString();

                            newrow["IsSpareComputeConfig"] = drs[j]["FLAG_SPARE_COMPUTE"].ToString();
                            // The row is bound to the target patient's IDs, even when it was read
                            // from another patient.
                            newrow["PatInHosId"] = patInHosId;
                            newrow["InPatId"] = patient.InPatId;
                            // The source DOC_ORDER_ID is carried into the new row.
                            newrow["DocOrderId"] = drs[j]["DOC_ORDER_ID"].ToString();

                            dtOrder.Rows.Add(newrow);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the group's own query table is released; rows already added from
                        // earlier groups stay in dtOrder.
                        dt.Dispose();
                        message = e.Message;
                    }
                }

                bool f = false;

                // Nothing is saved when every row was skipped or failed, and f stays false.
                if (dtOrder.Rows.Count > 0)
                {
                    f = docOrder.AddDocOrdersList(dtOrder);
                }

                if (f == false)
                {
                    // A per-group error message is kept; the generic failure text is used only
                    // when no other message exists.
                    message = message == "" ? "粘贴医嘱失败！" : message;
                }
                // Only one warning is appended: baby-to-mother takes precedence when both counters
                // are non-zero.
                if (copyerBabyToParent != 0)
                {
                    message = message + "原医嘱中含有婴医嘱且目标患者没有婴儿信息，未能将原医嘱中的婴医嘱复制到目标患者";

                }
                else if (copyerParentToBaby != 0)
                {
                    message = message + "原医嘱中含有母医嘱,未能将母医嘱复制到婴医嘱";
                }

            }
            catch (Exception er)
            {
                // Errors outside the per-group loop (bad user, bad XML, save failure) replace the
                // whole message.
                message = er.Message;
            }
            // Success means an empty message or exactly the baby-to-mother warning alone, so
            // skipped baby rows still count as success when the others saved. Any group error, the
            // generic failure text, or the mother-to-baby warning gives "0".
            flag = (message == "" || message == "原医嘱中含有婴医嘱且目标患者没有婴儿信息，未能将原医嘱中的婴医嘱复制到目标患者") ? "1" : "0";
            return getReturnXmlStr(flag, result, message, "");
        }
        
        #endregion
    }
}
