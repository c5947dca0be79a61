// 替代程序：百灵（CybeNix）支付平台的收款与现金退费接口（ConfigMZSK CybeNixPaymentPlatformSetting/CybeNixCashRefundUrl 所指，
// http://127.0.0.1:8813/CybeNixPay/）。真平台无法取得；本程序记下患者在平台上付的款（Pay），
// 按退费请求从患者未退完的付款中退款（CashRefund），没有足够付款时答“未支付”。
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.CybeNixPay
{
    public static class CybeNixPayServer
    {
        /// <summary>
        /// 患者ID → 尚可退的付款金额（按付款次序）
        /// </summary>
        private static readonly Dictionary<string, List<decimal>> payments = new Dictionary<string, List<decimal>>();

        public static void Start()
        {
            Program.Listen("http://127.0.0.1:8813/CybeNixPay/", (request, body) => request.Url.AbsolutePath.EndsWith("/Pay") ? Pay(body) : CashRefund(body));
        }

        /// <summary>
        /// 付款：{"outPatId": …, "amount": …}
        /// </summary>
        public static string Pay(string body)
        {
            JObject pay = JObject.Parse(body);
            decimal amount = (decimal?)pay["amount"] ?? 0;
            if (string.IsNullOrEmpty((string)pay["outPatId"]) || amount <= 0)
            {
                return Answer(1, "缺少患者或金额");
            }
            lock (payments)
            {
                string patId = (string)pay["outPatId"];
                if (!payments.ContainsKey(patId))
                {
                    payments[patId] = new List<decimal>();
                }
                payments[patId].Add(amount);
            }
            return Answer(0, "付款成功");
        }

        /// <summary>
        /// 现金退费：{"outPatId", "casherId", "invoiceDetailIds", "amount"}，从患者的付款中依次退去 amount
        /// </summary>
        public static string CashRefund(string body)
        {
            JObject refund;
            try
            {
                refund = JObject.Parse(body);
            }
            catch (JsonReaderException ex)
            {
                return Answer(1, "请求不是 JSON：" + ex.Message);
            }
            decimal amount = (decimal?)refund["amount"] ?? 0;
            if (string.IsNullOrEmpty((string)refund["casherId"]) || amount <= 0)
            {
                return Answer(1, "缺少收款员或退费金额");
            }
            lock (payments)
            {
                List<decimal> paid;
                if (!payments.TryGetValue((string)refund["outPatId"] ?? "", out paid) || paid.Sum() < amount)
                {
                    return Answer(1, "未支付");
                }
                for (int i = 0; i < paid.Count && amount > 0; i++)
                {
                    decimal part = System.Math.Min(paid[i], amount);
                    paid[i] -= part;
                    amount -= part;
                }
                return Answer(0, "退费成功");
            }
        }

        private static string Answer(int code, string msg)
        {
            return new JObject { ["code"] = code, ["msg"] = msg }.ToString(Formatting.None);
        }
    }
}
