using System.Data;
using ZYHISModel;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 通用字典
    /// </summary>
    public interface IDictListDAL
    {
        /// <summary>
        /// 性别字典 SEX_ID、SEX_NAME
        /// </summary>
        DataSet SelectAllSex();

        /// <summary>
        /// 整张字典表（表名由调用方给定）
        /// </summary>
        DataSet SelectDictTable(string tableName);

        /// <summary>
        /// 字典表 tableName 中名称列 &lt;前缀&gt;_NAME 等于 name 的 &lt;前缀&gt;_ID，没有时为 -1
        /// </summary>
        decimal SelectDictIdByName(string tableName, string name);

        /// <summary>
        /// 在字典表 tableName 中加一个名称，返回新 ID
        /// </summary>
        decimal InsertDictName(string tableName, string name);

        /// <summary>
        /// 系统用途为 sysUsageId 的有效支付方式ID，没有时为 -1
        /// </summary>
        int SelectAllPaytype(int sysUsageId);

        /// <summary>
        /// 系统用途为 sysUsageId 的全部有效支付方式（PAY_TYPE_ID、PAY_TYPE_NAME）
        /// </summary>
        DataSet SelectAllPaytypeBysysUsageId(int sysUsageId);

        /// <summary>
        /// 执行调用方给定的查询
        /// </summary>
        DataSet SelectDsByString(string sql);

        /// <summary>
        /// 支付方式，没有时为 null
        /// </summary>
        OutPayType SelectOutPayType(decimal payTypeId);

        /// <summary>
        /// 院外使用标志为 isExternal 的资金属性
        /// </summary>
        DataSet SelectFundPropByExternalUse(bool isExternal);

        /// <summary>
        /// 字典表（USAGES、FREQUENCIES）中可用于某范围的项：IN_USE_RANGE 为空、0 或等于 useRange
        /// </summary>
        DataSet SelectDictInUseRange(string tableName, int useRange);
    }
}
