/*
 * Connects appointment handling to an outside service through WebServiceForSelriNex. Each public
 * method first calls GetLicense with the account arguments, then passes the returned license
 * string to one further remote call. Appointment and AppointmentNotOwer only report whether the
 * reply held any entries. The GetAppointment methods also copy each returned appointment into
 * local records through AppointmentBL: they resolve a time point for the department and time
 * range, store the patient details, then store the booking. Results are plain booleans, and
 * exceptions from the remote or local calls are not caught in this class.
 */
using ZYHISBLLComm;
using ZYUtilTools;
using ZYHISModel;
using ZYHISBLLComm.ARS;
using ZYHISBLLAdmin.COMM;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;



namespace HISWebService.SelriNexService
{
    /// <summary>
    /// Summary description for SelriNexService
    /// </summary>
    public class SelriNexService : AbstractBLL, ISelriNexService
    {
        public void DoWork()
        {
        }

        #region Test
        /// <summary>
        /// Fetches doctor and scheduling data and maps each entry's userSysId to its deptId.
        /// Dictionary.Add throws ArgumentException if the same userSysId appears twice in infoList.
        /// </summary>
        public void AddScheduling(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string zkdm, string ysxm, string sfyy, string paramSched)
        {
            WebServiceForSelriNex jmWeb = new WebServiceForSelriNex(null);
            // The service object is built with null. The license is read straight from
            // GetLicense's result and reused for the next call.
            string license = jmWeb.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            DocInfoAndSchedulingInfos infoAndSchedulingInfos = jmWeb.GetDocInfoAndSchedulingInfo(license, jgdm, yydm, zkdm, ysxm, sfyy, paramSched);
            Dictionary<string, string> deptAndWatch = new Dictionary<string, string>();
            foreach (DocInfoAndSchedulingInfo d in infoAndSchedulingInfos.infoList)
            {
                deptAndWatch.Add(d.userSysId, d.deptId);
            }

            FaceOutWatchSchedule watchSchedule = new FaceOutWatchSchedule(hisDataObj);
            
        }
        #endregion


        #region 预约挂号
        /// <summary>
        /// 预约
        /// </summary>
        /// <param name="jgdm">机构代码</param>
        /// <param name="zhlx">账户类型</param>
        /// <param name="zhm">账户号码</param>
        /// <param name="mm">密码</param>
        /// <param name="param">约定参数</param>
        /// <param name="pbid">排班</param>
        /// <param name="paramSched">约定参数内容</param>
        /// <returns>是否预约成功</returns>
        public bool Appointment(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string paramSched)
        {
            // Returns true only when the reply is non-null and its count is above zero; for
            // example, a count of 0 or a null reply gives false. Nothing is written to local
            // records.
            bool IsSaveSuccess = false;
            WebServiceForSelriNex jmWeb = new WebServiceForSelriNex(null);
            //获取许可号
            string license = jmWeb.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            //预约
            AppointmentInfos appointmentInfos = jmWeb.Appointment(license, jgdm, pbid, paramSched);
            if (appointmentInfos != null && appointmentInfos.count > 0)
            {
                IsSaveSuccess = true;
            }

            return IsSaveSuccess;
        }

        #endregion


        #region 取消预约
        /// <summary>
        /// 取消预约
        /// </summary>
        /// <param name="jgdm"></param>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="pbid"></param>
        /// <param name="paramSched"></param>
        /// <returns></returns>
        public bool AppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string xm, string xb, string csrq, string klx, string kh, string zjlx, string zjhm, string lxdh, string sjhm, string paramSched)
        {
            // Sends the person's details with the schedule ID pbid and, like Appointment, reports
            // only whether the reply's count is above zero.
            bool IsSaveSuccess = false;
            WebServiceForSelriNex jmWeb = new WebServiceForSelriNex(null);
            //获取许可号
            string license = jmWeb.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            //获取取消预约记录
            AppointmentInfos appointmentInfos = jmWeb.AppointmentNotOwer(license, jgdm, pbid, xm, xb, csrq, klx, kh, zjlx, zjhm, lxdh, sjhm, paramSched);

            AppointmentBL appointmentBL = new AppointmentBL(hisDataObj);
            if (appointmentInfos != null && appointmentInfos.count > 0)
            {
                IsSaveSuccess = true;
            }
            return IsSaveSuccess;
        }
        #endregion


        #region 获取预约

