using System;
using System.Data;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISModel;
using ZYHISDAL.DICT;
using System.Text;
using System.Xml;
using System.ServiceModel;
using ZYHISDAL;
using ZYUtilTools;
using System.Collections.Generic;

namespace HISWebService.BankHos
{
    // 注意: 如果更改此处的类名“TelsalinBHService”，也必须更新 Web.config 和/或 App.config 中对该类的引用
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "", Namespace = "")]
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class TelsalinBHService : ITelsalinBHService
    {
        /// <summary>
        /// Has an empty body, so calling it does nothing and returns at once.
        /// </summary>
        public void DoWork()
        {
        }
        /// <summary>
        ///  患者信息建档
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string CreateCardAddPosit(string InpramXml)
        {
            // Everything is created before the try so that the catch block and the log call after
            // it can still use sb, objFactory and xmlFormEntity when parsing fails; the other
            // methods follow the same layout.
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities
                // that the request text refers to.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                // SelectSingleNode returns null for an absent element, so a missing node raises
                // NullReferenceException on InnerText; the catch turns that into a ResultCode 1
                // reply carrying the exception message.
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                //建档时绑定HIS卡号
                xmlFormEntity.outPat = new OutPAT();

                // The card number from the request becomes the outpatient code, and that code is
                // also the key used after creation to read the new record back.
                xmlFormEntity.outPat.OutPatCode = xmldoc.SelectSingleNode("/Request/CardNo").InnerText;

                xmlFormEntity.outPat.PatName = xmldoc.SelectSingleNode("/Request/PatientName").InnerText;
                // ExchangeSex returns -1 when no sex name in the dictionary contains the request
                // text, and that -1 is stored as the patient's Sex.
                xmlFormEntity.outPat.Sex = this.ExchangeSex(xmldoc.SelectSingleNode("/Request/Sex").InnerText);
                // Convert.ToDateTime parses with the server's current culture; a birthday it
                // cannot parse throws into the catch before anything is written.
                xmlFormEntity.outPat.Birthdate = Convert.ToDateTime(xmldoc.SelectSingleNode("/Request/Birthday").InnerText);
                xmlFormEntity.outPat.PatIdcard = xmldoc.SelectSingleNode("/Request/IDCardNo").InnerText;
                // Town and city ids are fixed at -1 because the request carries no values for
                // them.
                xmlFormEntity.outPat.TownId = "-1";
                xmlFormEntity.outPat.CityId = "-1";
                //默认是自费
                xmlFormEntity.outPat.ChargeClassId = 1;
                //地址
                DictBL aDict = new DictBL(HisDictType.Address, null, objFactory.GetHisObject(xmlFormEntity));
                // A missing Address node throws here, after the patient fields above are set but
                // before anything is saved.
                string newaddress = xmldoc.SelectSingleNode("/Request/Address").InnerText;
                // AddAddress receives the raw address text, and its result goes through a string
                // into the int AddressId, so a result that is not an integer string throws
                // FormatException.
                string addressId = aDict.AddAddress(newaddress).ToString();
                xmlFormEntity.outPat.AddressId = Convert.ToInt32(addressId);
                xmlFormEntity.outPat.TreatTimes = 0;
                //拼音和简拼
                PYUtil py = new PYUtil();
                // The patient name is read from the request a second time and passed to
                // GetCodeByChar, which returns a dictionary of string pairs.
                IDictionary<string, string> dictPY = PYUtil.GetCodeByChar(xmldoc
                   .SelectSingleNode("/Request/PatientName").InnerText);
                // Each key is appended to InputCode and each value to FullCode in enumeration
                // order, so both codes are built by concatenation over the whole dictionary.
                foreach (KeyValuePair<string, string> en in dictPY)
                {
                    xmlFormEntity.outPat.InputCode += en.Key;
                    xmlFormEntity.outPat.FullCode += en.Value;
                }
                xmlFormEntity.outPat.IsInvalid = false;
                // The password travels on the entity to AddOutPatient; the masking after the try
                // keeps it out of the logged request.
                xmlFormEntity.passward = xmldoc.SelectSingleNode("/Request/Pwd").InnerText;
                //名族  
                DictBL dictbl = new DictBL(HisDictType.Nations, new Transfer(), objFactory.GetHisObject(xmlFormEntity));
                DataSet dsnation = dictbl.GetDictsByInputWithThreeCols("");
                // The nation text gets the suffix 族 before matching, so a request value of 汉
                // selects the row whose NATION_NAME is 汉族; single quotes are doubled so the value
                // stays one string literal inside the DataTable.Select filter.
                DataRow[] rownation = dsnation.Tables[0].Select(" NATION_NAME='" +
                   xmldoc.SelectSingleNode("/Request/Nation").InnerText.Replace("'", "''") + "族'");
                // When no nation row matches, NationId keeps whatever value the new OutPAT started
                // with and creation still goes ahead.
                if (rownation.Length != 0)
                {
                    xmlFormEntity.outPat.NationId = int.Parse(rownation[0]["NATION_ID"].ToString());
                }
                // AddOutPatient receives exactly one payment record whose amount is 0, so no money
                // is attached to the creation.
                OutPrepayPaymentRecord pmodel = new OutPrepayPaymentRecord();
                xmlFormEntity.payModelList.Add(pmodel);
                xmlFormEntity.payModelList[0].Amount = 0m;
                // A result of "1" from the factory counts as success; any other value takes the
                // failure branch and forwards errMessage.
                bOutParam = objFactory.AddOutPatient(xmlFormEntity);
                if (bOutParam.result == "1")
                {
                    // The created record is read back by OutPatCode so that the reply can carry
                    // the OutPatId held by the stored patient.
                    xmlFormEntity.OutPatCode = xmlFormEntity.outPat.OutPatCode;
                    bOutParam = objFactory.GetOutPatInfo(xmlFormEntity);
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    sb.Append("<ResultData>");
                    // YYResultCode is written as a fixed 0 inside ResultData, in addition to the
                    // header's ResultCode.
                    sb.Append("<PatientID>" + bOutParam.outPat.OutPatId.ToString() + "</PatientID>"
                       + "<YYResultCode>0</YYResultCode>");
                }
                else
                {
                    // On failure only the header and an empty ResultData are sent, with no
                    // PatientID.
                    sb.Append(GetBackXmlHeader("1", bOutParam.errMessage));
                    sb.Append("<ResultData>");
                }
            }
            catch (Exception ex)
            {
                // Clear discards any partial reply built before the exception, so the client sees
                // only the failure header.
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数错误：" + ex.Message));
                sb.Append("<ResultData>");
            }
            // The closing tags are appended after the try/catch so that success and failure
            // replies both end as a complete Response element.
            sb.Append("</ResultData></Response>");
            // The logged copy of the request has every Pwd element's content replaced, so
            // <Pwd>abc</Pwd> is stored as <Pwd>***</Pwd>. The lazy .*? stops at the first closing
            // tag, and Singleline lets the match span line breaks. A null request is logged as
            // null.
            string logXml = InpramXml == null ? null : System.Text.RegularExpressions.Regex.Replace(InpramXml,
                "<Pwd>.*?</Pwd>", "<Pwd>***</Pwd>", System.Text.RegularExpressions.RegexOptions.Singleline);
            // Logging runs after the reply is complete, so the stored response is exactly the
            // string returned.
            objFactory.AddBanServiceLog(logXml, sb.ToString(), xmlFormEntity.UserSysId,
               "CreateCardAddPosit", "患者信息建档");
            return sb.ToString();
        }
        /// <summary>
        /// 通过卡号查询患者病历号
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryPatientID(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                // The card number is matched as OutPatCode, the same code CreateCardAddPosit
                // stores from CardNo.
                xmlFormEntity.OutPatCode = xmldoc.SelectSingleNode("/Request/CardNo").InnerText;
                // The result field of GetOutPatInfo decides the branch, and on success its outPat
                // supplies the PatientID.
                bOutParam = objFactory.GetOutPatInfo(xmlFormEntity);
                if (bOutParam.result == "1")
                {
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    sb.Append("<ResultData>");
                    sb.Append("<PatientID>" + bOutParam.outPat.OutPatId.ToString() + "</PatientID>");
                    sb.Append("<HosNo>" + xmlFormEntity.PatInHosCode + "</HosNo>");
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", bOutParam.errMessage));
                    sb.Append("<ResultData>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数错误：" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            // Unlike CreateCardAddPosit, the request is logged as received, with no masking step.
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryPatientID", "通过卡号查询患者病历号");
            return sb.ToString();
        }
        /// <summary>
        /// 查询消费记录
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryFeeDetailRecord(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                // decimal.Parse uses the current culture and throws on a non-numeric PatientID,
                // which the catch reports as a parameter error.
                xmlFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                // BeginDate and EndDate are kept as strings here and are parsed later, once per
                // invoice row, during filtering.
                xmlFormEntity.beginDate = xmldoc.SelectSingleNode("/Request/BeginDate").InnerText;
                xmlFormEntity.endDate = xmldoc.SelectSingleNode("/Request/EndDate").InnerText;
                xmlFormEntity.PatInHosCode = "";
                // The patient is looked up by id first because the invoice query below works from
                // the outpatient code copied out of that result.
                bOutParam = objFactory.GetOutPatModeById(xmlFormEntity);
                if (bOutParam.result == "1")
                {
                    xmlFormEntity.OutPatCode = bOutParam.outPat.OutPatCode;
                    DataSet ds = objFactory.GetInvoiceMainByWhere(xmlFormEntity);
                    // A null DataSet and an empty first table both give ResultCode 1 with the
                    // message 没有费用记录 and an empty RecordList.
                    if (ds == null || ds.Tables[0].Rows.Count == 0)
                    {
                        sb.Append(GetBackXmlHeader("1", "没有费用记录"));
                        sb.Append("<ResultData><RecordList>");
                    }
                    else
                    {
                        sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                        sb.Append("<ResultData><RecordList>");
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // Invoices are filtered in code: a row is kept when CREATE_TIME is on
                            // or after BeginDate and on or before the value EndOfEndDate derives
                            // from EndDate. Rows outside the range add nothing, so a ResultCode 0
                            // reply can still hold an empty RecordList.
                            if (Convert.ToDateTime(ds.Tables[0].Rows[i]["CREATE_TIME"]) >=
                                Convert.ToDateTime(xmlFormEntity.beginDate) &&
                                Convert.ToDateTime(ds.Tables[0].Rows[i]["CREATE_TIME"])
                                <= StandardInterfaceEntity.EndOfEndDate(xmlFormEntity.endDate))
                            {
                                // invoiceMainIds is replaced with a one-element array for each
                                // invoice, so the detail query sees only the current invoice's id.
                                xmlFormEntity.invoiceMainIds = new decimal[1];
                                xmlFormEntity.invoiceMainIds[0] = decimal.Parse(ds.Tables[0].Rows[i]["INVOICE_ID"].ToString());
                                DataSet ds2 = objFactory.GetInvocieDeaByInvoiceId(xmlFormEntity);
                                // Each detail line becomes its own RecordInfo that repeats the
                                // invoice's FeeDate and ReceiptNo; an invoice with three lines
                                // gives three records with the same receipt number.
                                for (int j = 0; j < ds2.Tables[0].Rows.Count; j++)
                                {
                                    sb.Append("<RecordInfo><FeeDate>" + ds.Tables[0].Rows[i]["CREATE_TIME"].ToString() + "</FeeDate>");
                                    sb.Append("<ReceiptNo>" + ds.Tables[0].Rows[i]["INVOICE_CODE"].ToString() + "</ReceiptNo>");
                                    sb.Append("<ItemName>" + ds2.Tables[0].Rows[j]["CHARGE_NAME"].ToString() + "</ItemName>");
                                    sb.Append("<ItemSpecs>" + ds2.Tables[0].Rows[j]["SPEC"].ToString() + "</ItemSpecs>");
                                    sb.Append("<ItemQty>" + ds2.Tables[0].Rows[j]["QUANTITY"].ToString() + "</ItemQty>");
                                    sb.Append("<ItemUnit>" + ds2.Tables[0].Rows[j]["UNIT"].ToString() + "</ItemUnit>");
                                    sb.Append("<Cost>" + ds2.Tables[0].Rows[j]["GET_AMOUNT"].ToString() + "</Cost></RecordInfo>");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When the patient lookup fails, RecordList is still opened so that the shared
                    // closing tags below match.
                    sb.Append(GetBackXmlHeader("1", bOutParam.errMessage));
                    sb.Append("<ResultData><RecordList>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数错误：" + ex.Message));
                sb.Append("<ResultData><RecordList>");
            }
            // All three paths open RecordList inside ResultData, which is why both are closed here
            // together.
            sb.Append("</RecordList></ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryFeeDetailRecord", "查询消费记录");
            return sb.ToString();
        }
        /// <summary>
        /// 通过卡号查询患者信息
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryPatientInfo(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                // OutPatCode is set empty and outPatId filled from PatientID, so the lookup
                // receives a patient id rather than a card number.
                xmlFormEntity.OutPatCode = "";
                xmlFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                bOutParam = objFactory.GetOutPatInfo(xmlFormEntity);
                if (bOutParam.result == "1")
                {
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    // A CardStatus of 1 is reported as 3, and any other status passes through
                    // unchanged; for example, 2 stays 2.
                    sb.Append("<ResultData> <CardStatus>" +
                       (bOutParam.outCards.CardStatus == 1 ? 3 : bOutParam.outCards.CardStatus)
                        + "</CardStatus>");
                    // AuthenticationStatus is 1 with an empty explanation only when PatIdcard
                    // equals the empty string; a null PatIdcard takes the else branch and reports
                    // 0 with 有效卡.
                    if (bOutParam.outPat.PatIdcard == "")
                    {
                        sb.Append("<AuthenticationStatus>1</AuthenticationStatus><CardStatusExplain></CardStatusExplain>");
                    }
                    else
                    {
                        sb.Append("<AuthenticationStatus>0</AuthenticationStatus><CardStatusExplain>有效卡</CardStatusExplain>");
                    }
                    sb.Append("<Birthday>" + bOutParam.outPat.Birthdate.ToString("yyy-MM-dd") + "</Birthday>");
                    sb.Append("<IDCardNo>" + bOutParam.outPat.PatIdcard + "</IDCardNo>" 
                        + "<PatientName>" + bOutParam.outPat.PatName + "</PatientName>"
                        + "<CardNO>" + bOutParam.outPat.OutPatCode + "</CardNO>");
                    // AccBalance comes from patAccount.BalanceBack, and TEL writes the stored
                    // number after a fixed prefix string.
                    sb.Append("<AccBalance>" + bOutParam.patAccount.BalanceBack.ToString() 
                        + "</AccBalance><Sex>" + bOutParam.outPat.SexName 
                        + "</Sex><TEL>0732-" + bOutParam.outPat.Telphone + "</TEL>");
                    sb.Append("<Nation>" + bOutParam.outPat.NationName + "</Nation><CreateDate>"
                        + bOutParam.outPat.CreateTime.ToString("yyyy-MM-dd") + "</CreateDate>");
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", bOutParam.errMessage));
                    sb.Append("<ResultData>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryPatientInfo", "QueryPatientInfo");
            return sb.ToString();
        }
        /// <summary>
        /// 查询挂号记录
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryRegisterRecord(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                // This method reads no UserID; only PatientID and the two dates go onto the
                // entity.
                xmlFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                xmlFormEntity.beginDate = xmldoc.SelectSingleNode("/Request/BeginDate").InnerText;
                xmlFormEntity.endDate = xmldoc.SelectSingleNode("/Request/EndDate").InnerText;
                // All filtering by patient and date range is left to
                // QueryPatRegisterRecordByWhere, and rows are written in the order it returns
                // them.
                DataSet ds = objFactory.QueryPatRegisterRecordByWhere(xmlFormEntity);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    sb.Append("<ResultData><RecordList>");
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // The ?. operator only guards a null reference; a DBNull column value
                        // still prints as an empty string through ToString.
                        sb.Append("<RecordInfo><RegDate>" + ds.Tables[0].Rows[i]["REGISTER_TIME"]?.ToString()
                            + "</RegDate><ReceiptNo>" + ds.Tables[0].Rows[i]["REGISTER_ID"]?.ToString() + "</ReceiptNo>");
                        // ReglevelName is filled from the UESR_NAME column of the registration
                        // row.
                        sb.Append("<ReglevelName>" + ds.Tables[0].Rows[i]["UESR_NAME"]?.ToString() + "</ReglevelName>"
                            + "<DeptName>" + ds.Tables[0].Rows[i]["DEPT_NAME"]?.ToString() + "</DeptName>"
                            + "<Cost>" + ds.Tables[0].Rows[i]["GET_AMOUNT"]?.ToString() + "</Cost></RecordInfo>");
                    }
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能获取到数据：" + bOutParam.errMessage));
                    sb.Append("<ResultData><RecordList>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                // This catch sends the exception message with no prefix, unlike the other methods.
                sb.Append(GetBackXmlHeader("1",  ex.Message));
                sb.Append("<ResultData><RecordList>");
            }
            sb.Append("</RecordList></ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryRegisterRecord", "查询挂号记录");
            return sb.ToString();
        }
        /// <summary>
        /// 查询科室信息
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryClinicDept(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                // GetRegiseterDept returns the rows directly, and a null result or zero rows is
                // reported the same way as a failure.
                DataRow[] dr = objFactory.GetRegiseterDept(xmlFormEntity);
                if (dr != null && dr.Length != 0)
                {
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    sb.Append("<ResultData><RecordList>");
                    foreach (DataRow d in dr)
                    {
                        // DeptCode carries DEPT_ID, the value that OpRegist reads back as DepId
                        // and QueryOutDepaList reads as DeptCode.
                        sb.Append("<RecordInfo><DeptCode>" + d["DEPT_ID"].ToString() + "</DeptCode>"
                            + "<DeptName>" + d["DEPT_NAME"].ToString() + "</DeptName></RecordInfo>");
                    }
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能获取到数据：" + bOutParam.errMessage));
                    sb.Append("<ResultData><RecordList>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData><RecordList>");
            }
            sb.Append("</RecordList></ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryClinicDept", "查询科室信息");
            return sb.ToString();
        }
        /// <summary>
        /// 扩展查询科室信息
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryClinicType(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                DataSet ds = objFactory.GetRegisterClass(xmlFormEntity);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    sb.Append("<ResultData><RecordListRegClassIdList>");
                    // The AutoSendCard/registerClassIds config value limits which register classes
                    // are listed; when it is empty, every class is listed.
                    string regsourcestr = ZYHISBLLComm.ConfigMZSK.GetConfigValueForValue("AutoSendCard", "registerClassIds");
                    foreach (DataRow d in ds.Tables[0].Rows)
                    {
                        // A class is kept when its id followed by a comma occurs in the config
                        // string, so each id in the list must end with a comma. With "3,5,"
                        // classes 3 and 5 are listed, and a final id written without a trailing
                        // comma is not matched.
                        if ((regsourcestr != "" && regsourcestr.IndexOf(d["REGISTER_CLASS_ID"].ToString() + ",") > -1)
                            || regsourcestr == "")
                        {
                            // RegisterClassId is set on the shared entity before QueryRegisterInfo
                            // runs in the same append, so PayAmt is the fee for this class; moving
                            // the assignment after the call would price each class with the
                            // previous one.
                            xmlFormEntity.Regmodel.RegisterInfo.RegisterClassId = int.Parse(d["REGISTER_CLASS_ID"].ToString());
                            sb.Append("<RecordInfoRegClassId><RegisterClassId>" + d["REGISTER_CLASS_ID"].ToString() + "</RegisterClassId>"
                                + "<RegisterClassName>" + d["REGISTER_CLASS_NAME"].ToString() + "</RegisterClassName>"
                                + "<PayAmt>" + objFactory.QueryRegisterInfo(xmlFormEntity).businessAmount.ToString()
                                + "</PayAmt></RecordInfoRegClassId>");
                        }
                    }
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能获取到数据：" + bOutParam.errMessage));
                    sb.Append("<ResultData><RecordListRegClassIdList>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData><RecordListRegClassIdList>");
            }
            sb.Append("</RecordListRegClassIdList></ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryClinicType", "扩展查询科室信息");
            return sb.ToString();
        }
        /// <summary>
        /// 查询某科室下的医生排班记录
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryOutDepaList(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                // DeptCode from the request becomes RegisterInfo.DeptId on the entity handed to
                // GetRegDoc.
                xmlFormEntity.Regmodel.RegisterInfo.DeptId = xmldoc.SelectSingleNode("/Request/DeptCode").InnerText;

                DataSet ds = objFactory.GetRegDoc(xmlFormEntity);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    sb.Append("<ResultData><RecordList>");
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Noon is always written empty, and DocId carries USER_SYS_ID.
                        sb.Append("<RecordInfo><DocId>" + ds.Tables[0].Rows[i]["USER_SYS_ID"].ToString() + "</DocId>" 
                            + "<Noon></Noon><DoctorName>" + ds.Tables[0].Rows[i]["UESR_NAME"]?.ToString() + "</DoctorName>"
                            + "<RegisterClassId>" + ds.Tables[0].Rows[i]["REGISTER_CLASS_ID"].ToString() + "</RegisterClassId>"
                            + "<ReglevelName>" + ds.Tables[0].Rows[i]["REGISTER_CLASS_NAME"]?.ToString() + "</ReglevelName>");
                        // The current row's class id and doctor id are written into the entity
                        // before QueryRegisterInfo, so Reg_Fee is that row's fee; the last row's
                        // values stay on the entity after the loop.
                        xmlFormEntity.Regmodel.RegisterInfo.RegisterClassId = int.Parse(ds.Tables[0].Rows[i]["REGISTER_CLASS_ID"].ToString());
                        xmlFormEntity.Regmodel.RegisterInfo.DocId = ds.Tables[0].Rows[i]["USER_SYS_ID"].ToString();
                        decimal totalFee = objFactory.QueryRegisterInfo(xmlFormEntity).businessAmount;
                        // The whole businessAmount goes into Reg_Fee, while Diag_Fee and Other_Fee
                        // are fixed at 0.
                        sb.Append("<Reg_Fee>" + totalFee.ToString() + "</Reg_Fee><Diag_Fee>0</Diag_Fee>"
                            + "<Other_Fee>0</Other_Fee></RecordInfo>");
                    }
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能获取到数据：" + bOutParam.errMessage));
                    sb.Append("<ResultData><RecordList>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData><RecordList>");
            }
            sb.Append("</RecordList></ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryOutDepaList", "查询某科室下的医生排班记录");
            return sb.ToString();
        }
        /// <summary>
        ///  执行挂号
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string OpRegist(string InpramXml)
        {
            // Pay mode -1 and the empty card and flow number remain in effect whenever the
            // request's pay mode is not DB.
            string RegInfoPayMode = "-1";
            string payBankNo = "";
            decimal payMoney = 0;
            string flowNo = "";
            // tradedatetime is the current time in the current culture's default format, captured
            // at method start and later passed to AddBanSettleRecord.
            string tradedatetime = System.Convert.ToString(System.DateTime.Now);
            string BankSysId = "";
            DataSet dscAll = new DataSet();
            DataRow[] rowArr = null;
            string regClassName = "";
            DataSet dscAll1 = new DataSet();
            string deptName = "";
            string docName = "";
            string postName = "";
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                xmlFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                xmlFormEntity.Regmodel.RegisterInfo.DeptId = xmldoc.SelectSingleNode("/Request/DepId").InnerText;
                // DocId is fixed at -1 rather than read from the request, and the doctor lookup
                // after registration filters on that same value.
                xmlFormEntity.Regmodel.RegisterInfo.DocId = "-1";
                // An empty RegisterClassId element becomes 0 before int.Parse; any other
                // non-numeric text throws into the catch.
                xmlFormEntity.Regmodel.RegisterInfo.RegisterClassId = int.Parse(xmldoc.SelectSingleNode("/Request/RegisterClassId").InnerText == "" ? "0" : xmldoc.SelectSingleNode("/Request/RegisterClassId").InnerText);
                // Status, source, type, EMR and first-visit fields take fixed values; only
                // department, class, patient and operator come from the request.
                xmlFormEntity.Regmodel.RegisterInfo.EmrCharge = -1;
                xmlFormEntity.Regmodel.RegisterInfo.OperatorId = xmlFormEntity.UserSysId;
                xmlFormEntity.Regmodel.RegisterInfo.OutEmrCode = "";
                xmlFormEntity.Regmodel.RegisterInfo.IsFirst = false;
                xmlFormEntity.Regmodel.RegisterInfo.RegisterTypeId = -1;
                xmlFormEntity.Regmodel.RegisterInfo.RegisterStatus = 0;
                xmlFormEntity.Regmodel.RegisterInfo.RegisterSource = 1;
                // RegisterTime is the server clock at the moment of the call, not a time sent by
                // the client.
                xmlFormEntity.Regmodel.RegisterInfo.RegisterTime = System.DateTime.Now;
                RegInfoPayMode = xmldoc.SelectSingleNode("/Request/PayMode").InnerText;
                // PayAmt is parsed with Convert.ToDecimal in the current culture and becomes the
                // payment's InAmount.
                payMoney = System.Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/PayAmt").InnerText);
                switch (RegInfoPayMode)
                {
                    case "DB":
                        // Under DB the BankCardNo node is required, while FlowNo is optional: an
                        // absent node leaves flowNo empty because the inner catch swallows the
                        // NullReferenceException.
                        payBankNo = xmldoc.SelectSingleNode("/Request/BankCardNo").InnerText;
                        try
                        {
                            flowNo = xmldoc.SelectSingleNode("/Request/FlowNo").InnerText;
                        }
                        catch { }
                        break;
                    default:
                        break;
                };
                // ExchangeOutPay turns the pay mode into exactly one OutPayment; a mode it does
                // not know gives an OutPayment with default values.
                xmlFormEntity.Regmodel.PayList.Add(ExchangeOutPay(RegInfoPayMode, payBankNo, payMoney));
                IBankHisFactoryInterFace Ifacade = new BankHisFactoryInterFace();
                // Registration runs through a second factory instance, Ifacade, while objFactory
                // is still used for the settle record and the log.
                BankHisOutParam result = Ifacade.ExecRegister(xmlFormEntity);
                if (result.result == "1")
                {
                    // After a successful registration, class, department and doctor are looked up
                    // only to fill names; a missing match leaves the name empty instead of
                    // failing.
                    dscAll = Ifacade.GetRegisterClass(xmlFormEntity);
                    if (dscAll != null)
                    {
                        // The class id is an int, so it appears unquoted in the DataTable filter.
                        DataRow[] row1 = dscAll.Tables[0].Select("REGISTER_CLASS_ID=" +
                            xmlFormEntity.Regmodel.RegisterInfo.RegisterClassId.ToString());
                        if (row1.Length != 0)
                        {
                            regClassName = row1[0]["REGISTER_CLASS_NAME"].ToString();
                        }
                    }
                    rowArr = Ifacade.GetRegiseterDept(xmlFormEntity);
                    if (rowArr != null && rowArr.Length != 0)
                    {
                        foreach (DataRow d in rowArr)
                        {
                            // Department rows are compared as strings against the DepId text from
                            // the request, and when several rows match, the last one wins.
                            if (d["DEPT_ID"].ToString() == xmlFormEntity.Regmodel.RegisterInfo.DeptId)
                            {
                                deptName = d["DEPT_NAME"].ToString();
                            }
                        }
                    }
                    dscAll1 = Ifacade.GetRegDoc(xmlFormEntity);
                    if (dscAll1 != null)
                    {
                        DataRow[] row2 = dscAll1.Tables[0].Select("USER_SYS_ID='" +
                            xmlFormEntity.Regmodel.RegisterInfo.DocId + "'");
                        if (row2.Length != 0)
                        {
                            docName = row2[0]["UESR_NAME"].ToString();
                            postName = row2[0]["POST_TITLE_NAME"].ToString();
                        }
                    }
                    // The name lookups run before the reply is started, so an exception in them
                    // leads to the catch's failure reply even though ExecRegister already returned
                    // success.
                    sb.Append(GetBackXmlHeader("0", result.errMessage));
                    sb.Append("<ResultData>");

                    // ReceiptNo is RegisterInfo.RegisterId read from the entity after
                    // ExecRegister; SeeNo is empty, and SeeAddress carries the department name.
                    sb.Append("<ReceiptNo>" + xmlFormEntity.Regmodel.RegisterInfo.RegisterId.ToString()
                        + "</ReceiptNo><SeeNo></SeeNo><SeeAddress>" + deptName + "</SeeAddress>");
                    // A settle record is written only for DB payments and only after a successful
                    // registration, so other pay modes leave no settle record.
                    if (RegInfoPayMode == "DB")
                    {
                        objFactory.AddBanSettleRecord(xmlFormEntity.outPatId, payBankNo, payMoney, flowNo,
                        tradedatetime, BankSysId, "OpRegist", "5", "-1", 2, "");
                    };
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能执行：" + result.errMessage));
                    sb.Append("<ResultData>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "OpRegist", "执行挂号");
            return sb.ToString();
        }
        /// <summary>
        /// 查询缴费单概要信息
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryCostSummary(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                xmlFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                // The same pending-charge query is used by OpPay to decide whether there is
                // anything to charge.
                DataSet ds = objFactory.GetOutOrderChargeTmpCollent(xmlFormEntity);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append(GetBackXmlHeader("0", ""));
                    sb.Append("<ResultData><RecordList>");
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // CREATE_TIME goes through Convert.ToDateTime and back to text, so it
                        // appears in the server culture's default format, and a DBNull value
                        // throws InvalidCastException.
                        sb.Append("<RecordInfo><OrderDate>" + Convert.ToDateTime(ds.Tables[0].Rows[i]["CREATE_TIME"]).ToString() + "</OrderDate>");
                        sb.Append("<OrderID></OrderID><DeptName>" + ds.Tables[0].Rows[i]["BILL_DEPT_NAME"].ToString() + "</DeptName>");
                        sb.Append("<DoctorName>" + ds.Tables[0].Rows[i]["DOC_NAME"].ToString() + "</DoctorName>");
                        sb.Append("<OrderClass>" + ds.Tables[0].Rows[i]["INVOICE_NAME"].ToString() + "</OrderClass>");
                        // G0 uses the default general precision, so fees are not rounded to whole
                        // units; DBNull in GET_AMOUNT throws into the catch.
                        sb.Append("<OrderFee>" + Convert.ToDecimal(ds.Tables[0].Rows[i]["GET_AMOUNT"]).ToString("G0") + "</OrderFee>");
                        sb.Append("</RecordInfo>");
                    }
                    // RecordList is closed inside the success branch, so failure replies contain
                    // ResultData without any RecordList element.
                    sb.Append("</RecordList>");
                }
                else
                {
                    // Having no pending charges is reported as ResultCode 1 rather than as an
                    // empty success.
                    sb.Append(GetBackXmlHeader("1", "未能执行：没有要计费的费用"));
                    sb.Append("<ResultData>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryCostSummary", "查询缴费单概要信息");
            return sb.ToString();
        }
        /// <summary>
        /// 查询某缴费单明细费用项
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryCostDetail(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                xmlFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                // Only UserID and PatientID are read, so every pending charge line of the patient
                // is listed, with no narrowing by order.
                DataSet ds = objFactory.GetOutOrderChargeTemp(xmlFormEntity);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append(GetBackXmlHeader("0", ""));
                    sb.Append("<ResultData><RecordList>");
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        sb.Append("<RecordInfo><OrderDate>" + Convert.ToDateTime(ds.Tables[0].Rows[i]["CREATE_TIME"]).ToString() + "</OrderDate>");
                        sb.Append("<ItemName>" + ds.Tables[0].Rows[i]["CHARGE_NAME"].ToString() + "</ItemName>");
                        sb.Append("<ItemSpecs>" + ds.Tables[0].Rows[i]["SPEC"].ToString() + "</ItemSpecs>");
                        sb.Append("<ItemUnits>" + ds.Tables[0].Rows[i]["UNIT"].ToString() + "</ItemUnits>");
                        sb.Append("<ItemQty>" + ds.Tables[0].Rows[i]["QUANTITY"].ToString() + "</ItemQty>");
                        sb.Append("<ItemPrice>" + ds.Tables[0].Rows[i]["PRICE"].ToString() + "</ItemPrice>");
                        // AMOUNT is formatted with G0 like OrderFee, while PRICE and QUANTITY are
                        // written with their default ToString.
                        sb.Append("<Cost>" + Convert.ToDecimal(ds.Tables[0].Rows[i]["AMOUNT"]).ToString("G0") + "</Cost>");
                        sb.Append("</RecordInfo>");
                    }
                    sb.Append("</RecordList>");
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能执行：没有要计费的费用"));
                    sb.Append("<ResultData>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "QueryCostDetail", "查询某缴费单明细费用项");
            return sb.ToString();
        }
        /// <summary>
        /// 执行缴费
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string OpPay(string InpramXml)
        {
            string RegInfoPayMode = "-1";
            string payBankNo = "";
            decimal chargeMoney = 0;
            string flowNo = "";
            string tradedatetime = System.Convert.ToString(System.DateTime.Now);
            string BankSysId = "";
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            string payStr = "";
            string invoiceStr = "";
            bool res = false;
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);

                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                xmlFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                RegInfoPayMode = xmldoc.SelectSingleNode("/Request/PayMode").InnerText;
                // Amt is the amount the client reports. It is passed to ExchangeOutPay and to the
                // settle update on success, and it is not compared with the pending charges in
                // this method.
                chargeMoney = System.Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/Amt").InnerText);
                switch (RegInfoPayMode)
                {
                    case "DB":
                        // DB reads BankNo here, whereas OpRegist reads BankCardNo for the same pay
                        // mode.
                        payBankNo = xmldoc.SelectSingleNode("/Request/BankNo").InnerText;
                        try
                        {
                            // A missing FlowNo under DB is replaced by the user id plus a 14-digit
                            // yyyyMMddHHmmss timestamp, so user U1 gets U1 followed by 14 digits.
                            flowNo = xmldoc.SelectSingleNode("/Request/FlowNo").InnerText;
                        }
                        catch
                        {
                            flowNo = xmlFormEntity.UserSysId + System.DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    default:
                        // Pay modes other than DB always get a generated flow number, with
                        // milliseconds added, giving 17 timestamp digits after the user id.
                        flowNo = xmlFormEntity.UserSysId + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        break;
                };
                // The single payment goes into outPayMentModel on the entity that DoCash later
                // receives.
                xmlFormEntity.outPayMentModel.Add(ExchangeOutPay(RegInfoPayMode, payBankNo, chargeMoney));
                string errMsg = "";
                try
                {
                    // If a settle record already exists for this patient and flow number, the call
                    // ends at once: the reply says a matching transaction exists, no charge is
                    // made, and the early return skips the final log.
                    DataSet dsc1 = objFactory.SelectBanSettleRecord(xmlFormEntity.outPatId, flowNo);
                    if (dsc1!=null&&dsc1.Tables[0].Rows.Count>0)
                    {
                        sb.Append(GetBackXmlHeader("0","该患者已存在对应的交易记录，请查对！"));
                        sb.Append("<ResultData>");
                        sb.Append("</ResultData></Response>");
                        return sb.ToString();
                    }
                    // When there are no pending charges, DoCash is not called, and bOutParam keeps
                    // the instance created at the top; that instance's result then drives the
                    // branch below.
                    DataSet ds = objFactory.GetOutOrderChargeTmpCollent(xmlFormEntity);
                    if (ds == null || ds.Tables[0].Rows.Count == 0)
                    {
                    }
                    else
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            // errMsg gathers each pending row's executing department followed by
                            // 、, so rows A and B give A、B、, and the result is shown in
                            // DrugWindows.
                            errMsg = errMsg + ds.Tables[0].Rows[i]["EXE_DEPT_NAME"].ToString() + "、";
                        }
                        // A settle record with amount 0 is written before DoCash, so a later call
                        // with the same flow number finds it even if charging fails; below, it is
                        // updated with status 2 or 3.
                        objFactory.AddBanSettleRecord(xmlFormEntity.outPatId, "", 0m, flowNo
                            , System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BankSysId, "OpPay", "2", "-1", 1, "");
                        bOutParam = objFactory.DoCash(xmlFormEntity);
                    }
                }
                catch
                {
                    // An exception from the duplicate check, the settle insert or DoCash is logged
                    // with the reply built so far, and processing continues to the result check
                    // instead of stopping.
                    objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                  "OpPay", "执行缴费");
                }
                DataSet ds2 = null;
                // This check also covers the case where DoCash threw and was logged, because
                // bOutParam then still holds its earlier value.
                if (bOutParam.result == "1")
                {
                    string invioceStr = "";
                    // Invoice ids from DoCash are joined with commas: ids 101 and 102 give
                    // invioceStr "101,102,", and invoiceStr is the copy without the last comma. An
                    // empty id list makes Substring get length -1, which throws into the outer
                    // catch.
                    foreach (decimal d in bOutParam.invoiceMainIds)
                    {
                        invioceStr = invioceStr + d.ToString() + ",";
                    }
                    invoiceStr = invioceStr.Substring(0, invioceStr.Length - 1);
                    // Invoice codes from GetInvoiceInfo are joined the same way into payStr; with
                    // no rows, payStr stays empty and the trim below throws.
                    ds2 = objFactory.GetInvoiceInfo(xmlFormEntity);
                    if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds2.Tables[0].Rows)
                        {
                            payStr = payStr + dr["INVOICE_CODE"].ToString() + ",";
                        }
                    }
                    payStr = payStr.Substring(0, payStr.Length - 1);
                    sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                    sb.Append("<ResultData><ReceiptNo>" + invioceStr + "</ReceiptNo>");
                    // DrugWindows lists the departments gathered in errMsg, including its trailing
                    // 、.
                    sb.Append("<DrugWindows>请到已下科室：" + errMsg + "做检查或领取药品</DrugWindows>");
                    // The settle record is updated with status 2, the paid amount, the trimmed
                    // invoice ids and the invoice codes.
                    objFactory.UpdateBanSettleRecord(xmlFormEntity.outPatId, payBankNo, chargeMoney, flowNo, invoiceStr, 2, payStr);
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能执行：没有要计费的费用"));
                    sb.Append("<ResultData>");
                    // On failure the settle record gets status 3, with amount 0 and no invoice
                    // data.
                    objFactory.UpdateBanSettleRecord(xmlFormEntity.outPatId, payBankNo, 0m, flowNo, "", 3, "");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "OpPay", "执行缴费");
            return sb.ToString();
        }
        /// <summary>
        /// 住院账户预交金充值
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string ZYAddDeposit(string InpramXml)
        {
            string RegInfoPayMode = "-1";
            string payBankNo = "";
            decimal payMoney = 0;
            string flowNo = "";
            string tradedatetime = System.Convert.ToString(System.DateTime.Now);
            string BankSysId = "";
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            BankHisOutParam bOutParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            bool res = false;
            DataSet ds2 = null;
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                // HosNo identifies the inpatient stay, and GetPatInHosModelbyPatInHosCode resolves
                // it to the ids the prepay record needs.
                xmlFormEntity.PatInHosCode = xmldoc.SelectSingleNode("/Request/HosNo").InnerText;
                RegInfoPayMode = xmldoc.SelectSingleNode("/Request/PayMode").InnerText;
                payMoney = System.Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/Amt").InnerText);
                switch (RegInfoPayMode)
                {
                    case "DB":
                        payBankNo = xmldoc.SelectSingleNode("/Request/BankNo").InnerText;
                        // Unlike OpPay, DB here requires FlowNo: a missing node throws into the
                        // outer catch before any record is written.
                        flowNo = xmldoc.SelectSingleNode("/Request/FlowNo").InnerText;
                        break;
                    default:
                        // Other pay modes use the user id plus a millisecond timestamp as the flow
                        // number, the same scheme as OpPay.
                        flowNo = xmlFormEntity.UserSysId + System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
                        break;
                };
                bOutParam = objFactory.GetPatInHosModelbyPatInHosCode(xmlFormEntity);
                // The prepay record takes the stay and patient ids from the lookup and fixed
                // values for order number, type and the -1 ids; only Amount and CasherId come from
                // the request.
                xmlFormEntity.PrepayPara.PrepayRecordModel = new PrepayRecord();
                xmlFormEntity.PrepayPara.PrepayRecordModel.Amount = payMoney;
                xmlFormEntity.PrepayPara.PrepayRecordModel.CasherId = xmlFormEntity.UserSysId;
                xmlFormEntity.PrepayPara.PrepayRecordModel.PatInHosId = bOutParam.patInHosModel.PatInHosId;
                xmlFormEntity.PrepayPara.PrepayRecordModel.InPatId = bOutParam.patInHosModel.InPatId;
                xmlFormEntity.PrepayPara.PrepayRecordModel.IsSettle = false;
                xmlFormEntity.PrepayPara.PrepayRecordModel.OrderNo = 10;
                xmlFormEntity.PrepayPara.PrepayRecordModel.PrepayIdBack = -1;
                xmlFormEntity.PrepayPara.PrepayRecordModel.PrepayType = 2;
                xmlFormEntity.PrepayPara.PrepayRecordModel.SettleId = -1;
                xmlFormEntity.PrepayPara.PrepayRecordModel.TallySerial = -1;
                xmlFormEntity.PrepayPara.PrepayRecordModel.PrepayCode = "";
                // ExchangeOutPay is used here only to obtain the pay type for the prepayment
                // payment record, and its other fields are not copied.
                OutPayment payment = ExchangeOutPay(RegInfoPayMode, payBankNo, payMoney);
                PrepayPaymentRecord paymentmodel = new PrepayPaymentRecord();
                paymentmodel.Amount = payMoney;
                // BusinessNo carries the flow number, the same value later passed to
                // IsExistPrepayRecord and QueryPrepayRecord.
                paymentmodel.BusinessNo = flowNo;
                paymentmodel.CardCode = payBankNo;
                paymentmodel.PayTypeId = payment.PayType;
                xmlFormEntity.PrepayPara.PrepayPaymentRecordList.Add(paymentmodel);
                try
                {
                    // The duplicate check is keyed by stay id and flow number. A hit returns
                    // ResultCode 2 with the earlier record's SETTLE_CODE as ReceiptNo and skips
                    // the rest, including the final log.
                    DataSet dsc1 = objFactory.SelectBanSettleRecord(bOutParam.patInHosModel.PatInHosId, flowNo);
                    if (dsc1 != null && dsc1.Tables[0].Rows.Count > 0)
                    {
                        string invioceStr = dsc1.Tables[0].Rows[0]["SETTLE_CODE"].ToString();
                        sb.Append(GetBackXmlHeader("2", "该流水号已存在交易记录，请查对！"));
                        sb.Append("<ResultData><ReceiptNo>" + invioceStr + "</ReceiptNo>");
                        sb.Append("</ResultData></Response>");
                        return sb.ToString();
                    }
                    // The settle record is inserted with amount 0 before DoInPrepay so that the
                    // flow number is already recorded even if the deposit fails; it is updated to
                    // 2 or 3 afterwards.
                    objFactory.AddBanSettleRecord(bOutParam.patInHosModel.PatInHosId, "", 0m, flowNo
                        , System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "ZYAddDeposit", "3", "-1", 1, "");
                    bOutParam = objFactory.DoInPrepay(xmlFormEntity);
                }
                catch (Exception)
                {
                    // An exception from the check, the insert or DoInPrepay is logged and not
                    // rethrown, because the next step decides from the database whether the
                    // deposit exists.
                    objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                        "ZYAddDeposit", "住院预交金充值");
                }
                // Success is judged by IsExistPrepayRecord finding a prepay record for this stay
                // and flow number, not by bOutParam.result.
                res = objFactory.IsExistPrepayRecord(xmlFormEntity.PrepayPara.PrepayRecordModel.PatInHosId, flowNo, 0);
                ds2 = null;
                if (res)
                {
                    try
                    {
                        // The stored prepay record supplies PREPAY_CODE as the receipt number and
                        // TOTAL_PREPAY as the balance.
                        ds2 = objFactory.QueryPrepayRecord(xmlFormEntity, flowNo, 0);
                        if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
                        {
                            sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                            sb.Append("<ResultData><ReceiptNo>" + ds2.Tables[0].Rows[0]["PREPAY_CODE"].ToString() + "</ReceiptNo>");
                            sb.Append("<CardYuE>" + ds2.Tables[0].Rows[0]["TOTAL_PREPAY"].ToString() + "</CardYuE>");
                        }
                        // The settle record is marked 2 with the deposit amount, PREPAY_ID and
                        // PREPAY_CODE. This line indexes the first row directly, so a null or
                        // empty ds2 throws here and control moves to the catch.
                        objFactory.UpdateBanSettleRecord(xmlFormEntity.PrepayPara.PrepayRecordModel.PatInHosId,
                            "", paymentmodel.Amount, flowNo, ds2.Tables[0].Rows[0]["PREPAY_ID"].ToString(), 2, 
                            ds2.Tables[0].Rows[0]["PREPAY_CODE"].ToString());

                    }
                    catch (Exception)
                    {
                        // Inside the catch, a factory result of "0" is reported as a failed
                        // deposit, and the settle record is marked 3.
                        if (bOutParam.result == "0")
                        {
                            sb.Append(GetBackXmlHeader("1", "预交金充值失败：" + bOutParam.errMessage));
                            sb.Append("<ResultData>");
                            objFactory.UpdateBanSettleRecord(xmlFormEntity.PrepayPara.PrepayRecordModel.PatInHosId, "",
                                0m, flowNo, "",3, "");
                        }
                        else if (sb.Length == 0)
                        {
                            sb.Append(GetBackXmlHeader("0", bOutParam.errMessage));
                            sb.Append("<ResultData><ReceiptNo>" + bOutParam.businessNo + "</ReceiptNo>");
                            sb.Append("<CardYuE>" + bOutParam.Blance.ToString() + "</CardYuE>");
                            
                            string prepayId = "";
                            // ds2 may already hold the record if the exception came after the
                            // query, so PREPAY_ID is taken from it when present and left empty
                            // otherwise.
                            if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
                            {
                                prepayId = ds2.Tables[0].Rows[0]["PREPAY_ID"].ToString();
                            }
                            else
                            {
                                prepayId = "";
                            }
                            objFactory.UpdateBanSettleRecord(xmlFormEntity.PrepayPara.PrepayRecordModel.PatInHosId, "",
                                paymentmodel.Amount, flowNo, prepayId,
                               2, bOutParam.businessNo);
                        }
                    }
                }
                else
                {
                    // When no prepay record exists for the flow number, the deposit is reported as
                    // failed and the settle record is marked 3.
                    sb.Append(GetBackXmlHeader("1", "预交金充值失败：" + bOutParam.errMessage));
                    sb.Append("<ResultData>");
                    objFactory.UpdateBanSettleRecord(xmlFormEntity.PrepayPara.PrepayRecordModel.PatInHosId, "",
                                0m, flowNo, "",3, "");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "ZYAddDeposit", "住院账户预交金充值");
            return sb.ToString();

        }
        /// <summary>
        /// 查询预交金充值记录
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string ZYQueryAddBalanceRecord(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            BankHisOutParam bOutParam = new BankHisOutParam();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                xmlFormEntity.PatInHosCode = xmldoc.SelectSingleNode("/Request/HosNo").InnerText;
                // The stay is resolved from HosNo, and its PatInHosId is set on the entity before
                // QueryPatPrepayRecords runs.
                bOutParam = objFactory.GetPatInHosModelbyPatInHosCode(xmlFormEntity);
                xmlFormEntity.patInHosId = bOutParam.patInHosModel.PatInHosId;
                DataSet ds = objFactory.QueryPatPrepayRecords(xmlFormEntity);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append(GetBackXmlHeader("0", ""));
                    sb.Append("<ResultData><RecordList>");
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        // Detail rows are fetched by PREPAY_ID for each deposit, and only the
                        // first detail row supplies PayMode and BankNo. A deposit with no detail
                        // rows throws IndexOutOfRangeException, and the whole reply becomes a
                        // failure.
                        xmlFormEntity.prePayId = Convert.ToDecimal(ds.Tables[0].Rows[i]["PREPAY_ID"].ToString());
                        DataSet dsdea = objFactory.QueryPatPrepayRecordsDeaById(xmlFormEntity);
                        sb.Append("<RecordInfo><PayMode>" + dsdea.Tables[0].Rows[0]["PAY_TYPE_NAME"].ToString() + "</PayMode>");
                        sb.Append("<BankNo>" + dsdea.Tables[0].Rows[0]["CARD_CODE"].ToString() + "</BankNo>");
                        // Money is AMOUNT with G0 formatting, so the value is not rounded.
                        sb.Append("<Money>" + Convert.ToDecimal(ds.Tables[0].Rows[i]["AMOUNT"]).ToString("G0") + "</Money>");
                        sb.Append("<ReceiptNo>" + ds.Tables[0].Rows[i]["PREPAY_CODE"].ToString() + "</ReceiptNo>");
                        sb.Append("<DateTime>" + ds.Tables[0].Rows[i]["CREATE_TIME"].ToString() + "</DateTime>");
                        sb.Append("<UserID>" + ds.Tables[0].Rows[i]["CASHER_ID"].ToString() + "</UserID>");
                        sb.Append("</RecordInfo>");
                    }
                    sb.Append("</RecordList>");
                }
                else
                {
                    // A stay with no deposit rows is reported with ResultCode 1.
                    sb.Append(GetBackXmlHeader("1", "未能执行：该患者没有预交金记录"));
                    sb.Append("<ResultData>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData>");
            }
            sb.Append("</ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "ZYQueryAddBalanceRecord", "查询预交金充值记录");
            return sb.ToString();
        }
        /// <summary>
        /// 获取住院病人基本信息
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string ZYQueryPatientInfo(string InpramXml)
        {
            XmlDocument xmldoc = new XmlDocument();
            WebServiceXmlFormEntity xmlFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace objFactory = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            BankHisOutParam bOutParam = new BankHisOutParam();
            try
            {
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(InpramXml);
                xmlFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                xmlFormEntity.PatInHosCode = xmldoc.SelectSingleNode("/Request/HosNo").InnerText;
                // Only the first row returned by GetPatInHosInfo is used, even when more come
                // back.
                DataSet ds = objFactory.GetPatInHosInfo(xmlFormEntity);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append(GetBackXmlHeader("0", ""));
                    sb.Append("<ResultData><PatInfo>");
                    // Status is the raw PAT_IN_STATUS value, while StatusExplain in this branch is
                    // always 有效卡.
                    sb.Append("<Status>" + ds.Tables[0].Rows[0]["PAT_IN_STATUS"].ToString() + "</Status><StatusExplain>有效卡</StatusExplain>");
                    sb.Append("<Birthday>" + Convert.ToDateTime(ds.Tables[0].Rows[0]["BIRTHDATE"]).ToString("yyyy-MM-dd") + "</Birthday>");
                    sb.Append("<IDCardNo>" + ds.Tables[0].Rows[0]["PAT_IDCARD"].ToString() + "</IDCardNo>");
                    sb.Append("<PatientName>" + ds.Tables[0].Rows[0]["IN_PAT_NAME"].ToString() + "</PatientName>");
                    sb.Append("<HosNo>" + ds.Tables[0].Rows[0]["PAT_IN_HOS_CODE"].ToString() + "</HosNo>");
                    // PREPAY_LEFT is written as AccBalance, and Convert.ToDecimal on a DBNull
                    // value throws into the catch.
                    sb.Append("<AccBalance>" + Convert.ToDecimal(ds.Tables[0].Rows[0]["PREPAY_LEFT"]).ToString("G0") + "</AccBalance>");
                    sb.Append("<Sex>" + ds.Tables[0].Rows[0]["SEX_NAME"].ToString() + "</Sex>");
                    sb.Append("<TEL>" + ds.Tables[0].Rows[0]["TELPHONE"].ToString() + "</TEL>");
                    sb.Append("<Nation>" + ds.Tables[0].Rows[0]["NATION_NAME"].ToString() + "</Nation>");
                    sb.Append("<CreateDate>" + ds.Tables[0].Rows[0]["PAT_IN_TIME"].ToString() + "</CreateDate>");
                }
                else
                {
                    sb.Append(GetBackXmlHeader("1", "未能执行：没有该住院号对应的患者信息"));
                    // Failure replies still open PatInfo so that the shared closing tags below
                    // match.
                    sb.Append("<ResultData><PatInfo>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message));
                sb.Append("<ResultData><PatInfo>");
            }
            sb.Append("</PatInfo></ResultData></Response>");
            objFactory.AddBanServiceLog(InpramXml, sb.ToString(), xmlFormEntity.UserSysId,
                "ZYQueryPatientInfo", "获取住院病人基本信息");
            return sb.ToString();
        }
        /// <summary>
        /// 转换性别关键词 
        /// </summary>
        /// <param name="sexName"></param>
        /// <returns></returns>
        public int ExchangeSex(string sexName)
        {
            // The result starts at -1, so a name that matches no row returns -1.
            int sexId = -1;
            IDictListDAL dictdal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            DataSet ds = dictdal.SelectAllSex();
            // Rows are scanned in the order SelectAllSex returns them, and the first SEX_NAME
            // containing the input wins; an empty input matches the first row because IndexOf of
            // an empty string is 0.
            foreach (DataRow d in ds.Tables[0].Rows)
            {
                if (d["SEX_NAME"].ToString().IndexOf(sexName) >= 0)
                {
                    sexId = Convert.ToInt32(d["SEX_ID"]);
                    break;
                }
            }
            return sexId;
        }
        /// <summary>
        /// 得到对应支付方式
        /// </summary>
        /// <param name="payMode"></param>
        /// <returns></returns>
        public OutPayment ExchangeOutPay(string payMode,string cardNo, decimal chargeFee)
        {
            // Maps the request's pay mode to an OutPayment that carries the card number, the whole
            // fee as InAmount, OutAmount 0 and invoice printing on; SelectAllPaytype receives 1
            // for mode "0", 3 for DB and 2 for CA.
            IDictListDAL dictdal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            switch (payMode)
            {
                //现金支付
                case "0":
                    OutPayment payment1 = new OutPayment()
                    {
                        PayType = dictdal.SelectAllPaytype(1),
                        UsageType = 1,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount=0
                    };
                    return payment1;
                //借记卡
                case "DB":
                    OutPayment payment2 = new OutPayment()
                    {
                        PayType = dictdal.SelectAllPaytype(3),
                        UsageType = 3,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true
                        ,OutAmount = 0
                    };
                    return payment2;
                //信用卡
                case "CA":
                    // CA uses UsageType 3, the same as DB, and differs only in the pay type it
                    // looks up.
                    OutPayment payment3 = new OutPayment()
                    {
                        PayType = dictdal.SelectAllPaytype(2),
                        UsageType = 3,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true
                        ,
                        OutAmount = 0
                    };
                    return payment3;
            }
            // Any other mode, including the default "-1", returns an OutPayment with default field
            // values.
            return new OutPayment();
        }
        /// <summary>
        /// 得到对应支付方式
        /// </summary>
        /// <param name="payMode"></param>
        /// <returns></returns>
        public OutPrepayPaymentRecord ExchangeOutPrePay(string payMode, string cardNo, decimal chargeFee)
        {
            // Only DB is mapped, filling pay type, amount and card code; every other mode returns
            // a record with default values.
            IDictListDAL dictdal = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            switch (payMode)
            {
                //借记卡
                case "DB":
                    OutPrepayPaymentRecord payment2 = new OutPrepayPaymentRecord()
                    {
                        PayTypeId = dictdal.SelectAllPaytype(3),
                        Amount = chargeFee,
                        CardCode= cardNo
                    };
                    return payment2;
            }
            return new OutPrepayPaymentRecord();
        }
        /// <summary>
        ///  返回头部
        /// </summary>
        /// <param name="FunCode"></param>
        /// <param name="ResultMsg"></param>
        /// <returns></returns>
        public string GetBackXmlHeader(string FunCode, string ResultMsg)
        {
            // Builds the XML declaration plus an opened Response element holding ResultCode and
            // ErrorMsg, leaving Response open so that callers append ResultData and the closing
            // tags.
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            // A null message becomes empty, and both values are placed into the text exactly as
            // passed.
            sb.Append("<Response><ResultCode>" + FunCode + "</ResultCode><ErrorMsg>" + (ResultMsg == null ? "" : ResultMsg) + "</ErrorMsg>");
            return sb.ToString();
        }
    }
}
