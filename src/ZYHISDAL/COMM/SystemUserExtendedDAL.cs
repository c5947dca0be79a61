/*
 * Reads the SYSTEM_USER_EXTENDED row of one system user and maps all its columns onto
 * SystemUserExtended.
 */
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    public class SystemUserExtendedDAL : AbstractDAL, ISystemUserExtendedDAL
    {
        public SystemUserExtendedDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public SystemUserExtended SelectSystemUserExtended(string userSysId)
        {
            return First<SystemUserExtended>(Query("SELECT * FROM SYSTEM_USER_EXTENDED WHERE USER_SYS_ID = @p0", userSysId));
        }
    }
}
