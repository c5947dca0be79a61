/*
 * Reads customer information rows through ICustomerInformationDAL.
 */
using System.Data;
using ZYHISDAL.Customer;
using ZYHISModel;

namespace ZYHISBLLComm.Customer
{
    /// <summary>
    /// 客户（本院）信息业务
    /// </summary>
    public class CustomerInformationBLL : AbstractBLL
    {
        public CustomerInformationBLL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 按条件（SQL 的 WHERE 部分）取客户信息行
        /// </summary>
        public DataSet GetList(string strWhere)
        {
            // The caller's condition text goes to the DAL unchanged, so it must already be a valid
            // WHERE fragment.
            return GetDALInstance<ICustomerInformationDAL>().GetList(strWhere);
        }
    }
}
