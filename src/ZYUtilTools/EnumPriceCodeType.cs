namespace ZYUtilTools
{
    /// <summary>
    /// 非联网自负比例的项目类别：1 药品（药品编码）2 计价项目（计价编码）
    /// </summary>
    public enum EnumPriceCodeType
    {
        Drug = 1,
        Charge = 2
    }
}
