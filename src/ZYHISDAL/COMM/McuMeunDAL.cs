/*
 * Runs stored SQL text whose named parameters are rewritten to the positional @pN form that
 * Execute takes. The values come from the given dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class McuMeunDAL : AbstractDAL, IMcuMeunDAL
    {
        public McuMeunDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public int ExecMcuSqls(string sql, Dictionary<string, string> item)
        {
            List<string> keys = item.Keys.ToList();
            // Each @name that is one of the keys becomes @p plus that key's index in the key list.
            // Other @tokens stay as written. For example, keys [ID, NAME] turn "@NAME … @ID" into
            // "@p1 … @p0".
            string bound = Regex.Replace(sql, @"@(\w+)", m => keys.Contains(m.Groups[1].Value) ? "@p" + keys.IndexOf(m.Groups[1].Value) : m.Value);
            // Values are bound from the same key list, so every position matches the index used in
            // the rewrite.
            return Execute(bound, keys.Select(k => (object)item[k]).ToArray());
        }
    }
}
