namespace HISWebService.NewARSWebService
{
    /// <summary>
    /// The dates and PlatformCode are plain strings, so format and leading zeros must match
    /// exactly.
    /// </summary>
    public class GetDocAllRegisterRequest
    {
        /// <summary>
        /// 有效范围控制在一天内（免费挂号）
        /// </summary>
        public string HospitalId { get; set; }


        public string HospitalName { get; set; }

        /// <summary>
        /// 01 掌上健康 02 BESO
        /// </summary>
        public string PlatformCode { get; set; }

        /// <summary>
        /// yyyy-MM--dd HH:mm:ss
        /// </summary>
        public string StateDate { get; set; }

        /// <summary>
        /// yyyy-MM--dd HH:mm:ss
        /// </summary>
        public string EndDate { get; set; }
    }
}
