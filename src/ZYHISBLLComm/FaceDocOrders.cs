/*
 * Wraps the inpatient doctor-order data access for deleting, stopping, signing, pasting and
 * back-filling orders, plus special-order and status checks. Each public method gets an
 * IDocOrderDAL (or a related DAL) from AbstractBLL and mostly turns a row count into a bool. The
 * two bulk writers, AddDocOrdersList and CreateDocOrdersByInOrders, build one DocOrder per input
 * row with new serials, insert them one by one and stop at the first failed write. Shared state is
 * limited to hisDataObj, which supplies the user, department, hospital and current time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISDAL;
using ZYHISDAL.Clinic;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院医生医嘱：删除、停止、签名、复制粘贴、补录
    /// </summary>
    public class FaceDocOrders : AbstractBLL
    {
        public FaceDocOrders(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceDocOrders(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 删除医嘱；isUpdateOrderStatus 为 "1" 时只置为作废
        /// </summary>
        public bool RemoveOrder(string orderMainIds, decimal patInHosId, string isUpdateOrderStatus)
        {
            // Any value other than exactly "1", including null, passes false. Success means the
            // DAL reported at least one affected row.
            return GetDALInstance<IDocOrderDAL>().DeleteDocOrders(orderMainIds, patInHosId, isUpdateOrderStatus == "1") > 0;
        }

        /// <summary>
        /// 申请停止医嘱
        /// </summary>
        public bool StopDocOrders(string orderMainIds, decimal patInHosId, DateTime stopTime)
        {
            // The final false marks this as a stop request. CancelPrepareStopOrder reuses the same
            // DAL call with true.
            return GetDALInstance<IDocOrderDAL>().StopDocOrders(orderMainIds, patInHosId, stopTime, hisDataObj.UserSysId, hisDataObj.DeptId, false) > 0;
        }

        /// <summary>
        /// 取消停止申请
        /// </summary>
        public bool CancelPrepareStopOrder(string orderMainIds, decimal patInHosId)
        {
            // Cancelling passes the current time and empty user and department ids where a stop
            // request passes the real stop time and the signer.
            return GetDALInstance<IDocOrderDAL>().StopDocOrders(orderMainIds, patInHosId, hisDataObj.DateTimeNow, "", "", true) > 0;
        }

        /// <summary>
        /// 一组医嘱的全部信息（复制、粘贴用）
        /// </summary>
        public DataTable GetSingleOrder(string orderMainId, decimal patInHosId)
        {
            return GetDALInstance<IDocOrderDAL>().SelectSingleOrder(orderMainId, patInHosId);
        }

        /// <summary>
        /// 签名暂存医嘱，result 返回签名的条数
        /// </summary>
        public bool SignDocOrders(string orderMainIds, decimal patInHosId, ref int result)
        {
            // Passes the explicit id list with order type -1, the reverse of SignAllDocOrders. The
            // signed count goes out through result.
            result = GetDALInstance<IDocOrderDAL>().SignDocOrders(orderMainIds, -1, patInHosId, hisDataObj.UserSysId, hisDataObj.DeptId);
            // Returns true whatever the count, so callers must check result to tell whether
            // anything was signed.
            return true;
        }

        /// <summary>
        /// 签名患者某类型（1 长期 2 临时 3 长期医嘱临时执行）的全部暂存医嘱
        /// </summary>
        public bool SignAllDocOrders(int orderType, decimal patInHosId)
        {
            // Passes an empty id list and a real order type. Returns false when the DAL signs
            // nothing.
            return GetDALInstance<IDocOrderDAL>().SignDocOrders("", orderType, patInHosId, hisDataObj.UserSysId, hisDataObj.DeptId) > 0;
        }

        /// <summary>
        /// 按 LabBll.CreateDocOrderTable 的行写入新医嘱（粘贴）：每个原主医嘱一个新主医嘱，序号接在患者最大序号后
        /// </summary>
        public bool AddDocOrdersList(DataTable orders)
        {
            IDocOrderDAL dal = GetDALInstance<IDocOrderDAL>();
            ICreateSerial serial = GetDALInstance<ICreateSerial>();
            // Maps each source OrderMainId to a new main id so that pasted rows keep their
            // grouping. For example, rows with old main ids A, A, B get two new serials, and the
            // first two rows share one.
            Dictionary<string, decimal> mainIds = new Dictionary<string, decimal>();
            // Captured once, so every row in the batch gets the same insert, stop, copy and
            // bill-sign time.
            DateTime now = hisDataObj.DateTimeNow;
            foreach (DataRow row in orders.Rows)
            {
                decimal patInHosId = Convert.ToDecimal(row["PatInHosId"]);
                decimal inPatId = Convert.ToDecimal(row["InPatId"]);
                string oldMainId = row["OrderMainId"].ToString();
                DocOrder order = new DocOrder();
                if (!mainIds.ContainsKey(oldMainId))
                {
                    // A new main serial is drawn only the first time an old main id is seen.
                    mainIds[oldMainId] = serial.GetNewSerial("IN_ORDER_MAIN_ID");
                }
                order.OrderMainId = mainIds[oldMainId];
                order.DocOrderId = serial.GetNewSerial("IN_ORDER_ID");
                // Re-read for every row, after the previous row's insert. This lets each row
                // follow the patient's current maximum instead of all rows taking the same value.
                order.SortNo = dal.SelectMaxOrderNo(patInHosId, inPatId) + 1;
                order.HospitalId = hisDataObj.HospitalId;
                order.PatInHosId = patInHosId;
                order.InPatId = inPatId;
                // A cell that is DBNull or empty becomes -1 through ToInt/ToDecimal. A column
                // missing from the table makes the DataRow indexer throw instead.
                order.OrderNo = ToInt(row["OrderNo"]);
                order.OrderId = ToDecimal(row["OrderId"]);
                order.DrugId = ToDecimal(row["DrugId"]);
                order.OrderClassId = ToInt(row["OrderClassId"]);
                order.OrderClassName = row["OrderClassName"].ToString();
                order.OrderSpecial = ToInt(row["OrderSpecial"]);
                order.OrderType = ToInt(row["OrderType"]);
                order.OrderProp = ToDecimal(row["OrderProp"]);
                order.OrderSource = ToInt(row["OrderSource"]);
                order.OrderName = row["OrderName"].ToString();
                order.OrderText = row["OrderText"].ToString();
                order.OrderShow = row["OrderShow"].ToString();
                order.Price = ToDecimal(row["Price"]);
                order.DrugSpecId = ToDecimal(row["DrugSpecId"]);
                order.Spec = row["Spec"].ToString();
                order.DrugChargeType = ToInt(row["DrugChargeType"]);
                order.Quantity = ToDecimal(row["Quantity"]);
                order.Dosage = ToDecimal(row["Dosage"]);
                order.DosageUnit = row["DosageUnit"].ToString();
                order.UsageId = ToInt(row["UsageId"]);
                order.FrequencyId = ToInt(row["FrequencyId"]);
                order.InsertTime = now;
                order.InsertTimeSys = now;
                order.DurationIntervalTimespanId = ToInt(row["DurationIntervalTimespanId"]);
                order.OrderDeptId = row["OrderDeptId"].ToString();
                order.OrderDocId = row["OrderDocId"].ToString();
                order.OrderStatus = ToInt(row["OrderStatus"]);
                order.BabyId = ToDecimal(row["BabyId"]);
                order.Memo = row["Memo"].ToString();
                order.Speed = ToDecimal(row["Speed"]);
                order.SpeedText = row["SpeedText"].ToString();
                // A flag is true only when the cell converts to exactly 1. An empty cell gives -1
                // and so false.
                order.IsTakemed = ToInt(row["FlagTakeMed"]) == 1;
                order.IsStatus1 = ToInt(row["FlagStatus1"]) == 1;
                order.IsStatus2 = ToInt(row["FlagStatus2"]) == 1;
                order.IsStatus4 = ToInt(row["FlagStatus4"]) == 1;
                order.IsStatus5 = ToInt(row["FlagStatus5"]) == 1;
                order.IsContinued = ToInt(row["FlagContinued"]) == 1;
                order.IsNoncom = ToInt(row["FlagNoncom"]) == 1;
                order.IsAdd = ToInt(row["FlagAdd"]) == 1;
                order.Pairs = ToInt(row["Pairs"]);
                order.ExeDeptId = row["ExeDeptId"].ToString();
                order.PackageUnitId = ToInt(row["PackageUnitId"]);
                order.PackageUnitName = row["PackageUnitName"].ToString();
                order.UsagesForHerbalId = ToInt(row["UsagesForHerbalId"]);
                order.StStatus = row["StStatus"].ToString();
                order.SkinTest = ToInt(row["SkinTest"]);
                order.SkinTestTypeId = ToInt(row["SkinTestTypeId"]);
                order.SelfBurdenRatio = ToDecimal(row["SELF_BURDEN_RATIO"]);
                order.FirstExeTime = ToInt(row["firstExeTime"]);
                order.StopTime = now;
                order.StopTimeSys = now;
                order.CopySignTime = now;
                order.CopyStopTime = now;
                order.OrderBillSignTime = now;
                // Both relation ids are set to -1, the same value ToDecimal gives for an empty
                // cell.
                order.RelationOrderMainId = decimal.MinusOne;
                order.StopOrderRelationId = decimal.MinusOne;
                order.RedLineId = 1;
                // The first failed insert returns false at once. Rows inserted earlier in the loop
                // are not undone here.
                if (!dal.InsertDocOrder(order))
                {
                    return false;
                }
            }
            // An empty table returns false even though no insert failed.
            return orders.Rows.Count > 0;
        }

        /// <summary>
        /// 为直接计费的正式医嘱补录医生医嘱（已签名），并把正式医嘱对应到补录的医嘱
        /// </summary>
        public bool CreateDocOrdersByInOrders(decimal patInHosId, string inOrderIds, decimal babyId, int orderSource, string orderDocId, string backStatus)
        {
            IDocOrderDAL docDAL = GetDALInstance<IDocOrderDAL>();
            IInOrderDAL inDAL = GetDALInstance<IInOrderDAL>();
            ICreateSerial serial = GetDALInstance<ICreateSerial>();
            DateTime now = hisDataObj.DateTimeNow;
            foreach (InOrder inOrder in inDAL.SelectInOrdersByIds(patInHosId, inOrderIds))
            {
                DocOrder order = new DocOrder();
                order.DocOrderId = serial.GetNewSerial("IN_ORDER_ID");
                // Unlike the paste path, no new main serial is drawn. The doc order joins the
                // in-order's existing main id.
                order.OrderMainId = inOrder.OrderMainId;
                // Queried per in-order after the previous insert, so successive orders for the
                // same InPatId do not all get the same max + 1.
                order.SortNo = docDAL.SelectMaxOrderNo(patInHosId, inOrder.InPatId) + 1;
                order.HospitalId = inOrder.HospitalId;
                order.PatInHosId = patInHosId;
                order.InPatId = inOrder.InPatId;
                order.OrderNo = 1;
                order.OrderId = inOrder.ChargePrice;
                order.OrderSpecial = inOrder.OrderSpecial;
                order.OrderType = inOrder.OrderType;
                order.OrderProp = inOrder.OrderProp;
                order.OrderSource = orderSource;
                order.OrderName = inOrder.OrderName;
                order.OrderShow = inOrder.OrderName;
                order.Price = inOrder.Price;
                order.Spec = inOrder.Spec;
                order.Quantity = inOrder.GetQuantity;
                order.Dosage = inOrder.Dosage;
                order.UsageId = inOrder.UsageId;
                order.FrequencyId = inOrder.FrequencyId;
                order.InsertTime = now;
                order.InsertTimeSys = now;
                order.OrderDeptId = hisDataObj.DeptId;
                order.OrderDocId = orderDocId;
                order.SignDocId1 = orderDocId;
                order.SignDeptId1 = hisDataObj.DeptId;
                // Status 1 together with SignDocId1/SignDeptId1 writes the order as already
                // signed, with no separate signing step.
                order.OrderStatus = 1;
                // Convert.ToInt32 gives 0 for a null string and throws FormatException for
                // non-numeric text.
                order.BackStatus = Convert.ToInt32(backStatus);
                order.BabyId = babyId;
                order.ExeDeptId = inOrder.ExeDeptId;
                order.ChargeClassId = inOrder.ChargeClassId;
                order.SelfBurdenRatio = inOrder.SelfBurdenRatio;
                order.StopTime = now;
                order.StopTimeSys = now;
                order.CopySignTime = now;
                order.CopyStopTime = now;
                order.OrderBillSignTime = now;
                order.RelationOrderMainId = decimal.MinusOne;
                order.StopOrderRelationId = decimal.MinusOne;
                // Short-circuit: the in-order is linked to the new doc order only if the insert
                // succeeded. Either failure stops the loop with false.
                if (!docDAL.InsertDocOrder(order) || !inDAL.UpdateInOrderDocOrder(inOrder.InOrderId, order.DocOrderId, order.OrderMainId))
                {
                    return false;
                }
            }
            // Also true when the selection returns no in-orders.
            return true;
        }

        /// <summary>
        /// 补录申请单：主医嘱ID → 申请单ID
        /// </summary>
        public bool ModifyDocOrderForRequestInfo(Dictionary<decimal, decimal> mainOrderVsRequestForm, int requestType)
        {
            IDocOrderExtendDAL dal = GetDALInstance<IDocOrderExtendDAL>();
            // All stops at the first pair whose update touches no rows, so later pairs are not
            // attempted. An empty dictionary returns true.
            return mainOrderVsRequestForm.All(p => dal.UpdateRequestForm(p.Key, p.Value, requestType) > 0);
        }

        /// <summary>
        /// Turns a cell into an int, with -1 for an empty cell.
        /// </summary>
        private static int ToInt(object value)
        {
            string text = Convert.ToString(value);
            // Convert.ToString turns null and DBNull into "", so both become -1. Otherwise the
            // text is parsed as a decimal and then rounded to even, so "2.5" gives 2 and "3.7"
            // gives 4. Non-numeric text throws FormatException.
            return text == "" ? -1 : Convert.ToInt32(Convert.ToDecimal(text));
        }

        private static decimal ToDecimal(object value)
        {
            string text = Convert.ToString(value);
            // Same empty-to--1 rule as ToInt, without rounding.
            return text == "" ? decimal.MinusOne : Convert.ToDecimal(text);
        }

        /// <summary>
        /// 患者（母婴不限）是否有这些特殊医嘱（如出院医嘱 "10001,10011,10012"）
        /// </summary>
        public bool IsHaveSpecilOrders(decimal patInHosId, string orderSpecials)
        {
            // Differs from IsHaveSpecilOrdersForParents only in the baby argument: null here, -1
            // there.
            return GetDALInstance<IDocOrderDAL>().SelectSpecialOrderCount(patInHosId, orderSpecials, null) > 0;
        }

        /// <summary>
        /// 母亲本人是否有这些特殊医嘱
        /// </summary>
        public bool IsHaveSpecilOrdersForParents(decimal patInHosId, string orderSpecials)
        {
            return GetDALInstance<IDocOrderDAL>().SelectSpecialOrderCount(patInHosId, orderSpecials, -1) > 0;
        }

        /// <summary>
        /// 在院的每个婴儿是否都有这些特殊医嘱
        /// </summary>
        public bool IsHaveSpecilOrdersForBaby(decimal patInHosId, string orderSpecials)
        {
            IDocOrderDAL dal = GetDALInstance<IDocOrderDAL>();
            // Runs one count query per baby row returned with flag "0" and stops at the first baby
            // without a match. With no such babies, All returns true.
            return GetDALInstance<ZYHISDAL.In.IInPatsDAL>().SelectInPatsBabyDs(patInHosId, "0").Tables[0].Rows.Cast<DataRow>()
                .All(r => dal.SelectSpecialOrderCount(patInHosId, orderSpecials, Convert.ToDecimal(r["BABY_ID"])) > 0);
        }

        /// <summary>
        /// 删除前检查：医嘱（DOC_ORDER_ID 逗号分隔）须都存在、有效且护士未抄转
        /// </summary>
        public bool CheckOrderStausBeforeDeleteOrderByOrderIds(string docOrderIds)
        {
            IDocOrderDAL dal = GetDALInstance<IDocOrderDAL>();
            // RemoveEmptyEntries turns "5,,6," into two ids, and an empty string yields no ids and
            // so true. A non-numeric id makes Convert.ToDecimal throw.
            return docOrderIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).All(id =>
            {
                DocOrder order = dal.SelectDocOrderById(Convert.ToDecimal(id));
                // A missing order fails the check just as an invalid or copy-signed one does.
                return order != null && !order.IsInvalid && !order.IsCopySign;
            });
        }

        /// <summary>
        /// 删去医嘱（DOC_ORDER_ID 逗号分隔）及其扩展信息
        /// </summary>
        public bool RemoveOrderByOrderIds(string docOrderIds)
        {
            return GetDALInstance<IDocOrderDAL>().DeleteDocOrdersByIds(docOrderIds) > 0;
        }

        /// <summary>
        /// 患者某状态的医生医嘱数（kind 417 长期、416 临时，其他为全部）
        /// </summary>
        public int GetAmountByOrderStatus(int orderStatus, decimal patInHosId, int kind)
        {
            // Maps kind 417 to order type 1, 416 to 2 and any other value to 0. The invalid flag
            // is fixed at "0", and the count is the number of returned rows.
            return GetAmountByOrderStatusDs(orderStatus, patInHosId, "0", kind == 417 ? 1 : kind == 416 ? 2 : 0).Tables[0].Rows.Count;
        }

        /// <summary>
        /// 患者某状态、作废标志为 flagInvalid 的医生医嘱（orderType 1 长期 2 临时，其他为全部）
        /// </summary>
        public DataSet GetAmountByOrderStatusDs(int orderStatus, decimal patInHosId, string flagInvalid, int orderType)
        {
            return GetDALInstance<IDocOrderDAL>().SelectDocOrderByStatus(orderStatus, patInHosId, flagInvalid, orderType);
        }

        /// <summary>
        /// 医嘱单确认：患者的一组医嘱记上确认人与时间
        /// </summary>
        public bool SignOrderBill(decimal patInHosId, string orderMainId, string signId, DateTime signTime)
        {
            return GetDALInstance<IDocOrderDAL>().UpdateOrderBillSign(patInHosId, orderMainId, signId, signTime) > 0;
        }
    }
}
