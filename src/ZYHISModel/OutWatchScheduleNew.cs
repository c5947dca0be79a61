using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊排班（新，无号源排班）：医生某日某班次的坐诊安排
    /// </summary>
    public class OutWatchScheduleNew
    {
        /// <summary>
        /// 排班ID（-1 为新排班）
        /// </summary>
        public decimal WatchScheduleId { get; set; }

        /// <summary>
        /// 操作类型
        /// </summary>
        public int OperateType { get; set; }

        /// <summary>
        /// 医生ID
        /// </summary>
        public string UserSysId { get; set; }

        public string DeptId { get; set; }

        public string HospitalId { get; set; }

        /// <summary>
        /// 挂号类别
        /// </summary>
        public int RegisterClassId { get; set; }

        /// <summary>
        /// 诊室
        /// </summary>
        public int RoomId { get; set; }

        /// <summary>
        /// 挂号限额
        /// </summary>
        public int RegistrationLimits { get; set; }

        /// <summary>
        /// 预约限额
        /// </summary>
        public int AppointmentLimits { get; set; }

        /// <summary>
        /// 预约限额显示字符串
        /// </summary>
        public string AppointmentLimitsStr { get; set; }

        /// <summary>
        /// 按时间点的预约限额字符串
        /// </summary>
        public string AppointmentLimitsStrForTimeDian { get; set; }

        /// <summary>
        /// 班次（排班周期）
        /// </summary>
        public decimal CycleId { get; set; }

        /// <summary>
        /// 坐诊日期
        /// </summary>
        public DateTime WorkDate { get; set; }

        /// <summary>
        /// 星期几（0 为星期日）
        /// </summary>
        public string DayOfWeek { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 预约系统的排班唯一ID
        /// </summary>
        public string WatchScheduleUniqueId { get; set; }

        public string WatchScheduleBeginTime { get; set; }

        public string WatchScheduleEndTime { get; set; }

        /// <summary>
        /// 分诊台自助挂号释放号源时间
        /// </summary>
        public string HelpSelfReleaseTime { get; set; }

        /// <summary>
        /// 窗口释放号源时间
        /// </summary>
        public string WindowReleaseTime { get; set; }

        /// <summary>
        /// 自助终端释放号源时间
        /// </summary>
        public string CybenixReleaseTime { get; set; }
    }
}
