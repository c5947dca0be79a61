/*
 * Maps a local OrderId to its central CenterOrderId within one HospitalId.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 院区本地医嘱与中心医嘱的对照（表 ORDER_VS_MCU_ORDERS）
    /// </summary>
    public class OrderVsMcuOrders
    {
        public string HospitalId { get; set; }

        public decimal OrderId { get; set; }

        public decimal CenterOrderId { get; set; }
    }
}
