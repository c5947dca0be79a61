/*
 * Request wrapping a list of RegisterResourcePoolItem entries, which carry no SchedulingCode.
 */
using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    public class ModifyRegisterResourcePoolRequest
    {
        public List<RegisterResourcePoolItem> RegisterResourcePoolList { get; set; }
    }
}
