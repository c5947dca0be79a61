using System;

namespace ZYHISModel.OUT
{
    /// <summary>
    /// 急诊绿色通道患者（表 GREEN_CHANNEL_CENTER）
    /// </summary>
    public class GreenChannelCenter
    {
        /// <summary>
        /// 门诊患者ID
        /// </summary>
        public decimal Outpatid { get; set; }

        /// <summary>
        /// 挂号流水ID
        /// </summary>
        public string RegisterId { get; set; }

        /// <summary>
        /// 绿色通道状态（1 只对急诊门诊有效）
        /// </summary>
        public string GreenChannelStatus { get; set; }

        /// <summary>
        /// 中心检开关状态：0 关闭 1 开启
        /// </summary>
        public string CentralStatus { get; set; }

        /// <summary>
        /// 挂号医生操作绿色通道的时间
        /// </summary>
        public DateTime ValidityTime { get; set; }

        public string OperatorId { get; set; }

        public string OperatorDeptId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifyTime { get; set; }

        public string Standby { get; set; }

        public string Extension { get; set; }

        /// <summary>
        /// 开启绿色通道时产生的费用：0 未结算 1 已结算
        /// </summary>
        public int Flagsettle { get; set; }
    }
}
