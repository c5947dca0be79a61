/*
 * Adds date-based scheduling, number-pool claiming and payment, a cost-detail query and bank trade
 * history to the same service, reusing XmlHeader, ExchangeOutPay and AmountRount from the other
 * part of the class. Number pools for a doctor and day come from
 * IAppointmentDAL.SelectDocPaperNum: a row with REGISTER_ID set is registered, one with
 * POOL_STATUS 40 is free, and any other is claimed. TakeAdDatePaperNum claims a number without
 * payment; PayUnpayPaperNum pays for a claimed number and ConfirmRegAdDate for the first free one,
 * both through RegistPaperNum. ErrorRow builds every single-message reply.
 */
using System;
using System.Data;
using System.Text;
using ZYHISBLLAdmin.COMM;
using ZYHISBLLComm.ARS;
using ZYHISDAL;
using ZYHISDAL.Out;
using ZYHISModel;

namespace HISWebService.BankHos
{
    /// <summary>
    /// 合同中另有的操作：费用详情、按日期的挂号科室与排班、确认挂号、号源的领取与缴费、银行卡退款记录、住院银行收费记录
    /// </summary>
    public partial class ZbBHService
    {
        #region 缴费

        /// <summary>
        /// 查询费用详情：患者待收费的各项费用（日期、名称、规格、单位、数量、单价、金额）
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        public string QueryCostDetail(string InParmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InParmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // PatientID is required here, with no fallback to a card number as in
                // QueryUnpayCostByPatientId.
                webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
                // Reads the same unpaid items as QueryUnpayCostByPatientId but reports them with
                // date, name, spec, unit, quantity, price and cost.
                DataSet ds = webservice.GetOutOrderChargeTemp(webModel);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    decimal sumAmount = 0;
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        sb.Append("<row>");
                        sb.Append("<OrderDate>" + Convert.ToDateTime(dr["CREATE_TIME"]).ToString("yyyy-MM-dd HH:mm:ss") + "</OrderDate>");
                        sb.Append("<ItemName>" + dr["CHARGE_NAME"].ToString() + "</ItemName>");
                        sb.Append("<ItemSpecs>" + dr["SPEC"].ToString() + "</ItemSpecs>");
                        sb.Append("<ItemUnits>" + dr["UNIT"].ToString() + "</ItemUnits>");
                        sb.Append("<ItemQty>" + dr["QUANTITY"].ToString() + "</ItemQty>");
                        sb.Append("<ItemPrice>" + dr["PRICE"].ToString() + "</ItemPrice>");
                        sb.Append("<Cost>" + dr["AMOUNT"].ToString() + "</Cost>");
                        sb.Append("<errorMsg></errorMsg>");
                        sb.Append("</row>");
                        // The total adds the raw AMOUNT of each row and is rounded only once, at
                        // the end.
                        sumAmount += Convert.ToDecimal(dr["AMOUNT"]);
                    }
                    // TotalAmount is a child of data after the closed dataset and is rounded
                    // according to the RoundType configuration.
                    sb.Append("</dataset><TotalAmount>" + AmountRount(sumAmount).ToString() + "</TotalAmount></data>");
                }
                else
                {
                    sb.Append(XmlHeader());
                    sb.Append("<errorMsg>无需要收费项目</errorMsg>");
                    // With no items, TotalAmount 0 follows the closed dataset, the same place as
                    // in the filled reply.
                    sb.Append("</row></dataset><TotalAmount>0</TotalAmount></data>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<errorMsg>" + ex.Message + "</errorMsg>");
                sb.Append("</row></dataset><TotalAmount>0</TotalAmount></data>");
            }
            webservice.AddBanServiceLog(InParmXml, sb.ToString(), webModel.UserSysId, "QueryCostDetail", "查询费用详情");
            return sb.ToString();
        }

        #endregion

        #region 按日期挂号

        /// <summary>
        /// 获取某日有排班的门诊挂号科室
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryAllDeptAdDate(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // AdDate is parsed with Convert.ToDateTime, so the accepted formats follow the
                // server culture.
                DateTime adDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/AdDate").InnerText);
                HISDataObj hisObj = webservice.GetHisObject(webModel);
                // The same date is passed as start and end, so the schedule covers exactly that
                // one day.
                DataSet ds = new OutWatchScheduleBL(hisObj).GetWorkDeptsByDate(hisObj.HospitalId, adDate, adDate);
                // Only departments with DEPT_CLASS_ID 1 are listed, sorted by DEPT_CODE ascending.
                DataRow[] rowArray = ds.Tables[0].Select("DEPT_CLASS_ID=1", "DEPT_CODE ASC");
                if (rowArray.Length > 0)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    foreach (DataRow row in rowArray)
                    {
                        sb.Append("<row>");
                        // SectionCode is DEPT_ID, the value QuerySectionRegProDocNameAdDate reads
                        // back from its own SectionCode node.
                        sb.Append("<SectionCode>" + row["DEPT_ID"].ToString() + "</SectionCode>");
                        sb.Append("<SectionName>" + row["DEPT_NAME"].ToString() + "</SectionName>");
                        sb.Append("<AdDate>" + adDate.ToString("yyyy-MM-dd") + "</AdDate>");
                        sb.Append("<errorMsg></errorMsg>");
                        sb.Append("</row>");
                    }
                    sb.Append("</dataset></data>");
                }
                else
                {
                    // No matching department gives one row with the message.
                    sb.Append(ErrorRow("当日无排班科室"));
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(ErrorRow("参数错误：" + ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QueryAllDeptAdDate", "获取某日有排班的挂号科室");
            return sb.ToString();
        }

        /// <summary>
        /// 查询挂号科室某日的排班：挂号类别、医生、时段、挂号费、余号
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QuerySectionRegProDocNameAdDate(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                webModel.Regmodel.RegisterInfo.DeptId = xmldom.SelectSingleNode("/data/dataset/row/SectionCode").InnerText;
                // The date is normalised to yyyy-MM-dd for the schedule and pool queries.
                string adDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/AdDate").InnerText).ToString("yyyy-MM-dd");
                HISDataObj hisObj = webservice.GetHisObject(webModel);
                OutWatchScheduleBL scheduleBL = new OutWatchScheduleBL(hisObj);
                // An empty doctor filter returns every doctor scheduled in the department that
                // day, one row per doctor and cycle.
                DataSet ds = scheduleBL.GetWorkDocByCondition(hisObj.HospitalId, webModel.Regmodel.RegisterInfo.DeptId, "", adDate);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Class and doctor on webModel are overwritten on each row so
                        // QueryRegisterInfo below prices the current row.
                        webModel.Regmodel.RegisterInfo.RegisterClassId = Convert.ToInt32(dr["REGISTER_CLASS_ID"]);
                        webModel.Regmodel.RegisterInfo.DocId = dr["USER_SYS_ID"].ToString();
                        DateTime cycleStart = Convert.ToDateTime(dr["CYCLE_START"]);
                        DateTime cycleEnd = Convert.ToDateTime(dr["CYCLE_END"]);
                        // LeftNum counts the rows QueryDocRegisterTiemDianIsCanUse returns for the
                        // doctor between the cycle's start and end times; a cycle from 08:00:00 to
                        // 12:00:00 with five usable time points gives 5.
                        int leftNum = scheduleBL.QueryDocRegisterTiemDianIsCanUse(adDate, webModel.Regmodel.RegisterInfo.DocId,
                            cycleStart.ToString("HH:mm:ss"), cycleEnd.ToString("HH:mm:ss")).Tables[0].Rows.Count;
                        sb.Append("<row>");
                        sb.Append("<RegSpecies>" + dr["REGISTER_CLASS_ID"].ToString() + "</RegSpecies>");
                        sb.Append("<RegSpeciesName>" + dr["REGISTER_CLASS_NAME"].ToString() + "</RegSpeciesName>");
                        sb.Append("<DrCode>" + dr["USER_SYS_ID"].ToString() + "</DrCode>");
                        sb.Append("<DrName>" + dr["UESR_NAME"].ToString() + "</DrName>");
                        sb.Append("<AdDate>" + adDate + "</AdDate>");
                        // TimeInterval carries CYCLE_ID here, where QuerySectionRegProDocName
                        // always sends 3.
                        sb.Append("<TimeInterval>" + dr["CYCLE_ID"].ToString() + "</TimeInterval>");
                        sb.Append("<StartTime>" + cycleStart.ToString("HH:mm") + "</StartTime>");
                        sb.Append("<EndTime>" + cycleEnd.ToString("HH:mm") + "</EndTime>");
                        // One QueryRegisterInfo call per row supplies the fee.
                        sb.Append("<RegFee>" + webservice.QueryRegisterInfo(webModel).businessAmount.ToString() + "</RegFee>");
                        sb.Append("<LeftNum>" + leftNum.ToString() + "</LeftNum>");
                        sb.Append("<errorMsg></errorMsg>");
                        sb.Append("</row>");
                    }
                    sb.Append("</dataset></data>");
                }
                else
                {
                    // A department with no schedule that day gives one row with the message.
                    sb.Append(ErrorRow("此科室当日无医生排班"));
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(ErrorRow(ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QuerySectionRegProDocNameAdDate", "查询挂号科室某日排班");
            return sb.ToString();
        }

        /// <summary>
        /// 患者确认挂号：挂医生某日第一个可用的号并付挂号费，返回号序与挂号流水号
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string ConfirmRegAdDate(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                string docId = xmldom.SelectSingleNode("/data/dataset/row/DrCode").InnerText;
                string adDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/AdDate").InnerText).ToString("yyyy-MM-dd");
                // Only free numbers, those with POOL_STATUS 40, are kept; the first in the order
                // the DAL returns them is used.
                DataRow[] paperArray = ClassBuilder.GetInstance().GetClass<IAppointmentDAL>().SelectDocPaperNum(docId, adDate).Tables[0].Select("POOL_STATUS=40");
                if (paperArray.Length == 0)
                {
                    throw new Exception("该医生当日已无可挂的号");
                }
                // RegistPaperNum writes the reply into sb whether registration succeeds or not, so
                // its result is not checked here; flag "0" is passed where PayUnpayPaperNum passes
                // "1".
                RegistPaperNum(xmldom, webModel, paperArray[0], adDate, "0", "ConfirmRegAdDate", sb);
            }
            catch (Exception ex)
            {
                sb.Clear();
                // Any exception, including the one for a doctor without free numbers, clears a
                // partial reply and returns one error row.
                sb.Append(ErrorRow("参数异常：" + ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "ConfirmRegAdDate", "按日期确认挂号");
            return sb.ToString();
        }

        #endregion

        #region 号源领取

        /// <summary>
        /// 医生某日的号：可领取的号（状态 0）、已领取未缴费的号（状态 1）、已挂号的号（状态 2）及领取的患者
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string GetAdDatePaperNumList(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                string docId = xmldom.SelectSingleNode("/data/dataset/row/DrCode").InnerText;
                string adDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/AdDate").InnerText).ToString("yyyy-MM-dd");
                DataSet ds = ClassBuilder.GetInstance().GetClass<IAppointmentDAL>().SelectDocPaperNum(docId, adDate);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Status rules: a set REGISTER_ID gives 2 (registered); otherwise a
                        // POOL_STATUS other than 40 gives 1 (claimed, unpaid); otherwise 0 (free).
                        // REGISTER_ID null with POOL_STATUS 40 gives 0.
                        string paperStatus = "0";
                        if (dr["REGISTER_ID"] != DBNull.Value)
                        {
                            paperStatus = "2";
                        }
                        else if (Convert.ToInt32(dr["POOL_STATUS"]) != 40)
                        {
                            paperStatus = "1";
                        }
                        sb.Append("<row>");
                        // PaperNumId is REGISTER_RESOURCE_POOL_ID, the key TakeAdDatePaperNum and
                        // PayUnpayPaperNum expect back.
                        sb.Append("<PaperNumId>" + dr["REGISTER_RESOURCE_POOL_ID"].ToString() + "</PaperNumId>");
                        sb.Append("<PaperNum>" + dr["SERIAL_NUMBER"].ToString() + "</PaperNum>");
                        sb.Append("<TimePoint>" + dr["TIME_DIAN"].ToString() + "</TimePoint>");
                        sb.Append("<PaperStatus>" + paperStatus + "</PaperStatus>");
                        // PatientID and Name come from OUT_PAT_ID and PAT_NAME; a database null in
                        // either is sent as an empty string.
                        sb.Append("<PatientID>" + dr["OUT_PAT_ID"].ToString() + "</PatientID>");
                        sb.Append("<Name>" + dr["PAT_NAME"].ToString() + "</Name>");
                        sb.Append("<errorMsg></errorMsg>");
                        sb.Append("</row>");
                    }
                    sb.Append("</dataset></data>");
                }
                else
                {
                    sb.Append(ErrorRow("该医生当日无号源"));
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(ErrorRow("参数异常：" + ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "GetAdDatePaperNumList", "获取医生某日可领取及领取记录");
            return sb.ToString();
        }

        /// <summary>
        /// 领取号：患者领取医生某日的一个可用号（不付费），号源即被占用
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string TakeAdDatePaperNum(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
                string docId = xmldom.SelectSingleNode("/data/dataset/row/DrCode").InnerText;
                string adDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/AdDate").InnerText).ToString("yyyy-MM-dd");
                string paperNumId = xmldom.SelectSingleNode("/data/dataset/row/PaperNumId").InnerText;
                // The patient must exist; their ID card number is stored with the claim.
                backParam = webservice.GetOutPatModeById(webModel);
                if (backParam.result != "1")
                {
                    throw new Exception(backParam.errMessage);
                }
                // The number must belong to this doctor and day; single quotes in PaperNumId are
                // doubled so the DataTable filter reads it as one string literal.
                DataRow[] paperArray = ClassBuilder.GetInstance().GetClass<IAppointmentDAL>().SelectDocPaperNum(docId, adDate).Tables[0]
                    .Select("REGISTER_RESOURCE_POOL_ID='" + paperNumId.Replace("'", "''") + "'");
                if (paperArray.Length == 0)
                {
                    throw new Exception("该号不是此医生当日的号");
                }
                // A new APPOINTMENT_ID is taken from the serial generator on every claim attempt.
                string appointmentId = ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>().GetNewSerial("APPOINTMENT_ID").ToString();
                AppointmentBL appointmentBL = new AppointmentBL(webservice.GetHisObject(webModel));
                // InsertRealCountForDoc records the claim and returns false when the number cannot
                // be taken, which is reported as already claimed; no payment happens here.
                if (!appointmentBL.InsertRealCountForDoc(appointmentId, backParam.outPat.PatIdcard, docId, adDate, paperArray[0]["TIME_DIAN"].ToString(),
                    paperArray[0]["DEPT_ID"].ToString(), "ZbBHService", paperNumId, webModel.outPatId, 0))
                {
                    throw new Exception("该号已被领取");
                }
                // The reply echoes the pool id with its serial number and time point.
                sb.Append(XmlHeader());
                sb.Append("<PaperNumId>" + paperNumId + "</PaperNumId>");
                sb.Append("<PaperNum>" + paperArray[0]["SERIAL_NUMBER"].ToString() + "</PaperNum>");
                sb.Append("<TimePoint>" + paperArray[0]["TIME_DIAN"].ToString() + "</TimePoint>");
                sb.Append("<errorMsg></errorMsg>");
                sb.Append("</row></dataset></data>");
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(ErrorRow("参数异常：" + ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "TakeAdDatePaperNum", "领取号");
            return sb.ToString();
        }

        /// <summary>
        /// 缴费已领取号：患者对自己领取未缴费的号付挂号费，挂号
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string PayUnpayPaperNum(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // PatientID is parsed as a decimal and turned back into text, so only a number
                // reaches the filter below; "00123" becomes "123".
                string patientId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText).ToString();
                string docId = xmldom.SelectSingleNode("/data/dataset/row/DrCode").InnerText;
                string adDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/AdDate").InnerText).ToString("yyyy-MM-dd");
                string paperNumId = xmldom.SelectSingleNode("/data/dataset/row/PaperNumId").InnerText;
                IAppointmentDAL appointmentDAL = ClassBuilder.GetInstance().GetClass<IAppointmentDAL>();
                // The row must match this pool id, be unregistered, have APPOINTMENT_STATUS 0 and
                // be claimed by this patient.
                DataRow[] paperArray = appointmentDAL.SelectDocPaperNum(docId, adDate).Tables[0]
                    .Select("REGISTER_RESOURCE_POOL_ID='" + paperNumId.Replace("'", "''") + "' AND REGISTER_ID IS NULL AND APPOINTMENT_STATUS=0 AND OUT_PAT_ID=" + patientId);
                if (paperArray.Length == 0)
                {
                    throw new Exception("该患者没有领取此号或此号已缴费");
                }
                // Flag "1" marks the registration as coming from a claimed number; only on result
                // "1" is the appointment status then set to 1.
                if (RegistPaperNum(xmldom, webModel, paperArray[0], adDate, "1", "PayUnpayPaperNum", sb).result == "1")
                {
                    try
                    {
                        appointmentDAL.UpdateAppointmentStatus(paperArray[0]["APPOINTMENT_ID"].ToString(), 1);
                    }
                    catch (Exception)
                    {
                        // 挂号与缴费已完成，保留成功应答
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(ErrorRow("参数异常：" + ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "PayUnpayPaperNum", "缴费已领取号");
            return sb.ToString();
        }

        /// <summary>
        /// 在号源上挂号并付挂号费（付费方式、金额同确认挂号），POS 机支付时记银行结算流水；应答写入 sb
        /// </summary>
        private BankHisOutParam RegistPaperNum(System.Xml.XmlDocument xmldom, WebServiceXmlFormEntity webModel, DataRow paper, string adDate, string flagAppointment, string methodName, StringBuilder sb)
        {
            // The caller's webModel must already hold UserSysId; everything else for the
            // registration is filled here from the request and the pool row.
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
            webModel.outPat.OutPatId = webModel.outPatId;
            // Department and class come from the pool row, doctor and patient from the request.
            webModel.Regmodel.RegisterInfo.DeptId = paper["DEPT_ID"].ToString();
            webModel.Regmodel.RegisterInfo.DocId = xmldom.SelectSingleNode("/data/dataset/row/DrCode").InnerText;
            webModel.Regmodel.RegisterInfo.RegisterClassId = Convert.ToInt32(paper["REGISTER_CLASS_ID"]);
            webModel.Regmodel.RegisterInfo.EmrCharge = -1;
            webModel.Regmodel.RegisterInfo.OutEmrCode = "";
            // The register time is the chosen day plus the row's TIME_DIAN, so 09:30 gives 09:30
            // on that day, unlike OpRegist, which uses the current time.
            webModel.Regmodel.RegisterInfo.RegisterTime = Convert.ToDateTime(adDate + " " + paper["TIME_DIAN"].ToString());
            webModel.Regmodel.RegisterInfo.OperatorId = webModel.UserSysId;
            webModel.Regmodel.RegisterInfo.RegisterTypeId = -1;
            webModel.Regmodel.RegisterInfo.RegisterStatus = 0;
            webModel.Regmodel.RegisterInfo.RegisterSource = 1;
            // TimePonit holds the pool id, and WatchScheduleUniqueId ties the registration to the
            // schedule entry.
            webModel.Regmodel.RegisterInfo.TimePonit = paper["REGISTER_RESOURCE_POOL_ID"].ToString();
            webModel.Regmodel.RegisterInfo.WatchScheduleUniqueId = paper["WATCH_SCHEDULE_UNIQUE_ID"].ToString();
            webModel.Regmodel.RegisterInfo.FlagAppointment = flagAppointment;

            // tranType and RegFee are required; "2" and "0" read card details, and any other value
            // keeps cardNo empty and leaves the mapping to ExchangeOutPay.
            string payMode = xmldom.SelectSingleNode("/data/dataset/row/tranType").InnerText;
            decimal chargeFee = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/RegFee").InnerText);
            string cardNo = "";
            string backNum = "";
            string backTime = "1900-01-01 00:00:00";
            string posId = "";
            switch (payMode)
            {
                case "2":
                    cardNo = xmldom.SelectSingleNode("/data/dataset/row/BankNo").InnerText;
                    // Optional POS nodes are checked for null instead of caught, each keeping its
                    // default when absent.
                    System.Xml.XmlNode node = xmldom.SelectSingleNode("/data/dataset/row/traceNum");
                    backNum = node == null ? "" : node.InnerText;
                    node = xmldom.SelectSingleNode("/data/dataset/row/tranDateTime");
                    backTime = node == null ? backTime : node.InnerText;
                    node = xmldom.SelectSingleNode("/data/dataset/row/termId");
                    posId = node == null ? "" : node.InnerText;
                    break;
                case "0":
                    cardNo = xmldom.SelectSingleNode("/data/dataset/row/CardNo").InnerText;
                    break;
            }
            webModel.Regmodel.PayList.Add(ExchangeOutPay(payMode, cardNo, chargeFee));

            BankHisOutParam backParam = webservice.ExecRegister(webModel);
            // The header is written before the result is known; both outcomes share it and the
            // closing at the end.
            sb.Append(XmlHeader());
            if (backParam.result == "1")
            {
                sb.Append("<RegPaperNum>" + paper["SERIAL_NUMBER"].ToString() + "</RegPaperNum>");
                // RegOrderNum is the registerId ExecRegister returns, while RegPaperNum is the
                // pool's own SERIAL_NUMBER.
                sb.Append("<RegOrderNum>" + backParam.registerId.ToString() + "</RegOrderNum>");
                sb.Append("<TimePoint>" + paper["TIME_DIAN"].ToString() + "</TimePoint>");
                sb.Append("<errorMsg></errorMsg>");
                // POS payments write a final settle record (type "5", status argument 2) under the
                // calling method's name.
                if (payMode == "2")
                {
                    try
                    {
                        webservice.AddBanSettleRecord(webModel.outPatId, cardNo, chargeFee, backNum, backTime, posId, methodName, "5", "-1", 2, "");
                    }
                    catch (Exception)
                    {
                        // 挂号与缴费已完成，保留成功应答
                    }
                }
            }
            else
            {
                sb.Append("<errorMsg>" + backParam.errMessage + "</errorMsg>");
            }
            sb.Append("</row></dataset></data>");
            // The back-end result is returned so the caller can run follow-up steps only on
            // success.
            return backParam;
        }

        #endregion

        #region 银行收费记录

        /// <summary>
        /// 根据时间获取就诊卡的银行卡退款记录（门诊账户退费、作废中银行卡支付的部分）
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string ReturnBankCardTradeInfoByDate(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // CardNo is the HIS card code, and both dates are cut to yyyy-MM-dd.
                webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/CardNo").InnerText;
                webModel.beginDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/StartDate").InnerText).ToString("yyyy-MM-dd");
                webModel.endDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/EndDate").InnerText).ToString("yyyy-MM-dd");
                // The bank pay type id is taken from ExchangeOutPay("2"), so the filter matches
                // the pay type that POS payments store.
                int bankPayType = ExchangeOutPay("2", "", 0).PayType;
                // Only rows with negative AMOUNT and that pay type are kept, which are the refunds
                // to a bank card.
                DataRow[] rowArray = webservice.GetOutPatPrepayRecord(webModel).Tables[0].Select("AMOUNT<0 AND PAY_TYPE_ID=" + bankPayType);
                // OUT_PREPAY_ID is the record id column for outpatient prepay rows.
                sb.Append(TradeRows(rowArray, "OUT_PREPAY_ID", "无银行卡退款记录"));
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(ErrorRow("参数错误：" + ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "ReturnBankCardTradeInfoByDate", "根据时间获取银行卡退款记录");
            return sb.ToString();
        }

        /// <summary>
        /// 根据住院号获取时间段内银行卡交的住院预交金记录
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryChargeInfoByXXXNo(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // The inpatient number is carried in the OutPatCode field of webModel.
                webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/InHospitalNo").InnerText;
                if (string.IsNullOrWhiteSpace(webModel.OutPatCode))
                {
                    throw new Exception("住院号不能为空！");
                }
                webModel.beginDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/StartDate").InnerText).ToString("yyyy-MM-dd");
                webModel.endDate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/EndDate").InnerText).ToString("yyyy-MM-dd");
                int bankPayType = ExchangeOutPay("2", "", 0).PayType;
                // All rows of the bank pay type are kept with no sign filter, so refunds appear
                // alongside deposits.
                DataRow[] rowArray = webservice.GetInPatPrepayRecord(webModel).Tables[0].Select("PAY_TYPE_ID=" + bankPayType);
                // PREPAY_ID is the record id column for inpatient prepay rows.
                sb.Append(TradeRows(rowArray, "PREPAY_ID", "无银行收费记录"));
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(ErrorRow("参数错误：" + ex.Message));
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QueryChargeInfoByXXXNo", "根据住院号获取银行收费记录");
            return sb.ToString();
        }

        /// <summary>
        /// 预交金记录行：单据号、银行卡号、交易流水号、金额、时间
        /// </summary>
        private string TradeRows(DataRow[] rowArray, string idColumn, string emptyMsg)
        {
            StringBuilder sb = new StringBuilder();
            // No rows gives one error row with the caller's message.
            if (rowArray.Length == 0)
            {
                sb.Append(ErrorRow(emptyMsg));
                return sb.ToString();
            }
            decimal sumAmount = 0;
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            sb.Append("<data><dataset>");
            foreach (DataRow dr in rowArray)
            {
                sb.Append("<row>");
                sb.Append("<PrepayId>" + dr[idColumn].ToString() + "</PrepayId>");
                sb.Append("<RcptNo>" + dr["PREPAY_CODE"].ToString() + "</RcptNo>");
                sb.Append("<BankNo>" + dr["CARD_CODE"].ToString() + "</BankNo>");
                sb.Append("<refNum>" + dr["BUSINESS_NO"].ToString() + "</refNum>");
                // Amounts are sent as absolute values, and the total adds the same values; rows of
                // -200 and -50 give 200 and 50 and a total of 250.
                sb.Append("<amount>" + Math.Abs(Convert.ToDecimal(dr["PAY_AMOUNT"])).ToString() + "</amount>");
                sb.Append("<tranDateTime>" + Convert.ToDateTime(dr["CREATE_TIME"]).ToString("yyyy-MM-dd HH:mm:ss") + "</tranDateTime>");
                sb.Append("<errorMsg></errorMsg>");
                sb.Append("</row>");
                sumAmount += Math.Abs(Convert.ToDecimal(dr["PAY_AMOUNT"]));
            }
            // TotalAmount is not passed through AmountRount, unlike the cost queries.
            sb.Append("</dataset><TotalAmount>" + sumAmount.ToString() + "</TotalAmount></data>");
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// 只有一行错误信息的应答
        /// </summary>
        private string ErrorRow(string errorMsg)
        {
            // Opens a row with XmlHeader and closes it at once, so callers can append the result
            // as a complete reply.
            return XmlHeader() + "<errorMsg>" + errorMsg + "</errorMsg></row></dataset></data>";
        }
    }
}
