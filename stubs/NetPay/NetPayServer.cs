// 替代程序：移动支付（支付宝、微信付款码）前置平台（ConfigMZSK MobilePaymentConfig/NetPayUrl 所指，http://127.0.0.1:8819/NetPay/）。
// 真平台无法取得；本程序在内存中持有付款码的余额（只有用例自己用 Wallet 设下的付款码才付得出钱，其余一律答未支付）、各商户的交易与退款。
// 请求 POST 到 /NetPay/<方法>，正文为 JSON；应答 JSON，code 为 SUCCESS 成功，否则为 FAIL 或 NOTPAY（msg 为原因）：
//   Wallet       {authCode, balance}                                  设下付款码的余额
//   Pay          {merchantId, tradeNo, authCode, totalFee, …}          付款码余额够时扣款，交易记为 SUCCESS，答 transactionId、openId、tradeTime；
//                                                                       否则交易记为 NOTPAY，答 NOTPAY；同一商户的交易号已付过时 FAIL
//   Query        {merchantId, tradeNo}                                 答交易状态 tradeState（SUCCESS、REFUND、NOTPAY、REVOKED）、totalFee、refundFee 等
//   Refund       {merchantId, tradeNo, refundNo, refundFee}            已付交易退回不超过未退部分的金额到付款码，退款单号不得重复
//   RefundQuery  {merchantId, refundNo}                                答退款的交易号与金额
//   Reverse      {merchantId, tradeNo}                                 撤销交易：已付的未退部分退回付款码，交易记为 REVOKED；没有的交易也记为 REVOKED
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.NetPay
{
    public static class NetPayServer
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, decimal> wallets = new Dictionary<string, decimal>();
        private static readonly Dictionary<string, JObject> trades = new Dictionary<string, JObject>();
        private static readonly Dictionary<string, JObject> refunds = new Dictionary<string, JObject>();

        public static void Start()
        {
            Program.Listen("http://127.0.0.1:8819/NetPay/", (request, body) => Handle(request.Url.AbsolutePath.TrimEnd('/').Split('/').Last(), body));
        }

        public static string Handle(string method, string body)
        {
            lock (sync)
            {
                JObject args;
                try
                {
                    args = JObject.Parse(body);
                }
                catch (JsonException ex)
                {
                    return Fail("请求不是 JSON：" + ex.Message);
                }
                if (method == "Wallet")
                {
                    wallets[(string)args["authCode"]] = (decimal)args["balance"];
                    return Answer(new JObject());
                }
                string merchant = (string)args["merchantId"];
                if (string.IsNullOrEmpty(merchant))
                {
                    return Fail("商户号为空");
                }
                string key = merchant + "|" + (string)args["tradeNo"];
                JObject trade;
                trades.TryGetValue(key, out trade);
                switch (method)
                {
                    case "Pay":
                        return Pay(key, trade, args);
                    case "Query":
                        return trade == null ? Fail("交易不存在", "NOTPAY") : Answer(new JObject(trade));
                    case "Refund":
                        return Refund(merchant, trade, args);
                    case "RefundQuery":
                        JObject refund;
                        return refunds.TryGetValue(merchant + "|" + (string)args["refundNo"], out refund) ? Answer(new JObject(refund)) : Fail("退款不存在");
                    case "Reverse":
                        if (trade == null)
                        {
                            trades[key] = new JObject { ["tradeNo"] = (string)args["tradeNo"], ["tradeState"] = "REVOKED", ["totalFee"] = 0m, ["refundFee"] = 0m };
                        }
                        else if ((string)trade["tradeState"] != "REVOKED")
                        {
                            if ((string)trade["tradeState"] != "NOTPAY")
                            {
                                wallets[(string)trade["authCode"]] += (decimal)trade["totalFee"] - (decimal)trade["refundFee"];
                                trade["refundFee"] = trade["totalFee"];
                            }
                            trade["tradeState"] = "REVOKED";
                        }
                        return Answer(new JObject());
                    default:
                        return Fail("没有方法 " + method);
                }
            }
        }

        private static string Pay(string key, JObject trade, JObject args)
        {
            if (trade != null && (string)trade["tradeState"] != "NOTPAY")
            {
                return Fail("交易号重复");
            }
            string authCode = (string)args["authCode"] ?? "";
            decimal fee = (decimal)args["totalFee"];
            trade = new JObject
            {
                ["tradeNo"] = (string)args["tradeNo"], ["authCode"] = authCode, ["totalFee"] = fee, ["refundFee"] = 0m, ["tradeState"] = "NOTPAY"
            };
            trades[key] = trade;
            decimal balance;
            if (fee <= 0 || !wallets.TryGetValue(authCode, out balance) || balance < fee)
            {
                return Fail("未支付：付款码无效或余额不足", "NOTPAY");
            }
            wallets[authCode] = balance - fee;
            trade["tradeState"] = "SUCCESS";
            trade["transactionId"] = "T" + trades.Count.ToString("000000");
            trade["openId"] = "O" + authCode.Substring(0, Math.Min(6, authCode.Length));
            trade["tradeTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return Answer(new JObject(trade));
        }

        private static string Refund(string merchant, JObject trade, JObject args)
        {
            string refundKey = merchant + "|" + (string)args["refundNo"];
            decimal fee = (decimal)args["refundFee"];
            if (trade == null || ((string)trade["tradeState"] != "SUCCESS" && (string)trade["tradeState"] != "REFUND"))
            {
                return Fail("交易未支付或已撤销");
            }
            if (refunds.ContainsKey(refundKey) || fee <= 0 || fee > (decimal)trade["totalFee"] - (decimal)trade["refundFee"])
            {
                return Fail("退款单号重复或退款金额超出可退金额");
            }
            trade["refundFee"] = (decimal)trade["refundFee"] + fee;
            trade["tradeState"] = "REFUND";
            wallets[(string)trade["authCode"]] += fee;
            JObject refund = new JObject
            {
                ["refundNo"] = (string)args["refundNo"], ["tradeNo"] = trade["tradeNo"], ["refundFee"] = fee, ["refundId"] = "R" + (refunds.Count + 1).ToString("000000"),
                ["refundState"] = "SUCCESS"
            };
            refunds[refundKey] = refund;
            return Answer(new JObject(refund));
        }

        private static string Answer(JObject data)
        {
            data["code"] = "SUCCESS";
            data["msg"] = "";
            return data.ToString(Formatting.None);
        }

        private static string Fail(string msg, string code = "FAIL")
        {
            return new JObject { ["code"] = code, ["msg"] = msg }.ToString(Formatting.None);
        }
    }
}
