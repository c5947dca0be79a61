using System.Collections.Generic;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊处方业务
    /// </summary>
    public abstract class AbstractOutPrescription : AbstractBLL
    {
        protected AbstractOutPrescription(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 签名前检查：result[0] 为 "OK" 时可签名，否则 result[1] 为原因
        /// </summary>
        public abstract void ProcessSpBeforeSign(decimal patId, string presCode, ref string[] result);

        /// <summary>
        /// 签名处方中未签名的医嘱，pharmacyOrderIds 返回签名的主医嘱ID；没有可签名的医嘱时 errorMsg 为原因
        /// </summary>
        public abstract bool PrescriptionSign(decimal patId, decimal registerId, string presCode, string prescriptionType, ref string errorMsg, string signSource,
            decimal docRegisterId, bool isCheckStock, ref List<decimal> pharmacyOrderIds, string isEmergency, string isPrint, bool isAutoSend);
    }
}
