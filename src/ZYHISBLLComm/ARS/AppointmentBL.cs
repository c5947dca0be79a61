/*
 * Books platform appointments into this hospital's number sources in three steps: find a free slot
 * for a department, store the patient if they have no card, then take the slot and register the
 * appointment. Every call goes through the appointment DAL on the base transfer.
 */
using System;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约平台的预约落到本院号源
    /// </summary>
    public class AppointmentBL : AbstractBLL
    {
        public AppointmentBL(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 科室在预约日期、时段 [startTime, endTime) 中第一个可用号源ID，没有时为 ""
        /// </summary>
        public string GetTimeDianIdByDeptId(string deptId, string startTime, string endTime, string appointmentDate)
        {
            // Convert.ToDateTime parses the date, so an unparseable string throws FormatException
            // before the DAL is reached. Start and end times are passed on as strings.
            return GetDALInstance<IAppointmentDAL>().SelectFreeTimeDianId(deptId, Convert.ToDateTime(appointmentDate), startTime, endTime);
        }

        /// <summary>
        /// 记下未建卡的预约患者（同一预约再来时改写）
        /// </summary>
        public bool InsertPatInfoForUnHasCard(string appointmentId, string idCardNo, string patName, string sex, string birthday, string address,
            string cardType, string cardNo, string phone, string tel)
        {
            return GetDALInstance<IAppointmentDAL>().SaveAppointmentPatInfo(appointmentId, idCardNo, patName, sex, birthday, address, cardType, cardNo, phone, tel);
        }

        /// <summary>
        /// 把预约计入医生的实际预约：占用号源 timeDianId 并记下预约；该预约已计入时不再占号
        /// </summary>
        public bool InsertRealCountForDoc(string appointmentId, string idCardNo, string docId, string appointmentDate, string startTime, string deptId,
            string appointmentSource, string timeDianId, decimal outPatId, int appointmentStatus)
        {
            IAppointmentDAL dal = GetDALInstance<IAppointmentDAL>();
            // An already registered appointment returns true without taking a slot, so a repeated
            // appointment uses no second slot.
            if (dal.ExistsAppointmentRegister(appointmentId))
            {
                return true;
            }
            // The slot is taken first, and if that fails no register row is inserted. The register
            // time comes from the database clock.
            return dal.TakeTimeDian(timeDianId) && dal.InsertAppointmentRegister(appointmentId, idCardNo, docId, Convert.ToDateTime(appointmentDate), startTime,
                deptId, appointmentSource, timeDianId, outPatId, appointmentStatus, DataBaseInfo.GetDataBaseNow());
        }
    }
}
