/*
 * Gets a tooth position's image through the order DAL. The tooth ID is passed through unchanged,
 * and the DAL's result is returned as is.
 */
using ZYHISDAL.Order;
using ZYHISModel;

namespace ZYHISBLLComm.DentalPosition
{
    /// <summary>
    /// 牙位业务
    /// </summary>
    public class DentalPositionBLL : AbstractBLL
    {
        public DentalPositionBLL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 牙位的牙位图，没有时为 ""
        /// </summary>
        public string GetDentalPositionImgByToothId(string toothId)
        {
            return GetDALInstance<IMainOrderDAL>().SelectDentalPositionImg(toothId);
        }
    }
}
