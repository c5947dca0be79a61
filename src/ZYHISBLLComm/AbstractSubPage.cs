/*
 * Holds a page's operation context. A new page stamps it with the database's current time, and
 * callers may replace it.
 */
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 业务页面：页面业务（如 BTrade）取它的操作上下文；新页面的上下文为数据库当前时间
    /// </summary>
    public class AbstractSubPage
    {
        public AbstractSubPage()
        {
            HisDataObj = new HISDataObj(DataBaseInfo.GetDataBaseNow());
        }

        public HISDataObj HisDataObj { get; set; }
    }
}
