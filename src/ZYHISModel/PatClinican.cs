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

        /// <summary>
        /// 第一责任医师
        /// </summary>
        public string ChiefDocId { get; set; }

        /// <summary>
        /// 管床（主治）医师
        /// </summary>
        public string PatInChargeDocId { get; set; }

        /// <summary>
        /// 住院医师
        /// </summary>
        public string InHosDocId { get; set; }

        /// <summary>
        /// 管床护士
        /// </summary>
        public string ManageBedNurseId { get; set; }
    }
}
