using System;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    /// <summary>
    /// 患者账户（表 PAT_ACCOUNT）
    /// </summary>
    public class PatAccountDAL : AbstractDAL, IPatAccountDAL
    {
        public PatAccountDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public decimal InsertPatAccount(decimal outPatId)
        {
            return Insert("PAT_ACCOUNT", new object(), "OUT_PAT_ID", outPatId);
        }

        public decimal SelectVirtualBalance(decimal outPatId)
        {
            return Convert.ToDecimal(Scalar("SELECT IFNULL(SUM(VIRTUAL_BALANCE), 0) FROM PAT_ACCOUNT WHERE OUT_PAT_ID = @p0", outPatId));
        }
    }
}
