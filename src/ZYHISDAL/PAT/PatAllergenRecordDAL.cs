/*
 * Keeps allergen records for outpatients and inpatients in PAT_ALLERGEN_RECORD. Each row carries
 * both OUT_PAT_ID and IN_PAT_ID, with -1 in the one that does not apply, and patType 2 selects the
 * inpatient id. Inserts and updates build the name columns from NameSql, formatted with the
 * positions of their own name and id parameters. This class retires records by setting
 * FLAG_INVALID.
 */
using System;
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.PAT
{
    public class PatAllergenRecordDAL : AbstractDAL, IPatAllergenRecordDAL
    {
        public PatAllergenRecordDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectAllPatAllergenRecordByPatId(decimal inPatId, decimal outPatId)
        {
            // -1 turns a filter off, so -1 for both returns every record, invalid ones included.
            return Query("SELECT * FROM PAT_ALLERGEN_RECORD WHERE (@p0 = -1 OR IN_PAT_ID = @p0) AND (@p1 = -1 OR OUT_PAT_ID = @p1)"
                + " ORDER BY RECORD_ID", inPatId, outPatId);
        }

        /// <summary>
        /// 名称为空时取字典中的名称
        /// </summary>
        private const string NameSql = "IFNULL(NULLIF(@p{0}, ''), (SELECT ALLERGEN_NAME FROM ALLERGEN WHERE ALLERGEN_ID = @p{1})),"
            + " IFNULL(NULLIF(@p{2}, ''), (SELECT ALLERGEN_REACTION_NAME FROM ALLERGEN_REACTION WHERE ALLERGEN_REACTION_ID = @p{3}))";

        public DataSet SelectLastPatAllergenRecordByPatId(decimal outPatId, decimal inPatId)
        {
            // Returns the newest valid record by CREATE_TIME, then RECORD_ID. -1 disables that
            // side, and -1 for both yields nothing.
            return Query("SELECT R.RECORD_ID AS ALLERGEN_RECORD_ID, R.ALLERGEN_ID, R.ALLERGEN_NAME, R.ALLERGEN_REACTION_ID, R.ALLERGEN_REACTION_NAME,"
                + " R.MEMO, R.CREATE_TIME, R.DEPT_ID, D.DEPT_NAME, R.OPERATOR_ID, U.UESR_NAME AS USER_NAME"
                + " FROM PAT_ALLERGEN_RECORD R LEFT JOIN DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID"
                + " LEFT JOIN USERS_SYS S ON S.USER_SYS_ID = R.OPERATOR_ID LEFT JOIN USERS U ON U.USER_ID = S.USER_ID"
                + " WHERE R.FLAG_INVALID = 0 AND ((@p0 <> -1 AND R.OUT_PAT_ID = @p0) OR (@p1 <> -1 AND R.IN_PAT_ID = @p1))"
                + " ORDER BY R.CREATE_TIME DESC, R.RECORD_ID DESC LIMIT 1", outPatId, inPatId);
        }

        public decimal SelectPatAllergenRecordId(int patType, decimal patId, decimal allergenId)
        {
            // patType 2 matches on IN_PAT_ID and any other value on OUT_PAT_ID; the highest valid
            // RECORD_ID for the allergen is returned.
            object id = Scalar("SELECT RECORD_ID FROM PAT_ALLERGEN_RECORD WHERE FLAG_INVALID = 0 AND ALLERGEN_ID = @p2"
                + " AND (CASE WHEN @p0 = 2 THEN IN_PAT_ID ELSE OUT_PAT_ID END) = @p1 ORDER BY RECORD_ID DESC LIMIT 1", patType, patId, allergenId);
            // Returns -1 when Scalar gives null, meaning no matching record.
            return id == null ? -1 : Convert.ToDecimal(id);
        }

        public decimal InsertPatAllergenRecord(int patType, decimal patId, decimal patInHosId, decimal registerId, decimal allergenId, string allergenName,
            decimal allergenReactionId, string allergenReactionName, string memo, string deptId, string operatorId, DateTime createTime)
        {
            // NameSql with 5, 4, 7, 6 uses allergenName, or else the ALLERGEN name for allergenId,
            // and does the same for the reaction. For example, patType 2 with patId 88 stores
            // IN_PAT_ID 88 and OUT_PAT_ID -1.
            Execute("INSERT INTO PAT_ALLERGEN_RECORD (PAT_TYPE, OUT_PAT_ID, IN_PAT_ID, PAT_IN_HOS_ID, REGISTER_ID, ALLERGEN_ID, ALLERGEN_REACTION_ID,"
                + " ALLERGEN_NAME, ALLERGEN_REACTION_NAME, MEMO, DEPT_ID, OPERATOR_ID, CREATE_TIME)"
                + " VALUES (@p0, CASE WHEN @p0 = 2 THEN -1 ELSE @p1 END, CASE WHEN @p0 = 2 THEN @p1 ELSE -1 END, @p2, @p3, @p4, @p6, "
                + string.Format(NameSql, 5, 4, 7, 6) + ", @p8, @p9, @p10, @p11)",
                patType, patId, patInHosId, registerId, allergenId, allergenName, allergenReactionId, allergenReactionName, memo, deptId, operatorId, createTime);
            // last_insert_rowid() reports the latest insert on its connection, so this must share
            // the insert's connection with no insert in between.
            return Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
        }

        public bool UpdatePatAllergenRecord(decimal recordId, decimal registerId, decimal allergenId, string allergenName, decimal allergenReactionId,
            string allergenReactionName, string memo, string deptId, string operatorId, DateTime createTime)
        {
            // 3, 2, 5, 4 point NameSql at this method's parameters, and the row-value assignment
            // fills both name columns. Only valid records change.
            return Execute("UPDATE PAT_ALLERGEN_RECORD SET REGISTER_ID = @p1, ALLERGEN_ID = @p2, ALLERGEN_REACTION_ID = @p4,"
                + " (ALLERGEN_NAME, ALLERGEN_REACTION_NAME) = (" + string.Format(NameSql, 3, 2, 5, 4) + "),"
                + " MEMO = @p6, DEPT_ID = @p7, OPERATOR_ID = @p8, CREATE_TIME = @p9 WHERE RECORD_ID = @p0 AND FLAG_INVALID = 0",
                recordId, registerId, allergenId, allergenName, allergenReactionId, allergenReactionName, memo, deptId, operatorId, createTime) > 0;
        }

        public bool InvalidPatAllergenRecord(decimal recordId)
        {
            // Already invalid records are untouched, so a repeat call returns false.
            return Execute("UPDATE PAT_ALLERGEN_RECORD SET FLAG_INVALID = 1 WHERE RECORD_ID = @p0 AND FLAG_INVALID = 0", recordId) > 0;
        }
    }
}
