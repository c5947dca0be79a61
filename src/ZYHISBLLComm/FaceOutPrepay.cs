/*
 * Turns a patient's outpatient temporary charges into an invoice with detail rows and payment
 * rows, and refunds an invoice by writing a full negative copy plus, when part remains, a reissued
 * invoice. Charging first reloads and validates each temporary charge by id. It then checks the
 * account balance plus credit line for the card share, inserts the invoice, copies each temporary
 * charge to a detail row and deletes it, and records the payments. Card payments also post to the
 * patient account through Pay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISDAL;
using ZYHISDAL.Charge;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.Charge;
using ZYHISModel.COMM;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 门诊预交金（患者账户）收费与退费
    /// </summary>
    public class FaceOutPrepay : AbstractBLL
    {
        /// <summary>
        /// 发票支付方式（OUT_CHARGE_PAY.PAY_TYPE_ID）：1 现金 2 卡（患者账户）支付
        /// </summary>
        private const int PayTypeCash = 1;
        private const int PayTypeCard = 2;

        /// <summary>
        /// 账户收支类型（PAT_ACCOUNT_RECORDS.AMOUNT_TYPE）：3 消费（退费退回账户为正）
        /// </summary>
        private const int AmountTypeConsumption = 3;

        /// <summary>
        /// 冲销（负）发票的类型为原类型加上此数
        /// </summary>
        private const int InvoiceTypeRefund = 40000;

        /// <summary>
        /// A null context is replaced by a new one created with the database's current time.
        /// </summary>
        public FaceOutPrepay(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj ?? new HISDataObj(DataBaseInfo.GetDataBaseNow()))
        {
        }

        /// <summary>
        /// 把患者的临时收费（按 AutoId 取库中的行）开成一张发票：每条转为一条发票明细并删去；
        /// isCardPay 时从患者账户扣去实收金额并记账（余额加信用额度须够），否则记为现金支付
        /// </summary>
        public ParamCardPayResult CashTmpChargeToInvoiceForWebService(IList<OutOrderChargeTmp> chargeTmpList, decimal patId, bool isCardPay)
        {
            return CashTmpChargeToInvoiceForWebService(chargeTmpList, patId, isCardPay, null);
        }

        /// <summary>
        /// 同上，支付按 payments 各记一笔（收款减找零），其中卡支付（支付方式 2）的部分从患者账户扣去；payments 为 null 时按 isCardPay 整单一笔
        /// </summary>
        public ParamCardPayResult CashTmpChargeToInvoiceForWebService(IList<OutOrderChargeTmp> chargeTmpList, decimal patId, bool isCardPay, IList<OutPayment> payments)
        {
            if (payments == null)
            {
                // Without payments, the balance is always checked.
                return CashTmpChargeToInvoice(chargeTmpList, patId, isCardPay, true);
            }
            return CashTmpChargeToInvoice(chargeTmpList, patId, payments);
        }

        /// <summary>
        /// 同上；isCheckBalance 为 false 时卡支付不查余额（不够时账户欠费）
        /// </summary>
        public ParamCardPayResult CashTmpChargeToInvoice(IList<OutOrderChargeTmp> chargeTmpList, decimal patId, bool isCardPay, bool isCheckBalance)
        {
            List<OutOrderChargeTmp> tmps = LoadChargeTmps(chargeTmpList, patId);
            // The single payment equals the summed receivable GetAmount, so the amount paid always
            // matches what is due.
            OutPayment payment = new OutPayment { PayType = isCardPay ? PayTypeCard : PayTypeCash, InAmount = tmps.Sum(t => t.GetAmount) };
            return CreateInvoice(tmps, patId, new List<OutPayment> { payment }, isCheckBalance);
        }

        /// <summary>
        /// 同上，按给定的各支付方式收取：支付合计（收款减找零）须等于应收，卡支付（支付方式 2）从账户扣款
        /// </summary>
        public ParamCardPayResult CashTmpChargeToInvoice(IList<OutOrderChargeTmp> chargeTmpList, decimal patId, IList<OutPayment> payments)
        {
            List<OutOrderChargeTmp> tmps = LoadChargeTmps(chargeTmpList, patId);
            decimal getAmount = tmps.Sum(t => t.GetAmount);
            // Each payment counts money received minus change. Example: cash 100 with 20.50 change
            // plus card 30 pays 109.50. That must equal the receivable exactly, or the call throws
            // before anything is written.
            decimal paid = payments.Sum(p => p.InAmount - p.OutAmount);
            if (paid != getAmount)
            {
                throw new Exception("支付金额" + paid + "与应收金额" + getAmount + "不符");
            }
            // This path always checks the balance.
            return CreateInvoice(tmps, patId, payments, true);
        }

        /// <summary>
        /// 退费（红冲重开）：原发票置为已退，开一张全额负发票（明细、支付均取负，类型加 40000）退回原支付，卡支付退回账户；
        /// 明细减去 refundQuantities（发票明细ID → 退费数量）后仍有剩余的，重开一张新发票（明细指向原明细），按原发票的支付方式
        /// （有卡支付时为卡）从账户等收取，原明细上申请中的退费申请移到新明细上。medPayments 不为空时新发票由这些（医保）支付先付，余下按原方式收，记医保结算单号。
        /// 返回重开的发票，全退时为 null
        /// </summary>
        public OutChargeMain RefundInvoice(decimal invoiceId, IDictionary<decimal, decimal> refundQuantities, IList<OutPayment> medPayments, string networkBillNo)
        {
            IOutChargeMainDAL mainDAL = GetDALInstance<IOutChargeMainDAL>();
            IOutChargeCureDAL cureDAL = GetDALInstance<IOutChargeCureDAL>();
            OutChargeMain main = mainDAL.SelectChargeMainById(invoiceId);
            // Only an invoice with status 0 and a type below 40000, so not itself a refund, can be
            // refunded.
            if (main == null || main.InvoiceStatus != 0 || main.InvoiceType >= InvoiceTypeRefund)
            {
                throw new Exception("发票" + invoiceId + "不存在或已退费");
            }
            IList<OutChargeCure> details = cureDAL.SelectOutChargeCuresByInvoiceId(invoiceId);
            // Every requested quantity is validated before any write, so a bad id or quantity
            // leaves the invoice untouched.
            foreach (KeyValuePair<decimal, decimal> refund in refundQuantities)
            {
                OutChargeCure detail = details.FirstOrDefault(d => d.InvoiceDetailId == refund.Key);
                if (detail == null || refund.Value < 0 || refund.Value > detail.Quantity)
                {
                    throw new Exception("费用明细" + refund.Key + "不在发票" + invoiceId + "中或退费数量超出");
                }
            }
            IList<OutPayment> pays = mainDAL.SelectOutChargePays(invoiceId);
            //全额冲销
            OutChargeMain back = NewInvoice(main.OutPatId, main.CardId, main.ChargeClassId, main.InvoiceType + InvoiceTypeRefund, invoiceId);
            back.Amount = -main.Amount;
            back.PreferentialAmount = -main.PreferentialAmount;
            back.MedInsuranceAmount = -main.MedInsuranceAmount;
            back.GetAmount = -main.GetAmount;
            back.InvoiceStatus = 1;
            // The insert returns the new id, which CopyDetail reads, so the invoice must be
            // inserted before its details.
            back.InvoiceId = mainDAL.InsertOutChargeMain(back);
            foreach (OutChargeCure detail in details)
            {
                OutChargeCure negative = CopyDetail(detail, back, -detail.Quantity);
                negative.Amount = -detail.Amount;
                negative.PreferentialAmount = -detail.PreferentialAmount;
                negative.MedInsuranceAmount = -detail.MedInsuranceAmount;
                negative.GetAmount = -detail.GetAmount;
                // Each negative detail is inserted with its original detail id.
                cureDAL.InsertOutChargeCure(negative, detail.InvoiceDetailId);
            }
            foreach (OutPayment pay in pays)
            {
                // Each original payment is reversed with its own type. For a card payment the
                // amount is negative, so Pay posts a positive amount back to the account.
                Pay(back, pay.PayType, -pay.InAmount, pay.PayTypePal, false);
            }
            // The original is marked refunded only after its negative copy is fully written.
            mainDAL.UpdateInvoiceStatus(invoiceId, 1);
            //余下的重开
            List<OutChargeCure> remains = details.Where(d => d.Quantity > (refundQuantities.ContainsKey(d.InvoiceDetailId) ? refundQuantities[d.InvoiceDetailId] : 0)).ToList();
            if (remains.Count == 0)
            {
                return null;
            }
            OutChargeMain reissue = NewInvoice(main.OutPatId, main.CardId, main.ChargeClassId, main.InvoiceType, invoiceId);
            // A new insurance bill number replaces the old one only when one is given.
            reissue.NetworkBillNo = string.IsNullOrEmpty(networkBillNo) ? main.NetworkBillNo : networkBillNo;
            List<OutChargeCure> newDetails = new List<OutChargeCure>();
            foreach (OutChargeCure detail in remains)
            {
                decimal quantity = detail.Quantity - (refundQuantities.ContainsKey(detail.InvoiceDetailId) ? refundQuantities[detail.InvoiceDetailId] : 0);
                OutChargeCure part = CopyDetail(detail, reissue, quantity);
                // The amount is recomputed as price times remaining quantity, rounded to 2 places.
                part.Amount = Math.Round(detail.Price * quantity, 2);
                // The discount is scaled pro rata: 10 units with 5.00 off and 4 refunded leave 6
                // units with 3.00 off. detail.Quantity is above a refund of at least 0 here, so
                // the divisor is positive.
                part.PreferentialAmount = Math.Round(detail.PreferentialAmount * quantity / detail.Quantity, 2);
                newDetails.Add(part);
            }
            decimal med = medPayments == null ? 0 : medPayments.Sum(p => p.InAmount - p.OutAmount);
            decimal due = newDetails.Sum(d => d.Amount - d.PreferentialAmount);
            // Insurance may not exceed what the remaining lines owe.
            if (med > due)
            {
                throw new Exception("医保支付" + med + "超过应收" + due);
            }
            //医保金额按明细应收分摊，末条取余数
            decimal left = med;
            for (int i = 0; i < newDetails.Count; i++)
            {
                OutChargeCure part = newDetails[i];
                // Rounding drift always lands on the last line, so the parts sum to med. Example:
                // med 10 over three lines owing 1 each (due 3) gives 3.33, 3.33 and then 3.34.
                part.MedInsuranceAmount = i == newDetails.Count - 1 ? left : (due == 0 ? 0 : Math.Round(med * (part.Amount - part.PreferentialAmount) / due, 2));
                left -= part.MedInsuranceAmount;
                // Each line's receivable is what is left after discount and insurance.
                part.GetAmount = part.Amount - part.PreferentialAmount - part.MedInsuranceAmount;
            }
            reissue.Amount = newDetails.Sum(d => d.Amount);
            reissue.PreferentialAmount = newDetails.Sum(d => d.PreferentialAmount);
            reissue.MedInsuranceAmount = med;
            // Because the insurance parts sum to med, this equals the sum of the line receivables.
            reissue.GetAmount = reissue.Amount - reissue.PreferentialAmount - med;
            reissue.InvoiceId = mainDAL.InsertOutChargeMain(reissue);
            for (int i = 0; i < newDetails.Count; i++)
            {
                newDetails[i].InvoiceId = reissue.InvoiceId;
                newDetails[i].InvoiceDetailId = cureDAL.InsertOutChargeCure(newDetails[i], remains[i].InvoiceDetailId);
            }
            if (medPayments != null)
            {
                foreach (OutPayment pay in medPayments)
                {
                    // Insurance payments are written before the self-pay part.
                    Pay(reissue, pay.PayType, pay.InAmount - pay.OutAmount, pay.PayTypePal, false);
                }
            }
            // The self-pay method prefers the original's card payment, then its first payment,
            // then cash. The whole remainder goes through that one method, so a mixed cash and
            // card original is reissued entirely as card.
            OutPayment original = pays.FirstOrDefault(p => p.PayType == PayTypeCard) ?? pays.FirstOrDefault() ?? new OutPayment { PayType = PayTypeCash };
            // Nothing on the refund path checks the account balance before this posting.
            Pay(reissue, original.PayType, reissue.GetAmount, original.PayTypePal, false);
            GetDALInstance<IOutRefundReqDAL>().MoveReqToInvoice(reissue.InvoiceId);
            return reissue;
        }

        /// <summary>
        /// 按 AutoId 取库中患者有效的临时收费
        /// </summary>
        private List<OutOrderChargeTmp> LoadChargeTmps(IList<OutOrderChargeTmp> chargeTmpList, decimal patId)
        {
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            List<OutOrderChargeTmp> tmps = new List<OutOrderChargeTmp>();
            foreach (OutOrderChargeTmp item in chargeTmpList)
            {
                // Rows are reread by AutoId, so amounts come from the database, not from the
                // caller's objects.
                OutOrderChargeTmp tmp = tmpDAL.SelectOutOrderChargeTmpById(item.AutoId);
                // Any row that is missing, belongs to another patient or is invalid aborts the
                // whole charge.
                if (tmp == null || tmp.PatId != patId || tmp.IsInvalid)
                {
                    throw new Exception("临时收费" + item.AutoId + "不存在或已收费");
                }
                tmps.Add(tmp);
            }
            // An empty input list reaches here with nothing loaded and throws.
            if (tmps.Count == 0)
            {
                throw new Exception("没有要收费的项目");
            }
            return tmps;
        }

        /// <summary>
        /// 临时收费开成一张发票并删去，按各支付收取
        /// </summary>
        private ParamCardPayResult CreateInvoice(List<OutOrderChargeTmp> tmps, decimal patId, IList<OutPayment> payments, bool isCheckBalance)
        {
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            IOutChargeCureDAL cureDAL = GetDALInstance<IOutChargeCureDAL>();
            // Card and charge class are taken from the first temporary charge only.
            OutChargeMain main = NewInvoice(patId, tmps[0].CardId, tmps[0].ChargeClassId, 1, -1);
            main.Amount = tmps.Sum(t => t.Amount);
            main.PreferentialAmount = tmps.Sum(t => t.PreferentialAmount);
            main.MedInsuranceAmount = tmps.Sum(t => t.MedInsuranceAmount);
            main.GetAmount = tmps.Sum(t => t.GetAmount);
            decimal cardPaid = payments.Where(p => p.PayType == PayTypeCard).Sum(p => p.InAmount - p.OutAmount);
            if (cardPaid != 0)
            {
                PatAccount account = GetDALInstance<IPatAccountDAL>().SelectPatAccountByOutPatId(patId);
                if (account == null)
                {
                    throw new Exception("患者没有账户");
                }
                // This check runs before the invoice insert, so a failure writes nothing.
                if (isCheckBalance && account.Balance + CreditLine(patId) < cardPaid)
                {
                    throw new Exception("账户余额不足");
                }
            }
            // The returned id is needed by every detail row below.
            main.InvoiceId = GetDALInstance<IOutChargeMainDAL>().InsertOutChargeMain(main);
            ParamCardPayResult result = new ParamCardPayResult();
            result.outChargeMain = main;
            result.outChargeList = new List<OutChargeCure>();
            foreach (OutOrderChargeTmp tmp in tmps)
            {
                OutChargeCure cure = new OutChargeCure();
                cure.InvoiceId = main.InvoiceId;
                cure.OutPatId = patId;
                cure.CardId = tmp.CardId;
                cure.OrderId = tmp.OrderId;
                cure.ChargeId = tmp.ChargeId;
                cure.ChargeType = tmp.ChargeType;
                cure.Price = tmp.Price;
                cure.Quantity = tmp.Quantity;
                cure.Amount = tmp.Amount;
                cure.PreferentialAmount = tmp.PreferentialAmount;
                cure.MedInsuranceAmount = tmp.MedInsuranceAmount;
                cure.GetAmount = tmp.GetAmount;
                cure.DocSysId = tmp.DocSysId;
                cure.BillDeptId = tmp.BillDeptId;
                cure.ExeDeptId = tmp.ExeDeptId;
                cure.SelfBurdenRatio = tmp.SelfBurdenRatio;
                cure.Id1 = tmp.Id1;
                cure.Col1 = tmp.Col1;
                cure.HospitalId = tmp.HospitalId;
                cure.CreateTime = main.ChargeTime;
                cure.InvoiceDetailId = cureDAL.InsertOutChargeCure(cure);
                // A false delete throws the same message as a missing row, after the invoice and
                // earlier details were already inserted.
                if (!tmpDAL.DeleteOutOrderChargeTmpById(tmp.AutoId))
                {
                    throw new Exception("临时收费" + tmp.AutoId + "不存在或已收费");
                }
                result.outChargeList.Add(cure);
            }
            foreach (OutPayment payment in payments)
            {
                // Payments are recorded only after all details are written.
                Pay(main, payment.PayType, payment.InAmount - payment.OutAmount, payment.PayTypePal, isCheckBalance);
            }
            return result;
        }

        /// <summary>
        /// 记发票的一笔支付；卡支付时账户减去该金额（负数为退回）并记账
        /// </summary>
        private void Pay(OutChargeMain main, int payType, decimal amount, int payTypePal, bool isCheckBalance)
        {
            // A pay row is written for every payment, even a zero one; only a nonzero card amount
            // touches the account.
            GetDALInstance<IOutChargeMainDAL>().InsertOutChargePay(main.InvoiceId, payType, amount, payTypePal);
            if (payType == PayTypeCard && amount != 0)
            {
                IPatAccountDAL accountDAL = GetDALInstance<IPatAccountDAL>();
                PatAccount account = accountDAL.SelectPatAccountByOutPatId(main.OutPatId);
                if (account == null)
                {
                    throw new Exception("患者没有账户");
                }
                // The account receives -amount, so a charge of 30 posts -30 and a refund of -30
                // posts +30. Both are posted as type 3 and linked to the invoice.
                accountDAL.AddPatAccountAmount(account, main.CardId, -amount, AmountTypeConsumption, main.InvoiceId, hisDataObj.UserSysId);
            }
        }

        /// <summary>
        /// 开启信用支付时患者签约的信用额度，否则为 0
        /// </summary>
        private decimal CreditLine(decimal patId)
        {
            // The credit line counts only when the PatSignConfig IsOpen switch reads "1".
            if (ConfigMZSK.GetConfigValueForValue("PatSignConfig", ConfigMZSK.PatSignConfig.IsOpen.ToString()) != "1")
            {
                return 0;
            }
            OutPatsSignInfo sign = GetDALInstance<IOutPatsSignInfoDAL>().SelectOutPatsSignInfo(patId);
            // A patient without signing info has no credit.
            return sign == null ? 0 : sign.CreditLineReal;
        }

        /// <summary>
        /// 新发票：发票号取序列 OUT_INVOICE_CODE，操作员、科室、院区、时间取上下文
        /// </summary>
        private OutChargeMain NewInvoice(decimal patId, decimal cardId, int chargeClassId, int invoiceType, decimal relationId)
        {
            // Each call draws a new number from the OUT_INVOICE_CODE serial, so the negative and
            // reissued invoices each get their own. Amounts are left for the caller to fill.
            return new OutChargeMain
            {
                OutPatId = patId, CardId = cardId, ChargeClassId = chargeClassId, InvoiceType = invoiceType, RelationId = relationId, InvoiceGroupId = -1,
                InvoiceCode = GetDALInstance<ICreateSerial>().GetNewSerial("OUT_INVOICE_CODE").ToString(), OperatorId = hisDataObj.UserSysId,
                OperatorDeptId = hisDataObj.DeptId, HospitalId = hisDataObj.HospitalId, ChargeTime = hisDataObj.DateTimeNow, CreateTime = hisDataObj.DateTimeNow,
                TallySerial = -1, TallySerialDept = -1, TallySerialFinance = -1
            };
        }

        /// <summary>
        /// 明细的副本，开在另一张发票、另一数量上
        /// </summary>
        private OutChargeCure CopyDetail(OutChargeCure detail, OutChargeMain main, decimal quantity)
        {
            // Amounts are left for the caller to fill. The copy takes the target invoice's id and
            // charge time as its invoice and creation time, with an account record id of -1.
            return new OutChargeCure
            {
                InvoiceId = main.InvoiceId, OutPatId = detail.OutPatId, CardId = detail.CardId, OrderId = detail.OrderId, ChargeId = detail.ChargeId,
                ChargeType = detail.ChargeType, Price = detail.Price, Quantity = quantity, DocSysId = detail.DocSysId, BillDeptId = detail.BillDeptId,
                ExeDeptId = detail.ExeDeptId, Id1 = detail.Id1, Col1 = detail.Col1, FlagExec = detail.FlagExec, HospitalId = detail.HospitalId,
                CreateTime = main.ChargeTime, AccountRecordsId = -1
            };
        }
    }
}
