namespace ZYHISModel
{
    /// <summary>
    /// 院区：表 HOSPITALS
    /// </summary>
    public class Hospitals
    {
        public string HospitalId { get; set; }

        public string HospitalCode { get; set; }

        public string HospitalName { get; set; }

        /// <summary>
        /// 院区在网医平台的编码
        /// </summary>
        public string HospitalCodeWangyi { get; set; }
    }
}
