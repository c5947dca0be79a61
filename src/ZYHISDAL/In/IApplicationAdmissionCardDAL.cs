using ZYHISModel;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 入院申请
    /// </summary>
    public interface IApplicationAdmissionCardDAL : IDAL
    {
        /// <summary>
        /// 写入入院申请，返回申请ID，失败为 "-1"
        /// </summary>
        string InsertApplicationAdmissionCard(ApplicationAdmissionCardModel model);
    }
}
