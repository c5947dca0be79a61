/*
 * Parameters for a nurse stopping formal orders: doctor and nurse stop times, the stopping doctor
 * and nurse, the patients, the order type, and either all of a patient's orders or only those in
 * OrderIdList.
 */
using System;
using System.Collections.Generic;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 护士停止正式医嘱的参数
    /// </summary>
    public class ParamStopOrder
    {
        /// <summary>
        /// Both ID lists start empty rather than null.
        /// </summary>
        public ParamStopOrder()
        {
            HosIdList = new List<decimal>();
            OrderIdList = new List<decimal>();
        }

        public DateTime DocStopTime { get; set; }

        public DateTime DocStopTimeSys { get; set; }

        public DateTime NurseStopTime { get; set; }

        public DateTime NurseStopTimeSys { get; set; }

        public IList<decimal> HosIdList { get; set; }

        /// <summary>
        /// 是否停止患者全部医嘱（否则只停 OrderIdList）
        /// </summary>
        public bool IsAllStop { get; set; }

        public IList<decimal> OrderIdList { get; set; }

        /// <summary>
        /// 医嘱类型：1 长期 2 临时
        /// </summary>
        public int OrderType { get; set; }

        public string StopNurseId { get; set; }

        public string StopDocId { get; set; }

        public bool IsCanStopFlagAdd { get; set; }
    }
}
