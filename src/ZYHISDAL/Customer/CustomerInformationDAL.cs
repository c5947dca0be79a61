/*
 * Reads customer rows with strWhere appended after WHERE as it stands, so it must be a non-empty
 * SQL condition.
 */
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.Customer
{
    public class CustomerInformationDAL : AbstractDAL, ICustomerInformationDAL
    {
        public CustomerInformationDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet GetList(string strWhere)
        {
            return Query("SELECT * FROM CUSTOMER_INFORMATION WHERE " + strWhere);
        }
    }
}
