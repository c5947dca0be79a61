/*
 * Implements XML-in, XML-out service operations for the lab interface. These maintain charge-price
 * items (building a ChargePrice from request XML, inserting it with an optional linked order
 * dictionary entry, or updating it), update the extended order status of outpatient or inpatient
 * order details, insert an outpatient registration, generate a prescription code and read
 * configuration values by business area. The public operations parse the request with the private
 * GetXmlNode and GetXmlNodeValue helpers and resolve the operator through GetSysUser into the
 * shared hisDataObj. They run their DAL calls on a Transfer unit of work and answer through one of
 * the getReturnXmlStr builders as an output element carrying FlagSuc, ReturnValue and ErrMsg. The
 * instance fields hisDataObj and transfer are shared across methods, and a method that creates
 * either one leaves it set on the instance for later calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZYUtilTools;
using ZYHISBLLComm;
using ZYHISModel;
using System.Xml;
using ZYHISBLLComm.Order;
using Newtonsoft.Json;
using ZYHISDAL;
using ZYHISDAL.Order;
using ZYHISDAL.Out;
using ZYHISDAL.DICT;
using ZYHISDAL.COMM;
using ZYHISDAL.Charge;
using ZYHISDAL.Clinic;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// 检验检查（采集）
    /// </summary>
    public partial class LabBll : AbstractBLL
    {

        #region 检验检查项目维护


        /// <summary>
        /// 接口方法项，用于ChargePirce的维护
        /// </summary>
        /// <param name="_XmlDocument">接受HIS参数</param>
        /// <returns></returns>
        private ChargePrice CreateChargePrice(XmlDocument _XmlDocument,string BusiCode)
        {
            //---------接口数据标准----
            string chargeCode = "";
            // Optional request fields keep these defaults when their element is absent: empty
            // strings and price 0, with every flag below false.
            string chargeName = "";
            string inputCode = "";
            int chargeType = 0;
            int measureUnitId = 0;
            string invoiceItemId="";
            string accountItemId="";
            string medRecItemId="";
            string billItemId="";
            string financeItemId = "";
            decimal price = 0;
            string memo = "";
            string otherCode = "";
            string exeDeptId="";
            string spec="";
            // Each flag becomes true only when its element exists and its text is exactly "1"; any
            // other text, "true" included, reads as false.
            bool flag_Drug = false;
            bool isClinic = false;
            bool isLab = false;
            bool isModify = false;
            bool isNurse = false;
            bool isOut = false;
            bool isSub = false;
            bool isSuper = false;
            bool isSurgery = false;
            //--------得到信息
            chargeCode = this.GetXmlNodeValue(_XmlDocument, "data", "ChargeCode");//医嘱编号
            // ChargeCode through FinanceItemId, and ChargeId further down, are read without a
            // GetXmlNode probe, so they are required: GetXmlNodeValue dereferences the node it
            // finds, and a missing element throws NullReferenceException instead of giving an
            // empty string.
            chargeName = this.GetXmlNodeValue(_XmlDocument, "data", "ChargeName");//医嘱名称
            inputCode = this.GetXmlNodeValue(_XmlDocument, "data", "InputCode");//拼音
            // ChargeType and MeasureUnitId go through int.Parse, so an empty or non-numeric value
            // throws FormatException; MeasureUnitId also drives the unit dictionary lookup further
            // down.
            chargeType = int.Parse(this.GetXmlNodeValue(_XmlDocument, "data", "ChargeType"));//收费类型：医嘱、CBG\护理、科研、药品\自备药\验方
            measureUnitId = int.Parse(this.GetXmlNodeValue(_XmlDocument, "data", "MeasureUnitId"));//收费单位
            invoiceItemId = this.GetXmlNodeValue(_XmlDocument, "data", "InvoiceItemId");//科室发票分类
            accountItemId = this.GetXmlNodeValue(_XmlDocument, "data", "AccountItemId");//统计
            medRecItemId = this.GetXmlNodeValue(_XmlDocument, "data", "MedRecItemId");//病案首页
            billItemId = this.GetXmlNodeValue(_XmlDocument, "data", "BillItemId");//成本核算
            financeItemId = this.GetXmlNodeValue(_XmlDocument, "data", "FinanceItemId");//财务统计
            // From here on each element is optional: GetXmlNode returns null when the path is
            // absent, and only then does the default stay. A present but empty ChargePrice element
            // still reaches decimal.Parse and throws.
            if (this.GetXmlNode(_XmlDocument, "data", "ChargePrice") != null)//收费价格
            {
                price = decimal.Parse(this.GetXmlNodeValue(_XmlDocument, "data", "ChargePrice"));
            }
            if (this.GetXmlNode(_XmlDocument, "data", "Memo") != null)//备注
            {
                memo = this.GetXmlNodeValue(_XmlDocument, "data", "Memo");
            }
            if (this.GetXmlNode(_XmlDocument, "data", "OtherCode") != null)//编码
            {
                otherCode = this.GetXmlNodeValue(_XmlDocument, "data", "OtherCode");
            }
            if (this.GetXmlNode(_XmlDocument, "data", "ExeDeptId") != null)//项目所属科室
            {
                exeDeptId = this.GetXmlNodeValue(_XmlDocument, "data", "ExeDeptId");
            }
            if (this.GetXmlNode(_XmlDocument, "data", "Spec")!=null)//规格
            {
                spec = this.GetXmlNodeValue(_XmlDocument, "data", "Spec");
            }
            if (this.GetXmlNode(_XmlDocument, "data", "FlagDrug") != null)
            {
                flag_Drug = this.GetXmlNodeValue(_XmlDocument, "data", "FlagDrug") == "1" ? true : false;//是否药品
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsClinic") != null)//门诊停
            {
                isClinic = this.GetXmlNodeValue(_XmlDocument, "data", "IsClinic") == "1" ? true : false;
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsLab") != null)//是否临床检验
            {
                isLab = this.GetXmlNodeValue(_XmlDocument, "data", "IsLab") == "1" ? true : false;
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsModify") != null)//允许修改
            {
                isModify = this.GetXmlNodeValue(_XmlDocument, "data", "IsModify") == "1" ? true : false;
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsNurse")!=null)//护理可见
            {
                isNurse = this.GetXmlNodeValue(_XmlDocument, "data", "IsNurse") == "1" ? true : false;
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsOut") != null) //可交代
            {
                isOut = this.GetXmlNodeValue(_XmlDocument, "data", "IsOut") == "1" ? true : false;
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsSub") != null)//是否分包医嘱
            {
                isSub = this.GetXmlNodeValue(_XmlDocument, "data", "IsSub") == "1" ? true : false;
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsSuper") != null)//可启动分包医嘱
            {
                isSuper = this.GetXmlNodeValue(_XmlDocument, "data", "IsSuper") == "1" ? true : false;
            }
            if (this.GetXmlNode(_XmlDocument, "data", "IsSurgery") != null)//手术室可见
            {
                isSurgery = this.GetXmlNodeValue(_XmlDocument, "data", "IsSurgery") == "1" ? true : false;
            }
            //--------得到计量单位
            IDictDAL dictDAL = (IDictDAL)this.GetDict(HisDictType.Price_计量单位, transfer);
            IDict dictUnitInfo = dictDAL.SelectSingleDictById(measureUnitId);
            //-------得到对象，写入数据库
            ChargePrice chargeObj = null;
            IChargePriceDAL chargePriceDAL = (IChargePriceDAL)GetDALInstance<IChargePriceDAL>(transfer);
            // ChargeId is parsed as decimal, and the stored row is fetched before the method
            // decides between editing that row and building a new object.
            chargeObj = chargePriceDAL.SelectChargePriceById(decimal.Parse((this.GetXmlNodeValue(_XmlDocument, "data", "ChargeId"))));
            // Only BusiCode "1" combined with an existing row edits that row in place; no row
            // found, or any other BusiCode, builds a fresh ChargePrice, so BusiCode "0" with a
            // known ChargeId still yields a new object. The edit branch copies only codes, names,
            // type, the statistic item ids and the unit, and leaves price, flags, memo, spec and
            // executing department on the stored row as they were.
            if (chargeObj != null  && BusiCode=="1")
            {
                chargeObj.ChargeCode = chargeCode;
                chargeObj.ChargeName = chargeName;
                chargeObj.AccountItemId = accountItemId;
                chargeObj.BillItemId = billItemId;
                chargeObj.ChargeType = chargeType;
                chargeObj.FinanceItemId = financeItemId;
                chargeObj.InputCode = inputCode;
                chargeObj.InvoiceItemId = invoiceItemId;
                chargeObj.MeasureUnitId = measureUnitId;
                chargeObj.MeasureUnitName = dictUnitInfo.Name;
                chargeObj.MedRecItemId = medRecItemId;
            }
            else
            {
                // The new object also gets values the request cannot set: not invalid, special
                // type 0, no drug link, LimitSexId -1, and creation, start and stop time all equal
                // to hisDataObj.DateTimeNow.
                ChargePrice chargeObjTemp = new ChargePrice();
                chargeObjTemp.IsInvalid = false;
                chargeObjTemp.AccountItemId = accountItemId;
                chargeObjTemp.BillItemId = billItemId;
                chargeObjTemp.ChargeCode = chargeCode;
                chargeObjTemp.ChargeName = chargeName;
                chargeObjTemp.ChargeType = chargeType;
                chargeObjTemp.ExeDeptId = exeDeptId;
                chargeObjTemp.FinanceItemId = financeItemId;
                chargeObjTemp.FlagDrug = flag_Drug;
                // HospitalId is taken from the shared hisDataObj, so that object must already
                // exist when this runs; a null hisDataObj throws here.
                chargeObjTemp.HospitalId = hisDataObj.HospitalId;
                chargeObjTemp.InputCode = inputCode;
                chargeObjTemp.InvoiceItemId = invoiceItemId;
                chargeObjTemp.IsClinic = isClinic;
                chargeObjTemp.IsLab = isLab;
                chargeObjTemp.IsModify = isModify;
                chargeObjTemp.IsNurse = isNurse;
                chargeObjTemp.IsOut = isOut;
                chargeObjTemp.IsSub = isSub;
                chargeObjTemp.IsSuper = isSuper;
                chargeObjTemp.IsSurgery = isSurgery;
                chargeObjTemp.MeasureUnitId = measureUnitId;
                chargeObjTemp.MeasureUnitName = dictUnitInfo.Name; ;
                chargeObjTemp.MedRecItemId = medRecItemId;
                chargeObjTemp.Price = price;
                chargeObjTemp.Spec =spec;
                //无主项id为-1
                chargeObjTemp.SpecialType = 0;
                chargeObjTemp.SuperiorId = decimal.Parse("-1");
                chargeObjTemp.CreateTime = hisDataObj.DateTimeNow;
                chargeObjTemp.StartTime = hisDataObj.DateTimeNow;
                chargeObjTemp.StopTime = hisDataObj.DateTimeNow;
                chargeObjTemp.DrugId = 0;
                chargeObjTemp.Memo = memo;//备注
                chargeObjTemp.OtherCode = otherCode;//输入其他编码的一项
                chargeObjTemp.LimitSexId = -1;
                chargeObj = chargeObjTemp;

            }
            // Nothing is written to the database in this method; AddChargePrice and
            // ChangeChargePrice are the methods in this file that take a ChargePrice and write it.
            return chargeObj;

        }

        /// <summary>
        /// 增加Charge对象相关的医嘱字典和医嘱计价关系
        /// </summary>
        /// <param name="ChargeObj"></param>
        /// <returns></returns>
        private void AddChargePrice(ChargePrice ChargeObj, string AddOrder, string OrderClassId)
        {
            IChargeManagementDAL chargeManagementDAL = (IChargeManagementDAL)GetDALInstance<IChargeManagementDAL>(transfer);
            // OrderNo is set to the value SelectMaxOrderNo returns on the same transfer, used as
            // returned without adding to it.
            int intOrderNo = chargeManagementDAL.SelectMaxOrderNo();
            ChargeObj.OrderNo = intOrderNo;
            // The charge row is inserted before the optional order dictionary rows. Every failure
            // in this method is reported by throwing, and rollback is left to whoever owns the
            // transfer.
            if (chargeManagementDAL.InsertNewChargePrice(ChargeObj) == false)
            {
                throw new Exception("写入ChargePrice时出错！");
            }

            // Only AddOrder "1" also creates an order dictionary entry and its order-to-charge
            // link; any other value, null included, stops after the charge insert.
            if (AddOrder == "1")//在西药检验检查增加项目时增加医嘱字典，目前西药检验检查中不增加项目
            {
                #region 增加对应的医嘱项目

                bool boolOrderResult = false;
                FaceDictOrders dictOrdersBll = new FaceDictOrders(transfer, hisDataObj);//初始化医嘱，增加医嘱
                OrderVsCharge orderVsCharge = new OrderVsCharge();
                DictOrders dictOrders = new DictOrders();
                ZYHISBLLComm.Order.DictOrdersBL dictOrdorderBLL = new ZYHISBLLComm.Order.DictOrdersBL(transfer, hisDataObj);
                // The serial DAL is obtained without the transfer argument, and the new order id
                // is drawn from the CHARGE_ID serial.
                ICreateSerial newSerial=(ICreateSerial)GetDALInstance<ICreateSerial>();//创建子的DAL来创建主键
                dictOrders.OrderId = newSerial.GetNewSerial("CHARGE_ID");
                dictOrders.OrderCode = ChargeObj.ChargeCode;
                // When CheckOrderCode returns true for the charge code, the order instead takes a
                // code one above the current maximum. With a maximum of 1045, for example,
                // OrderCode becomes "1046". A maximum of -1 aborts with an exception.
                if (dictOrdorderBLL.CheckOrderCode(dictOrders.OrderCode) == true)
                {
                    decimal maxOrderCode = dictOrdorderBLL.GetMaxOrderCode();
                    if (maxOrderCode != -1)
                    {
                        dictOrders.OrderCode = (++maxOrderCode).ToString();
                    }
                    else
                    {
                        throw new Exception("获取医嘱编号OrderCode时出错！");
                    }
                }
                dictOrders.IsAlias = false;
                dictOrders.ScientOrderId = -1;
                dictOrders.OrdersName = ChargeObj.ChargeName;
                dictOrders.OrderType = ChargeObj.ChargeType;
                // OrderClassId must parse as int; otherwise int.Parse throws after the charge row
                // was already queued on the transfer.
                dictOrders.OrderClass = int.Parse(OrderClassId);
                dictOrders.IsInvalid = false;
                dictOrders.InputCode = ChargeObj.InputCode;
                // Several order fields are fixed rather than copied: IsAlias false, ScientOrderId
                // -1, empty OtherCode and BarcodeEx, IsContinue and IsSt false, EditType 0 and
                // IsHasItems true.
                dictOrders.OtherCode = "";
                dictOrders.FullCode = ChargeObj.FullCode;
                dictOrders.IsOut = ChargeObj.IsOut;
                dictOrders.IsClinic = ChargeObj.IsClinic;
                dictOrders.IsContinue = false;
                dictOrders.IsSt = false;
                dictOrders.EditType = 0;
                dictOrders.Price = ChargeObj.Price;
                dictOrders.HospitalId = ChargeObj.HospitalId;
                dictOrders.IsModify = ChargeObj.IsModify;
                dictOrders.IsLab = ChargeObj.IsLab;
                dictOrders.BarcodeEx = "";
                dictOrders.Spec = ChargeObj.Spec;
                dictOrders.IsHasItems = true;
                dictOrders.ExeDeptId = ChargeObj.ExeDeptId;
                dictOrders.CreateTime = ChargeObj.CreateTime;
                dictOrders.EditTime = ChargeObj.CreateTime;
                dictOrders.OrderUnitId = ChargeObj.MeasureUnitId;
                dictOrders.OrderUnitName = ChargeObj.MeasureUnitName;
                dictOrders.IsDecimal = ChargeObj.IsDecimal;
                dictOrders.Memo = ChargeObj.Memo;
                dictOrders.LimitSexId = ChargeObj.LimitSexId;
                //医嘱计价关系
                orderVsCharge.OrderId = dictOrders.OrderId;
                orderVsCharge.ChargeId = ChargeObj.ChargeId;
                orderVsCharge.Quantity = 1;
                orderVsCharge.Price = ChargeObj.Price;
                orderVsCharge.IsPriceModi = false;
                // The dictionary entry is written before the link row; each write is checked, and
                // a false result throws with its own message.
                boolOrderResult = dictOrdersBll.AddDictOrderNew_Charge_Price(dictOrders);
                if (boolOrderResult == false)
                {
                    throw new Exception("写入医嘱字典信息时出错！");
                }
                boolOrderResult = dictOrdersBll.AddOrderVsCharge_Charge_Price(orderVsCharge);
                if (boolOrderResult == false)
                {
                    throw new Exception("写入医嘱计价关系时出错！");
                }
                #endregion
            }
        }

        /// <summary>
        /// 更新Charge对象
        /// </summary>
        /// <param name="ChargeObj"></param>
        /// <returns></returns>
        private void ChangeChargePrice(ChargePrice ChargeObj)
        {
            IChargeManagementDAL chargeManagementDAL = (IChargeManagementDAL)GetDALInstance<IChargeManagementDAL>(transfer);
            // The stored row is reloaded only to carry its OrderNo into the incoming object, so an
            // update keeps the item's existing OrderNo even when the object was built fresh, as
            // CreateChargePrice's insert branch does without assigning OrderNo.
            ChargePrice chargePrice = chargeManagementDAL.SelectChargePriceById(ChargeObj.ChargeId);
            //更新ChargePrice
            ChargeObj.OrderNo = chargePrice.OrderNo;
            // Two tables are updated in turn on the same transfer; either returning false throws,
            // and rollback is left to the transfer's owner.
            if (chargeManagementDAL.UpdateChargePrice(ChargeObj) == false)
            {
                throw new Exception("更新ChargePrice时出错！");
            }
            //更新SelectChargeTable
            if (chargeManagementDAL.UpdateSelectChargeTable(ChargeObj) == false)
            {
                throw new Exception("更新SelectChargeTable时出错！");
            }
        }

        #endregion

        #region 医嘱计费销账

        /// <summary>
        /// 检验检查验收取消
        /// </summary>
        /// <param name="BusiCode">业务标志，0门诊</param>
        /// <param name="InValue">接收对象</param>
        /// <returns>XML结构输出</returns>
        public string SaveOrderTrack(string BusiCode, string InValue)
        {
            // The outcome is decided at the end from ErrMsg alone. An empty ErrMsg gives FlagSuc
            // "1" with the converted detail id list as ReturnValue; anything else gives "0" and
            // "-1".
            string FlagSuc = "0";//返回结果
            String ErrMsg = "";//错误信息
            string ReturnValue="";
            string detailId="";
            string userSysId = "-1";//系统登录工作人员id
            int trackType=-1;
            decimal patInHosId = -1;
            string orderMainId="-1";
            decimal patId=-1;
            string deptId="";
            // ownTransfer records whether this call created the transfer, so the final ExecuteAll
            // runs only for a transfer this method owns.
            bool ownTransfer = false;
            bool flag_ReExam = false; // 是否检验重查
            try
            {
                // Empty input is turned into an exception so it reaches the outer catch and comes
                // back as a failure XML rather than escaping the method.
                if (string.IsNullOrEmpty(InValue))
                {
                    throw new Exception("获取信息失败！"); ;
                }
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                XmlDocument _XmlDocument = new XmlDocument();
                // LoadXml throws on malformed input; the outer handler catches that too and
                // returns its message as ErrMsg.
                _XmlDocument.LoadXml(InValue);
                // DetailId, UserSysId and TrackType are required elements, and TrackType must
                // convert to an int.
                detailId = GetXmlNodeValue(_XmlDocument, "data", "DetailId");//his端医嘱id
                userSysId = GetXmlNodeValue(_XmlDocument, "data", "UserSysId");//系统登录工作人员账号id
                trackType =System.Convert.ToInt32( GetXmlNodeValue(_XmlDocument, "data", "TrackType"));
                // Each optional id falls back to -1, or to empty for DeptId, when its element is
                // missing or empty. Both conditions are needed, because GetXmlNodeValue alone
                // would throw on a missing element.
                if (this.GetXmlNode(_XmlDocument, "data", "PatInHosId") != null && this.GetXmlNodeValue(_XmlDocument, "data", "PatInHosId") != "")
                {
                    patInHosId = System.Convert.ToDecimal(GetXmlNodeValue(_XmlDocument, "data", "PatInHosId"));
                }
                else
                {
                    patInHosId = -1;
                }
                if (this.GetXmlNode(_XmlDocument, "data", "OrderMainId") != null && this.GetXmlNodeValue(_XmlDocument, "data", "OrderMainId") != "")
                {
                    orderMainId = GetXmlNodeValue(_XmlDocument, "data", "OrderMainId");
                }
                else
                {
                    orderMainId = "-1";
                }
                if (this.GetXmlNode(_XmlDocument, "data", "PatId") != null && this.GetXmlNodeValue(_XmlDocument, "data", "PatId") != "")
                {
                    patId = System.Convert.ToDecimal(GetXmlNodeValue(_XmlDocument, "data", "PatId"));
                }
                else
                {
                    patId = -1;
                }
                if (this.GetXmlNode(_XmlDocument, "data", "DeptId") != null && this.GetXmlNodeValue(_XmlDocument, "data", "DeptId") != "")
                {
                    deptId = GetXmlNodeValue(_XmlDocument, "data", "DeptId");//执行科室id
                }
                else
                {
                    deptId = "";
                }
                //得到系统登陆账号和医院id
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;
                // GetSysUser also stores the account on hisDataObj.SystemUser. The hospital and
                // department used by the status updates below come from this account, not from the
                // request's DeptId.
                ZYHISModel.SystemUser systemUser = this.GetSysUser(userSysId);
                if (systemUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (systemUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = systemUser.HospitalId;
                hisDataObj.DeptId = systemUser.DeptId;

                // 判断是否自己开启事务
                if (transfer == null)
                {
                    // A transfer created here is marked as owned, so this call commits its own
                    // work; when a transfer was already set, its owner commits.
                    transfer = new Transfer();
                    ownTransfer = true;
                }
                //检查参数
                if (detailId == "")
                {
                    throw new Exception("detailId参数不正确！");
                }
                // After this step detailId holds the converted list, and that converted form is
                // also what a successful response echoes as ReturnValue.
                detailId = StringHelper.GetStrJoinSingleQuotesFromStr(detailId, ',');//将单号拼接成SQL语句能使用的形式
                //更新医嘱的相关状态
                try
                {
                    // BusiCode "0" updates through the main-order DAL keyed by invoice detail id;
                    // every other value takes the in-order path keyed by in-order id.
                    if (BusiCode == "0")
                    {
                        IMainOrderDAL mainOrderDAL = GetDALInstance<IMainOrderDAL>(transfer);
                        IOutOrderDAL outOrderDAL = GetDALInstance<IOutOrderDAL>(transfer);
                        MainOrders mainOrders = new MainOrders();
                        OutOrders outOrders = new OutOrders();
                        // The DAL reports an int code. Here 0 and 2 are treated as failures with
                        // different messages, and any other code counts as success.
                        int resultCode = mainOrderDAL.UpdateOrderStatusExtendByInvoiceDetailId(detailId, trackType, hisDataObj.UserSysId, hisDataObj.DeptId);
                        // On failure the transfer is marked unsuccessful and rolled back, and only
                        // ErrMsg is set. No exception is thrown, so the non-empty ErrMsg alone
                        // makes the final FlagSuc "0".
                        if (resultCode == 0)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            ErrMsg = "修改医嘱扩展状态失败！";
                        }
                        if (resultCode == 2)
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            ErrMsg = "未查询到医嘱信息！";
                        }

                    }
                    else
                    {
                        IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(transfer);
                        IDocOrderDAL docOrderDAL = GetDALInstance<IDocOrderDAL>(transfer);
                        DocOrder docOrder = new DocOrder();
                        InOrder inOrder = new InOrder();
                        InOrderExtend inOrderExtend = new InOrderExtend();
                        OrderTrack orderTrack = new OrderTrack();
                        // The in-order path first checks that the ids resolve for the operator's
                        // hospital. Only a null list counts as not found, so an empty list still
                        // proceeds to the status update.
                        IList<InOrder> inOrederList = inOrderDAL.SelectInOrderList(System.Convert.ToDecimal(hisDataObj.HospitalId), detailId);
                        if (inOrederList !=null)
                        {
                            bool UpdateExtendStatusFlag = inOrderDAL.UpdateOrderStatusExtendByInOrderId(detailId, trackType, hisDataObj.UserSysId, hisDataObj.DeptId);
                            if (!UpdateExtendStatusFlag)
                            {
                                transfer.LastOperationSuccess = false;
                                transfer.RollbackTran();
                                ErrMsg = "修改医嘱扩展状态失败！";
                            }
                        }
                        else
                        {
                            transfer.LastOperationSuccess = false;
                            transfer.RollbackTran();
                            ErrMsg = "未查询到医嘱信息！";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A DAL exception rolls the transfer back before being rethrown to the outer
                    // catch, which turns it into ErrMsg.
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    throw ex;   
                }
                if (ownTransfer)
                {
                    // Commit runs only for a transfer this method created.
                    transfer.ExecuteAll();
                }

            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }
            FlagSuc = (ErrMsg == "" ?  "1" : "0");
            ReturnValue = (ErrMsg == "" ? detailId: "-1");
            //生成返回值XML
            string ReturnXml = getReturnXmlStr(FlagSuc, ReturnValue, ErrMsg);

            return ReturnXml;
        }

        /// <summary>
        /// 门诊挂号服务
        /// </summary>
        /// <param name="patId">病人ID</param>
        /// <param name="docId">医生ID</param>
        /// <param name="deptId">科室ID</param>
        /// <param name="registerClassId">挂号类型</param>
        /// <param name="flagCharge">是否收费 0-未收费 1-已收费</param>
        /// <param name="InValue">挂号参数XML字符串</param>
        /// <returns></returns>
        public string AddRegister(string patId, string docId, string deptId, string registerClassId, string flagCharge, string InValue)
        {
            #region 返回字段定义
            string FlagSuc = "0";//返回结果
            string ErrMsg = "";//错误信息

            // registerIdStr stays "-1" unless the insert reports success.
            string registerIdStr = "-1";

            #endregion

            #region 挂号中间变量
            int outEmrClassId = 0; //经济病历
            string outEmrCode = "";
            decimal emrCharge = 0;
            bool isFirst = false; //是否初诊
            decimal invoiceId = 0; //发票ID
            #endregion

            RegisterInfo registerObj = new RegisterInfo();

            // A local Transfer hides the shared field, so this registration runs and is executed
            // in its own unit of work, independent of any transfer on the instance.
            Transfer transfer = new Transfer();
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The doctor id doubles as the operator: the account looked up is docId's, and it
                // supplies the hospital as well as the registration's OperatorId and
                // OperatorDeptId.
                hisDataObj.UserSysId = docId;
                ZYHISModel.SystemUser systemUser = this.GetSysUser(docId);
                if (systemUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (systemUser.IsInvalid == true)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = systemUser.HospitalId;

                // The DAL is bound to the local transfer, so the insert joins the ExecuteAll at
                // the end of the method.
                IRegisterDAL registerDAL = GetDALInstance<IRegisterDAL>(transfer);

                #region 取挂号扩展参数
                // InValue is optional: a null or empty string skips parsing and keeps every
                // extended field at its default of 0, empty or false. Inside a supplied document
                // each element is optional as well, and a missing element is treated like an empty
                // one.
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument _XmlDocument = new XmlDocument();
                    _XmlDocument.LoadXml(InValue);
                    if (this.GetXmlNode(_XmlDocument, "data", "OutEmrClassId") != null && this.GetXmlNodeValue(_XmlDocument, "data", "OutEmrClassId") != "")
                    {
                        outEmrClassId = Convert.ToInt32(GetXmlNodeValue(_XmlDocument, "data", "OutEmrClassId"));
                    }
                    else
                    {
                        outEmrClassId = 0;
                    }
                    if (this.GetXmlNode(_XmlDocument, "data", "OutEmrCode") != null && this.GetXmlNodeValue(_XmlDocument, "data", "OutEmrCode") != "")
                    {
                        outEmrCode = GetXmlNodeValue(_XmlDocument, "data", "OutEmrCode");
                    }
                    else
                    {
                        outEmrCode = "";
                    }
                    if (this.GetXmlNode(_XmlDocument, "data", "EmrCharge") != null && this.GetXmlNodeValue(_XmlDocument, "data", "EmrCharge") != "")
                    {
                        emrCharge = Convert.ToDecimal(GetXmlNodeValue(_XmlDocument, "data", "EmrCharge"));
                    }
                    else
                    {
                        emrCharge = 0;
                    }
                    if (this.GetXmlNode(_XmlDocument, "data", "IsFirst") != null && this.GetXmlNodeValue(_XmlDocument, "data", "IsFirst") != "")
                    {
                        // IsFirst is true only for the exact text "1".
                        isFirst = this.GetXmlNodeValue(_XmlDocument, "data", "IsFirst") == "1" ? true : false;
                    }
                    else
                    {
                        isFirst = false;
                    }
                    if (this.GetXmlNode(_XmlDocument, "data", "InvoiceId") != null && this.GetXmlNodeValue(_XmlDocument, "data", "InvoiceId") != "")
                    {
                        invoiceId = Convert.ToDecimal(GetXmlNodeValue(_XmlDocument, "data", "InvoiceId"));
                    }
                    else
                    {
                        invoiceId = 0;
                    }
                }
                #endregion

                #region 另外字段赋值
                ICreateSerial newSerial = (ICreateSerial)GetDALInstance<ICreateSerial>();//创建子的DAL来创建主键
                // The id is drawn from the REGISTER_ID serial before the insert, so it can be
                // returned even though the insert reports only a bool.
                registerObj.RegisterId = newSerial.GetNewSerial("REGISTER_ID");
                // patId and registerClassId are converted here; a non-numeric value throws and is
                // reported through ErrMsg with FlagSuc "0".
                registerObj.OutPatId = Convert.ToDecimal(patId);
                registerObj.RegisterTime = hisDataObj.DateTimeNow;
                registerObj.DeptId = deptId;
                registerObj.DocId = docId;
                registerObj.RegisterClassId = Convert.ToInt32(registerClassId);
                registerObj.OutEmrClassId = outEmrClassId;
                registerObj.OperatorId = systemUser.UserSysId;
                registerObj.OperatorDeptId = systemUser.DeptId;
                registerObj.OutEmrCode = outEmrCode;
                registerObj.EmrCharge = emrCharge;
                registerObj.IsFirst = isFirst;
                registerObj.InvoiceId = invoiceId;
                registerObj.IsInvalid = false;
                registerObj.RegisterTypeId = 1;//平诊
                registerObj.HospitalId = systemUser.HospitalId;
                registerObj.RegisterStatus = 0;
                registerObj.RegisterSource = 5;//HIS挂号
                registerObj.TallyTime = hisDataObj.DateTimeNow;//记账时间
                // Only flagCharge "1" marks the registration as charged; "0" or any other value
                // leaves it uncharged.
                registerObj.IsCharge = flagCharge == "1" ? true : false;
                #endregion

                // A false return sets FlagSuc "0" without an ErrMsg, so the caller sees a failure
                // with an empty error text.
                if (registerDAL.InsertRegister(registerObj) == true)
                {
                    FlagSuc = "1";
                }
                else
                {
                    FlagSuc = "0";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed account lookup or conversion, marks the local
                // transfer unsuccessful and rolls it back.
                FlagSuc = "0";
                ErrMsg = ex.Message;
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
            }

            // ExecuteAll is called whether or not the try block succeeded.
            transfer.ExecuteAll();

            // For example, a successful insert with RegisterId 3021 returns ReturnValue "3021";
            // any failure returns "-1".
            registerIdStr = (FlagSuc == "1" ? registerObj.RegisterId.ToString() : "-1");

            string ReturnXml = getReturnXmlStr(FlagSuc, registerIdStr, ErrMsg);
            return ReturnXml;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 得到Xml文件的相关属性的值
        /// </summary>
        /// <param name="xmlDoc">xml文件对象</param>
        /// <param name="rootName">根节点名称</param>
        /// <param name="nodeName">需要得到的节点的名称</param>
        /// <returns>返回节点的值</returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string strReturn = "";
            System.Xml.XmlNode xNode = null;
            // The path is absolute, /root/node, so only direct children of the document element
            // match. For a data element holding a Memo child with text x, the path /data/Memo
            // gives "x". InnerText joins all descendant text.
            xNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            // There is no null check: a missing node makes this line throw NullReferenceException.
            // This is why optional fields are probed with GetXmlNode first.
            strReturn = xNode.InnerText;

            return strReturn;
        }

        /// <summary>
        /// 得到Xml文件的相关属性的值
        /// </summary>
        /// <param name="xmlDoc">xml文件对象</param>
        /// <param name="rootName">根节点名称</param>
        /// <param name="nodeName">需要得到的节点的名称</param>
        /// <returns>返回节点的值</returns>
        private T GetXmlNodeObjValue<T>(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string strReturn = "";
            System.Xml.XmlNode xNode = null;
            xNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            strReturn = xNode.InnerText;

            // Convert.ChangeType uses the current culture and throws when the text cannot convert,
            // such as "abc" to int.
            return (T)Convert.ChangeType(strReturn, typeof(T));
        }

        /// <summary>
        /// 得到相关的XML节点
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            System.Xml.XmlNode xNode = null;
            try
            {
                // Unlike GetXmlNodeValue, a missing node gives null instead of an exception, and
                // any XPath error from the built path is also turned into null.
                xNode = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                xNode = null;
            }
            return xNode;

        }

        ///<summary>
        ///生成返回XML格式字符串
        ///</summary>
        ///<param name="FlagSuc">返回状态，1成功，0失败</param>
        ///<param name="ReturnValue">返回值</param>
        ///<param name="ErrMsg">错误信息</param>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg, string OrderMainIdStr = "")
        {
            // Builds the envelope output, FlagSuc, ReturnValue, ErrMsg in that order.
            // OrderMainIdStr is added only when non-empty, so a three-argument call gives the
            // three-element form. A four-argument call binds to this optional-parameter overload,
            // and its fourth argument becomes OrderMainIdStr.
            StringBuilder OutXML = new StringBuilder();
            OutXML.Append("<output>");
            OutXML.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            OutXML.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            OutXML.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            if (OrderMainIdStr != "")
            {
                OutXML.Append("<OrderMainIdStr>" + OrderMainIdStr + "</OrderMainIdStr>");
            }
            OutXML.Append("</output>");
            return OutXML.ToString();
        }

        ///<summary>
        ///生成返回XML格式字符串
        ///</summary>
        ///<param name="FlagSuc">返回状态，1成功，0失败</param>
        ///<param name="ReturnValue">返回值</param>
        ///<param name="ErrMsg">错误信息</param>
        ///<param name="Details">详细信息串</param>
        private string getReturnXmlStrDetail(string FlagSuc, string ReturnValue, string ErrMsg, string Details)
        {
            // Same envelope with a Details element placed between ReturnValue and ErrMsg. Details
            // is inserted as raw markup, such as the Detail fragments that getDetailsRoot builds.
            StringBuilder OutXML = new StringBuilder();
            OutXML.Append("<output>");
            OutXML.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            OutXML.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            OutXML.Append("<Details>" + Details + "</Details>");
            OutXML.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            OutXML.Append("</output>");
            return OutXML.ToString();
        }

        ///<summary>
        ///生成返回XML格式字符串
        ///</summary>
        ///<param name="FlagSuc">返回状态，1成功，0失败</param>
        ///<param name="ReturnValue">返回值</param>
        ///<param name="ErrMsg">错误信息</param>
        ///<param name="Details">详细信息串</param>
        ///<param name="FailPatInHosIdStr">处方未执行成功患者PatInHosID串</param>
        private string getReturnXmlStr(string FlagSuc, string ReturnValue, string ErrMsg, string Details, string FailPatInHosIdStr)
        {
            // Five-argument overload: it adds Details and FailPatInHosIds before ErrMsg and always
            // emits both, even when empty.
            StringBuilder OutXML = new StringBuilder();
            OutXML.Append("<output>");
            OutXML.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            OutXML.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            OutXML.Append("<Details>" + Details + "</Details>");
            OutXML.Append("<FailPatInHosIds>" + FailPatInHosIdStr + "</FailPatInHosIds>");
            OutXML.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            OutXML.Append("</output>");
            return OutXML.ToString();
        }


        ///<summary>
        ///生成返回XML格式字符串
        ///</summary>
        ///<param name="FlagSuc">返回状态，1成功，0失败</param>
        ///<param name="ReturnValue">返回值</param>
        ///<param name="ErrMsg">错误信息</param>
        private string ReXmlStr(string FlagSuc, string ReturnValue, string ErrMsg, string MainOrderIdStr)
        {
            // Differs from the optional-parameter getReturnXmlStr by always emitting
            // MainOrderIdStr, even when it is empty.
            StringBuilder OutXML = new StringBuilder();
            OutXML.Append("<output>");
            OutXML.Append("<FlagSuc>" + FlagSuc + "</FlagSuc>");
            OutXML.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            OutXML.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            OutXML.Append("<MainOrderIdStr>" + MainOrderIdStr + "</MainOrderIdStr>");
            OutXML.Append("</output>");
            return OutXML.ToString();
        }

        /// <summary>
        /// 生成Details的XML格式字符串
        /// </summary>
        /// <param name="inBillRecordList">详细信息路径</param>
        /// <returns></returns>
        private string getDetailsRoot(IList<InBillRecord> inBillRecordList)
        {
            StringBuilder Details = new StringBuilder();
            // Both business objects share the instance's transfer and hisDataObj, so the lookups
            // run on whatever unit of work the caller has set.
            DocOrderBLL docOrderBLL = new DocOrderBLL(transfer, hisDataObj);
            InOrderBL inOrderBL = new InOrderBL(transfer, hisDataObj);
            decimal outOrderId = -1;
            string OrderName = "";
            decimal DocOrderId = -1;
            int OrderSource = -1;
            foreach (InBillRecord item in inBillRecordList)
            {
                // Per-item values are reset each pass, so a record whose order cannot be resolved
                // does not inherit the previous record's values.
                outOrderId = -1;
                OrderName = "";
                DocOrderId = -1;
                OrderSource = -1;
                // Resolution runs in two steps: the bill record leads to the in-order, which gives
                // DocOrderId and OrderSource, and the doctor order then gives the order id and
                // name. A DocOrderId of 0 or less skips the second step.
                InOrder inOrder = inOrderBL.GetInOrdersByOrderId(item.InOrderId);
                if (inOrder!=null)
                {
                    DocOrderId = inOrder.DocOrderId;
                    OrderSource = inOrder.OrderSource;
                }
                if (DocOrderId>0)
                {
                    DocOrder docOrder = docOrderBLL.GetDocOrderByDocOrderId(DocOrderId);
                    if (docOrder!=null)
                    {
                        outOrderId = docOrder.OrderId;
                        OrderName = docOrder.OrderName;
                        DocOrderId = docOrder.DocOrderId;
                    }
                }
                
                // One Detail element is emitted per bill record, in list order, even when lookups
                // fail. If the in-order is not found, ORDER_ID, DOC_ORDER_ID and ORDER_SOURCE read
                // -1 and ORDER_NAME is empty.
                Details.Append("<Detail>");
                Details.Append("<IN_ORDER_ID>" + item.InOrderId.ToString() + "</IN_ORDER_ID>");
                Details.Append("<IN_BILL_ID>" + item.InBillId.ToString() + "</IN_BILL_ID>");
                Details.Append("<QUANTITY>" + item.Quantity.ToString() + "</QUANTITY>");
                Details.Append("<PRICE>" + item.Price.ToString() + "</PRICE>");
                Details.Append("<CHARGE_PRICE_ID>" + item.ChargePriceId.ToString() + "</CHARGE_PRICE_ID>");
                Details.Append("<CHARGE_PRICE_NAME>" + item.ChargePriceName + "</CHARGE_PRICE_NAME>");
                Details.Append("<ORDER_ID>" + outOrderId.ToString() + "</ORDER_ID>");
                Details.Append("<ORDER_NAME>" + OrderName.ToString() + "</ORDER_NAME>");
                Details.Append("<DOC_ORDER_ID>" + DocOrderId.ToString() + "</DOC_ORDER_ID>");
                Details.Append("<ORDER_SOURCE>" + OrderSource.ToString() + "</ORDER_SOURCE>");
                Details.Append("</Detail>");
            }
            // An empty list gives an empty string.
            return Details.ToString();
        }
        /// <summary>
        /// 得到SystemUser
        /// </summary>
        /// <param name="systemUserId">操作员系统ID</param>
        /// <returns>返回SystemUser模型</returns>
        public SystemUser GetSysUser(string systemUserId)
        {
            // The result, null included, is stored on hisDataObj.SystemUser before any caller's
            // null check, so hisDataObj must be non-null here; the callers in this file create it
            // before calling.
            SystemUserBL systemUserBLL = new SystemUserBL(this.hisDataObj);
            ZYHISModel.SystemUser systemUser = systemUserBLL.GetSystemUserById(systemUserId);
            hisDataObj.SystemUser = systemUser;
            return systemUser;
        }

        #endregion

        #region 处方处置
        /// <summary>
        /// 生成处方票据码
        /// 1、患者ID
        /// </summary>
        public string CreatePresCode(string patId)
        {
            string FlagSuc = "0";//返回状态，1成功，0失败
            string ErrMsg = "";//错误信息
            string returnValue = "";

            Transfer transfer = new Transfer();
            try
            {
                // An empty, null or "-1" patient id is rejected before any work, and the response
                // is a failure carrying this ErrMsg.
                if (patId == "" || patId == null || patId == "-1")
                {
                    FlagSuc = "0";
                    ErrMsg = "患者信息为空";
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    return getReturnXmlStr(FlagSuc, returnValue, ErrMsg);
                }
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }

                // The order business object runs on the local transfer. A true result commits
                // through ExecuteAll; false rolls back and sets an error text.
                OutOrderBL outOrderBLL = new OutOrderBL(transfer, hisDataObj);
                //返回1成功0失败
                bool result = outOrderBLL.CreatePresCode(Convert.ToDecimal(patId));

                if (result == true)
                {
                    FlagSuc = "1";
                    transfer.ExecuteAll();
                }
                else
                {
                    ErrMsg = "更新处方号失败";
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                }


            }
            catch (Exception ex)
            {
                FlagSuc = "0";
                ErrMsg = ex.Message;
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
            }

            returnValue = (FlagSuc == "1" ? "" : "");

            string ReturnXml = getReturnXmlStr(FlagSuc, returnValue, ErrMsg);
            return ReturnXml;

        }

        #endregion


        #region 得到his的相关配置
        /// <summary>
        /// 得到his的相关配置
        /// </summary>
        /// <param name="BusiCode">业务标志</param>
        /// <param name="ConfigName">配置名称</param>
        /// <param name="ConfigValue">配置值规则</param>
        /// <param name="InValue"/>
        /// <returns></returns>
        public string GetHisConfig(string BusiCode, string ConfigName, string ConfigValue, string InValue)
        {
            string FlagSuc = "0";
            string ErrMsg = "";
            string ReturnValue = "";

            try
            {
                // Only an empty ConfigName is rejected here; a null ConfigName passes this check
                // and goes on to the lookup.
                if (ConfigName == "")
                {
                    FlagSuc = "0";
                    ReturnValue = "";
                    ErrMsg = "配置名称不可为空";
                    return getReturnXmlStr(FlagSuc, ReturnValue, ErrMsg);
                }
                // BusiCode selects the configuration area. COMM looks up by name alone and ignores
                // ConfigValue, while the other five codes pass both name and value. An
                // unrecognised code returns failure without any lookup.
                switch (BusiCode)
                {
                    case "COMM": ReturnValue = ZYHISBLLComm.ConfigContent.GetConfigValue(ConfigName); break;
                    case "MZYSZ": ReturnValue = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue(ConfigName, ConfigValue); break;
                    case "MZSK": ReturnValue = ZYHISBLLComm.ConfigMZSK.GetConfigValueForValue(ConfigName, ConfigValue); break;
                    case "DRUG": ReturnValue = ZYHISBLLComm.ConfigDrug.GetConfigValueForValue(ConfigName, ConfigValue); break;
                    case "HSZ": ReturnValue = ZYHISBLLComm.ConfigHsz.GetConfigValueForValue(ConfigName, ConfigValue); break;
                    case "ZY": ReturnValue = ZYHISBLLComm.ConfigIn.GetConfigValueForValue(ConfigName, ConfigValue); break;
                    default:
                        FlagSuc = "0";
                        ReturnValue = "";
                        ErrMsg = "配置名称不可为空";
                        return getReturnXmlStr(FlagSuc, ReturnValue, ErrMsg);

                }
                // Success is reported whatever the lookup returned, an empty value included; only
                // an exception makes the call fail.
                FlagSuc = "1";
            }
            catch (Exception ex)
            {
                FlagSuc = "0";
                ReturnValue = "";
                ErrMsg = ex.Message;
            }

            return getReturnXmlStr(FlagSuc, ReturnValue, ErrMsg);
        }

        #endregion
    }
}
