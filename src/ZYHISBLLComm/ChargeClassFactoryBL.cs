/*
 * Hands out the charge business class as IChargeBL, so callers depend only on that interface.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 收费业务类工厂
    /// </summary>
    public static class ChargeClassFactoryBL
    {
        public static ChargeFee.IChargeBL GetIChargeBL(ITransfer transfer, HISDataObj hisDataObj)
        {
            return new ChargeFee.ChargeBL(transfer, hisDataObj);
        }
    }
}
