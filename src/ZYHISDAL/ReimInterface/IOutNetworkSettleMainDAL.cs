/*
 * Declares one write operation for outpatient medical-insurance settlement header rows: insert a
 * single model.
 */
using ZYHISModel.ReimInterface;

namespace ZYHISDAL.ReimInterface
{
    /// <summary>
    /// 门诊医保结算主表（表 OUT_NETWORK_SETTLE_MAIN）
    /// </summary>
    public interface IOutNetworkSettleMainDAL
    {
        bool InsertModel(OutNetworkSettleMain model);
    }
}
