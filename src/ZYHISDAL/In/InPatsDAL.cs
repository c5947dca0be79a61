/*
 * Reads and writes inpatient data (the patient, each admission, its discharge copy and its
 * extended row) by building SQL text and passing it with positional arguments to the Query,
 * Scalar, Execute, Insert, Update and First helpers inherited from AbstractDAL. Two SQL constants
 * are shared: one for single admission records with the charge class prepay flag, and one for the
 * wide patient information row, whose extra columns are spliced in through a format placeholder.
 * Where several admissions match, the query sorts by descending PAT_IN_HOS_ID, so the first row is
 * the most recent. Empty scalar results become fixed values such as -1, 0, "" or null, as each
 * method notes.
 */
using System;
using System.Data;
using System.Linq;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 住院患者（表 IN_PATS、PAT_IN_HOSPITAL、PAT_OUT_HOSPITAL、PAT_IN_HOS_EXTENDED）
    /// </summary>
    public class InPatsDAL : AbstractDAL, IInPatsDAL
    {
        /// <summary>
        /// 入院记录，带本次入院费别可否交押金（FLAG_CAN_PREPAY）
        /// </summary>
        private const string PatInHospitalSql = "SELECT P.*, ifnull(C.FLAG_CAN_PREPAY, 1) AS FLAG_CAN_PREPAY FROM PAT_IN_HOSPITAL P"
            + " LEFT JOIN CHARGE_CLASS C ON C.CHARGE_CLASS_ID = P.CHARGE_CLASS_ID";

        /// <summary>
        /// 住院患者信息的列（P 入院记录、I 住院患者、O 门诊患者）
        /// </summary>
        private const string PatInfoSql = "SELECT P.PAT_IN_HOS_ID, P.PAT_IN_HOS_CODE, P.IN_PAT_ID, I.IN_PAT_NAME, I.INPUT_CODE, I.TELPHONE, I.PAT_IDCARD,"
            + " I.SEX, S.SEX_NAME, I.BIRTHDATE, P.PAT_AGE, I.ADDRESS_ID, A.ADDRESS_NAME, P.OUT_PAT_ID, O.OUT_PAT_CODE, P.HOSPITAL_ID, H.HOSPITAL_NAME,"
            + " P.PAT_WARD_ID, W.WARD_NAME, P.BED_ID, B.BED_NO, B.ROOM_NO, B.BED_ORDER_NO, P.PAT_CLINIC_ID, D.DEPT_CODE, D.DEPT_NAME,"
            + " P.CHARGE_CLASS_ID, C.CHARGE_CLASS_NAME, P.PAT_MAIN_DIAGNOSE_ID, G.DIAGNOSIS_CODE, G.DIAGNOSIS_NAME AS MAIN_DIAG_NAME, P.PAT_IN_TIME,"
            + " P.PAT_IN_STATUS, P.PAT_IN_BED_STATUS, P.PAT_AGAIN_IN_TIMES, IFNULL(P.CLINICAL_PATHWAY_STATUS, 0) AS CLINICAL_PATHWAY_STATUS, P.CREATE_TIME,"
            + " P.TOTAL_PREPAY, P.TOTAL_COSTS, P.TOTAL_PREPAY - P.TOTAL_COSTS AS PREPAY_LEFT, N.NATION_NAME, P.PAT_STATUS, E.PAT_LEAVE_ORDER_LEAVE_TIME{0}"
            + " FROM PAT_IN_HOSPITAL P LEFT JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID LEFT JOIN OUT_PAT O ON O.OUT_PAT_ID = P.OUT_PAT_ID"
            + " LEFT JOIN PAT_IN_HOS_EXTENDED E ON E.PAT_IN_HOS_ID = P.PAT_IN_HOS_ID"
            + " LEFT JOIN SEX S ON S.SEX_ID = I.SEX LEFT JOIN ADDRESS A ON A.ADDRESS_ID = I.ADDRESS_ID LEFT JOIN HOSPITALS H ON H.HOSPITAL_ID = P.HOSPITAL_ID"
            + " LEFT JOIN WARD W ON W.WARD_ID = P.PAT_WARD_ID LEFT JOIN BED B ON B.BED_ID = P.BED_ID LEFT JOIN DEPARTMENT D ON D.DEPT_ID = P.PAT_CLINIC_ID"
            + " LEFT JOIN CHARGE_CLASS C ON C.CHARGE_CLASS_ID = P.CHARGE_CLASS_ID LEFT JOIN DIAGNOSIS G ON G.DIAGNOSIS_ID = P.PAT_MAIN_DIAGNOSE_ID"
            + " LEFT JOIN NATION N ON N.NATION_ID = I.NATION_ID";

        public InPatsDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        /// <summary>
        /// The correlated subquery takes CHARGE_CLASS_ID from the patient's highest PAT_IN_HOS_ID;
        /// a patient with no admission gets a null charge class.
        /// </summary>
        public InPats SelectInPats(decimal inPatId)
        {
            //费别取本次住院的在院记录
            return First<InPats>(Query("SELECT I.*, (SELECT P.CHARGE_CLASS_ID FROM PAT_IN_HOSPITAL P WHERE P.IN_PAT_ID = I.IN_PAT_ID"
                + " ORDER BY P.PAT_IN_HOS_ID DESC LIMIT 1) AS CHARGE_CLASS_ID FROM IN_PATS I WHERE I.IN_PAT_ID = @p0", inPatId));
        }

        public bool UpdateInPats(InPats inPats)
        {
            return Update("IN_PATS", inPats, "IN_PAT_ID");
        }

        /// <summary>
        /// One code can belong to several admission rows, and the descending sort makes First
        /// return the latest of them.
        /// </summary>
        public PatInHospital SelectPatInHospitalByCode(string patInHosCode)
        {
            return First<PatInHospital>(Query("SELECT * FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_CODE = @p0 ORDER BY PAT_IN_HOS_ID DESC", patInHosCode));
        }

        /// <summary>
        /// The discharge copy is read into the same PatInHospital model as an admission, so both
        /// tables share one shape.
        /// </summary>
        public PatInHospital SelectPatOutHospital(decimal patInHosId)
        {
            return First<PatInHospital>(Query("SELECT * FROM PAT_OUT_HOSPITAL WHERE PAT_IN_HOS_ID = @p0", patInHosId));
        }

        public bool UpdatePatInHospital(PatInHospital patInHospital)
        {
            return Update("PAT_IN_HOSPITAL", patInHospital, "PAT_IN_HOS_ID");
        }

        /// <summary>
        /// Only the PAT_OUT_HOSPITAL copy changes here; the PAT_IN_HOSPITAL row with the same ID is
        /// left as it is, so keeping both in step takes both update calls.
        /// </summary>
        public bool UpdatePatOutHospital(PatInHospital patInHospital)
        {
            return Update("PAT_OUT_HOSPITAL", patInHospital, "PAT_IN_HOS_ID");
        }

        public DataSet SelectPatInfo(string patInHosCode, string hospitalId, string isShowSingleDisease, string isPatTypeIdFromOutPats, decimal patInHosId)
        {
            // With isPatTypeIdFromOutPats "1" and isShowSingleDisease "1", this gives ",
            // O.PAT_TYPE_ID, P.SINGLE_DISEASE_NAME", which is appended after
            // PAT_LEAVE_ORDER_LEAVE_TIME. Any other value, null included, picks P.PAT_TYPE_ID and
            // adds no single disease column.
            string columns = (isPatTypeIdFromOutPats == "1" ? ", O.PAT_TYPE_ID" : ", P.PAT_TYPE_ID")
                + (isShowSingleDisease == "1" ? ", P.SINGLE_DISEASE_NAME" : "");
            // The code filter is always applied. The hospital and admission ID filters are added
            // only when those values are given.
            string sql = string.Format(PatInfoSql, columns) + " WHERE P.PAT_IN_HOS_CODE = @p0";
            if (!string.IsNullOrEmpty(hospitalId))
            {
                sql += " AND P.HOSPITAL_ID = @p1";
            }
            if (patInHosId > 0)
            {
                sql += " AND P.PAT_IN_HOS_ID = @p2";
            }
            // All three values are passed every time, so each placeholder keeps its position
            // whether or not the optional clauses were appended.
            return Query(sql + " ORDER BY P.PAT_IN_HOS_ID DESC", patInHosCode, hospitalId, patInHosId);
        }

        public string SelectInPatHospitalCodeByOutPatId(decimal outPatId, string hospitalId)
        {
            string sql = "SELECT PAT_IN_HOS_CODE FROM PAT_IN_HOSPITAL WHERE OUT_PAT_ID = @p0";
            if (!string.IsNullOrEmpty(hospitalId))
            {
                sql += " AND HOSPITAL_ID = @p1";
            }
            // When nothing matches, Convert.ToString turns the null or DBNull result into "",
            // which is the documented empty result.
            return Convert.ToString(Scalar(sql + " ORDER BY PAT_IN_HOS_ID DESC LIMIT 1", outPatId, hospitalId));
        }

        public bool UpdatePatInHosExtendedDaySurgery(string patInHosIds, int flagDaySurgery)
        {
            // Each part is trimmed and parsed. A blank or non-numeric part, as in "12,,15", throws
            // FormatException before any row is updated.
            decimal[] ids = patInHosIds.Split(',').Select(id => Convert.ToDecimal(id.Trim())).ToArray();
            int count = Execute("UPDATE PAT_IN_HOS_EXTENDED SET FLAG_DAY_SURGERY = @p0 WHERE PAT_IN_HOS_ID IN (" + string.Join(",", ids) + ")", flagDaySurgery);
            // The result is true only when every distinct ID has an extended row. For "12, 15,12"
            // the IDs are 12, 15 and 12, giving two distinct IDs, so two updated rows return true.
            // If one row is missing, the count is 1 and the result is false, although the other
            // row has still been changed.
            return count == ids.Distinct().Count();
        }

        public DataSet SelectInPatInfoByPatInHosId(decimal patInHosId, int patInStatus)
        {
            // The two filters are combined, so an admission that is not in the given status
            // returns no rows.
            return Query(string.Format(PatInfoSql, "") + " WHERE P.PAT_IN_HOS_ID = @p0 AND P.PAT_IN_STATUS = @p1", patInHosId, patInStatus);
        }

        public DataSet SelectInPatInfoByPatInHosCodes(string quotedPatInHosCodes, int patInStatus)
        {
            // The text is placed inside IN (...) as given, so the caller supplies the quotes and
            // commas, for example "'Z001','Z002'". Rows come back with the oldest admission first.
            return Query(string.Format(PatInfoSql, "") + " WHERE P.PAT_IN_HOS_CODE IN (" + quotedPatInHosCodes + ") AND P.PAT_IN_STATUS = @p0"
                + " ORDER BY P.PAT_IN_HOS_ID", patInStatus);
        }

        public DataSet SelectOutHosCardNoOrInfoForInPatId(decimal inPatId)
        {
            // The subquery picks the patient's newest card with CARD_STATUS 0. The inner join with
            // PAT_OUT_HOSPITAL means a patient who has never been discharged yields no row, and
            // the latest discharge is chosen by PAT_IN_TIME.
            return Query("SELECT (SELECT C.OUT_CARD_NO FROM OUT_CARDS C WHERE C.OUT_PAT_ID = I.OUT_PAT_ID AND C.CARD_STATUS = 0 ORDER BY C.OUT_CARD_ID DESC LIMIT 1) AS OUT_CARD_NO,"
                + " I.IN_PAT_NAME, O.PAT_LEAVE_DIAGNOSE_ID FROM IN_PATS I JOIN PAT_OUT_HOSPITAL O ON O.IN_PAT_ID = I.IN_PAT_ID"
                + " WHERE I.IN_PAT_ID = @p0 ORDER BY O.PAT_IN_TIME DESC LIMIT 1", inPatId);
        }

        public PatInHospital SelectPatInHospital(decimal patInHosId)
        {
            // FLAG_CAN_PREPAY falls back to 1 when the admission has no matching charge class.
            return First<PatInHospital>(Query(PatInHospitalSql + " WHERE P.PAT_IN_HOS_ID = @p0", patInHosId));
        }

        public DataSet SelectTopInPatInfoByOutPatId(decimal outPatId)
        {
            // The result stays a DataSet, holding zero rows or one.
            return Query("SELECT * FROM PAT_IN_HOSPITAL WHERE OUT_PAT_ID = @p0 ORDER BY PAT_IN_HOS_ID DESC LIMIT 1", outPatId);
        }
    

        public string SelectInPatNameByHosId(decimal patInHosId)
        {
            // An unknown admission gives "".
            return Convert.ToString(Scalar("SELECT I.IN_PAT_NAME FROM PAT_IN_HOSPITAL P JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID WHERE P.PAT_IN_HOS_ID = @p0",
                patInHosId));
        }

        public PatInHosExtended SelectPatInHosExtended(decimal patInHosId)
        {
            return First<PatInHosExtended>(Query("SELECT * FROM PAT_IN_HOS_EXTENDED WHERE PAT_IN_HOS_ID = @p0", patInHosId));
        }

        public bool UpdatePatCondition(decimal patInHosId, int patCondition)
        {
            // The bare insert lets an admission with no extended row still receive the condition.
            // When it hits a constraint, such as a row that already exists, it is skipped.
            Execute("INSERT OR IGNORE INTO PAT_IN_HOS_EXTENDED (PAT_IN_HOS_ID) VALUES (@p0)", patInHosId);
            return Execute("UPDATE PAT_IN_HOS_EXTENDED SET PAT_CONDITION = @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, patCondition) > 0;
        }

        public bool AddPatInHospitalLog(PatInHospital patInHospital, int logType)
        {
            // The operator is null when no HisDataObj context was set. LOG_TIME comes from the
            // database's local clock, not from the caller.
            return Execute("INSERT INTO PAT_IN_HOSPITAL_LOG (PAT_IN_HOS_ID, LOG_TYPE, PAT_MAIN_DIAGNOSE_ID, OPERATOR_ID, LOG_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, datetime('now','localtime'))", patInHospital.PatInHosId, logType, patInHospital.PatMainDiagnoseId,
                HisDataObj == null ? null : HisDataObj.UserSysId) > 0;
        }

        public DataSet SelectInPatsBabyDs(decimal patInHosId, string babyStatus)
        {
            return Query("SELECT * FROM PAT_IN_BABY WHERE PAT_IN_HOS_ID = @p0 AND BABY_STATUS = @p1 ORDER BY BABY_ID", patInHosId, babyStatus);
        }

        public bool UpdateSingleDiseaseName(decimal patInHosId)
        {
            // The subquery reads the row's own PAT_MAIN_DIAGNOSE_ID. When no diagnosis matches,
            // the name becomes NULL, yet the call still returns true because the admission row was
            // updated.
            return Execute("UPDATE PAT_IN_HOSPITAL SET SINGLE_DISEASE_NAME = (SELECT G.DIAGNOSIS_NAME FROM DIAGNOSIS G WHERE G.DIAGNOSIS_ID = PAT_MAIN_DIAGNOSE_ID)"
                + " WHERE PAT_IN_HOS_ID = @p0", patInHosId) > 0;
        }

        public InPats SelectInPatsByOutPatId(decimal outPatId)
        {
            // The highest IN_PAT_ID is taken as the latest inpatient record for that outpatient.
            return First<InPats>(Query("SELECT * FROM IN_PATS WHERE OUT_PAT_ID = @p0 ORDER BY IN_PAT_ID DESC", outPatId));
        }

        public DataSet SelectInPatInfoById(decimal patInHosId)
        {
            // Unlike SelectInPatInfoByPatInHosId, this applies no PAT_IN_STATUS filter.
            return Query(string.Format(PatInfoSql, "") + " WHERE P.PAT_IN_HOS_ID = @p0", patInHosId);
        }

        public int SelectPatInBedStatus(decimal patInHosId)
        {
            object status = Scalar("SELECT IFNULL(PAT_IN_BED_STATUS, 0) FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = @p0", patInHosId);
            // A missing admission comes back as null here and maps to -1. A stored NULL status has
            // already become 0 through IFNULL.
            return status == null ? -1 : Convert.ToInt32(status);
        }

        public bool UpdatePatInHosClinic(decimal patInHosId, string patClinicId, string patInChargeDocId)
        {
            return Execute("UPDATE PAT_IN_HOSPITAL SET PAT_CLINIC_ID = @p1, PAT_IN_CHARGE_DOC_ID = @p2 WHERE PAT_IN_HOS_ID = @p0",
                patInHosId, patClinicId, patInChargeDocId) > 0;
        }

        public bool UpdatePatInHosExtendedForSetBed(decimal patInHosId, int flageShelve, int nursingClass)
        {
            // Unlike UpdatePatCondition, this creates no extended row, so an admission without one
            // returns false.
            return Execute("UPDATE PAT_IN_HOS_EXTENDED SET FLAGE_SHELVE = @p1, NURSING_CLASS = @p2 WHERE PAT_IN_HOS_ID = @p0",
                patInHosId, flageShelve, nursingClass) > 0;
        }

        public DateTime? SelectSetBedTime(decimal patInHosId)
        {
            object time = Scalar("SELECT SET_BED_TIME FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = @p0", patInHosId);
            // Both null (no admission) and DBNull (bed never set) give null.
            return time == null || time == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(time);
        }

        public bool UpdateSetBedTime(decimal patInHosId, DateTime setBedTime)
        {
            return Execute("UPDATE PAT_IN_HOSPITAL SET SET_BED_TIME = @p1 WHERE PAT_IN_HOS_ID = @p0", patInHosId, setBedTime) > 0;
        }

        public DataSet SelectPatInInfoViewByPatInHosId(string patInHosId)
        {
            // The inner join drops the admission when its IN_PATS row is missing, while the sex
            // join is LEFT, so an unknown sex only leaves SEX_NAME empty.
            return Query("SELECT P.*, I.IN_PAT_NAME, S.SEX_NAME FROM PAT_IN_HOSPITAL P JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID"
                + " LEFT JOIN SEX S ON S.SEX_ID = I.SEX WHERE P.PAT_IN_HOS_ID = @p0", patInHosId);
        }

        public decimal SelectPatInTimes(decimal inPatId, int timeType, DateTime from, DateTime to)
        {
            string column = timeType == 1 ? "PAT_IN_TIME" : "CREATE_TIME";
            // BETWEEN includes both ends. The column comes only from the two fixed names above, so
            // any timeType other than 1 counts by CREATE_TIME.
            return Convert.ToDecimal(Scalar("SELECT COUNT(*) FROM PAT_IN_HOSPITAL WHERE IN_PAT_ID = @p0 AND " + column + " BETWEEN @p1 AND @p2", inPatId, from, to));
        }

        public int SelectInHospitalCount(decimal inPatId)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAT_IN_HOSPITAL WHERE IN_PAT_ID = @p0 AND PAT_IN_STATUS = 1", inPatId));
        }

        public int SelectOutHospitalCount(decimal inPatId)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAT_OUT_HOSPITAL WHERE IN_PAT_ID = @p0", inPatId));
        }

        public int SelectOutHospitalCountByCode(string patInHosCode)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAT_OUT_HOSPITAL WHERE PAT_IN_HOS_CODE = @p0", patInHosCode));
        }

        public int SelectPatInHospitalCountByCode(string patInHosCode)
        {
            return Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_CODE = @p0", patInHosCode));
        }

        public int SelectInPatChangeLogTreatTimes(decimal inPatId)
        {
            // MAX over no rows is NULL, which IFNULL turns into 0.
            return Convert.ToInt32(Scalar("SELECT IFNULL(MAX(TREAT_TIMES), 0) FROM IN_PATS_CHANGE_LOG WHERE IN_PAT_ID = @p0", inPatId));
        }

        public bool InsertInPatChangeLog(decimal inPatId, int treatTimes, string operatorId, DateTime changeTime)
        {
            return Execute("INSERT INTO IN_PATS_CHANGE_LOG (IN_PAT_ID, TREAT_TIMES, OPERATOR_ID, CHANGE_TIME) VALUES (@p0, @p1, @p2, @p3)",
                inPatId, treatTimes, operatorId, changeTime) > 0;
        }

        public bool InsertInPats(InPats inPats)
        {
            return Insert("IN_PATS", inPats) > 0;
        }

        public bool InsertPatInHospital(PatInHospital patInHospital, decimal outPatId)
        {
            return Insert("PAT_IN_HOSPITAL", patInHospital, "OUT_PAT_ID", outPatId) > 0;
        }

        public bool InsertPatInHosExtended(PatInHosExtended patInHosExtended)
        {
            return Insert("PAT_IN_HOS_EXTENDED", patInHosExtended) > 0;
        }

        public decimal SelectPrepayLimit(string wardId, int chargeClassId)
        {
            // Each wildcard column adds 1 to the sort key. For ward W1 and class 3, row (W1, 3)
            // scores 0, (W1, -1) and ('', 3) score 1, and ('', -1) scores 2, so the most specific
            // row comes first.
            object limit = Scalar("SELECT PREPAY_LIMIT FROM PREPAY_LIMIT WHERE (WARD_ID = @p0 OR WARD_ID = '') AND (CHARGE_CLASS_ID = @p1 OR CHARGE_CLASS_ID = -1)"
                + " ORDER BY (WARD_ID = '') + (CHARGE_CLASS_ID = -1) LIMIT 1", wardId, chargeClassId);
            // No matching setting gives -1.
            return limit == null || limit == DBNull.Value ? decimal.MinusOne : Convert.ToDecimal(limit);
        }

        public object ExecCheckSql(string sql, params object[] args)
        {
            // The caller's SQL and arguments are run as given, and whatever Scalar returns, null
            // included, is passed back unchanged.
            return Scalar(sql, args);
        }

        public int SelectClinicalPathwayStatus(decimal patInHosId)
        {
            // MAX over zero rows makes a missing admission read as 0.
            return Convert.ToInt32(Scalar("SELECT IFNULL(MAX(CLINICAL_PATHWAY_STATUS), 0) FROM PAT_IN_HOSPITAL WHERE PAT_IN_HOS_ID = @p0", patInHosId));
        }

        public PatInHospital SelectPatInHospital(string patInHosCode)
        {
            // This overload finds the admission by code and shares the prepay flag join with the
            // ID overload, returning the latest match.
            return First<PatInHospital>(Query(PatInHospitalSql + " WHERE P.PAT_IN_HOS_CODE = @p0 ORDER BY P.PAT_IN_HOS_ID DESC", patInHosCode));
        }
    

        public DataSet SelectInPatsInWardBeds(string wardId)
        {
            // IFNULL(BED_ID, 0) > 0 leaves out patients whose bed is null or 0.
            return Query("SELECT PAT_IN_HOS_ID, BED_ID FROM PAT_IN_HOSPITAL WHERE PAT_WARD_ID = @p0 AND PAT_IN_STATUS = 1 AND IFNULL(BED_ID, 0) > 0"
                + " ORDER BY BED_ID", wardId);
        }

        public DataTable SelectAllPatEntity(decimal patInHosId)
        {
            // Lower camel case aliases set the column names of the returned table. Only the first
            // table of the result is returned.
            return Query("SELECT I.IN_PAT_NAME AS inPatName, I.SEX AS sex, P.PAT_IN_HOS_CODE AS patInHosCode FROM PAT_IN_HOSPITAL P"
                + " JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID WHERE P.PAT_IN_HOS_ID = @p0", patInHosId).Tables[0];
        }

        public DataSet SelectOutPatIdByPatInHosId(decimal patInHosId)
        {
            // Patients whose OUT_PAT_ID is null or not positive are left out, so the table can be
            // empty.
            return Query("SELECT I.OUT_PAT_ID FROM PAT_IN_HOSPITAL P JOIN IN_PATS I ON I.IN_PAT_ID = P.IN_PAT_ID WHERE P.PAT_IN_HOS_ID = @p0"
                + " AND IFNULL(I.OUT_PAT_ID, -1) > 0", patInHosId);
        }
    }
}
