/*
 * Holds one fixed name and value pair and renders it as name:'value' for JsonBuilder.
 */
namespace ZYUtilTools
{
    /// <summary>
    /// JSON 对象的一个成员：名称与字符串值
    /// </summary>
    public class JsonNode
    {
        public JsonNode(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// 名称:'值'，值中的 \ 与 ' 转义，去掉回车换行
        /// </summary>
        public override string ToString()
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again; the name is written unescaped.
            return Name + ":'" + (Value ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "") + "'";
        }
    }
}
