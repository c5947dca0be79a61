using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者信用支付签约（表 OUT_PATS_SIGN_INFO）
    /// </summary>
    public interface IOutPatsSignInfoDAL
    {
        /// <summary>
        /// 患者有效的签约，没有时为 null
        /// </summary>
        OutPatsSignInfo SelectOutPatsSignInfo(decimal outPatId);
    }
}
