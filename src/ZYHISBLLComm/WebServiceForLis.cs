/*
 * Talks to the LIS with JSON posts to the configured LIS base URL plus a method name. The barcode
 * check waits for the reply and deserializes it. The patient update reads the stay's info row on
 * the calling thread, then sends the body from a thread pool worker so the caller does not wait,
 * and logs failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using HttpJsonTools;
using ZYHISDAL;
using ZYHISDAL.In;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 调用 LIS 接口（ConfigHsz LisServiceConfig/LisServiceUrl 下的 CheckPatLisBarcode、UpdateHisPatient）
    /// </summary>
    public class WebServiceForLis : AbstractBLL
    {
        public WebServiceForLis(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 请 LIS 检查患者有无未上机的检验条码
        /// </summary>
        public PatLisBarcodeResult CheckPatLisBarcode(string patInHosId, string hospitalId)
        {
            return new HttpWebRequestHelper(Url("CheckPatLisBarcode")).Send<PatLisBarcodeResult>(new { patInHosId, hospitalId });
        }

        /// <summary>
        /// 把患者当前的住院信息连同变更（类型、原值、新值）异步同步给 LIS；失败记入错误日志
        /// </summary>
        public void AsyncUpdateHisPatient(decimal patInHosId, string updateType, string oldValue, string newValue)
        {
            DataTable info = GetDALInstance<IInPatsDAL>().SelectInPatInfoById(patInHosId).Tables[0];
            // With no row, patient is an empty dictionary. Otherwise each column name of the first
            // row maps to its value, so the body carries every column the DAL returns.
            Dictionary<string, object> patient = info.Rows.Count == 0 ? new Dictionary<string, object>()
                : info.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => info.Rows[0][c]);
            object body = new { patInHosId, updateType, oldValue, newValue, patient };
            // The URL and body are built before the work is queued, so errors from the database
            // read or the configuration read still reach the caller.
            string url = Url("UpdateHisPatient");
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    new HttpWebRequestHelper(url).Send(body);
                }
                catch (Exception ex)
                {
                    ErrorLog.AddErrorLog("AsyncUpdateHisPatient", ex, "WebServiceForLis");
                }
            });
        }

        /// <summary>
        /// The method name is appended with no separator, so the configured base must already end
        /// where the method name begins.
        /// </summary>
        private static string Url(string method)
        {
            return ConfigHsz.GetConfigValueForValue("LisServiceConfig", "LisServiceUrl") + method;
        }
    }
}
