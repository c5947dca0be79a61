/*
 * Looks up dosing frequencies, either one by ID or a ranked list that matches a typed code.
 */
using System.Data;
using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class FrequenciesDAL : AbstractDAL, IFrequenciesDAL
    {
        public FrequenciesDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public Frequencies SelectFrequenciesByID(decimal frequencyId)
        {
            return First<Frequencies>(Query("SELECT * FROM FREQUENCIES WHERE FREQUENCY_ID = @p0", frequencyId));
        }

        public DataSet SelectFrequencies(string inputCode, int topNum)
        {
            // An empty inputCode matches every row with non-null columns, because LIKE '%' is true
            // for any text. Rows are ordered by ORDER_NO and then ID, and at most topNum are
            // returned; a topNum of 0 returns none.
            return Query("SELECT * FROM FREQUENCIES WHERE INPUT_CODE LIKE @p0 || '%' OR FREQUENCY_NAME LIKE '%' || @p0 || '%'"
                + " ORDER BY ORDER_NO, FREQUENCY_ID LIMIT @p1", inputCode ?? "", topNum);
        }
    }
}
