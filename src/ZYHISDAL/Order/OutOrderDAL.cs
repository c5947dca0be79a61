using ZYUtilTools;

namespace ZYHISDAL.Order
{
    public class OutOrderDAL : AbstractDAL, IOutOrderDAL
    {
        public OutOrderDAL(ITransfer transfer)
            : base(transfer)
        {
        }
    }
}
