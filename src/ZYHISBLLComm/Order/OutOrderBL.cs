using ZYHISDAL;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊医嘱业务
    /// </summary>
    public class OutOrderBL : AbstractBLL
    {
        public OutOrderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 为患者生成新的处方号（序列 PRES_CODE）
        /// </summary>
        public bool CreatePresCode(decimal outPatId)
        {
            decimal presCode = GetDALInstance<ICreateSerial>().GetNewSerial("PRES_CODE");
            return GetDALInstance<IMainOrderDAL>().SavePatPresCode(outPatId, presCode.ToString(), hisDataObj.DateTimeNow);
        }
    }
}
