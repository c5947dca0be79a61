using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class OutPrescriptionInfoDAL : AbstractDAL, IOutPrescriptionInfoDAL
    {
        public OutPrescriptionInfoDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public OutPrescriptionInfo SelectOutPrescriptionInfo(string presCode)
        {
            return First<OutPrescriptionInfo>(Query("SELECT * FROM OUT_PRESCRIPTION_INFO WHERE PRES_CODE = @p0", presCode));
        }
    }
}
