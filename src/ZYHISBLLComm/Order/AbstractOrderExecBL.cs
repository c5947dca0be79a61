/*
 * Abstract base for order execution logic. Subclasses write the standard-day pre-execution plan
 * from an order's frequency. The two constructors only forward to the base, and one also passes an
 * ITransfer.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医嘱执行业务
    /// </summary>
    public abstract class AbstractOrderExecBL : AbstractBLL
    {
        protected AbstractOrderExecBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        protected AbstractOrderExecBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按医嘱频次写入标准日的预执行计划
        /// </summary>
        public abstract bool AddOrderPreExecByInOrderFrequency(ParamOrderPreExecPlan param);
    }
}
