/*
 * Records payments against a trade order and reads them back; SelectTradePayRecords lists every
 * payment stored for one trade ID.
 */
using System.Collections.Generic;
using ZYHISModel.OUT;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 交易订单的支付（表 TRADE_PAY_RECORD）
    /// </summary>
    public interface ITradePayRecordDAL
    {
        bool InsertTradePayRecord(TradePayRecord model);

        /// <summary>
        /// 订单的全部支付，按记录ID排
        /// </summary>
        IList<TradePayRecord> SelectTradePayRecords(decimal tradeId);
    }
}
