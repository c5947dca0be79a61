/*
 * Carries a refund confirmation both ways. The caller supplies the patient, the card and the
 * refund request ids, split into non-drug and drug lists. The handler writes the outcome back into
 * IsSuccess, Message and Error.
 */
using System.Collections.Generic;

namespace ZYHISModel.Charge
{
    /// <summary>
    /// 确认退费参数：要退的退费申请（非药品、药品），处理结果
    /// </summary>
    public class AffirmBackCostParam
    {
        /// <summary>
        /// Both lists and both strings start non-null, so ids can be added and text appended
        /// without null checks; IsSuccess starts false.
        /// </summary>
        public AffirmBackCostParam()
        {
            BackChargeArr = new List<decimal>();
            BackDrugArr = new List<decimal>();
            Message = "";
            Error = "";
        }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        /// <summary>
        /// 非药品的退费申请ID
        /// </summary>
        public List<decimal> BackChargeArr { get; set; }

        /// <summary>
        /// 药品（材料）的退费申请ID
        /// </summary>
        public List<decimal> BackDrugArr { get; set; }

        public bool IsSuccess { get; set; }

        /// <summary>
        /// 退费结果说明
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 不能退费的原因
        /// </summary>
        public string Error { get; set; }
    }
}
