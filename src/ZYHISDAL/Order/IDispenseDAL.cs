/*
 * Declares the dispensing data operations that DispenseDAL implements: pending dispense requests,
 * dispense headers and dispense lines. Id lists are passed as comma-separated strings, and
 * DeleteDispenseReq is overloaded for either one numeric id or such a list.
 */
using System.Collections.Generic;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 住院发药：发药请求（DISPENSE_REQ）、发药单（DISPENSE_MAIN）与明细（DISPENSE_DETAIL）
    /// </summary>
    public interface IDispenseDAL
    {
        /// <summary>
        /// 患者指定医嘱（inOrderIds 逗号相隔）的待发请求（按药房），带主医嘱ID、取库存的药品价格ID与包装单位名称
        /// </summary>
        IList<DispenseReq> SelectDispenseReqList(decimal patInHosId, string inOrderIds);

        /// <summary>
        /// 按条件查待发请求（带药品名称、价格）；字符串条件为空、orderType 小于 0 时不作条件
        /// </summary>
        DataSet SelectDispenseReq(string patInHosIds, int orderType, decimal[] dispenseClassIds, string pharmacyId, string reqMainId,
            string startTime, string endTime, string wardId, string nurseDeptId, string clinicDeptId);

        /// <summary>
        /// 药房的指定请求（reqIds 逗号相隔）
        /// </summary>
        IList<DispenseReq> SelectDispenseReqByIds(string reqIds, string pharmacyId);

        /// <summary>
        /// 指定请求中仍未发出的及其原因：IN_ORDER_ID、REASON
        /// </summary>
        DataSet SelectDispenseReqFailInfo(string reqIds);

        /// <summary>
        /// Writes the reason text onto one request; returns false when no request has that id.
        /// </summary>
        bool UpdateDispenseReqFailReason(decimal reqId, string reason);

        /// <summary>
        /// Removes one request by id; returns false when none matched.
        /// </summary>
        bool DeleteDispenseReq(decimal reqId);

        /// <summary>
        /// Returns the value Insert yields for the new DISPENSE_MAIN row.
        /// </summary>
        decimal InsertDispenseMain(DispenseMain main);

        /// <summary>
        /// Returns the value Insert yields for the new DISPENSE_DETAIL row.
        /// </summary>
        decimal InsertDispenseDetail(DispenseDetail detail);

        /// <summary>
        /// Returns what First gives for the rows that match the DISPENSE_DETAIL_ID.
        /// </summary>
        DispenseDetail SelectDispenseDetailById(decimal dispenseDetailId);

        /// <summary>
        /// 发药明细的已退数量加上 quantity
        /// </summary>
        bool UpdateDispenseDetailRefundQuantity(decimal dispenseDetailId, decimal quantity);

        /// <summary>
        /// 费用记录对应的发药明细，没有时为 null
        /// </summary>
        DispenseDetail SelectDispenseDetailByInBillId(decimal inBillId);

        /// <summary>
        /// 删去请求（ID 逗号相隔）
        /// </summary>
        bool DeleteDispenseReq(string reqIds);
    }
}
