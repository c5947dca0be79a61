/*
 * Reads a patient's valid sign-up record from OUT_PATS_SIGN_INFO, and First keeps a single row
 * when several match.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class OutPatsSignInfoDAL : AbstractDAL, IOutPatsSignInfoDAL
    {
        public OutPatsSignInfoDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public OutPatsSignInfo SelectOutPatsSignInfo(decimal outPatId)
        {
            return First<OutPatsSignInfo>(Query("SELECT * FROM OUT_PATS_SIGN_INFO WHERE OUT_PAT_ID = @p0 AND FLAG_INVALID = 0", outPatId));
        }
    }
}
