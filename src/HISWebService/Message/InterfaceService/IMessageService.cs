using System.ServiceModel;
using System.Data;

namespace HISWebService.Message
{
    /// <summary>
    /// WCF contract. The two query operations return a DataSet, which is serialized together with
    /// its schema, so a change in the returned columns changes what callers receive. MessageManager
    /// and MsgManager return only a bool, so a false result carries no reason. The gb2312
    /// declaration in the sample XML is only text inside a string parameter, and WCF encodes the
    /// SOAP message itself.
    /// </summary>
    [ServiceContract]
    public interface IMessageService
    {
        /// <summary>
        /// Without IsOneWay, this void operation is request-reply, and the caller waits for the
        /// reply.
        /// </summary>
        [OperationContract]
        void DoWork();
        //xmlStr: XML格式字符传
        //[
        //<?xml version="1.0" encoding="gb2312"?>
        //<Request>
        //  <MessageId></MessageId>
        //  <MessageTitle></MessageTitle>
        //  <MessageClassId></MessageClassId>
        //  <MessageTypeId></MessageTypeId>
        //  <PatInHospotalId></PatInHospotalId>
        //  <PatOutHospotalId></PatOutHospotalId>
        //  <Content></Content>
        //  <Sender></Sender>
        //  <SendTime></SendTime>
        //  <Receiver></Receiver>
        //  <ReceiveTime></ReceiveTime>
        //  <Flag></Flag>
        //  <ClassType></ClassType>
        //  <ApproveState></ApproveState>
        //</Request>
        //返回值 如果成功则返回记录ID; 如果失败则返回字符串 "-1"+错误信息
        [OperationContract]

        string AddMessageRecord(string InValue);
        //查询医院消息记录
        /*
        <?xml version="1.0" encoding="gb2312"?>
        <Request>
          <MessageTypeId></MessageTypeId>           
          <PatInHospotalId></PatInHospotalId>
          <PatOutHospotalId></PatOutHospotalId>
          <Sender></Sender>      用户系统ID,非登录名，返回发送者发送的消息
          <Receiver></Receiver>  用户系统ID,非登录名，返回接收者收到的消息          
        </Request>
        DataSet格式消息：
        <?xml version="1.0" encoding="gb2312"?>
        <Request>
          <MessageId></MessageId>
          <MessageTitle></MessageTitle>
          <MessageClassId></MessageClassId>
          <MessageTypeId></MessageTypeId>
          <PatInHospotalId></PatInHospotalId>
          <PatOutHospotalId></PatOutHospotalId>         
          <Content></Content>
          <Sender></Sender>
          <SendTime></SendTime>
          <Receiver></Receiver>
          <ReceiveTime></ReceiveTime>
          <Flag></Flag>
          <ClassType></ClassType> 消息类型 1:异常通知消息，2:短信、邮件消息， 3:血红蛋白、血小板告警，4:多重耐药消息 
        </Request>
         */
        [OperationContract]
        DataSet GetMessageRecordsByConditions(string InValue);
        //根据消息类型获取消息记录
        /*
        <?xml version="1.0" encoding="gb2312"?>
        <Request>
          <MessageClassId></MessageClassId>
          <MessageTypeId></MessageTypeId>           
          <PatInHospotalId></PatInHospotalId>
          <PatOutHospotalId></PatOutHospotalId>
          <BeginTime></BeginTime>  开始时间，如无指定时间则采用默认时间2005-02-02
          <EndTime></EndTime>      结束时间，如无指定时间则采用当前时间
          <Sender></Sender>      用户系统ID,非登录名，返回发送者发送的消息
          <Receiver></Receiver>  用户系统ID,非登录名，返回接收者收到的消息          
        </Request>   
        DataSet格式消息：
        <?xml version="1.0" encoding="gb2312"?>
        <Request>
          <MessageId></MessageId>
          <MessageTitle></MessageTitle>
          <MessageClassId></MessageClassId>
          <MessageTypeId></MessageTypeId>
          <PatInHospotalId></PatInHospotalId>
          <PatOutHospotalId></PatOutHospotalId>         
          <Content></Content>
          <Sender></Sender>
          <SendTime></SendTime>
          <Receiver></Receiver>
          <ReceiveTime></ReceiveTime>
          <ClassType></ClassType> 消息类型 1:异常通知消息，2:短信、邮件消息， 3:血红蛋白、血小板告警，4:多重耐药消息
        </Request>   
         */
        [OperationContract]

        DataSet GetMessageRecordsByMessageClassId(string InValue);
        //根据记录ID修改医院消息记录
        /*
        <?xml version="1.0" encoding="gb2312"?>
        <Request>
          <MessageId></MessageId> (通过此xml节点标识唯一消息记录)
          <MessageClassId></MessageClassId>
          <MessageTypeId></MessageTypeId>           
          <PatInHospotalId></PatInHospotalId>
          <PatOutHospotalId></PatOutHospotalId>
          <Content></Content>
          <Sender></Sender>      用户系统ID,非登录名，返回发送者发送的消息
          <Receiver></Receiver>  用户系统ID,非登录名，返回接收者收到的消息          
        </Request>   
        返回格式 正确 返回消息Id 错误 返回-1+错误消息
        */
        [OperationContract]
        string ModifyMessageRecordByKeyConditions(string InValue);
        //参数：MessageId--记录ID,ModifyXml--修改后的XML
        /*
        <?xml version="1.0" encoding="gb2312"?>
        <Request>
          <MessageId></MessageId>
          <MessageTitle></MessageTitle>
          <MessageClassId></MessageClassId>
          <MessageTypeId></MessageTypeId>
          <PatInHospotalId></PatInHospotalId>
          <PatOutHospotalId></PatOutHospotalId>         
          <Content></Content>
          <Sender></Sender>
          <SendTime></SendTime>
          <Receiver></Receiver>
          <ReceiveTime></ReceiveTime>
          <Flag></Flag>
        </Request>
         */
        [OperationContract]
        string ModifyMessageRecordById(string InValue);
        /*新加短信服务添加接口
        <?xml version="1.0" encoding="gb2312"?>
        <Request>
          <Mobile></Mobile>       手机号
          <Content></Content>     短息信息
          <type></type>           短信类型:发kjList=2短信
          <subType></subType>     短信二级类型
        </Request>   
        */
        [OperationContract]
        string AddPhoneMessageInfo(string xmlStr);


        //新加短信服务添加接口
        [OperationContract]
        bool MessageManager(string code);
        //新加短信服务添加接口
        [OperationContract]
        bool MsgManager(string code);
    }
}
