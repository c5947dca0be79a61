/*
 * Reports settled invoices to the smart pharmacy. For each invoice id it loads the detail rows
 * through the outpatient charge DAL and turns them into a JSON invoice. All invoices are wrapped
 * with the hospital and operator ids, posted, and judged by the reply's numeric code. Every
 * failure, whether from the database, the network or the reply, is caught and returned as false,
 * so callers learn only success or failure.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 智慧药房（发票打印）接口：结算后的发票报给它（地址 ConfigMZSK SelriNexPrintInvoiceConfig/SmartPharmacyUrl）
    /// </summary>
    public class WebServiceForSmartPharmacy : AbstractBLL
    {
        public WebServiceForSmartPharmacy(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 把发票及其明细以 JSON 报给智慧药房，其应答 {code, msg} 的 code 为 0 时成功；报送出错或被拒时为 false
        /// </summary>
        public bool SendInvoice(decimal[] invoiceIds)
        {
            try
            {
                JArray invoices = new JArray();
                foreach (decimal invoiceId in invoiceIds)
                {
                    DataRow[] details = GetDALInstance<IOutChargeMainDAL>().SelectInvoiceDetails(invoiceId).Tables[0].Rows.Cast<DataRow>().ToArray();
                    invoices.Add(new JObject
                    {
                        ["invoiceId"] = invoiceId,
                        ["outPatId"] = details.Length == 0 ? "" : details[0]["OUT_PAT_ID"].ToString(),
                        ["details"] = new JArray(details.Select(d => new JObject
                        {
                            ["invoiceDetailId"] = d["INVOICE_DETAIL_ID"].ToString(), ["chargeId"] = d["CHARGE_ID"].ToString(), ["chargeName"] = d["CHARGE_NAME"].ToString(),
                            ["quantity"] = Convert.ToDecimal(d["QUANTITY"]), ["amount"] = Convert.ToDecimal(d["AMOUNT"]), ["exeDeptId"] = d["EXE_DEPT_ID"].ToString()
                        }))
                    });
                }
                string request = new JObject { ["hospitalId"] = hisDataObj.HospitalId, ["operatorId"] = hisDataObj.UserSysId, ["invoices"] = invoices }
                    .ToString(Formatting.None);
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    JObject answer = JObject.Parse(client.UploadString(ConfigMZSK.GetConfigValueForValue("SelriNexPrintInvoiceConfig", "SmartPharmacyUrl"), request));
                    // A reply with no numeric code makes the cast throw, which also ends as false.
                    return (int)answer["code"] == 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
