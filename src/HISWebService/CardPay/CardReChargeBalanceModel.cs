/*
 * Carries the reply to a card balance query: a success flag, error text, the patient account, and
 * a balance for each fund property.
 */
using System.Collections.Generic;

namespace HISWebService.CardPay
{
    /// <summary>
    /// 充值卡余额查询返回
    /// </summary>
    public class CardReChargeBalanceModel
    {
        public string IsSuccess { get; set; }
        public string ErrMsg { get; set; }
        public string PatAccountId { get; set; }
        public List<CardBalance> CardBalance { get; set; }
    }

    public class CardBalance
    {
        public string FundPropId { get; set; }
        public decimal FundPropBalance { get; set; }
    }
}
