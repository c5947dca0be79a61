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
    }
}
