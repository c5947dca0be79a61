/*
 * Data part of the doctor-and-schedule reply, deserialised by WebServiceForSelriNex.Post.
 */
using System.Collections.Generic;

namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约平台返回的医生及排班
    /// </summary>
    public class DocInfoAndSchedulingInfos
    {
        public List<DocInfoAndSchedulingInfo> infoList { get; set; }
    }
}
