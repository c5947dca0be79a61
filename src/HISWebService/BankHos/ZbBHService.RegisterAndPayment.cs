/*
 * Serves a bank-side client through XML strings. Each public method loads the request, reads
 * fields under /data/dataset/row and calls the HIS back end through BankHisFactoryInterFace to
 * look up patients, sign bank cards, register, charge outpatient bills, recharge card accounts or
 * take inpatient deposits, then returns a reply built by string concatenation. XmlHeader opens a
 * single row, so every branch must append the closing row, dataset and data tags itself. The
 * payment methods run in a fixed order: check the transaction number against bank settle records,
 * write a pending record, run the charge, then update that record. Errors become errorMsg text,
 * and most methods log the request and reply through AddBanServiceLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using ZYHISModel;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISBLLComm.Out;
using System.Data;
using ZYUtilTools;
using System.Xml;
using ZYHISDAL;
using ZYHISDAL.DICT;
using System.Globalization;
using ZYHISModel.ReimInterface;

namespace HISWebService.BankHos
{
    // 注意: 使用“重构”菜单上的“重命名”命令，可以同时更改代码、svc 和配置文件中的类名“ZbBHService”。
    public partial class ZbBHService : IZbBHService
    {
        #region 银行服务接口

        #region 连通测试和特殊处理
        /// <summary>
        /// 连通测试
        /// </summary>
        /// <returns></returns>
        public void DoWork()
        {
            // Nothing is read or written, so a successful call only shows that the service
            // endpoint answers and the contract can be invoked.
            return;
        }
        #endregion

        #region 挂号

        /// <summary>
        /// 根据病人卡号获取病人信息(医保+ 就诊卡号 + 门诊号+签约卡号)
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryPatientInfo(string InpramXml)
        {
            // A new document is loaded on every call and nothing is kept between calls, so each
            // request must carry all the fields the method reads.
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            // With no resolver, loading the bank's XML does not fetch external DTDs or entities
            // referenced in the request.
            xmldom.XmlResolver = null;
            // webModel is the one parameter object passed to every BankHisFactoryInterFace call
            // here; which of its fields are set decides which lookup the back end performs.
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            // A missing request node makes SelectSingleNode return null, so reading InnerText
            // throws; the catch below turns that into a 参数错误 reply instead of letting it escape to
            // the caller.
            try
            {
                xmldom.LoadXml(InpramXml);
                // The nested patient object must exist before the switch, because card types 2 and
                // 3 write into it.
                webModel.outPat = new OutPAT();
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                string cardType = xmldom.SelectSingleNode("/data/dataset/row/CardType").InnerText;//获取卡类别 ，1： 医保卡号 2：就诊卡号 3：门诊号 4：交易流水号 5：身份证
                string cardCode = xmldom.SelectSingleNode("/data/dataset/row/CardCode").InnerText;//获取卡的号码
                // Only types 2, 3 and 5 fill in an identifier. Types 1, 4, 6 and any unlisted
                // value leave webModel with just UserSysId, and what GetOutPatInfo then returns is
                // up to the back end.
                switch (cardType)
                {
                    case "1":
                        break;
                    case "2":
                        // The card number goes both onto the nested patient and onto the top-level
                        // OutPatCode, which is the field QueryPatientInfoByCardNo sets on its own
                        // before calling the same GetOutPatInfo.
                        webModel.outPat.OutPatCode = cardCode;
                        webModel.OutPatCode = cardCode;
                        break;
                    case "3":
                        webModel.outPat.MedNo = cardCode;
                        break;
                    case "4":
                        break;
                    case "5":
                        // An ID card number is carried on webModel.idCardNo, not on the nested
                        // patient object.
                        webModel.idCardNo = cardCode;
                        break;
                    case "6":
                        break;

                }
                backParam = webservice.GetOutPatInfo(webModel);
                // The back end reports a found patient with result "1"; any other value carries
                // its reason in errMessage, which is passed through unchanged.
                if (backParam.result == "1")
                {
                    sb.Append(XmlHeader());
                    // CardCode echoes whatever number the caller sent, whichever card type it was.
                    sb.Append("<CardCode>" + cardCode + "</CardCode>");
                    sb.Append("<Name>" + backParam.outPat.PatName + "</Name>");
                    sb.Append("<Gender>" + backParam.outPat.SexName + "</Gender>");
                    // The birth date is cut to yyyy-MM-dd, so any time part stored with it is
                    // dropped.
                    sb.Append("<DOB>" + backParam.outPat.Birthdate.ToString("yyyy-MM-dd") + "</DOB>");
                    // IDType, chargeType and identity are always sent empty, so every success
                    // reply has the same set of elements.
                    sb.Append("<IDType></IDType>");
                    // PatientID carries OutPatId, the value that later calls such as OpRegist and
                    // ConfirmPayBillByBankCard expect in their own PatientID node.
                    sb.Append("<PatientID>" + backParam.outPat.OutPatId.ToString() + "</PatientID>");
                    sb.Append("<chargeType></chargeType>");
                    sb.Append("<identity></identity>");
                    sb.Append("<errorMsg></errorMsg>");
                    sb.Append("</row></dataset></data>");
                }
                else
                {
                    sb.Append(XmlHeader());
                    sb.Append("<errorMsg>" + backParam.errMessage + "</errorMsg>");
                    sb.Append("</row></dataset></data>");
                }
            }
            catch (Exception ex)
            {
                // Clearing drops any half-built reply, so the caller gets exactly one row holding
                // the exception message and never a mix of success fields and error.
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<errorMsg>参数错误：" + ex.Message + "</errorMsg>");
                sb.Append("</row></dataset></data>");
            }
            // The log call sits after the try/catch so both success and failure are recorded; if
            // parsing failed before UserSysId was read, the log gets whatever value webModel holds
            // by default.
            webservice.AddBanServiceLog(InpramXml, sb.ToString(), webModel.UserSysId, "QueryPatientInfo", "根据就诊卡号、签约卡号或医保卡号获取病人信息");

            return sb.ToString();
        }

        /// <summary>
        /// 获取科室信息
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryClinicDept(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webService = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // The department list comes back as a plain DataRow array rather than a DataSet;
                // each row becomes one reply row.
                DataRow[] rowArray = webService.GetRegiseterDept(webModel);
                if (rowArray != null && rowArray.Length > 0)
                {
                    // Multi-row replies write the declaration and opening tags by hand, because
                    // XmlHeader already opens a single row.
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    foreach (DataRow row in rowArray)
                    {
                        sb.Append("<row>");

                        // SectionCode carries DEPT_ID, the value that QuerySectionRegProDocName
                        // and OpRegist later read back from their own SectionCode node.
                        sb.Append("<SectionCode>" + row["DEPT_ID"].ToString() + "</SectionCode>");
                        sb.Append("<SectionName>" + row["DEPT_NAME"].ToString() + "</SectionName>");
                        // Position and description are not taken from the data and are always
                        // empty.
                        sb.Append("<SectionPosition></SectionPosition>");
                        sb.Append("<SectionDesc></SectionDesc>");
                        sb.Append("</row>");
                    }
                    sb.Append("</dataset></data>");
                }
                else
                {
                    // A null or empty list gives one empty row with no errorMsg element, so the
                    // caller sees an empty department rather than an error.
                    sb.Append(XmlHeader());

                    sb.Append("</row></dataset></data>");
                }
            }
            catch (Exception ex)
            {
            }
            webService.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QueryClinicDept", "获取科室信息");
            return sb.ToString();
        }
        /// <summary>
        /// 根据科室获取挂号类别及专家姓名
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QuerySectionRegProDocName(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webService = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // SectionCode in the request is the DEPT_ID sent by QueryClinicDept; GetRegDoc
                // uses it to filter the doctors of that department.
                webModel.Regmodel.RegisterInfo.DeptId = xmldom.SelectSingleNode("/data/dataset/row/SectionCode").InnerText;

                DataSet getDataSet = webService.GetRegDoc(webModel);
                // Only the first table of the result is read; each of its rows is one register
                // class and doctor pair, and each becomes one reply row.
                if (getDataSet != null && getDataSet.Tables[0].Rows.Count > 0)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    for (int i = 0; i < getDataSet.Tables[0].Rows.Count; i++)
                    {
                        sb.Append("<row>");

                        // RegSpecies and DrCode carry REGISTER_CLASS_ID and USER_SYS_ID, which
                        // OpRegist reads back from nodes of the same names when the patient books.
                        sb.Append("<RegSpecies>" + getDataSet.Tables[0].Rows[i]["REGISTER_CLASS_ID"].ToString() + "</RegSpecies>");
                        sb.Append("<DrCode>" + getDataSet.Tables[0].Rows[i]["USER_SYS_ID"].ToString() + "</DrCode>");
                        sb.Append("<DrName>" + getDataSet.Tables[0].Rows[i]["UESR_NAME"].ToString() + "</DrName>");

                        //获取挂号费用
                        webModel.Regmodel.RegisterInfo.RegisterClassId = int.Parse(getDataSet.Tables[0].Rows[i]["REGISTER_CLASS_ID"].ToString());
                        // The register class and doctor on webModel are overwritten on every
                        // iteration, so the QueryRegisterInfo call below prices the current row
                        // and not a previous one.
                        webModel.Regmodel.RegisterInfo.DocId = getDataSet.Tables[0].Rows[i]["USER_SYS_ID"].ToString();
                        sb.Append("<DrIntro></DrIntro>");
                        // TimeInterval, RegFlag and ClinicFee are fixed at 3, 1 and 0 for every
                        // row and do not depend on the data.
                        sb.Append("<TimeInterval>3</TimeInterval>");
                        // The fee is the businessAmount that QueryRegisterInfo returns for the
                        // class and doctor just set, so there is one back-end call per doctor row.
                        decimal regfee = webService.QueryRegisterInfo(webModel).businessAmount;
                        sb.Append("<RegFlag>1</RegFlag>");
                        sb.Append("<RegFee>" + regfee.ToString() + "</RegFee>");
                        sb.Append("<ClinicFee>0</ClinicFee>");
                        sb.Append("<errorMsg></errorMsg>");
                        sb.Append("</row>");
                    }
                    sb.Append("</dataset></data>");
                }
                else
                {
                    // An empty result gives a single row with every field empty and the message in
                    // errorMsg.
                    sb.Append(XmlHeader());
                    sb.Append("<RegSpecies></RegSpecies>");
                    sb.Append("<DrCode></DrCode>");
                    sb.Append("<DrName></DrName>");
                    sb.Append("<DrIntro></DrIntro>");
                    sb.Append("<TimeInterval></TimeInterval>");
                    sb.Append("<RegFlag></RegFlag>");
                    sb.Append("<RegFee></RegFee>");
                    sb.Append("<ClinicFee></ClinicFee>");
                    sb.Append("<errorMsg>此科室医生为空</errorMsg>");
                    sb.Append("</row>");
                    sb.Append("</dataset></data>");
                }

            }
            catch (Exception ex)
            {
                // The error reply keeps the same field list as the empty case, with the exception
                // text as errorMsg, so callers parse both the same way.
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<RegSpecies></RegSpecies>");
                sb.Append("<DrCode></DrCode>");
                sb.Append("<DrName></DrName>");
                sb.Append("<DrIntro></DrIntro>");
                sb.Append("<TimeInterval></TimeInterval>");
                sb.Append("<RegFlag></RegFlag>");
                sb.Append("<RegFee></RegFee>");
                sb.Append("<ClinicFee></ClinicFee>");
                sb.Append("<errorMsg>" + ex.Message + "</errorMsg>");
                sb.Append("</row>");
                sb.Append("</dataset></data>");
            }
            webService.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QuerySectionRegProDocName", "根据科室获取挂号类别及专家姓名");
            return sb.ToString();
        }

        /// <summary>
        /// 该方法用于确认挂号，并返回挂号序号，需要支付方式枚举
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string OpRegist(string InparmXml)
        {
            DataSet RegisterClassDataSet = new DataSet();
            DataRow[] drArray = null;
            string RegisterClassName = "";
            DataSet DocDataSet = new DataSet();
            string DeptName = "";
            string DocName = "";
            string DocLevel = "";
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webService = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            try
            {
                // Every node read before the payment switch is required; a missing one throws and
                // ends in the 参数异常 reply without anything being registered.
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // PatientID must parse as a decimal; the same value is set on webModel.outPatId
                // here and on outPat.OutPatId a few lines below.
                webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
                webModel.Regmodel.RegisterInfo.DeptId = xmldom.SelectSingleNode("/data/dataset/row/SectionCode").InnerText;
                webModel.Regmodel.RegisterInfo.DocId = xmldom.SelectSingleNode("/data/dataset/row/DrCode").InnerText;
                // These register fields are fixed for bank registrations: -1 for EMR charge and
                // register type, an empty EMR code, status 0 and source 1.
                webModel.Regmodel.RegisterInfo.EmrCharge = -1;
                webModel.Regmodel.RegisterInfo.OutEmrCode = "";
                // The register time is the server's current time, unlike RegistPaperNum, which
                // uses the scheduled time of a number from the pool.
                webModel.Regmodel.RegisterInfo.RegisterTime = DateTime.Now;
                webModel.Regmodel.RegisterInfo.OperatorId = webModel.UserSysId;
                webModel.Regmodel.RegisterInfo.RegisterTypeId = -1;
                webModel.Regmodel.RegisterInfo.RegisterStatus = 0;
                webModel.Regmodel.RegisterInfo.RegisterSource = 1;
                // RegSpecies must be an integer register class id, as sent by
                // QuerySectionRegProDocName.
                webModel.Regmodel.RegisterInfo.RegisterClassId = int.Parse(xmldom.SelectSingleNode("/data/dataset/row/RegSpecies").InnerText);
                webModel.outPat.OutPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);

                //为当前的支付方式付费方式 
                string payMode = "-1";
                string cardNo = "";
                decimal chargeFee = 0;
                string backNum = "";
                string backTime = "1900-01-01 00:00:00";
                string posId = "";
                // tranType picks the payment path: "2" reads BankNo and the optional traceNum, "0"
                // reads CardNo, "CA" uses no card. Any other value leaves cardNo empty, and
                // ExchangeOutPay then returns a default OutPayment.
                payMode = xmldom.SelectSingleNode("/data/dataset/row/tranType").InnerText;
                // RegFee is the amount charged exactly as the caller sent it; it is not compared
                // with the fee QueryRegisterInfo would return.
                chargeFee = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/RegFee").InnerText);
                switch(payMode)
                {
                    case "2":
                        //POS机支付的时候
                        cardNo = xmldom.SelectSingleNode("/data/dataset/row/BankNo").InnerText;
                        // traceNum is optional for POS payments; when the node is absent backNum
                        // stays empty and the settle record is written without it.
                        try
                        {
                            backNum = xmldom.SelectSingleNode("/data/dataset/row/traceNum").InnerText;
                        }
                        catch
                        {

                        }
                        break;
                    case "CA":
                        cardNo = "";
                        break;
                    case "0":
                        //卡支付的时候
                        cardNo = xmldom.SelectSingleNode("/data/dataset/row/CardNo").InnerText;
                        break;
                }
                // tranDateTime and termId are optional for every payment mode; a missing node
                // keeps the defaults set above.
                try
                {
                    backTime = xmldom.SelectSingleNode("/data/dataset/row/tranDateTime").InnerText;
                }
                catch
                {
                    backTime = "1900-01-01 00:00:00";
                }
                try
                {
                    posId = xmldom.SelectSingleNode("/data/dataset/row/termId").InnerText;
                }
                catch
                {
                    posId = "";
                }

                //添加付费方式
                webModel.Regmodel.PayList.Add(ExchangeOutPay(payMode, cardNo, chargeFee));
                IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
                // ExecRegister receives the whole webModel; the register code and id written into
                // the reply are read back from webModel.Regmodel.RegisterInfo after this call.
                backParam = webservice.ExecRegister(webModel);
                if (backParam.result == "1")
                {

                    // The register class name is found by filtering the class table on the integer
                    // RegisterClassId taken from the request.
                    RegisterClassDataSet = webservice.GetRegisterClass(webModel);
                    if (RegisterClassDataSet != null)
                    {
                       DataRow[] drClassArray = RegisterClassDataSet.Tables[0].Select("REGISTER_CLASS_ID=" + webModel.Regmodel.RegisterInfo.RegisterClassId);
                       if (drClassArray.Length > 0)
                       {
                          RegisterClassName = drClassArray[0]["REGISTER_CLASS_NAME"].ToString();
                       }
                    }

                    if (drArray != null && drArray.Length > 0)
                    {
                        foreach (DataRow dr in drArray)
                        {
                            if (dr["DEPT_ID"].ToString() == webModel.Regmodel.RegisterInfo.DeptId)
                            {
                                DeptName = dr["DEPT_NAME"].ToString();
                            }
                        }
                    }
                    // GetRegDoc is filtered by the DeptId still set on webModel from the request,
                    // and the doctor is then picked by USER_SYS_ID.
                    DocDataSet = webservice.GetRegDoc(webModel);
                    if (DocDataSet != null)
                    {
                      DataRow[] drDocArray = DocDataSet.Tables[0].Select("USER_SYS_ID=" + webModel.Regmodel.RegisterInfo.DocId);
                      if (drDocArray.Length > 0)
                      {
                        DocName = drDocArray[0]["UESR_NAME"].ToString();
                        DocLevel = drDocArray[0]["POST_TITLE_NAME"].ToString();
                      }
                    }
                    //写门诊三方费用结算表记录,sql语句固定条件
                    sb.Append(XmlHeader());
                    // RegPaperNum is the register code and RegOrderNum the register id, both as
                    // left on webModel by ExecRegister.
                    sb.Append("<RegPaperNum>" + webModel.Regmodel.RegisterInfo.RegisterCode + "</RegPaperNum>");
                    sb.Append("<RegOrderNum>" + webModel.Regmodel.RegisterInfo.RegisterId.ToString() + "</RegOrderNum>");
                    sb.Append("<errorMsg></errorMsg>");
                    // Only POS payments write a bank settle record here, and it is written once
                    // with type "5" and status argument 2, without the pending record (status
                    // argument 1) that the charge and recharge methods write first.
                    if(payMode=="2")
                    {
                        try
                        {
                            webService.AddBanSettleRecord(webModel.outPatId, cardNo, chargeFee, backNum, backTime, posId, "OpRegist", "5", "-1", 2, "");
                        }
                        catch (Exception)
                        {
                            // 挂号与缴费已完成，保留成功应答
                        }
                    }
                }
                else
                {
                    // A refused registration carries the back-end errMessage and no register
                    // numbers.
                    sb.Append(XmlHeader());
                    sb.Append("<errorMsg>" + backParam.errMessage + "</errorMsg>");
                }
                // Both branches share this closing, so neither may close the row itself.
                sb.Append("</row></dataset></data>");
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                // Parse and lookup errors are prefixed with 参数异常, which distinguishes them from a
                // registration the back end refused.
                sb.Append("<errorMsg>参数异常：" + ex.Message + "</errorMsg>");
                sb.Append("</row></dataset></data>");
            }
            webService.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "OpRegist", "确认挂号");
            return sb.ToString();
        }



        /// <summary>
        /// 病人身份检索(初诊、复诊)   根据身份证号调用his中判断是否初诊方法
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryPatientIsFristReg(string InparmXml)
        {

            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webService = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            // The nested patient object is created before the try, so it exists even when parsing
            // fails.
            webModel.outPat = new OutPAT();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // The lookup key is the ID card number sent as IDCode.
                webModel.idCardNo = xmldom.SelectSingleNode("/data/dataset/row/IDCode").InnerText;
                DataSet getDataSet = webService.QueryPatRecordsByIdNo(webModel);
                // A patient counts as known only when the first returned row has an OUT_PAT_ID
                // that parses as a positive integer; any other result gives an empty PatientID.
                if (getDataSet.Tables[0].Rows.Count > 0&&int.Parse(getDataSet.Tables[0].Rows[0]["OUT_PAT_ID"].ToString())>0 && getDataSet != null)
                {
                    sb.Append(XmlHeader());
                    sb.Append("<PatientID>" + getDataSet.Tables[0].Rows[0]["OUT_PAT_ID"] + "</PatientID>");
                    sb.Append("<errorMsg></errorMsg>");
                }
                else
                {
                    sb.Append(XmlHeader());
                    // An empty PatientID with an empty errorMsg is the answer for an ID card
                    // without an HIS record, as distinct from an error reply.
                    sb.Append("<PatientID></PatientID>");
                    sb.Append("<errorMsg></errorMsg>");
                }
                
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<PatientID></PatientID>");
                sb.Append("<errorMsg>参数异常：" + ex.Message + "</errorMsg>");
            }
            // The closing tags are appended here for every branch, including the catch, so none of
            // the branches closes the row.
            sb.Append("</row></dataset></data>");
            webService.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QueryPatientIsFristReg", "病人身份检索(初诊、复诊)");
            return sb.ToString();
        }
        #endregion

        #region 缴费
        /// <summary>
        /// 根据病人身份证信息在HIS中建档
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string CreateCardAddPosit(string InpramXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();
            StringBuilder sb = new StringBuilder();
            // The value is replaced from configuration further down, so this initial value is only
            // what the variable holds until then.
            string IsGetAddressByIdCard = "0";//标识是否通过身份证号号获取病人信息 0 默认医保身份证区域 1 通过身份证实际区域

            // Loading happens outside the try, so malformed XML throws out of the method without a
            // reply or a log entry.
            xmldom.LoadXml(InpramXml);
            try
            {
                webModel.outPat = new OutPAT();
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                // PatientCard becomes the new patient's card number; after creation the patient is
                // looked up again by it to obtain the generated id.
                webModel.outPat.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/PatientCard").InnerText;
                webModel.outPat.PatName = xmldom.SelectSingleNode("/data/dataset/row/PatientName").InnerText;//姓名
                // PatientGender must be an integer code and DOB a value Convert.ToDateTime can
                // parse; either failing ends in the 参数错误 reply.
                webModel.outPat.Sex = int.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientGender").InnerText);//性别
                webModel.outPat.Birthdate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/DOB").InnerText);//DOB， 
                webModel.outPat.PatIdcard = xmldom.SelectSingleNode("/data/dataset/row/IDCode").InnerText;//身份证号
                
                //增加可配置开关，从身份证获取地址信息选项
                IsGetAddressByIdCard = ConfigMZSK.GetConfigValueForValue("PatEditSet", "IsGetAddressByIdCard");
                if (IsGetAddressByIdCard == "1")
                {
                    // For an IDCode starting 110105 this branch gives province 11000, city 11010
                    // and town 110105. An IDCode shorter than six characters makes Substring throw
                    // and ends in the error reply.
                    webModel.outPat.ProvinceId = webModel.outPat.PatIdcard.Substring(0, 2) + "000";//身份证前2位加添加0 省id，默认通过身份证获取，不可修改                    
                    webModel.outPat.CityId = webModel.outPat.PatIdcard.Substring(0, 4) + "0";//身份证前4位加添加0 市id，默认通过身份证获取，不可修改                 
                    webModel.outPat.TownId = webModel.outPat.PatIdcard.Substring(0, 6);//身份证前6位  区id，默认通过身份证获取，不可修改  
                }
                else
                {
                    // For the same IDCode start 110105 this branch gives province 110000000, city
                    // 110101000 and town 110105000.
                    webModel.outPat.ProvinceId = webModel.outPat.PatIdcard.Substring(0, 2) + "0000000";//身份证前2位加添加0 省id，默认通过身份证获取，不可修改                    
                    webModel.outPat.CityId = webModel.outPat.PatIdcard.Substring(0, 4) + "01000";//身份证前4位加添加0 市id，默认通过身份证获取，不可修改                 
                    webModel.outPat.TownId = webModel.outPat.PatIdcard.Substring(0, 6) + "000";//身份证前6位  区id，默认通过身份证获取，不可修改  
                }
                try
                {
                    // Any failure reading ChargeClassId, whether the node is missing or not an
                    // integer, falls back to 10001.
                    webModel.outPat.ChargeClassId = Convert.ToInt32(xmldom.SelectSingleNode("/data/dataset/row/ChargeClassId").InnerText);
                }
                catch (Exception ex)
                {
                    //默认为自费
                    webModel.outPat.ChargeClassId = 10001;
                }
               
                webModel.outPat.Telphone = xmldom.SelectSingleNode("/data/dataset/row/PhoneNum").InnerText;//电话号码
                // This dictionary object is built on the HIS object for the operator and is used
                // only to store the free-text address.
                DictBL bll = new DictBL(HisDictType.CategorySex, null, webservice.GetHisObject(webModel));
                string Detail = xmldom.SelectSingleNode("/data/dataset/row/Address").InnerText;
                // AddAddress stores the Address text and returns the new address id, which becomes
                // the patient's AddressId after conversion to int.
                string AddressId = bll.AddAddress(Detail).ToString();
                webModel.outPat.AddressId = Convert.ToInt32(AddressId);//2017-05-19从HIS中获取地址，然后在his中添加


                // A new patient starts with zero visits and an empty password.
                webModel.outPat.TreatTimes = 0;//默认
                webModel.passward = "";//默认

                PYUtil pyutil = new PYUtil();
                // GetCodeByChar returns a dictionary of code pairs for the name; the loop keeps
                // only the last pair, its key as FullCode and its value as InputCode.
                IDictionary<string, string> pyDic = PYUtil.GetCodeByChar(xmldom.SelectSingleNode("/data/dataset/row/PatientName").InnerText);//拼音码集合
                foreach (KeyValuePair<string, string> kvp in pyDic)
                {
                    webModel.outPat.InputCode = kvp.Value;
                    webModel.outPat.FullCode = kvp.Key;
                }
                webModel.outPat.IsInvalid = false;

                //查询民族id 依据民族名称
                DictBL bl = new DictBL(HisDictType.CategoryNation, new Transfer(), webservice.GetHisObject(webModel));
                // The whole nation dictionary is loaded and then filtered in memory by name.
                DataSet objds = bl.GetDictsByInputWithThreeCols("");
                // The caller sends the nation name without the 族 suffix, which is appended before
                // matching, so 汉 becomes 汉族. A name already ending in 族, or one not in the
                // dictionary, leaves NationId unset and creation still goes ahead.
                DataRow[] ArrayDR = objds.Tables[0].Select(" NATION_NAME='" + xmldom.SelectSingleNode("/data/dataset/row/Nation").InnerText + "族'"); 
                if (ArrayDR.Length > 0)
                {
                    webModel.outPat.NationId = int.Parse(ArrayDR[0]["NATION_ID"].ToString());//民族
                }

                // One payment record with amount 0 is attached, so the patient and account are
                // created without an initial deposit.
                OutPrepayPaymentRecord modelTemp = new OutPrepayPaymentRecord();
                webModel.payModelList.Add(modelTemp);
                webModel.payModelList[0].Amount = 0;

                // AddOutPatient reports success with result "1"; on failure its errMessage goes
                // into the reply.
                backParam = webservice.AddOutPatient(webModel);
                if (backParam.result == "1")
                {
                    // The new id is not taken from AddOutPatient; the patient is fetched again by
                    // OutPatCode, the same key QueryPatientInfoByCardNo uses.
                    webModel.OutPatCode = webModel.outPat.OutPatCode;
                    backParam = webservice.GetOutPatInfo(webModel);
                    sb.Append(XmlHeader());
                    sb.Append("<PatientID>" + backParam.outPat.OutPatId.ToString() + "</PatientID>");
                    sb.Append("<errorMsg></errorMsg>");
                }
                else
                {
                    sb.Append(XmlHeader());
                    sb.Append("<PatientID></PatientID>");
                    sb.Append("<errorMsg>" + backParam.errMessage + "</errorMsg>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<PatientID></PatientID>");
                sb.Append("<errorMsg>参数错误：" + ex.Message + "</errorMsg>");
            }
            // Closing tags are appended after the try/catch, once for every branch.
            sb.Append("</row></dataset></data>");
            webservice.AddBanServiceLog(InpramXml, sb.ToString(), webModel.UserSysId, "CreateCardAddPosit", "根据病人身份证信息在HIS中建档");
            return sb.ToString();
        }

        /// <summary>
        /// 病人身份检索(初诊、复诊)
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryPatientIsFristCreateCard(string InparmXml)
        {
            // Same handler and reply as QueryPatientIsFristReg, including the method name it logs
            // under.
            return QueryPatientIsFristReg(InparmXml);
        }

        /// <summary>
        /// 根据病人身份证信息在HIS中建档
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string CreateCardBaseOnPatientInfo(string InparmXml)
        {
            // Same handler and reply as CreateCardAddPosit, so the request must carry that
            // method's fields.
            return CreateCardAddPosit(InparmXml);
        }

        /// <summary>
        /// 根据银行卡号判断该卡是否已签过约
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryIsSignedByBankCardNo(string InparmXml)
        {

            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            StringBuilder sb = new StringBuilder();
            // Loading and the node reads happen before the try, so a malformed request or missing
            // node throws out of the method with no reply and no log entry.
            xmldom.LoadXml(InparmXml);
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
            string BankCardNo = xmldom.SelectSingleNode("/data/dataset/row/BankCard").InnerText;
            // This method reads PatientId with a lower-case d; XPath is case-sensitive, so a
            // request that uses PatientID as in the other methods fails here.
            webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientId").InnerText);//就诊卡号
            webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/PatientCard").InnerText;//门诊号
            string patName = xmldom.SelectSingleNode("/data/dataset/row/OutPatName").InnerText;//病人姓名
            string idCardNo = xmldom.SelectSingleNode("/data/dataset/row/IdCardNo").InnerText;//身份证号
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();

            // The HIS object for the operator is fetched once and shared by the card-status check.
            HISDataObj HisObj = webservice.GetHisObject(webModel);
            FacePatComm bllPat = new FacePatComm(HisObj);
            OutCards mOutCards = null;
            OutPAT mOutPat = new OutPAT();
            string checkStr = "";
            try
            {
                // CheckOutCardsStatus returns an empty string when the card is usable and supplies
                // the card record through mOutCards; any non-empty message is replaced by a fixed
                // text in the reply.
                string checkCard = bllPat.CheckOutCardsStatus(webModel.OutPatCode, webModel.CardType, out mOutCards);
                // Patient info is fetched before the status branch but is used only once the card
                // is known to be usable.
                backParam = webservice.GetOutPatInfo(webModel);
                if (checkCard != "")//如果该患者卡状态有问题
                {
                    checkStr = "该就诊卡当前不可用";
                    sb.Clear();
                    sb.Append(XmlHeader());
                    sb.Append("<isContract>0</isContract>");
                    sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                    sb.Append("</row></dataset></data>");
                }
                else
                {
                    if (mOutCards == null)//考虑到卡状态有问题的IF中没有进行赋值
                    {
                        throw new Exception("该卡号不存在！");
                    }
                    //判断就诊卡号所对应的病人基本信息是否正确
                    if (backParam == null || (backParam.outPat.PatName != patName || backParam.outPat.PatIdcard != idCardNo))
                    {
                        sb.Clear();
                        checkStr = "患者信息不符或不存在！";
                        sb.Append(XmlHeader());
                        sb.Append("<isContract>0</isContract>");
                        sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                        sb.Append("</row></dataset></data>");
                    }
                    else//如果该病人基本信息正确且就诊卡号正常可用
                    {
                        // isContract is 1 only when a non-empty bank card number equals the one
                        // stored on the HIS card. A card signed to a different bank card, or not
                        // signed at all, returns 0 with no error.
                        if (BankCardNo != "" && BankCardNo == mOutCards.SignBankCardCode)//传入的银行卡号不为空且已经签约过
                        {
                            sb.Clear();
                            sb.Append(XmlHeader());
                            sb.Append("<isContract>1</isContract>");
                            sb.Append("<errorMsg></errorMsg>");
                            sb.Append("</row></dataset></data>");
                        }
                        else
                        {
                            sb.Clear();
                            sb.Append(XmlHeader());
                            sb.Append("<isContract>0</isContract>");
                            sb.Append("<errorMsg></errorMsg>");
                            sb.Append("</row></dataset></data>");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<isContract>0</isContract>");
                sb.Append("<errorMsg>" + ex.Message + "</errorMsg>");
                sb.Append("</row></dataset></data>");
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QueryIsSignedByBankCardNo", "根据银行卡号判断该卡是否已签过约");
            return sb.ToString();
        }


        /// <summary>
        /// 使用银行卡在HIS库中签约或创建病人信息
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        public string BankCardNoPatientReg(string InParmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            StringBuilder sb = new StringBuilder();
            // Loading and the shared node reads are outside the try, so a missing node there
            // throws out of the method without a reply or log entry.
            xmldom.LoadXml(InParmXml);
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
            string BankCardNo = xmldom.SelectSingleNode("/data/dataset/row/BankCard").InnerText;
           
            webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/PatientCard").InnerText;
            // An empty PatientCard selects the create-and-sign path; a non-empty one signs an
            // existing card after checking it.
            string patientCard = xmldom.SelectSingleNode("/data/dataset/row/PatientCard").InnerText;//就诊卡号
            string patName = xmldom.SelectSingleNode("/data/dataset/row/OutPatName").InnerText;//病人姓名
            string idCardNo = xmldom.SelectSingleNode("/data/dataset/row/IdCardNo").InnerText;//身份证号
           
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
           
            BankHisOutParam backParam = new BankHisOutParam();
            HISDataObj HisObj = webservice.GetHisObject(webModel);
            FacePatComm bllPat = new FacePatComm(HisObj);
            OutCards mOutCards = null;
            OutPAT mOutPat = new OutPAT();
            string checkStr = "";
            try
            {
                //没有pat_code则创建门诊病人
                if (patientCard == "")
                {
                    DictBL bll_base = new DictBL(HisObj);
                    OutPatBL bll = new OutPatBL(HisObj);
                    mOutPat.PatName = patName;
                    mOutPat.PatIdcard = idCardNo;
                    // DOB, Gender and ChargeClassId are read only on this path, so they are
                    // required only when no card number is sent.
                    mOutPat.Birthdate = Convert.ToDateTime(xmldom.SelectSingleNode("/data/dataset/row/DOB").InnerText);
                    mOutPat.Sex = int.Parse(xmldom.SelectSingleNode("/data/dataset/row/Gender").InnerText);
                    mOutPat.ChargeClassId = int.Parse(xmldom.SelectSingleNode("/data/dataset/row/ChargeClassId").InnerText);

                    mOutPat.CountryId = "1";//国籍 1 为中国
                    // City and town are -1; on this path no region is derived from the ID card,
                    // unlike CreateCardAddPosit.
                    mOutPat.CityId = "-1";
                    mOutPat.TownId = "-1";

                    // GetSpecialOutPatCode(1) supplies the card number, which SignContractNoHis
                    // stores on the new card together with the bank card number.
                    mOutPat.OutPatCode = bll.GetSpecialOutPatCode(1);//特殊号
                    //签约(创建病人信息)
                    mOutPat.OutPatId = SignContractNoHis(mOutPat, BankCardNo, HisObj);

                    mOutPat.ManageType = 1;//特殊人群：1 医院职工  2离休干部  3老红军 4老复员军人 

                    // SignContractNoHis returns -1 when the patient could not be added; if it
                    // throws, the outer catch replies with its message.
                    if (mOutPat.OutPatId != -1)
                    {
                        sb.Clear();
                        sb.Append(XmlHeader());
                        sb.Append("<isSuccess>1</isSuccess>");
                        sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                        // Only this path returns a card number, the one just generated; every
                        // other path sends PatientCard empty.
                        sb.Append("<PatientCard>" + mOutPat.OutPatCode + "</PatientCard>");
                        sb.Append("</row></dataset></data>");
                    }
                    else//签约失败
                    {
                        sb.Clear();
                        checkStr = "签约失败！";
                        sb.Append(XmlHeader());
                        sb.Append("<isSuccess>0</isSuccess>");
                        sb.Append("<PatientCard>" + "" + "</PatientCard>");
                        sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                        sb.Append("</row></dataset></data>");
                    }
                }
                else //有pat_code则校验卡状态及病人信息后签约
                {
                    // The existing card is checked the same way as in QueryIsSignedByBankCardNo; a
                    // non-empty status message ends with isSuccess 0 and a fixed text.
                    string checkCard = bllPat.CheckOutCardsStatus(patientCard, webModel.CardType, out mOutCards);
                    if (checkCard != "")//如果该患者卡状态有问题
                    {
                        checkStr = "该就诊卡当前不可用";
                        sb.Clear();
                        sb.Append(XmlHeader());
                        sb.Append("<isSuccess>0</isSuccess>");
                        sb.Append("<PatientCard>" + "" + "</PatientCard>");
                        sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                        sb.Append("</row></dataset></data>");
                    }
                    else
                    {
                        if (mOutCards == null)//考虑到卡状态有问题的IF中没有进行赋值
                        {
                            throw new Exception("该卡号不存在！");
                        }
                        // The patient is loaded through the card's OutPatId, not through anything
                        // in the request.
                        mOutPat = bllPat.GetSingleOutPATById(mOutCards.OutPatId);
                        //判断就诊卡号所对应的病人身份证号及姓名是否一致
                        if (mOutPat != null && patName == mOutPat.PatName && mOutPat.PatIdcard == idCardNo)
                        {
                            // Sending the bank card that is already stored on the card is refused
                            // as already signed, with isSuccess 0.
                            if (BankCardNo != "" && BankCardNo == mOutCards.SignBankCardCode)//传入的银行卡号不为空且已经签约过
                            {
                                sb.Clear();
                                checkStr = "该患者已经进行签约！";
                                sb.Append(XmlHeader());
                                sb.Append("<isSuccess>0</isSuccess>");
                                sb.Append("<PatientCard>" + "" + "</PatientCard>");
                                sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                                sb.Append("</row></dataset></data>");
                            }
                            else
                            {
                                // SingBankNoByOutCardId returns true on success; on false the
                                // message is 患者签约失败！ followed by the card id, a colon and the bank
                                // card number.
                                checkStr = bllPat.SingBankNoByOutCardId(mOutCards.OutCardId, BankCardNo) ? "" : "患者签约失败！" + mOutCards.OutCardId.ToString() + ":" + BankCardNo;//银行卡签约
                                if (checkStr == "")
                                {
                                    sb.Clear();
                                    sb.Append(XmlHeader());
                                    sb.Append("<isSuccess>1</isSuccess>");
                                    sb.Append("<PatientCard>" + "" + "</PatientCard>");
                                    sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                                    sb.Append("</row></dataset></data>");
                                }
                                else
                                {
                                    sb.Clear();
                                    sb.Append(XmlHeader());
                                    sb.Append("<isSuccess>0</isSuccess>");
                                    sb.Append("<PatientCard>" + "" + "</PatientCard>");
                                    sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                                    sb.Append("</row></dataset></data>");
                                }
                            }
                        }
                        else//如果该病人基本信息不正确
                        {
                            sb.Clear();
                            checkStr = "患者信息不符或不存在！";
                            sb.Append(XmlHeader());
                            sb.Append("<isSuccess>0</isSuccess>");
                            sb.Append("<PatientCard>" + "" + "</PatientCard>");
                            sb.Append("<errorMsg>" + checkStr + "</errorMsg>");
                            sb.Append("</row></dataset></data>");
                        }
                    }
                }

              
            }
            catch (Exception ex)
            {
                // Any exception, including the one thrown when the card record is missing, ends as
                // isSuccess 0 carrying its message.
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<isSuccess>0</isSuccess>");
                sb.Append("<errorMsg>" + ex.Message + "</errorMsg>");
                sb.Append("<PatientCard>" + "" + "</PatientCard>");
                sb.Append("</row></dataset></data>");
            }
            webservice.AddBanServiceLog(InParmXml, sb.ToString(), webModel.UserSysId, "BankCardNoPatientReg", "使用银行卡在HIS库中登记病人信息");
            return sb.ToString();
        }

        /// <summary>
        /// 根据病人ID检索未付费的处置单和处方单等单据
        /// </summary>
        /// <returns></returns>
        public string QueryUnpayCostByPatientId(string InParmXml)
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
                // PatientID is tried first; if it is missing or not a number, the card number in
                // CardNo is used instead, and if that is missing too the outer catch replies.
                try
                {
                    webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
                }
                catch
                {
                    webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/CardNo").InnerText;
                }
      
                // GetOutOrderChargeTemp is called with whichever of outPatId or OutPatCode was set
                // above and returns the unpaid items in its first table.
                DataSet ds = webservice.GetOutOrderChargeTemp(webModel);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    decimal sumAmount = 0;
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        sb.Append("<row>");
                        sb.Append("<ProNo>" + ds.Tables[0].Rows[i]["CHARGE_CODE"].ToString() + "</ProNo>");
                        sb.Append("<ProId>" + ds.Tables[0].Rows[i]["CHARGE_ID"].ToString() + "</ProId>");
                        sb.Append("<ProName>" + ds.Tables[0].Rows[i]["CHARGE_NAME"].ToString() + "</ProName>");
                        sb.Append("<Price>" + ds.Tables[0].Rows[i]["PRICE"].ToString() + "</Price>");
                        sb.Append("<Unit>" + ds.Tables[0].Rows[i]["UNIT"].ToString() + "</Unit>");
                        sb.Append("<Quantity>" + ds.Tables[0].Rows[i]["QUANTITY"].ToString() + "</Quantity>");
                        sb.Append("<Specs>" + ds.Tables[0].Rows[i]["SPEC"].ToString() + "</Specs>");
                        sb.Append("<Remark>" + ds.Tables[0].Rows[i]["DEPT_NAME"].ToString() + "</Remark>");
                        // Fee is the item's AMOUNT, and the running total below adds the same
                        // column.
                        sb.Append("<Fee>" + ds.Tables[0].Rows[i]["AMOUNT"].ToString() + "</Fee>");
                        sumAmount += Convert.ToDecimal(ds.Tables[0].Rows[i]["AMOUNT"]);
                        // PreferentialFee is reported per item but is not subtracted from the
                        // total.
                        sb.Append("<PreferentialFee>" + ds.Tables[0].Rows[i]["PREFERENTIAL_AMOUNT"].ToString() + "</PreferentialFee>");//优惠金额
                        sb.Append("<ProType>" + ds.Tables[0].Rows[i]["CHARGE_TYPE"].ToString() + "</ProType>");
                        sb.Append("<errorMsg></errorMsg>");
                        sb.Append("</row>");
                    }
                    // TotalAmount sits after the closed dataset as a child of data and is rounded
                    // by AmountRount; items of 12.34 and 5.00 sum to 17.34, which RoundType 2 with
                    // precision 1 turns into 17.3.
                    sb.Append("</dataset><TotalAmount>" + AmountRount(sumAmount).ToString() + "</TotalAmount></data>");
                }
                else
                {
                    sb.Append(XmlHeader());
                    sb.Append("<ProNo></ProNo>");
                    sb.Append("<ProId></ProId>");
                    sb.Append("<ProName></ProName>");
                    sb.Append("<Price></Price>");
                    sb.Append("<Unit></Unit>");
                    sb.Append("<Quantity></Quantity>");
                    sb.Append("<Specs></Specs>");
                    sb.Append("<Fee></Fee>");
                    sb.Append("<ProType></ProType>");
                    sb.Append("<errorMsg>无需要收费项目</errorMsg>");
                    // With no items, TotalAmount 0 is placed inside dataset after the row, not
                    // after dataset as in the filled reply.
                    sb.Append("</row><TotalAmount>0</TotalAmount></dataset></data>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<ProNo></ProNo>");
                sb.Append("<ProId></ProId>");
                sb.Append("<ProName></ProName>");
                sb.Append("<Price></Price>");
                sb.Append("<Unit></Unit>");
                sb.Append("<Quantity></Quantity>");
                sb.Append("<Specs></Specs>");
                sb.Append("<Fee></Fee>");
                sb.Append("<errorMsg>" + ex.Message + "</errorMsg>");
                sb.Append("<ProType></ProType>");
                sb.Append("</row><TotalAmount>0</TotalAmount></dataset></data>");

            }
            webservice.AddBanServiceLog(InParmXml, sb.ToString(), webModel.UserSysId, "QueryUnpayCostByPatientId", "根据病人ID检索未付费的处置单和处方单等单据");
            return sb.ToString();
        }



        /// <summary>
        /// 确认对处方或处置单执行银行卡支付
        /// </summary>
        /// <returns></returns>
        public string ConfirmPayBillByBankCard(string InParmXml)
        {
            string PayMode ="-1";//付费类型，0 表示卡支付 2 表示pos机支付
            string CardNo = "";
            decimal amount = 0;
            string backNum = "";
            string backTime = "1900-01-01 00:00:00";
            string posId = "";
            StringBuilder sb = new StringBuilder();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            BankHisOutParam backParam = new BankHisOutParam();
            
            string invoiceStrAll = "";
            string invoiceIdStrAll = "";
            bool companyPayChange = false;//用于标识是否是企业支付，是否需要修改顺序
            try
            {
                System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
                xmldom.XmlResolver = null;
                xmldom.LoadXml(InParmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
                // PayMode selects the branch below; values other than "0", "2" and "CA" leave
                // CardNo, amount and backNum at their defaults.
                PayMode = xmldom.SelectSingleNode("/data/dataset/row/PayMode").InnerText;
      

                //切换支付方式
                switch (PayMode)
                {
                    case "0":
                        //卡支付的时候
                        CardNo = xmldom.SelectSingleNode("/data/dataset/row/CardNo").InnerText;
                        amount = Convert.ToDecimal(xmldom.SelectSingleNode("/data/dataset/row/amount").InnerText);
                        try
                        {
                            // refNum is the bank's transaction number; when the node is absent, a
                            // number is built from UserSysId followed by the local time as
                            // yyyyMMddHHmmss.
                            backNum = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                        }
                        catch
                        {
                            backNum = webModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    case "2":
                        //POS机支付的时候
                        CardNo = xmldom.SelectSingleNode("/data/dataset/row/tranCardNum").InnerText;
                        amount = Convert.ToDecimal(xmldom.SelectSingleNode("/data/dataset/row/amount").InnerText);
                        try
                        {
                            backNum = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                        }
                        catch
                        {
                            backNum = webModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        try
                        {
                            // termId is optional and read only for POS payments; it is stored on
                            // the pending settle record.
                            posId = xmldom.SelectSingleNode("/data/dataset/row/termId").InnerText;
                        }
                        catch
                        {
                            posId = "";
                        }
                        break;
                    case "CA":
                        //报销支付时的CardNo为空
                        CardNo = "";
                        amount = Convert.ToDecimal(xmldom.SelectSingleNode("/data/dataset/row/amount").InnerText);
                        try
                        {
                            backNum = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                        }
                        catch
                        {
                            backNum = webModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                }

                //新增
                webModel.outPayMentModel.Add(ExchangeOutPay(PayMode, CardNo, amount));
                // When refNum is present it equals backNum for the three known modes; otherwise
                // NetBillNo takes the generated number.
                webModel.NetBillNo = xmldom.SelectSingleNode("/data/dataset/row/refNum") != null ? xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText : backNum;//流水号

                //先查询流水号是否已经收过费 2016-12-03 为了防止第三方订单已经收费过
                try
                {
                    // The transaction number is checked first so a repeated bank request is not
                    // charged twice; an existing record answers with its SETTLE_CODE as RcptNo and
                    // an error message.
                    DataSet FlowDS = webservice.SelectBanSettleRecord(webModel.outPatId, backNum);
                    if (FlowDS != null && FlowDS.Tables[0].Rows.Count > 0)
                    {
                       string Settle_Code = FlowDS.Tables[0].Rows[0]["SETTLE_CODE"].ToString(); 
                       sb.Append(XmlHeader());
                       sb.Append("<RcptNo>" + Settle_Code + "</RcptNo>");
                       sb.Append("<errorMsg>该流水号已存在交易记录，请查对！</errorMsg>");
                       sb.Append("</row></dataset></data>");    //支付失败则直接返回 ,不写预扣记录
                       // This early return skips the AddBanServiceLog call at the end of the
                       // method, so duplicates are not logged.
                       return sb.ToString();
                    }
                    else
                    { 
                       //添加预扣记录(缴费之前操作)
                       webservice.AddBanSettleRecord(webModel.outPatId, "", 0, backNum, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), posId, "ConfirmPayBillByBankCard", "2", "-1", 1, "");
                    }
                    // DoCash runs only after a pending record (amount 0, type "2", status argument
                    // 1) has been written for this transaction number; that record is updated
                    // afterwards with the outcome.
                    backParam = webservice.DoCash(webModel);
                }
                catch
                {
                    // An exception in the duplicate check, the pending insert or DoCash is only
                    // logged; execution continues, and the branch taken depends on backParam,
                    // which then still holds the object it was created with.
                    webservice.AddBanServiceLog(InParmXml, sb.ToString(), webModel.UserSysId, "ConfirmPayBillByBankCard", "确认对处方或处置单执行银行卡支付");
                }
                // Result "1" means DoCash completed the charge.
                if (backParam.result == "1")
                {
                    //写门诊三方费用结算表记录,sql语句固定条件
                    if (PayMode == "2")//银行卡模式，这种情况下PayMode=2为在POS机上支付，而非YBS，移动是等于0，CA跟YBS的模式之前就不用写进去,主要是对账用到
                    {
                        // Only POS payments write a network settle record. It needs tranDateTime,
                        // refNum, tranCardNum, tranValidDate, merchantNum and termId; any failure
                        // here goes to ErrorLog and leaves the reply unchanged.
                        try
                        {
                            backTime = xmldom.SelectSingleNode("/data/dataset/row/tranDateTime").InnerText;//格式化平台使用的日期            
                            // tranDateTime arrives as yyyyMMddHHmmss and is rewritten as
                            // yyyy-MM-dd HH:mm:ss by cutting at positions 4, 6, 8, 10 and 12; a
                            // shorter value throws and is caught below.
                            backTime = backTime.Substring(0, 4) + "-" + backTime.Substring(4, 2) + "-" + backTime.Substring(6, 2) + " " + backTime.Substring(8, 2) + ":" + backTime.Substring(10, 2) + ":" + backTime.Substring(12, 2);

                            OutNetworkSettleMain OutNetworkSettleMainModel =
                                new OutNetworkSettleMain();
                            OutNetworkSettleMainModel.OutNetworkSettleId = -1;
                            OutNetworkSettleMainModel.OutPatId = webModel.outPatId;
                            OutNetworkSettleMainModel.NetworkingPatClassId = -1;
                            OutNetworkSettleMainModel.NetworkPatName = "";
                            OutNetworkSettleMainModel.NetworkPatType = "0";
                            // The creation time comes from the database clock, not the web
                            // server's.
                            OutNetworkSettleMainModel.CreateTime = LocDataBaseInfo.GetDataBaseNow();
                            OutNetworkSettleMainModel.SettleType = "BankPos";
                            OutNetworkSettleMainModel.SettleNo = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                            OutNetworkSettleMainModel.IsInvalid = false;
                            OutNetworkSettleMainModel.IsSettle = true;
                            OutNetworkSettleMainModel.IsCash = true;
                            OutNetworkSettleMainModel.IsNeedRefund = false;
                            OutNetworkSettleMainModel.IsRefundDo = false;
                            OutNetworkSettleMainModel.Amount = amount;
                            OutNetworkSettleMainModel.GetAmount = 0;
                            OutNetworkSettleMainModel.MedAmountTotal = amount;
                            OutNetworkSettleMainModel.MedAmountTc = 0;
                            OutNetworkSettleMainModel.MedAmountZhzf = 0;
                            OutNetworkSettleMainModel.MedAmountGwy = 0;
                            OutNetworkSettleMainModel.MedAmountDb = 0;
                            OutNetworkSettleMainModel.MedAmountBz = 0;
                            OutNetworkSettleMainModel.MedAmountJm = 0;
                            // SettleBackNo is a comma-separated list starting with an empty field:
                            // card, amount, reference, validity, date as yyyyMMdd, time as HHmmss,
                            // 交易成功, merchant and terminal, in that order.
                            OutNetworkSettleMainModel.SettleBackNo = "," + xmldom.SelectSingleNode("/data/dataset/row/tranCardNum").InnerText + "," + amount + "," + xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/tranValidDate").InnerText + "," + Convert.ToDateTime(backTime).ToString("yyyyMMdd") + "," + Convert.ToDateTime(backTime).ToString("HHmmss") + ",交易成功," + xmldom.SelectSingleNode("/data/dataset/row/merchantNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/termId").InnerText;

                            OutNetworkSettleMainModel.NetworkSettleTime = Convert.ToDateTime(backTime);
                            OutNetworkSettleMainModel.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");
                            OutNetworkSettleMainModel.InvoiceId = -1;
                            OutNetworkSettleMainModel.OperatorId = webModel.UserSysId;
                            OutNetworkSettleMainModel.RelationId = -1;
                            OutNetworkSettleMainModel.OutNetworkSettleMainId = -1;
                            OutNetworkSettleMainModel.AmountPos = amount;
                            // The settle record travels on webModel, and SaveReimSettle reads it
                            // from there.
                            webModel.OutNetworkSettleMain = OutNetworkSettleMainModel;
                            webservice.SaveReimSettle(webModel);
                        }
                        catch (Exception e)
                        {
                            ErrorLog.AddErrorLog("Bankpos", e.Message, "ZbBHService.svc");
                        }
                    }

                    // GetInvoiceAllInfo returns invoice headers in table 0 and item lines in table
                    // 1; both must be non-empty for the itemised reply.
                    DataSet ds = webservice.GetInvoiceAllInfo(webModel);
                    if (ds != null && ds.Tables[0].Rows.Count > 0&&ds.Tables[1].Rows.Count>0)
                    {
                        sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                        sb.Append("<data><dataset>");
                        for (int i = 0; i < ds.Tables[1].Rows.Count; i++)
                        {
                            sb.Append("<row>");
                            // Each row of table 1 becomes one reply row, and its RcptNo is the
                            // invoice code of that line.
                            sb.Append("<RcptNo>" + ds.Tables[1].Rows[i]["INVOICE_CODE"].ToString() + "</RcptNo>");//发票号
                            sb.Append("<ExecDept>" + ds.Tables[1].Rows[i]["EXE_DEPT_NAME"].ToString() + "</ExecDept>");
                            sb.Append("<InvoiceItem>" + ds.Tables[1].Rows[i]["INVOICE_NAME"].ToString() + "</InvoiceItem>");
                            sb.Append("<SumFee>" + ds.Tables[1].Rows[i]["GET_AMOUNT"].ToString() + "</SumFee>");
                            sb.Append("<SumPreferentialFee>" + ds.Tables[1].Rows[i]["PREFERENTIAL_AMOUNT"].ToString() + "</SumPreferentialFee>");
                            sb.Append("<errorMsg></errorMsg>");
                            sb.Append("</row>");
                        }
                        for (int h = 0; h < ds.Tables[0].Rows.Count; h++)
                        {
                            // Invoice codes and ids from table 0 are joined with commas; codes A1
                            // and A2 become "A1,A2" once the trailing comma is cut.
                            invoiceStrAll = invoiceStrAll + ds.Tables[0].Rows[h]["INVOICE_CODE"].ToString() + ",";
                            invoiceIdStrAll = invoiceIdStrAll + ds.Tables[0].Rows[h]["INVOICE_ID"].ToString() + ",";
                        }
                        invoiceStrAll = invoiceStrAll.Substring(0, invoiceStrAll.Length - 1);
                        invoiceIdStrAll = invoiceIdStrAll.Substring(0, invoiceIdStrAll.Length - 1);
                        // After the reply is closed, the pending record is completed with status
                        // 2, the card, the amount and the joined invoice ids and codes.
                        sb.Append("</dataset></data>");

                        //对预支付记录表（BP_SETTLE_RECODE_RECORD）进行修改
                        webservice.UpdateBanSettleRecord(webModel.outPatId, CardNo, amount, backNum, invoiceIdStrAll, 2, invoiceStrAll);
                    }
                    else
                    {
                        // Without invoice rows the reply reports 无发票记录, and the pending record is
                        // closed with status 3 and amount 0 even though DoCash returned result
                        // "1".
                        sb.Append(XmlHeader());
                        sb.Append("<RcptNo></RcptNo>");
                        sb.Append("<errorMsg>无发票记录</errorMsg>");
                        sb.Append("</row></dataset></data>");
                        //对预支付记录表(BP_SETTLE_RECODE_RECORD)进行修改
                        webservice.UpdateBanSettleRecord(webModel.outPatId, CardNo, 0, backNum, "", 3, "");
                    }
                }
                else
                {
                    // A failed charge closes the pending record with status 3 and amount 0.
                    sb.Append(XmlHeader());
                    sb.Append("<RcptNo></RcptNo>");
                    sb.Append("<errorMsg>收费失败</errorMsg>");
                    sb.Append("</row></dataset></data>");
                    //对预支付记录表（BP_SETTLE_RECODE_RECORD）进行修改
                    webservice.UpdateBanSettleRecord(webModel.outPatId, CardNo, 0, backNum, "", 3, "");
                }
            }
            catch (Exception ex)
            {
                // The outer catch replaces any partial reply with one error row carrying the
                // exception message.
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<RcptNo></RcptNo>");
                sb.Append("<errorMsg>" + ex.Message + "</errorMsg>");
                sb.Append("</row></dataset></data>");
            }
            webservice.AddBanServiceLog(InParmXml, sb.ToString(), webModel.UserSysId, "ConfirmPayBillByBankCard", "确认对处方或处置单执行银行卡支付");
            return sb.ToString();
        }

        /// <summary>
        /// 获取病人指定时间段的消费记录(门诊)
        /// </summary>
        /// <param name="InParmXml"></param>
        /// <returns></returns>
        public string QueryPatientBillByTimerInterval_MZ(string InParmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            StringBuilder sb = new StringBuilder();
            // Loading and the node reads are outside the try, so a malformed request throws out of
            // the method without a reply.
            xmldom.LoadXml(InParmXml);
            string UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
            string OutPatId = xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText;//门诊号
            
            string StartTime=xmldom.SelectSingleNode("/data/dataset/row/StartDate").InnerText;//开始时间
            string EndTime = xmldom.SelectSingleNode("/data/dataset/row/EndDate").InnerText;//截至时间
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            BankHisOutParam backParam = new BankHisOutParam();

            // PatientID must be an integer here, and int.Parse runs before the try.
            webModel.outPatId = int.Parse(OutPatId);
            try
            {
                webModel.UserSysId = UserSysId;
                // The patient's card code is looked up from the id first, because the invoice
                // query filters by OutPatCode and the date range.
                backParam = webservice.GetOutPatModeById(webModel);
                webModel.OutPatCode = backParam.outPat.OutPatCode;
                // Start and end dates are passed on as the raw request strings, without parsing.
                webModel.beginDate = StartTime;
                webModel.endDate = EndTime;

                DataSet ds = webservice.GetInvoiceMainByWhere(webModel);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                    sb.Append("<data><dataset>");
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        sb.Append("<row>");
                        // This reply uses isSuccess and errMsg rather than the errorMsg used by
                        // most other methods in this service.
                        sb.Append("<isSuccess>1</isSuccess><errMsg></errMsg>" +
                            "<invoiceNo>" + ds.Tables[0].Rows[j]["INVOICE_CODE"].ToString() + "</invoiceNo>" +
                            "<tranAmount>" + ds.Tables[0].Rows[j]["GET_AMOUNT"].ToString() + "</tranAmount>" +
                            "<tranDTTime>" + Convert.ToDateTime(ds.Tables[0].Rows[j]["CREATE_TIME"]).ToString("yyyy-MM-dd HH:mm:ss") + "</tranDTTime>" +
                            "<items>");
                        // Each invoice's lines are fetched separately with a one-element id array,
                        // so there is one back-end call per invoice.
                        webModel.invoiceMainIds = new decimal[1];
                        webModel.invoiceMainIds[0] = decimal.Parse(ds.Tables[0].Rows[j]["INVOICE_ID"].ToString());
                        DataSet objds = webservice.GetInvocieDeaByInvoiceId(webModel);
                        // An invoice without lines aborts the whole reply, which becomes an
                        // isSuccess 0 error.
                        if (objds == null || (objds != null && objds.Tables[0].Rows.Count == 0))
                        {
                            throw new Exception("获取发票明细信息失败！");
                        }
                        foreach (DataRow dr in objds.Tables[0].Rows)
                        {
                            sb.Append("<item><date>" + Convert.ToDateTime(dr["CREATE_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));//查询时间
                            sb.Append("</date><itemName>" + dr["CHARGE_NAME"].ToString());//名称
                            sb.Append("</itemName><spec>" + dr["SPEC"].ToString());//规格
                            sb.Append("</spec><units>" + dr["UNIT"].ToString());//单位
                            sb.Append("</units><price>" + dr["PRICE"].ToString());//单价
                            sb.Append("</price><number>" + dr["QUANTITY"].ToString());//数量
                            sb.Append("</number><itemFee>" + dr["GET_AMOUNT"].ToString());//金额
                            sb.Append("</itemFee><exeDept>" + dr["DEPT_NAME"].ToString());//执行科室
                            sb.Append("</exeDept></item>");  //费用项目   
                        }
                        sb.Append("</items></row>");
                    }
                    sb.Append("</dataset></data>");
                }
                else if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    // No invoices in the range is a success with a message, not an error.
                    sb.Append(XmlHeader());
                    sb.Append("<isSuccess>1</isSuccess><errMsg>无费用记录信息</errMsg>" +
                            "<invoiceNo></invoiceNo>" +
                            "<tranAmount></tranAmount>" +
                            "<tranDTTime></tranDTTime><items></items>" +
                            "</row></dataset></data>");
                }
                else
                {
                    // A null result is turned into an exception so it ends in the isSuccess 0
                    // reply.
                    throw new Exception("获取门诊费用信息失败！");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<isSuccess>0</isSuccess><errMsg>" + ex.Message + "</errMsg>" +
                            "<invoiceNo></invoiceNo>" +
                            "<tranAmount></tranAmount>" +
                            "<tranDTTime></tranDTTime><items></items>" +
                            "</row></dataset></data>");
            }
            webservice.AddBanServiceLog(InParmXml, sb.ToString(), webModel.UserSysId, "QueryPatientBillByTimerInterval_MZ", "获取病人指定时间段的消费记录(门诊)");
            return sb.ToString();
        }

        /// <summary>
        /// 获取病人指定时间段的消费记录(住院)
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryPatientBillByTimerInterval_ZY(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            StringBuilder sb = new StringBuilder();
            xmldom.LoadXml(InparmXml);
            // CasrdType holds the PatientID text, CardCode the start date and UserSysId the end
            // date; webModel.UserSysId is read separately below.
            string CasrdType = xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText;
            string CardCode = xmldom.SelectSingleNode("/data/dataset/row/StartDate").InnerText;//开始时间
            string UserSysId = xmldom.SelectSingleNode("/data/dataset/row/EndDate").InnerText;//截至时间
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            // Billing records come from StandardInterfaceEntity; the factory instance is used here
            // only for the log.
            StandardInterfaceEntity webService = new StandardInterfaceEntity();
            webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
            webModel.PublicParaIsTrue = false;
            try
            {
                // PatientID is the inpatient stay id, the same id QueryPatientInHosInfoByInHosNo
                // returns as patientID.
                webModel.patInHosId = Convert.ToDecimal(CasrdType);
                // Both dates are parsed and rewritten as yyyy-MM-dd HH:mm:ss, so a date-only value
                // means midnight at the start of that day.
                webModel.beginDate = Convert.ToDateTime(CardCode).ToString("yyyy-MM-dd HH:mm:ss");
                webModel.endDate = Convert.ToDateTime(UserSysId).ToString("yyyy-MM-dd HH:mm:ss");
                DataSet ds = webService.GetPatInBillRecords(webModel);//获取住院病人消费记录
                // Table 1 holds the bill lines and its first row supplies the patient header;
                // table 0's first row supplies the total from ALL_AMOUNT.
                if (ds != null && ds.Tables[1].Rows.Count > 0)
                {
                    sb.Append(XmlHeader());
                    sb.Append("<IsSuccess>1</IsSuccess><ErrorMsg></ErrorMsg>" +
                        "<PatientID>" + ds.Tables[1].Rows[0]["PAT_IN_HOS_ID"].ToString() +
                        "</PatientID><PatName>" + ds.Tables[1].Rows[0]["IN_PAT_NAME"].ToString() +
                        "</PatName><ChargeType>" + ds.Tables[1].Rows[0]["CHARGE_CLASS_NAME"].ToString() +
                        "</ChargeType><DepName>" + ds.Tables[1].Rows[0]["IN_DEPT_NAME"].ToString() +
                        "</DepName><TotalFee>" + ds.Tables[0].Rows[0]["ALL_AMOUNT"].ToString() +
                        "</TotalFee><Items>");
                    foreach (DataRow dr in ds.Tables[1].Rows)
                    {
                        sb.Append("<Item><Date>" + Convert.ToDateTime(dr["CREATE_TIME"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.Append("</Date>");
                        sb.Append("<ItemName>" + dr["CHARGE_PRICE_NAME"].ToString());
                        sb.Append("</ItemName><Spec>" + dr["SPEC"].ToString());
                        sb.Append("</Spec><Units>" + dr["UNIT_NAME"].ToString());
                        sb.Append("</Units><Price>" + dr["PRICE"].ToString());
                        sb.Append("</Price><Number>" + dr["QUANTITY"].ToString());
                        sb.Append("</Number><ItemFee>" + dr["GET_AMOUNT"].ToString());
                        sb.Append("</ItemFee><PerformDept>" + dr["DEPT_NAME"].ToString());
                        sb.Append("</PerformDept></Item>");
                    }
                    sb.Append("</Items>");
                    sb.Append("</row></dataset></data>");
                }
                else if (ds != null && ds.Tables[1].Rows.Count == 0)
                {
                    // An empty bill list is a success with a message, not an error.
                    sb.Append(XmlHeader());
                    sb.Append("<IsSuccess>1</IsSuccess><ErrorMsg>无费用记录信息" +
                        "</ErrorMsg><PatientID>" +
                        "</PatientID><PatName>" +
                        "</PatName><ChargeType>" +
                        "</ChargeType><DepName>" +
                        "</DepName><TotalFee>" +
                        "</TotalFee><Items>" +
                        "</Items>" +
                        "</row></dataset></data>");
                }
                else
                {
                    throw new Exception("获取费用信息异常");
                }
               
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<IsSuccess>0</IsSuccess><ErrorMsg>" + ex.Message +
                        "</ErrorMsg><PatientID>" +
                        "</PatientID><PatName>" +
                        "</PatName><ChargeType>" +
                        "</ChargeType><DepName>" +
                        "</DepName><TotalFee>" +
                        "</TotalFee><Items>" +
                        "</Items>" +
                        "</row></dataset></data>");
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QueryPatientBillByTimerInterval_ZY", "获取病人指定时间段的消费记录(住院)");
            return sb.ToString();
        }
        #endregion

        #region 住院相关
        /// <summary>
        ///通过住院号查询病人信息
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryPatientInHosInfoByInHosNo(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            BankHisOutParam backParam = new BankHisOutParam();
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                //由于BANK传入的CardCode可能是就诊卡号也有可能是住院人流水号，因此需要程序做判断
                webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/CardCode").InnerText;

                // A non-blank CardCode wins: InHospitalNo is then not read and PatInHosCode is
                // blanked. Only when CardCode is blank is InHospitalNo required, and blank in both
                // throws.
                if (!string.IsNullOrWhiteSpace(webModel.OutPatCode))
                {
                    webModel.PatInHosCode = "";
                }
                else
                {
                    webModel.PatInHosCode = xmldom.SelectSingleNode("/data/dataset/row/InHospitalNo").InnerText;

                    if (string.IsNullOrWhiteSpace(webModel.PatInHosCode))
                    {
                        throw new Exception("入参不合法，住院号与卡号不能同时为空！");
                    }
                }

                DataSet ds = webservice.GetPatInHosInfo(webModel); //获取住院病人信息
                // The header is written before the result is known; the other branches clear it
                // and write their own reply.
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
                sb.Append("<data><dataset><row>");
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // HosStatus is "1" when PAT_IN_STATUS is "1" and PAT_STATUS lies in [2000,
                    // 3000), "0" when PAT_IN_STATUS is "1" with any other PAT_STATUS, and "2"
                    // otherwise; PAT_STATUS 2500 gives "1", 1500 gives "0".
                    string hospitalstatus = "2";
                    if(ds.Tables[0].Rows[0]["PAT_IN_STATUS"].ToString() == "1")
                    {
                        decimal pat_status = Convert.ToDecimal(ds.Tables[0].Rows[0]["PAT_STATUS"]);
                        if (pat_status >= 2000 && pat_status < 3000)
                        {
                            hospitalstatus = "1";
                        }
                        else
                        {
                            hospitalstatus = "0";
                        }
                    }else
                    {
                        hospitalstatus = "2";
                    }
                    // InHospitalNo echoes PatInHosCode, so it is empty when the lookup was by
                    // card. DOB is formatted explicitly, while PAT_IN_TIME and the leave time use
                    // their default ToString.
                    sb.Append("<patientID>" + ds.Tables[0].Rows[0]["PAT_IN_HOS_ID"].ToString() +
                        "</patientID><InHospitalNo>" + webModel.PatInHosCode +
                        "</InHospitalNo><patientName>" + ds.Tables[0].Rows[0]["IN_PAT_NAME"].ToString() +
                        "</patientName><patientGender>" + ds.Tables[0].Rows[0]["SEX_NAME"].ToString() +
                        "</patientGender><DOB>" + Convert.ToDateTime(ds.Tables[0].Rows[0]["BIRTHDATE"]).ToString("yyyy-MM-dd HH:mm:ss") +
                        "</DOB><Age>" + ds.Tables[0].Rows[0]["PAT_AGE"].ToString() +
                        "</Age><HosStatus>" + hospitalstatus +
                        "</HosStatus><InDate>" + ds.Tables[0].Rows[0]["PAT_IN_TIME"].ToString() +
                        "</InDate><HospitalArea>" + ds.Tables[0].Rows[0]["WARD_NAME"].ToString() +
                        "</HospitalArea><HosSectionCode>" + ds.Tables[0].Rows[0]["PAT_CLINIC_ID"].ToString() +
                        "</HosSectionCode><HosSectionName>" + ds.Tables[0].Rows[0]["DEPT_NAME"].ToString() +
                        "</HosSectionName><HosBedNo>" + ds.Tables[0].Rows[0]["BED_NO"].ToString() +
                        "</HosBedNo><HosBalance>" + ds.Tables[0].Rows[0]["PREPAY_LEFT"].ToString() +
                        "</HosBalance><IDCardNo>" + ds.Tables[0].Rows[0]["PAT_IDCARD"].ToString() +
                        "</IDCardNo><OutDate>" + ds.Tables[0].Rows[0]["PAT_LEAVE_ORDER_LEAVE_TIME"].ToString() +
                        "</OutDate><errorMsg>"  +
                        "</errorMsg></row></dataset></data>");
                }
                else if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    sb.Clear();
                    sb.Append(XmlHeader());
                    sb.Append("<errorMsg>该患者无住院信息");
                    sb.Append("</errorMsg></row></dataset></data>");
                }
                else
                {
                    sb.Clear();
                    sb.Append(XmlHeader());
                    sb.Append("<errorMsg>获取数据异常");
                    sb.Append("</errorMsg></row></dataset></data>");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<errorMsg>" + ex.Message);
                sb.Append("</errorMsg></row></dataset></data>");
            }
            // This method returns without writing a service log entry.
            return sb.ToString();
        }

        /// <summary>
        /// 住院预交金充值
        /// </summary>
        /// <param name="InparmXml">PatientID：住院病人id ，amount：充值金额，tranCardNum：银行卡号，refNum：交易流水号</param>
        /// <returns></returns>
        public string PayPerMoney(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            BankHisOutParam paramBP = new BankHisOutParam();
            DataSet ds = null; 

            // doPay ends up true only if a deposit record with this business number exists after
            // the attempt.
            bool doPay = false;
            try
            {
                xmldom.LoadXml(InparmXml);
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;
                webModel.PatInHosCode = "";
                // PatientID is the inpatient stay id; PatInHosCode is set empty before the patient
                // lookup.
                webModel.patInHosId = Convert.ToDecimal(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
                string cardNo = "";
                decimal chargeFee = 0;
                string backBusnessNO = "";
                chargeFee = Convert.ToDecimal(xmldom.SelectSingleNode("/data/dataset/row/amount").InnerText);
                cardNo = xmldom.SelectSingleNode("/data/dataset/row/tranCardNum").InnerText; 

                try
                {
                    // refNum is optional; when missing or empty, the business number is UserSysId
                    // followed by the local time as yyyyMMddHHmmss.
                    backBusnessNO = (xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText)==""? webModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss") : xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText; 
                }
                catch
                {
                     backBusnessNO = webModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                }
                //1）.通过病人id得到病人基本信息
                paramBP = webservice.GetPatInHosModelbyPatInHosCode(webModel);

                //增加预交金，预交金的名称标识及操作人、病人流水号和病人主键

                webModel.PrepayPara.PrepayRecordModel = new PrepayRecord();
                // The deposit record takes its stay id and patient id from the model returned by
                // GetPatInHosModelbyPatInHosCode just above, not from the request.
                webModel.PrepayPara.PrepayRecordModel.Amount = chargeFee;
                webModel.PrepayPara.PrepayRecordModel.CasherId = webModel.UserSysId;
                webModel.PrepayPara.PrepayRecordModel.PatInHosId = paramBP.patInHosModel.PatInHosId;
                webModel.PrepayPara.PrepayRecordModel.InPatId = paramBP.patInHosModel.InPatId;
                webModel.PrepayPara.PrepayRecordModel.IsSettle = false;
                // OrderNo, PrepayType and the -1 ids are fixed values for bank deposits.
                webModel.PrepayPara.PrepayRecordModel.OrderNo = 10;
                webModel.PrepayPara.PrepayRecordModel.PrepayIdBack = -1;
                webModel.PrepayPara.PrepayRecordModel.PrepayType = 2;
                webModel.PrepayPara.PrepayRecordModel.SettleId = -1;
                webModel.PrepayPara.PrepayRecordModel.TallySerial = -1;
                webModel.PrepayPara.PrepayRecordModel.PrepayCode = "";
                
                // The charge class comes from the patient record, not from the request.
                webModel.chargeClassId = paramBP.patInHosModel.ChargeClassId; 
                
                // The request carries no pay mode; ExchangeOutPay("2") is used only to get the POS
                // pay type id for the payment record.
                OutPayment outPayment = ExchangeOutPay("2", cardNo, chargeFee);

                PrepayPaymentRecord patTemp = new PrepayPaymentRecord();
                patTemp.Amount = chargeFee;
                patTemp.BusinessNo = backBusnessNO;
                patTemp.CardCode = cardNo;
                patTemp.PayTypeId = outPayment.PayType;
                webModel.PrepayPara.PrepayPaymentRecordList.Add(patTemp);

                 //先查询流水号是否已经收过费 2016-12-03 为了防止第三方订单已经收费过
                try
                {
                   // The duplicate check and the pending record are keyed by the stay id from the
                   // patient model and the business number.
                   DataSet FlowDS = webservice.SelectBanSettleRecord(webModel.PrepayPara.PrepayRecordModel.PatInHosId, backBusnessNO);
                   if (FlowDS != null && FlowDS.Tables[0].Rows.Count > 0)
                   {
                      string Settle_Code = FlowDS.Tables[0].Rows[0]["SETTLE_CODE"].ToString();
                      sb.Append(XmlHeader());
                      // A repeated transaction number answers isSuccess 2 with the existing
                      // SETTLE_CODE and returns at once, without updating anything or logging.
                      sb.Append("<isSuccess>2</isSuccess>");
                      sb.Append("<RcptNo>" + Settle_Code + "</RcptNo>");
                      sb.Append("<errorMsg>该流水号已存在交易记录，请查对！</errorMsg>");
                      sb.Append("</row></dataset></data>");    //支付失败则直接返回 ,不写预扣记录
                      return sb.ToString();
                   }
                   else
                   { 
                      //添加预扣记录(缴费之前操作)
                      webservice.AddBanSettleRecord(webModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, 0, backBusnessNO, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "ZYAddDeposit", "3", "-1", 1, "");
                   }
                   // DoInPrepay runs after the pending record (type "3", status argument 1) is
                   // written; its result stays in paramBP, but success is judged by the record
                   // check below.
                   paramBP = webservice.DoInPrepay(webModel);
                }
                catch(Exception ex)
                {
                   // An exception in the check, the insert or DoInPrepay is only logged, and the
                   // flow continues to the record check.
                   webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "PayPerMoney", "预交金充值");
                }
                // Success depends on whether a deposit record with this business number now
                // exists, not on DoInPrepay's result; this call passes 0 where PayForCardAccount
                // passes 1.
                doPay = webservice.IsExistPrepayRecord(webModel.PrepayPara.PrepayRecordModel.PatInHosId, backBusnessNO, 0);
                ds = null;
                if (doPay)
                {
                    try
                    {
                        
                        // The stored record supplies PREPAY_CODE for the reply and PREPAY_ID for
                        // completing the pending record.
                        ds = webservice.QueryPrepayRecord(webModel,backBusnessNO, 0);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            sb.Append(XmlHeader());
                            // With the record found, the reply is isSuccess 2, the same value as
                            // the duplicate reply above.
                            sb.Append("<isSuccess>2</isSuccess>");
                            sb.Append("<RcptNo>" + ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString() + "</RcptNo>");
                            sb.Append("<errorMsg></errorMsg>");
                            // The network settle record needs patientName, refNum, tranDateTime,
                            // tranCardNum, tranValidDate, merchantNum and termId; any failure goes
                            // to ErrorLog and the reply already built is kept.
                            try
                            {
                                InNetworkSettleMain InNetworkSettleMainModel =
                                    new InNetworkSettleMain();
                                InNetworkSettleMainModel.InNetworkSettleId = -1;
                                InNetworkSettleMainModel.PatInHosId = webModel.patInHosId;
                                InNetworkSettleMainModel.NetworkingPatClassId = -1;
                                InNetworkSettleMainModel.NetworkPatName = xmldom.SelectSingleNode("/data/dataset/row/patientName").InnerText;
                                InNetworkSettleMainModel.NetworkPatType = "0";
                                InNetworkSettleMainModel.CreateTime = LocDataBaseInfo.GetDataBaseNow();
                                InNetworkSettleMainModel.SettleType = "BankPos";
                                InNetworkSettleMainModel.SettleNo = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                                InNetworkSettleMainModel.IsInvalid = false;
                                InNetworkSettleMainModel.IsSettle = true;
                                InNetworkSettleMainModel.IsCash = true;
                                InNetworkSettleMainModel.IsNeedRefund = false;
                                InNetworkSettleMainModel.IsRefundDo = false;
                                InNetworkSettleMainModel.Amount = chargeFee;
                                InNetworkSettleMainModel.GetAmount = 0;
                                InNetworkSettleMainModel.MedAmountTotal = chargeFee;
                                InNetworkSettleMainModel.MedAmountTc = 0;
                                InNetworkSettleMainModel.MedAmountZhzf = 0;
                                InNetworkSettleMainModel.MedAmountGwy = 0;
                                InNetworkSettleMainModel.MedAmountDb = 0;
                                InNetworkSettleMainModel.MedAmountBz = 0;
                                InNetworkSettleMainModel.MedAmountJm = 0;
                                // ParseExact requires exactly the 14 digits of yyyyMMddHHmmss; any
                                // other shape throws and is logged by the catch below.
                                InNetworkSettleMainModel.NetworkSettleTime = DateTime.ParseExact(xmldom.SelectSingleNode("/data/dataset/row/tranDateTime").InnerText, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                                InNetworkSettleMainModel.SettleBackNo = "," + xmldom.SelectSingleNode("/data/dataset/row/tranCardNum").InnerText + "," + chargeFee + "," + xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/tranValidDate").InnerText + "," + Convert.ToDateTime(InNetworkSettleMainModel.NetworkSettleTime).ToString("yyyyMMdd") + "," + Convert.ToDateTime(InNetworkSettleMainModel.NetworkSettleTime).ToString("HHmmss") + ",交易成功," + xmldom.SelectSingleNode("/data/dataset/row/merchantNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/termId").InnerText;
                                InNetworkSettleMainModel.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");
                                InNetworkSettleMainModel.InvoiceId = -1;
                                InNetworkSettleMainModel.OperatorId = webModel.UserSysId;
                                InNetworkSettleMainModel.RelationId = -1;
                                InNetworkSettleMainModel.AmountPos = chargeFee;
                                webModel.InNetworkSettleMain = InNetworkSettleMainModel;
                                webservice.SaveReimInSettle(webModel);
                            }
                            catch (Exception e)
                            {
                                ErrorLog.AddErrorLog("Bankpos", e.Message, "ZbBHService.svc");
                            }
                        }
                        //3）.然后更新预结算单据
                        webservice.UpdateBanSettleRecord(webModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, patTemp.Amount, backBusnessNO, ds.Tables[0].Rows[0]["PREPAY_ID"].ToString(), 2, ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString());
                    }
                    catch (Exception ex)
                    {
                        // Reached when the record query or the status-2 update after it throws,
                        // which includes a query that returns no row. A DoInPrepay result of "0"
                        // ends as failure with status 3; otherwise, if sb is still empty, the
                        // deposit is reported as done with paramBP.businessNo. If sb already holds
                        // the found-record reply, neither branch runs and that reply stands.
                        if (paramBP.result == "0")
                        {
                            sb.Append(XmlHeader());
                            sb.Append("<isSuccess>0</isSuccess>");
                            sb.Append("<RcptNo></RcptNo>");
                            sb.Append("<errorMsg>" + paramBP.errMessage + "</errorMsg>");
                            webservice.UpdateBanSettleRecord(webModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, 0, backBusnessNO, "", 3, "");
                        }
                        else if (sb.Length == 0)
                        {
                            try
                            {
                                InNetworkSettleMain InNetworkSettleMainModel =
                                    new InNetworkSettleMain();
                                InNetworkSettleMainModel.InNetworkSettleId = -1;
                                InNetworkSettleMainModel.PatInHosId = webModel.patInHosId;
                                InNetworkSettleMainModel.NetworkingPatClassId = -1;
                                InNetworkSettleMainModel.NetworkPatName = xmldom.SelectSingleNode("/data/dataset/row/patientName").InnerText;
                                InNetworkSettleMainModel.NetworkPatType = "0";
                                InNetworkSettleMainModel.CreateTime = LocDataBaseInfo.GetDataBaseNow();
                                InNetworkSettleMainModel.SettleType = "BankPos";
                                InNetworkSettleMainModel.SettleNo = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                                InNetworkSettleMainModel.IsInvalid = false;
                                InNetworkSettleMainModel.IsSettle = true;
                                InNetworkSettleMainModel.IsCash = true;
                                InNetworkSettleMainModel.IsNeedRefund = false;
                                InNetworkSettleMainModel.IsRefundDo = false;
                                InNetworkSettleMainModel.Amount = chargeFee;
                                InNetworkSettleMainModel.GetAmount = 0;
                                InNetworkSettleMainModel.MedAmountTotal = chargeFee;
                                InNetworkSettleMainModel.MedAmountTc = 0;
                                InNetworkSettleMainModel.MedAmountZhzf = 0;
                                InNetworkSettleMainModel.MedAmountGwy = 0;
                                InNetworkSettleMainModel.MedAmountDb = 0;
                                InNetworkSettleMainModel.MedAmountBz = 0;
                                InNetworkSettleMainModel.MedAmountJm = 0;
                                InNetworkSettleMainModel.NetworkSettleTime = DateTime.ParseExact(xmldom.SelectSingleNode("/data/dataset/row/tranDateTime").InnerText, "yyyyMMddHHmmss", CultureInfo.CurrentCulture);
                                InNetworkSettleMainModel.SettleBackNo = "," + xmldom.SelectSingleNode("/data/dataset/row/tranCardNum").InnerText + "," + chargeFee + "," + xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/tranValidDate").InnerText + "," + Convert.ToDateTime(InNetworkSettleMainModel.NetworkSettleTime).ToString("yyyyMMdd") + "," + Convert.ToDateTime(InNetworkSettleMainModel.NetworkSettleTime).ToString("HHmmss") + ",交易成功," + xmldom.SelectSingleNode("/data/dataset/row/merchantNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/termId").InnerText;
                                InNetworkSettleMainModel.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");
                                InNetworkSettleMainModel.InvoiceId = -1;
                                InNetworkSettleMainModel.OperatorId = webModel.UserSysId;
                                InNetworkSettleMainModel.RelationId = -1;
                                InNetworkSettleMainModel.AmountPos = chargeFee;
                                webModel.InNetworkSettleMain = InNetworkSettleMainModel;
                                webservice.SaveReimInSettle(webModel);
                            }
                            catch (Exception e)
                            {
                                ErrorLog.AddErrorLog("Bankpos", e.Message, "ZbBHService.svc");
                            }
                            // RcptNo here is DoInPrepay's businessNo, not the PREPAY_CODE used
                            // when the record query succeeds.
                            sb.Append(XmlHeader());
                            sb.Append("<isSuccess>1</isSuccess>");
                            sb.Append("<RcptNo>" + paramBP.businessNo + "</RcptNo>");
                            sb.Append("<errorMsg></errorMsg>");
                            String tempId = "";
                            // ds may be null or empty on this path, so the record id falls back to
                            // an empty string.
                            if (ds != null && ds.Tables[0].Rows.Count > 0)
                            {
                                tempId = ds.Tables[0].Rows[0]["PREPAY_ID"].ToString();
                            }
                            else
                            {
                                tempId = "";
                            }
                            webservice.UpdateBanSettleRecord(webModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, patTemp.Amount, backBusnessNO, tempId, 2, paramBP.businessNo);
                        }
                    }
                }
                else
                {
                    // Without a deposit record the reply is isSuccess 0, and the pending record is
                    // closed with status 3 and amount 0.
                    sb.Append(XmlHeader());
                    sb.Append("<isSuccess>0</isSuccess>");
                    sb.Append("<RcptNo>" + paramBP.businessNo + "</RcptNo>");
                    sb.Append("<errorMsg></errorMsg>");
                    webservice.UpdateBanSettleRecord(webModel.PrepayPara.PrepayRecordModel.PatInHosId, cardNo, 0, backBusnessNO, "", 3, "");
                }

            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<isSuccess>0</isSuccess>");
                sb.Append("<RcptNo></RcptNo>");
                sb.Append("<errorMsg>" + ex.Message + "</errorMsg>");
            }
            // Closing tags are appended once here for every path except the duplicate return,
            // which closed its own row.
            sb.Append("</row></dataset></data>");
            // No service log entry is written for deposits.
            return sb.ToString();
        }
        #endregion

        #region 银行卡充值

        /// <summary>
        /// 根据病人就诊卡号获取病人信息
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string QueryPatientInfoByCardNo(string InparmXml)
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
                // CardNo is the HIS card code, set as OutPatCode for GetOutPatInfo.
                webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/CardNo").InnerText;
                backParam = webservice.GetOutPatInfo(webModel);
                if (backParam.result=="1")
                {
                    sb.Append(XmlHeader());
                    sb.Append("<PatientID>" + backParam.outPat.OutPatId.ToString() + "</PatientID>");
                    sb.Append("<Name>" + backParam.outPat.PatName + "</Name>");
                    sb.Append("<Gender>" + backParam.outPat.SexName + "</Gender>");//新增字段
                    sb.Append("<DOB>" + backParam.outPat.Birthdate.ToString("yyyy-MM-dd") + "</DOB>");//新增字段
                    sb.Append("<Nation>" + backParam.outPat.NationName + "</Nation>");
                    sb.Append("<IDCode>" + backParam.outPat.PatIdcard + "</IDCode>");
                    sb.Append("<Address>" + backParam.outPat.AddressName + "</Address>");
                    sb.Append("<PhoneNum>" + backParam.outPat.Telphone + "</PhoneNum>");
                    // Account is the balance of the patient's card account, read from patAccount
                    // in the back-end result.
                    sb.Append("<Account>" + backParam.patAccount.Balance.ToString() + "</Account>");//新增额度余额
                    sb.Append("<errorMsg></errorMsg>");                   
                }
                else
                {
                    sb.Append(XmlHeader());
                    // The failure reply lists every field empty, so failure and success replies
                    // have the same elements.
                    sb.Append("<PatientID></PatientID>" +
                        "<Name></Name>" +
                        "<Gender></Gender>" + //新增字段
                        "<DOB></DOB>" + //新增字段
                        "<Nation></Nation>" +
                        "<IDCode></IDCode>" +
                        "<Address></Address>" +
                        "<PhoneNum></PhoneNum>" +
                        "<Account></Account>" +//新增额度余额
                        "<errorMsg>" + backParam.errMessage + "</errorMsg>");
                }
                sb.Append("</row></dataset></data>");
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<PatientID></PatientID>" +
                        "<Name></Name>" +
                        "<Gender></Gender>" + //新增字段
                        "<DOB></DOB>" + //新增字段
                        "<Nation></Nation>" +
                        "<IDCode></IDCode>" +
                        "<Address></Address>" +
                        "<PhoneNum></PhoneNum>" +
                        "<Account></Account>" +//新增额度余额
                        "<errorMsg>" + ex.Message + "</errorMsg>"); 
                sb.Append("</row></dataset></data>");
            }
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "QueryPatientInfoByCardNo", "根据就诊卡号获取病人信息(充值)");
            return sb.ToString();
        }

        /// <summary>
        /// 向就诊卡帐户中充值
        /// </summary>
        /// <param name="InparmXml"></param>
        /// <returns></returns>
        public string PayForCardAccount(string InparmXml)
        {
            System.Xml.XmlDocument xmldom = new System.Xml.XmlDocument();
            xmldom.XmlResolver = null;
            WebServiceXmlFormEntity webModel = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            StringBuilder sb = new StringBuilder();
            BankHisOutParam backParam = new BankHisOutParam();

            //增加多BANK 
            string PayMode = "-1";//付费类型，0 表示卡支付 2 表示pos机支付
            string CardNo = "";//银行卡号
            decimal amount = 0;//充值金额
            string backNum = "";//交易流水号
            string posID = System.Convert.ToString(System.DateTime.Now);//设备编号，目前没有对这个参数赋值操作
            // idBackCardNo stays empty and is what the pending settle record receives in the
            // position where the other methods pass a terminal id.
            string idBackCardNo = "";
            string backTime="1900-01-01 00:00:00";

            try
            {
                xmldom.LoadXml(InparmXml);
                
                webModel.OutPatCode = xmldom.SelectSingleNode("/data/dataset/row/CardNo").InnerText;//门诊卡号
                webModel.outPatId = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/PatientID").InnerText);
                string CZType = xmldom.SelectSingleNode("/data/dataset/row/CZType").InnerText;//充值类型，0 表示通过银行卡支付，2 表示通过pos机支付，CA表示企业支付统筹支付
                decimal Money = decimal.Parse(xmldom.SelectSingleNode("/data/dataset/row/Money").InnerText);//充值金额
                webModel.UserSysId = xmldom.SelectSingleNode("/data/dataset/row/UserSysId").InnerText;//操作员编号
                //切换支付方式
                PayMode = CZType;
                // Only "2" and "CA" are handled; any other CZType, including "0", leaves CardNo
                // and backNum empty and amount 0, and ExchangeOutPrePay then returns a default
                // record.
                switch (CZType)
                {
                    case "2":
                        CardNo = xmldom.SelectSingleNode("/data/dataset/row/BankNo").InnerText;
                        // A POS recharge without BankNo leaves the switch here with amount 0 and
                        // no transaction number.
                        if (CardNo == "")
                        {
                            break;
                        }
                        amount = Money;
                        try
                        {
                            backNum = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                        }
                        catch
                        {
                            backNum = webModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                    case "CA":


                        CardNo = "";
                        amount = Money;
                        try
                        {
                            backNum = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                        }
                        catch
                        {
                            backNum = webModel.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss");
                        }
                        break;
                }

                //新增
                webModel.payModelList.Add(ExchangeOutPrePay(PayMode, CardNo, amount, backNum));
                // NetBillNo is refNum when the node is present, otherwise the generated number.
                webModel.NetBillNo = xmldom.SelectSingleNode("/data/dataset/row/refNum") != null ? xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText : backNum;
                //先查询流水号是否已经收过费 2016-12-03 为了防止第三方订单已经收费过
                IBankHisFactoryInterFace browservice = new BankHisFactoryInterFace();
                BankHisOutParam billbackParam = new BankHisOutParam();
                try
                {
                    // A repeated transaction number answers isSuccess false with the earlier
                    // BANK_TRAN_AMT and SETTLE_CODE and returns without logging.
                    DataSet FlowDS = browservice.SelectBanSettleRecord(webModel.outPatId, backNum);
                    if (FlowDS != null && FlowDS.Tables[0].Rows.Count > 0)
                    {
                        string Settle_Code = FlowDS.Tables[0].Rows[0]["SETTLE_CODE"].ToString();
                        sb.Append(XmlHeader());
                        sb.Append("<isSuccess>false</isSuccess>");
                        sb.Append("<KFAmount>" + FlowDS.Tables[0].Rows[0]["BANK_TRAN_AMT"].ToString() + "</KFAmount>");
                        sb.Append("<errorMsg> 该流水号已存在交易记录，请查对！</errorMsg>");
                        sb.Append("<RcptNo>" + Settle_Code + "</RcptNo>");
                        sb.Append("</row></dataset></data>");    //支付失败则直接返回 ,不写预扣记录
                        return sb.ToString();
                    }
                    else
                    {
                       //添加预扣记录(缴费之前操作)
                        browservice.AddBanSettleRecord(webModel.outPatId, CardNo, 0, backNum, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), idBackCardNo, "PayForCardAccount", "1", "-1", 1, "");
                    }
                    // ExecCardRecharge runs after the pending record (type "1", status argument 1)
                    // is written.
                    billbackParam = browservice.ExecCardRecharge(webModel);
                }
                catch (Exception ex)
                {
                     // An exception here is only logged; billbackParam keeps the object it was
                     // created with, and the record check below decides the outcome.
                     browservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "PayForCardAccount", "门诊卡充值");
                }
                // Success is judged by whether a prepay record with this transaction number
                // exists; this call passes 1 where PayPerMoney passes 0.
                bool doPay = browservice.IsExistPrepayRecord(webModel.outPatId, backNum, 1);

                DataSet ds = null; 
                if (doPay)
                {
                    try
                    {
                        
                        // With the record found, KFAmount is the requested amount and RcptNo is
                        // taken from webModel.outPat.MedNo; OUT_PREPAY_ID and PREPAY_CODE from the
                        // record then complete the pending record with status 2.
                        ds = browservice.QueryPrepayRecord(webModel, backNum, 1);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            sb.Append(XmlHeader());
                            sb.Append("<isSuccess>true</isSuccess>");
                            sb.Append("<KFAmount>" + amount.ToString() + "</KFAmount>");
                            sb.Append("<errorMsg></errorMsg>");
                            sb.Append("<RcptNo>" + webModel.outPat.MedNo.ToString() + "</RcptNo>");
                        }
                         //3）.然后更新预结算单据
                        browservice.UpdateBanSettleRecord(webModel.outPatId, CardNo, amount, backNum, ds.Tables[0].Rows[0]["OUT_PREPAY_ID"].ToString(), 2, ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString());
                    }
                    catch (Exception ex)
                    {
                        // Reached when the query or the status-2 update throws, including when no
                        // row comes back. If sb is empty and ExecCardRecharge returned "1", the
                        // recharge is reported as done; if sb is empty otherwise, it is reported
                        // as failed with status 3. A found-record reply already in sb stands
                        // unchanged.
                        if (sb.Length == 0 && billbackParam.result == "1")
                        {
                            //写门诊三方费用结算表记录,sql语句固定条件
                            if (PayMode == "2")
                            {
                                try
                                {
                                    backTime = xmldom.SelectSingleNode("/data/dataset/row/tranDateTime").InnerText;//格式化平台使用的日期            
                                    // Same yyyyMMddHHmmss slicing as in ConfirmPayBillByBankCard;
                                    // a shorter value throws and is logged below.
                                    backTime = backTime.Substring(0, 4) + "-" + backTime.Substring(4, 2) + "-" + backTime.Substring(6, 2) + " " + backTime.Substring(8, 2) + ":" + backTime.Substring(10, 2) + ":" + backTime.Substring(12, 2);

                                    OutNetworkSettleMain OutNetworkSettleMainModel =
                                        new OutNetworkSettleMain();
                                    OutNetworkSettleMainModel.OutNetworkSettleId = -1;
                                    OutNetworkSettleMainModel.OutPatId = webModel.outPatId;
                                    OutNetworkSettleMainModel.NetworkingPatClassId = -1;
                                    OutNetworkSettleMainModel.NetworkPatName = "";
                                    OutNetworkSettleMainModel.NetworkPatType = "0";
                                    OutNetworkSettleMainModel.CreateTime = LocDataBaseInfo.GetDataBaseNow();
                                    OutNetworkSettleMainModel.SettleType = "BankPos";
                                    OutNetworkSettleMainModel.SettleNo = xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText;
                                    OutNetworkSettleMainModel.IsInvalid = false;
                                    OutNetworkSettleMainModel.IsSettle = true;
                                    OutNetworkSettleMainModel.IsCash = true;
                                    OutNetworkSettleMainModel.IsNeedRefund = false;
                                    OutNetworkSettleMainModel.IsRefundDo = false;
                                    OutNetworkSettleMainModel.Amount = amount;
                                    OutNetworkSettleMainModel.GetAmount = 0;
                                    OutNetworkSettleMainModel.MedAmountTotal = amount;
                                    OutNetworkSettleMainModel.MedAmountTc = 0;
                                    OutNetworkSettleMainModel.MedAmountZhzf = 0;
                                    OutNetworkSettleMainModel.MedAmountGwy = 0;
                                    OutNetworkSettleMainModel.MedAmountDb = 0;
                                    OutNetworkSettleMainModel.MedAmountBz = 0;
                                    OutNetworkSettleMainModel.MedAmountJm = 0;
                                    // The card field in SettleBackNo comes from BankNo here, where
                                    // the bill payment uses tranCardNum.
                                    OutNetworkSettleMainModel.SettleBackNo = "," + xmldom.SelectSingleNode("/data/dataset/row/BankNo").InnerText + "," + amount + "," + xmldom.SelectSingleNode("/data/dataset/row/refNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/tranValidDate").InnerText + "," + Convert.ToDateTime(backTime).ToString("yyyyMMdd") + "," + Convert.ToDateTime(backTime).ToString("HHmmss") + ",交易成功," + xmldom.SelectSingleNode("/data/dataset/row/merchantNum").InnerText + "," + xmldom.SelectSingleNode("/data/dataset/row/termId").InnerText;

                                    OutNetworkSettleMainModel.NetworkSettleTime = Convert.ToDateTime(backTime);
                                    OutNetworkSettleMainModel.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");
                                    OutNetworkSettleMainModel.InvoiceId = -1;
                                    OutNetworkSettleMainModel.OperatorId = webModel.UserSysId;
                                    OutNetworkSettleMainModel.RelationId = -1;
                                    OutNetworkSettleMainModel.OutNetworkSettleMainId = -1;
                                    OutNetworkSettleMainModel.AmountPos = amount;
                                    webModel.OutNetworkSettleMain = OutNetworkSettleMainModel;
                                    browservice.SaveReimSettle(webModel);
                                }
                                catch (Exception e)
                                {
                                    ErrorLog.AddErrorLog("Bankpos", e.Message, "ZbBHService.svc");
                                }
                            }


                            sb.Append(XmlHeader());
                            sb.Append("<isSuccess>true</isSuccess>");
                            // KFAmount on this path is the amount ExecCardRecharge reports, not
                            // the requested amount.
                            sb.Append("<KFAmount>" + billbackParam.businessAmount.ToString() + "</KFAmount>");
                            sb.Append("<errorMsg>" + billbackParam.errMessage + "</errorMsg>");
                            sb.Append("<RcptNo>" + webModel.outPat.MedNo.ToString() + "</RcptNo>");
                            // ds may be null or empty on this path, so the record id and code fall
                            // back to empty strings.
                            bool hasRow = ds != null && ds.Tables[0].Rows.Count > 0;
                            browservice.UpdateBanSettleRecord(webModel.outPatId, CardNo, amount, backNum, hasRow ? ds.Tables[0].Rows[0]["OUT_PREPAY_ID"].ToString() : "", 2, hasRow ? ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString() : "");
                        }
                        else if (sb.Length == 0)
                        {
                            sb.Append(XmlHeader());
                            sb.Append("<isSuccess>false</isSuccess>");
                            sb.Append("<KFAmount>0</KFAmount>");
                            sb.Append("<errorMsg>" + billbackParam.errMessage + "</errorMsg>");
                            sb.Append("<RcptNo></RcptNo>");
                            browservice.UpdateBanSettleRecord(webModel.outPatId, CardNo, 0, backNum, "", 3, "");
                        }
                    }
                }
                else
                {
                    // Without a prepay record the recharge is reported as failed with the back-end
                    // message, and the pending record is closed with status 3.
                    sb.Append(XmlHeader());
                    sb.Append("<isSuccess>false</isSuccess>");
                    sb.Append("<KFAmount>0</KFAmount>");
                    sb.Append("<errorMsg>" + billbackParam.errMessage + "</errorMsg>");
                    sb.Append("<RcptNo></RcptNo>");
                    browservice.UpdateBanSettleRecord(webModel.outPatId, CardNo, 0, backNum, "", 3, "");
                }
            }
            catch (Exception ex)
            {
                sb.Clear();
                sb.Append(XmlHeader());
                sb.Append("<isSuccess>false</isSuccess>");
                sb.Append("<KFAmount>0</KFAmount>");
                sb.Append("<errorMsg>参数错误：" + ex.Message + "</errorMsg>");
                sb.Append("<RcptNo></RcptNo>");
            }           
            // Closing tags are added once for every path except the duplicate return.
            sb.Append("</row></dataset></data>");
            webservice.AddBanServiceLog(InparmXml, sb.ToString(), webModel.UserSysId, "PayForCardAccount", "向就诊卡帐户中充值");
            return sb.ToString();
        }



        /// <summary>
        /// 在原始支付类型转化为his支付类型，支付方式
        /// </summary>
        /// <param name="payMode"></param>
        /// <param name="cardNo"></param>
        /// <param name="chargeFee"></param>
        /// <returns></returns>
        public OutPayment ExchangeOutPay(string payMode, string cardNo, decimal chargeFee)
        {
            // The pay type dictionary is resolved on every call.
            IDictListDAL iDictListDAL = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            switch (payMode)
            {
                // Mode "0" maps to SelectAllPaytype(1) with usage 1, "2" to SelectAllPaytype(3)
                // with usage 3, and "CA" to SelectAllPaytype(2) with usage 3. The whole charge
                // goes into InAmount, with OutAmount 0 and invoice printing on.
                case "0":
                    OutPayment outPayment = new OutPayment()
                    {
                        PayType = iDictListDAL.SelectAllPaytype(1),
                        UsageType = 1,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0
                    };

                    return outPayment;
                case "2":

                    OutPayment outPayment2 = new OutPayment()
                    {
                        PayType = iDictListDAL.SelectAllPaytype(3),
                        UsageType = 3,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0
                    };

                    return outPayment2;
                case "CA":

                    OutPayment outPayment3 = new OutPayment()
                    {
                        PayType = iDictListDAL.SelectAllPaytype(2),
                        UsageType = 3,
                        CardNo = cardNo,
                        InAmount = chargeFee,
                        IsInvoicePrint = true,
                        OutAmount = 0
                    };

                    return outPayment3;
                // Any other mode yields an OutPayment with every field at its default, which the
                // callers attach as it is.
                default:
                    return new OutPayment();
            }
        }



        #endregion

        #region out method

        /// <summary>
        /// Returns the declaration plus &lt;data&gt;&lt;dataset&gt;&lt;row&gt;, leaving one row
        /// open; every caller must append &lt;/row&gt;&lt;/dataset&gt;&lt;/data&gt; itself, and
        /// multi-row replies write their opening tags by hand instead.
        /// </summary>
        protected string XmlHeader()
        {
            //<?xml version="1.0" encoding="utf-8" standalone="yes" ?>
            //<data>
            //  <dataset>
            //      <row>
            string XmlHeader = "";
            XmlHeader += "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>";
            XmlHeader += "<data><dataset><row>";
            return XmlHeader;
        }



        /// <summary>
        /// 无his卡号患者在his中创建患者(医保卡患者或者其他卡的签约)
        /// </summary>
        /// <param name="outPAT"></param>
        /// <param name="BankCardNo"></param>
        /// <param name="hisObj"></param>
        /// <returns></returns>
        private decimal SignContractNoHis(OutPAT outPAT, string BankCardNo, HISDataObj hisObj)
        {
            // All writes for the new patient and card go through this Transfer and are committed
            // or rolled back together.
            Transfer tran = new Transfer();
            //事务
            ICreateSerial iCreateSerial =
           ClassBuilder.GetInstance().Factory.GetDALInstance<ICreateSerial>();
            // Card and patient ids come from separate serials and are set on both objects, so the
            // new card points at the new patient and the patient at its card.
            decimal cardId = iCreateSerial.GetNewSerial("OUT_CARD_ID");//获取就诊卡id
            decimal patId = iCreateSerial.GetNewSerial("OUT_PAT_ID");//获取病人信息id

            outPAT.OutCardId = cardId;
            outPAT.OutPatId = patId;
            //创建卡信息  
            OutCards outCard = new OutCards();
            outCard.OutCardId = cardId;
            outCard.OutCardNo = outPAT.OutPatCode;//卡号
            outCard.HospitalId = hisObj.HospitalId;
            outCard.OutPatId = patId;
            // The new card starts with status 0 and type 1 and already carries the signed bank
            // card number.
            outCard.CardStatus = 0;//卡状态
            outCard.CardType = 1;//卡类型id 1- 门诊卡 2-医保卡
            outCard.PatAccountId = outPAT.PatAccountId;
            outCard.SignBankCardCode = BankCardNo;//将签约的卡号信息存储进去
            try
            {
                AbstractOutPatBL outPatBl = new OutPatBL(tran, hisObj);
                DataTable tempDT = new DataTable();//此时的病人信息传入的是一个列表，为了兼容原有的函数不进行重新写一个函数
                // An empty table is passed for the list parameter. A true result commits and
                // returns the new patient id; false rolls back and returns -1.
                bool flag = outPatBl.AddNewOutPatient(outPAT, outCard, tempDT, true);
                if (flag)
                {
                    tran.ExecuteAll();
                    return outPAT.OutPatId;
                }
                else
                {
                    tran.RollbackTran();
                    return -1;
                }
            }
            catch (Exception e)
            {
                // On an exception the work is rolled back and replaced by a fixed message, so the
                // underlying exception's text does not reach the caller.
                tran.RollbackTran();
                throw new Exception("无his卡号患者签约失败！");
            }
        }

        /// <summary>
        /// 在原始支付类型转化为his支付类型，支付方式(预缴金)
        /// </summary>
        /// <param name="payMode"></param>
        /// <param name="cardNo"></param>
        /// <param name="chargeFee"></param>
        /// <returns></returns>
        public OutPrepayPaymentRecord ExchangeOutPrePay(string payMode, string cardNo, decimal chargeFee,string BusiNo)
        {
            // Only "2" (SelectAllPaytype(3)) and "CA" (SelectAllPaytype(2)) are mapped; any other
            // mode, including card mode "0", gets an empty record with zero amount and no business
            // number.
            IDictListDAL iDictListDAL = ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            switch (payMode)
            {
                case "2"://2:PX
                    OutPrepayPaymentRecord outPrepayPaymentRecord2 = new OutPrepayPaymentRecord()
                    {
                        PayTypeId = iDictListDAL.SelectAllPaytype(3),
                        Amount = chargeFee,
                        CardCode = cardNo,
                        BusinessNo = BusiNo
                    };

                    return outPrepayPaymentRecord2;
                case "CA":
                    OutPrepayPaymentRecord outPrepayPaymentRecord3 = new OutPrepayPaymentRecord()
                    {
                        PayTypeId = iDictListDAL.SelectAllPaytype(2),
                        Amount = chargeFee,
                        CardCode = cardNo,
                        BusinessNo = BusiNo
                    };

                    return outPrepayPaymentRecord3;
                default:
                    return new OutPrepayPaymentRecord();
            }
        }


        /// <summary>
        /// 金额舍入
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        private decimal AmountRount(decimal amount)
        {
            decimal bceAmount = amount;
            // RoundType picks the method and Precision the number of decimals, both read from
            // configuration; a non-numeric Precision throws before the switch.
            string redType = ConfigMZSK.GetConfigValueForValue("RoundType", "RoundType");
            string decLength = ConfigMZSK.GetConfigValueForValue("RoundType", "Precision");
            //小数点后保留位数
            decimal tempPointS = Convert.ToDecimal(Math.Pow(10, Convert.ToDouble(decLength)));

            // The amount is scaled by 10 to the power Precision so Ceiling and Floor act on the
            // last kept decimal; 17.341 with precision 2 becomes 1734.1.
            amount = amount * tempPointS;
            decimal d;
            switch (redType)
            {
                case "1":
                    // Type 1 rounds up: 1734.1 becomes 1735, which is 17.35 after scaling back.
                    return Math.Ceiling(amount) / tempPointS; ;
                case "2":
                    // Type 2 rounds down: 1734.1 becomes 1734, which is 17.34 after scaling back.
                    return Math.Floor(amount) / tempPointS; ;
                case "3":
                    // Type 3 rounds the unscaled amount to Precision decimals through MathTools;
                    // type 4 returns it unchanged.
                    return MathTools.Round(bceAmount, Convert.ToInt32(decLength));
                case "4":
                    return bceAmount;
                case "5":
                    // Type 5 works in half units: a fraction above 0.75 goes to the next whole
                    // number, zero stays, anything else becomes .5; 17.80 gives 18, 17.75 gives
                    // 17.5, 17.20 gives 17.5.
                    d = bceAmount - Math.Truncate(bceAmount);
                    if (d > Convert.ToDecimal(0.75))
                    {
                        return Math.Truncate(bceAmount) + 1;
                    }
                    if (d == 0)
                    {
                        return bceAmount;
                    }
                    else
                    {
                        return Math.Truncate(bceAmount) + Convert.ToDecimal(0.5);
                    }
                default:
                    break;
            }
            // An unknown RoundType throws instead of returning an unrounded amount.
            throw new Exception("错误的配置信息{MZSK_CONFIG:RoundType:RoundType}");
        }
        #endregion

        #region 银行服务接口
       
        /// <summary>
        /// 银行门诊充值--撤销
        /// </summary>
        /// <param name="outPrepayId"></param>
        /// <param name="patId"></param>
        /// <param name="operatorId"></param>
        /// <returns></returns>
        public string RechargeCancellation(decimal outPrepayId, decimal patId, string operatorId)
        {
            IBankHisFactoryInterFace webservice = new BankHisFactoryInterFace();
            // Unlike the other endpoints it takes plain values rather than XML and passes them
            // straight to the back end, with no log entry written here.
            return webservice.RechargeCancellation(outPrepayId, patId, operatorId);
        }

        #endregion
        #endregion
    }
}
