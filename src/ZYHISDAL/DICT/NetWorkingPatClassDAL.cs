using ZYHISModel.DICT;
using ZYUtilTools;

namespace ZYHISDAL.DICT
{
    public class NetWorkingPatClassDAL : AbstractDAL, INetWorkingPatClassDAL
    {
        public NetWorkingPatClassDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public NetWorkingPatClass SelectNetWorkingPatClass(int netWorkingPatClassId)
        {
            return First<NetWorkingPatClass>(Query("SELECT * FROM NETWORKING_PAT_CLASS WHERE NETWORKING_PAT_CLASS_ID = @p0", netWorkingPatClassId));
        }
    }
}
