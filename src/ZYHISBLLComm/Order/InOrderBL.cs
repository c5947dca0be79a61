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
            IInPatsDAL dal = GetDALInstance<IInPatsDAL>();
            foreach (decimal patInHosId in patInHosIds)
            {
                dal.UpdateSingleDiseaseName(patInHosId);
            }
        }

        public override string CheckCureOrderIsInvalid(IList<InOrder> inOrders, string billType)
        {
            IInOrderDAL dal = GetDALInstance<IInOrderDAL>();
            DataSet bills = GetDALInstance<IChargeDAL>().SelectInBillRecordByOrderIds(
                inOrders.Select(o => o.PatInHosId).Distinct().ToList(), inOrders.Select(o => o.InOrderId).ToList());
            foreach (InOrder order in inOrders)
            {
                InOrder current = dal.SelectInOrderById(order.InOrderId);
                if (current == null || current.OrderStatus == 0)
                {
                    return "医嘱[" + order.OrderName + "]已作废，不能执行！";
                }
                bool billed = bills.Tables[0].Select("IN_ORDER_ID = " + order.InOrderId).Length > 0;
                if (billType == "0" && billed)
                {
                    return "医嘱[" + order.OrderName + "]已计费，不能重复执行！";
                }
                if (billType != "0" && !billed)
                {
                    return "医嘱[" + order.OrderName + "]未计费，不能冲销！";
                }
            }
            return "";
        }

        public override IList<InBillRecord> CreateInBillRecordForExecCureOrder(IList<InOrder> inOrders, ref string errCode, string billType)
        {
            IList<InBillRecord> records = new List<InBillRecord>();
            foreach (InOrder order in inOrders)
            {
                InBillRecord record = new InBillRecord();
                record.InOrderId = order.InOrderId;
                record.PatInHosId = order.PatInHosId;
                record.InPatId = order.InPatId;
                record.HospitalId = order.HospitalId;
                record.ChargePriceId = order.ChargePrice;
                record.ChargePriceName = order.OrderName;
                record.Quantity = billType == "0" ? order.GetQuantity : -order.GetQuantity;
                record.Price = order.Price;
                records.Add(record);
            }
            return records;
        }

        public override bool ModiInOrderStatusForNurseExec(decimal patInHosId, string inOrderIds, int orderStatus, int dispenseStatus, decimal babyId,
            int execTimes, string memo)
        {
            return GetDALInstance<IInOrderDAL>().UpdateInOrderStatusForExec(patInHosId, inOrderIds, orderStatus, hisDataObj.UserSysId, hisDataObj.DateTimeNow) > 0;
        }
    }
}
