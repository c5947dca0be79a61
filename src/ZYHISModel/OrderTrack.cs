/*
 * Records one tracking event for an order: the order, main order and patient stay, the event type
 * and time, who acted and in which department or ward, and a memo. Time and Memo are aliases with
 * no storage of their own, so code may use either name for the same value.
 */
using System;

namespace ZYHISModel
{
    /// <summary>
    /// 医嘱跟踪（表 ORDER_TRACK）
    /// </summary>
    public class OrderTrack
    {
        public decimal TrackId { get; set; }

        public decimal OrderId { get; set; }

        public decimal OrderMainId { get; set; }

        public decimal PatInHosId { get; set; }

        public int TrackType { get; set; }

        public DateTime TrackTime { get; set; }

        public string OperatorId { get; set; }

        public string DeptId { get; set; }

        public string TrackMemo { get; set; }

        /// <summary>
        /// 跟踪时间（同 TrackTime）
        /// </summary>
        public DateTime Time
        {
            // Time keeps no field of its own; reading or writing it goes straight to TrackTime, so
            // the two can never differ.
            get { return TrackTime; }
            set { TrackTime = value; }
        }

        /// <summary>
        /// 跟踪说明（同 TrackMemo）
        /// </summary>
        public string Memo
        {
            // Memo works the same way over TrackMemo: writing either name replaces the one stored
            // string.
            get { return TrackMemo; }
            set { TrackMemo = value; }
        }

        public decimal InPatId { get; set; }

        /// <summary>
        /// 医生医嘱ID
        /// </summary>
        public decimal OrderDocId { get; set; }

        public string WardId { get; set; }

        public string HospitalId { get; set; }

        public int DispenseTimes { get; set; }

        public DateTime CreateTime { get; set; }

        public string OtherDeptId { get; set; }

        public string OtherUserSysId { get; set; }

        public string IdOther2 { get; set; }
    }
}
