using System;

namespace ZYHISModel.COMM
{
    /// <summary>
    /// 患者账户收支记录（表 PAT_ACCOUNT_RECORDS）
    /// </summary>
    public class PatAccountRecords
    {
        public decimal RecordId { get; set; }

        public decimal PatAccountId { get; set; }

        public decimal OutPatId { get; set; }

        public decimal CardId { get; set; }

        /// <summary>
        /// 收支金额（支出为负）
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// 类型：1 充值 3 消费 4 退费
        /// </summary>
        public int AmountType { get; set; }

        /// <summary>
        /// 资金属性
        /// </summary>
        public int AmountProp { get; set; }

        /// <summary>
        /// 消费（贷方）金额，记账时为负的收支金额
        /// </summary>
        public decimal CreditAmount { get; set; }

        /// <summary>
        /// 收支后的余额
        /// </summary>
        public decimal Balance { get; set; }

        public decimal InvoiceId { get; set; }

        public string OperatorId { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
