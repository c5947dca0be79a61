/*
 * A plain record of five auto-properties with no behaviour or checks; every value starts at null
 * or zero until a caller sets it.
 */
namespace ZYHISModel.DRUG
{
    /// <summary>
    /// 入库明细的一条药品追溯码（表 IN_STORAGE_DETAIL_CONTROL_CODE）
    /// </summary>
    public class InStorageControlCodeInfo
    {
        public decimal InStorageDetailId { get; set; }

        public string DrugControlCode { get; set; }

        public string DrugControlCode1 { get; set; }

        public string DrugControlCode2 { get; set; }

        public decimal AmountPerPackage { get; set; }
    }
}
