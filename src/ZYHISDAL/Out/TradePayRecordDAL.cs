/*
 * Stores payment records for a trade in TRADE_PAY_RECORD and reads back every record of one trade
 * id as a list ordered by TRADE_PAY_ID.
 */
using System.Collections.Generic;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class TradePayRecordDAL : AbstractDAL, ITradePayRecordDAL
    {
        public TradePayRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertTradePayRecord(TradePayRecord model)
        {
            return Insert("TRADE_PAY_RECORD", model) > 0;
        }

        public IList<TradePayRecord> SelectTradePayRecords(decimal tradeId)
        {
            return ToList<TradePayRecord>(Query("SELECT * FROM TRADE_PAY_RECORD WHERE TRADE_ID = @p0 ORDER BY TRADE_PAY_ID", tradeId));
        }
    }
}
