/*
 * Saves a batch of doctor orders for one inpatient stay from an XML payload and returns the result
 * string built by getReturnXmlStr. LabInDocOrdersForGroup first resolves the ordering user and the
 * patient. Depending on configuration, it refuses the batch for some patient states. It then turns
 * each /root/data node into a DocOrder row plus a DocOrderExtendEntity row, all handed the same
 * Transfer. Values the request omits, such as price, names and the executing department, come from
 * the order item dictionary. A failing row rolls the Transfer back and ends the batch; ExecuteAll
 * runs only after the loop finishes, and active orders may also post a ward notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL;
using System.Xml;
using ZYHISModel.Pla;
using ZYHISModel.Oper;
using ZYHISModel;
using ZYHISModel.Pharmacy;
using System.Data;
using ZYHISBLLComm.Order;
using ZYHISDAL.Clinic;
using ZYHISModel.Clinic;
using ZYUtilTools;
using ZYHISModel.Lab;
using ZYHISModel.COMM;

namespace HISWebService.LabInterface
{
    public partial class LabBll : ZYHISBLLComm.AbstractBLL
    {
        /// <summary>
        /// 医生录入医嘱（同项目门诊）
        /// </summary>
        /// <param name="PatInHosId">住院流水号</param>
        /// <param name="OrderDocId">医生ID</param>
        /// <param name="OrderDeptId">科室ID</param>
        /// <param name="OrderStatus">医嘱状态(0作废 1有效 9暂存)</param>
        /// <param name="InValue">医嘱组Xml数据格式参照页面</param>
        /// <returns>Flag(0/1) +返回mainID(orderid串通过逗号分隔)+ 错误信息</returns>
        public string LabInDocOrdersForGroup(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            // reFlag, reCode and reErr are the parts of the returned string; at the end an empty
            // reErr is the only test for success, so the early returns inside the loop build their
            // own failure result.
            string reFlag = "0";
            string reErr = "";
            string reCode = "";
            // OrderTime becomes each order's InsertTime. It starts at server time and is
            // overwritten by a row's InsertTime node; because it lives outside the loop, a later
            // row without InsertTime keeps the previous row's value instead of resetting to now.
            DateTime OrderTime = new DateTime();
            // Both lists get each saved row's id plus a trailing comma, which is trimmed before
            // returning.
            string OrderIds = "";
            string OrderMainIds = "";




            try
            {
                bool flag = false;
                // An existing hisDataObj is reused and only created when null; DeptId and
                // UserSysId are overwritten on every call, so the BLL objects built below see this
                // call's department and doctor.
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.DeptId = OrderDeptId;
                hisDataObj.UserSysId = OrderDocId;
                OrderTime = hisDataObj.DateTimeNow;




                // A null or invalid account throws before the Transfer exists, so the outer catch
                // only logs it; the account's hospital id is stamped on every order.
                ZYHISModel.SystemUser ssu = GetSysUser(OrderDocId);
                if (ssu == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                else if (ssu.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                else
                {
                    hisDataObj.HospitalId = ssu.HospitalId;
                }


                XmlDocument xd = new XmlDocument();
                // Malformed XML makes LoadXml throw into the outer catch; an empty /root/data list
                // saves nothing yet still reports success with empty id lists.
                xd.LoadXml(InValue);
                XmlNodeList xdd = xd.SelectNodes("/root/data");




                // The Transfer is kept in the instance field; every DAL and DocOrderBLL below is
                // given it, and the code later either finishes it with ExecuteAll or undoes it
                // with RollbackTran.
                transfer = new Transfer();
                ZYHISDAL.Clinic.IDocOrderDAL iddaldo = base.GetDALInstance<ZYHISDAL.Clinic.IDocOrderDAL>(transfer);
                // One DocOrder instance is refilled for every row, so any new DocOrder property
                // must be assigned inside the loop or it keeps the previous row's value.
                ZYHISModel.DocOrder ddo = new DocOrder();
                //通过住院流水号--》
                InPatsBL ipb = new InPatsBL(hisDataObj);
                ZYHISModel.PatInHospital pih = ipb.GetPatInHospital(PatInHosId);


                if (pih == null)
                {
                    throw new Exception("获取病人信息失败！");
                }




                // The InPats record supplies the ChargeClassId used for each order and for the
                // self-burden lookup.
                ZYHISModel.InPats ip = ipb.GetInPats(pih.InPatId);
                ZYHISBLLComm.DICT.NetWorkingPatClassBL nwpcb = new ZYHISBLLComm.DICT.NetWorkingPatClassBL(hisDataObj);
                //配置是否开启长期医嘱预执行
                string IsOpen = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "IsOpen");
                // An empty setting counts as "0"; the pre-execution switch is read only when
                // IsOpen is "1", otherwise DocOrderPreExec stays "0" whatever OrderPreExec holds.
                IsOpen = IsOpen == "" ? "0" : IsOpen;
                string DocOrderPreExec = "0";
                if (IsOpen == "1")
                {
                    DocOrderPreExec = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "OrderPreExec");
                    DocOrderPreExec = DocOrderPreExec == "" ? "0" : DocOrderPreExec;
                }

                //需要在更新前判断下产检是否已经出院
                try
                {
                    //是否允许已经出院病人开药退药
                    string IsCanCancel_string = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    // The block below applies only when IsCanCancel is exactly "0"; any other
                    // value, empty included, skips it.
                    string LimitChargeClassId_string = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    if (IsCanCancel_string == "0")
                    {
                        bool b = false;
                        // Only PatStatus 2001 to 2999 inclusive is checked. An empty
                        // LimitChargeClassId blocks every charge class, otherwise only listed
                        // ones: with "3,5" a ChargeClassId of 5 is blocked and 4 passes. The match
                        // is exact string equality, so " 5" would not match.
                        if (pih.PatStatus >= 2001 && pih.PatStatus <= 2999)
                        {
                            if (LimitChargeClassId_string != "")
                            {
                                //说明是限制
                                string[] sArray = LimitChargeClassId_string.Split(',');
                                if (sArray.Length > 0)
                                {
                                    foreach (string s in sArray)
                                    {
                                        if (s == pih.ChargeClassId.ToString())
                                        {
                                            b = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                b = true;
                            }
                        }

                        if (b)
                        {
                            ///如果配置显示预结算提示
                            string PreOpenChangeAllTxt_string = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // This setting only picks the wording of the message; either way the
                            // batch is refused.
                            string PreOpenOrChuyuan_string = PreOpenChangeAllTxt_string == "1" ? "出院" : "预约出院";

                            throw new Exception("病人已" + PreOpenOrChuyuan_string + "，不能进行操作！");
                        }
                    }



                    ZYHISDAL.ICreateSerial icse = base.GetDALInstance<ZYHISDAL.ICreateSerial>(transfer);
                    // The highest order number is read once and incremented per row into SortNo:
                    // with a maximum of 5 and three rows, SortNo becomes 6, 7 and 8, while OrderNo
                    // is always 1.
                    int GetMaxOrderNo = iddaldo.SelectMaxOrderNo(PatInHosId, pih.InPatId);
                    foreach (XmlNode x in xdd)
                    {
                        // Per-row defaults are reset each iteration: -1 marks ids, dosage and
                        // usage as not given, SelfBurdenRatio defaults to 100, OrderType to 2,
                        // OrderSource to 100 and upload type to 1.
                        decimal orderid;
                        decimal quantity;
                        string memo;
                        string exedeptid;
                        decimal babyid;
                        int frequencyid = -1;//频次ID
                        decimal dosage = -1;//剂量
                        string dosageunit = "";//剂量单位
                        decimal relationordermainid = -1;//关联医嘱ID
                        decimal selfburdenratio = 100;//自付比例
                        bool hasSelfBurdenRatio = false;
                        decimal id1 = -1;
                        decimal docorderid = -1;
                        decimal orderMainId = -1;
                        string col1 = "";
                        int ordertype = 2;
                        int orderSource = 100;
                        string OrderShow = "";
                        int netWorkingUpLoadType = 1;
                        bool FlagAdd = false;
                        bool FlagSave = false;
                        bool FlagStatus2 = false;
                        bool IsContinued = false;
                        int usageid = -1;
                        DateTime DocOrderPreExeTime = hisDataObj.DateTimeNow;
                        string InOrderId = "";

                        // Two fresh serials per row: docorderid keys the doctor order and its
                        // extension row, and orderMainId is collected for the fourth return value.
                        docorderid = icse.GetNewSerial("IN_ORDER_ID");
                        orderMainId = icse.GetNewSerial("IN_ORDER_MAIN_ID");
                        GetMaxOrderNo = GetMaxOrderNo + 1;

                        // OrderId, Quantity, Memo, ExeDeptId and BabyId are required: a missing
                        // node makes InnerText throw NullReferenceException and non-numeric text
                        // throws FormatException, both rolling back the whole batch through the
                        // inner catch.
                        orderid = decimal.Parse(x.SelectSingleNode("OrderId").InnerText);
                        quantity = decimal.Parse(x.SelectSingleNode("Quantity").InnerText);
                        memo = x.SelectSingleNode("Memo").InnerText;
                        exedeptid = x.SelectSingleNode("ExeDeptId").InnerText;
                        babyid = decimal.Parse(x.SelectSingleNode("BabyId").InnerText);
                        // Optional nodes keep the default above when absent or empty; the numeric
                        // ones are parsed with the current culture.
                        if (x.SelectSingleNode("OrderType") != null)
                        {
                            if (x.SelectSingleNode("OrderType").InnerText != "") ordertype = System.Convert.ToInt32(x.SelectSingleNode("OrderType").InnerText);
                        }
                        if (x.SelectSingleNode("FrequencyId") != null)
                        {
                            if (x.SelectSingleNode("FrequencyId").InnerText != "") frequencyid = int.Parse(x.SelectSingleNode("FrequencyId").InnerText);
                        }
                        if (x.SelectSingleNode("Dosage") != null)
                        {
                            if (x.SelectSingleNode("Dosage").InnerText != "") dosage = decimal.Parse(x.SelectSingleNode("Dosage").InnerText);
                        }
                        if (x.SelectSingleNode("DosageUnit") != null)
                        {
                            if (x.SelectSingleNode("DosageUnit").InnerText != "") dosageunit = x.SelectSingleNode("DosageUnit").InnerText;
                        }
                        if (x.SelectSingleNode("RelationOrderMainId") != null)
                        {
                            if (x.SelectSingleNode("RelationOrderMainId").InnerText != "") relationordermainid = decimal.Parse(x.SelectSingleNode("RelationOrderMainId").InnerText);
                        }
                        // Unlike the other optional nodes, the presence of SelfBurdenRatio alone
                        // sets hasSelfBurdenRatio, so an empty <SelfBurdenRatio/> stores 100
                        // rather than triggering the charge-class lookup.
                        if (x.SelectSingleNode("SelfBurdenRatio") != null)
                        {
                            if (x.SelectSingleNode("SelfBurdenRatio").InnerText != "") selfburdenratio = decimal.Parse(x.SelectSingleNode("SelfBurdenRatio").InnerText);
                            hasSelfBurdenRatio = true;
                        }
                        if (x.SelectSingleNode("OrderSource") != null)
                        {
                            if (x.SelectSingleNode("OrderSource").InnerText != "") orderSource = int.Parse(x.SelectSingleNode("OrderSource").InnerText); ;
                        }
                        if (x.SelectSingleNode("OrderShow") != null)
                        {
                            if (x.SelectSingleNode("OrderShow").InnerText != "") OrderShow = x.SelectSingleNode("OrderShow").InnerText.ToString();
                        }
                        // This overwrites the shared OrderTime, not a per-row value.
                        if (x.SelectSingleNode("InsertTime") != null)
                        {
                            //记录时间
                            if (x.SelectSingleNode("InsertTime").InnerText != "") OrderTime = Convert.ToDateTime(x.SelectSingleNode("InsertTime").InnerText);
                        }
                        if (x.SelectSingleNode("Id1") != null)
                        {
                            if (x.SelectSingleNode("Id1").InnerText != "")
                            {
                                id1 = decimal.Parse(x.SelectSingleNode("Id1").InnerText);
                            }
                        }
                        if (x.SelectSingleNode("Col1") != null)
                        {
                            if (x.SelectSingleNode("Col1").InnerText != "")
                            {
                                col1 = x.SelectSingleNode("Col1").InnerText;
                            }
                        }
                        if (x.SelectSingleNode("NetWorkingUpLoadType") != null)
                        {
                            if (x.SelectSingleNode("NetWorkingUpLoadType").InnerText != "")
                            {
                                netWorkingUpLoadType = Convert.ToInt32(x.SelectSingleNode("NetWorkingUpLoadType").InnerText);
                            }
                        }
                        if (x.SelectSingleNode("FlagAdd") != null)
                        {
                            if (x.SelectSingleNode("FlagAdd").InnerText != "")
                            {
                                // FlagAdd accepts "1" or "true" in any letter case; anything else
                                // leaves it false.
                                if (x.SelectSingleNode("FlagAdd").InnerText == "1" || x.SelectSingleNode("FlagAdd").InnerText.ToUpper() == "TRUE")
                                {
                                    FlagAdd = true;
                                }
                            }
                        }
                        if (x.SelectSingleNode("FlagSave") != null)
                        {
                            if (x.SelectSingleNode("FlagSave").InnerText != "")
                            {
                                // FlagSave follows the same rule as FlagAdd and is stored only on
                                // the extension row as IsSave.
                                if (x.SelectSingleNode("FlagSave").InnerText == "1" || x.SelectSingleNode("FlagSave").InnerText.ToUpper() == "TRUE")
                                {
                                    FlagSave = true;
                                }
                            }
                        }
                        if (x.SelectSingleNode("FlagStatus2") != null)
                        {
                            if (x.SelectSingleNode("FlagStatus2").InnerText != "")
                            {
                                // Only "1" sets FlagStatus2; "true" yields false.
                                FlagStatus2 = (x.SelectSingleNode("FlagStatus2").InnerText == "1") ? true : false;
                            }
                        }

                        if (x.SelectSingleNode("FlagContinued") != null)
                        {
                            if (x.SelectSingleNode("FlagContinued").InnerText != "")
                            {
                                // Convert.ToBoolean on a string accepts only "True" or "False",
                                // ignoring case and surrounding spaces; "1" throws FormatException
                                // and fails the batch.
                                IsContinued = Convert.ToBoolean(x.SelectSingleNode("FlagContinued").InnerText);
                            }
                        }
                        if (x.SelectSingleNode("OrderPreExeTime") != null)
                        {
                            if (x.SelectSingleNode("OrderPreExeTime").InnerText != "")
                            {
                                DocOrderPreExeTime = Convert.ToDateTime(x.SelectSingleNode("OrderPreExeTime").InnerText);
                            }
                        }

                        if (x.SelectSingleNode("UsageId") != null)
                        {
                            if (x.SelectSingleNode("UsageId").InnerText != "") usageid = System.Convert.ToInt32(x.SelectSingleNode("UsageId").InnerText);
                        }
                        if (x.SelectSingleNode("InOrderId") != null)
                        {
                            if (x.SelectSingleNode("InOrderId").InnerText != "")
                                InOrderId = System.Convert.ToInt32(x.SelectSingleNode("InOrderId").InnerText).ToString();
                        }
                        DateTime InsertSys = hisDataObj.DateTimeNow;//插入服务器时间
                        //赋值
                        ddo.OrderMainId = orderMainId;
                        IDictionary<string, string> dr = new Dictionary<string, string>();
                        // The item's dictionary row must hold EXE_DEPT_ID, ORDER_TYPE,
                        // ORDER_CLASS_ID, ORDER_CLASS_NAME, ORDERS_NAME, PRICE and FLAG_ST, all
                        // read below.
                        dr = iddaldo.SelectOrderDict(orderid);
                        //系统参数
                        ddo.BabyId = babyid;
                        ddo.BackStatus = 0;
                        ddo.ChargeClassId = ip.ChargeClassId;
                        ddo.CopySignTime = InsertSys;
                        ddo.CopyStopTime = InsertSys;
                        ddo.DocOrderId = docorderid;
                        ddo.Dosage = dosage;
                        ddo.DosageUnit = dosageunit;
                        ddo.DrugChargeType = -1;
                        ddo.DrugId = -1;
                        ddo.DrugSpecId = -1;
                        ddo.DurationIntervalTimespanId = -1;
                        // A non-empty ExeDeptId in the request wins; otherwise the item's default
                        // executing department is used.
                        if (string.IsNullOrEmpty(exedeptid))
                        {
                            ddo.ExeDeptId = dr["EXE_DEPT_ID"];
                        }
                        else
                        {
                            ddo.ExeDeptId = exedeptid;
                        }
                        ddo.FirstExeTime = (int)0;

                        ddo.FrequencyId = frequencyid;
                        ddo.HospitalId = hisDataObj.HospitalId;
                        ddo.InPatId = pih.InPatId;
                        ddo.InsertTime = OrderTime;
                        ddo.InsertTimeSys = InsertSys;
                        ddo.IsAdd = FlagAdd;
                        ddo.IsContinued = IsContinued;
                        ddo.IsCopySign = true;
                        // A draft order (status 9) is saved with IsCopyStop true; every other
                        // status gets false.
                        if (OrderStatus == 9)
                        {
                            ddo.IsCopyStop = true;
                        }
                        else
                        {
                            ddo.IsCopyStop = false;
                        }
                        ddo.IsInvalid = false;
                        int OrderSpecial = int.Parse(dr["ORDER_TYPE"]);
                        // IsNoncom is true for item ORDER_TYPE 8001 up to 19999: 8001 gives true,
                        // 20000 gives false.
                        if (OrderSpecial >= 8001 && OrderSpecial < 20000)
                        {
                            ddo.IsNoncom = true;
                        }
                        else
                        {
                            ddo.IsNoncom = false;
                        }
                        ddo.IsPrint = false;
                        ddo.IsStatus1 = false;
                        ddo.IsStatus2 = FlagStatus2;
                        ddo.IsStatus3 = false;
                        ddo.IsStatus4 = false;
                        ddo.IsStatus5 = false;
                        ddo.IsTakemed = false;
                        ddo.LineType = 0;
                        ddo.Link1 = -1;
                        ddo.Link2 = -1;
                        ddo.Memo = memo;
                        ddo.Memo2 = "";
                        ddo.NurseSignId = "";
                        ddo.NurseStopId = "";
                        ddo.OrderBillSignId = "";
                        ddo.OrderBillSignTime = InsertSys;
                        ddo.OrderClassId = int.Parse(dr["ORDER_CLASS_ID"]);
                        ddo.OrderClassName = dr["ORDER_CLASS_NAME"].ToString();
                        ddo.OrderDeptId = OrderDeptId;
                        ddo.OrderDocId = OrderDocId;
                        ddo.OrderId = orderid;
                        ddo.OrderMainId = orderMainId;
                        ddo.OrderName = dr["ORDERS_NAME"].ToString();
                        ddo.OrderNo = 1;
                        ddo.OrderProp = 2;
                        // OrderShow falls back to the item name when the request gives none.
                        if (string.IsNullOrEmpty(OrderShow))
                        {
                            ddo.OrderShow = dr["ORDERS_NAME"].ToString();
                        }
                        else
                        {
                            ddo.OrderShow = OrderShow;
                        }
                        ddo.OrderSource = orderSource;
                        ddo.OrderSpecial = OrderSpecial;
                        ddo.OrderStatus = OrderStatus;
                        ddo.OrderText = "";
                        ddo.OrderType = ordertype;
                        ddo.PackageUnitId = -1;
                        ddo.PackageUnitName = "";
                        ddo.Pairs = -1;
                        ddo.PatInHosId = PatInHosId;
                        // Price always comes from the item dictionary, never from the request.
                        ddo.Price = decimal.Parse(dr["PRICE"]);
                        ddo.Quantity = quantity;
                        ddo.RedLineId = 1;
                        ddo.RelationOrderMainId = relationordermainid;
                        if (hasSelfBurdenRatio)
                        {
                            ddo.SelfBurdenRatio = selfburdenratio;
                        }
                        else
                        {
                            // Without a SelfBurdenRatio node the ratio is looked up from the
                            // patient's charge class, the stay and the order id, with the fixed
                            // arguments 2 and 2.
                            ddo.SelfBurdenRatio = nwpcb.GetChargeClassNotNetWorkSelfBurdenRatioCure(ip.ChargeClassId, (int)2, ip.InPatId, 2, ddo.OrderId.ToString());
                        }
                        // Only status 1 records the ordering doctor and department as first
                        // signer; drafts and voided orders leave both blank.
                        if (OrderStatus == 1)
                        {
                            ddo.SignDeptId1 = OrderDeptId;
                            ddo.SignDocId1 = OrderDocId;
                        }
                        else
                        {
                            ddo.SignDeptId1 = "";
                            ddo.SignDocId1 = "";
                        }
                        ddo.SignDeptId2 = "";
                        ddo.SignDocId2 = "";
                        ddo.SkinTest = -1;
                        ddo.SkinTestTypeId = -1;
                        ddo.SortNo = GetMaxOrderNo;
                        ddo.Spec = "";
                        ddo.SpecialStatus = 0;
                        ddo.SpecialType = 0;
                        ddo.Speed = -1;
                        ddo.SpeedText = "";
                        ddo.StopDeptId = "";
                        ddo.StopDocId = "";
                        ddo.StopOrderRelationId = -1;
                        ddo.StopTime = InsertSys;
                        ddo.StopTimeSys = InsertSys;
                        // FLAG_ST must parse with bool.Parse, so only "True" or "False" in any
                        // case; it maps to StStatus "1" or "0".
                        if (bool.Parse(dr["FLAG_ST"]))
                        {
                            ddo.StStatus = "1";
                        }
                        else
                        {
                            ddo.StStatus = "0";
                        }
                        ddo.UsageId = usageid;
                        ddo.UsagesForHerbalId = -1;

                        DocOrderBLL dofo = new DocOrderBLL(transfer, hisDataObj);
                        // On a failed insert the batch is rolled back and returned at once with
                        // code "-1". This skips the outer error log and drops ids gathered from
                        // earlier rows.
                        flag = dofo.Add(ddo);
                        if (flag == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            reErr = "写入医生医嘱表失败！";
                            return getReturnXmlStr("0", "-1", reErr, "");
                        }


                        //由暂存到审核的时候，要同步更改住院的正式的医嘱表
                        if (InOrderId != "")
                        {
                            decimal changeInOrderId = System.Convert.ToDecimal(InOrderId);
                            flag = dofo.UpdateInOrder(changeInOrderId, ddo);
                            if (flag == false)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                reErr = "更新住院正式医嘱表失败";
                                return getReturnXmlStr("0", "-1", reErr, "");
                            }
                        }

                        DocOrderExtendEntity dde = new DocOrderExtendEntity();
                        dde.IsSave = FlagSave;
                        dde.DocOrderId = docorderid;
                        // The extension row is linked by docorderid; check operators start blank
                        // and check times start at the server insert time.
                        ZYHISDAL.Clinic.IDocOrderExtendDAL iddade = base.GetDALInstance<ZYHISDAL.Clinic.IDocOrderExtendDAL>(transfer);
                        dde.ExeCheckOperatorId = "";//初始化时为空
                        dde.StopCheckOperatorId = "";//初始化时为空
                        dde.ExeCheckTime = InsertSys;//初始化时为插入服务器时间
                        dde.OrderPreExeTime = InsertSys;
                        dde.OrderPreStopTime = InsertSys;
                        dde.StopCheckTime = InsertSys;
                        dde.Id1 = id1;
                        dde.Col1 = col1;
                        dde.NetWorkingUpLoadType = netWorkingUpLoadType;
                        // Long-term orders (OrderType 1) get a window of about fifty years, others
                        // one day: from a pre-execution time T, the stop is T plus 50 years or T
                        // plus 1 day.
                        if (ddo.OrderType == 1)
                        {
                            dde.OrderPreExeTime = DocOrderPreExeTime;
                            dde.OrderPreStopTime = DocOrderPreExeTime.AddYears(50);
                        }
                        else
                        {
                            dde.OrderPreExeTime = DocOrderPreExeTime;
                            dde.OrderPreStopTime = DocOrderPreExeTime.AddDays(1);
                        }


                        // With pre-execution enabled and FlagAdd set, the start becomes
                        // InsertTime. Only OrderType 2 recomputes its stop as InsertTime plus one
                        // day; OrderType 1 keeps a stop fifty years after the requested
                        // pre-execution time, not after InsertTime.
                        if (DocOrderPreExec == "1" && ddo.IsAdd == true)
                        {
                            //如果配置了长期医嘱预执行。只改长期医嘱的源代码
                            dde.OrderPreExeTime = ddo.InsertTime;
                            if (ddo.OrderType == 2)
                            {
                                dde.OrderPreStopTime = ddo.InsertTime.AddDays(1);
                            }
                        }
                        // The extension insert shares the Transfer, so its failure also rolls back
                        // the doctor orders already added in this batch.
                        flag = iddade.InsertDocOrderExtend(dde);
                        if (flag == false)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            reErr = "写入医生医嘱扩展表失败！";
                            return getReturnXmlStr("0", "-1", reErr, "");
                        }
                        // Notices are posted only for active orders, keyed by PatInHosId plus
                        // "_18"; a new one is added only when the lookup returns no rows, so
                        // repeated batches do not stack notices while a matching one exists.
                        if (OrderStatus == 1)
                        {
                            ZYHISBLLComm.FaceMessage fm = new ZYHISBLLComm.FaceMessage(hisDataObj);
                            System.Data.DataSet ds = fm.GetMessageRecordByMessgeClassID(1, "'1','2'", string.Empty, string.Empty, PatInHosId.ToString() + "_18", "0", "0");
                            if (ds == null || ds.Tables[0] == null || ds.Tables[0].Rows.Count <= 0)
                            {
                                //关于医嘱信息的提示信息.
                                string sbedno2 = "";
                                ZYHISBLLComm.InPatsBL ipb2 = new ZYHISBLLComm.InPatsBL(hisDataObj);
                                ZYHISModel.PatInHospital pih2 = ipb2.GetPatInHospital(PatInHosId);
                                ZYHISBLLComm.FaceWardsComm fwc = new ZYHISBLLComm.FaceWardsComm(hisDataObj);
                                // The bed number goes into the text, or "无" when no bed record is
                                // found; the notice is addressed to the patient's ward.
                                ZYHISModel.Bed.Bed bedno = fwc.GetBedInfoById(pih2.BedId);
                                if (bedno != null)
                                {
                                    sbedno2 = bedno.BedNo.ToString();
                                }
                                else
                                {
                                    sbedno2 = "无";
                                }
                                ZYHISModel.COMM.MessageRecord message = new MessageRecord();
                                message.CreateTime = hisDataObj.DateTimeNow;
                                message.DeptId = pih2.PatWardId;
                                message.MessageClassId = 1;
                                message.MessageContent = "[" + sbedno2 + "]床病人[" + ipb2.GetInPatNameByHosId(PatInHosId) + "]有新的医嘱!";
                                message.MessageContentIdVarchar = PatInHosId.ToString() + "_18";
                                message.MessageStatus = "1";
                                message.MessageTitle = "医嘱校对提示";
                                message.MessageToType = 100;
                                message.Reader = "";
                                message.ReadTime = hisDataObj.DateTimeNow;
                                message.SourceDept = hisDataObj.DeptId;
                                message.SourceUser = hisDataObj.UserSysId;
                                message.UserSysId = "";
                                fm.AddMessageRecord(message);

                            }
                        }
                        // Ids are appended only after every write for the row has succeeded.
                        OrderIds = OrderIds + docorderid.ToString() + ",";
                        OrderMainIds = OrderMainIds + orderMainId.ToString() + ",";
                    }

                    // ExecuteAll runs once, after the last row; any failure before it leaves the
                    // batch rolled back.
                    transfer.ExecuteAll();

                }
                catch (Exception ex)
                {
                    // The inner catch undoes the Transfer and rethrows, so the outer catch can log
                    // the exception and turn it into the error text.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw ex;
                }

            }
            catch (Exception ex)
            {
                // The outer catch keeps the exception from escaping: its message becomes the error
                // text and is written to the error log.
                reErr = ex.Message;
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabInDocOrdersForGroup");
            }
            // On success the flag is "1" and the code lists the DocOrderIds, so 101 and 102 give
            // "101,102". On any caught error the flag is "0" and the code "-1"; the main ids
            // always go in the fourth argument.
            reFlag = reErr == "" ? "1" : "0";
            if (OrderIds != "")
            {
                OrderIds = OrderIds.Substring(0, OrderIds.Length - 1);
            }
            if (OrderMainIds != "")
            {
                OrderMainIds = OrderMainIds.Substring(0, OrderMainIds.Length - 1);
            }
            reCode = reErr == "" ? OrderIds.ToString() : "-1";
            return getReturnXmlStr(reFlag, reCode, reErr, OrderMainIds);
        }
    }
}
