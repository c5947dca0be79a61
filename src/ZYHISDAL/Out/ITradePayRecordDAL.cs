using ZYHISModel.OUT;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 交易订单的支付（表 TRADE_PAY_RECORD）
    /// </summary>
    public interface ITradePayRecordDAL
    {
        bool InsertTradePayRecord(TradePayRecord model);
    }
}
