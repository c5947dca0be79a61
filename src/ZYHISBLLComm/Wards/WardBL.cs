/*
 * Looks up a ward through the ward DAL, either by its own id or by a department that belongs to
 * it, and passes a null result straight to the caller.
 */
using ZYHISDAL.Wards;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Wards
{
    /// <summary>
    /// 病区业务
    /// </summary>
    public class WardBL : AbstractBLL
    {
        public WardBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public WardBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按病区ID取病区，没有时为 null
        /// </summary>
        public Ward GetWardById(string wardId)
        {
            return GetDALInstance<IWardDAL>().SelectWardById(wardId);
        }
    

        /// <summary>
        /// 科室所属的病区，没有时为 null
        /// </summary>
        public Ward GetWardByUnitDeptId(string deptId)
        {
            // The lookup key is a department id, not a ward id, so a department with no ward gives
            // null.
            return GetDALInstance<IWardDAL>().SelectWardByUnitDeptId(deptId);
        }
    }
}
