/*
 * One mapping row made only of settable properties; the center fields and the local fields are
 * independent, and nothing here checks that both sides are filled.
 */
namespace ZYHISModel.DrugShare
{
    /// <summary>
    /// 中心药品规格与本地药品规格的对照（表 CENTER_VS_LOCAL_DRUG）
    /// </summary>
    public class CenterVsLocalDrugs
    {
        public decimal CenterDrugSpecId { get; set; }

        public decimal CenterDrugId { get; set; }

        public string CenterDrugName { get; set; }

        public string CenterDrugSpec { get; set; }

        public decimal LocalDrugId { get; set; }

        public decimal LocalDrugSpecId { get; set; }

        public string LocalDrugSpec { get; set; }
    }
}
