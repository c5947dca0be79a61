/*
 * Declares the data access for outpatient duty schedules and their slot pool. Schedules are
 * written, changed and removed either by doctor and date range or by the unique ID the appointment
 * system gives them, and slots are written against that unique ID. The query methods cover
 * registrations, free slots, doctors, departments, hospital areas and shift cycles. Several of
 * them take dates and filters as strings, where an empty string means no condition. A schedule
 * must be in place before InsertRegisterResourcePool writes slots for it.
 */
using System;
using System.Data;
using ZYHISModel;

namespace ZYHISDAL.Out
{
    /// <summary>
    /// 门诊排班（表 OUT_WATCH_SCHEDULE_NEW）与号源池（表 REGISTER_RESOURCE_POOL）
    /// </summary>
    public interface IOutWatchScheduleDAL
    {
        /// <summary>
        /// Adds a schedule; slots for it can be written through InsertRegisterResourcePool only
        /// after this has been done.
        /// </summary>
        bool InsertWatchScheduleNew(OutWatchScheduleNew model);

        /// <summary>
        /// 删除医生在日期范围内的排班
        /// </summary>
        int DeleteWatchScheduleNew(string userSysId, DateTime beginDate, DateTime endDate);

        /// <summary>
        /// 按预约系统排班唯一ID修改排班
        /// </summary>
        bool UpdateWatchScheduleByUniqueId(OutWatchScheduleNew model);

        /// <summary>
        /// 按预约系统排班唯一ID删除排班及其号源
        /// </summary>
        bool DeleteWatchScheduleByUniqueId(string uniqueId);

        /// <summary>
        /// 排班挂号限额加 number
        /// </summary>
        bool AddRegistrationLimits(string uniqueId, int number);

        /// <summary>
        /// 写入（或覆盖）一个号源，所属排班须存在
        /// </summary>
        bool InsertRegisterResourcePool(string poolId, string uniqueId, string timeDian, int poolStatus, int platformCode, int serialNumber);

        /// <summary>
        /// Changes a slot's time point, status and platform code by pool ID; unlike
        /// InsertRegisterResourcePool, it takes no schedule ID or serial number.
        /// </summary>
        bool UpdateRegisterResourcePool(string poolId, string timeDian, int poolStatus, int platformCode);

        /// <summary>
        /// 日期范围内的有效挂号，带时间点、科室、医生、患者（空串不作条件）
        /// </summary>
        DataSet SelectAllRegistration(string hospitalId, string hospitalName, string platformCode, string beginDate, string endDate);

        /// <summary>
        /// 患者（卡号或身份证号）当天的有效预约挂号
        /// </summary>
        DataSet SelectOutPatPreRegister(string cardNoOrIdCard);

        /// <summary>
        /// 按卡号、卡类型取患者（表0）及其挂号时间在范围内的挂号（表1）
        /// </summary>
        DataSet SelectOutPatAccuracyRegister(string outPatCode, string cardType, string hospitalId, string beginTime, string endTime);

        /// <summary>
        /// 医生某日时间段内可用（POOL_STATUS=40）的号源
        /// </summary>
        DataSet SelectDocTimeDianCanUse(string workDate, string docId, string beginTime, string endTime);

        /// <summary>
        /// 医生（逗号隔开）某日的挂号限额合计与已挂号数
        /// </summary>
        DataSet SelectRegisterInfoByDocId(string docIds, string visitDate);

        /// <summary>
        /// 今日起有排班的医生
        /// </summary>
        DataSet SelectMZDocInfo(string hospitalId, string deptClassId, string deptId);

        /// <summary>
        /// 挂号科室（科室类别逗号隔开，输入码前缀匹配；空串不作条件）
        /// </summary>
        DataSet SelectRegisterDept(string hospitalId, string deptClassIds, string inputCode);

        /// <summary>
        /// 院区（表0）与有效挂号类别（表1）
        /// </summary>
        DataSet SelectHospitalAndRegisterClass(string hospitalId);

        /// <summary>
        /// 科室当天坐诊的医生：USER_SYS_ID、UESR_NAME、职称、挂号类别、班次起止时间（CYCLE_START、CYCLE_END）
        /// </summary>
        DataSet SelectOnWatchRegDoc(string hospitalId, string deptId);

        /// <summary>
        /// 院区日期范围内有排班的科室（按坐诊日期各一行，WORK_DATE 为 yyyy-MM-dd）
        /// </summary>
        DataSet SelectWorkDeptsByDate(string hospitalId, DateTime beginDate, DateTime endDate);

        /// <summary>
        /// 院区的排班，带科室、医生（级别、职称）、挂号类别、班次（CYCLE_ID）与班次起止时间；科室、医生为空串不作条件，日期为空串时取今日起
        /// </summary>
        DataSet SelectWorkDocSchedule(string hospitalId, string deptId, string docId, string workDate);

        /// <summary>
        /// 就诊时间所在的班次（CYCLE_ID）：当日排班中起止时间含此时刻的
        /// </summary>
        DataSet SelectCycleByTime(DateTime registerTime);
    }
}
