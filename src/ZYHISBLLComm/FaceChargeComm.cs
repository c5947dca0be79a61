/*
 * Implements the shared charge workflows: inpatient bills added to a stay's cost, outpatient
 * payment from the card account, and the outpatient refund cycle of request, check and
 * confirmation. Refund requests are validated per invoice detail by RefundRequestForCharge and
 * recorded through the refund request DAL. Confirmation goes through Refund, which reissues each
 * affected invoice via FaceOutPrepay.RefundInvoice and then marks the requests refunded. Steps
 * that must stand or fall together use the instance transfer, whose commit is left to
 * ApplyProcessForYJZX or to the caller, while PayProcessForMzOtherDeptService opens and commits a
 * Transfer of its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using ZYHISDAL.Charge;
using ZYHISDAL.COMM;
using ZYHISDAL.Drug;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYHISModel.Charge;
using ZYHISModel.Order.Refund;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 费用公共业务：住院记费，门诊卡支付收费、退费申请与退费
    /// </summary>
    public class FaceChargeComm : AbstractBLL
    {
        public FaceChargeComm(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceChargeComm(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 写入费用记录（金额 = 单价 × 数量，执行人、科室、时间取上下文）并计入患者费用合计
        /// </summary>
        public bool AddInBillRecord(IList<InBillRecord> inBillRecords)
        {
            IChargeDAL dal = GetDALInstance<IChargeDAL>();
            foreach (InBillRecord record in inBillRecords)
            {
                // The amount is recomputed here, e.g. price 12.5 × quantity 2 = 25, overwriting
                // any amount passed in.
                record.Amount = record.Price * record.Quantity;
                record.ExecNurseId = hisDataObj.UserSysId;
                record.ExecDeptId = hisDataObj.DeptId;
                record.CreateTime = hisDataObj.DateTimeNow;
                record.InBillId = dal.InsertInBillRecord(record);
                // The first failed insert or cost update returns false; records written before it
                // are not undone by this method.
                if (record.InBillId <= 0 || !dal.UpdatePatInHosCosts(record.PatInHosId, record.Amount))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 同上，记账后的记录留在 inBillRecords 中（带 IN_BILL_ID）
        /// </summary>
        public bool AddInBillRecord(ref IList<InBillRecord> inBillRecords)
        {
            // Records are changed in place, so the ref form returns them with their new ids just
            // as the other overload does.
            return AddInBillRecord(inBillRecords);
        }

        public DataSet GetInBillRecordByOrderIds(IList<decimal> patInHosIds, IList<decimal> inOrderIds)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByOrderIds(patInHosIds, inOrderIds);
        }

        /// <summary>
        /// 申请退费：每条发票明细（须是该患者的、所在发票未退）申请的数量加上已在申请中的不超过其数量；
        /// 全部合格才写入申请，并按体检组合项目（COL1）归集明细。不合格时 Error 说明原因，返回 false
        /// </summary>
        public bool RefundRequestForCharge(ReqBackCostParam param)
        {
            // InvoiceAryy maps invoice detail id to the quantity asked for.
            if (param.InvoiceAryy.Count == 0)
            {
                param.Error = "所申请的费用明细id为空！";
                return false;
            }
            IChargeDAL chargeDAL = GetDALInstance<IChargeDAL>();
            IOutRefundReqDAL reqDAL = GetDALInstance<IOutRefundReqDAL>();
            Dictionary<decimal, string> physical = new Dictionary<decimal, string>();
            // This first pass only validates, and nothing is inserted until every detail passes,
            // so one bad item rejects the whole request.
            foreach (KeyValuePair<decimal, decimal> item in param.InvoiceAryy)
            {
                // A missing row or a detail belonging to another patient fails the same way.
                DataTable detail = chargeDAL.SelectInvoiceDetailInfoByInvoiceDetailId(item.Key).Tables[0];
                if (detail.Rows.Count == 0 || Convert.ToDecimal(detail.Rows[0]["OUT_PAT_ID"]) != param.PatId)
                {
                    param.Error = "费用明细" + item.Key + "不是该患者的费用";
                    return false;
                }
                // Any INVOICE_STATUS other than 0 is treated as an invoice already refunded.
                if (Convert.ToInt32(detail.Rows[0]["INVOICE_STATUS"]) != 0)
                {
                    param.Error = "费用明细" + item.Key + "所在发票已退费";
                    return false;
                }
                decimal requested = reqDAL.SelectReqQuantityByInvoiceDetailId(item.Key);
                // The quantity must be positive and, together with what is already requested, fit
                // the detail: quantity 5 with 3 requested allows 2 more, while asking 3 gives 8
                // and is rejected.
                if (item.Value <= 0 || item.Value + requested > Convert.ToDecimal(detail.Rows[0]["QUANTITY"]))
                {
                    param.Error = "费用明细" + item.Key + "申请退费数量超出可退数量";
                    return false;
                }
                string col1 = Convert.ToString(detail.Rows[0]["COL1"]);
                // Details without a combination item are grouped under -1; e.g. details 11 and 12
                // with COL1 40 give PhysicalArray[40] = "11,12".
                decimal combId = string.IsNullOrWhiteSpace(col1) ? -1 : Convert.ToDecimal(col1);
                physical[combId] = physical.ContainsKey(combId) ? physical[combId] + "," + item.Key : item.Key.ToString();
            }
            // The second pass writes one request per detail with the context operator, department
            // and hospital.
            foreach (KeyValuePair<decimal, decimal> item in param.InvoiceAryy)
            {
                reqDAL.InsertOutRefundReq(item.Key, param.PatId, param.CardId, item.Value, hisDataObj.UserSysId, hisDataObj.DeptId, hisDataObj.HospitalId);
            }
            param.PhysicalArray = physical;
            return true;
        }

        /// <summary>
        /// 取消患者发票明细申请中的退费申请；一条也没有取消时 Error 说明，返回 false
        /// </summary>
        public bool CancelRefundRequest(ReqBackCostParam param)
        {
            int cancelled = 0;
            IOutRefundReqDAL reqDAL = GetDALInstance<IOutRefundReqDAL>();
            foreach (decimal invoiceDetailId in param.InvoiceAryy.Keys)
            {
                // Counts the rows actually cancelled, so ids that had no pending request add
                // nothing.
                cancelled += reqDAL.CancelOutRefundReqByInvoiceDetailId(invoiceDetailId, param.PatId, hisDataObj.UserSysId);
            }
            if (cancelled == 0)
            {
                param.Error = "没有申请中的退费";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 是否挂号 VIP 患者：患者有效的挂号中，挂号费发票含此发票明细的挂号类别是 VIP
        /// </summary>
        public bool CheckOutPatIsVip(string invoiceDetailId, string outPatId)
        {
            // Both ids are parsed with Convert.ToDecimal and throw on text that is not a number.
            return GetDALInstance<IRegisterDAL>().SelectVipRegisterCountByInvoiceDetailId(Convert.ToDecimal(invoiceDetailId), Convert.ToDecimal(outPatId)) > 0;
        }

        /// <summary>
        /// 入院在日期范围内的计费记录（日期为空不作条件）
        /// </summary>
        public DataSet GetInBillRecordInfo(decimal patInHosId, string beginDate, string endDate)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByPatInHosId(patInHosId, beginDate, endDate);
        }

        /// <summary>
        /// 患者医嘱（ID 逗号分隔）可退的费用（未退费且未申请退费）
        /// </summary>
        public DataSet GetInBillRecordsToRefund(decimal patInHosId, string inOrderIds)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordsToRefund(patInHosId, inOrderIds);
        }

        /// <summary>
        /// 费用记录，没有时为 null
        /// </summary>
        public InBillRecord getInBillRecordById(decimal inBillId)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByInBillID(inBillId);
        }

        /// <summary>
        /// 患者一条医嘱的费用记录
        /// </summary>
        public DataSet GetInBillRecordByOrderId(decimal patInHosId, decimal inOrderId)
        {
            return GetInBillRecordByOrderIds(new List<decimal> { patInHosId }, new List<decimal> { inOrderId });
        }

        /// <summary>
        /// 医嘱数量与已计费数量：IN_ORDER_ID、ORDER_QUANTITY、BILL_QUANTITY
        /// </summary>
        public DataSet GetInBillQuantityByInOrderId(decimal patInHosId, string inOrderIds)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillQuantityByInOrderId(patInHosId, inOrderIds);
        }

        /// <summary>
        /// 置条码打印标志（1 门诊发票明细，2 住院医嘱的费用），返回改到的行数
        /// </summary>
        public int UpdateFlagBarCode(int billType, string ids)
        {
            return GetDALInstance<IChargeDAL>().UpdateFlagBarCode(billType, ids);
        }

        /// <summary>
        /// 收费项目，没有时为 null
        /// </summary>
        public ChargePrice GetChargePriceById(decimal chargeId)
        {
            return GetDALInstance<IChargePriceDAL>().SelectChargePriceById(chargeId);
        }

        /// <summary>
        /// 门诊账户金额：AllCharge 为账户全部余额；患者没有账户时抛出异常
        /// </summary>
        public decimal GetOutChargeAmountByCompare(ChargeNameForOut chargeName, decimal outPatId)
        {
            ZYHISModel.COMM.PatAccount account = GetDALInstance<IPatAccountDAL>().SelectPatAccountByOutPatId(outPatId);
            // Throws rather than returning zero when the patient has no account.
            if (account == null)
            {
                throw new Exception("患者没有账户");
            }
            return account.Balance;
        }

        /// <summary>
        /// 卡支付收费时加收的附加费用：患者有未收的医嘱费用（orderIds 不为空时只看这些医嘱，OUT_ORDER_ID 逗号分隔）时，
        /// 为附加费用设置（ADDITIONAL_CHARGE）中类型为 additionalType 的每个有效项目记一条临时收费（没有医嘱，ORDER_ID 为其 AutoId 的负数）；
        /// 已有未收的同一附加项目时不再记。返回这些附加费用的 ORDER_ID，逗号分隔，没有时为 ""
        /// </summary>
        public string creatAdditionalChargesToChargeTmp(string outPatId, string orderIds, string additionalType)
        {
            decimal patId = Convert.ToDecimal(outPatId);
            IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>();
            IList<OutOrderChargeTmp> pending = tmpDAL.SelectOutOrderChargeTmpsByPatId(patId);
            // Empty entries are dropped, so an empty orderIds lets every pending order count.
            string[] ids = orderIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Only real orders, which have a positive ORDER_ID, trigger additional charges;
            // earlier additional charges carry negative ids and do not count, and ids are compared
            // as text.
            if (!pending.Any(t => t.OrderId > 0 && (ids.Length == 0 || ids.Contains(t.OrderId.ToString()))))
            {
                return "";
            }
            // The patient record supplies the card, charge class and patient type of each new temp
            // charge.
            OutPAT pat = new ZYHISBLLComm.Out.OutPatBL(transfer, hisDataObj).GetOutPat(patId);
            List<string> result = new List<string>();
            foreach (DataRow charge in tmpDAL.SelectAdditionalCharges(Convert.ToInt32(additionalType), hisDataObj.HospitalId).Tables[0].Rows)
            {
                decimal chargeId = Convert.ToDecimal(charge["CHARGE_ID"]);
                // A pending additional charge with the same charge id is reused, so calling twice
                // does not bill twice.
                OutOrderChargeTmp existing = pending.FirstOrDefault(t => t.OrderId < 0 && t.ChargeId == chargeId);
                if (existing == null)
                {
                    decimal quantity = Convert.ToDecimal(charge["QUANTITY"]);
                    decimal price = Convert.ToDecimal(charge["PRICE"]);
                    // The amount uses Math.Round's default round-half-to-even rule, e.g. price
                    // 3.333 × quantity 3 = 9.999 gives 10.00, while 0.125 gives 0.12.
                    existing = new OutOrderChargeTmp
                    {
                        PatId = patId, CardId = pat.OutCardId, ChargeId = chargeId, ChargeType = Convert.ToInt32(charge["CHARGE_TYPE"]),
                        ChargeClassId = pat.ChargeClassId, PatTypeId = pat.PatTypeId, Quantity = quantity, Price = price, Amount = Math.Round(price * quantity, 2),
                        BillDeptId = hisDataObj.DeptId, ExeDeptId = charge["EXE_DEPT_ID"].ToString(), HospitalId = hisDataObj.HospitalId,
                        OperatorId = hisDataObj.UserSysId, CreateTime = hisDataObj.DateTimeNow
                    };
                    existing.GetAmount = existing.Amount;
                    // The insert must come first because the negative ORDER_ID is built from the
                    // new AutoId, e.g. AutoId 1045 gives ORDER_ID -1045, which is then written
                    // back.
                    existing.AutoId = tmpDAL.InsertOutOrderChargeTmp(existing);
                    existing.OrderId = -existing.AutoId;
                    tmpDAL.UpdateOrderId(existing.AutoId, existing.OrderId);
                }
                result.Add(existing.OrderId.ToString());
            }
            // Reused and new charges are both listed, e.g. "-1045,-1046".
            return string.Join(",", result);
        }

        /// <summary>
        /// 卡支付收费：orderIds 不为空时收患者这些医嘱（ORDER_ID）的临时收费，否则收执行科室为上下文科室的；
        /// chargeTmpIds、otherChargeTmpIds 为另要收的临时收费 AutoId。开一张卡支付发票（余额加信用额度须够），
        /// 收到的门诊医嘱明细置为已收费（5）。成功返回 "SUC"，否则为原因
        /// </summary>
        public string PayProcessForMzOtherDeptService(decimal outPatId, decimal cardId, List<decimal> chargeTmpIds, List<decimal> orderIds, List<decimal> otherChargeTmpIds)
        {
            ParamCardPayResult result = null;
            return PayProcessForMzOtherDeptService(outPatId, cardId, chargeTmpIds, orderIds, otherChargeTmpIds, ref result);
        }

        /// <summary>
        /// 同上，result 为开出的发票及其明细
        /// </summary>
        public string PayProcessForMzOtherDeptService(decimal outPatId, decimal cardId, List<decimal> chargeTmpIds, List<decimal> orderIds, List<decimal> otherChargeTmpIds,
            ref ParamCardPayResult result)
        {
            // A transaction of its own, separate from the instance transfer, committed or rolled
            // back within this call.
            ITransfer tran = new Transfer();
            try
            {
                IOutOrderChargeTmpDAL tmpDAL = GetDALInstance<IOutOrderChargeTmpDAL>(tran);
                List<decimal> autoIds = chargeTmpIds.Concat(otherChargeTmpIds).ToList();
                // A pending temp charge is taken when its AutoId is listed, or when its order is
                // in orderIds; with no orderIds, its execute department must be the context
                // department instead.
                List<OutOrderChargeTmp> tmps = tmpDAL.SelectOutOrderChargeTmpsByPatId(outPatId)
                    .Where(t => autoIds.Contains(t.AutoId) || (orderIds.Count > 0 ? orderIds.Contains(t.OrderId) : t.ExeDeptId == hisDataObj.DeptId)).ToList();
                if (tmps.Count == 0)
                {
                    return "没有要收费的项目";
                }
                // result is set here, so it holds the new invoice even if a later step fails.
                result = new FaceOutPrepay(tran, hisDataObj).CashTmpChargeToInvoiceForWebService(tmps, outPatId, true);
                ZYHISDAL.Order.IOutOrderDAL outOrderDAL = GetDALInstance<ZYHISDAL.Order.IOutOrderDAL>(tran);
                foreach (OutOrderChargeTmp tmp in tmps)
                {
                    // Each collected order detail moves to status 5, charged.
                    outOrderDAL.UpdateOutOrderStatus(tmp.OrderId, 1, 5, false);
                }
                // ExecuteAll commits everything queued on tran; false becomes the failure text
                // rather than an exception.
                return tran.ExecuteAll() ? "SUC" : "计费失败！";
            }
            catch (Exception ex)
            {
                // Any exception rolls back and its message is returned as the reason, so callers
                // tell success by comparing with "SUC".
                tran.RollbackTran();
                return ex.Message;
            }
        }

        /// <summary>
        /// 患者主医嘱（ID 逗号分隔）的明细在正常发票中的明细：INVOICE_DETAIL_ID、FLAG_EXEC、OUT_ORDER_ID、ORDER_NAME
        /// </summary>
        public DataTable GetDetialInvoiceId(decimal outPatId, string mainOrderIds)
        {
            return GetDALInstance<ZYHISDAL.Order.IOutOrderDAL>().SelectChargedDetails(outPatId, null, mainOrderIds).Tables[0];
        }

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）中没有申请中退费申请的，逗号分隔
        /// </summary>
        public string CheckReqBeforeBackProcess(decimal patId, string invoiceDetailIds)
        {
            return string.Join(",", GetDALInstance<IOutRefundReqDAL>().SelectDetailIdsWithoutReq(patId, invoiceDetailIds, false));
        }

        /// <summary>
        /// 同 CheckReqBeforeBackProcess
        /// </summary>
        public string CheckReqBeforeBackProcessByinvoiceDetailId(decimal patId, string invoiceDetailIds)
        {
            return CheckReqBeforeBackProcess(patId, invoiceDetailIds);
        }

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）中是否有卡支付、却没有申请中退费申请的
        /// </summary>
        public bool IsHasCardFeeToRefundNoReq(decimal patId, string invoiceDetailIds)
        {
            return GetDALInstance<IOutRefundReqDAL>().SelectDetailIdsWithoutReq(patId, invoiceDetailIds, true).Count > 0;
        }

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）申请中的退费申请ID（任何科室申请的），逗号分隔
        /// </summary>
        public string GetBackReqId(decimal patId, string invoiceDetailIds)
        {
            return ReqIds(GetDALInstance<IOutRefundReqDAL>().SelectReqByInvoiceDetailIds(patId, invoiceDetailIds, null));
        }

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）中本科室（上下文科室）申请中的退费申请ID，逗号分隔
        /// </summary>
        public string GetBackReqIdByinvoiceDetailIdList(decimal patId, string invoiceDetailIds)
        {
            return ReqIds(GetDALInstance<IOutRefundReqDAL>().SelectReqByInvoiceDetailIds(patId, invoiceDetailIds, hisDataObj.DeptId));
        }

        /// <summary>
        /// 确认其他科室申请的退费：退 BackChargeArr 中的退费申请（见 BackProcessForMzDpt）
        /// </summary>
        public bool BackProcessForMzOtherDept(AffirmBackCostParam affPara, int refundType)
        {
            return Refund(affPara, affPara.BackChargeArr);
        }

        /// <summary>
        /// 确认本科室申请的退费：退 BackChargeArr、BackDrugArr 中申请中的退费申请。按发票红冲重开（卡支付退回账户），申请置为已退费，
        /// Message 为退回的金额。有申请不存在或已处理时 Error 为原因，事务不提交，返回 false。refundType 调用方均传 0（按原支付方式退回）
        /// </summary>
        public bool BackProcessForMzDpt(AffirmBackCostParam affPara, int refundType)
        {
            // Charge and drug request ids are merged; Refund counts duplicates once.
            return Refund(affPara, affPara.BackChargeArr.Concat(affPara.BackDrugArr).ToList());
        }

        /// <summary>
        /// 患者发票明细（ID 逗号分隔）中正常发票里的：INVOICE_DETAIL_ID、INVOICE_TYPE（发票类型）、FLAG_EXEC
        /// </summary>
        public DataTable GetBackDetialInvoiceId(decimal patId, string invoiceDetailIds)
        {
            return GetDALInstance<IOutChargeMainDAL>().SelectPatInvoiceDetails(patId, invoiceDetailIds).Tables[0];
        }

        /// <summary>
        /// 同上，只要执行标志不是 flagExec 的（即要改成 flagExec 的）
        /// </summary>
        public DataTable GetBackDetialInvoiceIdByDetailIdList(decimal patId, string invoiceDetailIds, bool flagExec)
        {
            DataView view = GetBackDetialInvoiceId(patId, invoiceDetailIds).DefaultView;
            // Keeps the rows still to change: flagExec true gives FLAG_EXEC <> 1, i.e. rows not
            // yet executed.
            view.RowFilter = "FLAG_EXEC <> " + (flagExec ? 1 : 0);
            return view.ToTable();
        }

        /// <summary>
        /// 生成本科室的退费申请："明细ID_数量" 逗号分隔，数量大于 0 且尚无申请中退费申请的明细按 RefundRequestForCharge 申请；
        /// 不合格时返回 false
        /// </summary>
        public bool AddRefundRequestAndOrder(decimal patId, decimal cardId, string invoiceDetailIdWithQuantity)
        {
            ReqBackCostParam param = new ReqBackCostParam { PatId = patId, CardId = cardId };
            // Wrapping in commas makes the match exact: with ",12,15," detail 12 matches, but
            // detail 1 or 2 does not.
            string missing = "," + CheckReqAndAddReq(patId, cardId, invoiceDetailIdWithQuantity) + ",";
            foreach (KeyValuePair<decimal, decimal> item in DetailQuantities(invoiceDetailIdWithQuantity))
            {
                if (missing.Contains("," + item.Key + ","))
                {
                    param.InvoiceAryy[item.Key] = item.Value;
                }
            }
            // When every detail already has a pending request there is nothing to add, and the
            // result is true.
            return param.InvoiceAryy.Count == 0 || RefundRequestForCharge(param);
        }

        /// <summary>
        /// "明细ID_数量" 中数量大于 0、却没有申请中退费申请的明细，逗号分隔
        /// </summary>
        public string CheckReqAndAddReq(decimal patId, decimal cardId, string invoiceDetailIdWithQuantity)
        {
            string ids = string.Join(",", DetailQuantities(invoiceDetailIdWithQuantity).Keys);
            // Skips the query when no item has a positive quantity.
            return ids == "" ? "" : string.Join(",", GetDALInstance<IOutRefundReqDAL>().SelectDetailIdsWithoutReq(patId, ids, false));
        }

        /// <summary>
        /// 患者某卡申请中的退费申请及其项目（REQ_ID、INVOICE_DETAIL_ID、REFUND_QUANTITY、CHARGE_NAME、CHARGE_TYPE …）
        /// </summary>
        public DataSet GetRefundRequestBackChargeItems(decimal patId, decimal cardId)
        {
            return GetDALInstance<IOutRefundReqDAL>().SelectReqItems(patId, cardId);
        }

        /// <summary>
        /// 患者申请中的某退费申请的收费类型：CHARGE_TYPE、AUTO_ID（申请ID）
        /// </summary>
        public DataTable GetBackReqChargeTypeByRefundRequestOrderId(decimal patId, decimal reqId)
        {
            return GetDALInstance<IOutRefundReqDAL>().SelectReqItemsByIds(patId, reqId.ToString()).Tables[0];
        }

        /// <summary>
        /// 药品（材料）退费申请（ID 逗号分隔）的退药明细，按发票分组：退费科室、交费时间、药品与数量
        /// </summary>
        public IDictionary<decimal, IList<RefundDetail>> CreateRefundInfo(decimal patId, string deptId, string reqIds)
        {
            IDictionary<decimal, IList<RefundDetail>> refunds = new Dictionary<decimal, IList<RefundDetail>>();
            foreach (DataRow row in GetDALInstance<IOutRefundReqDAL>().SelectReqItemsByIds(patId, reqIds).Tables[0].Rows)
            {
                decimal invoiceId = Convert.ToDecimal(row["INVOICE_ID"]);
                // Rows are grouped by invoice id, one list per invoice, in the order they come
                // back.
                if (!refunds.ContainsKey(invoiceId))
                {
                    refunds[invoiceId] = new List<RefundDetail>();
                }
                refunds[invoiceId].Add(new RefundDetail
                {
                    ReqId = Convert.ToDecimal(row["REQ_ID"]), InvoiceId = invoiceId, InvoiceDetailId = Convert.ToDecimal(row["INVOICE_DETAIL_ID"]),
                    ChargeId = Convert.ToDecimal(row["CHARGE_ID"]), Quantity = Convert.ToDecimal(row["REFUND_QUANTITY"]), DeptId = deptId,
                    ChargeTime = Convert.ToDateTime(row["CHARGE_TIME"])
                });
            }
            return refunds;
        }

        /// <summary>
        /// 门诊退药：尚未发出的药品减去药房待发请求（PHARMACY_OUT_REQ）中的数量；已发出的须到药房退药，写入结果说明
        /// </summary>
        public ParamRefundDrugOutResult RefundDrugOutPat(IDictionary<decimal, IList<RefundDetail>> refundDic, string deptId, string reason, decimal patId)
        {
            IPharmacyOutReqDAL reqDAL = GetDALInstance<IPharmacyOutReqDAL>();
            StringBuilder message = new StringBuilder();
            // The details of all invoices are handled as one flat sequence.
            foreach (RefundDetail detail in refundDic.Values.SelectMany(d => d))
            {
                // A false result is taken as already dispensed; the note is added and the loop
                // goes on, so the message lists every such detail and is empty when all were
                // reduced.
                if (!reqDAL.ReducePharmacyOutReq(detail.InvoiceId, detail.ChargeId, detail.Quantity))
                {
                    message.Append("费用明细" + detail.InvoiceDetailId + "已发药，须到药房退药；");
                }
            }
            return new ParamRefundDrugOutResult { MessageRes = message.ToString() };
        }

        /// <summary>
        /// 医技执行科室按门诊医嘱明细申请退费：Aryy（OUT_ORDER_ID → 数量）对应到患者正常发票中的明细，按 RefundRequestForCharge 申请，
        /// isFreeze 为 "1" 时非药品明细置为未执行（冻结）。成功时提交本事务，否则回滚，Error 为原因
        /// </summary>
        public bool ApplyProcessForYJZX(ReqBackCostParam paraClass, string isFreeze)
        {
            // The order ids are joined with commas into one query for all valid details.
            DataTable details = GetDALInstance<IOutChargeMainDAL>().SelectValidDetailsByOrderIds(paraClass.PatId, string.Join(",", paraClass.Aryy.Keys)).Tables[0];
            foreach (KeyValuePair<decimal, decimal> item in paraClass.Aryy)
            {
                // Only the first valid detail of each order is used.
                DataRow row = details.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToDecimal(r["ORDER_ID"]) == item.Key);
                if (row == null)
                {
                    // Returns before any request is written.
                    paraClass.Error = "医嘱" + item.Key + "没有可退的费用";
                    return false;
                }
                paraClass.InvoiceAryy[Convert.ToDecimal(row["INVOICE_DETAIL_ID"])] = item.Value;
            }
            bool res = RefundRequestForCharge(paraClass);
            if (res && isFreeze == "1")
            {
                // Freezing runs only after the requests succeed; null department and executor mean
                // no department check and no executor record.
                GetDALInstance<IOutChargeCureDAL>().UpdateFlagExec(string.Join(",", paraClass.InvoiceAryy.Keys), false, null, null, hisDataObj.DateTimeNow);
            }
            if (!res)
            {
                // Failure rolls back the instance transfer, discarding anything else queued on it.
                transfer.RollbackTran();
                return false;
            }
            // Success commits the instance transfer, including the requests and the freeze above.
            return transfer.ExecuteAll();
        }

        /// <summary>
        /// 医技、护理按发票明细申请退费（RefundRequestForCharge），成功时 successDetailIds 为申请了的明细
        /// </summary>
        public bool ApplyProcessMzNew(ReqBackCostParam paraClass, ref List<decimal> successDetailIds)
        {
            if (!RefundRequestForCharge(paraClass))
            {
                return false;
            }
            // successDetailIds must not be null; keys are appended, so earlier entries stay.
            successDetailIds.AddRange(paraClass.InvoiceAryy.Keys);
            return true;
        }

        /// <summary>
        /// 退去患者申请中的退费申请：按发票红冲重开，申请置为已退费
        /// </summary>
        private bool Refund(AffirmBackCostParam affPara, IList<decimal> reqIds)
        {
            IOutRefundReqDAL reqDAL = GetDALInstance<IOutRefundReqDAL>();
            // Duplicate request ids count once.
            string ids = string.Join(",", reqIds.Distinct());
            DataTable reqs = ids == "" ? new DataTable() : reqDAL.SelectReqItemsByIds(affPara.PatId, ids).Tables[0];
            // One row per pending request is expected, so fewer rows than distinct ids means some
            // id is missing or no longer pending; setting LastOperationSuccess to false keeps the
            // shared transfer from committing.
            if (ids == "" || reqs.Rows.Count != reqIds.Distinct().Count())
            {
                affPara.Error = "退费申请不存在或已处理";
                affPara.IsSuccess = false;
                transfer.LastOperationSuccess = false;
                return false;
            }
            decimal refunded = 0;
            FaceOutPrepay prepay = new FaceOutPrepay(transfer, hisDataObj);
            IOutChargeMainDAL mainDAL = GetDALInstance<IOutChargeMainDAL>();
            foreach (IGrouping<decimal, DataRow> invoice in reqs.Rows.Cast<DataRow>().GroupBy(r => Convert.ToDecimal(r["INVOICE_ID"])))
            {
                Dictionary<decimal, decimal> quantities = new Dictionary<decimal, decimal>();
                foreach (DataRow row in invoice)
                {
                    decimal detailId = Convert.ToDecimal(row["INVOICE_DETAIL_ID"]);
                    // Quantities are summed per detail, e.g. requests of 2 and 1 on detail 88
                    // refund 3 at once.
                    quantities[detailId] = (quantities.ContainsKey(detailId) ? quantities[detailId] : 0) + Convert.ToDecimal(row["REFUND_QUANTITY"]);
                }
                decimal before = mainDAL.SelectChargeMainById(invoice.Key).GetAmount;
                OutChargeMain reissue = prepay.RefundInvoice(invoice.Key, quantities, null, null);
                // The refunded amount is the drop in collected amount: 100 before and a reissue of
                // 70 gives 30, while a null reissue counts as 0, giving the full 100.
                refunded += before - (reissue == null ? 0 : reissue.GetAmount);
            }
            // All requests are marked refunded in one update; committing is left to whoever owns
            // the transfer.
            reqDAL.UpdateReqRefunded(ids, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
            affPara.IsSuccess = true;
            // Formatted with two decimals, e.g. 30 gives 退费30.00元.
            affPara.Message = "退费" + refunded.ToString("0.00") + "元";
            return true;
        }

        /// <summary>
        /// 退费申请ID，逗号分隔
        /// </summary>
        private static string ReqIds(DataSet reqs)
        {
            return string.Join(",", reqs.Tables[0].Rows.Cast<DataRow>().Select(r => r["REQ_ID"].ToString()));
        }

        /// <summary>
        /// "明细ID_数量" 逗号分隔中数量大于 0 的：明细ID → 数量
        /// </summary>
        private static Dictionary<decimal, decimal> DetailQuantities(string invoiceDetailIdWithQuantity)
        {
            Dictionary<decimal, decimal> items = new Dictionary<decimal, decimal>();
            foreach (string item in invoiceDetailIdWithQuantity.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "12_2,15_0,x" gives {12: 2}, since 15_0 has no positive quantity and x has no
                // underscore; a part like a_b throws FormatException, and a repeated id keeps the
                // last quantity.
                string[] pair = item.Split('_');
                if (pair.Length == 2 && Convert.ToDecimal(pair[1]) > 0)
                {
                    items[Convert.ToDecimal(pair[0])] = Convert.ToDecimal(pair[1]);
                }
            }
            return items;
        }

        /// <summary>
        /// 病区为住院患者申请退药时可退的药品费用（按本科室的医嘱，MAX_COUNT 为可退数量）；inputCode 为药名前缀；卡号参数不作条件
        /// </summary>
        public DataSet GetBackDrugByInputCodeForOtherDeptDetail(string inputCode, decimal patInHosId, string deptId, string patCostCardNo, string patCardNo,
            string isAddInBillRecord)
        {
            return GetDALInstance<IBackChargeDAL>().SelectInBillRecordsCanRefund(false, patInHosId, true, deptId, inputCode, true);
        }

        /// <summary>
        /// 为住院患者（IN_PAT_ID）申请退费时可退的非药品费用（按本科室的医嘱或执行科室，MAX_COUNT 为可退数量）；
        /// isCanRefundZeroPrice 为 "1" 时含单价为 0 的项目；其余参数不作条件
        /// </summary>
        public DataSet GetPatCoreBillRecordsForBackCostForOtherDeptDetail(string inputCode, decimal inPatId, string deptId, string backCostDeptSSGL,
            string orderClass, string isCanRefundZeroPrice, string patCardNo, string patCostCardNo)
        {
            return GetDALInstance<IBackChargeDAL>().SelectInBillRecordsCanRefund(true, inPatId, false, deptId, inputCode, isCanRefundZeroPrice == "1");
        }

        /// <summary>
        /// 写入退药申请（每条记下新的 REFUND_ID）；有写不进的为 false
        /// </summary>
        public bool AddBackDrug(List<InRefundRecord> backDrugList)
        {
            IBackChargeDAL dal = GetDALInstance<IBackChargeDAL>();
            // TrueForAll stops at the first failed insert, so later records are not written.
            return backDrugList.TrueForAll(dal.InsertInRefundRecord);
        }

        /// <summary>
        /// 写入其他科室项目的退费申请（每条记下新的 REFUND_ID）；有写不进的为 false
        /// </summary>
        public bool AddBackDrugForOtherDept(List<InRefundRecord> backDrugList)
        {
            return AddBackDrug(backDrugList);
        }

        /// <summary>
        /// 执行科室的退费方式（同 BackChargeBL.GetBackChargeType）
        /// </summary>
        public string GetBackChargeType(string deptId)
        {
            return GetDALInstance<IBackChargeDAL>().SelectBackChargeType(deptId).ToString();
        }

        /// <summary>
        /// 取消退费申请：删去其中状态在 statusList 的；有删去的为 true
        /// </summary>
        public bool DropCancelBackChargedRecord(string refundIds, string statusList)
        {
            // True when at least one record was deleted.
            return GetDALInstance<IBackChargeDAL>().DeleteInRefundRecords(refundIds, statusList) > 0;
        }
    

        /// <summary>
        /// 移动端护士（病区 nurseChargeType WARD）按输入码选项目：科室可开的项目与药品（同门诊医生站选项目）
        /// </summary>
        public DataSet GetOrdersInfoByInputCodeForXYGZZ(string inputCode, NurseChargeType nurseChargeType, string deptId, string source, int chargeClassId,
            bool isXy)
        {
            ZYHISModel.Order.ParamDocOrderSelect param = new ZYHISModel.Order.ParamDocOrderSelect();
            param.InputCode = inputCode;
            param.DeptId = deptId;
            param.Source = source;
            param.ChargeClassId = chargeClassId;
            param.IsXy = isXy;
            // Runs on a new OrderChargeSelectBL given only hisDataObj, not this instance's
            // transfer.
            return new Order.OrderChargeSelectBL(hisDataObj).GetOrdersInfoForMzysz(param);
        }

        /// <summary>
        /// 移动端医生（门诊）按输入码选项目
        /// </summary>
        public DataSet GetOrdersInfoByInputCodeForDoc(ParamSelectOrder param)
        {
            // Forwards the fields of param unchanged.
            return GetOrdersInfoByInputCodeForXYGZZ(param.inputCode, param.nurseChargeType, param.deptId, param.source, param.chargeClassId, param.isXy);
        }
    }
}
