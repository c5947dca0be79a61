/*
 * Contract for writing one web service log entry, reporting success.
 */
using ZYHISModel.Event;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 接口调用日志（表 WEBSERVICE_LOG）
    /// </summary>
    public interface IWebserviceLogDAL
    {
        bool InsertWebserviceLog(WebserviceLog webserviceLog);
    }
}
