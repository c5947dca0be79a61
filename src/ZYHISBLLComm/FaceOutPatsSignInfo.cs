/*
 * Returns the outpatient's credit-payment sign-up record from IOutPatsSignInfoDAL, or null when
 * there is none.
 */
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊患者信用支付签约
    /// </summary>
    public class FaceOutPatsSignInfo : AbstractBLL
    {
        public FaceOutPatsSignInfo(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 患者有效的签约，没有签约时为 null
        /// </summary>
        public OutPatsSignInfo GetOutPatsSignInfo(decimal outPatId)
        {
            return GetDALInstance<IOutPatsSignInfoDAL>().SelectOutPatsSignInfo(outPatId);
        }
    }
}
