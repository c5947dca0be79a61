/*
 * Reads a ward's special settings through the ward DAL and returns whatever the DAL gives, which
 * is null when the ward has none.
 */
using ZYHISDAL.Wards;
using ZYHISModel;

namespace ZYHISBLLComm.Wards
{
    /// <summary>
    /// 病区特殊设置
    /// </summary>
    public class WardSpecialBL : AbstractBLL
    {
        public WardSpecialBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 病区特殊设置，没有设置时为 null
        /// </summary>
        public WardSpecial GetWardSpecial(string wardId)
        {
            return GetDALInstance<IWardDAL>().SelectWardSpecial(wardId);
        }
    }
}
