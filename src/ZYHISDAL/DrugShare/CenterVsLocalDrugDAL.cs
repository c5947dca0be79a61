/*
 * Maps center drug specifications to local drugs, and edits the local DRUG and DRUG_SPEC
 * dictionaries during that matching. It also keeps the links between center networking items and
 * HIS items. Saving a mapping replaces any earlier one for the same center spec.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISModel.DrugShare;
using ZYHISModel.MCU;
using ZYUtilTools;

namespace ZYHISDAL.DrugShare
{
    public class CenterVsLocalDrugDAL : AbstractDAL, ICenterVsLocalDrugDAL
    {
        public CenterVsLocalDrugDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public List<CenterVsLocalDrugs> QueryLocalDrugInfosByDrugSpecId(decimal centerDrugSpecId)
        {
            // ToList<T> gives an IList, and LINQ's ToList copies it into the List the interface
            // promises.
            return ToList<CenterVsLocalDrugs>(Query("SELECT * FROM CENTER_VS_LOCAL_DRUG WHERE CENTER_DRUG_SPEC_ID = @p0", centerDrugSpecId)).ToList();
        }

        public CenterVsLocalDrugs QueryCenterDrugInfoByCenterDrugSpecId(decimal centerDrugSpecId)
        {
            // The query has no ORDER BY, so when there are several rows the first one returned is
            // taken; with none, the result is the type's default.
            return QueryLocalDrugInfosByDrugSpecId(centerDrugSpecId).FirstOrDefault();
        }

        public List<CenterVsLocalDrugs> QueryLocalDrugInfosByCenterDrugId(decimal centerDrugId)
        {
            return ToList<CenterVsLocalDrugs>(Query("SELECT * FROM CENTER_VS_LOCAL_DRUG WHERE CENTER_DRUG_ID = @p0 ORDER BY CENTER_DRUG_SPEC_ID", centerDrugId)).ToList();
        }

        public bool SaveCenterVsLocalDrug(CenterVsLocalDrugs drug)
        {
            // Deleting before inserting keeps one mapping per center spec; the result reflects
            // only the insert.
            Execute("DELETE FROM CENTER_VS_LOCAL_DRUG WHERE CENTER_DRUG_SPEC_ID = @p0", drug.CenterDrugSpecId);
            return Insert("CENTER_VS_LOCAL_DRUG", drug) > 0;
        }

        public DataSet SelectLocalDrug(string drugCode, string drugName)
        {
            // Code matches sort before name-only matches, since DRUG_CODE = @p0 evaluates to 1 or
            // 0 in SQLite. A null code or name becomes '' and then matches only empty values.
            return Query("SELECT * FROM DRUG WHERE FLAG_INVALID = 0 AND (DRUG_CODE = @p0 OR DRUG_NAME = @p1) ORDER BY DRUG_CODE = @p0 DESC, DRUG_ID", drugCode ?? "", drugName ?? "");
        }

        public DataSet SelectLocalDrugSpec(decimal localDrugId, string drugSpec)
        {
            return Query("SELECT * FROM DRUG_SPEC WHERE FLAG_INVALID = 0 AND DRUG_ID = @p0 AND DRUG_SPEC = @p1 ORDER BY DRUG_SPEC_ID", localDrugId, drugSpec ?? "");
        }

        public bool UpdateLocalDrug(decimal localDrugId, string drugName, string inputCode, bool isInvalid)
        {
            // IFNULL keeps the stored name or input code when null is passed, but the invalid flag
            // is always overwritten.
            return Execute("UPDATE DRUG SET DRUG_NAME = IFNULL(@p1, DRUG_NAME), INPUT_CODE = IFNULL(@p2, INPUT_CODE), FLAG_INVALID = @p3 WHERE DRUG_ID = @p0",
                localDrugId, drugName, inputCode, isInvalid) > 0;
        }

        public bool UpdateLocalDrugSpec(decimal localDrugSpecId, string drugSpec, decimal retailPrice, bool isInvalid)
        {
            // The spec text is kept when null is passed, but the price and the invalid flag are
            // always replaced.
            return Execute("UPDATE DRUG_SPEC SET DRUG_SPEC = IFNULL(@p1, DRUG_SPEC), RETAIL_PRICE = @p2, FLAG_INVALID = @p3 WHERE DRUG_SPEC_ID = @p0",
                localDrugSpecId, drugSpec, retailPrice, isInvalid) > 0;
        }

        public bool SaveNetWorkingItemVsHis(McuNetworingItemVsHis item)
        {
            // INSERT OR REPLACE overwrites a row that clashes on a unique key. A null hospital ID
            // is stored as '', so DeleteNetWorkingItemVsHis finds it with the same value.
            return Execute("INSERT OR REPLACE INTO NETWORKING_ITEM_VS_HIS (NETWORKING_ITEM_CODE, NETWORKING_ITEM_NAME, ITEM_TYPE, HIS_ITEM_ID, HOSPITAL_ID)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4)", item.NetworkingItemCode, item.NetworkingItemName, item.ItemType, item.HisItemId, item.HospitalId ?? "") > 0;
        }

        public bool DeleteNetWorkingItemVsHis(McuNetworingItemVsHis item)
        {
            return Execute("DELETE FROM NETWORKING_ITEM_VS_HIS WHERE NETWORKING_ITEM_CODE = @p0 AND HOSPITAL_ID = @p1", item.NetworkingItemCode, item.HospitalId ?? "") > 0;
        }
    }
}
