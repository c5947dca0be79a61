using ZYHISBLLComm;
using ZYHISDAL;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK.Invoice
{
    /// <summary>
    /// 交易订单号
    /// </summary>
    public class GetTradeCodeBL : AbstractBLL
    {
        public GetTradeCodeBL(HISDataObj hisDataObj, ITransfer transfer)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 订单号的序号部分：六位，取序列 TRADE_CODE
        /// </summary>
        public string GetTradeCode()
        {
            return GetDALInstance<ICreateSerial>().GetNewSerial("TRADE_CODE").ToString("000000");
        }
    }
}
