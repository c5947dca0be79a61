using ZYHISDAL.DICT;
using ZYHISModel;
using ZYHISModel.DICT;

namespace ZYHISBLLComm.DICT
{
    /// <summary>
    /// 联网病人类别
    /// </summary>
    public class NetWorkingPatClassBL : AbstractBLL
    {
        public NetWorkingPatClassBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 联网病人类别，没有时为 null
        /// </summary>
        public NetWorkingPatClass GetNetWorkingPatClass(int netWorkingPatClassId)
        {
            return GetDALInstance<INetWorkingPatClassDAL>().SelectNetWorkingPatClass(netWorkingPatClassId);
        }
    }
}
