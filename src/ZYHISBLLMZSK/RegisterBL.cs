/*
 * Writes and reads registration data for outpatient collection. It inserts a registration with
 * defaults from the context, reads a flag for a registration class, and finds the duty shift for a
 * given time.
 */
using System;
using System.Data;
using ZYHISBLLComm;
using ZYHISDAL.DICT;
using ZYHISDAL.Out;
using ZYHISModel;
using ZYUtilTools;

namespace ZYHISBLLMZSK
{
    /// <summary>
    /// 门诊收款的挂号记录
    /// </summary>
    public class RegisterBL : AbstractBLL, IRegisterBL
    {
        public RegisterBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        public RegisterBL(ITransfer transfer, HISDataObj hisDataObj)
            : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 写入挂号记录；没有院区、建立时间的取操作上下文的
        /// </summary>
        public bool AddNewRegister(ParamSaveRegisterInfo paramSaveRegisterInfo)
        {
            RegisterInfo register = paramSaveRegisterInfo.RegisterInfo;
            // Defaults are written into the caller's RegisterInfo object itself, so the caller
            // sees the filled hospital and time after the call.
            if (string.IsNullOrEmpty(register.HospitalId))
            {
                register.HospitalId = hisDataObj.HospitalId;
            }
            // DateTime.MinValue, the default of a new DateTime, marks an unset time; any other
            // value, even a past one, is kept.
            if (register.CreateTime == DateTime.MinValue)
            {
                register.CreateTime = hisDataObj.DateTimeNow;
            }
            return GetDALInstance<IRegisterDAL>().InsertRegister(register);
        }

        public bool CheckAddRegInfoByRegisterClassId(int registerClassId)
        {
            return GetDALInstance<IRegisterClassDAL>().SelectIsAddRegister(registerClassId);
        }

        /// <summary>
        /// 就诊时间所在的班次（CYCLE_ID）
        /// </summary>
        public DataSet GetCycleTimeByRegisterTime(DateTime registerTime)
        {
            return GetDALInstance<IOutWatchScheduleDAL>().SelectCycleByTime(registerTime);
        }
    }
}
