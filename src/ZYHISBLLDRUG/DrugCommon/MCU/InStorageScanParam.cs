/*
 * Carries one receipt detail's scan result, and its traceability code list is what
 * DrugControlCodeBL inserts one record at a time.
 */
using System.Collections.Generic;
using ZYHISModel.DRUG;

namespace ZYHISBLLDRUG.DrugCommon.MCU
{
    /// <summary>
    /// 一条入库明细的扫码结果：明细、每包装数量、库存、数量与扫到的追溯码
    /// </summary>
    public class InStorageScanParam
    {
        public InStorageScanParam()
        {
            // The list is created up front so callers can add codes directly, and the insert loop
            // gets a list unless a caller replaces it.
            InStorageDetailControlCodeInfos = new List<InStorageControlCodeInfo>();
        }

        public decimal DetailId { get; set; }

        public decimal AmountPerPackage { get; set; }

        public decimal StockId { get; set; }

        public decimal Quantity { get; set; }

        public List<InStorageControlCodeInfo> InStorageDetailControlCodeInfos { get; set; }
    }
}
