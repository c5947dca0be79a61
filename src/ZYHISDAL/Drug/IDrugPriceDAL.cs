/*
 * Data access contract for drug prices (DRUG_PRICE). Callers can read one price, set a new price,
 * record an adjustment with its old and new price and stock quantity, fill in prices for stocked
 * drugs that lack one, and search active drugs by the start of their input code.
 */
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

        bool UpdateDrugPrice(decimal drugPriceId, decimal price);

        /// <summary>
        /// 记一次调价
        /// </summary>
        bool InsertDrugPriceAdjust(decimal drugPriceId, string deptId, decimal oldPrice, decimal newPrice, decimal stockQuantity, string operatorId, System.DateTime adjustTime);

        /// <summary>
        /// 有库存却没有价格的药品规格、包装单位各建一条价格（名称、规格、零售价取药品字典），返回条数
        /// </summary>
        int InsertDrugPriceForStock();

        /// <summary>
        /// 输入码开头的有效药品及其价格
        /// </summary>
        System.Data.DataSet SelectDrugPriceByInputCodeForWebService(string inputCode);
    }
}
