/*
 * Serves a JSON request gateway. McuInterface deserializes the incoming string, switches on
 * FunCode, and hands both the raw JSON and one shared McuOutParam to a private handler, then
 * serializes that object as the reply. Each handler parses the same string again for its own
 * FunParam shape and fills IsSuc, ErrMsg and Result; a handler either records failures there or
 * throws, and the gateway turns a thrown exception into an error reply. Most handlers rely on the
 * hisDataObj context: GetDataObj fills it from an operator id only while it is still null, whereas
 * McuDrugChange and ModiChargeInfo replace it outright. Several handlers queue their writes in a
 * Transfer, which is executed at the end or rolled back on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYUtilTools;
using Newtonsoft.Json;
using ZYHISBLLDRUG;
using ZYHISModel.DrugShare;
using System.Xml.Linq;
using ZYHISBLLDRUG.DrugShare;
using System.Data;
using ZYHISDAL.DrugShare;
using ZYHISDAL.Drug;
using Newtonsoft.Json.Linq;
using HISWebService.LabInterface;
using ZYHISModel.Order;
using ZYHISBLLComm.Order;
using ZYHISBLLAdmin.COMMNEW.ChargePrice;
using ZYHISModel.ColdChain;
using ZYHISBLLAdmin;
using ZYHISBLLDRUG.DrugCommon.MCU;
using ZYHISModel.MCU;
using ZYHISModel.DRUG;

namespace HISWebService.MedicalCommunity
{
    /// <summary>
    /// Every business call enters through McuInterface and is dispatched to one of the private
    /// handlers below. Because hisDataObj is read and set across handlers, a context created by one
    /// call stays in place for later calls on the same instance.
    /// </summary>
    public class MedicalCommunity : AbstractBLL, IMedicalCommunity
    {
        #region Rest服务

        /// <summary>
        /// Has an empty body and returns at once.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// 开放平台接口
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string McuInterface(string InValue)
        {
            DateTime start = DateTime.Now;
            // One output object is created per call and passed to whichever handler runs. Handlers
            // write IsSuc, ErrMsg and Result into it instead of returning values, and the object
            // is serialized after the switch whether the handler succeeded or threw.
            McuOutParam objOut = new McuOutParam();
            McuInParam<object> objIn = null;
            string strReturn = "";
            try
            {
                // This deserialization is used only to read FunCode, and FunParam is left untyped.
                // Each handler parses InValue again with the parameter shape it expects. Malformed
                // JSON throws here and is turned into an error reply by the catch below.
                objIn = JsonConvert.DeserializeObject<McuInParam<object>>(InValue);
                switch (objIn.FunCode)
                {
                    case "SetMcuConfig":
                        SetMcuConfig(InValue, objOut);
                        break;
                    case "SetMcuMenu":
                        SetMcuMenu(InValue, objOut);
                        break;
                    case "McuDrugDictLoad":
                        McuDrugDictLoad(InValue, objOut);
                        break;
                    // AutoInStorage and AutoInStorageNew reach the same handler with the same
                    // input, so the two codes behave identically.
                    case "AutoInStorage":
                        AutoInStorage(InValue, objOut);
                        break;
                    case "AutoInStorageNew":
                        AutoInStorage(InValue, objOut);
                        break;
                    case "McuDrugLoad":
                        McuDrugLoad(InValue, objOut);
                        break;
                    case "McuDrugChange":
                        McuDrugChange(InValue, objOut);
                        break;
                    case "GetCanRefundStorageNum":
                        GetCanRefundStorageNum(InValue, objOut);
                        break;
                    case "StorageBack":
                        StorageBack(InValue, objOut);
                        break;
                    case "TallyBackStorage":
                        TallyBackStorage(InValue, objOut);
                        break;
                    case "McuChargeLoad":
                        McuChargeLoad(InValue, objOut);
                        break;
                    case "LabOutOrders":
                        LabOutOrders(InValue, objOut);
                        break;
                    case "LabInOrders":
                        LabInOrders(InValue, objOut);
                        break;
                    case "QueryDrugStock":
                        QueryDrugStock(InValue, objOut);
                        break;
                    // The handler name repeats what the case comment describes, and the handler
                    // updates every local charge mapped from one center charge.
                    case "ModiChargeInfo":// 同步计价项目信息  编辑保存   主要用于医嘱的价格项目更新时进行统一修改
                        ModiChargeInfo(InValue, objOut);
                        break;
                    case "QueryDurgStockBatchnfo"://药品批次信息
                        QueryDurgStockBatchnfo(InValue, objOut);
                        break;
                    case "RequestOutStock":
                        RequestOutStock(InValue, objOut);
                        break;
                    case "QueryDrugExpireDateInfo"://药品库存信息查询
                        QueryDrugExpireDateInfo(InValue, objOut);
                        break;
                    case "QueryDrugStockWaringInfo":
                        QueryDrugStockWaringInfo(InValue, objOut);
                        break;
                    case "QueryDrugSelInfo":
                        QueryDrugSelInfo(InValue, objOut);
                        break;
                    case "GetPurchasePlan":
                        GetPurchasePlan(InValue, objOut);
                        break;
                    case "NetWorkingItemVsHisLoad":
                        NetWorkingItemVsHisLoad(InValue, objOut);
                        break;
                    case "NetWorkingItemVsHisDelete":
                        NetWorkingItemVsHisDelete(InValue, objOut);
                        break;
                    // Any FunCode that is not listed, including a null FunCode, falls through to
                    // this throw and comes back as a failed reply with this message.
                    default:
                        throw new Exception("调用接口不合法！");
                }
            }
            catch (Exception ex)
            {
                // An exception from any handler is logged together with the raw input and then
                // becomes IsSuc=false with the exception text. The handler exception therefore
                // never escapes the method, and the caller still receives a serialized
                // McuOutParam.
                ErrorLog.AddErrorLog("", InValue, ex, "McuInterface");
                objOut.IsSuc = false;
                objOut.ErrMsg = ex.Message;
            }
            // Result may hold a DataTable, a list or an anonymous object. Json.NET serializes
            // whatever the handler stored, and anonymous property names such as drugCode or mainid
            // become the JSON keys. Lazy LINQ sequences stored in Result are enumerated only at
            // this point.
            strReturn = JsonConvert.SerializeObject(objOut);
            return strReturn;
        }

        /// <summary>
        /// Reads FunParam as a list of item mappings and passes it to the business layer to be
        /// removed. The handler writes nothing into reObj, so failure can only surface as an
        /// exception, which McuInterface then reports.
        /// </summary>
        private void NetWorkingItemVsHisDelete(string inValue, McuOutParam reObj)
        {
            // FunParam must exist and must serialize to a JSON array. If FunParam is missing, the
            // indexer returns null, the ToString call on the next line throws, and the call fails
            // through McuInterface.
            JObject inJson = JObject.Parse(inValue);
            // 中心目录熏对照解除（拆分医院独有） ：做删除操作
            List<McuNetworingItemVsHis> inList = JsonConvert.DeserializeObject<List<McuNetworingItemVsHis>>(inJson["FunParam"].ToString());

            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);
            bll.NetWorkingItemVsHisDelete(inList);
        }


        /// <summary>
        ///采购计划
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="reObj"></param>
        private void GetPurchasePlan(string inValue, McuOutParam reObj)
        {
            // FunParam is converted to a PurchasePlanParam, and the business layer's answer is
            // returned unchanged as Result. Because there is no local try, an error here is
            // reported by McuInterface.
            JObject inJson = JObject.Parse(inValue);
            // 采购计划入参
            PurchasePlanParam objIn = JsonConvert.DeserializeObject<PurchasePlanParam>(inJson["FunParam"].ToString());
            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);
            reObj.Result = bll.GetPurchasePlan(objIn);
        }

        /// <summary>
        ///库存同步
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="reObj"></param>
        private void NetWorkingItemVsHisLoad(string inValue, McuOutParam reObj)
        {
            // Loads center-to-local item mappings through the business layer. As in the delete
            // handler, nothing is written to reObj, so only an exception marks a failure.
            JObject inJson = JObject.Parse(inValue);
            // 对照解除（拆分医院独有）入参
            JObject inParamJson = JObject.Parse(inJson["FunParam"].ToString());
            List<McuNetworingItemVsHis> inParam = null;
            // Two input shapes are accepted. When FunParam is an object with an Items property,
            // the list is read from Items. Otherwise FunParam itself is deserialized as the list.
            if (inParamJson["Items"] != null)
            {
                inParam = JsonConvert.DeserializeObject<List<McuNetworingItemVsHis>>(inParamJson["Items"].ToString());

            }
            else
            {
                //适应以前的版本
                inParam = JsonConvert.DeserializeObject<List<McuNetworingItemVsHis>>(inJson["FunParam"].ToString());

            }

            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);

            // The business layer receives whichever list was parsed. An empty list is passed on as
            // it is.
            bll.NetWorkingItemVsHisLoad(inParam);
        }

        /// <summary>
        /// //药品其他信息查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="reObj"></param>
        private void QueryDrugSelInfo(string inValue, McuOutParam reObj)
        {
            // Converts FunParam to the query parameter type and returns the resulting DataTable as
            // Result. Json.NET writes the table as an array of row objects keyed by column name.
            JObject inJson = JObject.Parse(inValue);
            //药品查询入参
            DrugSelInfoParam inparm = JsonConvert.DeserializeObject<DrugSelInfoParam>(inJson["FunParam"].ToString());

            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);
            DataTable dt=   bll.QueryDrugSelInfo(inparm);
            reObj.Result = dt;
        }

        /// <summary>
        ///库存不足预警信息查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="reObj"></param>
        private void QueryDrugStockWaringInfo(string inValue, McuOutParam reObj)
        {
            // This query follows the same pattern as QueryDrugSelInfo: typed parameters are built
            // from FunParam and the business-layer DataTable is returned as is.
            JObject inJson = JObject.Parse(inValue);
            // 库存不足预警信息查询入参
            DrugStockWaringParam inparm = JsonConvert.DeserializeObject<DrugStockWaringParam>(inJson["FunParam"].ToString());

            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);
           DataTable dt= bll.QueryDrugStockWaringInfo(inparm);
           reObj.Result = dt;
        }

        /// <summary>
        /// 药品库存信息查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="reObj"></param>
        private void QueryDrugExpireDateInfo(string inValue, McuOutParam reObj)
        {
            // The expiry-date query is built the same way. The existing comment above the
            // deserialization describes the warning query, but the parameter type actually used is
            // DrugExpireDateParam.
            JObject inJson = JObject.Parse(inValue);
            // 库存不足预警信息查询入参
            DrugExpireDateParam inparm = JsonConvert.DeserializeObject<DrugExpireDateParam>(inJson["FunParam"].ToString());

            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);
            DataTable dt = bll.QueryDrugExpireDateInfo(inparm);
            reObj.Result = dt;
        }

        /// <summary>
        /// 查询药品库存
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="reObj"></param>
        private void QueryDrugStock(string inValue, McuOutParam reObj)
        {
            // FunParam is read token by token instead of being deserialized into a class. Only
            // DrugId and UserSysId are used.
            JObject inJson = JObject.Parse(inValue);
            JToken param = inJson["FunParam"];
            decimal drugId = param.Value<decimal>("DrugId");
            string userSysId = param.Value<String>("UserSysId");
            // Builds the operator context from UserSysId only if no context exists yet. An empty
            // id with no existing context throws before any stock is read.
            GetDataObj(userSysId);
            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);
            // The stock lookup is made by the center drug id, so the caller never needs to know
            // local ids.
            List<DrugStockSpecInfo> dt = bll.QueryDrugStockByCenterDrugId(drugId);
            // Each stock record is projected to camelCase keys (drugCode, drugName, drugSpec,
            // drugVirtualAmount, drugStockAmount, packageUnit), and these become the reply's field
            // names. The Select is lazy and runs when McuInterface serializes the result.
            reObj.Result = dt.Select(c => new { drugCode = c.DrugCode, drugName = c.DrugName, drugSpec = c.PackageSpec, drugVirtualAmount = c.StockVirtual, drugStockAmount = c.StockAmount, packageUnit = c.PackageUnit
            });
        }

        private void LabInOrders(string inValue, McuOutParam reObj)
        {
            // Reads the inpatient lab order fields from FunParam, including the XML order payload.
            // Missing string tokens come back as null and are passed on as such.
            JObject inJson = JObject.Parse(inValue);
            JToken param = inJson["FunParam"];

            string hospitalId = param.Value<string>("BusiCode");
            decimal patInHosId = param.Value<decimal>("PatInHosId");
            string doctorId = param.Value<string>("OrderDocId");
            string deptId = param.Value<string>("OrderDeptId");
            string diagnosisInfo = param.Value<string>("DiagnosisInfoStr");
            int orderStatus = param.Value<int>("OrderStatus");
            string xmlStr = param.Value<string>("XMLStr");

            // LabBll is created directly, without the hisDataObj context. The XML declaration is
            // written first, and LabBll's reply is appended right after it. The combined string
            // must form one well-formed document, or XDocument.Parse throws into McuInterface's
            // catch.
            LabBll bll = new LabBll();
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            sb.Append(bll.LabInDocOrdersMcu(patInHosId, doctorId, deptId, diagnosisInfo, orderStatus, xmlStr));
            XDocument xdoc = XDocument.Parse(sb.ToString());
            // The reply must have an output root element with FlagSuc and ErrMsg children. If an
            // element is missing, Element returns null and reading Value throws.
            XElement root = xdoc.Element("output");
            // IsSuc is true only when FlagSuc is exactly "1". Any other text, such as "0", "true"
            // or an empty string, gives false.
            reObj.IsSuc = root.Element("FlagSuc").Value == "1" ? true : false;
            reObj.ErrMsg = root.Element("ErrMsg").Value;
            // Result carries the raw FlagSuc text, while ErrMsg carries the lab layer's message.
            reObj.Result = root.Element("FlagSuc").Value;
        }

        private void LabOutOrders(string inValue, McuOutParam reObj)
        {
            JObject inJson = JObject.Parse(inValue);
            JToken param = inJson["FunParam"];

            // This is the outpatient counterpart of LabInOrders. The visit is identified by the
            // outpatient, card, registration and doctor-registration ids instead of an inpatient
            // id.
            decimal outPatId = param.Value<decimal>("OutPatId");
            decimal cardId = param.Value<decimal>("CardId");
            decimal registerId = param.Value<decimal>("RegisterId");
            string orderDoctorId = param.Value<string>("OrderDocId");
            string diagnosisInfo = param.Value<string>("DiagnosisInfoStr");
            decimal docRegisterId = param.Value<decimal>("DocRegisterId");
            int orderStatus = param.Value<int>("OrderStatus");
            string xmlStr = param.Value<string>("XMLStr");

            LabBll bll = new LabBll();
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            sb.Append(bll.LabOutOrderForOrderDictsMcu(outPatId, cardId, registerId, orderDoctorId, docRegisterId, diagnosisInfo, orderStatus, xmlStr));


            XDocument xdoc = XDocument.Parse(sb.ToString());
            XElement root = xdoc.Element("output");
            reObj.IsSuc = root.Element("FlagSuc").Value == "1" ? true : false;
            reObj.ErrMsg = root.Element("ErrMsg").Value;
            // Here Result carries the ReturnValue element, so the outpatient reply must contain
            // that child in addition to FlagSuc and ErrMsg.
            reObj.Result = root.Element("ReturnValue").Value;
        }

        //药品信息同步
        private void McuDrugChange(string inValue, McuOutParam reObj)
        {
            // The handler deserializes with a typed FunParam, so MCUDrugChangeParam's property
            // names define the expected JSON.
            McuInParam<MCUDrugChangeParam> objIn = JsonConvert.DeserializeObject<McuInParam<MCUDrugChangeParam>>(inValue);
            MCUDrugChangeParam inParam = objIn.FunParam;

            // Any existing hisDataObj is replaced with a fresh context for the current database.
            // No operator, department or hospital is set here, and later handlers on this instance
            // will see this new object.
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            ITransfer transfer = new Transfer();
            // The business object queues its writes in transfer. Nothing is committed until
            // ExecuteAll succeeds.
            CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(transfer, hisDataObj);
          
            try
            {
                reObj.Result = bll.ChangeDrug(inParam);
                transfer.ExecuteAll();
            }
            catch (Exception e)
            {
                // A failure in ChangeDrug or in the commit discards the queued writes. The
                // exception is then rethrown with a prefixed message, and the original is kept as
                // InnerException.
                transfer.RollbackTran();
                throw new Exception("更新药品信息出错:" + e.Message, e);
            }
        }

        /// <summary>
        /// Imports center orders, charge prices, order-to-charge links and charge groups as local
        /// records for every hospital. Names get configurable prefixes and suffixes, and the five
        /// accounting dictionaries are created when missing. Existing center-to-local mappings are
        /// reused, and only new rows are inserted. Everything is committed in one Transfer, and the
        /// reply holds the full mapping tables plus the center order ids that still have no
        /// mapping.
        /// </summary>
        private void McuChargeLoad(string inValue, McuOutParam reObj)
        {
          
            #region 解析入参
            JObject inJson = JObject.Parse(inValue);

            JToken param = inJson["FunParam"];
            JToken tempToken = null;

            // FunParam must contain Orders, ChargePrice, OrderVsCharges and ChargeGroups. If any
            // of them is missing, the ToObject call on a null token throws before any write is
            // made.
            tempToken = param["Orders"];
            var ordersMcu = tempToken.ToObject<List<DictOrdersMcu>>();
            // Duplicate orders are dropped by OrderId, keeping the first occurrence. For example,
            // ids 5, 5, 7 become 5, 7. The raw ordersMcu list is kept for the unmapped check at
            // the end.
            var dictOrdersMcus = ordersMcu.GroupBy(o => o.OrderId).Select(g => g.First()).ToList();

            tempToken = param["ChargePrice"];
            // Charge prices are made unique by ChargeId, keeping the first occurrence. This
            // sequence is lazy until it is materialized below.
            var chargePricesEn = tempToken.ToObject<List<ChargePriceMcu>>().GroupBy(c => c.ChargeId).Select(g => g.First());

            tempToken = param["OrderVsCharges"];
            var orderVsCharges = tempToken.ToObject<List<OrderVsChargeMcu>>();
            // Links are unique per ChargeId and OrderId pair. The comma in the key keeps pairs
            // apart: (1,23) gives "1,23" while (12,3) gives "12,3", so both survive.
            orderVsCharges = orderVsCharges.GroupBy(r => r.ChargeId.ToString() + "," + r.OrderId.ToString()).Select(g => g.First()).ToList();

            tempToken = param["ChargeGroups"];
            // Charge groups are made unique on the parent and child price ids in the same way. The
            // sequence stays lazy and is re-evaluated each time it is enumerated.
            var chargeGroupsEn = tempToken.ToObject<List<ChargeGroupMcu>>().GroupBy(c => c.ChargePriceId.ToString() + "," + c.ChildPriceId.ToString()).Select(g => g.First());

            // This materialized list is the source that the next filter reads from.
            var chargePricesEn2 = chargePricesEn.ToList();

            //子项药品医嘱也由平台推送（要求只有单行），HIS再根据子项药品与医嘱再建立联系。
            chargePricesEn = chargePricesEn2.Where(c => chargeGroupsEn.Any(cg => cg.ChargePriceId == c.ChargeId && chargePricesEn2.Any(c2 => c2.ChargeId == cg.ChildPriceId)));
            // An order survives only if at least one of its links points at a price kept by the
            // previous filter. In the example above, an order linked only to price 11 is dropped.
            // Unless it was mapped in an earlier run, it then appears in the unmapped list of the
            // reply.
            dictOrdersMcus = dictOrdersMcus.Where(o => orderVsCharges.Any(oc => oc.OrderId == o.OrderId && chargePricesEn.Any(c => c.ChargeId == oc.ChargeId))).ToList();


           
            #region 特殊字段过滤
            // Blocklist for the name decorations. Each decoration is lower-cased and checked by
            // substring, so "Selection" is rejected because it contains "select", and "a<b" is
            // rejected for "<".
            List<string> speialChar = new List<string>();
            speialChar.AddRange(new string[] { "~", "`", "!", "@", "#", "$", "%", "^", "&", "*", "{", "}", "[", "]" });
            speialChar.AddRange(new string[] { ":", ";", "'", "|", "\\", "<", ">", "?", "<<", ">>", "||", "//" });
            speialChar.AddRange(new string[] { "admin", "administrators", "administrator", "管理员", "系统管理员" });
            speialChar.AddRange(new string[] { "select", "delete", "update", "insert", "create", "drop", "alter", "trancate" });

            // Defaults when the request sends no PreStr or SufStr: order and charge names get the
            // 送检 text in front and nothing behind.
            string preStr = "送检";
            string sufStr = "";

            tempToken = param["PreStr"];
            #region "前缀处理"
            // Only a missing PreStr token keeps the default. If the token is present, its text
            // replaces the default, even when that text is empty.
            if (tempToken != null)
            {
                preStr = tempToken.ToString();
                string tempStr = preStr.ToLower();
                foreach (var str in speialChar)
                {
                    if (tempStr.Contains(str))
                    {
                        // The first blocked fragment found aborts the whole import before any
                        // write, and the message names that fragment.
                        throw new Exception("名称不能包含特殊字符" + str);
                    }
                }
            }
            #endregion

            // The suffix is validated with the same list and rule as the prefix.
            tempToken = param["SufStr"];
            #region "后缀处理"
            if (tempToken != null)
            {
                sufStr = tempToken.ToString();
                string tempStr = sufStr.ToLower();
                foreach (var str in speialChar)
                {
                    if (tempStr.Contains(str))
                    {
                        throw new Exception("名称不能包含特殊字符" + str);
                    }
                }
            }
            #endregion

            // This prefix and the suffix below decorate only the names of the invoice, account,
            // medical-record, bill and finance items. Order and charge names use PreStr and
            // SufStr.
            string chargeItemPreStr = "送检";
            tempToken = param["ChargeItemPreStr"];
            #region "计价关联项目前缀"
            if (tempToken != null)
            {
                chargeItemPreStr = tempToken.ToString();
                string tempStr = chargeItemPreStr.ToLower();
                foreach (var str in speialChar)
                {
                    if (tempStr.Contains(str))
                    {
                        throw new Exception("名称不能包含特殊字符" + str);
                    }
                }
            }
            #endregion

            string chargeItemSufstr = "";
            tempToken = param["ChargeItemSufStr"];
            #region "计价关联项目后缀"
            if (tempToken != null)
            {
                chargeItemSufstr = tempToken.ToString();
                string tempStr = chargeItemSufstr.ToLower();
                foreach (var str in speialChar)
                {
                    if (tempStr.Contains(str))
                    {
                        throw new Exception("名称不能包含特殊字符" + str);
                    }
                }
            }
            #endregion
            #endregion

            #region "转换计价项目"
            // Builds one invoice item per kept price from the invoice fields embedded in that
            // price. The name is wrapped in the charge-item prefix and suffix, codes get "SJ" in
            // front, the full code gets "SONGJIAN", and flags equal to "1" become true. Items that
            // share a center InvoiceItemId collapse to the first, and a null InPrintType becomes
            // an empty string.
            IEnumerable<ChargeInvoice> chargeInvoices = chargePricesEn.Select(c => new ChargeInvoice
            {
                InvoiceItemId = c.InvoiceItemId,
                InvoiceName = chargeItemPreStr + c.InvoiceItemName + chargeItemSufstr,
                InvoiceItemCode = "SJ" + c.InvoiceItemCode,
                InputCode = "SJ" + c.InvoiceItemInputCode,
                FullCode = "SONGJIAN" + c.InvoiceItemFullCode,
                IsInvalid = c.InvoiceItemIsInvalid == "1",
                OrderNo = c.InvoiceItemOrderNo,
                OutPrintType = c.InvoiceItemOutPrintType,
                InPrintType = c.InvoiceItemInPrintType ?? "",
                ItemType = c.InvoiceItemType,
                OutDivisionType = c.InvoiceItemOutDivisionType,
                DivisionGroupNo = c.InvoiceItemDivisionGroupNo,
                IsPrintItem = c.InvoiceItemIsPrintItem == "1"
            }
            ).GroupBy(c => c.InvoiceItemId).Select(g => g.First()).ToList();


            // Account items follow the same conversion, and duplicates by center AccountItemId
            // keep the first.
            IEnumerable<ZYHISModel.ChargeAccounts> chargeAccountss = chargePricesEn.Select(c => new ZYHISModel.ChargeAccounts
            {
                AccountItemId = c.AccountItemId,
                AccountName = chargeItemPreStr + c.AccountItemName + chargeItemSufstr,
                AccountItemCode = "SJ" + c.AccountItemCode,
                InputCode = "SJ" + c.AccountItemInputCode,
                FullCode = "SONGJIAN" + c.AccountItemFullCode,
                IsInvalid = c.AccountItemIsInvalid == "1",
                OrderNo = c.AccountItemOrderNo,
                ItemType = c.AccountItemType
            }
            ).GroupBy(c => c.AccountItemId).Select(g => g.First()).ToList();

            // Medical-record, bill and finance items below repeat the same pattern. Each is made
            // unique on its own center id field, and every list is materialized so the ids
            // assigned later stay on these same objects.
            IEnumerable<ZYHISModel.ChargeMedRec> chargeMedRecs = chargePricesEn.Select(c => new ZYHISModel.ChargeMedRec
            {
                MedRecItemId = c.MedRecItemId,
                MedRecName = chargeItemPreStr + c.MedRecItemName + chargeItemSufstr,
                MedRecItemCode = "SJ" + c.MedRecItemCode,
                InputCode = "SJ" + c.MedRecItemInputCode,
                FullCode = "SONGJIAN" + c.MedRecItemFullCode,
                IsInvalid = c.MedRecItemIsInvalid == "1",
                OrderNo = c.MedRecItemOrderNo,
                ItemType = c.MedRecItemType
            }
            ).GroupBy(c => c.MedRecItemId).Select(g => g.First()).ToList();

            IEnumerable<ZYHISModel.ChargeBill> chargeBills = chargePricesEn.Select(c => new ZYHISModel.ChargeBill
            {
                BillItemId = c.BillItemId,
                BillName = chargeItemPreStr + c.BillItemName + chargeItemSufstr,
                BillItemCode = "SJ" + c.BillItemCode,
                InputCode = "SJ" + c.BillItemInputCode,
                FullCode = "SONGJIAN" + c.BillItemFullCode,
                IsInvalid = c.BillItemIsInvalid == "1",
                OrderNo = c.BillItemOrderNo,
                ItemType = c.BillItemType
            }
            ).GroupBy(c => c.BillItemId).Select(g => g.First()).ToList();

            IEnumerable<ZYHISModel.ChargeFlnance> chargeFlnances = chargePricesEn.Select(c => new ZYHISModel.ChargeFlnance
            {
                FinanceItemId = c.FinanceItemId,
                FinanceName = chargeItemPreStr + c.FinanceItemName + chargeItemSufstr,
                FinanceItemCode = "SJ" + c.FinanceItemCode,
                InputCode = "SJ" + c.FinanceItemInputCode,
                FullCode = "SONGJIAN" + c.FinanceItemFullCode,
                IsInvalid = c.FinanceItemIsInvalid == "1",
                OrderNo = c.FinanceItemOrderNo,
                ItemType = c.FinanceItemType
            }
            ).GroupBy(c => c.FinanceItemId).Select(g => g.First()).ToList();

            #endregion

            #endregion

            // A single transaction context carries every insert in this method. The catch at the
            // end rolls all of them back together.
            ITransfer transfe = new Transfer();


            try
            {
                // This serial generator is bound to the same transaction and supplies every new
                // local id below.
                ICreateSerial iCreateSerial = GetDALInstance<ICreateSerial>(transfe);
                #region "保存医院计价项目信息"

                ChargeInvoiceBL chargeInvoiceBLL = new ChargeInvoiceBL(transfe, hisDataObj);
                //检查增量，计价项目
                var oldChargeInvoices = chargeInvoiceBLL.GetChargeInvoiceByNames(chargeInvoices.Select(c => "'" + c.InvoiceName + "'"));
                // Keeps only names that are not yet present, so running the import again does not
                // insert the same item twice. Matching is by decorated name, not by id. The filter
                // is lazy over the materialized list, so re-evaluating it later still yields the
                // same objects, including the ids assigned in the loop.
                chargeInvoices = chargeInvoices.Where(i => oldChargeInvoices.All(o => o.InvoiceName != i.InvoiceName));
                foreach (var item in chargeInvoices)
                {
                    // The center InvoiceItemId is replaced by a newly generated local id before
                    // the insert. Charge prices later pick up this local id by matching the name.
                    item.InvoiceItemId = iCreateSerial.GetNewSerial("CHARGE_INVOICE_ID").ToString();
                    // A false result aborts the import, and the catch then rolls back every
                    // earlier insert in this transaction.
                    if (!chargeInvoiceBLL.InsertChargeInvoice(item))
                    {
                        throw new Exception("保存发票项目失败," + item.InvoiceName);
                    }
                }

                ChargeAccountsBL chargeAccountsBLL = new ChargeAccountsBL(transfe, hisDataObj);
                //检查增量，核算项目
                var oldChargeAccountss = chargeAccountsBLL.GetChargeAccountsByNames(chargeAccountss.Select(c => "'" + c.AccountName + "'"));
                chargeAccountss = chargeAccountss.Where(c => oldChargeAccountss.All(o => o.AccountName != c.AccountName));
                foreach (var item in chargeAccountss)
                {
                    item.AccountItemId = iCreateSerial.GetNewSerial("CHARGE_ACCOUNTS_ID").ToString();
                    if (!chargeAccountsBLL.InsertChargeAccounts(item))
                    {
                        throw new Exception("保存核算项目失败," + item.AccountName);
                    }
                }

                ChargeMedRecBL chargeMedRecBLL = new ChargeMedRecBL(transfe, hisDataObj);
                //检查增量，病案项目
                var oldChargeMedRecs = chargeMedRecBLL.GetChargeMedRecByNames(chargeMedRecs.Select(c => "'" + c.MedRecName + "'"));
                chargeMedRecs = chargeMedRecs.Where(c => oldChargeMedRecs.All(o => o.MedRecName != c.MedRecName));
                foreach (var item in chargeMedRecs)
                {
                    item.MedRecItemId = iCreateSerial.GetNewSerial("CHARGE_MEDREC_ID").ToString();
                    if (!chargeMedRecBLL.InsertChargeMedRec(item))
                    {
                        throw new Exception("保存病案项目失败," + item.MedRecName);
                    }
                }

                ChargeBillBL chargeBillBLL = new ChargeBillBL(transfe, hisDataObj);
                //检查增量，收入项目
                var oldChargeBills = chargeBillBLL.GetChargeBillByNames(chargeBills.Select(c => "'" + c.BillName + "'"));
                chargeBills = chargeBills.Where(c => oldChargeBills.All(o => o.BillName != c.BillName));
                foreach (var item in chargeBills)
                {
                    item.BillItemId = iCreateSerial.GetNewSerial("CHARGE_BILL_ID").ToString();
                    if (!chargeBillBLL.InsertChargeBill(item))
                    {
                        throw new Exception("保存收入项目失败," + item.BillName);
                    }
                }

                ChargeFlnanceBL chargeFlnanceBLL = new ChargeFlnanceBL(transfe, hisDataObj);
                //检查增量，财务项目
                var oldChargeFlnances = chargeFlnanceBLL.GetChargeFlnanceByNames(chargeFlnances.Select(c => "'" + c.FinanceName + "'"));
                chargeFlnances = chargeFlnances.Where(c => oldChargeFlnances.All(o => o.FinanceName != c.FinanceName));
                foreach (var item in chargeFlnances)
                {
                    item.FinanceItemId = iCreateSerial.GetNewSerial("CHARGE_FLNANCE_ID").ToString();
                    if (!chargeFlnanceBLL.InsertChargeFlnance(item))
                    {
                        throw new Exception("保存财务项目失败," + item.FinanceName);
                    }
                }
                #endregion

                // Collects the distinct HOSPITAL_ID values from the first table of the hospital
                // list. Every order and price is replicated once per hospital in this list. A null
                // DataSet leaves the list empty, so no local orders or prices are created.
                HospitalBL hospitalBLL = new HospitalBL(hisDataObj);
                List<string> hosIds = new List<string>();
                DataSet hospitals = hospitalBLL.GetHospitalList("");
                if (hospitals != null)
                {
                    foreach (DataRow row in hospitals.Tables[0].Rows)
                    {
                        string hospitalId = row["HOSPITAL_ID"].ToString();
                        if (!hosIds.Contains(hospitalId))
                        {
                            hosIds.Add(hospitalId);
                        }
                    }
                }

                #region "保存医嘱信息"
                // This instance has no Transfer and is used only to read existing mappings.
                DictOrdersBL dictOrdersBLL = new DictOrdersBL(hisDataObj);

                // Existing center-to-local order mappings for all hospitals. For a given hospital,
                // a hit means the order is already known and a miss means a new local order is
                // created.
                var vsMcuOrders = dictOrdersBLL.getOrderVsMcuOrders(dictOrdersMcus.Select(o => o.OrderId));
                // Existing price mappings, read by center charge id. This enumerates the filtered,
                // lazy price sequence once.
                var vsMcuCharges = dictOrdersBLL.getChargeVsMcuCharges(chargePricesEn.Select(c => c.ChargeId));

                // Pending rows are collected across all hospitals and written in bulk after the
                // loop, inside the same transaction.
                List<OrderVsMcuOrders> toInserVsMcuOrders = new List<OrderVsMcuOrders>();
                List<ChargeVsMcuCharges> toInserVsMcuCharges = new List<ChargeVsMcuCharges>();

                List<ZYHISModel.DictOrders> toInsertDictOrders = new List<ZYHISModel.DictOrders>();
                List<ZYHISModel.DictOrders> toUpdateDictOrders = new List<ZYHISModel.DictOrders>();

                List<ZYHISModel.ChargePrice> toInsertChargePrices = new List<ZYHISModel.ChargePrice>();

                List<ZYHISModel.OrderVsCharge> toInserOrderVsCharges = new List<ZYHISModel.OrderVsCharge>();

                List<ZYHISModel.ChargeGroup> toInsertChargeGroups = new List<ZYHISModel.ChargeGroup>();

                // For each hospital the steps run in this order: orders, prices, order-to-price
                // links, group links. The later steps look up mappings that the earlier steps put
                // in the toInser lists, so this order must be kept.
                foreach (var hosId in hosIds)
                {
                    foreach (var item in dictOrdersMcus)
                    {
                        var temp = item.ToDictOrders();

                        // The center OrderId is saved before the local id overwrites it, because
                        // mappings are keyed by the center id.
                        decimal centerOrderId = temp.OrderId;
                        temp.OrderCode = "SJ" + temp.OrderCode;
                        // With the default prefix and no suffix, an order named X becomes 送检X, and
                        // its code C becomes SJC.
                        temp.OrdersName = preStr + temp.OrdersName + sufStr;
                        temp.HospitalId = hosId;

                        //检查增量 
                        var vsMcuOrder = vsMcuOrders.FirstOrDefault(v => v.HospitalId == hosId && v.CenterOrderId == centerOrderId);
                        // The order is already mapped for this hospital, so it keeps its local id
                        // and is queued as an update.
                        if (vsMcuOrder != null)
                        {
                            temp.OrderId = vsMcuOrder.OrderId;
                            toUpdateDictOrders.Add(temp);
                        }
                        else
                        {
                            // New local order ids are taken from the CHARGE_ID serial, the same
                            // sequence that supplies new charge price ids below.
                            var newOrderId = iCreateSerial.GetNewSerial("CHARGE_ID");
                            var vsMcuOrderAdd = new OrderVsMcuOrders()
                            {
                                HospitalId = hosId,
                                OrderId = newOrderId,
                                CenterOrderId = centerOrderId
                            };
                            temp.OrderId = newOrderId;
                            toInserVsMcuOrders.Add(vsMcuOrderAdd);
                            toInsertDictOrders.Add(temp);
                        }
                    }

                    // The dictionary business object shares the transaction. The unit cache is
                    // created once per hospital.
                    CenterVsLocalDrugDictBL cvsLocalDictBLL = new CenterVsLocalDrugDictBL(transfe, hisDataObj);
                    // Caches center-to-local measure unit ids, so each center unit is looked up at
                    // most once per hospital.
                    Dictionary<int, int> measureUnitVsLocal = new Dictionary<int, int>();

                    #region "计价项目对照"
                    foreach (var item in chargePricesEn)
                    {
                        var chargeForHos = item.ToChargePrice();

                        //计量单位转换为本地单位
                        int centerMeasureUnitId = chargeForHos.MeasureUnitId;
                        if (!measureUnitVsLocal.ContainsKey(centerMeasureUnitId))
                        {
                            // A mapping for the unit must exist. If no mapping object is returned,
                            // reading LocalMeasureUnitId throws and the whole import is rolled
                            // back.
                            CenterVsLocalMeasureUnits measureUnit = cvsLocalDictBLL.SelectCenterVsLocalMeasureUnitByCenterId(centerMeasureUnitId);
                            measureUnitVsLocal.Add(centerMeasureUnitId, measureUnit.LocalMeasureUnitId);
                        }
                        chargeForHos.MeasureUnitId = measureUnitVsLocal[centerMeasureUnitId];

                        string itemName = chargeItemPreStr + chargeForHos.InvoiceItemName + chargeItemSufstr;
                        // Finds the local invoice item for this price by its decorated name. If no
                        // pre-existing item has that name, the newly inserted item (now holding
                        // its new local id) is used; otherwise the existing item is used.
                        var invoices = oldChargeInvoices.All(o => o.InvoiceName != itemName) ? chargeInvoices.FirstOrDefault(c => c.InvoiceName == itemName) : oldChargeInvoices.FirstOrDefault(c => c.InvoiceName == itemName);
                        if (invoices == null)
                        {
                            // Thrown when neither list has the name. The message carries the
                            // center id that is still on the price at this point.
                            throw new Exception("计价找不到发票项目对照," + chargeForHos.InvoiceItemId);
                        }
                        chargeForHos.InvoiceItemId = invoices.InvoiceItemId;

                        itemName = chargeItemPreStr + chargeForHos.AccountItemName + chargeItemSufstr;
                        // Account, medical-record, bill and finance items are resolved the same
                        // way. Each replaces the price's center id with the local one or aborts
                        // the import.
                        var accounts = oldChargeAccountss.All(o => o.AccountName != itemName) ? chargeAccountss.FirstOrDefault(c => c.AccountName == itemName) : oldChargeAccountss.FirstOrDefault(c => c.AccountName == itemName);
                        if (accounts == null)
                        {
                            throw new Exception("计价找不到核算项目对照," + chargeForHos.AccountItemId);
                        }
                        chargeForHos.AccountItemId = accounts.AccountItemId;

                        itemName = chargeItemPreStr + chargeForHos.MedRecItemName + chargeItemSufstr;
                        var medrecs = oldChargeMedRecs.All(o => o.MedRecName != itemName) ? chargeMedRecs.FirstOrDefault(c => c.MedRecName == itemName) : oldChargeMedRecs.FirstOrDefault(c => c.MedRecName == itemName);
                        if (medrecs == null)
                        {
                            throw new Exception("计价找不到病案项目对照," + chargeForHos.MedRecItemId);
                        }
                        chargeForHos.MedRecItemId = medrecs.MedRecItemId;

                        itemName = chargeItemPreStr + chargeForHos.BillItemName + chargeItemSufstr;
                        var bills = oldChargeBills.All(o => o.BillName != itemName) ? chargeBills.FirstOrDefault(c => c.BillName == itemName) : oldChargeBills.FirstOrDefault(c => c.BillName == itemName);
                        if (bills == null)
                        {
                            throw new Exception("计价找不到收入项目对照," + chargeForHos.BillItemId);
                        }
                        chargeForHos.BillItemId = bills.BillItemId;

                        itemName = chargeItemPreStr + chargeForHos.FinanceItemName + chargeItemSufstr;
                        var flnances = oldChargeFlnances.All(o => o.FinanceName != itemName) ? chargeFlnances.FirstOrDefault(c => c.FinanceName == itemName) : oldChargeFlnances.FirstOrDefault(c => c.FinanceName == itemName);
                        if (flnances == null)
                        {
                            throw new Exception("计价找不到财务项目对照," + chargeForHos.FinanceItemId);
                        }
                        chargeForHos.FinanceItemId = flnances.FinanceItemId;

                        //在同步来的数据基础之上，设定公共前后修饰符。
                        chargeForHos.ChargeCode = "SJ" + chargeForHos.ChargeCode;
                        chargeForHos.ChargeName = preStr + chargeForHos.ChargeName + sufStr;


                        chargeForHos.HospitalId = hosId;

                        decimal centerChargeId = chargeForHos.ChargeId;

                        // An already mapped price keeps its local id and is not queued again. Only
                        // unmapped prices are inserted.
                        var vsMcuCharge = vsMcuCharges.FirstOrDefault(v => v.CenterChargeId == centerChargeId && v.HospitalId == hosId);
                        if (vsMcuCharge != null)
                        {
                            chargeForHos.ChargeId = vsMcuCharge.ChargeId;
                        }
                        else
                        {
                            // A new price gets a local id and a mapping row, and both are written
                            // after the hospital loop.
                            var newChargeId = iCreateSerial.GetNewSerial("CHARGE_ID");

                            chargeForHos.ChargeId = newChargeId;
                            toInsertChargePrices.Add(chargeForHos);

                            var vsMcuChargeAdd = new ChargeVsMcuCharges()
                            {
                                ChargeId = newChargeId,
                                HospitalId = hosId,
                                CenterChargeId = centerChargeId
                            };
                            toInserVsMcuCharges.Add(vsMcuChargeAdd);
                        }
                    }
                    #endregion

                    #region "医嘱项目与计价项目关系"
                    //insert into COMM.COMM.DICT_ORDERS_VS_CHARGE(CHARGE_ID, ORDER_ID)
                    foreach (var item in orderVsCharges)
                    {
                        var temp = item.ToOrderVsCharge();
                        decimal centerChargeId = temp.ChargeId;
                        decimal centerOrderId = temp.OrderId;

                        var vsMcuCharge = vsMcuCharges.FirstOrDefault(v => v.CenterChargeId == centerChargeId && v.HospitalId == hosId) ??
                                          toInserVsMcuCharges.FirstOrDefault(v => v.CenterChargeId == centerChargeId && v.HospitalId == hosId);
                        if (vsMcuCharge == null)
                        {
                            continue;
                        }
                        temp.ChargeId = vsMcuCharge.ChargeId;

                        // A link is queued only when the order mapping was created in this run.
                        // For an already mapped order the ids are rewritten but nothing is
                        // inserted, so links of orders imported earlier are not added again.
                        var vsMcuOrder = vsMcuOrders.FirstOrDefault(v => v.CenterOrderId == centerOrderId && v.HospitalId == hosId);
                        if (vsMcuOrder == null)
                        {
                            vsMcuOrder = toInserVsMcuOrders.FirstOrDefault(v => v.CenterOrderId == centerOrderId && v.HospitalId == hosId);
                            //检查增量
                            if (vsMcuOrder != null)
                            {
                                // The link object is queued before its OrderId is replaced a few
                                // lines further down. The replacement still reaches the queued
                                // row, because the list holds the same object.
                                toInserOrderVsCharges.Add(temp);
                            }
                        }
                        if (vsMcuOrder == null)
                        {
                            continue;
                        }
                        temp.OrderId = vsMcuOrder.OrderId;
                    }

                    #endregion

                    #region "计价项目组项目关系"
                    //insert into CHARGE.COMM.CHARGE_GROUP(CHARGE_PRICE_ID, CHILD_PRICE_ID, MEASURE_NUM)
                    foreach (var item in chargeGroupsEn)
                    {
                        var temp = item.ToChargeGroup();
                        decimal chargeId = temp.ChargePriceId;
                        decimal childId = temp.ChildPriceId;

                        //查找组和子项
                        var vsMcuChargeChild = vsMcuCharges.FirstOrDefault(v => v.CenterChargeId == childId && v.HospitalId == hosId) ??
                                               toInserVsMcuCharges.FirstOrDefault(v => v.CenterChargeId == childId && v.HospitalId == hosId);
                        if (vsMcuChargeChild == null)
                        {
                            continue;
                        }
                        temp.ChildPriceId = vsMcuChargeChild.ChargeId;

                        var vsMcuChargeParent = vsMcuCharges.FirstOrDefault(v => v.CenterChargeId == chargeId && v.HospitalId == hosId);
                        if (vsMcuChargeParent == null)
                        {
                            vsMcuChargeParent = toInserVsMcuCharges.FirstOrDefault(v => v.CenterChargeId == chargeId && v.HospitalId == hosId);
                            //检查增量
                            if (vsMcuChargeParent != null)
                                toInsertChargeGroups.Add(temp);
                        }
                        if (vsMcuChargeParent == null)
                        {
                            continue;
                        }
                        temp.ChargePriceId = vsMcuChargeParent.ChargeId;
                    } 
                    #endregion
                }

                // This business object is bound to transfe, so the bulk inserts are queued in this
                // order: orders, order mappings, prices, price mappings, then links and groups.
                DictOrdersBL dictOrdersTranBLL = new DictOrdersBL(transfe, hisDataObj);
                dictOrdersTranBLL.InsertDictOrders(toInsertDictOrders);
                dictOrdersTranBLL.InsertOrderVsMcuOrders(toInserVsMcuOrders);
                dictOrdersTranBLL.AddChargePrices(toInsertChargePrices);
                dictOrdersTranBLL.InsertChargeVsMcuCharges(toInserVsMcuCharges);

                OrderVsChargeBL orderVsChargeBLL = new OrderVsChargeBL(transfe, hisDataObj);
                orderVsChargeBLL.AddOrderVsCharges(toInserOrderVsCharges);

                ZYHISBLLComm.Charge.ChargeGroupBL chargeGroupBLL = new ZYHISBLLComm.Charge.ChargeGroupBL(transfe, hisDataObj);
                chargeGroupBLL.InsertChargeGroups(toInsertChargeGroups);

                // The new mappings are merged into the existing lists, so the reply lists every
                // mapping and the unmapped check also sees the new ones.
                vsMcuOrders.AddRange(toInserVsMcuOrders);
                vsMcuCharges.AddRange(toInserVsMcuCharges);

                // Reports center order ids from the raw request, taken before deduplication and
                // filtering, that have no mapping in any hospital. An order dropped by the price
                // filter and never imported before appears here, and a duplicated id appears once
                // per occurrence.
                var notCompare = ordersMcu.Where(o => vsMcuOrders.All(v => v.CenterOrderId != o.OrderId)).Select(o => o.OrderId);
                var notCompareStr = string.Join(",", notCompare);
                // Unmapped orders do not fail the call: IsSuc is set true and the ids are listed
                // in ErrMsg.
                reObj.IsSuc = true;
                if (notCompareStr != "")
                {
                    reObj.ErrMsg = "未对照orderId:" + notCompareStr;
                }
                reObj.Result = new
                {
                    OrderVsMcu = vsMcuOrders.Select(v => new {crenterId = Convert.ToInt32(v.CenterOrderId), hospitalId = v.HospitalId, localId = Convert.ToInt32(v.OrderId) }),
                    ChargeVsMcu = vsMcuCharges.Select(v => new {crenterId = Convert.ToInt32(v.CenterChargeId), hospitalId= v.HospitalId, localId =Convert.ToInt32( v.ChargeId) })
                };
                // All queued writes are committed at the very end. An exception thrown before this
                // line discards them through the rollback below.
                transfe.ExecuteAll();
                #endregion


            }
            catch (Exception e)
            {
                // Rolls back the queued writes and rethrows, so McuInterface logs the error and
                // reports its message.
                transfe.RollbackTran();
                throw e;
            }
        }

        /// <summary>
        /// 配置设置
        /// </summary>
        /// <param name="InParam"></param>
        /// <param name="ReObj"></param>
        private void SetMcuConfig(string InParam, McuOutParam ReObj)
        {
            // Collects the keys that are not present in the stored configuration, so they can all
            // be named in one message.
            IList<string> failureNode = new List<string>();
            McuInParam<IDictionary<string, string>> tempIn =
                        JsonConvert.DeserializeObject<McuInParam<IDictionary<string, string>>>(InParam);
            // Loads the current MedicalCommunity configuration as a key/value map. Only keys that
            // already exist in it can be changed.
            IDictionary<string, string> config = ConfigDrug.GetConfigValue
              ("MedicalCommunity");
            if (config == null)
            {
                ReObj.IsSuc = false;
                ReObj.ErrMsg = "检测到HIS无此配置(BRARIBEX.BRARIBEX.DRUG_CONFIG->'MedicalCommunity')，请确认HIS版本！";
            }
            else
            {
                foreach (KeyValuePair<string, string> node in tempIn.FunParam)
                {
                    if (config.ContainsKey(node.Key))//验证传入节点是否存在于本地配置中
                    {
                        // A known key is overwritten only in the in-memory copy. Nothing is saved
                        // until every posted key has been checked.
                        config[node.Key] = node.Value;
                    }
                    else
                    {
                        // One unknown key marks the whole request as failed. The remaining keys
                        // are still checked, so every unknown key is listed.
                        ReObj.IsSuc = false;
                        failureNode.Add(node.Key);
                    }
                }
                // The save is attempted only when IsSuc was not cleared by the loop, meaning every
                // posted key matched. A single unknown key therefore blocks all changes.
                if (ReObj.IsSuc)
                {
                    bool isModi = ConfigDrug.ModiConfigValueForConfigName("MedicalCommunity", config);
                    if (!isModi)
                    {
                        ReObj.IsSuc = false;
                        ReObj.ErrMsg = "配置更新失败！请重试！";
                    }
                }
                else
                {
                    ReObj.ErrMsg = "检测到HIS无此节点(BRARIBEX.BRARIBEX.DRUG_CONFIG->MedicalCommunity->"
                        + string.Join(",", failureNode) + ")，请确认HIS版本！";
                }
            }

        }

        private void SetMcuMenu(string InParam, McuOutParam ReObj)
        {
            // The DAL instance is obtained before the input is checked. A null request or null
            // FunParam does nothing and leaves reObj untouched.
            ZYHISDAL.COMM.IMcuMeunDAL dal = GetDALInstance<ZYHISDAL.COMM.IMcuMeunDAL>();
            McuInParam<List<Dictionary<string, string>>> tempIn =
                 JsonConvert.DeserializeObject<McuInParam<List<Dictionary<string, string>>>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                ITransfer transfer = new Transfer();
                PopedomBL popedomBL = new PopedomBL(transfer);
                try
                {

                    // The rules table maps each MenuType to an ExecSql statement. That statement
                    // is run with each posted item's dictionary as its values.
                    DataSet sqls = popedomBL.GetMcuSqls();
                    // Without any rules, the whole request fails before any menu entry is written.
                    if (sqls == null || sqls.Tables[0].Rows.Count == 0)
                        throw new Exception("未获取到MCU菜单写入规则（COMM.COMM.MCU_MEUN_SQLS）！");
                    String McuServerIp = ConfigDrug.GetConfigValueForValue("MedicalCommunity", "McuServerIp");
                    foreach (Dictionary<string, string> item in tempIn.FunParam)
                    {
                        // Exactly one rule row must match the item's MenuType. Zero or several
                        // matches abort the loop, and the catch rolls back and reports the error.
                        DataRow[] drs = sqls.Tables[0].Select("MenuType=" + item["MenuType"]);

                        if (drs.Length != 1)
                        {
                            throw new Exception("MCU菜单写入规则（COMM.COMM.MCU_MEUN_SQLS）不正确！");
                        }

                        // Prefixes the configured server address to the URL. For example, "/page"
                        // becomes server + "/page?", while "/page?a=1" becomes server +
                        // "/page?a=1" with no second "?".
                        if (item["Url"].Contains("?"))
                        {
                            item["Url"] = McuServerIp + item["Url"];
                        }
                        else
                        {
                            item["Url"] = McuServerIp + item["Url"] + "?";
                        }

                        // The modified item dictionary, including the rewritten Url, is what the
                        // statement receives.
                        dal.ExecMcuSqls(drs[0]["ExecSql"].ToString(), item);
                    }
                    // ExecuteAll runs once, after every item. A missing MenuType or Url key throws
                    // KeyNotFoundException, which is handled by the rollback below.
                    transfer.ExecuteAll();
                }
                catch (Exception E)
                {
                    transfer.RollbackTran();
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = E.Message;
                    ErrorLog.AddErrorLog("", InParam, E, "SetMcuMenu");
                }
            }
        }

        private void McuDrugDictLoad(string InParam, McuOutParam ReObj)
        {
            // Runs automatic center-to-local matching for up to six dictionaries: drug classes,
            // dose units, measure units, forms, firms and producing areas. Each runs only when its
            // table is present and has rows.
            McuInParam<Dictionary<string, DataTable>> tempIn =
                JsonConvert.DeserializeObject<McuInParam<Dictionary<string, DataTable>>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {

                CenterVsLocalDrugDictBL drugBLL = new CenterVsLocalDrugDictBL();

                try
                {
                    string errMsg = "";
                    // sum counts the tables actually processed. returnSuccess collects the keys
                    // whose matching result came back with no columns or no rows, and their errMsg
                    // text is appended to ErrMsg.
                    int sum = 0;
                    DataTable classResult = new DataTable();
                    DataTable doseUnitsResult = new DataTable();
                    DataTable measureUnitResult = new DataTable();
                    DataTable drugFormsResult = new DataTable();
                    DataTable firmsResult = new DataTable();
                    DataTable producAreasResult = new DataTable();
                    List<string> returnSuccess = new List<string>();

                    #region "药品类型"
                    if (tempIn.FunParam.ContainsKey("DrugClasses") && tempIn.FunParam["DrugClasses"] != null
                        && tempIn.FunParam["DrugClasses"].Rows.Count > 0)
                    {
                        sum++;
                        // errMsg is filled by reference and cleared after being copied, so each
                        // dictionary's text is appended to ErrMsg separately.
                        classResult = drugBLL.AutoComparisonDrugClass(tempIn.FunParam["DrugClasses"], ref errMsg);
                        if (classResult.Columns.Count == 0 || classResult.Rows.Count == 0)
                        {
                            ReObj.ErrMsg += errMsg + Environment.NewLine;
                            returnSuccess.Add("DrugClasses");
                            errMsg = "";
                        }

                    }
                    #endregion

                    #region "剂量单位"
                    if (tempIn.FunParam.ContainsKey("DoseUnits") && tempIn.FunParam["DoseUnits"] != null
                        && tempIn.FunParam["DoseUnits"].Rows.Count > 0)
                    {
                        sum++;
                        doseUnitsResult = drugBLL.AutoComparisonDoseUnits(tempIn.FunParam["DoseUnits"], ref errMsg);
                        if (doseUnitsResult.Columns.Count == 0 || doseUnitsResult.Rows.Count == 0)
                        {
                            ReObj.ErrMsg += errMsg + Environment.NewLine;
                            returnSuccess.Add("DoseUnits");
                            errMsg = "";
                        }
                    }
                    #endregion

                    #region "药品单位"
                    if (tempIn.FunParam.ContainsKey("MeasureUnit") && tempIn.FunParam["MeasureUnit"] != null
                        && tempIn.FunParam["MeasureUnit"].Rows.Count > 0)
                    {
                        sum++;
                        measureUnitResult = drugBLL.AutoComparisonMeasureUnit(tempIn.FunParam["MeasureUnit"], ref errMsg);
                        if (measureUnitResult.Columns.Count == 0 || measureUnitResult.Rows.Count == 0)
                        {
                            ReObj.ErrMsg += errMsg + Environment.NewLine;
                            returnSuccess.Add("MeasureUnit");
                            errMsg = "";
                        }
                    }
                    #endregion

                    #region "剂型"
                    if (tempIn.FunParam.ContainsKey("DrugForms") && tempIn.FunParam["DrugForms"] != null
                        && tempIn.FunParam["DrugForms"].Rows.Count > 0)
                    {
                        sum++;
                        drugFormsResult = drugBLL.AutoComparisonDrugForms(tempIn.FunParam["DrugForms"], ref errMsg);
                        if (drugFormsResult.Columns.Count == 0 || drugFormsResult.Rows.Count == 0)
                        {
                            ReObj.ErrMsg += errMsg + Environment.NewLine;
                            returnSuccess.Add("DrugForms");
                            errMsg = "";
                        }
                    }
                    #endregion

                    #region "厂商"
                    if (tempIn.FunParam.ContainsKey("Firms") && tempIn.FunParam["Firms"] != null
                        && tempIn.FunParam["Firms"].Rows.Count > 0)
                    {
                        sum++;
                        firmsResult = drugBLL.AutoComparisonFirms(tempIn.FunParam["Firms"], ref errMsg);
                        if (firmsResult.Columns.Count == 0 || firmsResult.Rows.Count == 0)
                        {
                            ReObj.ErrMsg += errMsg + Environment.NewLine;
                            returnSuccess.Add("Firms");
                            errMsg = "";
                        }
                    }
                    #endregion

                    #region "产地"
                    if (tempIn.FunParam.ContainsKey("ProducAreas") && tempIn.FunParam["ProducAreas"] != null
                        && tempIn.FunParam["ProducAreas"].Rows.Count > 0)
                    {
                        sum++;
                        producAreasResult = drugBLL.AutoComparisonProducAreas(tempIn.FunParam["ProducAreas"], ref errMsg);
                        if (producAreasResult.Columns.Count == 0 || producAreasResult.Rows.Count == 0)
                        {
                            ReObj.ErrMsg += errMsg + Environment.NewLine;
                            returnSuccess.Add("ProducAreas");
                            errMsg = "";
                        }
                    }
                    #endregion

                    // Result is returned when at least one processed table produced rows. For
                    // example, with 3 tables processed and 1 empty, returnSuccess holds that one
                    // key and all six result tables are sent, unprocessed ones as empty tables. If
                    // every processed table came back empty, or none was sent (0 < 0 is false),
                    // IsSuc is set false.
                    if (returnSuccess.Count < sum)
                    {
                        ReObj.Result = new
                        {
                            success = returnSuccess,
                            classResult = classResult,
                            doseUnitsResult = doseUnitsResult,
                            measureUnitResult = measureUnitResult,
                            drugFormsResult = drugFormsResult,
                            firmsResult = firmsResult,
                            producAreasResult = producAreasResult

                        };
                    }
                    else
                    {
                        ReObj.IsSuc = false;
                    }


                }
                catch (Exception E)
                {
                    // Any exception clears IsSuc, replaces ErrMsg with its message and is logged
                    // with the raw input.
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = E.Message;
                    ErrorLog.AddErrorLog("", InParam, E, "McuDrugDictLoad");
                }
            }
        }

        private void AutoInStorage(string InParam, McuOutParam ReObj)
        {
            // Creates one local inbound bill per posted center bill and tallies it at once when it
            // has no control codes. Class, firm, drug spec and producing-area ids are translated
            // through the center-to-local mapping tables.
            McuInParam<List<McuInStorage>> tempIn =
                JsonConvert.DeserializeObject<McuInParam<List<McuInStorage>>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                try
                {

                    // When no context exists yet, the first bill's ConfirmOperatorId supplies the
                    // operator context. An empty FunParam list makes the [0] index throw, and the
                    // outer catch handles it.
                    GetDataObj(tempIn.FunParam[0] == null ? "" : tempIn.FunParam[0].ConfirmOperatorId);
                    FaceStorage faceStorage = new FaceStorage(null, hisDataObj);
                    ISystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);
                    List<string> success = new List<string>();
                    // Set when any detail in the request carries control codes. It decides whether
                    // a run with no tallied bill still counts as success.
                    bool isAutoControlCode = false;

                    ICenterVsLocalDrugDictDAL coItemDictDAL = ClassBuilder.GetInstance()
                        .GetClass<ICenterVsLocalDrugDictDAL>();
                    ICenterVsLocalDrugDAL centerVsLocalDrugDAL = ClassBuilder.GetInstance()
                        .GetClass<ICenterVsLocalDrugDAL>();



                    // Column template for the detail table given to SaveInStorageBill, with the
                    // column names spelled exactly as that table uses them. Each bill clones it to
                    // get an empty table with the same columns.
                    DataTable inStorageinfo = new DataTable();
                    inStorageinfo.Columns.Add(new DataColumn("DrugSpecId"));
                    inStorageinfo.Columns.Add(new DataColumn("BatchNo"));
                    inStorageinfo.Columns.Add(new DataColumn("ExpireDate"));
                    inStorageinfo.Columns.Add(new DataColumn("ProducAreaId"));
                    inStorageinfo.Columns.Add(new DataColumn("Quantity"));
                    inStorageinfo.Columns.Add(new DataColumn("PurchasePirce"));
                    inStorageinfo.Columns.Add(new DataColumn("TradePirce"));
                    inStorageinfo.Columns.Add(new DataColumn("RetailPirce"));
                    inStorageinfo.Columns.Add(new DataColumn("ApprovalNo"));
                    inStorageinfo.Columns.Add(new DataColumn("AbatementFromId"));
                    inStorageinfo.Columns.Add(new DataColumn("InvoiceCode"));
                    inStorageinfo.Columns.Add(new DataColumn("PurchasePrice2"));
                    inStorageinfo.Columns.Add(new DataColumn("RetailPrice2"));
                    inStorageinfo.Columns.Add(new DataColumn("InvoiceDate"));
                    inStorageinfo.Columns.Add(new DataColumn("ExpDetailId"));
                    inStorageinfo.Columns.Add(new DataColumn("CommodityCode"));
                    inStorageinfo.Columns.Add(new DataColumn("DetailMemo"));
                    inStorageinfo.Columns.Add(new DataColumn("DrugBarcode"));
                    inStorageinfo.Columns.Add(new DataColumn("ProductionDate"));
                    inStorageinfo.Columns.Add(new DataColumn("Custom0"));
                    inStorageinfo.Columns.Add(new DataColumn("Custom1"));
                    inStorageinfo.Columns.Add(new DataColumn("Custom2"));
                    inStorageinfo.Columns.Add(new DataColumn("DataSourceId"));
                    inStorageinfo.Columns.Add(new DataColumn("DrugBrand"));
                    inStorageinfo.Columns.Add(new DataColumn("ConsignmentNO"));
                    inStorageinfo.Columns.Add(new DataColumn("InvoiceNO"));
                    inStorageinfo.Columns.Add(new DataColumn("CUSTOM_1"));
                    inStorageinfo.Columns.Add(new DataColumn("ProductLicenseNumber"));
                    inStorageinfo.Columns.Add(new DataColumn("ProductRegistrationNo"));
                    inStorageinfo.Columns.Add(new DataColumn("SterilizationBatch"));
                    inStorageinfo.Columns.Add(new DataColumn("OperatingLicenseNo"));
                    inStorageinfo.Columns.Add(new DataColumn("ControlCode"));
                    inStorageinfo.Columns.Add(new DataColumn("ControlCodeAmountPerPackage"));

                    #region "产地对照"
                    // Producing-area mappings are read once for the whole request and filtered per
                    // detail below.
                    DataSet producAreaContrast =
                        coItemDictDAL.SelectCenterVsLocalProducAreas("", "2", "2");
                    #endregion


                    foreach (McuInStorage item in tempIn.FunParam)
                    {
                         // Each bill has its own try, so a failure in one bill is logged and
                         // appended to ErrMsg while the loop goes on with the next bill.
                         try  //保证单据数据的完整性(一个AutoInStroage方法只处理一条入库单)
                          {

                            #region "保存入库单（先保存成功单据再保存失败的，主单表InPutInStorageMaster）"

                            ZYHISBLLDRUG.ParamInStorage paramInStorage = new ZYHISBLLDRUG.ParamInStorage();



                            String drugType = "全部";
                            // A DrugClassId of "-1" keeps the drug type 全部. Any other id must map
                            // to a local class, or the bill is skipped with a message.
                            if (item.DrugClassId != "-1")
                            {


                                CenterVsLocalDrugClasses temp = coItemDictDAL.SelectCenterVsLocalDrugClasses
                                    (item.DrugClassId, 2);
                                if (temp == null)
                                {
                                    ReObj.ErrMsg += "未获取到DrugClassId：" + item.DrugClassId
                                        + "的对照关系；" + Environment.NewLine;
                                    continue;
                                }
                                drugType = temp.LocalDrugClassName;
                            }


                            // The firm id is converted with Convert.ToDecimal, so non-numeric text
                            // throws into the per-bill catch. An unmapped firm skips the bill with
                            // a message.
                            CenterVsLocalFirms comFirms = coItemDictDAL.SelectCenterVsLocalFirms
                                (Convert.ToDecimal(item.FirmId), 2);
                            if (comFirms == null)
                            {
                                ReObj.ErrMsg += "未获取到FirmId：" + item.FirmId
                                    + "的对照关系；" + Environment.NewLine;
                                continue;
                            }
                            // The requesting operator supplies the procurement department and the
                            // buyer name. An unknown id leaves both empty.
                            SystemUser reqoperator = systemUserBLL.GetSystemUserById(item.ReqOperatorId);
                            // The class id and DataSource value are fixed for every bill from this
                            // path. Department, hospital and operator come from hisDataObj, not
                            // from the posted bill. Due is the sum of price times quantity, so
                            // details 2.5 × 4 and 10 × 1 give 20.
                            InStorageMain tempMain = new InStorageMain()
                            {
                                InStorageId = 0,   //数据库自动生成
                                InStorageCode = "",//numberOperate
                                InStorageClassId = 1,  
                                DeptId = hisDataObj.DeptId,  //当前系统登录科室
                                DrugType = drugType,  //类型
                                FirmId = (int)comFirms.LocalFirmId,//厂商
                                ReceiverId = item.ConfirmOperatorId,//审批人
                                ProcurementId = reqoperator == null ? "" : reqoperator.DeptId, //采购 科室
                                BuyerId = item.ReqOperatorId,//请求人=采购人
                                CreateTime = hisDataObj.DateTimeNow,//createtime
                                Source = "外购",//Source
                                Surcharge = 0,//Surcharge
                                Due = item.Details.Sum(x => System.Convert.ToDecimal(x.PP) * System.Convert.ToDecimal(x.QT)),//总金额
                                IsTally = false,//IsTally
                                IsSettleAccounts = false,//IsSettleAccounts
                                SettleAccountsOperatorId = "", //SettleAccountsOperatorId
                                DrugTallyId = 0,//DrugTallyId
                                Memo = "",//Memo
                                OperatorId = hisDataObj.UserSysId,//OperatorId  当前入库操作员
                                TallyOperatorId = "-1",//TallyOperatorId
                                IsInvalid = false,//IsInvalid
                                TallyTime = Convert.ToDateTime("3000-01-01 12:12:12"),//TallyTime
                                IsAbatement = false,//IsAbatement
                                HospitalId = hisDataObj.HospitalId,//HospitalId 当前入药房的医院ID
                                SalesMan = "",//SalesMan
                                MainCustom0 = "",//MainCustom0
                                MainCustom1 = "",//MainCustom1
                                MainCustom2 = "",//MainCustom2
                                MemoClass = "",//MemoClass
                                BuyerName = reqoperator == null ? "" : reqoperator.UserName,
                                DataSource = 2,  //表示为外来入库单
                            };


                            // Clone copies only the columns, so each bill starts with an empty
                            // detail table.
                            DataTable tempInStorageDetail = inStorageinfo.Clone();

                            // controlCodeFalg marks a mapping failure in any detail and causes the
                            // whole bill to be skipped, not just that detail. itemAutoControlCode
                            // tracks control codes for this bill only.
                            bool controlCodeFalg = false;
                            bool itemAutoControlCode = false;
                            foreach (McuInStorageDetails det in item.Details)
                            {

                                #region "出入本地与中心库对照表"

                                List<CenterVsLocalDrugs> temp =
                                    centerVsLocalDrugDAL.
                                    QueryLocalDrugInfosByDrugSpecId(
                                    Convert.ToDecimal(det.DSI));
                                // Exactly one local mapping is required per center spec id. Zero
                                // or several mappings stop this bill.
                                if (temp.Count != 1)
                                {
                                    ReObj.ErrMsg += "DrugSpecId：" + det.DSI
                                        + "对照关系异常，请检查对照数据；"
                                        + Environment.NewLine;
                                    controlCodeFalg = true;
                                    break;
                                }
                                #endregion

                                DataRow indetailrow = tempInStorageDetail.NewRow();
                                indetailrow["DrugSpecId"] = temp[0].LocalDrugSpecId;
                                indetailrow["BatchNo"] = det.BN;
                                indetailrow["ExpireDate"] = det.ED;

                                // Exactly one row of the preloaded producing-area mapping must
                                // match the detail's PAI, which is compared as quoted text.
                                DataRow[] areasBox = producAreaContrast.Tables[0].Select
                                    ("CENTER_PRODUC_AREA_ID='" + det.PAI + "'");
                                if (areasBox.Length != 1)
                                {
                                    ReObj.ErrMsg += "ProducAreaId：" + det.PAI
                                        + "对照关系异常，请检查对照数据；"
                                        + Environment.NewLine;
                                    controlCodeFalg = true;
                                    break;
                                }
                                indetailrow["ProducAreaId"] = areasBox[0]["PRODUC_AREA_ID"].ToString();
                                indetailrow["Quantity"] = det.QT;

                                // The purchase, trade and retail price columns, and both secondary
                                // price columns, all take the posted purchase price.
                                indetailrow["PurchasePirce"] = det.PP;  //进价
                                indetailrow["TradePirce"] = det.PP;  //进价
                                indetailrow["RetailPirce"] = det.PP;  //进价 

                                indetailrow["ApprovalNo"] = det.AN;
                                indetailrow["AbatementFromId"] = 0;
                                indetailrow["InvoiceCode"] = string.Empty;
                                indetailrow["PurchasePrice2"] = det.PP;
                                indetailrow["RetailPrice2"] = det.PP;
                                indetailrow["InvoiceDate"] = "0001-01-01";
                                indetailrow["ExpDetailId"] = 0;
                                indetailrow["CommodityCode"] = string.Empty;
                                indetailrow["DetailMemo"] = string.Empty; 
                                indetailrow["DrugBarcode"] = string.Empty; 
                                indetailrow["ProductionDate"] = det.PD;
                                indetailrow["Custom0"] = string.Empty;
                                indetailrow["Custom1"] = string.Empty;
                                indetailrow["Custom2"] = string.Empty;
                                indetailrow["DataSourceId"] = det.DId;
                                indetailrow["DrugBrand"] = string.Empty;
                                indetailrow["ConsignmentNO"] = string.Empty; 
                                indetailrow["InvoiceNO"] = string.Empty;
                                indetailrow["CUSTOM_1"] = string.Empty;
                                indetailrow["ProductLicenseNumber"] = string.Empty;
                                indetailrow["ProductRegistrationNo"] = string.Empty;
                                indetailrow["SterilizationBatch"] = string.Empty;
                                indetailrow["OperatingLicenseNo"] = string.Empty;
                                // Control codes are flattened into one string: the parts within a
                                // group are joined with "|" and groups with ",". For example,
                                // [[A,B],[C]] becomes "A|B,C". A null CCL list makes the Select
                                // throw.
                                indetailrow["ControlCode"] = string.Join(",", det.CCL.Select(c => string.Join("|",c)));
                                indetailrow["ControlCodeAmountPerPackage"] = det.CCAPP;
                                tempInStorageDetail.Rows.Add(indetailrow);

                                // Any non-empty control code marks both this bill and the whole
                                // request.
                                if (indetailrow["ControlCode"].ToString().Length > 0)
                                    itemAutoControlCode = isAutoControlCode = true;



                            }
                            if (controlCodeFalg)
                            {
                                continue;
                            }

                            paramInStorage.InStorageMainModel = tempMain;
                            paramInStorage.InStorageDetailTable = tempInStorageDetail;
                            paramInStorage.IsAutoTally = true;
                            // The bill is saved with IsAutoTally set. An empty return string means
                            // the save succeeded.
                            string tallyRe = faceStorage.SaveInStorageBill(paramInStorage);
                            #endregion

                            #region "入库单记账（入库记账成功单据表（IN_STORAGE_MAIN，IN_STORAGE_DETAIL））"
                            // Bills with control codes are saved here but are not tallied or
                            // listed in success. Only bills whose tally message contains 记账成功 are
                            // reported back by MainId.
                            if (tallyRe == "")
                            {
                                if (!itemAutoControlCode)
                                {
                                    IList<decimal> inStorageIds = new List<decimal>(new decimal[] 
                                { paramInStorage.InStorageMainModel.InStorageId });
                                    // The id tallied is the one found in InStorageMainModel after
                                    // the save call, not the initial 0.
                                    tallyRe = faceStorage.TallyInStorageToDrugStore
                                        (inStorageIds, 0, "");
                                    if (tallyRe.Contains("记账成功"))
                                    {
                                        success.Add(item.MainId);
                                    }
                                }
                            }
                            else
                            {
                                // A save failure replaces ErrMsg with the returned text, so
                                // messages from earlier bills are lost.
                                ReObj.IsSuc = false;
                                ReObj.ErrMsg = tallyRe;
                            }
                            #endregion
                        } 
                        catch(Exception itemException)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg += itemException.Message + Environment.NewLine;
                            ErrorLog.AddErrorLog("", InParam, itemException, "AutoInStorage");
                        }
                    }

                    // Result lists the MainIds of the tallied bills. If none was tallied, the call
                    // fails unless some detail carried control codes, in which case IsSuc is left
                    // as it was.
                    if (success.Count > 0)
                    {
                        ReObj.Result = new { mainid = success };
                    }
                    else if (!isAutoControlCode)
                    {
                        ReObj.IsSuc = false;
                    }


                }
                catch (Exception e)
                {
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = e.Message;
                    ErrorLog.AddErrorLog("", InParam, e, "SetMcuMenu");
                }
            }
        }

        /// <summary>
        /// 药品信息表
        /// </summary>
        /// <param name="InParam"></param>
        /// <param name="ReObj"></param>
        private void McuDrugLoad(string InParam, McuOutParam ReObj)
        {
            McuInParam<Dictionary<string, DataTable>> tempIn =
               JsonConvert.DeserializeObject<McuInParam<Dictionary<string, DataTable>>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                try
                {


                    // Filled by reference by the matching call below and returned as ErrMsg.
                    string errlog = ""; //当前几个数据无法对照，请联系平台管理员进行对照操作！

                    DataTable matchData = new DataTable();
                    DataTable matchSpecData = new DataTable();
                    DataTable notMatchData = new DataTable();
                    DataTable notMatchSpecData = null;

                    // The operator context comes from the first row of the store-user query, and
                    // only if no context exists yet. With no rows and no existing context,
                    // hisDataObj stays null when the business object is built.
                    ZYHISDAL.COMM.IUserDAL userDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.COMM.IUserDAL>();
                    DataSet sqls = userDAL.SelectStoreUserSysInfo();
                    if (sqls != null && sqls.Tables[0].Rows.Count > 0)
                    {
                        String hisUserId = sqls.Tables[0].Rows[0]["USER_SYS_ID"].ToString();
                        GetDataObj(hisUserId);
                    }
                    CenterVsLocalDrugBL bll = new CenterVsLocalDrugBL(hisDataObj);
                     
                    // Reading FunParam["Drugs"] throws KeyNotFoundException when the key is
                    // absent, and the catch reports it. The DrugSpec key is also required once
                    // matching runs. An empty Drugs table leaves reObj untouched.
                    if (tempIn.FunParam["Drugs"] != null
                        && tempIn.FunParam["Drugs"].Rows.Count > 0)
                    {
                        // Matching fills four tables by reference (matched drugs, matched specs,
                        // unmatched drugs, unmatched specs) and also fills errlog.
                        bll.AutoComparisonDrugInfo(tempIn.FunParam["Drugs"],
                           tempIn.FunParam["DrugSpec"],
                           ref matchData, ref matchSpecData, ref notMatchData,
                           ref notMatchSpecData, ref errlog);

                        // IsSuc is false only when both notMatchData and matchSpecData are empty;
                        // rows in either one count as success. The four tables and errlog are
                        // returned in both cases.
                        if ((notMatchData.Columns.Count == 0 || notMatchData.Rows.Count == 0)
                            && (matchSpecData.Columns.Count == 0 || matchSpecData.Rows.Count == 0))
                        {
                            ReObj.IsSuc = false;
                        }
                        else
                        {
                            ReObj.IsSuc = true;
                        }

                        ReObj.Result = new
                        {
                            matchData = matchData,
                            matchSpecData = matchSpecData,
                            notMatchData = notMatchData,
                            notMatchSpecData = notMatchSpecData
                        };
                        ReObj.ErrMsg = errlog;
                    }
                }
                catch (Exception e)
                {
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = e.Message;
                    ErrorLog.AddErrorLog("", InParam, e, "McuDrugLoad");
                }
            }
        }

        /// <summary>
        /// 查询可退药 库存数量
        /// </summary>
        /// <param name="InParam"></param>
        /// <param name="ReObj"></param>
        private void GetCanRefundStorageNum(string InParam, McuOutParam ReObj)
        {

            McuInParam<Dictionary<string, string>> tempIn =
                JsonConvert.DeserializeObject<McuInParam<Dictionary<string, string>>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                // Finds the stock row that a return would draw from. Center spec, firm and
                // producing area are mapped to local ids, then the department's stock for that
                // spec is filtered by batch, purchase price, firm and area.
                IDrugStockDAL drugStock =
                    GetDALInstance<IDrugStockDAL>();
                var drugSpecDAL = GetDALInstance<ICenterVsLocalDrugDAL>();

                ICenterVsLocalDrugDictDAL iCenterVsLocalDrugDictDAL = GetDALInstance<ICenterVsLocalDrugDictDAL>();
                try
                {
                    // Each missing mapping throws its own message, which the catch turns into
                    // ErrMsg. A missing FunParam key throws KeyNotFoundException the same way.
                    var drugSpec = drugSpecDAL.QueryCenterDrugInfoByCenterDrugSpecId
                       (Convert.ToDecimal(tempIn.FunParam["DrugSpecId"]));
                    if (drugSpec == null)
                    {
                        throw new Exception("未获取到当前药品规格的对照信息！");
                    }

                    var firms = iCenterVsLocalDrugDictDAL.SelectCenterVsLocalFirms
                        (Convert.ToDecimal(tempIn.FunParam["FirmId"]),2);
                    if (firms == null)
                    {
                        throw new Exception("未获取到当前供应商的对照信息！");
                    }

                    var prodArea = iCenterVsLocalDrugDictDAL.SelectCenterVsLocalProducAreas
                        (Convert.ToInt32(tempIn.FunParam["ProducId"]),2);
                    if (prodArea == null)
                    {
                        throw new Exception("未获取到当前产地的对照信息！");
                    }
                    var temp = drugStock.SelectDrugStorageByDrugSpecDept2
                        (drugSpec.LocalDrugSpecId,drugSpec.LocalDrugSpec,tempIn.FunParam["DeptId"], "");
                    if (temp != null && temp.Tables[0].Rows.Count > 0)
                    {
                        // BatchNo is quoted in the filter and PurchasePrice is inserted as raw
                        // text, so the price must be a valid numeric literal for DataTable.Select.
                        // FIRM_UNIT_NAME_ID is compared with the local firm id, and FIRM_ID with
                        // the local producing-area id.
                        DataRow[] drsearch = temp.Tables[0].Select
                            ("BATCH_NO='" + tempIn.FunParam["BatchNo"]
                            + "' AND PURCHASE_PRICE = " + tempIn.FunParam["PurchasePrice"]
                           + " AND FIRM_UNIT_NAME_ID = " + firms.LocalFirmId.ToString()
                            + " AND FIRM_ID = " + prodArea.LocalProducAreaId + " ");
                        if (drsearch.Length > 0)
                        {
                            // Only the first matching stock row is returned, with its id and
                            // quantity as strings.
                            ReObj.Result = new
                            {
                                drugStockId = drsearch[0]["ID"].ToString(),
                                stockQuantity = drsearch[0]["QUANTITY"].ToString()
                            };
                        }
                        else
                        {
                            // drugStockId "-1" with quantity "0" means no matching stock. The same
                            // answer is given whether the department has no rows for the spec or
                            // none pass the filter.
                            ReObj.Result = new
                            {
                                drugStockId = "-1",
                                stockQuantity = "0" //表示该药品不存在库存里面
                            };
                        }
                    }
                    else
                    {
                        ReObj.Result = new
                        {
                            drugStockId = "-1",
                            stockQuantity = "0"
                        };
                    }


                }
                catch (Exception e)
                {
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = e.Message;

                    ErrorLog.AddErrorLog("", InParam, e, "");
                }
            }
        }

        /// <summary>
        /// 退库
        /// </summary>
        /// <param name="InParam"></param>
        /// <param name="ReObj"></param>
        private void StorageBack(string InParam, McuOutParam ReObj)
        {
            // Saves one inbound bill with negative quantities per posted return, mapping firm and
            // drug spec like AutoInStorage, without tallying it. Each detail keeps its DId as
            // DataSourceId, and TallyBackStorage later uses that id to find the detail.
            McuInParam<List<McuBackStorage>> tempIn =
               JsonConvert.DeserializeObject<McuInParam<List<McuBackStorage>>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                try
                {
                    // When no context exists yet, the first return's BackOperatorId supplies the
                    // operator context. An empty list throws into the outer catch.
                    GetDataObj(tempIn.FunParam[0] == null ? "" : tempIn.FunParam[0].BackOperatorId);
                    FaceStorage faceStorage = new FaceStorage(null, hisDataObj);
                    ISystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);

                    ICenterVsLocalDrugDictDAL iCenterVsLocalDrugDictDAL = ClassBuilder.GetInstance()
                        .GetClass<ICenterVsLocalDrugDictDAL>();
                    ICenterVsLocalDrugDAL centerVsLocalDrugDAL = ClassBuilder.GetInstance()
                        .GetClass<ICenterVsLocalDrugDAL>();

                    #region "创建退药表DataTable模板"
                    // Column template for the return details, narrower than the inbound template
                    // in AutoInStorage. Each bill clones it.
                    DataTable drugBackData = new DataTable();
                    drugBackData.Columns.Add(new DataColumn("drugSpecID"));
                    drugBackData.Columns.Add(new DataColumn("AbatementFromId"));
                    drugBackData.Columns.Add(new DataColumn("Quantity"));
                    drugBackData.Columns.Add(new DataColumn("PurchasePirce"));
                    drugBackData.Columns.Add(new DataColumn("ApprovalNo"));
                    drugBackData.Columns.Add(new DataColumn("InvoiceCode"));
                    drugBackData.Columns.Add(new DataColumn("ExpDetailId"));
                    drugBackData.Columns.Add(new DataColumn("CommodityCode"));
                    drugBackData.Columns.Add(new DataColumn("InvoiceDate"));
                    drugBackData.Columns.Add(new DataColumn("DrugBarcode"));
                    drugBackData.Columns.Add(new DataColumn("DataSourceId"));
                    drugBackData.Columns.Add(new DataColumn("DrugBrand"));
                    drugBackData.Columns.Add(new DataColumn("ConsignmentNO"));
                    drugBackData.Columns.Add(new DataColumn("InvoiceNO"));
                    drugBackData.Columns.Add(new DataColumn("CUSTOM_1"));
                    drugBackData.Columns.Add(new DataColumn("ProductLicenseNumber"));
                    drugBackData.Columns.Add(new DataColumn("ProductRegistrationNo"));
                    drugBackData.Columns.Add(new DataColumn("SterilizationBatch"));
                    drugBackData.Columns.Add(new DataColumn("OperatingLicenseNo"));
                    #endregion

                    #region "产地对照"
                    DataSet producAreaContrast =
                        iCenterVsLocalDrugDictDAL.SelectCenterVsLocalProducAreas
                        ("", "2", "2");
                    #endregion

                    List<string> success = new List<string>();
                    foreach (McuBackStorage item in tempIn.FunParam)
                    {
                        // Each return has its own try, so one failing return is logged and the
                        // loop goes on.
                        try
                        {


                            ZYHISBLLDRUG.ParamInStorage paramInStorage = new ZYHISBLLDRUG.ParamInStorage();

                            #region "发票对照"
                            CenterVsLocalFirms comFirms = iCenterVsLocalDrugDictDAL.SelectCenterVsLocalFirms
                               (Convert.ToDecimal(item.FirmId), 2);
                            // An unmapped firm skips this return, and its id is appended to
                            // ErrMsg.
                            if (comFirms == null)
                            {
                                ReObj.ErrMsg += "FirmId：" + item.FirmId
                                    + "的对照关系；" + Environment.NewLine;
                                continue;
                            }
                            #endregion

                            SystemUser reqperson = null;
                            // BuyerId is optional. A blank id leaves the procurement department
                            // and buyer name empty.
                            if (!string.IsNullOrWhiteSpace(item.BuyerId))
                            {
                                reqperson = systemUserBLL.GetSystemUserById(item.BuyerId);
                            }
                            #region "保存退库入库单（InStorageMain）"
                            // This header differs from AutoInStorage's in its class id, the empty
                            // drug type, IsAbatement set true, and BackOperatorId as receiver. Due
                            // uses the posted quantities and prices as sent.
                            InStorageMain tempMain = new InStorageMain()
                            {
                                InStorageId = 0,   //数据库自动生成
                                InStorageCode = "",//numberOperate
                                InStorageClassId = 10,  //暂时设为外来药入库
                                DeptId = hisDataObj.DeptId,  //当前系统登录科室
                                DrugType = string.Empty,  //类型
                                FirmId = (int)comFirms.LocalFirmId,//厂商
                                ReceiverId = item.BackOperatorId,//审批人
                                ProcurementId = reqperson == null ? "" : reqperson.DeptId,//采购 科室
                                BuyerId = item.BuyerId,//请求人=采购人
                                CreateTime = hisDataObj.DateTimeNow,//createtime
                                Source = "外购",//Source
                                Surcharge = 0,//Surcharge
                                Due = item.Details.Sum(x => System.Convert.ToDecimal(x.PP) * System.Convert.ToDecimal(x.QT)),//总金额
                                IsTally = false,//IsTally
                                IsSettleAccounts = false,//IsSettleAccounts
                                SettleAccountsOperatorId = "", //SettleAccountsOperatorId
                                DrugTallyId = 0,//DrugTallyId
                                Memo = "",//Memo
                                OperatorId = hisDataObj.UserSysId,//OperatorId  当前入库操作员
                                TallyOperatorId = "-1",//TallyOperatorId
                                IsInvalid = false,//IsInvalid
                                TallyTime = Convert.ToDateTime("3000-01-01 12:12:12"),//TallyTime
                                IsAbatement = true,//IsAbatement
                                HospitalId = hisDataObj.HospitalId,//HospitalId 当前入药房的医院ID
                                SalesMan = "",//SalesMan
                                MainCustom0 = "",//MainCustom0
                                MainCustom1 = "",//MainCustom1
                                MainCustom2 = "",//MainCustom2
                                MemoClass = "",//MemoClass
                                BuyerName = reqperson == null ? "" : reqperson.UserName,
                                DataSource = 2, //表示为外来入库单
                            };
                            #endregion


                            DataTable inStorageDetail =
                                drugBackData.Clone();

                            // Set when any detail lacks exactly one local spec mapping. The whole
                            // return is then skipped.
                            bool controlCodeFalg = false;
                            #region "保存退库入库单详细（InStorageDetail）"
                            foreach (McuBackStorageDetails det in item.Details)
                            {
                                #region "药品本地库存对照"
                                List<CenterVsLocalDrugs> temp =
                                    centerVsLocalDrugDAL.
                                    QueryLocalDrugInfosByDrugSpecId(
                                    Convert.ToDecimal(det.DSI));
                                if (temp.Count != 1)
                                {
                                    ReObj.ErrMsg += "DrugSpecId：" + det.DSI
                                        + "对照关系异常，请检查对照数据；"
                                        + Environment.NewLine;
                                    controlCodeFalg = true;
                                    break;
                                }
                                #endregion

                                DataRow dr = inStorageDetail.NewRow();
                                dr["drugSpecID"] = temp[0].LocalDrugSpecId;
                                dr["AbatementFromId"] = det.StoreId; //退库入库单时候此项表示出库明细ID
                                // The quantity is always stored as negative text, whatever the
                                // posted sign: QT 5 and QT -5 both become "-5".
                                dr["Quantity"] =
                                    "-" + Math.Abs(Convert.ToInt32(det.QT));
                                dr["PurchasePirce"] = det.PP;  //进价

                                dr["ApprovalNo"] = det.AN;
                                dr["InvoiceCode"] = string.Empty;
                                dr["InvoiceDate"] = "0001-01-01";
                                dr["ExpDetailId"] = 0;
                                dr["CommodityCode"] = string.Empty;
                                dr["DrugBarcode"] = string.Empty;
                                dr["DataSourceId"] = det.DId;
                                dr["DrugBrand"] = string.Empty;
                                dr["ConsignmentNO"] = string.Empty;
                                dr["InvoiceNO"] = string.Empty;
                                dr["CUSTOM_1"] = string.Empty;
                                dr["ProductLicenseNumber"] = string.Empty;
                                dr["ProductRegistrationNo"] = string.Empty;
                                dr["SterilizationBatch"] = string.Empty;
                                dr["OperatingLicenseNo"] = string.Empty;
                                inStorageDetail.Rows.Add(dr);
                            }
                            if (controlCodeFalg)
                            {
                                continue;
                            }
                            paramInStorage.InStorageMainModel = tempMain;
                            paramInStorage.InStorageDetailTable = inStorageDetail;
                            // The bill is saved without IsAutoTally. An empty return string means
                            // the save succeeded.
                            string re = faceStorage.SaveInStorageBill(paramInStorage);
                            #endregion

                            if (re == "")
                            {
                                success.Add(item.MainId);
                                // Result is rebuilt after each saved return, so it lists every
                                // MainId saved so far.
                                ReObj.Result = new
                                {
                                    mainid = success
                                };
                            }
                            else
                            {
                                ReObj.IsSuc = false;
                                // A save failure replaces ErrMsg with the returned text,
                                // discarding messages appended by earlier returns.
                                ReObj.ErrMsg = re;
                            }
                        }
                        catch(Exception itemException)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg += itemException.Message + Environment.NewLine;
                            ErrorLog.AddErrorLog("", InParam, itemException, "SetMcuMenu");
                        }
                    }
                }
                catch (Exception e)
                {
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = e.Message;
                    ErrorLog.AddErrorLog("", InParam, e, "SetMcuMenu");
                }
            }

        }

        /// <summary>
        /// 退库单记账
        /// </summary>
        /// <param name="inValue"></param>
        /// <param name="reObj"></param>
        private void TallyBackStorage(string inValue, McuOutParam reObj)
        {
            // Tallies return bills that were saved earlier and records their control codes. First
            // every posted detail is resolved to its local inbound detail by DataSourceId; then
            // each bill is tallied on its own. Errors in this first phase are not caught here and
            // fail the whole call through McuInterface.
            McuInParam<List<McuBackStorage>> objIn = JsonConvert.DeserializeObject<McuInParam<List<McuBackStorage>>>(inValue);
            // The first posted bill's TallyOperatorId supplies the operator context when none
            // exists yet.
            var backOperatorId = objIn.FunParam[0] == null ? "" : objIn.FunParam[0].TallyOperatorId;
            GetDataObj(backOperatorId);

            List<InStorageTallyParam> inStorageTallyParams = new List<InStorageTallyParam>();
            // The DAL is bound to the current context and is used only to look up details by
            // DataSourceId.
            IInStorageDAL inStorageDAL = ClassBuilder.GetInstance().GetClass<IInStorageDAL>(null, hisDataObj);

            foreach (var mcu in objIn.FunParam)
            {
                InStorageTallyParam param = new InStorageTallyParam();
                param.McuInStorageId = mcu.MainId;
                foreach (var tempDetail in mcu.Details)
                {
                    var detail = inStorageDAL.GetInStorageDeatilByDataSourceId(tempDetail.DId);
                    // A non-positive InStorageId counts as unset. The first detail fixes it and
                    // every later detail must match; for example, details from local bills 7 and 8
                    // under one MainId throw.
                    if (param.InStorageId > 0)
                    {
                        if (param.InStorageId != detail.InStorageId)
                        {
                            throw new Exception("入库明细不属于同一入库单");
                        }
                    }
                    else
                    {
                        param.InStorageId = detail.InStorageId;
                    }

                    InStorageScanParam p = new InStorageScanParam();
                    param.InStorageScanParams.Add(p);
                    p.DetailId = detail.DetailId;
                    p.AmountPerPackage = detail.AmountPerPackage;
                    // AbatementFromId, which StorageBack filled from the posted StoreId, becomes
                    // the stock id for the scan parameters.
                    p.StockId = detail.AbatementFromId;
                    p.Quantity = detail.Quantity;
                    foreach (var item in tempDetail.CCL)
                    {
                        InStorageControlCodeInfo info = new InStorageControlCodeInfo();
                        info.InStorageDetailId = detail.DetailId;
                        // Each control-code entry must have at least three parts, which fill the
                        // three code fields in order. A shorter entry throws.
                        info.DrugControlCode = item[0];
                        info.DrugControlCode1 = item[1];
                        info.DrugControlCode2 = item[2];
                        info.AmountPerPackage = detail.AmountPerPackage;
                        p.InStorageDetailControlCodeInfos.Add(info);
                    }

                }
                inStorageTallyParams.Add(param);
            }
            List<string> success = new List<string>();
            List<string> error = new List<string>();
            // Each bill gets its own Transfer and FaceStorage, so a failing bill does not undo
            // another and its error is collected instead of thrown.
            foreach (var param in inStorageTallyParams)
            {
                try
                {
                    ITransfer transfer = new Transfer();
                    FaceStorage faceStorage = new FaceStorage( null, hisDataObj);
                    string tally = faceStorage.TallyInStorageToDrugStore(param.InStorageId, 0, "");
                    // Control codes are inserted only when the tally message equals 记账成功 exactly,
                    // whereas AutoInStorage checks for containment. Any other message becomes this
                    // bill's error.
                    if (tally == "记账成功")//控制码计账
                    {
                        DrugControlCodeBL drugControlCodeBL = new DrugControlCodeBL(transfer, hisDataObj);
                        foreach (var item in param.InStorageScanParams)
                        {
                            drugControlCodeBL.InsertInStorageDetailControlCode(item);
                        }
                        // The control-code inserts for this bill are committed together after a
                        // successful tally. A false result is reported as a generic error.
                        if (!transfer.ExecuteAll())
                        {
                            throw new Exception("程序错误,请联系管理员！");
                        }
                    }
                    else
                    {
                        throw new Exception(tally);
                    }
                    
                    success.Add(param.McuInStorageId);
                }
                catch (Exception e)
                {
                    ErrorLog.AddErrorLog("InStorageMainId:" + param.McuInStorageId, e, "TallyBackStorage");
                    var info = "InStorageMainId:" + param.McuInStorageId + "，错误信息：" + e.Message;
                    error.Add(info);
                }
            }

            // Any tallied bill makes the call successful, and the errors of the other bills are
            // then not returned. Only when every bill failed are the errors joined with ";" into
            // ErrMsg.
            if (success.Count > 0)
            {
                reObj.IsSuc = true;
                reObj.Result = success;
            }
            else
            {
                reObj.IsSuc = false;
                reObj.ErrMsg = string.Join(";", error.ToArray());
            }
            
        }

        /// <summary>
        /// 同步计价项目信息  编辑保存   主要用于医嘱的价格项目更新时进行统一修改
        /// </summary>
        /// <param name="InParam"></param>
        /// <param name="ReObj"></param>
        private void ModiChargeInfo(string InParam, McuOutParam ReObj)
        {
            // Pushes a new price for one center charge to every local charge mapped from it, one
            // per hospital. On success the handler leaves IsSuc and Result as they were.
            McuInParam<ChargePriceMcu> tempIn =JsonConvert.DeserializeObject<McuInParam<ChargePriceMcu>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                try
                {
                    bool isRespond = false;
                    // Replaces hisDataObj with a fresh context. HospitalId is then switched per
                    // mapped row, so each read and update runs under that row's hospital.
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                    var dict = new DictOrdersBL(hisDataObj);
                    ChargeManagementBL chargeManagementBL = new ChargeManagementBL(hisDataObj);//非上下文传递，自动化管理事务

                    var chargeIds = new List<decimal>();
                    chargeIds.Add(tempIn.FunParam.ChargeId);
                    var localVsMcu = dict.getChargeVsMcuCharges(chargeIds.AsEnumerable());

                    // A center charge that was never imported has no mapping and fails with this
                    // message.
                    if (localVsMcu.Count == 0)
                    {
                        throw new Exception("未查找到当前项目，请确认是否已同步目录");
                    }
                    foreach (var item in localVsMcu)
                    {
                        hisDataObj.HospitalId = item.HospitalId;
                        // Transfer is reset to null before each mapped charge is read and updated.
                        chargeManagementBL.Transfer = null;
                        var localCharge = chargeManagementBL.GetChargePriceById(item.ChargeId);
                        // Only Price is taken from the posted charge. Every other field of the
                        // local charge stays as it is stored.
                        localCharge.Price = tempIn.FunParam.Price;
                        isRespond = chargeManagementBL.ModiChargePrice(localCharge, 2, "", localCharge.ChargeName, "", -999);
                        if (!isRespond)
                        {
                            // Stops at the first hospital whose update fails. Charges already
                            // updated for earlier hospitals are not revisited here.
                            throw new Exception("调整信息失败！");
                        }
                    }
                }
                catch (Exception E)
                {
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = E.Message;
                    ZYHISDAL.ErrorLog.AddErrorLog("", InParam, E, "ModiChargeInfo");
                }
            }
        }

        /// <summary>
        /// 查询药品批次账
        /// </summary>
        /// <param name="InParam"></param>
        /// <param name="ReObj"></param>
        private void QueryDurgStockBatchnfo(string InParam, McuOutParam ReObj)
        {
            // For each posted row (spec, drug, firm, producing area), reads the stock batches and
            // adds those with positive stock to one output table with camelCase column names.
            McuInParam<DataTable> tempIn = JsonConvert.DeserializeObject<McuInParam<DataTable>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                try
                {
                    DataTable dtOut = new DataTable();
                    dtOut.Columns.Add("realityTradePrice");
                    dtOut.Columns.Add("effectiveDate");
                    dtOut.Columns.Add("creationDate");
                    dtOut.Columns.Add("batchNumber");
                    dtOut.Columns.Add("approvalNumber");
                    dtOut.Columns.Add("producAreaId");
                    dtOut.Columns.Add("producAreaName");
                    dtOut.Columns.Add("drugStockId");
                    dtOut.Columns.Add("stockNum");
                    dtOut.Columns.Add("DeptId");

                    // The DAL is created without the hisDataObj context, so the lookup depends
                    // only on the four posted ids.
                    IDrugStockDAL iDrugStockDAL = ClassBuilder.GetInstance().GetClass<IDrugStockDAL>();
                    DataTable dt = tempIn.FunParam;


                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        string drugSpecId = dt.Rows[i]["DrugSpecId"].ToString();
                        string drugId = dt.Rows[i]["DrugId"].ToString();
                        string firmId = dt.Rows[i]["FirmId"].ToString();
                        string producId = dt.Rows[i]["ProducId"].ToString();

                        bool logic = false;//表示有有效库存

                        // The ids are passed as text exactly as they appear in the posted table's
                        // columns. A missing column throws into the catch.
                        var list = iDrugStockDAL.SelectDrugStockInfo(drugSpecId, drugId, firmId, producId);

                        int j = 0;
                        while (list != null && j < list.Tables[0].Rows.Count)
                        {
                            DataRow dr = list.Tables[0].Rows[j];
                            decimal realityTradePrice = Convert.ToDecimal(dr["PURCHASE_PRICE"]);
                            DateTime effectiveDate = Convert.ToDateTime(dr["EXPIRE_DATE"]);
                            // An empty production date is replaced by the fixed date 2020-02-02
                            // before conversion. An empty EXPIRE_DATE or PURCHASE_PRICE value
                            // would throw instead.
                            DateTime creationDate =
                                Convert.ToDateTime(
                                string.IsNullOrEmpty(dr["PRODUCTION_DATE"].ToString()) ? "2020-02-02" : dr["PRODUCTION_DATE"].ToString())
                                    ;
                            string batchNumber = dr["BATCH_NO"].ToString();
                            string approvalNumber = dr["APPROVAL_NO"].ToString();
                            string producAreaId = dr["PRODUC_AREA_ID"].ToString();
                            string producAreaName = dr["PRODUC_AREA_NAME"].ToString();
                            string drugStockId = dr["DRUG_STOCK_ID"].ToString();
                            string stockNum = dr["STOCK_AMOUNT"].ToString();
                            string DeptId = dr["DEPT_ID"].ToString();
                            // Only batches with stock above zero are output. Empty approval and
                            // batch numbers are sent as "-1".
                            if (Convert.ToDecimal(stockNum) > 0)
                            {
                                logic = true;

                                approvalNumber = !string.IsNullOrEmpty(approvalNumber) ? approvalNumber : "-1";
                                batchNumber = !string.IsNullOrEmpty(batchNumber) ? batchNumber : "-1";
                                // Values are added in the column order defined above. Dates are
                                // formatted yyyy-MM-dd.
                                dtOut.Rows.Add(new object[]{
                        realityTradePrice.ToString("G0"),
                            effectiveDate.ToString("yyyy-MM-dd"),  
                            creationDate.ToString("yyyy-MM-dd"),  
                           batchNumber,  
                            approvalNumber,  
                            producAreaId, 
                            producAreaName,  
                           drugStockId,  
                            stockNum ,
                             DeptId 
                    });
                            }
                            j++;
                        }


                        // This check runs after each posted row. Because dtOut accumulates across
                        // rows, the final state has IsSuc false only when no row produced any
                        // batch. An empty posted table leaves reObj untouched.
                        if (dtOut.Rows.Count == 0)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "没有查询到对应的库存！";
                        }
                        else
                        {
                            ReObj.IsSuc = true;
                            ReObj.Result = dtOut;
                        }
                    }
                }
                catch (Exception E)
                {
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = E.Message;
                    ZYHISDAL.ErrorLog.AddErrorLog("", InParam, E, "QueryDurgStockBatchnfo");
                }
            }
        }

        /// <summary>
        /// 推送出库申请
        /// </summary>
        /// <param name="InParam"></param>
        /// <param name="ReObj"></param>
        private void RequestOutStock(string InParam, McuOutParam ReObj)
        {
            // Turns posted transfer requests between two drug-store departments into outbound
            // bills. Rows are grouped by department pair, one bill is saved per pair, then all
            // bills are tallied in one Transfer. If any step fails, the saved bills are deleted
            // again; otherwise the platform is notified over HTTP and the bill codes are returned.
            McuInParam<DataTable> tempIn = JsonConvert.DeserializeObject<McuInParam<DataTable>>(InParam);
            if (tempIn != null && tempIn.FunParam != null)
            {
                try
                {
                    #region "数据批量处理"
                    DataTable data = tempIn.FunParam;

                    Dictionary<string, List<DataRow>> appRecord = new Dictionary<string, List<DataRow>>();//科室

                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        DataRow apply = data.Rows[i];

                        string inDeptId = apply["InDeptId"].ToString();
                        string outDeptId = apply["OutDeptId"].ToString();
                        // The grouping key is "in,out". For example, rows (3,9), (3,9) and (4,9)
                        // give two bills: "3,9" with two details and "4,9" with one.
                        string flagKey = inDeptId + "," + outDeptId;

                        if (!appRecord.ContainsKey(flagKey))
                        {
                            appRecord.Add(flagKey, new List<DataRow>());
                        }
                        appRecord[flagKey].Add(apply);
                    }

                    // applyMainId, UserSysId and hospitalId are taken from the first row only. An
                    // empty table throws here.
                    string applyMianId = data.Rows[0]["applyMainId"].ToString();
                    string userSysId = data.Rows[0]["UserSysId"].ToString();
                    string hosDeptId = data.Rows[0]["hospitalId"].ToString();

                    bool isSuccess = true;
                    List<decimal> singleIds = new List<decimal>();
                    #endregion

                    // A bare context is created only when none exists. Its hospital, department
                    // and user are overwritten for each department pair below.
                    if (hisDataObj == null)
                    {
                        hisDataObj = new HISDataObj(DateTime.Now);
                    }
                    int OutClassId = 2;//药品出库类型
                    DepartmentType transferDepType = DepartmentType.Drugstore;

                    DataTable tableBill = new DataTable();
                    tableBill.Columns.Add("outStockNum");
                    tableBill.Columns.Add("applyMainId");
                    #region "批量保存"
                    foreach (string key in appRecord.Keys)
                    {
                        string inDeptId = key.Split(',')[0];//入库科室
                        string outDeptId = key.Split(',')[1];//出库科室
                        #region "科室判断"
                        ZYHISDAL.COMM.IDepartmentDAL depDAL = ClassBuilder.GetInstance().GetClass<ZYHISDAL.COMM.IDepartmentDAL>();
                        Department inDep = depDAL.SelectDepartmentById(inDeptId, false);
                        Department outDep = depDAL.SelectDepartmentById(outDeptId, false);
                        // Both departments must exist and have DeptClassId 5. The first failing
                        // check stops the loop with isSuccess false, and bills saved for earlier
                        // pairs are deleted in the rollback section.
                        if (inDep == null)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "入库库科室ID" + inDeptId + "不存在，请手动创建！";
                            isSuccess = false;
                            break;
                        }
                        if (outDep == null)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "传入参数有误，出库科室ID" + outDeptId + "不存在！";
                            isSuccess = false;
                            break;
                        }
                        if (outDep.DeptClassId != 5)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "传入参数有误，出库科室" + outDeptId + "不是药库！";
                            isSuccess = false;
                            break;
                        }
                        if (inDep.DeptClassId != 5)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "传入参数有误，入库科室" + inDeptId + "不是药库！";
                            isSuccess = false;
                            break;
                        }
                        #endregion

                        // The context takes the inbound department's hospital but uses the
                        // outbound department as its DeptId.
                        hisDataObj.HospitalId = inDep.HospitalId;
                        hisDataObj.DeptId = outDeptId;
                        hisDataObj.UserSysId = userSysId;
                        ParamStockRemvoalBillSave bill = new ParamStockRemvoalBillSave()
                        {
                            DeptIn = inDeptId,
                            DeptOut = outDeptId,
                            OutClassId =OutClassId, //药品出库类型
                            Mark = "",//备注
                            IsRefund = false,
                            RecipientId = userSysId,
                            Details = new List<ParamStockRemvoalDetail>(),
                            IsEmergent = false,
                            CreateBillOperator = userSysId
                        };

                        string applyDetailIds = "";
                        for (int i = 0; i < appRecord[key].Count; i++)
                        {
                            DataRow dr = appRecord[key][i];

                            // applyDetailIds is collected only for the error message. Every group
                            // has at least one row, so the trailing comma removed below always
                            // exists.
                            applyDetailIds += dr["applyDetailId"]?.ToString()+",";
                            //仅仅只做药品处理
                            ParamStockRemvoalDetail detail = new ParamStockRemvoalDetail()
                            {
                                DetailMemo = "",//申请出库 - 药品出库明细备注
                                DrugSpecId = 0,//申请出库 - 药品规格ID
                                Quantity = Convert.ToDecimal(dr["drugNum"]), //申请出库 - 药品出库数量
                                StockId = Convert.ToDecimal(dr["drugStockId"])     //申请出库 - 系统药品库存ID
                            };
                            // Only the stock id and the quantity say what is moved. DrugSpecId is
                            // left at 0.
                            bill.Details.Add(detail);
                        }
                        FaceStockRemoval stockRemoval = new FaceStockRemoval(hisDataObj);
                        var deal = stockRemoval.SaveOutStorgeBillReMainId(bill, transferDepType, OutClassId);
                        // Success is recognized by 保存成功 in the reply, and the new bill id is the
                        // text after the first "|". For example, a reply of 保存成功|1234 gives 1234.
                        if (!deal.Contains("保存成功"))
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "单据新建保存失败！" + deal+"，applyDetailId："+applyDetailIds.Substring(0,applyDetailIds.Length-1);
                            isSuccess = false;
                            break;
                        }
                        decimal mainId = Convert.ToDecimal(deal.Split('|')[1]);
                        singleIds.Add(mainId);
                    }
                    #endregion

                    if (isSuccess)
                    {
                        // All tallies share tran, so they are committed or rolled back together.
                        ITransfer tran = new Transfer();
                        FaceStockRemoval faceStockRemoval = new FaceStockRemoval(hisDataObj);
                        for (int i = 0; i < singleIds.Count; i++)
                        {
                            decimal outBillId = singleIds[i];
                            // A non-empty return from TallyBill2 means that bill's tally failed,
                            // which stops the loop.
                            var ss = faceStockRemoval.TallyBill2(outBillId, transferDepType, OutClassId, tran, null);

                            if (!string.IsNullOrEmpty(ss))
                            {
                                ReObj.IsSuc = false;
                                ReObj.ErrMsg = "单据记账失败！" + ss;
                                isSuccess = false;
                                break;
                            }
                            IOutStorageDAL outStorageDAL = ClassBuilder.GetInstance().GetClass<IOutStorageDAL>();
                            var outBill = outStorageDAL.SelectOutStorageMain(outBillId);
                            // Each tallied bill adds its OutStorageCode and the shared applyMainId
                            // to the reply table.
                            tableBill.Rows.Add(new[] { outBill.OutStorageCode, applyMianId });
                        }
                        try
                        {
                            // ExecuteAll runs only when every tally succeeded. Otherwise, or when
                            // the commit returns false, the pending tallies are rolled back.
                            if (isSuccess && tran.ExecuteAll())
                            {
                                ReObj.IsSuc = true;
                            }
                            else
                            {
                                ReObj.IsSuc = false;
                                ReObj.ErrMsg = "单据记账时，提交事务返回失败！";
                                tran.RollbackTran();
                            }
                        }
                        catch (Exception e)
                        {
                            isSuccess = false;
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "单据记账时，提交事务返回异常！" + e.Message;
                            tran.RollbackTran();
                        }
                    }

                    #region "单据回滚"
                    // On any failure, each bill saved in the loop above is deleted again. Bills
                    // that cannot be deleted are appended to ErrMsg, and the method returns
                    // without notifying the platform.
                    if (!isSuccess)
                    {
                        FaceStockRemoval faceStockRemoval = new FaceStockRemoval(hisDataObj);

                        string deleteFailMsg = "";
                        for (int i = 0; i < singleIds.Count; i++)
                        {
                            decimal singleId = singleIds[i];
                            var delete = faceStockRemoval.DeleteOutBill(singleId, transferDepType, OutClassId);
                            if (!delete.Contains("删除成功"))
                            {
                                deleteFailMsg += "新建单据ID:" + singleId.ToString() + " 删除失败！";
                            }
                        }
                        ReObj.ErrMsg += "，" + deleteFailMsg;
                        return;
                    }
                    #endregion

                    // 2.2发送记账状态  
                    String config = ConfigDrug.GetConfigValueForValue
                              ("MedicalCommunity", "McuOrgCode");
                    String mcuServerIp = ConfigDrug.GetConfigValueForValue("MedicalCommunity", "McuServerIp");

                    //供应机构表示：
                    //SYS_IDENT_ID: 'orgCode',    //供应机构代码，由院区提供
                    //ORG_ID: hospitalId,  //医疗机构ID，由院区传入
                    //USER_ID: operatorId,    // 院区操作员id，由院区传入


                    WebServiceForCenterVsLocal webService = new WebServiceForCenterVsLocal(hisDataObj);
                    // The JSON body is built by string concatenation, and each value goes in
                    // verbatim between quotes. hospitalId comes from the first posted row, while
                    // ORG_ID and USER_ID come from the context as last set.
                    String param =
                                "{\"module\": \"updateAppPlanData\", \"type\":\"update\"," +
                                   "\"SYS_IDENT_ID\":\"" + config
                                + "\", \"ORG_ID\":\"" + hisDataObj.HospitalId
                                + "\", \"hospitalId\":\"" + hosDeptId
                                + "\", \"USER_ID\":\"" + hisDataObj.UserSysId
                                + "\", \"params\":{\"applyMainId\":\"" + applyMianId
                                + "\"},\"listData\" :[] }";
                        String result = webService.doHttpPost(mcuServerIp, param);
                        McuOutParam2 tempOut =
                       JsonConvert.DeserializeObject<McuOutParam2>(result);
                        // A missing or unsuccessful reply fails the call, although the bills have
                        // already been tallied and committed at this point.
                        if (tempOut == null || !tempOut.success)
                        {
                            ReObj.IsSuc = false;
                            ReObj.ErrMsg = "记账后调用updateAppPlanData，返回失败！" +
                            (tempOut == null ? "返回参数为空" : tempOut.errMsg);
                        return;
                        
                        }
                    // Success returns the table of bill codes, one row per tallied bill.
                    ReObj.IsSuc = true;
                    ReObj.Result = tableBill;
                }
                catch (Exception E)
                {
                    ReObj.IsSuc = false;
                    ReObj.ErrMsg = E.Message;
                    ZYHISDAL.ErrorLog.AddErrorLog("", InParam, E, "RequestOutStock");
                }
            }
        }

        //根据USFRID获取登录操作员
        private void GetDataObj(string UserSysId)
        {
            // One-time, lazy setup: once hisDataObj exists, the id argument is ignored, so later
            // calls with another operator keep the first context. When nothing exists yet, an
            // empty id throws.
            if (hisDataObj == null)
            {
                if (string.IsNullOrEmpty(UserSysId))
                {
                    throw new Exception("当前操作员不合法！");
                }
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                hisDataObj.UserSysId = UserSysId;
                ISystemUserBL systemUserBLL = new SystemUserBL(hisDataObj);
                SystemUser hisUser = systemUserBLL.GetSystemUserById(hisDataObj.UserSysId);
                // The operator must exist in the user table. Department and hospital are copied
                // from that user's record.
                if (hisUser != null)
                {
                    hisDataObj.DeptId = hisUser.DeptId;
                    hisDataObj.HospitalId = hisUser.HospitalId;
                    hisDataObj.WorkStationId = -1;
                }
                else
                {
                    throw new Exception("当前操作员不合法！");
                }
            }
        }
        #endregion
    }
}
