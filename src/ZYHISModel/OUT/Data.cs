/*
 * Carries a pushed message's title, short description and body as plain strings.
 */
namespace ZYHISModel.OUT
{
    /// <summary>
    /// 推送消息的内容
    /// </summary>
    public class Data
    {
        public string title { get; set; }

        public string describe { get; set; }

        public string content { get; set; }
    }
}
