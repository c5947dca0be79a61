namespace ZYHISModel
{
    /// <summary>
    /// 三级检诊（表 PAT_CLINICAN）：住院患者的其他诊断
    /// </summary>
    public class PatClinican
    {
        public decimal PatInHosId { get; set; }

        public decimal InPatId { get; set; }

        public string PatInOtherDiagnoseIdFirst { get; set; }

        public string PatInOtherDiagnoseIdSecond { get; set; }

        public string PatInOtherDiagnoseIdThird { get; set; }
    }
}
