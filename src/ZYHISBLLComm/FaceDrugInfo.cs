using ZYHISDAL.DICT;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 药品信息
    /// </summary>
    public class FaceDrugInfo : AbstractBLL
    {
        public FaceDrugInfo(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 药品的自定义分类（患者用药权限按它过滤），没有时为 ""
        /// </summary>
        public string getDrugPermissionAndCustomClassIficationSimpleCall(string drugId)
        {
            return GetDALInstance<IDrugDAL>().SelectCustomClassificationId(decimal.Parse(drugId));
        }
    }
}
