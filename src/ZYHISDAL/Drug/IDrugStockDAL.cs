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

        /// <summary>
        /// Reads one batch by its PHARMACY_DRUG_STOCK ID, the same kind of ID that
        /// UpdateDrugStockQuantity takes and that the ID columns from
        /// SelectDrugStorageByDrugSpecDept2 and SelectDrugBatchInfo carry.
        /// </summary>
        PharmacyDrugStock SelectDrugStockById(decimal id);

        /// <summary>
        /// 库存加上 change（减库存为负数）；减后不足 0 时不改，返回 false
        /// </summary>
        bool UpdateDrugStockQuantity(decimal id, decimal change);

        /// <summary>
        /// Adds a new batch row. Batch quantities live in PHARMACY_DRUG_STOCK, while the
        /// department's virtual stock lives in DRUG_STOCK.STOCK_VIRTUAL, per the comments here. A
        /// caller that keeps both in step also calls UpdateStockVirtual.
        /// </summary>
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

        /// <summary>
        /// 科室某规格（规格名 drugSpec 不空时须相同）药品的各批库存：ID、QUANTITY、BATCH_NO、PURCHASE_PRICE、FIRM_UNIT_NAME_ID（供货厂家）、FIRM_ID（产地）；
        /// batchNo 不空时只要该批
        /// </summary>
        DataSet SelectDrugStorageByDrugSpecDept2(decimal drugSpecId, string drugSpec, string deptId, string batchNo);

        /// <summary>
        /// 按规格、药品、供货厂家、产地（空为不限）查各批库存：DRUG_STOCK_ID、DEPT_ID、BATCH_NO、APPROVAL_NO、PURCHASE_PRICE、EXPIRE_DATE、
        /// PRODUCTION_DATE、PRODUC_AREA_ID、PRODUC_AREA_NAME、STOCK_AMOUNT
        /// </summary>
        DataSet SelectDrugStockInfo(string drugSpecId, string drugId, string firmId, string producAreaId);

        /// <summary>
        /// 本院区（空为不限）某药品各规格的库存：DRUG_CODE、DRUG_NAME、PACKAGE_SPEC、PACKAGE_UNIT、STOCK_VIRTUAL、STOCK_AMOUNT
        /// </summary>
        IList<DrugStockSpecInfo> SelectDrugStockSpecInfo(decimal drugId, string hospitalId);

        /// <summary>
        /// 科室（空为不限）中虚库存低于下限的药品：DEPT_ID、DRUG_ID、DRUG_CODE、DRUG_NAME、STOCK_VIRTUAL、STOCK_LOWER_LIMIT
        /// </summary>
        DataSet SelectDrugStockWaringInfo(string deptId);

        /// <summary>
        /// 科室（空为不限）中尚有库存、有效期早于 expireBefore 的批次：ID、DEPT_ID、DRUG_SPEC_ID、DRUG_NAME、DRUG_SPEC、BATCH_NO、EXPIRE_DATE、QUANTITY
        /// </summary>
        DataSet SelectDrugExpireDateInfo(string deptId, System.DateTime expireBefore);

        /// <summary>
        /// 科室中实际库存低于下限的药品及应采购量：DRUG_ID、DRUG_CODE、DRUG_NAME、STOCK_AMOUNT、STOCK_LOWER_LIMIT、PLAN_QUANTITY
        /// </summary>
        DataSet SelectPurchasePlan(string deptId);

        /// <summary>
        /// 名称、编码或输入码相符的有效药品规格及其在科室（空为全部科室）的库存：DRUG_ID、DRUG_CODE、DRUG_NAME、DRUG_SPEC_ID、DRUG_SPEC、RETAIL_PRICE、STOCK_AMOUNT
        /// </summary>
        DataSet SelectDrugSelInfo(string inputCode, string deptId);
    

        /// <summary>
        /// 科室有库存的某药品规格按其最新药品价格（厂家价）的开药信息，没有时为 null
        /// </summary>
        DrugStockFirmInfo SelectDrugStockInfoFirm(string deptId, decimal drugSpecId);

        /// <summary>
        /// 科室某条库存（PHARMACY_DRUG_STOCK.ID）的开药信息，没有时为 null
        /// </summary>
        DrugStorageInfo SelectOneDrugStorageInfoByDrugInventoryId(decimal drugInventoryId, string deptId);

        /// <summary>
        /// 科室某药品规格的各批库存：ID、BATCH_NO、QUANTITY、RETAIL_PRICE；withZero 时含数量为 0 的
        /// </summary>
        DataSet SelectDrugBatchInfo(decimal drugSpecId, string deptId, bool withZero);
    }
}
