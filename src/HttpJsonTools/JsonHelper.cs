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

        /// <summary>
        /// 对象转为 JSON 文本
        /// </summary>
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
