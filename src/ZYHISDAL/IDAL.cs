using ZYHISModel;

namespace ZYHISDAL
{
    /// <summary>
    /// DAL 接口的共同部分：调用方给的操作上下文（AbstractDAL 实现）
    /// </summary>
    public interface IDAL
    {
        HISDataObj HisDataObj { get; set; }
    }
}
