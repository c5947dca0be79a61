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

        /// <summary>
        /// 医生某日排班的全部号源：号源ID、时间点、序号、状态、排班唯一ID、科室、挂号类别，
        /// 领取它的预约（APPOINTMENT_ID、APPOINTMENT_STATUS）与患者（OUT_PAT_ID、PAT_NAME），挂上它的有效挂号（REGISTER_ID）
        /// </summary>
        System.Data.DataSet SelectDocPaperNum(string docId, string workDate);

        /// <summary>
        /// 改预约状态（0 已占号 1 已挂号）
        /// </summary>
        bool UpdateAppointmentStatus(string appointmentId, int appointmentStatus);

        bool InsertAppointmentRegister(string appointmentId, string idCardNo, string docId, DateTime appointmentDate, string startTime, string deptId,
            string appointmentSource, string timeDianId, decimal outPatId, int appointmentStatus, DateTime createTime);
    }
}
