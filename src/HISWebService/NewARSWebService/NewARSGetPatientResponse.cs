/*
 * Patient details returned as strings, including the birth date. The code property is named
 * OutPatCod here but OutPatCode in the request, so mapping between them must name both.
 */
namespace HISWebService.NewARSWebService
{
    public class NewARSGetPatientResponse
    {
        public string OutPatCod { get; set; }
        public string CardType { get; set; }
        public string OutPatName { get; set; }
        public string SexName { get; set; }
        public string BirthDate { get; set; }
        public string PatIdCard { get; set; }
        public string FlagCybeNix { get; set; }
        public string Phone { get; set; }
    }
}
