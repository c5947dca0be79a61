/*
 * Input and output of a refund request. Quantities are keyed by invoice detail id or by outpatient
 * order detail id. Physical-exam package codes map to comma-separated invoice detail ids, and
 * Error returns any failure text.
 */
using System.Collections.Generic;

namespace ZYHISModel.Charge
{
    /// <summary>
    /// 退费申请参数：发票明细ID → 数量；处理后的错误信息与体检组合项目
    /// </summary>
    public class ReqBackCostParam
    {
        /// <summary>
        /// All dictionaries start empty rather than null; a repeated key overwrites through the
        /// indexer but throws through Add.
        /// </summary>
        public ReqBackCostParam()
        {
            InvoiceAryy = new Dictionary<decimal, decimal>();
            Aryy = new Dictionary<decimal, decimal>();
            PhysicalArray = new Dictionary<decimal, string>();
            Error = "";
        }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        /// <summary>
        /// 发票明细ID → 申请（取消）数量
        /// </summary>
        public Dictionary<decimal, decimal> InvoiceAryy { get; set; }

        /// <summary>
        /// 门诊医嘱明细ID（OUT_ORDER_ID）→ 申请数量
        /// </summary>
        public Dictionary<decimal, decimal> Aryy { get; set; }

        /// <summary>
        /// 体检组合项目编码 → 其发票明细ID（逗号分隔）
        /// </summary>
        public Dictionary<decimal, string> PhysicalArray { get; set; }

        public string Error { get; set; }
    }
}
