namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约平台上的一条预约
    /// </summary>
    public class AppointmentInfo
    {
        public string appointmentId { get; set; }

        /// <summary>
        /// 证件号码
        /// </summary>
        public string certificateNo { get; set; }

        public string appointerName { get; set; }

        public string sex { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string tel { get; set; }

        public string docId { get; set; }

        public string deptId { get; set; }

        /// <summary>
        /// 就诊日期 yyyy-MM-dd
        /// </summary>
        public string appointmentDate { get; set; }

        /// <summary>
        /// 时段起止 HH:mm
        /// </summary>
        public string startTime { get; set; }

        public string endTime { get; set; }

        /// <summary>
        /// 预约来源（预约的机构代码）
        /// </summary>
        public string appointmentSource { get; set; }
    }
}
