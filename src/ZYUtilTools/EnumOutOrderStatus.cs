namespace ZYUtilTools
{
    /// <summary>
    /// 门诊医嘱明细状态：-1 草稿 0 暂存 1 计价 5 已收费
    /// </summary>
    public enum EnumOutOrderStatus
    {
        Charge = 1
    }
}
