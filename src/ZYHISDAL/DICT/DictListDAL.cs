/*
 * Lists, looks up and adds to dictionary tables named X with X_ID and X_NAME columns, alongside
 * pay type and fund property queries. Lookups that find nothing return -1 or null.
 */
using System;
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 通用字典：表 X 的列为 X_ID、X_NAME（SEX、ADDRESS、NATION、NATIVE_PLACE、COUNTRY …）
    /// </summary>
    public class DictListDAL : AbstractDAL, IDictListDAL
    {
        public DictListDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet SelectAllSex()
        {
            return SelectDictTable("SEX");
        }

        public DataSet SelectDictTable(string tableName)
        {
            // ORDER BY 1 sorts by the table's first column.
            return Query("SELECT * FROM " + tableName + " ORDER BY 1");
        }

        public decimal SelectDictIdByName(string tableName, string name)
        {
            // Among repeated names the lowest id wins, and no match gives -1.
            object id = Scalar("SELECT " + tableName + "_ID FROM " + tableName + " WHERE " + tableName + "_NAME = @p0 ORDER BY " + tableName + "_ID LIMIT 1", name);
            return id == null ? decimal.MinusOne : Convert.ToDecimal(id);
        }

        public decimal InsertDictName(string tableName, string name)
        {
            Execute("INSERT INTO " + tableName + " (" + tableName + "_NAME) VALUES (@p0)", name);
            // last_insert_rowid gives the row just inserted, which is used as the new id.
            return Convert.ToDecimal(Scalar("SELECT last_insert_rowid()"));
        }

        public int SelectAllPaytype(int sysUsageId)
        {
            // Returns only the lowest valid pay type id for the usage, or -1 when there is none.
            object id = Scalar("SELECT PAY_TYPE_ID FROM PAY_TYPE WHERE SYS_USAGE_ID = @p0 AND FLAG_INVALID = 0 ORDER BY PAY_TYPE_ID LIMIT 1", sysUsageId);
            return id == null ? -1 : Convert.ToInt32(id);
        }

        public DataSet SelectAllPaytypeBysysUsageId(int sysUsageId)
        {
            return Query("SELECT PAY_TYPE_ID, PAY_TYPE_NAME FROM PAY_TYPE WHERE SYS_USAGE_ID = @p0 AND FLAG_INVALID = 0 ORDER BY PAY_TYPE_ID", sysUsageId);
        }

        public DataSet SelectDsByString(string sql)
        {
            // Runs the given SQL text unchanged.
            return Query(sql);
        }

        public OutPayType SelectOutPayType(decimal payTypeId)
        {
            DataTable table = Query("SELECT PAY_TYPE_ID, PAY_TYPE_NAME, SYS_USAGE_ID FROM PAY_TYPE WHERE PAY_TYPE_ID = @p0", payTypeId).Tables[0];
            // No row gives null, and a null SYS_USAGE_ID becomes UsageType 0.
            return table.Rows.Count == 0 ? null : new OutPayType
            {
                Id = Convert.ToDecimal(table.Rows[0]["PAY_TYPE_ID"]), Name = table.Rows[0]["PAY_TYPE_NAME"].ToString(),
                UsageType = table.Rows[0]["SYS_USAGE_ID"] == DBNull.Value ? 0 : Convert.ToInt32(table.Rows[0]["SYS_USAGE_ID"])
            };
        }

        public DataSet SelectFundPropByExternalUse(bool isExternal)
        {
            return Query("SELECT FUND_PROP_ID, FUND_PROP_NAME, FLAG_BACK FROM FUND_PROP WHERE FLAG_EXTERNAL_USE = @p0 ORDER BY FUND_PROP_ID", isExternal);
        }

        public DataSet SelectDictInUseRange(string tableName, int useRange)
        {
            // A null or 0 IN_USE_RANGE means every range, so useRange 2 returns rows with null, 0
            // or 2, sorted by ORDER_NO and then the first column.
            return Query("SELECT * FROM " + tableName + " WHERE IFNULL(IN_USE_RANGE, 0) IN (0, @p0) ORDER BY ORDER_NO, 1", useRange);
        }
    }
}
