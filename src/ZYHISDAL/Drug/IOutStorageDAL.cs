/*
 * Data access contract for stock-out orders: a main row keyed by OUT_STORAGE_MAIN_ID and its
 * detail rows. Besides insert and read, one call sets the status and tally fields together, and
 * deletion removes the details along with the main row.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISDAL.Drug
{
    /// <summary>
    /// 出库单（OUT_STORAGE_MAIN、OUT_STORAGE_DETAIL）
    /// </summary>
    public interface IOutStorageDAL
    {
        decimal InsertOutStorageMain(OutStorageMain main);

        decimal InsertOutStorageDetail(OutStorageDetail detail);

        /// <summary>
        /// 没有时为 null
        /// </summary>
        OutStorageMain SelectOutStorageMain(decimal outStorageMainId);

        IList<OutStorageDetail> SelectOutStorageDetail(decimal outStorageMainId);

        bool UpdateOutStorageStatus(decimal outStorageMainId, int status, string tallyOperatorId, System.DateTime tallyTime);

        /// <summary>
        /// 删除单据及其明细
        /// </summary>
        bool DeleteOutStorage(decimal outStorageMainId);
    }
}
