/*
 * Maps a local pricing item ChargeId to its central CenterChargeId within one HospitalId.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 院区本地计价项目与中心计价项目的对照（表 CHARGE_VS_MCU_CHARGES）
    /// </summary>
    public class ChargeVsMcuCharges
    {
        public string HospitalId { get; set; }

        public decimal ChargeId { get; set; }

        public decimal CenterChargeId { get; set; }
    }
}
