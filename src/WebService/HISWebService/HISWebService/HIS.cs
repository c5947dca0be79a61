/*
 * Handles old-style XML requests through a single Call entry point. Call parses the request, reads
 * /Request/Header/FunCode, and passes the raw XML unchanged to the matching ExchangeParameter
 * method. That method's string becomes the response. Code 1010 is answered locally with a fixed
 * success message. Any unlisted code returns an empty string, and malformed XML or a missing
 * FunCode node makes the call throw.
 */
using System;

namespace JALNOTOR
{
    /// <summary>
    /// With IncludeExceptionDetailInFaults set, exception details from these methods are sent back
    /// to the client in SOAP faults.
    /// </summary>
    [System.ServiceModel.ServiceBehaviorAttribute(IncludeExceptionDetailInFaults = true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "", Namespace = "")]
    public class HIS : IHIS
    {
        public void DoWork()
        {
        }

        /// <summary>
        /// 兼容旧接口 调用院内接口方法
        /// </summary>
        public string Call(string LdInPramaXmlStr)
        {
            System.Xml.XmlDocument ldDocument = new System.Xml.XmlDocument();
            // LoadXml throws XmlException for malformed input before any dispatch happens.
            ldDocument.LoadXml(LdInPramaXmlStr);
            string xmlFormResult = "";
            HISWebService.ExchangeParameter exchangeEntity = new HISWebService.ExchangeParameter();
            // SelectSingleNode returns null if the path is missing, and InnerText on null then
            // throws NullReferenceException.
            switch (ldDocument.SelectSingleNode("/Request/Header/FunCode").InnerText)
            {
                case "1010"://网络测试
                    xmlFormResult = this.CheckNetWorkLinking("1010");
                    break;
                case "1011": //根据患者手机、特约号、病历号、门诊号、医保号、就诊卡号查询患者门诊就诊信息
                    xmlFormResult = exchangeEntity.GetOutPatInfo(LdInPramaXmlStr);
                    break;
                case "1012": //查询病人住院信息
                    xmlFormResult = exchangeEntity.GetPatInHosInfo(LdInPramaXmlStr);
                    break;
                case "1110"://根据患者证件号码查询患者身份信息
                    xmlFormResult = exchangeEntity.CheckIdCardNo(LdInPramaXmlStr);
                    break;
                case "1111"://用户首次注册，写入门诊患者信息（同时注册预约就诊卡）[电子健康卡平台]
                    xmlFormResult = exchangeEntity.AddOutPatient(LdInPramaXmlStr);
                    break;
                case "1211"://获取可挂号科室信息
                    xmlFormResult = exchangeEntity.GetRegiseterDept(LdInPramaXmlStr);
                    break;
                case "1212":  //获取上下级科室可挂号医生
                    xmlFormResult = exchangeEntity.GetRegDoc(LdInPramaXmlStr);
                    break;
                case "1215":  //挂号
                    xmlFormResult = exchangeEntity.ExecRegister(LdInPramaXmlStr);
                    break;
                case "1610"://查看院内收费项目
                    xmlFormResult = exchangeEntity.GetClinicRecord(LdInPramaXmlStr);
                    break;
                case "1612"://查看患者待收费处方列表
                    xmlFormResult = exchangeEntity.GetOutOrderChargeTemp(LdInPramaXmlStr);
                    break;
                case "1615"://微信公众号缴费
                    xmlFormResult = exchangeEntity.DoCash(LdInPramaXmlStr);
                    break;
                case "1710"://执行就诊卡充值
                    xmlFormResult = exchangeEntity.ExecCardRecharge(LdInPramaXmlStr);
                    break;
                case "2210"://查询病人住院账单记录
                    xmlFormResult = exchangeEntity.GetPatInBillRecords(LdInPramaXmlStr);
                    break;
            }
            // Stays "" when no case matched.
            return xmlFormResult;
        }

        /// <summary>
        /// 网络测试
        /// </summary>
        private string CheckNetWorkLinking(string funCode)
        {
            System.Text.StringBuilder xmlResult = new System.Text.StringBuilder();

            // Example reply for 1010: Status 1, an empty ResultMsg, the current time and an empty
            // HisTranSerNo.
            xmlResult.Append("<Response><Header><FunCode>" + funCode);
            xmlResult.Append("</FunCode><Status>1");
            xmlResult.Append("</Status><ResultMsg>");
            // Uses the web server's local clock, not the database time.
            xmlResult.Append("</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            xmlResult.Append("</HisOpTime><HisTranSerNo></HisTranSerNo></Header>");
            xmlResult.Append("<Body><Note></Note></Body></Response>");
            return xmlResult.ToString();
        }
    }
}
