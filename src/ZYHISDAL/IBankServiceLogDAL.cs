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
    }
}
