using ZYHISBLLComm;
using ZYHISDAL.In;
using ZYHISModel;
using ZYHISModel.IN;

namespace ZYHISBLLHSZ.Comm
{
    /// <summary>
    /// 陪护人
    /// </summary>
    public class CaregiversInfoBL : AbstractBLL
    {
        public CaregiversInfoBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 陪护人（有效或已作废），没有时为 null
        /// </summary>
        public CaregiversInfo GetCaregiversInfoById(decimal caregiversId)
        {
            return GetDALInstance<ICaregiversInfoDAL>().SelectCaregiversInfoById(caregiversId);
        }
    }
}
