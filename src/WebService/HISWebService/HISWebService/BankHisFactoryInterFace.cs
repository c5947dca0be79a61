/*
 * Adapts requests from an outside banking or self-service channel, each carried as a
 * WebServiceXmlFormEntity, to calls on StandardInterfaceEntity. Most methods create a fresh
 * StandardInterfaceEntity, forward the form, and return either the DataSet it gives back or a
 * BankHisOutParam built from its result. That result may be a bool, an "ok" string, a '|' or '_'
 * delimited status string, or an id array, and it becomes result "1" or "0" plus errMessage. A few
 * methods write to the form before making later calls on it, so the order of those steps matters.
 * The members that keep no state between calls are the form and the objects created inside each
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.Data;
using ZYHISBLLComm;
using ZYHISBLLComm.DICT;
using ZYHISModel;
using ZYHISDAL;
using ZYHISDAL.Out;

namespace HISWebService
{
    /// <summary>
    /// Inherits AbstractBLL so that ChangeOutCardNo can get a DAL through base.GetDALInstance.
    /// Every method builds its own helper objects, so calls on one instance do not affect each
    /// other.
    /// </summary>
    public class BankHisFactoryInterFace : ZYHISBLLComm.AbstractBLL, IBankHisFactoryInterFace
    {
        public HISDataObj GetHisObject(WebServiceXmlFormEntity xmlForm)
        {
            // The HIS data object is built from the request form alone.
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetHisDataObj(xmlForm);
        }

        #region 门诊业务接口

        /// <summary>
        /// 查询门诊病人信息
        /// </summary>
        public BankHisOutParam GetOutPatInfo(WebServiceXmlFormEntity xmlForm)
        {
            // A new entity is made on each call. It is held through the StandardInterface
            // interface.
            StandardInterface standarEntity = new StandardInterfaceEntity();
            BankHisOutParam outParamEntity = new BankHisOutParam();
            try
            {
                // 获取患者主档信息
                outParamEntity.outPat = standarEntity.GetOutPatInfo(xmlForm);
                // A missing master record is turned into an exception. The catch below maps it to
                // result "0" with the message "无该患者信息", and no card, account or fee lookups run.
                if (outParamEntity.outPat == null)
                {
                    throw new Exception("无该患者信息");
                }
                // 将得到的病历号再赋给 查询条件对象 这样 再查询 患者卡信息 和 账户信息 就可以按病历号查询。如果xmlform.OutPatCode里面病历号为空的话 查询的就是多条记录
                if (xmlForm.OutPatCode == "")
                {
                    xmlForm.OutPatCode = outParamEntity.outPat.OutPatCode;
                }
                // outPatId is always overwritten with the id of the patient just found, even when
                // the caller supplied one. This makes the card, account and fee lookups below
                // match this single patient. Only an empty-string OutPatCode is filled in above; a
                // null code is left as it is.
                xmlForm.outPatId = outParamEntity.outPat.OutPatId;
                // 获取患者卡信息
                outParamEntity.outCards = standarEntity.GetOutCard(xmlForm);
                // 获取患者账户信息
                outParamEntity.patAccount = standarEntity.GetPatAccount(xmlForm);
                // Success is set before the fee queries run. If any later step throws, the catch
                // changes result back to "0".
                outParamEntity.result = "1";
                //取住院患者信息
                xmlForm.PatInHosCode = "";
                // The inpatient code is cleared first, so the inpatient lookup is driven by the
                // ids just written onto the form.
                this.GetPatInHosInfo(xmlForm);


                #region 查询患者未记账费用和本科室未缴费用
                decimal dUnPayAmount = default(decimal);
                StringBuilder sbUndergraduateMessage = new StringBuilder();
                StringBuilder sbUnPayMessage = new StringBuilder();
                decimal dSumUndergraduate = 0;
                // The unpaid total for fees that are already billed comes back as one decimal. It
                // is stored separately from the unbilled breakdown built below.
                dUnPayAmount = standarEntity.GetUnPayAmount(xmlForm);

                DataSet undergraduateSet = standarEntity.GetUndergraduateGetAmountSet(xmlForm);
                // The header is appended only when the first table has at least one row. A null
                // DataSet or an empty table leaves the message empty.
                if (undergraduateSet != null && undergraduateSet.Tables[0].Rows.Count > 0)
                {
                    DataTable undergraduateTable = undergraduateSet.Tables[0];
                    sbUndergraduateMessage.Append("您需要缴以下科室未记账的本科室费用：");
                    for (int i = 0; i < undergraduateTable.Rows.Count; i++)
                    {
                        // Each row adds the department, the doctor (from column UESR_NAME as
                        // spelled) and the amount as one line. The same GET_AMOUNT is added to the
                        // running sum.
                        sbUndergraduateMessage.Append("\n科室:" + undergraduateTable.Rows[i]["DEPT_NAME"].ToString() + "" +
                            "  医生：" + undergraduateTable.Rows[i]["UESR_NAME"].ToString() + "" +
                            "  费用：" + Convert.ToDecimal(undergraduateTable.Rows[i]["GET_AMOUNT"]).ToString("G0") + "\n");
                        // Example: two rows with GET_AMOUNT 30 and 20 give dSumUndergraduate = 50.
                        // The message then ends with "共：50元".
                        dSumUndergraduate += Convert.ToDecimal(undergraduateTable.Rows[i]["GET_AMOUNT"]);
                    }
                }

                // The total line is added only when the header was written, that is, when at least
                // one row existed.
                if (sbUndergraduateMessage.ToString()!="")
                {
                    sbUndergraduateMessage.Append("共：" + dSumUndergraduate.ToString("G0") + "元");

                }
                // On success errMessage carries this fee notice rather than an error. It is an
                // empty string when there are no unbilled fees.
                outParamEntity.errMessage = sbUndergraduateMessage.ToString();
                outParamEntity.UndergraduateAmount = dSumUndergraduate;
                outParamEntity.UnPayAmount = dUnPayAmount;

                #endregion

            }
            catch (Exception e)
            {
                // Every failure inside the try lands here, including a null patient and database
                // errors. Fields that were filled before the failure stay on the returned object.
                outParamEntity.result = "0";
                outParamEntity.errMessage = e.Message;
            }
            return outParamEntity;
        }



        /// <summary>
        /// 查询门诊病人信息并包含否患有传染病
        /// </summary>
        public BankHisOutParam GetOutPatModeById(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            BankHisOutParam outParamEntity = new BankHisOutParam();
            try
            {
                // 获取患者主档信息
                outParamEntity.outPat = standarEntity.GetOutPatInfo(xmlForm);

                // "1" is written before the null check. A null patient throws straight away, and
                // the catch replaces it with "0".
                outParamEntity.result = "1";
                if (outParamEntity.outPat == null)
                {
                    throw new Exception("无该患者信息");
                }
            }
            catch (Exception e)
            {
                outParamEntity.result = "0";
                outParamEntity.errMessage = e.Message;
            }
            return outParamEntity;


        }

        /// <summary>
        /// 查询住院病人信息
        /// </summary>
        public DataSet GetPatInHosInfo(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetPatInHosInfo(xmlForm);
        }

        /// <summary>
        /// 根据身份证号查询用户基本信息
        /// </summary>
        public DataSet CheckIdCardNo(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.CheckIdCardNo(xmlForm);
        }

        /// <summary>
        /// 平台首次注册生成电子健康卡时增加患者信息
        /// </summary>
        public BankHisOutParam AddOutPatient(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            BankHisOutParam outParamEntity = new BankHisOutParam();
            // The callee returns a bool, so no detail from the failure reaches the caller, only
            // the fixed message.
            bool isOk = standarEntity.AddOutPatient(xmlForm);
            if (isOk)
            {
                outParamEntity.result = "1";
            }
            else
            {
                outParamEntity.result = "0";
                outParamEntity.errMessage = "执行保存患者信息过程失败！";
            }
            return outParamEntity;
        }

        /// <summary>
        /// 首次注册生成电子健康卡时增加患者信息（不校验身份证号码重复）
        /// </summary>
        public BankHisOutParam AddOutPatientNotCheckIdCard(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            BankHisOutParam outParamEntity = new BankHisOutParam();


            #region 调用院内方法之前汉字转为首拼和全拼
            // Pinyin codes are generated only when both InputCode and FullCode are null. If either
            // one is set, both are left untouched.
            if (xmlForm.outPat.InputCode == null && xmlForm.outPat.FullCode == null)
            {

                PYUtil pyUtill = new PYUtil();
                // The static method returns a dictionary whose keys are used as full spelling and
                // whose values are used as initials.
                IDictionary<string, string> pyIdct = PYUtil.GetCodeByChar(xmlForm.outPat.PatName);

                // The pairs are appended in the dictionary's enumeration order. += on a null
                // string starts from an empty string, so the first pair just becomes the value.
                foreach (KeyValuePair<string, string> kvPair in pyIdct)
                {
                    xmlForm.outPat.InputCode += kvPair.Value;
                    xmlForm.outPat.FullCode += kvPair.Key;
                }
            }
            #endregion

            // The form is passed on after the codes have been filled in. The conversion above must
            // therefore happen first.
            bool isOk = standarEntity.AddOutPatientNotCheckIdCard(xmlForm);
            if (isOk)
            {
                outParamEntity.result = "1";
            }
            else
            {
                outParamEntity.result = "0";
                outParamEntity.errMessage = "执行保存患者信息过程失败！";
            }
            return outParamEntity;
        }

        /// <summary>
        /// 补卡操作
        /// <param name="outCardNoNew">新卡号</param>
        /// <param name="selCash">现金支付金额</param>
        /// <param name="blancePay">账户支付金额</param>
        /// <param name="changeCardFromWhere">补卡来自的地方 //0.门诊HIS系统 1.WBCOM系统 2.热线话务系统 3.医院网站</param>
        ///  /// <param name="reason">补卡原因(换卡类型)0.正常 1.损坏换卡 2.丢失换卡 3.误读开卡</param>
        /// </summary>
        public BankHisOutParam ReissuePatCard(WebServiceXmlFormEntity xmlForm, string outCardNoNew, string selCash, string blancePay, string changeCardFromWhere, int reason, ref string InvoiceId, ref decimal newCardId)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            BankHisOutParam outParamEntity = new BankHisOutParam();
            // InvoiceId and newCardId are passed by ref, so the caller sees whatever the callee
            // writes to them, even when the operation fails.
            string reds = standarEntity.ReissuePatCard(xmlForm, outCardNoNew, selCash, blancePay, changeCardFromWhere, reason, ref InvoiceId, ref newCardId);



            // Only the exact string "ok" counts as success. Any other text is appended to the
            // fixed failure message.
            if (reds == "ok")
            {
                outParamEntity.result = "1";
            }
            else
            {
                outParamEntity.result = "0";
                outParamEntity.errMessage = "执行补卡操作过程失败！" + reds;
            }
            return outParamEntity;
        }

        /// <summary>
        /// 补卡操作 自动生成发票
        /// </summary>
        public string ChangeOutCardNo(string UserSysId, string NewOutCardNo, int NewCardType, decimal OldOutCardId, string SelCash, string BlancePay, string PaymentMethod, int Reason,ref string InvoiceId, ref decimal newCardId)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            BankHisOutParam outParamEntity = new BankHisOutParam();

            // The DAL instance comes from the AbstractBLL base class.
            IOutCardsDAL outCardsDAL = base.GetDALInstance<IOutCardsDAL>();

            string result = "ok";

            
            // The old card is loaded so its type can be checked before any change is made.
            OutCards oc = outCardsDAL.SelectOutCards(OldOutCardId);
            if (NewCardType != oc.CardType)
            {
                // When the types differ, no change is attempted. The returned text names the old
                // card type, for example "...老卡卡类型为：2".
                return "新卡卡类型必须与老卡卡类型一致，老卡卡类型为：" + oc.CardType.ToString();

            }


            // The return value is a string: "ok" when the callee returns true, otherwise "换卡失败".
            // The type-mismatch text above is a third possible value.
            bool iskk = standarEntity.ChangeOutCardNo( UserSysId,NewOutCardNo,NewCardType, OldOutCardId,SelCash, BlancePay, PaymentMethod, Reason,ref InvoiceId,ref newCardId);
            if (!iskk)
            {
                result = "换卡失败";
            }
            return result;
        }

        /// <summary>
        /// 查询缴费单据明细
        /// </summary>
        public DataSet GetInvoiceMainByWhere(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetInvoiceMainByWhere(xmlForm);
        }

        /// <summary>
        /// 根据发票主键查询缴费单据明细
        /// </summary>
        public DataSet GetInvocieDeaByInvoiceId(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            // Forwards the request to the list variant of the invoice detail query.
            return standarEntity.GetInvocieDeaByInvoiceIdList(xmlForm);

        }

        /// <summary>
        ///获取可挂号科室列表（ 如果挂号级别类型为4的时候，表示按病种挂号）
        /// </summary>
        public DataRow[] GetRegiseterDept(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetRegiseterDept(xmlForm);
        }


        /// <summary>
        ///根据挂号科室、挂号级别、可挂号医生、是否截至当前时段获取医生信息。
        /// </summary>
        public DataSet GetRegDoc(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetRegDoc(xmlForm);
        }

        /// <summary>
        /// 获取查询院区内关注的医生集合（私密医生名称被隐去未输出）
        /// </summary>
        public DataSet GetOnWatchRegDoc(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetOnWatchRegDoc(xmlForm);
        }

        /// <summary>
        ///获取挂号类型
        /// </summary>
        public DataSet GetRegisterClass(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetRegisterClass(xmlForm);
        }

        /// <summary>
        ///执行挂号
        /// </summary>
        public BankHisOutParam ExecRegister(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            // The callee reports both success and failure in the same '|' delimited string.
            string resultDesc = standarEntity.ExecRegister(xmlForm);
            //返回值格式 发票号（数组格式，离线挂号多张发票）|业务流水号|病人Id|就诊卡主键Id|业务金额 

            string[] aryResultValue = resultDesc.Split('|');
            BankHisOutParam outParamEntity = new BankHisOutParam();
            // Failure is detected only when the first field equals "程序错误" or "程序错误:". In that case
            // the second field is the error text.
            if (aryResultValue[0] != "程序错误" && aryResultValue[0] != "程序错误:")
            {
                outParamEntity.result = "1";
                outParamEntity.registerId = decimal.Parse(aryResultValue[1]);
                // outPat is already allocated by the BankHisOutParam constructor, so its ids can
                // be set directly.
                outParamEntity.outPat.OutPatId = decimal.Parse(aryResultValue[2]);
                outParamEntity.outPat.OutCardId = decimal.Parse(aryResultValue[3]);
                // Example: "5001|9002|3003|4004|12.5" gives invoice 5001, registerId 9002,
                // OutPatId 3003, OutCardId 4004 and businessAmount 12.5. A non-numeric field makes
                // decimal.Parse throw out of this method.
                outParamEntity.businessAmount = decimal.Parse(aryResultValue[4]);
                // "不含费用" in the first field means no invoice was created.
                if (aryResultValue[0] != "不含费用")
                {
                    outParamEntity.invoiceMainIds = new decimal[] { decimal.Parse(aryResultValue[0]) };
                }
                else
                {
                    // -1 marks a registration with no invoice, so callers always get a one-element
                    // array.
                    outParamEntity.invoiceMainIds = new decimal[] { decimal.MinusOne };
                }


            }
            else
            {
                outParamEntity.result = "0";
                outParamEntity.errMessage = aryResultValue[1];
            }
            return outParamEntity;
        }



        /// <summary>
        ///查看患者收费项目
        /// </summary>
        public DataSet GetClinicRecord(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetClinicRecord(xmlForm);
        }


        #region 处方查询、处方缴费等接口
        /// <summary>
        /// 获取待收费处方表价格
        /// </summary>
        /// <param name="primaryKeyId">门诊病人主档主键ID（发票业务类型为4 挂号ID）</param>
        /// <param name="isRegisterId">0-给定主档Id，查询价格，1-给定挂号Id查询价格</param>
        public DataSet GetOutOrderChargeTemp(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetOutOrderChargeTemp(xmlForm);
        }

        /// <summary>
        /// 按医生工作站处方分组获取待收费处方表价格
        /// </summary>
        /// <param name="primaryKeyId">门诊病人主档主键ID（发票业务类型为4 挂号ID）</param>
        /// <param name="isRegisterId">0-给定主档Id，查询价格，1-给定挂号Id查询价格</param>
        public DataSet GetOutOrderChargeTempByDoc(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetOutOrderChargeTempByDoc(xmlForm);
        }



        /// <summary>
        /// 获取待收费处方汇总条形码
        /// </summary>
        public DataSet GetOutOrderChargeTmpCollent(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetOutOrderChargeTmpCollent(xmlForm);
        }


        /// <summary>
        /// 执行缴费,该缴费接口不参与科室结算，也不参与员工发放 
        /// </summary>        
        public BankHisOutParam DoCash(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            BankHisOutParam outParamEntity = new BankHisOutParam();
            bool isOk = standarEntity.DoCash(xmlForm);
            if (isOk)
            {
                outParamEntity.result = "1";
                // On success the invoice ids are taken from the request form as it stands after
                // DoCash, not from a separate return value.
                outParamEntity.invoiceMainIds = xmlForm.invoiceMainIds;
            }
            else
            {
                // Failure sets no errMessage. Callers get only result "0".
                outParamEntity.result = "0";//失败
            }
            return outParamEntity;
        }
        public void SaveReimSettle(WebServiceXmlFormEntity xmlForm)
        {

            StandardInterface standarEntity = new StandardInterfaceEntity();
            // Nothing is returned. Success or failure is known only through exceptions from the
            // callee.
            standarEntity.SaveReimSettle(xmlForm);
        }
        public void SaveReimInSettle(WebServiceXmlFormEntity xmlForm)
        {

            StandardInterface standarEntity = new StandardInterfaceEntity();
            standarEntity.SaveReimInSettle(xmlForm);
        }
        /// <summary>
        /// 根据发票主键获取当次交易的发票信息
        /// </summary>
        public DataSet GetInvoiceInfo(WebServiceXmlFormEntity xmlForm)
        {
            string InvoiceIds = "";
            DataSet ds = new DataSet();
            // Builds a comma-separated id list with a trailing comma, for example ids 101 and 102
            // give "101,102,".
            foreach (decimal da in xmlForm.invoiceMainIds)
            {
                InvoiceIds += da.ToString() + ",";
            }
            // An empty id array returns null rather than an empty DataSet.
            if (InvoiceIds == "")
            {
                return null;
            }
            // The DAL is resolved through the ClassBuilder instance, not through the AbstractBLL
            // base.
            IOutChargeMainDAL outChargeMainDAL = ClassBuilder.GetInstance().GetClass<IOutChargeMainDAL>();
            // The trailing comma is cut off, so the DAL receives "101,102".
            ds = outChargeMainDAL.SelectInvoiceInfo(InvoiceIds.Substring(0, InvoiceIds.Length - 1));

            return ds;
        }


        #endregion



        #region 就诊卡操作相关接口

        /// <summary>
        /// 执行就诊卡充值
        /// </summary>
        /// <param name="InvoiceNo">发票号</param>
        /// <param name="outCardNo">就诊卡号</param>
        /// <param name="payMode">支付方式</param>
        /// <param name="amount">充值金额</param>
        /// <param name="outPrepayRecordId">院内返回的预存款流水号</param>
        public BankHisOutParam ExecCardRecharge(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();

            BankHisOutParam outParamEntity = new BankHisOutParam();

            // The reply is '_' delimited: a status flag first, then either the amounts or the
            // error text.
            string retuestMessages = standarEntity.ExecCardRecharge(xmlForm);

            string[] values = retuestMessages.Split('_');
            if (values[0] == "1")
            {
                outParamEntity.result = "1";

                // Example: "1_100_350" gives businessAmount 100 (the amount charged) and Blance
                // 350 (the balance after recharge).
                outParamEntity.businessAmount = Convert.ToDecimal(values[1]);//充值的金额

                outParamEntity.Blance = Convert.ToDecimal(values[2]);//充值后的金额

            }
            else
            {

                outParamEntity.result = "0";
                // On failure the second field is taken as the message. Convert.ToDecimal on a
                // non-numeric success field would throw instead.
                outParamEntity.errMessage = values[1];
            }
            return outParamEntity;
        }

        /// <summary>
        /// 获取预存款账户余额
        /// </summary>
        /// <param name="fundPropId">经费性质主键</param>
        /// <param name="patId">患者主键</param>
        /// <param name="totalAccountBlance">总账务类型账户余额</param>
        /// <param name="LockAmount">冻结余额</param>
        /// <param name="UsableBlance">可使用余额</param>
        public DataSet GetFundPropBlance(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetFundPropBlance(xmlForm);
        }
        /// <summary>
        /// 执行卡退款 在预存款领用经费性质
        /// </summary>
        /// <param name="xmlFormEntity">流水号</param>
        public decimal ExecCardRefund(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            // The callee's decimal is returned unchanged, with no result wrapper.
            return standarEntity.ExecCardRefund(xmlForm);
        }
        #endregion


        #endregion

        #region 住院接口

        /// <summary>
        /// 查询门诊病人账单记录
        /// </summary>
        /// <param name="outPatId"> 门诊病人ID</param>
        /// <param name="beginDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <returns>authStr=0|返回转换后的错误信息,不等于0返回转换后的dataset</returns>
        public DataSet GetPatInBillRecords(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.GetPatInBillRecords(xmlForm);
        }
        #endregion

        #region 挂号界面住院交押金的相关接口

        public BankHisOutParam QueryRegisterInfo(WebServiceXmlFormEntity xmlForm)
        {
            BankHisOutParam outParamEntity = new BankHisOutParam();
            StandardInterface standarEntity = new StandardInterfaceEntity();
            // Only businessAmount is set; result and errMessage stay unset. A reply that is not
            // numeric makes decimal.Parse throw to the caller.
            outParamEntity.businessAmount = decimal.Parse(standarEntity.QueryRegisterInfo(xmlForm));
            return outParamEntity;
        }



        /// <summary>
        /// 查询病人挂号记录(预存款界面中 ：)
        /// 挂号类型为3-急诊挂号 4-病种挂号 5组合挂号:显示组合挂号中的押金（挂号费不显示）
        /// 挂号类型为itemClass=10000:显示挂号费 20:检查费  31：化验费（仅急诊）;
        /// </summary>
        public DataSet QueryPatRegisterRecordByWhere(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.QueryPatRegisterRecordByWhere(xmlForm);
        }


        #endregion
        #region 入院预存款操作

        #region 存款方面的操作
        /// <summary>
        /// 用于银行接口、用于微信的公众号操作使用。执行入院存款送款单与发票操作，是否按照经费性质类别进行预存款汇总 
        /// </summary>
        public BankHisOutParam DoInPrepay(WebServiceXmlFormEntity xmlForm)
        {
            BankHisOutParam outParamEntity = new BankHisOutParam();
            StandardInterface standarEntity = new StandardInterfaceEntity();
            string str = standarEntity.DoInPrepay(xmlForm);
            // Expected reply: "1|businessNo|createTime" on success, or a flag and a message
            // otherwise.
            string[] aryStr = str.Split('|');
            if (aryStr[0] == "1")
            {
                outParamEntity.result = "1";
                outParamEntity.errMessage = "";
                outParamEntity.businessNo = aryStr[1];
                // Convert.ToDateTime parses the third field. If it is not a date, the exception
                // leaves this method.
                outParamEntity.createTime = Convert.ToDateTime(aryStr[2]);

                // The admission record is reloaded so its PatInHosId can be written onto the form.
                // The extended lookup below reads that id, so this step must come first.
                PatInHospital phpModel = standarEntity.GetPatInHospitalMode(xmlForm);
                xmlForm.patInHosId=  phpModel.PatInHosId;

                PatInHosExtended extended = standarEntity.GetPatInHospitalExtendMode(xmlForm);
                // Blance reports TotalPrepay, the admission's total deposit after this payment.
                outParamEntity.Blance = extended.TotalPrepay;
            }
            else
            {
                outParamEntity.result = "0";
                outParamEntity.errMessage = aryStr[1];
            }
            return outParamEntity;
        }

        /// <summary>
        /// 交款操作-用于银行，如果对于用户缴费后没有确认，用户想再重新缴费，则该接口可以做回退预存款
        /// 主要的逻辑有，判断是否已存在流水号记录，如果有，判断状态是否已缴费成功，
        /// </summary>
        /// <param name="payMethod">支付方式</param>
        /// <param name="amount">存款金额</param>
        /// <param name="businessNo">银行业务流水号(全院唯一)</param>
        /// <param name="createTime">缴费时间</param>
        public BankHisOutParam DoCancelInPrepay(WebServiceXmlFormEntity xmlForm)
        {
            BankHisOutParam outParamEntity = new BankHisOutParam();
            StandardInterface standarEntity = new StandardInterfaceEntity();
            string str = standarEntity.DoCancelInPrepay(xmlForm);
            // Only a first field of "1" is success. Otherwise the second field becomes errMessage.
            string[] aryStr = str.Split('|');
            if (aryStr[0] == "1")
            {
                outParamEntity.result = "1";
                outParamEntity.errMessage = "";
            }
            else
            {
                outParamEntity.result = "0";
                outParamEntity.errMessage = aryStr[1];
            }
            return outParamEntity;
        }
        #endregion

        #region 收款查询

        /// <summary>
        /// 查询病人预存款记录
        /// </summary>
        public DataSet QueryPatPrepayRecords(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.QueryPatPrepayRecords(xmlForm);
        }

        /// <summary>
        /// 查询病人预存款明细(交款记录表经费性质)
        /// </summary>
        public DataSet QueryPatPrepayRecordsDeaById(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterface standarEntity = new StandardInterfaceEntity();
            return standarEntity.QueryPatPrepayRecordsDea(xmlForm);
        }

        /// <summary>
        /// 获取病人本次入院状态
        /// </summary>
        public BankHisOutParam GetPatInHosModelbyPatInHosCode(WebServiceXmlFormEntity xmlForm)
        {
            BankHisOutParam outParamEntity = new BankHisOutParam();
            StandardInterface standarEntity = new StandardInterfaceEntity();
            outParamEntity.patInHosModel = standarEntity.GetPatInHospitalMode(xmlForm);
            if (outParamEntity.patInHosModel != null)
            {

                // An admission whose charge category forbids deposits sets result "0" and then
                // throws. The caller therefore gets the exception, not this object.
                if (!outParamEntity.patInHosModel.FlagCanPrepay)
                {
                    outParamEntity.result = "0";
                    outParamEntity.errMessage = "患者本次入院的费别，不可以交押金！";
                    throw new Exception("患者本次入院的费别，不可以交押金！");
                }
                outParamEntity.result = "1";
            }
            else
            {
                // A null admission record does not throw. It returns "0" with a message.
                outParamEntity.result = "0";
                outParamEntity.errMessage = "未能获取到该住院号对应的患者住院信息！";
            }
            return outParamEntity;
        }
        #endregion

        #endregion

        /// <summary>
        /// 通过病人身份证号查询病人就诊记录
        /// </summary>
        public DataSet QueryPatRecordsByIdNo(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            // Uses the concrete type because the call goes to QueryPatineInfoByIdNo on that
            // entity.
            DataSet dataSet = standardEntity.QueryPatineInfoByIdNo(xmlForm);
            return dataSet;
        }





        #region 通过发票主键查询发票基本信息

        public DataSet GetInvoiceAllInfo(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            DataSet dataSet = standardEntity.GetInvoceAllInfoByInvoiceId(xmlForm);
            return dataSet;

        }
        #endregion

        #region 根据输入就诊卡号获取12位就诊卡号
        public string GetCardInfoByFullNo(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            return standardEntity.GetCardInfoByFullNo(xmlForm);
        }
        #endregion

        #region   输入拼音获取收费项目价表信息、西药拼音信息、检查拼音信息等
        /// <summary>
        /// 获取医院的收费药品价格信息
        /// </summary>
        public DataSet GetChargePriceByInputCode(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            DataSet dataSet = standardEntity.GetChargePriceByInputCode(xmlForm);
            return dataSet;
        }

        /// <summary>
        /// 根据拼音信息获取药品价格
        /// </summary>
        public DataSet GetDrugPriceByInputCode(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            DataSet dataSet = standardEntity.GetDrugPriceByInputCode(xmlForm);
            return dataSet;
        }
        #endregion


        #region 根据预存款退款记录的预存款记录主键查询出预存款实例
        /// <summary>
        /// 根据预存款记录表的主键查询出预存款实例
        /// </summary>
        public OutPrepayRecord GetPrepayRecordById(decimal prepayId)
        {
            StandardInterfaceEntity standarEntity = new StandardInterfaceEntity();
            OutPrepayRecord outPrepayRecord = standarEntity.GetPrepayRecordById(prepayId);
            return outPrepayRecord;

        }
        #endregion

        #region  根据病人门诊主键查询病人的发票信息和发票明细信息
        /// <summary>
        /// 根据病人门诊主键查询病人的发票信息和发票明细信息
        /// </summary>
        public DataSet GetInvoiceDetailInfoByConditions(WebServiceXmlFormEntity xmlForm)
        {
            DataSet ds = new DataSet();
            IOutChargeMainDAL outChargeMainDAL = ClassBuilder.GetInstance().GetClass<IOutChargeMainDAL>();
            // Convert.ToDateTime turns a null date into DateTime.MinValue. Text that cannot be
            // parsed throws FormatException before the DAL is reached.
            ds = outChargeMainDAL.SelectInvoiceDetailInfoByConditions(xmlForm.outPatId, Convert.ToDateTime(xmlForm.beginDate), Convert.ToDateTime(xmlForm.endDate));
            return ds;

        }
        #endregion

        #region 记录银医通相关日志
        /// <summary>
        /// 记录银医通相关日志
        /// </summary>
        public bool AddBanServiceLog(string InputParam, string OutParam, string operId, string MethodName, string remark)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            // Writes one log row from the given input, output, operator, method name and remark.
            // The bool from the callee is returned as is.
            bool isOk = standardEntity.AddBanServiceLog(InputParam, OutParam, operId, MethodName, remark);
            return isOk;
        }
        #endregion

        #region 记录银医通结算记录流水表相关记录
        /// <summary>
        /// 记录银医通结算记录流水表相关记录
        /// </summary>
        public bool AddBanSettleRecord(decimal outPatId, string bankNo,
            decimal TranAmount, string bankSeetleNo, string TranDate,
             string autoTranNo, string Remark, string ServiceCode, string SettldId, int SettleStatus, string SettldCode
            )
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            // All arguments pass straight through. The callee's bool is the only result.
            bool isOk = standardEntity.AddBanSettleRecord(
            outPatId, bankNo, TranAmount, bankSeetleNo, TranDate, autoTranNo,
           Remark, ServiceCode, SettldId, SettleStatus, SettldCode);
            return isOk;
        }
        #endregion

        #region 根据病人门诊主键查询病人流水记录

        public DataSet GetOutPatPrepayRecord(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            return standardEntity.GetOutPatPrepayRecord(xmlForm);

        }

        #endregion


        #region 根据病人门诊主键查询病人流水记录

        public DataSet GetInPatPrepayRecord(WebServiceXmlFormEntity xmlForm)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            return standardEntity.GetInPatPrepayRecord(xmlForm);

        }

        #endregion


        #region 根据条件查询字典表
        /// <summary>
        /// 根据条件查询字典表
        /// </summary>
        public DataSet QueryDictDsBySqlStr(String strSql)
        {
            StandardInterfaceEntity standardEntity = new StandardInterfaceEntity();
            // The SQL text is passed to the entity unchanged.
            return standardEntity.QueryDictDsBySqlStr(strSql);

        }
        #endregion

        #region 撤销已经结算发票

        /// <summary>
        /// 撤销已经结算发票
        /// </summary>
        public BankHisOutParam RevokeNetworkSettle(WebServiceXmlFormEntity xmlForm, string[] InvoiceIdArry)
        {
            BankHisOutParam outParamEntity = new BankHisOutParam();
            StandardInterface standarEntity = new StandardInterfaceEntity();
            decimal[] invoiceIds = standarEntity.RevokeNetworkSettle(xmlForm, InvoiceIdArry);
            // A non-empty id array means the revocation succeeded. Those ids are returned to the
            // caller.
            if (invoiceIds.Length > 0)
            {
                outParamEntity.result = "1";
                outParamEntity.invoiceMainIds = invoiceIds;
            }
            else
            {
                outParamEntity.result = "0";
                // An empty array gives only a fixed message, with no reason from the callee.
                outParamEntity.errMessage = "撤销联网结算失败！";
            }
            return outParamEntity;
        }


        #endregion

        #region 通过流水号查询银行预存款

        public bool IsExistPrepayRecord(decimal PatId, string bussinessNo, int source)
        {


            StandardInterfaceEntity stand = new StandardInterfaceEntity();
            // Checks by patient id, business number and source together.
            bool isOk = stand.IsExistPrepayRecord(PatId, bussinessNo, source);
            return isOk;
        }


        public DataSet QueryPrepayRecord(WebServiceXmlFormEntity xmlForm, string bussinessNo, int source)
        {

            BankHisOutParam outParamEntity = new BankHisOutParam();
            StandardInterfaceEntity stand = new StandardInterfaceEntity();
            DataSet ds = null;
            HISDataObj obj = stand.GetHisDataObj(xmlForm);
            // The lookup uses only the business number and the source. Nothing from the form is
            // passed to it.
            ds = stand.QueryPrepayRecord(bussinessNo, source);
            return ds;
        }

        #endregion


        #region 判断病人预存款是不是已经存在
        /// <summary>
        /// 判断病人预存款是不是已经存在
        /// </summary>
        public DataSet SelectBanSettleRecord(decimal outPatId,  string bankSeetleNo)
        {

            DataSet ds = null;
            StandardInterfaceEntity stand = new StandardInterfaceEntity();
            // Looks up settlement records by patient id and bank settlement number.
            ds = stand.SelectBanSettleRecord(outPatId, bankSeetleNo);
            return ds;

        }

        #endregion

        #region 修改银行结算表的状态
        public bool UpdateBanSettleRecord(decimal outPatId, string bankNo, decimal TranAmount, string bankSeetleNo,
         string SettldId, int SettleStatus, string SettldCode
        )
        {

            StandardInterfaceEntity stand = new StandardInterfaceEntity();

            // All arguments are forwarded. The bool from the callee is returned.
            bool isOk = stand.UpdateBanSettleRecord(outPatId, bankNo, TranAmount, bankSeetleNo, SettldId, SettleStatus, SettldCode);
            return isOk;
        }
        #endregion

        #region 预存款记录撤销
        public string RechargeCancellation(decimal outPrepayId, decimal patId, string operatorId)
        {
            StandardInterfaceEntity std = new StandardInterfaceEntity();
            // The callee's string is returned as is.
            return std.RechargeCancellation(outPrepayId, patId, operatorId);


        }
        #endregion

        #region 在已经执行完发票的业务后，对不支持多平台的交易信息入订单表
        /// <summary>
        /// 对不支持多平台的交易信息入订单表
        /// </summary>
        /// <returns>HisOutParam 预存款主键Id、预存款金额 </returns>
        public BankHisOutParam AddTradeInfoForCash(WebServiceXmlFormEntity xmlForm
            )
        {
            BankHisOutParam outParamEntity = new BankHisOutParam();
            StandardInterface standarEntity = new StandardInterfaceEntity();
            try
            {
                // Exceptions from the callee are caught below rather than passed on.
                bool isOk = standarEntity.AddTradeInfoForCash(xmlForm);
                if (isOk)
                {

                    outParamEntity.result = "1";
                }
                else
                {
                    outParamEntity.result = "1";
                    outParamEntity.errMessage = "写入TRADE_ORDER交易信息失败！";
                }
            }
            catch (Exception e)
            {

                // Only a thrown exception produces result "0". The exception message becomes
                // errMessage.
                outParamEntity.result = "0";
                outParamEntity.errMessage = e.Message;
            }
            return outParamEntity;


        }
        #endregion

        public DataSet GetInvoiceInfoByConditions(string BTime, string ETime, string BillType, string HospitalId)
        {
            StandardInterface stand = new StandardInterfaceEntity();

            // The time range, bill type and hospital id are passed on as strings, without parsing
            // them here.
            DataSet ds = stand.SelectInvoiceInfoByConditions(BTime, ETime, BillType, HospitalId);

            return ds;



        }
    }
}
