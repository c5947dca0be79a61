using System;
using System.Data;

namespace ZYHISDAL.Order
{
    /// <summary>
    /// 医嘱执行记录（表 IN_ORDER_EXEC_RECORD：正式医嘱每个计划执行时间一行）
    /// </summary>
    public interface IInOrderRecordDAL
    {
        /// <summary>
        /// 执行记录连同医嘱、患者信息；各条件为空（或不大于 0、false）时不限：
        /// day 计划执行日期（yyyy-MM-dd），frequencyTime 计划执行时刻（HH:mm），onlyNotExec 只取未执行的，
        /// usageClassId/isLis/isPacs 执行方式（用法分类 ID 串、"1" 检验、"1" 检查，取其并），usageIds/frequencyIds/bedIds ID 串，
        /// onlyDocOrder "1" 只取医生医嘱，withTodayOut 连同 today 出院的患者
        /// </summary>
        DataSet SelectExecRecords(string wardId = "", decimal patInHosId = -1, decimal orderMainId = -1, string day = "", string frequencyTime = "",
            bool onlyNotExec = false, string usageClassId = "", string isLis = "", string isPacs = "", string usageIds = "", string frequencyIds = "",
            string bedIds = "", string onlyDocOrder = "", int orderType = -1, bool withTodayOut = false, string today = "");

        /// <summary>
        /// 计划执行日期在 [startDate, endDate] 的执行记录（带护理单元 UNIT_DEPT_ID、NURSE_DEPT_NAME）；
        /// execStatus 不为空时只取移动执行状态（1 → 25、2 → 26）在其中的
        /// </summary>
        DataSet SelectExecRecordsForRate(string wardId, string usageClassId, string isLis, string isPacs, string startDate, string endDate,
            string execStatus, string onlyDocOrder);

        /// <summary>
        /// 改执行记录的移动执行状态：1 已执行（autoEnd 时直接结束）记执行护士与时间，2 已结束记结束护士与时间，0 撤销执行；
        /// 按自增ID串，或按患者、正式医嘱ID串、计划执行日期与时刻（时刻为空不限）。返回改了的行数
        /// </summary>
        int UpdateExecStatus(string autoIds, decimal patInHosId, string inOrderIds, string day, string frequencyTime,
            int status, bool autoEnd, string userSysId, DateTime time);

        /// <summary>
        /// 主医嘱的各正式医嘱（含派生的），主医嘱在前
        /// </summary>
        DataSet SelectInOrdersByOrderMainId(decimal orderMainId);

        /// <summary>
        /// 正式医嘱连同关联到它们主医嘱上的（长期医嘱当日临时执行的）正式医嘱
        /// </summary>
        DataSet SelectInOrdersWithRelated(string inOrderIds);
    }
}
