using ZYHISDAL.Charge;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISBLLComm.CardPayment
{
    /// <summary>
    /// 患者账户业务
    /// </summary>
    public class PatAccountBL : AbstractBLL
    {
        public PatAccountBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public PatAccountBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 患者虚拟账户（应急充值）余额
        /// </summary>
        public decimal GetVirtualPatBalanceAccountById(decimal outPatId)
        {
            return GetDALInstance<IPatAccountDAL>().SelectVirtualBalance(outPatId);
        }

        /// <summary>
        /// 门诊患者的账户，没有时为 null
        /// </summary>
        public PatAccount GetPatAccount(decimal outPatId)
        {
            return GetDALInstance<IPatAccountDAL>().SelectPatAccountByOutPatId(outPatId);
        }
    }
}
