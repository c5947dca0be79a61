/*
 * Answers XML requests for the current time, hospital details, departments, doctors and doctor
 * schedules, building each XML reply by appending strings rather than through an XML writer. Each
 * public method loads the request, opens its reply with GetReXml and then appends the body. A
 * failure anywhere is thrown as an exception whose message holds a code and text joined by an
 * underscore. The shared catch pattern turns that into an error reply with a fixed transaction
 * code per method. The department, doctor and schedule queries read the same configuration flag to
 * decide whether schedule-based lookups are allowed.
 */
using System;
using System.Data;
using System.Xml;
using System.Text;
using System.Security;
using System.ServiceModel;
using ZYUtilTools;
using ZYHISBLLComm;
using ZYHISBLLMZJH;
using ZYHISBLLZYGL;
using ZYHISModel;
using ZYHISBLLAdmin.COMM;

/// <summary>
/// SelderaYYService 的摘要说明
/// </summary>
namespace HISWebService.BankHos
{
    /// <summary>
    /// The hisDataObj handed to every business object below is not declared in this class, so it
    /// comes from the base class AbstractBLL.
    /// </summary>
    public class SelderaYYService:AbstractBLL,ISelderaYYService
    {
        /// <summary>
        /// The body is empty, so calling this has no effect.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// 获取当前系统时间
        /// </summary>
        /// <param name="inValue">输入XML参数</param>
        /// <returns></returns>
        public string GetTime(string inValue)
        {
            XmlDocument xmlIn = new XmlDocument();
            StringBuilder sbrtn = new StringBuilder();
            try
            {
                //解析输入参数
                try
                {
                    // LoadXml throws on malformed XML. A missing TransactionCode element makes
                    // SelectSingleNode return null, so reading InnerText throws. The catch below
                    // maps both cases to code -20000.
                    xmlIn.LoadXml(inValue);
                    // The header echoes the caller's TransactionCode and leaves Resp open, so the
                    // steps below must close it.
                    sbrtn.Append(this.GetReXml(xmlIn.SelectSingleNode("/Req/TransactionCode").InnerText));
                }
                catch (Exception)
                {
                    throw new Exception("-20000_输入参数不正确");
                }

                // The success code is written before the time is read. If the database call then
                // fails, the catch discards this partial text and the reply carries no success
                // code.
                sbrtn.Append("<RespCode>10000</RespCode>");
                sbrtn.Append("<RespMessage>成功</RespMessage>");
                //获取系统时间
                sbrtn.Append("<Time>");
                try
                {
                    // The time comes from the database rather than the local clock and is
                    // formatted to the second, for example 2015-03-07 14:05:09.
                    sbrtn.Append(LocDataBaseInfo.GetDataBaseNow().ToString("yyyy-MM-dd HH:mm:ss"));
                }
                catch (Exception)
                {
                    throw new Exception("-30000_获取系统时间错误");
                }
                // This closes both the Time element and the Resp element that GetReXml opened.
                sbrtn.Append("</Time></Resp>");
            }
            catch (Exception er)
            {
                // Clearing drops everything appended so far, including the header, so the error
                // reply is rebuilt from scratch.
                sbrtn.Clear();
                // The error reply always carries transaction code 7001, whatever code the request
                // sent.
                sbrtn.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>7001</TransactionCode><RespCode>");
                // The message is split on underscores. For "-30000_获取系统时间错误" the parts are
                // "-30000" and "获取系统时间错误", which become the RespCode and RespMessage. A message
                // with no underscore, such as one raised by the framework, gets code -14444 and
                // the whole message as its text. With more than one underscore, only the first two
                // parts are used.
                if (er.Message.Split('_').Length < 2)
                {
                    sbrtn.Append("-14444");
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message);
                }
                else
                {
                    sbrtn.Append(er.Message.Split('_')[0]);
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message.Split('_')[1]);
                }
                // The error reply closes with a fixed literal time rather than the database time.
                sbrtn.Append("</RespMessage><Time>2015-01-01 00:00:01</Time></Resp>");

            }
            return sbrtn.ToString();
        }

        /// <summary>
        ///  医院信息查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string QueryHospital(string inValue)
        {
            XmlDocument xmlIn = new XmlDocument();
            StringBuilder sbrtn = new StringBuilder();
            // The tail of the hotel-less hospital record is built before any parsing. Both the
            // success path and the error path end with an open HosID element, and this tail is
            // appended to either one at the return.
            StringBuilder sbHosInfo = new StringBuilder();

            try
            {

                string sHosID = "";

                // The tail starts by closing HosID, so whatever precedes it must end inside an
                // open HosID element.
                sbHosInfo.Append("</HosID><HosBrief></HosBrief>");
                sbHosInfo.Append("<Address></Address>");
                sbHosInfo.Append("<Level></Level>");
                sbHosInfo.Append("<Postcode></Postcode>");
                sbHosInfo.Append("<Coordinate></Coordinate>");
                sbHosInfo.Append("<Province></Province>");
                sbHosInfo.Append("<City></City>");
                sbHosInfo.Append("<Tel></Tel>");
                sbHosInfo.Append("<PhotoUrl></PhotoUrl>");
                sbHosInfo.Append("</Hos></Resp>");

                //解析输入参数
                try
                {
                    xmlIn.LoadXml(inValue);
                    sbrtn.Append(this.GetReXml(xmlIn.SelectSingleNode("/Req/TransactionCode").InnerText));
                    // HosID is required. If it is missing, InnerText is read on null and the
                    // request is rejected with -20000.
                    sHosID = xmlIn.SelectSingleNode("/Req/Service/HosID").InnerText;
                }
                catch (Exception)
                {
                    throw new Exception("-20000_输入参数不正确");
                }

                sbrtn.Append("<RespCode>10000</RespCode>");
                sbrtn.Append("<RespMessage>成功</RespMessage>");

                sbrtn.Append("<Hos><HosID>");
                // The echoed hospital ID is escaped so that characters such as < or & cannot break
                // the reply. The remaining hospital fields are sent as empty elements from the
                // tail.
                sbrtn.Append(SecurityElement.Escape(sHosID));


            }
            catch (Exception er)
            {
                sbrtn.Clear();
                // The error reply uses transaction code 1003 and the same code-and-message split
                // as the other methods.
                sbrtn.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>1003</TransactionCode><RespCode>");
                if (er.Message.Split('_').Length < 2)
                {
                    sbrtn.Append("-14444");
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message);
                }
                else
                {
                    sbrtn.Append(er.Message.Split('_')[0]);
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message.Split('_')[1]);
                }
                sbrtn.Append("</RespMessage>");
                // The error reply opens Hos and HosID with an empty ID so that the shared tail
                // still closes them into a well-formed record.
                sbrtn.Append("<Hos><HosID>");

            }
            // Both paths return their prefix plus the same tail, so the error reply has the same
            // shape as a successful one.
            return sbrtn.ToString() + sbHosInfo.ToString();
        }

        /// <summary>
        ///  医院科室信息查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string QueryDept(string inValue)
        {
            XmlDocument xmlIn = new XmlDocument();
            StringBuilder sbrtn = new StringBuilder();
            try
            {
                string sHosID = "";
                // Type "0" asks for the fixed department list and "1" asks for departments that
                // have a schedule. Any other value is rejected below.
                string sType = "0";  //查询类别 0-手挂    1-预约挂
                string sDeptName = "";
                string sDeptCode = "";

                DataSet Ds = new DataSet();
                DataRow[] drFound = null;

                try
                {
                    xmlIn.LoadXml(inValue);
                    sbrtn.Append(this.GetReXml(xmlIn.SelectSingleNode("/Req/TransactionCode").InnerText));
                    sHosID = xmlIn.SelectSingleNode("/Req/Service/HosID").InnerText;
                    // Type, DeptName and DeptCode must all be present in the request, even when
                    // empty. If any one is absent, the whole request fails with -20000.
                    sType = xmlIn.SelectSingleNode("/Req/Service/Type").InnerText;
                    sDeptName = xmlIn.SelectSingleNode("/Req/Service/DeptName").InnerText;
                    sDeptCode = xmlIn.SelectSingleNode("/Req/Service/DeptCode").InnerText;
                }
                catch (Exception)
                {
                    throw new Exception("-20000_输入参数不正确");
                }

                //************************************************
                //根据配置判断是否开启排班管理，默认值为不开启排班管理
                //加载上下班排班信息方式：0-按照固定科室信息及人员信息   1-根据指定日期范围查询上下班计划信息
                //************************************************
                string sIsneedwatch = ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "IsWatchSchedultNew");
                DepartmentBL tmpdeptbl = new DepartmentBL(hisDataObj);
                OutWatchScheduleBL tmpWatchschdultbl = new OutWatchScheduleBL(hisDataObj);
                // Only the exact string "1" enables schedule mode. Any other value, including a
                // missing one, leaves type "0" as the only accepted query.
                if (sIsneedwatch == "1")
                {
                    switch (sType)
                    {
                        case "0":       //direct:获取默认固定科室信息
                            Ds = tmpdeptbl.GetDeptMain(sHosID);
                            break;
                        case "1":       //direct:获取上下班排班信息
                            // The scheduled departments come from a window running from now to
                            // seven days ahead, for example today at 09:00 through the same time
                            // next week.
                            Ds = tmpWatchschdultbl.GetWorkDeptsByDate(sHosID, DateTime.Now, DateTime.Now.AddDays(7));
                            break;
                        default:
                            // The unsupported-type message carries its own code, so the catch
                            // reports it as -14444 with this text.
                            throw new Exception("-14444_不支持此类型查询");
                    }
                }
                else
                {
                    switch (sType)
                    {
                        case "0":       //direct:获取默认固定科室信息
                            Ds = tmpdeptbl.GetDeptMain(sHosID);
                            break;
                        default:
                            throw new Exception("-14444_不支持此类型查询");
                    }
                }
                // A null result from the business layer is reported as -30000. The code below also
                // assumes the DataSet has at least one table.
                if (Ds != null)
                {
                    // Doubling single quotes keeps user input inside the quoted literals of the
                    // DataTable.Select expression. For example, O'Brien becomes O''Brien.
                    string sDeptCodeFilter = sDeptCode.Replace("'", "''");
                    string sDeptNameFilter = sDeptName.Replace("'", "''");
                    //在指定结果集情况下，是否需要截取指定条数
                    if (sIsneedwatch == "1" && sType == "1")
                    {
                        if (sDeptCode != "")
                        {
                            // Only rows with DEPT_CLASS_ID 1 are kept. An empty DeptName produces
                            // LIKE '%%', which matches every row whose name is not null. A given
                            // DeptCode must match DEPT_ID exactly.
                            drFound = Ds.Tables[0].Select("DEPT_CLASS_ID=1 AND DEPT_ID = '" + sDeptCodeFilter + "' AND DEPT_NAME LIKE '%" + sDeptNameFilter + "%'", " WORK_DATE,DEPT_CODE ASC");
                        }
                        else
                        {
                            drFound = Ds.Tables[0].Select("DEPT_CLASS_ID=1 AND DEPT_NAME LIKE '%" + sDeptNameFilter + "%'", " WORK_DATE,DEPT_CODE ASC");
                        }
                    }
                    else
                    {
                        // In the fixed-list mode the rows are ordered only by DEPT_CODE.
                        if (sDeptCode != "")
                        {
                            drFound = Ds.Tables[0].Select("DEPT_CLASS_ID=1 AND DEPT_ID = '" + sDeptCodeFilter + "' AND DEPT_NAME LIKE '%" + sDeptNameFilter + "%'", "DEPT_CODE ASC");
                        }
                        else
                        {
                            drFound = Ds.Tables[0].Select("DEPT_CLASS_ID=1 AND DEPT_NAME LIKE '%" + sDeptNameFilter + "%'", "DEPT_CODE ASC");
                        }
                    }

                }
                else
                {
                    throw new Exception("-30000_获取数据错误");
                }

                // The success header is written only after the query and filter succeed. Any
                // earlier failure still goes through the catch.
                sbrtn.Append("<RespCode>10000</RespCode>");
                sbrtn.Append("<RespMessage>成功</RespMessage>");

                // drFound is assigned whenever execution reaches this point, because a null
                // DataSet has already thrown. An empty match produces a success reply with no Dept
                // elements.
                foreach (DataRow drdept in drFound)
                {
                    sbrtn.Append("<Dept><Code>" + drdept["DEPT_ID"].ToString());
                    sbrtn.Append("</Code><Name>" + drdept["DEPT_NAME"].ToString());
                    sbrtn.Append("</Name><ParientID>" + drdept["PARENT_DEPT_ID"].ToString());
                    sbrtn.Append("</ParientID>");

                    // WorkDate is filled, as a date without a time, only when the rows came from
                    // the schedule query. Otherwise it is sent empty.
                    if (sIsneedwatch == "1" && sType == "1")
                    {
                        sbrtn.Append("<WorkDate>" + Convert.ToDateTime(drdept["WORK_DATE"]).ToString("yyyy-MM-dd") + "</WorkDate>");
                    }
                    else
                    {
                        sbrtn.Append("<WorkDate></WorkDate>");
                    }

                    sbrtn.Append("<Intro></Intro><Remark></Remark><Address></Address></Dept>");


                }

                sbrtn.Append("</Resp>");
            }
            catch (Exception er)
            {
                sbrtn.Clear();
                // The error reply uses transaction code 1001 and includes one empty Dept element
                // in place of results.
                sbrtn.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>1001</TransactionCode><RespCode>");
                if (er.Message.Split('_').Length < 2)
                {
                    sbrtn.Append("-14444");
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message);
                }
                else
                {
                    sbrtn.Append(er.Message.Split('_')[0]);
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message.Split('_')[1]);
                }
                sbrtn.Append("</RespMessage><Dept><Code>");
                sbrtn.Append("</Code><Name>");
                sbrtn.Append("</Name><ParientID>");
                sbrtn.Append("</ParientID>");
                sbrtn.Append("<WorkDate></WorkDate>");
                sbrtn.Append("<Intro></Intro><Remark></Remark><Address></Address></Dept>");
                sbrtn.Append("</Resp>");

            }
            return sbrtn.ToString();
        }

        /// <summary>
        ///  医生信息查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string QueryDoctor(string inValue)
        {
            XmlDocument xmlIn = new XmlDocument();
            StringBuilder sbrtn = new StringBuilder();

            try
            {


                string sHosID = "";
                // Type "0" lists the doctors of a department and "1" lists the doctors working
                // today according to the schedule.
                string sType = "0"; //常规 1-排班
                string sDeptCode = "";
                string sDocCode = "";
                string sDocName = "";

                DataSet Ds = new DataSet();

                //解析输入参数
                try
                {
                    xmlIn.LoadXml(inValue);
                    sbrtn.Append(this.GetReXml(xmlIn.SelectSingleNode("/Req/TransactionCode").InnerText));
                    sHosID = xmlIn.SelectSingleNode("/Req/Service/HosID").InnerText;
                    sType = xmlIn.SelectSingleNode("/Req/Service/Type").InnerText;
                    sDeptCode = xmlIn.SelectSingleNode("/Req/Service/DeptCode").InnerText;
                    sDocCode = xmlIn.SelectSingleNode("/Req/Service/DoctorCode").InnerText;
                    // DoctorCode and DoctorName are both read as required elements, so omitting
                    // either one rejects the request with -20000.
                    sDocName = xmlIn.SelectSingleNode("/Req/Service/DoctorName").InnerText;
                }
                catch (Exception)
                {
                    throw new Exception("-20000_输入参数不正确");
                }

                //************************************************
                //根据配置判断是否开启排班管理，默认值为不开启排班管理
                //加载上下班排班信息方式：0-按照固定科室信息及人员信息   1-根据指定日期范围查询上下班计划信息
                //************************************************
                string sIsneedwatch = ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "IsWatchSchedultNew");
                SystemUserBL systmpblbak = new SystemUserBL(hisDataObj);
                OutWatchScheduleBL systmpbl = new OutWatchScheduleBL(hisDataObj);
                // The same configuration flag as in QueryDept gates type "1". Without it, type "1"
                // is refused with -14444.
                if (sIsneedwatch == "1")
                {
                    switch (sType)
                    {
                        case "0":       //direct:获取默认医生信息
                            Ds = systmpblbak.GetDocByCondition(sHosID, sDeptCode);
                            break;
                        case "1":       //direct:根据排班信息获取当前可用医生信息
                            // The scheduled lookup passes the current moment as its date, so the
                            // result depends on when the request arrives.
                            Ds = systmpbl.GetWorkDocByCondition(sHosID, sDeptCode, DateTime.Now);
                            break;
                        default:
                            throw new Exception("-14444_不支持此类型查询");
                    }
                }
                else
                {
                    switch (sType)
                    {
                        case "0":       //direct:获取默认医生信息
                            Ds = systmpblbak.GetDocByCondition(sHosID, sDeptCode);
                            break;
                        default:
                            throw new Exception("-14444_不支持此类型查询");
                    }
                }
                // Here the success header is written before the rows are filtered. A failure
                // inside the loop still reaches the catch, which clears it.
                if (Ds != null)
                {
                    sbrtn.Append("<RespCode>10000</RespCode>");
                    sbrtn.Append("<RespMessage>成功</RespMessage>");

                    // The filter is built from whichever of code and name were supplied. For code
                    // D01 and name Li it becomes USER_SYS_ID = 'D01' AND UESR_NAME LIKE '%Li%'.
                    // With both empty the filter is an empty string, and Select then returns every
                    // row.
                    string sDocFilter = "";
                    if (sDocCode != "") sDocFilter = "USER_SYS_ID = '" + sDocCode.Replace("'", "''") + "'";
                    // UESR_NAME is the column name exactly as it appears in the returned table and
                    // is used in the same form when reading rows.
                    if (sDocName != "") sDocFilter += (sDocFilter != "" ? " AND " : "") + "UESR_NAME LIKE '%" + sDocName.Replace("'", "''") + "%'";
                    foreach (DataRow drdoc in Ds.Tables[0].Select(sDocFilter))
                    {
                        // Each matching row becomes one Doctor element. Url, Intro, Spec, Remark,
                        // Sex and Price are always sent empty.
                        sbrtn.Append("<Doctor><DocCode>" + drdoc["USER_SYS_ID"].ToString());
                        sbrtn.Append("</DocCode><DocName>" + drdoc["UESR_NAME"].ToString());
                        sbrtn.Append("</DocName><Url>");
                        sbrtn.Append("</Url><Intro>");
                        sbrtn.Append("</Intro><Spec>");
                        sbrtn.Append("</Spec><Remark>");
                        sbrtn.Append("</Remark><LevelID>" + drdoc["USER_LEVEL_ID"].ToString());
                        sbrtn.Append("</LevelID><Level>" + drdoc["USER_LEVEL"].ToString());
                        sbrtn.Append("</Level><Sex>");
                        sbrtn.Append("</Sex><Price>");
                        sbrtn.Append("</Price><Title>" + drdoc["POST_TITLE_NAME"].ToString());
                        sbrtn.Append("</Title><TitleCode>" + drdoc["POST_TITLE_ID"].ToString());
                        sbrtn.Append("</TitleCode>");
                        sbrtn.Append("</Doctor>");
                    }
                }
                else
                {
                    throw new Exception("-30000_获取数据错误");
                }
                sbrtn.Append("</Resp>");
            }
            catch (Exception er)
            {
                sbrtn.Clear();
                // The error reply uses transaction code 1002 and one empty Doctor element. That
                // element also includes DocTitle and DocTitleCode tags, which success rows do not
                // have.
                sbrtn.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>1002</TransactionCode><RespCode>");
                if (er.Message.Split('_').Length < 2)
                {
                    sbrtn.Append("-14444");
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message);
                }
                else
                {
                    sbrtn.Append(er.Message.Split('_')[0]);
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message.Split('_')[1]);
                }
                sbrtn.Append("</RespMessage><Doctor><DocCode>");
                sbrtn.Append("</DocCode><DocName>");
                sbrtn.Append("</DocName><DocTitle>");
                sbrtn.Append("</DocTitle><DocTitleCode>");
                sbrtn.Append("</DocTitleCode><Url>");
                sbrtn.Append("</Url><Intro>");
                sbrtn.Append("</Intro><Spec>");
                sbrtn.Append("</Spec><Remark>");
                sbrtn.Append("</Remark><LevelID>");
                sbrtn.Append("</LevelID><Level>");
                sbrtn.Append("</Level><Sex>");
                sbrtn.Append("</Sex><Price>");
                sbrtn.Append("</Price><Title>");
                sbrtn.Append("</Title><TitleCode>");
                sbrtn.Append("</TitleCode>");

                sbrtn.Append("</Doctor>");
                sbrtn.Append("</Resp>");
            }
            return sbrtn.ToString();
        }

        /// <summary>
        ///  医生排班信息查询
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public string QueryAdmSchedule(string inValue)
        {
            XmlDocument xmlIn = new XmlDocument();
            StringBuilder sbrtn = new StringBuilder();
            try
            {
                string sHosID = "";
                string sDate = "";
                string sDeptCode = "";
                string sDocCode = "";

                try
                {
                    xmlIn.LoadXml(inValue);
                    sbrtn.Append(this.GetReXml(xmlIn.SelectSingleNode("/Req/TransactionCode").InnerText));
                    sHosID = xmlIn.SelectSingleNode("/Req/Service/HosID").InnerText;
                    sDate = xmlIn.SelectSingleNode("/Req/Service/Date").InnerText;
                    sDeptCode = xmlIn.SelectSingleNode("/Req/Service/DeptCode").InnerText;
                    sDocCode = xmlIn.SelectSingleNode("/Req/Service/DoctorCode").InnerText;
                }
                catch (Exception)
                {
                    throw new Exception("-20000_输入参数不正确");
                }

                string sIsneedwatch = ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "IsWatchSchedultNew");

                // Schedule queries are refused outright unless the configuration flag is exactly
                // "1".
                if (sIsneedwatch != "1")
                {
                    throw new Exception("-14444_系统未开启排班功能");
                }

                // The hospital ID is the only input checked for emptiness. An empty date,
                // department or doctor code is passed to the query unchanged.
                if (sHosID == "")
                {
                    throw new Exception("-20000_输入参数不正确:医院ID不能为空");
                }


                DataSet Ds = null;
                OutWatchScheduleBL systmpbl = new OutWatchScheduleBL(hisDataObj);
                // This four-argument overload receives the Date text exactly as the caller sent
                // it, without parsing or validating it here.
                Ds = systmpbl.GetWorkDocByCondition(sHosID, sDeptCode, sDocCode, sDate);


                if (Ds != null)
                {
                    // Everything is returned as a single page. For 12 rows, PIndex is 0, and both
                    // PSize and PCount are 12. An empty result gives a page of size 0 and no Sch
                    // elements.
                    int iCount = Ds.Tables[0].Rows.Count;

                    sbrtn.Append("<RespCode>10000</RespCode>");
                    sbrtn.Append("<RespMessage>成功</RespMessage>");

                    sbrtn.Append("<Page><PIndex>" + "0" + "</PIndex><PSize>" + iCount.ToString() + "</PSize><PCount>" + iCount.ToString() + "</PCount></Page>");

                    foreach (DataRow drSch in Ds.Tables[0].Rows)
                    {
                        sbrtn.Append("<Sch><SID>" + drSch["WATCH_SCHEDULE_ID"].ToString());
                        // WORK_DATE contributes only its date part, while CYCLE_START and
                        // CYCLE_END below contribute only their time of day.
                        sbrtn.Append("</SID><Date>" + Convert.ToDateTime(drSch["WORK_DATE"]).ToString("yyyy-MM-dd"));
                        // TID is always 1. In the same way, the fee fields and LeftNum are always
                        // 0 and NType is always 1, whatever the row holds.
                        sbrtn.Append("</Date><TID>" + "1");
                        sbrtn.Append("</TID><STime>" + Convert.ToDateTime(drSch["CYCLE_START"]).ToString("HH:mm:ss"));
                        sbrtn.Append("</STime><ETime>" + Convert.ToDateTime(drSch["CYCLE_END"]).ToString("HH:mm:ss"));
                        sbrtn.Append("</ETime><DeptCode>" + drSch["DEPT_ID"].ToString());
                        sbrtn.Append("</DeptCode><DeptName>" + drSch["DEPT_NAME"].ToString());
                        sbrtn.Append("</DeptName><DocCode>" + drSch["USER_SYS_ID"].ToString());
                        sbrtn.Append("</DocCode><DocName>" + drSch["UESR_NAME"].ToString());
                        sbrtn.Append("</DocName><Clinic>" + drSch["REGISTER_CLASS_NAME"].ToString());
                        sbrtn.Append("</Clinic><ClinicCode>" + drSch["REGISTER_CLASS_ID"].ToString());
                        sbrtn.Append("</ClinicCode><RegF>" + "0");
                        sbrtn.Append("</RegF><ClinicF>" + "0");
                        sbrtn.Append("</ClinicF><OthreF>" + "0");
                        sbrtn.Append("</OthreF><LeftNum>" + "0");
                        sbrtn.Append("</LeftNum><Address>");
                        sbrtn.Append("</Address><Range>");
                        sbrtn.Append("</Range><Note>");
                        sbrtn.Append("</Note><NType>" + "1");
                        sbrtn.Append("</NType><Spec>");
                        sbrtn.Append("</Spec></Sch>");
                    }

                    sbrtn.Append("</Resp>");
                }
                else
                {
                    throw new Exception("-30000_获取数据错误");
                }
            }
            catch (Exception er)
            {
                sbrtn.Clear();
                // The error reply uses transaction code 2001 with an all-zero Page and one empty
                // Sch element.
                sbrtn.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>2001</TransactionCode><RespCode>");
                if (er.Message.Split('_').Length < 2)
                {
                    sbrtn.Append("-14444");
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message);
                }
                else
                {
                    sbrtn.Append(er.Message.Split('_')[0]);
                    sbrtn.Append("</RespCode><RespMessage>");
                    sbrtn.Append(er.Message.Split('_')[1]);
                }
                sbrtn.Append("</RespMessage><Page><PIndex>0</PIndex><PSize>0</PSize><PCount>0</PCount></Page>");
                sbrtn.Append("<Sch><SID>");
                sbrtn.Append("</SID><Date>");
                sbrtn.Append("</Date><TID>");
                sbrtn.Append("</TID><STime>");
                sbrtn.Append("</STime><ETime>");
                sbrtn.Append("</ETime><DeptCode>");
                sbrtn.Append("</DeptCode><DeptName>");
                sbrtn.Append("</DeptName><DocCode>");
                sbrtn.Append("</DocCode><DocName>");
                sbrtn.Append("</DocName><Clinic>");
                sbrtn.Append("</Clinic><ClinicCode>");
                sbrtn.Append("</ClinicCode><RegF>");
                sbrtn.Append("</RegF><ClinicF>");
                sbrtn.Append("</ClinicF><OthreF>");
                sbrtn.Append("</OthreF><LeftNum>");
                sbrtn.Append("</LeftNum><Address>");
                sbrtn.Append("</Address><Range>");
                sbrtn.Append("</Range><Note>");
                sbrtn.Append("</Note><NType>");
                sbrtn.Append("</NType><Spec>");
                sbrtn.Append("</Spec></Sch>");
                sbrtn.Append("</Resp>");

            }
            return sbrtn.ToString();
        }

        /// <summary>
        /// Builds the XML declaration, opens Resp and adds an escaped TransactionCode, then leaves
        /// Resp open for the caller to fill and close. Escaping turns characters such as &lt; and
        /// &amp; into entities, so a code like 1001 passes unchanged while markup cannot be
        /// injected.
        /// </summary>
        protected string GetReXml(string TransactionCode)
        {
            string sRtn = "";
            sRtn += "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>";
            sRtn += SecurityElement.Escape(TransactionCode);
            sRtn += "</TransactionCode>";

            return sRtn;
        }


    }
}
