/*
 * Reports a cash refund to the external payment platform. It reads the cashier, the patient and
 * the refunded invoice-detail IDs from the request XML, and asks the outpatient charge DAL how
 * much those details actually returned. It then posts the four values as JSON to a URL taken from
 * the outpatient configuration. The reply's code and msg fields fill the result. An exception from
 * parsing, the database, the network or the reply is caught and returned as a failed result that
 * carries its message.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.MobilePayment;

namespace ZYHISBLLComm.MobilePayment
{
    /// <summary>
    /// 百灵（CybeNix）支付平台的客户端
    /// </summary>
    public class WebServiceForCybeNixService : AbstractBLL
    {
        public WebServiceForCybeNixService(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 现金退费：入参 &lt;root&gt; UserSysId（收款员）、OutPatId、invoiceDetailIds（已退费的原发票明细，逗号分隔）&lt;/root&gt;；
        /// 按这些明细实际退回的金额（冲销与重开明细之差）以 JSON 提交到 ConfigMZSK CybeNixPaymentPlatformSetting/CybeNixCashRefundUrl，
        /// 平台应答 {code, msg}，code 为 0 时成功。出错时 ErrMsg 为原因
        /// </summary>
        public CybeNixRefundResult CybeNixCashRefund(string xml)
        {
            CybeNixRefundResult result = new CybeNixRefundResult();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities that the
                // XML refers to.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // If the node is missing, SelectSingleNode returns null, and the exception that
                // follows is reported through ErrMsg.
                string detailIds = doc.SelectSingleNode("/root/invoiceDetailIds").InnerText;
                // The amount is worked out from the stored invoice details, so the request XML
                // only names the details and never carries a sum.
                decimal amount = GetDALInstance<IOutChargeCureDAL>().SelectRefundedAmount(detailIds);
                string request = JsonConvert.SerializeObject(new
                {
                    outPatId = doc.SelectSingleNode("/root/OutPatId").InnerText,
                    casherId = doc.SelectSingleNode("/root/UserSysId").InnerText,
                    invoiceDetailIds = detailIds,
                    amount = amount
                });
                string url = ConfigMZSK.GetConfigValueForValue("CybeNixPaymentPlatformSetting", "CybeNixCashRefundUrl");
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    JObject answer = JObject.Parse(client.UploadString(url, request));
                    // If the reply has no code field, the int cast throws, and the catch turns
                    // that into a failed result.
                    result.IsSuccess = (int)answer["code"] == 0;
                    result.ErrMsg = (string)answer["msg"];
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.ErrMsg = ex.Message;
            }
            return result;
        }
    }
}
