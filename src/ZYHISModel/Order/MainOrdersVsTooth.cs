/*
 * Links one main order to one selected tooth and its image, so each selected tooth takes a
 * separate row.
 */
using System;

namespace ZYHISModel.Order
{
    /// <summary>
    /// 主医嘱所选牙位（表 MAIN_ORDERS_VS_TOOTH）
    /// </summary>
    public class MainOrdersVsTooth
    {
        public decimal MainOrderId { get; set; }

        public string ToothId { get; set; }

        public string ToothImg { get; set; }

        public bool IsInvalid { get; set; }

        public DateTime CreateTime { get; set; }
    }
}
