/*
 * Exposes message operations as string-in calls: most methods take an XML document whose values
 * sit under a root element (usually data), map them onto MessageRecord, CriticalValueRecord or
 * PhoneMessageModel objects, and hand them to FaceMessage or InPatsBL. Write methods report their
 * outcome as a small output XML built by getReturnXmlStr, with ReturnValue 1 for success and 0
 * plus an error text otherwise, while query methods return a DataSet or null. Two JSON entry
 * points, MessageManager and MsgManager, dispatch on a type field. HisMessage fetches message and
 * referral details from a configured remote URL and stores a message plus a treatment record on
 * one Transfer, and EMRMessage stores a department message built from the JSON itself. Where two
 * writes share a Transfer, ExecuteAll is reached only after both succeed, and any failure calls
 * RollbackTran.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.ServiceModel;
using System.Web.Services;
using ZYUtilTools;
using ZYHISDAL;
using ZYHISBLLComm;
using ZYHISBLLComm.Message;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYHISBLLComm.OUT;
using ZYHISModel.OUT;
using ZYHISModel.Message;
using ZYHISModel.OUT.QMS;
using ZYHISBLLComm.OUT.QMSBLL;
using ZYHISBLLComm.ZYSketch.ZYSketchBLL;




namespace HISWebService.Message
{
    /// <summary>
    /// Every XML value is read with GetXmlNodeValue, so a missing element and an empty element both
    /// give an empty string. Fields parsed with int.Parse, decimal.Parse, DateTime.Parse or Convert
    /// are therefore required, while fields read with TryParse fall back to defaults. hisDataObj,
    /// HisDataObj and transfer are not declared in this class and come from the AbstractBLL base.
    /// </summary>
    public class MessageService : AbstractBLL, IMessageService
    {

        public void DoWork()
        {
        }
        /// <summary>
        /// 写入消息记录
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string AddMessageRecord(string InValue)
        {
            // Reads the data element of InValue and can first create a critical value record. It
            // then builds and saves the message record, which points at that record through
            // CriticalValueRecordId. Both saves use the same transfer, and ExecuteAll is reached
            // only after both return true; a false return or any exception calls RollbackTran.
            // Example: a missing MessageClassId makes int.Parse throw, so the reply carries
            // ReturnValue 0 and the parse error text.
            MessageRecord messageRecord = new MessageRecord();

            string errMsg = "";
            string returnValue = "0";

            // Defaults to 0, so when the IsAddCriticalValueRecord element is absent only the
            // message record is written.
            string IsAddCriticalValueRecord = "0";

            decimal criticalValueRecordId;

            // Stays 0 unless a critical value record is created, so a plain message is saved with
            // CriticalValueRecordId 0.
            criticalValueRecordId = 0;
            bool bAddCriticalValueRecord = false;

            ITransfer transfer = new Transfer();
            XmlDocument xmlDoc = new XmlDocument();
            // With a null XmlResolver, LoadXml does not resolve external entities or DTDs
            // referenced by the input.
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.LoadXml(InValue);


                // FaceMessage receives the local transfer, the same object that later gets
                // ExecuteAll or RollbackTran, so both record writes are tied to that one transfer.
                FaceMessage faceMessage = new FaceMessage(transfer, this.hisDataObj);
                //是否同时写入危急值记录

                if (GetXmlNode(xmlDoc, "data", "IsAddCriticalValueRecord") != null)
                {
                    IsAddCriticalValueRecord = GetXmlNodeValue(xmlDoc, "data", "IsAddCriticalValueRecord");
                }
                // Only the exact string 1 turns this on; values such as true or 01 skip the
                // critical value record.
                if (IsAddCriticalValueRecord == "1")
                {
                    CriticalValueRecord criticalValueRecord = new CriticalValueRecord();

                    ICreateSerial iCreateSerial = GetDALInstance<ICreateSerial>(transfer);

                    // The id comes from the CRITICAL_VALUE_RECORD_ID serial and is kept in
                    // criticalValueRecordId so the message saved later can refer to it.
                    criticalValueRecordId = iCreateSerial.GetNewSerial("CRITICAL_VALUE_RECORD_ID");
                    criticalValueRecord.CriticalValueRecordId = criticalValueRecordId;

                    criticalValueRecord.CreateTime = DataBaseInfo.GetDataBaseNow();
                    //危急值
                    criticalValueRecord.CriticalValue = GetXmlNodeValue(xmlDoc, "data", "CriticalValue");
                    // CriticalValue, ReportKeyNo and SendDocId are mandatory. An empty or missing
                    // element throws, and the catch turns the exception text into the ErrMsg of a
                    // 0 reply.
                    if (string.IsNullOrEmpty(criticalValueRecord.CriticalValue))
                    {
                        throw (new Exception("危急值不能为空或者NULL！"));
                    }
                    criticalValueRecord.HandleResult = "";
                    //门诊病人ID
                    criticalValueRecord.OutPatId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "OutPatId"));
                    //住院病人ID
                    decimal inPatId;
                    // OutPatId above uses decimal.Parse and is required, whereas InPatId and
                    // PatInHosId fall back to 0 when absent or not numeric; for example, an empty
                    // InPatId element gives InPatId 0.
                    if (!decimal.TryParse(GetXmlNodeValue(xmlDoc, "data", "InPatId"), out inPatId))
                    {
                        inPatId = 0;
                    }
                    criticalValueRecord.InPatId = inPatId;
                    //住院号
                    decimal patInHosId;
                    if (!decimal.TryParse(GetXmlNodeValue(xmlDoc, "data", "PatInHosId"), out patInHosId))
                    {
                        patInHosId = 0;
                    }
                    criticalValueRecord.PatInHosId = patInHosId;
                    //检查项目编码
                    criticalValueRecord.ItemStdNo = GetXmlNodeValue(xmlDoc, "data", "ItemStdNo");
                    //门诊号
                    criticalValueRecord.PatClinicId = GetXmlNodeValue(xmlDoc, "data", "PatClinicId");
                    //读取人ID
                    criticalValueRecord.ReadDocId = "";
                    //读取时间
                    criticalValueRecord.ReadTime = DataBaseInfo.GetDataBaseNow();
                    //关键因子
                    criticalValueRecord.ReportKeyNo = GetXmlNodeValue(xmlDoc, "data", "ReportKeyNo");
                    // ReportTime just below has no explicit check, but it is parsed with
                    // Convert.ToDateTime, which throws on an empty string, so it is required as
                    // well.
                    if (string.IsNullOrEmpty(criticalValueRecord.ReportKeyNo))
                    {
                        throw (new Exception("报告关键编号不能为空或者NULL！"));
                    }
                    //报告汇报时间
                    criticalValueRecord.ReportTime = Convert.ToDateTime(GetXmlNodeValue(xmlDoc, "data", "ReportTime"));

                    //报告发送人
                    criticalValueRecord.SendDocId = GetXmlNodeValue(xmlDoc, "data", "SendDocId");
                    if (string.IsNullOrEmpty(criticalValueRecord.SendDocId))
                    {
                        throw (new Exception("危急值报告发送人不能为空或者NULL！"));
                    }

                    // On a false result the method returns its own 0 reply at once and skips the
                    // message record, bypassing the shared return at the end of the method.
                    bAddCriticalValueRecord = faceMessage.AddCriticalValueRecord(criticalValueRecord);
                    if (bAddCriticalValueRecord == false)
                    {
                        // LastOperationSuccess is cleared before RollbackTran, the same order used
                        // in every failure path of this method.
                        transfer.LastOperationSuccess = false;
                        transfer.RollbackTran();
                        errMsg = "写入危急值记录失败！";
                        return this.getReturnXmlStr("0", errMsg);
                    }
                }


                //消息类别ID
                messageRecord.MessageClassId = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageClassId"));
                //消息主题
                if (string.IsNullOrEmpty(GetXmlNodeValue(xmlDoc, "data", "MessageTitle")))
                {
                    // MessageTitle, MessageContent, MessageStatus, SourceDept and SourceUser are
                    // checked for emptiness before being copied. MessageClassId and MessageToType
                    // are only validated by int.Parse, which throws on a missing element.
                    throw (new Exception("消息显示内容不能为空或者NULL！"));
                }

                messageRecord.MessageTitle = GetXmlNodeValue(xmlDoc, "data", "MessageTitle");
                //消息正文
                if (string.IsNullOrEmpty(GetXmlNodeValue(xmlDoc, "data", "MessageContent")))
                {
                    throw (new Exception("消息全部内容不能为空或者NULL！"));
                }

                messageRecord.MessageContent = GetXmlNodeValue(xmlDoc, "data", "MessageContent");
                //指定的VARCHAR类型关键ID
                messageRecord.MessageContentIdVarchar = GetXmlNodeValue(xmlDoc, "data", "MessageContentIdVarchar");
                //消息状态：'1'未读 '2'已读不处理 '3'已读已经处理
                if (string.IsNullOrEmpty(GetXmlNodeValue(xmlDoc, "data", "MessageStatus")))
                {
                    // The status text is stored as given; no check here limits it to the values 1,
                    // 2 or 3 listed above.
                    throw (new Exception("消息状态不能为空或者NULL！"));
                }

                messageRecord.MessageStatus = GetXmlNodeValue(xmlDoc, "data", "MessageStatus");
                //发送对象类型：0个人 1 科室
                messageRecord.MessageToType = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageToType"));
                //接收者ID 如果是个人的话就是个人ID 如果是科室的话 暂时录入NULL
                messageRecord.UserSysId = GetXmlNodeValue(xmlDoc, "data", "UserSysId");
                //接收科室ID
                messageRecord.DeptId = GetXmlNodeValue(xmlDoc, "data", "DeptId");
                //消息创建日期
                messageRecord.CreateTime = DataBaseInfo.GetDataBaseNow();
                //读取时间
                messageRecord.ReadTime = DataBaseInfo.GetDataBaseNow();
                //消息读取人 暂时录入NULL
                messageRecord.Reader = GetXmlNodeValue(xmlDoc, "data", "Reader");
                //消息来源科ID
                if (string.IsNullOrEmpty(GetXmlNodeValue(xmlDoc, "data", "SourceDept")))
                {
                    throw (new Exception("消息来源科室不能为空或者NULL！"));
                }
                messageRecord.SourceDept = GetXmlNodeValue(xmlDoc, "data", "SourceDept");
                //消息来源人ID
                if (string.IsNullOrEmpty(GetXmlNodeValue(xmlDoc, "data", "SourceUser")))
                {
                    throw (new Exception("消息来源人不能为空或者NULL！"));
                }
                messageRecord.SourceUser = GetXmlNodeValue(xmlDoc, "data", "SourceUser");
                //该消息是否已查阅 默认值为0 0→ N 未清除 1→Y已清除 对应实体类型PAT_MESSAGE_RECORD
                if (int.Parse(GetXmlNodeValue(xmlDoc, "data", "IsAudit")) == 0)
                {
                    // IsAudit is required and numeric: 0 gives false and any other integer, such
                    // as 1 or 5, gives true. IsUrgency below follows the same rule.
                    messageRecord.IsAudit = false;
                }
                else
                {
                    messageRecord.IsAudit = true;
                }
                //关键字
                messageRecord.MessageKeyword = GetXmlNodeValue(xmlDoc, "data", "MessageKeyword");

                decimal messageKeyid;
                // MessageKeyid and MessageRelaId default to 0 when missing or not numeric, unlike
                // MessageClassId, which must parse.
                if (!decimal.TryParse(GetXmlNodeValue(xmlDoc, "data", "MessageKeyid"), out messageKeyid))
                {
                    messageKeyid = 0;
                }
                messageRecord.MessageKeyid = messageKeyid;
                //处理结果
                messageRecord.MessageResult = GetXmlNodeValue(xmlDoc, "data", "MessageResult");

                decimal messageRelaId;
                if (!decimal.TryParse(GetXmlNodeValue(xmlDoc, "data", "MessageRelaId"), out messageRelaId))
                {
                    messageRelaId = 0;
                }
                //Y→是已读
                messageRecord.MessageRelaId = messageRelaId;
                //消息失效日期
                messageRecord.ExpiredTime = DateTime.Parse(GetXmlNodeValue(xmlDoc, "data", "ExpiredTime"));
                //消息失效时间
                messageRecord.InvalidTime = DataBaseInfo.GetDataBaseNow();

                // ExpiredTime above is parsed with DateTime.Parse and so is required, while
                // InvalidTime is stamped with the database time rather than taken from the input.
                int messageAim;
                if (!int.TryParse(GetXmlNodeValue(xmlDoc, "data", "MessageAim"), out messageAim))
                {
                    // A missing or non-numeric MessageAim becomes -1, the general-purpose target
                    // noted below.
                    messageAim = -1;
                }
                //@MESSAGE_AIM -1默认：通用
                messageRecord.MessageAim = messageAim;
                //是否紧急处理  0： N   1：Y
                if (int.Parse(GetXmlNodeValue(xmlDoc, "data", "IsUrgency")) == 0)
                {
                    messageRecord.IsUrgency = false;
                }
                else
                {
                    messageRecord.IsUrgency = true;
                }

                //UserId
                messageRecord.UserId = GetXmlNodeValue(xmlDoc, "data", "UserId");

                // Links the message to the critical value record created above, or stores 0 when
                // none was created.
                messageRecord.CriticalValueRecordId = criticalValueRecordId;

                bool bAddMessage = faceMessage.AddMessageRecordNew(messageRecord);
                if (bAddMessage == false)
                {
                    transfer.LastOperationSuccess = false;
                    transfer.RollbackTran();
                    errMsg = "写入消息失败！";
                    return this.getReturnXmlStr("0", errMsg);

                }

                // Reached only after every save returned true; an exception here falls into the
                // catch and triggers RollbackTran.
                transfer.ExecuteAll();
            }
            catch (Exception e)
            {
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
                errMsg = e.Message;
            }
            // errMsg is empty only when the try block ran to the end, so the reply is 1 then and 0
            // with the exception text otherwise.
            returnValue = (errMsg == "") ? "1" : "0";
            return this.getReturnXmlStr(returnValue, errMsg);
        }
        /// <summary>
        /// Queries messages matching the filters in InValue and returns the DataSet from
        /// FaceMessage. Any exception, including one from a missing numeric element, makes the
        /// method return null instead of an error reply.
        /// </summary>
        public DataSet GetMessageRecordsByConditions(string InValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            DataSet returnValue = new DataSet();
            string errMsg = "";
            try
            {
                xmlDoc.LoadXml(InValue);

                // Built without a Transfer, like the other FaceMessage uses outside
                // AddMessageRecord and GetMessageRecord.
                FaceMessage faceMessage = new FaceMessage(this.hisDataObj);

                string messageClassIdStr = GetXmlNodeValue(xmlDoc, "data", "MessageClassIdStr");
                string messageStatus = GetXmlNodeValue(xmlDoc, "data", "MessageStatus");
                // MessageToType and MessageAim are required integers here, unlike
                // AddMessageRecord, where MessageAim defaults to -1.
                int messageToType = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageToType"));
                int messageAim = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageAim"));

                string userSysId = GetXmlNodeValue(xmlDoc, "data", "UserSysId");
                string UserID = GetXmlNodeValue(xmlDoc, "data", "UserId");
                string deptId = GetXmlNodeValue(xmlDoc, "data", "DeptId");
                string isExpired = GetXmlNodeValue(xmlDoc, "data", "IsExpired");
                // With an empty root the path becomes //SystemId, which matches a SystemId element
                // at any depth, whether it sits under data or elsewhere.
                string SystemId = GetXmlNodeValue(xmlDoc, "", "SystemId");

                bool isFenYe;
                // IsFenye switches paging. A value of 0 keeps the defaults of page 1 and 20 rows
                // without reading CurrentPage or PageSize. Any other integer makes both of them
                // required, e.g. IsFenye 1, CurrentPage 3, PageSize 50.
                if (int.Parse(GetXmlNodeValue(xmlDoc, "data", "IsFenye")) == 0)
                {
                    isFenYe = false;
                }
                else
                {
                    isFenYe = true;
                }
                int currentPage = 1;
                int pageSize = 20;
                if (isFenYe)
                {
                    currentPage = int.Parse(GetXmlNodeValue(xmlDoc, "data", "CurrentPage"));
                    pageSize = int.Parse(GetXmlNodeValue(xmlDoc, "data", "PageSize"));
                }
                // The last four parameters are passed as empty strings; this entry point has no
                // input for them.
                returnValue = faceMessage.GetMessageRecordsByConditions(messageClassIdStr, messageStatus, messageToType, messageAim, userSysId, UserID, deptId, isExpired, SystemId, isFenYe, currentPage, pageSize,string.Empty,string.Empty,string.Empty,string.Empty);
            }

            catch (Exception e)
            {
                errMsg = e.Message;
                // Callers only see null; the caught message text is not passed back.
                return null;
            }
            return returnValue;
        }
        /// <summary>
        /// 按消息类别调取消息
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public DataSet GetMessageRecordsByMessageClassId(string InValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            DataSet returnValue = new DataSet();
            string errMsg = "";
            try
            {
                xmlDoc.LoadXml(InValue);

                FaceMessage faceMessage = new FaceMessage(this.hisDataObj);

                // MessageClassId, MessageQueryType and MessageKeyid must parse as numbers, and any
                // failure makes the method return null.
                int messageClassId = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageClassId"));
                string messageStatus = GetXmlNodeValue(xmlDoc, "data", "MessageStatus");
                int messageQueryType = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageQueryType"));
                string messageKeyWord = GetXmlNodeValue(xmlDoc, "data", "MessageKeyword ");
                decimal messageKeyid = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageKeyid"));
                string DeptId = GetXmlNodeValue(xmlDoc, "data", "DeptId");
                string SourceDeptId = GetXmlNodeValue(xmlDoc, "data", "SourceDeptId");

                // The department and source department values are passed through as strings; empty
                // or missing elements arrive as empty strings.
                returnValue = faceMessage.GetMessageRecordsByMessageClassIdNew(messageClassId, messageStatus, messageQueryType, messageKeyWord, messageKeyid,DeptId, SourceDeptId);
            }

            catch (Exception e)
            {
                errMsg = e.Message;
                return null;
            }
            return returnValue;
        }

        /// <summary>
        /// Passes the class, query type, keyword and key id selectors, together with OldStatus,
        /// NewStatus and MessageResult, to FaceMessage, and records the Reader as the acting user
        /// on hisDataObj.
        /// </summary>
        public string ModifyMessageRecordByKeyConditions(string InValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string errMsg = "";
            string returnValue = "0";
            try
            {
                xmlDoc.LoadXml(InValue);
                //消息类别
                int messageClassId = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageClassId"));
                //阅读者
                string readerSysId = GetXmlNodeValue(xmlDoc, "data", "Reader");
                // If no hisDataObj exists yet, one is created from the local database time, so the
                // UserSysId assignment below has an object to write to.
                if (this.hisDataObj == null)
                {
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                FaceMessage faceMessage = new FaceMessage(this.hisDataObj);
                // The reader id is written onto the same hisDataObj instance that was handed to
                // FaceMessage on the previous line.
                hisDataObj.UserSysId = readerSysId;
                //消息结果
                string messageResult = GetXmlNodeValue(xmlDoc, "data", "MessageResult");
                //旧状态
                string oldStatus = GetXmlNodeValue(xmlDoc, "data", "OldStatus");
                //新状态
                string newStatus = GetXmlNodeValue(xmlDoc, "data", "NewStatus");
                //消息查询方式
                int messageQueryType = int.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageQueryType"));
                //消息关键字
                string messageKeyWord = GetXmlNodeValue(xmlDoc, "data", "MessageKeyWord");
                //消息关键ID
                decimal messageKeyId = decimal.Parse(GetXmlNodeValue(xmlDoc, "data", "MessageKeyId"));


                // The reply is 1 whenever this call returns without throwing.
                faceMessage.ModifyMessageRecordByKeyConditions(messageClassId, messageResult, oldStatus, newStatus, messageQueryType, messageKeyWord, messageKeyId);
            }
            catch
            {
                // Every exception, whether from LoadXml, a Parse call or the update itself, is
                // reported with the same fixed XML loading message.
                errMsg = "加载XML文件错误！";
            }
            returnValue = (errMsg == "") ? "1" : "0";
            return this.getReturnXmlStr(returnValue, errMsg);

        }
        /// <summary>
        /// 按消息ID修改消息状态  从待办消息列表处理信息
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string ModifyMessageRecordById(string InValue)
        {
            // Marks the listed message ids as processed and/or read, with UserSysId as the acting
            // user. A false result from FaceMessage becomes an update failure reply, and an
            // exception's text is returned as ErrMsg.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string errMsg = "";
            string returnValue = "0";
            try
            {
                xmlDoc.LoadXml(InValue);
                //UserSysId
                string userSysId = GetXmlNodeValue(xmlDoc, "data", "UserSysId");
                // Uses the same lazy creation as ModifyMessageRecordByKeyConditions, but here the
                // user id is set before FaceMessage is constructed.
                if (this.hisDataObj == null)
                {
                    this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                hisDataObj.UserSysId = userSysId;
                //处理方式 PROCESS_MESSAGE承诺会被实现的消息     IGNORE_MESSAGE 忽略消息
                string handleWay = GetXmlNodeValue(xmlDoc, "data", "HandleWay");
                //需要处理的消息ID列表（用逗号隔开的字符串）
                string idListToProcess = GetXmlNodeValue(xmlDoc, "data", "IdListToProcess");
                //需要读取的消息ID列表（用逗号隔开的字符串）
                string idListToRead = GetXmlNodeValue(xmlDoc, "data", "IdListToRead");
                //处理状态旧状态
                string processStausOld = GetXmlNodeValue(xmlDoc, "data", "ProcessStausOld");
                //处理状态新状态
                string processStausNew = GetXmlNodeValue(xmlDoc, "data", "ProcessStausNew");
                //阅读状态旧状态
                string readStatusOld = GetXmlNodeValue(xmlDoc, "data", "ReadStatusOld");
                //阅读状态新状态
                string readStatusNew = GetXmlNodeValue(xmlDoc, "data", "ReadStatusNew");

                FaceMessage faceMessage = new FaceMessage(this.hisDataObj);

                // The id lists are passed on as the raw comma-separated strings, e.g. 101,102,103,
                // without being split here.
                bool bModifyMessage = faceMessage.ModifyMessageRecordById(handleWay, idListToProcess, idListToRead, processStausOld, processStausNew, readStatusOld, readStatusNew);
                if (bModifyMessage == false)
                {
                    errMsg = "更新消息状态失败！";
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
            }
            returnValue = (errMsg == "") ? "1" : "0";
            return this.getReturnXmlStr(returnValue, errMsg);

        }
        /// <summary>
        /// Accepts Base64 text holding UTF-8 JSON, reads the decoded JSON as a MessageType and
        /// dispatches on its type field. Example: the JSON {"type":"HisMessage","id":12345}, Base64
        /// encoded by the caller, is decoded here, and GetMessageRecord receives the string 12345.
        /// Any other type returns false. Any exception also returns false, including a bad Base64
        /// string or a failure thrown back by GetMessageRecord.
        /// </summary>
        public bool MessageManager(string code)
        {
            bool messageResult = true;
            try
            {
                string messageStr = Encoding.UTF8.GetString(Convert.FromBase64String(code));
                //获取消息类型
                MessageType messageBodyType = HttpJsonTools.JsonHelper.DeserializeJsonToObject<MessageType>(messageStr);
                string messageType;
                messageType = messageBodyType.type;
                switch (messageType)
                {
                    case "HisMessage":
                        // id is a double, so its ToString form is sent; whole values such as 12345
                        // produce no decimal point.
                        GetMessageRecord(messageBodyType.id.ToString());
                        break;
                    default:
                        messageResult = false;
                        break;
                }

            }
            catch (Exception)
            {
                messageResult = false;
            }

            return messageResult;

        }
        /// <summary>
        /// 解析消息转储到待办消息
        /// </summary>
        /// <param name="id"></param>
        public void GetMessageRecord(string id)
        {
            // Fetches the message behind id from the remote consultation service, then saves a
            // department message and a treatment record on one transfer. A failure anywhere calls
            // RollbackTran and logs under HisMessage. It is then rethrown as a new Exception
            // carrying only the message text, which MessageManager turns into false.
            MessageRecord messageRecord = new MessageRecord();
            TreatmentRecord treatmentRecord = new TreatmentRecord();
            MessageTypeSave messageTypeSave = new MessageTypeSave();
            string errMsg = "";
            bool isAddResult = false;
            ITransfer transfer = new Transfer();
            FaceMessage faceMessage = new FaceMessage(transfer, this.hisDataObj);
            FaceOutPats faceOutPats = new FaceOutPats(transfer, this.hisDataObj);
            try
            {
                // The transaction is opened before the remote request, so a failed request also
                // ends in RollbackTran.
                transfer.BeginTran();
                // The endpoint URL comes from configuration, looked up with the names
                // UrlWebServiceForRemoteConsultation and ZZMessageUrl.
                string ConfigConsuttationPath = ConfigIn.GetConfigValueForValue("UrlWebServiceForRemoteConsultation", "ZZMessageUrl");
                var hhelper = new HttpJsonTools.HttpWebRequestHelper(ConfigConsuttationPath);
                jsonMessageContetn JsonMessage = new jsonMessageContetn();
                JsonMessage.id = id;
                // Sends a jsonMessageContetn holding only the id and reads the reply as
                // MessageTypeSave.
                messageTypeSave = hhelper.Send<MessageTypeSave>(JsonMessage);
                //消息主题
                if (string.IsNullOrEmpty(messageTypeSave.messageTitle))
                {
                    throw (new Exception("消息显示内容不能为空或者NULL！"));
                }

                //消息正文
                if (string.IsNullOrEmpty(messageTypeSave.messageContent))
                {
                    throw (new Exception("消息全部内容不能为空或者NULL！"));
                }

                //消息发送科室
                if (string.IsNullOrEmpty(messageTypeSave.deptId))
                {
                    throw (new Exception("消息接收科室ID不能为空或者NULL！"));
                }

                // Only title, content and deptId are checked; the patient and referral fields are
                // copied as they come.
                messageRecord.MessageTitle = messageTypeSave.messageTitle;
                messageRecord.MessageContent = messageTypeSave.messageContent;
                messageRecord.DeptId = messageTypeSave.deptId;
                // Fixed values make this a class 90001 message with status 1 and MessageToType 10.
                // UserSysId is left empty, so DeptId is the only recipient field set.
                messageRecord.MessageClassId = 90001;
                messageRecord.MessageContentIdVarchar = "0";
                messageRecord.MessageStatus = "1";
                //发送对象类型：0个人 1 科室
                messageRecord.MessageToType = 10;
                //接收者ID 如果是个人的话就是个人ID 如果是科室的话 暂时录入NULL
                messageRecord.UserSysId = "";
                //消息创建日期
                messageRecord.CreateTime = DataBaseInfo.GetDataBaseNow();
                //读取时间
                messageRecord.ReadTime = DataBaseInfo.GetDataBaseNow();
                //消息读取人 暂时录入NULL
                messageRecord.Reader = "";
                //消息来源科ID
                messageRecord.SourceDept = "";
                //消息来源人ID
                messageRecord.SourceUser = "";
                //该消息是否已查阅 默认值为0 0→ N 未清除 1→Y已清除 对应实体类型PAT_MESSAGE_RECORD
                messageRecord.IsAudit = true;
                //清除标识符 0：未清除 1：已清除
                messageRecord.ClearStatus = 0;
                //关键字
                messageRecord.MessageKeyword = "";
                // Keyword and key id are blank. ExpiredTime below is set seven days after the
                // database time, so a message created at 09:00 on the 1st expires at 09:00 on the
                // 8th.
                messageRecord.MessageKeyid = 0;
                //处理结果
                messageRecord.MessageResult = "";
                //Y→是已读
                messageRecord.MessageRelaId = 0;
                //消息失效标志 true:已失效 false：未失效
                messageRecord.IsExpired = false;
                //消息失效日期
                messageRecord.ExpiredTime = DataBaseInfo.GetDataBaseNow().AddDays(7d);
                //消息失效时间
                messageRecord.InvalidTime = DataBaseInfo.GetDataBaseNow();
                //消息失效方式   0：人工失效；1：系统自动失效
                messageRecord.ExpireWay = 0;
                //消息针对的对象，-1默认：通用
                messageRecord.MessageAim = -1;
                //是否紧急处理
                messageRecord.IsUrgency = false;
                //是否进行提示
                messageRecord.IsTip = false;
                //UserId
                messageRecord.UserId = "";
                //危急值归属记录ID
                messageRecord.CriticalValueRecordId = 0;

                // The treatment record takes the patient and referral fields of the same reply, so
                // both saved rows describe one remote message.
                treatmentRecord.OutPatCode = messageTypeSave.outPatId;
                treatmentRecord.PatName = messageTypeSave.patName;
                treatmentRecord.UnionId = messageTypeSave.unionId;
                treatmentRecord.MtcApplyId = messageTypeSave.mtcApplyId;
                treatmentRecord.ApplyTime = messageTypeSave.applyDate;
                treatmentRecord.HospitalId = messageTypeSave.formHosId;
                treatmentRecord.HospitalName = messageTypeSave.formHosName;
                treatmentRecord.ApplyUserSysId = messageTypeSave.formUserSysId;
                treatmentRecord.ApplyUserName = messageTypeSave.formDocName;
                treatmentRecord.ReqType = messageTypeSave.reqType;


                // The message is saved first; if the treatment record then fails, the throw
                // reaches the catch, which calls RollbackTran on the transfer both saves used.
                isAddResult = faceMessage.AddMessageRecordNew(messageRecord);
                if (isAddResult == false)
                {

                    throw (new Exception("写入转诊消息失败！"));
                }

                isAddResult = faceOutPats.CallAddTreatmentRecord(treatmentRecord);
                if (!isAddResult)
                {
                    throw (new Exception("写入转诊记录失败！"));
                }

                transfer.ExecuteAll();
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                transfer.RollbackTran();
                ErrorLog.AddErrorLog("HisMessage", e, "MessageService");
                isAddResult = false;
            }
            // isAddResult is true here only when CallAddTreatmentRecord succeeded and ExecuteAll
            // did not throw; otherwise the stored text is rethrown.
            if (isAddResult == false)
            {
                throw (new Exception(errMsg));
            }



        }

        /// <summary>
        /// Takes plain JSON, without Base64, and accepts only the EMRMessage type. Its title,
        /// content and deptId arrive in the same object and are stored by AddMsgRecord. Any other
        /// type or any exception returns false.
        /// </summary>
        public bool MsgManager(string code)
        {
            bool messageResult = true;
            try
            {
                //获取消息类型
                MessageType messageBodyType = HttpJsonTools.JsonHelper.DeserializeJsonToObject<MessageType>(code);
                string messageType;
                messageType = messageBodyType.type;
                switch (messageType)
                {
                    case "EMRMessage":
                        AddMsgRecord(messageBodyType);
                        break;
                    default:
                        messageResult = false;
                        break;
                }

            }
            catch (Exception)
            {
                messageResult = false;
            }

            return messageResult;

        }

        /// <summary>
        /// Stores a class 100001 department message built from the title, content and deptId of
        /// msg. It uses the same fixed defaults as GetMessageRecord, including expiry seven days
        /// after the database time. No Transfer or treatment record is involved. Exceptions are
        /// logged under EMRMessage, and both a false save and an exception end in a new Exception
        /// holding the message text.
        /// </summary>
        public void AddMsgRecord(MessageType msg)
        {
            MessageRecord messageRecord = new MessageRecord();

            string errMsg = "";
            bool isAddResult = false;
            try
            {
                FaceMessage faceMessage = new FaceMessage(this.hisDataObj);

                //消息主题
                if (string.IsNullOrEmpty(msg.title))
                {
                    throw (new Exception("消息显示内容不能为空或者NULL！"));
                }

                //消息正文
                if (string.IsNullOrEmpty(msg.content))
                {
                    throw (new Exception("消息全部内容不能为空或者NULL！"));
                }

                //消息发送科室
                if (string.IsNullOrEmpty(msg.deptId))
                {
                    throw (new Exception("消息接收科室ID不能为空或者NULL！"));
                }

                messageRecord.MessageTitle = msg.title;
                messageRecord.MessageContent = msg.content;
                messageRecord.DeptId = msg.deptId;
                messageRecord.MessageClassId = 100001;
                messageRecord.MessageContentIdVarchar = "0";
                messageRecord.MessageStatus = "1";
                //发送对象类型：0个人 1 科室
                messageRecord.MessageToType = 10;
                //接收者ID 如果是个人的话就是个人ID 如果是科室的话 暂时录入NULL
                messageRecord.UserSysId = "";
                //消息创建日期
                messageRecord.CreateTime = DataBaseInfo.GetDataBaseNow();
                //读取时间
                messageRecord.ReadTime = DataBaseInfo.GetDataBaseNow();
                //消息读取人 暂时录入NULL
                messageRecord.Reader = "";
                //消息来源科ID
                messageRecord.SourceDept = "";
                //消息来源人ID
                messageRecord.SourceUser = "";
                //该消息是否已查阅 默认值为0 0→ N 未清除 1→Y已清除 对应实体类型PAT_MESSAGE_RECORD
                messageRecord.IsAudit = true;
                //清除标识符 0：未清除 1：已清除
                messageRecord.ClearStatus = 0;
                //关键字
                messageRecord.MessageKeyword = "";
                messageRecord.MessageKeyid = 0;
                //处理结果
                messageRecord.MessageResult = "";
                //Y→是已读
                messageRecord.MessageRelaId = 0;
                //消息失效标志 true:已失效 false：未失效
                messageRecord.IsExpired = false;
                //消息失效日期
                messageRecord.ExpiredTime = DataBaseInfo.GetDataBaseNow().AddDays(7d);
                //消息失效时间
                messageRecord.InvalidTime = DataBaseInfo.GetDataBaseNow();
                //消息失效方式   0：人工失效；1：系统自动失效
                messageRecord.ExpireWay = 0;
                //消息针对的对象，-1默认：通用
                messageRecord.MessageAim = -1;
                //是否紧急处理
                messageRecord.IsUrgency = false;
                //是否进行提示
                messageRecord.IsTip = false;
                //UserId
                messageRecord.UserId = "";
                //危急值归属记录ID
                messageRecord.CriticalValueRecordId = 0;


                isAddResult = faceMessage.AddMessageRecordNew(messageRecord);
                if (isAddResult == false)
                {
                    errMsg = "写入消息失败！";
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                ErrorLog.AddErrorLog("EMRMessage", e, "MessageService");
                isAddResult = false;
            }
            if (isAddResult == false)
            {
                throw (new Exception(errMsg));
            }


        }

        /// <summary>
        /// Reads a ROOT element with upper-case child names into a PhoneMessageModel and saves it
        /// through InPatsBL. SEND_FLAG must be an integer, and SEND_TIME, EXPECT_TIME and
        /// CREATE_TIME must be dates, because Convert throws on the empty string a missing element
        /// yields. The reply is 1 when AddPhoneMessageRecord returns true and 0 otherwise. When an
        /// exception was thrown, its text follows the write failure prefix in ErrMsg.
        /// </summary>
        public string AddPhoneMessageInfo(string xmlStr)
        {
            bool returnVal;
            string errMsg = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlStr);
                PhoneMessageModel pm = new PhoneMessageModel();
                pm.MessageContent = GetXmlNodeValue(xmlDoc, "ROOT", "MESSAGE_CONTENT");
                pm.SendPhonenum = GetXmlNodeValue(xmlDoc, "ROOT", "SEND_PHONENUM");
                pm.SendFlag = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "ROOT", "SEND_FLAG"));
                pm.SendTime = Convert.ToDateTime(GetXmlNodeValue(xmlDoc, "ROOT", "SEND_TIME"));
                pm.Sourse = GetXmlNodeValue(xmlDoc, "ROOT", "SOURSE");
                pm.ExpectTime = Convert.ToDateTime(GetXmlNodeValue(xmlDoc, "ROOT", "EXPECT_TIME"));
                pm.CreateTime = Convert.ToDateTime(GetXmlNodeValue(xmlDoc, "ROOT", "CREATE_TIME"));
                // InPatsBL is given the transfer and HisDataObj from the base class rather than a
                // local Transfer.
                InPatsBL ibl = new InPatsBL(transfer, this.HisDataObj);
                returnVal = ibl.AddPhoneMessageRecord(pm);
            }
            catch (Exception exp)
            {
                ErrorLog.AddErrorLog("", exp, "HISWebSerivice写入手机消息失败！" + exp.Message.ToString());
                returnVal = false;
                errMsg = "HISWebSerivice写入手机消息失败！" + exp.Message.ToString();
            }
            return this.getReturnXmlStr((returnVal) ? "1" : "0", errMsg);
        }

        /// <summary>
        /// Returns the node at /rootName/nodeName, or null. An XPath that cannot be parsed, for
        /// example a name containing a bracket, also gives null instead of an exception.
        /// </summary>
        private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode node = null;
            try
            {
                node = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
            }
            catch
            {
                node = null;
            }
            return node;
        }
        /// <summary>
        /// 获取节点值
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            // Returns the inner text of /rootName/nodeName, or an empty string when no such node
            // exists, so callers cannot tell a missing element from an empty one. Unlike
            // GetXmlNode, an invalid path is not caught here. Example: for
            // <data><MessageStatus>1</MessageStatus></data>, rootName data and nodeName
            // MessageStatus give 1.
            string retValue = "";
            if (xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName) == null)
            {
                return retValue;
            }
            retValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return retValue;
        }

        /// <summary>
        /// 构造返回String
        /// </summary>
        /// <param name="ReturnValue"></param>
        /// <param name="ErrMsg"></param>
        /// <returns></returns>
        private string getReturnXmlStr(string ReturnValue, string ErrMsg)
        {
            // Builds a fixed reply shape: for ReturnValue 0 and ErrMsg X, the body after the XML
            // declaration is <output><ReturnValue>0</ReturnValue><ErrMsg>X</ErrMsg></output>.
            StringBuilder retStr = new StringBuilder();
            retStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            retStr.Append("<output>");
            retStr.Append("<ReturnValue>" + ReturnValue + "</ReturnValue>");
            retStr.Append("<ErrMsg>" + ErrMsg + "</ErrMsg>");
            retStr.Append("</output>");
            return retStr.ToString();
        }
    }
    /// <summary>
    /// JSON shape read by MessageManager and MsgManager. type selects the branch, the HisMessage
    /// branch uses id, and the EMRMessage branch uses title, content and deptId. The remaining
    /// fields mirror those of MessageTypeSave.
    /// </summary>
    public class MessageType
    {
        public double id { get; set; }
        public string type { get; set; }

        public string title { get; set; }

        public string content { get; set; }
        //消息发送科室
        public string deptId { get; set; }

        public string outPatId { get; set; }

        public string patName { get; set; }

        public string unionId { get; set; }

        public decimal mtcApplyId { get; set; }

        public System.DateTime applyDate { get; set; }

        public string formHosId { get; set; }

        public string formHosName { get; set; }

        public string formUserSysId { get; set; }

        public string formDocName { get; set; }

        public int reqType { get; set; }
    }
    /// <summary>
    /// Reply read from the remote consultation service in GetMessageRecord. messageTitle,
    /// messageContent and deptId fill the MessageRecord and must be non-empty. The other fields are
    /// copied into the TreatmentRecord: outPatId goes to OutPatCode, and formHosId, formHosName,
    /// formUserSysId and formDocName go to the applying hospital and user fields.
    /// </summary>
    public class MessageTypeSave
    {

        public string messageTitle { get; set; }

        public string messageContent { get; set; }
        //消息发送科室
        public string deptId { get; set; }

        public string outPatId { get; set; }

        public string patName { get; set; }

        public string unionId { get; set; }

        public decimal mtcApplyId { get; set; }

        public System.DateTime applyDate { get; set; }

        public string formHosId { get; set; }

        public string formHosName { get; set; }

        public string formUserSysId { get; set; }

        public string formDocName { get; set; }

        public int reqType { get; set; }
    }


}
