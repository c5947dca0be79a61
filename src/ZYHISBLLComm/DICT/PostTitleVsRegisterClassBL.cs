/*
 * Looks up the default registration class linked to a post title. The title ID goes straight to
 * the DAL that the base class resolves, with no extra checks or caching.
 */
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.DICT;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 职称对应挂号类别
    /// </summary>
    public class PostTitleVsRegisterClassBL : AbstractBLL
    {
        public PostTitleVsRegisterClassBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 职称的默认挂号类别，没有对应时为 null
        /// </summary>
        public PostTitleVsRegisterClass GetPostTitleVsRegisterClass(int postTitleId)
        {
            return GetDALInstance<IPostTitleVsRegisterClassDAL>().SelectPostTitleVsRegisterClass(postTitleId);
        }
    }
}
