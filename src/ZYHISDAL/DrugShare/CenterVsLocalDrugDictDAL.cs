/*
 * Keeps center-to-local dictionary mappings (production areas, drug classes, firms and measure
 * units) in one table, split by DICT_TYPE. Saving upserts a row and sets its state from whether a
 * local ID is given. The typed lookups turn the center ID into text and read only matched rows.
 */
using System.Data;
using ZYHISModel.DrugShare;
using ZYUtilTools;

namespace ZYHISDAL.DrugShare
{
    public class CenterVsLocalDrugDictDAL : AbstractDAL, ICenterVsLocalDrugDictDAL
    {
        public CenterVsLocalDrugDictDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectCenterVsLocalProducAreas(string centerId, string vsType, string vsState)
        {
            // A null or empty centerId or vsState drops its condition, but vsType is always
            // compared.
            return Query("SELECT CENTER_ID AS CENTER_PRODUC_AREA_ID, CENTER_NAME AS CENTER_PRODUC_AREA_NAME, LOCAL_ID AS PRODUC_AREA_ID, LOCAL_NAME AS PRODUC_AREA_NAME"
                + " FROM CENTER_VS_LOCAL_DICT WHERE DICT_TYPE = 'ProducAreas' AND (@p0 = '' OR CENTER_ID = @p0) AND VS_TYPE = @p1 AND (@p2 = '' OR VS_STATE = @p2)",
                centerId ?? "", vsType, vsState ?? "");
        }

        public CenterVsLocalProducAreas SelectCenterVsLocalProducAreas(int centerId, int vsType)
        {
            return First<CenterVsLocalProducAreas>(Matched("ProducAreas", centerId.ToString(), vsType, "LOCAL_PRODUC_AREA_ID"));
        }

        public CenterVsLocalDrugClasses SelectCenterVsLocalDrugClasses(string centerId, int vsType)
        {
            return First<CenterVsLocalDrugClasses>(Matched("DrugClasses", centerId, vsType, "LOCAL_DRUG_CLASS_ID"));
        }

        public CenterVsLocalFirms SelectCenterVsLocalFirms(decimal centerId, int vsType)
        {
            return First<CenterVsLocalFirms>(Matched("Firms", centerId.ToString("G0"), vsType, "LOCAL_FIRM_ID"));
        }

        public CenterVsLocalMeasureUnits SelectCenterVsLocalMeasureUnits(int centerId, int vsType)
        {
            // The type names passed to Matched must match the dictType strings given to
            // SaveCenterVsLocalDict; here it is "MeasureUnit", with no trailing s.
            return First<CenterVsLocalMeasureUnits>(Matched("MeasureUnit", centerId.ToString(), vsType, "LOCAL_MEASURE_UNIT_ID"));
        }

        public DataSet SelectLocalDictByName(string table, string name)
        {
            // The table name is pasted into the SQL as both the table and the column prefix: for
            // table X it reads X_ID and X_NAME from X. Only the name is a parameter.
            return Query("SELECT " + table + "_ID AS ID, " + table + "_NAME AS NAME FROM " + table + " WHERE " + table + "_NAME = @p0", name);
        }

        public bool SaveCenterVsLocalDict(string dictType, string centerId, string centerName, string localId, string localName, int vsType)
        {
            // VS_STATE is 1 (unmatched) for a null or empty localId and 2 otherwise; a row that
            // clashes on a unique key is replaced.
            return Execute("INSERT OR REPLACE INTO CENTER_VS_LOCAL_DICT (DICT_TYPE, CENTER_ID, CENTER_NAME, LOCAL_ID, LOCAL_NAME, VS_TYPE, VS_STATE)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", dictType, centerId, centerName, localId, localName, vsType,
                string.IsNullOrEmpty(localId) ? 1 : 2) > 0;
        }

        /// <summary>
        /// 某类已对照的一项，本地ID列名为 localIdColumn，本地名称列名为 localIdColumn 的 _ID 换为 _NAME
        /// </summary>
        private DataSet Matched(string dictType, string centerId, int vsType, string localIdColumn)
        {
            // Drops the last three characters, so "LOCAL_FIRM_ID" becomes "LOCAL_FIRM_NAME". A
            // name shorter than three characters makes Substring throw.
            string localNameColumn = localIdColumn.Substring(0, localIdColumn.Length - 3) + "_NAME";
            // Only VS_STATE = 2 rows count, so items that were saved but left unmatched are not
            // returned.
            return Query("SELECT LOCAL_ID AS " + localIdColumn + ", LOCAL_NAME AS " + localNameColumn + " FROM CENTER_VS_LOCAL_DICT"
                + " WHERE DICT_TYPE = @p0 AND CENTER_ID = @p1 AND VS_TYPE = @p2 AND VS_STATE = 2", dictType, centerId, vsType);
        }
    }
}
