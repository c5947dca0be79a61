using System;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 预约平台同步来的预约
    /// </summary>
    public interface IAppointmentDAL
    {
        /// <summary>
        /// 科室 deptId 在 workDate 的排班中时间点在 [startTime, endTime) 的第一个可用号源ID，没有时为 ""
        /// </summary>
        string SelectFreeTimeDianId(string deptId, DateTime workDate, string startTime, string endTime);

        /// <summary>
        /// 写入（已有则改写）预约患者信息
        /// </summary>
        bool SaveAppointmentPatInfo(string appointmentId, string idCardNo, string patName, string sex, string birthday, string address,
            string cardType, string cardNo, string phone, string tel);

        bool ExistsAppointmentRegister(string appointmentId);

        /// <summary>
        /// 占用可用号源（POOL_STATUS 40 → 30），已被占用时为 false
        /// </summary>
        bool TakeTimeDian(string timeDianId);

        bool InsertAppointmentRegister(string appointmentId, string idCardNo, string docId, DateTime appointmentDate, string startTime, string deptId,
            string appointmentSource, string timeDianId, decimal outPatId, int appointmentStatus, DateTime createTime);
    }
}
