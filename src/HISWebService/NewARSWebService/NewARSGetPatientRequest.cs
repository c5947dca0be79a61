/*
 * Request with an outpatient code, a card type and a hospital ID, all strings.
 */
namespace HISWebService.NewARSWebService
{
    public class NewARSGetPatientRequest
    {
        public string OutPatCode { get; set; }
        public string CardType { get; set; }
        public string HospitalId { get; set; }
    }
}
