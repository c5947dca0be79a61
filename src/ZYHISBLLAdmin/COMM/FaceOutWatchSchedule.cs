/*
 * Replaces the outpatient duty schedules of a set of doctors over a date range. It first checks
 * every schedule and collects all problems into message. Only if none are found does it clear and
 * rewrite the range through a single Transfer.
 */
using System;
using System.Collections.Generic;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLAdmin.COMM
{
    /// <summary>
    /// 门诊排班统一处理
    /// </summary>
    public class FaceOutWatchSchedule : AbstractBLL
    {
        public FaceOutWatchSchedule(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 保存一段日期内的排班（无号源排班）：docDepts 中各医生在 beginDate～endDate 的排班以 schedules 为准，
        /// 原有排班删除，schedules 逐条写入；排班的医生须在 docDepts 中、日期须在范围内，否则不保存并给出 message
        /// </summary>
        public bool SaveWatchScheduleNew(Dictionary<string, string> docDepts, DateTime beginDate, DateTime endDate, List<OutWatchScheduleNew> schedules, ref string message)
        {
            // message must come in empty, because any earlier text makes the check below fail.
            // Dates are compared by day, so any time of day on WorkDate or on the bounds is
            // ignored.
            foreach (OutWatchScheduleNew schedule in schedules)
            {
                if (!docDepts.ContainsKey(schedule.UserSysId))
                {
                    message += "医生" + schedule.UserSysId + "不在排班医生列表中；";
                }
                else if (schedule.WorkDate.Date < beginDate.Date || schedule.WorkDate.Date > endDate.Date)
                {
                    message += "医生" + schedule.UserSysId + "的排班日期" + schedule.WorkDate.ToString("yyyy-MM-dd") + "不在排班日期范围内；";
                }
            }
            if (message != "")
            {
                return false;
            }
            Transfer tran = new Transfer();
            IOutWatchScheduleDAL dal = GetDALInstance<IOutWatchScheduleDAL>(tran);
            try
            {
                // Only the keys of docDepts are read; a doctor listed there with no schedules in
                // the list ends up with the whole range cleared.
                foreach (string userSysId in docDepts.Keys)
                {
                    dal.DeleteWatchScheduleNew(userSysId, beginDate, endDate);
                }
                foreach (OutWatchScheduleNew schedule in schedules)
                {
                    if (!dal.InsertWatchScheduleNew(schedule))
                    {
                        throw new Exception("写入医生" + schedule.UserSysId + "的排班失败");
                    }
                }
            }
            catch (Exception ex)
            {
                // On an insert failure or any exception, tran is rolled back and the error is
                // appended to message. Otherwise the result is whatever tran.ExecuteAll() returns.
                tran.RollbackTran();
                message += ex.Message;
                return false;
            }
            return tran.ExecuteAll();
        }
    }
}
