/*
 * Data access contract that records drug traceability codes for stock-in details.
 */
using ZYHISModel.DRUG;

namespace ZYHISDAL.Drug
{
    /// <summary>
    /// 药品追溯码（表 IN_STORAGE_DETAIL_CONTROL_CODE）
    /// </summary>
    public interface IDrugControlCodeDAL
    {
        bool InsertInStorageDetailControlCode(InStorageControlCodeInfo info);
    }
}
