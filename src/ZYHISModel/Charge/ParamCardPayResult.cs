/*
 * Pairs the invoice header produced by a card payment with its detail lines.
 */
using System.Collections.Generic;

namespace ZYHISModel.Charge
{
    /// <summary>
    /// 卡支付收费的结果：生成的发票及其明细
    /// </summary>
    public class ParamCardPayResult
    {
        public OutChargeMain outChargeMain { get; set; }

        public IList<OutChargeCure> outChargeList { get; set; }
    }
}
