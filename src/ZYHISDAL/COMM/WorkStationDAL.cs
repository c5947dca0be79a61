/*
 * Fetches one WORK_STATION row by WORKSTATION_ID and maps its columns onto WorkStation.
 */
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class WorkStationDAL : AbstractDAL, IWorkStationDAL
    {
        public WorkStationDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public WorkStation SelectWorkStationById(int workStationId)
        {
            return First<WorkStation>(Query("SELECT * FROM WORK_STATION WHERE WORKSTATION_ID = @p0", workStationId));
        }
    }
}
