using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.In
{
    /// <summary>
    /// 住院患者
    /// </summary>
    public interface IInPatsDAL
    {
        InPats SelectInPats(decimal inPatId);

        bool UpdateInPats(InPats inPats);

        /// <summary>
        /// 按住院号取最近一次入院记录，没有时为 null
        /// </summary>
        PatInHospital SelectPatInHospitalByCode(string patInHosCode);

        /// <summary>
        /// 出院病案，没有时为 null
        /// </summary>
        PatInHospital SelectPatOutHospital(decimal patInHosId);

        bool UpdatePatInHospital(PatInHospital patInHospital);

        bool UpdatePatOutHospital(PatInHospital patInHospital);

        /// <summary>
        /// 住院患者信息（入院记录、患者、床位、科室、病区、费用…）：住院号、院区（空为不限）、是否带单病种("1")、
        /// 患者类型是否取门诊患者的("1")、入院ID（-1 为不限）；最近的入院在前
        /// </summary>
        DataSet SelectPatInfo(string patInHosCode, string hospitalId, string isShowSingleDisease, string isPatTypeIdFromOutPats, decimal patInHosId);

        /// <summary>
        /// 门诊患者最近一次入院的住院号，没有时为 ""
        /// </summary>
        string SelectInPatHospitalCodeByOutPatId(decimal outPatId, string hospitalId);

        /// <summary>
        /// 设置日间手术标志；patInHosIds 以 ',' 分隔，每个都更新到才为 true
        /// </summary>
        bool UpdatePatInHosExtendedDaySurgery(string patInHosIds, int flagDaySurgery);

        /// <summary>
        /// 按入院ID、在院状态取住院患者信息
        /// </summary>
        DataSet SelectInPatInfoByPatInHosId(decimal patInHosId, int patInStatus);

        /// <summary>
        /// 按住院号（已加引号、逗号连起的串）、在院状态取住院患者信息
        /// </summary>
        DataSet SelectInPatInfoByPatInHosCodes(string quotedPatInHosCodes, int patInStatus);

        /// <summary>
        /// 住院患者最近一次出院的卡号（OUT_CARD_NO）、姓名（IN_PAT_NAME）、出院诊断（PAT_LEAVE_DIAGNOSE_ID）
        /// </summary>
        DataSet SelectOutHosCardNoOrInfoForInPatId(decimal inPatId);

        /// <summary>
        /// 按入院ID取入院记录，没有时为 null
        /// </summary>
        PatInHospital SelectPatInHospital(decimal patInHosId);

        /// <summary>
        /// 门诊患者最近一次的入院记录（0 或 1 行）
        /// </summary>
        DataSet SelectTopInPatInfoByOutPatId(decimal outPatId);
    

        string SelectInPatNameByHosId(decimal patInHosId);

        /// <summary>
        /// 住院扩展信息，没有时为 null
        /// </summary>
        PatInHosExtended SelectPatInHosExtended(decimal patInHosId);

        /// <summary>
        /// 置患者病情（2 病危 3 病重）
        /// </summary>
        bool UpdatePatCondition(decimal patInHosId, int patCondition);

        /// <summary>
        /// 写在院记录日志（logType 2 修改主诊断）
        /// </summary>
        bool AddPatInHospitalLog(PatInHospital patInHospital, int logType);

        /// <summary>
        /// 患者某状态（0 在院）的婴儿
        /// </summary>
        DataSet SelectInPatsBabyDs(decimal patInHosId, string babyStatus);

        /// <summary>
        /// 首页单病种取主诊断名称
        /// </summary>
        bool UpdateSingleDiseaseName(decimal patInHosId);

        /// <summary>
        /// 门诊患者最近的住院患者记录，没有时为 null
        /// </summary>
        InPats SelectInPatsByOutPatId(decimal outPatId);

        /// <summary>
        /// 按入院ID取住院患者信息（不限在院状态）
        /// </summary>
        DataSet SelectInPatInfoById(decimal patInHosId);

        /// <summary>
        /// 在床状态（PAT_IN_BED_STATUS：0 未安床 1 在床 2 包床），没有该入院记录时为 -1
        /// </summary>
        int SelectPatInBedStatus(decimal patInHosId);

        /// <summary>
        /// 入院记录的在院科室与主治医生
        /// </summary>
        bool UpdatePatInHosClinic(decimal patInHosId, string patClinicId, string patInChargeDocId);

        /// <summary>
        /// 安床后住院扩展信息的搁置标志与护理等级
        /// </summary>
        bool UpdatePatInHosExtendedForSetBed(decimal patInHosId, int flageShelve, int nursingClass);

        /// <summary>
        /// 首次安床时间，没有安过床时为 null
        /// </summary>
        DateTime? SelectSetBedTime(decimal patInHosId);

        /// <summary>
        /// 记下首次安床时间
        /// </summary>
        bool UpdateSetBedTime(decimal patInHosId, DateTime setBedTime);

        /// <summary>
        /// 入院记录（PAT_IN_HOSPITAL 的列）及患者姓名 IN_PAT_NAME、性别 SEX_NAME
        /// </summary>
        DataSet SelectPatInInfoViewByPatInHosId(string patInHosId);

        /// <summary>
        /// 住院患者在 [from, to] 内的入院次数；timeType 1 按入院时间，其余按登记时间
        /// </summary>
        decimal SelectPatInTimes(decimal inPatId, int timeType, DateTime from, DateTime to);

        /// <summary>
        /// 住院患者在院（PAT_IN_STATUS 1）的入院记录数
        /// </summary>
        int SelectInHospitalCount(decimal inPatId);

        /// <summary>
        /// 住院患者的出院病案数
        /// </summary>
        int SelectOutHospitalCount(decimal inPatId);

        /// <summary>
        /// 住院号的出院病案数
        /// </summary>
        int SelectOutHospitalCountByCode(string patInHosCode);

        /// <summary>
        /// 住院号的入院记录数
        /// </summary>
        int SelectPatInHospitalCountByCode(string patInHosCode);

        /// <summary>
        /// 住院患者变更日志中记下的最大治疗次数，没有为 0
        /// </summary>
        int SelectInPatChangeLogTreatTimes(decimal inPatId);

        bool InsertInPatChangeLog(decimal inPatId, int treatTimes, string operatorId, DateTime changeTime);

        bool InsertInPats(InPats inPats);

        bool InsertPatInHospital(PatInHospital patInHospital, decimal outPatId);

        bool InsertPatInHosExtended(PatInHosExtended patInHosExtended);

        /// <summary>
        /// 病区、费别的预交金下限（病区 '' 或费别 -1 的为通用设置，具体的优先），没有时为 -1
        /// </summary>
        decimal SelectPrepayLimit(string wardId, int chargeClassId);

        /// <summary>
        /// 执行入院前检查语句，返回其第一行第一列
        /// </summary>
        object ExecCheckSql(string sql, params object[] args);

        /// <summary>
        /// 入院记录的临床路径状态（0 未入径 1 在径 2 完成 3 退出）
        /// </summary>
        int SelectClinicalPathwayStatus(decimal patInHosId);

        /// <summary>
        /// 调用方给的操作上下文
        /// </summary>
        ZYHISModel.HISDataObj HisDataObj { get; set; }

        /// <summary>
        /// 按住院号取最近一次入院记录（带费别可否交押金），没有时为 null
        /// </summary>
        PatInHospital SelectPatInHospital(string patInHosCode);
    

        /// <summary>
        /// 病区中在床的在院患者：PAT_IN_HOS_ID、BED_ID
        /// </summary>
        DataSet SelectInPatsInWardBeds(string wardId);

        /// <summary>
        /// 在院或已出院患者的基本信息：inPatName、sex、patInHosCode（一行）
        /// </summary>
        DataTable SelectAllPatEntity(decimal patInHosId);

        /// <summary>
        /// 住院患者的门诊患者ID：OUT_PAT_ID
        /// </summary>
        DataSet SelectOutPatIdByPatInHosId(decimal patInHosId);
    }
}
