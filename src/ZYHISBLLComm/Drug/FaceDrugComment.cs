/*
 * Reads and updates drug-order comment records through the order-comment DAL. It fetches the main
 * record by ID, its problem details as a DataSet, and updates the main record, returning the bool
 * result as is.
 */
using System.Data;
using ZYHISDAL.Drug;
using ZYHISModel;
using ZYHISModel.DRUG;
using ZYUtilTools;

namespace ZYHISBLLComm.Drug
{
    /// <summary>
    /// 医嘱（药品）点评公共业务
    /// </summary>
    public class FaceDrugComment : AbstractBLL
    {
        public FaceDrugComment(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceDrugComment(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 点评的问题明细（FAULT_TAB_TYPE、FAULT_CONTENT、CONTENT_MEMO），带点评意见与反馈意见
        /// </summary>
        public DataSet GetOrderCommentDetailDs(decimal orderCommentId)
        {
            // Uses the same orderCommentId that GetOrderCommentModelByOrderCommentId takes, so the
            // main record and its details pair by that ID.
            return GetDALInstance<IOrderCommentDAL>().SelectOrderCommentDetail(orderCommentId);
        }

        /// <summary>
        /// 点评主记录，没有时为 null
        /// </summary>
        public OrderCommentMain GetOrderCommentModelByOrderCommentId(decimal orderCommentId)
        {
            return GetDALInstance<IOrderCommentDAL>().SelectOrderCommentMain(orderCommentId);
        }

        public bool UpdateOrderCommentMain(OrderCommentMain orderCommentMain)
        {
            return GetDALInstance<IOrderCommentDAL>().UpdateOrderCommentMain(orderCommentMain);
        }
    }
}
