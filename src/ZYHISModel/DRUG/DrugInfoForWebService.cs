/*
 * Flat drug record for outside use, holding codes, names and input code, production area and
 * dosage form. AmountPerPackage relates the small measure unit to the large one, and the record
 * also carries the shelf name.
 */
namespace ZYHISModel.DRUG
{
    /// <summary>
    /// 对外同步的药品信息
    /// </summary>
    public class DrugInfoForWebService
    {
        public string DrugCode { get; set; }

        public string DrugName { get; set; }

        public string InputCode { get; set; }

        public string ProducAreaId { get; set; }

        public string ProducAreaName { get; set; }

        public string DrugFormName { get; set; }

        public string PackageSpec { get; set; }

        public string MeasureUnitName { get; set; }

        public string MaxMeasureUnitName { get; set; }

        public int AmountPerPackage { get; set; }

        public string DrugShelfName { get; set; }
    }
}
