namespace ZYHISModel
{
    /// <summary>
    /// 门诊处方的药品费用明细（按医嘱单号查询）
    /// </summary>
    public class OrderDrugInfo
    {
        public decimal MainOrderId { get; set; }

        /// <summary>
        /// 处方号
        /// </summary>
        public string PresNO { get; set; }

        public string OrderName { get; set; }

        public string Spec { get; set; }

        public string Unit { get; set; }

        public decimal Price { get; set; }

        public decimal Quantity { get; set; }

        public decimal Amount { get; set; }

        /// <summary>
        /// 所在处方的药品总金额
        /// </summary>
        public decimal MedTotalPrice { get; set; }

        public int ChargeType { get; set; }

        /// <summary>
        /// 毒性药品
        /// </summary>
        public bool FlagPoison { get; set; }

        /// <summary>
        /// 药品类型：3 毒性 1 化疗 2 其他特殊 0 普通
        /// </summary>
        public string MedType { get; set; }

        /// <summary>
        /// 处方的诊断类型：0 按配置 1 西医 2 中医
        /// </summary>
        public int DiagnoseType { get; set; }

        /// <summary>
        /// 西医诊断
        /// </summary>
        public string DiagnoseName1 { get; set; }

        public string DiagnoseNameChinMed { get; set; }

        /// <summary>
        /// 取用的诊断
        /// </summary>
        public string Diagnosis { get; set; }
    }
}
