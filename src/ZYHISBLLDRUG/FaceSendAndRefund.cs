/*
 * Runs inpatient and outpatient drug dispensing and inpatient refunds against pharmacy batch
 * stock. Inpatient sending loads requests, checks each patient's deposit, takes stock per request
 * through TakeStock, and writes a bill, a cost update and per-batch dispense details before
 * deleting the request. Refunds reverse those effects on the original batch and detail, using
 * negative bills and details. Outpatient sending works per invoice and sends an invoice only when
 * every drug on it has enough stock. GetPrice, Stocks, Available and TakeStock are the shared
 * helpers that the sending paths use for prices and batches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm;
using ZYHISDAL.Charge;
using ZYHISDAL.Drug;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLDRUG
{
    /// <summary>
    /// 发药与退药门面：住院发药（减药房库存、记费用、写发药单、删请求）、住院退药、门诊发药
    /// </summary>
    public class FaceSendAndRefund : AbstractBLL
    {
        /// <summary>
        /// 退药状态：已退药
        /// </summary>
        private const int Refunded = 7;

        public FaceSendAndRefund(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 按请求发药；返回 "发药单ID|押金不足的患者数|库存不足的药品价格ID（逗号相隔）"，未发出任何药时发药单ID为空
        /// </summary>
        public string SendDrugInSingle(ParamSendDrugInSingle param)
        {
            // The request ids are joined with commas and re-read for this pharmacy, so only
            // requests still present for it are sent; an empty result makes Send throw.
            return InTransfer(() => Send(GetDALInstance<IDispenseDAL>().SelectDispenseReqByIds(string.Join(",", param.ReqIdList), param.PharmacyId),
                param.PharmacyId, param.SenderId, param.RrgulatorId));
        }

        /// <summary>
        /// 按请求发药（病区药柜）：flag 为 true 时返回同 SendDrugInSingle，未发出任何药时为空；为 false 时返回失败原因
        /// </summary>
        public string SendDrugInSingle2(ParamSendDrugInSingle param, ref bool flag)
        {
            try
            {
                string result = SendDrugInSingle(param);
                flag = true;
                // A result starting with "|" means no dispense main was created, e.g. "|1|" when
                // one patient's deposit fell short, so the caller gets an empty string; only
                // ExecptionCustom is turned into a failure message, and any other exception
                // propagates.
                return result.StartsWith("|") ? "" : result;
            }
            catch (ExecptionCustom ex)
            {
                flag = false;
                return ex.Message;
            }
        }

        /// <summary>
        /// 按条件（多病人）发药，返回同 SendDrugInSingle
        /// </summary>
        public string SendDrugIn(ParamSendDrugIn param)
        {
            ParamDispenseQuery query = param.SendQuery;
            return InTransfer(() =>
            {
                IDispenseDAL dispenseDAL = GetDALInstance<IDispenseDAL>();
                // The ReqMainId filter is applied only in detail mode; otherwise an empty string
                // is passed.
                DataSet ds = dispenseDAL.SelectDispenseReq(string.Join(",", query.InPatIds), query.OrderType, query.DispenseTypeIds, query.PharmacyId,
                    query.IsDetail ? query.ReqMainId : "", query.StartTime, query.EndTime, query.WardId, query.NurseDeptId, query.ClinicDeptId);
                // Only REQ_ID is taken from this query; the requests are then reloaded by id, the
                // same way SendDrugInSingle loads them.
                string reqIds = string.Join(",", ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["REQ_ID"]));
                return Send(dispenseDAL.SelectDispenseReqByIds(reqIds, query.PharmacyId), query.PharmacyId, param.SenderId, param.RrgulatorId);
            });
        }

        /// <summary>
        /// 按退药申请退药，返回退药单ID
        /// </summary>
        public string RefendDrugIn(ParamRefundDrugIn param)
        {
            return InTransfer(() =>
            {
                IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>();
                List<InRefundRecord> records = new List<InRefundRecord>();
                // Refund ids are checked in order, and the first failing one throws before Refund
                // is reached, so no stock or fee is written for any of them.
                foreach (decimal refundId in param.RefundIdList)
                {
                    InRefundRecord record = backChargeDAL.SelectInRefundRecordById(refundId);
                    if (record == null)
                    {
                        throw new ExecptionCustom("退药申请 " + refundId + " 不存在！");
                    }
                    if (record.RefundStatus == Refunded)
                    {
                        throw new ExecptionCustom("退药申请 " + refundId + " 已退药！");
                    }
                    if (record.ExecDeptId != param.PharmacyId)
                    {
                        throw new ExecptionCustom("退药申请 " + refundId + " 不是本药房的！");
                    }
                    records.Add(record);
                }
                return Refund(records, param.PharmacyId, param.OperatorId, param.HospitalId);
            });
        }

        /// <summary>
        /// 在调用方的事务中按退药记录（已带发药明细）退药：药回库存、写冲销费用，记录改为已退药；返回退药单ID
        /// </summary>
        public string RefundDrugs(IList<InRefundRecord> records, string pharmacyId)
        {
            // Operator and hospital come from the current session rather than from parameters.
            return Refund(records, pharmacyId, hisDataObj.UserSysId, hisDataObj.HospitalId);
        }

        /// <summary>
        /// 无申请直接退药：写入退药记录并退药，返回退药单ID
        /// </summary>
        /// <param name="pharmacyId">退药药房，空为当前科室</param>
        public string doInRefundForNoReq(IList<InRefundRecord> records, decimal patInHosId, string pharmacyId)
        {
            // Resolved before the transaction starts: a null or empty pharmacyId falls back to the
            // session department.
            string pharmacy = string.IsNullOrEmpty(pharmacyId) ? hisDataObj.DeptId : pharmacyId;
            return InTransfer(() =>
            {
                if (records.Count == 0)
                {
                    throw new ExecptionCustom("没有要退的药品！");
                }
                IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>();
                foreach (InRefundRecord record in records)
                {
                    // Records are checked and inserted one at a time, so a record for another
                    // patient throws after the inserts for earlier records were already issued.
                    if (record.PatInHosId != patInHosId)
                    {
                        throw new ExecptionCustom("退药记录不是住院流水号 " + patInHosId + " 的患者的！");
                    }
                    backChargeDAL.InsertInRefundRecord(record);
                }
                return Refund(records, pharmacy, hisDataObj.UserSysId, hisDataObj.HospitalId);
            });
        }

        /// <summary>
        /// 门诊发药：QueryType 0 按患者、1 按发票发本药房的待发处方
        /// </summary>
        public ParamSendDrugOutResult SendDrugForOutPat(ParamSendDrugOut param)
        {
            // "G0" writes the decimal id without trailing zeros; with a QueryType other than 0 or
            // 1, both filters are passed as empty strings.
            string outPatId = param.QueryType == 0 ? param.OutPatId.ToString("G0") : "";
            string invoiceId = param.QueryType == 1 ? param.InvoiceId.ToString("G0") : "";
            return SendOut(param.PharmacyId, param.SenderId, outPatId, invoiceId, "");
        }

        /// <summary>
        /// 门诊自动发药：发当前药房的待发处方；条件为空时不限
        /// </summary>
        public ParamSendDrugOutResult SendDrugForOutPatAuto(string outPatId, string invoiceId, string prescriptionType)
        {
            return SendOut(hisDataObj.DeptId, hisDataObj.UserSysId, outPatId, invoiceId, prescriptionType);
        }

        /// <summary>
        /// 发票（逗号相隔）的处方类型，按发票次序逗号相隔
        /// </summary>
        public string GetPrescriptionTypeByInvoice(string invoiceIds)
        {
            Dictionary<string, string> types = new Dictionary<string, string>();
            foreach (DataRow row in GetDALInstance<IPharmacyOutReqDAL>().SelectOutPharmacyByInvoice(invoiceIds).Tables[0].Rows)
            {
                types[row["INVOICE_ID"].ToString()] = row["PRESCRIPTION_TYPE"].ToString();
            }
            // The output follows the input order, and ids are trimmed before lookup; for input
            // "11, 12" where only 11 has a row, the result is 11's type followed by an empty
            // entry. When an invoice has several rows, the last row read wins.
            return string.Join(",", invoiceIds.Split(',').Select(id => types.ContainsKey(id.Trim()) ? types[id.Trim()] : ""));
        }

        /// <summary>
        /// 本药房本工作站已发药、处方未打印的发票（逗号相隔），取出后记为已打印
        /// </summary>
        public string GetInvoiceForPrintPrescription()
        {
            return InTransfer(() =>
            {
                IPharmacyOutReqDAL outReqDAL = GetDALInstance<IPharmacyOutReqDAL>();
                List<string> invoiceIds = new List<string>();
                foreach (DataRow row in outReqDAL.SelectUnprintedOutPharmacy(hisDataObj.DeptId, hisDataObj.WorkStationId).Tables[0].Rows)
                {
                    // Every fetched row is marked printed, while the returned list keeps each
                    // invoice once, in first-seen order.
                    outReqDAL.UpdateOutPharmacyPrinted(Convert.ToDecimal(row["OUT_PHARMACY_ID"]));
                    if (!invoiceIds.Contains(row["INVOICE_ID"].ToString()))
                    {
                        invoiceIds.Add(row["INVOICE_ID"].ToString());
                    }
                }
                return string.Join(",", invoiceIds);
            });
        }

        /// <summary>
        /// 发出住院请求：按患者查押金，逐条按批次减药房库存、记费用、写发药明细、删请求
        /// </summary>
        private string Send(IList<DispenseReq> reqs, string pharmacyId, string senderId, string regulatorId)
        {
            if (reqs.Count == 0)
            {
                throw new ExecptionCustom("没有待发药的请求！");
            }
            IDispenseDAL dispenseDAL = GetDALInstance<IDispenseDAL>();
            IChargeDAL chargeDAL = GetDALInstance<IChargeDAL>();
            DispenseMain main = null;
            int depositShort = 0;
            List<string> noStock = new List<string>();
            // Requests are grouped per patient, so the deposit check and the skipping on failure
            // apply to a patient's whole group.
            foreach (IGrouping<decimal, DispenseReq> patient in reqs.GroupBy(r => r.PatInHosId))
            {
                // Each distinct price id is loaded once per patient; a missing price throws
                // through GetPrice and aborts the whole call.
                Dictionary<decimal, DrugPrice> prices = patient.Select(r => r.DrugChargeId).Distinct().ToDictionary(id => id, GetPrice);
                decimal? prepayLeft = chargeDAL.SelectPrepayLeft(patient.Key);
                if (prepayLeft == null)
                {
                    throw new ExecptionCustom("住院流水号 " + patient.Key + " 的患者不在院！");
                }
                // The deposit is compared with the full cost of the patient's requests. For
                // example, 100 left against 2×30 plus 1×50 = 110 sends none of them: each is
                // marked 押金不足, and the patient is counted once.
                if (prepayLeft < patient.Sum(r => r.Quantity * prices[r.DrugChargeId].Price))
                {
                    depositShort++;
                    foreach (DispenseReq req in patient)
                    {
                        dispenseDAL.UpdateDispenseReqFailReason(req.ReqId, "押金不足");
                    }
                    continue;
                }
                foreach (DispenseReq req in patient)
                {
                    DrugPrice price = prices[req.DrugChargeId];
                    // A stock shortfall marks and skips only this request; the patient's other
                    // requests still go out, and each short price id is listed once.
                    IList<KeyValuePair<decimal, decimal>> taken = TakeStock(pharmacyId, price, req.Quantity);
                    if (taken == null)
                    {
                        dispenseDAL.UpdateDispenseReqFailReason(req.ReqId, "库存不足");
                        if (!noStock.Contains(req.DrugChargeId.ToString("G0")))
                        {
                            noStock.Add(req.DrugChargeId.ToString("G0"));
                        }
                        continue;
                    }
                    // The dispense main is created on the first request that gets stock, so a call
                    // that sends nothing writes no main and returns an empty id.
                    if (main == null)
                    {
                        main = new DispenseMain { PharmacyId = pharmacyId, OperatorId = senderId, RegulatorId = regulatorId, CreateTime = hisDataObj.DateTimeNow, HospitalId = hisDataObj.HospitalId };
                        main.DispenseId = dispenseDAL.InsertDispenseMain(main);
                    }
                    InBillRecord bill = new InBillRecord
                    {
                        PatInHosId = req.PatInHosId, InPatId = req.InPatId, InOrderId = req.InOrderId, ChargePriceId = price.DrugPriceId,
                        Quantity = req.Quantity, Price = price.Price, Amount = req.Quantity * price.Price, ExecDeptId = pharmacyId,
                        ExecNurseId = senderId, CreateTime = hisDataObj.DateTimeNow, HospitalId = hisDataObj.HospitalId
                    };
                    bill.InBillId = chargeDAL.InsertInBillRecord(bill);
                    // The patient's cost rises by the whole request's amount, while the detail
                    // rows below split the quantity by batch and all point to this one bill.
                    chargeDAL.UpdatePatInHosCosts(req.PatInHosId, bill.Amount);
                    foreach (KeyValuePair<decimal, decimal> batch in taken)
                    {
                        dispenseDAL.InsertDispenseDetail(new DispenseDetail
                        {
                            DispenseId = main.DispenseId, ReqId = req.ReqId, PatInHosId = req.PatInHosId, InPatId = req.InPatId, InOrderId = req.InOrderId,
                            DrugChargeId = req.DrugChargeId, StockId = batch.Key, Quantity = batch.Value, Price = price.Price, InBillId = bill.InBillId,
                            CreateTime = hisDataObj.DateTimeNow
                        });
                    }
                    // A request is deleted only after it is dispensed; failed requests remain with
                    // their fail reason.
                    dispenseDAL.DeleteDispenseReq(req.ReqId);
                }
            }
            // For example, "1024|1|55,78" means main 1024 was written, one patient was short of
            // deposit, and price ids 55 and 78 lacked stock.
            return (main == null ? "" : main.DispenseId.ToString("G0")) + "|" + depositShort + "|" + string.Join(",", noStock);
        }

        /// <summary>
        /// 退药：药退回原批库存，记已退数量、负数费用与负数发药明细，退药记录改为已退药
        /// </summary>
        private string Refund(IList<InRefundRecord> records, string pharmacyId, string operatorId, string hospitalId)
        {
            IDispenseDAL dispenseDAL = GetDALInstance<IDispenseDAL>();
            IChargeDAL chargeDAL = GetDALInstance<IChargeDAL>();
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
            IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>();
            // One refund main is written per call, before any record is checked.
            DispenseMain main = new DispenseMain { PharmacyId = pharmacyId, OperatorId = operatorId, IsRefund = true, CreateTime = hisDataObj.DateTimeNow, HospitalId = hospitalId };
            main.DispenseId = dispenseDAL.InsertDispenseMain(main);
            foreach (InRefundRecord record in records)
            {
                DispenseDetail detail = dispenseDAL.SelectDispenseDetailById(record.DispenseDetailId);
                // The dispense detail must exist and belong to the same inpatient stay as the
                // refund record.
                if (detail == null || detail.PatInHosId != record.PatInHosId)
                {
                    throw new ExecptionCustom("患者没有发药明细 " + record.DispenseDetailId + "！");
                }
                // For example, with 10 dispensed and 4 already refunded, 6 can be refunded; a
                // quantity of 0, a negative quantity or 7 throws.
                decimal canRefund = detail.Quantity - detail.RefundQuantity;
                if (record.Quantity <= 0 || record.Quantity > canRefund)
                {
                    throw new ExecptionCustom(record.ChargePriceName + " 退药数量 " + record.Quantity.ToString("G0") + " 不对，可退 " + canRefund.ToString("G0") + "！");
                }
                // The quantity goes back to the same stock batch it was taken from.
                stockDAL.UpdateDrugStockQuantity(detail.StockId, record.Quantity);
                dispenseDAL.UpdateDispenseDetailRefundQuantity(detail.DispenseDetailId, record.Quantity);
                // A reversal bill with negative quantity and amount at the original price, tied to
                // the refund id; the next call lowers the patient's cost by that amount.
                InBillRecord bill = new InBillRecord
                {
                    PatInHosId = detail.PatInHosId, InPatId = detail.InPatId, InOrderId = detail.InOrderId, ChargePriceId = detail.DrugChargeId,
                    Quantity = -record.Quantity, Price = detail.Price, Amount = -record.Quantity * detail.Price, ExecDeptId = pharmacyId,
                    ExecNurseId = operatorId, RefundId = record.RefundId, CreateTime = hisDataObj.DateTimeNow, HospitalId = hospitalId
                };
                bill.InBillId = chargeDAL.InsertInBillRecord(bill);
                chargeDAL.UpdatePatInHosCosts(detail.PatInHosId, bill.Amount);
                dispenseDAL.InsertDispenseDetail(new DispenseDetail
                {
                    DispenseId = main.DispenseId, PatInHosId = detail.PatInHosId, InPatId = detail.InPatId, InOrderId = detail.InOrderId,
                    DrugChargeId = detail.DrugChargeId, StockId = detail.StockId, Quantity = -record.Quantity, Price = detail.Price,
                    InBillId = bill.InBillId, CreateTime = hisDataObj.DateTimeNow
                });
                backChargeDAL.UpdateInRefundRecordStatus(record.RefundId, Refunded, operatorId, hisDataObj.DateTimeNow);
            }
            return main.DispenseId.ToString("G0");
        }

        /// <summary>
        /// 门诊发药：一张发票的药全有库存才发，按批次减库存、写发药单、删请求
        /// </summary>
        private ParamSendDrugOutResult SendOut(string pharmacyId, string senderId, string outPatId, string invoiceId, string prescriptionType)
        {
            // The result is created outside the transaction lambda; when no request is found, only
            // MessageRes is set and IsSucce keeps its default.
            ParamSendDrugOutResult result = new ParamSendDrugOutResult();
            return InTransfer(() =>
            {
                IPharmacyOutReqDAL outReqDAL = GetDALInstance<IPharmacyOutReqDAL>();
                IList<PharmacyOutReq> reqs = outReqDAL.SelectPharmacyOutReq(pharmacyId, outPatId, invoiceId, prescriptionType);
                if (reqs.Count == 0)
                {
                    result.MessageRes = "没有待发药的处方！";
                    return result;
                }
                List<string> messages = new List<string>();
                // Each invoice is sent all-or-nothing; a short invoice is skipped without touching
                // stock.
                foreach (IGrouping<decimal, PharmacyOutReq> invoice in reqs.GroupBy(r => r.InvoiceId))
                {
                    Dictionary<decimal, DrugPrice> prices = invoice.Select(r => r.DrugChargeId).Distinct().ToDictionary(id => id, GetPrice);
                    // The requested quantity per drug is summed across the invoice and compared
                    // with the available stock. For example, lines of 3 and 4 against 6 in stock
                    // list that drug as short, and nothing on the invoice is sent.
                    List<string> shortDrugs = prices.Values.Where(p => Available(pharmacyId, p) < invoice.Where(r => r.DrugChargeId == p.DrugPriceId).Sum(r => r.Quantity))
                        .Select(p => p.ChargeName).ToList();
                    if (shortDrugs.Count > 0)
                    {
                        messages.Add("单据 " + invoice.Key.ToString("G0") + " 的 " + string.Join(",", shortDrugs) + " 库存不足");
                        continue;
                    }
                    // The out-pharmacy header is built from the first request of the invoice.
                    decimal outPharmacyId = outReqDAL.InsertOutPharmacy(invoice.First(), senderId, hisDataObj.WorkStationId, hisDataObj.DateTimeNow, hisDataObj.HospitalId);
                    foreach (PharmacyOutReq req in invoice)
                    {
                        DrugPrice price = prices[req.DrugChargeId];
                        foreach (KeyValuePair<decimal, decimal> batch in TakeStock(pharmacyId, price, req.Quantity))
                        {
                            outReqDAL.InsertOutPharmacyDetail(outPharmacyId, req.DrugChargeId, batch.Key, batch.Value, price.Price);
                        }
                        outReqDAL.DeletePharmacyOutReq(req.ReqId);
                    }
                    result.InvoiceIds.Add(invoice.Key);
                    result.OutPharmacyIds.Add(outPharmacyId);
                }
                // IsSucce is true when at least one invoice was sent, even if others were reported
                // short.
                result.IsSucce = result.InvoiceIds.Count > 0;
                result.MessageRes = string.Join("；", messages);
                return result;
            });
        }

        private DrugPrice GetPrice(decimal drugPriceId)
        {
            // A missing price throws and aborts the caller's work.
            DrugPrice price = GetDALInstance<IDrugPriceDAL>().GetDrugPriceById(drugPriceId);
            if (price == null)
            {
                throw new ExecptionCustom("药品价格 " + drugPriceId.ToString("G0") + " 不存在！");
            }
            return price;
        }

        /// <summary>
        /// 科室该药品该包装单位的库存批次
        /// </summary>
        private IList<PharmacyDrugStock> Stocks(string deptId, DrugPrice price)
        {
            // Only batches with the price's package unit and a positive quantity are returned;
            // their order, as returned by the DAL, decides which batch TakeStock empties first.
            return GetDALInstance<IDrugStockDAL>().SelectPharmacyDrugStock(deptId, price.DrugSpecId)
                .Where(s => s.PackageUnitId == price.PackageUnitId && s.Quantity > 0).ToList();
        }

        private decimal Available(string deptId, DrugPrice price)
        {
            return Stocks(deptId, price).Sum(s => s.Quantity);
        }

        /// <summary>
        /// 按批次先进先出减库存，返回（库存ID，数量）；库存不足时不减，返回 null
        /// </summary>
        private IList<KeyValuePair<decimal, decimal>> TakeStock(string deptId, DrugPrice price, decimal quantity)
        {
            IList<PharmacyDrugStock> stocks = Stocks(deptId, price);
            // The whole quantity is checked before any update, so a shortfall changes no stock.
            if (stocks.Sum(s => s.Quantity) < quantity)
            {
                return null;
            }
            IDrugStockDAL stockDAL = GetDALInstance<IDrugStockDAL>();
            List<KeyValuePair<decimal, decimal>> taken = new List<KeyValuePair<decimal, decimal>>();
            foreach (PharmacyDrugStock stock in stocks)
            {
                // For example, with batches of 3 and 5 and a quantity of 6, the loop takes 3 from
                // the first, then 3 from the second, and stops.
                decimal take = Math.Min(quantity, stock.Quantity);
                stockDAL.UpdateDrugStockQuantity(stock.Id, -take);
                taken.Add(new KeyValuePair<decimal, decimal>(stock.Id, take));
                quantity -= take;
                if (quantity == 0)
                {
                    break;
                }
            }
            return taken;
        }

    }
}
