using System.ServiceModel;
using ZYHISDAL;
using ZYHISModel;
using Newtonsoft.Json.Linq;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace HISWebService.CardPay
{
    /// <summary>
    /// This contract mixes typed and untyped parameters. CheckInPatPrepayLeftAmount and
    /// CheckInPatPrepayLeft take decimal PatInHosId and Amount, and RemoveOutOrderChargeTmp takes a
    /// decimal outPatId. Malformed numbers for these fail during deserialization, before service
    /// code runs. Most other ids and amounts are strings, including the amount in
    /// OnLineCardRecharge and VirtualRecharge, so parsing and format errors surface inside the
    /// implementation instead. WCF does not allow two operations with the same name in one
    /// contract, so every method here has a distinct name. PayForOutChargeByOrderId and
    /// PayForOutChargeByOrderIdXml share the same parameter list but are separate SOAP actions.
    /// Parameter names and their order make up each request's wrapper element, and changing either
    /// breaks existing callers. ThirdPartyExecCardRecharge and GetThirdPartyCardRechargeBalance
    /// take all their fields inside one inVal string, so adding a field there does not change the
    /// WSDL. The #region blocks are ignored by WCF.
    /// </summary>
    [ServiceContract]
    public interface IServiceCardPay
    {
        ///<summary>
        /// A sample service operation
        ///</summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// 执行费用,仅卡支付专用
        /// </summary>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        [OperationContract]
        string PayForOutChargeByExeDept(string outPatId, string exeDeptId, string userSysId);

        /// <summary>
        /// 测试调用
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [OperationContract]
        string TestMethod(string value);

        /// <summary>
        /// 收费
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [OperationContract]
        string PayForOutChargeByOrderId(string outPatId, string orderId, string exeDeptId, string userSysId);

        /// <summary>
        /// 收费Xml
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [OperationContract]
        string PayForOutChargeByOrderIdXml(string outPatId, string orderId, string exeDeptId, string userSysId);

        /// <summary>
        /// 查询病人默认名称资料
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        [OperationContract]
        string PayForOutChargeByMainOrderIdStr(string outPatId, string mainOrderIdStr, string exeDeptId, string userSysId);

        /// <summary>
        /// 收费
        /// </summary>
        /// <param name="AutoId"></param>
        /// <returns></returns>
        [OperationContract]
        string GetCardInfoByFullNo(string cardNo);
        
        /// <summary>
        /// 收费
        /// </summary>
        /// <param name="AutoId"></param>
        /// <returns></returns>
        [OperationContract]
        string PayForOutCharge(string AutoId, string userSysId);

        /// <summary>
        /// 收费
        /// </summary>
        /// <param name="AutoId"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPatBalance(string outPatId);

        /// <summary>
        /// 查询患者可以支付余额
        /// </summary>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        [OperationContract]
        string GetPatBalanceCanPay(string outPatId);

        /// <summary>
        /// 检查预交金
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="Amount"></param>
        /// <returns></returns>
        [OperationContract]
        string CheckInPatPrepayLeftAmount(decimal PatInHosId,decimal Amount,string exeDeptId);

        /// <summary>
        /// 检查预交金
        /// </summary>
        /// <param name="PatInHosId"></param>
        /// <param name="rderIdStr"></param>
        /// <returns></returns>
        [OperationContract]
        string CheckInPatPrepayLeft(decimal PatInHosId, string InOrderIdStr, string exeDeptId);

        #region 门诊回退


        /// <summary>
        /// 门诊回退
        /// </summary>
        /// <param name="value"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        [OperationContract]
        string BackProcessForMZ(string PatId, string BackChargeArr, string exeDeptId, string userSysId);

        /// <summary>
        /// PACS退费接口
        /// </summary>
        /// <param name="PatId">患者门诊卡id</param>
        /// <param name="OutOrderIdWithQuantity">退款费用明细和退款数量,多条记录 '|'分割</param>
        /// <param name="exeDeptId">执行科室id</param>
        /// <param name="userSysId">用户id</param>
        /// <returns>状态值，200为成功，404为失败</returns>
        [OperationContract]
        string BackProcessForPacs(string PatId, string OutOrderIdWithQuantity, string exeDeptId, string userSysId);

        /// <summary>
        /// 医技退费医嘱接口
        /// </summary>
        /// <param name="PatId">患者门诊卡id</param>
        /// <param name="CardId">门诊卡ID</param>
        /// <param name="InvoiceDetailLArry">发票II</param>
        /// <param name="exeDeptId">执行科室id</param>
        /// <param name="userSysId">用户id</param>
        /// <returns>退费某些必要字段</returns>
        [OperationContract]
        string MedicalTechnologyRefundRequest(string PatId, string CardId, string InvoiceDetailLArry, string exeDeptId, string userSysId);

        /// <summary>
        /// 医技科室查询退费执行医嘱及本次发票退费明细列表
        /// </summary>
        /// <param name="PatId">患者门诊卡id</param>
        /// <param name="CardId">门诊卡ID</param>
        /// <param name="exeDeptId">执行科室id</param>
        /// <param name="userSysId">用户id</param>
        /// <returns>返回可退费列表信息</returns>
        [OperationContract]
        string MedicalTechnologyDetailList(string PatId, string CardId, string exeDeptId, string userSysId);

        #endregion

        #region 门诊未收费取消

        /// <summary>
        /// 医嘱id删除医嘱
        /// </summary>
        /// <param name="docOrderId"></param>
        /// <returns></returns>
        [OperationContract]
        string RemoveDocOrderByOrderIds(string docOrderIds);

        /// <summary>
        /// 门诊医嘱收费临时表删除
        /// </summary>
        /// <param name="docOrderId"></param>
        /// <returns></returns>
        [OperationContract]
        string RemoveOutOrderByOrderIds(string mainOrderIds);

        /// <summary>
        /// 删除收费临时表
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        [OperationContract]
        string RemoveOutOrderChargeTmp(decimal outPatId, string col);
        #endregion

        #region PACS

        /// <summary>
        /// 获取Pacs的费用
        /// </summary>
        /// <param name="PatId"></param>
        /// <param name="exeDeptId"></param>
        /// <param name="userSysId"></param>
        /// <returns></returns>
        [OperationContract]
        string GetRequestForChargeListToPacs(string PatId,  string exeDeptId, string userSysId);

        #endregion

        #region 门诊UI接口
        /// <summary>
        /// 门诊退费UI接口
        /// </summary>
        /// <param name="PatId">病人ID</param>
        /// <param name="invoiceDetailIdWithQuantity">退费医嘱及发票信息</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        [OperationContract]
        string BackProcessChargeForMZ(string PatId, string invoiceDetailIdWithQuantity, string exeDeptId, string userSysId);

        /// <summary>
        /// 门诊收费UI接口
        /// </summary>
        /// <param name="outPatId">病人ID</param>
        /// <param name="chargeTempAutoIDS">收费医嘱用|号分隔</param>
        /// <param name="PayID">点NR票据支付时显示的内容</param>
        /// <param name="payPal">支付宝,微信,银联卡黏贴到此处解析</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <param name="userSysId">操作员</param>
        /// <returns></returns>
        [OperationContract]
        string PayForOutChargeByCash(string outPatId, string chargeTempAutoIDS, string PayID, string payPal, string exeDeptId, string userSysId);

        /// <summary>
        /// 充值UI接口
        /// </summary>
        /// <param name="outPatId">病人ID</param>
        /// <param name="payTypeId">支付方式</param>
        /// <param name="amount">支付金额</param>
        /// <param name="userSysId">操作员</param>
        /// <param name="exeDeptId">执行科室</param>
        /// <returns></returns>
        [OperationContract]
        string OnLineCardRecharge(string outPatId, string payTypeId, string amount, string userSysId, string exeDeptId);
        #endregion

        #region 院内发票

        /// <summary>
        /// 更新and验证发票
        /// </summary>
        /// <param name="InvoiceIdList">发票号列表</param>
        /// <returns></returns>
        [OperationContract]
        string CheckInvoiceDeaIdEffective(string InvoiceIdList);

        /// <summary>
        /// 发票打印查询
        /// </summary>
        /// <param name="inValue">入参</param>
        /// <returns>出参</returns>
        [OperationContract]
        string QueryInvoiceInfo(string inValue);

        /// <summary>
        /// 缴费打印收费明细发票
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string CardPayInvoiceMedCash(string inValue);

        /// <summary>
        /// 发票退费打印查询
        /// </summary>
        /// <param name="inValue">入参</param>
        /// <returns>出参</returns>
        [OperationContract]
        string GetInvoiceDetailsByOrderIds(string inValue);

        #endregion

        #region 增加手机闪惠

        /// <summary>
        /// 撤销网络结算
        /// </summary>
        /// <param name="inValue">入参</param>
        /// <returns>出参</returns>
        [OperationContract]
        string RevockNetworkSettle(string xml);

        #endregion


        /// <summary>
        /// 根据patId获取该患者SignInfo信息(生成二维码支付用)
        /// </summary>
        /// <param name="patId">labedid_or_cardid</param>
        /// <returns>out_pat_card_map表subs_id，status_flag，subs_type_code，data_xml_doc</returns>
        [OperationContract]
        string GetPatsSignInfo(string patId);

        /// <summary>
        /// 发票自主红冲
        /// </summary>
        /// <param name="invoiceIds">发票Id组,’|’间隔</param>
        /// <param name="operatorId">操作员Id</param>
        /// <returns></returns>
        [OperationContract]
        string CancellationInvoice(string invoiceIds, string operatorId);

        /// <summary>
        /// 第三方支付门诊卡账户充值接口
        /// </summary>
        /// <param name="inVal">inUserId 操作员id</param>
        /// <param name="inVal">outPatId 病人id</param>
        /// <param name="inVal">payType 支付方式编码 </param>
        /// <param name="inVal">rechargeTotalFee 充值总金额</param>
        /// <param name="inVal">tranDate 1900-01-01（格式：yyyy-MM-dd HH:mm:ss）流水交易时间</param>
        /// <param name="inVal">financeCode 金融机构代码（选填）</param>
        /// <param name="inVal">outTradeNo 商户系统内部订单号</param>
        /// <param name="inVal">deviceId 终端编码</param>
        /// <param name="inVal">businessType 业务办理返回编码</param>
        /// <param name="inVal">businessSeq 业务办理序列号</param>
        /// <param name="outVal">status 状态 200 成功，404 失败</param>
        /// <param name="outVal">message 信息</param>
        /// <returns></returns>
        [OperationContract]
        string ThirdPartyExecCardRecharge(string inVal);

        /// <summary>
        /// 门诊卡账户联调院内充值
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="payTypeId"></param>
        /// <param name="amount"></param>
        /// <param name="userSysId"></param>
        /// <param name="exeDeptId"></param>
        /// <returns></returns>
        [OperationContract]
        string VirtualRecharge(string outPatId, string payTypeId, string amount, string userSysId, string exeDeptId);

        /// <summary>
        /// 第三方获取门诊患者账户余额
        /// </summary>
        /// <param name="inVal">inOutPatId 病人id</param>
        /// <param name="outVal">totalPlatMoney 患者门诊卡账户余额；status 成功标记（200：成功，404：失败）； message 结果</param>
        /// <returns></returns>
        [OperationContract]
        string GetThirdPartyCardRechargeBalance(string inVal);
    }
}
