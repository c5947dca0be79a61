/*
 * Request holding a scheduling code, a source number and a list of RegisterResourcePoolListItem
 * entries, all as strings.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class AddRegistrationLimitsRequest
    {
        public string SchedulingCode { get; set; }
        public string SourceNumber { get; set; }
        public List<RegisterResourcePoolListItem> RegisterResourcePoolList { get; set; }
    }
}
