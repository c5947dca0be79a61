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
    }
}
