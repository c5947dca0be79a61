/*
 * Three auto-properties and no logic; unset fields stay 0 or null.
 */
namespace ZYHISModel
{
    /// <summary>
    /// 诊断字典：表 DIAGNOSIS
    /// </summary>
    public class DiagNoSis
    {
        public decimal DiagnosisId { get; set; }

        public string DiagnosisCode { get; set; }

        public string DiagnosisName { get; set; }
    }
}
