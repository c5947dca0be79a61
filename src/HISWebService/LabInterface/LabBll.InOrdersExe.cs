/*
 * Bills and executes a patient's inpatient lab and exam orders inside one database transaction,
 * and reports the outcome as an XML reply. It checks the staff account, reads optional switches
 * from the InValue XML, loads the patient and may reject patients in certain discharge states.
 * With IsExec 2 it only flags the orders' existing bill records as executed. Otherwise it narrows
 * the order list, may swap charge items, checks the prepaid balance, may change the executing
 * department and removes repeated child items of combined charges. It then creates or flags bill
 * records, dispenses drugs for orders the nurse station runs itself, and writes status, tracking
 * and pre-execution plans. All writes go through the shared transfer object and are committed by a
 * single ExecuteAll; failures roll back and return Result 0 with a message.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZYHISModel;
using ZYHISDAL;
using ZYHISDAL.Order;
using ZYHISDAL.COMM;
using ZYHISBLLComm;
using ZYUtilTools;
using ZYHISBLLComm.Order;
using System.Web;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// 实验室接口
    /// </summary>
    public partial class LabBll : AbstractBLL
    {
        /// <summary>
        /// 检验管理 - 检验检查 - 划价
        /// </summary>
        /// <param name="PatInHosId">住院病人登记表ID</param>
        /// <param name="InOrderIdStr">正式医嘱表ID字符串，以逗号隔开</param>
        /// <param name="UserSysId">系统账号ID</param>
        /// <param name="InValue">其他参数，XML格式</param>
        /// <returns>返回值，XML格式</returns>
        public string LabInOrdersExe( decimal PatInHosId, string InOrderIdStr, string UserSysId, string InValue)
        {
            // The final replies recompute this flag from ReturnErrorMsg, so an empty message means
            // "1". Early failure returns pass a literal "0" instead.
            string ReturnResult = "0";//是否成功
            string ReturnErrorMsg = "";//错误信息
            // Holds the detail XML built from bill records. It is filled only when IsReturnDetail
            // is "1", and it stays empty on the early failure returns.
            string InOrderIdListDetail = "";//收费成功记录明细
            // These defaults apply when InValue omits the node. If the node is present but empty,
            // the value becomes "", and the later == "1" tests then treat the switch as off.
            string IsLimitPrepay = "1";//限制病人预交金余额
            string IsReturnDetail = "1";//费用执行成功的详细内容
            string ExeDeptId = "";//执行科室ID
            // 2 selects the shortcut that only flags existing bills. 0 writes newly created bills
            // with FlagExec 0, but only in the IsAddInBillRecord "0" branch. Any other value,
            // including the default 1, runs the normal path.
            int IsExec = 1;//是否去执行

            try
            {
                /********************************
         一、传入参数说明
            PatInHosId：住院病人登记表ID
            InOrderIdStr:正式医嘱表ID字符串，以逗号隔开
            UserSysId:系统账号ID
            InValue:其他参数
                IsLimitPrepay：（非必传）限制病人预交金余额：1-开启（默认），0-不限制
                IsReturnDetail：（非必传）费用执行成功的详细内容：1-需要（默认）、0-不需要
                ExeDeptId：（非必传）执行科室ID
                IsExec：（非必传）是否去执行：0-已执行，1-待执行
                OrderIdVSChargeId：（非必传）医嘱和计价的对应关系
                InOrderQuantity:（非必传）发药时，医嘱和对应的药物数量字符串，例如：1,4,5_2;13,2,5_1

         二、返回值说明
                Result:返回值：1-成功，0--失败
                ErrorMsg:返回的错误信息，当返回值<=0时，有意义
        ********************************/
           
                //创建HIS公用数据类
                bool IsSuccess = false;
                // hisDataObj is kept on the instance and created only once. The user, department
                // and hospital are overwritten on every call, so values from a previous call do
                // not carry over.
                if (hisDataObj == null)
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.UserSysId = UserSysId;

                // No transaction exists yet. A missing or invalid account throws straight to the
                // outer handler, which logs the error and replies with Result 0.
                SystemUser userSysObj = GetSysUser(UserSysId);
                if (userSysObj == null)
                    throw new System.Exception("获取工作人员系统账号信息模型失败！");
                if (userSysObj.IsInvalid == true)
                    throw new System.Exception("工作人员系统账号信息已经作废！");
                // The department set here is later compared with each order's ExeDeptId to find
                // orders the caller's own department runs, which are dispensed rather than billed
                // directly.
                hisDataObj.DeptId = userSysObj.DeptId;
                hisDataObj.HospitalId = userSysObj.HospitalId;

                string OrderIdVSChargeId = "";
                string InOrderQuantity = "";
                //解析InValue
                if (!String.IsNullOrEmpty(InValue))
                {
                    // LoadXml throws on malformed input, and the outer handler turns that into an
                    // error reply. Every switch is read from under a "data" node.
                    XmlDocument confingPath = new XmlDocument();
                    confingPath.LoadXml(InValue);
                    // The first three switches accept an empty node value. IsExec,
                    // OrderIdVSChargeId and InOrderQuantity are only taken when non-empty.
                    if (GetXmlNode(confingPath, "data", "IsLimitPrepay") != null)
                        IsLimitPrepay = GetXmlNodeValue(confingPath, "data", "IsLimitPrepay");

                    if (GetXmlNode(confingPath, "data", "IsReturnDetail") != null)
                        IsReturnDetail = GetXmlNodeValue(confingPath, "data", "IsReturnDetail");

                    if (GetXmlNode(confingPath, "data", "ExeDeptId") != null)
                        ExeDeptId = GetXmlNodeValue(confingPath, "data", "ExeDeptId");

                    // A non-numeric IsExec makes Convert.ToInt32 throw, which ends the call with
                    // Result 0 and the conversion message.
                    if (GetXmlNode(confingPath, "data", "IsExec") != null && GetXmlNodeValue(confingPath, "data", "IsExec") != "")
                        IsExec = Convert.ToInt32(GetXmlNodeValue(confingPath, "data", "IsExec"));

                    // Parsed later as comma-separated orderId_chargeId pairs. For example,
                    // "101_55,102_60" asks that order 101 use charge 55 and order 102 use charge
                    // 60.
                    if (GetXmlNode(confingPath, "data", "OrderIdVSChargeId") != null && GetXmlNodeValue(confingPath, "data", "OrderIdVSChargeId") != "")
                        OrderIdVSChargeId = GetXmlNodeValue(confingPath, "data", "OrderIdVSChargeId");

                    // Each entry produced from this string is later split on '_': the first part
                    // is the order id and the second is the quantity to bill now. An entry without
                    // '_' throws inside the transaction and is rolled back.
                    if (GetXmlNode(confingPath, "data", "InOrderQuantity") != null && GetXmlNodeValue(confingPath, "data", "InOrderQuantity") != "")
                        InOrderQuantity = GetXmlNodeValue(confingPath, "data", "InOrderQuantity");
                }
                // A fresh Transfer is created for each call and handed to every DAL and BLL helper
                // below. Their writes therefore stay pending until ExecuteAll, and RollbackTran
                // discards them together.
                transfer = new Transfer();
                try
                {
                    #region 停开项目参数修改的逻辑
                    // Helpers built with transfer share the same transaction. InPatsBL is built
                    // only from hisDataObj.
                    IOrderTrackDAL ITrackDAL = GetDALInstance<IOrderTrackDAL>(transfer);
                    AbstractOrderExecBL abOrderExecBLL = OrderClassFactoryBL.GetInstanceOfAbstractOrderExecBL(transfer, hisDataObj);
                    FaceChargeComm FaceChargeCommBLL = new FaceChargeComm(transfer, hisDataObj);
                    FaceDept FaceDeptBLL = new FaceDept(transfer, hisDataObj);
                    IInOrderDAL IInOrderDAO = GetDALInstance<IInOrderDAL>(transfer);
                    FaceLimitCharge FaceLimitChargeBLL = new FaceLimitCharge(transfer, hisDataObj);
                    IDepartmentDAL DpmDAL = GetDALInstance<IDepartmentDAL>(transfer);
                    InPatsBL inPatBllObj = new InPatsBL(hisDataObj);
                    FacePatComm facePatCommDal = new FacePatComm(transfer, hisDataObj);
                    PatInHospital patInHosObj = null;//病人信息
                    // A blank setting counts as "0". The value selects the patient lookup, filters
                    // the id query and chooses between the two billing branches further down.
                    string isAddInBillRecord = ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting",
                        "IsAddInBillRecord") == "" ? "0" : ConfigHsz.GetConfigValueForValue("ExecDrugOrderSetting", "IsAddInBillRecord");
                    if (isAddInBillRecord == "1")
                    {
                        patInHosObj = inPatBllObj.GetAllHosPatByHosId(PatInHosId);
                    }
                    else
                    {
                        patInHosObj = inPatBllObj.GetPatInHospital(PatInHosId);
                    }
                    // Any exception from here on reaches the inner catch, which rolls back the
                    // transfer before rethrowing.
                    if (patInHosObj == null)
                        throw new System.Exception("获取病人信息失败！");

                    // InOrderIdStrPar is later replaced by the ids returned from
                    // SelectInOrderIdList. From that point it can hold fewer ids than the caller
                    // passed.
                    string InOrderIdStrPar = InOrderIdStr;//写一个副本传入
                    if (string.IsNullOrEmpty(InOrderIdStrPar))
                        throw new System.Exception("正式医嘱表编号不能为空！");

                    #endregion
                    #region  预出院病人、出院病人或医嘱撤销病人不允许计费的修改逻辑
                    // The patient is rejected only when IsCanCancel is "0", PatStatus lies
                    // strictly between 2000 and 3000, and either no class list is configured or
                    // the patient's charge class is in the list. For example, with list "3,7" and
                    // class 7 the call throws; with class 5 it continues; status 3000 never
                    // matches.
                    string PatPrepayCheck = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "IsCanCancel");//预出院病人医嘱撤销是否需要计费
                    string LimitChargeClassId = ConfigHsz.GetConfigValueForValue("PreOutHosCancelDrugFree", "LimitChargeClassId");//预出院或者出院病人医嘱撤销的伙食单位
                    if (PatPrepayCheck == "0")
                    {
                        bool IsCheck = false;
                        if (patInHosObj.PatStatus > 2000 && patInHosObj.PatStatus < 3000)
                        {
                            if (LimitChargeClassId != "")
                            {
                                string[] LimitChargeClassIds = LimitChargeClassId.Split(',');
                                if (LimitChargeClassIds.Length > 0)
                                {
                                    foreach (string IdId in LimitChargeClassIds)
                                    {
                                        // This is an exact string comparison with
                                        // ChargeClassId.ToString(), so a configured entry of " 7"
                                        // would not match class 7.
                                        if (IdId == patInHosObj.ChargeClassId.ToString())
                                        {
                                            IsCheck = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                IsCheck = true;
                            }

                        }
                        if (IsCheck)
                        {
                            // This setting only chooses the wording of the error message; the
                            // rejection happens either way.
                            string ReqOutHospitalText = ConfigHsz.GetConfigValueForValue("ReqOutHospitalProcessSetting", "IsChangeReqOutHospitalText");
                            string OutHos = ReqOutHospitalText == "1" ? "出院" : "预约出院";
                            throw new System.Exception("病人已" + OutHos + "，不能进行操作！");
                        }
                    }
                    #endregion

                    AbstractInOrderBL AbInOrderBLL = OrderClassFactoryBL.GetInstanceOfAbstractInOrderBL(transfer, hisDataObj);

                    //将医嘱ID对应的计价ID信息解析给了数据,传到后面使用
                    List<string> inOrderIdAfterList = new List<string>();
                    // On the quantity path, the requested quantities are checked against what is
                    // already billed, and the orders are then moved to status 3 before any billing
                    // happens.
                    if (InOrderQuantity != "")
                    {
                        ////解析字符串
                        inOrderIdAfterList = StringHelper.GetListFromStrJoin(InOrderQuantity, ',').ToList();

                        #region 先判断是否超额计费
                        // For each entry, the quantity already billed plus the requested quantity
                        // must not exceed the ordered quantity. For example, ORDER_QUANTITY 5 with
                        // BILL_QUANTITY 3 allows a request of 2 but rejects 3 (3+3=6>5). Orders
                        // with no row in the result are not checked, and an empty result skips the
                        // whole check.
                        DataSet dsBill = FaceChargeCommBLL.GetInBillQuantityByInOrderId(PatInHosId, InOrderIdStrPar);
                        if (dsBill != null && dsBill.Tables.Count > 0 && dsBill.Tables[0].Rows.Count > 0)
                        {
                            foreach (string InOrderID in inOrderIdAfterList)
                            {
                                decimal inOrderId = Convert.ToDecimal(InOrderID.Split('_')[0]);
                                decimal BillQuantity = Convert.ToDecimal(InOrderID.Split('_')[1]);
                                DataRow[] drBillArray = dsBill.Tables[0].Select("IN_ORDER_ID=" + inOrderId);
                                if (drBillArray.Length > 0)
                                {
                                    decimal OrderQuantity = Convert.ToDecimal(drBillArray[0]["ORDER_QUANTITY"]);
                                    decimal BillQuantityNew = Convert.ToDecimal(drBillArray[0]["BILL_QUANTITY"]);
                                    if (BillQuantityNew + BillQuantity > OrderQuantity)
                                    {
                                        throw new System.Exception("总计费数量不能超过医嘱的数量");
                                    }
                                }
                            }

                        }
                        #endregion
                        //发药
                        IsSuccess = AbInOrderBLL.ModiInOrderStatusForNurseExec(PatInHosId, InOrderIdStrPar,
                            3, -1, -1, 0, ""); //更新医嘱的状态，为发药
                    }

                    #region 医排的处理逻辑修改
                    // The IsExec 2 shortcut runs before the id filtering and the prepay check, so
                    // it works on the caller's full id list and creates no bills. It commits or
                    // rolls back on its own and returns; on the quantity path, the status-3 update
                    // above is part of the same transaction.
                    if (IsExec == 2)
                    {
                        IList<InOrder> InOrderList = AbInOrderBLL.GetInOrderList(PatInHosId, InOrderIdStrPar);
                        IList<decimal> inBillRecordIDList = new List<decimal>();
                        IList<InBillRecord> inBillRecordInfoList = new List<InBillRecord>();
                        // Receives the comma-joined ids of every bill record found for the orders.
                        // Those ids are then flagged executed in one call.
                        string IsAccount = ""; //防止多次调用该方法导致记账
                        FaceChargeComm FaceChargeCommBLLNew = new FaceChargeComm(transfer, hisDataObj);
                        InOrderBL GetInOrderBLL = new InOrderBL(hisDataObj);
                        //查找出此医嘱对应的已经计费的记录
                        foreach (InOrder item in InOrderList)
                        {
                            //查找费用信息
                            DataSet InBillRecordDS = FaceChargeCommBLLNew.GetInBillRecordByOrderId(item.PatInHosId, item.InOrderId);
                            // Each row contributes its IN_BILL_ID to the flag update, plus a full
                            // record loaded by that id, which is used only for the detail reply.
                            if (InBillRecordDS != null && InBillRecordDS.Tables[0].Rows.Count > 0)
                            {
                                for (int i = 0; i < InBillRecordDS.Tables[0].Rows.Count; i++)
                                {
                                    inBillRecordIDList.Add(Convert.ToDecimal(InBillRecordDS.Tables[0].Rows[i]["IN_BILL_ID"]));
                                    InBillRecord inBillRecordInfo = FaceChargeCommBLLNew.getInBillRecordById(Convert.ToDecimal(InBillRecordDS.Tables[0].Rows[i]["IN_BILL_ID"]));
                                    inBillRecordInfoList.Add(inBillRecordInfo);
                                }
                            }
                        }
                        // When no bill is found, nothing is flagged and the message stays empty.
                        // The call then still commits and returns Result 1 with empty detail.
                        if (inBillRecordIDList != null && inBillRecordIDList.Count > 0)
                        {
                            IsAccount = StringHelper.GetStrJoinFromList(inBillRecordIDList, ",");
                            bool IsSuccessNew = GetInOrderBLL.ModifyInBillRecordFlagExecForExecNetWorkOrder(IsAccount, 1);//对已经计费的医嘱执行记账
                            if (!IsSuccessNew)
                            {
                                // A failed flag update does not throw. Setting the message makes
                                // the code below roll back and return Result 0, and the detail
                                // built just after is still included in the reply.
                                ReturnErrorMsg = "更新费用执行标志失败！";
                            }
                            if (IsReturnDetail == "1")
                            {
                                InOrderIdListDetail = getDetailsRoot(inBillRecordInfoList);
                            }
                        }
                        ReturnResult = ReturnErrorMsg == "" ? "1" : "0";
                        if (ReturnErrorMsg == "")
                        {
                            transfer.ExecuteAll();//提交事务
                        }
                        else
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();//回滚
                        }

                        return getReturnXmlStrDetail(ReturnResult, "", ReturnErrorMsg, InOrderIdListDetail);
                    }
                    #endregion

                    //先获取这些医嘱信息
                    IList<decimal> listInOrderOld = new List<decimal>();
                    // Only ids returned by this query stay in InOrderIdStrPar and listInOrderOld;
                    // the others are dropped silently. If none remain, the "no unbilled items"
                    // message is thrown.
                    listInOrderOld = IInOrderDAO.SelectInOrderIdList(InOrderIdStrPar, isAddInBillRecord); //查询当前医嘱的医嘱ID信息

                    InOrderIdStrPar = StringHelper.GetStrJoinFromList(listInOrderOld, ",");
                    if (listInOrderOld.Count == 0 || InOrderIdStrPar == "")
                        throw new System.Exception("不存在未计费项目！");

                    // The bed and name text is used only to prefix error messages for the patient.
                    string InBedInfo = facePatCommDal.GetInPatBedNoAndNameByHosId(PatInHosId);
                    // The order list is reloaded after every database change to the orders, so the
                    // in-memory objects match what was just written.
                    IList<InOrder> inOrderList = AbInOrderBLL.GetInOrderListWithLock(PatInHosId, InOrderIdStrPar); //获取医嘱信息

                    IChargePriceDAL chrPriceDAL = GetDALInstance<IChargePriceDAL>(transfer);

                    //根据医嘱ID对应的计价ID，查询原来的计价ID
                    if (OrderIdVSChargeId != "")
                    {
                        // Collects the new charge ids from every pair. For "101_55,102_60" the
                        // string becomes "55,60" once the trailing comma is removed.
                        string[] OrderIdVSChargeIdArr = OrderIdVSChargeId.Split(',');
                        string ChargeIds = "";
                        for (int i = 0; i < OrderIdVSChargeIdArr.Length; i++)
                        {
                            ChargeIds += OrderIdVSChargeIdArr[i].Split('_')[1] + ",";
                        }
                        ChargeIds = ChargeIds.Substring(0, ChargeIds.Length - 1);

                        IList<ChargePrice> cPriceList = chrPriceDAL.SelectChargePriceList(ChargeIds);  //根据原来的计价查询医嘱的规格和序列号

                        //先检测原来的计价是否被停用了
                        foreach (ChargePrice cp in cPriceList)
                        {
                            if (cp.IsInvalid)
                            {
                                // The messages accumulate, so the single throw below names every
                                // stopped item at once.
                                ReturnErrorMsg += "项目[" + cp.ChargeName + "] 已经停止使用，请更换新的项目\n ";
                            }
                        }
                        if (ReturnErrorMsg != "")
                        {
                            throw new System.Exception(ReturnErrorMsg);
                        }

                        for (int i = 0; i < OrderIdVSChargeIdArr.Length; i++)
                        {
                            decimal inOrderId = Convert.ToDecimal(OrderIdVSChargeIdArr[i].Split('_')[0]);
                            decimal newChargeId = Convert.ToDecimal(OrderIdVSChargeIdArr[i].Split('_')[1]);

                            // First() throws InvalidOperationException if a pair names an order
                            // that is not in inOrderList, for example one dropped by the filtering
                            // query. The inner catch then rolls back.
                            decimal oldChargeId = inOrderList.Where(o => o.InOrderId == inOrderId).ToList().First().ChargePrice;  //医嘱的原始计价Id
                            // Only orders whose charge actually changes are updated. Continuing
                            // the example, if order 101 already uses charge 55 it is skipped, and
                            // order 102 moving from charge 48 to charge 60 gets the name, spec,
                            // type and price of charge 60.
                            if (oldChargeId != newChargeId)//如果新旧两个不相等，需要修改医嘱的计价
                            {
                                string chargeName = cPriceList.Where(o => o.ChargeId == newChargeId).ToList().First().ChargeName;
                                string Spec = cPriceList.Where(o => o.ChargeId == newChargeId).ToList().First().Spec;
                                int ChargeType = cPriceList.Where(o => o.ChargeId == newChargeId).ToList().First().ChargeType;
                                decimal Price = cPriceList.Where(o => o.ChargeId == newChargeId).ToList().First().Price;  //原因计价的价格

                                //更新计价，计价名称，计价规格，计价类别，计价价格
                                bool isSuccess = AbInOrderBLL.UpdateInordersChargePriceByInorderId(inOrderId, newChargeId, chargeName, Spec, Price, ChargeType, oldChargeId);
                                if (!isSuccess)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();//回滚
                                    ReturnErrorMsg = "回更计价信息失败！";
                                    return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                                }
                            }
                        }

                    }
                    // The reload makes the later balance, price and quantity steps see the charge
                    // data just written.
                    if (OrderIdVSChargeId != "")
                    {
                        //重新获取医嘱信息
                        inOrderList = AbInOrderBLL.GetInOrderListWithLock(PatInHosId, InOrderIdStrPar); //获取医嘱信息
                    }

                    // A non-empty result means at least one order is in a cancelled state, and the
                    // whole call is then aborted.
                    string errorInfo = AbInOrderBLL.CheckCureOrderIsInvalid(inOrderList, "0");//检验医嘱是否处于撤销状态，先加这个验证
                    if (errorInfo != "")
                        throw new System.Exception("患者 " + InBedInfo + " " + errorInfo);

                    #region 需要进行费用检测
                    // The balance check runs only when IsLimitPrepay is "1" and PatInStatus is 1.
                    // AddInOrderPrice stays 0 unless InOrderQuantity was given.
                    if (IsLimitPrepay == "1" && patInHosObj.PatInStatus == 1)
                    {
                        decimal AddInOrderPrice; //这次增加的医嘱价格
                        AddInOrderPrice = 0;

                        //非停开项目限制
                        if (InOrderQuantity != "")
                        {
                            string IsLimitByNetWorkingSelfBurdenRatio = ConfigContent.GetConfigValue("InChargeLimitByNetWorkingSelfBurdenRatio");
                            foreach (string InOrderID in inOrderIdAfterList)
                            {
                                decimal inOrderId = Convert.ToDecimal(InOrderID.Split('_')[0]);
                                decimal BillQuantity = Convert.ToDecimal(InOrderID.Split('_')[1]);
                                InOrder inOrderInfo = inOrderList.Where(o => o.InOrderId == inOrderId).First();
                                if (IsLimitByNetWorkingSelfBurdenRatio == "1")
                                {
                                    // This uses GetQuantity before it is overwritten with the
                                    // billed quantity further down, so the order of these steps
                                    // matters. For example, GetQuantity 10, BillQuantity 4, Price
                                    // 2.5 and DispenseTimes 1 give 15; with SelfBurdenRatio 20 the
                                    // result is 3.
                                    AddInOrderPrice += (inOrderInfo.GetQuantity - BillQuantity) * inOrderInfo.Price * (inOrderInfo.SelfBurdenRatio / 100) * inOrderInfo.DispenseTimes;//这次增加医嘱的总价格
                                }
                                else
                                {
                                    AddInOrderPrice += (inOrderInfo.GetQuantity - BillQuantity) * inOrderInfo.Price * inOrderInfo.DispenseTimes;//这次增加医嘱的总价格
                                }
                            }
                        }
                        ParamPatCharge ppCharge = new ParamPatCharge();
                        ppCharge.PatInHosId = PatInHosId;
                        ppCharge.InOrderIdList = listInOrderOld;
                        ppCharge.OrderProperty = OrderPropertyEnum.AdviceClinical;
                        ppCharge.IsOnlyLimitChargeThisTime = true;
                        string errorPriceInfo = "";
                        // When the balance is short, an execution-failure track of type 1 is added
                        // for the orders and the call throws. PatPreferentialType "5" throws the
                        // detailed balance text, and any other value throws the generic shortage
                        // message.
                        if (!FaceLimitChargeBLL.CheckInPatPrepayLeftForClinical(ppCharge, ref errorPriceInfo, AddInOrderPrice))
                        {
                            string patPreferentialType = ConfigContent.GetConfigValue("PatPreferentialType");
                            if (patPreferentialType == "5")
                            {
                                AbInOrderBLL.AddOrderExeFailTrack(inOrderList, 1);
                                throw new System.Exception(errorPriceInfo);
                            }
                            AbInOrderBLL.AddOrderExeFailTrack(inOrderList, 1);
                            throw new System.Exception("患者 " + InBedInfo + " 费用不足，不能执行项目！");
                        }
                    }
                    #endregion

                    //医技执行
                    IList<InBillRecord> IList_inBillRecord = new List<InBillRecord>();//用于发药的费用列表
                    // Collects ids of OrderProp 1 orders run by the caller's own department. These
                    // are dispensed instead of billed directly, and the list is filled only in the
                    // IsAddInBillRecord "0" branch.
                    string inOrderIdStrNoExec = "";//护士站的执行的收费项目将执行标志设置为0；不执行计价项目

                    Department inOrderOldExedepartment = new Department();
                    Department inOrderNewExedepartment = new Department();

                    #region 修改执行科室
                    // Orders whose department differs from ExeDeptId are updated in one call and
                    // then reloaded. Each changed order then gets a type-98 track entry recording
                    // the old and new department names. For example, orders 11 (dept 5) and 12
                    // (dept 8) with ExeDeptId "8" give updateIds "11" and oldIds "5".
                    if (ExeDeptId != "")
                    {
                        string updateIds = "";
                        string oldIds = "";
                        foreach (InOrder item in inOrderList)
                        {
                            if (item.ExeDeptId != ExeDeptId)
                            {
                                updateIds += item.InOrderId.ToString() + ",";
                                oldIds += item.ExeDeptId + ",";
                            }
                        }
                        // This helper is used here only to test whether any id was collected. The
                        // trailing comma is cut only after the test passes.
                        if (StringHelper.GetStrJoinSingleQuotesFromStr(updateIds, ',') != "")
                        {
                            updateIds = updateIds.Substring(0, updateIds.Length - 1);
                            IsSuccess = AbInOrderBLL.UpdateInOrderExeDeptByInOrderId(updateIds, ExeDeptId);
                            if (!IsSuccess)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();//回滚
                                ReturnErrorMsg = "更新执行科室失败！";
                                return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                            }
                            //重新获取医嘱信息
                            inOrderList = AbInOrderBLL.GetInOrderListWithLock(PatInHosId, InOrderIdStrPar); //获取医嘱信息

                            oldIds = oldIds.Substring(0, oldIds.Length - 1);
                            string[] oldIdsArray = oldIds.Split(',');
                            string[] updateIdsArray = updateIds.Split(',');
                            // oldIds and updateIds are built in the same loop order, so index i
                            // pairs each order with its previous department.
                            for (int i = 0; i < updateIdsArray.Length; i++)
                            {
                                inOrderOldExedepartment = DpmDAL.SelectDepartmentById(oldIdsArray[i], true);
                                inOrderNewExedepartment = DpmDAL.SelectDepartmentById(ExeDeptId, true);
                                //添加医嘱跟踪记录
                                IsSuccess = ITrackDAL.InsertOrderTrackByInOrderIdStr(updateIdsArray[i], 98, "由[" + inOrderOldExedepartment.DeptName + "]修改为[" + inOrderNewExedepartment.DeptName + "]");
                                if (!IsSuccess)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();//回滚
                                    ReturnErrorMsg = "写入医嘱跟踪记录失败！";
                                    return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                                }
                            }
                        }
                    }
                    #endregion

                    #region 医技执行不能执行同一个收费项目的子项目收费
                    // Among OrderProp 2 orders whose charge IsSuper, each child item is billed
                    // only once across all the orders. A later order skips any child already
                    // taken, and its Price becomes the sum of ChildPrice times ChildAmount over
                    // the children it keeps. For example, if order A keeps X (3×1) and Y (2×2),
                    // its Price is 7; if order B has Y and Z (5×1), it keeps only Z, so its Price
                    // is 5.
                    string isCheckChargeGroup = ConfigHsz.GetConfigValueForValue("InterfaceChargeConfig", "IsCheckSameChildItemForBill");
                    if (isCheckChargeGroup == "1")
                    {
                        // Any error in this block, including a bad number in the type setting, is
                        // rolled back and returned as a message with a fixed prefix instead of
                        // being rethrown.
                        try
                        {
                            string checkChargeType = ConfigHsz.GetConfigValueForValue("InterfaceChargeConfig", "CheckSameChildChargeType");
                            IChargeGroupDAL chargeGroupDAL = GetDALInstance<IChargeGroupDAL>();
                            IList<decimal> childIDList = new List<decimal>();
                            //整理医嘱表
                            foreach (InOrder inOrderItem in inOrderList)
                            {
                                if (inOrderItem.OrderProp == 2)//计价项目
                                {
                                    ChargePrice cpInfo = chrPriceDAL.SelectChargePriceById(inOrderItem.ChargePrice);
                                    if (cpInfo != null && cpInfo.IsSuper == true)//判断计价是不是组合收费
                                    {
                                        if (checkChargeType != "")
                                        {
                                            int Isgo = 0;
                                            // The setting lists charge types and inclusive "a-b"
                                            // ranges. For example, "10-19,25" checks types 12 and
                                            // 25 but skips type 20, whose order keeps its charge
                                            // and price unchanged.
                                            string[] chargeTypes = checkChargeType.Split(',');
                                            foreach (string check in chargeTypes)
                                            {
                                                if (check.IndexOf('-') > -1)
                                                {
                                                    if (cpInfo.ChargeType >= Convert.ToInt32(check.Split('-')[0]) && cpInfo.ChargeType <= Convert.ToInt32(check.Split('-')[1]))
                                                    {
                                                        Isgo++;
                                                    }
                                                }
                                                else
                                                {
                                                    if (Convert.ToInt32(check) == cpInfo.ChargeType)
                                                    {
                                                        Isgo++;
                                                    }
                                                }
                                            }
                                            if (Isgo == 0)
                                            {
                                                continue;
                                            }
                                        }
                                        decimal TotalFooePrice = 0;
                                        IList<ChargeGroup> childGroupList = chargeGroupDAL.SelectChargeGroupListByChargePriceId(inOrderItem.ChargePrice);
                                        if (childGroupList != null && childGroupList.Count > 0)
                                        {
                                            foreach (ChargeGroup childItem in childGroupList)
                                            {
                                                if (!childIDList.Contains(childItem.ChildPriceId))
                                                {
                                                    childIDList.Add(childItem.ChildPriceId);
                                                    inOrderItem.BillChildChargeIdList.Add(childItem.ChildPriceId);
                                                    TotalFooePrice += childItem.ChildPrice * childItem.ChildAmount;
                                                }
                                            }
                                            // An order that keeps none of its children, because
                                            // earlier orders took them all, is marked IsChangeItem
                                            // "1" and left with Price 0.
                                            if (childIDList != null && childIDList.Count > 0 && inOrderItem.BillChildChargeIdList != null && inOrderItem.BillChildChargeIdList.Count <= 0)
                                            {
                                                inOrderItem.IsChangeItem = "1";
                                            }
                                            inOrderItem.Price = TotalFooePrice;
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();//回滚
                            ReturnErrorMsg = "检测计价项目中是否有重复的子项目时失败！" + ex.Message;
                            return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                        }
                    }

                    #endregion

                    #region 需要改变对应的医嘱的数量
                    //对医嘱进行修改数量的操作，这部分代码要放在修改价格的代码之后，防止医嘱对象被初始化
                    if (InOrderQuantity != "")
                    {
                        foreach (string InOrderID in inOrderIdAfterList)
                        {
                            decimal inOrderId = Convert.ToDecimal(InOrderID.Split('_')[0]);
                            decimal BillQuantity = Convert.ToDecimal(InOrderID.Split('_')[1]);

                            inOrderList.Where(o => o.InOrderId == inOrderId).First().GetQuantity = BillQuantity;
                        }
                    }
                    #endregion

                    // In this branch, orders run by the caller's own department with OrderProp 1
                    // are set aside for dispensing, and all other orders get new bill records.
                    // When IsExec is 0, those records are stored with FlagExec 0.
                    if (isAddInBillRecord == "0")
                    {
                        //入住费用记录
                        IList<InOrder> inOrderLists = new List<InOrder>();
                        foreach (InOrder inOrderItem in inOrderList)
                        {
                            if (inOrderItem.OrderProp == 1 && inOrderItem.ExeDeptId == hisDataObj.DeptId)
                            {
                                inOrderIdStrNoExec += inOrderItem.InOrderId.ToString() + ",";
                            }
                            else
                            {
                                inOrderLists.Add(inOrderItem);
                            }
                        }
                        string err = "";
                        IList_inBillRecord = AbInOrderBLL.CreateInBillRecordForExecCureOrder(inOrderLists, ref err, "0");
                        if (IsExec == 0)
                        {
                            foreach (InBillRecord inBillRecordItem in IList_inBillRecord)
                            {
                                inBillRecordItem.InBillRecordExtendModel.FlagExec = 0;
                            }
                        }
                        IsSuccess = FaceChargeCommBLL.AddInBillRecord(ref IList_inBillRecord);  //记账
                        if (!IsSuccess)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();//回滚
                            ReturnErrorMsg = "写入费用记录失败！";
                            return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                        }
                    }
                    else
                    {
                        string inBillIds = "";
                        if (patInHosObj.PatInStatus == 1)
                        {
                            IList_inBillRecord = new List<InBillRecord>();
                            IList_inBillRecord = AbInOrderBLL.CreateInBillRecordForExecCureOrder(inOrderList, ref inBillIds, "0");
                            if (IList_inBillRecord.Count > 0)
                            {
                                foreach (InBillRecord inBillRecordItem in IList_inBillRecord)
                                {
                                    inBillRecordItem.InBillRecordExtendModel.FlagExec = 1;
                                }
                                IsSuccess = FaceChargeCommBLL.AddInBillRecord(ref IList_inBillRecord);  //记账
                                if (!IsSuccess)
                                {
                                    transfer.LastOperationSuccess = false;
                                    transfer.RollbackTran();//回滚
                                    ReturnErrorMsg = "写入费用记录失败！";
                                    return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                                }
                            }
                        }
                        else
                        {
                            IList<decimal> inBillList = IInOrderDAO.SelctInBillIdByInOrderId(PatInHosId, InOrderIdStrPar);
                            if (inBillList.Count > 0)
                            {
                                inBillIds = StringHelper.GetStrJoinFromList(inBillList, ",");
                            }
                            else
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();//回滚
                                ReturnErrorMsg = "不存在未计费项目！";
                                return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                            }
                        }
                        // Every id gathered in this branch is flagged executed in one call. The
                        // records are then loaded by id and appended to the list used for the
                        // detail reply.
                        if (inBillIds != "")
                        {
                            IsSuccess = IInOrderDAO.ModifyInBillRecordFlagExecForExecNetWorkOrder(inBillIds, 1);//对已经计费的医嘱执行记账
                            if (!IsSuccess)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();//回滚
                                ReturnErrorMsg = "更新住院费用记录的执行状态！";
                                return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                            }
                            else
                            {
                                string[] inBillIdArr = inBillIds.Split(',');
                                for (int i = 0; i < inBillIdArr.Length; i++)
                                {
                                    // Empty segments, such as one left by a trailing comma, are
                                    // skipped.
                                    if (inBillIdArr[i] != "")
                                    {
                                        InBillRecord inBillRecordItem = FaceChargeCommBLL.getInBillRecordById(Convert.ToDecimal(inBillIdArr[i]));
                                        IList_inBillRecord.Add(inBillRecordItem);
                                    }
                                }
                            }
                        }
                    }

                    if (inOrderIdStrNoExec != "")
                    {
                        // The trailing comma is removed before dispensing. The bill list is passed
                        // by ref, so whatever the dispensing adds can appear in the detail reply.
                        // A failure is rethrown and rolled back by the inner catch.
                        inOrderIdStrNoExec = inOrderIdStrNoExec.Substring(0, inOrderIdStrNoExec.Length - 1);
                        try
                        {
                            SendDrugForPatInHos(patInHosObj.PatInHosId, inOrderIdStrNoExec, ref IList_inBillRecord);//发药
                        }
                        catch (System.Exception ex)
                        {
                            throw ex;
                        }

                    }

                    //根据IsReturnDetail进行判断
                    if (IsReturnDetail == "1")
                    {
                        // The detail is built after dispensing, so it covers both the billed and
                        // the dispensed records.
                        InOrderIdListDetail = getDetailsRoot(IList_inBillRecord);
                    }

                    // Patients with PatInStatus 1 get status 7 plus a type-111 track entry. Other
                    // patients get only a type-151 track entry written with the patient id.
                    if (patInHosObj.PatInStatus == 1)
                    {
                        //修改医嘱的状态为执行
                        IsSuccess = AbInOrderBLL.ModiInOrderStatusForNurseExec(PatInHosId, InOrderIdStrPar,
                            7, -1, -1, 0, "");  //更新医嘱的状态，为执行
                        if (!IsSuccess)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();//回滚
                            ReturnErrorMsg = "更新医嘱状态失败！";
                            return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                        }

                        IsSuccess = ITrackDAL.InsertOrderTrackByInOrderIdStr(InOrderIdStrPar, 111, "");
                        if (!IsSuccess)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();//回滚
                            ReturnErrorMsg = "写入医嘱跟踪记录失败！";
                            return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                        }
                    }
                    else
                    {
                        IsSuccess = ITrackDAL.InsertOrderTrackByInOrderId(PatInHosId, InOrderIdStrPar, 151, "");
                        if (!IsSuccess)
                        {
                            transfer.RollbackTran();//回滚
                            ReturnErrorMsg = "写入医嘱跟踪记录";
                            return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                        }
                    }

                    // Earlier execution-failure records for these orders are removed once they
                    // succeed, including records left by a previous balance shortage.
                    IsSuccess = ITrackDAL.DeleteOrderExeFailTrack(InOrderIdStrPar);
                    if (!IsSuccess)
                    {
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();//回滚
                        ReturnErrorMsg = "删除医嘱执行失败记录失败！";
                        return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                    }
                    // The pre-execution plan covers listInOrderOld and uses today's date with the
                    // time part removed.
                    if (patInHosObj.PatInStatus == 1)
                    {
                        //添加预执行记录
                        ParamOrderPreExecPlan pOrderPreExecPlam = new ParamOrderPreExecPlan();
                        pOrderPreExecPlam.PatInHosId = PatInHosId;
                        pOrderPreExecPlam.IdList = listInOrderOld;
                        pOrderPreExecPlam.StandardDate = hisDataObj.DateTimeNow.Date;

                        IsSuccess = abOrderExecBLL.AddOrderPreExecByInOrderFrequency(pOrderPreExecPlam); //增加医嘱发送的预执行计划
                        if (!IsSuccess)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();//回滚
                            ReturnErrorMsg = "写入医嘱预执行计划失败！";
                            return getReturnXmlStr("0", "", ReturnErrorMsg, "");
                        }
                    }
                    // This is the only commit on the normal path; everything written since the
                    // transfer was created is applied here. The single-disease refresh below runs
                    // after the commit.
                    transfer.ExecuteAll();//提交事务

                    #region 单病种数据刷新
                    IList<decimal> UpdatePatID = new List<decimal>();
                    UpdatePatID.Add(PatInHosId);
                    // A blank setting counts as "0", and then no refresh is made.
                    string showDisease = ConfigHsz.GetConfigValueForValue("BedListPageSetting", "IsShowSingleDisease");//床位维护显示单病种费用
                    if (showDisease == "")
                    {
                        showDisease = "0";
                    }
                    InOrderBL InOrderBLL = new InOrderBL(hisDataObj);
                    if (showDisease == "1")
                    {

                        InOrderBLL.UpdateSingleDiseaseBill(UpdatePatID);
                    }
                    #endregion
                }
                catch (System.Exception InnerEx)
                {
                    // The inner handler rolls back the pending work and rethrows, so the outer
                    // handler builds the error reply.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();//回滚
                    throw InnerEx;
                }

            }
            catch (System.Exception Ex)
            {

                // Exceptions from the body become the reply's ErrorMsg and are logged with a fixed
                // service and method label, so they do not leave this method as exceptions.
                ReturnErrorMsg = Ex.Message;
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", Ex.Message, "LabBll.cs>LabInOrdersExe"); //将后台操作日志记录入库
            }
            // Result is "1" only when no message was set. Early failure returns never reach this
            // line.
            ReturnResult = ReturnErrorMsg == "" ? "1" : "0";

            // This reply adds the detail XML. The early failure returns use getReturnXmlStr with
            // no detail.
            return getReturnXmlStrDetail(ReturnResult, "", ReturnErrorMsg, InOrderIdListDetail);
        }
    }
}
