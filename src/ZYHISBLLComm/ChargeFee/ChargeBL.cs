/*
 * Carries out outpatient charge changes and inpatient refund confirmations through data access
 * objects obtained with GetDALInstance. Each call is given the operator, department and clock from
 * hisDataObj. Most methods are a single DAL call. The ones that combine several are the
 * temp-charge lookup, the turning of a charge line back into a temp charge, and the two refund
 * confirmations, which either insert offsetting bills or hand refund records to the drug refund
 * logic. No method here commits or rolls back a transaction itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Charge;
using ZYHISDAL.Order;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.ChargeFee
{
    public class ChargeBL : AbstractBLL, IChargeBL
    {
        public ChargeBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public ChargeBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        public bool ModifyInvoiceChargeDetailFlagExec(string invoiceDetailIds, bool flagExec, bool isCheckExeDept, bool isRecordExecutor)
        {
            // Department and executor are passed only when their flags are set; otherwise null
            // goes in, e.g. isCheckExeDept false means no department restriction.
            return GetDALInstance<IOutChargeCureDAL>().UpdateFlagExec(invoiceDetailIds, flagExec, isCheckExeDept ? hisDataObj.DeptId : null,
                isRecordExecutor ? hisDataObj.UserSysId : null, hisDataObj.DateTimeNow);
        }

        public IList<OutOrderChargeTmp> GetOutOrderChargeTmpListByAutoIdList(string autoIds)
        {
            IOutOrderChargeTmpDAL dal = GetDALInstance<IOutOrderChargeTmpDAL>();
            List<OutOrderChargeTmp> list = new List<OutOrderChargeTmp>();
            // Empty entries are skipped, so "5,,7," looks up 5 and 7; a non-number throws
            // FormatException and a null string throws before any lookup; ids are looked up one by
            // one and the list keeps their order, duplicates included.
            foreach (string autoId in autoIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                OutOrderChargeTmp chargeTmp = dal.SelectOutOrderChargeTmpById(Convert.ToDecimal(autoId));
                // Missing and invalidated temp charges are left out silently, so the result can be
                // shorter than the id list.
                if (chargeTmp != null && !chargeTmp.IsInvalid)
                {
                    list.Add(chargeTmp);
                }
            }
            return list;
        }

        public bool ModifyInvoiceDetailChargeFlagExec(string invoiceDetailIds)
        {
            return GetDALInstance<IOutChargeCureDAL>().UpdateFlagExecByInvoiceDetailIds(invoiceDetailIds, false);
        }

        public bool ModifyMzOrdersStatusBilling(string invoiceDetailIds, int orderStatus)
        {
            return GetDALInstance<IOutOrderDAL>().UpdateOrderStatusByInvoiceDetailIds(invoiceDetailIds, orderStatus);
        }

        public bool SaveOutOrderChargeTmp(OutChargeCure outChargeCure)
        {
            // When the order is gone, a blank OutOrders is used, so register, main order,
            // prescription code, spec and unit take that object's defaults instead of failing.
            OutOrders order = GetDALInstance<IOutOrderDAL>().SelectOutOrderById(outChargeCure.OrderId) ?? new OutOrders();
            OutOrderChargeTmp tmp = new OutOrderChargeTmp
            {
                PatId = outChargeCure.OutPatId, CardId = outChargeCure.CardId, RegisterId = order.RegisterId, OrderMainId = order.MainOrderId,
                OrderId = outChargeCure.OrderId, PresCode = order.PresCode, ChargeId = outChargeCure.ChargeId, ChargeType = outChargeCure.ChargeType,
                Price = outChargeCure.Price, Quantity = outChargeCure.Quantity, Amount = outChargeCure.Amount, PreferentialAmount = outChargeCure.PreferentialAmount,
                MedInsuranceAmount = outChargeCure.MedInsuranceAmount, GetAmount = outChargeCure.GetAmount, DocSysId = outChargeCure.DocSysId,
                BillDeptId = outChargeCure.BillDeptId, ExeDeptId = outChargeCure.ExeDeptId, Id1 = outChargeCure.Id1, Col1 = outChargeCure.Col1,
                Spec = order.Spec, Unit = order.Unit, HospitalId = outChargeCure.HospitalId, OperatorId = hisDataObj.UserSysId, CreateTime = hisDataObj.DateTimeNow
            };
            // True only when the insert reports a positive result.
            return GetDALInstance<IOutOrderChargeTmpDAL>().InsertOutOrderChargeTmp(tmp) > 0;
        }

        public DataSet QueryInvoiceDeatilByDateAndoutPatId(string beginDate, string endDate, decimal outPatId)
        {
            return GetDALInstance<IOutChargeMainDAL>().SelectInvoiceDetailByDate(outPatId, beginDate, endDate);
        }

        public DataSet SelectInvoiceMain(string invoiceId)
        {
            return GetDALInstance<IOutChargeCureDAL>().SelectInvoiceDetailIds(Convert.ToDecimal(invoiceId));
        }

        public bool DeleteInvoiceMainById(decimal invoiceId)
        {
            return GetDALInstance<IOutChargeMainDAL>().DeleteOutChargeMain(invoiceId);
        }

        public bool DeleteInvoiceDetailsCharge(string invoiceDetailIds)
        {
            return GetDALInstance<IOutChargeCureDAL>().DeleteOutChargeCures(invoiceDetailIds);
        }

        public bool ModifyInvoiceDetailChargeForOutChargeExe(string invoiceDetailIds, string execTime)
        {
            return GetDALInstance<IOutChargeCureDAL>().UpdateFlagExecForOutChargeExe(invoiceDetailIds);
        }

        public bool ModifyMzOrdersForOutChargeExe(string invoiceDetailIds, string execTime)
        {
            // A null or empty execTime takes the context clock; any other text must parse as a
            // date or Convert throws.
            DateTime time = string.IsNullOrEmpty(execTime) ? hisDataObj.DateTimeNow : Convert.ToDateTime(execTime);
            return GetDALInstance<IOutOrderDAL>().UpdateOrderExeByInvoiceDetailIds(invoiceDetailIds, hisDataObj.UserSysId, time);
        }

        public InBillRecord GetInBillRecordByInBillID(decimal inBillId)
        {
            return GetDALInstance<IChargeDAL>().SelectInBillRecordByInBillID(inBillId);
        }

        public bool ExecTrueBackCharge(IList<InBillRecord> inBillRecords, string refundIds, int refundStatus)
        {
            IChargeDAL chargeDAL = GetDALInstance<IChargeDAL>();
            IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>();
            // Offsetting bills are written only for PharmacyPass; any other status only updates
            // the refund records below.
            if (refundStatus == (int)InRefundRecord.RefundStatusEnum.PharmacyPass)
            {
                foreach (InBillRecord bill in inBillRecords)
                {
                    // The id is cleared before inserting so each bill is stored as a new row, then
                    // replaced by the id the insert returns.
                    bill.InBillId = 0;
                    bill.InBillId = chargeDAL.InsertInBillRecord(bill);
                    // The bill amount, negative for a refund, is added to the stay's running cost.
                    chargeDAL.UpdatePatInHosCosts(bill.PatInHosId, bill.Amount);
                }
            }
            bool updated = false;
            foreach (decimal refundId in StringHelper.GetDecimalListFromStrJoin(refundIds, ','))
            {
                // The DAL call stands left of || so it runs for every id; the result is true if
                // any update hit a row, and false for an empty id list.
                updated = backChargeDAL.UpdateInRefundRecordStatus(refundId, refundStatus, hisDataObj.UserSysId, hisDataObj.DateTimeNow) || updated;
            }
            return updated;
        }

        public bool ExecTrueBackChargeForDrug(string refundIds)
        {
            IBackChargeDAL backChargeDAL = GetDALInstance<IBackChargeDAL>();
            IDispenseDAL dispenseDAL = GetDALInstance<IDispenseDAL>();
            List<InRefundRecord> records = new List<InRefundRecord>();
            foreach (decimal refundId in StringHelper.GetDecimalListFromStrJoin(refundIds, ','))
            {
                InRefundRecord record = backChargeDAL.SelectInRefundRecordById(refundId);
                DispenseDetail detail = record == null ? null : dispenseDAL.SelectDispenseDetailByInBillId(record.InBillId);
                // A missing refund record or dispense detail returns false at once, before
                // RefundDrugs, so nothing is refunded for any of the ids.
                if (detail == null)
                {
                    return false;
                }
                record.DispenseDetailId = detail.DispenseDetailId;
                records.Add(record);
            }
            // All records, each carrying its dispense detail, go to the drug refund in one call
            // with the context department; an empty id list still makes the call and then returns
            // false.
            new ZYHISBLLDRUG.FaceSendAndRefund(hisDataObj).RefundDrugs(records, hisDataObj.DeptId);
            return records.Count > 0;
        }
    

        public bool UpdateOutChargeFlagCanRefund(string invoiceDetailIds, int status)
        {
            return GetDALInstance<IOutChargeCureDAL>().UpdateFlagCanRefund(invoiceDetailIds, status);
        }
    }
}
