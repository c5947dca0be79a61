/*
 * WCF contract whose operations return strings. Trade ids travel as strings, and only
 * GetGroupChargeTmp takes a decimal id.
 */
using System.ServiceModel;

namespace HISWebService.ReimOnline
{
    [ServiceContract]
    public interface IReimOnlineService
    {
        [OperationContract]
        void DoWork();
        [OperationContract]
        string CreateTradeOrder(string autoIds);
        [OperationContract]
        // 根据交易单查询对应明细记录
        string GetGroupChargeTmp(decimal out_pat_id);
        [OperationContract]
        //取消登记
        string CancelTradeOrder(string TradeIds);
        [OperationContract]
        //查询交易单
        string GetTradeOrder(string TradeIds);
        [OperationContract]
        // 结算交易订单
        string TradeSettle(string TradeIds);

        /// <summary>
        /// IsNeedSendDrug and IsNeedExecCharge are strings, not bool, so the contract does not
        /// limit their values.
        /// </summary>
        [OperationContract]
        // 结算交易订单
        string TradeSettleForExecDepts(string TradeId,string IsNeedSendDrug,string IsNeedExecCharge);
        [OperationContract]
        // 20210115 增加药品发药
        string CancelTradeOrderForExecDepts(string TradeId);
    }



}
