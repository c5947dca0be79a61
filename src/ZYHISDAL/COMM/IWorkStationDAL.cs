using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 工作站（表 WORK_STATION）
    /// </summary>
    public interface IWorkStationDAL
    {
        /// <summary>
        /// 调用方给的操作上下文
        /// </summary>
        HISDataObj HisDataObj { get; set; }

        /// <summary>
        /// 按ID取工作站，没有时为 null
        /// </summary>
        WorkStation SelectWorkStationById(int workStationId);
    }
}
