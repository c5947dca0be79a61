using Newtonsoft.Json;

namespace HttpJsonTools
{
    /// <summary>
    /// JSON 与对象互转
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// JSON 文本转为 T 的对象
        /// </summary>
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
