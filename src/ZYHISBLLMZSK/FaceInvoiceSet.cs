/*
 * Binds an operation context to the AbstractBLL base; everything callable on it comes from that
 * base.
 */
using ZYHISBLLComm;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊发票设置
    /// </summary>
    public class FaceInvoiceSet : AbstractBLL
    {
        public FaceInvoiceSet(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }
    }
}
