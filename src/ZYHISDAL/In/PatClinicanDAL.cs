/*
 * Reads and writes the clinician assignment row in PAT_CLINICAN for a stay, filtered by
 * PAT_IN_HOS_ID and IN_PAT_ID, and appends entries to PAT_CLINIC_INFO_LOG. Both save methods first
 * ensure the row exists with INSERT OR IGNORE and then update it, so they work whether or not the
 * row was already there.
 */
using System.Data;
using ZYHISModel;
using ZYHISModel.Event;
using ZYUtilTools;

namespace ZYHISDAL.In
{
    public class PatClinicanDAL : AbstractDAL, IPatClinicanDAL
    {
        public PatClinicanDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public PatClinican SelectPatClinican(decimal patInHosId, decimal inPatId)
        {
            return First<PatClinican>(Query("SELECT * FROM PAT_CLINICAN WHERE PAT_IN_HOS_ID = @p0 AND IN_PAT_ID = @p1", patInHosId, inPatId));
        }

        public bool SavePatClinican(PatClinican patClinican)
        {
            // The row is created first because Update matches only on PAT_IN_HOS_ID. The insert's
            // own result is ignored, so the return value comes from Update alone.
            Execute("INSERT OR IGNORE INTO PAT_CLINICAN (PAT_IN_HOS_ID, IN_PAT_ID) VALUES (@p0, @p1)", patClinican.PatInHosId, patClinican.InPatId);
            return Update("PAT_CLINICAN", patClinican, "PAT_IN_HOS_ID");
        }

        public bool SavePatClinicDoctors(PatClinican patClinican)
        {
            Execute("INSERT OR IGNORE INTO PAT_CLINICAN (PAT_IN_HOS_ID, IN_PAT_ID) VALUES (@p0, @p1)", patClinican.PatInHosId, patClinican.InPatId);
            // Only the four doctor and nurse columns change; the rest of the row is left as it
            // was. Returns true when a row was touched.
            return Execute("UPDATE PAT_CLINICAN SET CHIEF_DOC_ID = @p1, PAT_IN_CHARGE_DOC_ID = @p2, IN_HOS_DOC_ID = @p3, MANAGE_BED_NURSE_ID = @p4"
                + " WHERE PAT_IN_HOS_ID = @p0", patClinican.PatInHosId, patClinican.ChiefDocId, patClinican.PatInChargeDocId,
                patClinican.InHosDocId, patClinican.ManageBedNurseId) > 0;
        }

        /// <summary>
        /// Uses the same filter as SelectPatClinican but returns the raw DataSet instead of one
        /// model.
        /// </summary>
        public DataSet SelectPatClinicInfoList(decimal patInHosId, decimal inPatId)
        {
            return Query("SELECT * FROM PAT_CLINICAN WHERE PAT_IN_HOS_ID = @p0 AND IN_PAT_ID = @p1", patInHosId, inPatId);
        }

        public bool InsertPatClinicInfoLog(PatClinicInfoLog log)
        {
            return Insert("PAT_CLINIC_INFO_LOG", log) > 0;
        }
    }
}
