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
    }
}
