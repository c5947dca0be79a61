/*
 * Searches usages by input-code prefix or name fragment, ordered by ORDER_NO and then ID, capped
 * at topNum. A null code becomes "", which matches every usage.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class UsagesDAL : AbstractDAL, IUsagesDAL
    {
        public UsagesDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectUsages(string inputCode, int topNum)
        {
            return Query("SELECT * FROM USAGES WHERE INPUT_CODE LIKE @p0 || '%' OR USAGE_NAME LIKE '%' || @p0 || '%'"
                + " ORDER BY ORDER_NO, USAGE_ID LIMIT @p1", inputCode ?? "", topNum);
        }
    }
}
