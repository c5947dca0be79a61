/*
 * Clears and adds the identity marks of outpatient patients in OUT_PATS_IDENTITY.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者身份标示（表 OUT_PATS_IDENTITY）
    /// </summary>
    public class OutPatsIdentityDAL : AbstractDAL, IOutPatsIdentityDAL
    {
        public OutPatsIdentityDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool DeleteList(string strWhere)
        {
            // strWhere is the complete condition. The test is >= 0, so a delete that matches no
            // rows still counts as success.
            return Execute("DELETE FROM OUT_PATS_IDENTITY WHERE " + strWhere) >= 0;
        }

        public bool InsertOutPatsIdentity(OutPatsIdentity identity)
        {
            return Insert("OUT_PATS_IDENTITY", identity) > 0;
        }
    }
}
