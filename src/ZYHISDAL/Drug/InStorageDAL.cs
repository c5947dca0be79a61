/*
 * Reads and writes stock-in orders through the base class's Insert, Query and Execute helpers.
 * Positional parameters @p0, @p1 and so on are bound in argument order. The update methods report
 * true only when at least one row matched the ID.
 */
using System;
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Drug
{
    public class InStorageDAL : AbstractDAL, IInStorageDAL
    {
        public InStorageDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertInStorageMain(InStorageMain main)
        {
            return Insert("IN_STORAGE_MAIN", main);
        }

        public decimal InsertInStorageDetail(InStorageDetail detail)
        {
            return Insert("IN_STORAGE_DETAIL", detail);
        }

        public InStorageMain SelectInStorageMain(decimal inStorageId)
        {
            return First<InStorageMain>(Query("SELECT * FROM IN_STORAGE_MAIN WHERE IN_STORAGE_ID = @p0", inStorageId));
        }

        public IList<InStorageDetail> SelectInStorageDetail(decimal inStorageId)
        {
            return ToList<InStorageDetail>(Query("SELECT * FROM IN_STORAGE_DETAIL WHERE IN_STORAGE_ID = @p0 ORDER BY DETAIL_ID", inStorageId));
        }

        public bool UpdateInStorageTally(decimal inStorageId, string tallyOperatorId, DateTime tallyTime)
        {
            // IS_TALLY is set to 1 without checking its current value, so a repeat call just
            // overwrites the tally operator and time.
            return Execute("UPDATE IN_STORAGE_MAIN SET IS_TALLY = 1, TALLY_OPERATOR_ID = @p1, TALLY_TIME = @p2 WHERE IN_STORAGE_ID = @p0",
                inStorageId, tallyOperatorId, tallyTime) > 0;
        }

        public InStorageDetail GetInStorageDeatilByDataSourceId(string dataSourceId)
        {
            // The LEFT JOIN keeps the detail even without a matching DRUG_SPEC row, leaving
            // AMOUNT_PER_PACKAGE null. ORDER BY DETAIL_ID DESC makes First take the highest
            // DETAIL_ID when several details share the data source ID.
            return First<InStorageDetail>(Query("SELECT D.*, S.AMOUNT_PER_PACKAGE FROM IN_STORAGE_DETAIL D LEFT JOIN DRUG_SPEC S ON S.DRUG_SPEC_ID = D.DRUG_SPEC_ID"
                + " WHERE D.DATA_SOURCE_ID = @p0 ORDER BY D.DETAIL_ID DESC", dataSourceId));
        }

        public bool UpdateInStorageAudit(decimal inStorageId, int auditStatus, string auditorId, DateTime auditTime)
        {
            // Audit status, auditor and time are written together, and the status value is stored
            // as given.
            return Execute("UPDATE IN_STORAGE_MAIN SET AUDIT_STATUS = @p1, AUDITOR_ID = @p2, AUDIT_TIME = @p3 WHERE IN_STORAGE_ID = @p0",
                inStorageId, auditStatus, auditorId, auditTime) > 0;
        }
    }
}
