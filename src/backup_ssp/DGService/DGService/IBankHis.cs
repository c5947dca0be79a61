using System;
using System.Data;
using ZYHISBLLComm;
using ZYHISModel;
using ZYHISModel.COMM;

namespace HISWebService
{
    /// <summary>
    /// Bank and self-service terminal operations on HIS data. GetHisObject builds the HIS object
    /// that later calls work through, and the caller commits with transfer.ExecuteAll() after the
    /// work is done. AddOutPatient leaves its transaction uncommitted, so the caller must commit
    /// it. ReissuePatCard and ChangeOutCardNo return the new invoice id and card id through their
    /// ref parameters. Most operations take the whole WebServiceXmlFormEntity and read their own
    /// fields from it. RevokeNetworkSettle changes the bank serial to the original serial plus "XG"
    /// plus a yyyymmddhhmmss timestamp. QueryPrepayRecord returns null when no prepay record
    /// matches the business code.
    /// </summary>
    public interface IBankHisFactoryInterFace
    {
        #region 公用接口信息
        #region 获取HIS对象
        /// <summary>
        /// 获取HIS对象（最后执行完事务调用transfer.ExecuteAll()）
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        ZYHISModel.HISDataObj GetHisObject(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region　门（急）诊信息接口
        #region 获取患者基本信息
        /// <summary>
        /// 通过患者卡号获取患者信息 
        /// </summary>
        /// <returns></returns>
        BankHisOutParam GetOutPatInfo(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据Id获取门诊患者信息
        /// </summary>
        /// <param name="outPatId">患者Id</param>
        /// <returns>患者信息</returns>
        BankHisOutParam GetOutPatModeById(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取住院信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetPatInHosInfo(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 查询患者身份证是否已经办卡
        /// </summary>
        /// <returns></returns>
        DataSet CheckIdCardNo(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 创建门诊患者新Id及门诊卡片并(事务未提交)
        /// </summary>
        /// <returns></returns>
        BankHisOutParam AddOutPatient(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 补办卡
        /// </summary>
        /// <param name="outCardNoNew"></param>
        /// <param name="selCash"></param>
        /// <param name="blancePay"></param>
        /// <param name="changeCardFromWhere"></param>
        /// <param name="reason"></param>
        /// <param name="InvoiceId"></param>
        /// <param name="newCardId"></param>
        /// <returns></returns>
        BankHisOutParam ReissuePatCard(WebServiceXmlFormEntity xmlForm, String outCardNoNew, String selCash, String blancePay, String changeCardFromWhere, Int32 reason, ref String InvoiceId, ref Decimal newCardId);
        /// <summary>
        /// 更换卡号
        /// </summary>
        /// <param name="UserSysId"></param>
        /// <param name="NewOutCardNo"></param>
        /// <param name="NewCardType"></param>
        /// <param name="OldOutCardId"></param>
        /// <param name="SelCash"></param>
        /// <param name="BlancePay"></param>
        /// <param name="PaymentMethod"></param>
        /// <param name="Reason"></param>
        /// <param name="InvoiceId"></param>
        /// <param name="newCardId"></param>
        /// <returns></returns>
        string ChangeOutCardNo(String UserSysId, String NewOutCardNo, Int32 NewCardType,
                                        Decimal OldOutCardId, String SelCash, String BlancePay,
                                        String PaymentMethod, Int32 Reason, ref String InvoiceId, ref Decimal newCardId);
        #endregion

        #region 门诊挂号
        /// <summary>
        /// 创建门诊新建患者无身份证号接口（为第三方）
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="outCardId"></param>
        /// <param name="userSysId"></param>
        /// <param name="outPat"></param>
        /// <returns></returns>
        BankHisOutParam AddOutPatientNotCheckIdCard(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据挂号科室获取挂号分类编码(科室或科室ID为空，即没有给参数时，获取分类信息)
        /// </summary>
        /// <returns></returns>
        DataRow[] GetRegiseterDept(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取发票信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetInvoiceMainByWhere(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取发票明细信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetInvocieDeaByInvoiceId(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取当前挂号科室的有效出诊医生列表
        /// [返回字段：Reg_Doc_Id,reg_DOC_CODE,Reg_DOC_NAME,Fee_REALCOST, TITLE, GUAHAO_TYPE, DEPT_NAME,reg_Count,Reg_Count_Max,range_Comment,ENABLE_STOP_WATCH]
        /// </summary>
        /// <returns></returns>
        DataSet GetRegDoc(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取当前挂号科室的专家出诊医生列表
        /// [返回字段：reg_DOC_ID,reg_DOC_CODE,Reg_DOC_NAME,FeeRealCost,TITLE, GUAHAO_TYPE, DEPT_NAME,reg_Count,Reg_Count_Max,range_Comment,ENABLE_STOP_WATCH]
        /// </summary>
        /// <returns></returns>
        DataSet GetOnWatchRegDoc(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取号别信息
        /// </summary>
        /// <returns></returns>
        DataSet GetRegisterClass(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 执行创建挂号记录
        /// </summary>
        /// <returns></returns>
        BankHisOutParam ExecRegister(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 门诊记录
        /// <summary>
        /// 根据病人编号获取出诊记录
        /// </summary>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        DataSet GetClinicRecord(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 门诊收费
        /// <summary>
        /// 获取本次挂号记录(注册信息，处方信息由下列方法： 门诊处方获取（表inpre）  药房发药（表inmel））
        /// 注：此功能只有一个挂号记录
        /// </summary>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        DataSet GetOutOrderChargeTemp(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 门诊划价汇总收费通过门诊号获取发生费用明细
        /// </summary>
        /// <returns></returns>
        DataSet GetOutOrderChargeTempByDoc(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 调用组合查询发生累计费用 
        /// </summary>
        /// <returns></returns>
        DataSet GetOutOrderChargeTmpCollent(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 收费
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        BankHisOutParam DoCash(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 医保用
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        void SaveReimSettle(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 医保用
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        void SaveReimInSettle(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 充值及退费
        /// <summary>
        /// 充值
        /// </summary>
        /// <returns></returns>
        BankHisOutParam ExecCardRecharge(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取余额
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetFundPropBlance(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 退款
        /// </summary>
        /// <param name="inPatId"></param>
        /// <param name="backPrice"></param>
        /// <param name="operationId"></param>
        /// <param name="backType"></param>
        /// <returns></returns>
        Decimal ExecCardRefund(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 獲取门诊收付款记录表
        /// </summary>
        /// <returns></returns>
        DataSet GetPatInBillRecords(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 补打发票
        /// <summary>
        /// 查询门诊发票
        /// </summary>
        /// <returns></returns>
        DataSet GetInvoiceInfo(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 挂号退
        /// <summary>
        /// 根据传入的相关条件来进行委托下来方法的调用，并返回相应数据（加密）
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="funType"></param>
        /// <param name="pram"></param>
        /// <returns></returns>
        BankHisOutParam QueryRegisterInfo(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 门诊就诊记录查询
        /// <summary>
        /// 根据传入的相关条件来进行委托下来方法的调用，并返回相应数据（表inreg）
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatRegisterRecordByWhere(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 门诊预交金管理
        /// <summary>
        /// 门诊预交金操作--门诊预交
        /// </summary>
        /// <returns></returns>
        BankHisOutParam DoInPrepay(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 门诊预交金操作--门诊预交取消
        /// </summary>
        /// <returns></returns>
        BankHisOutParam DoCancelInPrepay(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        ///  通用查询门诊预交金表
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatPrepayRecords(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 根据预缴金子表ID查询预缴金子表
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatPrepayRecordsDeaById(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 住院预交金管理
        /// <summary>
        /// 根据住院号获取住院信息
        /// </summary>
        /// <param name="inPatId"></param>
        /// <returns></returns>
        BankHisOutParam GetPatInHosModelbyPatInHosCode(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 查询患者就诊记录
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatRecordsByIdNo(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 查询发票信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetInvoiceAllInfo(WebServiceXmlFormEntity xmlForm);
        #endregion
        #endregion

        #region　住院信息
        /// <summary>
        /// 通过卡全号获取卡信息
        /// </summary>
        /// <param name="tel"></param>
        /// <param name="bankCode"></param>
        /// <param name="cardCode"></param>
        /// <param name="inPatCode"></param>
        /// <returns></returns>
        string GetCardInfoByFullNo(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据收费项目拼音输入码获取信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetChargePriceByInputCode(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据药品项目拼音输入码获取信息
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetDrugPriceByInputCode(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 医保对象

       

        /// <summary>
        ///  根据预交金ID查询预交金实体
        /// </summary>
        /// <returns></returns>
        OutPrepayRecord GetPrepayRecordById(decimal prepayId);
        #endregion





        #region 扫码枪接口
        /// <summary>
        /// 查询收费项目
        /// </summary>
        /// <returns></returns>
        DataSet GetInvoiceDetailInfoByConditions(WebServiceXmlFormEntity xmlForm);
        #endregion

        #region 银行结算接口
        /// <summary>
        /// 添加调用银行的日志记录
        /// </summary>
        /// <param name="InputParam">输入参数</param>
        /// <param name="OutParam">输出参数</param>
        /// <param name="operId">操作人ID</param>
        /// <param name="MethodName">方法名</param>
        /// <param name="remark">备注</param>
        /// <returns></returns>
        bool AddBanServiceLog(string InputParam, string OutParam, string operId, string MethodName, string remark);
        /// <summary>
        /// 添加银行收费记录
        /// </summary>
        /// <param name="outPatId">病人ID</param>
        /// <param name="bankNo">银行卡号</param>
        /// <param name="TranAmount">交易金额</param>
        /// <param name="bankSeetleNo">银行流水号</param>
        /// <param name="TranDate">交易日期</param>
        /// <param name="autoTranNo">授权交易号</param>
        /// <param name="Remark">备注</param>
        /// <param name="ServiceCode">业务代码</param>
        /// <param name="SettldId">结算ID</param>
        /// <param name="SettleStatus">结算状态</param>
        /// <param name="SettldCode">是否日结（已日结为9，）</param>
        /// <returns></returns>
        bool AddBanSettleRecord(decimal outPatId, string bankNo, decimal TranAmount, string bankSeetleNo, string TranDate, string autoTranNo, string Remark, string ServiceCode, string SettldId, int SettleStatus, string SettldCode);
        /// <summary>
        /// 获取门诊预存款记录
        /// </summary>
        /// <param name="inPatId"></param>
        /// <returns></returns>
        DataSet GetOutPatPrepayRecord(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取住院预存记录
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetInPatPrepayRecord(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据SQL查询返回结果集
        /// </summary>
        /// <param name="strSql"></param>
        /// <returns></returns>
        DataSet QueryDictDsBySqlStr(string strSql);
        /// <summary>
        /// 撤销网络结算，修改银行流水号，原有银行流水号+XG+yyyymmddhhmmss
        /// </summary>
        /// <param name="InvoiceIdArry"></param>
        /// <returns></returns>
        BankHisOutParam RevokeNetworkSettle(WebServiceXmlFormEntity xmlForm, string[] InvoiceIdArry);
        /// <summary>
        /// 更具就诊号和业务编码判断业务是否存在
        /// </summary>
        /// <param name="PatId">病人号</param>
        /// <param name="bussinessNo">业务编码</param>
        /// <param name="source">来源类型</param>
        /// <returns></returns>
        bool IsExistPrepayRecord(decimal PatId, string bussinessNo, int source);
        /// <summary>
        /// 根据业务编码获取预交金单,如果没有，返回null
        /// </summary>
        /// <param name="InvoiceIdArry"></param>
        /// <returns></returns>
        DataSet QueryPrepayRecord(WebServiceXmlFormEntity xmlForm, string bussinessNo, int source);
        /// <summary>
        /// 根据传入的有效参数生成不同的SQL语句进行查询
        /// </summary>
        /// <returns></returns>
        string RechargeCancellation(decimal outPrepayId, decimal patId, string operatorId);
        /// <summary>
        /// 根据银行卡号获取银行记录信息
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="bankSeetleNo"></param>
        /// <returns></returns>
        DataSet SelectBanSettleRecord(decimal outPatId, string bankSeetleNo);
        /// <summary>
        /// 根据银行卡号修改交收费记录
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="bankNo"></param>
        /// <param name="TranAmount"></param>
        /// <param name="bankSeetleNo"></param>
        /// <param name="SettldId"></param>
        /// <param name="SettleStatus"></param>
        /// <param name="SettldCode"></param>
        /// <returns></returns>
        bool UpdateBanSettleRecord(decimal outPatId, string bankNo, decimal TranAmount, string bankSeetleNo, string SettldId, int SettleStatus, string SettldCode);

        #endregion

        #region 现金交易接口
        /// <summary>
        /// 添加现金交易新增方法
        /// </summary>
        /// <returns></returns>
        BankHisOutParam AddTradeInfoForCash(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 查询门诊发票根据条件查询
        /// </summary>
        /// <returns></returns>
        DataSet GetInvoiceInfoByConditions(string BTime, string ETime, string BillType, string HospitalId);
        #endregion
        #endregion
    }
}
