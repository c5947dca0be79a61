using System.Data;
using ZYHISModel;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 保存入库单的参数
    /// </summary>
    public class ParamInStorage
    {
        public InStorageMain InStorageMainModel { get; set; }

        /// <summary>
        /// 明细：列 DrugSpecId、PackageUnitId、BatchNo、ExpireDate、ProducAreaId、Quantity、PurchasePirce、RetailPirce
        /// </summary>
        public DataTable InStorageDetailTable { get; set; }
    }
}
