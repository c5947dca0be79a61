using System.Web.UI;
using ZYHISModel;

namespace ZYHISBLLComm.FLYCOO
{
    /// <summary>
    /// 对外数据接口页面的基类：按请求应答的 ASP.NET 页面，取本次请求的 HIS 操作上下文
    /// </summary>
    public abstract class AbstractReSubWeb : Page
    {
        /// <summary>
        /// 本次请求的 HIS 操作上下文（时间取数据库时钟）
        /// </summary>
        public HISDataObj GetHisDataObj()
        {
            return new HISDataObj(DataBaseInfo.GetDataBaseNow());
        }
    }
}
