/*
 * Feeds drug dictionary and spec pick lists from DRUG_DICT, DRUG_SPEC and DRUG. Each method is a
 * single Query call, and its optional filters are switched off by sentinel values in the
 * parameters.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class DrugDictCloudVsLocalDAL : AbstractDAL, IDrugDictCloudVsLocalDAL
    {
        public DrugDictCloudVsLocalDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectDrugDictInfo(int drugDictTypeId, int flagInvalid)
        {
            // A flagInvalid of 2 lists rows whatever their FLAG_INVALID; 0 or 1 lists only the
            // rows with that flag.
            return Query("SELECT * FROM DRUG_DICT WHERE DRUG_DICT_TYPE_ID = @p0 AND (@p1 = 2 OR FLAG_INVALID = @p1) ORDER BY DRUG_DICT_ID",
                drugDictTypeId, flagInvalid);
        }

        public DataSet SelectDrugSpecInfo(decimal drugClassId, decimal drugFormId, string inputCode, int topCount, string shareDeptId)
        {
            // Class or form IDs of 0 or below, an empty input code and an empty department each
            // disable their own filter. A spec with an empty or NULL SHARE_DEPT_ID shows for every
            // department; any other spec shows only when that value equals shareDeptId. A topCount
            // of 0 or below becomes LIMIT -1, which SQLite reads as no limit.
            string sql = "SELECT S.*, D.DRUG_NAME, D.INPUT_CODE, D.DRUG_CLASS_ID, D.DRUG_FORM_ID, D.DRUG_FORM_NAME, A.PRODUC_AREA_NAME"
                + " FROM DRUG_SPEC S JOIN DRUG D ON D.DRUG_ID = S.DRUG_ID LEFT JOIN PRODUC_AREA A ON A.PRODUC_AREA_ID = S.PRODUC_AREA_ID"
                + " WHERE S.FLAG_INVALID = 0 AND D.FLAG_INVALID = 0"
                + " AND (@p0 <= 0 OR D.DRUG_CLASS_ID = @p0) AND (@p1 <= 0 OR D.DRUG_FORM_ID = @p1)"
                + " AND (@p2 = '' OR D.INPUT_CODE LIKE @p2 || '%' OR D.DRUG_NAME LIKE '%' || @p2 || '%')"
                + " AND (@p3 = '' OR IFNULL(S.SHARE_DEPT_ID, '') IN ('', @p3))"
                + " ORDER BY D.INPUT_CODE, S.DRUG_SPEC_ID LIMIT CASE WHEN @p4 > 0 THEN @p4 ELSE -1 END";
            // The argument order follows @p0 to @p4, so topCount goes last although it is the
            // fourth method parameter.
            return Query(sql, drugClassId, drugFormId, inputCode ?? "", shareDeptId ?? "", topCount);
        }

        public DataSet SelectDrugSpecTableInfo(decimal drugSpecId)
        {
            return Query("SELECT * FROM DRUG_SPEC WHERE DRUG_SPEC_ID = @p0", drugSpecId);
        }

        public DataSet SelectDrugTableInfo(decimal drugId)
        {
            return Query("SELECT * FROM DRUG WHERE DRUG_ID = @p0", drugId);
        }
    }
}
