using System;
using System.Collections.Generic;
using ZYHISModel;

namespace ZYHISBLLComm.Order
{
    /// <summary>
    /// 门诊处方保存参数
    /// </summary>
    public class ParamMainOrders
    {
        public IList<MainOrders> MainOrdersList { get; set; }

        public int SpecialType { get; set; }

        public decimal PatId { get; set; }

        public decimal CardId { get; set; }

        public string PrescriptionType { get; set; }

        public Dictionary<decimal, string> Diagnose { get; set; }

        public string PrescriptionMemo { get; set; }

        public DateTime SufferData { get; set; }

        public decimal SymptomId { get; set; }

        public string SymptomName { get; set; }

        public int SaveType { get; set; }
    }
}
