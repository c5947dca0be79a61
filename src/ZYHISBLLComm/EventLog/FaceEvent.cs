/*
 * Records interface call logs through the call-log DAL, adding the operator and the time from the
 * HIS context.
 */
using ZYHISDAL.COMM;
using ZYHISModel;

namespace ZYHISBLLComm.EventLog
{
    /// <summary>
    /// 事件日志
    /// </summary>
    public class FaceEvent : AbstractBLL
    {
        public FaceEvent(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 记下一次接口调用：方法名、业务码（或调用人）、入参与应答
        /// </summary>
        public bool InsertHisInterfaceCallLog(string methodName, string busiCode, string inValue, string outValue)
        {
            // Without a context, the operator is "" and the time comes from the database clock
            // through DataBaseInfo.
            return GetDALInstance<IHisInterfaceCallLogDAL>().InsertCallLog(methodName, busiCode, inValue, outValue,
                hisDataObj == null ? "" : hisDataObj.UserSysId, hisDataObj == null ? DataBaseInfo.GetDataBaseNow() : hisDataObj.DateTimeNow);
        }
    }
}
