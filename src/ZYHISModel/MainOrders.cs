namespace ZYHISModel
{
    /// <summary>
    /// 门诊主医嘱（表 MAIN_ORDERS）
    /// </summary>
    public class MainOrders
    {
        public decimal MainOrderId { get; set; }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public decimal RegisterId { get; set; }

        public decimal DocRegisterId { get; set; }

        public string DocSysId { get; set; }

        public string PresCode { get; set; }
    }
}
