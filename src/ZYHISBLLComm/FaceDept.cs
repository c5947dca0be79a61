/*
 * A department business object whose only member is a constructor passing the transfer and HIS
 * context to AbstractBLL.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 科室公共业务
    /// </summary>
    public class FaceDept : AbstractBLL
    {
        public FaceDept(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }
    }
}
