using ZYUtilTools;

namespace ZYHISDAL
{
    /// <summary>
    /// 接口调用日志（表 BANK_SERVICE_LOG）
    /// </summary>
    public class BankServiceLogDAL : AbstractDAL, IBankServiceLogDAL
    {
        public BankServiceLogDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertBankServiceLog(string inValue, string outValue, string userSysId, string methodName, string memo)
        {
            return Execute("INSERT INTO BANK_SERVICE_LOG (IN_VALUE, OUT_VALUE, USER_SYS_ID, METHOD_NAME, MEMO, CREATE_TIME) VALUES (@p0, @p1, @p2, @p3, @p4, datetime('now','localtime'))",
                inValue, outValue, userSysId, methodName, memo) > 0;
        }
    }
}
