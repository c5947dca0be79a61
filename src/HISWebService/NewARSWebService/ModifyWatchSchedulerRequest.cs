/*
 * Request carrying a scheduling code plus doctor, department, register class, limits, room, work
 * date and start–end times.
 */
namespace HISWebService.NewARSWebService
{
    public class ModifyWatchSchedulerRequest
    {
        public string SchedulingCode { get; set; }

        public string DocId { get; set; }

        public string DeptId { get; set; }

        public string RegisterClassId { get; set; }

        /// <summary>
        /// Both limit fields are strings, and no count is parsed or checked here.
        /// </summary>
        public string RegistrationLimits { get; set; }

        public string AppointmentLimits { get; set; }

        public string RoomId { get; set; }

        public string WorkDate { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }
    }
}
