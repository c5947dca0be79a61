using System.Collections.Generic;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm.Diagnose
{
    /// <summary>
    /// 诊断业务
    /// </summary>
    public class FaceDiagnose : AbstractBLL
    {
        public FaceDiagnose(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 一次挂号已下的门诊诊断，后下的在前
        /// </summary>
        public IList<OutPatDiagnose> GetOutPatDiagnoseByRegisterIdPast(decimal registerId)
        {
            return GetDALInstance<IOutPatDiagnoseDAL>().SelectOutPatDiagnoseByRegisterId(registerId);
        }
    }
}
