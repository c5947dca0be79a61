using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISModel;
using ZYHISModel.Charge;
using ZYUtilTools;

namespace ZYHISBLLMZSK.Charge.OutCharge
{
    /// <summary>
    /// 门诊收款：临时收费开成一张发票（FaceOutPrepay），各支付方式记支付，卡（账户）支付（支付方式 2）的部分从账户扣款
    /// </summary>
    public class CollectFeeBuilderBL : AbstractBLL, ICollectFeeBuilderBL
    {
        public CollectFeeBuilderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public bool CreateCollectFee(out decimal[] invoiceIds, OutCollectFeeModelBL collectFeeModel, IList<OutPayment> payments, WorkStation workStation,
            string operatorId, string memo, out IList<IOutInvoiceBL> outInvoiceBLs, out string billNo)
        {
            outInvoiceBLs = new List<IOutInvoiceBL>();
            decimal getAmount = collectFeeModel.OutOrderChargeTmps.Sum(t => t.GetAmount);
            decimal paid = payments.Sum(p => p.InAmount - p.OutAmount);
            if (paid != getAmount)
            {
                throw new Exception("支付金额" + paid + "与应收金额" + getAmount + "不符");
            }
            Transfer tran = new Transfer();
            try
            {
                ParamCardPayResult result = new FaceOutPrepay(tran, hisDataObj)
                    .CashTmpChargeToInvoiceForWebService(collectFeeModel.OutOrderChargeTmps, collectFeeModel.OutPatId, false, payments);
                invoiceIds = new[] { result.outChargeMain.InvoiceId };
                billNo = result.outChargeMain.InvoiceId.ToString();
            }
            catch (Exception)
            {
                tran.RollbackTran();
                throw;
            }
            return tran.ExecuteAll();
        }
    }
}
