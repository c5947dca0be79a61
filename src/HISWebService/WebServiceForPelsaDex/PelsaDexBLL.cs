/*
 * Prices an order from a request XML by summing its order items, and returns the price as a
 * response XML string. No exception escapes: any failure becomes a response with ApiCode -1, Succ
 * false and the exception message.
 */
using System;
using System.Globalization;
using System.Xml;

namespace HISWebService.WebServiceForPelsaDex
{
    public partial class PelsaDexBLL
    {
        /// <summary>
        /// 扫码预约缴费下单（契约注释中的 Request/Response）：订单各收费项目的 itemTotalPrice 合计为总费用；
        /// 本院无医保结算，个人支付类型为空（无对应待遇），总费用全部个人支付
        /// </summary>
        public string MakeOrderForPelsaDex(string inValue)
        {
            try
            {
                if (string.IsNullOrEmpty(inValue))
                {
                    throw new Exception("XML无参数！");
                }
                XmlDocument request = new XmlDocument();
                request.LoadXml(inValue);
                // The path is absolute, so items must sit under a root element named Request; a
                // request with no matching items is rejected just below.
                XmlNodeList items = request.SelectNodes("/Request/orderItems/orderItem");
                if (items.Count == 0)
                {
                    throw new Exception("订单无收费项目！");
                }
                decimal totalFee = 0;
                foreach (XmlNode item in items)
                {
                    // Each item needs an itemTotalPrice child in invariant number format; a
                    // missing child or text such as abc throws and produces the error response.
                    totalFee += decimal.Parse(item.SelectSingleNode("itemTotalPrice").InnerText, CultureInfo.InvariantCulture);
                }
                // Formats to two decimals: items 12.50 and 3.456 sum to 15.956, which is written
                // as 15.96. The same text is used for both totalFee and perFee.
                string fee = totalFee.ToString("0.00", CultureInfo.InvariantCulture);
                return "<Response><ApiCode>0</ApiCode><Succ>true</Succ><ErrorMsg></ErrorMsg><DataList><priceInfo><totalFee>" + fee
                    + "</totalFee><perType></perType><perFee>" + fee + "</perFee><insFee>0.00</insFee><balanceAcct></balanceAcct><insDetail></insDetail>"
                    + "</priceInfo></DataList></Response>";
            }
            catch (Exception ex)
            {
                return "<Response><ApiCode>-1</ApiCode><Succ>false</Succ><ErrorMsg>" + ex.Message
                    + "</ErrorMsg><DataList></DataList></Response>";
            }
        }
    }
}
