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

        /// <summary>
        /// 科室虚库存（DRUG_STOCK.STOCK_VIRTUAL，按规格所属药品）加上 change，没有时新建
        /// </summary>
        bool UpdateStockVirtual(string deptId, decimal drugSpecId, decimal change);

        /// <summary>
        /// 库存批次，drugSpecIds、deptIds 为逗号相隔，空为不限
        /// </summary>
        DataSet SelectInventory(string drugSpecIds, string deptIds);

        /// <summary>
        /// 某规格药品合计不少于 quantity 的药房：DEPT_ID、DEPT_NAME
        /// </summary>
        DataSet SelectPharmacyHolding(decimal drugSpecId, decimal quantity);

        /// <summary>
        /// 科室备有（DRUG_STOCK）的规格（drugProduceId 为药品规格ID）按药品价格开药的信息，没有时为 null
        /// </summary>
        DrugStockFirmInfo SelectDrugStockFirmInfoForLABService(string deptId, decimal drugProduceId, decimal drugPriceId);

        /// <summary>
        /// 科室备有的规格按规格零售价开药的信息（含科室虚库存），没有时为 null
        /// </summary>
        DrugStockSpecInfo SelectDrugStockInfoSpec(string deptId, decimal drugProduceId);

        /// <summary>
        /// 科室有库存批次（PHARMACY_DRUG_STOCK）的规格按零售价开药的信息，没有时为 null
        /// </summary>
        DrugStorageInfo SelectDrugStorageInfo(string deptId, decimal drugProduceId);
    }
}
