/*
 * Works on REGISTER and on slot status in REGISTER_RESOURCE_POOL through counts, lists, single-row
 * reads into RegisterInfo, and updates. Counts and the valid-list query skip rows with
 * FLAG_INVALID set. Several updates test the current state in WHERE, so a repeated call changes
 * nothing and returns false. UpdateTimeDianUsed and UpdateTimeDianFree move slot status between 30
 * and 40.
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class RegisterDAL : AbstractDAL, IRegisterDAL
    {
        public RegisterDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// Returns the slot with its schedule's CYCLE_ID only when the slot belongs to that
        /// schedule; a mismatched pair gives an empty result.
        /// </summary>
        public DataSet GetTimeDianByTimeIdANDWatchId(string timeDianId, string watchScheduleUniqueId)
        {
            return Query("SELECT P.REGISTER_RESOURCE_POOL_ID, P.POOL_STATUS, P.SERIAL_NUMBER, P.TIME_DIAN, S.CYCLE_ID"
                + " FROM REGISTER_RESOURCE_POOL P JOIN OUT_WATCH_SCHEDULE_NEW S ON S.WATCH_SCHEDULE_UNIQUE_ID = P.WATCH_SCHEDULE_ID"
                + " WHERE P.REGISTER_RESOURCE_POOL_ID = @p0 AND P.WATCH_SCHEDULE_ID = @p1",
                timeDianId, watchScheduleUniqueId);
        }

        public int SelectDocRegisterCount(string docId, DateTime registerDate)
        {
            // Counts one doctor's valid registrations on the day of registerDate, ignoring the
            // time of day.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM REGISTER WHERE DOC_ID = @p0 AND date(REGISTER_TIME) = date(@p1) AND FLAG_INVALID = 0", docId, registerDate));
        }

        public int SelectRegisterCount(decimal outPatId, string docId, DateTime registerDate)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM REGISTER WHERE OUT_PAT_ID = @p0 AND DOC_ID = @p1 AND date(REGISTER_TIME) = date(@p2) AND FLAG_INVALID = 0",
                outPatId, docId, registerDate));
        }


        /// <summary>
        /// Has no date limit, so it counts the patient's valid registrations in the department
        /// across all time.
        /// </summary>
        public int SelectRegisterCountByDept(decimal outPatId, string deptId)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM REGISTER WHERE OUT_PAT_ID = @p0 AND DEPT_ID = @p1 AND FLAG_INVALID = 0", outPatId, deptId));
        }

        public DataSet SelectValidRegisterList(decimal outPatId, DateTime registerDate)
        {
            return Query("SELECT R.REGISTER_ID, C.REGISTER_CLASS_NAME AS REGISTER_TYPE_NAME, R.DEPT_ID, D.DEPT_NAME, R.REGISTER_TIME, R.AMOUNT FROM REGISTER R"
                + " LEFT JOIN REGISTER_CLASS C ON C.REGISTER_CLASS_ID = R.REGISTER_CLASS_ID LEFT JOIN DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID"
                + " WHERE R.OUT_PAT_ID = @p0 AND R.FLAG_INVALID = 0 AND date(R.REGISTER_TIME) = date(@p1) ORDER BY R.REGISTER_TIME", outPatId, registerDate);
        }

        public RegisterInfo SelectRegisterById(decimal registerId)
        {
            return First<RegisterInfo>(Query("SELECT * FROM REGISTER WHERE REGISTER_ID = @p0", registerId));
        }

        public RegisterInfo SelectRegister(decimal registerId)
        {
            return SelectRegisterById(registerId);
        }
    

        public RegisterInfo SelectRegisterbyInvoiceId(decimal invoiceId)
        {
            // When several registrations share the invoice, returns the one with the lowest
            // REGISTER_ID.
            return First<RegisterInfo>(Query("SELECT * FROM REGISTER WHERE INVOICE_ID = @p0 ORDER BY REGISTER_ID", invoiceId));
        }

        public bool UpdateRegisterInvalid(decimal registerId, string invalidCause)
        {
            // A second call returns false and keeps the first INVALID_CAUSE.
            return Execute("UPDATE REGISTER SET FLAG_INVALID = 1, INVALID_CAUSE = @p1 WHERE REGISTER_ID = @p0 AND FLAG_INVALID = 0", registerId, invalidCause) > 0;
        }

        public bool UpdateTimeDianFree(string timeDianId)
        {
            // Sets status 40 whatever the current status, which puts the slot back into
            // SelectDocTimeDianCanUse.
            return Execute("UPDATE REGISTER_RESOURCE_POOL SET POOL_STATUS = 40 WHERE REGISTER_RESOURCE_POOL_ID = @p0", timeDianId) > 0;
        }

        public object ExecSql(string sql, params object[] args)
        {
            return Scalar(sql, args);
        }

        public bool InsertRegister(RegisterInfo registerInfo)
        {
            // FLAG_FIRST comes from IsFirst as an extra column. Insert's result is stored in
            // RegisterId, so a non-positive value there marks failure.
            registerInfo.RegisterId = Insert("REGISTER", registerInfo, "FLAG_FIRST", registerInfo.IsFirst);
            return registerInfo.RegisterId > 0;
        }

        public bool UpdateRegisterIsWriteEmr(decimal registerId, decimal outPatId, int isWritedEmr, string docId)
        {
            // Both ids must match. A null docId keeps the stored EMR_DOC_ID through IFNULL.
            return Execute("UPDATE REGISTER SET IS_WRITED_EMR = @p2, EMR_DOC_ID = IFNULL(@p3, EMR_DOC_ID) WHERE REGISTER_ID = @p0 AND OUT_PAT_ID = @p1",
                registerId, outPatId, isWritedEmr, docId) > 0;
        }

        public int SelectVipRegisterCountByInvoiceDetailId(decimal invoiceDetailId, decimal outPatId)
        {
            // Counts the patient's valid registrations with a FLAG_VIP register class on the
            // invoice that holds this charge detail.
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM REGISTER R JOIN OUT_CHARGE_CURE D ON D.INVOICE_ID = R.INVOICE_ID"
                + " JOIN REGISTER_CLASS C ON C.REGISTER_CLASS_ID = R.REGISTER_CLASS_ID"
                + " WHERE D.INVOICE_DETAIL_ID = @p0 AND R.OUT_PAT_ID = @p1 AND R.FLAG_INVALID = 0 AND C.FLAG_VIP = 1", invoiceDetailId, outPatId));
        }

        public bool UpdateRegisterStatus(decimal registerId, int registerStatus)
        {
            // Only a registration at status 0 changes, so the first status written sticks.
            return Execute("UPDATE REGISTER SET REGISTER_STATUS = @p1 WHERE REGISTER_ID = @p0 AND REGISTER_STATUS = 0", registerId, registerStatus) > 0;
        }

        public bool UpdateRegisterForDiagnose(decimal registerId, bool isFirst, int registerClassId)
        {
            // Always writes FLAG_FIRST. registerClassId 0 or below keeps the current class.
            return Execute("UPDATE REGISTER SET FLAG_FIRST = @p1, REGISTER_CLASS_ID = CASE WHEN @p2 > 0 THEN @p2 ELSE REGISTER_CLASS_ID END WHERE REGISTER_ID = @p0",
                registerId, isFirst, registerClassId) > 0;
        }

        public bool UpdateRegisterCharge(decimal registerId, bool isCharge, decimal amount)
        {
            return Execute("UPDATE REGISTER SET FLAG_CHARGE = @p1, AMOUNT = @p2 WHERE REGISTER_ID = @p0", registerId, isCharge, amount) > 0;
        }

        public bool UpdateRegisterClearCharge(decimal outPatId)
        {
            // Clears the patient's valid, uncleared registrations unless they still have a valid
            // OUT_ORDER_CHARGE_TMP row. Returns true if any row changed.
            return Execute("UPDATE REGISTER SET FLAG_CLEAR_CHARGE = 1 WHERE OUT_PAT_ID = @p0 AND FLAG_INVALID = 0 AND FLAG_CLEAR_CHARGE = 0"
                + " AND NOT EXISTS (SELECT 1 FROM OUT_ORDER_CHARGE_TMP T WHERE T.REGISTER_ID = REGISTER.REGISTER_ID AND T.IS_INVALID = 0)", outPatId) > 0;
        }

        public DataSet SelectRegistRecordByOutPatId(decimal outPatId, string deptId, DateTime beginTime, DateTime endTime, string invalidFirst)
        {
            // Includes invalid rows. GET_AMOUNT falls back to AMOUNT when there is no
            // OUT_CHARGE_MAIN row. invalidFirst '1' sorts invalid rows first.
            return Query("SELECT R.*, D.DEPT_NAME, U.UESR_NAME, C.REGISTER_CLASS_NAME, ifnull(M.GET_AMOUNT, R.AMOUNT) AS GET_AMOUNT FROM REGISTER R"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID LEFT JOIN OUT_CHARGE_MAIN M ON M.INVOICE_ID = R.INVOICE_ID"
                + " LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = R.DOC_ID LEFT JOIN USERS U ON U.USER_ID = S.USER_ID LEFT JOIN REGISTER_CLASS C ON C.REGISTER_CLASS_ID = R.REGISTER_CLASS_ID"
                + " WHERE R.OUT_PAT_ID = @p0 AND (ifnull(@p1, '') = '' OR R.DEPT_ID = @p1) AND R.REGISTER_TIME BETWEEN @p2 AND @p3"
                + " ORDER BY CASE WHEN @p4 = '1' THEN R.FLAG_INVALID ELSE 0 END DESC, R.REGISTER_TIME", outPatId, deptId, beginTime, endTime, invalidFirst);
        }

        public bool UpdateTimeDianUsed(string timeDianId)
        {
            // Sets status 30 without checking the current status; UpdateTimeDianFree reverses it.
            return Execute("UPDATE REGISTER_RESOURCE_POOL SET POOL_STATUS = 30 WHERE REGISTER_RESOURCE_POOL_ID = @p0", timeDianId) > 0;
        }
    }
}
