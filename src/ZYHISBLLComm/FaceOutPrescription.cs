using System.Linq;
using ZYHISBLLComm.Order;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊处方公共业务
    /// </summary>
    public class FaceOutPrescription : AbstractBLL
    {
        public FaceOutPrescription(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 把处方诊断（主诊断在前）记到处方的各主医嘱
        /// </summary>
        public void ProcessDiagnose(ParamMainOrders param)
        {
            if (param.MainOrdersList.Count == 0)
            {
                return;
            }
            string ids = StringHelper.GetStrJoinFromList(param.MainOrdersList.Select(m => m.MainOrderId), ",");
            GetDALInstance<IMainOrderDAL>().UpdateDiagnoseNames(ids, string.Join(",", param.Diagnose.Values));
        }

        /// <summary>
        /// 修改处方（'处方号',…）的诊断
        /// </summary>
        public bool ModifyOutPrescriptionInfoDiagnosis(string quotedPresCodes, OutPrescriptionInfo info)
        {
            return GetDALInstance<IMainOrderDAL>().UpdatePrescriptionDiagnosis(quotedPresCodes, info);
        }
    }
}
