using System;

namespace ZYHISModel.COMM
{
    /// <summary>
    /// 医嘱开单限制字典
    /// </summary>
    public class OrderLimitDict
    {
        public decimal AutoId { get; set; }

        /// <summary>
        /// 医嘱属性：1药品 2医嘱
        /// </summary>
        public int OrderProp { get; set; }

        public decimal DrugId { get; set; }

        public decimal OrderId { get; set; }

        /// <summary>
        /// 限制类型：1医生 2科室 3角色 4职称
        /// </summary>
        public int LimitType { get; set; }

        public string DocSysId { get; set; }

        public string DeptId { get; set; }

        public int RoleId { get; set; }

        public int PostTitleId { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 伪删除标志（列 FLAG_INVALID）
        /// </summary>
        public bool IsInvalid { get; set; }
    }
}
