/*
 * Data part of appointment replies: the count the platform reports plus the appointment list.
 */
using System.Collections.Generic;

namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约平台返回的预约
    /// </summary>
    public class AppointmentInfos
    {
        public int count { get; set; }

        public List<AppointmentInfo> infoList { get; set; }
    }
}
