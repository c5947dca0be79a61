using System;
using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 正式医嘱（表 IN_ORDER、IN_ORDER_EXTEND、ORDER_PRE_EXEC）
    /// </summary>
    public interface IInOrderDAL
    {
        bool InsertInOrders(InOrder inOrder);

        bool InsertInOrders(IList<InOrder> inOrders);

        bool InsertInOrderExtend(InOrderExtend inOrderExtend);

        bool InsertInOrderExtend(IList<InOrderExtend> inOrderExtends);

        InOrder SelectInOrderById(decimal inOrderId);

        /// <summary>
        /// 院区内指定ID（可带单引号）的正式医嘱，没有时为 null
        /// </summary>
        IList<InOrder> SelectInOrderList(decimal hospitalId, string inOrderIds);

        /// <summary>
        /// 患者指定ID的正式医嘱
        /// </summary>
        IList<InOrder> SelectInOrdersByIds(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 更新检验检查跟踪状态（扩展表），返回是否有医嘱被更新
        /// </summary>
        bool UpdateOrderStatusExtendByInOrderId(string inOrderIds, int trackType, string operatorId, string deptId);

        /// <summary>
        /// 护士执行：置医嘱状态、执行护士与最后执行、计费时间，返回更新的条数
        /// </summary>
        int UpdateInOrderStatusForExec(decimal patInHosId, string inOrderIds, int orderStatus, string nurseId, DateTime execTime);

        /// <summary>
        /// 正式医嘱对应到医生医嘱
        /// </summary>
        bool UpdateInOrderDocOrder(decimal inOrderId, decimal docOrderId, decimal orderMainId);

        /// <summary>
        /// 写入某日的预执行计划（每条医嘱一行，次数取频次的每日次数，无频次为 1），返回写入的条数
        /// </summary>
        int InsertOrderPreExec(decimal patInHosId, string inOrderIds, DateTime planDate);

        /// <summary>
        /// 同一组（ORDER_MAIN_ID）的正式医嘱行
        /// </summary>
        DataSet SelectInOrdersDsByOrderMainId(string orderMainId);

        /// <summary>
        /// 只改患者指定正式医嘱（ID 逗号分隔）的状态
        /// </summary>
        bool UpdateOrderStatusOnlyInOrders(decimal patInHosId, string inOrderIds, int orderStatus);

        /// <summary>
        /// 正式医嘱，没有时为 null
        /// </summary>
        InOrder SelectInOrdersByOrderId(decimal inOrderId);

        /// <summary>
        /// 指定医嘱中未作废、尚未计费的（isAddInBillRecord "1" 记账在开医嘱时：没有已执行的费用）
        /// </summary>
        IList<decimal> SelectInOrderIdList(string inOrderIds, string isAddInBillRecord);

        /// <summary>
        /// 患者指定医嘱尚未执行（FLAG_EXEC 为 0）的费用记录ID
        /// </summary>
        IList<decimal> SelctInBillIdByInOrderId(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 改费用记录（ID 逗号分隔）的执行标志，记账时间取上下文
        /// </summary>
        bool ModifyInBillRecordFlagExecForExecNetWorkOrder(string inBillIds, int flagExec);

        /// <summary>
        /// 发药后改医嘱的发药状态与医嘱状态
        /// </summary>
        bool UpdateInOrderStatusById(decimal inOrderId, int dispenseStatus, int orderStatus);

        /// <summary>
        /// 医生医嘱改为某状态
        /// </summary>
        bool UpdateDocOrderStatusById(decimal docOrderId, int orderStatus);

        /// <summary>
        /// 医嘱（ID 逗号分隔）的费用记录记上销账人（EXEC_NURSE_ID），有费用时为 true
        /// </summary>
        bool UpdateInBillRecordOperator(string inOrderIds, string operatorId);

        /// <summary>
        /// 删去医嘱（ID 逗号分隔）的费用记录并重算患者费用合计
        /// </summary>
        bool DeleteInBillRecordByInOrderId(string inOrderIds);

        /// <summary>
        /// 医嘱（ID 逗号分隔）的费用记录执行标志置为 flagExec，有改到的行为 true
        /// </summary>
        bool UpdateInBillRecordFlagExecByInOrderId(string inOrderIds, int flagExec);

        bool UpdateInOrderExeDept(string inOrderIds, string exeDeptId);

        /// <summary>
        /// 换计价：计价、名称、规格、类别、价格
        /// </summary>
        bool UpdateInOrderChargePrice(decimal inOrderId, decimal chargeId, string chargeName, string spec, decimal price, int chargeType);

        /// <summary>
        /// 写执行失败记录（每条医嘱一行）
        /// </summary>
        bool InsertOrderExeFail(IList<InOrder> inOrders, int failType, string operatorId, DateTime createTime);

        /// <summary>
        /// 患者指定医嘱（ID 逗号分隔）已执行的费用（原费用，不含冲销）连同医嘱：IN_BILL_ID、IN_ORDER_ID、ORDER_MAIN_ID、ORDER_TYPE、ORDER_NAME、
        /// SPEC、GET_UNIT、GET_QUANTITY、PRICE、EXE_DEPT_ID、NURSE_DEPT_ID
        /// </summary>
        DataSet SelectInOrderInBillDs(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 护士签名：患者指定医嘱中状态在 statusList（逗号相隔）的置为 3（已签名）并记签名护士，返回签名的条数
        /// </summary>
        int UpdateInOrderSign(decimal patInHosId, string inOrderIds, string statusList, string nurseId);

        /// <summary>
        /// 删去患者指定医嘱中未执行（状态不为 7）、没有费用的医嘱及其扩展，返回删去的条数
        /// </summary>
        int DeleteInOrdersNotBilled(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 护士停止患者尚未停止、未作废的医嘱（inOrderIds 为空时全部）：记医生、护士停止时间与停止人，返回停止的条数
        /// </summary>
        int UpdateInOrderStop(decimal patInHosId, string inOrderIds, string stopDocId, DateTime stopTime, DateTime stopTimeSys, string nurseId,
            string nurseDeptId, DateTime nurseStopTime, DateTime nurseStopTimeSys);
    

        /// <summary>
        /// 患者续用（FLAG_CONTINUED）的指定医嘱从 startTime 开始执行，返回改到的条数
        /// </summary>
        int UpdateContinuedInOrderStart(decimal patInHosId, string inOrderIds, DateTime startTime);

        /// <summary>
        /// 正式医嘱及其执行、计费情况（住院号、床号、姓名、性别、年龄、费别、医生医嘱名称与开立时间、开单科室与医生、执行科室、执行护士、婴儿名），
        /// 条件空串或不大于 0 为不限：patInHosIds 逗号分隔；exeDeptId 执行科室；wardId 病区；orderProp、orderType、chargePriceId；
        /// bedNo 床号；beginDate、endDate 开立时间；onlyValid 时不含作废（状态 0）的医嘱
        /// </summary>
        DataSet SelectInOrderCharges(string patInHosIds, string exeDeptId, string wardId, int orderProp, int orderType, decimal chargePriceId, string bedNo,
            string beginDate, string endDate, bool onlyValid);

        /// <summary>
        /// 婴儿：BABY_ID、PAT_IN_HOS_ID、BABY_NAME、BABY_STATUS
        /// </summary>
        DataSet SelectBabyById(decimal babyId);
    }
}
