using System.Collections.Generic;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊处方业务
    /// </summary>
    public class OutPrescriptionBL : AbstractOutPrescription
    {
        public OutPrescriptionBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public override void ProcessSpBeforeSign(decimal patId, string presCode, ref string[] result)
        {
            bool hasOrders = GetDALInstance<IMainOrderDAL>().SelectMainOrderIdListForPrescriptionStatus(patId, presCode, -1).Count > 0;
            result[0] = hasOrders ? "OK" : "NO";
            result[1] = hasOrders ? "" : "处方[" + presCode + "]没有要签名的医嘱！";
        }

        public override bool PrescriptionSign(decimal patId, decimal registerId, string presCode, string prescriptionType, ref string errorMsg, string signSource,
            decimal docRegisterId, bool isCheckStock, ref List<decimal> pharmacyOrderIds, string isEmergency, string isPrint, bool isAutoSend)
        {
            IList<decimal> signed = GetDALInstance<IMainOrderDAL>().SignPrescription(patId, presCode, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
            pharmacyOrderIds.AddRange(signed);
            if (signed.Count == 0)
            {
                errorMsg = "处方[" + presCode + "]没有要签名的医嘱！";
            }
            return signed.Count > 0;
        }
    }
}
