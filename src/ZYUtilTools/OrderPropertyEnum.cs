namespace ZYUtilTools
{
    /// <summary>
    /// 医嘱性质
    /// </summary>
    public enum OrderPropertyEnum
    {
        /// <summary>
        /// 长期医嘱
        /// </summary>
        LONG_ORDER = 1,

        /// <summary>
        /// 标准（药品）医嘱
        /// </summary>
        STANDARD = 1,

        /// <summary>
        /// 临时（非药品）医嘱
        /// </summary>
        TEMPORARY = 2,

        /// <summary>
        /// 费用检查时：长期医嘱执行
        /// </summary>
        LongTime = 3,

        /// <summary>
        /// 费用检查时：直接计费
        /// </summary>
        计费 = 4,

        /// <summary>
        /// 费用检查时：医技执行（临床）
        /// </summary>
        AdviceClinical = 5,

        /// <summary>
        /// 费用检查时：处置执行
        /// </summary>
        Cure = 6,

        /// <summary>
        /// 评估项目（材料）
        /// </summary>
        EvaluateItem = 20,

        /// <summary>
        /// 费用检查时：按本次金额动态检查
        /// </summary>
        dynamic = 5,

        /// <summary>
        /// 选项目时：药品（西药、中药）
        /// </summary>
        DrugAndHerbal = 21,

        /// <summary>
        /// 选项目时：门诊处方药品
        /// </summary>
        OutDrug = 22
    }
}
