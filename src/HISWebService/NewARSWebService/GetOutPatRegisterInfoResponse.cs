/*
 * Response that pairs a string success flag and an error message with a list of RegisterInfo
 * records. Each record describes one registration through IDs, status flags, times, an amount and
 * a serial number. All of these are kept as strings, so callers must parse values such as
 * RegisterTime or IsPay themselves. The list has no initializer and is null until assigned.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class GetOutPatRegisterInfoResponse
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
        public List<RegisterInfo> RegisterInfo { get; set; }
    }

    public class RegisterInfo
    {
        public string RegisterId { get; set; }

        public string RegisterTime { get; set; }

        public string DeptId { get; set; }

        public string DocId { get; set; }

        public string RegisterClassId { get; set; }

        public string OperatorId { get; set; }

        public string IsFirst { get; set; }

        public string IsInvalid { get; set; }

        public string RegisterTypeId { get; set; }

        public string HospitalId { get; set; }

        public string RegisterStatus { get; set; }

        public string RegisterSource { get; set; }

        public string CreateTime { get; set; }

        public string IsClearCharge { get; set; }

        public string CycleId { get; set; }

        public string TimePonit { get; set; }

        public string WatchScheduleUniqueId { get; set; }

        public string IsPay { get; set; }

        /// <summary>
        /// Amount is a string, and this class enforces no numeric format for it.
        /// </summary>
        public string Amount { get; set; }

        public string SerialNumber { get; set; }
    }
}
