/*
 * Plain carrier for one pushed drug change keyed by DrugSpecId; it applies nothing itself, and
 * IsInvalid reads as false when unset.
 */
namespace ZYHISModel.MCU
{
    /// <summary>
    /// 医疗社区平台推送的药品信息变更（中心药品规格ID与新的名称、规格、零售价、作废标志）
    /// </summary>
    public class MCUDrugChangeParam
    {
        public decimal DrugSpecId { get; set; }

        public string DrugName { get; set; }

        public string InputCode { get; set; }

        public string DrugSpec { get; set; }

        public decimal RetailPrice { get; set; }

        public bool IsInvalid { get; set; }
    }
}
