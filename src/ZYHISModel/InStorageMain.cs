/*
 * Describes the header of a stock-in document: target department, supplier, buyer, total due,
 * creation, tally and audit steps, plus flags for returns and external origin. Its lines are
 * InStorageDetail objects carrying the same InStorageId. Several properties serve the editing
 * screen only and are not stored, so setting them persists nothing.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 入库单（表 IN_STORAGE_MAIN）：1 外购入库 10 外来药（退库为负数量）
    /// </summary>
    public class InStorageMain
    {
        public decimal InStorageId { get; set; }

        public int InStorageClassId { get; set; }

        public string DeptId { get; set; }

        public int FirmId { get; set; }

        public string BuyerId { get; set; }

        /// <summary>
        /// Due is a stored total and is not summed from the detail lines here.
        /// </summary>
        public decimal Due { get; set; }

        public string Memo { get; set; }

        public string OperatorId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// IsTally pairs with TallyOperatorId and TallyTime, and AuditStatus with AuditorId and
        /// AuditTime, but the class does not require the operator and time to be set when the flag
        /// or status is.
        /// </summary>
        public bool IsTally { get; set; }

        public string TallyOperatorId { get; set; }

        public DateTime TallyTime { get; set; }

        public int AuditStatus { get; set; }

        public string AuditorId { get; set; }

        public DateTime AuditTime { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 入库单号（不存）
        /// </summary>
        public string InStorageCode { get; set; }

        public string DrugType { get; set; }

        public string ReceiverId { get; set; }

        public string ProcurementId { get; set; }

        public string BuyerName { get; set; }

        public string Source { get; set; }

        /// <summary>
        /// 退库单
        /// </summary>
        public bool IsAbatement { get; set; }

        /// <summary>
        /// 2 医疗社区（外来）入库单
        /// </summary>
        public int DataSource { get; set; }

        /// <summary>
        /// 以下为界面沿用的项，不存：附加费、结账、药品账、作废、业务员、自定义、备注类别
        /// </summary>
        public decimal Surcharge { get; set; }

        public bool IsSettleAccounts { get; set; }

        public string SettleAccountsOperatorId { get; set; }

        public decimal DrugTallyId { get; set; }

        public bool IsInvalid { get; set; }

        public string SalesMan { get; set; }

        public string MainCustom0 { get; set; }

        public string MainCustom1 { get; set; }

        public string MainCustom2 { get; set; }

        public string MemoClass { get; set; }
    }
}
