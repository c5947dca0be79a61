/*
 * Maps a post title id to its default registration class id.
 */
namespace ZYHISModel.DICT
{
    /// <summary>
    /// 职称对应的默认挂号类别
    /// </summary>
    public class PostTitleVsRegisterClass
    {
        public int PostTitleId { get; set; }

        public int RegisterClassId { get; set; }
    }
}
