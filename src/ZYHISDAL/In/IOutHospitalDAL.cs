using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 预约出院：出院前的检查与出院登记
    /// </summary>
    public interface IOutHospitalDAL
    {
        /// <summary>
        /// 未停止的有效长期医生医嘱数
        /// </summary>
        int SelectNotStoppedLongOrderCount(decimal patInHosId);

        /// <summary>
        /// 未执行计费（状态不是 0 作废、7 已执行计费、9 停止）的临时正式医嘱数
        /// </summary>
        int SelectNotChargedTempOrderCount(decimal patInHosId);

        /// <summary>
        /// 已申请（6）未完成的退药数
        /// </summary>
        int SelectApplyingRefundCount(decimal patInHosId);

        /// <summary>
        /// 未发出的发药请求数；orderTypes 为医嘱大类串，inTypes 为 true 时只数这些大类的，否则只数其余的
        /// </summary>
        int SelectDispenseReqCount(decimal patInHosId, string orderTypes, bool inTypes);

        /// <summary>
        /// 删去这些医嘱大类未发出的发药请求
        /// </summary>
        int DeleteDispenseReq(decimal patInHosId, string orderTypes);

        bool UpdatePatStatus(decimal patInHosId, int patStatus);

        /// <summary>
        /// 有扩展信息时改写，没有时写入
        /// </summary>
        bool SavePatInHosExtended(PatInHosExtended extended);

        bool InsertPreLeaveRecord(PreLeaveRecord record);

        /// <summary>
        /// 出院时间不早于 from 的最近一次预约出院（含已撤销的）的出院时间，没有时为 ""
        /// </summary>
        string SelectLastPreLeaveTime(decimal patInHosId, DateTime from);

        /// <summary>
        /// 删去关于该患者（内容ID为入院ID）的未读提示信息
        /// </summary>
        int DeletePatMessages(decimal patInHosId);

        /// <summary>
        /// 发生时间晚于 time 的费用记录
        /// </summary>
        DataSet SelectBillsAfter(decimal patInHosId, DateTime time);

        /// <summary>
        /// 计划执行时间不晚于 time 而未执行的执行记录（带医嘱名称）
        /// </summary>
        DataSet SelectNotExecRecordsBefore(decimal patInHosId, DateTime time);

        /// <summary>
        /// 已入仓未出仓的静配输液标签
        /// </summary>
        DataSet SelectInfusionLables(decimal patInHosId);

        /// <summary>
        /// 联网患者采集的证件（AUDIT_STATE 0 未审核）
        /// </summary>
        DataSet SelectPatCertificates(decimal patInHosId, decimal inPatId);

        /// <summary>
        /// 是否已联网登记（住院扩展信息有医保类别）；patInHosId 不大于 0 时按住院患者最近一次入院
        /// </summary>
        bool SelectIsNetworkReg(decimal patInHosId, decimal inPatId);

        /// <summary>
        /// 入院患者的门诊卡号（OUT_CARD_NO）与姓名（IN_PAT_NAME），当前卡在前
        /// </summary>
        DataSet SelectOutCardsByPatInHosId(decimal patInHosId);

        /// <summary>
        /// 是否有未完成的转科（changeType 1）或转病区（2）记录
        /// </summary>
        bool ExistsChangeRecordNoComplete(decimal patInHosId, int changeType);
    }
}
