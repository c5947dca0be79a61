/*
 * Collects nodes in the order they are added and joins their string forms with commas inside
 * braces.
 */
using System.Collections.Generic;

namespace ZYUtilTools
{
    /// <summary>
    /// 拼一个 JSON 对象：{名称:'值',…}
    /// </summary>
    public class JsonBuilder
    {
        private readonly List<JsonNode> nodes = new List<JsonNode>();

        public void addNode(JsonNode node)
        {
            nodes.Add(node);
        }

        public override string ToString()
        {
            // With no nodes the result is "{}".
            return "{" + string.Join(",", nodes) + "}";
        }
    }
}
