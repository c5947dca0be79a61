/*
 * Wraps a message type and a list of RequestParam entries. The constructor creates an empty list,
 * so entries can be added at once, but the public setter still allows the list to be replaced.
 */
using System.Collections.Generic;

namespace ZYHISModel.IN
{
    /// <summary>
    /// 推给移动医生端（网医）的出院医嘱消息
    /// </summary>
    public class DataToYxForOutHos
    {
        public DataToYxForOutHos()
        {
            RequestParam = new List<RequestParam>();
        }

        /// <summary>
        /// 消息类型（如 160006 出院医嘱）
        /// </summary>
        public string RequestType { get; set; }

        public List<RequestParam> RequestParam { get; set; }
    }
}
