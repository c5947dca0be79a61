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
    }
}
