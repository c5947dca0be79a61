/*
 * Request filter by user, department, time range, outpatient code and card type. Every field is a
 * string, so the times are not checked here.
 */
namespace HISWebService.NewARSWebService
{
    public class GetOutPatRegisterInfoRequest
    {
        public string UserSysId { get; set; }

        public string DeptId { get; set; }

        public string BeginTime { get; set; }

        public string EndTime { get; set; }

        public string OutpatCode { get; set; }

        public string CardType { get; set; }
    }
}
