/*
 * Read-only refund views over outpatient invoices. Each method passes comma-separated invoice IDs
 * (plus merged invoice IDs for the merge variant) to one IOutChargeMainDAL query and returns its
 * DataSet.
 */
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊退费发票：原发票明细与退费后重开、退出的明细
    /// </summary>
    public class InvoiceForRefundBL : AbstractBLL
    {
        public InvoiceForRefundBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 发票（ID 逗号分隔）的明细及其是否已退、重开的新明细
        /// </summary>
        public DataSet SelectNewInvoiceDetailInfoByInvoiceId(string invoiceIds)
        {
            return GetDALInstance<IOutChargeMainDAL>().SelectNewInvoiceDetailInfoByInvoiceId(invoiceIds);
        }

        /// <summary>
        /// 同上，新明细在整合后的发票中找
        /// </summary>
        public DataSet SelectNewInvoiceDetailInfoByInvoiceIdMerge(string invoiceIds, string mergedInvoiceIds)
        {
            // mergedInvoiceIds names the invoices searched for reissued details, while invoiceIds
            // still names the originals.
            return GetDALInstance<IOutChargeMainDAL>().SelectNewInvoiceDetailInfoByInvoiceIdMerge(invoiceIds, mergedInvoiceIds);
        }

        /// <summary>
        /// 发票（ID 逗号分隔）退出的负明细
        /// </summary>
        public DataSet selectRefundInvoiceDetailInfoByInvoiceId(string invoiceIds)
        {
            return GetDALInstance<IOutChargeMainDAL>().SelectRefundInvoiceDetailInfoByInvoiceId(invoiceIds);
        }
    }
}
