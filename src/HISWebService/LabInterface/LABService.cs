/*
 * Exposes order, charge, refund, registration and query operations as string-returning service
 * methods. Most create a LabBll, start the reply with an XML declaration, pick one LabBll call by
 * BusiCode, append its result and return the text, so an unmatched code returns only the
 * declaration. Several also write logs: a FaceEvent interface-call record built with the
 * hisDataObj held by the instance, or paired WebserviceLog entries gated on a BusinessCode read
 * from InValue. A few methods do the work here: refund posting in one transfer, charge-class
 * listing, prescription cancelling and copying, appointment registration, and JSON queries.
 * Methods that replace hisDataObj change the context later calls on the same instance use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;

using System.Xml.Linq;
using ZYHISDAL.COMM;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYHISModel.Charge;
using ZYHISModel.Event;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace HISWebService.LabInterface
{
    /// <summary>
    /// Holds no fields of its own; the hisDataObj and transfer it uses come from AbstractBLL.
    /// ExecRefundRecord, LABOutOrdersCopy and LABOutOrdersCopyNew assign hisDataObj, and
    /// AppointmentClinicAddRegisters assigns it only when it is null, so FaceEvent logs written
    /// later on the same instance use whatever context those calls left behind.
    /// </summary>
    public class LABService : ZYHISBLLComm.AbstractBLL, ILABService
    {
        #region  测试用方法

        /// <summary>
        /// A no-op with no side effects and no result; it touches neither LabBll nor any log.
        /// </summary>
        public void DoWork()
        {
            return;
        }

        #endregion

        #region  *************住院保存门诊西药处方服务接口*******************

        /// <summary>
        /// 保存住院医生医嘱西药处方接口
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="OrderDocId"></param>
        /// <param name="OrderDeptId"></param>
        /// <param name="OrderStatus"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABInOrders(string BusiCode, decimal PatInHosId, string OrderDocId, string OrderDeptId, int OrderStatus, string InValue)
        {
            // 传入日志
            string SyncInValue = "";
            // Builds the logged copy of the call. The four parameters are concatenated into a data
            // element without escaping, so an OrderDocId or OrderDeptId containing '<' or '&'
            // makes LoadXml throw, and the call ends before any business work or logging.
            string InValueTemp = "<data><PatInHosId>" + PatInHosId.ToString() + "</PatInHosId><OrderDocId>" + OrderDocId + "</OrderDocId><OrderDeptId>" + OrderDeptId + "</OrderDeptId><OrderStatus>" + OrderStatus.ToString() + "</OrderStatus></data>";
            XmlDocument InDataTemp = new XmlDocument();
            // Reparsing gives the compact markup of the same element. Example: PatInHosId 12,
            // OrderDocId "d1", OrderDeptId "k2", OrderStatus 0 give data with PatInHosId 12,
            // OrderDocId d1, OrderDeptId k2 and OrderStatus 0 as child elements.
            InDataTemp.LoadXml(InValueTemp);
            SyncInValue += InDataTemp.OuterXml;
            // A null or empty InValue adds nothing to the log. Any other InValue must be
            // well-formed XML, or LoadXml throws and the call ends before dispatch, with nothing
            // logged.
            if (!string.IsNullOrEmpty(InValue))
            {
                XmlDocument xmlValue = new XmlDocument();
                // With the resolver set to null, the parser fetches no external DTDs or entities
                // named in the caller's XML.
                xmlValue.XmlResolver = null;
                xmlValue.LoadXml(InValue);
                // The document's last child is the root element when nothing follows it, so the
                // log gets the caller's root element appended after the data block, with any XML
                // declaration left out.
                SyncInValue += xmlValue.LastChild.OuterXml;
            }

            // LabBll does the business work; this method only routes the call, logs it and adds
            // the declaration prefix.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            // The LabBll result is appended as it is, so the combined text parses as XML only if
            // that result carries no declaration of its own.
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            //开始业务
            string SyncOutValue = "";
            // BusiCode picks one of eight LabBll routines, all taking the same five arguments. A
            // code outside "1" to "8" matches no case: the reply is the bare declaration and the
            // log records an empty output.
            switch (BusiCode)
            {
                case "1"://医生文本处方
                    SyncOutValue = labBll.LabInDocOrders(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "2"://医生文本处方（执行打价）
                    SyncOutValue = labBll.LabInOrderForCharge(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "3"://医生文本处方（执行发药）
                    SyncOutValue = labBll.DrugInDocOrder(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "4":////医生成组医嘱
                    SyncOutValue = labBll.LabInDocOrdersForGroup(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "5"://医生成组医嘱（执行发药）
                    SyncOutValue = labBll.DrugInDocOrderForGroup(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "6"://医嘱执行发药
                    SyncOutValue = labBll.LabInOrderForDrug(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "7"://医生成组医嘱（执行打价）
                    SyncOutValue = labBll.LabInOrdersForCharge(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "8"://医嘱执行发药老
                    SyncOutValue = labBll.LabInOrderForDrug_(PatInHosId, OrderDocId, OrderDeptId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
            }

            //插入接口调用日志
            ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
            // The call log stores the method name, the code, the combined input markup and the raw
            // LabBll result without the declaration. It is written for every BusiCode, matched or
            // not, using the hisDataObj the instance holds at this moment.
            faceEvent.InsertHisInterfaceCallLog("LABInOrders", BusiCode, SyncInValue, SyncOutValue);

            // Nothing in this method catches exceptions. If LabBll throws, the exception reaches
            // the caller and no call log is written.
            return strOut.ToString();
        }


        /// <summary>
        /// 签收接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="orderType"></param>
        /// <param name="OrderMainIdStr"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABInOrdersSign(string BusiCode, int orderType, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue)
        {
            // Two modes: "1" signs the orders listed in OrderMainIdStr, and "2" signs all of the
            // patient's orders of orderType. Each mode ignores the other's identifier argument,
            // and neither writes a log.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // An unmatched code returns only the declaration. No FaceEvent or WebserviceLog entry
            // is written, unlike LABInOrders.
            switch (BusiCode)
            {
                case "1"://签收指定医嘱
                    strOut.Append(labBll.LABInOrdersSign(OrderMainIdStr, UserSysId, PatInHosId, InValue));
                    break;
                case "2":
                    strOut.Append(labBll.LABInOrdersSignAll(orderType, UserSysId, PatInHosId, InValue));//签收病人所有医嘱
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 删除接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OrderMainIdStr"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="IsUpdateOrderStatus">是否更新医嘱状态为作废。1：是；0：否</param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABInOrdersDel(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string IsUpdateOrderStatus, string UserSysId, string InValue)
        {
            // Only code "1" does work. IsUpdateOrderStatus is passed through as the text "1" or
            // "0" described above and is not checked or parsed here.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LABInOrdersDel(OrderMainIdStr, PatInHosId, IsUpdateOrderStatus, UserSysId, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 医嘱停止确认接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OrderMainIdStr"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABInOrdersStop(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue)
        {
            // Only code "1" is routed. The order id string and InValue reach the LabBll stop
            // routine unchanged, so their format is whatever that routine reads.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LABInOrdersStop(OrderMainIdStr, PatInHosId, UserSysId, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 取消医嘱停止申请
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OrderMainIdStr"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABInOrdersCancelStop(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue)
        {
            // Code "1" reaches the cancel-stop routine with the same argument order as
            // LABInOrdersStop. Any other code yields just the declaration.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LABInOrdersCancelStop(OrderMainIdStr, PatInHosId, UserSysId, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 复制医嘱
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OrderMainIdStr"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABInOrdersCopy(string BusiCode, string OrderMainIdStr, decimal PatInHosId, string UserSysId, string InValue)
        {
            // Code "1" forwards the order ids, patient, user and InValue to LabBll's copy routine.
            // The reply is only its text behind the declaration.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LABInOrdersCopy(OrderMainIdStr, PatInHosId, UserSysId, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 粘贴医嘱
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="oldPatInHosId"></param>
        /// <param name="patInHosId"></param>
        /// <param name="targetOrderType"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABInOrdersPaste(string BusiCode, string OrderMainIdStr, string UserSysId, decimal oldPatInHosId, decimal patInHosId, string targetOrderType, string InValue)
        {
            // Code "1" passes both patient ids and the target order type to LabBll unchanged, in
            // the order OrderMainIdStr, UserSysId, oldPatInHosId, patInHosId, targetOrderType. The
            // order type stays text.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LABInOrdersPaste(OrderMainIdStr, UserSysId, oldPatInHosId, patInHosId, targetOrderType, InValue));
                    break;
            }
            return strOut.ToString();
        }
        #endregion

        #region ********医技门诊开诊疗医嘱*********************

        /// <summary>
        /// 召回接口使用的门诊开医嘱服务接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OutPatId"></param>
        /// <param name="CardId"></param>
        /// <param name="RegisterId"></param>
        /// <param name="OrderDocId"></param>
        /// <param name="OrderStatus"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABOutOrdersForCybenix(string BusiCode, string OutPatId, string CardId, string RegisterId, string OrderDocId, string OrderStatus, string InValue)
        {
            // Parses the string arguments with the current culture and forwards them to
            // LABOutOrders. A non-numeric id or status throws FormatException, and a null one
            // ArgumentNullException, before any logging happens.
            return LABOutOrders(BusiCode, decimal.Parse(OutPatId), decimal.Parse(CardId), decimal.Parse(RegisterId), OrderDocId, int.Parse(OrderStatus), InValue);
        }

        /// <summary>
        /// 门诊开医嘱服务接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OutPatId"></param>
        /// <param name="CardId"></param>
        /// <param name="RegisterId"></param>
        /// <param name="OrderDocId"></param>
        /// <param name="OrderStatus"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABOutOrders(string BusiCode, decimal OutPatId, decimal CardId, decimal RegisterId, string OrderDocId, int OrderStatus, string InValue)
        {
            // 传入日志
            string SyncInValue = "";
            // Uses the same log-building scheme as LABInOrders with the outpatient identifiers.
            // OrderDocId.ToString() throws NullReferenceException when OrderDocId is null, and
            // markup characters in it make LoadXml throw, so either ends the call here.
            string InValueTemp = "<data><OutPatId>" + OutPatId.ToString() + "</OutPatId><CardId>" + CardId.ToString() + "</CardId><RegisterId>" + RegisterId.ToString() + "</RegisterId><OrderDocId>" + OrderDocId.ToString() + "</OrderDocId><OrderStatus>" + OrderStatus.ToString() + "</OrderStatus></data>";
            XmlDocument InDataTemp = new XmlDocument();
            InDataTemp.LoadXml(InValueTemp);
            SyncInValue += InDataTemp.OuterXml;
            // InValue is optional. When given it must parse, and its root element is appended to
            // the logged input.
            if (!string.IsNullOrEmpty(InValue))
            {
                XmlDocument xmlValue = new XmlDocument();
                xmlValue.XmlResolver = null;
                xmlValue.LoadXml(InValue);
                SyncInValue += xmlValue.LastChild.OuterXml;
            }
            // This block only records diagnostics. Any failure in it, such as a missing
            // registration, is written to the error log and swallowed, so the order call below
            // still runs.
            try
            {
                ZYHISDAL.Out.IRegisterDAL _registerDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.Out.IRegisterDAL>();
                // Looks up the registration by RegisterId so the serialized record can be logged
                // next to the raw parameters.
                ZYHISModel.RegisterInfo registerInfo = _registerDAL.SelectRegister(RegisterId);
                IBankHisFactoryInterFace ObjFac = new BankHisFactoryInterFace();
                // The entry joins every parameter into one line and serializes registerInfo with
                // Json.NET; a null registerInfo serializes as the text null and does not fail.
                ObjFac.AddBanServiceLog("BusiCode:" + BusiCode + ", OutPatId:" + OutPatId.ToString() + ", CardId:" + CardId.ToString() + ", RegisterId:" + RegisterId.ToString() + ", OrderDocId:" + OrderDocId + ", OrderStatus:" + OrderStatus.ToString() + ",InValue:" + InValue, "RegisterInfo" + Newtonsoft.Json.JsonConvert.SerializeObject(registerInfo), "", "LABOutOrders", "入参");
            }
            catch (Exception ex)
            {
                // Failures in the diagnostic block are logged under this method's name and do not
                // stop the order flow.
                ZYHISDAL.ErrorLog.AddErrorLog("4695", ex, "LABOutOrders");
            }
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            //开始业务
             string SyncOutValue = "";
            // Seven outpatient routines share one argument list. A code outside "1" to "7" leaves
            // SyncOutValue empty, and the reply is the bare declaration.
            switch (BusiCode)
            {
                case "1"://医技医生文本处方_门诊
                    SyncOutValue = labBll.LabOutOrderForOrderDict(OutPatId, CardId, RegisterId, OrderDocId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "2"://医技医生文本处方_门诊（执行扣费）
                    SyncOutValue = labBll.LabOutOrderForChargeDict(OutPatId, CardId, RegisterId, OrderDocId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "3"://医技医生文本处方_门诊（执行发药）
                    SyncOutValue = labBll.LabOutOrderForDrug(OutPatId, CardId, RegisterId, OrderDocId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "4"://医技医生成组医嘱_门诊
                    SyncOutValue = labBll.LabOutOrderForDrugOrder(OutPatId, CardId, RegisterId, OrderDocId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "5"://医技医生成组医嘱_门诊（执行发药+新加入囊号）
                    SyncOutValue = labBll.LabOutOrderForOrderDictGroup(OutPatId, CardId, RegisterId, OrderDocId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "6"://医技医生成组医嘱_门诊（执行发药+新加入囊号）ZYUI
                    SyncOutValue = labBll.LabOutOrderForOrderDictNew(OutPatId, CardId, RegisterId, OrderDocId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "7"://医技医生成组医嘱_门诊（执行发药+新加入囊号）ZYUI
                    SyncOutValue = labBll.LabOutOrderForOrderDictGroupNew(OutPatId, CardId, RegisterId, OrderDocId, OrderStatus, InValue);
                    strOut.Append(SyncOutValue);
                    break;
            }
            //插入接口调用日志
            ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
            // The call log is keyed "LABOutOrders" and is written even when no case matched. It is
            // skipped if LabBll throws, because nothing here catches.
            faceEvent.InsertHisInterfaceCallLog("LABOutOrders", BusiCode, SyncInValue, SyncOutValue);
            return strOut.ToString();
        }
        #endregion

        #region ************医生确认*********************************
        /// <summary>
        /// 文本处方门诊保存接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <returns></returns>
        public string LABOutSaveDiagnose(string BusiCode, string DocSysId, decimal OutPatId, decimal RegisterId, decimal DocRegisterId, string InValue)
        {
            // Code "1" saves the diagnosis for the doctor, patient, registration and
            // doctor-registration ids. No log is written, and other codes return the declaration
            // only.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1"://医生文本处方
                    strOut.Append(labBll.OutSaveDiagnose(DocSysId, OutPatId, RegisterId, DocRegisterId, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 签收接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="UserSysId"></param>
        /// <param name="OutPatId"></param>
        /// <param name="PresCode"></param>
        /// <param name="PrescriptionType"></param>
        /// <returns></returns>
        public string LABOutOrdersSign(string BusiCode, string UserSysId, decimal OutPatId, string PresCode, string PrescriptionType, string InValue)
        {
            // Signing is keyed by PresCode and PrescriptionType, not by order ids. Only code "1"
            // is routed, and no log is written.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1"://医生文本处方
                    strOut.Append(labBll.LABOutOrdersSign(UserSysId, OutPatId, PresCode, PrescriptionType, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 作废指定处方的所有医嘱
        /// </summary>
        /// <param name="UserSysId"></param>
        /// <param name="OutPatId"></param>
        /// <param name="PresCodeOrOrderIdList"></param>
        /// <returns></returns>
        public string LABOutOrdersCancel(string BusiCode, string UserSysId, decimal OutPatId, string PresCodeOrOrderIdList, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // PresCodeOrOrderIdList means order ids for code "1" and prescription codes for code
            // "2", so the caller must send the code that matches the list. Nothing here checks
            // which one it holds.
            switch (BusiCode)
            {
                case "1"://根据一组医嘱来作废医嘱
                    strOut.Append(labBll.LABOutOrdersCancel(UserSysId, OutPatId, PresCodeOrOrderIdList, InValue));
                    break;
                case "2":////根据一组处方来作废医嘱
                    strOut.Append(labBll.LABOutPrescriptionCancel(UserSysId, OutPatId, PresCodeOrOrderIdList, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 作废门诊检验检查医嘱
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="UserSysId"></param>
        /// <param name="OutPatId"></param>
        /// <param name="OutCardId"></param>
        /// <param name="MainOrderIdList">此参数主要是检验申请单编号。</param>
        /// <returns></returns>
        public string LABOutOrdersDel(string BusiCode, string UserSysId, decimal OutPatId, decimal OutCardId, string MainOrderIdList)
        {
            // Unlike its neighbours, this method takes no InValue. Code "1" forwards
            // MainOrderIdList, which the parameter note describes as lab request numbers, together
            // with the patient and card.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LABOutOrdersDel(UserSysId, OutPatId, OutCardId, MainOrderIdList));
                    break;
            }
            return strOut.ToString();
        }
        #endregion

        #region **********处方据吐接口*******

        /// <summary>
        /// 更新病人处方信息状态
        /// </summary>
        /// <param name="PresCode"></param>
        /// <returns></returns>
        public string LABUpdateOutPresInfoStatus(string PresCode, int NewStatus)
        {
            // There is no BusiCode here. Every call sets the prescription to NewStatus through
            // LabBll and returns the declaration plus LabBll's reply.
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            strOut.Append(labBll.LABUpdateOutPresInfoStatus(PresCode, NewStatus));
            return strOut.ToString();
        }
        #endregion

        #region  ***********住院执行计费***************

        /// <summary>
        /// 住院计费的撤消服务接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="InOrderIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string ZYRevocationBilling(string BusiCode, decimal PatInHosId, string InOrderIdStr, string UserSysId)
        {
            // 传入日志
            string SyncInValue = "";
            // webserviceLog stays null unless a BusinessCode was found. The second log block below
            // reuses the same object, so both blocks test the same condition and must keep doing
            // so.
            WebserviceLog webserviceLog = null;
            try
            {
                // The BusinessCode lookup runs against a newly created document. Any exception,
                // including a node that is not there, is caught and leaves SyncInValue empty.
                XmlDocument xmlDataIn = new XmlDocument();
                SyncInValue = xmlDataIn.SelectSingleNode("/data/BusinessCode").InnerText;

            }
            catch (Exception)
            {
                SyncInValue = "";
            }
            // When a code is present, the parameters are logged before the work as EventType 1,
            // joined by '#'. Example: BusiCode "1", PatInHosId 5, InOrderIdStr "7,8" and UserSysId
            // "u9" give "1#5#7,8#u9".
            if (SyncInValue != "")
            {
                webserviceLog = new WebserviceLog();
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 1;
                webserviceLog.InterfaceParam = BusiCode + "#" + PatInHosId.ToString() + "#" + InOrderIdStr + "#" + UserSysId;
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Only code "1" revokes, through LabRevocationOutCharge with the patient, order ids
            // and user. No FaceEvent call log is written by this method.
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LabRevocationOutCharge(PatInHosId, InOrderIdStr, UserSysId));
                    break;
            }
            // The same log object is written again as EventType 2. This time it carries the full
            // reply, declaration included, in place of the parameters.
            if (SyncInValue != "")
            {
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 2;
                webserviceLog.InterfaceParam = strOut.ToString();
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            return strOut.ToString();
        }

        /// <summary>
        /// 执行住院打价服务接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="InOrderIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABInCharge(string BusiCode, decimal PatInHosId, string InOrderIdStr, string UserSysId, string InValue)
        {
            // 传入日志
            string SyncInValue2 = "";
            // Two logs use different inputs. SyncInValue collects the parameters plus InValue's
            // root for the FaceEvent call log, and SyncInValue2 holds the BusinessCode that gates
            // the WebserviceLog pair.
            XmlDocument xmlDataIn = new XmlDocument();
            xmlDataIn.XmlResolver = null;
            XmlDocument InDataTemp = new XmlDocument();
            string SyncInValue = "";
            // Parameters are concatenated without escaping, so markup characters in InOrderIdStr
            // or UserSysId make LoadXml throw. A null InOrderIdStr or UserSysId throws on ToString
            // even earlier.
            string InValueTemp = "<data><PatInHosId>" + PatInHosId.ToString() + "</PatInHosId><InOrderIdStr>" + InOrderIdStr.ToString() + "</InOrderIdStr><UserSysId>" + UserSysId.ToString() + "</UserSysId></data>";
            InDataTemp.LoadXml(InValueTemp);
            SyncInValue += InDataTemp.OuterXml;
            WebserviceLog webserviceLog = null;
            try
            {
                // When InValue is empty the document stays empty, the BusinessCode lookup below
                // throws inside this try, and InValue's root is not added to SyncInValue.
                if (!string.IsNullOrEmpty(InValue))
                {
                    xmlDataIn.LoadXml(InValue);

                }
                // The node must be BusinessCode under a root named data. If it is missing, the
                // exception also skips the next line, so InValue's markup is left out of the call
                // log.
                SyncInValue2 = xmlDataIn.SelectSingleNode("/data/BusinessCode").InnerText;
                SyncInValue += xmlDataIn.LastChild.OuterXml;
            }
            catch (Exception)
            {
                SyncInValue2 = "";
            }
            // This is the pre-call entry, EventType 1, with InValue as the fifth '#'-joined field
            // after BusiCode, PatInHosId, InOrderIdStr and UserSysId.
            if (SyncInValue2 != "")
            {
                webserviceLog = new WebserviceLog();
                webserviceLog.BusinessCode = SyncInValue2;
                webserviceLog.EventType = 1;
                webserviceLog.InterfaceParam = BusiCode + "#" + PatInHosId.ToString() + "#" + InOrderIdStr + "#" + UserSysId + "#" + InValue;
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            //开始业务
            string SyncOutValue = "";
            // Code "1" executes the charge through LabInOrdersExe. Any other code returns the
            // declaration and logs an empty output.
            switch (BusiCode)
            {
                case "1":
                    SyncOutValue = labBll.LabInOrdersExe(PatInHosId, InOrderIdStr, UserSysId, InValue);
                    strOut.Append(SyncOutValue);
                    break;
            }
            // This is the post-call entry, EventType 2, holding the full reply text.
            if (SyncInValue2 != "")
            {
                webserviceLog.BusinessCode = SyncInValue2;
                webserviceLog.EventType = 2;
                webserviceLog.InterfaceParam = strOut.ToString();
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }
            //插入接口调用日志
            ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
            // The FaceEvent call log is written on every completed call, whether or not the
            // BusinessCode gate above opened.
            faceEvent.InsertHisInterfaceCallLog("LABInCharge", BusiCode, SyncInValue, SyncOutValue);

            return strOut.ToString();
        }

        /// <summary>
        /// 批量执行打价
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="PatInHosIdAndInOrderIdStrXML"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABBatchInCharge(string BusiCode, string PatInHosIdAndInOrderIdStrXML, string UserSysId, string InValue)
        {
            // 传入日志
            string SyncInValue = "";
            // Follows LABInCharge's gated WebserviceLog scheme but writes no FaceEvent call log.
            WebserviceLog webserviceLog = null;
            try
            {
                XmlDocument xmlDataIn = new XmlDocument();
                xmlDataIn.XmlResolver = null;
                // An empty InValue leaves the document empty, so the lookup below throws,
                // SyncInValue stays empty and no WebserviceLog is written.
                if (!string.IsNullOrEmpty(InValue))
                {
                    xmlDataIn.LoadXml(InValue);

                }
                SyncInValue = xmlDataIn.SelectSingleNode("/data/BusinessCode").InnerText;
            }
            catch (Exception)
            {
                SyncInValue = "";
            }
            if (SyncInValue != "")
            {
                webserviceLog = new WebserviceLog();
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 1;
                // The empty third field is written as a space. Example: BusiCode "1", XML text X,
                // user "u9" and InValue V give "1#X# #u9#V".
                webserviceLog.InterfaceParam = BusiCode + "#" + PatInHosIdAndInOrderIdStrXML + "# #" + UserSysId + "#" + InValue;
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" passes the batch XML unchanged to LabBatchInOrdersExe; its expected shape
            // is the sample in the comment below.
            switch (BusiCode)
            {
                case "1":
                    //数据格式：<Root><Data PatInHosIdStr = "1222,123455" InOrderIdStr = "1234,123211,33452,12355"></Data></Root>
                    strOut.Append(labBll.LabBatchInOrdersExe(PatInHosIdAndInOrderIdStrXML, UserSysId, InValue));
                    break;
            }
            // The post-call EventType 2 entry holds the full reply. The check mirrors the one that
            // created webserviceLog, so the object is never null here.
            if (SyncInValue != "")
            {
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 2;
                webserviceLog.InterfaceParam = strOut.ToString();
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            return strOut.ToString();
        }
        #endregion

        #region  ***********门诊执行计费***************

        /// <summary>
        /// 门诊计费的撤消服务接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InvoiceDetailIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string MZRevocationBilling(string BusiCode, string InvoiceDetailIdStr, decimal outPatId, string UserSysId)
        {
            // 传入日志
            string SyncInValue = "";
            // Uses the same gated logging as ZYRevocationBilling; here there is no InValue to read
            // a BusinessCode from.
            WebserviceLog webserviceLog = null;
            try
            {
                XmlDocument xmlDataIn = new XmlDocument();
                SyncInValue = xmlDataIn.SelectSingleNode("/data/BusinessCode").InnerText;
            }
            catch (Exception)
            {
                SyncInValue = "";
            }
            if (SyncInValue != "")
            {
                webserviceLog = new WebserviceLog();
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 1;
                // The entry is BusiCode#InvoiceDetailIdStr#UserSysId. outPatId is not part of it,
                // even though it is passed to LabBll.
                webserviceLog.InterfaceParam = BusiCode + "#" + InvoiceDetailIdStr + "#" + UserSysId;
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" calls LabOutpatBilling with false as its last argument.
            // MZRevocationBilingNew follows the same path but lets the caller supply that flag.
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LabOutpatBilling(InvoiceDetailIdStr, outPatId, UserSysId,false));
                    break;
            }

            if (SyncInValue != "")
            {
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 2;
                webserviceLog.InterfaceParam = strOut.ToString();
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            return strOut.ToString();
        }

        /// <summary>
        /// Same as MZRevocationBilling except that flagOnlyChangeStatus reaches LabOutpatBilling in
        /// place of a fixed false. Logging, routing and reply shape are the same.
        /// </summary>
        public string MZRevocationBilingNew(string BusiCode, string InvoiceDetailIdStr, decimal outPatId, string UserSysId,
            bool flagOnlyChangeStatus)
        {
            // 传入日志
            string SyncInValue = "";
            WebserviceLog webserviceLog = null;
            try
            {
                XmlDocument xmlDataIn = new XmlDocument();
                SyncInValue = xmlDataIn.SelectSingleNode("/data/BusinessCode").InnerText;
            }
            catch (Exception)
            {
                SyncInValue = "";
            }
            if (SyncInValue != "")
            {
                webserviceLog = new WebserviceLog();
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 1;
                webserviceLog.InterfaceParam = BusiCode + "#" + InvoiceDetailIdStr + "#" + UserSysId;
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.LabOutpatBilling(InvoiceDetailIdStr, outPatId, UserSysId, flagOnlyChangeStatus));
                    break;
            }

            if (SyncInValue != "")
            {
                webserviceLog.BusinessCode = SyncInValue;
                webserviceLog.EventType = 2;
                webserviceLog.InterfaceParam = strOut.ToString();
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            return strOut.ToString();
        }

        /// <summary>
        /// 执行门诊扣费
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InvoiceDetailIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string LABOutCharge(string BusiCode, string InvoiceDetailIdStr, string UserSysId, string InValue)
        {
            // 传入日志
            string SyncInValue = "";
            // SyncInValue2 receives the BusinessCode that gates the WebserviceLog pair, and
            // SyncInValue feeds the FaceEvent call log.
            string SyncInValue2 = "";
            // Parameters are concatenated without escaping, so markup characters in either
            // argument make LoadXml throw before anything is logged or charged.
            string InValueTemp = "<data><InvoiceDetailIdStr>" + InvoiceDetailIdStr + "</InvoiceDetailIdStr><UserSysId>" + UserSysId + "</UserSysId></data>";
            XmlDocument InDataTemp = new XmlDocument();
            InDataTemp.LoadXml(InValueTemp);
            SyncInValue += InDataTemp.OuterXml;
            WebserviceLog webserviceLog = null;
            try
            {
                XmlDocument xmlDataIn = new XmlDocument();
                xmlDataIn.XmlResolver = null;
                if (!string.IsNullOrEmpty(InValue))
                {
                    xmlDataIn.LoadXml(InValue);

                }
                // A missing BusinessCode node throws here, and the catch skips the next assignment
                // as well.
                SyncInValue2 = xmlDataIn.SelectSingleNode("/data/BusinessCode").InnerText;
                SyncInValue = xmlDataIn.LastChild.OuterXml;
            }
            catch (Exception)
            {
                SyncInValue2 = "";
            }
            if (SyncInValue2 != "")
            {
                webserviceLog = new WebserviceLog();
                webserviceLog.BusinessCode = SyncInValue2;
                webserviceLog.EventType = 1;
                // The EventType 1 entry is BusiCode#InvoiceDetailIdStr#UserSysId#InValue.
                webserviceLog.InterfaceParam = BusiCode + "#" + InvoiceDetailIdStr + "#" + UserSysId + "#" + InValue;
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }


            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            string SyncOutValue = "";
            // Code "1" executes the outpatient charge through LabOutChargeExe. SyncOutValue keeps
            // the raw result for the call log, and the reply gets it behind the declaration.
            switch (BusiCode)
            {
                case "1":
                    SyncOutValue = labBll.LabOutChargeExe(InvoiceDetailIdStr, UserSysId, InValue);
                    strOut.Append(SyncOutValue);
                    break;
            }
            if (SyncInValue2 != "")
            {
                webserviceLog.BusinessCode = SyncInValue2;
                webserviceLog.EventType = 2;
                webserviceLog.InterfaceParam = strOut.ToString();
                webserviceLog.Memo = "";
                ZYHISBLLComm.Event.SysSettingsLogBLL.AddWebserviceLog(webserviceLog);
            }

            //插入接口调用日志
            ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
            // Written on every completed call, including when no case matched.
            faceEvent.InsertHisInterfaceCallLog("LABOutCharge", BusiCode, SyncInValue, SyncOutValue);

            return strOut.ToString();
        }
        #endregion



        #region  ********住院发生的非药品（检验、检查、诊疗）退费申请、退费*************
        /// <summary>
        /// 发生的非药品（检验、检查、诊疗）退费
        /// 包括申请退费和退费确认
        /// </summary>
        /// <param name="BusiCode">业务代码</param>
        /// <param name="PatInHosId">病人ID</param>
        /// <param name="TreatIdStr">检验、检查、诊疗表主键字符串（如:101,102,103,104）</param>
        /// <param name="UserSysId">医生ID</param>
        /// <param name="InValue">已作废</param>
        /// <returns></returns>
        public string LABInRefund(string BusiCode, decimal PatInHosId, string TreatIdStr, string UserSysId, string InValue)
        {
            // 传入日志
            string SyncInValue = "";
            // Logs the patient, the comma-separated treatment ids and the user. InValue, though
            // documented as obsolete, is still parsed and logged when present and is passed to
            // every LabBll routine.
            string InValueTemp = "<data><PatInHosId>" + PatInHosId.ToString() + "</PatInHosId><TreatIdStr>" + TreatIdStr + "</TreatIdStr><UserSysId>" + UserSysId + "</UserSysId></data>";
            XmlDocument InDataTemp = new XmlDocument();
            InDataTemp.LoadXml(InValueTemp);
            SyncInValue += InDataTemp.OuterXml;
            if (!string.IsNullOrEmpty(InValue))
            {
                XmlDocument xmlValue = new XmlDocument();
                xmlValue.XmlResolver = null;
                xmlValue.LoadXml(InValue);
                SyncInValue += xmlValue.LastChild.OuterXml;
            }
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            string SyncOutValue = "";
            // Four refund modes share one argument list: request, confirm, direct refund, and code
            // "4", which LabBll splits between request and direct refund.
            switch (BusiCode)
            {
                case "1":////退费申请
                    SyncOutValue = labBll.LabInChargeRefundReq(PatInHosId, TreatIdStr, UserSysId, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "2"://退费确认
                    SyncOutValue = labBll.LabInChargeRefundSure(PatInHosId, TreatIdStr, UserSysId, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "3"://直接退费
                    SyncOutValue = labBll.LabInChargeRefund(PatInHosId, TreatIdStr, UserSysId, InValue);
                    strOut.Append(SyncOutValue);
                    break;
                case "4"://新版退费（分申请退费和直接退费）
                    SyncOutValue = labBll.LabInChargeRefundHighValue(PatInHosId, TreatIdStr, UserSysId, InValue);
                    strOut.Append(SyncOutValue);
                    break;
            }

            ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
            // The call log is keyed "LABInRefund" and is written whatever the code.
            faceEvent.InsertHisInterfaceCallLog("LABInRefund", BusiCode, SyncInValue, SyncOutValue);

            return strOut.ToString();
        }


        /// <summary>
        /// 新版退费（找单据号判断有没有实际执行发药而进行的退费方式判断，结构与老的退费按钮统一）,与线上差异在于发药回退的时候是否考虑实际执行发药用量的退费
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="TreatIdStr"></param>
        /// <param name="UserSysId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABInRefundNew(string BusiCode, decimal PatInHosId, string TreatIdStr, string UserSysId, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // IsApplyOrRefund is evaluated before the switch on every call, even for codes "1" to
            // "3" that ignore its result. Any exception it throws therefore ends the call for
            // every code.
            List<decimal> OrderIdList = labBll.IsApplyOrRefund(PatInHosId,TreatIdStr,UserSysId);
            switch (BusiCode)
            {
                case "1":////退费申请
                    strOut.Append(labBll.LabInChargeRefundReq(PatInHosId, TreatIdStr, UserSysId, InValue));
                    break;
                case "2"://退费确认
                    strOut.Append(labBll.LabInChargeRefundSure(PatInHosId, TreatIdStr, UserSysId, InValue));
                    break;
                case "3"://直接退费
                    strOut.Append(labBll.LabInChargeRefund(PatInHosId, TreatIdStr, UserSysId, InValue));
                    break;
                case "4"://新版退费（分申请退费和直接退费）
                    // A null or empty list sends the original TreatIdStr, unchanged, to the
                    // refund-request routine.
                    if (OrderIdList == null || OrderIdList.Count == 0)
                    {
                        //表示可以直接退费或申请退费的情况
                        strOut.Append(labBll.LabInChargeRefundReq(PatInHosId, TreatIdStr, UserSysId, InValue));
                    }
                    else
                    {
                        // Otherwise only the returned order ids are refunded, joined with a
                        // trailing comma: [101, 102] becomes "101,102,", which replaces TreatIdStr
                        // in the LabInChargeRefund call.
                        string OrderIds = "";
                        foreach (decimal OrderId in OrderIdList)
                        {
                            OrderIds += OrderId.ToString()+",";
                        }
                        strOut.Append(labBll.LabInChargeRefund(PatInHosId, OrderIds, UserSysId, InValue));
                    }
                    break;
            }

            // Unlike LABInRefund, this method writes no call log.
            return strOut.ToString();
        }

        /// <summary>
        /// 门诊发生的非药品（诊疗、检验、检查）退费
        /// </summary>
        /// <param name="BusiCode">业务代码</param>
        /// <param name="InvoiceDetailIdStr">检验、检查、诊疗表主键字符串（如:101,102,103,104）</param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABOutRefund(string BusiCode, string InvoiceDetailIdStr, string InValue)
        {
            // 传入日志
            string SyncInValue = "";
            // A non-empty InValue must parse, and its root element becomes the entire logged
            // input.
            if (!string.IsNullOrEmpty(InValue))
            {
                XmlDocument xmlValue = new XmlDocument();
                xmlValue.XmlResolver = null;
                xmlValue.LoadXml(InValue);
                SyncInValue = xmlValue.LastChild.OuterXml;
            }

            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            string SyncOutValue = "";
            switch (BusiCode)
            {
                case "1":////退费申请
                    break;
            }

            ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
            faceEvent.InsertHisInterfaceCallLog("LABOutRefund", BusiCode, SyncInValue, SyncOutValue);

            return strOut.ToString();
        }
        #endregion
        #region  *******检验中心接口*********

        /// <summary>
        /// 更新医嘱记录的检验条码号
        /// </summary>
        /// <param name="BusiCode">业务代码（1主检验器计费记录表、2主住院计费记录表）</param>
        /// <param name="TreatIdStr">计费检表记录ID串</param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABUpdateFlagBarcode(string BusiCode, string TreatIdStr, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" updates barcodes on outpatient lab charge records and "2" on inpatient
            // charge records, both keyed by TreatIdStr. InValue is not forwarded.
            switch (BusiCode)
            {
                case "1":////门诊，主检验计费记录表
                    strOut.Append(labBll.LabOutChargeBarCode(TreatIdStr));
                    break;
                case "2"://住院，住院计费记录表
                    strOut.Append(labBll.LabInChargeBarCode(TreatIdStr));
                    break;
            }
            return strOut.ToString();
        }
        #endregion
        #region *****住院召回医嘱接口*****
        /// <summary>
        /// 召回医嘱
        /// </summary>
        /// <param name="BusiCode">业务类型</param>
        /// <param name="OrderIdStr">医嘱Id串，逗号相隔</param>
        /// <param name="InValue">输入值</param>
        /// <returns>输出值</returns>
        public string LABRemoveOrders(string BusiCode, string OrderIdStr, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    break;
            }
            return strOut.ToString();
        }
        #endregion
        #region *****住院召回退费接口*****
        /// <summary>
        /// 退药召回
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="RefundRecordIdStr"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABRemoveRefundRecord(string BusiCode, string RefundRecordIdStr, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "1":
                    break;
            }
            return strOut.ToString();
        }

        #endregion
        #region  *******PIVAS医技管理处方服务接口*********
        /// <summary>
        /// 保存药品收费价格接口
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OperatorId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string SaveChargePrice(string BusiCode, string OperatorId, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // There is no switch: BusiCode itself is forwarded, so LabBll decides what each code
            // means.
            strOut.Append(labBll.SaveChargePrice(BusiCode, OperatorId, InValue));
            return strOut.ToString();
        }
        /// <summary>
        /// 保存医嘱跟踪过程记录
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string SaveOrderTrack(string BusiCode, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // BusiCode and InValue go to LabBll unchanged, and any code produces a LabBll reply
            // behind the declaration.
            strOut.Append(labBll.SaveOrderTrack(BusiCode, InValue));
            return strOut.ToString();
        }
        /// <summary>
        ///  生成门诊挂号信息
        /// </summary>
        /// <param name="patId"></param>
        /// <param name="docId"></param>
        /// <param name="deptId"></param>
        /// <param name="registerClassId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string AddRegister(string BusiCode, string patId, string docId, string deptId, string registerClassId, string flagCharge, string InValue)
        {
          
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Only code "0" registers. registerClassId and flagCharge are passed as text and are
            // not parsed here.
            switch (BusiCode)
            {
                case "0":
                    strOut.Append(labBll.AddRegister(patId, docId, deptId, registerClassId, flagCharge, InValue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 生成处方号
        /// </summary>
        /// <param name="patId"></param>
        /// <returns></returns>
        public string CreatePresCode(string BusiCode, string patId,string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Only code "0" creates a prescription number, from patId alone. InValue is accepted
            // but not forwarded.
            switch (BusiCode)
            {
                case "0":
                    strOut.Append(labBll.CreatePresCode(patId));
                    break;
            }
            return strOut.ToString();
        }
        /// <summary>
        /// 获取于配置项是否存在
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="ConfigName"></param>
        /// <param name="ConfigValue"></param>
        /// <returns></returns>
        public string GetHisConfig(string BusiCode,string ConfigName, string ConfigValue, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            switch (BusiCode)
            {
                case "0":
                    break;
            }
            // The lookup runs after the switch, so it happens for every BusiCode. The code is
            // forwarded for LabBll to interpret.
            strOut.Append(labBll.GetHisConfig(BusiCode, ConfigName, ConfigValue, InValue));
            return strOut.ToString();
        }
        /// <summary>
        /// 判断是否有重复医嘱
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="PatId"></param>
        /// <param name="OrderId"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string CheckIsHaveOrderToday(string BusiCode, string PatId, string OrderId, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Codes "0" and "1" share one call and pass BusiCode on, so LabBll tells them apart.
            // Other codes return the declaration only.
            switch (BusiCode)
            {
                case "0":
                case "1":
                    strOut.Append(labBll.CheckIsHaveOrderToday(BusiCode, PatId, OrderId, InValue));
                    break;
            }
            return strOut.ToString();
        }
        /// <summary>
        /// 获取门诊病人基本信息等
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string OutPatInfoQuery(string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // InValue goes straight to LabBll, and the reply is its text behind the declaration.
            // No routing or logging happens here.
            strOut.Append(labBll.OutPatInfoQuery(InValue));
            return strOut.ToString();
        }

        /// <summary>
        /// 获取住院病人基本信息等
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string InPatInfoQuery(string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Same pattern as OutPatInfoQuery, for inpatients.
            strOut.Append(labBll.InPatInfoQuery(InValue));
            return strOut.ToString();
        }
        /// <summary>
        /// 获取药品药品价格
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string ChargePriceQuery(string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // InValue goes unchanged to LabBll's price query.
            strOut.Append(labBll.ChargePriceQuery(InValue));
            return strOut.ToString();
        }

        /// <summary>
        /// 增加医技检查记录
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string LABAddRequestForm(string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // The request form content is entirely in InValue and is passed to LabBll as is.
            strOut.Append(labBll.LABAddRequestForm(InValue));
            return strOut.ToString();
        }
        #endregion
        #region ****代煎费************
        /// <summary>
        ///代煎费
        /// </summary>
        /// <param name="paraXml">输入值</param>
        /// <returns>输出值</returns>
        public string LABInChargeNotInOrders(string paraXml)
        {
            XmlDocument inXml = new XmlDocument();
            inXml.XmlResolver = null;
            // paraXml must be well-formed with a root element named root. The relative paths below
            // are resolved from the document node, so they address that root's children.
            inXml.LoadXml(paraXml);
            // Each lookup assumes its node exists. A missing node throws NullReferenceException
            // and non-numeric text throws FormatException, and neither is caught, so the caller
            // gets the exception and nothing is billed.
            string userSysId = inXml.SelectSingleNode("root/UserSysId").InnerText;
            decimal chargePriceId= Convert.ToDecimal(inXml.SelectSingleNode("root/ChargePriceId").InnerText);
            decimal patInHosId =Convert.ToDecimal( inXml.SelectSingleNode("root/PatInHosId").InnerText);
            decimal quantity = Convert.ToDecimal(inXml.SelectSingleNode("root/Quantity").InnerText);
            decimal price = Convert.ToDecimal(inXml.SelectSingleNode("root/Price").InnerText);
            string docId = inXml.SelectSingleNode("root/DocId").InnerText;
            

            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Adds one inpatient bill record outside any order, using the parsed charge item,
            // patient, quantity, unit price, doctor and user.
            strOut.Append(labBll.AddInBillRecordNotInOrders(chargePriceId,patInHosId,quantity,price, docId,userSysId));
            return strOut.ToString();
        }
        #endregion
        #region *******门诊修改接口*********

        /// <summary>
        /// 生成门诊挂号及主医生挂号信息
        /// </summary>
        /// <param name="patId"></param>
        /// <param name="docId"></param>
        /// <param name="deptId"></param>
        /// <returns></returns>
        public string AddRegistrationAndDocRegister(string BusiCode, string patId, string docId, string deptId, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" creates both the outpatient registration and the doctor registration in one
            // LabBll call.
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.AddRegistrationAndDocRegister(patId, docId, deptId, InValue));
                    break;
            }
            return strOut.ToString();
        }
        #endregion


        /// <summary>
        /// 插入门诊发药记录
        /// </summary>
        /// <returns></returns>
        public string ExecInsertDispenseInfo(string BusiCode, string patIdStr, string orderIdStr, string userSysIdStr, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" calls InsertDispenseInfoForZY and "2" calls InsertDispenseInfoForMZ.
            // BusiCode is forwarded too, so LabBll receives the code it was routed by.
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.InsertDispenseInfoForZY(BusiCode, patIdStr, orderIdStr, userSysIdStr, InValue));
                    break;
                case "2":
                    strOut.Append(labBll.InsertDispenseInfoForMZ(BusiCode, patIdStr, orderIdStr, userSysIdStr, InValue));
                    break;    
            }


            return strOut.ToString();
        }

        /// <summary>
        /// 写入退费单
        /// </summary>
        /// <param name="patId"></param>
        /// <param name="RefundIdList"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        public string ExecRefundRecord(string busiCode, string patId, string RefundIdList, string userSysId, string inValue)
        {
            // transfer is created once and then kept on the instance. Every DAL object and the
            // ChargeBL below are bound to it, so their work runs or is rolled back together.
            if (transfer == null)
            {
                transfer = new ZYUtilTools.Transfer();
            }
            // systemBll is built with hisDataObj as it stands before the null check below.
            ZYHISBLLComm.ISystemUserBL systemBll = new ZYHISBLLComm.SystemUserBL(hisDataObj);
            string tempUserSysId = userSysId;
            if (hisDataObj == null)
            {
                hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            // The user lookup sets the operating context. An unknown userSysId throws before the
            // try block, so the caller gets an exception and no root reply.
            ZYHISModel.SystemUser systemUser = systemBll.GetSystemUserById(tempUserSysId);
            if (systemUser == null)
            {
                throw new Exception("获取工作人员系统账号信息模型失败！");
            }
            // hisDataObj is replaced unconditionally with a new context carrying the user's
            // department, id, hospital and model, and WorkStationId -1. Later calls on this
            // instance see this context.
            hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            hisDataObj.DeptId = systemUser.DeptId;
            hisDataObj.UserSysId = systemUser.UserSysId;
            hisDataObj.HospitalId = systemUser.HospitalId;
            hisDataObj.SystemUser = systemUser;
            hisDataObj.WorkStationId = -1;


            // All four DAL objects share transfer. ExecuteAll on it is reached only after every
            // check in the try block has passed.
            ZYHISDAL.Charge.IBackChargeDAL backChargeDAL = base.GetDALInstance<ZYHISDAL.Charge.IBackChargeDAL>(transfer);
            ZYHISDAL.Charge.IChargeDAL chargeDAL = base.GetDALInstance<ZYHISDAL.Charge.IChargeDAL>(transfer);
            ZYHISDAL.Order.IInOrderDAL orderDAL = base.GetDALInstance<ZYHISDAL.Order.IInOrderDAL>(transfer);
            ZYHISDAL.Order.IOrderTrackDAL orderTrackDAL = base.GetDALInstance<ZYHISDAL.Order.IOrderTrackDAL>(transfer);

            ZYHISBLLComm.ChargeFee.ChargeBL chargeBll = new ZYHISBLLComm.ChargeFee.ChargeBL(transfer, hisDataObj);

            StringBuilder strXMLtemp = new StringBuilder();
            // The reply is a bare root element with IsSucce and MessageRes and has no XML
            // declaration, unlike most methods here.
            strXMLtemp.Append("<root>");

            try
            {
                IList<ZYHISModel.InRefundRecord> RefundList = new List<ZYHISModel.InRefundRecord>();
                // An empty or blank list fails through the catch below with the message shown. A
                // null RefundIdList throws on Trim and is caught the same way.
                if (RefundIdList.Trim() == "")
                {
                    throw new Exception("请选择待退费用");
                }
                // Each comma-separated id goes through Convert.ToDecimal. An empty element, such
                // as the one after the trailing comma in "3,4,", throws FormatException and the
                // whole call rolls back.
                string[] tempList = RefundIdList.Split(',');
                foreach (string id in tempList)
                {
                    ZYHISModel.InRefundRecord tempRefund = backChargeDAL.SelectInRefundRecord(Convert.ToDecimal(id));
                    // Every record must have RefundStatus 6; one record with another status aborts
                    // all of them. If SelectInRefundRecord returns null, reading the status throws
                    // and the call rolls back.
                    if ((tempRefund.RefundStatus != 6))
                    {
                        throw new Exception("错误退费信息状态");
                    }
                    // A duplicated id loads the same record twice, so it is reversed twice and
                    // appears twice in templist.
                    RefundList.Add(tempRefund);
                }
                List<InBillRecord> BillList = new List<InBillRecord>();
                IList<decimal> OrderIds = new List<decimal>();
                string templist = "";
                foreach (ZYHISModel.InRefundRecord refund in RefundList)
                {
                    // Each refund record becomes a reversing copy of its original bill. Quantity
                    // and amounts are negated from the refund's own quantity and the bill's unit
                    // price, not from the bill's quantity.
                    ZYHISModel.InBillRecord bill = chargeDAL.SelectInBillRecordByInBillID(decimal.Parse(refund.InBillId.ToString()));
                    OrderIds.Add(bill.InOrderId);
                    bill.Quantity = -refund.Quantity;
                    // Example: a refund Quantity of 2 on a bill priced 15 gives Quantity -2,
                    // Amount -30 and GetAmount -30, with PreferAmount cleared to 0.
                    bill.Amount = -refund.Quantity * bill.Price;
                    bill.GetAmount = -refund.Quantity * bill.Price;
                    bill.PreferAmount = 0;
                    bill.ExecNurseId = refund.NurseId;
                    bill.CreateTime = hisDataObj.DateTimeNow;
                    bill.TallyTime = hisDataObj.DateTimeNow;
                    // RefundId links the reversing bill back to its refund record, and both times
                    // are set to the context's current time.
                    bill.RefundId = refund.RefundId;
                    BillList.Add(bill);
                    // templist joins refund ids with commas and no trailing comma: ids 31 and 32
                    // give "31,32".
                    if (templist == "")
                    {
                        templist = refund.RefundId.ToString();
                    }
                    else
                    {
                        templist = templist + "," + refund.RefundId.ToString();
                    }
                }
                // The reversing bills and the id list go to ExecTrueBackCharge together with the
                // literal 7. A false result aborts through the catch and rolls back.
                if (!(chargeBll.ExecTrueBackCharge(BillList, templist, 7)))
                {
                    throw new Exception("写入病人费用信息时出错！");
                }
                // One order-track row is written per collected InOrderId. Repeats stay, so two
                // refunds from the same order write two rows.
                foreach (decimal orderid in OrderIds)
                {
                    // An order that cannot be found is skipped without error and gets no track
                    // row.
                    ZYHISModel.InOrder order = orderDAL.SelectInOrdersByOrderId(orderid);
                    if (order != null)
                    {
                        ZYHISModel.OrderTrack orderTrack = new ZYHISModel.OrderTrack();

                        orderTrack.InPatId = order.InPatId;
                        orderTrack.OrderMainId = order.OrderMainId;
                        orderTrack.OrderId = orderid;
                        orderTrack.OrderDocId = order.DocOrderId;
                        orderTrack.OperatorId = hisDataObj.UserSysId;
                        orderTrack.DeptId = hisDataObj.DeptId;
                        orderTrack.WardId = order.WardId;
                        orderTrack.HospitalId = order.HospitalId;
                        orderTrack.DispenseTimes = order.DispenseTimes;
                        orderTrack.TrackType = 223;
                        orderTrack.CreateTime = hisDataObj.DateTimeNow;
                        orderTrack.Time = hisDataObj.DateTimeNow;
                        orderTrack.OtherDeptId = "";
                        orderTrack.OtherUserSysId = "";
                        orderTrack.IdOther2 = "";
                        orderTrack.Memo = "";
                        // A failed insert aborts the whole refund, bill reversals included,
                        // through the rollback below.
                        if (!orderTrackDAL.InsertOrderTrack(orderTrack))
                        {
                            throw new Exception("写入医嘱跟踪表时出错！");
                        }
                    }
                }

                // ExecuteAll is reached only after every refund, bill and track step has
                // succeeded. Success is reported only after it returns.
                transfer.ExecuteAll();
                strXMLtemp.Append("<IsSucce>True</IsSucce>");
                strXMLtemp.Append("<MessageRes></MessageRes>");
            }
            catch (Exception ex)
            {
                // On any failure in the try block the transfer is marked unsuccessful and rolled
                // back, and the exception text becomes MessageRes.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                strXMLtemp.Append("<IsSucce>False</IsSucce>");
                strXMLtemp.Append("<MessageRes>" + ex.Message + "</MessageRes>");

            }

            strXMLtemp.Append("</root>");
            return strXMLtemp.ToString();
        }

        /// <summary>
        /// 申请发药
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="PatId"></param>
        /// <param name="WardId"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string ApplyDrugSer(string busiCode, decimal PatInHosId, decimal PatId, string WardId, string UserSysId, string ReType, string refundReasonHZ, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" applies for drugs with the patient ids, ward and user. ReType and
            // refundReasonHZ are passed as text and are not parsed.
            switch (busiCode)
            {
                case "1":
                    strOut.Append(labBll.ApplyDrug(PatInHosId, PatId, WardId, UserSysId, ReType, refundReasonHZ, InValue));
                    break;
            }
            return strOut.ToString();
        }
        /// <summary>
        /// 停止医嘱或者退药
        /// </summary>
        /// <param name="busiCode"></param>
        /// <param name="PatInHosId"></param>
        /// <param name="UserSysId"></param>
        /// <param name="InOrderId"></param>
        /// <param name="WardId"></param>
        /// <returns></returns>
        public string StopOrders(string busiCode, decimal PatInHosId, string UserSysId, string InOrderId, string WardId)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" stops orders, "2" calls DrugSign with the ward, and "3" deletes orders.
            // WardId is used only by code "2".
            switch (busiCode)
            {
                case "1":
                    strOut.Append(labBll.StopOrderser(PatInHosId, UserSysId, InOrderId));
                    break;
                case "2":
                    strOut.Append(labBll.DrugSign(PatInHosId, UserSysId, InOrderId, WardId));
                    break;
                case "3":
                    strOut.Append(labBll.DeleteOrders(PatInHosId, UserSysId, InOrderId));
                    break;

            }
            return strOut.ToString();

        }
        /// <summary>
        /// 退费接口
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="PatId"></param>
        /// <param name="WardId"></param>
        /// <param name="UserSysId"></param>
        /// <returns></returns>
        public string RefundInterface(string busiCode, decimal PatInHosId, decimal PatId, string WardId, string UserSysId, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" runs RefundInterfaces with the patient, ward, user and InValue. Other codes
            // return the declaration only.
            switch (busiCode)
            {
                case "1":
                    strOut.Append(labBll.RefundInterfaces(PatInHosId, PatId, WardId, UserSysId, InValue));
                    break;
            }
            return strOut.ToString();
        }

        #region 急诊预检分诊接口

        /// <summary>
        /// 急诊生成门诊挂号
        /// </summary>
        /// <param name="patid"></param>
        /// <param name="operatorId"></param>
        /// <param name="deptId"></param>
        /// <param name="Invalue"></param>
        /// <returns></returns>
        public string AddRegistrEmergency(string BusiCode, string patid, string operatorId, string deptId, string Invalue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" creates an outpatient registration for patid in deptId, with operatorId as
            // operator and Invalue passed through.
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.AddRegistrEmergency(patid, operatorId, deptId, Invalue));
                    break;
            }
            return strOut.ToString();
        }

        /// <summary>
        /// 急诊中心接口（1增加记录，2修改记录）
        /// </summary>
        /// <param name="BusiCode"></param>
        /// <param name="OperatorId"></param>
        /// <param name="Outpatid"></param>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string EmergencyCentral(string BusiCode, string OperatorId, string Outpatid, string InValue)
        {
            LabBll labBll = new LabBll();
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // Code "1" inserts and "2" updates the record for Outpatid, each with the raw InValue.
            switch (BusiCode)
            {
                case "1":
                    strOut.Append(labBll.InsertEmergencyCentral(OperatorId, Outpatid, InValue));
                    break;
                case "2":
                    strOut.Append(labBll.UpdateEmergencyCentral(OperatorId, Outpatid, InValue));
                    break;
            }
            return strOut.ToString();
        }
        #endregion

            /// <summary>
            /// 增加医生挂号表记录
            /// </summary>
            /// <param name="BusiCode"></param>
            public string AddDocRegister(string BusiCode, string patId, string docId, string deptId, string registerid)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // Code "1" adds the doctor registration row. All ids, registerid included, are
                // passed as text.
                switch (BusiCode)
                {
                    case "1":
                        strOut.Append(labBll.AddDocRegister(patId, docId, deptId, registerid));
                        break;
                }
                return strOut.ToString();
            }

            /// <summary>
            /// Lists the charge classes an outpatient may use as chargeClass elements holding an id
            /// and a name. They come from a copy of the area dictionary cache, keeping rows whose
            /// FLAG_MZYSZ flag is set and, when the config switch is "1", only rows at or below the
            /// patient's LEVEL.
            /// </summary>
            public string GetChargeClassInfo(string OutPatId)
            {
                // An empty config value counts as "0", which turns level filtering off.
                string isMZJH = ZYHISBLLComm.ConfigContent.GetConfigValue("IsOpenOneCardManyChargeClasses");
                isMZJH = (isMZJH == "" ? "0" : isMZJH);
                ZYHISBLLComm.Out.OutPatBL _outpatBll = new ZYHISBLLComm.Out.OutPatBL(hisDataObj);
                DataSet outpatInfo = null;
                try
                {
                    // A non-numeric OutPatId or a failed lookup is swallowed, leaving outpatInfo
                    // null and curLevel 0.
                    outpatInfo = _outpatBll.SelectOutPatId(decimal.Parse(OutPatId));
                }
                catch (Exception)
                {
                }
                int curLevel = 0;
                // DataSet.Copy copies structure and rows, so removing rows below does not alter
                // the cached dictionary.
                DataSet ds = ZYHISBLLComm.DictCache.GetDictCache(ZYUtilTools.HisDictType.HisAreaDict).DataSet.Copy();
                if (outpatInfo != null && outpatInfo.Tables.Count > 0)
                {
                    if (outpatInfo.Tables[0] != null && outpatInfo.Tables[0].Rows.Count > 0)
                    {
                        // Only the first row's LEVEL counts. A DBNull there makes Convert.ToInt32
                        // throw, and that is not caught.
                        curLevel = Convert.ToInt32(outpatInfo.Tables[0].Rows[0]["LEVEL"]);
                    }
                }

                // Rows are removed in place, and i steps back after each removal so the row that
                // slides into slot i is still checked.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // The flag is compared as text, so only a value that prints as "False" is
                    // dropped; a DBNull prints as empty and is kept.
                    if (ds.Tables[0].Rows[i]["FLAG_MZYSZ"].ToString() == "False")
                    {
                        ds.Tables[0].Rows.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        if (isMZJH == "1")
                        {
                            // With filtering on, rows above the patient's level are dropped:
                            // curLevel 2 keeps levels 1 and 2 and drops 3. With curLevel 0 after a
                            // failed lookup, every row with a positive level is dropped.
                            if (Convert.ToInt32(ds.Tables[0].Rows[i]["LEVEL"]) > curLevel)
                            {
                                ds.Tables[0].Rows.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                }

                StringBuilder dictAreaXml = new StringBuilder();
                dictAreaXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                dictAreaXml.Append("<root>");
                // Each remaining row becomes one chargeClass element, in the dictionary's row
                // order.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    dictAreaXml.Append("<chargeClass>");
                    dictAreaXml.Append("<chargeClassId>");
                    dictAreaXml.Append(row["CHARGE_CLASS_ID"]);
                    dictAreaXml.Append("</chargeClassId>");
                    dictAreaXml.Append("<chargeClassName>");
                    dictAreaXml.Append(row["CHARGE_CLASS_NAME"]);
                    dictAreaXml.Append("</chargeClassName>");
                    dictAreaXml.Append("</chargeClass>");
                }
                dictAreaXml.Append("</root>");
                return dictAreaXml.ToString();
            }

            /// <summary>
            /// 更新门诊报告状态
            /// </summary>
            /// <param name="BusiCode"></param>
            /// <param name="InvoiceDetailIdStr"></param>
            /// <param name="Status"></param>
            /// <returns></returns>
            public string LABUpdateReportStatus(string BusiCode, string InvoiceDetailIdStr, int Status)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // Code "1" passes the invoice detail ids and Status to LabOutChargeFlagCanRefund.
                // Other codes return the declaration only.
                switch (BusiCode)
                {
                    case "1":
                        strOut.Append(labBll.LabOutChargeFlagCanRefund(InvoiceDetailIdStr, Status));
                        break;
                }
                return strOut.ToString();
            }

            /// <summary>
            /// 根据挂号Id，查询挂号状态
            /// </summary>
            /// <param name="registerId"></param>
            /// <returns></returns>
            public string CheckRegisterStatusByRegisterId(decimal registerId,decimal outPatId, string outCardNo, int cardType)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // There is no BusiCode: every call forwards the registration, patient, card number
                // and card type to LabBll.
                strOut.Append(labBll.CheckRegisterStatusByRegisterId(registerId, outPatId, outCardNo, cardType));
                return strOut.ToString();
            }


            public string CancelBackCost(string RefundIds, string UserSysId)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // Forwards the refund ids and the user to LabBll.CancelBackCost with no routing or
                // logging.
                strOut.Append(labBll.CancelBackCost(RefundIds, UserSysId));
                return strOut.ToString();
            }


            /// <summary>
            /// 获取可以复制的住院病人
            /// </summary>
            /// <param name="wardId"></param>
            /// <param name="userSysId"></param>
            /// <returns></returns>
            public string GetInPatForCopyDocOrder(string wardId, string userSysId)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // Forwards the ward and user to LabBll and returns its reply behind the
                // declaration.
                strOut.Append(labBll.GetInPatForCopyDocOrder(wardId, userSysId));
                return strOut.ToString();
            }

            /// <summary>
            /// 合并医嘱执行
            /// </summary>
            /// <param name="PatInHosIdStr"></param>
            /// <param name="wardId"></param>
            /// <param name="cureOrderRelationOrderMainIdStr"></param>
            /// <param name="userSysId"></param>
            /// <returns></returns>
            public string NurseCopyDocOrderService(string PatInHosIdStr, string wardId, string cureOrderRelationOrderMainIdStr, string userSysId)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // Passes the patient id string, ward, relation id string and user to LabBll
                // unchanged.
                strOut.Append(labBll.NurseCopyDocOrderService(PatInHosIdStr, wardId, cureOrderRelationOrderMainIdStr, userSysId));
                return strOut.ToString();
            }

            /// <summary>
            /// 医护交班，医生执行保存接口
            /// </summary>
            /// <param name="IsLongAutoExec"></param>
            /// <param name="IsTempAutoExec"></param>
            /// <param name="IsTempDrugSignForYZD"></param>
            /// <param name="IsTempCrueSignForYZD"></param>
            /// <param name="DocOrderIdList"></param>
            /// <param name="PatInHosIdList"></param>
            /// <param name="OrderMainIdList"></param>
            /// <param name="IsCopyToTemp"></param>
            /// <param name="IsDeleteOutHospitalOrderReq"></param>
            /// <param name="TomorrowOutHospitalPatInHosIdList"></param>
            /// <param name="WardId"></param>
            /// <param name="UserSysId"></param>
            /// <param name="InValue">医护交班</param>
            /// <returns></returns>
            public string DoCopyDocOrderService(string IsLongAutoExec, string IsTempAutoExec, string IsTempDrugSignForYZD, string IsTempCrueSignForYZD,
                string DocOrderIdList, string PatInHosIdList, string OrderMainIdList, string IsCopyToTemp, string IsDeleteOutHospitalOrderReq, string TomorrowOutHospitalPatInHosIdList,
                string WardId, string UserSysId, string InValue)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // All thirteen arguments, flags included, are passed as text in the same order;
                // none is parsed or checked here.
                strOut.Append(labBll.DoCopyDocOrderService(IsLongAutoExec, IsTempAutoExec, IsTempDrugSignForYZD, IsTempCrueSignForYZD,
                      DocOrderIdList, PatInHosIdList, OrderMainIdList, IsCopyToTemp, IsDeleteOutHospitalOrderReq, TomorrowOutHospitalPatInHosIdList,
                        WardId, UserSysId, InValue));
                return strOut.ToString();
            }

            /// <summary>
            /// 回退医嘱
            /// </summary>
            /// <param name="orderMainIds"></param>
            /// <param name="trackMemo"></param>
            /// <param name="userSysId"></param>
            /// <returns></returns>
            public string BackDocOrderService(string orderMainIds, string trackMemo, string userSysId)
            {
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                // Forwards the order main ids, the track memo and the user to LabBll's back-order
                // routine.
                strOut.Append(labBll.BackDocOrderService(orderMainIds, trackMemo, userSysId));
                return strOut.ToString();
            }

            /// <summary>
            /// 执行单记录接口
            /// </summary>
            /// <param name="UserSysId"></param>
            /// <param name="InValue"></param>
            /// <returns></returns>
            public string LABOrderExecRecord(string BusiCode, string UserSysId, string InValue)
            {
                // 传入日志
                string SyncInValue = "";
                // Only UserSysId is logged from the parameters; InValue's root element is appended
                // when present. Markup in UserSysId makes LoadXml throw.
                string InValueTemp = "<data><UserSysId>" + UserSysId + "</UserSysId></data>";
                XmlDocument InDataTemp = new XmlDocument();
                InDataTemp.LoadXml(InValueTemp);
                SyncInValue += InDataTemp.OuterXml;
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument xmlValue = new XmlDocument();
                    xmlValue.XmlResolver = null;
                    xmlValue.LoadXml(InValue);
                    SyncInValue += xmlValue.LastChild.OuterXml;
                }
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                //开始业务
                string SyncOutValue = "";
                // Code "1" records execution through LABOrderExecRecord with the user and the raw
                // InValue.
                switch (BusiCode)
                {
                    case "1"://医生文本处方
                        SyncOutValue = labBll.LABOrderExecRecord(UserSysId, InValue);
                        strOut.Append(SyncOutValue);
                        break;
                }
                //插入接口调用日志
                ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
                faceEvent.InsertHisInterfaceCallLog("LABOutOrders", BusiCode, SyncInValue, SyncOutValue);
                return strOut.ToString();
            }

            /// <summary>
            /// 查询频率
            /// </summary>
            /// <param name="userSysId"></param>
            /// <returns></returns>
            public string LABQueryFrequencies(string userSysId)
            {
                LabBll labBll = new LabBll();
                XElement[] frequencys = null;
                // Starts from a success template. The catch changes FlagSuc to 0 and fills ErrMsg,
                // so the reply always has the same three children.
                XDocument doc = XDocument.Parse("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><output><FlagSuc>1</FlagSuc><ReturnValue></ReturnValue><ErrMsg></ErrMsg></output>");

                try
                {
                    frequencys = labBll.QueryFrequencys(userSysId);
                    // XContainer.Add adds each element of the array, and a null array adds
                    // nothing, leaving ReturnValue empty with FlagSuc 1.
                    doc.Root.Element("ReturnValue").Add(frequencys);
                }
                catch (Exception exc)
                {
                    // Wraps the failure so the logged and returned message ends with the user id:
                    // "timeout" becomes "timeout,userSysId:u9".
                    exc = new Exception(exc.Message + ",userSysId:" + userSysId, exc);

                    doc.Root.Element("FlagSuc").Value = "0";
                    doc.Root.Element("ErrMsg").Value = exc.Message;
                    //记录日志
                    ZYHISDAL.ErrorLog.AddErrorLog("查询频率接口", exc, "LABQueryFrequencies");
                }
                // XDocument.ToString leaves out the declaration, so this reply starts at the
                // output element, unlike most replies here.
                return doc.ToString();
            }

            /// <summary>
            /// 查询用法
            /// </summary>
            /// <param name="userSysId"></param>
            /// <returns></returns>
            public string LABQueryUsages(string userSysId)
            {
                LabBll labBll = new LabBll();
                XElement[] usages = null;

                // Same template, error handling and declaration-free output as
                // LABQueryFrequencies, for usages.
                XDocument doc = XDocument.Parse("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><output><FlagSuc>1</FlagSuc><ReturnValue></ReturnValue><ErrMsg></ErrMsg></output>");

                try
                {
                    usages = labBll.QueryUsages(userSysId);
                    doc.Root.Element("ReturnValue").Add(usages);
                }
                catch (Exception exc)
                {
                    // The user id is appended to the message before it is returned and logged, as
                    // for frequencies.
                    exc = new Exception(exc.Message + ",userSysId:" + userSysId, exc);
                    doc.Root.Element("FlagSuc").Value = "0";
                    doc.Root.Element("ErrMsg").Value = exc.Message;
                    //记录日志
                    ZYHISDAL.ErrorLog.AddErrorLog("查询用法接口", exc, "LABQueryUsages");
                }
                return doc.ToString();
            }

            /// <summary>
            /// 查询门诊医嘱
            /// </summary>
            /// <param name="inVal"></param>
            /// <returns></returns>
            public string LABQueryOutOrders(string inVal)
            {
                LabBll labBll = new LabBll();
                XElement[] outOrders = null;
                XDocument doc = null;

                try
                {
                    // The template is parsed inside the try. On failure, the query input inVal is
                    // appended to the error message.
                    doc= XDocument.Parse("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><output><FlagSuc>1</FlagSuc><ReturnValue></ReturnValue><ErrMsg></ErrMsg></output>");
                    outOrders = labBll.QueryOutOrders(inVal);
                 
                    doc.Root.Element("ReturnValue").Add(outOrders);
                }
                catch (Exception exc)
                {
                    exc = new Exception(exc.Message + ",inVal:" + inVal, exc);
                    doc.Root.Element("FlagSuc").Value = "0";
                    doc.Root.Element("ErrMsg").Value = exc.Message;
                    //记录日志
                    ZYHISDAL.ErrorLog.AddErrorLog("查询医嘱接口", exc, "LABQueryOutOrders");
                }

                // Also returned without the declaration.
                return doc.ToString();
            }

            /// <summary>
            /// 退费确认并将医嘱压为空（病人在当天发生过医嘱，但是还未计费时，可通过该接口将所有医嘱取消）
            /// </summary>
            /// <param name="BusiCode"></param>
            /// <param name="PatInHosId"></param>
            /// <param name="InOrderIds"></param>
            /// <param name="UserSysId"></param>
            /// <param name="InValue"></param>
            /// <returns></returns>
            public string LABInRefundAndInCharge(string BusiCode, decimal PatInHosId, string InOrderIds, string UserSysId, string InValue)
            {
                // 传入日志
                string SyncInValue = "";
                // Logs the patient, order ids and user. Markup characters in InOrderIds or
                // UserSysId make LoadXml throw before any work.
                string InValueTemp = "<data><PatInHosId>" + PatInHosId.ToString() + "</PatInHosId><InOrderIds>" + InOrderIds + "</InOrderIds><UserSysId>" + UserSysId + "</UserSysId></data>";
                XmlDocument InDataTemp = new XmlDocument();
                InDataTemp.LoadXml(InValueTemp);
                SyncInValue += InDataTemp.OuterXml;
                if (!string.IsNullOrEmpty(InValue))
                {
                    XmlDocument xmlValue = new XmlDocument();
                    xmlValue.XmlResolver = null;
                    xmlValue.LoadXml(InValue);

                    SyncInValue += xmlValue.LastChild.OuterXml;
                }
                LabBll labBll = new LabBll();
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                string SyncOutValue = "";
                // Code "1" confirms the refund and clears the orders through
                // LABInRefundAndInCharge. The call log below is written for any code.
                switch (BusiCode)
                {
                    case "1":////退费申请确认并将医嘱压为空
                        SyncOutValue = labBll.LABInRefundAndInCharge(PatInHosId, InOrderIds, UserSysId, InValue);
                        strOut.Append(SyncOutValue);
                        break;
                }

                ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
                faceEvent.InsertHisInterfaceCallLog("LABInRefundAndInCharge", BusiCode, SyncInValue, SyncOutValue);

                return strOut.ToString();
            }

            /// <summary>
            /// 取消处方就诊序列
            /// </summary>
            /// <param name="inValue"></param>
            /// <param name="operatorId"></param>
            /// <returns></returns>
            public string CancelOutHospitalPresInfo(string inValue, string operatorId)
            {
                StringBuilder output = new StringBuilder();
                // The reply is a root element with IsSuccess 1 when cancelled, 0 when the cancel
                // call failed, and 2 when some prescription is in a blocking state; ErrMsg carries
                // the text.
                output.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><root>");

                XmlDocument xmlDocIn = new XmlDocument();
                xmlDocIn.XmlResolver = null;
                xmlDocIn.LoadXml(inValue);
                // ExtendedPrescriptionCode holds one or more prescription codes separated by
                // commas. A missing node throws before any reply is produced.
                string presCode = GetXmlNodeValue(xmlDocIn, "root", "ExtendedPrescriptionCode");
                string[] arrayPres = presCode.Split(',');
                int falgHadCancel = 0;
                decimal outPatId = -1;
                int flagHadExec = 0;
                StringBuilder allCancelPresCode = new StringBuilder();
                StringBuilder cancelPresCode = new StringBuilder();
                StringBuilder execPresCode = new StringBuilder();
                string allPresCode = "";

                ZYHISDAL.Order.IOutPrescriptionInfoDAL outPresDAL = ZYHISDAL.ClassBuilder.GetInstance().Factory.GetDALInstance<ZYHISDAL.Order.IOutPrescriptionInfoDAL>();
                // The codes are turned into a quoted list for the DAL query with embedded quotes
                // doubled: "A1,B2" gives "'A1','B2'", and "O'K" gives "'O''K'".
                if (arrayPres.Length > 1)
                {
                    foreach (string pres in arrayPres)
                    {
                        allPresCode = allPresCode + "'" + pres.Replace("'", "''") + "',";
                    }
                    if (allPresCode != "")
                    {
                        // Drops the final comma. The list is not empty here because Split returned
                        // at least two parts.
                        allPresCode = allPresCode.Substring(0, allPresCode.Length - 1);
                    }
                }
                else
                {
                    // A single code, even an empty one, is quoted the same way.
                    allPresCode = "'" + presCode.Replace("'", "''") + "'";
                }
                DataSet ds = outPresDAL.SelectMainOrderInfoByPresCode(allPresCode);
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each row falls into one of three groups by ORDER_STATUS. A status outside
                    // all cases is ignored, and a DBNull status makes Convert throw.
                    switch (System.Convert.ToInt32(dr["ORDER_STATUS"]))
                    {
                        case 0:
                        case 1:
                            // Statuses 0 and 1 are cancellable: outPatId is taken from the last
                            // such row, and the code is queued for cancelling.
                            outPatId = Convert.ToDecimal(dr["PAT_ID"]);
                            cancelPresCode.Append(dr["PRES_CODE"].ToString() + ",");
                            break;
                        case 3:
                        case 5:
                            // Statuses 3 and 5 count as not cancellable and are collected for the
                            // message.
                            falgHadCancel++;
                            allCancelPresCode.Append(dr["PRES_CODE"].ToString() + ",");
                            break;
                        case 9:
                        case 11:
                        case 13:
                        case 15:
                            // Statuses 9, 11, 13 and 15 form a second blocking group with its own
                            // message.
                            flagHadExec++;
                            execPresCode.Append(dr["PRES_CODE"].ToString() + ",");
                            break;
                        case 2:// 停止待确认
                            break;
                        case 4:// 退药待确认
                            break;
                        case 10://待领药
                            break;
                        case 12://存在退药申请信息
                            break;
                        case 14:
                            break;
                    }
                }
                // The trailing comma is cut only when a cancellable row set outPatId; otherwise
                // cancelPresCode stays empty.
                if (outPatId != -1)
                {
                    cancelPresCode.Remove(cancelPresCode.Length - 1, 1);
                }
                // The blocking groups are checked in order, so statuses 3 and 5 win over 9 to 15.
                // Either way nothing is cancelled, not even the cancellable codes: A at status 1
                // and B at 3 give a reply of 2 naming B, and A is left as it was.
                if (falgHadCancel > 0)
                {
                    allCancelPresCode.Remove(allCancelPresCode.Length - 1, 1);
                    output.Append("<IsSuccess>2</IsSuccess>");
                    output.Append("<ErrMsg>处方号：" + allCancelPresCode + "已不可取消</ErrMsg>");
                    output.Append("</root>");
                    return output.ToString();
                }
                else if (flagHadExec > 0)
                {
                    execPresCode.Remove(execPresCode.Length - 1, 1);
                    output.Append("<IsSuccess>2</IsSuccess>");
                    output.Append("<ErrMsg>处方号：" + execPresCode + "已取消，请检查</ErrMsg>");
                    output.Append("</root>");
                    return output.ToString();
                }
                else
                {
                    LabBll labb = new LabBll();
                    // Reached only with no blocking rows. If there were no cancellable rows
                    // either, outPatId is still -1 and the code list is empty.
                    string cos = labb.LABOutPrescriptionCancel(operatorId, outPatId, cancelPresCode.ToString(), "");
                    XmlDocument xmlDocOut = new XmlDocument();
                    xmlDocOut.LoadXml(cos);
                    // Success is read from FlagSuc under the output root of the LabBll reply. A
                    // reply that fails to parse, or lacks that node, throws, and nothing here
                    // catches it.
                    if (GetXmlNodeValue(xmlDocOut, "output", "FlagSuc") == "1")
                    {
                        output.Append("<IsSuccess>1</IsSuccess>");
                        output.Append("<ErrMsg></ErrMsg>");
                    }
                    else
                    {
                        output.Append("<IsSuccess>0</IsSuccess>");
                        output.Append("<ErrMsg>取消医嘱失败！</ErrMsg>");
                    }
                    output.Append("</root>");
                    return output.ToString();
                }

            }

            /// <summary>
            /// 病案首页获取费用接口
            /// </summary>
            /// <param name="UserSysId"></param>
            /// <param name="WardId"></param>
            /// <param name="PatInHosIds"></param>
            /// <param name="OrderType"></param>
            /// <param name="IsCanSelCharge"></param>
            /// <param name="beginDate"></param>
            /// <param name="endDate"></param>
            /// <param name="inValue"></param>
            /// <returns></returns>
            public string GetPatChargeCost(string UserSysId, string WardId, string PatInHosIds, int OrderType, int IsCanSelCharge, string beginDate, string endDate, string inValue)
            {
                LabBll labBll = new LabBll();
                // Returns LabBll's text directly, with no declaration added and no routing.
                return  labBll.GetPatChargeCost(UserSysId, WardId, PatInHosIds, OrderType, IsCanSelCharge, beginDate, endDate, inValue);
            }

            /// <summary>
            /// 核酸检测接口
            /// </summary>
            /// <param name="userSysId"></param>
            /// <param name="inValue"></param>
            /// <returns></returns>
            public string SaveNucleicAcidDetection(string userSysId, string inValue)
            {
                LabBll labBll = new LabBll();
                // Also returns the LabBll reply unchanged, without the declaration prefix.
                return labBll.SaveNucleicAcidDetection(userSysId, inValue);
            }

            ///<summary>
            ///对诊间预约的门诊患者进行门诊挂号、医生挂号【主要用于产生挂号记录】
            ///</summary>
            ///<param name="inValue">输入的xml</param>
            ///<returns></returns>
            public string AppointmentClinicAddRegisters(string inValue)
            {
                ZYHISModel.RegisterInfo register = new ZYHISModel.RegisterInfo();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                // inValue is parsed outside the try, so malformed XML throws to the caller and no
                // log entry is written.
                xmlDocument.LoadXml(inValue);
                StringBuilder strOut = new StringBuilder();
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                int registerClassId = -1;
                string regTime = "";
                try
                {
                    // A context is built only when none exists. Then root/docId becomes the
                    // operator and must match a system user, or the catch below reports failure.
                    // An existing hisDataObj is used as it is, and docId is then ignored.
                    if (hisDataObj == null)
                    {
                        hisDataObj = new ZYHISModel.HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                        hisDataObj.UserSysId = GetXmlNodeValue(xmlDocument, "root", "docId");
                        ZYHISBLLComm.ISystemUserBL user = new ZYHISBLLComm.SystemUserBL(hisDataObj);
                        ZYHISModel.SystemUser modelUser = user.GetSystemUserById(hisDataObj.UserSysId);
                        if (modelUser != null)
                        {
                            hisDataObj.DeptId = modelUser.DeptId;
                            hisDataObj.HospitalId = modelUser.HospitalId;
                            hisDataObj.WorkStationId = -1;
                        }
                        else
                        {
                            throw new Exception("UserSysId输入不正确");
                        }
                    }
                    // registerClassId and outpatId must be numeric, and regTime must parse with
                    // DateTime.Parse in the current culture. Any failure goes to the catch.
                    registerClassId = Convert.ToInt32(GetXmlNodeValue(xmlDocument, "root", "registerClassId"));
                    decimal outpatId = Convert.ToDecimal(GetXmlNodeValue(xmlDocument, "root", "outpatId"));
                    regTime = GetXmlNodeValue(xmlDocument, "root", "regTime");
                    // Department, doctor, operator and hospital all come from hisDataObj; only
                    // patient, class and time come from inValue.
                    register.DeptId = hisDataObj.DeptId;
                    register.DocId = hisDataObj.UserSysId;
                    register.EmrCharge = 0;
                    register.HospitalId = hisDataObj.HospitalId;
                    register.InvoiceId = 0;
                    register.IsFirst = false;
                    register.IsInvalid = false;
                    register.OperatorDeptId = hisDataObj.DeptId;
                    register.OperatorId = hisDataObj.UserSysId;
                    register.OutEmrClassId = 0;
                    register.OutEmrCode = "";
                    register.OutPatId = outpatId;
                    register.RegisterClassId = registerClassId;
                    // RegisterId starts at -1. The reply reports register.RegisterId as it reads
                    // after CreateRegisterAppointmentClinic returns.
                    register.RegisterId = -1;
                    register.RegisterSource = 2;
                    register.RegisterStatus = 0;
                    register.RegisterTime = DateTime.Parse(regTime);
                    register.RegisterTypeId = 1;
                    register.TallyTime = hisDataObj.DateTimeNow;
                    register.IsCharge = false;
                    register.IsClearCharge = false;
                    register.IsExecSettle = true;

                    ZYHISBLLMZYSZ.Register.FaceRegister faceRegister = new ZYHISBLLMZYSZ.Register.FaceRegister(hisDataObj);
                    // Only the exact string "1" counts as success. Any other result gives flagSuc
                    // 0 with registerId -1.
                    string flag = faceRegister.CreateRegisterAppointmentClinic(register);
                
                    if (flag == "1")
                    {
                        strOut.Append("<root>");
                        strOut.Append("<flagSuc>1</flagSuc>");
                        strOut.Append("<registerId>" + register.RegisterId.ToString() + "</registerId>");
                        strOut.Append("</root>");
                    }
                    else
                    {                        
                        strOut.Append("<root>");
                        strOut.Append("<flagSuc>0</flagSuc>");
                        strOut.Append("<registerId>-1</registerId>");
                        strOut.Append("</root>");
                    }

                }
                catch (Exception)
                {
                    // Every exception gives the same failure reply, and the message is not
                    // returned.
                    strOut.Append("<root>");
                    strOut.Append("<flagSuc>0</flagSuc>");
                    strOut.Append("<registerId>-1</registerId>");                    
                    strOut.Append("</root>");
                }

                // The input and the final reply are logged on every path that got past parsing,
                // success or failure.
                IBankHisFactoryInterFace ObjFac = new BankHisFactoryInterFace();
                ObjFac.AddBanServiceLog(inValue,strOut.ToString(), "", "AppointmentClinicAddRegisters", "诊间预约产生挂号记录出入参");

                return strOut.ToString();
            }

           


            /// <summary>
            /// 获取XML的指定值
            /// </summary>
            /// <param name="xmlDoc">xml文档</param>
            /// <param name="rootName">根节点名称</param>
            /// <param name="nodeName">节点名称</param>
            /// <returns></returns>
            private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
            {
                string resultValue = "";

                // Builds the absolute path /rootName/nodeName. When no node matches,
                // SelectSingleNode returns null and reading InnerText throws
                // NullReferenceException, so every caller relies on the node being present.
                resultValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;

                return resultValue;
            }



            /// <summary>
            /// 查询患者最后一次处方信息（西药处方、中药处方、医疗医嘱）
            /// </summary>
            /// <param name="inValue"></param>
            /// <returns></returns>
            public string GetTheLastPresOutOrderInfoByPat(string inValue)
            {

                XmlDocument xmlDocIn = new XmlDocument();
                xmlDocIn.XmlResolver = null;
                // Parsed before the try, so malformed XML throws to the caller.
                xmlDocIn.LoadXml(inValue);
                StringBuilder output = new StringBuilder();
                output.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                output.Append("<root>");
                try
                {
                    // OutPatId must be numeric. A failure jumps to the outer catch, and finally
                    // still closes root.
                    decimal outPatId = Convert.ToDecimal(GetXmlNodeValue(xmlDocIn, "root", "OutPatId"));
                    var PresStatusStr = GetXmlNodeValue(xmlDocIn, "root", "PresStatus");
                    // PresStatus is a comma list with empty parts dropped: "1,2," becomes
                    // ["1","2"]. An empty PresStatus leaves no values, and then no status filter
                    // is applied.
                    var arrayPresStatus = PresStatusStr.Split(',');
                    arrayPresStatus =
                        arrayPresStatus.Where(p => p != "").ToArray();
                    //1.获取病人处方申请信息
                    ZYHISBLLComm.FaceMainOrder baseMainOrderFace = new ZYHISBLLComm.FaceMainOrder(hisDataObj);
                    List<OutPrescriptionInfo> lstPres = baseMainOrderFace.GetOutPrescriptionInfoByPatId(outPatId);
                    IList<string> lstPresCodes = new List<string>();
                    try
                    {
                        // The status filter keeps prescriptions whose PresStatus text equals one
                        // of the listed values.
                        if (arrayPresStatus.Length > 0)
                        {
                            lstPres =
                           lstPres.Where(info => arrayPresStatus.Any(s => s == info.PresStatus.ToString())).ToList();
                        }
                        //只要最近一次开医嘱的处方
                        DateTime beginDate = lstPres.First().CreateTime.Date;
                        // The window is the calendar day of the first remaining prescription: a
                        // CreateTime of 09:30 keeps everything from that midnight up to, not
                        // including, the next midnight. First throws on an empty list, and the
                        // inner catch then leaves lstPresCodes empty.
                        DateTime endDate = beginDate.AddDays(1);
                        lstPres =
                            lstPres.Where(info => info.CreateTime >= beginDate && info.CreateTime < endDate).ToList();
                        foreach (var pres in lstPres)
                        {
                            lstPresCodes.Add(pres.PresCode);
                        }
                    }
                    catch
                    {

                    }
                    // The collected codes are joined with commas by the helper, whose third
                    // argument is passed as true.
                    var PresCodeStr = ZYUtilTools.StringHelper.GetStrJoinFromList(lstPresCodes, ",", true);
                    //2.获取患者处方的详细医嘱信息
                    ZYHISBLLComm.Order.MainOrderBL ObjIMainOrder = new ZYHISBLLComm.Order.MainOrderBL(hisDataObj);
                    // Loads the detailed orders for those codes and this patient. They are then
                    // grouped by PresCode, giving one Pres element per code.
                    List<MainOrders> resultsApplyOrder = ObjIMainOrder.GetMZYSZCFOrderForParamByPresCode(PresCodeStr,
                                                                        outPatId);
                    try
                    {
                        //以处方编码进行分组
                        var PresList = resultsApplyOrder.GroupBy(p => p.PresCode).ToList();
                        foreach (var pres in PresList)
                        {
                            output.Append("<Pres>");
                            foreach (var order in pres)
                            {
                                output.Append("<Order>");
                                output.Append("<MainOrderName>" + order.OrderName + "</MainOrderName>");
                                output.Append("<OrderProp>" + order.OrderProp.ToString() + "</OrderProp>");
                                output.Append("<UsageName>" + order.UsageName + "</UsageName>");
                                output.Append("<FrequencyName>" + order.FrequencyName + "</FrequencyName>");
                                output.Append("<Dose>" + order.Dose.ToString() + "</Dose>");
                                output.Append("<DoseUnit>" + order.DoseUnit + "</DoseUnit>");
                                output.Append("</Order>");
                            }
                            output.Append("</Pres>");
                        }
                        // On the success path, FlagSuc 1 and an empty Message follow the Pres
                        // groups.
                        output.Append("<FlagSuc>1</FlagSuc>");
                        output.Append("<Message></Message>");
                    }
                    catch
                    {
                        // If building the groups fails, an empty Pres is written and the reply
                        // still reports FlagSuc 1. Groups already written before the failure stay
                        // in the output.
                        output.Append("<Pres></Pres>");
                        output.Append("<FlagSuc>1</FlagSuc>");
                        output.Append("<Message></Message>");

                    }
                }
                catch (Exception error)
                {
                    // An outer failure reports the error text in Message.
                    output.Append("<flagSuc>0</flagSuc>");
                    output.Append("<Message>" + error.Message + "</Message>");
                }
                finally
                {
                    // finally closes root on every path through the try, so the reply is a
                    // complete element.
                    output.Append("</root>");
                }
                return output.ToString();
            }

            ///<summary>
            ///(复制医嘱新)，复制过来的医嘱【还需要录入和医嘱判断】
            ///</summary>
            ///<param name="OrderIDList">医嘱OrderId数组Id，逗号相隔</param>
            ///<param name="PatID">病人Id</param>
            ///<param name="CardID">病人卡Id</param>
            ///<param name="RegisterId">挂号Id</param>
            ///<param name="DocId">医生Id</param>
            ///<param name="DocRegisterId">医生看诊表Id</param>
            ///<returns></returns>
            public string LABOutOrdersCopy(string OrderIDList, string PatID, string CardID, string RegisterId, string DocRegisterId, string DocId)
            {
                StringBuilder strOut = new StringBuilder();
                string strOrderIDList = OrderIDList;
                // All four ids are converted up front with Convert.ToDecimal. A non-numeric value
                // throws FormatException to the caller before any reply is built.
                decimal patId = System.Convert.ToDecimal(PatID);
                decimal cardId = System.Convert.ToDecimal(CardID);
                decimal regId = System.Convert.ToDecimal(RegisterId);
                decimal docRegid = System.Convert.ToDecimal(DocRegisterId);
                // A null or empty id list returns the error reply at once.
                if (string.IsNullOrEmpty(strOrderIDList))
                {
                    //标准输出XMl标头
                    strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue><ErrMsg>未传入的医嘱</ErrMsg></output>");
                    return strOut.ToString();
                }
                //根据传入的OrderId，查询医嘱主表IScollection对象复制医嘱
                string[] arrOrderId = strOrderIDList.Split(',');
                IList<decimal> lstOrderIDList = new List<decimal>();
                // Each comma-separated order id is converted; an empty part, such as one after a
                // trailing comma, throws FormatException.
                for (int i = 0; i < arrOrderId.Length; i++)
                {
                    lstOrderIDList.Add(System.Convert.ToDecimal(arrOrderId[i]));
                }
                bool flagSuc = false;
                // CopyMainOrders fills tagPresCode through ref. It is returned as ReturnValue on
                // success and as ErrMsg on failure.
                string tagPresCode = "0";
                //获取医生信息
                this.hisDataObj = new ZYHISModel.HISDataObj(System.DateTime.Now);
                this.hisDataObj.UserSysId = DocId;
                ZYHISBLLComm.SystemUserBL s = new ZYHISBLLComm.SystemUserBL(this.hisDataObj);
                // An unknown DocId leaves su null, so reading su.DeptId two lines below throws
                // NullReferenceException, which is not caught here.
                ZYHISModel.SystemUser su = s.GetSystemUserById(DocId);
                this.hisDataObj.SystemUser = su;
                this.hisDataObj.DeptId = su.DeptId;
                this.hisDataObj.HospitalId = su.HospitalId;
                //复制医嘱
                ZYHISBLLComm.FaceMainOrder faceMainOrder = new ZYHISBLLComm.FaceMainOrder(this.hisDataObj);
                // Copies the listed orders to the patient, card, registration and doctor
                // registration given.
                flagSuc = faceMainOrder.CopyMainOrders(lstOrderIDList, patId, cardId, regId, docRegid, ref tagPresCode);
                //取处方号
                IList<decimal> listpat = new List<decimal>();
                listpat.Add(patId);
                ZYHISBLLComm.FaceMainOrder faceMainOrder1 = new ZYHISBLLComm.FaceMainOrder(this.hisDataObj);
                string strOrderMainId1 = faceMainOrder1.CreatePresCode(listpat);
                if (flagSuc)
                {
                    strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><output><FlagSuc>1</FlagSuc><ReturnValue>" + tagPresCode + "</ReturnValue><ErrMsg></ErrMsg></output>");
                }
                else
                {
                    strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue> <ErrMsg>" + tagPresCode + "</ErrMsg></output>");
                }
                return strOut.ToString();
            }

            /// <summary>
            /// 复制处方（新 V）
            /// </summary>
            /// <param name="presCode"></param>
            /// <param name="PatId"></param>
            /// <param name="PrescriptionType"></param>
            /// <param name="DocId"></param>
            /// <param name="RegisterId"></param>
            /// <param name="DocRegisterId"></param>
            /// <param name="CardId"></param>
            /// <returns></returns>
            public string LABOutOrdersCopyNew(string presCode, string PatId, string PrescriptionType, string DocId, string RegisterId, 
                string DocRegisterId , string CardId)
            {
                StringBuilder strOut = new StringBuilder();
                // Every reply starts with this declaration and adds one output element with
                // FlagSuc, ReturnValue and ErrMsg; failures inside the try end in that shape.
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                try
                {
                    this.hisDataObj = new ZYHISModel.HISDataObj(DateTime.Now);
                    this.hisDataObj.UserSysId = DocId;
                    ZYHISBLLComm.SystemUserBL sys = new ZYHISBLLComm.SystemUserBL(this.hisDataObj);
                    // The context is rebuilt for DocId. An unknown doctor leaves UI null, and
                    // UI.DeptId then throws, which the outer catch reports.
                    ZYHISModel.SystemUser UI = sys.GetSystemUserById(DocId);
                    this.hisDataObj.SystemUser = UI;
                    this.hisDataObj.DeptId = UI.DeptId;
                    this.hisDataObj.HospitalId = UI.HospitalId;
                    ZYHISBLLComm.Diagnose.FaceDiagnose faceDiag = new ZYHISBLLComm.Diagnose.FaceDiagnose(this.hisDataObj);
                    // Past diagnoses of the doctor registration. The first one feeds the saved
                    // prescription, so an empty list fails later at infoDiagnose[0] through the
                    // outer catch.
                    List<OutPatDiagnose> infoDiagnose = faceDiag.GetOutPatDiagnoseByRegisterIdPast(Convert.ToDecimal(DocRegisterId));
                    ZYHISDAL.Order.IOutPrescriptionInfoDAL facePres = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.Order.IOutPrescriptionInfoDAL>();

                    ZYHISBLLComm.FaceDrugInfo faceDrugInfo = new ZYHISBLLComm.FaceDrugInfo(this.hisDataObj);
                    ZYHISBLLDRUG.DrugBL BLDrug = new ZYHISBLLDRUG.DrugBL(hisDataObj);
                    //*******************复制处方和复制处方增加特病标记*************************
                    decimal patId = decimal.Parse(PatId);
                    string presCodeTemp = presCode;
                    string messageIsLab = "";
                    string messageIsInValid = "";
                    decimal price = 0;
                    IList<string> lstOrderMainId = null;

                    int CopyType = 0;
                    StringBuilder sbMessageIsLab = new StringBuilder();
                    StringBuilder sbMessageIsInValid = new StringBuilder();
                    // Lab-form rule: when this config is "1", lab items cannot be copied unless
                    // the doctor's department is exempt, as worked out below.
                    string strConfigIsLab = ZYHISBLLComm.ConfigContent.GetConfigValue("LabOrderOnAnApplicationFormForOut");
                    string chargeType = "";
                    bool IsOutCloudPrescription = false;
                    // Cloud-prescription mode needs both switches at "1"; an empty value counts as
                    // "0".
                    string openEpitPres = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("EpitaxialPrescription", "IsOpenEpitPres");
                    openEpitPres = openEpitPres == "" ? "0" : openEpitPres;
                    string openCloudPres = ZYHISBLLComm.ConfigContent.GetConfigValue("IsOpenCloudPrescription");
                    openCloudPres = openCloudPres == "" ? "0" : openCloudPres;
                    if (openEpitPres == "1" && openCloudPres == "1")
                    {
                        IsOutCloudPrescription = true;
                    }

                    // A non-empty department list turns the rule off for the listed departments:
                    // with list "10,20", DeptId "20" sets it to "0" and DeptId "30" keeps "1". An
                    // empty list keeps it on for everyone.
                    if (strConfigIsLab != null && strConfigIsLab == "1")
                    {
                        string DeptIdArray = ZYHISBLLComm.ConfigContent.GetConfigValue("DeptIdAvailableAfterApplicationFormIsOpen");
                        if (string.IsNullOrEmpty(DeptIdArray))
                        {
                            strConfigIsLab = "1";
                        }
                        else
                        {
                            string deptId = hisDataObj.DeptId;
                            string[] arrayDeptId = DeptIdArray.Split(',');
                            bool exist = arrayDeptId.Contains(deptId);
                            if (exist)
                            {
                                strConfigIsLab = "0";
                            }
                            else
                            {
                                strConfigIsLab = "1";
                            }
                        }
                    }
                    //******************************************************************
                    int presType = 0;
                    // Maps the type text to the query type: western and patent-drug prescriptions
                    // give 1, herbal 2, medical orders 3, and any other text 0.
                    if (PrescriptionType == "西药处方")
                    {
                        presType = 1;
                    }
                    else if (PrescriptionType == "成药处方")
                    {
                        presType = 1;
                    }
                    else if (PrescriptionType == "中药处方")
                    {
                        presType = 2;
                    }
                    else if (PrescriptionType == "医疗医嘱")
                    {
                        presType = 3;
                    }
                    ZYHISBLLComm.FaceOutPrescription Face = new ZYHISBLLComm.FaceOutPrescription(this.hisDataObj);
                    // Loads the source rows of presCode for this patient as table 0. The steps
                    // below edit that table in place.
                    DataSet ds = Face.GetMainOrders(patId, presCodeTemp, presType, IsOutCloudPrescription, false);
                    if (presCodeTemp != "" && lstOrderMainId != null)
                    {
                        //将可以复制的挑出来
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            if (!lstOrderMainId.Contains(ds.Tables[0].Rows[i]["MAIN_ORDER_ID"].ToString()))
                            {
                                ds.Tables[0].Rows.Remove(ds.Tables[0].Rows[i]);
                                i = i - 1;
                            }
                        }
                    }
                    if (ds.Tables.Count > 0)
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            chargeType = row["CHARGE_TYPE"].ToString();
                        }
                    }
                    //复制医嘱或处方开具医疗特病系列药品，校验当前医生是否有医疗特病处方权，控制权限，无权限不能成功复制
                    if (CopyType == 2)
                    {
                        if (ds.Tables[0].Select(" CHARGE_TYPE>10 AND CHARGE_TYPE<100").Length > 0)
                        {
                            if (!hisDataObj.SystemUser.IsMedSpecial)
                            {
                                strOut.Append("<output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue><ErrMsg>您没有医保特病处方权，无法复制处方！</ErrMsg></output>");
                                return strOut.ToString();
                            }
                        }
                    }
                    // For each row, current stock data is fetched from the execution department by
                    // DRUG_SELECT_TYPE: "1" at firm level, "2" at spec level, anything else from
                    // storage by inventory id. When found, ORDER_NAME takes the stock's drug name.
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        string drugSelectType = row["DRUG_SELECT_TYPE"].ToString();
                        decimal packageAmount = 0;
                        decimal doseAmount = 0;
                        decimal drugId = 0;
                        // DRUG_PRODUCE_ID must convert for every row, or Convert throws and the
                        // outer catch reports it.
                        decimal produceId = System.Convert.ToDecimal(row["DRUG_PRODUCE_ID"].ToString());
                        string drugCode = "";
                        string drugName = row["ORDER_NAME"].ToString();
                        ZYHISDAL.Drug.IDrugStockDAL drugInv = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IDrugStockDAL>();
                        if (drugSelectType == "1")
                        {//厂家药品规格
                            ZYHISModel.DrugStockFirmInfo item = drugInv.SelectDrugStockInfoFirm(row["EXE_DEPT_ID"].ToString(), produceId);
                            if (item != null)
                            {
                                packageAmount = item.AmountPerPackage;
                                doseAmount = item.DosePerUnit;
                                drugId = item.DrugId;
                                drugCode = item.DrugCode;
                                drugName = item.DrugName;
                            }
                        }
                        else if (drugSelectType == "2")
                        {//药品规格
                            ZYHISModel.DrugStockSpecInfo item = drugInv.SelectDrugStockInfoSpec(row["EXE_DEPT_ID"].ToString(), produceId);
                            if (item != null)
                            {
                                packageAmount = item.AmountPerPackage;
                                doseAmount = item.DosePerUnit;
                                drugId = item.DrugId;
                                drugCode = item.DrugCode;
                                drugName = item.DrugName;
                            }
                        }
                        else
                        {
                            ZYHISModel.DrugStorageInfo item = drugInv.SelectOneDrugStorageInfoByDrugInventoryId(produceId, row["EXE_DEPT_ID"].ToString());
                            if (item != null)
                            {
                                packageAmount = item.AmountPerPackage;
                                doseAmount = item.DosePerUnit;
                                drugId = item.DrugId;
                                drugCode = item.DrugCode;
                                drugName = item.DrugName;
                            }
                        }
                        // drugId stays 0 when no stock item was found, and the dose-unit lookup
                        // then runs with 0.
                        DataSet dcDoseUnit = facePres.SelDoseUnitNameByDrugId(drugId);
                        if (dcDoseUnit.Tables[0].Rows.Count != 0)
                        {
                            foreach (DataRow D in dcDoseUnit.Tables[0].Rows)
                            {
                                string DoseUnitName = D["DOSE_UNIT_NAME"].ToString();
                                messageIsInValid += DoseUnitName + ",";
                            }
                        }
                        row["ORDER_NAME"] = drugName;
                    }
                    ZYHISBLLComm.DICT.SpeedUnitBL speedUnitBLL = new ZYHISBLLComm.DICT.SpeedUnitBL(hisDataObj);
                    Dictionary<string, decimal> allSpeedUnit = speedUnitBLL.GetAllSpeedUnit();
                    // For western and patent-drug prescriptions, stored speeds are converted for
                    // editing: SPEED is divided by the factor of the unit named in SPEED_TEXT.
                    if (presType == 1)
                    {
                        foreach (DataRow dtItem in ds.Tables[0].Rows)
                        {
                            // Speeds of 0 or -1 are cleared to 0 with an empty text.
                            if (Convert.ToDecimal(dtItem["SPEED"].ToString()) != Decimal.Zero && Convert.ToDecimal(dtItem["SPEED"].ToString()) != decimal.MinusOne)
                            {
                                decimal beishu2 = decimal.MinusOne;
                                string minSpeedValueTemp = "";
                                // SPEED_TEXT must split on one space into exactly two parts, range
                                // then unit. For example "1-2 u" keeps "1-2" aside and leaves "u"
                                // as the text; any other shape clears the speed and skips to the
                                // next row.
                                if (dtItem["SPEED_TEXT"].ToString().Split(' ').Length == 2)
                                {
                                    minSpeedValueTemp = dtItem["SPEED_TEXT"].ToString().Split(' ')[0];
                                    dtItem["SPEED_TEXT"] = (dtItem["SPEED_TEXT"].ToString().Split(' ')[1]);
                                }
                                else
                                {
                                    dtItem["SPEED"] = 0;
                                    dtItem["SPEED_TEXT"] = "";
                                    continue;
                                }

                                // The unit text picks its factor from the speed-unit table. With
                                // no matching key, beishu2 stays -1.
                                foreach (KeyValuePair<string, decimal> dic in allSpeedUnit)
                                {
                                    if (dtItem["SPEED_TEXT"].ToString() == dic.Key)
                                    {
                                        beishu2 = dic.Value;
                                        break;
                                    }
                                }
                                // Example with a factor of 60: SPEED 120 becomes 2.
                                // GetParamPrescriptionWM later multiplies by the same factor and
                                // gets 120 back.
                                dtItem["SPEED"] = Convert.ToDecimal(dtItem["SPEED"]) / beishu2;
                                // A negative SPEED_MAX becomes "-1". Otherwise it is divided and
                                // floored only when the kept range has two parts around '-':
                                // SPEED_MAX 150 with factor 60 gives 2, and a single value sets
                                // "-1".
                                if (Convert.ToDecimal(dtItem["SPEED_MAX"]) < decimal.Zero)
                                {
                                    dtItem["SPEED_MAX"] = "-1";
                                }
                                else
                                {
                                    if (minSpeedValueTemp != "" && minSpeedValueTemp.Split('-').Length == 2)
                                    {
                                        dtItem["SPEED_MAX"] = Math.Floor(Convert.ToDecimal(dtItem["SPEED_MAX"]) / beishu2);
                                    }
                                    else
                                    {
                                        dtItem["SPEED_MAX"] = "-1";
                                    }
                                }
                            }
                            else
                            {
                                dtItem["SPEED"] = 0;
                                dtItem["SPEED_TEXT"] = "";
                            }
                        }
                    }
                    // Medical-order prescriptions are checked against the order dictionary; the
                    // other types have their drug prices refreshed instead.
                    if (presType == 3)
                    {
                        // Surcharge switch: when it is "1", the dictionary price replaces the row
                        // price only if the item has no surcharge rows and its SPEC is not a
                        // derived-surcharge type.
                        string config = ZYHISBLLComm.ConfigXTGL.GetConfigValueForValue("ChargePriceConfig", "IsOpenSurchargeFunciton");
                        ZYHISDAL.COMM.IChargePriceDAL chargePriceDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IChargePriceDAL>();
                        ZYHISBLLComm.FaceDictOrders BLDictOrders = new ZYHISBLLComm.FaceDictOrders(hisDataObj);
                        var IsLab = "";
                        var IsInvalid = "";
                        DataTable table = ds.Tables[0].Clone();
                        table.Clear();
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            decimal scOrderId = Convert.ToDecimal(dr["ORDER_ID"]);
                            // A null dictionary entry makes the IsLab or IsModify read below
                            // throw, which ends the copy through the outer catch.
                            ZYHISModel.DictOrders DictOrd = BLDictOrders.GetDictOrders(scOrderId);
                            if (DictOrd != null)
                            {
                                dr["ORDER_NAME"] = DictOrd.OrdersName;
                            }
                            // With the lab rule on, lab items are collected by MAIN_ORDER_ID with
                            // a trailing comma, named in brackets for the message, and skipped.
                            if (strConfigIsLab == "1" && DictOrd.IsLab)
                            {
                                IsLab += dr["MAIN_ORDER_ID"] == null ? "" : dr["MAIN_ORDER_ID"].ToString() + ",";
                                sbMessageIsLab.Append("【" + (dr["ORDER_NAME"] == null ? "" : dr["ORDER_NAME"].ToString()) + "】");
                                continue;
                            }
                            else
                            {
                                // Items whose price may not be changed are reset to the dictionary
                                // price, subject to the surcharge rule.
                                if (!DictOrd.IsModify)//价格是否允许修改
                                {
                                    if (config == "1")
                                    {
                                        DataSet ds2 = chargePriceDAL.SelectSurcharge(scOrderId, "2");

                                        //非加价价格且无毒麻标记收费系数时，使用字典价格
                                        if ((ds2 == null || ds2.Tables[0] == null || ds2.Tables[0].Rows.Count <= 0)
                                            && !chargePriceDAL.SelectIsDeriveSurchargeType(dr["SPEC"].ToString()))
                                        {
                                            dr["PRICE"] = DictOrd.Price;
                                        }
                                    }
                                    else
                                    {
                                        dr["PRICE"] = DictOrd.Price;
                                    }

                                }

                                // Invalidated items are still priced, but they are collected for
                                // the refusal message.
                                if (DictOrd.IsInvalid)
                                {
                                    IsInvalid += dr["MAIN_ORDER_ID"] == null ? "" : dr["MAIN_ORDER_ID"].ToString() + ",";
                                    sbMessageIsInValid.Append("【" + (dr["ORDER_NAME"] == null ? "" : dr["ORDER_NAME"].ToString()) + "】");
                                }
                            }

                        }
                        // When any item was flagged, the table is rebuilt without those
                        // MAIN_ORDER_IDs: flags on 5 and 8 give "5,8" and a NOT IN (5,8) filter.
                        if (sbMessageIsLab.ToString() != "" || sbMessageIsInValid.ToString() != "")
                        {
                            string listMainOrderId = (IsLab + IsInvalid).TrimEnd(',');
                            DataRow[] drList = ds.Tables[0].Select(" MAIN_ORDER_ID  NOT IN (" + listMainOrderId + ")");
                            foreach (DataRow dr in drList)
                            {
                                table.ImportRow(dr);
                            }
                            // The filtered table replaces the original as table 0.
                            ds.Tables.RemoveAt(0);
                            ds.Tables.Add(table);
                        }
                    }
                    else
                    {
                        ZYHISBLLComm.FaceDrugInfo baseDrug = new ZYHISBLLComm.FaceDrugInfo(hisDataObj);
                        // Drug rows get a current price. For firm-level drugs the reduce lookup
                        // can switch to another produce id, and the last key it returns is kept.
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            //药品
                            int drugType = Convert.ToInt32(dr["DRUG_SELECT_TYPE"]);
                            decimal rugProId = Convert.ToDecimal(dr["DRUG_PRODUCE_ID"]);
                            string storageId = dr["EXE_DEPT_ID"].ToString();
                            decimal qua = Convert.ToDecimal(dr["QUANTITY"].ToString());
                            decimal batchId = Convert.ToDecimal(dr["BATCH_ID"]);
                            if (drugType == 1)
                            {//厂家
                                Dictionary<decimal, decimal> dicDrugProId = baseDrug.GetDrugProduceIdForReduce(storageId, rugProId, qua, drugType);
                                if (dicDrugProId != null)
                                {
                                    foreach (KeyValuePair<decimal, decimal> kp in dicDrugProId)
                                    {
                                        rugProId = kp.Key;
                                    }
                                }
                            }
                            // newPrice is the fallback when the stock lookups below fail.
                            decimal newPrice = baseDrug.GetNewDrugPrice(drugType, rugProId, storageId);
                            try
                            {
                                decimal drugProduceId = Convert.ToDecimal(dr["DRUG_PRODUCE_ID"].ToString());
                                string drugSelectType = dr["DRUG_SELECT_TYPE"].ToString();
                                // For types "1" and "2", the price is the firm stock price of the
                                // last key from the reduce lookup. Any exception falls back to
                                // newPrice.
                                if (drugSelectType == "1" || drugSelectType == "2")
                                {
                                    Dictionary<decimal, decimal> dicDrug = faceDrugInfo.GetDrugProduceIdForReduce(dr["EXE_DEPT_ID"].ToString(), drugProduceId, Convert.ToDecimal(dr["QUANTITY"]), Convert.ToInt32(drugType));
                                    foreach (KeyValuePair<decimal, decimal> keyitem in dicDrug)
                                    {
                                        ZYHISModel.DrugStockFirmInfo item = faceDrugInfo.GetDrugStockInfoFirm(dr["EXE_DEPT_ID"].ToString(), keyitem.Key);
                                        price = item.Price;
                                    }
                                }
                                else
                                {
                                    price = newPrice;
                                }
                            }
                            catch
                            {
                                price = newPrice;
                            }
                            // If writing the price fails, newPrice is written instead, unless it
                            // is -1.
                            try
                            {
                                dr["PRICE"] = price;
                            }
                            catch
                            {
                                if (newPrice != decimal.MinusOne)
                                {
                                    dr["PRICE"] = newPrice;
                                }
                            }
                            //重新获取批次信息
                            if (batchId != decimal.MinusOne)
                            {
                                // A row tied to a batch is repriced from that batch's
                                // RETAIL_PRICE, overriding the price set above. If the batch is
                                // gone or no batches are listed, BATCH_ID is reset to -1 and the
                                // computed price stays.
                                ZYHISBLLComm.ParamQueryBath queryBah = new ZYHISBLLComm.ParamQueryBath()
                                {
                                    drugSpecId = rugProId,
                                    DeptId = storageId,
                                    IsBathZero = false
                                };
                                DataSet dsBatch = baseDrug.GetDrugBatchInfo(queryBah, drugType);
                                if (dsBatch != null && dsBatch.Tables[0] != null && dsBatch.Tables[0].Rows.Count > 0)
                                {
                                    DataRow[] drs = dsBatch.Tables[0].Select("ID=" + batchId.ToString());
                                    if (drs.Length > 0)
                                    {
                                        dr["PRICE"] = Convert.ToDecimal(drs[0]["RETAIL_PRICE"]);
                                    }
                                    else
                                    {
                                        //如果该批次信息已不存在，需要将批次信息置为默认值
                                        dr["BATCH_ID"] = -1;
                                    }
                                }
                                else
                                {
                                    dr["BATCH_ID"] = -1;
                                }
                            }
                        }


                        //*****************复制西药医嘱或，是否开具网外处方进行权限控制********************
                        if (CopyType == 2)
                        {
                            DataSet dsSpecialDrug = faceDrugInfo.getOutNetworkSpecialDrugInfo(presCodeTemp);
                            if (dsSpecialDrug != null && dsSpecialDrug.Tables[0].Rows.Count > 0)
                            {
                                string msg = "";
                                foreach (DataRow drSpecialDrug in dsSpecialDrug.Tables[0].Rows)
                                {
                                    msg += drSpecialDrug["ORDER_NAME"].ToString() + ",";
                                }
                                if (msg != "")
                                {
                                    strOut.Append("<output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue><ErrMsg>无权限使用的药品：" + msg.Substring(0, msg.Length - 1) + "</ErrMsg></output>");
                                    return strOut.ToString();
                                }
                            }
                        }
                        //*************************************************************************************
                    }
                    DataTable dtDetail = null;
                    // Medical orders go through ReSetDataSetForCureMainOrder, which also fills
                    // messageIsLab; drug prescriptions use table 0 as it is.
                    if (presType == 3)
                    {
                        dtDetail = Face.ReSetDataSetForCureMainOrder(ds, ref messageIsLab);
                        // Lab items block the copy, and the reply fails naming them. A
                        // messageIsLab of exactly "0" first becomes empty through Substring(1, 0).
                        if (sbMessageIsLab.ToString() != "")
                        {
                            sbMessageIsLab.Append("必须开申请单录入,不能复制！");
                            if (messageIsLab == "0")
                            {
                                messageIsLab = messageIsLab.Substring(1, messageIsLab.Length - 1);
                            }
                            messageIsLab += sbMessageIsLab.ToString();
                            strOut.Append("<output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue><ErrMsg>" + messageIsLab + "</ErrMsg></output>");
                            return strOut.ToString();
                        }

                        // With no lab items, invalidated items block the copy the same way.
                        if (sbMessageIsInValid.ToString() != "")
                        {
                            sbMessageIsInValid.Append("已作废，不能复制！");
                            if (messageIsLab == "0")
                            {
                                messageIsLab = messageIsLab.Substring(1, messageIsLab.Length - 1);
                            }
                            messageIsLab += sbMessageIsInValid.ToString();
                            strOut.Append("<output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue><ErrMsg>" + messageIsLab + "</ErrMsg></output>");
                            return strOut.ToString();
                        }
                    }
                    else
                    {
                        dtDetail = ds.Tables[0];
                    }
                    //插入数据库
                    ZYHISBLLComm.Order.ParamMainOrders ObjData = null;
                    // Builder choice: western uses GetParamPrescriptionWM, herbal
                    // GetParamPrescriptionTCM, and every other type, patent drugs included,
                    // GetParamPrescriptionOC. infoDiagnose[0] throws when there is no past
                    // diagnosis, and the outer catch handles it.
                    if (PrescriptionType == "西药处方")
                    {
                        ObjData = GetParamPrescriptionWM(dtDetail,
                                            DocId, PatId, RegisterId, DocRegisterId, CardId,
                                            infoDiagnose[0]);
                    }
                    else if (PrescriptionType == "中药处方")
                    {
                        ObjData = GetParamPrescriptionTCM(dtDetail,
                                            DocId, PatId, RegisterId, DocRegisterId, CardId,
                                            infoDiagnose[0],presCode);
                    }
                    else
                    {
                        ObjData = GetParamPrescriptionOC(dtDetail,
                                            DocId, PatId, RegisterId, DocRegisterId, CardId,
                                            infoDiagnose[0]);
                    }

                    ZYHISBLLComm.FaceOutPrescription BLL = new ZYHISBLLComm.FaceOutPrescription(this.hisDataObj);
                    string presCode2 = "";
                    string messge = "";
                    try
                    {
                        // Saving returns the new prescription code. An exception here is reported
                        // with its own message and does not reach the outer catch.
                        presCode2 = BLL.SaveOutPrescription(ObjData);
                    }
                    catch (Exception ex)
                    {
                        messge = ex.Message;
                    }
                    // Success gives FlagSuc 1 with the new code as ReturnValue.
                    if (messge == "")
                    {
                        strOut.Append("<output><FlagSuc>1</FlagSuc><ReturnValue>" + presCode2 + "</ReturnValue><ErrMsg></ErrMsg></output>");
                    }
                    else
                    {
                        strOut.Append("<output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue><ErrMsg>" + messge + "</ErrMsg></output>");
                    }
                }
                catch (System.Exception Error)
                {
                    //获取标准的错误输出
                    strOut.Append("<output><FlagSuc>0</FlagSuc><ReturnValue></ReturnValue><ErrMsg>" + Error.Message + "</ErrMsg></output>");
                }
                return strOut.ToString();
            }


            /// <summary>
            /// Turns the prepared rows of a western prescription into ParamMainOrders for
            /// SaveOutPrescription. Each row becomes one MainOrders carrying its ids, amounts,
            /// charge class and speed converted back to stored units. Prescription-level fields and
            /// a copy of the passed diagnosis are added, and config switches shape the charge class
            /// and the symptom fields.
            /// </summary>
            private ZYHISBLLComm.Order.ParamMainOrders GetParamPrescriptionWM(DataTable dtDetail,
                                                string DocId, string OutPatId, string RegisterIdTemp, string DocRegisterIdTemp, string CardIdTemp, ZYHISModel.OutPatDiagnose infoDiagnose)
            {
                IList<MainOrders> lstMainOrders = new List<MainOrders>();
                ZYHISBLLComm.DICT.SpeedUnitBL speedUnitBLL = new ZYHISBLLComm.DICT.SpeedUnitBL(hisDataObj);
                Dictionary<string, decimal> allSpeedUnit = speedUnitBLL.GetAllSpeedUnit();
                // flagMulty is fixed at 1, so every item takes DAYS_COUNT from the first row.
                int flagMulty = 1;
                // The first row supplies the days, charge class and recipe id for all items; an
                // empty table throws here.
                int daysCount = Convert.ToInt32(dtDetail.Rows[0]["DAYS_COUNT"]);
                decimal patId = Convert.ToDecimal(OutPatId);
                decimal regId = Convert.ToDecimal(RegisterIdTemp);
                decimal DocRegId = Convert.ToDecimal(DocRegisterIdTemp);
                decimal cardId = Convert.ToDecimal(CardIdTemp);
                int chargeClassId = Convert.ToInt32(dtDetail.Rows[0]["CHARGE_CLASS_ID"]);
                int recordId = Convert.ToInt32(dtDetail.Rows[0]["RECIPE_ID"]);
                // An empty self-pay class config counts as "0", in which case self-pay items keep
                // the row's class.
                string strConfigSafeChargeClassId = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("NewPrescriptionInConfig", "SafeChargeClassId");
                strConfigSafeChargeClassId = (strConfigSafeChargeClassId == "" ? "0" : strConfigSafeChargeClassId);
                string openChoicePharmacyFlow = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("EpitaxialPrescription", "IsOpenChoicePharmacyFlow");
                openChoicePharmacyFlow = openChoicePharmacyFlow == "" ? "0" : openChoicePharmacyFlow;

                int isLimitWithdrawClassOfSafe = Convert.ToInt32(strConfigSafeChargeClassId);
                string SpecialDrgID = "-1";
                int recipePrintCount = 1;
                string presCustomClassId = "-1";
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    MainOrders secItem = new MainOrders();
                    secItem.OrderMainId = Convert.ToDecimal(dtDetail.Rows[i]["ORDER_MAIN_ID"]);
                    secItem.OrderName = dtDetail.Rows[i]["ORDER_NAME"].ToString();
                    //追加医嘱:可多条,后加在前,后面的追加医嘱不能修改药品，其他都可以修改
                    secItem.OrderProp = (dtDetail.Rows[i]["ORDER_PROP"].ToString() == "9") ? 9 : 1;
                    secItem.OrderStatus = 0;
                    secItem.OrderSource = Convert.ToInt32(dtDetail.Rows[i]["ORDER_SOURCE"].ToString());
                    if (flagMulty == 1)
                    {//如果是追加医嘱则维持继承方案天数不变
                        secItem.DaysCount = daysCount;
                    }
                    else
                    {
                        secItem.DaysCount = Convert.ToInt32(dtDetail.Rows[i]["DAYS_COUNT"]);
                    }
                    secItem.PatId = patId;
                    secItem.Price = Convert.ToDecimal(dtDetail.Rows[i]["PRICE"]);
                    secItem.Quantity = Convert.ToDecimal(dtDetail.Rows[i]["QUANTITY"]);
                    secItem.RegisterId = regId;
                    secItem.DocRegisterId = DocRegId;

                    secItem.SelfBurdenRatio = Convert.ToDecimal(dtDetail.Rows[i]["SELF_BURDEN_RATIO"]);
                    secItem.SkinTest = 0;
                    secItem.Spec = dtDetail.Rows[i]["SPEC"].ToString();
                    // A usable SPEED, meaning not -1, 0 or blank, is multiplied back by its unit
                    // factor: 2 with factor 60 gives 120. With no matching unit the factor stays
                    // -1.
                    if (!(dtDetail.Rows[i]["SPEED"].ToString() == "-1") && !(dtDetail.Rows[i]["SPEED"].ToString() == "0")
                    && (!(dtDetail.Rows[i]["SPEED"].ToString().Trim() == "")))
                    {
                        decimal beishu = -1;
                        foreach (KeyValuePair<string, decimal> dic in allSpeedUnit)
                        {
                            if (dtDetail.Rows[i]["SPEED_TEXT"].ToString() == dic.Key)
                            {
                                beishu = dic.Value;
                                break;
                            }
                        }
                        secItem.Speed = Convert.ToDecimal(dtDetail.Rows[i]["SPEED"]) * beishu;
                    }
                    else
                    {
                        secItem.Speed = -1;
                        secItem.SpeedText = "";
                    }
                    // SPEED_MAX is converted the same way, unless it is -1, 0, blank, or one of
                    // those values printed with nine decimal places.
                    if (!(dtDetail.Rows[i]["SPEED_MAX"].ToString() == "-1") && !(dtDetail.Rows[i]["SPEED_MAX"].ToString() == "0")
                     && (!(dtDetail.Rows[i]["SPEED_MAX"].ToString().Trim() == ""))
                     && !(dtDetail.Rows[i]["SPEED_MAX"].ToString() == "0.000000000")
                    && !(dtDetail.Rows[i]["SPEED_MAX"].ToString() == "-1.000000000"))
                    {
                        decimal beishu = -1;
                        foreach (KeyValuePair<string, decimal> dic in allSpeedUnit)
                        {
                            if (dtDetail.Rows[i]["SPEED_TEXT"].ToString() == dic.Key)
                            {
                                beishu = dic.Value;
                                break;
                            }
                        }
                        secItem.SpeedMax = Convert.ToDecimal(dtDetail.Rows[i]["SPEED_MAX"]) * beishu;
                    }
                    else
                    {
                        secItem.SpeedMax = -1;
                        secItem.SpeedText = "";
                    }
                    // SpeedText is recomputed from the table values after both branches, so the
                    // empty texts set above are overwritten. The all-zero form is then cleared to
                    // empty.
                    secItem.SpeedText = speedUnitBLL.GetSpeedText(dtDetail.Rows[i]["SPEED"].ToString(), dtDetail.Rows[i]["SPEED_MAX"].ToString(),
                                    dtDetail.Rows[i]["SPEED_MAX"].ToString());
                    if (secItem.SpeedText == "0-0.000000000 0.000000000")
                    {
                        secItem.SpeedText = "";
                    }
                    secItem.Unit = dtDetail.Rows[i]["UNIT"].ToString();

                    // Amount is price times quantity: 3.5 at quantity 4 gives 14.
                    secItem.Amount = secItem.Price * secItem.Quantity;

                    secItem.BillDeptId = hisDataObj.DeptId;
                    secItem.CardId = cardId;
                    try
                    {
                        // FLAG_ZIFEI "1" marks self-pay; a missing column or any other failure
                        // gives false.
                        secItem.IsZiFei = Convert.ToBoolean(((dtDetail.Rows[i]["FLAG_ZIFEI"].ToString() == "1") ? 1 : 0));
                    }
                    catch (Exception)
                    {
                        secItem.IsZiFei = false;
                    }
                    try
                    {
                        // Self-pay items take the configured class when it is non-zero: config "5"
                        // sends them to class 5, and config "0" leaves the row's class.
                        if (secItem.IsZiFei)
                        {
                            if (isLimitWithdrawClassOfSafe != 0)
                            {
                                secItem.ChargeClassId = isLimitWithdrawClassOfSafe;
                            }
                            else
                            {
                                secItem.ChargeClassId = chargeClassId;
                            }
                        }
                        else
                        {
                            secItem.ChargeClassId = chargeClassId;
                        }
                    }
                    catch (Exception)
                    {
                        secItem.ChargeClassId = chargeClassId;
                    }
                    secItem.ChargeType = Convert.ToInt32(dtDetail.Rows[i]["CHARGE_TYPE"]);
                    secItem.CreateTime = hisDataObj.DateTimeNow;
                    secItem.DocSysId = hisDataObj.UserSysId;
                    secItem.DoseUnit = dtDetail.Rows[i]["DOSE_UNIT"].ToString();
                    secItem.ExeDeptId = dtDetail.Rows[i]["EXE_DEPT_ID"].ToString();
                    secItem.ExeSysId = "";
                    secItem.HospitalId = hisDataObj.HospitalId;
                    secItem.IsInvalid = false;
                    secItem.Memo = dtDetail.Rows[i]["MEMO"].ToString();
                    secItem.StopTime = hisDataObj.DateTimeNow;
                    secItem.StopDocId = "";
                    secItem.StopDeptId = "";
                    secItem.DrugProduceId = Convert.ToDecimal(dtDetail.Rows[i]["DRUG_PRODUCE_ID"]);
                    secItem.DrugSelectType = Convert.ToInt32(dtDetail.Rows[i]["DRUG_SELECT_TYPE"]);
                    //中药的剂数，中药处方用法等
                    secItem.SetCount = 0;
                    //中药的场方用法等
                    secItem.UsagesForHerbalId = 0;
                    secItem.RecipeId = recordId;
                    secItem.Dose = Convert.ToDecimal(dtDetail.Rows[i]["DOSE"]);
                    secItem.UsageId = Convert.ToInt32(dtDetail.Rows[i]["USAGE_ID"]);
                    secItem.FrequencyId = Convert.ToInt32(dtDetail.Rows[i]["FREQUENCY_ID"]);
                    secItem.SkinTestTypeId = Convert.ToInt32(dtDetail.Rows[i]["SKIN_TEST_TYPE_ID"]);
                    secItem.DocRegisterId = DocRegId;
                    secItem.NetworkRangeSign = Convert.ToInt32(dtDetail.Rows[i]["NETWORK_RANGE_SIGN"]);
                    secItem.TemplateId = Convert.ToDecimal(dtDetail.Rows[i]["TEMPLATE_ID"]);
                    secItem.ModuleId = "4";
                    secItem.SkinTest = Convert.ToInt32(dtDetail.Rows[i]["SKIN_TEST"]);
                    //医嘱对应牙位信息
                    secItem.MainOrdersVsToothList = new ZYHISModel.Order.MainOrdersVsTooth()
                    {
                        MainOrderId = -1 //医嘱表没有插入成功之前默认为-1，以便区分
                    };
                    // The tooth columns are optional; if they are missing, both values stay empty.
                    try
                    {
                        secItem.MainOrdersVsToothList.ToothId = dtDetail.Rows[i]["ToothId"].ToString();
                        secItem.MainOrdersVsToothList.ToothImg = dtDetail.Rows[i]["ToothImg"].ToString();
                    }
                    catch (Exception)
                    {
                        secItem.MainOrdersVsToothList.ToothId = "";
                        secItem.MainOrdersVsToothList.ToothImg = "";
                    }
                    decimal SameDayMedicationNum = -1;
                    // A value that does not parse gives 0, because TryParse writes 0 on failure,
                    // so the -1 start value is never kept.
                    if (!decimal.TryParse(dtDetail.Rows[i]["SAMEDAY_MEDICATION_NUM"].ToString(), out SameDayMedicationNum))
                    {
                    }
                    secItem.SameDayMedicationNum = SameDayMedicationNum;
                    try
                    {
                        // BATCH_ID falls back to -1 when it is missing or cannot be converted.
                        secItem.BatchId = Convert.ToDecimal(dtDetail.Rows[i]["BATCH_ID"]);
                    }
                    catch (Exception)
                    {
                        secItem.BatchId = -1;
                    }
                    try
                    {
                        secItem.YPID = "";
                    }
                    catch (Exception)
                    {
                        secItem.YPID = "";
                    }
                    secItem.IsOut = false;
                    try
                    {
                        // FLAG_RESCUE "1" marks a rescue order. CreateSysTime is set on both
                        // paths.
                        secItem.IsRescueOrder = (dtDetail.Rows[i]["FLAG_RESCUE"].ToString() == "1" ? true : false);
                        secItem.CreateSysTime = hisDataObj.DateTimeNow;
                    }
                    catch (Exception)
                    {
                        secItem.IsRescueOrder = false;
                        secItem.CreateSysTime = hisDataObj.DateTimeNow;
                    }
                    lstMainOrders.Add(secItem);
                }
                ZYHISBLLComm.Order.ParamMainOrders OBjData = new ZYHISBLLComm.Order.ParamMainOrders();
                OBjData.MainOrdersList = lstMainOrders;
                OBjData.SpecialType = 0;
                OBjData.PatId = lstMainOrders[0].PatId;
                OBjData.PrescriptionType = "西药处方";
                var diagnose = new Dictionary<decimal, string>();
                OBjData.Diagnose = diagnose;
                OBjData.CardId = cardId;
                try
                {
                    // PAT_WEIGHT comes from the first row and falls back to 0; the suffer date
                    // below falls back to 1900-01-01 when reading it throws.
                    OBjData.PatWeight = Convert.ToDecimal(dtDetail.Rows[0]["PAT_WEIGHT"]);
                }
                catch (Exception)
                {
                    OBjData.PatWeight = 0;
                }
                try
                {
                    OBjData.SufferData = infoDiagnose.SufferData;
                }
                catch (Exception)
                {
                    OBjData.SufferData = Convert.ToDateTime("1900-01-01");
                }
                OBjData.PrescriptionMemo = dtDetail.Rows[0]["PRESCRIPTION_MEMO"].ToString();

                string strConfigDiagnoseType = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                string strConfigChineSaveMainDiag = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "IsOpenChineSaveMainDiag");
                if (string.IsNullOrEmpty(strConfigChineSaveMainDiag))
                {
                    strConfigChineSaveMainDiag = "0";
                }
                String strConfigExistChinaTraditionalMedMustEnterTraDiagnose = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("NewPrescriptionInConfig", "ExistChinaTraditionalMedMustEnterTraDiagnose");
                if (strConfigExistChinaTraditionalMedMustEnterTraDiagnose == "")
                {
                    strConfigExistChinaTraditionalMedMustEnterTraDiagnose = "0";
                }
                string OpenNewPresDiagnose = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "IsOpenNewPresDiagnose");
                OpenNewPresDiagnose = OpenNewPresDiagnose == "" ? "0" : OpenNewPresDiagnose;
                ZYHISModel.OutPatDiagnose diag = new ZYHISModel.OutPatDiagnose();
                // The diagnosis is copied field by field into a new object. Null or empty names
                // become "", and ids go through Convert.ToDecimal.
                diag.DiagnoseId1 = Convert.ToDecimal(infoDiagnose.DiagnoseId1);
                diag.DiagnoseId2 = Convert.ToDecimal(infoDiagnose.DiagnoseId2);
                diag.DiagnoseId3 = Convert.ToDecimal(infoDiagnose.DiagnoseId3);
                diag.DiagnoseId4 = Convert.ToDecimal(infoDiagnose.DiagnoseId4);
                diag.DiagnoseId5 = Convert.ToDecimal(infoDiagnose.DiagnoseId5);
                diag.DiagnoseId6 = Convert.ToDecimal(infoDiagnose.DiagnoseId6);
                diag.DiagnoseName1 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName1) ? "" : infoDiagnose.DiagnoseName1;
                diag.DiagnoseName2 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName2) ? "" : infoDiagnose.DiagnoseName2;
                diag.DiagnoseName3 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName3) ? "" : infoDiagnose.DiagnoseName3;
                diag.DiagnoseName4 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName4) ? "" : infoDiagnose.DiagnoseName4;
                diag.DiagnoseName5 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName5) ? "" : infoDiagnose.DiagnoseName5;
                diag.DiagnoseName6 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName6) ? "" : infoDiagnose.DiagnoseName6;
                diag.DiagnoseIdChinMed = Convert.ToDecimal(infoDiagnose.DiagnoseIdChinMed);
                diag.DiagnoseNameChinMed = string.IsNullOrEmpty(infoDiagnose.DiagnoseNameChinMed) ? "" : infoDiagnose.DiagnoseNameChinMed;
                diag.DiagnoseIdWestMed = Convert.ToDecimal(infoDiagnose.DiagnoseIdWestMed);
                diag.DiagnoseNameWestMed = string.IsNullOrEmpty(infoDiagnose.DiagnoseNameWestMed) ? "" : infoDiagnose.DiagnoseNameWestMed;
                diag.DiagnoseIdSymptom = Convert.ToDecimal(infoDiagnose.DiagnoseIdSymptom);
                diag.DiagnoseNameSymptom = string.IsNullOrEmpty(infoDiagnose.SyndromeName) ? "" : infoDiagnose.SyndromeName;
                decimal diagnoseIDTemp = -1;
                string diagnoseNameTemp = "";
                decimal diagnoseIDTemp2 = -1;
                string diagnoseNameTemp2 = "";
                if (strConfigDiagnoseType == "2" && strConfigChineSaveMainDiag == "1")
                {
                    try
                    {
                        if (OBjData.PrescriptionType == "西药处方")
                        {
                            diagnoseIDTemp = diag.DiagnoseIdChinMed;
                            diagnoseNameTemp = diag.DiagnoseNameChinMed;
                            diag.DiagnoseIdChinMed = diagnoseIDTemp;
                            diag.DiagnoseNameChinMed = diagnoseNameTemp;

                        }
                        else if (OBjData.PrescriptionType == "成药处方")
                        {
                            diagnoseIDTemp2 = diag.DiagnoseIdWestMed;
                            diagnoseNameTemp2 = diag.DiagnoseNameWestMed;
                            diag.DiagnoseIdWestMed = diagnoseIDTemp2;
                            diag.DiagnoseNameWestMed = diagnoseNameTemp2;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                OBjData.OutPatDiagnoseModel = diag;
                // The symptom fields are filled only when the new prescription diagnosis is off or
                // DiagnoseType is "1".
                if (OpenNewPresDiagnose == "0" || strConfigDiagnoseType == "1")
                {
                    OBjData.SymptomId = diag.DiagnoseIdSymptom;
                    OBjData.SymptomName = diag.DiagnoseNameSymptom;
                }
                // The agent fields come from the first row; AGENT_TELEPHONE may be missing, and
                // then it is empty.
                OBjData.AgentIDCard = dtDetail.Rows[0]["AGENT_IDENTITY_CARD"].ToString();
                OBjData.AgentName = dtDetail.Rows[0]["AGENT_NAME"].ToString();
                try
                {
                    OBjData.AgentPhone = dtDetail.Rows[0]["AGENT_TELEPHONE"].ToString();
                }
                catch
                {
                    OBjData.AgentPhone = "";
                }
                // SpecialDrgID "-1", print count 1 and custom class "-1" are fixed values for
                // every copy.
                OBjData.SpecialDrgID = SpecialDrgID;
                OBjData.PrintCount = recipePrintCount;
                var v = true;
                OBjData.IsNeedSaveDiagnosis = v;
                OBjData.PresCustomClassId = presCustomClassId;
                return OBjData;
            }

            //中药处方
            private ZYHISBLLComm.Order.ParamMainOrders GetParamPrescriptionTCM(DataTable dtDetail,
                                                string DocId, string OutPatId, string RegisterIdTemp, string DocRegisterIdTemp, string CardIdTemp, ZYHISModel.OutPatDiagnose infoDiagnose,string presCode)
            {
                // Builds the herbal prescription's save parameters. Prescription-wide values come
                // from the first row: days, class, recipe, dose count, memo, and ointment and
                // decoction ids. Every item joins group 1, and the ointment-side rows of the
                // source presCode are copied over.
                IList<MainOrders> lstMainOrders =
                    new List<MainOrders>();
                int daysCount = Convert.ToInt32(dtDetail.Rows[0]["DAYS_COUNT"]);
                decimal patId = Convert.ToDecimal(OutPatId);
                decimal regId = Convert.ToDecimal(RegisterIdTemp);
                decimal cardId = Convert.ToDecimal(CardIdTemp);
                int chargeClassId = Convert.ToInt32(dtDetail.Rows[0]["CHARGE_CLASS_ID"]);
                int recordId = Convert.ToInt32(dtDetail.Rows[0]["RECIPE_ID"]);
                // The first row's SET_COUNT is the dose count for every item and for the
                // prescription.
                int chineseSetCount = Convert.ToInt32(dtDetail.Rows[0]["SET_COUNT"]);
                string messageIsInValid = dtDetail.Rows[0]["MEMO"].ToString();
                decimal DocRegId = Convert.ToDecimal(DocRegisterIdTemp);
                string strConfigSafeChargeClassId = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("NewPrescriptionInConfig", "SafeChargeClassId");
                strConfigSafeChargeClassId = (strConfigSafeChargeClassId == "" ? "0" : strConfigSafeChargeClassId);
                string openChoicePharmacyFlow = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("EpitaxialPrescription", "IsOpenChoicePharmacyFlow");
                openChoicePharmacyFlow = openChoicePharmacyFlow == "" ? "0" : openChoicePharmacyFlow;
                int isLimitWithdrawClassOfSafe = Convert.ToInt32(strConfigSafeChargeClassId);
                string SpecialDrgID = "-1";
                int recipePrintCount = 1;
                var presCustomClassId = "-1";
                // The ointment and decoction method ids are read from the first row and set on the
                // prescription.
                decimal ointmentSide = Convert.ToDecimal(dtDetail.Rows[0]["OINTMENT_SIDE_TYPE_ID"]);//方剂外敷药方式
                decimal decoctingMethod = Convert.ToDecimal(dtDetail.Rows[0]["DECOCTING_METHOD_ID"]);//煎药方法

                ZYHISDAL.Order.IOutPrescriptionInfoDAL outPresDAL = ZYHISDAL.ClassBuilder.GetInstance().GetClass<ZYHISDAL.Order.IOutPrescriptionInfoDAL>();
                // The ointment-side records of the source prescription are copied one by one into
                // new objects.
                DataSet outSide = outPresDAL.SelectOutPrescriptionOintmentSide(presCode);
                IList<OutPrescriptionOintmentSide> oointmentSides = new List<OutPrescriptionOintmentSide>() { };
                //对于编辑出来的处方，依然要删除全部，然后进来的就是全新的解决办法
                if (0 == 0)
                {
                    if (outSide != null && outSide.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < outSide.Tables[0].Rows.Count; i++)
                        {
                            OutPrescriptionOintmentSide ondultionOion = new OutPrescriptionOintmentSide();
                            ondultionOion.OintmentSideId = Convert.ToDecimal(outSide.Tables[0].Rows[i]["OINTMENT_SIDE_ID"]);
                            ondultionOion.OintmentSideMemo = outSide.Tables[0].Rows[i]["OINTMENT_SIDE_MEMO"].ToString();
                            ondultionOion.OrderDictId = Convert.ToDecimal(outSide.Tables[0].Rows[i]["ORDER_DICT_ID"]);
                            ondultionOion.Price = Convert.ToDecimal(outSide.Tables[0].Rows[i]["PRICE"]);
                            oointmentSides.Add(ondultionOion);
                        }
                    }
                }
                //循环处方明细记录
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    MainOrders secItem = new MainOrders();
                    // All herbal items share group number 1.
                    secItem.OrderMainId = 1;//默认组合号
                    secItem.OrderName = dtDetail.Rows[i]["ORDER_NAME"].ToString();
                    secItem.OrderProp = 1;
                    secItem.OrderStatus = 0;
                    secItem.OrderSource = Convert.ToInt32(dtDetail.Rows[i]["ORDER_SOURCE"].ToString());
                    secItem.DaysCount = daysCount;
                    secItem.PatId = patId;
                    secItem.Price = Convert.ToDecimal(dtDetail.Rows[i]["PRICE"]);
                    secItem.Quantity = Convert.ToDecimal(dtDetail.Rows[i]["QUANTITY"]);
                    secItem.RegisterId = regId;
                    secItem.SelfBurdenRatio = Convert.ToDecimal(dtDetail.Rows[i]["SELF_BURDEN_RATIO"]);
                    secItem.SkinTest = 0;
                    secItem.Spec = dtDetail.Rows[i]["SPEC"].ToString();
                    secItem.Speed = 0;
                    secItem.SpeedText = "";
                    secItem.Unit = dtDetail.Rows[i]["UNIT"].ToString();
                    secItem.Amount = secItem.Price * secItem.Quantity;
                    secItem.BillDeptId = hisDataObj.DeptId;
                    secItem.CardId = cardId;
                    try
                    {
                        // Self-pay here reads the IsZiFei column; if it is missing, the item is
                        // not self-pay.
                        secItem.IsZiFei = Convert.ToBoolean(((dtDetail.Rows[i]["IsZiFei"].ToString() == "1") ? 1 : 0));
                    }
                    catch (Exception)
                    {
                        secItem.IsZiFei = false;
                    }
                    try
                    {
                        if (secItem.IsZiFei)
                        {
                            if (isLimitWithdrawClassOfSafe != 0)
                            {
                                secItem.ChargeClassId = isLimitWithdrawClassOfSafe;
                            }
                            else
                            {
                                secItem.ChargeClassId = chargeClassId;
                            }
                        }
                        else
                        {
                            secItem.ChargeClassId = chargeClassId;
                        }
                    }
                    catch (Exception)
                    {
                        secItem.ChargeClassId = chargeClassId;
                    }
                    secItem.ChargeType = Convert.ToInt32(dtDetail.Rows[i]["CHARGE_TYPE"]);
                    secItem.CreateTime = hisDataObj.DateTimeNow;
                    secItem.DocSysId = hisDataObj.UserSysId;
                    secItem.DoseUnit = dtDetail.Rows[i]["DOSE_UNIT"].ToString();
                    secItem.ExeDeptId = dtDetail.Rows[i]["EXE_DEPT_ID"].ToString();
                    secItem.ExeSysId = "";
                    secItem.HospitalId = hisDataObj.HospitalId;
                    secItem.IsInvalid = false;
                    // Every item gets the first row's MEMO.
                    secItem.Memo = messageIsInValid;
                    secItem.StopTime = hisDataObj.DateTimeNow;
                    secItem.StopDocId = "";
                    secItem.StopDeptId = "";
                    secItem.DrugProduceId = Convert.ToDecimal(dtDetail.Rows[i]["DRUG_PRODUCE_ID"]);
                    secItem.DrugSelectType = Convert.ToInt32(dtDetail.Rows[i]["DRUG_SELECT_TYPE"]);
                    //中药的剂数，中药处方用法等
                    secItem.SetCount = chineseSetCount;
                    //中药的场方用法等
                    secItem.UsagesForHerbalId = Convert.ToInt32(dtDetail.Rows[i]["USAGES_FOR_HERBAL_ID"]);
                    secItem.RecipeId = recordId;
                    secItem.Dose = Convert.ToDecimal(dtDetail.Rows[i]["DOSE"]);
                    secItem.UsageId = Convert.ToInt32(dtDetail.Rows[i]["USAGE_ID"]);
                    secItem.FrequencyId = Convert.ToInt32(dtDetail.Rows[i]["FREQUENCY_ID"]);
                    secItem.SkinTestTypeId = Convert.ToInt32(dtDetail.Rows[i]["SKIN_TEST_TYPE_ID"]);
                    secItem.DocRegisterId = DocRegId;
                    secItem.NetworkRangeSign = Convert.ToInt32(dtDetail.Rows[i]["NETWORK_RANGE_SIGN"]);
                    // Herbal-specific values are taken per row: memo usage, decoction water and
                    // doses per day.
                    secItem.HerbalMemoUsageId = dtDetail.Rows[i]["HERBAL_MEMO_USAGE_ID"].ToString();
                    secItem.DecoctWithWater = Convert.ToDecimal(dtDetail.Rows[i]["DECOCT_WITH_WATER"]);
                    secItem.SetCountPerDay = Convert.ToInt32(dtDetail.Rows[i]["SET_COUNT_PER_DAY"]);
                    secItem.TemplateId = Convert.ToDecimal(dtDetail.Rows[i]["TEMPLATE_ID"]);
                    secItem.ModuleId = "4";

                    try
                    {
                        secItem.BatchId = Convert.ToDecimal(dtDetail.Rows[i]["BATCH_ID"]);
                    }
                    catch (Exception)
                    {
                        secItem.BatchId = -1;
                    }
                    try
                    {
                        secItem.YPID ="";
                    }
                    catch (Exception)
                    {
                        secItem.YPID = "";
                    }
                    secItem.IsOut = false;
                    lstMainOrders.Add(secItem);

                }
                ZYHISBLLComm.Order.ParamMainOrders OBjData = new ZYHISBLLComm.Order.ParamMainOrders();
                OBjData.MainOrdersList = lstMainOrders;
                OBjData.ListOintmentSides = oointmentSides;
                OBjData.SpecialType = 0;
                OBjData.PatId = lstMainOrders[0].PatId;
                OBjData.PrescriptionType = "中药处方";
                var diagnose = new Dictionary<decimal, string>();
                OBjData.Diagnose = diagnose;
                OBjData.CardId = cardId;
                try
                {
                    OBjData.PatWeight = Convert.ToDecimal(dtDetail.Rows[0]["PAT_WEIGHT"]);
                }
                catch (Exception)
                {
                    OBjData.PatWeight = 0;
                }
                try
                {
                    // The suffer date falls back to 1900-01-01 when the diagnosis cannot be read.
                    OBjData.SufferData = infoDiagnose.SufferData;
                }
                catch (Exception)
                {
                    OBjData.SufferData = Convert.ToDateTime("1900-01-01");
                }
                OBjData.SpecialDrgID = SpecialDrgID;
                string diagStr = "";
                string strConfigDiagnoseType = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                string strConfigChineSaveMainDiag = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "IsOpenChineSaveMainDiag");
                if (string.IsNullOrEmpty(strConfigChineSaveMainDiag))
                {
                    strConfigChineSaveMainDiag = "0";
                }
                string OpenNewPresDiagnose = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "IsOpenNewPresDiagnose");
                OpenNewPresDiagnose = OpenNewPresDiagnose == "" ? "0" : OpenNewPresDiagnose;
                ZYHISModel.OutPatDiagnose diag = new ZYHISModel.OutPatDiagnose();
                diag.DiagnoseId1 = Convert.ToDecimal(infoDiagnose.DiagnoseId1);
                diag.DiagnoseId2 = Convert.ToDecimal(infoDiagnose.DiagnoseId2);
                diag.DiagnoseId3 = Convert.ToDecimal(infoDiagnose.DiagnoseId3);
                diag.DiagnoseId4 = Convert.ToDecimal(infoDiagnose.DiagnoseId4);
                diag.DiagnoseId5 = Convert.ToDecimal(infoDiagnose.DiagnoseId5);
                diag.DiagnoseId6 = Convert.ToDecimal(infoDiagnose.DiagnoseId6);
                diag.DiagnoseName1 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName1) ? "" : infoDiagnose.DiagnoseName1;
                diag.DiagnoseName2 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName2) ? "" : infoDiagnose.DiagnoseName2;
                diag.DiagnoseName3 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName3) ? "" : infoDiagnose.DiagnoseName3;
                diag.DiagnoseName4 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName4) ? "" : infoDiagnose.DiagnoseName4;
                diag.DiagnoseName5 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName5) ? "" : infoDiagnose.DiagnoseName5;
                diag.DiagnoseName6 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName6) ? "" : infoDiagnose.DiagnoseName6;
                diag.DiagnoseIdChinMed = Convert.ToDecimal(infoDiagnose.DiagnoseIdChinMed);
                diag.DiagnoseNameChinMed = string.IsNullOrEmpty( infoDiagnose.DiagnoseNameChinMed)? "" : infoDiagnose.DiagnoseNameChinMed;
                diag.DiagnoseIdWestMed = Convert.ToDecimal(infoDiagnose.DiagnoseIdWestMed);
                diag.DiagnoseNameWestMed = string.IsNullOrEmpty(infoDiagnose.DiagnoseNameWestMed) ? "" : infoDiagnose.DiagnoseNameWestMed;
                diag.DiagnoseIdSymptom = Convert.ToDecimal(infoDiagnose.DiagnoseIdSymptom);
                diag.DiagnoseNameSymptom = string.IsNullOrEmpty(infoDiagnose.SyndromeName) ? "" : infoDiagnose.SyndromeName;
                decimal diagnoseIDTemp = -1;
                string diagnoseNameTemp = "";
                decimal diagnoseIDTemp2 = -1;
                string diagnoseNameTemp2 = "";
                if (strConfigDiagnoseType == "2" && strConfigChineSaveMainDiag == "1")
                {
                    try
                    {
                        if (OBjData.PrescriptionType == "西药处方")
                        {
                            diagnoseIDTemp = diag.DiagnoseIdChinMed;
                            diagnoseNameTemp = diag.DiagnoseNameChinMed;
                            diag.DiagnoseIdChinMed = diagnoseIDTemp;
                            diag.DiagnoseNameChinMed = diagnoseNameTemp;

                        }
                        else if (OBjData.PrescriptionType == "成药处方")
                        {
                            diagnoseIDTemp2 = diag.DiagnoseIdWestMed;
                            diagnoseNameTemp2 = diag.DiagnoseNameWestMed;
                            diag.DiagnoseIdWestMed = diagnoseIDTemp2;
                            diag.DiagnoseNameWestMed = diagnoseNameTemp2;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                OBjData.OutPatDiagnoseModel = diag;
                if (OpenNewPresDiagnose == "0" || strConfigDiagnoseType == "1")
                {
                    OBjData.SymptomId =diag.DiagnoseIdSymptom;
                    OBjData.SymptomName =diag.DiagnoseNameSymptom;
                }

                // Prescription-level usage, water, doses per day and memos come from the first
                // row.
                OBjData.UsageMemo = dtDetail.Rows[0]["USAGE_MEMO"].ToString();
                OBjData.UsageId = dtDetail.Rows[0]["USAGE_ID"].ToString();
                OBjData.DecoctWithWater = Convert.ToDecimal(dtDetail.Rows[0]["DECOCT_WITH_WATER"]);
                OBjData.SetCountPerDay = Convert.ToInt32(dtDetail.Rows[0]["SET_COUNT_PER_DAY"]);
                OBjData.SetCount = chineseSetCount;
                OBjData.PrescriptionMemo = dtDetail.Rows[0]["PRESCRIPTION_MEMO"].ToString();
                OBjData.OintmentSideMemo = dtDetail.Rows[0]["OINTMENT_SIDE_MEMO"].ToString();
                OBjData.OintmentSideTypeId = ointmentSide;
                OBjData.DecoctingMethodId = decoctingMethod;
                OBjData.AgentIDCard = dtDetail.Rows[0]["AGENT_IDENTITY_CARD"].ToString();
                OBjData.AgentName = dtDetail.Rows[0]["AGENT_NAME"].ToString();
                try
                {
                    OBjData.AgentPhone = dtDetail.Rows[0]["AGENT_TELEPHONE"].ToString();
                }
                catch
                {
                    OBjData.AgentPhone = "";
                }
                OBjData.SpecialDrgID = SpecialDrgID;
                var v = true;
                OBjData.IsNeedSaveDiagnosis = v;
                OBjData.DiagStr = diagStr;
                OBjData.PresCustomClassId = presCustomClassId;
                return OBjData;
            }
            //成药处方
            private ZYHISBLLComm.Order.ParamMainOrders GetParamPrescriptionOC(DataTable dtDetail,
                                                string DocId, string OutPatId, string RegisterIdTemp, string DocRegisterIdTemp, string CardIdTemp,ZYHISModel.OutPatDiagnose infoDiagnose)
            {
                // Builds save parameters for medical orders. Each row is matched to its dictionary
                // entry and takes its own group number and the dictionary's name and order type.
                // Drug-specific fields are zeroed, and the prescription type is set to medical
                // orders.
                IList<MainOrders> lstMainOrders =
                    new List<MainOrders>();
                decimal patId = Convert.ToDecimal(OutPatId);
                decimal regId = Convert.ToDecimal(RegisterIdTemp);
                decimal cardId = Convert.ToDecimal(CardIdTemp);
                int chargeClassId = Convert.ToInt32(dtDetail.Rows[0]["CHARGE_CLASS_ID"]);
                decimal DocRegId = Convert.ToDecimal(DocRegisterIdTemp);
                string strConfigSafeChargeClassId = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("NewPrescriptionInConfig", "SafeChargeClassId");
                strConfigSafeChargeClassId = (strConfigSafeChargeClassId == "" ? "0" : strConfigSafeChargeClassId);
                int isLimitWithdrawClassOfSafe = Convert.ToInt32(strConfigSafeChargeClassId);
                string SpecialDrgID = "-1";
                int recipePrintCount = 1;
                //诊断是否必填
                var isSufferDataShort = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("DiagnoseInFoConfig", "IsSufferDataShort");
                // IsSufferDataShort sets the default suffer date: "0" or empty gives today at
                // midnight, and "1" gives the current time to the second.
                isSufferDataShort = isSufferDataShort == "" ? "0" : isSufferDataShort;
                // 0 为非必填时,患病日期必须是当天. 1为必填时 ,患病日期必须精确到日时分秒
                DateTime sufferData = isSufferDataShort == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));

                string strConfigDiagnoseType = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "DiagnoseType");
                string OpenNewPresDiagnose = ZYHISBLLComm.ConfigMZYSZ.GetConfigValueForValue("OutDiagnoseTypeConfig", "IsOpenNewPresDiagnose");
                OpenNewPresDiagnose = OpenNewPresDiagnose == "" ? "0" : OpenNewPresDiagnose;
                try
                {
                    // The passed diagnosis date replaces that default. The default is used again
                    // only if reading the date throws.
                    sufferData = infoDiagnose.SufferData;
                }
                catch (Exception)
                {
                    sufferData = isSufferDataShort == "0" ? Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd")) : Convert.ToDateTime(hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                string presCustomClassId = "-1";
                ZYHISBLLComm.FaceDictOrders faceDictOrders = new ZYHISBLLComm.FaceDictOrders(this.hisDataObj);
                //循环处方明细记录
                for (int i = 0; i < dtDetail.Rows.Count; i++)
                {
                    decimal orderId = Convert.ToDecimal(dtDetail.Rows[i]["ORDER_ID"]);
                    // A missing dictionary entry leaves ordersModel null, and the name read below
                    // throws to the caller's catch.
                    ZYHISModel.DictOrders ordersModel = faceDictOrders.GetDictOrders(orderId);
                    MainOrders secItem = new MainOrders();
                    secItem.OrderId = orderId;
                    // Each row gets its own group number: three rows get 10000, 10001 and 10002.
                    secItem.OrderMainId = 10000 + i;//默认组合号
                    secItem.OrderName = ordersModel.OrdersName;
                    secItem.OrderProp = 2;
                    secItem.OrderStatus = 0;
                    secItem.OrderSource = Convert.ToInt32(dtDetail.Rows[i]["ORDER_SOURCE"]);
                    // A blank DAYS_COUNT gives 1 day.
                    secItem.DaysCount = (dtDetail.Rows[i]["DAYS_COUNT"] != null && dtDetail.Rows[i]["DAYS_COUNT"].ToString() != "") ? Convert.ToInt32(dtDetail.Rows[i]["DAYS_COUNT"]) : 1;
                    secItem.PatId = patId;
                    secItem.Price = Convert.ToDecimal(dtDetail.Rows[i]["PRICE"]);
                    secItem.Quantity = Convert.ToDecimal(dtDetail.Rows[i]["QUANTITY"]);
                    secItem.RegisterId = regId;
                    secItem.SkinTest = 0;
                    secItem.Spec = dtDetail.Rows[i]["SPEC"].ToString();
                    secItem.Speed = 0;
                    secItem.SpeedText = "";
                    secItem.Unit = "";
                    secItem.Amount = secItem.Price * secItem.Quantity;
                    secItem.BillDeptId = this.hisDataObj.DeptId;
                    secItem.CardId = cardId;
                    secItem.ChargeType = ordersModel.OrderType;
                    secItem.CreateTime = this.hisDataObj.DateTimeNow;
                    secItem.DocSysId = this.hisDataObj.UserSysId;
                    secItem.DoseUnit = "";
                    secItem.ExeDeptId = dtDetail.Rows[i]["EXE_DEPT_ID"].ToString();
                    secItem.ExeSysId = "";
                    secItem.HospitalId = this.hisDataObj.HospitalId;
                    secItem.IsInvalid = false;
                    secItem.Memo = dtDetail.Rows[i]["MEMO"].ToString();
                    secItem.StopTime = this.hisDataObj.DateTimeNow;
                    secItem.StopDocId = "";
                    secItem.StopDeptId = "";
                    secItem.DrugProduceId = 0;
                    secItem.DrugSelectType = 0;
                    secItem.SetCount = 1;
                    secItem.UsagesForHerbalId = 0;
                    secItem.RecipeId = -1;
                    secItem.Dose = 0;
                    try
                    {
                        // A failure reading USAGE_ID gives -1. FREQUENCY_ID below has no such
                        // fallback, so a DBNull there throws.
                        secItem.UsageId = dtDetail.Rows[i]["USAGE_ID"] != null ? Convert.ToInt32(dtDetail.Rows[i]["USAGE_ID"]) : -1;
                    }
                    catch (Exception)
                    {
                        secItem.UsageId = -1;
                    }
                    secItem.FrequencyId = dtDetail.Rows[i]["FREQUENCY_ID"] != null ? Convert.ToInt32(dtDetail.Rows[i]["FREQUENCY_ID"]) : -1;
                    secItem.SkinTestTypeId = -1;
                    secItem.DocRegisterId = DocRegId;
                    secItem.NetworkRangeSign = Convert.ToInt32(dtDetail.Rows[i]["NETWORK_RANGE_SIGN"]);
                    secItem.SelfBurdenRatio = Convert.ToDecimal(dtDetail.Rows[i]["SELF_BURDEN_RATIO"]);
                    secItem.TemplateId = Convert.ToDecimal(dtDetail.Rows[i]["TEMPLATE_ID"]);
                    secItem.ModuleId = "4";
                    secItem.MainOrdersVsToothList = new ZYHISModel.Order.MainOrdersVsTooth()
                    {
                        MainOrderId = -1 //医嘱表没有插入成功之前默认为-1，以便区分
                    };
                    try
                    {
                        secItem.MainOrdersVsToothList.ToothId = dtDetail.Rows[i]["ToothId"].ToString();
                        secItem.MainOrdersVsToothList.ToothImg = dtDetail.Rows[i]["ToothImg"].ToString();
                    }
                    catch (Exception)
                    {
                        secItem.MainOrdersVsToothList.ToothId = "";
                        secItem.MainOrdersVsToothList.ToothImg = "";
                    }
                    try
                    {
                        secItem.IsZiFei = Convert.ToBoolean(((dtDetail.Rows[i]["FLAG_ZIFEI"].ToString() == "1") ? 1 : 0));
                    }
                    catch (Exception)
                    {
                        secItem.IsZiFei = false;
                    }
                    try
                    {
                        if (secItem.IsZiFei)
                        {
                            if (isLimitWithdrawClassOfSafe != 0)
                            {
                                secItem.ChargeClassId = isLimitWithdrawClassOfSafe;
                            }
                            else
                            {
                                secItem.ChargeClassId = chargeClassId;
                            }
                        }
                        else
                        {
                            secItem.ChargeClassId = chargeClassId;
                        }
                    }
                    catch (Exception)
                    {
                        secItem.ChargeClassId = chargeClassId;
                    }
                    try
                    {
                        secItem.IsRescueOrder = (dtDetail.Rows[i]["FLAG_RESCUE"].ToString() == "1" ? true : false);
                        secItem.CreateSysTime = this.hisDataObj.DateTimeNow;
                    }
                    catch (Exception)
                    {
                        secItem.IsRescueOrder = false;
                        secItem.CreateSysTime = this.hisDataObj.DateTimeNow;
                    }
                    lstMainOrders.Add(secItem);
                }
                ZYHISBLLComm.Order.ParamMainOrders OBjData = new ZYHISBLLComm.Order.ParamMainOrders();
                OBjData.MainOrdersList = lstMainOrders;
                OBjData.SpecialType = 0;
                OBjData.PatId = lstMainOrders[0].PatId;
                OBjData.PrescriptionType = "医疗医嘱";
                string diagnose = "";
                OBjData.DiagStr = diagnose;
                OBjData.Diagnose = (IDictionary<decimal, string>)new Dictionary<decimal, string>();
                ZYHISModel.OutPatDiagnose diag = new ZYHISModel.OutPatDiagnose();
                diag.DiagnoseId1 = Convert.ToDecimal(infoDiagnose.DiagnoseId1);
                diag.DiagnoseId2 = Convert.ToDecimal(infoDiagnose.DiagnoseId2);
                diag.DiagnoseId3 = Convert.ToDecimal(infoDiagnose.DiagnoseId3);
                diag.DiagnoseId4 = Convert.ToDecimal(infoDiagnose.DiagnoseId4);
                diag.DiagnoseId5 = Convert.ToDecimal(infoDiagnose.DiagnoseId5);
                diag.DiagnoseId6 = Convert.ToDecimal(infoDiagnose.DiagnoseId6);
                diag.DiagnoseName1 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName1) ? "" : infoDiagnose.DiagnoseName1;
                diag.DiagnoseName2 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName2) ? "" : infoDiagnose.DiagnoseName2;
                diag.DiagnoseName3 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName3) ? "" : infoDiagnose.DiagnoseName3;
                diag.DiagnoseName4 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName4) ? "" : infoDiagnose.DiagnoseName4;
                diag.DiagnoseName5 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName5) ? "" : infoDiagnose.DiagnoseName5;
                diag.DiagnoseName6 = string.IsNullOrEmpty(infoDiagnose.DiagnoseName6) ? "" : infoDiagnose.DiagnoseName6;
                diag.DiagnoseIdChinMed = Convert.ToDecimal(infoDiagnose.DiagnoseIdChinMed);
                diag.DiagnoseNameChinMed = string.IsNullOrEmpty(infoDiagnose.DiagnoseNameChinMed) ? "" : infoDiagnose.DiagnoseNameChinMed;
                diag.DiagnoseIdWestMed = Convert.ToDecimal(infoDiagnose.DiagnoseIdWestMed);
                diag.DiagnoseNameWestMed = string.IsNullOrEmpty(infoDiagnose.DiagnoseNameWestMed) ? "" : infoDiagnose.DiagnoseNameWestMed;
                diag.DiagnoseIdSymptom = Convert.ToDecimal(infoDiagnose.DiagnoseIdSymptom);
                diag.DiagnoseNameSymptom = string.IsNullOrEmpty(infoDiagnose.SyndromeName) ? "" : infoDiagnose.SyndromeName;
                OBjData.OutPatDiagnoseModel = diag;
                OBjData.CardId = cardId;
                OBjData.PrescriptionMemo = "";
                OBjData.SufferData = sufferData;
                OBjData.PrintCount = recipePrintCount;
                // For medical orders the symptom is always cleared to -1 with an empty name.
                OBjData.SymptomId = -1;
                OBjData.SymptomName = string.Empty;
                var v = true;
                OBjData.IsNeedSaveDiagnosis = v;
                OBjData.PresCustomClassId = presCustomClassId;
                OBjData.SpecialDrgID =SpecialDrgID;
                return OBjData;
            }

            /// <summary>
            /// 根据病人ID查询处方医嘱的详细信息（用于西药处方跳转HIS挂号医生站）
            /// </summary>
            /// <param name="outPatId"></param>
           /// <returns></returns>
            public string GetOrderInfoByOutPatId(string outPatId)
            {
                StringBuilder strOut = new StringBuilder();
                // A non-numeric outPatId throws FormatException before any output.
                decimal outPatIdT = Convert.ToDecimal(outPatId);
                
                // Uses the current hisDataObj, whatever earlier calls on this instance left in it.
                ZYHISBLLComm.Order.MainOrderBL BLL = new ZYHISBLLComm.Order.MainOrderBL(this.hisDataObj);
                DataSet ds = BLL.GetOrderInfoByOutPatId(outPatIdT);
               
              
                strOut.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                strOut.Append("<root>");
                // With no rows, the reply is an empty root with no flag. With rows, each becomes
                // one Order element.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    try
                    {
                        foreach (DataRow dataRow in ds.Tables[0].Rows)
                        {
                            strOut.Append("<Order>");
                            strOut.Append("<MainOrderId>" + dataRow["MAIN_ORDER_ID"] + "</MainOrderId>");
                            // Status 1 is reported as OrderStatus 0 with its AMOUNT; every other
                            // status becomes 1 with Amount 0.
                            if (Convert.ToInt32(dataRow["ORDER_STATUS"]) == 1)
                            {
                                strOut.Append("<OrderStatus>0</OrderStatus>");
                                strOut.Append("<Amount>" + dataRow["AMOUNT"] + "</Amount>");
                            }
                            else
                            {
                                strOut.Append("<OrderStatus>1</OrderStatus>");
                                strOut.Append("<Amount>0</Amount>");
                            }
                            //发药已审核时，不允许取消处方
                            if ((Convert.ToInt32(dataRow["ORDER_STATUS"]) == 5) || (Convert.ToInt32(dataRow["ORDER_STATUS"]) == 13) || (Convert.ToInt32(dataRow["ORDER_STATUS"]) == 15))
                            {
                                // Statuses 5, 13 and 15 set SendDrugFlag 1; all others set 0.
                                strOut.Append("<SendDrugFlag>1</SendDrugFlag>");
                            }
                            else
                            {
                                strOut.Append("<SendDrugFlag>0</SendDrugFlag>");
                            }
                            strOut.Append("<Memo>" + dataRow["MEMO"] + "</Memo>");
                            strOut.Append("</Order>");
                        }
                        strOut.Append("<flag>1</flag>");
                        strOut.Append("<msg>查询成功</msg>");
                    }
                    catch (Exception)
                    {
                        // A failure while writing rows adds flag 0 after any Order elements
                        // already written, and finally still closes root.
                        strOut.Append("<flag>0</flag>");
                        strOut.Append("<msg>查询失败</msg>");
                    }
                    finally
                    {
                        strOut.Append("</root>");
                    }
                }
                else
                {
                    strOut.Append("</root>");
                }
                return strOut.ToString();
            }

            /// <summary>
            /// 查询药品费用明细
            /// </summary>
            /// <param name="paramJson"></param>
            /// <returns></returns>
            public string QueryDrugInfoByOrder(string paramJson)
            { 
                // The reply is the JSON form of a CybeNixResult: Succeed carries the list, and
                // Error carries a message and a code.
                CybeNixResult<List<OrderDrugInfo>> result = new CybeNixResult<List<OrderDrugInfo>>();
                try
                {
                    //1.入参验证
                     #region
                    if (string.IsNullOrEmpty(paramJson))
                    {
                        // Codes used: 20001 for a missing input or key, 20003 for an empty value,
                        // and 10003 for any other failure.
                        throw new CybeNixException("缺少参数", "20001");
                    }
                    //需要参数 mainOrderIdStr
                    Dictionary<string, string> paramObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(paramJson);
                    if (!paramObj.ContainsKey("mainOrderIdStr"))
                    {
                        throw new CybeNixException("缺少参数:mainOrderIdStr", "20001");
                    }
                    string mainOrderIdStr = paramObj["mainOrderIdStr"];
                    if (string.IsNullOrEmpty(mainOrderIdStr))
                    {
                        throw new CybeNixException("参数无效或格式错误", "20003");
                    }

                    #endregion

                    //2.查询价格
                    LabBll labBll = new LabBll();
                    // mainOrderIdStr is passed to LabBll unchanged.
                    List<OrderDrugInfo> lstOut = labBll.QueryDrugInfoByOrder(mainOrderIdStr);
                    result.Succeed(lstOut);

                }
                catch (CybeNixException exp)
                {

                    result.Error(exp.msg, exp.code);
                }
                catch (Exception exp)
                {
                    result.Error("系统错误", "10003");
                    // Only unexpected failures go to the error log; validation failures are
                    // returned without logging.
                    ZYHISDAL.ErrorLog.AddErrorLog("QueryDrugInfoByOrder", exp, "LABService.svc.cs");
                }
                string strOut = Newtonsoft.Json.JsonConvert.SerializeObject(result);
                return strOut;
            }



            /// <summary>
            /// 撤销门诊处方待缴态的医嘱
            /// </summary>
            /// <param name="paramJson"></param>
            /// <returns></returns>
            public string CancelOutOrderCost(string paramJson)
            {
                // Uses the same JSON envelope and error codes as QueryDrugInfoByOrder.
                CybeNixResult<string> result = new CybeNixResult<string>();
                try
                {
                    //1.入参验证
                    #region
                    if (string.IsNullOrEmpty(paramJson))
                    {
                        throw new CybeNixException("缺少参数", "20001");
                    }
                    //需要参数 outOrderId、userSysId
                    Dictionary<string, string> paramObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(paramJson);
                    if (!paramObj.ContainsKey("outOrderId"))
                    {
                        throw new CybeNixException("缺少参数:outOrderId", "20001");
                    }
                    if (string.IsNullOrEmpty(paramObj["outOrderId"]))
                    {
                        throw new CybeNixException("outOrderId参数无效或格式错误", "20003");
                    }
                    // outOrderId must convert to decimal. A non-numeric value is not a
                    // CybeNixException, so it is reported as 10003.
                    decimal outOrderId = Convert.ToDecimal(paramObj["outOrderId"]);
                    if (!paramObj.ContainsKey("userSysId"))
                    {
                        throw new CybeNixException("缺少参数:userSysId", "20001");
                    }
                    if (string.IsNullOrEmpty(paramObj["userSysId"]))
                    {
                        throw new CybeNixException("userSysId参数无效或格式错误", "20003");
                    }
                    string userSysId = paramObj["userSysId"];

                    #endregion
                    
                    LabBll labBll = new LabBll();
                    // The outcome of CancelOutOrderCost is not inspected; success is reported
                    // whenever the call returns.
                    labBll.CancelOutOrderCost(outOrderId,userSysId);                    
                    result.Succeed();
                }
                catch (CybeNixException exp)
                {

                    result.Error(exp.msg, exp.code);
                }
                catch (Exception exp)
                {
                    result.Error("系统错误", "10003");
                    ZYHISDAL.ErrorLog.AddErrorLog("CancelOutOrderCost", exp, "LABService.svc.cs");
                }
                string strOut = Newtonsoft.Json.JsonConvert.SerializeObject(result);

                ZYHISBLLComm.EventLog.FaceEvent faceEvent = new ZYHISBLLComm.EventLog.FaceEvent(hisDataObj);
                // Every call, failed validation included, is logged with code "0", the raw JSON
                // input and the JSON reply, using the current hisDataObj.
                faceEvent.InsertHisInterfaceCallLog("CancelOutOrderCost", "0", paramJson, strOut);

                return strOut;
            }
        }
    }
