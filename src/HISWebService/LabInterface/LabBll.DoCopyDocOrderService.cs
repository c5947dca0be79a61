/*
 * Copies doctor orders into nurse-side inpatient order records for one ward and returns the
 * outcome as an XML string of the form <root><result>…</result><ErrMsg>…</ErrMsg></root>.
 * DoCopyDocOrderService checks its inputs and fills the shared hisDataObj context from the
 * operator's account. It then packs the comma-separated id lists and one InOrder per /root/data
 * node of InValue into a ParamDocOrderToInOrder, and hands that to
 * FaceInOrderManage.DocOrderToInOrder. Only when that call returns an empty string does it run the
 * config-gated follow-ups: bill signing, mobile-doctor push, check-sign, continued-order start and
 * stop-order messages. Stopping via CPStopOrder and marking copied-order messages read run in
 * either case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISBLLComm.Order;
using System.Xml;

namespace HISWebService.LabInterface
{
    public partial class LabBll : ZYHISBLLComm.AbstractBLL
    {

        public String DoCopyDocOrderService(string IsLongAutoExec, string IsTempAutoExec,
            string IsTempDrugSignForYZD, string IsTempCrueSignForYZD,
            string DocOrderIdList, string PatInHosIdList, string OrderMainIdList,
            string IsCopyToTemp, string IsDeleteOutHospitalOrderReq,
            string TomorrowOutHospitalPatInHosIdList, string WardId,
            string UserSysId, string InValue)
        {
            // Holds the response. Each path that returns appends exactly one root element: the
            // early "nothing to add" reply, the normal reply built from param, or the catch reply.
            StringBuilder strbXml = new StringBuilder();

            // Any exception thrown in this block ends up as result 0 with the exception message.
            // This includes a null id-list argument, a non-numeric id, malformed InValue XML or a
            // missing required child element.
            try
            {
                // The ward id is copied onto every new order and used to mark ward messages as
                // read, so it must be present.
                if (string.IsNullOrEmpty(WardId))
                {
                    throw new Exception("病区id参数不能为空！");
                }
                if (string.IsNullOrEmpty(UserSysId))
                {
                    throw new Exception("操作员id参数不能为空！");
                }
                // hisDataObj is a class field that is created only once and then reused. The
                // per-call values below overwrite whatever a previous call left in it.
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // Later steps read the operator id from hisDataObj for nurse, executor and stop
                // fields, message source and push requests, so it has to be set before any of them
                // run.
                hisDataObj.UserSysId = UserSysId;
                //获取医护人员登录信息模型
                SystemUser sysUser = GetSysUser(UserSysId);
                if (sysUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                else
                {
                    // DeptId and HospitalId come from the operator's account, not from the caller.
                    // New orders use them as the nurse department and hospital.
                    hisDataObj.WardId = WardId;
                    hisDataObj.DeptId = sysUser.DeptId;
                    hisDataObj.HospitalId = sysUser.HospitalId;
                }

                // This switch is a global config value. The other flags below come from the caller
                // and are true only for the exact string "1"; any other value, including empty,
                // means false.
                bool isOpenAutoExec = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("DocOrderToInOrderAutoExe", "ConfigOpen") == "1";//是否开启自动执行配置 默认关闭
                bool isLongAutoExec = IsLongAutoExec == "1";//长嘱是否自动执行配置  医院配置
                bool isTempAutoExec = IsTempAutoExec == "1";//临嘱是否自动执行配置  医院配置
                bool isTempDrugSignForYZD = IsTempDrugSignForYZD == "1";//临时药嘱是否自动配药配置
                bool isTempCrueSignForYZD = IsTempCrueSignForYZD == "1";//临时治疗医嘱是否自动执行配置
                // Split keeps empty pieces, so "12,,34," gives "12", "", "34", "". The loops below
                // skip the empty pieces, which means an empty argument yields an empty list rather
                // than an error.
                string[] strDocOrderIdList = DocOrderIdList.Split(',');
                string[] strPatInHosIdList = PatInHosIdList.Split(',');
                string[] strOrderMainIdList = OrderMainIdList.Split(',');
                string wardId = WardId;
                // These ids become keys with an empty value in param.OutHospitalPatInHosIdList
                // rather than entries in a plain list.
                string[] strTomorrowOutHospIdList = TomorrowOutHospitalPatInHosIdList.Split(',');
                ParamDocOrderToInOrder param = new ParamDocOrderToInOrder();
                param.IsOpenAutoExec = isOpenAutoExec;
                param.IsLongAutoExec = isLongAutoExec;
                param.IsTempAutoExec = isTempAutoExec;
                // Passed on as the raw string because it has three states: empty, "1" or "0", as
                // the comment says.
                param.IsCopyToTemp = IsCopyToTemp;//是否复制为临时医嘱--空代表不用管这回事，1代表复制为临时医嘱，0代表不复制为临时医嘱
                param.IsDeleteOutHospitalOrderReq = IsDeleteOutHospitalOrderReq == "1";//复制医嘱时，如果有出院诊断医嘱，那么是否移除出院诊断医嘱
                foreach (var item in strDocOrderIdList)
                {
                    if (item == "")
                    {
                        continue;
                    }
                    // Convert.ToDecimal throws on anything non-numeric, for example "12a". That
                    // aborts the whole call through the outer catch before any order is copied.
                    param.DocOrderIdList.Add(Convert.ToDecimal(item));
                }
                foreach (var item in strPatInHosIdList)
                {
                    if (item == "")
                    {
                        continue;
                    }
                    param.PatInHosIdList.Add(Convert.ToDecimal(item));
                }
                foreach (var item in strOrderMainIdList)
                {
                    if (item == "")
                    {
                        continue;
                    }
                    param.DocOrderMainIdList.Add(Convert.ToDecimal(item));
                }
                foreach (var item in strTomorrowOutHospIdList)
                {
                    if (item == "")
                    {
                        continue;
                    }
                    param.OutHospitalPatInHosIdList.Add(Convert.ToDecimal(item), "");
                }
                // InValue must be well-formed XML. Only data elements directly under a root
                // element are read.
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(InValue);
                XmlNodeList xmlnl = xmldoc.SelectNodes("/root/data");
                // A single timestamp is taken once and reused for start, stop, insert, bill and
                // exec times of every order in the batch, so all copied orders share the same
                // instant.
                DateTime insertTime = hisDataObj.DateTimeNow;
                // With no data nodes the method returns result 0 at once. In that case
                // DocOrderToInOrder, CPStopOrder and the message marking are never called.
                if (xmlnl.Count == 0)
                {
                    strbXml.Append("<root>");
                    strbXml.Append("<result>0</result>");
                    strbXml.Append("<ErrMsg>没有要添加的医嘱</ErrMsg>");
                    strbXml.Append("</root>");
                    return strbXml.ToString();
                }
                for (int i = 0; i < xmlnl.Count; i++)
                {
                    XmlNode node = xmlnl.Item(i);
                    // Nodes with orderStatu 18 are not converted into new orders. The later
                    // check-sign pass still visits them, with signType 2.
                    if (Convert.ToInt32(node.SelectSingleNode("orderStatu").InnerText) == 18)
                    {
                        continue;
                    }
                    // Each field is filled from a required child element of the node, from the
                    // operator context, or from a fixed value. A missing element makes
                    // SelectSingleNode return null, so reading InnerText throws and the whole call
                    // fails.
                    InOrder inOrder = new InOrder();
                    inOrder.BabyId = Convert.ToDecimal(node.SelectSingleNode("babyId").InnerText);
                    inOrder.BillingType = 1;
                    inOrder.ChargePrice = Convert.ToDecimal(node.SelectSingleNode("chargePrice").InnerText);
                    inOrder.DispenseStatus = 0;
                    inOrder.DocOrderId = Convert.ToDecimal(node.SelectSingleNode("docOrderId").InnerText);
                    inOrder.DosageUnit = node.SelectSingleNode("dosageUnit").InnerText;
                    inOrder.DrugProduceId = Convert.ToDecimal(node.SelectSingleNode("drugSpecId").InnerText);
                    inOrder.Duration = 0;
                    inOrder.DurationIntervalTimespanId = Convert.ToInt32(node.SelectSingleNode("durationIntervalTimeSpanId").InnerText);
                    inOrder.EndTime = insertTime;
                    inOrder.ExecNurseId = hisDataObj.UserSysId;
                    inOrder.ExecTimes = 1;
                    inOrder.ExeDeptId = node.SelectSingleNode("execDeptId").InnerText;
                    inOrder.GetQuantity = Convert.ToDecimal(node.SelectSingleNode("quantity").InnerText);
                    inOrder.GetUnit = node.SelectSingleNode("packageUnitName").InnerText;
                    inOrder.HospitalId = hisDataObj.HospitalId;
                    // -1 marks the order as not yet stored. The same value is later passed,
                    // unchanged on this object, to ModiInOrderByStartContinued.
                    inOrder.InOrderId = -1;
                    inOrder.InPatId = Convert.ToDecimal(node.SelectSingleNode("inPatId").InnerText);
                    inOrder.InsertTime = insertTime;
                    inOrder.InsertTimeSys = insertTime;
                    // The flag elements count as true only for the exact strings "true" or "1".
                    // "True" or "yes" become false.
                    inOrder.IsContinued = node.SelectSingleNode("flagContinued").InnerText == "true" || node.SelectSingleNode("flagContinued").InnerText == "1" ? true : false;
                    inOrder.IsDerive = node.SelectSingleNode("flagDerive").InnerText == "true" || node.SelectSingleNode("flagDerive").InnerText == "1" ? true : false;
                    inOrder.DeriveType = Convert.ToInt32(node.SelectSingleNode("deriveType").InnerText);
                    inOrder.IsNoncom = node.SelectSingleNode("flagNonCom").InnerText == "true" || node.SelectSingleNode("flagNonCom").InnerText == "1" ? true : false;
                    inOrder.IsStatus1 = false;
                    inOrder.IsStatus2 = node.SelectSingleNode("flagStatu2").InnerText == "true" || node.SelectSingleNode("flagStatu2").InnerText == "1" ? true : false;
                    inOrder.IsStatus3 = false;
                    inOrder.IsStatus4 = node.SelectSingleNode("flagStatu4").InnerText == "true" || node.SelectSingleNode("flagStatu4").InnerText == "1" ? true : false;
                    inOrder.IsStatus5 = node.SelectSingleNode("flagStatu5").InnerText == "true" || node.SelectSingleNode("flagStatu5").InnerText == "1" ? true : false;
                    inOrder.IsTakemed = node.SelectSingleNode("flagTakemed").InnerText == "true" || node.SelectSingleNode("flagTakemed").InnerText == "1" ? true : false;
                    inOrder.LastBillTime = insertTime;
                    inOrder.LastExecTime = insertTime;
                    inOrder.Memo = node.SelectSingleNode("memo").InnerText;
                    // Derived orders never keep the memo from the source node.
                    if (inOrder.IsDerive)
                    {
                        inOrder.Memo = "";
                    }
                    inOrder.NextExecTime = insertTime;
                    inOrder.NurseDeptId = hisDataObj.DeptId;
                    inOrder.NurseId = hisDataObj.UserSysId;
                    inOrder.NurseStopTime = insertTime;
                    inOrder.NurseStopTimeSys = insertTime;
                    inOrder.OrderClass = Convert.ToInt32(node.SelectSingleNode("orderClassId").InnerText);
                    inOrder.OrderClassName = node.SelectSingleNode("orderClassName").InnerText;
                    inOrder.OrderCode = "";
                    inOrder.OrderDeptId = node.SelectSingleNode("billDeptId").InnerText;
                    inOrder.OrderDocId = node.SelectSingleNode("billDocId").InnerText;
                    inOrder.OrderMainId = Convert.ToDecimal(node.SelectSingleNode("orderMainId").InnerText);
                    inOrder.OrderName = node.SelectSingleNode("orderShow").InnerText;
                    inOrder.OrderNo = Convert.ToInt32(node.SelectSingleNode("orderNo").InnerText);
                    inOrder.OrderProp = Convert.ToInt32(node.SelectSingleNode("orderPropId").InnerText);
                    inOrder.OrderSource = Convert.ToInt32(node.SelectSingleNode("orderSource").InnerText);
                    inOrder.OrderSpecial = Convert.ToInt32(node.SelectSingleNode("orderSpecial").InnerText);
                    inOrder.OrderStatus = Convert.ToInt32(node.SelectSingleNode("orderStatu").InnerText);
                    inOrder.OrderText = node.SelectSingleNode("orderText").InnerText;
                    inOrder.OrderType = Convert.ToInt32(node.SelectSingleNode("orderTypeId").InnerText);
                    inOrder.PatInHosId = Convert.ToDecimal(node.SelectSingleNode("patInHosId").InnerText);
                    inOrder.Price = Convert.ToDecimal(node.SelectSingleNode("price").InnerText);
                    inOrder.RelationOrderMainId = Convert.ToDecimal(node.SelectSingleNode("relationOrderMainId").InnerText);
                    inOrder.SignNurseId = hisDataObj.UserSysId;
                    inOrder.Spec = node.SelectSingleNode("spec").InnerText;
                    inOrder.SpecialStatus = Convert.ToInt32(node.SelectSingleNode("specialStatu").InnerText);
                    inOrder.SpecialType = Convert.ToInt32(node.SelectSingleNode("specialType").InnerText);
                    inOrder.Speed = Convert.ToDecimal(node.SelectSingleNode("speed").InnerText);
                    // Unlike the other numeric fields, an empty speedMax is allowed and read as 0.
                    // An empty speed still throws.
                    inOrder.SpeedMax = Convert.ToDecimal(node.SelectSingleNode("speedMax").InnerText == "" ? "0" : node.SelectSingleNode("speedMax").InnerText);
                    inOrder.SpeedText = node.SelectSingleNode("speedText").InnerText;
                    inOrder.StartTime = insertTime;
                    inOrder.StopDeptId = node.SelectSingleNode("stopDeptId").InnerText;
                    inOrder.StopDocId = node.SelectSingleNode("stopDocId").InnerText;
                    inOrder.StopNurseDeptId = hisDataObj.DeptId;
                    inOrder.StopNurseId = hisDataObj.UserSysId;
                    inOrder.StopTime = insertTime;
                    inOrder.StopTimeSys = insertTime;
                    inOrder.WardId = wardId;
                    inOrder.DrugSelectType = Convert.ToInt32(node.SelectSingleNode("drugChargeType").InnerText);
                    inOrder.SelfBurdenRatio = Convert.ToDecimal(node.SelectSingleNode("selfBurdenRatio").InnerText);
                    inOrder.DispenseTimes = Convert.ToInt32(node.SelectSingleNode("dispenseTime").InnerText);
                    inOrder.MainOrderProp = Convert.ToInt32(node.SelectSingleNode("mainOrderProp").InnerText);
                    // The pairs element is read only when OrderSpecial is from 81 to 90 inclusive.
                    // With 85 it is parsed; with 80 or 91 Pairs is 0 and the element need not be
                    // valid.
                    if (inOrder.OrderSpecial > 80 && inOrder.OrderSpecial <= 90)
                    {
                        inOrder.Pairs = Convert.ToInt32(node.SelectSingleNode("pairs").InnerText);
                    }
                    else
                    {
                        inOrder.Pairs = 0;
                    }
                    string btnUsageId = node.SelectSingleNode("usageId").InnerText;
                    string txtDosage = node.SelectSingleNode("dosage").InnerText;
                    string btnFrequencyId = node.SelectSingleNode("frequencyId").InnerText;
                    // An empty usage or frequency id is stored as -1 rather than failing the
                    // conversion.
                    if (string.IsNullOrEmpty(btnUsageId))
                    {
                        inOrder.UsageId = -1;
                    }
                    else
                    {
                        inOrder.UsageId = Convert.ToInt32(btnUsageId);
                    }
                    if (string.IsNullOrEmpty(btnFrequencyId))
                    {
                        inOrder.FrequencyId = -1;
                    }
                    else
                    {
                        inOrder.FrequencyId = Convert.ToInt32(btnFrequencyId);
                    }
                    // When OrderProp is 1, dosage and dispense id are parsed, and skin-test fields
                    // only when OrderSpecial is above 10. Otherwise the skin-test fields are left
                    // as the model sets them. For every other OrderProp, dosage, dispense and
                    // skin-test fields are set to -1, and the dosage element is not parsed.
                    if (inOrder.OrderProp == 1)
                    {
                        inOrder.Dosage = Convert.ToDecimal(txtDosage);
                        inOrder.DispenseId = Convert.ToInt32(node.SelectSingleNode("dispenseId").InnerText);
                        if (inOrder.OrderSpecial > 10)
                        {
                            inOrder.SkinTestTypeId = Convert.ToInt32(node.SelectSingleNode("skinTestTypeId").InnerText);
                            inOrder.SkinTest = Convert.ToInt32(node.SelectSingleNode("skinTest").InnerText);
                        }
                        inOrder.OrderOrderType = -1;
                    }
                    else
                    {
                        inOrder.Dosage = -1;
                        inOrder.DispenseId = -1;
                        inOrder.SkinTestTypeId = -1;
                        inOrder.SkinTest = -1;
                        if (inOrder.IsDerive)
                        {
                            inOrder.OrderOrderType = -1;
                        }
                        else
                        {
                            // orderOrderType is required only for non-derived orders whose
                            // OrderProp is not 1.
                            inOrder.OrderOrderType = Convert.ToInt32(node.SelectSingleNode("orderOrderType").InnerText);
                        }
                    }
                    // Ties the extension record to the same doctor order as the main order.
                    inOrder.InOrderExtendModel.DocOrderId = inOrder.DocOrderId;
                    // Non-derived orders must carry both networking elements. A derived order uses
                    // them only when both exist and otherwise gets IsNetworkingItem true and
                    // upload type 1. For example, a derived node without isNetWorkingUpLoad gets
                    // type 1.
                    if (!inOrder.IsDerive || (inOrder.IsDerive && node.SelectSingleNode("isNetWorkingItem") != null && node.SelectSingleNode("isNetWorkingUpLoad") != null))
                    {
                        // This comparison ignores case, unlike the flag parsing above, so "True"
                        // counts here.
                        inOrder.InOrderExtendModel.IsNetworkingItem = node.SelectSingleNode("isNetWorkingItem").InnerText.ToLower().Equals("true") ? true : false;
                        inOrder.InOrderExtendModel.NetworkingUploadType = Convert.ToInt32(node.SelectSingleNode("isNetWorkingUpLoad").InnerText);
                    }
                    else
                    {
                        inOrder.InOrderExtendModel.IsNetworkingItem = true;
                        inOrder.InOrderExtendModel.NetworkingUploadType = 1;
                    }
                    // copyQuantity and flagChangeQuantity are optional. A missing element means 0.
                    inOrder.GetCopyQuantity = node.SelectSingleNode("copyQuantity") != null ? Convert.ToDecimal(node.SelectSingleNode("copyQuantity").InnerText) : 0;
                    //特殊备药配置医嘱是否变更数量 0不变更 1已变更
                    XmlNode flagChangeQuantityNode = node.SelectSingleNode("flagChangeQuantity");
                    inOrder.InOrderExtendModel.FlagChangeQuantity = Convert.ToInt32(flagChangeQuantityNode == null ? "0" : flagChangeQuantityNode.InnerText);
                    param.InOrderList.Add(inOrder);
                }

                FaceInOrderManage face = new FaceInOrderManage(hisDataObj);
                // An empty result string counts as success and unlocks the follow-up steps. The
                // reply itself is built later from param.IsCopySuccess and param.ExeErrorMsg, not
                // from this string.
                string result = face.DocOrderToInOrder(param);

                if (result == "")
                {
                    #region 复制医嘱后同步医嘱单确认状态
                    // When this config is "1", the order bill is signed for each group of
                    // consecutive nodes that share an orderMainId.
                    string isOpenNurseCopyDocOrderForOutHosSendMessageToWangYi = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("OrderPaperConfig", "OrderCopySignConfig");
                    if (isOpenNurseCopyDocOrderForOutHosSendMessageToWangYi == "1")
                    {
                        //读取医嘱单确认状态，患者一样的时候，只需要同时一个确认状态，确认一次所有医嘱就可以了。
                        string orderMainId = "";
                        FaceDocOrders face_doc = new FaceDocOrders(hisDataObj);
                        // Only consecutive duplicates are merged. The orderMainId sequence A,A,B
                        // signs A and B once each, while A,B,A signs three times.
                        for (int nodeIndex = 0; nodeIndex < xmlnl.Count; nodeIndex++)
                        {
                            XmlNode node = xmlnl.Item(nodeIndex);
                            if (Convert.ToInt32(node.SelectSingleNode("orderStatu").InnerText) == 18)
                            {
                                continue;
                            }
                            // Skipped nodes jump past the orderMainId update below, so they do not
                            // count as the last signed group.
                            if (!isTempDrugSignForYZD && node.SelectSingleNode("orderPropId").InnerText == "1")//如果不配置临时药嘱配药确认，那么临嘱药嘱不确认
                            {
                                continue;
                            }
                            if (!isTempCrueSignForYZD && node.SelectSingleNode("orderPropId").InnerText == "2")//如果不配置临时治疗医嘱执行确认，那么临嘱治疗医嘱不确认
                            {
                                continue;
                            }
                            string tiTitle = node.SelectSingleNode("orderMainId").InnerText;
                            if (orderMainId != tiTitle)
                            {
                                string signOrderBillTitle = node.SelectSingleNode("orderBillSignId").InnerText;
                                string signOrderBillPatInHosId = node.SelectSingleNode("patInHosId").InnerText;
                                DateTime inOrderTime = hisDataObj.DateTimeNow;
                                try
                                {
                                    // A flagAdd of -1 makes the sign time the node's own
                                    // insertTime. Any other value uses the current time.
                                    if (node.SelectSingleNode("flagAdd").InnerText == "-1")
                                    {
                                        inOrderTime = Convert.ToDateTime(node.SelectSingleNode("insertTime").InnerText);
                                    }
                                    face_doc.SignOrderBill(Convert.ToDecimal(signOrderBillPatInHosId), tiTitle, signOrderBillTitle, inOrderTime);//医嘱单确认
                                }
                                catch (Exception)
                                {
                                    // A failed sign is ignored and also skips the orderMainId
                                    // update. The next node of the same group then tries to sign
                                    // again.
                                    continue;
                                }
                            }
                            orderMainId = tiTitle;
                        }
                    }
                    #endregion 复制医嘱后同步医嘱单确认状态
                    #region 出院医嘱，向移动端医生发送推送信息
                    // An empty config value is treated as "0", which means the push is off.
                    string OutHospitalMessage = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("MobileDoctorWebService", "IsOpenNurseCopyDocOrderForOutHosSendMessageToWangYi");
                    OutHospitalMessage = OutHospitalMessage == "" ? "0" : OutHospitalMessage;
                    bool sendFlag = false;
                    if (OutHospitalMessage == "1")//开启配置
                    {
                        // One matching node is enough: status "1" with orderSpecial 10001 or 10011
                        // turns sendFlag on for the whole batch.
                        for (int i = 0; i < xmlnl.Count; i++)
                        {
                            XmlNode node = xmlnl.Item(i);
                            if (node.SelectSingleNode("orderStatu").InnerText == "1")//停医嘱为[新开]的时候才需要
                            {
                                if (node.SelectSingleNode("orderSpecial").InnerText == "10001" || node.SelectSingleNode("orderSpecial").InnerText == "10011")
                                {
                                    sendFlag = true;
                                }
                            }
                        }
                    }
                    if (sendFlag)
                    {
                        string WebServiceUrlNew = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("MobileDoctorWebService", "WebServiceUrlNew");
                        // The push is sent only when a service address is configured.
                        if (WebServiceUrlNew != "")//判断有没有相应的接口 
                        {
                            try
                            {
                                // Sends one request per entry of the raw split patient-id array,
                                // not only for patients whose orders matched. An empty entry is
                                // sent as an empty patInHosId.
                                for (int i = 0; i < strPatInHosIdList.Length; i++)
                                {
                                    ZYHISModel.IN.DataToYxForOutHos wangYiModel = new ZYHISModel.IN.DataToYxForOutHos();
                                    wangYiModel.RequestType = "160006";
                                    //封装必要参数
                                    ZYHISModel.IN.RequestParam rp = new ZYHISModel.IN.RequestParam();
                                    rp.recieverId = "";//接收人ID
                                    rp.recieverName = "";//接收人名字
                                    rp.dataSourceId = "160006001";//消息数据Id
                                    rp.dataSourceType = "160006";//消息类型
                                    rp.recieveDeptId = "";//接受者科室ID
                                    rp.reieveDeptName = "";//接受者科室名字
                                    rp.patInHosId = strPatInHosIdList[i];
                                    rp.messageContent = "";//消息内容
                                    rp.isAttachment = "";//是否携带附件，0没有，1有
                                    rp.messageTitle = "";//消息标题
                                    //操作人及操作部门信息，这里操作人默认是指护士站的护士，操作部门护士所在的科室
                                    rp.operatorId = hisDataObj.UserSysId;
                                    rp.operatorDeptId = hisDataObj.DeptId;
                                    // The department name is looked up again for every patient. An
                                    // unknown department gives an empty name.
                                    ZYHISModel.Department deptModel = new ZYHISBLLComm.DepartmentBL(hisDataObj).GetDepartmentById(rp.operatorDeptId);
                                    rp.operatorDeptName = deptModel == null ? "" : deptModel.DeptName;
                                    rp.extendId = "";//未开放，暂时为""
                                    rp.structImgUrl = "";//消息的结构体图片URL

                                    wangYiModel.RequestParam.Add(rp);

                                    ZYHISBLLComm.WebServiceForMobileDoctor mobileDoctor = new ZYHISBLLComm.WebServiceForMobileDoctor(hisDataObj);
                                    mobileDoctor.info = wangYiModel;
                                    // The try wraps the whole loop, so the first failing send
                                    // stops the remaining patients and is only logged.
                                    mobileDoctor.SendDataToYxForOutHos();
                                }
                            }
                            catch (Exception ex)
                            {
                                ZYHISDAL.ErrorLog.AddErrorLog("", ex, "");
                            }
                        }
                    }
                    #endregion
                    #region 复制医嘱单确认后需要核对患者及医嘱
                    // The value is expected as four dash-separated 0/1 parts. The code maps
                    // orderTypeId 1/2 and orderPropId 1/2 to positions 0 to 3. An empty value
                    // becomes "0-0-0-0", which turns the step off; a value with fewer than four
                    // parts throws to the outer catch.
                    string exeDocOrderSignConfig = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("OrderPaperConfig", "OrderCopyExeCheckUserConfig");// 0-1-1-1 住院长嘱-住院临嘱-门诊长嘱-门诊临嘱
                    exeDocOrderSignConfig = exeDocOrderSignConfig != "" ? exeDocOrderSignConfig : "0-0-0-0";
                    if (exeDocOrderSignConfig != "0-0-0-0")
                    {
                        string orderMainId = "";
                        DocOrderBLL docOrderBll = new DocOrderBLL(hisDataObj);
                        for (int nodeIndex = 0; nodeIndex < xmlnl.Count; nodeIndex++)
                        {
                            XmlNode node = xmlnl.Item(nodeIndex);
                            // Unlike the first signing pass, status-18 nodes are not skipped here.
                            // They are checked with signType 2 instead of 1.
                            Int32 signType = 1;//1已执行复制 2 未执行复制
                            if (Convert.ToInt32(node.SelectSingleNode("orderStatu").InnerText) == 18)
                            {
                                signType = 2;
                            }
                            // With "0-1-1-1", only nodes with orderTypeId 1 and orderPropId 1 are
                            // skipped, and every other combination is checked.
                            if (node.SelectSingleNode("orderTypeId").InnerText == "1" && node.SelectSingleNode("orderPropId").InnerText == "1" && exeDocOrderSignConfig.Split('-')[0] == "0")
                            {
                                continue;
                            }
                            if (node.SelectSingleNode("orderTypeId").InnerText == "1" && node.SelectSingleNode("orderPropId").InnerText == "2" && exeDocOrderSignConfig.Split('-')[1] == "0")
                            {
                                continue;
                            }
                            if (node.SelectSingleNode("orderTypeId").InnerText == "2" && node.SelectSingleNode("orderPropId").InnerText == "1" && exeDocOrderSignConfig.Split('-')[2] == "0")
                            {
                                continue;
                            }
                            if (node.SelectSingleNode("orderTypeId").InnerText == "2" && node.SelectSingleNode("orderPropId").InnerText == "2" && exeDocOrderSignConfig.Split('-')[3] == "0")
                            {
                                continue;
                            }
                            string tiTitle = node.SelectSingleNode("orderMainId").InnerText;
                            // Uses the same consecutive-group rule as the bill signing above. A
                            // false result or an exception skips the orderMainId update, so the
                            // next node of the same group retries.
                            if (orderMainId != tiTitle)
                            {
                                string signOrderBillTitle = node.SelectSingleNode("orderBillSignId").InnerText;
                                DateTime inOrderTime = hisDataObj.DateTimeNow;
                                try
                                {
                                    if (node.SelectSingleNode("flagAdd").InnerText == "-1")
                                    {
                                        inOrderTime = Convert.ToDateTime(node.SelectSingleNode("insertTime").InnerText);
                                    }
                                    //医嘱单确认后，护士执行确认
                                    if (!docOrderBll.SignCheckDocOrderInfo(tiTitle, signType))
                                    {
                                        continue;
                                    }
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                            }
                            orderMainId = tiTitle;
                        }
                    }
                    #endregion
                    // The config is read twice. An empty value counts as "0", which leaves
                    // continued orders untouched.
                    string configValue = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ContinueOrderConfig", "IsContinueOrderStartAfterProofread") == "" ? "0" : ZYHISBLLComm.ConfigHsz.GetConfigValueForValue("ContinueOrderConfig", "IsContinueOrderStartAfterProofread");
                    if (configValue == "1")
                    {
                        // Each continued order is sent on its own as a one-item id list, with the
                        // batch insert time as the start time. The returned message is not
                        // examined.
                        foreach (var newInOrderModel in param.InOrderList)
                        {
                            if (newInOrderModel.IsContinued)
                            {
                                IList<decimal> inOrderIDList = new List<decimal>();
                                inOrderIDList.Add(newInOrderModel.InOrderId);
                                string result_msg = face.ModiInOrderByStartContinued(inOrderIDList, insertTime, newInOrderModel.PatInHosId, newInOrderModel.WardId);
                            }
                        }
                    }
                    #region 停嘱消息提示

                    DepartmentBL departmentBL = new DepartmentBL(hisDataObj);
                    InPatsBL inPatsBL = new InPatsBL(hisDataObj);
                    FaceMessage messageManage = new FaceMessage(hisDataObj);


                    // Holds the patients already messaged, so that each patient gets at most one
                    // stop-order message per call.
                    IList<Decimal> patinhosidList = new List<decimal>();
                    for (int i = 0; i < xmlnl.Count; i++)
                    {
                        XmlNode node = xmlnl.Item(i);
                        if (patinhosidList.Contains(Convert.ToDecimal(node.SelectSingleNode("patInHosId").InnerText)))
                        {
                            continue;
                        }
                        // Only statuses 8, 18, 9 and 22 qualify. A patient is recorded only after
                        // a message is built, so a node whose pharmacy is not an infusion one does
                        // not block a later node of the same patient.
                        if (node.SelectSingleNode("orderStatu").InnerText == "8" || node.SelectSingleNode("orderStatu").InnerText == "18" || node.SelectSingleNode("orderStatu").InnerText == "9" || node.SelectSingleNode("orderStatu").InnerText == "22")
                        {
                            PharmacyDepts pharmacyModel = departmentBL.GetPharmacyDeptModel(node.SelectSingleNode("execDeptId").InnerText);
                            if (pharmacyModel.IsInfusion)
                            {
                                patinhosidList.Add(Convert.ToDecimal(node.SelectSingleNode("patInHosId").InnerText));

                                // The patient name is taken from the first row, so the lookup must
                                // return at least one row.
                                DataTable dt = inPatsBL.GetAllPatEntityByPatInHosId(Convert.ToDecimal(node.SelectSingleNode("patInHosId").InnerText));
                                ZYHISModel.COMM.MessageRecord messageModel = new ZYHISModel.COMM.MessageRecord();
                                // Addressed to the executing department (MessageToType 10, empty
                                // user) and keyed by patInHosId.
                                messageModel.MessageClassId = 406;
                                messageModel.MessageTitle = "护士站停嘱消息提示";
                                messageModel.MessageContent = "患者" + dt.Rows[0]["inPatName"].ToString() + "有停止的医嘱;";
                                messageModel.MessageContentIdVarchar = node.SelectSingleNode("patInHosId").InnerText;
                                messageModel.MessageStatus = "1";
                                messageModel.MessageToType = 10;
                                messageModel.UserSysId = "";
                                messageModel.DeptId = node.SelectSingleNode("execDeptId").InnerText;
                                messageModel.Reader = "";
                                messageModel.SourceDept = hisDataObj.DeptId;
                                messageModel.SourceUser = hisDataObj.UserSysId;
                                messageModel.ReadTime = hisDataObj.DateTimeNow;
                                messageModel.CreateTime = hisDataObj.DateTimeNow;
                                messageModel.MessageKeyid = Convert.ToDecimal(node.SelectSingleNode("patInHosId").InnerText);

                                try
                                {
                                    // Only the message insert is guarded. A failure is logged and
                                    // the loop carries on with the next node.
                                    messageManage.AddMessageRecord(messageModel);
                                }
                                catch (Exception)
                                {
                                    ZYHISDAL.ErrorLog.AddErrorLog("DoCopyDocOrder()", "护士站停嘱时添加停嘱消息失败！", "HSZ");
                                }
                            }
                        }
                    }
                    #endregion
                }

                // Runs whether or not the copy succeeded, and receives the caller's raw
                // comma-separated doc order id string.
                face.CPStopOrder(DocOrderIdList);

                FaceMessage faceMessageCancelDocOrder = new FaceMessage(hisDataObj);
                try
                {
                    // These two switches come from ConfigZYYSZ, while the earlier ones come from
                    // ConfigHsz.
                    string IsOpenUrgencyOrderUrgencyMessage = ConfigZYYSZ.GetConfigValueForValue("DocOrdersExtend", "IsOpenUrgencyOrderUrgencyMessage");//是否开启加急医嘱提醒
                    string DistinguishLongAndShortOrders = ConfigZYYSZ.GetConfigValueForValue("DocOrdersExtend", "DistinguishLongAndShortOrders");
                    if (DistinguishLongAndShortOrders == "1")//是否开启不区分长临嘱 新开/停嘱/撤销停嘱不区分长嘱临时嘱
                    {
                        bool flagTwo = faceMessageCancelDocOrder.ModifyCopyedDocOrderToReaded(416, wardId, 1);//长嘱新开
                        bool flagThree = faceMessageCancelDocOrder.ModifyCopyedDocOrderToReaded(417, wardId, 1);//长嘱撤销
                    }

                    // Message class 1 is always marked read for the ward. Classes 416 and 417, and
                    // class 12, are marked only when their configs are "1".
                    bool flag = faceMessageCancelDocOrder.ModifyCopyedDocOrderToReaded(1, wardId, 1);

                    if (IsOpenUrgencyOrderUrgencyMessage == "1")
                    {
                        bool flagFive = faceMessageCancelDocOrder.ModifyCopyedDocOrderToReaded(12, wardId, 1);//加急医嘱提醒
                    }
                }
                catch
                {
                }
                // The reply reports the copy outcome from param, so a failed follow-up step caught
                // above does not turn a successful copy into result 0.
                string resultValue = param.IsCopySuccess ? "1" : "0";
                string resultError = param.ExeErrorMsg;
                strbXml.Append("<root>");
                strbXml.Append("<result>").Append(resultValue).Append("</result>");
                strbXml.Append("<ErrMsg>").Append(resultError).Append("</ErrMsg>");
                strbXml.Append("</root>");
            }
            catch (Exception ex)
            {
                // Exceptions caught here replace the normal reply with result 0 and the exception
                // message.
                strbXml.Append("<root>");
                strbXml.Append("<result>0</result>");
                strbXml.Append("<ErrMsg>" + ex.Message + "</ErrMsg>");
                strbXml.Append("</root>");
            }


            return strbXml.ToString();
        }

        /// <summary>
        /// 静配中心推送任务
        /// </summary>
        /// <param name="listDrugOrderId"></param>
        /// <param name="strMessage"></param>
        /// <returns></returns>
        private string WardChestSendDrugTask(List<string> listDrugOrderId, out string strMessage)
        {
            strMessage = "";
            return "";
        }
    }
}
