/*
 * Wraps the mobile payment platform. Each public method builds a JObject request and sends it
 * through Post to the configured base URL plus an action name. The parsed JSON reply is then
 * mapped into the payment or refund response type by one of two shared converters. Pay and query
 * count a trade state of SUCCESS or REFUND as paid, while refund and refund query count a reply
 * code of SUCCESS as done. Network and parse errors are not caught, so they reach the caller.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZYHISBLLComm.Charge;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 移动支付前置平台的客户端：JSON 提交到 ConfigMZSK MobilePaymentConfig/NetPayUrl 加方法名，应答的 code 为 SUCCESS 时成功
    /// </summary>
    public class WebServiceForNetPay : AbstractBLL
    {
        public WebServiceForNetPay(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 付款码收款：平台扣款成功时 Status 为 1，带平台流水号、付款人与交易时间；未支付时为 0，Msg 为原因
        /// </summary>
        public MobilePaymentResponse MobilePay(MobilePaymentRequest req)
        {
            JObject answer = Post("Pay", new JObject
            {
                ["merchantId"] = req.HosIdVsAliWechat, ["tradeNo"] = req.TradeNoHIS, ["authCode"] = req.AuthCode, ["payType"] = req.PayTypeCode,
                ["totalFee"] = req.TotalFee, ["body"] = req.Body, ["outPatId"] = req.OutPatId, ["businessCode"] = req.BussinessCode, ["businessInfo"] = req.BussinessInfo
            });
            // Only the reply code decides the state here: SUCCESS stays SUCCESS, and anything
            // else, such as FAIL, becomes NOTPAY and gives Status 0.
            return ToPaymentResponse(answer, (string)answer["code"] == "SUCCESS" ? "SUCCESS" : "NOTPAY");
        }

        /// <summary>
        /// 查交易：平台上已付（SUCCESS，或其后有退款 REFUND）时 Status 为 1；TradeState 为平台的交易状态
        /// </summary>
        public MobilePaymentResponse MobilePaymentQuery(MobilePaymentRequest req)
        {
            JObject answer = Post("Query", new JObject { ["merchantId"] = req.HosIdVsAliWechat, ["tradeNo"] = req.TradeNoHIS });
            // The trade state is used when present. A reply with no tradeState falls back to its
            // code, so code SUCCESS alone still counts as paid.
            return ToPaymentResponse(answer, (string)answer["tradeState"] ?? (string)answer["code"]);
        }

        /// <summary>
        /// 撤销交易（已付的退回）；平台撤销成功为 true
        /// </summary>
        public bool CancelMobilePayment(MobilePaymentRequest req)
        {
            // A reply without a code casts to null and gives false.
            return (string)Post("Reverse", new JObject { ["merchantId"] = req.HosIdVsAliWechat, ["tradeNo"] = req.TradeNoHIS })["code"] == "SUCCESS";
        }

        /// <summary>
        /// 退款：平台退款成功时 Status 为 1，带平台退款流水号；平台的应答原文放在 req.ResponseStr
        /// </summary>
        public MobileRefundResponse MobileRefund(MobileRefundRequest req)
        {
            JObject answer = Post("Refund", new JObject
            {
                ["merchantId"] = req.HosIdVsAliWechat, ["tradeNo"] = req.TradeNoHIS, ["refundNo"] = req.RefundNo, ["refundFee"] = req.RefundFee
            });
            // The raw reply is stored on the request object, so the caller can read it even when
            // the refund fails.
            req.ResponseStr = answer.ToString(Formatting.None);
            return ToRefundResponse(answer, req);
        }

        /// <summary>
        /// 查退款：平台有此退款时 Status 为 1，带原交易号与退款金额
        /// </summary>
        public MobileRefundResponse QueryMobileRefund(MobileRefundRequest req)
        {
            JObject answer = Post("RefundQuery", new JObject { ["merchantId"] = req.HosIdVsAliWechat, ["refundNo"] = req.RefundNo });
            // If the reply carries no trade number, the caller's own trade number is kept.
            req.TradeNoHIS = (string)answer["tradeNo"] ?? req.TradeNoHIS;
            return ToRefundResponse(answer, req);
        }

        private static MobilePaymentResponse ToPaymentResponse(JObject answer, string tradeState)
        {
            MobilePaymentResponse rsp = new MobilePaymentResponse
            {
                Status = tradeState == "SUCCESS" || tradeState == "REFUND" ? 1 : 0, Msg = (string)answer["msg"], TradeState = tradeState,
                TransactionId = (string)answer["transactionId"], OpenID = (string)answer["openId"]
            };
            // tradeTime is optional, and TradeTime keeps its default when it is absent.
            // Convert.ToDateTime parses with the current culture and throws on text it cannot
            // read.
            if (answer["tradeTime"] != null)
            {
                rsp.TradeTime = Convert.ToDateTime((string)answer["tradeTime"]);
            }
            return rsp;
        }

        private static MobileRefundResponse ToRefundResponse(JObject answer, MobileRefundRequest req)
        {
            bool success = (string)answer["code"] == "SUCCESS";
            return new MobileRefundResponse
            {
                Status = success ? 1 : 0, Msg = (string)answer["msg"], RefundNo = req.RefundNo, RefundFee = success ? (decimal)answer["refundFee"] : 0,
                RefundId = (string)answer["refundId"]
            };
        }

        /// <summary>
        /// A new WebClient is used for each call, and the body is sent as compact JSON. The reply
        /// must be a JSON object, or JObject.Parse throws.
        /// </summary>
        private static JObject Post(string method, JObject request)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                return JObject.Parse(client.UploadString(ConfigMZSK.GetConfigValueForValue("MobilePaymentConfig", "NetPayUrl") + method, request.ToString(Formatting.None)));
            }
        }
    }
}
