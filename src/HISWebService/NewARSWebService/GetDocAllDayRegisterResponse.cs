using System.Collections.Generic;

namespace HISWebService.NewARSWebService
{
    /// <summary>
    /// Success is text, and Registration stays null until it is set, even when the call succeeds.
    /// </summary>
    public class GetDocAllDayRegisterResponse
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public string IsSuccess { get; set; }

        /// <summary>
        /// 返回成功或失败原因
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 挂号信息
        /// </summary>
        public List<DocRegisterInfo> Registration { get; set; }
    }

    /// <summary>
    /// Every member is a string, including IDs, cost, dates and flags, so nothing here is parsed or
    /// checked.
    /// </summary>
    public class DocRegisterInfo
    {
        /// <summary>
        /// 医院统一代码
        /// </summary>
        public string Hospitalid { get; set; }

        /// <summary>
        /// 医院名称
        /// </summary>
        public string HospitalName { get; set; }

        /// <summary>
        /// 排班资源池ID
        /// </summary>
        public string RegisterResourcePoolId { get; set; }

        /// <summary>
        /// 就诊日期
        /// </summary>
        public string WorkDate { get; set; }

        /// <summary>
        /// 就诊班次时间段 上午、下午、全天
        /// </summary>
        public string WorkTime { get; set; }

        /// <summary>
        /// 新的时间段 09:00-17:00
        /// </summary>
        public string NewWorkTime { get; set; }

        /// <summary>
        /// 科室ID
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 科室代码
        /// </summary>
        public string DeptCode { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        public string DeptName { get; set; }

        /// <summary>
        /// 医生ID
        /// </summary>
        public string DocId { get; set; }

        /// <summary>
        /// 医生代码
        /// </summary>
        public string DocCode { get; set; }

        /// <summary>
        /// 医生名称
        /// </summary>
        public string DocName { get; set; }

        /// <summary>
        ///患者ID
        /// </summary>
        public string PatId { get; set; }

        /// <summary>
        /// 患者姓名
        /// </summary>
        public string PatuienName { get; set; }

        /// <summary>
        /// 患者手机号
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string CardNo { get; set; }

        /// <summary>
        /// 性别ID
        /// </summary>
        public string SexId { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public string SexName { get; set; }

        /// <summary>
        /// 挂号ID
        /// </summary>
        public string RegisterId { get; set; }

        /// <summary>
        /// 挂号费用
        /// </summary>
        public string RegisterCost { get; set; }

        /// <summary>
        /// 门诊号
        /// </summary>
        public string CardCode { get; set; }

        /// <summary>
        /// 平台ID
        /// </summary>
        public string PlatformCode { get; set; }

        /// <summary>
        /// 是否增加时间点
        /// </summary>
        public string IsAddTimeDian { get; set; }
    }
}
