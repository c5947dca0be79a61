/*
 * Writes one interface call record, with method, business code, input, output, operator and call
 * time, and reports whether a row was inserted.
 */
using System;
using ZYUtilTools;

namespace ZYHISDAL.COMM
{
    /// <summary>
    /// 接口调用日志（表 HIS_INTERFACE_CALL_LOG）
    /// </summary>
    public class HisInterfaceCallLogDAL : AbstractDAL, IHisInterfaceCallLogDAL
    {
        public HisInterfaceCallLogDAL(ITransfer transfer)
            : base(transfer)
        {
        }

        public bool InsertCallLog(string methodName, string busiCode, string inValue, string outValue, string operatorId, DateTime callTime)
        {
            // Values bind in column order to @p0 through @p5. The row count must be positive for
            // the call to count as success.
            return Execute("INSERT INTO HIS_INTERFACE_CALL_LOG (METHOD_NAME, BUSI_CODE, IN_VALUE, OUT_VALUE, OPERATOR_ID, CALL_TIME)"
                + " VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", methodName, busiCode, inValue, outValue, operatorId, callTime) > 0;
        }
    }
}
