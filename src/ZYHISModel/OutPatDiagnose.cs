namespace ZYHISModel
{
    /// <summary>
    /// 门诊患者诊断（表 OUT_PAT_DIAGNOSE）
    /// </summary>
    public class OutPatDiagnose
    {
        public string OutPatId { get; set; }

        public decimal RegisterId { get; set; }

        public string DiagnoseIdChinMed { get; set; }

        public string DiagnoseNameChinMed { get; set; }

        public string DiagnoseIdWestMed { get; set; }

        public string DiagnoseNameWestMed { get; set; }

        public string DiagnoseIdSymptom { get; set; }

        public string DiagnoseNameSymptom { get; set; }
    }
}
