/*
 * Reads and writes outpatient duty schedules in OUT_WATCH_SCHEDULE_NEW and the bookable slots in
 * REGISTER_RESOURCE_POOL that link to them through WATCH_SCHEDULE_ID, and answers registration
 * queries that join these to REGISTER, patients, staff and departments. Writes go through the base
 * Insert or Execute and report a positive result as success, while reads return DataSets from
 * Query, some holding two result sets. A slot can only be added for a schedule that exists, and
 * deleting a schedule by unique id removes its slots first. Many optional filters treat null or
 * empty as no filter through ifnull(@p, '') = '', and most date filters compare calendar days
 * through SQLite's date().
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    public class OutWatchScheduleDAL : AbstractDAL, IOutWatchScheduleDAL
    {
        public OutWatchScheduleDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// Success means the base Insert returned a positive value.
        /// </summary>
        public bool InsertWatchScheduleNew(OutWatchScheduleNew model)
        {
            return Insert("OUT_WATCH_SCHEDULE_NEW", model) > 0;
        }

        /// <summary>
        /// Removes one user's schedules whose work day lies in the range, both ends included, with
        /// time of day ignored, and returns the number of rows deleted. Unlike
        /// DeleteWatchScheduleByUniqueId, this touches only the schedule table.
        /// </summary>
        public int DeleteWatchScheduleNew(string userSysId, DateTime beginDate, DateTime endDate)
        {
            return Execute("DELETE FROM OUT_WATCH_SCHEDULE_NEW WHERE USER_SYS_ID = @p0 AND date(WORK_DATE) BETWEEN date(@p1) AND date(@p2)",
                userSysId, beginDate, endDate);
        }

        public bool UpdateWatchScheduleByUniqueId(OutWatchScheduleNew model)
        {
            return Execute("UPDATE OUT_WATCH_SCHEDULE_NEW SET USER_SYS_ID = @p0, DEPT_ID = @p1, REGISTER_CLASS_ID = @p2, REGISTRATION_LIMITS = @p3,"
                + " APPOINTMENT_LIMITS = @p4, ROOM_ID = @p5, WORK_DATE = @p6, DAY_OF_WEEK = @p7, WATCH_SCHEDULE_BEGIN_TIME = @p8,"
                + " WATCH_SCHEDULE_END_TIME = @p9 WHERE WATCH_SCHEDULE_UNIQUE_ID = @p10 AND @p10 <> ''",
                model.UserSysId, model.DeptId, model.RegisterClassId, model.RegistrationLimits, model.AppointmentLimits, model.RoomId,
                model.WorkDate, model.DayOfWeek, model.WatchScheduleBeginTime, model.WatchScheduleEndTime, model.WatchScheduleUniqueId) > 0;
        }

        public bool DeleteWatchScheduleByUniqueId(string uniqueId)
        {
            // Slots point at the schedule through WATCH_SCHEDULE_ID, so they are removed before
            // the schedule row. The count from this delete does not affect the return value.
            Execute("DELETE FROM REGISTER_RESOURCE_POOL WHERE WATCH_SCHEDULE_ID = @p0", uniqueId);
            return Execute("DELETE FROM OUT_WATCH_SCHEDULE_NEW WHERE WATCH_SCHEDULE_UNIQUE_ID = @p0 AND @p0 <> ''", uniqueId) > 0;
        }

        /// <summary>
        /// Adds to the stored limit rather than overwriting it, so a limit of 20 with number 5
        /// becomes 25. The number is applied as given, so a negative value lowers the limit.
        /// </summary>
        public bool AddRegistrationLimits(string uniqueId, int number)
        {
            return Execute("UPDATE OUT_WATCH_SCHEDULE_NEW SET REGISTRATION_LIMITS = REGISTRATION_LIMITS + @p1 WHERE WATCH_SCHEDULE_UNIQUE_ID = @p0 AND @p0 <> ''",
                uniqueId, number) > 0;
        }

        /// <summary>
        /// WHERE EXISTS writes the slot only when a schedule with this non-empty unique id exists;
        /// otherwise the method returns false. With INSERT OR REPLACE, a row that clashes on a
        /// primary or unique key is rewritten instead of failing.
        /// </summary>
        public bool InsertRegisterResourcePool(string poolId, string uniqueId, string timeDian, int poolStatus, int platformCode, int serialNumber)
        {
            return Execute("INSERT OR REPLACE INTO REGISTER_RESOURCE_POOL (REGISTER_RESOURCE_POOL_ID, WATCH_SCHEDULE_ID, TIME_DIAN, POOL_STATUS, PLAFORM_CODE, SERIAL_NUMBER)"
                + " SELECT @p0, @p1, @p2, @p3, @p4, @p5 WHERE EXISTS (SELECT 1 FROM OUT_WATCH_SCHEDULE_NEW WHERE WATCH_SCHEDULE_UNIQUE_ID = @p1 AND @p1 <> '')",
                poolId, uniqueId, timeDian, poolStatus, platformCode, serialNumber) > 0;
        }

        /// <summary>
        /// Changes the time, status and platform of one slot. Its schedule and SERIAL_NUMBER stay
        /// as they are.
        /// </summary>
        public bool UpdateRegisterResourcePool(string poolId, string timeDian, int poolStatus, int platformCode)
        {
            return Execute("UPDATE REGISTER_RESOURCE_POOL SET TIME_DIAN = @p1, POOL_STATUS = @p2, PLAFORM_CODE = @p3 WHERE REGISTER_RESOURCE_POOL_ID = @p0",
                poolId, timeDian, poolStatus, platformCode) > 0;
        }

        /// <summary>
        /// Lists valid registrations whose REGISTER_TIME day falls in the inclusive range.
        /// IsAddTimeDian is 1 when TIME_PONIT matches no slot row. hospitalId, hospitalName and
        /// platformCode are each skipped when null or empty. A set platformCode drops registrations
        /// that have no slot, because P.PLAFORM_CODE is then NULL.
        /// </summary>
        public DataSet SelectAllRegistration(string hospitalId, string hospitalName, string platformCode, string beginDate, string endDate)
        {
            return Query("SELECT R.HOSPITAL_ID, H.HOSPITAL_NAME, R.TIME_PONIT, R.REGISTER_TIME, CASE WHEN P.REGISTER_RESOURCE_POOL_ID IS NULL THEN 1 ELSE 0 END AS IsAddTimeDian,"
                + " P.TIME_DIAN, R.CREATE_TIME, R.DEPT_ID, D.DEPT_CODE, D.DEPT_NAME, R.DOC_ID, U.USER_CODE, U.UESR_NAME, R.OUT_PAT_ID, O.PAT_NAME AS OUT_PAT_NAME,"
                + " O.TELPHONE, O.PAT_IDCARD, O.SEX, X.SEX_NAME, R.REGISTER_CLASS_ID, R.AMOUNT, O.OUT_PAT_CODE, P.PLAFORM_CODE"
                + " FROM REGISTER R LEFT JOIN REGISTER_RESOURCE_POOL P ON P.REGISTER_RESOURCE_POOL_ID = R.TIME_PONIT"
                + " LEFT JOIN HOSPITALS H ON H.HOSPITAL_ID = R.HOSPITAL_ID LEFT JOIN DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID"
                + " LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = R.DOC_ID LEFT JOIN USERS U ON U.USER_ID = S.USER_ID"
                + " LEFT JOIN OUT_PAT O ON O.OUT_PAT_ID = R.OUT_PAT_ID LEFT JOIN SEX X ON X.SEX_ID = O.SEX"
                + " WHERE R.FLAG_INVALID = 0 AND date(R.REGISTER_TIME) BETWEEN date(@p3) AND date(@p4) AND (ifnull(@p0, '') = '' OR R.HOSPITAL_ID = @p0)"
                + " AND (ifnull(@p1, '') = '' OR H.HOSPITAL_NAME = @p1) AND (ifnull(@p2, '') = '' OR P.PLAFORM_CODE = @p2) ORDER BY R.REGISTER_TIME",
                hospitalId, hospitalName, platformCode, beginDate, endDate);
        }

        /// <summary>
        /// Returns today's valid appointment registrations, using the local date, for a patient
        /// found by ID card or by any card number in OUT_CARDS.
        /// </summary>
        public DataSet SelectOutPatPreRegister(string cardNoOrIdCard)
        {
            return Query("SELECT O.PAT_IDCARD AS IDNUMBER, R.DOC_ID, U.UESR_NAME, R.DEPT_ID, D.DEPT_NAME, R.TIME_PONIT AS TIME_DIAN_ID,"
                + " strftime('%Y-%m-%d %H:%M:%S', R.REGISTER_TIME) AS REGISTER_TIME2"
                + " FROM REGISTER R JOIN OUT_PAT O ON O.OUT_PAT_ID = R.OUT_PAT_ID LEFT JOIN DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID"
                + " LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = R.DOC_ID LEFT JOIN USERS U ON U.USER_ID = S.USER_ID"
                + " WHERE R.FLAG_INVALID = 0 AND R.FLAG_APPOINTMENT = '1' AND date(R.REGISTER_TIME) = date('now','localtime')"
                + " AND (O.PAT_IDCARD = @p0 OR EXISTS (SELECT 1 FROM OUT_CARDS C WHERE C.OUT_PAT_ID = R.OUT_PAT_ID AND C.OUT_CARD_NO = @p0))"
                + " ORDER BY R.REGISTER_TIME",
                cardNoOrIdCard);
        }

        /// <summary>
        /// Runs two SELECTs with the same card number and type. The first returns the card holder
        /// with account and dictionary names, and the second returns that patient's registrations
        /// in an inclusive datetime() window. In the second, IsPay is 1 when INVOICE_ID is above
        /// zero.
        /// </summary>
        public DataSet SelectOutPatAccuracyRegister(string outPatCode, string cardType, string hospitalId, string beginTime, string endTime)
        {
            return Query("SELECT O.OUT_PAT_ID, C.OUT_CARD_ID, C.OUT_CARD_NO, O.PAT_NAME AS OUT_PAT_NAME, O.SEX, X.SEX_NAME, O.BIRTHDATE, O.CHARGE_CLASS_ID,"
                + " CC.CHARGE_CLASS_NAME, O.PROFESSION_ID, PF.PROFESSION_NAME, O.ADDRESS_ID, AD.ADDRESS_NAME, O.COMPANY_ID, CO.COMPANY_NAME, O.POSTCODE,"
                + " O.TELPHONE, O.HOME_TEL, O.PAT_IDCARD, O.COUNTRY_ID, CN.COUNTRY_NAME, O.PROVINCE_ID, PR.PROVINCE_NAME, O.CITY_ID, CI.CITY_NAME,"
                + " O.TOWN_ID, TW.TOWN_NAME, O.NATIVE_PLACE_ID, NP.NATIVE_PLACE_NAME, O.NATION_ID, NA.NATION_NAME, A.PAT_ACCOUNT_ID, A.BALANCE,"
                + " A.BALANCE_BACK, C.CARD_STATUS, O.FLAG_INVALID, C.SIGN_BANK_CARD_CODE, O.PAT_TYPE_ID, A.CREDIT_LINE_REAL, O.MARRY, O.DISCOUNT_TIME"
                + " FROM OUT_CARDS C JOIN OUT_PAT O ON O.OUT_PAT_ID = C.OUT_PAT_ID LEFT JOIN PAT_ACCOUNT A ON A.PAT_ACCOUNT_ID = O.PAT_ACCOUNT_ID"
                + " LEFT JOIN SEX X ON X.SEX_ID = O.SEX LEFT JOIN CHARGE_CLASS CC ON CC.CHARGE_CLASS_ID = O.CHARGE_CLASS_ID"
                + " LEFT JOIN PROFESSION PF ON PF.PROFESSION_ID = O.PROFESSION_ID LEFT JOIN ADDRESS AD ON AD.ADDRESS_ID = O.ADDRESS_ID"
                + " LEFT JOIN COMPANY CO ON CO.COMPANY_ID = O.COMPANY_ID LEFT JOIN COUNTRY CN ON CN.COUNTRY_ID = O.COUNTRY_ID"
                + " LEFT JOIN PROVINCE PR ON PR.PROVINCE_ID = O.PROVINCE_ID LEFT JOIN CITY CI ON CI.CITY_ID = O.CITY_ID LEFT JOIN TOWN TW ON TW.TOWN_ID = O.TOWN_ID"
                + " LEFT JOIN NATIVE_PLACE NP ON NP.NATIVE_PLACE_ID = O.NATIVE_PLACE_ID LEFT JOIN NATION NA ON NA.NATION_ID = O.NATION_ID"
                + " WHERE C.OUT_CARD_NO = @p0 AND C.CARD_TYPE = @p1;"
                + " SELECT R.REGISTER_ID, R.REGISTER_TIME, R.DEPT_ID, R.DOC_ID, R.REGISTER_CLASS_ID, R.FLAG_FIRST, R.FLAG_INVALID, R.REGISTER_TYPE_ID,"
                + " R.HOSPITAL_ID, R.REGISTER_STATUS, R.REGISTER_SOURCE, R.CREATE_TIME, R.FLAG_CLEAR_CHARGE, R.CYCLE_ID, R.TIME_PONIT,"
                + " R.WATCH_SCHEDULE_UNIQUE_ID, CASE WHEN R.INVOICE_ID > 0 THEN 1 ELSE 0 END AS IsPay, R.AMOUNT, P.SERIAL_NUMBER"
                + " FROM REGISTER R JOIN OUT_CARDS C ON C.OUT_PAT_ID = R.OUT_PAT_ID LEFT JOIN REGISTER_RESOURCE_POOL P ON P.REGISTER_RESOURCE_POOL_ID = R.TIME_PONIT"
                + " WHERE C.OUT_CARD_NO = @p0 AND C.CARD_TYPE = @p1 AND (ifnull(@p2, '') = '' OR R.HOSPITAL_ID = @p2)"
                + " AND R.REGISTER_TIME BETWEEN datetime(@p3) AND datetime(@p4) ORDER BY R.REGISTER_TIME",
                outPatCode, cardType, hospitalId, beginTime, endTime);
        }

        public DataSet SelectDocTimeDianCanUse(string workDate, string docId, string beginTime, string endTime)
        {
            return Query("SELECT U.UESR_NAME, S.USER_SYS_ID, D.DEPT_NAME, S.DEPT_ID, S.CYCLE_ID, S.REGISTRATION_LIMITS, P.TIME_DIAN,"
                + " P.REGISTER_RESOURCE_POOL_ID, S.WATCH_SCHEDULE_UNIQUE_ID, P.SERIAL_NUMBER"
                + " FROM REGISTER_RESOURCE_POOL P JOIN OUT_WATCH_SCHEDULE_NEW S ON S.WATCH_SCHEDULE_UNIQUE_ID = P.WATCH_SCHEDULE_ID"
                + " LEFT JOIN USERS_SYS US ON US.USER_SYS_ID = S.USER_SYS_ID LEFT JOIN USERS U ON U.USER_ID = US.USER_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID"
                + " WHERE S.USER_SYS_ID = @p1 AND date(S.WORK_DATE) = date(@p0) AND P.POOL_STATUS = 40"
                + " AND time(P.TIME_DIAN) BETWEEN time(@p2) AND time(@p3) ORDER BY time(P.TIME_DIAN)",
                workDate, docId, beginTime, endTime);
        }

        /// <summary>
        /// docIds is a comma list without spaces, and the commas added on both sides make LIKE
        /// match whole ids only. "3,12" becomes ",3,12,", which matches '%,12,%' but not '%,1,%'.
        /// Per doctor, the result sums that day's REGISTRATION_LIMITS and counts that day's valid
        /// registrations.
        /// </summary>
        public DataSet SelectRegisterInfoByDocId(string docIds, string visitDate)
        {
            return Query("SELECT S.USER_SYS_ID AS DOC_ID, SUM(S.REGISTRATION_LIMITS) AS ALL_RESISTER_NUM,"
                + " (SELECT COUNT(*) FROM REGISTER R WHERE R.DOC_ID = S.USER_SYS_ID AND date(R.REGISTER_TIME) = date(@p1) AND R.FLAG_INVALID = 0) AS HAVE_RESISTER_NUM"
                + " FROM OUT_WATCH_SCHEDULE_NEW S WHERE date(S.WORK_DATE) = date(@p1) AND (',' || @p0 || ',') LIKE ('%,' || S.USER_SYS_ID || ',%')"
                + " GROUP BY S.USER_SYS_ID ORDER BY S.USER_SYS_ID",
                docIds, visitDate);
        }

        /// <summary>
        /// Lists each doctor once per hospital and department if they have a schedule today or
        /// later. Inner joins drop schedules that lack user rows.
        /// </summary>
        public DataSet SelectMZDocInfo(string hospitalId, string deptClassId, string deptId)
        {
            return Query("SELECT DISTINCT S.HOSPITAL_ID, S.USER_SYS_ID, U.UESR_NAME, U.USER_CODE, S.DEPT_ID, D.DEPT_CODE, U.INPUT_CODE,"
                + " U.FULL_CODE, U.USER_INTRODUCTION, U.USER_TEL_PHONE AS TELPHONE, R.ROLE_NAME, T.POST_TITLE_NAME"
                + " FROM OUT_WATCH_SCHEDULE_NEW S JOIN USERS_SYS US ON US.USER_SYS_ID = S.USER_SYS_ID JOIN USERS U ON U.USER_ID = US.USER_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID LEFT JOIN ROLE R ON R.ROLE_ID = US.ROLE_ID LEFT JOIN POST_TITLE T ON T.POST_TITLE_ID = U.POST_TITLE_ID"
                + " WHERE date(S.WORK_DATE) >= date('now','localtime') AND (ifnull(@p0, '') = '' OR S.HOSPITAL_ID = @p0)"
                + " AND (ifnull(@p1, '') = '' OR D.DEPT_CLASS_ID = @p1) AND (ifnull(@p2, '') = '' OR S.DEPT_ID = @p2) ORDER BY S.DEPT_ID, S.USER_SYS_ID",
                hospitalId, deptClassId, deptId);
        }

        /// <summary>
        /// Returns departments with FLAG_REGISTER = 1. deptClassIds uses the comma-wrapped LIKE
        /// match, and inputCode is a prefix match, so "ab" finds codes starting with ab.
        /// </summary>
        public DataSet SelectRegisterDept(string hospitalId, string deptClassIds, string inputCode)
        {
            return Query("SELECT HOSPITAL_ID, DEPT_ID, DEPT_CODE, DEPT_NAME, INPUT_CODE, FULL_CODE, DEPT_ALIAS, DEPT_MEMO, DEPT_TELEPHONE, FLAG_INVALID, DEPT_CLASS_ID"
                + " FROM DEPARTMENT WHERE FLAG_REGISTER = 1 AND (ifnull(@p0, '') = '' OR HOSPITAL_ID = @p0)"
                + " AND (ifnull(@p1, '') = '' OR (',' || @p1 || ',') LIKE ('%,' || DEPT_CLASS_ID || ',%')) AND (ifnull(@p2, '') = '' OR INPUT_CODE LIKE @p2 || '%')"
                + " ORDER BY DEPT_CODE",
                hospitalId, deptClassIds, inputCode);
        }

        /// <summary>
        /// Returns two result sets: hospitals filtered by hospitalId, then all valid register
        /// classes by ORDER_NO, which hospitalId does not affect.
        /// </summary>
        public DataSet SelectHospitalAndRegisterClass(string hospitalId)
        {
            return Query("SELECT HOSPITAL_ID, INPUT_CODE FROM HOSPITALS WHERE ifnull(@p0, '') = '' OR HOSPITAL_ID = @p0 ORDER BY HOSPITAL_ID;"
                + " SELECT REGISTER_CLASS_ID, REGISTER_CLASS_NAME, PRICE_FIRST, PRICE_SECOND, ORDER_NO FROM REGISTER_CLASS WHERE FLAG_INVALID = 0 ORDER BY ORDER_NO",
                hospitalId);
        }

        /// <summary>
        /// Returns today's schedules for a required hospital and department. A NULL or empty begin
        /// or end time falls back to 00:00 or 23:59:59, so a schedule without times covers the
        /// whole day.
        /// </summary>
        public DataSet SelectOnWatchRegDoc(string hospitalId, string deptId)
        {
            return Query("SELECT S.USER_SYS_ID, U.UESR_NAME, U.POST_TITLE_ID, T.POST_TITLE_NAME, S.REGISTER_CLASS_ID, C.REGISTER_CLASS_NAME, S.CYCLE_ID,"
                + " datetime(date(S.WORK_DATE) || ' ' || ifnull(nullif(S.WATCH_SCHEDULE_BEGIN_TIME, ''), '00:00')) AS CYCLE_START,"
                + " datetime(date(S.WORK_DATE) || ' ' || ifnull(nullif(S.WATCH_SCHEDULE_END_TIME, ''), '23:59:59')) AS CYCLE_END"
                + " FROM OUT_WATCH_SCHEDULE_NEW S JOIN USERS_SYS US ON US.USER_SYS_ID = S.USER_SYS_ID JOIN USERS U ON U.USER_ID = US.USER_ID"
                + " LEFT JOIN POST_TITLE T ON T.POST_TITLE_ID = U.POST_TITLE_ID LEFT JOIN REGISTER_CLASS C ON C.REGISTER_CLASS_ID = S.REGISTER_CLASS_ID"
                + " WHERE S.HOSPITAL_ID = @p0 AND S.DEPT_ID = @p1 AND date(S.WORK_DATE) = date('now','localtime') ORDER BY S.CYCLE_ID, S.USER_SYS_ID", hospitalId, deptId);
        }

        /// <summary>
        /// Returns each valid department once per scheduled work day in the inclusive range.
        /// </summary>
        public DataSet SelectWorkDeptsByDate(string hospitalId, DateTime beginDate, DateTime endDate)
        {
            return Query("SELECT DISTINCT D.DEPT_ID, D.DEPT_CODE, D.DEPT_NAME, D.PARENT_DEPT_ID, D.DEPT_CLASS_ID, date(S.WORK_DATE) AS WORK_DATE"
                + " FROM OUT_WATCH_SCHEDULE_NEW S JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID"
                + " WHERE S.HOSPITAL_ID = @p0 AND D.FLAG_INVALID = 0 AND date(S.WORK_DATE) BETWEEN date(@p1) AND date(@p2) ORDER BY WORK_DATE, D.DEPT_CODE",
                hospitalId, beginDate, endDate);
        }

        /// <summary>
        /// Compares registerTime's HH:MM as text with the schedule times, which works for
        /// zero-padded values: 09:05 lies between 08:00 and 12:00. If strftime cannot read the
        /// value, it yields NULL and no row matches.
        /// </summary>
        public DataSet SelectCycleByTime(DateTime registerTime)
        {
            return Query("SELECT DISTINCT CYCLE_ID FROM OUT_WATCH_SCHEDULE_NEW WHERE date(WORK_DATE) = date(@p0)"
                + " AND strftime('%H:%M', @p0) BETWEEN WATCH_SCHEDULE_BEGIN_TIME AND WATCH_SCHEDULE_END_TIME ORDER BY CYCLE_ID", registerTime);
        }

        public DataSet SelectWorkDocSchedule(string hospitalId, string deptId, string docId, string workDate)
        {
            return Query("SELECT S.WATCH_SCHEDULE_ID, date(S.WORK_DATE) AS WORK_DATE, S.DEPT_ID, D.DEPT_NAME, S.USER_SYS_ID, U.UESR_NAME,"
                + " U.USER_LEVEL AS USER_LEVEL_ID, L.LEVEL_NAME AS USER_LEVEL, U.POST_TITLE_ID, T.POST_TITLE_NAME, S.REGISTER_CLASS_ID, C.REGISTER_CLASS_NAME, S.CYCLE_ID,"
                + " datetime(date(S.WORK_DATE) || ' ' || ifnull(nullif(S.WATCH_SCHEDULE_BEGIN_TIME, ''), '00:00')) AS CYCLE_START,"
                + " datetime(date(S.WORK_DATE) || ' ' || ifnull(nullif(S.WATCH_SCHEDULE_END_TIME, ''), '23:59:59')) AS CYCLE_END"
                + " FROM OUT_WATCH_SCHEDULE_NEW S JOIN USERS_SYS US ON US.USER_SYS_ID = S.USER_SYS_ID JOIN USERS U ON U.USER_ID = US.USER_ID"
                + " LEFT JOIN DEPARTMENT D ON D.DEPT_ID = S.DEPT_ID LEFT JOIN USER_LEVEL_DICT L ON L.USER_LEVEL = U.USER_LEVEL"
                + " LEFT JOIN POST_TITLE T ON T.POST_TITLE_ID = U.POST_TITLE_ID LEFT JOIN REGISTER_CLASS C ON C.REGISTER_CLASS_ID = S.REGISTER_CLASS_ID"
                + " WHERE S.HOSPITAL_ID = @p0 AND (@p1 = '' OR S.DEPT_ID = @p1) AND (@p2 = '' OR S.USER_SYS_ID = @p2)"
                + " AND (@p3 = '' AND date(S.WORK_DATE) >= date('now','localtime') OR date(S.WORK_DATE) = date(@p3))"
                + " ORDER BY WORK_DATE, CYCLE_START, S.DEPT_ID, S.USER_SYS_ID", hospitalId, deptId ?? "", docId ?? "", workDate ?? "");
        }
    }
}
