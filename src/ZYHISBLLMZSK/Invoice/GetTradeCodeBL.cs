/*
 * Manages payment-platform trade orders that group pending outpatient invoices: it issues order
 * numbers, reads orders and their payment records, cancels orders and settles them. CancelTrade
 * and Settle each open their own Transfer and check each requested order against the patient and
 * its status. They roll back on the first order that fails and otherwise commit once, returning
 * "ok" or a reason. TradeSettle and TradeSettleForExecDepts only shape their arguments for Settle.
 * SendDrugForExecSettle follows a clinic-room settlement and dispenses per pharmacy without
 * opening a Transfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYHISBLLComm;
using ZYHISBLLDRUG;
using ZYHISDAL;
using ZYHISDAL.Drug;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.OUT;
using ZYUtilTools;

namespace ZYHISBLLMZSK.Invoice
{
    /// <summary>
    /// 交易订单：订单号，订单的查询、取消与结算
    /// </summary>
    public class GetTradeCodeBL : AbstractBLL
    {
        /// <summary>
        /// 订单状态：1 待支付 2 已取消 3 已支付 4 已结算
        /// </summary>
        private const int TradeCancelled = 2;
        /// <summary>
        /// CancelTrade and Settle both refuse an order already at this status.
        /// </summary>
        private const int TradeSettled = 4;

        /// <summary>
        /// 订单发票的状态：2 待结算 3 订单已取消
        /// </summary>
        private const int InvoiceTradePending = 2;
        /// <summary>
        /// CancelTrade moves an order's invoices from InvoiceTradePending to this value. Settle
        /// picks only invoices still at InvoiceTradePending.
        /// </summary>
        private const int InvoiceTradeCancelled = 3;

        public GetTradeCodeBL(HISDataObj hisDataObj, ITransfer transfer)
            : base(transfer, hisDataObj)
        {
        }

        public GetTradeCodeBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 订单号的序号部分：六位，取序列 TRADE_CODE
        /// </summary>
        public string GetTradeCode()
        {
            // The "000000" format pads to at least six digits, so serial 42 becomes "000042"; a
            // serial above 999999 keeps all its digits.
            return GetDALInstance<ICreateSerial>().GetNewSerial("TRADE_CODE").ToString("000000");
        }

        /// <summary>
        /// 按订单ID取订单，没有时为 null
        /// </summary>
        public TradeOrder GetTradeOrder(decimal tradeId)
        {
            return GetDALInstance<ITradeOrderDAL>().SelectTradeOrder(tradeId);
        }

        /// <summary>
        /// 订单的支付记录
        /// </summary>
        public IList<TradePayRecord> GetTradePayRecordList(decimal tradeId)
        {
            return GetDALInstance<ITradePayRecordDAL>().SelectTradePayRecords(tradeId);
        }

        /// <summary>
        /// 取消订单（ID 逗号分隔）：订单须都是该患者的、未取消、未结算；订单置为已取消并记取消时间，其发票置为订单已取消，
        /// 其临时收费恢复为待收。成功返回 "ok"，否则为原因（一个也不取消）
        /// </summary>
        public string CancelTrade(string tradeIds, decimal outPatId)
        {
            // One Transfer covers the whole list. Either all orders are cancelled, or, on the
            // first bad order or any exception, none are.
            ITransfer tran = new Transfer();
            ITradeOrderDAL tradeDAL = GetDALInstance<ITradeOrderDAL>(tran);
            try
            {
                // Empty pieces are dropped, so "5,,6," cancels orders 5 and 6. A piece that is not
                // a number makes Convert.ToDecimal throw, which triggers the rollback below.
                foreach (string id in tradeIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    TradeOrder trade = tradeDAL.SelectTradeOrder(Convert.ToDecimal(id));
                    // The checks run in order: missing or another patient's order, then already
                    // cancelled, then settled. Pending (1) and paid (3) orders both pass.
                    string reason = trade == null || trade.OutPatId != outPatId ? "订单" + id + "不是该患者的"
                        : trade.TradeStatus == TradeCancelled ? "订单" + id + "已取消"
                        : trade.TradeStatus == TradeSettled ? "订单" + id + "已结算，不能取消" : "";
                    if (reason != "")
                    {
                        tran.RollbackTran();
                        return reason;
                    }
                    trade.TradeStatus = TradeCancelled;
                    trade.InvalidTime = hisDataObj.DateTimeNow;
                    tradeDAL.UpdateTradeOrder(trade);
                    tradeDAL.UpdateInvoiceStatusByTradeId(trade.TradeId, InvoiceTradePending, InvoiceTradeCancelled);
                    GetDALInstance<IOutOrderChargeTmpDAL>(tran).RestoreByTradeId(trade.TradeId);
                }
            }
            catch (Exception)
            {
                tran.RollbackTran();
                throw;
            }
            // Even when every order passes, the result is "ok" only if the commit succeeds.
            return tran.ExecuteAll() ? "ok" : "取消订单失败";
        }

        /// <summary>
        /// 结算订单（ID 逗号分隔），见 Settle；isExecDeptSettle 记为按执行科室结算，tradeSettleType 记为订单的结算方式。
        /// 已作更新的发票（outInvoicesUpdate）与更新信息（updatedInfo）本结算不用
        /// </summary>
        public string TradeSettle(decimal patId, string tradeIds, IList<OutPayment> payments, IList<IOutInvoiceBL> outInvoicesUpdate, ref decimal[] invoiceIds,
            ref string updatedInfo, string businessNo, bool isExecDeptSettle, string tradeSettleType)
        {
            // tradeSettleType goes through Convert.ToInt32, so null becomes 0 and non-numeric text
            // throws before any order is read. isExecCharge is false here, so execution flags are
            // left alone.
            return Settle(patId, tradeIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Convert.ToDecimal).ToList(), payments,
                ref invoiceIds, businessNo, isExecDeptSettle, Convert.ToInt32(tradeSettleType), false);
        }

        /// <summary>
        /// 按执行科室（诊间）结算一个订单，见 Settle；isNeedExecCharge 为 "1" 时订单的明细同时置为已执行
        /// </summary>
        public string TradeSettleForExecDepts(decimal patId, decimal tradeId, IList<OutPayment> payments, IList<IOutInvoiceBL> outInvoicesUpdate,
            ref decimal[] invoiceIds, ref string updatedInfo, string businessNo, string isNeedExecCharge)
        {
            // isExecDeptSettle is true, so the order must already be paid (status 3). The null
            // tradeSettleType keeps the settle type already stored on the order.
            return Settle(patId, new List<decimal> { tradeId }, payments, ref invoiceIds, businessNo, true, null, isNeedExecCharge == "1");
        }

        /// <summary>
        /// 诊间结算后发药：各发票的药品明细还没有发药请求与发药单的，写为执行科室（药房）的请求，再逐药房发出（发药人为操作员）
        /// </summary>
        public ParamSendDrugOutResult SendDrugForExecSettle(decimal outPatId, decimal[] invoiceIds)
        {
            ParamSendDrugOutResult result = new ParamSendDrugOutResult();
            // No Transfer is opened here. Each invoice is handled in turn: first its pharmacy
            // requests are written, then drugs are dispensed per pharmacy.
            IPharmacyOutReqDAL reqDAL = GetDALInstance<IPharmacyOutReqDAL>();
            List<string> messages = new List<string>();
            foreach (decimal invoiceId in invoiceIds)
            {
                reqDAL.InsertPharmacyOutReqForInvoice(invoiceId, hisDataObj.DateTimeNow);
                foreach (string pharmacyId in reqDAL.SelectPharmacyIdsByInvoice(invoiceId))
                {
                    ParamSendDrugOutResult sent = new FaceSendAndRefund(hisDataObj).SendDrugForOutPat(new ParamSendDrugOut
                    {
                        PharmacyId = pharmacyId, SenderId = hisDataObj.UserSysId, OutPatId = outPatId, QueryType = 1, InvoiceId = invoiceId
                    });
                    // Several pharmacies can report the same invoice, so invoice IDs are merged
                    // without duplicates; dispensing record IDs are appended as they arrive.
                    foreach (decimal id in sent.InvoiceIds.Where(id => !result.InvoiceIds.Contains(id)))
                    {
                        result.InvoiceIds.Add(id);
                    }
                    foreach (decimal id in sent.OutPharmacyIds)
                    {
                        result.OutPharmacyIds.Add(id);
                    }
                    if (sent.MessageRes != "")
                    {
                        messages.Add(sent.MessageRes);
                    }
                }
            }
            // Success means at least one dispensing record came out across all invoices and
            // pharmacies.
            result.IsSucce = result.OutPharmacyIds.Count > 0;
            // Pharmacy messages are joined with a full-width semicolon. The fixed no-prescription
            // text is used only when nothing was dispensed and no pharmacy gave a message.
            // Example: one pharmacy dispenses and another returns a message, so IsSucce is true
            // and MessageRes is that message.
            result.MessageRes = result.IsSucce || messages.Count > 0 ? string.Join("；", messages) : "没有待发药的处方！";
            return result;
        }

        /// <summary>
        /// 结算订单：订单须都是该患者的、未取消、未结算（按执行科室结算时须已支付）。支付（已由平台收下）按订单、发票次序分到各发票，
        /// 末张发票收下余数，记为发票的支付；发票置为正常并记结算时间与平台流水号（businessNo），订单置为已结算，订单的临时收费删去。
        /// 成功时 invoiceIds 为结算的发票，返回 "ok"，否则为原因（一个也不结算）
        /// </summary>
        private string Settle(decimal patId, IList<decimal> tradeIds, IList<OutPayment> payments, ref decimal[] invoiceIds, string businessNo,
            bool isExecDeptSettle, int? tradeSettleType, bool isExecCharge)
        {
            // Every order in the list shares this Transfer, so one bad order or any exception
            // leaves all of them unsettled.
            ITransfer tran = new Transfer();
            ITradeOrderDAL tradeDAL = GetDALInstance<ITradeOrderDAL>(tran);
            IOutChargeMainDAL mainDAL = GetDALInstance<IOutChargeMainDAL>(tran);
            // Settled invoices are collected in order sequence, then invoice sequence; this order
            // decides how payments are split below.
            List<OutChargeMain> invoices = new List<OutChargeMain>();
            try
            {
                foreach (decimal tradeId in tradeIds)
                {
                    TradeOrder trade = tradeDAL.SelectTradeOrder(tradeId);
                    // An order passes if it belongs to patId and is neither cancelled nor settled.
                    // A clinic-room settlement also needs status 3, so TradeSettle accepts a
                    // pending order but TradeSettleForExecDepts refuses it.
                    string reason = trade == null || trade.OutPatId != patId ? "订单" + tradeId + "不是该患者的"
                        : trade.TradeStatus == TradeCancelled || trade.TradeStatus == TradeSettled ? "订单" + tradeId + "已取消或已结算"
                        : isExecDeptSettle && trade.TradeStatus != 3 ? "订单" + tradeId + "未支付" : "";
                    if (reason != "")
                    {
                        tran.RollbackTran();
                        return reason;
                    }
                    foreach (decimal invoiceId in tradeDAL.SelectInvoiceIdsByTradeId(tradeId))
                    {
                        OutChargeMain invoice = mainDAL.SelectChargeMainById(invoiceId);
                        if (invoice.InvoiceStatus == InvoiceTradePending)
                        {
                            invoices.Add(invoice);
                            tradeDAL.SettleInvoice(invoiceId, hisDataObj.DateTimeNow, businessNo);
                        }
                    }
                    // The order is marked settled even when none of its invoices was pending. If
                    // no order in the list had one, the check after the loop rolls everything
                    // back.
                    trade.TradeStatus = TradeSettled;
                    trade.TradeSettleType = tradeSettleType ?? trade.TradeSettleType;
                    trade.IsExecDepeSettle = isExecDeptSettle;
                    tradeDAL.UpdateTradeOrder(trade);
                    // The order's temporary charges are deleted here, whereas CancelTrade restores
                    // them.
                    GetDALInstance<IOutOrderChargeTmpDAL>(tran).DeleteByTradeId(tradeId);
                    if (isExecCharge)
                    {
                        tradeDAL.UpdateFlagExecByTradeId(tradeId);
                    }
                }
                if (invoices.Count == 0)
                {
                    tran.RollbackTran();
                    return "订单没有待结算的发票";
                }
                //支付按发票次序分摊，末张发票收下余数
                Queue<OutPayment> left = new Queue<OutPayment>(payments.Select(p => new OutPayment { PayType = p.PayType, InAmount = p.InAmount - p.OutAmount }));
                // Example: invoices due 30 and 50, payments cash 60 and card 20. Invoice 1 takes
                // 30 of the cash and stops at due 0. Invoice 2 is last, so it takes the remaining
                // 30 cash and the 20 card, whatever they add up to.
                for (int i = 0; i < invoices.Count; i++)
                {
                    decimal due = invoices[i].GetAmount;
                    // An invoice that is not last takes payments only while it still owes
                    // something; the last one takes everything left in the queue.
                    while (left.Count > 0 && (due > 0 || i == invoices.Count - 1))
                    {
                        OutPayment pay = left.Peek();
                        decimal use = i == invoices.Count - 1 ? pay.InAmount : Math.Min(pay.InAmount, due);
                        if (use != 0)
                        {
                            mainDAL.InsertOutChargePay(invoices[i].InvoiceId, pay.PayType, use);
                        }
                        due -= use;
                        pay.InAmount -= use;
                        // A payment leaves the queue only when it is used up; a partly used one
                        // stays at the front for the next invoice. A zero share writes no pay row
                        // but still empties the payment.
                        if (pay.InAmount == 0)
                        {
                            left.Dequeue();
                        }
                    }
                }
            }
            catch (Exception)
            {
                tran.RollbackTran();
                throw;
            }
            // The failure text returns without touching invoiceIds, so the caller keeps its old
            // array.
            if (!tran.ExecuteAll())
            {
                return "订单结算失败";
            }
            invoiceIds = invoices.Select(m => m.InvoiceId).ToArray();
            return "ok";
        }

        /// <summary>
        /// 退费明细（"明细ID_数量" 逗号分隔）中经移动（第三方）支付交易收费、须马上原路退款的明细ID，逗号分隔
        /// </summary>
        public string GetCanRefundDetailId(string invoiceDetailIdWithQuantity)
        {
            // Each item keeps the part before its first underscore, so "101_2,102_1" becomes
            // "101,102"; an item without an underscore passes through whole.
            string detailIds = string.Join(",", invoiceDetailIdWithQuantity.Split(',').Select(item => item.Split('_')[0]));
            // Matching detail IDs come back comma-joined, or as an empty string when none match.
            return string.Join(",", GetDALInstance<ZYHISDAL.Out.IMobilePaymentRecordDAL>().SelectPaidInvoiceDetailIds(detailIds));
        }
    }
}
