/*
 * Declares one write operation for inpatient medical-insurance settlement header rows: insert a
 * single model.
 */
using ZYHISModel.ReimInterface;

namespace ZYHISDAL.ReimInterface
{
    /// <summary>
    /// 住院医保结算主表（表 IN_NETWORK_SETTLE_MAIN）
    /// </summary>
    public interface IInNetworkSettleMainDAL
    {
        bool InsertModel(InNetworkSettleMain model);
    }
}
