/*
 * Exposes the appointment-system entry points of the HIS. Each public method takes an XML or JSON
 * string, turns it into request objects or business-layer arguments, calls an OutWatchScheduleBL
 * or similar class, and returns an XML or JSON string whose success flag and message let the
 * caller tell the outcome without an exception. Most methods replace the inherited hisDataObj with
 * a fresh one carrying the database clock before any business call. Some methods instead reuse
 * whatever hisDataObj already holds, so results can depend on an earlier call. Several methods
 * write an entry log and an exit log through BankHisFactoryInterFace around the work.
 * SaveRegisterResourcePool and AddRegistrationLimits run their writes inside one ITransfer
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using ZYHISBLLComm;
using ZYHISModel;
using System.Data;
using ZYHISDAL;
using ZYUtilTools;
using ZYHISDAL.Out;
using ZYHISBLLAdmin.COMM;
using ZYHISDAL.DICT;
using ZYHISBLLMZSK;
using ZYHISModel.DICT;
using ZYHISBLLZYGL.Out;
using ZYHISBLLComm.Out;
using ZYHISBLLHSZ;
using ZYHISBLLComm.CardPayment;
using ZYHISBLLComm.DICT;
using Newtonsoft.Json;

namespace HISWebService.NewARSWebService
{
    /// <summary>
    /// NewARSWebService 的摘要说明
    /// </summary>
    public class NewARSWebService : AbstractBLL, INewARSWebService
    {
        /// <summary>
        /// Has an empty body, so calling it reads and changes nothing.
        /// </summary>
        public void DoWork()
        {

        }

        /// <summary>
        /// 读取xml节点值
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="rootName"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string value = "";
            // Builds an absolute XPath from the two names: "root" and "Operater" give
            // "/root/Operater". When no node matches, SelectSingleNode returns null and reading
            // InnerText throws NullReferenceException. Every caller therefore treats a missing
            // node as an exception, which lands in that caller's try/catch if it has one.
            value = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return value;
        }

        /// <summary>
        /// 新预约系统，无号源排班接口
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string SaveWatchScheduleInfo(string inValue)
        {
            // Filled by SaveWatchScheduleNew through its ref parameter, and extended with the
            // exception text if that call throws. It is echoed in errMsg even when isSuccess is 1.
            string message = "";
            bool isSuccess = false;
            //操作人员为-1
            string Operater = "-1";
            // Placeholder until the database clock is read during parsing; that single value is
            // then stamped as CreateTime on every schedule built below.
            DateTime nowTime = DateTime.UtcNow;
            //医生列表
            string UserSysIdsStr = "";
            // BeginDate and EndDate keep these local-clock defaults only on the error path, which
            // returns before they are used. On success they come from the XML and bound the save
            // together with dicDocDept.
            DateTime BeginDate = DateTime.Now;
            DateTime EndDate = DateTime.Now;

            // Maps each returned doctor's UserSysId to that doctor's DeptId. Dictionary.Add throws
            // on a repeated key, so a user listed twice fails the whole request as a parameter
            // error.
            Dictionary<string, string> dicDocDept = new Dictionary<string, string>();
            // Receives one entry per pair of WatchSchedule node and cycle id. A node whose CycleId
            // is "1,2" contributes two entries.
            List<OutWatchScheduleNew> watchscheds = new List<OutWatchScheduleNew>();

            StringBuilder strXml = new StringBuilder();
            // The XML declaration is appended before any branch, so both the parameter-error reply
            // and the normal reply start with it.
            strXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");

            // Everything in this block only parses and looks up data. Any exception here, from a
            // missing mandatory node to a bad number, returns isSuccess 0 at once and skips the
            // business save entirely.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(inValue);
                Operater = this.GetXmlNodeValue(xmlDoc, "root", "Operater").Trim();
                // Database time is read here, so all schedules of one call share one CreateTime no
                // matter how long parsing takes.
                nowTime = new HISDataObj(LocDataBaseInfo.GetDataBaseNow()).DateTimeNow;

                UserSysIdsStr = this.GetXmlNodeValue(xmlDoc, "root", "UserSysIdsStr").Trim();
                BeginDate = Convert.ToDateTime(this.GetXmlNodeValue(xmlDoc, "root", "BeginDate").Trim());
                EndDate = Convert.ToDateTime(this.GetXmlNodeValue(xmlDoc, "root", "EndDate").Trim());

                //获取医生科室信息
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                UserBL uBll = new UserBL(hisDataObj);
                List<SystemUser> docInfo = uBll.GetSystemUserByUserSysIdsStr(UserSysIdsStr);
                foreach (SystemUser uv in docInfo)
                {
                    dicDocDept.Add(uv.UserSysId, uv.DeptId);
                }

                //无号源排班实体
                SystemUserBL syUserbll = new SystemUserBL(hisDataObj);

                // An input with no WatchSchedule nodes yields an empty list, which is still passed
                // on with the date range and the doctor map.
                XmlNodeList xnlSched = xmlDoc.SelectNodes("/root/WatchSchedules/WatchSchedule");
                //排班结果遍历
                foreach (XmlNode xnSched in xnlSched)
                {
                    string CycleId = "";
                    // A node missing CycleId throws and fails the whole request. A present but
                    // empty CycleId skips that node silently.
                    CycleId = xnSched.SelectSingleNode("CycleId").InnerText.Trim();
                    //如果排班周期不为空
                    if (CycleId != "")
                    {
                        // Splitting "1,,2" gives an empty middle entry, and Convert.ToDecimal("")
                        // then throws FormatException, failing the whole request. Each split value
                        // gets its own schedule object, and all the other fields are re-read from
                        // the node on every pass.
                        string[] strs = CycleId.Split(',');
                        //循环排班周期列表
                        for (int j = 0; j < strs.Length; j++)
                        {
                            //排班对象
                            OutWatchScheduleNew workSched = new OutWatchScheduleNew();
                            //操作类型
                            workSched.OperateType = Convert.ToInt32(xnSched.SelectSingleNode("OperateType").InnerText);
                            //医生id
                            workSched.UserSysId = xnSched.SelectSingleNode("UserSysId").InnerText;
                            //科室id
                            workSched.DeptId = xnSched.SelectSingleNode("DeptId").InnerText;
                            //唯一键id为-1
                            workSched.WatchScheduleId = -1;
                            //挂号类别
                            workSched.RegisterClassId = Convert.ToInt32(xnSched.SelectSingleNode("RegisterClassId").InnerText);
                            //获取医生信息
                            SystemUser docInfo2 = syUserbll.GetSystemUserById(workSched.UserSysId);
                            //如果医生 没有科室，取医生科室id
                            if (workSched.DeptId == "-1")
                            {
                                // A DeptId of "-1" in the input falls back to the doctor's own
                                // department. This needs GetSystemUserById to return a user; a
                                // null docInfo2 throws here and becomes a parameter error.
                                workSched.DeptId = docInfo2.DeptId;
                            }
                            //如果挂号类别为空
                            if (workSched.RegisterClassId == -1)
                            {
                                //取职务挂号类别
                                PostTitleVsRegisterClassBL o24 = new PostTitleVsRegisterClassBL(hisDataObj);
                                try
                                {
                                    // A null doctor passes PostTitleId 0 to the lookup. Any
                                    // exception, including a null result from
                                    // GetPostTitleVsRegisterClass, is swallowed and leaves
                                    // RegisterClassId at -1, so the schedule is still saved with
                                    // that value.
                                    workSched.RegisterClassId = o24.GetPostTitleVsRegisterClass(docInfo2?.PostTitleId ?? 0).RegisterClassId;
                                }
                                catch (Exception er)
                                {
                                    workSched.RegisterClassId = -1;
                                }
                            }

                            try
                            {
                                // RoomId is optional. A missing node or a non-numeric value is
                                // ignored, and RoomId keeps whatever the new object already held.
                                workSched.RoomId = Convert.ToInt32(xnSched.SelectSingleNode("RoomId").InnerText);
                            }
                            catch (Exception er)
                            {
                            }
                            //挂号限额
                            workSched.RegistrationLimits = Convert.ToInt32(xnSched.SelectSingleNode("RegistrationLimits").InnerText);
                            //预约限额
                            workSched.AppointmentLimits = Convert.ToInt32(xnSched.SelectSingleNode("AppointmentLimits").InnerText);
                            // Pre-set to "" so that a missing optional node below leaves an empty
                            // string rather than the object's initial value.
                            workSched.AppointmentLimitsStr = "";
                            workSched.AppointmentLimitsStrForTimeDian = "";
                            try
                            {
                                //预约限额显示字符串
                                workSched.AppointmentLimitsStr = xnSched.SelectSingleNode("AppointmentLimitsStr").InnerText;
                            }
                            catch (Exception er)
                            {
                            }
                            try
                            {
                                //预约限额显示字符串
                                workSched.AppointmentLimitsStrForTimeDian = xnSched.SelectSingleNode("AppointmentLimitsStrForTimeDian").InnerText;
                            }
                            catch (Exception er)
                            {
                            }
                            //排班周期
                            workSched.CycleId = Convert.ToDecimal(strs[j]);
                            //工作时间
                            workSched.WorkDate = Convert.ToDateTime(xnSched.SelectSingleNode("WorkDate").InnerText);
                            //几号
                            workSched.DayOfWeek = ((int)(workSched.WorkDate.DayOfWeek)).ToString();
                            //医生医院id
                            workSched.HospitalId = docInfo2.HospitalId;
                            //操作时间
                            workSched.CreateTime = nowTime;
                            //一体机唯一id
                            try
                            {
                                // SchedulingCode becomes WatchScheduleUniqueId.
                                // ModifyWatchScheduleInfo and DropWatchScheduleInfo later locate a
                                // schedule by this same value.
                                workSched.WatchScheduleUniqueId = xnSched.SelectSingleNode("SchedulingCode").InnerText;
                            }
                            catch (Exception er)
                            {
                                workSched.WatchScheduleUniqueId = "";
                            }
                            //开始时间
                            try
                            {
                                // StartTime and EndTime below are kept as raw strings with no
                                // format check; a missing node stores "".
                                workSched.WatchScheduleBeginTime = xnSched.SelectSingleNode("StartTime").InnerText;
                            }
                            catch (Exception er)
                            {
                                workSched.WatchScheduleBeginTime = "";

                            }
                            //结束时间
                            try
                            {
                                workSched.WatchScheduleEndTime = xnSched.SelectSingleNode("EndTime").InnerText;
                            }
                            catch (Exception er)
                            {
                                workSched.WatchScheduleEndTime = "";

                            }

                            //分诊台自助挂号释放号源时间
                            try
                            {
                                // The three release-time nodes are optional and stored as raw
                                // strings, each defaulting to "" when absent.
                                workSched.HelpSelfReleaseTime = xnSched.SelectSingleNode("HelpSelfReleaseTime").InnerText;
                            }
                            catch
                            {
                                workSched.HelpSelfReleaseTime = "";
                            }
                            //窗口释放号源时间
                            try
                            {
                                workSched.WindowReleaseTime = xnSched.SelectSingleNode("WindowReleaseTime").InnerText;
                            }
                            catch
                            {
                                workSched.WindowReleaseTime = "";
                            }
                            //百灵自助终端释放号源时间
                            try
                            {
                                workSched.CybenixReleaseTime = xnSched.SelectSingleNode("CybenixReleaseTime").InnerText;
                            }
                            catch
                            {
                                workSched.CybenixReleaseTime = "";
                            }
                            //列表加个结果
                            watchscheds.Add(workSched);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                //参数处理异常
                strXml.Append("<root>");
                // The exception message is concatenated into the element text without escaping.
                // The reply has no other elements besides isSuccess and errMsg.
                strXml.Append("<isSuccess>0</isSuccess>");
                strXml.Append("<errMsg>参数处理有误" + er.Message + "</errMsg>");
                strXml.Append("</root>");
                return strXml.ToString();
            }

            //业务处理
            FaceOutWatchSchedule iBLL = new FaceOutWatchSchedule(hisDataObj);
            try
            {
                // An exception here does not escape. Its message is appended to whatever message
                // already holds, and isSuccess stays false, so the reply reports 0.
                isSuccess = iBLL.SaveWatchScheduleNew(dicDocDept, BeginDate, EndDate, watchscheds, ref message);
            }
            catch (Exception er)
            {
                message += er.Message;
            }


            //返回值处理
            strXml.Append("<root>");
            // The flag follows the boolean from SaveWatchScheduleNew alone; a non-empty message
            // does not by itself turn the reply into a failure.
            if (isSuccess)
            {
                strXml.Append("<isSuccess>1</isSuccess>");
            }
            else
            {
                strXml.Append("<isSuccess>0</isSuccess>");
            }
            strXml.Append("<errMsg>" + message + "</errMsg>");
            strXml.Append("</root>");
            return strXml.ToString();
        }


        /// <summary>
        /// 修改排班
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string ModifyWatchScheduleInfo(string inValue)
        {
            // The same instance writes both the entry log and the exit log for this call.
            BankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            NewARSCommResponse response = new NewARSCommResponse();

            string SchedulingCode = "";
            try
            {
                // Failure to write the entry log is recorded in ErrorLog and then ignored, so
                // logging problems never block the change.
                hisInterFace.AddBanServiceLog(inValue, "", "", "ModifyWatchScheduleInfo", "修改排班信息接口");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("ModifyWatchScheduleInfo", inValue, "写入修改排班信息接口入参失败！");
            }
            try
            {
                // Fresh database time for this call; OutWatchScheduleBL below uses it.
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                // A null or malformed JSON body makes deserialization throw or return null. The
                // next line then throws, and the reply is a failure with an empty SchedulingCode.
                ModifyWatchSchedulerRequest request = JsonConvert.DeserializeObject<ModifyWatchSchedulerRequest>(inValue);
                // Captured before any business step so that failure replies raised later still
                // echo the caller's code.
                SchedulingCode = request.SchedulingCode;
                OutWatchScheduleNew workSched = new OutWatchScheduleNew();

                // Only the fields below are filled. Cycle, hospital, release times and limit
                // strings stay at the new object's initial values, and
                // ModifyWatchScheduleByARSUniqueId receives it that way.
                workSched.UserSysId = request.DocId;
                workSched.DeptId = request.DeptId;


                // Each numeric field goes through Convert; a non-numeric value throws and becomes
                // a failure reply carrying the conversion message.
                workSched.RegisterClassId = Convert.ToInt32(request.RegisterClassId);
                workSched.RegistrationLimits = Convert.ToInt32(request.RegistrationLimits);
                workSched.AppointmentLimits = Convert.ToInt32(request.AppointmentLimits);
                workSched.RoomId = Convert.ToInt32(request.RoomId);
                workSched.WorkDate = Convert.ToDateTime(request.WorkDate);
                // The schedule to change is identified by the appointment system's SchedulingCode,
                // the value SaveWatchScheduleInfo stored from its SchedulingCode node.
                workSched.WatchScheduleUniqueId = request.SchedulingCode;
                workSched.WatchScheduleBeginTime = request.StartTime;
                workSched.WatchScheduleEndTime = request.EndTime;

                //走bll
                OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
                bool iresult = bll.ModifyWatchScheduleByARSUniqueId(workSched);
                // A false result is turned into an exception so that failures from the business
                // layer and from parsing share the same catch and reply shape.
                if (!iresult)
                {
                    throw new Exception("修改排班失败！");
                }
                response.IsSuccess = "1";
                response.ErrMsg = "";
                response.SchedulingCode = SchedulingCode;

            }
            catch (Exception er)
            {
                // The full exception goes to ErrorLog, while the reply carries only its Message.
                ErrorLog.AddErrorLog("ModifyWatchScheduleInfo", er, "");

                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.SchedulingCode = SchedulingCode;
            }
            finally
            {
                try
                {
                    // Runs on both paths, after the response has been filled, so the exit log
                    // always pairs the input with the final reply.
                    hisInterFace.AddBanServiceLog(inValue, JsonConvert.SerializeObject(response), "", "ModifyWatchScheduleInfo", "修改排班信息接口");
                }
                catch (Exception er)
                {
                    ErrorLog.AddErrorLog("ModifyWatchScheduleInfo", inValue + ":" + JsonConvert.SerializeObject(response), "写入修改排班信息接口入参失败！");

                }
            }
            // The reply is serialized again here, separately from the copy written to the log.
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// 删除排班
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string DropWatchScheduleInfo(string inValue)
        {
            // Same logging and reply pattern as ModifyWatchScheduleInfo; only SchedulingCode is
            // read from the request.
            BankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            NewARSCommResponse response = new NewARSCommResponse();

            string SchedulingCode = "";
            try
            {
                hisInterFace.AddBanServiceLog(inValue, "", "", "DropWatchScheduleInfo", "删除排班信息接口");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("DropWatchScheduleInfo", inValue, "写入删除排班信息接口入参失败！");
            }
            try
            {
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                DropWatchScheduleRequest request = JsonConvert.DeserializeObject<DropWatchScheduleRequest>(inValue);
                SchedulingCode = request.SchedulingCode;
                OutWatchScheduleNew workSched = new OutWatchScheduleNew();
                // Only the unique id is set; DropWatchScheduleByARSUniqueId receives an otherwise
                // blank schedule.
                workSched.WatchScheduleUniqueId = request.SchedulingCode;
                //走bll
                OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
                bool iresult = bll.DropWatchScheduleByARSUniqueId(workSched);
                // A false result from the delete becomes "删除排班失败！" through the catch below.
                if (!iresult)
                {
                    throw new Exception("删除排班失败！");
                }
                response.IsSuccess = "1";
                response.ErrMsg = "";
                response.SchedulingCode = SchedulingCode;

            }
            catch (Exception er)
            {
                // Failure details go to ErrorLog; the caller sees IsSuccess "0" and the exception
                // message.
                ErrorLog.AddErrorLog("DropWatchScheduleInfo", er, "");

                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.SchedulingCode = SchedulingCode;
            }
            finally
            {
                try
                {
                    hisInterFace.AddBanServiceLog(inValue, JsonConvert.SerializeObject(response), "", "DropWatchScheduleInfo", "删除排班信息接口");
                }
                catch (Exception er)
                {
                    ErrorLog.AddErrorLog("DropWatchScheduleInfo", inValue + ":" + JsonConvert.SerializeObject(response), "写入删除排班信息接口入参失败！");

                }
            }
            return JsonConvert.SerializeObject(response);
        }

        
        /// <summary>
        /// 查询患者信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string QueryHisPatientInfo(string inValue)
        {
            // Any failure below replaces this object with null, so the caller then gets the JSON
            // literal null instead of an error message.
            NewARSGetPatientResponse response = new NewARSGetPatientResponse();
            BankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            try
            {
                hisInterFace.AddBanServiceLog(inValue, "", "", "QueryHisPatientInfo", "新预约挂号获取患者信息入参");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("QueryHisPatientInfo", inValue, "写入新预约挂号获取患者信息入参失败!");
            }
            try
            {
                // Fresh hisDataObj; patComm reads it back through the HisDataObj property on the
                // next lines.
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                NewARSGetPatientRequest request = JsonConvert.DeserializeObject<NewARSGetPatientRequest>(inValue);

                //根据卡号，卡类型获取门诊患者
                FacePatComm patComm = new FacePatComm(this.HisDataObj);
                OutPatBL pbll = new OutPatBL(hisDataObj);

                // CardType must convert to an integer. The trailing 0 argument is passed as is. A
                // null card row is turned into an exception.
                OutCards outCard = pbll.GetOutCards(request.OutPatCode, Convert.ToInt32(request.CardType), 0);
                if (outCard == null)
                {
                    throw new Exception("获取患者卡数据失败！");
                }

                //查询
                OutPAT outpat = patComm.GetSingleOutPATById(outCard.OutPatId);
                if (outpat == null)
                {
                    throw new Exception("获取患者信息失败！");
                }

                // The card number and card type are echoed back exactly as received.
                response.OutPatCod = request.OutPatCode;
                response.CardType = request.CardType;
                response.OutPatName = outpat.PatName;
                response.SexName = outpat.SexName;
                // Birth date is formatted with a time part, for example midnight appears as
                // "00:00:00".
                response.BirthDate = outpat.Birthdate.ToString("yyyy-MM-dd HH:mm:ss");
                response.PatIdCard = outpat.PatIdcard;
                response.FlagCybeNix = outpat.IsCybeNix.ToString();
                response.Phone = outpat.Telphone;

            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("QueryHisPatientInfo", er, "");
                // Setting response to null makes JsonConvert.SerializeObject return "null" for
                // both the exit log and the reply. The reason appears only in ErrorLog.
                response = null;
            }
            finally
            {
                try
                {
                    hisInterFace.AddBanServiceLog(inValue, JsonConvert.SerializeObject(response), "", "QueryHisPatientInfo", "新预约挂号获取患者信息出参");
                }
                catch (Exception er)
                {
                    ErrorLog.AddErrorLog("QueryHisPatientInfo", inValue + ":" + JsonConvert.SerializeObject(response), "写入新预约挂号获取患者信息出参失败!");

                }
            }
            return JsonConvert.SerializeObject(response);
        }

       

        /// <summary>
        /// 下沉号源
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string SaveRegisterResourcePool(string inValue)
        {
            BankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            SaveRegisterResourcePoolResponse response = new SaveRegisterResourcePoolResponse();
            // Never assigned from the request in this method, so every reply from it carries an
            // empty SchedulingCode.
            string SchedulingCode = "";
            try
            {
                hisInterFace.AddBanServiceLog(inValue, "", "", "SaveRegisterResourcePool", "下沉号源入参");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("SaveRegisterResourcePool", inValue, "下沉号源入参写入失败");
            }
            // BeginTran sits outside the try, so an exception from it leaves the method with
            // neither a reply nor an exit log.
            ITransfer itransfer;
            itransfer = new Transfer();
            itransfer.BeginTran();
            try
            {
                // Deserialization runs inside the transaction, so bad JSON also reaches
                // RollbackTran.
                SaveRegisterResourcePoolRequest request = JsonConvert.DeserializeObject<SaveRegisterResourcePoolRequest>(inValue);
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                // The table's column names and types match the table built in
                // AddRegistrationLimits, and WriteInRegisterResourcePool is given rows in this
                // shape.
                DataTable dt = new DataTable();
                dt.Columns.Add("REGISTER_RESOURCE_POOL_ID", typeof(string)); //号源池ID
                dt.Columns.Add("WATCH_SCHEDULE_ID", typeof(string)); //排班ID
                dt.Columns.Add("TIME_DIAN", typeof(string)); //时间点
                dt.Columns.Add("POOL_STATUS", typeof(int)); //号源池状态
                dt.Columns.Add("PLAFORM_CODE", typeof(int)); //平台代号
                dt.Columns.Add("SERIAL_NUMBER", typeof(int)); //排队序号，ARS传过来的是真实病人序号 
                //走bll
                OutWatchScheduleBL bll = new OutWatchScheduleBL(itransfer,hisDataObj);

                // A null RegisterResourcePoolList throws and rolls back. An empty list writes an
                // empty table.
                foreach (RegisterResourcePoolListItem item in request.RegisterResourcePoolList)
                {
                    DataRow dr = dt.NewRow();
                    dr["REGISTER_RESOURCE_POOL_ID"] = item.RegisterResourcePoolId;
                    dr["WATCH_SCHEDULE_ID"] = item.SchedulingCode;
                    dr["TIME_DIAN"] = item.TimeDian;
                    // One item with a non-numeric PoolStatus, PlatformCode or SerialNumber fails
                    // the whole batch, and nothing from it is committed.
                    dr["POOL_STATUS"] = Convert.ToInt32(item.PoolStatus);
                    dr["PLAFORM_CODE"] = Convert.ToInt32(item.PlatformCode);
                    dr["SERIAL_NUMBER"] = Convert.ToInt32(item.SerialNumber);
                    dt.Rows.Add(dr);
                }
                // All rows are written in a single call, so the batch succeeds or fails as one
                // unit under the transaction.
                bool iresult = bll.WriteInRegisterResourcePool(dt);

                if (!iresult)
                {
                    throw new Exception("下沉号源失败！");
                }
                // The success fields are set only after the commit returns. If the commit throws,
                // the catch rolls back and reports failure.
                itransfer.TryCommitTran();
                response.IsSuccess = "1";
                response.ErrMsg = "";
                response.SchedulingCode = SchedulingCode;

            }
            catch (Exception er)
            {
                itransfer.RollbackTran();
                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.SchedulingCode = SchedulingCode;
            }
            finally
            {
                try
                {
                    hisInterFace.AddBanServiceLog(inValue, JsonConvert.SerializeObject(response), "", "SaveRegisterResourcePool", "下沉号源出参");
                }
                catch (Exception er)
                {
                    ErrorLog.AddErrorLog("SaveRegisterResourcePool", inValue + ":" + JsonConvert.SerializeObject(response), "下沉号源出参写入失败");

                }
            }
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// 修改号源
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string ModifyRegisterResourcePool(string inValue)
        {
            // Unlike SaveRegisterResourcePool, no transaction is used here, and SchedulingCode
            // stays empty on every reply.
            ModifyRegisterResourcePoolRespose response = new ModifyRegisterResourcePoolRespose();
            BankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            string SchedulingCode = "";
            try
            {
                hisInterFace.AddBanServiceLog(inValue, "", "", "ModifyRegisterResourcePool", "修改号源入参");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("ModifyRegisterResourcePool", inValue, "修改号源入参写入失败");
            }

            try
            {

                ModifyRegisterResourcePoolRequest request = JsonConvert.DeserializeObject<ModifyRegisterResourcePoolRequest>(inValue);
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                //走bll
                OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
                // Items are updated one by one with separate calls. When item three fails, items
                // one and two keep their changes and the reply still reports failure.
                foreach (RegisterResourcePoolItem item in request.RegisterResourcePoolList)
                {
                    // Only TimeDian, PoolStatus and PlatformCode are changed, keyed by
                    // RegisterResourcePoolId; SchedulingCode and SerialNumber in the items are not
                    // passed.
                    bool iresult = bll.ModifyRegisterResourcePoolInfo(item.RegisterResourcePoolId, item.TimeDian, Convert.ToInt32(item.PoolStatus), Convert.ToInt32(item.PlatformCode));
                    if (!iresult)
                    {
                        throw new Exception("修改号源失败！");
                    }
                }
                response.IsSuccess = "1";
                response.ErrMsg = "";
                response.SchedulingCode = SchedulingCode;
            }
            catch (Exception er)
            {
                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.SchedulingCode = SchedulingCode;
            }
            finally
            {
                try
                {
                    hisInterFace.AddBanServiceLog(inValue, JsonConvert.SerializeObject(response), "", "ModifyRegisterResourcePool", "修改号源出参");
                }
                catch (Exception er)
                {
                    ErrorLog.AddErrorLog("ModifyRegisterResourcePool", inValue + ":" + JsonConvert.SerializeObject(response), "修改号源出参写入失败");

                }
            }
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// 加号
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string AddRegistrationLimits(string inValue)
        {
            AddRegistrationLimitsResponse response = new AddRegistrationLimitsResponse();
            BankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            string SchedulingCode = "";
            try
            {
                hisInterFace.AddBanServiceLog(inValue, "", "", "AddRegistrationLimits", "加号源入参");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("AddRegistrationLimits", inValue, "加号源入参写入失败");
            }
            ITransfer itransfer;
            itransfer = new Transfer();
            itransfer.BeginTran();
            try
            {

                AddRegistrationLimitsRequest request = JsonConvert.DeserializeObject<AddRegistrationLimitsRequest>(inValue);
                // Read before the business calls so failure replies still echo it.
                SchedulingCode = request.SchedulingCode;
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                //(1)加号
                //走bll
                OutWatchScheduleBL bll = new OutWatchScheduleBL(itransfer, hisDataObj);
                // Raises the limit of the schedule named by SchedulingCode by SourceNumber, inside
                // the same transaction as the pool write below.
                bool iresult = bll.AddRegistrationLimitsInfo(request.SchedulingCode, Convert.ToInt32(request.SourceNumber));
                //(2)下沉号源
                if (iresult)
                {
                    // The pool list is optional. When it is null, the outcome depends only on the
                    // limit change.
                    if (request.RegisterResourcePoolList != null)
                    {
                        DataTable dt = new DataTable();
                        dt.Columns.Add("REGISTER_RESOURCE_POOL_ID", typeof(string)); //号源池ID
                        dt.Columns.Add("WATCH_SCHEDULE_ID", typeof(string)); //排班ID
                        dt.Columns.Add("TIME_DIAN", typeof(string)); //时间点
                        dt.Columns.Add("POOL_STATUS", typeof(int)); //号源池状态(废弃)
                        dt.Columns.Add("PLAFORM_CODE", typeof(int)); //平台代号
                        dt.Columns.Add("SERIAL_NUMBER", typeof(int)); //排队序号，ARS传过来的是编号，不是患者排队号
                        foreach (RegisterResourcePoolListItem item in request.RegisterResourcePoolList)
                        {
                            DataRow dr = dt.NewRow();
                            dr["REGISTER_RESOURCE_POOL_ID"] = item.RegisterResourcePoolId;
                            dr["WATCH_SCHEDULE_ID"] = item.SchedulingCode;
                            dr["TIME_DIAN"] = item.TimeDian;
                            dr["POOL_STATUS"] = Convert.ToInt32(item.PoolStatus);
                            dr["PLAFORM_CODE"] = Convert.ToInt32(item.PlatformCode);
                            dr["SERIAL_NUMBER"] = Convert.ToInt32(item.SerialNumber);
                            dt.Rows.Add(dr);
                        }
                        // Overwrites iresult, so the check below fails when either the limit
                        // change or the pool write returns false.
                        iresult = bll.WriteInRegisterResourcePool(dt);
                    }
                }

                // A single check covers both steps. Because both use itransfer, the rollback in
                // the catch undoes the limit change if the pool write fails.
                if (!iresult)
                {
                    throw new Exception("加号失败！");
                }
                itransfer.TryCommitTran();
                response.IsSuccess = "1";
                response.ErrMsg = "";
                response.SchedulingCode = SchedulingCode;
            }
            catch (Exception er)
            {
                itransfer.RollbackTran();
                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.SchedulingCode = SchedulingCode;
            }
            finally
            {
                try
                {
                    hisInterFace.AddBanServiceLog(inValue, JsonConvert.SerializeObject(response), "", "AddRegistrationLimits", "加号源出参");
                }
                catch (Exception er)
                {
                    ErrorLog.AddErrorLog("AddRegistrationLimits", inValue + ":" + JsonConvert.SerializeObject(response), "加号源出参写入失败");

                }
            }
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// 获取his卡类型
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetHisCardTypeInfo(string inValue)
        {
            GetHisCardTypeResponse response = new GetHisCardTypeResponse();
            BankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            try
            {
                hisInterFace.AddBanServiceLog(inValue, "", "", "GetHisCardTypeInfo", "获取his卡类型入参");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("GetHisCardTypeInfo", inValue, "获取his卡类型入参写入失败");

            }
            try
            {
                // The request is deserialized but none of its values are used.
                GetHisCardTypeRequest request = JsonConvert.DeserializeObject<GetHisCardTypeRequest>(inValue);

                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                OutCardsBLL bll = new OutCardsBLL(hisDataObj);
                // A null table throws and ends in the catch, like the zero-row case below.
                DataTable dt = bll.GetCardTypeByLength();
                List<CardTypeInfoItem> iteminfo = new List<CardTypeInfoItem>();
                // Zero rows count as a failure rather than an empty success.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        CardTypeInfoItem item = new CardTypeInfoItem();
                        item.CardTypeId = dr["CARD_TYPE_ID"].ToString();
                        item.CardLength = dr["CARD_LENGTH"].ToString();
                        item.CardTypeName = dr["CARD_TYPE_NAME"].ToString();
                        iteminfo.Add(item);
                    }
                }
                else
                {
                    throw new Exception("获取卡类型失败！");
                }

                response.CardTypeInfo = iteminfo;

            }
            catch (Exception)
            {
                // The reply has no flag or message, so the caller can tell failure only by a null
                // CardTypeInfo.
                response.CardTypeInfo = null;
            }
            finally
            {
                try
                {
                    hisInterFace.AddBanServiceLog(inValue, JsonConvert.SerializeObject(response), "", "GetHisCardTypeInfo", "获取his卡类型出参");
                }
                catch (Exception er)
                {
                    ErrorLog.AddErrorLog("GetHisCardTypeInfo", inValue + ":" + JsonConvert.SerializeObject(response), "获取his卡类型出参写入失败");
                }
            }
            return JsonConvert.SerializeObject(response);
        }


        /// <summary>
        /// 查询挂号信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetDocAllDayRegister(string inValue)
        {
            GetDocAllDayRegisterResponse response = new GetDocAllDayRegisterResponse();
            List<DocRegisterInfo> docregister = new List<DocRegisterInfo>();
            // No fresh hisDataObj is made here, so the business object works with whatever the
            // field holds from an earlier call. This method writes no log.
            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            try
            {
                GetDocAllRegisterRequest request = JsonConvert.DeserializeObject<GetDocAllRegisterRequest>(inValue);
                // StateDate and EndDate are passed through as received, with no parsing here.
                DataSet ds = bll.GetAllRegistration(request.HospitalId, request.HospitalName, request.PlatformCode, request.StateDate, request.EndDate);
                // Checking Tables.Count first means an empty data set is reported as "no records"
                // instead of throwing.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        DocRegisterInfo docinfo = new DocRegisterInfo();
                        docinfo.Hospitalid = dr["HOSPITAL_ID"].ToString();
                        docinfo.HospitalName = dr["HOSPITAL_NAME"].ToString();
                        // RegisterResourcePoolId is filled from the registration's TIME_PONIT
                        // column.
                        docinfo.RegisterResourcePoolId = dr["TIME_PONIT"].ToString();
                        // REGISTER_TIME is parsed and cut to its date part; a null or unparsable
                        // value throws and fails the whole reply.
                        docinfo.WorkDate = Convert.ToDateTime(dr["REGISTER_TIME"].ToString()).ToString("yyyy-MM-dd");
                        // Rows flagged IsAddTimeDian "1" take the time from REGISTER_TIME, so a
                        // value ending 09:30:00 gives "09:30:00". Other rows use the TIME_DIAN
                        // text as stored.
                        if (dr["IsAddTimeDian"].ToString() == "1")
                        {
                            docinfo.WorkTime = Convert.ToDateTime(dr["REGISTER_TIME"].ToString()).ToString("HH:mm:ss");
                        }
                        else
                        {
                            docinfo.WorkTime = dr["TIME_DIAN"].ToString();
                        }
                        docinfo.NewWorkTime = dr["CREATE_TIME"].ToString();
                        docinfo.DeptId = dr["DEPT_ID"].ToString();
                        docinfo.DeptCode = dr["DEPT_CODE"].ToString();
                        docinfo.DeptName = dr["DEPT_NAME"].ToString();
                        docinfo.DocId = dr["DOC_ID"].ToString();
                        docinfo.DocCode = dr["USER_CODE"].ToString();
                        docinfo.DocName = dr["UESR_NAME"].ToString();
                        docinfo.PatId = dr["OUT_PAT_ID"].ToString();
                        docinfo.PatuienName = dr["OUT_PAT_NAME"].ToString();
                        docinfo.Phone = dr["TELPHONE"].ToString();
                        docinfo.CardNo = dr["PAT_IDCARD"].ToString();
                        docinfo.SexId = dr["SEX"].ToString();
                        docinfo.SexName = dr["SEX_NAME"].ToString();
                        docinfo.RegisterId = dr["REGISTER_CLASS_ID"].ToString();
                        docinfo.RegisterCost = dr["AMOUNT"].ToString();
                        docinfo.CardCode = dr["OUT_PAT_CODE"].ToString();
                        docinfo.PlatformCode = dr["PLAFORM_CODE"].ToString();
                        docregister.Add(docinfo);
                    }
                    response.IsSuccess = "1";
                    response.ErrMsg = "";
                    response.Registration = docregister;
                }
                else
                {
                    // An empty result is reported as IsSuccess "0", unlike GetRegisterInfoByDocId,
                    // which reports an empty result as "1".
                    response.IsSuccess = "0";
                    response.ErrMsg = "没有查询到挂号记录";
                    response.Registration = null;
                }
            }
            catch (Exception er)
            {
                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.Registration = null;
            }

            return JsonConvert.SerializeObject(response);
        }


        /// <summary>
        /// 患者当天预约挂号记录查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetOutPatPreRegisterInfo(string inValue)
        {
            OutPatPreRegisterInfo response = new OutPatPreRegisterInfo();
            List<PreRegisterInfo> patregister = new List<PreRegisterInfo>();
            // Reuses the current hisDataObj without refreshing it; no log is written.
            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            try
            {
                GetOutPatPreRequest request = JsonConvert.DeserializeObject<GetOutPatPreRequest>(inValue);
                DataSet ds = new DataSet();
                //没有卡号，则传身份证
                if (request.OutPatCard != "")
                {
                    ds = bll.QueryOutPatPreRegisterInfo(request.OutPatCard);
                }
                else
                {
                    ds = bll.QueryOutPatPreRegisterInfo(request.PatIdCard);
                }

                // Tables[0] is read without checking Tables.Count, so a data set with no tables
                // throws and ends in the catch with that message.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        PreRegisterInfo preinfo = new PreRegisterInfo();
                        preinfo.PatIdCard = dr["IDNUMBER"].ToString();
                        preinfo.DocId = dr["DOC_ID"].ToString();
                        preinfo.DocName = dr["UESR_NAME"].ToString();
                        preinfo.DeptId = dr["DEPT_ID"].ToString();
                        preinfo.DeptName = dr["DEPT_NAME"].ToString();
                        preinfo.TimeDianId = dr["TIME_DIAN_ID"].ToString();
                        // The reported time comes from the REGISTER_TIME2 column as its raw text.
                        preinfo.RegisterTime = dr["REGISTER_TIME2"].ToString();
                        patregister.Add(preinfo);
                    }
                    response.IsSuccess = "1";
                    response.ErrMsg = "";
                    response.PreRegisterInfo = patregister;
                }
                else
                {
                    response.IsSuccess = "0";
                    response.ErrMsg = "患者当天没有挂号记录";
                    response.PreRegisterInfo = null;
                }

            }
            catch (Exception er)
            {
                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.PreRegisterInfo = null;
            }
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// 普通门诊，查询医生可用时间点
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetDocRegisterTiemDianIsCanUse(string inValue)
        {
            GetTimeDianIsCanUseResponse response = new GetTimeDianIsCanUseResponse();
            List<PointOfTimeInfo> timedian = new List<PointOfTimeInfo>();
            // Keeps an existing hisDataObj but refreshes its clock, so the defaults computed below
            // use current database time.
            if (this.hisDataObj == null)
            {
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            else
            {
                this.hisDataObj.DateTimeNow = LocDataBaseInfo.GetDataBaseNow();
            }
            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            try
            {
                GetTimeDianIsCanUseRequest request = JsonConvert.DeserializeObject<GetTimeDianIsCanUseRequest>(inValue);
               

                // Only an exact empty string gets the default; a null WorkDate is passed through
                // unchanged.
                if (request.WorkDate == "")
                {
                    request.WorkDate = this.hisDataObj.DateTimeNow.ToString("yyyy-MM-dd");
                }
                // The default start is the current database time plus the configured minutes, kept
                // as time of day. With now 08:10:00 and a setting of 30 it becomes "08:40:00", and
                // 23:50:00 plus 30 wraps to "00:20:00". A non-numeric setting makes int.Parse
                // throw, which becomes a failure reply.
                if (request.BeginTime == "")
                {
                    //兼容老数据指定最小时分秒
                    string MinValidityTime = ConfigMZSK.GetConfigValueForValue("RegisterSet", "AppointmentTimeDianValidityAddMin");
                    int AppointmentTimeDianValidityAddMin = int.Parse(MinValidityTime);
                    request.BeginTime = this.hisDataObj.DateTimeNow.AddMinutes(AppointmentTimeDianValidityAddMin).ToString("HH:mm:ss");
                }
              
                if (request.EndTime == "")
                {
                    request.EndTime = "23:59:59";
                    //返回可预约的最晚时间不能大于上午的下班时间
                    String MorningEndTime = ConfigMZSK.GetConfigValueForValue("NewARSInterfaceConfig", "MorningEndTime");
                    // Both sides are time-only strings, so Convert.ToDateTime puts them on the
                    // same date and the comparison is by time of day. With MorningEndTime
                    // "12:00:00" at 10:15 the end becomes "12:00:00", while at 14:00 it stays
                    // "23:59:59".
                    if (MorningEndTime != "" && DateTime.Compare(Convert.ToDateTime(MorningEndTime),Convert.ToDateTime(this.hisDataObj.DateTimeNow.ToString("HH:mm:ss"))) > 0)
                    {
                        request.EndTime = MorningEndTime;
                    }
                }

                // The query gets the times as strings; no check that BeginTime is earlier than
                // EndTime is made here.
                DataSet ds = bll.QueryDocRegisterTiemDianIsCanUse(request.WorkDate, request.DocId, request.BeginTime, request.EndTime);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        PointOfTimeInfo timeinfo = new PointOfTimeInfo();
                        timeinfo.DocName = dr["UESR_NAME"].ToString();
                        timeinfo.DocId = dr["USER_SYS_ID"].ToString();
                        timeinfo.DeptName = dr["DEPT_NAME"].ToString();
                        timeinfo.DeptId = dr["DEPT_ID"].ToString();
                        timeinfo.CycleId = dr["CYCLE_ID"].ToString();
                        timeinfo.RegisterLimits = dr["REGISTRATION_LIMITS"].ToString();
                        timeinfo.TimeDian = dr["TIME_DIAN"].ToString();
                        // TimeDianId carries REGISTER_RESOURCE_POOL_ID, and WatchUniqueId carries
                        // the schedule's unique id. ExecRegister reads nodes of these same names
                        // to lock a time point.
                        timeinfo.TimeDianId = dr["REGISTER_RESOURCE_POOL_ID"].ToString();
                        timeinfo.WatchUniqueId = dr["WATCH_SCHEDULE_UNIQUE_ID"].ToString();
                        timeinfo.SerialNumber = dr["SERIAL_NUMBER"].ToString();
                        timedian.Add(timeinfo);
                    }
                    response.IsSuccess = "1";
                    response.ErrMsg = "";
                    response.PointOfTimeInfo = timedian;
                }
                else
                {
                    response.IsSuccess = "0";
                    response.ErrMsg = "该医生没有可用时间点";
                    response.PointOfTimeInfo = null;
                }
            }
            catch (Exception er)
            {
                response.IsSuccess = "0";
                response.ErrMsg = er.Message;
                response.PointOfTimeInfo = null;
            }
            finally
            {
                try
                {
                    //增加入参出参写入数据库
                    IBankServiceLogDAL dal = ClassBuilder.GetInstance().Factory.GetDALInstance<IBankServiceLogDAL>();
                    dal.InsertBankServiceLog(inValue, JsonConvert.SerializeObject(response), "", "GetDocRegisterTiemDianIsCanUse", "获取医生可用时间点");
                }
                catch
                {
                }
            }
            return JsonConvert.SerializeObject(response);

        }

        /// <summary>
        /// 精确预约挂号查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetOutPatAccuracyRegisterInfo(string inValue)
        {

            GetOutPatRegisterInfoResponse response = new GetOutPatRegisterInfoResponse();
            // Same clock refresh as GetDocRegisterTiemDianIsCanUse, so PatAccountBL and the query
            // share the updated object.
            if (this.hisDataObj == null)
            {
                this.hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            else
            {
                this.hisDataObj.DateTimeNow = LocDataBaseInfo.GetDataBaseNow();
            }

            List<RegisterInfo> listreg = new List<RegisterInfo>();
            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            StringBuilder strXml = new StringBuilder();
            string outPatCode = "";
            string cardType = "";
            string hospitalId = "";
            string beginTime = "";
            string endTime = "";

            ZYHISBLLComm.CardPayment.PatAccountBL patAccountBLL = new ZYHISBLLComm.CardPayment.PatAccountBL(hisDataObj);

            // The root element is opened up front, and every exit below appends its own closing
            // tag.
            strXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");

            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml is outside any try, so malformed input throws out of the method instead of
            // producing an IsSuccess 0 reply.
            xmlDoc.LoadXml(inValue);
            try
            {
                // All five nodes are mandatory. Any missing one returns the parameter error, whose
                // ErrMsg holds er.ToString() with the stack trace.
                outPatCode = xmlDoc.SelectSingleNode("/root/outPatCode").InnerText;
                cardType = xmlDoc.SelectSingleNode("/root/cardType").InnerText;
                hospitalId = xmlDoc.SelectSingleNode("/root/hospitalId").InnerText;
                beginTime = xmlDoc.SelectSingleNode("/root/beginTime").InnerText;
                endTime = xmlDoc.SelectSingleNode("/root/endTime").InnerText;

            }
            catch (Exception er)
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                strXml.Append("<ErrMsg>获取参数错误" + er.ToString() + "</ErrMsg>");
                strXml.Append("<OutPat></OutPat>");
                strXml.Append("</root>");
                return strXml.ToString();
            }

            try
            {
                // Table 0 holds patient rows and table 1 registration rows; both are read below.
                DataSet ds = bll.QueryOutPatAccuracyRegisterInfo(outPatCode, cardType, hospitalId, beginTime, endTime);
                // Tables.Count is not checked, so a data set with no tables throws and is reported
                // through the catch.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    strXml.Append("<IsSuccess>1</IsSuccess>");
                    strXml.Append("<ErrMsg></ErrMsg>");
                    strXml.Append("<OutPat>");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        strXml.Append("<OutPatInfo>");
                        strXml.Append("<OutPatId>" + dr["OUT_PAT_ID"].ToString() + "</OutPatId>");
                        strXml.Append("<OutCardId>" + dr["OUT_CARD_ID"].ToString() + "</OutCardId>");
                        strXml.Append("<OutCardNo>" + dr["OUT_CARD_NO"].ToString() + "</OutCardNo>");
                        strXml.Append("<CardType>" + cardType + "</CardType>");
                        strXml.Append("<OutPatName>" + dr["OUT_PAT_NAME"].ToString() + "</OutPatName>");
                        strXml.Append("<SexId>" + dr["SEX"].ToString() + "</SexId>");
                        strXml.Append("<SexName>" + dr["SEX_NAME"].ToString() + "</SexName>");
                        strXml.Append("<Birthdate>" + dr["BIRTHDATE"].ToString() + "</Birthdate>");
                        strXml.Append("<ChargeClassId>" + dr["CHARGE_CLASS_ID"].ToString() + "</ChargeClassId>");
                        strXml.Append("<ChargeClassName>" + dr["CHARGE_CLASS_NAME"].ToString() + "</ChargeClassName>");
                        strXml.Append("<ProfessionId>" + dr["PROFESSION_ID"].ToString() + "</ProfessionId>");
                        strXml.Append("<ProfessionName>" + dr["PROFESSION_NAME"].ToString() + "</ProfessionName>");
                        strXml.Append("<AddressId>" + dr["ADDRESS_ID"].ToString() + "</AddressId>");
                        strXml.Append("<AddressName>" + dr["ADDRESS_NAME"].ToString() + "</AddressName>");
                        strXml.Append("<CompanyId>" + dr["COMPANY_ID"].ToString() + "</CompanyId>");
                        strXml.Append("<CompanyName>" + dr["COMPANY_NAME"].ToString() + "</CompanyName>");
                        strXml.Append("<Postcode>" + dr["POSTCODE"].ToString() + "</Postcode>");
                        strXml.Append("<Telphone>" + dr["TELPHONE"].ToString() + "</Telphone>");
                        strXml.Append("<HomeTel>" + dr["HOME_TEL"].ToString() + "</HomeTel>");
                        strXml.Append("<PatIdcard>" + dr["PAT_IDCARD"].ToString() + "</PatIdcard>");
                        strXml.Append("<CountryId>" + dr["COUNTRY_ID"].ToString() + "</CountryId>");
                        strXml.Append("<CountryName>" + dr["COUNTRY_NAME"].ToString() + "</CountryName>");
                        strXml.Append("<ProvinceId>" + dr["PROVINCE_ID"].ToString() + "</ProvinceId>");
                        strXml.Append("<ProvinceName>" + dr["PROVINCE_NAME"].ToString() + "</ProvinceName>");
                        strXml.Append("<CityId>" + dr["CITY_ID"].ToString() + "</CityId>");
                        strXml.Append("<CityName>" + dr["CITY_NAME"].ToString() + "</CityName>");
                        strXml.Append("<TownId>" + dr["TOWN_ID"].ToString() + "</TownId>");
                        strXml.Append("<TownName>" + dr["TOWN_NAME"].ToString() + "</TownName>");
                        strXml.Append("<NativePlaceId>" + dr["NATIVE_PLACE_ID"].ToString() + "</NativePlaceId>");
                        strXml.Append("<NativePlaceName>" + dr["NATIVE_PLACE_NAME"].ToString() + "</NativePlaceName>");
                        strXml.Append("<NationId>" + dr["NATION_ID"].ToString() + "</NationId>");
                        strXml.Append("<NationName>" + dr["NATION_NAME"].ToString() + "</NationName>");
                        strXml.Append("<PatAccountId>" + dr["PAT_ACCOUNT_ID"].ToString() + "</PatAccountId>");
                        strXml.Append("<Balance>" + dr["BALANCE"].ToString() + "</Balance>");
                        strXml.Append("<BalanceBack>" + dr["BALANCE_BACK"].ToString() + "</BalanceBack>");
                        strXml.Append("<CardStatus>" + dr["CARD_STATUS"].ToString() + "</CardStatus>");
                        strXml.Append("<FlagInValid>" + dr["FLAG_INVALID"].ToString() + "</FlagInValid>");
                        strXml.Append("<SignBankCardCode>" + dr["SIGN_BANK_CARD_CODE"].ToString() + "</SignBankCardCode>");
                        strXml.Append("<PatTypeId>" + dr["PAT_TYPE_ID"].ToString() + "</PatTypeId>");
                        strXml.Append("<CreditBlance>" + dr["CREDIT_LINE_REAL"].ToString() + "</CreditBlance>");
                        strXml.Append("<Marry>" + dr["MARRY"].ToString() + "</Marry>");
                        //传入医院时，增加返回虚拟账号信息
                        if (hospitalId != "")
                        {
                            decimal virtualBalance = patAccountBLL.GetVirtualPatBalanceAccountById(Convert.ToDecimal(dr["OUT_PAT_ID"]));
                            strXml.Append("<VirtualBalance>" + virtualBalance + "</VirtualBalance>");
                        }
                        strXml.Append("<DiscountTime>" + dr["DISCOUNT_TIME"].ToString() + "</DiscountTime>");

                        // Every row of table 1 is nested under every patient row. With two patient
                        // rows, each OutPatInfo repeats the full registration list.
                        foreach (DataRow dr1 in ds.Tables[1].Rows)
                        {
                            strXml.Append("<RegisterInfo>");
                            strXml.Append("<Register>");
                            strXml.Append("<RegisterId>" + dr1["REGISTER_ID"].ToString() + "</RegisterId>");
                            strXml.Append("<RegisterTime>" + dr1["REGISTER_TIME"].ToString() + "</RegisterTime>");
                            strXml.Append("<DeptId>" + dr1["DEPT_ID"].ToString() + "</DeptId>");
                            strXml.Append("<DocId>" + dr1["DOC_ID"].ToString() + "</DocId>");
                            strXml.Append("<RegisterClassId>" + dr1["REGISTER_CLASS_ID"].ToString() + "</RegisterClassId> ");
                            strXml.Append("<IsFirst>" + dr1["FLAG_FIRST"].ToString() + "</IsFirst>");
                            strXml.Append("<IsInvalid>" + dr1["FLAG_INVALID"].ToString() + "</IsInvalid>");
                            strXml.Append("<RegisterTypeId>" + dr1["REGISTER_TYPE_ID"].ToString() + "</RegisterTypeId>");
                            strXml.Append("<HospitalId>" + dr1["HOSPITAL_ID"].ToString() + "</HospitalId>");
                            strXml.Append("<RegisterStatus>" + dr1["REGISTER_STATUS"].ToString() + "</RegisterStatus>");
                            strXml.Append("<RegisterSource>" + dr1["REGISTER_SOURCE"].ToString() + "</RegisterSource>");
                            strXml.Append("<CreateTime>" + dr1["CREATE_TIME"].ToString() + "</CreateTime>");
                            strXml.Append("<IsClearCharge>" + dr1["FLAG_CLEAR_CHARGE"].ToString() + "</IsClearCharge>");
                            strXml.Append("<CycleId>" + dr1["CYCLE_ID"].ToString() + "</CycleId>");
                            strXml.Append("<TimePonit>" + dr1["TIME_PONIT"].ToString() + "</TimePonit>");
                            strXml.Append("<WatchScheduleUniqueId>" + dr1["WATCH_SCHEDULE_UNIQUE_ID"].ToString() + "</WatchScheduleUniqueId>");
                            strXml.Append("<IsPay>" + dr1["IsPay"].ToString() + "</IsPay>");
                            strXml.Append("<Amount>" + dr1["AMOUNT"].ToString() + "</Amount>");
                            // The shown queue number comes from SERIAL_NUMBER, the value the pool
                            // writes store from the appointment system.
                            strXml.Append("<OrderNoShow>" + dr1["SERIAL_NUMBER"].ToString() + "</OrderNoShow>");
                            strXml.Append("</Register>");
                            strXml.Append("</RegisterInfo>");
                        }
                        strXml.Append("</OutPatInfo>");
                    }
                    strXml.Append("</OutPat>");
                    strXml.Append("</root>");

                }
                else
                {
                    strXml.Append("<IsSuccess>0</IsSuccess>");
                    strXml.Append("<ErrMsg>" + "未查询到患者或挂号信息" + "</ErrMsg>");
                    strXml.Append("<OutPat></OutPat>");
                    strXml.Append("</root>");
                    return strXml.ToString();
                }
            }
            catch (Exception er)
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                // Here too the full er.ToString() text is placed unescaped in ErrMsg.
                strXml.Append("<ErrMsg>" + er.ToString() + "</ErrMsg>");
                strXml.Append("<OutPat></OutPat>");
                strXml.Append("</root>");
                return strXml.ToString();
            }
            return strXml.ToString();
        }


        /// <summary>
        /// 查询医生号源信息
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string GetRegisterInfoByDocId(string inValue)
        {
            GetRegisterInfoByDocIdResponse response = new GetRegisterInfoByDocIdResponse();

            List<RegisterInfoByDocId> listreginfo = new List<RegisterInfoByDocId>();
            // The business object is created with the value hisDataObj holds on entry, before the
            // next line replaces the field, so the two do not share an instance.
            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);

            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());

            // Only today's registrations by database date are counted.
            string visitdate = hisDataObj.DateTimeNow.ToString("yyyy-MM-dd");

            // The raw input is the doctor's USER_SYS_ID itself, not JSON. A null input is not
            // equal to "" and is passed to the query.
            if (inValue != "")
            {
                try
                {
                    DataSet ds = bll.QueryRegisterInfoByDocId(inValue, visitdate);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            RegisterInfoByDocId item = new RegisterInfoByDocId();
                            item.DocId = Convert.ToString(dr["DOC_ID"]);
                            item.AllRegisterNum = Convert.ToInt32(dr["ALL_RESISTER_NUM"]);
                            item.HaveRegisterNum = Convert.ToInt32(dr["HAVE_RESISTER_NUM"]);
                            // Remaining numbers are derived, not queried: 30 in total and 12 taken
                            // give 18. A negative result is possible if the query returns more
                            // taken than total.
                            item.LastRegisterNum = item.AllRegisterNum - item.HaveRegisterNum;
                            listreginfo.Add(item);
                        }
                        response.IsSuccess = "1";
                        response.ErrMsg = "";
                        response.RegisterInfoByDocId = listreginfo;
                    }
                    else
                    {
                        // An empty result still reports IsSuccess "1", so callers must check
                        // RegisterInfoByDocId for null.
                        response.IsSuccess = "1";
                        response.ErrMsg = "查询到的数据为空！";
                        response.RegisterInfoByDocId = null;
                    }
                }
                catch (Exception er)
                {
                    response.IsSuccess = "0";
                    response.ErrMsg = er.Message;
                    response.RegisterInfoByDocId = null;
                }

            }
            else
            {
                response.IsSuccess = "0";
                response.ErrMsg = "传入参数为空！";
                response.RegisterInfoByDocId = null;
            }
            //存数据库
            try
            {

                IBankServiceLogDAL dal = this.GetDALInstance<IBankServiceLogDAL>();
                // The log uses the UserSysId of the freshly created hisDataObj, and failures are
                // swallowed.
                dal.InsertBankServiceLog(inValue, JsonConvert.SerializeObject(response), hisDataObj.UserSysId, "GetRegisterInfoByDocId", "传入的医生USER_SYS_ID查询当天该医生的挂号情况");
            }
            catch
            {
            }
            return JsonConvert.SerializeObject(response);
        }

        /// <summary>
        /// 执行挂号
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string ExecRegister(string xml)
        {
            DataSet dsregClass = new DataSet();
            DataRow[] drsDept = null;
            DataSet dsuser = new DataSet();
            string regClass = "";
            string deptName = "";
            string deptAddress = "";

            string userName = "";
            string postTitle = "";

            // Stays "-1" if the XML fails before PayMode is read. ExchangeOutPay returns a blank
            // payment for any code it does not list.
            string RegPayMode = "-1";
            string RegBankTransSerNo = "";
            decimal RegRegisterFee = 0;
            // Filled only when a time-point row is found. Otherwise the reply's
            // RegisterSerialNumber is empty.
            string serNum = "";
            StringBuilder strXml = new StringBuilder();
            XmlDocument xmlDoc = new XmlDocument();

            // One entity carries the request through the registration call and the class,
            // department and doctor lookups below.
            WebServiceXmlFormEntity entity = new WebServiceXmlFormEntity();

            IBankHisFactoryInterFace hisInterFace = new BankHisFactoryInterFace();
            try
            {
                xmlDoc.LoadXml(xml);

                // Appended inside the try. The catch clears the builder and re-opens root, so the
                // reply never holds two root elements.
                strXml.Append("<root>");
                entity.UserSysId = xmlDoc.SelectSingleNode("/root/UserSysId").InnerText;
                entity.outPatId = Convert.ToDecimal(xmlDoc.SelectSingleNode("/root/OutPatId").InnerText);

                entity.Regmodel.RegisterInfo.DeptId = xmlDoc.SelectSingleNode("/root/DeptID").InnerText;
                entity.Regmodel.RegisterInfo.DocId = xmlDoc.SelectSingleNode("/root/DoctID").InnerText;
                entity.Regmodel.RegisterInfo.RegisterClassId = Convert.ToInt32(xmlDoc.SelectSingleNode("/root/RegisterClassId").InnerText);
                // Fixed values for every registration from this entry point; the operator is the
                // caller's UserSysId.
                entity.Regmodel.RegisterInfo.EmrCharge = -1;
                entity.Regmodel.RegisterInfo.OperatorId = entity.UserSysId;
                entity.Regmodel.RegisterInfo.OutEmrCode = "";
                entity.Regmodel.RegisterInfo.IsFirst = false;
                entity.Regmodel.RegisterInfo.RegisterTypeId = -1;
                entity.Regmodel.RegisterInfo.OutPatId = entity.outPatId;
                entity.Regmodel.RegisterInfo.RegisterStatus = 0;
                entity.Regmodel.RegisterInfo.RegisterSource = 1;
                // Uses the server's local clock rather than the database clock, and the time part
                // may be replaced by the time point below.
                entity.Regmodel.RegisterInfo.RegisterTime = DateTime.Now;

                RegPayMode = xmlDoc.SelectSingleNode("/root/PayMode").InnerText;
                RegRegisterFee = Convert.ToDecimal(xmlDoc.SelectSingleNode("/root/RegisterFee").InnerText);
                RegBankTransSerNo = xmlDoc.SelectSingleNode("/root/BankTranSerNo").InnerText;

                // Exactly one payment is added, built from the pay-mode code, bank serial number
                // and fee.
                entity.Regmodel.PayList.Add(this.ExchangeOutPay(RegPayMode, RegBankTransSerNo, RegRegisterFee));
                //对于时间点模式的医院——支付成功，需要锁号源池等处理
                entity.Regmodel.RegisterInfo.WatchScheduleUniqueId = xmlDoc.SelectSingleNode("/root/WatchUniqueId").InnerText;
                entity.Regmodel.RegisterInfo.TimePonit = xmlDoc.SelectSingleNode("/root/TimeDianId").InnerText;

                entity.Regmodel.RegisterInfo.FlagAppointment = xmlDoc.SelectSingleNode("/root/FlagAppointment").InnerText;

                // The time-point check runs only when both ids are non-empty. Otherwise
                // registration proceeds with no pool lookup and no serial number.
                if (entity.Regmodel.RegisterInfo.WatchScheduleUniqueId != "" && entity.Regmodel.RegisterInfo.TimePonit != "")
                {
                    IRegisterDAL dal = this.GetDALInstance<IRegisterDAL>();
                    DataSet dsResult = dal.GetTimeDianByTimeIdANDWatchId(entity.Regmodel.RegisterInfo.TimePonit, entity.Regmodel.RegisterInfo.WatchScheduleUniqueId);
                    if (dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                    {
                        // A pool row whose status is not "40" blocks the registration when
                        // FlagAppointment is "0". With any other flag value the row is used as it
                        // is.
                        if (dsResult.Tables[0].Rows[0]["POOL_STATUS"].ToString() != "40" && entity.Regmodel.RegisterInfo.FlagAppointment == "0")
                        {
                            throw new Exception("当前时间点已使用，请重新选择");
                        }
                        serNum = dsResult.Tables[0].Rows[0]["SERIAL_NUMBER"].ToString();
                        // Today's date from RegisterTime is joined with the pool's TIME_DIAN, so
                        // "09:30:00" yields today at 09:30:00. An unparsable TIME_DIAN throws into
                        // the catch.
                        entity.Regmodel.RegisterInfo.RegisterTime = Convert.ToDateTime(entity.Regmodel.RegisterInfo.RegisterTime.ToString("yyyy-MM-dd") + " " + dsResult.Tables[0].Rows[0]["TIME_DIAN"].ToString());
                    }
                }

                //调用函数判断是否可挂时间点医院
                IRegisterBuilderBL bll = new RegisterBuilderBL(this.hisDataObj);
                string message = "";
                // Only the exact string "true" lets registration continue. Any other value sends
                // the filled message back as Msg with Status 0.
                string sRegPoint = bll.RegistrationJurisdictionSP(entity.Regmodel.RegisterInfo.OutPatId, entity.Regmodel.RegisterInfo.DocId, entity.Regmodel.RegisterInfo.RegisterClassId, entity.Regmodel.RegisterInfo.DeptId, entity.UserSysId, ref message);

                if (sRegPoint == "true")
                {
                    // Only result "1" counts as success. Any other result returns errMessage with
                    // Status 0, and the lookups after it are skipped.
                    BankHisOutParam bankout = hisInterFace.ExecRegister(entity);
                    if (bankout.result == "1")
                    {
                        dsregClass = hisInterFace.GetRegisterClass(entity);
                        if (dsregClass != null)
                        {

                            // The class id is an int, so the filter is unquoted; a missing class
                            // leaves RegisterClassName empty.
                            DataRow[] drs = dsregClass.Tables[0].Select("REGISTER_CLASS_ID=" + entity.Regmodel.RegisterInfo.RegisterClassId.ToString());
                            if (drs.Length > 0)
                            {
                                regClass = drs[0]["REGISTER_CLASS_NAME"].ToString();
                            }
                        }
                        drsDept = hisInterFace.GetRegiseterDept(entity);
                        if (drsDept != null && drsDept.Length > 0)
                        {

                            foreach (DataRow drr in drsDept)
                            {
                                // When several department rows match, the last one wins for name
                                // and address.
                                if (drr["DEPT_ID"].ToString() == entity.Regmodel.RegisterInfo.DeptId)
                                {
                                    deptName = drr["DEPT_NAME"].ToString();
                                    deptAddress = drr["DEPT_ADDRESS"].ToString();
                                }
                            }
                        }
                        dsuser = hisInterFace.GetRegDoc(entity);
                        if (dsuser != null)
                        {

                            // The doctor id is a string and is wrapped in quotes for
                            // DataTable.Select.
                            DataRow[] drs = dsuser.Tables[0].Select("USER_SYS_ID='" + entity.Regmodel.RegisterInfo.DocId + "'");
                            if (drs.Length > 0)
                            {
                                userName = drs[0]["UESR_NAME"].ToString();
                                postTitle = drs[0]["POST_TITLE_NAME"].ToString();
                            }
                        }

                        OutPatBL bll2 = new OutPatBL(hisDataObj);
                        // An exception from here on replaces the whole reply with Status 0, even
                        // though the registration call above has already returned "1".
                        OutPAT pat = bll2.GetOutPat(entity.outPatId, 0);

                        strXml.Append("<Status>1</Status>");
                        strXml.Append("<Msg>挂号成功</Msg>");
                        strXml.Append("<OutPatCode>" + pat.OutPatCode + "</OutPatCode>");
                        strXml.Append("<OutPatName>" + pat.PatName + "</OutPatName>");
                        strXml.Append("<RegisterSerialNumber>" + serNum + "</RegisterSerialNumber>");
                        strXml.Append("<RegisterDate>" + entity.Regmodel.RegisterInfo.RegisterTime.ToString("yyyy-MM-dd") + "</RegisterDate>");
                        strXml.Append("<RegisterTime>" + entity.Regmodel.RegisterInfo.RegisterTime.ToString("HH:mm:ss") + "</RegisterTime>");
                        strXml.Append("<DeptName>" + deptName + "</DeptName>");
                        strXml.Append("<DocName>" + userName + "</DocName>");
                        strXml.Append("<RegisterClassName>" + regClass + "</RegisterClassName>");
                        strXml.Append("<DeptAddress>" + deptAddress + "</DeptAddress>");
                        strXml.Append("<RegisterFee>" + RegRegisterFee.ToString() + "</RegisterFee>");
                        strXml.Append("<RegisterId>" + entity.Regmodel.RegisterInfo.RegisterId.ToString() + "</RegisterId>");
                        //现金交易生成交易结算表
                        if (RegPayMode == "1")
                        {
                            hisInterFace.AddBanSettleRecord(entity.outPatId, RegBankTransSerNo, 
                                RegRegisterFee, "", 
                                entity.Regmodel.RegisterInfo.RegisterTime.ToString("yyyy-MM-dd HH:mm:ss")
                                , "", "ExecRegister", "5", "-1", 2, "");
                        }
                    }
                    else
                    {
                        strXml.Append("<Status>0</Status>");
                        strXml.Append("<Msg>" + bankout.errMessage + "</Msg>");
                    }
                }
                else
                {
                    strXml.Append("<Status>0</Status>");
                    strXml.Append("<Msg>" + message + "</Msg>");


                }
            }
            catch (Exception er)
            {
                strXml.Clear();
                strXml.Append("<root>");
                strXml.Append("<Status>0</Status>");
                strXml.Append("<Msg>" + er.Message + "</Msg>");
            }

            // Closes root on every path, including the catch, which reopened it after clearing.
            strXml.Append("</root>");
            try
            {
                // The log stores the exact reply string, tagged with the caller's UserSysId when
                // it was parsed before any failure.
                hisInterFace.AddBanServiceLog(xml, strXml.ToString(), entity.UserSysId, "NewARSWebService.ExecRegister", "执行挂号");
            }
            catch (Exception er)
            {
                ErrorLog.AddErrorLog("ExecRegister", xml + ":" + strXml.ToString(), "写入执行挂号出参失败！");
            }
            return strXml.ToString();

        }

        /// <summary>
        /// 转化为382格式
        /// </summary>
        /// <param name="payMode"></param>
        /// <param name="cardNo"></param>
        /// <param name="chargeFee"></param>
        /// <returns></returns>
        public OutPayment ExchangeOutPay(string payMode, string cardNo, decimal chargeFee)
        {
            // The dictionary DAL is fetched on every call, even when the pay mode matches no case.
            IDictListDAL dictDal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            // Each listed code maps to one usage type, which is also the value passed to
            // SelectAllPaytype: "0" gives 1, "1" gives 3, "9" gives 11 and "10" gives 10. Each
            // mapped payment books the full fee as InAmount with OutAmount 0 and invoice printing
            // on.
            switch (payMode)
            {
                case "0":

                    return new OutPayment()
                    {
                        PayType = dictDal.SelectAllPaytype(1),
                        UsageType = 1,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0m
                    };

                case "1":

                    return new OutPayment()
                    {
                        PayType = dictDal.SelectAllPaytype(3),
                        UsageType = 3,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0m
                    };

                case "9":

                    return new OutPayment()
                    {
                        PayType = dictDal.SelectAllPaytype(11),
                        UsageType = 11,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0m

                    };

                case "10":

                    return new OutPayment()
                    {
                        PayType = dictDal.SelectAllPaytype(10),
                        UsageType = 10,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0m
                    };
            }
            // Any unlisted code, such as the default "-1", returns an OutPayment with none of
            // these fields set.
            return new OutPayment();
        }

        public string QueryCardType()
        {

            CardtypeInfoResonse entity = new CardtypeInfoResonse();
            List<CardtypeInfo> listcard = new List<CardtypeInfo>();
            // Uses hisDataObj as it stands; no fresh instance is created here.
            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            DataSet ds = null;
            try
            {
                ds = bll.QueryAllCardTypeInfo();
            }
            catch (Exception er)
            {
                entity.Issuccess = "0";
                // Query failures return er.ToString(), including the stack trace, in Message.
                entity.Message = er.ToString();
                return JsonConvert.SerializeObject(entity);
            }

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    CardtypeInfo cardinfo = new CardtypeInfo();
                    cardinfo.Cardtypeid = dr["CARD_TYPE_ID"].ToString();
                    cardinfo.Cardtypename = dr["CARD_TYPE_NAME"].ToString();
                    cardinfo.Cardlength = dr["CARD_LENGTH"].ToString();
                    cardinfo.Memo = dr["MEMO"].ToString();
                    cardinfo.Flaginvalid = dr["FLAG_INVALID"].ToString();
                    cardinfo.Enablevirtual = dr["ENABLE_VIRTUAL"].ToString();
                    listcard.Add(cardinfo);

                }
                entity.Issuccess = "1";
                entity.Message = "";
                entity.cardtypeinfo = listcard;
            }
            else
            {
                entity.Issuccess = "0";
                entity.Message = "没有查询到卡类型信息";
                // Unlike most methods here, the empty case returns an empty list instead of null.
                entity.cardtypeinfo = listcard;
            }

            return JsonConvert.SerializeObject(entity);
        }

        public string QueryRegisterClassInfo(string invalue)
        {
            RegisterClassResponse entity = new RegisterClassResponse();
            StringBuilder strXml = new StringBuilder();
            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            strXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            DataSet ds = null;
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml and the HospitalID read below are outside any try, so bad XML or a missing
            // HospitalID node throws out of the method.
            xmlDoc.LoadXml(invalue);
            string hospitalId = "";
            // An empty HospitalID leaves hospitalId as "", which is passed to the query unchanged.
            if (!string.IsNullOrEmpty(this.GetXmlNodeValue(xmlDoc, "root", "HospitalID")))
            {
                hospitalId = this.GetXmlNodeValue(xmlDoc, "root", "HospitalID");
            }
            // Table 0 supplies hospital rows and table 1 register-class rows. Neither table is
            // checked, and the reply has no IsSuccess element.
            ds = bll.QueryAllRegisterClassInfo(hospitalId);

            // Writes the cross product: every hospital row is paired with every class row, so two
            // hospitals and three classes give six Register elements.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                foreach (DataRow dr2 in ds.Tables[1].Rows)
                {
                    strXml.Append("<Register>");
                    strXml.Append("<RegisterTypeID>" + dr2["REGISTER_CLASS_ID"].ToString() + "</RegisterTypeID>");
                    strXml.Append("<RegisterTypeName>" + dr2["REGISTER_CLASS_NAME"].ToString() + "</RegisterTypeName>");
                    strXml.Append("<CostFirst>" + dr2["PRICE_FIRST"].ToString() + "</CostFirst>");
                    strXml.Append("<CostSecond>" + dr2["PRICE_SECOND"].ToString() + "</CostSecond>");

                    strXml.Append("<HospitalID>" + dr["HOSPITAL_ID"].ToString() + "</HospitalID>");
                    strXml.Append("<HospitalMark>" + dr["INPUT_CODE"].ToString() + "</HospitalMark>");
                    strXml.Append("<OrderNumber>" + dr2["ORDER_NO"].ToString() + "</OrderNumber>");
                    strXml.Append("</Register>");
                }
            }
            strXml.Append("</root>");
            return strXml.ToString();
        }

        public string QueryWatchScheduleDocInfo(string Invalue)
        {
            StringBuilder strXml = new StringBuilder();
            //传过来的参数
            string HospitalId = "";
            string DeptClassID = "";
            string DeptID = "";

            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            DataSet ds = null;

            strXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            XmlDocument xmlDoc = new XmlDocument();
            // LoadXml is outside the try, so malformed input throws instead of producing an error
            // reply.
            xmlDoc.LoadXml(Invalue);
            try
            {
                // All three nodes are mandatory; a missing one returns the parameter-error reply
                // with an empty DocInfo.
                HospitalId = xmlDoc.SelectSingleNode("/root/HospitalID").InnerText;
                DeptClassID = xmlDoc.SelectSingleNode("/root/DeptClassID").InnerText;
                DeptID = xmlDoc.SelectSingleNode("/root/DeptID").InnerText;
            }
            catch (Exception er)
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                strXml.Append("<ErrMsg>获取参数错误" + er.ToString() + "</ErrMsg>");
                strXml.Append("<DocInfo></DocInfo>");
                strXml.Append("</root>");
                return strXml.ToString();
            }

            try
            {
                ds = bll.QueryMZDocInfo(HospitalId, DeptClassID, DeptID);
            }
            catch (Exception er)
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                strXml.Append("<ErrMsg>" + er.ToString() + "</ErrMsg>");
                strXml.Append("<DocInfo></DocInfo>");
                strXml.Append("</root>");
                return strXml.ToString();
            }


            // Tables.Count is not checked here, unlike the registration queries above.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                strXml.Append("<IsSuccess>1</IsSuccess>");
                strXml.Append("<ErrMsg></ErrMsg>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    strXml.Append("<DocInfo>");
                    strXml.Append("<hospitalId>" + dr["HOSPITAL_ID"]?.ToString() + "</hospitalId>");
                    strXml.Append("<docId>" + dr["USER_SYS_ID"]?.ToString() + "</docId>");
                    strXml.Append("<docName>" + dr["UESR_NAME"]?.ToString() + "</docName>"); ;
                    strXml.Append("<docCode>" + dr["USER_CODE"]?.ToString() + "</docCode>");
                    strXml.Append("<deptId>" + dr["DEPT_ID"]?.ToString() + "</deptId>");
                    strXml.Append("<deptCode>" + dr["DEPT_CODE"]?.ToString() + "</deptCode>");
                    strXml.Append("<inputCode>" + dr["INPUT_CODE"]?.ToString() + "</inputCode>");
                    strXml.Append("<fullCode>" + dr["FULL_CODE"]?.ToString() + "</fullCode>");
                    strXml.Append("<introduction>" + dr["USER_INTRODUCTION"]?.ToString() + "</introduction>");
                    // description and status are always emitted empty; no column feeds them.
                    strXml.Append("<description></description>");
                    strXml.Append("<phone>" + dr["TELPHONE"]?.ToString() + "</phone>");
                    strXml.Append("<status></status>");
                    strXml.Append("<docBelong>" + dr["ROLE_NAME"]?.ToString() + "</docBelong>");
                    strXml.Append("<docTitle>" + dr["POST_TITLE_NAME"]?.ToString() + "</docTitle>");
                    strXml.Append("</DocInfo>");
                }
                strXml.Append("</root>");
            }
            else
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                strXml.Append("<ErrMsg>" + "未查询到医生信息" + "</ErrMsg>");
                strXml.Append("<DocInfo></DocInfo>");
                strXml.Append("</root>");
                return strXml.ToString();
            }
            return strXml.ToString();
        }


        public string QueryAllDeptInfo(string Invalue)
        {
            StringBuilder strXml = new StringBuilder();
            //传过来的参数
            string hospitalId = "";
            string deptClassIds = "";
            string inputCode = "";

            OutWatchScheduleBL bll = new OutWatchScheduleBL(hisDataObj);
            DataSet ds = null;

            strXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            XmlDocument xmlDoc = new XmlDocument();
            // As in the doctor query, malformed XML throws out of the method before the try.
            xmlDoc.LoadXml(Invalue);
            try
            {
                hospitalId = xmlDoc.SelectSingleNode("/root/hospitalId").InnerText;
                deptClassIds = xmlDoc.SelectSingleNode("/root/deptClassIds").InnerText;
                inputCode = xmlDoc.SelectSingleNode("/root/inputCode").InnerText;
            }
            catch (Exception er)
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                strXml.Append("<ErrMsg>获取参数错误" + er.ToString() + "</ErrMsg>");
                // Error and empty replies still include an empty Dept/DeptInfo pair, so the reply
                // keeps the same element layout as a success.
                strXml.Append("<Dept><DeptInfo></DeptInfo></Dept>");
                strXml.Append("</root>");
                return strXml.ToString();
            }

            try
            {
                ds = bll.QueryDeptInfo(hospitalId, deptClassIds, inputCode);
            }
            catch (Exception er)
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                strXml.Append("<ErrMsg>" + er.ToString() + "</ErrMsg>");
                strXml.Append("<Dept><DeptInfo></DeptInfo></Dept>");
                strXml.Append("</root>");
                return strXml.ToString();
            }


            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                strXml.Append("<IsSuccess>1</IsSuccess>");
                strXml.Append("<ErrMsg></ErrMsg>");
                strXml.Append("<Dept>");
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    strXml.Append("<DeptInfo>");
                    strXml.Append("<hospitalId>" + dr["HOSPITAL_ID"]?.ToString() + "</hospitalId>");
                    strXml.Append("<deptId>" + dr["DEPT_ID"]?.ToString() + "</deptId>");
                    strXml.Append("<deptCode>" + dr["DEPT_CODE"]?.ToString() + "</deptCode>");
                    strXml.Append("<deptName>" + dr["DEPT_NAME"]?.ToString() + "</deptName>");
                    strXml.Append("<inputCode>" + dr["INPUT_CODE"]?.ToString() + "</inputCode>");
                    strXml.Append("<fullCode>" + dr["FULL_CODE"]?.ToString() + "</fullCode>");
                    strXml.Append("<deptAnother>" + dr["DEPT_ALIAS"]?.ToString() + "</deptAnother>");
                    strXml.Append("<deptDescription>" + dr["DEPT_MEMO"]?.ToString() + "</deptDescription>");
                    strXml.Append("<phone>" + dr["DEPT_TELEPHONE"]?.ToString() + "</phone>"); ;
                    strXml.Append("<status>" + dr["FLAG_INVALID"]?.ToString() + "</status>");
                    // deptBelong carries the raw DEPT_CLASS_ID, the same kind of id the
                    // deptClassIds input filters on.
                    strXml.Append("<deptBelong>" + dr["DEPT_CLASS_ID"]?.ToString() + "</deptBelong>");
                    strXml.Append("</DeptInfo>");
                }
                strXml.Append("</Dept>");
                strXml.Append("</root>");

            }
            else
            {
                strXml.Append("<IsSuccess>0</IsSuccess>");
                strXml.Append("<ErrMsg>" + "未查询到科室信息" + "</ErrMsg>");
                strXml.Append("<Dept><DeptInfo></DeptInfo></Dept>");
                strXml.Append("</root>");
                return strXml.ToString();
            }
            return strXml.ToString();
        }

    }


}
