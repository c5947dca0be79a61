using ZYHISModel.DICT;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 职称对应挂号类别（表 POST_TITLE_VS_REGISTER_CLASS）
    /// </summary>
    public interface IPostTitleVsRegisterClassDAL
    {
        /// <summary>
        /// 没有对应时为 null
        /// </summary>
        PostTitleVsRegisterClass SelectPostTitleVsRegisterClass(int postTitleId);
    }
}
