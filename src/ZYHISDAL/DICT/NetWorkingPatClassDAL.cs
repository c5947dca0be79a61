/*
 * Reads networking patient classes by ID, and the self-burden ratio for an exact charge class,
 * patient type, item type and item code.
 */
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class NetWorkingPatClassDAL : AbstractDAL, INetWorkingPatClassDAL
    {
        public NetWorkingPatClassDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public NetWorkingPatClass SelectNetWorkingPatClass(int netWorkingPatClassId)
        {
            return First<NetWorkingPatClass>(Query("SELECT * FROM NETWORKING_PAT_CLASS WHERE NETWORKING_PAT_CLASS_ID = @p0", netWorkingPatClassId));
        }
    

        public decimal? SelectSelfBurdenRatio(int chargeClassId, int patType, int itemType, string itemCode)
        {
            object ratio = Scalar("SELECT SELF_BURDEN_RATIO FROM CHARGE_CLASS_SELF_BURDEN WHERE CHARGE_CLASS_ID = @p0 AND PAT_TYPE = @p1 AND ITEM_TYPE = @p2"
                + " AND ITEM_CODE = @p3", chargeClassId, patType, itemType, itemCode);
            // A null scalar is passed on as a null ratio, because Convert.ToDecimal(null) would
            // turn it into 0, which is a real ratio.
            return ratio == null ? (decimal?)null : System.Convert.ToDecimal(ratio);
        }
    }
}
