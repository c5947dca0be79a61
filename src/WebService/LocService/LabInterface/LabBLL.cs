/*
 * Records one drug order for an inpatient from an XML payload and answers with an XML result
 * string. DrugInDocOrder first checks the ordering user and loads the patient, then reads the
 * order fields under the "data" element and resolves the drug. It then applies a configurable
 * block on patients in the discharge status range and allocates new serial ids. The DocOrder row,
 * an optional update of an existing inpatient order, and the order extension row are all written
 * through one Transfer that is created per call. Work is committed by ExecuteAll only after every
 * write succeeds, and a nurse prompt message may be added before that commit.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.Order;
using ZYHISBLLComm.Patient;
using ZYHISDAL;
using ZYHISDAL.Clinic;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYHISModel.Clinic;
using ZYHISModel.COMM;
using ZYHISModel.DICT;
using ZYUtilTools;
namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {      
         /// <summary>
         /// Returns the string built by getReturnXmlStr. Failed writes return early with "0" and
         /// "-1". Exceptions raised inside the outer try are caught, logged, and turned into a
         /// failure result, so they do not reach the caller. On success the result carries the
         /// order main id and the new doc order id.
         /// </summary>
         public string DrugInDocOrder(decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            // The alias reaches the instance fields hisDataObj and transfer, which GetDALInstance
            // and the helper objects below also use, so this state is shared across the whole
            // call.
            LabBll labBll = this;
            bool returnbool = false;
            string returnVal = "0";
            string description = "";
            string messgeStr = "";
            DateTime orderTime = new DateTime();
            // A value of -1 means no group was supplied, and a new main id is allocated for it
            // later in the method.
            decimal orderMainId = new decimal(-1);
            int orderNo = 1;
            decimal drugId = new decimal(-1);
            decimal orderId = new decimal(-1);
            int orderType = 0;
            int orderSource = 110;
            string orderName = "";
            decimal price = new decimal(0);
            decimal drugSpecId = new decimal(-1);
            string spce = "";
            int drugChargeType = 0;
            decimal quantity = new decimal(0);
            decimal dosage = new decimal(0);
            string dosageUnit = "";
            int usageId = -1;
            int frequmencyId = -1;
            DateTime insertTime = new DateTime();
            decimal babyId = new decimal(-1);
            string memo = "";
            decimal speed = new decimal(-1);
            string speedText = "";
            bool flagTakemed = false;
            bool flagIsAdd = false;
            bool flagIsSave = false;
            int pairs = -1;
            string exeDeptId = "";
            string stStatus = "0";
            int packageId = -1;
            string packageName = "";
            decimal selfBurdenRatio = new decimal(100);
            int skinTestTypeId = -1;
            decimal docOrderId = new decimal(-1);
            decimal Id1 = decimal.MinusOne;
            string Col1 = "";
            int uploadType = 1;
            bool flagIsContinued = false;
            int usageForHerbalId = 0;
            bool flagIsStatus4 = false;
            string inOrderId = "";
            try
            {
                // The data object is created on first use and kept on the instance. DeptId and
                // UserSysId are overwritten on every call, so later records such as the nurse
                // message take the current caller's department and user.
                if (labBll.hisDataObj == null)
                    labBll.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                labBll.hisDataObj.DeptId = OrderDeptId;
                labBll.hisDataObj.UserSysId = OrderDocId;

                // An unknown or voided account throws here, before any write is queued. The
                // exception goes straight to the outer catch, which logs it and returns a failure
                // with its message.
                SystemUser user = labBll.GetSysUser(OrderDocId);
                if (user == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                else
                {
                    if (user.IsInvalid)
                       throw new Exception("工作人员系统账号信息已经作废！");
                    else
                        labBll.hisDataObj.HospitalId = user.HospitalId;
                    // The current time is read once and reused for every timestamp on the order
                    // and its extension, so they all match. The insert time starts equal to it and
                    // is replaced only by a non-empty InsertTime in the XML.
                    orderTime = labBll.hisDataObj.DateTimeNow;
                    DateTime orderInsertTime = orderTime;
                    // A fresh Transfer is created for each call. The DAL instances and DocOrderBLL
                    // are bound to it, so their writes either all go through at ExecuteAll or are
                    // all dropped by RollbackTran.
                    labBll.transfer = new Transfer();
                    IDocOrderDAL docOrderDAL = labBll.GetDALInstance<IDocOrderDAL>(labBll.transfer);
                    FaceDrugInfo drug = new FaceDrugInfo(labBll.hisDataObj);
                    DocOrder docOrder = new DocOrder();
                    InPatsBL inPatsBL = new InPatsBL(labBll.hisDataObj);
                    // Nothing has been written yet, so a missing patient is reported without any
                    // rollback.
                    PatInHospital patInHospital = inPatsBL.GetPatInHospital(PatInHosId);
                    if (patInHospital == null)
                       throw new Exception("获取病人信息失败！");

                    // This admission record is used only to compute the self-burden ratio when the
                    // caller does not supply one.
                    InPats inPats = inPatsBL.GetInPats(patInHospital.InPatId);
                    NetWorkingPatClassBL patClassBL = new NetWorkingPatClassBL(labBll.hisDataObj);
                    ICreateSerial createSerial = labBll.GetDALInstance<ICreateSerial>(labBll.transfer);

                    //解析传入xml
                    XmlDocument node = new XmlDocument();
                    // Malformed XML makes LoadXml throw, and that exception message becomes the
                    // failure description.
                    node.LoadXml(InValue);
                    // Required fields are parsed with no presence check. Text that does not parse
                    // as a number makes Parse throw, and the whole request fails with that
                    // message.
                    orderNo = int.Parse(GetXmlNodeValue(node, "data", "OrderNo"));
                    orderId = decimal.Parse(GetXmlNodeValue(node, "data", "OrderId"));
                    orderType = int.Parse(GetXmlNodeValue(node, "data", "OrderType"));
                    orderSource = int.Parse(GetXmlNodeValue(node, "data", "OrderSource"));
                    orderName = GetXmlNodeValue(node, "data", "OrderName");
                    price = decimal.Parse(GetXmlNodeValue(node, "data", "Price"));
                    drugSpecId = decimal.Parse(GetXmlNodeValue(node, "data", "DrugSpecId"));
                    spce = GetXmlNodeValue(node, "data", "Spec");
                    drugChargeType = int.Parse(GetXmlNodeValue(node, "data", "DrugChargeType"));
                    quantity = decimal.Parse(GetXmlNodeValue(node, "data", "Quantity"));
                    dosage = decimal.Parse(GetXmlNodeValue(node, "data", "Dosage"));
                    dosageUnit = GetXmlNodeValue(node, "data", "DosageUnit");
                    exeDeptId = GetXmlNodeValue(node, "data", "ExeDeptId");
                    // These optional fields are parsed whenever their element exists, without the
                    // empty-value check that InsertTime, the flags and UsageForHerbalId use. When
                    // an element is absent, the default set above stays.
                    if (GetXmlNode(node, "data", "OrderMainId") != null)
                        orderMainId = decimal.Parse(GetXmlNodeValue(node, "data", "OrderMainId"));
                    if (GetXmlNode(node, "data", "UsageId") != null)
                        usageId = int.Parse(GetXmlNodeValue(node, "data", "UsageId"));
                    if (GetXmlNode(node, "data", "FrequencyId") != null)
                        frequmencyId = int.Parse(GetXmlNodeValue(node, "data", "FrequencyId"));
                    // Convert.ToDateTime parses with the current culture, so the date format sent
                    // must match the server's culture.
                    if (GetXmlNode(node, "data", "InsertTime") != null && GetXmlNodeValue(node, "data", "InsertTime") != "")
                        orderInsertTime = Convert.ToDateTime(GetXmlNodeValue(node, "data", "InsertTime"));
                    if (GetXmlNode(node, "data", "BabyId") != null)
                        babyId = decimal.Parse(GetXmlNodeValue(node, "data", "BabyId"));
                    if (GetXmlNode(node, "data", "Memo") != null)
                        memo = GetXmlNodeValue(node, "data", "Memo");
                    if (GetXmlNode(node, "data", "Speed") != null)
                        speed = decimal.Parse(GetXmlNodeValue(node, "data", "Speed"));
                    if (GetXmlNode(node, "data", "SpeedText") != null)
                        speedText = GetXmlNodeValue(node, "data", "SpeedText");
                    // Flags count as true only for "1" or a case-insensitive "TRUE". For example,
                    // "true" sets the flag, while "yes" or "0" leaves it false.
                    if (GetXmlNode(node, "data", "FlagTakemed") != null && GetXmlNodeValue(node, "data", "FlagTakemed") != "")
                    {
                        if (GetXmlNodeValue(node, "data", "FlagTakemed") == "1" || GetXmlNodeValue(node, "data", "FlagTakemed").ToUpper() == "TRUE")
                            flagTakemed = true;
                    }
                    if (GetXmlNode(node, "data", "FlagAdd") != null && GetXmlNodeValue(node, "data", "FlagAdd") != "")
                    {
                        if (GetXmlNodeValue(node, "data", "FlagAdd") == "1" || GetXmlNodeValue(node, "data", "FlagAdd").ToUpper() == "TRUE")
                            flagIsAdd = true;
                    }
                    if (GetXmlNode(node, "data", "FlagSave") != null && GetXmlNodeValue(node, "data", "FlagSave") != "")
                    {
                        if (GetXmlNodeValue(node, "data", "FlagSave") == "1" || GetXmlNodeValue(node, "data", "FlagSave").ToUpper() == "TRUE")
                            flagIsSave = true;
                    }
                    if (GetXmlNode(node, "data", "Pairs") != null)
                        pairs = int.Parse(GetXmlNodeValue(node, "data", "Pairs"));
                    if (GetXmlNode(node, "data", "StStatus") != null)
                        stStatus = GetXmlNodeValue(node, "data", "StStatus");
                    if (GetXmlNode(node, "data", "PackageUnitId") != null)
                        packageId = int.Parse(GetXmlNodeValue(node, "data", "PackageUnitId"));
                    if (GetXmlNode(node, "data", "PackageUnitName") != null)
                        packageName = GetXmlNodeValue(node, "data", "PackageUnitName");
                    // This records whether the caller sent a ratio. Without one, the ratio is
                    // computed from the patient's charge class when the order is built.
                    bool param_selfBurdenRatio = false;
                    if (GetXmlNode(node, "data", "SelfBurdenRatio") != null)
                    {
                        selfBurdenRatio = decimal.Parse(GetXmlNodeValue(node, "data", "SelfBurdenRatio"));
                        param_selfBurdenRatio = true;
                    }
                    if (GetXmlNode(node, "data", "SkinTestTypeId") != null)
                        skinTestTypeId = int.Parse(GetXmlNodeValue(node, "data", "SkinTestTypeId"));
                    if (GetXmlNode(node, "data", "Id1") != null)
                        Id1 = decimal.Parse(GetXmlNodeValue(node, "data", "Id1"));
                    if (GetXmlNode(node, "data", "Col1") != null)
                        Col1 = GetXmlNodeValue(node, "data", "Col1");
                    if (GetXmlNode(node, "data", "NetWorkingUpLoadType") != null)
                        uploadType = Convert.ToInt32(GetXmlNodeValue(node, "data", "NetWorkingUpLoadType"));
                    // Unlike the other flags, this one trims the value before the TRUE comparison.
                    // An empty value simply gives false.
                    if (GetXmlNode(node, "data", "FlagContinued") != null)
                    {
                        string val = GetXmlNodeValue(node, "data", "FlagContinued");
                        flagIsContinued = val == "1" || val.Trim().ToUpper() == "TRUE";
                    }
                    if (GetXmlNode(node, "data", "FlagStatus4") != null && GetXmlNodeValue(node, "data", "FlagStatus4") != "")
                    {
                        if (GetXmlNodeValue(node, "data", "FlagStatus4") == "1" || GetXmlNodeValue(node, "data", "FlagStatus4").ToUpper() == "TRUE")
                            flagIsStatus4 = true;
                    }
                    if (GetXmlNode(node, "data", "UsageForHerbalId") != null && GetXmlNodeValue(node, "data", "UsageForHerbalId") != "")
                        usageForHerbalId = Convert.ToInt32(GetXmlNodeValue(node, "data", "UsageForHerbalId"));
                    // This check reads InnerText directly. An empty InOrderId leaves inOrderId as
                    // "", which skips the update step.
                    if (GetXmlNode(node, "data", "InOrderId") != null && GetXmlNode(node, "data", "InOrderId").InnerText != "")
                        inOrderId = GetXmlNodeValue(node, "data", "InOrderId");
                    // With charge type 1, OrderId names a drug price record, and its DrugId is
                    // looked up. For any other type, OrderId is used as the drug id itself. For
                    // example, type 1 with OrderId 40 gives the DrugId stored on price record 40.
                    if (drugChargeType == 1)
                    {
                        DrugPrice drugPriceById = drug.GetDrugPriceById(orderId);
                        drugId = drugPriceById.DrugId;
                    }
                    else
                        drugId = orderId;

                    // The drug record supplies the charge type that classifies the order and the
                    // drug code used for the ratio lookup.
                    DrugInfo drugInfo = drug.GetDrugById(drugId);
                    if (drugInfo == null)
                        throw new Exception("获取药品信息失败！");
                    // An empty setting counts as "0". The OrderPreExec switch is read only when
                    // IsOpen is "1", and str3 is "1" only when both settings are "1". That switch
                    // later lets an added order take its pre-execution time from InsertTime.
                    string val1 = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "IsOpen");
                    string str2 = (val1 == "" ? "0" : val1);
                    string val2 = "0";
                    string str3;
                    if (str2 == "1")
                    {
                        val2 = ConfigIn.GetConfigValueForValue("OrderPreOperConfig", "OrderPreExec");
                        str3 = (val2 == "" ? "0" : val2);
                    }
                    else
                        str3 = "0";
                    // Any exception in this block rolls back the queued writes before it is passed
                    // on to the outer handler.
                    try
                    {
                        // The block applies only when IsCanCancel is exactly "0", so an empty
                        // setting turns it off. It then covers patients whose PatStatus lies
                        // strictly between 2000 and 3000.
                        string isCanCancel = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");
                        string val3 = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");
                        if (isCanCancel == "0")
                        {
                            bool flag1 = false;
                            if (patInHospital.PatStatus > 2000 && patInHospital.PatStatus < 3000)
                            {
                                // A non-empty LimitChargeClassId list limits the block to the
                                // listed charge classes, and an empty list blocks every class. For
                                // example, with "3,5", charge class 5 is blocked and class 4 is
                                // not.
                                if (val3 != "")
                                {
                                    string[] strArray = val3.Split(',');
                                    if (strArray.Length != 0)
                                    {
                                        foreach (string str4 in strArray)
                                        {
                                            // Entries are compared as written against the charge
                                            // class id text, so an entry such as " 5" with a
                                            // leading space does not match 5.
                                            if (str4 == patInHospital.ChargeClassId.ToString())
                                                flag1 = true;
                                        }
                                    }
                                }
                                else
                                    flag1 = true;
                            }
                            if (flag1)
                            {
                                // The setting only picks which of two wordings the refusal message
                                // uses. The thrown exception rolls back and becomes the failure
                                // description.
                                string val4 = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                                string str4 = val4 == "1" ? "出院" : "预约出院";
                                throw new Exception("病人已" + str4 + "，不能进行操作！");
                            }
                        }
                        // num1 is the patient's current highest order number and becomes SortNo.
                        // It goes up by one only when a new group is opened here. For example,
                        // with a maximum of 7, a new group gets 8, while an order joining a given
                        // group gets 7.
                        int num1 = docOrderDAL.SelectMaxOrderNo(PatInHosId, patInHospital.InPatId);
                        // Both ids come from the serial generator bound to this call's transfer.
                        docOrderId = createSerial.GetNewSerial("IN_ORDER_ID");
                        if (orderMainId == decimal.MinusOne)
                        {
                            orderMainId = createSerial.GetNewSerial("IN_ORDER_MAIN_ID");
                            ++num1;
                        }
                        docOrder.DocOrderId = docOrderId;
                        docOrder.HospitalId = labBll.hisDataObj.HospitalId;
                        docOrder.PatInHosId = PatInHosId;
                        docOrder.InPatId = patInHospital.InPatId;
                        docOrder.OrderMainId = orderMainId;
                        docOrder.OrderNo = orderNo;
                        docOrder.OrderId = orderId;
                        // The order class and special class both come from the drug's ChargeType,
                        // not from the XML.
                        docOrder.OrderClassId = drugInfo.ChargeType;
                        docOrder.OrderClassName = "";
                        docOrder.OrderSpecial = drugInfo.ChargeType;
                        docOrder.OrderType = orderType;
                        docOrder.OrderProp = 1;
                        docOrder.OrderSource = orderSource;
                        docOrder.OrderName = orderName;
                        docOrder.OrderText = "";
                        docOrder.OrderShow = orderName;
                        docOrder.Price = price;
                        docOrder.DrugSpecId = drugSpecId;
                        docOrder.Spec = spce;
                        docOrder.DrugChargeType = drugChargeType;
                        docOrder.Quantity = quantity;
                        docOrder.Dosage = dosage;
                        docOrder.DosageUnit = dosageUnit;
                        docOrder.UsageId = usageId;
                        docOrder.FrequencyId = frequmencyId;
                        docOrder.InsertTime = orderInsertTime;
                        docOrder.InsertTimeSys = orderTime;
                        docOrder.DurationIntervalTimespanId = -1;
                        docOrder.OrderDeptId = OrderDeptId;
                        docOrder.OrderDocId = OrderDocId;
                        // A status 1 order carries the ordering doctor and department as its first
                        // signer. Any other status leaves the first signer blank.
                        if (OrderStatus == 1)
                        {
                            docOrder.SignDeptId1 = OrderDeptId;
                            docOrder.SignDocId1 = OrderDocId;
                        }
                        else
                        {
                            docOrder.SignDeptId1 = "";
                            docOrder.SignDocId1 = "";
                        }
                        docOrder.SignDeptId2 = "";
                        docOrder.SignDocId2 = "";
                        docOrder.OrderStatus = OrderStatus;
                        docOrder.StopDeptId = "";
                        docOrder.StopDocId = "";
                        // The stop, copy and bill-sign times are filled with the order time
                        // instead of being left at their defaults.
                        docOrder.StopTime = orderTime;
                        docOrder.StopTimeSys = orderTime;
                        docOrder.StopOrderRelationId = decimal.MinusOne;
                        docOrder.BabyId = babyId;
                        docOrder.IsPrint = false;
                        docOrder.SpecialStatus = -1;
                        docOrder.SpecialType = -1;
                        docOrder.Memo = memo;
                        docOrder.Speed = speed;
                        docOrder.SpeedText = speedText;
                        docOrder.RelationOrderMainId = decimal.MinusOne;
                        docOrder.IsCopySign = false;
                        docOrder.IsCopyStop = false;
                        docOrder.IsTakemed = flagTakemed;
                        docOrder.IsContinued = flagIsContinued;
                        docOrder.IsNoncom = false;
                        docOrder.IsAdd = flagIsAdd;
                        docOrder.IsStatus1 = false;
                        docOrder.IsStatus2 = false;
                        docOrder.IsStatus3 = false;
                        docOrder.IsStatus4 = flagIsStatus4;
                        docOrder.IsStatus5 = false;
                        docOrder.Pairs = pairs;
                        docOrder.ExeDeptId = exeDeptId;
                        docOrder.BackStatus = 0;
                        docOrder.NurseSignId = "";
                        docOrder.NurseStopId = "";
                        docOrder.StStatus = stStatus;
                        // This is the sort number worked out above from the patient's highest
                        // order number.
                        docOrder.SortNo = num1;
                        docOrder.RedLineId = 1;
                        docOrder.IsInvalid = false;
                        docOrder.CopySignTime = orderTime;
                        docOrder.CopyStopTime = orderTime;
                        docOrder.PackageUnitId = packageId;
                        docOrder.PackageUnitName = packageName;
                        docOrder.Memo2 = "";
                        docOrder.Link1 = decimal.MinusOne;
                        docOrder.Link2 = -1;
                        docOrder.OrderBillSignId = "";
                        docOrder.OrderBillSignTime = orderTime;
                        docOrder.UsagesForHerbalId = usageForHerbalId;
                        docOrder.ChargeClassId = patInHospital.ChargeClassId;
                        // A ratio sent in the XML, even 100, is used as it is. Otherwise it is
                        // looked up from the admission's charge class and the drug code.
                        if (param_selfBurdenRatio)
                            docOrder.SelfBurdenRatio = selfBurdenRatio;
                        else
                            docOrder.SelfBurdenRatio = patClassBL.GetChargeClassNotNetWorkSelfBurdenRatioCure(inPats.ChargeClassId, 2, inPats.InPatId, 1, drugInfo.DrugCode.ToString());
                        docOrder.SkinTestTypeId = skinTestTypeId;
                        docOrder.SkinTest = -1;
                        docOrder.StopType = 0;
                        docOrder.FirstExeTime = 0;
                        docOrder.DrugId = drugId;
                        // The BLL shares this call's transfer and data object, so Add and
                        // UpdateInOrder join the same unit of work.
                        DocOrderBLL docOrderBll = new DocOrderBLL(labBll.transfer, labBll.hisDataObj);
                        returnbool = docOrderBll.Add(docOrder);
                        // A failed Add rolls back and returns a failure string directly, skipping
                        // the result building at the end of the method.
                        if (!returnbool)
                        {
                            labBll.transfer.LastOperationSuccess = false;
                            labBll.transfer.RollbackTran();
                            description = "写入医生医嘱表失败！";
                            return labBll.getReturnXmlStr("0", "-1", description, "");
                        }
                        else if (inOrderId != "")
                        {
                            decimal num2 = Convert.ToDecimal(inOrderId);
                            returnbool = docOrderBll.UpdateInOrder(num2, docOrder);
                            if (!returnbool)
                            {
                                labBll.transfer.LastOperationSuccess = false;
                                labBll.transfer.RollbackTran();
                                description = "更新住院正式医嘱表失败";
                                return labBll.getReturnXmlStr("0", "-1", description, "");
                            }
                        }
                        // The extension row is keyed by the new doc order id and carries the save
                        // flag, Id1, Col1 and the upload type.
                        DocOrderExtendEntity entity = new DocOrderExtendEntity();
                        entity.IsSave = flagIsSave;
                        entity.DocOrderId = docOrderId;
                        IDocOrderExtendDAL docOrderExtendDal = labBll.GetDALInstance<IDocOrderExtendDAL>(labBll.transfer);
                        entity.ExeCheckOperatorId = "";
                        entity.StopCheckOperatorId = "";
                        entity.ExeCheckTime = orderTime;
                        entity.OrderPreExeTime = orderTime;
                        entity.OrderPreStopTime = orderTime;
                        entity.StopCheckTime = orderTime;
                        entity.Id1 = Id1;
                        entity.Col1 = Col1;
                        entity.NetWorkingUpLoadType = uploadType;
                        // Orders of type 1 get a pre-stop time 50 years ahead, and all other types
                        // get one day ahead. For example, an order at 08:00 of another type
                        // pre-stops at 08:00 the next day.
                        if (docOrder.OrderType == 1)
                        {
                            entity.OrderPreExeTime = orderTime;
                            entity.OrderPreStopTime = orderTime.AddYears(50);
                        }
                        else
                        {
                            entity.OrderPreExeTime = orderTime;
                            entity.OrderPreStopTime = orderTime.AddDays(1.0);
                        }
                        // When the pre-execution switch is on and the order is marked as added,
                        // pre-execution starts at the InsertTime sent by the client. Only type 2
                        // also moves its pre-stop to one day after that time. Type 1 keeps the
                        // 50-year stop set above.
                        if (str3 == "1" && docOrder.IsAdd)
                        {
                            entity.OrderPreExeTime = docOrder.InsertTime;
                            if (docOrder.OrderType == 2)
                                entity.OrderPreStopTime = docOrder.InsertTime.AddDays(1.0);
                        }
                        // A failed extension insert undoes the order row as well, because both
                        // writes sit in the same transfer.
                        returnbool = docOrderExtendDal.InsertDocOrderExtend(entity);
                        if (!returnbool)
                        {
                            labBll.transfer.LastOperationSuccess = false;
                            labBll.transfer.RollbackTran();
                            description = "写入医生医嘱扩展表失败！";
                            return labBll.getReturnXmlStr("0", "-1", description, "");
                        }
                        else
                        {
                            // Only status 1 orders can raise a prompt. Message records of class 1
                            // are looked up with the content key PatInHosId + "_18", and a new one
                            // is added only when the lookup returns no rows. This keeps a repeated
                            // order from adding a second prompt while a matching record exists.
                            if (OrderStatus == 1)
                            {
                                FaceMessage faceMessage = new FaceMessage(labBll.hisDataObj);
                                DataSet st = faceMessage.GetMessageRecordByMessgeClassID(1, "'1','2'", string.Empty, string.Empty, PatInHosId.ToString() + "_18", "0", "0");
                                if (st == null || st.Tables[0] == null || st.Tables[0].Rows.Count <= 0)
                                {
                                    InPatsBL inPatsBl = new InPatsBL(labBll.hisDataObj);
                                    // The patient is read again here to get the ward and bed for
                                    // the message.
                                    PatInHospital patInHospital1 = inPatsBl.GetPatInHospital(PatInHosId);
                                    FaceWardsComm faceWardsComm = new FaceWardsComm(labBll.hisDataObj);
                                    Bed bedInfoById = faceWardsComm.GetBedInfoById(patInHospital1.BedId);
                                    string str4 = "";
                                    // When no bed is found, the message shows a fixed fallback
                                    // text in place of the bed number.
                                    if (bedInfoById != null)
                                        str4 = bedInfoById.BedNo.ToString();
                                    else
                                        str4 = "无";
                                    MessageRecord messageRecord = new MessageRecord();
                                    messageRecord.CreateTime = labBll.hisDataObj.DateTimeNow;
                                    // The message is sent to the patient's ward department. It
                                    // reuses the same "_18" content key, so the lookup above finds
                                    // it on the next order.
                                    messageRecord.DeptId = patInHospital1.PatWardId;
                                    messageRecord.MessageClassId = 1;
                                    messageRecord.MessageContent = "[" + str4 + "]床病人[" + inPatsBl.GetInPatNameByHosId(PatInHosId) + "]有新的医嘱!";
                                    messageRecord.MessageContentIdVarchar = PatInHosId.ToString() + "_18";
                                    messageRecord.MessageStatus = "1";
                                    messageRecord.MessageTitle = "医嘱校对提示";
                                    messageRecord.MessageToType = 100;
                                    messageRecord.Reader = "";
                                    messageRecord.ReadTime = labBll.hisDataObj.DateTimeNow;
                                    messageRecord.SourceDept = labBll.hisDataObj.DeptId;
                                    messageRecord.SourceUser = labBll.hisDataObj.UserSysId;
                                    messageRecord.UserSysId = "";
                                    faceMessage.AddMessageRecord(messageRecord);
                                }
                            }
                            // Queued writes are committed only here, after every write has
                            // succeeded.
                            labBll.transfer.ExecuteAll();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Marking the last operation failed and rolling back comes before the
                        // rethrow, so nothing queued in this call survives an exception.
                        labBll.transfer.LastOperationSuccess = false;
                        labBll.transfer.RollbackTran();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the description and is logged. The method then
                // goes on to build the failure result rather than throwing.
                description = ex.Message;
                ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>DrugInDocOrder");
            }
            // Success depends only on the description being empty. The early returns after failed
            // writes never reach this point.
            returnVal = description == "" ? "1" : "0";
            if (description == "")
            {
                StringBuilder sb = new StringBuilder();
                // A success message looks like "[{OrderMainId:1001,DocOrderId:5002}]" for main id
                // 1001 and doc order id 5002. A failure message puts -1 in both places.
                sb.Append("[{OrderMainId:").Append(orderMainId.ToString());
                sb.Append(",DocOrderId:").Append(docOrderId.ToString()).Append("}]");
                messgeStr = sb.ToString();
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("[{OrderMainId:").Append("-1,DocOrderId:").Append("-1}]");
                messgeStr = sb.ToString();
            }
            // The final argument repeats the order main id on success, or "-1" on failure.
            string returnBolHints = description == "" ? orderMainId.ToString() : "-1";
            return labBll.getReturnXmlStr(returnVal, messgeStr, description, returnBolHints);
        }
    }
}
