/*
 * Writes one web service call log through a DAL taken straight from ClassBuilder, with no business
 * object or HIS context, and returns the insert's bool.
 */
using ZYHISDAL;
using ZYHISDAL.COMM;
using ZYHISModel.Event;

namespace ZYHISBLLComm.Event
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public static class SysSettingsLogBLL
    {
        /// <summary>
        /// 记一条接口调用日志（立即生效）
        /// </summary>
        public static bool AddWebserviceLog(WebserviceLog webserviceLog)
        {
            return ClassBuilder.GetInstance().GetClass<IWebserviceLogDAL>().InsertWebserviceLog(webserviceLog);
        }
    }
}
