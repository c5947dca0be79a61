using ZYHISDAL.DICT;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医嘱字典业务
    /// </summary>
    public class DictOrdersBL : AbstractBLL
    {
        public DictOrdersBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 医嘱编码是否已被使用
        /// </summary>
        public bool CheckOrderCode(string orderCode)
        {
            return GetDALInstance<IDictOrdersDAL>().SelectOrderCodeCount(orderCode) > 0;
        }

        /// <summary>
        /// 最大的数字医嘱编码，没有时为 -1
        /// </summary>
        public decimal GetMaxOrderCode()
        {
            return GetDALInstance<IDictOrdersDAL>().SelectMaxOrderCode();
        }
    }
}
