/*
 * Concrete formal-order logic used when nurses execute or revoke inpatient orders. The cure-order
 * check loads the bill records for all given orders in one query and then reads each order again,
 * so a void recorded after the caller loaded it is still caught. Bill creation builds positive or
 * negative charge lines from each order's quantity and price. It skips orders that already have
 * pending bills and reports their bill IDs through errCode. Status, revocation, charge
 * cancellation and department changes are single DAL calls. The session's HISDataObj supplies the
 * user and time for execution and for failure logging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISDAL.Charge;
using ZYHISDAL.In;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 正式医嘱业务
    /// </summary>
    public class InOrderBL : AbstractInOrderBL
    {
        public InOrderBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public InOrderBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 正式医嘱，没有时为 null
        /// </summary>
        public InOrder GetInOrdersByOrderId(decimal inOrderId)
        {
            return GetDALInstance<IInOrderDAL>().SelectInOrderById(inOrderId);
        }

        /// <summary>
        /// 重新取患者首页单病种（主诊断）
        /// </summary>
        public void UpdateSingleDiseaseBill(IList<decimal> patInHosIds)
        {
            // Makes one DAL call per admission; an empty list does nothing.
            IInPatsDAL dal = GetDALInstance<IInPatsDAL>();
            foreach (decimal patInHosId in patInHosIds)
            {
                dal.UpdateSingleDiseaseName(patInHosId);
            }
        }

        public override string CheckCureOrderIsInvalid(IList<InOrder> inOrders, string billType)
        {
            IInOrderDAL dal = GetDALInstance<IInOrderDAL>();
            // One query covers every patient and order in the batch. Using distinct patient IDs
            // keeps that list short when many orders share one admission.
            DataSet bills = GetDALInstance<IChargeDAL>().SelectInBillRecordByOrderIds(
                inOrders.Select(o => o.PatInHosId).Distinct().ToList(), inOrders.Select(o => o.InOrderId).ToList());
            foreach (InOrder order in inOrders)
            {
                // The order is read again rather than trusting the object passed in. A missing row
                // is reported the same way as status 0 (voided), and the first failing order ends
                // the check.
                InOrder current = dal.SelectInOrderById(order.InOrderId);
                if (current == null || current.OrderStatus == 0)
                {
                    return "医嘱[" + order.OrderName + "]已作废，不能执行！";
                }
                // billed is true if any bill row exists. With billType "0", only rows whose
                // FLAG_EXEC is not 0 block execution, so an order whose only bill has FLAG_EXEC 0
                // still passes.
                bool billed = bills.Tables[0].Select("IN_ORDER_ID = " + order.InOrderId).Length > 0;
                if (billType == "0" && bills.Tables[0].Select("IN_ORDER_ID = " + order.InOrderId + " AND FLAG_EXEC <> 0").Length > 0)
                {
                    return "医嘱[" + order.OrderName + "]已计费，不能重复执行！";
                }
                // For a reversal, meaning any billType other than "0", the order needs at least
                // one bill row, whatever its flag.
                if (billType != "0" && !billed)
                {
                    return "医嘱[" + order.OrderName + "]未计费，不能冲销！";
                }
            }
            // An empty string means every order passed, and an empty order list also gives an
            // empty string.
            return "";
        }

        public override IList<InBillRecord> CreateInBillRecordForExecCureOrder(IList<InOrder> inOrders, ref string errCode, string billType)
        {
            IList<InBillRecord> records = new List<InBillRecord>();
            IInOrderDAL dal = GetDALInstance<IInOrderDAL>();
            foreach (InOrder order in inOrders)
            {
                //已记账待执行的医嘱不再产生费用，返回其费用ID
                IList<decimal> pending = billType == "0" ? dal.SelctInBillIdByInOrderId(order.PatInHosId, order.InOrderId.ToString()) : new List<decimal>();
                // For reversals, pending is always empty, so every order gets a record.
                if (pending.Count > 0)
                {
                    // The order's bill IDs are added after a comma when errCode already has text.
                    // For example, 101 and 102 give "101,102", and a later order with 205 makes it
                    // "101,102,205".
                    errCode += (string.IsNullOrEmpty(errCode) ? "" : ",") + StringHelper.GetStrJoinFromList(pending, ",");
                    continue;
                }
                InBillRecord record = new InBillRecord();
                record.InOrderId = order.InOrderId;
                record.PatInHosId = order.PatInHosId;
                record.InPatId = order.InPatId;
                record.HospitalId = order.HospitalId;
                // The order's ChargePrice value becomes the charge item ID, and its order name
                // becomes the charge name.
                record.ChargePriceId = order.ChargePrice;
                record.ChargePriceName = order.OrderName;
                // A reversal line carries the negated quantity at the same price. For example, 3
                // at 10 becomes -3 at 10 and offsets the original charge.
                record.Quantity = billType == "0" ? order.GetQuantity : -order.GetQuantity;
                record.Price = order.Price;
                records.Add(record);
            }
            return records;
        }

        public override bool ModiInOrderStatusForNurseExec(decimal patInHosId, string inOrderIds, int orderStatus, int dispenseStatus, decimal babyId,
            int execTimes, string memo)
        {
            // Returns true when at least one row changed. The executing nurse and the time come
            // from hisDataObj.
            return GetDALInstance<IInOrderDAL>().UpdateInOrderStatusForExec(patInHosId, inOrderIds, orderStatus, hisDataObj.UserSysId, hisDataObj.DateTimeNow) > 0;
        }

        public override bool ModiInOrderStatusByIdRevocation(decimal patInHosId, string inOrderIds, int orderStatus)
        {
            return GetDALInstance<IInOrderDAL>().UpdateOrderStatusOnlyInOrders(patInHosId, inOrderIds, orderStatus);
        }

        public override IList<InOrder> SelecInOrdersDocOrderId(string inOrderIds)
        {
            IInOrderDAL dal = GetDALInstance<IInOrderDAL>();
            // IDs that no longer resolve to an order are dropped, so the result can be shorter
            // than the ID list.
            return StringHelper.GetDecimalListFromStrJoin(inOrderIds, ',').Select(dal.SelectInOrderById).Where(o => o != null).ToList();
        }

        public override bool ModiDocOrderStatusById(decimal docOrderId)
        {
            // 5 is the execution-failed status named in the base-class comment.
            return GetDALInstance<IInOrderDAL>().UpdateDocOrderStatusById(docOrderId, 5);
        }

        public override bool ModiBillRecordByIdInorder(string inOrderIds, string userSysId)
        {
            return GetDALInstance<IInOrderDAL>().UpdateInBillRecordOperator(inOrderIds, userSysId);
        }

        public override bool DeleteBillRecordById(string inOrderIds)
        {
            return GetDALInstance<IInOrderDAL>().DeleteInBillRecordByInOrderId(inOrderIds);
        }

        public override bool UpdateInOrderStatusFlagExec(string inOrderIds)
        {
            // Sets the execution flag of the bill records to 1 for every order in the comma list.
            return GetDALInstance<IInOrderDAL>().UpdateInBillRecordFlagExecByInOrderId(inOrderIds, 1);
        }

        public override IList<InOrder> GetInOrderListWithLock(decimal patInHosId, string inOrderIds)
        {
            return GetDALInstance<IInOrderDAL>().SelectInOrdersByIds(patInHosId, inOrderIds);
        }

        public override IList<InOrder> GetInOrderList(decimal patInHosId, string inOrderIds)
        {
            return GetDALInstance<IInOrderDAL>().SelectInOrdersByIds(patInHosId, inOrderIds);
        }

        public override bool AddOrderExeFailTrack(IList<InOrder> inOrders, int failType)
        {
            // Each failure row records the current user and the session time.
            return GetDALInstance<IInOrderDAL>().InsertOrderExeFail(inOrders, failType, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
        }

        public override bool UpdateInOrderExeDeptByInOrderId(string inOrderIds, string exeDeptId)
        {
            return GetDALInstance<IInOrderDAL>().UpdateInOrderExeDept(inOrderIds, exeDeptId);
        }

        public override bool UpdateInordersChargePriceByInorderId(decimal inOrderId, decimal newChargeId, string chargeName, string spec, decimal price,
            int chargeType, decimal oldChargeId)
        {
            return GetDALInstance<IInOrderDAL>().UpdateInOrderChargePrice(inOrderId, newChargeId, chargeName, spec, price, chargeType);
        }

        /// <summary>
        /// 已计费医嘱的费用（ID 逗号分隔）改执行标志（1 记账）
        /// </summary>
        public bool ModifyInBillRecordFlagExecForExecNetWorkOrder(string inBillIds, int flagExec)
        {
            return GetDALInstance<IInOrderDAL>().ModifyInBillRecordFlagExecForExecNetWorkOrder(inBillIds, flagExec);
        }

        /// <summary>
        /// 发药请求的药品费用
        /// </summary>
        public InBillRecord CreateInBillRecordForSendDrug(DispenseReq req, DrugPrice drugPrice, DateTime createTime)
        {
            // CreateTime and TallyTime share the given time. The price, name, spec and unit come
            // from the drug price, and the IDs and quantity come from the dispense request.
            // Nothing is saved here.
            return new InBillRecord
            {
                PatInHosId = req.PatInHosId, InPatId = req.InPatId, InOrderId = req.InOrderId, OrderMainId = req.OrderMainId,
                ChargePriceId = drugPrice.DrugPriceId, ChargePriceName = drugPrice.ChargeName, Spec = drugPrice.Spec, UnitName = drugPrice.PackageUnitName,
                Price = drugPrice.Price, Quantity = req.Quantity, HospitalId = req.HospitalId, CreateTime = createTime, TallyTime = createTime
            };
        }
    

        /// <summary>
        /// 患者们已签名、护士尚未抄转的医生医嘱
        /// </summary>
        public DataSet GetNotCopyDocOrder(IList<decimal> patInHosIds)
        {
            // The admission IDs are joined into one comma string before the query.
            return GetDALInstance<ZYHISDAL.Clinic.IDocOrderDAL>().SelectNotCopyDocOrder(StringHelper.GetStrJoinFromList(patInHosIds, ","));
        }
    }
}
