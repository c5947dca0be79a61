using System;

namespace ZYHISModel
{
    /// <summary>
    /// 当前操作的上下文：操作员、科室、院区、工作站、数据库时间
    /// </summary>
    public class HISDataObj
    {
        public HISDataObj(DateTime dateTimeNow)
        {
            DateTimeNow = dateTimeNow;
            WorkStationId = -1;
        }

        /// <summary>
        /// 操作员系统ID
        /// </summary>
        public string UserSysId { get; set; }

        /// <summary>
        /// 操作科室ID
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 院区ID
        /// </summary>
        public string HospitalId { get; set; }

        /// <summary>
        /// 病区ID
        /// </summary>
        public string WardId { get; set; }

        /// <summary>
        /// 工作站ID
        /// </summary>
        public int WorkStationId { get; set; }

        /// <summary>
        /// 取得上下文时的数据库时间
        /// </summary>
        public DateTime DateTimeNow { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public SystemUser SystemUser { get; set; }

        /// <summary>
        /// 门诊移动支付商户
        /// </summary>
        public string MZMobilePaymentMerchants { get; set; }

        /// <summary>
        /// 住院移动支付商户
        /// </summary>
        public string ZYMobilePaymentMerchants { get; set; }

        /// <summary>
        /// 院区对应支付宝微信
        /// </summary>
        public string HosIdVsAliWechat { get; set; }
    }
}
