/*
 * Request whose only field is a hospital ID string.
 */
namespace HISWebService.NewARSWebService
{
    public class GetHisCardTypeRequest
    {
        /// <summary>
        /// 医院统一代码
        /// </summary>
        public string HospitalId { get; set; }
    }
}
