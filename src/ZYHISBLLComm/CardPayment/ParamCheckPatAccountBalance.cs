/*
 * Carries the outpatient card model that an account balance check works from.
 */
using ZYHISModel;

namespace ZYHISBLLComm.CardPayment
{
    /// <summary>
    /// 账户余额检查参数
    /// </summary>
    public class ParamCheckPatAccountBalance
    {
        public OutCards outCardModel { get; set; }
    }
}
