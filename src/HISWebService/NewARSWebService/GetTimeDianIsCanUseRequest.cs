/*
 * Request naming a hospital, doctor, department, work date and a begin–end time window, with every
 * field an unvalidated string.
 */
namespace HISWebService.NewARSWebService
{
    public class GetTimeDianIsCanUseRequest
    {
        public string HospitalId { get; set; }

        public string DocId { get; set; }

        public string DeptId { get; set; }

        public string WorkDate { get; set; }

        public string BeginTime { get; set; }

        public string EndTime { get; set; }
    }
}
