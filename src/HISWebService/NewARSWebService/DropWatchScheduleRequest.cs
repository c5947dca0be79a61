/*
 * Request whose only field is a string SchedulingCode.
 */
namespace HISWebService.NewARSWebService
{
    public class DropWatchScheduleRequest
    {
        public string SchedulingCode { get; set; }
    }
}
