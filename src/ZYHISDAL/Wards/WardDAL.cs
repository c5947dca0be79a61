/*
 * Reads ward data through the inherited Query helper. Parameters are bound positionally as @p0,
 * @p1. Single-row lookups pass the result through First to get a mapped Ward or WardSpecial, and
 * the department listing returns the raw DataSet.
 */
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Wards
{
    public class WardDAL : AbstractDAL, IWardDAL
    {
        public WardDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public Ward SelectWardById(string wardId)
        {
            return First<Ward>(Query("SELECT * FROM WARD WHERE WARD_ID = @p0", wardId));
        }

        public DataSet SelectWardSpecialByDept(string deptId, string wardId)
        {
            // A null wardId is turned into "" so the @p1 = '' test switches the ward filter off,
            // and every ward of the department is listed. The LEFT JOIN keeps wards that have no
            // WARD_SPECIAL row, with their sex and age limits null.
            return Query("SELECT W.WARD_ID, W.WARD_NAME, S.SEX_LIMIT, S.AGE_LIMIT FROM WARD W LEFT JOIN WARD_SPECIAL S ON S.WARD_ID = W.WARD_ID"
                + " WHERE W.UNIT_DEPT_ID = @p0 AND (@p1 = '' OR W.WARD_ID = @p1) ORDER BY W.WARD_ID", deptId, wardId ?? "");
        }

        public WardSpecial SelectWardSpecial(string wardId)
        {
            return First<WardSpecial>(Query("SELECT * FROM WARD_SPECIAL WHERE WARD_ID = @p0", wardId));
        }
    

        public Ward SelectWardByUnitDeptId(string deptId)
        {
            // A department can own several wards, so ORDER BY WARD_ID fixes which row comes first.
            return First<Ward>(Query("SELECT * FROM WARD WHERE UNIT_DEPT_ID = @p0 ORDER BY WARD_ID", deptId));
        }
    }
}
