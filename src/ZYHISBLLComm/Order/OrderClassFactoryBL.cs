/*
 * Hands out the concrete order business classes behind their abstract types; each call builds a
 * new instance from the transfer and session data passed in, with order execution served by
 * FaceInOrderManage.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医嘱业务类工厂
    /// </summary>
    public static class OrderClassFactoryBL
    {
        public static AbstractInOrderBL GetInstanceOfAbstractInOrderBL(ITransfer transfer, HISDataObj hisDataObj)
        {
            return new InOrderBL(transfer, hisDataObj);
        }

        public static AbstractOrderExecBL GetInstanceOfAbstractOrderExecBL(ITransfer transfer, HISDataObj hisDataObj)
        {
            return new FaceInOrderManage(transfer, hisDataObj);
        }

        public static AbstractOutOrderBL GetInstanceOfAbstractOutOrderBL(ITransfer transfer, HISDataObj hisDataObj)
        {
            return new OutOrderBL(transfer, hisDataObj);
        }
    }
}
