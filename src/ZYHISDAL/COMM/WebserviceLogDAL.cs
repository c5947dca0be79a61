/*
 * Inserts a WEBSERVICE_LOG row with CREATE_TIME set to the local time of the call. Returns true
 * when Insert gives a positive value.
 */
using ZYHISModel.Event;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class WebserviceLogDAL : AbstractDAL, IWebserviceLogDAL
    {
        public WebserviceLogDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertWebserviceLog(WebserviceLog webserviceLog)
        {
            return Insert("WEBSERVICE_LOG", webserviceLog, "CREATE_TIME", System.DateTime.Now) > 0;
        }
    }
}
