using System.Collections.Generic;
using System.Data;
using System.Linq;
using ZYHISBLLComm.Order;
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
            return GetDALInstance<IDispenseDAL>().SelectDispenseReq(patInHosId.ToString("G0"), int.Parse(orderClass), dispenseClassIds, "",
                isDetail ? reqMainId : "", startTime, endTime, wardId, "", "");
        }

        /// <summary>
        /// 发药后仍未发出的请求对应的医嘱及原因：IN_ORDER_ID、REASON
        /// </summary>
        public DataTable GetInOrderSendDrugFailInfo(IList<decimal> reqIds)
        {
            return GetDALInstance<IDispenseDAL>().SelectDispenseReqFailInfo(string.Join(",", reqIds)).Tables[0];
        }

        /// <summary>
        /// 写入当日的医嘱预执行计划
        /// </summary>
        public override bool AddOrderPreExecByInOrderFrequency(ParamOrderPreExecPlan param)
        {
            return GetDALInstance<IInOrderDAL>().InsertOrderPreExec(param.PatInHosId, StringHelper.GetStrJoinFromList(param.IdList, ","), param.StandardDate) > 0;
        }

        /// <summary>
        /// 在 tf 事务中执行患者的正式医嘱：计费、置已执行（7）、写跟踪（111）与当日预执行计划；成功返回 ""，否则返回原因
        /// </summary>
        public string NurseExecLongInOrdersById(ParamOrderExec param, ITransfer tf)
        {
            FaceInOrderManage exec = new FaceInOrderManage(tf, hisDataObj);
            InOrderBL inOrderBL = new InOrderBL(tf, hisDataObj);
            FaceChargeComm faceCharge = new FaceChargeComm(tf, hisDataObj);
            IInOrderDAL inOrderDAL = GetDALInstance<IInOrderDAL>(tf);
            string ids = StringHelper.GetStrJoinFromList(param.OrderIdList, ",");
            foreach (decimal patInHosId in param.HosIdList)
            {
                IList<InOrder> orders = inOrderDAL.SelectInOrdersByIds(patInHosId, ids);
                if (orders.Count == 0)
                {
                    continue;
                }
                string message = inOrderBL.CheckCureOrderIsInvalid(orders, "0");
                if (message != "")
                {
                    return message;
                }
                string patIds = StringHelper.GetStrJoinFromList(orders.Select(o => o.InOrderId), ",");
                string errCode = "";
                if (!faceCharge.AddInBillRecord(inOrderBL.CreateInBillRecordForExecCureOrder(orders, ref errCode, "0")))
                {
                    return "写入费用记录失败！";
                }
                if (!inOrderBL.ModiInOrderStatusForNurseExec(patInHosId, patIds, 7, -1, decimal.MinusOne, 0, ""))
                {
                    return "更新医嘱状态失败！";
                }
                if (!GetDALInstance<IOrderTrackDAL>(tf).InsertOrderTrackByInOrderIdStr(patIds, 111, ""))
                {
                    return "写入医嘱跟踪记录失败！";
                }
                ParamOrderPreExecPlan plan = new ParamOrderPreExecPlan();
                plan.PatInHosId = patInHosId;
                plan.IdList = orders.Select(o => o.InOrderId).ToList();
                plan.StandardDate = hisDataObj.DateTimeNow.Date;
                if (!exec.AddOrderPreExecByInOrderFrequency(plan))
                {
                    return "写入医嘱预执行计划失败！";
                }
            }
            return "";
        }
    }
}
