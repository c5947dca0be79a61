using System;

namespace ZYHISModel
{
    /// <summary>
    /// 门诊检验医嘱执行记录（表 ORDER_EXEC_RECORD）
    /// </summary>
    public class OrderExecRecord
    {
        public decimal OutPatId { get; set; }

        public decimal MainOrderId { get; set; }

        public decimal OutOrderId { get; set; }

        public string OutPatCode { get; set; }

        public decimal RegisterId { get; set; }

        public decimal OrderMainId { get; set; }

        public string ExecNurseId { get; set; }

        public string ExecDeptId { get; set; }

        public DateTime ExecTime { get; set; }

        /// <summary>
        /// 所填正常次数
        /// </summary>
        public string ExecTimes { get; set; }

        /// <summary>
        /// 执行状态名称（等待输液、正在输液 …）
        /// </summary>
        public string ExecRecordStatusName { get; set; }

        /// <summary>
        /// 医嘱来源：1 医生站 2 REST 医嘱 3 护士站 4 急诊站 5 其他
        /// </summary>
        public int SourceType { get; set; }

        /// <summary>
        /// 0 未执行 1 已执行 2 已取消
        /// </summary>
        public string FlagFinish { get; set; }

        public string FlagFinishId { get; set; }

        public string FinishTime { get; set; }
    }
}
