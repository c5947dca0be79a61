/*
 * Handles appointments against the slot pool. It finds the earliest free slot in a department's
 * schedule, claims it by moving POOL_STATUS from 40 to 30, and records the appointment together
 * with the patient details given with it. SelectDocPaperNum shows every slot of a doctor's day
 * next to whatever appointment, registration and patient are tied to it. TakeTimeDian only changes
 * a slot still at 40, so when two callers claim the same slot only the first gets true.
 */
using System;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 预约（表 APPOINTMENT_PAT_INFO、APPOINTMENT_REGISTER，号源 REGISTER_RESOURCE_POOL）
    /// </summary>
    public class AppointmentDAL : AbstractDAL, IAppointmentDAL
    {
        public AppointmentDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public string SelectFreeTimeDianId(string deptId, DateTime workDate, string startTime, string endTime)
        {
            // Dates are compared through date(), so any time part of WORK_DATE is ignored.
            // TIME_DIAN is compared as text in a half-open range: start 08:00 and end 12:00
            // include 08:00 but not 12:00. Convert.ToString turns a missing row into an empty
            // string.
            return Convert.ToString(Scalar("SELECT P.REGISTER_RESOURCE_POOL_ID FROM REGISTER_RESOURCE_POOL P"
                + " JOIN OUT_WATCH_SCHEDULE_NEW W ON W.WATCH_SCHEDULE_UNIQUE_ID = P.WATCH_SCHEDULE_ID"
                + " WHERE W.DEPT_ID = @p0 AND date(W.WORK_DATE) = @p1 AND P.TIME_DIAN >= @p2 AND P.TIME_DIAN < @p3 AND P.POOL_STATUS = 40"
                + " ORDER BY P.TIME_DIAN LIMIT 1", deptId, workDate.ToString("yyyy-MM-dd"), startTime, endTime));
        }

        public bool SaveAppointmentPatInfo(string appointmentId, string idCardNo, string patName, string sex, string birthday, string address,
            string cardType, string cardNo, string phone, string tel)
        {
            // INSERT OR REPLACE overwrites a row that clashes on a unique key instead of failing.
            return Execute("INSERT OR REPLACE INTO APPOINTMENT_PAT_INFO (APPOINTMENT_ID, ID_CARD_NO, PAT_NAME, SEX, BIRTHDAY, ADDRESS, CARD_TYPE, CARD_NO, PHONE, TEL)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", appointmentId, idCardNo, patName, sex, birthday, address, cardType, cardNo, phone, tel) > 0;
        }

        public bool ExistsAppointmentRegister(string appointmentId)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM APPOINTMENT_REGISTER WHERE APPOINTMENT_ID = @p0", appointmentId)) > 0;
        }

        public bool TakeTimeDian(string timeDianId)
        {
            return Execute("UPDATE REGISTER_RESOURCE_POOL SET POOL_STATUS = 30 WHERE REGISTER_RESOURCE_POOL_ID = @p0 AND POOL_STATUS = 40", timeDianId) > 0;
        }

        public System.Data.DataSet SelectDocPaperNum(string docId, string workDate)
        {
            // The left joins keep slots nobody has taken. The registration's FLAG_INVALID test
            // sits in the join, so an invalid registration blanks its columns instead of dropping
            // the slot. OUT_PAT_ID prefers the registration's patient and falls back to the
            // appointment's.
            return Query("SELECT P.REGISTER_RESOURCE_POOL_ID, P.TIME_DIAN, P.SERIAL_NUMBER, P.POOL_STATUS, S.WATCH_SCHEDULE_UNIQUE_ID, S.DEPT_ID, S.REGISTER_CLASS_ID,"
                + " A.APPOINTMENT_ID, A.APPOINTMENT_STATUS, R.REGISTER_ID, ifnull(R.OUT_PAT_ID, A.OUT_PAT_ID) AS OUT_PAT_ID, O.PAT_NAME"
                + " FROM REGISTER_RESOURCE_POOL P JOIN OUT_WATCH_SCHEDULE_NEW S ON S.WATCH_SCHEDULE_UNIQUE_ID = P.WATCH_SCHEDULE_ID"
                + " LEFT JOIN APPOINTMENT_REGISTER A ON A.TIME_DIAN_ID = P.REGISTER_RESOURCE_POOL_ID"
                + " LEFT JOIN REGISTER R ON R.TIME_PONIT = P.REGISTER_RESOURCE_POOL_ID AND R.FLAG_INVALID = 0"
                + " LEFT JOIN OUT_PAT O ON O.OUT_PAT_ID = ifnull(R.OUT_PAT_ID, A.OUT_PAT_ID)"
                + " WHERE S.USER_SYS_ID = @p0 AND date(S.WORK_DATE) = date(@p1) ORDER BY time(P.TIME_DIAN), P.SERIAL_NUMBER", docId, workDate);
        }

        public bool UpdateAppointmentStatus(string appointmentId, int appointmentStatus)
        {
            return Execute("UPDATE APPOINTMENT_REGISTER SET APPOINTMENT_STATUS = @p1 WHERE APPOINTMENT_ID = @p0", appointmentId, appointmentStatus) > 0;
        }

        public bool InsertAppointmentRegister(string appointmentId, string idCardNo, string docId, DateTime appointmentDate, string startTime, string deptId,
            string appointmentSource, string timeDianId, decimal outPatId, int appointmentStatus, DateTime createTime)
        {
            return Execute("INSERT INTO APPOINTMENT_REGISTER (APPOINTMENT_ID, ID_CARD_NO, DOC_ID, APPOINTMENT_DATE, START_TIME, DEPT_ID, APPOINTMENT_SOURCE,"
                + " TIME_DIAN_ID, OUT_PAT_ID, APPOINTMENT_STATUS, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                appointmentId, idCardNo, docId, appointmentDate, startTime, deptId, appointmentSource, timeDianId, outPatId, appointmentStatus, createTime) > 0;
        }
    }
}
