using System;

namespace ZYHISModel.Message
{
    /// <summary>
    /// 危急值记录（表 CRITICAL_VALUE_RECORD）
    /// </summary>
    public class CriticalValueRecord
    {
        public decimal CriticalValueRecordId { get; set; }

        /// <summary>
        /// 危急值
        /// </summary>
        public string CriticalValue { get; set; }

        /// <summary>
        /// 处理结果
        /// </summary>
        public string HandleResult { get; set; }

        public decimal OutPatId { get; set; }

        public decimal InPatId { get; set; }

        public decimal PatInHosId { get; set; }

        /// <summary>
        /// 门诊号
        /// </summary>
        public string PatClinicId { get; set; }

        /// <summary>
        /// 检查项目编码
        /// </summary>
        public string ItemStdNo { get; set; }

        /// <summary>
        /// 报告关键编号
        /// </summary>
        public string ReportKeyNo { get; set; }

        public DateTime ReportTime { get; set; }

        /// <summary>
        /// 报告发送人
        /// </summary>
        public string SendDocId { get; set; }

        /// <summary>
        /// 读取人
        /// </summary>
        public string ReadDocId { get; set; }

        public DateTime ReadTime { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
