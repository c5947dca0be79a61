/*
 * Lists the application classes not marked invalid, ordered by APPLICATION_CLASS_ID.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 公共字典（表 APPLICATION_CLASS …）
    /// </summary>
    public class CommKeyDictDAL : AbstractDAL, ICommKeyDictDAL
    {
        public CommKeyDictDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectApplication()
        {
            return Query("SELECT * FROM APPLICATION_CLASS WHERE FLAG_INVALID = 0 ORDER BY APPLICATION_CLASS_ID");
        }
    }
}
