using System;
using System.Data;
using System.Data.SqlTypes;
using ZYHISModel;
using ZYHISModel.COMM;
using ZYHISBLLComm;

namespace HISWebService
{
    /// <summary>
    /// 患者信息接口标准组件
    /// </summary>
    public interface StandardInterface
    {
        #region 公用方法
        /// <summary>
        /// 获取HIS对象
        /// </summary>
        /// <param name="webParam"></param>
        /// <returns></returns>
        ZYHISModel.HISDataObj GetHisDataObj(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 根据卡号获取门诊患者信息
        /// </summary>
        /// <param name="cardNo">卡号</param>
        /// <param name="cardType">卡类型</param>
        /// <returns>门诊患者信息</returns>
        ZYHISModel.OutPAT GetOutPatInfo(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 根据卡号(部分)查询有效卡号
        /// </summary>
        /// <param name="cardNo"></param>
        /// <returns></returns>
        ZYHISModel.OutCards GetOutCard(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 根据账户id获取账户信息
        /// </summary>
        /// <param name="patAccountId"></param>
        /// <returns></returns>
        ZYHISModel.COMM.PatAccount GetPatAccount(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 获取发票信息
        /// </summary>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        DataSet GetInvoiceMainByWhere(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取发票明细信息
        /// </summary>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        DataSet GetInvocieDeaByInvoiceIdList(WebServiceXmlFormEntity xmlForm);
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
        bool AddOutPatient(WebServiceXmlFormEntity xmlForm);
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
        string ReissuePatCard(WebServiceXmlFormEntity xmlForm, String outCardNoNew, String selCash, String blancePay, String changeCardFromWhere, Int32 reason, ref String InvoiceId, ref Decimal newCardId);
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
        bool ChangeOutCardNo(String UserSysId, String NewOutCardNo, Int32 NewCardType,
                                        Decimal OldOutCardId, String SelCash, String BlancePay,
                                        String PaymentMethod, Int32 Reason, ref String InvoiceId, ref Decimal newCardId);
        /// <summary>
        /// 创建门诊新建患者无身份证号接口（为第三方）
        /// </summary>
        /// <param name="outPatId"></param>
        /// <param name="outCardId"></param>
        /// <param name="userSysId"></param>
        /// <param name="outPat"></param>
        /// <returns></returns>
        bool AddOutPatientNotCheckIdCard(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 获取号别信息
        /// </summary>
        /// <returns></returns>
        DataSet GetRegisterClass(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据挂号科室获取挂号分类编码(科室或科室ID为空，即没有给参数时，获取分类信息)
        /// </summary>
        /// <returns></returns>
        DataRow[] GetRegiseterDept(WebServiceXmlFormEntity xmlForm);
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
        /// 根据传入的相关条件来进行委托下来方法的调用，并返回相应数据（加密）
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="funType"></param>
        /// <param name="pram"></param>
        /// <returns></returns>
        string QueryRegisterInfo(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 执行创建挂号记录
        /// </summary>
        /// <returns></returns>
        string ExecRegister(WebServiceXmlFormEntity xmlForm);

        /// <summary>
        /// 根据病人编号获取出诊记录
        /// </summary>
        /// <param name="outPatId"></param>
        /// <returns></returns>
        DataSet GetClinicRecord(WebServiceXmlFormEntity xmlForm);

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
        /// 充值
        /// </summary>
        /// <returns></returns>
        string ExecCardRecharge(WebServiceXmlFormEntity xmlForm);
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
        /// <summary>
        /// 收费
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        bool DoCash(WebServiceXmlFormEntity xmlForm);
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
        /// <summary>
        /// 根据传入的相关条件来进行委托下来方法的调用，并返回相应数据（表inreg）
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatRegisterRecordByWhere(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 调用组合查询发生累计费用 
        /// </summary>
        /// <returns></returns>
        DataSet GetOutOrderChargeTmpCollent(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据传入的相关条件来进行委托下来方法的调用，并返回相应数据（表inpat）
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatineInfoByIdNo(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据住院号类型查询患者欠费信息
        /// </summary>
        /// <returns></returns>
        DataSet QueryInPatSettleMainByWhere(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 门诊预交金操作--门诊预交
        /// </summary>
        /// <param name="DocId">14医生挂号</param>
        /// <param name="xmlForm">15科室挂号</param>
        /// <param name="patId">1、16</param>
        /// <param name="amount">2、17</param>
        /// <param name="operatorId">4、  19</param>
        /// <param name="source">医保过来的传3，IC卡过来的传4</param>
        /// <param name="balanceMethodCode">5、20</param>
        /// <returns></returns>
        string DoInPrepay(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 门诊预交金操作--门诊预交取消
        /// </summary>
        /// <returns></returns>
        string DoCancelInPrepay(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 通过病人编号查询病人住院信息
        /// </summary>
        /// <param name="patId"></param>
        /// <returns></returns>
        PatInHospital GetPatInHospitalMode(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 病人住院扩展信息
        /// </summary>
        /// <param name="patId"></param>
        /// <returns></returns>
        PatInHosExtended GetPatInHospitalExtendMode(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        ///  通用查询门诊预交金表
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatPrepayRecords(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 根据预缴金子表ID查询预缴金子表
        /// </summary>
        /// <returns></returns>
        DataSet QueryPatPrepayRecordsDea(WebServiceXmlFormEntity xmlForm);
        #region 住院接口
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


        /// <summary>
        ///  根据预交金ID查询预交金实体
        /// </summary>
        /// <returns></returns>
        OutPrepayRecord GetPrepayRecordById(decimal prepayId);
        /// <summary>
        /// 医保用
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        decimal GetUnPayAmount(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 医保用
        /// </summary>
        /// <param name="xmlForm"></param>
        /// <returns></returns>
        DataSet GetUndergraduateGetAmountSet(WebServiceXmlFormEntity xmlForm);
        /// <summary>
        /// 撤销网络结算，修改银行流水号，原有银行流水号+XG+yyyymmddhhmmss
        /// </summary>
        /// <param name="InvoiceIdArry"></param>
        /// <returns></returns>
        decimal[] RevokeNetworkSettle(WebServiceXmlFormEntity xmlForm, string[] InvoiceIdArry);

        /// <summary>
        /// 根据传入的有效参数生成不同的SQL语句进行查询
        /// </summary>
        /// <returns></returns>
        string RechargeCancellation(decimal outPrepayId, decimal patId, string operatorId);


        /// <summary>
        /// 添加现金交易新增方法
        /// </summary>
        /// <returns></returns>
        bool AddTradeInfoForCash(WebServiceXmlFormEntity xmlForm);
       /// <summary>
        /// 查询门诊发票根据条件查询
        /// </summary>
        /// <returns></returns>
        DataSet SelectInvoiceInfoByConditions(string BTime, string ETime, string BillType, string HospitalId);
        #endregion
    }
}
