/*
 * Carries a stock-in bill into SaveInStorageBill, which fills in department, operator, times and
 * Due before writing the bill.
 */
using System.Data;
using ZYHISModel;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 保存入库单的参数
    /// </summary>
    public class ParamInStorage
    {
        /// <summary>
        /// After a successful save, InStorageId holds the new bill id.
        /// </summary>
        public InStorageMain InStorageMainModel { get; set; }

        /// <summary>
        /// 明细：列 DrugSpecId、PackageUnitId、BatchNo、ExpireDate、ProducAreaId、Quantity、PurchasePirce、RetailPirce、ApprovalNo、ProductionDate、DataSourceId、AbatementFromId
        /// </summary>
        public DataTable InStorageDetailTable { get; set; }

        /// <summary>
        /// 保存后即自动记账（单据直接审核通过）
        /// </summary>
        public bool IsAutoTally { get; set; }
    }
}
