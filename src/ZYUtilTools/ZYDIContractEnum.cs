namespace ZYUtilTools
{
    /// <summary>
    /// 是否（0 否）
    /// </summary>
    public enum ZYDIContractEnum
    {
        FALSE = 0
    }
}
