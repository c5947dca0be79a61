/*
 * Handles XML requests from a bank-side client for a hospital system: registering outpatients,
 * topping up outpatient cards and inpatient deposits, and returning patient, ID-card and fee
 * details. Each operation parses its request string with an XmlDocument whose resolver is null,
 * checks the card type where it has one, and copies header and body fields into a fresh
 * WebServiceXmlFormEntity. It then calls a new IBankHisFactoryInterFace business object and
 * concatenates a reply that begins with GetBackXmlHeader and ends with a tail specific to that
 * method. An exception in the main try clears the reply and writes an error header instead, and
 * most paths then pass the request and reply to AddBanServiceLog. The two top-up operations share
 * one order of calls: reject a known bank serial, write a start record, run the top-up, decide the
 * outcome from whether a prepay record exists, then mark the settle record completed (state 2) or
 * failed (state 3).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using ZYHISBLLComm.DICT;
using ZYHISDAL;
using ZYHISDAL.DICT;
using ZYHISRemote;
namespace HISWebService.BankHos
{
    //注意: 如果更改此处的类名“DallerioBHService”，则还必须更新 Web.config 中 对“DallerioBHService”的引用。
    [System.ComponentModel.DesignerCategory("code")]
    [System.Web.Services.WebServiceBinding(Name = "", Namespace = "")]
    [System.ServiceModel.ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class DallerioBHService : IDallerioBHService
    {
        /// <summary>
        /// 此服务中定义的示例方法XML报文:(后续稿件参看XML目录文件数据)
        /// </summary>
        public void DoWork()
        {
 
        }

        /// <summary>
        /// 网络通讯测试用
        /// </summary>
        /// <returns></returns>
        private string CheckNetWorkLinking()
        {
            // Builds a fixed reply with Status 1, an empty message and serial, and the current
            // time formatted yyyy-MM-dd HH:mm:ss. Unlike GetBackXmlHeader it writes no XML
            // declaration and takes no input, so the reply only shows that the service can answer.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("<Response><Header>");
            sb.Append("<Status>1");
            sb.Append("</Status><ResultMsg>");
            sb.Append("</ResultMsg><HisOpTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("</HisOpTime><HisTranSerNo></HisTranSerNo></Header><Body><Note></Note></Body></Response>");
            return sb.ToString();
        }
        /// <summary>
        /// 银行端调用（新增门诊患者信息）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string AddOutPatient(string xml)
        {
            // The resolver is null, so loading the request does not fetch any external DTD or
            // entity it references; every request-handling method below sets up its document the
            // same way.
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            xmldoc.XmlResolver = null;
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();
            // Created before the try so the catch path and the final log call can still read
            // UserSysId; if parsing fails before UserID is read, the log gets whatever default the
            // entity holds.
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();
            BankHisOutParam returnparam = new BankHisOutParam();

            try
            {
                string strRechargeType = "-1"; //充值类型
                string bankCardNo = ""; //卡号
                decimal intFee = 0;//费用充值金额
                string pBankTranSerNo = ""; //流水号
                // Captured once at entry in the current culture's format and later passed to
                // AddBanSettleRecord as the transaction time; msg_Code stays empty throughout this
                // method.
                string str_CreateDate = Convert.ToString(DateTime.Now);//交易时间
                string msg_Code = "";//待用
                // Malformed XML makes LoadXml throw, and the catch turns that into a Status 2
                // reply prefixed 参数错误. The same happens whenever a path read below is missing:
                // SelectSingleNode then returns null and reading InnerText throws a
                // NullReferenceException.
                xmldoc.LoadXml(xml);

                //**************************解析xml*****************************

                //卡类型
                string Value = xmldoc.SelectSingleNode("/Request/Header/CardType").InnerText;
                // Only the exact text "0" passes; any other value, including an empty CardType
                // element, throws and yields the Status 2 error reply carrying this message.
                if (Value != "0") throw new Exception("卡类型不正确,请使用:院内诊疗卡");

                //操作员系统ID
                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/Header/UserID").InnerText;

                #region 增加患者

                //新建患者信息
                wbLoginFormEntity.outPat = new ZYHISModel.OutPAT();
                // The raw CardNo goes onto the entity first because GetCardInfoByFullNo receives
                // the whole entity; its result then replaces outPat.OutPatCode, so the patient is
                // stored under the converted code rather than the number sent in the request.
                wbLoginFormEntity.OutPatCode = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wbLoginFormEntity.outPat.OutPatCode = wbLoginFormEntity.OutPatCode;
                wbLoginFormEntity.outPat.OutPatCode = bll.GetCardInfoByFullNo(wbLoginFormEntity);
                wbLoginFormEntity.outPat.PatName = xmldoc.SelectSingleNode("/Request/Body/Name").InnerText;

                // Sex codes 0, 1 and 2 are turned into names and then into dictionary ids by
                // ExchangeSex. Text that is not an integer throws and ends in the error reply,
                // while any other integer matches no case and leaves Sex at the value a new OutPAT
                // holds.
                switch (Convert.ToInt32(xmldoc.SelectSingleNode("/Request/Body/Sex").InnerText))
                {
                    case 0: wbLoginFormEntity.outPat.Sex = ExchangeSex("男"); break;
                    case 1: wbLoginFormEntity.outPat.Sex = ExchangeSex("女"); break;
                    case 2: wbLoginFormEntity.outPat.Sex = ExchangeSex("未知"); break;
                }
                // ChargeClassId is always 1 and TreatTimes always 0 for patients created here; no
                // request field can change either.
                wbLoginFormEntity.outPat.ChargeClassId = 1;
                // Convert.ToDateTime parses with the current culture, so the accepted Birthday
                // layouts depend on the server's settings; a value it cannot read throws into the
                // error reply.
                wbLoginFormEntity.outPat.Birthdate = Convert.ToDateTime(xmldoc.SelectSingleNode("/Request/Body/Birthday").InnerText);
                // IDCardNo is read only when IDCardType is exactly "1"; for any other type
                // PatIdcard is left unset, but the IDCardType element itself must still be present
                // or reading it throws.
                if (xmldoc.SelectSingleNode("/Request/Body/IDCardType").InnerText == "1")
                {
                    wbLoginFormEntity.outPat.PatIdcard = xmldoc.SelectSingleNode("/Request/Body/IDCardNo").InnerText;
                }

                // Town and city are not taken from the request; both get the text "-1", and the
                // free-form Address is stored through the address dictionary instead.
                wbLoginFormEntity.outPat.TownId = "-1";
                wbLoginFormEntity.outPat.CityId = "-1";
                //地址
                ZYHISBLLComm.DictBL t_dict = new ZYHISBLLComm.DictBL(ZYUtilTools.HisDictType.地址信息, null, null);
                string strAddress = xmldoc.SelectSingleNode("/Request/Body/Address").InnerText;
                // AddAddress returns a value that is turned into text and back into an int for
                // AddressId, so it must print as a whole number or Convert.ToInt32 throws into the
                // error reply.
                string P_AddressId = t_dict.AddAddress(strAddress).ToString();
                wbLoginFormEntity.outPat.AddressId = Convert.ToInt32(P_AddressId);

                wbLoginFormEntity.outPat.TreatTimes = 0;
                wbLoginFormEntity.outPat.PatContacts = xmldoc.SelectSingleNode("/Request/Body/PatContacts").InnerText;
                wbLoginFormEntity.outPat.Telphone = xmldoc.SelectSingleNode("/Request/Body/PhoneNO").InnerText;

                //汉语字段生成拼音码
                PYUtil pyExchange = new PYUtil();
                // The name is read a second time and passed to GetCodeByChar; the loop appends
                // every key to FullCode and every value to InputCode in enumeration order. For
                // pairs (k1, v1) then (k2, v2), FullCode ends as k1k2 and InputCode as v1v2; if
                // either property starts as null, C# string concatenation treats it as empty.
                IDictionary<string, string> pyCodeDictionary = PYUtil.GetCodeByChar(xmldoc.SelectSingleNode("/Request/Body/Name").InnerText);
                //生成姓名拼音码、输入码
                foreach (KeyValuePair<string, string> pyCode in pyCodeDictionary)
                {
                    wbLoginFormEntity.outPat.InputCode += pyCode.Value;
                    wbLoginFormEntity.outPat.FullCode += pyCode.Key;
                }
                wbLoginFormEntity.outPat.IsInvalid = false;

                //复制充值金额
                strRechargeType = xmldoc.SelectSingleNode("/Request/Body/RechargeType").InnerText;
                // Cash ("0") reads only Money; bank card ("1") also reads BankCardNo and BusiNo.
                // Any other RechargeType skips both cases, leaving fee 0 and card and serial
                // empty, and ExchangeOutPrePay then returns a blank payment record that is still
                // added to payModelList.
                switch (strRechargeType)
                {
                    case "0": // 现金
                        bankCardNo = "";
                        intFee = Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/Body/Money").InnerText);
                        break;
                    case "1":// 银行卡
                        bankCardNo = xmldoc.SelectSingleNode("/Request/Body/BankCardNo").InnerText;
                        intFee = Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/Body/Money").InnerText);
                        pBankTranSerNo = xmldoc.SelectSingleNode("/Request/Body/BusiNo").InnerText;
                        break;
                }
                wbLoginFormEntity.payModelList.Add(ExchangeOutPrePay(strRechargeType, bankCardNo, intFee, pBankTranSerNo));
                wbLoginFormEntity.flageExe = 1;

                // The whole entity, patient plus payment list, is handed over in one call; only
                // result "1" counts as success, and in both branches errMessage becomes ResultMsg.
                returnparam = bll.AddOutPatientNotCheckIdCard(wbLoginFormEntity);
                if (returnparam.result == "1")
                {
                    returnXml.Append(GetBackXmlHeader("1", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body>");
                    // Only bank-card registrations write a bank settle record, and only after the
                    // add succeeded; it uses outPat.OutPatId as it stands after the add call, the
                    // amount and serial from the request, and the creation time captured at entry.
                    if (strRechargeType == "1")
                    {
                        bll.AddBanSettleRecord(wbLoginFormEntity.outPat.OutPatId, bankCardNo, intFee, pBankTranSerNo,
                          str_CreateDate, msg_Code, "AddOutPatient", "4", "-1", 2, "");
                    }
                }
                else
                {
                    returnXml.Append(GetBackXmlHeader("2", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body>");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Clearing matters because the header and "<Body>" may already have been appended
                // before the failure, for example when AddBanSettleRecord throws; without it the
                // reply would hold two headers.
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<Body>");
            }
            // Every branch above leaves an open "<Body>" with nothing inside it, so this single
            // tail serves all paths and the registration reply body is always empty.
            returnXml.Append("</Body></Response>");

            // Logging runs after the reply is complete and outside the try, so an exception thrown
            // by AddBanServiceLog reaches the caller instead of becoming an XML error reply.
            bll.AddBanServiceLog(xml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "AddOutPatient", "新建患者信息");

            return returnXml.ToString();
        }
        /// <summary>
        /// 充值（门诊卡）
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string ExecCardRecharge(string xml)
        {
            // These locals live outside the try because the verification steps after the recharge
            // call, the nested catches and the final log all read them; the serial, card number
            // and amount set while parsing are reused for the duplicate check, settle records and
            // the insurance-style record.
            string strRechargeType = "-1"; //充值类型
            string bankCardNo = ""; //卡号
            decimal intFee = 0; //费用充值金额
            string pBankTranSerNo = ""; //流水号
            string str_CreateDate = Convert.ToString(DateTime.Now);//交易时间
            string msg_Code = "";//待用
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            StandardInterfaceEntity strl = new StandardInterfaceEntity();
            BankHisOutParam returnparam = new BankHisOutParam();
            DataSet ds = null;
            bool flagRecord = false;
            // Set only after SaveReimSettle returns in the main path, so the exception handler
            // below does not save a second settle record for the same bank-card payment.
            bool reimSaved = false;

            try
            {
                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(xml);
                //***********************校验卡类型***************************
                string Value = xmldoc.SelectSingleNode("/Request/Header/CardType").InnerText;
                // As in registration, only CardType "0" is accepted; anything else becomes a
                // Status 2 reply carrying the exception text, here without the 参数错误 prefix used by
                // other operations.
                if (Value != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }

                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wbLoginFormEntity.OutPatCode = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                // The patient is looked up while OutPatCode still holds the raw CardNo from the
                // request; the next line then replaces it with the converted code, which is what
                // the recharge call receives. Swapping the two lines would change what each lookup
                // sees.
                ZYHISModel.OutPAT outPat = strl.GetOutPatInfo(wbLoginFormEntity);
                wbLoginFormEntity.OutPatCode = bll.GetCardInfoByFullNo(wbLoginFormEntity);

                strRechargeType = xmldoc.SelectSingleNode("/Request/Body/RechargeType").InnerText;

                //复制充值金额
                switch (strRechargeType)
                {
                    // For cash the bank serial is optional: a missing BankTranSerNo node makes
                    // InnerText throw, and the catch builds a serial from UserSysId followed by
                    // fourteen digits of the current local time, so two cash requests from one
                    // operator within the same second produce the same serial.
                    case "0": // 现金
                        bankCardNo = "";
                        intFee = Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/Body/Money").InnerText);
                        try { pBankTranSerNo = xmldoc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText; }
                        #region 处理银行交易流水号为空的情况
                        catch { pBankTranSerNo = wbLoginFormEntity.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss"); }
                        #endregion
                        break;
                    // Bank-card top-ups read the amount from BankTranAmt rather than Money as cash
                    // does, require BankTranSerNo, and set fundPropId to 3 on the entity before
                    // the recharge call.
                    case "1":// 银行卡
                        bankCardNo = xmldoc.SelectSingleNode("/Request/Body/BankCardNo").InnerText;
                        intFee = Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/Body/BankTranAmt").InnerText);
                        pBankTranSerNo = xmldoc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText;
                        wbLoginFormEntity.fundPropId = 3;
                        break;
                }
                // The payment record is built here, before any database work, so the duplicate
                // check, the start record and the recharge all use the same card, amount and
                // serial.
                wbLoginFormEntity.payModelList.Add(ExchangeOutPrePay(strRechargeType, bankCardNo, intFee, pBankTranSerNo));

                try
                {
                    // Duplicate guard: any existing settle row for this patient id and serial ends
                    // the call at once with Status 0 and an empty note, skipping the start record
                    // and the final log. Otherwise a start record is written with amount 0,
                    // operation name ExecCardRecharge and state 1, and only then does the recharge
                    // itself run.
                    ds = bll.SelectBanSettleRecord(outPat.OutPatId, pBankTranSerNo);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        returnXml.Append(GetBackXmlHeader("0", "该流水号已存在交易记录，请查对！", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), wbLoginFormEntity.outPat.MedNo));
                        returnXml.Append("<Body><Note></Note></Body></Response>");
                        return returnXml.ToString();
                    }

                    //交易开始前首先插入交易开始记录
                    bll.AddBanSettleRecord(outPat.OutPatId, bankCardNo, 0, pBankTranSerNo,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg_Code,
                        "ExecCardRecharge", "1", "-1", 1, "");

                    //交易
                    returnparam = bll.ExecCardRecharge(wbLoginFormEntity);
                 }
                catch
                {
                    // A failure in the duplicate check, start record or recharge is only logged
                    // here; execution continues to the prepay-record check, which decides the
                    // reply, and returnparam keeps whatever it held before the failing call.
                    bll.AddBanServiceLog(xml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "ExecCardRecharge", "门诊卡充值");
                }


                // The outcome is decided from the database rather than from returnparam: a prepay
                // record of kind 1 for this patient and serial means the money was booked,
                // whatever the recharge call reported or threw.
                flagRecord = bll.IsExistPrepayRecord(outPat.OutPatId, pBankTranSerNo, 1);
                // Cleared so the duplicate-check result cannot be mistaken for the prepay query
                // below; the exception handler tests ds for rows before reading them.
                ds = null;

                if (flagRecord)
                {
                    try
                    {
                        // The success header is written only when the query returns a row; with no
                        // row nothing is appended, the completion update below throws on Rows[0],
                        // and control passes to the catch, which builds the reply from
                        // returnparam.
                        ds = bll.QueryPrepayRecord(wbLoginFormEntity, pBankTranSerNo, 1);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            returnXml.Append(GetBackXmlHeader("1", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), wbLoginFormEntity.outPat.MedNo));
                        }

                        // Only bank-card top-ups get the extra settle record of type BankPos; cash
                        // top-ups go straight to the completion update.
                        if (strRechargeType == "1") //更新医保结算表(医保在线模式自动保存数据到表,但是支付渠道不判断处理该信息,因此代码在此补全)
                        {
                            try
                            {
                                // BankTranDate and BankTranTime are joined and sliced into
                                // yyyy-MM-dd HH:mm:ss: fourteen characters d1…d14 become
                                // d1d2d3d4-d5d6-d7d8 d9d10:d11d12:d13d14. Fewer than fourteen
                                // characters makes Substring throw, and the catch below logs it
                                // without undoing the top-up.
                                string NetworkSettleTimeTemp = xmldoc.SelectSingleNode("/Request/Body/BankTranDate").InnerText + xmldoc.SelectSingleNode("/Request/Body/BankTranTime").InnerText;
                                string NetworkSettleTimeStr = NetworkSettleTimeTemp.Substring(0, 4) + "-" + NetworkSettleTimeTemp.Substring(4, 2) + "-" + NetworkSettleTimeTemp.Substring(6, 2) + " " + NetworkSettleTimeTemp.Substring(8, 2) + ":" + NetworkSettleTimeTemp.Substring(10, 2) + ":" + NetworkSettleTimeTemp.Substring(12, 2);
                                // The record has the shape of an insurance settlement but carries
                                // only the POS payment: Amount, MedAmountTotal and AmountPos all
                                // equal the top-up, every other amount component is 0, and the id
                                // fields are -1.
                                ZYHISModel.ReimInterface.OutNetworkSettleMain outNetwork = new ZYHISModel.ReimInterface.OutNetworkSettleMain();
                                // 基本
                                outNetwork.OutNetworkSettleId = -1;     // 医保结算ID
                                outNetwork.OutPatId = wbLoginFormEntity.outPatId;      // 患者标识--病人在院号
                                outNetwork.NetworkingPatClassId = -1;     // 医保在线患者身份ID
                                outNetwork.NetworkPatName = "";     // 姓名
                                outNetwork.NetworkPatType = "0";     // 人员类别0自费1公费2,此次没有该参数强行给0
                                outNetwork.CreateTime = LocDataBaseInfo.GetDataBaseNow(); // 结算创建时间
                                // 结算
                                outNetwork.SettleType = "BankPos";                    // 医保代码PO100
                                outNetwork.SettleNo = xmldoc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText;       // 结算单号--收据号
                                outNetwork.IsInvalid = false;                             // 是否作废
                                outNetwork.IsSettle = true;                              // 是否结算
                                outNetwork.IsCash = true;                              // 是否现金付款
                                outNetwork.IsNeedRefund = false;                             // 是否先结后退
                                outNetwork.IsRefundDo = false;                             // 是否已作退费
                                outNetwork.Amount = intFee;                       // 医保支付总金额
                                outNetwork.GetAmount = 0;                       // 应收总金额 
                                // 费用组成
                                outNetwork.MedAmountTotal = intFee;                       // 医保结算总金额
                                outNetwork.MedAmountTc = 0;                       // 统筹金额
                                outNetwork.MedAmountZhzf = 0;                       // 帐户支付金额
                                outNetwork.MedAmountGwy = 0;                       // 公务员补助金额
                                outNetwork.MedAmountDb = 0;                       // 大病补助金额
                                outNetwork.MedAmountBz = 0;                       // 补助金额
                                outNetwork.MedAmountJm = 0;                       // 减免金额

                                // 医保流水信息,数据库10000
                                outNetwork.SettleBackNo = "," + xmldoc.SelectSingleNode("/Request/Body/BankCardNo").InnerText
                                  + "," + xmldoc.SelectSingleNode("/Request/Body/CertificateNo").InnerText
                                  + "," + xmldoc.SelectSingleNode("/Request/Body/BankTranAmt").InnerText
                                  + ",,,"
                                       + xmldoc.SelectSingleNode("/Request/Body/POSID").InnerText + ","
                                  + xmldoc.SelectSingleNode("/Request/Body/BankPNo").InnerText
                                  + "," + Convert.ToDateTime(NetworkSettleTimeStr).ToString("yyyyMMdd")
                                  + "," + Convert.ToDateTime(NetworkSettleTimeStr).ToString("HHmmss")
                                       + "," + xmldoc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText
                                       + "," + xmldoc.SelectSingleNode("/Request/Body/AuthorizeNo").InnerText
                                  + ",,";
                                // SettleBackNo, built just above, is a comma list of fourteen
                                // fields: empty, card number, certificate number, amount, two
                                // empties, POSID, BankPNo, date yyyyMMdd, time HHmmss, serial,
                                // authorization number, two empties. The date and time fields are
                                // rebuilt from the parsed settle time, so they always follow those
                                // two formats.
                                outNetwork.NetworkSettleTime = Convert.ToDateTime(NetworkSettleTimeStr);     // 医保结算日期 --时期参数接受单位0用户所填写时间为主，除不尽向后顺延下一个时间节点
                                // The refund time gets a fixed placeholder because a new top-up
                                // has no refund.
                                outNetwork.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");     // 医保撤销日期
                                // 发票
                                outNetwork.InvoiceId = -1;                            // 发票标识
                                // 公用
                                outNetwork.OperatorId = wbLoginFormEntity.UserSysId;                          // 操作员ID
                                outNetwork.RelationId = -1;                            // 非病人相关ID
                                outNetwork.OutNetworkSettleMainId = -1;                            // 医保外的结算ID
                                outNetwork.AmountPos = intFee;                             // POS支付金额
                                wbLoginFormEntity.OutNetworkSettleMain = outNetwork;
                                // The record travels on the entity, so it must be assigned before
                                // SaveReimSettle is called; reimSaved flips only once the save has
                                // returned.
                                bll.SaveReimSettle(wbLoginFormEntity);
                                reimSaved = true;
                            }
                            catch (Exception Ex)
                            {
                                // A failure in building or saving this record is only written to
                                // the error log; the top-up still counts and the completion update
                                // still runs.
                                ErrorLog.AddErrorLog("Bankpos", Ex.Message, "DallerioBHService.svc");
                            }
                        }

                        //交易完成后插入交易完成记录
                        bll.UpdateBanSettleRecord(outPat.OutPatId, bankCardNo, intFee, pBankTranSerNo, ds.Tables[0].Rows[0]["OUT_PREPAY_ID"].ToString(), 2, ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString());
                    }
                    catch (Exception e)
                    {
                        // This catch is reached when anything in the block above throws, including
                        // the Rows[0] access in the completion update when the prepay query
                        // returned no row. A recharge result of "1" is then taken as success; any
                        // other result as failure.
                        if (returnparam.result == "1")
                        {//如果存储过程没有抛出异常且返回值==1充值必成功
                            // True when the success header was already written before the failure,
                            // in which case neither a second header nor another completion update
                            // is attempted here.
                            bool headerWritten = returnXml.Length > 0;

                            // The settle record is retried only for bank-card payments whose first
                            // save did not finish; this copy builds the same fourteen-field
                            // SettleBackNo and the same fixed values as the main path.
                            if (strRechargeType == "1" && !reimSaved) //更新医保结算表(医保在线模式自动保存数据到表,但是支付渠道不判断处理该信息,因此代码在此补全)
                            {
                                try
                                {
                                    string NetworkSettleTimeTemp = xmldoc.SelectSingleNode("/Request/Body/BankTranDate").InnerText + xmldoc.SelectSingleNode("/Request/Body/BankTranTime").InnerText;
                                    string NetworkSettleTimeStr = NetworkSettleTimeTemp.Substring(0, 4) + "-" + NetworkSettleTimeTemp.Substring(4, 2) + "-" + NetworkSettleTimeTemp.Substring(6, 2) + " " + NetworkSettleTimeTemp.Substring(8, 2) + ":" + NetworkSettleTimeTemp.Substring(10, 2) + ":" + NetworkSettleTimeTemp.Substring(12, 2);
                                    ZYHISModel.ReimInterface.OutNetworkSettleMain outNetwork = new ZYHISModel.ReimInterface.OutNetworkSettleMain();
                                    // 基本
                                    outNetwork.OutNetworkSettleId = -1;     // 医保结算ID
                                    outNetwork.OutPatId = wbLoginFormEntity.outPatId;      // 患者标识--病人在院号
                                    outNetwork.NetworkingPatClassId = -1;     // 医保在线患者身份ID
                                    outNetwork.NetworkPatName = "";     // 姓名
                                    outNetwork.NetworkPatType = "0";     // 人员类别0自费1公费2,此次没有该参数强行给0
                                    outNetwork.CreateTime = LocDataBaseInfo.GetDataBaseNow(); // 结算创建时间
                                    // 结算
                                    outNetwork.SettleType = "BankPos";                    // 医保代码PO100
                                    outNetwork.SettleNo = xmldoc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText;       // 结算单号--收据号
                                    outNetwork.IsInvalid = false;                             // 是否作废
                                    outNetwork.IsSettle = true;                              // 是否结算
                                    outNetwork.IsCash = true;                              // 是否现金付款
                                    outNetwork.IsNeedRefund = false;                             // 是否先结后退
                                    outNetwork.IsRefundDo = false;                             // 是否已作退费
                                    outNetwork.Amount = intFee;                       // 医保支付总金额
                                    outNetwork.GetAmount = 0;                       // 应收总金额 
                                    // 费用组成
                                    outNetwork.MedAmountTotal = intFee;                       // 医保结算总金额
                                    outNetwork.MedAmountTc = 0;                       // 统筹金额
                                    outNetwork.MedAmountZhzf = 0;                       // 帐户支付金额
                                    outNetwork.MedAmountGwy = 0;                       // 公务员补助金额
                                    outNetwork.MedAmountDb = 0;                       // 大病补助金额
                                    outNetwork.MedAmountBz = 0;                       // 补助金额
                                    outNetwork.MedAmountJm = 0;                       // 减免金额
                                    // 医保流水信息,数据库10000
                                    outNetwork.SettleBackNo = "," + xmldoc.SelectSingleNode("/Request/Body/BankCardNo").InnerText
                                      + "," + xmldoc.SelectSingleNode("/Request/Body/CertificateNo").InnerText
                                      + "," + xmldoc.SelectSingleNode("/Request/Body/BankTranAmt").InnerText//刷卡金额POS机输出金额
                                      + ",,,"
                                           + xmldoc.SelectSingleNode("/Request/Body/POSID").InnerText + ","
                                      + xmldoc.SelectSingleNode("/Request/Body/BankPNo").InnerText
                                      + "," + Convert.ToDateTime(NetworkSettleTimeStr).ToString("yyyyMMdd")
                                      + "," + Convert.ToDateTime(NetworkSettleTimeStr).ToString("HHmmss")
                                           + "," + xmldoc.SelectSingleNode("/Request/Body/BankTranSerNo").InnerText//交易流水号
                                           + "," + xmldoc.SelectSingleNode("/Request/Body/AuthorizeNo").InnerText//授权号
                                      + ",,";
                                    outNetwork.NetworkSettleTime = Convert.ToDateTime(NetworkSettleTimeStr);     // 医保结算日期 --时期参数接受单位0用户所填写时间为主，除不尽向后顺延下一个时间节点
                                    outNetwork.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");     // 医保撤销日期
                                    // 发票
                                    outNetwork.InvoiceId = -1;                            // 发票标识
                                    // 公用
                                    outNetwork.OperatorId = wbLoginFormEntity.UserSysId;                          // 操作员ID
                                    outNetwork.RelationId = -1;                            // 非病人相关ID
                                    outNetwork.OutNetworkSettleMainId = -1;                            // 医保外的结算ID
                                    outNetwork.AmountPos = intFee;                             // POS支付金额
                                    wbLoginFormEntity.OutNetworkSettleMain = outNetwork;
                                    bll.SaveReimSettle(wbLoginFormEntity);
                                }
                                catch (Exception Exy)
                                {
                                    // Errors in the retry are logged the same way, and the reply
                                    // below does not depend on whether this save worked.
                                    ErrorLog.AddErrorLog("Bankpos", Exy.Message, "DallerioBHService.svc");
                                }
                            }

                            if (!headerWritten)
                            {
                                // ds can be null or empty here, since the catch may have been
                                // reached because the query gave nothing; hasRow guards the
                                // indexing, and empty strings are passed for the prepay id and
                                // code when there is no row.
                                bool hasRow = ds != null && ds.Tables[0].Rows.Count > 0;
                                // The success header is paired with a completion record, state 2,
                                // carrying the full amount.
                                returnXml.Append(GetBackXmlHeader("1", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), wbLoginFormEntity.outPat.MedNo));
                                //交易完成后插入交易完成记录
                                bll.UpdateBanSettleRecord(outPat.OutPatId, bankCardNo, intFee, pBankTranSerNo, hasRow ? ds.Tables[0].Rows[0]["OUT_PREPAY_ID"].ToString() : "", 2, hasRow ? ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString() : "");
                            }
                        }
                        else
                        {//此时无法确定充值是否成功，需要人工核查原因，解决
                            // With any result other than "1" the reply is Status 2 and the settle
                            // record is set to state 3 with amount 0 and empty prepay fields.
                            returnXml.Append(GetBackXmlHeader("2", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                            //交易失败后插入交易失败记录
                            bll.UpdateBanSettleRecord(outPat.OutPatId, bankCardNo, 0, pBankTranSerNo, "", 3, "");
                        }
                    }
                    // Closes the reply for both the success path and the catch path; the body
                    // carries only an empty Note.
                    returnXml.Append("<Body><Note></Note></Body></Response>");
                }
                else
                {//此时无法确定充值是否成功，需要人工核查原因，解决
                    // Without a prepay record the top-up is reported as Status 2 and the settle
                    // record is marked with state 3, whatever returnparam says.
                    returnXml.Append(GetBackXmlHeader("2", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body><Note></Note></Body></Response>");
                    //交易失败后插入交易失败记录
                    bll.UpdateBanSettleRecord(outPat.OutPatId, bankCardNo, 0, pBankTranSerNo, "", 3, "");
                }
            }
            catch (Exception ex)
            {
                // Any earlier failure (bad XML, wrong card type, missing node, failed lookup)
                // clears the reply and returns Status 2 with the raw exception text.
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<Body><Note></Note></Body></Response>");
            }

            // Every path except the duplicate-serial return reaches this log.
            bll.AddBanServiceLog(xml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "ExecCardRecharge", "卡充值");
            return returnXml.ToString();
        }

        /// <summary>
        /// 身份证合法性校验接口
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string CheckIdCardNo(string xml)
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            xmldoc.XmlResolver = null;
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();

            try
            {
                //解析xml
                xmldoc.LoadXml(xml);
                // This operation accepts only CardType "1", so CardNo is read as an ID card number
                // rather than a hospital card number.
                string Value = xmldoc.SelectSingleNode("/Request/Header/CardType").InnerText;
                //卡类型
                if (Value != "1")
                {
                    throw new Exception("卡类型不正确,请使用:身份证");
                }
                wbLoginFormEntity.idCardNo = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/Header/UserID").InnerText;
                DataSet patientDataSet = bll.CheckIdCardNo(wbLoginFormEntity);

                // Status 1 is written before the lookup is examined: it means the request was
                // handled, while IDCardStatus in the body reports what was found.
                returnXml.Append(GetBackXmlHeader("1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                // A null data set or an empty first table gives IDCardStatus 0 and no patient ids.
                if (patientDataSet == null || patientDataSet.Tables[0].Rows.Count == 0)
                {
                    returnXml.Append("<Body>");
                    returnXml.Append("<IDCardStatus>0</IDCardStatus><Note></Note>");
                    //没有查到相关患者
                }
                else
                {
                    returnXml.Append("<Body>");
                    // Only the first row is read. CARD_STATUS "0" is reported as IDCardStatus 1,
                    // "2" as 2, and "3" or "1" both as 3, each with OUT_PAT_ID and OUT_PAT_CODE;
                    // any other CARD_STATUS leaves the body without an IDCardStatus element.
                    if (patientDataSet.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "0")
                    {
                        returnXml.Append("<IDCardStatus>1</IDCardStatus><Note></Note><OutPatId>" + patientDataSet.Tables[0].Rows[0]["OUT_PAT_ID"].ToString() + "</OutPatId><OutPatCode>" + patientDataSet.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString() + "</OutPatCode>");
                    }
                    else if (patientDataSet.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "2")
                    {
                        returnXml.Append("<IDCardStatus>2</IDCardStatus><Note></Note><OutPatId>" + patientDataSet.Tables[0].Rows[0]["OUT_PAT_ID"].ToString() + "</OutPatId><OutPatCode>" + patientDataSet.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString() + "</OutPatCode>");
                    }
                    else if (patientDataSet.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "3" || patientDataSet.Tables[0].Rows[0]["CARD_STATUS"].ToString() == "1")
                    {
                        returnXml.Append("<IDCardStatus>3</IDCardStatus><Note></Note><OutPatId>" + patientDataSet.Tables[0].Rows[0]["OUT_PAT_ID"].ToString() + "</OutPatId><OutPatCode>" + patientDataSet.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString() + "</OutPatCode>");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures become Status 2 with the 参数错误 prefix and an open empty body.
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<Body>");
            }
            // Every path leaves "<Body>" open, so one closing tail finishes the reply.
            returnXml.Append("</Body></Response>");

            bll.AddBanServiceLog(xml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "CheckIdCardNo", "身份证校验");
            return returnXml.ToString();
        }
        /// <summary>
        /// 获取门诊患者信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string GetOutPatInfo(string xml)
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            xmldoc.XmlResolver = null;
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();
            BankHisOutParam returnParam = new BankHisOutParam();
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();

            try
            {
                //解析xml
                xmldoc.LoadXml(xml);
                // Both card types are accepted here; after this check only "0" and "1" remain, so
                // the switch below always sets exactly one identifier and blanks the other.
                string Value = xmldoc.SelectSingleNode("/Request/Header/CardType").InnerText;
                //卡类型
                if (Value != "0" && Value != "1")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡或身份证！");
                }

                switch (Value)
                {
                    // Hospital-card numbers go through GetCardInfoByFullNo first, so the patient
                    // lookup uses the converted outpatient code.
                    case "0":
                        wbLoginFormEntity.OutPatCode = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                        wbLoginFormEntity.OutPatCode = bll.GetCardInfoByFullNo(wbLoginFormEntity);
                        wbLoginFormEntity.idCardNo = "";
                        break;
                    case "1":
                        wbLoginFormEntity.OutPatCode = "";
                        wbLoginFormEntity.idCardNo = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                        break;
                }

                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/Header/UserID").InnerText;
                // CardType on the entity is set to 1 for both request card types.
                wbLoginFormEntity.CardType = 1;
                returnParam = bll.GetOutPatInfo(wbLoginFormEntity);
                if (returnParam.result == "1")
                {
                    // On success HisOpTime carries the patient's CreateTime instead of the current
                    // time used by the other replies.
                    returnXml.Append(GetBackXmlHeader("1", "", returnParam.outPat.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body>");
                    // CardStatus 1 is reported as 4; any other value passes through unchanged, so
                    // 0 stays 0 and 2 stays 2.
                    returnXml.Append("<OutPatientNO>" + returnParam.outPat.OutPatCode + "</OutPatientNO><PatientID>" + returnParam.outPat.OutPatId.ToString() + "</PatientID><Money>" + returnParam.patAccount.BalanceBack.ToString() + "</Money><CardStatus>" + (returnParam.outCards.CardStatus == 1 ? 4 : returnParam.outCards.CardStatus).ToString() + "</CardStatus>");
                    // Age comes from AgeHelper.GetAge with the birth date and the current time;
                    // Birthdate also goes through Convert.ToDateTime before being formatted
                    // yyyy-MM-dd.
                    returnXml.Append("<Name>" + returnParam.outPat.PatName + "</Name><Sex>" + returnParam.outPat.SexName + "</Sex><Birthday>" + Convert.ToDateTime(returnParam.outPat.Birthdate).ToString("yyyy-MM-dd") + "</Birthday><Age>" + ZYHISBLLComm.Age.AgeHelper.GetAge("", returnParam.outPat.Birthdate, DateTime.Now, 0, 9999) + "</Age><BankCardNO>" + returnParam.outCards.SignBankCardCode + "</BankCardNO>");
                    returnXml.Append("<IDCardNo>" + returnParam.outPat.PatIdcard + "</IDCardNo><IDCardType>1</IDCardType>");
                    returnXml.Append("<FeeType>0</FeeType><PhoneNO>" + returnParam.outPat.Telphone + "</PhoneNO>");
                    // Balance, UndergraduateAmount and UnPayAmount are formatted with "G0", while
                    // Money above uses BalanceBack's default ToString.
                    returnXml.Append("<Balance>" + returnParam.patAccount.Balance.ToString("G0") + "</Balance><UndergraduateAmount>" + returnParam.UndergraduateAmount.ToString("G0") + "</UndergraduateAmount>");
                    // On success errMessage goes into Note rather than into ResultMsg.
                    returnXml.Append("<UnPayAmount>" + returnParam.UnPayAmount.ToString("G0") + "</UnPayAmount><Note>" + returnParam.errMessage + "</Note>");
                }
                else
                {
                    // Any result other than "1" gives Status 2 with the business message and an
                    // empty body.
                    returnXml.Append(GetBackXmlHeader("2", returnParam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body>");
                }
            }
            catch (Exception ex)
            {
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<Body>");
            }
            returnXml.Append("</Body></Response>");

            bll.AddBanServiceLog(xml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "GetOutPatInfo", "获取患者信息");
            return returnXml.ToString();
        }

        /// <summary>
        /// 查询门诊消费记录
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string QueryFeeDetailRecord(string InpramXml)
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            xmldoc.XmlResolver = null;
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();
            BankHisOutParam returnparam = new BankHisOutParam();
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();

            try
            {
                //解析xml
                xmldoc.LoadXml(InpramXml);
                // This request has no CardType check, and PatientID, BeginDate and EndDate sit
                // directly under Request rather than under Body. PatientID must parse as a decimal
                // or the parse throws into the error reply.
                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wbLoginFormEntity.outPatId = decimal.Parse(xmldoc.SelectSingleNode("/Request/PatientID").InnerText);
                wbLoginFormEntity.beginDate = xmldoc.SelectSingleNode("/Request/BeginDate").InnerText;
                wbLoginFormEntity.endDate = xmldoc.SelectSingleNode("/Request/EndDate").InnerText;
                wbLoginFormEntity.PatInHosCode = "";
                // The patient is first loaded by id so that its outpatient code can drive the
                // invoice query; PatInHosCode is blanked beforehand.
                returnparam = bll.GetOutPatModeById(wbLoginFormEntity);
                if (returnparam.result == "1")
                {
                    wbLoginFormEntity.OutPatCode = returnparam.outPat.OutPatCode;
                    DataSet ds = bll.GetInvoiceDetailInfoByConditions(wbLoginFormEntity);
                    // Status codes here run the other way from most operations: 0 means records
                    // were found, while 1 is used for no records, for a failed patient lookup and
                    // for exceptions.
                    if (ds == null || ds.Tables[0].Rows.Count == 0)
                    {
                        returnXml.Append(GetBackXmlHeader("1", "没有费用记录", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        returnXml.Append("<ResultData><RecordList>");
                    }
                    else
                    {
                        returnXml.Append(GetBackXmlHeader("0", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        returnXml.Append("<ResultData><RecordList>");
                        // One RecordInfo per row, mapping CHARGE_NAME, SPEC, QUANTITY, UNIT and
                        // GET_AMOUNT to item name, spec, quantity, unit and cost, in the order the
                        // data set returns them.
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            returnXml.Append("<RecordInfo>");
                            returnXml.Append("<ItemName>" + ds.Tables[0].Rows[i]["CHARGE_NAME"].ToString() + "</ItemName>");
                            returnXml.Append("<ItemSpecs>" + ds.Tables[0].Rows[i]["SPEC"].ToString() + "</ItemSpecs>");
                            returnXml.Append("<ItemQty>" + ds.Tables[0].Rows[i]["QUANTITY"].ToString() + "</ItemQty>");
                            returnXml.Append("<ItemUnit>" + ds.Tables[0].Rows[i]["UNIT"].ToString() + "</ItemUnit>");
                            returnXml.Append("<Cost>" + ds.Tables[0].Rows[i]["GET_AMOUNT"].ToString() + "</Cost></RecordInfo>");
                        }
                    }
                }
                else
                {
                    returnXml.Append(GetBackXmlHeader("1", returnparam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<ResultData><RecordList>");
                }
            }
            catch (Exception ex)
            {
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("1", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<ResultData><RecordList>");
            }
            // Every branch leaves ResultData and RecordList open, so this tail closes them and the
            // Response; this reply has no Body element.
            returnXml.Append("</RecordList></ResultData></Response>");

            bll.AddBanServiceLog(InpramXml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "QueryFeeDetailRecord", "查询门诊消费记录");
            return returnXml.ToString();
        }
        /// <summary>
        /// 获取住院患者信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string GetPatInHosInfo(string xml)
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            xmldoc.XmlResolver = null;
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();
            BankHisOutParam returnParam = new BankHisOutParam();

            try
            {
                //解析xml
                xmldoc.LoadXml(xml);
                string Value = xmldoc.SelectSingleNode("/Request/Header/CardType").InnerText;
                //卡类型
                //校验卡类型
                if (Value != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                // The same CardNo feeds two identifiers: converted by GetCardInfoByFullNo into
                // OutPatCode, and used raw as PatInHosCode for the inpatient query.
                wbLoginFormEntity.OutPatCode = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/Header/UserID").InnerText;
                wbLoginFormEntity.OutPatCode = bll.GetCardInfoByFullNo(wbLoginFormEntity);
                wbLoginFormEntity.PatInHosCode = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                DataSet patientDataSet = bll.GetPatInHosInfo(wbLoginFormEntity);
                // When the conversion yields "" or "0", the outpatient code is taken from the
                // first inpatient row. That indexing runs before the empty check below, so a null
                // or empty result throws here and is reported through the catch as a parameter
                // error rather than with the 未能根据卡号 message.
                if (wbLoginFormEntity.OutPatCode == "" || wbLoginFormEntity.OutPatCode == "0")
                {
                    wbLoginFormEntity.OutPatCode = patientDataSet.Tables[0].Rows[0]["OUT_PAT_CODE"].ToString();
                }
                // Outpatient details are fetched only after the code is settled, because
                // GetOutPatInfo reads OutPatCode from the entity.
                returnParam = bll.GetOutPatInfo(wbLoginFormEntity);
                if (patientDataSet == null || patientDataSet.Tables[0].Rows.Count == 0)
                {
                    returnXml.Append(GetBackXmlHeader("2", "未能根据卡号获取到相应住院患者的信息", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body>");
                }
                else
                {
                    returnXml.Append(GetBackXmlHeader("1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body>");
                    // The body mixes two sources: admission, department, ward, bed and cost fields
                    // come from the inpatient row, while patient id, name, sex, card status, bank
                    // card, ID number and phone come from the outpatient lookup.
                    returnXml.Append("<HspID>" + patientDataSet.Tables[0].Rows[0]["PAT_IN_HOS_ID"].ToString() + "</HspID><OutPatientNO>" + patientDataSet.Tables[0].Rows[0]["PAT_IN_HOS_CODE"].ToString() + "</OutPatientNO>");
                    // Money and TotalPrepay both show the TOTAL_PREPAY column.
                    returnXml.Append("<PatientID>" + returnParam.outPat.OutPatId.ToString() + "</PatientID><Money>" + patientDataSet.Tables[0].Rows[0]["TOTAL_PREPAY"].ToString() + "</Money>");
                    // CardStatus 1 is reported as 4 here as well; other values pass through.
                    returnXml.Append("<CardStatus>" + (returnParam.outCards.CardStatus == 1 ? 4 : returnParam.outCards.CardStatus).ToString() + "</CardStatus>");
                    returnXml.Append("<Name>" + returnParam.outPat.PatName + "</Name><Sex>" + returnParam.outPat.SexName + "</Sex><Age>" + ZYHISBLLComm.Age.AgeHelper.GetAge("", Convert.ToDateTime(patientDataSet.Tables[0].Rows[0]["BIRTHDATE"]), DateTime.Now, 0, 9999) + "</Age><BankCardNO>" + returnParam.outCards.SignBankCardCode + "</BankCardNO>");
                    returnXml.Append("<IDCardNo>" + returnParam.outPat.PatIdcard + "</IDCardNo><IDCardType>1</IDCardType>");
                    returnXml.Append("<FeeType>0</FeeType><PhoneNO>" + returnParam.outPat.Telphone + "</PhoneNO>");
                    returnXml.Append("<DeptID>" + patientDataSet.Tables[0].Rows[0]["PAT_CLINIC_ID"].ToString() + "</DeptID><DeptName>" + patientDataSet.Tables[0].Rows[0]["DEPT_NAME"].ToString() + "</DeptName><PatientAreaNO>" + patientDataSet.Tables[0].Rows[0]["WARD_NAME"].ToString() + "</PatientAreaNO><BedNO>" + patientDataSet.Tables[0].Rows[0]["BED_NO"].ToString() + "</BedNO><TotalCost>" + patientDataSet.Tables[0].Rows[0]["TOTAL_COSTS"].ToString() + "</TotalCost>");
                    returnXml.Append("<TotalPrepay>" + patientDataSet.Tables[0].Rows[0]["TOTAL_PREPAY"].ToString() + "</TotalPrepay><PrepayLeft>" + patientDataSet.Tables[0].Rows[0]["PREPAY_LEFT"].ToString() + "</PrepayLeft><Note></Note>");
                }
            }
            catch (Exception ex)
            {
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("2", "参数错误：" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<Body>");
            }
            returnXml.Append("</Body></Response>");

            bll.AddBanServiceLog(xml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "GetPatInHosInfo", "获取住院患者信息");
            return returnXml.ToString();
        }
        /// <summary>
        /// 住院账户充值（住院预交金充值）
        /// </summary>
        /// <param name="InpramXml"></param>
        /// <returns></returns>
        public string ZYAddDeposit(string InpramXml)
        {
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            xmldoc.XmlResolver = null;
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();
            BankHisOutParam returnParam = new BankHisOutParam();
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();
            string str_CreateDate = Convert.ToString(DateTime.Now);//交易时间
            string strMegCode = "";
            bool flagRecord = false;
            DataSet ds = null;

            try
            {
                //解析xml
                xmldoc.LoadXml(InpramXml);
                // This request layout is flat: UserID, HosNo, PayMode, Amt and the bank fields are
                // direct children of Request, and there is no CardType check.
                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/UserID").InnerText;
                wbLoginFormEntity.PatInHosCode = xmldoc.SelectSingleNode("/Request/HosNo").InnerText;
                #region 交易参数
                string strRechargeType = "-1"; //充值类型
                string bankCardNo = ""; //卡号
                decimal depositIncome;//费用充值金额
                string pBankTranSerNo = ""; //流水号
                strRechargeType = xmldoc.SelectSingleNode("/Request/PayMode").InnerText;
                // Amt is read for every pay mode and must parse as a decimal; it becomes the
                // prepay amount, the payment amount and the settle amount.
                depositIncome = Convert.ToDecimal(xmldoc.SelectSingleNode("/Request/Amt").InnerText);
                #endregion


                //复制充值金额
                switch (strRechargeType)
                {
                    case "0": // 现金
                        bankCardNo = "";
                        // Cash deposits fall back to a serial made of UserSysId plus fourteen
                        // digits of the current time when FlowNo is missing, the same rule as the
                        // outpatient top-up.
                        try { pBankTranSerNo = xmldoc.SelectSingleNode("/Request/FlowNo").InnerText; }
                        #region 处理银行交易流水号为空的情况
                        catch { pBankTranSerNo = wbLoginFormEntity.UserSysId + DateTime.Now.ToString("yyyyMMddHHmmss"); }
                        #endregion
                        break;
                    case "1":// 银行卡
                        // Bank-card deposits require both BankNo and FlowNo; a missing node throws
                        // into the outer catch.
                        bankCardNo = xmldoc.SelectSingleNode("/Request/BankNo").InnerText;
                        pBankTranSerNo = xmldoc.SelectSingleNode("/Request/FlowNo").InnerText;
                        break;
                }

                // The inpatient record is looked up by HosNo, and its PatInHosId and InPatId key
                // the prepay record. returnParam is reused, so later it holds the DoInPrepay
                // result only if that call returns.
                returnParam = bll.GetPatInHosModelbyPatInHosCode(wbLoginFormEntity);
                wbLoginFormEntity.PrepayPara.PrepayRecordModel = new ZYHISModel.PrepayRecord();
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.Amount = depositIncome;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.CasherId = wbLoginFormEntity.UserSysId;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.PatInHosId = returnParam.patInHosModel.PatInHosId;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.InPatId = returnParam.patInHosModel.InPatId;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.IsSettle = false;
                // Fixed values for every deposit made here: OrderNo 10, PrepayType 2, IsSettle
                // false, and -1 for PrepayIdBack, SettleId and TallySerial; PrepayCode starts
                // empty.
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.OrderNo = 10;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.PrepayIdBack = -1;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.PrepayType = 2;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.SettleId = -1;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.TallySerial = -1;
                wbLoginFormEntity.PrepayPara.PrepayRecordModel.PrepayCode = "";

                // ExchangeOutPrePay is used only to get the pay type id for this pay mode; amount,
                // serial and card are copied into an inpatient payment record, the only item added
                // to the payment list here.
                ZYHISModel.OutPrepayPaymentRecord OutPrepay = ExchangeOutPrePay(strRechargeType, bankCardNo, depositIncome, pBankTranSerNo);
                ZYHISModel.PrepayPaymentRecord InPrepay = new ZYHISModel.PrepayPaymentRecord();
                InPrepay.Amount = depositIncome;
                InPrepay.BusinessNo = pBankTranSerNo;
                InPrepay.CardCode = bankCardNo;
                InPrepay.PayTypeId = OutPrepay.PayTypeId;
                wbLoginFormEntity.PrepayPara.PrepayPaymentRecordList.Add(InPrepay);

                try
                {
                    // The duplicate check is keyed by PatInHosId and serial; an existing row
                    // returns Status 2 with its SETTLE_CODE as receipt, skipping the start record,
                    // the deposit and the final log.
                    ds = bll.SelectBanSettleRecord(returnParam.patInHosModel.PatInHosId, pBankTranSerNo);
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        string settleCode = ds.Tables[0].Rows[0]["SETTLE_CODE"].ToString();
                        returnXml.Append(GetBackXmlHeader("2", "该流水号已存在交易记录，请查对！", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                        returnXml.Append("<ResultData><ReceiptNo>" + settleCode + "</ReceiptNo>");
                        returnXml.Append("</ResultData></Response>");
                        return returnXml.ToString();
                    }

                    //交易开始前首先插入交易开始记录
                    bll.AddBanSettleRecord(returnParam.patInHosModel.PatInHosId,
                        "", 0, pBankTranSerNo,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "",
                        "ZYAddDeposit", "3", "-1", 1, "");

                    // A start record (amount 0, empty card, operation ZYAddDeposit, state 1) is
                    // written just before DoInPrepay, so the serial has a settle row even if the
                    // deposit then fails.
                    returnParam = bll.DoInPrepay(wbLoginFormEntity);
                }
                catch (Exception e)
                {
                    // Failures are only logged here; flow continues to the prepay check below,
                    // which decides the reply.
                    bll.AddBanServiceLog(InpramXml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "ZYAddDeposit", "住院预交金充值");
                }


                // Prepay records of kind 0 are checked here, where the outpatient top-up checks
                // kind 1.
                flagRecord = bll.IsExistPrepayRecord(wbLoginFormEntity.PrepayPara.PrepayRecordModel.PatInHosId, pBankTranSerNo, 0);
                ds = null;

                if (flagRecord)
                {
                    try
                    {
                        // On a found row the reply uses Status 0 for success, where
                        // ExecCardRecharge uses 1, with PREPAY_CODE as receipt and TOTAL_PREPAY as
                        // balance.
                        ds = bll.QueryPrepayRecord(wbLoginFormEntity, pBankTranSerNo, 0);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            returnXml.Append(GetBackXmlHeader("0", returnParam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                            returnXml.Append("<ResultData><ReceiptNo>" + ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString() + "</ReceiptNo>");
                            returnXml.Append("<CardYuE>" + ds.Tables[0].Rows[0]["TOTAL_PREPAY"].ToString() + "</CardYuE>");

                            // The insurance-style record is saved for every pay mode here, not
                            // only bank cards. It needs PatientName, BankTranDate, BankTranTime,
                            // BankNo, CertificateNo, POSID, BankPNo and AuthorizeNo, so a request
                            // without them fails at that point and the failure is only logged.
                            try
                            {
                                #region 在医保自动激活模式下，必须要执行存储过程医保才会入库
                                // 医保
                                ZYHISModel.ReimInterface.InNetworkSettleMain innetwork = new ZYHISModel.ReimInterface.InNetworkSettleMain();
                                innetwork.InNetworkSettleId = -1;     // 医保结算ID
                                innetwork.PatInHosId = wbLoginFormEntity.patInHosId;      // 患者标识--病人在院号
                                innetwork.NetworkingPatClassId = -1;     // 医保在线患者身份ID
                                innetwork.NetworkPatName = xmldoc.SelectSingleNode("/Request/PatientName").InnerText;     // 姓名
                                innetwork.NetworkPatType = "0";     // 人员类别0自费1公费2,此次没有该参数强行给0
                                innetwork.CreateTime = LocDataBaseInfo.GetDataBaseNow(); // 结算创建时间
                                // 结算
                                innetwork.SettleType = "BankPos";                    // 医保代码PO100
                                innetwork.SettleNo = xmldoc.SelectSingleNode("/Request/FlowNo").InnerText;       // 结算单号--收据号
                                innetwork.IsInvalid = false;                             // 是否作废
                                innetwork.IsSettle = true;                              // 是否结算
                                innetwork.IsCash = true;                              // 是否现金付款
                                innetwork.IsNeedRefund = false;                             // 是否先结后退
                                innetwork.IsRefundDo = false;                             // 是否已作退费
                                innetwork.Amount = depositIncome;                       // 医保支付总金额
                                innetwork.GetAmount = 0;                       // 应收总金额 
                                // 费用组成
                                innetwork.MedAmountTotal = depositIncome;                       // 医保结算总金额
                                innetwork.MedAmountTc = 0;                       // 统筹金额
                                innetwork.MedAmountZhzf = 0;                       // 帐户支付金额
                                innetwork.MedAmountGwy = 0;                       // 公务员补助金额
                                innetwork.MedAmountDb = 0;                       // 大病补助金额
                                innetwork.MedAmountBz = 0;                       // 补助金额
                                innetwork.MedAmountJm = 0;                       // 减免金额
                                // 医保流水信息,数据库10000
                                string NetworkSettleTimeTemp = xmldoc.SelectSingleNode("/Request/BankTranDate").InnerText + xmldoc.SelectSingleNode("/Request/BankTranTime").InnerText;
                                // ParseExact requires BankTranDate followed by BankTranTime to
                                // form exactly fourteen digits in yyyyMMddHHmmss; any other length
                                // or layout throws into the logging catch.
                                innetwork.NetworkSettleTime = DateTime.ParseExact(NetworkSettleTimeTemp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);     // 医保结算日期 --时期参数接受单位0用户所填写时间为主，除不尽向后顺延下一个时间节点
                                // Same fourteen-field comma layout as in the outpatient top-up,
                                // using BankNo, Amt and FlowNo for card, amount and serial.
                                innetwork.SettleBackNo = "," + xmldoc.SelectSingleNode("/Request/BankNo").InnerText + "," + xmldoc.SelectSingleNode("/Request/CertificateNo").InnerText + "," + xmldoc.SelectSingleNode("/Request/Amt").InnerText + ",,,"
                                    + xmldoc.SelectSingleNode("/Request/POSID").InnerText + "," + xmldoc.SelectSingleNode("/Request/BankPNo").InnerText + "," + Convert.ToDateTime(innetwork.NetworkSettleTime).ToString("yyyyMMdd") + "," + Convert.ToDateTime(innetwork.NetworkSettleTime).ToString("HHmmss") + "," + xmldoc.SelectSingleNode("/Request/FlowNo").InnerText + "," + xmldoc.SelectSingleNode("/Request/AuthorizeNo").InnerText
                                    + ",,";
                                innetwork.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");     // 医保撤销日期
                                // 发票
                                innetwork.InvoiceId = -1;                            // 发票标识
                                // 公用
                                innetwork.OperatorId = wbLoginFormEntity.UserSysId;                          // 操作员ID
                                innetwork.RelationId = -1;                            // 非病人相关ID
                                innetwork.AmountPos = depositIncome;                             // POS支付金额
                                wbLoginFormEntity.InNetworkSettleMain = innetwork;
                                // SaveReimInSettle reads the record from the entity, which is why
                                // it is assigned on the line before.
                                bll.SaveReimInSettle(wbLoginFormEntity);
                                #endregion
                            }
                            catch (Exception Ex)
                            {
                                ErrorLog.AddErrorLog("Bankpos", Ex.Message, "DallerioBHService.svc");
                            }
                        }
                        //交易完成后插入交易完成记录
                        bll.UpdateBanSettleRecord(wbLoginFormEntity.PrepayPara.PrepayRecordModel.PatInHosId,
                            "", InPrepay.Amount, pBankTranSerNo, ds.Tables[0].Rows[0]["PREPAY_ID"].ToString(), 2, ds.Tables[0].Rows[0]["PREPAY_CODE"].ToString());
                    }
                    catch (Exception e)
                    {
                        // Result "0" from the deposit is treated as failure: Status 1 with the
                        // business message, and the settle record gets state 3 with amount 0.
                        if (returnParam.result == "0")
                        {
                            returnXml.Append(GetBackXmlHeader("1", "预交金充值失败：" + returnParam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                            returnXml.Append("<ResultData>");
                            //交易失败后插入交易失败记录
                            bll.UpdateBanSettleRecord(wbLoginFormEntity.PrepayPara.PrepayRecordModel.PatInHosId,
                                "", 0, pBankTranSerNo, "", 3, "");
                        }
                        else if (returnXml.Length == 0)
                        {
                            // Reached when the result is not "0" and no header has been written
                            // yet, meaning the prepay record exists but its row was not read; the
                            // deposit is then reported as successful and the insurance-style
                            // record is built and saved the same way as above.
                            try
                            {
                                #region 在医保自动激活模式下，必须要执行存储过程医保才会入库
                                // 医保
                                ZYHISModel.ReimInterface.InNetworkSettleMain innetwork = new ZYHISModel.ReimInterface.InNetworkSettleMain();
                                innetwork.InNetworkSettleId = -1;     // 医保结算ID
                                innetwork.PatInHosId = wbLoginFormEntity.patInHosId;      // 患者标识--病人在院号
                                innetwork.NetworkingPatClassId = -1;     // 医保在线患者身份ID
                                innetwork.NetworkPatName = xmldoc.SelectSingleNode("/Request/PatientName").InnerText;     // 姓名
                                innetwork.NetworkPatType = "0";     // 人员类别0自费1公费2,此次没有该参数强行给0
                                innetwork.CreateTime = LocDataBaseInfo.GetDataBaseNow(); // 结算创建时间
                                // 结算
                                innetwork.SettleType = "BankPos";                    // 医保代码PO100
                                innetwork.SettleNo = xmldoc.SelectSingleNode("/Request/FlowNo").InnerText;       // 结算单号--收据号
                                innetwork.IsInvalid = false;                             // 是否作废
                                innetwork.IsSettle = true;                              // 是否结算
                                innetwork.IsCash = true;                              // 是否现金付款
                                innetwork.IsNeedRefund = false;                             // 是否先结后退
                                innetwork.IsRefundDo = false;                             // 是否已作退费
                                innetwork.Amount = depositIncome;                       // 医保支付总金额
                                innetwork.GetAmount = 0;                       // 应收总金额 
                                // 费用组成
                                innetwork.MedAmountTotal = depositIncome;                       // 医保结算总金额
                                innetwork.MedAmountTc = 0;                       // 统筹金额
                                innetwork.MedAmountZhzf = 0;                       // 帐户支付金额
                                innetwork.MedAmountGwy = 0;                       // 公务员补助金额
                                innetwork.MedAmountDb = 0;                       // 大病补助金额
                                innetwork.MedAmountBz = 0;                       // 补助金额
                                innetwork.MedAmountJm = 0;                       // 减免金额
                                // 医保流水信息,数据库10000
                                string NetworkSettleTimeTemp = xmldoc.SelectSingleNode("/Request/BankTranDate").InnerText + xmldoc.SelectSingleNode("/Request/BankTranTime").InnerText;
                                innetwork.NetworkSettleTime = DateTime.ParseExact(NetworkSettleTimeTemp, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);     // 医保结算日期 --时期参数接受单位0用户所填写时间为主，除不尽向后顺延下一个时间节点
                                innetwork.SettleBackNo = "," + xmldoc.SelectSingleNode("/Request/BankNo").InnerText + "," + xmldoc.SelectSingleNode("/Request/CertificateNo").InnerText + "," + xmldoc.SelectSingleNode("/Request/Amt").InnerText + ",,,"
                                    + xmldoc.SelectSingleNode("/Request/POSID").InnerText + "," + xmldoc.SelectSingleNode("/Request/BankPNo").InnerText + "," + Convert.ToDateTime(innetwork.NetworkSettleTime).ToString("yyyyMMdd") + "," + Convert.ToDateTime(innetwork.NetworkSettleTime).ToString("HHmmss") + "," + xmldoc.SelectSingleNode("/Request/FlowNo").InnerText + "," + xmldoc.SelectSingleNode("/Request/AuthorizeNo").InnerText
                                    + ",,";
                                innetwork.NetworkRefundTime = Convert.ToDateTime("2000-01-01 00:00:00.000");     // 医保撤销日期
                                // 发票
                                innetwork.InvoiceId = -1;                            // 发票标识
                                // 公用
                                innetwork.OperatorId = wbLoginFormEntity.UserSysId;                          // 操作员ID
                                innetwork.RelationId = -1;                            // 非病人相关ID
                                innetwork.AmountPos = depositIncome;                             // POS支付金额
                                wbLoginFormEntity.InNetworkSettleMain = innetwork;
                                bll.SaveReimInSettle(wbLoginFormEntity);
                                #endregion
                            }
                            catch (Exception Ex)
                            {
                                ErrorLog.AddErrorLog("Bankpos", Ex.Message, "DallerioBHService.svc");
                            }
                            // Receipt and balance come from returnParam's businessNo and Blance
                            // because no prepay row is available here.
                            returnXml.Append(GetBackXmlHeader("0", returnParam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                            returnXml.Append("<ResultData><ReceiptNo>" + returnParam.businessNo + "</ReceiptNo>");
                            returnXml.Append("<CardYuE>" + returnParam.Blance.ToString() + "</CardYuE>");
                            // The prepay id comes from ds only when it holds a row, otherwise it
                            // stays empty; the completion record (state 2) uses businessNo as the
                            // prepay code. When the result is not "0" and a header already exists,
                            // the catch adds nothing.
                            string strProId = "";
                            if (ds != null && ds.Tables[0].Rows.Count > 0)
                            {
                                strProId = ds.Tables[0].Rows[0]["PREPAY_ID"].ToString();
                            }
                            else
                            {
                                strProId = "";
                            }
                            //交易完成后插入交易完成记录
                            bll.UpdateBanSettleRecord(wbLoginFormEntity.PrepayPara.PrepayRecordModel.PatInHosId,
                                "", InPrepay.Amount, pBankTranSerNo, strProId, 2, returnParam.businessNo);
                        }
                    }
                }
                else
                {//此时无法确定充值是否成功，需要人工核查原因，解决
                    // No prepay record of kind 0 gives Status 1 with the 参数异常 prefix and a failure
                    // record with state 3.
                    returnXml.Append(GetBackXmlHeader("1", "参数异常:" + returnParam.errMessage, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<ResultData>");
                    //交易失败后插入交易失败记录
                    bll.UpdateBanSettleRecord(wbLoginFormEntity.PrepayPara.PrepayRecordModel.PatInHosId,
                        "", 0, pBankTranSerNo, "", 3, "");
                }
            }
            catch (Exception ex)
            {
                // Exceptions also report Status 1, so failures and errors share one status code in
                // this operation.
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("1", "参数异常:" + ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<ResultData>");
            }
            // Every path ends with ResultData open (on success with ReceiptNo and CardYuE inside),
            // so one tail closes it and the Response.
            returnXml.Append("</ResultData></Response>");

            bll.AddBanServiceLog(InpramXml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "ZYAddDeposit", "住院账户预交金充值");
            return returnXml.ToString();
        }

        /// <summary>
        /// 住院费用清单查询
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public string GetPatInBillRecords(string xml)
        {
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();
            WebServiceXmlFormEntity wbLoginFormEntity = new WebServiceXmlFormEntity();
            IBankHisFactoryInterFace bll = new BankHisFactoryInterFace();

            try
            {
                //解析XML

                System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
                xmldoc.XmlResolver = null;

                xmldoc.LoadXml(xml);
                string Value = xmldoc.SelectSingleNode("/Request/Header/CardType").InnerText;
                //卡类型
                if (Value != "0")
                {
                    throw new Exception("卡类型不正确,请使用:院内诊疗卡");
                }
                wbLoginFormEntity.UserSysId = xmldoc.SelectSingleNode("/Request/Header/UserID").InnerText;
                // CardNo is converted into OutPatCode and also used raw as PatInHosCode, as in
                // GetPatInHosInfo.
                wbLoginFormEntity.OutPatCode = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wbLoginFormEntity.OutPatCode = bll.GetCardInfoByFullNo(wbLoginFormEntity);
                wbLoginFormEntity.PatInHosCode = xmldoc.SelectSingleNode("/Request/Header/CardNo").InnerText;
                wbLoginFormEntity.beginDate = xmldoc.SelectSingleNode("/Request/Body/StartDate").InnerText;
                wbLoginFormEntity.endDate = xmldoc.SelectSingleNode("/Request/Body/EndDate").InnerText;
                // The result holds two tables: Tables[1] has one row per charge item and also
                // supplies patient, charge class and department from its first row, while
                // Tables[0] supplies ALL_AMOUNT. Only Tables[1] is checked for rows, so an empty
                // Tables[0] throws on Rows[0] and ends in the error reply.
                DataSet patientDataSer = bll.GetPatInBillRecords(wbLoginFormEntity);
                if (patientDataSer != null && patientDataSer.Tables[1].Rows.Count > 0)
                {
                    returnXml.Append(GetBackXmlHeader("1", "", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body><PatientID>" + patientDataSer.Tables[1].Rows[0]["PAT_IN_HOS_ID"].ToString());
                    returnXml.Append("</PatientID><PatName>" + patientDataSer.Tables[1].Rows[0]["IN_PAT_NAME"].ToString());
                    returnXml.Append("</PatName><ChargeType>" + patientDataSer.Tables[1].Rows[0]["CHARGE_CLASS_NAME"].ToString());
                    returnXml.Append("</ChargeType><DepName>" + patientDataSer.Tables[1].Rows[0]["IN_DEPT_NAME"].ToString());
                    returnXml.Append("</DepName><TotalFee>" + patientDataSer.Tables[0].Rows[0]["ALL_AMOUNT"].ToString());
                    // PrintDate is a constant string, not the current date; StartDate and EndDate
                    // echo the request text as given.
                    returnXml.Append("</TotalFee><PrintDate>2014-10-17");
                    returnXml.Append("</PrintDate><StartDate>" + wbLoginFormEntity.beginDate);
                    returnXml.Append("</StartDate><EndDate>" + wbLoginFormEntity.endDate);
                    returnXml.Append("</EndDate><Items>");
                    // Each row becomes an Item with CREATE_TIME formatted yyyy-MM-dd, item name,
                    // spec, unit, price, quantity, fee and performing department; ItemClass and
                    // Note are always empty.
                    foreach (System.Data.DataRow dr in patientDataSer.Tables[1].Rows)
                    {
                        returnXml.Append("<Item><Date>" + Convert.ToDateTime(dr["CREATE_TIME"]).ToString("yyyy-MM-dd"));
                        returnXml.Append("</Date><ItemClass></ItemClass>");
                        returnXml.Append("<ItemName>" + dr["CHARGE_PRICE_NAME"].ToString());
                        returnXml.Append("</ItemName><Standard>" + dr["SPEC"].ToString());
                        returnXml.Append("</Standard><Units>" + dr["UNIT_NAME"].ToString());
                        returnXml.Append("</Units><Price>" + dr["PRICE"].ToString());
                        returnXml.Append("</Price><Number>" + dr["QUANTITY"].ToString());
                        returnXml.Append("</Number><ItemFee>" + dr["GET_AMOUNT"].ToString());
                        returnXml.Append("</ItemFee><PerformDept>" + dr["DEPT_NAME"].ToString());
                        returnXml.Append("</PerformDept><Note></Note></Item>");
                    }
                    // Unlike the other operations, each branch here writes its own complete tail,
                    // so the log call sees the finished reply.
                    returnXml.Append("</Items></Body></Response>");
                }
                else if (patientDataSer == null)
                {
                    // A null data set and an empty item table both give Status 2, told apart only
                    // by the message.
                    returnXml.Append(GetBackXmlHeader("2", "获取数据异常", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body></Body></Response>");
                }
                else
                {
                    returnXml.Append(GetBackXmlHeader("2", "无住院数据", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                    returnXml.Append("<Body></Body></Response>");
                }
            }
            catch (Exception ex)
            {
                // Failures report Status 2 with the raw exception text and an empty body.
                returnXml.Clear();
                returnXml.Append(GetBackXmlHeader("2", ex.Message, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ""));
                returnXml.Append("<Body></Body></Response>");
            }

            bll.AddBanServiceLog(xml, returnXml.ToString(), wbLoginFormEntity.UserSysId, "GetPatInBillRecords", "获取住院清单");
            return returnXml.ToString();
        }

        #region 公共函数

        /// <summary>
        /// 根据性别名称返回性别标识
        /// </summary>
        /// <param name="sexName"></param>
        /// <returns></returns>
        public int ExchangeSex(string sexName)
        {
            // -1 is returned when no dictionary name contains sexName.
            int sexId = -1;

            IDictListDAL bll = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IDictListDAL>();
            // The whole sex dictionary is fetched on each call; AddOutPatient makes one such call
            // per registration.
            DataSet ds = bll.SelectAllSex();

            foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
            {
                // Matching is by substring with culture-sensitive IndexOf and the first matching
                // row wins, so row order decides the result when one dictionary name contains
                // another.
                if (dr["SEX_NAME"].ToString().IndexOf(sexName) >= 0)
                {
                    sexId = Convert.ToInt32(dr["SEX_ID"]);
                    break;
                }
            }
            return sexId;
        }
        /// <summary>
        /// 转换门诊预交金 payMode 支付方式1银行卡，另一种现金
        /// </summary>
        /// <returns></returns>
        public ZYHISModel.OutPrepayPaymentRecord ExchangeOutPrePay(string payMode, string cardNo, decimal chargeFee, string BusiNo)
        {
            // The dictionary object is obtained afresh on each call and is queried only for modes
            // "0" and "1".
            IDictListDAL bll = ZYHISDAL.ClassBuilder.GetInstance().GetClass<IDictListDAL>();

            ZYHISModel.OutPrepayPaymentRecord outPrepay;
            // Pay mode "0" asks SelectAllPaytype(2) for the pay type id and "1" asks
            // SelectAllPaytype(3); both copy amount, card and serial into the record. Any other
            // mode returns a new record holding only its defaults, so amount, card and serial are
            // dropped.
            switch (payMode)
            {
                case "0":
                    outPrepay = new ZYHISModel.OutPrepayPaymentRecord() { PayTypeId = bll.SelectAllPaytype(2), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
                    return outPrepay;
                case "1":
                    ZYHISModel.OutPrepayPaymentRecord outPrepay2 = new ZYHISModel.OutPrepayPaymentRecord() { PayTypeId = bll.SelectAllPaytype(3), Amount = chargeFee, CardCode = cardNo, BusinessNo = BusiNo };
                    return outPrepay2;
                default:
                    return new ZYHISModel.OutPrepayPaymentRecord();
            }
        }
        /// <summary>
        /// 生成返回XML报文头部信息
        /// </summary>
        /// <param name="Status"></param>
        /// <param name="ResultMsg"></param>
        /// <param name="HisOpTime"></param>
        /// <param name="HisTranSerNo"></param>
        /// <returns></returns>
        public string GetBackXmlHeader(string Status, string ResultMsg, string HisOpTime, string HisTranSerNo)
        {
            System.Text.StringBuilder returnXml = new System.Text.StringBuilder();
            // Returns the declaration plus an open Response with a closed Header, so every caller
            // must append its own body and the closing Response tag.
            returnXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            returnXml.Append("<Response><Header>");
            // The four arguments are inserted as given in fixed order; for ("2", "x", t, "") the
            // header reads
            // <Status>2</Status><ResultMsg>x</ResultMsg><HisOpTime>t</HisOpTime><HisTranSerNo></HisTranSerNo>.
            // Callers pass an empty HisTranSerNo except in ExecCardRecharge, which passes
            // outPat.MedNo.
            returnXml.Append("<Status>" + Status + "</Status><ResultMsg>" + ResultMsg + "</ResultMsg><HisOpTime>" + HisOpTime + "</HisOpTime><HisTranSerNo>" + HisTranSerNo + "</HisTranSerNo>");
            returnXml.Append("</Header>");
            return returnXml.ToString();
        }

        #endregion


    }
}
