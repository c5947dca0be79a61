using System.Data;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 单位
    /// </summary>
    public interface ICompanyDAL
    {
        /// <summary>
        /// 按输入码或名称查单位：matchType "1" 精确匹配，其他为包含
        /// </summary>
        DataSet GetAllCompany(string inputCode, string matchType);

        /// <summary>
        /// 名称为 companyName 的单位ID，没有时为 -1
        /// </summary>
        decimal SelectCompanyIdByName(string companyName);

        /// <summary>
        /// 加一个单位，返回新 ID
        /// </summary>
        decimal InsertCompany(string companyName, string inputCode, int companyType);
    }
}
