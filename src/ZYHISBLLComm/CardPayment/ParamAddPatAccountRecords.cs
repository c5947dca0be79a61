namespace ZYHISBLLComm.CardPayment
{
    /// <summary>
    /// 记账本参数：患者、卡、金额（支出为负）、资金属性、收支类型
    /// </summary>
    public class ParamAddPatAccountRecords
    {
        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public decimal Amount { get; set; }

        public int AmountProp { get; set; }

        /// <summary>
        /// 1 充值 3 消费 4 退费
        /// </summary>
        public int AmountType { get; set; }

        /// <summary>
        /// 票据号
        /// </summary>
        public string BillCode { get; set; }
    }
}
