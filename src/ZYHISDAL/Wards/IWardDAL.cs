using ZYHISModel;

namespace ZYHISDAL.Wards
{
    /// <summary>
    /// 病区
    /// </summary>
    public interface IWardDAL
    {
        /// <summary>
        /// 按病区ID取病区，没有时为 null
        /// </summary>
        Ward SelectWardById(string wardId);
    }
}
