/*
 * Carries a stock-out bill's header and detail lines between two departments.
 */
using System.Collections.Generic;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 保存出库单的参数
    /// </summary>
    public class ParamStockRemvoalBillSave
    {
        /// <summary>
        /// 入库（请领）科室
        /// </summary>
        public string DeptIn { get; set; }

        /// <summary>
        /// 出库科室
        /// </summary>
        public string DeptOut { get; set; }

        /// <summary>
        /// 出库类型
        /// </summary>
        public int OutClassId { get; set; }

        public string Mark { get; set; }

        public bool IsRefund { get; set; }

        /// <summary>
        /// No constructor sets Details, so it stays null until the caller assigns it.
        /// </summary>
        public List<ParamStockRemvoalDetail> Details { get; set; }

        /// <summary>
        /// 领药人、是否急用、建单人（出库单不记）
        /// </summary>
        public string RecipientId { get; set; }

        /// <summary>
        /// Like RecipientId, this is carried with the request but not stored on the stock-out bill.
        /// </summary>
        public bool IsEmergent { get; set; }

        public string CreateBillOperator { get; set; }
    }
}
