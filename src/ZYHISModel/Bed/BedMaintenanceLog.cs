/*
 * Records one bed maintenance action: who did it, from which department, when and with what memo.
 * It also keeps a copy of the bed's fields as they are after the operation. The bed fields mirror
 * Bed's own properties, plus a FloorId that Bed does not have.
 */
using System;

namespace ZYHISModel.Bed
{
    /// <summary>
    /// 床位维护日志（表 BED_MAINTENANCE_LOG）：操作类型与操作后的床位信息
    /// </summary>
    public class BedMaintenanceLog
    {
        /// <summary>
        /// 1 新增
        /// </summary>
        public int OperateTypeId { get; set; }

        public string OperatorId { get; set; }

        public string OperatorDeptId { get; set; }

        /// <summary>
        /// CreateTime is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime CreateTime { get; set; }

        public string Memo { get; set; }

        public string HospitalId { get; set; }

        public decimal BedId { get; set; }

        public string BedNo { get; set; }

        public string BedShowNo { get; set; }

        public string RoomNo { get; set; }

        public int BedClassId { get; set; }

        public bool IsAddbed { get; set; }

        public bool IsInvalid { get; set; }

        public string WardId { get; set; }

        public int BedType { get; set; }

        public int OrderNo { get; set; }

        public decimal Price { get; set; }

        public int BedClassType { get; set; }

        public decimal ChargePriceId { get; set; }

        public int BedSexType { get; set; }

        /// <summary>
        /// FloorId has no counterpart among Bed's properties.
        /// </summary>
        public int FloorId { get; set; }
    }
}
