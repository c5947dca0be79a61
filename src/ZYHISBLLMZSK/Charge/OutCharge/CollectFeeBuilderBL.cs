/*
 * Turns pending temporary charges into one invoice and records top-ups to a patient account.
 * CreateCollectFee checks that the net payments match the amount due, hands the charges and
 * payments to FaceOutPrepay on a new Transfer, and commits with ExecuteAll. SavePatPrePayInfo and
 * EmergencyRechargeInfo both go through Recharge. Recharge checks the amount and the account,
 * builds a prepayment record with one payment row, and lets FaceCash write it on the caller's
 * transfer. The emergency path also adds the amount to the account's virtual balance on that same
 * transfer.
 */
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
            // Net paid is received minus change, summed over payments. For example, In 100 Out 20
            // plus In 30 Out 0 gives 110, which must equal the sum of GetAmount exactly; otherwise
            // the method throws before anything is built.
            decimal paid = payments.Sum(p => p.InAmount - p.OutAmount);
            if (paid != getAmount)
            {
                throw new Exception("支付金额" + paid + "与应收金额" + getAmount + "不符");
            }
            // A fresh Transfer keeps this collection in its own unit of work. On any exception
            // that transfer is rolled back and the error is rethrown.
            Transfer tran = new Transfer();
            try
            {
                ParamCardPayResult result = new FaceOutPrepay(tran, hisDataObj)
                    .CashTmpChargeToInvoiceForWebService(collectFeeModel.OutOrderChargeTmps, collectFeeModel.OutPatId, false, payments);
                // Only one invoice comes out, so invoiceIds has one element and billNo is the same
                // ID as text. outInvoiceBLs stays the empty list set above.
                invoiceIds = new[] { result.outChargeMain.InvoiceId };
                billNo = result.outChargeMain.InvoiceId.ToString();
            }
            catch (Exception)
            {
                tran.RollbackTran();
                throw;
            }
            // The return value is the commit result. The out values are already set even when this
            // returns false.
            return tran.ExecuteAll();
        }

        public decimal SavePatPrePayInfo(decimal patId, decimal amount, int payType, OutPAT outPat, ITransfer transfer)
        {
            return Recharge(patId, amount, payType, outPat, transfer, 1);
        }

        public decimal EmergencyRechargeInfo(decimal patId, decimal amount, int payType, OutPAT outPat, ITransfer transfer)
        {
            decimal prepayId = Recharge(patId, amount, payType, outPat, transfer, 5);
            // This runs after Recharge on the same caller-owned transfer, and neither write is
            // committed here.
            GetDALInstance<ZYHISDAL.Charge.IPatAccountDAL>(transfer).AddVirtualBalance(patId, amount);
            return prepayId;
        }

        /// <summary>
        /// 按支付方式 payType 给患者账户充值 amount（资金属性 1 预交金）
        /// </summary>
        private decimal Recharge(decimal patId, decimal amount, int payType, OutPAT outPat, ITransfer transfer, int prepayType)
        {
            // Zero and negative amounts are refused before any lookup or write.
            if (amount <= 0)
            {
                throw new Exception("充值金额须大于 0");
            }
            // The account is read on the caller's transfer by patient ID; a patient without an
            // account cannot be topped up.
            ZYHISModel.COMM.PatAccount account = GetDALInstance<ZYHISDAL.Charge.IPatAccountDAL>(transfer).SelectPatAccountByOutPatId(patId);
            if (account == null)
            {
                throw new Exception("患者没有账户");
            }
            // Every top-up gets the same fixed values here: PrepayProp 1 and the -1 fields. Only
            // PrepayType differs: 1 from SavePatPrePayInfo and 5 from EmergencyRechargeInfo.
            OutPrepayRecord prepay = new OutPrepayRecord
            {
                PatId = patId, CardId = outPat.OutCardId, PatAccountId = account.PatAccountId, HospitalId = hisDataObj.HospitalId, PrepayType = prepayType,
                PrepayProp = 1, Amount = amount, CasherId = hisDataObj.UserSysId, CasherDeptId = hisDataObj.DeptId, CreateTime = hisDataObj.DateTimeNow,
                PrepayIdBack = -1, WorkStationId = hisDataObj.WorkStationId, TallySerial = -1, TallySerialDept = -1, TallySerialFinance = -1
            };
            List<OutPrepayPaymentRecord> payments = new List<OutPrepayPaymentRecord>
            {
                new OutPrepayPaymentRecord { PayTypeId = payType, Amount = amount, CreateTime = hisDataObj.DateTimeNow }
            };
            // FaceCash receives one payment row for the whole amount and an account entry for the
            // same amount. Its result is returned as the prepayment ID.
            return new FaceCash(hisDataObj, transfer).ExCardRecharge(payments, prepay,
                new ZYHISBLLComm.CardPayment.ParamAddPatAccountRecords { PatId = patId, CardId = outPat.OutCardId, Amount = amount, AmountProp = 1, AmountType = 1 });
        }
    }
}
