/*
 * Looks up diagnoses by id or by a typed search code. The search also returns the code and name of
 * the parent diagnosis, or the row's own when it has no parent.
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class DiagNosisDAL : AbstractDAL, IDiagNosisDAL
    {
        public DiagNosisDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DiagNoSis SelectDiagNoSisById(decimal diagnosisId)
        {
            return First<DiagNoSis>(Query("SELECT * FROM DIAGNOSIS WHERE DIAGNOSIS_ID = @p0", diagnosisId));
        }

        public DataSet GetDiagnosisByInputCode(string inputCode, string topNum, string diagnosisProp, string isInvalid, int diagnosisType)
        {
            // The number-like strings go through Convert.ToInt32, so non-numeric text throws and
            // null becomes 0. A null topNum therefore gives LIMIT 0 and no rows, and diagnosisType
            // -1 drops the type filter.
            return Query("SELECT D.*, IFNULL(I.DIAGNOSIS_CODE, D.DIAGNOSIS_CODE) AS ICD_DIAGNOSIS_CODE, IFNULL(I.DIAGNOSIS_NAME, D.DIAGNOSIS_NAME) AS ICD_DIAGNOSIS_NAME"
                + " FROM DIAGNOSIS D LEFT JOIN DIAGNOSIS I ON I.DIAGNOSIS_ID = D.UP_DIAGNOSIS_ID"
                + " WHERE (D.INPUT_CODE LIKE @p0 || '%' OR D.FULL_CODE LIKE @p0 || '%' OR D.OTHER_CODE LIKE @p0 || '%'"
                + " OR D.DIAGNOSIS_CODE LIKE @p0 || '%' OR D.DIAGNOSIS_NAME LIKE '%' || @p0 || '%')"
                + " AND D.DIAGNOSIS_PROP = @p1 AND D.FLAG_INVALID = @p2 AND (@p3 = -1 OR D.DIAGNOSIS_TYPE = @p3)"
                + " ORDER BY D.ORDER_NO, D.DIAGNOSIS_ID LIMIT @p4", inputCode ?? "", Convert.ToInt32(diagnosisProp), Convert.ToInt32(isInvalid),
                diagnosisType, Convert.ToInt32(topNum));
        }
    }
}
