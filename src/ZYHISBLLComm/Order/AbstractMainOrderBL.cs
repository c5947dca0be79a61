/*
 * Base for outpatient order logic that provides one shared query. It returns a patient's
 * prescription orders from the outpatient doctor station, filtered by comma-separated prescription
 * codes, as a List so callers can index or change it.
 */
using System.Collections.Generic;
using System.Linq;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊医嘱业务
    /// </summary>
    public abstract class AbstractMainOrderBL : AbstractBLL
    {
        protected AbstractMainOrderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        protected AbstractMainOrderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 患者的门诊医生站处方医嘱：presCodes 为逗号隔开的处方号
        /// </summary>
        public List<MainOrders> GetMZYSZCFOrderForParamByPresCode(string presCodes, decimal outPatId)
        {
            return GetDALInstance<IMainOrderDAL>().SelectMZYSZCFOrderByPresCode(presCodes, outPatId).ToList();
        }
    }
}
