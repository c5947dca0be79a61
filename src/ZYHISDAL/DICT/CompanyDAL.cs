/*
 * Searches, looks up and adds companies; a lookup by name returns -1 when no company matches.
 */
using System;
using System.Data;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    /// <summary>
    /// 单位（表 COMPANY）
    /// </summary>
    public class CompanyDAL : AbstractDAL, ICompanyDAL
    {
        public CompanyDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public DataSet GetAllCompany(string inputCode, string matchType)
        {
            // matchType "1" needs an exact input code or name, and any other value matches a
            // substring of either.
            if (matchType == "1")
            {
                return Query("SELECT * FROM COMPANY WHERE INPUT_CODE = @p0 OR COMPANY_NAME = @p0 ORDER BY COMPANY_ID", inputCode);
            }
            return Query("SELECT * FROM COMPANY WHERE INPUT_CODE LIKE @p0 OR COMPANY_NAME LIKE @p0 ORDER BY COMPANY_ID", "%" + inputCode + "%");
        }

        public decimal SelectCompanyIdByName(string companyName)
        {
            object id = Scalar("SELECT COMPANY_ID FROM COMPANY WHERE COMPANY_NAME = @p0 ORDER BY COMPANY_ID LIMIT 1", companyName);
            // When names repeat, the lowest matching COMPANY_ID wins; no row gives -1.
            return id == null ? decimal.MinusOne : Convert.ToDecimal(id);
        }

        public decimal InsertCompany(string companyName, string inputCode, int companyType)
        {
            // Builds the row from column/value pairs and returns Insert's result.
            return Insert("COMPANY", new object(), "COMPANY_NAME", companyName, "INPUT_CODE", inputCode, "COMPANY_TYPE", companyType);
        }
    }
}
