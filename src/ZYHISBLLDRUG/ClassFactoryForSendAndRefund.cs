/*
 * Hands out the outpatient dispensing business object as its abstract type. This factory returns
 * SendDrugForOutPatBL, built with the given transfer and session.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 发药、退药业务类工厂
    /// </summary>
    public static class ClassFactoryForSendAndRefund
    {
        public static AbstractSendDrugForOutPatBL GetSendDrugForOutPatBL(ITransfer transfer, HISDataObj hisDataObj)
        {
            return new SendDrugForOutPatBL(transfer, hisDataObj);
        }
    }
}
