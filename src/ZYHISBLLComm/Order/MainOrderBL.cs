/*
 * Outpatient main-order logic that adds two things to the shared base. It pushes a message to the
 * patient through the mobile platform's configured URL, and it lists a patient's main orders for
 * each prescription. The push does not report back to the caller: it posts JSON holding the
 * patient ID, the message type and the data and id objects. Any exception during the post is
 * written to the error log instead of reaching the caller.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ZYHISDAL;
using ZYHISModel;
using ZYHISModel.OUT;
using System.Data;
using ZYHISDAL.Order;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊医嘱业务：给移动平台（CybeNix）患者推送消息
    /// </summary>
    public class MainOrderBL : AbstractMainOrderBL
    {
        public MainOrderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 把消息 POST（JSON）到 ConfigMZSK CybeNixChargeInfo/PushMessageUrl；推送失败只记错误日志，不影响业务
        /// </summary>
        /// <param name="outPatId">患者ID</param>
        /// <param name="data">标题、摘要、内容</param>
        /// <param name="id">患者、科室、项目、时间</param>
        /// <param name="messageType">消息类型（39 待缴费提醒）</param>
        public void pushMassage(string outPatId, Data data, Id1 id, string messageType)
        {
            // The URL is read before the try block, so a failure while reading the configuration
            // reaches the caller instead of being logged.
            string url = ConfigMZSK.GetConfigValueForValue("CybeNixChargeInfo", "PushMessageUrl");
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    // The JSON field names outPatId, type, data and id are the shape of the
                    // request the platform receives.
                    client.UploadString(url, JsonConvert.SerializeObject(new { outPatId = outPatId, type = messageType, data = data, id = id }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.AddErrorLog("推送消息", ex, "MainOrderBL.pushMassage");
            }
        }
    

        /// <summary>
        /// 患者各处方的主医嘱（MAIN_ORDER_ID、PRES_CODE、ORDER_STATUS、AMOUNT、MEMO）
        /// </summary>
        public DataSet GetOrderInfoByOutPatId(decimal outPatId)
        {
            return GetDALInstance<IMainOrderDAL>().SelectOrderInfoByOutPatId(outPatId);
        }
    }
}
