/*
 * Queries and updates order execution records for mobile nursing, for a whole ward, one patient or
 * one main order. Most queries go to one DAL method, SelectExecRecords, with named arguments, so
 * each public method is a preset filter on day, time slot, not-executed status, order type and
 * similar fields. Dates arrive as text and pass through Day. Day turns an empty value into today
 * from the session or database clock, and any other value into yyyy-MM-dd. Status changes all go
 * through UpdateExecStatus, either by record IDs or by patient, orders, day and time.
 */
using System;
using System.Data;
using ZYHISDAL.Order;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 医嘱执行记录（移动护理）：按病区、患者、执行方式查询与执行
    /// </summary>
    public class InOrderRecordBL : AbstractBLL
    {
        public InOrderRecordBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 病区在院患者（isSelectToday 为 "1" 时连同今日出院的）某日的执行记录，带患者信息
        /// </summary>
        public DataSet GetPatAndOrderInfoByWardAndUsage(string wardId, string dateTime, string usageClassId, string isLis, string isPacs,
            string usageIds, string frequencyIds, string bedIds, string onlyLongTemp, string isSelectToday)
        {
            // today is passed separately from day, so today's discharges can be added even when
            // the query asks for another day. withTodayOut is true only for exactly "1".
            return Dal.SelectExecRecords(wardId: wardId, day: Day(dateTime), usageClassId: usageClassId, isLis: isLis, isPacs: isPacs,
                usageIds: usageIds, frequencyIds: frequencyIds, bedIds: bedIds, onlyDocOrder: onlyLongTemp,
                withTodayOut: isSelectToday == "1", today: Day(""));
        }

        /// <summary>
        /// 患者某日的执行记录；orderIsToday 为 "1"（患者已出院）时只取今日的
        /// </summary>
        public DataSet GetOrderRecordInfoByPat(decimal patInHosId, string dateTime, string usageClassId, string isLis, string isPacs,
            string usageIds, string frequencyIds, string onlyLongTemp, string orderIsToday)
        {
            // When orderIsToday is "1", the given date is ignored and Day("") gives today.
            return Dal.SelectExecRecords(patInHosId: patInHosId, day: Day(orderIsToday == "1" ? "" : dateTime), usageClassId: usageClassId,
                isLis: isLis, isPacs: isPacs, usageIds: usageIds, frequencyIds: frequencyIds, onlyDocOrder: onlyLongTemp);
        }

        /// <summary>
        /// 按自增ID串改执行记录的移动执行状态（1 执行 2 结束 0 撤销），dateTime 为执行时间
        /// </summary>
        public bool ModifyInOrderExecRecordStatus(string autoIds, int status, string userSysId, string dateTime)
        {
            // The rows are chosen by record ID, so the patient is -1, the order, day and time
            // filters are empty, and auto-end is off. An empty or unparseable dateTime makes
            // Convert throw, while null becomes DateTime.MinValue.
            return Dal.UpdateExecStatus(autoIds, -1, "", "", "", status, false, userSysId, Convert.ToDateTime(dateTime)) > 0;
        }

        /// <summary>
        /// 主医嘱的各正式医嘱（含派生的）
        /// </summary>
        public DataSet GetInOrderAndDeriveOrderByOrderMainId(decimal orderMainId)
        {
            return Dal.SelectInOrdersByOrderMainId(orderMainId);
        }

        /// <summary>
        /// 正式医嘱连同当日临时执行它们的正式医嘱
        /// </summary>
        public DataSet GetOtherInOrderById(string inOrderIds)
        {
            return Dal.SelectInOrdersWithRelated(inOrderIds);
        }

        /// <summary>
        /// 改患者某些正式医嘱在某日某时刻（空为全日）的执行记录的移动执行状态；isAutoEnd 为 "1" 时执行即结束。没有这样的记录时为 false
        /// </summary>
        public bool ModifyInOrderExecRecordStatusByTime(string inOrderIds, int status, string userSysId, string dateTime, string frequencyTime,
            string isAutoEnd, decimal patInHosId)
        {
            // Unlike the ID-based update, this one uses the current clock as the execution time,
            // not a value from the caller. Only exactly "1" turns on auto-end.
            return Dal.UpdateExecStatus("", patInHosId, inOrderIds, Day(dateTime), frequencyTime, status, isAutoEnd == "1", userSysId, Now) > 0;
        }

        /// <summary>
        /// 病区（或其中一位患者）某日（空为今日）未执行的执行记录，按计划执行时刻（FREQUENCIES_TIMES）
        /// </summary>
        public DataSet GetNotExecFrequencyTimes(string wardId, decimal patInHosId, string usageClassId, string isLis, string isPacs,
            string dateTime, string onlyLongTemp)
        {
            // onlyNotExec limits the rows to records that have not been executed yet.
            return Dal.SelectExecRecords(wardId: wardId, patInHosId: patInHosId, day: Day(dateTime), onlyNotExec: true,
                usageClassId: usageClassId, isLis: isLis, isPacs: isPacs, onlyDocOrder: onlyLongTemp);
        }

        /// <summary>
        /// 患者某日（空为今日）某时刻未执行的执行记录
        /// </summary>
        public DataSet GetNotExecOrderRecordInfoByPat(decimal patInHosId, string dateTime, string usageClassId, string isLis, string isPacs,
            string frequencyTime, string onlyLongTemp)
        {
            // frequencyTime picks one planned time of day, so only records due at that time come
            // back.
            return Dal.SelectExecRecords(patInHosId: patInHosId, day: Day(dateTime), frequencyTime: frequencyTime, onlyNotExec: true,
                usageClassId: usageClassId, isLis: isLis, isPacs: isPacs, onlyDocOrder: onlyLongTemp);
        }

        /// <summary>
        /// 病区（或其中一位患者）某日、某医嘱类型（不大于 0 不限）的执行记录，按患者、计划时间排
        /// </summary>
        public DataSet GetPatAndOrderExecRecord(string wardId, decimal patInHosId, string dateTime, string usageClassId, string isLis, string isPacs,
            int orderType, string onlyLongTemp)
        {
            // orderType is passed through; this method does not narrow by a time slot or by
            // execution state.
            return Dal.SelectExecRecords(wardId: wardId, patInHosId: patInHosId, day: Day(dateTime), usageClassId: usageClassId,
                isLis: isLis, isPacs: isPacs, orderType: orderType, onlyDocOrder: onlyLongTemp);
        }

        /// <summary>
        /// 主医嘱今日某时刻（空为全日）的执行记录
        /// </summary>
        public DataSet CheckOrderRecordInfoByOrder(decimal orderMainId, string usageClassId, string isLis, string isPacs, string frequencyTime)
        {
            // The day is always today, because this method has no date parameter.
            return Dal.SelectExecRecords(orderMainId: orderMainId, day: Day(""), frequencyTime: frequencyTime,
                usageClassId: usageClassId, isLis: isLis, isPacs: isPacs);
        }

        /// <summary>
        /// 执行率统计用的执行记录；execStatus（如 "25,26"）不为空时只取移动执行状态在其中的
        /// </summary>
        public DataSet GetOrderRecordForExecRate(string wardId, string usageClassId, string isLis, string isPacs, string startDate, string endDate,
            string execStatus, string onlyLongTemp)
        {
            // Both range ends go through Day, so an empty start or end is taken as today.
            return Dal.SelectExecRecordsForRate(wardId, usageClassId, isLis, isPacs, Day(startDate), Day(endDate), execStatus, onlyLongTemp);
        }

        /// <summary>
        /// Gets a DAL instance on every access rather than keeping one.
        /// </summary>
        private IInOrderRecordDAL Dal
        {
            get { return GetDALInstance<IInOrderRecordDAL>(); }
        }

        private DateTime Now
        {
            // Uses the session time when a HISDataObj is present, and the database server's time
            // otherwise.
            get { return hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow; }
        }

        /// <summary>
        /// 日期文本（空为今日）转为 yyyy-MM-dd
        /// </summary>
        private string Day(string dateTime)
        {
            // A value with a time part keeps only its date. Null or empty text means today, and
            // text that cannot be parsed throws FormatException.
            return (string.IsNullOrEmpty(dateTime) ? Now : Convert.ToDateTime(dateTime)).ToString("yyyy-MM-dd");
        }
    }
}
