/*
 * Carries the options and results of a nurse copying doctor orders into formal inpatient orders:
 * which orders, main orders and patients to copy, whether to execute automatically afterwards, and
 * what came back.
 */
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 护士复制（抄转）医生医嘱为正式医嘱的参数与结果
    /// </summary>
    public class ParamDocOrderToInOrder
    {
        /// <summary>
        /// Every list and the dictionary start empty and ExeErrorMsg starts as an empty string, so
        /// callers can add items and append messages without null checks.
        /// </summary>
        public ParamDocOrderToInOrder()
        {
            DocOrderIdList = new List<decimal>();
            PatInHosIdList = new List<decimal>();
            DocOrderMainIdList = new List<decimal>();
            OutHospitalPatInHosIdList = new Dictionary<decimal, string>();
            InOrderList = new List<InOrder>();
            ExeErrorMsg = "";
        }

        /// <summary>
        /// 是否开启复制后自动执行
        /// </summary>
        public bool IsOpenAutoExec { get; set; }

        public bool IsLongAutoExec { get; set; }

        public bool IsTempAutoExec { get; set; }

        /// <summary>
        /// 空为不管，"1" 复制为临时医嘱，"0" 不复制为临时医嘱
        /// </summary>
        public string IsCopyToTemp { get; set; }

        public bool IsDeleteOutHospitalOrderReq { get; set; }

        public IList<decimal> DocOrderIdList { get; set; }

        public IList<decimal> PatInHosIdList { get; set; }

        public IList<decimal> DocOrderMainIdList { get; set; }

        /// <summary>
        /// 明日出院的患者
        /// </summary>
        public Dictionary<decimal, string> OutHospitalPatInHosIdList { get; set; }

        /// <summary>
        /// 要写入的正式医嘱；写入后带 InOrderId
        /// </summary>
        public IList<InOrder> InOrderList { get; set; }

        public bool IsCopySuccess { get; set; }

        /// <summary>
        /// 自动执行失败的原因
        /// </summary>
        public string ExeErrorMsg { get; set; }
    }
}
