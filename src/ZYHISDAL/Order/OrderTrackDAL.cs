/*
 * Records tracking rows for inpatient orders in ORDER_TRACK. A row comes either from a ready-made
 * OrderTrack or from matching IN_ORDER rows, copying their ORDER_ID, ORDER_MAIN_ID and
 * PAT_IN_HOS_ID. The class also clears ORDER_EXE_FAIL_TRACK rows for a set of orders. The copying
 * methods stamp time, operator and department from HisDataObj without a null check, so it must be
 * set first.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class OrderTrackDAL : AbstractDAL, IOrderTrackDAL
    {
        public OrderTrackDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertOrderTrack(OrderTrack orderTrack)
        {
            return Insert("ORDER_TRACK", orderTrack) > 0;
        }

        public bool InsertOrderTrackByInOrderIdStr(string inOrderIds, int trackType, string trackMemo)
        {
            // One track row is added per matched IN_ORDER row; ids that match nothing add no row,
            // and false means no row was added.
            return Execute("INSERT INTO ORDER_TRACK (ORDER_ID, ORDER_MAIN_ID, PAT_IN_HOS_ID, TRACK_TYPE, TRACK_TIME, OPERATOR_ID, DEPT_ID, TRACK_MEMO)"
                + " SELECT IN_ORDER_ID, ORDER_MAIN_ID, PAT_IN_HOS_ID, @p0, @p1, @p2, @p3, @p4 FROM IN_ORDER WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ")",
                trackType, HisDataObj.DateTimeNow, HisDataObj.UserSysId, HisDataObj.DeptId, trackMemo) > 0;
        }

        public bool InsertOrderTrackByInOrderId(decimal patInHosId, string inOrderIds, int trackType, string trackMemo)
        {
            return Execute("INSERT INTO ORDER_TRACK (ORDER_ID, ORDER_MAIN_ID, PAT_IN_HOS_ID, TRACK_TYPE, TRACK_TIME, OPERATOR_ID, DEPT_ID, TRACK_MEMO)"
                + " SELECT IN_ORDER_ID, ORDER_MAIN_ID, PAT_IN_HOS_ID, @p0, @p1, @p2, @p3, @p4 FROM IN_ORDER WHERE PAT_IN_HOS_ID = @p5 AND IN_ORDER_ID IN ("
                + IdList(inOrderIds) + ")", trackType, HisDataObj.DateTimeNow, HisDataObj.UserSysId, HisDataObj.DeptId, trackMemo, patInHosId) > 0;
        }

        public bool DeleteOrderExeFailTrack(string inOrderIds)
        {
            Execute("DELETE FROM ORDER_EXE_FAIL_TRACK WHERE IN_ORDER_ID IN (" + IdList(inOrderIds) + ")");
            return true;
        }
    }
}
