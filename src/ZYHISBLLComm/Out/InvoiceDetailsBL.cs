/*
 * Reads back the temporary charge rows whose comma-separated AUTO_IDs PrescriptionSign returned
 * through pharmacyOrderIds, optionally limited to one prescription.
 */
using System.Data;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm.Out
{
    /// <summary>
    /// 门诊收费明细业务
    /// </summary>
    public class InvoiceDetailsBL : AbstractBLL
    {
        public InvoiceDetailsBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 处方签名时转入的收费明细（临时收费 AUTO_ID 逗号分隔），含 EXE_DEPT_ID、PRES_CODE；presCode 不为空时只取该处方的
        /// </summary>
        public DataSet QueryInvoiceDetailInfoById(string ids, string presCode)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpDs(ids, presCode);
        }
    }
}
