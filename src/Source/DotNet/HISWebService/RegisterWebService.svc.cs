/*
 * Exposes two XML-in, XML-out operations that book and cancel outpatient registrations for an
 * external caller. ExecAppointmentRegister parses the request and resolves the cashier,
 * department, card type, patient and pay type. It returns an earlier result when the trade number
 * is already settled, and it checks the department's sex and age limits. It may record a cash
 * payment, then works out and saves the charges and the register on one Transfer committed by
 * ExecuteAll. CancelAppointmentRegister finds the invoice, builds refund quantities, checks the
 * validity window and calls InvalidRegister. Each call builds its own HISDataObj, so calls share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;
using ZYHISBLLComm;
using ZYHISBLLComm.Charge;
using ZYHISBLLComm.Out;
using ZYHISBLLMZSK;
using ZYHISDAL;
using ZYHISModel;
using ZYHISDAL.COMM;
using ZYHISModel.DICT;
using ZYHISDAL.Out;
using ZYUtilTools;
using System.Data;
using ZYHISBLLMZYSZ;

namespace HISWebService.BankHos
{
    /// <summary>
    /// Holds no fields: every operation builds its own data context and business objects per call
    /// and reads request values through GetXmlNodeValue.
    /// </summary>
    public class RegisterWebService : IRegisterWebService
    {
        /// <summary>
        /// Has an empty body and returns at once, so calling it has no effect.
        /// </summary>
        public void DoWork()
        {
        }

        /// <summary>
        /// 执行预约或者挂号
        /// </summary>
        public string ExecAppointmentRegister(string inValue)
        {
            // Accumulates the reply document; each return path appends the closing root tag before
            // turning the builder into the returned string.
            StringBuilder returnStr = new StringBuilder();
            returnStr.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");

            string CasherId = "";
            string outCardNo = "";
            string outPatName = "";
            string patIdCardNo = "";
            string patPhone = "";
            // Overwritten from the request; a value of "-1" is later read as "no known patient
            // id", which keeps the card number in the patient lookup.
            string outPatId = "-1";
            int registerClassId = -1;
            string docId = "";
            string deptCode = "";
            string registerTime = "";
            int payTypeId = -1;
            string tradeNo = "";
            decimal tradeAmount = 0;
            string dateTraded = "";


            #region 解析入参
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // request.
            xmlDoc.XmlResolver = null;
            try
            {
                // Any failure in this block lands in the catch below. That covers malformed XML
                // and a missing node, since SelectSingleNode then yields null and InnerText
                // throws. It also covers an empty or non-numeric registerClassId, payTypeId or
                // tradeAmount, where Convert throws FormatException.
                xmlDoc.LoadXml(inValue);
                CasherId = GetXmlNodeValue(xmlDoc, "root", "casherId");
                outCardNo = GetXmlNodeValue(xmlDoc, "root", "outCardNo");
                outPatName = GetXmlNodeValue(xmlDoc, "root", "outPatName");
                patIdCardNo = GetXmlNodeValue(xmlDoc, "root", "patIdCardNo");
                patPhone = GetXmlNodeValue(xmlDoc, "root", "patPhone");
                outPatId = GetXmlNodeValue(xmlDoc, "root", "outPatId");
                registerClassId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "registerClassId"));
                docId = GetXmlNodeValue(xmlDoc, "root", "docId");
                deptCode = GetXmlNodeValue(xmlDoc, "root", "deptCode");
                registerTime = GetXmlNodeValue(xmlDoc, "root", "registerTime");
                payTypeId = Convert.ToInt32(GetXmlNodeValue(xmlDoc, "root", "payTypeId"));
                tradeNo = GetXmlNodeValue(xmlDoc, "root", "tradeNo");
                tradeAmount = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "tradeAmount"));
                dateTraded = GetXmlNodeValue(xmlDoc, "root", "traedTime");           
            }
            catch (Exception e)
            {
                // Logs the exception and answers flagSuc 0 with the exception text and registerId
                // -1; nothing has touched the database yet.
                ErrorLog.AddErrorLog("ExecAppointmentRegister", e, "RegisterWebService");
                returnStr.Append("<flagSuc>0</flagSuc>");
                returnStr.AppendFormat("<errMsg>{0}</errMsg>", e.Message);
                returnStr.Append("<registerId>-1</registerId>");
                returnStr.Append("</root>");
                return returnStr.ToString();
            }
            
            #endregion

            // The business objects below are all handed this same object, so they see the operator
            // context that is filled in after the cashier lookup.
            HISDataObj hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            SystemUserBL systemUserBL = new SystemUserBL(hisDataObj);
            // A null user means the casherId does not match an operator, and the call stops before
            // any patient or payment work.
            SystemUser systemUser = systemUserBL.GetSystemUserById(CasherId);
            if (systemUser == null)
            {
                returnStr.Append("<flagSuc>0</flagSuc>");
                returnStr.Append("<errMsg>解析入参失败,casherId操作员编号有误</errMsg>");
                returnStr.Append("<registerId>-1</registerId>");
                returnStr.Append("</root>");
                return returnStr.ToString();
            }

            hisDataObj.SystemUser = systemUser;
            hisDataObj.DeptId = systemUser.DeptId;
            hisDataObj.UserSysId = systemUser.UserSysId;
            hisDataObj.HospitalId = systemUser.HospitalId;
            // This channel has no workstation; -1 is passed on to SelectWorkStationById and to the
            // after-register stored procedure.
            hisDataObj.WorkStationId = -1;
            // When this setting is "1" it changes four steps: whether a cash payment record is
            // written and later updated, and whether a null charge list throws. It also decides
            // whether charges are saved even when every amount is zero, and whether an invoice is
            // linked to the payment.
            string chargeZero = ConfigMZSK.GetConfigValueForValue("RegisterSet", "ChargeIsZeroIsProduceInvoice");

            // The department is found by its code; its DeptId then drives the sex and age limits
            // and the register row.
            IDepartmentDAL iDepartmentDAL = ClassBuilder.GetInstance().GetClass<IDepartmentDAL>();
            Department department = iDepartmentDAL.SelectDepartmentByCode(deptCode);
            if (department == null)
            {
                returnStr.Append("<flagSuc>0</flagSuc>");
                returnStr.AppendFormat("<errMsg>解析入参失败,没有deptCode对应的科室信息</errMsg>");
                returnStr.Append("<registerId>-1</registerId>");
                returnStr.Append("</root>");
                return returnStr.ToString();
            }

            MobilePaymentRequest mobilePaymentRequest = new MobilePaymentRequest();
            MobilePaymentResponse mobilePaymentResponse = new MobilePaymentResponse();
            MobilePaymentBL mobilePaymentBL = new MobilePaymentBL(hisDataObj);
            // Starts empty; it is replaced by the stored record when the trade number is already
            // settled, otherwise it is filled and inserted in the own-expense block below and
            // later updated.
            MobilePaymentRecord mobilePaymentRecord = new MobilePaymentRecord();

            // Card type resolves in three steps: default 1, then CardNo when one person may hold
            // several cards, then the first card-type row whose CARD_LENGTH equals the card
            // number's length. Example: a 10-character card with a row CARD_LENGTH=10 takes that
            // row's CARD_TYPE_ID whatever the earlier steps chose.
            int cardTypeId = 1;
            if (ZYHISBLLComm.ConfigMZSK.GetConfigValueForValue("ReadCardConfig", "IsOpenOnePersonManyCards") == "1")//倘若使用多卡号支持
            {
                cardTypeId = (int)CardType.CardNo;
            }

            OutCardsBLL outCardsBLL = new OutCardsBLL(hisDataObj);
            DataTable gvCardType = outCardsBLL.GetCardTypeByLength();
            // The filter is built from the integer length, so an empty card number selects rows
            // with CARD_LENGTH=0.
            DataRow[] outCardTypes = gvCardType.Select("CARD_LENGTH=" + outCardNo.Length);
            if (outCardTypes.Length > 0)
            {
                cardTypeId = Convert.ToInt32(outCardTypes[0]["CARD_TYPE_ID"]);
            }
            OutPatBL outPatBL = new OutPatBL(hisDataObj);
            // When the caller supplies an existing patient id, the card number is blanked so only
            // the id, not the card, is passed to CheckPatInfoAndCreatePat.
            if (outPatId != "-1")
            {
                outCardNo = "";
            }
            OutPAT outPat2 = null;
            try
            {
                // Finds or creates the outpatient record from the card, identity number, name and
                // phone. A null result or an exception ends the call with flagSuc 0 and no
                // registerId element.
                outPat2 = ((AbstractOutPatBL)outPatBL).CheckPatInfoAndCreatePat(outCardNo, patIdCardNo, Convert.ToString(cardTypeId),
                                                      outPatName, patPhone, "", "-1", "", "", "", outPatId);
                if (outPat2 == null)
                {
                    returnStr.Append("<flagSuc>0</flagSuc>");
                    returnStr.Append("<errMsg>处理患者信息有误</errMsg>");
                    returnStr.Append("</root>");
                    return returnStr.ToString();
                }
            }
            catch (Exception e)
            {
                returnStr.Append("<flagSuc>0</flagSuc>");
                returnStr.Append("<errMsg>" + e.Message + "</errMsg>");
                returnStr.Append("</root>");
                return returnStr.ToString();
            }

            // Repeat guard keyed on the caller's trade number. If a balance record already exists
            // for it, no new register is made. A linked invoice gives flagSuc 1 with the earlier
            // registerId and invoiceId; no link gives flagSuc 0. An empty trade number skips the
            // guard.
            if (tradeNo != "")
            {
                DataSet dat = mobilePaymentBL.SelectMobBalanceByHiSTrade(tradeNo);
                if (dat != null && dat.Tables[0].Rows.Count > 0)
                {
                    mobilePaymentRecord = mobilePaymentBL.SelectMobilePaymentRecord(tradeNo);
                    DataSet dset2 = mobilePaymentBL.SelectNetPaymentVsInvoiceId(mobilePaymentRecord.MobPaymentId);

                    IRegisterDAL iRegisterDAL = ClassBuilder.GetInstance().GetClass<IRegisterDAL>();
                    if (dset2 != null && dset2.Tables[0].Rows.Count > 0)
                    {
                        // Only the first linked invoice row is used to find the earlier register.
                        RegisterInfo register1 = iRegisterDAL.SelectRegisterbyInvoiceId(Convert.ToDecimal(dset2.Tables[0].Rows[0]["INVOICE_ID"]));
                        returnStr.Append("<flagSuc>1</flagSuc>");
                        returnStr.Append("<errMsg>存在该结算信息，请处理</errMsg>");
                        returnStr.AppendFormat("<registerId>{0}</registerId>", register1.RegisterId);
                        returnStr.AppendFormat("<invoiceId>{0}</invoiceId>", register1.InvoiceId);
                        returnStr.AppendFormat("<outPatCode>{0}</outPatCode>", outPat2.OutPatCode);
                        returnStr.Append("</root>");
                        return returnStr.ToString();
                    }
                    else
                    {
                        returnStr.Append("<flagSuc>0</flagSuc>");
                        returnStr.Append("<errMsg>存在该结算信息，但获取挂号数据错误</errMsg>");
                        returnStr.Append("</root>");
                        return returnStr.ToString();
                    }
                }
            }
            #region 性别 年龄限制
            //deptId 科室编码  outPat2 门诊患者信息
            try
            {
                DepartmentBL departmentBL = new DepartmentBL(hisDataObj);
                // SexLimit -1 and AgeLimit 1000 are the values that switch these checks off. Each
                // breach is raised as an exception whose message, naming the department, becomes
                // errMsg.
                OutDeptSpecial outDeptSpecial = departmentBL.GetOutDeptSpecialInfo(department.DeptId);
                if (outDeptSpecial.SexLimit != -1)
                {
                    if (outPat2.Sex != outDeptSpecial.SexLimit)
                    {
                        DataSet deptDataSet = departmentBL.SelectDeptByDeptIds(department.DeptId);
                        throw (new Exception("性别" + outPat2.SexName + "不能挂" + deptDataSet.Tables[0].Rows[0]["DEPT_NAME"].ToString()));
                    }
                }

                if (outDeptSpecial.AgeLimit != 1000)
                {
                    // Only ages ending in 岁 are compared. Example: "70岁" with AgeLimit 65 gives 70
                    // > 65 and is rejected. "3岁" with AgeLimitDown 5 is rejected as too young.
                    // Other endings skip both bounds. An empty Age makes Substring throw, and the
                    // catch below reports it.
                    string patAgeEnd = outPat2.Age.Substring(outPat2.Age.Length - 1);
                    if (patAgeEnd == "岁")
                    {
                        int patagei = Convert.ToInt32(outPat2.Age.Substring(0, outPat2.Age.Length - 1));
                        if (patagei > outDeptSpecial.AgeLimit)
                        {
                            DataSet deptDataSet = departmentBL.SelectDeptByDeptIds(department.DeptId);
                            throw (new Exception("超过" + outDeptSpecial.AgeLimit.ToString() + "岁不能挂" + deptDataSet.Tables[0].Rows[0]["DEPT_NAME"].ToString()));
                        }
                        if (patagei < outDeptSpecial.AgeLimitDown)
                        {
                            DataSet deptDataSet = departmentBL.SelectDeptByDeptIds(department.DeptId);
                            throw (new Exception("小于" + outDeptSpecial.AgeLimitDown.ToString() + "岁不能挂" + deptDataSet.Tables[0].Rows[0]["DEPT_NAME"].ToString()));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                returnStr.Append("<flagSuc>0</flagSuc>");
                returnStr.Append("<errMsg>" + e.Message + "</errMsg>");
                returnStr.Append("</root>");
                return returnStr.ToString();
            }
            #endregion

            IPayTypeDAL iPayTypeDAL = ClassBuilder.GetInstance().GetClass<IPayTypeDAL>();
            // An unknown payTypeId yields null and stops the call before any payment record or
            // register is written.
            PayType payType = iPayTypeDAL.SelectPayTypeByPayTypeId(payTypeId);
            if (payType == null)
            {
                returnStr.Append("<flagSuc>0</flagSuc>");
                returnStr.Append("<errMsg>传入的payTypeId不正确</errMsg>");
                returnStr.Append("</root>");
                return returnStr.ToString();
            }

            #region  创建网络支付表
            //非自费的是没有自费明细表的
            bool isOwnExp = true;
            // Pay types with UsageType 1 or 2 are treated as not self-paid, so no cash payment
            // record is created or later updated for them.
            if (payType.UsageType == 1 || payType.UsageType == 2)
            {
                isOwnExp = false;
            }

            if (isOwnExp)
            {
                // The record is inserted with status PayingComplete and cash as its pay type.
                // After a successful commit it moves to Complete; on an exception it moves to
                // PayingException. A negative amount or a chargeZero other than "1" skips the
                // insert.
                if (tradeAmount >= 0 && chargeZero == "1")
                {
                    mobilePaymentRecord.AuthCode = "";
                    mobilePaymentRecord.TradeAmount = tradeAmount;
                    mobilePaymentRecord.CreateTime = hisDataObj.DateTimeNow;
                    mobilePaymentRecord.HospitalId = hisDataObj.HospitalId;
                    mobilePaymentRecord.OperatorId = hisDataObj.UserSysId;
                    mobilePaymentRecord.PatId = outPat2.OutPatId;
                    mobilePaymentRecord.PayType = (int)PaymentType.Cash;
                    mobilePaymentRecord.TradeNoHis = tradeNo;
                    mobilePaymentRecord.TradeStatus = (int)MobileTradeStatus.PayingComplete;
                    mobilePaymentRecord.PatType = 1;
                    mobilePaymentRecord.TradeType = (int)MobileTradeType.TradeAmount;
                    mobilePaymentRecord.UsePayment = 1;
                    mobilePaymentBL.InsertMobilePaymentRecord(mobilePaymentRecord);
                }
            }
            #endregion

            // Bundles patient, register, pay list and workstation so the later charge and save
            // calls read one shared set of values.
            ParamRegisterCreate prc = new ParamRegisterCreate()
            {
                InvoiceXMLStr = null,
                OutPatInfo = outPat2,
                PayList = new List<OutPayment>(),
                RegisterInfo = new RegisterInfo(),
                WorkStationInfo = new WorkStation()
            };
            try
            {
                #region  参数保存_组织挂号
                prc.RegisterInfo.OutPatId = outPat2.OutPatId;
                prc.RegisterInfo.DeptId = department.DeptId;
                prc.RegisterInfo.DocId = docId;
                prc.RegisterInfo.RegisterClassId = registerClassId;
                prc.RegisterInfo.OutEmrClassId = -1;
                prc.RegisterInfo.OperatorId = hisDataObj.UserSysId;
                prc.RegisterInfo.OutEmrCode = "";
                prc.RegisterInfo.IsFirst = false;
                prc.RegisterInfo.RegisterTypeId = 1;
                // DateTime.Parse throws on an unparsable registerTime; the outer catch reports it
                // with registerId -1.
                prc.RegisterInfo.RegisterTime = DateTime.Parse(registerTime);

                //挂号类型                                       
                prc.RegisterInfo.RegisterStatus = (int)RegisterType.NormalRegister;
                prc.RegisterInfo.RegisterSource = (int)RegisterSource.BankRegisterSys;
                prc.RegisterInfo.OperatorDeptId = hisDataObj.DeptId;
                prc.RegisterInfo.NetWorkBillNo = "";
                // In cycle mode "2" the register gets the CYCLE_ID of the first cycle row matching
                // the register time; with no row CycleId keeps its default.
                if (ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "IsRegisterByCycleTime") == "2")
                {
                    RegisterBL registerBL = new RegisterBL(hisDataObj);
                    DataSet dset = registerBL.GetCycleTimeByRegisterTime(DateTime.Parse(registerTime));
                    if (dset != null && dset.Tables[0].Rows.Count > 0)
                    {
                        prc.RegisterInfo.CycleId = Convert.ToDecimal(dset.Tables[0].Rows[0]["CYCLE_ID"]);
                    }
                }

                IWorkStationDAL workStationDAL = ClassBuilder.GetInstance().GetClass<IWorkStationDAL>();
                // The context is set on the DAL before the workstation lookup so it queries with
                // the current operator.
                workStationDAL.HisDataObj = hisDataObj;

                prc.WorkStationInfo = workStationDAL.SelectWorkStationById(hisDataObj.WorkStationId);
                //结算方式
                {
                    // A single payment line carries the whole trade amount as money received, with
                    // nothing given back.
                    OutPayment objPayment = new OutPayment();
                    objPayment.PayType = int.Parse(payType.Id);
                    objPayment.UsageType = payType.UsageType;
                    objPayment.InAmount = tradeAmount;
                    objPayment.OutAmount = 0;
                    prc.PayList.Add(objPayment);
                }

                IRegisterBuilderBL registerCreate = new RegisterBuilderBL(hisDataObj);
                string info3 = "";
                // Runs the pre-register stored procedure; only the exact string "true" lets
                // registration continue, and info3 receives the reason shown to the caller
                // otherwise.
                string s3 = registerCreate.RegistrationJurisdictionSP(prc.RegisterInfo.OutPatId,
                                                 prc.RegisterInfo.DocId, prc.RegisterInfo.RegisterClassId,
                                                 prc.RegisterInfo.DeptId, hisDataObj.UserSysId, ref info3);
                if (s3 != "true")
                {
                    returnStr.Append("<flagSuc>0</flagSuc>");
                    returnStr.AppendFormat("<errMsg>执行挂号前的存储过程失败，失败原因:{0}</errMsg>", info3);
                    returnStr.Append("</root>");
                    return returnStr.ToString();
                }
                #endregion

                #region  保存数据-挂号信息
                // The patient, register, charge and register-class components below are all built
                // on this Transfer. ExecuteAll is the step whose failure message names it as the
                // transaction commit, so a throw before it skips that step.
                ITransfer tf = new Transfer();
                try
                {
                    bool flag4 = true;
                    decimal invoiceId2 = 0M;
                    string invoiceNo2;
                    string base64Reprint2 = "-1";
                    bool chargeExist2 = false;
                    IList<OutCharge> chargelist1 = null;
                    AbstractOutPatBL outpatBL = new OutPatBL(tf, hisDataObj);
                    IRegisterBL registerBL = new RegisterBL(tf, hisDataObj);
                    prc.RegisterInfo.OutPatId = prc.OutPatInfo.OutPatId;
                    IRegisterChargeBL registerChargeBL = new RegisterChargeBL(tf, hisDataObj);
                    ParamGetRegisterCharge pas = new ParamGetRegisterCharge()
                    {
                        OutPatInfo = prc.OutPatInfo,
                        RegisterInfo = prc.RegisterInfo,
                        WorkStationInfo = prc.WorkStationInfo,
                    };
                    // The charge list drives both whether the register is marked as charged and
                    // which invoice it points to.
                    chargelist1 = registerChargeBL.GetNewRegisterCharges(pas, false);

                    // With chargeZero not "1", a null list is not caught here; the Count in the
                    // loop below then throws and the catch reports it.
                    if (chargelist1 == null && chargeZero == "1")
                    {
                        throw (new Exception("获取挂号费用失败"));
                    }

                    // Stops at the first non-zero amount. Example: amounts 0 and 5 set
                    // chargeExist2 true; all zeros leave it false.
                    for (int i = 0; i < chargelist1.Count; i++)
                    {
                        if ((chargelist1[i]).Amount != 0)
                        {
                            chargeExist2 = true;
                            break;
                        }
                    }
                    // IsCharge follows the charge check only for register classes that allow
                    // adding register info; other classes are marked uncharged.
                    if (registerBL.CheckAddRegInfoByRegisterClassId(pas.RegisterInfo.RegisterClassId))
                    {
                        prc.RegisterInfo.IsCharge = chargeExist2;
                    }
                    else
                    {
                        prc.RegisterInfo.IsCharge = false;
                    }

                    // Charges are saved when something is owed or when zero-amount invoices are
                    // configured; TallyTime is stamped just before the save.
                    if (chargeExist2 || chargeZero == "1")
                    {
                        ParamSaveRegisterCharge psrc = new ParamSaveRegisterCharge()
                        {
                            OutPatInfo = prc.OutPatInfo,
                            PayList = prc.PayList,
                            RegisterInfo = prc.RegisterInfo,
                            WorkStationInfo = prc.WorkStationInfo,
                            ChargeList = chargelist1
                        };

                        prc.RegisterInfo.TallyTime = hisDataObj.DateTimeNow;
                        prc.InvoiceXMLStr = registerChargeBL.SaveRegisterCharge(psrc);
                    }
                    // The register takes the first charge's InvoiceId, read after the save. When
                    // nothing was saved or the list is empty, the invoice id stays 0.
                    if ((chargeExist2 || chargeZero == "1") && chargelist1.Count > 0)
                    {

                        invoiceId2 = chargelist1[0].InvoiceId;
                        invoiceNo2 = chargelist1[0].InvoiceId.ToString();
                        OutChargeMain outChargeMain = outpatBL.getInvoiceMainInfo(invoiceId2);
                        if (outChargeMain != null)
                            base64Reprint2 = outChargeMain.ReceiverAmount.ToString();
                    }
                    else
                    {
                        invoiceNo2 = "不含费用";
                    }

                    prc.RegisterInfo.InvoiceId = invoiceId2;
                    prc.RegisterInfo.OutPatId = prc.OutPatInfo.OutPatId;

                    // With no charge lines at all, the register class's free flag decides IsCharge
                    // instead.
                    if (!chargeExist2 && chargelist1.Count == 0)
                    {
                        ZYHISDAL.DICT.IRegisterClassDAL iRegisterClassDAL = ClassBuilder.GetInstance().GetClass<ZYHISDAL.DICT.IRegisterClassDAL>(tf);
                        prc.RegisterInfo.IsCharge = iRegisterClassDAL.RegisterClassIsFree(prc.RegisterInfo.RegisterClassId);
                    }

                    ParamSaveRegisterInfo psri = new ParamSaveRegisterInfo()
                    {
                        RegisterInfo = prc.RegisterInfo,
                        RType = null,
                        WorkStationInfo = prc.WorkStationInfo
                    };
                    // Classes that do not allow adding register info write no register row.
                    // RegisterId is set to -1 and flag4 stays true, so the success reply carries
                    // registerId -1.
                    if (registerBL.CheckAddRegInfoByRegisterClassId(psri.RegisterInfo.RegisterClassId))
                    {
                        flag4 = registerBL.AddNewRegister(psri);
                    }
                    else
                    {
                        psri.RegisterInfo.RegisterId = -1;
                    }
                    if (flag4)
                    {
                        // The optional doctor text message replaces "**" in the configured
                        // template with the patient's name. It is sent only when the doctor's
                        // phone is non-empty and starts with "1". A false send result aborts the
                        // call before the commit.
                        if (ConfigMZSK.GetConfigValueForValue("SendDocPhoneMessage", "IsSendPhoneMessageToDoc") == "1")
                        {
                            SendPhoneMessageBLL smsbll = new SendPhoneMessageBLL(tf, hisDataObj);
                            SystemUserBL systemUserBL1 = new SystemUserBL(hisDataObj);
                            ZYHISModel.SystemUser docUser = systemUserBL1.GetSystemUserByIdWithFullInfo(psri.RegisterInfo.DocId);
                            string templete = ConfigMZSK.GetConfigValueForValue("SendDocPhoneMessage", "SendPhoneMessage");
                            templete = templete.Replace("**", prc.OutPatInfo.PatName);

                            if (docUser != null && docUser.Telphone != null && docUser.Telphone != "" && docUser.Telphone.Substring(0, 1) == "1")
                            {
                                flag4 = smsbll.SendPhoneMessageToDoc(docUser.Telphone, templete);
                            }

                        }
                    }

                    // Any false step is turned into an exception so the catch below marks the
                    // payment as failed and answers flagSuc 0.
                    if (!flag4)
                    {
                        throw (new Exception("程序错误"));
                    }

                    // Commit point: a false result is reported as a failed transaction commit
                    // through the same catch.
                    flag4 = tf.ExecuteAll();
                    if (!flag4)
                    {
                        throw (new Exception("程序错误:提交事务失败"));
                    }

                    // The success flag here is 10001, not 1, so callers can tell a fresh
                    // registration from the repeat-trade reply above.
                    returnStr.Append("<flagSuc>10001</flagSuc>");
                    returnStr.AppendFormat("<registerId>{0}</registerId>", psri.RegisterInfo.RegisterId);
                    returnStr.AppendFormat("<invoiceId>{0}</invoiceId>", psri.RegisterInfo.InvoiceId);
                    returnStr.AppendFormat("<outPatCode>{0}</outPatCode>", outPat2.OutPatCode);
                    returnStr.Append("</root>");

                    // Runs after the commit, so a failure here is only logged. The register stands
                    // and the reply already built is still returned, while the payment record may
                    // keep its earlier status.
                    if (isOwnExp && chargeZero == "1")
                    {
                        try
                        {
                            mobilePaymentRecord.TradeStatus = (int)MobileTradeStatus.Complete;
                            mobilePaymentRecord.TradeTime = hisDataObj.DateTimeNow;
                            mobilePaymentBL.UpdateMobilePaymentRecord(mobilePaymentRecord);
                            Dictionary<decimal, int> dict = new Dictionary<decimal, int>();
                            dict.Add(psri.RegisterInfo.InvoiceId, (int)MobileTradePayOut.INVOICE);
                            // Links the payment to the register's invoice; this link is what the
                            // repeat guard at the top finds on a second call with the same trade
                            // number.
                            mobilePaymentBL.InsertNetPaymentVsInvoice(mobilePaymentRecord.MobPaymentId, dict);
                        }
                        catch (Exception e2)
                        {
                            ErrorLog.AddErrorLog("ExecAppointmentRegister", e2, "RegisterWebService");
                        }
                    }

                    #region  执行挂号之后存储过程
                    // The after-register stored procedure runs outside the Transfer once the
                    // register exists; its errors are logged with its message and do not change
                    // the reply.
                    string message1 = "";
                    try
                    {
                        OutStoredExecBL outStoredExecBLL = new OutStoredExecBL(hisDataObj);
                        outStoredExecBLL.RunStoreAfterRegister(psri.RegisterInfo.OutPatId, psri.RegisterInfo.RegisterId,
                                                        hisDataObj.UserSysId, hisDataObj.WorkStationId, prc.RegisterInfo.NetWorkBillNo, ref message1);
                    }
                    catch (Exception e)
                    {
                        ErrorLog.AddErrorLog("星海预约挂号 执行挂号成功后的存储过程错误", e, message1);
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    // The payment record is marked PayingException so it is not left as
                    // PayingComplete after a failed registration.
                    if (isOwnExp && chargeZero == "1")
                    {
                        mobilePaymentRecord.TradeStatus = (int)MobileTradeStatus.PayingException;
                        mobilePaymentRecord.TradeTime = hisDataObj.DateTimeNow;
                        mobilePaymentBL.UpdateMobilePaymentRecord(mobilePaymentRecord);
                    }

                    ErrorLog.AddErrorLog("ExecAppointmentRegister", e, "RegisterWebService");
                    returnStr.Append("<flagSuc>0</flagSuc>");
                    returnStr.Append("<errMsg>" + e.Message + "</errMsg>");
                    returnStr.Append("<registerId>-1</registerId>");
                    returnStr.Append("</root>");
                    return returnStr.ToString();
                }
                #endregion
            }
            catch (Exception e)
            {
                // Catches errors raised outside the inner block, such as a bad registerTime or a
                // failing workstation lookup, and marks the payment record the same way.
                if (isOwnExp && mobilePaymentRecord != null && chargeZero == "1")
                {
                    mobilePaymentRecord.TradeStatus = (int)MobileTradeStatus.PayingException;
                    mobilePaymentRecord.TradeTime = hisDataObj.DateTimeNow;
                    mobilePaymentBL.UpdateMobilePaymentRecord(mobilePaymentRecord);
                }

                ErrorLog.AddErrorLog("ExecAppointmentRegister", e, "RegisterWebService");
                returnStr.Append("<flagSuc>0</flagSuc>");
                returnStr.Append("<errMsg>" + e.Message + "</errMsg>");
                returnStr.Append("<registerId>-1</registerId>");
                returnStr.Append("</root>");
                return returnStr.ToString();
            }
            // Reached only after the committed success path, whose reply already ends with the
            // closing tag.
            return returnStr.ToString();
        }

        /// <summary>
        /// 取消预约或者挂号
        /// </summary>
        public string CancelAppointmentRegister(string inValue)
        {
            // Both ids start at -1 but are always overwritten or the call returns during parsing.
            decimal invoiceId = -1;
            decimal registerId = -1;
            string userId = "";

            StringBuilder strMsg = new StringBuilder();
            strMsg.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?><root>");
            #region 解析入参
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(inValue);
                invoiceId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "invoiceId"));
                registerId = Convert.ToDecimal(GetXmlNodeValue(xmlDoc, "root", "registerId"));
                // userSysId names the operator on whose behalf the cancellation is made.
                userId = GetXmlNodeValue(xmlDoc, "root", "userSysId");
            }
            catch (Exception e)
            {
                strMsg.Append("<flagSuccess>0</flagSuccess>");
                strMsg.Append("<errMsg>解析入参失败，" + e.Message + "</errMsg>");
                strMsg.Append("</root>");
                return strMsg.ToString();
            }
            #endregion

            HISDataObj hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            SystemUserBL systemUserBL = new SystemUserBL(hisDataObj);
            SystemUser systemUser = systemUserBL.GetSystemUserById(userId);
            if (systemUser == null)
            {
                strMsg.Append("<flagSuc>0</flagSuc>");
                strMsg.Append("<errMsg>解析入参失败,userSysId操作员编号有误</errMsg>");
                strMsg.Append("</root>");
                return strMsg.ToString();
            }
            // The operator id is taken as sent in the request once GetSystemUserById has found a
            // match for it.
            hisDataObj.UserSysId = userId;
            hisDataObj.DeptId = systemUser.DeptId;
            hisDataObj.HospitalId = systemUser.HospitalId;
            hisDataObj.SystemUser = systemUser;

            IOutChargeMainDAL iOutChargeMainDAL = ClassBuilder.GetInstance().GetClass<IOutChargeMainDAL>();
            // The invoice must exist; its ChargeClassId is passed on to the invalidation.
            OutChargeMain outChargeMain = iOutChargeMainDAL.SelectChargeMainById(invoiceId);
            if (outChargeMain == null)
            {
                strMsg.Append("<flagSuc>0</flagSuc>");
                strMsg.AppendFormat("<errMsg>解析入参失败,没有发票信息</errMsg>");
                strMsg.Append("</root>");
                return strMsg.ToString();
            }

            FaceCash objFaceCash = new FaceCash(hisDataObj);

            Dictionary<decimal, decimal> sourceCounts1 = new Dictionary<decimal, decimal>();
            IList<decimal> invoiceIDs1 = new List<decimal>();

            invoiceIDs1.Add(invoiceId);
            // Collects the invoice's detail rows for collected payments not yet settled, mapping
            // each INVOICE_DETAIL_ID to its QUANTITY. A repeated id keeps the quantity of its last
            // row.
            System.Data.DataSet souceDataSet1 = iOutChargeMainDAL.SelectOutChargeInvoiceDetailsRegister(invoiceIDs1, ((int)PayInOutType.CollectinPayment).ToString(), ((int)BalanceType.NoSettlement).ToString());
            for (int i = 0; i < souceDataSet1.Tables[0].Rows.Count; i++)
            {
                decimal sourceID = Convert.ToDecimal(souceDataSet1.Tables[0].Rows[i]["INVOICE_DETAIL_ID"]);
                decimal sourceCount = Convert.ToDecimal(souceDataSet1.Tables[0].Rows[i]["QUANTITY"]);
                sourceCounts1[sourceID] = sourceCount;
            }

            Dictionary<decimal, decimal> back = new Dictionary<decimal, decimal>();
            // The refund quantities are built from an empty map and the source quantities, then
            // passed to the invalidation as RefundPay.
            Dictionary<decimal, decimal> destCount = objFaceCash.CreateRefundPay(back, sourceCounts1);

            // Loads the register by id; one already voided is answered flagSuc 1, so repeated
            // cancel requests report success without further work.
            ParamInvalidRegister peiv = new ParamInvalidRegister(hisDataObj, registerId);
            if (peiv.Register.IsInvalid)
            {
                strMsg.Append("<flagSuc>1</flagSuc>");
                strMsg.Append("<errMsg>已作废</errMsg>");
                strMsg.Append("</root>");
                return strMsg.ToString();
            }

            //挂号有效时间
            int RegisterValidTime = int.Parse(ConfigMZYSZ.GetConfigValueForValue("Register", "RegisterValidTime") == "" ? "24" : ConfigMZYSZ.GetConfigValueForValue("Register", "RegisterValidTime"));
            // Example: registered at 10:00, now 11:00 next day gives 25 hours, more than 24, so
            // the cancellation is refused.
            double registerVaildHour = (hisDataObj.DateTimeNow - peiv.Register.RegisterTime).TotalHours;
            if (registerVaildHour > RegisterValidTime)
            {
                strMsg.Append("<flagSuc>0</flagSuc>");
                strMsg.Append("<errMsg>不可作废挂号信息！</errMsg>");
                strMsg.Append("</root>");
                return strMsg.ToString();
            }

            // Fills the invalidation request with the refund quantities, a new Transfer, the
            // operator context and a fixed cause text; IsPreTest false makes it a real
            // cancellation rather than a trial run.
            peiv.RefundPay = destCount;
            peiv.Transfer = new Transfer();
            peiv.HisDataObj = hisDataObj;
            peiv.ChargeClassId = outChargeMain.ChargeClassId;
            peiv.Register.InvalidCause = "第三方发起退号";
            peiv.IsPreTest = false;
            // The builder is given null as its first argument; the Transfer reaches the
            // invalidation through the request object instead.
            IRegisterBuilderBL registerCreate = new RegisterBuilderBL(null, hisDataObj);
            ResultOutRefund result = registerCreate.InvalidRegister(peiv);

            // Only IsSucess decides the reply; on failure the exception carried in the result
            // supplies errMsg.
            if (result.IsSucess)
            {
                strMsg.Append("<flagSuc>1</flagSuc>");
                strMsg.Append("<errMsg>作废成功</errMsg>");
                strMsg.Append("</root>");
            }
            else
            {
                strMsg.Append("<flagSuc>0</flagSuc>");
                strMsg.Append("<errMsg>" + result.ex.Message + "</errMsg>");
                strMsg.Append("</root>");
            }

            return strMsg.ToString();
        }

        #region 根据XML节点获取结点内容
        /// <summary>
        /// Builds an absolute XPath such as "/root/docId" from the two names. An empty element
        /// yields "", while a missing one makes InnerText throw; callers rely on their parsing
        /// catch blocks for that.
        /// </summary>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string resultValue = "";
            resultValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName).InnerText;
            return resultValue;
        }
        #endregion
    }
}
