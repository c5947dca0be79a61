/*
 * A property bag of search filters passed when a doctor picks order items. It has no behaviour, so
 * the caller sets every field.
 */
namespace ZYHISBLLComm
{
    /// <summary>
    /// 医生选医嘱项目的条件
    /// </summary>
    public class ParamSelectOrder
    {
        public string inputCode { get; set; }

        public int chargeClassId { get; set; }

        public string source { get; set; }

        public NurseChargeType nurseChargeType { get; set; }

        public string deptId { get; set; }

        public bool isXy { get; set; }

        public int sortNoPharmacySource { get; set; }
    }
}
