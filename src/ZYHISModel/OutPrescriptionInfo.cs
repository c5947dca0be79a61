namespace ZYHISModel
{
    /// <summary>
    /// 门诊处方信息（表 OUT_PRESCRIPTION_INFO）的诊断部分
    /// </summary>
    public class OutPrescriptionInfo
    {
        public decimal DiagnoseIdWestMed { get; set; }

        public string DiagnoseNameWestMed { get; set; }

        public string OtherDiagnoseIds { get; set; }

        public string OtherDiagnoseNames { get; set; }
    }
}
