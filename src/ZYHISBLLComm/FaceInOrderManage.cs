using System.Collections.Generic;
using System.Data;
using ZYHISDAL.Order;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院医嘱管理门面：医嘱执行后的发药请求
    /// </summary>
    public class FaceInOrderManage : AbstractBLL
    {
        public FaceInOrderManage(HISDataObj hisDataObj)
            : base(hisDataObj)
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
    }
}
