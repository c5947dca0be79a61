/*
 * A small drug dictionary entry: id, code, name and charge type.
 */
namespace ZYHISModel.DICT
{
    /// <summary>
    /// 药品字典信息（表 DRUG）
    /// </summary>
    public class DrugInfo
    {
        public decimal DrugId { get; set; }

        public string DrugCode { get; set; }

        public string DrugName { get; set; }

        public int ChargeType { get; set; }
    }
}
