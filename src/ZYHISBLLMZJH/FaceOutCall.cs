/*
 * Manages the outpatient call queue: it queues a registration for the current operator, voids a
 * queue entry, and marks a patient called in a room. Queueing checks the registration first, then
 * reuses any existing entry for it, and only then takes the next number.
 */
using System;
using System.Data;
using System.Xml;
using ZYHISBLLComm;
using ZYHISDAL.Out;
using ZYHISModel;

namespace ZYHISBLLMZJH
{
    /// <summary>
    /// 门诊排队叫号
    /// </summary>
    public class FaceOutCall : AbstractBLL
    {
        public FaceOutCall(HISDataObj hisDataObj)
            : base(hisDataObj)
        {
        }

        /// <summary>
        /// 挂号患者排入医生（操作员）的队列：入参 &lt;data&gt; 的 RegisterId、RoomId（可无）。
        /// 返回 "队列ID|排队序号"；已在队列中时返回原排队；挂号无效时返回 "-1|原因"
        /// </summary>
        public string PatCutInLineForMz(string inValue)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(inValue);
            XmlNode roomNode = doc.SelectSingleNode("/data/RoomId");
            // A missing RegisterId node or non-numeric text throws here.
            decimal registerId = Convert.ToDecimal(doc.SelectSingleNode("/data/RegisterId").InnerText);
            RegisterInfo register = GetDALInstance<IRegisterDAL>().SelectRegisterById(registerId);
            if (register == null || register.IsInvalid)
            {
                return "-1|挂号记录不存在或已作废";
            }
            IOutCallQueueDAL dal = GetDALInstance<IOutCallQueueDAL>();
            DataTable queued = dal.SelectQueueByRegisterId(registerId).Tables[0];
            // A registration already in the queue returns its first row, so repeated calls do not
            // add entries or use up numbers.
            if (queued.Rows.Count > 0)
            {
                return queued.Rows[0]["QUEUE_ID"] + "|" + queued.Rows[0]["QUEUE_NO"];
            }
            // The next number is one above the current maximum for this department, operator and
            // time, for example a maximum of 7 gives 8.
            int queueNo = dal.SelectMaxQueueNo(register.DeptId, hisDataObj.UserSysId, hisDataObj.DateTimeNow) + 1;
            // Room is empty when the RoomId node is absent.
            decimal queueId = dal.InsertQueue(registerId, register.OutPatId, register.DeptId, hisDataObj.UserSysId, roomNode == null ? "" : roomNode.InnerText,
                queueNo, hisDataObj.DateTimeNow);
            return queueId + "|" + queueNo;
        }

        /// <summary>
        /// 作废排队，没有有效的该排队时为 false
        /// </summary>
        public bool ModifyMzQueueForInvalid(decimal queueId)
        {
            return GetDALInstance<IOutCallQueueDAL>().UpdateQueueInvalid(queueId);
        }

        /// <summary>
        /// 在诊室 roomId 叫患者（该挂号的有效排队），没有排队时为 false
        /// </summary>
        public bool OutCallPlay(string roomId, string outPatId, string registerId)
        {
            // Non-numeric registerId or outPatId text throws from Convert.ToDecimal.
            return GetDALInstance<IOutCallQueueDAL>().UpdateQueueCalled(Convert.ToDecimal(registerId), Convert.ToDecimal(outPatId), roomId,
                hisDataObj.UserSysId, hisDataObj.DateTimeNow);
        }
    }
}
