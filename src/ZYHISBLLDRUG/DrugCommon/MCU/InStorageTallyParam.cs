/*
 * Groups the scan results for every detail of one external receipt, together with the platform's
 * string id and the local decimal receipt id.
 */
using System.Collections.Generic;

namespace ZYHISBLLDRUG.DrugCommon.MCU
{
    /// <summary>
    /// 外来入库单的记账参数：平台单据ID、本地入库单ID、各明细的扫码结果
    /// </summary>
    public class InStorageTallyParam
    {
        public InStorageTallyParam()
        {
            // Starts with an empty list so callers can add scan results directly.
            InStorageScanParams = new List<InStorageScanParam>();
        }

        public string McuInStorageId { get; set; }

        public decimal InStorageId { get; set; }

        public List<InStorageScanParam> InStorageScanParams { get; set; }
    }
}
