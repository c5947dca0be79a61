/*
 * Reissues a card-paid invoice after a medical-insurance settlement. It first checks that
 * insurance payments were passed and that the invoice has a card payment. It then has
 * FaceOutPrepay refund and reissue the invoice inside a new Transfer and commits that Transfer.
 * Any failure rolls the Transfer back and rethrows the exception, so a result is returned only
 * after a successful commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.Charge;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    public class RefundBuilderBL : AbstractBLL, IRefundBuilderBL
    {
        /// <summary>
        /// 卡（患者账户）支付的支付方式
        /// </summary>
        private const int PayTypeCard = 2;

        public RefundBuilderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 发票须为正常、有卡支付的发票，且须有医保支付；红冲原发票（全额退回账户）后按原明细重开，新发票先由医保支付（记医保结算单号），
        /// 余下从账户扣款，即医保支付的部分退回账户。成功时 PrintInvoiceIdList 为新发票ID
        /// </summary>
        public ResultOutRefund CardPayInvoiceResCash(decimal invoiceId, List<OutPayment> medPayments, string netBillNo)
        {
            // This check runs before any transaction is opened, so an empty list fails without
            // touching the database.
            if (medPayments.Count == 0)
            {
                throw new Exception("没有医保结算的支付");
            }
            // The check only asks whether any payment row has pay type 2, so an invoice that mixes
            // card payments with other kinds still passes.
            if (!GetDALInstance<IOutChargeMainDAL>().SelectOutChargePays(invoiceId).Any(p => p.PayType == PayTypeCard))
            {
                throw new Exception("发票" + invoiceId + "不是卡支付的发票");
            }
            ITransfer tran = new Transfer();
            try
            {
                // The empty dictionary is the per-item refund map; here only the insurance
                // payments and the settlement number drive the reissue.
                OutChargeMain reissue = new FaceOutPrepay(tran, hisDataObj).RefundInvoice(invoiceId, new Dictionary<decimal, decimal>(), medPayments, netBillNo);
                if (!tran.ExecuteAll())
                {
                    throw new Exception("发票" + invoiceId + "退费重开保存失败");
                }
                return new ResultOutRefund { IsSucess = true, PrintInvoiceIdList = reissue.InvoiceId.ToString() };
            }
            catch (Exception)
            {
                // The Transfer is rolled back and the same exception is rethrown, so callers see
                // the original error rather than a failed ResultOutRefund.
                tran.RollbackTran();
                throw;
            }
        }
    }
}
