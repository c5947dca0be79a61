/*
 * Nurse-side inpatient order operations: querying dispensing requests, executing orders with
 * charging, checking, signing, deleting and stopping orders, copying doctor orders into formal
 * orders, and returning doctor orders. Most methods join id lists into comma-separated strings and
 * hand them to DAL interfaces from GetDALInstance. Write paths either work inside a caller's
 * ITransfer or create their own Transfer, then commit with ExecuteAll or call RollbackTran on
 * failure. Most methods return "" on success or a reason string; CheckIsTrue returns "OK".
 * DocOrderToInOrder commits the copy first, then runs NurseExecLongInOrdersById per patient, each
 * in its own transfer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm.Order;
using ZYHISDAL.Clinic;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院医嘱管理门面：医嘱执行后的发药请求
    /// </summary>
    public class FaceInOrderManage : AbstractOrderExecBL
    {
        public FaceInOrderManage(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public FaceInOrderManage(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 刷卡（单病人）发药时取患者的待发请求（含 PHARMACY_ID、WARD_ID、NURSE_DEPT_ID、REQ_ID）
        /// </summary>
        /// <param name="orderClass">医嘱大类，小于 0 为全部</param>
        /// <param name="dispenseClassIds">发药药房类型，空为全部</param>
        /// <param name="takenType">药品用药方式，0 为全部（请求不分用药方式）</param>
        /// <param name="startTime">请求时间起，空为不限</param>
        /// <param name="endTime">请求时间止，空为不限</param>
        /// <param name="isDetail">是否只取所选申请单</param>
        /// <param name="reqMainId">所选申请单（逗号相隔）</param>
        /// <param name="wardId">病区，空为全部</param>
        public DataSet GetDispenseReqForSwipingCard(decimal patInHosId, string orderClass, decimal[] dispenseClassIds, string takenType,
            string startTime, string endTime, bool isDetail, string reqMainId, string wardId)
        {
            // patInHosId is passed as a string and orderClass goes through int.Parse, so a
            // non-numeric orderClass throws. takenType is not forwarded. reqMainId is sent only
            // when isDetail is true; otherwise an empty string goes in its place.
            return GetDALInstance<IDispenseDAL>().SelectDispenseReq(patInHosId.ToString("G0"), int.Parse(orderClass), dispenseClassIds, "",
                isDetail ? reqMainId : "", startTime, endTime, wardId, "", "");
        }

        /// <summary>
        /// 发药后仍未发出的请求对应的医嘱及原因：IN_ORDER_ID、REASON
        /// </summary>
        public DataTable GetInOrderSendDrugFailInfo(IList<decimal> reqIds)
        {
            // Ids are joined with commas, e.g. [5, 8] becomes "5,8". Only the first table of the
            // returned set is used.
            return GetDALInstance<IDispenseDAL>().SelectDispenseReqFailInfo(string.Join(",", reqIds)).Tables[0];
        }

        /// <summary>
        /// 写入当日的医嘱预执行计划
        /// </summary>
        public override bool AddOrderPreExecByInOrderFrequency(ParamOrderPreExecPlan param)
        {
            // Success means at least one row was inserted; an insert affecting zero rows gives
            // false.
            return GetDALInstance<IInOrderDAL>().InsertOrderPreExec(param.PatInHosId, StringHelper.GetStrJoinFromList(param.IdList, ","), param.StandardDate) > 0;
        }

        /// <summary>
        /// 在 tf 事务中执行患者的正式医嘱：计费、置已执行（7）、写跟踪（111）与当日预执行计划；成功返回 ""，否则返回原因
        /// </summary>
        public string NurseExecLongInOrdersById(ParamOrderExec param, ITransfer tf)
        {
            // Nothing here commits or rolls back tf; the caller owns it and decides after reading
            // the result. This second instance is built over tf and is used only for the
            // pre-execution plan write.
            FaceInOrderManage exec = new FaceInOrderManage(tf, hisDataObj);
            InOrderBL inOrderBL = new InOrderBL(tf, hisDataObj);
            FaceChargeComm faceCharge = new FaceChargeComm(tf, hisDataObj);
            IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(tf);
            // The same id string is queried again for every patient, each time together with that
            // patient's patInHosId.
            string ids = StringHelper.GetStrJoinFromList(param.OrderIdList, ",");
            foreach (decimal patInHosId in param.HosIdList)
            {
                IList<InOrder> orders = inOrderDAL.SelectInOrdersByIds(patInHosId, ids);
                // A patient with none of the requested orders is skipped rather than treated as an
                // error.
                if (orders.Count == 0)
                {
                    continue;
                }
                // Returning here leaves earlier patients' writes pending in tf, so a non-empty
                // result must lead the caller to roll back, as DocOrderToInOrder does.
                string message = inOrderBL.CheckCureOrderIsInvalid(orders, "0");
                if (message != "")
                {
                    return message;
                }
                // The ids are rebuilt from the orders actually found, so the status, track and
                // plan writes cover only existing orders of this patient.
                string inOrderIds = StringHelper.GetStrJoinFromList(orders.Select(o => o.InOrderId), ",");
                string errCode = "";
                // errCode is filled by the bill builder, but a failure only ever returns the
                // generic message below.
                if (!faceCharge.AddInBillRecord(inOrderBL.CreateInBillRecordForExecCureOrder(orders, ref errCode, "0")))
                {
                    return "写入费用记录失败！";
                }
                if (!inOrderBL.ModiInOrderStatusForNurseExec(patInHosId, inOrderIds, 7, -1, decimal.MinusOne, 0, ""))
                {
                    return "更新医嘱状态失败！";
                }
                if (!GetDALInstance<IOrderTrackDAL>(tf).InsertOrderTrackByInOrderIdStr(inOrderIds, 111, ""))
                {
                    return "写入医嘱跟踪记录失败！";
                }
                ParamOrderPreExecPlan plan = new ParamOrderPreExecPlan();
                plan.PatInHosId = patInHosId;
                plan.IdList = orders.Select(o => o.InOrderId).ToList();
                // The plan is dated today by the context clock, with the time part dropped.
                plan.StandardDate = hisDataObj.DateTimeNow.Date;
                if (!exec.AddOrderPreExecByInOrderFrequency(plan))
                {
                    return "写入医嘱预执行计划失败！";
                }
            }
            // "" comes back only after every patient in HosIdList has passed all four writes.
            return "";
        }

        /// <summary>
        /// 核对医嘱能否改为状态 orderStatus（如 3 护士签名）：须都是该患者的、未作废且不在该状态；合格返回 "OK"，否则返回原因
        /// </summary>
        public string CheckIsTrue(string inOrderIds, decimal patInHosId, int orderStatus)
        {
            IList<decimal> ids = StringHelper.GetDecimalListFromStrJoin(inOrderIds, ',');
            IList<InOrder> orders = GetDALInstance<IInOrderDAL>().SelectInOrdersByIds(patInHosId, inOrderIds);
            // Duplicates are removed before counting, e.g. "4,4,9" yields 2 distinct ids; if only
            // one order is found (one id missing or belonging to another patient), 1 ≠ 2 and the
            // check fails.
            if (orders.Count != ids.Distinct().Count())
            {
                return "医嘱不存在或不是该患者的医嘱！";
            }
            // The first offending order decides the message; the voided check (status 0) comes
            // before the already-at-target check.
            foreach (InOrder order in orders)
            {
                if (order.OrderStatus == 0)
                {
                    return "医嘱[" + order.OrderName + "]已作废！";
                }
                if (order.OrderStatus == orderStatus)
                {
                    return "医嘱[" + order.OrderName + "]已处理，请刷新！";
                }
            }
            return "OK";
        }

        /// <summary>
        /// 护士签名患者的正式医嘱：可签名的状态为 OrderStatusForSurgical（空为新开 1）；isLimitCharge 时预交金须够付本次医嘱。
        /// 签名的医嘱置为 3 并记签名护士；成功返回 ""，否则返回原因
        /// </summary>
        public string SignInOrdersByInChargeForSurgery(ParamNurseSign param)
        {
            string ids = StringHelper.GetStrJoinFromList(param.OrderIdList, ",");
            // The status filter is passed on as a string, e.g. "1" when nothing is configured.
            string statusList = string.IsNullOrEmpty(param.OrderStatusForSurgical) ? "1" : param.OrderStatusForSurgical;
            // One Transfer covers the prepayment checks and sign updates for all patients, so the
            // outcome is all-or-nothing.
            ITransfer tf = new Transfer();
            IInOrderDAL dal = GetDALInstance<IInOrderDAL>(tf);
            int signed = 0;
            foreach (decimal patInHosId in param.HosIdList)
            {
                // The whole OrderIdList is checked against each patient's prepayment. If any
                // patient fails, everything is rolled back, so no patient gets signed.
                if (param.isLimitCharge)
                {
                    ParamPatCharge charge = new ParamPatCharge();
                    charge.PatInHosId = patInHosId;
                    charge.InOrderIdList = param.OrderIdList;
                    charge.IsOnlyLimitChargeThisTime = true;
                    string message = "";
                    if (!new FaceLimitCharge(tf, hisDataObj).CheckInPatPrepayLeftForClinical(charge, ref message))
                    {
                        tf.RollbackTran();
                        return message;
                    }
                }
                // signed sums the rows updated across patients.
                signed += dal.UpdateInOrderSign(patInHosId, ids, statusList, param.OperatorId);
            }
            // For example, when every order is already past the allowed statuses, the total is 0
            // and the pending work is discarded.
            if (signed == 0)
            {
                tf.RollbackTran();
                return "没有可签名的医嘱！";
            }
            if (!tf.ExecuteAll())
            {
                return "护士签名医嘱失败！";
            }
            return "";
        }

        /// <summary>
        /// 撤销签名：删去患者的这些医嘱；有已执行或已计费的医嘱时一条也不删，为 false
        /// </summary>
        public bool DropInOrderByIdList(decimal patInHosId, IList<decimal> inOrderIds)
        {
            ITransfer tf = new Transfer();
            // All-or-nothing: the deleted row count must equal the number of distinct requested
            // ids. With 3 ids where one is billed, 2 rows are deleted, 2 ≠ 3, and the deletion is
            // rolled back. An empty list gives 0 = 0 and goes on to commit.
            if (GetDALInstance<IInOrderDAL>(tf).DeleteInOrdersNotBilled(patInHosId, StringHelper.GetStrJoinFromList(inOrderIds, ",")) != inOrderIds.Distinct().Count())
            {
                tf.RollbackTran();
                return false;
            }
            return tf.ExecuteAll();
        }

        /// <summary>
        /// 正式医嘱，没有时为 null
        /// </summary>
        public InOrder GetInOrdersByOrderId(decimal inOrderId)
        {
            return GetDALInstance<IInOrderDAL>().SelectInOrdersByOrderId(inOrderId);
        }

        /// <summary>
        /// 护士停止医嘱（IsAllStop 时停患者全部医嘱），护士科室取上下文；有停止的医嘱为 true
        /// </summary>
        public bool NurseInOrderStopById(ParamStopOrder param)
        {
            IInOrderDAL dal = GetDALInstance<IInOrderDAL>();
            // An empty id string is what asks the DAL to stop all of the patient's orders.
            string ids = param.IsAllStop ? "" : StringHelper.GetStrJoinFromList(param.OrderIdList, ",");
            int stopped = 0;
            foreach (decimal patInHosId in param.HosIdList)
            {
                // The nurse department comes from the session context, not from param.
                stopped += dal.UpdateInOrderStop(patInHosId, ids, param.StopDocId, param.DocStopTime, param.DocStopTimeSys, param.StopNurseId,
                    hisDataObj.DeptId, param.NurseStopTime, param.NurseStopTimeSys);
            }
            return stopped > 0;
        }
    

        /// <summary>
        /// 要抄转的医生医嘱：这些组及衍生于 relationOrderMainIds 中各组的医嘱
        /// </summary>
        public DataTable GetNotCopyDocOrderForCopy(IList<decimal> orderMainIds, IList<decimal> relationOrderMainIds)
        {
            return GetDALInstance<IDocOrderDAL>().SelectDocOrderForCopy(StringHelper.GetStrJoinFromList(orderMainIds, ","),
                StringHelper.GetStrJoinFromList(relationOrderMainIds, ","));
        }

        /// <summary>
        /// 抄转：写入正式医嘱（连同扩展，回填 InOrderId），医生医嘱记为已抄转；开启自动执行时按长嘱、临嘱的配置执行非药品医嘱，
        /// 执行失败的原因记在 ExeErrorMsg（抄转仍有效）。成功返回 ""，否则返回原因且不写入
        /// </summary>
        public string DocOrderToInOrder(ParamDocOrderToInOrder param)
        {
            ITransfer tf = new Transfer();
            IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(tf);
            IDocOrderDAL docOrderDAL = GetDALInstance<IDocOrderDAL>(tf);
            // A failed insert rolls back every order copied so far in this call.
            foreach (InOrder order in param.InOrderList)
            {
                if (!inOrderDAL.InsertInOrders(order))
                {
                    tf.RollbackTran();
                    return "写入正式医嘱[" + order.OrderName + "]失败！";
                }
                // InsertInOrders fills order.InOrderId, which must be copied into the extension
                // before the extension row is written.
                order.InOrderExtendModel.InOrderId = order.InOrderId;
                inOrderDAL.InsertInOrderExtend(order.InOrderExtendModel);
                docOrderDAL.UpdateDocOrderCopySign(order.DocOrderId, hisDataObj.UserSysId, hisDataObj.DateTimeNow);
            }
            // The copy is committed before any auto-execution, so IsCopySuccess is set only after
            // this commit succeeds.
            if (!tf.ExecuteAll())
            {
                return "抄转医嘱失败！";
            }
            param.IsCopySuccess = true;
            if (param.IsOpenAutoExec)
            {
                // Only charge-type orders are kept, and each must match the long or temporary
                // switch for its type. They are grouped by patient. For example, with
                // IsLongAutoExec true and IsTempAutoExec false, patient A's long charge orders are
                // executed, while patient B's temporary ones are left alone.
                foreach (IGrouping<decimal, InOrder> patOrders in param.InOrderList.Where(o => o.OrderProp == (int)InOrder.OrderPropType.Charge
                    && (o.OrderType == (int)OrderTypeEnum.LONG ? param.IsLongAutoExec : param.IsTempAutoExec)).GroupBy(o => o.PatInHosId))
                {
                    ParamOrderExec exec = new ParamOrderExec();
                    exec.DeptId = hisDataObj.DeptId;
                    exec.OperatorId = hisDataObj.UserSysId;
                    exec.HosIdList.Add(patOrders.Key);
                    foreach (InOrder order in patOrders)
                    {
                        exec.OrderIdList.Add(order.InOrderId);
                    }
                    // Each patient gets a separate transfer, so one patient's execution failure is
                    // rolled back without touching other patients or the committed copy.
                    ITransfer execTf = new Transfer();
                    string message = NurseExecLongInOrdersById(exec, execTf);
                    if (message == "")
                    {
                        execTf.ExecuteAll();
                    }
                    else
                    {
                        execTf.RollbackTran();
                        // Reasons from several patients are appended back to back with no
                        // separator.
                        param.ExeErrorMsg += message;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// 抄停：医生已申请停止的医嘱（ID 逗号分隔）记为已抄停，正式医嘱随之停止；有抄停的为 true
        /// </summary>
        public bool CPStopOrder(string docOrderIds)
        {
            // Commas and surrounding blanks are stripped, so ",, ," counts as empty and returns
            // false without touching the database.
            if (string.IsNullOrEmpty(docOrderIds.Replace(",", "").Trim()))
            {
                return false;
            }
            // The operator, department and time come from the session context.
            return GetDALInstance<IDocOrderDAL>().UpdateDocOrderCopyStop(docOrderIds, hisDataObj.UserSysId, hisDataObj.DeptId, hisDataObj.DateTimeNow) > 0;
        }

        /// <summary>
        /// 校对后续用医嘱从 startTime 开始执行；成功返回 ""，否则返回原因
        /// </summary>
        public string ModiInOrderByStartContinued(IList<decimal> inOrderIds, DateTime startTime, decimal patInHosId, string wardId)
        {
            // wardId is not passed to the update; success needs at least one continued order to be
            // updated.
            return GetDALInstance<IInOrderDAL>().UpdateContinuedInOrderStart(patInHosId, StringHelper.GetStrJoinFromList(inOrderIds, ","), startTime) > 0
                ? "" : "没有要开始的续用医嘱！";
        }

        /// <summary>
        /// 退回：已签名（1）未抄转的各组医嘱退回医生（暂存）并记退回原因；成功返回 ""，否则返回原因
        /// </summary>
        public string ModiDocOrderStatusForBack(List<decimal> orderMainIds, string trackMemo)
        {
            // This shares UpdateDocOrderBack with ModiDocOrderStatusForStopBack; they differ only
            // in the required status string and the second code. Zero affected groups gives the
            // reason message.
            return GetDALInstance<IDocOrderDAL>().UpdateDocOrderBack(StringHelper.GetStrJoinFromList(orderMainIds, ","), "1", 1, trackMemo) > 0
                ? "" : "医嘱已抄转或不存在，不能退回！";
        }

        /// <summary>
        /// 撤消：已提交（18）未抄转的各组医嘱撤回医生（暂存）并记原因；成功返回 ""，否则返回原因
        /// </summary>
        public string ModiDocOrderStatusForStopBack(List<decimal> orderMainIds, string trackMemo)
        {
            return GetDALInstance<IDocOrderDAL>().UpdateDocOrderBack(StringHelper.GetStrJoinFromList(orderMainIds, ","), "18", 2, trackMemo) > 0
                ? "" : "医嘱不是已提交状态，不能撤消！";
        }

        /// <summary>
        /// 患者的正式医嘱及执行、计费情况（条件见 ParamNetWorkOrderQuery；isOnlyQueryCure "1" 时不含作废的）
        /// </summary>
        public DataSet GetNetWorkOrder(ParamNetWorkOrderQuery param)
        {
            // Only the exact string "1" excludes voided orders; any other value, null included,
            // includes them.
            return GetDALInstance<IInOrderDAL>().SelectInOrderCharges(StringHelper.GetStrJoinFromList(param.HosIdList, ","), param.DeptId, param.WardId,
                param.OrderProp, param.OrderType, param.ChargePriceId, param.BedNum, param.beginDate, param.endDate, param.isOnlyQueryCure == "1");
        }

        /// <summary>
        /// 婴儿信息（BABY_NAME …）
        /// </summary>
        public DataSet SelectBabyById(int babyId)
        {
            return GetDALInstance<IInOrderDAL>().SelectBabyById(babyId);
        }
    }
}
