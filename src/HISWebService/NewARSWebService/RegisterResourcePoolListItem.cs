/*
 * Has the same fields as RegisterResourcePoolItem plus a SchedulingCode, so each entry carries its
 * own scheduling code.
 */
namespace HISWebService.NewARSWebService
{
    public class RegisterResourcePoolListItem
    {
        public string SchedulingCode { get; set; }
        public string RegisterResourcePoolId { get; set; }
        public string TimeDian { get; set; }
        public string PoolStatus { get; set; }
        public string PlatformCode { get; set; }
        public string SerialNumber { get; set; }
    }
}
