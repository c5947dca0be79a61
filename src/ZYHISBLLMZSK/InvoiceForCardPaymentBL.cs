/*
 * Read-only invoice queries used around card payment: an invoice's details, per-item totals of
 * normal invoices, and the invoice details matching given order IDs. Each is delegated to one
 * IOutChargeMainDAL query.
 */
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLMZSK
{
    public class InvoiceForCardPaymentBL : AbstractBLL, IInvoiceForCardPaymentBL
    {
        public InvoiceForCardPaymentBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 发票的明细；flag 调用方均传 "1"
        /// </summary>
        public DataSet GetInvoiceDetailsForCardPayment(decimal invoiceId, string flag)
        {
            return GetDALInstance<IOutChargeMainDAL>().SelectInvoiceDetails(invoiceId);
        }

        /// <summary>
        /// 正常发票按发票项目的合计（打印用）：患者（-1 不限）、发票号（空不限）、isOpenSelDate 为 1 时开票时间在范围内、院区（空不限）、
        /// isCardPayType（-1 不限，1 卡支付，0 非卡支付）。列见 IOutChargeMainDAL.SelectInvoiceItemSums
        /// </summary>
        public DataSet QueryInvoiceMainInfo(decimal outPatId, string invoiceCode, int isOpenSelDate, System.DateTime beginTime, System.DateTime endTime,
            string hospitalId, int isCardPayType)
        {
            // isOpenSelDate becomes a bool here, so only exactly 1 applies the time range; 0, 2 or
            // -1 all ignore it. Example: 1 with a one-day range limits the totals to invoices
            // issued that day.
            return GetDALInstance<IOutChargeMainDAL>().SelectInvoiceItemSums(outPatId, invoiceCode, isOpenSelDate == 1, beginTime, endTime, hospitalId, isCardPayType);
        }

        /// <summary>
        /// 患者门诊医嘱明细（ID 逗号分隔）在正常发票中的明细：ORDER_ID、INVOICE_DETAIL_ID
        /// </summary>
        public DataSet QueryInvoiceDetailsInfo(decimal outPatId, string outOrderIds)
        {
            // outOrderIds passes through as the comma-separated text.
            return GetDALInstance<IOutChargeMainDAL>().SelectValidDetailsByOrderIds(outPatId, outOrderIds);
        }
    }
}
