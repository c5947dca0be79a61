/*
 * Reads one id/name pair from the table mapped to DictType.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class DictDAL : AbstractDAL, IDictDAL
    {
        /// <summary>
        /// 字典类别对应的表（表的列为 表名_ID、表名_NAME）
        /// </summary>
        private static readonly Dictionary<HisDictType, string> tables = new Dictionary<HisDictType, string>
        {
            { HisDictType.Price_计量单位, "MEASURE_UNIT" },
            { HisDictType.Sex, "SEX" }
        };

        public DictDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public HisDictType DictType { get; set; }

        public IDict SelectSingleDictById(int id)
        {
            // DictType must be set to a mapped key first, or the indexer throws
            // KeyNotFoundException; Sex reads SEX_ID and SEX_NAME from SEX.
            string table = tables[DictType];
            return First<DictItem>(Query("SELECT " + table + "_ID AS ID, " + table + "_NAME AS NAME FROM " + table + " WHERE " + table + "_ID = @p0", id));
        }
    }
}
