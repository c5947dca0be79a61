/*
 * Reads and writes outpatient prescription data keyed by PRES_CODE: the header in
 * OUT_PRESCRIPTION_INFO, its ointment side entries, the main orders that carry a prescription
 * code, and a drug's measure unit. Status updates reach prescriptions through the PRES_CODE of the
 * given OUT_ORDERS rows.
 */
using ZYHISModel;
using ZYUtilTools;
using System.Linq;

namespace ZYHISDAL.Order
{
    public class OutPrescriptionInfoDAL : AbstractDAL, IOutPrescriptionInfoDAL
    {
        public OutPrescriptionInfoDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public OutPrescriptionInfo SelectOutPrescriptionInfo(string presCode)
        {
            return First<OutPrescriptionInfo>(Query("SELECT * FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode));
        }
    

        public bool UpdateOutPrescriptionInfoStatusByOrderId(string outOrderIds, int status)
        {
            return Execute("UPDATE OUT_PRESCRIPTION_INFO SET PRESCRIPTION_STATUS = @p0 WHERE PRES_CODE IN (SELECT PRES_CODE FROM OUT_ORDERS WHERE OUT_ORDER_ID IN ("
                + IdList(outOrderIds) + "))", status) > 0;
        }
    

        public System.Data.DataSet SelDoseUnitNameByDrugId(decimal drugId)
        {
            return Query("SELECT MEASURE_UNIT_NAME AS DOSE_UNIT_NAME FROM DRUG WHERE DRUG_ID = @p0", drugId);
        }

        public System.Data.DataSet SelectMainOrderInfoByPresCode(string quotedPresCodes)
        {
            string[] codes = quotedPresCodes.Split(',');
            // quotedPresCodes holds single-quoted, comma-separated codes. Each piece is trimmed,
            // loses its first and last character, has doubled quotes collapsed, and is bound as
            // @p0, @p1 and so on. Example: "'A1', 'B''2'" binds "A1" and "B'2". Each piece must be
            // at least two characters after trimming, or Substring throws.
            return Query("SELECT PRES_CODE, PAT_ID, ORDER_STATUS FROM MAIN_ORDERS WHERE FLAG_INVALID = 0 AND PRES_CODE IN ("
                + string.Join(",", codes.Select((c, i) => "@p" + i)) + ") ORDER BY MAIN_ORDER_ID",
                codes.Select(c => (object)c.Trim().Substring(1, c.Trim().Length - 2).Replace("''", "'")).ToArray());
        }

        public System.Data.DataSet SelectOutPrescriptionOintmentSide(string presCode)
        {
            // PRICE is cast to REAL so the column comes back as a floating-point number.
            return Query("SELECT OINTMENT_SIDE_ID, OINTMENT_SIDE_MEMO, ORDER_DICT_ID, CAST(PRICE AS REAL) AS PRICE FROM OUT_PRESCRIPTION_OINTMENT_SIDE"
                + " WHERE PRES_CODE = @p0 ORDER BY AUTO_ID", presCode);
        }

        public bool InsertOutPrescriptionOintmentSide(string presCode, OutPrescriptionOintmentSide side)
        {
            return Insert("OUT_PRESCRIPTION_OINTMENT_SIDE", side, "PRES_CODE", presCode) > 0;
        }

        public System.Data.DataSet SelectVsOrderIdByDeptId(string hospitalId, string deptId)
        {
            return Query("SELECT DISTINCT M.ORDER_ID FROM MAIN_ORDERS M JOIN OUT_PRESCRIPTION_INFO P ON P.PRES_CODE = M.PRES_CODE"
                + " WHERE P.HOSPITAL_ID = @p0 AND P.DEPT_ID = @p1 AND M.FLAG_INVALID = 0 ORDER BY M.ORDER_ID", hospitalId, deptId);
        }
    }
}
