/*
 * Response with a string success flag, an error message and a list of PointOfTimeInfo entries.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class GetTimeDianIsCanUseResponse
    {
        /// <summary>
        /// 返回成功或失败
        /// </summary>
        public string IsSuccess { get; set; }

        /// <summary>
        /// 返回成功或失败原因
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 挂号信息
        /// </summary>
        public List<PointOfTimeInfo> PointOfTimeInfo { get; set; }
    }
    /// <summary>
    /// One time point for a doctor and department, with its cycle, TimeDian value and ID, watch ID
    /// and serial number. RegisterLimits is a string, so the caller must parse any count.
    /// </summary>
    public class PointOfTimeInfo
    {
        public string DocName { get; set; }

        public string DocId { get; set; }

        public string DeptName { get; set; }

        public string DeptId { get; set; }

        public string CycleId { get; set; }

        public string RegisterLimits { get; set; }

        public string TimeDian { get; set; }

        public string TimeDianId { get; set; }

        public string WatchUniqueId { get; set; }

        public string SerialNumber { get; set; }
    }
}
