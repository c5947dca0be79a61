/*
 * Handles outpatient cashier work on patient cards and accounts: registering a patient with a card
 * and an account, replacing a card with an optional fee taken from the balance, topping up or
 * refunding the account, and turning temporary charges into invoices or pending trade orders.
 * Balance changes in this class go through ExCardRecharge or ChargeCardFee, and both refuse a
 * shortfall. HuanKa, CreateCollectFeeTrade and CreateCollectFee stage their DAL calls on a new
 * Transfer, roll back on exceptions and commit with ExecuteAll. DivOutOrderChargeTmpBeforeCash
 * numbers the charges per doctor before CreateCollectFeeTrade opens one invoice and one trade per
 * number.
 */
using System;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm.CardPayment;
using ZYHISDAL;
using ZYHISDAL.Charge;
using ZYHISModel.COMM;
using ZYHISModel.Charge;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊收款：建卡、补卡换卡、就诊卡充值退费、收款前检查
    /// </summary>
    public class FaceCash : AbstractBLL
    {
        /// <summary>
        /// 发票支付方式（OUT_CHARGE_PAY.PAY_TYPE_ID）：2 卡（患者账户）支付
        /// </summary>
        private const int PayTypeCard = 2;

        public FaceCash(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// The argument order differs from the base constructor, because the transfer comes second
        /// here. CreateCollectFee uses this overload to put a nested FaceCash on its own transfer.
        /// </summary>
        public FaceCash(HISDataObj hisDataObj, ITransfer transfer)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 各发票明细要退的数量：原数量（sourceCounts）减去已退的（back），没有可退的明细不列
        /// </summary>
        public Dictionary<decimal, decimal> CreateRefundPay(Dictionary<decimal, decimal> back, Dictionary<decimal, decimal> sourceCounts)
        {
            Dictionary<decimal, decimal> refund = new Dictionary<decimal, decimal>();
            foreach (KeyValuePair<decimal, decimal> source in sourceCounts)
            {
                // A detail missing from back counts as nothing returned. Example: sourceCounts
                // {10: 3, 11: 2} with back {10: 1, 11: 2} gives 3-1=2 for 10 and 0 for 11, so only
                // {10: 2} is returned. Keys found only in back are never visited.
                decimal count = source.Value - (back.ContainsKey(source.Key) ? back[source.Key] : 0);
                // Zero or negative leftovers are dropped, so an over-returned detail never appears
                // with a negative count.
                if (count > 0)
                {
                    refund[source.Key] = count;
                }
            }
            return refund;
        }

        /// <summary>
        /// 换卡：原卡须为正常卡，新卡号（同卡类型）不能已在用；新卡接过原卡的患者、账户与主卡标志，原卡置为已换卡（2），
        /// 患者的当前卡改为新卡；selCash 为 "1"（使用账户余额补办）时，blancePay 金额的换卡费开一张发票并从账户余额扣款，成功时 message 为其发票ID。
        /// 成功时 newCardId 为新卡ID；失败时 message 为原因
        /// </summary>
        public bool HuanKa(ref string message, string newOutCardNo, decimal oldOutCardId, string selCash, string blancePay, int newCardType,
            ref decimal newCardId, string changeCardFromWhere, string patInHosId, int reason, string paymentMethod)
        {
            // The new card, the old card's status change and any fee are all staged on this one
            // transfer and commit together at ExecuteAll.
            ITransfer tran = new Transfer();
            IOutCardsDAL dal = GetDALInstance<IOutCardsDAL>(tran);
            OutCards oldCard = dal.SelectOutCardsById(oldOutCardId);
            // Only status 0 is accepted, so a card already replaced (status 2) cannot be replaced
            // again.
            if (oldCard == null || oldCard.CardStatus != 0)
            {
                message = "原卡不存在或不是正常卡！";
                return false;
            }
            // A card found by the new number and type means the number is taken. An empty number
            // is refused before any lookup.
            if (string.IsNullOrEmpty(newOutCardNo) || dal.SelectOutCards(newOutCardNo, newCardType, 0) != null)
            {
                message = "新卡号为空或已在使用！";
                return false;
            }
            OutCards newCard = new OutCards
            {
                OutCardNo = newOutCardNo,
                CardType = newCardType,
                OutPatId = oldCard.OutPatId,
                PatAccountId = oldCard.PatAccountId,
                HospitalId = oldCard.HospitalId,
                IsMasterCard = oldCard.IsMasterCard,
                CreateOperatorId = hisDataObj.UserSysId,
                CreateTime = hisDataObj.DateTimeNow
            };
            // LastOperationSuccess carries each step's result, and the later steps here test it
            // before running.
            tran.LastOperationSuccess = dal.InsertOutCards(newCard);
            if (tran.LastOperationSuccess)
            {
                // The insert reports only success or failure, so the new card's ID is read back
                // with the same number-and-type lookup.
                newCardId = dal.SelectOutCards(newOutCardNo, newCardType, 0).OutCardId;
                // Status 2 marks the old card as replaced and links it to newCardId.
                tran.LastOperationSuccess = dal.UpdateCardStatus(oldOutCardId, 2, newCardId);
            }
            // The fee is charged only when selCash is "1". Amount turns an unparsable or
            // non-positive blancePay into 0, which also skips the charge.
            decimal fee = selCash == "1" ? Amount(blancePay) : 0;
            if (tran.LastOperationSuccess && fee > 0)
            {
                try
                {
                    // On success message becomes the fee invoice ID. Without a fee it keeps
                    // whatever value the caller passed in.
                    message = ChargeCardFee(tran, oldCard.OutPatId, newCardId, fee).ToString();
                }
                catch (Exception ex)
                {
                    // ChargeCardFee throws on a shortfall. Rolling back here discards the staged
                    // new card and the status change.
                    tran.RollbackTran();
                    message = ex.Message;
                    return false;
                }
            }
            // A failed commit is reported only with this generic message.
            if (!tran.ExecuteAll())
            {
                message = "换卡失败！";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 建档建卡：写入患者、卡（卡类型按卡号长度，没有对应长度的为 1）与账户；payment 金额大于 0 时充值（资金性质取 payment.FundProp，未给为 1 预交金）；charges 记为患者的临时收费。
        /// 返回充值的预交金ID，不充值时为新患者ID；失败为 0。其余参数调用方均传默认值
        /// </summary>
        public decimal AddOutPatient(OutPAT outPat, string isVip, DataTable patList, OutPrepayPaymentRecord payment, List<OutCreateCardCharge> charges,
            string password, string isPrintInvoice, int invoiceType, string invoiceCode, string isSendCard, int createType)
        {
            // Looks up card types whose configured length equals the length of the card number,
            // working on a copy of the cached dictionary table. For example, an 8-character
            // OutPatCode matches rows with CARD_LENGTH = 8, and the first match wins.
            DataRow[] cardTypes = DictCache.GetDictCache(HisDictType.HIS_DICT_OUT_CARD_TYPE).Copy().Select("FLAG_INVALID = 0 AND CARD_LENGTH = " + outPat.OutPatCode.Length);
            outPat.CreateType = createType;
            outPat.CreateTime = hisDataObj.DateTimeNow;
            outPat.CreateOperatorId = hisDataObj.UserSysId;
            outPat.CreateDeptId = hisDataObj.DeptId;
            // The patient's code doubles as the card number. The card type falls back to 1 when no
            // dictionary row matches.
            OutCards card = new OutCards
            {
                OutCardNo = outPat.OutPatCode, CardType = cardTypes.Length > 0 ? Convert.ToInt32(cardTypes[0]["CARD_TYPE_ID"]) : 1, HospitalId = hisDataObj.HospitalId,
                CreateOperatorId = hisDataObj.UserSysId, CreateTime = hisDataObj.DateTimeNow
            };
            IOutPatDAL patDAL = GetDALInstance<IOutPatDAL>();
            // A failed patient insert returns 0 before anything else is written. A failed card
            // insert later returns 0 after the patient and account have already been inserted.
            if (!patDAL.InsertOutPat(outPat))
            {
                return 0;
            }
            // SQLite's last_insert_rowid() gives the rowid of the latest insert on the connection.
            // It has to be read right after InsertOutPat, before the account and card inserts.
            outPat.OutPatId = Convert.ToDecimal(transfer.ExecuteScalar("SELECT last_insert_rowid()"));
            card.OutPatId = outPat.OutPatId;
            // The account is created before the card so that its ID can be stored on the card.
            card.PatAccountId = GetDALInstance<IPatAccountDAL>().InsertPatAccount(outPat.OutPatId);
            if (!GetDALInstance<IOutCardsDAL>().InsertOutCards(card))
            {
                return 0;
            }
            // This is read right after the card insert for the same reason: reading it after any
            // other insert would pick up that row's ID.
            outPat.OutCardId = Convert.ToDecimal(transfer.ExecuteScalar("SELECT last_insert_rowid()"));
            outPat.PatAccountId = card.PatAccountId;
            // Writes the new card and account IDs back onto the patient row.
            patDAL.UpdateOutPat(outPat);
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            foreach (OutCreateCardCharge charge in charges)
            {
                // A null price result counts as 0. Amount and receivable are both price times
                // quantity, so price 5 with quantity 2 gives 10.
                decimal price = Convert.ToDecimal(transfer.ExecuteScalar("SELECT PRICE FROM CHARGE_PRICE WHERE CHARGE_ID = @p0", charge.ChargeId) ?? 0m);
                tmpDAL.InsertOutOrderChargeTmp(new OutOrderChargeTmp
                {
                    PatId = outPat.OutPatId, CardId = outPat.OutCardId, ChargeId = charge.ChargeId, Quantity = charge.Quantity, Price = price,
                    Amount = price * charge.Quantity, GetAmount = price * charge.Quantity, ChargeClassId = outPat.ChargeClassId, HospitalId = hisDataObj.HospitalId,
                    OperatorId = hisDataObj.UserSysId, CreateTime = hisDataObj.DateTimeNow
                });
            }
            // Without a positive payment nothing is charged to the account, and the new patient ID
            // is returned.
            if (payment == null || payment.Amount <= 0)
            {
                return outPat.OutPatId;
            }
            OutPrepayRecord prepay = NewPrepayRecord(outPat.OutPatId, outPat.OutCardId, card.PatAccountId, 1, payment.Amount);
            // A FundProp of 0 or less falls back to 1, which is also the default that
            // NewPrepayRecord sets.
            prepay.PrepayProp = payment.FundProp > 0 ? payment.FundProp : 1;
            // The account record mirrors the prepayment: same patient, card, amount and fund
            // property, with amount type 1.
            return ExCardRecharge(new List<OutPrepayPaymentRecord> { payment }, prepay,
                new ParamAddPatAccountRecords { PatId = outPat.OutPatId, CardId = outPat.OutCardId, Amount = payment.Amount, AmountProp = prepay.PrepayProp, AmountType = 1 });
        }

        /// <summary>
        /// 补卡：同换卡（HuanKa），补卡费开发票时 invoiceId 为其发票ID。成功返回 ""，否则为原因。
        /// changeCardFromWhere（0 门诊 1 WBCOM 2 热线 3 网站）、住院ID、原因（0 正常 1 损坏 2 丢失 3 误读）、支付方式只作记录
        /// </summary>
        public string ReissueCard(ref string invoiceId, decimal outCardId, string outCardNoNew, string selCash, string blancePay, int cardType, ref decimal newCardId,
            string changeCardFromWhere, string patInHosId, int reason, string paymentMethod)
        {
            string message = "";
            // On success HuanKa sets message only when a fee invoice was issued, so invoiceId
            // becomes "" when no fee was charged.
            if (!HuanKa(ref message, outCardNoNew, outCardId, selCash, blancePay, cardType, ref newCardId, changeCardFromWhere, patInHosId, reason, paymentMethod))
            {
                return message;
            }
            invoiceId = message;
            return "";
        }

        /// <summary>
        /// 就诊卡充值（金额为负时为退费、冲账）：写入预交金记录（单号取序列 OUT_PREPAY_CODE）及其支付，账户余额加上金额并记账（资金属性）；
        /// 金额不能为 0，充值（类型 1）不能为负，余额不能为负。返回预交金ID
        /// </summary>
        public decimal ExCardRecharge(List<OutPrepayPaymentRecord> payments, OutPrepayRecord prepayRecord, ParamAddPatAccountRecords accountRecords)
        {
            // This check runs before any transfer is chosen, so this error involves no rollback. A
            // negative amount passes only when PrepayType is not 1.
            if (accountRecords.Amount == 0 || (prepayRecord.PrepayType == 1 && accountRecords.Amount < 0))
            {
                throw new Exception("充值金额" + accountRecords.Amount + "有误");
            }
            // Reuses the inherited transfer when it is already in a transaction scope, so a caller
            // in such a scope folds the recharge into its own work. Otherwise a private transfer
            // is opened.
            ITransfer tran = transfer.IsOnTransactionScope ? transfer : new Transfer();
            try
            {
                IOutPrepayRecordDAL prepayDAL = GetDALInstance<IOutPrepayRecordDAL>(tran);
                PatAccount account = GetDALInstance<IPatAccountDAL>(tran).SelectPatAccountByOutPatId(accountRecords.PatId);
                if (account == null)
                {
                    throw new Exception("患者没有账户");
                }
                // Refunds carry a negative amount, so this blocks overdrawing. With a balance of
                // 30, an amount of -50 gives -20 and is refused.
                if (account.Balance + accountRecords.Amount < 0)
                {
                    throw new Exception("账户余额不足");
                }
                // The prepayment number comes from the OUT_PREPAY_CODE serial, taken on the same
                // transfer.
                prepayRecord.PrepayCode = GetDALInstance<ICreateSerial>(tran).GetNewSerial("OUT_PREPAY_CODE").ToString();
                prepayRecord.OutPrepayId = prepayDAL.InsertOutPrepayRecord(prepayRecord);
                foreach (OutPrepayPaymentRecord payment in payments)
                {
                    // Every payment row is tied to the prepayment ID just returned by the insert.
                    payment.OutPrepayId = prepayRecord.OutPrepayId;
                    prepayDAL.InsertOutPrepayPaymentRecord(payment);
                }
                // This is the balance change itself. The record ID it returns is then tagged with
                // the fund property.
                decimal recordId = GetDALInstance<IPatAccountDAL>(tran).AddPatAccountAmount(account, accountRecords.CardId, accountRecords.Amount, accountRecords.AmountType, -1, hisDataObj.UserSysId);
                GetDALInstance<IPatAccountRecordsDAL>(tran).UpdateAmountProp(recordId, accountRecords.AmountProp);
            }
            catch (Exception)
            {
                // Rolls back whichever transfer is in use, including a caller's shared one, before
                // rethrowing.
                tran.RollbackTran();
                throw;
            }
            // Commits only a transfer this method opened. With a shared transfer, the caller's
            // ExecuteAll does the commit.
            if (tran != transfer && !tran.ExecuteAll())
            {
                throw new Exception("充值保存失败");
            }
            return prepayRecord.OutPrepayId;
        }

        /// <summary>
        /// 就诊卡退费：卡须正常，按负金额充值（prepayRecord、accountRecords 的金额已为负）。返回退费的预交金ID
        /// </summary>
        public decimal ExCardRefund(OutPrepayPaymentRecord payment, OutPrepayRecord prepayRecord, ParamAddPatAccountRecords accountRecords,
            ParamCheckPatAccountBalance checkBalance, string isPrint)
        {
            // Only a normal card (status 0) may be refunded. The check uses the card model passed
            // in checkBalance rather than a fresh read.
            if (checkBalance.outCardModel == null || checkBalance.outCardModel.CardStatus != 0)
            {
                throw new Exception("就诊卡不存在或已停用");
            }
            // Refunds reuse the recharge path, which refuses a negative amount with PrepayType 1
            // and any refund that would overdraw the balance.
            return ExCardRecharge(new List<OutPrepayPaymentRecord> { payment }, prepayRecord, accountRecords);
        }

        /// <summary>
        /// 银行签约卡挂号的挂号费：按挂号类别计费（isFirst 取初诊价，否则复诊价），大于 0 时开挂号费发票、以银行卡（系统用途 3 的支付方式）支付；
        /// 挂号记下卡、院区、建立时间、金额与发票（无费用为 -1）。挂号类别无效时为 false
        /// </summary>
        public bool SaveRegisterInfoByBank(OutPAT outPat, bool isFirst, int registerClassId, RegisterInfo reg, HISDataObj obj)
        {
            // The charge service answers "flag|amount", for example "1|12.5". Flag 1 means the
            // registration class is valid, and 12.5 becomes reg.Amount.
            string[] charge = new RegisterChargeBL(transfer, obj).GetRegisterChargeBaseAfterPreferential(
                new ParamGetRegisterCharge { OutPatInfo = outPat, RegisterInfo = new RegisterInfo { RegisterClassId = registerClassId, IsFirst = isFirst } }).Split('|');
            if (charge[0] != "1")
            {
                return false;
            }
            reg.Amount = Convert.ToDecimal(charge[1]);
            reg.OutCardId = outPat.OutCardId;
            reg.HospitalId = obj.HospitalId;
            reg.CreateTime = obj.DateTimeNow;
            // -1 stands for no invoice, and it stays when the fee is 0.
            reg.InvoiceId = -1;
            if (reg.Amount > 0)
            {
                // The pay type comes from the dictionary entry for system usage 3. The whole fee
                // is paid with it and printed on the invoice.
                OutPayment payment = new OutPayment { PayType = GetDALInstance<ZYHISDAL.DICT.IDictListDAL>().SelectAllPaytype(3), UsageType = 3, InAmount = reg.Amount, IsInvoicePrint = true };
                reg.InvoiceId = new RegisterBuilderBL(transfer, obj).CreateRegisterInvoice(outPat, reg, new List<OutPayment> { payment });
            }
            return true;
        }

        /// <summary>
        /// 患者全部有效的临时收费
        /// </summary>
        public IList<OutOrderChargeTmp> GetOutOrderChargeTmpByPatId(decimal patId)
        {
            return GetDALInstance<IOutOrderChargeTmpDAL>().SelectOutOrderChargeTmpsByPatId(patId);
        }

        /// <summary>
        /// 收款前检查：所收临时收费须都是患者有效的；有支付表（type、inamount、outamount、usageType）时支付合计须等于应收，
        /// 卡（账户）支付不能超过账户余额。通过返回 "1"，否则为原因
        /// </summary>
        public string ExecCashVerification(decimal patId, string patAccountId, IList<decimal> chargeTmpIds, DataTable payments, string operatorId,
            bool isPreDiv, int chargeClassId, string from)
        {
            // A null or empty list is refused before any lookup.
            if (chargeTmpIds == null || chargeTmpIds.Count == 0)
            {
                return "费用列表为空!";
            }
            // Indexes the patient's valid temporary charges by AutoId. Any requested ID not among
            // them is reported as deleted.
            Dictionary<decimal, OutOrderChargeTmp> tmps = GetOutOrderChargeTmpByPatId(patId).ToDictionary(t => t.AutoId);
            foreach (decimal autoId in chargeTmpIds)
            {
                if (!tmps.ContainsKey(autoId))
                {
                    return "收费项目" + autoId + "被删除，请重新获取收费项目！";
                }
            }
            // With no payment table, only the charge list is checked.
            if (payments == null)
            {
                return "1";
            }
            // An ID listed twice in chargeTmpIds is summed twice.
            decimal getAmount = chargeTmpIds.Sum(id => tmps[id].GetAmount);
            // Each row's net payment is inamount minus outamount. For example, 100 in with 20
            // change counts as 80, which must match a receivable of 80 exactly.
            decimal paid = payments.Rows.Cast<DataRow>().Sum(dr => Convert.ToDecimal(dr["inamount"]) - Convert.ToDecimal(dr["outamount"]));
            if (paid != getAmount)
            {
                return "支付金额" + paid + "与应收金额" + getAmount + "不符";
            }
            // Card payment is summed from inamount alone on rows whose type is 2, so change on
            // those rows is not subtracted before the balance check.
            decimal cardPaid = payments.Rows.Cast<DataRow>().Where(dr => dr["type"].ToString() == PayTypeCard.ToString()).Sum(dr => Convert.ToDecimal(dr["inamount"]));
            PatAccount account = GetDALInstance<IPatAccountDAL>().SelectPatAccountByOutPatId(patId);
            // A patient without an account fails only when some card payment is present.
            if (cardPaid > 0 && (account == null || account.Balance < cardPaid))
            {
                return "账户余额不足";
            }
            return "1";
        }

        /// <summary>
        /// 换卡费：开一张发票，记一笔卡（账户）支付并从账户扣款（余额须够）；返回发票ID
        /// </summary>
        private decimal ChargeCardFee(ITransfer tran, decimal outPatId, decimal cardId, decimal balancePay)
        {
            IOutChargeMainDAL mainDAL = GetDALInstance<IOutChargeMainDAL>(tran);
            OutChargeMain main = new OutChargeMain
            {
                OutPatId = outPatId, CardId = cardId, Amount = balancePay, GetAmount = balancePay, InvoiceType = 1, OperatorId = hisDataObj.UserSysId,
                OperatorDeptId = hisDataObj.DeptId, HospitalId = hisDataObj.HospitalId, ChargeTime = hisDataObj.DateTimeNow, CreateTime = hisDataObj.DateTimeNow
            };
            // The balance is checked before any insert, so a shortfall throws with nothing staged
            // for the fee.
            PatAccount account = GetDALInstance<IPatAccountDAL>(tran).SelectPatAccountByOutPatId(outPatId);
            if (account == null || account.Balance < balancePay)
            {
                throw new Exception("账户余额不足");
            }
            main.InvoiceId = mainDAL.InsertOutChargeMain(main);
            // The fee is recorded as a single card payment for the full amount.
            mainDAL.InsertOutChargePay(main.InvoiceId, PayTypeCard, balancePay);
            // Deducts the fee with amount type 3 and the invoice ID, which links the account
            // movement to this invoice.
            GetDALInstance<IPatAccountDAL>(tran).AddPatAccountAmount(account, cardId, -balancePay, 3, main.InvoiceId, hisDataObj.UserSysId);
            return main.InvoiceId;
        }

        /// <summary>
        /// 金额串："" 或 "-1" 为 0
        /// </summary>
        private static decimal Amount(string value)
        {
            decimal amount;
            // For example, "12.5" gives 12.5, while "-1", "0" or "abc" all give 0.
            return decimal.TryParse(value, out amount) && amount > 0 ? amount : 0;
        }

        /// <summary>
        /// 新的门诊预交金记录（充值）
        /// </summary>
        private OutPrepayRecord NewPrepayRecord(decimal patId, decimal cardId, decimal patAccountId, int prepayType, decimal amount)
        {
            // PrepayProp starts at 1 and PrepayIdBack at -1. AddOutPatient overwrites PrepayProp
            // with the payment's fund property.
            return new OutPrepayRecord
            {
                PatId = patId, CardId = cardId, PatAccountId = patAccountId, HospitalId = hisDataObj.HospitalId, PrepayType = prepayType, PrepayProp = 1,
                Amount = amount, CasherId = hisDataObj.UserSysId, CasherDeptId = hisDataObj.DeptId, CreateTime = hisDataObj.DateTimeNow, PrepayIdBack = -1,
                WorkStationId = hisDataObj.WorkStationId
            };
        }

        /// <summary>
        /// 开订单：要收的临时收费（须都是患者待收的）按分票票号各开一张待结算发票（状态 2，发票号取序列 OUT_INVOICE_CODE，明细归入订单）与一个待支付订单
        /// （订单号为时间加序号，应收、优惠为发票的），临时收费记下订单、不再待收。成功时 tradeIds 为新订单ID。
        /// 支付由平台在订单上记下，此处的支付（非现金、0 元）、工作站、单据号与 errMsg 本方法不用
        /// </summary>
        public bool CreateCollectFeeTrade(ref decimal[] tradeIds, OutCollectFeeModelBL collectFeeModel, IList<OutPayment> payments, WorkStation workStation,
            string operatorId, string netBillNo, ref string errMsg)
        {
            // All trades, invoices and detail links are staged on this transfer and commit
            // together.
            ITransfer tran = new Transfer();
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>(tran);
            ZYHISDAL.Out.ITradeOrderDAL tradeDAL = GetDALInstance<ZYHISDAL.Out.ITradeOrderDAL>(tran);
            Invoice.GetTradeCodeBL tradeCodeBL = new Invoice.GetTradeCodeBL(hisDataObj, tran);
            List<decimal> newTradeIds = new List<decimal>();
            try
            {
                List<OutOrderChargeTmp> tmps = new List<OutOrderChargeTmp>();
                foreach (OutOrderChargeTmp item in collectFeeModel.OutOrderChargeTmps)
                {
                    // Each charge is reread from the database rather than taken from the model. It
                    // must belong to this patient and still be valid; otherwise everything rolls
                    // back.
                    OutOrderChargeTmp tmp = tmpDAL.SelectOutOrderChargeTmpById(item.AutoId);
                    if (tmp == null || tmp.PatId != collectFeeModel.OutPatId || tmp.IsInvalid)
                    {
                        throw new Exception("临时收费" + item.AutoId + "不存在或已收费");
                    }
                    tmps.Add(tmp);
                }
                // Groups by the InvoiceId stored on each reread row, which
                // DivOutOrderChargeTmpBeforeCash writes. Rows sharing a number get one trade and
                // one pending invoice, and an empty charge list produces no trades.
                foreach (IGrouping<decimal, OutOrderChargeTmp> group in tmps.GroupBy(t => t.InvoiceId))
                {
                    // The trade code is the current time to the second followed by a code from
                    // GetTradeCodeBL. The trade amount is the group's receivable, and its discount
                    // is the group's preferential total.
                    ZYHISModel.OUT.TradeOrder trade = new ZYHISModel.OUT.TradeOrder
                    {
                        TradeId = GetDALInstance<ICreateSerial>(tran).GetNewSerial("MZ_TRADE_ID"),
                        TradeCode = hisDataObj.DateTimeNow.ToString("yyyyMMddHHmmss") + tradeCodeBL.GetTradeCode(), TradeType = 1, TradeStatus = 1,
                        OutPatId = collectFeeModel.OutPatId, ChargeClassId = collectFeeModel.ChargeClassId, CreateTime = hisDataObj.DateTimeNow,
                        OperatorId = hisDataObj.UserSysId, OperatorDeptId = hisDataObj.DeptId, Amount = group.Sum(t => t.GetAmount),
                        PreferentialAmount = group.Sum(t => t.PreferentialAmount), TallySerial = -1, TradeBackId = -1, TradeClass = collectFeeModel.TradeClass,
                        IsNet = collectFeeModel.IsNet
                    };
                    tradeDAL.InsertTradeOrder(trade);
                    // Invoice status 2 marks the invoice as pending settlement. Card and charge
                    // class are taken from the group's first charge, and the receivable equals the
                    // trade amount.
                    OutChargeMain main = new OutChargeMain
                    {
                        OutPatId = collectFeeModel.OutPatId, CardId = group.First().CardId, ChargeClassId = group.First().ChargeClassId, Amount = group.Sum(t => t.Amount),
                        PreferentialAmount = group.Sum(t => t.PreferentialAmount), MedInsuranceAmount = group.Sum(t => t.MedInsuranceAmount), GetAmount = trade.Amount,
                        InvoiceStatus = 2, InvoiceType = 1, InvoiceGroupId = -1, RelationId = -1, OperatorId = hisDataObj.UserSysId, OperatorDeptId = hisDataObj.DeptId,
                        InvoiceCode = GetDALInstance<ICreateSerial>(tran).GetNewSerial("OUT_INVOICE_CODE").ToString(),
                        HospitalId = hisDataObj.HospitalId, ChargeTime = hisDataObj.DateTimeNow, CreateTime = hisDataObj.DateTimeNow, TallySerial = -1,
                        TallySerialDept = -1, TallySerialFinance = -1
                    };
                    main.InvoiceId = GetDALInstance<IOutChargeMainDAL>(tran).InsertOutChargeMain(main);
                    foreach (OutOrderChargeTmp tmp in group)
                    {
                        decimal detailId = GetDALInstance<IOutChargeCureDAL>(tran).InsertOutChargeCure(new OutChargeCure
                        {
                            InvoiceId = main.InvoiceId, OutPatId = tmp.PatId, CardId = tmp.CardId, OrderId = tmp.OrderId, ChargeId = tmp.ChargeId, ChargeType = tmp.ChargeType,
                            Price = tmp.Price, Quantity = tmp.Quantity, Amount = tmp.Amount, PreferentialAmount = tmp.PreferentialAmount,
                            MedInsuranceAmount = tmp.MedInsuranceAmount, GetAmount = tmp.GetAmount, DocSysId = tmp.DocSysId, BillDeptId = tmp.BillDeptId,
                            ExeDeptId = tmp.ExeDeptId, Id1 = tmp.Id1, Col1 = tmp.Col1, HospitalId = tmp.HospitalId, CreateTime = main.ChargeTime, AccountRecordsId = -1
                        });
                        // Each detail is linked to the trade, and the charge row is stamped with
                        // the trade ID to mark it as taken by this trade.
                        tradeDAL.UpdateTradeIdForInvoiceDetailId(detailId, trade.TradeId);
                        tmpDAL.UpdateTradeId(tmp.AutoId, trade.TradeId);
                    }
                    newTradeIds.Add(trade.TradeId);
                }
            }
            catch (Exception)
            {
                tran.RollbackTran();
                throw;
            }
            // On a failed commit, tradeIds is left unchanged.
            if (!tran.ExecuteAll())
            {
                return false;
            }
            tradeIds = newTradeIds.ToArray();
            return true;
        }

        /// <summary>
        /// 收款前按开单医生分票：各医生的临时收费记同一票号（1 起，按医生首条临时收费的次序）。返回分出的票数
        /// </summary>
        public string DivOutOrderChargeTmpBeforeCash(IList<OutOrderChargeTmp> chargeTmps, WorkStation workStation, string operatorId,
            OutCollectFeeModelBL collectFeeModel, IList<OutPayment> payments)
        {
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            // Sorting by AutoId first makes the numbering follow each doctor's earliest charge,
            // because GroupBy keeps the order in which keys first appear. A null doctor ID is
            // grouped with an empty one. Example: AutoIds 5 (A), 6 (B), 7 (A) give doctor A number
            // 1 for 5 and 7, and doctor B number 2.
            List<IGrouping<string, OutOrderChargeTmp>> doctors = chargeTmps.OrderBy(t => t.AutoId).GroupBy(t => t.DocSysId ?? "").ToList();
            for (int i = 0; i < doctors.Count; i++)
            {
                foreach (OutOrderChargeTmp tmp in doctors[i])
                {
                    tmp.InvoiceId = i + 1;
                    // Each number is set on the passed object and also written straight away
                    // through the inherited transfer.
                    tmpDAL.UpdateInvoiceId(tmp.AutoId, tmp.InvoiceId);
                }
            }
            // An empty list yields "0".
            return doctors.Count.ToString();
        }

        /// <summary>
        /// 按发票ID取发票，没有时为 null
        /// </summary>
        public OutChargeMain SelectChargeMainById(decimal invoiceId)
        {
            return GetDALInstance<IOutChargeMainDAL>().SelectChargeMainById(invoiceId);
        }

        /// <summary>
        /// 收款：把要收的临时收费（除去 surplusCurrentFeeIdStr 中逗号分隔的 AutoId）开成一张发票，按各支付方式收取（卡支付从账户扣款）；
        /// 支付不能少于应收，多出的部分在 IsNeedCardRecharge 为 1 时按其支付方式充入患者账户，否则不收。成功时 invoiceDetailIds 为发票明细ID。
        /// 工作站、打印方式与发票业务对象本收款方式不用
        /// </summary>
        public bool CreateCollectFee(ref decimal[] invoiceDetailIds, OutCollectFeeModelBL collectFeeModel, IList<OutPayment> payments, WorkStation workStation,
            string operatorId, string surplusCurrentFeeIdStr, ref string pressRetType, ref IList<IOutInvoiceBL> outInvoiceBLs)
        {
            // A null string counts as empty. The IDs are compared as text against each charge's
            // AutoId.
            string[] surplus = (surplusCurrentFeeIdStr ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<OutOrderChargeTmp> tmps = collectFeeModel.OutOrderChargeTmps.Where(t => !surplus.Contains(t.AutoId.ToString())).ToList();
            decimal due = tmps.Sum(t => t.GetAmount);
            decimal paid = payments.Sum(p => p.InAmount - p.OutAmount);
            // Underpayment is always refused. Overpayment is allowed only when IsNeedCardRecharge
            // is 1, and the excess then goes to the account.
            if (paid < due || (paid > due && collectFeeModel.IsNeedCardRecharge != 1))
            {
                throw new Exception("支付金额" + paid + "与应收金额" + due + "不符");
            }
            List<OutPayment> invoicePays = new List<OutPayment>();
            List<OutPrepayPaymentRecord> recharges = new List<OutPrepayPaymentRecord>();
            // Payments cover the receivable in the order given, and any remainder of a payment is
            // recharged with its own pay type. Example: due 80, cash 50 then bank 60. Cash uses
            // 50, bank uses 30, and the other 30 of the bank payment is recharged.
            decimal left = due;
            foreach (OutPayment payment in payments)
            {
                decimal use = Math.Min(payment.InAmount - payment.OutAmount, left);
                left -= use;
                if (use > 0)
                {
                    invoicePays.Add(new OutPayment { PayType = payment.PayType, PayTypePal = payment.PayTypePal, UsageType = payment.UsageType, InAmount = use });
                }
                if (payment.InAmount - payment.OutAmount > use)
                {
                    recharges.Add(new OutPrepayPaymentRecord { PayTypeId = payment.PayType, Amount = payment.InAmount - payment.OutAmount - use,
                        CardCode = payment.CardNo, CreateTime = hisDataObj.DateTimeNow });
                }
            }
            // The checks above run before any transfer exists, so a mismatch writes nothing.
            ITransfer tran = new Transfer();
            try
            {
                ParamCardPayResult result = new FaceOutPrepay(tran, hisDataObj).CashTmpChargeToInvoice(tmps, collectFeeModel.OutPatId, invoicePays);
                // This is assigned before ExecuteAll, so it is already set even when the method
                // returns false.
                invoiceDetailIds = result.outChargeList.Select(c => c.InvoiceDetailId).ToArray();
                if (recharges.Count > 0)
                {
                    PatAccount account = GetDALInstance<IPatAccountDAL>(tran).SelectPatAccountByOutPatId(collectFeeModel.OutPatId);
                    if (account == null)
                    {
                        throw new Exception("患者没有账户");
                    }
                    decimal amount = recharges.Sum(r => r.Amount);
                    // The nested FaceCash is built on this transfer, so ExCardRecharge joins it
                    // when the transfer reports a transaction scope. The recharge uses the new
                    // invoice's card.
                    new FaceCash(hisDataObj, tran).ExCardRecharge(recharges, NewPrepayRecord(collectFeeModel.OutPatId, result.outChargeMain.CardId, account.PatAccountId, 1, amount),
                        new ParamAddPatAccountRecords { PatId = collectFeeModel.OutPatId, CardId = result.outChargeMain.CardId, Amount = amount, AmountProp = 1, AmountType = 1 });
                }
            }
            catch (Exception)
            {
                tran.RollbackTran();
                throw;
            }
            // Returns the commit result. Exceptions above are rethrown after rollback rather than
            // turned into false.
            return tran.ExecuteAll();
        }
    }
}
