/*
 * Contract for expanding outpatient main orders into order details and then moving those details
 * into temporary charges. When stock runs short, the ref drugCode receives the code of the drug
 * that was short, so callers can name it to the user.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊医嘱业务
    /// </summary>
    public abstract class AbstractOutOrderBL : AbstractBLL
    {
        protected AbstractOutOrderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 主医嘱展开为门诊医嘱明细：药品一条，诊疗按医嘱对应的计价项目各一条（未取序号与ID）
        /// </summary>
        public abstract IList<OutOrders> CreateOutOrdersModelForAddOutOrdersByMainOrders(IList<MainOrders> mainOrdersList);

        /// <summary>
        /// 门诊医嘱明细转入临时收费（药品扣科室虚库存）；药品库存不足时不转入，drugCode 为其药品编码
        /// </summary>
        public abstract bool OutOrdersToChargeTemp(ParamOutOrderChargeTemp param, ref string drugCode);
    }
}
