/*
 * Offers outpatient scheduling, resource-pool and booking operations for an appointment system.
 * Each operation gets an IOutWatchScheduleDAL, or a card-type DAL, through GetDALInstance and
 * mostly passes its arguments straight through. Only the resource-pool import and the per-day
 * doctor list add logic of their own.
 */
using System;
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLAdmin.COMM
{
    /// <summary>
    /// 门诊排班、号源池与预约挂号查询（新预约系统）
    /// </summary>
    public class OutWatchScheduleBL : AbstractBLL
    {
        public OutWatchScheduleBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// Passes a caller-owned ITransfer to the base class, so this object's DAL calls can share
        /// the caller's transfer.
        /// </summary>
        public OutWatchScheduleBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按预约系统排班唯一ID修改排班（星期几随坐诊日期）
        /// </summary>
        public bool ModifyWatchScheduleByARSUniqueId(OutWatchScheduleNew model)
        {
            // DayOfWeek is recomputed from WorkDate before saving, using System.DayOfWeek's number
            // stored as text: Sunday gives 0, Monday 1 and Saturday 6.
            model.DayOfWeek = ((int)model.WorkDate.DayOfWeek).ToString();
            return GetDALInstance<IOutWatchScheduleDAL>().UpdateWatchScheduleByUniqueId(model);
        }

        /// <summary>
        /// 按预约系统排班唯一ID删除排班及其号源
        /// </summary>
        public bool DropWatchScheduleByARSUniqueId(OutWatchScheduleNew model)
        {
            // Only the model's WatchScheduleUniqueId is used.
            return GetDALInstance<IOutWatchScheduleDAL>().DeleteWatchScheduleByUniqueId(model.WatchScheduleUniqueId);
        }

        /// <summary>
        /// 号源下沉：表中每行（REGISTER_RESOURCE_POOL_ID、WATCH_SCHEDULE_ID 为排班唯一ID、TIME_DIAN、POOL_STATUS、PLAFORM_CODE、SERIAL_NUMBER）
        /// 写入号源池；有一行写不进（排班不存在）即失败
        /// </summary>
        public bool WriteInRegisterResourcePool(DataTable pools)
        {
            // One DAL instance serves every row. An empty table returns true, while the first row
            // that fails returns false, and rows written before it are not undone here.
            IOutWatchScheduleDAL dal = GetDALInstance<IOutWatchScheduleDAL>();
            foreach (DataRow dr in pools.Rows)
            {
                // Convert.ToInt32 throws on DBNull, so POOL_STATUS, PLAFORM_CODE and SERIAL_NUMBER
                // must hold numbers in every row. The column names, including PLAFORM_CODE as
                // spelled, must match exactly.
                if (!dal.InsertRegisterResourcePool(dr["REGISTER_RESOURCE_POOL_ID"].ToString(), dr["WATCH_SCHEDULE_ID"].ToString(), dr["TIME_DIAN"].ToString(),
                    Convert.ToInt32(dr["POOL_STATUS"]), Convert.ToInt32(dr["PLAFORM_CODE"]), Convert.ToInt32(dr["SERIAL_NUMBER"])))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 修改号源的时间点、状态、平台
        /// </summary>
        public bool ModifyRegisterResourcePoolInfo(string registerResourcePoolId, string timeDian, int poolStatus, int platformCode)
        {
            // poolStatus and platformCode are forwarded as integers, matching the numeric fields
            // the pool import reads from its table.
            return GetDALInstance<IOutWatchScheduleDAL>().UpdateRegisterResourcePool(registerResourcePoolId, timeDian, poolStatus, platformCode);
        }

        /// <summary>
        /// 加号：排班挂号限额加 sourceNumber
        /// </summary>
        public bool AddRegistrationLimitsInfo(string schedulingCode, int sourceNumber)
        {
            // sourceNumber reaches the DAL unchanged.
            return GetDALInstance<IOutWatchScheduleDAL>().AddRegistrationLimits(schedulingCode, sourceNumber);
        }

        /// <summary>
        /// 日期范围内的挂号记录（院区、院区名称、号源平台为空时不作条件）
        /// </summary>
        public DataSet GetAllRegistration(string hospitalId, string hospitalName, string platformCode, string beginDate, string endDate)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectAllRegistration(hospitalId, hospitalName, platformCode, beginDate, endDate);
        }

        /// <summary>
        /// 患者（卡号或身份证号）当天的预约挂号
        /// </summary>
        public DataSet QueryOutPatPreRegisterInfo(string cardNoOrIdCard)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectOutPatPreRegister(cardNoOrIdCard);
        }

        /// <summary>
        /// 医生某日时间段内可用的时间点
        /// </summary>
        public DataSet QueryDocRegisterTiemDianIsCanUse(string workDate, string docId, string beginTime, string endTime)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectDocTimeDianCanUse(workDate, docId, beginTime, endTime);
        }

        /// <summary>
        /// 按卡号、卡类型取患者（表0）及其时间范围内的挂号（表1）
        /// </summary>
        public DataSet QueryOutPatAccuracyRegisterInfo(string outPatCode, string cardType, string hospitalId, string beginTime, string endTime)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectOutPatAccuracyRegister(outPatCode, cardType, hospitalId, beginTime, endTime);
        }

        /// <summary>
        /// 医生（逗号隔开）某日的号数与已挂号数
        /// </summary>
        public DataSet QueryRegisterInfoByDocId(string docIds, string visitDate)
        {
            // docIds is passed on as one comma-separated string.
            return GetDALInstance<IOutWatchScheduleDAL>().SelectRegisterInfoByDocId(docIds, visitDate);
        }

        /// <summary>
        /// 全部卡类型
        /// </summary>
        public DataSet QueryAllCardTypeInfo()
        {
            // Uses the dictionary card-type DAL rather than the schedule DAL.
            return GetDALInstance<ZYHISDAL.DICT.IOutCardTypeDAL>().SelectAllCardType();
        }

        /// <summary>
        /// 院区（表0）与挂号类别（表1）
        /// </summary>
        public DataSet QueryAllRegisterClassInfo(string hospitalId)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectHospitalAndRegisterClass(hospitalId);
        }

        /// <summary>
        /// 坐诊医生
        /// </summary>
        public DataSet QueryMZDocInfo(string hospitalId, string deptClassId, string deptId)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectMZDocInfo(hospitalId, deptClassId, deptId);
        }

        /// <summary>
        /// 挂号科室
        /// </summary>
        public DataSet QueryDeptInfo(string hospitalId, string deptClassIds, string inputCode)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectRegisterDept(hospitalId, deptClassIds, inputCode);
        }

        /// <summary>
        /// 日期范围内有排班的科室（每个坐诊日期一行）
        /// </summary>
        public DataSet GetWorkDeptsByDate(string hospitalId, DateTime beginDate, DateTime endDate)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectWorkDeptsByDate(hospitalId, beginDate, endDate);
        }

        /// <summary>
        /// 某日在科室（空串为全部科室）有排班的医生，每人一行：USER_SYS_ID、UESR_NAME、级别、职称
        /// </summary>
        public DataSet GetWorkDocByCondition(string hospitalId, string deptId, DateTime workDate)
        {
            // Queries with an empty docId and the date formatted as yyyy-MM-dd, then uses the
            // first table of the result.
            DataTable schedules = GetDALInstance<IOutWatchScheduleDAL>().SelectWorkDocSchedule(hospitalId, deptId, "", workDate.ToString("yyyy-MM-dd")).Tables[0];
            DataSet ds = new DataSet();
            // ToTable(true, ...) keeps rows that are distinct over the six columns, so a doctor
            // with several schedule rows that day collapses to one row. Differing level or title
            // values would still give several rows for that doctor. UESR_NAME is used as the
            // column name as it stands.
            ds.Tables.Add(schedules.DefaultView.ToTable(true, "USER_SYS_ID", "UESR_NAME", "USER_LEVEL_ID", "USER_LEVEL", "POST_TITLE_ID", "POST_TITLE_NAME"));
            return ds;
        }

        /// <summary>
        /// 医生排班（科室、医生为空串不作条件，日期为空串时取今日起）
        /// </summary>
        public DataSet GetWorkDocByCondition(string hospitalId, string deptId, string docId, string workDate)
        {
            // All arguments, including the date string, reach the DAL unchanged.
            return GetDALInstance<IOutWatchScheduleDAL>().SelectWorkDocSchedule(hospitalId, deptId, docId, workDate);
        }
    }
}
