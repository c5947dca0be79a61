/*
 * Bed data access over SQLite. Single-row reads go through First, and inserts use the base Insert
 * with its property-to-column mapping. Status, flag and charge-setting changes use direct UPDATE
 * and DELETE statements. Boolean results are true when at least one row was written or the insert
 * produced a positive row ID.
 */
using System.Data;
using ZYHISModel;
using ZYHISModel.Bed;
using ZYHISModel.Event;
using ZYUtilTools;

namespace ZYHISDAL.Bed
{
    /// <summary>
    /// 床位（表 BED、BED_SPECIAL、BED_MAINTENANCE_LOG、BED_USE_RECORD、HIS_BED_VS_YY_BED）
    /// </summary>
    public class BedDAL : AbstractDAL, IBedDAL
    {
        public BedDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectBedInfosByBedNumInvlid(string bedNo, string wardId)
        {
            // Returns only beds with FLAG_INVALID = 0, matched on both bed number and ward.
            return Query("SELECT * FROM BED WHERE BED_NO = @p0 AND WARD_ID = @p1 AND FLAG_INVALID = 0", bedNo, wardId);
        }

        public ZYHISModel.Bed.Bed SelectBedById(decimal bedId)
        {
            return First<ZYHISModel.Bed.Bed>(Query("SELECT * FROM BED WHERE BED_ID = @p0", bedId));
        }

        public bool InsertBedInfo(ZYHISModel.Bed.Bed bed)
        {
            // The extra pairs write OrderNo into BED_ORDER_NO, a name the mapping would not derive
            // from the property. They also put the two flags into their FLAG_ columns explicitly.
            return Insert("BED", bed, "BED_ORDER_NO", bed.OrderNo, "FLAG_ADDBED", bed.IsAddbed, "FLAG_INVALID", bed.IsInvalid) > 0;
        }

        public bool InsertBedSpecialInfo(decimal bedId, string specialInfo)
        {
            return Execute("INSERT INTO BED_SPECIAL (BED_ID, SPECIAL_INFO) VALUES (@p0, @p1)", bedId, specialInfo) > 0;
        }

        public bool InsretBedMaintenanceLog(BedMaintenanceLog log)
        {
            return Insert("BED_MAINTENANCE_LOG", log, "FLAG_ADDBED", log.IsAddbed, "FLAG_INVALID", log.IsInvalid) > 0;
        }

        public bool InvalidBedInfo(decimal bedId, int flagInvalid)
        {
            return Execute("UPDATE BED SET FLAG_INVALID = @p1 WHERE BED_ID = @p0", bedId, flagInvalid) > 0;
        }

        public bool UpdateInPatBedNo(decimal patInHosId, decimal bedId, int patInBedStatus)
        {
            return Execute("UPDATE PAT_IN_HOSPITAL SET BED_ID = @p1, PAT_IN_BED_STATUS = @p2 WHERE PAT_IN_HOS_ID = @p0", patInHosId, bedId, patInBedStatus) > 0;
        }

        public bool InsertBedUseRecord(BedUseRecord record)
        {
            return Insert("BED_USE_RECORD", record) > 0;
        }

        public bool UpdateBedStatus(decimal bedId, int bedStatus, decimal bedPatInId)
        {
            return Execute("UPDATE BED SET BED_STATUS = @p1, BED_PAT_IN_ID = @p2 WHERE BED_ID = @p0", bedId, bedStatus, bedPatInId) > 0;
        }

        public HisBedVsYyBed SelectHisVsYyBed(string yyBedId)
        {
            return First<HisBedVsYyBed>(Query("SELECT * FROM HIS_BED_VS_YY_BED WHERE YY_BED_ID = @p0", yyBedId));
        }

        public bool InsertHisVsYyBed(HisBedVsYyBed hisBedVsYyBed)
        {
            return Insert("HIS_BED_VS_YY_BED", hisBedVsYyBed) > 0;
        }

        public DataTable SelectInHosDocByBedId(decimal bedId)
        {
            return Query("SELECT BED_ID, IN_HOS_DOC_ID FROM BED WHERE BED_ID = @p0", bedId).Tables[0];
        }

        public DataSet SelectBedsByIds(string wardId, string bedIds)
        {
            // bedIds passes through IdList, so only numeric IDs reach the IN list. A null wardId
            // becomes "", which the @p0 = '' test treats as any ward. Results are sorted by bed
            // order number, then ID.
            return Query("SELECT B.*, C.BED_CLASS_NAME FROM BED B LEFT JOIN BED_CLASS C ON C.BED_CLASS_ID = B.BED_CLASS_ID"
                + " WHERE B.BED_ID IN (" + IdList(bedIds) + ") AND (@p0 = '' OR B.WARD_ID = @p0) ORDER BY B.BED_ORDER_NO, B.BED_ID", wardId ?? "");
        }

        public DataSet SelectBedChargeConfig(decimal bedId)
        {
            // Flags are cast to INTEGER so readers get numbers. The inner join on BED drops
            // settings whose bed row is gone. The left join keeps settings with no matching price,
            // leaving code and name null.
            return Query("SELECT G.AUTO_ID, G.BED_ID, G.CHARGE_PRICE_ID, G.PRICE, CAST(G.FLAG_IN AS INTEGER) AS FLAG_IN, CAST(G.FLAG_CONTRACT AS INTEGER) AS FLAG_CONTRACT,"
                + " CAST(G.FLAG_BEGIN_CHARGE AS INTEGER) AS FLAG_BEGIN_CHARGE, B.BED_NO, P.CHARGE_CODE, P.CHARGE_NAME FROM BED_CHARGE_CONFIG G JOIN BED B ON B.BED_ID = G.BED_ID"
                + " LEFT JOIN CHARGE_PRICE P ON P.CHARGE_ID = G.CHARGE_PRICE_ID WHERE G.BED_ID = @p0 ORDER BY G.AUTO_ID", bedId);
        }

        public bool InsertBedChargeConfig(BedChargeConfig config)
        {
            // The generated row ID is written back into config.AutoId, so the caller can use it
            // for later flag updates or deletes.
            config.AutoId = Insert("BED_CHARGE_CONFIG", config);
            return config.AutoId > 0;
        }

        public bool UpdateBedChargeConfigFlags(BedChargeConfig config)
        {
            // Both AUTO_ID and BED_ID must match, so a setting cannot be changed under another
            // bed's ID.
            return Execute("UPDATE BED_CHARGE_CONFIG SET FLAG_IN = @p2, FLAG_CONTRACT = @p3, FLAG_BEGIN_CHARGE = @p4 WHERE AUTO_ID = @p0 AND BED_ID = @p1",
                config.AutoId, config.BedId, config.IsIn, config.IsContract, config.IsBeginCharge) > 0;
        }

        public bool DeleteBedChargeConfig(decimal autoId, decimal bedId)
        {
            return Execute("DELETE FROM BED_CHARGE_CONFIG WHERE AUTO_ID = @p0 AND BED_ID = @p1", autoId, bedId) > 0;
        }
    }
}
