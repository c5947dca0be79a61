using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者诊断（表 OUT_PAT_DIAGNOSE）
    /// </summary>
    public class OutPatDiagnoseDAL : AbstractDAL, IOutPatDiagnoseDAL
    {
        public OutPatDiagnoseDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<OutPatDiagnose> SelectOutPatDiagnoseByRegisterId(decimal registerId)
        {
            return ToList<OutPatDiagnose>(Query("SELECT * FROM OUT_PAT_DIAGNOSE WHERE REGISTER_ID = @p0 ORDER BY AUTO_ID DESC", registerId));
        }
    }
}
