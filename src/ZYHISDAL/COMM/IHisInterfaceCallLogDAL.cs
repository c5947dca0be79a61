/*
 * Contract for writing one interface call log entry, stamped with a caller-supplied time.
 */
using System;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 接口调用日志
    /// </summary>
    public interface IHisInterfaceCallLogDAL
    {
        bool InsertCallLog(string methodName, string busiCode, string inValue, string outValue, string operatorId, DateTime callTime);
    }
}
