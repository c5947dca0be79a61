using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者诊断
    /// </summary>
    public interface IOutPatDiagnoseDAL
    {
        /// <summary>
        /// 一次挂号下的诊断，后下的在前
        /// </summary>
        IList<OutPatDiagnose> SelectOutPatDiagnoseByRegisterId(decimal registerId);
    }
}
