/*
 * Serves dictionary lookups for outpatient doctors: usages and frequencies pass straight through
 * to shared business classes, while GetOrders builds a search for chargeable order items and then
 * reworks the rows. GetOrders fills a ParamDocOrderSelect from its arguments, the signed-in user's
 * prescribing rights and several configuration switches, and fetches a DataSet. It then narrows
 * table 0 by CHARGE_TYPE range and, if configured, by anticancer level. Each kept row gets a
 * display colour, an optional stock warning icon and insurance self-pay text, and the reworked
 * table replaces the original before every row's charge type is given a readable name. All methods
 * reach data and the current user through hisDataObj from the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm.DICT;
using System.Data;

namespace HISWebService.Dict
{
    /// <summary>
    /// Each method builds its helper on hisDataObj per call; the class keeps no state of its own.
    /// </summary>
    public class DictBLL : ZYHISBLLComm.AbstractBLL
    {
        /// <summary>
        /// 获取用法
        /// </summary>
        /// <param name="InputCode"></param>
        /// <param name="TopNum"></param>
        /// <returns></returns>
        public DataSet GetUsages(string InputCode, string TopNum)
        {
            // InputCode and TopNum pass through as given, TopNum staying a string, and the
            // helper's DataSet is returned as is.
            ZYHISBLLComm.DICT.UsagesForHerbalBL usages = new ZYHISBLLComm.DICT.UsagesForHerbalBL(hisDataObj);
            return usages.GetDrugUsages(InputCode, TopNum);
        }
        //一、药品用法 二、药品频次 三、所有医生询单  四、门诊医生医嘱接口          
        /// <summary>
        /// 获取频次
        /// </summary>
        /// <param name="InputCode"></param>
        /// <param name="TopNum"></param>
        /// <returns></returns>
        public DataSet GetFrequencies(string InputCode, string TopNum)
        {
            // Same pass-through shape as GetUsages, using the frequency helper instead of the
            // usage one.
            ZYHISBLLComm.DICT.FrequenciesBL freq = new ZYHISBLLComm.DICT.FrequenciesBL(hisDataObj);
            return freq.GetOrderFrequencies(InputCode, TopNum);
        }
        /// <summary>
        /// 医生选择项目用
        /// </summary>
        /// <param name="inputCode"></param>
        /// <param name="TopNum"></param>
        /// <param name="deptId"></param>
        /// <param name="chargeClassId"></param>
        /// <param name="pharmacy"></param>
        /// <param name="netWorkingPatClassId"></param>
        /// <param name="recipeId"></param>
        /// <param name="ORDER_CLASS_OR_CHARGE_TYPE"></param>
        /// <param name="patSex"></param>
        /// <param name="chargeType"></param>
        /// <returns></returns>
        public System.Data.DataSet GetOrders(string inputCode, string TopNum, string deptId, int chargeClassId, string pharmacy, string netWorkingPatClassId, string recipeId, int ORDER_CLASS_OR_CHARGE_TYPE, int patSex, ZYUtilTools.OrderPropertyEnum chargeType)
        {
            // This helper runs the main query and is reused for every row further down to split
            // the insurance item text.
            ZYHISBLLComm.Order.OrderChargeSelectBL orderChargeSelectBL = new ZYHISBLLComm.Order.OrderChargeSelectBL(this.hisDataObj);
            ZYHISModel.Order.ParamDocOrderSelect paramDocOrderSelect = new ZYHISModel.Order.ParamDocOrderSelect();
            paramDocOrderSelect.InputCode = inputCode;
            paramDocOrderSelect.SelectOrderModule = 1;            
            // When MZYSZItemSelect under SelectOrderSetting is "1", a leading % wildcard is added,
            // so an input of "ab" is sent as "%ab".
            if (ZYHISBLLComm.ConfigIn.GetConfigValueForValue("SelectOrderSetting", "MZYSZItemSelect") == "1")
            {
                paramDocOrderSelect.InputCode = "%" + paramDocOrderSelect.InputCode;
            }
            paramDocOrderSelect.ChargeClassId = chargeClassId;
            //注：调用时传了0，但实际只取了药品，没有取到检验项目，只有在查全部时才取检验项目（即类型为3时）
            paramDocOrderSelect.Source = "0";
            // EvaluateItem is sent to the query as LONG_ORDER, but chargeType itself keeps
            // EvaluateItem, which is what limits the range to charge types 1-10 below.
            paramDocOrderSelect.OrderProperty = (chargeType == ZYUtilTools.OrderPropertyEnum.EvaluateItem ? ZYUtilTools.OrderPropertyEnum.LONG_ORDER : chargeType);
            paramDocOrderSelect.DeptId = deptId;
            paramDocOrderSelect.IsXy = false;
            paramDocOrderSelect.SortNoPharmacySource = 2;
            paramDocOrderSelect.ChargeTypeOrOrderClass = ORDER_CLASS_OR_CHARGE_TYPE;
            paramDocOrderSelect.OrderVsDeptOrderIdStr = "";
            // Only the empty string becomes "-1"; a null pharmacy is not equal to "" and passes
            // through as null.
            paramDocOrderSelect.PharmacyIdStr = (pharmacy != "" ? pharmacy : "-1");
            //开启中医开嘱配置            
            string IsOpenMXPrescribe = ZYHISBLLComm.ConfigContent.GetConfigValue("IsOpenMXPrescribe");
            // Unset becomes "0". Any value other than "0" takes the split-rights branch below, but
            // only exactly "1" turns on the CHARGE_TYPE filtering after the query.
            IsOpenMXPrescribe = IsOpenMXPrescribe == "" ? "0" : IsOpenMXPrescribe;
            //判断开药权限
            if (chargeType == ZYUtilTools.OrderPropertyEnum.LONG_ORDER)
            {
                // Without the switch the single IsPrescribe flag decides: true opens charge types
                // 11-100, false sets PharmacyIdStr to "-1" and leaves the range unset.
                if (IsOpenMXPrescribe == "0")
                {
                    if (hisDataObj.SystemUser.IsPrescribe)
                    {
                        paramDocOrderSelect.BeginChargeType = 11;
                        paramDocOrderSelect.EndChargeType = 100;
                    }
                    if (!hisDataObj.SystemUser.IsPrescribe)
                    {
                        paramDocOrderSelect.PharmacyIdStr = "-1";
                    }
                }
                else
                {
                    // With the switch on, any one of IsWestPrescribe, IsCyPrescribe or
                    // IsTradPrescribe opens 11-100; having none of them sets PharmacyIdStr to "-1"
                    // instead.
                    if (hisDataObj.SystemUser.IsWestPrescribe || hisDataObj.SystemUser.IsCyPrescribe || hisDataObj.SystemUser.IsTradPrescribe)
                    {
                        paramDocOrderSelect.BeginChargeType = 11;
                        paramDocOrderSelect.EndChargeType = 100;
                    }
                    else
                    {
                        paramDocOrderSelect.PharmacyIdStr = "-1";
                    }
                }
            }
            else if (chargeType == ZYUtilTools.OrderPropertyEnum.EvaluateItem)
            {
                // Evaluate items are held to charge types 1-10, the range the naming loop at the
                // end labels as materials.
                paramDocOrderSelect.BeginChargeType = 1;
                paramDocOrderSelect.EndChargeType = 10;
            }
            int nrecipeId = 0;
            // A recipeId that is empty, null or not a whole number leaves RecipeId at 0, because
            // TryParse writes 0 on failure.
            int.TryParse(recipeId, out nrecipeId);
            paramDocOrderSelect.RecipeId = nrecipeId;
            //按医院区分获取详细的方式，默认是0,不按医院去获取
            string IsOpenGroupHospital = "0";
            string IsOpenGroupHospitalValue = ZYHISBLLComm.ConfigIn.GetConfigValueForValue("GroupHospitalConfig", "IsOpen");
            // Group-hospital splitting is on only when both IsOpen and MZYSZItemSelect under
            // GroupHospitalConfig are "1"; if IsOpen is anything else, the second key is never
            // read.
            if (IsOpenGroupHospitalValue == "1")//开启集团的配置
            {
                IsOpenGroupHospital = ZYHISBLLComm.ConfigIn.GetConfigValueForValue("GroupHospitalConfig", "MZYSZItemSelect");
            }
            if (IsOpenGroupHospital == "")
            {
                IsOpenGroupHospital = "0";
            }
            paramDocOrderSelect.IsOpenGroupHospital = (IsOpenGroupHospital == "1");//参数默认是false,是否区分集团，等于true时区分集团
            //----医嘱选择提取方法            
            ZYHISBLLComm.FaceUserComm BLL = new ZYHISBLLComm.FaceUserComm(this.hisDataObj);
            // A user with no extended record gets OrderRetrievalMethod "-1"; otherwise the stored
            // method is passed through unchecked.
            ZYHISModel.COMM.SystemUserExtended systemUserExtendedModel = BLL.GetOneUserSysExtendedByUserSysId(this.hisDataObj.SystemUser.UserSysId);
            //医嘱提取方式默认为全部药品
            paramDocOrderSelect.OrderRetrievalMethod = (systemUserExtendedModel == null ? "-1" : systemUserExtendedModel.OrderRetrievalMethod);
            //输入性别患者
            paramDocOrderSelect.patSexId = patSex;  
            //开启库存不足的配置
            string IsPromptDrugStockLess = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OrderItemSelectConfig", "IsPromptDrugStockLess");
            // Any value but "1", including unset, leaves the stock warning off; the same flag
            // later decides whether the warning icon is added to NAME.
            IsPromptDrugStockLess = IsPromptDrugStockLess == "" ? "0" : IsPromptDrugStockLess;
            paramDocOrderSelect.IsPromptDrugStockLess = (IsPromptDrugStockLess == "1");
            DataSet ds = orderChargeSelectBL.GetOrdersInfoForMzysz(paramDocOrderSelect);
            // Only table 0 is reworked. dtResult starts as an empty copy of its schema, and drs
            // starts as every row.
            System.Data.DataTable dtResult = ds.Tables[0].Clone(); //返回的内容，根据业务不同进行修改
            DataRow[] drs = ds.Tables[0].Select();
            // Rows are narrowed only when the switch is "1" and EndChargeType lies in 11-100, as
            // set above for users with prescribing rights. The filters map rights to the
            // CHARGE_TYPE bands the naming loop uses: 11-60 western drugs, 61-80 Chinese patent
            // medicines, 81-90 herbs, and above 1000 non-drug items.
            if (IsOpenMXPrescribe == "1" && paramDocOrderSelect.EndChargeType > 10 && paramDocOrderSelect.EndChargeType <= 100)
            {
                // A rights combination with no matching branch leaves filter empty, and Select
                // with an empty expression keeps every row.
                string filter = "";
                //如果处方医生是中医需要向用户返回中医对应的西药材料而且不应该先取西药后取对应的中药
                if (!hisDataObj.SystemUser.IsWestPrescribe)
                {
                    //只有中药开处方权限的医生只能开中药的收费项目，过滤掉西药的收费项目              
                    //如果医生没有开西药权限但是开有中草药的权限过滤掉西药和中药的收费项目
                    if (!hisDataObj.SystemUser.IsTradPrescribe && hisDataObj.SystemUser.IsCyPrescribe)
                    {
                        // Not western, IsCyPrescribe without IsTradPrescribe: only 61-80 is kept,
                        // so a row with CHARGE_TYPE 85 or 1500 is dropped.
                        filter = "CHARGE_TYPE > 60 AND CHARGE_TYPE <= 80";
                    }
                    //如果医生没有开中药权限但是开有西药的权限过滤掉中药和中草药的收费项目                
                    else if (hisDataObj.SystemUser.IsTradPrescribe && !hisDataObj.SystemUser.IsCyPrescribe)
                    {
                        // Not western, IsTradPrescribe without IsCyPrescribe: everything above 80
                        // is kept, herbs and the non-drug items alike.
                        filter = "CHARGE_TYPE > 80 ";
                    }
                    //如果医生没有开中药和西药权限但是开有中草药的权限只过滤掉西药的收费项目                
                    else if (hisDataObj.SystemUser.IsTradPrescribe && hisDataObj.SystemUser.IsCyPrescribe)
                    {
                        // Not western, both flags set: everything above 60 is kept.
                        filter = "CHARGE_TYPE > 60 ";
                    }
                }
                else
                {
                    //只有西药开处方权限的医生只能开西药的收费项目，过滤掉中药的收费项目               
                    //如果医生没有开西药权限但是开有中草药的权限只过滤掉西药的收费项目
                    if (!hisDataObj.SystemUser.IsTradPrescribe && hisDataObj.SystemUser.IsCyPrescribe)
                    {
                        // Western with IsCyPrescribe but not IsTradPrescribe: 11-80 is kept, which
                        // drops materials, herbs and non-drug items.
                        filter = "CHARGE_TYPE > 10 AND CHARGE_TYPE <= 80";
                    }
                    //如果医生没有开中药权限但是开有西药的权限过滤掉中药和中草药的收费项目                                        
                    else if (hisDataObj.SystemUser.IsTradPrescribe && !hisDataObj.SystemUser.IsCyPrescribe)
                    {
                        // Western with IsTradPrescribe but not IsCyPrescribe: only 61-80 is
                        // removed, so a row with CHARGE_TYPE 70 goes while 30 and 85 stay.
                        filter = "CHARGE_TYPE > 80 OR CHARGE_TYPE<=60 ";
                    }
                    //如果医生没有开中药和中草药权限但是开有西药的权限只过滤掉西药的收费项目                
                    else if (!hisDataObj.SystemUser.IsTradPrescribe && !hisDataObj.SystemUser.IsCyPrescribe)
                    {
                        // Western only: 11-60 is kept.
                        filter = "CHARGE_TYPE > 10 AND CHARGE_TYPE <= 60";
                    }
                }
                // The filter runs against the original query table, so its rows are then copied
                // into dtResult by the loop below.
                drs = ds.Tables[0].Select(filter);
            }
            foreach (DataRow dr in drs)
            {
                dtResult.ImportRow(dr);
            }
            string filterConf = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OrderItemSelectConfig", "IsDrugSelByAntiCancerLev");
            filterConf = filterConf == "" ? "0" : filterConf;
            // When IsDrugSelByAntiCancerLev is "1", rows keep ANTICANCER_LEVEL up to the user's
            // level or equal to -1; for example, a user at level 2 keeps -1, 0, 1 and 2 and loses
            // 3.
            if (filterConf == "1")
            {
                drs = dtResult.Select(" ANTICANCER_LEVEL<=" + hisDataObj.SystemUser.AntiCancerLevel.ToString() + "  OR ANTICANCER_LEVEL=-1 ");
                // The kept rows are copied into a fresh clone, because rows returned by Select
                // still belong to dtResult.
                System.Data.DataTable filtered = dtResult.Clone();
                foreach (DataRow dr in drs)
                {
                    filtered.ImportRow(dr);
                }
                dtResult = filtered;
            }
            //患者权限过滤指定相关设置
            ZYHISBLLComm.FaceDrugInfo faceDrugInfo = new ZYHISBLLComm.FaceDrugInfo(hisDataObj);
            // The column is added after filtering, so only returned rows carry it; rows that no
            // step below colours keep it null.
            dtResult.Columns.Add(new System.Data.DataColumn("ColorCol", System.Type.GetType("System.String")));//给每个DataTable加行列，此在js中使用
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                decimal drugId = 0;
                // An empty DRUG_ID, or "-1", leaves drugId at 0, which also rules the row out of
                // the stock colour and warning icon below. Otherwise CUSTOM_CLASSIFICATION_ID is
                // overwritten with the permission lookup result.
                if (!string.IsNullOrEmpty(dtResult.Rows[i]["DRUG_ID"].ToString()) && dtResult.Rows[i]["DRUG_ID"].ToString() != "" && dtResult.Rows[i]["DRUG_ID"].ToString() != "-1")
                {
                    drugId = Convert.ToDecimal(dtResult.Rows[i]["DRUG_ID"].ToString());
                    dtResult.Rows[i]["CUSTOM_CLASSIFICATION_ID"] = faceDrugInfo.getDrugPermissionAndCustomClassIficationSimpleCall(drugId.ToString());
                }
                //库存小于0
                decimal stockVirtual = decimal.One;
                // Stock defaults to 1, so an empty or "-1" STOCK_VIRTUAL never counts as out of
                // stock. Red needs stock of 0 or less and a positive drugId: DRUG_ID 5 with stock
                // 0 turns red, DRUG_ID -1 never does.
                if (!string.IsNullOrEmpty(dtResult.Rows[i]["STOCK_VIRTUAL"].ToString()) && dtResult.Rows[i]["STOCK_VIRTUAL"].ToString() != "" && dtResult.Rows[i]["STOCK_VIRTUAL"].ToString() != "-1")
                {
                    stockVirtual = Convert.ToDecimal(dtResult.Rows[i]["STOCK_VIRTUAL"].ToString());
                }
                if (stockVirtual <= decimal.Zero && drugId > decimal.Zero)
                {
                    dtResult.Rows[i]["ColorCol"] = "#FF0000";
                }
                //开启了库存不足的配置
                if (paramDocOrderSelect.IsPromptDrugStockLess && drugId > decimal.Zero && Convert.ToBoolean(dtResult.Rows[i]["FLAG_WARNING"]))
                {//库存不足          
                    // The icon markup is put in front of the name text, so NAME carries HTML for
                    // these rows.
                    dtResult.Rows[i]["NAME"] = "<img style=\"width:15px;display:inline;\"  src=\"../images/warn.png\" title=\"该药品存在库存不足的风险\" />" + dtResult.Rows[i]["NAME"]?.ToString();
                }
                //找到门诊患者对应的医保收费类型成分
                ZYHISDAL.DICT.IChargeClassDAL chargeClassDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IChargeClassDAL>();
                NetWorkingPatClassBL netWorkingPatClassBL = new NetWorkingPatClassBL(hisDataObj);
                ZYHISModel.DICT.ChargeClassFull chargeClassFullModel = chargeClassDAL.SelectChargeClassFull(chargeClassId);
                if (chargeClassFullModel != null)
                {
                    // The netWorkingPatClassId argument only gates this step and feeds the split
                    // below; an empty value or "-1" leaves the row's insurance columns as they
                    // are.
                    if (netWorkingPatClassId != "" && netWorkingPatClassId != "-1")
                    {
                        ZYHISModel.DICT.NetWorkingPatClass networkingpatclassModel = netWorkingPatClassBL.GetNetWorkingPatClass(chargeClassFullModel.NetworkingPatClassId);
                        if (networkingpatclassModel != null && networkingpatclassModel.IsOut)
                        {
                            int nov = networkingpatclassModel.NetworkingCashType;
                            // Only a NetworkingCashType of 0 or more goes on to the per-row split.
                            if (nov >= 0)
                            {
                                // The split combines the argument with the row's trimmed
                                // NETWORKING_PAT_CLASS_ID_STR and NETWORKING_ITEM_MEMO. An empty
                                // SelfBurdenRatio skips all marking for the row.
                                ZYHISModel.Order.OrderNetWorkingItemInfo netWorkingItemInfo = orderChargeSelectBL.SplitNetWorkingItenInfo(netWorkingPatClassId, dtResult.Rows[i]["NETWORKING_PAT_CLASS_ID_STR"].ToString().Trim(), dtResult.Rows[i]["NETWORKING_ITEM_MEMO"].ToString().Trim());
                                if (netWorkingItemInfo.SelfBurdenRatio != "")
                                {
                                    // With TypeMemo "X", ratio "20" and Memo "M", ZFBL ends as
                                    // "X|20|M"; with an empty memo it stays "X|20".
                                    dtResult.Rows[i]["ZFBL"] = netWorkingItemInfo.TypeMemo + "|" + netWorkingItemInfo.SelfBurdenRatio;//自负比例
                                    if (netWorkingItemInfo.Memo != "")
                                    {
                                        dtResult.Rows[i]["ZFBL"] = dtResult.Rows[i]["ZFBL"]?.ToString() + "|" + netWorkingItemInfo.Memo;
                                    }
                                    dtResult.Rows[i]["IsNetItem"] = "是";//特殊医保
                                    dtResult.Rows[i]["LIMIT_MEMO"] = netWorkingItemInfo.Memo;//医保限制条件提示
                                    String strBl = netWorkingItemInfo.SelfBurdenRatio;
                                    int nBl = 0;
                                    // A ratio that fails to parse, such as "20.5", reads as 0 and
                                    // turns green like a real 0. A ratio of 1-99 turns blue and
                                    // 100 turns red, replacing any stock red set above; values
                                    // outside 0-100 keep the earlier colour.
                                    int.TryParse(strBl, out nBl);
                                    if (nBl > 0 && nBl < 100)//项目设置了非0，小于100
                                    {
                                        dtResult.Rows[i]["ColorCol"] = "#0000CC";
                                    }
                                    if (nBl == 0)//项目设置了0
                                    {
                                        dtResult.Rows[i]["ColorCol"] = "#006600";
                                    }
                                    if (nBl == 100)//项目设置了100
                                    {
                                        dtResult.Rows[i]["ColorCol"] = "#FF0000";
                                    }
                                }
                            }
                        }
                    }                  
                }
            }
            // The original must go first because the clone carries the same table name, which a
            // DataSet will not hold twice. The new table is appended, so it is table 0 for the
            // loop below only when the query returned a single table.
            ds.Tables.RemoveAt(0);
            ds.Tables.Add(dtResult);
            //根据收费项目编码翻译出项目类型
            int chargeType1 = 0;
            //去得医嘱类型字典
            System.Collections.Generic.Dictionary<int, string> hastableChargeType = ZYHISDAL.ChargeTypes.GetChargeTypes(1);
            // Codes found in the GetChargeTypes(1) dictionary take that name in the non-drug
            // bands; otherwise a fixed fallback name is used.
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // The bands are checked in order. Values of 10 or less, including negatives, are
                // materials. Codes 91-1000 and 2001-3000 match no band and fall to the final else
                // as 药品, while everything above 5600 lands in the 心电图 band.
                chargeType1 = Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString());
                if (chargeType1 <= 10)
                {
                    ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "材料";
                }
                else if (chargeType1 > 10 && chargeType1 <= 60)
                {
                    ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "西药";
                }
                else if (chargeType1 > 60 && chargeType1 <= 80)
                {
                    ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "中成药";
                }
                else if (chargeType1 > 80 && chargeType1 <= 90)
                {
                    ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "中草药";
                }
                else if (chargeType1 > 1000 && chargeType1 <= 2000)//检验项目
                {
                    if (hastableChargeType.ContainsKey(Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())))
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = hastableChargeType[Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())];
                    }
                    else
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "化验项目";
                    }
                }
                else if (chargeType1 >= 3001 && chargeType1 <= 4000)//门诊小手术
                {
                    if (hastableChargeType.ContainsKey(Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())))
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = hastableChargeType[Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())];
                    }
                    else
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "门诊小手术";
                    }
                }
                else if (chargeType1 > 4000 && chargeType1 <= 5000)//收费项目定义为其他
                {
                    if (hastableChargeType.ContainsKey(Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())))
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = hastableChargeType[Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())];
                    }
                    else
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "其他";
                    }
                }
                else if (chargeType1 >= 5001 && chargeType1 <= 5500)//收费项目定义为 放射项目
                {
                    if (hastableChargeType.ContainsKey(Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())))
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = hastableChargeType[Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())];
                    }
                    else
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "放射项目";
                    }
                }
                else if (chargeType1 > 5500 && chargeType1 <= 5600)//收费项目定义为 病理
                {
                    if (hastableChargeType.ContainsKey(Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())))
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = hastableChargeType[Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())];
                    }
                    else
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "病理项目";
                    }
                }
                else if (chargeType1 > 5600)//收费项目定义为 心电图 
                {
                    if (hastableChargeType.ContainsKey(Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())))
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = hastableChargeType[Convert.ToInt32(ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString())];
                    }
                    else
                    {
                        ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "心电图";
                    }
                }
                else
                {
                    ds.Tables[0].Rows[i]["CHARGE_TYPE_NAME"] = "药品";
                }
                //库存合计，受 开启库存合计的配置 和收费类型 影响
                if (ds.Tables[0].Rows[i]["STOCK_VIRTUAL"].ToString() == "")
                {
                    ds.Tables[0].Rows[i]["MIN_PACKAGE_NAME"] = "";
                }
                else
                {
                    // MIN_PACKAGE_NAME becomes stock times AMOUNT_PER_PACKAGE followed by the
                    // existing unit text: stock 3 with 10 per package and unit 片 gives "30片". An
                    // empty stock clears the unit instead.
                    ds.Tables[0].Rows[i]["MIN_PACKAGE_NAME"] = (Convert.ToDecimal(ds.Tables[0].Rows[i]["STOCK_VIRTUAL"]) * Convert.ToDecimal(ds.Tables[0].Rows[i]["AMOUNT_PER_PACKAGE"])).ToString("G0") + ds.Tables[0].Rows[i]["MIN_PACKAGE_NAME"].ToString();
                }
            }
            return ds;
        }
    }
}
