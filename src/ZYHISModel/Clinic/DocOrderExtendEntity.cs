/*
 * Holds extra data for one doctor order, keyed by DocOrderId. It records who checked the order's
 * execution and stop and when, and the planned execute and stop times. It also links a request
 * form with its type and holds an upload type.
 */
using System;

namespace ZYHISModel.Clinic
{
    /// <summary>
    /// 医生医嘱扩展（表 DOC_ORDER_EXTEND）
    /// </summary>
    public class DocOrderExtendEntity
    {
        public decimal DocOrderId { get; set; }

        public string ExeCheckOperatorId { get; set; }

        /// <summary>
        /// Every time here is a non-nullable DateTime, so an unset one reads as DateTime.MinValue.
        /// </summary>
        public DateTime ExeCheckTime { get; set; }

        public string StopCheckOperatorId { get; set; }

        public DateTime StopCheckTime { get; set; }

        public DateTime OrderPreExeTime { get; set; }

        public DateTime OrderPreStopTime { get; set; }

        public decimal Id1 { get; set; }

        public string Col1 { get; set; }

        public decimal RequestFormId { get; set; }

        public int RequestType { get; set; }

        public int NetWorkingUpLoadType { get; set; }

        public bool IsSave { get; set; }
    }
}
