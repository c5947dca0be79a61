/*
 * Request wrapping a list of RegisterResourcePoolListItem entries, each of which includes a
 * SchedulingCode.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class SaveRegisterResourcePoolRequest
    {
        public List<RegisterResourcePoolListItem> RegisterResourcePoolList { get; set; }
    }
}
