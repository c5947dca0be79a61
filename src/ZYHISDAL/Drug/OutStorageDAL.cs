/*
 * Reads and writes stock-out orders: a main row in OUT_STORAGE_MAIN with details in
 * OUT_STORAGE_DETAIL, linked by OUT_STORAGE_MAIN_ID. Status and tally operator/time change in one
 * update. Deletion clears the details before the main row.
 */
using System;
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class OutStorageDAL : AbstractDAL, IOutStorageDAL
    {
        public OutStorageDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertOutStorageMain(OutStorageMain main)
        {
            return Insert("OUT_STORAGE_MAIN", main);
        }

        public decimal InsertOutStorageDetail(OutStorageDetail detail)
        {
            return Insert("OUT_STORAGE_DETAIL", detail);
        }

        public OutStorageMain SelectOutStorageMain(decimal outStorageMainId)
        {
            return First<OutStorageMain>(Query("SELECT * FROM OUT_STORAGE_MAIN WHERE OUT_STORAGE_MAIN_ID = @p0", outStorageMainId));
        }

        public IList<OutStorageDetail> SelectOutStorageDetail(decimal outStorageMainId)
        {
            return ToList<OutStorageDetail>(Query("SELECT * FROM OUT_STORAGE_DETAIL WHERE OUT_STORAGE_MAIN_ID = @p0 ORDER BY DETAIL_ID", outStorageMainId));
        }

        public bool UpdateOutStorageStatus(decimal outStorageMainId, int status, string tallyOperatorId, DateTime tallyTime)
        {
            // Returns true when a main row with this ID exists; the status value is stored as
            // given.
            return Execute("UPDATE OUT_STORAGE_MAIN SET STATUS = @p1, TALLY_OPERATOR_ID = @p2, TALLY_TIME = @p3 WHERE OUT_STORAGE_MAIN_ID = @p0",
                outStorageMainId, status, tallyOperatorId, tallyTime) > 0;
        }

        public bool DeleteOutStorage(decimal outStorageMainId)
        {
            // Details are deleted first so none are left pointing at a deleted main row.
            Execute("DELETE FROM OUT_STORAGE_DETAIL WHERE OUT_STORAGE_MAIN_ID = @p0", outStorageMainId);
            // The result reflects only the main row: an unknown ID gives false, whatever detail
            // rows were removed.
            return Execute("DELETE FROM OUT_STORAGE_MAIN WHERE OUT_STORAGE_MAIN_ID = @p0", outStorageMainId) > 0;
        }
    }
}
