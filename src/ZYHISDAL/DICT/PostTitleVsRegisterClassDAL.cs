/*
 * Fetches the register-class mapping for one post title ID and converts the query result into a
 * PostTitleVsRegisterClass through the base class's First helper.
 */
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class PostTitleVsRegisterClassDAL : AbstractDAL, IPostTitleVsRegisterClassDAL
    {
        public PostTitleVsRegisterClassDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public PostTitleVsRegisterClass SelectPostTitleVsRegisterClass(int postTitleId)
        {
            return First<PostTitleVsRegisterClass>(Query("SELECT * FROM POST_TITLE_VS_REGISTER_CLASS WHERE POST_TITLE_ID = @p0", postTitleId));
        }
    }
}
