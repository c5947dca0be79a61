/*
 * Looks up a system user and that user's extended settings by user id, each method returning the
 * DAL's result unchanged.
 */
using ZYHISDAL.COMM;
using ZYHISModel;
using ZYHISModel.COMM;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 用户公共信息
    /// </summary>
    public class FaceUserComm : AbstractBLL
    {
        public FaceUserComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 用户的扩展信息，没有时为 null
        /// </summary>
        public SystemUserExtended GetOneUserSysExtendedByUserSysId(string userSysId)
        {
            return GetDALInstance<ISystemUserExtendedDAL>().SelectSystemUserExtended(userSysId);
        }

        /// <summary>
        /// 系统用户（姓名、所属科室或病区、院区、作废标志），没有时为 null
        /// </summary>
        public SystemUser GetSystemUserByIdWithFullInfo(string userSysId)
        {
            return GetDALInstance<ISystemUserDAL>().SelectSystemUserById(userSysId);
        }
    }
}
