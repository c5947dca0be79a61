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
        /// 一次医生接诊下的诊断，后下的在前
        /// </summary>
        IList<OutPatDiagnose> SelectOutPatDiagnoseByDocRegisterId(decimal docRegisterId);

        /// <summary>
        /// 一次挂号下某医生的诊断（最后下的），没有时为 null
        /// </summary>
        OutPatDiagnose SelectOutPatDiagnoseByRegisterId(decimal registerId, string docId);

        /// <summary>
        /// 写入诊断，extra 为另给的 列名、值 对；返回新行的 AUTO_ID
        /// </summary>
        decimal InsertOutPatDiagnose(OutPatDiagnose diagnose, params object[] extra);

        bool UpdateOutPatDiagnose(OutPatDiagnose diagnose, params object[] extra);
    }
}
