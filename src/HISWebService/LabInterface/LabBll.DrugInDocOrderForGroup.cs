/*
 * Turns a batch of drug items, sent as XML, into inpatient doctor orders for one hospital stay,
 * all sharing one new order-main id. The method first checks the ordering user and the patient and
 * reads the pre-execute settings. It then refuses patients in the discharge status range when the
 * discharge setting asks for that. For each /root/data node it parses the fields, resolves the
 * drug, writes a doctor order and its extension row, may call UpdateInOrder for a linked order,
 * and may add a nurse notice. The order and extension writes go through one Transfer, which is
 * executed after the loop or rolled back on failure.
 */
using System;
using System.Xml;
using System.Data;
using ZYUtilTools;
using ZYHISModel;
using ZYHISModel.DICT;
using ZYHISModel.Bed;
using ZYHISModel.InPatient;
using ZYHISDAL.Clinic;
using ZYHISModel.Clinic;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.DICT;
using ZYHISDAL;
using ZYHISBLLComm;
using ZYHISModel.COMM;

namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {

              /// <summary>
              /// PatInHosId names the stay. OrderDocId and OrderDeptId name the ordering user and
              /// department. OrderStatus is copied onto every order; a value of 1 also fills the
              /// first signature and raises the nurse notice. InValue is the XML batch. On success
              /// the returned XML carries result "1" and the new OrderMainId. On failure it carries
              /// result "0", value "-1" and the error text.
              /// </summary>
              public string DrugInDocOrderForGroup(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            // BB holds the outcome of each insert or update; any false ends the call with a
            // rollback.
            bool BB = false;
            string StrResult = "0";
            string StrMessage = "";
            string rtnValue = "";
            decimal OrderMainId = decimal.MinusOne;
            // dtNow is fixed once as the call's system time. dt starts equal to it and is replaced
            // by a node's InsertTime when one is sent.
            DateTime dtNow = new DateTime();
            DateTime dt = new DateTime();

            try
            {
                #region 获取HIS参数
                // hisDataObj is a class field created lazily on first use. Department and user are
                // overwritten on every call, so the lookups that follow act for the current
                // caller.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.DeptId = OrderDeptId;
                hisDataObj.UserSysId = OrderDocId;

                // The doctor id must map to a live system account. A missing or voided account
                // throws, and the outer catch turns that into a failure result before anything is
                // written.
                SystemUser tmpSysUser = base.GetSysUser(OrderDocId);
                if (tmpSysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (tmpSysUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                // The hospital id comes from the caller's account and is stamped onto every order
                // written below.
                hisDataObj.HospitalId = tmpSysUser.HospitalId;

                // Read once, so every order and extension row in the batch shares the same system
                // time.
                dtNow = hisDataObj.DateTimeNow;
                dt = dtNow;
                #endregion
                // A new Transfer is made per call. The DALs and DocOrderBLL below are bound to it,
                // so their writes are run together by ExecuteAll or discarded by RollbackTran.
                transfer = new Transfer();

                IDocOrderDAL DocOrderDAL = base.GetDALInstance<IDocOrderDAL>(transfer);
                FaceDrugInfo FaceDrugInfo = new FaceDrugInfo(hisDataObj);
                DocOrder NewDocOrder = new DocOrder();
                InPatsBL InPatsInfo = new InPatsBL(hisDataObj);
                // A missing stay record throws before any write. BaseInpat is read without a null
                // check and is used later only for the self-burden ratio fallback.
                PatInHospital BasePatInHos = InPatsInfo.GetPatInHospital(PatInHosId);

                if (BasePatInHos == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                InPats BaseInpat = InPatsInfo.GetInPats(BasePatInHos.InPatId);
                #region 获取就诊信息
                NetWorkingPatClassBL NewNetWorking = new NetWorkingPatClassBL(hisDataObj);
                ICreateSerial CreateSerial = base.GetDALInstance<ICreateSerial>(transfer);

                XmlDocument xml = new XmlDocument();
                // LoadXml throws on malformed input, and the outer catch reports that as a
                // failure. An empty node list writes no orders, but it still reaches ExecuteAll
                // and returns success with the new OrderMainId.
                xml.LoadXml(InValue);
                XmlNodeList root = xml.SelectNodes("/root/data");

                // Computed once as the current maximum for the stay plus one. It is used as SortNo
                // for every order in the batch, while each order's own OrderNo comes from its
                // node. Example: a maximum of 12 gives SortNo 13 to all items.
                int OrderNo = DocOrderDAL.SelectMaxOrderNo(PatInHosId, BasePatInHos.InPatId);
                OrderNo += 1;
                // One main id per call groups the whole batch; each item still draws its own
                // IN_ORDER_ID serial below.
                OrderMainId = CreateSerial.GetNewSerial("IN_ORDER_MAIN_ID");
                //获取医嘱是否开启先执行配置
                string IsOpenConfig = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "IsOpen");
                // An empty switch counts as "0". The pre-execute value is read only when the
                // switch is "1", so otherwise strPreExec stays "0" and the pre-execute branch
                // further down never runs.
                IsOpenConfig = IsOpenConfig == "" ? "0" : IsOpenConfig;
                //获取医嘱先执行配置
                string strPreExec = "0";
                if (IsOpenConfig == "1")
                {
                    strPreExec = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "OrderPreExec");
                    strPreExec = strPreExec == "" ? "0" : strPreExec;
                }
                #endregion

                try
                {
                    //出院配置 是否校对出院病人医嘱
                    string conValue = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                    // LimitChargeClassId is a comma-separated list of charge class ids. An empty
                    // list means the discharge block applies to every class.
                    string conChargeClassIds = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                    //2代表出院；3代表已确认、已结算
                    if (conValue == "0")
                    {
                        bool IsCanCheck = false;
                        // A PatStatus strictly between 2000 and 3000 is treated as the discharge
                        // range. Example: PatStatus 2100 with ChargeClassId 5 is blocked by the
                        // list "3,5" or by an empty list, and passes with the list "3,4".
                        if (BasePatInHos.PatStatus > 2000 && BasePatInHos.PatStatus < 3000)
                        {
                            if (conChargeClassIds != "")
                            {
                                string[] strClassIds = conChargeClassIds.Split(',');
                                if (strClassIds.Length > 0)
                                {
                                    foreach (string strClassId in strClassIds)
                                    {
                                        // The match is on exact text, so a list entry with spaces
                                        // such as " 5" never matches class 5.
                                        if (strClassId == BasePatInHos.ChargeClassId.ToString())
                                        {
                                            IsCanCheck = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                IsCanCheck = true;
                            }
                        }
                        if (IsCanCheck)
                        {
                            string conText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            // A setting of "1" words the message as discharged, and anything else
                            // as booked discharge. The exception reaches the inner catch, which
                            // rolls back and rethrows.
                            string txt = conText == "1" ? "出院" : "预约出院";
                            throw new Exception("病人已" + txt + "，不能进行操作！");
                        }
                    }
                    // Each data node becomes one doctor order plus one extension row. Locals are
                    // declared inside the loop, so optional fields fall back to their defaults for
                    // each node. The exception is dt: a node without InsertTime keeps the time set
                    // by an earlier node.
                    foreach (XmlNode TmpNode in root)
                    {
                            decimal tmpDrugId;
                            int OrderNoValue = 1;


                            decimal OrderIdValue;
                            int OrderTypeValue;
                            int OrderSourceValue = 110;
                            string OrderNameValue = "";
                            decimal PriceValue;
                            decimal tmpOrderDrugSpecId;
                            string tmpOrderSpec;
                            int DrugChargeType;
                            decimal tmpOrderNumber;

                            decimal tmpOrderDosage;
                            string tmpOrderDosageUnits;
                            // Minus one and empty text mark optional values the node did not
                            // supply, and they are written to the order as they stand.
                            int tmpOrderUsageId = -1;
                            int tmpOrderFrequency = -1;
                            decimal tmpOrderBabyId = decimal.MinusOne;
                            string tmpOrderMemo = "";
                            decimal tmpOrderSpeed = decimal.MinusOne;
                            string tmpOrderSpeedText = "";
                            bool tmpFlagTakemed = false;
                            bool tmpFlagAdd = false;
                            bool tmpFlagSave = false;
                            int tmpPairs = -1;
                            string tmpExeDept = "";
                            string tmpStStatus = "0";
                            int tmpPackageUnitId = -1;
                            string tmpPackageUnitName = "";
                            // FlagSelfRatio records whether the node sent its own ratio; only then
                            // is tmpSelfBurdenRatio used.
                            decimal tmpSelfBurdenRatio = new decimal(100);
                            int tmpSkinTestTypeId = -1;
                            decimal tmpId1 = decimal.MinusOne;
                            string tmpCol1 = "";
                            int tmpNetWorkingUpLoadType = 1;
                            bool FlagSelfRatio = false;
                            bool tmpFlagContinued = false;
                            bool tmpFlagStatus4 = false;
                            int UsagesForHerbal = 0;

                            string InId = "";//正式医嘱编号
                            // These children are required. SelectSingleNode returns null for a
                            // missing one, so the InnerText access throws and the batch is rolled
                            // back. The numbers are parsed with the current culture.
                            OrderNoValue = int.Parse(TmpNode.SelectSingleNode("OrderNo").InnerText);
                            OrderIdValue = decimal.Parse(TmpNode.SelectSingleNode("OrderId").InnerText);
                            OrderTypeValue = int.Parse(TmpNode.SelectSingleNode("OrderType").InnerText);
                            OrderSourceValue = int.Parse(TmpNode.SelectSingleNode("OrderSource").InnerText);
                            OrderNameValue = TmpNode.SelectSingleNode("OrderName").InnerText;
                            PriceValue = decimal.Parse(TmpNode.SelectSingleNode("Price").InnerText);


                            tmpOrderDrugSpecId = decimal.Parse(TmpNode.SelectSingleNode("DrugSpecId").InnerText);
                            tmpOrderSpec = TmpNode.SelectSingleNode("Spec").InnerText;
                            DrugChargeType = int.Parse(TmpNode.SelectSingleNode("DrugChargeType").InnerText);

                            tmpOrderNumber = decimal.Parse(TmpNode.SelectSingleNode("Quantity").InnerText);
                            tmpOrderDosage = decimal.Parse(TmpNode.SelectSingleNode("Dosage").InnerText);
                            tmpOrderDosageUnits = TmpNode.SelectSingleNode("DosageUnit").InnerText;
                            tmpExeDept = TmpNode.SelectSingleNode("ExeDeptId").InnerText;

                            // For optional children, an absent node or empty text keeps the
                            // default above. Present text that fails to parse throws just like a
                            // required field does.
                            if (TmpNode.SelectSingleNode("UsageId") != null && TmpNode.SelectSingleNode("UsageId").InnerText != "")
                            {
                                tmpOrderUsageId = int.Parse(TmpNode.SelectSingleNode("UsageId").InnerText);
                            }

                            if (TmpNode.SelectSingleNode("FrequencyId") != null && TmpNode.SelectSingleNode("FrequencyId").InnerText != "")
                            {
                                tmpOrderFrequency = int.Parse(TmpNode.SelectSingleNode("FrequencyId").InnerText);
                            }
                            //医嘱插入时间
                            if (TmpNode.SelectSingleNode("InsertTime") != null && TmpNode.SelectSingleNode("InsertTime").InnerText != "")
                            {
                                // Convert.ToDateTime uses the current culture. The value becomes
                                // the order's InsertTime and, for added orders under pre-execute,
                                // the start of execution.
                                dt = Convert.ToDateTime(TmpNode.SelectSingleNode("InsertTime").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("BabyId") != null && TmpNode.SelectSingleNode("BabyId").InnerText != "")
                            {
                                tmpOrderBabyId = decimal.Parse(TmpNode.SelectSingleNode("BabyId").InnerText);
                            }
                            // Memo, StStatus, PackageUnitName and Col1 take empty text as sent,
                            // since only their presence is checked.
                            if (TmpNode.SelectSingleNode("Memo") != null)
                            {
                                tmpOrderMemo = TmpNode.SelectSingleNode("Memo").InnerText;
                            }
                            if (TmpNode.SelectSingleNode("Speed") != null && TmpNode.SelectSingleNode("Speed").InnerText != "")
                            {
                                tmpOrderSpeed = decimal.Parse(TmpNode.SelectSingleNode("Speed").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("SpeedText") != null && TmpNode.SelectSingleNode("SpeedText").InnerText != "")
                            {
                                tmpOrderSpeedText = TmpNode.SelectSingleNode("SpeedText").InnerText;
                            }
                            if (TmpNode.SelectSingleNode("FlagTakemed") != null && TmpNode.SelectSingleNode("FlagTakemed").InnerText != "")
                            {
                                // These flags accept "1" or "true" in any case. Any other text
                                // leaves them false instead of failing.
                                if (TmpNode.SelectSingleNode("FlagTakemed").InnerText == "1" || TmpNode.SelectSingleNode("FlagTakemed").InnerText.ToUpper() == "TRUE")
                                {
                                    tmpFlagTakemed = true;
                                }
                            }

                            if (TmpNode.SelectSingleNode("FlagAdd") != null && TmpNode.SelectSingleNode("FlagAdd").InnerText != "")
                            {
                                if (TmpNode.SelectSingleNode("FlagAdd").InnerText == "1" || TmpNode.SelectSingleNode("FlagAdd").InnerText.ToUpper() == "TRUE")
                                {
                                    tmpFlagAdd = true;
                                }
                            }
                            if (TmpNode.SelectSingleNode("FlagSave") != null && TmpNode.SelectSingleNode("FlagSave").InnerText != "")
                            {
                                if (TmpNode.SelectSingleNode("FlagSave").InnerText == "1" || TmpNode.SelectSingleNode("FlagSave").InnerText.ToUpper() == "TRUE")
                                {
                                    tmpFlagSave = true;
                                }
                            }
                            if (TmpNode.SelectSingleNode("Pairs") != null && TmpNode.SelectSingleNode("Pairs").InnerText != "")
                            {
                                tmpPairs = int.Parse(TmpNode.SelectSingleNode("Pairs").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("StStatus") != null)
                            {
                                tmpStStatus = TmpNode.SelectSingleNode("StStatus").InnerText;
                            }
                            if (TmpNode.SelectSingleNode("PackageUnitId") != null && TmpNode.SelectSingleNode("PackageUnitId").InnerText != "")
                            {
                                tmpPackageUnitId = int.Parse(TmpNode.SelectSingleNode("PackageUnitId").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("PackageUnitName") != null)
                            {
                                tmpPackageUnitName = TmpNode.SelectSingleNode("PackageUnitName").InnerText;
                            }
                            if (TmpNode.SelectSingleNode("SelfBurdenRatio") != null && TmpNode.SelectSingleNode("SelfBurdenRatio").InnerText != "")
                            {
                                tmpSelfBurdenRatio = decimal.Parse(TmpNode.SelectSingleNode("SelfBurdenRatio").InnerText);
                                FlagSelfRatio = true;
                            }
                            if (TmpNode.SelectSingleNode("SkinTestTypeId") != null && TmpNode.SelectSingleNode("SkinTestTypeId").InnerText != "")
                            {
                                tmpSkinTestTypeId = int.Parse(TmpNode.SelectSingleNode("SkinTestTypeId").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("Id1") != null && TmpNode.SelectSingleNode("Id1").InnerText != "")
                            {
                                tmpId1 = decimal.Parse(TmpNode.SelectSingleNode("Id1").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("Col1") != null)
                            {
                                tmpCol1 = TmpNode.SelectSingleNode("Col1").InnerText;
                            }
                            if (TmpNode.SelectSingleNode("NetWorkingUpLoadType") != null && TmpNode.SelectSingleNode("NetWorkingUpLoadType").InnerText != "")
                            {
                                tmpNetWorkingUpLoadType = Convert.ToInt32(TmpNode.SelectSingleNode("NetWorkingUpLoadType").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("FlagContinued") != null && TmpNode.SelectSingleNode("FlagContinued").InnerText != "")
                            {
                                // FlagContinued goes through Convert.ToBoolean, so only "true" or
                                // "false" in any case are accepted. Unlike the other flags, "1"
                                // here throws a FormatException and aborts the batch.
                                tmpFlagContinued = Convert.ToBoolean(TmpNode.SelectSingleNode("FlagContinued").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("FlagStatus4") != null && TmpNode.SelectSingleNode("FlagStatus4").InnerText != "")
                            {
                                if (TmpNode.SelectSingleNode("FlagStatus4").InnerText == "1" || TmpNode.SelectSingleNode("FlagStatus4").InnerText.ToUpper() == "TRUE")
                                {
                                    tmpFlagStatus4 = true;
                                }
                            }
                            if (TmpNode.SelectSingleNode("UsageForHerbalId") != null && TmpNode.SelectSingleNode("UsageForHerbalId").InnerText != "")
                            {
                                UsagesForHerbal = Convert.ToInt32(TmpNode.SelectSingleNode("UsageForHerbalId").InnerText);
                            }
                            if (TmpNode.SelectSingleNode("InOrderId") != null && TmpNode.SelectSingleNode("InOrderId").InnerText != "")
                            {
                                // InOrderId passes through Convert.ToInt32, so it must fit an int.
                                // InId stays empty when the node has none, which skips the
                                // UpdateInOrder step below.
                                InId = Convert.ToInt32(TmpNode.SelectSingleNode("InOrderId").InnerText).ToString();
                            }

                            #region 检查医嘱项目
                            // With DrugChargeType 1, OrderId is a drug price id and is mapped to
                            // its DrugId. With any other value, OrderId is taken as the DrugId
                            // itself. The price lookup result is used without a null check.
                            if (DrugChargeType == 1)
                            {
                                DrugPrice base_drugprice = FaceDrugInfo.GetDrugPriceById(OrderIdValue);
                                tmpDrugId = base_drugprice.DrugId;
                            }
                            else
                            {
                                tmpDrugId = OrderIdValue;
                            }


                            // Whichever route produced tmpDrugId, the drug record must exist. Its
                            // ChargeType and DrugCode feed the order below.
                            DrugInfo tmpDrugInfo = FaceDrugInfo.GetDrugById(tmpDrugId);

                            if (tmpDrugInfo == null)
                            {
                                throw new Exception("获取药品信息失败！");
                            }

                            #endregion
                            #region 写医生医嘱表
                            // Each item gets its own order id, which is also the key of its
                            // extension row.
                            decimal InDocOrderIdBuTong = CreateSerial.GetNewSerial("IN_ORDER_ID");
                            // One DocOrder object serves all nodes, and the fields set here are
                            // assigned again for each node.
                            NewDocOrder.DocOrderId = InDocOrderIdBuTong;
                            NewDocOrder.HospitalId = hisDataObj.HospitalId;
                            NewDocOrder.PatInHosId = PatInHosId;
                            NewDocOrder.InPatId = BasePatInHos.InPatId;
                            NewDocOrder.OrderMainId = OrderMainId;
                            NewDocOrder.OrderNo = OrderNoValue;
                            NewDocOrder.OrderId = OrderIdValue;

                            // OrderClassId and OrderSpecial both take the drug's ChargeType.
                            NewDocOrder.OrderClassId = tmpDrugInfo.ChargeType;
                            NewDocOrder.OrderClassName = "";
                            NewDocOrder.OrderSpecial = tmpDrugInfo.ChargeType;
                            NewDocOrder.OrderType = OrderTypeValue;
                            NewDocOrder.OrderProp = 1;
                            NewDocOrder.OrderSource = OrderSourceValue;
                            NewDocOrder.OrderName = OrderNameValue;
                            NewDocOrder.OrderText = "";
                            NewDocOrder.OrderShow = OrderNameValue;
                            NewDocOrder.Price = PriceValue;
                            NewDocOrder.DrugSpecId = tmpOrderDrugSpecId;
                            NewDocOrder.Spec = tmpOrderSpec;
                            NewDocOrder.DrugChargeType = DrugChargeType;
                            NewDocOrder.Quantity = tmpOrderNumber;
                            NewDocOrder.Dosage = tmpOrderDosage;
                            NewDocOrder.DosageUnit = tmpOrderDosageUnits;
                            NewDocOrder.UsageId = tmpOrderUsageId;
                            NewDocOrder.FrequencyId = tmpOrderFrequency;
                            // InsertTime is the node's time, or the carried dt. InsertTimeSys and
                            // the stop, copy and bill times all use the call's system time.
                            NewDocOrder.InsertTime = dt;
                            NewDocOrder.InsertTimeSys = dtNow;
                            NewDocOrder.DurationIntervalTimespanId = -1;
                            NewDocOrder.OrderDeptId = OrderDeptId;
                            NewDocOrder.OrderDocId = OrderDocId;
                            // The first signature is filled only for OrderStatus 1; any other
                            // status leaves it blank.
                            if (OrderStatus == 1)
                            {
                                NewDocOrder.SignDeptId1 = OrderDeptId;
                                NewDocOrder.SignDocId1 = OrderDocId;
                            }
                            else
                            {
                                NewDocOrder.SignDeptId1 = "";
                                NewDocOrder.SignDocId1 = "";
                            }
                            NewDocOrder.SignDeptId2 = "";
                            NewDocOrder.SignDocId2 = "";
                            NewDocOrder.OrderStatus = OrderStatus;
                            NewDocOrder.StopDeptId = "";
                            NewDocOrder.StopDocId = "";
                            NewDocOrder.StopTime = dtNow;
                            NewDocOrder.StopTimeSys = dtNow;
                            NewDocOrder.StopOrderRelationId = decimal.MinusOne;

                            NewDocOrder.BabyId = tmpOrderBabyId;
                            NewDocOrder.IsPrint = false;
                            NewDocOrder.SpecialStatus = -1;
                            NewDocOrder.SpecialType = -1;
                            NewDocOrder.Memo = tmpOrderMemo;
                            NewDocOrder.Speed = tmpOrderSpeed;
                            NewDocOrder.SpeedText = tmpOrderSpeedText;
                            NewDocOrder.RelationOrderMainId = decimal.MinusOne;
                            NewDocOrder.IsCopySign = false;
                            NewDocOrder.IsCopyStop = false;
                            NewDocOrder.IsTakemed = tmpFlagTakemed;
                            NewDocOrder.IsContinued = tmpFlagContinued;
                            NewDocOrder.IsNoncom = false;
                            NewDocOrder.IsAdd = tmpFlagAdd;
                            NewDocOrder.IsStatus1 = false;
                            NewDocOrder.IsStatus2 = false;
                            NewDocOrder.IsStatus3 = false;
                            NewDocOrder.IsStatus4 = tmpFlagStatus4;
                            NewDocOrder.IsStatus5 = false;
                            NewDocOrder.Pairs = tmpPairs;
                            NewDocOrder.ExeDeptId = tmpExeDept;
                            NewDocOrder.BackStatus = 0;
                            NewDocOrder.NurseSignId = "";
                            NewDocOrder.NurseStopId = "";
                            NewDocOrder.StStatus = tmpStStatus;
                            NewDocOrder.SortNo = OrderNo;
                            NewDocOrder.RedLineId = 1;
                            NewDocOrder.IsInvalid = false;

                            NewDocOrder.CopySignTime = dtNow;
                            NewDocOrder.CopyStopTime = dtNow;
                            NewDocOrder.PackageUnitId = tmpPackageUnitId;
                            NewDocOrder.PackageUnitName = tmpPackageUnitName;
                            NewDocOrder.Memo2 = "";
                            NewDocOrder.Link1 = decimal.MinusOne;
                            NewDocOrder.Link2 = -1;
                            NewDocOrder.OrderBillSignId = "";
                            NewDocOrder.OrderBillSignTime = dtNow;
                            NewDocOrder.UsagesForHerbalId = UsagesForHerbal;
                            NewDocOrder.ChargeClassId = BasePatInHos.ChargeClassId;
                            // A ratio sent in the node wins. Otherwise it is computed from the
                            // inpatient record's charge class, the inpatient id and the drug code,
                            // with the literal arguments 2 and 1 passed as they stand.
                            if (FlagSelfRatio)
                            {
                                NewDocOrder.SelfBurdenRatio = tmpSelfBurdenRatio;
                            }
                            else
                            {
                                NewDocOrder.SelfBurdenRatio = NewNetWorking.GetChargeClassNotNetWorkSelfBurdenRatioCure(BaseInpat.ChargeClassId, 2, BaseInpat.InPatId, 1, tmpDrugInfo.DrugCode.ToString());
                            }
                            NewDocOrder.SkinTestTypeId = tmpSkinTestTypeId;
                            NewDocOrder.SkinTest = -1;
                            NewDocOrder.StopType = 0;
                            NewDocOrder.FirstExeTime = 0;
                            NewDocOrder.DrugId = tmpDrugId;
                            DocOrderBLL NewDocOrderBLL = new DocOrderBLL(transfer, hisDataObj);
                            // Add writes through the shared Transfer. A false result rolls back
                            // and returns the failure XML at once, with an empty last field, so
                            // neither the outer catch nor the error log is reached.
                            BB = NewDocOrderBLL.Add(NewDocOrder);

                            if (BB == false)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                StrMessage = "写入医生医嘱表失败！";
                                return this.getReturnXmlStr("0", "-1", StrMessage, "");
                            }
                            #endregion
                            #region 医生医嘱扩展表

                            // The extension row uses the same order id. IsSave, Id1, Col1 and
                            // NetWorkingUpLoadType come from the node, and the check times default
                            // to dtNow.
                            DocOrderExtendEntity docOrderExtend = new DocOrderExtendEntity();
                            docOrderExtend.DocOrderId = InDocOrderIdBuTong;
                            docOrderExtend.IsSave = tmpFlagSave;
                            IDocOrderExtendDAL newDocOrdertendDAL = base.GetDALInstance<IDocOrderExtendDAL>(transfer);
                            docOrderExtend.ExeCheckOperatorId = "";
                            docOrderExtend.StopCheckOperatorId = "";
                            docOrderExtend.ExeCheckTime = dtNow;
                            docOrderExtend.OrderPreExeTime = dtNow;
                            docOrderExtend.OrderPreStopTime = dtNow;
                            docOrderExtend.StopCheckTime = dtNow;
                            docOrderExtend.Id1 = tmpId1;
                            docOrderExtend.Col1 = tmpCol1;
                            docOrderExtend.NetWorkingUpLoadType = tmpNetWorkingUpLoadType;
                            // OrderType 1 gets a pre-stop fifty years after dtNow, and any other
                            // type one day after. Example: dtNow at 10:00 on day 1 gives a stop at
                            // 10:00 on day 2 for a type 2 order.
                            if (NewDocOrder.OrderType == 1)
                            {
                                docOrderExtend.OrderPreExeTime = dtNow;
                                docOrderExtend.OrderPreStopTime = dtNow.AddYears(50);
                            }
                            else
                            {
                                docOrderExtend.OrderPreExeTime = dtNow;
                                docOrderExtend.OrderPreStopTime = dtNow.AddDays(1);
                            }


                            #region 根据参数预先执行
                            // This applies only when the switch and the pre-execute setting are
                            // both "1" and the node is flagged as added. Execution then starts at
                            // InsertTime, and for OrderType 2 the stop moves to one day after it.
                            // Example: InsertTime 08:00 day 1 gives 08:00 day 1 to 08:00 day 2.
                            // OrderType 1 keeps its stop based on dtNow.
                            if (strPreExec == "1" && NewDocOrder.IsAdd)
                            {
                                docOrderExtend.OrderPreExeTime = NewDocOrder.InsertTime;
                                if (NewDocOrder.OrderType == 2)
                                {
                                    docOrderExtend.OrderPreStopTime = NewDocOrder.InsertTime.AddDays(1);
                                }
                            }
                            #endregion
                            // The extension insert uses the same Transfer. A failure rolls back
                            // and returns in the same way as the order insert.
                            BB = newDocOrdertendDAL.InsertDocOrderExtend(docOrderExtend);

                            if (BB == false)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                StrMessage = "写入医生医嘱扩展表失败！";
                                return this.getReturnXmlStr("0", "-1", StrMessage, "");
                            }
                            #endregion

                            #region 处理铑注医嘱
                            // When the node names an InOrderId, UpdateInOrder is called with that
                            // id and the new order. A false result aborts the batch in the same
                            // way.
                            if (InId != "")
                            {
                                decimal InOrderId = Convert.ToDecimal(InId);
                                BB = NewDocOrderBLL.UpdateInOrder(InOrderId, NewDocOrder);
                                if (BB == false)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();
                                    StrMessage = "更新住院正式医嘱表失败";
                                    return this.getReturnXmlStr("0", "-1", StrMessage, "");
                                }
                            }
                            #endregion
                            // Only orders with status 1 raise the order check notice, and the
                            // lookup below runs once for each such node.
                            if (OrderStatus == 1)
                            {                                
                                //医嘱校对提示 插入一条消息记录
                                FaceMessage ibll = new FaceMessage(hisDataObj);
                                // Queries message records of class 1 with the filter "'1','2'" and
                                // the key "<PatInHosId>_18"; for example, stay 1234 gives
                                // "1234_18". A new record is added only when the query returns no
                                // rows.
                                DataSet ds = ibll.GetMessageRecordByMessgeClassID(1, "'1','2'", string.Empty, string.Empty, PatInHosId.ToString() + "_18", "0", "0");

                                if (!(ds != null && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0))
                                {
                                    InPatsBL ipbll = new InPatsBL(hisDataObj);
                                    PatInHospital php = ipbll.GetPatInHospital(PatInHosId);
                                    FaceWardsComm _ward = new FaceWardsComm(hisDataObj);
                                    // The stay is read again to get the bed and ward. A bed that
                                    // cannot be found shows as "无" in the notice text.
                                    Bed bed = _ward.GetBedInfoById(php.BedId);
                                    string bedName = "";
                                    if (bed != null)
                                    {
                                        bedName = bed.BedNo.ToString();
                                    }
                                    else
                                    {
                                        bedName = "无";
                                    }
                                    // The notice is addressed to the patient's ward through
                                    // DeptId. It names the caller's department and user as source,
                                    // and it carries the same key the lookup uses.
                                    MessageRecord msgInsert = new MessageRecord
                                    {
                                        CreateTime = hisDataObj.DateTimeNow,
                                        DeptId = php.PatWardId,
                                        MessageClassId = 1,
                                        MessageContent = "[" + bedName + "]床病人[" + ipbll.GetInPatNameByHosId(PatInHosId) + "]" + "有新的医嘱!",
                                        MessageContentIdVarchar = PatInHosId.ToString() + "_18",
                                        MessageStatus = "1",
                                        MessageTitle = "医嘱校对提示",
                                        MessageToType = 100,
                                        Reader = "",
                                        ReadTime = hisDataObj.DateTimeNow,
                                        SourceDept = hisDataObj.DeptId,
                                        SourceUser = hisDataObj.UserSysId,
                                        UserSysId = ""
                                    };
                                    // FaceMessage was not given the Transfer, and the result of
                                    // AddMessageRecord is not checked here.
                                    ibll.AddMessageRecord(msgInsert);
                                }
                            }
                    }
                    // Runs the queued writes only after every node has passed. An exception here
                    // goes to the catch below.
                    transfer.ExecuteAll();
                }
                catch (Exception transfer_ex)
                {
                    // Any exception inside the batch, including the discharge block and parse
                    // errors, rolls back the Transfer and is rethrown to the outer catch.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw transfer_ex;
                }
            }
            catch (Exception ex)
            {
                // The outer catch logs the message and keeps it in StrMessage, and its presence
                // decides the result below.
                StrMessage = ex.Message;
                ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>DrugInDocOrderForGroup");
            }
            // Success depends only on StrMessage being empty: result "1" with OrderMainId as the
            // value, otherwise "0" with "-1". The value is passed in both of the last two
            // arguments, while the early-return paths pass an empty last argument.
            StrResult = StrMessage == "" ? "1" : "0";
            rtnValue = StrMessage == "" ? OrderMainId.ToString() : "-1";
            return this.getReturnXmlStr(StrResult, rtnValue, StrMessage, rtnValue);
        }
    }

}
