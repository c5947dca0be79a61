/*
 * Extends the pricing input with payments and charge lines. SaveRegisterCharge requires the
 * payments' net total to equal the charges' Amount sum.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 收挂号费的参数：取挂号费的参数加支付列表与要收的费用
    /// </summary>
    public class ParamSaveRegisterCharge : ParamGetRegisterCharge
    {
        public List<OutPayment> PayList { get; set; }

        public IList<OutCharge> ChargeList { get; set; }
    }
}
