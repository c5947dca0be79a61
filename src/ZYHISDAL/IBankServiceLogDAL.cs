namespace ZYHISDAL
{
    /// <summary>
    /// 接口调用日志
    /// </summary>
    public interface IBankServiceLogDAL
    {
        /// <summary>
        /// 记一次调用：入参、出参、操作员、方法名、说明
        /// </summary>
        bool InsertBankServiceLog(string inValue, string outValue, string userSysId, string methodName, string memo);

        /// <summary>
        /// 记一笔银行结算流水
        /// </summary>
        bool InsertBankSettleRecord(decimal outPatId, string bankNo, decimal tranAmount, string bankSettleNo, string tranDate, string autoTranNo, string remark, string serviceCode, string settleId, int settleStatus, string settleCode);

        /// <summary>
        /// 患者某银行结算号的结算流水（交易金额另以 BANK_TRAN_AMT 给出）
        /// </summary>
        System.Data.DataSet SelectBanSettleRecord(decimal outPatId, string bankSettleNo);

        /// <summary>
        /// 改患者某银行结算号的结算流水；有改到的行为 true
        /// </summary>
        bool UpdateBanSettleRecord(decimal outPatId, string bankNo, decimal tranAmount, string bankSettleNo, string settleId, int settleStatus, string settleCode);

        /// <summary>
        /// 日对账：时间范围内院区的门诊发票（发票类型为空时不作条件）
        /// </summary>
        System.Data.DataSet SelectInvoiceInfoByConditions(string beginTime, string endTime, string billType, string hospitalId);
    }
}
