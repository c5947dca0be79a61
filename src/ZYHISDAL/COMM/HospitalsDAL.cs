/*
 * Reads one hospital by ID, or the list of valid hospitals, ordered by ID, where an empty ID means
 * all of them.
 */
using System.Data;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 院区（HOSPITALS）
    /// </summary>
    public class HospitalsDAL : AbstractDAL, IHospitalsDAL
    {
        public HospitalsDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public Hospitals SelectHospital(string hospitalId)
        {
            // No validity filter here, so invalid hospitals are returned too.
            return First<Hospitals>(Query("SELECT * FROM HOSPITALS WHERE HOSPITAL_ID = @p0", hospitalId));
        }

        public DataSet SelectHospitalList(string hospitalId)
        {
            // An empty hospitalId returns every valid hospital, otherwise only the matching one.
            return Query("SELECT * FROM HOSPITALS WHERE FLAG_INVALID = 0 AND (@p0 = '' OR HOSPITAL_ID = @p0) ORDER BY HOSPITAL_ID", hospitalId);
        }
    }
}
