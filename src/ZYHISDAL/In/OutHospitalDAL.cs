/*
 * Supplies the checks and writes used around a patient's planned discharge. It counts long-term
 * orders not yet stopped, temporary orders still in an open status, refunds in status 6 and
 * dispense requests by order type. It also deletes dispense requests and status-'1' messages,
 * saves the stay status and extended record, writes the pre-leave record, and looks up bills, exec
 * records, infusion labels, certificates and outpatient cards. Each method runs one statement
 * through the base-class helpers with positional @p0, @p1 parameters, except SavePatInHosExtended,
 * which counts first and then updates or inserts. The class keeps no state of its own, so the
 * order of checks and writes is left to the caller.
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 预约出院（表 PRE_LEAVE_RECORD、PAT_CHANGE_RECORD、PAT_INFUSION_LABLE、PAT_CERTIFICATES 及医嘱、发药、费用表）
    /// </summary>
    public class OutHospitalDAL : AbstractDAL, IOutHospitalDAL
    {
        public OutHospitalDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// A non-zero result means a valid long-term order (ORDER_TYPE 1) exists whose STOP_TYPE is
        /// still 0.
        /// </summary>
        public int SelectNotStoppedLongOrderCount(decimal patInHosId)
        {
            return Count("SELECT COUNT(*) FROM DOC_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_TYPE = 1 AND FLAG_INVALID = 0 AND STOP_TYPE = 0", patInHosId);
        }

        public int SelectNotChargedTempOrderCount(decimal patInHosId)
        {
            // Any temporary order whose ORDER_STATUS is not 0, 7 or 9 is counted as still open.
            return Count("SELECT COUNT(*) FROM IN_ORDER WHERE PAT_IN_HOS_ID = @p0 AND ORDER_TYPE = 2 AND ORDER_STATUS NOT IN (0, 7, 9)", patInHosId);
        }

        public int SelectApplyingRefundCount(decimal patInHosId)
        {
            return Count("SELECT COUNT(*) FROM IN_REFUND_RECORD WHERE PAT_IN_HOS_ID = @p0 AND REFUND_STATUS = 6", patInHosId);
        }

        public int SelectDispenseReqCount(decimal patInHosId, string orderTypes, bool inTypes)
        {
            // orderTypes goes through IdList and is placed into the SQL text, not bound as a
            // parameter. When inTypes is false the filter becomes NOT IN, so the same list can
            // count either the listed types or all the others.
            return Count("SELECT COUNT(*) FROM DISPENSE_REQ WHERE PAT_IN_HOS_ID = @p0 AND ORDER_TYPE " + (inTypes ? "" : "NOT ") + "IN (" + IdList(orderTypes) + ")",
                patInHosId);
        }

        public int DeleteDispenseReq(decimal patInHosId, string orderTypes)
        {
            // Deletion only has the IN form. The result is the affected row count from Execute,
            // which is 0 when nothing matched.
            return Execute("DELETE FROM DISPENSE_REQ WHERE PAT_IN_HOS_ID = @p0 AND ORDER_TYPE IN (" + IdList(orderTypes) + ")", patInHosId);
        }

        /// <summary>
        /// Returns true only when a PAT_IN_HOSPITAL row was changed, so an unknown stay id gives
        /// false.
        /// </summary>
        public bool UpdatePatStatus(decimal patInHosId, int patStatus)
        {
            return Execute("UPDATE PAT_IN_HOSPITAL SET PAT_STATUS = @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, patStatus) > 0;
        }

        /// <summary>
        /// Saves by PAT_IN_HOS_ID: the count chooses between Update keyed on that column and Insert
        /// of a new row.
        /// </summary>
        public bool SavePatInHosExtended(PatInHosExtended extended)
        {
            if (Count("SELECT COUNT(*) FROM PAT_IN_HOS_EXTENDED WHERE PAT_IN_HOS_ID = @p0", extended.PatInHosId) > 0)
            {
                return Update("PAT_IN_HOS_EXTENDED", extended, "PAT_IN_HOS_ID");
            }
            return Insert("PAT_IN_HOS_EXTENDED", extended) > 0;
        }

        public bool InsertPreLeaveRecord(PreLeaveRecord record)
        {
            // The value Insert returns is written back into the record, so the caller's object
            // carries it as PreLeaveId. A value of 0 or less is reported as false.
            record.PreLeaveId = Insert("PRE_LEAVE_RECORD", record);
            return record.PreLeaveId > 0;
        }

        public string SelectLastPreLeaveTime(decimal patInHosId, DateTime from)
        {
            // MAX over no matching rows yields NULL, which is turned into an empty string.
            // Otherwise the time is returned as the ToString text of whatever Scalar hands back.
            object time = Scalar("SELECT MAX(USE_TIME) FROM PRE_LEAVE_RECORD WHERE PAT_IN_HOS_ID = @p0 AND USE_TIME >= @p1", patInHosId, from);
            return time == null || time == DBNull.Value ? "" : time.ToString();
        }

        public int DeletePatMessages(decimal patInHosId)
        {
            // patInHosId is converted with ToString before binding, so the match is against its
            // text form; for example, 1001 is compared as "1001".
            return Execute("DELETE FROM MESSAGE_RECORD WHERE MESSAGE_CONTENT_ID_VARCHAR = @p0 AND MESSAGE_STATUS = '1'", patInHosId.ToString());
        }

        public DataSet SelectBillsAfter(decimal patInHosId, DateTime time)
        {
            // Only bills created strictly after time are returned, oldest first.
            return Query("SELECT * FROM IN_BILL_RECORD WHERE PAT_IN_HOS_ID = @p0 AND CREATE_TIME > @p1 ORDER BY CREATE_TIME", patInHosId, time);
        }

        public DataSet SelectNotExecRecordsBefore(decimal patInHosId, DateTime time)
        {
            // Returns exec records due at or before time whose EXEC_STATUS is neither 25 nor 26
            // and whose MOBILE_EXEC_STATUS is 0. They are joined to IN_ORDER for ORDER_NAME, and
            // records of orders in status 9 are dropped. The inner join also drops records with no
            // matching IN_ORDER row.
            return Query("SELECT R.*, O.ORDER_NAME FROM IN_ORDER_EXEC_RECORD R JOIN IN_ORDER O ON O.IN_ORDER_ID = R.IN_ORDER_ID"
                + " WHERE R.PAT_IN_HOS_ID = @p0 AND R.FREQUENCY_TIME <= @p1 AND R.EXEC_STATUS NOT IN (25, 26) AND R.MOBILE_EXEC_STATUS = 0"
                + " AND O.ORDER_STATUS <> 9 ORDER BY R.FREQUENCY_TIME", patInHosId, time);
        }

        public DataSet SelectInfusionLables(decimal patInHosId)
        {
            // Returns labels that have been stored in but not yet taken out (FLAG_IN_STORE 1,
            // FLAG_OUT_STORE 0).
            return Query("SELECT * FROM PAT_INFUSION_LABLE WHERE PAT_IN_HOS_ID = @p0 AND FLAG_IN_STORE = 1 AND FLAG_OUT_STORE = 0", patInHosId);
        }

        public DataSet SelectPatCertificates(decimal patInHosId, decimal inPatId)
        {
            return Query("SELECT * FROM PAT_CERTIFICATES WHERE PAT_IN_HOS_ID = @p0 AND IN_PAT_ID = @p1", patInHosId, inPatId);
        }

        public bool SelectIsNetworkReg(decimal patInHosId, decimal inPatId)
        {
            // A positive patInHosId is used directly. For 0 or a negative value, the highest
            // PAT_IN_HOS_ID of inPatId in PAT_IN_HOSPITAL is used instead. The result is true when
            // that stay's extended row has INSURANCE_TYPE above 0. Example: (0, 55) checks patient
            // 55's highest stay id, while (12, 55) checks stay 12.
            return Count("SELECT COUNT(*) FROM PAT_IN_HOS_EXTENDED E WHERE E.INSURANCE_TYPE > 0 AND E.PAT_IN_HOS_ID ="
                + " (CASE WHEN @p0 > 0 THEN @p0 ELSE (SELECT MAX(PAT_IN_HOS_ID) FROM PAT_IN_HOSPITAL WHERE IN_PAT_ID = @p1) END)", patInHosId, inPatId) > 0;
        }

        public DataSet SelectOutCardsByPatInHosId(decimal patInHosId)
        {
            // Returns active cards (CARD_STATUS 0) of the stay's outpatient. The first ORDER BY
            // term puts the card that OUT_PAT records as its OUT_CARD_ID ahead of the others, and
            // higher card ids follow. The LEFT JOINs keep cards even when OUT_PAT or IN_PATS has
            // no row.
            return Query("SELECT C.OUT_CARD_NO, C.OUT_CARD_ID, I.IN_PAT_NAME FROM PAT_IN_HOSPITAL P JOIN OUT_CARDS C ON C.OUT_PAT_ID = P.OUT_PAT_ID"
                + " LEFT JOIN OUT_PAT O ON O.OUT_PAT_ID = P.OUT_PAT_ID LEFT JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID"
                + " WHERE P.PAT_IN_HOS_ID = @p0 AND C.CARD_STATUS = 0 ORDER BY C.OUT_CARD_ID = O.OUT_CARD_ID DESC, C.OUT_CARD_ID DESC", patInHosId);
        }

        public bool ExistsChangeRecordNoComplete(decimal patInHosId, int changeType)
        {
            // Returns true while at least one change record of this type is still incomplete
            // (FLAG_COMPLETE 0).
            return Count("SELECT COUNT(*) FROM PAT_CHANGE_RECORD WHERE PAT_IN_HOS_ID = @p0 AND CHANGE_TYPE = @p1 AND FLAG_COMPLETE = 0",
                patInHosId, changeType) > 0;
        }

        /// <summary>
        /// Converts the single value each COUNT(*) query returns to int. The boolean checks in this
        /// class then compare that value with 0.
        /// </summary>
        private int Count(string sql, params object[] args)
        {
            return Convert.ToInt32(Scalar(sql, args));
        }
    }
}
