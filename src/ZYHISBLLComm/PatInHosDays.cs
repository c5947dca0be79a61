/*
 * Counts inpatient days from the admission date, ending at a recorded leave time when one lies
 * between admission and now.
 */
using System;
using ZYHISDAL;
using ZYHISDAL.In;
using ZYHISModel;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 住院天数
    /// </summary>
    public static class PatInHosDays
    {
        /// <summary>
        /// 入院日到今日（已定出院时间的到出院日）的天数，不足一天算一天
        /// </summary>
        public static int GetPatInHosDays(DateTime patInTime, DateTime now, decimal patInHosId)
        {
            PatInHosExtended extended = ClassBuilder.GetInstance().GetClass<IInPatsDAL>().SelectPatInHosExtended(patInHosId);
            // A leave time is used only when it falls strictly after admission and before now.
            // Otherwise the count runs to now.
            DateTime end = extended != null && extended.PatLeaveOrderLeaveTime > patInTime && extended.PatLeaveOrderLeaveTime < now
                ? extended.PatLeaveOrderLeaveTime : now;
            // Only calendar dates count. For example, admission late one evening and a count the
            // next morning give 1, and a same-day count, which gives 0, is raised to 1.
            return Math.Max(1, (end.Date - patInTime.Date).Days);
        }
    }
}
