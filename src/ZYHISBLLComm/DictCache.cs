/*
 * Keeps one loaded dictionary table per connection string and dictionary type in a static map, so
 * different databases never share entries. GetDictCache checks the map under a lock, and on a miss
 * it loads the table named by TableName. Entries stay for the life of the process, since nothing
 * in this class reloads or removes them.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISDAL;
using ZYHISDAL.DICT;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 字典缓存：每个库、每类字典第一次取时读整张字典表（表名为类别名的大写，如 COUNTRY；各类诊断字典为 DIAGNOSIS），之后用内存中的
    /// </summary>
    public class DictCache
    {
        private static readonly Dictionary<string, DictCache> caches = new Dictionary<string, DictCache>();

        /// <summary>
        /// 字典数据
        /// </summary>
        public DataSet DataSet { get; private set; }

        public static DictCache GetDictCache(HisDictType dictType)
        {
            // For example, connection string "A" with type Nations gives the key "A|Nations".
            string key = Transfer.ConnectionString + "|" + dictType;
            // The lock also covers the load, so two threads asking for the same key load the table
            // once. Callers wanting other keys wait meanwhile.
            lock (caches)
            {
                DictCache cache;
                if (!caches.TryGetValue(key, out cache))
                {
                    IDictListDAL dal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
                    cache = new DictCache { DataSet = dal.SelectDictTable(TableName(dictType)) };
                    caches[key] = cache;
                }
                return cache;
            }
        }

        /// <summary>
        /// Several types share DIAGNOSIS, so each gets its own cache entry over the same table.
        /// Types not listed use their enum name in upper case.
        /// </summary>
        private static string TableName(HisDictType dictType)
        {
            switch (dictType)
            {
                case HisDictType.PublicDiseaseDictionary:
                case HisDictType.DictDiag:
                case HisDictType.ZPBH_CNMED_XIE_XML:
                case HisDictType.MZ_ZD_CODE:
                    return "DIAGNOSIS";
                case HisDictType.Nations:
                    return "NATION";
                case HisDictType.HisAreaDict:
                    return "CHARGE_CLASS";
                case HisDictType.INJONE_DOSE_UNIT:
                    return "USAGES";
                case HisDictType.INJONE_FREQUENCY:
                    return "FREQUENCIES";
                default:
                    return dictType.ToString().ToUpperInvariant();
            }
        }

        /// <summary>
        /// 字典表的副本
        /// </summary>
        public DataTable Copy()
        {
            // Callers get a copy, so dropping its rows or columns leaves the cached table
            // unchanged.
            return DataSet.Tables[0].Copy();
        }
    }
}
