using System.Collections.Generic;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;
using System.Linq;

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

        public FaceDiagnose(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 一次医生接诊（医生挂号ID）已下的门诊诊断，后下的在前
        /// </summary>
        public List<OutPatDiagnose> GetOutPatDiagnoseByRegisterIdPast(decimal docRegisterId)
        {
            return GetDALInstance<IOutPatDiagnoseDAL>().SelectOutPatDiagnoseByDocRegisterId(docRegisterId).ToList();
        }

        /// <summary>
        /// 一次挂号下某医生的门诊诊断，没有时为 null
        /// </summary>
        public OutPatDiagnose GetOutPatDiagnoseByRegisterIdAndDocId(decimal registerId, string docId)
        {
            return GetDALInstance<IOutPatDiagnoseDAL>().SelectOutPatDiagnoseByRegisterId(registerId, docId);
        }

        /// <summary>
        /// 新下门诊诊断（含就诊方式），并改挂号的初诊标志与（允许时）挂号类别；成功时为 ""
        /// </summary>
        public string AddOutPatDiagnose(ParamAddOutPatDiagnose param, ref string sql)
        {
            param.OutPatDiagnoseModel.OutPatId = param.OutPatId.ToString();
            param.OutPatDiagnoseModel.AutoId = GetDALInstance<IOutPatDiagnoseDAL>().InsertOutPatDiagnose(param.OutPatDiagnoseModel, VisitColumns(param));
            return SaveRegister(param);
        }

        /// <summary>
        /// 改已下的门诊诊断（按 AutoId），同 AddOutPatDiagnose 处理挂号；成功时为 ""
        /// </summary>
        public string ModiOutPatDiagnose(ParamAddOutPatDiagnose param, ref string sql)
        {
            param.OutPatDiagnoseModel.OutPatId = param.OutPatId.ToString();
            if (!GetDALInstance<IOutPatDiagnoseDAL>().UpdateOutPatDiagnose(param.OutPatDiagnoseModel, VisitColumns(param)))
            {
                return "修改门诊诊断失败！";
            }
            return SaveRegister(param);
        }

        /// <summary>
        /// 就诊方式：初诊、病危、症状、门诊处置
        /// </summary>
        private static object[] VisitColumns(ParamAddOutPatDiagnose param)
        {
            return new object[] { "FLAG_FIRST", param.FlagFirst, "FLAG_SERIOUS", param.FlagSerious, "OUT_DEAL_ID", param.outDealId,
                "OUT_DEAL_MEMO", param.OutDealMemo, "SYMPTOMS", param.Symptoms == null ? "" : string.Join(",", param.Symptoms) };
        }

        private string SaveRegister(ParamAddOutPatDiagnose param)
        {
            int registerClassId = param.IsCanCancelOrUpdateRegisterClassCharge == "1" ? param.RegisterClassId : -1;
            GetDALInstance<IRegisterDAL>().UpdateRegisterForDiagnose(param.OutPatDiagnoseModel.RegisterId, param.FlagFirst == 1, registerClassId);
            return "";
        }
    }
}
