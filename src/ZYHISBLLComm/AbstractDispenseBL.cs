/*
 * Base for inpatient dispensing bill services. Subclasses implement SaveDispenseBill on the
 * transfer and context passed to this constructor.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院发药单业务
    /// </summary>
    public abstract class AbstractDispenseBL : AbstractBLL
    {
        protected AbstractDispenseBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 写发药单：每张先写主表，明细记上发药单ID
        /// </summary>
        public abstract bool SaveDispenseBill(IList<ParamDispenseBill> dispenseBills);
    }
}
