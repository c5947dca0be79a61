/*
 * Serves dictionary lookups and find-or-add for name dictionaries. Filtered listings work on a
 * copy of the table cached by DictCache, so removing rows leaves the shared cache intact, while
 * single-item lookups read the cache directly. Name adds look up the ID first and insert only when
 * the lookup gives -1. The dictType set by the three-argument constructor drives the cache-based
 * methods, and the other constructors leave it at the enum's default value.
 */
using System;
using System.Data;
using System.Linq;
using ZYHISBLLComm.DICT;
using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 字典业务：按名称取字典ID，没有时新加
    /// </summary>
    public class DictBL : AbstractBLL
    {
        /// <summary>
        /// 字典类别（GetDictsByInputWithThreeCols、GetSingleDictById 取它的字典表）
        /// </summary>
        private readonly HisDictType dictType;

        public DictBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public DictBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// dictType 为调用方要用的字典类别（GetDictsByInputWithThreeCols、GetSingleDictById 用它，其余方法自有其字典表）
        /// </summary>
        public DictBL(HisDictType dictType, ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
            this.dictType = dictType;
        }

        /// <summary>
        /// 本类字典的项（全部列），有输入时只取有一列以输入开头的项
        /// </summary>
        public DataSet GetDictsByInput(string input)
        {
            DataTable table = DictCache.GetDictCache(dictType).Copy();
            // table.Select() returns an array snapshot, so rows can be removed while looping. A
            // row stays when any column's text starts with the input, ignoring case, so "zh" keeps
            // a row whose code is "ZHY". An empty input keeps every row.
            foreach (DataRow dr in table.Select())
            {
                if (!string.IsNullOrEmpty(input) && !dr.ItemArray.Any(v => v.ToString().StartsWith(input, StringComparison.OrdinalIgnoreCase)))
                {
                    table.Rows.Remove(dr);
                }
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        /// <summary>
        /// 本类字典的项（前三列：ID、名称、输入码），有输入时只取其中一列以输入开头的项
        /// </summary>
        public DataSet GetDictsByInputWithThreeCols(string input)
        {
            DataTable table = DictCache.GetDictCache(dictType).Copy();
            // Columns past the third are removed one at a time at index 3, and a table with three
            // or fewer columns is left as is. Filtering therefore looks only at those three
            // columns.
            while (table.Columns.Count > 3)
            {
                table.Columns.RemoveAt(3);
            }
            if (!string.IsNullOrEmpty(input))
            {
                foreach (DataRow dr in table.Select())
                {
                    if (!dr.ItemArray.Any(v => v.ToString().StartsWith(input, StringComparison.OrdinalIgnoreCase)))
                    {
                        table.Rows.Remove(dr);
                    }
                }
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        /// <summary>
        /// 地址ID（没有此地址时新加）
        /// </summary>
        public decimal AddAddress(string addressName)
        {
            return AddDictName("ADDRESS", addressName);
        }

        /// <summary>
        /// 籍贯ID（没有时新加）
        /// </summary>
        public decimal AddNativePlace(string nativePlaceName)
        {
            return AddDictName("NATIVE_PLACE", nativePlaceName);
        }

        /// <summary>
        /// 单位ID（没有时新加，类别 0）
        /// </summary>
        public decimal AddCompany(string companyName)
        {
            return AddCompany(companyName, 0);
        }

        /// <summary>
        /// 单位ID（没有时按类别 companyType 新加，输入码取拼音首字母）
        /// </summary>
        public decimal AddCompany(string companyName, int companyType)
        {
            ICompanyDAL dal = GetDALInstance<ICompanyDAL>();
            decimal id = dal.SelectCompanyIdByName(companyName);
            // -1 means no company was found. The insert stores the name, item 1 of
            // PYUtil.GetCodeByString's result as the input code, and the type.
            return id != decimal.MinusOne ? id : dal.InsertCompany(companyName, PYUtil.GetCodeByString(companyName)[1], companyType);
        }

        /// <summary>
        /// 费别字典（CHARGE_CLASS），where 为接在条件后的 SQL 片段（如 " AND CHARGE_CLASS_NAME='自费' "）
        /// </summary>
        public System.Data.DataSet GetChargeClassDictByWhere(string where)
        {
            // where is appended as it stands after "WHERE 1 = 1", so it must begin with AND, or be
            // empty to return all rows.
            return GetDALInstance<IDictListDAL>().SelectDsByString("SELECT * FROM CHARGE_CLASS WHERE 1 = 1 " + where + " ORDER BY CHARGE_CLASS_ID");
        }

        /// <summary>
        /// 民族ID，没有此民族时为 -1
        /// </summary>
        public int GetNationIdByName(string nationName)
        {
            // The decimal ID becomes an int, and a -1 for no match stays -1.
            return Convert.ToInt32(GetDALInstance<IDictListDAL>().SelectDictIdByName("NATION", nationName));
        }

        /// <summary>
        /// Shared find-or-add for single-name tables. table is the table name, and the insert's
        /// result is returned as the new ID.
        /// </summary>
        private decimal AddDictName(string table, string name)
        {
            IDictListDAL dal = GetDALInstance<IDictListDAL>();
            decimal id = dal.SelectDictIdByName(table, name);
            return id != decimal.MinusOne ? id : dal.InsertDictName(table, name);
        }


        /// <summary>
        /// 本类字典中ID为 id 的项，没有时为 null：支付方式（AllPayType）为 OutPayType，其他为字典表首两列的 DictItem
        /// </summary>
        public IDict GetSingleDictById(decimal id)
        {
            // Pay types come from their own DAL query rather than the cache.
            if (dictType == HisDictType.AllPayType)
            {
                return GetDALInstance<IDictListDAL>().SelectOutPayType(id);
            }
            // Rows are matched by their first column converted to decimal, and the second column
            // gives the name. This reads the cached table itself without copying it.
            DataRow row = DictCache.GetDictCache(dictType).DataSet.Tables[0].Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToDecimal(r[0]) == id);
            return row == null ? null : new DictItem { Id = id, Name = row[1].ToString() };
        }

        /// <summary>
        /// 院外使用（isExternal 为 true）或院内使用的资金属性：FUND_PROP_ID、FUND_PROP_NAME、FLAG_BACK
        /// </summary>
        public DataSet GetExternalUseFundProp(bool isExternal)
        {
            return GetDALInstance<IDictListDAL>().SelectFundPropByExternalUse(isExternal);
        }
    }
}
