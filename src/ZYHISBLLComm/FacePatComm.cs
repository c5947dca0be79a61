using System;
using System.Data;
using ZYHISDAL.In;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 患者公共查询
    /// </summary>
    public class FacePatComm : AbstractBLL
    {
        public FacePatComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FacePatComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按ID取有效的门诊患者（带性别名称），没有时为 null
        /// </summary>
        public OutPAT GetSingleOutPATById(decimal outPatId)
        {
            return GetDALInstance<ZYHISDAL.Out.IOutPatDAL>().SelectOutPat(outPatId, 0);
        }

        /// <summary>
        /// 按入院ID、在院状态取住院患者信息
        /// </summary>
        public DataSet InPatInfoQueryByPatInHosId(string patInHosId, string patInStatus)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoByPatInHosId(Convert.ToDecimal(patInHosId), Convert.ToInt32(patInStatus));
        }

        /// <summary>
        /// 按住院号（已加单引号、逗号连起）、在院状态取住院患者信息
        /// </summary>
        public DataSet InPatInfoQueryByPatInHosCode(string patInHosCodes, string patInStatus)
        {
            return GetDALInstance<IInPatsDAL>().SelectInPatInfoByPatInHosCodes(patInHosCodes, Convert.ToInt32(patInStatus));
        }

        /// <summary>
        /// 按入院ID取入院记录，没有时为 null
        /// </summary>
        public PatInHospital GetPatInHospital(decimal patInHosId)
        {
            return GetDALInstance<IInPatsDAL>().SelectPatInHospital(patInHosId);
        }

        /// <summary>
        /// 按卡号、卡类型取正常卡，没有时为 null
        /// </summary>
        public OutCards GetOutCards(string outCardNo, int cardType)
        {
            return GetDALInstance<IOutCardsDAL>().SelectOutCards(outCardNo, cardType, 0);
        }
    }
}
