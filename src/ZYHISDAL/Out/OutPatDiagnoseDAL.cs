/*
 * Reads and writes outpatient diagnoses in OUT_PAT_DIAGNOSE for a doctor's registration or a
 * visit. Extra values are passed on unchanged to the base Insert and Update.
 */
using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊患者诊断（表 OUT_PAT_DIAGNOSE）
    /// </summary>
    public class OutPatDiagnoseDAL : AbstractDAL, IOutPatDiagnoseDAL
    {
        public OutPatDiagnoseDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public IList<OutPatDiagnose> SelectOutPatDiagnoseByDocRegisterId(decimal docRegisterId)
        {
            return ToList<OutPatDiagnose>(Query("SELECT * FROM OUT_PAT_DIAGNOSE WHERE DOC_REGISTER_ID = @p0 ORDER BY AUTO_ID DESC", docRegisterId));
        }

        public OutPatDiagnose SelectOutPatDiagnoseByRegisterId(decimal registerId, string docId)
        {
            // When several diagnoses match the registration and doctor, the latest AUTO_ID wins.
            return First<OutPatDiagnose>(Query("SELECT * FROM OUT_PAT_DIAGNOSE WHERE REGISTER_ID = @p0 AND DOC_ID = @p1 ORDER BY AUTO_ID DESC LIMIT 1", registerId, docId));
        }

        public decimal InsertOutPatDiagnose(OutPatDiagnose diagnose, params object[] extra)
        {
            // Returns Insert's result directly. An update through UpdateOutPatDiagnose finds the
            // row by AUTO_ID.
            return Insert("OUT_PAT_DIAGNOSE", diagnose, extra);
        }

        public bool UpdateOutPatDiagnose(OutPatDiagnose diagnose, params object[] extra)
        {
            return Update("OUT_PAT_DIAGNOSE", diagnose, "AUTO_ID", extra);
        }
    }
}
