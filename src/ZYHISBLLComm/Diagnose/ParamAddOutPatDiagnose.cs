/*
 * Carries the inputs for saving an outpatient diagnosis: the diagnosis model, the visit columns
 * written by VisitColumns, and the switches SaveRegister reads to decide on registration fees.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm.Diagnose
{
    /// <summary>
    /// 保存门诊诊断的参数
    /// </summary>
    public class ParamAddOutPatDiagnose
    {
        public decimal OutPatId { get; set; }

        public OutPatDiagnose OutPatDiagnoseModel { get; set; }

        /// <summary>
        /// 1 初诊
        /// </summary>
        public int FlagFirst { get; set; }

        /// <summary>
        /// 1 病危
        /// </summary>
        public int FlagSerious { get; set; }

        /// <summary>
        /// "1" cancels the registration fee, but only takes effect when
        /// IsCanCancelOrUpdateRegisterClassCharge is also "1".
        /// </summary>
        public string IsCancelCharge { get; set; }

        public List<decimal> Symptoms { get; set; }

        /// <summary>
        /// 门诊处置方式
        /// </summary>
        public int outDealId { get; set; }

        public string OutDealMemo { get; set; }

        /// <summary>
        /// When true, SaveRegister takes the registration fee if none is already held.
        /// </summary>
        public bool IsCharge { get; set; }

        public int RegisterClassId { get; set; }

        /// <summary>
        /// "1" 时可改挂号类别
        /// </summary>
        public string IsCanCancelOrUpdateRegisterClassCharge { get; set; }
    }
}
