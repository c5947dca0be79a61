/*
 * Reads and inserts rows of a caller-named item table. A name lookup builds one placeholder per
 * name, and an insert reports true once Insert returns.
 */
using System.Collections.Generic;
using System.Linq;
using ZYUtilTools;

namespace ZYHISDAL.Charge
{
    public class ChargeItemsDAL : AbstractDAL, IChargeItemsDAL
    {
        public ChargeItemsDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<T> SelectChargeItemsByNames<T>(string table, string nameColumn, IList<string> names) where T : new()
        {
            // An empty names list returns an empty list without querying, since "IN ()" is not
            // valid SQL.
            if (names.Count == 0)
            {
                return new List<T>();
            }
            return ToList<T>(Query("SELECT * FROM " + table + " WHERE " + nameColumn + " IN (" + string.Join(",", names.Select((n, i) => "@p" + i)) + ")",
                names.Cast<object>().ToArray()));
        }

        public bool InsertChargeItem(string table, object item)
        {
            Insert(table, item);
            return true;
        }
    }
}
