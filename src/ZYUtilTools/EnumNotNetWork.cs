namespace ZYUtilTools
{
    /// <summary>
    /// 非联网自负比例的患者类别
    /// </summary>
    public enum EnumNotNetWork
    {
        OutPat = 1
    }
}
