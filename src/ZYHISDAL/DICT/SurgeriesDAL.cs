/*
 * Searches surgeries by a code or name fragment and adds the surgery class name through a LEFT
 * JOIN. The numeric options arrive as strings and are parsed before the query runs.
 */
using System;
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class SurgeriesDAL : AbstractDAL, ISurgeriesDAL
    {
        public SurgeriesDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet GetSurgeriesByInputCode(string inputCode, string topNum, string isInvalid, string isHisUse)
        {
            // Convert.ToInt32 turns a null string into 0 and throws FormatException on non-numeric
            // text. The fragment matches the input code, full code or surgery code by prefix, or
            // any part of the name.
            return Query("SELECT S.*, C.SURGERY_CLASS_NAME FROM SURGERIES S LEFT JOIN SURGERY_CLASS C ON C.SURGERY_CLASS_ID = S.SURGERY_CLASS_ID"
                + " WHERE (S.INPUT_CODE LIKE @p0 || '%' OR S.FULL_CODE LIKE @p0 || '%' OR S.SURGERIES_CODE LIKE @p0 || '%'"
                + " OR S.SURGERIES_NAME LIKE '%' || @p0 || '%') AND S.FLAG_INVALID = @p1 AND S.FLAG_HIS_USE = @p2"
                + " ORDER BY S.ORDER_NO, S.SURGERIES_ID LIMIT @p3", inputCode ?? "", Convert.ToInt32(isInvalid), Convert.ToInt32(isHisUse), Convert.ToInt32(topNum));
        }
    }
}
