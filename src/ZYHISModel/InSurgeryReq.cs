using System;

namespace ZYHISModel
{
    /// <summary>
    /// 住院手术申请（表 IN_SURGERY_REQ）
    /// </summary>
    public class InSurgeryReq
    {
        public decimal SurgeryReqId { get; set; }

        public string HospitalId { get; set; }

        public decimal InPatId { get; set; }

        public decimal PatInHosId { get; set; }

        public DateTime CreateTime { get; set; }

        public string NurseId { get; set; }

        /// <summary>
        /// 申请医生
        /// </summary>
        public string DocId { get; set; }

        public string PatWardId { get; set; }

        public string PatClinicId { get; set; }

        public string NurseDeptId { get; set; }

        /// <summary>
        /// 手术（医嘱）ID
        /// </summary>
        public decimal SurgeryId { get; set; }

        /// <summary>
        /// 手术科室
        /// </summary>
        public string SurDeptId { get; set; }

        /// <summary>
        /// 手术时间
        /// </summary>
        public DateTime SurTime { get; set; }

        /// <summary>
        /// 主刀医生
        /// </summary>
        public string SurDocId { get; set; }

        /// <summary>
        /// 助手医生
        /// </summary>
        public string AideDoc1 { get; set; }

        public string AideDoc2 { get; set; }

        public string AideDoc3 { get; set; }

        public string AideDoc4 { get; set; }

        public string ReqMemo { get; set; }

        /// <summary>
        /// 状态：1 申请 3、4 手术室确认的结果
        /// </summary>
        public int ReqStatus { get; set; }

        /// <summary>
        /// 来源：6 手麻系统
        /// </summary>
        public int ReqSource { get; set; }

        /// <summary>
        /// 麻醉方式
        /// </summary>
        public int AnesthesiaTypeId { get; set; }

        /// <summary>
        /// 术前诊断
        /// </summary>
        public string BefDig { get; set; }

        /// <summary>
        /// 确认医生
        /// </summary>
        public string SurEndDoc { get; set; }

        /// <summary>
        /// 确认时间
        /// </summary>
        public DateTime SurEndTime { get; set; }
    }
}
