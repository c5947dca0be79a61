/*
 * Writes one outpatient order from XML parameters sent through the lab service, either for a
 * charge item or for a drug, and returns the XML built by getReturnXmlStr. Both methods take the
 * same path. They check the ordering staff account and copy its hospital and department into the
 * shared hisDataObj, then read values from the "data" element of the XML, load the patient and
 * settle the fee class. They then open a new Transfer held in the transfer field, allocate serial
 * ids, build an OutOrders model, insert it and, when the status is the charge status, pass it to
 * the charge temp step before ExecuteAll. A failure inside the transaction rolls it back and is
 * rethrown; the outer catch logs it and turns it into a "0" result with "-1" as Out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using ZYHISBLLComm;
using ZYHISBLLComm.Out;
using ZYHISDAL;
using ZYHISBLLComm.DICT;
using ZYHISDAL.DICT;
using ZYUtilTools;
using ZYHISBLLComm.Order;
using ZYHISModel.DICT;
using ZYHISModel;
using ZYHISModel.IO;
using ZYHISDAL.IO;


namespace HISWebService.LabInterface
{
    public partial class LabBll : AbstractBLL
    {
        #region 写入检验医嘱

        /// <summary>
        /// 写入检验医嘱
        /// </summary>
        /// <param name="OutPatId">门诊病人ID</param>
        /// <param name="CardId">门诊卡ID</param>
        /// <param name="RegisterId">门诊挂号ID</param>
        /// <param name="OrderDocId">开立医生SYSid</param>
        /// <param name="OrderStatus">医嘱状态-1=草稿0=暂存1=计价</param>
        /// <param name="InValue">xml格式的参数列表，取值如下：
        /// 收费项目ID ChargeId；数量 Quantity；金额 Price；执行科室编码 ExeDeptId；
        /// 备注 Memo；医嘱主单ID OrderMainId；
        /// 处方流水号 DocRegisterId；
        /// 医嘱外键ID1  ID1；医嘱外键ID2  ID2；医嘱外键COL1  Col1；医嘱外键COL2  Col2；
        /// 自负比例      SelfBurdenRatio；医嘱来源 OrderSource；是否使用HIS端价格 IsUseHisPrice；
        /// 是否使用HIS端优惠比例 IsUseHisPerfer；优惠比例 PreferAmount；
        /// 是否严重疾病患者 SeriousIllness ；费别ID ChargeClassId
        /// </param>
        /// <returns>
        /// OutValue为1表示成功，0表示失败； Out返回值为门诊医嘱ID
        /// </returns>
        public string LabOutOrderForChargeDict(decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue)
        {
            // Holds the optional Memo from the XML for the order; on the early failure returns
            // inside the transaction it is reused to carry the error text to getReturnXmlStr.
            string Memo = "";
            // OutValue and Out are overwritten at the end from ResultMessage; ResultMessage stays
            // empty unless the outer catch stores an exception message, and that alone decides
            // success.
            string OutValue = "0";
            string Out = "";
            string ResultMessage = "";

            //收费项目ID
            decimal ChargeId, Quantity, Price;
            // Empty means the caller gave no execution department; it is then taken from the
            // charge item or the user's department once the item is loaded.
            string ExeDeptId = "";

            //本条记录ID
            decimal OutOrderId = -1;

            //医嘱外键ID1
            int ID1 = 0;
            //医嘱外键ID2
            int ID2 = 0;
            //医嘱外键Col1
            string Col1 = "";
            //医嘱外键Col2
            string Col2 = "";

            //医嘱主ID（标记医嘱第一条为依据）
            decimal OrderMainId = Convert.ToDecimal(-1);

            //自负比例（新增）
            decimal SelfBurdenRatio = 100;
            // Set only when the XML carries a SelfBurdenRatio node, and that node also replaces
            // the default of 100, so the default never reaches the order; without the node the
            // ratio is computed from the fee class.
            bool IsUseConfigSelfRatio = false;

            //医嘱流水号
            decimal DocRegisterId = -1;

            // 医嘱来源 1:门诊医生站   2:静脉配置中心  3:留观医生站 4:过敏源
            int OrderSource = 2;
            //是否是严重疾病患者
            bool IsSeriousIllness = false;

            //检验项目是否使用HIS的价格
            bool IsUseHisPrice = false;

            //早优惠比例，是否重新计算
            bool IsCanReGetPrefer = true;
            //优惠比例
            decimal PreferAmount1 = Convert.ToDecimal(0);

            //费别ID
            int ChargeClassId = 0;

            // The outer try turns every failure into a logged message and a "0"/"-1" result
            // instead of letting the exception leave the method. This covers account checks, parse
            // errors and the rethrow from the transaction block.
            try
            {
                // 初始化返回值数据集
                if (hisDataObj == null)
                {
                    // The data object is created only when the field is null, so a LabBll instance
                    // keeps it between calls; the user, hospital and department fields set below
                    // are overwritten on every call.
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = OrderDocId;
                //初始化SystemUser, 用于判断账号是否有效
                SystemUser user = GetSysUser(OrderDocId);
                // A missing or voided account stops the call before any XML is parsed or any row
                // is written.
                if (user == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (user.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                // Hospital and department come from the account, not from the XML. DeptId later
                // becomes the signing, billing and input department, and the last fallback for the
                // execution department.
                hisDataObj.HospitalId = user.HospitalId;
                hisDataObj.DeptId = user.DeptId;

                // 将输入的xml进行解析
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities named in the
                // input.
                xmldoc.XmlResolver = null;
                // Malformed XML throws here and is reported through the outer catch like any other
                // failure.
                xmldoc.LoadXml(InValue);

                // 获取输入参数
                ChargeId = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "ChargeId"));
                // ChargeId, Quantity and Price are read with no presence check, so a missing or
                // non-numeric node raises an exception and the call returns a failure result.
                Quantity = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "Quantity"));
                Price = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "Price"));
                // Read without a presence check; an empty value is filled in after the charge item
                // is loaded inside the transaction.
                ExeDeptId = GetXmlNodeValue(xmldoc, "data", "ExeDeptId");
                
                // The optional nodes all follow one pattern: the node is looked up first and
                // parsed only if present. An absent node keeps the default declared above, while a
                // present but non-numeric one still throws.
                if (GetXmlNode(xmldoc, "data", "Memo") != null)
                {
                    Memo = GetXmlNodeValue(xmldoc, "data", "Memo");
                }

                if (GetXmlNode(xmldoc, "data", "OrderMainId") != null)
                {
                    // A supplied id attaches this order to an existing order main; otherwise -1
                    // remains and a new main id is allocated inside the transaction.
                    OrderMainId = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "OrderMainId"));
                }

                if (GetXmlNode(xmldoc, "data", "ID1") != null)
                {
                    ID1 = int.Parse(GetXmlNodeValue(xmldoc, "data", "ID1"));
                }

                if (GetXmlNode(xmldoc, "data", "ID2") != null)
                {
                    ID2 = int.Parse(GetXmlNodeValue(xmldoc, "data", "ID2"));
                }

                if (GetXmlNode(xmldoc, "data", "Col1") != null)
                {
                    Col1 = GetXmlNodeValue(xmldoc, "data", "Col1");
                }

                if (GetXmlNode(xmldoc, "data", "Col2") != null)
                {
                    Col2 = GetXmlNodeValue(xmldoc, "data", "Col2");
                }

                
                if (GetXmlNode(xmldoc, "data", "SelfBurdenRatio") != null)
                {
                    SelfBurdenRatio = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "SelfBurdenRatio"));
                    // The flag records that the caller chose the ratio, even when the value given
                    // equals 100.
                    IsUseConfigSelfRatio = true;
                }

                //医嘱流水号
                if (GetXmlNode(xmldoc, "data", "DocRegisterId") != null)
                {
                    // A supplied value skips the database lookup of the prescription serial number
                    // done just before the insert.
                    DocRegisterId = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "DocRegisterId"));
                }

                //医嘱来源 1:门诊医生站   2:静脉配置中心  3:留观医生站 4:过敏源
                if (GetXmlNode(xmldoc, "data", "OrderSource") != null)
                {
                    // Convert.ToInt32 throws on non-numeric text, so a bad OrderSource fails the
                    // whole call.
                    OrderSource = Convert.ToInt32(GetXmlNodeValue(xmldoc, "data", "OrderSource"));
                }

                //是否使用HIS端价格
                if (GetXmlNode(xmldoc, "data", "IsUseHisPrice") != null)
                {
                    // Only the exact text "1" turns the flag on; any other text, such as "true",
                    // leaves it false.
                    IsUseHisPrice = GetXmlNodeValue(xmldoc, "data", "IsUseHisPrice") == "1" ? true : false;
                }

                //是否使用HIS端优惠比例
                if (GetXmlNode(xmldoc, "data", "IsUseHisPerfer") != null)
                {
                    // An absent node leaves IsCanReGetPrefer true. A present node with anything
                    // other than "1" sets it false, and only then is PreferAmount read, so a
                    // caller discount ratio counts only when the caller opts out of the HIS one.
                    IsCanReGetPrefer = GetXmlNodeValue(xmldoc, "data", "IsUseHisPerfer") == "1" ? true : false;
                    if (IsCanReGetPrefer == false)
                    {
                        //优惠比例
                        if (GetXmlNode(xmldoc, "data", "PreferAmount") != null)
                        {
                            // Without a PreferAmount node the ratio stays 0 while IsCanReGetPrefer
                            // is false, and that 0 is what the charge step receives.
                            PreferAmount1 = Convert.ToDecimal(GetXmlNodeValue(xmldoc, "data", "PreferAmount"));
                        }
                    }
                }
                //门诊病人
                AbstractOutPatBL outpatbl = new OutPatBL(hisDataObj);
                // The patient supplies the default fee class and the OutPatId used when computing
                // the self-burden ratio; an unknown id fails the call before the transaction
                // opens.
                OutPAT patient = outpatbl.GetSingleOutPATById(OutPatId);
                if (patient == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                ChargeClassId = patient.ChargeClassId;
                string IsOpenOneCardManyChargeClasses = ZYHISBLLComm.ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                // An empty config value counts as "0", and only "1" lets the XML ChargeClassId
                // replace the patient's class, and only when that node exists and is non-empty.
                // Example: patient class 3, config "1" and XML value 7 give 7; config "" gives 3.
                IsOpenOneCardManyChargeClasses = IsOpenOneCardManyChargeClasses == "" ? "0" : IsOpenOneCardManyChargeClasses;
                if (IsOpenOneCardManyChargeClasses == "1")
                {
                    if (GetXmlNode(xmldoc, "data", "ChargeClassId") != null && GetXmlNodeValue(xmldoc, "data", "ChargeClassId") != "")
                    {
                        ChargeClassId = Convert.ToInt32(GetXmlNodeValue(xmldoc, "data", "ChargeClassId"));
                    }
                }

                //是否为严重疾病患者
                if (GetXmlNode(xmldoc, "data", "SeriousIllness") != null)
                {
                    // Only "1" marks the patient as seriously ill; the flag is copied onto the
                    // order just before the insert.
                    string SeriousIllness = GetXmlNodeValue(xmldoc, "data", "SeriousIllness").ToString();
                    IsSeriousIllness = SeriousIllness == "1" ? true : false;
                }
                //费别BLL
                NetWorkingPatClassBL npc = new NetWorkingPatClassBL(hisDataObj);

                //初始化数据库事务
                transfer = new Transfer();
                // From here on each write goes through transfer. Any exception rolls it back and
                // is rethrown to the outer catch, so the serial ids and the insert commit together
                // or not at all.
                try
                {
                    // 初始化公用对象
                    DateTime dtNow = hisDataObj.DateTimeNow;
                    // Both DALs are bound to transfer so that serial allocation and the order
                    // insert share one transaction.
                    ICreateSerial CreateSerial = GetDALInstance<ICreateSerial>(transfer);
                    ZYHISDAL.Order.IOutOrderDAL OutOrderDAL = GetDALInstance<ZYHISDAL.Order.IOutOrderDAL>(transfer);

                    // 如果是新开处方，则获得处方主单ID
                    if (OrderMainId == decimal.MinusOne)
                    {
                        // -1 is the sentinel for a new prescription; a fresh OUT_ORDER_MAIN_ID is
                        // allocated so this order becomes the first line of a new main order.
                        OrderMainId = CreateSerial.GetNewSerial("OUT_ORDER_MAIN_ID");
                    }

                                        
                    //读取费用模型
                    ZYHISDAL.COMM.IChargePriceDAL ChargePrice = GetDALInstance<ZYHISDAL.COMM.IChargePriceDAL>(transfer);
                    // Price is replaced by the charge item's current price when the caller sent 0
                    // or asked for the HIS price; e.g. Price 0 with the flag off still takes
                    // Model.Price. If no item matches, Model is null and the first member access
                    // on it throws, rolling back.
                    ZYHISModel.ChargePrice Model = ChargePrice.SelectChargePriceById(ChargeId);
                    //判断是否使用HIS价格
                    if (Price == decimal.Zero | IsUseHisPrice)
                    {
                        //使用收费项目现价
                        Price = Model.Price;
                    }
                    //获取执行科室
                    if (ExeDeptId == "")
                    {
                        // Execution department resolves in order: the XML value, then the charge
                        // item's department, then the user's department. Example: XML "" and item
                        // "" give hisDataObj.DeptId.
                        ExeDeptId = Model.ExeDeptId == "" ? hisDataObj.DeptId : Model.ExeDeptId;
                    }

                    // 获取门诊医嘱ID
                    OutOrderId = CreateSerial.GetNewSerial("OUT_ORDER_ID");

                    //获得本处方次数
                    ZYHISDAL.Order.IOutOrderDAL OutOrder = GetDALInstance<ZYHISDAL.Order.IOutOrderDAL>(transfer);
                    // The prescription number is read inside the transaction and set one above the
                    // patient's current maximum for this card; a maximum of 3 gives 4.
                    decimal OutOrderNos = OutOrder.SelectMaxOutOrderNo(OutPatId, CardId);
                    OutOrderNos = OutOrderNos + Convert.ToDecimal(1);
                    //构建门诊医嘱表数据模型
                    OutOrders Orders = new OutOrders();

                    Orders.CreateTime = dtNow;//订单创建时间;
                    Orders.DaysCount = 0;//天数
                    Orders.Dose = Convert.ToDecimal(0);//剂量
                    Orders.ExeTime = dtNow;//执行时间
                    Orders.ExeSysId = "";//执行人
                    Orders.HospitalId = hisDataObj.HospitalId;//医院ID
                    Orders.IsInvalid = false;//是否作废

                    // -1, 0 and empty values fill fields that do not apply to a charge-item order:
                    // main long-term order, recipe, frequency, usage, drug producer, dose and set
                    // count.
                    Orders.MainOrderId = -1;//长期医嘱暂存医嘱ID
                    Orders.OrderMainId = OrderMainId;//医嘱主ID
                    Orders.OrderSource = OrderSource;//医嘱来源1:门诊医生站   2:静脉配置中心  3:留观医生站 4:过敏源
                    // The caller's status is stored as given; the same value decides further down
                    // whether the order also goes through the charge step.
                    Orders.OrderStatus = OrderStatus;//订单状态-1退回2草稿,0-暂存,1-保存,比如在会诊时保存数据-
                    Orders.OutOrderId = OutOrderId;//订单ID
                    Orders.OutOrderNo = OutOrderNos;//处方号
                    Orders.PatId = OutPatId;//病人ID
                    Orders.PresCode = "";//临时医嘱关联检查单ID
                    Orders.RecipeId = -1;//处方笺ID
                    Orders.SetCount = 0;//剂数
                    Orders.SignDeptId = hisDataObj.DeptId;//签名部门ID
                    Orders.SignSysId = hisDataObj.UserSysId;//签名人
                    Orders.SignTime = dtNow;//医嘱签署时间
                    Orders.SkinTest = 0;//皮试-0-未设置1-皮试3-免试
                    Orders.Speed = decimal.Zero;//速度
                    Orders.SpeedText = "";//速度单位
                    Orders.StopDeptId = "";//停止部门ID
                    Orders.StopDocId = "";//停止人
                    Orders.StopTime = dtNow;//停止时间
                    // Unit and order name come from the charge item, not from the XML.
                    Orders.Unit = Model.MeasureUnitName;//单位
                    Orders.DocSysId = OrderDocId;//医生SYSID
                    Orders.DoseUnit = "";//剂量单位
                    Orders.DrugProduceId = -1;//药品产地ID
                    Orders.DrugSelectType = -1;//药品类型
                    // Set to the user's department here but replaced by the resolved ExeDeptId
                    // further down, which is the value inserted.
                    Orders.ExeDeptId = hisDataObj.DeptId;//医嘱所属科室
                    // Charge-item orders are written with order property 2, whereas the drug
                    // method writes 1.
                    Orders.OrderProp = 2;//医嘱性质
                    Orders.SkinTestTypeId = -1;//皮试结果=1待皮试结果等于0 皮试；等于3 免试；等于5 不过敏可以使用
                    Orders.Spec = "";// 药品规格
                    Orders.FrequencyId = -1;//频率次数ID
                    Orders.Memo = Memo;//备注
                    Orders.OrderId = ChargeId;//订单数据主键
                    Orders.OrderName = Model.ChargeName;//订单名称
                    Orders.Price = Price;//价格
                    Orders.Quantity = Quantity;//数量
                    // Amount is the resolved price times quantity with no rounding here; price
                    // 12.5 and quantity 2 give 25.
                    Orders.Amount = Price * Quantity;
                    Orders.UsageId = -1;//用法ID

                    //优先使用外部传入的自负比例，在获取医生端数据时判断
                    if (IsUseConfigSelfRatio)
                    {
                        // A ratio from the XML takes precedence. Otherwise it is computed for
                        // outpatients from the resolved fee class, the patient and the charge
                        // item's code under the charge price-code type.
                        Orders.SelfBurdenRatio = SelfBurdenRatio;
                    }
                    else
                    {
                        //自负比例
                        Orders.SelfBurdenRatio = npc.GetChargeClassNotNetWorkSelfBurdenRatio(ChargeClassId, (int)EnumNotNetWork.OutPat, patient.OutPatId, (int)EnumPriceCodeType.Charge, Model.ChargeCode);
                    }


                    // StopTime, CreateTime, SignTime and DocSysId are assigned again with the same
                    // values; ExeDeptId here replaces the user's department set earlier.
                    Orders.ChargeType = Model.ChargeType;//收费项目类型
                    Orders.StopTime = dtNow;//停开时间
                    Orders.CreateTime = dtNow;//创建时间
                    Orders.ExeDeptId = ExeDeptId;//执行科室
                    Orders.SignTime = dtNow;
                    Orders.UsagesForHerbalId = 0;
                    Orders.DocSysId = OrderDocId;
                    // The resolved fee class, possibly overridden from the XML, is the one the
                    // charge step looks up in the fee-class dictionary.
                    Orders.ChargeClassId = ChargeClassId;
                    Orders.BillDeptId = hisDataObj.DeptId;//开方科室

                    Orders.CardId = CardId;
                    Orders.RegisterId = RegisterId;

                    // The foreign keys are 0 and empty text when the XML leaves them out.
                    Orders.Id1 = Convert.ToDecimal(ID1);
                    Orders.Id2 = Convert.ToDecimal(ID2);
                    Orders.Col1 = Col1;
                    Orders.Col2 = Col2;
                    // The serial-number lookup has its own catch, so a failure here does not abort
                    // the order; it falls back to the passed DocRegisterId, which is -1 when none
                    // was given.
                    try
                    {
                        // 1.1如果没有传入DocRegisterId，则对数据库进行处方流水号处理
                        //处方流水号
                        if (DocRegisterId == decimal.MinusOne)
                        {
                            ZYHISBLLComm.Out.AbstractOutPrescription zpd = new ZYHISBLLComm.Out.OutPrescriptionBL(transfer, hisDataObj);
                            // The lookup uses the doctor and the registration; the first row's
                            // DOC_REGISTER_ID is taken, and no rows leave -1.
                            System.Data.DataSet dst = zpd.SelectDocRegisterId(Orders.DocSysId, Orders.RegisterId);
                            if (dst != null && dst.Tables.Count > 0 && dst.Tables[0].Rows.Count > 0)
                            {
                                Orders.DocRegisterId = Convert.ToDecimal(dst.Tables[0].Rows[0]["DOC_REGISTER_ID"]);
                            }
                            else
                            {
                                Orders.DocRegisterId = decimal.MinusOne;
                            }
                        }
                        else
                        {
                            Orders.DocRegisterId = DocRegisterId;
                        }
                    }
                    catch (Exception)
                    {
                        Orders.DocRegisterId = DocRegisterId;
                    }
                    //序列号处理end
                    Orders.InputDeptId = hisDataObj.DeptId;
                    // The serious-illness flag and the input department are the last fields set
                    // before the insert.
                    Orders.IsSeriousIllness = IsSeriousIllness;
                    //插入门诊医嘱
                    bool Result = OutOrderDAL.InsertOutOrders(Orders);
                    // A false insert result rolls back and returns directly, so this case skips
                    // the outer catch and writes nothing to the error log.
                    if (!Result)
                    {
                        //事务回滚
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();

                        Memo = "写入医嘱表（费用表）失败！";
                        // Same result shape as the outer failure path: "0", "-1" and the message.
                        return getReturnXmlStr("0", "-1", Memo, "");
                    }

                    // 1. 计价
                    if (OrderStatus == (int)EnumOutOrderStatus.Charge)
                    {
                        // This block runs only when OrderStatus equals the charge status; other
                        // statuses stop after the insert. The list holds only this order, so the
                        // loop below runs once.
                        IList<ZYHISModel.OutOrders> OutOrdersItem = new List<OutOrders>();
                        // Fee-class details are cached in DictChargeClass by id, so each class is
                        // loaded once per parameter object; an unknown class throws and the
                        // transaction rolls back.
                        ZYHISDAL.DICT.IChargeClassDAL ChargeClassDAL = GetDALInstance<ZYHISDAL.DICT.IChargeClassDAL>();
                        AbstractOutOrderBL OutOrderBL = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj);

                        OutOrdersItem.Add(Orders);
                        ParamOutOrderChargeTemp paramOutOrderChargeTemp = new ParamOutOrderChargeTemp();
                        string BeanName = "";
                        foreach (ZYHISModel.OutOrders o in OutOrdersItem)
                        {
                            paramOutOrderChargeTemp.OutOrderId = o.OutOrderId;
                            paramOutOrderChargeTemp.OutOrder = o;

                            if (!paramOutOrderChargeTemp.DictChargeClass.ContainsKey(o.ChargeClassId))
                            {
                                ChargeClassFull chargeClass = ChargeClassDAL.SelectChargeClassFull(o.ChargeClassId);
                                if (chargeClass == null)
                                {
                                    throw new Exception("患者医嘱信息中的费别错误");
                                }
                                paramOutOrderChargeTemp.DictChargeClass.Add(o.ChargeClassId, chargeClass);
                            }

                            //是否使用HIS端价格
                            paramOutOrderChargeTemp.OutOrder.IsUseHisPrice = IsUseHisPrice;
                            // The HIS price and discount choices parsed from the XML are passed to
                            // the charge step, with the caller's discount ratio used when
                            // IsCanReGetPrefer is false.
                            paramOutOrderChargeTemp.OutOrderChargeTemp.IsCanReGetPrefer = IsCanReGetPrefer;
                            paramOutOrderChargeTemp.OutOrderChargeTemp.PreferAmount1 = PreferAmount1;

                            // BeanName is passed by reference, but its value is not read after the
                            // call in this method.
                            Result = OutOrderBL.OutOrdersToChargeTemp(paramOutOrderChargeTemp, ref BeanName);
                            if (!Result)
                            {
                                //事务回滚
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();

                                Memo = "门诊医嘱转入计价临时表失败！";
                                // Like the insert failure, this return rolls back and reports
                                // failure without reaching the error log.
                                return getReturnXmlStr("0", "-1", Memo, "");
                            }
                        }
                    }
                    //执行事务
                    transfer.ExecuteAll();

                }
                catch (Exception e)
                {
                    //事务回滚
                    transfer.LastOperationSuccess = false;
                    // The last operation is marked failed before the rollback; rethrowing sends
                    // the message to the outer catch for logging.
                    transfer.RollbackTran();
                    throw e;
                }
            }
            catch (Exception ex)
            {
                ResultMessage = ex.Message;
                // The message is logged under this method's name and stored in ResultMessage,
                // which turns the result below into a failure.
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabOutOrderForChargeDict");
            }

            // Success gives "1" with the new OUT_ORDER_ID as Out; failure gives "0" with "-1".
            // Returns from inside the transaction block never reach here.
            OutValue = ResultMessage == "" ? "1" : "0";
            Out = ResultMessage == "" ? OutOrderId.ToString() : "-1";
            // 返回包含data错误信息、处方号、处方ID
            return getReturnXmlStr(OutValue, Out, ResultMessage, "");
        }
        #endregion

        /// <summary>
        /// 写药品医嘱
        /// </summary>
        /// <param name="OutPatId">门诊病人ID</param>
        /// <param name="CardId">门诊卡ID</param>
        /// <param name="RegisterId">门诊挂号ID</param>
        /// <param name="OrderDocId">开立医生SYSid</param>
        /// <param name="OrderStatus">医嘱状态-1=草稿0=暂存1=计价</param>
        /// <param name="InValue">xml格式的参数列表，取值如下：
        /// 收费价格ID   ChargePriceId; 药品产地ID    DrugProduceId;
        /// 最低一次使用单位剂量 Dose；药品实际数量 Quantity；
        /// 执行科室ID ExeDeptId；药品类型 DrugSelectType；
        /// 医嘱暂存主单ID OrderMainId；自负比例 SelfBurdenRatio；
        /// 处方流水号 DocRegisterId；医嘱来源 OrderSource；备注 Memo；
        /// 医嘱外键ID1 Id1；费别ID ChargeClassId；剂数 SetCount
        /// </param>
        /// <returns>
        /// OutValue为1表示成功，0表示失败； Out返回值为门诊医嘱ID
        /// </returns>
        public string LabOutOrderForDrug(decimal OutPatId, decimal CardId, decimal RegisterId,
            string OrderDocId, int OrderStatus, string InValue)
        {
            string Memo = "";
            string OutValue = "0";
            string Out = "";
            string ResultMessage = "";

            //收费价格ID
            //药品产地ID
            decimal ChargePriceId, DrugProduceId;

            //最低一次使用单位剂量:Dose;药品实际数量（暂存为1）
            decimal Dose, Quantity;

            // Unlike the charge method, an empty or missing ExeDeptId is rejected, because the
            // pharmacy department selects which stock record is read.
            string ExeDeptId = "";

            //药品类型：1=药剂科药品  2=药剂科药品批次  、3=药剂科药品条码  4=药剂科药品单包   18:中药
            string DrugSelectType = "1";

            //医嘱主ID（标记医嘱第一条为依据）
            decimal OrderMainId = Convert.ToDecimal(-1);

            //自负比例（新增）
            decimal SelfBurdenRatio = 100;
            // As in the charge method, only a SelfBurdenRatio node in the XML sets this and
            // replaces the default of 100.
            bool IsUseConfigSelfRatio = false;

            //医嘱流水号
            decimal DocRegisterId = -1;

            // 医嘱来源 1:门诊医生站   2:静脉配置中心  3:留观医生站 4:过敏源
            int OrderSource = 2;


            // Stays -1 unless the transaction allocates an id, so a failure before that still
            // reports "-1".
            decimal OutOrderId = -1;

            //费别ID
            int ChargeClassId = 0;

            //拼包数量
            int SetCount = 0;

            //医嘱外键Id1
            decimal Id1 = decimal.MinusOne;

            // Failures from the account check through to the rethrown transaction errors all end
            // in the outer catch and become a logged "0"/"-1" result.
            try
            {
                // 初始化返回值数据集
                if (hisDataObj == null)
                {
                    hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = OrderDocId;

                //初始化SystemUser, 用于判断账号是否有效
                SystemUser user = GetSysUser(OrderDocId);
                if (user == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (user.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }

                hisDataObj.HospitalId = user.HospitalId;
                hisDataObj.DeptId = user.DeptId;
                // The account is also stored on hisDataObj, because its SelectDrugType is read
                // below when the XML leaves out DrugSelectType.
                hisDataObj.SystemUser = user;

                // 将输入的xml进行解析
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InValue);

                // 获取输入参数
                ChargePriceId = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "ChargePriceId"));
                // ChargePriceId, DrugProduceId, Dose and Quantity are all required; a missing or
                // non-numeric node ends the call with a failure.
                DrugProduceId = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "DrugProduceId"));
                Dose = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "Dose"));
                Quantity = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "Quantity"));

                // DrugSelectType resolves in order: the XML node; else "3" when
                // UseTheNewInventoryMode is "1"; else the part of the user's SelectDrugType before
                // the first '-', so "2-x" gives "2".
                if (GetXmlNode(xmldoc, "data", "DrugSelectType") != null)
                {
                    DrugSelectType = GetXmlNodeValue(xmldoc, "data", "DrugSelectType");
                }
                else
                {
                    //配置库存方式
                    if (ZYHISBLLComm.ConfigContent.GetConfigValue("UseTheNewInventoryMode") == "1")
                    {
                        DrugSelectType = "3";
                    }
                    else
                    {
                        if (hisDataObj.SystemUser.SelectDrugType != "")
                        {
                            DrugSelectType = hisDataObj.SystemUser.SelectDrugType.Split('-')[0];
                        }
                    }
                }
                // A present but empty node, or an empty user setting, also ends up as "1".
                if (DrugSelectType == "")
                {
                    DrugSelectType = "1";
                }

                ExeDeptId = GetXmlNodeValue(xmldoc, "data", "ExeDeptId");

                // IsNullOrEmpty rejects both an empty node value and null.
                if (string.IsNullOrEmpty(ExeDeptId))
                {
                    throw new Exception("药房执行科室不能为空或者NULL！");
                }

                if (GetXmlNode(xmldoc, "data", "OrderMainId") != null)
                {
                    OrderMainId = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "OrderMainId"));
                }

                if (GetXmlNode(xmldoc, "data", "SelfBurdenRatio") != null)
                {
                    SelfBurdenRatio = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "SelfBurdenRatio"));
                    IsUseConfigSelfRatio = true;
                }

                //医嘱流水号
                if (GetXmlNode(xmldoc, "data", "DocRegisterId") != null)
                {
                    DocRegisterId = decimal.Parse(GetXmlNodeValue(xmldoc, "data", "DocRegisterId"));
                }

                //医嘱来源 1:门诊医生站   2:静脉配置中心  3:留观医生站 4:过敏源
                if (GetXmlNode(xmldoc, "data", "OrderSource") != null)
                {
                    OrderSource = Convert.ToInt32(GetXmlNodeValue(xmldoc, "data", "OrderSource"));
                }
                if (GetXmlNode(xmldoc, "data", "Memo") != null)
                {
                    Memo = GetXmlNodeValue(xmldoc, "data", "Memo");
                }

                // Id1 is read only when present and non-empty, otherwise it stays -1; Id2, Col1
                // and Col2 are fixed values in this method.
                if (GetXmlNode(xmldoc, "data", "Id1") != null && GetXmlNodeValue(xmldoc, "data", "Id1") != "")
                {
                    Id1 = Convert.ToDecimal(GetXmlNodeValue(xmldoc, "data", "Id1"));
                }

                //门诊病人
                AbstractOutPatBL outpatbl = new OutPatBL(hisDataObj);
                OutPAT patient = outpatbl.GetSingleOutPATById(OutPatId);
                if (patient == null)
                {
                    throw new Exception("获取病人信息失败！");
                }
                // The patient's fee class is the default, replaced by the XML ChargeClassId under
                // the same config rule as in the charge method.
                ChargeClassId = patient.ChargeClassId;
                string IsOpenOneCardManyChargeClasses = ZYHISBLLComm.ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                IsOpenOneCardManyChargeClasses = IsOpenOneCardManyChargeClasses == "" ? "0" : IsOpenOneCardManyChargeClasses;
                if (IsOpenOneCardManyChargeClasses == "1")
                {
                    if (GetXmlNode(xmldoc, "data", "ChargeClassId") != null && GetXmlNodeValue(xmldoc, "data", "ChargeClassId") != "")
                    {
                        ChargeClassId = Convert.ToInt32(GetXmlNodeValue(xmldoc, "data", "ChargeClassId"));
                    }
                }

                //费别BLL
                NetWorkingPatClassBL npc = new NetWorkingPatClassBL(hisDataObj);
                //药品dal
                ZYHISDAL.Drug.IDrugStockDAL drugStockDAL = GetDALInstance<ZYHISDAL.Drug.IDrugStockDAL>();
                //根据库存方式初始化药品信息3种库存模式
                ZYHISModel.DrugStockFirmInfo dsf = new DrugStockFirmInfo();
                // All three stock records are created up front so the ternaries below can name any
                // of them; only the one matching DrugSelectType is then filled from the database
                // and read.
                ZYHISModel.DrugStockSpecInfo dss = new DrugStockSpecInfo();
                ZYHISModel.DrugStorageInfo dsi = new DrugStorageInfo();

                // Both factors default to 1 and are replaced from the loaded stock record; they
                // are the divisor in the herbal quantity below.
                decimal DosePerUnit = decimal.One;//药品转换系数  门诊3 5
                decimal AmountPerPackage = decimal.One;//包装规格     100   100/300   1000  1000/3000   1
                //判断库存模式
                //1按药品配药，
                if (DrugSelectType == "1")
                {
                    // Type "1" looks up by department, producer and charge price; "2" by
                    // department and producer at spec level; any other type, "3" included, uses
                    // the storage record. A null result throws.
                    dsf = drugStockDAL.SelectDrugStockFirmInfoForLABService(ExeDeptId, DrugProduceId, ChargePriceId);
                    if (dsf == null)
                    {
                        throw new Exception("获取药品到产地信息失败！");
                    }
                    DosePerUnit = dsf.DosePerUnit;
                    AmountPerPackage = dsf.AmountPerPackage;
                }
                //2规格
                else if (DrugSelectType == "2")
                {
                    dss = drugStockDAL.SelectDrugStockInfoSpec(ExeDeptId, DrugProduceId);
                    if (dss == null)
                    {
                        throw new Exception("获取药品到规格信息失败！");
                    }
                    DosePerUnit = dss.DosePerUnit;
                    AmountPerPackage = dss.AmountPerPackage;
                }
                //其他库存模式
                else
                {
                    dsi = drugStockDAL.SelectDrugStorageInfo(ExeDeptId, DrugProduceId);
                    if (dsi == null)
                    {
                        throw new Exception("获取药品到第三种库存模式信息失败！");
                    }
                    DosePerUnit = dsi.DosePerUnit;
                    AmountPerPackage = dsi.AmountPerPackage;
                }

                //判断是否中药
                int ChargeType = DrugSelectType == "1" ? dsf.ChargeType :
                    DrugSelectType == "2" ? dss.ChargeType : dsi.ChargeType;
                // Only charge types 81 through 90 recompute the quantity from dose and set count;
                // every other type keeps the Quantity from the XML.
                if (ChargeType >= 81 && ChargeType <= 90)
                {
                    // SetCount must be present, non-empty and greater than zero; otherwise it
                    // stays 0 and the XML Quantity is kept.
                    if (GetXmlNode(xmldoc, "data", "SetCount") != null && GetXmlNodeValue(xmldoc, "data", "SetCount").ToString() != "")
                    {
                        SetCount = Convert.ToInt32(GetXmlNodeValue(xmldoc, "data", "SetCount"));
                        if (SetCount > 0)
                        {
                            // Quantity is dose times sets, divided by package size times the
                            // conversion factor. Example: Dose 10, SetCount 7, AmountPerPackage 1
                            // and DosePerUnit 30 give 70 / 30 = 2.3333…
                            Quantity = Dose * SetCount / (AmountPerPackage * DosePerUnit);
                            //数量取整方式
                            string GetCountRoundConfig = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("ZCYSetting", "GetCountRoundConfig");
                            // Config value "0" rounds to four decimals, giving 2.3333 in the
                            // example; any other value, empty included, rounds up to a whole
                            // number, giving 3.
                            if (GetCountRoundConfig == "0")
                            {
                                Quantity = System.Math.Round(Quantity, 4);
                            }
                            else
                            {
                                Quantity = System.Math.Ceiling(Quantity);
                            }
                        }
                    }
                }
                //初始化数据库事务
                transfer = new Transfer();
                // As in the charge method, serial ids, the insert and the charge step share this
                // transaction and roll back together on any exception.
                try
                {
                    // 初始化公用对象
                    DateTime dtNow = hisDataObj.DateTimeNow;
                    ICreateSerial CreateSerial = GetDALInstance<ICreateSerial>(transfer);
                    ZYHISDAL.Order.IOutOrderDAL OutOrderDAL = GetDALInstance<ZYHISDAL.Order.IOutOrderDAL>(transfer);

                    // 如果是新开处方，则获得处方主单ID
                    if (OrderMainId == decimal.MinusOne)
                    {
                        // -1 means a new prescription, so a fresh OUT_ORDER_MAIN_ID is allocated;
                        // a supplied OrderMainId adds this order to an existing main order.
                        OrderMainId = CreateSerial.GetNewSerial("OUT_ORDER_MAIN_ID");
                    }
                    //读取费用模型
                    ZYHISDAL.COMM.IChargePriceDAL ChargePrice = GetDALInstance<ZYHISDAL.COMM.IChargePriceDAL>(transfer);
                    // 获取医嘱ID
                    OutOrderId = CreateSerial.GetNewSerial("OUT_ORDER_ID");

                    //获得本处方次数
                    ZYHISDAL.Order.IOutOrderDAL OutOrder = GetDALInstance<ZYHISDAL.Order.IOutOrderDAL>(transfer);
                    // The prescription number is one above the patient's current maximum for this
                    // card, read inside the transaction.
                    decimal OutOrderNos = OutOrder.SelectMaxOutOrderNo(OutPatId, CardId);
                    OutOrderNos = OutOrderNos + Convert.ToDecimal(1);

                    //构建门诊医嘱表数据模型
                    OutOrders Orders = new OutOrders();

                    Orders.CreateTime = dtNow;//订单创建时间;
                    Orders.DaysCount = 0;//天数
                    Orders.ExeTime = dtNow;//执行时间
                    Orders.ExeSysId = "";//执行人
                    Orders.HospitalId = hisDataObj.HospitalId;//医院ID
                    Orders.IsInvalid = false;//是否作废

                    Orders.MainOrderId = -1;//长期医嘱暂存医嘱ID
                    Orders.OrderMainId = OrderMainId;//医嘱主ID
                    Orders.OrderSource = OrderSource;//医嘱来源1:门诊医生站   2:静脉配置中心  3:留观医生站 4:过敏源
                    Orders.OrderStatus = OrderStatus;//订单状态-1退回2草稿,0-暂存,1-保存,比如在会诊时保存数据-
                    Orders.OutOrderId = OutOrderId;//订单ID
                    Orders.OutOrderNo = OutOrderNos;//处方号
                    Orders.PatId = OutPatId;//病人ID
                    Orders.PresCode = "";//临时医嘱关联检查单ID
                    Orders.RecipeId = -1;//处方笺ID
                    // Stays 0 unless the herbal branch took a positive set count from the XML.
                    Orders.SetCount = SetCount;//剂数
                    Orders.SignDeptId = hisDataObj.DeptId;//签名部门ID
                    Orders.SignSysId = hisDataObj.UserSysId;//签名人
                    Orders.SignTime = dtNow;//医嘱签署时间
                    Orders.SkinTest = 0;//皮试-0-未设置1-皮试3-免试
                    Orders.Speed = decimal.Zero;//速度
                    Orders.SpeedText = "";//速度单位
                    Orders.StopDeptId = "";//停止部门ID
                    Orders.StopDocId = "";//停止人
                    Orders.StopTime = dtNow;//停止时间
                    // Unit, spec, name, price, dose unit, charge type and drug code all come from
                    // the single stock record that DrugSelectType selected.
                    if (DrugSelectType == "1")
                    {
                        Orders.Unit = dsf.PackageUnit;
                    }
                    else if (DrugSelectType == "2")
                    {
                        Orders.Unit = dss.PackageUnit;
                    }
                    else
                    {
                        Orders.Unit = dsi.PackageUnit;
                    }
                    Orders.DocSysId = OrderDocId;//医生SYSID
                    Orders.Dose = Dose;//剂量
                    Orders.DoseUnit = DrugSelectType == "1" ? dsf.DoseUnitName :
                        DrugSelectType == "2" ? dss.DoseUnitName : dsi.DoseUnitName;//剂量单位
                    Orders.DrugProduceId = DrugProduceId;//药品产地ID
                    // Convert.ToInt32 throws on a non-numeric DrugSelectType taken from the XML or
                    // the user setting, and the transaction rolls back.
                    Orders.DrugSelectType = System.Convert.ToInt32(DrugSelectType);//药品类型
                    Orders.ExeDeptId = hisDataObj.DeptId;//医嘱所属科室
                    // Drug orders are written with order property 1.
                    Orders.OrderProp = 1;//医嘱性质
                    Orders.SkinTestTypeId = -1;//皮试结果=1待皮试结果等于0 皮试；等于3 免试；等于5 不过敏可以使用
                    if (DrugSelectType == "1")
                    {
                        Orders.Spec = dsf.PackageSpec;
                    }
                    else if (DrugSelectType == "2")
                    {
                        Orders.Spec = dss.PackageSpec;
                    }
                    else
                    {
                        Orders.Spec = dsi.PackageSpec;
                    }
                    Orders.FrequencyId = -1;//频率次数ID
                    Orders.Memo = Memo;//备注
                    Orders.OrderId = ChargePriceId;//订单数据主键
                    if (DrugSelectType == "1")
                    {
                        Orders.OrderName = dsf.DrugName;
                    }
                    else if (DrugSelectType == "2")
                    {
                        Orders.OrderName = dss.DrugName;
                    }
                    else
                    {
                        Orders.OrderName = dsi.DrugName;
                    }
                    // Type "1" takes Price from the producer record and the other types take
                    // CurrentPrice; this method reads no price from the XML.
                    Orders.Price = DrugSelectType == "1" ? dsf.Price : DrugSelectType == "2" ? dss.CurrentPrice : dsi.CurrentPrice;
                    Orders.Quantity = Quantity;//数量
                    // Amount uses the possibly recomputed herbal quantity; price 4 and quantity 3
                    // give 12.
                    Orders.Amount = Orders.Price * Orders.Quantity;
                    Orders.UsageId = -1;//用法ID

                    //优先使用外部传入的自负比例，在获取医生端数据时判断
                    if (IsUseConfigSelfRatio)
                    {
                        // A ratio from the XML takes precedence; otherwise it is computed under
                        // the drug price-code type, keyed by the drug code from the selected stock
                        // record.
                        Orders.SelfBurdenRatio = SelfBurdenRatio;
                    }
                    else
                    {
                        //自负比例
                        Orders.SelfBurdenRatio = npc.GetChargeClassNotNetWorkSelfBurdenRatio(ChargeClassId, (int)EnumNotNetWork.OutPat, patient.OutPatId, (int)EnumPriceCodeType.Drug, DrugSelectType == "1" ? dsf.DrugCode : DrugSelectType == "2" ? dss.DrugCode : dsi.DrugCode);
                    }

                    Orders.ChargeType = DrugSelectType == "1" ? dsf.ChargeType : DrugSelectType == "2" ? dss.ChargeType : dsi.ChargeType;//收费项目类型
                    Orders.StopTime = dtNow;//停开时间
                    Orders.CreateTime = dtNow;//创建时间
                    // The XML pharmacy department replaces the user's department set above and is
                    // the value inserted.
                    Orders.ExeDeptId = ExeDeptId;//执行科室
                    Orders.SignTime = dtNow;
                    Orders.UsagesForHerbalId = 0;
                    Orders.DocSysId = OrderDocId;
                    Orders.ChargeClassId = ChargeClassId;
                    Orders.BillDeptId = hisDataObj.DeptId;//开方科室

                    Orders.CardId = CardId;
                    Orders.RegisterId = RegisterId;

                    Orders.Id1 = Id1;
                    // Id2 is fixed at -2 and Col1 and Col2 are empty for drug orders, whereas the
                    // charge method takes them from the XML.
                    Orders.Id2 = new decimal(-2);
                    Orders.Col1 = "";
                    Orders.Col2 = "";
                    // Same fallback as in the charge method: a failed lookup keeps the passed
                    // DocRegisterId and does not abort the order.
                    try
                    {
                        // 1.1如果没有传入DocRegisterId，则对数据库进行处方流水号处理
                        //处方流水号
                        if (DocRegisterId == decimal.MinusOne)
                        {
                            ZYHISBLLComm.Out.AbstractOutPrescription zpd = new ZYHISBLLComm.Out.OutPrescriptionBL(transfer, hisDataObj);

                            System.Data.DataSet dst = zpd.SelectDocRegisterId(Orders.DocSysId, Orders.RegisterId);
                            if (dst != null && dst.Tables.Count > 0 && dst.Tables[0].Rows.Count > 0)
                            {
                                Orders.DocRegisterId = Convert.ToDecimal(dst.Tables[0].Rows[0]["DOC_REGISTER_ID"]);
                            }
                            else
                            {
                                Orders.DocRegisterId = decimal.MinusOne;
                            }
                        }
                        else
                        {
                            Orders.DocRegisterId = DocRegisterId;
                        }
                    }
                    catch (Exception)
                    {
                        Orders.DocRegisterId = DocRegisterId;
                    }
                    //序列号处理end

                    Orders.InputDeptId = hisDataObj.DeptId;


                    //插入门诊医嘱
                    bool Result = OutOrderDAL.InsertOutOrders(Orders);
                    // A false insert result rolls back and returns a failure directly, without an
                    // error-log entry.
                    if (!Result)
                    {
                        //事务回滚
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();

                        Memo = "写入医嘱表（费用表）失败！";
                        return getReturnXmlStr("0", "-1", Memo, "");
                    }

                    // 1. 计价
                    if (OrderStatus == (int)EnumOutOrderStatus.Charge)
                    {
                        // Only orders with the charge status reach this step; the list again holds
                        // only the inserted order.
                        ZYHISBLLComm.Order.ParamOutOrderChargeTemp paramOutOrderChargeTemp = new ZYHISBLLComm.Order.ParamOutOrderChargeTemp();
                        IList<ZYHISModel.OutOrders> OutOrdersItem = new List<OutOrders>();

                        OutOrdersItem.Add(Orders);
                        ZYHISDAL.DICT.IChargeClassDAL ChargeClassDAL = GetDALInstance<ZYHISDAL.DICT.IChargeClassDAL>();
                        ZYHISBLLComm.Order.AbstractOutOrderBL OutOrderBL = OrderClassFactoryBL.GetInstanceOfAbstractOutOrderBL(transfer, hisDataObj);
                        // i counts passes and drugCodes gathers each non-empty drugCode returned
                        // by reference; with one order in the list, the first pass is also the
                        // last.
                        int i = 0;
                        string drugCodes = "";
                        string drugCode = "";
                        foreach (ZYHISModel.OutOrders o in OutOrdersItem)
                        {
                            i++;
                            paramOutOrderChargeTemp.OutOrderId = o.OutOrderId;
                            paramOutOrderChargeTemp.OutOrder = o;

                            // Fee-class details are cached by id; an unknown class throws and the
                            // transaction rolls back.
                            if (!paramOutOrderChargeTemp.DictChargeClass.ContainsKey(o.ChargeClassId))
                            {
                                ChargeClassFull chargeClass = ChargeClassDAL.SelectChargeClassFull(o.ChargeClassId);
                                if (chargeClass == null)
                                {
                                    throw new Exception("患者医嘱信息中的费别错误");
                                }
                                paramOutOrderChargeTemp.DictChargeClass.Add(o.ChargeClassId, chargeClass);
                            }

                            // Unlike the charge method, the HIS price and discount flags are not
                            // set on the parameter object before this call.
                            Result = OutOrderBL.OutOrdersToChargeTemp(paramOutOrderChargeTemp, ref drugCode);
                            if (drugCode != "")
                            {
                                drugCodes += drugCode + ",";
                            }
                            // Codes found before the last order only continue the loop. On the
                            // last order any gathered code throws a stock-shortage message listing
                            // them without the trailing comma, so "A,B," becomes "A,B".
                            if ((i != OutOrdersItem.Count) && (drugCodes != ""))
                            {
                                continue;
                            }
                            if ((i == OutOrdersItem.Count) && (drugCodes != ""))
                            {
                                // The exception goes to the catch below, which rolls back, so a
                                // stock shortage leaves nothing written.
                                throw new Exception("药品[" + drugCodes.Substring(0, drugCodes.Length - 1) + "]库存不足，请更换药品后再进行操作！");
                            }
                            // The Result check comes after the stock check, so a shortage is
                            // reported with the stock message rather than the generic transfer
                            // failure.
                            if (!Result)
                            {
                                //事务回滚
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();

                                Memo = "门诊医嘱转入计价临时表失败！";
                                return getReturnXmlStr("0", "-1", Memo, "");
                            }
                        }
                    }
                    //执行事务
                    transfer.ExecuteAll();

                }
                catch (Exception e)
                {
                    //事务回滚
                    transfer.LastOperationSuccess = false;
                    // The rollback happens before the rethrow, so the outer catch logs the message
                    // after the transaction has already been undone.
                    transfer.RollbackTran();
                    throw e;
                }
            }
            catch (Exception ex)
            {
                ResultMessage = ex.Message;
                // The message is logged under this method's name and becomes ResultMessage, which
                // turns the result into a failure.
                ZYHISDAL.ErrorLog.AddErrorLog("LABService.svc", ex.Message, "LabBll.cs>LabOutOrderForDrug");
            }

            // Success gives "1" with the new OUT_ORDER_ID as Out; any caught failure gives "0" and
            // "-1".
            OutValue = ResultMessage == "" ? "1" : "0";
            Out = ResultMessage == "" ? OutOrderId.ToString() : "-1";
            // 返回包含data错误信息、处方号、处方ID
            return getReturnXmlStr(OutValue, Out, ResultMessage, "");
        }
    }
}
