using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class DiagNosisDAL : AbstractDAL, IDiagNosisDAL
    {
        public DiagNosisDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DiagNoSis SelectDiagNoSisById(decimal diagnosisId)
        {
            return First<DiagNoSis>(Query("SELECT * FROM DIAGNOSIS WHERE DIAGNOSIS_ID = @p0", diagnosisId));
        }
    }
}
