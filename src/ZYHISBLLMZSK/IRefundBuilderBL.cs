using System.Collections.Generic;
using ZYHISModel;
using ZYHISModel.Charge;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊退费（重开发票）
    /// </summary>
    public interface IRefundBuilderBL
    {
        /// <summary>
        /// 卡支付的发票医保结算后退现金：按医保支付重开发票，医保支付的部分退回账户
        /// </summary>
        ResultOutRefund CardPayInvoiceResCash(decimal invoiceId, List<OutPayment> medPayments, string netBillNo);
    }
}
