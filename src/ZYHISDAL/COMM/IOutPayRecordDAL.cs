using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 门诊发票的支付（表 OUT_CHARGE_PAY）
    /// </summary>
    public interface IOutPayRecordDAL
    {
        IList<OutPayRecord> SelectOutPayRecordList(decimal invoiceId);

        /// <summary>
        /// 写入一笔支付（AutoId 不大于 0 时新编号）
        /// </summary>
        bool InsertNewOutPayRecord(OutPayRecord model);
    }
}
