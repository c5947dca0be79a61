using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Drug
{
    /// <summary>
    /// 科室药品库存（PHARMACY_DRUG_STOCK）
    /// </summary>
    public interface IDrugStockDAL
    {
        /// <summary>
        /// 科室某规格药品的各批库存，先入的在前
        /// </summary>
        IList<PharmacyDrugStock> SelectPharmacyDrugStock(string deptId, decimal drugSpecId);

        /// <summary>
        /// 同 SelectPharmacyDrugStock，以 DataSet 返回
        /// </summary>
        DataSet SelectDrugStockByDrugIdAndDepId(decimal drugSpecId, string deptId);

        PharmacyDrugStock SelectDrugStockById(decimal id);

        /// <summary>
        /// 库存加上 change（减库存为负数）；减后不足 0 时不改，返回 false
        /// </summary>
        bool UpdateDrugStockQuantity(decimal id, decimal change);

        decimal InsertDrugStock(PharmacyDrugStock stock);
    }
}
