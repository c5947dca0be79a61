using System;
using System.Data;
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class PayTypeDAL : AbstractDAL, IPayTypeDAL
    {
        public PayTypeDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public PayType SelectPayTypeBySysUsageId(int sysUsageId)
        {
            DataTable table = Query("SELECT PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID FROM PAY_TYPE WHERE SYS_USAGE_ID = @p0 AND FLAG_INVALID = 0 ORDER BY PAY_TYPE_ID",
                sysUsageId).Tables[0];
            return table.Rows.Count == 0 ? null : new PayType
            {
                Id = table.Rows[0]["PAY_TYPE_ID"].ToString(), Name = table.Rows[0]["PAY_TYPE_NAME"].ToString(), SysUsageId = sysUsageId
            };
        }
    }
}
