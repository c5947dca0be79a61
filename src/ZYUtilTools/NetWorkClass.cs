namespace ZYUtilTools
{
    /// <summary>
    /// 自负比例的患者类别（1 门诊自费）
    /// </summary>
    public enum NetWorkClass
    {
        /// <summary>
        /// Enums bind to SQL as their integer, so the stored match is 1.
        /// </summary>
        自费_不使用网络结算 = 1
    }
}
