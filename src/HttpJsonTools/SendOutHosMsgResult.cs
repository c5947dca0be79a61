/*
 * Reply shape for deserialization; success and msg are matched to the JSON keys by name.
 */
namespace HttpJsonTools
{
    /// <summary>
    /// 消息推送的应答
    /// </summary>
    public class SendOutHosMsgResult
    {
        public bool success { get; set; }
        public string msg { get; set; }
    }
}
