using System.Data;

namespace ZYHISDAL.Customer
{
    /// <summary>
    /// 客户（本院）信息
    /// </summary>
    public interface ICustomerInformationDAL
    {
        /// <summary>
        /// 按条件（SQL 的 WHERE 部分）取客户信息行
        /// </summary>
        DataSet GetList(string strWhere);
    }
}
