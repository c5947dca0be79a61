using ZYHISDAL.Charge;
using ZYHISModel;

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

        /// <summary>
        /// 患者虚拟账户（应急充值）余额
        /// </summary>
        public decimal GetVirtualPatBalanceAccountById(decimal outPatId)
        {
            return GetDALInstance<IPatAccountDAL>().SelectVirtualBalance(outPatId);
        }
    }
}
