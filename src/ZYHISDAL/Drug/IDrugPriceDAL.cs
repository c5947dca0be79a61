using ZYHISModel;

namespace ZYHISDAL.Drug
{
    /// <summary>
    /// 药品价格（DRUG_PRICE）
    /// </summary>
    public interface IDrugPriceDAL
    {
        /// <summary>
        /// 没有时为 null
        /// </summary>
        DrugPrice GetDrugPriceById(decimal drugPriceId);
    }
}
