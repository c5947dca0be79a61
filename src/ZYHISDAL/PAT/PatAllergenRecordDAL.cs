using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.PAT
{
    public class PatAllergenRecordDAL : AbstractDAL, IPatAllergenRecordDAL
    {
        public PatAllergenRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectAllPatAllergenRecordByPatId(decimal inPatId, decimal outPatId)
        {
            return Query("SELECT * FROM PAT_ALLERGEN_RECORD WHERE (@p0 = -1 OR IN_PAT_ID = @p0) AND (@p1 = -1 OR OUT_PAT_ID = @p1)"
                + " ORDER BY RECORD_ID", inPatId, outPatId);
        }
    }
}