        /// <summary>
        /// 获取已有预约记录
        /// </summary>
        /// <param name="jgdm"></param>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="yydm"></param>
        /// <param name="bespsdt"></param>
        /// <param name="bespedt"></param>
        /// <param name="stat"></param>
        /// <param name="paramSched"></param>
        /// <returns></returns>
        public bool GetAppointment(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched)
        {
            // The result comes from the last InsertRealCountForDoc that ran, not from all entries.
            // With three entries where the first two insert and the third fails, the method
            // returns false; if the third is instead skipped because its time point is empty, it
            // returns true.
            bool IsSaveSuccess = false;
            WebServiceForSelriNex jmWeb = new WebServiceForSelriNex(null);
            //获取许可号
            string license = jmWeb.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            //预约
            AppointmentInfos appointmentInfos = jmWeb.GetAppointmentInfoOwer(license, jgdm, yydm, bespsdt, bespedt, stat, paramSched);
            //添加挂号记录
            AppointmentBL appointmentBL = new AppointmentBL(hisDataObj);

            if (appointmentInfos != null && appointmentInfos.count > 0)
            {
                foreach (AppointmentInfo info in appointmentInfos.infoList)
                {
                    // An empty time-point ID skips the entry. Otherwise the patient details are
                    // inserted first, and the booking only when that insert reports true; the
                    // empty strings and -1, 0 are passed unchanged.
                    string timePointId = appointmentBL.GetTimeDianIdByDeptId(info.deptId, info.startTime, info.endTime, info.appointmentDate);

                    if (timePointId != "")
                    {
                        if (appointmentBL.InsertPatInfoForUnHasCard(info.appointmentId, info.certificateNo,
                                                 info.appointerName, info.sex, "", "", "", "",
                                                 info.phone, info.tel))
                        {
                            IsSaveSuccess = appointmentBL.InsertRealCountForDoc(info.appointmentId, info.certificateNo,
                                                                                info.docId, info.appointmentDate,
                                                                                info.startTime, info.deptId,
                                                                                info.appointmentSource, timePointId, -1, 0);
                        }
                    }
                }
            }
            return IsSaveSuccess;
        }

        /// <summary>
        /// 获取挂号取消记录接口
        /// </summary>
        /// <param name="jgdm"></param>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="yydm"></param>
        /// <param name="xm"></param>
        /// <param name="sfz"></param>
        /// <param name="klx"></param>
        /// <param name="kh"></param>
        /// <param name="sbbh"></param>
        /// <param name="paramSched"></param>
        /// <returns></returns>
        public bool GetAppointmentOwer(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string xm, string sfz, string klx, string kh, string sbbh, string paramSched)
        {
            // Queries by xm, sfz, klx, kh and sbbh through GetAppointmentInfoNotOwer, then stores
            // each entry with the same steps as GetAppointment, so its result likewise comes from
            // the last booking insert that ran.
            bool IsSaveSuccess = false;
            WebServiceForSelriNex jmWeb = new WebServiceForSelriNex(null);
            //获取许可号
            string license = jmWeb.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            //预约
            AppointmentInfos appointmentInfos = jmWeb.GetAppointmentInfoNotOwer(license, jgdm, yydm, xm, sfz, klx, kh, sbbh, paramSched);
            //添加挂号记录
            AppointmentBL appointmentBL = new AppointmentBL(hisDataObj);
            if (appointmentInfos != null && appointmentInfos.count > 0)
            {
                foreach (AppointmentInfo info in appointmentInfos.infoList)
                {
                    string timePointId = appointmentBL.GetTimeDianIdByDeptId(info.deptId, info.startTime, info.endTime, info.appointmentDate);

                    if (timePointId != "")
                    {
                        if (appointmentBL.InsertPatInfoForUnHasCard(info.appointmentId, info.certificateNo,
                                                 info.appointerName, info.sex, "", "", "", "",
                                                 info.phone, info.tel))
                        {
                            IsSaveSuccess = appointmentBL.InsertRealCountForDoc(info.appointmentId, info.certificateNo,
                                                                                info.docId, info.appointmentDate,
                                                                                info.startTime, info.deptId,
                                                                                info.appointmentSource, timePointId, -1, 0);
                        }
                    }
                }
            }
            return IsSaveSuccess;
        }

        /// <summary>
        /// 获取挂号取消记录接口
        /// </summary>
        /// <param name="jgdm"></param>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="yydm"></param>
        /// <param name="bespsdt"></param>
        /// <param name="bespedt"></param>
        /// <param name="stat"></param>
        /// <param name="paramSched"></param>
        /// <returns></returns>
        public bool GetAppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched)
        {
            // Makes the same GetAppointmentInfoOwer call, with the same arguments, as
            // GetAppointment and stores the entries the same way, so its steps match
            // GetAppointment's.
            bool IsSaveSuccess = false;
            WebServiceForSelriNex jmWeb = new WebServiceForSelriNex(null);
            //获取许可号
            string license = jmWeb.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            //预约
            AppointmentInfos appointmentInfos = jmWeb.GetAppointmentInfoOwer(license, jgdm, yydm, bespsdt, bespedt, stat, paramSched);
            //添加挂号记录
            AppointmentBL appointmentBL = new AppointmentBL(hisDataObj);
            if (appointmentInfos != null && appointmentInfos.count > 0)
            {
                foreach (AppointmentInfo info in appointmentInfos.infoList)
                {
                    string timePointId = appointmentBL.GetTimeDianIdByDeptId(info.deptId, info.startTime, info.endTime, info.appointmentDate);

                    if (timePointId != "")
                    {
                        if (appointmentBL.InsertPatInfoForUnHasCard(info.appointmentId, info.certificateNo,
                                                 info.appointerName, info.sex, "", "", "", "",
                                                 info.phone, info.tel))
                        {
                            IsSaveSuccess = appointmentBL.InsertRealCountForDoc(info.appointmentId, info.certificateNo,
                                                                                info.docId, info.appointmentDate,
                                                                                info.startTime, info.deptId,
                                                                                info.appointmentSource, timePointId, -1, 0);
                        }
                    }
                }
            }

            // Returns false when the reply was empty or no entry reached InsertRealCountForDoc.
            return IsSaveSuccess;
        }

        #endregion
    }
}
