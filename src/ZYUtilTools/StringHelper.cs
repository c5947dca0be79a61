/*
 * Static helpers that hash text, turn column names into node names, and convert between separated
 * strings and lists. Each method is independent; none keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZYUtilTools
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// UTF-8 字节的 MD5，32 位大写十六进制
        /// </summary>
        public static string GetMD5String(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null input is hashed like "", so GetMD5String(null) equals GetMD5String("").
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? ""));
                // "X2" gives two uppercase hex digits per byte, so the 16-byte MD5 hash becomes 32
                // characters.
                return string.Concat(hash.Select(b => b.ToString("X2")));
            }
        }

        /// <summary>
        /// 列名转节点名：IN_PAT_ID → InPatId
        /// </summary>
        public static string ExchangeColNameToStr(string colName)
        {
            // Lowercasing first leaves only each segment's first letter upper: "IN_PAT_ID" gives
            // "in", "pat", "id", then "InPatId". Empty segments from "__" or a leading "_" are
            // dropped, so s[0] is never read on an empty string. A null colName throws.
            return string.Concat(colName.ToLowerInvariant().Split('_').Where(s => s != "")
                .Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));
        }

        /// <summary>
        /// 把列表各项用分隔符连成串
        /// </summary>
        public static string GetStrJoinFromList<T>(this IEnumerable<T> list, string separator = ",")
        {
            return string.Join(separator, list);
        }

        /// <summary>
        /// 同上，isAddSingleQuotes 时每项加单引号
        /// </summary>
        public static string GetStrJoinFromList<T>(this IEnumerable<T> list, string separator, bool isAddSingleQuotes)
        {
            // Items are wrapped as they are, without escaping inner quotes; a null item becomes
            // "''".
            return isAddSingleQuotes ? string.Join(separator, list.Select(v => "'" + v + "'")) : GetStrJoinFromList(list, separator);
        }

        /// <summary>
        /// "a,b" → "'a','b'"
        /// </summary>
        public static string GetStrJoinSingleQuotesFromStr(string str, char separator)
        {
            // The output is always comma-separated, whatever the input separator. For example, "a;
            // ;b" with ';' gives "'a','b'".
            return string.Join(",", str.Split(separator).Where(s => s.Trim() != "").Select(s => "'" + s.Trim() + "'"));
        }

        /// <summary>
        /// 按分隔符拆成列表，去掉空项
        /// </summary>
        public static IList<string> GetListFromStrJoin(string str, char separator)
        {
            // Trimming happens before the empty check, so whitespace-only items are dropped too.
            return str.Split(separator).Select(s => s.Trim()).Where(s => s != "").ToList();
        }

        /// <summary>
        /// 按分隔符拆成数值列表，去掉空项
        /// </summary>
        public static IList<decimal> GetDecimalListFromStrJoin(string str, char separator)
        {
            // decimal.Parse uses the current culture and throws FormatException on a non-numeric
            // item. For example, "1, 2.5" with ',' gives [1, 2.5].
            return GetListFromStrJoin(str, separator).Select(decimal.Parse).ToList();
        }

        /// <summary>
        /// 去掉引号、尖括号、与号、反斜杠和控制字符；null 为 ""
        /// </summary>
        public static string DelSpecialCharFromString(string str)
        {
            // Tabs and newlines count as control characters, so they are removed as well.
            return str == null ? "" : new string(str.Where(c => "'\"<>&\\".IndexOf(c) < 0 && !char.IsControl(c)).ToArray());
        }
    }
}
