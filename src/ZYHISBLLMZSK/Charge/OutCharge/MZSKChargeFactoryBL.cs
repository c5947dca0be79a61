/*
 * Hands out the fee-collection implementation behind ICollectFeeBuilderBL, built new on each call
 * with the given context.
 */
using ZYHISModel;

namespace ZYHISBLLMZSK.Charge.OutCharge
{
    /// <summary>
    /// 门诊收款的实现
    /// </summary>
    public static class MZSKChargeFactoryBL
    {
        public static ICollectFeeBuilderBL GetICollectFeeBuilderBL(HISDataObj hisDataObj)
        {
            return new CollectFeeBuilderBL(hisDataObj);
        }
    }
}
