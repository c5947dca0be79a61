using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    public class PatClinicanDAL : AbstractDAL, IPatClinicanDAL
    {
        public PatClinicanDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public PatClinican SelectPatClinican(decimal patInHosId, decimal inPatId)
        {
            return First<PatClinican>(Query("SELECT * FROM PAT_CLINICAN WHERE PAT_IN_HOS_ID = @p0 AND IN_PAT_ID = @p1", patInHosId, inPatId));
        }

        public bool SavePatClinican(PatClinican patClinican)
        {
            Execute("INSERT OR IGNORE INTO PAT_CLINICAN (PAT_IN_HOS_ID, IN_PAT_ID) VALUES (@p0, @p1)", patClinican.PatInHosId, patClinican.InPatId);
            return Update("PAT_CLINICAN", patClinican, "PAT_IN_HOS_ID");
        }
    }
}
